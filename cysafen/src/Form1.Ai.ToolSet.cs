/*
 * Builds the rows that preview an assistant proposal before the user applies it, and refuses
 * changes that must not be made. For task edits, BuildProposalRow turns one write operation and
 * one task snapshot into a row with old text, new text and the value to write, and sets a
 * SkipReason when the task must stay as it is. RunDatasetRowChecks then re-checks, against live
 * data, the rows still marked to change. For whole-project moves, ProposeMoveProjects first
 * validates each move_project operation and runs the permission and data checks in
 * MoveProjectRefusal. It then works out the new start, asks AiProposalImpact for a predicted
 * outcome, and registers the finished proposal on the shared AiToolContext. OperationIndex on each
 * row points back to the operation it came from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using static cysafen.Globals;

namespace cysafen
{
    public static partial class AiToolSet
    {
        /// <summary>
        /// Fills the row from the op, then in three stages: the switch reads the current value as
        /// text (dates go to Curr instead), the date block works out old and new dates, and the
        /// else-if chain picks at most one SkipReason. The first matching reason wins, so
        /// structural refusals (summary, AI not allowed, completed) come before value checks. Names
        /// is a shared lookup also read by CurrentName and PersonName.
        /// </summary>
        private static AiProposalRow BuildProposalRow(AiToolContext ctx, WriteOp Op, AiWriteRowData R, Dictionary<string, string> Names)
        {
            AiProposalRow Row = new AiProposalRow
            {
                TaskId = R.Id, TaskName = R.Name, ProjectId = R.ProjectId, ProjectName = R.ProjectName,
                Property = Op.Prop.Name, OperationIndex = Op.Index, Modified = R.Modified,
                NewValue = Op.Value, NewText = Op.ValueText, AddDays = Op.AddDays
            };
            // Stays MinValue for properties that are not dates; later checks treat any year at or
            // before 1900 as "this task has no such date".
            DateTime Curr = DateTime.MinValue;

            switch (Op.Prop.Name)
            {
                // Invariant culture, so 50 shows as "50%" whatever the user's locale.
                case "PercentComplete": Row.OldText = R.Percent.ToString(CultureInfo.InvariantCulture) + "%"; break;
                case "StartDate": Curr = R.Start; break;
                case "FinishDate": Curr = R.Finish; break;
                case "DueDate": Curr = R.Due; break;
                // "0.##" keeps at most two decimals and drops trailing zeros: 8 shows "8 h", 7.5
                // shows "7.5 h", 7.456 shows "7.46 h".
                case "PlannedHours": Row.OldText = R.PlannedHours.ToString("0.##", CultureInfo.InvariantCulture) + " h"; break;
                case "Billable": Row.OldText = R.Billable ? "Yes" : "No"; break;
                case "Completed": Row.OldText = R.Completed ? "Yes" : "No"; break;
                // The cut to MaxText characters plus "..." is for display only; the equality check
                // further down compares the full description.
                case "Description": Row.OldText = R.Description.Length == 0 ? "(empty)" : R.Description.Length > MaxText ? R.Description.Substring(0, MaxText) + "..." : R.Description; break;
                case "Name": Row.OldText = R.Name; break;
                case "Status": Row.OldText = R.Status.Length == 0 ? "(empty)" : R.Status; break;
                // Category and subproject ids are shown as names looked up by CurrentName in the
                // given table.
                case "CategoryId": Row.OldText = CurrentName(ctx, "Categories", R.CategoryId, Names); break;
                case "SubprojectId": Row.OldText = CurrentName(ctx, "Subsystems", R.SubprojectId, Names); break;
            }
            // Set mode keeps the old time of day when there was an old date: a start at 09:00 set
            // to day D becomes D at 09:00; with no old date it becomes D at midnight.
            if (Op.Prop.IsDate && Op.Mode == "set")
            {
                Row.SetDate = Op.SetDate;
                // Without a usable old date, the old text is "(none)" rather than a 0001 or 1900
                // date.
                Row.OldText = Curr.Year > 1900 ? Curr.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "(none)";
                Row.NewText = Op.SetDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                Row.NewValue = Op.SetDate + (Curr.Year > 1900 ? Curr.TimeOfDay : TimeSpan.Zero);
            }
            else if (Op.Prop.IsDate && Curr.Year > 1900)
            {
                // Adjust mode runs only with an old date and shifts it by Op.AddDays, keeping the
                // time; AddDays -3 moves it three days earlier.
                Row.OldText = Curr.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                Row.NewText = Curr.AddDays(Op.AddDays).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                Row.NewValue = Curr.AddDays(Op.AddDays);
            }

            // "no date" is chosen only when none of the following structural reasons applies, so a
            // summary or completed task reports that reason instead.
            if (Op.Prop.IsDate && Op.Mode == "adjust" && Curr.Year <= 1900 && !R.Summary && !R.NeverAllowAi && (!R.Completed || Op.Prop.AllowOnCompleted)) Row.SkipReason = "no date";
            else if (R.Summary) Row.SkipReason = "summary task";
            else if (R.NeverAllowAi) Row.SkipReason = "project does not allow AI updates";
            else if (R.Completed && !Op.Prop.AllowOnCompleted) Row.SkipReason = "task is completed";
            else if (Op.Prop.Name == "PercentComplete")
            {
                // A non-empty AdjMode makes the new percent relative to the current one via
                // AdjustPercent with the add and multiply parts; otherwise Op.Value is the
                // absolute percent.
                int NewPercent = Op.AdjMode.Length > 0 ? AiProposalApply.AdjustPercent(R.Percent, Op.AdjMode, Op.AdjAdd, Op.AdjMul) : (int)Op.Value;
                Row.AdjMode = Op.AdjMode; Row.AdjAdd = Op.AdjAdd; Row.AdjMul = Op.AdjMul;
                Row.NewText = NewPercent.ToString(CultureInfo.InvariantCulture) + "%"; Row.NewValue = NewPercent;
                // Percent is refused on a task with no logged actual hours, and the result must
                // lie in 1..100, so a result of 0 is refused too.
                if (R.ActualHours <= 0) Row.SkipReason = "no actual work";
                else if (NewPercent < 1 || NewPercent > 100) Row.SkipReason = "result out of range";
                else if (R.Percent == NewPercent) Row.SkipReason = "already at that value";
            }
            else if (Op.Prop.IsDate && Op.Mode == "set") { if (Curr.Year > 1900 && Curr.Date == Op.SetDate.Date) Row.SkipReason = "already at that value"; }
            else if (Op.Prop.Name == "PlannedHours")
            {
                // Planned hours follow the same pattern as percent: relative through AdjustHours
                // when AdjMode is set, absolute from Op.Value otherwise.
                double NewHours = Op.AdjMode.Length > 0 ? AiProposalApply.AdjustHours(R.PlannedHours, Op.AdjMode, Op.AdjAdd, Op.AdjMul) : (double)Op.Value;
                Row.AdjMode = Op.AdjMode; Row.AdjAdd = Op.AdjAdd; Row.AdjMul = Op.AdjMul;
                Row.NewText = NewHours.ToString("0.##", CultureInfo.InvariantCulture) + " h"; Row.NewValue = NewHours;
                // Hours must stay above zero and not drop below ActualHours. The 0.000000001
                // margin lets a value equal to the logged hours pass despite floating-point noise.
                // The 0.000001 margin treats 8 and 8.0000001 as the same value.
                if (NewHours <= 0) Row.SkipReason = "result out of range";
                else if (NewHours < R.ActualHours - 0.000000001) Row.SkipReason = "less than the hours already logged";
                else if (Math.Abs(R.PlannedHours - NewHours) < 0.000001) Row.SkipReason = "already at that value";
            }
            else if (Op.Prop.Name == "Completed") { if (R.Completed == Op.BoolValue) Row.SkipReason = "already at that value"; }
            else if (Op.Prop.Name == "Description") { Row.NewText = (string)Op.Value; if (string.Equals(R.Description, (string)Op.Value, StringComparison.Ordinal)) Row.SkipReason = "already at that value"; }
            else if (Op.Prop.Name == "Name") { if (string.Equals(R.Name, (string)Op.Value, StringComparison.Ordinal)) Row.SkipReason = "already at that value"; }
            else if (Op.Prop.Name == "Status") { if (string.Equals(R.Status, (string)Op.Value, StringComparison.Ordinal)) Row.SkipReason = "already at that value"; }
            else if (Op.Prop.Name == "Assignment")
            {
                // Person ids are compared without regard to case throughout this block.
                StringComparer Eq = StringComparer.OrdinalIgnoreCase;
                List<string> Cur = R.AssignedIds;
                // Set replaces the list, add unions with the current ids without duplicates, and
                // any other mode removes the given ids. With Cur {a,b}: add {B,c} gives {a,b,c};
                // remove {A} gives {b}.
                List<string> Next = Op.Mode == "set" ? Op.Ids.ToList() : Op.Mode == "add" ? Cur.Union(Op.Ids, Eq).ToList() : Cur.Where(c => !Op.Ids.Contains(c, Eq)).ToList();
                // Turns a list of ids into person names through PersonName, joined with ", ".
                Func<List<string>, string> Label = l => string.Join(", ", l.Select(i => PersonName(ctx, Op, i, Names)));
                // An empty current list reads "(everyone)", an empty result "(nobody)"; an empty
                // result is refused below.
                Row.OldText = Cur.Count == 0 ? "(everyone)" : Label(Cur);
                Row.NewText = Next.Count == 0 ? "(nobody)" : Label(Next);
                // NewValue holds the names joined by a bare comma, while AssignOldIds and
                // AssignNewIds keep the ids themselves.
                Row.NewValue = string.Join(",", Next.Select(i => PersonName(ctx, Op, i, Names)));
                Row.AssignOldIds = Cur.ToList(); Row.AssignNewIds = Next.ToList();
                // Drop holds the people this change would remove, used for the logged-time check
                // at the end of the chain.
                List<string> Drop = Cur.Except(Next, Eq).ToList();
                // First match wins. A Names entry "R|" + id with value "0" marks a login name that
                // is not unique. An entry "L|" + task id + "|" + person id marks time logged on
                // this task, and such a person cannot be dropped.
                if (R.HasAssignPerc) Row.SkipReason = "assigned by percentage; edit the assignment in the grid";
                else if (Op.Mode == "remove" && !Op.Ids.Any(i => Cur.Contains(i, Eq))) Row.SkipReason = "not assigned directly";
                else if (Op.Mode == "add" && Op.Ids.All(i => Cur.Contains(i, Eq))) Row.SkipReason = "already assigned";
                else if (Op.Mode == "set" && Cur.Count == Next.Count && !Cur.Except(Next, Eq).Any()) Row.SkipReason = "already at that value";
                else if (Next.Count == 0) Row.SkipReason = "would leave the task unassigned to everyone";
                else if (Next.Any(i => Names.ContainsKey("R|" + i) && Names["R|" + i] == "0")) Row.SkipReason = "an assignee's login name is not unique; edit the assignment in the grid";
                else if (Drop.Any(i => Names.ContainsKey("L|" + R.Id + "|" + i))) Row.SkipReason = "an assignee has logged time";
            }
            else if (Op.Prop.Name == "Billable") { if (R.Billable == Op.BoolValue) Row.SkipReason = "already at that value"; }
            else if (Op.Prop.Name == "CategoryId") { if (string.Equals(R.CategoryId, (string)Op.Value, StringComparison.OrdinalIgnoreCase)) Row.SkipReason = "already at that value"; }
            else if (Op.Prop.Name == "SubprojectId")
            {
                // A subproject that already matches is reported first; otherwise
                // Op.TargetProjectId must equal the task's own project, ignoring case.
                if (string.Equals(R.SubprojectId, (string)Op.Value, StringComparison.OrdinalIgnoreCase)) Row.SkipReason = "already at that value";
                else if (!string.Equals(Op.TargetProjectId, R.ProjectId, StringComparison.OrdinalIgnoreCase)) Row.SkipReason = "subproject belongs to another project";
            }
            return Row;
        }

        /// <summary>
        /// Runs only when TurnGv is present; each row still set to change is looked up again. A
        /// task that no longer matches exactly one record is marked "no longer exists"; otherwise
        /// DatasetSkipReason may give a reason. On a missing TurnGv or any exception, a warning
        /// says the rest is checked at Apply, and reasons already set stay set.
        /// </summary>
        private static void RunDatasetRowChecks(AiToolContext ctx, AiProposal P, List<WriteOp> Ops)
        {
            GlobalVars gvLive = ctx.TurnGv; if (gvLive == null) { P.Warnings.Add("Some checks are made when you click Apply."); return; }
            try
            {
                foreach (AiProposalRow R in P.Rows.Where(r => r.WillChange))
                {
                    // OperationIndex indexes Ops, so Ops must be the same list, in the same order,
                    // that built the rows.
                    WriteOp Op = Ops[R.OperationIndex];
                    ProjectTaskSet Set = new ProjectTaskSet(gvLive);
                    if (Set.QueryById(R.TaskId) != 1) { R.SkipReason = "no longer exists"; }
                    else { string DataReason = AiProposalApply.DatasetSkipReason(gvLive, Set, Op.Prop, R); if (DataReason.Length > 0) R.SkipReason = DataReason; }
                }
            }
            catch (Exception) { P.Warnings.Add("Some checks are made when you click Apply."); }
        }

        /// <summary>
        /// True only for a dictionary whose "op" value, trimmed and lowercased, is "move_project";
        /// a non-dictionary or null gives false.
        /// </summary>
        private static bool IsMoveProjectOp(object o)
        {
            Dictionary<string, object> D = o as Dictionary<string, object>;
            return D != null && Str(D, "op").Trim().ToLowerInvariant() == "move_project";
        }

        internal static string MoveProjectHelp()
        {
            // The rules stated here match the checks in ProposeMoveProjects: exactly one of days,
            // new_start or after_project_id, gap_days only with after_project_id, and a proposal
            // of its own.
            return "move_project: args {\"project_id\":id, and exactly one of \"days\":whole number (negative = earlier), \"new_start\":\"yyyy-MM-dd\", \"after_project_id\":id (starts when that project's last task finishes; optional \"gap_days\")}; moves every task of the project and the tasks linked to them, completed tasks too; no scope, property or value; a proposal of its own; needs an administrator. A request to move several projects \"before\" or \"after\" another does not say the order or whether they may overlap: ask the user one question (ask_user) first, then give one move_project per project, with after_project_id where one must follow another";
        }

        /// The reason a project cannot be moved here, as a sentence for the model to pass on, or the empty string when it can
        internal static string MoveProjectRefusal(AiToolContext ctx, string sProjectId, bool bDays, out string sName)
        {
            // sName is set only once the project row has been read, so an early "not found" leaves
            // it empty.
            sName = "";
            // The visibility filter comes first, so a project hidden from this user gets the same
            // "not found" as a missing one.
            if (!VisibleEntityIds(ctx, "Projects", new List<string> { sProjectId }).Contains(sProjectId)) return "The project was not found. Use an id from find_entities.";
            DataTable Tab = Exec(ctx, "SELECT Name, ISNULL(Active, 0) AS a, ISNULL(AllowAiUpdates, 0) AS ai, ISNULL(CAST(ManagerID AS nvarchar(36)), '') AS mg FROM Projects WHERE GUID = ?", new List<object> { sProjectId });
            if (Tab.Rows.Count == 0) return "The project was not found. Use an id from find_entities.";
            sName = Convert.ToString(Tab.Rows[0]["Name"]);
            string Ref = "The project \"" + sName + "\" ";
            // Checks run in order and return the first failure. NULL Active counts as 0
            // (inactive); AllowAiUpdates must be exactly 2 to refuse, and NULL becomes 0 and
            // passes.
            if (Convert.ToInt32(Tab.Rows[0]["a"], CultureInfo.InvariantCulture) == 0) return Ref + "is inactive and cannot be moved here. Tell the user to make it active or move it in the grid.";
            if (Convert.ToInt32(Tab.Rows[0]["ai"], CultureInfo.InvariantCulture) == 2) return "This project does not allow AI updates. Tell the user to move it in the grid.";
            string ManagerId = Convert.ToString(Tab.Rows[0]["mg"]);
            // Without UR_PROJ_EDIT_MGR, a user may move only projects with no manager or managed
            // by themselves.
            if (!ctx.HasRight(UserSet.UR_PROJ_EDIT_MGR) && ManagerId.Length > 0 && !string.Equals(ManagerId, ctx.UserId, StringComparison.OrdinalIgnoreCase))
                return Ref + "is managed by another manager, and this user does not hold the right \"" + UserSet.UR_NAME_PROJ_EDIT_MGR + "\". Tell the user to move it in the grid.";
            DataTable TaskTab = Exec(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g FROM ProjectTasks WHERE ProjectID = ?", new List<object> { sProjectId });
            // Every task id is read so the count can be compared with MaxSnapshotRows and the ids
            // passed on for the visibility check.
            if (TaskTab.Rows.Count > MaxSnapshotRows) return Ref + "has " + TaskTab.Rows.Count.ToString() + " tasks, more than the " + MaxSnapshotRows.ToString() + " the assistant can change safely. Tell the user to move it in the grid.";
            List<string> TaskIds = TaskTab.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["g"])).ToList();
            // A move shifts every task, so one task filtered out by VisibleProjectTaskIds is
            // enough to refuse.
            if (VisibleProjectTaskIds(ctx, TaskIds).Count != TaskIds.Count) return "Some tasks of this project are hidden from this user, and a move shifts every task. Tell the user to move it in the grid.";
            // Links that reach another project's task would be moved too, and Undo does not take that back, so the move is refused
            DateTime Before; HashSet<string> Linked;
            // A null result from LoadDateTasks leaves this check passed; only a non-null result
            // with a non-empty Linked set refuses.
            if (AiProposalImpact.LoadDateTasks(ctx, sProjectId, out Before, out Linked) != null && Linked.Count > 0) return Ref + "has links to tasks of another project, which a move would shift too and Undo could not restore. Tell the user to move it in the grid.";
            // Only "days" counts from the old start; new_start and after_project_id give an
            // absolute date and skip this check.
            if (bDays && !HasRealOldStart(ctx, sProjectId)) return Ref + "has no start date to move from, so \"days\" would count from the moment of Apply. Ask the user for a new start date (new_start) or a project it should follow (after_project_id).";
            return "";
        }

        /// True when one new-start date can be worked out for the project, as the grid computes starts from tasks with earlier work
        private static bool HasRealOldStart(AiToolContext ctx, string sProjectId)
        {
            // A stored start in 1970 or later is enough. Otherwise the earliest task start must be
            // found, and either no latest date from finish-only tasks was found or that earliest
            // start lies before the current clock.
            ProjectSet Project = new ProjectSet(ctx.gv);
            if (Project.QueryById(sProjectId) != 1) return false;
            if (Project.GetStartDate().Year >= 1970) return true;
            ProjectTaskSet Tasks = new ProjectTaskSet(ctx.gv);
            bool Finish, Earliest; DateTime FinishUtc, EarliestUtc;
            Tasks.QueryCalculateLatestFromFinishTasksWithNoStart(sProjectId, "", out Finish, out FinishUtc);
            Tasks.QueryEarliestStart(sProjectId, "", out Earliest, out EarliestUtc);
            return Earliest && (!Finish || !(EarliestUtc >= DateTime.Now));
        }

        /// A fingerprint of the project's tasks (their count and latest change), for the proposal store to catch changes made after the snapshot
        internal static string MoveStamp(AiToolContext ctx, string sProjectId)
        {
            // Gives "count|ticks of latest Modified"; a project with no tasks gives a NULL maximum
            // and so "0|".
            DataTable Tab = Exec(ctx, "SELECT COUNT(*) AS n, MAX(Modified) AS m FROM ProjectTasks WHERE ProjectID = ?", new List<object> { sProjectId });
            if (Tab.Rows.Count == 0) return "0|";
            return Convert.ToString(Tab.Rows[0]["n"], CultureInfo.InvariantCulture) + "|" + (Tab.Rows[0]["m"] == DBNull.Value ? "" : Convert.ToDateTime(Tab.Rows[0]["m"]).Ticks.ToString(CultureInfo.InvariantCulture));
        }

        /// The date a move applies. A new start given as a bare date keeps the time of day of the old start.
        internal static DateTime EffectiveMoveStart(DateTime OldStart, DateTime NewStart)
        {
            // A new start exactly at midnight counts as a bare date: old start at 08:30, new start
            // D 00:00 gives D 08:30; a new start with its own time is kept as given.
            return NewStart.TimeOfDay == TimeSpan.Zero ? NewStart.Date + OldStart.TimeOfDay : NewStart;
        }

        /// <summary>
        /// Parsing through an invariant string accepts 10, "10" and "10.0" and also negatives. It
        /// rejects null, text, 2.5 and anything beyond MaxMoveDays either way, throwing an
        /// AiToolError prefixed with the operation path.
        /// </summary>
        private static int WholeNumber(object o, string sAt, string sName)
        {
            double D;
            // "10.0" counts as 10
            if (o == null || !double.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out D) || D != Math.Floor(D) || Math.Abs(D) > MaxMoveDays)
                throw new AiToolError(sAt + sName + " must be a whole number of days, at most " + MaxMoveDays.ToString() + " either way.");
            // The bound already checked keeps this cast in int range.
            return (int)D;
        }

        /// <summary>
        /// The same 1970 floor as the move check, so pre-1970 placeholder dates read "(none)".
        /// </summary>
        private static string DayText(DateTime d) { return d.Year >= 1970 ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "(none)"; }

        /// Proposes moving whole projects; anything the user may not move is refused
        private static object ProposeMoveProjects(AiToolContext ctx, List<object> RawOps, string sArgs, Stopwatch Watch)
        {
            // All checks that need no data run before anything is read: no mixed op kinds, the
            // edit refusal reworded for moves, and at most 5 projects.
            if (RawOps.Any(o => !IsMoveProjectOp(o))) throw new AiToolError("move_project goes in a proposal of its own. Propose the other changes in a separate call after the user has applied this one.");
            string Locked = EntityEditRefusal(ctx);
            if (Locked.Length > 0) throw new AiToolError(Locked.Replace("Editing projects and subprojects needs", "Moving a project needs").Replace("make this change", "move the project"));
            if (RawOps.Count > 5) throw new AiToolError("One proposal moves at most 5 projects. Propose the rest in a separate call after the user has applied this one.");

            AiProposal P = new AiProposal { Handle = NewProposalHandle(), Arguments = sArgs, OperationCount = RawOps.Count, ProjectMove = true };
            // Moved rejects a project named twice and also tells whether a followed project was
            // moved earlier in this list.
            HashSet<string> Moved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A project already moved in this proposal, by the date it is now predicted to finish, so a later one can follow after it
            Dictionary<string, DateTime> NewStarts = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            UserSet SmartProject = new ProjectSet(ctx.gv).GetGlobalUserSet(false);
            // AutoDates decides whether the row text shows the predicted project start and finish
            // or keeps the old finish; it requires a global user set and UF_PROJ_NO_UPDDATES not
            // held for the first admin user.
            bool AutoDates = SmartProject != null && !SmartProject.HasFeature(new UserSet(ctx.gv).QueryFirstAdminUserId(), UF_PROJ_NO_UPDDATES, true);
            // Projects whose dates could not be calculated
            int Undated = 0;

            // Any failure throws an AiToolError and stops the whole call, so a proposal is only
            // stored once every operation passed.
            for (int i = 0; i < RawOps.Count; i++)
            {
                Dictionary<string, object> O = (Dictionary<string, object>)RawOps[i];
                string At = "operations[" + i.ToString() + "]: ";
                Dictionary<string, object> A = IsGiven(O, "args") ? O["args"] as Dictionary<string, object> : null;
                if (A == null) throw new AiToolError(At + "move_project needs args: {\"project_id\":id and one of \"days\", \"new_start\", \"after_project_id\"}.");
                string ProjectId = Str(A, "project_id").Trim();
                if (!GuidRx.IsMatch(ProjectId)) throw new AiToolError(At + "project_id must be an id, not a name. Call find_entities with the name first.");
                bool WantedDays = IsMeaningful(A, "days");
                bool WantedDate = IsMeaningful(A, "new_start");
                bool WantedAfter = IsMeaningful(A, "after_project_id");
                if ((WantedDays ? 1 : 0) + (WantedDate ? 1 : 0) + (WantedAfter ? 1 : 0) != 1) throw new AiToolError(At + "give exactly one of days, new_start or after_project_id.");
                if (IsMeaningful(A, "gap_days") && !WantedAfter) throw new AiToolError(At + "gap_days goes with after_project_id.");
                // Added to Moved before the refusal checks, so a repeated id is reported as a
                // duplicate even if the project would also be refused.
                if (!Moved.Add(ProjectId)) throw new AiToolError(At + "two operations move the same project. Put each project in one operation.");

                string Name;
                // WantedDays is passed on so the missing-start refusal applies only to a move by
                // days.
                string Refused = MoveProjectRefusal(ctx, ProjectId, WantedDays, out Name);
                if (Refused.Length > 0) throw new AiToolError(At + Refused);
                ProjectSet Project = new ProjectSet(ctx.gv);
                if (Project.QueryById(ProjectId) != 1) throw new AiToolError(At + "The project was not found. Use an id from find_entities.");
                // The Gantt-computed start is the base for days and supplies the time of day kept
                // by EffectiveMoveStart.
                DateTime OldStart = Project.GetGanttComputedStartDate();
                DateTime StoredStart; string Mode;
                if (WantedDays)
                {
                    int Days = WholeNumber(A["days"], At, "days");
                    if (Days == 0) throw new AiToolError(At + "days is 0: nothing to move.");
                    // Days keep the time of day: a 09:00 start moved by 14 lands 14 days later at
                    // 09:00.
                    StoredStart = OldStart.AddDays(Days); Mode = "days";
                }
                else if (WantedDate)
                {
                    DateTime Wanted;
                    if (!DateTime.TryParseExact(Str(A, "new_start").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out Wanted)) throw new AiToolError(At + "new_start needs a date like 2026-03-31.");
                    // Stored at midnight so EffectiveMoveStart adds the old start's time back.
                    StoredStart = Wanted.Date; Mode = "date";
                }
                else
                {
                    string AfterId = Str(A, "after_project_id").Trim();
                    if (!GuidRx.IsMatch(AfterId)) throw new AiToolError(At + "after_project_id must be an id, not a name. Call find_entities with the name first.");
                    if (string.Equals(AfterId, ProjectId, StringComparison.OrdinalIgnoreCase)) throw new AiToolError(At + "a project cannot start after itself.");
                    if (!VisibleEntityIds(ctx, "Projects", new List<string> { AfterId }).Contains(AfterId)) throw new AiToolError(At + "The project to follow was not found. Use an id from find_entities.");
                    int Gap = IsMeaningful(A, "gap_days") ? WholeNumber(A["gap_days"], At, "gap_days") : 0;
                    DateTime AfterUtc; bool Found;
                    // A project moved earlier in this list is followed from its predicted finish;
                    // one moved without a prediction is refused; any other is read from the
                    // database as its latest task finish.
                    if (!NewStarts.TryGetValue(AfterId, out AfterUtc))
                    {
                        if (Moved.Contains(AfterId)) throw new AiToolError(At + "the finish of the project to follow could not be worked out after its own move, so it cannot be followed in the same proposal. Propose it in two steps.");
                        new ProjectTaskSet(ctx.gv).QueryLatestFinish(AfterId, "", out Found, out AfterUtc);
                        if (!Found) throw new AiToolError(At + "the project to follow has no task finish date, so there is nothing to start after.");
                    }
                    // The finish is taken as a user-zone day, so a project finishing at 17:00 on
                    // day F with gap_days 2 gives a start on F+2; gap 0 starts the same day it
                    // finishes.
                    DateTime After = ctx.ToUserZone(AfterUtc); After = After.Date;
                    StoredStart = After.AddDays(Gap); Mode = "after";
                }
                // The same 1970 floor as DayText, applied to all three modes.
                if (StoredStart.Year < 1970) throw new AiToolError(At + "the new start would be before 1970.");

                DateTime UserNewStart = EffectiveMoveStart(OldStart, StoredStart);
                // The project's own Modified time goes on the row, or MinValue when the row or
                // value is missing.
                DataTable TimeTab = Exec(ctx, "SELECT Modified AS m FROM Projects WHERE GUID = ?", new List<object> { ProjectId });
                AiProposalRow R = new AiProposalRow
                {
                    Entity = "Projects", TaskId = ProjectId, TaskName = Name, ProjectId = ProjectId, ProjectName = Name,
                    Property = "Move", NewValue = UserNewStart, SetDate = UserNewStart,
                    Modified = TimeTab.Rows.Count == 0 || TimeTab.Rows[0]["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(TimeTab.Rows[0]["m"]),
                    OperationIndex = i, MoveOldStart = OldStart, MoveMode = Mode, MoveStamp = MoveStamp(ctx, ProjectId)
                };
                bool PredictionSaidDueDates;
                // A null or declined prediction leaves the counts unknown; the row then counts as
                // Undated and shows start dates only.
                AiDateResult Prediction = AiProposalImpact.PredictProjectMove(ctx, ProjectId, OldStart, UserNewStart, out PredictionSaidDueDates);
                DateTime OldFinish = Project.GetFinishDate();
                if (Prediction != null && !Prediction.Declined)
                {
                    R.MoveCounted = true;
                    R.MoveDirect = Prediction.DirectMoved; R.MoveCascade = Prediction.CascadeMoved; R.MoveCompleted = Prediction.CompletedMoved; R.MoveUndated = Prediction.UndatedStarted;
                    // Records the predicted finish so a later operation in this loop can follow
                    // this project.
                    if (Prediction.FinishAfter > DateTime.MinValue) NewStarts[ProjectId] = Prediction.FinishAfter;
                    // Where this database keeps the project's own dates as they are, the row keeps them too
                    DateTime NewStart = Prediction.Saved.Values.Select(v => v["StartDate"]).OfType<DateTime>().Where(d => d.Year > 2000).DefaultIfEmpty(DateTime.MinValue).Min();
                    DateTime NewStartAt = AutoDates && NewStart > DateTime.MinValue ? ctx.ToUserZone(NewStart) : UserNewStart;
                    DateTime NewFinishAt = AutoDates && Prediction.FinishAfter > DateTime.MinValue ? ctx.ToUserZone(Prediction.FinishAfter) : OldFinish;
                    // The old finish comes from the prediction when given, otherwise from the
                    // stored project finish.
                    DateTime OldFinishAt = Prediction.FinishBefore > DateTime.MinValue ? ctx.ToUserZone(Prediction.FinishBefore) : OldFinish;
                    R.OldText = "start " + DayText(OldStart) + ", finish " + DayText(OldFinishAt);
                    R.NewText = "start " + DayText(NewStartAt) + ", finish " + DayText(NewFinishAt);
                }
                else { Undated++; R.OldText = "start " + DayText(OldStart); R.NewText = "start " + DayText(UserNewStart); }
                // A move that lands on the current start, time included, is kept as a row but
                // skipped.
                if (UserNewStart == OldStart) R.SkipReason = "already starts then";
                P.Rows.Add(R);
            }

            P.Description = RawOps.Count == 1 ? "Move project" : "Move projects";
            // With no row left to change, a "Refused" event is logged and the result is returned
            // without storing the proposal.
            if (P.WillChange == 0)
            {
                ctx.AddProposalEvent(new AiProposalEvent { Kind = "Refused", Operations = RawOps.Count, Matched = P.Matched, Skipped = P.Skipped, Detail = "nothing would change", Arguments = sArgs });
                return ProposalResult(P, "Nothing would change, so there is nothing for the user to apply. ", false);
            }
            List<AiProposalRow> Changing = P.Rows.Where(r => r.WillChange).ToList();
            // Direct already includes the cascaded tasks, so "(N of them through links)" is part
            // of that total, not extra.
            int Direct = Changing.Sum(r => r.MoveDirect + r.MoveCascade);
            int Cascade = Changing.Sum(r => r.MoveCascade);
            int Completed = Changing.Sum(r => r.MoveCompleted);
            int Decl = Changing.Sum(r => r.MoveUndated);
            // When any project could not be predicted, the summed counts would be incomplete, so
            // the text gives no numbers.
            string Effect = Undated > 0
                ? "This will move every task of " + Changing.Count.ToString() + " project" + (Changing.Count == 1 ? "" : "s") + ", completed tasks too, and the tasks the links carry along with them."
                : "This will move " + Direct.ToString() + " task" + (Direct == 1 ? "" : "s") + " in " + Changing.Count.ToString() + " project" + (Changing.Count == 1 ? "" : "s")
                  + " (" + Cascade.ToString() + " of them through links), completed tasks included" + (Completed > 0 ? " (" + Completed.ToString() + " completed)" : "") + ".";
            // A move always asks for confirmation, and the Undo warning is cleared.
            P.NeedsConfirm = true;
            P.ConfirmText = Effect + " Apply the change?";
            P.UndoWarning = "";
            P.Warnings.Add("A move shifts the start of every task that has no predecessor and, through the links, the tasks after them; completed tasks move too. The project's start, finish and the quoted cost and hours are then recalculated from its tasks as the app's own move does" + (AutoDates ? "" : " (this database keeps the project dates as they are)") + ".");
            if (Decl > 0) P.Warnings.Add(Decl.ToString() + " task" + (Decl == 1 ? " has" : "s have") + " no start date and will get one.");
            if (Undated > 0) P.Warnings.Add("The dates of " + (Undated == 1 ? "one project" : Undated.ToString() + " projects") + " could not be calculated, so the counts for " + (Undated == 1 ? "it are" : "them are") + " not given; the move itself is the app's own.");
            // Read before the counter goes up: true when an earlier propose call ran in this turn,
            // whose proposal this one replaces.
            bool Replaced = ctx.TurnProposeCalls > 0;
            ctx.AddProposal(P);
            ctx.TurnProposeCalls++;
            ctx.AddProposalEvent(new AiProposalEvent { Kind = "Proposed", Number = P.Number, Operations = RawOps.Count, Matched = P.Matched, Changed = P.WillChange, Skipped = P.Skipped, ElapsedMs = (int)Watch.ElapsedMilliseconds, Arguments = sArgs });
            return ProposalResult(P, Replaced ? "This replaces your earlier proposal in this turn; the user sees only this one. " : "", true);
        }
    }
}
