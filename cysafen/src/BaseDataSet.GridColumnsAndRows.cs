using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;

namespace cysafen
{
    public partial class BaseDataSet : DataSet
    {
        /// <summary>
        /// Builds a SQL SELECT clause of columns for displaying in the grid.
        /// displayoptions may be needed to determine date criteria for limiting number and/or type of columns selected
        /// </summary>
        public virtual void BuildGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, out String sSelect)
        {
            // With nothing chosen, the display list falls back to the defaults. The base
            // GetDefaultGridColumns returns an empty list, so the base class selects only GUID and
            // the table name.
            if (Columns.DisplayGridColumns.Count == 0)
            {
                Columns.DisplayGridColumns = GetDefaultGridColumns(DisplayOptions, Columns.AllGridColumns);
            }

            // Build sql string to select display columns
            sSelect = "SELECT ";

            // TOP 500 is added only when "Remove filter" is not "Unfiltered" (case-insensitive)
            // and "Limit records" is empty or exactly the default text. Any other limit text gets
            // no TOP here.
            string sFilterType = DisplayOptions.GetFilterValue("Remove filter");
            bool bFiltered = !string.IsNullOrEmpty(sFilterType) && (string.Compare(sFilterType, "Unfiltered", ignoreCase: true) == 0);

            string sFilterType2 = DisplayOptions.GetFilterValue("Limit records");
            if (bFiltered == false && (string.IsNullOrEmpty(sFilterType2) || sFilterType2 == "Default limit (top 500 records)"))
            {
                sSelect += " TOP 500 ";
            }
            
            // GUID and the table name as a constant string are always the first two columns.
            // Because sSelect is already non-empty, each later column is preceded by a comma.
            // Example row: Tasks.GUID , 'Tasks' AS COL_DBTABLE's value.
            sSelect += "\r\n" + 
                   "    " + sDbTable + ".GUID , " +
                   "'" + sDbTable + "' AS '" + COL_DBTABLE + "'";

            foreach (GridColumn gc in Columns.DisplayGridColumns)
            {
                AddGridColumnToSelectClause(gc, ref sSelect);
            }

            // The hook runs after the display columns, so anything a derived class adds comes last
            // in the select list.
            AddToGridColumnSelectClause(DisplayOptions, Columns, ref sSelect);
        }

        public virtual void AddGridColumnToSelectClause(GridColumn GridColumn, ref string sSelect)
        {
            // No separator is added to an empty string, so callers that build a list from "" get
            // no leading comma.
            if (!string.IsNullOrEmpty(sSelect))
            {
                sSelect += ",\r\n";
            }

            string sDbColumn = "";
            // A raw SQL expression takes precedence over the column name; only the plain column
            // name is passed through CheckAddBrackets.
            if (!string.IsNullOrEmpty(GridColumn.sDbSql))
            {
                sDbColumn = GridColumn.sDbSql;
            }
            else
            {
                sDbColumn = Globals.CheckAddBrackets(GridColumn.sDbColumn);
            }

            // Any column whose name contains "_Property" after its first character is selected as
            // a quoted literal of its own name, not as a database value. This overrides sDbSql as
            // well.
            if (GridColumn.sDbColumn.IndexOf("_Property") > 0)
            {
                sDbColumn = "'" + GridColumn.sDbColumn + "'";
            }

            sSelect += "    " + sDbColumn;

            if (!string.IsNullOrEmpty(GridColumn.sHeader))
            {
                sSelect += " AS ";
                sSelect += "'" + GridColumn.sHeader + "'";
            }
        }

        /// <summary>
        /// adds a field to the select and assumes the db column has a db column prefix such as [Timesheet].ID
        /// if it doesn't it will use sDbTable as a prefix by default.
        /// </summary>
        public virtual void AddDbColumnToSelectClause(string sDbColumn, ref string sSelect)
        {
            // The text is appended as given; only a comma and newline are added in front when
            // sSelect already has content.
            if (!string.IsNullOrEmpty(sSelect))
            {
                sSelect += ",\r\n ";
            }
            sSelect += sDbColumn;
        }

        /// <summary>
        /// Always called from BuildGridColumnSelectClause after all it's default columns have been added to the select clause.
        /// This gives derived classes a chance to add additional fields.
        /// </summary>
        public virtual void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            return;
        }

        /// <summary>
        /// Returns a column with a switch/case clause to display the text value matching a db value instead of the db value.
        /// </summary>
        public virtual String BuildDbValuesSelectSqlClause(String sDbColumn, Dictionary<string, string> DbValues, string sUnknown)
        {
            // An empty mapping returns an empty string, so the caller gets no column expression at
            // all. A null DbValues throws here.
            if (DbValues.Keys == null || DbValues.Keys.Count == 0)
            {
                return "";
            }

            String sCol = "";
            // SQL Server style uses CASE with the stored value quoted as a string and sUnknown as
            // the ELSE. Access uses Switch with the stored value unquoted and has no fallback, so
            // an unmatched value yields Null. Example with {"Open":"1"} on Status: " CASE Status
            // WHEN '1' THEN 'Open' ELSE 'Unknown' END " versus Switch(Status=1,"Open").
            if (!GlobalVars.bMsAccess)
            {
                sCol = " CASE " + sDbColumn;
                foreach (String sDisplay in DbValues.Keys)
                {
                    string sValue = DbValues[sDisplay];
                    sCol += " WHEN '" + sValue + "' THEN '" + sDisplay + "'";
                }
                if (!string.IsNullOrEmpty(sCol))
                {
                    sCol += " ELSE '" + sUnknown + "'";
                    sCol += " END ";
                }
            }
            else
            {
                String sFormatString = "";
                foreach (String sDisplay in DbValues.Keys)
                {
                    string sValue = DbValues[sDisplay];
                    if (!string.IsNullOrEmpty(sFormatString))
                    {
                        sFormatString += ", ";
                    }
                    sFormatString += sDbColumn + "=" + sValue + ",\"" + sDisplay + "\"";
                }
                sCol = "Switch(" + sFormatString + ")";
            }

            return sCol;
        }

        /// <summary>
        /// Builds Yes and No values for column that stores true or false (1 or 0)
        /// </summary>
        public virtual string BuildDbYesNoSelectSqlClause(string sDbColumn)
        {
            String sCol = "";
            // Text 'true' and 'false' as well as 1 and 0 are mapped. Anything else, including
            // NULL, shows No. The Access branch maps only 0 and 1.
            if (!GlobalVars.bMsAccess)
            {
                sCol = " CASE " + sDbColumn;
                sCol += " WHEN '0' THEN 'No'";
                sCol += " WHEN '1' THEN 'Yes'";
                sCol += " WHEN 'false' THEN 'No'";
                sCol += " WHEN 'true' THEN 'Yes'";
                sCol += " ELSE 'No'";
                sCol += " END ";
            }
            else
            {
                String sFormatString = "";
                sFormatString += sDbColumn + "=0,\"No\", ";
                sFormatString += sDbColumn + "=1,\"Yes\"";
                sCol = "Switch(" + sFormatString + ")";
            }
            return sCol;
        }

        /// <summary>
        /// Builds SQL ORDER BY clause based on sort info in the grid columns and displayoptions
        /// If displayoptions says group records then the Sql of the grid columns to sort by
        /// will be in DisplayGroupDbColumns and Columns.sSortDbColumn should not be duplicated.
        /// They are appended in the order they appear in the DisplayGroupDbColumns list.
        /// </summary>
        public virtual void BuildOrderByClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, out String sSqlOrderBy)
        {
            sSqlOrderBy = "";

            // keep list of columns added so we don't add duplicates
            // if records grouped (even by same column we sort by) they will be in display group db columns.
            List<string> sSortDbColumns = new List<string>();
            // also keep list of just the bracketed column names so switch/case sql are not set in two orders
            List<string> sBracketedNames = new List<string>();
            string sBracketedColumn = "";

            // Group columns come first, in DisplayDbGroups order and always ascending. The sort
            // column follows, and the table default order is used only if both are empty.
            if (DisplayOptions != null && DisplayOptions.GroupRecords)
            {
                foreach (String sGroupingDbColumn in Columns.DisplayDbGroups)
                {
                    // Duplicates are rejected by full text and also by bracketed name, so two
                    // different expressions over the same [column] appear only once.
                    if (sSortDbColumns.IndexOf(sGroupingDbColumn) < 0)
                    {
                        sBracketedColumn = BracketedFromFullColumn(sGroupingDbColumn);
                        if (sBracketedNames.IndexOf(sBracketedColumn) < 0)
                        {
                            if (!string.IsNullOrEmpty(sSqlOrderBy))
                            {
                                sSqlOrderBy += ",\r\n    ";
                            }
                            sSqlOrderBy += sGroupingDbColumn;
                            sSortDbColumns.Add(sGroupingDbColumn);
                            sBracketedNames.Add(sBracketedColumn);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(Columns.sSortDbColumn))
            {
                sBracketedColumn = BracketedFromFullColumn(Columns.sSortDbColumn);
                // If the sort column is already a group column, it is skipped here, and its DESC
                // is skipped with it.
                if ((sSortDbColumns.IndexOf(Columns.sSortDbColumn) < 0) &&
                    (sBracketedNames.IndexOf(sBracketedColumn) < 0))
                {
                    if (!string.IsNullOrEmpty(sSqlOrderBy))
                    {
                        sSqlOrderBy += ",\r\n    ";
                    }
                    sSqlOrderBy += Columns.sSortDbColumn;
                    sSortDbColumns.Add(Columns.sSortDbColumn);
                    sBracketedNames.Add(sBracketedColumn);
                    if (!Columns.bSortAscending)
                    {
                        sSqlOrderBy += " DESC";
                    }
                }
            }

            // if nothing to sort by yet fall back to the default order of the table
            if (string.IsNullOrEmpty(sSqlOrderBy))
            {
                sSqlOrderBy = sDbOrderBy;
                if (!bOrderByAscending)
                {
                    sSqlOrderBy += " DESC";
                }
            }

            if (!string.IsNullOrEmpty(sSqlOrderBy))
            {
                // Example result: " ORDER BY\r\n    [Projects].[Name],\r\n    [Tasks].[StartTime]
                // DESC\r\n".
                sSqlOrderBy = " ORDER BY\r\n    " + sSqlOrderBy + "\r\n";
            }
        }


        /// <summary>
        /// default sql statement for timesheet table in form that doesn't need joins to other tables
        /// (only useful for some derived classes)
        /// this may be used by the gridview after the whole statement is built
        /// so the update record query is based on the datasetname and record guid
        /// </summary>
        public virtual List<String> GetJoinsList()
        {
            // The base class has no joins, so BuildFromClause emits a plain FROM of the table.
            return new List<string>();
        }

        /// <summary>
        /// Builds From and Join clauses.
        /// </summary>
        public virtual String  BuildFromClause(String  sFromTable = "", List<String> BuildJoins = null)
        {
            if (string.IsNullOrEmpty(sFromTable))
            {
                sFromTable = sDbTable;
            }
            String sFrom = "FROM ";

            List<string> sJoins = BuildJoins;
            // Only a null list falls back to GetJoinsList. Passing an empty list suppresses joins
            // and yields "FROM table" with no brackets.
            if (sJoins == null)
            {
                sJoins = GetJoinsList();
            }
            int nJoins = sJoins.Count;
            if (nJoins > 0)
            {
                for (int i = 0; i < nJoins; i++)
                {
                    // Opens one parenthesis fewer than the join count, then closes one after every
                    // join except the last, as Access needs for multiple joins. Two joins give
                    // "FROM (  [T] J1 ) J2" (with line breaks).
                    if (i == 0)
                    {
                        sFrom += "\r\n    ";
                        // use left( get right joins down and indent each one
                        for (int j = 1; j < nJoins; j++)
                        {
                            sFrom += "(";
                        }
                        sFrom += " [" + sFromTable + "]";
                    }

                    string sJoin = sJoins[i].ToString();
                    sFrom += "\r\n        " + sJoin;

                    // add closing paren
                    if (i < (nJoins - 1))
                    {
                        sFrom += " )";
                    }
                }
            }
            else
            {
                sFrom += sFromTable;
            }
            return sFrom;
        }

        /// <summary>
        /// Creates grid columns object with available columns and default column pick list
        /// override in derived class to build project, timesheet, extra invoice columns, etc.
        /// for old approach, but new approach is property descriptors...
        /// </summary>
        public virtual GridColumns InitializeGridColumns(RecordsetGridDisplayOptions DisplayOptions)
        {
            if (DisplayOptions == null)
            {
                // A null argument is replaced with fresh default options.
                DisplayOptions = new RecordsetGridDisplayOptions(GlobalVars);
            }
            GridColumns Columns = new GridColumns();
            Columns.AllGridColumns = GetAllGridColumns(DisplayOptions);
            // Defaults and display columns come from two separate calls, so the two lists can be
            // changed independently of each other.
            Columns.DefaultGridColumns = GetDefaultGridColumns(DisplayOptions, Columns.AllGridColumns);
            Columns.DisplayGridColumns = GetDefaultGridColumns(DisplayOptions, Columns.AllGridColumns);
            // Sorting happens after the defaults are picked, so the defaults keep the unsorted
            // order.
            Columns.AllGridColumns.Sort();
            return Columns;
        }

        public virtual List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> GridColumns = new List<GridColumn>();
            // The base class offers only Created and Modified, both prefixed with sDbTable.
            AddGridColumn(ref GridColumns, sDbTable + ".Created", "Created");
            AddGridColumn(ref GridColumns, sDbTable + ".Modified", "Modified");
            return GridColumns;
        }

        // two types of default grid columns, ones for select and others for display depending 
        // on display options
        public virtual List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            return new List<GridColumn>();
        }

        public virtual GridColumn AddGridColumn(ref List<GridColumn> GridColumns, string sDbColumn, string sHeader, string sDbSql = "", GridColumn.GRID_TOTAL TotalType = GridColumn.GRID_TOTAL.GT_NONE, int HAlign = 0)
        {
            var col = new GridColumn(GlobalVars);
            col.sDbColumn = sDbColumn;
            col.sHeader = sHeader;
            col.sDbSql = sDbSql;
            col.TotalType = TotalType;
            col.HAlign = HAlign;

            GridColumns.Add(col);
            return col;
        }

        /// <summary>
        /// This one is used when db column in first column on the first side of the """.
        /// the db column may be positioned after join and some sql string.
        /// the default db column is up to the recordset.
        /// </summary>
        public GridColumn FindGridColumnByDbName(List<GridColumn> AllGridColumns, string sDbColumn)
        {
            // find a column by the db column name
            GridColumn tryCol = null;

            string sTable = "";
            string sDbColName = sDbColumn;
            // Matching runs in two passes. The first compares whole names case-insensitively
            // against sDbColumn, then sDbSqlOrderBy, with and without the table part.
            SplitTableAndColumn(sDbColumn, ref sTable, ref sDbColName);
            string sBracketedCol = "[" + sDbColName + "]";
            string sTableCol = "." + sDbColName;
            string sTableColBkt = ".[" + sDbColName + "]";

            // find exact match    
            foreach (GridColumn gc in AllGridColumns)
            {
                if (string.Compare(sDbColumn, gc.sDbColumn, true) == 0)
                {
                    tryCol = gc;
                    return tryCol;
                }
                if (string.Compare(sDbColName, gc.sDbColumn, true) == 0)
                {
                    tryCol = gc;
                    return tryCol;
                }
                if (string.Compare(sDbColumn, gc.sDbSqlOrderBy, true) == 0)
                {
                    tryCol = gc;
                    return tryCol;
                }
                if (string.Compare(sDbColName, gc.sDbSqlOrderBy, true) == 0)
                {
                    tryCol = gc;
                    return tryCol;
                }
            }

            // The second pass is a case-sensitive substring search, and the first hit in list
            // order wins. ".Name" also matches ".NameShort".
            foreach (GridColumn gc in AllGridColumns)
            {
                if (gc.sDbColumn.IndexOf(sBracketedCol) >= 0)
                {
                    tryCol = gc;
                    return tryCol;
                }
                if (gc.sDbColumn.IndexOf(sTableCol) >= 0)
                {
                    tryCol = gc;
                    return tryCol;
                }
                if (gc.sDbColumn.IndexOf(sTableColBkt) >= 0)
                {
                    tryCol = gc;
                    return tryCol;
                }
            }

            return null;
        }

        public GridColumn FindGridColumnByHeader(List<GridColumn> AllGridColumns, string sHeader)
        {
            // find a column by the header text value
            foreach (GridColumn gc in AllGridColumns)
            {
                if (string.Compare(sHeader, gc.sHeader, true) == 0)
                {
                    return gc;
                }
            }
            return null;
        }

        public void FindAndAddGridColumnByDbColumn(List<GridColumn> AllGridColumns, List<GridColumn> GridColumns, string sDbColumn)
        {
            // Retired layout names are mapped before the lookup, and a column already represented
            // in GridColumns is not added again.
            string sDbCol = cysafen.GridColumns.MapRetiredLayoutColumn(sDbColumn);
            GridColumn gc = FindGridColumnByDbName(AllGridColumns, sDbCol);
            if (gc != null && !cysafen.GridColumns.IsRepeatedLayoutColumn(gc, GridColumns))
            {
                GridColumns.Add(gc);
            }
        }

        public void FindAndAddGridColumnByHeader(List<GridColumn> AllGridColumns, List<GridColumn> GridColumns, string sHeader)
        {
            // Unlike the db-name variant, this adds the column without checking for a repeat.
            GridColumn gridCol = FindGridColumnByHeader(AllGridColumns, sHeader);
            if (gridCol != null)
            {
                GridColumns.Add(gridCol);
            }
        }

        public void FindAndAddGridColumnByCsvPropertyNames(List<GridColumn> AllGridColumns, List<GridColumn> GridColumns, string sCsvPropertyNames)
        {
            if (string.IsNullOrEmpty(sCsvPropertyNames))
            {
                return;
            }
            string[] sPropertyNames = sCsvPropertyNames.Split(new char[] { ',' });
            if (sPropertyNames == null || sPropertyNames.Length == 0)
            {
                return;
            }
            // Headers are trimmed, blanks are skipped and unknown headers are ignored. " Name,
            // ,Hours" looks up "Name" and "Hours".
            foreach (string sPropertyName in sPropertyNames)
            {
                string sHeader = sPropertyName.Trim();
                if (!string.IsNullOrEmpty(sHeader))
                {
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, sHeader);
                }
            }
        }

        public void RemoveGridColumnByDbName(List<GridColumn> AllGridColumns, string sDbColumn)
        {
            GridColumn gc = FindGridColumnByDbName(AllGridColumns, sDbColumn);
            if (gc != null)
            {
                AllGridColumns.Remove(gc);
            }
        }

        /// <summary>
        /// iterates through property descriptors to build list of gridcolumns.
        /// no point in also having hardcoded lists of the same thing.
        /// </summary>
        public List<GridColumn> CreateGridColumnsFromPropertyDescriptors()
        {
            List<GridColumn> GridColumns = new List<GridColumn>();
            List<RecordsetPropertyDescriptor> prDes = GetPropertyDescriptors();
            if (prDes == null)
            {
                return GridColumns;
            }
            foreach (RecordsetPropertyDescriptor pd in prDes)
            {
                // Non-browsable properties never become grid columns.
                if (pd.IsBrowsable == false)
                {
                    continue;
                }

                string sDbCol = GetDbColumnFromProperty(pd);

                if (string.IsNullOrEmpty(sDbCol))
                {
                    sDbCol = pd.sDbColumn;
                }

                GridColumn col = new GridColumn(GlobalVars);
                col.sDbColumn = pd.sDbColumn;
                col.sHeader = pd.sProperty;
                col.sDbSqlOrderBy = sDbCol;
                GridColumns.Add(col);

                // Later attributes overwrite earlier ones. A FormattedDoubleFormatString beats the
                // F2 converter format, and either one forces HAlign 2 over ColumnHorzAlign.
                var alignAttribute = pd.Attributes.OfType<ColumnHorzAlignAttribute>().FirstOrDefault();
                if (alignAttribute != null)
                {
                    col.HAlign = alignAttribute.hAlign;
                }

                var colTotalType = pd.Attributes.OfType<ColumnTotalTypeAttribute>().FirstOrDefault();
                if (colTotalType != null)
                {
                    col.TotalType = colTotalType.TotalType;
                    col.sTotalProperty = colTotalType.sRecordsetProperty;
                }

                var colValType = pd.Attributes.OfType<ColumnValueTypeAttribute>().FirstOrDefault();
                if (colValType != null)
                {
                    col.ValueType = colValType.ValueType;
                    if (colValType.ValueType == typeof(bool))
                    {
                        col.ColmType = GridColumn.ColumnType.CheckBox;
                    }
                }

                TypeConverterAttribute typeConv = pd.Attributes.OfType<TypeConverterAttribute>().FirstOrDefault();
                if (typeConv != null)
                {
                    string sConv		= typeConv.ConverterTypeName;
                    string sFormat		= typeof(FormattedDoubleConverter).ToString();
                    string sYesNo		= typeof(YesNoConverter).ToString();

                    // Converters are recognised by the type name appearing inside
                    // ConverterTypeName, not by type identity.
                    if (sConv.Contains(sFormat))
                    {
                        col.sColmFmt = "F2";
                        col.HAlign = 2;
                    }

                    if (sConv.Contains(sYesNo))
                    {
                        col.sColmFmt = "YESNO";
                    }
                }

                FormattedDoubleFormatString FormatString = pd.Attributes.OfType<FormattedDoubleFormatString>().FirstOrDefault();
                if (FormatString != null)
                {
                    col.sColmFmt = FormatString.FormatString;
                    col.HAlign = 2;
                }
            }

            return GridColumns;
        }

        // map the property (e.g. "Copyright_Property") to db column (e.g. "Copyright")
        public virtual string GetDbColumnFromProperty(RecordsetPropertyDescriptor Property)
        {
            if (Property == null)
            {
                return "";
            }
            return GetDbColumnFromProperty(Property.sDbColumn);
        }

        public virtual string GetDbColumnFromProperty(string sProperty)
        {
            // Every occurrence of "_Property" is removed. A null name throws.
            sProperty = sProperty.Replace("_Property", "");
            return sProperty;
        }

        public virtual bool ShowGroupNameColumn(bool bGroupRecords, bool bTotalsAtTop)
        {
            // If grouping projects or tasks connect the short name of their parents.
            // Also add connected projects if showing totals at top as well.
            bool bAddGroupOrTotalsColumn = bGroupRecords | bTotalsAtTop;
            return bAddGroupOrTotalsColumn;
        }

        /// <summary>
        /// checks for custom grid columns defined for the current section and adds them to list
        /// </summary>
        public void AddCustomGridColumnsColumns(List<GridColumn> GridColumns, ColumnSet.VIEW_TYPE nViewType)
        {
            ColumnSet cols = new ColumnSet(GlobalVars);
            // Custom columns are appended after the existing ones without a duplicate check.
            List<GridColumn> customColumns = cols.QueryGridColumnListByViewType(nViewType);
            GridColumns.AddRange(customColumns);
        }

        public int GetDefaultColumnWidth(String sName)
        {
            if (sName == "Name")
            {
                return 250;
            }
            return 0;
        }


        public virtual void SortGridDataTableRows()
        {
            // if overriden and has sorted rows => delete and add rows in new positions
            return;
        }

        /// <summary>
        /// implemented in derived records like timesheet, projects, tasks, invoices, etc
        /// </summary>
        public virtual void InsertSummaryRows(RecordsetGridDisplayOptions DisplayOptions)
        {
            return;
        }

        public void CheckInsertTotalsRows(RecordsetGridDisplayOptions DisplayOptions)
        {
            DataTable dt = Tables[sDbTable];
            if (dt == null)
            {
                return;
            }
            if (dt.Rows.Count == 0)
            {
                return;
            }

            // DisplayOptions must not be null here. Top rows are inserted first and bottom rows
            // after them; the timesheet-only rows are added only when the options are
            // TimesheetGridDisplayOptions.
            if (DisplayOptions.bTotalsAtTop)
            {
                InsertTotalsRow(true);
            }

            if (DisplayOptions is TimesheetGridDisplayOptions && ((TimesheetGridDisplayOptions)DisplayOptions).bOvertimeTotalsAtTop)
            {
                InsertOvertimeRow(true);
            }

            if (DisplayOptions is TimesheetGridDisplayOptions && ((TimesheetGridDisplayOptions)DisplayOptions).bExceedsScheduleAtTop)
            {
                InsertExceedsScheduleRow(true);
            }

            if (DisplayOptions is TimesheetGridDisplayOptions && ((TimesheetGridDisplayOptions)DisplayOptions).bScheduledAtTop)
            {
                InsertScheduledHoursRow(true);
            }

            if (DisplayOptions.bTotalsAtBot)
            {
                InsertTotalsRow(false);
            }

            if (DisplayOptions is TimesheetGridDisplayOptions && ((TimesheetGridDisplayOptions)DisplayOptions).bScheduledAtBot)
            {
                InsertScheduledHoursRow(false);
            }

            if (DisplayOptions is TimesheetGridDisplayOptions && ((TimesheetGridDisplayOptions)DisplayOptions).bExceedsScheduleAtBot)
            {
                InsertExceedsScheduleRow(false);
            }

            if (DisplayOptions is TimesheetGridDisplayOptions && ((TimesheetGridDisplayOptions)DisplayOptions).bOvertimeTotalsAtBot)
            {
                InsertOvertimeRow(false);
            }
        }



        /// <summary>
        /// bTop indicates insert at top or at the end, otherwise we pick first row or last row to check for existing summary values.
        /// either way we will add it even if unnecessary, so caller should check this.
        ///     DisplayOptions != null &&
        ///     ((bTop && DisplayOptions.bTotalsAtTop) || (!bTop && DisplayOptions.bTotalsAtBot))
        /// </summary>
        public void InsertTotalsRow(bool bTop)
        {
            DataTable dt = Tables[sDbTable];
            if (dt == null)
            {
                return;
            }
            if (dt.Rows.Count == 0)
            {
                return;
            }

            // check for existing summary rows first. there can only be one added at each end anyway.
            // the _LevelGUID may be a better flag for individual parents.
            string sGUID = dt.Rows[bTop ? 0 : dt.Rows.Count - 1]["GUID"].ToString();
            bool bHasTotalsTop = sGUID == ROW_GUID_TOTALS_TOP;
            bool bHasTotalsBot = sGUID == ROW_GUID_TOTALS_BOT;

            if ((bTop & bHasTotalsTop) || (!bTop & bHasTotalsBot))
            {
                // return if it already has row(s) totals row(s)
                return;
            }

            // add row to grid
            DataRow NewRow = dt.NewRow();
            // The row is attached before its fields are filled in, so it takes its position first.
            if (bTop)
            {
                dt.Rows.InsertAt(NewRow, 0);
            }
            else
            {
                dt.Rows.Add(NewRow);
            }
            NewRow["Name"] = "Totals";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = (bTop ? ROW_GUID_TOTALS_TOP : ROW_GUID_TOTALS_BOT);
            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();
            // The colour is stored as the ARGB integer written out as a decimal string.
            NewRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.Orange).ToArgb().ToString();
            NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            NewRow[COL_IMAGENAME] = Images.TOTALS_ENABLED;
            NewRow[COL_FROZENROW] = true;
        }

        // Add a row at the top or bottom of the grid that shows a mini version of the Gantt chart/canvas
        public void InsertGanttMiniMapRow(RecordsetGridDisplayOptions DisplayOptions)
        {
            if (DisplayOptions == null)
            {
                return;
            }
            if (DisplayOptions.MiniMapPosition == 0)
            {
                return;
            }
            DataTable dt = Tables[sDbTable];
            if (dt == null)
            {
                return;
            }
            if (dt.Rows.Count == 0)
            {
                return;
            }

            // The chart cell may be named "Gantt" or "Gantt_Property". If neither column exists,
            // the overview row is still added but carries no chart payload.
            string sGanttColumn = dt.Columns.Contains("Gantt") ? "Gantt" : dt.Columns.Contains("Gantt_Property") ? "Gantt_Property" : null;

            // check for existing summary rows first. there can only be one added at each end anyway.
            // the _LevelGUID may be a better flag for individual parents.
            bool bTop = DisplayOptions.MiniMapPosition == 1;
            string sGUID = dt.Rows[bTop ? 0 : dt.Rows.Count - 1]["GUID"].ToString();
            bool bIsMiniMap = sGUID == ROW_GUID_GANTT_MINIMAP;

            if (bIsMiniMap)
            {
                // not adding another row if this is a chart that already has a mini map
                return;
            }

            // add row to grid
            DataRow NewRow = dt.NewRow();
            if (bTop)
            {
                dt.Rows.InsertAt(NewRow, 0);
            }
            else
            {
                dt.Rows.Add(NewRow);
            }
            NewRow["Name"] = "Overview";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = ROW_GUID_GANTT_MINIMAP;
            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();
            NewRow[COL_FROZENROW] = true;
            NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT_GANTTMINIMAP;
            NewRow[COL_ROWRESIZABLE] = true;
            NewRow[COL_ROWMINHEIGHT] = 116;
            NewRow[COL_ROWMAXHEIGHT] = BaseDataSet.FROZENROW_MAXHEIGHT_DEFAULT;

            if (sGanttColumn != null)
            {
                GanttObject Prop		= new GanttObject();
                Prop.IsMiniMap			= "true";
                NewRow[sGanttColumn]	= Globals.ToJson(Prop);
            }
        }




        /// <summary>
        /// Add a row at the top or bottom of the grid that lists who is on what project and the total amount of time they worked.
        /// So you can always see what's happening without scrolling down to look for it.
        /// </summary>
        public void InsertMiniWipRow(RecordsetGridDisplayOptions DisplayOptions)
        {
            if (DisplayOptions == null)
            {
                return;
            }
            if (DisplayOptions.MiniWipPosition == 0)
            {
                return;
            }
            DataTable dt = Tables[sDbTable];
            if (dt == null)
            {
                return;
            }
            if (dt.Rows.Count == 0)
            {
                return;
            }

            // Only relevant for Tasks and Timesheet views
            if (sDbTable != "Tasks" && sDbTable != "Timesheet")
            {
                // Only the Tasks and Timesheet tables get this row; any other table returns
                // without a change.
                return;
            }

            // check for existing miniwip row first
            bool bTop = DisplayOptions.MiniWipPosition == 1;
            string sGUID = dt.Rows[bTop ? 0 : dt.Rows.Count - 1]["GUID"].ToString();
            bool bAlreadyHasMiniWip = sGUID == ROW_GUID_MINIWIP;

            if (bAlreadyHasMiniWip)
            {
                return;
            }

            // add row to grid
            DataRow NewRow = dt.NewRow();
            if (bTop)
            {
                dt.Rows.InsertAt(NewRow, 0);
            }
            else
            {
                dt.Rows.Add(NewRow);
            }
            NewRow["Name"] = "Shop Floor";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = ROW_GUID_MINIWIP;
            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();
            NewRow[COL_FROZENROW] = true;
            NewRow[COL_FROZENROWTYPE] = "miniwip";
            NewRow[COL_ROWRESIZABLE] = true;
            NewRow[COL_ROWMINHEIGHT] = 120; // Enough to show the cards without cutting off
            NewRow[COL_ROWMAXHEIGHT] = BaseDataSet.FROZENROW_MAXHEIGHT_DEFAULT;
            NewRow[COL_MINIWIP] = BuildMiniWipJobsJson(DisplayOptions);
        }

        /// <summary>
        /// Build JSON containing totals for miniwip
        /// </summary>
        public string BuildMiniWipJobsJson(RecordsetGridDisplayOptions DisplayOptions)
        {
            try
            {
                DisplayOptions.GetWhereClauseDates(out DateTime StartDate, out DateTime EndDate);

                // Default to today if no dates specified
                if (StartDate.Year < 1970 && EndDate.Year < 1970)
                {
                    Globals.GetToday(out StartDate, out EndDate);
                }

                string StartDateString = Globals.BuildSQLQueryDateTimeString(GlobalVars, StartDate, true);
                string EndDateString = Globals.BuildSQLQueryDateTimeString(GlobalVars, EndDate, true);

                // Get distinct ProjectIDs from Tasks in date range
                BaseDataSet Set = new BaseDataSet(GlobalVars);
                Set.sDbTable = "Tasks";

                // Picks at most 40 distinct projects that have a task starting in the half-open
                // range [StartDate, EndDate). With no ORDER BY, which 40 are returned is up to the
                // database. Each project then costs up to six further queries in BuildMiniWipJob,
                // so 40 projects can mean about 240 round trips.
                string sql = "SELECT DISTINCT TOP 40 ProjectID FROM Tasks " +
                    "WHERE StartTime >= " + StartDateString + " " +
                    "AND StartTime < " + EndDateString +
                    " AND ProjectID IS NOT NULL";

                Set.QuerySql(sql);

                DataTable dt = Set.Tables["Tasks"];
                ArrayList Jobs = new ArrayList();

                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        string ProjectId = row["ProjectID"].ToString();
                        // Rows with a NULL or empty ProjectID are skipped, and projects whose
                        // record no longer exists return null and are dropped.
                        if (!string.IsNullOrEmpty(ProjectId))
                        {
                            var Job = BuildMiniWipJob(ProjectId);
                            if (Job != null)
                            {
                                Jobs.Add(Job);
                            }
                        }
                    }
                }

                // Convert to JSON
                return Globals.ToJson(Jobs);
            }
            catch (Exception)
            {
            }
            return "[]";
        }

        private MiniWipJob BuildMiniWipJob(string ProjectId)
        {
            // Query project name
            ProjectSet Project = new ProjectSet(GlobalVars);
            Project.QueryById(ProjectId);

            if (!Project.HasRecord())
            {
                return null;
            }

            MiniWipJob Job = new MiniWipJob();
            Job.GUID = ProjectId;
            Job.Name = Project.GetValue("Name");

            // Single quotes are doubled so an ID containing one still forms one SQL string literal
            // in the queries below.
            string sSafeProjectId = ProjectId.Replace("'", "''");

            // Query total hours for project: convert seconds to decimal hours
            BaseDataSet TimeSet = new BaseDataSet(GlobalVars);
            TimeSet.sDbTable = "Tasks";
            // Total hours cover every task of the project, not just the date range used to pick
            // projects. Duration is in seconds, so 27000 becomes 7.5 and formats as "7.5" (F1
            // follows the current culture's decimal separator).
            string SumResult = TimeSet.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE FROM Tasks WHERE ProjectID = '" + sSafeProjectId + "'");
            double TotalSeconds = Globals.StringToDouble(SumResult);
            double TotalHours = TotalSeconds / 3600.0;
            Job.TotalHours = TotalHours.ToString("F1");

            // Query quoted hours from project: convert seconds to decimal hours
            // Use ProjectTasks if they exist else use Project record
            double QuotedHours = 0;
            BaseDataSet QuotedSet = new BaseDataSet(GlobalVars);
            QuotedSet.sDbTable = "ProjectTasks";
            // Quoted hours come from the sum over ProjectTasks whenever at least one ProjectTasks
            // row exists, even if those durations sum to zero. Only a project with no ProjectTasks
            // rows falls back to Projects.QuotedDuration. Both are stored in seconds.
            long iCount = Globals.StringToLong (QuotedSet.ExecuteSqlWithResult("SELECT COUNT(*) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectID = '" + sSafeProjectId + "'"));
            if (iCount > 0)
            {
                string SumQuotedResult = QuotedSet.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectID = '" + sSafeProjectId + "'");
                QuotedHours = Globals.StringToDouble(SumQuotedResult) / 3600.0;
            }
            else
            {
                string SumQuotedResult = TimeSet.ExecuteSqlWithResult("SELECT QuotedDuration AS RETURN_VALUE FROM Projects WHERE GUID = '" + sSafeProjectId + "'");
                QuotedHours = Globals.StringToDouble(SumQuotedResult) / 3600.0;
            }

            // Calculate percentage complete
            int PercentComplete   = QuotedHours > 0 ? (int)((TotalHours * 100) / QuotedHours + 0.5) : 0;

            Job.PercentComplete = PercentComplete.ToString();

            // Query most recent task for current idle state
            BaseDataSet RecentSet = new BaseDataSet(GlobalVars);
            RecentSet.sDbTable = "Tasks";
            RecentSet.QuerySql("SELECT TOP 1 ProjectTaskID, EndTime FROM Tasks WHERE ProjectID = '" + sSafeProjectId + "' ORDER BY StartTime DESC");

            DataTable RecentDt = RecentSet.Tables["Tasks"];
            if (RecentDt != null && RecentDt.Rows.Count > 0)
            {
                DataRow row = RecentDt.Rows[0];

                string ProjectTaskId = row["ProjectTaskID"].ToString();
                // The latest task by StartTime decides the status. A NULL or empty EndTime counts
                // as still running.
                bool bIsRunning = row["EndTime"] == System.DBNull.Value || string.IsNullOrEmpty(row["EndTime"].ToString());

                // Set status based on whether task is running or not
                Job.Status = bIsRunning ? "running" : "idle";

                // Get task name from ProjectTaskID
                if (!string.IsNullOrEmpty(ProjectTaskId))
                {
                    ProjectTaskSet TaskSet = new ProjectTaskSet(GlobalVars);
                    TaskSet.QueryById(ProjectTaskId);
                    if (TaskSet.HasRecord())
                    {
                        Job.LastTask = TaskSet.GetValue("Name");
                    }
                }
            }

            // Built last because the tooltip is derived from the fields filled in above.
            Job.TooltipTitle = MiniWipJob.BuildTooltipTitle(Job);
            return Job;
        }




        // Add a row at the top or bottom of the grid that lists who is currently clocked in and out.
        public void InsertClockedInOutRow(RecordsetGridDisplayOptions DisplayOptions)
        {
            if (DisplayOptions == null)
            {
                return;
            }
            if (DisplayOptions.ClockedInOutPosition == 0)
            {
                return;
            }

            DataTable dt = Tables[sDbTable];
            if (dt == null)
            {
                return;
            }
            if (dt.Rows.Count == 0)
            {
                return;
            }

            // Only relevant for Tasks and Timesheet views
            if (sDbTable != "Tasks" && sDbTable != "Timesheet")
            {
                // Same table restriction as the miniwip row.
                return;
            }

            // check for existing clocked in/out row first
            bool bTop = DisplayOptions.ClockedInOutPosition == 1;
            string sGUID = dt.Rows[bTop ? 0 : dt.Rows.Count - 1]["GUID"].ToString();
            bool bAlreadyHasMiniWip = sGUID == ROW_GUID_CLOCKEDINOUT;

            if (bAlreadyHasMiniWip)
            {
                return;
            }

            // add row to grid
            DataRow NewRow = dt.NewRow();
            if (bTop)
            {
                dt.Rows.InsertAt(NewRow, 0);
            }
            else
            {
                dt.Rows.Add(NewRow);
            }
            NewRow["Name"] = "Floor Roster";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = ROW_GUID_CLOCKEDINOUT;
            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();
            NewRow[COL_FROZENROW] = true;
            NewRow[COL_FROZENROWTYPE] = "clockedinout";
            NewRow[COL_ROWRESIZABLE] = true;
            NewRow[COL_ROWMINHEIGHT] = 120; // Enough to show the cards without cutting off
            NewRow[COL_ROWMAXHEIGHT] = BaseDataSet.FROZENROW_MAXHEIGHT_DEFAULT;
            string sClockedIn;
            string sNotClockedIn;
            // Both lists are built and stored when the row is added, not when it is drawn.
            BuildClockedInOutLists(DisplayOptions, out sClockedIn, out sNotClockedIn);
            NewRow[COL_CLOCKEDIN] = sClockedIn;
            NewRow[COL_NOTCLOCKEDIN] = sNotClockedIn;
        }

    }
}
