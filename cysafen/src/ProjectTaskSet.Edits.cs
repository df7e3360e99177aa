/*
 * Edits a project task record and keeps its dates, duration and progress fields consistent with
 * each other and with linked tasks. Each *Update setter follows the same chain: write raw fields
 * through the *NoUpdate setters, rederive the other date with CalcStartDate and CalcFinishDate,
 * recompute costs, save with Update, and then push the change along task links and up to the
 * project's start and finish. The CalcStartDate, CalcFinishDate and CalcDueDate codes are shared
 * state that decide which date is entered by hand and which is derived. Any date before 1970,
 * including the default DateTime, counts as "no date" and is stored as null.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace cysafen
{
    public partial class ProjectTaskSet : BaseDataSet
    {

        /// <summary>
        /// Runs only for a new record when display options are given. A "Projects" filter value
        /// becomes the task's project, the name is made unique, and progress, cost and link fields
        /// are cleared so the new record does not keep the values it was started from.
        /// </summary>
        public override void UIActionPrepareForEdit(BaseDisplayOptions DisplayOptions, bool bNewRecord, out string sDisplayUIMsg)
        {
            sDisplayUIMsg = "";
            if (bNewRecord && DisplayOptions != null)
            {
                string sFilterDb;
                string sFilterDescription;
                DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, false, out sFilterDb, out sFilterDescription);
                // An empty filter leaves the project id as it is.
                string sProjectFilter = DisplayOptions.GetFilterValue("Projects");
                if (!string.IsNullOrEmpty(sProjectFilter))
                {
                    SetProjectIdUpdate(sProjectFilter);
                }
                // QueryUniqueName receives the current name as the base, so the unique name is
                // derived from it.
                string sNewName = GetName();
                sNewName = QueryUniqueName(sNewName);
                SetName(sNewName);
                ResetNewRecordValues();
            }
        }

        /// <summary>
        /// Zeroes progress, cost and identity fields so the record can be saved as a fresh task.
        /// The derived remaining duration and cost values are recomputed last because they depend
        /// on the fields cleared above.
        /// </summary>
        public override void ResetNewRecordValues()
        {
            SetDescription("");
            SetValue("AssignedByID", "");
            // The *NoUpdate setters only write the field, so nothing is saved or propagated while
            // the record is being reset.
            SetActualWorkNoUpdate(0);
            SetRemainingDurationNoUpdate(0);
            SetPercentCompleteNoUpdate(0);
            SetValue("CostSalaryActual", "0");
            SetValue("CostClientActual", "0");
            SetValue("CostSalaryRemain", "0");
            SetValue("CostClientRemain", "0");
            SetValue("MaterialCost", "0");
            SetValue("ActualMaterialCost", "0");
            SetValue("RemainMaterialCost", "0");
            SetValue("MaterialCost", "0");
            SetValue("Completed", "0");
            SetValue("PSTaskID", "0");
            SetValue("MSTaskID", "0");
            SetValue("ExternalID", "");
            // Clearing ID and the other identifiers keeps the new record from pointing at the
            // source task's external links.
            SetValue("ID", "");
            SetValue("ForumID", "");
            SetValue(BaseDataSet.COL_ATTACHMENTS, "");
            SetValue("History", "");
            SetValue("YTDActual", "0");

            // This runs after ActualWork and RemainingDuration are zeroed, so it starts from those
            // values.
            UpdateRemainingDuration();
            UpdateCostValues();
        }


        /// <summary>
        /// Shifts the whole task, keeping its length. The finish moves by the same offset as the
        /// start. For example, moving a start from Monday 08:00 to Wednesday 08:00 moves a Friday
        /// 17:00 finish to Sunday 17:00. The project's overall start and finish are refreshed last.
        /// </summary>
        public override void UIActionMoveToNewStartDate(DateTime NewStart)
        {
            string sTaskName = GetValue("Name");
            string sTaskGUID = GetValue("GUID");
            string sProjectID = GetValue("ProjectID");
            DateTime OldStart = GetStartDate();
            bool bMilestone = IsMilestone();
            bool bSummary = IsSummary();
            DateTime OldFinish;
            // The default DateTime (year 1) stays in place when the stored finish is not a valid
            // date, and the year check below then skips the finish shift.
            OldFinish = new DateTime();
            string sFinishDate = GetValue("FinishDate");
            if (Globals.IsValidDate(sFinishDate))
            {
                OldFinish = Globals.StringToDateTime(sFinishDate);
            }
            // A target before 1970 would be stored as "no date", so the move is ignored.
            if (NewStart.Year < 1970)
            {
                return;
            }
            // A date with no time of day, such as a date picked from a calendar, is placed at
            // 08:00 as the start of the working day.
            if (NewStart.Hour == 0)
            {
                NewStart = new DateTime(NewStart.Year, NewStart.Month, NewStart.Day, 8, 0, 0, 0);
            }
            ArrayList UpdatedSuccessors = new ArrayList();
            // This already recalculates and propagates to linked tasks. The finish shift below
            // comes after it.
            SetStartDateUpdate(NewStart, ref UpdatedSuccessors);
            if (OldFinish.Year > 1970)
            {
                // OldStart was read before the move, so Difference is the full offset of the
                // start.
                TimeSpan Difference = NewStart - OldStart;
                DateTime NewFinish = OldFinish + Difference;
                SetFinishDateUpdate(NewFinish);
                CalcStartDate();
                CalcFinishDate();
            }
            // A milestone that is not a summary has zero length, so its finish is pinned to the
            // start, its duration is set to zero, and the record is saved again.
            if (bMilestone && !bSummary)
            {
                DateTime NewFinish = GetStartDate();
                SetFinishDateNoUpdate(NewFinish);
                SetDurationNoUpdate(0);
                UpdatePercentComplete();
                UpdateCostValues();
                Update();
            }
            ProjectSet TaskProjectSet = new ProjectSet(GlobalVars);
            TaskProjectSet.QueryUpdateProjectStartFinish(sProjectID);
        }

        /// <summary>
        /// Moves only the start and keeps the finish, so the duration is recalculated from the
        /// assigned user's schedule between the new start and the old finish. A summary task is
        /// moved as a whole instead.
        /// </summary>
        public override void UIActionMoveStartDateOnly(DateTime NewStart)
        {
            string sTaskName = GetValue("Name");
            string sTaskGUID = GetValue("GUID");
            string sProjectID = GetValue("ProjectID");
            DateTime OldStart = GetStartDate();
            DateTime OldFinish = GetFinishDate();
            double dDuration = GetDuration();
            bool bMilestone = IsMilestone();
            if (IsSummary())
            {
                UIActionMoveToNewStartDate(NewStart);
                return;
            }
            // A start dragged past the finish pulls the finish forward with it, so the finish is
            // never before the start.
            DateTime NewFinish = OldFinish;
            if (NewFinish < NewStart)
            {
                NewFinish = NewStart;
            }
            ScheduleSet UserScheduleSet = new ScheduleSet(GlobalVars);
            // The hours are taken between NewStart and OldFinish, not the clamped finish. A start
            // past the old finish gives a non-positive span, and the Max below turns it into 0.
            double NewDuration = UserScheduleSet.GetScheduledHours(GetUserLoginId(), NewStart, OldFinish);
            NewDuration = Math.Max(NewDuration, 0);
            if (NewStart == NewFinish)
            {
                NewDuration = 0;
            }
            // A zero-hour task collapses to a point, so its finish equals its start.
            if (NewDuration == 0)
            {
                NewFinish = NewStart;
            }
            // The fields are written directly and saved once with Update. This avoids the cascades
            // that the *Update setters would trigger for each field.
            SetStartDateNoUpdate(NewStart);
            SetFinishDateNoUpdate(NewFinish);
            SetDurationNoUpdate(NewDuration);
            SetRemainingFromDurationAndActualNoUpdate();
            UpdatePercentComplete();
            UpdateCostValues();
            Update();

            ArrayList UpdatedDependents = new ArrayList();
            ProjectTaskSet TaskProjectSet = new ProjectTaskSet(GlobalVars);
            // A CalcStartDate of 0 means the start is entered, so the change flows forward to
            // successors. Otherwise the start is derived from the finish, and the change flows
            // back to predecessors.
            if (GetCalcStartDate() == 0)
            {
                TaskProjectSet.UpdateSuccessorDatesFromPredecessor(this, true, ref UpdatedDependents);
            }
            else
            {
                TaskProjectSet.UpdatePredecessorDatesFromSuccessor(this, true, ref UpdatedDependents);
            }

            ProjectSet TaskProjectSetInstance = new ProjectSet(GlobalVars);
            TaskProjectSetInstance.QueryUpdateProjectStartFinish(sProjectID);
        }

        /// <summary>
        /// Moves only the finish and keeps the start. The new length comes from the user's
        /// scheduled hours between the start and the new finish. Linked tasks and the project dates
        /// are updated afterwards.
        /// </summary>
        public override void UIActionMoveEndDateOnly(DateTime NewFinish)
        {
            string sTaskName = GetValue("Name");
            string sTaskGUID = GetValue("GUID");
            string sProjectID = GetValue("ProjectID");
            DateTime OldStart = GetStartDate();
            DateTime OldFinish = GetFinishDate();
            double OldDuration = GetDuration();
            bool bMilestone = IsMilestone();
            if (NewFinish < OldStart)
            {
                NewFinish = OldStart;
            }
            if (NewFinish.Year > 1970)
            {
                // Midnight, or the 23:59:59 end of a day, means the whole day was picked, so the
                // finish is set to 17:00, the end of the working day. For example, 2024-03-08
                // 00:00 becomes 17:00 on that day.
                if ((NewFinish.Hour == 0) || ((NewFinish.Hour == 23) && (NewFinish.Minute == 59) && (NewFinish.Second == 59)))
                {
                    NewFinish = new DateTime(NewFinish.Year, NewFinish.Month, NewFinish.Day, 17, 0, 0, 0);
                }
            }
            // A summary task's finish is not edited directly, so this returns after the
            // normalising above without writing anything.
            if (IsSummary())
            {
                return;
            }
            ScheduleSet UserScheduleSet = new ScheduleSet(GlobalVars);
            double NewDuration = UserScheduleSet.GetScheduledHours(GetUserLoginId(), OldStart, NewFinish);
            NewDuration = Math.Max(NewDuration, 0);
            // A finish at or before the start gives a zero-length task that ends at its start.
            if (NewFinish <= OldStart)
            {
                NewDuration = 0;
                NewFinish = OldStart;
            }
            // SetDurationUpdate recalculates, saves and propagates with the new duration. It may
            // derive its own finish date, so the exact requested finish is written over it next.
            SetDurationUpdate(NewDuration);
            DateTime PostDurationFinishDate = GetFinishDate();
            SetFinishDateNoUpdate(NewFinish);
            SetRemainingFromDurationAndActualNoUpdate();
            UpdatePercentComplete();
            UpdateCostValues();
            Update();

            ArrayList UpdatedDependents = new ArrayList();
            ProjectTaskSet TaskProjectSet = new ProjectTaskSet(GlobalVars);
            if (GetCalcStartDate() == 0)
            {
                TaskProjectSet.UpdateSuccessorDatesFromPredecessor(this, true, ref UpdatedDependents);
            }
            else
            {
                TaskProjectSet.UpdatePredecessorDatesFromSuccessor(this, true, ref UpdatedDependents);
            }

            ProjectSet TaskProjectSetInstance = new ProjectSet(GlobalVars);
            TaskProjectSetInstance.QueryUpdateProjectStartFinish(sProjectID);
        }

        /// <summary>
        /// Shifts every root task, meaning one with no predecessors that is not a summary, by the
        /// same offset. Dependent tasks follow through the propagation in SetStartDateUpdate.
        /// </summary>
        public void AddOffsetToAllStartDates(TimeSpan StartDateOffset, DateTime SummaryStartDate)
        {
            //Get all tasks with no predecessors and move them, also their successors (will trickle down the project)
            if ((Tables == null) || (Tables.Count == 0)) return;
            DataTable TasksTable = Tables[sDbTable];
            if (TasksTable == null) return;
            if (TasksTable.Rows.Count == 0) return;
            // Each row is loaded as its own task set by GUID, so the link and summary checks and
            // the save act on that task rather than on this set.
            foreach (DataRow TaskRow in TasksTable.Rows)
            {
                string sTaskGuid = TaskRow["GUID"].ToString();
                string sTaskName = TaskRow["Name"].ToString();
                ProjectTaskSet TaskSet = GetProjectTaskSet(sTaskGuid, true);
                if (TaskSet == null) continue;
                if (TaskSet.HasPredecessors()) continue;
                if (TaskSet.IsSummary()) continue;
                DateTime Start = TaskSet.GetStartDate();
                // A root task with no start is first placed at SummaryStartDate, and the offset is
                // then added. For example, an undated task with a one-day offset lands one day
                // after SummaryStartDate.
                if (Start.Year < 1970)
                {
                    Start = SummaryStartDate;
                }
                Start += StartDateOffset;
                TaskSet.SetStartDateUpdate(Start);
                TaskSet.Update();
            }
        }
        /// <summary>
        /// Returns the display value for a grid column. Time-period columns are computed instead of
        /// read from the record.
        /// </summary>
        public string UIActionGetValue(string sDbColumn)
        {
            if (IsTimePeriodColumn(sDbColumn))
            {
                // The query used for this always gives the text "0.00" after parsing the period
                // dates.
                return QueryTimePeriodHours(sDbColumn);
            }
            return GetValue(sDbColumn);
        }

        /// <summary>
        /// Applies one grid cell edit and reports through sUpdatedRecordId the GUID of the record
        /// that changed. When the grid supplies a row recordset, that recordset receives the value
        /// and is saved instead of this one.
        /// </summary>
        public override void UIActionSetGridValue(RecordsetGridDisplayOptions Options, BaseDataSet RowRecordset, string sDbColumn, object OldValue, object NewValue, out string sUpdatedRecordId)
        {
            sUpdatedRecordId = GetGUID();
            string sNewValue = NewValue.ToString();
            // Time-period cells go through their own handler and are not written as a record
            // property. The out id then stays this task's GUID.
            if (IsTimePeriodColumn(sDbColumn))
            {
                CheckSetTimePeriodHours(sDbColumn, sNewValue);
                return;
            }
            if (RowRecordset != null)
            {
                RowRecordset.SetPropertyObjectValue(sDbColumn, NewValue);
                RowRecordset.Update();
                sUpdatedRecordId = RowRecordset.GetGUID();
            }
            else
            {
                SetPropertyObjectValue(sDbColumn, NewValue);
                Update();
                sUpdatedRecordId = GetGUID();
            }
        }

        /// <summary>
        /// Parses the period dates from the column name and returns early when they cannot be
        /// parsed. The hours are then converted to a number but are not stored anywhere.
        /// </summary>
        private void CheckSetTimePeriodHours(string sDbColumn, string sValue)
        {
            DateTime BeginningDate;
            DateTime EndingDate;
            BeginningDate = new DateTime();
            EndingDate = new DateTime();
            if (!ParseTimePeriodDates(sDbColumn, out BeginningDate, out EndingDate))
            {
                return;
            }
            double dNewHours = Globals.StringToDouble(sValue);
        }

        /// <summary>
        /// The parse result is ignored, and the same fixed value is returned for every period
        /// column.
        /// </summary>
        private string QueryTimePeriodHours(string sDbColumn)
        {
            DateTime BeginningDate;
            DateTime EndingDate;
            BeginningDate = new DateTime();
            EndingDate = new DateTime();
            ParseTimePeriodDates(sDbColumn, out BeginningDate, out EndingDate);
            return "0.00";
        }

        public override void SetName(string sNewName)
        {
            SetValue("Name", sNewName);
        }

        /// <summary>
        /// Accepts either plain text or a multiline text property. Any other type, including null,
        /// leaves the description unchanged.
        /// </summary>
        public void SetDescription(object obj)
        {
            string sDescription;
            if (obj is string)
            {
                sDescription = obj as string;
                SetValue("Description", sDescription);
                return;
            }
            if (obj is MultilineRecordsetTextProperty)
            {
                MultilineRecordsetTextProperty TextProperty = obj as MultilineRecordsetTextProperty;
                sDescription = TextProperty.GetValue();
                SetValue("Description", sDescription);
                return;
            }
        }

        /// <summary>
        /// For tasks, notes and description are the same field, so both accessors go through
        /// "Description".
        /// </summary>
        public override void SetNotes(object obj)
        {
            SetDescription(obj);
        }

        public override string GetNotes()
        {
            return GetValue("Description");
        }

        /// <summary>
        /// The date is saved as culture-formatted text, short date plus long time. A year before
        /// 1970 clears the field to null, and the getters read that back as the default DateTime.
        /// </summary>
        public override void SetStartDateNoUpdate(DateTime Time)
        {
            if (Time.Year < 1970)
            {
                SetValue("StartDate", null);
                return;
            }
            string sTime = Time.ToShortDateString() + " " + Time.ToLongTimeString();
            SetValue("StartDate", sTime);
        }
        public void SetFinishDateNoUpdate(DateTime Time)
        {
            if (Time.Year < 1970)
            {
                SetValue("FinishDate", null);
                return;
            }
            string sTime = Time.ToShortDateString() + " " + Time.ToLongTimeString();
            SetValue("FinishDate", sTime);
        }
        public void SetDueDateNoUpdate(DateTime Time)
        {
            if (Time.Year < 1970)
            {
                SetValue("DueDate", null);
                return;
            }
            string sTime = Time.ToShortDateString() + " " + Time.ToLongTimeString();
            SetValue("DueDate", sTime);
        }
        public void SetReminderDateNoUpdate(DateTime Time)
        {
            if (Time.Year < 1970)
            {
                SetValue("ReminderDate", null);
                return;
            }
            string sTime = Time.ToShortDateString() + " " + Time.ToLongTimeString();
            SetValue("ReminderDate", sTime);
        }

        /// <summary>
        /// Returns bit flags for predecessor link types that constrain the date being edited. The
        /// start date is limited by FS, SS and AL links, and the finish date by SF, FF and AL
        /// links. An AL link is reported as the SS flag in the start case and as the FF flag in the
        /// finish case. NONE means no constraining link.
        /// </summary>
        public TASK_LINK_CONFLICT CheckPredecessorLinkConflicts(bool bConflictWithStartDate)
        {
            TASK_LINK_CONFLICT Result = TASK_LINK_CONFLICT.NONE;
            if (bConflictWithStartDate)
            {
                if (HasPredecessors("FS"))
                {
                    Result |= TASK_LINK_CONFLICT.HAS_FS_PREDECESSOR;
                }
                if (HasPredecessors("SS"))
                {
                    Result |= TASK_LINK_CONFLICT.HAS_SS_PREDECESSOR;
                }
                if (HasPredecessors("AL"))
                {
                    Result |= TASK_LINK_CONFLICT.HAS_SS_PREDECESSOR;
                }
            }
            else
            {
                if (HasPredecessors("SF"))
                {
                    Result |= TASK_LINK_CONFLICT.HAS_SF_PREDECESSOR;
                }
                if (HasPredecessors("FF"))
                {
                    Result |= TASK_LINK_CONFLICT.HAS_FF_PREDECESSOR;
                }
                if (HasPredecessors("AL"))
                {
                    Result |= TASK_LINK_CONFLICT.HAS_FF_PREDECESSOR;
                }
            }
            return Result;
        }
        /// <summary>
        /// Accepts a DateTime or a date string. Any other type does nothing.
        /// </summary>
        public void SetStartDateUpdate(object obj)
        {
            if (obj is DateTime)
            {
                SetStartDateUpdate((DateTime)obj);
                return;
            }
            if (obj is string)
            {
                DateTime Start = Globals.StringToDateTime(obj);
                SetStartDateUpdate(Start);
            }
        }

        public void SetStartDateUpdate(DateTime Time)
        {
            ArrayList UpdatedSuccessors = new ArrayList();
            SetStartDateUpdate(Time, ref UpdatedSuccessors);
        }
        /// <summary>
        /// UpdatedSuccessors is shared across the whole propagation and is filled through the
        /// linked-task calls, so callers can pass one list through several moves.
        /// </summary>
        public void SetStartDateUpdate(DateTime Time, ref ArrayList UpdatedSuccessors)
        {
            // A summary task has no dates of its own to set, so its subtasks are moved instead.
            if (IsSummary())
            {
                SetSubtasksStartDateUpdate(Time, ref UpdatedSuccessors);
                return;
            }
            SetStartDateNoUpdate(Time);
            // The due and reminder dates are raised to at least the new start. Unset dates stay
            // unset. For example, a due date of the 5th with a new start on the 7th becomes the
            // 7th.
            var DueDate = GetDueDate();
            var StartDate = GetStartDate();
            if (DueDate.Year > 1970)
            {
                SetDueDateNoUpdate(StartDate > DueDate ? StartDate : DueDate);
            }
            var ReminderDate = GetReminderDate();
            if (ReminderDate.Year > 1970)
            {
                SetReminderDateNoUpdate(StartDate > ReminderDate ? StartDate : ReminderDate);
            }
            // The start may have been entered by hand, but it is recalculated in case the task's
            // mode derives it from the finish. The finish is then recalculated from the result.
            CalcStartDate(); //Recalc in case it is dependent on finish date fixed constraint
            CalcFinishDate();
            UpdateCostValues();
            Update();
            // The project's critical path is marked invalid after every saved date change in this
            // class.
            GlobalVars.InvalidateCriticalPath(GetValue("ProjectID"));
            ProjectTaskSet TaskProjectSet = GetProjectTaskSet(GetGUID(), true);
            if (GetCalcStartDate() == 0)
            {
                UpdateSuccessorDatesFromPredecessor(this, true, ref UpdatedSuccessors);
            }
            else
            {
                UpdatePredecessorDatesFromSuccessor(this, true, ref UpdatedSuccessors);
            }

            QueryUpdateProjectStartFinish();
        }

        /// <summary>
        /// Derives the start from the finish according to the CalcStartDate code: 0 is manual, 1 is
        /// finish minus duration hours, 2 is finish minus calendar days, and 3 comes from the
        /// assigned users' schedules. It only acts when the finish is entered by hand
        /// (CalcFinishDate 2), so the two dates are never both derived.
        /// </summary>
        public void CalcStartDate()
        {
            int CalcStartDate = GetCalcStartDate();
            if (CalcStartDate == 0) //Don't update if not calculating with CalcStartDate same as CalcFinishDate
            {
                return;
            }
            int CalcFinishDate = GetCalcFinishDate();
            if (CalcFinishDate != 2)
            {
                return;
            }
            DateTime FinishDate = GetFinishDate();
            // With no finish, the start is cleared as well. Modes 1 and 2 then leave it cleared
            // because they need a finish.
            if (FinishDate.Year < 1970)
            {
                SetStartDateNoUpdate(new DateTime());
            }
            if (CalcStartDate == 1)
            {
                if (FinishDate.Year > 1970)
                {
                    DateTime NewStartDate = StartDateFromFinishAndDuration();
                    SetStartDateNoUpdate(NewStartDate);
                    // After the start moves, the calendar-day length is recomputed so it matches
                    // the new start and finish.
                    CalcCalendarDuration();
                    return;
                }
            }
            else if (CalcStartDate == 2)
            {
                if (FinishDate.Year > 1970)
                {
                    double Duration = GetCalendarDurationDays();
                    // A negative calendar length is treated as zero, which makes the start equal
                    // to the finish.
                    if (Duration < 0)
                    {
                        Duration = 0;
                    }
                    DateTime NewStartDate = AddCalendarDuration(FinishDate, -Duration);
                    SetStartDateNoUpdate(NewStartDate);
                    return;
                }
            }
            else if (CalcStartDate == 3)
            {
                DateTime NewStartDate = StartDateFromAssignedUsers();
                SetStartDateNoUpdate(NewStartDate);
            }
        }

        /// <summary>
        /// Walks the task's working periods backwards from the finish for its duration. The list
        /// comes back as start and stop times, and the second-to-last entry is used as the start.
        /// An empty list gives the default DateTime, meaning no date.
        /// </summary>
        public DateTime StartDateFromFinishAndDuration()
        {
            ArrayList StartStopTimes = new ArrayList();
            double Duration = GetDuration();
            BuildStartStopTimesFromTaskFinishDate(Duration, StartStopTimes);
            if (StartStopTimes.Count == 0)
            {
                return new DateTime();
            }
            return (DateTime)(StartStopTimes[StartStopTimes.Count - 2]);
        }

        /// <summary>
        /// Limit on users times hours in the search window. Above it, the hour-by-hour scan over
        /// the users' schedules is skipped.
        /// </summary>
        private const int MAX_DURATION_MULTIPLE_TIMES_USERS = 30000;

        /// <summary>
        /// Finds the start by walking back hour by hour from the finish through every assigned
        /// user's schedule. Each working hour of each user counts as one hour of work, and the walk
        /// stops when the count reaches the duration in whole hours.
        /// </summary>
        public DateTime StartDateFromAssignedUsers()
        {
            DateTime FinishDate = GetFinishDate();
            int Duration = (int)GetDuration();
            if (Duration == 0)
            {
                return FinishDate;
            }

            List<string> AssignedUsers;
            ArrayList UserSchedules = new ArrayList();

            GetAllAssignedUserIds(out AssignedUsers);
            int UsersCount = AssignedUsers.Count;
            // With no assigned users, or more than 50, the single-schedule calculation is used
            // instead.
            if ((UsersCount == 0) || (UsersCount > 50))
            {
                return StartDateFromFinishAndDuration();
            }

            int OptimalHours = UsersCount * 40;
            // Duration / OptimalHours is integer division, so the week count is a whole number and
            // at least 1. The window is four times that many weeks. For example, 120 hours with 2
            // users gives 120/80 = 1 week, which is a 28-day window of 672 hours, and 2 × 672 =
            // 1344 is within the limit.
            double NumWeeks = Math.Max(1, Duration / OptimalHours);
            int DaysPeriod = (int)(NumWeeks * 7 * 4); //4 weeks for the calendared duration
            DateTime WorkingCalendarRangeStart = FinishDate;
            WorkingCalendarRangeStart = WorkingCalendarRangeStart.AddDays(-DaysPeriod);
            TimeSpan WorkingRangeTimeSpan = FinishDate - WorkingCalendarRangeStart;
            int HoursWorkingRange = (int)(WorkingRangeTimeSpan.TotalHours);
            // For example, 2000 hours with 1 user gives 50 weeks, a 1400-day window of 33600
            // hours, which is above 30000. The start is then taken as 50 × 7 days before the
            // finish without reading any schedule.
            if ((UsersCount * HoursWorkingRange) > MAX_DURATION_MULTIPLE_TIMES_USERS) //Huge calc potential, bail shortcut
            {
                int DurationPeriodNoPeople = (int)(NumWeeks * 7 * 24 * 60 * 60);
                return FinishDate.AddSeconds(-DurationPeriodNoPeople);
            }
            for (int Index = 0; Index < UsersCount; Index++)
            {
                ArrayList UserSchedule = new ArrayList();
                UserSchedules.Add(UserSchedule);
                string sUserId = AssignedUsers[Index];
                ScheduleSet ScheduleSet = new ScheduleSet(GlobalVars);
                ScheduleSet.RenderUserSchedule(sUserId, WorkingCalendarRangeStart, FinishDate, ref UserSchedule);
            }

            int HoursCounter = 0;
            // Each step looks at the hour that ends at the current position, so the first hour
            // checked is the one just before the finish.
            for (DateTime HourStart = FinishDate - new TimeSpan(1, 0, 0); HourStart >= WorkingCalendarRangeStart; HourStart -= new TimeSpan(1, 0, 0))
            {
                for (int Index = 0; Index < UserSchedules.Count; Index++)
                {
                    ArrayList UserSchedule = ((ArrayList)UserSchedules[Index]);
                    ScheduleSet ScheduleSet = new ScheduleSet(GlobalVars);
                    if (ScheduleSet.IsWorkingHour(UserSchedule, HourStart))
                    {
                        HoursCounter += 1;
                    }
                    // The count is checked inside the user loop, so the start can be reached
                    // partway through an hour's users. The start of that hour is returned.
                    if (HoursCounter >= Duration)
                    {
                        return HourStart;
                    }
                }
            }
            // If the window holds too few working hours, the same fixed weeks-before-finish
            // estimate as the shortcut is used.
            int DurationPeriod = (int)(NumWeeks * 7 * 24 * 60 * 60);
            return FinishDate.AddSeconds(-DurationPeriod);
        }

        /// <summary>
        /// Accepts a DateTime or a date string. Any other type does nothing.
        /// </summary>
        public void SetFinishDateUpdate(object obj)
        {
            if (obj is DateTime)
            {
                SetFinishDateUpdate((DateTime)obj);
                return;
            }
            if (obj is string)
            {
                DateTime Start = Globals.StringToDateTime(obj);
                SetFinishDateUpdate(Start);
            }
        }

        public void SetFinishDateUpdate(DateTime Time)
        {
            // An FF or SF predecessor controls the finish, so a finish entered by hand is dropped
            // and nothing is written.
            if (HasPredecessors("FF") || HasPredecessors("SF"))
            {
                return;
            }
            SetFinishDateNoUpdate(Time);
            CalcStartDate(); //Recalc in case it is dependent on finish date calcuation
            CalcFinishDate();
            Update();
            GlobalVars.InvalidateCriticalPath(GetValue("ProjectID"));

            // The finish is written and saved before propagation, so linked tasks read the new
            // value.
            UpdateSuccessorsOrPredecessors();

            QueryUpdateProjectStartFinish();
        }

        /// <summary>
        /// Chooses the propagation direction from the start-date mode. With a start entered by hand
        /// (0), changes flow to successors. With a derived start, they flow to predecessors.
        /// </summary>
        public void UpdateSuccessorsOrPredecessors()
        {
            if (GetCalcStartDate() == 0)
            {
                UpdateSuccessorDates();
                return;
            }
            UpdatePredecessorDates();
        }

        /// <summary>
        /// Derives the finish from the start according to the CalcFinishDate code: 2 is manual, 0
        /// is start plus duration hours, 1 is start plus calendar days, and 3 comes from the
        /// assigned users' schedules. With CalcDueDate 1, the due date is kept equal to the finish
        /// after each change. Tasks with FF or SF predecessors are left alone.
        /// </summary>
        public void CalcFinishDate()
        {
            if (HasPredecessors("FF") || HasPredecessors("SF"))
            {
                return;
            }
            int CalcDueDate = GetCalcDueDate();
            int CalcFinishDate = GetCalcFinishDate();
            bool bDuedateIsFinishDate = (CalcDueDate == 1);
            // A finish entered by hand is kept, and only the calendar-day length is recomputed to
            // match it.
            if (CalcFinishDate == 2)
            {
                if (bDuedateIsFinishDate)
                {
                    SetDueDateNoUpdate(GetFinishDate());
                }
                CalcCalendarDuration();
            }
            DateTime StartDate = GetStartDate();
            // With no start, the finish is cleared. Modes 0 and 1 still run below. Mode 0 skips
            // because of its own year check.
            if (StartDate.Year < 1970)
            {
                SetFinishDateNoUpdate(new DateTime());
                if (bDuedateIsFinishDate)
                {
                    SetDueDateNoUpdate(GetFinishDate());
                }
            }
            if (CalcFinishDate == 0)
            {
                if (StartDate.Year > 1970)
                {
                    DateTime NewFinishDate = FinishDateFromStartAndDuration();
                    SetFinishDateNoUpdate(NewFinishDate);
                    if (bDuedateIsFinishDate)
                    {
                        SetDueDateNoUpdate(GetFinishDate());
                    }
                    CalcCalendarDuration();
                }
            }
            else if (CalcFinishDate == 1)
            {
                double CalendarDurationDays = GetCalendarDurationDays();
                // A negative calendar length is treated as zero, which makes the finish equal to
                // the start.
                if (CalendarDurationDays < 0)
                {
                    CalendarDurationDays = 0;
                }
                DateTime FinishDate = AddCalendarDuration(GetStartDate(), CalendarDurationDays);
                SetFinishDateNoUpdate(FinishDate);
                if (bDuedateIsFinishDate)
                {
                    SetDueDateNoUpdate(GetFinishDate());
                }
            }
            else if (CalcFinishDate == 3)
            {
                DateTime FinishDate = FinishDateFromAssignedUsers();
                SetFinishDateNoUpdate(FinishDate);
                if (bDuedateIsFinishDate)
                {
                    SetDueDateNoUpdate(GetFinishDate());
                }
                CalcCalendarDuration();
            }
            // The final sync covers the manual-finish case and the no-start case, so the due date
            // follows the finish whichever branch ran.
            if (bDuedateIsFinishDate)
            {
                SetDueDateNoUpdate(GetFinishDate());
            }
        }

        /// <summary>
        /// Walks the task's working periods forward from the start for its duration, and the last
        /// stop time is the finish. An empty list gives the default DateTime, meaning no date.
        /// </summary>
        public DateTime FinishDateFromStartAndDuration()
        {
            ArrayList StartStopTimes = new ArrayList();
            double Duration = GetDuration();
            BuildStartStopTimesFromTaskStartDate(Duration, StartStopTimes);
            if (StartStopTimes.Count == 0)
            {
                return new DateTime();
            }
            return (DateTime)(StartStopTimes[StartStopTimes.Count - 1]);
        }

        /// <summary>
        /// The forward mirror of StartDateFromAssignedUsers. It counts working hours from the
        /// start, one per user per working hour, until the whole-hour duration is reached. It uses
        /// the same 50-user, window-size and fallback rules.
        /// </summary>
        public DateTime FinishDateFromAssignedUsers()
        {
            DateTime StartDate = GetStartDate();
            int Duration = (int)GetDuration();
            if (Duration == 0)
            {
                return StartDate;
            }

            List<string> AssignedUsers;
            ArrayList UserSchedules = new ArrayList();

            GetAllAssignedUserIds(out AssignedUsers);
            int UsersCount = AssignedUsers.Count;
            if ((UsersCount == 0) || (UsersCount > 50))
            {
                return FinishDateFromStartAndDuration();
            }

            int OptimalHours = UsersCount * 40;
            // Integer division again: 100 hours with 2 users gives 100/80 = 1, so the window is
            // one week times four, which is 28 days.
            double NumWeeks = Math.Max(1, Duration / OptimalHours);
            int DaysPeriod = (int)(NumWeeks * 7 * 4); //4 weeks for the calendared duration
            DateTime WorkingCalendarRangeEnd = StartDate;
            WorkingCalendarRangeEnd = WorkingCalendarRangeEnd.AddDays(DaysPeriod);
            TimeSpan WorkingRangeTimeSpan = WorkingCalendarRangeEnd - StartDate;
            int HoursWorkingRange = (int)(WorkingRangeTimeSpan.TotalHours);
            if ((UsersCount * HoursWorkingRange) > MAX_DURATION_MULTIPLE_TIMES_USERS) //Huge calc potential, bail shortcut
            {
                int DurationPeriodNoPeople = (int)(NumWeeks * 7 * 24 * 60 * 60);
                return StartDate.AddSeconds(DurationPeriodNoPeople);
            }
            for (int Index = 0; Index < UsersCount; Index++)
            {
                ArrayList UserSchedule = new ArrayList();
                UserSchedules.Add(UserSchedule);
                string sUserId = AssignedUsers[Index];
                ScheduleSet ScheduleSet = new ScheduleSet(GlobalVars);
                ScheduleSet.RenderUserSchedule(sUserId, StartDate, WorkingCalendarRangeEnd, ref UserSchedule);
            }

            int HoursCounter = 0;
            for (DateTime HourStart = StartDate; HourStart < WorkingCalendarRangeEnd; HourStart += new TimeSpan(1, 0, 0))
            {
                for (int Index = 0; Index < UserSchedules.Count; Index++)
                {
                    ArrayList UserSchedule = ((ArrayList)UserSchedules[Index]);
                    ScheduleSet ScheduleSet = new ScheduleSet(GlobalVars);
                    if (ScheduleSet.IsWorkingHour(UserSchedule, HourStart))
                    {
                        HoursCounter += 1;
                    }
                    // HourStart is the start of the hour that completes the work, so one hour is
                    // added to return its end. For example, a 1-hour task whose first working hour
                    // starts at 09:00 finishes at 10:00.
                    if (HoursCounter >= Duration)
                    {
                        HourStart += new TimeSpan(1, 0, 0);
                        return HourStart;
                    }
                }
            }
            int DurationPeriod = (int)(NumWeeks * 7 * 24 * 60 * 60);
            return StartDate.AddSeconds(DurationPeriod);
        }

        /// <summary>
        /// Accepts a choice item, or a string that is either a choice's display text or its numeric
        /// code. A text that does not match any choice is parsed as a number. Null, or any other
        /// type, keeps the current mode.
        /// </summary>
        public void SetCalcStartDateUpdate(object obj)
        {
            if (obj == null) return;
            int nCalcStartDate = GetCalcStartDate();
            if (obj is TreeListItem)
            {
                nCalcStartDate = Globals.StringToLong(((TreeListItem)obj).Value);
            }
            else if (obj is string)
            {
                string sItemValue = TreeListItem.FindItemValueStringByName(GetCalcStartDateChoices(), obj as string);
                if (!string.IsNullOrEmpty(sItemValue))
                {
                    obj = sItemValue;
                }
                nCalcStartDate = Globals.StringToLong(obj);
            }
            SetValue("CalcStartDate", nCalcStartDate.ToString());
            // Any derived start forces the finish to manual (2). This keeps to the rule that at
            // most one of the two dates is derived from the other.
            if (nCalcStartDate != 0)
            {
                SetValue("CalcFinishDate", 2L);
            }
            CalcStartDate();
            UpdateCostValues();
        }
        /// <summary>
        /// Same input handling as the start-date mode. Choosing any finish mode other than manual
        /// resets the start to manual (0), so the two dates cannot derive from each other.
        /// </summary>
        public void SetCalcFinishDateUpdate(object obj)
        {
            if (obj == null) return;
            int nCalcFinishDate = GetCalcFinishDate();
            if (obj is TreeListItem)
            {
                nCalcFinishDate = Globals.StringToLong(((TreeListItem)obj).Value);
            }
            else if (obj is string)
            {
                string sItemValue = TreeListItem.FindItemValueStringByName(GetCalcFinishDateChoices(), obj as string);
                if (!string.IsNullOrEmpty(sItemValue))
                {
                    obj = sItemValue;
                }
                nCalcFinishDate = Globals.StringToLong(obj);
            }
            SetValue("CalcFinishDate", nCalcFinishDate.ToString());
            if (nCalcFinishDate != 2)
            {
                SetValue("CalcStartDate", 0L);
            }
            CalcFinishDate();
            UpdateCostValues();
        }
        /// <summary>
        /// The display texts map to the numeric codes stored in CalcStartDate. The setters and the
        /// ...AsText getters use this list to translate in both directions.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetCalcStartDateChoices()
        {
            var ItemChoicesList = new List<TreeListItem>()
            {
                new TreeListItem("Not calculated, entered manually", "0"),
                new TreeListItem("Finish date minus duration hours", "1"),
                new TreeListItem("Finish date minus calendar days", "2"),
                new TreeListItem("From assigned user schedules", "3")
            };
            TypeConverter.StandardValuesCollection StandardValuesCollection = new TypeConverter.StandardValuesCollection(ItemChoicesList);

            return StandardValuesCollection;
        }
        /// <summary>
        /// The codes are listed in display order, not numeric order. Manual is code 2, which is the
        /// value CalcStartDate and SetDateRange check for.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetCalcFinishDateChoices()
        {
            var ItemChoicesList = new List<TreeListItem>()
            {
                new TreeListItem("Not calculated, entered manually", "2"),
                new TreeListItem("Start date plus duration hours", "0"),
                new TreeListItem("Start date plus calendar days", "1"),
                new TreeListItem("From assigned user schedules", "3")
            };
            TypeConverter.StandardValuesCollection StandardValuesCollection = new TypeConverter.StandardValuesCollection(ItemChoicesList);

            return StandardValuesCollection;
        }
        /// <summary>
        /// Code 1 makes CalcFinishDate copy the finish into the due date each time it runs.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetCalcDueDateChoices()
        {
            var ItemChoicesList = new List<TreeListItem>()
            {
                new TreeListItem("Not calculated, entered manually", "0"),
                new TreeListItem("Same as finish date", "1")
            };
            TypeConverter.StandardValuesCollection StandardValuesCollection = new TypeConverter.StandardValuesCollection(ItemChoicesList);

            return StandardValuesCollection;
        }

        public string GetCalcStartDateAsText()
        {
            return GetItemChoiceAsText(GetCalcStartDateChoices(), "CalcStartDate", "Unknown");
        }
        public string GetCalcFinishDateAsText()
        {
            return GetItemChoiceAsText(GetCalcFinishDateChoices(), "CalcFinishDate", "Unknown");
        }
        public string GetCalcDueDateDisplayText()
        {
            return GetItemChoiceAsText(GetCalcDueDateChoices(), "CalcDueDate", "Unknown");
        }
        /// <summary>
        /// Same input handling as the other mode setters. The finish is recalculated afterwards so
        /// that a change to "same as finish" takes effect at once.
        /// </summary>
        public void SetCalcDueDateUpdate(object obj)
        {
            if (obj == null) return;
            int CalcDueDate = GetCalcDueDate();
            if (obj is TreeListItem)
            {
                CalcDueDate = Globals.StringToLong(((TreeListItem)obj).Value);
            }
            else if (obj is string)
            {
                string sItemValue = TreeListItem.FindItemValueStringByName(GetCalcDueDateChoices(), obj as string);
                if (!string.IsNullOrEmpty(sItemValue))
                {
                    obj = sItemValue;
                }
                CalcDueDate = Globals.StringToLong(obj);
            }
            SetValue("CalcDueDate", CalcDueDate.ToString());
            CalcFinishDate();
            UpdateCostValues();
        }

        /// <summary>
        /// Hours are stored as whole seconds, so 1.5 hours is saved as 5400. The same conversion is
        /// used by the remaining-duration and actual-work setters below.
        /// </summary>
        public void SetDurationNoUpdate(double dDuration)
        {
            int Seconds = (int)Math.Round(dDuration * 3600);
            SetValue("Duration", (long)Seconds);
        }
        public void SetRemainingDurationNoUpdate(double dDuration)
        {
            int Seconds = (int)Math.Round(dDuration * 3600);
            SetValue("RemainingDuration", (long)Seconds);
        }
        /// <summary>
        /// Accepts a double or a numeric string. Any other type, including an int, sets the
        /// duration to 0.
        /// </summary>
        public void SetDurationUpdate(object obj)
        {
            double dDuration = 0;
            if (obj is double)
            {
                dDuration = (double)obj;
            }
            else if (obj is string)
            {
                dDuration = Globals.StringToDouble(obj);
            }
            SetDurationUpdate(dDuration);
        }
        /// <summary>
        /// Remaining work is reset to the new duration minus actual work, and is never below zero.
        /// For example, a 40-hour duration with 10 hours done leaves 30 remaining. The task is then
        /// recalculated, saved and propagated.
        /// </summary>
        public void SetDurationUpdate(double dDuration)
        {
            SetDurationNoUpdate(dDuration);
            double PrevRemaining = GetDuration() - GetActualWork();
            PrevRemaining = Math.Max(PrevRemaining, 0);
            SetRemainingDurationNoUpdate(PrevRemaining);
            UpdatePercentComplete();
            CalcStartDate(); //Recalc in case it is dependent on finish date calcuation
            CalcFinishDate();
            UpdateCostValues();
            Update();
            GlobalVars.InvalidateCriticalPath(GetValue("ProjectID"));

            if (GetCalcStartDate() == 0)
            {
                UpdateSuccessorDates();
            }
            else
            {
                UpdatePredecessorDates();
            }

            QueryUpdateProjectStartFinish();
        }

        public void SetActualWorkNoUpdate(double dDuration)
        {
            int Seconds = (int)Math.Round(dDuration * 3600);
            SetValue("ActualWork", (long)Seconds);
        }
        public void SetRemainingNoUpdate(double dDuration)
        {
            int Seconds = (int)Math.Round(dDuration * 3600);
            SetValue("RemainingDuration", (long)Seconds);
        }
        /// <summary>
        /// Remaining work is duration minus actual work, clamped at zero, and the record is not
        /// saved.
        /// </summary>
        public void SetRemainingFromDurationAndActualNoUpdate()
        {
            double PrevRemaining = GetDuration() - GetActualWork();
            PrevRemaining = Math.Max(PrevRemaining, 0);
            SetRemainingDurationNoUpdate(PrevRemaining);
        }
        public void SetRemainingUpdate(object obj)
        {
            double dRemaining = 0;
            if (obj is double)
            {
                dRemaining = (double)obj;
            }
            else if (obj is string)
            {
                dRemaining = Globals.StringToDouble(obj);
            }
            SetRemainingUpdate(dRemaining);
        }
        /// <summary>
        /// The duration is rebuilt as actual work plus remaining. For example, 10 hours done and 5
        /// remaining gives 15. SetDurationUpdate then recomputes remaining from that value, saves
        /// and propagates, and this method recalculates and saves once more.
        /// </summary>
        public void SetRemainingUpdate(double dRemaining)
        {
            dRemaining = Math.Max(dRemaining, 0);
            SetRemainingNoUpdate(dRemaining);

            double NewDuration = GetActualWork() + dRemaining;
            NewDuration = Math.Max(NewDuration, 0);
            SetDurationUpdate(NewDuration);

            CalcStartDate(); //Recalc in case it is dependent on finish date calcuation
            CalcFinishDate();
            UpdateCostValues();
            Update();
            QueryUpdateProjectStartFinish();
        }

        /// <summary>
        /// Clamps the stored value to the range 0 to 1000. SetPercentCompleteUpdate clamps more
        /// tightly, to 0 to 100.
        /// </summary>
        public void SetPercentCompleteNoUpdate(int nPercentComplete)
        {
            nPercentComplete = Math.Max(nPercentComplete, 0);
            nPercentComplete = Math.Min(nPercentComplete, 1000);
            SetValue("PercentComplete", (long)nPercentComplete);
        }
        /// <summary>
        /// Accepts an int or a numeric string. Any other type is treated as 0 percent.
        /// </summary>
        public void SetPercentCompleteUpdate(object obj)
        {
            int nPercentComplete = 0;
            if (obj is int)
            {
                nPercentComplete = (int)obj;
            }
            else if (obj is string)
            {
                nPercentComplete = Globals.StringToLong(obj);
            }
            SetPercentCompleteUpdate(nPercentComplete);
        }
        /// <summary>
        /// Works backwards from the actual work to a duration. For example, 30 hours done at 60
        /// percent gives 30 / 0.6 = 50 hours. 0 percent gives a duration of 0. With no actual work
        /// recorded, nothing changes.
        /// </summary>
        public void SetPercentCompleteUpdate(int nPercentComplete)
        {
            double dActualWork = GetActualWork();
            if (dActualWork == 0)
            {
                return;
            }
            nPercentComplete = Math.Max(nPercentComplete, 0);
            nPercentComplete = Math.Min(nPercentComplete, 100);
            double dFactor = nPercentComplete / 100.0;
            double dDuration = 0;
            if (dFactor > 0)
            {
                dDuration = dActualWork / dFactor;
            }
            SetPercentCompleteNoUpdate(nPercentComplete);
            double dOldDuration = GetDuration();
            SetDurationUpdate(dDuration);
        }

        public int GetPercentComplete()
        {
            return GetValueAsInt("PercentComplete");
        }

        /// <summary>
        /// A boolean or a string is converted. Any other input, including null, marks the task
        /// complete.
        /// </summary>
        public void SetCompletedUpdate(object obj)
        {
            bool bComplete = true;
            if (obj is bool)
            {
                bComplete = (bool)obj;
            }
            else if (obj is string)
            {
                bComplete = Globals.StringToBool(obj);
            }
            SetCompletedUpdate(bComplete);
        }
        /// <summary>
        /// Marking the task complete saves it and asks for the completed-task notification for the
        /// current user, or for an empty user id when nobody is logged in. Clearing the flag sets
        /// the value but does not call Update here.
        /// </summary>
        public void SetCompletedUpdate(bool bCompleted)
        {
            SetValue("Completed", bCompleted ? "1" : "0");
            UpdatePercentComplete();
            UpdateCostValues();
            if (bCompleted)
            {
                Update();
                string UserLoginId = "";
                if (GlobalVars.UserLogin != null)
                {
                    UserLoginId = GlobalVars.UserLogin.sUserId;
                }
                EmailNotifications EmailNotifications = new EmailNotifications(GlobalVars);
                EmailNotifications.CheckSendCompletedTask(UserLoginId, GetGUID());
            }
        }

        public bool GetBillable()
        {
            return GetValueAsBool("Billable");
        }
        /// <summary>
        /// The value is converted with StringToBool whatever its type, and then stored as "1" or
        /// "0".
        /// </summary>
        public void SetBillableUpdate(object obj)
        {
            bool Value = Globals.StringToBool(obj);
            SetValue("Billable", Value ? "1" : "0");
            UpdateCostValues();
        }

        public bool GetCompleted()
        {
            return Globals.StringToBool(GetValue("Completed"));
        }

        public override bool IsSummary()
        {
            return Globals.StringToBool(GetValue("Summary"));
        }
        /// <summary>
        /// Accepts a DateTime or a date string. Any other type does nothing.
        /// </summary>
        public void SetDueDateUpdate(object obj)
        {
            if (obj is DateTime)
            {
                SetDueDateUpdate((DateTime)obj);
                return;
            }
            if (obj is string)
            {
                DateTime DueDate = Globals.StringToDateTime(obj);
                SetDueDateUpdate(DueDate);
            }
        }
        /// <summary>
        /// A due date is not allowed before the start unless the task has an FS, SS or AL
        /// predecessor. The reminder is then raised to at least the due date. For example, a due
        /// date of the 3rd on a task starting the 5th becomes the 5th.
        /// </summary>
        public void SetDueDateUpdate(DateTime Time)
        {
            SetDueDateNoUpdate(Time);
            // These predecessor types control the start, which may move later, so the due date is
            // not tied to the current start.
            bool bHasPredecessors = (HasPredecessors("FS") || HasPredecessors("SS") || HasPredecessors("AL"));
            int CalcDueDate = GetCalcFinishDate();
            Time = GetDueDate();
            DateTime StartDate = GetStartDate();
            if ((StartDate.Year > 1970) && (Time.Year > 1970) && !bHasPredecessors)
            {
                Time = Globals.MaxDate(StartDate, Time);
            }
            SetDueDateNoUpdate(Time);
            DateTime ReminderDate = GetReminderDate();
            if ((ReminderDate.Year > 1970) && (Time.Year > 1970))
            {
                ReminderDate = Globals.MaxDate(ReminderDate, Time);
            }
            SetReminderDateNoUpdate(ReminderDate);
            UpdateSuccessorsOrPredecessors();
        }
        public override DateTime GetStartDate()
        {
            string sDateTime = GetValue("StartDate");
            if (!Globals.IsValidDate(sDateTime))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sDateTime);
        }
        /// <summary>
        /// A stored finish that is missing or invalid is not returned as empty. It is computed from
        /// the start and duration instead, so callers always get a derived value when a start
        /// exists.
        /// </summary>
        public override DateTime GetFinishDate()
        {
            string sDateTime = GetValue("FinishDate");
            if (!Globals.IsValidDate(sDateTime))
            {
                return FinishDateFromStartAndDuration();
            }
            return Globals.StringToDateTime(sDateTime);
        }

        /// <summary>
        /// Goes through the full end-date move. Despite the NoUpdate name, the task is saved and
        /// linked tasks are updated.
        /// </summary>
        public override void SetEndDateNoUpdate(DateTime NewEnd)
        {
            UIActionMoveEndDateOnly(NewEnd);
        }


        /// <summary>
        /// Sets both dates, normalising a bare start to 08:00 and a bare or end-of-day finish to
        /// 17:00. A finish before the start is raised to the start.
        /// </summary>
        public override void SetDateRange(DateTime StartDate, DateTime EndDate)
        {
            bool bSameDay = (StartDate.Date == EndDate.Date);
            double dTimeSpan = (EndDate - StartDate).TotalHours;
            if (StartDate.Hour == 0)
            {
                StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 8, 0, 0);
            }
            if ((EndDate.Hour == 0) || ((EndDate.Hour == 23) && (EndDate.Minute == 59) && (EndDate.Second == 59)))
            {
                EndDate = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, 17, 0, 0);
            }
            if (EndDate < StartDate)
            {
                EndDate = StartDate;
            }
            // The finish mode is switched to manual before the start is set, so CalcFinishDate
            // keeps the given finish instead of deriving one from the duration. The finish is then
            // written by SetFinishDateUpdate.
            SetValue("CalcFinishDate", "2");
            SetStartDateUpdate(StartDate);
            SetFinishDateUpdate(EndDate);
        }

        /// <summary>
        /// Tasks have no separate earliest start, so this is the task's own start date.
        /// </summary>
        public override DateTime GetEarliestStartDate()
        {
            return GetStartDate();
        }
    }
}
