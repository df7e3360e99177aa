/*
 * Builds the rows of a timesheet grid DataTable and the SQL SELECT and WHERE fragments that record
 * sets use to query their data. Project rows lead to task rows selected from the global
 * project-task table and to subsystem group rows nested by parent id, and each task row then has
 * its period columns filled with hours summed over the dates stored on each column. A time-off
 * group, with one row per reason the user may see, is built the same way. Metadata travels through
 * ExtendedProperties: a table's "Recordset" points to its BaseDataSet, and a column may carry a
 * "GridColumn" and "ColumnStartDate"/"ColumnEndDate". The where helpers take the where string by
 * ref and join a new parenthesised clause with " AND " only when the string already has text, so
 * several filters can be chained onto one string.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;


namespace cysafen
{
    public partial class BaseDataSet : DataSet
    {
        /// <summary>
        /// Adds the rows for one project: its tasks that have no subsystem come first at nLevel,
        /// then the subsystem tree whose top entries have an empty ParentUID. The count returned is
        /// the sum of both calls. No row for the project itself is added here.
        /// </summary>
        private void AddTimesheetProjectTaskRows(TimesheetGridDisplayOptions DisplayOptions, BaseDataSet TimesheetRecordset, DataRow TimesheetProjectRow, DataRow ProjectRow, int nLevel, ref DataTable TimesheetDataTable, ArrayList PeriodColumnNames, out int nRowsAdded)
        {
            nRowsAdded = 0;
            string sProjectId = ProjectRow["GUID"].ToString();
            string sProjectName = ProjectRow["Name"].ToString();
            int nTskRowsAdded;
            int nSysRowsAdded;
            // An empty subsystem id makes the task query match only tasks whose SubsystemID is
            // null or empty.
            AddTimesheetProjectTaskRows(DisplayOptions, TimesheetRecordset, sProjectId, "", nLevel, ref TimesheetDataTable, PeriodColumnNames, out nTskRowsAdded);
            nSysRowsAdded = 0;
            SubprojectSet SubsystemSet = GetGlobalSubprojectSet(false);
            // All of the project's subsystems at every depth are selected in one step; the
            // recursive call below picks out each level from this same array by ParentUID.
            DataRow[] ProjectSubsystemRows = SubsystemSet.Tables[SubsystemSet.sDbTable].Select("ProjectUID = '" + sProjectId + "'");
            AddTimesheetSubprojectTaskRows(DisplayOptions, TimesheetRecordset, ProjectSubsystemRows, "", nLevel, ref TimesheetDataTable, PeriodColumnNames, out nSysRowsAdded);
            nRowsAdded += nTskRowsAdded + nSysRowsAdded;
        }
        /// <summary>
        /// Recursively adds subsystem group rows. Each call scans the whole array and keeps only
        /// rows whose ParentUID equals sParentId. For each match it adds a group row at nLevel,
        /// then that subsystem's tasks at nLevel+1, then recurses with the subsystem as the new
        /// parent. For example, A (ParentUID "") with child B gives: A at L, A's tasks at L+1, B at
        /// L+1, B's tasks at L+2. The returned count covers task rows only; the group rows
        /// themselves are not added to it.
        /// </summary>
        private void AddTimesheetSubprojectTaskRows(TimesheetGridDisplayOptions DisplayOptions, BaseDataSet TimesheetRecordset, DataRow[] SubsystemRows, string sParentId, int nLevel, ref DataTable TimesheetDataTable, ArrayList PeriodColumnNames, out int nRowsAdded)
        {
            nRowsAdded = 0;
            // A null or empty array adds nothing and leaves the count at zero.
            if ((SubsystemRows == null) || (SubsystemRows.Length == 0))
                return;
            string sColor;
            // Availability is checked against the user selected in the display options' user
            // filter, resolved against the login.
            string sUserGUID = DisplayOptions.GetFilteredUserId(GlobalVars.UserLogin);

            UserSet UserSet = GetGlobalUserSet();
            // Without the global user set, availability cannot be checked, so no subsystem rows
            // are added.
            if (UserSet == null)
                return;
            foreach (DataRow SubsystemRow in SubsystemRows)
            {
                string sSubsystemId = SubsystemRow["GUID"].ToString();
                string sSubsystemName = SubsystemRow["Name"].ToString();
                string sProjectId = SubsystemRow["ProjectUID"].ToString();
                
                // Group rows always get an empty background colour, unlike task rows, which take
                // the task's own Color.
                sColor = "";
           
                // This subsystem's record set supplies the image name for the group row.
                SubprojectSet SubsystemSet = GetSubprojectSet(sSubsystemId);
                // Both tests must pass. A subsystem that is hidden from the user also hides its
                // whole subtree, because the recursion happens only inside this branch. A DBNull
                // ParentUID converts to "" and so counts as top level.
                if ((string.Compare(SubsystemRow["ParentUID"].ToString(), sParentId) == 0) &&
                    (UserSet.IsObjectAvailableToUser(sSubsystemId, sUserGUID)))
                {
                    DataRow row = TimesheetDataTable.NewRow();
                    row["GUID"] = sSubsystemId;
                    row["Name"] = sSubsystemName;
                    // Summary "1" together with COL_GROUP marks a group row; task rows are written
                    // with Summary "0".
                    row["Summary"] = "1";
                    row[COL_GROUP] = true;
                    row[COL_LEVEL] = nLevel.ToString();
                    row[COL_ROWBKCOLOR] = sColor;
                    row[COL_DBTABLE] = "Subsystems";
                    row[COL_IMAGENAME] = SubsystemSet.GetImageName();
                    TimesheetDataTable.Rows.Add(row);
                    int nTskRowsAdded;
                    int nSysRowsAdded;
                    // The subsystem's own tasks are added before its child subsystems, so in the
                    // grid they appear directly under the group row.
                    AddTimesheetProjectTaskRows(DisplayOptions, TimesheetRecordset, sProjectId, sSubsystemId, nLevel + 1, ref TimesheetDataTable, PeriodColumnNames, out nTskRowsAdded);
                    AddTimesheetSubprojectTaskRows(DisplayOptions, TimesheetRecordset, SubsystemRows, sSubsystemId, nLevel + 1, ref TimesheetDataTable, PeriodColumnNames, out nSysRowsAdded);
                    nRowsAdded += nTskRowsAdded + nSysRowsAdded;
                }
            }

        }
        /// <summary>
        /// Selects the tasks of one project and subsystem from GlobalVars.AllProjectTasksTable and
        /// appends one row per task at nLevel. Each row is counted and then filled with its
        /// calculated values. For project P and an empty subsystem, the filter is "ProjectID = 'P'
        /// AND (SubsystemID IS NULL OR SubsystemID = '')".
        /// </summary>
        private void AddTimesheetProjectTaskRows(TimesheetGridDisplayOptions DisplayOptions, BaseDataSet TimesheetRecordset, string sProjectId, string sSubsystemId, int nLevel, ref DataTable TimesheetDataTable, 
            ArrayList PeriodColumnNames, out int nRowsAdded)
        {
            nRowsAdded = 0;
            // When no global task table has been loaded, nothing is added and the count stays
            // zero.
            if (GlobalVars.AllProjectTasksTable == null)
                return;
            //Filter on ProjectId
            string sWhere = "ProjectID = '" + sProjectId + "'";
            //Filter on SubsystemId
            string sWhereSub = "";
            if (!string.IsNullOrEmpty(sSubsystemId))
                sWhereSub += "SubsystemID = '" + sSubsystemId + "'";
            else
                sWhereSub += "(SubsystemID IS NULL OR SubsystemID = '')";
            // Both conditions must hold, so a task belonging to a subsystem never shows up among
            // the project's direct tasks.
            string w = sWhere + " AND " + sWhereSub;
            //Now add the project tasks
            DataRow[] PjtRows = GlobalVars.AllProjectTasksTable.Select(w);
            foreach (DataRow PjtRow in PjtRows)
            {
                string sProjectTaskId = PjtRow["GUID"].ToString();
                string sProjectTaskName = PjtRow["Name"].ToString();
                // The task's own Color column becomes the row's background colour.
                string sColor = PjtRow["Color"].ToString();
                ProjectTaskSet ProjectTaskSet = GetProjectTaskSet(sProjectTaskId);
                DataRow TskRow = TimesheetDataTable.NewRow();
                TskRow["GUID"] = sProjectTaskId;
                TskRow["Name"] = sProjectTaskName;
                TskRow["Summary"] = "0";
                TskRow[COL_LEVEL] = nLevel.ToString();
                TskRow[COL_IMAGENAME] = Images.RECORD_PROJECTTASK_ENABLED;
                TskRow[COL_ROWBKCOLOR] = sColor;
                TskRow[COL_DBTABLE] = "ProjectTasks";
                TskRow[COL_IMAGENAME] = ProjectTaskSet.GetImageName();
                // The row is added to the table first; its period and property columns are then
                // written in place on that same row.
                TimesheetDataTable.Rows.Add(TskRow);
                nRowsAdded++;

                CalcProjectTaskTimesheetRowValues(DisplayOptions, ref TimesheetDataTable, PjtRow, TskRow);
                SetCalculatedRowPropertyValues(TskRow, DisplayOptions);
            }
        }
        /// <summary>
        /// Column names may hold placeholder tags. "TAG-CRLF" becomes a line break and "TAG-SLASH"
        /// becomes "/", so "HoursTAG-CRLFper dayTAG-SLASHweek" becomes "Hours", a new line, "per
        /// day/week". A null table or a table with no columns is left unchanged. DataTable rejects
        /// a rename that would duplicate another column's name.
        /// </summary>
        public void ReplaceDataTableColumnHeaderTags(DataTable DataTable)
        {
            if (DataTable == null)
                return;
            if (DataTable.Columns == null || DataTable.Columns.Count == 0)
                return;
            int nColumns = DataTable.Columns.Count;
            for (int nColumnIdx = 0; nColumnIdx < DataTable.Columns.Count; nColumnIdx++)
            {
                DataColumn Col = DataTable.Columns[nColumnIdx];
                Col.ColumnName = Col.ColumnName.Replace("TAG-CRLF", "\r\n");
                Col.ColumnName = Col.ColumnName.Replace("TAG-SLASH", "/");
            }
        }
        /// <summary>
        /// Reads the task, project and subsystem ids from a project-task row and forwards them with
        /// empty client and category ids. A DBNull SubsystemID is passed as "".
        /// </summary>
        public void CalcProjectTaskTimesheetRowValues(TimesheetGridDisplayOptions DisplayOptions, ref DataTable TimesheetDataTable,
            DataRow ProjectTaskRow, DataRow TimesheetProjectTaskRow)
        {
            string sProjectTaskId = ProjectTaskRow["GUID"].ToString();
            string sProjectTaskName = ProjectTaskRow["Name"].ToString();
            string sProjectId = ProjectTaskRow["ProjectID"].ToString();
            string sSubsystemId = ProjectTaskRow["SubsystemID"].ToString();
            CalcProjectTaskTimesheetRowValues(DisplayOptions, ref TimesheetDataTable, "", sProjectId, sSubsystemId, sProjectTaskId, "", TimesheetProjectTaskRow);
        }
        /// <summary>
        /// Fills every column of one timesheet row. A column that has a ColumnStartDate property is
        /// a period column and gets the total hours for that date range. Any other column takes the
        /// task's property named by its GridColumn.sDbColumn. The table must carry a "Recordset"
        /// extended property; without it the method returns and writes nothing.
        /// </summary>
        public void CalcProjectTaskTimesheetRowValues(TimesheetGridDisplayOptions DisplayOptions, ref DataTable TimesheetDataTable, string sClientId, string sProjectId, string sSubprojectId, string sProjectTaskId, string sCategoryId, 
            DataRow TimesheetProjectTaskRow)
        {
            BaseDataSet TaskRecordset = GetDataTableRecordset(TimesheetDataTable);
            if (TaskRecordset == null)
                return;
            for (int nCol = 0; nCol < TimesheetDataTable.Columns.Count; nCol++)
            {
                DataColumn col = TimesheetDataTable.Columns[nCol];
                if (GetDataColumnExtendedProperty(col, "ColumnStartDate") != null)
                {
                    // A period column must carry both dates as DateTime values; if the end date is
                    // missing, this unboxing cast fails.
                    DateTime dtStart = (DateTime)GetDataColumnExtendedProperty(col, "ColumnStartDate");
                    DateTime dtEnd = (DateTime)GetDataColumnExtendedProperty(col, "ColumnEndDate");
                    RecordSetListValue ListValue = null;
                    // Hours are computed only when the table's recordset is a TaskSet. For any
                    // other recordset the cell is set to DBNull.
                    if (TaskRecordset is TaskSet)
                    {
                        ListValue = ((TaskSet)TaskRecordset).CalcTotalHours(dtStart, dtEnd, sClientId, sProjectId, sSubprojectId, sProjectTaskId, sCategoryId);
                    }
                 
                    // A missing total is stored as DBNull rather than left with an earlier value.
                    object oValue = (ListValue == null) ? Convert.DBNull : ListValue;
                    TimesheetProjectTaskRow[nCol] = oValue;
                } else
                {
                    GridColumn GridColumn = GetDataTableGridColumn(col);
                    if (GridColumn == null)
                        continue;
                    // The name column is skipped because the caller has already written the Name
                    // cell.
                    if (GridColumn.sHeader == COL_NAME)
                        continue;
                    if (string.IsNullOrEmpty(GridColumn.sDbColumn))
                        continue;
                    // The task's record set is looked up once per column. When it is not found,
                    // the cell keeps whatever it held before.
                    ProjectTaskSet ProjectTaskRecordset = GetProjectTaskSet(sProjectTaskId);
                    if (ProjectTaskRecordset == null)
                        continue;
                    object oValue = ProjectTaskRecordset.GetPropertyObjectValue(DisplayOptions, GridColumn.sDbColumn);
                    TimesheetProjectTaskRow[nCol] = oValue;
                }
            }

        }
        /// <summary>
        /// Returns true when the table's source recordset holds at least one row whose ProjectId is
        /// null or empty. It returns false when there is no table, no "Recordset" property, or no
        /// table named sDbTable in that recordset.
        /// </summary>
        private bool TimesheetHasNonProjectHours(DataTable TimesheetDataTable)
        {
            if (TimesheetDataTable == null)
                return false;
            BaseDataSet TsRecordset = GetDataTableRecordset(TimesheetDataTable);
            if (TsRecordset == null)
                return false;
            DataTable SourceDataTable = TsRecordset.Tables[TsRecordset.sDbTable];
            if (SourceDataTable == null)
                return false;
            string sWhereNonProject = "(ProjectId IS NULL OR ProjectId = '')";
            DataRow[] NonProjectRows = SourceDataTable.Select(sWhereNonProject);
            return (NonProjectRows != null) && (NonProjectRows.Length > 0);
        }
        /// <summary>
        /// Appends a "time off" group row at level 0, then one level-1 row per time-off reason the
        /// user may see, each with its period totals filled in. Nothing is added when the filtered
        /// user lacks the view-time-off right, when a Projects filter is set, or when no reasons or
        /// global user set are found.
        /// </summary>
        public virtual void AddTimeOffTimesheetRows(TimesheetGridDisplayOptions DisplayOptions, BaseDataSet TimesheetRecordset, ref DataTable TimesheetDataTable,
            ArrayList PeriodColumnNames)
        {
            // Access defaults to true, so the right is checked only when a filtered user set
            // exists.
            bool bHasViewTOAccess = true;
            UserSet UserSet = DisplayOptions.GetFilteredUserSet(GlobalVars.UserLogin);
            if (UserSet != null)
                bHasViewTOAccess = UserSet.HasRight(UserSet.UR_VIEW_TO);
            if (!bHasViewTOAccess)
                return;
            // Falls back to the logged-in user's id when the display options name no user set.
            string sUserId = (UserSet != null) ? UserSet.GetGUID() : GlobalVars.UserLogin.sUserId;
            string sProjectFilter = DisplayOptions.GetFilterValue("Projects");
            // Any non-empty Projects filter suppresses every time-off row.
            if (!string.IsNullOrEmpty(sProjectFilter))
                return;

            TimeOffReasonSet TimeOffReasonSet = new TimeOffReasonSet(GlobalVars);
            // All reasons are loaded; the per-user filtering happens in the loop below.
            TimeOffReasonSet.QueryAll();
            DataTable TimeOffReasonDataTable = TimeOffReasonSet.Tables[TimeOffReasonSet.sDbTable];
            if (TimeOffReasonDataTable == null)
                return;
            if (TimeOffReasonDataTable.Rows == null)
                return;
            if (TimeOffReasonDataTable.Rows.Count == 0)
                return;
            UserSet GlobalUserSet = GetGlobalUserSet();
            if (GlobalUserSet == null)
                return;
            TimeOffSet TimeOffSet = new TimeOffSet(GlobalVars);
            DataRow GroupRow = TimesheetDataTable.NewRow();
            // A fixed marker string stands in for the GUID because the group row has no record
            // behind it.
            GroupRow["GUID"] = "TIME_OFF_GROUP_NO_GUID";
            GroupRow["Name"] = TimeOffSet.sDisplayName;
            GroupRow["Summary"] = "1";
            GroupRow[COL_GROUP] = true;
            GroupRow[COL_LEVEL] = "0";
            GroupRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            // The background is stored as text: the integer ARGB value of DeepSkyBlue after it has
            // passed through Globals.SwapRedAndBlue.
            GroupRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.DeepSkyBlue).ToArgb().ToString();
            GroupRow[COL_DBTABLE] = TimeOffSet.sDbTable;
            GroupRow[COL_IMAGENAME] = TimeOffSet.GetImageName();
            // The group row is added even if none of the reasons below pass their checks.
            TimesheetDataTable.Rows.Add(GroupRow);

            // A reason is skipped when its record set cannot be found or when it is not available
            // to the user resolved above.
            foreach (DataRow sample_itr in TimeOffReasonDataTable.Rows)
            {
                string sTimeOffReasonId = sample_itr["GUID"].ToString();
                TimeOffReasonSet TimeOffReasonRecordset = GetTimeOffReasonSet(sTimeOffReasonId);
                if (TimeOffReasonRecordset == null)
                    continue;
                if (!GlobalUserSet.IsObjectAvailableToUser(sTimeOffReasonId, sUserId))
                    continue;
                DataRow row = TimesheetDataTable.NewRow();
                row["GUID"] = sTimeOffReasonId;
                row["Name"] = TimeOffReasonRecordset.GetName();
                row[COL_LEVEL] = "1";
                row[COL_DBTABLE] = TimeOffReasonRecordset.sDbTable;
                row[COL_IMAGENAME] = TimeOffReasonRecordset.GetImageName();
                TimesheetDataTable.Rows.Add(row);
                // The row is added first and then filled in place, in the same way as project-task
                // rows.
                CalcTimeOffTimesheetRowValues(DisplayOptions, ref TimesheetDataTable, sTimeOffReasonId, row);
            }
        }
        /// <summary>
        /// Fills one time-off reason row. Period columns get QueryTotalHours for that reason over
        /// the column's dates, using a new TimeOffSet for each column. Of the non-period columns,
        /// only the one headed "Remaining" is written; the others are left as they are.
        /// </summary>
        public void CalcTimeOffTimesheetRowValues(TimesheetGridDisplayOptions DisplayOptions, ref DataTable TimesheetDataTable, string sTimeOffReasonId,
            DataRow TimesheetTimeOffReasonRow)
        {
            for (int nCol = 0; nCol < TimesheetDataTable.Columns.Count; nCol++)
            {
                DataColumn col = TimesheetDataTable.Columns[nCol];
                if (GetDataColumnExtendedProperty(col, "ColumnStartDate") != null)
                {
                    DateTime dtStart = (DateTime)GetDataColumnExtendedProperty(col, "ColumnStartDate");
                    DateTime dtEnd = (DateTime)GetDataColumnExtendedProperty(col, "ColumnEndDate");
                    TimeOffSet TimeOffSet = new TimeOffSet(GlobalVars);
                    // The display options are passed through, so the total follows the grid's
                    // active filters as QueryTotalHours applies them.
                    RecordSetListValue ListValue = TimeOffSet.QueryTotalHours(DisplayOptions, dtStart, dtEnd, sTimeOffReasonId);
                    object oValue = (ListValue == null) ? Convert.DBNull : ListValue;
                    TimesheetTimeOffReasonRow[nCol] = oValue;
                }
                else
                {
                    GridColumn GridColumn = GetDataTableGridColumn(col);
                    if (GridColumn == null)
                        continue;
                    if (GridColumn.sHeader == COL_NAME)
                        continue;
                    if (string.IsNullOrEmpty(GridColumn.sDbColumn))
                        continue;
                    // The header must be "Remaining" and the column must also have a non-empty
                    // sDbColumn; otherwise the earlier checks skip it.
                    if (GridColumn.sHeader == "Remaining")
                    {
                        TimeOffReasonSet TOReasonRecordset = GetTimeOffReasonSet(sTimeOffReasonId);
                        if (TOReasonRecordset == null)
                            continue;
                        string sEmployeeId, sEmployeeName;
                        // The employee comes from the display options' user filter; when none is
                        // resolved, the logged-in user is used instead.
                        DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, false, out sEmployeeId, out sEmployeeName);
                        if (string.IsNullOrEmpty(sEmployeeId))
                            sEmployeeId = GlobalVars.UserLogin.sUserId;
                        double dHoursRemaining = 0;
                        TimeOffPolicySet TimeOffPolicySet = new TimeOffPolicySet(GlobalVars);
                        // GetAvailableHours is read from the same set instance after its policy
                        // query has run. When the employee has no policy for this reason, the
                        // remaining hours stay at 0.
                        string sPolicyId = TimeOffPolicySet.QueryEmployeeReasonPolicy(sEmployeeId, sTimeOffReasonId);
                        if (!string.IsNullOrEmpty(sPolicyId))
                            dHoursRemaining = TimeOffPolicySet.GetAvailableHours();
                        // The value is stored as a fixed three-decimal string, so 12.5 becomes
                        // "12.500" in the current culture's format.
                        string sHoursRemaining = dHoursRemaining.ToString("F3");
                        TimesheetTimeOffReasonRow[nCol] = sHoursRemaining;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the distinct ProjectID values of the table, found through DataView.ToTable with
        /// distinct set to true. A DBNull ProjectID appears in the list as "". A null table gives
        /// an empty list.
        /// </summary>
        public List<string> GetAllProjectIds(DataTable table)
        {
            List<string> lstProjectIds = new List<string>();
            if (table == null)
                return lstProjectIds;
            DataView view = new DataView(table);
            DataTable distinctValues = view.ToTable(true, "ProjectID");
            if (distinctValues == null)
                return lstProjectIds;
            foreach (DataRow row in distinctValues.Rows)
                lstProjectIds.Add(row["ProjectID"].ToString());
            return lstProjectIds;
        }
        public List<string> GetAllProjectIds()
        {
            // Uses this set's own table, named by sDbTable. The indexer returns null when no such
            // table exists, and the overload then returns an empty list.
            DataTable SourceDataTable = Tables[sDbTable];
            return GetAllProjectIds(SourceDataTable);
        }
        /// <summary>
        /// Returns the distinct ProjectTaskID values of this set's sDbTable table. When that table
        /// is missing, the list is empty.
        /// </summary>
        public List<string> GetAllProjectTaskIds()
        {
            //add ProjectTask GUIDs to array ...
            List<string> lstProjectTaskIds = new List<string>();
            DataTable SourceDataTable = Tables[sDbTable];
            if (SourceDataTable == null)
                return lstProjectTaskIds;
            DataView view = new DataView(SourceDataTable);
            DataTable distinctValues = view.ToTable(true, "ProjectTaskID");
            if (distinctValues == null)
                return lstProjectTaskIds;
            foreach (DataRow row in distinctValues.Rows)
                lstProjectTaskIds.Add(row["ProjectTaskID"].ToString());
            return lstProjectTaskIds;
        }
        public string GetAllProjectTaskIdsAsString()
        {
            // Ids are joined with a plain comma and no quotes or spaces, so "a" and "b" become
            // "a,b"; an empty list gives "".
            return string.Join(",", GetAllProjectTaskIds());            
        }
        /// <summary>
        /// Returns the BaseDataSet stored under the table's "Recordset" extended property, or null
        /// when the table or the property is absent. A value of any other type makes the cast
        /// throw.
        /// </summary>
        public static BaseDataSet GetDataTableRecordset(DataTable DataTable)
        {
            if (DataTable == null)
                return null;
            if (DataTable.ExtendedProperties == null || DataTable.ExtendedProperties.Count == 0)
                return null;
            if (DataTable.ExtendedProperties["Recordset"] == null)
                return null;
            return (BaseDataSet)DataTable.ExtendedProperties["Recordset"];
        }
        public static GridColumn GetDataTableGridColumn(DataTable GridDataTable, int idx)
        {
            if (GridDataTable == null ||
                 GridDataTable.Columns == null ||
                 GridDataTable.Columns.Count == 0)
                return null;
            // An index outside 0 to Count-1 returns null instead of throwing.
            if ((idx < 0) || (idx >= GridDataTable.Columns.Count))
                return null;
            return GetDataTableGridColumn(GridDataTable.Columns[idx]);
        }
        public static GridColumn GetDataTableGridColumn(DataColumn DataColumn)
        {
            // Returns null when the column has no "GridColumn" property, because the lookup below
            // is null-safe.
            return (GridColumn)GetDataColumnExtendedProperty(DataColumn, "GridColumn");
        }
        /// <summary>
        /// Null-safe lookup. It returns null for a null column, for an empty property collection,
        /// or for a key that is not present.
        /// </summary>
        public static object GetDataColumnExtendedProperty(DataColumn DataColumn, string sKey)
        {
            if (DataColumn == null)
                return null;
            if (DataColumn.ExtendedProperties == null || DataColumn.ExtendedProperties.Count == 0)
                return null;
            if (DataColumn.ExtendedProperties[sKey] == null)
                return null;
            return DataColumn.ExtendedProperties[sKey];
        }
        public static double GetDataColumnExtendedPropertyAsDouble(DataColumn DataColumn, string sKey)
        {
            object oValue = GetDataColumnExtendedProperty(DataColumn, sKey);
            if (oValue != null)
                return Globals.StringToDouble(oValue);
            // When the property is absent, the result is 100, not 0.
            return 100;
        }
        public static bool GetDataColumnExtendedPropertyAsBool(DataColumn DataColumn, string sKey)
        {
            object oValue = GetDataColumnExtendedProperty(DataColumn, sKey);
            if (oValue != null)
                return Globals.StringToBool(oValue);
            // When the property is absent, the result is false.
            return false;
        }
        public static string GetDataColumnExtendedPropertyAsString(DataColumn DataColumn, string sKey)
        {
            object oValue = GetDataColumnExtendedProperty(DataColumn, sKey);
            // The "as" cast gives null when the stored value is not a string, so "" is returned
            // only when the property is absent.
            if (oValue != null)
                return oValue as string;
            return "";
        }
        /// <summary>
        /// Gives every column of the first table that lacks a "GridColumn" property a new one,
        /// using the column name as both header and database column; a column "Hours" gets header
        /// and sDbColumn "Hours". Columns that already have one are left alone.
        /// </summary>
        public void AddStGridColumnsByColumnName()
        {
            if (Tables == null || Tables.Count == 0)
                return;
            if (Tables[0].Columns == null || Tables[0].Columns.Count == 0)
                return;
            foreach (DataColumn Col in Tables[0].Columns)
            {
                GridColumn GridColumn = GetDataTableGridColumn(Col);
                if (GridColumn == null)
                {
                    GridColumn = new GridColumn(GlobalVars);
                    GridColumn.sHeader = Col.ColumnName;
                    GridColumn.sDbColumn = Col.ColumnName;
                    Col.ExtendedProperties.Add("GridColumn", GridColumn);
                }
            }
        }
        //############################################
        //
        // Queries
        //
        //############################################
        public virtual BaseDataSet QueryTimesheet(TimesheetGridDisplayOptions DisplayOptions, out string sSql)
        {
            // The base version runs no query: it returns null and an empty SQL string.
            sSql = "";
            return null;
        }
        /// <summary>
        /// The base where clause applies only the "Date range" filter, against this table's Created
        /// column. The range bounds it outputs are not passed back to the caller. Null options give
        /// "".
        /// </summary>
        public virtual string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            if (DisplayOptions == null)
                return "";
            string sWhere = "";
            DateTime dtRangeStart, dtRangeEnd;
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Date range"), sDbTable + ".Created", ref sWhere, out dtRangeStart, out dtRangeEnd);
            return sWhere;
        }

        public virtual string BuildCustomWhereClause(BaseDisplayOptions DisplayOptions)
        {
            if (DisplayOptions == null)
                return "";
            // The "Custom where" filter text is returned exactly as entered.
            return DisplayOptions.GetFilterValue("Custom where");
        }

        /// <summary>
        /// ORs a GUID match for every row already in this set's table. For table Tasks with rows g1
        /// and g2 this gives "[Tasks].GUID = 'g1' OR [Tasks].GUID = 'g2'". The result is not
        /// parenthesised, so callers must wrap it before joining it with AND. An empty table gives
        /// "".
        /// </summary>
        public virtual string BuildRecordGUIDsWhereClause(RecordsetDisplayOptions DisplayOptions)
        {
            string sWhere = "";
            if (Tables[sDbTable] == null || Tables == null)
                return sWhere;
            if (Tables[sDbTable].Rows.Count == 0)
                return sWhere;
            foreach (DataRow row in Tables[sDbTable].Rows)
            {
                string sGUID = row["GUID"].ToString();
                if (!string.IsNullOrEmpty(sWhere))
                    sWhere += " OR ";
                sWhere += "[" + sDbTable + "]." + "GUID = '" + sGUID + "'";
            }
            return sWhere;
        }

        public void ReplaceSelectClauseWithTopRecords()
        {
        }
        /// <summary>
        /// Selects every column of the table, capped at 500 rows, plus the table's name as a
        /// literal in the COL_DBTABLE column. When sFromTable is empty, sDbTable is used.
        /// </summary>
        public virtual string BuildSelectClause(RecordsetDisplayOptions DisplayOptions, string sFromTable)
        {
            if (string.IsNullOrEmpty(sFromTable))
                sFromTable = sDbTable;
            string sSelect = @"SELECT TOP 500
    " + sFromTable + @".* ,
    '" + sFromTable + "' AS '" + COL_DBTABLE + "'";
            return sSelect;
        }
        /// <summary>
        /// Maps this set's name, start, end and value columns onto the fixed calendar aliases,
        /// capped at 500 rows. It adds sImageName and the table name as literals and an empty
        /// recordset column.
        /// </summary>
        public virtual string BuildCalendarSelectClause(RecordsetDisplayOptions DisplayOptions, string sFromTable)
        {
            if (string.IsNullOrEmpty(sFromTable))
                sFromTable = sDbTable;
            string sSelect = @"SELECT TOP 500 
    " + sFromTable + ".GUID AS 'GUID', " + @"
    " + sFromTable + "." + sDbNameColumn + " AS '" + COL_CALN_ITEMNAME + "', " + @"
    " + sFromTable + "." + sDbStartColumn + " AS '" + COL_CALN_ITEMSTART + "', " + @"
    " + sFromTable + "." + sDbEndColumn + " AS '" + COL_CALN_ITEMEND + "', " + @"
    " + sFromTable + "." + sValueLabel + " AS '" + COL_CALN_ITEMHOURS + "', " + @"
    '" + sImageName + "' AS '" + COL_CALN_ITEMIMAGE + "', " + @"
    '" + sFromTable + "' AS '" + COL_DBTABLE + "', " + @"
    '' AS '" + COL_RECORDSET + "'";
            return sSelect;
        }
        /// <summary>
        /// Restricts by the "Users" filter value. An empty filter or "All users" falls back to the
        /// login-user clause. Otherwise the filter is taken as a user id, and if no set is found it
        /// is looked up by name. A single user matches itself and its parent groups. A group
        /// matches its clan, itself and the clan's parent groups. An unknown name, a top-level
        /// parent or an empty clause all fall back to the login-user clause.
        /// </summary>
        public virtual void AddUserWhereClause(string sFilter, string sDbUserIdColumn, ref string sWhere)
        {
            if (string.IsNullOrEmpty(sFilter) || (string.Compare(sFilter, "All users", ignoreCase: true) == 0))
            {
                AddLoginUserWhereClause(sDbUserIdColumn, ref sWhere);
                return;
            }
            string sUserId = sFilter;
            UserSet UserSet = GetUserSet(sUserId);
            if (UserSet == null)
            {
                UserSet = new UserSet(GlobalVars);
                // After a name lookup, the later IsTopLevelParent and IsGroup checks run on this
                // newly queried set.
                sUserId = UserSet.QueryByName(sFilter);
                if (string.IsNullOrEmpty(sUserId))
                {
                    AddLoginUserWhereClause(sDbUserIdColumn, ref sWhere);
                    return;
                }
            }
            if (UserSet.IsTopLevelParent())
            {
                AddLoginUserWhereClause(sDbUserIdColumn, ref sWhere);
                return;
            }
            string sClause = "";
            if (!UserSet.IsGroup())
                sClause = CreateUserWhere(sDbUserIdColumn, sUserId, true);
            else
                sClause = CreateGroupWhere(sDbUserIdColumn, sUserId, true, true);
            if (string.IsNullOrEmpty(sClause))
            {
                AddLoginUserWhereClause(sDbUserIdColumn, ref sWhere);
                return;
            }
            if (sWhere.Length > 0)
                sWhere += " AND\r\n    ";
            sWhere += "(" + sClause + ")";
        }
        /// <summary>
        /// Matches the user id and, when asked, each parent id returned by QueryParentIds. For user
        /// u with parent g1 the result is "col = 'u' OR col = 'g1'", with the two parts separated
        /// by a line break and indentation.
        /// </summary>
        public virtual string CreateUserWhere(string sDbUserIdColumn, string sUserId, bool bIncludeGroupsAbove)
        {
            string sWhere = sDbUserIdColumn + " = '" + EscapeSqlLiteral(sUserId) + "'";
            UserSet UserSet = new UserSet(GlobalVars);
            if (bIncludeGroupsAbove)
            {
                List<string> sIds = new List<string>();
                sIds.Add(sUserId);
                List<string> sParentIds = UserSet.QueryParentIds(sIds);
                foreach (string sParentId in sParentIds)
                {
                    if (!string.IsNullOrEmpty(sWhere))
                        sWhere += " OR\r\n    ";
                    sWhere += sDbUserIdColumn + " = '" + sParentId + "'";
                }
            }
            return sWhere;
        }
        /// <summary>
        /// ORs together every clan member of the group, then optionally the group's own id, then
        /// optionally the parents of the clan members. The result is empty when the group has no
        /// clan members and both flags are false.
        /// </summary>
        public virtual string CreateGroupWhere(string sDbUserIdColumn, string sUserId, bool bIncludeThisUserId, bool bIncludeGroupsAbove)
        {
            string sWhere = "";

            UserSet UserSet = GetGlobalUserSet();
            List<string> sIds = new List<string>();
            UserSet.GetClanUsers(sUserId, sIds, false, true);

            foreach (string sId in sIds)
            {
                if (!string.IsNullOrEmpty(sWhere))
                    sWhere += " OR\r\n    ";
                sWhere += sDbUserIdColumn + " = '" + sId + "'";
            }
            if (bIncludeThisUserId)
            {
                if (!string.IsNullOrEmpty(sWhere))
                    sWhere += " OR\r\n    ";
                sWhere += sDbUserIdColumn + " = '" + EscapeSqlLiteral(sUserId) + "'";
            }
            if (bIncludeGroupsAbove)
            {
                UserSet = new UserSet(GlobalVars);
                // The parents are queried for the clan member ids, not for sUserId itself.
                List<string> sParentIds = UserSet.QueryParentIds(sIds);
                foreach (string sParentId in sParentIds)
                {
                    if (!string.IsNullOrEmpty(sWhere))
                        sWhere += " OR\r\n    ";
                    sWhere += sDbUserIdColumn + " = '" + sParentId + "'";
                }
            }
            return sWhere;
        }
        /// <summary>
        /// Returns "(col = 'u')" for a single user, or an OR list of the group's non-group members
        /// in parentheses. An empty id, an unknown id or a top-level group gives "", meaning no
        /// restriction. A group with no members returns the unparenthesised clause col =
        /// 'NO_USER_IDS'.
        /// </summary>
        public string BuildUserQueryString(string sUserId, string sDbColumn)
        {
            if (string.IsNullOrEmpty(sUserId))
                return "";
            UserSet UserSet = GetUserSet(sUserId);
            if (UserSet == null)
                return "";
            if (UserSet.IsTopLevelGroup())  //dont need where clause
                return "";

            string sWhere = "";
            sWhere += "\r\n    (";
            if (!UserSet.IsGroup())
                sWhere += sDbColumn + " = '" + sUserId + "'";
            else
            {
                List<string> sUserClanIds = new List<string>();
                UserSet GlobalUserSet = GetGlobalUserSet();
                GlobalUserSet.GetUserClanNonGroupIds(sUserId, sUserClanIds);
                int nUserClansCount = sUserClanIds.Count;
                if (nUserClansCount == 0)
                    return sDbColumn + " = 'NO_USER_IDS'";
                for (int nClanIdIdx = 0; nClanIdIdx < nUserClansCount; nClanIdIdx++)
                {
                    string sUserClanId = sUserClanIds[nClanIdIdx];
                    if (nClanIdIdx > 0)
                        sWhere += "\r\n    OR ";
                    sWhere += sDbColumn + " = '" + sUserClanId + "'";
                }
            }
            sWhere += ")";
            // Trimming removes the leading line break so the result starts with "(".
            sWhere = sWhere.Trim();
            if (sWhere == "()")
                sWhere = "";
            return sWhere;
        }
        /// <summary>
        /// Restricts records to what the logged-in user may see. Users assigned to the login give a
        /// clause matching them, their parents and the login itself. Without assignments, an admin
        /// gets no restriction and anyone else gets only themselves. The login's own parent groups
        /// are then always added.
        /// </summary>
        public virtual void AddLoginUserWhereClause(string sDbUserIdColumn, ref string sWhere)
        {
            if (GlobalVars.UserLogin == null)
                return;
            if (string.IsNullOrEmpty(GlobalVars.UserLogin.sUserId))
                return;
            UserSet LoginUserSet = GetUserSet(GlobalVars.UserLogin.sUserId);
            if (LoginUserSet == null)
                return;
            bool bIsAdmin = LoginUserSet.IsAdmin();
            List<string> sAssignedUserIds = new List<string>();
            List<string> sAssignedUserAssignmentIds = new List<string>();
            OrgObjectSet OrgObjectSet = new OrgObjectSet(GlobalVars);
            OrgObjectSet.QueryObjectAssignmentsNonGroupUsers(GlobalVars.UserLogin.sUserId, out sAssignedUserIds, out sAssignedUserAssignmentIds);
            foreach (string sAssignedUserAssignmentId in sAssignedUserAssignmentIds)
            {
                UserSet AssignedSetGroup = GetUserSet(sAssignedUserAssignmentId);
                if (AssignedSetGroup == null)
                    continue;
                string sAssignedGroupName = AssignedSetGroup.GetName();
                // Being assigned to any top-level group means no restriction at all: the method
                // returns before adding anything.
                if (AssignedSetGroup.IsTopLevelGroup())
                    return;
            }
            UserSet UserSet = new UserSet(GlobalVars);
            string sClause = "";
            if (sAssignedUserIds.Count > 0)
            {
                foreach (string sAssignedId in sAssignedUserIds)
                {
                    if (!string.IsNullOrEmpty(sClause))
                        sClause += " OR\r\n    ";
                    sClause += sDbUserIdColumn + " = '" + sAssignedId + "'";
                }
                List<string> sParentIds = UserSet.QueryParentIds(sAssignedUserIds);
                foreach (string sParentId in sParentIds)
                {
                    if (!string.IsNullOrEmpty(sClause))
                        sClause += " OR\r\n    ";
                    sClause += sDbUserIdColumn + " = '" + sParentId + "'";
                }
                if (!string.IsNullOrEmpty(sClause))
                    sClause += " OR\r\n    ";
                sClause += sDbUserIdColumn + " = '" + GlobalVars.UserLogin.sUserId + "'";
            }
            else
            {
                // An admin with no assigned users returns here, before the parent-group step,
                // leaving the where string unchanged.
                if (bIsAdmin)
                    return;
                sClause += sDbUserIdColumn + " = '" + GlobalVars.UserLogin.sUserId + "'";
            }
            List<string> LoginUserIds = new List<string>();
            LoginUserIds.Add(GlobalVars.UserLogin.sUserId);
            List<string> LoginUserParentIds = UserSet.QueryParentIds(LoginUserIds);
            foreach (string sParentId in LoginUserParentIds)
            {
                if (!string.IsNullOrEmpty(sClause))
                    sClause += " OR\r\n    ";
                sClause += sDbUserIdColumn + " = '" + sParentId + "'";
            }
            if (string.IsNullOrEmpty(sClause))
                return;
            if (sWhere.Length > 0)
                sWhere += " AND\r\n    ";
            sWhere += "(" + sClause + ")";
        }
        /// <summary>
        /// Restricts by the "Clients" filter. Empty or "All clients" adds nothing. Text before a
        /// colon is read as a filter type. Untyped text is a client id, or a client name when no
        /// set is found, and gives an equality clause. The folder type goes to AddFolderWhereClause
        /// on Clients.Folder. Any other type adds nothing.
        /// </summary>
        public void AddClientWhereClause(string sFilter, string sDbClientIdColumn, ref string sWhere)
        {
            if (string.IsNullOrEmpty(sFilter) || (string.Compare(sFilter, "All clients", ignoreCase: true) == 0))
                return;
            // The type is read only when the colon is past index 0. The remainder keeps any later
            // colons, so "A:b:c" gives type "A" and filter "b:c".
            string sFilterType = sFilter.IndexOf(":") > 0 ? sFilter.Split(':')[0] : "";
            if (!string.IsNullOrEmpty(sFilterType))
                sFilter = sFilter.Substring(sFilterType.Length + 1);
            string sClause = "";
            if (sFilterType == "")
            {
                string sClientId = sFilter;
                ClientSet ClientSet = GetClientSet(sClientId);
                if (ClientSet == null)
                {
                    ClientSet = new ClientSet(GlobalVars);
                    sClientId = ClientSet.QueryByName(sFilter);
                    // A name that matches no client adds no clause, so the filter is ignored
                    // rather than matching nothing.
                    if (string.IsNullOrEmpty(sClientId))
                        return;
                }
                sClause = sDbClientIdColumn + " = '" + EscapeSqlLiteral(sClientId) + "'";
            }
            else if (sFilterType + ":" == FOLDERLISTPREFIX)
            {
                AddFolderWhereClause(sFilter, "Clients.Folder", ref sWhere);
                return;
            }
            if (string.IsNullOrEmpty(sClause))
                return;
            if (sWhere.Length > 0)
                sWhere += " AND\r\n    ";
            sWhere += "(" + sClause + ")";
        }
        /// <summary>
        /// Same steps as the client filter, applied to projects and, for folder filters, to
        /// Projects.Folder. A filter of "All projects" or a project name that is not found adds
        /// nothing.
        /// </summary>
        public void AddProjectWhereClause(string sFilter, string sDbProjectIdColumn, ref string sWhere)
        {
            if (string.IsNullOrEmpty(sFilter) || (string.Compare(sFilter, "All projects", ignoreCase: true) == 0))
                return;
            string sFilterType = sFilter.IndexOf(":") > 0 ? sFilter.Split(':')[0] : "";
            if (!string.IsNullOrEmpty(sFilterType))
                sFilter = sFilter.Substring(sFilterType.Length + 1);
            string sClause = "";
            if (sFilterType == "")
            {
                string sProjectId = sFilter;
                ProjectSet ProjectSet = GetProjectSet(sProjectId);
                if (ProjectSet == null)
                {
                    ProjectSet = new ProjectSet(GlobalVars);
                    sProjectId = ProjectSet.QueryByName(sFilter);
                    if (string.IsNullOrEmpty(sProjectId))
                        return;
                }
                sClause = sDbProjectIdColumn + " = '" + EscapeSqlLiteral(sProjectId) + "'";
            }
            else if (sFilterType + ":" == FOLDERLISTPREFIX)
            {
                AddFolderWhereClause(sFilter, "Projects.Folder", ref sWhere);
                return;
            }
            if (string.IsNullOrEmpty(sClause))
                return;
            if (sWhere.Length > 0)
                sWhere += " AND\r\n    ";
            sWhere += "(" + sClause + ")";
        }
        /// <summary>
        /// Splits a comma-separated id list and hands it to the list overload, which trims each
        /// entry and skips empty ones.
        /// </summary>
        public static void AddIdsToWhereClause(string sIds, string sDbIdColumn, string sDbFolderOwnerTable, ref string sWhere)
        {
            if (string.IsNullOrEmpty(sIds))
                return;
            if (sIds.Split(',') == null)
                return;
            AddIdsToWhereClause(sIds.Split(',').ToList(), sDbIdColumn, sDbFolderOwnerTable, ref sWhere);
        }
        /// <summary>
        /// ORs one clause per id and ANDs the group onto sWhere. A folder-prefixed id matches that
        /// folder and its subfolders through "Folder LIKE 'f:%'"; any other id matches sDbIdColumn.
        /// For example, "a" plus a folder id f gives "(col = 'a' OR (T.Folder = 'f' OR T.Folder
        /// LIKE 'f:%'))". Ids that are all blank add nothing.
        /// </summary>
        public static void AddIdsToWhereClause(List<string> Ids, string sDbIdColumn, string sDbFolderOwnerTable, ref string sWhere)
        {
            if (Ids == null || Ids.Count == 0)
                return;
            string sClause = "";
            foreach (string sIdTag in Ids)
            {
                string sId = sIdTag.Trim();
                if (string.IsNullOrEmpty(sId))
                    continue;
                // Single quotes are doubled before the prefix test, so the same escaped value
                // feeds both the folder and the id form.
                sId = sId.Replace("'", "''");
                if (!string.IsNullOrEmpty(sClause))
                    sClause += " OR\r\n    ";
                if (sId.StartsWith(FOLDERLISTPREFIX))
                {
                    // Replace removes every occurrence of the prefix in the id, not just the
                    // leading one.
                    sId = sId.Replace(FOLDERLISTPREFIX, "");
                    sClause += "(";
                    sClause += sDbFolderOwnerTable + ".Folder = '" + sId + "'";
                    sClause += " OR ";
                    sClause += sDbFolderOwnerTable + ".Folder LIKE '" + sId + ":%'";
                    sClause += ")";
                }
                else
                    sClause += sDbIdColumn + " = '" + sId + "'";
            }
            if (string.IsNullOrEmpty(sClause))
                return;
            if (sWhere.Length > 0)
                sWhere += " AND\r\n    ";
            sWhere += "(" + sClause + ")";
        }
        private static string EscapeSqlLiteral(string sValue)
        {
            // Null becomes "" and each single quote is doubled, so O'Brien becomes O''Brien.
            return (sValue ?? "").Replace("'", "''");
        }
        /// <summary>
        /// When inactive records are hidden, a row passes only if Active is not 0. Rows whose GUID
        /// for this table is null also pass. When bShowInactiveRecords is true, nothing is added.
        /// </summary>
        public static void AddInactiveWhereClause(BaseDisplayOptions DisplayOptions, string sDbTable, ref string sWhere)
        {
            if (!DisplayOptions.bShowInactiveRecords)
            {
                if (sWhere.Length > 0)
                    sWhere += " AND\r\n    ";
                sWhere += "(" + sDbTable + ".GUID IS NULL OR " + sDbTable + ".Active <> 0)";
            }
        }

    }
}
