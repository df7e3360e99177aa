/*
 * Turns the raw delete and merge operations of an AI proposal into checked proposal rows, refusing
 * bad input with an AiToolError that usually names the operation's index. Delete resolves a record
 * kind and passes subprojects and projects to BuildEntityDelete. It expands task scopes through
 * ExpandWriteScope, loads dependents for all collected tasks in one call, and marks each row as
 * skipped with a reason or as deleted with its links detached. Merge accepts either an args object
 * or a scope/value form, checks ids, names, rights and counts, and hands each survivor and its
 * taken tasks to BuildMergeUnit with a ChainOf map shared by all operations. Both keep a
 * case-insensitive set of named ids across operations and limit a proposal to 25 tasks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace cysafen
{
    public static partial class AiToolSet
    {
        // ==================================================================== Write operations

        /// <summary>
        /// Expands the delete operations into rows of P. Each operation deletes project tasks
        /// unless it names Subprojects or Projects, which BuildEntityDelete handles. A task
        /// that cannot be deleted is shown with a reason: a flag, dependents that stop the
        /// delete, or a record that references it. Otherwise the row states which linked
        /// records stay, unlinked from it. Two operations naming the same task are refused
        /// rather than left to pick one.
        /// </summary>
        private static void BuildDeleteProposal(AiToolContext ctx, AiProposal P, List<object> RawOps)
        {
            // Fetched once and reused by every task-scope expansion in the loop.
            var TasksEntity = GetEntity(ctx, "ProjectTasks");
            // Shared by all operations and passed to BuildEntityDelete along with the two
            // counters, so ids named under any kind go into the same set.
            var Named = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var Writes = new List<AiWriteRowData>();
            // Both counters are passed by ref to BuildEntityDelete, which can update them across
            // calls.
            int TaskDeletes = 0;
            int EntityDeletes = 0;
            for (int n = 0; n < RawOps.Count; n++)
            {
                // The cast expects each raw operation to be a string-keyed dictionary.
                var Op = (Dictionary<string, object>)RawOps[n];
                // Prefix for refusals, for example "operations[2]: ".
                string Label = "operations[" + n.ToString() + "]: ";
                // Project tasks are the default when no kind is given anywhere.
                string Table = "ProjectTasks";
                string EntityRaw = null;

                // The kind of record comes from args.entity, else from entity, else from
                // scope.entity; a kind read from scope is taken out of the scope.
                if (IsMeaningful(Op, "args"))
                {
                    var DeleteArgs = Op["args"] as Dictionary<string, object>;
                    // args must hold the entity key and nothing else, so an args object that also
                    // carries scope keys is refused.
                    if (DeleteArgs == null || DeleteArgs.Count != 1 || !DeleteArgs.ContainsKey("entity"))
                    {
                        throw new AiToolError(Label + "delete takes only args {\"entity\": \"ProjectTasks\", \"Subprojects\" or \"Projects\"} (project tasks when it is left out), plus scope.");
                    }

                    EntityRaw = Convert.ToString(DeleteArgs["entity"]);
                }
                else if (IsMeaningful(Op, "entity"))
                {
                    EntityRaw = Convert.ToString(Op["entity"]);
                }
                else if (Op.ContainsKey("scope"))
                {
                    var DeleteScope = Op["scope"] as Dictionary<string, object>;
                    if (DeleteScope != null && DeleteScope.ContainsKey("entity"))
                    {
                        EntityRaw = Convert.ToString(DeleteScope["entity"]);
                        // This mutates the operation's own scope, so the scope passed on below
                        // holds only the selection keys.
                        DeleteScope.Remove("entity");
                    }
                }

                if (EntityRaw != null)
                {
                    // Trimmed, spaces removed, then lowercased, so " Sub Projects " becomes
                    // "subprojects" and maps to Subprojects.
                    string TableLower = EntityRaw.Trim().Replace(" ", "").ToLowerInvariant();

                    if (TableLower == "projecttasks" || TableLower == "projecttask" || TableLower == "tasks" || TableLower == "task")
                    {
                        Table = "ProjectTasks";
                    }
                    else if (TableLower == "subprojects" || TableLower == "subproject")
                    {
                        Table = "Subprojects";
                    }
                    else if (TableLower == "projects" || TableLower == "project")
                    {
                        Table = "Projects";
                    }
                    else
                    {
                        // An empty table marks an unrecognised kind, which is refused just below.
                        Table = "";
                    }
                    if (Table.Length == 0)
                    {
                        throw new AiToolError(Label + "args.entity must be ProjectTasks, Subprojects or Projects.");
                    }
                }

                if (IsMeaningful(Op, "property") || IsMeaningful(Op, "value"))
                {
                    throw new AiToolError(Label + "delete takes no property or value. Give scope only.");
                }
                // A scope that is present but not an object is refused the same way as a missing
                // one.
                if (!IsGiven(Op, "scope") || !(Op["scope"] is Dictionary<string, object>))
                {
                    throw new AiToolError(Label + "delete needs scope: exactly one of project_id, subproject_id, ids or filters.");
                }

                // Subproject and project deletes skip the rest of the loop body, including the
                // 25-task check below.
                if (Table != "ProjectTasks")
                {
                    BuildEntityDelete(ctx, P, n, Table, (Dictionary<string, object>)Op["scope"], Named, ref TaskDeletes, ref EntityDeletes);
                    continue;
                }

                // Index and scope are all ExpandWriteScope gets from this operation.
                var Wr = new WriteOp { Index = n, Scope = (Dictionary<string, object>)Op["scope"] };
                var Set = ExpandWriteScope(ctx, TasksEntity, Wr);

                // Ids that match no task but are all subprojects, or all projects, delete those.
                if (Set.Count == 0 && EntityRaw == null && Wr.Scope.Count == 1 && IsGiven(Wr.Scope, "ids"))
                {
                    var GivenIds = List(Wr.Scope, "ids").Select(delegate (object o) { return Convert.ToString(o, CultureInfo.InvariantCulture).Trim(); }).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    string ByIdEntity = "";
                    if (VisibleEntityIds(ctx, "Subprojects", GivenIds).Count == GivenIds.Count)
                    {
                        ByIdEntity = "Subprojects";
                    }
                    else if (VisibleEntityIds(ctx, "Projects", GivenIds).Count == GivenIds.Count)
                    {
                        ByIdEntity = "Projects";
                    }

                    if (ByIdEntity.Length > 0)
                    {
                        BuildEntityDelete(ctx, P, n, ByIdEntity, Wr.Scope, Named, ref TaskDeletes, ref EntityDeletes);
                        continue;
                    }
                }

                // The hint is added only when no kind was named, so an explicit ProjectTasks
                // delete that matches nothing adds nothing to P.
                if (Set.Count == 0 && EntityRaw == null)
                {
                    AddContainerScopeHint(P, Wr.Scope, "delete");
                }

                foreach (var Row in Set)
                {
                    // Add returns false for an id seen before in any operation, compared
                    // case-insensitively.
                    if (!Named.Add(Row.Id))
                    {
                        throw new AiToolError("Two operations name the same task. Put each task in one operation.");
                    }

                    Writes.Add(Row);
                }

                // Writes holds the tasks from all operations so far, so the refusal comes at the
                // operation that pushes the total past 25, before later scopes are expanded.
                if (Writes.Count > 25)
                {
                    throw new AiToolError("One proposal deletes at most 25 tasks and the scope matches more. Narrow the scope or propose in smaller parts.");
                }
            }

            if (Writes.Count == 0)
            {
                // P can still hold subproject or project rows added by BuildEntityDelete.
                return;
            }

            // Rows with a non-empty Entity are counted as non-task deletes already in P, so 20
            // tasks plus 6 such rows comes to 26 and is refused.
            if (Writes.Count + P.Rows.Count((AiProposalRow r) => { return r.Entity.Length > 0; }) > 25)
            {
                throw new AiToolError("One proposal deletes at most 25 records of this kind in all. Narrow the scope or propose in smaller parts.");
            }

            // Dependents for every collected task come from one call, keyed by task id.
            var Deps = LoadDependents(ctx, Writes.Select(delegate (AiWriteRowData r) { return r.Id; }).ToList());

            foreach (var Row in Writes)
            {
                var ProposalRow = new AiProposalRow
                {
                    TaskId = Row.Id,
                    TaskName = Row.Name,
                    ProjectId = Row.ProjectId,
                    ProjectName = Row.ProjectName,
                    Property = "Delete",
                    Modified = Row.Modified,
                    OldText = "task",
                    NewText = "deleted"
                };

                // Precedence is a task flag, then dependents that stop the delete (summary with
                // true), then a blocking reference. Only a task with none of these is deleted.
                string BlockedReason = TaskFlagReason(Row);
                string DependentLine = DependentSummary(Deps, Row.Id, true);
                if (BlockedReason.Length > 0)
                {
                    ProposalRow.SkipReason = BlockedReason;
                }
                else if (DependentLine.Length > 0)
                {
                    // For example "has <summary>; merge it into another task instead", pointing to
                    // merge as the way to keep those dependents.
                    ProposalRow.SkipReason = "has " + DependentLine + "; merge it into another task instead";
                }
                else if (Deps.Blocking.TryGetValue(Row.Id, out string Relationship))
                {
                    ProposalRow.SkipReason = "is referenced by " + Relationship;
                }
                else
                {
                    // Linked records that do not stop the delete stay, unlinked from the task.
                    string DetachLine = DependentSummary(Deps, Row.Id, false);
                    if (DetachLine.Length > 0)
                    {
                        ProposalRow.NewText = "deleted; its " + DetachLine + " stay, unlinked from it";
                        // Groups are matched to the task by FromId, ignoring case. Each match is
                        // marked to detach and owned by this task. ByDataset is set only for the
                        // Tasks and Materials tables.
                        foreach (var Group in Deps.Groups.Where(delegate (AiDependentGroup g) { return string.Equals(g.FromId, Row.Id, StringComparison.OrdinalIgnoreCase); }))
                        {
                            Group.Detach = true;
                            Group.ByDataset = Group.Table == "Tasks" || Group.Table == "Materials";
                            Group.OwnerId = Row.Id;
                            P.Dependents.Add(Group);
                        }
                    }
                }

                // Every task gets a row, and refused ones carry their SkipReason.
                P.Rows.Add(ProposalRow);
            }
        }

        /// <summary>
        /// A refusal that names the operation it is about.
        /// </summary>
        private static AiToolError MergeRefusal(int nIndex, string sText)
        {
            // Produces text such as "operations[3]: survivor_id must be a task id."
            return new AiToolError("operations[" + nIndex.ToString() + "]: " + sText);
        }

        /// <summary>
        /// The merge operations' args, checked and turned into the rows they add to P.
        /// </summary>
        private static void BuildMergeProposal(AiToolContext ctx, AiProposal P, List<object> RawOps)
        {
            var TasksEntity = GetEntity(ctx, "ProjectTasks");

            // Every task an operation names. A task can be in one merge only.
            var Named = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Running total across operations: each taken task counts once, and each new survivor
            // counts once more.
            int Taken = 0;

            // The same map goes to every BuildMergeUnit call, so the units of one proposal can see
            // one another's entries.
            var ChainOf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            for (int n = 0; n < RawOps.Count; n++)
            {
                var Op = (Dictionary<string, object>)RawOps[n];
                // args that are not an object give null and fall through to the scope form or to
                // the refusal below.
                Dictionary<string, object> Given = IsMeaningful(Op, "args") ? Op["args"] as Dictionary<string, object> : null;

                // A merge may also be written the way other writes are: the tasks to combine
                // under scope.ids, and under value either the survivor's id or an object with
                // survivor_id or new_name.
                if (Given == null && IsMeaningful(Op, "scope") && !IsMeaningful(Op, "property"))
                {
                    var MergeIds = Op["scope"] as Dictionary<string, object>;
                    object MergeValue = IsMeaningful(Op, "value") ? Op["value"] : null;
                    var MergeSurvivor = MergeValue as Dictionary<string, object>;
                    // Accepted only when scope has the ids key and nothing else, and value is
                    // either an object with exactly one key (survivor_id or new_name) or a string
                    // matching GuidRx. For example, scope {ids:[a,b,c]} with value "b" becomes
                    // source_ids [a,b,c] and survivor_id "b". A missing value or any other shape
                    // leaves Given null.
                    if (MergeIds != null
                        && MergeIds.Keys.All(delegate (string k) { return k == "ids"; }) && IsGiven(MergeIds, "ids")
                        && (MergeSurvivor != null ? MergeSurvivor.Keys.All(delegate (string k) { return k == "survivor_id" || k == "new_name"; }) && MergeSurvivor.Count == 1 : MergeValue is string && GuidRx.IsMatch(((string)MergeValue).Trim())))
                    {
                        Given = new Dictionary<string, object> { { "source_ids", MergeIds["ids"] } };

                        if (MergeSurvivor != null)
                        {
                            foreach (var kv in MergeSurvivor)
                            {
                                Given[kv.Key] = kv.Value;
                            }
                        }
                        else
                        {
                            Given["survivor_id"] = ((string)MergeValue).Trim();
                        }
                    }
                }
                else if (Given != null)
                {
                    // When args are used, any other meaningful key on the operation is refused
                    // rather than ignored.
                    if (IsMeaningful(Op, "scope") || IsMeaningful(Op, "property") || IsMeaningful(Op, "value"))
                    {
                        throw MergeRefusal(n, "merge takes only args, no scope, property or value. Example: {\"op\":\"merge\",\"args\":{\"source_ids\":[\"<id>\",\"<id>\"],\"survivor_id\":\"<id>\"}}.");
                    }
                }

                if (Given == null)
                {
                    throw MergeRefusal(n, "merge needs args {\"source_ids\":[task ids], \"survivor_id\":\"task id\"} or {\"source_ids\":[task ids], \"new_name\":\"name\"}. Example: {\"op\":\"merge\",\"args\":{\"source_ids\":[\"<id>\",\"<id>\"],\"survivor_id\":\"<id>\"}}.");
                }

                foreach (string OpArg in Given.Keys)
                {
                    if (OpArg != "source_ids" && OpArg != "survivor_id" && OpArg != "new_name")
                    {
                        throw MergeRefusal(n, "unknown arg '" + ClipText(OpArg, 30) + "'. Use source_ids and survivor_id, or source_ids and new_name.");
                    }
                }

                // Ids are converted with the invariant culture and trimmed. An empty list, or any
                // entry GuidRx rejects, is refused. Duplicates are only removed further down.
                var SourceIdsRaw = List(Given, "source_ids").Select(delegate (object o) { return Convert.ToString(o, CultureInfo.InvariantCulture).Trim(); }).ToList();
                if (SourceIdsRaw.Count == 0 || SourceIdsRaw.Any(delegate (string s) { return !GuidRx.IsMatch(s); }))
                {
                    throw MergeRefusal(n, "source_ids must list task ids as find_entities or query (fields \"plan\") give them.");
                }

                // Either an existing task stays (survivor_id) or a new task is created (new_name).
                string SurvivorId = Str(Given, "survivor_id").Trim();
                string NewName = Str(Given, "new_name");
                bool NewSurvivor = NewName.Trim().Length > 0;
                // Comparing the two bools refuses both cases at once: both given, or neither
                // given.
                if (NewSurvivor == SurvivorId.Length > 0)
                {
                    throw MergeRefusal(n, "give exactly one of survivor_id (the task that stays) and new_name (a new task is created).");
                }

                if (SurvivorId.Length > 0 && !GuidRx.IsMatch(SurvivorId))
                {
                    throw MergeRefusal(n, "survivor_id must be a task id.");
                }

                if (NewSurvivor)
                {
                    // Control characters are stripped before trimming, so the 1 to 200 limit
                    // applies to the cleaned name.
                    NewName = new string(NewName.Where(delegate (char c) { return !char.IsControl(c); }).ToArray()).Trim();
                    if (NewName.Length == 0 || NewName.Length > 200)
                    {
                        throw MergeRefusal(n, "new_name must be 1 to 200 characters.");
                    }

                    // The create right is needed only when a new task would be made.
                    if (!ctx.HasRight(UserSet.UR_PT_NEW))
                    {
                        throw MergeRefusal(n, "creating the merged task needs the right \"" + UserSet.UR_NAME_PT_NEW + "\", which this user does not hold. Merge into an existing task (survivor_id) instead.");
                    }
                }

                // The tasks taken are the sources other than the survivor. An existing survivor
                // needs at least one of them; a new task has no survivor row and needs two.
                var Taken1 = SourceIdsRaw.Where(delegate (string s) { return !string.Equals(s, SurvivorId, StringComparison.OrdinalIgnoreCase); }).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                // Sources [a,b,a] with survivor b give taken [a], which passes. Sources [a,a] with
                // new_name give taken [a], which is refused.
                if (NewSurvivor ? Taken1.Count < 2 : Taken1.Count < 1)
                {
                    throw MergeRefusal(n, NewSurvivor ? "a merge into a new task needs at least 2 source tasks." : "a merge needs at least one source task besides the survivor.");
                }

                // Taken1 is distinct and never holds the survivor, so Involved has no repeats
                // within one operation.
                var Involved = new List<string>(Taken1);
                if (!NewSurvivor)
                {
                    Involved.Add(SurvivorId);
                }

                // Two merges can name the same task, so check across operations as well as
                // within one operation.
                foreach (var Id in Involved)
                {
                    // A failure here therefore means an earlier operation already named this id.
                    if (!Named.Add(Id))
                    {
                        throw MergeRefusal(n, "a task is named in more than one merge, or twice. Each task belongs to one merge.");
                    }
                }

                // Three taken tasks with a new_name add 4: three deleted and one created.
                Taken += Taken1.Count + (NewSurvivor ? 1 : 0);
                if (Taken > 25)
                {
                    throw MergeRefusal(n, "one proposal deletes or creates at most 25 tasks. Merge fewer tasks at a time.");
                }

                // The sources expanded into rows, with the same visibility check every write uses, and
                // the survivor too when there is one.
                var SetRows = ExpandWriteScope(ctx, TasksEntity, new WriteOp { Index = n, Scope = new Dictionary<string, object> { { "ids", Involved.Cast<object>().ToList() } } });
                // Any involved id that ExpandWriteScope does not return, because it is missing or
                // not visible, makes the counts differ.
                if (SetRows.Count != Involved.Count)
                {
                    throw MergeRefusal(n, "one of the tasks was not found. Use ids from the plan view or find_entities.");
                }

                // Survivor stays null for a new task. Taken2 is then every row, and otherwise
                // every row except the survivor.
                AiWriteRowData Survivor = NewSurvivor ? null : SetRows.First(delegate (AiWriteRowData r) { return string.Equals(r.Id, SurvivorId, StringComparison.OrdinalIgnoreCase); });
                var Taken2 = SetRows.Where(delegate (AiWriteRowData r) { return Survivor == null || !string.Equals(r.Id, Survivor.Id, StringComparison.OrdinalIgnoreCase); }).ToList();

                // An empty name is passed when an existing task survives.
                BuildMergeUnit(ctx, P, n, Survivor, Taken2, NewSurvivor ? NewName : "", ChainOf);
            }

            // Counted over all of P.Rows after every unit is built, so it covers the rows each
            // BuildMergeUnit call added with Property "Merge".
            P.DeleteCount = P.Rows.Count((AiProposalRow r) => { return r.Property == "Merge"; });

            // One created task for each unit that has a new survivor.
            P.CreateCount = P.Units.Count((AiMergeUnit u) => { return u.NewSurvivor; });
        }
    }
}
