/*
 * Checks and builds proposals for the two kinds of change that cannot go through the ordinary
 * one-property path: renumbering a project's task order, and delete, merge, split, copy and
 * create. ProposeReorder reads every task of the project, moves the one task within that list, and
 * emits a row only for each task whose number changes. ProposeDestructive checks permissions and
 * the op kinds, hands the proposal to a builder for its kind, and then FinishDestructive caps the
 * project size, counts deletions and creations, and writes the confirm and undo texts.
 * LoadDependents gathers the records that refer to tasks and the reasons a task cannot be deleted,
 * and DependentSummary turns them into text. Both propose paths register the proposal on the
 * context, log a "Proposed" event and count TurnProposeCalls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace cysafen
{
    public static partial class AiToolSet
    {
        // True for the operation that sets a task's Order (the one exception to the
        // one-property rule; the rows are renumbered there).
        private static bool IsReorderOp(object o)
        {
            // Anything that is not a string-keyed dictionary gives false. The op name is trimmed
            // and lower-cased, and the property is trimmed and compared ignoring case, so " ORDER
            // " still matches.
            Dictionary<string, object> O = o as Dictionary<string, object>;
            return O != null
                && Str(O, "op").Trim().ToLowerInvariant() == "set_property"
                && string.Equals(Str(O, "property").Trim(), "Order", StringComparison.OrdinalIgnoreCase);
        }

        // Moves one task to the last or first place, or just after or before another task
        // of the same project, as a proposal of its own: every task of the project is
        // renumbered. Both ids are ids from query with fields "plan".
        private static object ProposeReorder(AiToolContext ctx, List<object> RawOps, string sArgs, System.Diagnostics.Stopwatch Watch)
        {
            // The order change renumbers the whole project, so any second operation is rejected
            // before anything is read.
            if (RawOps.Count != 1)
                throw new AiToolError("Setting the order goes in a proposal of its own, with one operation. " +
                    "Propose the other changes in a separate call after the user has applied this one.");
            Dictionary<string, object> Op = (Dictionary<string, object>)RawOps[0];
            // A missing or empty mode is taken as set.
            string sOpMode = Str(Op, "mode").Trim().ToLowerInvariant();
            if (sOpMode.Length > 0 && sOpMode != "set")
                throw new AiToolError("operations[0]: Order allows mode set, not '" + ClipText(sOpMode, MaxProposalWarnings) + "'.");
            Dictionary<string, object> scope = IsGiven(Op, "scope") ? Op["scope"] as Dictionary<string, object> : null;
            // The scope must hold exactly one key, "ids", with one GUID-shaped entry. A scope that
            // also carries project_id, or that lists two ids, is rejected here.
            if (scope == null || scope.Count != 1 || !IsGiven(scope, "ids") || AiToolSet.List(scope, "ids").Count != 1
                || !AiToolSet.GuidRx.IsMatch(Convert.ToString(AiToolSet.List(scope, "ids")[0], System.Globalization.CultureInfo.InvariantCulture).Trim()))
                throw new AiToolError("operations[0]: Order needs scope {\"ids\":[the id of the one task to move]}, an id from query with fields \"plan\".");
            string sTaskId = Convert.ToString(AiToolSet.List(scope, "ids")[0], System.Globalization.CultureInfo.InvariantCulture).Trim();
            object objValue;
            if (!Op.TryGetValue("value", out objValue) || objValue == null)
                throw new AiToolError("operations[0]: Order needs value: \"last\", \"first\", {\"after\": task id} or {\"before\": task id}.");
            string sPosition = "";
            string sRefId = "";
            // The value is either a position word or a one-key object naming the reference task.
            // Any other type leaves sPosition empty and falls through to the error below.
            string sWord = objValue as string;
            if (sWord != null)
            {
                sWord = sWord.Trim().ToLowerInvariant();
                // Words are trimmed and lower-cased first, so "Bottom" maps to last and
                // "Beginning" maps to first.
                if (sWord == "last" || sWord == "end" || sWord == "bottom") sPosition = "last";
                else if (sWord == "first" || sWord == "start" || sWord == "top" || sWord == "beginning") sPosition = "first";
            }
            else
            {
                Dictionary<string, object> byRef = objValue as Dictionary<string, object>;
                // Requiring Count == 1 rejects an object that holds both after and before, so only
                // one of them is ever read.
                if (byRef != null && byRef.Count == 1 && (byRef.ContainsKey("after") || byRef.ContainsKey("before")))
                {
                    sPosition = byRef.ContainsKey("after") ? "after" : "before";
                    sRefId = Convert.ToString(byRef[sPosition], System.Globalization.CultureInfo.InvariantCulture).Trim();
                    if (!AiToolSet.GuidRx.IsMatch(sRefId))
                        throw new AiToolError("operations[0]: after and before need a task id from query with fields \"plan\", not a name.");
                }
            }
            // An unknown word such as "middle", or a malformed object, reaches here with no
            // position set.
            if (sPosition.Length == 0)
                throw new AiToolError("operations[0]: Order needs value \"last\", \"first\", {\"after\": task id} or {\"before\": task id}.");
            // The task must be visible to this user before its project is even looked up.
            HashSet<string> vis = AiToolSet.VisibleProjectTaskIds(ctx, new List<string>(new[] { sTaskId }));
            if (!vis.Contains(sTaskId))
                throw new AiToolError("operations[0]: The task was not found. Use an id from the plan view.");
            DataTable dtPlan = AiToolSet.Exec(ctx, "SELECT CAST(ProjectTasks.ProjectID AS nvarchar(36)) AS pid, " +
                "Projects.Name AS pn, ISNULL(Projects.AllowAiUpdates, 0) AS ai" +
                " FROM ProjectTasks JOIN Projects ON Projects.GUID = ProjectTasks.ProjectID WHERE ProjectTasks.GUID = ?",
                new List<object>(new object[] { sTaskId }));
            if (dtPlan.Rows.Count == 0)
                throw new AiToolError("operations[0]: The task was not found. Use an id from the plan view.");
            string sProject = Convert.ToString(dtPlan.Rows[0]["pid"]);
            string sProjectName = Convert.ToString(dtPlan.Rows[0]["pn"]);
            // A stored AllowAiUpdates of 2 refuses the change. A null value reads as 0 and is
            // allowed.
            if (Convert.ToInt32(dtPlan.Rows[0]["ai"], System.Globalization.CultureInfo.InvariantCulture) == 2)
                throw new AiToolError("This project does not allow AI updates. " +
                    "Tell the user to change the order in the grid.");
            // Tasks are read sorted by Order and then Name, and a null Order reads as 0, so tasks
            // without a number come first and are then numbered along with the others.
            DataTable dtAll = AiToolSet.Exec(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, Name AS n, ISNULL([Order], 0) AS o, Modified AS m FROM ProjectTasks" +
                " WHERE ProjectID = ? ORDER BY [Order], [Name]", new List<object>(new object[] { sProject }));
            if (dtAll.Rows.Count > AiToolSet.MaxSnapshotRows)
                throw new AiToolError("The project \"" + sProjectName + "\" has " + dtAll.Rows.Count.ToString() + " tasks, more than the " + AiToolSet.MaxSnapshotRows.ToString() +
                    " the assistant can change safely. Tell the user to change the order in the grid.");
            List<string> ids = dtAll.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["g"])).ToList();
            // Every task is renumbered, so a single hidden task blocks the whole change rather
            // than being skipped.
            if (AiToolSet.VisibleProjectTaskIds(ctx, ids).Count != ids.Count)
                throw new AiToolError("Some tasks of this project are hidden from this user, and setting the order renumbers every task. " +
                    "Tell the user to change the order in the grid.");
            // The new order: the task moved into its place.
            List<DataRow> fresh = dtAll.Rows.Cast<DataRow>().ToList();
            DataRow dr = fresh.FirstOrDefault(r => string.Equals(Convert.ToString(r["g"]), sTaskId, StringComparison.OrdinalIgnoreCase));
            if (dr == null)
                throw new AiToolError("operations[0]: The task was not found. Use an id from the plan view.");
            // The moved task is taken out first, so the indexes below refer to the list without
            // it.
            fresh.Remove(dr);
            int nNewPos;
            if (sPosition == "last")
                nNewPos = fresh.Count;
            else if (sPosition == "first")
                nNewPos = 0;
            else
            {
                // Tasks A,B,C,D at 1..4, moving D after A: fresh is [A,B,C], nRef is 0, and
                // nNewPos is 1. The insert gives [A,D,B,C].
                int nRef = fresh.FindIndex(r => string.Equals(Convert.ToString(r["g"]), sRefId, StringComparison.OrdinalIgnoreCase));
                // The moved task was already removed from fresh, so a reference id equal to the
                // task's own id is not found. That case gets its own message.
                if (nRef < 0)
                    throw new AiToolError("operations[0]: " + (string.Equals(sRefId, sTaskId, StringComparison.OrdinalIgnoreCase)
                        ? "A task cannot be placed relative to itself." : "The other task is not in the same project. Use an id from the plan view."));
                nNewPos = sPosition == "after" ? nRef + 1 : nRef;
            }
            fresh.Insert(nNewPos, dr);
            AiProposal Proposal = new AiProposal { Handle = NewProposalHandle(), Arguments = sArgs, OperationCount = 1 };
            // Each task's new number is its 1-based position. In the example, D goes 4→2, B 2→3
            // and C 3→4, while A keeps 1, so three rows are added.
            for (int i2 = 0; i2 < fresh.Count; i2++)
            {
                int nCur = Convert.ToInt32(fresh[i2]["o"], System.Globalization.CultureInfo.InvariantCulture);
                int nNew = i2 + 1;
                // Only tasks whose number actually changes become rows. The warning below still
                // states the full 1-to-n range.
                if (nCur != nNew)
                    Proposal.Rows.Add(new AiProposalRow
                    {
                        TaskId = Convert.ToString(fresh[i2]["g"]),
                        TaskName = Convert.ToString(fresh[i2]["n"]),
                        ProjectId = sProject,
                        ProjectName = sProjectName,
                        Property = "Order",
                        OldText = nCur.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        NewText = nNew.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        NewValue = nNew,
                        OperationIndex = 0,
                        Modified = fresh[i2]["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(fresh[i2]["m"]),
                    });
            }
            // No number changes, so the task already sits there. A plain result is returned and no
            // proposal or event is recorded.
            if (Proposal.Rows.Count == 0)
                return new Dictionary<string, object> { { "summary", "The task is already in that place. Nothing to propose." }, { "matched", 0 }, { "will_change", 0 }, { "skipped", new List<object>() }, { "warnings", new List<string>() } };
            // A hard cap of 200 rows per proposal, checked after the rows are built, because only
            // changed numbers count toward it.
            if (Proposal.Rows.Count > 200)
                throw new AiToolError("Setting this order renumbers " + Proposal.Rows.Count.ToString() + " tasks; one proposal covers at most " + 200.ToString() + ". Tell the user to change the order in the grid.");
            List<WriteOp> Specs = new List<WriteOp>();
            // One write spec with Index 0 matches the OperationIndex 0 given to every row.
            Specs.Add(new WriteOp { Index = 0, Prop = AiWriteRegistry.Find("ProjectTasks", "Order"), Mode = "set" });
            RunDatasetRowChecks(ctx, Proposal, Specs);
            // If the row checks mark any row as not changing, the whole proposal is refused,
            // because applying only some of the numbers would leave the sequence inconsistent.
            AiProposalRow skip = Proposal.Rows.FirstOrDefault(r => !r.WillChange);
            if (skip != null)
                throw new AiToolError("The order of this project cannot be set here (" + skip.SkipReason + "), and a partial renumbering would scramble it. Tell the user to change the order in the grid.");
            Proposal.Description = sPosition == "last" ? "Move a task to the end of the list" : sPosition == "first" ? "Move a task to the start of the list" : "Move a task " + sPosition + " another task";
            Proposal.Warnings.Add("Setting the order renumbers every task of the project 1 to " + fresh.Count.ToString() + " in the order of the list; " + Proposal.Rows.Count.ToString() + " task" + (Proposal.Rows.Count == 1 ? " gets" : "s get") + " a new number.");
            ctx.AddProposal(Proposal);
            // TurnProposeCalls counts proposals in this turn. From the second one on, the result
            // tells the model that this proposal replaces the earlier one.
            ctx.TurnProposeCalls++;
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Proposed", Number = Proposal.Number, Operations = 1, Matched = Proposal.Matched, Changed = Proposal.WillChange, Skipped = Proposal.Skipped, ElapsedMs = (int)Watch.ElapsedMilliseconds, Arguments = sArgs });
            return ProposalResult(Proposal,
                (ctx.TurnProposeCalls > 1 ? "This replaces your earlier proposal in this turn; the user sees only this one. " : ""), true);
        }

        /// <summary>
        /// True when an operation carries a real value for the key: not missing,
        /// null, empty, "none" or "null", and not an empty object or list.
        /// </summary>
        private static bool IsMeaningful(Dictionary<string, object> O, string sKey)
        {
            object v;
            // A missing key or a null value is not meaningful. Strings are compared after
            // trimming, so " None " is also rejected.
            if (!O.TryGetValue(sKey, out v) || v == null)
                return false;
            string t = v as string;
            if (t != null)
                return t.Trim().Length > 0 && !string.Equals(t.Trim(), "none", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(t.Trim(), "null", StringComparison.OrdinalIgnoreCase);
            Dictionary<string, object> d = v as Dictionary<string, object>;
            if (d != null)
                return d.Count > 0;
            System.Collections.ICollection l = v as System.Collections.ICollection;
            // A value that is neither a string, a dictionary nor a collection, such as the number
            // 0 or false, counts as meaningful. A list counts only when it has items.
            return l == null || l.Count > 0;
        }

        /// <summary>
        /// The singular of an entity label: "tasks" to "task", "categories" to
        /// "category", "time logs" to "time log".
        /// </summary>
        internal static string One(string sLabel)
        {
            // The checks are ordered so "categories" loses "ies" and becomes "category" before the
            // plain "s" rule applies. A label with no trailing s, or an empty one, is returned
            // unchanged.
            if (sLabel.EndsWith("ies")) return sLabel.Substring(0, sLabel.Length - 3) + "y";
            if (sLabel.EndsWith("s")) return sLabel.Substring(0, sLabel.Length - 1);
            return sLabel;
        }

        /// <summary>
        /// True for the dependent tables whose references are set to empty, rather
        /// than their rows being deleted, when what they refer to is deleted.
        /// Every dependent table qualifies.
        /// </summary>
        internal static bool IsDetachable(string sTable)
        {
            return true;
        }

        /// <summary>
        /// Recognises the five op names that ProposeDestructive accepts, after trimming and
        /// lower-casing. A non-dictionary entry gives false, which makes ProposeDestructive reject
        /// the whole call.
        /// </summary>
        private static bool IsDestructiveOpName(object o)
        {
            Dictionary<string, object> O = o as Dictionary<string, object>;
            if (O == null)
                return false;
            string sOp = Str(O, "op").Trim().ToLowerInvariant();
            return sOp == "delete" || sOp == "merge" || sOp == "split" || sOp == "copy" || sOp == "create";
        }

        /// <summary>
        /// What each destructive operation accepts, for the tool description, or an
        /// empty list when destructive changes are turned off for this account.
        /// </summary>
        private static List<string> DestructiveOperationHelp(AiToolContext ctx)
        {
            // Adds one help string per op name offered by the context, in the context's order. Any
            // name other than delete, merge, split or copy receives the create text.
            List<string> H = new List<string>();
            foreach (string o in ctx.OfferedDestructiveOps())
            {
                if (o == "delete")
                    H.Add("delete: scope (project_id, subproject_id, ids or filters) selects project tasks; " +
                        "args {\"entity\":\"Subprojects\"} (scope ids or project_id) or {\"entity\":\"Projects\"} (scope ids) deletes those instead, " +
                        "a project with its tasks, subprojects, expenses and billing rates; no property or value; " +
                        "deletes the tasks; their time logs and materials stay but no longer belong to a task " +
                        "(to keep them on a task, merge instead). A task that expenses, forum posts or other records refer to is skipped. Up to " + 25.ToString() + " tasks");
                else if (o == "merge")
                    H.Add("merge: args {\"source_ids\":[task ids], \"survivor_id\": id} or " +
                        "{\"source_ids\":[2 or more ids], \"new_name\": text}; the sources are deleted, their time logs and " +
                        "other records move to the survivor, planned hours add up, start is the earliest, finish the latest, " +
                        "assignees are combined and links are rewired. Tasks must be in one project with the same subproject, " +
                        "category, billable flag, client and rates. Up to " + 25.ToString() + " tasks");
                else if (o == "split")
                    H.Add("split: args {\"task_id\":id, \"parts\":[{\"name\":..,\"hours\":..}, 2 to 10 parts that add up to the task's planned hours]} or " +
                        "{\"task_id\":id, \"count\":n}; the original keeps its time logs and predecessors as part 1, the other parts follow it finish to start, " +
                        "and its successors move to the last part. Up to " + 25.ToString() + " new tasks");
                else if (o == "copy")
                    H.Add("copy: scope (ids, project_id, subproject_id or filters) selects the tasks, args " +
                        "{project_id, subproject_id, name_suffix} are optional (another project or subproject; the default name ends with \" - copy\"); " +
                        "progress, time logs and costs are not copied, links between the copied tasks are. Up to " + 25.ToString() + " tasks. " +
                        "args {\"entity\":\"Subprojects\"} (scope ids or project_id) or {\"entity\":\"Projects\"} (scope ids) copies a whole subproject " +
                        "(with its child subprojects and their tasks, in the same project) or a whole project (with its subprojects and tasks) as the app's Duplicate + " +
                        "Tasks does, with optional new_name (one copy) or name_suffix; expenses, billing rates, time logs and links to tasks outside the copy are not copied; " +
                        "needs an administrator login; up to " + MaxCascadeRows.ToString() + " rows in all");
                else
                    H.Add("create: args {\"project_id\":id or \"new_project_name\":text (a new project can also have " +
                        "\"project_assignee_ids\":[user or workgroup ids, at most 10, you among them: with no assignment a project is visible to everyone, with one only to those users; pass on the visibility warning in the result in plain words]), " +
                        "\"subproject_id\":id (optional), \"tasks\":[{\"name\":..,\"hours\":..,\"start\":\"yyyy-MM-dd\",\"assignee_ids\":[ids]" +
                        ",\"new_resources\":[{\"name\":..,\"type\":\"Human|Material|Machine\"}] for a person or role the task needs that find_entities did not find (nothing is created: the user is told to add it)" +
                        ",\"after\":index of an earlier task in the list (finish to start)" +
                        ", \"predecessors\" and \"successors\":[{\"task\":position or name of another task in the list, or the id of an existing open task of the project" +
                        ",\"type\":\"FS|SS|FF|SF\",\"lag\":days}]}]}; up to " + 25.ToString() + " tasks; assignees must exist (ids from find_entities)");
            }
            // With no offered ops, the list is empty.
            return H;
        }

        private static object ProposeDestructive(AiToolContext ctx, List<object> RawOps, string sArgs, System.Diagnostics.Stopwatch Watch)
        {
            // The checks run in a fixed order: the user must have asked, all ops must be
            // destructive, all must be one kind, the model must not exclude that kind, and the
            // user must hold the matching right.
            if (!ctx.DestructiveRequested)
                throw new AiToolError("The user has not asked to delete or merge anything. Answer in words; " +
                    "if it may help, say the user can ask for it, for example 'merge these two tasks'.");
            // Every change goes in a proposal of its own: one kind (delete/merge/split/copy/create) per proposal.
            if (RawOps.Any(o => !IsDestructiveOpName(o)))
                throw new AiToolError("delete, merge, split, copy and create go in a proposal of their own. " +
                    "Propose the other changes in a separate call after the user has applied this one.");
            // Names are trimmed and lower-cased before Distinct, so "Delete" and "delete " count
            // as one kind.
            string[] kinds = RawOps.Select(o => Str((Dictionary<string, object>)o, "op").Trim().ToLowerInvariant()).Distinct().ToArray();
            if (kinds.Length > 1)
                throw new AiToolError("Put each of delete, merge, split, copy and create in a proposal of its own.");
            // Delete and merge remove records. Split, copy and create add records. Each group has
            // its own model exclusion and user right.
            bool bRemoves = kinds[0] == "delete" || kinds[0] == "merge";
            if (bRemoves && ctx.DeletesExcluded())
                throw new AiToolError("Deleting and merging records is turned off for this AI model. Answer in words.");
            if (!bRemoves && ctx.CreatesExcluded())
                throw new AiToolError("Creating records (split, copy and create) is turned off for this AI model. Answer in words.");
            if (bRemoves && !ctx.HasRight(UserSet.UR_PT_DEL))
                throw new AiToolError("This user does not hold the right \"" + UserSet.UR_NAME_PT_DEL + "\", so the assistant cannot delete or merge tasks. Answer in words.");
            if (!bRemoves && !ctx.HasRight(UserSet.UR_PT_NEW))
                throw new AiToolError("This user does not hold the right \"" + UserSet.UR_NAME_PT_NEW + "\", so the assistant cannot split, copy or create tasks. Answer in words.");
            // The proposal is marked destructive with its kind before a builder fills in its rows,
            // units and dependents.
            AiProposal Proposal = new AiProposal
            {
                Handle = NewProposalHandle(),
                Arguments = sArgs,
                OperationCount = RawOps.Count,
                Destructive = true,
                DestructiveKind = kinds[0],
            };
            if (kinds[0] == "delete")
                BuildDeleteProposal(ctx, Proposal, RawOps);
            else if (kinds[0] == "merge")
                BuildMergeProposal(ctx, Proposal, RawOps);
            else
                BuildCreateProposal(ctx, Proposal, RawOps, kinds[0]);
            // Every kind goes through the same finishing step, which may still refuse the proposal
            // when nothing would change.
            return FinishDestructive(ctx, Proposal, sArgs, Watch);
        }

        private static object FinishDestructive(AiToolContext ctx, AiProposal Proposal, string sArgs, System.Diagnostics.Stopwatch Watch)
        {
            // If no row would change, a "Refused" event is logged and the result is returned with
            // false. Nothing is added to the context.
            int nChanged = Proposal.WillChange;
            if (nChanged == 0)
            {
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Refused", Operations = Proposal.OperationCount,
                    Matched = Proposal.Matched, Skipped = Proposal.Skipped, Detail = "nothing would change", Arguments = sArgs });
                return ProposalResult(Proposal, (Proposal.CreatesOnly ? "Nothing would be created" : "Nothing would be deleted") + ", so there is nothing for the user to apply. Say why, from the skipped reasons.", false);
            }
            // These are the distinct projects of the rows that change, compared ignoring case.
            // Rows with an empty ProjectId are left out.
            List<string> ProjectIds = Proposal.Rows.Where(r => r.WillChange && r.ProjectId.Length > 0).Select(r => r.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            long nTasksIn = 0;
            // The count query runs only when there are projects, because an empty IN list would
            // not be valid SQL.
            if (ProjectIds.Count > 0)
                foreach (DataRow r in Exec(ctx, "SELECT CAST(ProjectID AS nvarchar(36)) AS pid, COUNT(*) AS n FROM ProjectTasks WHERE ProjectID IN (" + string.Join(",", ProjectIds.Select(_ => "?")) + ") GROUP BY ProjectID",
                    ProjectIds.Cast<object>().ToList()).Rows)
                    nTasksIn += Convert.ToInt64(r["n"], System.Globalization.CultureInfo.InvariantCulture);
            // The limit applies to the sum over all touched projects, not per project. For
            // example, two projects of 600 tasks each give 1200.
            if (nTasksIn > MaxSnapshotRows)
                throw new AiToolError("The project holds " + nTasksIn.ToString() + " tasks, more than the " + MaxSnapshotRows.ToString() +
                    " the assistant can change safely. Tell the user to make this change in the grid.");
            Proposal.DeletedProjects = ProjectIds;
            // Task rows (empty Entity) that are deleted or merged, plus every row of dependent
            // groups marked Delete. Two merged tasks and one group of 3 rows give 5.
            Proposal.DeleteCount = Proposal.Rows.Count(r => r.WillChange && r.Entity.Length == 0 && (r.Property == "Delete" || r.Property == "Merge"))
                + Proposal.Dependents.Where(g => g.Delete).Sum(g => g.RowIds.Count);
            Proposal.CreateCount = Proposal.CreatedRowCount();
            Proposal.Description = Proposal.DestructiveKind == "delete" ? (Proposal.Rows.Any(r => r.Entity.Length > 0) ? "Delete" : "Delete tasks")
                : Proposal.DestructiveKind == "merge" ? "Merge tasks"
                : Proposal.DestructiveKind == "split" ? "Split tasks"
                : Proposal.DestructiveKind == "copy" ? (Proposal.CreateUnits.Any(u => u.Container.Length > 0) ? "Copy" : "Copy tasks")
                : "Create tasks";
            Proposal.NeedsConfirm = true;
            // Both forms end in " Apply the change?", which the assignment note below relies on
            // when it cuts that ending off. A split also names how many tasks it shortens, one per
            // create unit.
            Proposal.ConfirmText = Proposal.CreatesOnly
                ? "This will create " + Proposal.CreatedWhat() + (Proposal.DestructiveKind == "split" ? " and shorten " + Proposal.CreateUnits.Count.ToString() + " task" + (Proposal.CreateUnits.Count == 1 ? "" : "s") : "") + ". Apply the change?"
                : "This will delete " + Proposal.DeletedWhat() + " and create " + Proposal.CreateCount.ToString() + ". Apply the change?";
            Proposal.UndoWarning = Proposal.CreatesOnly
                ? "Undo deletes what this created. Notifications already sent for the new tasks (webhooks, Zapier) cannot be recalled."
                : "Undo recreates deleted tasks with their original ids. Notifications already sent for the deletions (webhooks, Zapier) cannot be recalled.";
            // A project created with assignees is visible only to them: say it where the user sees the proposal.
            if (Proposal.ProjectAssignNote.Length > 0)
            {
                // The fixed ending is removed by length, the visibility text and the note are
                // added, and the ending is put back.
                Proposal.ConfirmText = Proposal.ConfirmText.Substring(0, Proposal.ConfirmText.Length - " Apply the change?".Length)
                    + " Projects with no user assignments are visible to all users. If any users are assigned, the project is then only visible to those users. " + Proposal.ProjectAssignNote + " Apply the change?";
                Proposal.UndoWarning += " Assigning users to a project, or removing them, may notify them by e-mail if they have project assignment e-mail turned on. Undo cannot recall e-mails that are sent.";
            }
            Proposal.Warnings.Add(Proposal.UndoWarning);
            // When any dependent group is detached, the confirm text is rebuilt in its delete form
            // with the detail line, and the line is also added as a warning.
            if (Proposal.Dependents.Any(d => d.Detach))
            {
                string sDetailLine = "Time logs and the other records that only refer to what is deleted stay, with that reference empty.";
                Proposal.ConfirmText = "This will delete " + Proposal.DeletedWhat() + " and create " + Proposal.CreateCount.ToString() + ". " + sDetailLine + " Apply the change?";
                Proposal.Warnings.Add(sDetailLine);
            }
            // Registration, the turn counter and the event follow the same steps as the reorder
            // path, with the count of missing resources added to the event.
            ctx.AddProposal(Proposal);
            ctx.TurnProposeCalls++;
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Proposed", Number = Proposal.Number, Operations = Proposal.OperationCount,
                Matched = Proposal.Matched, Changed = nChanged, Skipped = Proposal.Skipped, Missing = Proposal.NewResources.Count, ElapsedMs = (int)Watch.ElapsedMilliseconds, Arguments = sArgs });
            return ProposalResult(Proposal,
                (ctx.TurnProposeCalls > 1 ? "This replaces your earlier proposal in this turn; the user sees only this one. " : ""), true);
        }

        /// <summary>
        /// Reads the rows that refer to the given tasks and groups them by
        /// (table, task), and notes which tasks other records block from deletion.
        /// </summary>
        internal static DependentFacts LoadDependents(AiToolContext ctx, List<string> TaskIds)
        {
            DependentFacts F = new DependentFacts();
            // With no ids, this returns at once. The IN and OR clauses below would otherwise be
            // empty and not valid SQL.
            if (TaskIds.Count == 0) return F;
            string sIds = string.Join(",", TaskIds.Select(_ => "?"));
            int nRows = 0;
            foreach (string[] T in DependentTables)
            {
                // TOP is one above the limit, so an overflow is detectable without reading every
                // row. T[0] is the table, T[1] the referring column and T[2] its label.
                DataTable dt = Exec(ctx, "SELECT TOP (" + (MaxDependentRows + 1).ToString() +
                    ") CAST(GUID AS nvarchar(36)) AS g, Modified AS m, CAST([" + T[1] + "] AS nvarchar(36)) AS c" +
                    " FROM [" + T[0] + "] WHERE [" + T[1] + "] IN (" + sIds + ")", TaskIds.Cast<object>().ToList());
                foreach (DataRow r in dt.Rows)
                {
                    string sFrom = Convert.ToString(r["c"]);
                    // Groups are keyed by table and task id. The id is compared ignoring case,
                    // because the database text may differ in case from the given ids.
                    AiDependentGroup G = F.Groups.FirstOrDefault(x => string.Equals(x.Table, T[0], StringComparison.Ordinal)
                        && string.Equals(x.FromId, sFrom, StringComparison.OrdinalIgnoreCase));
                    if (G == null)
                    {
                        // FromId is copied from TaskIds, so later lookups by the caller's id match
                        // exactly.
                        G = new AiDependentGroup { Table = T[0], Column = T[1], FromId = TaskIds.First(i => string.Equals(i, sFrom, StringComparison.OrdinalIgnoreCase)) };
                        F.Groups.Add(G);
                    }
                    string sRow = Convert.ToString(r["g"]);
                    G.RowIds.Add(sRow);
                    G.Modified[sRow] = r["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["m"]);
                    int n;
                    // TryGetValue leaves n at 0 for a task not yet counted. Count is a per-task
                    // total across all tables.
                    F.Count.TryGetValue(G.FromId, out n);
                    F.Count[G.FromId] = n + 1;
                    nRows++;
                }
                // The running total is checked after each table, so the error can come before
                // later tables are read. One table returning the full TOP row count already
                // exceeds the limit.
                if (nRows > MaxDependentRows)
                    throw new AiToolError("Those tasks have more than " + MaxDependentRows.ToString() + " linked records (time logs and the like), more than one proposal can move. Tell the user to do this in the grid.");
            }
            foreach (string[] T in BlockingTables)
            {
                // A task referred to by a blocking table gets that table's label as its reason. A
                // later table, or the checks below, overwrite it.
                DataTable dt = Exec(ctx, "SELECT DISTINCT CAST([" + T[1] + "] AS nvarchar(36)) AS c FROM [" + T[0] +
                    "] WHERE [" + T[1] + "] IN (" + sIds + ")", TaskIds.Cast<object>().ToList());
                foreach (DataRow r in dt.Rows)
                    F.Blocking[Convert.ToString(r["c"])] = T[2];
            }
            // Work orders are lists of task ids, so they are checked as a substring.
            DataTable wo = Exec(ctx, "SELECT CAST(Tasks AS nvarchar(max)) AS t FROM WorkOrders WHERE " +
                string.Join(" OR ", TaskIds.Select(_ => "CAST(Tasks AS nvarchar(max)) LIKE ?")),
                TaskIds.Select(i => (object)("%" + i + "%")).ToList());
            // The LIKE query only narrows down rows. Each list is then searched in memory, and
            // every given id found in it is marked blocked by work orders.
            foreach (DataRow r in wo.Rows)
            {
                string sList = Convert.ToString(r["t"]);
                foreach (string i in TaskIds)
                    if (sList.IndexOf(i, StringComparison.OrdinalIgnoreCase) >= 0)
                        F.Blocking[i] = "work orders";
            }
            // A task with child tasks is blocked as well.
            DataTable ch = Exec(ctx, "SELECT DISTINCT CAST(ParentID AS nvarchar(36)) AS c FROM ProjectTasks WHERE ParentID IN (" + sIds + ")", TaskIds.Cast<object>().ToList());
            // Child tasks are checked last, so their reason replaces any earlier one for the same
            // task.
            foreach (DataRow r in ch.Rows)
                F.Blocking[Convert.ToString(r["c"])] = "child tasks";
            return F;
        }

        /// <summary>
        /// Builds text such as "3 time logs, 1 expense" for one task, using the table labels in the
        /// order of DependentTables. It returns an empty string when nothing refers to the task.
        /// </summary>
        private static string DependentSummary(DependentFacts F, string sId, bool bBlockingOnly = false)
        {
            List<string> parts = new List<string>();
            foreach (string[] T in DependentTables)
            {
                // IsDetachable returns true for every table, so with bBlockingOnly set every table
                // is skipped and the result is empty.
                if (bBlockingOnly && AiToolSet.IsDetachable(T[0]))
                    continue;
                // Adds up every group for this table and task. The singular label from One is used
                // when n is 1.
                int n = F.Groups.Where(g => g.Table == T[0] && string.Equals(g.FromId, sId, StringComparison.OrdinalIgnoreCase)).Sum(g => g.RowIds.Count);
                if (n > 0)
                    parts.Add(n.ToString() + " " + (n == 1 ? One(T[2]) : T[2]));
            }
            return string.Join(", ", parts);
        }

        /// <summary>
        /// A summary task is reported before the project flag. An empty string means neither flag
        /// is set.
        /// </summary>
        private static string TaskFlagReason(AiWriteRowData R)
        {
            if (R.Summary) return "summary task";
            if (R.NeverAllowAi) return "project does not allow AI updates";
            return "";
        }
    }
}
