/*
 * Manages time-off policy records, one per employee and reason. Each record holds an hour balance
 * plus the rules that grow and trim it, and is persisted through OleDb commands bound to the
 * inherited data adapter. Hour quantities live in integer columns as whole seconds, and every hour
 * getter and setter converts between seconds and hours. AccrueHours is the core: it finds the last
 * run date, counts earning periods or compensatory time since then, applies the reset and the cap,
 * then writes the balance, the run stamp and an audit line into Notes before saving.
 * RunInThreadTimeOffAccruals drives it for every policy, and static deferral fields shared by all
 * instances let a run stop at a chosen end date. The remaining members wire the record into
 * filters, menus, grids and the property editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Net.NetworkInformation;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Threading;
using System.ComponentModel;

namespace cysafen
{
    /// <summary>
    /// Wraps a filled TimeOffPolicies table and reads and writes its fields through the inherited
    /// GetValue and SetValue. The hour columns hold seconds, so always go through the hour getters
    /// and setters rather than writing those cells directly.
    /// </summary>
    public class TimeOffPolicySet : BaseDataSet
    {
        /// <summary>
        /// Filter node labels reused from Filter. NODE_CREATED is also the key whose date-range
        /// value BuildWhereClause reads.
        /// </summary>
        private const string NODE_DATE_RANGE = Filter.DATES;
        private const string NODE_CREATED = Filter.CREATED;

        /// <summary>
        /// Sets the display metadata and builds the four adapter commands. OleDb binds parameters
        /// by position, so each Parameters.Add sequence must keep the exact order of the ? marks in
        /// its SQL text. The first argument is only a label, and the last argument names the source
        /// column in the DataTable.
        /// </summary>
        public TimeOffPolicySet(GlobalVars gv) : base(gv)
        {
            sDbTable = "TimeOffPolicies";
            sDbNameColumn = "";
            sImageName = Images.RECORD_TIMEOFFPOLICY_ENABLED;
            sDisplayName = "Time Off Policy";
            sDisplayNamePlural = "Time Off Policies";
            sDisplayDesc = "Time off accrual rules";
            // Keeps rows ordered by employee and then by reason, the same order as the default
            // SELECT below.
            sDbOrderBy = "TimeOffPolicies.UserID, TimeOffPolicies.ReasonID";

            bUIActionPropertiesRequiresAdmin = true;
            nUIActionPropertiesRequiresRight = UserSet.UR_VIEW_TO;

            InterestedTypes = new List<Type> { typeof(TimeOffSet), typeof(TimeOffReasonSet), typeof(UserSet) };

            // Specify a SELECT query, CommandType (text[default], StoredProcedure), and the connection to use
            SelectCommand = new OleDbCommand(
                "SELECT * FROM TimeOffPolicies ORDER BY UserID, ReasonID",
                Connection
            );
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;


            // UPDATE Command
            UpdateCommand = new OleDbCommand("UPDATE TimeOffPolicies SET Modified = ?, LastUpdate = ?, LastDeferredUpdate = ?, UserID = ?, ReasonID = ?, AvailableHours = ?, EarnHours = ?, EarnPeriod = ?, ResetAt = ?, CarryOverHours = ?, AccrueDay = ?, AccrueDay2 = ?, DateOfHire = ?, DoNotExceed = ?, Overdraft = ?, Notes = ? WHERE (GUID = ?)", Connection);
            // Seventeen parameters: the sixteen SET columns in order, then GUID for the WHERE.
            // Created is not in the list, so an update never changes the creation time. The hour
            // columns are OleDbType.Integer because they hold whole seconds, not hours.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("LastUpdate", OleDbType.DBTimeStamp, 8, "LastUpdate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("LastDeferredUpdate", OleDbType.DBTimeStamp, 8, "LastDeferredUpdate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ReasonID", OleDbType.VarWChar, 255, "ReasonID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AvailableHours", OleDbType.Integer, 4, "AvailableHours"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EarnHours", OleDbType.Integer, 4, "EarnHours"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EarnPeriod", OleDbType.Integer, 4, "EarnPeriod"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ResetAt", OleDbType.Integer, 4, "ResetAt"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CarryOverHours", OleDbType.Integer, 4, "CarryOverHours"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AccrueDay", OleDbType.Integer, 4, "AccrueDay"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AccrueDay2", OleDbType.Integer, 4, "AccrueDay2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DateOfHire", OleDbType.DBTimeStamp, 8, "DateOfHire"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DoNotExceed", OleDbType.Integer, 4, "DoNotExceed"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Overdraft", OleDbType.Integer, 4, "Overdraft"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Notes", OleDbType.VarWChar, 1073741823, "Notes"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // INSERT Command
            InsertCommand = new OleDbCommand("INSERT INTO TimeOffPolicies ([GUID], [Created], [Modified], [LastUpdate], [LastDeferredUpdate], [UserID], [ReasonID], [AvailableHours], [EarnHours], [EarnPeriod], [ResetAt], [CarryOverHours], [AccrueDay], [AccrueDay2], [DateOfHire], [DoNotExceed], [Overdraft], [Notes]) " +
                                            "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            // Eighteen parameters match the eighteen bracketed columns and ? marks one for one. A
            // new column must go in at the same position in the column list, the VALUES list and
            // here.
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("LastUpdate", OleDbType.DBTimeStamp, 8, "LastUpdate"));
            InsertCommand.Parameters.Add(new OleDbParameter("LastDeferredUpdate", OleDbType.DBTimeStamp, 8, "LastDeferredUpdate"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ReasonID", OleDbType.VarWChar, 255, "ReasonID"));
            InsertCommand.Parameters.Add(new OleDbParameter("AvailableHours", OleDbType.Integer, 4, "AvailableHours"));
            InsertCommand.Parameters.Add(new OleDbParameter("EarnHours", OleDbType.Integer, 4, "EarnHours"));
            InsertCommand.Parameters.Add(new OleDbParameter("EarnPeriod", OleDbType.Integer, 4, "EarnPeriod"));
            InsertCommand.Parameters.Add(new OleDbParameter("ResetAt", OleDbType.Integer, 4, "ResetAt"));
            InsertCommand.Parameters.Add(new OleDbParameter("CarryOverHours", OleDbType.Integer, 4, "CarryOverHours"));
            InsertCommand.Parameters.Add(new OleDbParameter("AccrueDay", OleDbType.Integer, 4, "AccrueDay"));
            InsertCommand.Parameters.Add(new OleDbParameter("AccrueDay2", OleDbType.Integer, 4, "AccrueDay2"));
            InsertCommand.Parameters.Add(new OleDbParameter("DateOfHire", OleDbType.DBTimeStamp, 8, "DateOfHire"));
            InsertCommand.Parameters.Add(new OleDbParameter("DoNotExceed", OleDbType.Integer, 4, "DoNotExceed"));
            InsertCommand.Parameters.Add(new OleDbParameter("Overdraft", OleDbType.Integer, 4, "Overdraft"));
            InsertCommand.Parameters.Add(new OleDbParameter("Notes", OleDbType.VarWChar, 1073741823, "Notes"));

            // DELETE Command
            DeleteCommand = new OleDbCommand("DELETE FROM TimeOffPolicies WHERE ([GUID] = ?)", Connection);
            // A row is deleted by its GUID alone.
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Bind the OleDbCommands to the DataAdapter to perform the CRUD operations
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// While true, AccrueHours returns false and changes nothing, unless bDeferAccrueNow is
        /// also true. The field is static, so the setting applies to every instance and thread at
        /// once.
        /// </summary>
        public static bool bDeferTimeOffAccruals = false;
        /// <summary>
        /// Lets a run go ahead while deferral is on. RunInThreadTimeOffAccruals clears it in its
        /// finally block, so it holds for one pass only.
        /// </summary>
        public static bool bDeferAccrueNow = false;
        /// <summary>
        /// Counts as set only when its year is after 1970; the default DateTime has year 1. When
        /// set, AccrueHours caps its clock at this date and reads LastDeferredUpdate.
        /// RunInThreadTimeOffAccruals resets it after every run.
        /// </summary>
        public static DateTime DeferTimeOffEndDate; // a last update check in the future, for doing deferred accruals

        /// <summary>
        /// The same text the AsString getters return when a value does not apply to the current
        /// settings.
        /// </summary>
        public static string NOT_APPLICABLE = "NA";

        /// <summary>
        /// Returns a new, separate set that shares this instance's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new TimeOffPolicySet(GlobalVars);
        }

        /// <summary>
        /// Defaults for a new row: zero in each hour column and each code column, and null for
        /// LastUpdate and DateOfHire. In the translation tables, code 0 is the Not set entry for
        /// both EarnPeriod and ResetAt.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow["LastUpdate"] = DBNull.Value;
            NewRow["DateOfHire"] = DBNull.Value;
            NewRow["AvailableHours"] = "0";
            NewRow["EarnHours"] = "0";
            NewRow["EarnPeriod"] = "0";
            NewRow["ResetAt"] = "0";
            NewRow["CarryOverHours"] = "0";
            NewRow["AccrueDay"] = "0";
            NewRow["DoNotExceed"] = "0";
            NewRow["Overdraft"] = "0";
        }

        /// <summary>
        /// Loads the policy for one employee and reason and returns its GUID, or empty text when no
        /// table results. Both the set's SelectCommand and the adapter's select command are
        /// replaced with the filtered one, so this instance then holds only the matching rows. A
        /// null ID is sent as an empty string.
        /// </summary>
        public string QueryEmployeeReasonPolicy(string sEmployeeId, string sReasonId)
        {
            string sWhereClause = "";
            sWhereClause += "UserID = ?";
            sWhereClause += " AND ";
            sWhereClause += "ReasonID = ?";

            // The WHERE text holds only ? placeholders; the two IDs travel as parameters, never
            // inside the SQL string.
            SelectCommand = new OleDbCommand("SELECT * FROM TimeOffPolicies WHERE " + sWhereClause, Connection);
            // The parameters are positional: UserID must be added before ReasonID to line up with
            // the two ? marks.
            SelectCommand.Parameters.AddWithValue("UserID", sEmployeeId ?? "");
            SelectCommand.Parameters.AddWithValue("ReasonID", sReasonId ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            // Empty text here means no policy. AddTimeToPolicy checks for exactly that before
            // touching any balance.
            if (Tables[sDbTable] == null)
            {
                return "";
            }

            return GetValue("GUID");
        }

        public string GetEmployeeId()
        {
            return GetValue("UserID");
        }

        /// <summary>
        /// Resolves the stored UserID to a name through GetUserSet. An ID with no matching user
        /// gives an empty string, not null.
        /// </summary>
        public string GetEmployeeName()
        {
            string sUserId = GetValue("UserID");
            UserSet us = GetUserSet(sUserId);
            if (us != null)
            {
                return us.GetName();
            }
            return "";
        }

        public string GetReasonId()
        {
            return GetValue("ReasonID");
        }

        /// <summary>
        /// Resolves ReasonID to the reason's name, or empty text when GetTimeOffReasonSet finds
        /// nothing.
        /// </summary>
        public string GetReasonName()
        {
            string sReasonId = GetValue("ReasonID");
            TimeOffReasonSet tors = GetTimeOffReasonSet(sReasonId);
            if (tors != null)
            {
                return tors.GetName();
            }
            return "";
        }

        /// <summary>
        /// Accepts a TreeListItem from the combo box, whose Value is the ID, or a typed string. Any
        /// other non-null object keeps the current ID as the candidate and runs it through the same
        /// checks. Empty text or the No items filler clears the field. Any other value must verify
        /// as a user ID, or resolve to one through QueryByNameOrId, so typing a name also works. If
        /// neither verifies, the field is left unchanged and no error is raised.
        /// </summary>
        public void SetUserId(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sUserId = GetValue("UserId");
            if (obj is TreeListItem)
            {
                sUserId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sUserId = (string)obj;
            }

            if (sUserId == sNoItems) // If filler "No items" was selected
                sUserId = "";

            if (string.IsNullOrEmpty(sUserId))
            {
                SetValue("UserId", sUserId);
                return;
            }

            // The text is tried as an exact ID first, then looked up by name or ID in a fresh
            // UserSet. The resolved value must pass VerifyUserId again before it is stored.
            UserSet uu = new UserSet(GlobalVars);
            if (!uu.VerifyUserId(sUserId))
            {
                uu = new UserSet(GlobalVars);
                sUserId = uu.QueryByNameOrId(sUserId);
                if (!uu.VerifyUserId(sUserId))
                {
                    return;
                }
            }

            SetValue("UserId", sUserId);
        }

        /// <summary>
        /// Runs SetUserId, then compares the old and new IDs with the case ignored.
        /// </summary>
        public void SetUserIdUpdate(object obj)
        {
            string sOldUserId = GetValue("UserId");
            SetUserId(obj);
            string sUserId = GetValue("UserId");

            if (String.Compare(sOldUserId, sUserId, true) != 0) // if it changed
            {
                UserSet uu = GetUserSet(sUserId);
            }
        }

        /// <summary>
        /// Follows the same rules as SetUserId, applied to time-off reasons. Input is a
        /// TreeListItem or a string, No items clears the field, and a reason ID or name that cannot
        /// be verified leaves the field unchanged.
        /// </summary>
        public void SetReasonId(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sReasonId = GetValue("ReasonId");
            if (obj is TreeListItem)
            {
                sReasonId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sReasonId = (string)obj;
            }

            if (sReasonId == sNoItems) // If filler "No items" was selected
                sReasonId = "";

            if (string.IsNullOrEmpty(sReasonId))
            {
                SetValue("ReasonId", sReasonId);
                return;
            }

            // The text is tried as a reason ID first, then resolved by name or ID in a fresh
            // TimeOffReasonSet. It is re-verified before being stored.
            TimeOffReasonSet uu = new TimeOffReasonSet(GlobalVars);
            if (!uu.VerifyReasonId(sReasonId))
            {
                uu = new TimeOffReasonSet(GlobalVars);
                sReasonId = uu.QueryByNameOrId(sReasonId);
                if (!uu.VerifyReasonId(sReasonId))
                {
                    return;
                }
            }

            SetValue("ReasonId", sReasonId);
        }

        /// <summary>
        /// Runs SetReasonId, then compares the old and new reason IDs with the case ignored.
        /// </summary>
        public void SetReasonIdUpdate(object obj)
        {
            string sOldReasonId = GetValue("ReasonId");
            SetReasonId(obj);
            string sReasonId = GetValue("ReasonId");

            if (String.Compare(sOldReasonId, sReasonId, true) != 0) // if it changed
            {
                TimeOffReasonSet uu = GetTimeOffReasonSet(sReasonId);
            }
        }

        /// <summary>
        /// Two decimals: a stored 27000 seconds shows as 7.50.
        /// </summary>
        public string GetAvailableHoursAsString()
        {
            double dHours = GetAvailableHours();
            return dHours.ToString("F2");
        }

        /// <summary>
        /// The stored value is whole seconds, and dividing by 3600.0 gives fractional hours; for
        /// example, 5400 gives 1.5.
        /// </summary>
        public double GetAvailableHours()
        {
            double dHours = Globals.StringToDouble(GetValue("AvailableHours")) / 3600.0;
            return dHours;
        }

        /// <summary>
        /// Produces the same text as GetAvailableHoursAsString.
        /// </summary>
        public string GetActualWorkAsText()
        {
            double dHours = GetAvailableHours();
            return dHours.ToString("F2");
        }



        /// <summary>
        /// Converts hours to whole seconds, rounded to the nearest second: 1.2345 hours is 4444.2
        /// seconds, stored as 4444, which reads back as about 1.23444 hours. The value passes
        /// through int, so it must stay within int range, roughly 596,523 hours. Only the cell
        /// changes; saving is left to the caller.
        /// </summary>
        public void SetAvailableHoursNoUpdate(double dHours)
        {
            int iHours = (int)Math.Round(dHours * 3600.0);
            SetValue("AvailableHours", (long)iHours);
        }

        /// <summary>
        /// Accepts a boxed double, or a string parsed by StringToDouble. Any other type, including
        /// a boxed int or null, is ignored.
        /// </summary>
        public void SetAvailableHoursUpdate(object obj)
        {
            if (obj is double)
            {
                SetAvailableHoursUpdate((double)obj);
            }
            else if (obj is string)
            {
                double dHours = Globals.StringToDouble(obj);
                SetAvailableHoursUpdate(dHours);
            }
        }

        /// <summary>
        /// Routes to SetAvailableHoursNoUpdate, so the row changes but is not saved here.
        /// </summary>
        public void SetAvailableHoursUpdate(double dHours)
        {
            double dOldHours = GetAvailableHours();

            SetAvailableHoursNoUpdate(dHours);

            double dNewHours = GetAvailableHours();
        }

        /// <summary>
        /// Compensatory codes 5, 6, 7, 9, 10 and 11 earn from worked hours rather than a fixed
        /// amount, so this field shows NA for them. Code 13 still shows a number because
        /// GetPeriodCompTime uses this field as its rate.
        /// </summary>
        public string GetEarnHoursAsString()
        {
            int nPeriod = GetEarnPeriod();
            if (nPeriod == 5 || nPeriod == 6 || nPeriod == 7 || nPeriod == 9 || nPeriod == 10 || nPeriod == 11)
            {
                return "NA";
            }

            double dHours = GetEarnHours();
            return dHours.ToString("F2");
        }

        public double GetEarnHours()
        {
            double dHours = Globals.StringToDouble(GetValue("EarnHours")) / 3600.0;
            return dHours;
        }

        /// <summary>
        /// Uses the same seconds storage as the balance: 8 hours is stored as 28800.
        /// </summary>
        public void SetEarnHours(double dHours)
        {
            int iHours = (int)Math.Round(dHours * 3600.0);
            SetValue("EarnHours", (long)iHours);
        }

        /// <summary>
        /// Accepts a boxed double or a string only; other types are ignored.
        /// </summary>
        public void SetEarnHoursUpdate(object obj)
        {

            if (obj is double)
            {
                SetEarnHoursUpdate((double)obj);
            }
            else if (obj is string)
            {
                double dHours = Globals.StringToDouble(obj);
                SetEarnHoursUpdate(dHours);
            }
        }

        /// <summary>
        /// Marks the record modified only when the stored value really changed, and compares after
        /// rounding to whole seconds. Re-entering the same hours therefore leaves the record
        /// unmodified.
        /// </summary>
        public void SetEarnHoursUpdate(double dHours)
        {
            double dOldHours = GetEarnHours();
            SetEarnHours(dHours);

            double dNewHours = GetEarnHours();
            if (dOldHours != dNewHours)
            {
                SetModified();
            }
        }

        /// <summary>
        /// Returns the stored code. The labels live in GetEarnPeriodDbValueTranslation, while
        /// AccrueHours, GetNumPeriods and GetCompTime branch on the raw number.
        /// </summary>
        public int GetEarnPeriod()
        {
            return Globals.StringToLong(GetValue("EarnPeriod"));
        }

        /// <summary>
        /// Stores the code from a TreeListItem's Value or from a string, as given. Unlike
        /// SetUserId, it does not check that the code is one of the listed choices.
        /// </summary>
        public void SetEarnPeriod(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sEarnPeriod = GetValue("EarnPeriod");
            if (obj is TreeListItem)
            {
                sEarnPeriod = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sEarnPeriod = (string)obj;
            }

            SetValue("EarnPeriod", sEarnPeriod);
        }

        public void SetEarnPeriodUpdate(object obj)
        {
            int nOldEarnPeriod = GetEarnPeriod();
            SetEarnPeriod(obj);
            int nEarnPeriod = GetEarnPeriod();
        }

        /// <summary>
        /// Maps each label shown in the editor to the code stored in EarnPeriod. GetNumPeriods
        /// counts calendar dates for codes 2, 3, 4 and 12. GetCompTime measures whole weeks for 5,
        /// 6, 7 and 13 and single days for 9, 10 and 11. The dashed entry is a visual separator
        /// that also stores 0. Keys must stay unique, because the collection initializer throws on
        /// a duplicate key.
        /// </summary>
        public static Dictionary<string, string> GetEarnPeriodDbValueTranslation()
        {
            Dictionary<string, string> kvTypes = new Dictionary<string, string>
            {
                { "Not set", "0" },
                { "Never", "1" },
                { "Each week", "2" },
                { "Each month", "3" },
                { "Semimonthly", "12" },
                { "Each year", "4" },
                { "-------------------", "0" },
                { "1X Compensatory (hours exceeding weekly schedule)", "5" },
                { "1.5X Compensatory (hours exceeding weekly schedule)", "6"},
                { "2X Compensatory (hours exceeding weekly schedule)", "7" },
                { "1X Compensatory (hours exceeding daily schedule)", "9"},
                { "1.5X Compensatory (hours exceeding daily schedule)", "10"},
                { "2X Compensatory (hours exceeding daily schedule)", "11"},
                { "1X Compensatory (percentage of weekly hours)", "13"}
            };
            return kvTypes;
        }

        /// <summary>
        /// Turns each label and code pair into a TreeListItem for the combo box. Picking one passes
        /// that item to SetEarnPeriod, which stores its Value.
        /// </summary>
        public static TypeConverter.StandardValuesCollection GetEarnPeriodChoices()
        {
            Dictionary<string, string> kvTypes = GetEarnPeriodDbValueTranslation();
            ArrayList controlsList = new ArrayList();

            foreach (string sKey in kvTypes.Keys)
            {
                string sValue = kvTypes[sKey];
                controlsList.Add(new TreeListItem(sKey, sValue));
            }
            return new TypeConverter.StandardValuesCollection(controlsList);
        }

        /// <summary>
        /// Looks up the stored code among the same choices the editor offers, passing Never as the
        /// fallback text.
        /// </summary>
        public string GetEarnPeriodAsText()
        {
            return GetItemChoiceAsText(GetEarnPeriodChoices(), "EarnPeriod", "Never");
        }

        /// <summary>
        /// Stored reset code: 0 is not set, 1 is never, 2 is monthly on the accrual day, and 3 is
        /// yearly on the hire anniversary, as handled in AccrueHours.
        /// </summary>
        public int GetResetAt()
        {
            return Globals.StringToLong(GetValue("ResetAt"));
        }

        /// <summary>
        /// Same input handling as SetEarnPeriod: a TreeListItem's Value or a string, stored without
        /// checks.
        /// </summary>
        public void SetResetAt(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sResetAt = GetValue("ResetAt");
            if (obj is TreeListItem)
            {
                sResetAt = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sResetAt = (string)obj;
            }

            SetValue("ResetAt", sResetAt);
        }

        public void SetResetAtUpdate(object obj)
        {
            int nOldResetAt = GetResetAt();
            SetResetAt(obj);
            int nResetAt = GetResetAt();
        }

        /// <summary>
        /// Label-to-code table for ResetAt, with four entries whose codes match the switch in
        /// AccrueHours.
        /// </summary>
        public static Dictionary<string, string> GetResetAtDbValueTranslation()
        {
            Dictionary<string, string> kvTypes = new Dictionary<string, string>
            {
                { "Not set", "0" },
                { "Never", "1" },
                { "Each month", "2" },
                { "Each year", "3" }
            };
            return kvTypes;
        }

        public static TypeConverter.StandardValuesCollection GetResetAtChoices()
        {
            Dictionary<string, string> kvTypes = GetResetAtDbValueTranslation();
            ArrayList controlsList = new ArrayList();

            foreach (string sKey in kvTypes.Keys)
            {
                string sValue = kvTypes[sKey];
                controlsList.Add(new TreeListItem(sKey, sValue));
            }
            return new TypeConverter.StandardValuesCollection(controlsList);
        }

        public string GetResetAtAsText()
        {
            return GetItemChoiceAsText(GetResetAtChoices(), "ResetAt", "Never");
        }

        /// <summary>
        /// Carry-over only matters when a reset can happen, so codes 0 and 1 show NA.
        /// </summary>
        public string GetCarryOverHoursAsString()
        {
            int iResetAt = GetResetAt();
            if (iResetAt == 0 || iResetAt == 1)
            {
                return "NA";
            }

            double dHours = GetCarryOverHours();
            return dHours.ToString("F2");
        }

        public double GetCarryOverHours()
        {
            double dHours = Globals.StringToDouble(GetValue("CarryOverHours")) / 3600.0;
            return dHours;
        }

        /// <summary>
        /// Stored as whole seconds and rounded the same way as the balance.
        /// </summary>
        public void SetCarryOverHours(double dHours)
        {
            int iHours = (int)Math.Round(dHours * 3600.0);
            SetValue("CarryOverHours", (long)iHours);
        }

        public void SetCarryOverHoursUpdate(object obj)
        {
            if (obj is double)
            {
                SetCarryOverHoursUpdate((double)obj);
            }
            else if (obj is string)
            {
                double dHours = Globals.StringToDouble(obj);
                SetCarryOverHoursUpdate(dHours);
            }
        }

        public void SetCarryOverHoursUpdate(double dHours)
        {
            double dOldHours = GetCarryOverHours();
            SetCarryOverHours(dHours);
            double dNewHours = GetCarryOverHours();
        }

        /// <summary>
        /// Zero or negative shows NA. This matches AccrueHours, which applies the cap only when it
        /// is above zero.
        /// </summary>
        public string GetDoNotExceedHoursAsString()
        {
            if (GetDoNotExceedHours() <= 0)
            {
                return "NA";
            }

            double dHours = GetDoNotExceedHours();
            return dHours.ToString("F2");
        }

        public double GetDoNotExceedHours()
        {
            double dHours = Globals.StringToDouble(GetValue("DoNotExceed")) / 3600.0;
            return dHours;
        }

        /// <summary>
        /// 5.25 hours is stored as 18900 seconds.
        /// </summary>
        public void SetDoNotExceedHours(double dHours)
        {
            int iHours = (int)Math.Round(dHours * 3600.0);
            SetValue("DoNotExceed", (long)iHours);
        }

        public void SetDoNotExceedHoursUpdate(object obj)
        {
            if (obj is double)
            {
                SetDoNotExceedHoursUpdate((double)obj);
            }
            else if (obj is string)
            {
                double dHours = Globals.StringToDouble(obj);
                SetDoNotExceedHoursUpdate(dHours);
            }
        }

        public void SetDoNotExceedHoursUpdate(double dHours)
        {
            double dOldHours = GetDoNotExceedHours();
            SetDoNotExceedHours(dHours);
            double dNewHours = GetDoNotExceedHours();
        }

        /// <summary>
        /// NA for zero or negative, the same rule as DoNotExceed.
        /// </summary>
        public string GetOverdraftHoursAsString()
        {
            if (GetOverdraftHours() <= 0)
            {
                return "NA";
            }

            double dHours = GetOverdraftHours();
            return dHours.ToString("F2");
        }

        public double GetOverdraftHours()
        {
            double dHours = Globals.StringToDouble(GetValue("Overdraft")) / 3600.0;
            return dHours;
        }

        public void SetOverdraftHours(double dHours)
        {
            int iHours = (int)Math.Round(dHours * 3600.0);
            SetValue("Overdraft", (long)iHours);
        }

        public void SetOverdraftHoursUpdate(object obj)
        {
            if (obj is double)
            {
                SetOverdraftHoursUpdate((double)obj);
            }
            else if (obj is string)
            {
                double dHours = Globals.StringToDouble(obj);
                SetOverdraftHoursUpdate(dHours);
            }
        }

        public void SetOverdraftHoursUpdate(double dHours)
        {
            double dOldHours = GetOverdraftHours();
            SetOverdraftHours(dHours);
            double dNewHours = GetOverdraftHours();
        }

        /// <summary>
        /// The raw day of the month. AccrueHours and GetNumPeriods replace values outside 1 to 31
        /// with 1.
        /// </summary>
        public int GetAccrueDay()
        {
            return Globals.StringToLong(GetValue("AccrueDay"));
        }

        /// <summary>
        /// The second accrual day, used by the semimonthly code 12. Out-of-range values fall back
        /// to 16 wherever it is read.
        /// </summary>
        public int GetAccrueDay2()
        {
            return Globals.StringToLong(GetValue("AccrueDay2"));
        }

        /// <summary>
        /// Empty text gives the default DateTime (year 1), which callers detect with a Year below
        /// 1970 test.
        /// </summary>
        public DateTime GetDateOfHire()
        {
            string sValue = GetValue("DateOfHire");
            if (string.IsNullOrEmpty(sValue))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sValue);
        }

        /// <summary>
        /// Empty text gives the default DateTime, which AccrueHours treats as never having run.
        /// </summary>
        public DateTime GetLastUpdate()
        {
            string sValue = GetValue("LastUpdate");
            if (string.IsNullOrEmpty(sValue))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sValue);
        }
        /// <summary>
        /// Written as short date plus short time text, so seconds are dropped and the culture's
        /// formats apply. AccrueHours always passes a time exactly on the hour, so nothing it
        /// writes is lost.
        /// </summary>
        public void SetLastUpdate(DateTime LastUpdate)
        {
            SetValue("LastUpdate", LastUpdate.ToShortDateString() + " " + LastUpdate.ToShortTimeString());
        }

        public DateTime GetLastDeferredUpdate()
        {
            string sValue = GetValue("LastDeferredUpdate");
            if (string.IsNullOrEmpty(sValue))
            {
                return new DateTime();
            }
            return Globals.StringToDateTime(sValue);
        }
        /// <summary>
        /// Same text format as SetLastUpdate. AccrueHours writes this only while a deferral end
        /// date is set.
        /// </summary>
        public void SetLastDeferredUpdate(DateTime LastUpdate)
        {
            SetValue("LastDeferredUpdate", LastUpdate.ToShortDateString() + " " + LastUpdate.ToShortTimeString());
        }

        public override string GetNotes()
        {
            return GetValue("Notes");
        }

        /// <summary>
        /// Accepts a typed string or the multiline editor's property object. Anything else,
        /// including null, leaves Notes as it is.
        /// </summary>
        public override void SetNotes(object obj)
        {
            string s = obj as string;
            if (s != null)
            {
                SetValue("Notes", s); // user typed
                return;
            }
            MultilineRecordsetTextProperty mrtp = obj as MultilineRecordsetTextProperty;
            if (mrtp != null)
            {
                SetValue("Notes", mrtp.GetValue());
                return;
            }
        }
        

        /// <summary>
        /// Adds dHours, which may be negative, to the balance of the employee's policy for that
        /// reason. It works on a separately loaded copy, not on this instance's row. Nothing
        /// happens when no policy exists. The copy is saved, with an audit line, only when the
        /// stored value moves after rounding to whole seconds.
        /// </summary>
        public void AddTimeToPolicy(string sEmployeeId, string sReasonId, double dHours)
        {
            TimeOffPolicySet top = new TimeOffPolicySet(GlobalVars);
            string sPolicyId = top.QueryEmployeeReasonPolicy(sEmployeeId, sReasonId);
            if (string.IsNullOrEmpty(sPolicyId))
            {
                return;
            }
            double dAvailableOld = top.GetAvailableHours();
            double dAvailableNew = dAvailableOld + dHours;
            top.SetAvailableHoursNoUpdate(dAvailableNew); // no update

            // this is what it really got to
            double dAvailableActual = top.GetAvailableHours();

            // Uses three decimals here, against two in AddUpdateAuditNotes. For example, adding
            // 0.25 to 10 hours records Old: 10.000 and New: 10.250.
            string sOldValue = dAvailableOld.ToString("F3");
            string sNewValue = dAvailableActual.ToString("F3");

            if (dAvailableOld != dAvailableActual)
            {
                // The audit line carries the date only and names the employee through QueryName,
                // not the signed-in user, ending with the Win-approval tag.
                string strAudit = "Time: " + DateTime.Now.Date.ToShortDateString() + ",";
                strAudit = strAudit + " User: " + new UserSet(GlobalVars).QueryName(sEmployeeId) + ",";
                strAudit = strAudit + " Old: " + sOldValue + ",";
                strAudit = strAudit + " New: " + sNewValue + " (Win-approval)";

                // The newest entry goes first, joined by CRLF, and the result is cut to 19000
                // characters, so the oldest history is what gets trimmed.
                string strNotes = top.GetValue("Notes");
                if (!string.IsNullOrEmpty(strNotes))
                {
                    strNotes = "\r\n" + strNotes;
                }
                strNotes = strAudit + strNotes;
                if (strNotes.Length > 19000)
                {
                    strNotes = strNotes.Substring(0, 19000);
                }
                top.SetValue("Notes", strNotes);
                // This is the only save in the method. When the rounded balance is unchanged, no
                // note is written and nothing is stored.
                top.Update();
            }


        }

        // Returns: True if updated (need to insert update record), False otherwise
        public bool AccrueHours()
        {
            // Deferral blocks every run unless the caller has set bDeferAccrueNow for this pass.
            if (bDeferTimeOffAccruals && !bDeferAccrueNow)
            {
                return false; // accruals are deferred
            }

            // Gather some facts

            string sUserId = GetEmployeeId();
            // A policy whose user cannot be found is skipped without touching LastUpdate.
            UserSet user = GetUserSet(sUserId);
            if (user == null)
            {
                return false;
            }
            bool bUserIsActive = user.IsActive();
            string sUserName = user.GetName();
            // Wall-clock time, which may be replaced below by the deferral end date.
            DateTime dtNow = DateTime.Now;

            // Calculate dates

            DayOfWeek nWeekStart = user.GetWeekStart();

            // During a deferred run, the clock is pulled back to the end date when that date is
            // earlier than now, so accruals stop there. A later end date leaves now in place.
            if (DeferTimeOffEndDate.Year > 1970)
            {
                if (DeferTimeOffEndDate < dtNow)
                {
                    dtNow = DeferTimeOffEndDate;
                }
            }

            // Limit when updates run at all (once per day @ 8am)
            DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Constants.TIME_RUN_8AM_NOW_HOUR, 0, 0);

            // The normal last-run stamp. A deferred run reads LastDeferredUpdate instead, falling
            // back to LastUpdate when no deferred run has been recorded.
            DateTime dtLastUpdate = GetLastUpdate();

            if (DeferTimeOffEndDate.Year > 1970)
            {
                dtLastUpdate = GetLastDeferredUpdate();
                if (dtLastUpdate.Year < 1970)
                {
                    dtLastUpdate = GetLastUpdate();
                }
            }

            // dtToday always sits at the fixed hour of the current date, whatever time the call
            // happens. That allows one run per calendar date: a second call on the same day finds
            // dtToday equal to the stored stamp and stops, while any call on a later date
            // proceeds.
            if (dtToday <= dtLastUpdate)
            {
                return false; // we already ran it today - don't run again
            }

            // no previous update: start from today

            if (dtLastUpdate.Year < 1970)
            {
                // With no earlier run, the window starts today. The periodic branch then counts
                // from tomorrow and finds zero periods, GetCompTime finds no whole day to measure,
                // and the reset test fails, so the first run only stamps the date.
                dtLastUpdate = dtToday;
            }


            // An inactive employee earns nothing, but the stamp still moves to today. If they
            // become active again, the next run starts from this stamp and the skipped periods are
            // not paid. The method returns true because the row was saved.
            if (!bUserIsActive)
            {
                // just mark as updated, skipping over any active accrue periods
                SetLastUpdate(dtToday);
                Update();
                return true;
            }

            // Gather policy detailss
            double dAvailableOld = GetAvailableHours();
            int nAccrueDay = GetAccrueDay();
            int nAccrueDay2 = GetAccrueDay2();

            // Days outside 1 to 31 fall back to the 1st and the 16th, the same defaults
            // GetNumPeriods applies.
            if (nAccrueDay < 1 || nAccrueDay > 31)
                nAccrueDay = 1;
            if (nAccrueDay2 < 1 || nAccrueDay2 > 31)
                nAccrueDay2 = 16;

            // The hire date is moved into the current year at the fixed run hour so it can serve
            // as this year's yearly reset date. An empty hire date becomes 1 January. The day is
            // clamped to the month's length, so 29 February becomes 28 February in a non-leap
            // year.
            DateTime dtDateOfHire = GetDateOfHire();
            if (dtDateOfHire.Year < 1970)
                dtDateOfHire = new DateTime(dtToday.Year, 1, 1, Constants.TIME_RUN_8AM_NOW_HOUR, 0, 0);
            dtDateOfHire = new DateTime(dtToday.Year, dtDateOfHire.Month, Math.Min(dtDateOfHire.Day, DateTime.DaysInMonth(dtToday.Year, dtDateOfHire.Month)), Constants.TIME_RUN_8AM_NOW_HOUR, 0, 0);

            // Reset counter
            DateTime dtYearlyReset;
            dtYearlyReset = new DateTime();
            int nResetAt = GetResetAt();
            // Only codes 2 and 3 produce a reset date; any other code leaves the default DateTime,
            // which fails the year test below. The monthly date is this month's accrual day
            // clamped to the month's length, so day 31 resets on 30 April.
            switch (nResetAt)
            {
                case 0: // not set
                case 1: // never
                    dtYearlyReset = new DateTime();
                    break;
                case 2: // monthly
                    dtYearlyReset = new DateTime(dtToday.Year, dtToday.Month, Math.Min(nAccrueDay, DateTime.DaysInMonth(dtToday.Year, dtToday.Month)), Constants.TIME_RUN_8AM_NOW_HOUR, 0, 0);
                    break;
                case 3: // yearly
                    dtYearlyReset = dtDateOfHire;
                    break;
            }

            // dAvailable starts from the same stored balance as dAvailableOld and collects every
            // adjustment before anything is written.
            double dAvailable = GetAvailableHours();
            double dCarryOver = GetCarryOverHours();
            double dEarnHours = GetEarnHours();

            // A reset applies when this month's or year's reset date falls after the last update
            // and no later than today. It caps the balance at the carry-over rather than zeroing it, and never
            // raises it. Example: 50 available with 40 carry-over → 40; 30 available stays 30. It
            // runs before this run's accrual is added, so hours earned in the same run survive the
            // reset.
            if (dtYearlyReset.Year > 1970)
            {
                if (dtYearlyReset > dtLastUpdate && dtYearlyReset <= dtToday)
                {
                    dAvailable = Math.Min(dAvailable, dCarryOver);
                }
            }

            // Perform calculation and sanity checks
            string sUpdatePeriod = "";
            // Compensatory codes take worked hours from timesheets. Every other code, including 0
            // and 1, goes through GetNumPeriods, which returns zero for codes it does not handle.
            int nEarnPeriod = GetEarnPeriod();
            if (nEarnPeriod == 5
                || nEarnPeriod == 6
                || nEarnPeriod == 7
                || nEarnPeriod == 9
                || nEarnPeriod == 10
                || nEarnPeriod == 11
                || nEarnPeriod == 13
                )
            {
                // -Compensatory days earned (daily excess or weekly excess)
                sUpdatePeriod = dtLastUpdate.ToShortDateString() + " - " + dtToday.ToShortDateString();
                // GetCompTime measures only periods that have ended, so this window can begin at
                // the last update itself without measuring any day twice.
                double dComp = GetCompTime(sUserId, dtLastUpdate, dtToday, nWeekStart);
                dAvailable += dComp;
            }
            else
            {
                // The periodic window starts the day after the last run, so a period on the last
                // run's date, already paid, is not counted again. Example: weekly at 2 hours, week
                // start Monday, last run Monday the 1st, today Monday the 15th. The window from
                // the 2nd to the 15th holds Mondays the 8th and 15th, so 2 × 2 = 4 hours are
                // added.
                DateTime dtStart = dtLastUpdate.AddDays(1);

                sUpdatePeriod = dtStart.ToShortDateString() + " - " + dtToday.ToShortDateString();

                int nNumPeriods = GetNumPeriods(dtStart, dtToday, nWeekStart);
                dAvailable += nNumPeriods * dEarnHours;
            }

            // The cap is applied last, after the reset and the accrual, and only when it is
            // positive. A balance already above the cap is pulled down to it.
            double dDoNotExceed = GetDoNotExceedHours();
            if (dDoNotExceed > 0)
            {
                dAvailable = Math.Min(dAvailable, dDoNotExceed); // do not exceed if set
            }

            // Save if needed
            bool bUpdate = dAvailableOld != dAvailable || GetLastUpdate() != dtToday;
            // Saves when the balance changed or when the stored stamp differs from today's run
            // time, so a run that earns nothing still advances the stamp. The note and both stamps
            // are set on the row before Update, so they all go to the database in one save.
            if (bUpdate)
            {
                SetLastUpdate(dtToday);
                SetAvailableHoursNoUpdate(dAvailable);
                AddUpdateAuditNotes(dAvailableOld, sUpdatePeriod, true);
            }

            if (bUpdate && DeferTimeOffEndDate.Year > 1970)
            {
                // The deferred stamp is kept apart from LastUpdate, and the next deferred pass
                // starts from it rather than from the normal daily stamp.
                SetLastDeferredUpdate(dtToday);
            }

            if (bUpdate)
            {
                Update();
            }

            // True when the row was saved, including a save that only moved the stamp.
            return bUpdate;
        }

        /// <summary>
        /// Counts accrual dates between Start and End inclusive, stepping one day at a time from
        /// Start's time of day. Each code recognises its own dates: the week start day, every other
        /// week start, the accrual day, both accrual days, or the hire anniversary. Codes with no
        /// case here, including 0, 1 and the compensatory codes, count zero.
        /// </summary>
        private int GetNumPeriods(DateTime Start, DateTime End, DayOfWeek WeekStart)
        {
            int nEarnPeriod = GetEarnPeriod();

            if (nEarnPeriod == 0 && nEarnPeriod == 1)
            {
                return 0;
            }

            int nAccrueDay = GetAccrueDay();
            int nAccrueDay2 = GetAccrueDay2();

            if (nAccrueDay < 1 || nAccrueDay > 31)
                nAccrueDay = 1;
            if (nAccrueDay2 < 1 || nAccrueDay2 > 31)
                nAccrueDay2 = 16;

            // The hire date is rebuilt against the year of the system clock, not the year of Start
            // or End. Only its month and day are compared below.
            DateTime dtToday = DateTime.Now.Date;

            DateTime dtDateOfHire = GetDateOfHire();
            if (dtDateOfHire.Year < 1970)
                dtDateOfHire = new DateTime(dtToday.Year, 1, 1, Constants.TIME_RUN_8AM_NOW_HOUR, 0, 0);
            dtDateOfHire = new DateTime(dtToday.Year, dtDateOfHire.Month, Math.Min(dtDateOfHire.Day, DateTime.DaysInMonth(dtToday.Year, dtDateOfHire.Month)), Constants.TIME_RUN_8AM_NOW_HOUR, 0, 0);

            int nNumPeriods = 0;
            // Pairs week starts for code 8. It begins false on every call, so within one window
            // the first week start is skipped and every second one counts; three Mondays in the
            // window give one period.
            bool bSeenOne = false;

            DateTime dt = Start;
            DateTime dtEnd = End;

            while (dt <= dtEnd)
            {
                switch (nEarnPeriod)
                {
                    case 2: // each week
                        if (dt.DayOfWeek == WeekStart)
                        {
                            nNumPeriods++;
                        }
                        break;
                    case 8: // every second week start
                        if (dt.DayOfWeek == WeekStart)
                        {
                            if (bSeenOne)
                            {
                                nNumPeriods++;
                                bSeenOne = false;
                            }
                            else
                            {
                                bSeenOne = true;
                            }
                        }
                        break;
                    case 3: // each month
                        // A day number above a month's length never matches in that month, so an
                        // accrual day of 31 earns nothing in April.
                        if (dt.Day == nAccrueDay)
                        {
                            nNumPeriods++;
                        }
                        break;
                    case 12: // both accrual days of each month (can be same day too)
                        if (dt.Day == nAccrueDay)
                        {
                            nNumPeriods++;
                        }
                        // With the defaults of 1 and 16, this gives two periods a month. Equal
                        // days give two periods on that single day.
                        if (dt.Day == nAccrueDay2)
                        {
                            nNumPeriods++;
                        }
                        break;
                    
                    // Matches the hire anniversary by month and day. A 29 February hire date
                    // matches 28 February when the current year is not a leap year.
                    case 4: // each year
                        if (dt.Month == dtDateOfHire.Month && dt.Day == dtDateOfHire.Day)
                        {
                            nNumPeriods++;
                        }
                        break;
                    case 5: // compensatory - calculated elsewhere
                    case 6:
                    case 7:
                        break;
                }

                // Adding a whole day keeps Start's time of day. End's own date is therefore
                // included only when End's time is not earlier than Start's; AccrueHours passes
                // matching run hours.
                dt = dt + new TimeSpan(1, 0, 0, 0); // go ahead a day

                // The loop ends as soon as the count passes 1000, which caps how much one run can
                // add.
                if (nNumPeriods > 1000)
                {
                    break; // failsafe
                }
            }
            return nNumPeriods;
        }

        /// <summary>
        /// Sums compensatory time for the periods ending from the day after Start through End's
        /// date. An unknown or inactive employee earns none.
        /// </summary>
        private double GetCompTime(string sUserId, DateTime Start, DateTime End, DayOfWeek WeekStart)
        {
            UserSet user = GetUserSet(sUserId);
            if (user == null)
            {
                return 0;
            }
            if (!user.IsActive())
            {
                return 0;
            }

            double dSeconds = 0;

            int nSeenCount = 0;

            DateTime dt = Start;
            DateTime dtEnd = End;
            // End is cut to midnight, so the day End falls on is not measured in this call. The
            // next run covers it, because its first step ends at the following midnight.
            dtEnd = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day, 0, 0, 0);

            // Use normal sched/% calculation by default
            double dMultiply = 1.0; // use for other constants

            int nEarnPeriod = GetEarnPeriod();

            // The multiplier is 1.5 for codes 6 and 10, 2.0 for codes 7 and 11, and stays 1.0 for
            // codes 5, 9 and 13.
            if (nEarnPeriod == 6) // 1.5X weekly
            {
                dMultiply = 1.5;
            }

            if (nEarnPeriod == 7) // 2X weekly
            {
                dMultiply = 2.0;
            }

            if (nEarnPeriod == 10) // 1.5X daily
            {
                dMultiply = 1.5;
            }
            if (nEarnPeriod == 11) // 2X daily
            {
                dMultiply = 2.0;
            }

            // Example with a daily code, where Start is Monday at the run hour and End is
            // Thursday. The steps land on Tuesday, Wednesday and Thursday midnight, measuring
            // Monday, Tuesday and Wednesday. The loop then stops because Thursday midnight equals
            // dtEnd.
            while (dt < dtEnd)
            {
                // Steps first, then truncates to midnight, so each measured period ends at that midnight.
                dt = dt.AddDays(1);
                dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);

                // Weekly codes measure only when a step lands on the week start day, taking the
                // seven days that end at that midnight. Each week is counted once, on the first
                // run after its last day.
                if (nEarnPeriod == 5 || nEarnPeriod == 6 || nEarnPeriod == 7 || nEarnPeriod == 13) // only at end of week
                {
                    if (dt.DayOfWeek == WeekStart)
                    {
                        DateTime dtWeekEnd = dt; // this is date where the day of week = starting day of week (wind back to get actual end date)
                        DateTime dtWeekStart = dtWeekEnd.AddDays(-7);
                        // start = push back 7 days (i.e. jump back to last week's starting day as compared to ending day)
                        // end = is what we are at now = this week's start == last week's ending day

                        // get weekly hours for a week basis

                        dSeconds += GetPeriodCompTime(sUserId, dtWeekStart, dtWeekEnd, dMultiply);

                        nSeenCount++;
                    }
                }
                // Daily modes measure the day that ends at this midnight, from its midnight to this one.
                if (nEarnPeriod == 9 || nEarnPeriod == 10 || nEarnPeriod == 11)
                {
                    DateTime dtDynStart = dt.AddDays(-1);
                    DateTime dtDayNext = dt;

                    dSeconds += GetPeriodCompTime(sUserId, dtDynStart, dtDayNext, dMultiply);

                    nSeenCount++;
                }

                // This failsafe counts periods measured, not days stepped. For weekly codes, days
                // that are not a week start do not count toward it.
                if (nSeenCount > 1000)
                {
                    break; // failsafe
                }
            }

            return dSeconds;
        }

        // Comp time for a single period: hours worked beyond the schedule
        private double GetPeriodCompTime(string sUserId, DateTime PeriodStart, DateTime PeriodEnd, double dMult)
        {
            // An unknown user earns nothing for the period.
            UserSet user = GetUserSet(sUserId);
            if (user == null)
            {
                return 0;
            }

            TaskSet ts = new TaskSet(GlobalVars);
            double dSecondsActual = 0;

            // QueryTimesheetHours fills dSecondsActual through its out parameter for the period
            // from PeriodStart to PeriodEnd.
            ts.QueryTimesheetHours(sUserId, PeriodStart, PeriodEnd, true, out dSecondsActual); // get actual

            // Code 13 pays a share of all worked time, reading EarnHours as the rate, so it earns
            // even when the schedule is not exceeded. Its multiplier stays 1.0.
            if (GetEarnPeriod() == 13)
            {
                // Percentage of actual hours rather than schedule
                double dEarnPercent = GetEarnHours(); // earn hours value is used as the rate
                return dSecondsActual * dEarnPercent * dMult;
            }
            else
            {
                ScheduleSet ss = new ScheduleSet(GlobalVars);
                double dSecondsExpected = 0;
                dSecondsExpected = ss.GetScheduledHours(sUserId, PeriodStart, PeriodEnd);
                // Only the excess earns. For example, 45 worked against 40 scheduled at 1.5X gives
                // (45 − 40) × 1.5 = 7.5. Working 40 or less gives zero, never a negative amount.
                if (dSecondsActual <= dSecondsExpected)
                {
                    return 0;
                }
                return (dSecondsActual - dSecondsExpected) * dMult;
            }


        }

        /// <summary>
        /// Prepends one history line to Notes describing a balance change. The row is only modified
        /// here; the caller saves it. With no signed-in user, or when that user cannot be found, no
        /// line is written, though the caller still saves the new balance.
        /// </summary>
        private void AddUpdateAuditNotes(double dOldAvail, string sUpdatePeriod, bool bAutomated)
        {
            if (GlobalVars.UserLogin == null)
                return; // nobody logged in

            UserSet userapprover = GetUserSet(GlobalVars.UserLogin.sUserId);
            if (userapprover == null)
            {
                return;
            }

            // Timestamp with date and time, unlike the date-only line in AddTimeToPolicy.
            string strTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            string strUser = userapprover.GetName();
            string sOld = dOldAvail.ToString("F2");
            string sNew = GetAvailableHours().ToString("F2");

            bool bDeferOn = DeferTimeOffEndDate.Year > 1970;

            // The comparison is made after rounding to two decimals, so a change smaller than
            // about 0.005 hours leaves no note even though the new balance is saved.
            if (sOld == sNew)
                return; // no update needed

            // The tag reads Auto, Manual, or Deferred when automated while a deferral end date is
            // set. A dash and the program version to two decimals follow it.
            string sAutoManual = bAutomated ? "Auto" : "Manual";
            if (bDeferOn && bAutomated)
                sAutoManual = "Deferred";

            double dVer = Version.dVer;
            string sVer = dVer.ToString("F2");
            sAutoManual = sAutoManual + "-" + sVer;


            string newaudit = "Time: " + strTime + ",";
            newaudit = newaudit + " Period: " + sUpdatePeriod + ",";
            newaudit = newaudit + " User: " + strUser + ",";
            newaudit = newaudit + " Old: " + sOld + ",";
            newaudit = newaudit + " New: " + sNew + " (" + sAutoManual + ")";
            

            string strNotes = GetNotes();
            if (!string.IsNullOrEmpty(strNotes))
            {
                strNotes = "\r\n" + strNotes;
            }
            strNotes = newaudit + strNotes;
            // Truncation keeps the first 19000 characters, where the newest entries sit.
            if (strNotes.Length > 19000)
            {
                strNotes = strNotes.Substring(0, 19000);
            }
            SetNotes(strNotes);
        }

        /// <summary>
        /// Runs an accrual before the editor opens, so the form shows the current balance;
        /// AccrueHours may save the row as a side effect. The message is set only when the balance
        /// rose, not when a reset or cap lowered it.
        /// </summary>
        public override void UIActionPrepareForEdit(BaseDisplayOptions DisplayOptions, bool bNewRecord, out string sDisplayUIMsg)
        {
            sDisplayUIMsg = "";

            double dAvailableOld = GetAvailableHours();

            AccrueHours(); // Start off automatically recalculate form

            double dAvailable = GetAvailableHours();
            if (dAvailable > dAvailableOld)
            {
                sDisplayUIMsg = "Available hours has been update: " + dAvailable.ToString("F2");
            }

        }

        /// <summary>
        /// Accrues every policy in the table, for admins only; other users get false without any
        /// work. Returns true when at least one AccrueHours call saved its row. It gathers one line
        /// of text per policy whose balance changed.
        /// </summary>
        public bool RunInThreadTimeOffAccruals(out string sUpdateStatus)
        {
            sUpdateStatus = "";

            if (!(GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin))
            {
                return false;
            }
            try
            {
                QueryAll(); // get records again just to be sure we have the latest
                Thread.Sleep(0); // give other threads a chance

                bool bUpdated = false;

                DataTable dtTimeOff = Tables[sDbTable];
                if (dtTimeOff == null)
                {
                    return false;
                }
                if (dtTimeOff.Rows == null || dtTimeOff.Rows.Count == 0)
                {
                    return false;
                }

                foreach (DataRow drTimeOff in dtTimeOff.Rows)
                {
                    string sGUID = drTimeOff["GUID"].ToString();
                    // Each row is loaded into its own set by GUID, so AccrueHours and its Update
                    // act on that copy while this set's table is only iterated.
                    TimeOffPolicySet tors = GetTimeOffPolicySet(sGUID, true);
                    if (tors != null)
                    {
                        double dAvailableOld = tors.GetAvailableHours();
                        bool bChanged = tors.AccrueHours();
                        double dAvailable = tors.GetAvailableHours();
                        // A stamp-only save still counts as an update but adds no message line. A
                        // message reads, for example, Time Off Updated: name reason Available Old:
                        // 8.000, New: 10.000.
                        if (bChanged)
                        {
                            bUpdated = true;
                            if (dAvailableOld != dAvailable)
                            {
                                string sMsg = "Time Off Updated: " + tors.GetEmployeeName() + " " + tors.GetReasonName() + " Available Old: " + dAvailableOld.ToString("F3") + ", New: " + dAvailable.ToString("F3");
                                if (!string.IsNullOrEmpty(sUpdateStatus))
                                {
                                    sUpdateStatus += "\r\n";
                                }
                                sUpdateStatus += sMsg;
                            }
                        }
                        // Yields the rest of the time slice to other threads between policies.
                        Thread.Sleep(0);
                    }
                }
                return bUpdated;
            }
            catch (System.Exception exc)
            {
                string sTemp = exc.Message + "\r\n\r\n" + exc.StackTrace;
                return false;
            }
            finally
            {
                // Both deferral controls are cleared however the run ends, so each deferred run
                // needs them set again. bDeferTimeOffAccruals keeps its value.
                DeferTimeOffEndDate = new DateTime();
                bDeferAccrueNow = false;
            }

        }

        #region BaseDataSet Overrides

        /// <summary>
        /// A policy takes the name of its reason, which is what the menu title and the delete
        /// prompt show.
        /// </summary>
        public override string GetName()
        {
            return (GetReasonName());
        }

        /// <summary>
        /// Left outer joins keep a policy in the grid even when its user or reason row has no
        /// match. The reason join also supplies TimeOffReasons.[Name] for sorting and for the Name
        /// column.
        /// </summary>
        public override List<string> GetJoinsList()
        {
            return new List<string>()
            {
                "LEFT OUTER JOIN Users ON (TimeOffPolicies.UserID = Users.GUID)",
                "LEFT OUTER JOIN TimeOffReasons ON (TimeOffPolicies.ReasonID = TimeOffReasons.GUID)"
            };
        }

        #region Filters

        /// <summary>
        /// Builds the filter tree in display order: the date range, the created date range, users,
        /// reasons, search field lists, the unfiltered options, then the diagnostics nodes.
        /// </summary>
        public override List<TreeListItem> BuildFilterTreeList(int nShowActive)
        {
            CheckClearChangedGlobalCaches();

            List<TreeListItem> filterTreeList = new List<TreeListItem>();
            List<TreeListItem> subtree = null;
            TreeListItem treeItem;

            // Date range
            treeItem = new TreeListItem(NODE_DATE_RANGE, NODE_DATE_RANGE,
                 Images.GetImageStatic(Images.CALENDAR_ENABLED), (int)Constants.DataSetFilterTypes.DateRange);
            filterTreeList.Add(treeItem);
            subtree = BuildDatesFilterTreeList(treeItem);
            filterTreeList.AddRange(subtree);

            treeItem = new TreeListItem(NODE_CREATED, NODE_CREATED,
                Images.GetImageStatic(Images.CALENDAR_ENABLED), (int)Constants.DataSetFilterTypes.DateRange);
            filterTreeList.Add(treeItem);
            subtree = BuildDatesFilterTreeList(treeItem);
            filterTreeList.AddRange(subtree);

            // "Users"
            subtree = BuildUsersFilterTreeList(nShowActive);
            filterTreeList.AddRange(subtree);

            // "Reasons"
            subtree = BuildTimeOffReasonFilterTreeList(nShowActive);
            filterTreeList.AddRange(subtree);
    
            // Search
            subtree = BuildSearchFieldsFilterTreeList();
            filterTreeList.AddRange(subtree);

            // Select field to match on
            subtree = BuildSearchFieldsFilterTreeList();
            filterTreeList.AddRange(subtree);

            // Unfiltered
            subtree = BuildUnfilteredFreeList(nShowActive);
            filterTreeList.AddRange(subtree);

	        AddFilterTreeCreatedDiagnosticsNodes(filterTreeList);

            return filterTreeList;
        }

        #endregion

        #region UI

        /// <summary>
        /// Returns an empty list when the set has no record. Otherwise it returns one submenu for
        /// this policy with Properties, New and Delete, where Delete carries a yes/no prompt
        /// showing the policy name. An Admin submenu follows only when the selected recordset is
        /// itself the TimeOffPolicies table, then the base items after a separator.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> menucmditems = new List<MenuCmdItem>();

            if (!HasRecord())
            {
                return menucmditems; // Empty list
            }

            string sSelection = "Time Off Policy: " + GetName();
            // The table name is compared with the case ignored.
            bool bTimeOffPolicyInSelectedRecordset = (SelectedRecordset != null && string.Compare(SelectedRecordset.sDbTable, "TimeOffPolicies", true) == 0);

            MenuCmdItem parentmci = new MenuCmdItem(sSelection, Images.RECORD_TIMEOFFPOLICY_ENABLED);
            parentmci.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, // Launch properties dialog box for selected Time Off Policy
                    SelectedRecordset, this));
            parentmci.Items.Add(new MenuCmdItem("New Time Off Policy", Images.ADD, // New Time Off Policy
                    this, typeof(TimeOffPolicySet)));
            parentmci.Items.Add(new MenuCmdItem("Delete", Images.DELETE, // Delete selected Time Off Policy
                    SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Time Off Policy",
                        string.Format("Are you sure you want to delete the time off policy?\r\n" +
                        "    {0}\r\n\r\n" +
                        "This cannot be undone.\r\n\r\n" +
                        "Do you wish to proceed?", GetName())
                            )));
            menucmditems.Add(parentmci);

            if (bTimeOffPolicyInSelectedRecordset)
            {
                MenuCmdItem admin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);
                admin.Items.Add(new MenuCmdItem("Time Off Reasons", Images.RECORD_TIMEOFFREASON_ENABLED, // open Time Off Reason grid
                   this, "ShowTimeOffReasonsGridView"));
                admin.Items.Add(new MenuCmdItem("Users", Images.RECORD_USER_ENABLED, // open Users grid
                   this, "ShowUsersGridView"));

                menucmditems.Add(admin);
            }

            List<MenuCmdItem> itemsFromBase = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (itemsFromBase != null && itemsFromBase.Count > 0)
            {
                menucmditems.Add(new MenuCmdItem("-", ""));
                menucmditems.AddRange(itemsFromBase);
            }

            return menucmditems;
        }

        /// <summary>
        /// With no record selected, New Time Off Policy is the only item offered.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> menucmditems = new List<MenuCmdItem>();

            menucmditems.Add(new MenuCmdItem("New Time Off Policy", Images.ADD, // New Time Off Policy
                        this, typeof(TimeOffPolicySet)));

            return menucmditems;
        }

        /// <summary>
        /// Delegates to the base class, which must assign both out parameters, so it replaces the
        /// values set before the call.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;

            sNewRecordId = GetGUID(); // if we added, then this points at the new record

            string sGUID = GetGUID();

            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        #endregion UI

        #region DataGrid methods

        /// <summary>
        /// Pre-fills a new record from the active Users and Reasons filters, so it starts on the
        /// filtered employee and reason. An empty filter value leaves its field alone. Unlike
        /// SetUserId, these values are stored without verification.
        /// </summary>
        public override void CopyValuesFromDisplayOptions(BaseDisplayOptions DisplayOptions)
        {
            if (DisplayOptions == null)
            {
                return;
            }
            string sFilterUsers = DisplayOptions.GetFilterValue("Users");
            string sFilterReasons = DisplayOptions.GetFilterValue("Reasons");
            if (!string.IsNullOrEmpty(sFilterUsers))
            {
                 SetValue("UserID", sFilterUsers);
            }
            if (!string.IsNullOrEmpty(sFilterReasons))
            {
                SetValue("ReasonID", sFilterReasons);
            }
        }

        /// <summary>
        /// Builds the grid WHERE text from the created date range and the users and reasons
        /// filters, each helper appending to the same string by reference. It clears sAutoFilter
        /// first, and the Unfiltered choice returns empty text at once.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string strWhereClause = "";
            DisplayOptions.sAutoFilter = "";

            // if removing filters, just leave it blank
            string sRemoveFilters = DisplayOptions.GetFilterValue(Filter.REMOVEFILTER);
            if (!string.IsNullOrEmpty(sRemoveFilters))
            {
                if (string.Compare(sRemoveFilters, Filter.UNFILTERED, true) == 0)
                {
                    return ""; // no filters - completely unfiltered
                }
            }

            // ADD DATE FILTERS - CAREFUL BECAUSE AN "AND" ALREADY EXISTS
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue(NODE_CREATED), "TimeOffPolicies.Created", ref strWhereClause);

            AddUserWhereClause(DisplayOptions.GetFilterValue("Users"), "TimeOffPolicies.UserID", ref strWhereClause);

            AddTimeOffReasonWhereClause(DisplayOptions.GetFilterValue("Reasons"), "TimeOffPolicies.ReasonID", ref strWhereClause);

            return strWhereClause;
        }


        /// <summary>
        /// The default sort is by reason name, ascending. That column exists only through the
        /// TimeOffReasons join.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);
            Columns.sSortDbColumn = "TimeOffReasons.[Name]";
            Columns.bSortAscending = true;
            return Columns;
        }

        /// <summary>
        /// Points the Reason property column at the joined reason name, so the grid shows and sorts
        /// names instead of IDs.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> Columns = CreateGridColumnsFromPropertyDescriptors();

            // Edit Reason_Property specially
            GridColumn gcReason = FindGridColumnByDbName(Columns, "Reason_Property");
            if (gcReason != null)
            {
                gcReason.sHeader = "Name";
                gcReason.sDbColumn = "TimeOffReasons.[Name]";
                gcReason.sAliasName = "Name";
            }

            return Columns;
        }


        /// <summary>
        /// Adds the reason name and the available hours to the base default columns.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> Columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "TimeOffReasons.[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "AvailableHours_Property");
            return Columns;
        }

        /// <summary>
        /// Row objects and recordset values are set first, grouping follows when asked for, and
        /// totals rows are inserted last.
        /// </summary>
        public override void PrepareGridDataTable(RecordsetGridDisplayOptions DisplayOptions)
        {
            SetSpecialRowObjects(DisplayOptions);
            SetRowRecordsetValues();

            // Group by User
            if (DisplayOptions.bGroupRecords)
            {
                // Groups rows under each employee by UserID, a column AddToGridColumnSelectClause
                // always selects.
                RebuildRecordHierarchyByUser("UserID");
            }

            CheckInsertTotalsRows(DisplayOptions);
        }

        /// <summary>
        /// The ID columns are selected for grouping and lookups but hidden from view.
        /// </summary>
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Atts = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            Atts.HiddenColumns.Add("UserID");
            Atts.HiddenColumns.Add("ReasonID");

            return Atts;
        }


        /// <summary>
        /// Appends UserID and ReasonID to every grid SELECT, whatever columns the user picked.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect = sSelect + ",\r\n    UserID";
            sSelect = sSelect + ",\r\n    ReasonID";
        }

        #endregion DataGrid methods

        #region Property Grid

        /// <summary>
        /// Employee, reason and the two code fields return TreeListItem pairs of label and stored
        /// value for combo boxes. Hour fields return formatted text that may be NA. Notes returns
        /// an editor object bound to this set's Notes column.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case TimeOffPoliciesFields.Employee_Property:
                    return new TreeListItem(GetEmployeeName(), GetValue("UserID"));
                case TimeOffPoliciesFields.Reason_Property:
                    return new TreeListItem(GetReasonName(), GetValue("ReasonID"));
                case TimeOffPoliciesFields.AvailableHours_Property:
                    return GetAvailableHoursAsString();
                case TimeOffPoliciesFields.EarnHours_Property:
                    return GetEarnHoursAsString();
                case TimeOffPoliciesFields.EarnPeriod_Property:
                    return new TreeListItem(GetEarnPeriodAsText(), GetValue("EarnPeriod"));
                case TimeOffPoliciesFields.ResetAt_Property:
                    return new TreeListItem(GetResetAtAsText(), GetValue("ResetAt"));
                case TimeOffPoliciesFields.CarryOverHours_Property:
                    return GetCarryOverHoursAsString();
                case TimeOffPoliciesFields.DoNotExceedHours_Property:
                    return GetDoNotExceedHoursAsString();
                case TimeOffPoliciesFields.OverdraftHours_Property:
                    return GetOverdraftHoursAsString();
                case TimeOffPoliciesFields.Notes_Property:
                    return new MultilineRecordsetTextProperty(this, "Notes");
                default:
                    return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }

        /// <summary>
        /// Routes each edited property to its Update setter, which accepts the combo item or typed
        /// text; other columns go to the base class.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case TimeOffPoliciesFields.Employee_Property:
                    SetUserIdUpdate(obj);
                    break;
                case TimeOffPoliciesFields.Reason_Property:
                    SetReasonIdUpdate(obj);
                    break;
                case TimeOffPoliciesFields.AvailableHours_Property:
                    SetAvailableHoursUpdate(obj);
                    break;
                case TimeOffPoliciesFields.EarnHours_Property:
                    SetEarnHoursUpdate(obj);
                    break;
                case TimeOffPoliciesFields.EarnPeriod_Property:
                    SetEarnPeriodUpdate(obj);
                    break;
                case TimeOffPoliciesFields.ResetAt_Property:
                    SetResetAtUpdate(obj);
                    break;
                case TimeOffPoliciesFields.CarryOverHours_Property:
                    SetCarryOverHoursUpdate(obj);
                    break;
                case TimeOffPoliciesFields.DoNotExceedHours_Property:
                    SetDoNotExceedHoursUpdate(obj);
                    break;
                case TimeOffPoliciesFields.OverdraftHours_Property:
                    SetOverdraftHoursUpdate(obj);
                    break;
                case TimeOffPoliciesFields.Notes_Property:
                    SetNotes(obj);
                    break;
                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        /// <summary>
        /// Every property is editable, including the date stamps.
        /// </summary>
        public override bool GetPropertyReadOnly(string sDbColumn)
        {
            return false;
        }

        /// <summary>
        /// The user and reason lists reload the global caches before building choices, requesting a
        /// none option and no all option. The two code fields use the local translation tables.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case TimeOffPoliciesFields.Employee_Property:
                    GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                    return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, true);
                case TimeOffPoliciesFields.Reason_Property:
                    GlobalVars.GlobalTimeOffReasonSet = GetGlobalTimeOffReasonSet(true);
                    return GlobalVars.GlobalTimeOffReasonSet.GetPropertyComboBoxListChoices("", false, true);
                case TimeOffPoliciesFields.EarnPeriod_Property:
                    return GetEarnPeriodChoices();
                case TimeOffPoliciesFields.ResetAt_Property:
                    return GetResetAtChoices();
                default:
                    return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
            }
        }

        /// <summary>
        /// Adds the editor entries in five categories ordered 1 to 5: name and description,
        /// accrual, reset, overdraft and history. AccrueDay, DateOfHire, LastUpdate and
        /// LastDeferredUpdate are bound to their raw columns. The rest use TimeOffPoliciesFields
        /// codes handled by GetPropertyObjectValue and SetPropertyObjectValue.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "User", TimeOffPoliciesFields.Employee_Property,
                                               new Attribute[]{
                                                                new CategorySorterAttribute("Name and Description", 1, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Accruals for this employee"),
                                                                new BrowsableAttribute(true),
                                                                new PropertyOrderAttribute(1)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Reason", TimeOffPoliciesFields.Reason_Property,
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Name and Description", 1, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("The reason for accrual"),
                                                                new BrowsableAttribute(true),
                                                                new PropertyOrderAttribute(2)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Available", TimeOffPoliciesFields.AvailableHours_Property,
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Accrual", 2, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Hours available for time off"),
                                                                new BrowsableAttribute(true),
                                                                new ColumnHorzAlignAttribute((int)PanelListView.ColumnAlignment.Right),
                                                                new PropertyOrderAttribute(1)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Accrue hours", TimeOffPoliciesFields.EarnHours_Property,
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Accrual", 2, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Accrue hours for each time period that has passed"),
                                                                new BrowsableAttribute(true),
                                                                new ColumnHorzAlignAttribute((int)PanelListView.ColumnAlignment.Right),
                                                                new PropertyOrderAttribute(2)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Accrual period", TimeOffPoliciesFields.EarnPeriod_Property,
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Accrual", 2, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("When new hours are accrued"),
                                                                new BrowsableAttribute(true),
                                                                new PropertyOrderAttribute(3)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Accrual day", "AccrueDay",
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Accrual", 2, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Which day to accrue new hours"),
                                                                new BrowsableAttribute(true),
                                                                new PropertyOrderAttribute(4)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Date of hire", "DateOfHire",
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Accrual", 2, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Which day to accrue new hours"),
                                                                new BrowsableAttribute(true),
                                                                new PropertyOrderAttribute(5)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Do not exceed hours", TimeOffPoliciesFields.DoNotExceedHours_Property,
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Accrual", 2, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Do not allow accruals to exceed these hours"),
                                                                new BrowsableAttribute(true),
                                                                new ColumnHorzAlignAttribute((int)PanelListView.ColumnAlignment.Right),
                                                                new PropertyOrderAttribute(6)}));

            // The ResetAt field in the Reset category; its choices come from GetResetAtChoices.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Reset to zero", TimeOffPoliciesFields.ResetAt_Property,
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Reset", 3, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Hours available for time off"),
                                                                new BrowsableAttribute(true),
                                                                new PropertyOrderAttribute(1)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Carry over when reset", TimeOffPoliciesFields.CarryOverHours_Property,
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Reset", 3, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Hours to carry over when resetting"),
                                                                new BrowsableAttribute(true),
                                                                new ColumnHorzAlignAttribute((int)PanelListView.ColumnAlignment.Right),
                                                                new PropertyOrderAttribute(2)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Overdraft hours", TimeOffPoliciesFields.OverdraftHours_Property,
                                                new Attribute[]{
                                                                new CategorySorterAttribute("Allow overdraft", 4, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Allow employee to use more hours than they have available"),
                                                                new BrowsableAttribute(true),
                                                                new ColumnHorzAlignAttribute((int)PanelListView.ColumnAlignment.Right),
                                                                new PropertyOrderAttribute(1)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "History", TimeOffPoliciesFields.Notes_Property,
                                                new Attribute[]{
                                                                new CategorySorterAttribute("History", 5, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Historical activity for this time off policy"),
                                                                new BrowsableAttribute(true),
                                                                new PropertyOrderAttribute(1)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Last update", "LastUpdate",
                                                new Attribute[]{
                                                                new CategorySorterAttribute("History", 5, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Last time this policy was updated"),
                                                                new BrowsableAttribute(true),
                                                                new PropertyOrderAttribute(2)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Last deferred update", "LastDeferredUpdate",
                                                new Attribute[]{
                                                                new CategorySorterAttribute("History", 5, (int)CategorySorters.MAX_ORDER),
                                                                new DescriptionAttribute("Last time this policy was updated"),
                                                                new BrowsableAttribute(true),
                                                                new PropertyOrderAttribute(3)}));

            return PropertyDescriptors;
        }

        #endregion Property Grid

        #endregion BaseDataSet Overrides
    }
}
