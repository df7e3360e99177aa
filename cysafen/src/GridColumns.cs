/*
 * Turns a comma-separated layout string into the ordered list of grid columns to display, and also
 * writes and edits such strings. Each layout item may carry a SORT_ASC or SORT_DESC marker and a
 * {width:n} suffix. BuildDisplayColumnsFromCsvLayoutString strips these, then resolves the
 * remaining name against AllGridColumns: by database name, by name with _Property appended, and by
 * header. Failing that, it tries a script column and, when a source recordset is given, a column
 * of a joined table. The chosen sort ends up in sSortDbColumn and bSortAscending, so
 * AllGridColumns must be filled before a layout is built.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;

namespace cysafen
{
    public class GridColumns
    {
        /// <summary>
        /// Markers appended to a layout item to request sorting on that column; they are found
        /// anywhere in the item with a case-sensitive Contains.
        /// </summary>
        public static string SORT_ASC = "SORT_ASC";
        public static string SORT_DESC = "SORT_DESC";

        /// <summary>
        /// List of columns to display in the grid
        /// </summary>
        public List<GridColumn> DisplayGridColumns = new List<GridColumn>();  //limited set of columns that user can select

        /// <summary>
        /// All columns in the table that were built by the columns call based on the permissions
        /// </summary>
        public List<GridColumn> AllGridColumns = new List<GridColumn>();

        /// <summary>
        /// List of the ALL Columns that DEFAULT is to show
        /// </summary>
        public List<GridColumn> DefaultGridColumns = new List<GridColumn>();

        public ArrayList DisplayDbGroups = new ArrayList();
        public List<GridColumn> DisplayDbColumns = new List<GridColumn>();
        public List<GridColumn> DisplayColumnWidths = new List<GridColumn>();

        /// <summary>
        /// Set by BuildDisplayColumnsFromCsvLayoutString from the last sortable item carrying a
        /// marker; left unchanged when that column has an empty sDbSqlOrderBy.
        /// </summary>
        public string sSortDbColumn = "";
        public bool bSortAscending = true;

        /// <summary>
        /// Get the specified column from the list
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public GridColumn GetGridColumn(List<GridColumn> Columns, int idx)
        {
            // Out-of-range indexes, negative ones included, give null instead of throwing.
            if ((idx < 0) || (idx >= Columns.Count))
            {
                return null;
            }

            return Columns[idx];
        }

        /// <summary>
        /// Get the specified column in the requested ArrayList  (whatever it is that is requested)
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public string GetGridColumnDbName(List<GridColumn> Columns, int idx)
        {
            // An index outside the list gives an empty string rather than null.
            GridColumn gc = GetGridColumn(Columns, idx);
            if (gc == null)
            {
                return "";
            }
            return gc.sDbColumn;
        }

        /// <summary>
        /// Two passes so that a full-name match anywhere in the list beats a partial one. The first
        /// pass compares the whole sDbColumn, ignoring case. The second compares the request with
        /// only the column part SplitTableAndColumn returns, first as is and then with
        /// StripBrackets applied to both sides. Null or empty input returns null.
        /// </summary>
        public static GridColumn FindGridColumnByDbName(List<GridColumn> Columns, string sDbColumn)
        {
            if (string.IsNullOrEmpty(sDbColumn))
            {
                return null;
            }

            foreach (GridColumn GridColumn in Columns)
            {
                if (string.Compare(sDbColumn, GridColumn.sDbColumn, true) == 0)
                {
                    return GridColumn;
                }
            }

            foreach (GridColumn GridColumn in Columns)
            {
                string sReqTable = "[NOTABLE]";
                string sReqColumn = "[NOCOLUMN]";
                BaseDataSet.SplitTableAndColumn(GridColumn.sDbColumn, ref sReqTable, ref sReqColumn);
                //Some extra handling for SQL Server square brackets
                if (string.Compare(sDbColumn, sReqColumn, true) == 0)
                {
                    return GridColumn;
                }
                if (string.Compare(Globals.StripBrackets(sDbColumn), Globals.StripBrackets(sReqColumn), true) == 0)
                {
                    return GridColumn;
                }
            }

            return null;
        }

        /// <summary>
        /// Case-insensitive match on the display header; the first match in list order wins, and
        /// null or empty input returns null.
        /// </summary>
        public static GridColumn FindGridColumnByHeader(List<GridColumn> Columns, string sHeader)
        {
            if (string.IsNullOrEmpty(sHeader))
            {
                return null;
            }

            foreach (GridColumn GridColumn in Columns)
            {
                if (string.Compare(sHeader, GridColumn.sHeader, true) == 0)
                {
                    return GridColumn;
                }
            }


            return null;
        }

        /// Retired attachment layout columns map to the preview column.
        public static string MapRetiredLayoutColumn(string sDbColumn)
        {
            if (string.IsNullOrEmpty(sDbColumn))
            {
                return sDbColumn;
            }

            // The attachment HTML column (compared after ColumnOnlyFromFullColumn) and the name
            // Attachments preview2 both become the single preview column; other names return
            // unchanged, as do null and empty ones.
            if (string.Compare(BaseDataSet.ColumnOnlyFromFullColumn(sDbColumn), "AttachmentsObjectHtml_Property", true) == 0
                || string.Compare(sDbColumn, "Attachments preview2", true) == 0)
            {
                return "AttachmentsPreview_Property";
            }

            return sDbColumn;
        }

        /// True when this column is already in the display list (e.g. both closed and expanded attachment skins).
        public static bool IsRepeatedLayoutColumn(GridColumn GridColumn, List<GridColumn> DisplayGridColumns)
        {
            if (GridColumn == null || DisplayGridColumns == null)
            {
                return false;
            }

            // Only the attachment preview column is de-duplicated, since several retired layout
            // names map onto it; any other column may be added more than once.
            if (string.Compare(GridColumn.sDbColumn, "AttachmentsPreview_Property", true) != 0)
            {
                return false;
            }

            foreach (GridColumn Existing in DisplayGridColumns)
            {
                if (string.Compare(Existing.sDbColumn, GridColumn.sDbColumn, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Joins headers, not database names; an empty list gives an empty string.
        /// </summary>
        public static string ColumnsToString(List<GridColumn> Columns, string sSep)
        {
            string sColumnList = "";

            foreach (GridColumn Column in Columns)
            {
                if (!string.IsNullOrEmpty(sColumnList))
                {
                    sColumnList += sSep;
                }
                sColumnList += Column.sHeader;
            }

            return sColumnList;
        }

        /// <summary>
        /// An empty layout returns before DisplayGridColumns is reset, so the previous display list
        /// survives. Any non-empty layout replaces it, and items that resolve to nothing are
        /// dropped without notice.
        /// </summary>
        public void BuildDisplayColumnsFromCsvLayoutString(GlobalVars GlobalVars, string LayoutString, BaseDataSet SourceRecordset = null)
        {
            if (string.IsNullOrEmpty(LayoutString))
            {
                return;
            }

            string[] astrColumns = LayoutString.Split(new char[] { ',' });
            if (astrColumns == null || astrColumns.Length == 0)
            {
                return;
            }

            DisplayGridColumns = new List<GridColumn>();

            // The sort column and direction are overwritten per marked item, so the last sortable
            // one wins. The two dictionaries are filled lazily by the helpers through ref and
            // reused, so script names and each joined table's columns load at most once per call.
            bool bSortRequested = true;
            string sSortColumn = "";
            Dictionary<string, string> ScriptGuidsByName = null;
            Dictionary<string, List<GridColumn>> ForeignColumnsCache = null;

            for (int nIndex = 0; nIndex < astrColumns.Length; nIndex++)
            {
                string sItem = astrColumns[nIndex];
                sItem = sItem.Trim();

                bool bSortAsc = sItem.Contains(SORT_ASC);
                bool bSortDesc = sItem.Contains(SORT_DESC);
                sItem = sItem.Replace(SORT_ASC, "");
                sItem = sItem.Replace(SORT_DESC, "");
                sItem = sItem.Trim();

                int nColumnWidth = -1;
                SplitColumnAttributes(ref sItem, ref nColumnWidth);

                // The row background colour column is skipped whether or not its column part ends
                // in _Property.
                string sColumnOnly = BaseDataSet.ColumnOnlyFromFullColumn(sItem);
                if (sColumnOnly.EndsWith("_Property"))
                {
                    sColumnOnly = sColumnOnly.Substring(0, sColumnOnly.Length - "_Property".Length);
                }

                if (sColumnOnly == BaseDataSet.COL_ROWBKCOLOR)
                {
                    continue;
                }

                sItem = MapRetiredLayoutColumn(sItem);

                // Order matters: the stored database name beats the _Property form, which beats a
                // header match, which beats the script lookups. The joined-table path comes last
                // and runs only with a source recordset.
                GridColumn GridColumn = FindGridColumnByDbName(AllGridColumns, sItem);
                if (GridColumn == null && !sItem.EndsWith("_Property"))
                {
                    GridColumn = FindGridColumnByDbName(AllGridColumns, BaseDataSet.ColumnOnlyFromFullColumn(sItem) + "_Property");
                }
                if (GridColumn == null)
                {
                    GridColumn = FindGridColumnByHeader(AllGridColumns, sItem);
                }
                if (GridColumn == null)
                {
                    // An explicit SCPT~ item is looked up by the GUID left after removing the
                    // prefix and _Property. The new column always ends in _Property, e.g. SCPT~abc
                    // becomes SCPT~abc_Property. An unknown GUID falls through to the joined-table
                    // path.
                    if (sItem.StartsWith("SCPT~"))
                    {
                        string sScriptGUID = sItem.Replace("SCPT~", "");
                        sScriptGUID = sScriptGUID.Replace("_Property", "");

                        ScriptSet ssScript = new BaseDataSet(GlobalVars).GetScriptSet(sScriptGUID, false);
                        if (ssScript != null)
                        {
                            GridColumn = new GridColumn(GlobalVars);
                            GridColumn.sHeader = ssScript.GetName();
                            GridColumn.sDbColumn = sItem;
                            if (sItem.IndexOf("_Property") < 0)
                            {
                                GridColumn.sDbColumn += "_Property";
                            }
                        }
                    }
                    else
                    {
                        // A bare name may be a script's display name; this maps it to the same
                        // SCPT~guid_Property form.
                        GridColumn = TryResolveScriptColumn(GlobalVars, sItem, ref ScriptGuidsByName);
                    }
                }

                if (GridColumn == null && SourceRecordset != null)
                {
                    GridColumn = TryResolveJoinedTableColumn(GlobalVars, SourceRecordset, sItem, ref ForeignColumnsCache);
                }

                // A column found in AllGridColumns is that same object, so the width set below
                // changes it there too. Markers on a column with bCanSortBy false are ignored.
                // bSortRequested follows SORT_ASC alone, so an item carrying both markers sorts
                // ascending.
                if (GridColumn != null && !IsRepeatedLayoutColumn(GridColumn, DisplayGridColumns))
                {
                    if ((bSortAsc || bSortDesc) && GridColumn.bCanSortBy)
                    {
                        bSortRequested = bSortAsc;
                        sSortColumn = GridColumn.sDbSqlOrderBy;
                    }

                    // Only a positive width switches the column to pixel sizing; a missing width
                    // keeps the -1 default and leaves the column's own settings alone.
                    if (nColumnWidth > 0)
                    {
                        GridColumn.iWidthAsPixels = nColumnWidth;
                        GridColumn.bUsePixelWidth = true;
                    }

                    DisplayGridColumns.Add(GridColumn);
                }
            }

            if (!string.IsNullOrEmpty(sSortColumn))
            {
                this.sSortDbColumn = sSortColumn;
                this.bSortAscending = bSortRequested;
            }
        }

        /// <summary>
        /// Returns null for empty names, names missing from the dictionary, and GUIDs whose script
        /// cannot be loaded.
        /// </summary>
        private static GridColumn TryResolveScriptColumn(GlobalVars GlobalVars, string sDbColumn, ref Dictionary<string, string> ScriptGuidsByName)
        {
            if (string.IsNullOrEmpty(sDbColumn))
            {
                return null;
            }

            // An empty dictionary is still non-null, so a missing script table is queried only
            // once per layout build.
            if (ScriptGuidsByName == null)
            {
                ScriptGuidsByName = BuildScriptNameDictionary(GlobalVars);
            }

            string sScriptGuid;
            if (!ScriptGuidsByName.TryGetValue(sDbColumn, out sScriptGuid))
            {
                return null;
            }

            ScriptSet ssScript = new BaseDataSet(GlobalVars).GetScriptSet(sScriptGuid, false);
            if (ssScript == null)
            {
                return null;
            }

            GridColumn GridColumn = new GridColumn(GlobalVars);
            GridColumn.sHeader = ssScript.GetName();
            GridColumn.sDbColumn = "SCPT~" + sScriptGuid + "_Property";
            return GridColumn;
        }

        private static Dictionary<string, string> BuildScriptNameDictionary(GlobalVars GlobalVars)
        {
            // Keys ignore case, and the first row wins when names repeat. Rows whose Name or GUID
            // is empty or not a string (DBNull, for instance) are skipped, because the as cast
            // yields null.
            Dictionary<string, string> ScriptGuidsByName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            ScriptSet ssUser = new BaseDataSet(GlobalVars).GetGlobalScriptSet(true);
            if (ssUser == null || ssUser.Tables[ssUser.sDbTable] == null)
            {
                return ScriptGuidsByName;
            }

            foreach (DataRow Row in ssUser.Tables[ssUser.sDbTable].Rows)
            {
                string sName = Row["Name"] as string;
                string sGuid = Row["GUID"] as string;
                if (!string.IsNullOrEmpty(sName) && !string.IsNullOrEmpty(sGuid) && !ScriptGuidsByName.ContainsKey(sName))
                {
                    ScriptGuidsByName[sName] = sGuid;
                }
            }

            return ScriptGuidsByName;
        }

        /// <summary>
        /// Returns null when no table part is found, when the table is the source's own base table,
        /// or when it is not in the join list. It also returns null when the table's columns cannot
        /// be built or the matched column has a _Property name.
        /// </summary>
        private static GridColumn TryResolveJoinedTableColumn(GlobalVars GlobalVars, BaseDataSet SourceRecordset, string sDbColumn, ref Dictionary<string, List<GridColumn>> ForeignColumnsCache)
        {
            if (SourceRecordset == null || string.IsNullOrEmpty(sDbColumn))
            {
                return null;
            }

            string sReqTable = "[NOTABLE]";
            string sReqColumn = "[NOCOLUMN]";
            BaseDataSet.SplitTableAndColumn(sDbColumn, ref sReqTable, ref sReqColumn);
            if (sReqTable == "[NOTABLE]" || string.IsNullOrEmpty(sReqTable) || string.IsNullOrEmpty(sReqColumn))
            {
                return null;
            }

            if (string.Compare(sReqTable, SourceRecordset.sDbTable, true) == 0)
            {
                return null; //already available as a base-table column
            }

            if (!IsTableJoined(SourceRecordset.GetJoinsList(), sReqTable))
            {
                return null;
            }

            // The cache stores null results too, so a joined table that fails to load is not
            // retried for later items.
            if (ForeignColumnsCache == null)
            {
                ForeignColumnsCache = new Dictionary<string, List<GridColumn>>(StringComparer.OrdinalIgnoreCase);
            }

            List<GridColumn> ForeignColumns;
            if (!ForeignColumnsCache.TryGetValue(sReqTable, out ForeignColumns))
            {
                BaseDataSet ds = new BaseDataSet(GlobalVars).CreateRecordSetFromTable(sReqTable);
                ForeignColumns = ds == null ? null : ds.GetAllGridColumns(new RecordsetGridDisplayOptions(GlobalVars));
                ForeignColumnsCache[sReqTable] = ForeignColumns;
            }

            if (ForeignColumns == null)
            {
                return null;
            }

            GridColumn ForeignColumn = FindGridColumnByDbName(ForeignColumns, sReqColumn);
            if (ForeignColumn == null)
            {
                return null;
            }

            if (ForeignColumn.sDbColumn.IndexOf("_Property") > 0)
            {
                return null;
            }

            // The copy is qualified with the joined table, e.g. table Customers and column Name
            // give Customers.[Name], which also serves as its ORDER BY. Type, format, alignment
            // and total settings come from the foreign definition, and sorting is always enabled.
            GridColumn GridColumn = new GridColumn(GlobalVars)
            {
                sHeader = ForeignColumn.sHeader,
                sDbColumn = sReqTable + ".[" + sReqColumn + "]",
                sDbSql = ForeignColumn.sDbSql
            };
            GridColumn.sDbSqlOrderBy = GridColumn.sDbColumn;
            GridColumn.TotalType = ForeignColumn.TotalType;
            GridColumn.HAlign = ForeignColumn.HAlign;
            GridColumn.ColmType = ForeignColumn.ColmType;
            GridColumn.ValueType = ForeignColumn.ValueType;
            GridColumn.sColmFmt = ForeignColumn.sColmFmt;
            GridColumn.bCanSortBy = true;
            return GridColumn;
        }

        /// <summary>
        /// Matches the table as a space-delimited word, ignoring case, anywhere in a join clause or
        /// at its end; e.g. "LEFT JOIN Customers ON ..." matches Customers. A name next to a
        /// bracket or dot does not match.
        /// </summary>
        private static bool IsTableJoined(List<string> Joins, string sTable)
        {
            if (Joins == null || string.IsNullOrEmpty(sTable))
            {
                return false;
            }

            foreach (string Join in Joins)
            {
                if (string.IsNullOrEmpty(Join))
                {
                    continue;
                }
                if (Join.IndexOf(" " + sTable + " ", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
                if (Join.EndsWith(" " + sTable, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Everything from the first { to the end of the string is cut from sColumn. The braces and
        /// the case-sensitive width: label are then removed, and the rest is parsed into
        /// nColumnWidth; e.g. Title{width:120} leaves Title and sets 120. A { at position 0, or no
        /// } after the {, leaves both arguments unchanged. A brace part without width: is still cut
        /// away but sets no width.
        /// </summary>
        public void SplitColumnAttributes(ref string sColumn, ref int nColumnWidth)
        {
            int i;
            int j;
            string sSample;
            int nIndex;
            const string WidthSearch = "width:";

            i = sColumn.IndexOf("{");
            j = sColumn.IndexOf("}");
            if ((i > 0) && (j > i))
            {
                sSample = sColumn.Substring(i, sColumn.Length - i);
                sColumn = sColumn.Replace(sSample, "");
                sSample = sSample.Replace("{", "");
                sSample = sSample.Replace("}", "");

                nIndex = sSample.IndexOf(WidthSearch);
                if (nIndex >= 0)
                {
                    sSample = sSample.Replace(WidthSearch, "");
                    nColumnWidth = Globals.StringToLong(sSample);
                }
            }
        }

        /// <summary>
        /// Writes only the database names, so rebuilding from this string loses sort markers and
        /// widths.
        /// </summary>
        public string GetDbColumnCsvLayoutString()
        {
            string sLayout = "";
            foreach (GridColumn gc in this.DisplayGridColumns)
            {
                if (!string.IsNullOrEmpty(sLayout))
                {
                    sLayout += ",";
                }
                sLayout += gc.sDbColumn;
            }
            return sLayout;
        }

        /// <summary>
        /// Clears every marker and toggles the target: an unsorted or descending column becomes
        /// SORT_ASC, and an ascending one becomes SORT_DESC. E.g. "A SORT_ASC,B" gives ["A
        /// SORT_DESC","B"] for index 0 and ["A","B SORT_ASC"] for index 1.
        /// </summary>
        public static List<string> ToggleSortingColumn(string LayoutString, string SortGridDbColumn, int SortGridColumnIndex)
        {
            if (string.IsNullOrEmpty(LayoutString))
            {
                return new List<string>();
            }

            List<string> LayoutList = LayoutString.Split(new char[] { ',' }).ToList();
            // A single-column layout is returned without toggling.
            if (LayoutList.Count <= 1)
            {
                return LayoutList;
            }

            // A name found in the list overrides the index. The match is exact and case-sensitive
            // against the raw items, so an item already carrying a marker is found only by index.
            if (!string.IsNullOrEmpty(SortGridDbColumn))
            {
                if (LayoutList.Contains(SortGridDbColumn))
                {
                    SortGridColumnIndex = LayoutList.IndexOf(SortGridDbColumn);
                }
            }

            // An index still out of range returns the split items untouched and untrimmed.
            if ((SortGridColumnIndex >= 0) && (SortGridColumnIndex < LayoutList.Count))
            {
                string sColumn = LayoutList[SortGridColumnIndex];
                bool bAsc = sColumn.Contains(SORT_ASC);
                bool bDesc = sColumn.Contains(SORT_DESC);
                bool bNone = !bAsc && !bDesc;

                for (int i = 0; i < LayoutList.Count; i++)
                {
                    sColumn = LayoutList[i];
                    sColumn = sColumn.Replace(SORT_ASC, "");
                    sColumn = sColumn.Replace(SORT_DESC, "");
                    sColumn = sColumn.Trim();
                    LayoutList[i] = sColumn;
                }

                sColumn = LayoutList[SortGridColumnIndex];
                sColumn += " " + ((bNone || bDesc) ? SORT_ASC : SORT_DESC);
                LayoutList[SortGridColumnIndex] = sColumn;
            }
            return LayoutList;
        }

    }
}
