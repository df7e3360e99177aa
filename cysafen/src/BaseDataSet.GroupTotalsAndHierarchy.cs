/*
 * Computes group and grand totals in a grid-shaped DataTable and rebuilds that table into a
 * grouped hierarchy. Each hierarchy rebuild clones the schema of the first table and adds group
 * header rows: folders, distinct column values, users, or projects and subprojects. It then places
 * copies of the record rows beneath those headers with deeper levels and replaces the DataSet's
 * tables with the new one. The totals pass reads that layout back through each row's level,
 * summary flag and GUID, writing results into the summary rows' cells, so it expects every group
 * row to be followed by its members. Rows with reserved GUIDs are handled apart: totals rows
 * gather top-level rows, and scheduled, exceeds-schedule and overtime rows are filled per
 * time-period column from schedule and task queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;


namespace cysafen
{
    public partial class BaseDataSet : DataSet
    {
        #region Group Totals and Settings

        /// <summary>
        /// Fills every summary row and the top and bottom totals rows of the table named by
        /// sDbTable, using the grid columns' total settings. The table must have Name, GUID,
        /// Summary and level columns, because each row reads them by name. An absent DataSet table
        /// list, an empty one or a missing named table makes this return without changes.
        /// </summary>
        public virtual void TotalGroupSummaries(RecordsetGridDisplayOptions DisplayOptions)
        {
            if ((Tables == null) || (Tables.Count == 0))
                return;

            DataTable Table = Tables[sDbTable];
            if (Table == null)
                return;

            // Walks from the last row upward so that a nested summary row is totalled before the
            // summary row that contains it. The outer row then adds already-finished subgroup
            // totals, since it only reads its direct children.
            for (int iRow = Table.Rows.Count - 1; iRow >= 0; iRow--)
            {
                DataRow Row = Table.Rows[iRow];
                string sName = Row["Name"].ToString();
                string sGuid = Row["GUID"].ToString();
                bool bGroup = Globals.StringToBool(Row[COL_GROUP].ToString());
                long iLevel = Globals.StringToLong(Row[COL_LEVEL].ToString());
                bool bSummary = Globals.StringToBool(Row["Summary"]);

                bool bTotalsRowTop = sGuid == ROW_GUID_TOTALS_TOP;
                bool bTotalsRowBot = sGuid == ROW_GUID_TOTALS_BOT;

                // Totals rows are skipped here and handled after the loop, so they see the
                // finished group totals.
                if (bTotalsRowTop || bTotalsRowBot)
                    continue;

                // Counting starts at the row just below the group row, and the group's own level
                // sets where its members end.
                if (bSummary)
                    TotalRecords(Table, DisplayOptions.Columns, Row, iRow + 1, (int)iLevel, false);
            }

            // Totals rows take the top-level rows (level 0) from the whole table, wherever those
            // rows sit relative to the totals row itself.
            if (Table.Rows.Count > 0)
            {
                DataRow TotalsTopRow = FindRowByGuid(Table, ROW_GUID_TOTALS_TOP);
                DataRow TotalsBotRow = FindRowByGuid(Table, ROW_GUID_TOTALS_BOT);

                bool bHaveTop = TotalsTopRow != null;
                bool bHaveBot = TotalsBotRow != null;

                if (bHaveTop)
                    TotalRecords(Table, DisplayOptions.Columns, TotalsTopRow, 0, 0, true);

                if (bHaveBot)
                    TotalRecords(Table, DisplayOptions.Columns, TotalsBotRow, 0, 0, true);
            }
        }

        /// <summary>
        /// Returns the first row whose GUID column equals sGuid, or null when no row matches. A
        /// null sGuid is searched as the empty string.
        /// </summary>
        public DataRow FindRowByGuid(DataTable Table, string sGuid)
        {
            // Single quotes are doubled so a GUID containing a quote stays one string literal in
            // the DataTable.Select filter expression.
            DataRow[] dataRows = Table.Select("GUID = '" + (sGuid ?? "").Replace("'", "''") + "'");

            if ((dataRows == null) || (dataRows.Length == 0))
                return null;

            return dataRows[0];
        }

        /// <summary>
        /// Sets the values of GroupRow in two passes. First, each column whose grid column names a
        /// total property gets the value that the row's record set reports for that property. Then
        /// each qualifying child row is merged into the group row column by column through
        /// TotalGroupValue. For a group row, the children are the rows directly below it at exactly
        /// one level deeper. For a totals row, they are all rows at iGroupLevel.
        /// </summary>
        public virtual void TotalRecords(DataTable Table, GridColumns GridColumns, DataRow GroupRow, int iStartRow, int iGroupLevel, bool bTotalsRow)
        {
            if (GroupRow == null)
                return;

            DataRowCollection Rows = Table.Rows;

            // This first pass overwrites the group cell with the property value. Any later merge
            // in TotalGroupValue for the same column then starts from that value, not from the
            // cell's earlier contents.
            foreach (DataColumn dataColumn in Table.Columns)
            {
                GridColumn gridColumn = GetDataTableGridColumn(dataColumn);

                if (gridColumn != null)
                {
                    if (!string.IsNullOrEmpty(gridColumn.sTotalProperty))
                    {
                        // A negative m_iColumnIdx means the index is not resolved yet. It is
                        // looked up by the grid column header and cached on the GridColumn, so
                        // later calls reuse it even for other tables with the same layout.
                        int iDataColumnIdx = gridColumn.m_iColumnIdx;
                        if (iDataColumnIdx < 0)
                        {
                            iDataColumnIdx = Table.Columns.IndexOf(gridColumn.sHeader);
                            gridColumn.m_iColumnIdx = iDataColumnIdx;
                        }

                        if (iDataColumnIdx >= 0)
                        {
                            BaseDataSet oRecordSet = this.GetRecordSetFromDataRow(GroupRow);
                            if (oRecordSet != null)
                            {
                                // GetGroupTotalValue is virtual. By default it reads the named
                                // property of the record set tied to the group row, and the Table
                                // argument is not used.
                                object oValue = oRecordSet.GetGroupTotalValue(Table, gridColumn.sTotalProperty);
                                GroupRow[iDataColumnIdx] = oValue;
                            }
                        }
                    }
                }
            }

            // Example: a group row at index 3 with level 0 and iStartRow 4. Rows at indices 4
            // (level 1), 5 (level 2), 6 (level 1) and 7 (level 0) follow. Rows 4 and 6 are merged,
            // row 5 is skipped as a grandchild, and the scan stops at row 7.
            for (int iRow = iStartRow; iRow < Rows.Count; iRow++)
            {
                DataRow Row = Rows[iRow];
                string sName = Row["Name"].ToString();
                string sGuid = Row["GUID"].ToString();
                bool bGroup = Globals.StringToBool(Row["Summary"].ToString());
                int iLevel = Globals.StringToLong(Row[COL_LEVEL].ToString());

                bool bTotalsRowTop = sGuid == ROW_GUID_TOTALS_TOP;
                bool bTotalsRowBot = sGuid == ROW_GUID_TOTALS_BOT;

                if (bTotalsRowTop || bTotalsRowBot)
                    continue;

                // Totals rows only take rows at their own level
                if ((bTotalsRow) && (iLevel != iGroupLevel))
                    continue;

                // Group rows stop at the next row at or above their own level
                if ((!bTotalsRow) && (iLevel <= iGroupLevel))
                    break;

                // Only direct children count. Deeper rows reach this group through their own
                // subgroup row, which was already totalled.
                if ((!bTotalsRow) && (iLevel != iGroupLevel + 1))
                    continue;

                // Every column that has a grid column is offered to TotalGroupValue. Columns whose
                // total type is GT_NONE return there at once.
                foreach (DataColumn dataColumn in Table.Columns)
                {
                    GridColumn gridColumn = GetDataTableGridColumn(dataColumn);
                    if (gridColumn != null)
                        this.TotalGroupValue(Table, dataColumn, GroupRow, Row, gridColumn);
                }
            }

        }


        /// <summary>
        /// Merges one child cell into the matching group cell according to the column's total type:
        /// sum, minimum or maximum. Both cells are read as text and parsed as numbers and dates.
        /// The result is written back as a RecordSetListValue, as DBNull, or not at all.
        /// </summary>
        public virtual void TotalGroupValue(DataTable Table, DataColumn DataColumn, DataRow GroupRow, DataRow ChildRow, GridColumn GridColumn)
        {
            if (GridColumn.TotalType == GridColumn.GRID_TOTAL.GT_NONE)
                return;

            if (DataColumn == null)
                return;

            // The same cached index lookup as in TotalRecords. If the header is not a column of
            // this table, nothing is merged.
            int iDataColumnIdx = GridColumn.m_iColumnIdx;
            if (iDataColumnIdx < 0)
            {
                iDataColumnIdx = Table.Columns.IndexOf(GridColumn.sHeader);
                GridColumn.m_iColumnIdx = iDataColumnIdx;
            }

            if (iDataColumnIdx < 0)
                return;

            // The grid column's ValueType decides numeric or date handling unless it is string. In
            // that case the data column's own type is used.
            Type ColumnType = DataColumn.DataType;
            if (GridColumn.ValueType != typeof(string))
                ColumnType = GridColumn.ValueType;

            if (ColumnType == null)
                return;

            string sChildName = ChildRow["Name"].ToString();

            // ToString on a DBNull cell gives the empty string, so an unset group cell reads as
            // empty text.
            string sGroupValue = GroupRow[iDataColumnIdx] != null ? GroupRow[iDataColumnIdx].ToString() : "";
            string sChildValue = ChildRow[iDataColumnIdx] != null ? ChildRow[iDataColumnIdx].ToString() : "";

            double dGroupValue = Globals.StringToDouble(sGroupValue);
            double dChildValue = Globals.StringToDouble(sChildValue);

            double dTotalValue = dGroupValue + dChildValue;
            // An empty group cell means no minimum yet, so the child value becomes the first
            // minimum. It is not compared with whatever the empty text parses to.
            double dMinValue = string.IsNullOrEmpty(sGroupValue) ? dChildValue : Math.Min(dGroupValue, dChildValue);
            double dMaxValue = Math.Max(dGroupValue, dChildValue);

            // Text that is not a valid date becomes the default DateTime in year 1. The checks
            // below treat any year up to 1970 as no date.
            DateTime GroupDateTime = Globals.IsValidDate(sGroupValue) ? Globals.StringToDateTime(sGroupValue) : new DateTime();
            DateTime ChildDateTime = Globals.IsValidDate(sChildValue) ? Globals.StringToDateTime(sChildValue) : new DateTime();
            DateTime MinDateTime = GroupDateTime;
            DateTime MaxDateTime = GroupDateTime;

            // A child date counts only if its year is after 1970. It replaces the running minimum
            // or maximum when it is earlier or later, or when the group has no real date yet.
            if (ChildDateTime.Year > 1970)
            {
                if ((ChildDateTime < MinDateTime) || (MinDateTime.Year < 1970))
                    MinDateTime = ChildDateTime;
            }

            if (ChildDateTime.Year > 1970)
            {
                if ((ChildDateTime > MaxDateTime) || (MaxDateTime.Year < 1970))
                    MaxDateTime = ChildDateTime;
            }

            string sValue = sGroupValue;
            // RecordSetListValue cells are merged as objects. The float and decimal types select
            // formatted output for minimum and maximum, and DateTime selects date output.
            bool bObjectValue = (ColumnType == typeof(RecordSetListValue));
            bool bDoubleValue = (ColumnType == typeof(decimal)) || (ColumnType == typeof(double)) || (ColumnType == typeof(Single)) || (ColumnType == typeof(float));
            bool bDateValue = ColumnType == typeof(DateTime);

            RecordSetListValue GroupValue = null;
            RecordSetListValue ChildValue = null;

            // GroupValue and ChildValue are only set when the column type is RecordSetListValue
            // and the cell actually holds one.
            if ((bObjectValue) && (GroupRow[iDataColumnIdx] != null) && (GroupRow[iDataColumnIdx] is RecordSetListValue))
                GroupValue = (RecordSetListValue)GroupRow[iDataColumnIdx];

            if ((bObjectValue) && (ChildRow[iDataColumnIdx] != null) && (ChildRow[iDataColumnIdx] is RecordSetListValue))
                ChildValue = (RecordSetListValue)ChildRow[iDataColumnIdx];

            switch (GridColumn.TotalType)
            {
                case GridColumn.GRID_TOTAL.GT_SUM:
                    // When both cells hold list-value objects, the child is added into the group
                    // object in place. Otherwise the parsed numbers are summed; for example, group
                    // "5" and child "3" give sValue "8".
                    if ((GroupValue != null) && (ChildValue != null))
                    {
                        GroupValue.Add(ChildValue);
                    }
                    else
                    {
                        if (bDoubleValue)
                            sValue = dTotalValue.ToString();
                        else
                            sValue = dTotalValue.ToString();
                    }

                    // With bZeroValuesDbNull, a zero sum clears the group cell to DBNull and sets
                    // sValue to null, so the string write at the end is skipped.
                    if (GridColumn.bZeroValuesDbNull)
                    {
                        if (dTotalValue == 0.0)
                        {
                            GroupRow[iDataColumnIdx] = DBNull.Value;
                            sValue = null;
                        }
                    }
                    break;
                case GridColumn.GRID_TOTAL.GT_MIN:
                    // Minimum for float and decimal types is formatted with sHoursDisplayFormat.
                    // Dates after 1970 are formatted by DateTimeToStringWithout12AM, and a missing
                    // date leaves sValue null. Any other type is truncated to an int, so a minimum
                    // of 2.7 is written as "2".
                    if (bDoubleValue)
                        sValue = Globals.DoubleToStringByFormat(dMinValue, sHoursDisplayFormat);
                    else if (bDateValue)
                    {
                        if (MinDateTime.Year > 1970)
                            sValue = Globals.DateTimeToStringWithout12AM(MinDateTime);
                        else
                            sValue = null;
                    }
                    else
                        sValue = ((int)dMinValue).ToString();
                    break;
                case GridColumn.GRID_TOTAL.GT_MAX:
                    if (bDoubleValue)
                        sValue = Globals.DoubleToStringByFormat(dMaxValue, sHoursDisplayFormat);
                    else if (bDateValue)
                    {
                        if (MaxDateTime.Year > 1970)
                            sValue = Globals.DateTimeToStringWithout12AM(MaxDateTime);
                        else
                            sValue = null;
                    }
                    else
                        sValue = ((int)dMaxValue).ToString();
                    break;
            }

            // If the group cell had no list-value object but the child has a non-zero one, a new
            // object built from the child becomes the group value.
            if ((GroupValue == null) && (ChildValue != null))
            {
                if (ChildValue.DoubleValue != 0.0)
                    GroupValue = new RecordSetListValue(ChildValue);
            }

            string sRowName = GroupRow["Name"].ToString();

            bool bAsDateTime = bDateValue;

            // A non-zero list-value object takes precedence and is stored in the cell. Otherwise a
            // non-null string result is wrapped in a new RecordSetListValue, marked as a date when
            // the column type is DateTime. A null sValue leaves the cell as it is.
            if ((GroupValue != null) && (GroupValue.DoubleValue != 0.0))
            {
                GroupRow[iDataColumnIdx] = GroupValue;
            }
            else if (sValue != null)
            {
                GroupRow[iDataColumnIdx] = new RecordSetListValue(sValue, bAsDateTime);
            }
        }

        /// <summary>
        /// Hook for subclasses to supply a group total for a named property. The base version
        /// ignores Table and returns the property value of this record set.
        /// </summary>
        public virtual object GetGroupTotalValue(DataTable Table, string sProperty)
        {
            return GetPropertyObjectValue(sProperty);
        }

        #endregion group totals and settings

        #region Display Option Rows

        /// <summary>
        /// Fills the special display-option rows of the table named by sDbTable. Rows are
        /// recognized by reserved GUIDs, each with a top and a bottom variant, and ordinary rows
        /// are left untouched.
        /// </summary>
        public void FillDisplayOptionRows(RecordsetGridDisplayOptions DisplayOptions)
        {
            if ((Tables == null) || (Tables.Count == 0))
            {
                return;
            }

            DataTable Table = Tables[sDbTable];
            if (Table == null)
            {
                return;
            }

            for (int i = 0; i < Table.Rows.Count; i++)
            {
                DataRow Row = Table.Rows[i];
                string sName = Row["Name"].ToString();
                string sGuid = Row["GUID"].ToString();

                // The scheduled, exceeds-schedule and overtime rows each get one value per
                // time-period column from their own fill method.
                if (sGuid == ROW_GUID_SCHEDULED_TOP || sGuid == ROW_GUID_SCHEDULED_BOT)
                {
                    FillScheduledHoursRow(DisplayOptions, Table, Row);
                }
                else if (sGuid == ROW_GUID_EXSCHEDULE_TOP || sGuid == ROW_GUID_EXSCHEDULE_BOT)
                {
                    FillExceedsScheduleRow(DisplayOptions, Table, Row);
                }
                else if (sGuid == ROW_GUID_OVERTIME_TOP || sGuid == ROW_GUID_OVERTIME_BOT)
                {
                    FillOvertimeRow(DisplayOptions, Table, Row);
                }
            }
        }

        /// <summary>
        /// Writes the user's scheduled hours into every column of Row that stands for a time
        /// period. Columns that do not parse as a period keep their current values.
        /// </summary>
        public void FillScheduledHoursRow(RecordsetGridDisplayOptions DisplayOptions, DataTable Table, DataRow Row)
        {
            // The user comes from the display options' filter, with the current login passed in.
            // The project output is not used here.
            DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, false, out string sUser, out string sProject);

            foreach (DataColumn dataColumn in Table.Columns)
            {
                // The grid column's database column name is preferred over the DataTable column
                // name when parsing the period. The value is still written under the DataTable
                // column name.
                string sDbColumn = dataColumn.ColumnName;
                GridColumn gridColumn = GetDataTableGridColumn(dataColumn);
                if (gridColumn != null)
                    sDbColumn = gridColumn.sDbColumn;

                DateTime StartTimePeriod = new DateTime();
                DateTime EndTimePeriod = new DateTime();

                // A new ScheduleSet is created for each period column, so each column runs its own
                // schedule query.
                if (ParseTimePeriodDates(sDbColumn, out StartTimePeriod, out EndTimePeriod))
                {
                    ScheduleSet ScheduleSet = new ScheduleSet(GlobalVars);

                    double dHours = ScheduleSet.GetScheduledHours(sUser, StartTimePeriod, EndTimePeriod);

                    Row[dataColumn.ColumnName] = new RecordSetListValue(dHours);
                }
            }
        }

        /// <summary>
        /// For each time-period column, writes how far the user's total task duration in that
        /// period exceeds the scheduled hours there.
        /// </summary>
        public void FillExceedsScheduleRow(RecordsetGridDisplayOptions DisplayOptions, DataTable Table, DataRow Row)
        {
            DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, false, out string sUser, out string sProject);

            foreach (DataColumn dataColumn in Table.Columns)
            {
                string sDbColumn = dataColumn.ColumnName;
                GridColumn gridColumn = GetDataTableGridColumn(dataColumn);
                if (gridColumn != null)
                    sDbColumn = gridColumn.sDbColumn;

                DateTime StartTimePeriod = new DateTime();
                DateTime EndTimePeriod = new DateTime();

                if (ParseTimePeriodDates(sDbColumn, out StartTimePeriod, out EndTimePeriod))
                {
                    ScheduleSet ScheduleSet = new ScheduleSet(GlobalVars);

                    double dHours = ScheduleSet.GetScheduledHours(sUser, StartTimePeriod, EndTimePeriod);

                    TaskSet TaskSet = new TaskSet(GlobalVars);

                    double dTotal = TaskSet.QueryTotalByDbColumn("Tasks.Duration", StartTimePeriod, EndTimePeriod, sUser, "", "", "", "", "", "");
                    // The excess is clamped at zero. For example, 45 hours of task duration
                    // against 40 scheduled gives 5, and 38 against 40 gives 0.
                    double dExceedsSchedule = Math.Max(dTotal - dHours, 0.0);

                    Row[dataColumn.ColumnName] = new RecordSetListValue(dExceedsSchedule);
                }
            }
        }

        /// <summary>
        /// For each time-period column, writes the overtime hours that TaskSet reports for the
        /// filtered user in that period.
        /// </summary>
        public void FillOvertimeRow(RecordsetGridDisplayOptions DisplayOptions, DataTable Table, DataRow Row)
        {
            DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, false, out string sUser, out string sProject);

            foreach (DataColumn dataColumn in Table.Columns)
            {
                string sDbColumn = dataColumn.ColumnName;
                GridColumn gridColumn = GetDataTableGridColumn(dataColumn);
                if (gridColumn != null)
                    sDbColumn = gridColumn.sDbColumn;

                DateTime StartTimePeriod = new DateTime();
                DateTime EndTimePeriod = new DateTime();

                if (ParseTimePeriodDates(sDbColumn, out StartTimePeriod, out EndTimePeriod))
                {
                    TaskSet TaskSet = new TaskSet(GlobalVars);

                    double dAlloted = TaskSet.QueryOvertimeHours(StartTimePeriod, EndTimePeriod, sUser);
                    Row[dataColumn.ColumnName] = new RecordSetListValue(dAlloted);
                }
            }
        }

        #endregion Display Option Rows

        #region Hierarchy Rebuilds

        /// <summary>
        /// Rebuilds the first table as a folder tree. Folder rows come first, in folder-list order,
        /// and each record is then inserted directly below the row of its folder path. When the
        /// folder list is empty or missing, the tables are left unchanged.
        /// </summary>
        public virtual void RebuildRecordHierarchyByFolder()
        {
            if ((Tables == null) || (Tables.Count == 0))
                return;

            List<TreeListItem> FolderList = GetFolderList(true, false);

            if ((FolderList == null) || (FolderList.Count == 0))
                return;

            // Clone copies only the schema, so the new table starts empty with the same columns
            // and table name.
            DataTable SrcDataTable = Tables[0];
            DataTable DataTable = SrcDataTable.Clone();

            // All folder rows must exist before records are placed, because each record is
            // positioned by finding its folder row.
            AddFolderRowsToDataTable(DataTable, FolderList);

            // Records are taken last to first and each is inserted right after its folder row. The
            // last-placed record therefore ends up first, and the records under each folder keep
            // their source order.
            for (int i = SrcDataTable.Rows.Count - 1; i >= 0; i--)
            {
                DataRow SrcRow = SrcDataTable.Rows[i];
                string sGuid = SrcRow["GUID"].ToString();
                string sName = SrcRow["Name"].ToString();
                string sValue = SrcRow["Folder"].ToString();
                BaseDataSet RecordSet = GetRecordSet(sGuid, sDbTable, false);

                if (string.IsNullOrEmpty(sValue))
                    sValue = BaseDataSet.NOFOLDERNAME;

                // A record sits one level below its folder. A folder path "A:B" has 2 parts, so
                // the record gets level 2, while the folder row for "A:B" has level 1.
                int iLevel = sValue.Split(':').Length;

                DataRow DataRow = DataTable.NewRow();
                DataRow.ItemArray = SrcRow.ItemArray.Clone() as object[];
                DataRow[BaseDataSet.COL_LEVEL] = iLevel.ToString();
                DataRow[BaseDataSet.COL_DBTABLE] = sDbTable;
                DataRow[BaseDataSet.COL_RECORDSET] = RecordSet;
                if (RecordSet != null)
                    DataRow[BaseDataSet.COL_IMAGENAME] = RecordSet.GetImageName();

                // The folder row is found by the prefixed path, matching the GUID written in
                // AddFolderRowsToDataTable. When no folder row matches, the record is appended at
                // the end of the table.
                int iInsert = FindDataRowIndex(DataTable, BaseDataSet.FOLDERLISTPREFIX + sValue);
                if ((iInsert >= 0) && (iInsert + 1 < DataTable.Rows.Count))
                    DataTable.Rows.InsertAt(DataRow, iInsert + 1);
                else
                    DataTable.Rows.Add(DataRow);

                // Sleep(0) gives up the rest of the current time slice to other ready threads
                // during the loop.
                System.Threading.Thread.Sleep(0);
            }

            // All tables are removed and only the rebuilt one remains, so references held to the
            // old DataTable no longer reflect the DataSet.
            Tables.Clear();
            Tables.Add(DataTable);
        }

        /// <summary>
        /// Adds one group row per folder path in list order. Each row gets a prefixed full path as
        /// its GUID, the last path segment as its name, a level equal to the colon count and the
        /// closed-folder image.
        /// </summary>
        public void AddFolderRowsToDataTable(DataTable DataTable, List<TreeListItem> FolderList)
        {
            foreach (TreeListItem TreeListItem in FolderList)
            {
                string sText = TreeListItem.Text;

                string sName = sText;
                // For example, "Work:Clients:Acme" gives the name "Acme" and level 2, while a path
                // with no colon keeps its whole text as the name and gets level 0.
                int iLastPos = sText.LastIndexOf(":");
                if (iLastPos >= 0)
                {
                    sName = sText.Substring(iLastPos + 1, sText.Length - iLastPos - 1);
                }

                // determine level based on colon count
                int iLevel = sText.Split(':').Length - 1;

                DataRow DataRow = DataTable.NewRow();
                DataRow[BaseDataSet.COL_GUID] = BaseDataSet.FOLDERLISTPREFIX + sText;
                DataRow[BaseDataSet.COL_NAME] = sName;
                DataRow[BaseDataSet.COL_IMAGENAME] = Images.FOLDER_CLOSED;
                DataRow[BaseDataSet.COL_LEVEL] = iLevel;
                DataRow[BaseDataSet.COL_SUMMARY] = true;
                DataRow[BaseDataSet.COL_GROUP] = true;

                // Folder rows are drop targets for the Folder property only when this record set
                // has a Folder column.
                if (this.HasColumn("Folder"))
                    DataRow[BaseDataSet.COL_DROPTARGET] = DROPKIND_PROP + "Folder_Property";

                // Only top-level folder rows get the larger row height multiplier.
                if (iLevel == 0)
                    DataRow[BaseDataSet.COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;

                DataTable.Rows.Add(DataRow);
            }
        }
        /// <summary>
        /// Rebuilds the first table grouped by the values of one column. It adds one level-0 group
        /// row per distinct value, then places each record at level 1 under the group whose GUID
        /// equals its value. sSystemType chooses how group ids and names are produced, and sNoValue
        /// names the group for empty values.
        /// </summary>
        public virtual void RebuildRecordHierarchyByColumn(string sDbColumn, string sSystemType, string sNoValue = "None")
        {
            if ((Tables == null) || (Tables.Count == 0))
                return;

            DataTable SrcDataTable = Tables[0];
            DataTable DataTable = SrcDataTable.Clone();

            // A null list results when the column cannot be found, and then no group rows are
            // added.
            List<object> ObjectList = GetUniqueValueListFromTable(sDbColumn, SrcDataTable);

            AddColumnRowsToDataTable(sDbColumn, sSystemType, DataTable, ObjectList, sNoValue);

            // The same reverse insertion as in the folder rebuild keeps source order within each
            // group. A record whose value matches no group row is appended at the end.
            for (int i = SrcDataTable.Rows.Count - 1; i >= 0; i--)
            {
                DataRow SrcRow = SrcDataTable.Rows[i];
                string sGuid = SrcRow["GUID"].ToString();
                string sValue = SrcRow[sDbColumn].ToString();
                BaseDataSet RecordSet = GetRecordSet(sGuid, sDbTable, false);

                // Empty values go under the empty group if there is one, else under the no-value group
                if (string.IsNullOrEmpty(sValue))
                {
                    if (FindDataRowIndex(DataTable, "") >= 0)
                        sValue = "";
                    else
                        sValue = sNoValue;
                }

                int iLevel = 1;
                DataRow DataRow = DataTable.NewRow();
                DataRow.ItemArray = SrcRow.ItemArray.Clone() as object[];
                DataRow[BaseDataSet.COL_LEVEL] = iLevel.ToString();
                DataRow[BaseDataSet.COL_DBTABLE] = sDbTable;
                DataRow[BaseDataSet.COL_RECORDSET] = RecordSet;
                if (RecordSet != null)
                    DataRow[BaseDataSet.COL_IMAGENAME] = RecordSet.GetImageName();

                // The lookup text must equal a group row's GUID. Group ids are produced in
                // AddColumnRowsToDataTable.
                int iInsert = FindDataRowIndex(DataTable, sValue);
                if ((iInsert >= 0) && (iInsert + 1 < DataTable.Rows.Count))
                    DataTable.Rows.InsertAt(DataRow, iInsert + 1);
                else
                    DataTable.Rows.Add(DataRow);

                if (RecordSet != null)
                    RecordSet.SetNewRowStyle(DataRow);

                System.Threading.Thread.Sleep(0);
            }

            Tables.Clear();
            Tables.Add(DataTable);
        }

        /// <summary>
        /// Returns the distinct cell values of one column, or null for a missing name, a null
        /// table, a table without columns or a column that cannot be resolved. Values are compared
        /// as objects, so all DBNull cells collapse into one DBNull entry.
        /// </summary>
        public static List<object> GetUniqueValueListFromTable(string sDbColumn, DataTable DataTable)
        {
            if (string.IsNullOrEmpty(sDbColumn))
                return null;

            if (DataTable == null)
                return null;

            if (DataTable.Columns == null)
                return null;

            if (DataTable.Columns.Count == 0)
                return null;

            // If the name as given is not a column, two alternative forms derived from it are
            // tried in turn. The first one found is the column that is read.
            if (DataTable.Columns.IndexOf(sDbColumn) < 0)
            {
                // Try as [column] AS [column]
                string sColumn2 = SelectAsFromFullColumn(sDbColumn);
                if (DataTable.Columns.IndexOf(sColumn2) < 0)
                {
                    // Try as [column]
                    string sColumn3 = ColumnOnlyFromFullColumn(sDbColumn);
                    if (DataTable.Columns.IndexOf(sColumn3) < 0)
                        return null;

                    sDbColumn = sColumn3;
                }
                else
                    sDbColumn = sColumn2;
            }

            return DataTable.Rows.Cast<DataRow>()
                .Select(r => r[sDbColumn])
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Tells whether sValue equals any string entry of the list, ignoring case. Non-string
        /// entries compare as null, so they only match a null sValue, and a null list throws.
        /// </summary>
        public static bool StringInObjectList(string sValue, List<object> ObjectList)
        {
            foreach (object o in ObjectList)
            {
                if (string.Compare(sValue, o as string, true) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds one level-0 group row per distinct non-null value. The row's id, display name,
        /// parent table and image come from an object created from sSystemType: a record set type,
        /// a property grouper or neither.
        /// </summary>
        private void AddColumnRowsToDataTable(string sDbColumn, string sSystemType, DataTable DataTable, List<object> ObjectList, string sNoValue = "None")
        {
            if (ObjectList == null)
                return;

            foreach (object o in ObjectList)
            {
                if (o == null)
                    continue;

                int iLevel = 0;
                string sId = o.ToString();
                string sParentTable = "";
                string sImageName = "";
                string sName = sNoValue;

                // A record set type resolves the value as a record id to that record's name. It
                // also supplies the group's table and image.
                object obj = Globals.CreateObjectFromTypeWithGlobalVars(sSystemType, GlobalVars);
                if ((obj != null) && (obj is BaseDataSet))
                {
                    sName = ((BaseDataSet)obj).QueryName(sId);
                    sParentTable = ((BaseDataSet)obj).sDbTable;
                    sImageName = ((BaseDataSet)obj).GetImageName();
                }
                else if ((obj != null) && (obj is RecordsetPropertyGrouper))
                {
                    // A grouper chooses both the row's GUID and its text. Records are later
                    // matched to groups by GUID, so this GUID decides which records land under the
                    // group.
                    RecordsetPropertyGrouper Grouper = obj as RecordsetPropertyGrouper;
                    sId = Grouper.GetUniqueId(o);
                    sName = Grouper.GetTextValue(o);
                }
                else
                {
                    // With no usable type, the value's own text is both id and name, and the row
                    // uses this record set's table and image.
                    sId = o.ToString();
                    sName = o.ToString();
                    sParentTable = sDbTable;
                    sImageName = this.sImageName;
                }

                // Change empty or zero names to the no-value text
                if (string.IsNullOrEmpty(sName) || (sName == "0"))
                    sName = sNoValue;

                DataRow DataRow = DataTable.NewRow();
                DataRow[BaseDataSet.COL_GUID] = sId;
                DataRow[BaseDataSet.COL_NAME] = sName;
                DataRow[BaseDataSet.COL_IMAGENAME] = sImageName;
                DataRow[BaseDataSet.COL_LEVEL] = iLevel;
                DataRow[BaseDataSet.COL_DBTABLE] = sParentTable;
                DataRow[BaseDataSet.COL_SUMMARY] = true;
                DataRow[BaseDataSet.COL_GROUP] = true;

                // The drop target id depends only on the column, so every group row from one call
                // gets the same drop target.
                string sDropId = GetDropPropertyIdForColumn(sDbColumn);

                if (!string.IsNullOrEmpty(sDropId))
                    DataRow[BaseDataSet.COL_DROPTARGET] = BaseDataSet.DROPKIND_PROP + sDropId;

                // iLevel is fixed at 0 in this method, so every group row here gets the row height
                // multiplier.
                if (iLevel == 0)
                    DataRow[BaseDataSet.COL_ROWHEIGHTMULT] = BaseDataSet.ROWHEIGHTMULT;

                DataTable.Rows.Add(DataRow);
            }
        }

        /// <summary>
        /// Rebuilds the first table grouped by user. Users form a tree built from the global user
        /// table's parent ids, and a "No user" group is added when any record has an empty user
        /// column. Each record goes one level below its user's row.
        /// </summary>
        public virtual void RebuildRecordHierarchyByUser(string sDbUserIdColumn)
        {
            if ((Tables == null) || (Tables.Count == 0))
                return;

            UserSet UserSet = new UserSet(GlobalVars);
            AddSpecialGroupColumns();

            DataTable SrcDataTable = Tables[0];
            DataTable DataTable = SrcDataTable.Clone();

            // The walk below only descends through users present in this list. A user whose parent
            // is absent from the list is never reached, so parent ids are added to the list first.
            List<object> ObjectList = GetUniqueValueListFromTable(sDbUserIdColumn, SrcDataTable);
            UserSet.AddParentIdsToList(ObjectList);

            // An empty parent id starts the walk at the users whose ParentUID is empty, at level
            // 0.
            AddUserRowsToDataTableByParent(DataTable, "", 0, ObjectList);

            // The loop stops at the first record with an empty user value. One such record is
            // enough to need the "No user" group.
            bool bHaveNoUser = false;
            foreach (DataRow DataRow in SrcDataTable.Rows)
            {
                string sValue = DataRow[sDbUserIdColumn].ToString();

                if (string.IsNullOrEmpty(sValue))
                {
                    bHaveNoUser = true;
                    break;
                }
            }

            if (bHaveNoUser)
            {
                DataRow DataRow = DataTable.NewRow();
                DataRow[BaseDataSet.COL_GUID] = "No user";
                DataRow[BaseDataSet.COL_NAME] = "No user";
                DataRow[BaseDataSet.COL_LEVEL] = 0;
                DataRow[BaseDataSet.COL_DBTABLE] = "Users";
                DataRow[BaseDataSet.COL_SUMMARY] = true;
                DataRow[BaseDataSet.COL_GROUP] = true;
                DataRow[BaseDataSet.COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;

                DataTable.Rows.Add(DataRow);
            }

            // Reverse insertion keeps source order under each user. Records whose user row cannot
            // be found stay at level 1 and are appended at the end.
            for (int i = SrcDataTable.Rows.Count - 1; i >= 0; i--)
            {
                DataRow SrcRow = SrcDataTable.Rows[i];
                string sGuid = SrcRow["GUID"].ToString();
                string sValue = SrcRow[sDbUserIdColumn].ToString();
                BaseDataSet RecordSet = GetRecordSet(sGuid, sDbTable, false);

                // Records without a user go under the "No user" group
                if (string.IsNullOrEmpty(sValue))
                    sValue = "No user";

                int iLevel = 1;

                DataRow DataRow = DataTable.NewRow();
                DataRow.ItemArray = SrcRow.ItemArray.Clone() as object[];
                DataRow[BaseDataSet.COL_LEVEL] = iLevel.ToString();
                DataRow[BaseDataSet.COL_DBTABLE] = sDbTable;
                DataRow[BaseDataSet.COL_RECORDSET] = RecordSet;
                if (RecordSet != null)
                    DataRow[BaseDataSet.COL_IMAGENAME] = RecordSet.GetImageName();

                // The level is taken from the matched user row, so a record under a user at level
                // 2 gets level 3.
                int iInsert = FindDataRowIndex(DataTable, sValue);
                if (iInsert >= 0)
                {
                    int iParentLevel = Globals.StringToLong(DataTable.Rows[iInsert][BaseDataSet.COL_LEVEL]);
                    DataRow[BaseDataSet.COL_LEVEL] = (iParentLevel + 1).ToString();
                }

                if ((iInsert >= 0) && (iInsert + 1 < DataTable.Rows.Count))
                    DataTable.Rows.InsertAt(DataRow, iInsert + 1);
                else
                    DataTable.Rows.Add(DataRow);

                System.Threading.Thread.Sleep(0);
            }

            Tables.Clear();
            Tables.Add(DataTable);
        }

        /// <summary>
        /// Adds user group rows depth-first. Each user whose parent id equals sParentId (ignoring
        /// case) and whose id is in UserIdList gets a row, followed at once by its own subtree.
        /// Nothing is added when the global user set is unavailable or has no tables.
        /// </summary>
        public void AddUserRowsToDataTableByParent(DataTable DataTable, string sParentId, int nLevel, List<object> UserIdList)
        {
            UserSet GlobalUserSet = GetGlobalUserSet(false);
            if (GlobalUserSet == null)
                return;

            if (GlobalUserSet.Tables == null)
                return;

            if (GlobalUserSet.Tables.Count == 0)
                return;

            foreach (DataRow DataRow in GlobalUserSet.Tables[0].Rows)
            {
                string sName = DataRow["User"].ToString();
                string sId = DataRow["GUID"].ToString();
                string sUserParentId = DataRow["ParentUID"].ToString();
                bool bWorkgroup = Globals.StringToBool(DataRow["Workgroup"]);

                // The whole user table is scanned on each call, and a user with no parent matches
                // only when sParentId is empty.
                if (string.Compare(sUserParentId, sParentId, true) == 0)
                {
                    if (StringInObjectList(sId, UserIdList))
                    {
                        UserSet UserSet = GetUserSet(sId, false);
                        string sImageName = UserSet.GetImageName();

                        DataRow DataRow2 = DataTable.NewRow();
                        DataRow2[BaseDataSet.COL_GUID] = sId;
                        DataRow2[BaseDataSet.COL_NAME] = sName;
                        DataRow2[BaseDataSet.COL_IMAGENAME] = sImageName;
                        DataRow2[BaseDataSet.COL_LEVEL] = nLevel;
                        DataRow2[BaseDataSet.COL_DBTABLE] = "Users";
                        DataRow2[BaseDataSet.COL_SUMMARY] = true;
                        DataRow2[BaseDataSet.COL_GROUP] = true;

                        if (nLevel == 0)
                            DataRow2[BaseDataSet.COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;

                        DataTable.Rows.Add(DataRow2);

                        // Recursing before moving on places each user's descendants directly after
                        // it, the order the record insertion relies on.
                        AddUserRowsToDataTableByParent(DataTable, sId, nLevel + 1, UserIdList);

                        System.Threading.Thread.Sleep(0);
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the first table as project groups, each followed by its records without a
        /// subproject and then by its subproject groups and their records. All rows are appended in
        /// that order, and the tables are replaced at the end.
        /// </summary>
        public virtual void RebuildRecordHierarchyByProject(string sDbProjectIdColumn, string sDbSubprojectIdColumn)
        {
            if ((Tables == null) || (Tables.Count == 0))
                return;

            SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);

            DataTable SrcDataTable = Tables[0];
            DataTable DataTable = SrcDataTable.Clone();

            List<object> ProjectIdList = GetUniqueValueListFromTable(sDbProjectIdColumn, SrcDataTable);
            if (ProjectIdList != null)
            {
                // Non-string ids such as DBNull become empty text and are de-duplicated again.
                // Missing and empty project ids then share one "No Project" group.
                ProjectIdList = ProjectIdList.Select(o => o as string ?? "").Distinct().ToList<object>();
            }

            // Parent ids of the listed subprojects are added through
            // SubprojectSet.AddParentIdsToList.
            List<object> SubprojectIdList = GetUniqueValueListFromTable(sDbSubprojectIdColumn, SrcDataTable);
            SubprojectSet.AddParentIdsToList(SubprojectIdList);

            AddProjectRowsToDataTable(DataTable, SrcDataTable, sDbProjectIdColumn, sDbSubprojectIdColumn, ProjectIdList, SubprojectIdList);

            Tables.Clear();
            Tables.Add(DataTable);

            System.Threading.Thread.Sleep(0);
        }

        /// <summary>
        /// Builds the rows for each project id in list order: the project group row at level 0, the
        /// project's direct records at level 1, then each matching subproject row followed by its
        /// records.
        /// </summary>
        private void AddProjectRowsToDataTable(DataTable DataTable, DataTable SrcDataTable, string sDbProjectIdColumn, string sDbSubprojectIdColumn, List<object> ProjectIdList, List<object> SubprojectIdList)
        {
            foreach (object oProjectId in ProjectIdList)
            {
                string sProjectId = oProjectId as string;
                ProjectSet ProjectSet = GetProjectSet(sProjectId, false);
                bool bKnown = (ProjectSet != null);
                // A project id that cannot be loaded still gets a group. An empty id is named "No
                // Project", and any other is shown as unknown with its id.
                string sProjectName = "No Project";

                if (ProjectSet != null)
                    sProjectName = ProjectSet.GetName();
                else
                {
                    if (!string.IsNullOrEmpty(sProjectId))
                        sProjectName = "[Unknown project] " + sProjectId;

                    if (sProjectId == null)
                        sProjectId = "";

                    // A fresh ProjectSet stands in for an unknown project, so the image, table
                    // name and color calls below still have an object.
                    ProjectSet = new ProjectSet(GlobalVars);
                }

                DataRow GroupDataRow = DataTable.NewRow();
                GroupDataRow[BaseDataSet.COL_GUID] = sProjectId;
                GroupDataRow[BaseDataSet.COL_NAME] = sProjectName;
                GroupDataRow[BaseDataSet.COL_IMAGENAME] = ProjectSet.GetImageName();
                GroupDataRow[BaseDataSet.COL_LEVEL] = 0;
                GroupDataRow[BaseDataSet.COL_DBTABLE] = ProjectSet.sDbTable;
                GroupDataRow[BaseDataSet.COL_SUMMARY] = true;
                GroupDataRow[BaseDataSet.COL_GROUP] = true;
                // Only a loaded project is a drop target.
                if (bKnown)
                    GroupDataRow[BaseDataSet.COL_DROPTARGET] = BaseDataSet.DROPKIND_PROJECT;
                GroupDataRow[BaseDataSet.COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
                GroupDataRow[BaseDataSet.COL_ROWBKCOLOR] = ProjectSet.GetObjectColorAsString();
                DataTable.Rows.Add(GroupDataRow);

                SetGroupRowValues(ProjectSet, DataTable, GroupDataRow);
                ProjectSet.SetNewRowStyle(GroupDataRow);

                int iRowsAdded = 0;
                // The empty subproject id selects records that belong to the project directly.
                AddRowsByProjectToDataTable(DataTable, SrcDataTable, sDbProjectIdColumn, sDbSubprojectIdColumn, sProjectId, "", 1, out iRowsAdded);

                // add subprojects
                foreach (object oSubprojectId in SubprojectIdList)
                {
                    string sSubprojectId = "";
                    if (oSubprojectId is string)
                        sSubprojectId = (string)oSubprojectId;

                    // An id that cannot be loaded is skipped when empty. Otherwise a placeholder
                    // named "[Unknown]" is created and assigned to the current project, so an
                    // unknown id is tried under every project.
                    bool bUnknownSubproject = false;
                    SubprojectSet SubprojectSet = GetSubprojectSet(sSubprojectId, false);

                    if (SubprojectSet == null)
                    {
                        if (string.IsNullOrEmpty(sSubprojectId))
                            continue;

                        SubprojectSet = new SubprojectSet(GlobalVars);
                        SubprojectSet.CreateRecord();
                        SubprojectSet.SetValue("GUID", sSubprojectId);
                        SubprojectSet.SetProjectId(sProjectId);
                        SubprojectSet.SetName("[Unknown]");
                        bUnknownSubproject = true;
                    }

                    string sSubprojectName = SubprojectSet.GetName();
                    int iLevel = SubprojectSet.GetLevel();

                    // Known subprojects that belong to another project are skipped. The comparison
                    // is exact, unlike the case-insensitive record matching.
                    if (SubprojectSet.GetProjectId() != sProjectId)
                        continue;

                    DataRow SubDataRow = DataTable.NewRow();
                    SubDataRow[BaseDataSet.COL_GUID] = SubprojectSet.GetGUID();
                    SubDataRow[BaseDataSet.COL_NAME] = sSubprojectName;
                    SubDataRow[BaseDataSet.COL_IMAGENAME] = SubprojectSet.GetImageName();
                    // Subproject rows sit one level below their GetLevel value and their records
                    // two below. GetLevel 0 gives a row at level 1 with records at level 2.
                    SubDataRow[BaseDataSet.COL_LEVEL] = (iLevel + 1);
                    SubDataRow[BaseDataSet.COL_DBTABLE] = SubprojectSet.sDbTable;
                    SubDataRow[BaseDataSet.COL_SUMMARY] = true;
                    SubDataRow[BaseDataSet.COL_GROUP] = true;
                    if (!bUnknownSubproject)
                        SubDataRow[BaseDataSet.COL_DROPTARGET] = BaseDataSet.DROPKIND_SUBPROJECT;
                    SubDataRow[BaseDataSet.COL_ROWBKCOLOR] = SubprojectSet.GetObjectColorAsString();
                    DataTable.Rows.Add(SubDataRow);

                    SetGroupRowValues(SubprojectSet, DataTable, SubDataRow);
                    SubprojectSet.SetNewRowStyle(SubDataRow);

                    iRowsAdded = 0;
                    // iRowsAdded reports how many records landed under this subproject. That count
                    // decides whether a placeholder row is kept.
                    AddRowsByProjectToDataTable(DataTable, SrcDataTable, sDbProjectIdColumn, sDbSubprojectIdColumn, sProjectId, SubprojectSet.GetGUID(), iLevel + 2, out iRowsAdded);

                    // An unknown subproject that got no rows is removed again
                    if ((iRowsAdded == 0) && (bUnknownSubproject))
                    {
                        DataTable.Rows.Remove(SubDataRow);
                    }


                    System.Threading.Thread.Sleep(0);
                }
            }
        }

        /// <summary>
        /// Appends copies of the source records whose project and subproject ids both match
        /// (ignoring case), in source order and at level nLevel. It counts them in nRowsAdded.
        /// </summary>
        private void AddRowsByProjectToDataTable(DataTable DataTable, DataTable SrcDataTable, string sDbProjectIdColumn, string sDbSubprojectIdColumn, string sProjectId, string sSubprojectId, int nLevel, out int nRowsAdded)
        {
            nRowsAdded = 0;

            foreach (DataRow DataRow in SrcDataTable.Rows)
            {
                string sGuid = DataRow["GUID"] as string;
                string sRowProjectId = DataRow[sDbProjectIdColumn] as string;
                string sRowSubprojectId = DataRow[sDbSubprojectIdColumn] as string;
                // Null or non-string ids read as empty, so records without a subproject match the
                // empty subproject id.
                if (sRowProjectId == null)
                    sRowProjectId = "";
                if (sRowSubprojectId == null)
                    sRowSubprojectId = "";

                if ((string.Compare(sRowProjectId, sProjectId, true) == 0) &&
                    (string.Compare(sRowSubprojectId, sSubprojectId, true) == 0))
                {
                    BaseDataSet RecordSet = GetRecordSet(sGuid, sDbTable, false);

                    // Records whose record set cannot be loaded are neither added nor counted.
                    if (RecordSet != null)
                    {
                        DataRow DataRow2 = DataTable.NewRow();
                        DataRow2.ItemArray = DataRow.ItemArray.Clone() as object[];
                        DataRow2[BaseDataSet.COL_GUID] = sGuid;
                        DataRow2[BaseDataSet.COL_NAME] = RecordSet.GetName();
                        DataRow2[BaseDataSet.COL_IMAGENAME] = RecordSet.GetImageName();
                        DataRow2[BaseDataSet.COL_LEVEL] = nLevel;
                        DataRow2[BaseDataSet.COL_DBTABLE] = sDbTable;
                        DataRow2[BaseDataSet.COL_SUMMARY] = false;
                        DataRow2[BaseDataSet.COL_GROUP] = false;

                        // The record's base color is used only when the copied row has no
                        // background color of its own.
                        if (string.IsNullOrEmpty(DataRow2[BaseDataSet.COL_ROWBKCOLOR] as string))
                            DataRow2[BaseDataSet.COL_ROWBKCOLOR] = RecordSet.GetObjectColorAsStringBase();

                        DataTable.Rows.Add(DataRow2);

                        nRowsAdded++;

                        RecordSet.SetNewRowStyle(DataRow2);

                        System.Threading.Thread.Sleep(0);
                    }
                }
            }
        }


        #endregion hierarchy rebuilds
    }
}
