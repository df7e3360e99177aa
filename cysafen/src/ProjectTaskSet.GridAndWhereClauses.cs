/*
 * Builds the SQL pieces and grid setup for lists of project tasks: the FROM joins, the sortable
 * and visible grid columns, and WHERE fragments that narrow the list by start or due date,
 * project, folder, portfolio, user, billing and active project. Most Add...WhereClause methods
 * take the running WHERE text by ref and append one parenthesised condition joined with AND. They
 * leave the text untouched when the filter is empty, an 'All ...' value or cannot be resolved, so
 * several can be applied to the same string one after another. Grid support covers group-row
 * values, row styles, hidden columns and trimming the row hierarchy by level. The remaining
 * methods keep linked records consistent (start-date propagation from a single linked task,
 * unlinking on delete, defaults for new records) and answer script and critical-path queries for
 * the current row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Drawing;

using System.Text.Json;

namespace cysafen
{
    public partial class ProjectTaskSet : BaseDataSet
    {


        //---------------------------------------------------

        public override List<string> GetJoinsList()
        {
            // Every join is LEFT OUTER, so a project task with no project, subproject, client or
            // category still appears, with NULLs in the joined columns.
            List<string> joins = new List<string>();

            // The Projects join must come before the ProjectTypes and AssemblyLines joins, because
            // both of those join on Projects columns.
            joins.Add("LEFT OUTER JOIN Projects ON (ProjectTasks.ProjectID = Projects.GUID)");
            joins.Add("LEFT OUTER JOIN Subsystems ON (ProjectTasks.SubsystemID = Subsystems.GUID)");
            joins.Add("LEFT OUTER JOIN Clients ON (ProjectTasks.ClientID = Clients.GUID)");
            joins.Add("LEFT OUTER JOIN Categories ON (ProjectTasks.CategoryID = Categories.GUID)");
            // Brings in the project type so its columns are available to the grid.
            // AddPortfolioWhereClause filters on Projects.ProjectTypeID.
            joins.Add("LEFT OUTER JOIN ProjectTypes ON (Projects.ProjectTypeID = ProjectTypes.GUID)");

            // A null GlobalVars takes the SQL Server branch. The two joins differ only in how
            // AssemblyLineIDs is turned into comparable text. Access compares the first 255
            // characters, while SQL Server converts the whole value to VARCHAR(MAX). In both cases
            // the entire text must equal one GUID, so a project matches an assembly line only when
            // its ID text is exactly that line's GUID.
            if (GlobalVars != null && GlobalVars.bMsAccess)
                joins.Add("LEFT OUTER JOIN AssemblyLines ON LEFT(Projects.AssemblyLineIDs, 255) = AssemblyLines.GUID");
            else
                joins.Add("LEFT OUTER JOIN AssemblyLines ON (CONVERT(VARCHAR(MAX), Projects.AssemblyLineIDs) = AssemblyLines.GUID)");

            // The caller receives a new list on each call and may modify it.
            return joins;
        }

        //-----------------------------------------------------------------------------------------------------

        public List<string> GetInactiveJoinsList()
        {
            // Projects is the only table joined here. That is enough for conditions on Projects
            // columns such as the one AddInactiveProjectsWhereClause adds (Projects.Active).
            List<string> joins = new List<string>();
            joins.Add("LEFT JOIN Projects ON (ProjectTasks.ProjectID = Projects.GUID)");

            return joins;
        }

        //---------------------------------------------------

        public string BuildInactiveFromClause()
        {
            // Combines the base table ProjectTasks with the single Projects join through the
            // inherited BuildFromClause.
            List<string> joins = GetInactiveJoinsList();
            return BuildFromClause("ProjectTasks", joins);
        }

        //-----------------------------------------------------------------------------------------------------

        public string BuildTimesheetOrderByClause(TimesheetGridDisplayOptions DisplayOptions)
        {
            // Returns an empty string whatever options are passed, so timesheet queries built from
            // this set get no ORDER BY text from it.
            return "";
        }


        //-----------------------------------------------------------------------------------------------------

        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            // Starts from the base defaults and only overrides sorting and grouping.
            GridColumns rtn = base.InitializeGridColumns(Options);
            // Default sort is the task's Order column, with Name as the tie-breaker. Both are
            // bracketed because Order is a reserved word in SQL and Name can be one in some
            // dialects.
            rtn.sSortDbColumn = "ProjectTasks.[Order], ProjectTasks.[Name]";
            rtn.bSortAscending = true;

            // Grouping
            if (Options.bGroupRecords == true)
            {
                // When grouping is on, rows are grouped by project name first and then by
                // subproject order, so group headers follow the subproject ordering inside each
                // project.
                rtn.DisplayDbGroups.Add("Projects.Name");
                rtn.DisplayDbGroups.Add("Subsystems.[Order]");
            }

            return rtn;
        }

        //-----------------------------------------------------------------------------------------------------

        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            // The list starts with one column per property descriptor. Computed image columns are
            // then added, and some columns are marked unsortable. Cost columns the logged-in user
            // may not see are removed last.
            List<GridColumn> rtn = CreateGridColumnsFromPropertyDescriptors();

            // Both rights are checked against GlobalVars.UserLogin. They decide near the end of
            // the method whether salary and client cost columns survive.
            UserSet UserSet = new UserSet(GlobalVars);
            bool bAllowSalaryCols = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_SALARY);
            bool bAllowClientCols = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_CLIENT);

            // Gantt is drawn per row, so sorting by it is turned off. It is the only AddGridColumn
            // result in this method that is null-checked before use.
            GridColumn gcGantt = AddGridColumn(ref rtn, "Gantt_Property", "Gantt", "", GridColumn.GRID_TOTAL.GT_NONE, 0);
            if(gcGantt != null)
                gcGantt.bCanSortBy = false;

            // Timer state, script availability and the assignment share and hours are computed per
            // row rather than read from a single database column, so sorting is disabled for each
            // of them when present.
            GridColumn gcTimerRunning_Property = FindGridColumnByDbName(rtn, "TimerRunning_Property");
            if (gcTimerRunning_Property != null)
                gcTimerRunning_Property.bCanSortBy = false;

            GridColumn gcCanLogTimeScript_Property = FindGridColumnByDbName(rtn, "CanLogTimeScript_Property");
            if (gcCanLogTimeScript_Property != null)
                gcCanLogTimeScript_Property.bCanSortBy = false;

            GridColumn gcAssignPercent_Property = FindGridColumnByDbName(rtn, "AssignPercent_Property");
            if (gcAssignPercent_Property != null)
                gcAssignPercent_Property.bCanSortBy = false;

            GridColumn gcAssignHours_Property = FindGridColumnByDbName(rtn, "AssignHours_Property");
            if (gcAssignHours_Property != null)
                gcAssignHours_Property.bCanSortBy = false;

            // Image column. A click on a cell is routed to the named handler function rather than
            // editing the cell.
            GridColumn gcLink_Property = AddGridColumn(ref rtn, "Link_Property", "Linked", "", GridColumn.GRID_TOTAL.GT_NONE, 0);
            gcLink_Property.ValueType = typeof(System.Drawing.Image);
            gcLink_Property.ColmType = GridColumn.ColumnType.Image;
            gcLink_Property.sCellClickFunction = "OnProjectTaskLinkImageClicked";

            // Image column whose click handler starts a timer for the row's project task.
            GridColumn gcStart = AddGridColumn(ref rtn, "StartTimer_Property", "Start Timer", "", GridColumn.GRID_TOTAL.GT_NONE, 0);
            gcStart.ValueType = typeof(System.Drawing.Image);
            gcStart.ColmType = GridColumn.ColumnType.Image;
            gcStart.sCellClickFunction = "OnProjectTaskStartTimerImageClicked";

            // Drawn as an image. sTotalProperty points back at the same property, so the total row
            // is rendered through the same property as the cells.
            GridColumn gcPercentStatus_Property = AddGridColumn(ref rtn, "PercentStatus_Property", "% status bar", "", GridColumn.GRID_TOTAL.GT_NONE, 0);
            gcPercentStatus_Property.ValueType = typeof(System.Drawing.Image);
            gcPercentStatus_Property.ColmType = GridColumn.ColumnType.Image;
            gcPercentStatus_Property.sTotalProperty = "PercentStatus_Property";

            // The 7-day and 30-day sparklines are generated images with no database value to sort
            // on.
            GridColumn gcSparkline7_Property = AddGridColumn(ref rtn, "Sparkline7_Property", "7-day", "", GridColumn.GRID_TOTAL.GT_NONE, 0);
            gcSparkline7_Property.ValueType = typeof(System.Drawing.Image);
            gcSparkline7_Property.ColmType = GridColumn.ColumnType.Image;
            gcSparkline7_Property.bCanSortBy = false;

            GridColumn gcSparkline30_Property = AddGridColumn(ref rtn, "Sparkline30_Property", "30-day", "", GridColumn.GRID_TOTAL.GT_NONE, 0);
            gcSparkline30_Property.ValueType = typeof(System.Drawing.Image);
            gcSparkline30_Property.ColmType = GridColumn.ColumnType.Image;
            gcSparkline30_Property.bCanSortBy = false;

            // Assign and Attachments are calculated columns.
            GridColumn gcAssign = FindGridColumnByDbName(rtn, "Assign_Property");
            // Usernames and Attachments hold long text, so they sort on their first 25 characters.
            // Access uses LEFT and SQL Server uses SUBSTRING, which give the same prefix. Two rows
            // that differ only after character 25 sort as equal.
            if (gcAssign != null) gcAssign.sDbSqlOrderBy = (GlobalVars.bMsAccess == true) ? "LEFT(ProjectTasks.Usernames, 25)" : "SUBSTRING(ProjectTasks.Usernames, 1, 25)";

            GridColumn gcAttachments = FindGridColumnByDbName(rtn, "ProjectTasks.Attachments");
            if (gcAttachments != null) gcAttachments.sDbSqlOrderBy = (GlobalVars.bMsAccess == true) ? "LEFT(ProjectTasks.Attachments, 25)" : "SUBSTRING(ProjectTasks.Attachments, 1, 25)";

            // The preview reuses the Attachments database column (see GetDbColumnFromProperty) but
            // is displayed as an image.
            GridColumn gcAttPreview = AddGridColumn(ref rtn, "AttachmentsPreview_Property", "Attachments preview", "", GridColumn.GRID_TOTAL.GT_NONE, 0);
            gcAttPreview.ColmType = GridColumn.ColumnType.Image;

            // Removal happens after all the additions, so a column added earlier under one of
            // these names would also be dropped.
            if (bAllowSalaryCols == false)
            {
                RemoveGridColumnByDbName(rtn, "ProjectTasks.SalaryRate");
                RemoveGridColumnByDbName(rtn, "ProjectTasks.CostSalary");
                RemoveGridColumnByDbName(rtn, "ProjectTasks.CostSalaryActual");
                RemoveGridColumnByDbName(rtn, "ProjectTasks.CostSalaryRemain");
            }

            // Without the client-cost right, client rates and costs are hidden, along with quoted
            // duration and cost and both material cost columns.
            if (bAllowClientCols == false)
            {
                RemoveGridColumnByDbName(rtn, "ProjectTasks.ClientRate");
                RemoveGridColumnByDbName(rtn, "ProjectTasks.CostClient");
                RemoveGridColumnByDbName(rtn, "ProjectTasks.CostClientActual");
                RemoveGridColumnByDbName(rtn, "ProjectTasks.CostClientRemain");
                RemoveGridColumnByDbName(rtn, "QuotedDuration_Property");
                RemoveGridColumnByDbName(rtn, "ProjectTasks.QuotedCost");
                RemoveGridColumnByDbName(rtn, "ProjectTasks.MaterialCost");
                RemoveGridColumnByDbName(rtn, "ProjectTasks.ActualMaterialCost");
            }

            return rtn;
        }

        //-----------------------------------------------------------------------------------------------------

        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            // The base defaults come first, and the task-specific columns are appended after them.
            // FindAndAddGridColumnByDbColumn takes them from AllGridColumns, so a column removed
            // there for lack of rights is not added here.
            List<GridColumn> rtn = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            // Users without the PMO feature get work-tracking defaults: name, start, duration and
            // actual work. PMO users get name, start and the Gantt chart instead.
            if (new UserSet(GlobalVars).LoggedInUserHasFeature(Globals.UF_PMO) == false)
            {
                FindAndAddGridColumnByDbColumn(AllGridColumns, rtn, "ProjectTasks.Name");
                FindAndAddGridColumnByDbColumn(AllGridColumns, rtn, "StartDate_Property");
                FindAndAddGridColumnByDbColumn(AllGridColumns, rtn, "Duration_Property");
                FindAndAddGridColumnByDbColumn(AllGridColumns, rtn, "ActualWork_Property");
            }
            else
            {
                FindAndAddGridColumnByDbColumn(AllGridColumns, rtn, "ProjectTasks.Name");
                FindAndAddGridColumnByDbColumn(AllGridColumns, rtn, "StartDate_Property");
                FindAndAddGridColumnByDbColumn(AllGridColumns, rtn, "Gantt_Property");
            }

            return rtn;
        }

        //-----------------------------------------------------------------------------------------------------

        public override string GetDbColumnFromProperty(string sProperty)
        {
            // Maps a grid property name to the SQL expression used for it in sorting and
            // filtering. Unlisted names fall through to the base mapping. Some properties share a
            // column: Notes and Description both map to ProjectTasks.Description, and Attachments
            // and its preview both map to ProjectTasks.Attachments.
            switch (sProperty)
            {
                // The Users table is not among the joins in GetJoinsList, so this expression only
                // resolves in queries whose FROM clause joins Users.
                case "User_Property":
                    return "Users.[User]";
                case "StartDate_Property":
                    return "ProjectTasks.StartDate";
                case "FinishDate_Property":
                    return "ProjectTasks.FinishDate";
                case "Duration_Property":
                    return "ProjectTasks.Duration";
                case "QuotedDuration_Property":
                    return "ProjectTasks.QuotedDuration";
                case "UnitDuration_Property":
                    return "ProjectTasks.UnitDuration";
                case "ActualWork_Property":
                    return "ProjectTasks.ActualWork";
                case "Remaining_Property":
                    return "ProjectTasks.RemainingDuration";
                case "Percent_Property":
                    return "ProjectTasks.PercentComplete";
                case "Qty_Property":
                    return "ProjectTasks.Qty";
                case "Project_Property":
                    return "Projects.Name";
                case "Client_Property":
                    return "Clients.[Company name]";
                case "Subproject_Property":
                    return "Subsystems.Name";
                case "ProjectTask_Property":
                    return "ProjectTasks.Name";
                case "Category_Property":
                    return "Categories.Name";
                case "Notes_Property":
                    return "ProjectTasks.Description";
                case "Description_Property":
                    return "ProjectTasks.Description";
                case "ClientRate_Property":
                    return "ProjectTasks.ClientRate";
                case "SalaryRate_Property":
                    return "ProjectTasks.SalaryRate";
                case "CostClient_Property":
                    return "ProjectTasks.CostClient";
                case "CostSalary_Property":
                    return "ProjectTasks.CostSalary";
                // Assign_Property maps to the raw Usernames column. For sorting, GetAllGridColumns
                // overrides it with a 25-character prefix.
                case "Assign_Property":
                    return "ProjectTasks.Usernames";
                case "PayType_Property":
                    return "ProjectTasks.PayType";
                case "Attachments_Property":
                    return "ProjectTasks.Attachments";
                case "AttachmentsPreview_Property":
                    return "ProjectTasks.Attachments";
                default:
                    return base.GetDbColumnFromProperty(sProperty);
            }
        }

        //-----------------------------------------------------------------------------------------------------
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            // 0 == PROJECT, 1 == CLIENT
            if (Options.GroupBy == 1)
            {
                // GroupBy 1 builds a Client, Project and Subproject hierarchy. Any other value,
                // including 0, builds a Project and Subproject hierarchy. Both use ProjectID and
                // SubsystemID as the row columns to group on.
                RebuildRecordHierarchyByClientProjectSubproject("ProjectID", "SubsystemID");
            }
            else
            {
                RebuildRecordHierarchyByProject("ProjectID", "SubsystemID");
            }
        }

        //-----------------------------------------------------------------------------------------------------

        public override void SetGroupRowValues(BaseDataSet GroupRecordSet, DataTable DataTable, DataRow DataRow)
        {
            // Any null argument leaves the row unchanged. The same happens for columns without a
            // GridColumn and for columns not listed in the switch, so a group row shows only these
            // few values.
            if (GroupRecordSet == null) return;
            if (DataTable == null) return;
            if (DataRow == null) return;

            foreach (DataColumn dc in DataTable.Columns)
            {
                // The GridColumn attached to the DataTable column says which property the column
                // displays. The switch below keys on its sDbColumn.
                GridColumn gc = BaseDataSet.GetDataTableGridColumn(dc);
                if (gc != null)
                {
                    switch (gc.sDbColumn)
                    {
                        case "Description_Property":
                            // Reads the group record's own property (Description, UserText1 to 3)
                            // by its plain name, even though the column is keyed by the task-grid
                            // name.
                            DataRow[dc] = GroupRecordSet.GetPropertyObjectValue(null, "Description");
                            break;

                        case "ProjectTasks.UserText1":
                            DataRow[dc] = GroupRecordSet.GetPropertyObjectValue(null, "UserText1");
                            break;

                        case "ProjectTasks.UserText2":
                            DataRow[dc] = GroupRecordSet.GetPropertyObjectValue(null, "UserText2");
                            break;

                        case "ProjectTasks.UserText3":
                            DataRow[dc] = GroupRecordSet.GetPropertyObjectValue(null, "UserText3");
                            break;

                        case "Client_Property":
                            // Client_Property is passed through unchanged, so the group record set
                            // must answer to the same property name.
                            DataRow[dc] = GroupRecordSet.GetPropertyObjectValue(null, gc.sDbColumn);
                            break;

                        case "Gantt_Property":
                            // A project group row gets a Gantt JSON string from ProjectSet (with
                            // the flag true). A subproject group row uses SubprojectSet's
                            // parameterless builder. Any other group type falls back to a plain
                            // property lookup by the column name.
                            ProjectSet ProjectSet = GroupRecordSet as ProjectSet;
                            SubprojectSet SubprojectSet = GroupRecordSet as SubprojectSet;
                            if (ProjectSet != null)
                            {
                                DataRow[dc] = ProjectSet.BuildGanttValuesJsonString(true);
                            }
                            else if (SubprojectSet != null)
                            {
                                DataRow[dc] = SubprojectSet.BuildGanttValuesJsonString();
                            }
                            else
                            {
                                DataRow[dc] = GroupRecordSet.GetPropertyObjectValue(null, gc.sDbColumn);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------------------------------

        public override void SetNewRowStyle(DataRow NewRow)
        {
            // Row styling reads state from this set's current record, not from NewRow, so it must
            // be called while the matching record is current.
            if (NewRow == null) return;

            if (IsPastDue() == true)
            {
                NewRow[COL_ROWTEXTCOLOR] = Color.Red;
            }

            // The completed style runs after the past-due style, so a task that is both ends up
            // gray and struck through: the red text is overwritten.
            if (IsComplete() == true)
            {
                NewRow[BaseDataSet.COL_ROWFONTSTYLE] = FontStyle.Strikeout;
                NewRow[BaseDataSet.COL_ROWTEXTCOLOR] = Globals.Darken(Color.DarkGray, 1.5f);
            }
        }
 
        //-----------------------------------------------------------------------------------------------------

        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            // The four ID columns are always hidden. ArrayList is the type the override signature
            // requires.
            HiddenColumns = new ArrayList();
            HiddenColumns.Add("ClientID");
            HiddenColumns.Add("ProjectID");
            HiddenColumns.Add("SubsystemID");
            HiddenColumns.Add("ProjectTaskID");

            // Name is hidden only when there is neither grouping nor a totals row at the top.
            // Either of those keeps it visible.
            if (!bGroupRecords && !bTotalsAtTop)
                HiddenColumns.Add("Name");
        }

        //-----------------------------------------------------------------------------------------------------

        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            // Adds the four ID columns to whatever the base already hides. The group and totals
            // flags are passed to the base only, with no Name handling here.
            DataGridViewAttributes rtn = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            rtn.HiddenColumns.Add("ClientID");
            rtn.HiddenColumns.Add("ProjectID");
            rtn.HiddenColumns.Add("SubsystemID");
            rtn.HiddenColumns.Add("ProjectTaskID");
            return rtn;
        }

        //-----------------------------------------------------------------------------------------------------

        public void RemoveAllRowsBelowLevel(int nRemoveBelowLevel)
        {
            // A missing ProjectTasks table or missing level column makes this a no-op.
            DataTable dt = this.Tables["ProjectTasks"];
            if (dt == null) return;

            if (dt.Columns[BaseDataSet.COL_LEVEL] == null) return;

            // The loop runs from the last row to the first so that RemoveAt does not shift rows
            // that have not been visited yet. With nRemoveBelowLevel = 1, rows at levels 0 and 1
            // stay and rows at level 2 or deeper are removed.
            for (int rows = dt.Rows.Count - 1; rows >= 0; rows--)
            {
                DataRow dr = dt.Rows[rows];
                string sName = dr["Name"].ToString();
                // The level is parsed with StringToLong, and the row is removed only when its
                // level is strictly greater than the argument.
                long nLevel = Globals.StringToLong(dr[BaseDataSet.COL_LEVEL]);
                if (nLevel > nRemoveBelowLevel)
                    dt.Rows.RemoveAt(rows);
            }
        }

        //-----------------------------------------------------------------------------------------------------

        public void AddStartDateRangeWhereClause(string sFilter, ref string sWhere, out DateTime Start, out DateTime End)
        {
            // Both out values default to DateTime.MinValue. They stay that way for empty, 'All
            // dates', 'Not specified' and unrecognised filters, so a caller can tell that no range
            // was applied.
            Start = new DateTime();
            End = new DateTime();

            if (string.IsNullOrEmpty(sFilter) == true) return;
            if (string.Compare(sFilter, "All dates") == 0) return;

            // 'Not specified' selects tasks with no start date at all. It returns before the
            // date-range code, leaving Start and End at their defaults.
            if (sFilter == "Not specified")
            {
                if (sWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
                sWhere += "(ProjectTasks.StartDate IS NULL)";
                return;
            }

            DateTime now = DateTime.Now;
            // Today is taken as local midnight, so every range begins at the start of the current
            // day regardless of the time of the call.
            DateTime Today = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

            string sRange = "";

            switch (sFilter)
            {
                // Each case is a half-open range [Start, End). 'Next 7 days' called at any time on
                // day D covers D 00:00 up to but excluding D+7 00:00, i.e. today plus the
                // following six days.
                case "Today":
                    Start = Today;
                    End = Start.AddDays(1);
                    break;

                case "Next 3 days":
                    Start = Today;
                    End = Start.AddDays(3);
                    break;

                case "Next 7 days":
                    Start = Today;
                    End = Start.AddDays(7);
                    break;

                case "Next 14 days":
                    Start = Today;
                    End = Start.AddDays(14);
                    break;

                case "Next 21 days":
                    Start = Today;
                    End = Start.AddDays(21);
                    break;

                case "Next 30 days":
                    Start = Today;
                    End = Start.AddDays(30);
                    break;

                case "Next 60 days":
                    Start = Today;
                    End = Start.AddDays(60);
                    break;

                case "Next 90 days":
                    Start = Today;
                    End = Start.AddDays(90);
                    break;

                case "Next 120 days":
                    Start = Today;
                    End = Start.AddDays(120);
                    break;

                default:
                    // An unrecognised filter adds nothing and leaves both out values at their
                    // defaults.
                    return;
            }

            // BuildSQLQueryDateString formats the dates for the active database, which GlobalVars
            // identifies, so the same range works for Access and SQL Server.
            string sStartDate = Globals.BuildSQLQueryDateString(GlobalVars, Start, true);
            string sEndDate = Globals.BuildSQLQueryDateString(GlobalVars, End, true);

            sRange = "ProjectTasks.StartDate >= " + sStartDate + " AND ProjectTasks.StartDate < " + sEndDate;

            if (sWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
            sWhere += "(" + sRange + ")";
        }

        //-----------------------------------------------------------------------------------------------------

        public void AddDueDateRangeWhereClause(string sFilter, ref string sWhere, out DateTime Start, out DateTime End)
        {
            // Follows the same pattern as AddStartDateRangeWhereClause, but has no 'Not specified'
            // case. That string falls to the default branch and adds no condition.
            Start = new DateTime();
            End = new DateTime();

            if (string.IsNullOrEmpty(sFilter) == true) return;
            if (string.Compare(sFilter, "All dates") == 0) return;

            DateTime now = DateTime.Now;
            DateTime Today = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

            string sRange = "";

            switch (sFilter)
            {
                case "Today":
                    Start = Today;
                    End = Start.AddDays(1);
                    break;

                case "Next 3 days":
                    Start = Today;
                    End = Start.AddDays(3);
                    break;

                case "Next 7 days":
                    Start = Today;
                    End = Start.AddDays(7);
                    break;

                case "Next 14 days":
                    Start = Today;
                    End = Start.AddDays(14);
                    break;

                case "Next 21 days":
                    Start = Today;
                    End = Start.AddDays(21);
                    break;

                case "Next 30 days":
                    Start = Today;
                    End = Start.AddDays(30);
                    break;

                case "Next 60 days":
                    Start = Today;
                    End = Start.AddDays(60);
                    break;

                case "Next 90 days":
                    Start = Today;
                    End = Start.AddDays(90);
                    break;

                case "Next 120 days":
                    Start = Today;
                    End = Start.AddDays(120);
                    break;

                default:
                    return;
            }

            string sDueStartDate = Globals.BuildSQLQueryDateString(GlobalVars, Start, true);
            string sDueEndDate = Globals.BuildSQLQueryDateString(GlobalVars, End, true);

            // Like the start-date version, this is a half-open range on DueDate from Start up to
            // but excluding End.
            sRange = "ProjectTasks.DueDate >= " + sDueStartDate + " AND ProjectTasks.DueDate < " + sDueEndDate;

            if (sWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
            // The range is ORed with tasks whose due date is NULL or earlier than the fixed cutoff
            // literal. Those tasks therefore pass every due-date filter.
            sWhere += "((" + sRange + ") OR (ProjectTasks.DueDate IS NULL OR ProjectTasks.DueDate < '2000-01-01'))";
        }

        //-----------------------------------------------------------------------------------------------------

        public void AddProjectWhereClause(string sFilter, ref string sWhere)
        {
            // Dispatches on the filter's prefix. A folder-list prefix goes to AddFolderWhereClause
            // and 'PORT:' to AddPortfolioWhereClause. Anything else is treated as a project name
            // or ID.
            if (string.IsNullOrEmpty(sFilter) == true) return;
            if (string.Compare(sFilter, "All projects") == 0) return;

            if (sFilter.Trim().IndexOf(FOLDERLISTPREFIX) == 0)
            {
                AddFolderWhereClause(sFilter, ref sWhere);
                return;
            }

            if (sFilter.Trim().IndexOf("PORT:") == 0)
            {
                AddPortfolioWhereClause(sFilter, ref sWhere);
                return;
            }

            string sProjectId = sFilter.Trim();

            // Project name is probably the equal to the project summary task name, so we need our own query here
            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            ProjectSet.sDbNameColumn = "[Name]";
            sProjectId = ProjectSet.QueryByNameOrId(sProjectId);
            if (string.IsNullOrEmpty(sProjectId) == true) return;

            // Single quotes in the resolved ID are doubled so it stays a valid SQL string literal.
            string sProjectWhere = "ProjectTasks.ProjectID = '" + sProjectId.Replace("'", "''") + "'";

            if (sWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
            sWhere += "(" + sProjectWhere + ")";
        }

        //-----------------------------------------------------------------------------------------------------

        public void AddFolderWhereClause(string sFilter, ref string sWhere)
        {
            if (string.IsNullOrEmpty(sFilter) == true) return;
            if (string.Compare(sFilter, "All folders") == 0) return;

            // Replace removes every occurrence of the prefix, not only the leading one. The 'All
            // folders' check is repeated because that value may only appear once the prefix is
            // gone.
            if (sFilter.Trim().IndexOf(FOLDERLISTPREFIX) == 0)
                sFilter = sFilter.Trim().Replace(FOLDERLISTPREFIX, "");

            if (string.Compare(sFilter, "All folders") == 0) return;

            string sSafeFilter = sFilter.Replace("'", "''");

            if (sWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
            // Matches the folder itself or any subfolder written as folder plus ':' plus more. The
            // filter 'Eng' matches 'Eng' and 'Eng:Tools' but not 'Engineering'.
            sWhere += "(Projects.Folder = '" + sSafeFilter + "' OR Projects.Folder LIKE '" + sSafeFilter + ":%')";
        }

        //-----------------------------------------------------------------------------------------------------

        public override void AddUserWhereClause(string sFilter, string sDbUserIdColumn, ref string sWhere)
        {
            // The 'All users' comparison ignores case. It does not remove user filtering: it falls
            // back to the logged-in user's visibility rules in AddLoginUserWhereClause.
            if (string.IsNullOrEmpty(sFilter) == true || string.Compare(sFilter, "All users", true) == 0)
            {
                AddLoginUserWhereClause(sDbUserIdColumn, ref sWhere);
                return;
            }

            string sUserId = sFilter;
            // The filter is first tried as a user ID. If no user is found, it is looked up by
            // name, and an unknown name also falls back to the logged-in user's rules.
            UserSet UserSet = GetUserSet(sUserId, false);
            if (UserSet == null)
            {
                // Try to find the user by name
                UserSet = new UserSet(GlobalVars);
                sUserId = UserSet.QueryByName(sFilter);
                if (string.IsNullOrEmpty(sUserId) == true)
                {
                    AddLoginUserWhereClause(sDbUserIdColumn, ref sWhere);
                    return;
                }
            }

            // Selecting the top-level parent adds no condition, so every task is visible for that
            // choice.
            if (UserSet.IsTopLevelParent() == true) return;

            ProjectTaskSet Set = new ProjectTaskSet(GlobalVars);
            // A fresh ProjectTaskSet builds the condition, so this set's own state is not
            // involved. An empty result falls back to the login restriction rather than adding
            // nothing.
            string sUserWhere = Set.BuildUserQueryString(sUserId);
            if (string.IsNullOrEmpty(sUserWhere) == true)
            {
                AddLoginUserWhereClause(sDbUserIdColumn, ref sWhere);
                return;
            }

            if (sWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
            sWhere += "(" + sUserWhere + ")";
        }

        //-----------------------------------------------------------------------------------------------------

        public override void AddLoginUserWhereClause(string sDbUserIdColumn, ref string sWhere)
        {
            // No logged-in user or no user ID means no restriction is added.
            if (GlobalVars.UserLogin == null) return;
            if (string.IsNullOrEmpty(GlobalVars.UserLogin.sUserId)) return;

            UserSet LoggedInUserSet = GetUserSet(GlobalVars.UserLogin.sUserId, false);
            if (LoggedInUserSet == null) return;

            bool bAdmin = LoggedInUserSet.IsAdmin();

            // Build the data list of IDs this user is allowed to see
            List<string> USER_ids = new List<string>();
            List<string> GROUP_ids = new List<string>();
            OrgObjectSet OrgObjectSet = new OrgObjectSet(GlobalVars);
            // Fills USER_ids with the users the login user is assigned to see and GROUP_ids with
            // the assigned groups. The lists decide which branch builds the condition.
            OrgObjectSet.QueryObjectAssignmentsNonGroupUsers(GlobalVars.UserLogin.sUserId, out USER_ids, out GROUP_ids);

            // If we are a member of the top level group then show everything,
            // no need for user combination string
            {
                UserSet = new UserSet(GlobalVars);
                bool bContainsTLG = UserSet.ContainsTopLevelGroup(GROUP_ids);
                string sUserWhere = "";

                // With at least one visible user and no top-level group, the condition is the OR
                // of each user's query. For users A and B it becomes (queryA OR queryB), and users
                // whose query is empty are skipped.
                if (USER_ids.Count > 0 && bContainsTLG == false)
                {
                    foreach (string sUserId in USER_ids)
                    {
                        ProjectTaskSet Set = new ProjectTaskSet(GlobalVars);
                        string sUserQuery = Set.BuildUserQueryString(sUserId);
                        if (string.IsNullOrEmpty(sUserQuery) == false)
                        {
                            if (string.IsNullOrEmpty(sUserWhere) == false)
                                sUserWhere += " OR ";
                            sUserWhere += sUserQuery;
                        }
                    }
                }
                else
                {
                    // Admins don't need the filtering because they have the top level group and can see everything,
                    // for efficiency skip putting the query together
                    ProjectTaskSet Set = new ProjectTaskSet(GlobalVars);
                    // This branch runs when there are no visible users or the top-level group is
                    // present. Admins return without a condition; everyone else is limited to
                    // their own tasks.
                    if (bAdmin == true) return;
                    sUserWhere += Set.BuildUserQueryString(GlobalVars.UserLogin.sUserId);
                }

                // An empty combined condition adds nothing, which leaves the list unrestricted.
                if (string.IsNullOrEmpty(sUserWhere) == true)
                    return;

                if (sWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
                sWhere += "(" + sUserWhere + ")";
            }

            return;
        }

        //-----------------------------------------------------------------------------------------------------

        public void AddPortfolioWhereClause(string sFilter, ref string sWhere)
        {
            if (string.IsNullOrEmpty(sFilter) == true) return;
            if (string.Compare(sFilter, "All portfolios") == 0) return;

            // Every 'PORT:' is removed from the trimmed filter before the lookup. The remainder
            // may be a portfolio name or ID, and an unmatched value adds nothing.
            string sPortfolioId = sFilter.Trim();
            if (sPortfolioId.IndexOf("PORT:") == 0)
                sPortfolioId = sPortfolioId.Replace("PORT:", "");

            PortfolioSet PortfolioSet = new PortfolioSet(GlobalVars);
            sPortfolioId = PortfolioSet.QueryByNameOrId(sPortfolioId);
            if (string.IsNullOrEmpty(sPortfolioId) == true) return;

            // A portfolio here is a project type, so the condition compares the project's
            // ProjectTypeID. It relies on the Projects join being present in the FROM clause.
            string sPortfolioWhere = "Projects.ProjectTypeID = '" + sPortfolioId.Replace("'", "''") + "'";

            if (sWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
            sWhere += "(" + sPortfolioWhere + ")";
        }

        //-----------------------------------------------------------------------------------------------------

        public void AddInactiveProjectsWhereClause(ref string sWhere)
        {
            if (sWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
            // Keeps only tasks whose project is active, and needs Projects in the FROM clause;
            // BuildInactiveFromClause supplies it. Tasks with no project have a NULL Active value
            // and are excluded.
            sWhere += "(Projects.Active = 1)";
        }

        //-----------------------------------------------------------------------------------------------------

        public void AddAssignedUserWhereClause(RecordsetGridDisplayOptions DisplayOptions, ref string sWhere)
        {
            string sCurrFilteredUser = "";
            string sDefUserId = "";
            // GetFilteredUser decides which user the display options currently filter on. If that
            // is empty, sWhere is left untouched.
            DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, true, out sCurrFilteredUser, out sDefUserId);

            if (string.IsNullOrEmpty(sCurrFilteredUser) == false)
            {
                string sFilter = BuildUserQueryString(sCurrFilteredUser);
                
                // Unlike the other Add methods, this one joins with a bare AND and newline and
                // does not wrap the fragment in parentheses. sWhere may be null here, and C#
                // concatenation then yields just the new fragment.
                if(sWhere != null && sWhere.Length > 0)
                    sWhere += " AND\r\n";

                sWhere += sFilter;
            }
        }

        //-----------------------------------------------------------------------------------------------------

        public override void AddBillingWhereClause(string sFilter, string sDbBillableColumn, ref string sWhere)
        {
            if (string.IsNullOrEmpty(sFilter) == true) return;
            if (string.Compare(sFilter, "All billing", true) == 0) return;

            // All three billable choices produce the same non-zero test on the billable column.
            // Only 'Not billable' tests for zero.
            string sBillingWhere = "";
            switch (sFilter)
            {
                case "Not billable":
                    sBillingWhere = sDbBillableColumn + " = 0";
                    break;

                case "Billable, billed and unbilled":
                    sBillingWhere = sDbBillableColumn + " <> 0";
                    break;

                case "Billable, unbilled":
                    sBillingWhere = sDbBillableColumn + " <> 0";
                    break;

                case "Billable, billed":
                    sBillingWhere = sDbBillableColumn + " <> 0";
                    break;
            }

            // An unrecognised filter leaves sBillingWhere empty, so no AND is added and appending
            // the empty string changes nothing.
            if (sWhere.Length > 0 && sBillingWhere.Length > 0) sWhere += " AND\r\n    "; // New line solves the ADO 1001 character where expression limit
            sWhere += sBillingWhere;
        }

        //-----------------------------------------------------------------------------------------------------

        public void CheckSetProjectTaskStartDate(TaskSet TaskSet)
        {
            // Works from a TaskSet linked to a project task. Unlinked tasks and start dates before
            // 1970 end the method without changes.
            string sLinkedProjectTaskId = TaskSet.GetValue("ProjectTaskID");
            if (string.IsNullOrEmpty(sLinkedProjectTaskId)) return;

            // Only project tasks with a single related task need to have the task's start propagate to the project task
            DateTime Start = TaskSet.GetStartDate();
            if (Start.Year < 1970) return;

            BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
            // Counts the tasks linked to the same project task. Only a count of exactly one
            // continues; zero, several or an unparsable result all return.
            string sCount = BaseDataSet.ExecuteSqlWithResult("SELECT COUNT(*) AS RETURN_VALUE from Tasks WHERE Tasks.ProjectTaskID = '" + sLinkedProjectTaskId.Replace("'", "''") + "'");

            long nCount = Globals.StringToLong(sCount);
            if (nCount != 1) return;

            ProjectTaskSet ProjectTaskSet = GetProjectTaskSet(sLinkedProjectTaskId, false);
            if (ProjectTaskSet == null) return;
            // A project task with predecessors keeps the start its dependency logic gives it, so
            // the linked task's start is not copied.
            if (ProjectTaskSet.HasPredecessors() == true) return;

            ArrayList NewValuesAudit = new ArrayList();
            // SetStartDateUpdate records the changed values in NewValuesAudit. SetModified and
            // Update then write the record.
            ProjectTaskSet.SetStartDateUpdate(Start, ref NewValuesAudit);
            ProjectTaskSet.SetModified();
            ProjectTaskSet.Update();

            // Calls GetProjectTaskSet again for the same GUID with the flag set to true after the
            // database update.
            GetProjectTaskSet(ProjectTaskSet.GetGUID(), true);

            // Update successor task dates - do this after the project task update to avoid an infinite loop (we don't want to come back here!)
            NewValuesAudit = new ArrayList();
            UpdateSuccessorDatesFromPredecessor(ProjectTaskSet, true, ref NewValuesAudit);

            // The project's overall start and finish are recomputed last, after the task and its
            // successors have their new dates.
            string sProjectId = ProjectTaskSet.GetValue("ProjectID");
            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            ProjectSet.QueryUpdateProjectStartFinish(sProjectId);
        }

        //-----------------------------------------------------------------------------------------------------

        public void QueryUpdateProjectStartFinish()
        {
            string sProjectId = GetValue("ProjectID");
            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            ProjectSet.QueryUpdateProjectStartFinish(sProjectId);
        }

        //-----------------------------------------------------------------------------------------------------

        public override void DeleteRecordAndDependents()
        {
            // Both IDs are read before DeleteRecord, while the current record still holds them.
            // The project ID is needed for the recalculation at the end.
            string sProjectId = GetValue("ProjectID");
            string sProjectTaskId = GetValue("GUID");

            // Unlink from Tasks
            BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
            // Linked Tasks and Materials are not deleted. Their ProjectTaskID is set to an empty
            // string so they no longer point at the removed task.
            BaseDataSet.QueryUpdateDbColumn("Tasks", "ProjectTaskID", sProjectTaskId, "");

            // Unlink from Materials
            BaseDataSet = new BaseDataSet(GlobalVars);
            BaseDataSet.QueryUpdateDbColumn("Materials", "ProjectTaskID", sProjectTaskId, "");

            // Finally delete from ProjectTasks
            DeleteRecord();

            // Removing a task can change the project's span, so its start and finish are
            // recalculated from what remains.
            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            ProjectSet.QueryUpdateProjectStartFinish(sProjectId);
        }

        //-----------------------------------------------------------------------------------------------------

        public BaseDataSet CreateNewProjectTask(string sNewName, DateTime StartDate)
        {
            string sProjectId = "";
            string sSubprojectId = "";
            string sCategoryId = "";

            string sLastStartTaskId = "";
            TaskSet TaskSet = new TaskSet(GlobalVars);
            // Looks for a task record from the last 7 days (7 × 86400 = 604800 seconds). If one is
            // found, the new project task inherits its project, subproject and category; otherwise
            // those fields are set to empty strings.
            if (TaskSet.QueryRecentRecord("", (int)new TimeSpan(7, 0, 0, 0).TotalSeconds, ref sLastStartTaskId) == true)
            {
                sProjectId = TaskSet.GetValue("ProjectID");
                sSubprojectId = TaskSet.GetValue("SubsystemID");
                sCategoryId = TaskSet.GetValue("CategoryID");
            }

            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
            ProjectTaskSet.CreateRecord(); // Creates new GUID
            ProjectTaskSet.SetName(sNewName);
            ProjectTaskSet.SetValue("ProjectID", sProjectId);
            ProjectTaskSet.SetValue("SubsystemID", sSubprojectId);
            ProjectTaskSet.SetValue("CategoryID", sCategoryId);
            // A default DateTime (year 1) or any start in or before 1970 is not applied, leaving
            // the start date unset.
            if (StartDate.Year > 1970)
                ProjectTaskSet.SetStartDateUpdate(StartDate);    // force consistency with constraint logic
            // The record is saved before it is returned, so the caller receives a task already in
            // the database.
            ProjectTaskSet.Update();

            return ProjectTaskSet;
        }

        //-----------------------------------------------------------------------------------------------------

        public override BaseDataSet UIActionCreateNewRecord(string sName, DateTime NewStart, string sUserId)
        {
            // The user is chosen in order: the argument, then the logged-in user, then the first
            // admin. It is used only to find the working hours for the start time.
            if (string.IsNullOrEmpty(sUserId) == true && GlobalVars.UserLogin != null)
                sUserId = GlobalVars.UserLogin.sUserId;

            if (string.IsNullOrEmpty(sUserId) == true)
                sUserId = new UserSet(GlobalVars).QueryFirstAdminUserId();

            ScheduleSet ScheduleSet = new ScheduleSet(GlobalVars);
            if (string.IsNullOrEmpty(sName)) sName = "Project task";
            // A start at midnight (hour 0) with a real date is moved to that user's first working
            // hour on that day, so a date-only click becomes a usable start time. Starts with a
            // non-zero hour are kept as given.
            if (NewStart.Year > 1970 && NewStart.Hour == 0) NewStart = ScheduleSet.GetFirstWorkingHour(sUserId, NewStart);

            return CreateNewProjectTask(sName, NewStart);
        }

        //-----------------------------------------------------------------------------------------------------
        public override string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
        {
            try
            {
                if (string.IsNullOrEmpty(sScriptId) == true) return "";

                // An empty or unknown script ID gives an empty cell, and a script the user may not
                // run gives a fixed message.
                ScriptSet ScriptSet = GetScriptSet(sScriptId, false);
                if (ScriptSet == null)
                    return "";

                if (ScriptSet.CheckAvailableToLoggedInUser() == false)
                    return "Unavailable to this user";

                ScriptSet.Options = DisplayOptions;
                // The script receives the current row's task, project, subproject, category and
                // client IDs as context before running against this set.
                ScriptSet.sScriptTempTaskId = GetValue("GUID");
                ScriptSet.sScriptTempProjectId = GetValue("ProjectID");
                ScriptSet.sScriptTempSubprojectId = GetValue("SubsystemID");
                ScriptSet.sScriptTempCategoryId = GetValue("CategoryID");
                ScriptSet.sScriptTempClientId = GetValue("ClientID");
                return ScriptSet.Run(this);
            }
            catch (Exception ex)
            {
                // Any exception becomes the cell text, so a failing script shows its error message
                // instead of stopping the grid.
                return ex.Message;
            }
        }

        //-----------------------------------------------------------------------------------------------------

        public bool IsCriticalPath()
        {
            // A task without a project is never critical. The calculator is per project and is
            // obtained through GlobalVars.
            string sProjectId = GetValue("ProjectID");
            if (string.IsNullOrEmpty(sProjectId)) return false;
            CriticalPathCalculator CP = GlobalVars.GetCriticalPathCalculator(sProjectId);
            // EnsureComputed must run before IsCritical, GetFloat or GetWhy so that the answer is
            // based on computed results.
            CP.EnsureComputed();
            return CP.IsCritical(GetGUID());
        }

        //-----------------------------------------------------------------------------------------------------

        public double GetTotalFloat()
        {
            string sProjectId = GetValue("ProjectID");
            // A task without a project reports zero float. Otherwise the float comes from the
            // project's calculator for this task's GUID.
            if (string.IsNullOrEmpty(sProjectId)) return 0.0;
            CriticalPathCalculator CP = GlobalVars.GetCriticalPathCalculator(sProjectId);
            CP.EnsureComputed();
            return CP.GetFloat(GetGUID());
        }

        //-----------------------------------------------------------------------------------------------------

        public string GetCriticalPathWhy()
        {
            string sProjectId = GetValue("ProjectID");
            // Returns the calculator's explanation of this task's critical-path status, or an
            // empty string when the task has no project.
            if (string.IsNullOrEmpty(sProjectId)) return "";
            CriticalPathCalculator CPC = GlobalVars.GetCriticalPathCalculator(sProjectId);
            CPC.EnsureComputed();
            return CPC.GetWhy(GetGUID());
        }

        //---------------------------------------------------

        public override bool CanImportDataRow(string[] ImportColumnNames, string[] RowValues, out string sError)
        {
            // Every imported row is accepted with an empty error message, so row validation here
            // never rejects input.
            sError = "";
            return true;
        }
    }
}
