/*
 * Loads, saves and expands rows of the Meetings table, where MeetingType 1 marks a meeting and 2 a
 * holiday. The constructor builds positional OleDb select, update, insert and delete commands and
 * hands them to the inherited adapter. QueryByValues swaps in a select filtered by MeetingType and
 * fills the set. QueryRenderHolidays and QueryRenderMeetings call it and then turn each active row
 * into dated occurrences inside a range, and BuildCalendarDataTable turns those holidays into
 * calendar rows. The remaining overrides adapt the set to grids, the property editor and
 * right-click menus, with Rename and Duplicate saving through Update.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Collections;

namespace cysafen
{
    /// <summary>
    /// Recordset for the Meetings table. All holiday and meeting expansion works on the rows that
    /// the last QueryByValues call left in Tables[sDbTable].
    /// </summary>
    public class MeetingSet : BaseDataSet
    {
        /// <summary>
        /// OleDb binds parameters by position, not by name, so each Parameters.Add sequence must
        /// follow the order of the ? placeholders in its SQL text. The fourth argument of each
        /// parameter is the DataRow column that the adapter copies the value from.
        /// </summary>
        public MeetingSet(GlobalVars gv) : base(gv)
        {
            // Common elements
            sDbTable = "Meetings";
            sDbNameColumn = "Name";
            // This select is ordered by Name, but QueryByValues replaces it on both the set and
            // the adapter, so later fills lose the ordering.
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " ORDER BY Name", Connection);
            sImageName = Images.RECORD_HOLIDAY_ENABLED;
            sDisplayName = "Holiday";
            sDisplayDesc = "Displayed on calendars and Time Off";
            // The timeout is set only on this command object. Commands built later in
            // QueryByValues keep their own default.
            this.SelectCommand.CommandTimeout = 30;

            // Create a command to update the table
            this.UpdateCommand = new OleDbCommand(
            "UPDATE " + this.sDbTable +
            " SET Modified = ?, Name = ?, Active = ?, Description = ?" +
            ", MeetingTime = ?, Duration = ?" +
            ", Recurrent = ?, Frequency = ?, DaysMap = ?, OnDay = ?, OnNthTime = ?, OnDayOfWeek = ?, OnMonth = ?, OnYear = ?, DayType = ?" +
            ", MeetingType = ?, NoTimeOff = ?" +
            " WHERE (GUID = ?)", this.Connection);
            // update 1
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            // The update has 17 SET placeholders followed by the GUID for the WHERE clause, 18
            // parameters in all, and GUID is added last to match that position. Created is not in
            // the SET list, so an update never changes it.
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            // update 2
            UpdateCommand.Parameters.Add(new OleDbParameter("MeetingTime", OleDbType.DBTimeStamp, 8, "MeetingTime"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Duration", OleDbType.Integer, 4, "Duration"));
            // update 3
            UpdateCommand.Parameters.Add(new OleDbParameter("Recurrent", OleDbType.Integer, 4, "Recurrent"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Frequency", OleDbType.Integer, 4, "Frequency"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnDay", OleDbType.Integer, 4, "OnDay"));              //holiday/meeting
            UpdateCommand.Parameters.Add(new OleDbParameter("OnNthTime", OleDbType.Integer, 4, "OnNthTime"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek", OleDbType.Integer, 4, "OnDayOfWeek"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnMonth", OleDbType.Integer, 4, "OnMonth"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnYear", OleDbType.Integer, 4, "OnYear"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DayType", OleDbType.Integer, 4, "DayType"));
            // update 4 (holiday)
            UpdateCommand.Parameters.Add(new OleDbParameter("MeetingType", OleDbType.Integer, 4, "MeetingType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("NoTimeOff", OleDbType.Integer, 4, "NoTimeOff"));
            // where 1
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Create a command to insert into the table
            this.InsertCommand = new OleDbCommand(
            "INSERT INTO " + this.sDbTable +
            " ([GUID], [Created], [Modified], [Name], [Active], [Description]" +
            ", [MeetingTime], [Duration]" +
            ", [Recurrent], [Frequency], [DaysMap], [OnDay], [OnNthTime], [OnDayOfWeek], [OnMonth], [OnYear], [DayType]" +
            ", [MeetingType], [NoTimeOff]" +
            ") VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", this.Connection);
            // insert 1
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            // The insert lists 19 columns with 19 placeholders, and these 19 parameters follow the
            // column list exactly, GUID first and NoTimeOff last.
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            // insert 2
            InsertCommand.Parameters.Add(new OleDbParameter("MeetingTime", OleDbType.DBTimeStamp, 8, "MeetingTime"));
            InsertCommand.Parameters.Add(new OleDbParameter("Duration", OleDbType.Integer, 4, "Duration"));
            // insert 3
            InsertCommand.Parameters.Add(new OleDbParameter("Recurrent", OleDbType.Integer, 4, "Recurrent"));
            InsertCommand.Parameters.Add(new OleDbParameter("Frequency", OleDbType.Integer, 4, "Frequency"));
            InsertCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnDay", OleDbType.Integer, 4, "OnDay"));            //holiday/meeting
            InsertCommand.Parameters.Add(new OleDbParameter("OnNthTime", OleDbType.Integer, 4, "OnNthTime"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek", OleDbType.Integer, 4, "OnDayOfWeek"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnMonth", OleDbType.Integer, 4, "OnMonth"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnYear", OleDbType.Integer, 4, "OnYear"));
            InsertCommand.Parameters.Add(new OleDbParameter("DayType", OleDbType.Integer, 4, "DayType"));
            // insert 4 (holiday)
            InsertCommand.Parameters.Add(new OleDbParameter("MeetingType", OleDbType.Integer, 4, "MeetingType"));
            InsertCommand.Parameters.Add(new OleDbParameter("NoTimeOff", OleDbType.Integer, 4, "NoTimeOff"));

            // Create a command to delete records in the table
            this.DeleteCommand = new OleDbCommand(
                "DELETE FROM " + this.sDbTable + " WHERE ([GUID] = ?)", this.Connection);
            // A delete is keyed by GUID alone, so each row needs a unique GUID.
            this.DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // When Update runs, the adapter picks the insert, update or delete command for each
            // changed row according to its row state.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Returns a fresh set that shares this set's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new MeetingSet(GlobalVars);
        }

        /// <summary>
        /// Fills defaults for a new row. The string values are converted by the DataRow to the
        /// column types. The result is an active, non-recurring holiday (MeetingType 2) on day 1 of
        /// month 1 with OnYear 0. QueryRenderHolidays treats OnYear 0 as every year because 0 is
        /// below 2000.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            DateTime Now = DateTime.Now;
            string sToday = Now.ToString();

            NewRow["Active"] = "1";
            NewRow["Duration"] = "0";   // in minutes

            NewRow["Recurrent"] = "0";
            NewRow["Frequency"] = "0";
            NewRow["DaysMap"] = "0";    // bit map of week days
            NewRow["OnDay"] = "1";
            NewRow["OnNthTime"] = "0";  // on "1 = first, 2 = second, 3 = third, 4 = fourth, 5 = last" occurrence
            NewRow["OnDayOfWeek"] = "0"; // 0=Sunday to 6=Saturday
            NewRow["OnMonth"] = "1";
            NewRow["OnYear"] = "0";
            NewRow["DayType"] = "0";

            NewRow["MeetingType"] = "2"; // 1=Meeting, 2=Holiday
            NewRow["NoTimeOff"] = "0"; // only displayed as a holidy, and not used on time off
        }

        /// <summary>
        /// Only an int is concatenated into the SQL, so the WHERE text holds nothing but digits and
        /// a possible minus sign. The new command stays on the set and the adapter after this call.
        /// The method returns the row count, or 0 when no table named sDbTable exists after Fill.
        /// </summary>
        public int QueryByValues(int nMeetingType)
        {
            string sSql = "";
            sSql += "MeetingType = " + nMeetingType.ToString();

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sSql, Connection);
            DataAdapter.SelectCommand = SelectCommand;

            Fill();
            int nItems = 0;
            DataTable dt = Tables[sDbTable];
            if (dt != null)
            {
                nItems = dt.Rows.Count;
            }

            return nItems;
        }

        /// <summary>
        /// Returns an empty list when either bound falls before the year 2000. Each active holiday
        /// row is tried once per candidate year: every year from StartDate.Year to EndDate.Year
        /// when OnYear is below 2000, otherwise only OnYear itself.
        /// </summary>
        public List<Holiday> QueryRenderHolidays(DateTime StartDate, DateTime EndDate, string sUserId = "")
        {
            List<Holiday> outList = new List<Holiday>();

            if (StartDate.Year < 2000) { return outList; }
            if (EndDate.Year < 2000) { return outList; }

            QueryByValues(2);

            DataTable dt = Tables[sDbTable];
            if (dt == null) return outList;

            foreach (DataRow row in dt.Rows)
            {
                string sName = row["Name"].ToString();
                string sGuid = row["GUID"].ToString();

                string sOnDay = row["OnDay"].ToString();
                string sOnMonth = row["OnMonth"].ToString();
                string sOnYear = row["OnYear"].ToString();

                int nDay = Globals.StringToLong(sOnDay);
                int nMonth = Globals.StringToLong(sOnMonth);
                int nYear = Globals.StringToLong(sOnYear);

                bool bActive = Globals.StringToBool(row["Active"].ToString());
                bool bNoTimeOff = Globals.StringToBool(row["NoTimeOff"].ToString());

                //not possible to do Feb 29th every 4 years...
                bool bEveryYear = nYear < 2000;

                // Inactive rows are skipped only after parsing, so an unparsable row still goes
                // through the Globals conversions first.
                if (!bActive) { continue; }

                // For a fixed-year holiday the loop runs once, even when that year lies outside
                // the range. For example, OnYear 2025 with a range in 2024 still builds a 2025
                // date, and the overlap test then rejects it.
                int lowYear = bEveryYear ? StartDate.Year : nYear;
                int highYear = bEveryYear ? EndDate.Year : nYear;

                for (int nEnumYear = lowYear; nEnumYear <= highYear; nEnumYear++)
                {
                    // The month is checked before DaysInMonth, which throws for a month outside
                    // 1..12. Checking the day against the enumerated year means a yearly 29
                    // February is emitted only in years where DaysInMonth returns 29, such as
                    // 2024, and skipped in years such as 2023.
                    if (nMonth < 1 || nMonth > 12) { continue; }
                    if (nDay < 1 || nDay > DateTime.DaysInMonth(nEnumYear, nMonth)) { continue; }

                    //create datetime from holiday
                    //check from (first parameter) starting exactly at time 00:00:00
                    //        to (second parameter) ending just before 23:59:59 time
                    DateTime TestDay = new DateTime(nEnumYear, nMonth, nDay).Date;
                    // The holiday spans from midnight of TestDay to one second before the next
                    // midnight.
                    DateTime dtBeforeMidnight = TestDay.AddDays(1).AddSeconds(-1); // 23:59:59 tme

                    //now determine if any part of holiday is within range
                    bool bStart = StartDate <= TestDay && EndDate >= TestDay;
                    // Together these four tests check whether [StartDate, EndDate] overlaps the
                    // holiday day, and bOuter adds nothing that bStart does not already cover. For
                    // example, with a range from 4 July 10:00 to 4 July 12:00, bStart is false
                    // because the start is after midnight, but bInside is true. A range from 3
                    // July 12:00 to 4 July 06:00 matches through bStart.
                    bool bInside = StartDate >= TestDay && EndDate <= dtBeforeMidnight;
                    bool bEnd = StartDate <= dtBeforeMidnight && EndDate >= dtBeforeMidnight;
                    bool bOuter = StartDate <= TestDay && EndDate >= dtBeforeMidnight;

                    if (bStart || bInside || bEnd || bOuter)
                    {
                        //all the properties now match and the date times fall within the search range,
                        Holiday holiday = new Holiday();
                        // Date is always midnight of the holiday. Colour and image are fixed for
                        // every holiday and do not come from the row.
                        holiday.Date = TestDay;
                        holiday.sName = sName;
                        holiday.sGuid = sGuid;
                        holiday.BkColor = Color.LightCoral;
                        holiday.sImage = Images.RECORD_HOLIDAY_ENABLED;
                        holiday.Image = GetImage(Images.RECORD_HOLIDAY_ENABLED);
                        holiday.bEveryYear = bEveryYear;
                        holiday.bNoTimeOff = bNoTimeOff;
                        outList.Add(holiday);
                    }
                }
            }

            return outList;
        }

        /// <summary>
        /// Returns an empty list when either bound falls before the year 2000. For each active row
        /// with a valid MeetingTime, the method walks day by day from StartDate and tests each day
        /// at the meeting's clock time.
        /// </summary>
        public List<Meeting> QueryRenderMeetings(DateTime StartDate, DateTime EndDate)
        {
            List<Meeting> outList = new List<Meeting>();

            if (StartDate.Year < 2000) { return outList; }
            if (EndDate.Year < 2000) { return outList; }

            QueryByValues(1);

            DataTable dt = Tables[sDbTable];
            if (dt == null) return outList;

            foreach (DataRow row in dt.Rows)
            {
                string sName = row["Name"].ToString();
                string sGuid = row["GUID"].ToString();
                string sMeetingTime = row["MeetingTime"].ToString();
                string sFrequency = row["Frequency"].ToString();
                string sDaysMap = row["DaysMap"].ToString();
                string sDay = row["DayType"].ToString();

                string sOnDay = row["OnDay"].ToString();
                string sOnDayOfWeek = row["OnDayOfWeek"].ToString();
                string sOnNthTime = row["OnNthTime"].ToString();
                string sOnMonth = row["OnMonth"].ToString();
                string sRecurrent = row["Recurrent"].ToString();

                int nFrequency = Globals.StringToLong(sFrequency);
                int nDaysMap = Globals.StringToLong(sDaysMap);
                int nWeekDay = Globals.StringToLong(sDay);

                int nOnDay = Globals.StringToLong(sOnDay);
                int nOnDayOfWeek = Globals.StringToLong(sOnDayOfWeek);
                int nOnNthTime = Globals.StringToLong(sOnNthTime);
                int nOnMonth = Globals.StringToLong(sOnMonth);
                bool bRecurrent = Globals.StringToBool(sRecurrent);

                // MeetingTime is parsed here, and the row is then also checked with IsValidDate
                // and a year of at least 2000, so a failed parse does not produce occurrences.
                DateTime dtMeetingTime = Globals.StringToDateTime(sMeetingTime);

                //make sure its active
                if (!Globals.StringToBool(row["Active"].ToString())) { continue; }

                //need a valid meeting date
                if (!Globals.IsValidDate(sMeetingTime) || dtMeetingTime.Year < 2000) { continue; }

                //step through the days from start to finish, but ensure we match a meeting, and confirm
                int nCounter = 0;
                // TestTime moves forward one day per pass and is re-stamped with the meeting's
                // hour, minute and second. The counter check after the increment breaks once
                // nCounter reaches 367, so at most 368 days are examined however long the range
                // is. For example, with StartDate 1 May 10:00 and a 09:00 meeting, the first
                // candidate is 1 May 09:00, which falls before StartDate and is skipped.
                for (DateTime TestTime = StartDate; TestTime <= EndDate;)
                {

                    //set the test time to have the same time as the meeting
                    TestTime = new DateTime(TestTime.Year, TestTime.Month, TestTime.Day,
                        dtMeetingTime.Hour, dtMeetingTime.Minute, dtMeetingTime.Second);

                    // The range is half-open here: an occurrence exactly at EndDate is excluded.
                    // This differs from the inclusive holiday test.
                    if (TestTime >= StartDate && TestTime < EndDate)
                    {
                        bool bOnThisDay = false;

                        // A non-recurrent meeting matches only on the day whose date equals the
                        // meeting's date, because the clock part of TestTime was copied from
                        // dtMeetingTime.
                        if (bRecurrent)
                        {
                            bOnThisDay = RecurringMeetingOnThisDay(row, TestTime);
                        }
                        else
                        {
                            //single meeting time that occurs once
                            bOnThisDay = dtMeetingTime == TestTime;
                        }

                        if (bOnThisDay)
                        {
                            Meeting meeting = new Meeting();
                            meeting.sName = sName;
                            meeting.sGuid = sGuid;
                            // Start and end are the same instant, and Duration is not applied.
                            meeting.StartDate = TestTime;
                            meeting.EndDate = TestTime;
                            outList.Add(meeting);
                        }
                    }

                    //increment to the next day
                    TestTime += new TimeSpan(1, 0, 0, 0);

                    //hopefully in case of coding bug, we will not enter an endless loop....
                    if (nCounter++ > 366) { break; }
                }
            }

            return outList;
        }

        /// <summary>
        /// Decides whether a recurrent row occurs on CheckTime's date. Frequency 0 or 1 uses only
        /// the weekday bitmap. Any other frequency needs both a day match and a month match, except
        /// that Frequency 2 needs no month match. For example, Frequency 3, DayType 0, OnDayOfWeek
        /// 4, OnNthTime 4 and OnMonth 11 match 28 November 2024, the fourth Thursday of that
        /// November.
        /// </summary>
        private bool RecurringMeetingOnThisDay(DataRow Row, DateTime CheckTime)
        {
            // An empty or missing row never matches.
            if (Row == null || Row.ItemArray == null || Row.ItemArray.Length == 0)
            {
                return false;
            }

            string sName = Row["Name"].ToString();
            string sFrequency = Row["Frequency"].ToString();
            string sDaysMap = Row["DaysMap"].ToString();
            string sDay = Row["DayType"].ToString();

            string sOnDay = Row["OnDay"].ToString();
            string sOnDayOfWeek = Row["OnDayOfWeek"].ToString();
            string sOnNthTime = Row["OnNthTime"].ToString();
            string sOnMonth = Row["OnMonth"].ToString();

            int nFrequency = Globals.StringToLong(sFrequency);
            int nDaysMap = Globals.StringToLong(sDaysMap);
            int nWeekDay = Globals.StringToLong(sDay);

            int nOnDay = Globals.StringToLong(sOnDay);
            int nOnDayOfWeek = Globals.StringToLong(sOnDayOfWeek);
            int nOnNthTime = Globals.StringToLong(sOnNthTime);
            int nOnMonth = Globals.StringToLong(sOnMonth);

            DayOfWeek nDayOfWeek = CheckTime.DayOfWeek;

            //daily or no pattern
            if (nFrequency == 1 || nFrequency == 0)
            {
                return IsDayInDaysMap(nDaysMap, nDayOfWeek);
            }

            //Monthly or Weekly
            bool bDayCheck = false;
            // Both flags start false. When DayType is not 1 and the weekday differs from
            // OnDayOfWeek, the day check stays false and the result is false.
            bool bYearCheck = false;

            int nDay = CheckTime.Day;
            int nMonth = CheckTime.Month;

            //check day window
            if (nWeekDay == 1)
            {
                //fixed date
                bDayCheck = (nDay == nOnDay);
            }
            else if ((int)nDayOfWeek == nOnDayOfWeek)
            {
                //same day of the week
                bool bLastTime = false;
                // The occurrence count includes CheckTime itself, so it is at least 1 here. The
                // default OnNthTime of 0 therefore never matches.
                int nOccurrence = GetNthOccurrence(CheckTime, ref bLastTime);

                //see if this is an Nth occurrence
                if (nOnNthTime < 5)
                {
                    // Values 1 to 4 pick that occurrence, and any value from 5 up means the last
                    // occurrence in the month.
                    bDayCheck = (nOccurrence == nOnNthTime);
                }
                else
                {
                    //otherwise match the calculated last time
                    bDayCheck = bLastTime;
                }
            }

            //now the year check
            if (nFrequency == 2)
            {
                //noneed  to match the month
                bYearCheck = true;
            }
            else
            {
                //check for month match
                bYearCheck = (nMonth == nOnMonth);
            }

            return bDayCheck && bYearCheck;
        }

        /// <summary>
        /// Bits 1 to 6 stand for Monday to Saturday and bit 7 for Sunday, so bit 0 is never tested.
        /// For example, DaysMap 62 (binary 0111110) sets bits 1 to 5, which is Monday to Friday,
        /// and Sunday needs the value 128.
        /// </summary>
        private bool IsDayInDaysMap(int nDaysMap, DayOfWeek nFindDayOfWeek)
        {
            //Sunday is enum 0 but in the current Access this is bit idx 7
            int nBit = (nFindDayOfWeek == DayOfWeek.Sunday) ? 7 : (int)nFindDayOfWeek;

            return ((nDaysMap >> nBit) & 1) != 0;
        }

        /// <summary>
        /// Walks from day 1 of CheckTime's month and counts the days that share its weekday, up to
        /// and including CheckTime's own day. If another such day comes later in the same month,
        /// bLastTime is cleared. For example, 21 November 2024 counts 7, 14 and 21 for a result of
        /// 3, and then 28 sets bLastTime false. For 28 November the count is 4 and bLastTime stays
        /// true. The 8:00 clock time has no effect, because only Day, Month and DayOfWeek are
        /// compared.
        /// </summary>
        private int GetNthOccurrence(DateTime CheckTime, ref bool bLastTime)
        {
            bLastTime = true;
            DateTime nStartTime = CheckTime;

            nStartTime = new DateTime(nStartTime.Year, nStartTime.Month, 1, 8, 0, 0);       //month first day at 8:00AM
            DayOfWeek nDayOfWeekTest = CheckTime.DayOfWeek;

            int nOccurrence = 0;
            while (nStartTime.Month == CheckTime.Month)
            {
                if (nStartTime.DayOfWeek == nDayOfWeekTest)
                {

                    //see if we passed our test time - if so, then this must be the last occurrence
                    if (nStartTime.Day > CheckTime.Day)
                    {
                        bLastTime = false;
                        break;
                    }

                    //otherwise increment the occurance count
                    nOccurrence += 1;
                }

                nStartTime = nStartTime.AddDays(1);
                if (nOccurrence > 6)
                {
                    //break if we exceed the possible occurrences...it is a coding bug if we do

                    break;
                }
            }

            return nOccurrence;
        }

        /// <summary>
        /// Builds the calendar table from holidays only. The "Date range" filter is resolved into
        /// dates, and a year before 1970 is replaced with Globals.ThisMonth or Globals.NextMonth.
        /// Dates from 1970 to 1999 pass this check but still produce no rows, because
        /// QueryRenderHolidays returns nothing before 2000.
        /// </summary>
        public override DataTable BuildCalendarDataTable(RecordsetDisplayOptions Options, out string sSql)
        {
            sSql = "";

            if (Options == null)
            {
                Options = new RecordsetDisplayOptions(GlobalVars);
            }

            string sRange = Options.GetFilterValue("Date range");

            Options.GetWhereClauseDates(sRange, "NO-COLUMN", out DateTime StartDate, out DateTime EndDate);

            //currently all the the display options do not give date restrictions
            //so if this is set - we ignore it
            if (StartDate.Year < 1970)
            {
                StartDate = Globals.ThisMonth();
            }
            if (EndDate.Year < 1970)
            {
                EndDate = Globals.NextMonth();
            }

            List<Holiday> lstHolidays = QueryRenderHolidays(StartDate, EndDate, Options.GetFilterValue("Users"));

            DataTable dt = new DataTable();
            // The calendar columns must exist before any row is created, or the named indexers
            // below would fail.
            CheckAddCalendarColumns(dt);

            foreach (Holiday holiday in lstHolidays)
            {
                DataRow row = dt.NewRow();

                row["GUID"] = holiday.sGuid;                           //unique guid
                row[COL_CALN_ITEMNAME] = holiday.sName;                 //name of the calender item
                row[COL_CALN_ITEMSTART] = holiday.Date;                 //start date/time
                // Each holiday runs from midnight to 23:00 but is reported as 24 hours.
                row[COL_CALN_ITEMEND] = holiday.Date.AddHours(23);      //end date/time
                row[COL_CALN_ITEMHOURS] = 24.00;                        //duration of event
                row[COL_CALN_ITEMEMPL] = "";                            //list of comma separate staff names on this event
                row[COL_CALN_ITEMIMAGE] = holiday.sImage;               //image name
                // The colour passes through Globals.SwapRedAndBlue before it is stored as an ARGB
                // int.
                row[COL_CALN_ITEMCOLOR] = Globals.SwapRedAndBlue(holiday.BkColor).ToArgb();       //background color
                row[COL_CALN_ITEMEXTRA] = "";                           //extra
                row[COL_CALN_ITEMTOOLTIP] = "";                         // not used
                row[COL_DBTABLE] = "Meetings";                          //database table name
                row[COL_RECORDSET] = null;                              //link for updating
                dt.Rows.Add(row);
            }

            // The table is tagged with this set under the "Recordset" key only when
            // GetDataTableRecordset finds none.
            if (GetDataTableRecordset(dt) == null)
            {
                dt.ExtendedProperties.Add("Recordset", this);
            }

            return dt;
        }


        //month choices
        public int GetMonth()
        {
            // Reads OnMonth as an int, with the month numbers from 1 to 12 that
            // QueryRenderHolidays accepts.
            return GetValueAsInt("OnMonth");
        }

        public string GetMonthAsString()
        {
            TypeConverter.StandardValuesCollection ComboBoxChoices = Globals.GetMonthChoices();
            // Looks OnMonth up among the month choices and returns "Unknown" when no choice
            // matches.
            return GetItemChoiceAsText(ComboBoxChoices, "OnMonth", "Unknown");
        }

        /// <summary>
        /// Null is ignored. A TreeListItem supplies its Value and a string is used as given. Any
        /// other type leaves sValue at the current OnMonth, so the value is written back unchanged.
        /// </summary>
        public void SetMonth(object obj)
        {
            if (obj == null) { return; }

            string sValue = GetValue("OnMonth");
            if (obj is TreeListItem)
            {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = (string)obj;
            }

            SetValue("OnMonth", sValue);
        }

        public void SetMonthUpdate(object obj)
        {
            int nPrevId = GetMonth();

            SetMonth(obj);

            int nNewId = GetMonth();
        }


        /// <summary>
        /// Sets the grid to sort by Meetings.[Name] in ascending order by default.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            // Default sort settings
            GridColumns Columns = base.InitializeGridColumns(Options);
            Columns.sSortDbColumn = "Meetings.[Name]";            // sort by db table, column name
            Columns.bSortAscending = true;

            // This is also better for Access aggregates that use a sub-query e.g. include the FROM keyword
            // For example: "Table1.[First Name]" is ok but "[First Name]" is not
            sDbNameColumn = "Name";           //sort by db column name

            return Columns;
        }

        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();

            // The Assign to Users column requires a comma separated sub-query which is not supported
            GridColumn CalendarUsersColumn = FindGridColumnByDbName(AllGridColumns, "Assign_Property");
            if (CalendarUsersColumn != null)
            {
                CalendarUsersColumn.bCanSortBy = false;
            }

            return AllGridColumns;
        }

        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> ColumnItems = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            // Name and Meetings.Active are the default visible columns, added after those the base
            // class supplies.
            FindAndAddGridColumnByDbColumn(AllGridColumns, ColumnItems, "Name");
            FindAndAddGridColumnByDbColumn(AllGridColumns, ColumnItems, "Meetings.Active");

            return ColumnItems;
        }

        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            // Adds OnYear under the alias OnYearGroup. InsertSummaryRows groups by this alias, and
            // GetHiddenGroupColumns and GetDataGridViewAttributes keep it out of view.
            sSelect = sSelect + ",\r\n    Meetings.OnYear AS OnYearGroup";
        }

        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            // Rebuilds the record hierarchy on OnYearGroup, passing an empty string and "Every
            // Year" as the other two arguments.
            RebuildRecordHierarchyByColumn("OnYearGroup", "", "Every Year");
        }

        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();
            HiddenColumns.Add("OnYearGroup");

            //If not grouped or totalled hide the name column
            if (!bGroupRecords && !bTotalsAtTop)
            {
                // Name is hidden only when records are neither grouped nor totalled at the top.
                HiddenColumns.Add("Name");
            }
        }

        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);

            // Both the bare and the table-qualified alias are hidden, so either form is covered.
            Attributes.HiddenColumns.Add("OnYearGroup");
            Attributes.HiddenColumns.Add("Meetings.OnYearGroup");

            return Attributes;
        }

        /// <summary>
        /// The comparison ignores case, so renaming "Easter" to "easter" returns without saving. An
        /// empty name becomes the old name plus " - copy". Uniqueness is queried through a separate
        /// MeetingSet, so this set's loaded rows and select command stay as they are before
        /// SetValue and Update.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sName = GetName();
            if (String.Compare(sName, sNewName, true) == 0)
            {
                //no changes
                return;
            }

            // name cannot be blank
            if (string.IsNullOrEmpty(sNewName))
            {
                sNewName = sName + " - copy";
            }

            // ensure name is unique
            sNewName = new MeetingSet(GlobalVars).QueryUniqueName(sNewName);

            SetValue("Name", sNewName);
            Update();
        }

        /// <summary>
        /// Returns the new GUID, or "" when the source record or the new row is missing. The source
        /// is loaded into one set and the copy is created in a third, which leaves this instance's
        /// own rows alone.
        /// </summary>
        public string Duplicate(string sRecordId, string sNewName)
        {
            // Duplicate another recordset and make a new record
            MeetingSet Other = new MeetingSet(GlobalVars);
            Other.QueryById(sRecordId);
            DataTable dtOther = Other.Tables[Other.sDbTable];

            if (dtOther == null || dtOther.Rows.Count == 0)
            {
                return "";
            }

            string sName = Other.GetName();

            // check for empty name...
            if (String.IsNullOrEmpty(sNewName))
            {
                sNewName = sName + " - copy";
            }

            // ensure name is unique
            sNewName = new MeetingSet(GlobalVars).QueryUniqueName(sNewName);

            MeetingSet currSet = new MeetingSet(GlobalVars);
            // CreateRecord is expected to leave a new row in currSet's table, and the check below
            // returns "" when it does not.
            string sGuid = currSet.CreateRecord();              // unique guid

            DataTable dt = currSet.Tables[Other.sDbTable];
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            DateTime Now = DateTime.Now;
            string sToday = Now.ToShortDateString() + " " + Now.ToLongTimeString();

            BaseDataSet Duplicate = new BaseDataSet(GlobalVars);
            // Uniqueness is checked a second time, this time passing the new GUID and the table
            // name.
            sNewName = Duplicate.QueryUniqueName(sNewName, sGuid, sDbTable);

            // Copying ItemArray needs both tables to have the same column layout, which holds
            // because both come from the same SELECT *. Without the GUID overwrite that follows,
            // the copy would keep the source's GUID, which delete and update use as their key.
            dt.Rows[0].ItemArray = dtOther.Rows[0].ItemArray;
            dt.Rows[0]["GUID"] = sGuid; //unique guid
            dt.Rows[0]["Name"] = sNewName;
            dt.Rows[0]["Created"] = sToday;  //create and modified
            dt.Rows[0]["Modified"] = sToday;

            currSet.Update();
            // After saving, the method calls GetGlobalMeetingSet with true before returning the
            // GUID.
            GetGlobalMeetingSet(true);
            return sGuid;
        }

        //right click handling
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            // Returns an empty list when no record is loaded. The "Rename" and "Duplicate" texts
            // must match the case labels in PerformMenuItem, and other commands fall through to
            // the base. The prompts are built now with the current name as their default text.
            List<MenuCmdItem> ListMenuCmdItems = new List<MenuCmdItem>();
            if (!HasRecord())
            {
                return ListMenuCmdItems;
            }

            bool bUserGroupsClause = SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "meetings";

            MenuCmdItem TopLevelMenuItem = new MenuCmdItem("Holiday: " + GetName(), Images.RECORD_HOLIDAY_ENABLED, SelectedRecordset, this);
            TopLevelMenuItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            TopLevelMenuItem.Items.Add(new MenuCmdItem("New holiday", Images.ADD, this, this.GetType()));
            TopLevelMenuItem.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this,
                Prompt.PromptForValue("Rename holiday", "Enter a new name to proceed.", GetName())));
            TopLevelMenuItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
                Prompt.SimpleYesNoConfirmation("Delete holiday", "Are you sure you want to delete the holiday?\r\n    " +
                GetName() + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?")));
            TopLevelMenuItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this,
                Prompt.PromptForValue("Duplicate holiday", "Are you sure you want to duplicate this holiday?\r\n" +
                "Enter a new name to proceed.", GetName() + " - Copy")));
            ListMenuCmdItems.Add(TopLevelMenuItem);

            List<MenuCmdItem> ItemsSingleRecord = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (ItemsSingleRecord != null && ItemsSingleRecord.Count > 0)
            {
                // A "-" separator is added only when the base class contributes items.
                ListMenuCmdItems.Add(new MenuCmdItem("-"));
                ListMenuCmdItems.AddRange(ItemsSingleRecord);
            }

            return ListMenuCmdItems;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> ListMenuCmdItems = new List<MenuCmdItem>();
            // Offers only the "New holiday" command, passing typeof(MeetingSet).
            ListMenuCmdItems.Add(new MenuCmdItem("New holiday", Images.ADD, this, typeof(MeetingSet)));
            return ListMenuCmdItems;
        }

        /// <summary>
        /// sNewRecordId defaults to the current GUID, and Duplicate replaces it with the new GUID,
        /// or "" on failure. Without an entered prompt value, both commands use the current name.
        /// Rename then returns early because the names match, and Duplicate passes the current name
        /// to QueryUniqueName.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

            string sGuid = GetGUID();
            string sName = GetName();
            string sLoginUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";

            switch (sMenuText)
            {
                case "Duplicate":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null &&
                        MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sName = MenuCmdItem.Prompt.sValue;
                    }
                    sNewRecordId = Duplicate(sGuid, sName);
                    break;
                case "Rename":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null &&
                        MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sName = MenuCmdItem.Prompt.sValue;
                    }
                    RenameAndUpdate(sName);
                    break;
                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        /// <summary>
        /// Month_Property is a virtual column. It is read as a TreeListItem that pairs the month
        /// text with the raw OnMonth value, and SetMonth accepts the same item back.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            if (sDbColumn == "Month_Property")
            {
                return new TreeListItem(GetMonthAsString(), GetValue("OnMonth"));
            }
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            if (sDbColumn == "Month_Property")
            {
                SetMonth(obj);
                return;
            }

            base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
        }

        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            // The editor's combo box for Month_Property offers the same month choices that
            // GetMonthAsString looks up.
            if (sDbColumn == "Month_Property")
            {
                return Globals.GetMonthChoices();
            }
            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// The property editor shows two categories, "Name and Description" and "Extras", each
        /// ordered by PropertyOrderAttribute. Active and NoTimeOff are edited as yes/no booleans,
        /// and Month_Property goes through the month overrides to reach OnMonth.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> ReturnPropertyDescriptors = base.GetPropertyDescriptors();

            ReturnPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name",
                new Attribute[] {
                   new CategorySorterAttribute("Name and Description", 1, 2),
                   new DescriptionAttribute("Holiday name"),
                   new BrowsableAttribute(true),
                   new PropertyOrderAttribute(1),
                }));
            ReturnPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description",
                new Attribute[] {
                   new CategorySorterAttribute("Name and Description", 1, 2),
                   new DescriptionAttribute("Details for use"),
                   new BrowsableAttribute(true),
                   new PropertyOrderAttribute(2)
                }));
            ReturnPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Active", "Active",
                new Attribute[] {
                   new CategorySorterAttribute("Name and Description", 1, 2),
                   new DescriptionAttribute("Is the item active"),
                   new BrowsableAttribute(true),
                   new PropertyOrderAttribute(3),
                   new ColumnValueTypeAttribute(typeof(bool)),
                   new TypeConverterAttribute(typeof(YesNoConverter)),  // Combo box with yes or no options
                }));
            ReturnPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property",
                new Attribute[] {
                   new CategorySorterAttribute("Name and Description", 1, 2),
                   new DescriptionAttribute("Which users can see and use this item"),
                   new BrowsableAttribute(true),
                   new PropertyOrderAttribute(4)
                }));
            ReturnPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Don't use for time off", "NoTimeOff",
                new Attribute[] {
                   new CategorySorterAttribute("Extras", 2, 2),
                   new DescriptionAttribute("Should this be ignored when entering time off"),
                   new BrowsableAttribute(true),
                   new PropertyOrderAttribute(1),
                   new ColumnValueTypeAttribute(typeof(bool)),
                   new TypeConverterAttribute(typeof(YesNoConverter)),
                }));
            ReturnPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Month", "Month_Property",
                new Attribute[] {
                   new CategorySorterAttribute("Extras", 2, 2),
                   new DescriptionAttribute("Which month is the holiday"),
                   new BrowsableAttribute(true),
                   new PropertyOrderAttribute(2)
                }));
            ReturnPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Day", "OnDay",
                new Attribute[] {
                   new CategorySorterAttribute("Extras", 2, 2),
                   new DescriptionAttribute("Which day is the holiday"),
                   new BrowsableAttribute(true),
                   new PropertyOrderAttribute(3)
                }));
            ReturnPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Year", "OnYear",
                new Attribute[] {
                   new CategorySorterAttribute("Extras", 2, 2),
                   new DescriptionAttribute("Which year is the holiday"),
                   new BrowsableAttribute(true),
                   new PropertyOrderAttribute(4)
                }));

            return ReturnPropertyDescriptors;
        }

    }
}
