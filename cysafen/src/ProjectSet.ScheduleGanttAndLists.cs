/*
 * Adds scheduling, Gantt output, lookup and list-building helpers to the project record set. The
 * rescheduling methods chain together. MoveToFront moves this project's tasks into the next free
 * user time slots, then MoveIntersectingProjects walks every project whose date range overlaps and
 * moves their tasks too. It recurses through a shared list of handled project ids, so no project
 * is processed twice. Gantt output uses computed start and finish dates, and the finish
 * calculation reads the start cached by the start calculation, so the start must be computed
 * first. The other methods read the loaded "Projects" table or delegate to task, subproject and
 * script sets to fill drop-down lists, resolve names, and duplicate or delete records.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace cysafen
{

    public partial class ProjectSet : BaseDataSet
    {
        // property: CanLogTimeScriptID

        public string GetCanLogTimeScriptId()
        {
            // Returns the raw stored id, which is empty when no script is assigned;
            // SetCanLogTimeScriptId lists the inputs that clear it to empty.
            return GetValue("CanLogTimeScriptID");
        }

        public string GetCanLogTimeScriptName()
        {
            // Resolves the assigned script and returns its "Name" value, or an empty string when
            // the id does not resolve to a script set.
            string sCanLogTimeScriptId = GetValue("CanLogTimeScriptID");
            ScriptSet Script = GetScriptSet(sCanLogTimeScriptId, false);
            if (Script == null)
            {
                return "";
            }
            return Script.GetValue("Name");
        }

        public void SetCanLogTimeScriptId(object obj)
        {
            // A null argument leaves the stored value untouched. A TreeListItem supplies its Value
            // and a string is used as is. Any other type falls back to the value already stored,
            // so the call just rewrites the current id.
            if (obj == null)
            {
                return;
            }
            string sValue = GetValue("CanLogTimeScriptID");
            if (obj is TreeListItem)
            {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = (string)obj;
            }
            // A ScriptSet is built here only to read its "all" and "none" sentinel strings. Empty
            // input, either sentinel, or "none" in any case (such as "NONE") clears the id so no
            // script is assigned. Any other text is stored as the id.
            ScriptSet Script = new ScriptSet(GlobalVars);
            if (String.IsNullOrEmpty(sValue) || sValue == Script.sAllItems || sValue == Script.sNoItems ||
                String.Compare(sValue, "none", true) == 0)
            {
                SetValue("CanLogTimeScriptID", "");
            }
            else
            {
                SetValue("CanLogTimeScriptID", sValue);
            }
        }
        public void SetCanLogTimeScriptIdUpdate(object obj)
        {
            // The id is captured before and after the set so the script set is only looked up when
            // the id really changed. The comparison ignores case, so changing "abc" to "ABC"
            // triggers nothing further.
            string sOldCanLogTimeScriptID = GetValue("CanLogTimeScriptID");
            SetCanLogTimeScriptId(obj);
            string sNewCanLogTimeScriptID = GetValue("CanLogTimeScriptID");
            if (String.Compare(sOldCanLogTimeScriptID, sNewCanLogTimeScriptID, true) != 0)
            {
                // The script set for the new id is fetched with the false flag and the result is
                // discarded.
                _ = GetScriptSet(sNewCanLogTimeScriptID, false);
            }
        }
        public bool CheckCanLogTimeScript(out string sError, BaseDataSet RecordSet = null)
        {
            // Returns true, meaning the action is allowed, when no script id is set or the id does
            // not resolve to a script. Only an assigned script that is found can return false.
            sError = "";
            string sCanLogTimeScriptID = GetValue("CanLogTimeScriptID");
            if (String.IsNullOrEmpty(sCanLogTimeScriptID))
            {
                return true;
            }
            ScriptSet Script = GetScriptSet(sCanLogTimeScriptID, true);
            if (Script == null)
            {
                return true;
            }
            bool bResultOk = true;
            string sScriptName = Script.GetName();
            // Runs the script with empty arguments and passes the optional RecordSet through to
            // it. The script sets bResultOk and sError, and that boolean becomes the method's
            // result.
            Script.RunAsBoolResult("", "", out bResultOk, out sError, RecordSet);
            return (bResultOk);
        }
        /// <summary>
        /// Reschedules each task of this project, one at a time in query order (Order, then
        /// StartDate, then Name), into the next available user time slot. nProjectTasksMoved is a
        /// running total shared with callers across projects and only ever increases. Returns true
        /// only when at least one task moved; per-task errors are joined with line breaks into
        /// sError.
        /// </summary>
        public bool MoveTasksToNextAvailableUserTimeSlots(bool bFindUsersBySkill, string sExclusiveProjectId,
                                                          List<string> IgnoreUnavailableDatesById,
                                                          ref int nProjectTasksMoved, out string sResults, out string sError)
        {
            sResults = "No tasks were moved!";
            sError = "";
            ProjectTaskSet ProjTasks = new ProjectTaskSet(GlobalVars);
            // nMotNam is the number of matching task records. Zero or less skips to the error
            // return at the end of the method.
            int nMotNam = ProjTasks.QueryByValues("", GetGUID(), "", new DateTime(), new DateTime(), false, false,
                                    "ProjectTasks.[Order], ProjectTasks.StartDate, ProjectTasks.Name");
            if (nMotNam > 0)
            {
                DataTable Table = ProjTasks.Tables[ProjTasks.sDbTable];
                if (Table == null || Table.Rows.Count == 0)
                {
                    sError = "There were no project tasks suitable to move";
                    return false;
                }
                // In skill mode every task must have a skill and every skill must have users
                // before anything moves. If either check fails, its message is returned and no
                // task is moved.
                if (bFindUsersBySkill)
                {
                    if (!ProjTasks.CheckAllTasksHaveSkills(out string sMissingUsers))
                    {
                        sError = sMissingUsers;
                        return false;
                    }
                    if (!ProjTasks.CheckAllTasksHaveUsersForSkills(true, out sMissingUsers))
                    {
                        sError = sMissingUsers;
                        return false;
                    }
                }
                // With no list supplied, the list defaults to every task id of this project. A
                // supplied list is the caller's own object and is changed by the Remove calls
                // below.
                if (IgnoreUnavailableDatesById == null || IgnoreUnavailableDatesById.Count == 0)
                {
                    IgnoreUnavailableDatesById = ProjTasks.GetRecordIds();
                }
                int nTasksMoved = 0;
                string sErrorsMerged = "";
                foreach (DataRow row in Table.Rows)
                {
                    _ = row["Name"].ToString();
                    string sTaskId = row["GUID"].ToString();
                    // Each task is loaded as its own record set so it can move itself. Ids that
                    // fail to load are skipped without an error and stay in the list.
                    ProjectTaskSet Task = GetProjectTaskSet(sTaskId, true);
                    if (Task != null)
                    {
                        bool bMoved = Task.MoveToNextAvailableUserTimeSlot(IgnoreUnavailableDatesById, sExclusiveProjectId,
                                                                     bFindUsersBySkill, out _, out string sProjMoved, out string sMoveError);
                        if (bMoved)
                        {
                            nTasksMoved++;
                            nProjectTasksMoved++;
                        }
                        else if (!String.IsNullOrEmpty(sMoveError))
                        {
                            if (!String.IsNullOrEmpty(sErrorsMerged))
                            {
                                sErrorsMerged += "\r\n";
                            }
                            sErrorsMerged += sMoveError;
                        }
                        // Once a task is handled, its id is removed, so later tasks in the loop
                        // get a list without it. Example: tasks A, B, C with the default list [A,
                        // B, C] are moved with [A, B, C], then [B, C], then [C].
                        _ = IgnoreUnavailableDatesById.Remove(sTaskId);
                    }
                }
                sError = sErrorsMerged;
                return (nTasksMoved > 0);
            }
            // Reached when the query found no tasks for this project.
            sError = "This project was not moved. It has no project tasks, and this function can only move tasks at this time.";
            return false;
        }

        /// <summary>
        /// Moves this project's tasks to the earliest free slots, then moves the projects its date
        /// range overlaps, cascading outward. The counters are running totals passed by reference.
        /// The returned text reports only the tasks moved for this project, or the error text if
        /// that move fails.
        /// </summary>
        public string MoveToFront(bool bFindUsersBySkill, ref int nProjectsAffected, ref int nProjectTasksMoved)
        {
            string sOutcome = "No tasks were moved!";
            _ = GetName();
            ProjectTaskSet ProjTasks = new ProjectTaskSet(GlobalVars);
            if (ProjTasks.QueryByValues("", GetGUID(), "", new DateTime(), new DateTime(), true, false,
                                    "ProjectTasks.[Order], ProjectTasks.StartDate, ProjectTasks.Name") > 0)
            {
                // Taking the total before the move lets the difference give this project's share.
                // Example: a total of 4 before and 7 after adds one to nProjectsAffected, and the
                // outcome reads "Moved 3 task(s).".
                int nNumTasksMovedBefore = nProjectTasksMoved;
                string sResultsMerged = "";
                string sErrorsMerged = "";
                // This project's own GUID is passed as the exclusive project id with no ignore
                // list, so the move method builds its default list from this project's task ids. A
                // failure returns its errors at once and skips the intersecting projects.
                if (!MoveTasksToNextAvailableUserTimeSlots(bFindUsersBySkill, GetGUID(), null, ref nProjectTasksMoved,
                                                  out sResultsMerged, out sErrorsMerged))
                {
                    return sErrorsMerged;
                }
                if (nProjectTasksMoved > nNumTasksMovedBefore)
                {
                    nProjectsAffected++;
                }
                sOutcome = "Moved " + (nProjectTasksMoved - nNumTasksMovedBefore).ToString() + " task(s).";
                // This project's task ids are gathered so they can be subtracted from all tasks
                // dated within the next year.
                List<string>IgnoreUnavailableDatesById = ProjTasks.GetAllRecordIds();
                // all tasks scheduled within the next year
                ProjectTaskSet AllProjTasks = new ProjectTaskSet(GlobalVars);
                _ = AllProjTasks.QueryByValues("", "", "", DateTime.Now.Date, DateTime.Now.Date.AddYears(1), false, false,
                                        "ProjectTasks.[Order], ProjectTasks.StartDate, ProjectTasks.Name");
                // After the subtraction on the next line, the list holds only other projects'
                // tasks in the one-year window. It becomes the ignore list for every project moved
                // by the cascade.
                List<string> AllProjTasksIgnoreUnavailableDatesById = AllProjTasks.GetAllRecordIds();
                // return all task ids in AllTasksIgnoreUnavailableDatesById that are not in IgnoreUnavailableDatesById
                AllProjTasksIgnoreUnavailableDatesById = AllProjTasksIgnoreUnavailableDatesById.Except(IgnoreUnavailableDatesById).ToList();
                // Seeding the handled list with this project stops MoveIntersectingProjects from
                // moving it again when it appears among the overlapping projects. Propagation is
                // on, and the cascade's own results and errors are discarded, so they never reach
                // the returned text.
                List<string> MovedProjectIds = new List<string>();
                MovedProjectIds.Add(GetGUID());
                _ = MoveIntersectingProjects(bFindUsersBySkill, AllProjTasksIgnoreUnavailableDatesById, true, MovedProjectIds,
                                     ref nProjectsAffected, ref nProjectTasksMoved, out _, out _);
            }
            else
            {
                sOutcome = "This project was not moved. It has no project tasks, and this function can only move tasks at this time.";
            }
            return sOutcome;
        }
        public string MoveToBack()
        {
            // Places the project after the latest finish reported by QueryLatestFinish, but never
            // earlier than now, because Globals.MaxDate picks the later date. Example: a latest
            // finish last week moves the start to now; one next month moves it to that date.
            DateTime dtMostRecentlyCompletedTaskDate = DateTime.Now;
            ProjectTaskSet ProjTasks = new ProjectTaskSet(GlobalVars);
            ProjTasks.QueryLatestFinish(out dtMostRecentlyCompletedTaskDate);
            dtMostRecentlyCompletedTaskDate = Globals.MaxDate(dtMostRecentlyCompletedTaskDate, DateTime.Now);
            UIActionMoveToNewStartDate(dtMostRecentlyCompletedTaskDate);
            return ("Moved to: " + dtMostRecentlyCompletedTaskDate.ToShortDateString() + " " + dtMostRecentlyCompletedTaskDate.ToShortTimeString());
        }
        /// <summary>
        /// Moves the tasks of every project whose dates overlap this project's start-to-finish
        /// range. With bPropagate set, it repeats from each of those projects using that project's
        /// own range, so moves spread outward. MovedProjectIds is shared through the whole
        /// recursion and each id is added the first time it is handled, so every project is moved
        /// at most once and the recursion ends. Counters are cumulative and passed by reference.
        /// </summary>
        public bool MoveIntersectingProjects(bool bFindUsersBySkill, List<string> IgnoreUnavailableDatesById,
                                             bool bPropagate, List<string> MovedProjectIds,
                                             ref int nProjectsAffected, ref int nProjectTasksMoved,
                                             out string sResults, out string sError)
        {
            sResults = "";
            sError = "";
            DateTime dtStart = GetStartDate();
            DateTime dtFinish = GetFinishDate();
            // Without both dates from 1970 onward there is no range to intersect, so nothing moves
            // and false is returned.
            if (dtStart.Year < 1970 || dtFinish.Year < 1970)
            {
                return false;
            }
            ProjectSet ProjectSubSet = new ProjectSet(GlobalVars);
            // A query that finds no overlapping projects, or leaves no tables, also returns false.
            if (ProjectSubSet.QueryByStartAndFinishDates(dtStart, dtFinish, true) == 0 ||
                ProjectSubSet.Tables == null || ProjectSubSet.Tables.Count == 0)
            {
                return false;
            }
            List<string> ProjectIdsToPropagate = new List<string>();
            foreach (DataRow row in ProjectSubSet.Tables[ProjectSubSet.sDbTable].Rows)
            {
                _ = row["Name"].ToString();
                string sProjId = row["GUID"].ToString();
                // Projects already in the shared list, including the one the cascade started from,
                // are skipped.
                if (MovedProjectIds.IndexOf(sProjId) < 0)
                {
                    ProjectSet Project = GetProjectSet(sProjId, true);
                    if (Project != null)
                    {
                        int nNumTasksMovedBefore = nProjectTasksMoved;
                        // An empty exclusive project id is passed. Errors from one project are
                        // collected, separated by blank lines, without stopping the loop, so the
                        // remaining projects still move.
                        if (!Project.MoveTasksToNextAvailableUserTimeSlots(bFindUsersBySkill, "", IgnoreUnavailableDatesById,
                                                                  ref nProjectTasksMoved, out _, out string sProjError))
                        {
                            if (!String.IsNullOrEmpty(sError))
                            {
                                sError += "\r\n\r\n";
                            }
                            sError += sProjError;
                        }
                        // As in MoveToFront, the before-and-after difference of the running total
                        // decides whether this project counts as affected.
                        if (nProjectTasksMoved > nNumTasksMovedBefore)
                        {
                            nProjectsAffected++;
                        }
                        // Each handled project goes into the shared list, to block repeat visits
                        // anywhere in the recursion, and into the local list, so the recursion
                        // below starts from it.
                        if (MovedProjectIds.IndexOf(sProjId) < 0)
                        {
                            MovedProjectIds.Add(sProjId);
                        }
                        if (ProjectIdsToPropagate.IndexOf(sProjId) < 0)
                        {
                            ProjectIdsToPropagate.Add(sProjId);
                        }
                    }
                }
            }
            // The nested calls run only after the whole overlap loop, so every project overlapping
            // this one is marked handled before any nested range is searched.
            if (bPropagate && ProjectIdsToPropagate != null && ProjectIdsToPropagate.Count > 0)
            {
                foreach (string sProjId in ProjectIdsToPropagate)
                {
                    ProjectSet Project = GetProjectSet(sProjId, true);
                    if (Project != null)
                    {
                        bool bSubProjOk = Project.MoveIntersectingProjects(bFindUsersBySkill, IgnoreUnavailableDatesById, bPropagate, MovedProjectIds,
                                                                     ref nProjectsAffected, ref nProjectTasksMoved,
                                                                     out string sResultsMerged, out string sErrorMerged);
                        // A false result from any nested call stops the loop and returns false
                        // with that call's error text, replacing the errors gathered above. This
                        // includes the nested call's early returns for missing dates or no
                        // overlapping projects.
                        if (!bSubProjOk)
                        {
                            sError = sErrorMerged;
                            return false;
                        }
                    }
                }
            }
            // in case tasks were moved
            Reload();
            // Only the path that reaches the end reloads; the early false returns leave the loaded
            // data as it was.
            return true;
        }

        // property: AllowAiUpdates

        public void SetAllowAiUpdates(object obj)
        {
            // Takes input the same way as SetCanLogTimeScriptId: null changes nothing, a
            // TreeListItem gives its Value, a string is used directly, and anything else rewrites
            // the current value. Unlike the script setter, no sentinel values are cleared; the
            // text is stored as given.
            if (obj == null)
            {
                return;
            }
            string sValue = GetValue("AllowAiUpdates");
            if (obj is TreeListItem)
            {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = (string)obj;
            }
            SetValue("AllowAiUpdates", sValue);
        }
        public void SetAllowAiUpdatesUpdate(object obj)
        {
            _ = GetValueAsInt("AllowAiUpdates");
            SetAllowAiUpdates(obj);
            _ = GetValueAsInt("AllowAiUpdates");
        }

        // utility methods

        public override void CopyValuesFromRecordset(BaseDataSet SrcRecordset)
        {
            // Copies only ClientID, and only when the source is also a ProjectSet; null and other
            // source types are ignored.
            if (SrcRecordset == null)
            {
                return;
            }
            if (SrcRecordset is ProjectSet)
            {
                SetValue("ClientID", SrcRecordset.GetValue("ClientID"));
            }
        }
        public string BuildGanttValuesJsonString(bool bAddSummaryInfo = true)
        {
            // Serializes the whole GanttObject from GetGanttObject to JSON with Globals.ToJson.
            GanttObject Gantt = GetGanttObject();
            return Globals.ToJson(Gantt);
        }
        /// <summary>
        /// Builds one summary bar for the whole project. A BarColor with any nonzero red, green or
        /// blue channel replaces the project's own color. The default Color() value and pure black
        /// both have all channels at zero, so they keep the project color.
        /// </summary>
        public GanttObject GetGanttObject(Color BarColor = new Color())
        {
            // computed output data
            GanttObject Gantt = new GanttObject();
            string sProjName = GetName();
            if (String.IsNullOrEmpty(sProjName))
            {
                // A project without a name shows as "[No name]", so the bar always has a label.
                sProjName = "[No name]";
            }
            string sColor = GetObjectColorAsStringBase();
            if (BarColor.R != 0 || BarColor.G != 0 || BarColor.B != 0)
            {
                sColor = Globals.ColorToHexString(BarColor);
            }
            Gantt.GUID = GetGUID();
            Gantt.Name = sProjName;
            Gantt.ParentName = "";
            Gantt.Hours = GetQuotedDurationAsString();
            // CalendarDays is the fractional day span with two decimals; for example, 2.5 days
            // becomes "2.50".
            Gantt.CalendarDays = GetCalendarDurationDays().ToString("F2");
            // Start is computed before Finish because GetGanttComputedStartDate stores
            // GanttComputedStartDate, and GetGanttComputedFinishDate reads it to keep the finish
            // from falling before the start.
            Gantt.Start = GetGanttComputedStartDateAsString();
            Gantt.Finish = GetGanttComputedFinishDateAsString();
            Gantt.Percent = GetPercentComplete().ToString();
            Gantt.Summary = "true";
            Gantt.Milestone = "false";
            Gantt.DbTable = sDbTable;
            Gantt.HtmlColor = sColor;
            Gantt.Lane = "0";
            // The tooltip puts the name, hours with calendar days, start, finish and percent on
            // separate lines, for example "Build\r\n40 hrs (2.50 calendar days)\r\n...\r\n60%".
            Gantt.ToolTip = Gantt.Name + "\r\n" + Gantt.Hours + " hrs (" + Gantt.CalendarDays + " calendar days)\r\n" + Gantt.Start + "\r\n" + Gantt.Finish + "\r\n" + Gantt.Percent + "%";
            Gantt.DataType = GetType().ToString();
            Gantt.End = "";
            Gantt.IsCriticalPath = "false";
            Gantt.TotalFloat = "";
            Gantt.ResourceNames = "";
            Gantt.MilestonesJson = QueryGanttMilestonesAsJsonString();
            // Line breaks are replaced with text tokens so the tooltip travels as plain text. CRLF
            // pairs are replaced first so each pair becomes one [CRLF] token rather than [CR][LF];
            // lone CR and LF characters are handled after that.
            Gantt.ToolTip = Gantt.ToolTip.Replace("\r\n", "[CRLF]");
            Gantt.ToolTip = Gantt.ToolTip.Replace("\r", "[CR]");
            Gantt.ToolTip = Gantt.ToolTip.Replace("\n", "[LF]");
            GanttObject.NormalizeDates(Gantt); // add timezone
            return Gantt;
        }
        /// <summary>
        /// Derives the bar start from the project's own start date, replaced by the earliest task
        /// start when that is earlier. The current time is the fallback whenever no date from 1970
        /// onward is found. The result is also stored in GanttComputedStartDate for the finish
        /// calculation.
        /// </summary>
        public DateTime GetGanttComputedStartDate()
        {
            DateTime dtStart = GetStartDate();
            bool bGotDate = false;
            // A year before 1970 counts as no date throughout. When the project has no start and
            // the query over finish tasks without a start reports a date, the start falls back to
            // now.
            if (dtStart.Year < 1970)
            {
                // find the latest finish date in the manually entered tasks
                new ProjectTaskSet(GlobalVars).QueryCalculateLatestFromFinishTasksWithNoStart(GetGUID(), "",
                                                                                  out bGotDate, out DateTime dtLatestFinish);
                if (bGotDate)
                {
                    if (dtStart.Year < 1970 || dtStart > DateTime.Now)
                    {
                        dtStart = DateTime.Now;
                    }
                }
            }
            bGotDate = false;
            // iterate all the tasks to find the earliest start date
            new ProjectTaskSet(GlobalVars).QueryEarliestStart(GetGUID(), "", out bGotDate, out DateTime dtEarliestStart);
            if (bGotDate)
            {
                // An earlier task start wins. Example: a project start of 1 March with an earliest
                // task start of 20 February gives 20 February; a task starting 5 March leaves 1
                // March.
                if (dtEarliestStart < dtStart || dtStart.Year < 1970)
                {
                    dtStart = dtEarliestStart;
                }
            }
            if (dtStart.Year < 1970)
            {
                dtStart = DateTime.Now;
            }
            GanttComputedStartDate = dtStart;
            return dtStart;
        }
        public string GetGanttComputedStartDateAsString()
        {
            // Formats the date as the current culture's short date followed by 24-hour HH:mm:ss.
            // An empty string stands for a date before 1970.
            DateTime dtStart = GetGanttComputedStartDate();
            if (dtStart.Year < 1970)
            {
                return "";
            }
            return (dtStart.ToShortDateString() + " " + dtStart.ToString("HH:mm:ss"));
        }
        /// <summary>
        /// Derives the bar finish as the latest of the project finish, the cached start and the
        /// task finishes found by the queries below, with now as the fallback. It reads
        /// GanttComputedStartDate, so GetGanttComputedStartDate must run first; otherwise the field
        /// keeps whatever value it last held.
        /// </summary>
        public DateTime GetGanttComputedFinishDate()
        {
            DateTime dtProjFinish = GetFinishDate();
            if (GanttComputedStartDate > dtProjFinish)
            {
                dtProjFinish = GanttComputedStartDate;
            }
            bool bGotDate = false;
            new ProjectTaskSet(GlobalVars).QueryLatestFinish(GetGUID(), "", out bGotDate, out DateTime dtLatestFinish);
            if (bGotDate)
            {
                // found some finish tasks
                if (dtLatestFinish > dtProjFinish)
                {
                    dtProjFinish = dtLatestFinish;
                }
            }
            // The calculation over finish tasks without a start is tried first, and the one over
            // finish tasks with a start is used only when the first yields no date. Either result
            // can only push the finish later, never earlier.
            new ProjectTaskSet(GlobalVars).QueryCalculateLatestFromFinishTasksWithNoStart(GetGUID(), "",
                                                                              out bGotDate, out dtLatestFinish);
            if (bGotDate)
            {
                if (dtLatestFinish > dtProjFinish)
                {
                    dtProjFinish = dtLatestFinish;
                }
            }
            else
            {
                new ProjectTaskSet(GlobalVars).QueryCalculateLatestFromFinishTasksWithStart(GetGUID(), "",
                                                                                 out bGotDate, out dtLatestFinish);
                if (bGotDate)
                {
                    if (dtLatestFinish > dtProjFinish)
                    {
                        dtProjFinish = dtLatestFinish;
                    }
                }
            }
            // If no query produced a valid date, the finish falls back to now; the next check may
            // still raise it to the start.
            if (dtProjFinish.Year < 1970)
            {
                dtProjFinish = DateTime.Now;
            }
            // project finish snobly refuses to come before project start
            if (GanttComputedStartDate > dtProjFinish)
            {
                dtProjFinish = GanttComputedStartDate;
            }
            return dtProjFinish;
        }
        public string GetGanttComputedFinishDateAsString()
        {
            DateTime dtFinish = GetGanttComputedFinishDate();
            if (dtFinish.Year < 1970)
            {
                return "";
            }
            return (dtFinish.ToShortDateString() + " " + dtFinish.ToString("HH:mm:ss"));
        }
        public double GetCalendarDurationDays()
        {
            // Computing the start first also refreshes GanttComputedStartDate before the finish is
            // derived from it.
            DateTime dtStart = GetGanttComputedStartDate();
            if (dtStart.Year < 1970)
            {
                dtStart = DateTime.Now;
            }
            DateTime dtFinish = GetGanttComputedFinishDate();
            if (dtFinish.Year < 1970)
            {
                dtFinish = DateTime.Now;
            }
            dtFinish = Globals.MaxDate(dtStart, dtFinish); // can't go backwards in time
            // Both dates fall back to now and the finish is lifted to at least the start, so the
            // result is never negative. Example: a start of 1 March 08:00 and a finish of 3 March
            // 20:00 give 2.5.
            double nDurDays = (dtFinish - dtStart).TotalDays;
            return nDurDays;
        }
        public override DateTime GetEarliestStartDate()
        {
            // Uses the computed Gantt start, so calling this also updates GanttComputedStartDate.
            return GetGanttComputedStartDate();
        }
        public void ReCalcCriticalPath()
        {
            // A record without a GUID has no calculator to use, so nothing is computed.
            string sProjectId = GetGUID();
            if (String.IsNullOrEmpty(sProjectId))
            {
                return;
            }
            // ForceCompute is called on the calculator GlobalVars returns for this project id.
            GlobalVars.GetCriticalPathCalculator(sProjectId).ForceCompute();
        }

        public void SetBaseline()
        {
            string sProjectId = GetGUID();
            // The baseline is stored for this project's tasks together with the logged-in user's
            // id.
            string sCurUserId = GlobalVars.UserLogin.sUserId;
            ProjectTaskSet ProjTasks = new ProjectTaskSet(GlobalVars);
            ProjTasks.SetBaseline(sProjectId, sCurUserId);
        }
        public void ClearBaseline()
        {
            string sProjectId = GetGUID();
            ProjectTaskSet ProjTasks = new ProjectTaskSet(GlobalVars);
            // Clearing is delegated to the task set using this project's id.
            ProjTasks.ClearBaseline(sProjectId);
        }
        public string RestoreFromBaseline()
        {
            string sProjectId = GetGUID();
            ProjectTaskSet ProjTasks = new ProjectTaskSet(GlobalVars);
            // Returns whatever text the task set's restore produces for this project.
            return ProjTasks.RestoreFromBaseline(sProjectId);
        }
        public override List<TreeListItem> BuildTreeListSubitems(Boolean bAddAllOption, Boolean bAddNoneOption, int nShowActive)
        {
            // Lists this project's subprojects as a hierarchy starting from the root, which has an
            // empty parent id. An empty result returns null, so the All and None entries are added
            // only when subprojects exist.
            SubprojectSet SubSet = new SubprojectSet(GlobalVars);
            _ = SubSet.QueryByProject(GetGUID());
            List<TreeListItem> RetList = SubSet.AddHierarchicalTreeListItemsByParent("", null, 0, nShowActive);
            if (RetList == null || RetList.Count == 0)
            {
                return null;
            }
            if (bAddAllOption)
            {
                TreeListItem TreeListItem = new TreeListItem(SubSet.sAllItems, SubSet.sAllItems, GetImage(""), 0)
                {
                    NativeType = SubSet.sDbTable
                };
                RetList.Insert(0, TreeListItem);
            }
            // Both options insert at index 0, so with both set the order is None, then All, then
            // the subprojects.
            if (bAddNoneOption)
            {
                TreeListItem TreeListItem = new TreeListItem(SubSet.sNoItems, SubSet.sNoItems, GetImage(""), 0)
                {
                    NativeType = SubSet.sDbTable
                };
                RetList.Insert(0, TreeListItem);
            }
            return RetList;
        }
        /// <summary>
        /// Searches the loaded Projects table for a case-insensitive name match and returns the
        /// first matching GUID; "None" is searched as "[None]". When nothing matches and
        /// bSubstNoneProj is set, the "[None]" project's GUID is returned instead. The recursive
        /// call passes false, so this fallback happens at most once. A null result means no table
        /// or no match.
        /// </summary>
        public string FindProjectGuidByName(string sFindProject, bool bSubstNoneProj)
        {
            DataTable Table = Tables["Projects"];
            if (Table == null)
            {
                return null;
            }
            if (sFindProject == "None")
            {
                sFindProject = "[None]";
            }
            foreach (DataRow row in Table.Rows)
            {
                string sProjName = row["Name"].ToString();
                string sProjGUID = row["GUID"].ToString();
                if (String.Compare(sProjName, sFindProject, true) == 0)
                {
                    return sProjGUID;
                }
            }
            if (bSubstNoneProj && sFindProject != "[None]")
            {
                return FindProjectGuidByName("[None]", false);
            }
            return null;
        }

        public string FindProjectNameByGuid(string sProjectGuid)
        {
            DataTable Table = Tables["Projects"];
            if (Table == null)
            {
                return null;
            }
            foreach (DataRow row in Table.Rows)
            {
                string sProjName = row["Name"].ToString();
                string sProjGUID = row["GUID"].ToString();
                // Unlike the name search, this GUID comparison is case-sensitive. The first
                // match's name is returned, or null if none matches.
                if (String.Compare(sProjGUID, sProjectGuid, false) == 0)
                {
                    return sProjName;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills ProjectIds with the ids of active projects from the loaded Projects table for the
        /// given user. The list is left as it was when the global user set is unavailable. For a
        /// null or empty user id it is cleared and left empty.
        /// </summary>
        public void GetProjectsAvailableToUser(string sUserId, ArrayList ProjectIds)
        {
            UserSet GlobalUserSet = GetGlobalUserSet(false);
            if (GlobalUserSet == null)
            {
                return;
            }
            ProjectIds.Clear();
            if (sUserId == null || sUserId.Length == 0)
            {
                return;
            }
            // A user without the UR_USR_ASSIGN right gets every active project. For a user with
            // that right, a project is included when it has no org assignments, when an assigned
            // id equals the user id ignoring case, or when IsAncestorOfUser(sUserId, that id)
            // holds. The first hit adds the project once and stops checking.
            bool bIsRestrictedUser = !GlobalUserSet.HasRight(sUserId, UserSet.UR_USR_ASSIGN);
            DataTable Table = Tables["Projects"];
            if (Table == null)
            {
                return;
            }
            foreach (DataRow row in Table.Rows)
            {
                _ = row["Name"].ToString();
                string sProjId = row["GUID"].ToString();
                bool bProjActive = Globals.StringToBool(row["Active"].ToString());
                if (bProjActive)
                {
                    if (bIsRestrictedUser)
                    {
                        ProjectIds.Add(sProjId);
                    }
                    else
                    {
                        List<string> OrgList = new List<string>();
                        OrgObjectSet Objs = new OrgObjectSet(GlobalVars);
                        Objs.QueryObjectAssignments(sProjId, out OrgList);
                        int nOrgIdxCount = OrgList.Count;
                        if (nOrgIdxCount == 0)
                        {
                            ProjectIds.Add(sProjId);
                        }
                        else
                        {
                            for (int nOrgIdx = 0; nOrgIdx < nOrgIdxCount; nOrgIdx++)
                            {
                                string sOrgId = OrgList[nOrgIdx];
                                if (String.Compare(sUserId, sOrgId, true) == 0)
                                {
                                    ProjectIds.Add(sProjId);
                                    break;
                                }
                                if (GlobalUserSet.IsAncestorOfUser(sUserId, sOrgId))
                                {
                                    ProjectIds.Add(sProjId);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects a subproject and all its descendants into Clan: the given id first, then
        /// children depth-first, each child followed by its own descendants.
        /// </summary>
        public void GetClan(string sSuprojectId, ArrayList Clan, bool bIncludeInactive)
        {
            Clan.Add(sSuprojectId);
            GetClanChildren(sSuprojectId, Clan, bIncludeInactive);
        }

        private void GetClanChildren(string sParentSuprojectId, ArrayList Clan, bool bIncludeInactive)
        {
            // Reads the "Subsystems" table of the global subproject set and scans every row at
            // each level, matching ParentUID case-insensitively. An inactive subproject is skipped
            // together with its whole subtree unless bIncludeInactive is set, because recursion
            // continues only from added rows. The walk relies on the ParentUID links forming a
            // tree without cycles.
            DataTable Table = GetGlobalSubprojectSet(false).Tables["Subsystems"];
            if (Table == null)
            {
                return;
            }
            foreach (DataRow row in Table.Rows)
            {
                _ = row["Name"].ToString();
                _ = row["ProjectUID"].ToString();
                string sSuprojId = row["GUID"].ToString();
                string sParentId = row["ParentUID"].ToString();
                bool bProjActive = Globals.StringToBool(row["Active"].ToString().ToLower());
                if (bProjActive || bIncludeInactive)
                {
                    if (String.Compare(sParentId, sParentSuprojectId, true) == 0)
                    {
                        Clan.Add(sSuprojId);
                        GetClanChildren(sSuprojId, Clan, bIncludeInactive);
                    }
                }
            }

        }
        public string GetDepartmentName()
        {
            string sDeptName = "";
            // The department id is looked up in the user set and its "User" value is returned; an
            // id with no match gives an empty string.
            string sDeptId = GetValue("DepartmentID");
            UserSet Users = new UserSet(GlobalVars);
            if (Users.QueryById(sDeptId) != 0)
            {
                sDeptName = Users.GetValue("User");
            }
            return sDeptName;
        }

        public string GetPortfolioName()
        {
            string sPortfolioName = "";
            // ProjectTypeID holds the portfolio id; an id with no match gives an empty string.
            string sPortfolioId = GetValue("ProjectTypeID");
            PortfolioSet Portfolio = new PortfolioSet(GlobalVars);
            if (Portfolio.QueryById(sPortfolioId) != 0)
            {
                sPortfolioName = Portfolio.GetValue("Name");
            }
            return sPortfolioName;
        }

        public string GetAssemblyLineNames()
        {
            string sAssemblyLinesCommaSeparated = "";
            // AssemblyLineIDs is a comma-separated id list. Each id is resolved to a name, ids
            // without a name are skipped, and the remaining names are joined with ", ". Example:
            // "a,b,c" where b has no name gives "NameA, NameC"; an empty value gives an empty
            // string.
            string[] AssyIds = GetValue("AssemblyLineIDs").Split(new char[] { ',' });
            foreach (string sId in AssyIds)
            {
                AssemblyLineSet AssyLine = new AssemblyLineSet(GlobalVars);
                string sAssemblyLineName = AssyLine.QueryName(sId);
                if (!String.IsNullOrEmpty(sAssemblyLineName))
                {
                    if (!String.IsNullOrEmpty(sAssemblyLinesCommaSeparated))
                    {
                        sAssemblyLinesCommaSeparated += ", ";
                    }
                    sAssemblyLinesCommaSeparated += sAssemblyLineName;
                }
            }
            return sAssemblyLinesCommaSeparated;
        }

        /// <summary>
        /// Percent complete is not stored on the project; each call queries it from the project's
        /// tasks.
        /// </summary>
        public int GetPercentComplete()
        {
            return QueryComputePercentComplete();
        }

        public int QueryComputePercentComplete()
        {
            string sProjectId = GetGUID();
            return new ProjectTaskSet(GlobalVars).QueryComputePercentComplete(sProjectId, "");
        }
        public string QueryGanttMilestonesAsJsonString()
        {
            string sProjectId = GetGUID();
            return new ProjectTaskSet(GlobalVars).QueryGanttMilestonesAsJsonString(sProjectId, "");
        }

        public string GetPercentCompleteAsString()
        {
            return ((GetPercentComplete()).ToString() + "%");
        }

        public Image GetPercentStatusColumnImage()
        {
            int nPercent = GetPercentComplete();
            return (GetPercentStatusColumnImage(nPercent, false));
        }

        /// <summary>
        /// Computes a group total for a grid column from the rows in Table. Only rows that resolve
        /// to ProjectTaskSet records of this project count, each added once. "Percent_Property"
        /// returns the calculated percent as text such as "45%", "PercentStatus_Property" returns
        /// the matching status image, and any other property returns null.
        /// </summary>
        public override object GetGroupTotalValue(DataTable Table, string sProperty)
        {
            string sProjectGuid = GetGUID();
            List<BaseDataSet> RowRecords = new List<BaseDataSet>();
            foreach (DataRow Row in Table.Rows)
            {
                BaseDataSet RowRecordSet = GetRecordSetFromDataRow(Row);
                if (RowRecordSet != null && RowRecordSet is ProjectTaskSet ProjTask)
                {
                    string sProjId = ProjTask.GetProjectId();
                    if (String.Compare(sProjId, sProjectGuid, true) == 0 &&
                        RowRecords.IndexOf(ProjTask) < 0)
                    {
                        RowRecords.Add(ProjTask);
                    }
                }
            }
            ProjectTaskSet ProjTasks = new ProjectTaskSet(GlobalVars);
            switch (sProperty)
            {
                case "Percent_Property":
                    int nPercentComplete = ProjTasks.CalculatePercentComplete(RowRecords);
                    return (nPercentComplete.ToString() + "%");
                case "PercentStatus_Property":
                    nPercentComplete = ProjTasks.CalculatePercentComplete(RowRecords);
                    Image ret = GetPercentStatusColumnImage(nPercentComplete, false);
                    return (ret);
                default:
                    return (null);
            }
        }

        /// <summary>
        /// Appends one item per active project, in table order, after an optional "All projects"
        /// item with an empty value. A project counts as active when its Active text is "1" or
        /// "true" in any case.
        /// </summary>
        public void FillDropDownArrayList(ref ArrayList Items, bool bAddAllProjects)
        {
            DataTable ProjectsTable = Tables["Projects"];
            if (ProjectsTable == null)
            {
                return;
            }
            if (bAddAllProjects)
            {
                Items.Add(new TreeListItem("All projects", "", Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED)));
            }
            foreach (DataRow Row in ProjectsTable.Rows)
            {
                string sProjName = Row["Name"].ToString();
                string sProjGuid = Row["GUID"].ToString();
                string sProjActive = Row["Active"].ToString().ToLower();
                if (sProjActive == "1" || (String.Compare(sProjActive, "true", true) == 0))
                {
                    Items.Add(new TreeListItem(sProjName, sProjGuid, Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED)));
                }
            }
        }
        /// <summary>
        /// Builds a list in which projects sit under their portfolio headers.
        /// FillDropDownArrayListPortfolios adds the headers after the optional "All projects" item,
        /// and each active project with a portfolio is indented one level.
        /// </summary>
        public void FillDropDownArrayListByPortfolio(ref ArrayList Items, bool bAddAllProjects)
        {
            if (bAddAllProjects)
            {
                Items.Add(new TreeListItem("All projects", "", Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED)));
            }
            FillDropDownArrayListPortfolios(ref Items);
            DataTable ProjectsTable = Tables["Projects"];
            if (ProjectsTable == null)
            {
                return;
            }
            foreach (DataRow Row in ProjectsTable.Rows)
            {
                string sProjName = Row["Name"].ToString();
                string sProjGuid = Row["GUID"].ToString();
                string sPortfId = Row["ProjectTypeID"].ToString();
                string sProjActive = Row["Active"].ToString().ToLower();
                if (sProjActive == "1" || (String.Compare(sProjActive, "true", true) == 0))
                {
                    int nIndentLevel = 0;
                    if (sPortfId != null && sPortfId.Length > 0)
                    {
                        nIndentLevel = 1;
                    }
                    TreeListItem NewListItem = new TreeListItem(sProjName, sProjGuid, Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED), nIndentLevel);
                    int nInsertPos = -1;
                    int nNumItems = Items.Count;
                    for (int nItemIdx = 0; nItemIdx < nNumItems; nItemIdx++)
                    {
                        TreeListItem TreeListItem = (TreeListItem)Items[nItemIdx];
                        if (TreeListItem == null || TreeListItem.Value == null)
                        {
                            continue;
                        }
                        string sPortfIdTreeList = (string)TreeListItem.Value;
                        if (sPortfIdTreeList.Length == 0)
                        {
                            continue;
                        }
                        // A header matches when its value is PORTIDLISTPREFIX followed by the
                        // project's portfolio id, and the project goes directly after that header.
                        // Because each insert lands right after the header, projects in one
                        // portfolio end up in reverse table order: P1 then P2 gives header, P2,
                        // P1.
                        string sPortfIdTreeListNoPrefix = PORTIDLISTPREFIX + sPortfId;
                        if (sPortfIdTreeList != sPortfIdTreeListNoPrefix)
                        {
                            continue;
                        }
                        nInsertPos = nItemIdx + 1;
                        break;
                    }
                    // With no matching header, or when the matching header is the last item, the
                    // project is appended at the end. In the second case that still places it
                    // right after the header.
                    if (nInsertPos >= 0 && nInsertPos < Items.Count)
                    {
                        Items.Insert(nInsertPos, NewListItem);
                    }
                    else
                    {
                        Items.Add(NewListItem);
                    }
                }
            }
        }
        /// <summary>
        /// Works like the portfolio version, but a project may belong to several assembly lines
        /// listed in AssemblyLineIDs. The same item object is inserted after each header whose
        /// value is ASSYIDLISTPREFIX plus one of those ids. A project that matched no insert is
        /// appended once at the end.
        /// </summary>
        public void FillDropDownArrayListByAssemblyLine(ref ArrayList Items, bool bAddAllProjects)
        {
            if (bAddAllProjects)
            {
                Items.Add(new TreeListItem("All projects", "", Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED)));
            }
            FillDropDownArrayListAssemblyLines(ref Items);
            DataTable ProjectsTable = Tables["Projects"];
            if (ProjectsTable == null)
            {
                return;
            }
            foreach (DataRow Row in ProjectsTable.Rows)
            {
                string sProjName = Row["Name"].ToString();
                string sProjGuid = Row["GUID"].ToString();
                string sAssyIds = Row["AssemblyLineIDs"].ToString();
                string sProjActive = Row["Active"].ToString().ToLower();
                if (sProjActive == "1" || (String.Compare(sProjActive, "true", true) == 0))
                {
                    int nIndentLevel = 0;
                    if (sAssyIds != null && sAssyIds.Length > 0)
                    {
                        nIndentLevel = 1;
                    }
                    TreeListItem NewListItem = new TreeListItem(sProjName, sProjGuid, Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED), nIndentLevel);
                    bool bFoundAssyLine = false;
                    string[] AssyIds = sAssyIds.Split(new char[] { ',' });
                    foreach (string sAssyId in AssyIds)
                    {
                        int nInsertPos = -1;
                        int nNumItems = Items.Count;
                        for (int nItemIdx = 0; nItemIdx < nNumItems; nItemIdx++)
                        {
                            TreeListItem TreeListItem = (TreeListItem)Items[nItemIdx];
                            if (TreeListItem == null || TreeListItem.Value == null)
                            {
                                continue;
                            }
                            string sAssyIdTreeList = (string)TreeListItem.Value;
                            if (sAssyIdTreeList.Length == 0)
                            {
                                continue;
                            }
                            string sAssyIdTreeListNoPrefix = ASSYIDLISTPREFIX + sAssyId;
                            if (sAssyIdTreeList != sAssyIdTreeListNoPrefix)
                            {
                                continue;
                            }
                            nInsertPos = nItemIdx + 1;
                            break;
                        }
                        if (nInsertPos >= 0 && nInsertPos < Items.Count)
                        {
                            Items.Insert(nInsertPos, NewListItem);
                            bFoundAssyLine = true;
                        }
                    }
                    if (!bFoundAssyLine)
                    {
                        Items.Add(NewListItem);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the distinct non-empty ProjectTypeID values of the loaded table in first-seen
        /// order, or an empty list when the table is missing.
        /// </summary>
        private ArrayList GetPortfolioList()
        {
            ArrayList PortfListDistinct = new ArrayList();
            DataTable GlobalTable = Tables[sDbTable];
            if (GlobalTable == null)
            {
                return (PortfListDistinct);
            }
            foreach (DataRow row in GlobalTable.Rows)
            {
                string sPortfId = row["ProjectTypeID"].ToString();
                if (sPortfId != null && sPortfId.Length > 0)
                {
                    int nPortfIdx = PortfListDistinct.IndexOf(sPortfId);
                    if (nPortfIdx < 0)
                    {
                        _ = PortfListDistinct.Add(sPortfId);
                    }
                }
            }
            return (PortfListDistinct);
        }
        /// <summary>
        /// Returns the distinct assembly line ids from every row's comma-separated AssemblyLineIDs,
        /// in first-seen order. Splitting is on commas only, so any spaces around an id stay part
        /// of it.
        /// </summary>
        private ArrayList GetAssemblyLineList()
        {
            ArrayList PortfListDistinct = new ArrayList();
            DataTable GlobalTable = Tables[sDbTable];
            if (GlobalTable == null)
            {
                return (PortfListDistinct);
            }
            foreach (DataRow row in GlobalTable.Rows)
            {
                string sAssyIds = row["AssemblyLineIDs"].ToString();
                if (sAssyIds != null && sAssyIds.Length > 0)
                {
                    string[] AssyIds = sAssyIds.Split(new char[] { ',' });
                    foreach (string sId in AssyIds)
                    {
                        int nAssyIdx = PortfListDistinct.IndexOf(sId);
                        if (nAssyIdx < 0)
                        {
                            _ = PortfListDistinct.Add(sId);
                        }
                    }
                }
            }
            return (PortfListDistinct);
        }
        /// <summary>
        /// Suggests the next numbered name for a prefix. The number starts at 1000. Each name that
        /// starts with sPartialName has the prefix removed, the rest is converted with
        /// Globals.StringToLong, and a larger value becomes the new maximum. Example: "Job1005" and
        /// "Job1002" with prefix "Job" give "Job1006" and set nProjectNum to 1006. If nothing is
        /// larger, the result is "Job1001". An empty prefix matches every name.
        /// </summary>
        public string GetNextProjectName(string sPartialName, ref int nProjectNum)
        {
            nProjectNum = 1000;
            DataTable Table = Tables["Projects"];
            if (Table == null)
            {
                // Without a loaded table the base number is returned without the increment, for
                // example "Job1000".
                return ((sPartialName + nProjectNum));
            }
            // find the prefix
            foreach (DataRow row in Table.Rows)
            {
                string sProjName = row["Name"].ToString();
                if (sProjName.IndexOf(sPartialName) == 0)
                {
                    sProjName = sProjName.Remove(0, sPartialName.Length);
                    int nProjNum = Globals.StringToLong(sProjName);
                    if (nProjNum > nProjectNum)
                    {
                        nProjectNum = nProjNum;
                    }
                }
            }
            nProjectNum++;
            string sSuffix = nProjectNum.ToString();
            string sNewName = sPartialName + sSuffix;
            return (sNewName);
        }
        /// <summary>
        /// Renames only when the new name differs from the current one by more than case. An empty
        /// new name becomes the current name plus " - copy". The name is passed through
        /// QueryUniqueName, then stored and saved with Update.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sName = GetName();
            if (String.Compare(sName, sNewName, true) == 0)
            {
                return;
            }
            if (String.IsNullOrEmpty(sNewName))
            {
                sNewName = sName + " - copy";
            }
            sNewName = new ProjectSet(GlobalVars).QueryUniqueName(sNewName);
            SetValue("Name", sNewName);
            Update();
        }
        /// <summary>
        /// Copies this record as "&lt;name&gt; - copy" and returns the new project loaded by its
        /// id.
        /// </summary>
        public override BaseDataSet Duplicate()
        {
            string sNewRecordID = Duplicate(GetValue("GUID"), GetName() + " - copy");
            return GetProjectSet(sNewRecordID, false);
        }
        /// <summary>
        /// Copies a project and everything under it. Returns the new GUID, or an empty string when
        /// the source cannot be read or the new record has no row.
        /// </summary>
        public string Duplicate(string sRecordId, string sNewName)
        {
            // read the record
            ProjectSet Project = new ProjectSet(GlobalVars);
            _ = Project.QueryById(sRecordId);
            DataTable SrcTable = Project.Tables["Projects"];
            if (SrcTable == null || SrcTable.Rows.Count == 0)
            {
                return "";
            }
            string sProjName = Project.GetName();
            if (String.IsNullOrEmpty(sNewName))
            {
                sNewName = sProjName + " - copy";
            }
            // The name is made unique twice: first against the projects, then, once CreateRecord
            // has produced the new id, through BaseDataSet.QueryUniqueName with that id and this
            // table.
            sNewName = new ProjectSet(GlobalVars).QueryUniqueName(sNewName);
            // create a new one
            ProjectSet NewProject = new ProjectSet(GlobalVars);
            string sNewRecordID = NewProject.CreateRecord();
            DataTable DestTable = NewProject.Tables["Projects"];
            if (DestTable == null || DestTable.Rows.Count == 0)
            {
                return "";
            }
            DateTime dt = new DateTime();
            dt = DateTime.Now;
            string sCurrentDateTime = dt.ToShortDateString() + " " + dt.ToLongTimeString();
            BaseDataSet ProjectUniqueNameTest = new BaseDataSet(GlobalVars);
            sNewName = ProjectUniqueNameTest.QueryUniqueName(sNewName, sNewRecordID, sDbTable);
            // The whole source row is copied onto the new row, then the fields that must differ
            // are overwritten. GUID keeps the copy's own id, Name gets the unique name, both
            // timestamps are set to now, and Active is forced to true.
            DestTable.Rows[0].ItemArray = SrcTable.Rows[0].ItemArray;
            DestTable.Rows[0]["GUID"] = sNewRecordID;
            DestTable.Rows[0]["Name"] = sNewName;
            DestTable.Rows[0]["Created"] = sCurrentDateTime;
            DestTable.Rows[0]["Modified"] = sCurrentDateTime;
            NewProject.SetValue("Active", "true");
            NewProject.Update();
            // duplicate all subsystems and tasks related to this project
            ArrayList OldIdList = new ArrayList();
            // OldIdList and NewIdList are filled in parallel as tasks and subsystems are
            // duplicated, pairing each source id with its copy. ReplaceTaskLinkIds uses these
            // pairs to point copied links at the copies, so it must run after both duplications.
            ArrayList NewIdList = new ArrayList();
            ProjectTaskSet ProjTasks = new ProjectTaskSet(GlobalVars);
            ProjTasks.DuplicateProjectTasks(sRecordId, sNewRecordID, "", "", OldIdList, NewIdList);
            SubprojectSet Subsystems = new SubprojectSet(GlobalVars);
            Subsystems.DuplicateSubsystemsAndTasks(sRecordId, sNewRecordID, "", "", OldIdList, NewIdList);
            // fix references
            ProjTasks.ReplaceTaskLinkIds(OldIdList, NewIdList);
            // Once the copy exists, the global project set is requested with the true flag; the
            // returned value is not used.
            _ = GetGlobalProjectSet(true);
            return sNewRecordID;
        }
        public void CreateNewSubproject(string sNewName)
        {
            // An empty name creates nothing; otherwise the subproject is created under this
            // project with an empty parent id.
            SubprojectSet Subsys = new SubprojectSet(GlobalVars);
            if (String.IsNullOrEmpty(sNewName))
            {
                return;
            }
            Subsys.CreateNewSubproject(GetGUID(), "", sNewName);
        }
        /// <summary>
        /// Deletes the rows that reference this project in subprojects, project tasks, tasks,
        /// expenses, billing rates and org object assignments, matching each table's own key column
        /// (ProjectUID, ProjectID or ObjectID). Only then is the project record deleted, after
        /// which the global project set is requested with true.
        /// </summary>
        public override void DeleteRecordAndDependents()
        {
            string sProjectId = GetGUID();
            SubprojectSet Subsys = new SubprojectSet(GlobalVars);
            ProjectTaskSet ProjectTasks = new ProjectTaskSet(GlobalVars);
            TaskSet Tasks = new TaskSet(GlobalVars);
            ExpenseSet Exps = new ExpenseSet(GlobalVars);
            BillingRateSet Rates = new BillingRateSet(GlobalVars);
            OrgObjectSet Objs = new OrgObjectSet(GlobalVars);
            Subsys.DeleteAllRecordsById("ProjectUID", sProjectId);
            ProjectTasks.DeleteAllRecordsById("ProjectID", sProjectId);
            Tasks.DeleteAllRecordsById("ProjectID", sProjectId);
            Exps.DeleteAllRecordsById("ProjectUID", sProjectId);
            Rates.DeleteAllRecordsById("ProjectID", sProjectId);
            Objs.DeleteAllRecordsById("ObjectID", sProjectId);
            DeleteRecord();
            _ = GetGlobalProjectSet(true);
        }
    }
}
