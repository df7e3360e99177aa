/*
 * Sets up the project-task data set on top of BaseDataSet. The constructor fills in the table
 * name, display text and UI rights, then builds the OLE DB select, update, insert and delete
 * commands for the ProjectTasks table and attaches the three write commands to the shared
 * DataAdapter. OLE DB binds `?` placeholders by position, not by name, so each command's
 * parameters must be added in the same order as the columns in its own SQL text. Each parameter's
 * source column tells the adapter which DataRow field feeds it, and updates and deletes find their
 * row by GUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.OleDb;
using Microsoft.Win32;

namespace cysafen
{
    public partial class ProjectTaskSet : BaseDataSet
    {

        /// <summary>
        /// Starts empty for every instance. It is a non-generic ArrayList, so its items come back
        /// as object and must be cast by whoever reads them.
        /// </summary>
        public ArrayList ContributingTasks = new ArrayList();
        /// <summary>
        /// Starts as an empty string rather than null, so string operations on it need no null
        /// check before it is first assigned.
        /// </summary>
        private string sModifiedByUserId = "";

        /// <summary>
        /// Constructs a new project task data set for managing the set of 
        /// project task data.
        /// </summary>
        public ProjectTaskSet(GlobalVars gv) : base(gv)
        {
            // Defaults...
            sDbTable = "ProjectTasks";
            // The brackets quote the identifier for the database, which keeps this usable wherever
            // a raw column name is spliced into SQL text.
            sDbNameColumn = "[Name]";
            // The enabled-record image constant that is used when rows of this set are shown.
            sImageName = Images.RECORD_PROJECTTASK_ENABLED;
            // Singular and plural labels are kept separately so UI text can choose by count
            // instead of appending an "s".
            sDisplayName = "Project task";
            sDisplayNamePlural = "Project tasks";
            // Short description of the record type for display.
            sDisplayDesc = "Work to be performed under a project or job";

            // Defaults for use in the UI
            nCustomColumnType = ColumnSet.VIEW_TYPE.PROJASK;
            // The admin-only flag is switched off and a specific user right is named instead, so
            // the properties action is tied to that right rather than to admin status.
            bUIActionPropertiesRequiresAdmin = false;
            nUIActionPropertiesRequiresRight = cysafen.UserSet.UR_VIEW_PT;

            // The list is assigned outright, which replaces any value the base constructor left in
            // place rather than adding to it.
            InterestedTypes = new List<System.Type> { typeof(TaskSet), typeof(ProjectSet), typeof(UserSet), typeof(ClientSet), typeof(SubprojectSet) };

            // DATA ADAPTER

            // Select
            SelectCommand = new OleDbCommand("SELECT * FROM ProjectTasks ORDER BY [Name]", this.Connection);
            // Thirty seconds is also the OleDbCommand default. A very large ProjectTasks table
            // that needs longer to load would raise a timeout unless this value is increased. The
            // ORDER BY [Name] above means rows come back already sorted by name.
            SelectCommand.CommandTimeout = 30; // seconds

            // Update
            UpdateCommand = new OleDbCommand("UPDATE ProjectTasks SET Modified = ?, ID = ?, [Order] = ?, Name = ?, Description = ?, ClientID = ?, ProjectID = ?, SubsystemID = ?, CategoryID = ?, OwnerID = ?, UserIDs = ?, GroupIDs = ?, Usernames = ?, AssignedByID = ?, Resources = ?, StartDate = ?, FinishDate = ?, DueDate = ?, CompletedDate = ?, Duration = ?, RemainingDuration = ?, ActualWork = ?, CalendarDuration = ?, CalcStartDate = ?, CalcFinishDate = ?, CalcDueDate = ?, MSTaskID = ?, MSTaskGuid = ?, YTDActual = ?, Completed = ?, Status = ?, Priority = ?, PercentComplete = ?, QuickTask = ?, Billable = ?, Qty = ?, QtyBuilt = ?, UnitDuration = ?, Attachments = ?, History = ?, Skills = ?, UserText1 = ?, UserText2 = ?, UserText3 = ?, CostSalary = ?, CostClient = ?, CostSalaryActual = ?, CostClientActual = ?, CostSalaryRemain = ?, CostClientRemain = ?, QuotedDuration = ?, QuotedCost = ?, MaterialCost = ?, ActualMaterialCost = ?, RemainMaterialCost = ?, ClientRate = ?, SalaryRate = ?, CurrencyID = ?, CurrencyCode = ?, CurrencySym = ?, Successors = ?, Predecessors = ?, AssignPerc = ?, TaskPercWarn = ?, TaskPercError = ?, Color = ?, ForumID = ?, PayType = ?, ExternalID = ?, CanLogTimeScriptID = ?, BarcodeScanMsg = ? REPL_COL_EQ_QUEST WHERE (GUID = ?)", Connection);
            // Parameters are added in the order Modified, ID, Order, Name, and so on, which is
            // exactly the SET order in the SQL above. Inserting or moving one line here without
            // making the same change in the SQL shifts every later value into the wrong column.
            // For fixed-size types such as DBTimeStamp the size argument is ignored, and the
            // provider uses the type's own width.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ID", OleDbType.VarWChar, 255, "ID"));
            // The column is named Order, so the SQL text writes it as [Order] because ORDER is a
            // reserved word. The parameter name and source column stay unbracketed.
            UpdateCommand.Parameters.Add(new OleDbParameter("Order", OleDbType.Integer, 4, "Order"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            // 1073741823 is 2^30 − 1, the largest long-text length. It is used for free-text
            // fields such as Description, UserIDs, History, Successors and BarcodeScanMsg, while
            // short fields are capped at 255 characters.
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ClientID", OleDbType.VarWChar, 255, "ClientID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar, 255, "ProjectID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SubsystemID", OleDbType.VarWChar, 255, "SubsystemID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OwnerID", OleDbType.VarWChar, 255, "OwnerID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserIDs", OleDbType.VarWChar, 1073741823, "UserIDs"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GroupIDs", OleDbType.VarWChar, 1073741823, "GroupIDs"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Usernames", OleDbType.VarWChar, 1073741823, "Usernames"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AssignedByID", OleDbType.VarWChar, 255, "AssignedByID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Resources", OleDbType.VarWChar, 255, "Resources"));
            UpdateCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FinishDate", OleDbType.DBTimeStamp, 8, "FinishDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DueDate", OleDbType.DBTimeStamp, 8, "DueDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CompletedDate", OleDbType.DBTimeStamp, 8, "CompletedDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Duration", OleDbType.Integer, 4, "Duration"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RemainingDuration", OleDbType.Integer, 4, "RemainingDuration"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActualWork", OleDbType.Integer, 4, "ActualWork"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CalendarDuration", OleDbType.Integer, 4, "CalendarDuration"));
            // CalcStartDate, CalcFinishDate and CalcDueDate are bound as 4-byte integers, not
            // timestamps, so the matching DataRow columns must hold integer values for the update
            // to succeed.
            UpdateCommand.Parameters.Add(new OleDbParameter("CalcStartDate", OleDbType.Integer, 4, "CalcStartDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CalcFinishDate", OleDbType.Integer, 4, "CalcFinishDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CalcDueDate", OleDbType.Integer, 4, "CalcDueDate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MSTaskID", OleDbType.Integer, 4, "MSTaskID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MSTaskGuid", OleDbType.VarWChar, 255, "MSTaskGuid"));
            UpdateCommand.Parameters.Add(new OleDbParameter("YTDActual", OleDbType.Integer, 4, "YTDActual"));
            // Completed, QuickTask and Billable are also sent as 4-byte integers, so the row
            // columns must hold integers and not booleans.
            UpdateCommand.Parameters.Add(new OleDbParameter("Completed", OleDbType.Integer, 4, "Completed"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Priority", OleDbType.VarWChar, 255, "Priority"));
            UpdateCommand.Parameters.Add(new OleDbParameter("PercentComplete", OleDbType.Integer, 4, "PercentComplete"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QuickTask", OleDbType.Integer, 4, "QuickTask"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Billable", OleDbType.Integer, 4, "Billable"));
            // Qty and QtyBuilt are the only double-precision parameters, so fractional quantities
            // such as 2.5 are kept exactly as given.
            UpdateCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QtyBuilt", OleDbType.Double, 8, "QtyBuilt"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UnitDuration", OleDbType.Integer, 4, "UnitDuration"));
            // The parameter name and source column come from the COL_ATTACHMENTS constant rather
            // than a literal. The SQL text names the column Attachments directly, so the two must
            // keep referring to the same field.
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
            UpdateCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Skills", OleDbType.VarWChar, 255, "Skills"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
            // Cost and rate fields use the OLE DB Currency type, a fixed-point money value. This
            // avoids the rounding that a double would add when amounts are summed.
            UpdateCommand.Parameters.Add(new OleDbParameter("CostSalary", OleDbType.Currency, 8, "CostSalary"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CostClient", OleDbType.Currency, 8, "CostClient"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CostSalaryActual", OleDbType.Currency, 8, "CostSalaryActual"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CostClientActual", OleDbType.Currency, 8, "CostClientActual"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CostSalaryRemain", OleDbType.Currency, 8, "CostSalaryRemain"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CostClientRemain", OleDbType.Currency, 8, "CostClientRemain"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QuotedDuration", OleDbType.Integer, 4, "QuotedDuration"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QuotedCost", OleDbType.Currency, 8, "QuotedCost"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MaterialCost", OleDbType.Currency, 8, "MaterialCost"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActualMaterialCost", OleDbType.Currency, 8, "ActualMaterialCost"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RemainMaterialCost", OleDbType.Currency, 8, "RemainMaterialCost"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ClientRate", OleDbType.Currency, 8, "ClientRate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SalaryRate", OleDbType.Currency, 8, "SalaryRate"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
            // CurrencyCode and CurrencySym are capped at 10 characters, much shorter than the 255
            // used for the other short text fields.
            UpdateCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Successors", OleDbType.VarWChar, 1073741823, "Successors"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Predecessors", OleDbType.VarWChar, 1073741823, "Predecessors"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AssignPerc", OleDbType.VarWChar, 1073741823, "AssignPerc"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TaskPercWarn", OleDbType.Integer, 4, "TaskPercWarn"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TaskPercError", OleDbType.Integer, 4, "TaskPercError"));
            // In this UPDATE the order is Color, ForumID, PayType, matching the SET list. The
            // INSERT below puts ForumID and PayType before Color, so lines cannot be copied
            // between the two commands without reordering them.
            UpdateCommand.Parameters.Add(new OleDbParameter("Color", OleDbType.Integer, 4, "Color"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ForumID", OleDbType.VarWChar, 255, "ForumID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("PayType", OleDbType.Integer, 4, "PayType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ExternalID", OleDbType.VarWChar, 255, "ExternalID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CanLogTimeScriptID", OleDbType.VarWChar, 255, "CanLogTimeScriptID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("BarcodeScanMsg", OleDbType.VarWChar, 1073741823, "BarcodeScanMsg"));
            // GUID is added last because its placeholder is the one in the WHERE clause, which
            // comes after every SET placeholder. The GUID value itself is never changed by this
            // statement, because it only selects the row.
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Insert
            InsertCommand = new OleDbCommand("INSERT INTO ProjectTasks ([GUID], [Created], [Modified], [ID], [Order], [Name], [Description], [ClientID], [ProjectID], [SubsystemID], [CategoryID], [OwnerID], [UserIDs], [GroupIDs], [Usernames], [PwaTaskID], [AssignedByID], [Resources], [StartDate], [FinishDate], [DueDate], [CompletedDate], [Duration], [RemainingDuration], [ActualWork], [CalendarDuration], [CalcStartDate], [CalcFinishDate], [CalcDueDate], [MSTaskID], [MSTaskGuid], [YTDActual], [Completed], [Status], [Priority], [PercentComplete], [Billable], [QuickTask], [Qty], [QtyBuilt], [UnitDuration], [Attachments], [History], [Skills], [UserText1], [UserText2], [UserText3], [CostSalary], [CostClient], [CostSalaryActual], [CostClientActual], [CostSalaryRemain], [CostClientRemain], [QuotedDuration], [QuotedCost], [MaterialCost], [ActualMaterialCost], [RemainMaterialCost], [ClientRate], [SalaryRate], [CurrencyID], [CurrencyCode], [CurrencySym], [Successors], [Predecessors], [AssignPerc], [TaskPercWarn], [TaskPercError], [ForumID], [PayType], [Color], [ExternalID], [CanLogTimeScriptID], [BarcodeScanMsg] REPL_COL_NAME) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ? REPL_QUEST_LIST)", Connection);
            // The INSERT starts with GUID and Created, which the UPDATE never writes. A row's
            // identity and creation time are therefore set once, when it is inserted.
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("ID", OleDbType.VarWChar, 255, "ID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Order", OleDbType.Integer, 4, "Order"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("ClientID", OleDbType.VarWChar, 255, "ClientID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar, 255, "ProjectID"));
            InsertCommand.Parameters.Add(new OleDbParameter("SubsystemID", OleDbType.VarWChar, 255, "SubsystemID"));
            InsertCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
            InsertCommand.Parameters.Add(new OleDbParameter("OwnerID", OleDbType.VarWChar, 255, "OwnerID"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserIDs", OleDbType.VarWChar, 1073741823, "UserIDs"));
            InsertCommand.Parameters.Add(new OleDbParameter("GroupIDs", OleDbType.VarWChar, 1073741823, "GroupIDs"));
            InsertCommand.Parameters.Add(new OleDbParameter("Usernames", OleDbType.VarWChar, 1073741823, "Usernames"));
            // PwaTaskID appears only in the INSERT, so its value is stored when a row is first
            // saved and later updates leave it unchanged.
            InsertCommand.Parameters.Add(new OleDbParameter("PwaTaskID", OleDbType.VarWChar, 255, "PwaTaskID"));
            InsertCommand.Parameters.Add(new OleDbParameter("AssignedByID", OleDbType.VarWChar, 255, "AssignedByID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Resources", OleDbType.VarWChar, 255, "Resources"));
            InsertCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("FinishDate", OleDbType.DBTimeStamp, 8, "FinishDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("DueDate", OleDbType.DBTimeStamp, 8, "DueDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("CompletedDate", OleDbType.DBTimeStamp, 8, "CompletedDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("Duration", OleDbType.Integer, 4, "Duration"));
            InsertCommand.Parameters.Add(new OleDbParameter("RemainingDuration", OleDbType.Integer, 4, "RemainingDuration"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActualWork", OleDbType.Integer, 4, "ActualWork"));
            InsertCommand.Parameters.Add(new OleDbParameter("CalendarDuration", OleDbType.Integer, 4, "CalendarDuration"));
            InsertCommand.Parameters.Add(new OleDbParameter("CalcStartDate", OleDbType.Integer, 4, "CalcStartDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("CalcFinishDate", OleDbType.Integer, 4, "CalcFinishDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("CalcDueDate", OleDbType.Integer, 4, "CalcDueDate"));
            InsertCommand.Parameters.Add(new OleDbParameter("MSTaskID", OleDbType.Integer, 4, "MSTaskID"));
            InsertCommand.Parameters.Add(new OleDbParameter("MSTaskGuid", OleDbType.VarWChar, 255, "MSTaskGuid"));
            InsertCommand.Parameters.Add(new OleDbParameter("YTDActual", OleDbType.Integer, 4, "YTDActual"));
            InsertCommand.Parameters.Add(new OleDbParameter("Completed", OleDbType.Integer, 4, "Completed"));
            InsertCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
            InsertCommand.Parameters.Add(new OleDbParameter("Priority", OleDbType.VarWChar, 255, "Priority"));
            InsertCommand.Parameters.Add(new OleDbParameter("PercentComplete", OleDbType.Integer, 4, "PercentComplete"));
            // Here Billable comes before QuickTask, matching the INSERT column list, which is the
            // reverse of their order in the UPDATE.
            InsertCommand.Parameters.Add(new OleDbParameter("Billable", OleDbType.Integer, 4, "Billable"));
            InsertCommand.Parameters.Add(new OleDbParameter("QuickTask", OleDbType.Integer, 4, "QuickTask"));
            InsertCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
            InsertCommand.Parameters.Add(new OleDbParameter("QtyBuilt", OleDbType.Double, 8, "QtyBuilt"));
            InsertCommand.Parameters.Add(new OleDbParameter("UnitDuration", OleDbType.Integer, 4, "UnitDuration"));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
            InsertCommand.Parameters.Add(new OleDbParameter("History", OleDbType.VarWChar, 1073741823, "History"));
            InsertCommand.Parameters.Add(new OleDbParameter("Skills", OleDbType.VarWChar, 255, "Skills"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserText1", OleDbType.VarWChar, 255, "UserText1"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserText2", OleDbType.VarWChar, 255, "UserText2"));
            InsertCommand.Parameters.Add(new OleDbParameter("UserText3", OleDbType.VarWChar, 255, "UserText3"));
            InsertCommand.Parameters.Add(new OleDbParameter("CostSalary", OleDbType.Currency, 8, "CostSalary"));
            InsertCommand.Parameters.Add(new OleDbParameter("CostClient", OleDbType.Currency, 8, "CostClient"));
            InsertCommand.Parameters.Add(new OleDbParameter("CostSalaryActual", OleDbType.Currency, 8, "CostSalaryActual"));
            InsertCommand.Parameters.Add(new OleDbParameter("CostClientActual", OleDbType.Currency, 8, "CostClientActual"));
            InsertCommand.Parameters.Add(new OleDbParameter("CostSalaryRemain", OleDbType.Currency, 8, "CostSalaryRemain"));
            InsertCommand.Parameters.Add(new OleDbParameter("CostClientRemain", OleDbType.Currency, 8, "CostClientRemain"));
            InsertCommand.Parameters.Add(new OleDbParameter("QuotedDuration", OleDbType.Integer, 4, "QuotedDuration"));
            InsertCommand.Parameters.Add(new OleDbParameter("QuotedCost", OleDbType.Currency, 8, "QuotedCost"));
            InsertCommand.Parameters.Add(new OleDbParameter("MaterialCost", OleDbType.Currency, 8, "MaterialCost"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActualMaterialCost", OleDbType.Currency, 8, "ActualMaterialCost"));
            InsertCommand.Parameters.Add(new OleDbParameter("RemainMaterialCost", OleDbType.Currency, 8, "RemainMaterialCost"));
            InsertCommand.Parameters.Add(new OleDbParameter("ClientRate", OleDbType.Currency, 8, "ClientRate"));
            InsertCommand.Parameters.Add(new OleDbParameter("SalaryRate", OleDbType.Currency, 8, "SalaryRate"));
            InsertCommand.Parameters.Add(new OleDbParameter("CurrencyID", OleDbType.VarWChar, 255, "CurrencyID"));
            InsertCommand.Parameters.Add(new OleDbParameter("CurrencyCode", OleDbType.VarWChar, 10, "CurrencyCode"));
            InsertCommand.Parameters.Add(new OleDbParameter("CurrencySym", OleDbType.VarWChar, 10, "CurrencySym"));
            InsertCommand.Parameters.Add(new OleDbParameter("Successors", OleDbType.VarWChar, 1073741823, "Successors"));
            InsertCommand.Parameters.Add(new OleDbParameter("Predecessors", OleDbType.VarWChar, 1073741823, "Predecessors"));
            InsertCommand.Parameters.Add(new OleDbParameter("AssignPerc", OleDbType.VarWChar, 1073741823, "AssignPerc"));
            InsertCommand.Parameters.Add(new OleDbParameter("TaskPercWarn", OleDbType.Integer, 4, "TaskPercWarn"));
            InsertCommand.Parameters.Add(new OleDbParameter("TaskPercError", OleDbType.Integer, 4, "TaskPercError"));
            // ForumID, PayType, Color follows the INSERT column list; the UPDATE binds these three
            // in a different order.
            InsertCommand.Parameters.Add(new OleDbParameter("ForumID", OleDbType.VarWChar, 255, "ForumID"));
            InsertCommand.Parameters.Add(new OleDbParameter("PayType", OleDbType.Integer, 4, "PayType"));
            InsertCommand.Parameters.Add(new OleDbParameter("Color", OleDbType.Integer, 4, "Color"));
            InsertCommand.Parameters.Add(new OleDbParameter("ExternalID", OleDbType.VarWChar, 255, "ExternalID"));
            InsertCommand.Parameters.Add(new OleDbParameter("CanLogTimeScriptID", OleDbType.VarWChar, 255, "CanLogTimeScriptID"));
            // BarcodeScanMsg is the last fixed INSERT parameter, matching the final fixed `?`
            // before the REPL_QUEST_LIST token in the VALUES list.
            InsertCommand.Parameters.Add(new OleDbParameter("BarcodeScanMsg", OleDbType.VarWChar, 1073741823, "BarcodeScanMsg"));

            // Both write commands are passed to AddCustomColumns with the same project-task view
            // type, the boolean differing between update and insert. The calls come after every
            // fixed parameter has been added to each command.
            AddCustomColumns(UpdateCommand, ColumnSet.VIEW_TYPE.PROJASK, false);
            AddCustomColumns(InsertCommand, ColumnSet.VIEW_TYPE.PROJASK, true);

            // The adapter uses these commands when it saves a DataTable, running UpdateCommand for
            // modified rows and InsertCommand for added rows. Until they are assigned, saving a
            // table with such rows throws.
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;

            // Delete

            DeleteCommand = new OleDbCommand("DELETE FROM ProjectTasks WHERE ([GUID] = ?)", Connection);
            // Deletion matches on GUID alone, so each row's GUID must be unique. The adapter reads
            // the value from the deleted row's original version, because a deleted row has no
            // current values.
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            // Once this is assigned, the adapter removes from the database every row that is
            // marked Deleted in the DataTable when it saves.
            DataAdapter.DeleteCommand = DeleteCommand;
        }
    }
}
