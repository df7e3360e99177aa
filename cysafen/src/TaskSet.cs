/*
 * Stores and edits time log records in the Tasks table as a BaseDataSet subclass. The constructor
 * sets the display metadata and builds positional OleDb select, insert, update and delete
 * commands, then hands them to the shared data adapter. The instance methods read the set's
 * current record through base helpers such as GetValue, GetUserId and GetProjectId, and look up
 * the related user and project sets to produce QuickBooks export fields. Update and DeleteRecord
 * first persist through the base class. They then ask project tasks and projects to recompute
 * values taken from time logs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;

namespace cysafen
{
	public partial class TaskSet : BaseDataSet
	{
		/// <summary>
		/// Points at the Desc column. Because DESC is an SQL keyword, the constructor writes it as
		/// [Desc] wherever it appears in SQL text.
		/// </summary>
		public override string HistoryNotesColumn { get { return "Desc"; } }
        /// <summary>
        /// Builds a standalone TaskSet holding one row: the tables the new set starts with are
        /// cleared, the schema is cloned without data, and Row is imported into the clone. Returns
        /// null if the import leaves the clone empty, so callers must check the result before using
        /// it.
        /// </summary>
        public static TaskSet FromRow(GlobalVars gv, DataTable SchemaOnly, DataRow Row)
        {
            TaskSet NewTaskSet = new TaskSet(gv);
            NewTaskSet.Tables.Clear();
            DataTable NewTable = SchemaOnly.Clone();
            NewTable.ImportRow(Row);
            if (NewTable.Rows.Count == 0)
            {
                return null;
            }
            NewTaskSet.Tables.Add(NewTable);
            return NewTaskSet;
        }
        /// <summary>
        /// Takes GlobalVars and passes it to the base. Every command below is bound to the base
        /// Connection, and the adapter is wired only at the end, so the set is ready for Fill and
        /// Update once construction finishes.
        /// </summary>
        public TaskSet(GlobalVars gv) : base(gv)
		{
			sDbTable = "Tasks";
			sDbNameColumn = "[Desc]";
			sDbStartColumn = "StartTime";
			sDbEndColumn = "EndTime";
			sImageName = Images.RECORD_TIMELOG_ENABLED;
			sDisplayName = "Time log";
			sDisplayNamePlural = "Time logs";
			sDisplayDesc = "Actual work performed by an employee";
			sValueLabel = "Hours";
			nCustomColumnType = ColumnSet.VIEW_TYPE.TIMELOG;
			bUIActionPropertiesRequiresAdmin = false;
			nUIActionPropertiesRequiresRight = 0;
			// Lists the related set types this set registers interest in: projects, project tasks,
			// users, clients, subprojects and categories.
			InterestedTypes = new List<Type> { typeof(ProjectSet), typeof(ProjectTaskSet), typeof(UserSet), typeof(ClientSet), typeof(SubprojectSet), typeof(CategorySet) };
			// Loads every row in start-time order, with a 30-second timeout on the command.
			SelectCommand = new OleDbCommand("SELECT * FROM Tasks ORDER BY StartTime", Connection);
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;
			// OleDb matches parameters by position rather than by name, so the Parameters.Add
			// calls below must follow the order of the ? marks exactly. GUID is added last because
			// it fills the WHERE clause. The SET list leaves out GUID and Created, so those two
			// are written only by the insert command.
			UpdateCommand = new OleDbCommand("UPDATE Tasks SET StartTime = ?, EndTime = ?, Duration = ?, [Desc] = ?, ProjectTaskID = ?, ClientID = ?, ProjectID = ?, SubsystemID = ?, CategoryID = ?, UserID = ?, Username = ?, OrganizationID = ?, InvoiceID = ?, Approved = ?, ApprovedID = ?, ApprovedDate = ?, ApprovedNotes = ?, ClientApproved = ?, ClientApprovedID = ?, ClientApprovedDate = ?, ClientApprovedNotes = ?, CorrectionID = ?, UserText1 = ?, UserText2 = ?, UserText3 = ?, Modified = ?, Billed = ?, Billable = ?, QBExported = ?, CostSalary = ?, CostClient = ?, ClientRate = ?, SalaryRate = ?, OvertimeDur = ?, OvertimeSummary = ?, CurrencyID = ?, CurrencyCode = ?, CurrencySym = ?, PayType = ?, Skills = ?, History = ?, Location = ?, Device = ?, EntryType = ?, StopType = ?, Qty = ?, QtyPassed = ?, Speed = ?, AssemblyLineIDs = ?, RequiredScanFields = ?, RequiredScanValues = ?, SplitTimelogIDs = ? REPL_COL_EQ_QUEST WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter("StartTime", OleDbType.DBTimeStamp, 8, "StartTime"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EndTime", OleDbType.DBTimeStamp, 8, "EndTime"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Duration", OleDbType.Integer, 4, "Duration"));
			// Long-text columns (Desc, History, AssemblyLineIDs, RequiredScanFields,
			// RequiredScanValues, SplitTimelogIDs) use the size 1073741823. Most ID and short text
			// columns are capped at 255, and the currency code and symbol at 10.
			UpdateCommand.Parameters.Add(new OleDbParameter("Desc", OleDbType.VarWChar, 1073741823, "Desc"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ProjectTaskID", OleDbType.VarWChar, 255, "ProjectTaskID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ClientID", OleDbType.VarWChar, 255, "ClientID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar, 255, "ProjectID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SubsystemID", OleDbType.VarWChar, 255, "SubsystemID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Username", OleDbType.VarWChar, 255, "Username"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OrganizationID", OleDbType.VarWChar, 255, "OrganizationID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("InvoiceID", OleDbType.VarWChar, 255, "InvoiceID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Approved", OleDbType.Integer, 4, "Approved"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ApprovedID", OleDbType.VarWChar, 255, "ApprovedID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ApprovedDate", OleDbType.DBTimeStamp, 8, "ApprovedDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ApprovedNotes", OleDbType.VarWChar, 255, "ApprovedNotes"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ClientApproved", OleDbType.Integer, 4, "ClientApproved"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ClientApprovedID", OleDbType.VarWChar, 255, "ClientApprovedID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ClientApprovedDate", OleDbType.DBTimeStamp, 8, "ClientApprovedDate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ClientApprovedNotes", OleDbType.VarWChar, 255, "ClientApprovedNotes"));
			UpdateCommand.Parameters.Add(new OleDbParameter("CorrectionID", OleDbType.VarWChar, 255, "CorrectionID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			// Billed and Billable are Boolean parameters of size 1. InitRowEnd seeds them as
			// "false" and "true".
			UpdateCommand.Parameters.Add(new OleDbParameter("Billed", OleDbType.Boolean, 1, "Billed"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Billable", OleDbType.Boolean, 1, "Billable"));
			UpdateCommand.Parameters.Add(new OleDbParameter("QBExported", OleDbType.Integer, 4, "QBExported"));
			// The four money columns use the OleDb Currency type. Qty, QtyPassed and Speed use
			// Double.
			UpdateCommand.Parameters.Add(new OleDbParameter("CostSalary", OleDbType.Currency, 8, "CostSalary"));
			UpdateCommand.Parameters.Add(new OleDbParameter("CostClient", OleDbType.Currency, 8, "CostClient"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ClientRate", OleDbType.Currency, 8, "ClientRate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SalaryRate", OleDbType.Currency, 8, "SalaryRate"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OvertimeDur", OleDbType.Integer, 4, "OvertimeDur"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OvertimeSummary", OleDbType.VarWChar, 255, "OvertimeSummary"));
			UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
			UpdateCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
			UpdateCommand.Parameters.Add(new OleDbParameter("PayType", OleDbType.Integer, 4, "PayType"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Skills", OleDbType.VarWChar, 255, "Skills"));
			UpdateCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Location", OleDbType.VarWChar, 255, "Location"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Device", OleDbType.VarWChar, 255, "Device"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EntryType", OleDbType.Integer, 4, "EntryType"));
			UpdateCommand.Parameters.Add(new OleDbParameter("StopType", OleDbType.Integer, 4, "StopType"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
			UpdateCommand.Parameters.Add(new OleDbParameter("QtyPassed", OleDbType.Double, 8, "QtyPassed"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Speed", OleDbType.Double, 8, "Speed"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AssemblyLineIDs", OleDbType.VarWChar, 1073741823, "AssemblyLineIDs"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RequiredScanFields", OleDbType.VarWChar, 1073741823, "RequiredScanFields"));
			UpdateCommand.Parameters.Add(new OleDbParameter("RequiredScanValues", OleDbType.VarWChar, 1073741823, "RequiredScanValues"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SplitTimelogIDs", OleDbType.VarWChar, 1073741823, "SplitTimelogIDs"));
			// Supplies the key for the WHERE clause, so an update changes only the row whose GUID
			// matches the DataRow's GUID.
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			// The insert column list follows its own order, starting with GUID and Username, which
			// differs from the update order. The insert parameters below are therefore added in
			// this order, not copied from the update list.
			InsertCommand = new OleDbCommand("INSERT INTO Tasks ([GUID], [Username], [StartTime], [EndTime], [Duration], [Desc], [ProjectTaskID], [ClientID], [ProjectID], [SubsystemID], [CategoryID], [UserID], [OrganizationID], [InvoiceID], [Approved], [ApprovedID], [ApprovedDate], [ApprovedNotes], [ClientApproved], [ClientApprovedID], [ClientApprovedDate], [ClientApprovedNotes], [CorrectionID], [UserText1], [UserText2], [UserText3], [Created], [Modified], [Billed], [Billable], [QBExported], [CostSalary], [CostClient], [ClientRate], [SalaryRate], [OvertimeDur], [OvertimeSummary], [CurrencyID], [CurrencyCode], [CurrencySym], [PayType], [Skills], [History], [Location], [Device], [EntryType], [StopType], [Qty], [QtyPassed], [Speed], [AssemblyLineIDs], [RequiredScanFields], [RequiredScanValues], [SplitTimelogIDs] REPL_COL_NAME) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ? REPL_QUEST_LIST)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Username", OleDbType.VarWChar, 255, "Username"));
			InsertCommand.Parameters.Add(new OleDbParameter("StartTime", OleDbType.DBTimeStamp, 8, "StartTime"));
			InsertCommand.Parameters.Add(new OleDbParameter("EndTime", OleDbType.DBTimeStamp, 8, "EndTime"));
			InsertCommand.Parameters.Add(new OleDbParameter("Duration", OleDbType.Integer, 4, "Duration"));
			InsertCommand.Parameters.Add(new OleDbParameter("Desc", OleDbType.VarWChar, 1073741823, "Desc"));
			InsertCommand.Parameters.Add(new OleDbParameter("ProjectTaskID", OleDbType.VarWChar, 255, "ProjectTaskID"));
			InsertCommand.Parameters.Add(new OleDbParameter("ClientID", OleDbType.VarWChar, 255, "ClientID"));
			InsertCommand.Parameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar, 255, "ProjectID"));
			InsertCommand.Parameters.Add(new OleDbParameter("SubsystemID", OleDbType.VarWChar, 255, "SubsystemID"));
			InsertCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
			InsertCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
			InsertCommand.Parameters.Add(new OleDbParameter("OrganizationID", OleDbType.VarWChar, 255, "OrganizationID"));
			InsertCommand.Parameters.Add(new OleDbParameter("InvoiceID", OleDbType.VarWChar, 255, "InvoiceID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Approved", OleDbType.Integer, 4, "Approved"));
			InsertCommand.Parameters.Add(new OleDbParameter("ApprovedID", OleDbType.VarWChar, 255, "ApprovedID"));
			InsertCommand.Parameters.Add(new OleDbParameter("ApprovedDate", OleDbType.DBTimeStamp, 8, "ApprovedDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("ApprovedNotes", OleDbType.VarWChar, 255, "ApprovedNotes"));
			InsertCommand.Parameters.Add(new OleDbParameter("ClientApproved", OleDbType.Integer, 4, "ClientApproved"));
			InsertCommand.Parameters.Add(new OleDbParameter("ClientApprovedID", OleDbType.VarWChar, 255, "ClientApprovedID"));
			InsertCommand.Parameters.Add(new OleDbParameter("ClientApprovedDate", OleDbType.DBTimeStamp, 8, "ClientApprovedDate"));
			InsertCommand.Parameters.Add(new OleDbParameter("ClientApprovedNotes", OleDbType.VarWChar, 255, "ClientApprovedNotes"));
			InsertCommand.Parameters.Add(new OleDbParameter("CorrectionID", OleDbType.VarWChar, 255, "CorrectionID"));
			InsertCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
			InsertCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
			InsertCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
			// Created appears only in the insert, so once a row is first stored its creation time
			// is never rewritten.
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("Billed", OleDbType.Boolean, 1, "Billed"));
			InsertCommand.Parameters.Add(new OleDbParameter("Billable", OleDbType.Boolean, 1, "Billable"));
			InsertCommand.Parameters.Add(new OleDbParameter("QBExported", OleDbType.Integer, 4, "QBExported"));
			InsertCommand.Parameters.Add(new OleDbParameter("CostSalary", OleDbType.Currency, 8, "CostSalary"));
			InsertCommand.Parameters.Add(new OleDbParameter("CostClient", OleDbType.Currency, 8, "CostClient"));
			InsertCommand.Parameters.Add(new OleDbParameter("ClientRate", OleDbType.Currency, 8, "ClientRate"));
			InsertCommand.Parameters.Add(new OleDbParameter("SalaryRate", OleDbType.Currency, 8, "SalaryRate"));
			InsertCommand.Parameters.Add(new OleDbParameter("OvertimeDur", OleDbType.Integer, 4, "OvertimeDur"));
			InsertCommand.Parameters.Add(new OleDbParameter("OvertimeSummary", OleDbType.VarWChar, 255, "OvertimeSummary"));
			InsertCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
			InsertCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
			InsertCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
			InsertCommand.Parameters.Add(new OleDbParameter("PayType", OleDbType.Integer, 4, "PayType"));
			InsertCommand.Parameters.Add(new OleDbParameter("Skills", OleDbType.VarWChar, 255, "Skills"));
			InsertCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
			InsertCommand.Parameters.Add(new OleDbParameter("Location", OleDbType.VarWChar, 255, "Location"));
			InsertCommand.Parameters.Add(new OleDbParameter("Device", OleDbType.VarWChar, 255, "Device"));
			InsertCommand.Parameters.Add(new OleDbParameter("EntryType", OleDbType.Integer, 4, "EntryType"));
			InsertCommand.Parameters.Add(new OleDbParameter("StopType", OleDbType.Integer, 4, "StopType"));
			InsertCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
			InsertCommand.Parameters.Add(new OleDbParameter("QtyPassed", OleDbType.Double, 8, "QtyPassed"));
			InsertCommand.Parameters.Add(new OleDbParameter("Speed", OleDbType.Double, 8, "Speed"));
			InsertCommand.Parameters.Add(new OleDbParameter("AssemblyLineIDs", OleDbType.VarWChar, 1073741823, "AssemblyLineIDs"));
			InsertCommand.Parameters.Add(new OleDbParameter("RequiredScanFields", OleDbType.VarWChar, 1073741823, "RequiredScanFields"));
			InsertCommand.Parameters.Add(new OleDbParameter("RequiredScanValues", OleDbType.VarWChar, 1073741823, "RequiredScanValues"));
			InsertCommand.Parameters.Add(new OleDbParameter("SplitTimelogIDs", OleDbType.VarWChar, 1073741823, "SplitTimelogIDs"));
			// Fill names its result table "Table" by default. Mapping both "Table" and "Tasks" to
			// the DataSet table "Tasks" makes fills and updates land on the same table.
			DataAdapter.TableMappings.Add("Table", "Tasks");
			DataAdapter.TableMappings.Add("Tasks", "Tasks");
			// Extends the update command (flag false) and the insert command (flag true) for the
			// TIMELOG view type. Both calls run after the fixed parameters have already been
			// added.
			AddCustomColumns(UpdateCommand, ColumnSet.VIEW_TYPE.TIMELOG, false);
			AddCustomColumns(InsertCommand, ColumnSet.VIEW_TYPE.TIMELOG, true);
			// Deletes by GUID alone.
			DeleteCommand = new OleDbCommand("DELETE FROM Tasks WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}
		/// <summary>
		/// Gives base-class code a fresh TaskSet that shares this set's GlobalVars.
		/// </summary>
		protected override BaseDataSet CreateInstance()
		{
			return new TaskSet(GlobalVars);
		}
		/// <summary>
		/// Seeds a newly created row. StartTime and EndTime get the same current-time string and
		/// Duration is 0, so a new log starts with zero length. The values are assigned as strings
		/// and left for the DataColumns to convert to their own types.
		/// </summary>
		public override void InitRowEnd(ref DataRow NewRow)
		{
			string sNow = DateTime.Now.ToString();
			NewRow["StartTime"] = sNow;
			NewRow["EndTime"] = sNow;
			NewRow["Duration"] = "0";
			NewRow["Qty"] = "0";
			NewRow["Billable"] = "true";
			NewRow["Billed"] = "false";
			NewRow["Approved"] = "0";
			NewRow["PayType"] = "0";
			NewRow["ClientApproved"] = "0";
			NewRow["ClientRate"] = "0";
			NewRow["CostSalary"] = "0";
			NewRow["CostClient"] = "0";
			NewRow["EntryType"] = "0";
			NewRow["StopType"] = "0";
			NewRow["OvertimeDur"] = "0";
            // The user fields are filled only when someone is logged in. Otherwise UserID and
            // Username are left unset by this method.
            if (GlobalVars.UserLogin != null)
            {
			    NewRow["UserID"] = GlobalVars.UserLogin.sUserId;
			    NewRow["Username"] = GlobalVars.UserLogin.sUsername;
            }
		}
		/// <summary>
		/// Saves through the base first, so the follow-up rounding, actual-work and quantity-built
		/// calls run after the save.
		/// </summary>
		public override void Update()
		{
			base.Update();
			UpdateRoundingInThread();
			UpdateProjectTaskActualWorkInThread();
			UpdateProjectAndTaskQtyBuiltInThread();
		}
		/// <summary>
		/// Saves exactly as Update does, but skips the three follow-up calls that Update makes.
		/// </summary>
		public void UpdateWithoutThreads()
		{
			base.Update();
		}
		/// <summary>
		/// The test reads GetEndDate() from the set's current record, not a value from Row. When
		/// that end date falls before 1970, Row is styled in bold green text. The background is
		/// stored as a string holding the ARGB integer of the colour after Globals.SwapRedAndBlue
		/// has been applied.
		/// </summary>
		public override void SetRowRecordsetValues(DataRow Row)
		{
			if (GetEndDate().Year < 1970)
			{
				Row[BaseDataSet.COL_ROWFONTSTYLE] = FontStyle.Bold;
				Row[BaseDataSet.COL_ROWTEXTCOLOR] = Color.Green;
				Row[BaseDataSet.COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.LightGoldenrodYellow).ToArgb().ToString();
			}
		}
		/// <summary>
		/// A log with no stop time gets the running-timer image. Every other log gets the image set
		/// in the constructor.
		/// </summary>
		public override string GetImageName()
		{
			if (!HasStopTime())
			{
				return Images.TIMER_RUNNING_ENABLED;
			}
			return sImageName;
		}
		/// <summary>
		/// Returns "No employee" both when the log has no user id and when that id resolves to no
		/// user. Otherwise the name comes from the user's QuickBooks settings.
		/// </summary>
		public override string GetQbEmployeeName()
		{
			string UserId = GetUserId();
			if (string.IsNullOrEmpty(UserId))
			{
				return "No employee";
			}
			UserSet User = GetUserSet(UserId, false);
			if (User == null)
			{
				return "No employee";
			}
			return User.GetQuickBooksEmployeeName(true);
		}
		/// <summary>
		/// Because GetQbEmployeeName returns "No employee" for a missing user, this returns true in
		/// that case too. It is false only when the user's QuickBooks name itself comes back empty.
		/// </summary>
		public bool HasQbEmployee()
		{
			return !string.IsNullOrEmpty(GetQbEmployeeName());
		}
		/// <summary>
		/// Returns false when there is no user id or no matching user. Otherwise it defers to that
		/// user's QuickBooks include setting.
		/// </summary>
		public bool IncludeQbEmployee()
		{
			string UserId = GetUserId();
			if (string.IsNullOrEmpty(UserId))
			{
				return false;
			}
			UserSet User = GetUserSet(UserId, false);
			if (User == null)
			{
				return false;
			}
			return User.GetQuickBooksIncludeEmployee();
		}
		/// <summary>
		/// A project takes precedence over a client. For example, a log with both a ProjectID and a
		/// ClientID yields the project name. The result is an empty string when neither id is set.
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
		/// Uses the same precedence test as GetQbCustomerJobName. It is true whenever that method
		/// would look up a project or client name.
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
		/// Falls back to the UserText3 column when the log's project gives no portfolio name,
		/// including when there is no project at all.
		/// </summary>
		public string GetQbClassName()
		{
			string ClassName = GetPortfolioName();
			if (string.IsNullOrEmpty(ClassName))
			{
				ClassName = GetValue("UserText3");
			}
			return ClassName;
		}
		/// <summary>
		/// Passes true to GetUserSet, unlike the other user lookups in this set. Falls back to
		/// UserText2 both when no user is found and when the user's payroll type is empty.
		/// </summary>
		public string GetQbPayrollItem()
		{
			UserSet User = GetUserSet(GetUserId(), true);
			if (User == null)
			{
				return GetValue("UserText2");
			}
			string s = User.GetPayrollType();
			if (string.IsNullOrEmpty(s))
			{
				s = GetValue("UserText2");
			}
			return s;
		}
		public bool IsQbEmployeeContractor()
		{
			string UserId = GetUserId();
			if (string.IsNullOrEmpty(UserId))
			{
				return false;
			}
			UserSet User = GetUserSet(UserId, false);
			if (User == null)
			{
				return false;
			}
			return User.IsContractor();
		}
		/// <summary>
		/// Unlike GetQbPayrollItem, this has no UserText2 fallback. It returns an empty string when
		/// there is no user id or no matching user.
		/// </summary>
		public string GetPayrollType()
		{
			string UserId = GetUserId();
			if (string.IsNullOrEmpty(UserId))
			{
				return "";
			}
			UserSet User = GetUserSet(UserId, false);
			if (User == null)
			{
				return "";
			}
			return User.GetPayrollType();
		}
		/// <summary>
		/// Reads ProjectID straight from the record and passes it on even when it is empty. Returns
		/// an empty string when no project set is returned.
		/// </summary>
		public string GetPortfolioName()
		{
			string ProjectId = GetValue("ProjectID");
			ProjectSet Project = GetProjectSet(ProjectId, false);
			if (Project == null)
			{
				return "";
			}
			return Project.GetPortfolioName();
		}
		/// <summary>
		/// ProjectID and ProjectTaskID are read before base.DeleteRecord, so the ids are already in
		/// hand for the recalculations that follow the delete. Each recalculation uses its own
		/// newly created set: task actual work, then project start and finish, then quantity built
		/// for the task and for the project. Each retrying call is given a count of 10.
		/// </summary>
		public override void DeleteRecord()
		{
			GetGUID();
			string sProjId = GetValue("ProjectID");
			string sProjTaskId = GetValue("ProjectTaskID");
			base.DeleteRecord();
			ProjectTaskSet ProjTaskSet = new ProjectTaskSet(GlobalVars);
			ProjTaskSet.CheckUpdateActualWorkFromTimeLogsWithRetries(sProjTaskId, 10);
			ProjectSet ProjSet = new ProjectSet(GlobalVars);
			ProjSet.QueryUpdateProjectStartFinish(sProjId);
			ProjectTaskSet ProjTaskSet2 = new ProjectTaskSet(GlobalVars);
			ProjTaskSet2.CheckUpdateQtyBuiltFromTimelogsWithRetries(sProjTaskId, 10);
			ProjectSet ProjSet2 = new ProjectSet(GlobalVars);
			ProjSet2.CheckUpdateQtyBuiltFromTimelogsWithRetries(sProjId, 10);
		}
		/// <summary>
		/// The value for the current record is its duration, as returned by GetDuration.
		/// </summary>
		public override double GetValue()
		{
			return GetDuration();
		}
		/// <summary>
		/// Converts the row's Duration to hours, matching the "Hours" value label. Duration is
		/// divided by 3600.0, so the result keeps its fraction: for example, 5400 becomes 1.5.
		/// </summary>
		public override double GetValue(DataRow Row)
		{
			return (long)Globals.StringToLong(Row["Duration"]) / 3600.0;
		}
	}
}
