/*
 * Builds a cross-tab grid for a report. Query assembles and runs one SQL SELECT returning the
 * value, series and group columns. BuildGridTable turns that result into a table with one column
 * per distinct series text, one row per distinct group text, and optional Totals row and column.
 * Each cell is summed by GetTotalValue from the raw rows. CalcDrawRect (when growing outside
 * design mode), ObjectToHtml, GetSqlScript and GetRowsColsAsText each rerun Query on every call.
 * The property get/set methods and Load/Save map the same settings to property-grid names and XML
 * tags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Xml.Linq;

namespace rptdata
{

    /// <summary>
    /// Report object for the grid. Position, size, bGrowVert, bFmtHours, bFmtCurrency, iDecPoints
    /// and sGuid are used here but not declared, so they come from RptObject or its ancestors.
    /// </summary>
    public class RptGrid : RptObject
    {
        /// <summary>
        /// When false, BuildGridTable drops the label column, but only after every cell has been
        /// filled.
        /// </summary>
        public bool bRowHeader = true;
        public bool bColHeader = true;
        /// <summary>
        /// When true, BuildGridTable appends a row labelled TOTALS; bColTotals likewise appends a
        /// TOTALS column.
        /// </summary>
        public bool bRowTotals = true;
        public bool bColTotals = true;

        /// <summary>
        /// Full column references; the series values become grid column headers, the group values
        /// become row labels, and the value column is what gets summed. The FROM table is taken
        /// from sValueColumn.
        /// </summary>
        public string sSeriesColumn = "";
        public string sGroupColumn = "";
        public string sValueColumn = "";

        /// <summary>
        /// Extra SQL condition ANDed, in parentheses, onto the display-option where clause.
        /// </summary>
        public string sSubreportSQL = "";
        /// <summary>
        /// Style names, written to and read from XML; Load resolves them to ColStyle, RowStyle and
        /// ValStyle through FindStyleByName.
        /// </summary>
        public string sColStyle = "";
        public string sRowStyle = "";
        public string sValStyle = "";

        /// <summary>
        /// Replaced by SetColStyle on a successful id lookup and set to null by RemoveStyle, so
        /// readers check for null.
        /// </summary>
        public RptStyle ColStyle = new RptStyle();  //simple (more ore less) class to hold all the attributes of a style ie FontSize, ForeColor, etc.
        public RptStyle RowStyle = new RptStyle();  //simple (more ore less) class to hold all the attributes of a style ie FontSize, ForeColor, etc.
        public RptStyle ValStyle = new RptStyle();  //simple (more ore less) class to hold all the attributes of a style ie FontSize, ForeColor, etc.


        /// <summary>
        /// Cast to int and handed to GetGroupByColumnSql to bucket the series column; nGroupEach
        /// does the same for the group column. Both are persisted as ints.
        /// </summary>
        public RptReport.FOREACH nSeriesEach;
        public RptReport.FOREACH nGroupEach;

        //returned from query: values=double, series=date time, group=date time.
        private System.Collections.ArrayList SeriesDataArray;
        private System.Collections.ArrayList GroupDataArray;
        private System.Collections.ArrayList ValueDataArray;


        public bool bRecords;
        public int nExportCell;

        public System.Collections.ArrayList Series = new System.Collections.ArrayList();  //array of series strings.
        public System.Collections.ArrayList Groups = new System.Collections.ArrayList();  //array of group strings.
        public System.Collections.ArrayList Values = new System.Collections.ArrayList();  //array of value strings.

        /// <summary>
        /// Converted with RptJoin.ToList for BuildFromClause, and edited as multiline text through
        /// JoinsToString and StringToJoins.
        /// </summary>
        public List<RptJoin> Joins = new List<RptJoin>();

        /// <summary>
        /// Replaced by a fresh report on every Query call.
        /// </summary>
        public RptReport GridSubreport;


        /// <summary>
        /// NONE stands in for empty or null series and group text. TOTALS labels the totals row and
        /// column, and in GetTotalValue it matches every row.
        /// </summary>
        public string NONE = "[None]";
        public string TOTALS = "Totals";

        /// <summary>
        /// Its sMainFromTable is set to the value column's table before it builds the where clause.
        /// </summary>
        public RptRecordset RptRecordset = new RptRecordset();


        /// <summary>
        /// bGrowVert starts true, so CalcDrawRect measures the grid unless that is turned off.
        /// </summary>
        public RptGrid(cysafen.GlobalVars gv) : base(gv)
        {
            GridSubreport = new RptReport(gv);
            bGrowVert = true;
        }
        /// <summary>
        /// Example: series "T.A", group "T.B", value "T.C" and no filter give "T.A,T.B,T.C,".
        /// </summary>
        public override string ToString()
        {
            return sSeriesColumn + "," + sGroupColumn + "," + sValueColumn + "," + sSubreportSQL;
        }



        /*
         * The idea behind this version is to build the SQL query, then build a new data table with the desired output: Group,Values,Series.
         * So if the query is grouping by day there will be one row for each day, the series column names that will be the totals for a series, etc.
         * The end result is larger tables will run MUCH faster with this version.
         * Also supports dlookups() etc.
         */
        public bool Query(cysafen.ReportDisplayOptions DisplayOptions, out DataTable GridDataTable, out string sGridSql, out string sError)
        {
            // All outputs are set first, so the early returns and the catch path leave them
            // defined.
            sError = "";
            sGridSql = "";
            GridDataTable = null;

            try
            {
                // A missing column returns false with an empty sError, which GetSqlScript and
                // GetRowsColsAsText report as "Unknown error".
                if (string.IsNullOrEmpty(sSeriesColumn))
                    return false; //shouldnt really happen unless the user messes with the report

                if (string.IsNullOrEmpty(sGroupColumn))
                    return false; //shouldnt really happen unless the user messes with the report

                if (string.IsNullOrEmpty(sValueColumn))
                    return false; //shouldnt really happen unless the user messes with the report

                // RptRecordset is pointed at a new subreport that carries the parent's connection
                // string and the display options passed in, rather than
                // Report.ReportDisplayOptions.
                GridSubreport = new RptReport(Report.GlobalVars);
                RptRecordset.Report = GridSubreport;
                GridSubreport.sSQLConnect = Report.sSQLConnect;       //copy the SQl connection string to the subreport
                GridSubreport.ReportDisplayOptions = DisplayOptions;  //same same.

                cysafen.BaseDataSet bds = new cysafen.BaseDataSet(Report.GlobalVars);

                // The value column's table serves both as the FROM table and as RptRecordset's
                // main table.
                string sTable = cysafen.BaseDataSet.TableOnlyFromFullColumn(sValueColumn);

                // Each selected expression is aliased to its full column text in brackets, so the
                // result columns are named exactly sValueColumn, sSeriesColumn and sGroupColumn.
                // BuildGridTable and GetTotalValue index rows by those names.
                string sSqlOut = "SELECT\r\n    " + cysafen.BaseDataSet.AddParenthesesToTableAndColumn(sValueColumn) + " AS [" + sValueColumn + "]," ;

                string sGuid = "";
                string sGroupBy = "";
                // The series column is selected through the expression GetGroupByColumnSql builds
                // for the nSeriesEach bucket size, not as the raw column.
                bds.GetGroupByColumnSql(sSeriesColumn, out sGroupBy, out sGuid, (int)nSeriesEach);
                sSqlOut += "\r\n    " + sGroupBy + " AS [" + sSeriesColumn + "],";

                string sGuid2 = "";
                string sGroupBy2 = "";
                bds.GetGroupByColumnSql(sGroupColumn, out sGroupBy2, out sGuid2, (int)nGroupEach);
                sSqlOut += "\r\n    " + cysafen.BaseDataSet.AddParenthesesToTableAndColumn(sGroupBy2) + " AS [" + sGroupColumn + "]";

                // The FROM clause is built from the value column's table plus the configured
                // joins.
                string sFromClause = new cysafen.BaseDataSet(Report.GlobalVars).BuildFromClause(sTable, RptJoin.ToList(Joins));
                string sFirstQuery = sSqlOut + "\r\n" + sFromClause;

                RptRecordset.sMainFromTable = sTable;

                // sMainFromTable must be assigned before this call.
                string sWhere = RptRecordset.BuildRecordsetWhereClauseFromTable(DisplayOptions);  //doesnt include the "Where" word

                // Example: where "A=1" and subreport SQL "B=2" give "(A=1) AND (B=2)"; with no
                // display-option where, the result is just "(B=2)".
                if (!string.IsNullOrEmpty(sSubreportSQL))
                {
                    if (!string.IsNullOrEmpty(sWhere))
                        sWhere = "(" + sWhere + ") AND \r\n    ";

                    sWhere += "(" + sSubreportSQL + ")";
                }

                // The WHERE keyword is added only when some condition exists.
                if (!string.IsNullOrEmpty(sWhere))  //if any where conditions.
                    sFirstQuery += "\r\nWHERE\r\n    " + sWhere;

                // The sort uses the raw series and group columns, not the bucketed expressions,
                // with series first.
                string sOrderBy = "ORDER BY";
                sOrderBy += "\r\n    " + cysafen.BaseDataSet.AddParenthesesToTableAndColumn(sSeriesColumn) + ",";
                sOrderBy += "\r\n    " + cysafen.BaseDataSet.AddParenthesesToTableAndColumn(sGroupColumn);

                sFirstQuery += "\r\n" + sOrderBy; //stoopid ordering needed for new design mode so totals add up.

                // The SQL text is exposed before it runs, so callers get the statement that was
                // executed.
                sGridSql = sFirstQuery;

                cysafen.BaseDataSet bds2 = new cysafen.BaseDataSet(Report.GlobalVars);
                // Only the first table of this separate data set is used.
                bds2.QuerySql(sFirstQuery);

                // The error text embeds the generated SQL so the failing statement can be seen.
                if (bds2.Tables.Count == 0)  //should only return one table, how to fit it into a datgrid??
                {
                    sError = "Oops! No datatable to create grid datatable.\r\n\r\n" +
                        sFirstQuery + "\r\n\r\n" +
                            "Please report this to www.reportvendor.example";
                    return false;
                }

                // Turns the flat query rows into the series-by-group grid.
                GridDataTable = BuildGridTable(bds2.Tables[0]);

                if (GridDataTable == null)
                {
                    sError = "Oops! Could not create grid datatable.\r\n\r\n" +
                        sFirstQuery + "\r\n\r\n" +
                            "Please report this to www.reportvendor.example";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, from SQL building or from execution, becomes message plus stack
                // trace in sError, and the method returns false.
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }
            return false;
        }

        /// <summary>
        /// Produces a string-celled table: column 0, headed " ", holds group labels, then one
        /// column per distinct series text, then optional TOTALS. Rows are the distinct group
        /// texts, then an optional TOTALS row.
        /// </summary>
        private DataTable BuildGridTable(System.Data.DataTable RecordsetDataTable)
        {
            // A null input gives an empty table rather than null.
            if (RecordsetDataTable == null)
                return new System.Data.DataTable();


            DataTable GridDataTable = new System.Data.DataTable("GRIDDATATABLE");
            bool bDesiredOrder = true;  //keeps them sequential correct
            DataView dv = new DataView(RecordsetDataTable);

            // The bool argument is ToTable's distinct flag, so dt_sers holds each distinct series
            // value once.
            DataTable dt_sers = dv.ToTable(bDesiredOrder, sSeriesColumn);
            if (dt_sers == null)
                return new System.Data.DataTable();

            GridDataTable.Columns.Add(" ");

            foreach (DataRow dr in dt_sers.Rows)
            {
                // DBNull.ToString() is empty, so null series values also fall under NONE.
                string s = dr[sSeriesColumn].ToString();
                if (string.IsNullOrEmpty(s))
                    s = NONE;

                // The header text is normalized by DateTimeToStringWithout12AM. Raw values that
                // normalize to the same text share one column because of the Contains check.
                s = cysafen.Globals.DateTimeToStringWithout12AM(s);
                if (!GridDataTable.Columns.Contains(s))
                    GridDataTable.Columns.Add(s);
            }

            // The Totals column is added once, after all series columns.
            if (bColTotals && !GridDataTable.Columns.Contains(TOTALS))//append colunm names
                GridDataTable.Columns.Add(TOTALS);

            //now build the left most column of list
            DataTable dt_groups = dv.ToTable(bDesiredOrder, sGroupColumn);
            if (dt_groups == null)
                return new System.Data.DataTable();

            foreach (DataRow dr in dt_groups.Rows)
            {
                string s = dr[sGroupColumn].ToString();
                if (string.IsNullOrEmpty(s))
                    s = NONE;

                DataRow _dr = GridDataTable.NewRow();
                _dr[0] = s;
                GridDataTable.Rows.Add(_dr); //so far so good
            }

            // The Totals row is added after all group rows, so the fill loop below covers it too.
            if (bRowTotals)
            {
                DataRow _dr = GridDataTable.NewRow();
                _dr[0] = TOTALS;
                GridDataTable.Rows.Add(_dr); //so far so good
            }
           

           // Every cell, including the TOTALS row and column, is filled by a full scan of the
           // source rows. Example: series A,B and groups X,Y give cell (X,A) = sum of rows with A
           // and X. (X,TOTALS) sums every series for X, and (TOTALS,TOTALS) sums all rows. Cost
           // grows as cells times source rows.
           for (int x = 1; x < GridDataTable.Columns.Count; x++)  //start at 1 because the first colunm isnt a series, its text.
           {
                string sFindSeriesName = GridDataTable.Columns[x].ToString();

                for (int y = 0; y < GridDataTable.Rows.Count; y++)
                {
                    // The lookup reads the group label from column 0, which is why the label
                    // column can only be removed after this loop.
                    string sFindGroupName = GridDataTable.Rows[y][0].ToString();

                    double d = GetTotalValue(RecordsetDataTable, sFindSeriesName, sFindGroupName);

                    // Values are treated as seconds; for example 5400 becomes 1.5.
                    if (bFmtHours)
                        d = d / (60 * 60);

                    // Fixed two decimals, e.g. 1.5 becomes "1.50"; the "c" format below replaces
                    // this with current-culture currency text.
                    string s = d.ToString("F2");

                    if (bFmtCurrency)
                        s = d.ToString("c");

                    // Cells hold formatted strings, so the grid is no longer numeric once built.
                    GridDataTable.Rows[y][x] = s;
                }
           }

            if (!bRowHeader)
            {
                if (GridDataTable.Columns.Count > 0)
                    GridDataTable.Columns.RemoveAt(0);
            }

            return GridDataTable; 
        }

        //Find the correct total
        private double GetTotalValue(DataTable RecordsetDataTable, string sFindSeriesText, string sFindGroupText)
        {
            // Sums the value column over the source rows whose series and group match the
            // requested texts. A match is on raw text, on normalized text, or because the target
            // is TOTALS. Unmatched pairs give 0.
            double dTotal = 0.0;

            foreach (DataRow dr in RecordsetDataTable.Rows)
            {
                string sSeries = dr[sSeriesColumn].ToString();
                string sGroup = dr[sGroupColumn].ToString();

                // The NONE substitution mirrors BuildGridTable, so rows with empty or null cells
                // match the NONE labels.
                if (sSeries == "")  //stopped doings this in new queey version by changing 'order by' to use parens...  31 oct 17
                    sSeries = NONE;

                if (sGroup == "")   //ditto..
                    sGroup = NONE;

                // Normalizing here lets rows match series headers that BuildGridTable normalized
                // the same way.
                string sJustSeries = cysafen.Globals.DateTimeToStringWithout12AM(sSeries);
                string sJustGroup = cysafen.Globals.DateTimeToStringWithout12AM(sGroup);

                if (sSeries == sFindSeriesText || sJustSeries == sFindSeriesText || sFindSeriesText == TOTALS)
                {
                    if (sGroup == sFindGroupText || sJustGroup == sFindGroupText || sFindGroupText == TOTALS)
                    {
                        // The cell text is parsed with StringToDouble before adding.
                        double d = cysafen.Globals.StringToDouble(dr[sValueColumn].ToString());
                       
                        dTotal += d;
                    }
                }
            }
            return dTotal;
        }


        /// <summary>
        /// Returns the stored rectangle in design mode, when not growing, when Query fails, or when
        /// the grid is empty. Otherwise the height becomes the larger of dHeightInches and the
        /// measured rows. Example: three labels 0.2in high give 3×0.28 plus 0.28 for the extra
        /// TOTALS line, i.e. 1.12in; with dHeightInches 1.0 the height becomes 1.12.
        /// </summary>
        public override RectangleF CalcDrawRect(bool bDesignMode)
        {
            if (!bGrowVert || bDesignMode)
                return new RectangleF((float)dXPosInches, (float)dYPosInches, (float)dWidthInches, (float)dHeightInches);

            string sGridSql = "";
            string sError = "";

            DataTable GridDataTable;
            if (!Query(Report.ReportDisplayOptions, out GridDataTable, out sGridSql, out sError))
                return new RectangleF((float)dXPosInches, (float)dYPosInches, (float)dWidthInches, (float)dHeightInches);

            // Text is measured against the object's width, with a 5-inch layout height.
            SizeF sz = new SizeF((float)dWidthInches, 5f);
            GetFormattedText();

            if (GridDataTable == null || GridDataTable.Rows.Count == 0 || GridDataTable.Columns.Count == 0)
                return new RectangleF((float)dXPosInches, (float)dYPosInches, (float)dWidthInches, (float)dHeightInches);

            StringFormat mystringformat = new StringFormat();
            mystringformat.LineAlignment = GetVertStringAlignment();
            mystringformat.Alignment = GetHorzStringAlignment();
            Font font = CreateFont();
            // A 1×1 bitmap supplies a Graphics whose unit is inches, so measured sizes compare
            // directly with the d*Inches fields.
            Graphics graphics = Graphics.FromImage(new Bitmap(1, 1));
            graphics.PageUnit = GraphicsUnit.Inch;

            SizeF szMin = new SizeF();

            foreach (DataRow oRow in GridDataTable.Rows)
            {
                // Only column 0 is measured. With bRowHeader false that column holds the first
                // series' numbers instead of labels.
                string sRow = oRow[0].ToString();

                if (string.IsNullOrEmpty(sRow))
                    continue;

                SizeF sz1 = graphics.MeasureString(sRow, font, sz, mystringformat);

                szMin.Height += sz1.Height;
                szMin.Height += (sz1.Height * 0.4f); //extra for margin

            }

            // One extra TOTALS-sized line is added on top of the loop's rows in this path.
            SizeF sz2 = graphics.MeasureString("TOTALS", font, sz, mystringformat);

            szMin.Height += sz2.Height;
            szMin.Height += (sz2.Height * 0.4f); //extra for margin

            double dMinHeight = Math.Max(dHeightInches, szMin.Height);

            return new RectangleF((float)dXPosInches, (float)dYPosInches, (float)dWidthInches, (float)dMinHeight);
        }

        /// <summary>
        /// Query's result is not checked here, so on failure GridDataTable and sError hold whatever
        /// Query left. The grid HTML is wrapped in an absolutely positioned div whose TAG-* style
        /// tokens are not filled in by this method. The data-* attributes carry the object's guid,
        /// the report path and the drag-handle bits for the click and drag handlers.
        /// </summary>
        public override string ObjectToHtml(DisplayObject DisplayObject, out string sError)
        {
            string sGridSql = "";
            sError = "";

            DataTable GridDataTable;
            Query(Report.ReportDisplayOptions, out GridDataTable, out sGridSql, out sError);

            string sGrid = cysafen.Globals.DataTableToHtml(GridDataTable, "reporttable", "reporttableheaderrow", "reporttablefooterrow", "reporttablerows", "reporttablecols");

            string sHtml = "";

            sHtml += "<div class=\"searchableitem lightgrayhover\" style=\"position: absolute; left: TAG-POS-LEFT; top: TAG-POS-TOP; width: TAG-WIDTH; height: TAG-HEIGHT; color: TAG-COLOR; background-color: TAG-BK-COLOR; cursor: pointer; font-family: TAG-FONT-FAMILY; font-size: TAG-FONT-SIZE;font-weight: TAG-FONT-WEIGHT;text-align: TAG-TEXT-ALIGN;" + (DisplayObject.bDesignMode ? "overflow-y: clip;" : "") + "\"" +
                "onclick=\"OnClickReportObject(this)\"" +
                "ondblclick=\"OnDoubleClickReportObject(this)\"" +
                "oncontextmenu=\"OnRightClickReportObject(this)\"" +
                "data-guid=\"" + sGuid + "\"" +
                "data-pathname=\"" + Report.sPathname + "\"" +
                "data-draghandles=\"" + GetDragHandleBits().ToString() + "\"" +
                "draggable=\"true\"" +
                "ondragstart=\"OnDragStartMoveReportObject(event)\">" + //here
                sGrid +
                "</div>";

            return sHtml;
        }

        /// <summary>
        /// Accepts a string or a TreeListItem, using its Value. Null, empty or other types leave
        /// sSeriesColumn unchanged. The group and value setters below follow the same rule.
        /// </summary>
        public void SetSeriesFullColumn(object obj)
        {
            string s = obj as string;

            if (obj is cysafen.TreeListItem)
            {
                s = ((cysafen.TreeListItem)obj).Value.ToString();
            }

            if (!string.IsNullOrEmpty(s))
            {
                sSeriesColumn = s;
            }
        }

        public void SetGroupFullColumn(object obj)
        {
            string s = obj as string;

            if (obj is cysafen.TreeListItem)
            {
                s = ((cysafen.TreeListItem)obj).Value.ToString();
            }

            if (!string.IsNullOrEmpty(s))
            {
                sGroupColumn = s;
            }
        }


        public void SetValueFullColumn(object obj)
        {
            string s = obj as string;

            if (obj is cysafen.TreeListItem)
            {
                s = ((cysafen.TreeListItem)obj).Value.ToString();
            }

            if (!string.IsNullOrEmpty(s))
            {
                sValueColumn = s;
            }
        }

        /// <summary>
        /// Looks the numeric each-value up in GetEachChoices, passing "Unknown" as the fallback
        /// text.
        /// </summary>
        public string GetGroupEachAsString()
        {
            return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetGroupEachAsInt().ToString(), "Unknown");
        }

        public int GetGroupEachAsInt()
        {
            return (int)nGroupEach;
        }
        /// <summary>
        /// Null is ignored. s starts as the current value, so an object that is neither
        /// TreeListItem nor string re-applies the current setting. Otherwise the text is parsed by
        /// StringToLong and cast to FOREACH with no range check; for example "3" gives (FOREACH)3.
        /// </summary>
        public void SetGroupEach(object obj)
        {
            if (obj == null)
                return;

            string s = GetGroupEachAsInt().ToString();

            if (obj is cysafen.TreeListItem)
            {
                s = ((cysafen.TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                s = (string)obj;
            }

            nGroupEach = (RptReport.FOREACH)(cysafen.Globals.StringToLong(s));
        }

        /// <summary>
        /// Applies obj through SetGroupEach, reading the each-value before and after.
        /// </summary>
        public void SetGroupEachUpdate(object obj)
        {
            int nOld = GetGroupEachAsInt();
            SetGroupEach(obj);
            int nNew = GetGroupEachAsInt();
        }


        public string GetSeriesEachAsString()
        {
            return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetSeriesEachAsInt().ToString(), "Unknown");
        }

        public int GetSeriesEachAsInt()
        {
            return (int)nSeriesEach;
        }
        /// <summary>
        /// Same parsing rules as SetGroupEach, applied to nSeriesEach.
        /// </summary>
        public void SetSeriesEach(object obj)
        {
            if (obj == null)
                return;

            string s = GetSeriesEachAsInt().ToString();

            if (obj is cysafen.TreeListItem)
            {
                s = ((cysafen.TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                s = (string)obj;
            }

            nSeriesEach = (RptReport.FOREACH)(cysafen.Globals.StringToLong(s));
        }

        public void SetSeriesEachUpdate(object obj)
        {
            int nOld = GetSeriesEachAsInt();
            SetSeriesEach(obj);
            int nNew = GetSeriesEachAsInt();
        }



        /// <summary>
        /// Returns "" when RemoveStyle has cleared the style.
        /// </summary>
        public string GetColStyleAsText()
        {
            if (ColStyle != null)
                return ColStyle.sName;

            return "";
        }

        public string GetColStyleId()
        {
            if (ColStyle != null)
                return ColStyle.sGuid;

            return "";
        }

        /// <summary>
        /// obj may be a style id string, an RptStylesProperty or a TreeListItem; its Value is used
        /// as the id. An empty id or unknown style returns null and keeps ColStyle. On success
        /// sColStyle takes the style's name, which Save writes and Load resolves by name.
        /// </summary>
        public RptStyle SetColStyle(object obj)
        {
            string s = obj as string;

            RptStylesProperty rsp = obj as RptStylesProperty;

            if (rsp != null)
            {
                s = rsp.Value as string;
            }
            else
            {
                cysafen.TreeListItem sti = obj as cysafen.TreeListItem;

                if (sti != null)
                {
                    s = sti.Value as string;
                }
            }

            if (string.IsNullOrEmpty(s))
                return null;

            RptStyle rs = Report.GetStyleById(s);

            if (rs == null)
                return null;

            ColStyle = rs;

            sColStyle = ColStyle.sName;

            return rs;
        }

        public string GetRowStyleAsText()
        {
            if (RowStyle != null)
                return RowStyle.sName;

            return "";
        }

        public string GetRowStyleId()
        {
            if (RowStyle != null)
                return RowStyle.sGuid;

            return "";
        }

        /// <summary>
        /// Same rules as SetColStyle, applied to RowStyle and sRowStyle.
        /// </summary>
        public RptStyle SetRowStyle(object obj)
        {
            string s = obj as string;

            RptStylesProperty rsp = obj as RptStylesProperty;

            if (rsp != null)
            {
                s = rsp.Value as string;
            }
            else
            {
                cysafen.TreeListItem sti = obj as cysafen.TreeListItem;

                if (sti != null)
                {
                    s = sti.Value as string;
                }
            }

            if (string.IsNullOrEmpty(s))
                return null;

            RptStyle rs = Report.GetStyleById(s);

            if (rs == null)
                return null;

            RowStyle = rs;

            sRowStyle = RowStyle.sName;

            return rs;
        }

        /// <summary>
        /// Clears any of the three style slots whose guid matches, ignoring case, then lets the
        /// base class remove its own reference.
        /// </summary>
        public override void RemoveStyle(RptStyle RemoveStyle)
        {
            if (RemoveStyle == null)
                return;

            if (ColStyle != null)
            {
                if (string.Compare(ColStyle.sGuid, RemoveStyle.sGuid, true) == 0)
                    ColStyle = null;
            }

            if (RowStyle != null)
            {
                if (string.Compare(RowStyle.sGuid, RemoveStyle.sGuid, true) == 0)
                    RowStyle = null;
            }

            if (ValStyle != null)
            {
                if (string.Compare(ValStyle.sGuid, RemoveStyle.sGuid, true) == 0)
                    ValStyle = null;
            }

            base.RemoveStyle(RemoveStyle);
        }

        public string GetValStyleAsText()
        {
            if (ValStyle != null)
                return ValStyle.sName;

            return "";
        }

        public string GetValStyleId()
        {
            if (ValStyle != null)
                return ValStyle.sGuid;

            return "";
        }

        /// <summary>
        /// Same rules as SetColStyle, applied to ValStyle and sValStyle.
        /// </summary>
        public RptStyle SetValStyle(object obj)
        {
            string s = obj as string;

            RptStylesProperty rsp = obj as RptStylesProperty;

            if (rsp != null)
            {
                s = rsp.Value as string;
            }
            else
            {
                cysafen.TreeListItem sti = obj as cysafen.TreeListItem;

                if (sti != null)
                {
                    s = sti.Value as string;
                }
            }

            if (string.IsNullOrEmpty(s))
                return null;

            RptStyle rs = Report.GetStyleById(s);

            if (rs == null)
                return null;

            ValStyle = rs;

            sValStyle = ValStyle.sName;

            return rs;
        }

        /// <summary>
        /// Runs the whole query just to obtain its text. On failure it returns the error, or
        /// "Unknown error" when a required column is empty.
        /// </summary>
        public string GetSqlScript()
        {
            string sGridSql = "";
            string sError = "";
            DataTable GridDataTable;
            if (Query(Report.ReportDisplayOptions, out GridDataTable, out sGridSql, out sError))
                return sGridSql;

            if (!string.IsNullOrEmpty(sError))
                return sError;

            return "Unknown error";
        }

        /// <summary>
        /// Result is "rows, columns", e.g. "5, 4"; the counts include the label column and any
        /// Totals row and column.
        /// </summary>
        public string GetRowsColsAsText()
        {
            string sGridSql = "";
            string sError = "";
            DataTable GridDataTable;
            if (Query(Report.ReportDisplayOptions, out GridDataTable, out sGridSql, out sError))
            {
                if (GridDataTable != null)
                    return GridDataTable.Rows.Count.ToString() + ", " + GridDataTable.Columns.Count.ToString();
            }

            if (!string.IsNullOrEmpty(sError))
                return sError;

            return "Unknown error";
        }

        /// <summary>
        /// The property names are literal keys shared with SetPropertyObjectValue and
        /// GetPropertyComboBoxListChoices, so "Colunms column" must be spelled the same in all
        /// three. "SQL script" and "Rows and columns" run the query on every read.
        /// </summary>
        public override object GetPropertyObjectValue(string sProperty)
        {
            switch (sProperty)
            {
                case "Colunms column":
                    return new cysafen.TreeListItem(sSeriesColumn, sSeriesColumn);

                case "Rows column":
                    return new cysafen.TreeListItem(sGroupColumn, sGroupColumn);

                case "Values column":
                    return new cysafen.TreeListItem(sValueColumn, sValueColumn);

                case "Filter subreport SQL":
                    return new cysafen.MultilineTextProperty(sSubreportSQL);

                case "Column every":
                    {
                        string sOut = GetSeriesEachAsString();
                        int n = GetSeriesEachAsInt();
                        // The display text is paired with the numeric value as a string, which
                        // SetSeriesEach parses back.
                        return new cysafen.TreeListItem(sOut, n.ToString());
                    }

                case "Row every":
                    {
                        string sOut = GetGroupEachAsString();
                        int n = GetGroupEachAsInt();
                        return new cysafen.TreeListItem(sOut, n.ToString());
                    }

                case "Column headers":
                    return bColHeader;

                case "Row headers":
                    return bRowHeader;

                case "Column totals":
                    return bColTotals;

                case "Row totals":
                    return bRowTotals;

                case "Table joins":
                    return new cysafen.MultilineTextProperty(RptReport.JoinsToString(Joins));

                case "Hours":
                    return bFmtHours;

                case "Currency":
                    return bFmtCurrency;

                case "Decimal points":
                    return iDecPoints;

                case "Column style":
                    return new RptStylesProperty(Report, GetColStyleId());

                case "Row style":
                    return new RptStylesProperty(Report, GetRowStyleId());

                case "Value style":
                    return new RptStylesProperty(Report, GetValStyleId());

                case "SQL script":
                    return GetSqlScript();

                case "Rows and columns":
                    return GetRowsColsAsText();

                default:
                    return base.GetPropertyObjectValue(sProperty);

            }
        }

        /// <summary>
        /// Flags go through StringToBool and numbers through StringToLong. A non-string filter
        /// becomes null, which Query treats as no filter. "SQL script" and "Rows and columns" have
        /// no case here and fall through to the base class.
        /// </summary>
        public override void SetPropertyObjectValue(string sProperty, object obj)
        {
            switch (sProperty)
            {
                case "Colunms column":
                    SetSeriesFullColumn(obj);
                    break;

                case "Rows column":
                    SetGroupFullColumn(obj);
                    break;

                case "Values column":
                    SetValueFullColumn(obj);
                    break;

                case "Filter subreport SQL":
                    sSubreportSQL = obj as string;
                    break;

                case "Column every":
                    SetSeriesEach(obj);
                    break;

                case "Row every":
                    SetGroupEach(obj);
                    break;

                case "Column headers":
                    bColHeader = cysafen.Globals.StringToBool(obj);
                    break;

                case "Row headers":
                    bRowHeader = cysafen.Globals.StringToBool(obj);
                    break;

                case "Column totals":
                    bColTotals = cysafen.Globals.StringToBool(obj);
                    break;

                case "Row totals":
                    bRowTotals = cysafen.Globals.StringToBool(obj);
                    break;

                case "Table joins":
                    Joins = RptReport.StringToJoins(obj as string);
                    break;

                case "Hours":
                    bFmtHours = cysafen.Globals.StringToBool(obj);
                    break;

                case "Currency":
                    bFmtCurrency = cysafen.Globals.StringToBool(obj);
                    break;

                case "Decimal points":
                    iDecPoints = cysafen.Globals.StringToLong(obj);
                    break;

                case "Column style":
                    SetColStyle(obj);
                    break;

                case "Row style":
                    SetRowStyle(obj);
                    break;

                case "Value style":
                    SetValStyle(obj);
                    break;

                default:
                    base.SetPropertyObjectValue(sProperty, obj);
                    break;
            }

        }

        /// <summary>
        /// The three style properties fall through to the "Style" case and share its choice list.
        /// </summary>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sProperty)
            {
                case "Colunms column":
                    return Report.GetDatabaseColumnChoices();

                case "Rows column":
                    return Report.GetDatabaseColumnChoices();

                case "Values column":
                    return Report.GetDatabaseColumnChoices();

                case "Column every":
                    return RptReport.GetEachChoices();

                case "Row every":
                    return RptReport.GetEachChoices();

                case "Value style":
                case "Column style":
                case "Row style":

                case "Style":
                    return Report.GetStyleChoices(bAddNoneOption);

                default:
                    return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
        }

        /// <summary>
        /// The base object loads first; a failure there stops before any grid field is read.
        /// Booleans pass true, matching the field initializers. Each-values are read as ints and
        /// cast. Style objects are resolved from the loaded names, and joins come from the JOINS
        /// child element. Exceptions are appended to sError.
        /// </summary>
        public override bool Load(XElement XElement, ref string sError)
        {
            if (!base.Load(XElement, ref sError))
                return false;

            try
            {
                RptReport.GetXlmValue(XElement, "SERIESCOLM", out sSeriesColumn);
                RptReport.GetXlmValue(XElement, "GROUPCOLM", out sGroupColumn);
                RptReport.GetXlmValue(XElement, "VALUECOLM", out sValueColumn);
                RptReport.GetXlmValue(XElement, "SQLSUB", out sSubreportSQL);
                RptReport.GetXlmValue(XElement, "COLHEADER", true, out bColHeader);
                RptReport.GetXlmValue(XElement, "ROWHEADER", true, out bRowHeader);
                RptReport.GetXlmValue(XElement, "COLTOTALS", true, out bColTotals);
                RptReport.GetXlmValue(XElement, "ROWTOTALS", true, out bRowTotals);
                RptReport.GetXlmValue(XElement, "COLSTYLE", out sColStyle);
                RptReport.GetXlmValue(XElement, "ROWSTYLE", out sRowStyle);
                RptReport.GetXlmValue(XElement, "VALSTYLE", out sValStyle);

                int n = 0;
                RptReport.GetXlmValue(XElement, "GROUPEVERY", out n);
                nGroupEach = (RptReport.FOREACH)n;

                int m = 0;
                RptReport.GetXlmValue(XElement, "SERIESEVERY", out m);
                nSeriesEach = (RptReport.FOREACH)m;

                ColStyle = Report.FindStyleByName(sColStyle);
                RowStyle = Report.FindStyleByName(sRowStyle);
                ValStyle = Report.FindStyleByName(sValStyle);

                XElement xJoins = XElement.Element("JOINS");
                Report.LoadJoins(xJoins, ref Joins, ref sError);


                return true;
            }
            catch (Exception e)
            {
                sError += e.Message;
                return false;
            }
        }
        public override XElement Save()
        {
            // Tag names must match those read in Load. Null strings are written as "", enums as
            // ints, and the base object's elements are appended last.
            XElement xEle = new XElement("OBJGRID");
            xEle.Add(new XElement("SERIESCOLM", sSeriesColumn == null ? "" : sSeriesColumn));
            xEle.Add(new XElement("GROUPCOLM", sGroupColumn == null ? "" : sGroupColumn));
            xEle.Add(new XElement("VALUECOLM", sValueColumn == null ? "" : sValueColumn));
            xEle.Add(new XElement("SQLSUB", sSubreportSQL == null ? "" : sSubreportSQL));
            xEle.Add(new XElement("SERIESEVERY", (int)nSeriesEach));
            xEle.Add(new XElement("GROUPEVERY", (int)nGroupEach));

            xEle.Add(new XElement("COLHEADER", bColHeader));
            xEle.Add(new XElement("ROWHEADER", bRowHeader));
            xEle.Add(new XElement("COLTOTALS", bColTotals));
            xEle.Add(new XElement("ROWTOTALS", bRowTotals));

            xEle.Add(new XElement("COLSTYLE", sColStyle));
            xEle.Add(new XElement("ROWSTYLE", sRowStyle));
            xEle.Add(new XElement("VALSTYLE", sValStyle));

            XElement xJoins = Report.BuildJoinsElements(Joins);
            xEle.Add(xJoins);

            base.AddElements(xEle);

            return xEle;
        }

    }

}
