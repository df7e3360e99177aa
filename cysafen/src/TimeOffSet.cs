/*
 * Holds time-off request rows from the TimeOff table and keeps their fields consistent while a
 * user edits them. The constructor wires OleDb commands onto the shared DataAdapter, and each
 * query method swaps in its own select command and calls Fill, so the loaded rows reflect the last
 * query run. Hours and days are stored as whole numbers scaled by 3600. Property edits go through
 * the Set...Update methods, which recompute end, return, hours and days from the employee's
 * schedule, with bInsideDateUpdate stopping re-entry. Hour and status changes feed
 * UpdateTimeOffPolicy, and the other overrides supply filters, calendar rows, grid columns, menus
 * and property descriptors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;

namespace cysafen
{
    /// <summary>
    /// Record set for time-off requests; one instance can hold the rows of a query and also act as
    /// a single loaded record whose values are read and written through GetValue and SetValue from
    /// the base class.
    /// </summary>
    public class TimeOffSet : BaseDataSet
    {
        /// <summary>
        /// Sets the table metadata the base class reads, then builds the four adapter commands.
        /// Each command's parameter list must follow the exact order of the "?" markers in its SQL
        /// text, because OleDb binds placeholders by position, not by name.
        /// </summary>
        public TimeOffSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "TimeOff";
            sDbNameColumn = "Description";
            sImageName = Images.RECORD_TIMEOFF_ENABLED;
            sDisplayName = "Time Off";
            sDisplayNamePlural = "Time Off";
            sDisplayDesc = "Employee time off for vacation, training, comp time, etc.";
            // The start and end columns tell the base class which dates bound a record in
            // time-based views, and the ordering puts the most recent begin date first.
            sDbStartColumn = "BeginDate";
            sDbEndColumn = "EndDate";
            sDbOrderBy = "TimeOff.BeginDate";
            bOrderByAscending = false;

            // property attributes
            sValueLabel = "Hours";
            sAllItems = "All time off";

            // Opening the properties of a time-off record needs the UR_VIEW_TO right rather than
            // admin status.
            bUIActionPropertiesRequiresAdmin = false;
            nUIActionPropertiesRequiresRight = UserSet.UR_VIEW_TO;

            // Default select loads every row; the query methods below replace this command before
            // their own Fill calls.
            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM TimeOff ORDER BY TimeOff.BeginDate", Connection);
            SelectCommand.CommandTimeout = 30;

            // The twenty-two SET markers are followed by the WHERE marker, so the parameters below
            // run from Modified to CorrectionID and then GUID. Created is not in the list, so an
            // update leaves the original submit time untouched.
            UpdateCommand = new System.Data.OleDb.OleDbCommand(
                "UPDATE TimeOff SET Modified = ?, UserID = ?, GroupID = ?, ReasonID = ?, Description = ?, BeginDate = ?, EndDate = ?, ReturnDate = ?, HoursOff = ?, DaysOff = ?, Missed = ?, CoworkersOut = ?, FMLA = ?, Scheduled = ?, Leave = ?, HoursPaid = ?, HoursUnpaid = ?, Status = ?, ApprovedBy = ?, DisapprovedBy = ?, Comments = ?, CorrectionID = ? WHERE (GUID = ?)",
                Connection);
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID", System.Data.OleDb.OleDbType.VarWChar, 255, "UserID"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GroupID", System.Data.OleDb.OleDbType.VarWChar, 255, "GroupID"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ReasonID", System.Data.OleDb.OleDbType.VarWChar, 255, "ReasonID"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Description", System.Data.OleDb.OleDbType.VarWChar, 1073741823, "Description"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("BeginDate", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "BeginDate"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("EndDate", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "EndDate"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ReturnDate", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "ReturnDate"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("HoursOff", System.Data.OleDb.OleDbType.Integer, 4, "HoursOff"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("DaysOff", System.Data.OleDb.OleDbType.Integer, 4, "DaysOff"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Missed", System.Data.OleDb.OleDbType.Integer, 4, "Missed"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("CoworkersOut", System.Data.OleDb.OleDbType.Integer, 4, "CoworkersOut"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("FMLA", System.Data.OleDb.OleDbType.Integer, 4, "FMLA"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Scheduled", System.Data.OleDb.OleDbType.Integer, 4, "Scheduled"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Leave", System.Data.OleDb.OleDbType.Integer, 4, "Leave"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("HoursPaid", System.Data.OleDb.OleDbType.Integer, 4, "HoursPaid"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("HoursUnpaid", System.Data.OleDb.OleDbType.Integer, 4, "HoursUnpaid"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Status", System.Data.OleDb.OleDbType.Integer, 4, "Status"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ApprovedBy", System.Data.OleDb.OleDbType.VarWChar, 255, "ApprovedBy"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("DisapprovedBy", System.Data.OleDb.OleDbType.VarWChar, 255, "DisapprovedBy"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Comments", System.Data.OleDb.OleDbType.VarWChar, 1073741823, "Comments"));
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("CorrectionID", System.Data.OleDb.OleDbType.VarWChar, 255, "CorrectionID"));
            // GUID is added last because it binds to the WHERE marker at the end of the statement;
            // moving it would shift every value into the wrong column.
            UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

            // Unlike the update, the insert writes GUID and Created first, so its parameter list
            // starts with those two and otherwise follows the same column order.
            InsertCommand = new System.Data.OleDb.OleDbCommand(
                "INSERT INTO TimeOff ([GUID], [Created], [Modified], [UserID], [GroupID], [ReasonID], [Description], [BeginDate], [EndDate], [ReturnDate], [HoursOff], [DaysOff], [Missed], [CoworkersOut], [FMLA], [Scheduled], [Leave], [HoursPaid], [HoursUnpaid], [Status], [ApprovedBy], [DisapprovedBy], [Comments], [CorrectionID]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                Connection);
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Created", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID", System.Data.OleDb.OleDbType.VarWChar, 255, "UserID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GroupID", System.Data.OleDb.OleDbType.VarWChar, 255, "GroupID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ReasonID", System.Data.OleDb.OleDbType.VarWChar, 255, "ReasonID"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Description", System.Data.OleDb.OleDbType.VarWChar, 1073741823, "Description"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("BeginDate", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "BeginDate"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("EndDate", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "EndDate"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ReturnDate", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "ReturnDate"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("HoursOff", System.Data.OleDb.OleDbType.Integer, 4, "HoursOff"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("DaysOff", System.Data.OleDb.OleDbType.Integer, 4, "DaysOff"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Missed", System.Data.OleDb.OleDbType.Integer, 4, "Missed"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("CoworkersOut", System.Data.OleDb.OleDbType.Integer, 4, "CoworkersOut"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("FMLA", System.Data.OleDb.OleDbType.Integer, 4, "FMLA"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Scheduled", System.Data.OleDb.OleDbType.Integer, 4, "Scheduled"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Leave", System.Data.OleDb.OleDbType.Integer, 4, "Leave"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("HoursPaid", System.Data.OleDb.OleDbType.Integer, 4, "HoursPaid"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("HoursUnpaid", System.Data.OleDb.OleDbType.Integer, 4, "HoursUnpaid"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Status", System.Data.OleDb.OleDbType.Integer, 4, "Status"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ApprovedBy", System.Data.OleDb.OleDbType.VarWChar, 255, "ApprovedBy"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("DisapprovedBy", System.Data.OleDb.OleDbType.VarWChar, 255, "DisapprovedBy"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Comments", System.Data.OleDb.OleDbType.VarWChar, 1073741823, "Comments"));
            InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("CorrectionID", System.Data.OleDb.OleDbType.VarWChar, 255, "CorrectionID"));

            // Custom columns are appended to both commands after their fixed parameters exist; the
            // flag is false for the update and true for the insert.
            AddCustomColumns(UpdateCommand, ColumnSet.VIEW_TYPE.TIMEOFF, false);
            AddCustomColumns(InsertCommand, ColumnSet.VIEW_TYPE.TIMEOFF, true);

            // Rows are deleted by GUID alone, the same key the update uses in its WHERE clause.
            DeleteCommand = new System.Data.OleDb.OleDbCommand("DELETE FROM TimeOff WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

            // The adapter uses these four commands when the base class fills or saves the data
            // set; the query methods later replace only SelectCommand.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Lets the base class make a fresh, empty TimeOffSet that shares this instance's
        /// GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new TimeOffSet(GlobalVars);
        }

        /// <summary>
        /// Fills defaults into a new row before it is shown. Leave "1" reads as Paid and Status "1"
        /// as Submitted in GetLeaveName and GetStatusName.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            // HoursOff is seconds (28800 / 3600 = 8), while DaysOff is days multiplied by 3600, as
            // SetDaysOffNoUpdate stores it.
            NewRow["HoursOff"] = "28800";   // 8 hours
            NewRow["DaysOff"] = "3600";   // 1 day
            NewRow["Missed"] = "0";
            NewRow["CoworkersOut"] = "0";
            NewRow["FMLA"] = "0";
            NewRow["Scheduled"] = "0";
            NewRow["Leave"] = "1";
            NewRow["HoursPaid"] = "0";
            NewRow["HoursUnpaid"] = "0";
            NewRow["Status"] = "1";
            // With no one logged in the new row keeps an empty UserID; otherwise the request is
            // owned by the login user.
            if (GlobalVars.UserLogin != null)
            {
                NewRow["UserID"] = GlobalVars.UserLogin.sUserId;
            }
        }

        /// <summary>
        /// Loads only the GUID column of every TimeOff row and reports whether at least one came
        /// back; the select command of this instance is left pointing at that query.
        /// </summary>
        public bool HasRecords()
        {
            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT GUID FROM TimeOff", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nCount = 0;
            DataTable Dt = Tables["TimeOff"];
            if (Dt != null)
            {
                nCount = Dt.Rows.Count;
            }
            return (nCount > 0);
        }

        /// <summary>
        /// Loads the requests of one user that touch the range StartDate to EndDate, skipping rows
        /// that carry a CorrectionID, and returns how many rows were loaded. All bounds here are
        /// inclusive.
        /// </summary>
        public int QueryByValues(string sUserId, DateTime StartDate, DateTime EndDate)
        {
            string sWhereClause = "UserID LIKE ?";
            if (sWhereClause.Length > 0)
            {
                sWhereClause += " AND ";
            }

            // A row matches if it begins inside the range, ends inside it, or spans it. For a
            // range of 10 to 17 January, a request from 8 to 12 January matches by its end, and
            // one from 8 to 20 January matches only the span test.
            string sBegin = "";
            string sEnd = "";
            string sSpan = "";
            sBegin += "(BeginDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + ") AND ";
            sBegin += "(BeginDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";

            sEnd += "(EndDate   >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + ") AND ";
            sEnd += "(EndDate   <= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";

            sSpan += "(BeginDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + ") AND ";
            sSpan += "(EndDate   >= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";

            sWhereClause += "((" + sBegin + ") OR (" + sEnd + ") OR (" + sSpan + "))";

            if (sWhereClause.Length > 0)
            {
                sWhereClause += " AND ";
            }
            // Rows whose CorrectionID is null or empty are kept; any row with a CorrectionID value
            // is left out.
            sWhereClause += "(CorrectionID IS NULL OR CorrectionID = '')";

            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM TimeOff WHERE " + sWhereClause, Connection);
            // The user id is the only bound parameter, for the single "?" in the clause; a null id
            // becomes an empty string, which only matches rows with an empty UserID.
            SelectCommand.Parameters.AddWithValue("UserID", sUserId ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            // The count comes from the TimeOff table the Fill just loaded, or 0 if no such table
            // exists.
            int nCount = 0;
            DataTable Dt = Tables["TimeOff"];
            if (Dt != null)
            {
                nCount = Dt.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// Loads every request of one user, of any date, that has no CorrectionID, and returns the
        /// number of rows loaded.
        /// </summary>
        public int QueryByUser(string sUserGuid)
        {
            string sWhereClause = "UserID LIKE ?";
            if (sWhereClause.Length > 0)
            {
                sWhereClause += " AND ";
            }

            sWhereClause += "(CorrectionID IS NULL OR CorrectionID = '')";

            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM TimeOff WHERE " + sWhereClause, Connection);
            SelectCommand.Parameters.AddWithValue("UserID", sUserGuid ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nCount = 0;
            DataTable Dt = Tables[sDbTable];
            if (Dt != null)
            {
                nCount = Dt.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// Same overlap test as QueryByValues, but the begin and end tests use a strict upper
        /// bound, so a request that begins or ends exactly at EndDate only matches if it also spans
        /// the range.
        /// </summary>
        public int QueryByUser(string sUserId, DateTime StartDate, DateTime EndDate)
        {
            string sWhereClause = "UserID LIKE ?";
            if (sWhereClause.Length > 0)
            {
                sWhereClause += " AND ";
            }

            string sBegin = "";
            string sEnd = "";
            string sSpan = "";
            sBegin += "BeginDate >= "   + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
            sBegin += "BeginDate <  "   + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

            sEnd += "EndDate   >= "   + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
            sEnd += "EndDate   <  "   + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

            sSpan += "BeginDate <= "    + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
            sSpan += "EndDate   >= "    + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

            sWhereClause += "((" + sBegin + ") OR (" + sEnd + ") OR (" + sSpan + "))";

            if (sWhereClause.Length > 0)
            {
                sWhereClause += " AND ";
            }
            sWhereClause += "(CorrectionID IS NULL OR CorrectionID = '')";

            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM TimeOff WHERE " + sWhereClause, Connection);
            SelectCommand.Parameters.AddWithValue("UserID", sUserId ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nCount = 0;
            DataTable Dt = Tables[sDbTable];
            if (Dt != null)
            {
                nCount = Dt.Rows.Count;
            }
            return nCount;
        }


        /// <summary>
        /// Loads all requests for one reason that have no CorrectionID and returns the row count; a
        /// null reason is bound as an empty string.
        /// </summary>
        public int QueryByReason(string sTimeOffReasonId)
        {
            string sWhereClause = "ReasonID LIKE ?";
            if (sWhereClause.Length > 0)
            {
                sWhereClause += " AND ";
            }

            sWhereClause += "(CorrectionID IS NULL OR CorrectionID = '')";

            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM TimeOff WHERE " + sWhereClause, Connection);
            SelectCommand.Parameters.AddWithValue("ReasonID", sTimeOffReasonId ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nCount = 0;
            DataTable Dt = Tables[sDbTable];
            if (Dt != null)
            {
                nCount = Dt.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// Loads the requests in a date range, filtered by reason only when one is given; no
        /// CorrectionID condition is added here, so rows with a CorrectionID are returned as well.
        /// </summary>
        public int QueryByReason(string sTimeOffReasonId, DateTime StartDate, DateTime EndDate)
        {
            string sWhereClause = "";
            // The reason clause and its parameter are added under the same test, which keeps the
            // number of "?" markers equal to the number of bound parameters.
            bool bHasReason = ((sTimeOffReasonId != null) && (sTimeOffReasonId.Length > 0));
            if (bHasReason)
            {
                sWhereClause += "ReasonID LIKE ? AND ";
            }

            string sBegin = "";
            string sEnd = "";
            string sSpan = "";
            sBegin += "BeginDate >= "   + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
            sBegin += "BeginDate <  "   + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

            sEnd   += "EndDate   >= "   + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
            sEnd   += "EndDate   <  "   + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

            sSpan  += "BeginDate <= "   + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
            sSpan  += "EndDate   >= "   + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

            sWhereClause += "((" + sBegin + ") OR (" + sEnd + ") OR (" + sSpan + "))";

            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM TimeOff WHERE " + sWhereClause, Connection);
            if (bHasReason)
            {
                SelectCommand.Parameters.AddWithValue("ReasonID", sTimeOffReasonId);
            }
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nCount = 0;
            DataTable Dt = Tables[sDbTable];
            if (Dt != null)
            {
                nCount = Dt.Rows.Count;
            }
            return nCount;
        }

        /// <summary>
        /// Loads requests in a date range, optionally narrowed to one reason and one employee,
        /// using exact matches rather than LIKE. Either filter is dropped when its argument is null
        /// or empty, so passing neither returns every request that overlaps the range.
        /// </summary>
        public int QueryByReasonAndUser(string sTimeOffReasonId, string sUserId, DateTime StartDate, DateTime EndDate)
        {
            string sWhereClause = "";
            if (!string.IsNullOrEmpty(sTimeOffReasonId))
            {
                sWhereClause += "ReasonID = ? AND ";
            }

            string sBegin = "";
            string sEnd = "";
            string sSpan = "";
            sBegin += "BeginDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
            sBegin += "BeginDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

            sEnd += "EndDate   >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
            sEnd += "EndDate   <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

            sSpan += "BeginDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
            sSpan += "EndDate   >= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

            sWhereClause += "((" + sBegin + ") OR (" + sEnd + ") OR (" + sSpan + "))";

            // The user test goes after the date clause, so in the final text the reason marker, if
            // any, comes before the user marker.
            if (!string.IsNullOrEmpty(sUserId))
            {
                sWhereClause += " AND ";
                sWhereClause += "UserID = ?";
            }

            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM TimeOff WHERE " + sWhereClause, Connection);
            // Parameters are added in the same order as their markers in the text: reason first,
            // user second.
            if (!string.IsNullOrEmpty(sTimeOffReasonId))
            {
                SelectCommand.Parameters.AddWithValue("ReasonID", sTimeOffReasonId);
            }
            if (!string.IsNullOrEmpty(sUserId))
            {
                SelectCommand.Parameters.AddWithValue("UserID", sUserId);
            }
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nCount = 0;
            DataTable Dt = Tables[sDbTable];
            if (Dt != null)
            {
                nCount = Dt.Rows.Count;
            }
            return nCount;
        }


        /// <summary>
        /// Totals the hours of the filtered user's requests that fall inside the range, returning
        /// null when there are no requests or none has hours inside the range. When the display
        /// options give no user, the login user is used.
        /// </summary>
        public RecordSetListValue QueryTotalHours(BaseDisplayOptions DisplayOptions, DateTime StartDate, DateTime EndDate, string sTimeOffReasonId)
        {
            // get a list of all the time off requests for our user
            string sFilteredUserId;
            string sDescription;
            DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, false, out sFilteredUserId, out sDescription);
            if (string.IsNullOrEmpty(sFilteredUserId))
            {
                sFilteredUserId = GlobalVars.UserLogin.sUserId;
            }

            // A separate TimeOffSet runs the query so the rows already loaded in this instance are
            // not replaced.
            TimeOffSet TimeOffs = new TimeOffSet(GlobalVars);
            TimeOffs.QueryByReasonAndUser(sTimeOffReasonId, sFilteredUserId, StartDate, EndDate);

            DataTable Dt = TimeOffs.Tables[TimeOffs.sDbTable];
            if ((Dt == null) || (Dt.Rows == null))
            {
                return null;
            }
            if (Dt.Rows.Count == 0)
            {
                return null;
            }

            RecordSetListValue ListValue = new RecordSetListValue();
            ListValue.bValuesQueried = true;
            double dTotal = 0;
            foreach (DataRow Row in Dt.Rows)
            {
                string sTimeOffGuid = Row["GUID"].ToString();

                // Each row is loaded as its own record so its schedule-based hours can be
                // computed; GetScheduledHours counts only the part inside StartDate to EndDate.
                // For requests giving 8 and 4 hours in range, DoubleValue ends at 12 and Values
                // holds 8 then 4.
                TimeOffSet TimeOff = GetTimeOffSet(sTimeOffGuid, false);
                if (TimeOff != null)
                {
                    // only the hours inside the requested range
                    double dDur = TimeOff.GetScheduledHours(StartDate, EndDate);
                    if (dDur > 0)
                    {
                        dTotal += dDur;
                        ListValue.DoubleValue = dTotal;
                        ListValue.Recordsets.Add(TimeOff);
                        ListValue.Values.Add(dDur);
                    }
                }
            }

            // Records with zero or negative hours in range are never added, so a zero total here
            // means nothing was added and null is returned.
            if (ListValue.DoubleValue == 0)
            {
                if ((ListValue.Recordsets == null) || (ListValue.Recordsets.Count == 0))
                {
                    return null;
                }
            }

            return ListValue;
        }

        /// <summary>
        /// Only the UserID is copied, and only from another TimeOffSet; any other source type
        /// leaves this record unchanged.
        /// </summary>
        public override void CopyValuesFromRecordset(BaseDataSet SrcRecordset)
        {
            if (SrcRecordset == null)
            {
                return;
            }

            if (SrcRecordset is TimeOffSet)
            {
                SetValue("UserID",      SrcRecordset.GetValue("UserID"));
                return;
            }
        }

        /// <summary>
        /// Every property edit is allowed without prompting the user.
        /// </summary>
        public override bool UIActionCanSetPropertyValue(BaseDisplayOptions DisplayOptions, 
            BaseDataSet RowRecordset, string sDbColumn, object OldValue, object NewValue,
            out bool bCanSetValueAfterPrompt, out List<Prompt> Prompts)
        {
            bCanSetValueAfterPrompt = true;
            Prompts = null;

            return true;
        }

        /// <summary>
        /// Applies an edit made in a totals grid cell for a time period. An empty old value creates
        /// a new request with the entered hours; otherwise the new value is handed to the first
        /// existing request behind the cell and saved. sUpdatedRecordId is only set when a new
        /// request is created.
        /// </summary>
        public override void UIActionSetTimePeriodValue(RecordsetGridDisplayOptions DisplayOptions, 
            BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, object NewValue, object OldValue, 
            out string sUpdatedRecordId)
        {
            sUpdatedRecordId = "";
            // A null new value does nothing.
            if (NewValue == null)
            {
                return;
            }

            // Null, DBNull and empty strings all count as an empty cell, which is what sends the
            // edit down the create path.
            if (OldValue == null ||
                OldValue is System.DBNull ||
                (OldValue is string && string.IsNullOrEmpty(OldValue as string)))
            {
                // add a new time off
                UIActionAddNewTimeOff(DisplayOptions, RowRecordset, StartDate, Globals.StringToDouble(NewValue),
                    out sUpdatedRecordId);
                return;
            }

            // our values should be RecordSetListValues
            if (NewValue != null && NewValue is string)
            {
                NewValue = new RecordSetListValue(NewValue as string, false);
            }
            if (OldValue != null && OldValue is string)
            {
                OldValue = new RecordSetListValue(OldValue as string, false);
            }

            RecordSetListValue NewValues     = NewValue as RecordSetListValue;
            RecordSetListValue OldValues = OldValue as RecordSetListValue;

            // Equal totals mean nothing changed, and negative totals are rejected without any
            // change.
            if (NewValues.DoubleValue == OldValues.DoubleValue)
            {
                // no change
                return;
            }
            if (NewValues.DoubleValue < 0)
            {
                // we do not allow this
                return;
            }

            // our old values should be valid
            if (OldValues.Recordsets.Count == 0)
            {
                // A parsed value can hold a total without the records behind it, so the records
                // are queried again for the same row and range.
                OldValues = new TimeOffSet(GlobalVars).QueryRecordSetListValue(
                    DisplayOptions, RowRecordset, StartDate, EndDate, OldValue);
            }
            if (OldValues.Recordsets.Count == 0)
            {
                // this cannot be done as we have no old recordset!
                return;
            }
            // Only a TimeOffSet can take an hours update here; any other kind of first record ends
            // the edit.
            if (!(OldValues.Recordsets[0] is TimeOffSet))
            {
                return;
            }

            // Just the first record in the list is changed; SetHoursOffUpdate also moves its end
            // and return dates and adjusts the policy balance before Update saves it.
            TimeOffSet TimeOff = OldValues.Recordsets[0] as TimeOffSet;
            if (TimeOff == null)
            {
                return;
            }

            // update the one record that fits our reason
            TimeOff.SetHoursOffUpdate(NewValues);
            TimeOff.Update();
        }

        /// <summary>
        /// Builds the value of a totals grid cell: all requests for the row's reason or employee in
        /// the range, with each request's full HoursOff and their sum. With no row record, or no
        /// matching requests, the old cell text is parsed instead.
        /// </summary>
        public override RecordSetListValue QueryRecordSetListValue(
            BaseDisplayOptions DisplayOptions, BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, object OldValue)
        {
            if (RowRecordset == null)
            {
                // convert into a list
                return new RecordSetListValue(OldValue as string, false);
            }

            // Get the time off requests in our totals grid time range
            // Based on the record type that is selected - either reason or employee

            // get the filter values
            string sReasonId = "";
            string sEmployeeId = "";
            // A reason row filters by reason, a time-off row filters by its employee, and any
            // other row type adds no filter of its own.
            if (RowRecordset is TimeOffReasonSet)
            {
                sReasonId = RowRecordset.GetGUID();
            }
            else if (RowRecordset is TimeOffSet)
            {
                sEmployeeId = (RowRecordset as TimeOffSet).GetEmployeeId();
            }
            // The employee falls back first to the user chosen in the display options and then to
            // the login user, so a query always names one employee.
            if (string.IsNullOrEmpty(sEmployeeId) && (DisplayOptions != null))
            {
                sEmployeeId = DisplayOptions.GetFilteredUserId(GlobalVars.UserLogin);
            }
            if (string.IsNullOrEmpty(sEmployeeId))
            {
                sEmployeeId = GlobalVars.UserLogin.sUserId;
            }

            // query all time offs for our criteria
            TimeOffSet Recordset = new TimeOffSet(GlobalVars);
            // The query runs on a separate TimeOffSet, leaving this instance's loaded rows alone.
            if (Recordset.QueryByReasonAndUser(sReasonId, sEmployeeId, StartDate, EndDate) == 0)
            {
                return new RecordSetListValue(OldValue as string, false);
            }

            RecordSetListValue Value = new RecordSetListValue();
            DataTable Dt = Recordset.Tables[Recordset.sDbTable];
            if (Dt == null)
            {
                return new RecordSetListValue(OldValue as string, false);
            }

            foreach (DataRow Row in Dt.Rows)
            {
                string sGuid = Row["GUID"].ToString();
                TimeOffSet TimeOff = GetTimeOffSet(sGuid, true);
                if (TimeOff != null)
                {
                    // Each request counts its whole HoursOff here, not just the part inside the
                    // range as QueryTotalHours does.
                    double dValue = TimeOff.GetHoursOff();
                    Value.Recordsets.Add(TimeOff);
                    Value.Values.Add(dValue);
                    Value.DoubleValue += dValue;
                }
            }
            return Value;
        }

        /// <summary>
        /// Creates and saves a new request with dAddHours starting on StartDate, for the employee
        /// chosen in the grid filter. A login with both a user name and a user id is required, and
        /// zero hours creates nothing.
        /// </summary>
        public void UIActionAddNewTimeOff(RecordsetGridDisplayOptions DisplayOptions, 
            BaseDataSet RowRecordset, DateTime StartDate, double dAddHours, out string sUpdatedRecordId)
        {
            sUpdatedRecordId = "";
            if (GlobalVars.UserLogin == null || 
                string.IsNullOrEmpty(GlobalVars.UserLogin.sUsername) ||
                string.IsNullOrEmpty(GlobalVars.UserLogin.sUserId))
            {
                throw new Exception("Requires user login (UIActionAddNewTimeOff)");
            }
            if (dAddHours == 0)
            {
                return;
            }

            // get the employee GUID
            string sEmployeeGuid = DisplayOptions.GetFilterValue("Users");
            // An empty "Users" filter means the login user's own request.
            if (string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Users")))
            {
                sEmployeeGuid = GlobalVars.UserLogin.sUserId;
            }
            // make sure we are not using a group (for time off)
            bool bIsGroup = (new UserSet(GlobalVars)).IsGroupStatic(sEmployeeGuid);
            // When the id is empty or names a group, the request goes to the id returned by
            // QueryFirstAdminUserId.
            if (string.IsNullOrEmpty(sEmployeeGuid) || bIsGroup)
            {
                // only for managers
                sEmployeeGuid = (new UserSet(GlobalVars)).QueryFirstAdminUserId();
            }

            // get the start date
            // we need to figure out what our start date is based on when the schedule starts
            // Try to get the schedule time for the employee for the week so far
            // That will get us the beginning work hour of the day
            DateTime Dt = StartDate.Date;
            // The begin time defaults to 8:00 on the chosen day. If the schedule's first working
            // hour has a year after 1970 and a non-zero hour, only its hour is used, so a first
            // working time of 7:30 gives a begin of 7:00.
            Dt = new DateTime( Dt.Year, Dt.Month, Dt.Day, 8, 0, 0);

            ScheduleSet Schedule = new ScheduleSet(GlobalVars);
            DateTime FirstWorkingHour = Schedule.GetFirstWorkingHour(sEmployeeGuid, StartDate.Date);
            if (FirstWorkingHour.Year > 1970 && FirstWorkingHour.Hour > 0)
            {
                Dt = new DateTime(Dt.Year, Dt.Month, Dt.Day, FirstWorkingHour.Hour, 0, 0);
            }

            // reason
            string sReasonGuid = "";
            // The reason comes only from a reason row; for any other row the reason is set to an
            // empty string, which SetReasonId stores as a cleared value.
            if (RowRecordset is TimeOffReasonSet)
            {
                sReasonGuid = RowRecordset.GetGUID();
            }

            TimeOffSet NewTimeOff = new TimeOffSet(GlobalVars);
            // The record is created before any setter runs, so the setters have a row to write
            // into.
            NewTimeOff.CreateRecord();

            // to be safe, copy all field values from the selected row recordset
            if (RowRecordset != null)
            {
                // The copy runs first so the explicit setters after it decide the final employee,
                // reason, begin and hours.
                NewTimeOff.CopyValuesFromRecordset(RowRecordset);
            }

            // the log in user is not under the employee guid
            // we cannot change a record to a different user, so we have to compensate by setting it after the copy is done
            NewTimeOff.SetUserIdUpdate(sEmployeeGuid);
            NewTimeOff.SetReasonIdUpdate(sReasonGuid);
            // Begin is set before hours so that SetHoursOffUpdate can compute the end date from
            // the new begin; since the begin is not at midnight, SetBeginDateUpdate keeps the
            // chosen hour.
            NewTimeOff.SetBeginDateUpdate(Dt);
            NewTimeOff.SetHoursOffUpdate(dAddHours);
            NewTimeOff.Update();

            // The GUID is read after Update so the caller gets the id of the saved record.
            sUpdatedRecordId = NewTimeOff.GetGUID();
        }

        /// <summary>
        /// Runs a script against this record and returns its text result. An empty id or unknown
        /// script gives an empty string, a script not available to the login user gives a fixed
        /// message, and any exception is returned as its message text.
        /// </summary>
        public override string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
        {
            try
            {
                if (string.IsNullOrEmpty(sScriptId))
                {
                    return "";
                }
                ScriptSet Script = GetScriptSet(sScriptId, false);
                if (Script == null)
                {
                    return "";
                }

                if (!Script.CheckAvailableToLoggedInUser())
                {
                    return "Unavailable to this user";
                }

                Script.Options = DisplayOptions;
                // The script receives this record's GUID before it runs, along with the display
                // options.
                Script.sScriptTempTimeOffId = GetValue("GUID");
                return Script.Run(this);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Builds the filter tree in display order: time-off date range, created date range, users,
        /// reasons, status, search fields, the unfiltered choice, then diagnostics nodes.
        /// </summary>
        public override List<TreeListItem> BuildFilterTreeList(int nShowActive)
        {
            // Global caches are checked first so user and reason lists reflect recent changes.
            CheckClearChangedGlobalCaches();

            List<TreeListItem> FilterList = new List<TreeListItem>();
            List<TreeListItem> List = null;


            // Time off date range
            TreeListItem DateRange = new TreeListItem("Date range", "Date range",
                Images.GetImageStatic(Images.CALENDAR_ENABLED), 0);
            FilterList.Add(DateRange);
            List = BuildDatesFilterTreeList(DateRange);
            FilterList.AddRange(List);


            // Created date range
            TreeListItem Created = new TreeListItem("Created", "Created",
                Images.GetImageStatic(Images.CALENDAR_ENABLED), 0);
            FilterList.Add(Created);
            List = BuildDatesFilterTreeList(Created);
            FilterList.AddRange(List);

            // users
            List = BuildUsersFilterTreeList(nShowActive);
            FilterList.AddRange(List);

            // time off reasons
            List = BuildTimeOffReasonFilterTreeList(nShowActive);
            FilterList.AddRange(List);

            // status
            List = BuildTimeOffStatusFilterTreeList();
            FilterList.AddRange(List);

            // search field
            List = BuildSearchFieldsFilterTreeList();
            FilterList.AddRange(List);

            // all or none
            List = BuildUnfilteredFreeList(nShowActive);
            FilterList.AddRange(List);

            AddFilterTreeCreatedDiagnosticsNodes(FilterList);

            return FilterList;
        }

        /// <summary>
        /// Turns the chosen filters into a SQL where clause over TimeOff and its joined tables.
        /// Choosing "Unfiltered", in any letter case, returns an empty clause and skips every other
        /// filter.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhereClause = "";

            // if "Remove filter" is "Unfiltered" - return no where clause
            string sRemovefilter = DisplayOptions.GetFilterValue("Remove filter");
            if (!string.IsNullOrEmpty(sRemovefilter) && string.Compare(sRemovefilter, "Unfiltered", true) == 0)
            {
                return "";
            }

            // To do that we need to know if "Users" is something or not
            // If anything other than "<ALL>" is there, then we need to allow this special where clause
            bool bUsersFilter = !string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Users"));

            // Created range
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"),
                "TimeOff.Created", ref sWhereClause);

            // Time off reason
            AddTimeOffReasonWhereClause(DisplayOptions.GetFilterValue("Reasons"), "TimeOff.ReasonID", ref sWhereClause);

            // status
            BaseDataSet.AddTimeOffStatusWhereClause(DisplayOptions.GetFilterValue("Status"), ref sWhereClause);

            // Time off date range
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Date range"),
                "TimeOff.BeginDate", ref sWhereClause);

            // Search fields
            AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"),
                "TimeOff.Description", ref sWhereClause);

            // always limit the time range to last 90 days and 2 weeks into the future
            // Do not limit it if the user has filtered users
            if (string.IsNullOrEmpty(sWhereClause) &&
                !bUsersFilter)
            {
                // The default window applies only when no other filter produced a clause and no
                // user is filtered. It runs from 14 days before today up to Globals.NextDays(90),
                // both compared against BeginDate.
                int nDaysCount = 90;
                DateTime StartDate   = Globals.GetToday().AddDays(-14);
                DateTime EndDate     = Globals.NextDays(nDaysCount);
                if (!string.IsNullOrEmpty(sWhereClause))
                {
                    sWhereClause += " AND\r\n    ";
                }
                sWhereClause += "TimeOff.BeginDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true);
                sWhereClause += " AND ";
                sWhereClause += "TimeOff.BeginDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);
                // The window actually applied is written to sAutoFilter so it can be shown as a
                // short date range.
                DisplayOptions.sAutoFilter = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
            }

            // Users must always be last!!!
            // Users
            AddUserWhereClause(DisplayOptions.GetFilterValue("Users"), "TimeOff.UserID", ref sWhereClause);

            return sWhereClause;
        }

        /// <summary>
        /// Left outer joins keep requests whose user or reason row is missing; the grid and
        /// calendar columns read Users.[User] and TimeOffReasons.[Name] through them.
        /// </summary>
        public override List<string> GetJoinsList()
        {
            return new List<string>()
            {
                "LEFT OUTER JOIN Users ON (TimeOff.UserID = Users.GUID)",
                "LEFT OUTER JOIN TimeOffReasons ON (TimeOff.ReasonID = TimeOffReasons.GUID)"
            };
        }

        /// <summary>
        /// Returns the select list for calendar items, capped at 500 rows; sFromTable only appears
        /// as a literal text column, and an empty value falls back to the TimeOff table name.
        /// </summary>
        public override string BuildCalendarSelectClause(RecordsetDisplayOptions Options, string sFromTable)
        {
            if (string.IsNullOrEmpty(sFromTable))
            {
                sFromTable = sDbTable;
            }
            // HoursOff is in seconds, so dividing by 3600.0 gives hours; Access has no CAST to
            // NUMERIC, so ROUND gives the same two decimals there. For 27000 seconds the extra
            // column shows 7.50.
            string sHoursOff = "CAST((TimeOff.HoursOff/3600.0) AS NUMERIC (16,2))";
            if (GlobalVars.bMsAccess)
            {
                sHoursOff = "ROUND((TimeOff.HoursOff/3600.0), 2)";
            }

            return "SELECT TOP 500 \r\n" +
                "    TimeOff.GUID AS 'GUID', \r\n" +
                "    TimeOff.Description AS '" + BaseDataSet.COL_CALN_ITEMNAME + "', \r\n" +
                "    TimeOff.BeginDate AS '" + BaseDataSet.COL_CALN_ITEMSTART + "', \r\n" +
                "    TimeOff.EndDate AS '" + BaseDataSet.COL_CALN_ITEMEND + "', \r\n" +
                "    (TimeOff.HoursOff/3600.0) AS '" + BaseDataSet.COL_CALN_ITEMHOURS + "', \r\n" +
                "    Users.[User] AS '" + BaseDataSet.COL_CALN_ITEMEMPL + "', \r\n" +
                "    '" + Images.RECORD_TIMEOFF_ENABLED + "' AS '" + BaseDataSet.COL_CALN_ITEMIMAGE + "', \r\n" +
                "    '0' AS '" + BaseDataSet.COL_CALN_ITEMCOLOR + "', \r\n" +
                "    " + sHoursOff + " AS '" + BaseDataSet.COL_CALN_ITEMEXTRA + "', \r\n" +
                "    TimeOff.Description AS '" + BaseDataSet.COL_CALN_ITEMTOOLTIP + "', \r\n" +
                "    '" + sFromTable + "' AS '" + BaseDataSet.COL_DBTABLE + "', \r\n" +
                "    '' AS '" + BaseDataSet.COL_RECORDSET + "'";
        }

        // ---------- START OF Custom Field Code Region ----------

        public override double GetValue()
        {
            // Returns this record's hours off, converting the stored seconds to hours.
            return GetValueAsDouble("HoursOff") / 3600;
        }

        public override double GetValue(DataRow Row)
        {
            // Reads hours from a given row instead of the loaded record, so grid totals can be
            // computed row by row.
            return Globals.StringToLong(Row["HoursOff"]) / 3600.0;
        }

        public override string GetName()
        {
            // The display name of a request is its reason's name, or an empty string when the
            // reason cannot be found.
            return GetReasonName();
        }

        public string GetEmployeeId()
        {
            return GetValue("UserID");
        }

        public UserSet GetEmployeeUserSet()
        {
            string sUserGuid = GetValue("UserID");
            // Looks up the employee record by the stored UserID; the second argument is passed as
            // false, as in the other lookups here.
            return GetUserSet(sUserGuid, false);
        }

        /// <summary>
        /// Returns an empty string instead of null when the employee record is missing.
        /// </summary>
        public string GetEmployeeName()
        {
            string sUserGuid = GetValue("UserID");
            UserSet User = GetUserSet(sUserGuid, false);
            if (User != null)
            {
                return User.GetName();
            }
            return "";
        }

        public string GetReasonId()
        {
            return GetValue("ReasonID");
        }

        public TimeOffReasonSet GetReasonSet()
        {
            string sTimeOffReasonGuid = GetValue("ReasonID");
            return GetTimeOffReasonSet(sTimeOffReasonGuid, false);
        }

        public string GetReasonName()
        {
            string sTimeOffReasonGuid = GetValue("ReasonID");
            TimeOffReasonSet Reason = GetTimeOffReasonSet(sTimeOffReasonGuid, false);
            if (Reason != null)
            {
                return Reason.GetName();
            }
            return "";
        }

        /// <summary>
        /// Sets the employee from a tree item, a string, or leaves the current id when given
        /// another type. The sNoItems choice and empty text clear the field. A value that is not a
        /// known id is looked up by name or id, and if that still fails the field is left
        /// unchanged.
        /// </summary>
        public void SetUserId(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sValue = GetValue("UserId");
            if (obj is TreeListItem)
            {
                sValue = (obj as TreeListItem).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = obj as string;
            }

            // special case - clear values
            if (sValue == sNoItems)
            {
                sValue = "";
            }
            if (string.IsNullOrEmpty(sValue))
            {
                SetValue("UserId", sValue);
                return;
            }

            // verify that the user exists, if not try to find a user by name
            UserSet TestGroupSet = new UserSet(GlobalVars);
            // Two separate UserSet instances are used, so the name lookup does not reuse the
            // verify check's instance.
            if (!(TestGroupSet.VerifyUserId(sValue)))
            {
                UserSet Group = new UserSet(GlobalVars);
                sValue = Group.QueryByNameOrId(sValue);
                if (!(Group.VerifyUserId(sValue)))
                {
                    return;
                }
            }

            SetValue("UserId", sValue);
        }

        /// <summary>
        /// Runs SetUserId and, when the id changed under a case-insensitive compare, calls
        /// GetUserSet for the new id.
        /// </summary>
        public void SetUserIdUpdate(object obj)
        {
            string sOld = GetValue("UserId");
            SetUserId(obj);
            string sNew = GetValue("UserId");
            if (string.Compare(sOld, sNew, true) != 0)
            {
                GetUserSet(sNew, false);
            }
        }

        /// <summary>
        /// Same rules as SetUserId but for the reason: tree items and strings are accepted,
        /// sNoItems clears, and unknown text is looked up by name or id before being rejected.
        /// </summary>
        public void SetReasonId(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sValue = GetValue("ReasonId");
            if (obj is TreeListItem)
            {
                sValue = (obj as TreeListItem).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = obj as string;
            }

            // special case - clear values
            if (sValue == sNoItems)
            {
                sValue = "";
            }
            if (string.IsNullOrEmpty(sValue))
            {
                SetValue("ReasonId", sValue);
                return;
            }

            // verify that the TimeOffReason exists, if not try to find a TimeOffReason by name
            TimeOffReasonSet TestGroupSet = new TimeOffReasonSet(GlobalVars);
            if (!(TestGroupSet.VerifyReasonId(sValue)))
            {
                TimeOffReasonSet Group = new TimeOffReasonSet(GlobalVars);
                sValue = Group.QueryByNameOrId(sValue);
                if (!(Group.VerifyReasonId(sValue)))
                {
                    return;
                }
            }

            SetValue("ReasonId", sValue);
        }

        /// <summary>
        /// Runs SetReasonId and calls GetTimeOffReasonSet for the new id when it differs, ignoring
        /// letter case, from the old one.
        /// </summary>
        public void SetReasonIdUpdate(object obj)
        {
            string sOld = GetValue("ReasonId");
            SetReasonId(obj);
            string sNew = GetValue("ReasonId");
            if (string.Compare(sOld, sNew, true) != 0)
            {
                GetTimeOffReasonSet(sNew, false);
            }
        }

        /// <summary>
        /// Returns DateTime's default value, year 1, when the stored text is not a valid date;
        /// callers use Year &lt; 1970 as the "no date" test.
        /// </summary>
        public DateTime GetBeginDate()
        {
            string sValue = GetValue("BeginDate");
            if (Globals.IsValidDate(sValue))
            {
                return Globals.StringToDateTime(sValue);
            }
            return new DateTime();
        }

        /// <summary>
        /// Empty text for a missing date; otherwise a short date followed by a short time, both in
        /// the current culture.
        /// </summary>
        public string GetBeginDateAsString()
        {
            DateTime Dt = GetBeginDate();
            if (Dt.Year < 1970)
            {
                return "";
            }
            return Dt.ToShortDateString() + " " + Dt.ToShortTimeString();
        }

        public DateTime GetEndDate()
        {
            string sValue = GetValue("EndDate");
            if (Globals.IsValidDate(sValue))
            {
                return Globals.StringToDateTime(sValue);
            }
            return new DateTime();
        }

        public string GetEndDateAsString()
        {
            DateTime Dt = GetEndDate();
            if (Dt.Year < 1970)
            {
                return "";
            }
            return Dt.ToShortDateString() + " " + Dt.ToShortTimeString();
        }

        /// <summary>
        /// Delegates to ScheduleSet.CalcEndDateByHours for this record's employee, so the result
        /// depends on the employee id already stored.
        /// </summary>
        private DateTime GetEndDateByHours(DateTime Begin, double dHours)
        {
            ScheduleSet Schedule = new ScheduleSet(GlobalVars);
            return Schedule.CalcEndDateByHours(GetEmployeeId(), Begin, dHours, true);
        }

        /// <summary>
        /// Same as GetEndDateByHours but counting days through ScheduleSet.CalcEndDateByDays.
        /// </summary>
        private DateTime GetEndDateByDays(DateTime Begin, double dDays)
        {
            ScheduleSet Schedule = new ScheduleSet(GlobalVars);
            return Schedule.CalcEndDateByDays(GetEmployeeId(), Begin, dDays, true);
        }

        /// <summary>
        /// Same default-date rule as GetBeginDate, for the return date.
        /// </summary>
        public DateTime GetReturnDate()
        {
            string sValue = GetValue("ReturnDate");
            if (Globals.IsValidDate(sValue))
            {
                return Globals.StringToDateTime(sValue);
            }
            return new DateTime();
        }

        public string GetReturnDateAsString()
        {
            DateTime Dt = GetReturnDate();
            if (Dt.Year < 1970)
            {
                return "";
            }
            return Dt.ToShortDateString() + " " + Dt.ToShortTimeString();
        }

        /// <summary>
        /// Hours off as a double, from the stored seconds; 28800 gives 8.0.
        /// </summary>
        public double GetHoursOff()
        {
            return GetValueAsDouble("HoursOff") / 3600.0;
        }
        public string GetHoursOffAsString()
        {
            return GetHoursOff().ToString("F2");
        }

        /// <summary>
        /// Years before 1970 are ignored, so an unset default DateTime is never written over a
        /// stored date.
        /// </summary>
        public void SetBeginDateNoUpdate(DateTime Time)
        {
            if (Time.Year < 1970)
            {
                return;
            }

            // The date is stored as culture-formatted text with the long time form, so seconds are
            // kept.
            string sValue = Time.ToShortDateString() + " " + Time.ToLongTimeString();
            SetValue("BeginDate", sValue);
        }

        /// <summary>
        /// The base class's generic start-date setter maps onto the begin date.
        /// </summary>
        public override void SetStartDateNoUpdate(DateTime Time)
        {
            SetBeginDateNoUpdate(Time);
        }

        public override void SetEndDateNoUpdate(DateTime Time)
        {
            if (Time.Year < 1970)
            {
                return;
            }

            string sValue = Time.ToShortDateString() + " " + Time.ToLongTimeString();
            SetValue("EndDate", sValue);
        }

        public void SetReturnDateNoUpdate(DateTime Time)
        {
            if (Time.Year < 1970)
            {
                return;
            }

            string sValue = Time.ToShortDateString() + " " + Time.ToLongTimeString();
            SetValue("ReturnDate", sValue);
        }

        /// <summary>
        /// Set while a date edit recalculates dependent fields; SetHoursOffUpdate and
        /// SetDaysOffUpdate check it so they do not move the end date in the middle of that work,
        /// and SetBeginDateUpdate returns early when it is already set.
        /// </summary>
        bool bInsideDateUpdate = false;

        /// <summary>
        /// Sets the begin date and then rebuilds the end date, return date, hours and days around
        /// it. Any nested call during that rebuild only stores the begin date.
        /// </summary>
        public void SetBeginDateUpdate(object obj)
        {
            DateTime Time = Globals.StringToDateTime(obj);
            SetBeginDateNoUpdate(Time);
            if (bInsideDateUpdate)
            {
                return;
            }

            bInsideDateUpdate = true;
            // A begin of exactly midnight is treated as a bare date and moved to the next working
            // hour of the employee's schedule; if that is still midnight, 8:00 on the same day is
            // used.
            if (GetBeginDate().Hour == 0)
            {
                if (GetBeginDate().Minute == 0)
                {
                    ScheduleSet Schedule = new ScheduleSet(GlobalVars);
                    Time = Schedule.GetNextWorkingHour(GetEmployeeId(), GetBeginDate(), true);
                    SetBeginDateNoUpdate(Time);
                    if (GetBeginDate().Hour == 0)
                    {
                        if (GetBeginDate().Minute == 0)
                        {
                            Time = new DateTime(GetBeginDate().Year, GetBeginDate().Month, GetBeginDate().Day, 8, 0, 0);
                            SetBeginDateNoUpdate(Time);
                        }
                    }
                }
            }

            DateTime EndDate;
            // With no end date yet, the end becomes one scheduled day after the begin.
            if (GetEndDate().Year < 1970)
            {
                // 1 day later
                ScheduleSet Schedule = new ScheduleSet(GlobalVars);
                EndDate = Schedule.CalcEndDateByDays(GetEmployeeId(), GetBeginDate(), 1, true);
                SetEndDateNoUpdate(EndDate);
            }

            EndDate = GetEndDate();
            // The end is never left before the begin; it is pulled up to match it.
            if (GetBeginDate() > EndDate)
            {
                EndDate = GetBeginDate();
            }

            // When begin and end meet and the record already has hours, the end is pushed out by
            // those hours through the schedule. For example, 8 hours from 9:00 gives the end the
            // schedule returns for 8 worked hours.
            if ((GetBeginDate() == GetEndDate()) && (GetHoursOff() > 0))
            {
                EndDate = GetEndDateByHours(GetBeginDate(), GetHoursOff());
            }
            SetEndDateNoUpdate(EndDate);

            // sync COUNTS with the date range
            ArrayList Sched = new ArrayList();
            ScheduleSet Schedule2 = new ScheduleSet(GlobalVars);
            // The rendered schedule is checked for a flexible pattern; in that case the end is
            // always derived from the stored hours, even if an end date was already set.
            Schedule2.RenderUserSchedule(GetEmployeeId(), GetBeginDate(), GetEndDate(), ref Sched, true);
            if (Schedule2.IsFlex(Sched, 0))
            {
                // for a flexible employee, always sync to hours
                if (GetHoursOff() > 0)
                {
                    EndDate = GetEndDateByHours(GetBeginDate(), GetHoursOff());
                    SetEndDateNoUpdate(EndDate);
                }
            }

            // Return, hours and days are recalculated in this order because hours read the final
            // end date and days read both dates; the flag is cleared only after all three.
            UpdateReturn();
            UpdateHoursOff();
            UpdateDaysOff();
            bInsideDateUpdate = false;
        }

        /// <summary>
        /// Sets the end date and fills in around it. A missing begin takes the end's day at the
        /// schedule's next working hour from midnight, a missing return becomes 8:00 the day after
        /// the end, and a begin later than the new end is pulled back to it.
        /// </summary>
        public void SetEndDateUpdate(object obj)
        {
            DateTime Time = Globals.StringToDateTime(obj);
            SetEndDateNoUpdate(Time);
            // The flag is raised before the recalculation so the hours update below does not move
            // the end date that was just chosen.
            bInsideDateUpdate = true;
            if (GetBeginDate().Year < 1970)
            {
                SetBeginDateNoUpdate(GetEndDate());
                if (GetBeginDate().Year > 1970)
                {
                    DateTime Dt = new DateTime(GetBeginDate().Year, GetBeginDate().Month, GetBeginDate().Day, 0, 0, 0);
                    ScheduleSet Schedule = new ScheduleSet(GlobalVars);
                    Dt = Schedule.GetNextWorkingHour(GetEmployeeId(), Dt, true);
                    SetBeginDateNoUpdate(Dt);
                }
            }
            if (GetReturnDate().Year < 1970)
            {
                DateTime Dt = GetEndDate() + new TimeSpan(1, 0, 0, 0);
                Dt = new DateTime(Dt.Year, Dt.Month, Dt.Day, 8, 0, 0);
                SetReturnDateNoUpdate(Dt);
            }
            if (GetEndDate() < GetBeginDate())
            {
                SetBeginDateNoUpdate(GetEndDate());
            }

            ArrayList sched = new ArrayList();
            ScheduleSet Schedule2 = new ScheduleSet(GlobalVars);
            Schedule2.RenderUserSchedule(GetEmployeeId(), GetBeginDate(), GetEndDate(), ref sched, true);
            UpdateReturn();
            UpdateHoursOff();
            UpdateDaysOff();
            bInsideDateUpdate = false;
        }

        /// <summary>
        /// Sets the return date, turning a bare midnight value into 8:00 on that day. A missing
        /// begin or end date is filled with the return date; hours and days are not recalculated
        /// here.
        /// </summary>
        public void SetReturnDateUpdate(object obj)
        {
            DateTime Time = Globals.StringToDateTime(obj);
            SetReturnDateNoUpdate(Time);
            if (GetReturnDate().Hour == 0)
            {
                if (GetReturnDate().Minute == 0)
                {
                    DateTime Dt = new DateTime(GetReturnDate().Year, GetReturnDate().Month, GetReturnDate().Day, 8, 0, 0);
                    SetReturnDateNoUpdate(Dt);
                }
            }
            if (GetBeginDate().Year < 1970)
            {
                SetBeginDateNoUpdate(GetReturnDate());
            }
            if (GetEndDate().Year < 1970)
            {
                SetEndDateNoUpdate(GetReturnDate());
            }
        }

        /// <summary>
        /// Stores days multiplied by 3600 and rounded; 1.5 days becomes 5400 and 0.25 days becomes
        /// 900.
        /// </summary>
        public void SetDaysOffNoUpdate(double dDuration)
        {
            int nValue = (int)Math.Round(dDuration * 3600.0);
            SetValue("DaysOff", (long)nValue);
        }

        /// <summary>
        /// Sets days off from user input and derives the end date, return date and hours from it,
        /// then adjusts the policy balance if the hours changed.
        /// </summary>
        public void SetDaysOffUpdate(object obj)
        {
            double dTempDaysOff = Globals.StringToDouble(obj);
            double dOldHours = GetHoursOff();

            // The stored days are the input truncated to a whole number and capped at 200, so 2.7
            // stores 2 and 250 stores 200.
            SetDaysOffNoUpdate(Math.Min((int)dTempDaysOff, 200));

            // A negative entry is treated as a correction: hours become days times 8 (-1 day gives
            // -8 hours), and end and return collapse onto the begin date with no schedule lookup.
            if (dTempDaysOff < 0)
            {
                double dHours = dTempDaysOff * 8;
                SetHoursOffNoUpdate(dHours);
                SetEndDateNoUpdate(GetBeginDate());
                SetReturnDateNoUpdate(GetBeginDate());
                return;
            }

            // Outside a date edit, and only with a valid begin date, the end is moved by the
            // requested days through the schedule and the return date follows it.
            if (!bInsideDateUpdate)
            {
                if (GetBeginDate().Year > 1970)
                {
                    DateTime Dt = GetEndDateByDays(GetBeginDate(), dTempDaysOff);
                    SetEndDateNoUpdate(Dt);
                    UpdateReturn();
                    ArrayList Sched = new ArrayList();
                    ScheduleSet Schedule = new ScheduleSet(GlobalVars);
                    Schedule.RenderUserSchedule(GetEmployeeId(), GetBeginDate(), GetEndDate(), ref Sched, true);
                }
            }

            // update our hours off from the new EndDate
            UpdateHoursOff();

            // Hours are compared before and after so that an hours change seen here can adjust the
            // employee's balance; the status is passed unchanged on both sides.
            double dNewHours = GetHoursOff();
            if (dOldHours != dNewHours)
            {
                // we have a change in hours - update the policy based on a change in hours
                int nOldStatus = (int)GetValueAsLong("Status");
                int nNewStatus = nOldStatus;
                UpdateTimeOffPolicy(dOldHours, dNewHours, nOldStatus, nNewStatus);
            }
        }

        /// <summary>
        /// Converts hours to whole seconds with rounding; 7.5 hours stores 27000.
        /// </summary>
        public void SetHoursOffNoUpdate(object obj)
        {
            int nValue = (int)Math.Round((Globals.StringToDouble(obj)) * 3600.0);
            SetValue("HoursOff", (long)nValue);
        }

        /// <summary>
        /// Sets hours off and derives the end date, return date, days and leave value from it, then
        /// adjusts the policy balance when the stored hours changed.
        /// </summary>
        public void SetHoursOffUpdate(object obj)
        {
            double dTempHours = Globals.StringToDouble(obj);
            double dOldHours  = GetHoursOff();

            SetHoursOffNoUpdate(dTempHours);

            double dNewHours = GetHoursOff();

            // Negative hours are a correction entry: days become hours divided by 8 (-4 hours
            // gives -0.5 days, stored as -1800), and end and return are set to the begin date.
            if (dTempHours < 0)
            {
                double dDays = dTempHours / 8;
                SetDaysOffNoUpdate(dDays);
                SetEndDateNoUpdate(GetBeginDate());
                SetReturnDateNoUpdate(GetBeginDate());
                return;
            }

            // During a date edit the end date stays as the date edit set it; otherwise, with a
            // valid begin, the end is recomputed from the hours and the return date follows it.
            if (!bInsideDateUpdate)
            {
                if (GetBeginDate().Year > 1970)
                {
                    DateTime Dt = GetEndDateByHours(GetBeginDate(), dTempHours);
                    SetEndDateNoUpdate(Dt);
                    UpdateReturn();
                    ArrayList Sched = new ArrayList();
                    ScheduleSet Schedule = new ScheduleSet(GlobalVars);
                    Schedule.RenderUserSchedule(GetEmployeeId(), GetBeginDate(), GetEndDate(), ref Sched, true);
                }
            }

            // update our days off from the new EndDate
            UpdateDaysOff();
            // Leave is rewritten with its own current value through SetLeaveUpdate.
            UpdateLeaveHours();

            if (dOldHours != dNewHours)
            {
                // we have a change in hours - update the policy based on a change in hours
                int nOldStatus = (int)GetValueAsLong("Status");
                int nNewStatus = nOldStatus;
                UpdateTimeOffPolicy(dOldHours, dNewHours, nOldStatus, nNewStatus);
            }
        }

        /// <summary>
        /// The return date is the employee's next working hour at or after the end date; nothing
        /// happens while the end date is unset.
        /// </summary>
        private void UpdateReturn()
        {
            if (GetEndDate().Year < 1970)
            {
                return;
            }
            DateTime Dt = GetEndDate();
            SetReturnDateNoUpdate(Dt);
            ScheduleSet Schedule = new ScheduleSet(GlobalVars);
            Dt = Schedule.GetNextWorkingHour(GetEmployeeId(), GetReturnDate(), true);
            SetReturnDateNoUpdate(Dt);
        }

        /// <summary>
        /// Recomputes hours off as the employee's scheduled hours between begin and end, then
        /// stores them through SetHoursOffUpdate, so outside a date edit this also recomputes the
        /// end date, days and leave.
        /// </summary>
        private void UpdateHoursOff()
        {
            DateTime Begin = GetBeginDate();
            DateTime End   = GetEndDate();

            // A missing begin is replaced by the current time for the calculation only; it is not
            // stored.
            if (Begin.Year < 1970)
            {
                Begin = DateTime.Now;
                if (GetBeginDate().Year > 1970)
                {
                    Begin = new DateTime(GetBeginDate().Year, GetBeginDate().Month, GetBeginDate().Day, 8, 0, 0);
                }
            }
            // A missing end is replaced by 8:00 today for the calculation only.
            if (End.Year < 1970)
            {
                End = DateTime.Now;
                End = new DateTime(End.Year, End.Month, End.Day, 8, 0, 0);
            }

            ScheduleSet Schedule = new ScheduleSet(GlobalVars);
            double dHours = Schedule.GetScheduledHours(GetEmployeeId(), Begin, End);

            SetHoursOffUpdate(dHours);
        }

        /// <summary>
        /// Recomputes days off from the rendered schedule between begin and end; it does nothing
        /// unless both dates are set, and it stores the result without triggering other updates.
        /// </summary>
        private void UpdateDaysOff()
        {
            if ((GetBeginDate().Year < 1970) || (GetEndDate().Year < 1970))
            {
                return;
            }

            // this calculates days off on whole day basis
            ArrayList Sched = new ArrayList();
            ScheduleSet Schedule = new ScheduleSet(GlobalVars);
            Schedule.RenderUserSchedule(GetEmployeeId(), GetBeginDate(), GetEndDate(), ref Sched, true);
            // CalcWholeDaysWorked turns the rendered schedule for the range into the day count
            // that is stored.
            double dDays = Schedule.CalcWholeDaysWorked(Sched);

            // sets days off without updating
            SetDaysOffNoUpdate(dDays);
        }

        /// <summary>
        /// Returns the hours available in the policy for this record's own employee and reason, or
        /// 0 when there is no such policy.
        /// </summary>
        public double GetAvailableHours(string sReasonId)
        {
            bool bHasValue = false;
            return GetAvailableFromPolicy(out bHasValue);
        }

        /// <summary>
        /// HoursPaid and HoursUnpaid use the same seconds scaling as HoursOff.
        /// </summary>
        public void SetHoursPaidNoUpdate(object obj)
        {
            int nValue = (int)Math.Round(Globals.StringToDouble(obj) * 3600.0);
            SetValue("HoursPaid", (long)nValue);
        }

        public void SetHoursUnPaidNoUpdate(object obj)
        {
            int nValue = (int)Math.Round(Globals.StringToDouble(obj) * 3600.0);
            SetValue("HoursUnpaid", (long)nValue);
        }

        /// <summary>
        /// Paid hours can never exceed the hours off; asking for 10 paid hours on an 8-hour request
        /// stores 8.
        /// </summary>
        public void SetHoursPaidUpdate(object obj)
        {
            double dValue = Globals.StringToDouble(obj);
            dValue = Math.Min(dValue, GetHoursOff());
            double dOld = GetValueAsDouble("HoursPaid") / 3600.0;
            SetHoursPaidNoUpdate(dValue);
            double dNew = GetValueAsDouble("HoursPaid") / 3600.0;
        }

        /// <summary>
        /// Unpaid hours are capped at the hours off in the same way as paid hours.
        /// </summary>
        public void SetHoursUnPaidUpdate(object obj)
        {
            double dValue = Globals.StringToDouble(obj);
            dValue = Math.Min(dValue, GetHoursOff());
            double dOld = GetValueAsDouble("HoursUnPaid") / 3600.0;
            SetHoursUnPaidNoUpdate(dValue);
            double dNew = GetValueAsDouble("HoursUnPaid") / 3600.0;
        }

        private void UpdateLeaveHours()
        {
            string sLeave = GetValue("Leave");
            SetLeaveUpdate(sLeave);
        }

        /// <summary>
        /// Leave codes follow the combo list below; an empty or unknown code displays as Paid.
        /// </summary>
        public string GetLeaveName()
        {
            string sLeave = GetValue("Leave");
            switch (sLeave)
            {
                case "1": return "Paid";
                case "2": return "Unpaid";
                case "3": return "Paid and unpaid";
            }
            return "Paid";
        }

        /// <summary>
        /// Accepts a tree item or a string and stores it as given, with no check against the three
        /// leave codes; other object types store the current value again.
        /// </summary>
        public void SetLeaveUpdate(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sValue = GetValue("Leave");
            if (obj is TreeListItem)
            {
                sValue = (obj as TreeListItem).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = obj as string;
            }

            SetValue("Leave", sValue);
        }

        /// <summary>
        /// The values "1", "2" and "3" are the codes GetLeaveName decodes.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetLeavePropertyComboBoxListChoices()
        {
            List<TreeListItem> List = new List<TreeListItem>
            {
                new TreeListItem("Paid", "1",
                    Images.GetImageStatic(Images.BILLING_ENABLED), 0),
                new TreeListItem("Unpaid", "2",
                    Images.GetImageStatic(Images.BILLING_ENABLED), 0),
                new TreeListItem("Paid and unpaid", "3",
                    Images.GetImageStatic(Images.BILLING_ENABLED), 0)
            };
            return new TypeConverter.StandardValuesCollection(List);
        }

        /// <summary>
        /// Status codes follow GetStatusPropertyComboBoxListChoices; any other value, including
        /// empty, shows as Unknown.
        /// </summary>
        public string GetStatusName()
        {
            string sLeave = GetValue("Status");
            switch (sLeave)
            {
                case "1": return "Submitted";
                case "2": return "In progress";
                case "3": return "Approved";
                case "4": return "Not approved";
            }
            return "Unknown";
        }

        /// <summary>
        /// The notes of a time-off record live in Description; a string or a multiline text
        /// property is accepted, and other types are ignored.
        /// </summary>
        public override void SetNotes(object obj)
        {
            string sValue = obj as string;
            if (sValue != null)
            {
                SetValue("Description", sValue);
                return;
            }

            MultilineRecordsetTextProperty Prop = obj as MultilineRecordsetTextProperty;
            if (Prop != null)
            {
                SetValue("Description", Prop.GetValue());
                return;
            }
        }

        public override string GetNotes()
        {
            return GetValue("Description");
        }

        /// <summary>
        /// Stores a new status from a tree item or string, then, only if the raw text changed,
        /// updates the policy balance and records the login user as approver or disapprover.
        /// </summary>
        public void SetStatusUpdate(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sOld = GetValue("Status");
            string sValue = GetValue("Status");
            if (obj is TreeListItem)
            {
                sValue = (obj as TreeListItem).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = obj as string;
            }

            // The value is stored before the policy update so that code reading Status during that
            // update sees the new value.
            SetValue("Status", sValue);

            // lookup if this was an approval or a disapproval and set the days off
            // and the time off policy appropriately
            int nOldStatus = Globals.StringToLong(sOld);
            int nNewStatus = Globals.StringToLong(sValue);

            // The hours are passed as both old and new, so only the status change drives the
            // balance adjustment.
            if (sOld != sValue)
            {
                double dHours = GetHoursOff();
                UpdateTimeOffPolicy(dHours, dHours, nOldStatus, nNewStatus);

                // set the disapprover / approver
                if (GlobalVars.UserLogin != null)
                {
                    // Statuses 1 and 2 remove the login user's name from both lists, 3 moves it to
                    // the approved list and 4 moves it to the disapproved list.
                    if ((nNewStatus == 1) || (nNewStatus == 2))
                    {
                        SetUndecidedUpdate(GlobalVars.UserLogin.sUserId);
                    }
                    if (nNewStatus == 3)
                    {
                        SetApprovedUpdate(GlobalVars.UserLogin.sUserId);
                    }
                    if (nNewStatus == 4)
                    {
                        SetNotapprovedUpdate(GlobalVars.UserLogin.sUserId);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the user's display name to ApprovedBy and removes it from DisapprovedBy; the lists
        /// hold names, not ids, and nothing changes if the user cannot be found.
        /// </summary>
        private void SetApprovedUpdate(string sUserId)
        {
            UserSet User = GetUserSet(sUserId, false);
            if (User == null)
            {
                return;
            }
            string sName = User.GetName();
            string sApproved = GetValue("ApprovedBy");
            string sDisapproved = GetValue("DisapprovedBy");
            AddStringToList(sName, ref sApproved);
            RemoveStringFromList(sName, ref sDisapproved);
            SetValue("ApprovedBy", sApproved);
            SetValue("DisapprovedBy", sDisapproved);
        }

        /// <summary>
        /// The reverse of SetApprovedUpdate: the name is removed from ApprovedBy and added to
        /// DisapprovedBy.
        /// </summary>
        private void SetNotapprovedUpdate(string sUserId)
        {
            UserSet User = GetUserSet(sUserId, false);
            if (User == null)
            {
                return;
            }

            string sName = User.GetName();
            string sApproved = GetValue("ApprovedBy");
            string sDisapproved = GetValue("DisapprovedBy");
            RemoveStringFromList(sName, ref sApproved);
            AddStringToList(sName, ref sDisapproved);
            SetValue("ApprovedBy", sApproved);
            SetValue("DisapprovedBy", sDisapproved);
        }

        /// <summary>
        /// Only status 3 counts as approved.
        /// </summary>
        public bool IsApproved()
        {
            int nStatus = GetValueAsInt("Status");
            return (nStatus == 3);
        }

        /// <summary>
        /// Unchecking approval sets status 2, In progress, rather than 4, Not approved.
        /// </summary>
        public void SetIsApproved(object obj)
        {
            bool bApprove = Globals.StringToBool(obj);
            if (bApprove)
            {
                SetStatusUpdate("3");
            }
            else
            {
                SetStatusUpdate("2");
            }
        }

        /// <summary>
        /// Takes the user's name off both approval lists, used when a request goes back to
        /// Submitted or In progress.
        /// </summary>
        private void SetUndecidedUpdate(string sUserId)
        {
            UserSet User = GetUserSet(sUserId, false);
            if (User == null)
            {
                return;
            }

            string sName = User.GetName();
            string sApproved = GetValue("ApprovedBy");
            string sDisapproved = GetValue("DisapprovedBy");
            RemoveStringFromList(sName, ref sApproved);
            RemoveStringFromList(sName, ref sDisapproved);
            SetValue("ApprovedBy", sApproved);
            SetValue("DisapprovedBy", sDisapproved);
        }

        /// <summary>
        /// The comma-separated list is split, the value added only if not already present, and the
        /// list joined again, so repeated approvals do not duplicate a name.
        /// </summary>
        private void AddStringToList(string sValue, ref string sList)
        {
            List<string> Strings = Globals.StringToList(sList, ',');

            // add it to the list
            int nIndex = Strings.IndexOf(sValue);
            if (nIndex < 0)
            {
                Strings.Add(sValue);
            }

            // persist it
            sList = Globals.ListToString(Strings);
        }

        /// <summary>
        /// Removes only the first matching entry from the comma-separated list; a value not in the
        /// list leaves it as it was.
        /// </summary>
        private void RemoveStringFromList(string sValue, ref string sList)
        {
            List<string> Strings = Globals.StringToList(sList, ',');

            // remove it from the list
            int nIndex = Strings.IndexOf(sValue);
            if (nIndex >= 0)
            {
                Strings.RemoveAt(nIndex);
            }

            // persist it
            sList = Globals.ListToString(Strings);
        }

        private void AddComments(ref string sNewComments)
        {
            if (string.IsNullOrEmpty(sNewComments))
            {
                return;
            }

            string sComments = GetValue("Comments");
            if (!string.IsNullOrEmpty(sComments))
            {
                sComments += "\r\n";
            }
            sComments += sNewComments;

            SetValue("Comments", sComments);
        }

        /// <summary>
        /// Adjusts the employee's balance for this record's reason when hours or status change.
        /// Approval deducts the new hours, withdrawal of approval gives back the old hours, and an
        /// hours change on an approved request ending in the future applies the difference. For 8
        /// hours approved from status 2, the change is -8; moving from 8 to 10 approved hours gives
        /// -2.
        /// </summary>
        protected void UpdateTimeOffPolicy(double dOldHours, double dNewHours, int nOldStatus, int nNewStatus)
        {
            bool bNewApproved = (nNewStatus == 3);
            bool bApproved = ((nOldStatus != 3) && (nNewStatus == 3));
            bool bDisapproved = ((nOldStatus == 3) && (nNewStatus != 3));
            // "In the future" compares the end date with the local current time, so an approved
            // request already over makes no adjustment when its hours change.
            bool bInFuture = (GetEndDate() > DateTime.Now);

            if ((dOldHours != dNewHours) || (nOldStatus != nNewStatus))
            {
                double dChange = 0;
                if (bApproved)
                {
                    // approved - subract the hours from the user's policy
                    dChange = -dNewHours;
                }
                else if (bDisapproved)
                {
                    // disapproved - add hours to the user's policy
                    dChange = dOldHours;
                }
                else if (bNewApproved && bInFuture)
                {
                    // hours changing and approved - add the old hours subract the new hours
                    dChange = dOldHours - dNewHours;
                }

                TimeOffPolicySet TimeOffPolicies = new TimeOffPolicySet(GlobalVars);
                if (dChange != 0)
                {
                    TimeOffPolicies.AddTimeToPolicy(GetEmployeeId(), GetReasonId(), dChange);
                }
            }
        }

        public TypeConverter.StandardValuesCollection GetStatusPropertyComboBoxListChoices()
        {
            List<TreeListItem> List = new List<TreeListItem>
            {
                new TreeListItem("Submitted", "1",
                    Images.GetImageStatic(Images.CHECK), 0),
                new TreeListItem("In progress", "2",
                    Images.GetImageStatic(Images.CHECK), 0),
                new TreeListItem("Approved", "3",
                    Images.GetImageStatic(Images.CHECK), 0),
                new TreeListItem("Not approved", "4",
                    Images.GetImageStatic(Images.CHECK), 0)
            };
            return new TypeConverter.StandardValuesCollection(List);
        }

        /// <summary>
        /// Looks up the policy for this record's employee and reason and returns its available
        /// hours. bHasValue is true only when such a policy exists; a missing employee, reason or
        /// policy gives 0.
        /// </summary>
        public double GetAvailableFromPolicy(out bool bHasValue)
        {
            bHasValue = false;

            string sUserGuid = GetEmployeeId();
            if (GetEmployeeUserSet() == null)
            {
                return 0;
            }

            string sTimeOffReasonGuid = GetReasonId();
            if (GetReasonSet() == null)
            {
                return 0;
            }

            TimeOffPolicySet TimeOffPolicies = new TimeOffPolicySet(GlobalVars);
            // An empty GUID from the lookup means the employee has no policy for this reason.
            string sGuid = TimeOffPolicies.QueryEmployeeReasonPolicy(sUserGuid, sTimeOffReasonGuid);
            if (!string.IsNullOrEmpty(sGuid))
            {
                bHasValue = true;
                return TimeOffPolicies.GetAvailableHours();
            }
            return 0;
        }

        /// <summary>
        /// Formats available hours with two decimals, or returns NOT_APPLICABLE when there is no
        /// policy, so 0 available and no policy are shown differently.
        /// </summary>
        public string GetAvailableFromPolicyAsString()
        {
            bool bHasValue = false;
            double dAvailable = GetAvailableFromPolicy(out bHasValue);
            if (bHasValue)
            {
                return dAvailable.ToString("F2");
            }
            return TimeOffPolicySet.NOT_APPLICABLE;
        }

        /// <summary>
        /// Returns the policy's earn-hours text, NOT_APPLICABLE when there is no policy, or an
        /// empty string when the employee or reason record is missing.
        /// </summary>
        public string GetEarnTextFromPolicyAsString()
        {
            string sUserGuid = GetEmployeeId();
            if (GetEmployeeUserSet() == null)
            {
                return "";
            }

            string sTimeOffReasonGuid = GetReasonId();
            if (GetReasonSet() == null)
            {
                return "";
            }

            // default
            string sDesc = TimeOffPolicySet.NOT_APPLICABLE;

            TimeOffPolicySet TimeOffPolicies = new TimeOffPolicySet(GlobalVars);
            string sGuid = TimeOffPolicies.QueryEmployeeReasonPolicy(sUserGuid, sTimeOffReasonGuid);
            if (!string.IsNullOrEmpty(sGuid))
            {
                sDesc = TimeOffPolicies.GetEarnHoursAsString();
            }
            return sDesc;
        }

        /// <summary>
        /// After the base handling of a new record, the submitted-request email check runs for this
        /// record's GUID.
        /// </summary>
        public override void UIActionOnNewRecordCreated()
        {
            base.UIActionOnNewRecordCreated();

            string sMessage = "";

            EmailNotifications Emails = new EmailNotifications(GlobalVars);
            Emails.CheckSendTimeOffSubmittedEmails(GetGUID(), out sMessage);
        }

        /// <summary>
        /// Sends the modified-request email check, passing the id of the user who made the change.
        /// </summary>
        public override void UIActionOnRecordModified(string sModifyUserId)
        {
            string sMessage = "";

            EmailNotifications Emails = new EmailNotifications(GlobalVars);
            Emails.CheckSendTimeOffModifiedEmails(GetGUID(), sModifyUserId, out sMessage);
        }

        /// <summary>
        /// Moving the request calls SetBeginDateUpdate and saves; the end date moves only when the
        /// new begin passes it, when the two meet and hours are set, or for a flexible schedule.
        /// </summary>
        public override void UIActionMoveToNewStartDate(DateTime NewStart)
        {
            // update our start date
            SetBeginDateUpdate(NewStart);
            Update();
        }

        /// <summary>
        /// Behaves the same as UIActionMoveToNewStartDate: the begin date is updated and the record
        /// saved.
        /// </summary>
        public override void UIActionMoveStartDateOnly(DateTime NewStart)
        {
            SetBeginDateUpdate(NewStart);
            Update();
        }

        /// <summary>
        /// Changes only the end date through SetEndDateUpdate, which also recalculates hours and
        /// days, then saves.
        /// </summary>
        public override void UIActionMoveEndDateOnly(DateTime NewFinish)
        {
            SetEndDateUpdate(NewFinish);
            Update();
        }


        // returns the amount of scheduled hours of this time off
        // that fall between the given start & end date
        public double GetScheduledHours(DateTime StartDate, DateTime EndDate)
        {
            // The request is clipped to the later of the two starts and the earlier of the two
            // ends. A request from Monday 9:00 to Friday 17:00 queried for Wednesday 0:00 to
            // Thursday 0:00 counts only Wednesday's scheduled hours.
            DateTime BeginDate = GetBeginDate();
            if (StartDate > BeginDate)
            {
                BeginDate = StartDate;
            }

            DateTime TheEndDate   = GetEndDate();
            if (EndDate < TheEndDate)
            {
                TheEndDate = EndDate;
            }
            // An empty or reversed overlap counts as zero hours without asking the schedule.
            if (TheEndDate <= BeginDate)
            {
                return 0;
            }

            ScheduleSet Schedule = new ScheduleSet(GlobalVars);
            return Schedule.GetScheduledHours(GetEmployeeId(), BeginDate, TheEndDate);
        }


        /// <summary>
        /// Grids sort by begin date with the newest request first.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);

            Columns.sSortDbColumn = "TimeOff.BeginDate";
            Columns.bSortAscending = false;
            return Columns;
        }

        /// <summary>
        /// Starts from the columns built from property descriptors, then adjusts the reason and
        /// description columns before adding custom field columns.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> Columns = CreateGridColumnsFromPropertyDescriptors();

            // The reason name column gets the shared name header and a "Name" alias.
            GridColumn Column = FindGridColumnByDbName(Columns, "TimeOffReasons.[Name]");
            if (Column != null)
            {
                Column.sHeader = BaseDataSet.COL_NAME;
                Column.sAliasName = "Name";
            }

            Column = FindGridColumnByDbName(Columns, "TimeOff.Description");
            if (Column != null)
            {
                // if there is no space in the string, and we sort by the full description it looks deceptively sorted
                // that is why we need to cast it to 25 chars
                Column.sDbSqlOrderBy = 
                    (GlobalVars.bMsAccess ? 
                        "LEFT(TimeOff.Description, 25)" : 
                        "SUBSTRING(TimeOff.Description, 1, 25)");
            }

            AddCustomGridColumnsColumns(Columns, ColumnSet.VIEW_TYPE.TIMEOFF);
            return Columns;
        }

        /// <summary>
        /// Adds reason, begin, end and hours to the base defaults, in that order.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> DefaultColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "TimeOffReasons.[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "BeginDate_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "EndDate_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "Hours_Property");

            return DefaultColumns;
        }

        /// <summary>
        /// Maps each computed property to the SQL column used for it in queries; the Approved
        /// property shares the Status column, and unknown names fall through to the base class.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {
                case "Employee_Property":   return "Users.[User]";
                case "Reason_Property":     return "TimeOffReasons.[Name]";
                case "BeginDate_Property":  return "TimeOff.BeginDate";
                case "EndDate_Property":    return "TimeOff.EndDate";
                case "ReturnDate_Property": return "TimeOff.ReturnDate";
                case "Days_Property":       return "TimeOff.DaysOff";
                case "Hours_Property":      return "TimeOff.HoursOff";
                case "Available_Property":  return "TimeOffPolicies.AvailableHours";
                case "Scheduled_Property":  return "Users.[User]";
                case "HoursPaid_Property":  return "TimeOff.HoursPaid";
                case "HoursUnPaid_Property":return "TimeOff.HoursUnPaid";
                case "Leave_Property":      return "TimeOff.Leave";
                case "Status_Property":     return "TimeOff.Status";
                case "Approved_Property":   return "TimeOff.Status";
            }
            return base.GetDbColumnFromProperty(sProperty);
        }

        /// <summary>
        /// Summary rows group the records by their UserID value.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions DisplayOptions)
        {
            RebuildRecordHierarchyByUser("UserID");
        }

        /// <summary>
        /// The id columns are needed in the data but hidden from view; UserID and ReasonID come
        /// from AddToGridColumnSelectClause.
        /// </summary>
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            Attributes.HiddenColumns.Add("UserID");
            Attributes.HiddenColumns.Add("ReasonID");
            Attributes.HiddenColumns.Add("GroupID");
            return Attributes;
        }

        /// <summary>
        /// Appends the raw user and reason ids to the grid select so rows can be grouped by user
        /// and resolved to their records.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, 
            GridColumns Columns, ref string sSelect)
        {
            sSelect += ",\r\n" +
                "    TimeOff.UserID";
            sSelect += ",\r\n" +
                "    TimeOff.ReasonID";
        }

        /// <summary>
        /// Builds the context menu for one request: a request submenu with properties, new and
        /// delete, an Admin submenu for admins when the selection is a TimeOff record, then the
        /// base class items after a separator. With no loaded record the list is empty.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(
            BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
            if (!HasRecord())
            {
                return MenuCmdItems;
            }

            // The table name is compared in lower case, so any letter case of "TimeOff" counts as
            // the root record set.
            bool bIsRootRecordSet = ((SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == "timeoff"));

            // little bit of minor security - only admins can see TimeOffPolicies and TimeOffReasons
            bool bIsAdminUser = ((GlobalVars.UserLogin != null) && (GlobalVars.UserLogin.bAdmin));

            // The delete item carries a yes/no confirmation naming the request's reason.
            MenuCmdItem Cmd = new MenuCmdItem("Time Off: " + GetName(),
                Images.RECORD_TIMEOFF_ENABLED, SelectedRecordset, this, null, null);
            Cmd.Items.Add(new MenuCmdItem("Properties",
                Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            Cmd.Items.Add(new MenuCmdItem("New Time Off Request",
                Images.ADD, this, typeof(TimeOffSet), null));
            Cmd.Items.Add(new MenuCmdItem("Delete",
                Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Time Off Request",
                "Are you sure you want to delete the time off request?\r\n    " +
                GetName() + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?"), null));
            MenuCmdItems.Add(Cmd);

            // extra administration commands
            if (bIsRootRecordSet)
            {
                // show extra commands if the user is an admin user
                if (bIsAdminUser)
                {
                    MenuCmdItem Cmd2 = new MenuCmdItem("Admin",
                        Images.RECORD_USER_ENABLED, SelectedRecordset, this, null, null);
                    Cmd2.Items.Add(new MenuCmdItem("Time Off Reasons",
                        Images.RECORD_TIMEOFFREASON_ENABLED, this, "ShowTimeOffReasonsGridView", null));
                    Cmd2.Items.Add(new MenuCmdItem("Time Off Policies",
                        Images.RECORD_TIMEOFFPOLICY_ENABLED, this, "ShowTimeOffPoliciesGridView", null));
                    MenuCmdItems.Add(Cmd2);
                }
            }


            // continue adding from base class
            List<MenuCmdItem> BaseMenuItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // The "-" item is a separator and is only added when the base class returns items.
            if ((BaseMenuItems != null) && (BaseMenuItems.Count > 0))
            {
                MenuCmdItems.Add(new MenuCmdItem("-", "", null, null, null, null));
                MenuCmdItems.AddRange(BaseMenuItems);
            }
            return MenuCmdItems;
        }

        /// <summary>
        /// The menu shown when no request is selected: a new-request item and an Admin submenu with
        /// reasons, policies and custom fields.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>
            {
                new MenuCmdItem("New Time Off Request",
                    Images.ADD, this, typeof(TimeOffSet), null)
            };

            MenuCmdItem Cmd2 = new MenuCmdItem(
                "Admin", Images.RECORD_USER_ENABLED, this, this, null, null);
            Cmd2.Items.Add(new MenuCmdItem("Time Off Reasons", 
                Images.RECORD_TIMEOFFREASON_ENABLED, this, "ShowTimeOffReasonsGridView", null));
            Cmd2.Items.Add(new MenuCmdItem("Time Off Policies",
                Images.RECORD_TIMEOFFPOLICY_ENABLED, this, "ShowTimeOffPoliciesGridView", null));

            // add custom fields
            Cmd2.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView", null));

            MenuCmdItems.Add(Cmd2);

            return MenuCmdItems;
        }

        /// <summary>
        /// All menu handling is done by the base class; the out values are whatever that call
        /// returns.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext,
            out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

            string sGuid = GetGUID();
            string sName = GetName();

            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        /// <summary>
        /// Returns the value shown for each property: ids become tree items paired with display
        /// names, stored seconds become hours, and Approved is a boolean from the status.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "Employee_Property":    return new TreeListItem(GetEmployeeName(), GetValue("UserID"));
                case "Reason_Property":      return new TreeListItem(GetReasonName(), GetValue("ReasonID"));
                case "BeginDate_Property": return GetObjectValue("BeginDate");
                case "EndDate_Property": return GetObjectValue("EndDate");
                case "ReturnDate_Property": return GetObjectValue("ReturnDate");
                // Days off are divided by 3600 just like hours, since SetDaysOffNoUpdate stores
                // days times 3600.
                case "Days_Property":        return GetValueAsDouble("DaysOff") / 3600.0;
                case "Hours_Property":      return GetValueAsDouble("HoursOff") / 3600.0;
                case "Available_Property":   return GetAvailableHours(GetValue("ReasonID"));
                case "HoursPaid_Property":   return GetValueAsDouble("HoursPaid") / 3600.0;
                case "HoursUnpaid_Property": return GetValueAsDouble("HoursUnpaid") / 3600.0;
                case "Leave_Property":       return new TreeListItem(GetLeaveName(), GetValue("Leave"));
                case "Status_Property":      return new TreeListItem(GetStatusName(), GetValue("Status"));
                case "Scheduled_Property":   return GetValueAsBool("Scheduled");
                case "Approved_Property":    return IsApproved();
            }
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }
        /// <summary>
        /// Routes property edits to the Update setters, so one edit can change several fields;
        /// Available is read-only and ignored, and unknown names go to the base class.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Employee_Property": SetUserIdUpdate(obj); return;
                case "Reason_Property": SetReasonIdUpdate(obj); return;
                case "BeginDate_Property": SetBeginDateUpdate(obj); return;
                case "EndDate_Property": SetEndDateUpdate(obj); return;
                case "ReturnDate_Property": SetReturnDateUpdate(obj); return;
                case "Days_Property": SetDaysOffUpdate(obj); return;
                case "Hours_Property":   SetHoursOffUpdate(obj); return;
                case "Available_Property": return;
                case "HoursPaid_Property": SetHoursPaidUpdate(obj); return;
                case "HoursUnpaid_Property": SetHoursUnPaidUpdate(obj); return;
                case "Leave_Property": SetLeaveUpdate(obj); return;
                case "Status_Property": SetStatusUpdate(obj); return;
                // The Scheduled flag is stored as "1" or "0" from any value Globals.StringToBool
                // accepts.
                case "Scheduled_Property": SetValue("Scheduled", (Globals.StringToBool(obj) ? "1" : "0")); return;
                case "Approved_Property": SetIsApproved(obj); return;
            }
            base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
        }

        /// <summary>
        /// For employee and reason the global cached sets are refreshed before their choices are
        /// built, with no All option and with a None option; leave and status use the fixed lists
        /// above.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "Employee_Property": 
                    GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                    return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, true);
                case "Reason_Property": 
                    GlobalVars.GlobalTimeOffReasonSet = GetGlobalTimeOffReasonSet(true);
                    return GlobalVars.GlobalTimeOffReasonSet.GetPropertyComboBoxListChoices("", false, true);
                case "Leave_Property":
                    return GetLeavePropertyComboBoxListChoices();
                case "Status_Property":
                    return GetStatusPropertyComboBoxListChoices();
            }
            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// Adds the time-off properties in four categories: Request, Time Off, Paid Leave and
        /// Approval. Non-admins see the employee, status and approval fields read-only, and custom
        /// field properties are appended last.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

            // With no login the properties are treated as non-admin.
            bool bAdmin = false;
            if (GlobalVars.UserLogin != null)
            {
                bAdmin = GlobalVars.UserLogin.bAdmin;
            }

            // The submit date reads TimeOff.Created directly and is read-only for everyone; its
            // grid total shows the earliest value.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Submit date", 
                "TimeOff.Created", new Attribute[] { 
                new CategorySorterAttribute("Request", 1, 15),
                new DescriptionAttribute("When this time off request was submitted"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), 
                new ColumnHorzAlignAttribute(HorizontalAlignment.Center),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MIN),
                new ReadOnlyAttribute(true)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Employee",  
                "Employee_Property", new Attribute[] { 
                new CategorySorterAttribute("Request", 1, 15),
                new DescriptionAttribute("The user who submitted this request"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2),
                new ReadOnlyAttribute(!bAdmin)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Reason",  
                "Reason_Property", new Attribute[] { 
                new CategorySorterAttribute("Request", 1, 15),
                new DescriptionAttribute("The reason for time off"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Description", 
                "TimeOff.Description", new Attribute[] { 
                new CategorySorterAttribute("Request", 1, 15),
                new DescriptionAttribute("Notes and description of this time off event"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)}));
            // Begin totals show the earliest date, while end and return totals show the latest.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Begin",  
                "BeginDate_Property", new Attribute[] { 
                new CategorySorterAttribute("Time Off", 2, 15),
                new DescriptionAttribute("When the time off begins"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), 
                new ColumnHorzAlignAttribute(HorizontalAlignment.Center),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MIN)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "End",    
                "EndDate_Property", new Attribute[] { 
                new CategorySorterAttribute("Time Off", 2, 15),
                new DescriptionAttribute("When the time off ends"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), 
                new ColumnHorzAlignAttribute(HorizontalAlignment.Center),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MAX)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Return", 
                "ReturnDate_Property", new Attribute[] { 
                new CategorySorterAttribute("Time Off", 2, 15),
                new DescriptionAttribute("When you will return to work"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)), 
                new ColumnHorzAlignAttribute(HorizontalAlignment.Center),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MAX)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Days off", 
                "Days_Property", new Attribute[] { 
                new CategorySorterAttribute("Time Off", 2, 15),
                new DescriptionAttribute("Total days requested"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MAX)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours off", 
                "Hours_Property", new Attribute[] { 
                new CategorySorterAttribute("Time Off", 2, 15),
                new DescriptionAttribute("Total hours requested"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MAX)}));
            // Available hours come from the employee's policy and cannot be edited here.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Available", 
                "Available_Property", new Attribute[] { 
                new CategorySorterAttribute("Time Off", 2, 15),
                new DescriptionAttribute("Hours available for this time off reason"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(6),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ReadOnlyAttribute(true)}));
            // FMLA binds to the raw column and shows as yes or no through YesNoConverter.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "FMLA", 
                "FMLA", new Attribute[] { 
                new CategorySorterAttribute("Paid Leave", 3, 15),
                new DescriptionAttribute("Family Medical Leave Act"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Scheduled", 
                "Scheduled_Property", new Attribute[] { 
                new CategorySorterAttribute("Paid Leave", 3, 15),
                new DescriptionAttribute("Was this scheduled with a manager"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter)),
                new ColumnValueTypeAttribute(typeof(bool))}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Leave type", 
                "Leave_Property", new Attribute[] { 
                new CategorySorterAttribute("Paid Leave", 3, 15),
                new DescriptionAttribute("Paid or unpaid leave"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours Paid", 
                "HoursPaid_Property", new Attribute[] { 
                new CategorySorterAttribute("Paid Leave", 3, 15),
                new DescriptionAttribute("Number of hours paid for time off"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter))}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Hours Unpaid", 
                "HoursUnpaid_Property", new Attribute[] { 
                new CategorySorterAttribute("Paid Leave", 3, 15),
                new DescriptionAttribute("Number of hours paid for time off"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter))}));
            // Status edits go through SetStatusUpdate, so an admin's change here also updates the
            // balance and the approval lists.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Status",    
                "Status_Property", new Attribute[] { 
                new CategorySorterAttribute("Approval", 4, 15),
                new DescriptionAttribute("Approval status"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1),
                new ReadOnlyAttribute(!bAdmin)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Approved",    
                "Approved_Property", new Attribute[] { 
                new CategorySorterAttribute("Approval", 4, 15),
                new DescriptionAttribute("Manager who approved this time off"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2),
                new ReadOnlyAttribute(!bAdmin),
                new ColumnValueTypeAttribute(typeof(bool)),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Approved by", 
                "ApprovedBy", new Attribute[] { 
                new CategorySorterAttribute("Approval", 4, 15),
                new DescriptionAttribute("Manager who approved this time off"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3),
                new ReadOnlyAttribute(!bAdmin)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Disapproved by", 
                "DisapprovedBy", new Attribute[] { 
                new CategorySorterAttribute("Approval", 4, 15),
                new DescriptionAttribute("Manager who disapproved this time off"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new ReadOnlyAttribute(!bAdmin)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Comments",    
                "Comments", new Attribute[] { 
                new CategorySorterAttribute("Approval", 4, 15),
                new DescriptionAttribute("Approval notes"), 
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5),
                new ReadOnlyAttribute(!bAdmin)}));

            // Add a column for each custom field
            AddCustomColumnPropertyDescriptors(PropertyDescriptors, ColumnSet.VIEW_TYPE.TIMEOFF);

            return PropertyDescriptors;
        }
    }
}
