/*
 * Adapts project records to the generic grid and property-editor machinery of BaseDataSet.
 * GetAllGridColumns builds the full column list from property descriptors, then sets sorting, adds
 * image columns and drops rate and cost columns the logged-in user lacks rights to see;
 * GetDefaultGridColumns picks the starting subset from that list. GetDbColumnFromProperty maps
 * property names to database column expressions, including columns of the joined Clients, Users
 * and ProjectTypes tables. GetPropertyObjectValue and SetPropertyObjectValue dispatch on the same
 * property-name strings to per-field getters and setters, and any name not handled here falls
 * through to the base class. Combo-box choices for lookup fields come from shared record sets that
 * are refreshed and stored back on GlobalVars before being read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using Renci.SshNet;
using System.Text.Json;
using Renci.SshNet.Messages;
using System.ClientModel.Primitives;

namespace cysafen
{
    public partial class ProjectSet : BaseDataSet
    {
        /// <summary>
        /// Both user rights are looked up once before any column is touched. Columns are then only
        /// adjusted, added or removed, so anything not named here keeps the settings
        /// CreateGridColumnsFromPropertyDescriptors gave it.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            var GridColumns = CreateGridColumnsFromPropertyDescriptors();

            UserSet MyUserSet = new UserSet(GlobalVars);
            bool bUserRightToViewRates = MyUserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_SALARY);
            bool bUserRightToViewCosts = MyUserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_CLIENT);

            // Description is ordered by its first 25 characters, with LEFT on Access and SUBSTRING
            // elsewhere. Two descriptions that differ only after character 25 therefore sort as
            // equal. The column's sDbColumn is reset to the same name it was found by.
            GridColumn PrimaryColumn = FindGridColumnByDbName(GridColumns, "Projects.Description");
            if (PrimaryColumn != null)
            {
                PrimaryColumn.sHeader = "Description";
                PrimaryColumn.sDbColumn = "Projects.Description";
                PrimaryColumn.sDbSqlOrderBy = GlobalVars.bMsAccess ? "LEFT(Projects.Description, 25)" : "SUBSTRING(Projects.Description, 1, 25)";
            }

            // The Gantt column is added here and made unsortable; the null check only guards the
            // flag assignment.
            GridColumn Column = AddGridColumn(ref GridColumns, "Gantt_Property", "Gantt", "");
            if (Column != null)
            {
                Column.bCanSortBy = false;
            }

            // The timer, total-hours, script and assign columns are each located by name and made
            // unsortable. When a name isn't found, that column is simply left alone.
            Column = FindGridColumnByDbName(GridColumns, "TimerRunning_Property");
            if (Column != null)
            {
                Column.bCanSortBy = false;
            }

            // Attachments gets the same 25-character ordering expression as Description.
            PrimaryColumn = FindGridColumnByDbName(GridColumns, "Projects.Attachments");
            if (PrimaryColumn != null)
            {
                PrimaryColumn.sDbSqlOrderBy = GlobalVars.bMsAccess ? "LEFT(Projects.Attachments, 25)" : "SUBSTRING(Projects.Attachments, 1, 25)";
            }

            Column = FindGridColumnByDbName(GridColumns, "TotalHours_Property");
            if (Column != null)
            {
                Column.bCanSortBy = false;
            }

            Column = FindGridColumnByDbName(GridColumns, "CanLogTimeScript_Property");
            if (Column != null)
            {
                Column.bCanSortBy = false;
            }

            Column = FindGridColumnByDbName(GridColumns, "Assign_Property");
            if (Column != null)
            {
                Column.bCanSortBy = false;
            }

            // The percent status bar is shown as an image. Its total property is its own property
            // name, and unlike the sparklines it stays sortable.
            Column = AddGridColumn(ref GridColumns, "PercentStatus_Property", "% status bar", "");
            Column.ValueType = typeof(System.Drawing.Image);
            Column.ColmType = GridColumn.ColumnType.Image;
            Column.sTotalProperty = "PercentStatus_Property";

            // The 7-day and 30-day sparklines are image columns whose values come from
            // BuildSparklineColumnImage with day counts 7 and 30 in GetPropertyObjectValue.
            // Neither can be sorted.
            Column = AddGridColumn(ref GridColumns, "Sparkline7_Property", "7-day", "");
            Column.ValueType = typeof(System.Drawing.Image);
            Column.ColmType = GridColumn.ColumnType.Image;
            Column.bCanSortBy = false;

            Column = AddGridColumn(ref GridColumns, "Sparkline30_Property", "30-day", "");
            Column.ValueType = typeof(System.Drawing.Image);
            Column.ColmType = GridColumn.ColumnType.Image;
            Column.bCanSortBy = false;

            // The attachments preview is marked as an image column but keeps its default value
            // type and sort flag. GetDbColumnFromProperty maps it to Projects.Attachments.
            Column = AddGridColumn(ref GridColumns, "AttachmentsPreview_Property", "Attachments preview", "");
            Column.ColmType = GridColumn.ColumnType.Image;

            // Only Projects.SalaryRate depends on the salary right; the billing rate is governed
            // by the separate client-costs right checked next.
            if (!bUserRightToViewRates)
            {
                // open projects need to be able to calculate the client rate without being able to provide it
                RemoveGridColumnByDbName(GridColumns, "Projects.SalaryRate");
            }
            // Without the client-costs right, the billing rate, estimated expenses and quoted cost
            // columns are all taken out of the list this method returns.
            if (!bUserRightToViewCosts)
            {
                RemoveGridColumnByDbName(GridColumns, "Projects.BillingRate");
                RemoveGridColumnByDbName(GridColumns, "EstExpenses_Property");
                RemoveGridColumnByDbName(GridColumns, "QuotedCost_Property");
            }

            return GridColumns;
        }

        // UI

        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            // Name, Description and Active are appended, in that order, to whatever the base class
            // picks. They are looked up in AllGridColumns, which is the list GetAllGridColumns
            // produced.
            var GridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "Projects.Name");
            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "Projects.Description");
            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "Projects.Active");

            return GridColumns;
        }

        /// <summary>
        /// Returns the database expression behind a property name. Some properties share a column:
        /// BillingMethod and SalaryMethod both map to Projects.BillingType, and Attachments and
        /// AttachmentsPreview both map to Projects.Attachments. TotalHours maps to Projects.[Name].
        /// Names not listed here go to the base class.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {
                // overrides for base method
                case "Active_Property":
                    return "Projects.Active";
                case "Client_Property":
                    // Square brackets quote column names that contain spaces or clash with
                    // keywords, such as Company name, User and Name. Access and SQL Server both
                    // accept this quoting.
                    return "Clients.[Company name]";
                case "Manager_Property":
                    return "Users.[User]";
                case "Department_Property":
                    return "Projects.Department";
                case "Portfolio_Property":
                    return "ProjectTypes.[Name]";
                case "BillingMethod_Property":
                    return "Projects.BillingType";
                case "SalaryMethod_Property":
                    return "Projects.BillingType";
                case "QuotedDuration_Property":
                    return "Projects.QuotedDuration";
                case "Color_Property":
                    return "Projects.Color";
                case "Folder_Property":
                    return "Projects.Folder";
                case "Attachments_Property":
                    return "Projects.Attachments";
                case "AttachmentsPreview_Property":
                    return "Projects.Attachments";
                case "Start_Property":
                    return "Projects.StartDate";
                case "Finish_Property":
                    return "Projects.FinishDate";
                case "Delivery_Property":
                    return "Projects.DeliveryDate";
                case "Launch_Property":
                    return "Projects.LaunchDate";
                case "QuotedCost_Property":
                    return "Projects.QuotedCost";
                case "EstExpenses_Property":
                    return "Projects.EstExpenses";
                case "TotalHours_Property":
                    return "Projects.[Name]";
                case "Description_Property":
                    return "Projects.Description";
                case "Status_Property":
                    return "Projects.Status";
                case "Priority_Property":
                    return "Projects.Priority";
                case "AllowAiUpdates_Property":
                    return "Projects.AllowAiUpdates";
                default:
                    return base.GetDbColumnFromProperty(sProperty);
            }
        }

        /// <summary>
        /// Ignores Options and regroups the loaded records into a hierarchy by folder instead of
        /// inserting summary rows.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            RebuildRecordHierarchyByFolder();
        }

        /// <summary>
        /// Fills in only the Gantt column of a group row, using the group record set's own Gantt
        /// value with no display options. Every other column of the row is left unchanged, and a
        /// null argument leaves the row untouched.
        /// </summary>
        public override void SetGroupRowValues(BaseDataSet GroupRecordSet, DataTable DataTable, DataRow DataRow)
        {
            if (GroupRecordSet == null) { return; }
            if (DataTable == null) { return; }
            if (DataRow == null) { return; }

            for (int x = 0; x < DataTable.Columns.Count; x++)
            {
                DataColumn DataTableColumn = DataTable.Columns[x];

                GridColumn Column = GetDataTableGridColumn(DataTableColumn);
                if (Column != null && Column.sDbColumn == "Gantt_Property")
                {
                    DataRow[DataTableColumn] = GroupRecordSet.GetPropertyObjectValue(null, Column.sDbColumn);
                }
            }
        }

        /// <summary>
        /// ClientID and Projects.Folder are always hidden. Name is hidden only when records are
        /// neither grouped nor totalled at the top; for example, false and false gives ClientID,
        /// Projects.Folder and Name.
        /// </summary>
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();
            HiddenColumns.Add("ClientID");
            HiddenColumns.Add("Projects.Folder");

            if ((!bGroupRecords) && (!bTotalsAtTop)) { HiddenColumns.Add("Name"); }
        }

        /// <summary>
        /// Folder is hidden both with and without its table prefix, so the column stays hidden
        /// whichever name it carries in the grid.
        /// </summary>
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            var DataGridViewAttributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            DataGridViewAttributes.HiddenColumns.Add("ClientID");
            DataGridViewAttributes.HiddenColumns.Add("Projects.Folder");
            DataGridViewAttributes.HiddenColumns.Add("Folder");

            return DataGridViewAttributes;
        }

        /// <summary>
        /// When every task of the project is complete, the new row is drawn with strikethrough text
        /// in a darkened DarkGray. Otherwise the row keeps whatever style it already had.
        /// </summary>
        public override void SetNewRowStyle(DataRow NewRow)
        {
            if (NewRow == null)
            {
                return;
            }

            if (QueryAllProjectTasksComplete())
            {
                NewRow[COL_ROWFONTSTYLE] = FontStyle.Strikeout;
                NewRow[COL_ROWTEXTCOLOR] = Globals.Darken(System.Drawing.Color.DarkGray, 1.5f);
            }
        }

        /// <summary>
        /// Two bindings are returned, each with a new set instance per call: clients through
        /// ClientID and managers through ManagerID. The prefixes Clients and Users match the table
        /// names used in GetDbColumnFromProperty.
        /// </summary>
        public override List<RelatedEntityBinding> GetRelatedEntityBindings()
        {
            return new List<RelatedEntityBinding>
            {
                new RelatedEntityBinding
                {
                    EntitySet = new ClientSet(GlobalVars),
                    sFkColumn = "ClientID",
                    sPrefix = "Clients"
                },
                new RelatedEntityBinding
                {
                    EntitySet = new UserSet(GlobalVars),
                    sFkColumn = "ManagerID",
                    sPrefix = "Users"
                }
            };
        }

        /// <summary>
        /// Uses an ordinal case-insensitive comparer, so an import field named "win status" or
        /// "SAVE TASK HISTORY" also counts as obsolete.
        /// </summary>
        public override HashSet<string> GetObsoleteImportFieldNames()
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Win Status",
                "Save Task History"
            };
        }


        // Client interface

        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Lookup fields return a TreeListItem pairing the display text with the stored id.
            // BillingMethod and SalaryMethod use their text for both parts. Completed is just the
            // negation of Active.
            switch (sDbColumn)
            {
                case "Completed_Property":
                    return (!GetActive());
                case "Active_Property":
                    return GetActive();
                case "Client_Property":
                    return new TreeListItem(GetClientName(), GetValue("ClientID"));
                case "Manager_Property":
                    return new TreeListItem(GetManagerName(), GetValue("ManagerID"));
                case "Department_Property":
                    return new TreeListItem(GetDepartmentName(), GetValue("DepartmentID"));
                case "Portfolio_Property":
                    return new TreeListItem(GetPortfolioName(), GetValue("ProjectTypeID"));
                case "BillingMethod_Property":
                    return new TreeListItem(GetBillingMethodAsText(), GetBillingMethodAsText());
                case "SalaryMethod_Property":
                    return new TreeListItem(GetSalaryMethodAsText(), GetSalaryMethodAsText());
                case "ClientRate_Property":
                    return GetValueAsDouble("BillingRate");
                case "SalaryRate_Property":
                    return GetValueAsDouble("SalaryRate");
                case "QuotedDuration_Property":
                    // The stored value is divided by 3600, so a stored 7200 is shown as 2.
                    return GetValueAsDouble("QuotedDuration") / 3600;
                case "Percent_Property":
                    return GetPercentCompleteAsString();
                case "PercentComplete_Property":
                    return GetPercentComplete();
                case "PercentStatus_Property":
                    return GetPercentStatusColumnImage();
                case "Sparkline7_Property":
                    // Each call builds a fresh image from the display options; the 7-day and
                    // 30-day versions differ only in the day count passed.
                    return BuildSparklineColumnImage(DisplayOptions, false, 7, 1);
                case "Sparkline30_Property":
                    return BuildSparklineColumnImage(DisplayOptions, false, 30, 1);
                case "ActualWorkByUser_Property":
                    return GetActualWorkByUserAsString();
                case "Gantt_Property":
                    return BuildGanttValuesJsonString(false);
                case "Start_Property":
                    return GetStartDateAsObject();
                case "Finish_Property":
                    return GetFinishDateAsObject();
                case "Delivery_Property":
                    return GetDeliveryDateAsObject();
                case "Launch_Property":
                    return GetLaunchDateAsObject();
                case "QuotedCost_Property":
                    return GetQuotedCost();
                case "EstExpenses_Property":
                    return GetEstExpenses();
                case "TimerRunning_Property":
                    return IsTimerRunning();

                case "CanLogTimeScript_Property":
                    return new TreeListItem(GetCanLogTimeScriptName(), GetValue("CanLogTimeScriptID"));

                case "Description_Property":
                    // Description, Status and Priority return editor objects bound to this record
                    // rather than plain values. Status and Priority draw their choices from the
                    // distinct values of their columns.
                    return new MultilineRecordsetTextProperty(this, "Description", 0, 0);
                case "Status_Property":
                    return new DistinctValuesProperty(this, "Projects.Status", GetValue("Status"));
                case "Priority_Property":
                    return new DistinctValuesProperty(this, "Projects.Priority", GetValue("Priority"));
                case "AllowAiUpdates_Property":
                    return new TreeListItem(GetAllowAiUpdatesAsString(), GetValue("AllowAiUpdates"));

                case "Tasks_Property":
                    // The Tasks editor is bound to TaskListString_Property, whose getter returns
                    // the task list as editable text.
                    return new ProjectOutlineProperty(this, "TaskListString_Property", 0, 0);
                case "TaskListString_Property":
                    return GetTaskEditListAsString();

                default:
                    return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }

        /// <summary>
        /// Counterpart of GetPropertyObjectValue, using the same name strings. Completed,
        /// ActualWorkByUser and Gantt return without storing anything; a project is completed by
        /// setting Active instead.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Completed_Property":
                    // read-only
                    return;

                case "Active_Property":
                    SetActive(obj);
                    return;

                case "Client_Property":
                    SetClientIdUpdate(obj);
                    return;

                case "Manager_Property":
                    SetManagerIdUpdate(obj);
                    return;

                case "Department_Property":
                    SetDepartmentIdUpdate(obj);
                    return;

                case "Portfolio_Property":
                    SetPortfolioIdUpdate(obj);
                    return;

                case "BillingMethod_Property":
                    SetBillingMethod(obj);
                    return;

                case "SalaryMethod_Property":
                    SetSalaryMethod(obj);
                    return;

                case "ClientRate_Property":
                    SetClientRateUpdate(obj);
                    return;

                case "SalaryRate_Property":
                    SetSalaryRateUpdate(obj);
                    return;

                case "QuotedDuration_Property":
                    SetQuotedDurationUpdate(obj);
                    return;

                case "ActualWorkByUser_Property":
                    return;

                case "Start_Property":
                    SetStartDateUpdate(obj);
                    return;

                case "Finish_Property":
                    SetFinishDateUpdate(obj);
                    return;

                case "Delivery_Property":
                    SetDeliveryDateUpdate(obj);
                    return;

                case "Launch_Property":
                    SetLaunchDateUpdate(obj);
                    return;

                case "QuotedCost_Property":
                    SetQuotedCost(obj);
                    return;

                case "EstExpenses_Property":
                    SetEstExpenses(obj);
                    return;

                case "TimerRunning_Property":
                    SetTimerRunning(obj);
                    return;

                case "CanLogTimeScript_Property":
                    SetCanLogTimeScriptIdUpdate(obj);
                    return;

                case "Description_Property":
                    SetDescription(obj);
                    return;

                case "AllowAiUpdates_Property":
                    SetAllowAiUpdatesUpdate(obj);
                    return;

                case "Gantt_Property":
                    return;

                case "Tasks_Property":
                    // Tasks and TaskListString both hand the edited value to
                    // RebuildSubprojectsAndTasks, so editing either one rebuilds the project's
                    // subprojects and tasks.
                    RebuildSubprojectsAndTasks(obj);
                    return;

                case "TaskListString_Property":
                    RebuildSubprojectsAndTasks(obj);
                    return;
     
                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    return;
            }
        }

        /// <summary>
        /// Reports every property as editable. Values for Completed, ActualWorkByUser and Gantt are
        /// dropped in SetPropertyObjectValue instead.
        /// </summary>
        public override bool GetPropertyReadOnly(string sDbColumn)
        {
            switch (sDbColumn)
            {
                default:
                    return false;
            }
        }

        /// <summary>
        /// For Client, Manager, Portfolio and CanLogTimeScript, the shared set is fetched again,
        /// stored back on GlobalVars and asked for its choices with a None option and no All
        /// option, whatever the caller's flags. Department takes workgroup choices from the user
        /// set. Billing, salary and AI-update choices are built locally, and only the default case
        /// passes the caller's flags on to the base class.
        /// </summary>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "Client_Property":
                    GlobalVars.GlobalClientSet = GetGlobalClientSet(true);
                    return GlobalVars.GlobalClientSet.GetPropertyComboBoxListChoices("", false, true);
                case "Manager_Property":
                    GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                    return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, true);
                case "Department_Property":
                    GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                    return GlobalVars.GlobalUserSet.GetWorkgroupComboBoxListChoices();
                case "Portfolio_Property":
                    GlobalVars.GlobalPortfolioSet = GetGlobalPortfolioSet(true);
                    return GlobalVars.GlobalPortfolioSet.GetPropertyComboBoxListChoices("", false, true);
                case "BillingMethod_Property":
                    return GetBillingMethodComboBoxListChoices();
                case "SalaryMethod_Property":
                    return GetSalaryMethodComboBoxListChoices();

                case "CanLogTimeScript_Property":
                    GlobalVars.GlobalScriptSet = GetGlobalScriptSet(true);
                    return GlobalVars.GlobalScriptSet.GetPropertyComboBoxListChoices("", false, true);

                case "AllowAiUpdates_Property":
                    return GetAllowAiUpdatesChoices();

                default:
                    return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
            }
        }
    }

}
