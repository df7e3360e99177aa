/*
 * Connects the Expenses table to an OleDb data adapter and adds expense behaviour on top of the
 * shared BaseDataSet code. That covers positional insert, update and delete commands, defaults for
 * new rows, filtered queries and SUM totals for reports, QuickBooks IIF export, and property-grid
 * reads and writes. Grid and property editors reach a record through *_Property keys.
 * GetPropertyObjectValue reads them, SetPropertyObjectValue routes writes to the Set...Update
 * methods, and those methods keep linked fields consistent: client and subproject after a project
 * change, Amount from Price × Qty + Tax, and mileage Amount from odometer readings and rate.
 * Several query methods replace this instance's SelectCommand before calling Fill, so the adapter
 * keeps the last query's SQL. Lookups of related users, projects, clients and accounts go through
 * the Get...Set helpers and yield empty text when nothing resolves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;

namespace cysafen
{
    /// <summary>
    /// An instance holds the rows of its last Fill, and most single-record getters and setters work
    /// on its current record through GetValue and SetValue. Helpers such as CopyRecord,
    /// DuplicateAndUpdate and AddFromInventoryItem instead create separate ExpenseSet instances for
    /// the records they write, leaving this instance's rows untouched.
    /// </summary>
    public class ExpenseSet : BaseDataSet
    {
        /// <summary>
        /// Sets the table metadata and builds all four adapter commands. OleDb binds ? placeholders
        /// by position, not by name, so each Parameters.Add sequence must follow its own SQL column
        /// order exactly. The update list puts Tax before Amount, while the insert list puts Tax
        /// after Price; each matches its own statement, and moving a parameter in one list without
        /// the other would write values into the wrong columns.
        /// </summary>
        public ExpenseSet(GlobalVars gv) : base(gv)
        {
            sDbTable = "Expenses";
            sDbNameColumn = "Description";
            sImageName = Images.RECORD_EXPENSE_ENABLED;
            sDisplayName = "Expense";
            sDisplayNamePlural = "Expenses";
            sDisplayDesc = "Money spent on items or mileage";
            // Expenses have a single date, so both the start and end column point at StartDate.
            // BuildCalendarSelectClause does the same, making each expense a point in time rather
            // than a span.
            sDbStartColumn = "StartDate";
            sDbEndColumn = "StartDate";
            sValueLabel = "Amount";
            sValueFormat = "c";

            // Opening the properties action needs the UR_VIEW_EX right rather than admin status.
            bUIActionPropertiesRequiresAdmin = false;
            nUIActionPropertiesRequiresRight = UserSet.UR_VIEW_EX;

            InterestedTypes = new List<Type> {
                typeof(ProjectSet),
                typeof(ProjectTaskSet),
                typeof(UserSet),
                typeof(ClientSet),
                typeof(SubprojectSet),
                typeof(CategorySet)};

            // The default load is every expense ordered by Description, with a 30-second command
            // timeout. QueryRecentRecord, QueryTotalByDbColumn and QueryByValues later replace
            // this command with their own filtered SQL.
            SelectCommand = new OleDbCommand("SELECT * FROM Expenses ORDER BY Description", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // Created is absent from this SET list, so only the insert command writes it and
            // updates never change it. GUID appears only in the WHERE clause, and there are 53 SET
            // placeholders before it.
            UpdateCommand = new OleDbCommand(
                @"UPDATE Expenses SET Modified = ?, UserUID = ?, OrganizationID = ?, ClientUID = ?, 
                    ProjectUID = ?, SubsystemID = ?, CategoryID = ?, BankID = ?, AccountID = ?, 
                    VehicleID = ?, TypeID = ?, TripID = ?, InvoiceID = ?, InventoryID = ?, 
                    Qty = ?, Tax = ?, Amount = ?, Price = ?, Payee = ?, PO = ?, CheckNum = ?, 
                    Description = ?, Billed = ?, Billable = ?, QBExported = ?, 
                    Reimbursed = ?, Reimbursable = ?, CompanyPaid = ?, CompanyPaidPers = ?, 
                    OdometerBegin = ?, OdometerEnd = ?, Distance = ?, MileageRate = ?, 
                    StartDate = ?, EndDate = ?, CurrencyID = ?, CurrencyCode = ?, 
                    CurrencySym = ?, TemplateID = ?, Approved = ?, ApprovedID = ?, 
                    ApprovedDate = ?, ApprovedNotes = ?, ClientApproved = ?, ClientApprovedID = ?, 
                    ClientApprovedDate = ?, ClientApprovedNotes = ?, Attachments = ?, 
                    History = ?, Location = ?, UserText1 = ?, UserText2 = ?, UserText3 = ?
                    REPL_COL_EQ_QUEST
                    WHERE (GUID = ?)", Connection);

            // The fourth constructor argument is the source column, so when the adapter runs this
            // command it reads each value from the changed DataRow's column of that name.
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("UserUID", OleDbType.VarWChar, 255, "UserUID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("OrganizationID", OleDbType.VarWChar, 255, "OrganizationID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("ClientUID", OleDbType.VarWChar, 255, "ClientUID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("ProjectUID", OleDbType.VarWChar, 255, "ProjectUID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("SubsystemID", OleDbType.VarWChar, 255, "SubsystemID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("BankID", OleDbType.VarWChar, 255, "BankID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("AccountID", OleDbType.VarWChar, 255, "AccountID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("VehicleID", OleDbType.VarWChar, 255, "VehicleID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("TypeID", OleDbType.VarWChar, 255, "TypeID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("TripID", OleDbType.VarWChar, 255, "TripID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("InvoiceID", OleDbType.VarWChar, 255, "InvoiceID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("InventoryID", OleDbType.VarWChar, 255, "InventoryID"));
            // Qty is the only Double, so quantities may be fractional, such as 2.5; Tax, Amount,
            // Price and MileageRate use OleDbType.Currency.
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Tax", OleDbType.Currency, 8, "Tax"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Amount", OleDbType.Currency, 8, "Amount"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Price", OleDbType.Currency, 8, "Price"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Payee", OleDbType.VarWChar, 255, "Payee"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("PO", OleDbType.VarWChar, 255, "PO"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("CheckNum", OleDbType.VarWChar, 255, "CheckNum"));
            // Description, Attachments and History use size 1073741823 (2^30 − 1) so long text
            // passes through. Most id and text fields are capped at 255, and CurrencyCode and
            // CurrencySym at 10.
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            // Flags such as Billed, Billable, QBExported and the approval fields travel as 4-byte
            // integers; the rest of this class writes them as the text "1" or "0".
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Billed", OleDbType.Integer, 4, "Billed"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Billable", OleDbType.Integer, 4, "Billable"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("QBExported", OleDbType.Integer, 4, "QBExported"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Reimbursed", OleDbType.Integer, 4, "Reimbursed"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Reimbursable", OleDbType.Integer, 4, "Reimbursable"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("CompanyPaid", OleDbType.Integer, 4, "CompanyPaid"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("CompanyPaidPers", OleDbType.Integer, 4, "CompanyPaidPers"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("OdometerBegin", OleDbType.Integer, 4, "OdometerBegin"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("OdometerEnd", OleDbType.Integer, 4, "OdometerEnd"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Distance", OleDbType.Integer, 4, "Distance"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("MileageRate", OleDbType.Currency, 8, "MileageRate"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("TemplateID", OleDbType.VarWChar, 255, "TemplateID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Approved", OleDbType.Integer, 4, "Approved"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("ApprovedID", OleDbType.VarWChar, 255, "ApprovedID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("ApprovedDate", OleDbType.DBTimeStamp, 8, "ApprovedDate"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("ApprovedNotes", OleDbType.VarWChar, 255, "ApprovedNotes"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("ClientApproved", OleDbType.Integer, 4, "ClientApproved"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("ClientApprovedID", OleDbType.VarWChar, 255, "ClientApprovedID"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("ClientApprovedDate", OleDbType.DBTimeStamp, 8, "ClientApprovedDate"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("ClientApprovedNotes", OleDbType.VarWChar, 255, "ClientApprovedNotes"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("Location", OleDbType.VarWChar, 255, "Location"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
            UpdateCommand.Parameters.Add(
                new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
            // Bound to the final WHERE (GUID = ?) placeholder, so each update targets exactly the
            // row with that GUID.
            UpdateCommand.Parameters.Add(
                new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Unlike the update, this statement writes GUID and Created. The 55 bracketed columns
            // match 55 placeholders and the 55 parameters added below, in the same order.
            InsertCommand = new OleDbCommand(
                @"INSERT INTO Expenses 
                    ([GUID], [Created], [Modified], [UserUID], [OrganizationID], [ClientUID], 
                    [ProjectUID], [SubsystemID], [CategoryID], [BankID], [AccountID], 
                    [VehicleID], [TypeID], [TripID], [InvoiceID], [InventoryID], [Qty], [Amount], [Price], 
                    [Tax], [Payee], [PO], [CheckNum],
                    [Description], [Billed], [Billable], [QBExported], [Reimbursed], [Reimbursable], [CompanyPaid], 
                    [CompanyPaidPers], [OdometerBegin], [OdometerEnd], [Distance], [MileageRate],
                    [StartDate], [EndDate], [CurrencyID], [CurrencyCode], [CurrencySym], 
                    [TemplateID], [Approved], [ApprovedID], [ApprovedDate], [ApprovedNotes], 
                    [ClientApproved], [ClientApprovedID], [ClientApprovedDate], [ClientApprovedNotes],
                    [Attachments], [History], [Location], [UserText1], [UserText2], [UserText3]
                    REPL_COL_NAME) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, 
                    ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, 
                    ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, 
                    ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, 
                    ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ? REPL_QUEST_LIST)", Connection);

            // GUID comes first here because it is the first column in the INSERT list, whereas the
            // update binds it last.
            InsertCommand.Parameters.Add(
                new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("UserUID", OleDbType.VarWChar, 255, "UserUID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("OrganizationID", OleDbType.VarWChar, 255, "OrganizationID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("ClientUID", OleDbType.VarWChar, 255, "ClientUID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("ProjectUID", OleDbType.VarWChar, 255, "ProjectUID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("SubsystemID", OleDbType.VarWChar, 255, "SubsystemID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("BankID", OleDbType.VarWChar, 255, "BankID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("AccountID", OleDbType.VarWChar, 255, "AccountID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("VehicleID", OleDbType.VarWChar, 255, "VehicleID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("TypeID", OleDbType.VarWChar, 255, "TypeID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("TripID", OleDbType.VarWChar, 255, "TripID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("InvoiceID", OleDbType.VarWChar, 255, "InvoiceID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("InventoryID", OleDbType.VarWChar, 255, "InventoryID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Amount", OleDbType.Currency, 8, "Amount"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Price", OleDbType.Currency, 8, "Price"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Tax", OleDbType.Currency, 8, "Tax"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Payee", OleDbType.VarWChar, 255, "Payee"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("PO", OleDbType.VarWChar, 255, "PO"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("CheckNum", OleDbType.VarWChar, 255, "CheckNum"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Billed", OleDbType.Integer, 4, "Billed"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Billable", OleDbType.Integer, 4, "Billable"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("QBExported", OleDbType.Integer, 4, "QBExported"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Reimbursed", OleDbType.Integer, 4, "Reimbursed"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Reimbursable", OleDbType.Integer, 4, "Reimbursable"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("CompanyPaid", OleDbType.Integer, 4, "CompanyPaid"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("CompanyPaidPers", OleDbType.Integer, 4, "CompanyPaidPers"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("OdometerBegin", OleDbType.Integer, 4, "OdometerBegin"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("OdometerEnd", OleDbType.Integer, 4, "OdometerEnd"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Distance", OleDbType.Integer, 4, "Distance"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("MileageRate", OleDbType.Currency, 8, "MileageRate"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("TemplateID", OleDbType.VarWChar, 255, "TemplateID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Approved", OleDbType.Integer, 4, "Approved"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("ApprovedID", OleDbType.VarWChar, 255, "ApprovedID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("ApprovedDate", OleDbType.DBTimeStamp, 8, "ApprovedDate"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("ApprovedNotes", OleDbType.VarWChar, 255, "ApprovedNotes"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("ClientApproved", OleDbType.Integer, 4, "ClientApproved"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("ClientApprovedID", OleDbType.VarWChar, 255, "ClientApprovedID"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("ClientApprovedDate", OleDbType.DBTimeStamp, 8, "ClientApprovedDate"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("ClientApprovedNotes", OleDbType.VarWChar, 255, "ClientApprovedNotes"));
            InsertCommand.Parameters.Add(
                new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
            InsertCommand.Parameters.Add(
                new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("Location", OleDbType.VarWChar, 255, "Location"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
            InsertCommand.Parameters.Add(
                new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));

            // AddCustomColumns receives each command only after every fixed parameter exists; its
            // last argument is true only for the insert command.
            AddCustomColumns(UpdateCommand, ColumnSet.VIEW_TYPE.EXPENSES, false);
            AddCustomColumns(InsertCommand, ColumnSet.VIEW_TYPE.EXPENSES, true);

            // Deletes are keyed on GUID alone, so a row deleted in the DataTable removes exactly
            // one database record.
            DeleteCommand = new OleDbCommand("DELETE FROM Expenses WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // With all four commands set, the adapter can apply inserted, modified and deleted
            // rows of the DataTable in one update pass.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Lets base-class code create a fresh ExpenseSet that shares this instance's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new ExpenseSet(GlobalVars);
        }

        // This happens after a new blank row is inited
        public override void InitRowEnd(ref DataRow NewRow)
        {
            // The start is stored as DateTime.Now.ToString(), so its text follows the current
            // culture. Numeric and flag defaults are all written as strings.
            string sNow = DateTime.Now.ToString();
            NewRow["StartDate"] = sNow;
            NewRow["Qty"] = "1";
            NewRow["Amount"] = "0";
            NewRow["Price"] = "0";
            NewRow["Tax"] = "0";
            NewRow["Billed"] = "0";
            // New expenses default to billable ("1") with every other flag off. Qty 1 with zero
            // Price and Tax means Price × Qty + Tax starts at 0.
            NewRow["Billable"] = "1";
            NewRow["QBExported"] = "0";
            NewRow["Reimbursed"] = "0";
            NewRow["Reimbursable"] = "0";
            NewRow["CompanyPaid"] = "0";
            NewRow["CompanyPaidPers"] = "0";
            NewRow["OdometerBegin"] = "0";
            NewRow["Distance"] = "0";
            // The global default mileage rate applies first and is replaced below when the
            // logged-in user's own rate can be found.
            NewRow["MileageRate"] = GlobalVars.DefaultMileageRate;
            NewRow["Approved"] = "0";
            NewRow["ClientApproved"] = "0";

            // A row gets an owner only when someone is logged in. That user's rate, resolved
            // through GetMileageRateCheckParents, overrides the global default only if their
            // UserSet loads.
            if (GlobalVars.UserLogin != null)
            {
                NewRow["UserUID"] = GlobalVars.UserLogin.sUserId;
                UserSet Ent = GetUserSet(GlobalVars.UserLogin.sUserId, false);
                if (Ent != null)
                {
                    NewRow["MileageRate"] = Ent.GetMileageRateCheckParents();
                }
            }
        }

        /// <summary>
        /// Finds the expense with the latest StartDate among those created within the last
        /// nSeconds, optionally limited to one user. sGuid receives its GUID, and the result is
        /// true only when that GUID is non-empty. The method replaces this instance's SelectCommand
        /// and refills it, so the set ends up holding the matching rows. Example: nSeconds 604800
        /// looks back seven days from now.
        /// </summary>
        public bool QueryRecentRecord(string sUserId, int nSeconds, ref string sGuid)
        {
            string sWhere = "";
            if (!string.IsNullOrEmpty(sUserId))
            {
                // Doubling single quotes keeps an apostrophe inside the id from ending the SQL
                // string literal; ab'c becomes ab''c.
                sWhere += "UserUID = '" + sUserId.Replace("'", "''") + "'";
            }

            DateTime dtStart = DateTime.Now - new TimeSpan(0, 0, nSeconds);

            string sStart = Globals.BuildSQLQueryDateTimeString(GlobalVars, dtStart, true);

            if (sWhere.Length > 0)
            {
                sWhere += " AND ";
            }

            // Created, not StartDate, bounds the window, so a back-dated expense entered recently
            // still qualifies.
            sWhere += "Created > " + sStart;

            SelectCommand = new OleDbCommand("SELECT * FROM Expenses WHERE " + sWhere + " ORDER BY StartDate DESC", Connection);
            DataAdapter.SelectCommand = SelectCommand;

            Fill();
            DataTable Table = Tables["Expenses"];
            if (Table == null) return false;
            if (Table.Rows.Count == 0) return false;

            DataRow Row = Table.Rows[0];
            sGuid = Row["GUID"].ToString();
            return (sGuid.Length > 0);
        }

        /// <summary>
        /// The grid's generic value for an expense is its Amount.
        /// </summary>
        public override double GetValue()
        {
            return GetAmount();
        }

        /// <summary>
        /// "C" formats the value as currency in the current culture.
        /// </summary>
        public override string GetValueFmt()
        {
            return "C";
        }

        public override double GetValue(DataRow Row)
        {
            return GetAmount();
        }

        /// <summary>
        /// Reads the Amount column of the current record as a double through GetValueAsDouble.
        /// </summary>
        public double GetAmount()
        {
            return GetValueAsDouble("Amount");
        }

        /// <summary>
        /// Returns default(DateTime), year 1, when StartDate is empty or cannot be parsed. Date
        /// checks in this class treat any year not above 1970 as unset.
        /// </summary>
        public override DateTime GetStartDate()
        {
            string sStart = GetValue("StartDate");
            if (string.IsNullOrEmpty(sStart)) return new DateTime();
            if (!Globals.IsValidDate(sStart)) return new DateTime();
            return Globals.StringToDateTime(sStart);
        }

        /// <summary>
        /// Combines the short date and short time. A missing start date formats the default
        /// DateTime rather than returning empty text.
        /// </summary>
        public string GetStartDateAsString()
        {
            DateTime Date = GetStartDate();
            return Date.ToShortDateString() + " " + Date.ToShortTimeString();
        }

        public string GetUserId()
        {
            return GetValue("UserUID");
        }

        /// <summary>
        /// Returns the QuickBooks employee name of the expense's owner, or the literal "No
        /// employee" when there is no user id or the user cannot be loaded.
        /// </summary>
        public override string GetQbEmployeeName()
        {
            string sUserId = GetUserId();
            if (string.IsNullOrEmpty(sUserId)) return "No employee";
            UserSet Ent = GetUserSet(sUserId, false);
            if (Ent == null) return "No employee";

            return Ent.GetQuickBooksEmployeeName(true);
        }

        /// <summary>
        /// GetQbEmployeeName substitutes "No employee" when no user resolves, so this returns false
        /// only when the user's own QuickBooks name comes back empty.
        /// </summary>
        public bool HasQbEmployee()
        {
            string sEmpName = GetQbEmployeeName();
            return !string.IsNullOrEmpty(sEmpName);
        }

        /// <summary>
        /// False when the owner is missing. Otherwise it returns the owner's include-employee
        /// setting, the same test BuildQuickBooksIifData uses to decide which expenses are
        /// exported.
        /// </summary>
        public bool IncludeQbEmployee()
        {
            string sUserId = GetUserId();
            if (string.IsNullOrEmpty(sUserId)) return false;
            UserSet Ent = GetUserSet(sUserId, false);
            if (Ent == null) return false;

            return Ent.GetQuickBooksIncludeEmployee();
        }

        /// <summary>
        /// The project takes precedence: an expense with both a project and a client reports the
        /// project name, and one with neither returns empty.
        /// </summary>
        public string GetQbCustomerJobName()
        {
            if (!string.IsNullOrEmpty(GetProjectId()))
            {
                return GetProjectName();
            }

            if (!string.IsNullOrEmpty(GetClientId()))
            {
                return GetClientName();
            }

            return "";
        }

        /// <summary>
        /// Uses the same precedence as GetQbCustomerJobName and returns true when either id is set,
        /// even if the referenced record no longer resolves to a name.
        /// </summary>
        public bool HasQbCustomer()
        {
            if (!string.IsNullOrEmpty(GetProjectId()))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(GetClientId()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The class is the portfolio of the expense's project; without one, it falls back to the
        /// free text in UserText3.
        /// </summary>
        public string GetQbClassName()
        {
            string sQbClass = GetPortfolioName();
            if (string.IsNullOrEmpty(sQbClass))
            {
                sQbClass = GetValue("UserText3");
            }
            return sQbClass;
        }

        /// <summary>
        /// Uses the owner's payroll type, and falls back to UserText2 when the owner cannot be
        /// loaded or has no payroll type.
        /// </summary>
        public string GetQbPayrollItem()
        {
            UserSet UserSet = GetUserSet(GetUserId(), true);
            if (UserSet == null) return GetValue("UserText2");

            string rate = UserSet.GetPayrollType();
            if (string.IsNullOrEmpty(rate)) rate = GetValue("UserText2");
            return rate;
        }

        /// <summary>
        /// False whenever the owner id is empty or the user cannot be loaded.
        /// </summary>
        public bool IsQbEmployeeContractor()
        {
            string sUserId = GetUserId();
            if (string.IsNullOrEmpty(sUserId)) return false;
            UserSet UserSet = GetUserSet(sUserId, false);
            if (UserSet == null) return false;

            return UserSet.IsContractor();
        }

        /// <summary>
        /// Returns empty text when there is no owner or the owner cannot be loaded, with no
        /// fallback to UserText2, unlike GetQbPayrollItem.
        /// </summary>
        public string GetPayrollType()
        {
            string sUserId = GetUserId();
            if (string.IsNullOrEmpty(sUserId)) return "";
            UserSet UserSet = GetUserSet(sUserId, false);
            if (UserSet == null) return "";

            return UserSet.GetPayrollType();
        }

        /// <summary>
        /// Returns empty when the project cannot be loaded, including when ProjectUID is empty.
        /// </summary>
        public string GetPortfolioName()
        {
            string sProjectId = GetValue("ProjectUID");
            ProjectSet ProjectSet = GetProjectSet(sProjectId, false);
            if (ProjectSet == null) return "";
            return ProjectSet.GetPortfolioName();
        }

        public string GetPayee()
        {
            return GetValue("Payee");
        }

        public double GetQty()
        {
            return GetValueAsDouble("Qty");
        }

        public double GetPrice()
        {
            return GetValueAsDouble("Price");
        }

        // Mainly, for expense reporting, set up a where clause.
        public string BuildQueryByValuesWhereClause(
            DateTime StartDate, DateTime EndDate,
            string sUserId = "", string sProjectId = "", string sSubprojectId = "",
            string sProjectTaskId = "", string sCategoryId = "", string sClientId = "",
            string sFolder = "", string sInventoryId = "")
        {
            // Builds the WHERE body without the WHERE keyword. Each non-empty argument adds one
            // equality test joined by AND, and an empty string means that filter is skipped.
            // WhereAnd is given the clause built so far each time a filter is joined on.
            string sWhere = "";

            // Date range
            if (StartDate.Year > 1970 && EndDate.Year > 1970)
            {
                // The date range applies only when both dates are after 1970, and the end is
                // exclusive. For example, the first of a month and the first of the next month
                // cover the whole first month and leave out the next month's first day.
                sWhere += "StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
                sWhere += "StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);
            }

            // BuildUserQueryString may return empty, in which case no user test is added.
            if (!string.IsNullOrEmpty(sUserId))
            {
                string sUserClause = BuildUserQueryString(sUserId, "Expenses.UserUID");
                if (!string.IsNullOrEmpty(sUserClause))
                {
                    sWhere += WhereAnd(sWhere) + sUserClause;
                }
            }

            if (!string.IsNullOrEmpty(sProjectId))
            {
                // Each id is put inside single quotes with any embedded quote doubled before it
                // enters the SQL text.
                sWhere += WhereAnd(sWhere) + "ProjectUID = '" + sProjectId.Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(sSubprojectId))
            {
                sWhere += WhereAnd(sWhere) + "SubsystemID = '" + sSubprojectId.Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(sCategoryId))
            {
                sWhere += WhereAnd(sWhere) + "CategoryID = '" + sCategoryId.Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(sClientId))
            {
                sWhere += WhereAnd(sWhere) + " ClientUID = '" + sClientId.Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(sInventoryId))
            {
                sWhere += WhereAnd(sWhere) + "InventoryID = '" + sInventoryId.Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(sFolder))
            {
                sWhere += WhereAnd(sWhere) + "Projects.Folder = '" + sFolder.Replace("'", "''") + "'";
            }

            return sWhere;
        }

        // These are used in building a work report for reports.
        public double QueryTotalByDbColumn(
            string sDbQueryColumn,
            DateTime StartDate, DateTime EndDate,
            string sUserId = "", string sProjectId = "", string sSubprojectId = "",
            string sProjectTaskId = "", string sCategoryId = "", string sClientId = "",
            string sFolder = "", string sInventoryId = "")
        {
            // Sums one column over the rows matched by BuildQueryByValuesWhereClause; an empty
            // clause sums the whole table. sDbQueryColumn is put into the SQL exactly as given, so
            // it must be a column name or expression valid for Expenses.
            string sWhere = BuildQueryByValuesWhereClause(StartDate, EndDate, sUserId, sProjectId, sSubprojectId, sProjectTaskId, sCategoryId, sClientId, sFolder, sInventoryId);
            if (!string.IsNullOrEmpty(sWhere))
            {
                sWhere = " WHERE " + sWhere;
            }

            // For column names containing "duration", non-Access databases cast the column to
            // BIGINT before summing, so the total is accumulated as a 64-bit integer. On Access
            // the column is summed directly.
            if (sDbQueryColumn.ToLower().Contains("duration"))
            {
                SelectCommand = new OleDbCommand("SELECT " + (GlobalVars.bMsAccess ? "SUM(" + sDbQueryColumn + ")" : "SUM(CAST(" + sDbQueryColumn + " AS BIGINT))") + " as Total FROM Expenses " + sWhere, Connection);
            }
            else
            {
                SelectCommand = new OleDbCommand("SELECT SUM(" + sDbQueryColumn + ") as Total FROM Expenses " + sWhere, Connection);
            }

            DataAdapter.SelectCommand = SelectCommand;

            // Fill loads the single aggregate row; GetValue("Total") reads it as text, and
            // StringToDouble converts it.
            Fill();
            return Globals.StringToDouble(GetValue("Total"));
        }

        public int QueryByValues(
            DateTime StartDate, DateTime EndDate,
            string sUserId = "", string sProjectId = "", string sSubprojectId = "",
            string sProjectTaskId = "", string sCategoryId = "", string sClientId = "",
            string sFolder = "", string sInventoryId = "")
        {
            // Loads every matching expense into this instance and returns how many rows came back,
            // or 0 when the table is absent.
            string sWhere = BuildQueryByValuesWhereClause(StartDate, EndDate, sUserId, sProjectId, sSubprojectId, sProjectTaskId, sCategoryId, sClientId, sFolder, sInventoryId);

            SelectCommand = new OleDbCommand("SELECT * FROM Expenses WHERE " + sWhere, Connection);
            DataAdapter.SelectCommand = SelectCommand;

            Fill();
            DataTable Table = Tables[sDbTable];
            if (Table == null) return 0;
            return Table.Rows.Count;
        }

        public int SetBilledFalseByValues(
            DateTime StartDate, DateTime EndDate,
            string sUserId = "", string sProjectId = "", string sSubprojectId = "",
            string sProjectTaskId = "", string sCategoryId = "", string sClientId = "",
            string sFolder = "", string sInventoryId = "",
            string sHistoryHint = "Invoice deleted, marked unbilled")
        {
            // Returns the number of expenses actually changed. Example: if the filters match 5
            // rows and 3 of them are billed, those 3 are reloaded, cleared and saved, and the
            // result is 3.
            int nCount = QueryByValues(StartDate, EndDate, sUserId, sProjectId, sSubprojectId, sProjectTaskId, sCategoryId, sClientId, sFolder, sInventoryId);
            if (nCount == 0) return 0;

            DataTable Table = Tables[sDbTable];
            if (Table == null) return 0;

            int nCountChanged = 0;

            foreach (DataRow Row in Table.Rows)
            {
                string sGuid = Row["GUID"].ToString();

                // Each row is reloaded into its own ExpenseSet, so Update writes just that record,
                // and this set's loaded rows stay as queried.
                ExpenseSet Expense = GetExpenseSet(sGuid, true);
                if (Expense == null) continue;
                if (!Expense.IsBilled()) continue;

                Expense.SetBilled(false);
                // The hint is assigned before Update so that the saved change carries this text.
                Expense.sHistoryHint = sHistoryHint;
                Expense.Update();

                nCountChanged++;
            }

            return nCountChanged;
        }

        public void TemplateToRecord(
            ExpenseTemplateSet ExpenseTemplateSet,
            string sProjectId, string sOwnerID,
            DateTime Date, double dAmount)
        {
            // Fills the current record from an expense template but does not save it, so the
            // caller must call Update. Nothing changes when the owner's UserSet cannot be loaded.
            // The organization is the owner's parent id.
            UserSet UserSet = GetUserSet(sOwnerID, true);
            if (UserSet == null) return;
            string sOrgId = UserSet.GetParentId(sOwnerID);

            // A non-empty sProjectId overrides the template's own project.
            if (string.IsNullOrEmpty(sProjectId))
            {
                sProjectId = ExpenseTemplateSet.GetValue("ProjectUID");
            }

            SetValue("TemplateID", ExpenseTemplateSet.GetValue("GUID"));
            SetValue("UserUID", sOwnerID);
            SetValue("OrganizationID", sOrgId);

            // Only the date is stored, with no time part.
            SetValue("StartDate", Date.ToShortDateString());

            SetValue("ClientUID", ExpenseTemplateSet.GetValue("ClientUID"));
            SetValue("ProjectUID", sProjectId);
            SetValue("SubsystemID", ExpenseTemplateSet.GetValue("SubsystemID"));
            SetValue("CategoryID", ExpenseTemplateSet.GetValue("CategoryID"));
            SetValue("BankID", ExpenseTemplateSet.GetValue("BankID"));
            SetValue("AccountID", ExpenseTemplateSet.GetValue("AccountID"));
            SetValue("VehicleID", ExpenseTemplateSet.GetValue("VehicleID"));
            SetValue("InventoryID", ExpenseTemplateSet.GetValue("InventoryID"));
            SetValue("TypeID", ExpenseTemplateSet.GetValue("TypeID"));
            // Price and Amount both start from the template's Amount.
            SetValue("Price", ExpenseTemplateSet.GetValue("Amount"));
            SetValue("Amount", ExpenseTemplateSet.GetValue("Amount"));
            SetValue("Payee", ExpenseTemplateSet.GetValue("Payee"));
            SetValue("Description", ExpenseTemplateSet.GetValue("Description"));
            SetValue("Billable", ExpenseTemplateSet.GetValue("Billable"));
            SetValue("Reimbursable", ExpenseTemplateSet.GetValue("Reimbursable"));
            SetValue("Distance", ExpenseTemplateSet.GetValue("Distance"));
            SetValue("MileageRate", ExpenseTemplateSet.GetValue("MileageRate"));

            SetValue("CurrencyID", ExpenseTemplateSet.GetValue("CurrencyID"));
            SetValue("CurrencyCode", ExpenseTemplateSet.GetValue("CurrencyCode"));
            SetValue("CurrencySym", ExpenseTemplateSet.GetValue("CurrencySym"));

            SetValue("UserText1", ExpenseTemplateSet.GetValue("UserText1"));
            SetValue("UserText2", ExpenseTemplateSet.GetValue("UserText2"));
            SetValue("UserText3", ExpenseTemplateSet.GetValue("UserText3"));

            // A positive dAmount overrides the template value for both. Example: a template Amount
            // of 25 with dAmount 40 stores 40 in each, while dAmount 0 keeps 25.
            if (dAmount > 0)
            {
                SetValue("Price", dAmount.ToString());
                SetValue("Amount", dAmount.ToString());
            }
        }

        public bool AddFromInventoryItem(
            string sInventoryId, string sUserId, string sProjectId, string sSubprojectId,
            string sClientId, string sCategoryId,
            string sWorkOrderId, string sExpTypeId,
            DateTime Date, double dQty, bool bScrap = false)
        {
            // Writes a new, separate expense record for an inventory movement and returns true
            // once it is saved; the current instance's rows are not touched. Returns false when
            // the inventory id does not match exactly one item or when no record could be created.
            InventorySet InventorySet = new InventorySet(GlobalVars);
            if (InventorySet.QueryById(sInventoryId) != 1) return false;

            ExpenseSet ExpenseSet = new ExpenseSet(GlobalVars);
            string sGuid = ExpenseSet.CreateRecord();
            if (sGuid == null || sGuid.Length == 0) return false;

            UserSet UserSet = new UserSet(GlobalVars);
            UserSet.QueryById(sUserId);
            string sOrganizationId = UserSet.GetParentId(sUserId);

            // The client cost is preferred; a zero or negative client cost falls back to the unit
            // cost.
            double dAmount = Globals.StringToDouble(InventorySet.GetValue("CostClient"));
            if (dAmount <= 0)
            {
                dAmount = Globals.StringToDouble(InventorySet.GetValue("CostUnit"));
            }

            string sName = InventorySet.GetValue("Name");
            // The sign of dQty is always flipped: a removal (−3) becomes Qty 3 with a positive
            // Amount, and an addition (2) becomes Qty −2 with a negative Amount. Example: unit
            // cost 5 and dQty −3 give Amount 15 and the suffix " - deducted from inventory", or "
            // - scrapped" when bScrap is set.
            if (dQty < 0)
            {
                dQty *= -1;
                sName += (bScrap ? " - scrapped" : " - deducted from inventory");
            }
            else
            {
                dQty *= -1;
                sName += " - added to inventory";
            }

            // The start is the current time after ConvertDateWithUserTimeZone, stored as short
            // date plus long time.
            DateTime Now = ConvertDateWithUserTimeZone(DateTime.Now, false);
            string sStart = Now.ToShortDateString() + " " + Now.ToLongTimeString();

            ExpenseSet.SetValue("UserUID", sUserId);
            ExpenseSet.SetValue("OrganizationID", sOrganizationId);
            ExpenseSet.SetValue("ClientUID", sClientId);
            ExpenseSet.SetValue("ProjectUID", sProjectId);
            ExpenseSet.SetValue("SubsystemID", sSubprojectId);
            ExpenseSet.SetValue("CategoryID", sCategoryId);
            ExpenseSet.SetValue("InventoryID", sInventoryId);
            ExpenseSet.SetValue("TypeID", sExpTypeId);
            ExpenseSet.SetValue("Description", sName);
            ExpenseSet.SetValue("StartDate", sStart);
            ExpenseSet.SetValue("Qty", dQty.ToString());
            ExpenseSet.SetValue("Amount", (dQty * dAmount).ToString());
            ExpenseSet.SetValue("Price", dAmount.ToString());
            // Tax is zero, so Amount equals Qty × price exactly as set above.
            ExpenseSet.SetValue("Tax", "0");
            ExpenseSet.SetValue("UserText1", InventorySet.GetValue("Text1"));
            ExpenseSet.SetValue("UserText2", InventorySet.GetValue("Text2"));
            ExpenseSet.SetValue("UserText3", InventorySet.GetValue("Text3"));

            ExpenseSet.Update();
            return true;
        }

        // Helpers
        public bool IsBillable()
        {
            // IsBillable and GetBillable read the same column, as do IsBilled and GetBilled; all
            // of them go through GetValueAsBool.
            return GetValueAsBool("Billable");
        }
        public bool IsBilled()
        {
            return GetValueAsBool("Billed");
        }
        public bool GetBillable()
        {
            return GetValueAsBool("Billable");
        }
        public bool GetBilled()
        {
            return GetValueAsBool("Billed");
        }
        /// <summary>
        /// Flags are stored as "1" or "0" text, the same form InitRowEnd uses.
        /// </summary>
        public void SetBilled(bool bBilled)
        {
            SetValue("Billed", (bBilled ? "1" : "0"));
        }
        /// <summary>
        /// Property-grid input of any type is normalised through StringToBool before being written
        /// back as "1" or "0".
        /// </summary>
        public void SetBillableUpdate(object obj)
        {
            bool bVal = Globals.StringToBool(obj);
            SetValue("Billable", (bVal ? "1" : "0"));
        }
        public void SetBilledUpdate(object obj)
        {
            bool bVal = Globals.StringToBool(obj);
            SetValue("Billed", (bVal ? "1" : "0"));
        }

        /// <summary>
        /// Builds QuickBooks IIF text for the rows currently loaded in this set, with one CHECK
        /// transaction per exported expense, and reports the count through sResults. Returns null,
        /// leaving sResults empty, when the table is absent. Rows whose user cannot be loaded or is
        /// not flagged for QuickBooks inclusion are skipped and not counted.
        /// </summary>
        public string BuildQuickBooksIifData(bool bMarkItemsAsBilled, out string sResults)
        {
            string sIif = "";
            sResults = "";
            int nCount = 0;

            // Headers
            sIif += "!TRNS\tTRNSTYPE\tDATE\tACCNT\tNAME\tAMOUNT\r\n";
            // The ! header lines declare the tab-separated field order TRNSTYPE, DATE, ACCNT,
            // NAME, AMOUNT that every TRNS and SPL line below follows.
            sIif += "!SPL\tTRNSTYPE\tDATE\tACCNT\tNAME\tAMOUNT\r\n";
            sIif += "!ENDTRNS\r\n";

            DataTable Table = Tables[sDbTable];
            if (Table == null) return null;

            foreach (DataRow Row in Table.Rows)
            {
                string sGuid = Row["GUID"].ToString();

                // Each row is reloaded by GUID so the getters below read that expense rather than
                // this set's current record.
                ExpenseSet Expense = GetExpenseSet(sGuid, true);
                if (Expense == null) continue;

                string sUserId = Expense.GetValue("UserUID");
                UserSet UserSet = GetUserSet(sUserId, true);
                if (UserSet == null) continue;

                string sDescription = Expense.GetDescription();
                string sAmount = Expense.GetAmount().ToString("F2");

                DateTime dt = Expense.GetStartDate();
                string sDate = dt.ToShortDateString();

                string sBank = Expense.GetBankName();
                string sAcct = Expense.GetAccountName();

                // Placeholders stand in for missing bank or account names so each line still has
                // all of its fields.
                if (string.IsNullOrEmpty(sBank)) sBank = "<No Bank>";
                if (string.IsNullOrEmpty(sAcct)) sAcct = "<No Account>";

                if (UserSet.GetQuickBooksIncludeEmployee())
                {
                    // With bMarkItemsAsBilled, the expense is loaded again and saved with Billed
                    // set before its lines are appended to the output.
                    if (bMarkItemsAsBilled)
                    {
                        ExpenseSet NewSet = GetExpenseSet(sGuid, false);
                        NewSet.SetBilled(true);
                        NewSet.Update();
                    }

                    // The bank line carries the negative amount and the split line the positive
                    // amount to the expense account, so each transaction sums to zero. Example:
                    // Amount 12.5 gives −12.50 on the bank and 12.50 on the account, formatted
                    // with F2.
                    sIif += "TRNS" + "\t" + "CHECK" + "\t" + sDate + "\t" + sBank + "\t" + sDescription + "\t" + "-" + sAmount + "\r\n";
                    sIif += "SPL" + "\t" + "CHECK" + "\t" + sDate + "\t" + sAcct + "\t" + sDescription + "\t" + sAmount + "\r\n";
                    sIif += "ENDTRNS" + "\r\n";

                    nCount++;
                }
            }

            // A blank line ends the data. The summary then pluralises by count: 1 gives "Exported
            // 1 Record" and 3 gives "Exported 3 Records".
            sIif += "\r\n";

            // Additional info 
            sResults = "Exported " + nCount.ToString() + " Record" + (nCount != 1 ? "s" : "");

            return sIif;
        }

        /// <summary>
        /// Runs the SQL from BuildTimesheetSql on a new ExpenseSet and returns that set, also
        /// handing back the SQL text; this instance's own rows are unchanged.
        /// </summary>
        public override BaseDataSet QueryTimesheet(
            TimesheetGridDisplayOptions Options, out string sSql)
        {
            sSql = BuildTimesheetSql(Options);
            ExpenseSet SourceRecordset = new ExpenseSet(GlobalVars);
            SourceRecordset.QuerySql(sSql);
            return SourceRecordset;
        }

        /// <summary>
        /// Assembles the SELECT, joins and WHERE parts from the base-class builders and this
        /// class's BuildWhereClause, leaving out empty parts.
        /// </summary>
        public string BuildTimesheetSql(TimesheetGridDisplayOptions Options)
        {
            string sSelect = BuildSelectClause(Options, "Expenses");
            string sWhere = BuildWhereClause(Options);
            string sJoins = BuildFromClause("Expenses");
            // BuildTimesheetOrderByClause returns empty for expenses, so no ordering is added
            // here.
            string sOrderByStart = BuildTimesheetOrderByClause(Options);
            if (!string.IsNullOrEmpty(sWhere)) sWhere = "\r\n    WHERE\r\n    " + sWhere;
            if (!string.IsNullOrEmpty(sJoins)) sJoins = "\r\n    " + sJoins;
            if (!string.IsNullOrEmpty(sOrderByStart)) sJoins = "\r\n    ORDER BY\r\n    " + sOrderByStart;
            string sSql = sSelect + sJoins + sWhere + sOrderByStart;
            return sSql;
        }

        /// <summary>
        /// Turns the grid's filter values into one WHERE body, then adds a StartDate range and the
        /// login user's project-assignment restriction. It also clears DisplayOptions.sAutoFilter
        /// and refills it with text for any range it adds by default.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";
            DisplayOptions.sAutoFilter = "";
            // A Created filter takes over date limiting: when one is present, no StartDate range
            // is added at all, whatever the Date range filter holds.
            bool bStartFilter = !string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Created"));
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Expenses.Created", ref sWhere);

            AddUserWhereClause(DisplayOptions.GetFilterValue("Users"), "Expenses.UserUID", ref sWhere);
            AddProjectWhereClause(DisplayOptions.GetFilterValue("Projects"), "Expenses.ProjectUID", ref sWhere);
            AddSubprojectWhereClause(DisplayOptions.GetFilterValue("Subprojects"), "Expenses.SubsystemID", ref sWhere);
            AddCategoryWhereClause(DisplayOptions.GetFilterValue("Categories"), "Expenses.CategoryID", ref sWhere);
            AddClientWhereClause(DisplayOptions.GetFilterValue("Clients"), "Expenses.ClientUID", ref sWhere);

            AddBillingWhereClause(DisplayOptions.GetFilterValue("Billing"), "Expenses.Billable", ref sWhere);
            AddPortfolioWhereClause(DisplayOptions.GetFilterValue("Portfolios"), "Projects.ProjectTypeID", ref sWhere);
            AddRoleWhereClause(DisplayOptions.GetFilterValue("Roles"), "Users.RoleID", ref sWhere);
            AddProjMgrWhereClause(DisplayOptions.GetFilterValue("Project managers"), "Projects.ManagerID", ref sWhere);

            AddInventoryWhereClause(DisplayOptions.GetFilterValue("Inventory"), "Expenses.InventoryID", ref sWhere);
            AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "Expenses.Description", ref sWhere);
            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 1"), "Expenses.UserText1", ref sWhere);
            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 2"), "Expenses.UserText2", ref sWhere);
            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 3"), "Expenses.UserText3", ref sWhere);

            BaseDataSet.AddCustomWhereClause(DisplayOptions.GetFilterValue("Custom where"), ref sWhere);

            // Captured before any date condition is added, so it reflects only the explicit
            // filters.
            bool bNoFilters = string.IsNullOrEmpty(sWhere);

            // Start and end dates
            DateTime StartOverload, EndOverload;
            // A date with a year before 1970 from GetWhereClauseDates means that end of the range
            // is unset.
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Expenses.StartDate", out StartOverload, out EndOverload);

            if (StartOverload.Year < 1970 && EndOverload.Year < 1970 && !bStartFilter)
            {
                if (DisplayOptions.bSupplyDefaultDatesWhenNone)
                {
                    // nDays starts at 30. When the newest created expense is found, nDays counts
                    // from 30 days before that creation date up to now; a newest creation 10 days
                    // ago gives nDays 40.
                    int nDays = 30;

                    BaseDataSet Base = new BaseDataSet(GlobalVars);
                    DateTime MostRecent = Base.QueryMostRecentCreationDate("Expenses");
                    if (MostRecent.Year > 1970)
                    {
                        nDays = (DateTime.Now - MostRecent.AddDays(-30)).Days;
                    }

                    // With no other filters, the range runs from LastDays(nDays) to
                    // NextWeek(WeekStart) and is recorded in sAutoFilter. When other filters
                    // already narrow the rows, the lower bound becomes LastYear instead.
                    if (bNoFilters)
                    {
                        sWhere += "Expenses.StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.LastDays(nDays), true);
                        sWhere += " AND ";
                        sWhere += "Expenses.StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.NextWeek(DisplayOptions.WeekStart), true);
                        DisplayOptions.sAutoFilter += "Start > " + Globals.LastDays(nDays).ToShortDateString();
                    }
                    else
                    {
                        // sWhere already holds filters in this branch, so the range is joined with
                        // AND.
                        sWhere += " AND\r\n    ";
                        sWhere += "Expenses.StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.LastYear(), true); // Last year
                        sWhere += " AND ";
                        sWhere += "Expenses.StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.NextWeek(DisplayOptions.WeekStart), true);
                    }
                }
            }
            else
            {
                if (!bStartFilter)
                {
                    // Explicit dates are joined with AND only when earlier filters exist.
                    if (!string.IsNullOrEmpty(sWhere))
                    {
                        sWhere += " AND\r\n    ";
                    }

                    // Either bound can stand alone: only a start gives StartDate >= start, and
                    // only an end gives StartDate < end.
                    if (StartOverload.Year > 1970)
                    {
                        sWhere += "Expenses.StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartOverload, true);
                    }
                    if (StartOverload.Year > 1970 && EndOverload.Year > 1970)
                    {
                        sWhere += " AND ";
                    }
                    if (EndOverload.Year > 1970)
                    {
                        sWhere += "Expenses.StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndOverload, true);
                    }
                }
            }

            // Applied last, so the assignment restriction covers every branch above, including the
            // default date window.
            AddLoginUserProjectAssignmentsWhereClause(ref sWhere);

            DisplayOptions.AddLimitRecordsToAutoFilter();
            return sWhere;
        }

        /// <summary>
        /// Maps each expense to the calendar's fixed column aliases, capped at 500 rows. Start and
        /// end both come from StartDate, hours are a constant 1.0, colour is '0' and Amount fills
        /// the extra column. An empty sFromTable falls back to this set's table name, which only
        /// fills the table column.
        /// </summary>
        public override string BuildCalendarSelectClause(
            RecordsetDisplayOptions Options, string sFromTable)
        {
            if (string.IsNullOrEmpty(sFromTable)) sFromTable = sDbTable;
            return
           @"SELECT TOP 500 
    Expenses.GUID AS 'GUID', 
    Expenses.Description AS '" + BaseDataSet.COL_CALN_ITEMNAME + @"', 
    Expenses.StartDate AS '" + BaseDataSet.COL_CALN_ITEMSTART + @"', 
    Expenses.StartDate AS '" + BaseDataSet.COL_CALN_ITEMEND + @"', 
    (1.0) AS '" + BaseDataSet.COL_CALN_ITEMHOURS + @"', 
    Users.[User] AS '" + BaseDataSet.COL_CALN_ITEMEMPL + @"', 
    '" + Images.RECORD_EXPENSE_ENABLED + @"' AS '" + BaseDataSet.COL_CALN_ITEMIMAGE + @"', 
    '0' AS '" + BaseDataSet.COL_CALN_ITEMCOLOR + @"', 
    Expenses.Amount AS '" + BaseDataSet.COL_CALN_ITEMEXTRA + @"', 
    Expenses.Description AS '" + BaseDataSet.COL_CALN_ITEMTOOLTIP + @"', 
    '" + sFromTable + @"' AS '" + BaseDataSet.COL_DBTABLE + @"', 
    '' AS '" + BaseDataSet.COL_RECORDSET + "'";
        }

        /// <summary>
        /// Adds the project and subproject ids to grid queries so InsertSummaryRows can group by
        /// them; GetHiddenGroupColumns and GetDataGridViewAttributes keep both out of view.
        /// </summary>
        public override void AddToGridColumnSelectClause(
            BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect += ",\r\n    Expenses.ProjectUID";
            sSelect += ",\r\n    Expenses.SubsystemID";
        }

        /// <summary>
        /// LEFT OUTER joins keep expenses whose project, client, user or other link is empty or
        /// unmatched. ProjectTypes is reached through Projects, so its join must stay after the
        /// Projects join.
        /// </summary>
        public override List<string> GetJoinsList()
        {
            return new List<string> {
            @"LEFT OUTER JOIN Projects ON (Expenses.ProjectUID = Projects.GUID)",
            @"LEFT OUTER JOIN Subsystems ON (Expenses.SubsystemID = Subsystems.GUID)",
            @"LEFT OUTER JOIN Clients ON (Expenses.ClientUID = Clients.GUID)",
            @"LEFT OUTER JOIN Categories ON (Expenses.CategoryID = Categories.GUID)",
            @"LEFT OUTER JOIN Users ON (Expenses.UserUID = Users.GUID)",
            @"LEFT OUTER JOIN ProjectTypes ON (Projects.ProjectTypeID = ProjectTypes.GUID)",
            @"LEFT OUTER JOIN Inventory ON (Expenses.InventoryID = Inventory.GUID)"
            };
        }

        /// <summary>
        /// Always empty, so timesheet queries built by BuildTimesheetSql add no ORDER BY.
        /// </summary>
        public string BuildTimesheetOrderByClause(TimesheetGridDisplayOptions Options)
        {
            return "";
        }

        /// <summary>
        /// Each known filter name adds one condition, and "All billing" in any letter case or an
        /// empty filter adds nothing. The switch itself compares case-sensitively, so an
        /// unrecognised or differently cased name also adds nothing. Billable tests use the passed
        /// column, but Billed is always Expenses.Billed.
        /// </summary>
        public override void AddBillingWhereClause(
            string sFilter, string sDbBillableColumn, ref string sWhere)
        {
            if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All billing", true) == 0) return;

            string sWhereAdd = "";
            switch (sFilter)
            {
                case "Not billable":
                    sWhereAdd = sDbBillableColumn + " = 0";
                    break;
                case "Billable, billed and unbilled":
                    sWhereAdd = sDbBillableColumn + " <> 0";
                    break;
                case "Billable, unbilled":
                    sWhereAdd = sDbBillableColumn + " <> 0 AND Expenses.Billed = 0";
                    break;
                case "Billable, billed":
                    sWhereAdd = sDbBillableColumn + " <> 0 AND Expenses.Billed = 1";
                    break;
                case "Not billed":
                    sWhereAdd = "Expenses.Billed = 0";
                    break;
            }

            if (sWhere.Length > 0 && sWhereAdd.Length > 0)
            {
                sWhere += " AND\r\n    ";
            }
            sWhere += sWhereAdd;
        }

        /// <summary>
        /// Sorts newest first by StartDate. Grouped views group by project name and then by
        /// subproject order.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);
            Columns.sSortDbColumn = "Expenses.StartDate";
            Columns.bSortAscending = false;

            if (Options.bGroupRecords)
            {
                Columns.DisplayDbGroups.Add("Projects.Name");
                Columns.DisplayDbGroups.Add("Subsystems.[Order]");
            }

            // This default name column is [Name], but expenses are [Description]
            // It was either that or modify all of the previous grid.prefs files.
            sDbNameColumn = "Name";

            return Columns;
        }

        /// <summary>
        /// Builds the column catalogue from the property descriptors, adds an image column for
        /// attachment previews, and drops the money columns for users without the UR_COSTS_CLIENT
        /// right.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> AllColumns = CreateGridColumnsFromPropertyDescriptors();

            UserSet UserSet = new UserSet(GlobalVars);
            bool bAllowReadSalary = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_SALARY);
            bool bAllowReadCosts = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_CLIENT);

            // The Description column is shown under the header "Name". Sorting uses only its first
            // 25 characters, with LEFT on Access and SUBSTRING elsewhere, rather than the full
            // long-text value.
            GridColumn Col = FindGridColumnByDbName(AllColumns, "Expenses.Description");
            if (Col != null)
            {
                Col.sHeader = "Name";
                Col.sDbColumn = "Expenses.Description";

                Col.sDbSqlOrderBy = GlobalVars.bMsAccess ? "LEFT(Expenses.Description, 25)" : "SUBSTRING(Expenses.Description, 1, 25)";
            }

            Col = FindGridColumnByDbName(AllColumns, "Expenses.Attachments");
            if (Col != null)
            {
                // Attachments are sorted the same way, by their first 25 characters.
                Col.sDbSqlOrderBy = GlobalVars.bMsAccess ? "LEFT(Expenses.Attachments, 25)" : "SUBSTRING(Expenses.Attachments, 1, 25)";
            }

            AddGridColumn(ref AllColumns, "AttachmentsPreview_Property", "Attachments preview", "",
                GridColumn.GRID_TOTAL.GT_NONE, 0).ColmType = GridColumn.ColumnType.Image;

            // Amount, Price and Tax are removed together, so none of the three money values
            // appears in the grid for such users.
            if (!bAllowReadCosts)
            {
                RemoveGridColumnByDbName(AllColumns, "Amount_Property");
                RemoveGridColumnByDbName(AllColumns, "Price_Property");
                RemoveGridColumnByDbName(AllColumns, "Tax_Property");
            }

            return AllColumns;
        }

        /// <summary>
        /// Starts from the base defaults and adds the Name (Description), Date and Amount columns
        /// in that order.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(
            BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> Columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByHeader(AllGridColumns, Columns, "Name");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Start_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Amount_Property");

            return Columns;
        }

        /// <summary>
        /// Translates *_Property keys into the SQL expression used for sorting and filtering; Notes
        /// and the Name column both resolve to Expenses.Description. Unknown keys are passed to the
        /// base class.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {
                case "User_Property": return "Users.[User]";
                case "Start_Property": return "Expenses.StartDate";
                case "StartShort_Property": return "Expenses.StartDate";
                case "Amount_Property": return "Expenses.Amount";
                case "Price_Property": return "Expenses.Price";
                case "Tax_Property": return "Expenses.Tax";
                case "Qty_Property": return "Expenses.Qty";
                case "OdoBegin_Property": return "Expenses.OdometerBegin";
                case "OdoEnd_Property": return "Expenses.OdometerEnd";
                case "Distance_Property": return "Expenses.Distance";
                case "MileageRate_Property": return "Expenses.MileageRate";
                case "Project_Property": return "Projects.[Name]";
                case "Client_Property": return "Clients.[Name]";
                case "Subproject_Property": return "Subsystems.[Name]";
                case "ProjectTask_Property": return "ProjectTasks.[Name]";
                case "Category_Property": return "Categories.[Name]";
                case "Inventory_Property": return "Inventory.[Name]";
                case "Vehicle_Property": return "Vehicle.[Name]";
                case "Bank_Property": return "Accounts.[Name]";
                case "Acct_Property": return "Accounts.[Name]";
                case "Type_Property": return "ExpenseTypes.[Name]";
                case "Trip_Property": return "ExpenseTrips.[Name]";
                case "Billable_Property": return "Expenses.Billable";
                case "Billed_Property": return "Expenses.Billed";
                case "Notes_Property": return "Expenses.Description";
                case "Attachments_Property": return "Expenses.Attachments";
                case "AttachmentsPreview_Property": return "Expenses.Attachments";
            }
            return base.GetDbColumnFromProperty(sProperty);
        }

        /// <summary>
        /// GroupBy 1 builds a client, project and subproject hierarchy. Any other value groups by
        /// project and subproject only. Both forms key on ProjectUID and SubsystemID.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            if (Options.GroupBy == 1)
            {
                RebuildRecordHierarchyByClientProjectSubproject("ProjectUID", "SubsystemID");
            }
            else
            {
                RebuildRecordHierarchyByProject("ProjectUID", "SubsystemID");
            }
        }

        // Columns that will be present in Dataset, but not displayed.
        public override void GetHiddenGroupColumns(
            out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            // The three id columns stay in the data for grouping but are never displayed.
            HiddenColumns = new ArrayList();

            // Add Group ByValueNames here
            HiddenColumns.Add("ClientUID");
            HiddenColumns.Add("ProjectUID");
            HiddenColumns.Add("SubsystemID");

            // Name is also hidden, but only in plain lists with neither grouping nor totals at the
            // top.
            if (!bGroupRecords && !bTotalsAtTop)
            {
                HiddenColumns.Add("Name");
            }
        }

        /// <summary>
        /// Hides the same three id columns in addition to whatever the base attributes hide.
        /// </summary>
        public override DataGridViewAttributes GetDataGridViewAttributes(
            bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Attr = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            Attr.HiddenColumns.Add("ClientUID");
            Attr.HiddenColumns.Add("ProjectUID");
            Attr.HiddenColumns.Add("SubsystemID");
            return Attr;
        }

        /// <summary>
        /// Recomputes EndTime as StartDate plus Duration seconds, only when EndTime already holds a
        /// value, and marks the record modified without saving. Example: a 09:00 start and a
        /// Duration of 5400 give 10:30.
        /// </summary>
        public void UpdateStopTime()
        {
            if (string.IsNullOrEmpty(GetValue("EndTime"))) return;

            DateTime StartDate = Globals.StringToDateTime(GetValue("StartDate"));
            int nSeconds = Globals.StringToLong(GetValue("Duration"));
            TimeSpan Duration = new TimeSpan(0, 0, nSeconds);
            DateTime EndTime = StartDate + Duration;

            SetValue("EndTime", EndTime.ToString());
            SetModified();
        }

        public string GetProjectId() { return GetValue("ProjectUID"); }
        public ProjectSet GetProjectSet()
        {
            string sProjectId = GetValue("ProjectUID");
            return GetProjectSet(sProjectId, false);
        }
        public string GetProjectName()
        {
            string sProjectId = GetValue("ProjectUID");
            ProjectSet ProjectSet = GetProjectSet(sProjectId, false);
            if (ProjectSet == null) return "";
            return ProjectSet.GetValue("Name");
        }
        /// <summary>
        /// Always empty.
        /// </summary>
        public string GetProjectTaskName()
        {
            return "";
        }
        /// <summary>
        /// Resolves the owner's display name from the User column, or returns empty when the user
        /// cannot be loaded.
        /// </summary>
        public override string GetUserName()
        {
            string sUserId = GetValue("UserUID");
            UserSet UserSet = GetUserSet(sUserId, false);
            if (UserSet == null) return "";
            return UserSet.GetValue("User");
        }
        public string GetClientId() { return GetValue("ClientUID"); }
        /// <summary>
        /// The client's name is read from ClientSet's "Company name" column.
        /// </summary>
        public string GetClientName()
        {
            string sClientId = GetValue("ClientUID");
            ClientSet ClientSet = GetClientSet(sClientId, false);
            if (ClientSet == null) return "";
            return ClientSet.GetValue("Company name");
        }
        public string GetSubprojectName()
        {
            string sSubprojectId = GetValue("SubsystemID");
            SubprojectSet SubprojectSet = GetSubprojectSet(sSubprojectId, false);
            if (SubprojectSet == null) return "";
            return SubprojectSet.GetValue("Name");
        }
        public string GetCategoryName()
        {
            string sCategoryId = GetValue("CategoryID");
            CategorySet CategorySet = GetCategorySet(sCategoryId, false);
            if (CategorySet == null) return "";
            return CategorySet.GetValue("Name");
        }
        public string GetVehicleName()
        {
            string sVehicleId = GetValue("VehicleID");
            VehicleSet VehicleSet = GetVehicleSet(sVehicleId, false);
            if (VehicleSet == null) return "";
            return VehicleSet.GetValue("Name");
        }
        public string GetInventoryName()
        {
            string sInventoryId = GetValue("InventoryID");
            InventorySet InventorySet = GetInventorySet(sInventoryId, false);
            if (InventorySet == null) return "";
            return InventorySet.GetValue("Name");
        }
        /// <summary>
        /// The shown code never returns null despite the nullable type; an invalid StartDate gives
        /// default(DateTime).
        /// </summary>
        public DateTime? GetExpenseDate()
        {
            string sExpenseDate = GetValue("StartDate");
            if (!Globals.IsValidDate(sExpenseDate)) return new DateTime();
            return Globals.StringToDateTime(sExpenseDate);
        }
        /// <summary>
        /// Date only, with no time, or empty text when StartDate is not a valid date.
        /// </summary>
        public string GetShortExpenseDateAsString()
        {
            string sExpenseDate = GetValue("StartDate");
            if (!Globals.IsValidDate(sExpenseDate)) return "";
            return Globals.StringToDateTime(sExpenseDate).ToShortDateString();
        }
        /// <summary>
        /// Bank and account names both resolve through ExpenseAccountSet and differ only in the id
        /// column read.
        /// </summary>
        public string GetBankName()
        {
            string sBankId = GetValue("BankID");
            ExpenseAccountSet ExpenseAccountSet = GetExpenseAccountSet(sBankId, false);
            if (ExpenseAccountSet == null) return "";
            return ExpenseAccountSet.GetValue("Name");
        }
        public string GetAccountName()
        {
            string sAcctId = GetValue("AccountID");
            ExpenseAccountSet ExpenseAccountSet = GetExpenseAccountSet(sAcctId, false);
            if (ExpenseAccountSet == null) return "";
            return ExpenseAccountSet.GetValue("Name");
        }
        public string GetExpenseTypeName()
        {
            string sTypeId = GetValue("TypeID");
            ExpenseTypeSet ExpenseTypeSet = GetExpenseTypeSet(sTypeId, false);
            if (ExpenseTypeSet == null) return "";
            return ExpenseTypeSet.GetValue("Name");
        }
        public string GetExpenseTripName()
        {
            string sTripId = GetValue("TripID");
            ExpenseTripSet ExpenseTripSet = GetExpenseTripSet(sTripId, false);
            if (ExpenseTripSet == null) return "";
            return ExpenseTripSet.GetValue("Name");
        }

        /// <summary>
        /// Accepts a TreeListItem, whose Value is the id, or a string; any other non-null object
        /// leaves the current ProjectUID as the candidate.
        /// </summary>
        public void SetProjectId(object obj)
        {
            if (obj == null) return;

            string sProjectId = GetValue("ProjectUID");
            if (obj is TreeListItem)
            {
                sProjectId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is String)
            {
                sProjectId = (string)obj;
            }

            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            // The all-items and no-items markers, an empty value, and "none" in any letter case
            // all clear the project.
            if (string.IsNullOrEmpty(sProjectId) || sProjectId == ProjectSet.sAllItems || sProjectId == (ProjectSet.sNoItems) || sProjectId.ToLower() == "none")
            {
                SetValue("ProjectUID", "");
                return;
            }
            else
            {
                ProjectSet OtherSet = new ProjectSet(GlobalVars);
                // A value that is not a known project id is tried as a name or id lookup; if that
                // also fails to verify, ProjectUID is left unchanged.
                if (!OtherSet.VerifyProjectId(sProjectId))
                {
                    // Maybe it's a name, query for the id
                    ProjectSet TempProjectSet = new ProjectSet(GlobalVars);
                    sProjectId = TempProjectSet.QueryByNameOrId(sProjectId);

                    if (!TempProjectSet.VerifyProjectId(sProjectId)) return;
                }
            }
            SetValue("ProjectUID", sProjectId);
        }

        /// <summary>
        /// After a real change, the client follows the new project and the subproject is cleared,
        /// since subprojects are listed per project. The comparison ignores case, so a change only
        /// in letter case triggers neither.
        /// </summary>
        public void SetProjectIdUpdate(object obj)
        {
            string sOldProjectId = GetValue("ProjectUID");
            SetProjectId(obj);
            string sNewProjectId = GetValue("ProjectUID");
            if (string.Compare(sOldProjectId, sNewProjectId, true) != 0)
            {
                ProjectSet ProjectSet = GetProjectSet(sNewProjectId, false);
                if (ProjectSet != null)
                {
                    string sClientId = ProjectSet.GetValue("ClientID");
                    SetValue("ClientUID", sClientId);
                    SetValue("SubsystemID", "");
                }
            }
        }

        /// <summary>
        /// Same resolution as SetProjectId: the no-items marker or an empty value clears the
        /// client, and an unresolvable value leaves ClientUID unchanged.
        /// </summary>
        public void SetClientId(object obj)
        {
            if (obj == null) return;

            string sClientId = GetValue("ClientUID");
            if (obj is TreeListItem)
            {
                sClientId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is String)
            {
                sClientId = (string)obj;
            }

            // Note: The following is maybe the opposite of how it should be,
            // but this is a workaround for the tree not treating "none" as
            // a null id.

            if (sClientId == sNoItems) sClientId = "";  // Fix for "none" ListItem guid

            if (string.IsNullOrEmpty(sClientId))
            {
                SetValue("ClientUID", sClientId);
                return;
            }
            else
            {
                ClientSet OtherSet = new ClientSet(GlobalVars);
                if (!OtherSet.VerifyClientId(sClientId))
                {
                    // Maybe it's a name, query for the id
                    ClientSet TempClientSet = new ClientSet(GlobalVars);
                    sClientId = TempClientSet.QueryByNameOrId(sClientId);

                    if (!TempClientSet.VerifyClientId(sClientId)) return;
                }
            }
            SetValue("ClientUID", sClientId);
        }

        public void SetClientIdUpdate(object obj)
        {
            string sOldClientId = GetValue("ClientUID");
            SetClientId(obj);
            string sNewClientId = GetValue("ClientUID");
            if (string.Compare(sOldClientId, sNewClientId, true) != 0)
            {
                ClientSet ClientSet = GetClientSet(sNewClientId, false);
            }
        }

        /// <summary>
        /// The name fallback searches only within the current ProjectUID, so the project must be
        /// set before the subproject when both change.
        /// </summary>
        public void SetSubprojectId(object obj)
        {
            if (obj == null) return;

            string sSubprojectId = GetValue("SubsystemID");
            if (obj is TreeListItem)
            {
                sSubprojectId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is String)
            {
                sSubprojectId = (string)obj;
            }

            if (sSubprojectId == sNoItems) sSubprojectId = "";  // Fix for "none" ListItem guid

            if (string.IsNullOrEmpty(sSubprojectId))
            {
                SetValue("SubsystemID", sSubprojectId);
                return;
            }
            else
            {
                // A subproject id is recognised by loading its SubprojectSet rather than by a
                // Verify call; empty lookup results leave SubsystemID unchanged.
                SubprojectSet OtherSet = GetSubprojectSet(sSubprojectId, true);
                if (OtherSet == null)
                {
                    // Maybe it's a name, query for the id
                    SubprojectSet TempSubprojectSet = new SubprojectSet(GlobalVars);
                    sSubprojectId = TempSubprojectSet.QueryByName(sSubprojectId, GetProjectId(), "");

                    if (string.IsNullOrEmpty(sSubprojectId)) return;
                }
            }
            SetValue("SubsystemID", sSubprojectId);
        }

        public void SetSubprojectIdUpdate(object obj)
        {
            string sOldSubprojectId = GetValue("SubsystemID");
            SetSubprojectId(obj);
            string sNewSubprojectId = GetValue("SubsystemID");
            if (string.Compare(sOldSubprojectId, sNewSubprojectId, true) != 0)
            {
                SubprojectSet SubprojectSet = GetSubprojectSet(sNewSubprojectId, false);
                if (SubprojectSet != null)
                {
                    string sName = SubprojectSet.GetName();
                }
            }
        }

        public void SetProjectTaskId(object obj)
        {
            // no-op
        }

        public void SetProjectTaskIdUpdate(object obj)
        {
            // no-op
        }

        /// <summary>
        /// Unlike project and client, there is no empty or "none" branch: the value must verify as
        /// a category id or resolve through the name lookup, or nothing changes.
        /// </summary>
        public void SetCategoryId(object obj)
        {
            if (obj == null) return;

            string sCategoryId = GetValue("CategoryId");

            if (obj is TreeListItem)
            {
                sCategoryId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sCategoryId = (string)obj;
            }

            CategorySet OtherSet = new CategorySet(GlobalVars);
            if (!OtherSet.VerifyCategoryId(sCategoryId))
            {
                // Maybe it's a name, query for the id
                CategorySet TempCategorySet = new CategorySet(GlobalVars);
                sCategoryId = TempCategorySet.QueryByNameOrId(sCategoryId);

                if (!TempCategorySet.VerifyCategoryId(sCategoryId)) return;
            }

            SetValue("CategoryId", sCategoryId);
        }

        public void SetCategoryIdUpdate(object obj)
        {
            string sOldCategoryId = GetValue("CategoryId");
            SetCategoryId(obj);
            string sNewCategoryId = GetValue("CategoryId");
            if (string.Compare(sOldCategoryId, sNewCategoryId, true) != 0)
            {
                GetCategorySet(sNewCategoryId, false);
            }
        }

        /// <summary>
        /// The value must verify as a user id or resolve by name or id; otherwise UserUID is left
        /// as it was.
        /// </summary>
        public void SetUserId(object obj)
        {
            if (obj == null) return;

            string sUserId = GetValue("UserUID");

            if (obj is TreeListItem)
            {
                sUserId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sUserId = (string)obj;
            }

            UserSet UserSet = new UserSet(GlobalVars);
            if (!UserSet.VerifyUserId(sUserId))
            {
                UserSet OtherSet = new UserSet(GlobalVars);
                sUserId = OtherSet.QueryByNameOrId(sUserId);

                if (!OtherSet.VerifyUserId(sUserId)) return;
            }

            string sUserName = GetUserSet(sUserId, false).GetValue("User");
            SetValue("UserUID", sUserId);
        }

        /// <summary>
        /// The user lookup after a change runs only when the id actually differs, ignoring case.
        /// </summary>
        public void SetUserIdUpdate(object obj)
        {
            string sOldUserId = GetValue("UserUID");
            SetUserId(obj);
            string sNewUserId = GetValue("UserUID");
            if (string.Compare(sOldUserId, sNewUserId, true) != 0)
            {
                GetUserSet(sNewUserId, false);
            }
        }

        /// <summary>
        /// Only string input is used, and a name that resolves to no user leaves the record
        /// unchanged.
        /// </summary>
        public void SetUserByName(object obj)
        {
            string sName = obj as string;
            if (sName != null)
            {
                UserSet UserSet = new UserSet(GlobalVars);
                string sUserId = UserSet.QueryByName(sName);
                if (!string.IsNullOrEmpty(sUserId))
                {
                    SetUserIdUpdate(sUserId);
                }
            }
        }

        /// <summary>
        /// Same rule as SetCategoryId: an unverifiable value that also fails the name lookup leaves
        /// the vehicle unchanged.
        /// </summary>
        public void SetVehicleId(object obj)
        {
            if (obj == null) return;

            string sVehicleId = GetValue("VehicleId");

            if (obj is TreeListItem)
            {
                sVehicleId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sVehicleId = (string)obj;
            }

            VehicleSet OtherSet = new VehicleSet(GlobalVars);
            if (!OtherSet.VerifyVehicleId(sVehicleId))
            {
                // Maybe it's a name, query for the id
                VehicleSet TempVehicleSet = new VehicleSet(GlobalVars);
                sVehicleId = TempVehicleSet.QueryByNameOrId(sVehicleId);

                if (!TempVehicleSet.VerifyVehicleId(sVehicleId)) return;
            }

            SetValue("VehicleId", sVehicleId);
        }

        public void SetVehicleIdUpdate(object obj)
        {
            string sOldVehicleId = GetValue("VehicleId");
            SetVehicleId(obj);
            string sNewVehicleId = GetValue("VehicleId");
            if (string.Compare(sOldVehicleId, sNewVehicleId, true) != 0)
            {
                GetVehicleSet(sNewVehicleId, false);
            }
        }

        /// <summary>
        /// Dates before 1970 are replaced by the current time. The value is stored as short date
        /// plus long time text, and the record is flagged modified but not saved.
        /// </summary>
        public override void SetStartDateNoUpdate(DateTime Date)
        {
            if (Date.Year < 1970) Date = DateTime.Now;

            string sLongDate = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue("StartDate", sLongDate);
            SetModified();
        }

        /// <summary>
        /// Accepts only DateTime or string input and ignores any other type; a string goes through
        /// StringToDateTime first.
        /// </summary>
        public void SetStartUpdate(object obj)
        {
            if (obj is DateTime)
            {
                SetStartUpdate((DateTime)obj);
            }
            else if (obj is string)
            {
                DateTime Date = Globals.StringToDateTime((string)obj);
                SetStartUpdate(Date);
            }
        }

        /// <summary>
        /// SetStartUpdate and SetStartOnlyUpdate both just set StartDate, because an expense has no
        /// separate end date.
        /// </summary>
        public void SetStartUpdate(DateTime Date)
        {
            SetStartDateNoUpdate(Date);
        }

        public void SetStartOnlyUpdate(DateTime Date)
        {
            SetStartDateNoUpdate(Date);
        }

        /// <summary>
        /// Plain strings and multiline text properties both end up in Description; any other type
        /// is ignored.
        /// </summary>
        public override void SetNotes(object obj)
        {
            string sString = obj as string;
            if (sString != null)
            {
                SetValue("Description", sString);
                return;
            }

            MultilineRecordsetTextProperty mtp = obj as MultilineRecordsetTextProperty;
            if (mtp != null)
            {
                SetValue("Description", mtp.GetValue());
                return;
            }
        }

        public override string GetNotes()
        {
            return GetDescription();
        }

        /// <summary>
        /// Grid input may arrive as an int or a string. Both reach the int overload, which
        /// recalculates mileage with change code 1 for the begin reading.
        /// </summary>
        public void SetOdoBeginUpdate(object obj)
        {
            if (obj is int)
            {
                SetOdoBeginUpdate((int)obj);
            }
            else if (obj is string)
            {
                int nValue = Globals.StringToLong((string)obj);
                SetOdoBeginUpdate(nValue);
            }
        }

        public void SetOdoBeginUpdate(int nValue)
        {
            SetOdoBegin(nValue);
            UpdateMileageAmount(1);
        }

        /// <summary>
        /// The plain setters only write the value and do not recalculate mileage.
        /// </summary>
        public void SetOdoBegin(int nValue)
        {
            SetValue("OdometerBegin", nValue);
        }

        /// <summary>
        /// Change code 2 marks the end reading as the edited field.
        /// </summary>
        public void SetOdoEndUpdate(object obj)
        {
            if (obj is int)
            {
                SetOdoEndUpdate((int)obj);
            }
            else if (obj is string)
            {
                int nValue = Globals.StringToLong((string)obj);
                SetOdoEndUpdate(nValue);
            }
        }

        public void SetOdoEndUpdate(int nValue)
        {
            SetOdoEnd(nValue);
            UpdateMileageAmount(2);
        }

        public void SetOdoEnd(int nValue)
        {
            SetValue("OdometerEnd", nValue);
        }

        /// <summary>
        /// Change code 3 marks distance as the edited field.
        /// </summary>
        public void SetDistanceUpdate(object obj)
        {
            if (obj is int)
            {
                SetDistanceUpdate((int)obj);
            }
            else if (obj is string)
            {
                int nValue = Globals.StringToLong((string)obj);
                SetDistanceUpdate(nValue);
            }
        }

        public void SetDistanceUpdate(int nValue)
        {
            SetDistance(nValue);
            UpdateMileageAmount(3);
        }

        public void SetDistance(int nValue)
        {
            SetValue("Distance", nValue);
        }

        /// <summary>
        /// Reconciles OdometerBegin, OdometerEnd and Distance and sets Amount to MileageRate ×
        /// Distance. nChanged names the field just edited (1 begin, 2 end, 3 distance, 4 rate), so
        /// that field is kept and the others are derived from it.
        /// </summary>
        protected void UpdateMileageAmount(int nChanged)
        {
            string sOdoBegin = GetValue("OdometerBegin");
            string sOdoEnd = GetValue("OdometerEnd");
            string sOdoDist = GetValue("Distance");
            string sMileageRate = GetValue("MileageRate");

            long nOdoBegin = Globals.StringToLong(sOdoBegin);
            long nOdoEnd = Globals.StringToLong(sOdoEnd);
            long nOdoDist = Globals.StringToLong(sOdoDist);
            double dMileageRate = Globals.StringToDouble(sMileageRate);

            // Ensure distance is valid
            nOdoDist = Globals.max(nOdoDist, 0);

            // If they are all 0, do nothing
            if (nOdoBegin == 0 && nOdoEnd == 0 && nOdoDist == 0) return;

            // If using Begin and End values:
            if (nOdoBegin > 0 || nOdoEnd > 0)
            {
                // When both readings are known and distance was not the edited field, distance
                // follows them. Example: begin 1000 and end 1050 give distance 50, and a rate of
                // 0.5 gives Amount 25.
                if (nOdoBegin != 0 && nOdoEnd != 0 && nChanged != 3)
                {
                    nOdoDist = nOdoEnd - nOdoBegin;
                }
                else if (nOdoBegin == 0 && nOdoEnd != 0 && nChanged != 1)
                {
                    // When only the end is known, begin is backed out from the distance; end 1050
                    // and distance 50 give begin 1000.
                    nOdoBegin = nOdoEnd - nOdoDist;
                }
                else if (nOdoBegin != 0 && nOdoEnd == 0 && nChanged != 2)
                {
                    // When only the begin is known, end becomes begin plus distance.
                    nOdoEnd = nOdoBegin + nOdoDist;
                }
                else if (nOdoBegin == 0 && nChanged == 1)
                {
                    // The begin reading was just cleared to 0, so end and distance are cleared
                    // with it.
                    nOdoEnd = 0;
                    nOdoDist = 0;
                }
                else if (nOdoEnd == 0 && nChanged == 2)
                {
                    // The end reading was just cleared to 0, so begin and distance are cleared
                    // with it.
                    nOdoBegin = 0;
                    nOdoDist = 0;
                }
                else if (nChanged == 3)
                {
                    // Distance was edited with both readings set, so the end moves; begin 1000,
                    // end 1050 and a new distance of 80 give end 1080.
                    nOdoEnd = nOdoBegin + nOdoDist;
                }

                // Validate
                if (nOdoDist < 0) nOdoDist = 0;
                if (nOdoBegin < 0) nOdoBegin = 0;
                if (nOdoEnd < 0) nOdoEnd = 0;

                // If 2nd number is less than first, expand
                if (nOdoEnd < nOdoBegin && nChanged != 2)
                {
                    // Except when the end was the edited field, an end below the begin is raised
                    // to match it. Example: begin edited to 1100 with end 1050 gives distance −50,
                    // which is clamped to 0, so end becomes 1100 and Amount is 0.
                    nOdoEnd = nOdoBegin;
                }

                sOdoDist = nOdoDist.ToString();
                sOdoBegin = nOdoBegin.ToString();
                sOdoEnd = nOdoEnd.ToString();
            }

            // Rebuilt here as well because the odometer block is skipped when only Distance is
            // set. Begin and end are then written back as 0, and Amount is rate × distance; 40 ×
            // 0.5 gives 20.
            sOdoBegin = nOdoBegin.ToString();
            sOdoEnd = nOdoEnd.ToString();
            sOdoDist = nOdoDist.ToString();

            double dAmount = dMileageRate * nOdoDist;
            string sAmount = dAmount.ToString();

            // All four columns are written with SetValue only; nothing is saved here.
            SetValue("OdometerBegin", sOdoBegin);
            SetValue("OdometerEnd", sOdoEnd);
            SetValue("Distance", sOdoDist);
            SetValue("Amount", sAmount);
        }

        /// <summary>
        /// Sets one money or quantity column and, if its value actually changed, updates the
        /// dependent columns. It then saves with Update, even when nothing changed.
        /// </summary>
        public void SetDoubleValueUpdate(object obj, string sDbColumn)
        {
            double dOldVal = GetDoubleValue(sDbColumn);

            SetDoubleValue(obj, sDbColumn);

            double dNewVal = GetDoubleValue(sDbColumn);

            // If changed, update the Amount
            if (dOldVal != dNewVal)
            {
                double dPrice = GetDoubleValue("Price");
                double dQty = GetDoubleValue("Qty");
                double dTax = GetDoubleValue("Tax");
                // Computed after the new value is stored. Example: Price 10, Qty 3 and Tax 2 give
                // Amount 32.
                double dCalcAmount = dPrice * dQty + dTax;

                switch (sDbColumn)
                {
                    case "Amount":
                        // Editing Amount feeds back into Price only when Qty is 1, in which case
                        // Price takes the same value; with any other Qty, Price stays as it was.
                        if (dQty == 1) SetDoubleValue(obj, "Price");
                        break;
                    case "Tax":
                    case "Qty":
                    case "Price":
                        SetDoubleValue(dCalcAmount, "Amount");
                        break;
                    case "MileageRate":
                        // Code 4 is not one of the edited-field codes, so distance and the
                        // readings are derived from whatever values are present, and Amount
                        // becomes the new rate × distance.
                        UpdateMileageAmount(4);
                        break;
                }
            }

            Update();
        }

        public string GetDescription() { return GetValue("Description"); }

        /// <summary>
        /// Returns the new expense's GUID, or empty when no record could be created.
        /// </summary>
        public string CreateNewExpense(DateTime Start, string sNotes)
        {
            ExpenseSet NewSet = (ExpenseSet)UIActionCreateNewRecord("", Start);
            if (NewSet == null) return "";
            NewSet.SetNotes(sNotes);
            NewSet.Update();
            return NewSet.GetGUID();
        }

        /// <summary>
        /// Creates and saves a new expense. The owner is sUserId, else the logged-in user, else the
        /// first admin, and the description defaults to "Expense".
        /// </summary>
        public override BaseDataSet UIActionCreateNewRecord(string sName, DateTime NewStart, string sUserId = "")
        {
            if (string.IsNullOrEmpty(sUserId) && GlobalVars.UserLogin != null)
            {
                sUserId = GlobalVars.UserLogin.sUserId;
            }
            if (string.IsNullOrEmpty(sUserId))
            {
                UserSet UserSet = new UserSet(GlobalVars);
                sUserId = UserSet.QueryFirstAdminUserId();
            }

            if (string.IsNullOrEmpty(sName))
            {
                sName = "Expense";
            }

            ScheduleSet ScheduleSet = new ScheduleSet(GlobalVars);
            // A start at hour 0, such as a bare calendar day, is moved to the owner's first
            // working hour taken from the schedule.
            if (NewStart.Hour == 0) NewStart = ScheduleSet.GetFirstWorkingHour(sUserId, NewStart);

            // See if we can reference the most newly added expense
            // for the preliminary properties for this new one.
            string sRecentGuid = "";
            ExpenseSet RecentExpense = new ExpenseSet(GlobalVars);
            // The seven-day window is 604800 seconds. The owner's newest recent expense is copied
            // in full, including project, category and amounts, then given the new owner, start
            // and description, so repeated entries inherit its settings.
            if (RecentExpense.QueryRecentRecord(sUserId, (int)(new TimeSpan(7, 0, 0, 0)).TotalSeconds, ref sRecentGuid))
            {
                ExpenseSet Old = new ExpenseSet(GlobalVars);
                Old.QueryById(sRecentGuid);
                if (Old.HasRecord())
                {
                    ExpenseSet Ent = Old.CopyRecord(Old);
                    Ent.SetUserIdUpdate(sUserId);
                    Ent.SetStartUpdate(NewStart);
                    Ent.SetValue("Description", sName);
                    Ent.Update();
                    return Ent;
                }
            }

            // No recent expenses found.  Use some defaults.
            CategorySet CategorySet = new CategorySet(GlobalVars);

            // Otherwise a fresh record gets the start, description, owner and default category,
            // set through the Update setters so their lookups and checks apply.
            ExpenseSet NewExpense = new ExpenseSet(GlobalVars);
            NewExpense.CreateRecord();
            NewExpense.SetStartUpdate(NewStart);
            NewExpense.SetValue("Description", sName);
            NewExpense.SetUserIdUpdate(sUserId);
            NewExpense.SetCategoryIdUpdate(CategorySet.QueryDefaultCategoryId());
            NewExpense.Update();
            return NewExpense;
        }

        /// <summary>
        /// Both move actions only change StartDate and then save.
        /// </summary>
        public override void UIActionMoveToNewStartDate(DateTime NewStart)
        {
            SetStartUpdate(NewStart);
            Update();
        }

        public override void UIActionMoveStartDateOnly(DateTime NewStart)
        {
            SetStartOnlyUpdate(NewStart);
            Update();
        }

        public override void UIActionMoveEndDateOnly(DateTime NewFinish)
        {
            // No end date
        }

        /// <summary>
        /// Returns a new, unsaved ExpenseSet holding a copy of Src's first row, with a fresh GUID
        /// and Created and Modified set to now. Returns null when record creation fails or either
        /// table is missing or empty.
        /// </summary>
        public ExpenseSet CopyRecord(ExpenseSet Src)
        {
            ExpenseSet Ent = new ExpenseSet(GlobalVars);
            string sGuid = Ent.CreateRecord();
            if (string.IsNullOrEmpty(sGuid)) return null;

            DataTable SrcTable = Src.Tables[Src.sDbTable];
            if (SrcTable == null) return null;
            if (SrcTable.Rows.Count == 0) return null;

            DataTable DestTable = Ent.Tables[Ent.sDbTable];
            if (DestTable == null) return null;
            if (DestTable.Rows.Count == 0) return null;

            DateTime Date;
            Date = new DateTime();
            Date = DateTime.Now;
            string sNow = Date.ToShortDateString() + " " + Date.ToLongTimeString();

            // Copying the whole ItemArray works because both sets load the same Expenses schema.
            // GUID, Created and Modified are then overwritten so the copy is a distinct record.
            DestTable.Rows[0].ItemArray = SrcTable.Rows[0].ItemArray;
            DestTable.Rows[0]["GUID"] = sGuid;
            DestTable.Rows[0]["Created"] = sNow;
            DestTable.Rows[0]["Modified"] = sNow;

            return Ent;
        }

        /// <summary>
        /// Keeps the current description, then reloads the saved copy by its GUID.
        /// </summary>
        public override BaseDataSet Duplicate()
        {
            string sGuid = DuplicateAndUpdate(GetValue("Description"));
            return GetExpenseSet(sGuid, false);
        }

        /// <summary>
        /// Performs the same copy as CopyRecord, but from this set's first row, replaces the
        /// description with sNewNotes, and saves the copy. Returns the new GUID, or empty when
        /// there is nothing to copy.
        /// </summary>
        public string DuplicateAndUpdate(string sNewNotes)
        {
            DataTable SrcTable = Tables[sDbTable];
            if (SrcTable == null) return "";
            if (SrcTable.Rows.Count == 0) return "";

            ExpenseSet NewExpenseSet = new ExpenseSet(GlobalVars);
            string sGuid = NewExpenseSet.CreateRecord();

            DataTable DestTable = NewExpenseSet.Tables[NewExpenseSet.sDbTable];
            if (DestTable == null) return "";
            if (DestTable.Rows.Count == 0) return "";

            DateTime Date;
            Date = new DateTime();
            Date = DateTime.Now;
            string sNow = Date.ToShortDateString() + " " + Date.ToLongTimeString();

            DestTable.Rows[0].ItemArray = SrcTable.Rows[0].ItemArray;
            DestTable.Rows[0]["GUID"] = sGuid;
            DestTable.Rows[0]["Created"] = sNow;
            DestTable.Rows[0]["Modified"] = sNow;

            NewExpenseSet.SetNotes(sNewNotes);
            NewExpenseSet.Update();
            return sGuid;
        }

        /// <summary>
        /// Pre-fills links from another kind of record, mapping its column names onto this table's.
        /// Tasks and project tasks use UserID, ProjectID and ClientID; projects supply themselves
        /// and their client; subprojects supply their project and that project's client; categories
        /// supply only themselves. Other source types are ignored, and only the project-task branch
        /// also copies custom columns.
        /// </summary>
        public override void CopyValuesFromRecordset(BaseDataSet SrcRecordset)
        {
            if (SrcRecordset == null) return;

            if (SrcRecordset is ExpenseSet)
            {
                SetValue("UserUID", SrcRecordset.GetValue("UserUID"));
                SetValue("ProjectUID", SrcRecordset.GetValue("ProjectUID"));
                SetValue("ClientUID", SrcRecordset.GetValue("ClientUID"));
                SetValue("SubsystemID", SrcRecordset.GetValue("SubsystemID"));
                SetValue("CategoryID", SrcRecordset.GetValue("CategoryID"));
                SetValue("Billable", Globals.StringToBool(SrcRecordset.GetValue("Billable")));
                return;
            }

            if (SrcRecordset is TaskSet)
            {
                SetValue("UserUID", SrcRecordset.GetValue("UserID"));
                SetValue("ProjectUID", SrcRecordset.GetValue("ProjectID"));
                SetValue("ClientUID", SrcRecordset.GetValue("ClientID"));
                SetValue("SubsystemID", SrcRecordset.GetValue("SubsystemID"));
                SetValue("CategoryID", SrcRecordset.GetValue("CategoryID"));
                SetValue("Billable", Globals.StringToBool(SrcRecordset.GetValue("Billable")) ? "1" : "0");
                return;
            }

            if (SrcRecordset is ProjectSet)
            {
                SetValue("ProjectUID", SrcRecordset.GetValue("GUID"));
                SetValue("ClientUID", SrcRecordset.GetValue("ClientID"));
                return;
            }

            if (SrcRecordset is ProjectTaskSet)
            {
                SetValue("UserUID", SrcRecordset.GetValue("UserID"));
                SetValue("ProjectUID", SrcRecordset.GetValue("ProjectID"));
                SetValue("ClientUID", SrcRecordset.GetValue("ClientID"));
                SetValue("SubsystemID", SrcRecordset.GetValue("SubsystemID"));
                SetValue("CategoryID", SrcRecordset.GetValue("CategoryID"));
                SetValue("Billable", Globals.StringToBool(SrcRecordset.GetValue("Billable")) ? "1" : "0");

                CopyCustomColumnsFromRecordset(SrcRecordset);
                return;
            }

            if (SrcRecordset is SubprojectSet)
            {
                SetValue("ProjectUID", SrcRecordset.GetValue("ProjectUID"));
                SetValue("SubsystemID", SrcRecordset.GetValue("GUID"));
                ProjectSet ProjectSet = ((SubprojectSet)SrcRecordset).GetProjectSet();
                if (ProjectSet != null)
                {
                    SetValue("ClientUID", ProjectSet.GetValue("ClientID"));
                }

                return;
            }

            if (SrcRecordset is CategorySet)
            {
                SetValue("CategoryID", SrcRecordset.GetValue("GUID"));
                return;
            }
        }

        /*
         * Scripted data
         */
        public override string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
        {
            // Any exception becomes the returned text, so a failing script shows its message in
            // place of a value.
            try
            {
                if (string.IsNullOrEmpty(sScriptId)) return "";   // No script
                ScriptSet OtherSet = GetScriptSet(sScriptId, false);
                if (OtherSet == null) return "";

                // If they are not associated to the script, then set to empty
                if (!OtherSet.CheckAvailableToLoggedInUser())
                {
                    return "Unavailable to this user";
                }

                // Before running against this set, the script receives the display options and
                // this expense's user, project, subproject, category and client ids.
                OtherSet.Options = DisplayOptions;
                OtherSet.sScriptTempUserId = GetValue("UserUID");
                OtherSet.sScriptTempProjectId = GetValue("ProjectUID");
                OtherSet.sScriptTempSubprojectId = GetValue("SubsystemID");
                OtherSet.sScriptTempCategoryId = GetValue("CategoryID");
                OtherSet.sScriptTempClientId = GetValue("ClientUID");
                return OtherSet.Run(this);
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }

        /*
         * The following is for imports
         */
        // This is used for imports, allows division of labor
        public override bool CanImportDataRow(string[] ImportColumnNames, string[] RowValues, out string sError)
        {
            // Every row is accepted; expense imports have no per-row checks.
            sError = "";
            return true;
        }

        public override BaseDataSet QueryForImportRecordsetByName(string[] ImportFieldNames, string[] RowValues)
        {
            // always create new expenses for each import for traceability
            return null;
        }

        /// <summary>
        /// Produces the start date and time, the given name and the owner's user name, separated by
        /// commas. The name is returned unchanged when the record cannot be loaded.
        /// </summary>
        public override string GetExtendedArrayListDisplayName(DataRow Row, string sRecordId, string sName)
        {
            ExpenseSet Ent = GetExpenseSet(sRecordId, false);
            if (Ent == null) return sName;

            string sDate = Ent.GetStartDateAsString();
            string sPerson = Ent.GetUserName();
            sName = sDate + ", " + sName + ", " + sPerson;
            return sName;
        }

        /*
         * Right-click menu
         */
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
            // Returns an empty list when no record is loaded.
            if (!HasRecord()) return MenuCmdItems;

            // Project and admin items are added only when the selection is itself an expense
            // record.
            bool bIsSelected = ((SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == "expenses"));

            // The title shows at most the first 20 characters of the name.
            string sTitle = "Expense: " + GetName().Substring(0, Math.Min(20, GetName().Length));
            bool bIsAdmin = (GlobalVars.UserLogin != null ? GlobalVars.UserLogin.bAdmin : false);

            MenuCmdItem Item = new MenuCmdItem(
                sTitle, Images.RECORD_EXPENSE_ENABLED, SelectedRecordset, this);

            Item.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            Item.Items.Add(new MenuCmdItem("New expense", Images.ADD, this, typeof(ExpenseSet)));

            // The delete confirmation quotes the expense's start and description so the user can
            // see which record will be removed.
            Item.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
                Prompt.SimpleYesNoConfirmation("Delete Expense",
                string.Format("Are you sure you want to delete the expense?" +
                    "\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?",
                    this.GetStartDateAsString() + " " + this.GetDescription()))));

            // The duplicate prompt starts with the current description; PerformMenuItem reads the
            // entered value as the copy's notes.
            Item.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this,
                Prompt.PromptForValue("Duplicate Expense", "Are you sure you want to duplicate this expense?\r\nEnter notes to proceed.",
                this.GetDescription(), false)));

            MenuCmdItems.Add(Item);

            if (bIsSelected)
            {
                // Also, if we are from project or task, add it's commands.
                ProjectSet ProjectSet = GetProjectSet(GetValue("ProjectUID"), false);
                if (ProjectSet != null)
                {
                    List<MenuCmdItem> ProjectItems = ProjectSet.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
                    MenuCmdItems.AddRange(ProjectItems);
                }

                if (bIsAdmin)
                {
                    Item = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);
                    Item.Items.Add(new MenuCmdItem("Approve time and expenses", Images.TIMESHEET, this, "ShowApproveTimesheetsGridView"));
                    Item.Items.Add(new MenuCmdItem("Expense accounts", Images.RECORD_ACCOUNT_ENABLED, this, "ShowExpenseAccountsGridView"));
                    Item.Items.Add(new MenuCmdItem("Expense types", "", this, "ShowExpenseTypesGridView"));
                    Item.Items.Add(new MenuCmdItem("Expense trips", "", this, "ShowExpenseTripsGridView"));
                    Item.Items.Add(new MenuCmdItem("Expense templates", "", this, "ShowExpenseTemplateGridView"));
                    Item.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));
                    MenuCmdItems.Add(Item);
                }
            }

            // Base-class items follow after a "-" separator, and only when there are any.
            List<MenuCmdItem> Tasks = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (Tasks != null && Tasks.Count > 0)
            {
                MenuCmdItems.Add(new MenuCmdItem("-"));
                MenuCmdItems.AddRange(Tasks);
            }

            return MenuCmdItems;
        }

        /// <summary>
        /// Unlike the single-record menu, the Admin submenu here is added without checking bAdmin
        /// and has no Expense templates entry.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            // Item for the list by itself
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
            MenuCmdItem Item = new MenuCmdItem("New expense", Images.ADD, this, typeof(ExpenseSet));
            MenuCmdItems.Add(Item);

            Item = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, this, this);
            Item.Items.Add(new MenuCmdItem("Approve time and expenses", Images.TIMESHEET, this, "ShowApproveTimesheetsGridView"));
            Item.Items.Add(new MenuCmdItem("Expense accounts", Images.RECORD_ACCOUNT_ENABLED, this, "ShowExpenseAccountsGridView"));
            Item.Items.Add(new MenuCmdItem("Expense types", "", this, "ShowExpenseTypesGridView"));
            Item.Items.Add(new MenuCmdItem("Expense trips", "", this, "ShowExpenseTripsGridView"));
            Item.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));
            MenuCmdItems.Add(Item);
            return MenuCmdItems;
        }

        /// <summary>
        /// Only "Duplicate" is handled here; every other command goes to the base class.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext,
            out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = "";
            string sNotes = "";

            // Expense specific
            if (sMenuText == "Duplicate")
            {
                // The prompt's value is used only when one was entered and is non-empty. Otherwise
                // sNotes stays empty, and the copy's description is set to that empty text.
                if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered)
                {
                    if (!string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sNotes = MenuCmdItem.Prompt.sValue;
                    }
                }

                sNewRecordId = DuplicateAndUpdate(sNotes);
                return;
            }

            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        // This is the main object value that will be returned to the caller when a property needs
        // an instance value.  For instance, when the combobox needs to know what value to display,
        // this should be able to return it.  The default is empty, I could also use null.
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // TreeListItem pairs carry a display name and an id, so a combo box can show one and
            // store the other. Odometer readings and distance show blank instead of "0".
            // MileageRate is formatted with 3 decimals, money with 2.
            switch (sDbColumn)
            {
                case "User_Property": return new TreeListItem(GetUserName(), GetValue("UserUID"));
                case "Start_Property": return GetExpenseDate();
                case "StartShort_Property": return GetShortExpenseDateAsString();
                case "Amount_Property": return GetDoubleValueAsCurrency("Amount", 2);
                case "Price_Property": return GetDoubleValueAsCurrency("Price", 2);
                case "Tax_Property": return GetDoubleValueAsCurrency("Tax", 2);
                case "Qty_Property": return GetDoubleValue("Qty");
                case "Project_Property": return new TreeListItem(GetProjectName(), GetValue("ProjectUID"));
                case "Client_Property": return new TreeListItem(GetClientName(), GetValue("ClientUID"));
                case "Subproject_Property": return new TreeListItem(GetSubprojectName(), GetValue("SubsystemID"));
                case "ProjectTask_Property": return new TreeListItem(GetProjectTaskName(), GetValue("ProjectTaskID"));
                case "Category_Property": return new TreeListItem(GetCategoryName(), GetValue("CategoryID"));
                case "Inventory_Property": return GetInventoryName();
                case "Notes_Property": return new MultilineRecordsetTextProperty(this, "Description");
                case "Billable_Property": return GetBillable();
                case "Billed_Property": return GetBilled();
                case "Vehicle_Property": return new TreeListItem(GetVehicleName(), GetValue("VehicleID"));
                case "OdoBegin_Property": return (GetValue("OdometerBegin") != "0" ? GetValue("OdometerBegin") : "");
                case "OdoEnd_Property": return (GetValue("OdometerEnd") != "0" ? GetValue("OdometerEnd") : "");
                case "Distance_Property": return (GetValue("Distance") != "0" ? GetValue("Distance") : "");
                case "MileageRate_Property": return GetDoubleValueAsCurrency("MileageRate", 3);
                case "Bank_Property": return new TreeListItem(GetBankName(), GetValue("BankID"));
                case "Acct_Property": return new TreeListItem(GetAccountName(), GetValue("AccountID"));
                case "Type_Property": return new TreeListItem(GetExpenseTypeName(), GetValue("TypeID"));
                case "Trip_Property": return new TreeListItem(GetExpenseTripName(), GetValue("TripID"));
            }
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        /// <summary>
        /// Each editable key goes to its Update setter, which validates the input and adjusts
        /// linked fields. Bank, account, type and trip go through SetIdUpdate with their table
        /// name.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "User_Property": SetUserIdUpdate(obj); break;
                case "Start_Property": SetStartUpdate(obj); break;
                case "Amount_Property": SetDoubleValueUpdate(obj, "Amount"); break;
                case "Price_Property": SetDoubleValueUpdate(obj, "Price"); break;
                case "Tax_Property": SetDoubleValueUpdate(obj, "Tax"); break;
                case "Qty_Property": SetDoubleValueUpdate(obj, "Qty"); break;
                case "Project_Property": SetProjectIdUpdate(obj); break;
                case "Client_Property": SetClientIdUpdate(obj); break;
                case "Subproject_Property": SetSubprojectIdUpdate(obj); break;
                case "ProjectTask_Property": SetProjectTaskIdUpdate(obj); break;
                case "Category_Property": SetCategoryIdUpdate(obj); break;
                case "Notes_Property": SetNotes(obj); break;
                case "Vehicle_Property": SetVehicleIdUpdate(obj); break;
                case "OdoBegin_Property": SetOdoBeginUpdate(obj); break;
                case "OdoEnd_Property": SetOdoEndUpdate(obj); break;
                case "Distance_Property": SetDistanceUpdate(obj); break;
                case "MileageRate_Property": SetDoubleValueUpdate(obj, "MileageRate"); break;
                case "Billable_Property": SetBillableUpdate(obj); break;
                case "Billed_Property": SetBilledUpdate(obj); break;
                case "Bank_Property": SetIdUpdate(obj, "accounts", "BankID"); break;
                case "Acct_Property": SetIdUpdate(obj, "accounts", "AccountID"); break;
                case "Type_Property": SetIdUpdate(obj, "expensetypes", "TypeID"); break;
                case "Trip_Property": SetIdUpdate(obj, "expensetrips", "TripID"); break;
                default: base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj); break;
            }
        }

        /// <summary>
        /// Shared lists are refreshed into GlobalVars before use. The user list has no none option,
        /// so an owner cannot be cleared here, while the other lists offer one. Subprojects are
        /// queried afresh for the current ProjectUID, and the bank and account lists come from the
        /// same expense account set filtered by account type.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(
            string sDbColumn, bool bAddAllOption = true, bool bAddNoneOption = false)
        {
            switch (sDbColumn)
            {
                case "User_Property":
                    {
                        GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                        return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, false);
                    }
                case "Project_Property":
                    {
                        GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                        return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, true);
                    }
                case "Client_Property":
                    {
                        GlobalVars.GlobalClientSet = GetGlobalClientSet(true);
                        return GlobalVars.GlobalClientSet.GetPropertyComboBoxListChoices("", false, true);
                    }
                case "Subproject_Property":
                    {
                        string sProjectId = GetValue("ProjectUID");

                        SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
                        SubprojectSet.QueryByProject(sProjectId);

                        return SubprojectSet.GetPropertyComboBoxListChoices("", false, true);
                    }
                case "Category_Property":
                    {
                        GlobalVars.GlobalCategorySet = GetGlobalCategorySet(true);
                        return GlobalVars.GlobalCategorySet.GetPropertyComboBoxListChoices("", false, true);
                    }
                case "Vehicle_Property":
                    {
                        GlobalVars.GlobalVehicleSet = GetGlobalVehicleSet(true);
                        return GlobalVars.GlobalVehicleSet.GetPropertyComboBoxListChoices("", false, true);
                    }
                case "Bank_Property":
                    {
                        GlobalVars.GlobalExpenseAccountSet = GetGlobalExpenseAccountSet(true);
                        return GlobalVars.GlobalExpenseAccountSet.GetPropertyComboBoxListChoicesByType("", false, true, (int)ExpenseAccountSet.ACCOUNT_TYPE.EXPENSE_BANK);
                    }
                case "Acct_Property":
                    {
                        GlobalVars.GlobalExpenseAccountSet = GetGlobalExpenseAccountSet(true);
                        return GlobalVars.GlobalExpenseAccountSet.GetPropertyComboBoxListChoicesByType("", false, true, (int)ExpenseAccountSet.ACCOUNT_TYPE.EXPENSE_ACCOUNT);
                    }
                case "Type_Property":
                    {
                        GlobalVars.GlobalExpenseTypeSet = GetGlobalExpenseTypeSet(true);
                        return GlobalVars.GlobalExpenseTypeSet.GetPropertyComboBoxListChoices("", false, true);
                    }
                case "Trip_Property":
                    {
                        GlobalVars.GlobalExpenseTripSet = GetGlobalExpenseTripSet(true);
                        return GlobalVars.GlobalExpenseTripSet.GetPropertyComboBoxListChoices("", false, true);
                    }
            }
            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// Defines the property-grid entries grouped into numbered categories. Keys ending in
        /// _Property are handled by the Get/SetPropertyObjectValue switches, while plain column
        /// names such as Payee and UserText1 are left to the base class.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> Props = base.GetPropertyDescriptors();

            // Only admins can change the user of an expense
            bool bIsAdmin = ((GlobalVars.UserLogin != null) ? GlobalVars.UserLogin.bAdmin : false);

            // Amount and Description
            Props.Add(new RecordsetPropertyDescriptor(
                this, "User", "User_Property",
                new CategorySorterAttribute("Amount and Description", 1, 15),
                new DescriptionAttribute("The person that logged this expense"),
                new BrowsableAttribute(true),
                new ReadOnlyAttribute(!bIsAdmin),
                new PropertyOrderAttribute(1)));
            // RefreshProperties.All makes the grid redisplay every property after an edit, so the
            // Price or Amount recalculated by SetDoubleValueUpdate shows at once.
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Amount", "Amount_Property",
                new CategorySorterAttribute("Amount and Description", 1, 15),
                new DescriptionAttribute("Total amount of expense"),
                new BrowsableAttribute(true),
                new RefreshPropertiesAttribute(RefreshProperties.All),
                new PropertyOrderAttribute(2),
                new FormattedDoubleFormatString("C"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Price", "Price_Property",
                new CategorySorterAttribute("Amount and Description", 1, 15),
                new DescriptionAttribute("Price of each expense"),
                new BrowsableAttribute(true),
                new RefreshPropertiesAttribute(RefreshProperties.All),
                new PropertyOrderAttribute(3),
                new FormattedDoubleFormatString("C"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Tax", "Tax_Property",
                new CategorySorterAttribute("Amount and Description", 1, 15),
                new DescriptionAttribute("Price of each expense"),
                new BrowsableAttribute(true),
                new RefreshPropertiesAttribute(RefreshProperties.All),
                new PropertyOrderAttribute(4),
                new FormattedDoubleFormatString("C"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Qty", "Qty_Property",
                new CategorySorterAttribute("Amount and Description", 1, 15),
                new DescriptionAttribute("Number of items processed"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter))
                ));
            // Totals for the date column show the earliest date (GT_MIN) rather than a sum.
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Date", "Start_Property",
                new CategorySorterAttribute("Amount and Description", 1, 15),
                new DescriptionAttribute("Date this expense was logged"),
                new BrowsableAttribute(true),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)),
                new ColumnHorzAlignAttribute(2),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_MIN),
                new PropertyOrderAttribute(6)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Notes", "Notes_Property",
                new CategorySorterAttribute("Amount and Description", 1, 15),
                new DescriptionAttribute("Description of expense item"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(6),
                new TypeConverterAttribute(typeof(TextValueStringConverter))));

            // Project information
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Client", "Client_Property",
                new CategorySorterAttribute("Project information", 2, 15),
                new DescriptionAttribute("Client this expense belongs to"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Project", "Project_Property",
                new CategorySorterAttribute("Project information", 2, 15),
                new DescriptionAttribute("Job this expense belongs to"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Subproject", "Subproject_Property",
                new CategorySorterAttribute("Project information", 2, 15),
                new DescriptionAttribute("Breakdown under project"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Category", "Category_Property",
                new CategorySorterAttribute("Project information", 2, 15),
                new DescriptionAttribute("Type of work performed"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)));

            // Mileage
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Vehicle", "Vehicle_Property",
                new CategorySorterAttribute("Mileage", 3, 15),
                new DescriptionAttribute("Vehicle used for this trip"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Odometer begin", "OdoBegin_Property",
                new CategorySorterAttribute("Mileage", 3, 15),
                new DescriptionAttribute("Beginning odometer for this trip"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Odometer end", "OdoEnd_Property",
                new CategorySorterAttribute("Mileage", 3, 15),
                new DescriptionAttribute("Ending odometer for this trip"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Distance", "Distance_Property",
                new CategorySorterAttribute("Mileage", 3, 15),
                new DescriptionAttribute("Total distance for this trip"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new FormattedDoubleFormatString("F2"),
                new TypeConverterAttribute(typeof(FormattedDoubleConverter)),
                new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Mileage rate", "MileageRate_Property",
                new CategorySorterAttribute("Mileage", 3, 15),
                new DescriptionAttribute("Cost per mile traveled"),
                new BrowsableAttribute(true),
                new RefreshPropertiesAttribute(RefreshProperties.All),
                new PropertyOrderAttribute(5)));

            // Billings
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Billable", "Billable_Property",
                new CategorySorterAttribute("Billing", 4, 15),
                new DescriptionAttribute("Hours are billable to a client"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Billed", "Billed_Property",
                new CategorySorterAttribute("Billing", 4, 15),
                new DescriptionAttribute("Hours have been billed"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Bank", "Bank_Property",
                new CategorySorterAttribute("Billing", 4, 15),
                new DescriptionAttribute("Bank account this expense is charged to"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Account", "Acct_Property",
                new CategorySorterAttribute("Billing", 4, 15),
                new DescriptionAttribute("Expense account this expense is charged to"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)));

            // Expense information
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Payee", "Payee",
                new CategorySorterAttribute("Expense information", 5, 15),
                new DescriptionAttribute("Who is paid for this expense"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "PO", "Expenses.PO",
                new CategorySorterAttribute("Expense information", 5, 15),
                new DescriptionAttribute("Purchase order associated with expense"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Type", "Type_Property",
                new CategorySorterAttribute("Expense information", 5, 15),
                new DescriptionAttribute("Expense type categorization"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Trip", "Trip_Property",
                new CategorySorterAttribute("Expense information", 5, 15),
                new DescriptionAttribute("Trip this expense is associated with"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4)));

            // Extras
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Text 1", "UserText1",
                new CategorySorterAttribute("Extras", 6, 15),
                new DescriptionAttribute("Additional information"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Text 2", "UserText2",
                new CategorySorterAttribute("Extras", 6, 15),
                new DescriptionAttribute("Additional information"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)));
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Text 3", "UserText3",
                new CategorySorterAttribute("Extras", 6, 15),
                new DescriptionAttribute("Additional information"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)));
            // Read-only here; the inventory link is written when AddFromInventoryItem creates the
            // record.
            Props.Add(new RecordsetPropertyDescriptor(
                this, "Inventory", "Inventory_Property",
                new CategorySorterAttribute("Extras", 6, 15),
                new DescriptionAttribute("Additional information"),
                new BrowsableAttribute(true),
                new ReadOnlyAttribute(true),
                new PropertyOrderAttribute(4)));

            Props.Add(new RecordsetPropertyDescriptor(
                this, COL_ATTACHMENTS, "Attachments_Property",
                new CategorySorterAttribute("Extras", 6, 15),
                new DescriptionAttribute("Files associated with this item"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(5)));

            // History is read-only and ordered 50, after the other Extras entries.
            Props.Add(new RecordsetPropertyDescriptor(
                this, "History", "Expenses.History",
                new CategorySorterAttribute("Extras", 6, 15),
                new DescriptionAttribute("Users who haved edited this record"), new BrowsableAttribute(true),
                new PropertyOrderAttribute(50),
                new ReadOnlyAttribute(true)));

            // Non-browsable entries under "Values" keep these columns reachable by key for grids
            // and lookups without showing them in the property grid.
            Props.Add(new RecordsetPropertyDescriptor(
                this, "ProjectUID", "ProjectUID",
                new CategoryAttribute("Values"),
                new DescriptionAttribute("Project GUID"),
                new BrowsableAttribute(false),
                new PropertyOrderAttribute(0)));

            Props.Add(new RecordsetPropertyDescriptor(
                this, "Description", "Description",
                new CategoryAttribute("Values"),
                new DescriptionAttribute("Description"),
                new BrowsableAttribute(false),
                new PropertyOrderAttribute(0)));

            Props.Add(new RecordsetPropertyDescriptor(
                this, "Date Short", "StartShort_Property",
                new CategoryAttribute("Values"),
                new DescriptionAttribute("Short date, no time"),
                new BrowsableAttribute(false),
                new PropertyOrderAttribute(0)));

            // Custom columns for the expenses view are appended after all fixed descriptors.
            AddCustomColumnPropertyDescriptors(Props, ColumnSet.VIEW_TYPE.EXPENSES);
            return Props;
        }

        /// <summary>
        /// Links the owner, project and client foreign keys to their entity sets, each under the
        /// table-name prefix used in the joins.
        /// </summary>
        public override List<RelatedEntityBinding> GetRelatedEntityBindings()
        {
            List<RelatedEntityBinding> Bindings = new List<RelatedEntityBinding>
            {
                new RelatedEntityBinding { EntitySet = new UserSet(GlobalVars), sFkColumn = "UserUID", sPrefix = "Users" },
                new RelatedEntityBinding { EntitySet = new ProjectSet(GlobalVars), sFkColumn = "ProjectUID", sPrefix = "Projects" },
                new RelatedEntityBinding { EntitySet = new ClientSet(GlobalVars), sFkColumn = "ClientUID", sPrefix = "Clients" },
            };
            return Bindings;
        }
    }
}
