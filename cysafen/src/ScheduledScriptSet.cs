/*
 * Stores and runs scheduled scripts held in the ScheduledScripts table. Each row names a script
 * with three input values, a recurrence rule, a run time and file, FTP and email outputs, or
 * instead a comma-separated sequence of other schedules. The constructor binds positional OleDb
 * commands to the inherited DataAdapter, and the other methods read and write the current row
 * through GetValue and SetValue. RunScheduledScripts walks all rows: ShouldRunScript tests Active,
 * a ten-minute time window and the day rule, HasRunScript consults a per-day status lookup, and
 * RunScript runs the script and delivers its results. Overrides feed the same fields to grids,
 * menus and the property editor.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace cysafen
{
    /// <summary>
    /// The class keeps two kinds of state. The loaded DataSet rows are inherited from BaseDataSet
    /// and reached through GetValue and SetValue. The in-memory test fields below are never written
    /// by any command. Most instance methods act on the current record. RunScheduledScripts,
    /// CheckRunSequence and Duplicate build fresh ScheduledScriptSet instances to query other rows.
    /// </summary>
    public class ScheduledScriptSet : BaseDataSet
    {
        /// <summary>
        /// Date last entered in the "Test date" property. It starts as the default DateTime (year
        /// 1), which TestDate's year-1970 guard treats as unset.
        /// </summary>
        public DateTime LastTestDate;
        /// <summary>
        /// Text shown as "Test results". TestDate overwrites it only for dates after 1969, so an
        /// earlier or unparsable date leaves the previous text in place.
        /// </summary>
        public string LastTestResults = "";

        // GUIDs of the sequences now running on this thread.
        [ThreadStatic]
        private static List<string> oRunningSequences;

        /// <summary>
        /// Configures the base class for this table and wires select, update, insert and delete
        /// commands onto the shared DataAdapter. A later Update call can then write added, changed
        /// and deleted rows back to ScheduledScripts.
        /// </summary>
        public ScheduledScriptSet(GlobalVars gv) : base(gv)
        {
            sDbTable = "ScheduledScripts";
            sDbNameColumn = "[Name]";
            // Sets the base-class flag for unique names. RenameAndUpdate and Duplicate also pass
            // every new name through QueryUniqueName themselves before storing it.
            bEnsureUniqueName = true;
            sImageName = Images.RECORD_SCRIPT_ENABLED;
            sDisplayName = "Scheduled script";
            sDisplayNamePlural = "Scheduled scripts";
            sDisplayDesc = "Run scripts on a recurring day and time";
            sDbOrderBy = "ScheduledScripts.[Name]";

            // Rows come back sorted by name. The 30-second timeout applies only to this select
            // command.
            SelectCommand = new OleDbCommand("SELECT * FROM ScheduledScripts ORDER BY Name", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // OleDb binds "?" markers by position, not by name. The parameters added below must
            // therefore follow exactly the order of the SET list, with GUID last for the WHERE
            // clause. Moving a column in the SQL without moving its parameter writes values into
            // the wrong columns. Created is not in the SET list, so an update never changes the
            // creation stamp.
            UpdateCommand = new OleDbCommand("UPDATE ScheduledScripts SET Modified = ?, [Name] = ?, Active = ?, Description = ?, ScriptID = ?, Value1 = ?, Value2 = ?, Value3 = ?, RunTime = ?, Frequency = ?, DaysMap = ?, OnDay = ?, OnNthTime = ?, OnDayOfWeek = ?, OnMonth = ?, DayType = ?, Email = ?, EmailIfResults = ?, SavePath = ?, SaveIfResults = ?, SavePathAdd = ?, SequenceNames = ?, LastRun = ?, LastResults = ?, FtpConnectionID = ?, FtpRemotePath = ?, AfterScriptID = ?, AfterActionMap = ? WHERE (GUID = ?)", Connection);

            // The last argument of each parameter is the DataTable source column. When the adapter
            // updates a row, it copies that column's current value into the parameter, so the type
            // and size must suit the column's data.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            // The large size is used for the free-text columns (Description, Value1 to Value3,
            // SequenceNames, LastResults). The 255 size is used for IDs, names, paths and the
            // email address.
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ScriptID", OleDbType.VarWChar, 255, "ScriptID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Value1", OleDbType.VarWChar, 1073741823, "Value1"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Value2", OleDbType.VarWChar, 1073741823, "Value2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Value3", OleDbType.VarWChar, 1073741823, "Value3"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RunTime", OleDbType.DBTimeStamp, 8, "RunTime"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Frequency", OleDbType.Integer, 4, "Frequency"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnDay", OleDbType.Integer, 4, "OnDay"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnNthTime", OleDbType.Integer, 4, "OnNthTime"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek", OleDbType.Integer, 4, "OnDayOfWeek"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OnMonth", OleDbType.Integer, 4, "OnMonth"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DayType", OleDbType.Integer, 4, "DayType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Email", OleDbType.VarWChar, 255, "Email"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EmailIfResults", OleDbType.Integer, 4, "EmailIfResults"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SavePath", OleDbType.VarWChar, 255, "SavePath"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SaveIfResults", OleDbType.Integer, 4, "SaveIfResults"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SavePathAdd", OleDbType.Integer, 4, "SavePathAdd"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SequenceNames", OleDbType.VarWChar, 1073741823, "SequenceNames"));
            UpdateCommand.Parameters.Add(new OleDbParameter("LastRun", OleDbType.DBTimeStamp, 8, "LastRun"));
            UpdateCommand.Parameters.Add(new OleDbParameter("LastResults", OleDbType.VarWChar, 1073741823, "LastResults"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FtpConnectionID", OleDbType.VarWChar, 255, "FtpConnectionID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FtpRemotePath", OleDbType.VarWChar, 255, "FtpRemotePath"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AfterScriptID", OleDbType.VarWChar, 255, "AfterScriptID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AfterActionMap", OleDbType.VarWChar, 255, "AfterActionMap"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Unlike the update, the insert supplies GUID and Created, so a new row must already
            // carry its GUID before Update is called. The parameter list again mirrors the column
            // list one to one by position.
            InsertCommand = new OleDbCommand("INSERT INTO ScheduledScripts ([GUID], [Created], [Modified], [Name], Active, Description, ScriptID, Value1, Value2, Value3, RunTime, Frequency, DaysMap, OnDay, OnNthTime, OnDayOfWeek, OnMonth, DayType, Email, EmailIfResults, SavePath, SaveIfResults, SavePathAdd, SequenceNames, LastRun, LastResults, FtpConnectionID, FtpRemotePath, AfterScriptID, AfterActionMap) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("ScriptID", OleDbType.VarWChar, 255, "ScriptID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Value1", OleDbType.VarWChar, 1073741823, "Value1"));
            InsertCommand.Parameters.Add(new OleDbParameter("Value2", OleDbType.VarWChar, 1073741823, "Value2"));
            InsertCommand.Parameters.Add(new OleDbParameter("Value3", OleDbType.VarWChar, 1073741823, "Value3"));
            InsertCommand.Parameters.Add(new OleDbParameter("RunTime", OleDbType.DBTimeStamp, 8, "RunTime"));
            InsertCommand.Parameters.Add(new OleDbParameter("Frequency", OleDbType.Integer, 4, "Frequency"));
            InsertCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnDay", OleDbType.Integer, 4, "OnDay"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnNthTime", OleDbType.Integer, 4, "OnNthTime"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnDayOfWeek", OleDbType.Integer, 4, "OnDayOfWeek"));
            InsertCommand.Parameters.Add(new OleDbParameter("OnMonth", OleDbType.Integer, 4, "OnMonth"));
            InsertCommand.Parameters.Add(new OleDbParameter("DayType", OleDbType.Integer, 4, "DayType"));
            InsertCommand.Parameters.Add(new OleDbParameter("Email", OleDbType.VarWChar, 255, "Email"));
            InsertCommand.Parameters.Add(new OleDbParameter("EmailIfResults", OleDbType.Integer, 4, "EmailIfResults"));
            InsertCommand.Parameters.Add(new OleDbParameter("SavePath", OleDbType.VarWChar, 255, "SavePath"));
            InsertCommand.Parameters.Add(new OleDbParameter("SaveIfResults", OleDbType.Integer, 4, "SaveIfResults"));
            InsertCommand.Parameters.Add(new OleDbParameter("SavePathAdd", OleDbType.Integer, 4, "SavePathAdd"));
            InsertCommand.Parameters.Add(new OleDbParameter("SequenceNames", OleDbType.VarWChar, 1073741823, "SequenceNames"));
            InsertCommand.Parameters.Add(new OleDbParameter("LastRun", OleDbType.DBTimeStamp, 8, "LastRun"));
            InsertCommand.Parameters.Add(new OleDbParameter("LastResults", OleDbType.VarWChar, 1073741823, "LastResults"));
            InsertCommand.Parameters.Add(new OleDbParameter("FtpConnectionID", OleDbType.VarWChar, 255, "FtpConnectionID"));
            InsertCommand.Parameters.Add(new OleDbParameter("FtpRemotePath", OleDbType.VarWChar, 255, "FtpRemotePath"));
            InsertCommand.Parameters.Add(new OleDbParameter("AfterScriptID", OleDbType.VarWChar, 255, "AfterScriptID"));
            InsertCommand.Parameters.Add(new OleDbParameter("AfterActionMap", OleDbType.VarWChar, 255, "AfterActionMap"));

            // Rows are deleted by GUID alone, so the GUID column must still hold the key the row
            // was stored with.
            DeleteCommand = new OleDbCommand("DELETE FROM ScheduledScripts WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // set default table commands
            DataAdapter.SelectCommand = SelectCommand;
            // SelectCommand was already assigned above. Here the three write commands are
            // attached, so the adapter has a command for each row state it meets during Update.
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Returns a fresh ScheduledScriptSet sharing this GlobalVars whenever the base class asks
        /// for a new instance of the concrete type.
        /// </summary>
        protected override BaseDataSet CreateInstance() { return new ScheduledScriptSet(this.GlobalVars); }


        //////////////////////////////////////////////////////////////////
        //
        // record methods
        //
        ///////////////////////////////////////////////////////////////////
        #region record init and misc

        public override void InitRowEnd(ref DataRow NewRow)
        {
            // Sets defaults for a new row: active, no save or email conditions, Frequency 0 and an
            // empty DaysMap. The values are strings and rely on the DataRow converting them to the
            // columns' numeric types. RunScriptOnThisDay treats Frequency 0 like weekly, and
            // DaysMap 0 has no day bits set, so a fresh record matches no day until at least one
            // weekday is ticked.
            string sDate = DateTime.Now.ToString();

            NewRow["Active"] = "1";
            NewRow["EmailIfResults"] = "0";
            NewRow["SaveIfResults"] = "0";
            NewRow["SavePathAdd"] = "0";
            NewRow["Frequency"] = "0";
            NewRow["DaysMap"] = "0";
            NewRow["OnDay"] = "0";
            NewRow["OnNthTime"] = "0";
            NewRow["OnDayOfWeek"] = "0";
            NewRow["OnMonth"] = "0";
            NewRow["DayType"] = "0";
        }

        // FTP connection properties
        public string GetFtpConnectionId() { return GetValue("FtpConnectionID"); }
        public string GetFtpRemotePath() { return GetValue("FtpRemotePath"); }
        /// <summary>
        /// An empty or null FtpConnectionID means no upload. RunScript and CanRunScript both use
        /// this check to decide whether FTP counts as an output.
        /// </summary>
        public bool HasFtpConnection() { return !String.IsNullOrEmpty(GetFtpConnectionId()); }

        public FtpConnectionsSet LoadFtpConnection()
        {
            // Looks the connection record up by the stored ID through a static helper. Callers
            // test the result for null, since the ID may point to a record that does not load.
            return FtpConnectionsSet.LoadById(GlobalVars, GetFtpConnectionId());
        }

        /// <summary>
        /// Returns the connection's Name for display in the property grid, or an empty string when
        /// the stored ID loads no record.
        /// </summary>
        public string GetFtpConnectionName()
        {
            FtpConnectionsSet oConn = LoadFtpConnection();
            if (oConn == null)
                return "";
            return oConn.GetValue("Name");
        }

        /// <summary>
        /// Accepts what the property grid hands back: a TreeListItem from the dropdown, whose Value
        /// holds the ID, or any other object through ToString. A null argument leaves the field
        /// untouched. The inherited sNoItems entry, compared without case, stores null, so
        /// HasFtpConnection turns false.
        /// </summary>
        public void SetFtpConnectionId(object obj)
        {
            if (obj == null)
                return;

            string sFtpConnectionId = "";
            if (obj is TreeListItem)
                sFtpConnectionId = ((TreeListItem)obj).Value.ToString();
            else
                sFtpConnectionId = obj.ToString();

            if (string.Compare(sFtpConnectionId, sNoItems, true) == 0)
            {
                SetValue("FtpConnectionID", null);
            }
            else
            {
                SetValue("FtpConnectionID", sFtpConnectionId);
            }
        }

        /// <summary>
        /// Entry point for a scheduler pass. It loads all rows, then reloads each GUID on its own,
        /// so each RunScript call reads and updates a single-record set. A record runs only when
        /// ShouldRunScript is true and HasRunScript returns false. A failing record does not stop
        /// the loop; its status and error are appended to the combined outputs. Example: two
        /// scripts succeed with statuses A and B and a third fails with error E, giving sStatus
        /// "A\r\nB" and sError "E".
        /// </summary>
        public void RunScheduledScripts(out string sStatus, out string sError)
        {
            sStatus = "";
            sError = "";

            // query all records
            ScheduledScriptSet oSchScripts = new ScheduledScriptSet(GlobalVars);
            // A separate set is used, so the current record held by this instance is not replaced
            // by the full query.
            oSchScripts.QueryAll();
            DataTable oTable = oSchScripts.Tables[oSchScripts.sDbTable];
            // A missing table or an empty result leaves both outputs empty.
            if (oTable == null || oTable.Rows.Count == 0)
            {
                return;	// EXIT POINT
            }

            // loop through records
            foreach (DataRow oRow in oTable.Rows)
            {
                string sGUID = oRow["GUID"].ToString();
                // The second argument to GetScheduledScriptSet is passed as true. A null result,
                // such as a row removed since the query, is skipped.
                ScheduledScriptSet oSchedScript = new BaseDataSet(GlobalVars).GetScheduledScriptSet(sGUID, true);
                if (oSchedScript != null)
                {
                    if (oSchedScript.ShouldRunScript())
                    {
                        // Reached only after the day and time checks pass, so the status lookup in
                        // HasRunScript runs only for records that are due now.
                        if (!oSchedScript.HasRunScript())
                        {
                            string sScriptStatus = "";
                            string sScriptError = "";

                            oSchedScript.RunScript(out sScriptStatus, out sScriptError);

                            // Statuses are joined by one line break. Errors below are joined with
                            // a blank line between them, so each multi-line error message stays
                            // readable.
                            if (!String.IsNullOrEmpty(sScriptStatus))
                            {
                                if (!string.IsNullOrEmpty(sStatus))
                                    sStatus += "\r\n";

                                sStatus += sScriptStatus;
                            }

                            if (!String.IsNullOrEmpty(sScriptError))
                            {
                                if (!string.IsNullOrEmpty(sError))
                                    sError += "\r\n\r\n";

                                sError += sScriptError;
                            }

                            // Sleep(0) gives up the rest of the current time slice to other ready
                            // threads between scripts and adds no fixed delay.
                            System.Threading.Thread.Sleep(0);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Checks, in order, the Active flag, the run-time window and the day rule. Both later
        /// checks receive the same current time converted to the user's time zone. The first false
        /// step ends the check.
        /// </summary>
        public bool ShouldRunScript()
        {
            if (GetActive() == false)
                return false;

            DateTime NowTime = new BaseDataSet(GlobalVars).ConvertDateWithUserTimeZone(DateTime.Now);
            if (RunScriptAtThisTime(NowTime) == false)
                return false;

            return RunScriptOnThisDay(NowTime);
        }

        /// <summary>
        /// Moves the record's hour, minute and second onto CheckTime's calendar day and accepts a
        /// difference of up to ten minutes either way. Example: RunTime 08:00 and CheckTime 08:07
        /// differ by 7 minutes, so the result is true; 08:11 gives 11, so false. The window does
        /// not wrap across midnight: RunTime 23:58 with CheckTime 00:03 compares against 23:58 of
        /// that same day, about 1435 minutes away. An unset RunTime yields the default DateTime, so
        /// 00:00:00 is used.
        /// </summary>
        public bool RunScriptAtThisTime(DateTime CheckTime)
        {
            // Get day/time value from record
            DateTime RecordTime = GetRunScriptTime();

            // Create a DateTime value from today with values from record
            RecordTime = new DateTime(CheckTime.Year, CheckTime.Month, CheckTime.Day, RecordTime.Hour, RecordTime.Minute, RecordTime.Second);

            // See if within 10 minutes
            double dbDiffMin = Math.Abs((CheckTime - RecordTime).TotalMinutes);
            if (dbDiffMin > 10)
                return false;

            return true;
        }

        /// <summary>
        /// Chooses the day rule by Frequency. Codes 0 and 1 test the weekday against DaysMap; 2
        /// matches OnDay against the day of the month; 3 also requires OnMonth; 4 asks PayPeriodSet
        /// whether any pay period starts on CheckTime. Only other Frequency values reach the
        /// DayType logic below, which also requires the month to equal OnMonth. Example: Frequency
        /// 2 with OnDay 31 matches only in months that have a 31st day.
        /// </summary>
        public bool RunScriptOnThisDay(DateTime CheckTime)
        {
            int iCheckDayOfWeek = (int)CheckTime.DayOfWeek;	// NOTE: 0=sunday thru 6=saturday

            int iDayType = GetValueAsInt("DayType");	// 0=occurence day, 1=exact day
            int iOnMonth = GetValueAsInt("OnMonth");	// 0=every mon. 1=jan 2=feb..12=dec
            int iOnDay = GetValueAsInt("OnDay");	// 1-31
            int iOnDayOfWeek = GetValueAsInt("OnDayOfWeek");   // 0=sunday, 6=saturday   (Translate later for exact day) 
            int iOnNthTime = GetValueAsInt("OnNthTime");	// day1-5

            int iFrequency = GetValueAsInt("Frequency");

            if (iFrequency == 1 || iFrequency == 0)	// weekly
            {
                // DayOfWeek numbers Sunday as 0. IsDayInDaysMap moves it to 7, so weekdays map to
                // bits 1 to 7, the same bits the property grid sets.
                return IsDayInDaysMap(iCheckDayOfWeek);
            }
            else if (iFrequency == 2)	// monthly
            {
                return iOnDay == CheckTime.Day;
            }
            else if (iFrequency == 3)	// yearly
            {
                return iOnDay == CheckTime.Day && iOnMonth == CheckTime.Month;
            }
            else if (iFrequency == 4)	// Start of a pay period
            {
                // The third argument is passed through as true.
                return PayPeriodSet.QueryIsStartOfAnyPayPeriod(GlobalVars, CheckTime, true);
            }

            bool bRunDayMatch = false;
            bool bRunMonthMatch = false;

            int iCheckDay = CheckTime.Day;
            int iCheckMonth = CheckTime.Month;

            // DayType 1 compares the calendar day directly. Any other DayType uses the occurrence
            // rule, which first requires CheckTime's weekday to equal OnDayOfWeek (0 for Sunday
            // through 6 for Saturday, as DayOfWeek numbers them).
            if (iDayType == 1)  // exact day
            {
                bRunDayMatch = iCheckDay == iOnDay;
            }
            else if (iCheckDayOfWeek == iOnDayOfWeek)	// ocurrence day of the month
            {
                bool bLastTime = false;
                int nthTime = GetNthOccurrence(CheckTime, out bLastTime);
                // OnNthTime 1 to 4 selects that occurrence; 5 or more selects the last occurrence
                // of the weekday in the month. Example: with Fridays on days 3, 10, 17, 24 and 31,
                // day 17 is occurrence 3, and day 31 matches OnNthTime 5. With only four Fridays,
                // day 24 matches OnNthTime 5 because no later Friday follows it.
                if (iOnNthTime < 5)
                {
                    bRunDayMatch = nthTime == iOnNthTime;
                }
                else
                {
                    bRunDayMatch = bLastTime;
                }
            }

            if (iFrequency == 2) // monthly
            {
                // Monthly so don't worry about the month
                bRunMonthMatch = true;
            }
            else
            {
                // Check if this is the right month for this to run
                bRunMonthMatch = iCheckMonth == iOnMonth;
            }

            // Both parts must hold, so a day match in the wrong month still returns false.
            return bRunDayMatch && bRunMonthMatch;
        }

        /// <summary>
        /// Maps DayOfWeek numbering (Sunday 0) onto the DaysMap bit layout, where Monday is bit 1
        /// and Sunday bit 7, then reads the bit through GetDayOfWeek.
        /// </summary>
        private bool IsDayInDaysMap(int iDayOfWeek)
        {
            // NOTE: 0=sunday thru 6=saturday

            // Translate to match days map
            if (iDayOfWeek == 0)
                iDayOfWeek = 7;	// Sunday

            return GetDayOfWeek(iDayOfWeek);
        }
        /// <summary>
        /// Uses the same translation as the overload above but reads bits from a map passed by the
        /// caller instead of the record. Example: map 34 (bits 1 and 5) with Friday gives (34
        /// &gt;&gt; 5) &amp; 1 = 1, so true. With Sunday, day 7 gives (34 &gt;&gt; 7) &amp; 1 = 0,
        /// so false.
        /// </summary>
        private bool IsDayInDaysMap(int nDaysMap, DayOfWeek nFindDayOfWeek)
        {
            int iDayNum = (int)nFindDayOfWeek;

            // NOTE: 0=sunday thru 6=saturday

            // Translate to match days map
            if (iDayNum == 0)
                iDayNum = 7;

            return (((nDaysMap >> iDayNum) & 1) != 0);
        }

        /// <summary>
        /// Counts how often CheckTime's weekday has occurred in its month, up to and including
        /// CheckTime's day. It also reports through bLastTime whether no later occurrence follows
        /// in that month. The walk goes forward from the 1st one day at a time; the 08:00 time only
        /// fixes a time of day. Example: Tuesdays on days 2, 9, 16, 23 and 30 with CheckTime day 16
        /// count 3, and day 23 then clears bLastTime and stops the walk.
        /// </summary>
        private int GetNthOccurrence(DateTime CheckTime, out bool bLastTime)
        {
            // Starts true, so finishing the month without meeting a later occurrence reports
            // CheckTime as the last one.
            bLastTime = true;

            // remove time piece
            DateTime Time = CheckTime;
            Time = new DateTime(Time.Year, Time.Month, 1, 8, 0, 0);

            DayOfWeek dow = CheckTime.DayOfWeek;

            int iRetOccurence = 0;

            while (Time.Month == CheckTime.Month)
            {
                if (Time.DayOfWeek == dow)
                {
                    if (Time.Day > CheckTime.Day)
                    {
                        bLastTime = false;
                        break;
                    }

                    iRetOccurence++;
                }

                Time = Time.AddDays(1);

                // A weekday occurs at most five times in a month, so this bound only caps the loop
                // and is not reached with real dates.
                if (iRetOccurence > 6)
                {
                    break;
                }
            }

            return iRetOccurence;
        }

        /// <summary>
        /// Calls EmailStatusSet.CheckAndSetStatus keyed by this record's GUID and today's local
        /// date with the time stripped. It passes the record name, or "SCHEDULED-SCRIPT" when the
        /// name is empty, and returns the bIsSetting flag the call produces. RunScheduledScripts
        /// runs the script only when this returns false. Unlike ShouldRunScript, the date here
        /// comes from DateTime.Now without the user time-zone conversion.
        /// </summary>
        public bool HasRunScript()
        {
            DateTime CheckTime = DateTime.Now.Date;
            string sGUID = GetGUID();
            string sName = GetName();
            if (String.IsNullOrEmpty(sName))
                sName = "SCHEDULED-SCRIPT";
            string sSettingName = "";
            string sError = "";

            // See if if visit record exists here
            bool bIsSetting = true;
            EmailStatusSet EmailStatus = new EmailStatusSet(GlobalVars);
            EmailStatus.CheckAndSetStatus(sGUID, CheckTime, sName, out sSettingName,  // setting is "true" for now to run schedule
                                 true, DateTime.Now, out sError, out bIsSetting);
            return bIsSetting;
        }

        /// <summary>
        /// Lets the property grid preview the day rule. A DateTime, or a string parsed by
        /// Globals.StringToDateTime, becomes LastTestDate. LastTestResults then reports whether
        /// RunScriptOnThisDay accepts that date. Only the day rule is tested, not Active or the run
        /// time. Other argument types keep the previous LastTestDate and evaluate it again.
        /// </summary>
        public void TestDate(object obj)
        {
            if (obj is DateTime)
                LastTestDate = (DateTime)obj;
            else if (obj is string)
                LastTestDate = Globals.StringToDateTime(obj);

            // Dates before 1970, including the default year-1 value, leave LastTestResults
            // unchanged.
            if (LastTestDate.Year < 1970)
                return;	// EXIT POINT

            if (RunScriptOnThisDay(LastTestDate))
                LastTestResults = "Will run on this date";
            else
                LastTestResults = "Will not run on this date";
        }

        //////////////////////////////////////////////////////////////////
        //
        // specific values in the record
        //
        ///////////////////////////////////////////////////////////////////
        #region record methods

        public bool GetActive()
        {
            // Reads the integer Active column through the inherited boolean conversion. InitRowEnd
            // stores "1" here for new rows.
            return GetValueAsBool("Active");
        }

        /// <summary>
        /// Takes either a plain string or the multiline editor object that GetPropertyObjectValue
        /// returns for Description_Property. Any other type is ignored and the field keeps its
        /// value.
        /// </summary>
        public void SetDescription(object obj)
        {
            if (obj is string)
            {
                SetValue("Description", (string)obj);
                return;
            }

            if (obj is MultilineRecordsetTextProperty)
            {
                SetValue("Description", ((MultilineRecordsetTextProperty)obj).GetValue());
                return;
            }
        }
        public string GetDescription()
        {
            return GetValue("Description");
        }

        /// <summary>
        /// Parses the stored RunTime text, which SetRunTime writes as a short date and a short
        /// time. RunScriptAtThisTime uses only the hour, minute and second. Text that
        /// Globals.IsValidDate rejects gives the default DateTime, whose year 1 the year-1970
        /// checks elsewhere treat as unset.
        /// </summary>
        public DateTime GetRunScriptTime()
        {
            // NOTE: in American date, 12:00 AM is the same day (i.e. you can't have a script run right at midnight)
            DateTime dt = new DateTime();

            string sTime = GetValue("RunTime");
            if (Globals.IsValidDate(sTime))
            {
                dt = Globals.StringToDateTime(sTime);
            }

            return dt;
        }

        public string GetRunTimeAsText()
        {
            DateTime dt = GetRunScriptTime();
            // The year test separates a real stored time from the default value, so an unset
            // RunTime shows as an empty cell instead of a midnight time.
            if (dt.Year > 1970)
                return dt.ToShortTimeString();

            return "";
        }

        /// <summary>
        /// Only string input is handled; other types are ignored. A parsed value later than 1970 is
        /// stored as short date, a space and short time, so GetRunScriptTime can parse it back.
        /// Invalid or earlier values leave the old RunTime in place.
        /// </summary>
        public void SetRunTime(object obj)
        {
            if (obj is string)
            {
                string sTime = obj as string;

                DateTime dt = new DateTime();
                if (Globals.IsValidDate(sTime))
                {
                    dt = Globals.StringToDateTime(sTime);
                }

                if (dt.Year > 1970)
                {
                    string sVal = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                    SetValue("RunTime", sVal);
                }

                return;
            }
        }

        #endregion
        #region script methods
        /// <summary>
        /// Resolves ScriptID to the script's Name for display, or "" when no script record loads.
        /// The second argument to the inherited GetScriptSet is false here.
        /// </summary>
        public string GetScriptName()
        {
            string sGUID = GetValue("ScriptID");
            ScriptSet script = GetScriptSet(sGUID, false);

            if (script == null)
                return "";

            return script.GetValue("Name");
        }

        /// <summary>
        /// Starts from the current ScriptID, so unsupported argument types keep it, then takes a
        /// TreeListItem's Value or a plain string. An empty value, the script set's all-items or
        /// no-items placeholders, or "none" in any case clears the field to "". A placeholder is
        /// therefore never stored as an ID. A null argument changes nothing.
        /// </summary>
        public void SetScriptId(object obj)
        {
            if (obj == null)
                return;

            string sScriptId = GetValue("ScriptID");

            if (obj is TreeListItem)
                sScriptId = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)
                sScriptId = (string)obj;

            ScriptSet oScripts = new ScriptSet(GlobalVars);
            if (String.IsNullOrEmpty(sScriptId) ||
                sScriptId == oScripts.sAllItems ||
                sScriptId == oScripts.sNoItems ||
                sScriptId.ToLower() == "none")
            {
                SetValue("ScriptID", "");
                return;
            }

            SetValue("ScriptID", sScriptId);
        }

        /// <summary>
        /// Compares the ID before and after SetScriptId without case. Only when it changed does it
        /// load the new script through GetScriptSet, with false as the second argument; the loaded
        /// set is not kept.
        /// </summary>
        public void SetScriptIdUpdate(object obj)
        {
            string sPrevGUID = GetValue("ScriptID");
            SetScriptId(obj);
            string sGUID = GetValue("ScriptID");

            if (String.Compare(sPrevGUID, sGUID, true) != 0)
            {
                // do not show script when selected
                GetScriptSet(sGUID, false);
            }
        }

        public string GetScriptId()
        {
            return GetValue("ScriptID");
        }

        /// <summary>
        /// Returns null for an empty ScriptID without querying; otherwise it loads the script with
        /// the second argument true. RunScript and CanRunScript both treat null as a script that
        /// cannot run.
        /// </summary>
        public ScriptSet GetScriptSet()
        {
            string sScriptId = GetValue("ScriptID");
            if (String.IsNullOrEmpty(sScriptId))
                return null;

            return GetScriptSet(sScriptId, true);
        }


        // email and save

        public string GetEmail()
        {
            return GetValue("Email");
        }

        public string GetSavePathname()
        {
            return GetValue("SavePath");
        }

        /// <summary>
        /// Builds the path that results are written to. SavePath is split into directory, name and
        /// extension, so an optional suffix can go before the extension. SavePathAdd 1 appends "-"
        /// plus today's short date, cleaned by Globals.ReplaceInvalidChars because date separators
        /// such as "/" cannot appear in a file name. Any other value adds nothing. The date is read
        /// from the clock on each call, so CanRunScript, RunScript and the email step each compute
        /// it afresh.
        /// </summary>
        public string GetSavePathnameWithOptions()
        {
            // get full savepath EXAMPLE: "C:/users/somename/export.txt" with option to add "-05-12-2014"
            string sPath = GetValue("SavePath");
            // An empty SavePath yields "", which RunScript and CanRunScript read as no file
            // output.
            if (String.IsNullOrEmpty(sPath))
                return "";

            // Split save path
            string sDirectory = Path.GetDirectoryName(sPath);
            string sFileNoExt = Path.GetFileNameWithoutExtension(sPath);
            string sExt = Path.GetExtension(sPath);

            // Create date portion of string (if option is set)
            // EXAMPLE: 05-12-2014
            string sDayAdd = "";
            int iSavePathAdd = GetValueAsInt("SavePathAdd");
            if (iSavePathAdd != 0)
            {
                // The property grid shows this field as a yes/no value, so 1 is the only case
                // handled.
                switch (iSavePathAdd)
                {
                    case 1:
                        sDayAdd = "-" + DateTime.Now.ToShortDateString();
                        break;
                }
            }

            // Eliminate special characters in filename
            sDayAdd = Globals.ReplaceInvalidChars(sDayAdd);

            // Add date to end of filename
            // EXAMPLE: "C:/users/somename/export-05-12-2014.txt"
            sFileNoExt += sDayAdd;

            // Re-create full path with date
            sPath = Path.Combine(sDirectory, sFileNoExt);
            // Path.Combine adds the separator between directory and name. The extension is
            // appended afterwards as plain text, since it already begins with its dot.
            sPath += sExt;

            return sPath;
        }

        /// <summary>
        /// Returns the file-name part of SavePath for the grid cell, or the caller's placeholder
        /// when no path is set. GetPropertyObjectValue passes two spaces as the placeholder.
        /// </summary>
        public string GetSavePathFileNameOnly(string sNone)
        {
            string sPath = GetValue("SavePath");
            if (!String.IsNullOrEmpty(sPath))
            {
                return Path.GetFileName(sPath);
            }
            else
            {
                return sNone;
            }
        }

        /// <summary>
        /// Takes a plain string or the text of a file or directory picker object. The picker checks
        /// run after the string cast, so a matching picker wins. For any other type sPath stays
        /// null, and null is passed to SetValue.
        /// </summary>
        public void SetSavePath(object obj)
        {
            string sPath = obj as string;

            // Check if is user interface object
            FileOpenPathProperty pathFile = obj as FileOpenPathProperty;
            DirectoryProperty pathDir = obj as DirectoryProperty;

            if (pathFile != null)
                sPath = pathFile.Text;

            if (pathDir != null)
                sPath = pathDir.Text;

            SetValue("SavePath", sPath);
        }

        /// <summary>
        /// Returns the directory part of SavePath for the read-only "Save directory" property, or
        /// "" when no path is set. It uses the raw path, not the dated one.
        /// </summary>
        public string GetSaveDirectory()
        {
            string sPath = GetValue("SavePath");
            if (String.IsNullOrEmpty(sPath))
                return "";

            sPath = Path.GetDirectoryName(sPath);
            return sPath;
        }

        /// <summary>
        /// Both flags come from integer columns. When a flag is true, RunScript treats empty
        /// results as an error for that output instead of writing an empty file or sending an empty
        /// email.
        /// </summary>
        public bool GetSaveOnlyIfResults()
        {
            return GetValueAsBool("SaveIfResults");
        }

        public bool GetEmailOnlyIfResults()
        {
            return GetValueAsBool("EmailIfResults");
        }

        #endregion

        /// <summary>
        /// Runs this record once. CanRunScript validates first. If SequenceNames resolves to
        /// existing schedules, the sequence runs in place of the script. Otherwise the script runs
        /// with Value1 to Value3, and its text output goes, in this order, to the save file, the
        /// FTP connection and the email address. LastRun and LastResults are written and saved only
        /// after all these steps; every early return leaves them untouched.
        /// </summary>
        public bool RunScript(out string sStatus, out string sError)
        {
            sStatus = "";
            sError = "";

            // Verify that everything has been set (script, where to send, where to save)
            // return false of there's a problem (otherwise why would we run the script    
            if (CanRunScript(out sError) == false)
                return false; // EXIT POINT

            // A true result means SequenceNames named existing schedules and they were run or
            // refused; sError then decides success. False means no sequence applies, so the
            // record's own script runs.
            if (CheckRunSequence(true, out sStatus, out sError))
            {
                if (string.IsNullOrEmpty(sError))
                    return true;   // EXIT POINT - sequence executed correctly

                return false; // EXIT POINT
            }

            ScriptSet oScript = GetScriptSet();
            if (oScript == null)
            {
                sError = "The script record could not be loaded!";
                return false;   // EXIT POINT
            }

            // run the script
            string sResults = "";
            string sName = GetName();

            string sValue1 = GetValue("Value1");
            string sValue2 = GetValue("Value2");
            string sValue3 = GetValue("Value3");

            // Results and errors come back as strings. An empty result is allowed and is checked
            // against the "only if results" flags below.
            oScript.RunWithValues(sValue1, sValue2, sValue3, out sResults, out sError);
            // A script that fails to compile or run hands back its error, and the run stops there.
            if (!String.IsNullOrEmpty(sError))
                return false;   // EXIT POINT

            // Did the script get any results?
            bool bGotScriptResults = !String.IsNullOrEmpty(sResults);

            // See if results are required for saving and emailing
            bool bSaveResultsRequired = GetSaveOnlyIfResults();
            bool bEmailResultsRequired = GetEmailOnlyIfResults();

            // See if there is a file to save the script results to
            string sEmailStatus = "";
            // The dated path is computed once here and reused for the file write, the FTP file
            // name and the status text, so all three agree.
            string sSavePath = GetSavePathnameWithOptions();
            if (!String.IsNullOrEmpty(sSavePath))
            {
                // This check comes before any write. With "Save only if results" set, an empty
                // result produces no file and stops the run before FTP or email.
                if (!bGotScriptResults && bSaveResultsRequired)
                {
                    sError = "Script had no results, so no save took place";
                    return false;    // EXIT POINT
                }

                string sDirName = Path.GetDirectoryName(sSavePath);
                // When the directory is missing, the save is skipped without an error.
                // CanRunScript allows a missing directory only when an FTP connection is set.
                if (Directory.Exists(sDirName))
                {
                    // Delete file if it exists
                    if (File.Exists(sSavePath))
                        File.Delete(sSavePath);

                    // Force file to exist 
                    // Save results to file
                    File.WriteAllText(sSavePath, sResults);
                    // An existing file is deleted first, so the write replaces it. The existence
                    // check after the write turns a write that left no file into an error message
                    // naming the path.
                    if (!File.Exists(sSavePath))
                    {
                        sError = "Could not save the file at this location:\r\n\r\n" +
                                    sSavePath + "\r\n\r\n" +
                                    "File does not exist!";
                        return false;    // EXIT POINT
                    }
                }
            }

			// See if there is an FTP connection configured to send the script results
            string sFtpStatus = "";
            if (HasFtpConnection())
            {
                FtpConnectionsSet oFtp = LoadFtpConnection();
                if (oFtp != null)
                {
                    // The upload sends the UTF-8 bytes of the results even when they are empty; a
                    // null result becomes an empty string.
                    byte[] contentBytes = System.Text.Encoding.UTF8.GetBytes(sResults ?? "");
                    string sFtpError = "";

                    // The remote name falls back in steps: FtpRemotePath when set, else the save
                    // file's name, else the record name plus ".txt". Example: a record named
                    // "Daily" with neither a remote path nor a save path uploads as "Daily.txt".
                    // The rename name uses the same last two steps.
                    string sRemotePath = !String.IsNullOrEmpty(GetFtpRemotePath()) ? GetFtpRemotePath() :
                                          ((!String.IsNullOrEmpty(sSavePath)) ? Path.GetFileName(sSavePath) : (GetName() + ".txt"));
                    string sFileNameForRename = !String.IsNullOrEmpty(sSavePath) ? Path.GetFileName(sSavePath) : (GetName() + ".txt");

                    // An upload failure stops the run, possibly after the file was already saved,
                    // and before any email or LastRun update.
                    if (!oFtp.UploadFile(contentBytes, sRemotePath, sFileNameForRename, out sFtpError))
                    {
                        sError = sFtpError;
                        return false;
                    }

                    sFtpStatus = "FTP uploaded to: '" + sRemotePath + "'";
                }
            }

            // See if there is an email to send the script results to
            if (!String.IsNullOrEmpty(GetEmail()))
            {
                // With "Email only if results" set and no results, the run stops here. A file
                // saved and an upload made above stay in place.
                if (!bGotScriptResults && bEmailResultsRequired)
                {
                    sError = "Script had no results, so no email took place";
                    return false;    // EXIT POINT
                }

                // Any send error is left in sError, but the method goes on, records the run and
                // returns true. A caller can therefore get true together with error text.
                CheckSendScriptResultAsEmail(sName, sResults, out sEmailStatus, out sError);
            }

            // update last run date and results
            DateTime RunTime = new BaseDataSet(GlobalVars).ConvertDateWithUserTimeZone(DateTime.Now);
            // LastRun uses the user-time-zone clock, as ShouldRunScript does. Update writes the
            // changed row back through the adapter's update command.
            SetValue("LastRun", RunTime.ToShortDateString() + " " + RunTime.ToShortTimeString());
            SetValue("LastResults", sResults);
            Update();

            // Return script results
            sStatus = "Script: " + GetScriptName();
            // Each part is added only when present, one per line, after the script name line.
            if (!String.IsNullOrEmpty(sResults))
                sStatus += "\r\nScript results: " + sResults;
            if (!String.IsNullOrEmpty(sSavePath))
                sStatus += "\r\nPath: " + sSavePath;
            if (!string.IsNullOrEmpty(sFtpStatus))
                sStatus += "\r\n" + sFtpStatus;
            if (!String.IsNullOrEmpty(sEmailStatus))
                sStatus += "\r\nEmail: " + sEmailStatus;

            return true;
        }

        /// <summary>
        /// Checks a record before it runs, without running anything. A SequenceNames list whose
        /// names all exist passes at once; a partly matching list fails with its error. Otherwise
        /// the record needs a ScriptID that loads and at least one output: email, save path or FTP
        /// connection. Unless FTP is set, the save directory must also exist. The first failing
        /// check sets sError and returns false.
        /// </summary>
        public bool CanRunScript(out string sError)
        {
            sError = "";

            // Verify that everything has been set (script, where to send, where to save)
            // return false of there's a problem (otherwise why would we run the script    

            // verify where to save or send script
            string sSavePath = GetSavePathnameWithOptions();
            // The dated save path is used, so the directory tested is the one RunScript will write
            // to.
            string sEmail = GetEmail();
            string sScriptId = GetScriptId();
            ScriptSet oScript = GetScriptSet();

            string sScriptStatus = "";
            string sRunSequenceError = "";
            // Passing false only resolves the sequence names; nothing runs here.
            if (CheckRunSequence(false, out sScriptStatus, out sRunSequenceError))
                return true;  // EXIT POINT - sequence executed correctly

            if (!String.IsNullOrEmpty(sRunSequenceError))
            {
                sError = sRunSequenceError;
                return false; // EXIT POINT
            }

            if (String.IsNullOrEmpty(sScriptId))
            {
                sError = "This schedule has no script.\r\n\r\nSet the \"Script\" property before using this schedule.";
                return false;   // EXIT POINT
            }

            if (oScript == null)
            {
                sError = "The script for this schedule cannot be loaded.\r\n\r\nSet the \"Script\" property before using this schedule.";
                return false;   // EXIT POINT
            }

            if (String.IsNullOrEmpty(sEmail) && String.IsNullOrEmpty(sSavePath) && !HasFtpConnection())
            {
                sError = "This schedule has no email, save path, or FTP connection.\r\n\r\nSet the \"Email\", \"Save path\", or \"FTP connection\" properties before using this schedule.";
                return false;   // EXIT POINT
            }

            // Validate save directory exists (skip if FTP connection is set)
            if (!String.IsNullOrEmpty(sSavePath))
            {
                string sDirName = Path.GetDirectoryName(sSavePath);
                // A missing directory is accepted when FTP is configured, because RunScript then
                // skips the file and still uploads.
                if (!Directory.Exists(sDirName) && !HasFtpConnection())
                {
                    sError = "The \"Save path\" directory does not exist. Therefore, the results cannot be saved in this folder." +
                             "\r\n\r\n" +
                             sDirName;
                    return false;   // EXIT POINT
                }
            }

            return true;
        }

        /// <summary>
        /// Treats SequenceNames as a comma-separated list of schedule names, each trimmed and
        /// looked up by name. It returns false when no name matches, or when only some match, with
        /// sError listing the missing names. When all match it returns true and, only if bRunNames
        /// is true, runs each record's RunScript in list order. Example: "Daily A, Daily B" with
        /// both present runs Daily A, then Daily B.
        /// </summary>
        public bool CheckRunSequence(bool bRunNames, out string sScriptStatus, out string sError)
        {
            sError = "";
            sScriptStatus = "";

            // An empty SequenceNames still splits into one empty name, which is looked up like any
            // other.
            string[] oNames = GetValue("SequenceNames").Split(',');
            if (oNames == null || oNames.Length == 0)
                return false;    // EXIT POINT

            // Find which records exist
            int iHasCount = 0;
            List<string> oHasRecords = new List<string>();
            List<string> oHasNoRecords = new List<string>();
            // Every name is queried here and again in the run loop below. A name that no longer
            // resolves in the second pass is skipped there without an error.
            foreach (string sName in oNames)
            {
                // schedule records or scripts
                ScheduledScriptSet ScheduleRecord = new ScheduledScriptSet(GlobalVars);
                ScheduleRecord.QueryByName(sName.Trim());

                // Only names for which HasOneRecord is true count as present.
                if (ScheduleRecord.HasOneRecord())
                {
                    iHasCount++;
                    oHasRecords.Add(sName.Trim());
                }
                else
                {
                    oHasNoRecords.Add(sName.Trim());
                }
            }

            // Mixed results are an error rather than a partial run, so a sequence runs either all
            // its members or none.
            if (iHasCount > 0 && iHasCount != oNames.Length && oHasNoRecords.Count > 0)
            {
                sError = "Some of the names in the sequence do not match Scheduled Scripts." +
                    "\r\n\r\nCheck these names:\r\n\r\n" +
                    String.Join("\r\n", oHasNoRecords);

                return false;    // EXIT POINT
            }

            if (iHasCount > 0 && iHasCount == oNames.Length)
            {
                // Running a sequence
				if (bRunNames)
                {
                    bool bRunError = false;
                    string sRunGUID = GetGUID();
                    // oRunningSequences is per thread, so this check sees only sequences started
                    // on the current thread. The list is created lazily because a thread-static
                    // field initializer would run on only one thread.
                    if (oRunningSequences == null)
                        oRunningSequences = new List<string>();
                    // A sequence that names itself, directly or through another sequence, finds
                    // its GUID already in the list. It returns true with sError set, so the
                    // member's RunScript reports failure and the outer loop records it, instead of
                    // recursing without end.
                    if (oRunningSequences.Contains(sRunGUID))
                    {
                        sError = "The sequence " + GetName() + " is already running and cannot run itself again.";
                        return true;    // EXIT POINT
                    }
                    oRunningSequences.Add(sRunGUID);
                    // The finally removes the GUID even if a member throws, so a later run on the
                    // same thread is not refused.
                    try
                    {
                    foreach (string sName in oNames)
                    {
                        // Run this name record
                        // schedule records or scripts
                        ScheduledScriptSet ScheduleRecord = new ScheduledScriptSet(GlobalVars);
                        ScheduleRecord.QueryByName(sName.Trim());
                        if (ScheduleRecord.HasOneRecord())
                        {
                            string sScriptStatus1 = "";
                            string sScriptError1 = "";
                            // A failing member does not stop the loop; later members still run.
                            // sError and sScriptStatus keep only the last failure.
                            if (!ScheduleRecord.RunScript(out sScriptStatus1, out sScriptError1))
                            {
                                bRunError = true;
                                sError = "Error running: " + sName.Trim() +
                                         "\r\n\r\n" + sScriptError1;
                                sScriptStatus = "Script failed: " + sName.Trim();
                            }
                        }
                    }

                    }
                    finally
                    {
                        oRunningSequences.Remove(sRunGUID);
                    }

                    // The success text is set only when every member succeeded. It lists all
                    // member names, one per line.
                    if (!bRunError)
                    {
                        sScriptStatus = "Success!\r\n\r\n" + string.Join("\r\n", oHasRecords);
                        sError = "";
                    }
                }

                // True here means this record is a sequence. With bRunNames false nothing ran;
                // with it true, sError tells the caller whether the run worked.
                return true;    // EXIT POINT
            }

            return false;
        }

        /// <summary>
        /// Emails the results to the record's Email address and fills sSendSaveStatus. The body
        /// holds the results, then the script name, the description and the current user-time-zone
        /// date and time. When the dated save file exists, its path is added to the body. sSavePath
        /// is passed to the send helper in either case. A blank Email returns with both outputs
        /// empty.
        /// </summary>
        public void CheckSendScriptResultAsEmail(string sSubject, string sScriptResult, 
                                                out string sSendSaveStatus, out string sError)
        {
            sSendSaveStatus = "";
            sError = "";

            string sSendTo = GetValue("Email");
            if (String.IsNullOrEmpty(sSendTo))
                return;  // EXIT POINT

            // A blank subject gets a fixed default; RunScript passes the record name as the
            // subject.
            if (String.IsNullOrEmpty(sSubject))
                sSubject = "FenmeNex Scheduled Script";

            // See if there is a file to save the script results to
            string sSavePath = GetSavePathnameWithOptions();

            string sCurrentData = "";

            sCurrentData += GetScriptName();
            string sDesc = GetDescription();
            if (!String.IsNullOrEmpty(sDesc))
                sCurrentData += "\n" + sDesc;

            DateTime oEmailTime = new BaseDataSet(GlobalVars).ConvertDateWithUserTimeZone(DateTime.Now);
            string sDate = oEmailTime.ToLongDateString() + " " +
                            oEmailTime.ToLongTimeString();

            sCurrentData += "\n" + sDate;

            // The sender is the logged-in user's address, or the recipient's own address when no
            // user is logged in.
            string sFrom = sSendTo;

            if (GlobalVars.UserLogin != null)
            {
                sFrom = GlobalVars.UserLogin.sEmail;
            }

            string sBody = String.Format("Script results:\n{0}\n\nScript:\n{1}\n\nDo not reply to this email.  It was sent automatically by the FenmeNex scheduler.", sScriptResult, sCurrentData);
            if (!String.IsNullOrEmpty(sSavePath) && File.Exists(sSavePath))
                sBody = String.Format("Script results:\n{0}\n\nScript:\n{1}\n\nSave path:\n\"{2}\"\n\nDo not reply to this email.  It was sent automatically by the FenmeNex scheduler.", sScriptResult, sCurrentData, sSavePath);

            EmailAccountsSet oAccounts = new EmailAccountsSet(GlobalVars);
            oAccounts.CheckSetupAndSendEmail(sFrom, sSendTo, sSubject, sBody, sSavePath, null, out sError);
            // Every "Success" is removed from the helper's message, so a message holding only that
            // word becomes empty. Callers that test IsNullOrEmpty then read it as no error.
            sError = sError.Replace("Success", "");

            // The status reflects whether the file existed, not whether sending worked; errors are
            // reported only through sError.
            if (!String.IsNullOrEmpty(sSavePath) && File.Exists(sSavePath))
                sSendSaveStatus = "Saved file sent to: " + sSendTo;
            else
                sSendSaveStatus = "Sent to: " + sSendTo;

            System.Threading.Thread.Sleep(0);
        }

        ///////////////////////////////
        // RECURRENCE
        #region recurrence methods
        public void SetRecurrence(object obj)
        {
            // A null argument keeps Frequency. A TreeListItem from the dropdown supplies its
            // Value, the code from GetRecurrenceDbValueTranslation. A string is stored as given,
            // so it must already be a code such as "2", not a label. Any other type writes the
            // current value back unchanged.
            if (obj == null)
                return;

            string sVal = GetValue("Frequency");
            if (obj is TreeListItem)
            {
                sVal = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sVal = (string)obj;
            }

            SetValue("Frequency", sVal);
        }

        public void SetRecurrenceUpdate(object obj)
        {
            int oldval = GetRecurrence();
            SetRecurrence(obj);
            int newval = GetRecurrence();
        }

        /// <summary>
        /// Maps labels to Frequency codes. These are the codes RunScriptOnThisDay and
        /// GetPropertyDescriptors switch on. RunScriptOnThisDay handles code 0 the same way as code
        /// 1.
        /// </summary>
        public static Dictionary<string, string> GetRecurrenceDbValueTranslation()
        {
            Dictionary<string, string> oTrans = new Dictionary<string, string>() { 
                {"None", "0"},
                {"Weekly", "1"},
                {"Monthly", "2"},
                {"Yearly", "3"},  
                {"Start of pay period", "4"} 
            };

            return oTrans;
        }

        /// <summary>
        /// Wraps each label and code pair as a TreeListItem, so the dropdown shows the label while
        /// SetRecurrence receives the code through Value.
        /// </summary>
        public static TypeConverter.StandardValuesCollection GetRecurrenceChoices()
        {
            Dictionary<string, string> oTrans = GetRecurrenceDbValueTranslation();

            ArrayList arrayList = new ArrayList();

            foreach (string sKey in oTrans.Keys)
            {
                string sVal = oTrans[sKey];
                TreeListItem oDisplayItem = new TreeListItem(sKey, sVal);
                arrayList.Add(oDisplayItem);
            }

            return new TypeConverter.StandardValuesCollection(arrayList);
        }

        public int GetRecurrence()
        {
            return GetValueAsInt("Frequency");
        }

        public string GetRecurrenceAsString()
        {
            // Converts the stored code back to its label through the choice list, with "Weekly" as
            // the fallback text passed to the helper.
            return GetItemChoiceAsText(GetRecurrenceChoices(), "Frequency", "Weekly");
        }

        #endregion

        ///////////////////////////////
        // Days of Week
        public bool GetDayOfWeek(int iDayOfWeek)
        {
            // DaysMap is a bit mask in which bit n stands for a weekday, Monday as 1 through
            // Sunday as 7, matching the Mon_Property to Sun_Property cases. Example: Monday and
            // Friday ticked give 2 + 32 = 34. For Friday, (34 >> 5) & 1 is 1, so true; for
            // Tuesday, (34 >> 2) & 1 is 0, so false.
            int iMap = GetValueAsInt("DaysMap");

            if (((iMap >> iDayOfWeek) & 1 & 1) == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sets or clears bit nBit of DaysMap. A bool argument gives the new state; any other type
        /// counts as checked. Clearing ANDs with the inverted bit, so the other days keep their
        /// bits. Example: map 34 with Friday (bit 5) cleared gives 34 &amp; ~32 = 2, leaving only
        /// Monday.
        /// </summary>
        public void SetDayOfWeek(object obj, int nBit)
        {
            bool bChecked = true;

            if (obj is bool)
                bChecked = (bool)obj;

            int iBit = (1 << nBit);

            if (!bChecked)
                iBit = ~iBit;

            int iMap = GetValueAsInt("DaysMap");

            if (bChecked)
                iMap |= (iBit);
            else
                iMap &= (iBit);

            SetValue("DaysMap", iMap);
        }

        ///////////////////////////////
        // MONTHS (1=jan..12=dec or 0=every month)

        public int GetMonth()
        {
            // OnMonth holds 1 for January through 12 for December. RunScriptOnThisDay compares it
            // with CheckTime.Month for yearly schedules.
            return GetValueAsInt("OnMonth");
        }

        public string GetMonthAsString()
        {
            // Looks up the label in the shared month choices, returning "Unknown" when the code
            // matches none.
            return GetItemChoiceAsText(Globals.GetMonthChoices(), "OnMonth", "Unknown");
        }

        /// <summary>
        /// Follows the SetRecurrence pattern: a TreeListItem supplies its Value, a string is stored
        /// as given, and null changes nothing.
        /// </summary>
        public void SetMonth(object obj)
        {
            if (obj == null)
                return;

            string sVal = GetValue("OnMonth");
            if (obj is TreeListItem)
            {
                sVal = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sVal = (string)obj;
            }

            SetValue("OnMonth", sVal);
        }

        public void SetMonthUpdate(object obj)
        {
            int oldval = GetMonth();
            SetMonth(obj);
            int newval = GetMonth();
        }



        /// <summary>
        /// Sets the default sort to name, ascending. It also sets sDbNameColumn to the unbracketed
        /// "Name", replacing the constructor's "[Name]" on this instance from then on.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Cols = base.InitializeGridColumns(Options);
            Cols.sSortDbColumn = "ScheduledScripts.[Name]";
            Cols.bSortAscending = true;
            sDbNameColumn = "Name";

            return Cols;
        }

        //////////////////////////////////////////////////////////////////
        //
        // grid display code
        //
        ///////////////////////////////////////////////////////////////////
        #region grid display code

        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            // Builds one column per property descriptor. Sorting is then turned off for the script
            // name, save path and save directory columns, whose values GetPropertyObjectValue
            // computes.
            List<GridColumn> oDbGridColumns = CreateGridColumnsFromPropertyDescriptors();

            // not sortable
            GridColumn Script = FindGridColumnByDbName(oDbGridColumns, "Script_Property");
            if (Script != null)
                Script.bCanSortBy = false;

            // not sortable
            GridColumn SavePath = FindGridColumnByDbName(oDbGridColumns, "SavePath_Property");
            if (SavePath != null)
                SavePath.bCanSortBy = false;

            // not sortable
            GridColumn SaveDir = FindGridColumnByDbName(oDbGridColumns, "SaveDir_Property");
            if (SaveDir != null)
                SaveDir.bCanSortBy = false;

            return oDbGridColumns;
        }

        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            // Adds the name, script, recurrence and active columns, in that order, to the base
            // defaults.
            List<GridColumn> oDefaultCols = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, oDefaultCols, "ScheduledScripts.[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, oDefaultCols, "Script_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, oDefaultCols, "Recurrence_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, oDefaultCols, "ScheduledScripts.[Active]");

            return oDefaultCols;
        }

        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions,
                           GridColumns Columns, ref string sSelect)
        {
            // Frequency is selected alongside the grid's columns, so the raw code is present for
            // grouping. GetHiddenGroupColumns and GetDataGridViewAttributes then hide it from
            // view.
            sSelect += ",\r\n    Frequency";
        }

        // Group Totals
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            // Frequency is always hidden. Name is hidden only when records are neither grouped nor
            // totalled at the top.
            HiddenColumns = new ArrayList();

            // In group mode, remove frequency column and let name be visible...
            HiddenColumns.Add("Frequency");

            // No need for name column because it's only there to connect frequency to name
            if (!bGroupRecords && !bTotalsAtTop)
                HiddenColumns.Add("Name");
        }

        // DataGridview version of grid formatting
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            // Adds Folder and Frequency to the hidden columns the base class already lists.
            DataGridViewAttributes DbGridAttributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);

            // remove folder from the primary grid
            // Only one folder is available for scripts
            DbGridAttributes.HiddenColumns.Add("Folder");

            // Only visible for grouping information...
            DbGridAttributes.HiddenColumns.Add("Frequency");

            return DbGridAttributes;
        }
        #endregion

        //////////////////////////////////////////////////////////////////
        //
        // duplicate/rename records
        //
        ///////////////////////////////////////////////////////////////////
        #region duplicate/rename functions
        public void RenameAndUpdate(string sNewName)
        {
            // A name that equals the current one apart from case changes nothing. An empty name
            // becomes the current name plus " - copy". The result goes through QueryUniqueName on
            // a fresh set before it is stored and the row is saved with Update.
            string sOldName = GetName();

            // see if it's the same - no need to do anything
            if (string.Compare(sOldName, sNewName, true /*ignore case*/) == 0)
                return;		// EXIT POINT

            // see if there was a name provided
            if (string.IsNullOrEmpty(sNewName))
                sNewName = sOldName + " - copy";

            // make sure the name is unique (don't match with itself)
            ScheduledScriptSet oSet = new ScheduledScriptSet(GlobalVars);
            sNewName = oSet.QueryUniqueName(sNewName);

            // set the new name and update the record
            SetValue("Name", sNewName);
            Update();
        }

        /// <summary>
        /// Copies record sRecordId into a new row and returns the new GUID, or "" when the source
        /// or the new record cannot be loaded. The new name defaults to the source name plus " -
        /// copy". It is made unique twice: first through QueryUniqueName(sNewName), then again with
        /// the new record's ID passed. The whole ItemArray is copied, and only GUID, Name, Created
        /// and Modified are overwritten, so LastRun, LastResults and every other field carry over.
        /// </summary>
        public string Duplicate(string sRecordId, string sNewName)
        {
            // query to load the record we will be duplicating
            ScheduledScriptSet oDupSet = new ScheduledScriptSet(GlobalVars);
            oDupSet.QueryById(sRecordId);
            DataTable oDupTable = oDupSet.Tables[oDupSet.sDbTable];
            if (oDupTable == null || oDupTable.Rows.Count == 0)
                return "";   // EXIT POINT

            // see if we were provided a new name (and it's different from the old name)
            string sOldName = oDupSet.GetName();
            if (string.IsNullOrEmpty(sNewName))
                sNewName = sOldName + " - copy";

            // make sure the name is unique (don't match with itself)
            ScheduledScriptSet oSet = new ScheduledScriptSet(GlobalVars);
            sNewName = oSet.QueryUniqueName(sNewName);

            // create a new record to duplicate data into
            ScheduledScriptSet oNewSet = new ScheduledScriptSet(GlobalVars);
            // CreateRecord returns the new record's ID, which is kept here because the ItemArray
            // copy below replaces the row's GUID with the source's.
            string sNewRecordId = oNewSet.CreateRecord();

            // make sure we have everything set before continuing
            DataTable oNewTable = oNewSet.Tables[oDupSet.sDbTable];
            if (oNewTable == null || oNewTable.Rows.Count == 0)
                return "";   // EXIT POINT

            // create a unique name for this new record
            DateTime oNewDate = new DateTime();
            oNewDate = System.DateTime.Now;
            // Created and Modified are assigned as text in short-date plus long-time form, leaving
            // the conversion to the DataRow column type.
            string sDate = oNewDate.ToShortDateString() + " " + oNewDate.ToLongTimeString();

            BaseDataSet oBase = new BaseDataSet(GlobalVars);
            sNewName = oBase.QueryUniqueName(sNewName, sNewRecordId, sDbTable);

            // duplicate the record (all values including the ID)
            oNewTable.Rows[0].ItemArray = oDupTable.Rows[0].ItemArray;

            // update the ID, name and created/modify dates to match the new record
            oNewTable.Rows[0]["GUID"] = sNewRecordId;
            oNewTable.Rows[0]["Name"] = sNewName;
            oNewTable.Rows[0]["Created"] = sDate;
            oNewTable.Rows[0]["Modified"] = sDate;

            // write the new record
            oNewSet.Update();

            return sNewRecordId;
        }
        #endregion

        //////////////////////////////////////////////////////////////////
        //
        // create a right-click menu
        //
        //////////////////////////////////////////////////////////////////
        #region menus
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset,
                                                                        AppContext AppContext)
        {
            // Builds the context menu for one record. It holds a root entry with the record
            // commands, an "Admin" entry when the selected set is this table, and the base class's
            // items after a separator. With no current record the list is empty.
            List<MenuCmdItem> menu = new List<MenuCmdItem>();

            // Exit if there's no record chosen
            if (!HasRecord())
                return menu;    // EXIT POINT

            // The table name is compared in lower case, so any casing of sDbTable matches.
            bool bIsSet = SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "scheduledscripts";

            MenuCmdItem root = new MenuCmdItem("Scheduled script: " + GetName(),
                Images.RECORD_SCRIPT_ENABLED, SelectedRecordset, this, null /*Prompt*/, null /*AppContext*/);

            // Primary
            root.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED,
                                        SelectedRecordset, this, null /*Prompt*/,
                                        null /*AppContext*/));

            root.Items.Add(new MenuCmdItem("New scheduled script", Images.ADD,
                                        this, typeof(ScheduledScriptSet), null /*AppContext*/));

            // The rename and duplicate prompts are prefilled with the current name, with " - Copy"
            // added for duplicates. PerformMenuItem reads the entered value back from the prompt.
            root.Items.Add(new MenuCmdItem("Rename", null, 
                                        SelectedRecordset, this, Prompt.PromptForValue("Rename scheduled script",
                                        "Enter a new name to proceed.", GetName(), false),
                                        null /*AppContext*/));

            // Delete uses the double-verification prompt with Prompt.sDoubleVerifyYES. This class
            // has no "Delete" case, so PerformMenuItem passes it to the base class.
            root.Items.Add(new MenuCmdItem("Delete", Images.DELETE, 
                                        SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete scheduled script", string.Format(
                                        "Are you sure you want to delete the scheduled script?\r\n    {0}\r\n\r\n" +
                                        "This cannot be undone.\r\n\r\nDo you wish to proceed?",
                                        GetName()), Prompt.sDoubleVerifyYES),
                                        null /*AppContext*/));

            root.Items.Add(new MenuCmdItem("Duplicate", null,
                                        SelectedRecordset, this, Prompt.PromptForValue("Duplicate scheduled script", "Are you sure you want to duplicate this scheduled script?\r\nEnter a new name to proceed.",
                                        GetName() + " - Copy", false),
                                        null /*AppContext*/));

            // A "-" caption is used as a separator entry.
            root.Items.Add(new MenuCmdItem("-", "", null, null, null /*Prompt*/, null /*AppContext*/));

            // Actions          
            root.Items.Add(new MenuCmdItem("Run script now", null, 
                                        SelectedRecordset, this, null /*Prompt*/,
                                        null /*AppContext*/));

            menu.Add(root);

            // Special items for just scripts datasets
            if (bIsSet)
            {
                // The Admin entries pass a name string in place of a prompt, one per related
                // scheduled-job or connection view.
                MenuCmdItem admin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this, null /*Prompt*/, null /*AppContext*/);

                // link to all other scheduled jobsets
                admin.Items.Add(new MenuCmdItem("Scripts", Images.RECORD_SCRIPT_ENABLED, this, "ShowScriptGridView", null /*AppContext*/));	// executable scripts
                admin.Items.Add(new MenuCmdItem("Scheduled Imports", Images.IMPORT, this, "ShowScheduledImports", null /*AppContext*/));	// scheduled imports
                admin.Items.Add(new MenuCmdItem("Scheduled Exports", Images.EXPORT, this, "ShowScheduledExports", null /*AppContext*/));	// scheduled exports
                admin.Items.Add(new MenuCmdItem("Scheduled Reports", Images.REPORT, this, "ShowScheduledReports", null /*AppContext*/));	// scheduled reports
                
                // add connections
                admin.Items.Add(new MenuCmdItem("-", "", null, null, null /*Prompt*/, null /*AppContext*/));
                admin.Items.Add(new MenuCmdItem("Ftp Connections", Images.EXPORT, this, "ShowFtpConnections", null /*AppContext*/));	// ftp connections
                admin.Items.Add(new MenuCmdItem("Api Connections", Images.EXPORT, this, "ShowApiConnections", null /*AppContext*/));	// api connections
                
                menu.Add(admin);
            }

            // rename, duplicate, delete
            List<MenuCmdItem> coremenu = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // Base items are added only when there are any, behind a separator.
            if (coremenu != null && coremenu.Count > 0)
            {
                menu.Add(new MenuCmdItem("-", "", null, null, null /*Prompt*/, null /*AppContext*/));
                menu.AddRange(coremenu);
            }

            return menu;
        }

        /// <summary>
        /// Without a selected record, the menu offers only creating a new scheduled script.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem>() {
		        new MenuCmdItem( "New scheduled script", Images.ADD, this, typeof( ScheduledScriptSet), null /*AppContext*/ )
            };
        }

        /// <summary>
        /// Handles this class's menu actions and passes any other caption, such as Delete, to the
        /// base class. sNewRecordId starts as this record's GUID, so actions that create nothing
        /// still report the current record. Duplicate and Rename use the prompt's value only when
        /// one was entered and is non-empty. Otherwise the current name is used: Rename then does
        /// nothing, and Duplicate makes that name unique.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem,
                                    AppContext AppContext,
                                    out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

            string sDupId = GetGUID();
            string sNewName = GetName();

            string sUserId = (GlobalVars.UserLogin != null) ? GlobalVars.UserLogin.sUserId : "";

            switch (sMenuText)
            {
                case "Duplicate":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null &&
                        MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sNewName = MenuCmdItem.Prompt.sValue;

                    sNewRecordId = Duplicate(sDupId, sNewName);
                    break;
                case "Rename":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null &&
                        MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sNewName = MenuCmdItem.Prompt.sValue;

                    RenameAndUpdate(sNewName);
                    break;
                // Runs the record at once, skipping ShouldRunScript and HasRunScript. The item's
                // prompt is replaced by an OK box showing either the status text or the error.
                case "Run script now":
                    string sStatus = "";
                    string sScriptError = "";
                    if (RunScript(out sStatus, out sScriptError))
                    {
                        MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Script",
                                sStatus);
                    }
                    else
                    {
                        MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Run Script",
                                "Script results:" + "\r\n\r\n" + sScriptError);
                    }
                    break;
                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }
        #endregion

        //////////////////////////////////////////////////////////////////
        //
        // property table code
        //
        ///////////////////////////////////////////////////////////////////												  
        #region property table code
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Maps property-grid keys to values. The "_Property" keys are computed or wrapped here
            // as looked-up names, picker objects or day bits, and SequenceNames is wrapped for
            // multiline editing. Unmatched keys fall through to the base class.
            switch (sDbColumn)
            {
                case "Description_Property": return new MultilineRecordsetTextProperty(this, "Description", 0, 0);

                // The TreeListItem shows the script name but carries the ScriptID, which
                // SetScriptId reads back from Value.
                case "Script_Property":
                    return new TreeListItem(GetScriptName(), GetValue("ScriptID"));

                case "SavePath_Property":
                    return new FileSavePathProperty(GetValue("SavePath"), GetSavePathFileNameOnly("  "));

                case "SaveDir_Property":
                    return GetSaveDirectory();

                case "RunTime_Property":
                    return GetRunTimeAsText();

                case "Recurrence_Property":
                    return new TreeListItem(GetRecurrenceAsString(), GetValue("Frequency"));

                // Day keys read bits 1 (Monday) to 7 (Sunday) of DaysMap; SetPropertyObjectValue
                // writes the same bit numbers.
                case "Mon_Property": return GetDayOfWeek(1);
                case "Tue_Property": return GetDayOfWeek(2);
                case "Wed_Property": return GetDayOfWeek(3);
                case "Thu_Property": return GetDayOfWeek(4);
                case "Fri_Property": return GetDayOfWeek(5);
                case "Sat_Property": return GetDayOfWeek(6);
                case "Sun_Property": return GetDayOfWeek(7);

                case "Month_Property":
                    return new TreeListItem(GetMonthAsString(), GetValue("OnMonth"));

                case "SequenceNames": return new MultilineRecordsetTextProperty(this, "SequenceNames", 0, 0);
                case "FtpConnection_Property":
                    return new TreeListItem(GetFtpConnectionName(), GetFtpConnectionId());

                // The test fields are returned from memory; they are never stored in the table.
                case "TestDate_Property": return LastTestDate;
                case "TestResults_Property": return LastTestResults;

                default:
                    return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }

        /// <summary>
        /// Routes grid edits to the setters. Keys not listed here, such as Name, Email or
        /// SequenceNames, go to the base class.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Description_Property": SetDescription(obj); break;
                case "Script_Property":
                    SetScriptIdUpdate(obj);
                    break;
                case "FtpConnection_Property":
                    SetFtpConnectionId(obj);
                    break;
                case "SavePath_Property":
                    SetSavePath(obj);
                    break;
                // Save directory is derived from SavePath and shown read-only, so edits to it are
                // dropped.
                case "SaveDir_Property":
                    break;	// do nothing
                case "RunTime_Property":
                    SetRunTime(obj);
                    break;

                case "Recurrence_Property":
                    SetRecurrenceUpdate(obj);
                    break;

                case "Mon_Property": SetDayOfWeek(obj, 1); break;
                case "Tue_Property": SetDayOfWeek(obj, 2); break;
                case "Wed_Property": SetDayOfWeek(obj, 3); break;
                case "Thu_Property": SetDayOfWeek(obj, 4); break;
                case "Fri_Property": SetDayOfWeek(obj, 5); break;
                case "Sat_Property": SetDayOfWeek(obj, 6); break;
                case "Sun_Property": SetDayOfWeek(obj, 7); break;

                case "Month_Property":
                    SetMonth(obj);
                    break;
                case "TestDate_Property":
                    TestDate(obj);
                    break;
                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        /// <summary>
        /// Supplies dropdown lists. Recurrence and month use fixed lists; script and FTP connection
        /// use queried records with bAddNoneOption true. SetScriptId and SetFtpConnectionId clear
        /// the ID when handed their set's sNoItems placeholder.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "Recurrence_Property":
                    {
                        return GetRecurrenceChoices();
                    }

                case "Month_Property":
                    {
                        return Globals.GetMonthChoices();
                    }

                case "Script_Property":
                    {
                        // The script set loaded here is stored in GlobalVars.GlobalScriptSet,
                        // replacing the shared instance each time the list is built.
                        GlobalVars.GlobalScriptSet = GetGlobalScriptSet(true);
                        return GlobalVars.GlobalScriptSet.GetPropertyComboBoxListChoices("", false, true);
                    }

                case "FtpConnection_Property":
                    {
                        FtpConnectionsSet oConn = new FtpConnectionsSet(GlobalVars);
                        oConn.QueryAll();
                        return oConn.GetPropertyComboBoxListChoices("", false, true);
                    }

                default:
                    {
                        return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
                    }
            }
        }

        /// <summary>
        /// Adds this table's descriptors after the base ones. The schedule rows shown depend on the
        /// Frequency stored when the descriptors are built. Weekday toggles appear only for code 1,
        /// the month only for 3, and the day of month for 2 or 3. After Recurrence changes, the
        /// rows follow only when descriptors are requested again.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            // override inherited and call it's function first to get them all...
            List<RecordsetPropertyDescriptor> descriptors = base.GetPropertyDescriptors();

            int iRecur = GetRecurrence();
            bool bWeekly = (iRecur == 1);
            bool bMonthly = (iRecur == 2);
            bool bYearly = (iRecur == 3);

            // Name and description category
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Name and Description", 1, 8 ),
						new DescriptionAttribute("Scheduled script name"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 1 ) }));

            // Multiline keys use TextValueStringConverter together with the
            // MultilineRecordsetTextProperty objects returned from GetPropertyObjectValue.
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description_Property",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Name and Description", 1, 8 ),
						new DescriptionAttribute("Details about the script"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 2 ),
						new TypeConverterAttribute( typeof( TextValueStringConverter ) )
                    }));
            // Active, EmailIfResults, SaveIfResults and SavePathAdd are integer columns shown as
            // yes/no through ColumnValueTypeAttribute(bool) and YesNoConverter.
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Active", "Active",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Name and Description", 1, 8 ),
						new DescriptionAttribute("Should the script be run periodically"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 3 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) )
                    }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Script", "Script_Property",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Name and Description", 1, 8 ),
						new DescriptionAttribute("Script to run on a schedule"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 4 ) }));


            descriptors.Add(new RecordsetPropertyDescriptor(this, "Value 1", "Value1",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Script values", 2, 8 ),
						new DescriptionAttribute("Details about the script"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 1 ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Value 2", "Value2",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Script values", 2, 8 ),
						new DescriptionAttribute("Details about the script"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 2 ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Value 3", "Value3",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Script values", 2, 8 ),
						new DescriptionAttribute("Details about the script"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 3 ) }));

            //Emails
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Email", "Email",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Email information", 3, 8 ),
						new DescriptionAttribute("Send the saved file to this address"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 1 ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Email only if results", "EmailIfResults",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Email information", 3, 8 ),
						new DescriptionAttribute("Should the script results be emailed"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 2 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));

            //Save
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Save path", "SavePath_Property",
                                       new System.Attribute[] {	
						new CategorySorterAttribute( "Save Information", 4, 8 ),
						new DescriptionAttribute("Where to put the results when running the script"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 1 ),
						new TypeConverterAttribute( typeof( TextValueStringConverter ) ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Save directory", "SaveDir_Property",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Save Information", 4, 8 ),
						new DescriptionAttribute("Where to put the results when running the script"),
						new BrowsableAttribute( true ),
						new ReadOnlyAttribute( true ),
						new PropertyOrderAttribute( 2 ) }));

            // The dropdown converter pairs with the FtpConnection_Property case in
            // GetPropertyComboBoxListChoices, which supplies the connection list.
            descriptors.Add(new RecordsetPropertyDescriptor(this, "FTP connection", "FtpConnection_Property",
                       new System.Attribute[] {
                        new CategorySorterAttribute( "Save Information", 4, 8 ),
                        new DescriptionAttribute("FTP connection to use for file transfer"),
                        new BrowsableAttribute( true ),
                        new TypeConverterAttribute( typeof( DropdownTypeConverter ) ),
                        new PropertyOrderAttribute( 3 ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "FTP remote path", "FtpRemotePath",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Save Information", 4, 8 ),
						new DescriptionAttribute("Remote file path on the FTP server"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 4 ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Save only if results", "SaveIfResults",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Save Information", 4, 8 ),
						new DescriptionAttribute("Should the results be saved"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 5 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Add date to save name", "SavePathAdd",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Save Information", 4, 8 ),
						new DescriptionAttribute("Add the current date to the save filename so it will be unique"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 6 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));

            // Recurrence
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Recurrence", "Recurrence_Property",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Run this script periodically at this time"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 1 ) }));

            if (bWeekly)
            {
                // Property orders 10 to 16 list the days from Monday to Sunday after Recurrence
                // (1). The gaps leave room for the month (20), day of month (30) and run time (40)
                // rows.
                descriptors.Add(new RecordsetPropertyDescriptor(this, "Monday", "Mon_Property",
                                           new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Run this script on Mondays"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 10 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));

                descriptors.Add(new RecordsetPropertyDescriptor(this, "Tuesday", "Tue_Property",
                                           new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Run this script on Tuesdays"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 11 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));

                descriptors.Add(new RecordsetPropertyDescriptor(this, "Wednesday", "Wed_Property",
                                           new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Run this script on Wednesday"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 12 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));

                descriptors.Add(new RecordsetPropertyDescriptor(this, "Thursday", "Thu_Property",
                                           new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Run this script on Thursday"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 13 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));

                descriptors.Add(new RecordsetPropertyDescriptor(this, "Friday", "Fri_Property",
                                           new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Run this script on Friday"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 14 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));

                descriptors.Add(new RecordsetPropertyDescriptor(this, "Saturday", "Sat_Property",
                                           new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Run this script on Saturday"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 15 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));

                descriptors.Add(new RecordsetPropertyDescriptor(this, "Sunday", "Sun_Property",
                                           new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Run this script on Sunday"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 16 ),
						new ColumnValueTypeAttribute( typeof(bool) ),
						new TypeConverterAttribute( typeof( YesNoConverter ) ) }));
            }

            if (bYearly)
            {
                descriptors.Add(new RecordsetPropertyDescriptor(this, "Month of year", "Month_Property",
                                           new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Which month of each year should the script be run"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 20 ) }));
            }

            if (bMonthly | bYearly)
            {
                // OnDay is bound directly to the column with no range check here.
                // RunScriptOnThisDay matches it only when it equals the day of the month being
                // checked.
                descriptors.Add(new RecordsetPropertyDescriptor(this, "Day of month", "OnDay",
                                           new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("Which day of each month should the script be run"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 30 ) }));
            }

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Run time", "RunTime_Property",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Schedule", 5, 8 ),
						new DescriptionAttribute("What time of day should this be run"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 40 ) }));

            // Sequence
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Sequence names", "SequenceNames",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Sequence", 6, 8 ),
						new DescriptionAttribute("Run all named records in a sequence"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 1 ),
						new TypeConverterAttribute( typeof( TextValueStringConverter ) ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Last run", "LastRun",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Results", 7, 8 ),
						new DescriptionAttribute("When was the last script run"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 1 ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Run results", "LastResults",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Results", 7, 8 ),
						new DescriptionAttribute("Last results of the script"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 2 ) }));

            // Test date edits go to TestDate, which updates the read-only Test results row below;
            // neither value is saved to the table.
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Test date", "TestDate_Property",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Results", 7, 8 ),
						new DescriptionAttribute("Try this date"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 3 ),
						new PropertyTypeAttribute(typeof(DateTime)),
						new ColumnValueTypeAttribute( typeof( DateTime ) ) }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Test results", "TestResults_Property",
                                       new System.Attribute[] { 
						new CategorySorterAttribute( "Results", 7, 8 ),
						new DescriptionAttribute("Results of test"),
						new BrowsableAttribute( true ),
						new PropertyOrderAttribute( 4 ),
                        new ReadOnlyAttribute( true ) }));

            return descriptors;
        }
        #endregion

    }
}
