/*
 * Moves an AI proposal from Proposed to Applied, Cancelled, Undone or Expired, and writes its
 * changes to the database. The public entry points, Apply, Cancel and Undo, each run under the
 * context's proposal lock and start with Preflight and a state check. Apply then sends the
 * proposal to one of four paths: destructive changes, project and subproject edits, project moves,
 * or plain task edits. Each path reads rights and the model's exclusion flags again, compares the
 * Modified stamps stored in the proposal with those in the database now, and refuses on any
 * difference. It then snapshots the affected rows and writes one row or unit at a time; if any
 * write throws, the snapshot is written back and the proposal becomes Expired. After a successful
 * apply the new stamps are kept under "T:", "P:" and "S:" keys, and Undo goes ahead only while
 * those stamps still match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace cysafen
{
    /// <summary>
    /// Applies, cancels and undoes an AI change proposal inside the app, the same way
    /// a user edit is applied: tasks, projects and subprojects are saved through the
    /// datasets a grid edit uses, new links are checked for loops, and assignment
    /// changes are checked again. The records must still be as they were when the AI
    /// wrote the proposal. Undo is kept, and can be done for 30 minutes.
    /// </summary>
    public static class AiProposalApply
    {
        /// <summary>
        /// One parsed entry of a task's Successors text: the id of the following task, the link
        /// type and the lag. ParseEntries builds these for split and copy, which must carry a
        /// link's type and lag over to a new task.
        /// </summary>
        private class LinkEntry
        {
            public string Id = "";
            /// <summary>
            /// FS is the type an entry gets when its text has no bracketed suffix, so a plain id is
            /// read as a finish-to-start link with no lag.
            /// </summary>
            public string Type = "FS";
            public double Lag;
        }
        /// <summary>
        /// Matches one link entry: an id of exactly 36 hex digits and hyphens, then optionally a
        /// bracketed type with an optional signed lag. For "&lt;id&gt;[ss+2.5]" the groups are the
        /// id, "ss" and "+2.5"; IgnoreCase lets the lower-case type match, and ParseEntries
        /// upper-cases it. For "&lt;id&gt;[FS]" the lag group does not succeed, and for a bare id
        /// neither the type nor the lag group does.
        /// </summary>
        private static readonly Regex EntryRx = new Regex(@"^([0-9A-Fa-f-]{36})(?:\[(FS|SS|FF|SF)([+-][0-9]+(?:\.[0-9]+)?)?\])?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Returned by Preflight while an AI turn is running on the context, so no proposal is
        /// applied, cancelled or undone while the model may still be reading or writing.
        /// </summary>
        private const string WaitText = "Wait for the AI to finish, or stop it.";
        /// <summary>
        /// Per-thread cache of each project's link graph and whether it already loops, keyed by
        /// project id without regard to case. The task apply path creates it before its write loop
        /// and sets it to null afterwards, on success and on failure. While it is null,
        /// LinkGraphFor reads the graph fresh on each call. Because it is per thread, a thread that
        /// never set it always sees null.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, KeyValuePair<Dictionary<string, List<string>>, bool>> LinkCache;
        /// <summary>
        /// Stands in for the id of a merge survivor that has not been created yet. MergeLinkReason
        /// maps it to the survivor's graph key, and ApplyMergeUnit replaces it in the unit's links
        /// once the new task has an id.
        /// </summary>
        private const string NewKey = "(new)";

        /// <summary>Test hook: when set, an apply fails after this many rows or units.</summary>
        public static int? TestFailAfterRows = null;

        /// <summary>An entity edit: only the entity that was asked for is changed.</summary>
        private static bool ApplyEntityEdit(AiToolContext ctx, AiProposal P,
            string sUserName, out string sError)
        {
            // The out parameter is empty on success; every refusal and failure below sets it to
            // the text that is also shown as the proposal's result.
            sError = "";
            // Measures the whole apply, including the checks, for the ElapsedMs of the event
            // recorded at the end or on rollback.
            Stopwatch SW = Stopwatch.StartNew();
            GlobalVars Gv = ctx.gv;
            ctx.Refresh(true);
            // All three rights are needed, checked again at apply time because they may have been
            // taken away since the preview. Refuse records a Refused event but leaves the proposal
            // Proposed, so it can be applied again once the cause is gone.
            if (!ctx.HasRight(UserSet.UR_AI_ACCESS) || !ctx.HasRight(UserSet.UR_PT_EDIT)
                || !ctx.HasRight(UserSet.UR_VIEW_PT))
                return Refuse(ctx, P, "Your user rights no longer allow this change.", out sError);
            // Reads the model's exclusion flags from the database through ExclusionFlagsNow, not
            // only from the context, so a change to the model made after the preview is honoured.
            if (WritesExcludedNow(ctx))
                return Refuse(ctx, P, "Database changes are turned off for this AI model.", out sError);
            // Any text from EntityEditRefusal blocks the edit. Its own wording is not passed on;
            // the user sees the general rights message.
            if (AiToolSet.EntityEditRefusal(ctx).Length > 0)
                return Refuse(ctx, P, "Your user rights no longer allow this change.", out sError);
            // Only rows marked WillChange take part; preview rows that would change nothing are
            // not checked, snapshotted or written.
            List<AiProposalRow> Changes = P.Rows.Where(r => r.WillChange).ToList();
            // Assignment rows are kept apart because they need the resource exclusion check and a
            // comparison of assignee sets, on top of the Modified stamp.
            List<AiProposalRow> AssignChanges = Changes.Where(
                r => r.Entity == "Projects" && r.Property == "Assignment").ToList();
            // When the model may not touch resources, the whole proposal is refused before any
            // stamp is read, even if it also has name or date rows.
            if (AssignChanges.Count > 0 && AiModelSet.HasExclusionFlag(
                    ExclusionFlagsNow(ctx), AiModelSet.EF_RESOURCES))
                return Refuse(ctx, P, "Resource assignment is turned off for this AI model, so nothing was changed.", out sError);

            // Stale check, one entity type at a time: every project row, then every subproject
            // row, must still carry the Modified stamp the preview recorded. EntityTable gives the
            // table that holds each entity.
            foreach (string sEntity in new[] { "Projects", "Subprojects" })
            {
                List<AiProposalRow> EntityRows = Changes.Where(r => r.Entity == sEntity).ToList();
                if (EntityRows.Count == 0)
                    continue;
                // One ReadModified call per entity type; the id list is made distinct without
                // regard to case, and the result is keyed the same way.
                Dictionary<string, DateTime> Now = ReadModified(ctx, AiToolSet.EntityTable(sEntity),
                    EntityRows.Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
                List<string> Changed = new List<string>();
                foreach (AiProposalRow Row in EntityRows)
                {
                    DateTime Stamp;
                    // A record that is gone is absent from the dictionary and counts as changed,
                    // just like a stamp that differs. Stamps are compared for exact equality.
                    if (!Now.TryGetValue(Row.TaskId, out Stamp) || Stamp != Row.Modified)
                        Changed.Add(Row.TaskName);
                }
                // The first entity type with a changed record refuses the whole proposal, so a
                // changed project is reported before subprojects are checked.
                if (Changed.Count > 0)
                    return Refuse(ctx, P, "These changed after the preview, so nothing was applied: "
                        + NameList(Changed) + ". Ask for the change again.", out sError);
            }
            // For assignment rows the project's current assignee ids must equal, as a set, the ids
            // the preview saw in AssignOldIds. A change there refuses the proposal even when the
            // Modified stamp matched.
            if (AssignChanges.Count > 0)
            {
                List<string> Changed = new List<string>();
                foreach (AiProposalRow Row in AssignChanges)
                {
                    if (!AiToolSet.SameIdSet(Row.AssignOldIds, ProjectAssignmentsNow(Gv, Row.TaskId)))
                        Changed.Add(Row.TaskName);
                }
                if (Changed.Count > 0)
                    return Refuse(ctx, P, "These changed after the preview, so nothing was applied: "
                        + NameList(Changed) + ". Ask for the change again.", out sError);
            }

            // Visibility is worked out once, per entity type, for all rows. A row whose record is
            // no longer visible is skipped in the write loop rather than refusing the whole apply.
            HashSet<string> VisibleP = AiToolSet.VisibleEntityIds(ctx, "Projects",
                Changes.Where(r => r.Entity == "Projects").Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
            HashSet<string> VisibleS = AiToolSet.VisibleEntityIds(ctx, "Subprojects",
                Changes.Where(r => r.Entity == "Subprojects").Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
            // Whether each project forbids AI updates, keyed by project id. A project that cannot
            // be read maps to false, so its rows get as far as the QueryById check and are skipped
            // there as no longer existing.
            Dictionary<string, bool> NeverEdit = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (string sPid in Changes.Select(r => r.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                ProjectSet PS = new ProjectSet(Gv);
                NeverEdit[sPid] = PS.QueryById(sPid) == 1 && PS.GetNeverAllowAiUpdates();
            }

            // The owning project of every row, including the projects that hold changed
            // subprojects; their project rows are what the snapshot keeps.
            List<string> Projects = Changes.Select(r => r.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            List<string> Subprojects = Changes.Where(r => r.Entity == "Subprojects").Select(r => r.TaskId)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // An entity edit changes no task, so SnapshotTasks is an empty table with the
            // ProjectTasks columns rather than null. Code that walks its rows then finds none.
            P.SnapshotTasks = AiToolSet.ExecSql(ctx, "SELECT * FROM ProjectTasks WHERE 1 = 0",
                new List<object>());
            // Every involved project row is read with all columns before any write.
            // RestoreEntitySnapshot writes these back on rollback and on undo. One "?" placeholder
            // is built per id, and the ids are passed as parameters in the same order.
            P.SnapshotProjects = AiToolSet.ExecSql(ctx,
                "SELECT * FROM Projects WHERE GUID IN (" + string.Join(",", Projects.Select(x => "?")) + ")",
                Projects.Cast<object>().ToList());
            if (Subprojects.Count > 0)
            {
                // Subproject rows are kept under the "Subsystems" key, which RestoreEntitySnapshot
                // and UndoEntityEdit look for. When no subproject changes, the key is not set
                // here.
                P.SnapshotOther["Subsystems"] = AiToolSet.ExecSql(ctx,
                    "SELECT * FROM Subsystems WHERE GUID IN (" + string.Join(",", Subprojects.Select(x => "?")) + ")",
                    Subprojects.Cast<object>().ToList());
            }
            // Removed first, so that only an OrgObjects snapshot taken in this call can be found
            // by RestoreAssignments, which does nothing when the key is missing.
            P.SnapshotOther.Remove("OrgObjects");
            // Filled after the writes with the assignee ids each reassigned project holds.
            // UndoEntityEdit compares against these to find a later change.
            P.AssignAfterApply.Clear();
                // The OrgObjects rows of every project whose assignment will change, keyed by
                // ObjectID. RestoreAssignments rebuilds each assignment list, with its
                // percentages, from these rows.
                List<string> AssignedIds = AssignChanges.Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (AssignedIds.Count > 0)
                {
                    P.SnapshotOther["OrgObjects"] = AiToolSet.ExecSql(ctx,
                        "SELECT * FROM OrgObjects WHERE ObjectID IN (" + string.Join(",", AssignedIds.Select(x => "?")) + ")",
                        AssignedIds.Cast<object>().ToList());
                }

            // Done counts saved rows for the test hook. sAt holds the name of the row being worked
            // on, so the rollback message can name where the failure happened.
            int Done = 0;
            string sAt = "";
            try
            {
                foreach (AiProposalRow Row in Changes)
                {
                    sAt = Row.TaskName;
                    bool IsSub = Row.Entity == "Subprojects";
                    // A row's entity decides which visibility set it is checked against, because a
                    // project and a subproject may share no visibility rules.
                    HashSet<string> Visible = IsSub ? VisibleS : VisibleP;
                    if (!Visible.Contains(Row.TaskId))
                    {
                        // Skipped rows do not stop the loop. The reason is kept on the row for the
                        // result view, and the row is counted as skipped in the result text.
                        Row.ApplySkipReason = "no longer visible to you";
                        continue;
                    }
                    // Every ProjectId of a changing row was put into NeverEdit above, so this
                    // lookup always finds its key.
                    if (NeverEdit[Row.ProjectId])
                    {
                        Row.ApplySkipReason = "project does not allow AI updates";
                        continue;
                    }
                    // A fresh dataset per row. QueryById returns the number of records loaded;
                    // only exactly 1 means the record is there to edit.
                    BaseDataSet E = IsSub ? (BaseDataSet)new SubprojectSet(Gv) : new ProjectSet(Gv);
                    if (E.QueryById(Row.TaskId) != 1)
                    {
                        Row.ApplySkipReason = "no longer exists";
                        continue;
                    }
                    // Marks the history entry of this save as made by the AI.
                    E.sHistoryHint = "AI";
                    // Picks the setter for the property. A property that matches no case reaches
                    // Update with nothing set on the record.
                    switch (Row.Property)
                    {
                        case "Name":
                            E.SetValue("Name", (string)Row.NewValue);
                            break;
                        case "Status":
                            E.SetValue("Status", (string)Row.NewValue);
                            break;
                        // A project's start date goes through SetStartDateUpdate, while a
                        // subproject's start date is set as a plain column value.
                        case "StartDate":
                            if (IsSub)
                            {
                                E.SetObjectValue("StartDate", Row.SetDate);
                            }
                            else
                            {
                                ((ProjectSet)E).SetStartDateUpdate(Row.SetDate);
                            }
                            break;
                        // Finish dates follow the same split: SetObjectValue for a subproject,
                        // SetFinishDate for a project.
                        case "FinishDate":
                            if (IsSub)
                            {
                                E.SetObjectValue("FinishDate", Row.SetDate);
                            }
                            else
                            {
                                ((ProjectSet)E).SetFinishDate(Row.SetDate);
                            }
                            break;
                        // The assignment is checked once more against the current users before it
                        // is written.
                        case "Assignment":
                            string sRecheck = AssignmentRecheck(ctx, Row);
                            if (sRecheck.Length > 0)
                            {
                                Row.ApplySkipReason = sRecheck;
                                // Inside the switch, continue moves on to the next row of the
                                // foreach, so a rejected assignment reaches neither Update nor the
                                // Applied flag.
                                continue;
                            }
                            ((ProjectSet)E).SetAssignmentByIds(string.Join(",", Row.AssignNewIds));
                            break;
                    }
                    // The hint is set again right before the save, after the setter has run.
                    E.sHistoryHint = "AI";
                    // Saves through the dataset, as a grid edit would. An exception here goes to
                    // the catch below, which rolls back every row, including rows already saved.
                    E.Update();
                    Row.Applied = true;
                    Done++;
                    // With TestFailAfterRows set to 2, the second saved row throws, which drives
                    // the rollback path below.
                    if (TestFailAfterRows.HasValue && Done >= TestFailAfterRows.Value)
                        throw new InvalidOperationException("test failure after " + Done + " rows");
                }
            }
            catch (Exception)
            {
                // bRollback true makes RestoreAssignments also restore projects whose rows were
                // never marked Applied, including the one whose write threw part-way.
                string sRestoreFail = RestoreEntitySnapshot(ctx, P, bRollback: true);
                // Every row is reset, so the result view shows nothing as applied and no row
                // carries a skip reason from the failed run.
                foreach (AiProposalRow Row in Changes)
                {
                    Row.Applied = false;
                    Row.ApplySkipReason = "";
                }
                P.AssignAfterApply.Clear();
                // Expired closes the proposal; a later Apply or Undo gets this result text back
                // through StateText.
                P.State = AiProposalState.Expired;
                P.ResultText = "Nothing was changed. The change failed on \"" + sAt
                    + "\" and was rolled back. Ask for it again." + (sRestoreFail.Length > 0
                        ? " Some rows could not be restored: " + sRestoreFail : "");
                ctx.AddProposalEvent(new AiProposalEvent
                    { Kind = "Expired", Number = P.Number, ElapsedMs = (int)SW.ElapsedMilliseconds,
                      Detail = "apply failed and was rolled back" });
                sError = P.ResultText;
                return false;
            }

            // Each saved row is read back from the database, so the result shows the value
            // actually stored, which may differ from what was asked.
            foreach (AiProposalRow Row in Changes.Where(r => r.Applied))
            {
                BaseDataSet E = Row.Entity == "Subprojects"
                    ? (BaseDataSet)new SubprojectSet(Gv) : new ProjectSet(Gv);
                if (E.QueryById(Row.TaskId) == 1)
                {
                    if (Row.Property == "Assignment")
                    {
                        // The assignees after apply are kept per project; UndoEntityEdit refuses
                        // to undo if the list changes later.
                        List<string> Now = ProjectAssignmentsNow(Gv, Row.TaskId);
                        P.AssignAfterApply[Row.TaskId] = Now;
                        Row.ReadBackText = AiToolSet.AssigneeTextFor(ctx, Now);
                    }
                    else
                    {
                        // Reads the column named by the property, as a string.
                        string sRaw = Row.Property == "Name" ? E.GetValue("Name")
                            : Row.Property == "Status" ? E.GetValue("Status") : E.GetValue(Row.Property);
                        if (Row.Property == "StartDate" || Row.Property == "FinishDate")
                        {
                            // Dates are shown as year-month-day in the invariant culture; an empty
                            // or unreadable date is shown as "(none)".
                            sRaw = Globals.IsValidDate(sRaw)
                                ? Globals.StringToDateTime(sRaw).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "(none)";
                        }
                        Row.ReadBackText = sRaw ?? "";
                    }
                }
            }
            // Cleared and refilled. Project stamps are kept under "P:" and subproject stamps under
            // "S:", so one dictionary can hold both tables without key clashes.
            P.ModifiedAfterApply.Clear();
            foreach (KeyValuePair<string, DateTime> M in ReadModified(ctx, "Projects", Projects))
                P.ModifiedAfterApply["P:" + M.Key] = M.Value;
            foreach (KeyValuePair<string, DateTime> M in ReadModified(ctx, "Subsystems", Subprojects))
                P.ModifiedAfterApply["S:" + M.Key] = M.Value;
            P.State = AiProposalState.Applied;
            P.AppliedUtc = DateTime.UtcNow;
            P.ClosedBy = sUserName ?? "";
            // The counts reported: with Matched 5, P.Skipped 1, four WillChange rows of which
            // three saved, the text is "3 of 5 changes made; 2 skipped."
            int nApplied = Changes.Count(r => r.Applied);
            int nSkipped = P.Skipped + Changes.Count(r => !r.Applied);
            P.ResultText = nApplied + " of " + P.Matched + " changes made"
                + (nSkipped > 0 ? "; " + nSkipped + " skipped" : "") + ".";
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Applied", Number = P.Number,
                Operations = P.OperationCount, Matched = P.Matched, Changed = nApplied,
                Skipped = nSkipped, ElapsedMs = (int)SW.ElapsedMilliseconds, UserName = sUserName ?? "" });
            // A note for the conversation, so the model knows the outcome.
            ctx.AddProposalNote("The user applied the proposal: " + nApplied
                + " project or subproject changes made.");
            return true;
        }

        /// <summary>Undo an entity edit: put each project and subproject back.</summary>
        private static bool UndoEntityEdit(AiToolContext ctx, AiProposal P,
            string sUserName, out string sError)
        {
            // The caller, Undo, has already run Preflight, the state check, the undo time window
            // and the three rights; only the entity edit refusal is checked here.
            sError = "";
            Stopwatch SW = Stopwatch.StartNew();
            if (AiToolSet.EntityEditRefusal(ctx).Length > 0)
                return Fail(P, "Your user rights no longer allow this change.", out sError);
            List<string> Changed = new List<string>();
            // Each snapshot project must still carry the stamp recorded right after the apply. If
            // either stamp is missing, the project counts as edited.
            Dictionary<string, DateTime> P_Now = ReadModified(ctx, "Projects",
                P.SnapshotProjects.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["GUID"])).ToList());
            foreach (DataRow S in P.SnapshotProjects.Rows)
            {
                string Id = Convert.ToString(S["GUID"]);
                DateTime Now, After;
                if (!P_Now.TryGetValue(Id, out Now) || !P.ModifiedAfterApply.TryGetValue("P:" + Id, out After) || Now != After)
                    Changed.Add("project " + Convert.ToString(S["Name"]));
            }
            DataTable Subs;
            // Subprojects are compared only when the apply kept a subproject snapshot.
            if (P.SnapshotOther.TryGetValue("Subsystems", out Subs))
            {
                Dictionary<string, DateTime> S_Now = ReadModified(ctx, "Subsystems",
                    Subs.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["GUID"])).ToList());
                foreach (DataRow S in Subs.Rows)
                {
                    string Id = Convert.ToString(S["GUID"]);
                    DateTime Now, After;
                    if (!S_Now.TryGetValue(Id, out Now) || !P.ModifiedAfterApply.TryGetValue("S:" + Id, out After) || Now != After)
                        Changed.Add("subproject " + Convert.ToString(S["Name"]));
                }
            }
            // Each reassigned project must still have, as a set, the assignees it had right after
            // the apply.
            foreach (KeyValuePair<string, List<string>> kv in P.AssignAfterApply)
            {
                if (!AiToolSet.SameIdSet(kv.Value, ProjectAssignmentsNow(ctx.gv, kv.Key)))
                {
                    // The project's name for the message is taken from the snapshot; when it is
                    // not found, the entry has no name.
                    DataRow S = P.SnapshotProjects == null ? null
                        : P.SnapshotProjects.Rows.Cast<DataRow>().FirstOrDefault(
                            r => string.Equals(Convert.ToString(r["GUID"]), kv.Key, StringComparison.OrdinalIgnoreCase));
                    Changed.Add("assignment of project " + (S == null ? "" : Convert.ToString(S["Name"])));
                }
            }
            // Any edit since the apply blocks the whole undo, so nothing written later is
            // overwritten.
            if (Changed.Count > 0)
                return Fail(P, "These were edited since the change, so Undo would lose that work and was not done: "
                    + NameList(Changed) + ".", out sError);
            // bRollback false: RestoreAssignments restores only projects whose assignment rows
            // were marked Applied.
            string sFail = RestoreEntitySnapshot(ctx, P, bRollback: false);
            if (sFail.Length > 0)
                return Fail(P, "Undo could not restore everything: " + sFail, out sError);
            // Counts the rows the apply saved, which is what the result and the event report as
            // restored.
            int nDone = P.Rows.Count(r => r.Applied);
            P.State = AiProposalState.Undone;
            P.ClosedBy = sUserName ?? "";
            P.ResultText = "Undone. " + nDone + " changes were restored.";
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Undone", Number = P.Number,
                Changed = nDone, ElapsedMs = (int)SW.ElapsedMilliseconds, UserName = sUserName ?? "" });
            ctx.AddProposalNote("The user undid the proposal: " + nDone
                + " project or subproject changes restored.");
            return true;
        }

        /// <summary>
        /// The current assignee ids of a project, read through OrgObjectSet. A null result becomes
        /// an empty list, so callers can compare it as a set.
        /// </summary>
        private static List<string> ProjectAssignmentsNow(GlobalVars Gv, string sProjectId)
        {
            List<string> O;
            new OrgObjectSet(Gv).QueryObjectAssignments(sProjectId, out O);
            return O ?? new List<string>();
        }

        /// <summary>Everyone added must still exist and be visible, the top-level
        /// group cannot be named, and the final list must still keep the person
        /// who is asking.</summary>
        private static string AssignmentRecheck(AiToolContext ctx, AiProposalRow Row)
        {
            // Only ids that were not in the old list are checked. Example: old {A, B} and new {B,
            // C} give Added {C}, so B stays even if the user can no longer see it.
            List<string> Added = Row.AssignNewIds.Where(
                a => !Row.AssignOldIds.Contains(a, StringComparer.OrdinalIgnoreCase)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // Asks once, for all added ids, which users and groups are visible to the current
            // user.
            HashSet<string> Visible = AiToolSet.VisibleEntityIds(ctx, "Users", Added);
            foreach (string Id in Added)
            {
                if (!Visible.Contains(Id))
                    return "an assignee no longer exists or is no longer visible to you";
                if (AiToolSet.IsTopLevelGroupId(ctx, Id))
                    return "an assignee is the top-level group";
            }
            // An empty new list skips this check. Otherwise the final list must still let the
            // requesting user see the project.
            if (Row.AssignNewIds.Count > 0 && AiToolSet.LocksOutSelf(ctx, Row.AssignNewIds))
                return "you would no longer see the project yourself";
            // An empty string means the assignment may be written.
            return "";
        }

        /// <summary>
        /// Rebuilds project assignments from the OrgObjects snapshot. Only Projects assignment rows
        /// that will change are used: on undo just those marked Applied, on rollback all of them.
        /// Grouping by project makes each project's list rebuilt once, even when several rows name
        /// it. Returns an empty string when no snapshot was taken.
        /// </summary>
        private static string RestoreAssignments(AiToolContext ctx, AiProposal P, bool bRollback)
        {
            DataTable Snapshot;
            if (!P.SnapshotOther.TryGetValue("OrgObjects", out Snapshot))
                return "";
            List<string> Failed = new List<string>();
            foreach (AiProposalRow Row in P.Rows
                .Where(r => r.Entity == "Projects" && r.Property == "Assignment" && r.WillChange && (r.Applied || bRollback))
                .GroupBy(r => r.TaskId, StringComparer.OrdinalIgnoreCase).Select(g => g.First()))
            {
                try
                {
                    // Ids and percentages are gathered in step from the snapshot rows of this
                    // project, because OrgObjectSet takes them as two parallel ArrayLists.
                    System.Collections.ArrayList Ids = new System.Collections.ArrayList();
                    System.Collections.ArrayList Percs = new System.Collections.ArrayList();
                    foreach (DataRow R in Snapshot.Rows)
                    {
                        if (!string.Equals(Convert.ToString(R["ObjectID"]), Row.TaskId, StringComparison.OrdinalIgnoreCase))
                            continue;
                        // Snapshot rows without an OrganizationID carry no assignee and are left
                        // out.
                        string sUser = R["OrganizationID"] == DBNull.Value ? "" : Convert.ToString(R["OrganizationID"]);
                        if (sUser.Length == 0)
                            continue;
                        Ids.Add(sUser);
                        // A missing percentage is written back as "0", keeping the two lists the
                        // same length.
                        Percs.Add(R["AssignPerc"] == DBNull.Value ? "0" : R["AssignPerc"].ToString());
                    }
                    // Set even when the list is empty, so a project that had no assignees before
                    // the apply ends up with none. Percentages are written only when there is
                    // someone to give them to.
                    new OrgObjectSet(ctx.gv).SetObjectAssignments(Row.TaskId, Ids);
                    if (Ids.Count > 0)
                        new OrgObjectSet(ctx.gv).UpdateObjectIDsAndAssignPercs(Row.TaskId, Ids, Percs);
                }
                catch (Exception) { Failed.Add("assignment of project " + Row.TaskName); }
            }
            return Failed.Count == 0 ? "" : NameList(Failed);
        }

        /// <summary>Write a project or subproject back exactly as the snapshot holds
        /// it. Used by undo and by the rollback when an apply fails part-way.</summary>
        private static string RestoreEntitySnapshot(AiToolContext ctx, AiProposal P, bool bRollback)
        {
            // Subprojects are written back first, then projects, then assignments. Each failure
            // adds a name and the rest still runs, so as much as possible is restored.
            List<string> Failed = new List<string>();
            DataTable Subs;
            if (P.SnapshotOther.TryGetValue("Subsystems", out Subs))
            {
                foreach (DataRow S in Subs.Rows)
                {
                    if (!RestoreRow(new SubprojectSet(ctx.gv), S))
                        Failed.Add("subproject " + Convert.ToString(S["Name"]));
                }
            }
            if (P.SnapshotProjects != null)
            {
                foreach (DataRow S in P.SnapshotProjects.Rows)
                {
                    if (!RestoreRow(new ProjectSet(ctx.gv), S))
                        Failed.Add("project " + Convert.ToString(S["Name"]));
                }
            }
            string sAssign = RestoreAssignments(ctx, P, bRollback);
            if (sAssign.Length > 0)
                Failed.Add(sAssign);
            return Failed.Count == 0 ? "" : NameList(Failed);
        }

        /// <summary>
        /// Moves projects to a new start date through the same action the grid uses.
        /// Moving a project goes deep, so each move runs on its own thread with a
        /// large stack.
        /// </summary>
        private static bool ApplyMove(AiToolContext ctx, AiProposal P, string sUserName, out string sError)
        {
            // Same up-front checks as the entity edit path: rights, database-write exclusion and
            // the entity edit refusal, each refusing before anything is read or written.
            sError = "";
            Stopwatch SW = Stopwatch.StartNew();
            GlobalVars Gv = ctx.gv;
            ctx.Refresh(true);
            if (!ctx.HasRight(UserSet.UR_AI_ACCESS) || !ctx.HasRight(UserSet.UR_PT_EDIT) || !ctx.HasRight(UserSet.UR_VIEW_PT))
                return Refuse(ctx, P, "Your user rights no longer allow this change.", out sError);
            if (WritesExcludedNow(ctx))
                return Refuse(ctx, P, "Database changes are turned off for this AI model.", out sError);
            if (AiToolSet.EntityEditRefusal(ctx).Length > 0)
                return Refuse(ctx, P, "Your user rights no longer allow this change.", out sError);

            // Move rows run in the order the proposal listed them, by OperationIndex, so moves
            // that touch the same schedule are applied in the order previewed.
            List<AiProposalRow> Changes = P.Rows.Where(r => r.WillChange && r.Entity == "Projects" && r.Property == "Move")
                .OrderBy(r => r.OperationIndex).ToList();
            List<string> Ids = Changes.Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            Dictionary<string, DateTime> Modified = ReadModified(ctx, "Projects", Ids);
            List<string> Changed = new List<string>();
            foreach (AiProposalRow Row in Changes)
            {
                DateTime Stamp;
                // A project counts as changed if its Modified stamp differs, or if the MoveStamp
                // worked out by AiToolSet now differs from the one the preview kept.
                if (!Modified.TryGetValue(Row.TaskId, out Stamp) || Stamp != Row.Modified
                    || AiToolSet.MoveStamp(ctx, Row.TaskId) != Row.MoveStamp)
                    Changed.Add(Row.TaskName);
            }
            if (Changed.Count > 0)
                return Refuse(ctx, P, "These changed after the preview, so nothing was applied: "
                    + NameList(Changed) + ". Ask for the change again.", out sError);
            // Every project must still be movable, in the mode the row asks for ("days" or not).
            // The first refusal stops the whole proposal before the snapshot.
            foreach (AiProposalRow Row in Changes)
            {
                string sCanMove;
                string sMoveRefusal = AiToolSet.MoveProjectRefusal(ctx, Row.TaskId, Row.MoveMode == "days", out sCanMove);
                if (sMoveRefusal.Length > 0)
                    return Refuse(ctx, P, "Nothing was applied. " + StripAdvice(sMoveRefusal), out sError);
            }
            // Ids here are project ids; the snapshot keeps all their tasks and project rows, and
            // refuses when there are more than 2000 tasks.
            if (!TakeSnapshot(ctx, P, Ids, out string sWhy))
                return Refuse(ctx, P, sWhy, out sError);

            int Done = 0; string sAt = "";
            try
            {
                foreach (AiProposalRow Row in Changes)
                {
                    sAt = Row.TaskName;
                    ProjectSet Pr = new ProjectSet(Gv);
                    if (Pr.QueryById(Row.TaskId) != 1)
                    {
                        Row.ApplySkipReason = "no longer exists";
                        continue;
                    }
                    Pr.sHistoryHint = "AI";
                    // The target start is copied into a local, and the lambda below captures that
                    // local.
                    DateTime NewStart = Row.SetDate;
                    // The change runs on a thread with a large stack: the project
                    // update re-numbers and re-orders the tasks, and goes deep.
                    RunOnBigStack(() => Pr.UIActionMoveToNewStartDate(NewStart));
                    // Marked only after RunOnBigStack returns, which happens only when the move
                    // did not throw.
                    Row.Applied = true;
                    Done++;
                    if (TestFailAfterRows.HasValue && Done >= TestFailAfterRows.Value)
                        throw new InvalidOperationException("test failure after " + Done + " projects");
                }
            }
            catch (Exception)
            {
                // Writes back every task and project row of the snapshot, putting the moved
                // projects and their tasks back.
                string sRestoreFail = RestoreSnapshot(ctx, P);
                foreach (AiProposalRow Row in Changes) { Row.Applied = false; Row.ApplySkipReason = ""; }
                P.State = AiProposalState.Expired;
                P.ResultText = "Nothing was changed. The move failed on the project \"" + sAt
                    + "\" and was rolled back. Ask for it again." + (sRestoreFail.Length > 0
                        ? " Some rows could not be restored: " + sRestoreFail : "");
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Expired", Number = P.Number,
                    ElapsedMs = (int)SW.ElapsedMilliseconds, Detail = "apply failed and was rolled back" });
                sError = P.ResultText;
                return false;
            }
            foreach (AiProposalRow Row in Changes.Where(r => r.Applied))
            {
                ProjectSet Pr = new ProjectSet(Gv);
                if (Pr.QueryById(Row.TaskId) == 1)
                {
                    // Read back after all moves. A date with a year before 1970 is shown as
                    // "(none)".
                    DateTime Start = Pr.GetStartDate();
                    DateTime Finish = Pr.GetFinishDate();
                    Row.ReadBackText = "start " + (Start.Year < 1970 ? "(none)" : Start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
                        + ", finish " + (Finish.Year < 1970 ? "(none)" : Finish.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
            }
            // Records the "T:" stamps of every snapshot task and the "P:" stamps of the moved
            // projects; Undo compares against these before moving anything back.
            RecordModifiedAfterApply(ctx, P, Ids);
            P.State = AiProposalState.Applied;
            P.AppliedUtc = DateTime.UtcNow;
            P.ClosedBy = sUserName ?? "";
            int nApplied = Changes.Count(r => r.Applied);
            int nSkipped = P.Skipped + Changes.Count(r => !r.Applied);
            // Example: Matched 4, three moved, P.Skipped 0, one row skipped as gone gives "3 of 4
            // projects moved; 1 skipped."
            P.ResultText = nApplied + " of " + P.Matched + " projects moved" + (nSkipped > 0 ? "; " + nSkipped + " skipped" : "") + ".";
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Applied", Number = P.Number,
                Operations = P.OperationCount, Matched = P.Matched, Changed = nApplied, Skipped = nSkipped,
                ElapsedMs = (int)SW.ElapsedMilliseconds, UserName = sUserName ?? "" });
            ctx.AddProposalNote("The user applied the proposal: " + nApplied + " projects moved.");
            return true;
        }

        /// <summary>
        /// Runs an action on a thread with a large stack. Moving a project re-numbers
        /// and re-orders its tasks and goes deep; the background thread the grid work
        /// runs on does not have room for that, so the move gets its own.
        /// </summary>
        private static void RunOnBigStack(Action Work)
        {
            // An exception on the worker thread does not reach the thread that waits for it, so it
            // is caught there and kept here to be thrown again after Join.
            Exception Failure = null;
            // The move happens on its own thread, which does not take on the culture
            // of the thread that starts it; carry the culture of the apply across, so
            // that a date written for it is the date the engine reads back.
            CultureInfo Culture = Thread.CurrentThread.CurrentCulture;
            // Both the culture and the UI culture are read on the calling thread before the new
            // thread is made.
            CultureInfo UiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread T = new Thread(() =>
            {
                // The cultures are set on the new thread before the work runs, so any date parsing
                // and formatting inside the work uses them.
                try { Thread.CurrentThread.CurrentCulture = Culture; Thread.CurrentThread.CurrentUICulture = UiCulture; Work(); }
                catch (Exception Ex) { Failure = Ex; }
            }, 512 * 1024 * 1024);
            T.Start();
            // Join blocks until the work ends, so for the caller the move runs synchronously, and
            // the next move does not start before this one ends.
            T.Join();
            if (Failure != null)
                throw new InvalidOperationException("the move failed: " + Failure.Message, Failure);
        }

        /// <summary>
        /// Cuts a refusal text at " Tell the user", or else at " Ask the user", drops trailing
        /// periods and adds the user's advice. Example: "It is locked. Tell the user to wait."
        /// becomes "It is locked. Move it in the grid or ask again." A cut at position 0 is not
        /// made, so the whole text is kept.
        /// </summary>
        private static string StripAdvice(string sText)
        {
            int cut = sText.IndexOf(" Tell the user", StringComparison.Ordinal);
            if (cut < 0) cut = sText.IndexOf(" Ask the user", StringComparison.Ordinal);
            return (cut > 0 ? sText.Substring(0, cut) : sText).TrimEnd('.') + ". Move it in the grid or ask again.";
        }

        /// <summary>
        /// The dataset that backs a task does not answer to the app's edit rules,
        /// so these are checked the same way the grid checks an edit before it
        /// accepts one: a summary task, a link that would loop, a calculated or
        /// read-only value, and anything UIActionCanSetPropertyValue says is not allowed.
        /// </summary>
        public static string DatasetSkipReason(GlobalVars Gv, ProjectTaskSet T, AiWriteProperty Prop, AiProposalRow Row)
        {
            // Summary tasks refuse every property except Order.
            if (T.IsSummary() && Prop.Name != "Order")
                return "summary task";
            // Only adding a link can close a loop; removing a link never needs the graph check.
            if (Prop.IsLink && Row.LinkAdd)
            {
                string sLoop = LinkGraphReason(Gv, Row);
                if (sLoop.Length > 0)
                    return sLoop;
            }
            // A read-only engine column refuses; the wording depends on whether the property is a
            // date.
            if (T.GetPropertyReadOnly(Prop.EngineColumn))
                return Prop.IsDate ? "date is calculated, not editable" : "read-only for this task";
            bool Allowed;
            List<Prompt> Prompts;
            // The grid's own permission check. A false return, or any prompt it wants to show,
            // refuses the change, because no user is here to answer a prompt.
            if (!T.UIActionCanSetPropertyValue(new BaseDisplayOptions(Gv), T, Prop.EngineColumn, null,
                    Row.NewValue, out Allowed, out Prompts) || (Prompts != null && Prompts.Count > 0))
            {
                // The reason is the first prompt's text, else its title, else "not allowed"; a
                // long text is cut to 120 characters.
                string sReason = Prompts != null && Prompts.Count > 0
                    ? (Prompts[0].sPrompt ?? "") : "";
                if (sReason.Length == 0 && Prompts != null && Prompts.Count > 0)
                    sReason = Prompts[0].sTitle ?? "";
                return sReason.Length > 0 ? (sReason.Length > 120 ? sReason.Substring(0, 120) : sReason) : "not allowed";
            }
            return "";
        }

        /// <summary>
        /// Cancels an unapplied proposal. Only a Proposed proposal can be cancelled; nothing in the
        /// database is touched, only the state, the result text, an event and a note for the
        /// conversation.
        /// </summary>
        public static bool Cancel(AiToolContext ctx, AiProposal P, string sUserName, out string sError)
        {
            sError = "";
            // The same lock as Apply and Undo, so a cancel cannot run in the middle of an apply of
            // the same context.
            lock (ctx.ProposalLock)
            {
                if (!Preflight(ctx, P, false, out sError))
                    return false;
                if (P.State != AiProposalState.Proposed)
                {
                    sError = StateText(P);
                    return false;
                }
                P.State = AiProposalState.Cancelled;
                P.ClosedBy = sUserName ?? "";
                P.ResultText = "Cancelled. Nothing was changed.";
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Cancelled", Number = P.Number, UserName = sUserName ?? "" });
                ctx.AddProposalNote("The user cancelled the proposal. Nothing was changed.");
                return true;
            }
        }

        /// Apply. Everything still needs the tasks to be as they were when the
        /// proposal was written (their Modified value), so an edit made in the
        /// grid since then is not overwritten. The result is reported to the tool.
        public static bool Apply(AiToolContext ctx, AiProposal P, string sUserName, out string sError)
        {
            // Plain task edits are written row by row. Destructive, entity and move proposals are
            // passed on to their own paths after the shared preflight and state check.
            sError = "";
            // Holding the lock for the whole apply means a second Apply, Cancel or Undo on this
            // context waits until this one has finished or rolled back.
            lock (ctx.ProposalLock)
            {
                if (!Preflight(ctx, P, true, out sError))
                    return false;
                if (P.State != AiProposalState.Proposed)
                {
                    sError = StateText(P);
                    return false;
                }
                // The flags are tested in this order, so a proposal marked as more than one kind
                // goes to the first matching path.
                if (P.Destructive)
                {
                    return ApplyDestructive(ctx, P, sUserName, out sError);
                }
                if (P.EntityEdit)
                {
                    return ApplyEntityEdit(ctx, P, sUserName, out sError);
                }
                if (P.ProjectMove)
                {
                    return ApplyMove(ctx, P, sUserName, out sError);
                }
                Stopwatch SW = Stopwatch.StartNew();
                GlobalVars Gv = ctx.gv;

                // The remaining code handles task property edits; the checks mirror those of the
                // other paths.
                ctx.Refresh(true);
                if (!ctx.HasRight(UserSet.UR_AI_ACCESS) || !ctx.HasRight(UserSet.UR_PT_EDIT)
                    || !ctx.HasRight(UserSet.UR_VIEW_PT))
                    return Refuse(ctx, P, "Your user rights no longer allow this change.", out sError);
                if (WritesExcludedNow(ctx))
                    return Refuse(ctx, P, "Database changes are turned off for this AI model.", out sError);

                // Only rows that will change are checked and written; the distinct ids feed one
                // stamp read.
                List<AiProposalRow> Changes = P.Rows.Where(r => r.WillChange).ToList();
                List<string> Ids = Changes.Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                Dictionary<string, DateTime> Modified = ReadModified(ctx, "ProjectTasks", Ids);

                List<string> Changed = new List<string>();
                foreach (AiProposalRow Row in Changes)
                {
                    DateTime Stamp;
                    // A task that is gone, or whose Modified stamp differs from the preview's, is
                    // listed by name.
                    if (!Modified.TryGetValue(Row.TaskId, out Stamp) || Stamp != Row.Modified)
                        Changed.Add(Row.TaskName);
                }
                {
                    // Link rows also carry the other task of the link; that task must be unchanged
                    // too, since the link is written to both tasks' lists.
                    Dictionary<string, DateTime> LinkedNow = ReadModified(ctx, "ProjectTasks",
                        Changes.Where(r => r.LinkedTaskId.Length > 0).Select(r => r.LinkedTaskId)
                            .Distinct(StringComparer.OrdinalIgnoreCase).ToList());
                    foreach (AiProposalRow Row in Changes.Where(r => r.LinkedTaskId.Length > 0))
                    {
                        DateTime Stamp;
                        if (!LinkedNow.TryGetValue(Row.LinkedTaskId, out Stamp) || Stamp != Row.LinkedModified)
                            Changed.Add(Row.LinkedName);
                    }
                }
                if (Changed.Count > 0)
                    return Refuse(ctx, P, "These tasks changed after the preview, so nothing was applied: "
                        + NameList(Changed) + ". Ask for the change again.", out sError);

                // Visibility of all tasks, asked once. Hidden tasks are skipped row by row below,
                // not refused as a whole.
                HashSet<string> Visible = AiToolSet.VisibleProjectTaskIds(ctx, Ids);
                Dictionary<string, bool> NeverEdit = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                foreach (string sPid in Changes.Select(r => r.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    ProjectSet PS = new ProjectSet(Gv);
                    NeverEdit[sPid] = PS.QueryById(sPid) == 1 && PS.GetNeverAllowAiUpdates();
                }

                // The snapshot covers every task of every project touched, not only the changed
                // tasks, so a rollback also undoes any knock-on changes to other tasks of those
                // projects.
                List<string> Projects = Changes.Select(r => r.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                string sSnapError;
                if (!TakeSnapshot(ctx, P, Projects, out sSnapError))
                    return Refuse(ctx, P, sSnapError, out sError);

                int Done = 0;
                string sAt = "";
                // A fresh cache for this apply, so link graphs from any earlier apply on this
                // thread are not reused.
                LinkCache = new Dictionary<string, KeyValuePair<Dictionary<string, List<string>>, bool>>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    foreach (AiProposalRow Row in Changes)
                    {
                        sAt = Row.TaskName;
                        // The write rules for the property: its engine and database columns,
                        // whether it is a date or a link, and whether it is allowed on a completed
                        // task.
                        AiWriteProperty Prop = AiWriteRegistry.Find("ProjectTasks", Row.Property);
                        if (!Visible.Contains(Row.TaskId))
                        {
                            Row.ApplySkipReason = "no longer visible to you";
                            continue;
                        }
                        if (NeverEdit[Row.ProjectId])
                        {
                            Row.ApplySkipReason = "project does not allow AI updates";
                            continue;
                        }
                        ProjectTaskSet T = new ProjectTaskSet(Gv);
                        if (T.QueryById(Row.TaskId) != 1)
                        {
                            Row.ApplySkipReason = "no longer exists";
                            continue;
                        }

                        // A relative change (add or multiply) is turned into an absolute NewValue
                        // from the task's current value at apply time, not at preview time.
                        if (Row.AdjMode.Length > 0)
                        {
                            string sAdjReason = ApplyAdjust(T, Prop, Row);
                            if (sAdjReason.Length > 0)
                            {
                                Row.ApplySkipReason = sAdjReason;
                                continue;
                            }
                        }
                        // A date-only target keeps the time of day the task already has. Example:
                        // a current value at 09:30 and a target day D give D at 09:30; with no
                        // valid current date the time is midnight.
                        if (Row.SetDate != default(DateTime))
                        {
                            string cur = T.GetValue(Prop.DbColumn);
                            Row.NewValue = Row.SetDate.Date + (Globals.IsValidDate(cur)
                                ? Globals.StringToDateTime(cur).TimeOfDay : TimeSpan.Zero);
                        }
                        // A shift in days is added to the current date. A task with no date to
                        // shift is skipped; a current value plus 3 becomes the new value three
                        // days later at the same time.
                        if (Row.AddDays != 0)
                        {
                            string cur = T.GetValue(Prop.DbColumn);
                            if (!Globals.IsValidDate(cur))
                            {
                                Row.ApplySkipReason = "no date";
                                continue;
                            }
                            Row.NewValue = Globals.StringToDateTime(cur).AddDays(Row.AddDays);
                        }
                        // The dataset's own edit rules are checked first, then this class's value
                        // rules, only when the dataset found nothing.
                        string sReason = DatasetSkipReason(Gv, T, Prop, Row);
                        if (sReason.Length == 0)
                        {
                            sReason = ValueSkipReason(Gv, T, Prop, Row);
                        }
                        if (sReason.Length > 0)
                        {
                            Row.ApplySkipReason = sReason;
                            continue;
                        }

                        if (Prop.IsLink)
                        {
                            // Links are written through ApplyLink, which changes both tasks. The
                            // project's cached graph is then removed, so the next link row reads
                            // the links again, including this one.
                            string sLinkFail = ApplyLink(Gv, Row);
                            if (LinkCache != null) LinkCache.Remove(Row.ProjectId);
                            if (sLinkFail.Length > 0)
                            {
                                Row.ApplySkipReason = sLinkFail;
                                continue;
                            }
                        }
                        else
                        {
                            T.sHistoryHint = "AI";
                            // Other properties are set through the task's engine column, so the
                            // dataset's dependent updates run as for a grid edit.
                            T.SetPropertyObjectValue(Prop.EngineColumn, Row.NewValue);
                            T.sHistoryHint = "AI";
                            T.Update();
                        }
                        Row.Applied = true;
                        Done++;
                        // Test hook: fail in the middle of the run, to exercise the rollback.
                        if (TestFailAfterRows.HasValue && Done >= TestFailAfterRows.Value)
                            throw new InvalidOperationException("test failure after " + Done + " rows");
                    }
                }
                catch (Exception)
                {
                    // The cache is dropped first, so nothing cached during the failed run is used
                    // later on this thread.
                    LinkCache = null;
                    // The snapshot taken above is written back through the datasets.
                    string sRestoreFail = RestoreSnapshot(ctx, P);
                    foreach (AiProposalRow Row in Changes) { Row.Applied = false; Row.ApplySkipReason = ""; }
                    P.State = AiProposalState.Expired;
                    P.ResultText = "Nothing was changed. The change failed on the task \"" + sAt
                        + "\" and was rolled back. Ask for it again." + (sRestoreFail.Length > 0
                            ? " Some rows could not be restored: " + sRestoreFail : "");
                    ctx.AddProposalEvent(new AiProposalEvent { Kind = "Expired", Number = P.Number,
                        ElapsedMs = (int)SW.ElapsedMilliseconds, Detail = "apply failed and was rolled back" });
                    sError = P.ResultText;
                    return false;
                }
                LinkCache = null;

                // Reads back only the rows that were saved; skipped rows keep their skip reason
                // instead.
                ReadBack(ctx, P, Changes.Where(r => r.Applied).ToList());
                // Stamps after apply are recorded for every snapshot task and every project
                // touched, so Undo can tell whether anything was edited since.
                RecordModifiedAfterApply(ctx, P, Projects);
                P.State = AiProposalState.Applied;
                P.AppliedUtc = DateTime.UtcNow;
                P.ClosedBy = sUserName ?? "";
                int nApplied = Changes.Count(r => r.Applied);
                int nSkipped = P.Skipped + Changes.Count(r => !r.Applied);
                P.ResultText = nApplied + " of " + P.Matched + " tasks changed"
                    + (nSkipped > 0 ? "; " + nSkipped + " skipped" : "") + ".";
                if (P.UndoWarning.Length > 0)
                {
                    // Marking a task completed queues e-mails. The note is added only when the
                    // proposal carries an undo warning and a row that set Completed to true was
                    // saved.
                    bool AnyCompletion = Changes.Any(r => r.Applied && r.Property == "Completed"
                        && (r.NewValue as bool? ?? false));
                    if (AnyCompletion)
                        P.ResultText += " Completion e-mails were queued for the assignees; Undo cannot recall them.";
                }
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Applied", Number = P.Number,
                    Operations = P.OperationCount, Matched = P.Matched, Changed = nApplied, Skipped = nSkipped,
                    ElapsedMs = (int)SW.ElapsedMilliseconds, UserName = sUserName ?? "" });
                ctx.AddProposalNote("The user applied the proposal: " + nApplied + " tasks changed.");
                return true;
            }
        }

        /// <summary>
        /// The task dependencies of a project, keyed by the id of each task, with
        /// the ids of the tasks that follow it, read from its Successors list.
        /// </summary>
        private static Dictionary<string, List<string>> ReadLinks(GlobalVars Gv, string sProjectId)
        {
            // Keyed without regard to case, so ids read from the Successors text match the GUID
            // keys whatever their case.
            Dictionary<string, List<string>> Links = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // A separate OleDb connection from the connection string; the "?" is filled from the
            // parameter by position.
            using (System.Data.OleDb.OleDbConnection Cn = new System.Data.OleDb.OleDbConnection(Gv.sSQLConnect))
            using (System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand(
                "SELECT CAST(GUID AS nvarchar(36)), ISNULL(CAST(Successors AS nvarchar(max)), '') "
                + "FROM ProjectTasks WHERE ProjectID = ?", Cn))
            {
                Cmd.CommandTimeout = 30;
                Cmd.Parameters.AddWithValue("p0", sProjectId);
                Cn.Open();
                using (var R = Cmd.ExecuteReader())
                {
                    while (R.Read())
                    {
                        List<string> Succ = new List<string>();
                        // The Successors text is split on commas, and the part before any "[" is
                        // the id. Example: "<id>[SS+2]" gives the id alone; empty parts are
                        // dropped.
                        foreach (string g in R.GetString(1).Split(','))
                        {
                            int nBr = g.IndexOf('[');
                            string sId = (nBr >= 0 ? g.Substring(0, nBr) : g).Trim();
                            if (sId.Length > 0)
                                Succ.Add(sId);
                        }
                        // Every task of the project becomes a key, even with no successors, so
                        // ContainsKey tells whether a task still exists in the project.
                        Links[R.GetString(0)] = Succ;
                    }
                }
            }
            return Links;
        }

        /// <summary>Depth-first search: can <paramref name="sFrom"/> reach <paramref name="sTo"/> by following links forward?</summary>
        private static bool Reaches(Dictionary<string, List<string>> G, string sFrom, string sTo)
        {
            // Seen starts with sFrom, so each task is expanded at most once and the search ends on
            // a looping graph.
            HashSet<string> Seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { sFrom };
            Stack<string> Queue = new Stack<string>();
            Queue.Push(sFrom);
            while (Queue.Count > 0)
            {
                string sId = Queue.Pop();
                List<string> Next;
                // An id that is not a key, such as a task in another project, has no successors to
                // follow.
                if (!G.TryGetValue(sId, out Next))
                    continue;
                foreach (string Id in Next)
                {
                    // True as soon as sTo is a direct successor of any task reached. For sFrom
                    // equal to sTo, this is true only if a loop passes through it.
                    if (string.Equals(Id, sTo, StringComparison.OrdinalIgnoreCase))
                        return true;
                    if (Seen.Add(Id))
                        Queue.Push(Id);
                }
            }
            return false;
        }

        /// <summary>
        /// Three states per task: not yet started, started, and on the way back.
        /// Going back to a task while it is still on the way back is a loop, which
        /// is the circular link this guards against.
        /// </summary>
        private static bool HasLoop(Dictionary<string, List<string>> G)
        {
            // Mark holds 1 while a task is on the current path and 2 once all its successors are
            // done; a task not in Mark has not been visited.
            Dictionary<string, int> Mark = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (string sStart in G.Keys)
            {
                if (Mark.ContainsKey(sStart))
                    continue;
                // Each stack entry is a task and the index of its next successor to visit, which
                // gives a depth-first search without recursion.
                Stack<KeyValuePair<string, int>> S = new Stack<KeyValuePair<string, int>>();
                S.Push(new KeyValuePair<string, int>(sStart, 0));
                Mark[sStart] = 1;
                while (S.Count > 0)
                {
                    KeyValuePair<string, int> Top = S.Pop();
                    List<string> Next;
                    G.TryGetValue(Top.Key, out Next);
                    // All successors done, or a successor id that is not a key: the task leaves
                    // the path.
                    if (Next == null || Top.Value >= Next.Count)
                    {
                        Mark[Top.Key] = 2;
                        continue;
                    }
                    // The task is pushed back with the next index before its successor is visited,
                    // so it resumes there afterwards.
                    S.Push(new KeyValuePair<string, int>(Top.Key, Top.Value + 1));
                    string sNext = Next[Top.Value];
                    int M;
                    if (!Mark.TryGetValue(sNext, out M))
                    {
                        Mark[sNext] = 1;
                        S.Push(new KeyValuePair<string, int>(sNext, 0));
                    }
                    else if (M == 1)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The links a project has, read once and kept for the apply, so applying
        /// many links does not read and check the whole project again for each one.
        /// The flag says whether the existing links already form a loop.
        /// </summary>
        private static void LinkGraphFor(GlobalVars Gv, string sProjectId,
            out Dictionary<string, List<string>> G, out bool bLoop)
        {
            // A cached graph is handed out as it is; callers only read it.
            KeyValuePair<Dictionary<string, List<string>>, bool> Cached;
            if (LinkCache != null && LinkCache.TryGetValue(sProjectId, out Cached))
            {
                G = Cached.Key;
                bLoop = Cached.Value;
                return;
            }
            // Read from the database and checked for a loop once; kept only while the apply has a
            // cache.
            G = ReadLinks(Gv, sProjectId);
            bLoop = HasLoop(G);
            if (LinkCache != null)
                LinkCache[sProjectId] = new KeyValuePair<Dictionary<string, List<string>>, bool>(G, bLoop);
        }

        /// The link is refused if it would link a task to itself, if either task is
        /// gone, if the project's links already loop, or if the two tasks are already
        /// connected one way or the other.
        private static string LinkGraphReason(GlobalVars Gv, AiProposalRow Row)
        {
            // A task linked to itself is refused before the graph is read.
            if (string.Equals(Row.PredId, Row.SuccId, StringComparison.OrdinalIgnoreCase))
                return "a task cannot be linked to itself";
            Dictionary<string, List<string>> G;
            bool bLoop;
            LinkGraphFor(Gv, Row.ProjectId, out G, out bLoop);
            // Both ends must still be tasks of the project, since ReadLinks makes every task of
            // the project a key.
            if (!G.ContainsKey(Row.PredId) || !G.ContainsKey(Row.SuccId))
                return "linked task no longer exists";
            // A loop already in the links cannot be fixed by adding another link.
            if (bLoop)
                return "the project's links already form a loop; fix them in the grid";
            // With UpdateInPlace and the direct link already present, no new link is added, so no
            // loop check is needed.
            if (Row.UpdateInPlace && G[Row.PredId].Contains(Row.SuccId))
                return ""; // only the type or lag of an existing link changes
            // Refused both when the successor already reaches the predecessor, which the new link
            // would close into a loop, and when the predecessor already reaches the successor.
            // Example: with A→B→C, adding A→C is refused because A already reaches C.
            if (Reaches(G, Row.SuccId, Row.PredId) || Reaches(G, Row.PredId, Row.SuccId))
                return "would create a circular link";
            return "";
        }

        /// Apply one link through the methods the grid uses, so both tasks of the
        /// pair have the link in their lists.
        private static string ApplyLink(GlobalVars Gv, AiProposalRow Row)
        {
            // P is the predecessor and S the successor; both must load, or the link is refused as
            // gone.
            ProjectTaskSet P = new ProjectTaskSet(Gv);
            ProjectTaskSet S = new ProjectTaskSet(Gv);
            if (P.QueryById(Row.PredId) != 1 || S.QueryById(Row.SuccId) != 1)
                return "linked task no longer exists";
            if (Row.LinkAdd)
            {
                // Already there: with no suffix there is nothing to do; with a suffix
                // on an in-place update the type or lag may differ, and
                // SetSuccessorLinkType rewrites both lists.
                bool Have = P.IsSuccessor(S.GetGUID());
                // An existing link is left alone unless this is an in-place update that carries a
                // type or lag.
                if (Have && (!Row.UpdateInPlace || !Row.HasSuffix))
                    return "already linked";
                P.sHistoryHint = "AI"; S.sHistoryHint = "AI";
                // The link is created only when missing, so an in-place update does not add it a
                // second time.
                if (!Have)
                    P.LinkToSuccessor(S);
                // A suffix sets the type and lag on both tasks' lists through
                // SetSuccessorLinkType.
                if (Row.HasSuffix)
                {
                    P.sHistoryHint = "AI"; S.sHistoryHint = "AI";
                    P.SetSuccessorLinkType(S, Row.LinkType, Row.LinkLag);
                }
            }
            else
            {
                // Removing a link that is not there is reported as a skip, not a failure.
                if (!P.IsSuccessor(S.GetGUID()))
                    return "not linked";
                P.sHistoryHint = "AI";
                P.UnlinkSuccessor(S.GetGUID());
            }
            return "";
        }

        // ---- arithmetic on the task's values -----------------------------
        //
        // percent: round half away from zero; a result outside 1..100 is refused.
        // hours: round to four places; a result at or below zero is refused.

        public static int AdjustPercent(int nCurrent, string sMode, double dAdd, double dMul)
        {
            // "mul" multiplies; any other mode adds. Example: 45 × 1.1 = 49.5, which rounds away
            // from zero to 50; 45 + 10 gives 55.
            double dVal = sMode == "mul" ? nCurrent * dMul : nCurrent + dAdd;
            return (int)Math.Round(dVal, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Same rule for hours, rounded to four places. Example: 7.5 + 0.33333 = 7.83333, which
        /// gives 7.8333.
        /// </summary>
        public static double AdjustHours(double dCurrent, string sMode, double dAdd, double dMul)
        {
            double dVal = sMode == "mul" ? dCurrent * dMul : dCurrent + dAdd;
            return Math.Round(dVal, 4);
        }

        /// <summary>
        /// Works out the absolute value of a relative change from the task's current value and
        /// stores it in NewValue. PercentComplete is handled as a percent; every other property is
        /// treated as planned hours from GetDuration.
        /// </summary>
        private static string ApplyAdjust(ProjectTaskSet T, AiWriteProperty Prop, AiProposalRow Row)
        {
            if (Prop.Name == "PercentComplete")
            {
                int nP = AdjustPercent(T.GetPercentComplete(), Row.AdjMode, Row.AdjAdd, Row.AdjMul);
                // A percent must land in 1 to 100. Example: 10 with an add of -10 gives 0, which
                // is refused, and 80 × 1.5 = 120 is refused too.
                if (nP < 1 || nP > 100)
                    return "result out of range";
                Row.NewValue = nP;
            }
            else
            {
                double dH = AdjustHours(T.GetDuration(), Row.AdjMode, Row.AdjAdd, Row.AdjMul);
                // Hours must stay above zero; a result of 0 or less is refused.
                if (dH <= 0)
                    return "result out of range";
                Row.NewValue = dH;
            }
            return "";
        }

        /// The grid's own rule for each property, checked against the task again at
        /// apply time so a mistake in the proposal is refused once more.
        private static string ValueSkipReason(GlobalVars Gv, ProjectTaskSet T, AiWriteProperty Prop, AiProposalRow Row)
        {
            // A completed task takes only properties that allow it.
            if (T.GetCompleted() && !Prop.AllowOnCompleted)
                return "task is completed";
            switch (Prop.Name)
            {
                case "PlannedHours":
                    // Planned hours may not drop below the hours already logged; the 1e-9 allows
                    // for rounding. Example: 12 h logged and a new value of 11.5 is refused; 12 is
                    // accepted.
                    double dNew = Convert.ToDouble(Row.NewValue, CultureInfo.InvariantCulture);
                    if (dNew < T.GetActualWork() - 1e-9)
                        return "less than the hours already logged";
                    // Equal within 1e-6 counts as the same value and is skipped rather than saved.
                    if (Math.Abs(T.GetDuration() - dNew) < 1e-6)
                        return "already at that value";
                    break;
                case "Completed":
                    if (T.GetCompleted() == (bool)Row.NewValue)
                        return "already at that value";
                    break;
                case "Description":
                    // Text is compared ordinal, so a change of case alone still counts as a
                    // change; a null current value is read as empty.
                    if (string.Equals(T.GetValue("Description") ?? "", (string)Row.NewValue, StringComparison.Ordinal))
                        return "already at that value";
                    break;
                case "Name":
                    if (string.Equals(T.GetValue("Name") ?? "", (string)Row.NewValue, StringComparison.Ordinal))
                        return "already at that value";
                    break;
                case "Status":
                    if (string.Equals(T.GetValue("Status") ?? "", (string)Row.NewValue, StringComparison.Ordinal))
                        return "already at that value";
                    break;
                case "Assignment":
                    // A task assigned by percentage keeps its percentages, which are
                    // edited in the grid.
                    if ((T.GetValue("AssignPerc") ?? "").Trim().Length > 0)
                        return "assigned by percentage; edit the assignment in the grid";
                    break;
                case "Billable":
                    // The proposal stores billable as "1" or another string; "1" means billable.
                    if (T.GetBillable() == ((string)Row.NewValue == "1"))
                        return "already at that value";
                    break;
                case "Order":
                    // Order is compared as whole numbers, so a stored "3.0" and a new 3 are the
                    // same.
                    if (Convert.ToInt32(Globals.StringToDouble(T.GetValue("Order")), CultureInfo.InvariantCulture)
                        == Convert.ToInt32(Row.NewValue, CultureInfo.InvariantCulture))
                        return "already at that value";
                    break;
                case "CategoryId":
                    // Category ids are compared without regard to case, as GUIDs.
                    if (string.Equals(T.GetValue("CategoryID"), (string)Row.NewValue, StringComparison.OrdinalIgnoreCase))
                        return "already at that value";
                    break;
                case "SubprojectId":
                    if (string.Equals(T.GetValue("SubsystemID"), (string)Row.NewValue, StringComparison.OrdinalIgnoreCase))
                        return "already at that value";
                    // The target subproject must exist and belong to the task's own project.
                    SubprojectSet Sub = new SubprojectSet(Gv);
                    if (Sub.QueryById((string)Row.NewValue) != 1
                        || !string.Equals(Sub.GetValue("ProjectUID"), T.GetValue("ProjectID"), StringComparison.OrdinalIgnoreCase))
                        return "subproject belongs to another project";
                    break;
                case "StartDate":
                case "FinishDate":
                case "DueDate":
                    // Setting a date to a value it already holds is not a change. This
                    // also keeps a repeated run of the same change from finding its own
                    // result and changing it again.
                    if (Row.SetDate != DateTime.MinValue)
                    {
                        string cur = T.GetValue(Prop.DbColumn);
                        if (Globals.IsValidDate(cur) && Globals.StringToDateTime(cur).Date == Row.SetDate.Date)
                            return "already at that value";
                    }
                    break;
            }
            // Percent complete is accepted only on a task that has actual work logged.
            if (Prop.Name == "PercentComplete")
            {
                if (T.GetActualWork() <= 0)
                    return "no actual work";
                if (T.GetPercentComplete() == Convert.ToInt32(Row.NewValue, CultureInfo.InvariantCulture))
                    return "already at that value";
            }
            return "";
        }

        // ---- Undo ----------------------------------------------------------

        /// <summary>Undo an applied proposal, if nothing it changed was edited since.</summary>
        public static bool Undo(AiToolContext ctx, AiProposal P, string sUserName, out string sError)
        {
            // An applied proposal can be undone only once, by the same login, while no AI turn is
            // running, within the time window, and only if nothing it changed was edited since.
            sError = "";
            lock (ctx.ProposalLock)
            {
                if (!Preflight(ctx, P, true, out sError))
                    return false;
                if (P.State != AiProposalState.Applied)
                {
                    sError = StateText(P);
                    return false;
                }
                ctx.Refresh(true);
                // CanUndo is checked against the current UTC time after the refresh.
                if (!P.CanUndo(DateTime.UtcNow))
                    return Fail(P, "Undo is offered for 30 minutes after Apply, and that time has passed. Change the tasks back in the grid.", out sError);
                if (!ctx.HasRight(UserSet.UR_AI_ACCESS) || !ctx.HasRight(UserSet.UR_PT_EDIT)
                    || !ctx.HasRight(UserSet.UR_VIEW_PT))
                    return Fail(P, "Your user rights no longer allow this change.", out sError);
                // Destructive and entity proposals have their own undo; moves and task edits share
                // the code below.
                if (P.Destructive)
                    return UndoDestructive(ctx, P, sUserName, out sError);
                if (P.EntityEdit)
                    return UndoEntityEdit(ctx, P, sUserName, out sError);

                Stopwatch SW = Stopwatch.StartNew();
                List<string> Changed = new List<string>();
                // Every snapshot task is compared, not only the changed ones. An edit to any task
                // of the projects since the apply blocks the undo, since writing the snapshot back
                // would overwrite it.
                Dictionary<string, DateTime> TasksNow = ReadModified(ctx, "ProjectTasks",
                    P.SnapshotTasks.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["GUID"])).ToList());
                foreach (DataRow S in P.SnapshotTasks.Rows)
                {
                    string Id = Convert.ToString(S["GUID"]);
                    DateTime Now, After;
                    if (!TasksNow.TryGetValue(Id, out Now) || !P.ModifiedAfterApply.TryGetValue("T:" + Id, out After) || Now != After)
                        Changed.Add(Convert.ToString(S["Name"]));
                }
                // Project rows are compared the same way against their "P:" stamps.
                Dictionary<string, DateTime> ProjectsNow = ReadModified(ctx, "Projects",
                    P.SnapshotProjects.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["GUID"])).ToList());
                foreach (DataRow S in P.SnapshotProjects.Rows)
                {
                    string Id = Convert.ToString(S["GUID"]);
                    DateTime Now, After;
                    if (!ProjectsNow.TryGetValue(Id, out Now) || !P.ModifiedAfterApply.TryGetValue("P:" + Id, out After) || Now != After)
                        Changed.Add("project " + Convert.ToString(S["Name"]));
                }
                if (Changed.Count > 0)
                    return Fail(P, "These were edited since the change, so Undo would lose that work and was not done: "
                        + NameList(Changed) + ".", out sError);
                // Writes back every task and project row that differs from the snapshot, through
                // the datasets.
                string sFail = RestoreSnapshot(ctx, P);
                if (sFail.Length > 0)
                    return Fail(P, "Undo could not restore everything: " + sFail, out sError);
                int nDone = P.Rows.Count(r => r.Applied);
                P.State = AiProposalState.Undone;
                P.ClosedBy = sUserName ?? "";
                // A move reports projects moved back. A task edit keeps the e-mail note when the
                // apply's result text had one.
                P.ResultText = P.ProjectMove
                    ? "Undone. " + nDone + " project" + (nDone == 1 ? " was" : "s were") + " moved back."
                    : "Undone. " + nDone + " tasks were restored." + (P.ResultText.Contains("e-mails were queued")
                        ? " Completion e-mails that were queued for the assignees were not recalled." : "");
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Undone", Number = P.Number,
                    Changed = nDone, ElapsedMs = (int)SW.ElapsedMilliseconds, UserName = sUserName ?? "" });
                ctx.AddProposalNote("The user undid the proposal: " + nDone
                    + (P.ProjectMove ? " projects moved back." : " tasks restored."));
                return true;
            }
        }

        /// <summary>
        /// The checks every entry point makes before touching the proposal. ExpireIfOld runs before
        /// the callers' state checks, so a proposal that has timed out is reported through
        /// StateText.
        /// </summary>
        private static bool Preflight(AiToolContext ctx, AiProposal P, bool bNeedsKnownUser, out string sError)
        {
            sError = "";
            if (P == null)
            {
                sError = "That proposal is no longer available.";
                return false;
            }
            // A different login closes the chat, so a proposal made for one user is never applied
            // for another.
            if (!ctx.IsSameLogin())
            {
                sError = "The signed-in user changed. This data chat is closed; start a new one.";
                return false;
            }
            ctx.ExpireIfOld(P);
            if (ctx.bTurnRunning)
            {
                sError = WaitText;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The message for a proposal that is not in the state an action needs. An expired proposal
        /// returns its own result text when it has one, such as a rollback message.
        /// </summary>
        private static string StateText(AiProposal P)
        {
            switch (P.State)
            {
                case AiProposalState.Applied:
                    return "This proposal was already applied.";
                case AiProposalState.Cancelled:
                    return "This proposal was cancelled.";
                case AiProposalState.Undone:
                    return "This proposal was already undone.";
                case AiProposalState.Expired:
                    return P.ResultText.Length > 0 ? P.ResultText : "This proposal expired. Ask for the change again.";
                default:
                    return "This proposal cannot be used now.";
            }
        }

        /// <summary>
        /// Records a refusal: the text becomes the result and a Refused event is logged, with its
        /// detail cut to 200 characters. The state is not changed, so the proposal stays open.
        /// </summary>
        private static bool Refuse(AiToolContext ctx, AiProposal P, string sText, out string sError)
        {
            sError = sText;
            P.ResultText = sText;
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Refused", Number = P.Number,
                Detail = sText.Length > 200 ? sText.Substring(0, 200) : sText });
            return false;
        }

        /// <summary>
        /// Used by the undo paths: only the error text is set, and no event is recorded; the state
        /// and result text stay as they were.
        /// </summary>
        private static bool Fail(AiProposal P, string sText, out string sError)
        {
            sError = sText;
            return false;
        }

        /// <summary>
        /// At most five quoted names. Example: seven names give the first five quoted, then " and 2
        /// more".
        /// </summary>
        private static string NameList(List<string> Names)
        {
            string sList = string.Join(", ", Names.Take(5).Select(n => "\"" + n + "\""));
            return Names.Count <= 5 ? sList : sList + " and " + (Names.Count - 5) + " more";
        }

        /// <summary>
        /// Either flag forbids writes: excluding database access also excludes writing.
        /// </summary>
        private static bool WritesExcludedNow(AiToolContext ctx)
        {
            string sFlags = ExclusionFlagsNow(ctx);
            return AiModelSet.HasExclusionFlag(sFlags, AiModelSet.EF_DATABASE_WRITES)
                || AiModelSet.HasExclusionFlag(sFlags, AiModelSet.EF_DATABASE_ACCESS);
        }

        /// <summary>The exclusion flags of the AI model as they are now in the database.</summary>
        private static string ExclusionFlagsNow(AiToolContext ctx)
        {
            // Falls back to the flags the context holds when the context names no model or the
            // model record is not found.
            string sFlags = ctx.ExclusionFlags;
            if (!string.IsNullOrEmpty(ctx.AiModelSetId))
            {
                AiModelSet M = new AiModelSet(ctx.gv);
                if (M.QueryById(ctx.AiModelSetId) == 1)
                    sFlags = M.GetValue("ExclusionFlags") ?? "";
            }
            return sFlags;
        }

        /// <summary>
        /// Current Modified stamps by id, read in groups of 500 ids per query. Example: 1200 ids
        /// make three queries of 500, 500 and 200; an empty list makes none. A null stamp becomes
        /// DateTime.MinValue. Ids not found are absent from the result, which callers treat as
        /// changed.
        /// </summary>
        private static Dictionary<string, DateTime> ReadModified(AiToolContext ctx, string sTable, List<string> Ids)
        {
            Dictionary<string, DateTime> Out = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            for (int nFrom = 0; nFrom < Ids.Count; nFrom += 500)
            {
                List<string> Chunk = Ids.Skip(nFrom).Take(500).ToList();
                DataTable Now = AiToolSet.ExecSql(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, Modified AS m FROM " + sTable
                    + " WHERE GUID IN (" + string.Join(",", Chunk.Select(x => "?")) + ")", Chunk.Cast<object>().ToList());
                foreach (DataRow R in Now.Rows)
                    Out[Convert.ToString(R["g"])] = R["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(R["m"]);
            }
            return Out;
        }

        /// <summary>Keep every task and project row of the projects, so an apply can
        /// be rolled back and undone.</summary>
        private static bool TakeSnapshot(AiToolContext ctx, AiProposal P, List<string> Projects, out string sError)
        {
            // With no projects, both snapshots are empty tables with their columns, so later code
            // walks no rows.
            sError = "";
            if (Projects.Count == 0)
            {
                P.SnapshotTasks = AiToolSet.ExecSql(ctx, "SELECT * FROM ProjectTasks WHERE 1 = 0", new List<object>());
                P.SnapshotProjects = AiToolSet.ExecSql(ctx, "SELECT * FROM Projects WHERE 1 = 0", new List<object>());
                return true;
            }
            const int nMaxTasks = 2000;
            string sIn = string.Join(",", Projects.Select(x => "?"));
            P.SnapshotTasks = AiToolSet.ExecSql(ctx, "SELECT * FROM ProjectTasks WHERE ProjectID IN (" + sIn + ")",
                Projects.Cast<object>().ToList());
            // Too many tasks refuses the apply before any write. SnapshotTasks is cleared, so a
            // later restore finds no task rows to write.
            if (P.SnapshotTasks.Rows.Count > nMaxTasks)
            {
                sError = "These projects hold " + P.SnapshotTasks.Rows.Count + " tasks, more than the " + nMaxTasks
                    + " that can be changed safely. Nothing was applied.";
                P.SnapshotTasks = null;
                return false;
            }
            P.SnapshotProjects = AiToolSet.ExecSql(ctx, "SELECT * FROM Projects WHERE GUID IN (" + sIn + ")",
                Projects.Cast<object>().ToList());
            return true;
        }

        private static void RecordModifiedAfterApply(AiToolContext ctx, AiProposal P, List<string> Projects)
        {
            // Cleared first, so only stamps from this apply are kept. Tasks are kept under "T:"
            // and projects under "P:".
            P.ModifiedAfterApply.Clear();
            foreach (KeyValuePair<string, DateTime> M in ReadModified(ctx, "ProjectTasks",
                P.SnapshotTasks.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["GUID"])).ToList()))
                P.ModifiedAfterApply["T:" + M.Key] = M.Value;
            foreach (KeyValuePair<string, DateTime> M in ReadModified(ctx, "Projects", Projects))
                P.ModifiedAfterApply["P:" + M.Key] = M.Value;
        }

        /// <summary>Read each changed task again and show the value it holds now.</summary>
        private static void ReadBack(AiToolContext ctx, AiProposal P, List<AiProposalRow> Applied)
        {
            // Nothing to read when no row was saved.
            if (Applied.Count == 0)
                return;
            List<string> Ids = Applied.Select(r => r.TaskId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            Dictionary<string, string> Text = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int nFrom = 0; nFrom < Ids.Count; nFrom += 500)
            {
                List<string> Chunk = Ids.Skip(nFrom).Take(500).ToList();
                // One query per 500 ids builds the shown text of every property of each task.
                // Duration is divided by 3600.0, so 27000 gives 7.5, shown as "7.5 h". CONVERT
                // style 120 into char(10) keeps the year-month-day part of a date.
                DataTable Now = AiToolSet.ExecSql(ctx,
                    "SELECT CAST(ProjectTasks.GUID AS nvarchar(36)) AS g, ISNULL(ProjectTasks.PercentComplete, 0) AS pc, "
                    + "ISNULL(ProjectTasks.Duration, 0) / 3600.0 AS dh, CONVERT(char(10), ProjectTasks.StartDate, 120) AS sd, "
                    + "CONVERT(char(10), ProjectTasks.FinishDate, 120) AS fd, CONVERT(char(10), ProjectTasks.DueDate, 120) AS dd, "
                    + "CASE WHEN ProjectTasks.Billable > 0 THEN 'Yes' ELSE 'No' END AS bill, "
                    + "CASE WHEN ProjectTasks.Completed > 0 THEN 'Yes' ELSE 'No' END AS comp, "
                    + "ISNULL(CAST(ProjectTasks.Usernames AS nvarchar(max)), '') AS un, "
                    + "LEFT(ISNULL(CAST(ProjectTasks.Description AS nvarchar(max)), ''), 100) AS descr, "
                    + "ProjectTasks.Name AS nm, ISNULL(ProjectTasks.Status, '') AS st, ISNULL(ProjectTasks.[Order], 0) AS ord, "
                    + "ISNULL(CAST(ProjectTasks.Predecessors AS nvarchar(max)), '') AS preds, "
                    + "ISNULL(CAST(ProjectTasks.Successors AS nvarchar(max)), '') AS succs, "
                    + "ISNULL(Categories.Name, '(none)') AS cn, ISNULL(Subsystems.Name, '(none)') AS sn "
                    + "FROM ProjectTasks "
                    + "LEFT JOIN Categories ON Categories.GUID = ProjectTasks.CategoryID "
                    + "LEFT JOIN Subsystems ON Subsystems.GUID = ProjectTasks.SubsystemID "
                    + "WHERE ProjectTasks.GUID IN (" + string.Join(",", Chunk.Select(x => "?")) + ")",
                    Chunk.Cast<object>().ToList());
                foreach (DataRow R in Now.Rows)
                {
                    string g = Convert.ToString(R["g"]);
                    int nPercent = Convert.ToInt32(R["pc"], CultureInfo.InvariantCulture);
                    string sHours = Math.Round(Convert.ToDouble(R["dh"], CultureInfo.InvariantCulture), 2)
                        .ToString("0.##", CultureInfo.InvariantCulture) + " h";
                    string sUsers = Convert.ToString(R["un"]);
                    // The texts are keyed by "id|Property", so each row below finds its own text
                    // in one lookup.
                    Text[g + "|PercentComplete"] = nPercent + "%, planned " + sHours;
                    Text[g + "|StartDate"] = Convert.ToString(R["sd"]);
                    Text[g + "|FinishDate"] = Convert.ToString(R["fd"]);
                    Text[g + "|DueDate"] = Convert.ToString(R["dd"]);
                    Text[g + "|PlannedHours"] = sHours;
                    Text[g + "|Billable"] = Convert.ToString(R["bill"]);
                    Text[g + "|Order"] = Convert.ToString(R["ord"], CultureInfo.InvariantCulture);
                    Text[g + "|Description"] = Convert.ToString(R["descr"]);
                    Text[g + "|Name"] = Convert.ToString(R["nm"]);
                    Text[g + "|Status"] = Convert.ToString(R["st"]);
                    Text[g + "|PredecessorsColumn"] = Convert.ToString(R["preds"]);
                    Text[g + "|SuccessorsColumn"] = Convert.ToString(R["succs"]);
                    // An empty Usernames list is shown as "(everyone)".
                    Text[g + "|Assignment"] = sUsers.Trim().Length == 0 ? "(everyone)" : sUsers;
                    Text[g + "|Completed"] = Convert.ToString(R["comp"]) + ", " + nPercent + "%";
                    Text[g + "|CategoryId"] = Convert.ToString(R["cn"]);
                    Text[g + "|SubprojectId"] = Convert.ToString(R["sn"]);
                }
            }
            foreach (AiProposalRow Row in Applied)
            {
                string sText;
                // A link row looks in the list named by its property plus "Column", such as
                // SuccessorsColumn, for the entry of the linked task. It shows that entry's
                // bracketed suffix, "[FS]" when there is none, or "not linked" when the entry is
                // gone.
                if (Row.LinkedTaskId.Length > 0)
                {
                    string sList = Text.TryGetValue(Row.TaskId + "|" + Row.Property + "Column", out sText) ? sText : "";
                    string sEntry = sList.Split(',').Select(x => x.Trim())
                        .FirstOrDefault(x => x.StartsWith(Row.LinkedTaskId, StringComparison.OrdinalIgnoreCase)) ?? "";
                    Row.ReadBackText = sEntry.Length == 0 ? "not linked"
                        : "linked " + (sEntry.Contains("[") ? sEntry.Substring(sEntry.IndexOf('[')) : "[FS]");
                }
                else
                    Row.ReadBackText = Text.TryGetValue(Row.TaskId + "|" + Row.Property, out sText) ? sText : "";
            }
        }

        /// <summary>
        /// Writes back all snapshot tasks and then all project rows. A row that cannot be restored
        /// is named, and the rest still runs.
        /// </summary>
        private static string RestoreSnapshot(AiToolContext ctx, AiProposal P)
        {
            List<string> Failed = new List<string>();
            if (P.SnapshotTasks != null)
            {
                foreach (DataRow S in P.SnapshotTasks.Rows)
                {
                    if (!RestoreRow(new ProjectTaskSet(ctx.gv), S))
                        Failed.Add(Convert.ToString(S["Name"]));
                }
            }
            if (P.SnapshotProjects != null)
            {
                foreach (DataRow S in P.SnapshotProjects.Rows)
                {
                    if (!RestoreRow(new ProjectSet(ctx.gv), S))
                        Failed.Add("project " + Convert.ToString(S["Name"]));
                }
            }
            return Failed.Count == 0 ? "" : NameList(Failed);
        }

        /// <summary>Write the snapshot row back through the dataset, only the columns
        /// that differ, so the history and dependent updates run as for an edit.</summary>
        private static bool RestoreRow(BaseDataSet D, DataRow S)
        {
            // Only the loaded record is compared; a record that is gone counts as not restored.
            try
            {
                string sId = Convert.ToString(S["GUID"]);
                if (D.QueryById(sId) != 1)
                    return false;
                DataTable Table = D.Tables[D.sDbTable];
                DataRow Target = Table.Rows[0];
                bool bChanged = false;
                foreach (DataColumn C in S.Table.Columns)
                {
                    string sName = C.ColumnName;
                    // GUID identifies the row and Modified is left to the save; snapshot columns
                    // the dataset does not hold are skipped.
                    if (string.Equals(sName, "GUID", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(sName, "Modified", StringComparison.OrdinalIgnoreCase)
                        || !Table.Columns.Contains(sName))
                        continue;
                    object Value = S[C];
                    // Dates pass through ConvertDateWithUserTimeZone before they are compared and
                    // written.
                    if (Value is DateTime)
                        Value = D.ConvertDateWithUserTimeZone((DateTime)Value, false);
                    if (!SameValue(Target[sName], Value))
                    {
                        // Null is written as DBNull, which the DataRow needs.
                        Target[sName] = Value ?? DBNull.Value;
                        bChanged = true;
                    }
                }
                // Saved only when a column differed, so an unchanged record gets no new history
                // entry and no new Modified stamp.
                if (bChanged)
                {
                    D.sHistoryHint = "AI undo";
                    D.Update();
                }
                return true;
            }
            catch (Exception)
            {
                // Any error makes this row count as not restored; the caller goes on with the next
                // row.
                return false;
            }
        }

        /// <summary>
        /// Compares a database value with a snapshot value. Null and DBNull are equal to each other
        /// and differ from any value; dates within 5 ms are equal; byte arrays compare by content.
        /// Anything else compares by its invariant text, so the int 3 equals the string "3".
        /// </summary>
        private static bool SameValue(object a, object b)
        {
            bool bNullA = a == null || a is DBNull;
            bool bNullB = b == null || b is DBNull;
            if (bNullA || bNullB)
                return bNullA && bNullB;
            if (a is DateTime && b is DateTime)
                return Math.Abs(((DateTime)a - (DateTime)b).TotalMilliseconds) < 5;
            if (a is byte[] && b is byte[])
                return ((byte[])a).SequenceEqual((byte[])b);
            return Convert.ToString(a, CultureInfo.InvariantCulture) == Convert.ToString(b, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs one statement on its own connection. Parameters are named p0, p1 and so on, but
        /// OleDb fills "?" by position, so their order must match the placeholders. Null becomes
        /// DBNull; the timeout is 120 seconds; the count of affected rows is returned.
        /// </summary>
        private static int ExecNonQuery(GlobalVars Gv, string sSql, List<object> P)
        {
            using (System.Data.OleDb.OleDbConnection Cn = new System.Data.OleDb.OleDbConnection(Gv.sSQLConnect))
            using (System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand(sSql, Cn))
            {
                Cmd.CommandTimeout = 120;
                for (int i = 0; i < P.Count; i++)
                    Cmd.Parameters.AddWithValue("p" + i, P[i] ?? DBNull.Value);
                Cn.Open();
                return Cmd.ExecuteNonQuery();
            }
        }

        // ---- destructive changes ---------------------------------------------

        /// <summary>
        /// A preview of a merge only counts; this checks the rewired links and that
        /// the survivor's hours and assignment can still be changed.
        /// </summary>
        internal static string MergePreflight(GlobalVars Gv, AiMergeUnit U, string sSurvivorId)
        {
            // Without a database there is nothing to check, and the preview is accepted.
            if (Gv == null)
                return "";
            try
            {
                // The rewired links are checked first; a loop stops the check.
                string sLinks = MergeLinkReason(Gv, U);
                if (sLinks.Length > 0)
                    return sLinks;
                if (sSurvivorId != null)
                {
                    ProjectTaskSet T = new ProjectTaskSet(Gv);
                    if (T.QueryById(sSurvivorId) != 1)
                        return "the survivor no longer exists.";
                    // The survivor's hours are checked only when they would change, using the
                    // grid's rules for PlannedHours.
                    if (Math.Abs(T.GetDuration() - U.Hours) > 1e-6)
                    {
                        string r = DatasetSkipReason(Gv, T, AiWriteRegistry.Find("ProjectTasks", "PlannedHours"),
                            new AiProposalRow { NewValue = U.Hours });
                        if (r.Length > 0)
                            return "the grid does not allow changing the planned hours of \"" + U.SurvivorName + "\": " + r + ".";
                    }
                    // An assignment change is checked with the grid's rules for Assignment,
                    // passing the assignee names as the new value.
                    if (U.AssignChanges)
                    {
                        string r = DatasetSkipReason(Gv, T, AiWriteRegistry.Find("ProjectTasks", "Assignment"),
                            new AiProposalRow { NewValue = U.AssigneeNames });
                        if (r.Length > 0)
                            return "the grid does not allow changing the assignment of \"" + U.SurvivorName + "\": " + r + ".";
                    }
                }
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>The project's links with the merged tasks taken out and the
        /// survivor's new links put in; refused if that would loop.</summary>
        private static string MergeLinkReason(GlobalVars Gv, AiMergeUnit U)
        {
            // A loop already in the project refuses the merge, whatever its links.
            Dictionary<string, List<string>> Existing = ReadLinks(Gv, U.ProjectId);
            if (HasLoop(Existing))
                return "the project's links already form a loop; fix them in the grid.";
            Dictionary<string, List<string>> G = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, List<string>> kv in Existing)
            {
                // The merged tasks are removed both as keys and from every successor list.
                if (U.SourceIds.Contains(kv.Key, StringComparer.OrdinalIgnoreCase))
                    continue;
                G[kv.Key] = kv.Value.Where(n => !U.SourceIds.Contains(n, StringComparer.OrdinalIgnoreCase)).ToList();
            }
            // A survivor that is still to be created is keyed as NewKey.
            string sSurvivor = U.NewSurvivor && string.IsNullOrEmpty(U.SurvivorId) ? NewKey : U.SurvivorId;
            if (!G.ContainsKey(sSurvivor))
                G[sSurvivor] = new List<string>();
            foreach (AiMergeLink L in U.Links)
            {
                // Links naming NewKey are mapped to the survivor's key. Example: sources X and Y
                // with links X→Z and W→Y listed as S→Z and W→S put both around the survivor S
                // before the loop check.
                string sPred = L.PredId == NewKey ? sSurvivor : L.PredId;
                string sSucc = L.SuccId == NewKey ? sSurvivor : L.SuccId;
                if (!G.ContainsKey(sPred))
                    G[sPred] = new List<string>();
                G[sPred].Add(sSucc);
            }
            return HasLoop(G) ? "the rewired links would create a circular link." : "";
        }

        /// <summary>Every task a destructive proposal reads or changes.</summary>
        private static List<string> UnitIds(AiProposal P)
        {
            // Ids from merge and create units come from the stamps the preview kept for them;
            // delete rows add their task ids. Project and subproject rows have an entity name and
            // are left out.
            List<string> Ids = new List<string>();
            foreach (AiMergeUnit U in P.Units)
                Ids.AddRange(U.Modified.Keys);
            foreach (AiCreateUnit U in P.CreateUnits)
                Ids.AddRange(U.Modified.Keys);
            foreach (AiProposalRow Row in P.Rows.Where(r => r.WillChange && r.Property == "Delete" && r.Entity.Length == 0))
                Ids.Add(Row.TaskId);
            return Ids.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Deletes, merges, splits, copies or creates records. Everything is checked
        /// again first; the tasks, projects and the rows that will be deleted are
        /// kept, and when a step fails all of it is put back.
        /// </summary>
        private static bool ApplyDestructive(AiToolContext ctx, AiProposal P, string sUserName, out string sError)
        {
            // Every check below runs before any write; each one refuses the whole proposal rather
            // than skipping a row.
            sError = "";
            Stopwatch SW = Stopwatch.StartNew();
            GlobalVars Gv = ctx.gv;
            ctx.Refresh(true);
            // Deletes and merges delete tasks, so they need the delete right; any create needs the
            // create right.
            bool bDeletes = P.DestructiveKind == "delete" || P.DestructiveKind == "merge";
            if (!ctx.HasRight(UserSet.UR_AI_ACCESS) || !ctx.HasRight(UserSet.UR_PT_EDIT)
                || !ctx.HasRight(UserSet.UR_VIEW_PT) || (bDeletes && !ctx.HasRight(UserSet.UR_PT_DEL))
                || (P.CreateCount > 0 && !ctx.HasRight(UserSet.UR_PT_NEW)))
                return Refuse(ctx, P, "Your user rights no longer allow this change.", out sError);
            // A new project or subproject needs the project-level right that CanDeleteProjectsNow
            // checks.
            if (P.CreateUnits.Any(u => u.NewProject || u.NewSubprojectName.Length > 0) && !AiToolSet.CanDeleteProjectsNow(ctx))
                return Refuse(ctx, P, "Your user rights no longer allow creating a project.", out sError);
            // For a new project with people, the resource exclusion, each person's visibility, the
            // top-level group and the user's own access are checked again.
            foreach (AiCreateUnit U in P.CreateUnits.Where(u => u.ProjectAssigneeIds.Count > 0))
            {
                if (AiModelSet.HasExclusionFlag(ExclusionFlagsNow(ctx), AiModelSet.EF_RESOURCES))
                    return Refuse(ctx, P, "Resource assignment is turned off for this AI model, so nothing was created.", out sError);
                HashSet<string> VisibleAssignees = AiToolSet.VisibleEntityIds(ctx, "Users",
                    U.ProjectAssigneeIds.Distinct(StringComparer.OrdinalIgnoreCase).ToList());
                if (U.ProjectAssigneeIds.Any(a => !VisibleAssignees.Contains(a) || AiToolSet.IsTopLevelGroupId(ctx, a)))
                    return Refuse(ctx, P, "A person or group the new project is assigned to no longer exists, is no longer visible to you or is the top-level group, so nothing was created. Ask for the change again.", out sError);
                if (AiToolSet.LocksOutSelf(ctx, U.ProjectAssigneeIds))
                    return Refuse(ctx, P, "Neither you nor a group you belong to is among the people the new project is assigned to now, so nothing was created.", out sError);
            }
            if (WritesExcludedNow(ctx))
                return Refuse(ctx, P, "Database changes are turned off for this AI model.", out sError);
            string sFlags = ExclusionFlagsNow(ctx);
            // Deletes and creates each have their own exclusion flag on the model, read once
            // above.
            if (bDeletes && AiModelSet.HasExclusionFlag(sFlags, AiModelSet.EF_DATABASE_DELETES))
                return Refuse(ctx, P, "Deleting records is turned off for this AI model.", out sError);
            if (P.CreateCount > 0 && AiModelSet.HasExclusionFlag(sFlags, AiModelSet.EF_DATABASE_CREATES))
                return Refuse(ctx, P, "Creating records is turned off for this AI model.", out sError);

            List<AiProposalRow> Changes = P.Rows.Where(r => r.WillChange).ToList();
            // Any row with an entity deletes a project or subproject and needs the project-level
            // right.
            if (Changes.Any(r => r.Entity.Length > 0) && !AiToolSet.CanDeleteProjectsNow(ctx))
                return Refuse(ctx, P, "Your user rights no longer allow deleting projects or subprojects.", out sError);

            List<string> Ids = UnitIds(P);
            Dictionary<string, DateTime> Modified = ReadModified(ctx, "ProjectTasks", Ids);
            List<string> Changed = new List<string>();
            // Task delete rows must carry the stamps the preview saw.
            foreach (AiProposalRow Row in Changes.Where(r => r.Property == "Delete" && r.Entity.Length == 0))
            {
                DateTime Stamp;
                if (!Modified.TryGetValue(Row.TaskId, out Stamp) || Stamp != Row.Modified)
                    Changed.Add(Row.TaskName);
            }
            // Every task a merge unit reads must be unchanged; names come from the unit for the
            // message.
            foreach (AiMergeUnit U in P.Units)
            {
                foreach (KeyValuePair<string, DateTime> M in U.Modified)
                {
                    DateTime Stamp;
                    if (!Modified.TryGetValue(M.Key, out Stamp) || Stamp != M.Value)
                        Changed.Add(U.Names[M.Key]);
                }
            }
            // The message names the task by the unit's kind, since a create or copy unit has no
            // single name to show.
            foreach (AiCreateUnit U in P.CreateUnits)
            {
                foreach (KeyValuePair<string, DateTime> M in U.Modified)
                {
                    DateTime Stamp;
                    if (!Modified.TryGetValue(M.Key, out Stamp) || Stamp != M.Value)
                        Changed.Add(U.Kind == "split" ? U.SourceName
                            : U.Kind == "create" ? "a task the new tasks are linked to" : "a task to copy");
                }
            }
            // A copied project or subproject must carry the same stamp, and ContainerUnchanged
            // must find the same subproject count and tasks.
            foreach (AiCreateUnit U in P.CreateUnits.Where(u => u.Container.Length > 0))
            {
                DateTime Stamp;
                if (!ReadModified(ctx, U.Container == "Projects" ? "Projects" : "Subsystems", new List<string> { U.SourceId })
                        .TryGetValue(U.SourceId, out Stamp) || Stamp != U.SourceModified || !ContainerUnchanged(ctx, U))
                    Changed.Add(U.SourceName);
            }
            // Each group of dependent records must still match: the same number of rows referring
            // to the task and each row's stamp as recorded. An added, removed or edited record
            // counts as changed.
            foreach (AiDependentGroup G in P.Dependents)
            {
                DataTable Now = AiToolSet.ExecSql(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, Modified AS m FROM ["
                    + G.Table + "] WHERE [" + G.Column + "] = ?", new List<object> { G.FromId });
                bool bSame = Now.Rows.Count == G.RowIds.Count;
                foreach (DataRow R in Now.Rows)
                {
                    DateTime m = R["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(R["m"]);
                    DateTime Expected;
                    if (!G.Modified.TryGetValue(Convert.ToString(R["g"]), out Expected) || Expected != m)
                        bSame = false;
                }
                if (!bSame)
                    Changed.Add("the " + G.Table + " records of a task");
            }
            if (Changed.Count > 0)
                return Refuse(ctx, P, "These changed after the preview, so nothing was applied: "
                    + NameList(Changed.Distinct().ToList()) + ". Ask for the change again.", out sError);

            // Dependents are loaded again only for deletes and merges, for every task that will be
            // deleted.
            AiToolSet.DependentFacts Facts = bDeletes
                ? AiToolSet.LoadDependents(ctx, Changes.Where(r => r.Property == "Delete" && r.Entity.Length == 0)
                    .Select(r => r.TaskId).Concat(P.Units.SelectMany(u => u.SourceIds))
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToList())
                : new AiToolSet.DependentFacts();
            // Any blocking reference refuses the whole proposal.
            if (Facts.Blocking.Count > 0)
                return Refuse(ctx, P, "A record that cannot move now refers to one of the tasks, so nothing was applied.", out sError);
            // A plain delete detaches its dependents, so every group must be detachable.
            if (P.DestructiveKind == "delete" && Facts.Groups.Any(g => !AiToolSet.IsDetachable(g.Table)))
                return Refuse(ctx, P, "Records that cannot be detached now refer to one of the tasks to delete, so nothing was applied. Ask for the change again.", out sError);

            // Unlike task edits, a single hidden task refuses the whole destructive proposal.
            HashSet<string> Visible = AiToolSet.VisibleProjectTaskIds(ctx, Ids);
            if (Ids.Any(i => !Visible.Contains(i)))
                return Refuse(ctx, P, "A task is no longer visible to you, so nothing was applied.", out sError);
            // Every project that a unit or a new task goes into must still be visible; empty ids
            // are dropped.
            List<string> Targets = P.CreateUnits
                .SelectMany(u => new[] { u.ProjectId }.Concat(u.Tasks.Select(t => t.ProjectId)))
                .Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            HashSet<string> VisibleTargets = AiToolSet.VisibleEntityIds(ctx, "Projects", Targets);
            if (Targets.Any(t => !VisibleTargets.Contains(t)))
                return Refuse(ctx, P, "A project is no longer visible to you, so nothing was applied.", out sError);
            foreach (string sEntity in new[] { "Projects", "Subprojects" })
            {
                List<string> EntityIds = Changes.Where(r => r.Entity == sEntity).Select(r => r.TaskId).ToList();
                HashSet<string> VisibleEnt = AiToolSet.VisibleEntityIds(ctx, sEntity, EntityIds);
                if (EntityIds.Any(i => !VisibleEnt.Contains(i)))
                    return Refuse(ctx, P, "A " + (sEntity == "Projects" ? "project" : "subproject")
                        + " is no longer visible to you, so nothing was applied.", out sError);
            }
            // One project that forbids AI updates refuses the whole proposal.
            foreach (string sPid in Changes.Select(r => r.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                ProjectSet PS = new ProjectSet(Gv);
                if (PS.QueryById(sPid) == 1 && PS.GetNeverAllowAiUpdates())
                    return Refuse(ctx, P, "The project does not allow AI updates, so nothing was applied.", out sError);
            }
            // Links are checked again against the links the projects hold now.
            foreach (AiMergeUnit U in P.Units)
            {
                string sWhy = MergeLinkReason(Gv, U);
                if (sWhy.Length > 0)
                    return Refuse(ctx, P, "Nothing was applied: " + sWhy, out sError);
            }
            foreach (AiCreateUnit U in P.CreateUnits)
            {
                string sWhy = CreateLinkReason(Gv, U);
                if (sWhy.Length > 0)
                    return Refuse(ctx, P, "Nothing was applied: " + sWhy, out sError);
            }

            List<string> Projects = Changes.Select(r => r.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            string sSnapError;
            if (!TakeSnapshot(ctx, P, Projects, out sSnapError))
                return Refuse(ctx, P, sSnapError, out sError);
            // Also keeps the rows the change will delete or rewrite outside the task and project
            // tables.
            TakeSnapshotOther(ctx, P);

            int Done = 0;
            string sAt = "";
            // No link graph is cached during destructive writes, so every link check reads the
            // project afresh.
            LinkCache = null;
            try
            {
                if (P.DestructiveKind == "delete")
                {
                    foreach (AiProposalRow Row in Changes)
                    {
                        sAt = Row.TaskName;
                        // The entity decides which delete runs; an empty entity is a task.
                        if (Row.Entity == "Subprojects")
                            DeleteSubprojectForAi(Gv, P, Row.TaskId);
                        else if (Row.Entity == "Projects")
                            DeleteProjectForAi(Gv, P, Row.TaskId);
                        else
                            DeleteTaskForAi(Gv, P, Row.TaskId);
                        Row.Applied = true;
                        Done++;
                        if (TestFailAfterRows.HasValue && Done >= TestFailAfterRows.Value)
                            throw new InvalidOperationException("test failure after " + Done + " rows");
                    }
                }
                else if (P.CreatesOnly)
                {
                    // Each unit saves its tasks and records their ids on the proposal before the
                    // next unit starts, so a rollback can remove what was made.
                    foreach (AiCreateUnit U in P.CreateUnits)
                    {
                        sAt = U.Kind == "split" ? U.SourceName
                            : U.Kind == "create" ? (U.NewProject ? U.NewProjectName : U.ProjectName)
                            : U.Container.Length > 0 ? U.SourceName : "a copy";
                        ApplyCreateUnit(Gv, P, U);
                        Done++;
                        if (TestFailAfterRows.HasValue && Done >= TestFailAfterRows.Value)
                            throw new InvalidOperationException("test failure after " + Done + " units");
                    }
                    // Create rows are marked only after every unit succeeded.
                    foreach (AiProposalRow Row in Changes)
                        Row.Applied = true;
                }
                else
                {
                    foreach (AiMergeUnit U in P.Units)
                    {
                        sAt = U.SurvivorName;
                        ApplyMergeUnit(Gv, P, U);
                        Done++;
                        if (TestFailAfterRows.HasValue && Done >= TestFailAfterRows.Value)
                            throw new InvalidOperationException("test failure after " + Done + " units");
                    }
                    foreach (AiProposalRow Row in Changes)
                        Row.Applied = true;
                }
            }
            catch (Exception)
            {
                // Puts back dependents, deleted rows and snapshot rows, and removes everything
                // created.
                string sRestoreFail = RestoreAfterDestructive(ctx, P);
                foreach (AiProposalRow Row in Changes) { Row.Applied = false; Row.ApplySkipReason = ""; }
                // The id lists are cleared only after the restore, which needs them to know what
                // to remove and re-insert.
                P.CreatedIds.Clear();
                P.DeletedIds.Clear();
                P.CreatedProjectIds.Clear();
                P.CreatedSubprojectIds.Clear();
                P.State = AiProposalState.Expired;
                P.ResultText = "Nothing was changed. The change failed on \"" + sAt
                    + "\" and was rolled back. Ask for it again." + (sRestoreFail.Length > 0
                        ? " Some rows could not be restored: " + sRestoreFail : "");
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Expired", Number = P.Number,
                    ElapsedMs = (int)SW.ElapsedMilliseconds, Detail = "apply failed and was rolled back" });
                sError = P.ResultText;
                return false;
            }

            // Stamps after apply are recorded for snapshot tasks and projects, then for each
            // created task, created subproject, created project and rewritten subproject, so
            // UndoDestructive can spot a later edit of any of them.
            ReadBackDestructive(ctx, P, Changes);
            RecordModifiedAfterApply(ctx, P, Projects);
            foreach (string sNew in P.CreatedIds)
            {
                foreach (KeyValuePair<string, DateTime> M in ReadModified(ctx, "ProjectTasks", new List<string> { sNew }))
                    P.ModifiedAfterApply["T:" + M.Key] = M.Value;
            }
            foreach (KeyValuePair<string, DateTime> M in ReadModified(ctx, "Subsystems", P.CreatedSubprojectIds))
                P.ModifiedAfterApply["S:" + M.Key] = M.Value;
            foreach (KeyValuePair<string, DateTime> M in ReadModified(ctx, "Projects", P.CreatedProjectIds))
                P.ModifiedAfterApply["P:" + M.Key] = M.Value;
            DataTable Subs;
            if (P.SnapshotOther.TryGetValue("Subsystems*", out Subs))
            {
                foreach (KeyValuePair<string, DateTime> M in ReadModified(ctx, "Subsystems",
                    Subs.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["GUID"])).ToList()))
                    P.ModifiedAfterApply["S:" + M.Key] = M.Value;
            }
            P.State = AiProposalState.Applied;
            P.AppliedUtc = DateTime.UtcNow;
            P.ClosedBy = sUserName ?? "";
            // Records moved or detached by the change are counted; a delete reports them as kept
            // but unlinked, a merge as moved.
            int nLinked = P.Dependents.Sum(g => g.RowIds.Count);
            if (!P.CreatesOnly)
            {
                P.ResultText = P.DeletedWhat() + " deleted"
                    + (P.CreatedIds.Count > 0 ? ", " + P.CreatedIds.Count + " created" : "")
                    + (nLinked > 0 ? ", " + nLinked + " linked record" + (nLinked == 1 ? "" : "s")
                        + (P.DestructiveKind == "delete" ? " kept, unlinked" : " moved") : "")
                    + (P.Skipped > 0 ? "; " + P.Skipped + " skipped" : "") + ".";
            }
            else
            {
                // A split also reports how many tasks were shortened, one per unit.
                P.ResultText = P.CreatedWhat() + " created"
                    + (P.DestructiveKind == "split" ? ", " + P.CreateUnits.Count + " task"
                        + (P.CreateUnits.Count == 1 ? "" : "s") + " shortened" : "")
                    + (P.Skipped > 0 ? "; " + P.Skipped + " skipped" : "") + ".";
            }
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Applied", Number = P.Number,
                Operations = P.OperationCount, Matched = P.Matched, Changed = P.DeletedIds.Count, Skipped = P.Skipped,
                ElapsedMs = (int)SW.ElapsedMilliseconds, UserName = sUserName ?? "" });
            ctx.AddProposalNote("The user applied the proposal: " + P.DeletedIds.Count + " tasks deleted, "
                + P.CreatedIds.Count + " created."
                + (P.NewResources.Count > 0 ? " " + P.NewResources.Count + " resource"
                    + (P.NewResources.Count == 1 ? " was" : "s were") + " not in the system and not added." : ""));
            return true;
        }

        /// <summary>
        /// Deletes one task as a grid delete would. Records the dataset does not detach are
        /// detached first, and all links are removed so no other task keeps the deleted task in its
        /// lists. A fresh dataset is loaded for the delete itself.
        /// </summary>
        private static void DeleteTaskForAi(GlobalVars Gv, AiProposal P, string sTaskId)
        {
            ProjectTaskSet T = new ProjectTaskSet(Gv);
            if (T.QueryById(sTaskId) != 1)
                throw new InvalidOperationException("task no longer exists");
            DetachOwned(Gv, P, sTaskId);
            T.sHistoryHint = "AI";
            T.UnlinkAllPredecessors();
            T.UnlinkAllSuccessors();
            ProjectTaskSet D = new ProjectTaskSet(Gv);
            if (D.QueryById(sTaskId) != 1)
                throw new InvalidOperationException("task no longer exists");
            D.sHistoryHint = "AI";
            D.DeleteRecordAndDependents();
            // The id is recorded before the detach is verified, so if the check throws, the
            // rollback re-inserts the task from the snapshot.
            P.DeletedIds.Add(sTaskId);
            VerifyDetached(Gv, P, sTaskId);
        }

        /// <summary>Clear the reference of the records the dataset does not detach itself.</summary>
        private static void DetachOwned(GlobalVars Gv, AiProposal P, string sOwnerId)
        {
            // Only groups that must be detached, that the dataset does not detach itself, and that
            // belong to this owner.
            foreach (AiDependentGroup G in P.Dependents.Where(g => g.Detach && !g.ByDataset
                && string.Equals(g.OwnerId, sOwnerId, StringComparison.OrdinalIgnoreCase)))
            {
                for (int nFrom = 0; nFrom < G.RowIds.Count; nFrom += 500)
                {
                    List<string> Chunk = G.RowIds.Skip(nFrom).Take(500).ToList();
                    List<object> Pa = new List<object> { G.FromId };
                    Pa.AddRange(Chunk.Cast<object>());
                    // Only rows that still refer to the owner are set to NULL. The parameters are
                    // the owner id followed by the chunk ids, in placeholder order, 500 ids per
                    // statement.
                    ExecNonQuery(Gv, "UPDATE [" + G.Table + "] SET [" + G.Column + "] = NULL WHERE [" + G.Column
                        + "] = ? AND GUID IN (" + string.Join(",", Chunk.Select(x => "?")) + ")", Pa);
                }
            }
        }

        /// <summary>Check that the records the dataset detaches no longer refer to the deleted owner.</summary>
        private static void VerifyDetached(GlobalVars Gv, AiProposal P, string sOwnerId)
        {
            // Checks the groups the dataset is expected to detach on its own.
            foreach (AiDependentGroup G in P.Dependents.Where(g => g.Detach && g.ByDataset
                && string.Equals(g.OwnerId, sOwnerId, StringComparison.OrdinalIgnoreCase)))
            {
                for (int nFrom = 0; nFrom < G.RowIds.Count; nFrom += 500)
                {
                    List<string> Chunk = G.RowIds.Skip(nFrom).Take(500).ToList();
                    List<object> Pa = new List<object> { G.FromId };
                    Pa.AddRange(Chunk.Cast<object>());
                    using (System.Data.OleDb.OleDbConnection Cn = new System.Data.OleDb.OleDbConnection(Gv.sSQLConnect))
                    using (System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand(
                        "SELECT COUNT(*) FROM [" + G.Table + "] WHERE [" + G.Column + "] = ? AND GUID IN ("
                        + string.Join(",", Chunk.Select(x => "?")) + ")", Cn))
                    {
                        for (int i = 0; i < Pa.Count; i++)
                            Cmd.Parameters.AddWithValue("p" + i, Pa[i]);
                        Cn.Open();
                        // Any row that still refers to the deleted owner throws, which rolls back
                        // the whole proposal.
                        if (Convert.ToInt32(Cmd.ExecuteScalar(), CultureInfo.InvariantCulture) > 0)
                            throw new InvalidOperationException("the delete did not detach the " + G.Table + " rows");
                    }
                }
            }
        }

        /// <summary>
        /// Detaches owned records, deletes the subproject with its dependents, then checks that the
        /// row is gone and the detach happened. The global subproject list is then reloaded; a
        /// failed reload is ignored.
        /// </summary>
        private static void DeleteSubprojectForAi(GlobalVars Gv, AiProposal P, string sId)
        {
            DetachOwned(Gv, P, sId);
            SubprojectSet S = new SubprojectSet(Gv);
            if (S.QueryById(sId) != 1)
                throw new InvalidOperationException("subproject no longer exists");
            S.sHistoryHint = "AI";
            S.DeleteRecordAndDependents();
            if (RowExists(Gv, "Subsystems", sId))
                throw new InvalidOperationException("the subproject was not deleted");
            VerifyDetached(Gv, P, sId);
            try { new BaseDataSet(Gv).GetGlobalSubprojectSet(true); }
            catch (Exception) { }
        }

        /// <summary>
        /// Tasks the project delete takes along are recorded as deleted first, so a rollback can
        /// re-insert them from the task snapshot.
        /// </summary>
        private static void DeleteProjectForAi(GlobalVars Gv, AiProposal P, string sId)
        {
            foreach (AiDependentGroup G in P.Dependents.Where(g => g.Delete && g.Table == "ProjectTasks"
                && string.Equals(g.OwnerId, sId, StringComparison.OrdinalIgnoreCase)))
            {
                foreach (string sTask in G.RowIds)
                {
                    if (!P.DeletedIds.Contains(sTask, StringComparer.OrdinalIgnoreCase))
                        P.DeletedIds.Add(sTask);
                }
            }
            DetachOwned(Gv, P, sId);
            ProjectSet Pr = new ProjectSet(Gv);
            if (Pr.QueryById(sId) != 1)
                throw new InvalidOperationException("project no longer exists");
            Pr.sHistoryHint = "AI";
            Pr.DeleteRecordAndDependents();
            // After the delete, every row the preview expected to be deleted must be gone; one
            // left over throws and rolls back.
            foreach (AiDependentGroup G in P.Dependents.Where(g => g.Delete
                && string.Equals(g.OwnerId, sId, StringComparison.OrdinalIgnoreCase)))
            {
                foreach (string sRow in G.RowIds)
                {
                    if (RowExists(Gv, G.Table, sRow))
                        throw new InvalidOperationException("a " + G.Table + " row was not deleted");
                }
            }
            // The global project and subproject lists are reloaded; a failed reload does not undo
            // the delete.
            try
            {
                new BaseDataSet(Gv).GetGlobalProjectSet(true);
                new BaseDataSet(Gv).GetGlobalSubprojectSet(true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Whether a row with this GUID exists in the bracketed table.
        /// </summary>
        private static bool RowExists(GlobalVars Gv, string sTable, string sId)
        {
            using (System.Data.OleDb.OleDbConnection Cn = new System.Data.OleDb.OleDbConnection(Gv.sSQLConnect))
            using (System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand(
                "SELECT COUNT(*) FROM [" + sTable + "] WHERE GUID = ?", Cn))
            {
                Cmd.Parameters.AddWithValue("p0", sId);
                Cn.Open();
                return Convert.ToInt32(Cmd.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
            }
        }

        /// <summary>Keep the other rows a destructive change deletes or rewrites, so
        /// they can be put back.</summary>
        private static void TakeSnapshotOther(AiToolContext ctx, AiProposal P)
        {
            // Cleared first, so only what this apply keeps is found by the restore.
            P.SnapshotOther.Clear();
            foreach (IGrouping<string, AiDependentGroup> Grp in P.Dependents
                .Where(g => g.Delete && g.Table != "ProjectTasks").GroupBy(g => g.Table))
            {
                // Rows to be deleted from each table other than ProjectTasks, read in chunks of
                // 500; later chunks are added to the first chunk's table with ImportRow.
                List<string> Ids = Grp.SelectMany(g => g.RowIds).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                DataTable All = null;
                for (int nFrom = 0; nFrom < Ids.Count; nFrom += 500)
                {
                    List<string> Chunk = Ids.Skip(nFrom).Take(500).ToList();
                    DataTable Part = AiToolSet.ExecSql(ctx, "SELECT * FROM [" + Grp.Key + "] WHERE GUID IN ("
                        + string.Join(",", Chunk.Select(x => "?")) + ")", Chunk.Cast<object>().ToList());
                    if (All == null)
                        All = Part;
                    else
                        foreach (DataRow R in Part.Rows)
                            All.ImportRow(R);
                }
                if (All != null)
                    P.SnapshotOther[Grp.Key] = All;
            }
            // "Subsystems*" holds subproject rows that are rewritten rather than deleted: those of
            // deleted projects here, or below all subprojects of the projects that receive a
            // subproject copy. When both apply, the second query's rows are what is kept.
            if (P.Dependents.Any(g => g.Delete && g.Table == "Subsystems") && P.DeletedProjects.Count > 0)
            {
                P.SnapshotOther["Subsystems*"] = AiToolSet.ExecSql(ctx, "SELECT * FROM Subsystems WHERE ProjectUID IN ("
                    + string.Join(",", P.DeletedProjects.Select(x => "?")) + ")", P.DeletedProjects.Cast<object>().ToList());
            }
            List<string> SubContainerProjects = P.CreateUnits.Where(u => u.Container == "Subprojects")
                .Select(u => u.ProjectId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (SubContainerProjects.Count > 0)
            {
                P.SnapshotOther["Subsystems*"] = AiToolSet.ExecSql(ctx, "SELECT * FROM Subsystems WHERE ProjectUID IN ("
                    + string.Join(",", SubContainerProjects.Select(x => "?")) + ")", SubContainerProjects.Cast<object>().ToList());
            }
        }

        /// <summary>Write the columns of a row that differ from the snapshot back directly.</summary>
        private static void RestoreRowRaw(GlobalVars Gv, string sTable, DataRow S)
        {
            // Writes back directly, without a dataset, so no history or dependent updates run. A
            // row that is gone is left alone.
            string sId = Convert.ToString(S["GUID"]);
            DataTable Now = new DataTable();
            using (System.Data.OleDb.OleDbConnection Cn = new System.Data.OleDb.OleDbConnection(Gv.sSQLConnect))
            using (System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand(
                "SELECT * FROM [" + sTable + "] WHERE GUID = ?", Cn))
            {
                Cmd.Parameters.AddWithValue("p0", sId);
                Cn.Open();
                using (System.Data.OleDb.OleDbDataAdapter Adapter = new System.Data.OleDb.OleDbDataAdapter(Cmd))
                    Adapter.Fill(Now);
            }
            if (Now.Rows.Count == 0)
                return;
            // GUID is skipped, but Modified is written back too, unlike RestoreRow.
            List<DataColumn> Differ = S.Table.Columns.Cast<DataColumn>().Where(c =>
                !string.Equals(c.ColumnName, "GUID", StringComparison.OrdinalIgnoreCase)
                && Now.Columns.Contains(c.ColumnName)
                && !SameValue(Now.Rows[0][c.ColumnName], S[c])).ToList();
            if (Differ.Count == 0)
                return;
            List<object> Pa = Differ.Select(c => S[c]).ToList();
            Pa.Add(sId);
            // One UPDATE per row with a "?" for each differing column, then the GUID, filled in
            // that order.
            ExecNonQuery(Gv, "UPDATE [" + sTable + "] SET " + string.Join(", ", Differ.Select(c => "[" + c.ColumnName + "] = ?"))
                + " WHERE GUID = ?", Pa);
        }

        /// <summary>
        /// Inserts the snapshot row with every column, GUID included, so the row comes back with
        /// its old id.
        /// </summary>
        private static void InsertRow(GlobalVars Gv, string sTable, DataRow S)
        {
            List<DataColumn> Cols = S.Table.Columns.Cast<DataColumn>().ToList();
            ExecNonQuery(Gv, "INSERT INTO [" + sTable + "] (" + string.Join(",", Cols.Select(c => "[" + c.ColumnName + "]"))
                + ") VALUES (" + string.Join(",", Cols.Select(c => "?")) + ")", Cols.Select(c => S[c]).ToList());
        }

        /// <summary>
        /// DateTime.MinValue stands for no date, which callers test with Year &gt; 1900.
        /// </summary>
        private static DateTime TaskDate(ProjectTaskSet T, string sColumn)
        {
            string sValue = T.GetValue(sColumn);
            return Globals.IsValidDate(sValue) ? Globals.StringToDateTime(sValue) : DateTime.MinValue;
        }

        /// <summary>
        /// Merge tasks into one survivor: the survivor covers the earliest start and
        /// latest finish and due dates, takes the planned hours and assignment, gets
        /// the records and links of the merged tasks, and the merged tasks are deleted.
        /// </summary>
        private static void ApplyMergeUnit(GlobalVars Gv, AiProposal P, AiMergeUnit U)
        {
            // Start is the earliest start of all merged tasks; finish and due are the latest.
            // Example: starts on days 3 and 5 and finishes on days 8 and 10 give start day 3 and
            // finish day 10. Dates with a year up to 1900 are ignored as empty.
            DateTime Start = DateTime.MinValue;
            DateTime Finish = DateTime.MinValue;
            DateTime Due = DateTime.MinValue;
            Action<ProjectTaskSet> Widen = t =>
            {
                DateTime s = TaskDate(t, "StartDate");
                DateTime f = TaskDate(t, "FinishDate");
                DateTime d = TaskDate(t, "DueDate");
                if (s.Year > 1900 && (Start.Year <= 1900 || s < Start))
                    Start = s;
                if (f.Year > 1900 && f > Finish)
                    Finish = f;
                if (d.Year > 1900 && d > Due)
                    Due = d;
            };
            foreach (string sId in U.SourceIds)
            {
                ProjectTaskSet Src = new ProjectTaskSet(Gv);
                if (Src.QueryById(sId) != 1)
                    throw new InvalidOperationException("a source task no longer exists");
                Widen(Src);
            }
            string sSurvivor = U.SurvivorId;
            // A new survivor is made with the fields the unit carries. Its id is recorded in
            // CreatedIds right away, so a later failure removes it.
            if (U.NewSurvivor && string.IsNullOrEmpty(sSurvivor))
            {
                ProjectTaskSet N = new ProjectTaskSet(Gv);
                N.CreateRecord();
                N.SetName(U.NewName);
                N.SetValue("ProjectID", U.ProjectId);
                N.SetValue("SubsystemID", U.SubprojectId);
                N.SetValue("CategoryID", U.CategoryId);
                if (U.ClientId.Length > 0)
                    N.SetValue("ClientID", U.ClientId);
                if (U.ClientRate.Length > 0)
                    N.SetValue("ClientRate", U.ClientRate);
                if (U.SalaryRate.Length > 0)
                    N.SetValue("SalaryRate", U.SalaryRate);
                if (U.Description.Length > 0)
                    N.SetValue("Description", U.Description);
                N.SetPropertyObjectValue("Billable_Property", U.Billable ? "1" : "0");
                N.sHistoryHint = "AI";
                N.Update();
                sSurvivor = N.GetGUID();
                P.CreatedIds.Add(sSurvivor);
                // The unit and its links now name the real id, which the rollback, the read-back
                // and the link calls below use.
                U.SurvivorId = sSurvivor;
                foreach (AiMergeLink L in U.Links)
                {
                    if (L.PredId == NewKey)
                        L.PredId = sSurvivor;
                    if (L.SuccId == NewKey)
                        L.SuccId = sSurvivor;
                }
            }
            ProjectTaskSet T = new ProjectTaskSet(Gv);
            if (T.QueryById(sSurvivor) != 1)
                throw new InvalidOperationException("the survivor does not exist");
            // An existing survivor's own dates count in the range; a new one has none.
            if (!U.NewSurvivor)
                Widen(T);
            // Each property is saved on its own, as a grid edit of that one cell would be.
            Action<string, object> Set = (sEngineColumn, oValue) =>
            {
                T.sHistoryHint = "AI";
                T.SetPropertyObjectValue(sEngineColumn, oValue);
                T.sHistoryHint = "AI";
                T.Update();
            };
            // Hours are set only when given and different from the survivor's.
            if (U.Hours > 0 && Math.Abs(T.GetDuration() - U.Hours) > 1e-6)
                Set("Duration_Property", U.Hours);
            // A date is set only when it is not calculated and not already at the value.
            if (Start.Year > 1900 && !T.GetPropertyReadOnly("StartDate_Property") && TaskDate(T, "StartDate") != Start)
                Set("StartDate_Property", Start);
            if (Finish.Year > 1900 && !T.GetPropertyReadOnly("FinishDate_Property") && TaskDate(T, "FinishDate") != Finish)
                Set("FinishDate_Property", Finish);
            if (Due.Year > 1900 && !T.GetPropertyReadOnly("DueDate_Property") && TaskDate(T, "DueDate") != Due)
                Set("DueDate_Property", Due);
            if (U.AssignChanges)
                Set("Assign_Property", U.AssigneeNames);

            // Records of the merged tasks move to the survivor; ToId is kept for the rollback and
            // undo. Only rows still referring to the merged task are moved, 500 ids per statement.
            foreach (AiDependentGroup G in P.Dependents.Where(g => U.SourceIds.Contains(g.FromId, StringComparer.OrdinalIgnoreCase)))
            {
                G.ToId = sSurvivor;
                for (int nFrom = 0; nFrom < G.RowIds.Count; nFrom += 500)
                {
                    List<string> Chunk = G.RowIds.Skip(nFrom).Take(500).ToList();
                    List<object> Pa = new List<object> { sSurvivor, G.FromId };
                    Pa.AddRange(Chunk.Cast<object>());
                    ExecNonQuery(Gv, "UPDATE [" + G.Table + "] SET [" + G.Column + "] = ? WHERE [" + G.Column
                        + "] = ? AND GUID IN (" + string.Join(",", Chunk.Select(x => "?")) + ")", Pa);
                }
            }
            // Links are removed from the merged tasks before the rewired links are added, so no
            // link to a task about to be deleted is left behind.
            foreach (string sId in U.SourceIds)
            {
                ProjectTaskSet Src = new ProjectTaskSet(Gv);
                if (Src.QueryById(sId) != 1)
                    throw new InvalidOperationException("a source task no longer exists");
                Src.sHistoryHint = "AI";
                Src.UnlinkAllPredecessors();
                Src.UnlinkAllSuccessors();
            }
            foreach (AiMergeLink L in U.Links)
                LinkPair(Gv, L.PredId, L.SuccId, L.Type, L.Lag);
            // The merged tasks are deleted last, after their records and links have moved.
            foreach (string sId in U.SourceIds)
            {
                ProjectTaskSet Src = new ProjectTaskSet(Gv);
                if (Src.QueryById(sId) != 1)
                    throw new InvalidOperationException("a source task no longer exists");
                Src.sHistoryHint = "AI";
                Src.DeleteRecordAndDependents();
                P.DeletedIds.Add(sId);
            }
            // The survivor's actual work is worked out again from the time logs it now has.
            new ProjectTaskSet(Gv).CheckUpdateActualWorkFromTimeLogs(sSurvivor);
        }

        private static void ReadBackDestructive(AiToolContext ctx, AiProposal P, List<AiProposalRow> Changes)
        {
            // Delete and merge rows read back as "deleted".
            foreach (AiProposalRow Row in Changes.Where(r => r.Property == "Delete" || r.Property == "Merge"))
                Row.ReadBackText = "deleted";
            foreach (AiMergeUnit U in P.Units)
            {
                int nIndex = P.Units.IndexOf(U);
                // The result row of a merge unit has the unit's index as its OperationIndex, and
                // now points to the survivor's id.
                AiProposalRow Result = Changes.FirstOrDefault(r => r.Property == "Merge result" && r.OperationIndex == nIndex);
                if (Result == null)
                    continue;
                Result.TaskId = U.SurvivorId;
                // The survivor's hours, dates and number of time logs, as shown in the result.
                DataTable Now = AiToolSet.ExecSql(ctx,
                    "SELECT ISNULL(Duration, 0) / 3600.0 AS dh, CONVERT(char(10), StartDate, 120) AS sd, "
                    + "CONVERT(char(10), FinishDate, 120) AS fd, "
                    + "(SELECT COUNT(*) FROM Tasks WHERE Tasks.ProjectTaskID = ProjectTasks.GUID) AS logs "
                    + "FROM ProjectTasks WHERE GUID = ?", new List<object> { U.SurvivorId });
                if (Now.Rows.Count == 0)
                    continue;
                DataRow R = Now.Rows[0];
                Result.ReadBackText = "planned "
                    + Math.Round(Convert.ToDouble(R["dh"], CultureInfo.InvariantCulture), 2).ToString("0.##", CultureInfo.InvariantCulture)
                    + " h, start " + Convert.ToString(R["sd"]) + ", finish " + Convert.ToString(R["fd"]) + ", "
                    + Convert.ToInt32(R["logs"], CultureInfo.InvariantCulture) + " time logs";
            }
        }

        /// <summary>
        /// Whether a task with this GUID exists.
        /// </summary>
        private static bool TaskExists(GlobalVars Gv, string sId)
        {
            using (System.Data.OleDb.OleDbConnection Cn = new System.Data.OleDb.OleDbConnection(Gv.sSQLConnect))
            using (System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand(
                "SELECT COUNT(*) FROM ProjectTasks WHERE GUID = ?", Cn))
            {
                Cmd.Parameters.AddWithValue("p0", sId);
                Cn.Open();
                return Convert.ToInt32(Cmd.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
            }
        }

        /// <summary>
        /// Puts everything back after a failed destructive apply, and for undo. Every step catches
        /// its own errors and names what failed, so one failure does not stop the rest.
        /// </summary>
        private static string RestoreAfterDestructive(AiToolContext ctx, AiProposal P)
        {
            GlobalVars Gv = ctx.gv;
            List<string> Failed = new List<string>();
            // Dependent records go back to the task they belonged to first.
            foreach (AiDependentGroup G in P.Dependents)
            {
                // Deleted groups are re-inserted below. A moved group that never got a ToId was
                // not moved, so it is skipped.
                if (G.Delete || (!G.Detach && string.IsNullOrEmpty(G.ToId)))
                    continue;
                try
                {
                    for (int nFrom2 = 0; nFrom2 < G.RowIds.Count; nFrom2 += 500)
                    {
                        List<string> Ids = G.RowIds.Skip(nFrom2).Take(500).ToList();
                        // Sets the column back to the original task. For moved rows the condition
                        // is that the row still refers to ToId; for detached rows that the column
                        // is empty. The parameters follow the placeholder order.
                        List<object> Pa = new List<object> { G.FromId };
                        if (!G.Detach)
                            Pa.Add(G.ToId);
                        Pa.AddRange(Ids.Cast<object>());
                        ExecNonQuery(Gv, "UPDATE [" + G.Table + "] SET [" + G.Column + "] = ? WHERE "
                            + (G.Detach ? "([" + G.Column + "] IS NULL OR [" + G.Column + "] = '')" : "[" + G.Column + "] = ?")
                            + " AND GUID IN (" + string.Join(",", Ids.Select(x => "?")) + ")", Pa);
                    }
                }
                catch (Exception) { Failed.Add("the " + G.Table + " records"); }
            }
            // Created tasks are removed with DeleteRecord.
            foreach (string sId in P.CreatedIds)
            {
                try
                {
                    ProjectTaskSet T = new ProjectTaskSet(Gv);
                    if (T.QueryById(sId) == 1)
                        T.DeleteRecord();
                }
                catch (Exception) { Failed.Add("the created task"); }
            }
            // A created subproject is deleted and then checked to be gone.
            foreach (string sSid in P.CreatedSubprojectIds)
            {
                try
                {
                    SubprojectSet S = new SubprojectSet(Gv);
                    if (S.QueryById(sSid) == 1)
                        S.DeleteRecord();
                    if (RowExists(Gv, "Subsystems", sSid))
                        Failed.Add("the created subproject");
                }
                catch (Exception) { Failed.Add("the created subproject"); }
            }
            // Deleted rows are inserted again with every column the snapshot holds.
            foreach (string sTable in new[] { "Projects", "Subsystems", "Expenses", "BillingRates", "OrgObjects" })
            {
                DataTable Caught;
                if (!P.SnapshotOther.TryGetValue(sTable, out Caught))
                    continue;
                foreach (DataRow S in Caught.Rows)
                {
                    try
                    {
                        string sID = Convert.ToString(S["GUID"]);
                        if (!RowExists(Gv, sTable, sID))
                            InsertRow(Gv, sTable, S);
                    }
                    catch (Exception) { Failed.Add("a deleted " + sTable + " row"); }
                }
            }
            // Rewritten subprojects get their snapshot values back directly.
            DataTable Subs;
            if (P.SnapshotOther.TryGetValue("Subsystems*", out Subs))
            {
                foreach (DataRow S in Subs.Rows)
                {
                    try { RestoreRowRaw(Gv, "Subsystems", S); }
                    catch (Exception) { Failed.Add("a subproject"); }
                }
            }
            // Created projects are deleted with their dependents, then checked to be gone.
            foreach (string sNp in P.CreatedProjectIds)
            {
                try
                {
                    ProjectSet Pr = new ProjectSet(Gv);
                    if (Pr.QueryById(sNp) == 1)
                        Pr.DeleteRecordAndDependents();
                    if (RowExists(Gv, "Projects", sNp))
                        Failed.Add("the created project");
                }
                catch (Exception) { Failed.Add("the created project"); }
            }
            // The cached project and subproject lists are reloaded, so restored and
            // removed ones show.
            if (P.SnapshotOther.ContainsKey("Projects") || P.SnapshotOther.ContainsKey("Subsystems")
                || P.CreatedSubprojectIds.Count > 0 || P.CreatedProjectIds.Count > 0)
            {
                try { new BaseDataSet(Gv).GetGlobalProjectSet(true); new BaseDataSet(Gv).GetGlobalSubprojectSet(true); }
                catch (Exception) { }
            }
            // Deleted tasks are inserted again from the snapshot.
            foreach (string sDeleted in P.DeletedIds)
            {
                // A deleted task comes back with every snapshot column, including its GUID.
                try
                {
                    if (TaskExists(Gv, sDeleted)) continue; // survived (a rejected delete)
                    DataRow S = P.SnapshotTasks.Rows.Cast<DataRow>().FirstOrDefault(r =>
                        string.Equals(Convert.ToString(r["GUID"]), sDeleted, StringComparison.OrdinalIgnoreCase));
                    // A deleted id that the snapshot does not hold cannot be re-inserted and is
                    // reported.
                    if (S == null) { Failed.Add("a deleted task"); continue; }
                    List<DataColumn> Cols = S.Table.Columns.Cast<DataColumn>().ToList();
                    ExecNonQuery(Gv, "INSERT INTO ProjectTasks (" + string.Join(",", Cols.Select(c => "[" + c.ColumnName + "]")) + ") VALUES ("
                        + string.Join(",", Cols.Select(c => "?")) + ")", Cols.Select(c => S[c]).ToList());
                }
                catch (Exception) { Failed.Add(Convert.ToString(P.SnapshotTasks.Rows.Cast<DataRow>()
                        .Where(r => string.Equals(Convert.ToString(r["GUID"]), sDeleted, StringComparison.OrdinalIgnoreCase))
                        .Select(r => r["Name"]).FirstOrDefault())); }
            }
            // Last, all snapshot tasks and projects are written back through the datasets,
            // including the tasks just re-inserted.
            string sSnap = RestoreSnapshot(ctx, P);
            if (sSnap.Length > 0) Failed.Add(sSnap);
            return Failed.Count == 0 ? "" : NameList(Failed);
        }

        private static bool UndoDestructive(AiToolContext ctx, AiProposal P, string sUserName, out string sError)
        {
            sError = "";
            Stopwatch SW = Stopwatch.StartNew();
            // The same rights as the apply needed.
            bool bDeletes = P.DestructiveKind == "delete" || P.DestructiveKind == "merge";
            if (!ctx.HasRight(UserSet.UR_AI_ACCESS) || !ctx.HasRight(UserSet.UR_PT_EDIT)
                || !ctx.HasRight(UserSet.UR_VIEW_PT) || (bDeletes && !ctx.HasRight(UserSet.UR_PT_DEL))
                || (P.CreateCount > 0 && !ctx.HasRight(UserSet.UR_PT_NEW)))
                return Fail(P, "Your user rights no longer allow this change.", out sError);
            List<string> Changed = new List<string>();
            // Every snapshot task must be as it was after the apply; the created tasks are read in
            // the same query.
            List<string> Ids = P.SnapshotTasks.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["GUID"])).ToList();
            Dictionary<string, DateTime> Now = ReadModified(ctx, "ProjectTasks", Ids.Concat(P.CreatedIds).ToList());
            foreach (DataRow S in P.SnapshotTasks.Rows)
            {
                string Id = Convert.ToString(S["GUID"]);
                // A deleted task that exists again counts as edited.
                if (P.DeletedIds.Contains(Id, StringComparer.OrdinalIgnoreCase)) { if (Now.ContainsKey(Id)) Changed.Add(Convert.ToString(S["Name"])); continue; }
                DateTime N, After;
                if (!Now.TryGetValue(Id, out N) || !P.ModifiedAfterApply.TryGetValue("T:" + Id, out After) || N != After)
                    Changed.Add(Convert.ToString(S["Name"]));
            }
            // Each created task must still carry its stamp from after the apply.
            foreach (string sId in P.CreatedIds)
            {
                DateTime N, After;
                if (!Now.TryGetValue(sId, out N) || !P.ModifiedAfterApply.TryGetValue("T:" + sId, out After) || N != After)
                    Changed.Add("the merged task");
            }
            // Deleted rows must still be absent, checked 500 at a time.
            foreach (AiDependentGroup G in P.Dependents)
            {
                if (G.Delete)
                {
                    for (int nFrom2 = 0; nFrom2 < G.RowIds.Count; nFrom2 += 500)
                    {
                        List<string> Chunk = G.RowIds.Skip(nFrom2).Take(500).ToList();
                        if (Convert.ToInt32(AiToolSet.ExecSql(ctx, "SELECT COUNT(*) FROM [" + G.Table + "] WHERE GUID IN ("
                            + string.Join(",", Chunk.Select(x => "?")) + ")", Chunk.Cast<object>().ToList()).Rows[0][0],
                            CultureInfo.InvariantCulture) > 0)
                            Changed.Add("a deleted " + G.Table + " row that exists again");
                    }
                    continue;
                }
                // Moved or detached rows must still have the column at ToId and the same stamp;
                // for subprojects, a stamp recorded after the apply is used first.
                if (!G.Detach && string.IsNullOrEmpty(G.ToId))
                    continue;
                for (int nFrom = 0; nFrom < G.RowIds.Count; nFrom += 500)
                {
                    List<string> Chunk = G.RowIds.Skip(nFrom).Take(500).ToList();
                    DataTable Now2 = AiToolSet.ExecSql(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, Modified AS m, CAST(["
                        + G.Column + "] AS nvarchar(36)) AS c FROM [" + G.Table + "] WHERE GUID IN ("
                        + string.Join(",", Chunk.Select(x => "?")) + ")", Chunk.Cast<object>().ToList());
                    foreach (DataRow R in Now2.Rows)
                    {
                        DateTime m = R["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(R["m"]);
                        DateTime expected;
                        string sGuid = Convert.ToString(R["g"]);
                        bool hasExpected = G.Table == "Subsystems" && P.ModifiedAfterApply.TryGetValue("S:" + sGuid, out expected)
                            ? true : G.Modified.TryGetValue(sGuid, out expected);
                        if (!string.Equals(Convert.ToString(R["c"]), G.ToId, StringComparison.OrdinalIgnoreCase)
                            || !hasExpected || expected != m)
                            Changed.Add("a " + G.Table + " record");
                    }
                }
            }
            // A created task must hold exactly the time logs, materials and expenses the merge
            // moved to it. Example: one new time log on the merged task makes the count differ.
            foreach (string sNewId in P.CreatedIds)
            {
                string[][] pairs = { new[] { "Tasks", "ProjectTaskID" }, new[] { "Materials", "ProjectTaskID" }, new[] { "Expenses", "ProjectTaskID" } };
                foreach (string[] pair in pairs)
                {
                    int nExpected = P.Dependents.Where(g => g.Table == pair[0] && string.Equals(g.ToId, sNewId, StringComparison.OrdinalIgnoreCase)).Sum(g => g.RowIds.Count);
                    if (Convert.ToInt32(AiToolSet.ExecSql(ctx, "SELECT COUNT(*) FROM [" + pair[0] + "] WHERE [" + pair[1] + "] = ?",
                        new List<object> { sNewId }).Rows[0][0], CultureInfo.InvariantCulture) != nExpected)
                        Changed.Add("the " + pair[0] + " records of the merged task");
                }
            }
            // Rewritten subprojects that were not deleted must carry their stamps from after the
            // apply.
            DataTable UndoSubs;
            if (P.SnapshotOther.TryGetValue("Subsystems*", out UndoSubs))
            {
                Dictionary<string, DateTime> SubNow = ReadModified(ctx, "Subsystems", UndoSubs.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["GUID"])).ToList());
                foreach (DataRow S in UndoSubs.Rows)
                {
                    string sid = Convert.ToString(S["GUID"]);
                    if (P.Dependents.Any(d => d.Delete && d.Table == "Subsystems" && d.RowIds.Contains(sid, StringComparer.OrdinalIgnoreCase)))
                        continue;
                    DateTime n, a;
                    if (!SubNow.TryGetValue(sid, out n) || !P.ModifiedAfterApply.TryGetValue("S:" + sid, out a) || n != a)
                        Changed.Add("subproject " + Convert.ToString(S["Name"]));
                }
            }
            // A created project must hold exactly the tasks and subprojects the apply made, and a
            // copied project its stamp from after the apply.
            foreach (string sNp in P.CreatedProjectIds)
            {
                int nAddedTasks = Convert.ToInt32(AiToolSet.ExecSql(ctx, "SELECT COUNT(*) FROM ProjectTasks WHERE ProjectID = ?",
                    new List<object> { sNp }).Rows[0][0], CultureInfo.InvariantCulture);
                int nExpectedAdded = P.CreateUnits.Where(u => string.Equals(u.CreatedProjectId, sNp, StringComparison.OrdinalIgnoreCase))
                    .Sum(u => u.Container.Length > 0 ? u.MadeTasks : u.Tasks.Count);
                if (nAddedTasks != nExpectedAdded) Changed.Add("the new project (tasks were added to it)");
                int nCreatedSubs = P.CreateUnits.Where(u => string.Equals(u.CreatedProjectId, sNp, StringComparison.OrdinalIgnoreCase))
                    .Sum(u => u.MadeSubprojects);
                if (nCreatedSubs > 0 && Convert.ToInt32(AiToolSet.ExecSql(ctx, "SELECT COUNT(*) FROM Subsystems WHERE ProjectUID = ?",
                    new List<object> { sNp }).Rows[0][0], CultureInfo.InvariantCulture) != nCreatedSubs)
                    Changed.Add("the new project (subprojects were added to it)");
                if (P.CreateUnits.Any(u => u.Container == "Projects" && string.Equals(u.CreatedProjectId, sNp, StringComparison.OrdinalIgnoreCase)))
                {
                    DateTime n, a;
                    if (!ReadModified(ctx, "Projects", new List<string> { sNp }).TryGetValue(sNp, out n)
                        || !P.ModifiedAfterApply.TryGetValue("P:" + sNp, out a) || n != a)
                        Changed.Add("the new project");
                }
            }
            // Created subprojects must keep their stamps, hold only the tasks made, and have only
            // the child subprojects made. Example: a copied tree of a root with three children
            // gives four ids and one container unit, so three rows must have a ParentUID among the
            // four.
            if (P.CreatedSubprojectIds.Count > 0)
            {
                Dictionary<string, DateTime> SubNow = ReadModified(ctx, "Subsystems", P.CreatedSubprojectIds);
                foreach (string sid in P.CreatedSubprojectIds)
                {
                    DateTime n, a;
                    if (!SubNow.TryGetValue(sid, out n) || !P.ModifiedAfterApply.TryGetValue("S:" + sid, out a) || n != a)
                        Changed.Add("a new subproject");
                }
                List<object> subsIds = P.CreatedSubprojectIds.Cast<object>().ToList();
                string subsIn = string.Join(",", P.CreatedSubprojectIds.Select(x => "?"));
                int tasksAdded = Convert.ToInt32(AiToolSet.ExecSql(ctx, "SELECT COUNT(*) FROM ProjectTasks WHERE SubsystemID IN (" + subsIn + ")",
                    subsIds).Rows[0][0], CultureInfo.InvariantCulture);
                int subsAdded = Convert.ToInt32(AiToolSet.ExecSql(ctx, "SELECT COUNT(*) FROM Subsystems WHERE ParentUID IN (" + subsIn + ")",
                    subsIds).Rows[0][0], CultureInfo.InvariantCulture);
                IEnumerable<AiCreateUnit> containerUnits = P.CreateUnits.Where(u => u.Container == "Subprojects" || u.NewSubprojectName.Length > 0);
                if (tasksAdded != containerUnits.Sum(u => u.MadeTasks))
                    Changed.Add("the new subproject (tasks were added to it)");
                if (subsAdded != P.CreatedSubprojectIds.Count - containerUnits.Count())
                    Changed.Add("the new subproject (subprojects were added to it)");
            }
            // Snapshot projects that were not deleted must carry their stamps from after the
            // apply.
            Dictionary<string, DateTime> ProjNow = ReadModified(ctx, "Projects", P.SnapshotProjects.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["GUID"])).ToList());
            foreach (DataRow S in P.SnapshotProjects.Rows)
            {
                string sid = Convert.ToString(S["GUID"]);
                if (P.Dependents.Any(d => d.Delete && d.Table == "Projects" && d.RowIds.Contains(sid, StringComparer.OrdinalIgnoreCase)))
                    continue;
                DateTime n, a;
                if (!ProjNow.TryGetValue(sid, out n) || !P.ModifiedAfterApply.TryGetValue("P:" + sid, out a) || n != a)
                    Changed.Add("project " + Convert.ToString(S["Name"]));
            }
            if (Changed.Count > 0)
                return Fail(P, "These were edited since the change, so Undo would lose that work and was not done: "
                    + NameList(Changed.Distinct().ToList()) + ".", out sError);

            // RestoreAfterDestructive removes what was created and puts back what was deleted or
            // rewritten.
            string sFail = RestoreAfterDestructive(ctx, P);
            if (sFail.Length > 0)
                return Fail(P, "Undo could not restore everything: " + sFail, out sError);
            int nBack = P.DeletedIds.Count, nGone = P.CreatedIds.Count;
            P.State = AiProposalState.Undone;
            P.ClosedBy = sUserName ?? "";
            if (P.CreatesOnly)
            {
                P.ResultText = "Undone. " + nGone + " created task" + (nGone == 1 ? "" : "s")
                    + (P.CreatedSubprojectIds.Count > 0 ? ", " + P.CreatedSubprojectIds.Count + " subproject" + (P.CreatedSubprojectIds.Count == 1 ? "" : "s") : "")
                    + (P.CreatedProjectIds.Count > 0 ? " and the new project" : "") + " removed"
                    + (P.DestructiveKind == "split" ? ", and the split task and its successors are as they were" : "")
                    + ". Notifications already sent for the new tasks were not recalled.";
            }
            else
            {
                P.ResultText = "Undone. " + nBack + " task" + (nBack == 1 ? "" : "s") + " recreated"
                    + (nGone > 0 ? ", " + nGone + " created task" + (nGone == 1 ? "" : "s") + " removed" : "")
                    + ". Notifications already sent for the deletions were not recalled.";
            }
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Undone", Number = P.Number,
                Changed = nBack + nGone, ElapsedMs = (int)SW.ElapsedMilliseconds, UserName = sUserName ?? "" });
            ctx.AddProposalNote("The user undid the proposal: " + nBack + " tasks recreated.");
            return true;
        }

        // ---- split and copy ---------------------------------------------------

        /// <summary>
        /// The successor links in the text form a task has: id, [TYPE] and any lag.
        /// </summary>
        private static List<LinkEntry> ParseEntries(string sText)
        {
            // Entries are split on commas and trimmed; an entry that does not match the pattern is
            // dropped.
            List<LinkEntry> Out = new List<LinkEntry>();
            foreach (string g in (sText ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()))
            {
                Match M = EntryRx.Match(g);
                if (!M.Success)
                    continue;
                Out.Add(new LinkEntry
                {
                    Id = M.Groups[1].Value,
                    Type = M.Groups[2].Success ? M.Groups[2].Value.ToUpperInvariant() : "FS",
                    Lag = M.Groups[3].Success
                        ? double.Parse(M.Groups[3].Value, CultureInfo.InvariantCulture) : 0
                });
            }
            return Out;
        }

        /// <summary>
        /// A preview only counts; this checks the planned hours the model asked to
        /// shorten can still be changed on the task they are on.
        /// </summary>
        internal static string SplitPreflight(GlobalVars Gv, AiCreateUnit U)
        {
            // Without a database, or when the check throws, no objection is made.
            if (Gv == null)
                return "";
            try
            {
                ProjectTaskSet T = new ProjectTaskSet(Gv);
                if (T.QueryById(U.SourceId) != 1)
                    return "the task no longer exists.";
                // The shortened hours are checked only when they differ, with the grid's rules for
                // PlannedHours.
                if (Math.Abs(T.GetDuration() - U.FirstHours) > 1e-6)
                {
                    string r = DatasetSkipReason(Gv, T, AiWriteRegistry.Find("ProjectTasks", "PlannedHours"),
                        new AiProposalRow { NewValue = U.FirstHours });
                    if (r.Length > 0)
                        return "the grid does not allow changing the planned hours of \"" + U.SourceName + "\": " + r + ".";
                }
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>One link between two tasks, through the methods the grid uses.</summary>
        private static void LinkPair(GlobalVars Gv, string sPredId, string sSuccId, string sType, double dLag)
        {
            // A suffix is written only for a type other than FS or a lag other than zero. An
            // existing link is accepted; any other refusal throws and rolls the unit back.
            string sLinkErr = ApplyLink(Gv, new AiProposalRow
            {
                PredId = sPredId, SuccId = sSuccId, LinkAdd = true,
                HasSuffix = sType != "FS" || Math.Abs(dLag) > 1e-9, LinkType = sType, LinkLag = dLag
            });
            if (sLinkErr.Length > 0 && sLinkErr != "already linked")
                throw new InvalidOperationException("link: " + sLinkErr);
        }

        /// <summary>One new task made as a copy of another, with the given name,
        /// project and subproject. The copy carries its planned duration.</summary>
        private static string NewTaskCopy(GlobalVars Gv, string sSourceId, string sName,
            string sProjectId, string sSubprojectId, double dHours)
        {
            // DuplicateProjectTask copies the loaded row under the new name, project and
            // subproject.
            ProjectTaskSet Caught = new ProjectTaskSet(Gv);
            if (Caught.QueryById(sSourceId) != 1)
                throw new InvalidOperationException("the task to copy no longer exists");
            string sNew = Caught.DuplicateProjectTask(Caught.Tables["ProjectTasks"].Rows[0], sName,
                sProjectId, sSubprojectId, new System.Collections.ArrayList(), new System.Collections.ArrayList());
            if (string.IsNullOrEmpty(sNew))
                throw new InvalidOperationException("the copy was not made");
            ProjectTaskSet Q = new ProjectTaskSet(Gv);
            if (Q.QueryById(sNew) != 1)
                throw new InvalidOperationException("the copy was not saved");
            // The copy starts without links; the caller links it.
            Q.sHistoryHint = "AI";
            // The copy starts without links; its hours are set only when given.
            Q.SetValue("Predecessors", "");
            Q.SetValue("Successors", "");
            Q.Update();
            if (dHours > 0)
            {
                Q.sHistoryHint = "AI";
                Q.SetPropertyObjectValue("Duration_Property", dHours);
                Q.sHistoryHint = "AI";
                Q.Update();
            }
            return sNew;
        }

        /// <summary>Shorten one task and continue after it with new tasks.</summary>
        private static void ApplySplit(GlobalVars Gv, AiProposal P, AiCreateUnit U)
        {
            // The successor links are read before any change, since they are moved off this task
            // at the end.
            ProjectTaskSet Whole = new ProjectTaskSet(Gv);
            if (Whole.QueryById(U.SourceId) != 1)
                throw new InvalidOperationException("the task no longer exists");
            List<LinkEntry> After = ParseEntries(Whole.GetValue("Successors"));

            // The head first: its name, then its hours (a shortened duration).
            Whole.sHistoryHint = "AI";
            // The name and the hours are saved only when they differ.
            if (!string.Equals(Whole.GetName(), U.FirstName, StringComparison.Ordinal))
            {
                Whole.SetName(U.FirstName);
                Whole.sHistoryHint = "AI";
                Whole.Update();
            }
            if (Math.Abs(Whole.GetDuration() - U.FirstHours) > 1e-6)
            {
                Whole.SetPropertyObjectValue("Duration_Property", U.FirstHours);
                Whole.sHistoryHint = "AI";
                Whole.Update();
            }

            // Each new copy follows the previous one with a plain FS link, and sTail ends on the
            // last new task.
            string sTail = U.SourceId;
            foreach (AiNewTask Nt in U.Tasks)
            {
                Nt.Id = NewTaskCopy(Gv, U.SourceId, Nt.Name, Nt.ProjectId, Nt.SubprojectId, Nt.Hours);
                P.CreatedIds.Add(Nt.Id);
                LinkPair(Gv, sTail, Nt.Id, "FS", 0);
                sTail = Nt.Id;
            }

            // The links the original had move to the last task, keeping type and lag
            foreach (LinkEntry Lk in After)
            {
                // Example: A→X[SS+2] split into A, A2 and A3 gives A→A2, A2→A3 and A3→X[SS+2], and
                // A→X is removed.
                ProjectTaskSet Pred = new ProjectTaskSet(Gv);
                if (Pred.QueryById(U.SourceId) != 1)
                    throw new InvalidOperationException("the task no longer exists");
                Pred.sHistoryHint = "AI";
                Pred.UnlinkSuccessor(Lk.Id);
                LinkPair(Gv, sTail, Lk.Id, Lk.Type, Lk.Lag);
            }
        }

        /// <summary>Copy a group of tasks, with the links among them.</summary>
        private static void ApplyCopy(GlobalVars Gv, AiProposal P, AiCreateUnit U)
        {
            // Maps each source task to its copy, so links can be carried over to the copies.
            Dictionary<string, string> Map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (AiNewTask Nt in U.Tasks)
            {
                Nt.Id = NewTaskCopy(Gv, Nt.SourceId, Nt.Name, Nt.ProjectId, Nt.SubprojectId, 0);
                P.CreatedIds.Add(Nt.Id);
                Map[Nt.SourceId] = Nt.Id;
            }
            // The links between two tasks that were both copied, keeping each one's
            // type and lag; links to tasks left out are not copied.
            foreach (AiNewTask Nt in U.Tasks)
            {
                ProjectTaskSet Ptask = new ProjectTaskSet(Gv);
                if (Ptask.QueryById(Nt.SourceId) != 1)
                    continue;
                foreach (LinkEntry Lk in ParseEntries(Ptask.GetValue("Successors")))
                {
                    string sAfter;
                    // A link whose target was not copied is not copied.
                    if (!Map.TryGetValue(Lk.Id, out sAfter))
                        continue;
                    LinkPair(Gv, Nt.Id, sAfter, Lk.Type, Lk.Lag);
                }
            }
        }

        /// <summary>
        /// New tasks, in an existing project or in a new project made first. The new
        /// project gets its people; each task gets its own assignees, start date and
        /// planned hours, may be on a new subproject made at the same time, and is
        /// linked as the unit says.
        /// </summary>
        private static void ApplyCreate(GlobalVars Gv, AiProposal P, AiCreateUnit U)
        {
            // A new project is made first; its people are assigned after it has an id.
            string sProject = U.ProjectId;
            if (U.NewProject)
            {
                ProjectSet Pr = new ProjectSet(Gv);
                Pr.CreateRecord();
                Pr.SetName(U.NewProjectName);
                Pr.sHistoryHint = "AI";
                Pr.Update();
                sProject = Pr.GetGUID();
                U.CreatedProjectId = sProject;
                P.CreatedProjectIds.Add(sProject);
                if (U.ProjectAssigneeIds.Count > 0)
                    Pr.SetAssignmentByIds(string.Join(",", U.ProjectAssigneeIds));
            }
            // A new subproject is made under that project, and all the unit's tasks go into it.
            if (U.NewSubprojectName.Length > 0)
            {
                SubprojectSet S = new SubprojectSet(Gv);
                S.CreateRecord();
                S.SetName(U.NewSubprojectName);
                S.SetProjectId(sProject);
                S.sHistoryHint = "AI";
                S.Update();
                U.SubprojectId = S.GetGUID();
                P.CreatedSubprojectIds.Add(U.SubprojectId);
                U.MadeTasks = U.Tasks.Count;
                foreach (AiNewTask Nt in U.Tasks)
                    Nt.SubprojectId = U.SubprojectId;
            }
            // Each task is saved once with its name, project, subproject, start and assignees, and
            // then once more with its hours.
            foreach (AiNewTask Nt in U.Tasks)
            {
                ProjectTaskSet T = new ProjectTaskSet(Gv);
                T.CreateRecord();
                T.SetName(Nt.Name);
                T.SetValue("ProjectID", sProject);
                if (Nt.SubprojectId.Length > 0)
                    T.SetValue("SubsystemID", Nt.SubprojectId);
                if (Nt.Start > DateTime.MinValue)
                    T.SetStartDateUpdate(Nt.Start);
                if (Nt.AssigneeIds.Count > 0)
                    T.SetAssignmentByIds(string.Join(",", Nt.AssigneeIds));
                T.sHistoryHint = "AI";
                T.Update();
                Nt.Id = T.GetGUID();
                P.CreatedIds.Add(Nt.Id);
                if (Nt.Hours > 0)
                {
                    T.SetPropertyObjectValue("Duration_Property", Nt.Hours);
                    T.sHistoryHint = "AI";
                    T.Update();
                }
            }
            // An index of 0 or more names a new task by its place in the unit; otherwise the link
            // names an existing task.
            foreach (AiCreateLink L in U.Links)
            {
                string sPred = L.PredIndex >= 0 ? U.Tasks[L.PredIndex].Id : L.PredId;
                string sSucc = L.SuccIndex >= 0 ? U.Tasks[L.SuccIndex].Id : L.SuccId;
                LinkPair(Gv, sPred, sSucc, L.Type, L.Lag);
            }
        }

        // A new task, named by its place in the unit, since it has no id yet while
        // the check runs.
        private static string NewTaskKey(int nIndex)
        {
            // "#0", "#1" and so on; these cannot clash with 36-character task ids.
            return "#" + nIndex.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The links a new unit would give its project: the links it already has,
        /// when the unit links to existing tasks, plus its own. A circle is refused
        /// before anything is written.
        /// </summary>
        internal static string CreateLinkReason(GlobalVars Gv, AiCreateUnit U)
        {
            // No links means nothing to check.
            if (U.Links.Count == 0)
                return "";
            Dictionary<string, List<string>> G = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            if (Gv != null)
            {
                // The project's links are read only when some link names an existing task; then
                // the project must have no loop, and every named task must still exist.
                bool HasKeyed = U.Links.Any(l => l.PredId.Length > 0 || l.SuccId.Length > 0);
                if (HasKeyed)
                {
                    G = ReadLinks(Gv, U.ProjectId);
                    if (HasLoop(G))
                        return "the project's links already form a loop; fix them in the grid.";
                    foreach (AiCreateLink l in U.Links)
                    {
                        foreach (string s in new[] { l.PredId, l.SuccId })
                        {
                            if (s.Length > 0 && !G.ContainsKey(s))
                                return "a task the new tasks are linked to no longer exists.";
                        }
                    }
                }
            }
            // The unit's links are added to the graph, with new tasks as "#index" keys, and the
            // whole graph is checked for a loop.
            foreach (AiCreateLink l in U.Links)
            {
                string Pred = l.PredIndex >= 0 ? NewTaskKey(l.PredIndex) : l.PredId;
                string Succ = l.SuccIndex >= 0 ? NewTaskKey(l.SuccIndex) : l.SuccId;
                if (!G.ContainsKey(Pred)) G[Pred] = new List<string>();
                if (!G.ContainsKey(Succ)) G[Succ] = new List<string>();
                G[Pred].Add(Succ);
            }
            if (G.Count > 0 && HasLoop(G))
                return "the links would create a circular link.";
            return "";
        }

        /// <summary>
        /// Any error while checking counts as no objection at preview; the apply checks again.
        /// </summary>
        internal static string CreateLinkPreflight(GlobalVars Gv, AiCreateUnit U)
        {
            try { return CreateLinkReason(Gv, U); } catch (Exception) { return ""; }
        }

        /// <summary>Make a unit: saves the tasks, links them, and records what it made.</summary>
        private static void ApplyCreateUnit(GlobalVars Gv, AiProposal P, AiCreateUnit U)
        {
            // Split, container copy and task copy each have their own method; anything else
            // creates new tasks.
            if (U.Kind == "split")
            {
                ApplySplit(Gv, P, U);
                return;
            }
            if (U.Kind == "copy" && U.Container.Length > 0)
            {
                ApplyCopyContainer(Gv, P, U);
                return;
            }
            if (U.Kind == "copy")
            {
                ApplyCopy(Gv, P, U);
                return;
            }
            ApplyCreate(Gv, P, U);
        }

        /// <summary>
        /// The first column of each row as text, with parameters filled by position.
        /// </summary>
        private static List<string> QueryIds(GlobalVars Gv, string sSql, List<object> Pa)
        {
            List<string> Out = new List<string>();
            using (System.Data.OleDb.OleDbConnection Cn = new System.Data.OleDb.OleDbConnection(Gv.sSQLConnect))
            using (System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand(sSql, Cn))
            {
                for (int i = 0; i < Pa.Count; i++)
                    Cmd.Parameters.AddWithValue("p" + i, Pa[i]);
                Cn.Open();
                using (var R = Cmd.ExecuteReader())
                {
                    while (R.Read())
                        Out.Add(Convert.ToString(R[0]));
                }
            }
            return Out;
        }

        /// <summary>
        /// The subproject and every subproject under it, level by level through ParentUID, at most
        /// 50 levels deep. Each level reads at most 101 children; the walk stops once more than 100
        /// ids are found. The root is listed first.
        /// </summary>
        private static List<string> SubprojectTree(GlobalVars Gv, string sRootId)
        {
            List<string> Out = new List<string> { sRootId };
            HashSet<string> Has = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { sRootId };
            List<string> Frontier = new List<string> { sRootId };
            for (int nDepth = 0; nDepth < 50 && Frontier.Count > 0 && Out.Count <= 100; nDepth++)
            {
                List<string> Next = new List<string>();
                foreach (string sId in QueryIds(Gv, "SELECT TOP (" + 101 + ") CAST(GUID AS nvarchar(36)) FROM Subsystems WHERE ParentUID IN ("
                    + string.Join(",", Frontier.Select(x => "?")) + ")", Frontier.Cast<object>().ToList()))
                {
                    if (!Has.Add(sId))
                        continue;
                    Out.Add(sId);
                    Next.Add(sId);
                }
                Frontier = Next;
            }
            return Out;
        }

        /// <summary>
        /// Whether a project or subproject to copy still holds the same number of subprojects and
        /// exactly the task ids the preview saw. Up to 101 tasks are read, so a container that grew
        /// past the preview's count fails the count check.
        /// </summary>
        internal static bool ContainerUnchanged(AiToolContext ctx, AiCreateUnit U)
        {
            DataTable Now;
            if (U.Container == "Projects")
            {
                if (Convert.ToInt32(AiToolSet.ExecSql(ctx, "SELECT COUNT(*) FROM Subsystems WHERE ProjectUID = ?",
                    new List<object> { U.SourceId }).Rows[0][0], CultureInfo.InvariantCulture) != U.ContainerSubprojects)
                    return false;
                Now = AiToolSet.ExecSql(ctx, "SELECT TOP (" + 101 + ") CAST(GUID AS nvarchar(36)) AS g FROM ProjectTasks WHERE ProjectID = ?", new List<object> { U.SourceId });
            }
            else
            {
                List<string> Subs = AiToolSet.SubprojectTreeIds(ctx, U.SourceId);
                if (Subs.Count != U.ContainerSubprojects)
                    return false;
                Now = AiToolSet.ExecSql(ctx, "SELECT TOP (" + 101 + ") CAST(GUID AS nvarchar(36)) AS g FROM ProjectTasks WHERE SubsystemID IN ("
                    + string.Join(",", Subs.Select(x => "?")) + ")", Subs.Cast<object>().ToList());
            }
            return Now.Rows.Count == U.Modified.Count
                && Now.Rows.Cast<DataRow>().All(r => U.Modified.ContainsKey(Convert.ToString(r["g"])));
        }

        /// <summary>
        /// Keeps entries that do not match the pattern, and matched entries whose task is in Keep.
        /// Example: "&lt;copied id&gt;,&lt;other id&gt;[SS]" gives "&lt;copied id&gt;".
        /// </summary>
        private static string KeepLinksWithin(string sList, HashSet<string> Keep)
        {
            if (string.IsNullOrEmpty(sList))
                return sList ?? "";
            List<string> Out = new List<string>();
            foreach (string g in sList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()))
            {
                Match M = EntryRx.Match(g);
                if (!M.Success || Keep.Contains(M.Groups[1].Value))
                    Out.Add(g);
            }
            return string.Join(",", Out);
        }

        /// <summary>Copies a project or subproject with every task and subproject
        /// under it. The links between two copied tasks are kept; links to a task
        /// that was not copied are removed, because leaving a dangling link in the
        /// new tree could point anywhere.</summary>
        private static void ApplyCopyContainer(GlobalVars Gv, AiProposal P, AiCreateUnit U)
        {
            // Ids that exist before the copy are recorded, so the new project or subproject can be
            // found even if the copy throws part-way.
            bool IsProject = U.Container == "Projects";
            HashSet<string> ProjectsBefore = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> SubsBefore = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (IsProject)
                ProjectsBefore.UnionWith(QueryIds(Gv, "SELECT CAST(GUID AS nvarchar(36)) FROM Projects", new List<object>()));
            else
                SubsBefore.UnionWith(QueryIds(Gv, "SELECT CAST(GUID AS nvarchar(36)) FROM Subsystems WHERE ProjectUID = ?",
                    new List<object> { U.ProjectId }));

            string sNew = "";
            Exception CopyError = null;
            // A copy error is kept rather than thrown here, so what the copy did make is found and
            // recorded for the rollback first.
            try
            {
                if (IsProject)
                {
                    sNew = new ProjectSet(Gv).Duplicate(U.SourceId, U.NewContainerName);
                }
                else
                {
                    SubprojectSet Sub = new SubprojectSet(Gv);
                    if (Sub.QueryById(U.SourceId) != 1)
                        throw new InvalidOperationException("the subproject no longer exists");
                    System.Collections.ArrayList Exp = new System.Collections.ArrayList();
                    System.Collections.ArrayList Imp = new System.Collections.ArrayList();
                    sNew = Sub.DuplicateSubsystem(U.NewContainerName, Exp, Imp);
                    // The two lists DuplicateSubsystem fills are passed to ReplaceTaskLinkIds.
                    if (!string.IsNullOrEmpty(sNew))
                        new ProjectTaskSet(Gv).ReplaceTaskLinkIds(Exp, Imp);
                }
                if (string.IsNullOrEmpty(sNew))
                    throw new InvalidOperationException("the copy was not made");
            }
            catch (Exception Exc)
            {
                CopyError = Exc;
            }

            List<string> NewTasks = new List<string>();
            List<string> NewSubsystems = new List<string>();
            if (IsProject)
            {
                if (string.IsNullOrEmpty(sNew))
                {
                    // If the copy returned no id, the new project is looked up by name: LIKE
                    // wildcards in the name are escaped, so "A_1" becomes "A[_]1%", and only a
                    // project not there before counts.
                    sNew = QueryIds(Gv, "SELECT CAST(GUID AS nvarchar(36)) FROM Projects WHERE Name LIKE ?",
                        new List<object> { U.NewContainerName.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]") + "%" })
                        .FirstOrDefault(g => !ProjectsBefore.Contains(g)) ?? "";
                }
                if (!string.IsNullOrEmpty(sNew))
                {
                    P.CreatedProjectIds.Add(sNew);
                    U.CreatedProjectId = sNew;
                    NewTasks = QueryIds(Gv, "SELECT CAST(GUID AS nvarchar(36)) FROM ProjectTasks WHERE ProjectID = ?",
                        new List<object> { sNew });
                    U.MadeSubprojects = QueryIds(Gv, "SELECT CAST(GUID AS nvarchar(36)) FROM Subsystems WHERE ProjectUID = ?",
                        new List<object> { sNew }).Count;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(sNew))
                {
                    // A new subproject is looked up by exact name within its project, and only one
                    // not there before counts.
                    sNew = QueryIds(Gv, "SELECT CAST(GUID AS nvarchar(36)) FROM Subsystems WHERE ProjectUID = ? AND Name = ?",
                        new List<object> { U.ProjectId, U.NewContainerName }).FirstOrDefault(g => !SubsBefore.Contains(g)) ?? "";
                }
                if (!string.IsNullOrEmpty(sNew))
                {
                    NewSubsystems = SubprojectTree(Gv, sNew);
                    NewTasks = QueryIds(Gv, "SELECT CAST(GUID AS nvarchar(36)) FROM ProjectTasks WHERE SubsystemID IN ("
                        + string.Join(",", NewSubsystems.Select(x => "?")) + ")", NewSubsystems.Cast<object>().ToList());
                    foreach (string s in NewSubsystems)
                    {
                        if (!P.CreatedSubprojectIds.Contains(s, StringComparer.OrdinalIgnoreCase))
                            P.CreatedSubprojectIds.Add(s);
                    }
                    U.MadeSubprojects = NewSubsystems.Count;
                }
            }
            // Every task of the new tree is recorded as created, once each.
            foreach (string s in NewTasks)
            {
                if (!P.CreatedIds.Contains(s, StringComparer.OrdinalIgnoreCase))
                    P.CreatedIds.Add(s);
            }
            U.MadeTasks = NewTasks.Count;

            if (CopyError != null)
                throw new InvalidOperationException("copying " + U.SourceName + " failed: " + CopyError.Message, CopyError);
            // The copy must hold as many tasks and subprojects as the preview counted; any other
            // number throws and rolls back.
            if (U.MadeTasks != U.ContainerTasks || U.MadeSubprojects != U.ContainerSubprojects)
                throw new InvalidOperationException("the copy holds " + U.MadeSubprojects + " subprojects and "
                    + U.MadeTasks + " tasks, not the " + U.ContainerSubprojects + " and " + U.ContainerTasks
                    + " the preview counted");

            HashSet<string> Copied = new HashSet<string>(NewTasks, StringComparer.OrdinalIgnoreCase);
            // Links to tasks outside the copy are dropped from both lists; a task is saved only
            // when its lists changed.
            foreach (string sTid in NewTasks)
            {
                ProjectTaskSet T = new ProjectTaskSet(Gv);
                if (T.QueryById(sTid) != 1)
                    throw new InvalidOperationException("a copied task was not saved");
                string sPred = T.GetValue("Predecessors");
                string sSucc = T.GetValue("Successors");
                string sPredK = KeepLinksWithin(sPred, Copied);
                string sSuccK = KeepLinksWithin(sSucc, Copied);
                if (sPredK == (sPred ?? "") && sSuccK == (sSucc ?? ""))
                    continue;
                T.sHistoryHint = "AI";
                T.SetValue("Predecessors", sPredK);
                T.SetValue("Successors", sSuccK);
                T.Update();
            }
            // The global project and subproject lists are reloaded; a failed reload is ignored.
            try
            {
                new BaseDataSet(Gv).GetGlobalProjectSet(true);
                new BaseDataSet(Gv).GetGlobalSubprojectSet(true);
            }
            catch (Exception) { }
        }
    }
}
