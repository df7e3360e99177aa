/*
 * Stores weekly work schedules in the Schedules table and turns them into time spans. Each row
 * holds seven day strings (comma-separated ranges, "Off" or "Flex") and seven hour counts in
 * seconds. RenderUserSchedule lays out Monday-based weeks and fills each from the user's row dated
 * to that Monday, else the undated default row, else a built-in weekday pattern. It then drops
 * holidays and clamps to the range. Its output, an ArrayList of alternating start and stop
 * DateTimes where a midnight start marks a flex day, feeds the hour, day and end-date methods.
 * Remaining overrides drive the grid, menus and property forms.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.DirectoryServices;
using System.ComponentModel;

namespace cysafen
{
    public class ScheduleSet : BaseDataSet
    {
        /// <summary>
        /// Sets the table name, display texts, required right and the four adapter commands; the
        /// insert, update and delete commands write changed rows of the Schedules table back
        /// through DataAdapter.
        /// </summary>
        public ScheduleSet(GlobalVars gv)
            : base(gv)
        {
            // RecordSet class constructor.
            sDbTable = "Schedules"; // database table to query and update
            sImageName = Images.TIMER_RUNNING_ENABLED; // the big icon in the result pane

            // Use this name for this class in the gui, i.e. the property page title, the menu item, etc.
            sDisplayName = "Employee schedules";
            // Use this as a fuller description of what this object is, i.e. in a tooltip.
            sDisplayDesc = "Daily work times and total hours";

            // The grid order by SQL.
            // Must update SelectCommand when changing.
            sDbOrderBy = "Schedules.UserID";

            // Only administrator's can edit schedules
            nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_USERS;

            // Who do we need?
            InterestedTypes = new List<Type>() { typeof(UserSet) };

            // Command used to query the database on Fill(None)
            SelectCommand = new OleDbCommand("SELECT * FROM Schedules ORDER BY Schedules.UserID", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // Command used to update database.
            UpdateCommand = new OleDbCommand("UPDATE Schedules SET Modified = ?, UserID = ?, StartDate = ?, SchedMon = ?, SchedTue = ?, SchedWed = ?, SchedThu = ?, SchedFri = ?, SchedSat = ?, SchedSun = ?, HoursMon = ?, HoursTue = ?, HoursWed = ?, HoursThu = ?, HoursFri = ?, HoursSat = ?, HoursSun = ?, MinDaily = ?, MaxDaily = ?, MinWeekly = ?, MaxWeekly = ?, Popups = ? WHERE (GUID = ?)", Connection);
            // OLE DB binds parameters by position, not by name, so these Add calls must stay in
            // the same order as the ? markers in the SQL above; each parameter's last argument is
            // the DataRow column its value is read from during an update.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SchedMon", OleDbType.VarWChar, 255, "SchedMon"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SchedTue", OleDbType.VarWChar, 255, "SchedTue"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SchedWed", OleDbType.VarWChar, 255, "SchedWed"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SchedThu", OleDbType.VarWChar, 255, "SchedThu"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SchedFri", OleDbType.VarWChar, 255, "SchedFri"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SchedSat", OleDbType.VarWChar, 255, "SchedSat"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SchedSun", OleDbType.VarWChar, 255, "SchedSun"));
            // Hour columns hold whole seconds as 4-byte integers, so 8 hours is 28800.
            UpdateCommand.Parameters.Add(new OleDbParameter("HoursMon", OleDbType.Integer, 4, "HoursMon"));
            UpdateCommand.Parameters.Add(new OleDbParameter("HoursTue", OleDbType.Integer, 4, "HoursTue"));
            UpdateCommand.Parameters.Add(new OleDbParameter("HoursWed", OleDbType.Integer, 4, "HoursWed"));
            UpdateCommand.Parameters.Add(new OleDbParameter("HoursThu", OleDbType.Integer, 4, "HoursThu"));
            UpdateCommand.Parameters.Add(new OleDbParameter("HoursFri", OleDbType.Integer, 4, "HoursFri"));
            UpdateCommand.Parameters.Add(new OleDbParameter("HoursSat", OleDbType.Integer, 4, "HoursSat"));
            UpdateCommand.Parameters.Add(new OleDbParameter("HoursSun", OleDbType.Integer, 4, "HoursSun"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MinDaily", OleDbType.Integer, 4, "MinDaily"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MaxDaily", OleDbType.Integer, 4, "MaxDaily"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MinWeekly", OleDbType.Integer, 4, "MinWeekly"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MaxWeekly", OleDbType.Integer, 4, "MaxWeekly"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Popups", OleDbType.Integer, 4, "Popups"));
            // GUID comes last because it fills the WHERE marker; the row is matched by GUID alone,
            // and its other stored values are not compared.
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Command used to insert a row into the database.
            InsertCommand = new OleDbCommand("INSERT INTO Schedules ([GUID], [Created], [Modified], [UserID], [StartDate], [SchedMon], [SchedTue], [SchedWed], [SchedThu], [SchedFri], [SchedSat], [SchedSun], [HoursMon], [HoursTue], [HoursWed], [HoursThu], [HoursFri], [HoursSat], [HoursSun], [MinDaily], [MaxDaily], [MinWeekly], [MaxWeekly], [Popups]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            // Same positional rule as the update: the order here must match the bracketed column
            // list, which unlike the update also sets Created.
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
            InsertCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("SchedMon", OleDbType.VarWChar, 255, "SchedMon"));
            InsertCommand.Parameters.Add(new OleDbParameter("SchedTue", OleDbType.VarWChar, 255, "SchedTue"));
            InsertCommand.Parameters.Add(new OleDbParameter("SchedWed", OleDbType.VarWChar, 255, "SchedWed"));
            InsertCommand.Parameters.Add(new OleDbParameter("SchedThu", OleDbType.VarWChar, 255, "SchedThu"));
            InsertCommand.Parameters.Add(new OleDbParameter("SchedFri", OleDbType.VarWChar, 255, "SchedFri"));
            InsertCommand.Parameters.Add(new OleDbParameter("SchedSat", OleDbType.VarWChar, 255, "SchedSat"));
            InsertCommand.Parameters.Add(new OleDbParameter("SchedSun", OleDbType.VarWChar, 255, "SchedSun"));
            InsertCommand.Parameters.Add(new OleDbParameter("HoursMon", OleDbType.Integer, 4, "HoursMon"));
            InsertCommand.Parameters.Add(new OleDbParameter("HoursTue", OleDbType.Integer, 4, "HoursTue"));
            InsertCommand.Parameters.Add(new OleDbParameter("HoursWed", OleDbType.Integer, 4, "HoursWed"));
            InsertCommand.Parameters.Add(new OleDbParameter("HoursThu", OleDbType.Integer, 4, "HoursThu"));
            InsertCommand.Parameters.Add(new OleDbParameter("HoursFri", OleDbType.Integer, 4, "HoursFri"));
            InsertCommand.Parameters.Add(new OleDbParameter("HoursSat", OleDbType.Integer, 4, "HoursSat"));
            InsertCommand.Parameters.Add(new OleDbParameter("HoursSun", OleDbType.Integer, 4, "HoursSun"));
            InsertCommand.Parameters.Add(new OleDbParameter("MinDaily", OleDbType.Integer, 4, "MinDaily"));
            InsertCommand.Parameters.Add(new OleDbParameter("MaxDaily", OleDbType.Integer, 4, "MaxDaily"));
            InsertCommand.Parameters.Add(new OleDbParameter("MinWeekly", OleDbType.Integer, 4, "MinWeekly"));
            InsertCommand.Parameters.Add(new OleDbParameter("MaxWeekly", OleDbType.Integer, 4, "MaxWeekly"));
            InsertCommand.Parameters.Add(new OleDbParameter("Popups", OleDbType.Integer, 4, "Popups"));

            // Command used to delete a row from the database.
            DeleteCommand = new OleDbCommand("DELETE FROM Schedules WHERE ([GUID] = ?)", Connection);
            // Rows are deleted by GUID alone.
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Associate the commands with the database table.
            DataAdapter.SelectCommand = SelectCommand;
            // The adapter picks a command by row state when Update runs: modified rows use
            // UpdateCommand, added rows InsertCommand and deleted rows DeleteCommand.
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Returns a new, unfilled ScheduleSet that shares this instance's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new ScheduleSet(GlobalVars);
        }

        //
        // Make changes to DataRow after the framework sets defaults.
        //
        public override void InitRowEnd(ref DataRow NewRow)
        {
            // Defaults use the text format that ParseScheduleTerm reads: ranges separated by
            // commas, each split at its hyphen; "Off" is recognized by ParseSchedule and yields no
            // working time.
            NewRow["SchedMon"] = "8 AM - 12 PM, 1 PM - 6 PM";
            NewRow["SchedTue"] = "8 AM - 12 PM, 1 PM - 6 PM";
            NewRow["SchedWed"] = "8 AM - 12 PM, 1 PM - 6 PM";
            NewRow["SchedThu"] = "8 AM - 12 PM, 1 PM - 6 PM";
            NewRow["SchedFri"] = "8 AM - 12 PM, 1 PM - 6 PM";
            NewRow["SchedSat"] = "Off";
            NewRow["SchedSun"] = "Off";
            // Hours are stored as seconds, so 8.0 * 3600.0 gives 28800, written into the row as
            // text; RenderSchedule and the grid divide by 3600 again.
            NewRow["HoursMon"] = (8.0 * 3600.0).ToString();
            NewRow["HoursTue"] = (8.0 * 3600.0).ToString();
            NewRow["HoursWed"] = (8.0 * 3600.0).ToString();
            NewRow["HoursThu"] = (8.0 * 3600.0).ToString();
            NewRow["HoursFri"] = (8.0 * 3600.0).ToString();
            NewRow["HoursSat"] = (0.0).ToString();
            NewRow["HoursSun"] = (0.0).ToString();
        }

        /// <summary>
        /// Loads every schedule row of one user into this instance's Schedules table, dated and
        /// undated alike, ordered by StartDate, and returns the row count, or 0 if the table is
        /// absent. DataAdapter.SelectCommand stays set to this query afterwards.
        /// </summary>
        public int QueryByUserId(string sUserId)
        {
            string sClause = "";
            sClause += "UserId = ?";
            SelectCommand = new OleDbCommand("SELECT * FROM Schedules WHERE " + sClause + " ORDER BY StartDate ASC", Connection);
            // The value binds to the single ? marker by position; a null id is sent as an empty
            // string.
            SelectCommand.Parameters.AddWithValue("UserId", sUserId ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nNumRecords = 0;
            DataTable ThisTable = Tables["Schedules"];
            // The table indexer returns null when no table of that name exists, so the count then
            // stays 0.
            if (ThisTable != null) nNumRecords = ThisTable.Rows.Count;
            return nNumRecords;
        }

        /// <summary>
        /// Loads one user's rows for a single start date. A StartTime after 1970 selects rows whose
        /// StartDate equals it exactly; 1970 or earlier, such as new DateTime(0) whose year is 1,
        /// selects the undated default rows instead: a NULL StartDate or one before 2000-01-01.
        /// </summary>
        public int QueryByUserId(string sUserId, DateTime StartTime)
        {
            string sClause = "";
            sClause += "UserId = ?";
            sClause += " AND (";
            if (StartTime.Year > 1970)
            {
                // The date is spliced into the SQL as a literal from
                // Globals.BuildSQLQueryDateString, so only the user id is bound to the ? marker.
                string sSQLDateTime = Globals.BuildSQLQueryDateString(GlobalVars, StartTime, true);
                sClause += "(StartDate = " + sSQLDateTime + ")";
            }
            else
            {
                sClause += "(StartDate IS NULL) OR (StartDate < '2000-01-01')";
            }
            // The closing parenthesis keeps the OR of the default branch inside the AND with the
            // user test, e.g. UserId = ? AND ((StartDate IS NULL) OR (StartDate < '2000-01-01')).
            sClause += ")";
            SelectCommand = new OleDbCommand("SELECT * FROM Schedules WHERE " + sClause + " ORDER BY StartDate ASC", Connection);
            SelectCommand.Parameters.AddWithValue("UserId", sUserId ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int nNumRecords = 0;
            DataTable ThisTable = Tables["Schedules"];
            if (ThisTable != null) nNumRecords = ThisTable.Rows.Count;
            return nNumRecords;
        }

        /// <summary>
        /// Builds the flat start/stop list for one user. The steps must run in this order: create
        /// week slots, let dated rows claim their weeks, fill the rest with the default,
        /// concatenate the weeks, remove holidays, and only then clamp everything to the range.
        /// bCalDateTimeOff reaches SubtractHolidays only.
        /// </summary>
        public void RenderUserSchedule(string sUserId, DateTime BeginTime, DateTime EndTime, ref ArrayList StartStops, bool bCalDateTimeOff = false)
        {
            // The caller's list is emptied first, so an early return below leaves it empty rather
            // than holding stale spans.
            StartStops.Clear();

            // An empty user id or an empty or reversed range yields no spans; these checks use the
            // original times, before the 1970 substitution below.
            if (sUserId == null || sUserId.Length == 0) return;
            if (BeginTime >= EndTime) return;

            DateTime RenderBeginTime = BeginTime;
            DateTime RenderEndTime = EndTime;

            // A date before 1970 counts as unset and becomes today at 08:00, so a BeginTime of new
            // DateTime(0) with a real EndTime renders from this morning.
            if (RenderBeginTime.Year < 1970)
            {
                RenderBeginTime = DateTime.Now.Date;
                RenderBeginTime = new DateTime(RenderBeginTime.Year, RenderBeginTime.Month, RenderBeginTime.Day, 8, 0, 0);
            }

            if (RenderEndTime.Year < 1970)
            {
                RenderEndTime = DateTime.Now.Date;
                RenderEndTime = new DateTime(RenderEndTime.Year, RenderEndTime.Month, RenderEndTime.Day, 8, 0, 0);
            }

            // Weeks holds each Monday at midnight across the range; Schedules is a parallel list
            // with one slot per week that starts as null and later holds that week's rendered
            // spans.
            ArrayList Weeks = new ArrayList();
            ArrayList Schedules = new ArrayList();
            BuildWeeksRenderArray(RenderBeginTime, RenderEndTime, ref Weeks, ref Schedules);

            // Comes from the GlobalVars cache, so rows added or edited since this user was first
            // queried are not seen until ClearUserScheduleSetDictionary is called.
            ScheduleSet userScheduleSet = GetUserScheduleSet(sUserId);
            if (userScheduleSet == null) userScheduleSet = new ScheduleSet(GlobalVars);
            userScheduleSet.GetNumRecords();

            // There is no user specific schedule for a user, just in case they want to rely on the 
            // built in default.
            ScheduleSet queryScheduleSet = new ScheduleSet(GlobalVars);
            // Passing new DateTime(0), whose year is 1, selects the undated default rows; only the
            // first row returned is used as this user's default week.
            queryScheduleSet.QueryByUserId(sUserId, new DateTime(0));
            DataTable tbl = queryScheduleSet.Tables["Schedules"];
            DataRow OnlyDefaultScheduleRow = null;
            if (tbl != null && tbl.Rows.Count > 0)
            {
                OnlyDefaultScheduleRow = tbl.Rows[0];
            }

            // Now render user specific schedules into their weeks.
            userScheduleSet.RenderSchedulesIntoWeeks(RenderBeginTime, RenderEndTime, ref Weeks, ref Schedules);

            // If we don't have a user specific schedule in a range use defaults.
            RenderDefaultScheduleIntoWeeks(OnlyDefaultScheduleRow, ref Weeks, ref Schedules, ref StartStops);

            // Merge Schedules array together.
            AddRenderedWeeksToArray(ref Schedules, ref StartStops);

            // Subtract off Holidays
            SubtractHolidays(sUserId, RenderBeginTime, RenderEndTime, ref StartStops, bCalDateTimeOff);

            // Clamping runs last, after holidays are gone, so spans of the partial first and last
            // weeks that lie outside the range collapse to empty and are removed.
            LimitStartStopsToRange(RenderBeginTime, RenderEndTime, ref StartStops);
        }

        /// <summary>
        /// Total hours in the clamped spans; e.g. Monday 00:00 to Thursday 00:00 under the built-in
        /// default of 8-12 and 13-17 gives 3 × 8 = 24, less any holiday days.
        /// </summary>
        public double GetScheduledHours(string sUserId, DateTime BeginTime, DateTime EndTime)
        {
            ArrayList StartStops = new ArrayList();
            RenderUserSchedule(sUserId, BeginTime, EndTime, ref StartStops);

            double dScheduledHours = CalcHoursWorked(StartStops);
            return dScheduledHours;
        }

        /// <summary>
        /// Counts distinct days among the span starts, assuming time order: a day is added whenever
        /// a start's day or month differs from the previous pair's. E.g. Mon 8-12, Mon 13-17, Tue
        /// 8-12 gives 2. The year is not compared.
        /// </summary>
        public double CalcWholeDaysWorked(ArrayList StartStops)
        {
            double dNumWholeDaysWorked = 0.0;

            int nNumStartStops = StartStops.Count;
            int nCurDay = -1;
            int nCurMonth = -1;
            for (int i = 0; i < nNumStartStops; i++, i++)
            {
                DateTime StartStart = (DateTime)StartStops[i];
                int nDay = StartStart.Day;
                int nMonth = StartStart.Month;

                if (nDay != nCurDay || nMonth != nCurMonth)
                {
                    dNumWholeDaysWorked += 1.0;
                    nCurDay = nDay;
                    nCurMonth = nMonth;
                }
            }

            return dNumWholeDaysWorked;
        }

        /// <summary>
        /// Elapsed time in fractional days regardless of any schedule, e.g. Monday 08:00 to
        /// Wednesday 20:00 gives 2.5; the user id does not enter the result.
        /// </summary>
        public double CalcCalendarDaysWorked(string sUserId, DateTime BeginTime, DateTime EndTime)
        {
            TimeSpan DeltaTime = EndTime - BeginTime;
            return DeltaTime.TotalDays;
        }

        /// <summary>
        /// Finds the moment at which dFindHours of working time have passed, walking the spans in
        /// order and adding up their lengths. Returns new DateTime(0) when the list holds fewer
        /// hours than asked, which callers detect by its year being before 1970. Begin only matters
        /// on flex days.
        /// </summary>
        public DateTime CalcEndDateByHours(DateTime Begin, ref ArrayList StartStops, double dFindHours)
        {
            double dCurHoursWorked = 0.0;

            double dPrevHoursWorked = 0.0;
            double dAccumSeconds = 0.0;
            int nNumStartStops = StartStops.Count;
            for (int i = 0; i < nNumStartStops; i++, i++)
            {
                DateTime StartStart = (DateTime)StartStops[i];
                DateTime StartEnd = (DateTime)StartStops[i + 1];
                int nIdx = i;

                TimeSpan SpanSS = StartEnd - StartStart;
                dAccumSeconds += SpanSS.TotalSeconds;
                dCurHoursWorked = dAccumSeconds / 3600.0;               

                // A flex span's stored times are midnight plus the day's hours rather than real
                // clock times, so its end is worked out separately below.
                bool bFlexDay = IsFlex(StartStops, i);

                // The target falls inside this span; dPrevHoursWorked holds the total before it.
                if (dCurHoursWorked >= dFindHours)
                {
                    DateTime PossibleEndTime = StartEnd;
                    if (bFlexDay)
                    {
                        // A flex day starts at Begin if Begin falls on it, otherwise at 08:00 that
                        // day, and the hours still needed are added. E.g. Begin Tuesday 10:00 on a
                        // flex Tuesday with 5 hours still needed gives 10:00 + 5 h = 15:00.
                        if (Globals.SameDay(PossibleEndTime, Begin)) PossibleEndTime = Begin;
                        else PossibleEndTime = new DateTime(PossibleEndTime.Year, PossibleEndTime.Month, PossibleEndTime.Day, 8, 0, 0);
                        DateTime RealPossibleEndTime = PossibleEndTime;
                        int nNumSeconds = (int)Math.Round((dFindHours - dPrevHoursWorked) * 3600.0);
                        PossibleEndTime += new System.TimeSpan(0, 0, 0, nNumSeconds);
                        // If adding the hours crossed midnight, the time past midnight is carried
                        // onto the next span's start, taken as 08:00 for a flex day. E.g. a flex
                        // day started at 20:00 with 6 hours needed reaches 02:00, and the 2 hours
                        // move onto a flex next day as 10:00.
                        if (!Globals.SameDay(PossibleEndTime, RealPossibleEndTime))
                        {
                            DateTime MidnightOfPEndTime = new DateTime(PossibleEndTime.Year, PossibleEndTime.Month, PossibleEndTime.Day, 0, 0, 0);
                            TimeSpan DeltaTime = PossibleEndTime - MidnightOfPEndTime;
                            // Ensures the next pair, at i + 2 and i + 3, lies inside the list;
                            // otherwise the time past midnight is returned as it stands.
                            if ((nIdx + 2) < nNumStartStops - 1)
                            {
                                DateTime NextDayStartStart = (DateTime)StartStops[i + 2];
                                bool bNextDayIsFlex = IsFlex(StartStops, i + 2);
                                if (bNextDayIsFlex)
                                {
                                    NextDayStartStart = new DateTime(NextDayStartStart.Year, NextDayStartStart.Month, NextDayStartStart.Day, 8, 0, 0);
                                }
                                NextDayStartStart += DeltaTime;
                                PossibleEndTime = NextDayStartStart;
                            }
                        }
                    }
                    else
                    {
                        // For a regular span the surplus beyond the target is taken back from its
                        // stop. E.g. spans 8-12 and 13-17 with 6 hours wanted reach 8 at the
                        // second span, a surplus of 2 h, so 17:00 - 2 h = 15:00.
                        double dAccumHours = dCurHoursWorked - dFindHours;
                        int nNumSeconds = (int)Math.Round(dAccumHours * 3600.0);
                        if (dAccumHours > 0.0)
                        {
                            PossibleEndTime -= new System.TimeSpan(0, 0, 0, nNumSeconds);
                        }
                    }
                    return PossibleEndTime;
                }
               dPrevHoursWorked = dCurHoursWorked;
            }
            // Year-1 result meaning the list did not hold enough hours.
            return new DateTime(0);
        }

        /// <summary>
        /// Renders 60 days from BeginTime and searches; if the hours are not reached it widens the
        /// window by 30 days and renders again from scratch, up to 101 more times, then returns
        /// BeginTime. A zero or negative request returns BeginTime at once.
        /// </summary>
        public DateTime CalcEndDateByHours(string sUserId, DateTime BeginTime, double dFindHours, bool bCalDateTimeOff)
        {
            if (dFindHours <= 0.0) return BeginTime;

            DateTime EndTime = BeginTime + new TimeSpan(60, 0, 0, 0);

            ArrayList StartStops = new ArrayList();
            RenderUserSchedule(sUserId, BeginTime, EndTime, ref StartStops, bCalDateTimeOff);

            DateTime Begin = BeginTime;
            DateTime EndDate = CalcEndDateByHours(Begin, ref StartStops, dFindHours);
            // The year-1 value from a failed search fails this test; a real result passes.
            if (EndDate.Year > 1970) return EndDate;

            // Try again expanding the range
            int nCount = 0;
            while (EndDate.Year < 1970)
            {
                // Only the far end moves; BeginTime stays fixed so hours are counted from the same
                // start. BuildWeeksRenderArray stops at about 200 weeks, so widening past roughly
                // 1400 days adds no further spans.
                EndTime += new TimeSpan(30, 0, 0, 0);
                StartStops.Clear();
                RenderUserSchedule(sUserId, BeginTime, EndTime, ref StartStops, bCalDateTimeOff);
                EndDate = CalcEndDateByHours(Begin, ref StartStops, dFindHours);
                if (EndDate.Year > 1970) return EndDate;
                nCount++;
                if (nCount > 100) break;
            }
            return BeginTime;
        }

        /// <summary>
        /// Finds the end of the dFindDays-th working day: days are counted on changes of the
        /// start's day or month, and once the count reaches the target, the rest of that day's
        /// spans advance LatestEndStop, which is returned when the next day begins. The target is
        /// truncated, so 2.5 acts as 2 and 0.5 as 0, returning the end of the first day. Begin does
        /// not enter the result.
        /// </summary>
        public DateTime CalcEndDateByDays(DateTime Begin, ref ArrayList StartStops, double dFindDays)
        {
            double dCurDaysWorked = 0.0;

            int nCurDay = -1;
            int nCurMonth = -1;
            bool bFoundDays = false;
            DateTime LatestEndStop = new DateTime(0);
            int nNumStartStops = StartStops.Count;
            for (int i = 0; i < nNumStartStops; i++, i++)
            {
                DateTime StartStart = (DateTime)StartStops[i];
                DateTime StartEnd = (DateTime)StartStops[i + 1];
                bool bFlexDay = IsFlex(StartStops, i);

                int nDay = StartStart.Day;
                int nMonth = StartStart.Month;

                // Day changes are detected by day and month only, so the list must be in time
                // order.
                if (nDay != nCurDay || nMonth != nCurMonth)
                {
                    // We broke to next day. At this point we know the previous day was adequate
                    if (bFoundDays) return LatestEndStop;

                    dCurDaysWorked += 1.0;
                    // E.g. target 2 with Mon 8-12, Mon 13-17, Tue 8-12, Tue 13-17, Wed 8-12:
                    // Monday makes 1, Tuesday makes 2 and sets the flag, both Tuesday spans move
                    // LatestEndStop to Tue 17:00, and Wednesday's start returns it.
                    if ((int)dCurDaysWorked >= (int)dFindDays) bFoundDays = true;

                    nCurDay = nDay;
                    nCurMonth = nMonth;
                }

                LatestEndStop = StartEnd;
                // A flex day's midnight-based stop is moved to 08:00 plus the day's length, so
                // 00:00-07:30 ends at 15:30.
                if (bFlexDay)
                {
                    DateTime FlexStartOfDay = new DateTime(LatestEndStop.Year, LatestEndStop.Month, LatestEndStop.Day, 8, 0, 0);
                    LatestEndStop = FlexStartOfDay + (StartEnd - StartStart);
                }
            }
            // Reached when the list ends before a later day confirms that the target day is
            // complete, including when the target day is the last one rendered; the caller then
            // widens the window.
            return new DateTime(0);
        }

        /// <summary>
        /// Renders twice as many calendar days as working days asked for, so 5 days gives a 10-day
        /// window, then widens by 30 days per retry like the hours version. The window is truncated
        /// to whole days, so a request below 0.5 gives a zero-length window whose first render is
        /// empty and is settled by the retries.
        /// </summary>
        public DateTime CalcEndDateByDays(string sUserId, DateTime BeginTime, double dFindDays, bool bCalDateTimeOff)
        {
            if (dFindDays <= 0.0) return BeginTime;

            DateTime EndTime = BeginTime + new TimeSpan((int)(dFindDays * 2), 0, 0, 0);

            ArrayList StartStops = new ArrayList();
            RenderUserSchedule(sUserId, BeginTime, EndTime,  ref StartStops, bCalDateTimeOff);

            DateTime EndDate = CalcEndDateByDays(BeginTime, ref StartStops, dFindDays);
            if (EndDate.Year > 1970) return EndDate;

            // Try again expanding the range
            int nCount = 0;
            while (EndDate.Year < 1970)
            {
                EndTime += new TimeSpan(30, 0, 0, 0);
                StartStops.Clear();
                RenderUserSchedule(sUserId, BeginTime, EndTime, ref StartStops, bCalDateTimeOff);
                EndDate = CalcEndDateByDays(BeginTime, ref StartStops, dFindDays);
                if (EndDate.Year > 1970) return EndDate;
                nCount++;
                if (nCount > 100) break;
            }
            return BeginTime;
        }


        //
        // Weeks List business ObjectTypes
        //
        static void BuildWeeksRenderArray(DateTime BeginTime, DateTime EndTime, ref ArrayList Weeks, ref ArrayList RenderedSchedules)
        {
            // Produces the Monday-at-midnight key of each week from the one containing BeginTime
            // up to the last Monday before EndTime, each paired with a null slot in
            // RenderedSchedules. E.g. a range starting on a Wednesday first steps back two days to
            // that week's Monday.
            DateTime RenderBeginTime = BeginTime;
            DateTime RenderEndTime = EndTime;

            DateTime Day1 = RenderBeginTime;
            // The step back uses this 08:00 copy and the time is reset to midnight afterwards, so
            // the first key is that Monday at 00:00.
            Day1 = new System.DateTime(Day1.Year, Day1.Month, Day1.Day, 8, 0, 0);
            while (Day1.DayOfWeek != System.DayOfWeek.Monday) Day1 -= new System.TimeSpan(1, 0, 0, 0);
            Day1 = new System.DateTime(Day1.Year, Day1.Month, Day1.Day, 0, 0, 0);

            int nNumIterations = 0;
            while (Day1 < RenderEndTime)
            {
                if (Day1.DayOfWeek == System.DayOfWeek.Monday)
                {
                    DateTime MondayTime = new System.DateTime(Day1.Year, Day1.Month, Day1.Day, 0, 0, 0);
                    Weeks.Add(MondayTime);
                    RenderedSchedules.Add(null);
                }
                Day1 += new System.TimeSpan(1, 0, 0, 0);

                nNumIterations++;
                // Caps the output at 201 weeks or 2000 days, whichever comes first.
                if (Weeks.Count > 200 || nNumIterations > 2000) break;  // Something must have gone wrong.
            }
        }

        /// <summary>
        /// Assigns this instance's dated rows to the week slots. A row is used only if its
        /// StartDate parses, is in 1970 or later, its seven days overlap the range, and it equals a
        /// week's Monday key exactly, time included; a row dated on another day or hour lands in no
        /// week. The first matching row in table order fills a slot, and later rows for the same
        /// week are skipped.
        /// </summary>
        void RenderSchedulesIntoWeeks(DateTime BeginTime, DateTime EndTime, ref ArrayList Weeks, ref ArrayList RenderedSchedules)
        {
            DataTable table = Tables["Schedules"];
            if (table == null) return;
            if (table.Rows.Count == 0) return;

            DateTime RenderBeginTime = BeginTime;
            DateTime RenderEndTime = EndTime;

            int nNumWeeks = Weeks.Count;
            DataRowCollection Rows = table.Rows;
            foreach (DataRow row in Rows)
            {
                string sGUID = row["GUID"].ToString();
                string sStartDate = row["StartDate"].ToString();

                // Skip default schedules
                DateTime StartDate = new System.DateTime(0);
                if (Globals.IsValidDate(sStartDate))
                {
                    StartDate = Globals.StringToDateTime(sStartDate);
                }

                // Check that date range collides with ours. We need to consider
                // the end date which exceeds it.
                DateTime EndSchedule = StartDate.AddDays(7);
                // Overlap test between [StartDate, StartDate + 7 days] and the range: either end
                // inside the range, or the schedule covering it whole. E.g. a Wednesday-to-Friday
                // range inside one schedule week passes by the third clause.
                bool bMaybeDisplayThis = (StartDate >= RenderBeginTime && StartDate <= RenderEndTime)
                        || (EndSchedule >= RenderBeginTime && EndSchedule <= RenderEndTime)
                        || (StartDate <= RenderBeginTime && EndSchedule >= RenderEndTime);
                // Undated rows keep StartDate at year 1 and fail the year test;
                // RenderDefaultScheduleIntoWeeks handles them instead.
                if (StartDate.Year >= 1970 && bMaybeDisplayThis)
                {
                    for (int j = 0; j < nNumWeeks; j++)
                    {
                        DateTime CompDate = (DateTime)Weeks[j];
                        ArrayList SubArray = (ArrayList)RenderedSchedules[j];
                        if (CompDate == StartDate && SubArray == null)
                        {
                            SubArray = new ArrayList();
                            RenderedSchedules[j] = SubArray;
                            RenderSchedule(row, StartDate, ref SubArray);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one week of spans for a schedule row, Monday first: the row's StartDate anchors
        /// the week, or DefaultStart when the row is undated, and the seven day strings are parsed
        /// onto consecutive days. Returns false for a null or empty row. Results of ParseSchedule
        /// are ignored here, so a day whose text fails keeps whatever it parsed before the failure
        /// and the remaining days still render.
        /// </summary>
        public bool RenderSchedule(DataRow ScheduleRow, DateTime DefaultStart, ref ArrayList StartStops)
        {
            if (ScheduleRow == null) return false;
            if (ScheduleRow.ItemArray == null || ScheduleRow.ItemArray.Length == 0) return false;

            string sGUID = ScheduleRow["GUID"].ToString();
            string sStartDate = ScheduleRow["StartDate"].ToString();
            DateTime StartDate = new DateTime(0);
            if (Globals.IsValidDate(sStartDate))
            {
                StartDate = Globals.StringToDateTime(sStartDate);
            }

            string sMon = ScheduleRow["SchedMon"].ToString();
            string sTue = ScheduleRow["SchedTue"].ToString();
            string sWed = ScheduleRow["SchedWed"].ToString();
            string sThu = ScheduleRow["SchedThu"].ToString();
            string sFri = ScheduleRow["SchedFri"].ToString();
            string sSat = ScheduleRow["SchedSat"].ToString();
            string sSun = ScheduleRow["SchedSun"].ToString();

            // Hour columns are seconds, so 28800 becomes 8.0; these values only affect days whose
            // text is Flex.
            double dMon = Globals.StringToDouble(ScheduleRow["HoursMon"]) / 3600.0;
            double dTue = Globals.StringToDouble(ScheduleRow["HoursTue"]) / 3600.0;
            double dWed = Globals.StringToDouble(ScheduleRow["HoursWed"]) / 3600.0;
            double dThu = Globals.StringToDouble(ScheduleRow["HoursThu"]) / 3600.0;
            double dFri = Globals.StringToDouble(ScheduleRow["HoursFri"]) / 3600.0;
            double dSat = Globals.StringToDouble(ScheduleRow["HoursSat"]) / 3600.0;
            double dSun = Globals.StringToDouble(ScheduleRow["HoursSun"]) / 3600.0;

            DateTime Day1 = StartDate;
            if (Day1.Year < 1970) Day1 = DefaultStart;
            // The 08:00 time is set, but only the date part is used further on: flex spans start
            // at midnight and ranges take their clock times from the text.
            Day1 = new System.DateTime(Day1.Year, Day1.Month, Day1.Day, 8, 0, 0);

            ParseSchedule(sMon, dMon, Day1, ref StartStops);
            Day1 += new System.TimeSpan(1, 0, 0, 0);
            ParseSchedule(sTue, dTue, Day1, ref StartStops);
            Day1 += new System.TimeSpan(1, 0, 0, 0);
            ParseSchedule(sWed, dWed, Day1, ref StartStops);
            Day1 += new System.TimeSpan(1, 0, 0, 0);
            ParseSchedule(sThu, dThu, Day1, ref StartStops);
            Day1 += new System.TimeSpan(1, 0, 0, 0);
            ParseSchedule(sFri, dFri, Day1, ref StartStops);
            Day1 += new System.TimeSpan(1, 0, 0, 0);
            ParseSchedule(sSat, dSat, Day1, ref StartStops);
            Day1 += new System.TimeSpan(1, 0, 0, 0);
            ParseSchedule(sSun, dSun, Day1, ref StartStops);

            return true;
        }

        /// <summary>
        /// Turns one day's text into spans on RenderDay. Empty text or "Off" in any case adds
        /// nothing; "Flex" adds one span from midnight lasting dFlexHours, so 7.5 gives
        /// 00:00-07:30, and that midnight start is what IsFlex(ArrayList, int) keys on. Other text
        /// is split on commas into terms for ParseScheduleTerm; the first bad term returns false
        /// and leaves the spans of earlier terms in the list.
        /// </summary>
        public bool ParseSchedule(string sValue, double dFlexHours, DateTime RenderDay, ref ArrayList StartStops)
        {
            if (sValue == null || sValue.Length == 0) return true;
            string sOff = "Off";
            if (string.Compare(sValue, sOff, true) == 0) return true;

            bool bFlexible = IsFlex(sValue);
            if (bFlexible)
            {
                DateTime StartStop = new DateTime(RenderDay.Year, RenderDay.Month, RenderDay.Day, 0, 0, 0);
                DateTime EndStop = StartStop.AddHours(dFlexHours);
                StartStops.Add(StartStop);
                StartStops.Add(EndStop);
                return true;
            }

            int nBegin = 0;
            int nEnd = 0;
            int nLen = sValue.Length;
            int nNumIterations = 0;
            while (nEnd < nLen)
            {
                // IndexOf gives -1 when no comma remains, and a comma at index 0 counts the same,
                // so the rest of the string becomes the last term. E.g. "8 AM - 12 PM, 1 PM - 6
                // PM" yields "8 AM - 12 PM" and " 1 PM - 6 PM".
                nEnd = sValue.IndexOf(",", nBegin);
                if (nEnd <= 0) nEnd = sValue.Length;
                bool bOk = ParseScheduleTerm(sValue.Substring(nBegin, nEnd - nBegin), RenderDay, ref StartStops);
                if (bOk == false) return false;

                // After a trailing comma nBegin reaches the string's end and the loop runs once
                // more with an empty term, which ParseScheduleTerm rejects, so the call returns
                // false.
                nBegin = nEnd + 1;

                nNumIterations++;
                // Caps a day at 21 terms; text after that is ignored and the call still returns
                // true.
                if (nNumIterations > 20) break;  // Something went wrong
            }
            return true;
        }

        /// <summary>
        /// Parses one "start - end" term at its first hyphen. Both halves must pass
        /// Globals.IsValidDate and the end must not come before the start; only hour, minute and
        /// second are kept and placed on RenderDay's date, so "1 PM - 6 PM" on a Tuesday gives
        /// Tuesday 13:00 and 18:00.
        /// </summary>
        static bool ParseScheduleTerm(string sTerm, DateTime RenderDay, ref ArrayList StartStops)
        {
            sTerm = sTerm.Trim();
            int nIdx = sTerm.IndexOf("-");
            if (nIdx < 0) return false;
            string sDate1 = sTerm.Substring(0, nIdx);
            string sDate2 = sTerm.Substring(nIdx + 1, sTerm.Length - nIdx - 1);
            sDate1 = sDate1.Trim();
            sDate2 = sDate2.Trim();
            if (Globals.IsValidDate(sDate1) == false) return false;
            if (Globals.IsValidDate(sDate2) == false) return false;

            DateTime StartStop = Globals.StringToDateTime(sDate1);
            DateTime EndStop = Globals.StringToDateTime(sDate2);
            // An end equal to the start is accepted and gives a zero-length span, which
            // DeleteEmptyRanges drops during rendering and CalcHoursWorked skips.
            if (EndStop < StartStop) return false;
            StartStop = new DateTime(RenderDay.Year, RenderDay.Month, RenderDay.Day,
                StartStop.Hour, StartStop.Minute, StartStop.Second);
            EndStop = new DateTime(RenderDay.Year, RenderDay.Month, RenderDay.Day,
                EndStop.Hour, EndStop.Minute, EndStop.Second);

            StartStops.Add(StartStop);
            StartStops.Add(EndStop);

            return true;
        }

        /// <summary>
        /// Fills every slot still null after the dated rows: from ScheduleRow anchored at that
        /// week's Monday when a default row exists, otherwise from the built-in weekday pattern
        /// over that week. Afterwards no slot is null. StartStops is not written here;
        /// AddRenderedWeeksToArray merges the slots later.
        /// </summary>
        public void RenderDefaultScheduleIntoWeeks(DataRow ScheduleRow, ref ArrayList Weeks, ref ArrayList RenderedSchedules, ref ArrayList StartStops)
        {
            int nNumWeeks = Weeks.Count;
            for (int j = 0; j < nNumWeeks; j++)
            {
                DateTime CompDate = (DateTime)Weeks[j];
                ArrayList SubArray = (ArrayList)RenderedSchedules[j];
                if (SubArray == null)
                {
                    SubArray = new ArrayList();
                    RenderedSchedules[j] = SubArray;
                    if (ScheduleRow != null)
                    {
                        RenderSchedule(ScheduleRow, CompDate, ref SubArray);
                    }
                    else
                    {
                        // End becomes the following Monday at 00:00, so the built-in pattern
                        // covers exactly the seven days of that week.
                        DateTime Begin = CompDate;
                        DateTime End = CompDate;
                        End = new DateTime(End.Year, End.Month, End.Day, 8, 0, 0);
                        End += new TimeSpan(7, 0, 0, 0);
                        End = new DateTime(End.Year, End.Month, End.Day, 0, 0, 0);
                        RenderDefaultSchedule(Begin, End, ref SubArray);
                    }
                }
            }
        }

        /// <summary>
        /// Adds 08:00-12:00 and 13:00-17:00, 8 hours, on each Monday-to-Friday day from BeginTime
        /// up to EndTime and skips weekends; holidays are removed later, not here.
        /// </summary>
        static void RenderDefaultSchedule(DateTime BeginTime, DateTime EndTime, ref ArrayList StartStops)
        {
            DateTime RenderBeginTime = BeginTime;
            DateTime RenderEndTime = EndTime;

            int nNumIterations = 0;
            DateTime Day = RenderBeginTime;
            while (Day < RenderEndTime)
            {
                System.DayOfWeek ThisDayOfWeek = Day.DayOfWeek;
                if (ThisDayOfWeek != System.DayOfWeek.Saturday && ThisDayOfWeek != System.DayOfWeek.Sunday)
                {
                    Day = new DateTime(Day.Year, Day.Month, Day.Day, 8, 0, 0);
                    StartStops.Add(Day);
                    Day = new DateTime(Day.Year, Day.Month, Day.Day, 12, 0, 0);
                    StartStops.Add(Day);
                    Day = new DateTime(Day.Year, Day.Month, Day.Day, 13, 0, 0);
                    StartStops.Add(Day);
                    Day = new DateTime(Day.Year, Day.Month, Day.Day, 17, 0, 0);
                    StartStops.Add(Day);
                }
                // The time is reset to midnight after each step, so the loop test compares whole
                // days with EndTime.
                Day += new System.TimeSpan(1, 0, 0, 0);
                Day = new DateTime(Day.Year, Day.Month, Day.Day, 0, 0, 0);
                nNumIterations++;
                // Stops after 1000 days as a guard.
                if (nNumIterations > 1000) break;
            }
        }

        /// <summary>
        /// Concatenates the slots in order; weeks ascend and each week runs Monday to Sunday, so
        /// the result is in time order as long as each day's terms are written in time order, which
        /// the day-counting and end-date methods rely on.
        /// </summary>
        public void AddRenderedWeeksToArray(ref ArrayList RenderedSchedules, ref ArrayList StartStops)
        {
            int nNumWeeks = RenderedSchedules.Count;
            for (int j = 0; j < nNumWeeks; j++)
            {
                ArrayList Week = (ArrayList)RenderedSchedules[j];
                if (Week == null) continue;
                StartStops.AddRange(Week);
             }
        }

        /// <summary>
        /// Removes each span whose start falls on a holiday that MeetingSet.QueryRenderHolidays
        /// returns for this user and range. A holiday matches on day and month, plus year unless
        /// bEveryYear is set. When bCalDateTimeOff is true, holidays with bNoTimeOff keep their
        /// spans.
        /// </summary>
        public void SubtractHolidays(string sUserId, DateTime BeginTime, DateTime EndTime, ref ArrayList StartStops, bool bCalDateTimeOff)
        {
            MeetingSet meetingSet = new MeetingSet(GlobalVars);
            List<Holiday> Holidays = meetingSet.QueryRenderHolidays(BeginTime, EndTime, sUserId);
            int nNumHolidays = Holidays.Count;
            if (nNumHolidays <= 0) return;

            int nNumStartStops = StartStops.Count;
            // Walks pairs from the end so that removing one does not shift the pairs still to be
            // visited.
            for (int i = nNumStartStops - 2; i >= 0; i--, i--)
            {
                DateTime StartStart = (DateTime)StartStops[i];
                int nDay = StartStart.Day;
                int nMonth = StartStart.Month;
                int nYear = StartStart.Year;

                for (int j = 0; j < nNumHolidays; j++)
                {
                    Holiday h = Holidays[j];
                    if (nDay == h.Date.Day && nMonth == h.Date.Month)
                    {
                        if (nYear == h.Date.Year || h.bEveryYear)
                        {
                            // The break also ends the holiday search for this span, so another
                            // holiday on the same date is not tried against it.
                            if (bCalDateTimeOff && h.bNoTimeOff) break; // This holiday is just an info and does not count as off time 
                            // The stop goes first so that index i still points at the start.
                            StartStops.RemoveAt(i + 1);
                            StartStops.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clamps every span into [BeginTime, EndTime], drops spans that became empty, then turns a
        /// trailing flex span into clock time. Dates before 1970 become today at 08:00, as in
        /// RenderUserSchedule.
        /// </summary>
        public void LimitStartStopsToRange(DateTime BeginTime, DateTime EndTime, ref ArrayList StartStops)
        {
            DateTime RenderBeginTime = BeginTime;
            DateTime RenderEndTime = EndTime;

            if (RenderBeginTime.Year < 1970)
            {
                RenderBeginTime = DateTime.Now;
                RenderBeginTime = new DateTime(RenderBeginTime.Year, RenderBeginTime.Month, RenderBeginTime.Day, 8, 0, 0);
            }

            if (RenderEndTime.Year < 1970)
            {
                RenderEndTime = DateTime.Now;
                RenderEndTime = new DateTime(RenderEndTime.Year, RenderEndTime.Month, RenderEndTime.Day, 8, 0, 0);
            }

            int nNumStartStops = StartStops.Count;
            for (int i = 0; i < nNumStartStops; i++, i++)
            {
                DateTime StartStart = (DateTime)StartStops[i];
                DateTime StartEnd = (DateTime)StartStops[i + 1];
                bool bFlexDay = IsFlex(StartStops, i);
                // A flex span on the first day is left unclamped: its times are midnight-based, so
                // clamping them to a mid-day BeginTime would shrink or erase that day's hours,
                // e.g. 00:00-08:00 with BeginTime 10:00 would become 10:00-10:00.
                if (!bFlexDay || !Globals.SameDay(StartStart, RenderBeginTime))
                {
                    StartStart = Globals.MaxDate(StartStart, RenderBeginTime);
                    StartStart = Globals.MinDate(StartStart, RenderEndTime);
                }
                if (!bFlexDay || !Globals.SameDay(StartEnd, RenderBeginTime))
                {
                    StartEnd = Globals.MaxDate(StartEnd, RenderBeginTime);
                    StartEnd = Globals.MinDate(StartEnd, RenderEndTime);
                }
                // Keeps stop at or after start; a span wholly before the range becomes BeginTime
                // to BeginTime and one wholly after it EndTime to EndTime, both empty.
                StartEnd = Globals.MaxDate(StartStart, StartEnd);
                StartStops[i] = StartStart;
                StartStops[i + 1] = StartEnd;
            }

            DeleteEmptyRanges(ref StartStops);

            // A trailing flex span is shifted to start at 08:00 and cut at the EndTime parameter,
            // not the substituted RenderEndTime; e.g. 00:00-08:00 on the last day with EndTime
            // 12:00 becomes 08:00-12:00.
            if (StartStops.Count >= 2 && IsFlex(StartStops, StartStops.Count - 2))
            {
                DateTime StartStart = (DateTime)StartStops[StartStops.Count - 2];
                DateTime StartEnd = (DateTime)StartStops[StartStops.Count - 1];
                TimeSpan ts = StartEnd - StartStart;
                StartEnd = new DateTime(StartEnd.Year, StartEnd.Month, StartEnd.Day, 8, 0, 0);
                StartEnd += ts;
                StartStart = StartEnd - ts;
                StartEnd = Globals.MinDate(StartEnd, EndTime);
                // Keeps the start no later than the stop, so an EndTime before 08:00 that day
                // leaves an empty span for the next call to remove.
                StartStart = Globals.MinDate(StartStart, StartEnd);
                StartStops[StartStops.Count - 2] = StartStart;
                StartStops[StartStops.Count - 1] = StartEnd;
                DeleteEmptyRanges(ref StartStops);
            }
        }

        /// <summary>
        /// Removes pairs whose start equals their stop, walking from the end so removals do not
        /// shift unvisited pairs.
        /// </summary>
        static void DeleteEmptyRanges(ref ArrayList StartStops)
        {
            int nNumStartStops = StartStops.Count;
            for (int i = nNumStartStops - 2; i >= 0; i--, i--)
            {
                DateTime StartStart = (DateTime)StartStops[i];
                DateTime StartEnd = (DateTime)StartStops[i + 1];

                if (StartStart == StartEnd)
                {
                    StartStops.RemoveAt(i + 1);
                    StartStops.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Exact, case-insensitive match on "Flex"; a null argument compares as less than "Flex"
        /// and gives false.
        /// </summary>
        public bool IsFlex(string sSchedule)
        { 
            string sFlex = "Flex";
            return (string.Compare(sSchedule, sFlex, true) == 0);
        }

        /// <summary>
        /// Detects a flex span by its start being exactly midnight, the way ParseSchedule encodes
        /// one, so a regular term starting at 12 AM is also seen as flex. An index outside the list
        /// gives false; callers pass the even index of a start.
        /// </summary>
        public bool IsFlex(ArrayList StartStops, int idx)
        {
            int nNumStartStops = StartStops.Count;
            if (idx < 0) return false;
            if (idx > nNumStartStops - 1) return false;
            DateTime StartStart = (DateTime)StartStops[idx];
            return (StartStart.Hour == 0 && StartStart.Minute == 0 && StartStart.Second == 0);
        }

        /// <summary>
        /// True when Hour lies in a span, start included and stop excluded: 12:00 is outside 8-12
        /// while 13:00 is inside 13-17. A flex span anywhere in the list makes the result true
        /// whatever Hour is.
        /// </summary>
        public bool IsWorkingHour(ArrayList StartStops, DateTime Hour)
        {
            int nNumStartStops = StartStops.Count;
            for (int i = 0; i < nNumStartStops; i++, i++)
            {
                DateTime StartStart = (DateTime)StartStops[i];
                DateTime StartEnd = (DateTime)StartStops[i + 1];
                bool bFlexDay = IsFlex(StartStops, i);
                if (bFlexDay) return true;
                if (Hour >= StartStart && Hour < StartEnd) return true;
            }
            return false;
        }

        /// <summary>
        /// Sums span lengths in hours, so 8-12 and 13-17 give 8.0. Spans shorter than half a
        /// second, reversed ones included, add nothing; a flex span adds its stored length, which
        /// is the day's hours.
        /// </summary>
        public double CalcHoursWorked(ArrayList StartStops)
        {
            double dTotalHours = 0.0;
            int nNumStartStops = StartStops.Count;
            for (int i = 0; i < nNumStartStops; i++, i++)
            {
                DateTime StartStart = (DateTime)StartStops[i];
                DateTime StartEnd = (DateTime)StartStops[i + 1];
                TimeSpan DeltaTime = StartEnd - StartStart;
                if (DeltaTime.TotalSeconds >= 0.5)
                {
                    dTotalHours += DeltaTime.TotalHours;
                }
            }
            return dTotalHours;
        }

        /// <summary>
        /// Sums the gaps between BeginTime, the spans and EndTime, assuming spans in time order
        /// inside the range. E.g. a day from 00:00 to 24:00 with 8-12 and 13-17 gives 8 + 1 + 7 =
        /// 16; an empty list gives the whole range.
        /// </summary>
        public double CalcNonWorkingHours(DateTime BeginTime, DateTime EndTime, ArrayList StartStops)
        {
            double dTotalHours = 0.0;

            DateTime StartTime = BeginTime;

            int nNumStartStops = StartStops.Count;
            for (int i = 0; i < nNumStartStops; i++, i++)
            {
                DateTime StartStart = (DateTime)StartStops[i];
                DateTime StartEnd = (DateTime)StartStops[i + 1];

                // Each gap runs from the previous stop, or from BeginTime for the first span.
                TimeSpan DeltaTime = StartStart - StartTime;
                StartTime = StartEnd;
                dTotalHours += DeltaTime.TotalHours;
            }

            TimeSpan DeltaTime2 = EndTime - StartTime;
            dTotalHours += DeltaTime2.TotalHours;

            return dTotalHours;
        }

        /// <summary>
        /// Returns the first span start on Begin's date from a render of that whole day, or 08:00
        /// on that date when the render yields no spans.
        /// </summary>
        public DateTime GetFirstWorkingHour(string sUserId, DateTime Begin)
        {
            // The next midnight, so the render covers exactly Begin's calendar day.
            DateTime EndOfDay = Begin.Date.AddDays(1);

            ArrayList StartStops = new ArrayList();
            RenderUserSchedule(sUserId, Begin.Date, EndOfDay, ref StartStops);

            if (StartStops.Count > 0) return (DateTime)StartStops[0];

            return new DateTime(Begin.Year, Begin.Month, Begin.Day, 8, 0, 0);
        }

        /// <summary>
        /// Returns the earliest working moment at or after EndTime within the next 8 days, or
        /// EndTime itself if none is found. Spans are clamped to start no earlier than EndTime, so
        /// a time inside a span returns itself: 10:30 inside 8-12 gives 10:30, while 12:30 gives
        /// 13:00.
        /// </summary>
        public DateTime GetNextWorkingHour(string sUserId, DateTime EndTime, bool bCalDateTimeOff = false)
        {
            DateTime StartTime = EndTime;
            DateTime EndSearchTime = StartTime + new TimeSpan(8, 0, 0, 0);

            ArrayList StartStops = new ArrayList();
            RenderUserSchedule(sUserId, StartTime, EndSearchTime, ref StartStops, bCalDateTimeOff);

            if (StartStops.Count > 0)
            {
                // A leading flex span starts at midnight, so its day is taken to open at 08:00 and
                // the later of that and EndTime is returned.
                if (IsFlex(StartStops, 0))
                {
                    DateTime StartStop = (DateTime)StartStops[0];
                    StartStop = new DateTime(StartStop.Year, StartStop.Month, StartStop.Day, 8, 0, 0);
                    if (StartStop > EndTime) return StartStop;
                    else return EndTime;
                }
                else
                {
                    return (DateTime)StartStops[0];
                }
            }

            return EndTime;
        }

        /// <summary>
        /// Empties the GlobalVars cache that every ScheduleSet reads through GetUserScheduleSet, so
        /// each user's rows are queried again on next use.
        /// </summary>
        public void ClearUserScheduleSetDictionary()
        {
            GlobalVars.UserScheduleSetDictionary.Clear();
        }

        /// <summary>
        /// Returns this user's ScheduleSet from GlobalVars.UserScheduleSetDictionary, querying and
        /// storing a new one on a miss or a null entry; null or empty ids give null. The set holds
        /// all of the user's rows ordered by StartDate and keeps them until the cache is cleared.
        /// </summary>
        public ScheduleSet GetUserScheduleSet(string sUserId)
        {
            if (sUserId == null) return null;
            if (sUserId.Length == 0) return null;
            if (GlobalVars.UserScheduleSetDictionary.ContainsKey(sUserId) && GlobalVars.UserScheduleSetDictionary[sUserId] != null)
            {
                return GlobalVars.UserScheduleSetDictionary[sUserId];
            }
            else
            {
                ScheduleSet userScheduleSet = new ScheduleSet(GlobalVars);
                userScheduleSet.QueryByUserId(sUserId);
                GlobalVars.UserScheduleSetDictionary[sUserId] = userScheduleSet;
                return userScheduleSet;
            }
        }

        /// <summary>
        /// The record's name is its employee's name, which also titles the menu and the delete
        /// prompt below.
        /// </summary>
        public override string GetName()
        {
            return GetUserName();
        }

        /// <summary>
        /// Looks up the user in the UserID column through the base GetUserSet and returns its User
        /// value, or an empty string when no set comes back.
        /// </summary>
        public override string GetUserName()
        {
            string sUserId = GetValue("UserID");

            UserSet userSet = GetUserSet(sUserId, false);
            if (userSet == null) return "";

            return userSet.GetValue("User");
        }

        /// <summary>
        /// Resolves an editor value to a user id and stores it in UserID. A TreeListItem supplies
        /// its Value, a string is used as is, and any other type keeps the current id. The id must
        /// pass UserSet.VerifyUserId; otherwise it is tried through QueryByNameOrId, and if that
        /// also fails UserID is left unchanged.
        /// </summary>
        public void SetUserId(object obj)
        {
            if (obj == null) return;
            string sUserId = GetValue("UserID");
            if (obj is TreeListItem)
            {
                TreeListItem tli = (TreeListItem)obj;
                sUserId = tli.Value.ToString();
            }
            else if (obj is string)
            {
                sUserId = (string)obj;
            }

            UserSet u1 = new UserSet(GlobalVars);
            bool bIsId = u1.VerifyUserId(sUserId);
            if (bIsId == false)
            {
                // This could be any number of things.
                // Try it as a name.
                UserSet u2 = new UserSet(GlobalVars);
                sUserId = u2.QueryByNameOrId(sUserId);
                bIsId = u2.VerifyUserId(sUserId);
                if (bIsId == false) return;
            }

            SetValue("UserID", sUserId);
        }

        /// <summary>
        /// Stores the id through SetUserId and, when it differs from the old one ignoring case,
        /// calls GetUserSet for the new id; the returned set is not used here.
        /// </summary>
        public void SetUserIdUpdate(object obj)
        {
            string sUserIdOld = GetValue("UserId");

            SetUserId(obj);

            string sUserIdNew = GetValue("UserId");

            if (string.Compare(sUserIdOld, sUserIdNew, true) != 0)
            {
                // In case we depend on what UserSet is and use UserSet object, 
                // cache the new one.
                UserSet userSet = GetUserSet(sUserIdNew, false);
            }
        }

        /// <summary>
        /// Stores a day's times text and, when it changed and is not Flex, recomputes that day's
        /// hours in seconds. E.g. "8 AM - 12 PM, 1 PM - 6 PM" gives 4 + 5 = 9 hours, stored as
        /// 32400, and "Off" gives 0. A non-string value leaves the text as it was; Flex text leaves
        /// the hours alone, so they are set through SetWorkHours.
        /// </summary>
        public void SetWorkTimes(string sScheduleDbColumn, string sHoursDbColumn, object obj)
        {
            if (obj == null)
                return;

            string sTimes = GetValue(sScheduleDbColumn);
            string sTimesOld = GetValue(sScheduleDbColumn);
            if (obj is string)
            {
                sTimes = obj as string;
            }

            bool bFlex = IsFlex(sTimes);

            SetValue(sScheduleDbColumn, sTimes);

            // Might have changed.  Update hours.
            if (sTimes != sTimesOld && bFlex == false)
            {
                double dFlexHours = GetValueAsDouble(sHoursDbColumn) / 3600.0;
                ArrayList StartStops = new ArrayList();
                // Today's date only carries the clock times. The text is stored even if a term
                // fails to parse, and the hours then count only the terms parsed before the
                // failure.
                ParseSchedule(sTimes, dFlexHours, DateTime.Now, ref StartStops);
                double dTotalHours = CalcHoursWorked(StartStops);
                long SecondsWorked = (long)Math.Round(dTotalHours * 3600.0);
                SetValue(sHoursDbColumn, SecondsWorked);
            }
         }

        /// <summary>
        /// Takes hours typed as text and stores them as whole seconds, so "7.5" becomes 27000. The
        /// times text is not touched, so on regular days the hours can differ from what the text
        /// adds up to.
        /// </summary>
        public void SetWorkHours(string sScheduleDbColumn, string sHoursDbColumn, object obj)
        {
            string sTimes = GetValue(sHoursDbColumn);
            string sTimesOld = GetValue(sHoursDbColumn);
            if (obj is string)
            {
                sTimes = obj as string;
            }

            double dHours = Globals.StringToDouble(sTimes);
            double dOldHours = Globals.StringToDouble(sTimesOld);

            long SecondsWorked = (long)Math.Round(dHours * 3600.0);

            SetValue(sHoursDbColumn, SecondsWorked);
        }

        //
        // Grid methods - these methods deal with how the class behaves in reckordlist.
        //
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            // The grid sorts by user id, descending, by default.
            GridColumns Columns = base.InitializeGridColumns(Options);
            Columns.sSortDbColumn = "Schedules.UserID";
            Columns.bSortAscending = false;
            return Columns;
        }

        /// <summary>
        /// Builds the columns from the property descriptors and gives the name and per-day hour
        /// columns short headers.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();

            GridColumn c1 = FindGridColumnByDbName(AllGridColumns, "User_Property");
            if (c1 != null) c1.sHeader = "Name";

            GridColumn c2 = FindGridColumnByDbName(AllGridColumns, "MonWorkHours_Property");
            if (c2 != null) c2.sHeader = "Mon";

            GridColumn c3 = FindGridColumnByDbName(AllGridColumns, "TueWorkHours_Property");
            if (c3 != null) c3.sHeader = "Tue";

            GridColumn c4 = FindGridColumnByDbName(AllGridColumns, "WedWorkHours_Property");
            if (c4 != null) c4.sHeader = "Wed";

            GridColumn c5 = FindGridColumnByDbName(AllGridColumns, "ThuWorkHours_Property");
            if (c5 != null) c5.sHeader = "Thu";

            GridColumn c6 = FindGridColumnByDbName(AllGridColumns, "FriWorkHours_Property");
            if (c6 != null) c6.sHeader = "Fri";

            GridColumn c7 = FindGridColumnByDbName(AllGridColumns, "SatWorkHours_Property");
            if (c7 != null) c7.sHeader = "Sat";

            GridColumn c8 = FindGridColumnByDbName(AllGridColumns, "SunWorkHours_Property");
            if (c8 != null) c8.sHeader = "Sun";

            return AllGridColumns;
        }

        /// <summary>
        /// Adds the employee, the seven daily hour columns and the weekly total to the base
        /// defaults; the times columns are left out.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "User_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "MonWorkHours_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "TueWorkHours_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "WedWorkHours_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ThuWorkHours_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "FriWorkHours_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "SatWorkHours_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "SunWorkHours_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "TotWorkHours_Property");
            return DefaultGridColumns;
        }

        public override void InsertSummaryRows(RecordsetGridDisplayOptions DisplayOptions)
        {
            // Groups the grid rows under each employee by the UserID column.
            RebuildRecordHierarchyByUser("UserID");
        }

        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes DGVAttribs = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);

            // Hide the Hidden columns. 
            DGVAttribs.HiddenColumns.Add("UserID");

            return DGVAttribs;
        }

        /// <summary>
        /// Puts UserID into the grid query's result, where the grouping key and the hidden column
        /// refer to it.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect += ",\r\n    Schedules.UserID";
        }

        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sClause = "";

            // A "Remove filter" value of Unfiltered, in any case, drops every condition, user and
            // date filters included.
            string removeFilterSetting = DisplayOptions.GetFilterValue("Remove filter");
            if (removeFilterSetting != null && removeFilterSetting.Length > 0
                && string.Compare(removeFilterSetting, "Unfiltered", true) == 0)
            {
                return "";
            }

            // Add users where clause
            AddUserWhereClause(DisplayOptions.GetFilterValue("Users"), "Schedules.UserID", ref sClause);

            // Filters on the row's Created date, not on the schedule's StartDate.
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Schedules.Created", ref sClause);

            return sClause;
        }

        public override List<string> GetJoinsList()
        {
            List<string> Joins = new List<string>();
            // The left outer join keeps schedules whose UserID has no matching Users row.
            Joins.Add("LEFT OUTER JOIN Users ON (Schedules.UserID = Users.GUID)");            
            return Joins;
        }

        ///
        // Commands (Menu Items)
        //
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            // No items at all when no record is current.
            List<MenuCmdItem> RootMenuList = new List<MenuCmdItem>();

            if (HasRecord() == false) return RootMenuList;

            bool bSelectedRecordSameAsThis = (SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == "schedules");

            MenuCmdItem SingleRoot = new MenuCmdItem("Schedule: " + GetName(), sImageName, SelectedRecordset, this);
            SingleRoot.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            SingleRoot.Items.Add(new MenuCmdItem("New employee schedule", Images.ADD, this, typeof(ScheduleSet)));
            // Delete asks for confirmation first, naming the schedule by its employee.
            SingleRoot.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
                Prompt.SimpleYesNoConfirmation("Delete employee schedule", "Are you sure you want to delete the employee schedule?\r\n" + "    " + GetName() + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?")));

            RootMenuList.Add(SingleRoot);

            // Remove/Add marked
            List<MenuCmdItem> BaseItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // Base items, when present, follow a separator item whose text is "-".
            if (BaseItems != null && BaseItems.Count > 0)
            {
                RootMenuList.Add(new MenuCmdItem("-", "", null, null));
                RootMenuList.AddRange(BaseItems);
            }

            return RootMenuList;

        }

        /// <summary>
        /// Without a selected record only an add command is offered, bound to the ScheduleSet type.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> cmdList = new List<MenuCmdItem>();
            cmdList.Add(new MenuCmdItem("Schedule", Images.ADD, this, typeof(ScheduleSet)));
            return cmdList;
        }

        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            // The out parameters are set before the Duplicate check because every return path must
            // assign them; the base call below assigns them again.
            sNewRecordId = GetGUID();
            string sGUID = GetGUID();
            string sScheduleName = GetName();
            string sCurUserLoginId = null;
            if (GlobalVars.UserLogin != null) sCurUserLoginId = GlobalVars.UserLogin.sUserId;

            // Duplicate returns without doing anything; every other command goes to the base
            // implementation.
            if (sMenuText == "Duplicate")
            {
                return;
            }

            // Handle RemoveDeleted, AddDeleted
            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        //
        // Set columnw from generic properties to specific ones.
        // 
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Maps property names to row values: times return the raw text, and hours return
            // seconds divided by 3600 with two decimals, so 28800 becomes "8.00".
            switch (sDbColumn)
            {
                case "User_Property":
                    return new TreeListItem(GetUserName(), GetValue("UserID"));
                // Because these are really strings and will be stored in strings
                // we need the object to be a string as well. Otherwise, the default handler
                // will try to convert to a time object and generate a tooltip that says incorrect
                // date type.
                case "MonWorkTimes_Property":
                    return GetValue("SchedMon");
               case "TueWorkTimes_Property":
                    return GetValue("SchedTue");
                case "WedWorkTimes_Property":
                    return GetValue("SchedWed");
                case "ThuWorkTimes_Property":
                    return GetValue("SchedThu");
                case "FriWorkTimes_Property":
                    return GetValue("SchedFri");
                case "SatWorkTimes_Property":
                    return GetValue("SchedSat");
                case "SunWorkTimes_Property":
                    return GetValue("SchedSun");
                case "MonWorkHours_Property":
                    return (GetValueAsDouble("HoursMon") / 3600.0).ToString("F2");
                case "TueWorkHours_Property":
                    return (GetValueAsDouble("HoursTue") / 3600.0).ToString("F2");
                case "WedWorkHours_Property":
                    return (GetValueAsDouble("HoursWed") / 3600.0).ToString("F2");
                case "ThuWorkHours_Property":
                    return (GetValueAsDouble("HoursThu") / 3600.0).ToString("F2");
                case "FriWorkHours_Property":
                    return (GetValueAsDouble("HoursFri") / 3600.0).ToString("F2");
                case "SatWorkHours_Property":
                    return (GetValueAsDouble("HoursSat") / 3600.0).ToString("F2");
                case "SunWorkHours_Property":
                    return (GetValueAsDouble("HoursSun") / 3600.0).ToString("F2");
                // The weekly total is computed from the seven hour columns and never stored; five
                // days of 28800 give 144000 / 3600 = "40.00".
                case "TotWorkHours_Property":
                    return ((GetValueAsDouble("HoursMon") + GetValueAsDouble("HoursTue")
                        + GetValueAsDouble("HoursWed") + GetValueAsDouble("HoursThu")
                        + GetValueAsDouble("HoursFri") + GetValueAsDouble("HoursSat")
                        + GetValueAsDouble("HoursSun"))/ 3600.0).ToString("F2");
            }
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            // Routes property-form edits: a times edit may also rewrite that day's hours, an hours
            // edit rewrites only the hours, and the computed total ignores writes.
            switch (sDbColumn)
            {
                case "User_Property":
                    SetUserIdUpdate(obj);
                    break;
                case "MonWorkTimes_Property":
                     SetWorkTimes("SchedMon", "HoursMon", obj);
                    break;
                case "TueWorkTimes_Property":
                    SetWorkTimes("SchedTue", "HoursTue", obj);
                    break;
                case "WedWorkTimes_Property":
                    SetWorkTimes("SchedWed", "HoursWed", obj);
                    break;
                case "ThuWorkTimes_Property":
                    SetWorkTimes("SchedThu", "HoursThu", obj);
                    break;
                case "FriWorkTimes_Property":
                    SetWorkTimes("SchedFri", "HoursFri", obj);
                    break;
                case "SatWorkTimes_Property":
                    SetWorkTimes("SchedSat", "HoursSat", obj);
                    break;
                case "SunWorkTimes_Property":
                    SetWorkTimes("SchedSun", "HoursSun", obj);
                    break;
                case "MonWorkHours_Property":
                     SetWorkHours("SchedMon", "HoursMon", obj);
                    break;
                case "TueWorkHours_Property":
                    SetWorkHours("SchedTue", "HoursTue", obj);
                    break;
                case "WedWorkHours_Property":
                    SetWorkHours("SchedWed", "HoursWed", obj);
                    break;
                case "ThuWorkHours_Property":
                    SetWorkHours("SchedThu", "HoursThu", obj);
                    break;
                case "FriWorkHours_Property":
                    SetWorkHours("SchedFri", "HoursFri", obj);
                    break;
                case "SatWorkHours_Property":
                    SetWorkHours("SchedSat", "HoursSat", obj);
                    break;
                case "SunWorkHours_Property":
                    SetWorkHours("SchedSun", "HoursSun", obj);
                    break;
                case "TotWorkHours_Property":
                        break;
                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        //
        // Support "Choice Comboboxes" and other things that need an array
        // of objects.
        //
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "User_Property":
                    // The user list is requeried on every call and kept in
                    // GlobalVars.GlobalUserSet, so the employee picker shows current users.
                    GlobalVars.GlobalUserSet = GetGlobalUserSet(true); // force requery
                    return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("Id_Name_Enabled", false, false);

                default:
                    break;
            }

            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        // Get the property descriptors used to put together forms that allow users to
        // change parameters.
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            // Adds one Employee field, a Work times and an Hours field for each day from Monday to
            // Sunday, and a read-only weekly Total; these property names must match the cases in
            // GetPropertyObjectValue and SetPropertyObjectValue.
            var RecordsetPropertyDescriptors = base.GetPropertyDescriptors();

            // Stuff for the property forms.
            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Employee", "User_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Employee", 1, 9),
                                                                                                                                        new DescriptionAttribute("The employee this schedule belongs to"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(1)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Work times", "MonWorkTimes_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Monday", 2, 9),
                                                                                                                                        new DescriptionAttribute("Work times for Monday. Example: 6 AM - 11 AM, 1 PM - 7 PM"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(1)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours", "MonWorkHours_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Monday", 2, 9),
                                                                                                                                        new DescriptionAttribute("Working hours for Monday"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(2)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Work times", "TueWorkTimes_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Tuesday", 3, 9),
                                                                                                                                        new DescriptionAttribute("Work times for Tuesday. Example: 6 AM - 11 AM, 1 PM - 7 PM"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(1)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours", "TueWorkHours_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Tuesday", 3, 9),
                                                                                                                                        new DescriptionAttribute("Working hours for Tuesday"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(2)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Work times", "WedWorkTimes_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Wednesday", 4, 9),
                                                                                                                                        new DescriptionAttribute("Work times for Wednesday. Example: 6 AM - 11 AM, 1 PM - 7 PM"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(1)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours", "WedWorkHours_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Wednesday", 4, 9),
                                                                                                                                        new DescriptionAttribute("Working hours for Wednesday"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(2)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Work times", "ThuWorkTimes_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Thursday", 5, 9),
                                                                                                                                        new DescriptionAttribute("Work times for Thursday. Example: 6 AM - 11 AM, 1 PM - 7 PM"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(1)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours", "ThuWorkHours_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Thursday", 5, 9),
                                                                                                                                        new DescriptionAttribute("Working hours for Thursday"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(2)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Work times", "FriWorkTimes_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Friday", 6, 9),
                                                                                                                                        new DescriptionAttribute("Work times for Friday. Example: 6 AM - 11 AM, 1 PM - 7 PM"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(1)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours", "FriWorkHours_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Friday", 6, 9),
                                                                                                                                        new DescriptionAttribute("Working hours for Friday"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(2)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Work times", "SatWorkTimes_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Saturday", 7, 9),
                                                                                                                                        new DescriptionAttribute("Work times for Saturday. Example: 6 AM - 11 AM, 1 PM - 7 PM"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(1)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours", "SatWorkHours_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Saturday", 7, 9),
                                                                                                                                        new DescriptionAttribute("Working hours for Saturday"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(2)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Work times", "SunWorkTimes_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Sunday", 8, 9),
                                                                                                                                        new DescriptionAttribute("Work times for Sunday. Example: 6 AM - 11 AM, 1 PM - 7 PM"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(1)
                                                                                                                                    }));

            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours", "SunWorkHours_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Sunday", 8, 9),
                                                                                                                                        new DescriptionAttribute("Working hours for Sunday"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(2)
                                                                                                                                    }));

            // Read-only here matches SetPropertyObjectValue, which ignores writes to the total.
            RecordsetPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Total", "TotWorkHours_Property", new Attribute[]
                                                                                                                                    {
                                                                                                                                        new CategorySorterAttribute("Total", 9, 9),
                                                                                                                                        new DescriptionAttribute("Total hours for the week"),
                                                                                                                                        new BrowsableAttribute(true),
                                                                                                                                        new PropertyOrderAttribute(1),
                                                                                                                                        new System.ComponentModel.ReadOnlyAttribute(true)
                                                                                                                                    }));

            return RecordsetPropertyDescriptors;
        }
    }
}
