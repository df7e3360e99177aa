/*
 * Binds the Projects table to an OleDb data adapter on top of BaseDataSet. The constructor fills
 * in the base-class settings (table, name column, display text, date columns, admin right) and
 * builds the select, update, insert and delete commands. Because OleDb binds parameters by
 * position and not by name, each command's parameters are added in the same order as the `?` marks
 * in its SQL. FromRow wraps one existing row in a new set, CreateInstance builds a fresh set, and
 * GetReservedKeywordCheckFields names the columns subject to the reserved-keyword check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;


namespace cysafen
{
public partial class ProjectSet : BaseDataSet
{
    /// <summary>
    /// Both prefixes end in a colon. They are public so that other code can build or match the same
    /// tagged strings.
    /// </summary>
    public const string PORTIDLISTPREFIX = "PORT:";
    public const string ASSYIDLISTPREFIX = "ASSY:";

    /// <summary>
    /// These are display labels. The BillingType column itself is bound below as an Integer
    /// parameter, so this text is not what the shown commands write to it. Four of the billing
    /// labels have exactly the same text as salary labels (BYUSER, BYCATG, BYPROJ, BYROLE), so a
    /// label alone cannot tell billing from salary.
    /// </summary>
    public const string BILLING_BYUSER = "By user rates (Override by project)";
    public const string BILLING_BYCATG = "By category rates (Override by project)";
    public const string BILLING_BYPROJ = "By project rates";
    public const string BILLING_BYROLE = "By role rates";
    public const string BILLING_BYOPTY = "By option year rates";

    /// <summary>
    /// All three SALARY_BYU* labels begin with "By user rates". A prefix test such as StartsWith
    /// would match every one of them, so only an exact comparison tells them apart.
    /// </summary>
    public const string SALARY_BYUNRD = "By user rates";
    public const string SALARY_BYUDEF = "By user rates (Default)";
    public const string SALARY_BYUSER = "By user rates (Override by project)";
    public const string SALARY_BYCATG = "By category rates (Override by project)";
    public const string SALARY_BYPROJ = "By project rates";
    public const string SALARY_BYROLE = "By role rates";

    /// <summary>
    /// This is label text for a row that stands for no project. Nothing in this class writes it to
    /// the database.
    /// </summary>
    public const string NO_PROJECT_ROW_NAME = "No Project";
    /// <summary>
    /// This starts at the default DateTime value (DateTime.MinValue) and keeps it until code
    /// elsewhere assigns it. Nothing in this class reads or sets it.
    /// </summary>
    protected DateTime GanttComputedStartDate = new DateTime();




	/// <summary>
	/// Builds a one-row ProjectSet whose only table has SchemaOnly's structure and a copy of Row.
	/// It returns null when the row could not be imported, so callers must check for null. The new
	/// set goes through the full constructor, so it already has the adapter commands and can save
	/// the copied row.
	/// </summary>
	public static ProjectSet FromRow(GlobalVars gv, DataTable SchemaOnly, DataRow Row)
	{
		ProjectSet ps = new ProjectSet(gv);
		// Removes any table the new set starts with, so the cloned table added below is the only
		// one in Tables.
		ps.Tables.Clear();
		
		// Clone copies columns and constraints but no rows. ImportRow then copies Row's values and
		// RowState, so the adapter treats a Modified row as an update and an Added row as an
		// insert.
		DataTable tbl = SchemaOnly.Clone();
		tbl.ImportRow(Row);
		// ImportRow adds nothing for some rows, for example a detached one. The table then stays
		// empty, and null is returned instead of an empty set.
		if (tbl.Rows.Count == 0) return null;
	    
		ps.Tables.Add(tbl);
		return ps;
	} // FromRow()



    /// <summary>
    /// All commands below share the base class's Connection. The order of the calls inside each
    /// command block matters: parameters must be added in placeholder order.
    /// </summary>
    public ProjectSet(GlobalVars gv)
        : base(gv)
    {
        // These settings are read by BaseDataSet. The table name and the bracketed name column
        // must match the SQL text below, which targets Projects and its Name column.
        sDbTable = "Projects";
        sDbNameColumn = "[Name]";
        bEnsureUniqueName = true;

        // information for UI functions
        sImageName = (Images.RECORD_PROJECT_ENABLED);
        // Singular, plural and description text for the user interface. They have no effect on the
        // SQL.
        sDisplayName = "Project";
        sDisplayNamePlural = "Projects";
        sDisplayDesc = "Job or work order to be completed";
        sDbOrderBy = "Projects.[Name]";
        sAllItems = "All projects";
        // This is the same view type passed to AddCustomColumns for the update and insert commands
        // further down.
        nCustomColumnType = ColumnSet.VIEW_TYPE.PROJECTS;
        sValueLabel = "Revenue";
        sValueFormat = "c";
        // These point at the same StartDate and FinishDate columns that the update and insert
        // commands write as DBTimeStamp parameters.
        sDbStartColumn = "StartDate";
        sDbEndColumn = "FinishDate";

        // Project property actions need admin status, checked through the UR_ADMIN_OBJECTS right.
        bUIActionPropertiesRequiresAdmin = true;
        nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_OBJECTS;

        // The select loads every project, sorted by Name, and gives up after 30 seconds. It has no
        // WHERE clause, so a fill loads the whole table.
        SelectCommand = new OleDbCommand("SELECT * FROM Projects ORDER BY Name", Connection);
        SelectCommand.CommandTimeout = 30;
        DataAdapter.SelectCommand = SelectCommand;


        // Generate the UpdateCommand
        UpdateCommand = new OleDbCommand("UPDATE Projects SET "+"M"+
            "odified = ?, Name = ?, Description = ?, ProjectTypeID = ?, ClientID = ?, Active = ?, MSProjectFile = ?, Timesheet = ?, CanLogTime = ?, AllowAiUpdates = ?, MileageRate = ?, Integrate = ?, PSServer = ?, PSDatabase = ?, PSDbo = ?, PSUser = ?, PSPassword = ?, PSUniqueID = ?, PSWindowNTAuth = ?, DeferUpdate = ?, LastUpdate = ?, "+"B"+
            "illingType = ?, BillingRate = ?, SalaryRate = ?, ProjectCode = ?, ManagerID = ?, DepartmentID = ?, Status = ?, Priority = ?, StartDate = ?, FinishDate = ?, LaunchDate = ?, DeliveryDate = ?, QuotedDuration = ?, QuotedDate = ?, QuotedCost = ?, EstExpenses = ?, Qty = ?, QtyBuilt = ?, Extra = ?, CurrencyID = ?, CurrencyCode = ?, CurrencySym = ?, TaskPercWarn = ?, TaskPercError = ?, FixedFee = ?, WinPerc = ?, WonStatus = ?, Folder = ?, Attachments = ?, History = ?, PO = ?, ScopePerc = ?, QualityPerc = ?, Color = ?, AssemblyLineIDs = ?, ExternalID = ?, CanLogTimeScriptID = ?, BarcodeScanMsg = ?, AutoSchedule = ?, UserText1 = ?, UserText2 = ?, UserText3 = ? REPL_COL_EQ_QUEST WHERE (GUID = ?)",
            Connection);
        // The 64 update parameters run from Modified to UserText3 in exactly the order of the SET
        // list, with GUID last. Inserting, removing or reordering a column in the SQL without
        // doing the same here shifts every later value into the wrong column, because OleDb binds
        // by position. Each parameter's last argument is the source DataRow column it reads from
        // during the adapter's update.
        UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("ProjectTypeID", OleDbType.VarWChar, 255, "ProjectTypeID"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("ClientID", OleDbType.VarWChar, 255, "ClientID"));
		    // Active is the only Boolean parameter. Similar on/off fields such as Timesheet and
		    // CanLogTime are sent as 4-byte Integers.
		    UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Boolean, 1, "Active"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("MSProjectFile", OleDbType.VarWChar, 255, "MSProjectFile"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("Timesheet", OleDbType.Integer, 4, "Timesheet"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("CanLogTime", OleDbType.Integer, 4, "CanLogTime"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("AllowAiUpdates", OleDbType.Integer, 4, "AllowAiUpdates"));
		    // Money fields (MileageRate, BillingRate, SalaryRate, QuotedCost, EstExpenses) use
		    // OleDbType.Currency. Qty and QtyBuilt use Double.
		    UpdateCommand.Parameters.Add(new OleDbParameter("MileageRate", OleDbType.Currency, 8, "MileageRate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("Integrate", OleDbType.Integer, 4, "Integrate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("PSServer", OleDbType.VarWChar, 255, "PSServer"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("PSDatabase", OleDbType.VarWChar, 255, "PSDatabase"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("PSDbo", OleDbType.VarWChar, 255, "PSDbo"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("PSUser", OleDbType.VarWChar, 255, "PSUser"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("PSPassword", OleDbType.VarWChar, 255, "PSPassword"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("PSUniqueID", OleDbType.Integer, 4, "PSUniqueID"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("PSWindowNTAuth", OleDbType.Integer, 4, "PSWindowNTAuth"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("DeferUpdate", OleDbType.Integer, 4, "DeferUpdate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("LastUpdate", OleDbType.DBTimeStamp, 8, "LastUpdate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("BillingType", OleDbType.Integer, 4, "BillingType"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("BillingRate", OleDbType.Currency, 8, "BillingRate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("SalaryRate", OleDbType.Currency, 8, "SalaryRate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("ProjectCode", OleDbType.VarWChar, 255, "ProjectCode"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("ManagerID", OleDbType.VarWChar, 255, "ManagerID"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("DepartmentID", OleDbType.VarWChar, 255, "DepartmentID"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("Priority", OleDbType.VarWChar, 255, "Priority"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("FinishDate", OleDbType.DBTimeStamp, 8, "FinishDate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("LaunchDate", OleDbType.DBTimeStamp, 8, "LaunchDate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("DeliveryDate", OleDbType.DBTimeStamp, 8, "DeliveryDate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("QuotedDuration", OleDbType.Integer, 4, "QuotedDuration"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("QuotedDate", OleDbType.DBTimeStamp, 8, "QuotedDate"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("QuotedCost", OleDbType.Currency, 8, "QuotedCost"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("EstExpenses", OleDbType.Currency, 8, "EstExpenses"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("QtyBuilt", OleDbType.Double, 8, "QtyBuilt"));
		    // 1073741823 is 2^30−1. It is the size given to the five long-text columns (Extra,
		    // Attachments, History, AssemblyLineIDs, BarcodeScanMsg), while ordinary text columns
		    // use 255.
		    UpdateCommand.Parameters.Add(new OleDbParameter("Extra", OleDbType.VarWChar, 1073741823, "Extra"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
		    // CurrencyCode and CurrencySym are the only text parameters limited to 10 characters.
		    UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("TaskPercWarn", OleDbType.Integer, 4, "TaskPercWarn"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("TaskPercError", OleDbType.Integer, 4, "TaskPercError"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("FixedFee", OleDbType.Integer, 4, "FixedFee"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("WinPerc", OleDbType.Integer, 4, "WinPerc"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("WonStatus", OleDbType.Integer, 4, "WonStatus"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));
		    UpdateCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
		    UpdateCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("PO", OleDbType.VarWChar, 255, "PO"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("ScopePerc", OleDbType.Integer, 4, "ScopePerc"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("QualityPerc", OleDbType.Integer, 4, "QualityPerc"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("Color", OleDbType.Integer, 4, "Color"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("AssemblyLineIDs", OleDbType.VarWChar, 1073741823, "AssemblyLineIDs"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("ExternalID", OleDbType.VarWChar, 255, "ExternalID"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("CanLogTimeScriptID", OleDbType.VarWChar, 255, "CanLogTimeScriptID"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("BarcodeScanMsg", OleDbType.VarWChar, 1073741823, "BarcodeScanMsg"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("AutoSchedule", OleDbType.Integer, 4, "AutoSchedule"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
		    UpdateCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
		    // GUID is added after every SET parameter because its placeholder sits in the WHERE
		    // clause, after all the SET placeholders. The update never changes GUID or Created.
		    UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

        // Generate the InsertCommand
        InsertCommand = new OleDbCommand("INSERT INTO Projects ([GUID], [Created], [Modified], [Name], [Description], [ProjectTypeID"+"]"+", [ClientID], [Active], [MSProjectFile], [Timesheet], [CanLogTime], [AllowAiUpdates], [MileageRate], [Integrate], [PSServer], [PSDatabase], [PSDbo], [PSUser], [PSPassword], [PSUniqueID"+"]"+", [PSWindowNTAuth], [DeferUpdate], [LastUpdate], ["+"B"+
            "illingType], [BillingRate], [SalaryRate], [ProjectCode], [ManagerID], [DepartmentID], [Status], [Priority], [StartDate], [FinishDate], [LaunchDate], [DeliveryDate], [QuotedDuration], [QuotedDate], [QuotedCost], [EstExpenses], [Qty], [QtyBuilt], [Extra], [CurrencyID], [CurrencyCode], [CurrencySym], [TaskPercWarn], [TaskPercError], [FixedFee], [WinPerc], [WonStatus], [Folder], [Attachments], [History], [PO], [ScopePerc], [QualityPerc"+"]"+", [Color], [AssemblyLineIDs], [ExternalID"+"]"+", [CanLogTimeScriptID], [BarcodeScanMsg], [AutoSchedule], [UserText1], [UserText2], [UserText3] REPL_COL_NAME) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ? REPL_QUEST_LIST)",
            Connection);
        // The 65 insert parameters follow the column list: GUID, then Created, then the same 63
        // columns as the update's SET list in the same order. Created is written only here, so a
        // row's creation time is set once on insert and never touched by an update.
        InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
		    InsertCommand.Parameters.Add(new OleDbParameter("ProjectTypeID", OleDbType.VarWChar, 255, "ProjectTypeID"));
		    InsertCommand.Parameters.Add(new OleDbParameter("ClientID", OleDbType.VarWChar, 255, "ClientID"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Boolean, 1, "Active"));
		    InsertCommand.Parameters.Add(new OleDbParameter("MSProjectFile", OleDbType.VarWChar, 255, "MSProjectFile"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Timesheet", OleDbType.Integer, 4, "Timesheet"));
		    InsertCommand.Parameters.Add(new OleDbParameter("CanLogTime", OleDbType.Integer, 4, "CanLogTime"));
		    InsertCommand.Parameters.Add(new OleDbParameter("AllowAiUpdates", OleDbType.Integer, 4, "AllowAiUpdates"));
		    InsertCommand.Parameters.Add(new OleDbParameter("MileageRate", OleDbType.Currency, 8, "MileageRate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Integrate", OleDbType.Integer, 4, "Integrate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("PSServer", OleDbType.VarWChar, 255, "PSServer"));
		    InsertCommand.Parameters.Add(new OleDbParameter("PSDatabase", OleDbType.VarWChar, 255, "PSDatabase"));
		    InsertCommand.Parameters.Add(new OleDbParameter("PSDbo", OleDbType.VarWChar, 255, "PSDbo"));
		    InsertCommand.Parameters.Add(new OleDbParameter("PSUser", OleDbType.VarWChar, 255, "PSUser"));
		    InsertCommand.Parameters.Add(new OleDbParameter("PSPassword", OleDbType.VarWChar, 255, "PSPassword"));
		    InsertCommand.Parameters.Add(new OleDbParameter("PSUniqueID", OleDbType.Integer, 4, "PSUniqueID"));
		    InsertCommand.Parameters.Add(new OleDbParameter("PSWindowNTAuth", OleDbType.Integer, 4, "PSWindowNTAuth"));
		    InsertCommand.Parameters.Add(new OleDbParameter("DeferUpdate", OleDbType.Integer, 4, "DeferUpdate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("LastUpdate", OleDbType.DBTimeStamp, 8, "LastUpdate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("BillingType", OleDbType.Integer, 4, "BillingType"));
		    InsertCommand.Parameters.Add(new OleDbParameter("BillingRate", OleDbType.Currency, 8, "BillingRate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("SalaryRate", OleDbType.Currency, 8, "SalaryRate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("ProjectCode", OleDbType.VarWChar, 255, "ProjectCode"));
		    InsertCommand.Parameters.Add(new OleDbParameter("ManagerID", OleDbType.VarWChar, 255, "ManagerID"));
		    InsertCommand.Parameters.Add(new OleDbParameter("DepartmentID", OleDbType.VarWChar, 255, "DepartmentID"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Priority", OleDbType.VarWChar, 255, "Priority"));
		    InsertCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("FinishDate", OleDbType.DBTimeStamp, 8, "FinishDate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("LaunchDate", OleDbType.DBTimeStamp, 8, "LaunchDate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("DeliveryDate", OleDbType.DBTimeStamp, 8, "DeliveryDate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("QuotedDuration", OleDbType.Integer, 4, "QuotedDuration"));
		    InsertCommand.Parameters.Add(new OleDbParameter("QuotedDate", OleDbType.DBTimeStamp, 8, "QuotedDate"));
		    InsertCommand.Parameters.Add(new OleDbParameter("QuotedCost", OleDbType.Currency, 8, "QuotedCost"));
		    InsertCommand.Parameters.Add(new OleDbParameter("EstExpenses", OleDbType.Currency, 8, "EstExpenses"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
		    InsertCommand.Parameters.Add(new OleDbParameter("QtyBuilt", OleDbType.Double, 8, "QtyBuilt"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Extra", OleDbType.VarWChar, 1073741823, "Extra"));
		    InsertCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
		    InsertCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
		    InsertCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
		    InsertCommand.Parameters.Add(new OleDbParameter("TaskPercWarn", OleDbType.Integer, 4, "TaskPercWarn"));
		    InsertCommand.Parameters.Add(new OleDbParameter("TaskPercError", OleDbType.Integer, 4, "TaskPercError"));
		    InsertCommand.Parameters.Add(new OleDbParameter("FixedFee", OleDbType.Integer, 4, "FixedFee"));
		    InsertCommand.Parameters.Add(new OleDbParameter("WinPerc", OleDbType.Integer, 4, "WinPerc"));
		    InsertCommand.Parameters.Add(new OleDbParameter("WonStatus", OleDbType.Integer, 4, "WonStatus"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));
		    // The Attachments parameter takes its parameter name and source column from
		    // COL_ATTACHMENTS, while the SQL text names the column [Attachments] directly.
		    InsertCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
		    InsertCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
		    InsertCommand.Parameters.Add(new OleDbParameter("PO", OleDbType.VarWChar, 255, "PO"));
		    InsertCommand.Parameters.Add(new OleDbParameter("ScopePerc", OleDbType.Integer, 4, "ScopePerc"));
		    InsertCommand.Parameters.Add(new OleDbParameter("QualityPerc", OleDbType.Integer, 4, "QualityPerc"));
		    InsertCommand.Parameters.Add(new OleDbParameter("Color", OleDbType.Integer, 4, "Color"));
		    InsertCommand.Parameters.Add(new OleDbParameter("AssemblyLineIDs", OleDbType.VarWChar, 1073741823, "AssemblyLineIDs"));
		    InsertCommand.Parameters.Add(new OleDbParameter("ExternalID", OleDbType.VarWChar, 255, "ExternalID"));
		    InsertCommand.Parameters.Add(new OleDbParameter("CanLogTimeScriptID", OleDbType.VarWChar, 255, "CanLogTimeScriptID"));
		    InsertCommand.Parameters.Add(new OleDbParameter("BarcodeScanMsg", OleDbType.VarWChar, 1073741823, "BarcodeScanMsg"));
		    InsertCommand.Parameters.Add(new OleDbParameter("AutoSchedule", OleDbType.Integer, 4, "AutoSchedule"));
		    InsertCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
		    InsertCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
		    InsertCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
        
        // Add custom columns to the update and insert commands
        AddCustomColumns(UpdateCommand, ColumnSet.VIEW_TYPE.PROJECTS, false);
		    // Both commands get the same view type as nCustomColumnType. The two calls differ only
		    // in the final flag: false for the update command, true for the insert command.
		    AddCustomColumns(InsertCommand, ColumnSet.VIEW_TYPE.PROJECTS, true);

        // Generate the DeleteCommand
        DeleteCommand = new OleDbCommand("DELETE FROM Projects WHERE ([GUID] = ?)", Connection);
        // Delete matches rows only on GUID, with a single positional parameter read from the row's
        // GUID column.
        DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

        // table mappings
        DataAdapter.SelectCommand = SelectCommand;
        // With these assigned, DbDataAdapter.Update sends Modified rows through UpdateCommand,
        // Added rows through InsertCommand and Deleted rows through DeleteCommand.
        DataAdapter.UpdateCommand = UpdateCommand;
        DataAdapter.InsertCommand = InsertCommand;
        DataAdapter.DeleteCommand = DeleteCommand;

    } // constructor

    /// <summary>
    /// Goes through the full constructor with the same GlobalVars. The new instance therefore
    /// builds its own set of commands instead of sharing this one's.
    /// </summary>
    protected override BaseDataSet CreateInstance()
    {
        return new ProjectSet(GlobalVars);
    }//CreateInstance()

    /// <summary>
    /// Name and ProjectCode are the two columns named for the reserved-keyword check. A new list is
    /// returned on each call, so a caller can change it without affecting later calls.
    /// </summary>
    protected override List<string> GetReservedKeywordCheckFields()
    {
        return new List<string> { "Name", "ProjectCode" };
    }
}
} //namespace cysafen
