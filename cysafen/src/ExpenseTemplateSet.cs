/*
 * Wraps the ExpenseTemplates table as a BaseDataSet. The constructor wires OleDb select, insert,
 * update and delete commands into the inherited DataAdapter, and the query methods swap in
 * filtered SELECTs before calling Fill. Property-grid edits arrive through SetPropertyObjectValue
 * and go to setters that resolve project, client, subproject, category and vehicle ids from tree
 * items, ids or names, and that keep Amount, Price, Tax, odometer readings and distance consistent
 * with each other. GetPropertyObjectValue, GetPropertyComboBoxListChoices and
 * GetPropertyDescriptors supply the matching display values, choice lists and grid layout. The
 * menu builders emit command texts that PerformMenuItem later switches on, and
 * CreateNewExpenseRecordFromTemplate copies the loaded template into a new ExpenseSet record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb ;
using System.Windows.Forms;
using System.ComponentModel;

namespace cysafen
{
    /// <summary>
    /// An instance holds whatever ExpenseTemplates rows its last Fill loaded. Nearly every getter
    /// and setter below works through the inherited GetValue and SetValue, so those rows must be
    /// loaded before the setters or lookups are called.
    /// </summary>
    public class ExpenseTemplateSet : BaseDataSet
    {
        /// <summary>
        /// Runs after base(gv), so Connection and DataAdapter are already available to it. It first
        /// sets the table, name column and display metadata that the base class reads, then builds
        /// the four commands and assigns them to the adapter.
        /// </summary>
        public ExpenseTemplateSet(GlobalVars gv) : base(gv)
        {	
            sDbTable = "ExpenseTemplates";
            // Description serves as the display-name column only until InitializeGridColumns runs,
            // because that method reassigns sDbNameColumn to "Name" on this same instance.
            sDbNameColumn = "Description";
            sImageName = Images.RECORD_EXPENSE_ENABLED;
            sDisplayName = "Expense Template";
            sDisplayNamePlural = "Expense Templates";
            sDisplayDesc = "Template for creating new expense records";
            sDbStartColumn = "StartDate";
            sDbEndColumn = "StartDate";
            sValueLabel = "Amount" ;
            // "c" is the standard .NET currency format string, so a value of 12.5 appears as
            // $12.50 under an en-US culture and follows the current culture otherwise.
            sValueFormat = "c" ;
            bUIActionPropertiesRequiresAdmin = false;
            nUIActionPropertiesRequiresRight = UserSet.UR_VIEW_EX;

            // This is the default unfiltered query, ordered by creation time. QueryByName and
            // QueryActiveAndCanScanBarcode replace both SelectCommand and
            // DataAdapter.SelectCommand, so once either has run, a later Fill reuses that filtered
            // query and not this one.
            SelectCommand = new OleDbCommand("SELECT * FROM ExpenseTemplates ORDER BY Created", Connection);
            // CommandTimeout is measured in seconds, and it applies only to this default command.
            // The SELECT commands built later in the query methods keep the OleDbCommand default.
            SelectCommand.CommandTimeout = 30;
            InterestedTypes = new List<Type>() { 
            typeof(ProjectSet),
            typeof(ProjectTaskSet),
            typeof(UserSet),
            typeof(ClientSet),
            typeof(SubprojectSet),
            typeof(CategorySet),
            };
        
            // OleDb binds the ? placeholders by position, not by name, so the parameters below
            // have to be added in exactly the order the columns appear in this SQL. GUID comes
            // last because it fills the WHERE clause. Created is left out, so an update never
            // changes the creation time written by the insert.
            UpdateCommand = new OleDbCommand("UPDATE ExpenseTemplates SET Modified = ?, UserIDs = ?, GroupIDs = ?, Usernames = ?, ClientUID = ?, ProjectUID = ?, SubsystemID = ?, CategoryID = ?, ProjectTaskID = ?, BankID = ?, AccountID = ?, VehicleID = ?, TypeID = ?, TripID = ?, InvoiceID = ?, Amount = ?, Price = ?, Tax = ?, OneRecord = ?, Payee = ?, CheckNum = ?, Description = ?, Billed = ?, Billable = ?, Reimbursed = ?, Reimbursable = ?, CompanyPaid = ?, CompanyPaidPers = ?, OdometerBegin = ?, OdometerEnd = ?, Distance = ?, MileageRate = ?, StartDate = ?, EndDate = ?, CurrencyID = ?, CurrencyCode = ?, CurrencySym = ?, RequireTimerForScan = ?, UserText1 = ?, UserText2 = ?, UserText3 = ? WHERE (GUID = ?)", Connection);
            // The last argument of each parameter is its source column. When DataAdapter.Update
            // processes a modified row, it reads that column from the row to fill the placeholder.
            // Renaming a DataTable column therefore means changing this argument as well.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserIDs", OleDbType.VarWChar, 1073741823, "UserIDs"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GroupIDs", OleDbType.VarWChar, 1073741823, "GroupIDs"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Usernames", OleDbType.VarWChar, 1073741823, "Usernames"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ClientUID", OleDbType.VarWChar, 255, "ClientUID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ProjectUID", OleDbType.VarWChar, 255, "ProjectUID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SubsystemID", OleDbType.VarWChar, 255, "SubsystemID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ProjectTaskID", OleDbType.VarWChar, 255, "ProjectTaskID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("BankID", OleDbType.VarWChar, 255, "BankID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AccountID", OleDbType.VarWChar, 255, "AccountID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("VehicleID", OleDbType.VarWChar, 255, "VehicleID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TypeID", OleDbType.VarWChar, 255, "TypeID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TripID", OleDbType.VarWChar, 255, "TripID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("InvoiceID", OleDbType.VarWChar, 255, "InvoiceID"));
            // Money columns (Amount, Price, Tax and MileageRate) use the Currency type, while the
            // yes/no flags and the odometer and distance values use 4-byte Integer. Keep these
            // types in step with InitRowEnd and UpdateMileageAmount, which write those columns as
            // numeric strings.
            UpdateCommand.Parameters.Add(new OleDbParameter("Amount", OleDbType.Currency, 8, "Amount"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Price", OleDbType.Currency, 8, "Price"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Tax", OleDbType.Currency, 8, "Tax"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OneRecord", OleDbType.Integer, 4, "OneRecord"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Payee", OleDbType.VarWChar, 255, "Payee"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CheckNum", OleDbType.VarWChar, 255, "CheckNum"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Billed", OleDbType.Integer, 4, "Billed"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Billable", OleDbType.Integer, 4, "Billable"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Reimbursed", OleDbType.Integer, 4, "Reimbursed"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Reimbursable", OleDbType.Integer, 4, "Reimbursable"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CompanyPaid", OleDbType.Integer, 4, "CompanyPaid"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CompanyPaidPers", OleDbType.Integer, 4, "CompanyPaidPers"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OdometerBegin", OleDbType.Integer, 4, "OdometerBegin"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OdometerEnd", OleDbType.Integer, 4, "OdometerEnd"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Distance", OleDbType.Integer, 4, "Distance"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MileageRate", OleDbType.Currency, 8, "MileageRate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RequireTimerForScan", OleDbType.Integer, 4, "RequireTimerForScan"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
            // This parameter binds the WHERE (GUID = ?) placeholder. It must remain the last one
            // added, or every value would shift by one position.
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Unlike the update, the insert writes GUID and Created. The parameter list below
            // follows this column list one for one, because the VALUES placeholders are positional
            // too.
            InsertCommand = new OleDbCommand("INSERT INTO ExpenseTemplates ([GUID], [Created], [Modified], [UserIDs], [GroupIDs], [Usernames], [ClientUID], [ProjectUID], [SubsystemID], [CategoryID], [ProjectTaskID], [BankID], [AccountID], [VehicleID], [TypeID], [TripID], [InvoiceID], [Amount], [Price], [Tax], [OneRecord], [Payee], [CheckNum], [Description], [Billed], [Billable], [Reimbursed], [Reimbursable], [CompanyPaid], [CompanyPaidPers], [OdometerBegin], [OdometerEnd], [Distance], [MileageRate], [StartDate], [EndDate], [CurrencyID], [CurrencyCode], [CurrencySym], [RequireTimerForScan], [UserText1], [UserText2], [UserText3]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserIDs", OleDbType.VarWChar, 1073741823, "UserIDs"));
            InsertCommand.Parameters.Add(new OleDbParameter("GroupIDs", OleDbType.VarWChar, 1073741823, "GroupIDs"));
            InsertCommand.Parameters.Add(new OleDbParameter("Usernames", OleDbType.VarWChar, 1073741823, "Usernames"));
            InsertCommand.Parameters.Add(new OleDbParameter("ClientUID", OleDbType.VarWChar, 255, "ClientUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ProjectUID", OleDbType.VarWChar, 255, "ProjectUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("SubsystemID", OleDbType.VarWChar, 255, "SubsystemID"));
            InsertCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ProjectTaskID", OleDbType.VarWChar, 255, "ProjectTaskID"));
            InsertCommand.Parameters.Add(new OleDbParameter("BankID", OleDbType.VarWChar, 255, "BankID"));
            InsertCommand.Parameters.Add(new OleDbParameter("AccountID", OleDbType.VarWChar, 255, "AccountID"));
            InsertCommand.Parameters.Add(new OleDbParameter("VehicleID", OleDbType.VarWChar, 255, "VehicleID"));
            InsertCommand.Parameters.Add(new OleDbParameter("TypeID", OleDbType.VarWChar, 255, "TypeID"));
            InsertCommand.Parameters.Add(new OleDbParameter("TripID", OleDbType.VarWChar, 255, "TripID"));
            InsertCommand.Parameters.Add(new OleDbParameter("InvoiceID", OleDbType.VarWChar, 255, "InvoiceID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Amount", OleDbType.Currency, 8, "Amount"));
            InsertCommand.Parameters.Add(new OleDbParameter("Price", OleDbType.Currency, 8, "Price"));
            InsertCommand.Parameters.Add(new OleDbParameter("Tax", OleDbType.Currency, 8, "Tax"));
            InsertCommand.Parameters.Add(new OleDbParameter("OneRecord", OleDbType.Integer, 4, "OneRecord"));
            InsertCommand.Parameters.Add(new OleDbParameter("Payee", OleDbType.VarWChar, 255, "Payee"));
            InsertCommand.Parameters.Add(new OleDbParameter("CheckNum", OleDbType.VarWChar, 255, "CheckNum"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("Billed", OleDbType.Integer, 4, "Billed"));
            InsertCommand.Parameters.Add(new OleDbParameter("Billable", OleDbType.Integer, 4, "Billable"));
            InsertCommand.Parameters.Add(new OleDbParameter("Reimbursed", OleDbType.Integer, 4, "Reimbursed"));
            InsertCommand.Parameters.Add(new OleDbParameter("Reimbursable", OleDbType.Integer, 4, "Reimbursable"));
            InsertCommand.Parameters.Add(new OleDbParameter("CompanyPaid", OleDbType.Integer, 4, "CompanyPaid"));
            InsertCommand.Parameters.Add(new OleDbParameter("CompanyPaidPers", OleDbType.Integer, 4, "CompanyPaidPers"));
            InsertCommand.Parameters.Add(new OleDbParameter("OdometerBegin", OleDbType.Integer, 4, "OdometerBegin"));
            InsertCommand.Parameters.Add(new OleDbParameter("OdometerEnd", OleDbType.Integer, 4, "OdometerEnd"));
            InsertCommand.Parameters.Add(new OleDbParameter("Distance", OleDbType.Integer, 4, "Distance"));
            InsertCommand.Parameters.Add(new OleDbParameter("MileageRate", OleDbType.Currency, 8, "MileageRate"));
            InsertCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
            InsertCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
            InsertCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
            InsertCommand.Parameters.Add(new OleDbParameter("RequireTimerForScan", OleDbType.Integer, 4, "RequireTimerForScan"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));

            // Rows are deleted by GUID alone. The single parameter reads the GUID column of each
            // row that the adapter sees as deleted.
            DeleteCommand = new OleDbCommand("DELETE FROM ExpenseTemplates WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Fill, Update and deletes through the adapter all use these four commands. The query
            // methods later replace only the select side.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Gives the base class a new ExpenseTemplateSet built on the same GlobalVars, so generic
        /// code can create a set of the concrete type without knowing that type.
        /// </summary>
        protected override BaseDataSet CreateInstance ()
        {
            return new ExpenseTemplateSet (GlobalVars) ;
        }

        /// <summary>
        /// Fills defaults into a freshly created row. Numbers and flags are written as strings such
        /// as "0" and "1", and the row converts them into the column types.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow["Amount"] = "0";
            NewRow["Price"] = "0";
            NewRow["Tax"] = "0";
            // OneRecord and Billable start at 1 (yes). All other flags, money values and odometer
            // values start at 0.
            NewRow["OneRecord"] = "1";
            NewRow["OdometerBegin"] = "0";
            NewRow["OdometerEnd"] = "0";
            NewRow["Distance"] = "0";
            // The mileage rate is seeded from the global default, so a template that gets only a
            // distance still produces a nonzero Amount through UpdateMileageAmount. For example, a
            // default rate of 0.5 with a distance of 80 gives 40.
            NewRow["MileageRate"] = GlobalVars.DefaultMileageRate;
            NewRow["Billable"] = "1";
            NewRow["Billed"] = "0";
            NewRow["Reimbursable"] = "0";
            NewRow["Reimbursed"] = "0";
            NewRow["CompanyPaid"] = "0";
            NewRow["CompanyPaidPers"] = "0";
            NewRow["RequireTimerForScan"] = "0";
        }

        /// <summary>
        /// Looks up a template by its Description, optionally limited to one project. It returns
        /// the template's GUID only when exactly one row matches, and an empty string when none or
        /// several match.
        /// </summary>
        public string QueryByName(string sName, string sProjectId)
        {
            DataTable Table;
            int nTotalRows = 0;

            string sWhere = "";
            // Each single quote is doubled so that a value such as O'Neil stays inside the SQL
            // string literal. Because the match uses LIKE, any wildcard characters in sName still
            // act as patterns.
            sWhere += "Description LIKE '" + sName.Replace("'", "''") + "'";

            // The project condition is added only for a non-empty id. A null or empty sProjectId
            // searches templates across all projects.
            if (sProjectId != null && sProjectId.Length > 0)
            {
                sWhere += " AND ";
                sWhere += "ProjectUID = '" + sProjectId.Replace("'", "''") + "'";
            }
            // Both SelectCommand and the adapter's select are replaced, so this filtered query
            // stays in effect for later Fill calls on this instance.
            SelectCommand = new OleDbCommand("SELECT * FROM ExpenseTemplates WHERE " + sWhere, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            Table = Tables["ExpenseTemplates"];
            if (Table != null)
            {
                nTotalRows = Table.Rows.Count;
            }

            // Zero matches and ambiguous matches both give "". The table may also be missing,
            // which leaves nTotalRows at 0.
            if (nTotalRows != 1)
            {
                return "";
            }

            // With exactly one row loaded, GetValue reads the GUID from that row.
            return GetValue("GUID");
        }

        /// <summary>
        /// Loads every template whose Description is not null, sorted by sDbOrderBy when that is
        /// set, and returns the number of rows loaded. The loaded rows stay in this set afterwards.
        /// </summary>
        public override int QueryActiveAndCanScanBarcode()
        {
            DataTable Table;
            int nTotalRows = 0;

            string sWhere = "";
            sWhere += "Description IS NOT NULL";

            string sOrderBy = "";
            // A null or empty sDbOrderBy leaves out the ORDER BY clause entirely, rather than
            // emitting an empty clause.
            if (!string.IsNullOrEmpty(sDbOrderBy))
            {
                sOrderBy = " ORDER BY " + sDbOrderBy;
            }
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + sOrderBy, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            // The table is looked up by sDbTable here, whereas QueryByName uses the literal table
            // name. Both give ExpenseTemplates as the constructor sets them.
            Table = Tables[sDbTable];
            if (Table != null)
            {
                nTotalRows = Table.Rows.Count;
            }
            return nTotalRows;
        }

        /// <summary>
        /// Recomputes EndTime as StartDate plus Duration seconds, but only when EndTime already
        /// holds a value. An empty EndTime leaves the row unchanged and does not mark it modified.
        /// </summary>
        public void UpdateStopTime()
        {
            string sStopTime = GetValue("EndTime");
            if (String.IsNullOrEmpty(sStopTime))
            {
                return;
            }
            DateTime dtTimer = Globals.StringToDateTime(GetValue("StartDate"));
            int Duration = Globals.StringToLong(GetValue("Duration"));
            // Duration is read as whole seconds. For example, a StartDate of 09:00:00 with a
            // Duration of 5400 gives a TimeSpan of 1:30:00 and an EndTime of 10:30:00.
            TimeSpan TimerDuration = new TimeSpan(0, 0, Duration);
            DateTime dtStop = dtTimer + TimerDuration;
            string sOldStopTime = GetValue("EndTime");
            SetValue("EndTime", dtStop.ToString());
            SetModified();
        }

        /// <summary>
        /// The GetXName methods below all follow the same pattern. Each reads a foreign id from the
        /// row, loads the related set with GetXSet(id, false), and returns its name, or "" when no
        /// set comes back.
        /// </summary>
        public string GetProjectName()
        {
            string sProjectId = GetValue("ProjectUID");
            ProjectSet ProjectSet = GetProjectSet(sProjectId, false);
            if (ProjectSet == null)
            {
                return "";
            }
            return ProjectSet.GetValue("Name");
        }

        public string GetClientName()
        {
            string sClientId = GetValue("ClientUID");
            ClientSet ClientSet = GetClientSet(sClientId, false);
            if (ClientSet == null)
            {
                return "";
            }
            // The client's display name comes from the "Company name" column rather than "Name".
            return ClientSet.GetValue("Company name");
        }

        public string GetSubprojectName()
        {
            string sSubprojectId = GetValue("SubsystemID");
            SubprojectSet SubprojectSet = GetSubprojectSet(sSubprojectId, false);
            if (SubprojectSet == null)
            {
                return "";
            }
            return SubprojectSet.GetValue("Name");
        }

        public string GetCategoryName()
        {
            string sCategoryId = GetValue("CategoryID");
            CategorySet CategorySet = GetCategorySet(sCategoryId, false);
            if (CategorySet == null)
            {
                return "";
            }
            return CategorySet.GetValue("Name");
        }

        public string GetVehicleName()
        {
            string sVehicleId  = GetValue("VehicleID");
            VehicleSet VehicleSet = GetVehicleSet(sVehicleId , false);
            if (VehicleSet == null)
            {
                return "";
            }
            return VehicleSet.GetValue("Name");
        }

        /// <summary>
        /// Returns the StartDate parsed as a DateTime.
        /// </summary>
        public DateTime? GetExpenseDate()
        {
            string sDateValue = GetValue("StartDate");
            if (!Globals.IsValidDate(sDateValue))
            {
                // An invalid date gives default(DateTime), which is year 1, not null. Callers that
                // use GetValueOrDefault therefore get the same result either way.
                return new DateTime();
            }
            return Globals.StringToDateTime(sDateValue);
        }

        /// <summary>
        /// Bank and account ids both resolve through ExpenseAccountSet. Only the column read
        /// (BankID or AccountID) differs between this method and GetAccountName.
        /// </summary>
        public string GetBankName()
        {
            string sId = GetValue("BankID");
            ExpenseAccountSet ExpenseBankSet = GetExpenseAccountSet(sId, false);
            if (ExpenseBankSet == null)
            {
                return "";
            }
            return ExpenseBankSet.GetValue("Name");
        }

        public string GetAccountName()
        {
            string sId = GetValue("AccountID");
            ExpenseAccountSet ExpenseAccountSet = GetExpenseAccountSet(sId, false);
            if (ExpenseAccountSet == null)
            {
                return "";
            }
            return ExpenseAccountSet.GetValue("Name");
        }

        public string GetExpenseTypeName()
        {
            string sId = GetValue("TypeID");
            ExpenseTypeSet ExpenseTypeSet = GetExpenseTypeSet(sId, false);
            if (ExpenseTypeSet == null)
            {
                return "";
            }
            return ExpenseTypeSet.GetValue("Name");
        }

        public string GetExpenseTripName()
        {
            string sId = GetValue("TripID");
            ExpenseTripSet ExpenseTripSet = GetExpenseTripSet(sId, false);
            if (ExpenseTripSet == null)
            {
                return "";
            }
            return ExpenseTripSet.GetValue("Name");
        }

        /// <summary>
        /// Sets ProjectUID from a tree item, a string id or a project name. Sentinel values and an
        /// empty value clear it. A value that matches no project, either as an id or by name,
        /// leaves ProjectUID unchanged, and a null obj is ignored.
        /// </summary>
        public void SetProjectId(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sDbColumn = "ProjectUID";
            // The value starts as the current ProjectUID, so an obj that is neither a TreeListItem
            // nor a string is simply checked again against the stored id.
            string sDbColumnValue = GetValue(sDbColumn);
            if (obj is TreeListItem)
            {
                // Tree items built by GetPropertyObjectValue carry the id in Value and the display
                // name as text, so choosing from the list gives an id here.
                sDbColumnValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sDbColumnValue = (string)obj;
            }
            // This temporary set exists only to read the "all" and "none" sentinel texts that
            // project lists use, so that choosing either entry clears the column.
            ProjectSet TmpProjectSet = new ProjectSet(GlobalVars);
            // Empty, either sentinel, or any casing of "none" (for example "None" or "NONE") all
            // store an empty ProjectUID.
            if (String.IsNullOrEmpty(sDbColumnValue) || sDbColumnValue == TmpProjectSet.sAllItems || sDbColumnValue == TmpProjectSet.sNoItems || sDbColumnValue.ToLower() == "none")
            {
                SetValue(sDbColumn, "");
                return;
            }
            ProjectSet Set = new ProjectSet(GlobalVars);
            // The value is first tried directly as a project id. Only if that check fails is it
            // treated as a name or id to look up.
            if (Set.VerifyProjectId(sDbColumnValue))
            {
                SetValue(sDbColumn, sDbColumnValue);
                return;
            }
            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            // QueryByNameOrId resolves something like a typed project name into an id, which is
            // then verified again before it is stored.
            string sReplacementId = ProjectSet.QueryByNameOrId(sDbColumnValue);
            if (ProjectSet.VerifyProjectId(sReplacementId))
            {
                SetValue(sDbColumn, sReplacementId);
                return;
            }
        }

        /// <summary>
        /// Sets the project and, when the id really changed, moves the template to that project's
        /// client and clears the subproject. Subproject choices are queried by project in
        /// GetPropertyComboBoxListChoices, so the old subproject would not belong to the new
        /// project.
        /// </summary>
        public void SetProjectIdUpdate(object obj)
        {
            string sDbColumn = "ProjectUID";
            string sOldDbColumnValue = GetValue(sDbColumn);
            SetProjectId(obj);
            string sDbColumnValue = GetValue("ProjectUID");
            // The comparison ignores case, so an id that changes only in letter case counts as
            // unchanged and leaves the client and subproject alone.
            int nComp = String.Compare(sOldDbColumnValue, sDbColumnValue, true);
            if (nComp != 0)
            {
                ProjectSet ProjectSet = GetProjectSet(sDbColumnValue, false);
                if (ProjectSet != null)
                {
                    // The ClientID read from the project overwrites ClientUID directly, without
                    // going through SetClientId's checks.
                    string sClientId = ProjectSet.GetValue("ClientID");
                    SetValue("ClientUID", sClientId);
                    SetValue("SubsystemID", "");
                }
            }
        }

        /// <summary>
        /// Uses the same resolution as SetProjectId but with client ids. Here only this set's own
        /// sNoItems text counts as "none", and an empty value is stored as is.
        /// </summary>
        public void SetClientId(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sDbColumn = "ClientUID";
            string sDbColumnValue = GetValue(sDbColumn);
            if (obj is TreeListItem)
            {
                sDbColumnValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sDbColumnValue = (string)obj;
            }
            // sNoItems here belongs to this ExpenseTemplateSet, not to a ClientSet, so the "none"
            // entry only clears the column when both sets use the same sentinel text.
            if (sDbColumnValue == sNoItems)
            {
                sDbColumnValue = "";
            }
            if (String.IsNullOrEmpty(sDbColumnValue))
            {
                SetValue(sDbColumn, sDbColumnValue);
                return;
            }
            // A direct id match is stored first. Otherwise QueryByNameOrId gets a chance to turn a
            // name into a verified id, and if both fail ClientUID stays as it was.
            ClientSet Set = new ClientSet(GlobalVars);
            if (Set.VerifyClientId(sDbColumnValue))
            {
                SetValue(sDbColumn, sDbColumnValue);
                return;
            }
            ClientSet ClientSet = new ClientSet(GlobalVars);
            string sReplacementId = ClientSet.QueryByNameOrId(sDbColumnValue);
            if (ClientSet.VerifyClientId(sReplacementId))
            {
                SetValue(sDbColumn, sReplacementId);
                return;
            }
        }

        public void SetClientIdUpdate(object obj)
        {
            string sDbColumn = "ClientUID";
            string sOldDbColumnValue = GetValue(sDbColumn);
            SetClientId(obj);
            string sDbColumnValue = GetValue(sDbColumn);
            int nComp = String.Compare(sOldDbColumnValue, sDbColumnValue, true);
            if (nComp != 0)
            {
                ClientSet ClientSet = GetClientSet(sDbColumnValue, false);
            }
        }

        /// <summary>
        /// Same flow as SetClientId, applied to SubsystemID with SubprojectSet verification and
        /// lookup.
        /// </summary>
        public void SetSubprojectId(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sDbColumn = "SubsystemID";
            string sDbColumnValue = GetValue(sDbColumn);
            if (obj is TreeListItem)
            {
                sDbColumnValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sDbColumnValue = (string)obj;
            }
            if (sDbColumnValue == sNoItems)
            {
                sDbColumnValue = "";
            }
            if (String.IsNullOrEmpty(sDbColumnValue))
            {
                SetValue(sDbColumn, sDbColumnValue);
                return;
            }
            SubprojectSet Set = new SubprojectSet(GlobalVars);
            if (Set.VerifySubprojectId(sDbColumnValue))
            {
                SetValue(sDbColumn, sDbColumnValue);
                return;
            }
            SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
            string sReplacementId = SubprojectSet.QueryByNameOrId(sDbColumnValue);
            if (SubprojectSet.VerifySubprojectId(sReplacementId))
            {
                SetValue(sDbColumn, sReplacementId);
                return;
            }
        }

        public void SetSubprojectIdUpdate(object obj)
        {
            string sDbColumn = "SubsystemID";
            string sOldDbColumnValue = GetValue(sDbColumn);
            SetSubprojectId(obj);
            string sDbColumnValue = GetValue(sDbColumn);
            int nComp = String.Compare(sOldDbColumnValue, sDbColumnValue, true);
            if (nComp != 0)
            {
                SubprojectSet SubprojectSet = GetSubprojectSet(sDbColumnValue, false);
                if (SubprojectSet != null)
                {
                    string sDescription = SubprojectSet.GetName();
                }
            }
        }

        /// <summary>
        /// Unlike the project, client and subproject setters, this one has no empty or "none"
        /// shortcut. An empty value is stored only if VerifyCategoryId or QueryByNameOrId accepts
        /// it.
        /// </summary>
        public void SetCategoryId(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sDbColumn = "CategoryId";
            string sDbColumnValue = GetValue(sDbColumn);
            if (obj is TreeListItem)
            {
                sDbColumnValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sDbColumnValue = (string)obj;
            }
            CategorySet Set = new CategorySet(GlobalVars);
            if (Set.VerifyCategoryId(sDbColumnValue))
            {
                SetValue(sDbColumn, sDbColumnValue);
                return;
            }
            CategorySet CategorySet = new CategorySet(GlobalVars);
            string sReplacementId = CategorySet.QueryByNameOrId(sDbColumnValue);
            if (CategorySet.VerifyCategoryId(sReplacementId))
            {
                SetValue(sDbColumn, sReplacementId);
                return;
            }
        }

        public void SetCategoryIdUpdate(object obj)
        {
            string sDbColumn = "CategoryId";
            string sOldDbColumnValue = GetValue(sDbColumn);
            SetCategoryId(obj);
            string sDbColumnValue = GetValue(sDbColumn);
            int nComp = String.Compare(sOldDbColumnValue, sDbColumnValue, true);
            if (nComp != 0)
            {
                CategorySet CategorySet = GetCategorySet(sDbColumnValue, false);
            }
        }

        /// <summary>
        /// Same flow as SetCategoryId, applied to the vehicle column. There is no shortcut for
        /// empty values either.
        /// </summary>
        public void SetVehicleId(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sDbColumn = "VehicleId";
            string sDbColumnValue = GetValue(sDbColumn);
            if (obj is TreeListItem)
            {
                sDbColumnValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sDbColumnValue = (string)obj;
            }
            VehicleSet Set = new VehicleSet(GlobalVars);
            if (Set.VerifyVehicleId(sDbColumnValue))
            {
                SetValue(sDbColumn, sDbColumnValue);
                return;
            }
            VehicleSet VehicleSet = new VehicleSet(GlobalVars);
            string sReplacementId = VehicleSet.QueryByNameOrId(sDbColumnValue);
            if (VehicleSet.VerifyVehicleId(sReplacementId))
            {
                SetValue(sDbColumn, sReplacementId);
                return;
            }
        }

        public void SetVehicleIdUpdate(object obj)
        {
            string sDbColumn = "VehicleId";
            string sOldDbColumnValue = GetValue(sDbColumn);
            SetVehicleId(obj);
            string sDbColumnValue = GetValue(sDbColumn);
            int nComp = String.Compare(sOldDbColumnValue, sDbColumnValue, true);
            if (nComp != 0)
            {
                VehicleSet VehicleSet = GetVehicleSet(sDbColumnValue, false);
            }
        }

        /// <summary>
        /// Writes StartDate and marks the row modified.
        /// </summary>
        public override void SetStartDateNoUpdate(DateTime Date)
        {
            // Any year before 1970 is replaced with the current moment. For example, an unset
            // DateTime (year 1) or a date parsed from bad input becomes DateTime.Now instead of
            // being stored.
            if (Date.Year < 1970)
            {
                Date = DateTime.Now;
            }
            // The stored text uses the current culture's short date and long time formats, and
            // Globals.StringToDateTime has to read it back in GetExpenseDate.
            string sNewStart = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue("StartDate", sNewStart);
            SetModified();
        }

        /// <summary>
        /// Accepts either a DateTime or a date string, which is parsed through
        /// Globals.StringToDateTime. Any other type, including null, is ignored.
        /// </summary>
        public void SetStartUpdate(object obj)
        {
            if (obj is DateTime)
            {
                DateTime dtValue = (DateTime)obj;
                SetStartUpdate(dtValue);
            }
            else if (obj is string)
            {
                DateTime dtValue = Globals.StringToDateTime((string)obj);
                SetStartUpdate(dtValue);
            }
        }

        /// <summary>
        /// Goes through SetStartDateNoUpdate, so the pre-1970 fallback and SetModified both apply.
        /// </summary>
        public void SetStartUpdate(DateTime Date)
        {
            DateTime dtPrev = GetExpenseDate().GetValueOrDefault();

            SetStartDateNoUpdate(Date);

            DateTime dtNew = GetExpenseDate().GetValueOrDefault();
        }

        /// <summary>
        /// Behaves the same as SetStartUpdate(DateTime): the date reaches StartDate only through
        /// SetStartDateNoUpdate.
        /// </summary>
        public void SetStartOnlyUpdate(DateTime Date)
        {
            DateTime dtPrev = GetExpenseDate().GetValueOrDefault();

            SetStartDateNoUpdate(Date);

            DateTime dtNew = GetExpenseDate().GetValueOrDefault();
        }

        /// <summary>
        /// Accepts the plain string that DuplicateAndUpdate passes, or the
        /// MultilineRecordsetTextProperty editor that GetPropertyObjectValue hands out for
        /// Notes_Property. Any other object, null included, leaves Description unchanged.
        /// </summary>
        public override void SetNotes(object obj)
        {
            string sTmpDescription = obj as string;
            if (sTmpDescription != null)
            {
                SetValue("Description", sTmpDescription);
                return;
            }
            MultilineRecordsetTextProperty MultiLine = obj as MultilineRecordsetTextProperty;
            if (MultiLine != null)
            {
                SetValue("Description", MultiLine.GetValue());
                return;
            }
        }

        /// <summary>
        /// Notes and Description are the same column for templates.
        /// </summary>
        public override string GetNotes()
        {
            return GetDescription();
        }

        /// <summary>
        /// Routes an int or a numeric string to the int overload. Other types are ignored. A string
        /// is converted with Globals.StringToLong before storing.
        /// </summary>
        public void SetOdoBeginUpdate(object obj)
        {
            if (obj is int)
            {
                int nValue = (int)obj;
                SetOdoBeginUpdate(nValue);
                return;
            }
            if (obj is string)
            {
                string sValue = (string) obj;
                int nValue = Globals.StringToLong(sValue);
                SetOdoBeginUpdate(nValue);
                return;
            }
        }

        /// <summary>
        /// Stores the new beginning reading, then calls UpdateMileageAmount with code 1 (begin
        /// changed), which rederives the end reading, the distance and Amount.
        /// </summary>
        public void SetOdoBeginUpdate(int nValue)
        {
            int nOdoBegin = Globals.StringToLong(GetValue("OdometerBegin"));
            SetOdoBegin(nValue);
            nOdoBegin = Globals.StringToLong(GetValue("OdometerBegin"));
            int nOdoEnd = Globals.StringToLong(GetValue("OdometerEnd"));
            int nDistance = Globals.StringToLong(GetValue("Distance"));
            UpdateMileageAmount(1);
        }

        public void SetOdoBegin(int nValue)
        {
            SetValue("OdometerBegin", nValue);
        }

        public void SetOdoEndUpdate(object obj)
        {
            if (obj is int)
            {
                int nValue = (int)obj;
                SetOdoEndUpdate(nValue);
                return;
            }
            if (obj is string)
            {
                string sValue = (string)obj;
                int nValue = Globals.StringToLong(sValue);
                SetOdoEndUpdate(nValue);
                return;
            }
        }

        /// <summary>
        /// Stores the new ending reading, then calls UpdateMileageAmount with code 2 (end changed).
        /// </summary>
        public void SetOdoEndUpdate(int nValue)
        {
            int nOdoBegin = Globals.StringToLong(GetValue("OdometerEnd"));
            SetOdoEnd(nValue);
            nOdoBegin = Globals.StringToLong(GetValue("OdometerEnd"));
            int nOdoEnd = Globals.StringToLong(GetValue("OdometerEnd"));
            int nDistance = Globals.StringToLong(GetValue("Distance"));
            UpdateMileageAmount(2);
        }

        public void SetOdoEnd(int nValue)
        {
            SetValue("OdometerEnd", nValue);
        }

        public void SetDistanceUpdate(object obj)
        {
            if (obj is int)
            {
                int nValue = (int)obj;
                SetDistanceUpdate(nValue);
                return;
            }
            if (obj is string)
            {
                string sValue = (string)obj;
                int nValue = Globals.StringToLong(sValue);
                SetDistanceUpdate(nValue);
                return;
            }
        }

        /// <summary>
        /// Stores the new distance, then calls UpdateMileageAmount with code 3 (distance changed),
        /// so the odometer readings follow the distance instead of overriding it.
        /// </summary>
        public void SetDistanceUpdate(int nValue)
        {
            int nOdoBegin = Globals.StringToLong(GetValue("OdometerEnd"));
            SetDistance(nValue);
            nOdoBegin = Globals.StringToLong(GetValue("OdometerEnd"));
            int nOdoEnd = Globals.StringToLong(GetValue("OdometerEnd"));
            int nDistance = Globals.StringToLong(GetValue("Distance"));
            UpdateMileageAmount(3);
        }

        public void SetDistance(int nValue)
        {
            SetValue("Distance", nValue);
        }

        /// <summary>
        /// Reconciles OdometerBegin, OdometerEnd and Distance and sets Amount to MileageRate times
        /// Distance. nChanged names the edited field (1 begin, 2 end, 3 distance, 4 rate) so that
        /// field is kept and the others are derived. Unlike SetDoubleValueUpdate, this path makes
        /// no Update call.
        /// </summary>
        protected void UpdateMileageAmount(int nChanged)
        {
            string sOdoBegin = GetValue("OdometerBegin");
            string sOdoEnd = GetValue("OdometerEnd");
            string sDistance = GetValue("Distance");
            string sMileageRate = GetValue("MileageRate");
            long nOdoBegin = Globals.StringToLong(sOdoBegin);
            long nOdoEnd = Globals.StringToLong(sOdoEnd);
            long nDistance = Globals.StringToLong(sDistance);
            double dMileageRate = Globals.StringToDouble(sMileageRate);
            // A negative stored distance is treated as 0. With both readings also zero, the early
            // return below then writes nothing, and Amount keeps its old value.
            nDistance = Globals.max(nDistance, 0);
            // All three at zero means there is no mileage at all, so nothing is written and Amount
            // is not touched. Only distance set, for example 80 at a rate of 0.5, skips the
            // odometer block and gives an Amount of 40.
            if (nOdoBegin == 0 && nOdoEnd == 0 && nDistance == 0)
            {
                return;
            }
            // The odometer block runs only when at least one reading is positive. The branches
            // below are tried in order, and only the first one that matches runs.
            if (nOdoBegin > 0 || nOdoEnd > 0)
            {
                if (nOdoBegin != 0 && nOdoEnd != 0 && nChanged != 3)
                {
                    // Both readings set and the distance not the edited field: the distance
                    // follows the readings. For example, begin 1000 and end changed to 1050 gives
                    // a distance of 50.
                    nDistance = nOdoEnd - nOdoBegin;
                }
                else if (nOdoBegin == 0 && nOdoEnd != 0 && nChanged != 1)
                {
                    // Only the end reading is set: the begin reading is derived backwards. For
                    // example, end 1050 with distance 50 gives begin 1000.
                    nOdoBegin = nOdoEnd - nDistance;
                }
                else if (nOdoBegin != 0 && nOdoEnd == 0 && nChanged != 2)
                {
                    // Only the begin reading is set: the end reading is projected forwards. For
                    // example, begin 1000 with distance 80 edited gives end 1080.
                    nOdoEnd = nOdoBegin + nDistance;
                }
                else if (nOdoBegin == 0 && nChanged == 1)
                {
                    // The begin reading was just cleared to 0: the end reading and the distance
                    // are cleared too. For example, begin 0, end 1050, distance 50 becomes all
                    // zeros and an Amount of 0.
                    nOdoEnd = 0;
                    nDistance = 0;
                }
                else if (nOdoEnd == 0 && nChanged == 2)
                {
                    // The end reading was just cleared to 0, which clears the begin reading and
                    // the distance in the same way.
                    nOdoBegin = 0;
                    nDistance = 0;
                }
                else if (nChanged == 3)
                {
                    // Distance edited while both readings are set: the begin reading stays and the
                    // end moves. For example, begin 1000, end 1050 and a new distance of 80 gives
                    // end 1080.
                    nOdoEnd = nOdoBegin + nDistance;
                }
                // Negative results are clamped to 0. For example, end 900 against begin 1000 gives
                // a distance of -100, which becomes 0.
                if (nDistance < 0)
                {
                    nDistance = 0;
                }
                if (nOdoBegin < 0)
                {
                    nOdoBegin = 0;
                }
                if (nOdoEnd < 0)
                {
                    nOdoEnd = 0;
                }
                // An end below the begin is raised to match it, except when the end itself was
                // just edited. Begin edited to 1200 with end 1050 therefore gives end 1200 and
                // distance 0, while end edited to 900 with begin 1000 stays at 900.
                if (nOdoEnd < nOdoBegin && nChanged != 2)
                {
                    nOdoEnd = nOdoBegin;
                }
                sDistance = nDistance.ToString();
                sOdoBegin = nOdoBegin.ToString();
                sOdoEnd = nOdoEnd.ToString();
            }
            sOdoBegin = nOdoBegin.ToString();
            sOdoEnd = nOdoEnd.ToString();
            sDistance = nDistance.ToString();
            // Amount is the rate times the final distance, for example 0.5 × 80 = 40. All four
            // values are written back as strings.
            double dAmount = dMileageRate * nDistance;
            string sAmount = dAmount.ToString();
            SetValue("OdometerBegin", sOdoBegin);
            SetValue("OdometerEnd", sOdoEnd);
            SetValue("Distance", sDistance);
            SetValue("Amount", sAmount);
        }

        /// <summary>
        /// Stores a money or rate value and updates the dependent fields, then calls Update in
        /// every case. Amount mirrors into Price, Price or Tax recompute Amount, and MileageRate
        /// recomputes the mileage amount.
        /// </summary>
        public void SetDoubleValueUpdate(object obj, string sDbColumn)
        {
            double dOldValue = GetDoubleValue(sDbColumn);
            SetDoubleValue(obj, sDbColumn);
            double dValue = GetDoubleValue(sDbColumn);
            // When the stored value did not change, the dependent fields are left alone, but
            // Update still runs.
            if (dOldValue == dValue)
            {
                Update();
                return;
            }
            // These are read after the new value has been stored, so dPriceTax already includes an
            // edited Price or Tax.
            double dAmount = GetDoubleValue("Amount");
            double dPrice = GetDoubleValue("Price");
            double dTax = GetDoubleValue("Tax");
            double dPriceTax = dPrice + dTax;
            switch (sDbColumn)
            {
                case "Amount":
                    // The same obj is written to Price, so after this step Price equals Amount
                    // whatever Tax holds. For example, Amount 25 gives Price 25.
                    SetDoubleValue(obj, "Price");
                    break;
                case "Tax":
                case "Price":
                    // Amount becomes Price plus Tax, for example 10.00 + 0.80 = 10.80.
                    SetDoubleValue(dPriceTax, "Amount");
                    break;
                case "MileageRate":
                    // Code 4 matches none of the edit-specific branches in UpdateMileageAmount, so
                    // the readings are mostly kept and Amount is recomputed. For example, a
                    // distance of 80 at a new rate of 0.6 gives 48.
                    UpdateMileageAmount(4);
                    break;
            }
            Update();
        }

        public string GetDescription()
        {
            return GetValue("Description");
        }

        public double GetAmount()
        {
            return GetValueAsDouble("Amount");
        }

        // =========================================================================================
        // Recordset Grid View and Field handling routines
        // =========================================================================================

        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            // Adds the project and subproject ids to the grid select, so each row carries the keys
            // that InsertSummaryRows groups on.
            sSelect += ",\r\n    ExpenseTemplates.ProjectUID";
            sSelect += ",\r\n    ExpenseTemplates.SubsystemID";
        }

        public override List<string> GetJoinsList()
        {
            // LEFT OUTER joins keep templates that have no project, client, category or
            // subproject. The ProjectTypes join refers to Projects, so it has to come after the
            // Projects join in this list.
            List<string> List = new List<string>()
            {
                "LEFT OUTER JOIN Projects ON (ExpenseTemplates.ProjectUID = Projects.GUID)",
                "LEFT OUTER JOIN Subsystems ON (ExpenseTemplates.SubsystemID = Subsystems.GUID)",
                "LEFT OUTER JOIN Clients ON (ExpenseTemplates.ClientUID = Clients.GUID)",
                "LEFT OUTER JOIN Categories ON (ExpenseTemplates.CategoryID = Categories.GUID)",
                "LEFT OUTER JOIN ProjectTypes ON (Projects.ProjectTypeID = ProjectTypes.GUID)",
                "LEFT OUTER JOIN Inventory ON (ExpenseTemplates.InventoryID = Inventory.GUID)"
            };
            return List;
        }

        public static string BuildTimesheetOrderByClause(TimesheetGridDisplayOptions Options)
        {
            return "";
        }

        /// <summary>
        /// Starts from the base columns, sorts ascending on the first 25 characters of Description,
        /// and adds project and subproject grouping when records are grouped.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Cols = base.InitializeGridColumns(Options);
            // Access spells the prefix as LEFT(...,25), and the other dialect as
            // SUBSTRING(...,1,25) with a 1-based start. Both return the same first 25 characters.
            Cols.sSortDbColumn = (GlobalVars.bMsAccess ? "LEFT(ExpenseTemplates.Description, 25)" : "SUBSTRING(ExpenseTemplates.Description, 1, 25)");
            Cols.bSortAscending = true;
            if (Options.bGroupRecords)
            {
                Cols.DisplayDbGroups.Add("Projects.Name");
                Cols.DisplayDbGroups.Add("Subsystems.[Order]");
            }
            // From this call on, sDbNameColumn is "Name" instead of the "Description" set in the
            // constructor, and anything that reads the name column sees the change.
            sDbNameColumn = "Name";
            return Cols;
        }

        /// <summary>
        /// Builds the columns from the property descriptors, then presents Notes_Property under the
        /// header "Name" with the same 25-character Description sort that InitializeGridColumns
        /// uses.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();
            GridColumn GridColumn = FindGridColumnByDbName(AllGridColumns, "Notes_Property");
            if (GridColumn != null)
            {
                GridColumn.sHeader = "Name";
                GridColumn.sDbSqlOrderBy = GlobalVars.bMsAccess ? "LEFT(ExpenseTemplates.Description, 25)" : "SUBSTRING(ExpenseTemplates.Description, 1, 25)";
            }
            return AllGridColumns;
        }

        // Returns a list of the default columns chosen for display in the recordset grid view
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            // The defaults are the base default columns plus Notes and Amount, looked up by their
            // property column names.
            List<GridColumn> CurGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, CurGridColumns, "Notes_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, CurGridColumns, "Amount_Property");
            return CurGridColumns;
        }

        // Adds summary rows to the record hierarchy
        public override void InsertSummaryRows (RecordsetGridDisplayOptions Options)
        {
            // GroupBy 1 builds a client, project and subproject hierarchy. Any other value builds
            // a project and subproject hierarchy. Both read the ids that
            // AddToGridColumnSelectClause adds.
            if (Options.GroupBy == 1)
            {
                RebuildRecordHierarchyByClientProjectSubproject("ProjectUID", "SubsystemID");
            }
            else
            {
                RebuildRecordHierarchyByProject("ProjectUID", "SubsystemID");
            }
        }

        // Returns the columns to be hidden used for only grouping and totals
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            // The three id columns are always hidden. "Name" is hidden as well only when neither
            // grouping nor totals at the top is on.
            HiddenColumns = new ArrayList();
            HiddenColumns.Add("ClientUID");
            HiddenColumns.Add("ProjectUID");
            HiddenColumns.Add("SubsystemID");
            if (!bGroupRecords && !bTotalsAtTop)
            {
                HiddenColumns.Add("Name");
            }
        }

        // Implementation of the IDataGridViewAttributesLoader
        public override DataGridViewAttributes GetDataGridViewAttributes (Boolean bGroupRecords, Boolean bTotalsAtTop)
        {
            // The same three id columns are added to the hidden columns the base class already
            // returns.
            DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            Attributes.HiddenColumns.Add("ClientUID");
            Attributes.HiddenColumns.Add("ProjectUID");
            Attributes.HiddenColumns.Add("SubsystemID");
            return Attributes;
        }

        // ==========================================================================================================
        // Menu Command Routines
        // ==========================================================================================================

        public override BaseDataSet Duplicate()
        {
            // Duplicates with the current Description kept, then loads the copy by its new GUID.
            // When the duplication fails, the GUID passed on is "".
            string sNewGUID = DuplicateAndUpdate(GetValue("Description"));
            return GetExpenseTemplateSet(sNewGUID, false);
        }

        public string DuplicateAndUpdate(string sNewNotes)
        {
            // Returns "" when no template is loaded to copy from.
            DataTable Table = Tables[sDbTable];
            if (Table == null)
            {
                return "";
            }
            if (Table.Rows.Count == 0)
            {
                return "";
            }

            // The copy lives in a separate set. CreateRecord both adds its row and returns the
            // GUID that the copy must keep.
            ExpenseTemplateSet NewExpenseSet = new ExpenseTemplateSet(GlobalVars);
            string sNewGUID = NewExpenseSet.CreateRecord();
            DataTable NewTable = NewExpenseSet.Tables[NewExpenseSet.sDbTable];
            if (NewTable == null || NewTable.Rows.Count == 0)
            {
                return "";
            }
            DateTime NewDate = new DateTime();
            NewDate = DateTime.Now;
            string sNewCreateTime = NewDate.ToShortDateString() + " " + NewDate.ToLongTimeString();

            // The whole source row is copied first, and only then are GUID, Created and Modified
            // overwritten. Reversing these steps would give the copy the source's GUID. Rows[0]
            // means the first loaded row is always the source.
            NewTable.Rows[0].ItemArray = Table.Rows[0].ItemArray;
            NewTable.Rows[0]["GUID"] = sNewGUID;
            NewTable.Rows[0]["Created"] = sNewCreateTime;
            NewTable.Rows[0]["Modified"] = sNewCreateTime;
            // The notes always replace the copied Description. An empty sNewNotes, which
            // PerformMenuItem passes when no text was entered, leaves the duplicate with an empty
            // Description.
            NewExpenseSet.SetNotes(sNewNotes);
            NewExpenseSet.Update();
            return sNewGUID;
        }

        public ExpenseSet CreateNewExpenseRecordFromTemplate(BaseDisplayOptions DisplayOptions)
        {
            // The project defaults to the template's own, and the user defaults to the logged-in
            // user, or "" when nobody is logged in.
            string sProjectUID = GetValue("ProjectUID");
            string sUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";
            string sUsername = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUsername : "";
            if (DisplayOptions != null)
            {
                // When display options are given, the filtered user replaces the defaults, and a
                // non-empty Projects filter replaces the template's project.
                DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, false, out sUserId, out sUsername);
                if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Projects")))
                {
                    sProjectUID = DisplayOptions.GetFilterValue("Projects");
                }
            }

            ExpenseSet ExpenseSet = new ExpenseSet(GlobalVars);
            ExpenseSet.CreateRecord();
            // Creates a new expense row, fills it from this template with the chosen project and
            // user, the current time and the template's Amount, and then saves it.
            ExpenseSet.TemplateToRecord(this, sProjectUID, sUserId, DateTime.Now, GetAmount());
            ExpenseSet.Update();
            return ExpenseSet;
        }

        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> List = new List<MenuCmdItem>();
            // Without a loaded record, the menu is empty and the base menus are not added either.
            if (!HasRecord())
            {
                return List;
            }

            // The title keeps at most 20 characters of the name. For example, "Monthly parking
            // garage fee" becomes "Expense Template: Monthly parking gara".
            string sTitle = "Expense Template: " + GetName().Substring (0, Math.Min (20, GetName().Length)) ;

            // The project and admin submenus are added only when the selected recordset is itself
            // an expense-templates set. ToLower makes the table-name check ignore case.
            bool bTimeSheetRelated = (SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower () == "expensetemplates") ;
            bool bAdmin = GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin;

            MenuCmdItem Menu = new MenuCmdItem(sTitle, Images.RECORD_EXPENSE_ENABLED, SelectedRecordset, this, null, null);
            Menu.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            Menu.Items.Add(new MenuCmdItem("New expense template", Images.ADD, this, typeof(ExpenseTemplateSet), null));
            // The menu texts are the keys that PerformMenuItem switches on, so "Duplicate" and
            // "Create expense from this template" must match there exactly. The Duplicate prompt
            // is prefilled with the current Description.
            Menu.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Expense Template", "Are you sure you want to delete the expense?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?"), null));
            Menu.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate Expense Template", "Are you sure you want to duplicate this expense?\r\nEnter notes to proceed.", GetDescription (), false), null));
  
            Menu.Items.Add(new MenuCmdItem("-", "", null, null, null, null));
            Menu.Items.Add(new MenuCmdItem("Create expense from this template", Images.ADD, SelectedRecordset, this, null, null));

            Menu.Items.Add(new MenuCmdItem("-", "", null, null, null, null));
            AddNewTimeLogWindowLast30Days(Menu);
            List.Add(Menu);

            // The project's own per-record menus follow the template menu, but only when the
            // template's project id resolves to a set.
            if (bTimeSheetRelated)
            {
                ProjectSet ProjectSet = GetProjectSet(GetValue("ProjectUID"), false);
                if (ProjectSet != null)
                {
                    List<MenuCmdItem> ProjectCmdList = ProjectSet.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
                    List.AddRange(ProjectCmdList);
                }

                // The admin submenu requires a logged-in user who has bAdmin set.
                if (bAdmin)
                {
                    MenuCmdItem TimesheetMenuCmd = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this, null, null);

                    TimesheetMenuCmd.Items.Add(new MenuCmdItem("Approve time and expenses", Images.TIMESHEET, this, "ShowApproveTimesheetsGridView", null));
                    TimesheetMenuCmd.Items.Add(new MenuCmdItem("Expense accounts", Images.RECORD_ACCOUNT_ENABLED, this, "ShowExpenseAccountsGridView", null));
                    TimesheetMenuCmd.Items.Add(new MenuCmdItem("Expense types", "", this, "ShowExpenseTypesGridView", null));
                    TimesheetMenuCmd.Items.Add(new MenuCmdItem("Expense trips", "", this, "ShowExpenseTripsGridView", null));
                    TimesheetMenuCmd.Items.Add(new MenuCmdItem("Expense templates", "", this, "ShowExpenseTemplateGridView", null));
                    TimesheetMenuCmd.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView", null));
                    List.Add(TimesheetMenuCmd);
                }
            }

            // Base menus come last, after a separator, and only when the base class returns any.
            List<MenuCmdItem> BaseMenus = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (BaseMenus != null && BaseMenus.Count > 0)
            {
                List.Add(new MenuCmdItem("-", "", null, null, null, null));
                List.AddRange(BaseMenus);
            }
            return List;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            // Builds the menu shown when no record is selected. Its Admin submenu is added without
            // the bAdmin check and has no "Expense templates" entry, unlike the per-record menu.
            List<MenuCmdItem> List = new List<MenuCmdItem>();
            List.Add(new MenuCmdItem("New expense template", Images.ADD, this, typeof(ExpenseTemplateSet), null));

            MenuCmdItem TimesheetMenuCmd = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, this, this, null, null);
            TimesheetMenuCmd.Items.Add(new MenuCmdItem("Approve time and expenses", Images.TIMESHEET, this, "ShowApproveTimesheetsGridView", null));
            TimesheetMenuCmd.Items.Add(new MenuCmdItem("Expense accounts", Images.RECORD_ACCOUNT_ENABLED, this, "ShowExpenseAccountsGridView", null));
            TimesheetMenuCmd.Items.Add(new MenuCmdItem("Expense types", "", this, "ShowExpenseTypesGridView", null));
            TimesheetMenuCmd.Items.Add(new MenuCmdItem("Expense trips", "", this, "ShowExpenseTripsGridView", null));
            TimesheetMenuCmd.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView", null));
            List.Add(TimesheetMenuCmd);

            return List;
        }

        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            // Both out values are assigned before the switch, so paths that do not set them still
            // return "" and null.
            PostProcessMenuCmdItem = null;
            sNewRecordId = "";
            GetGUID();
            string sDescription = "";
            DateTime dtDate = DateTime.Now;
            // The selected date is taken only when its year is after 1970. An unset date (year 1)
            // leaves dtDate at now.
            if (MenuCmdItem.AppContext != null && MenuCmdItem.AppContext.SelectedDate.Year > 1970)
            {
                dtDate = MenuCmdItem.AppContext.SelectedDate;
            }
            switch (sMenuText)
            {
                case "Create expense from this template":
                    CreateNewExpenseRecordFromTemplate(PerformOperationsDisplayOptions);
                    break;
                case "Duplicate":
                    // The prompt value is used only when something non-empty was entered.
                    // Otherwise the duplicate gets an empty Description, and its new GUID is
                    // reported back through sNewRecordId.
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sDescription = MenuCmdItem.Prompt.sValue;
                    }
                    sNewRecordId = DuplicateAndUpdate(sDescription);
                    break;
                default:
                    // Menu texts not handled here, such as Properties and Delete, go to the base
                    // class.
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        private void AddNewTimeLogWindowLast30Days(MenuCmdItem Menu)
        {
            // Builds a menu item that opens an expense grid filtered to this template and the last
            // 30 days.
            MenuCmdItem MenuItemNewWindow = new MenuCmdItem("New Window: Expenses, last 30 days", "", null, null, null, null);
            NewWindowInfo NewWindowInfo = new NewWindowInfo();
            RecordsetGridDisplayOptions Options = new RecordsetGridDisplayOptions(GlobalVars);
            Options.SetFilterValue("Expense template", GetGUID());
            Options.SetFilterValue("Date range", "Last 30 days");
            // A fresh uppercase GUID makes each window's content description distinct, in the form
            // "GRIDWINDOW-" followed by that GUID.
            string sId = System.Guid.NewGuid().ToString().ToUpper();
            NewWindowInfo.Recordset = new ExpenseSet(GlobalVars);
            NewWindowInfo.DisplayOptionsOptions = Options;
            NewWindowInfo.sTitle = "Expenses";
            NewWindowInfo.ContentType = BaseDataSet.CONTENTTYPE.EXPENSEGRID;
            NewWindowInfo.sContentDescription = BaseDataSet.CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sId;
            MenuItemNewWindow.NewWindowInfo = NewWindowInfo;
            MenuItemNewWindow.TargetRecordset = this;
            MenuItemNewWindow.SenderRecordset = this;
            Menu.Items.Add(MenuItemNewWindow);
        }

        // ==========================================================================================================
        // Property Routines
        // ==========================================================================================================

        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Maps each property column to what the grid shows. Lookups return TreeListItem pairs
            // of name and id, which the SetXId methods read back through Value, and unknown
            // columns go to the base class.
            switch (sDbColumn)
            {
                case "Amount_Property":
                    // Money is shown to 2 decimals and MileageRate to 3, so a rate such as 0.585
                    // keeps its last digit.
                    return GetDoubleValueAsCurrency("Amount", 2);
                case "Price_Property":
                    return GetDoubleValueAsCurrency("Price", 2);
                case "Tax_Property":
                    return GetDoubleValueAsCurrency("Tax", 2);
                case "Project_Property":
                    return new TreeListItem(GetProjectName(), GetValue("ProjectUID"));
                case "Client_Property":
                    return new TreeListItem(GetClientName(), GetValue("ClientUID"));
                case "Subproject_Property":
                    return new TreeListItem(GetSubprojectName(), GetValue("SubsystemID"));
                case "Category_Property":
                    return new TreeListItem(GetCategoryName(), GetValue("CategoryID"));
                case "Notes_Property":
                    // Returns an editor bound to Description. SetNotes accepts it back through its
                    // MultilineRecordsetTextProperty branch.
                    return new MultilineRecordsetTextProperty(this, "Description", 0, 0);
                case "Vehicle_Property":
                    return new TreeListItem(GetVehicleName(), GetValue("VehicleID"));
                case "OdoBegin_Property":
                    // A stored "0" is shown as blank. The comparison is on the exact text, so a
                    // value stored as "0.0" would still appear.
                    return (GetValue("OdometerBegin") != "0" ? GetValue("OdometerBegin") : "");
                case "OdoEnd_Property":
                    return (GetValue("OdometerEnd") != "0" ? GetValue("OdometerEnd") : "");
                case "Distance_Property":
                    return (GetValue("Distance") != "0" ? GetValue("Distance") : "");
                case "MileageRate_Property":
                    return GetDoubleValueAsCurrency("MileageRate", 3);
                case "Bank_Property":
                    return new TreeListItem(GetBankName(), GetValue("BankID"));
                case "Acct_Property":
                    return new TreeListItem(GetAccountName(), GetValue("AccountID"));
                case "Type_Property":
                    return new TreeListItem(GetExpenseTypeName(), GetValue("TypeID"));
                case "Trip_Property":
                    return new TreeListItem(GetExpenseTripName(), GetValue("TripID"));
                default:
                    return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            // Routes an edited property to the setter that also updates its dependent fields.
            // Unknown columns go to the base class.
            switch (sDbColumn)
            {
                case "Amount_Property":
                    SetDoubleValueUpdate(obj, "Amount");
                    break;
                case "Price_Property":
                    SetDoubleValueUpdate(obj, "Price");
                    break;
                case "Tax_Property":
                    SetDoubleValueUpdate(obj, "Tax");
                    break;
                case "Project_Property":
                    SetProjectIdUpdate(obj);
                    break;
                case "Client_Property":
                    SetClientIdUpdate(obj);
                    break;
                case "Subproject_Property":
                    SetSubprojectIdUpdate(obj);
                    break;
                case "Category_Property":
                    SetCategoryIdUpdate(obj);
                    break;
                case "Notes_Property":
                    SetNotes(obj);
                    break;
                case "Vehicle_Property":
                    SetVehicleIdUpdate(obj);
                    break;
                case "OdoBegin_Property":
                    SetOdoBeginUpdate(obj);
                    break;
                case "OdoEnd_Property":
                    SetOdoEndUpdate(obj);
                    break;
                case "Distance_Property":
                    SetDistanceUpdate(obj);
                    break;
                case "MileageRate_Property":
                    SetDoubleValueUpdate(obj, "MileageRate");
                    break;
                case "Bank_Property":
                    // Bank and account share the "accounts" table key and differ only in the
                    // column that is written.
                    SetIdUpdate(obj, "accounts", "BankID");
                    break;
                case "Acct_Property":
                    SetIdUpdate(obj, "accounts", "AccountID");
                    break;
                case "Type_Property":
                    SetIdUpdate(obj, "expensetypes", "TypeID");
                    break;
                case "Trip_Property":
                    SetIdUpdate(obj, "expensetrips", "TripID");
                    break;
                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            // Returns the choice lists for the lookup properties. Apart from the base call, the
            // bAddAllOption and bAddNoneOption arguments are ignored, and each case fixes its own
            // options.
            switch (sDbColumn)
            {
                case "Project_Property":
                    // The global set is reloaded and stored back in GlobalVars, so other users of
                    // GlobalProjectSet see the refreshed list. The project list has no none entry,
                    // while the other lists below pass true for it.
                    GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                    return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, false);
                case "Client_Property":
                    GlobalVars.GlobalClientSet = GetGlobalClientSet(true);
                    return GlobalVars.GlobalClientSet.GetPropertyComboBoxListChoices("", false, true);
                case "Subproject_Property":
                    string sProjectSetGUID = GetValue("ProjectUID");
                    string sSubprojectSetGUID = GetValue("SubsystemID");
                    SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
                    // Subproject choices come only from the template's current project, which is
                    // why SetProjectIdUpdate clears SubsystemID after a project change.
                    SubprojectSet.QueryByProject(sProjectSetGUID);
                    return SubprojectSet.GetPropertyComboBoxListChoices("", false, true);
                case "Category_Property":
                    GlobalVars.GlobalCategorySet = GetGlobalCategorySet(true);
                    return GlobalVars.GlobalCategorySet.GetPropertyComboBoxListChoices("", false, true);
                case "Vehicle_Property":
                    GlobalVars.GlobalVehicleSet = GetGlobalVehicleSet(true);
                    return GlobalVars.GlobalVehicleSet.GetPropertyComboBoxListChoices("", false, true);
                case "Bank_Property":
                    GlobalVars.GlobalExpenseAccountSet = GetGlobalExpenseAccountSet(true);
                    // Bank and Account draw on the same account set and are filtered by account
                    // type, banks here and expense accounts in the next case.
                    return GlobalVars.GlobalExpenseAccountSet.GetPropertyComboBoxListChoicesByType("", false, true, (int)ExpenseAccountSet.ACCOUNT_TYPE.EXPENSE_BANK);
                case "Acct_Property":
                    GlobalVars.GlobalExpenseAccountSet = GetGlobalExpenseAccountSet(true);
                    return GlobalVars.GlobalExpenseAccountSet.GetPropertyComboBoxListChoicesByType("", false, true, (int)ExpenseAccountSet.ACCOUNT_TYPE.EXPENSE_ACCOUNT);
                case "Type_Property":
                    GlobalVars.GlobalExpenseTypeSet = GetGlobalExpenseTypeSet(true);
                    return GlobalVars.GlobalExpenseTypeSet.GetPropertyComboBoxListChoices("", false, true);
                case "Trip_Property":
                    GlobalVars.GlobalExpenseTripSet = GetGlobalExpenseTripSet(true);
                    return GlobalVars.GlobalExpenseTripSet.GetPropertyComboBoxListChoices("", false, true);
                default:
                    return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
            }
        }

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> Descriptors = base.GetPropertyDescriptors();
            // Cat1 to Cat6 order the groups from "Amount and Description" down to "Extras".
            // PropertyOrderAttribute orders the entries within each group, and CatBase is passed
            // unchanged to every group.
            int Cat1 = 1, Cat2 = 2, Cat3 = 3, Cat4 = 4, Cat5 = 5, Cat6 = 6, CatBase = 15;

            // Amount, Price, Tax and Mileage rate carry RefreshProperties.All because editing one
            // of them rewrites other fields through SetDoubleValueUpdate, and the grid has to show
            // those new values.
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Amount",
                    "Amount_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Amount and Description", Cat1, CatBase),
                        new DescriptionAttribute("Total amount of expense"),
                        new BrowsableAttribute(true),
                        new RefreshPropertiesAttribute(RefreshProperties.All),
                        new PropertyOrderAttribute(2),
                        new FormattedDoubleFormatString("C"),
                        new TypeConverterAttribute(typeof(FormattedDoubleConverter))
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Price",
                    "Price_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Amount and Description", Cat1, CatBase),
                        new DescriptionAttribute("Price of each expense"),
                        new BrowsableAttribute(true),
                        new RefreshPropertiesAttribute(RefreshProperties.All),
                        new PropertyOrderAttribute(3),
                        new FormattedDoubleFormatString("C"),
                        new TypeConverterAttribute(typeof(FormattedDoubleConverter))
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Tax",
                    "Tax_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Amount and Description", Cat1, CatBase),
                        new DescriptionAttribute("Price of each expense"),
                        new BrowsableAttribute(true),
                        new RefreshPropertiesAttribute(RefreshProperties.All),
                        new PropertyOrderAttribute(4),
                        new FormattedDoubleFormatString("C"),
                        new TypeConverterAttribute(typeof(FormattedDoubleConverter))
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Notes",
                    "Notes_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Amount and Description", Cat1, CatBase),
                        new DescriptionAttribute("Description of expense item"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(6),
                    }
                )
            );
            // OneRecord, Billable and Billed are stored as integer flags but shown as yes/no
            // through ColumnValueTypeAttribute and YesNoConverter. OneRecord and Billable default
            // to yes in InitRowEnd.
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "One expense",
                    "OneRecord",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Amount and Description", Cat1, CatBase),
                        new DescriptionAttribute("Create only one expense record using the qty value"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(7),
                        new ColumnValueTypeAttribute(typeof(bool)),
                        new TypeConverterAttribute(typeof(YesNoConverter))
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Client",
                    "Client_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Project information", Cat2, CatBase),
                        new DescriptionAttribute("Client this expense belongs to"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(1),
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Project",
                    "Project_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Project information", Cat2, CatBase),
                        new DescriptionAttribute("Job this expense belongs to"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2),
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Subproject",
                    "Subproject_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Project information", Cat2, CatBase),
                        new DescriptionAttribute("Breakdown under project"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3),
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Category",
                    "Category_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Project information", Cat2, CatBase),
                        new DescriptionAttribute("Type of work performed"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(4),
                    }
                )
            );

            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Vehicle",
                    "Vehicle_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Mileage", Cat3, CatBase),
                        new DescriptionAttribute("Vehicle used for this trip"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(1),
                    }
                )
            );
            // The odometer and distance properties are shown with the F2 format, although
            // UpdateMileageAmount stores them as whole numbers.
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Odometer begin",
                    "OdoBegin_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Mileage", Cat3, CatBase),
                        new DescriptionAttribute("Beginning odometer for this trip"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2),
                        new FormattedDoubleFormatString("F2"),
                        new TypeConverterAttribute(typeof(FormattedDoubleConverter))
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Odometer end",
                    "OdoEnd_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Mileage", Cat3, CatBase),
                        new DescriptionAttribute("Ending odometer for this trip"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3),
                        new FormattedDoubleFormatString("F2"),
                        new TypeConverterAttribute(typeof(FormattedDoubleConverter))
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Distance",
                    "Distance_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Mileage", Cat3, CatBase),
                        new DescriptionAttribute("Total distance for this trip"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(4),
                        new FormattedDoubleFormatString("F2"),
                        new TypeConverterAttribute(typeof(FormattedDoubleConverter))
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Mileage rate",
                    "MileageRate_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Mileage", Cat3, CatBase),
                        new DescriptionAttribute("Cost per mile traveled"),
                        new BrowsableAttribute(true),
                        new RefreshPropertiesAttribute(RefreshProperties.All),
                        new PropertyOrderAttribute(5),
                        new FormattedDoubleFormatString("C"),
                        new TypeConverterAttribute(typeof(FormattedDoubleConverter))
                    }
                )
            );

            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Billable",
                    "Billable",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Billing", Cat4, CatBase),
                        new DescriptionAttribute("This expense is billable to a client"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(1),
                        new ColumnValueTypeAttribute(typeof(bool)),
                        new TypeConverterAttribute(typeof(YesNoConverter))
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Billed",
                    "Billed",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Billing", Cat4, CatBase),
                        new DescriptionAttribute("This expense has been billed"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2),
                        new ColumnValueTypeAttribute(typeof(bool)),
                        new TypeConverterAttribute(typeof(YesNoConverter))
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Bank",
                    "Bank_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Billing", Cat4, CatBase),
                        new DescriptionAttribute("Bank account this expense is charged to"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3),
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Account",
                    "Acct_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Billing", Cat4, CatBase),
                        new DescriptionAttribute("Expense account this expense is charged to"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(4),
                    }
                )
            );

            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Payee",
                    "Payee",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Expense information", Cat5, CatBase),
                        new DescriptionAttribute("Who is paid for this expense"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(1),
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "PO",
                    "PO",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Expense information", Cat5, CatBase),
                        new DescriptionAttribute("Who is paid for this expense"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2),
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Type",
                    "Type_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Expense information", Cat5, CatBase),
                        new DescriptionAttribute("Expense type categorization"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3),
                    }
                )
            );

            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Trip",
                    "Trip_Property",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Expense information", Cat5, CatBase),
                        new DescriptionAttribute("Trip this expense is associated with"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(4),
                    }
                )
            );

            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Text 1",
                    "UserText1",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Extras", Cat6, CatBase),
                        new DescriptionAttribute("Additional information"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(1),
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Text 2",
                    "UserText2",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Extras", Cat6, CatBase),
                        new DescriptionAttribute("Additional information"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2),
                    }
                )
            );
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "Text 3",
                    "UserText3",
                    new Attribute[]
                    {
                        new CategorySorterAttribute("Extras", Cat6, CatBase),
                        new DescriptionAttribute("Additional information"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3),
                    }
                )
            );

            // The raw ProjectUID is exposed but not browsable, so code can read it while the grid
            // shows only the Project lookup.
            Descriptors.Add(
                new RecordsetPropertyDescriptor(
                    this,
                    "ProjectUID",
                    "ProjectUID",
                    new Attribute[]
                    {
                        new CategoryAttribute("Values"),
                        new DescriptionAttribute("Project GUID"),
                        new BrowsableAttribute(false),
                        new PropertyOrderAttribute(0),
                    }
                )
            );

            return Descriptors;
        }
    } // End of Class ExpenseTemplateSet
} // End of namespace cysafen
