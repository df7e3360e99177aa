// TaskSet.cs

using System;
using System.Data;
using System.Collections.Generic;

using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

using System.Drawing.Imaging;

using System.Linq;


namespace cysafen
{
    public partial class TaskSet : BaseDataSet
    {
        /// <summary>
        /// Keeps a time-log record's start time, end time and duration consistent, turns them into
        /// hours and costs, and drives the timer and grid edits that change them. Times are stored
        /// as strings in "StartTime" and "EndTime", and work is stored as whole seconds in
        /// "Duration". Any date whose year is before 1970 means unset, and that includes the
        /// default DateTime returned for empty or invalid text; an unset end marks a running timer.
        /// The Update-suffixed setters read the stored value before and after writing it, and only
        /// when it changed do they recompute the dependent field and then the cost values; saving
        /// is left to the caller or to the UIAction wrappers that call Update. Overtime figures are
        /// recomputed through OvertimeSet on every call and added to stored costs unless the pay
        /// type lies from 2 to 5. Timer routines stop every running log, stop logs at per-user kill
        /// times, and restart killed logs by duplicating a record the user logged today.
        /// </summary>
        public double GetActualWorkRealtime()
        {
            // If this record has been stopped, return
            // the "official" actual work.
            DateTime Finish = GetEndDate();
            // A stopped record reports its stored duration, not end minus start, so 5400 seconds
            // gives 1.5 hours whatever the two times say.
            if (Finish.Year > 1970)
                return (Globals.StringToDouble(GetValue("Duration")) / (60.0 * 60.0));

            // If this record is currently running, return
            // how much time has passed since the record
            // was started.
            DateTime Start = GetStartDate();
            // A running record reports the hours from its start to the current time, converted
            // with the user's time zone; Math.Max turns a start that lies in the future into 0
            // instead of a negative figure.
            if (Start.Year > 1970)
                return Math.Max(
                    ((ConvertDateWithUserTimeZone(DateTime.Now, false) - Start).TotalHours),
                    0);

            // With neither a valid end nor a valid start there is no work to report.
            return 0;
        }

        public double GetActualWorkRounded()
        {
            // Returns exactly what GetActualWork returns; no rounding step happens in this method.
            return GetActualWork();
        }

        public string GetActualWorkAsString()
        {
            double dHours = GetActualWork();
            // Formats the hours with the display format held in sHoursDisplayFormat; the realtime
            // variant below differs only in counting the elapsed time of a running timer.
            return Globals.DoubleToStringByFormat(dHours, sHoursDisplayFormat);
        }

        public string GetActualWorkRealtimeAsString()
        {
            double dHours = GetActualWorkRealtime();
            return Globals.DoubleToStringByFormat(dHours, sHoursDisplayFormat);
        }

        public string GetActualWorkRoundedAsString()
        {
            double dHours = GetActualWorkRounded();
            return Globals.DoubleToStringByFormat(dHours, sHoursDisplayFormat);
        }

        public void GetActualWorkAsHoursMinutesSeconds(out int nHours, out int nMinutes, out int nSeconds)
        {
            double dHours = GetActualWork();
            // Whole days are counted into nHours. For example, 25.5 hours gives 25, 30, 0.
            TimeSpan s = TimeSpan.FromHours(dHours);

            // Casting TotalHours to int drops the fraction, and Minutes and Seconds give the
            // remainder, so a 0.75-hour record yields 0, 45, 0.
            nHours = (int)s.TotalHours;
            nMinutes = s.Minutes;
            nSeconds = s.Seconds;
        }

        //-----------------------------------------------------
        public void SetActualWork(double dHours)
        {
            // Hours are stored as whole seconds, rounded with Math.Round's default
            // midpoint-to-even rule: 1.25 hours becomes 4500, and 0.0001 hours (0.36 s) becomes 0.
            int nSeconds = (int)Math.Round(dHours * 60 * 60);
            SetValue("Duration", nSeconds);
            // Only the duration changes here; the end time and costs stay as they were until a
            // caller such as SetActualWorkUpdate recomputes them.
            SetModified();
        }

        public void SetActualWorkUpdate(object obj)
        {
            // Boxed doubles and strings are accepted; any other type, including a boxed int, and
            // null fall through both branches and change nothing.
            if (obj is double)
            {
                SetActualWorkUpdate((double)obj);
            }
            else if (obj is string)
            {
                double d = Globals.StringToDouble(obj);
                SetActualWorkUpdate(d);
            }
        }
        public void SetActualWorkUpdate(double dHours)
        {
            // The before and after values both come from GetActualWork, so the end time and costs
            // are rebuilt only when that reading differs; an unchanged result leaves them alone,
            // although SetActualWork has already marked the record modified.
            double dOldHours = GetActualWork();
            SetActualWork(dHours);
            double dNewHours = GetActualWork();
            if (dOldHours != dNewHours)
            {
                // Store the value in local time internally
                DateTime Finish = ConvertDateWithUserTimeZone(DateTime.Now, false);
                // The end is set to now first so that "EndTime" is not empty, because
                // UpdateStopTimeFromStartAndActual returns early on an empty end; with start 9:00
                // and 2 new hours, the end is briefly now and then becomes 11:00, so a running
                // timer ends up stopped.
                SetStopDate(Finish);

                // Set the end time based upon the duration
                // and the start time
                UpdateStopTimeFromStartAndActual();

                // Costs are recomputed last, once both duration and end time hold their final
                // values.
                UpdateCostValues();
                SetModified();
            }
        }

        //-----------------------------------------------------
        //overriding to include possibility of replacing startdate with DateTime.Now var prior to setting in database
        public override void SetStartDateNoUpdate(DateTime Date)
        {
            // Don't allow a start date of 1900 or blank
            if (Date.Year < 1970)
                Date = ConvertDateWithUserTimeZone(DateTime.Now, false);

            // Written as the current culture's short date plus long time, keeping seconds in the
            // stored text; SetStopDate, SetStartTime and SetStopTime use the same layout.
            string sTime = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue("StartTime", sTime);
            SetModified();
        }


        public void SetStartUpdate(object obj)
        {
            // Same dispatch as SetActualWorkUpdate(object): a DateTime or a string is applied,
            // anything else is ignored.
            if (obj is DateTime)
            {
                SetStartUpdate((DateTime)obj);
            }
            else if (obj is string)
            {
                DateTime time = Globals.StringToDateTime((string)obj);
                SetStartUpdate(time);
            }
        }
        public void SetStartUpdate(DateTime Date)
        {
            DateTime dtOldStart = GetStartTime();
            SetStartDateNoUpdate(Date);

            DateTime dtNewStart = GetStartTime();
            // Nothing downstream changes unless the stored start actually moved; a start before
            // 1970 was already replaced by the current time in SetStartDateNoUpdate.
            if (dtOldStart != dtNewStart)
            {
                // The user's UF_TL_UPDACTUALHRS feature decides which field gives way. Take start
                // 9:00, end 11:00 and 2 hours, then move the start to 10:00. With the feature on,
                // the work shrinks to 1 hour. With the feature off, no user, or no global user
                // set, the end shifts to 12:00.
                bool bUpdateActualFromStartAndStop = false;
                string sTaskUser = GetUserId();
                UserSet uset = this.GetGlobalUserSet(false);
                if (uset != null)
                {
                    if (!string.IsNullOrEmpty(sTaskUser))
                    {
                        bUpdateActualFromStartAndStop =
                            uset.HasFeature(sTaskUser, Globals.UF_TL_UPDACTUALHRS, true);
                    }
                }

                if (bUpdateActualFromStartAndStop)
                {
                    // Set the actual work based upon the difference
                    // between start and finish times
                    UpdateActualWorkFromStartAndStop();
                }
                else
                {
                    // Set the end time based upon the duration
                    // and the start time
                    UpdateStopTimeFromStartAndActual();
                }
                // Costs follow whichever of duration or end time was just recomputed.
                UpdateCostValues();
            }
        }

        public void SetStartOnlyUpdate(DateTime Date)
        {

            DateTime dtOldStart = GetStartTime();
            // Unlike SetStartUpdate, this path always keeps the end time and recomputes the
            // duration from the new start, with no feature check.
            SetStartDateNoUpdate(Date);

            DateTime dtNewStart = GetStartTime();
            if (dtOldStart != dtNewStart)
            {
                GetDuration();

                // Update the duration based upon the difference between start and
                // finish time.
                UpdateActualWork();

                UpdateCostValues();
            }

        }

        //-----------------------------------------------------
        //virtual can override (make entry for this because it didn't show in intellisense, which caused issues for some reflection functions)
        public override void SetEndDateNoUpdate(DateTime EndDate)
        {
            // Delegates to SetStopUpdate, so this override does recompute actual work and costs
            // after storing the end date.
            SetStopUpdate(EndDate);
        }
        public void SetStopDate(DateTime Date)
        {
            // Don't allow a finish date of 1900 or blank
            if (Date.Year < 1970)
            {
                // This record is marked as currently running... 
                //  clear the value now.
                SetValue("EndTime", null);
                // Clearing "EndTime" turns the record back into a running timer, and the early
                // return skips the formatting below.
                return;
            }

            string sTime = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue("EndTime", sTime);
            SetModified();
        }

        public void SetStopUpdate(object obj)
        {
            if (obj is DateTime)
            {
                SetStopUpdate((DateTime)obj);
            }
            else if (obj is string)
            {
                DateTime time = Globals.StringToDateTime((string)obj);
                SetStopUpdate(time);
            }
        }
        public void SetStopUpdate(DateTime Date)
        {
            // Change detection mirrors SetStartUpdate: the stored end is read before and after, so
            // an identical value causes no recalculation.
            DateTime dtOldFin = GetStopTime();
            SetStopDate(Date);

            // See if we really did chagne
            DateTime dtNewFin = GetStopTime();
            if (dtOldFin != dtNewFin)
            {
                // A changed end always wins over the stored duration: work becomes end minus
                // start, clamped at zero, and then the costs follow.
                UpdateActualWork();
                UpdateCostValues();
            }
        }

        public void UpdateActualWork()
        {
            DateTime Finish = GetStopTime();
            DateTime Start = GetStartTime();
            // An unset end parses as the default DateTime, so for a running record end minus start
            // is hugely negative and the clamp below stores 0 hours; a start of 9:00 with an end
            // of 8:30 also stores 0.
            TimeSpan t = Finish - Start;

            // Protect against negative Hours
            if (t.TotalSeconds < 0)
            {
                t = new TimeSpan();
            }

            // Leave the duration in seconds
            SetActualWork(t.TotalHours);
        }

        //-----------------------------------------------------
        public void UpdateStopTimeFromStartAndActual()
        {
            // If this record has no stop time, leave it
            string sFinish = GetValue("EndTime");
            if (string.IsNullOrEmpty(sFinish))
                return;

            // Update the stop time so that it equals the start time plus
            // the duration
            DateTime dtStart = Globals.StringToDateTime(GetValue("StartTime"));
            // The new end is the start plus the stored seconds, so start 9:00 with 5400 seconds
            // gives 10:30; a running record has already returned above and stays running.
            int nDurationSeconds = Globals.StringToLong(GetValue("Duration"));

            //ok, at this point, we know we have a valid start time and duration in seconds
            //so we should create our timespan and populate our new stop value
            TimeSpan tDuration = new TimeSpan(0, 0, nDurationSeconds);
            DateTime dtNewStop = dtStart + tDuration;

            // Stored with DateTime.ToString()'s general format rather than the short-date plus
            // long-time concatenation the other setters use.
            SetValue("EndTime", dtNewStop.ToString());
            SetModified();
        }

        /// <summary>
        /// Recomputes the duration from the raw "StartTime" and "EndTime" text and leaves it
        /// untouched when either date is before 1970 or the start is after the end; 8:15 to 10:45
        /// stores 9000 seconds.
        /// </summary>
        public void UpdateActualWorkFromStartAndStop()
        {
            DateTime dtStart = Globals.StringToDateTime(GetValue("StartTime"));
            DateTime dtEnd = Globals.StringToDateTime(GetValue("EndTime"));

            // Don't update actual hours if either the start
            // or finish are not valid dates
            if (dtStart.Year < 1970 || dtEnd.Year < 1970)
                return;

            // Don't allow starting before a stop
            if (dtStart > dtEnd)
                return;

            // Don't allow negative durations
            TimeSpan span = (dtEnd - dtStart);
            if (span.TotalHours < 0)
                return;

            SetActualWork(span.TotalHours);
        }

        /// --------------------------------------------
        public void StopTimer()
        {
            // The stop is the current time converted with the user's time zone, the same clock
            // GetActualWorkRealtime measures against.
            DateTime tNow = ConvertDateWithUserTimeZone(DateTime.Now, false);
            SetStopTime(tNow);

            // The duration becomes stop minus start before costs are computed, so the stored work
            // matches the newly stopped interval.
            UpdateActualWork();

            UpdateCostValues();

            // Since this function messes with the dataset
            // we need to let the update function know that
            // it shouldn't trust the current record value hints
            // from the dataset.
            sHistoryHint = "SP"; //stop timer
            // Saves the record with this hint; callers such as StopAllRunningTimers overwrite the
            // hint before their own later save.
            Update();


        }
        /// --------------------------------------------
        public double GetOvertimeHours()
        {
            // "OvertimeDur" is kept in seconds like "Duration", so 1800 gives 0.5 hours.
            return GetValueAsDouble("OvertimeDur") / (60 * 60);
        }

        public string GetOvertimeHoursAsString()
        {
            // "F2" always shows two decimals with the current culture's separator, so 0.5 becomes
            // 0.50.
            return GetOvertimeHours().ToString("F2"); // Format as "x.xx" hours
        }

        public OvertimeTimelogHours GetComputedOvertimeTimelogHours()
        {
            // Without a loaded record there is nothing to compute; the callers below turn null
            // into 0, an empty summary, or the plain duration.
            if (!HasRecord())
                return null;

            // Each call builds a fresh OvertimeSet and computes again from the log's GUID, user
            // and start, so callers that need several figures pay for several computations.
            OvertimeSet ovtset = new OvertimeSet(this.GlobalVars);
            return ovtset.GetTimelogOvertimeHours(
                GetGUID(),
                GetUserId(),
                GetStartTime());
        }

        public double GetComputedRegularHours()
        {
            OvertimeTimelogHours oth = GetComputedOvertimeTimelogHours();
            if (oth == null)
                return Math.Max(GetDuration(), 0);
            return oth.GetRegularHours();
        }

        public double GetComputedOvertimeHours()
        {
            OvertimeTimelogHours oth = GetComputedOvertimeTimelogHours();
            if (oth == null)
                return 0;
            return oth.dOTHrs;
        }

        public double GetComputedDoubleTimeHours()
        {
            OvertimeTimelogHours oth = GetComputedOvertimeTimelogHours();
            if (oth == null)
                return 0;
            return oth.dDTHrs;
        }

        public string GetComputedOvertimeSummary()
        {
            OvertimeTimelogHours oth = GetComputedOvertimeTimelogHours();
            if (oth == null)
                return "";
            return oth.GetSummary();
        }

        private bool HasOvertimePayType()
        {
            int nPayType = Globals.StringToLong(GetValue("PayType"));
            const int OVERTIME_ONLY = 2;
            const int DBLE_OVERTIME = 5;
            // Pay types 2 through 5 inclusive count as overtime pay types, so 2 and 5 match while
            // 1 and 6 do not; the cost methods below then leave out the computed overtime amount.
            return (nPayType >= OVERTIME_ONLY && nPayType <= DBLE_OVERTIME);
        }

        public double GetComputedCostSalaryOvertime()
        {
            // Records already on an overtime pay type get no separately computed overtime cost.
            if (HasOvertimePayType())
                return 0;

            OvertimeTimelogHours oth = GetComputedOvertimeTimelogHours();
            if (oth == null)
                return 0;
            
            // Salary rate should never be null, comes as 0 if no user, or rate is 0
            double dRate = GetValueAsDouble("SalaryRate");
            // Overtime pay hours are multiplied by the salary rate and rounded to cents with
            // midpoint-to-even: 2.5 hours at 18.25 gives 45.625, returned as 45.62.
            double dCost = oth.GetSalaryOvertimePayHours() * dRate;

            return Math.Round(dCost, 2);
        }

        public double GetComputedCostClientOvertime()
        {
            if (HasOvertimePayType())
                return 0;

            OvertimeTimelogHours oth = GetComputedOvertimeTimelogHours();
            if (oth == null)
                return 0;

            double dRate = GetValueAsDouble("ClientRate");
            // Same calculation, using the client rate and the client overtime pay hours.
            double dCost = oth.GetClientOvertimePayHours() * dRate;

            return Math.Round(dCost, 2);
        }

        public double GetComputedCostSalaryWithOvertime()
        {
            // Starts from the plain salary cost from GetCostSalary and adds only the extra
            // overtime hours priced at the salary rate, rounded on their own: a base of 200 plus 2
            // extra hours at 25 returns 250.
            double dCost = GetCostSalary();
            if (HasOvertimePayType())
                return dCost;

            double dRate = GetValueAsDouble("SalaryRate");

            OvertimeTimelogHours oth = GetComputedOvertimeTimelogHours();
            if (oth == null)
                return dCost;
            
            double dCostExtra = Math.Round(oth.GetSalaryExtraHours() * dRate, 2);
            dCost += dCostExtra;

            return dCost;
        }

        public double GetComputedCostClientWithOvertime()
        {
            // Unlike the salary version, the base here is the stored "CostClient" value, not a
            // recomputed figure.
            double dCost = GetValueAsDouble("CostClient");
            if (HasOvertimePayType())
                return dCost;

            OvertimeTimelogHours oth = GetComputedOvertimeTimelogHours();
            if (oth == null)
                return dCost;

            // ClientRate should never be null
            double dRate = GetValueAsDouble("ClientRate");
            // The extra portion is rounded to cents before it is added, so the base and the extra
            // are rounded separately.
            double dCostExtra = Math.Round(oth.GetClientExtraHours() * dRate, 2);
            dCost += dCostExtra;

            return dCost;
        }

        public string GetOvertimeSummary()
        {
            return GetValue("OvertimeSummary");
        }

        public void SetOvertimeNoUpdate(double dOvertimeHours)
        {
            // Overtime hours are stored as rounded whole seconds; neither this method nor
            // SetOvertimeSummary marks the record modified or saves it.
            int nSeconds = (int)Math.Round(dOvertimeHours * 60 * 60);
            SetValue("OvertimeDur", nSeconds);
        }

        public void SetOvertimeSummary(string sSummary)
        {
            SetValue("OvertimeSummary", sSummary);
        }

        public void StopAllRunningTimers()
        {
            List<TaskSet> tsetRunning = GetAllRunningTimers();
            foreach (TaskSet ts in tsetRunning)
            {
                // StopTimer already saves with hint "SP", and the record is then saved again with
                // hint "SA", so each stopped timer is written twice.
                ts.StopTimer();
                ts.sHistoryHint = "SA"; // stop all
                ts.Update();
            }
        }

        public List<TaskSet> GetAllRunningTimers()
        {
            List<TaskSet> tsetRetVal = new List<TaskSet>();

            // The query runs on a separate TaskSet, leaving this instance's loaded record as it
            // is.
            TaskSet ts = new TaskSet(this.GlobalVars);
            ts.QueryAllRunningTimers();
            DataTable dt = ts.Tables[ts.sDbTable];
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                return tsetRetVal;

            foreach (DataRow dr in dt.Rows)
            {
                string sGUID = dr["GUID"].ToString();
                // Each row is reloaded by GUID and kept only if its end is still unset (year 1970
                // or earlier), so rows that fail to load or have since stopped are dropped.
                TaskSet tsrunning = GetTimelogSet(sGUID, false);
                if (tsrunning == null)
                    continue;
                if (tsrunning.GetStopDate().Year <= 1970)
                {
                    tsetRetVal.Add(tsrunning);
                }
            }
            return tsetRetVal;
        }

        /// <summary>
        /// UserIds and KillTimes are parallel lists matched by index. IndexOf picks the first
        /// match, so a repeated user id always uses its first kill time. Users missing from
        /// UserIds, or whose index lies beyond the end of KillTimes, are left running.
        /// </summary>
        public bool StopAllRunningTimersByKillTime(out string sKillStatus, List<string> UserIds, List<DateTime> KillTimes, out List<string> StoppedTimerUserIds)
        {
            sKillStatus = "";
            StoppedTimerUserIds = new List<string>();

            List<TaskSet> tsetRunning = (new TaskSet(this.GlobalVars)).GetAllRunningTimers();
            foreach (TaskSet ts in tsetRunning)
            {
                string sUserId = ts.GetUserId();
                DateTime tStart = ts.GetStartTime();

                int idx = UserIds.IndexOf(sUserId);
                if ((idx >= 0) && (idx < KillTimes.Count))
                {
                    DateTime tKill = KillTimes[idx];

                    // Don't kill exteremely late timers
                    if (tStart > tKill)
                        continue;

                    // The stop type is set before SetStopUpdate and Update, so it is saved in the
                    // same write as the new end time.
                    ts.SetValue("StopType", (long)STOP_TYPES.Killed); // 4='K' = killed stop type
                    // The end becomes the kill time and the duration is recomputed from the start,
                    // so start 8:00 with a 17:30 kill stores 9.5 hours; timers started after the
                    // kill time were skipped above.
                    ts.SetStopUpdate(tKill);
                    // "HH:mm" is 24-hour, so a 17:30 kill gives the hint "KL 17:30".
                    ts.sHistoryHint = "KL " + tKill.ToString("HH:mm"); // kill timer at
                    ts.Update();

                    // A user with several running timers is listed once but gets one status line
                    // per timer.
                    if (StoppedTimerUserIds.IndexOf(sUserId) < 0)
                        StoppedTimerUserIds.Add(sUserId);

                    string sMsg = "Killed timer for "
                        + ts.GetUserName() + " at "
                        + tKill.ToShortDateString() + " "
                        + tKill.ToShortTimeString();

                    if (!string.IsNullOrEmpty(sKillStatus))
                        sKillStatus += "\r\n";
                    sKillStatus += sMsg;
                }
            }

            // True when at least one timer was stopped.
            return (StoppedTimerUserIds.Count > 0);
        }

        public bool StartTimersByRestartTime(out string sRestartStatus, List<string> UserIds, List<DateTime> RestartTimes, out List<string> RestartedTimerUserIds)
        {
            sRestartStatus = "";
            RestartedTimerUserIds = new List<string>();

            // The query window runs from midnight today by the machine clock to the current time
            // in the user's time zone.
            DateTime now = DateTime.Now.Date;
            DateTime finish = this.ConvertDateWithUserTimeZone(DateTime.Now, false);

            foreach (string sUserId in UserIds)
            {
                try
                {
                    TaskSet tsCheck = new TaskSet(this.GlobalVars);
                    // Users whose timer is still running are left alone.
                    if (tsCheck.IsTimerRunning(sUserId))
                    {
                        continue;
                    }

                    //get today's timelog records from the user
                    TaskSet tsQuery = new TaskSet(this.GlobalVars);
                    // No records for today means there is nothing to restart for this user.
                    if (tsQuery.QueryStartAndStopTimes(now, finish, sUserId) == 0)
                    {
                        continue;
                    }

                    // The GUID comes from the row the query leaves current, so which record counts
                    // as the last one depends on the query's ordering.
                    string sGuid = tsQuery.GetValue("GUID");
                    if (string.IsNullOrEmpty(sGuid))
                    {
                        continue;
                    }

                    TaskSet tsLast = this.GetTimelogSet(sGuid, true);
                    if (tsLast == null)
                    {
                        continue;
                    }

                    int idx = UserIds.IndexOf(sUserId);
                    // Restart times are matched to users by index, as the kill times are, and a
                    // restart time with a year of 1970 or earlier means no restart for that user.
                    if (idx < 0 || idx >= RestartTimes.Count)
                    {
                        continue;
                    }

                    DateTime restartAt = RestartTimes[idx];
                    if (restartAt.Year <= 1970)
                    {
                        continue;
                    }

                    // Users who already have a log starting at or after the restart time are
                    // skipped.
                    if ((new TaskSet(this.GlobalVars)).HasTimelogStartedAtOrAfter(sUserId, restartAt))
                    {
                        continue;
                    }

                    DateTime lastStart = tsLast.GetStartTime();
                    DateTime lastStop = tsLast.GetStopTime();
                    // The last record must lie wholly before the restart: killed at 12:00 with a
                    // 13:00 restart proceeds, but a stop at 13:15 or a start at 13:00 skips the
                    // user.
                    if (lastStart >= restartAt || lastStop >= restartAt)
                    {
                        continue;
                    }

                    long nStopType = Globals.StringToLong(tsLast.GetValue("StopType"));
                    const long STOPTYPE_KILLED = (long)STOP_TYPES.Killed;
                    // Only records whose stop type is Killed, as set by the kill routine, are
                    // restarted.
                    if (nStopType != STOPTYPE_KILLED)
                    {
                        continue;
                    }

                    string sNotes = tsLast.GetNotes();
                    if (sNotes == null)
                        sNotes = "";

                    // Only the first "Restarted:" marker and the rest of its line are removed, and
                    // text on later lines is kept; notes "Call client" followed by a line
                    // "Restarted: ..." shrink back to "Call client" before one new marker is
                    // appended.
                    int restartedMarkerPos = sNotes.IndexOf("Restarted:");
                    if (restartedMarkerPos >= 0)
                    {
                        int eolPos = sNotes.IndexOf("\r\n", restartedMarkerPos);
                        if (eolPos < 0)
                            eolPos = sNotes.IndexOf("\r", restartedMarkerPos);
                        if (eolPos < 0)
                            eolPos = sNotes.IndexOf("\n", restartedMarkerPos);

                        if (eolPos < 0)
                            sNotes = sNotes.Substring(0, restartedMarkerPos).TrimEnd();
                        else
                            sNotes = (sNotes.Substring(0, restartedMarkerPos).TrimEnd() + "\r\n" + sNotes.Substring(eolPos, sNotes.Length - eolPos)).TrimEnd();
                    }

                    if (!string.IsNullOrEmpty(sNotes))
                        sNotes += "\r\n";
                    // The new marker uses the current culture's short date and short time of the
                    // restart.
                    sNotes += "Restarted: " + restartAt.ToShortDateString() + " " + restartAt.ToShortTimeString();

                    // The copy of the killed record carries the rewritten notes, starts at
                    // restartAt, and gets history hint "RS" plus the 24-hour time.
                    string sNewGuid = tsLast.DuplicateRecordCore(
                        sNotes,
                        restartAt,
                        true,
                        "RS " + restartAt.ToString("HH:mm"));

                    TaskSet tsNew = string.IsNullOrEmpty(sNewGuid) ? null : this.GetTimelogSet(sNewGuid, false);
                    if (tsNew == null)
                    {
                        // The exception is caught below, so a missing copy becomes a status line
                        // and the loop moves on to the next user.
                        throw new Exception("new time log not found");
                    }

                    // The new record's GUID, not the user id, is what goes into
                    // RestartedTimerUserIds.
                    if (RestartedTimerUserIds.IndexOf(sNewGuid) < 0)
                        RestartedTimerUserIds.Add(sNewGuid);

                    string sMsg = "Restarted timer for " + tsNew.GetUserName() + " at " + restartAt.ToShortDateString() + " " + restartAt.ToShortTimeString();
                    if (!string.IsNullOrEmpty(sRestartStatus))
                        sRestartStatus += "\r\n";
                    sRestartStatus += sMsg;
                }
                catch (Exception ex)
                {
                    // A failure for one user, whether from a query or from the throw above, adds
                    // "Restart failed for" with its message and leaves the other users unaffected.
                    if (!string.IsNullOrEmpty(sRestartStatus))
                        sRestartStatus += "\r\n";
                    sRestartStatus += "Restart failed for " + sUserId + ": " + ex.Message;
                }
            }

            // True when at least one new record was created.
            return (RestartedTimerUserIds.Count > 0);
        }

        public ClientSet GetClientSet()
        {
            // These lookups read a foreign-key column of the record and load the related set; the
            // name variants return an empty string when the related record is not found.
            string sGUID = GetValue("ClientID");
            return GetClientSet(sGUID, false);
        }
        public string GetProjectId()
        {
            return GetValue("ProjectID");

        }
        public ProjectSet GetProjectSet()
        {
            string sGUID = GetValue("ProjectID");
            return GetProjectSet(sGUID, false);
        }
        public string GetProjectName()
        {
            string sGUID = GetValue("ProjectID");
            ProjectSet set = GetProjectSet(sGUID, false);
            if (set == null)
                return "";
            return set.GetValue("Name");
        }
        public string GetSubprojectId()
        {
            return GetValue("SubsystemID");

        }

        public SubprojectSet GetSubprojectSet()
        {
            string sGUID = GetValue("SubsystemID");
            return GetSubprojectSet(sGUID, false);
        }

        public string GetProjectTaskId()
        {
            return GetValue("ProjectTaskID");

        }

        public ProjectTaskSet GetProjectTaskSet()
        {
            string sGUID = GetValue("ProjectTaskID");
            return GetProjectTaskSet(sGUID, false);
        }

        public string GetProjectTaskName()
        {
            string sGUID = GetValue("ProjectTaskID");
            ProjectTaskSet set = GetProjectTaskSet(sGUID, false);
            if (set == null)
                return "";
            return set.GetValue("Name");
        }
        public UserSet GetUserSet()
        {
            string sGUID = GetValue("UserID");
            return GetUserSet(sGUID, false);
        }


        public string GetUserId()
        {
            return GetValue("UserID");

        }
        public override string GetUserName()
        {
            string sGUID = GetValue("UserID");
            UserSet set = GetUserSet(sGUID, false);
            if (set == null)
                return "";
            // The user's name is read from the "User" column of the user set.
            return set.GetValue("User");
        }
        public string GetWorkgroupName()
        {
            string sGUID = GetValue("UserID");
            UserSet set = GetUserSet(sGUID, false);
            if (set == null)
                return "";
            return set.GetParentName();
        }

        public bool UserHasFeature(string sFeature)
        {
            string sGUID = GetValue("UserID");
            // Returns false unless both the record's user and the global user set load; the
            // feature check itself runs on the global set, against this record's user.
            UserSet user = GetUserSet(sGUID, false);
            if (user == null)
                return false;

            UserSet GlobalUserSet = GetGlobalUserSet(false);
            if (GlobalUserSet == null)
                return false;
            return GlobalUserSet.HasFeature(sGUID, sFeature, true);
        }

        public DateTime GetStartTime()
        {
            string sTime = GetValue("StartTime");
            if (string.IsNullOrEmpty(sTime))
            {
                // An empty or unparseable start gives the default DateTime (year 1), which the
                // year-before-1970 checks elsewhere read as unset.
                return new DateTime();
            }

            if (!Globals.IsValidDate(sTime))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sTime);
        }

        public string GetShortStartDateAsString()
        {
            DateTime t = GetStartTime();
            // An unset start shows as an empty string instead of a year-1 date.
            if (t.Year < 1970)
                return "";
            return t.ToShortDateString();
        }

        public DateTime GetStopTime()
        {
            string sTime = GetValue("EndTime");
            if (string.IsNullOrEmpty(sTime))
            {
                return new DateTime();
            }

            if (!Globals.IsValidDate(sTime))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sTime);
        }

        public string GetStartTimeAsString()
        {
            DateTime t = GetStartTime();
            return t.ToShortDateString() + " " + t.ToShortTimeString();
        }
   
        public bool HasStopTime()
        {
            string sTime = GetValue("EndTime");
            if (string.IsNullOrEmpty(sTime))
            {
                return false;
            }

            if (!Globals.IsValidDate(sTime))
            {
                return false;
            }

            DateTime time = Globals.StringToDateTime(sTime);
            // A stop dated in 1970 or earlier counts as no stop.
            return (time.Year > 1970);
        }
        public void SetStartTime(DateTime Date)
        {
            // Unlike SetStartDateNoUpdate, this neither replaces an early date with the current
            // time, nor marks the record modified, nor recomputes anything.
            string sTime = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue("StartTime", sTime);
        }

        public void SetStopTime(DateTime Date)
        {
            // A date after 1970 is stored; anything else clears "EndTime" and makes the record a
            // running timer. Nothing is recalculated or marked modified here, so StopTimer does
            // its own recalculation.
            if (Date.Year > 1970)
            {
                string sTime = Date.ToShortDateString() + " " + Date.ToLongTimeString();
                SetValue("EndTime", sTime);
            }
            else
            {
                SetValue("EndTime", null);
            }
        }

        public string GetGroupName()
        {
            string sRetVal = "";
            UserSet set = new UserSet(this.GlobalVars);
            // Two lookups reuse one UserSet: first the record's user, then that user's parent
            // found through "ParentUID", whose "User" column is returned as the group name;
            // QueryById returning 0 at either step yields an empty string.
            int nRetVal = set.QueryById(GetValue("UserID"));
            if (nRetVal != 0)
            {
                string sGrpUID = set.GetValue("ParentUID");
                nRetVal = set.QueryById(sGrpUID);
                if (nRetVal != 0)
                {
                    sRetVal = set.GetValue("User");
                }
            }

            return sRetVal;
        }

        public string GetClientId()
        {
            return GetValue("ClientID");
        }

        public string GetClientName()
        {
            string sGUID = GetValue("ClientID");
            ClientSet set = GetClientSet(sGUID, false);
            if (set == null)
                return "";
            // Client names come from the "Company name" column.
            return set.GetValue("Company name");
        }
        public string GetSubprojectName()
        {
            string sGUID = GetValue("SubsystemID");
            SubprojectSet set = GetSubprojectSet(sGUID, false);
            if (set == null)
                return "";
            return set.GetValue("Name");
        }

        public string GetCategoryId()
        {
            return GetValue("CategoryID");
        }

        public string GetCategoryName()
        {
            string sGUID = GetValue("CategoryID");
            CategorySet set = GetCategorySet(sGUID, false);
            if (set == null)
                return "";
            return set.GetValue("Name");
        }

        public double GetCategoryClientRate()
        {
            string sGUID = GetValue("CategoryID");
            CategorySet set = GetCategorySet(sGUID, false);
            if (set == null)
                return 0;

            // Returns 0 when the category cannot be loaded.
            return set.GetClientRate();
        }

        public override DateTime GetStartDate()
        {
            string sTime = GetValue("StartTime");
            // Same parsing as GetStartTime, except that empty text goes straight to IsValidDate.
            if (!Globals.IsValidDate(sTime))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sTime);
        }

        public DateTime GetStopDate()
        {
            return GetEndDate();
        }

        //------------------------- interface for gantt
        public override DateTime GetFinishDate()
        { 
            // The gantt finish is the end time, so a running record reports the default DateTime.
            return GetEndDate();
        }
        public DateTime GetEndDate()
        {
            string sTime = GetValue("EndTime");
            if (!Globals.IsValidDate(sTime))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sTime);
        }
        /// --------------------------------------------
        public bool IsThisTimelogRunning()
        {
            DateTime finish = GetEndDate();
            // Running means the end is before 1970, which includes an empty or unparseable end.
            return (finish.Year < 1970);
        }

        //-------------------------- interface for gantt
        public override void SetDateRange(DateTime StartDate, DateTime EndDate)
        {

            // A range inside one calendar day, or exactly 24 hours long, is treated as a whole-day
            // placement and turned into a one-hour slot: midnight to the next midnight becomes
            // 8:00 to 9:00.
            bool bSameDateWOTimes = (StartDate.Date == EndDate.Date);
            bool bSameDateButMaxTime = ((EndDate - StartDate).TotalHours == 24);

            if (bSameDateWOTimes || bSameDateButMaxTime)
            {
                if (StartDate.Hour == 0)
                    StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 8, 0, 0);
                // An end at midnight or at 23:59:59 becomes one hour after the start, which may
                // have just been moved; other ends are kept.
                if (EndDate.Hour == 0 || (EndDate.Hour == 23 && EndDate.Minute == 59 && EndDate.Second == 59))
                    EndDate = StartDate.AddHours(1);
            }


            // The start is set before the stop: SetStartUpdate may shift the end or the duration
            // according to the user's feature, and SetStopUpdate then fixes the end and recomputes
            // the duration from the two times.
            SetStartUpdate(StartDate);
            SetStopUpdate(EndDate);
        }

        //------------------------ rounding for time logs
        public void UpdateRounding()
        {
            string sUid = GetValue("UserID");
            long nDur = Globals.StringToLong(GetValue("Duration"));

            // The global user set is reloaded before the rounding settings are read, and the
            // result is stored back on GlobalVars for later callers.
            this.GlobalVars.GlobalUserSet = GetGlobalUserSet(true); //The user could have changed
            RoundingVars rndvar = this.GlobalVars.GlobalUserSet.GetRoundingVars(sUid, nDur);
            // A rounding step of zero minutes or less disables rounding.
            if (rndvar.nRoundMinutes <= 0)
                return;

            // if we're rounding the duration
            if (rndvar.nRoundField == RoundingVars.RND_FIELD.DURATION)
            {
                int nDurationSeconds = Globals.StringToLong(GetValue("Duration"));
                // RoundsSeconds decides direction and step; the rounded seconds replace
                // "Duration", and the record is saved through base.Update.
                nDurationSeconds = rndvar.RoundsSeconds(nDurationSeconds);
                SetValue("Duration", nDurationSeconds.ToString());
                base.Update();
            }

            // If we're rounding the start and stop times
            if (rndvar.nRoundField == RoundingVars.RND_FIELD.STARTSTOP)
            {
                // Round the start and stop times, leaving the 
                // duration value intact
                string sTime;
                sTime = GetValue("StartTime");

                // If either time is missing or invalid, start/stop rounding stops with nothing
                // changed.
                if (!Globals.IsValidDate(sTime))
                    return;
                DateTime dtStart = Convert.ToDateTime(sTime);

                sTime = GetValue("EndTime");
                if (!Globals.IsValidDate(sTime))
                    return;
                DateTime dtFinish = Convert.ToDateTime(sTime);

                // Only the time of day is rounded; the date part is kept, and the rounded seconds
                // are added back to it.
                int nStartSeconds = (int)dtStart.TimeOfDay.TotalSeconds;
                int nFinishSeconds = (int)dtFinish.TimeOfDay.TotalSeconds;
                nStartSeconds = rndvar.RoundsSeconds(nStartSeconds);
                nFinishSeconds = rndvar.RoundsSeconds(nFinishSeconds);

                dtStart = dtStart.Date + new TimeSpan(0, 0, 0, nStartSeconds);
                dtFinish = dtFinish.Date + new TimeSpan(0, 0, 0, nFinishSeconds);

                // Are we about to round to equal start and stop times?
                // We can only avoid this if "up" was the direction.
                if (dtStart == dtFinish)
                {
                    // Hey, we don't want identical start and stop values
                    if (rndvar.nRoundUpDown == RoundingVars.RND_UPDOWN.UP ||
                        rndvar.nRoundUpDown == RoundingVars.RND_UPDOWN.UPDOWNNOZERO)
                    {
                        // Only up-type rounding pulls the start back: with 15-minute rounding, a
                        // start and finish that both land on 10:15 become 10:00 to 10:15; other
                        // directions keep the equal times and a zero duration.
                        dtStart = dtStart - new TimeSpan(0, 0, rndvar.nRoundMinutes, 0);
                    }
                }

                TimeSpan tSpan = dtFinish - dtStart;
                // The duration is recomputed from the rounded times and never goes below 0, so it
                // matches the new start and end.
                string sDur = Convert.ToString(Globals.max((long)tSpan.TotalSeconds, 0));
                string sYear = dtStart.ToShortDateString() + " " + dtStart.ToLongTimeString();
                string sYear2 = dtFinish.ToShortDateString() + " " + dtFinish.ToLongTimeString();
                SetValue("StartTime", sYear);
                SetValue("EndTime", sYear2);
                SetValue("Duration", sDur);
                base.Update();
            }
            //History not needed here because both calling functions handle it (and it wouldn't be current anyway)
        }


        /// ------------------------------ New Record funcs for grid touch

        //temporarily overriding how timlogs get created for the new toolbar button mode - 1/20/2021
        public string CreateNewTimelog(DateTime Start, string sNotes)
        {
            // Passes an empty name and user so that UIActionCreateNewRecord fills in defaults,
            // then stores the notes and saves; an empty string means no record was made.
            TaskSet PriorTask = ((TaskSet)this.UIActionCreateNewRecord("", Start, ""));
            if (PriorTask == null)
                return "";
            PriorTask.SetNotes(sNotes);
            PriorTask.Update();
            return PriorTask.GetGUID(); 
        }

        public override BaseDataSet UIActionCreateNewRecord(string sName, DateTime NewStart, string sUserId)
        {
            ScheduleSet SchedSet = new ScheduleSet(this.GlobalVars);


            // Need to know which user is owed the timelog
            if (string.IsNullOrEmpty(sUserId) && this.GlobalVars.UserLogin != null)
            {
                // An empty user id falls back to the logged-in user and then to the first
                // administrator.
                sUserId = this.GlobalVars.UserLogin.sUserId;
            }
            if (string.IsNullOrEmpty(sUserId))
            {
                // Assign to an administrator,
                // rather than the 1st item in the user list, which
                // is often a global.
                UserSet users = new UserSet(this.GlobalVars);
                sUserId = users.QueryFirstAdminUserId();
            }

            if (string.IsNullOrEmpty(sName))
                sName = "Created on " + System.DateTime.Now.ToString();

            // If the start time is midnight - move it to the
            // first working hour for the user
            if (NewStart.Year > 1970 && NewStart.Hour == 0)
            {
                // Move this to the first working hour on the selected date
                NewStart = SchedSet.GetFirstWorkingHour(sUserId, NewStart);
            }

            // If we have a newly created task set for a specific
            // user - search for recent timelog records, and copy
            // the values of the most recent one found.
            string sGuid = "";
            TaskSet tset = new TaskSet(this.GlobalVars);
            // A record by the same user within the last 7 days (604800 seconds) serves as a
            // template, and sGuid receives its id.
            if (tset.QueryRecentRecord(sUserId,
                (int)new TimeSpan(7, 0, 0, 0).TotalSeconds, ref sGuid))
            {
                TaskSet tsetSource = new TaskSet(this.GlobalVars);
                tsetSource.QueryById(sGuid);
                if (tsetSource.HasRecord())
                {
                    TaskSet tsNew = new TaskSet(this.GlobalVars);
                    // The copy gets the requested user and start. If the copied duration was
                    // non-zero, SetActualWorkUpdate(0) then sets the end to start plus zero, so
                    // the new log begins with equal start and end.
                    TaskSet tsetRetVal = tsNew.CopyRecord(tsetSource);
                    tsetRetVal.SetUserIdUpdate(sUserId);
                    tsetRetVal.SetStartUpdate(NewStart);

                    tsetRetVal.SetActualWorkUpdate(0);
                    // "Desc" holds the given name or the generated "Created on" text.
                    tsetRetVal.SetValue("Desc", sName);

                    // Below needed for iOS-created timelogs to show as manual
                    tsetRetVal.SetValue("EntryType", "1");

                    tsetRetVal.Update();
                    return tsetRetVal;
                }
            }

            CategorySet cset = new CategorySet(this.GlobalVars);
            TaskSet tsetRetVal2 = new TaskSet(this.GlobalVars);
            // Without a template, a blank record gets the start, the name, the user and the
            // default category.
            tsetRetVal2.CreateRecord();

            tsetRetVal2.SetStartUpdate(NewStart);
            tsetRetVal2.SetValue("Desc", sName);

            // sUserId now holds a value either specified or
            // taken from the current logged in user.
            tsetRetVal2.SetUserIdUpdate(sUserId);
            tsetRetVal2.SetCategoryIdUpdate(cset.QueryDefaultCategoryId());

            // Below needed for iOS-created timelogs to show as manual
            tsetRetVal2.SetValue("EntryType", "1");

            tsetRetVal2.Update();
            return tsetRetVal2;
        }

        public override void UIActionSaveRecord()
        {
            base.UIActionSaveRecord();
        }

        public override void UIActionSetGridValue(RecordsetGridDisplayOptions DisplayOptions,
            BaseDataSet RowRecordset,
            string sDbColumn, object OldValue, object NewValue, 
            out string sUpdatedRecordId)
        {
            sUpdatedRecordId = "";

            string sValue = NewValue.ToString();
            // The column name is normalized by stripping the table prefix and the brackets: with
            // table T, "[T].[StartTime]" becomes "StartTime".
            sDbColumn = sDbColumn.Replace(this.sDbTable + ".", "");
            sDbColumn = sDbColumn.Replace("[" + this.sDbTable + "].", "");
            sDbColumn = sDbColumn.Replace("[", "");
            sDbColumn = sDbColumn.Replace("]", "");

            // Time-period columns go to the period handler when their dates parse and are ignored
            // otherwise; either way the method returns here.
            if (IsTimePeriodColumn(sDbColumn))
            {
                DateTime StartDate = new DateTime();
                DateTime EndDate = new DateTime();
                if (ParseTimePeriodDates(sDbColumn, out StartDate, out EndDate))
                {
                    UIActionSetTimePeriodValue(DisplayOptions, RowRecordset,
                        StartDate, EndDate, NewValue, OldValue, out sUpdatedRecordId);
                }
                return;
            }


            if (RowRecordset != null)
            {
                // For 'processed' columns, use the business object specific
                // function.
                switch (sDbColumn)
                {
                    // Start, end and duration edits go through the UIAction methods, so dependent
                    // fields and costs are recomputed before the save; any other column is set
                    // directly and saved.
                    case "StartTime":
                        RowRecordset.UIActionMoveToNewStartDate(Globals.StringToDateTime(sValue));
                        return;
                    case "EndTime":
                        RowRecordset.UIActionMoveEndDateOnly(Globals.StringToDateTime(sValue));
                        return;
                    case "Duration":
                        RowRecordset.UIActionSetActualWork(Globals.StringToDouble(sValue));
                        return;
                }

                RowRecordset.SetPropertyObjectValue(sDbColumn, sValue);
                RowRecordset.Update();
            }
        }


        public override void UIActionPrepareForEdit(BaseDisplayOptions DisplayOptions,
            bool bNewRecord, out string sDisplayUIMsg)
        {
            sDisplayUIMsg = "";

            // Only new records with display options take the user and project from the active
            // filters; the reset that follows does not touch those two fields, so they survive it.
            if (bNewRecord && DisplayOptions != null)
            {
                // Set the User value to match the filtered value
                string sFilteredUid;
                string sDisplayWarn;
                DisplayOptions.GetFilteredUser(this.GlobalVars.UserLogin, false,
                    out sFilteredUid, out sDisplayWarn);

                // Support a new ("Projects") filter as well
                string sProjId = DisplayOptions.GetFilterValue("Projects");

                if (!string.IsNullOrEmpty(sFilteredUid))
                    SetUserId(sFilteredUid);
                if (!string.IsNullOrEmpty(sProjId))
                    SetProjectIdUpdate(sProjId);
               
                this.ResetNewRecordValues();
            }
        }

        // This resets certain values, when creating a new timelog record.
        // For example, copying a billed value would be bad for a new
        // record.
        public override void ResetNewRecordValues()
        {
            SetValue("Desc", "");
            SetValue("Billed", "false");
            SetValue("Approved", "0");
            SetValue("ClientApproved", "0");
            SetValue("ClientRate", "0");
            SetValue("CostSalary", "0");
            SetValue("CostClient", "0");
            SetValue("EntryType", "0"); // Default to timer
            SetValue("OvertimeDur", "0");
            SetValue("InvoiceID", "");
        }

        public override void UIActionMoveToNewStartDate(DateTime NewStart)
        {
            // Each of these wrappers applies one Update-suffixed setter and then saves; the
            // start-only variant keeps the end and recomputes the duration instead.
            SetStartUpdate(NewStart);
            this.Update();
        }
        public override void UIActionMoveStartDateOnly(DateTime NewStart)
        {
            SetStartOnlyUpdate(NewStart);
            this.Update();
        }
        public override void UIActionMoveEndDateOnly(DateTime NewFinish)
        {
            SetStopUpdate(NewFinish);
            this.Update();
        }
        public override void UIActionSetActualWork(double dHours)
        {
            SetActualWorkUpdate(dHours);
            this.Update();
        }

        public override void UIActionSetTimePeriodValue(RecordsetGridDisplayOptions DisplayOptions, BaseDataSet RowRecordset,
            DateTime StartDate, DateTime EndDate,
            object NewValue, object OldValue, out string sUpdatedRecordId)
        {
            sUpdatedRecordId = "";

            if (NewValue == null)
                return;

            // Time-off rows handle their own cells.
            if (RowRecordset is TimeOffReasonSet || RowRecordset is TimeOffSet)
            {
                RowRecordset.UIActionSetTimePeriodValue(
                    DisplayOptions, RowRecordset, StartDate, EndDate,
                    NewValue, OldValue, out sUpdatedRecordId);
                return;
            }

            // If the old value was empty - we're creating a
            // new timelog - not updating an existing record.
            if (OldValue == null
                || OldValue is DBNull
                || (OldValue is string && string.IsNullOrEmpty(OldValue as string)))
            {
                // An empty old cell means no log exists for the period, so a new log is added with
                // the typed hours.
                UIActionAddNewTimelog(DisplayOptions, RowRecordset, StartDate,
                    Globals.StringToDouble(NewValue), out sUpdatedRecordId);
                return;
            }

            // Convert the new value to a "recordset list value"
            if (NewValue != null && NewValue is string)
            {
                // Plain strings are turned into RecordSetListValue so that both sides expose
                // DoubleValue and the matching records.
                NewValue = new RecordSetListValue(NewValue as string, false);
            }
            if (OldValue != null && OldValue is string)
            {
                OldValue = new RecordSetListValue(OldValue as string, false);
            }

            RecordSetListValue NewList = (RecordSetListValue)NewValue;
            RecordSetListValue OldList = (RecordSetListValue)OldValue;

            // Don't do anything if the value didn't change
            if (NewList.DoubleValue == OldList.DoubleValue)
                return;

            // Don't allow negative values
            if (NewList.DoubleValue < 0)
                return;

            // If the old value lists no records, the logs behind the cell are queried for the
            // period.
            if (OldList.Recordsets.Count == 0)
            {
                TaskSet tset = new TaskSet(this.GlobalVars);
                OldList = tset.QueryRecordSetListValue(DisplayOptions, RowRecordset, StartDate, EndDate, OldValue);
            }

            // If anything is left afterwards - we CAN'T be adding a new
            // timelog, because this function handled the adding case
            // above. So check the scenarios here.
            bool bDeleteTimelog = (NewList.DoubleValue == 0);

            // Zero deletes the matching logs; otherwise the difference is added or removed, so 3.0
            // to 4.5 adds 1.5 hours, 3.0 to 1.0 removes 2.0, and 3.0 to 0 deletes.
            bool bIncrease = (NewList.DoubleValue > OldList.DoubleValue);
            double AddedHours = bIncrease ? NewList.DoubleValue - OldList.DoubleValue : 0;
            double SubHours = !bIncrease ? OldList.DoubleValue - NewList.DoubleValue : 0;

            // Apply the change to all matching time logs
            if (bDeleteTimelog)
            {
                UIActionDelTimePeriodValues(DisplayOptions, RowRecordset,
                    StartDate, EndDate, NewList, OldList);
            }
            else if (bIncrease)
            {
                UIActionAddTimePeriodValues(DisplayOptions, RowRecordset,
                    StartDate, EndDate, NewList, OldList, AddedHours, out sUpdatedRecordId);
            }
            else
            {
                UIActionSubTimePeriodValues(DisplayOptions, RowRecordset,
                    StartDate, EndDate, NewList, OldList, SubHours, out sUpdatedRecordId);

            }
        }
    }
}
