using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace cysafen
{
    /// <summary>The AI assistant's database tools: the limits the tools work under, and the proposals that edit projects and subprojects, shown to the user before anything is written.</summary>
    public static partial class AiToolSet
    {
        /// <summary>Shown when a project would be assigned while resource assignment is switched off.</summary>
        private const string ProjectResourcesOffText = "resource assignment is switched off for this AI model, so a project cannot be assigned to users.";

        /// <summary>Shown when a change would leave the user's own group off the project.</summary>
        internal const string SelfLockOutText = "After this change neither you nor a group you belong to would be assigned, so the project would disappear from your own view. Tell the user to make this change in the grid.";
        /// <summary>Hours of tolerance when reconciling task load against resource time.</summary>
        public const double LoadTolerance = 0.01;
        /// <summary>find_page_of_tasks page size.</summary>
        public const int SelectionPageTasks = 150;
        /// <summary>The most groups find_assignee_groups will return in one call.</summary>
        public const int MaxGroups = 200;

        /// <summary>Shown after a search with zero matches.</summary>
        public const string EmptySearchNote = "No field matches that word. If a candidate below is exactly what the user's own words name, use it; otherwise do not guess what it means and do not search again: call the ask_user tool now (do not reply in plain text that the data is missing), offering the closest candidates as options.";
        /// <summary>The largest page a read tool returns, whatever the caller asks.</summary>
        public const int MaxRows = 200;
        /// <summary>The page size when none was asked for.</summary>
        public const int DefaultRows = 50;
        /// <summary>The page size when no select list was given.</summary>
        public const int DefaultRowsAllFields = 10;
        /// <summary>The longest text argument a tool accepts.</summary>
        public const int MaxText = 300;
        /// <summary>Most characters of result JSON returned to the model in one call.</summary>
        public const int MaxResultChars = 60000;
        public const int CommandTimeoutSeconds = 30;
        /// <summary>
        /// ThreadStatic: each thread sees its own list, which starts as null there.
        /// </summary>
        [ThreadStatic]
        private static List<string> ResolvedNotes;

        /// <summary>The longest free-text filter value used as a LIKE search phrase.</summary>
        public const int MaxFilterValueChars = 400;

        /// <summary>
        /// The last SQL statement built for a data tool.
        /// </summary>
        [ThreadStatic]
        public static string LastSql;

        /// <summary>
        /// Measures one pivot rollup may sum per row.
        /// </summary>
        private const int MaxMetrics = 6;
        /// <summary>The most word-to-field meanings one create_search_terms call may save, or one user may accumulate.</summary>
        public const int MaxDefinitions = 10;
        /// <summary>The longest word or phrase one saved meaning may have.</summary>
        public const int MaxTermChars = 40;
        /// <summary>The longest explanation one saved meaning may have.</summary>
        public const int MaxMeaningChars = 200;

        /// <summary>The largest row offset any tool accepts.</summary>
        public const int MaxOffset = 1000000;

        /// <summary>The read timeout for export queries.</summary>
        public const int ExportTimeoutSeconds = 120;
        /// <summary>The longest title the model may give exported columns.</summary>
        public const int MaxExportTitleChars = 60;
        /// <summary>The most operations one proposal may carry.</summary>
        public const int MaxOperationsPerProposal = 10;
        /// <summary>The most rows one proposal may change.</summary>
        public const int MaxRowsPerProposal = 200;
        /// <summary>The largest row snapshot a proposal may name.</summary>
        public const int MaxSnapshotRows = 2000;
        /// <summary>The most changes one model turn may prepare.</summary>
        public const int MaxProposeCallsPerTurn = 3;
        private const string NoChangeIntentMessage = "The user has not asked for a change. Answer in words; if a change may help, say the user can ask for it, for example 'set these tasks to 100 percent'.";
        /// <summary>
        /// The 8-4-4-4-12 hex form of a GUID, in either case, without braces.
        /// </summary>
        private const string GuidPattern = "[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}";
        /// <summary>
        /// 3650 days is about ten years.
        /// </summary>
        public const int MaxMoveDays = 3650;
        /// <summary>A dependency graph read may hold this many predecessor or successor rows.</summary>
        public const int MaxDependentRows = 20000;
        /// <summary>More affected predecessors than this gets a refusal rather than a wall of text.</summary>
        public const int MaxCascadeRows = 100;
        /// <summary>Shown wherever a caller would route an operation to TaskAssignments.</summary>
        private const string ResourcesOffText = "resource assignment is switched off for this AI model, so assignee_ids and new_resources cannot be used.";
        /// <summary>The most net-new resource rows one proposal may carry.</summary>
        private const int MaxNewResourcesPerProposal = 10;
        /// <summary>The most links one created task may declare in `links`.</summary>
        private const int MaxCreateLinksPerTask = 10;
        /// <summary>The most `links` a whole create_tasks proposal may declare.</summary>
        private const int MaxCreateLinks = 50;
        /// <summary>The most distinct linked tasks (the union of all endpoints) one create_tasks proposal may span.</summary>
        private const int MaxCreateLinkedTasks = 25;

        /// <summary>The largest candidate list a selection read collects before it stops.</summary>
        public const int MaxProviderRows = 400;
        /// <summary>The most rows one preview or review lists in full.</summary>
        public const int MaxCheckedRows = 25;
        private const int MaxProposalWarnings = 20;
        public const int MaxSnapshotTasks = 150;
        public const double NearCriticalDays = 2.0;

        // ----------------- project and subproject properties ---------------------------------

        /// <summary>An operation that edits a project or a subproject.</summary>
        private static bool IsEntityEditOp(object o)
        {
            var op = o as Dictionary<string, object>;
            // The op name is trimmed and lowercased, so "Set_Property " matches. An item that is
            // not a dictionary is never an entity edit.
            if ((op == null || Str(op, "op").Trim().ToLowerInvariant() != "set_property"))
                return false;
            var entity = Str(op, "entity").Trim();
            return string.Equals(entity, "Projects", StringComparison.OrdinalIgnoreCase)
                || string.Equals(entity, "Subprojects", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A set_property without an entity whose ids all name visible projects, or all visible subprojects, and no task, gets that entity filled in.</summary>
        private static void InferEntityEdits(AiToolContext ctx, List<object> RawOps)
        {
            foreach (var o in RawOps)
            {
                var op = o as Dictionary<string, object>;
                if ((op == null || Str(op, "op").Trim().ToLowerInvariant() != "set_property") || IsGiven(op, "entity"))
                    continue;
                var s = IsGiven(op, "scope") ? op["scope"] as Dictionary<string, object> : null;
                // The scope must hold ids and nothing else.
                if ((s == null || s.Count != 1 || !IsGiven(s, "ids")))
                    continue;
                var ids = List(s, "ids").Select(x => Convert.ToString(x, CultureInfo.InvariantCulture).Trim()).ToList();
                if (ids.Count == 0)
                    continue;
                // Any id that is not GUID-shaped leaves the operation untouched, so only
                // GUID-shaped ids reach the lookups.
                if (ids.Any(id => (!GuidRx.IsMatch(id))))
                    continue;
                // If any id is a visible task, the operation is left as a task edit, even when
                // other ids are projects.
                if (VisibleProjectTaskIds(ctx, ids).Count > 0)
                    continue;
                // Counts are compared with the distinct ids, so ids [a, a, b] need two visible
                // rows. Projects are tried first. Ids that mix projects and subprojects match
                // neither table and leave the operation without an entity.
                if (VisibleEntityIds(ctx, "Projects", ids).Count == ids.Distinct(StringComparer.OrdinalIgnoreCase).Count())
                    op["entity"] = "Projects";
                else if (VisibleEntityIds(ctx, "Subprojects", ids).Count == ids.Distinct(StringComparer.OrdinalIgnoreCase).Count())
                    op["entity"] = "Subprojects";
            }
        }

        public static string EntityTable(string sEntity)
        {
            // Any value other than exactly "Subprojects" maps to Projects. The comparison is
            // case-sensitive, and subprojects live in the Subsystems table.
            return sEntity != "Subprojects" ? "Projects" : "Subsystems";
        }

        internal static string EntityEditRefusal(AiToolContext ctx)
        {
            // An empty string means the edit is allowed. Permission is taken from
            // CanDeleteProjects.
            return !CanDeleteProjects(ctx) ? "Editing projects and subprojects needs an administrator with the right to administer projects. Tell the user to make this change in the grid." : "";
        }

        private static object ProposeEntityEdit(AiToolContext ctx, List<object> RawOps, string sArgs, Stopwatch Watch)
        {
            // Entity edits cannot share a proposal with task operations.
            if (RawOps.Any(o => (!IsEntityEditOp(o))))
                throw new AiToolError("Changes to projects and subprojects go in a proposal of their own. Propose the task changes in a separate call after the user has applied this one.");
            var sBlocked = EntityEditRefusal(ctx);
            if (sBlocked.Length > 0)
                throw new AiToolError(sBlocked);
            var P = new AiProposal { Handle = NewProposalHandle(), Arguments = sArgs, OperationCount = RawOps.Count, EntityEdit = true };
            var AssignmentRowIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var Descriptions = new List<string>();
            // Without UR_PROJ_EDIT_MGR, the user may only change rows whose project has no manager
            // or is managed by this user.
            var OwnOnly = !ctx.HasRight(UserSet.UR_PROJ_EDIT_MGR);
            for (var i = 0; (i < RawOps.Count); i++)
            {
                var o = (Dictionary<string, object>)RawOps[i];
                var sLabel = "operations[" + i + "]: ";
                // IsEntityEditOp has already limited entity to these two values, in any case.
                var sEntity = string.Equals(Str(o, "entity").Trim(), "Subprojects", StringComparison.OrdinalIgnoreCase) ? "Subprojects" : "Projects";
                var sMode = Str(o, "mode").Trim().ToLowerInvariant();
                var W = AiWriteRegistry.Find(sEntity, Str(o, "property"));
                if (W == null)
                    throw new AiToolError(sLabel + "unknown property '" + ClipText(Str(o, "property"), MaxTermChars) + "' for " + sEntity + ". Writable: " + string.Join(", ", AiWriteRegistry.For(sEntity).Select(p => p.Name)) + ".");
                if (sMode.Length == 0)
                    sMode = "set";
                // The echoed mode is clipped to MaxProposalWarnings (20) characters.
                if (!W.Modes.Contains(sMode))
                    throw new AiToolError(sLabel + (W.Modes.Length == 1 ? "a " + (sEntity == "Projects" ? "project" : "subproject") + " property allows mode set only." : W.Name + " allows mode " + string.Join(" or ", W.Modes) + ", not '" + ClipText(sMode, MaxProposalWarnings) + "'."));
                var OpScope = IsGiven(o, "scope") ? o["scope"] as Dictionary<string, object> : null;
                // Only an ids list is accepted, so each edit names its rows exactly.
                if (OpScope == null || OpScope.Count != 1 || !IsGiven(OpScope, "ids"))
                    throw new AiToolError(sLabel + "scope for " + sEntity + " is {\"ids\":[...]}: ids from find_entities, never a filter or a project_id.");
                object value;
                if (!o.TryGetValue("value", out value) || value == null)
                    throw new AiToolError(sLabel + W.Name + " needs a value.");
                // Assignment rows are built elsewhere and do not go through the value checks
                // below.
                if (W.Name == "Assignment")
                {
                    AddProjectAssignmentRows(ctx, P, i, sLabel, sMode, value, OpScope, AssignmentRowIds, OwnOnly, Descriptions);
                    continue;
                }
                object jsonValue;
                string sValue;
                var dValue = DateTime.MinValue;
                if (W.IsDate)
                {
                    // Only the exact form yyyy-MM-dd is accepted, with a year from 1990 to 2100.
                    // "2026-3-31" and "2101-01-01" are both refused.
                    if (!DateTime.TryParseExact(Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dValue) || dValue.Year < 1990 || dValue.Year > 2100)
                        throw new AiToolError(sLabel + W.Name + " needs a date like 2026-03-31.");
                    jsonValue = dValue;
                    sValue = dValue.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                else
                {
                    if (!(value is string))
                        throw new AiToolError(sLabel + W.Name + " needs text.");
                    // Control characters are removed before the trim and the length check, so
                    // "Alpha\tBeta" becomes "AlphaBeta" and is measured at 9 characters.
                    var sText = new string(((string)value).Where(c => !char.IsControl(c)).ToArray()).Trim();
                    if (sText.Length == 0)
                        throw new AiToolError(sLabel + W.Name + " needs some text.");
                    if (sText.Length > 255)
                        throw new AiToolError(sLabel + W.Name + " is " + sText.Length + " characters; at most 255. Shorten it.");
                    jsonValue = sText;
                    sValue = sText;
                }
                Descriptions.Add("Set " + W.Phrase + " of " + (sEntity == "Projects" ? "projects" : "subprojects"));
                var Rows = ReadEntityRows(ctx, sEntity, OpScope, i, "editing", "edits");
                if (Rows.Count == 0)
                    throw new AiToolError(sLabel + "no " + (sEntity == "Projects" ? "project" : "subproject") + " was found. Use ids from find_entities.");
                // One positional ? per row, matched in order to Args, as OleDb parameters have no
                // names.
                var sIn = string.Join(",", Rows.Select(x => "?"));
                var Args = Rows.Select(f => (object)f.Id).ToList();
                var Cur = (sEntity == "Projects")
                    ? Exec(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, ISNULL(Status, '') AS st, StartDate AS sd, FinishDate AS fd, ISNULL(CAST(ManagerID AS nvarchar(36)), '') AS mg FROM Projects WHERE GUID IN (" + sIn + ")", Args)
                    : Exec(ctx, "SELECT CAST(Subsystems.GUID AS nvarchar(36)) AS g, ISNULL(Subsystems.Status, '') AS st, Subsystems.StartDate AS sd, Subsystems.FinishDate AS fd, ISNULL(CAST(Projects.ManagerID AS nvarchar(36)), '') AS mg FROM Subsystems JOIN Projects ON Projects.GUID = Subsystems.ProjectUID WHERE Subsystems.GUID IN (" + sIn + ")", Args);
                foreach (var R in Rows)
                {
                    // The key joins entity, property and id, so two operations may set different
                    // properties of one row, but the same property of the same row twice is
                    // refused. The set is shared with AddProjectAssignmentRows, so assignment rows
                    // are checked against the same keys.
                    if ((!AssignmentRowIds.Add(sEntity + "|" + W.Name + "|" + R.Id)))
                        throw new AiToolError("Two operations change " + W.Name + " of the same " + (sEntity == "Projects" ? "project" : "subproject") + ". Put each in one operation.");
                    // Found is null when the row was not read back. The old value then shows as
                    // "(none)", and the manager check is not applied.
                    var Found = Cur.Rows.Cast<DataRow>().FirstOrDefault(r => (string.Equals(Convert.ToString(r["g"]), R.Id, StringComparison.OrdinalIgnoreCase)));
                    var Proposal = new AiProposalRow { Entity = sEntity, TaskId = R.Id, TaskName = R.Name, ProjectId = R.ProjectId, ProjectName = R.ProjectName, Property = W.Name, NewValue = jsonValue, NewText = sValue, SetDate = dValue, Modified = R.Modified, OperationIndex = i };
                    var sOld = "";
                    if ((Found != null))
                    {
                        switch (W.Name)
                        {
                            case "Name":
                                // The old name comes from ReadEntityRows, not from the query
                                // above, which has no name column.
                                sOld = R.Name;
                                break;
                            case "Status":
                                sOld = Convert.ToString(Found["st"]);
                                break;
                            case "StartDate":
                                sOld = (Found["sd"] != DBNull.Value) ? Convert.ToDateTime(Found["sd"]).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
                                break;
                            case "FinishDate":
                                sOld = (Found["fd"] != DBNull.Value) ? Convert.ToDateTime(Found["fd"]).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
                                break;
                        }
                    }
                    Proposal.OldText = (sOld.Length == 0) ? "(none)" : sOld;
                    // Skip reasons are checked in this order, and only the first applies. The
                    // manager check runs only for a user without UR_PROJ_EDIT_MGR and a row that
                    // has a manager, so an unmanaged row stays editable. For a subproject, the
                    // manager is read from its owning project.
                    if (R.NeverAllowAi)
                        Proposal.SkipReason = "project does not allow AI updates";
                    else if (((OwnOnly && Found != null && Convert.ToString(Found["mg"]).Length > 0) && (!string.Equals(Convert.ToString(Found["mg"]), ctx.UserId, StringComparison.OrdinalIgnoreCase))))
                        Proposal.SkipReason = "managed by another manager";
                    else if ((string.Equals(sOld, sValue, StringComparison.Ordinal)))
                        Proposal.SkipReason = "already at that value";
                    // Skipped rows are kept too, so the user sees why each one is left alone.
                    P.Rows.Add(Proposal);
                }
            }

            // Runs before the result is built and throws, so a date shift is never stored as a
            // plain edit.
            RefuseDateShiftAsEdit(ctx, P);
            P.Description = string.Join("; ", Descriptions.Distinct());
            if (P.Rows.Count == 0)
                return new Dictionary<string, object> { { "summary", "No matching rows. Nothing to propose." }, { "matched", 0 }, { "will_change", 0 }, { "skipped", new List<object>() }, { "warnings", new List<object>() } };
            // No proposal is stored and TurnProposeCalls is not raised, so the user has nothing to
            // apply and an earlier proposal from this turn is not replaced.
            if (P.WillChange == 0)
            {
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Refused", Operations = RawOps.Count, Matched = P.Matched, Skipped = P.Skipped, Detail = "nothing would change", Arguments = sArgs });
                return ProposalResult(P, "Nothing would change, so there is nothing for the user to apply. ", false);
            }
            if (P.Rows.Any(r => r.Entity == "Projects" && (r.Property == "StartDate" || r.Property == "FinishDate")))
                P.Warnings.Add("Project dates can be rolled up from the project's tasks and subprojects; the result shows what was saved.");
            // Runs before AddProposal, so the stored proposal already holds the assignment rows.
            FinishProjectAssignment(ctx, P);
            // Read before the increment below: any earlier stored proposal in this turn means this
            // one replaces it.
            var bReplaces = ctx.TurnProposeCalls > 0;
            ctx.AddProposal(P);
            ctx.TurnProposeCalls++;
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Proposed", Number = P.Number, Operations = RawOps.Count, Matched = P.Matched, Changed = P.WillChange, Skipped = P.Skipped, ElapsedMs = (int)Watch.ElapsedMilliseconds, Arguments = sArgs });
            return ProposalResult(P, bReplaces ? "This replaces your earlier proposal in this turn; the user sees only this one. " : "", true);
        }

        /// <summary>Setting both dates of a project that has tasks by the same number of days is a move: it is refused with the move_project operation to use instead.</summary>
        private static void RefuseDateShiftAsEdit(AiToolContext ctx, AiProposal P)
        {
            foreach (var g in P.Rows.Where(r => r.WillChange && (r.Entity == "Projects") && ((r.Property == "StartDate") || (r.Property == "FinishDate"))).GroupBy(r => r.TaskId))
            {
                var Deltas = new List<int>();
                foreach (var r in g)
                {
                    var dOld = default(DateTime);
                    if (DateTime.TryParseExact(r.OldText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dOld))
                        Deltas.Add((r.SetDate - dOld).Days);
                }
                // Deltas.Count == 2 relies on the duplicate check in ProposeEntityEdit, which
                // allows at most one StartDate row and one FinishDate row per project. Both old
                // dates must parse, and "(none)" does not, so a project missing either date is
                // never refused here. For example, start 2026-03-01 to 2026-03-08 and finish
                // 2026-04-01 to 2026-04-08 are both +7, so a project with tasks is refused with
                // days 7.
                if (Deltas.Count == 2 && Deltas[0] == Deltas[1] && Exec(ctx, "SELECT TOP 1 1 FROM ProjectTasks WHERE ProjectID = ?", new List<object>() { g.Key }).Rows.Count > 0)
                    throw new AiToolError("Setting a project's start and finish dates does not move its tasks. To move the project, call propose_changes with one operation: {\"op\":\"move_project\",\"args\":{\"project_id\":\"" + g.Key + "\",\"days\":" + Deltas[0] + "}}.");
            }
        }

        /// <summary>The group with no parent, its GUID cast to text; empty when there is none.</summary>
        private static string TopLevelGroupId(AiToolContext ctx)
        {
            // A parentless group is one whose ParentUID is null or empty.
            var T = Exec(ctx, "SELECT TOP 1 CAST(GUID AS nvarchar(36)) FROM Users WHERE ParentUID IS NULL OR ParentUID = ''", new List<object>());
            return (T.Rows.Count > 0) ? Convert.ToString(T.Rows[0][0]) : "";
        }

        /// <summary>Groups allocated to each requested project (OrgObjects where ObjectID is the project), looked up by project id case-insensitively. A project with no allocation row, or one allocated to the top-level group, comes back as an empty list.</summary>
        internal static Dictionary<string, List<string>> ReadProjectAssignments(AiToolContext ctx, List<string> ProjectIds)
        {
            var M = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // Every requested id gets an entry, so callers can index the result directly. Ids that
            // differ only in case share one entry.
            foreach (var s in ProjectIds)
                M[s] = new List<string>();
            if (ProjectIds.Count == 0)
                return M;
            var sTopLevel = TopLevelGroupId(ctx);
            // Ids go in pages of 500 to bound the number of parameters in one statement.
            for (var i = 0; i < ProjectIds.Count; i += 500)
            {
                var Page = ProjectIds.Skip(i).Take(500).ToList();
                var Args = Page.Cast<object>().ToList();
                foreach (DataRow r in Exec(ctx, "SELECT CAST(ObjectID AS nvarchar(36)) AS o, CAST(OrganizationID AS nvarchar(36)) AS u FROM OrgObjects WHERE ObjectID IN (" + string.Join(",", Page.Select(x => "?")) + ")", Args).Rows)
                {
                    var Id = Convert.ToString(r["o"]);
                    var Org = (r["u"] != DBNull.Value) ? Convert.ToString(r["u"]).Trim() : "";
                    List<string> L;
                    // Blank or null group ids and repeats are dropped. Rows for ids that were not
                    // requested are ignored.
                    if (Org.Length > 0 && M.TryGetValue(Id, out L) && !L.Contains(Org, StringComparer.OrdinalIgnoreCase))
                        L.Add(Org);
                }
            }
            // A project allocated to the top-level group has its whole list cleared, even if other
            // groups are listed too. AssigneeTextFor then shows "All users", the same as for a
            // project with no allocation row.
            if (sTopLevel.Length > 0)
            {
                foreach (var sId in M.Keys.ToList())
                {
                    if (M[sId].Contains(sTopLevel, StringComparer.OrdinalIgnoreCase))
                        M[sId] = new List<string>();
                }
            }
            return M;
        }

        /// <summary>Display names for the group ids that meet the caller's scope on the Users entity; the rest are omitted.</summary>
        internal static Dictionary<string, string> ScopedUserNames(AiToolContext ctx, List<string> Ids)
        {
            var Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (Ids.Count == 0)
                return Names;
            AiEntity uent;
            try
            {
                // If the Users entity is not available to the caller, no names are returned, so
                // every id counts as one the caller cannot see.
                uent = GetEntity(ctx, "Users");
            }
            catch (AiToolError)
            {
                return Names;
            }
            for (var i = 0; i < Ids.Count; i += 200)
            {
                // Non-GUID ids are dropped before the query and never get a name. The filter goes
                // through BuildWhere, so the caller's scope on Users applies.
                var Page = Ids.Skip(i).Take(200).Where(id => GuidRx.IsMatch(id)).Cast<object>().ToList();
                if (Page.Count == 0)
                    continue;
                var PArgs = new List<object>();
                var w = BuildWhere(ctx, uent, new List<object>() { new Dictionary<string, object> { { "field", "Id" }, { "op", "in" }, { "value", Page } } }, PArgs);
                foreach (DataRow r in Exec(ctx, "SELECT CAST(" + uent.Field("Id").Expression + " AS nvarchar(36)) AS g, " + uent.Field("Name").Expression + " AS n FROM " + uent.From + " " + w, PArgs).Rows)
                    Names[Convert.ToString(r["g"])] = Convert.ToString(r["n"]);
            }
            return Names;
        }

        /// <summary>Names for a row's group ids: the names in scope joined in order, then a count of the ids that are not. `sEmpty` decides what an empty list reads as.</summary>
        internal static string AssigneeText(AiToolContext ctx, List<string> Ids, Dictionary<string, string> ScopedNames, string sEmpty)
        {
            if (Ids.Count == 0)
                return sEmpty;
            // Keeps the order of Ids. Names are replaced by aliases when ExcludeUserNames is set.
            var Names = Ids.Where(i => ScopedNames.ContainsKey(i)).Select(i => ctx.ExcludeUserNames ? ctx.AliasFor(ScopedNames[i]) : ScopedNames[i]).ToList();
            // For example, three ids with one in scope named "Ops" read "Ops and 2 other people".
            // One id out of scope reads "1 person you cannot see".
            var nHidden = Ids.Count - Names.Count;
            if (nHidden == 0)
                return string.Join(", ", Names);
            var sWho = (nHidden == 1) ? "person" : "people";
            return Names.Count > 0 ? string.Join(", ", Names) + " and " + nHidden.ToString() + " other " + sWho : nHidden.ToString() + " " + sWho + " you cannot see";
        }

        internal static string AssigneeTextFor(AiToolContext ctx, List<string> Ids)
        {
            return AssigneeText(ctx, Ids, ScopedUserNames(ctx, Ids), "All users");
        }

        internal static bool SameIdSet(List<string> A, List<string> B)
        {
            // Order and letter case do not matter, so ["A1", "b2"] equals ["B2", "a1"].
            return A.Count == B.Count && !A.Except(B, StringComparer.OrdinalIgnoreCase).Any() && !B.Except(A, StringComparer.OrdinalIgnoreCase).Any();
        }

        internal static bool LocksOutSelf(AiToolContext ctx, List<string> Final)
        {
            // An empty final list reads as "All users", so it cannot lock anyone out. A superuser
            // is never locked out.
            if ((Final.Count == 0 || (ctx.gv.UserLogin != null && ctx.gv.UserLogin.bSuperuser)))
                return false;
            // Otherwise at least one final group must be in ctx.Ancestors.
            return !Final.Any(f => (ctx.Ancestors.Contains(f, StringComparer.OrdinalIgnoreCase)));
        }

        internal static bool IsTopLevelGroupId(AiToolContext ctx, string sId)
        {
            var Row = Exec(ctx, "SELECT Workgroup, ISNULL(ParentUID, '') AS p FROM Users WHERE GUID = ?", new List<object>() { sId });
            // True only for an existing row with Workgroup above 0 (null read as 0) and a null or
            // blank ParentUID. An unknown id gives false.
            return (Row.Rows.Count > 0 && Convert.ToInt32(Row.Rows[0]["Workgroup"] == DBNull.Value ? 0 : Row.Rows[0]["Workgroup"]) > 0 && Convert.ToString(Row.Rows[0]["p"]).Trim().Length == 0);
        }
    }
}
