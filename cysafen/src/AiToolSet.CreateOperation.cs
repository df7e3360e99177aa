/*
 * Checks one "create" operation from an AI model's proposal and turns it into an AiCreateUnit,
 * plus display rows, warnings and resource entries on the shared AiProposal. BuildCreate merges an
 * optional scope object into args and rejects unknown keys. It then resolves an existing project
 * (and optional subproject) or a new project, checks project and task assignees, reads each task
 * and its backward link, and hands the links to ReadCreateLinks and CreateLinkPreflight.
 * ReadNewResources parses one task's new_resources list, and CheckNewResources merges a unit's new
 * resources into the proposal and rejects names that already exist as users. Each rejection throws
 * AiToolError with the operation (and task) position in front, so the model can correct that
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace cysafen
{
    public static partial class AiToolSet
    {
        /// <summary>
        /// Reads a create operation - an existing or new project, optionally a new subproject, and its new tasks -
        /// and adds its rows, warnings and create unit to the proposal.
        /// </summary>
        private static void BuildCreate(AiToolContext ctx, AiProposal P, int nIndex,
                                        Dictionary<string, object> O, Dictionary<string, object> A, ref int nCreated)
        {
            // Prefix for every error of this operation, e.g. index 2 gives "operations[2]: "; task
            // errors extend it with "tasks[t]: ".
            string sAt = "operations[" + nIndex + "]: ";
            // A2 starts as the caller's args and is replaced by a copy only when scope is merged,
            // so A itself is never written to.
            Dictionary<string, object> A2 = A;

            // A scope object is accepted only as misplaced args: it is merged into a copy of args
            // and then checked like any other args.
            if (IsMeaningful(O, "scope"))
            {
                Dictionary<string, object> S = O["scope"] as Dictionary<string, object>;
                // Throws if scope is not an object, if there are no args to merge into, if scope
                // holds a key outside the six create keys, or if a scope key is also set in args,
                // so a value is never silently overridden.
                if (S == null || A2 == null || S.Keys.Any(k => k != "project_id" && k != "new_project_name" && k != "subproject_id" && k != "new_subproject_name" && k != "project_assignee_ids" && k != "tasks")
                             || S.Keys.Any(k => IsMeaningful(A2, k)))
                    throw new AiToolError(sAt + "create takes args, no scope. Example: {\"op\":\"create\",\"args\":{\"project_id\":\"<id>\",\"tasks\":[{\"name\":\"Plan\",\"hours\":4},{\"name\":\"Build\",\"hours\":16,\"after\":0}]}}; for a new project give new_project_name instead of project_id (and, optionally, project_assignee_ids: [user or workgroup ids]).");
                A2 = new Dictionary<string, object>(A2);
                foreach (KeyValuePair<string, object> kv in S)
                    A2[kv.Key] = kv.Value;
            }
            // Reached with null only when there was no scope, since the scope branch already
            // throws on null args.
            if (A2 == null)
                throw new AiToolError(sAt + "create needs args. Example: {\"op\":\"create\",\"args\":{\"project_id\":\"<id>\",\"tasks\":[{\"name\":\"Plan\",\"hours\":4},{\"name\":\"Build\",\"hours\":16,\"after\":0}]}}; for a new project give new_project_name instead of project_id (and, optionally, project_assignee_ids: [user or workgroup ids]).");

            // Every key must be one the tool knows. A key it does not know is a misspelling (projects,
            // task_groups) or an instruction the AI model wrongly took for one more field, and ignoring it
            // would make the apply answer "1 task proposed" for a project it was never told to build.
            foreach (string k in A2.Keys)
                if (k != "project_id" && k != "new_project_name" && k != "subproject_id" && k != "new_subproject_name"
                        && k != "project_assignee_ids" && k != "tasks")
                    throw new AiToolError(sAt + "unknown arg '" + ClipText(k, CommandTimeoutSeconds) + "'. Example: {\"op\":\"create\",\"args\":{\"project_id\":\"<id>\",\"tasks\":[{\"name\":\"Plan\",\"hours\":4},{\"name\":\"Build\",\"hours\":16,\"after\":0}]}}; for a new project give new_project_name instead of project_id (and, optionally, project_assignee_ids: [user or workgroup ids]).");

            // Both given or neither given fails, so exactly one way of naming the project goes on.
            bool bHasProject = IsMeaningful(A2, "project_id");
            bool bNewProject = IsMeaningful(A2, "new_project_name");
            if (bHasProject == bNewProject)
                throw new AiToolError(sAt + "give exactly one of project_id (an existing project) and new_project_name. Example: {\"op\":\"create\",\"args\":{\"project_id\":\"<id>\",\"tasks\":[{\"name\":\"Plan\",\"hours\":4},{\"name\":\"Build\",\"hours\":16,\"after\":0}]}}; for a new project give new_project_name instead of project_id (and, optionally, project_assignee_ids: [user or workgroup ids]).");

            // The unit gathers project, subproject, tasks and links. It reaches the proposal only
            // at the end, after every check has passed.
            AiCreateUnit U = new AiCreateUnit { Kind = "create" };

            if (bNewProject)
            {
                // A new project is refused unless CanDeleteProjects holds for this context.
                if (!CanDeleteProjects(ctx))
                    throw new AiToolError(sAt + "creating a project needs an administrator login and the right \""
                        + UserSet.UR_NAME_ADMIN_OBJECTS + "\", which this user does not hold. Create the tasks in an existing project instead.");
                // Any subproject_id is refused for a new project. A new_subproject_name is still
                // allowed below.
                if (IsMeaningful(A2, "subproject_id"))
                    throw new AiToolError(sAt + "a new project has no subprojects yet; leave subproject_id out.");
                U.NewProject = true;
                U.NewProjectName = CleanName(Str(A2, "new_project_name"), sAt, "new_project_name");
                U.ProjectName = U.NewProjectName;   // a new task is referred to as a task of this project
            }
            else
            {
                // The unit takes id and name from the loaded project rather than from the given
                // text.
                ProjInfo T = LoadProject(ctx, Str(A2, "project_id").Trim(), sAt);
                U.ProjectId = T.Id;
                U.ProjectName = T.Name;
                if (IsMeaningful(A2, "subproject_id"))
                {
                    // The subproject is checked against the loaded project's id, and stored only
                    // after that call returns without throwing.
                    CheckSubproject(ctx, Str(A2, "subproject_id").Trim(), T.Id, sAt);
                    U.SubprojectId = Str(A2, "subproject_id").Trim();
                }
            }

            if (IsMeaningful(A2, "new_subproject_name"))
            {
                if (IsMeaningful(A2, "subproject_id"))
                    throw new AiToolError(sAt + "give subproject_id (an existing subproject) or new_subproject_name, not both. Example: {\"op\":\"create\",\"args\":{\"project_id\":\"<id>\",\"tasks\":[{\"name\":\"Plan\",\"hours\":4},{\"name\":\"Build\",\"hours\":16,\"after\":0}]}}; for a new project give new_project_name instead of project_id (and, optionally, project_assignee_ids: [user or workgroup ids]).");
                if (!CanDeleteProjects(ctx))
                    throw new AiToolError(sAt + "creating a subproject needs an administrator login and the right \""
                        + UserSet.UR_NAME_ADMIN_OBJECTS + "\", which this user does not hold. Create the tasks in an existing subproject instead.");
                U.NewSubprojectName = CleanName(Str(A2, "new_subproject_name"), sAt, "new_subproject_name");
                U.ContainerSubprojects = 1;
            }

            if (IsMeaningful(A2, "project_assignee_ids"))
            {
                // Only a new project takes project assignees here. An existing one is told to use
                // an Assignment change instead.
                if (!U.NewProject)
                    throw new AiToolError(sAt + "project_assignee_ids is for a new project (new_project_name). To assign an existing project, propose an Assignment change of the project.");
                if (AiModelSet.HasExclusionFlag(ctx.ExclusionFlags, AiModelSet.EF_RESOURCES))
                    throw new AiToolError(sAt + ProjectResourcesOffText);

                // Ids are trimmed and de-duplicated ignoring case before the limit, so "A", "a"
                // and " A " count as one of the 10.
                List<string> ProjAss = List(A2, "project_assignee_ids").Select(x => Convert.ToString(x).Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (ProjAss.Count > 10)
                    throw new AiToolError(sAt + "project_assignee_ids takes at most 10 ids.");
                // Every id must be GUID-shaped before any lookup is done.
                if (ProjAss.Any(s => !GuidSet.IsGuid(s)))
                    throw new AiToolError(sAt + "project_assignee_ids must be user or workgroup ids as find_entities gives them.");

                List<string> AssSet = new List<string>();
                // ResolveAssignees in "set" mode fills AssSet. The fresh dictionary and list
                // passed with it are not read again here.
                ResolveAssignees(ctx, ProjAss.Cast<object>().ToList(), "set", sAt, "project", AssSet, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), new List<string>());
                // The resolved set is refused when LocksOutSelf reports true for it.
                if (LocksOutSelf(ctx, AssSet))
                    throw new AiToolError(sAt + AiToolSet.SelfLockOutText);
                U.ProjectAssigneeIds = AssSet;
            }

            // A missing tasks key becomes an empty list, so it fails the 1 to 25 check below with
            // the example text.
            List<object> arrTasks = IsMeaningful(A2, "tasks") ? List(A2, "tasks") : new List<object>();
            if (arrTasks.Count == 0 || arrTasks.Count > 25)
                throw new AiToolError(sAt + "tasks needs 1 to " + 25 + " tasks. Example: {\"op\":\"create\",\"args\":{\"project_id\":\"<id>\",\"tasks\":[{\"name\":\"Plan\",\"hours\":4},{\"name\":\"Build\",\"hours\":16,\"after\":0}]}}; for a new project give new_project_name instead of project_id (and, optionally, project_assignee_ids: [user or workgroup ids]).");

            // The assignees of all tasks are checked together and named once.
            List<string> arrRawAll = new List<string>();
            // First pass over all tasks gathers every assignee id, so they are validated and named
            // in one go. Entries that are not objects are skipped here and rejected in the main
            // loop.
            foreach (object oT in arrTasks)
            {
                Dictionary<string, object> dT0 = oT as Dictionary<string, object>;
                if (dT0 != null && IsMeaningful(dT0, "assignee_ids"))
                    arrRawAll.AddRange(List(dT0, "assignee_ids").Select(x => Convert.ToString(x).Trim()));
            }
            Dictionary<string, string> AssigneeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Kept in a variable because the same flag also blocks new_resources in the task loop.
            bool bResourcesOff = AiModelSet.HasExclusionFlag(ctx.ExclusionFlags, AiModelSet.EF_RESOURCES);
            if (bResourcesOff && arrRawAll.Count > 0)
                throw new AiToolError(sAt + ResourcesOffText);
            if (arrRawAll.Count > 0)
            {
                if (arrRawAll.Any(s => !GuidSet.IsGuid(s)))
                    throw new AiToolError(sAt + "assignee_ids must be user or workgroup ids as find_entities gives them.");
                // One VisibleEntityIds call covers the distinct ids. Each raw id must then be in
                // the returned set, or the whole operation fails.
                HashSet<string> Existing = VisibleEntityIds(ctx, "Users", arrRawAll.Distinct(StringComparer.OrdinalIgnoreCase).ToList());
                foreach (string rA in arrRawAll)
                    if (!Existing.Contains(rA))
                        throw new AiToolError(sAt + "an assignee was not found. Use ids from find_entities.");
                foreach (string rA in arrRawAll.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    string _;
                    // Each distinct id is looked up once. The name, or "(unknown)" when the lookup
                    // gives null, feeds the "assigned to" row text near the end.
                    AssigneeNames[rA] = LookupTarget(ctx, "Users", rA, out _) ?? "(unknown)";
                }
            }

            // Second pass builds the tasks in list order. The index t is the position that after
            // refers to.
            for (int t = 0; t < arrTasks.Count; t++)
            {
                Dictionary<string, object> dT = arrTasks[t] as Dictionary<string, object>;
                string sTaskAt = sAt + "tasks[" + t + "]: ";
                if (dT == null)
                    throw new AiToolError(sTaskAt + "each task is an object {\"name\":\"...\"}. Example: {\"op\":\"create\",\"args\":{\"project_id\":\"<id>\",\"tasks\":[{\"name\":\"Plan\",\"hours\":4},{\"name\":\"Build\",\"hours\":16,\"after\":0}]}}; for a new project give new_project_name instead of project_id (and, optionally, project_assignee_ids: [user or workgroup ids]).");

                // predecessors and successors are allowed here but not read in this loop; the raw
                // task list goes on to ReadCreateLinks after it.
                foreach (string k in dT.Keys)
                    if (k != "name" && k != "hours" && k != "start" && k != "assignee_ids" && k != "after"
                            && k != "follows" && k != "follows_task_name" && k != "predecessor" && k != "predecessors" && k != "successors"
                            && k != "new_resources")
                        throw new AiToolError(sTaskAt + "unknown field '" + ClipText(k, CommandTimeoutSeconds) + "'. Use name, hours, start, assignee_ids, new_resources, after, predecessors and successors.");

                // Each task takes the unit's project and subproject ids. For a new project no
                // ProjectId was assigned above.
                AiNewTask NT = new AiNewTask();
                NT.Name = CleanName(Str(dT, "name"), sTaskAt, "name");
                NT.ProjectId = U.ProjectId;
                NT.SubprojectId = U.SubprojectId;
                if (IsMeaningful(dT, "hours"))
                {
                    // A value that is not a number becomes -1 and so fails the range. Valid hours
                    // are above 0 and at most 100000. When hours is left out, the row later shows
                    // "8 (default)".
                    double h = (Number(dT["hours"]) ?? -1);
                    if (h <= 0 || h > 100000)
                        throw new AiToolError(sTaskAt + "hours must be a number above 0 and at most 100000.");
                    NT.Hours = h;
                }
                if (IsMeaningful(dT, "start"))
                {
                    DateTime dStart;
                    // Only a string in exact yyyy-MM-dd form with a year from 1990 to 2100 passes.
                    // "2026-4-1" or a date with a time fails.
                    if (!(dT["start"] is string) || !DateTime.TryParseExact(((string)dT["start"]).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dStart)
                            || dStart.Year < 1990 || dStart.Year > 2100)
                        throw new AiToolError(sTaskAt + "start must be an ISO date like 2026-04-01.");
                    NT.Start = dStart;
                }
                if (IsMeaningful(dT, "assignee_ids"))
                {
                    // These ids were already checked in the first pass. De-duplicating ignoring
                    // case happens before the limit of 10.
                    NT.AssigneeIds = List(dT, "assignee_ids").Select(x => Convert.ToString(x).Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    if (NT.AssigneeIds.Count > 10)
                        throw new AiToolError(sTaskAt + "at most 10 assignees.");
                }

                // A task may be assigned a resource that does not exist yet; it is created with the task.
                // Assignees and new names together are at most 10.
                if (IsMeaningful(dT, "new_resources"))
                {
                    if (bResourcesOff)
                        throw new AiToolError(sTaskAt + ResourcesOffText);
                    NT.NewResources = ReadNewResources(List(dT, "new_resources"), sTaskAt);
                }
                // The limit covers both lists together, e.g. 7 assignees plus 4 new resources (11)
                // fails even though each list alone is within limits.
                if (NT.AssigneeIds.Count + NT.NewResources.Count > 10)
                    throw new AiToolError(sTaskAt + "assignee_ids and new_resources together name at most 10 resources.");

                // The first of the four synonyms found by key wins, in this order. ContainsKey is
                // used, so a key that is present counts whatever its value, and any other synonyms
                // are ignored.
                string af = new[] { "after", "follows", "follows_task_name", "predecessor" }.FirstOrDefault(dT.ContainsKey);
                // A name is matched, trimmed and ignoring case, only against tasks before t. The
                // last match wins and no match gives -1. E.g. tasks Plan, Build, Plan and
                // "after":"plan" at t=3 resolves to 2.
                if (af != null)
                {
                    // A number is a position; a text that is no number is the name of an earlier task.
                    double? dAfter = (dT[af] is string && !Number(dT[af]).HasValue)
                        ? arrTasks.Take(t).Select((v, i2) => new { v, i2 })
                            .Where(x => { Dictionary<string, object> dPrev = x.v as Dictionary<string, object>; return dPrev != null && IsMeaningful(dPrev, "name") && string.Equals(Str(dPrev, "name").Trim(), ((string)dT[af]).Trim(), StringComparison.OrdinalIgnoreCase); })
                            .Select(x => (double)x.i2).DefaultIfEmpty(-1).Last()
                        : Number(dT[af]);
                    // Rejects a missing value, fractions, negatives (including -1 from a failed
                    // name match) and positions not before t. So every link added here runs from a
                    // lower to a higher index.
                    if (!dAfter.HasValue || dAfter.Value != Math.Floor(dAfter.Value) || dAfter.Value < 0 || dAfter.Value >= t)
                        throw new AiToolError(sTaskAt + "after must be the position (starting at 0) or the name of an EARLIER task in this list.");
                    // Links refer to new tasks by index, since they have no ids yet.
                    U.Links.Add(new AiCreateLink { PredIndex = (int)dAfter.Value, SuccIndex = t });
                }
                // The task is appended in loop order, so its index in U.Tasks equals t.
                U.Tasks.Add(NT);
            }

            // ReadCreateLinks gets the raw task list and the example text for its own errors. The
            // preflight against ctx.TurnGv then returns an empty string when the links are
            // acceptable.
            ReadCreateLinks(ctx, U, arrTasks, sAt, " Example: {\"op\":\"create\",\"args\":{\"project_id\":\"<id>\",\"tasks\":[{\"name\":\"Plan\",\"hours\":4},{\"name\":\"Build\",\"hours\":16,\"after\":0}]}}; for a new project give new_project_name instead of project_id (and, optionally, project_assignee_ids: [user or workgroup ids]).");
            string sCreateErr = AiProposalApply.CreateLinkPreflight(ctx.TurnGv, U);
            if (sCreateErr.Length > 0)
                throw new AiToolError(sAt + sCreateErr);

            // Resources are merged only after links have passed. CheckNewResources adds to
            // P.NewResources before it can throw.
            CheckNewResources(ctx, P, U, sAt);

            // Only tasks are counted; the project and subproject rows added below are not.
            nCreated += U.Tasks.Count;

            // Rows come in a fixed order: new project, new subproject, then one row per task, all
            // sharing nIndex.
            if (U.NewProject)
            {
                string assClause = "";
                if (U.ProjectAssigneeIds.Count > 0)
                {
                    string assText = AssigneeText(ctx, U.ProjectAssigneeIds, AiToolSet.ScopedUserNames(ctx, U.ProjectAssigneeIds), "(everyone)");
                    assClause = ", assigned to " + assText;
                    // The visibility warning is added once per proposal, even when several new
                    // projects get assignees.
                    if (!P.Warnings.Contains("Projects with no user assignments are visible to all users. If any users are assigned, the project is then only visible to those users."))
                        P.Warnings.Add("Projects with no user assignments are visible to all users. If any users are assigned, the project is then only visible to those users.");
                    // Notes from several new projects are joined with a single space.
                    P.ProjectAssignNote += (P.ProjectAssignNote.Length > 0 ? " " : "") + "\"" + U.NewProjectName + "\" would be visible only to " + assText + ".";
                }
                // ProjectId is empty because the project does not exist yet.
                P.Rows.Add(new AiProposalRow { TaskName = U.NewProjectName, ProjectId = "", ProjectName = U.NewProjectName,
                    Property = "Create project", OperationIndex = nIndex, OldText = "(new project)", NewText = "new project \"" + U.NewProjectName + "\"" + assClause });
            }
            if (U.NewSubprojectName.Length > 0)
                P.Rows.Add(new AiProposalRow { TaskName = U.NewSubprojectName, ProjectId = U.ProjectId, ProjectName = U.ProjectName,
                    Property = "Create subproject", OperationIndex = nIndex, OldText = "(new subproject)", NewText = "new subproject \"" + U.NewSubprojectName + "\"" });
            for (int t = 0; t < U.Tasks.Count; t++)
            {
                AiNewTask NT = U.Tasks[t];
                // Hours of 0 or less mean unset and are shown as "8 (default)". Otherwise, e.g. 4
                // shows as Hours(4) followed by " h".
                List<string> parts = new List<string> { (NT.Hours > 0 ? AiToolSet.Hours(NT.Hours) : "8 (default)") + " h" };
                // Start left at DateTime.MinValue means no start was given.
                if (NT.Start > DateTime.MinValue) parts.Add("start " + NT.Start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                if (NT.AssigneeIds.Count > 0) parts.Add("assigned to " + string.Join(", ", NT.AssigneeIds.Select(s => AssigneeNames[s])));
                if (NT.NewResources.Count > 0) parts.Add("needs " + string.Join(", ", NT.NewResources.Select(r => r.Name)) + ", not in the system");
                foreach (AiCreateLink L in U.Links)
                {
                    // The bracket is left out for plain FS with zero lag. SS with lag 2 shows "
                    // [SS+2]", and FS with lag -1.5 shows " [FS-1.5]".
                    string lag = (L.Type != "FS" || Math.Abs(L.Lag) > 1e-9) ? " [" + L.Type + (L.Lag >= 0 ? "+" : "") + L.Lag.ToString("0.##", CultureInfo.InvariantCulture) + "]" : "";
                    // A link is shown on its successor's row, naming either a new task by index or
                    // an existing task through LinkedNames. A link to an existing successor
                    // (SuccIndex < 0) is shown on the predecessor's row as "before".
                    if (L.SuccIndex == t)
                        parts.Add("after " + (L.PredIndex >= 0 ? "\"" + U.Tasks[L.PredIndex].Name + "\"" : "the existing task \"" + U.LinkedNames[L.PredId] + "\"") + lag);
                    else if (L.PredIndex == t && L.SuccIndex < 0)
                        parts.Add("before the existing task \"" + U.LinkedNames[L.SuccId] + "\"" + lag);
                }
                P.Rows.Add(new AiProposalRow { TaskName = NT.Name, ProjectId = U.ProjectId, ProjectName = U.ProjectName,
                    Property = "Create", OperationIndex = nIndex, OldText = "(new task)", NewText = string.Join(", ", parts) });
            }
            // Links whose successor is an existing task move that task's dates. The warning is
            // added only while the proposal is under MaxProposalWarnings.
            int nExisting = U.Links.Count(l => l.SuccIndex < 0);
            if (nExisting > 0 && P.Warnings.Count < AiToolSet.MaxProposalWarnings)
                P.Warnings.Add(nExisting + " existing task" + (nExisting == 1 ? "" : "s") + " will follow a new task, so " + (nExisting == 1 ? "its" : "their")
                    + " dates may move. Undo puts " + (nExisting == 1 ? "it" : "them") + " back.");
            // Reached only when no check above threw, so a unit on the proposal has passed them
            // all.
            P.CreateUnits.Add(U);
        }

        /// <summary>
        /// Reads a task's new_resources list: the resources the AI model proposes to add to the system.
        /// Each entry is an object with the name and, optionally, the type; or just a name.
        /// </summary>
        private static List<AiSuggestedResource> ReadNewResources(List<object> Entries, string sTaskAt)
        {
            // Entries are collected in order, one per distinct name.
            List<AiSuggestedResource> arrOut = new List<AiSuggestedResource>();
            // The limit is checked before duplicates are merged, so 11 entries naming one resource
            // still fail.
            if (Entries.Count > 10)
                throw new AiToolError(sTaskAt + "new_resources takes at most 10 entries.");
            foreach (object oR in Entries)
            {
                string sName;
                // Plain string entries, and objects without a type, default to Human.
                string sType = "Human";
                Dictionary<string, object> dR = oR as Dictionary<string, object>;
                // A non-object entry is its own name, e.g. "Welder" becomes a Human resource named
                // Welder.
                if (dR == null)
                    sName = Convert.ToString(oR, CultureInfo.InvariantCulture);
                else
                {
                    // Only name, type and resource_type are allowed in an object entry.
                    foreach (string k in dR.Keys)
                        if (k != "name" && k != "type" && k != "resource_type")
                            throw new AiToolError(sTaskAt + "new_resources: unknown field '" + ClipText(k, CommandTimeoutSeconds) + "'. A new resource is {\"name\":\"Welder\",\"type\":\"Human\"}.");
                    if (!IsMeaningful(dR, "name"))
                        throw new AiToolError(sTaskAt + "new_resources: each entry needs a name.");
                    sName = Convert.ToString(dR["name"], CultureInfo.InvariantCulture);
                    // type is preferred when both keys are set. resource_type is read only when
                    // type is absent or empty.
                    string sTypeKey = IsMeaningful(dR, "type") ? "type" : "resource_type";
                    if (IsMeaningful(dR, sTypeKey))
                    {
                        // A type that is not a string becomes "" and so matches none of the three.
                        string sGiven = (dR[sTypeKey] as string ?? "").Trim();
                        // The match ignores case but stores the canonical spelling, e.g. "machine"
                        // becomes "Machine".
                        sType = new[] { "Human", "Material", "Machine" }
                                .FirstOrDefault(t => string.Equals(t, sGiven, StringComparison.OrdinalIgnoreCase));
                        if (sType == null)
                            throw new AiToolError(sTaskAt + "new_resources: type must be Human, Material or Machine.");
                    }
                }
                // Control characters are removed, then the name is trimmed; a null name becomes
                // "".
                sName = new string((sName ?? "").Where(c => !char.IsControl(c)).ToArray()).Trim();
                // Length is checked after cleaning, against MaxExportTitleChars.
                if (sName.Length == 0 || sName.Length > AiToolSet.MaxExportTitleChars)
                    throw new AiToolError(sTaskAt + "new_resources: a name must be 1 to 60 characters.");
                // A repeat of a name (ignoring case) with the same type is dropped. The same name
                // with a different type is refused.
                AiSuggestedResource existing = arrOut.FirstOrDefault(r => string.Equals(r.Name, sName, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    if (existing.ResourceType != sType)
                        throw new AiToolError(sTaskAt + "new_resources: '" + ClipText(sName, CommandTimeoutSeconds) + "' is given two types. Give one.");
                    continue;
                }
                arrOut.Add(new AiSuggestedResource { Name = sName, ResourceType = sType });
            }
            return arrOut;
        }

        /// <summary>
        /// Adds a create's new resources to the proposal, one entry per name, and checks that none of them
        /// is already in the system.
        /// </summary>
        private static void CheckNewResources(AiToolContext ctx, AiProposal P, AiCreateUnit U, string sAt)
        {
            // Resources of all the unit's tasks are combined; one name may appear in several
            // tasks.
            List<AiSuggestedResource> all = U.Tasks.SelectMany(t => t.NewResources).ToList();
            if (all.Count == 0) return;
            foreach (AiSuggestedResource R in all)
            {
                // P.NewResources is shared by all operations of the proposal. The first entry for
                // a name keeps its spelling and type, and a later entry with a different type
                // throws. Copies are added, so unit and proposal hold separate objects.
                AiSuggestedResource have = P.NewResources.FirstOrDefault(x => string.Equals(x.Name, R.Name, StringComparison.OrdinalIgnoreCase));
                if (have == null)
                    P.NewResources.Add(new AiSuggestedResource { Name = R.Name, ResourceType = R.ResourceType });
                else if (have.ResourceType != R.ResourceType)
                    throw new AiToolError(sAt + "new_resources: '" + ClipText(R.Name, CommandTimeoutSeconds) + "' is given two types. Give one.");
            }
            // The limit of 10 counts the whole proposal, including resources from earlier
            // operations.
            if (P.NewResources.Count > 10)
                throw new AiToolError(sAt + "a proposal names at most " + 10 + " new resources. Propose in smaller parts.");

            // Distinct names (ignoring case) are checked once each for existence.
            List<string> Names = all.Select(r => r.Name).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // With pseudonymised user names a name is taken as existing when it maps to a real name.
            HashSet<string> Existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // With this flag no query is run. A name counts as existing when RealNameFor returns a
            // different string for it, compared ordinally.
            if (ctx.ExcludeUserNames)
            { foreach (string sName in Names) if (!string.Equals(ctx.RealNameFor(sName), sName, StringComparison.Ordinal)) Existing.Add(sName); }
            else
            {
                AiEntity UserEntity = null;
                // If the Users entity cannot be got, the check is skipped and no name counts as
                // existing.
                try { UserEntity = GetEntity(ctx, "Users"); } catch (AiToolError) { }
                if (UserEntity != null)
                {
                    List<object> Ps = new List<object>();
                    // Names go in as an "in" filter value through BuildWhere, which fills Ps with
                    // the query parameters.
                    string sWhere = BuildWhere(ctx, UserEntity, new List<object>{ new Dictionary<string, object>
                        { { "field", "Name" }, { "op", "in" }, { "value", Names.Cast<object>().ToList() } } }, Ps);
                    foreach (DataRow Row in Exec(ctx, "SELECT " + UserEntity.Field("Name").Expression + " AS n FROM " + UserEntity.From + " " + sWhere, Ps).Rows)
                        Existing.Add(Convert.ToString(Row["n"]));
                }
            }
            // Only the first name found to exist is reported.
            string sDup = Names.FirstOrDefault(n => Existing.Contains(n));
            if (sDup != null) throw new AiToolError(sAt + "new_resources: '" + ClipText(sDup, AiToolSet.CommandTimeoutSeconds) + "' is already in the system; use its id from find_entities in assignee_ids.");
        }
    }
}
