/*
 * Stores overtime rules in the Overtime table and turns a user's logged task time into regular,
 * overtime and double-time hours. Rules are read for one user and kept only if assigned to that
 * user. They become hour ranges on a cumulative axis for a day or a week. Timelogs are laid onto
 * that axis in start order and split by ClassifyOvertimeHours. GetOvertimeByUserAndDay and
 * GetOvertimeByProjectAndDay return daily totals with breakdown tables. GetTimelogOvertimeHours
 * reads per-timelog results from a week calculation kept in the shared
 * GlobalVars.OvertimeWeekCache. The remaining members supply property-grid editors, grid columns,
 * menu commands, rename and duplicate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO.Compression;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Renci.SshNet;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;


namespace cysafen
{
    /// <summary>
    /// Record set over the Overtime table, where each row is one rule. Besides the CRUD plumbing
    /// inherited from BaseDataSet, the class does the overtime arithmetic. Several methods create
    /// fresh OvertimeSet, TaskSet or ScheduleSet instances for their queries, so the row currently
    /// loaded in this instance is left untouched.
    /// </summary>
    public class OvertimeSet : BaseDataSet
    {
        /// <summary>
        /// Display text for the stored rule id "0". It is paired with "0" both in the combo list
        /// built by GetPropertyComboBoxListChoices and in QueryOvertimeName, so a reference holding
        /// "0" shows this text instead of a rule name.
        /// </summary>
        public const string NOOVERTIME                     = "[Do not calculate overtime]";

        /// <summary>
        /// Numeric values written to the ResultType column. GetResultTypeDbValueTranslation pairs
        /// them with their display names, and GetResultTypeAsTwoCharString and TwoCharCodeToType
        /// map them to and from "RT", "OT" and "DT".
        /// </summary>
        private const int   RESULT_RT                      = 0;
        private const int   RESULT_OT                      = 1;
        private const int   RESULT_DT                      = 2;

        /// <summary>
        /// Memo from a rule GUID to the ids returned by OrgObjectSet.QueryObjectAssignments for
        /// that rule. It is filled lazily by IsRuleAssignedToUser and lives as long as this
        /// instance. A null or empty list is stored as is, so a rule with no assignments is also
        /// looked up only once.
        /// </summary>
        private Dictionary<string, List<string>> RuleAssignedUserIds
                                                           = new Dictionary<string, List<string>>();


        /// <summary>
        /// Sets the table metadata used by BaseDataSet, then builds the four adapter commands. The
        /// select orders by Name, while sDbOrderBy names TestOrder for the base class's own
        /// ordering. Editing properties requires the UR_ADMIN_USERS right.
        /// </summary>
        public OvertimeSet(GlobalVars gv) : base(gv)
        {
            sDbTable = "Overtime";
            sDbNameColumn = "[Name]";
            sImageName = Images.TIMESHEET;
            sDisplayName = "Employee overtime rules";
            sDisplayDesc = "Rules for calculating employee overtime";
            sDbOrderBy = "Overtime.TestOrder";
            nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_USERS;

            SelectCommand = new OleDbCommand("SELECT * " +
                "FROM Overtime ORDER BY [Name]", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // OleDb uses positional "?" markers, so the parameters below must be added in exactly
            // the order the columns appear in the SET list. GUID comes last to feed the WHERE
            // clause; inserting or moving a column here without moving its parameter would write
            // values into the wrong fields.
            UpdateCommand = new OleDbCommand("UPDATE Overtime " +
                "SET [Modified] = ?, " +
                "[Name] = ?, " +
                "[Description] = ?, " +
                "[TestOrder] = ?, " +
                "[Method] = ?, " +
                "[DailyHrs] = ?, " +
                "[DailyGtHrs] = ?, " +
                "[DailyLtEqHrs] = ?, " +
                "[WeeklyHrs] = ?, " +
                "[DaysMap] = ?, " +
                "[RemSalaryMult] = ?, " +
                "[RemClientMult] = ?, " +
                "[ResultType] = ?, " +
                "[ResultCode] = ?, " +
                "[ContinueRules] = ?, " +
                "[ScriptID] = ?, " +
                "[LastUpdate] = ?, " +
                "[History] = ? " +
                "WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TestOrder", OleDbType.Integer, 4, "TestOrder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Method", OleDbType.Integer, 4, "Method"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DailyHrs", OleDbType.Double, 8, "DailyHrs"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DailyGtHrs", OleDbType.Double, 8, "DailyGtHrs"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DailyLtEqHrs", OleDbType.Double, 8, "DailyLtEqHrs"));
            UpdateCommand.Parameters.Add(new OleDbParameter("WeeklyHrs", OleDbType.Double, 8, "WeeklyHrs"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RemSalaryMult", OleDbType.Double, 8, "RemSalaryMult"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RemClientMult", OleDbType.Double, 8, "RemClientMult"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ResultType", OleDbType.Integer, 4, "ResultType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ResultCode", OleDbType.VarWChar, 255, "ResultCode"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ContinueRules", OleDbType.Integer, 4, "ContinueRules"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ScriptID", OleDbType.VarWChar, 255, "ScriptID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("LastUpdate", OleDbType.DBTimeStamp, 8, "LastUpdate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // The insert also writes GUID and Created, which the update never changes. Its twenty
            // parameters must follow this column list in the same positional order.
            InsertCommand = new OleDbCommand("INSERT INTO Overtime " +
                "([GUID], [Created], [Modified], [Name], [Description], [TestOrder], [Method], [DailyHrs], [DailyGtHrs], [DailyLtEqHrs], [WeeklyHrs], [DaysMap], [RemSalaryMult], [RemClientMult], [ResultType], [ResultCode], [ContinueRules], [ScriptID], [LastUpdate], [History]) " +
                "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("TestOrder", OleDbType.Integer, 4, "TestOrder"));
            InsertCommand.Parameters.Add(new OleDbParameter("Method", OleDbType.Integer, 4, "Method"));
            InsertCommand.Parameters.Add(new OleDbParameter("DailyHrs", OleDbType.Double, 8, "DailyHrs"));
            InsertCommand.Parameters.Add(new OleDbParameter("DailyGtHrs", OleDbType.Double, 8, "DailyGtHrs"));
            InsertCommand.Parameters.Add(new OleDbParameter("DailyLtEqHrs", OleDbType.Double, 8, "DailyLtEqHrs"));
            InsertCommand.Parameters.Add(new OleDbParameter("WeeklyHrs", OleDbType.Double, 8, "WeeklyHrs"));
            InsertCommand.Parameters.Add(new OleDbParameter("DaysMap", OleDbType.Integer, 4, "DaysMap"));
            InsertCommand.Parameters.Add(new OleDbParameter("RemSalaryMult", OleDbType.Double, 8, "RemSalaryMult"));
            InsertCommand.Parameters.Add(new OleDbParameter("RemClientMult", OleDbType.Double, 8, "RemClientMult"));
            InsertCommand.Parameters.Add(new OleDbParameter("ResultType", OleDbType.Integer, 4, "ResultType"));
            InsertCommand.Parameters.Add(new OleDbParameter("ResultCode", OleDbType.VarWChar, 255, "ResultCode"));
            InsertCommand.Parameters.Add(new OleDbParameter("ContinueRules", OleDbType.Integer, 4, "ContinueRules"));
            InsertCommand.Parameters.Add(new OleDbParameter("ScriptID", OleDbType.VarWChar, 255, "ScriptID"));
            InsertCommand.Parameters.Add(new OleDbParameter("LastUpdate", OleDbType.DBTimeStamp, 8, "LastUpdate"));
            InsertCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));

            // Rows are deleted by GUID alone, so the GUID column must be populated on every row
            // the adapter deletes.
            DeleteCommand = new OleDbCommand("DELETE FROM Overtime " +
                "WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Binds all four commands so DataAdapter.Update can push added, modified and deleted
            // rows of the Overtime table back to the database.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Factory used by the base class when it needs another set of the same kind; the new set
        /// shares this instance's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new OvertimeSet(GlobalVars);
        }

        /// <summary>
        /// Defaults for a new rule. It checks weekly hours against a 40-hour limit, uses a daily
        /// window above 0 and up to 8 hours, multiplies salary by 1.5 and client rate by 1.75, and
        /// has result type 0 (regular). DaysMap 0 means every day, and ContinueRules "1" lets later
        /// rules still apply.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            string sDate = DateTime.Now.ToString();
            NewRow["TestOrder"] = "1";
            NewRow["Method"] = (int)OvertimeMethod.WeeklyHoursExceedSpecifiedLimit;
            NewRow["DailyHrs"] = 8;
            NewRow["DailyGtHrs"] = 0;
            NewRow["DailyLtEqHrs"] = 8;
            NewRow["WeeklyHrs"] = 40;
            NewRow["DaysMap"] = "0";
            NewRow["RemSalaryMult"] = 1.5;
            NewRow["RemClientMult"] = 1.75;
            NewRow["ResultType"] = "0";
            NewRow["ContinueRules"] = "1";
        }

        /// <summary>
        /// Turns a rule id stored elsewhere into display text. The check for "0" must come before
        /// the empty check: "0" means no overtime, while null or "" means the group default. Any
        /// other id is resolved by a separate OvertimeSet, so the current row of this instance is
        /// not replaced.
        /// </summary>
        public string QueryOvertimeName(string sOvertimeId)
        {
            if (sOvertimeId == "0")
            {
                return NOOVERTIME;
            }
            if (String.IsNullOrEmpty(sOvertimeId))
            {
                return USEGROUPDEFAULT;
            }
            OvertimeSet OtSet = new OvertimeSet(GlobalVars);
            return OtSet.QueryName(sOvertimeId);
        }

        /// <summary>
        /// Maps each method's display text to the string form of its OvertimeMethod value.
        /// GetMethodChoices builds its combo items from this map, so display texts must stay
        /// unique, since they are dictionary keys.
        /// </summary>
        public Dictionary<string, string> GetMethodDbValueTranslation()
        {
            return new Dictionary<string, string>()
            {
                { "Weekly hours exceed employee schedule", ((int)OvertimeMethod.WeeklyHoursExceedEmployeeSchedule).ToString() },
                { "Daily hours exceed employee schedule",  ((int)OvertimeMethod.DailyHoursExceedEmployeeSchedule).ToString() },
                { "Weekly hours exceed a specified limit", ((int)OvertimeMethod.WeeklyHoursExceedSpecifiedLimit).ToString() },
                { "Daily hours exceded a specified limit", ((int)OvertimeMethod.DailyHoursExceedSpecifiedLimit).ToString() },
                { "Hours landing on holidays",             ((int)OvertimeMethod.HolidayHours).ToString() },
            };
        }

        /// <summary>
        /// Wraps each display/value pair from GetMethodDbValueTranslation in a TreeListItem. The
        /// property grid offers these items, and SetMethod later reads the chosen item's Value.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetMethodChoices()
        {
            Dictionary<string, string> dict = GetMethodDbValueTranslation();
            ArrayList al = new ArrayList();
            foreach (string sDisplay in dict.Keys)
            {
                string sValue = dict[sDisplay];
                al.Add(new TreeListItem(sDisplay, sValue));
            }
            return new TypeConverter.StandardValuesCollection(al);
        }

        /// <summary>
        /// Same pattern as the method map, for the three result types, using the RESULT_ constants
        /// as stored values.
        /// </summary>
        public Dictionary<string, string> GetResultTypeDbValueTranslation()
        {
            return new Dictionary<string, string>()
            {
                { "Regular Time", RESULT_RT.ToString() },
                { "Overtime",     RESULT_OT.ToString() },
                { "Double time",  RESULT_DT.ToString() }
            };
        }

        public TypeConverter.StandardValuesCollection GetResultTypeChoices()
        {
            Dictionary<string, string> dict = GetResultTypeDbValueTranslation();
            ArrayList al = new ArrayList();
            foreach (string sDisplay in dict.Keys)
            {
                string sValue = dict[sDisplay];
                al.Add(new TreeListItem(sDisplay, sValue));
            }
            return new TypeConverter.StandardValuesCollection(al);
        }

        /// <summary>
        /// Reads DailyHrs and clamps it to the range 0 to 24. For example, a stored -3 gives 0 and
        /// a stored 30 gives 24.
        /// </summary>
        public double GetDailyHours()
        {
            const double DEFAULT_MAX_HRS_PER_DAY = 24d;
            return Math.Min(Math.Max(GetValueAsDouble("DailyHrs"), 0), DEFAULT_MAX_HRS_PER_DAY);
        }

        /// <summary>
        /// Parses the stored Method string. The result is compared against OvertimeMethod values
        /// throughout the class.
        /// </summary>
        public int GetMethod()
        {
            return Globals.StringToLong(GetValue("Method"));
        }

        /// <summary>
        /// Resolves the stored Method value to its display text through GetItemChoiceAsText and the
        /// list from GetMethodChoices.
        /// </summary>
        public string GetMethodAsText()
        {
            return GetItemChoiceAsText(GetMethodChoices(), "Method", "Weekly hours exceed employee schedule");
        }

        /// <summary>
        /// Accepts a TreeListItem from the combo box, whose Value is stored, or a raw string, which
        /// is stored as is. A null argument changes nothing. Any other object type rewrites the
        /// current value unchanged.
        /// </summary>
        public void SetMethod(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sDbValue = GetValue("Method");
            if (obj is TreeListItem)
            {
                sDbValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is String)
            {
                sDbValue = (string)obj;
            }
            SetValue("Method", sDbValue);
        }

        /// <summary>
        /// Entry point used for Method_Property edits; the write itself is done by SetMethod.
        /// </summary>
        public void SetMethodUpdate(object obj)
        {
            int nBefore = GetMethod();
            SetMethod(obj);
            int nAfter = GetMethod();
        }

        public int GetResultType()
        {
            return Globals.StringToLong(GetValue("ResultType"));
        }

        /// <summary>
        /// Short code for the stored result type. Values outside 0, 1 and 2 give "--".
        /// </summary>
        public string GetResultTypeAsTwoCharString()
        {
            switch (GetResultType())
            {
                case RESULT_RT:
                    return "RT";
                case RESULT_OT:
                    return "OT";
                case RESULT_DT:
                    return "DT";
                default:
                    return "--";
            }
        }

        /// <summary>
        /// Inverse of GetResultTypeAsTwoCharString for "RT", "OT" and "DT". Any other code,
        /// including "--", maps to regular time.
        /// </summary>
        public int TwoCharCodeToType(string sCode)
        {
            switch (sCode)
            {
                case "RT":
                    return RESULT_RT;
                case "OT":
                    return RESULT_OT;
                case "DT":
                    return RESULT_DT;
                default:
                    return RESULT_RT;
            }
        }

        public string GetResultTypeAsText()
        {
            return GetItemChoiceAsText(GetResultTypeChoices(), "ResultType", "Regular time");
        }

        /// <summary>
        /// Same input rules as SetMethod, applied to the ResultType column. A null argument leaves
        /// the value unchanged.
        /// </summary>
        public void SetResultType(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sDbValue = GetValue("ResultType");
            if (obj is TreeListItem)
            {
                sDbValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is String)
            {
                sDbValue = (string)obj;
            }
            SetValue("ResultType", sDbValue);
        }

        /// <summary>
        /// Accepts either the raw text or the multiline editor object returned for
        /// History_Property. Objects of any other type are ignored.
        /// </summary>
        public void SetHistory(object obj)
        {
            string sValue = obj as string;
            if (sValue != null)
            {
                SetValue("History", sValue);
                return;
            }
            MultilineRecordsetTextProperty prop = obj as MultilineRecordsetTextProperty;
            if (prop != null)
            {
                SetValue("History", prop.GetValue());
                return;
            }
        }

        public DateTime GetLastUpdate()
        {
            return GetValueAsDateTime("LastUpdate");
        }

        /// <summary>
        /// A name equal to the current one, ignoring case, does nothing and saves nothing. An empty
        /// name becomes the current name plus " - copy". The chosen name goes through
        /// QueryUniqueName on a separate set before it is written and saved with Update.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sCurrName = GetName();
            if (String.Compare(sCurrName, sNewName, true) == 0)
            {
                return;
            }
            if (String.IsNullOrEmpty(sNewName))
            {
                sNewName = sCurrName + " - copy";
            }
            OvertimeSet OtSet = new OvertimeSet(GlobalVars);
            sNewName = OtSet.QueryUniqueName(sNewName);
            SetValue("Name", sNewName);
            Update();
        }

        /// <summary>
        /// Copies the rule with id sRecordId into a new record and returns the new GUID. It returns
        /// "" if the source cannot be loaded or the new record's table is empty.
        /// </summary>
        public string Duplicate(string sRecordId, string sNewName)
        {
            OvertimeSet OrigSet = new OvertimeSet(GlobalVars);
            OrigSet.QueryById(sRecordId);
            DataTable FirstTable = OrigSet.Tables[OrigSet.sDbTable];
            if (FirstTable == null || FirstTable.Rows.Count == 0)
            {
                return "";
            }

            // With no name supplied, the copy is named after the source plus " - copy", for
            // example "Standard week - copy", before uniqueness is applied.
            string sOrigName = OrigSet.GetName();
            if (string.IsNullOrEmpty(sNewName))
            {
                sNewName = sOrigName + " - copy";
            }
            OvertimeSet OtSet = new OvertimeSet(GlobalVars);
            sNewName = OtSet.QueryUniqueName(sNewName);

            OvertimeSet newSet = new OvertimeSet(GlobalVars);
            // CreateRecord adds and returns the new GUID, and its row is then overwritten below.
            // The table is looked up by the source set's table name, which is the same "Overtime".
            string sRecId = newSet.CreateRecord();
            DataTable SecondTable = newSet.Tables[OrigSet.sDbTable];
            if (SecondTable == null || SecondTable.Rows.Count == 0)
            {
                return "";
            }

            DateTime dtNow = default(DateTime);

                dtNow = DateTime.Now;
                string sDate = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();

            // A second uniqueness pass, given the new record's id and this table name.
            BaseDataSet tempSet = new BaseDataSet(GlobalVars);
            sNewName = tempSet.QueryUniqueName(sNewName, sRecId, sDbTable);

            // Copying ItemArray copies every column, including GUID and Created. Those columns are
            // therefore set again right after, so the copy keeps its own identity and timestamps.
            SecondTable.Rows[0].ItemArray = FirstTable.Rows[0].ItemArray;
            SecondTable.Rows[0]["GUID"] = sRecId;
            SecondTable.Rows[0]["Name"] = sNewName;
            SecondTable.Rows[0]["Created"] = sDate;
            SecondTable.Rows[0]["Modified"] = sDate;

            // After saving, the shared overtime set is fetched with a refresh flag so other views
            // can see the new rule.
            newSet.Update();
            GetGlobalOvertimeSet(true);

            return sRecId;
        }

        /// <summary>
        /// Splits one user's hours for one calendar day into regular, overtime and double-time
        /// using daily and holiday rules only; weekly rules do not apply here. It returns false
        /// when the user id is empty, the day is before 1970, no tasks are found, the day totals
        /// zero hours, or no rules apply. Otherwise it returns true, even if no range matched.
        /// </summary>
        public bool GetOvertimeByUserAndDay(
            BaseDisplayOptions DisplayOptions,
            string sUserId,
            DateTime OvertimeDay,
            out double dRTHrs,
            out double dOTHrs,
            out double dDTHrs,
            out string sResultNames,
            out string sResultCodes,
            out DataTable ProjectBreakdownDataTable)
        {
            dRTHrs = 0;
            dOTHrs = 0;
            dDTHrs = 0;
            sResultNames = "";
            sResultCodes = "";
            // The breakdown table gets its columns before any early return, so callers always
            // receive a table with the GUID, Project, Hours and Type columns, even when the method
            // returns false.
            ProjectBreakdownDataTable = new DataTable();
            ProjectBreakdownDataTable.Columns.Add("GUID");
            ProjectBreakdownDataTable.Columns.Add("Project");
            ProjectBreakdownDataTable.Columns.Add("Hours", typeof(double));
            ProjectBreakdownDataTable.Columns.Add("Type");
            if (String.IsNullOrEmpty(sUserId))
            {
                return false;
            }
            if (OvertimeDay.Year < 1970)
            {
                return false;
            }
            DateTime dtDay = OvertimeDay.Date;

            // Tasks are filtered from the start of the day to the next midnight, for this user
            // only. The user id has its quotes doubled because it is pasted into the SQL text.
            TaskSet TsSet = new TaskSet(GlobalVars);
            string sWhere = TsSet.BuildQueryByValuesWhereClause(
                dtDay, dtDay.AddDays(1), "", "", "", "", "", "", "");
            sWhere += " AND Tasks.UserID = '" + sUserId.Replace("'", "''") + "'";

            // Ordering by start time, then GUID, fixes where each task falls on the day's
            // cumulative hour axis. The same tasks therefore always receive the same split.
            if (TsSet.QuerySql("SELECT GUID, ProjectID, Duration" +
                " FROM Tasks WHERE " + sWhere +
                " ORDER BY StartTime ASC, GUID ASC") == 0)
            {
                return false;
            }
            DataTable MyTable = TsSet.Tables[TsSet.sDbTable];
            double dDayTotalHours = 0;
            // The day total decides which rules produce ranges at all: GetDailyRuleRanges drops
            // any rule whose start is not below it.
            foreach (DataRow row in MyTable.Rows)
            {
                dDayTotalHours += GetTimelogRowHours(row);
            }
            if (dDayTotalHours <= 0)
            {
                return false;
            }

            List<OvertimeRuleValues> Rules = ReadOvertimeRules(sUserId);
            if (Rules.Count == 0)
            {
                return false;
            }
            // When a rule depends on the employee schedule, the user's entry is removed from the
            // shared schedule dictionary before GetDailyRuleRanges looks up scheduled hours.
            if (Rules.Exists(r => r.nMethod == (int)OvertimeMethod.DailyHoursExceedEmployeeSchedule))
            {
                GlobalVars.UserScheduleSetDictionary.Remove(sUserId);
            }

            List<OvertimeRuleValues> AppliedRules = new List<OvertimeRuleValues>();
            // AppliedRules collects only the rules that produced a range, in rule order. Their
            // names and codes become the comma-separated result strings.
            List<OvertimeHourRange> Ranges = GetDailyRuleRanges(Rules, sUserId, dtDay, dDayTotalHours, AppliedRules);

            foreach (OvertimeRuleValues Rule in AppliedRules)
            {
                sResultNames = Globals.AddToCommaSepList(sResultNames, Rule.sName, true);
                sResultCodes = Globals.AddToCommaSepList(sResultCodes, Rule.sResultCode, true);
            }

            // Each task takes the next slice of the cumulative axis. For example, tasks of 5 h and
            // 5 h with a range starting at 8 h cover 0–5 and 5–10. The first slice gets no
            // classified hours; the second gets 3 h outside the range and 2 h inside it.
            double dProcessedHours = 0;
            foreach (DataRow row in MyTable.Rows)
            {
                double dHours = GetTimelogRowHours(row);
                if (dHours <= 0)
                {
                    continue;
                }
                double dRangeStart = dProcessedHours;
                double dRangeEnd = dProcessedHours + dHours;

                double dCalcRTHrs;
                double dCalcOTHrs;
                double dCalcDTHrs;
                ClassifyOvertimeHours(
                    Ranges, 
                    dRangeStart, 
                    dRangeEnd, 
                    out dCalcRTHrs, 
                    out dCalcOTHrs, 
                    out dCalcDTHrs);

                dProcessedHours = dRangeEnd;
                dRTHrs += dCalcRTHrs;
                dOTHrs += dCalcOTHrs;
                dDTHrs += dCalcDTHrs;

                // The returned totals include every task. Only projects that pass the display
                // filter get rows in the breakdown, so breakdown hours can sum to less than the
                // totals.
                string sProjectId = row["ProjectID"].ToString();
                if (!string.IsNullOrEmpty(sProjectId))
                {
                    ProjectSet PSet = GetProjectSet(sProjectId, false);
                    if (PSet != null && PSet.IsProjectInFilterChoices(DisplayOptions))
                    {
                        string sProjectName = PSet.GetName();
                        AddProjectBreakdownHours(ProjectBreakdownDataTable, sProjectId, sProjectName, "RT", dCalcRTHrs);
                        AddProjectBreakdownHours(ProjectBreakdownDataTable, sProjectId, sProjectName, "OT", dCalcOTHrs);
                        AddProjectBreakdownHours(ProjectBreakdownDataTable, sProjectId, sProjectName, "DT", dCalcDTHrs);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds hours to the row for this project and type, or creates that row starting from zero.
        /// Zero or negative amounts add nothing, so no empty rows appear. The project id has its
        /// quotes doubled for the DataTable.Select expression.
        /// </summary>
        void AddProjectBreakdownHours(DataTable ProjectBreakdownDataTable, string sProjectId, string sProjectName,
            string sResultCode, double dHours)
        {
            if (dHours <= 0)
            {
                return;
            }

            DataRow dr = null;
            DataRow[] Rows = ProjectBreakdownDataTable.Select(
                "GUID = '" + sProjectId.Replace("'", "''") + "' AND Type = '" + sResultCode + "'");
            if (Rows != null && Rows.Length > 0)
            {
                dr = Rows[0];
            }
            else
            {
                dr = ProjectBreakdownDataTable.NewRow();
                dr["GUID"] = sProjectId;
                dr["Project"] = sProjectName;
                dr["Hours"] = 0.0;
                dr["Type"] = sResultCode;
                ProjectBreakdownDataTable.Rows.Add(dr);
            }
            dr["Hours"] = Globals.StringToDouble(dr["Hours"].ToString()) + dHours;
        }

        /// <summary>
        /// Duration is held in seconds; for example, 5400 gives 1.5 hours. Negative durations count
        /// as zero, so they cannot shift later tasks back on the hour axis.
        /// </summary>
        private static double GetTimelogRowHours(DataRow TimelogRow)
        {
            return Math.Max(Globals.StringToDouble(TimelogRow["Duration"].ToString()) / 3600.0, 0);
        }

        /// <summary>
        /// Returns the overtime result for one timelog. It returns null for empty ids, dates before
        /// 1970, or a timelog not found in its week. The week comes from the cache-backed
        /// GetUserWeekOvertime, so repeated calls within a minute reuse one calculation.
        /// </summary>
        public OvertimeTimelogHours GetTimelogOvertimeHours(string sTimelogId, string sUserId, DateTime TimelogStart)
        {
            if (string.IsNullOrEmpty(sTimelogId) || string.IsNullOrEmpty(sUserId) ||
                TimelogStart.Year < 1970)
            {
                return null;
            }

            DateTime WeekStart = GetOvertimeWeekStart(TimelogStart);
            OvertimeWeekCacheEntry WeekEntry = GetUserWeekOvertime(sUserId, WeekStart);
            OvertimeTimelogHours TimelogHours = null;
            if (WeekEntry != null)
            {
                WeekEntry.TimelogHours.TryGetValue(sTimelogId, out TimelogHours);
            }
            return TimelogHours;
        }

        /// <summary>
        /// Steps back one day at a time until the logged-in user's week-start day is reached, which
        /// takes at most six steps. For example, with a Monday start, a Thursday gives the Monday
        /// three days earlier. With no login, weeks start on Monday.
        /// </summary>
        public DateTime GetOvertimeWeekStart(DateTime Date)
        {
            DayOfWeek WeekStart = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.WeekStart : DayOfWeek.Monday;
            DateTime Start = Date.Date;
            while (Start.DayOfWeek != WeekStart)
            {
                Start = Start.AddDays(-1);
            }
            return Start;
        }

        /// <summary>
        /// The cache key combines the user id and the week start date. An entry is reused only if
        /// it is at most 60 seconds old and HasRecordTypeChangesSince reports no change since its
        /// creation in any of the listed record types, since each of them feeds the calculation.
        /// </summary>
        public OvertimeWeekCacheEntry GetUserWeekOvertime(string sUserId, DateTime WeekStart)
        {
            string sCacheKey = sUserId + "|" + WeekStart.ToString("yyyy-MM-dd");
            List <Type> RecordTypes = new List<Type>() 
            { 
                typeof(TaskSet), 
                typeof(OvertimeSet),
                typeof(ScheduleSet), 
                typeof(MeetingSet),
                typeof(UserSet), 
                typeof(OrgObjectSet) 
            };
            // The lock is held only while reading or writing the shared dictionary. The
            // calculation runs outside it, so two callers can compute the same week at once; the
            // later write simply replaces the earlier one.
            lock (GlobalVars.OvertimeWeekCache)
            {
                OvertimeWeekCacheEntry Cached = null;
                if (GlobalVars.OvertimeWeekCache.TryGetValue(sCacheKey, out Cached))
                {
                    if ((DateTime.Now - Cached.CreatedAtDateTime).TotalSeconds <= 60 &&
                        !HasRecordTypeChangesSince(RecordTypes, Cached.CreatedAtDateTime))
                    { 
                        return Cached;
                    }
                }
            }

            OvertimeWeekCacheEntry Calculated = CalculateUserWeekOvertime(sUserId, WeekStart);
            lock (GlobalVars.OvertimeWeekCache)
            {
                // Once the cache holds more than 1000 entries, it is emptied completely before the
                // new entry is stored, which keeps its size bounded without tracking entry age.
                if (GlobalVars.OvertimeWeekCache.Count > 1000)
                {
                    GlobalVars.OvertimeWeekCache.Clear();
                }
                GlobalVars.OvertimeWeekCache[sCacheKey] = Calculated;
            }
            return Calculated;
        }

        /// <summary>
        /// Computes every timelog's overtime for the seven days from WeekStart in two passes. The
        /// first applies daily and holiday ranges day by day. The second applies weekly ranges to
        /// the hours the first pass left regular. Each result is written into the timelog's Hours
        /// object, which is the same object stored in the returned entry.
        /// </summary>
        private OvertimeWeekCacheEntry CalculateUserWeekOvertime(string sUserId, DateTime WeekStart)
        {
            OvertimeWeekCacheEntry Entry = new OvertimeWeekCacheEntry();
            DateTime WeekEnd = WeekStart.AddDays(7);

            TaskSet TsSet = new TaskSet(GlobalVars);
            string sWhere = TsSet.BuildQueryByValuesWhereClause(
                WeekStart, WeekEnd, "", "", "", "", "", "", "");
            sWhere += " AND Tasks.UserID = '" + sUserId.Replace("'", "''") + "'";
            if (TsSet.QuerySql("SELECT GUID, StartTime, Duration" +
                " FROM Tasks WHERE " + sWhere +
                " ORDER BY StartTime ASC, GUID ASC") == 0)
            {
                return Entry;
            }

            // Timelogs lacking a GUID, or whose StartTime is not a DateTime (and so defaults to
            // year 1), are skipped. Those timelogs get no entry, and GetTimelogOvertimeHours
            // returns null for them.
            List<OvertimeTimelogValues> Timelogs = new List<OvertimeTimelogValues>();
            DataTable MyTable = TsSet.Tables[TsSet.sDbTable];
            foreach (DataRow row in MyTable.Rows)
            {
                OvertimeTimelogValues Timelog = new OvertimeTimelogValues();
                Timelog.sTimelogId = row["GUID"].ToString();
                Timelog.StartTime = row["StartTime"] is DateTime ? (DateTime)row["StartTime"] : default(DateTime);
                Timelog.Hours.dTotalHrs = GetTimelogRowHours(row);

                if (string.IsNullOrEmpty(Timelog.sTimelogId) || Timelog.StartTime.Year < 1970)
                {
                    continue;
                }

                Timelogs.Add(Timelog);
                // The entry stores a reference to Timelog.Hours, not a copy. Every later "+=" on
                // Timelog.Hours in both passes is therefore visible through Entry.TimelogHours.
                Entry.TimelogHours[Timelog.sTimelogId] = Timelog.Hours;
            }

            List<OvertimeRuleValues> Rules = ReadOvertimeRules(sUserId);
            if (Rules.Count == 0)
            {
                return Entry;
            }
            // Both schedule-based methods read scheduled hours below, so the user's shared
            // schedule entry is removed first. In the daily variant only the daily method triggers
            // this.
            if (Rules.Exists(r => 
                r.nMethod == (int)OvertimeMethod.DailyHoursExceedEmployeeSchedule ||
                r.nMethod == (int)OvertimeMethod.WeeklyHoursExceedEmployeeSchedule))
            {
                GlobalVars.UserScheduleSetDictionary.Remove(sUserId);
            }

            ScheduleSet SchedSet = new ScheduleSet(GlobalVars);
            // A timelog belongs to the day its start falls on, even if it runs past midnight.
            // Within each day, tasks keep the week query's start order when laid on the day axis.
            for (int i = 0; i < 7; i++)
            {
                DateTime Day = WeekStart.AddDays(i);
                List<OvertimeTimelogValues> DayTimelogs = Timelogs.FindAll(t => t.StartTime.Date == Day);
                double dDayTotalHours = DayTimelogs.Sum(t => t.Hours.dTotalHrs);
                if (dDayTotalHours <= 0)
                {
                    continue;
                }

                List<OvertimeHourRange> DayRanges = GetDailyRuleRanges(Rules, sUserId, Day, dDayTotalHours, null);
                double dProcessedHours = 0;
                foreach (OvertimeTimelogValues Timelog in DayTimelogs)
                {
                    double dRangeStart = dProcessedHours;
                    double dRangeEnd = dProcessedHours + Timelog.Hours.dTotalHrs;
                    double dCalcRTHrs;
                    double dCalcOTHrs;
                    double dCalcDTHrs;
                    // Passing Timelog.Hours records the rule name, code, multipliers and hours for
                    // every overtime or double-time segment. The regular-hours output is not added
                    // anywhere here.
                    ClassifyOvertimeHours(DayRanges, dRangeStart, dRangeEnd, out dCalcRTHrs, out dCalcOTHrs, out dCalcDTHrs, Timelog.Hours);
                    Timelog.Hours.dOTHrs += dCalcOTHrs;
                    Timelog.Hours.dDTHrs += dCalcDTHrs;
                    dProcessedHours = dRangeEnd;
                }
            }

            // The weekly total is read after the daily pass, using each timelog's GetRegularHours.
            // For example, with a 40 h limit and 45 regular hours, one range from 40 h upward is
            // built.
            double dWeeklyRegularHours = Timelogs.Sum(t => t.Hours.GetRegularHours());
            List<OvertimeHourRange> WeeklyRanges = new List<OvertimeHourRange>();
            foreach (OvertimeRuleValues Rule in Rules)
            {
                if (Rule.nMethod != (int)OvertimeMethod.WeeklyHoursExceedEmployeeSchedule &&
                    Rule.nMethod != (int)OvertimeMethod.WeeklyHoursExceedSpecifiedLimit)
                {
                    continue;
                }
                // A specified-limit rule uses its WeeklyHrs value, and a schedule rule uses the
                // user's scheduled hours for the whole week. A negative result counts as zero.
                double dWeeklyStart = Rule.dWeeklyHrs;
                if (Rule.nMethod == (int)OvertimeMethod.WeeklyHoursExceedEmployeeSchedule)
                {
                    dWeeklyStart = SchedSet.GetScheduledHours(sUserId, WeekStart, WeekEnd);
                }
                dWeeklyStart = Math.Max(dWeeklyStart, 0);
                if (dWeeklyRegularHours <= dWeeklyStart)
                {
                    continue;
                }
                WeeklyRanges.Add(new OvertimeHourRange()
                {
                    dStart = dWeeklyStart,
                    dEnd = double.MaxValue,
                    nResultType = Rule.nResultType,
                    sRuleName = Rule.sName,
                    sResultCode = Rule.sResultCode,
                    dSalaryMult = Rule.dSalaryMult,
                    dClientMult = Rule.dClientMult
                });
                // ContinueRules is checked only for weekly rules that produced a range. Rules of
                // other methods are passed over with continue and never stop the chain here.
                if (!Rule.bContinueRules)
                {
                    break;
                }
            }
            // Every timelog of the week is laid end to end by its regular hours. For example, with
            // a range from 40 h, a timelog covering 38–45 gets 5 h of overtime, and the 2 h below
            // 40 stay regular.
            if (WeeklyRanges.Count > 0)
            {
                double dProcessedHours = 0;
                foreach (OvertimeTimelogValues Timelog in Timelogs)
                {
                    double dRangeStart = dProcessedHours;
                    double dRangeEnd = dProcessedHours + Timelog.Hours.GetRegularHours();
                    double dCalcRTHrs;
                    double dCalcOTHrs;
                    double dCalcDTHrs;
                    ClassifyOvertimeHours(WeeklyRanges, dRangeStart, dRangeEnd, out dCalcRTHrs, out dCalcOTHrs, out dCalcDTHrs, Timelog.Hours);
                    Timelog.Hours.dOTHrs += dCalcOTHrs;
                    Timelog.Hours.dDTHrs += dCalcDTHrs;
                    dProcessedHours = dRangeEnd;
                }
            }

            return Entry;
        }

        /// <summary>
        /// Splits the interval dStart–dEnd on the cumulative axis into pieces at every range
        /// boundary lying strictly inside it. Each piece is classified by the range holding its
        /// midpoint. Pieces inside no range are counted in none of the three outputs. An empty
        /// range list or an interval with dEnd &lt;= dStart gives zeros.
        /// </summary>
        static private void ClassifyOvertimeHours(
            List<OvertimeHourRange> Ranges,
            double dStart,
            double dEnd,
            out double dRTHrs,
            out double dOTHrs,
            out double dDTHrs,
            OvertimeTimelogHours RuleHoursResult = null)
        {
            dRTHrs = 0;
            dOTHrs = 0;
            dDTHrs = 0;

            if (Ranges == null || Ranges.Count == 0 || dEnd <= dStart)
            {
                return;
            }

            // For example, ranges starting at 8 (OT) and 12 (DT) with an interval from 6 to 14
            // give the split points 6, 8, 12 and 14. After sorting, these form the pieces 6–8,
            // 8–12 and 12–14.
            List<double> Splits = new List<double>();
            Splits.Add(dStart);
            Splits.Add(dEnd);
            foreach (OvertimeHourRange Range in Ranges)
            {
                if (Range.dStart > dStart && Range.dStart < dEnd)
                {
                    Splits.Add(Range.dStart);
                }
                if (Range.dEnd > dStart && Range.dEnd < dEnd)
                {
                    Splits.Add(Range.dEnd);
                }
            }
            Splits.Sort();

            for (int i = 0; i < Splits.Count - 1; i++)
            {
                double dSegStart = Splits[i];
                double dSegEnd = Splits[i + 1];
                double dSegment = dSegEnd - dSegStart;
                if (dSegment <= 0)
                {
                    continue;
                }

                // Because pieces are cut at every boundary, each piece lies wholly inside or
                // wholly outside each range. The midpoint therefore decides membership safely with
                // strict comparisons. Where ranges overlap, the larger nResultType wins, and among
                // equal types the range listed first wins.
                double dMidpoint = (dSegStart + dSegEnd) / 2.0;
                int nHighestType = -1;
                OvertimeHourRange HighestRange = null;
                foreach (OvertimeHourRange Range in Ranges)
                {
                    if (dMidpoint > Range.dStart && dMidpoint < Range.dEnd &&
                        Range.nResultType > nHighestType)
                    {
                        nHighestType = Range.nResultType;
                        HighestRange = Range;
                    }
                }
                // Only overtime and double-time pieces are recorded per rule in the optional
                // result object. Regular pieces are counted only in dRTHrs.
                if (RuleHoursResult != null && HighestRange != null)
                {
                    if (nHighestType == (int)OvertimeResultType.Overtime ||
                        nHighestType == (int)OvertimeResultType.DoubleTime)
                    {
                        RuleHoursResult.AddRuleHours(HighestRange.sRuleName, HighestRange.sResultCode,
                            nHighestType, dSegment, HighestRange.dSalaryMult, HighestRange.dClientMult);
                    }
                }

                if (nHighestType == (int)OvertimeResultType.DoubleTime)
                {
                    dDTHrs += dSegment;
                }
                else if (nHighestType == (int)OvertimeResultType.Overtime)
                {
                    dOTHrs += dSegment;
                }
                else if (nHighestType == (int)OvertimeResultType.RegularTime)
                {
                    dRTHrs += dSegment;
                }
            }
        }

        /// <summary>
        /// A rule with no assignment list, or an empty one, applies to everyone. An empty user id
        /// fails any assigned rule. If the shared user set is unavailable, the rule is treated as
        /// applying. Otherwise the user must belong to one of the assigned groups.
        /// </summary>
        private bool IsRuleAssignedToUser(string sRuleId, string sUserId)
        {
            List<string> AssignedIds = null;
            if (!RuleAssignedUserIds.TryGetValue(sRuleId, out AssignedIds))
            {
                OrgObjectSet ObjsS = new OrgObjectSet(GlobalVars);
                ObjsS.QueryObjectAssignments(sRuleId, out AssignedIds);
                RuleAssignedUserIds[sRuleId] = AssignedIds;
            }
            if (AssignedIds == null || AssignedIds.Count == 0)
            {
                return true;
            }
            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }

            UserSet Users = GetGlobalUserSet(false);
            if (Users == null)
            {
                return true;
            }
            return Users.IsThisUserInAnyGroup(sUserId, AssignedIds);
        }

        /// <summary>
        /// Loads every rule through a fresh set and decodes the rows assigned to this user, in the
        /// order QueryAll returns them; that order decides ContinueRules cut-offs and ties. An
        /// unloaded table gives an empty list.
        /// </summary>
        private List<OvertimeRuleValues> ReadOvertimeRules(string sUserId)
        {
            List<OvertimeRuleValues> Rules = new List<OvertimeRuleValues>();
            OvertimeSet OtSet = new OvertimeSet(GlobalVars);
            OtSet.QueryAll();
            if (OtSet.Tables == null || OtSet.Tables.Count == 0 || OtSet.Tables[0] == null)
            {
                return Rules;
            }

            foreach (DataRow dr in OtSet.Tables[0].Rows)
            {
                OvertimeRuleValues Rule = new OvertimeRuleValues();
                Rule.sId = dr["GUID"].ToString();
                if (!IsRuleAssignedToUser(Rule.sId, sUserId))
                {
                    continue;
                }
                Rule.nMethod = Globals.StringToLong(dr["Method"].ToString());
                Rule.nDaysMap = Globals.StringToLong(dr["DaysMap"].ToString());
                Rule.dDailyGtHrs = Globals.StringToDouble(dr["DailyGtHrs"].ToString());
                Rule.dDailyLtEqHrs = Globals.StringToDouble(dr["DailyLtEqHrs"].ToString());
                Rule.dWeeklyHrs = Globals.StringToDouble(dr["WeeklyHrs"].ToString());
                Rule.dSalaryMult = Globals.StringToDouble(dr["RemSalaryMult"].ToString());
                // A stored multiplier of zero or less, including an empty value parsed as 0, falls
                // back to 1.0. Such hours are therefore paid at the base rate and not zeroed.
                if (Rule.dSalaryMult <= 0)
                {
                    Rule.dSalaryMult = 1.0;
                }
                Rule.dClientMult = Globals.StringToDouble(dr["RemClientMult"].ToString());
                if (Rule.dClientMult <= 0)
                {
                    Rule.dClientMult = 1.0;
                }
                Rule.nResultType = Globals.StringToLong(dr["ResultType"].ToString());
                Rule.bContinueRules = Globals.StringToBool(dr["ContinueRules"]);
                Rule.sName = dr["Name"].ToString();
                Rule.sResultCode = dr["ResultCode"].ToString();
                Rules.Add(Rule);
            }

            return Rules;
        }

        /// <summary>
        /// Builds the day's ranges from daily and holiday rules. Each range starts at the rule's
        /// threshold, and a rule is kept only if the day's total exceeds that threshold. For
        /// example, rules "above 8 up to 12 → OT" (continuing) and "above 12 up to 24 → DT" on a 14
        /// h day give OT from 8 to 12 and DT from 12 upward. The rule at 24 is open-ended.
        /// </summary>
        private List<OvertimeHourRange> GetDailyRuleRanges(
            List<OvertimeRuleValues> Rules,
            string sUserId,
            DateTime Day,
            double dDayTotalHours,
            List<OvertimeRuleValues> AppliedRules)
        {
            List<OvertimeHourRange> Ranges = new List<OvertimeHourRange>();
            // The holiday lookup runs at most once per call, and only when a holiday rule is
            // reached.
            bool? bIsHoliday = null;
            foreach (OvertimeRuleValues Rule in Rules)
            {
                if (Rule.nMethod != (int)OvertimeMethod.DailyHoursExceedEmployeeSchedule &&
                    Rule.nMethod != (int)OvertimeMethod.DailyHoursExceedSpecifiedLimit &&
                    Rule.nMethod != (int)OvertimeMethod.HolidayHours)
                {
                    continue;
                }
                // DaysMap filters daily rules only; holiday rules ignore it. A map of 0 means
                // every day.
                if ((Rule.nMethod == (int)OvertimeMethod.DailyHoursExceedEmployeeSchedule ||
                     Rule.nMethod == (int)OvertimeMethod.DailyHoursExceedSpecifiedLimit) &&
                    Rule.nDaysMap != 0 && !IsDayInDaysMap(Rule.nDaysMap, Day.DayOfWeek))
                {
                    continue;
                }
                if (Rule.nMethod == (int)OvertimeMethod.HolidayHours)
                {
                    if (!bIsHoliday.HasValue)
                    {
                        List<Holiday> Holidays = new MeetingSet(GlobalVars).QueryRenderHolidays(Day, Day, sUserId);
                        bIsHoliday = Holidays != null && Holidays.Count > 0;
                    }
                    if (!bIsHoliday.Value)
                    {
                        continue;
                    }
                }
                // A schedule-based daily rule starts at the user's scheduled hours for that day
                // and has no upper end. For other rules, an upper bound of 24 or more is made
                // open-ended, so hours past 24 on the axis are still caught.
                double dStart = Rule.dDailyGtHrs;
                double dEnd = Rule.dDailyLtEqHrs;
                if (Rule.nMethod == (int)OvertimeMethod.DailyHoursExceedEmployeeSchedule)
                {
                    ScheduleSet SchedSet = new ScheduleSet(GlobalVars);
                    dStart = SchedSet.GetScheduledHours(sUserId, Day, Day.AddDays(1));
                    dStart = Math.Max(dStart, 0);
                    dEnd = double.MaxValue;
                }
                else if (dEnd >= 24)
                {
                    dEnd = double.MaxValue;
                }
                // A rule whose window is empty or reversed gives no range. A rule whose start the
                // day total does not exceed also gives none, and neither counts as applied or
                // stops the chain.
                if (dEnd <= dStart)
                {
                    continue;
                }
                if (dDayTotalHours <= dStart)
                {
                    continue;
                }
                Ranges.Add(new OvertimeHourRange()
                {
                    dStart = dStart,
                    dEnd = dEnd,
                    nResultType = Rule.nResultType,
                    sRuleName = Rule.sName,
                    sResultCode = Rule.sResultCode,
                    dSalaryMult = Rule.dSalaryMult,
                    dClientMult = Rule.dClientMult
                });
                if (AppliedRules != null)
                {
                    AppliedRules.Add(Rule);
                }
                // Only a rule that produced a range can stop later rules. A rule skipped above
                // never ends the loop.
                if (!Rule.bContinueRules)
                {
                    break;
                }
            }
            return Ranges;
        }

        /// <summary>
        /// Per-project counterpart of GetOvertimeByUserAndDay. Each user with filtered-in tasks on
        /// the project that day is run through the per-user daily calculation, and only the
        /// project's rows from that result are kept. The two result-name strings are always
        /// returned empty by this method.
        /// </summary>
        public bool GetOvertimeByProjectAndDay(
            BaseDisplayOptions DisplayOptions,
            string sProjectId,
            DateTime OvertimeDay,
            out double dRTHrs,
            out double dOTHrs,
            out double dDTHrs,
            out string sResultNames,
            out string sResultCodes,
            out DataTable UserBreakdownDataTable)
        {
            dRTHrs = 0;
            dOTHrs = 0;
            dDTHrs = 0;
            sResultNames = "";
            sResultCodes = "";
            UserBreakdownDataTable = new DataTable();
            UserBreakdownDataTable.Columns.Add("GUID");
            UserBreakdownDataTable.Columns.Add("User");
            UserBreakdownDataTable.Columns.Add("Hours", typeof(double));
            UserBreakdownDataTable.Columns.Add("Type");
            if (String.IsNullOrEmpty(sProjectId))
            {
                return false;
            }
            if (OvertimeDay.Year < 1970)
            {
                return false;
            }

            TaskSet TsSet = new TaskSet(GlobalVars);
            // The cheap summed-duration query rejects a project-day with no time before any rows
            // are loaded.
            if (TsSet.QueryTotalByDbColumn("Tasks.Duration", 
                OvertimeDay.Date, OvertimeDay.Date.AddDays(1), "", sProjectId,"", "", "", "", "") <= 0)
            {
                return false;
            }

            TaskSet Tasks = new TaskSet(GlobalVars);
            Tasks.sDbOrderBy = "Tasks.StartTime";
            Tasks.bOrderByAscending = true;

            string sWhere = Tasks.BuildQueryByValuesWhereClause(
                OvertimeDay.Date, OvertimeDay.Date.AddDays(1), "", sProjectId, "", "", "", "", "");
            string sFilter = "SELECT GUID, UserID FROM Tasks WHERE " + sWhere + " ORDER BY StartTime ASC";

            if (Tasks.QuerySql(sFilter) == 0)
            {
                return false;
            }
            if (Tasks.Tables == null)
            {
                return false;
            }
            DataTable dt = Tasks.Tables[Tasks.sDbTable];
            if (dt == null)
            {
                return false;
            }

            // Collects distinct user ids in first-seen order, dropping users that cannot be loaded
            // or that fail the display filter.
            List<string> UserIds = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                string sUserId = row["UserID"].ToString();
                if (String.IsNullOrEmpty(sUserId))
                {
                    continue;
                }
                UserSet User = GetUserSet(sUserId, false);
                if (User == null)
                {
                    continue;
                }
                string sUser = User.GetName();
                if (!User.IsUserInFilterChoices(DisplayOptions))
                {
                    continue;
                }
                if (UserIds.IndexOf(sUserId) < 0)
                {
                    UserIds.Add(sUserId);
                }
            }

            foreach (string sUserId in UserIds)
            {
                UserSet User = GetUserSet(sUserId, false);
                if (User == null)
                {
                    continue;
                }
                string sUser = User.GetName();

                double dRowRTHrs = 0;
                double dRowOTHrs = 0;
                double dRowDTHrs = 0;
                string sRowResultNames = "";
                string sRowResultCodes = "";
                DataTable SubBreakdown = null;
                // The user's whole day is classified, tasks on other projects included, because a
                // task's overtime share depends on where it falls in that user's day.
                if (!GetOvertimeByUserAndDay(DisplayOptions, sUserId, OvertimeDay,
                    out dRowRTHrs, out dRowOTHrs, out dRowDTHrs, out sRowResultNames, out sRowResultCodes, out SubBreakdown))
                {
                    continue;
                }
                if (SubBreakdown == null)
                {
                    continue;
                }

                // Only the breakdown rows for this project are used. Each has one Type code,
                // turned back into a result type to choose which total it adds to.
                string sSubFilter = "GUID = '" + sProjectId + "'";
                DataRow[] SubRows = SubBreakdown.Select(sSubFilter);
                if (SubRows == null || SubRows.Length == 0)
                {
                    continue;
                }
                foreach (DataRow dr in SubRows)
                {
                    string sCode = dr["Type"].ToString();
                    if (String.IsNullOrEmpty(sCode))
                    {
                        continue;
                    }
                    int nResultType = TwoCharCodeToType(sCode);
                    bool bRtRow = nResultType == (int)OvertimeResultType.RegularTime;
                    bool bOtRow = nResultType == (int)OvertimeResultType.Overtime;
                    bool bDtRow = nResultType == (int)OvertimeResultType.DoubleTime;

                    double dHours = Globals.StringToDouble(dr["Hours"]);
                    if (dHours <= 0)
                    {
                        continue;
                    }
                    if (bRtRow)
                    {
                        dRTHrs += dHours;
                    }
                    else if (bOtRow)
                    {
                        dOTHrs += dHours;
                    }
                    else if (bDtRow)
                    {
                        dDTHrs += dHours;
                    }

                    // Rows are merged per user and type code, so a user has at most three rows
                    // here, one each for RT, OT and DT.
                    bool bCreatedNew = false;
                    DataRow dr2 = null;
                    string sFil = "GUID = '" + sUserId + "' AND Type = '" + sCode + "'";
                    DataRow[] Rows = UserBreakdownDataTable.Select(sFil);
                    if (Rows != null && Rows.Length > 0)
                    {
                        dr2 = Rows[0];
                    }
                    else
                    {
                        dr2 = UserBreakdownDataTable.NewRow();
                        bCreatedNew = true;
                    }

                    double dExisting = Globals.StringToDouble(dr2["Hours"].ToString());
                    dr2["GUID"] = sUserId;
                    dr2["User"] = sUser;
                    dr2["Hours"] = dExisting + dHours;
                    dr2["Type"] = sCode;
                    if (bCreatedNew)
                    {
                        UserBreakdownDataTable.Rows.Add(dr2);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Tests bit iDayOfWeek of the stored DaysMap directly; for example, map 34 with index 5
        /// gives true. Callers must already use the map's day numbering, where Monday is 1 and
        /// Sunday is 7.
        /// </summary>
        public bool GetDayOfWeek(int iDayOfWeek)
        {
            return ((GetValueAsInt("DaysMap") >> iDayOfWeek) & 1 & 1) == 1;
        }

        /// <summary>
        /// Translates a System.DayOfWeek number, where Sunday is 0, into the map's numbering, where
        /// Sunday is 7, and then tests the loaded row's map.
        /// </summary>
        private bool IsDayInDaysMap(int iDayOfWeek)
        {
            if (iDayOfWeek == 0)
            {
                iDayOfWeek = 7;
            }
            return GetDayOfWeek(iDayOfWeek);
        }

        /// <summary>
        /// Same test against a given map. For example, map 34 (bits 1 and 5) gives true for Friday
        /// (5) and false for Sunday, which becomes 7. Bit 0 is never tested.
        /// </summary>
        private bool IsDayInDaysMap(int nDaysMap, DayOfWeek nFindDayOfWeek)
        {
            int nDayOfWeek = (int)nFindDayOfWeek;
            if (nDayOfWeek == 0)
            {
                nDayOfWeek = 7;
            }
            return ((nDaysMap >> nDayOfWeek) & 1) != 0;
        }
        
        /// <summary>
        /// Produces seven checkable items from Monday to Sunday, with values 1 to 7 that match the
        /// map's bit numbers. Stepping forward from today to a Monday only supplies the day names
        /// in that order; the actual dates are not used.
        /// </summary>
        public List<TreeListItem> GetDaysMapItemList()
        {
            int nDaysMap = Globals.StringToLong(GetValue("DaysMap"));
            List<TreeListItem> list = new List<TreeListItem>();
            DateTime dt = DateTime.Now;
            while (dt.DayOfWeek != DayOfWeek.Monday)
            {
                dt = dt.AddDays(1);
            }

            for (int i = 1; i <= 7; i++)
            {
                bool b = IsDayInDaysMap(nDaysMap, dt.DayOfWeek);
                TreeListItem item = new TreeListItem(dt.DayOfWeek.ToString(), i);
                item.Checked = b;
                item.Image = Images.GetImageStatic(Images.CALENDAR_ENABLED);
                list.Add(item);
                dt = dt.AddDays(1);
            }
            return list;
        }

        /// <summary>
        /// Summary text for the Days cell. Map 34 gives "Mon, Fri". A map of 0, or one with all
        /// seven days set, gives "Every day", matching how GetDailyRuleRanges treats 0.
        /// </summary>
        public CheckListProperty GetDaysMapCheckList()
        {
            int nDaysMap = Globals.StringToLong(GetValue("DaysMap"));
            List<TreeListItem> list = GetDaysMapItemList();
            bool b = true;
            string s = "";
            if (nDaysMap != 0)
            {
                foreach (TreeListItem item in list)
                {
                    if (item.Checked)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            s += ", ";
                        }
                        string s2 = item.Text;
                        if (s2.Length > 3)
                        {
                            s2 = s2.Substring(0, 3);
                        }
                        s += s2;
                    }
                    else
                    {
                        b = false;
                    }
                }
            }
            if (b)
            {
                s = "Every day";
            }
            return new CheckListProperty("Select days below", s, list);
        }

        /// <summary>
        /// Accepts a CheckListProperty, a raw item list, or a string such as "CSV_VALUE:1,5", whose
        /// ids are the item values 1 to 7. Each resulting item then sets or clears its own bit.
        /// Unchecking every day leaves the map at 0, which the rest of the class treats as every
        /// day.
        /// </summary>
        public void SetDaysMapCheckList(object obj)
        {
            bool b = false;
            if (obj is string)
            {
                obj = ((String)obj).Replace("CSV_VALUE:", "");
                b = true;
            }
            List<TreeListItem> list = null;
            if (obj is CheckListProperty)
            {
                list = ((CheckListProperty)obj).Items;
            }
            if (obj is List<TreeListItem>)
            {
                list = (obj as List<TreeListItem>);
            }
            if (b)
            {
				list = GetDaysMapItemList();
                TreeListItem.UncheckAllItems(list);
                string[] ids = ((string)obj).Split(',');
                foreach (string id in ids)
                {
                    TreeListItem item = TreeListItem.FindItemByValue(list, id);
                    if (item != null)
                    {
                        item.Checked = true;
                    }
                }
            }
            if (list == null || list.Count == 0)
            {
                return;
            }
            foreach (TreeListItem item in list)
            {
                int nType = item.IntValue;
                bool bIsChecked = item.Checked;
                CheckDayMap(nType, bIsChecked);
            }
        }
        /// <summary>
        /// Reads, changes and writes DaysMap once per day. Each call therefore builds on the
        /// previous one when SetDaysMapCheckList walks the seven items.
        /// </summary>
        private void CheckDayMap(int nDay, bool bChecked)
        {
            int nDaysMap = Globals.StringToLong(GetValue("DaysMap"));

            CheckDayMap(ref nDaysMap, nDay, bChecked);
            
            SetValue("DaysMap", nDaysMap);

            return;
        }

        /// <summary>
        /// Sets or clears one bit; for example, checking day 5 on map 2 gives 2 | 32 = 34.
        /// </summary>
        private void CheckDayMap(ref int nDaysMap, int nDay, bool bChecked)
        {
            int nCalcDay = nDay;
            if (bChecked)
            {
                nDaysMap = nDaysMap | (1 << nCalcDay);
            }
            else
            {
                nDaysMap = nDaysMap & ~(1 << nCalcDay);
            }
            return;
        }

        /// <summary>
        /// The grid lists rules by TestOrder, ascending, which is the sequence named by the Order
        /// property.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns columns = base.InitializeGridColumns(Options);
            columns.sSortDbColumn = "Overtime.TestOrder";
            columns.bSortAscending = true;
            return columns;
        }

        /// <summary>
        /// The Days and Assigned users columns show computed text, not a single database column, so
        /// sorting by them is turned off.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> all = CreateGridColumnsFromPropertyDescriptors();
            GridColumn col = FindGridColumnByDbName(all, "DaysMap_Property");
            if (col != null)
            {
                col.bCanSortBy = false;
            }
            GridColumn col2 = FindGridColumnByDbName(all, "Assign_Property");
            if (col2 != null)
            {
                col2.bCanSortBy = false;
            }

            return all;
        }

        /// <summary>
        /// Adds name, method, both multipliers and history to whatever the base class shows by
        /// default.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> show = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, show, "Overtime.[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, show, "Method_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, show, "RemSalaryMult");
            FindAndAddGridColumnByDbColumn(AllGridColumns, show, "RemClientMult");
            FindAndAddGridColumnByDbColumn(AllGridColumns, show, "History_Property");
            return show;
        }

        /// <summary>
        /// Clears any auto-filter and filters only on the Created date range.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";
            DisplayOptions.sAutoFilter = "";
            DisplayOptions.AddDateRangeWhereClause(
                DisplayOptions.GetFilterValue("Created"), "Overtime.Created", ref sWhere);
            return sWhere;
        }

        /// <summary>
        /// Builds the context menu for the selected rule, with rename, delete and duplicate
        /// prompts, followed by the base class's items after a separator. A set with no loaded
        /// record gets an empty menu.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> list = new List<MenuCmdItem>();
            if (!HasRecord())
            {
                return list;
            }
            bool bRecordSetIsOvertime = SelectedRecordset != null ? SelectedRecordset.sDbTable.ToLower() == "overtime" : false;
            MenuCmdItem parent = new MenuCmdItem("Overtime rules: " + GetName(), Images.RECORD_OVERTIME_ENABLED, SelectedRecordset, this);
            parent.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            parent.Items.Add(new MenuCmdItem("New overtime rule", Images.ADD, this, typeof(OvertimeSet)));
            parent.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue(
                "Rename rule",
                "Enter a new name to proceed.",
                GetName(), false)));
            parent.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation(
                "Delete rule",
                string.Format("Are you sure you want to delete the rule?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName())
                )));
            parent.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue(
                "Duplicate rule",
                    "Are you sure you want to duplicate this rule?\r\nEnter a new name to proceed.",
                    GetName() + " - Copy", false)));
            list.Add(parent);
            List<MenuCmdItem> rest = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (rest != null && rest.Count > 0)
            {
                list.Add(new MenuCmdItem("-"));
                list.AddRange(rest);
            }
            return list;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem>
            {
                new MenuCmdItem("New overtime rule", Images.ADD, this, typeof(OvertimeSet))
            };
        }

        /// <summary>
        /// sNewRecordId starts as the current record's GUID. Duplicate replaces it with the copy's
        /// GUID, or "" on failure. Rename and Duplicate fall back to the current name when the
        /// prompt returned nothing; for Rename, that makes RenameAndUpdate a no-op. Any other
        /// command goes to the base class.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

            string sRecordId = GetGUID();
            string sName = GetName();
            string sUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";

            switch (sMenuText)
            {
                case "Duplicate":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered &&
                        !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sName = MenuCmdItem.Prompt.sValue;
                    }
                    sNewRecordId = Duplicate(sRecordId, sName);
                    return;
                case "Rename":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered &&
                        !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sName = MenuCmdItem.Prompt.sValue;
                    }
                    RenameAndUpdate(sName);
                    return;
            }
            // default
            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        /// <summary>
        /// Property names ending in "_Property" have no column of their own; each returns an editor
        /// object built from the stored value.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "Method_Property":
                    return new TreeListItem(GetMethodAsText(), GetValue("Method"));
                case "DaysMap_Property":
                    return GetDaysMapCheckList();
                case "ResultType_Property":
                    return new TreeListItem(GetResultTypeAsText(), GetValue("ResultType"));
                case "History_Property":
                    return new MultilineRecordsetTextProperty(this, "History");
            }
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        /// <summary>
        /// Routes edits of those computed properties back to the matching setters. All other
        /// columns are written by the base class.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Method_Property":
                    SetMethodUpdate(obj);
                    break;
                case "DaysMap_Property":
                    SetDaysMapCheckList(obj);
                    break;
                case "ResultType_Property":
                    SetResultType(obj);
                    break;
                case "History_Property":
                    SetHistory(obj);
                    break;
                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        /// <summary>
        /// The default branch serves fields elsewhere that pick a rule. Inserting twice at index 0
        /// puts the group-default entry ("") first and the no-overtime entry ("0") second, ahead of
        /// the rules listed by folder.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(
            string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "Method_Property":
                    return GetMethodChoices();
                case "ResultType_Property":
                    return GetResultTypeChoices();
                default:
                    List<TreeListItem> al = BuildArrayListByFolder();
                    al.Insert(0, new TreeListItem(NOOVERTIME, "0", Images.GetImageStatic(Images.DELETE), 0));
                    al.Insert(0, new TreeListItem(USEGROUPDEFAULT, "", Images.GetImageStatic(Images.RECORD_USER_WORKGROUP), 0));
                    return new TypeConverter.StandardValuesCollection(al);
            }
        }

        /// <summary>
        /// Read-only flags follow the stored method, so they reflect the value loaded when the
        /// descriptors are built. Days can be edited only for daily rules. Weekly hours can be
        /// edited only for the specified-limit weekly rule, since the schedule variant takes its
        /// limit from the schedule.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> d = base.GetPropertyDescriptors();
            int nMethod = GetMethod();
            bool bIsWeeklyExceedSpec = nMethod == (int)OvertimeMethod.WeeklyHoursExceedSpecifiedLimit;
            bool bIsDailyRule = nMethod == (int)OvertimeMethod.DailyHoursExceedEmployeeSchedule ||
                nMethod == (int)OvertimeMethod.DailyHoursExceedSpecifiedLimit;
            bool bIsWeeklyRule = nMethod == (int)OvertimeMethod.WeeklyHoursExceedEmployeeSchedule || 
                nMethod == (int)OvertimeMethod.WeeklyHoursExceedSpecifiedLimit;
            bool bIsHolidayRule = nMethod == (int)OvertimeMethod.HolidayHours;

            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Name",
                "Name",
                new Attribute[] {
					new CategorySorterAttribute("Name and Description", 1, 5),
					new DescriptionAttribute("Overtime rule name"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Description",
                "Description",
                new Attribute[] {
					new CategorySorterAttribute("Name and Description", 1, 5),
					new DescriptionAttribute("Overtime rule details"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Order",
                "TestOrder",
                new Attribute[] {
					new CategorySorterAttribute("Name and Description", 1, 5),
					new DescriptionAttribute("Test for overtime in this sequence order"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(3) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Assigned users",
                "Assign_Property",
                new Attribute[] {
					new CategorySorterAttribute("Name and Description", 1, 5),
					new DescriptionAttribute("Users with this overtime policy"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(4) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Method",
                "Method_Property",
                new Attribute[] {
					new CategorySorterAttribute("Conditions", 2, 5),
					new DescriptionAttribute("How is overtime calculated"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Days",
                "DaysMap_Property",
                new Attribute[] {
					new CategorySorterAttribute("Conditions", 2, 5),
					new DescriptionAttribute("Calculate on these days only"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2),
					new ReadOnlyAttribute(!bIsDailyRule) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Weekly hours",
                "WeeklyHrs",
                new Attribute[] {
					new CategorySorterAttribute("Conditions", 2, 5),
					new DescriptionAttribute("Calculate overtime when weekly hours exceed this"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(3),
					new FormattedDoubleFormatString("F2"),
					new ReadOnlyAttribute(!bIsWeeklyExceedSpec),
					 new TypeConverterAttribute(typeof(FormattedDoubleConverter)) }));
            // The two daily bounds apply to daily and holiday rules. GetDailyRuleRanges reads them
            // as the range start, exclusive, and end, inclusive, with 24 or more treated as
            // open-ended.
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Daily > hours",
                "DailyGtHrs",
                new Attribute[] {
					new CategorySorterAttribute("Conditions", 2, 5),
					new DescriptionAttribute("Calculate overtime when daily hours are greater-than this"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(10),
					new FormattedDoubleFormatString("F2"),
					new ReadOnlyAttribute(!bIsDailyRule && !bIsHolidayRule),
					 new TypeConverterAttribute(typeof(FormattedDoubleConverter)) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Daily <= hours",
                "DailyLtEqHrs",
                new Attribute[] {
					new CategorySorterAttribute("Conditions", 2, 5),
					new DescriptionAttribute("Calculate overtime when daily hours are less-than or equal to this"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(11),
					new FormattedDoubleFormatString("F2"),
					new ReadOnlyAttribute(!bIsDailyRule && !bIsHolidayRule),
					 new TypeConverterAttribute(typeof(FormattedDoubleConverter)) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Salary multiplier",
                "RemSalaryMult",
                new Attribute[] {
					new CategorySorterAttribute("Multiply rates", 3, 5),
					new DescriptionAttribute("Multiple salary rate by this value"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
					new FormattedDoubleFormatString("F5"),
					 new TypeConverterAttribute(typeof(FormattedDoubleConverter)) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Client multiplier",
                "RemClientMult",
                new Attribute[] {
					new CategorySorterAttribute("Multiply rates", 3, 5),
					new DescriptionAttribute("Multiple client rate by this value"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2),
					new FormattedDoubleFormatString("F5"),
					 new TypeConverterAttribute(typeof(FormattedDoubleConverter)) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Result type",
                "ResultType_Property",
                new Attribute[] {
					new CategorySorterAttribute("Results", 4, 5),
					new DescriptionAttribute("Type of overtime rule"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Result code",
                "ResultCode",
                new Attribute[] {
					new CategorySorterAttribute("Results", 4, 5),
					new DescriptionAttribute("Code associated with this overtime rule"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Continue rules",
                "ContinueRules",
                new Attribute[] {
					new CategorySorterAttribute("Results", 4, 5),
					new DescriptionAttribute("Continue processing rules if this one meets conditions"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(3),
					 new ColumnValueTypeAttribute(typeof(System.Boolean)),
					 new TypeConverterAttribute(typeof(YesNoConverter)) }));
            d.Add(new RecordsetPropertyDescriptor(
                this,
                "Last update",
                "LastUpdate",
                new Attribute[] {
					new CategorySorterAttribute("History", 5, 5),
					new DescriptionAttribute("The last time this rule was used"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(1),
					new ReadOnlyAttribute(true)}));

            d.Add(new RecordsetPropertyDescriptor(
                this,
                "History",
                "History_Property",
                new Attribute[] {
					new CategorySorterAttribute("History", 5, 5),
					new DescriptionAttribute("When this rule was last used"),
					new BrowsableAttribute(true),
					new PropertyOrderAttribute(2)}));

            return d;
        }

        /// <summary>
        /// One rule row decoded for calculation. Multipliers default to 1 as in ReadOvertimeRules,
        /// and bContinueRules decides whether later rules may still add ranges.
        /// </summary>
        private class OvertimeRuleValues
        {
            public int nMethod;
            public int nDaysMap;
            public double dDailyGtHrs;
            public double dDailyLtEqHrs;
            public double dWeeklyHrs;
            public double dSalaryMult = 1;
            public double dClientMult = 1;
            public int nResultType;
            public bool bContinueRules;
            public string sId;
            public string sName;
            public string sResultCode;
        }
        /// <summary>
        /// One interval on the cumulative hour axis, carrying the result type and rule details
        /// recorded for the hours inside it. dEnd may be double.MaxValue for open-ended rules.
        /// </summary>
        private class OvertimeHourRange
        {
            public double dStart;
            public double dEnd;
            public int nResultType;
            public string sRuleName;
            public string sResultCode;
            public double dSalaryMult = 1;
            public double dClientMult = 1;
        }

        /// <summary>
        /// One timelog in a week calculation. Hours is created per instance and is shared with the
        /// cache entry's TimelogHours map.
        /// </summary>
        private class OvertimeTimelogValues
        {
            public string sTimelogId;
            public DateTime StartTime;
            public OvertimeTimelogHours Hours = new OvertimeTimelogHours();
        }
    }
}
