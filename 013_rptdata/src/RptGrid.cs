/*
 * Builds a cross-tab grid report object: it composes a SQL query from three configured columns,
 * runs it, and pivots the result rows into a DataTable. In that table, distinct series values
 * become columns, distinct group values become rows, and each cell holds the formatted sum of the
 * value column, with an optional Totals row and column. Query is the hub: CalcDrawRect,
 * ObjectToHtml, GetSqlScript and GetRowsColsAsText each call it afresh, so every layout pass, HTML
 * render or read of those properties reruns the database query. The property editor reads and
 * writes settings by string property name, through setters that accept a plain string or a
 * TreeListItem. Styles are persisted by name and resolved back to RptStyle objects in Load, and
 * Save writes the same element names Load reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

using cysafen;

namespace rptdata
{
/// <summary>
/// A report object whose content is a pivot grid computed at query time rather than fixed text.
/// </summary>
public class RptGrid : RptObject
{
  // report
  public bool bRecords = false;

  /// <summary>
  /// Full table-and-column names. The series column supplies the grid's columns, the group column
  /// supplies its rows, and the value column is summed into the cells. sSubreportSQL is raw
  /// condition text ANDed into the WHERE clause.
  /// </summary>
  public string sSeriesColumn = "", 
                sGroupColumn = "", 
                sValueColumn = "",
                sSubreportSQL = "";

  /// <summary>
  /// Cast to int and handed to GetGroupByColumnSql, which builds the select expression used for the
  /// series or group column.
  /// </summary>
  public RptReport.FOREACH nSeriesEach = RptReport.FOREACH.DISTINCT, 
                           nGroupEach = RptReport.FOREACH.DISTINCT;

  /// <summary>
  /// When bRowHeader is false, BuildGridTable drops column 0, which holds the group labels, after
  /// all cells are filled.
  /// </summary>
  public bool   bRowHeader = true, 
                bColHeader = true;

  /// <summary>
  /// bColTotals adds a TOTALS column and bRowTotals adds a final TOTALS row; GetTotalValue treats
  /// that label as matching every record on its axis.
  /// </summary>
  public bool   bRowTotals = true, 
                bColTotals = true;

  public ArrayList Series = new ArrayList(), 
                   Groups = new ArrayList(),
                   Values = new ArrayList();

  /// <summary>
  /// Passed to BuildFromClause so that series and group columns in other tables can be reached from
  /// the value column's table; persisted as a JOINS element and edited as text under "Table joins".
  /// </summary>
  public List<RptJoin> Joins = new List<RptJoin>();

  /// <summary>
  /// Label that replaces empty series or group values. BuildGridTable and GetTotalValue both apply
  /// it, so headers and record matching stay in step.
  /// </summary>
  public string NONE = "[None]";
  /// <summary>
  /// Label of the totals row and column; GetTotalValue compares cell labels against this exact text
  /// to decide when to sum everything.
  /// </summary>
  public string TOTALS = "Totals";

  /// <summary>
  /// Replaced by a fresh RptReport on every Query call; RptRecordset is kept and repointed at the
  /// new one each time.
  /// </summary>
  public RptReport GridSubreport = null;
  public RptRecordset RptRecordset = new RptRecordset(); // for getting recordsets

  // some style placeholders for loading, actual is .Style
  public string sColStyle = "", sRowStyle = "", sValStyle = "";
  /// <summary>
  /// Live style objects that RemoveStyle may set to null, which is why each style getter checks for
  /// null before reading.
  /// </summary>
  public RptStyle ColStyle = new RptStyle(),
                 RowStyle = new RptStyle(),
                 ValStyle = new RptStyle();

  public int nExportCell = 0;

  private ArrayList SeriesDataArray, GroupDataArray, ValueDataArray;

  /// <summary>
  /// Creates the subreport up front so GridSubreport is never null before the first Query.
  /// </summary>
  public RptGrid(cysafen.GlobalVars gv)
    : base(gv)
  {
    GridSubreport = new RptReport(gv);

    // With grow enabled, CalcDrawRect runs the query and measures rows outside design mode instead
    // of returning the stored size.
    bGrowVert = true; // used when exporting
  } // end constructor

  // to use in datatable selection text property
  public override string ToString()
  {
    // Comma-joins the four settings; a column name or filter that itself contains a comma makes
    // the pieces ambiguous.
    return sSeriesColumn + "," + sGroupColumn + "," + sValueColumn + "," + sSubreportSQL;
  } // end ToString

  /// <summary>
  /// Returns true only after a grid table is built. A false return with an empty sError means a
  /// required column was unset, while exceptions leave their message and stack trace in sError.
  /// sGridSql is filled once the SQL is complete, so it is available on query failures too.
  /// </summary>
  public bool Query(ReportDisplayOptions DisplayOptions, out DataTable GridDataTable, out string sGridSql, out string sError)
  {
    sError = "";
    sGridSql = "";
    GridDataTable = null;

    try
    {
      // These early returns leave sError empty, which GetSqlScript and GetRowsColsAsText turn into
      // "Unknown error".
      if (string.IsNullOrEmpty(sSeriesColumn)) return false;
      if (string.IsNullOrEmpty(sGroupColumn)) return false;
      if (string.IsNullOrEmpty(sValueColumn)) return false;

      // The new subreport inherits the parent's connection string and the caller's display options
      // before RptRecordset is asked for a where clause.
      GridSubreport = new RptReport(Report.GlobalVars);
      RptRecordset.Report = GridSubreport;
      GridSubreport.sSQLConnect = Report.sSQLConnect;
      GridSubreport.ReportDisplayOptions = DisplayOptions;

      BaseDataSet DataSet = new BaseDataSet(Report.GlobalVars);

      // The FROM table comes from the value column's table part, so series and group columns must
      // live in that table or be reachable through Joins.
      string sValueColumnTable = BaseDataSet.TableOnlyFromFullColumn(sValueColumn);

      string sSql = "SELECT\r\n";
      // The value is selected row by row, not aggregated in SQL, and is aliased to its full name
      // so BuildGridTable and GetTotalValue can index the result by sValueColumn.
      sSql += "    " + BaseDataSet.AddParenthesesToTableAndColumn(sValueColumn) + " AS [" + sValueColumn + "],"; // really needs the table part too

      // series, special case for dates
      string sOrderBy = "";
      string sSeriesPart = "";
      // Builds the series select expression according to nSeriesEach; the alias below keeps the
      // result column named exactly sSeriesColumn.
      DataSet.GetGroupByColumnSql(sSeriesColumn, ref sSeriesPart, ref sOrderBy, (int)nSeriesEach);
      sSql += "\r\n    " + sSeriesPart + " AS [" + sSeriesColumn + "],";

      // group, special case for dates
      string sGroupOrderBy = "";
      string sGroupPart = "";
      DataSet.GetGroupByColumnSql(sGroupColumn, ref sGroupPart, ref sGroupOrderBy, (int)nGroupEach);
      // Unlike the series part, the group expression also goes through
      // AddParenthesesToTableAndColumn before being aliased to sGroupColumn.
      sSql += "\r\n    " + BaseDataSet.AddParenthesesToTableAndColumn(sGroupPart) + " AS [" + sGroupColumn + "]";

      // build from clause
      string sFromClause = new BaseDataSet(Report.GlobalVars).BuildFromClause(sValueColumnTable, RptJoin.ToList(Joins));
      sSql += "\r\n" + sFromClause;

      RptRecordset.sMainFromTable = sValueColumnTable;

      // build main where clause
      string sMasterWhere = RptRecordset.BuildRecordsetWhereClauseFromTable(DisplayOptions);

      // build grid where clause - text from subreport
      if (!string.IsNullOrEmpty(sSubreportSQL))
      {
        // use parenthesis to protect logic
        if (!string.IsNullOrEmpty(sMasterWhere)) sMasterWhere = "(" + sMasterWhere + ") AND \r\n    ";
        // Example: master "a=1" and filter "b=2" give "(a=1) AND \r\n    (b=2)"; with no master
        // clause, only "(b=2)" remains.
        sMasterWhere += "(" + sSubreportSQL + ")";
      } // end if

      if (!string.IsNullOrEmpty(sMasterWhere))
        sSql += "\r\nWHERE\r\n    " + sMasterWhere;

      // Orders by the raw series and group columns, not their bucketed expressions. This ordering
      // also decides the order in which distinct values become grid columns and rows.
      string sOrderByClause = "ORDER BY";
      sOrderByClause += "\r\n    " + BaseDataSet.AddParenthesesToTableAndColumn(sSeriesColumn) + ",";
      sOrderByClause += "\r\n    " + BaseDataSet.AddParenthesesToTableAndColumn(sGroupColumn);
      sSql += "\r\n" + sOrderByClause;

      sGridSql = sSql;

      DataSet = new BaseDataSet(Report.GlobalVars);
      // Runs the finished SQL on a fresh data set; an empty Tables collection yields an error that
      // embeds the SQL text.
      DataSet.QuerySql(sSql);
      if (DataSet.Tables.Count == 0)
      {
        sError   = "Oops! No datatable to create grid datatable.\r\n\r\n";
        sError  += sSql + "\r\n\r\n";
        sError  += "Please report this to www.reportsupport.example";
        return false;
      }
      // Pivots the flat result rows into the grid table.
      GridDataTable = BuildGridTable(DataSet.Tables[0]);
      if (GridDataTable == null)
      {
          sError  = "Oops! Could not create grid datatable.\r\n\r\n";
          sError += sSql + "\r\n\r\n";
          sError += "Please report this to www.reportsupport.example";
          return false;
      }

      return true;
    } // end try
    catch (System.Exception se) { sError = se.Message + "\r\n\r\n" + se.StackTrace; } // end catch

    return false;
  } // end Query

  /// <summary>
  /// Worked example with records (A,X,2), (A,Y,3) and (B,X,5) as (series, group, value), both
  /// totals on. Columns are " ", A, B and Totals; rows are X, Y and Totals. Cell X/A is 2.00, Y/B
  /// is 0.00, Totals/A is 5.00, X/Totals is 7.00 and Totals/Totals is 10.00. Each cell rescans
  /// every record, so cost grows with cells times records.
  /// </summary>
  private DataTable BuildGridTable(DataTable RecordsetDataTable)
  {
    // series headers (across) first, with none (not null)
    if (RecordsetDataTable == null) return new DataTable();
    DataTable GridDataTable = new DataTable("GRIDDATATABLE");

    DataView RecordsetDataView = new DataView(RecordsetDataTable);
    // ToTable with distinct=true yields each series value once, in the order the query returned
    // them.
    DataTable SeriesTable = RecordsetDataView.ToTable(true, new string[] { sSeriesColumn });
    if (SeriesTable == null) return new DataTable();

    // Column 0, named with a single space, holds the group labels; the fill loop starts at column
    // 1 to skip it.
    GridDataTable.Columns.Add(" ");
    foreach (DataRow SeriesRow in SeriesTable.Rows)
    {
      string sSeries = SeriesRow[sSeriesColumn].ToString();
      string sOrigSeries = sSeries;
      if (string.IsNullOrEmpty(sSeries))
        sSeries = NONE;
      // Date-like header text is reformatted here, so a header can differ from the raw value;
      // GetTotalValue therefore matches on both forms.
      sSeries = cysafen.Globals.DateTimeToStringWithout12AM(sSeries);
      
      // Values that end up with the same header text share one column rather than raising a
      // duplicate-column error.
      if (!GridDataTable.Columns.Contains(sSeries))
        GridDataTable.Columns.Add(sSeries);
    } // end foreach
    if (bColTotals && !GridDataTable.Columns.Contains(TOTALS))
      GridDataTable.Columns.Add(TOTALS);

    // Group labels are not passed through the date reformatting, so row labels show the raw text;
    // only empty values become NONE.
    DataTable GroupTable = RecordsetDataView.ToTable(true, new string[] { sGroupColumn });
    if (GroupTable == null) return new DataTable();

    foreach (DataRow GroupRow in GroupTable.Rows)
    {
      string sGroup = GroupRow[sGroupColumn].ToString();
      if (string.IsNullOrEmpty(sGroup))
        sGroup = NONE;

      DataRow dr = GridDataTable.NewRow();
      dr[0] = sGroup;
      GridDataTable.Rows.Add(dr);
    } // end foreach
    // Appended after the group rows so the totals row is always last.
    if(bRowTotals)
    {
      DataRow dr = GridDataTable.NewRow();
      dr[0] = TOTALS;
      GridDataTable.Rows.Add(dr);
    }

    // iterate through grid and loop through recordset to find the sum(s)
    for(int c = 1; c < GridDataTable.Columns.Count; c++)
    for(int r = 0; r < GridDataTable.Rows.Count; r++)
    {
      string sSeriesText = GridDataTable.Columns[c].ToString();
      string sGroupText = GridDataTable.Rows[r][0].ToString();

      double total = GetTotalValue(RecordsetDataTable, sSeriesText, sGroupText);

      // Hours mode treats the sum as seconds, e.g. 5400 becomes 1.50; currency formatting uses the
      // current culture and replaces the fixed two-decimal text.
      if (bFmtHours)    total /= 3600.0;
      string sTotal = total.ToString("F2");
      if (bFmtCurrency) sTotal = total.ToString("c");

      GridDataTable.Rows[r][c] = sTotal;
    } // end for

    // Done only after filling, because the fill loop reads group labels from column 0.
    if (!bRowHeader && GridDataTable.Columns.Count > 0) GridDataTable.Columns.RemoveAt(0); // remove first column

    return GridDataTable;
  } // end BuildGridTable()

  /// <summary>
  /// Sums the value column over records whose series and group both match. A record matches on an
  /// axis when its raw text or date-reformatted text equals the label, or when the label is TOTALS.
  /// Both labels set to TOTALS sum the whole table.
  /// </summary>
  private double GetTotalValue(DataTable RecordsetDataTable, string sFindSeriesText, string sFindGroupText)
  {
    double total = 0;

    foreach (DataRow RecordsetRow in RecordsetDataTable.Rows)
    {
      string sFindSeries = RecordsetRow[sSeriesColumn].ToString();
      string sFindGroup = RecordsetRow[sGroupColumn].ToString();
      // DBNull renders as an empty string, so null and empty values both map to NONE and match the
      // NONE header or row.
      if (sFindSeries == "") sFindSeries = NONE;
      if (sFindGroup == "") sFindGroup = NONE;
      string sSeriesText = cysafen.Globals.DateTimeToStringWithout12AM(sFindSeries);
      string sGroupText = cysafen.Globals.DateTimeToStringWithout12AM(sFindGroup);

      if ( (sFindSeries == sFindSeriesText || sSeriesText == sFindSeriesText || sFindSeriesText == TOTALS) &&
           (sFindGroup  == sFindGroupText  || sGroupText  == sFindGroupText  || sFindGroupText  == TOTALS) )
      {
        string sValue = RecordsetRow[sValueColumn].ToString();
        // Each value is parsed from its text form with StringToDouble before being added.
        double fValue = cysafen.Globals.StringToDouble(sValue);
        total += fValue;
      }
    } // end foreach

    return total;
  } // end GetTotalValue()

  /// <summary>
  /// Returns the stored rectangle in design mode, with grow off, on a query error or for an empty
  /// grid. Otherwise it grows the height to fit the measured rows and never shrinks below
  /// dHeightInches.
  /// </summary>
  public override RectangleF CalcDrawRect(bool bDesignMode)
  {
    if (!bGrowVert || bDesignMode) return new RectangleF((float)dXPosInches, (float)dYPosInches,
                                                         (float)dWidthInches, (float)dHeightInches); // no options means no measurement
                                   
    // measure text - probably should be a flag for grow instead of measuring all the time
    string sGridSql = "";
    string sError = "";
    DataTable GridDataTable;
    bool b = Query(Report.ReportDisplayOptions, out GridDataTable, out sGridSql, out sError);
    if(!b)  return new RectangleF((float)dXPosInches, (float)dYPosInches,
                                  (float)dWidthInches, (float)dHeightInches); // return default for an error in query

    // measure the text to get new rectangle height
    SizeF size = new SizeF((float)dWidthInches, 5f);
    string sText = GetFormattedText(); // need to get the formatted text

    if (GridDataTable == null || GridDataTable.Rows.Count == 0 || GridDataTable.Columns.Count == 0)
      return new RectangleF((float)dXPosInches, (float)dYPosInches,
                            (float)dWidthInches, (float)dHeightInches); // return default for blank query

    StringFormat Format = new StringFormat();
    Format.LineAlignment = GetVertStringAlignment();
    Format.Alignment     = GetHorzStringAlignment();

    // create font
    Font drawFont = CreateFont();

    // create bitmap so we can create graphics from it
    Bitmap bitmap = new Bitmap(1, 1);
    Graphics graphics = Graphics.FromImage(bitmap);
    // Inch page units keep measured heights directly comparable with dHeightInches.
    graphics.PageUnit = GraphicsUnit.Inch;

    SizeF szf;
    szf = new SizeF();
    foreach (DataRow row in GridDataTable.Rows)
    {
      // Only column 0 of each row is measured, which is the group label when bRowHeader keeps it,
      // or the first series cell otherwise.
      string sCol = row[0].ToString();
      if (string.IsNullOrEmpty(sCol)) 
        continue; // okay to have blank structure columns?

      // measure 1 row of the grid
      SizeF MeasuredSize = graphics.MeasureString(sCol, drawFont, size, Format);

      szf.Height += MeasuredSize.Height;
      // Each row adds its text height plus 40% spacing; e.g. 0.2 inch of text adds 0.28.
      szf.Height += MeasuredSize.Height * 0.4f;
    }

    // add an extra row for the TOTALS
    SizeF MeasuredTotalSize = graphics.MeasureString("TOTALS", drawFont, size, Format);
    szf.Height += MeasuredTotalSize.Height;
    szf.Height += MeasuredTotalSize.Height * 0.4f;

    double dHeight = System.Math.Max(dHeightInches, szf.Height);

    RectangleF Rect = new RectangleF((float)dXPosInches, (float)dYPosInches,
                                     (float)dWidthInches, (float)dHeight);
    return Rect;// default
  } // end CalcDrawRect()

  /// <summary>
  /// Query's result is not checked, so on failure the HTML is built from a null or empty table
  /// while sError carries the message.
  /// </summary>
  public override string ObjectToHtml(DisplayObject DisplayObject, out string sError)
  {
    string sGridSql = "";
    sError = "";
    DataTable GridDataTable;
    bool b = Query(Report.ReportDisplayOptions, out GridDataTable, out sGridSql, out sError);
    string sGridHtml = Globals.DataTableToHtml(GridDataTable, "reporttable", "reporttableheaderrow", "reporttablefooterrow", "reporttablerows", "reporttablecols");

    string sDiv = "";
    // The literal TAG-* tokens stay in the returned markup; this method fills none of them. The
    // data-guid and data-pathname attributes identify the object to the click and drag handlers.
    sDiv += "<div class=\"searchableitem lightgrayhover\" " +
                 "style=\"" +
                   "position: absolute; "+   
                   "left: TAG-POS-LEFT; "+       
                   "top: TAG-POS-TOP; "+         
                   "width: TAG-WIDTH; "+  
                   "height: TAG-HEIGHT; "+
                   "color: TAG-COLOR; "+           
                   "background-color: TAG-BK-COLOR; " +
                   "cursor: pointer; " +
                   "font-family: TAG-FONT-FAMILY; "+
                   "font-size: TAG-FONT-SIZE;"+
                   "font-weight: TAG-FONT-WEIGHT;" + 
                   "text-align: TAG-TEXT-ALIGN;" + 
                   (DisplayObject.bDesignMode ? "overflow-y: clip;" : "") + 
                 "\"" + // end style
             "onclick=\"OnClickReportObject(this)\"" +
             "ondblclick=\"OnDoubleClickReportObject(this)\"" + 
             "oncontextmenu=\"OnRightClickReportObject(this)\"" +  
             "data-guid=\"" + sGuid + "\"" + 
             "data-pathname=\"" + Report.sPathname + "\"" +
             "data-draghandles=\"" + GetDragHandleBits().ToString() + "\"" +
             "draggable=\"true\"" +
             "ondragstart=\"OnDragStartMoveReportObject(event)\">" +
                sGridHtml + 
             "</div>";

    return sDiv;
  } // end ObjectToHtml

  /// <summary>
  /// Accepts a column name as a string or a TreeListItem's Value. A null or empty result leaves the
  /// current column unchanged, so these setters cannot clear a column.
  /// </summary>
  public void SetSeriesFullColumn(Object obj)
  {
    string sCol = obj as string;
    if (obj is TreeListItem) sCol = ((TreeListItem)obj).Value.ToString();

    if (!string.IsNullOrEmpty(sCol)) sSeriesColumn = sCol;
  } // end SetSeriesFullColumn

  public void SetGroupFullColumn(Object obj)
  {
    string sCol = obj as string;
    if (obj is TreeListItem) sCol = ((TreeListItem)obj).Value.ToString();

    if (!string.IsNullOrEmpty(sCol)) sGroupColumn = sCol;
  } // end SetGroupFullColumn

  public void SetValueFullColumn(Object obj)
  {
    string sCol = obj as string;
    if (obj is TreeListItem) sCol = ((TreeListItem)obj).Value.ToString();

    if (!string.IsNullOrEmpty(sCol)) sValueColumn = sCol;
  } // end SetValueFullColumn

  public string GetGroupEachAsString()
  {
    return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetGroupEachAsInt().ToString(), "Unknown");
  } // end GetGroupEachAsString

  public int GetGroupEachAsInt()
  {
    return (int)nGroupEach;
  } // end GetGroupEachAsInt

  /// <summary>
  /// A null argument is ignored. An argument that is neither a TreeListItem nor a string re-applies
  /// the current value, since the string starts as it. Numeric text such as "2" is cast straight to
  /// the FOREACH member with that value.
  /// </summary>
  public void SetGroupEach(Object obj)
  {
    if (obj == null) return; 
    string sGroupEachAsStr = GetGroupEachAsInt().ToString(); // beginning, like Row

    if (obj is TreeListItem) sGroupEachAsStr = ((TreeListItem)obj).Value.ToString();
    else if (obj is string)  sGroupEachAsStr = (string)obj;

    nGroupEach = (RptReport.FOREACH)Globals.StringToLong(sGroupEachAsStr);
  } // end SetGroupEach

  public void SetGroupEachUpdate(Object obj)
  {
    int nOrigEachAsInt = GetGroupEachAsInt();

    SetGroupEach(obj);

    int nNewEachAsInt = GetGroupEachAsInt();
    if (nOrigEachAsInt != nNewEachAsInt)
    {
    } // end if
  } // end SetGroupEachUpdate

  public string GetSeriesEachAsString()
  {
    return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetSeriesEachAsInt().ToString(), "Unknown");
  } // end GetSeriesEachAsString

  public int GetSeriesEachAsInt()
  {
    return (int)nSeriesEach;
  } // end GetSeriesEachAsInt

  public void SetSeriesEach(Object obj)
  {
    if (obj == null) return; 
    string sSeriesEachAsStr = GetSeriesEachAsInt().ToString(); // beginning, like Row

    if (obj is TreeListItem) sSeriesEachAsStr = ((TreeListItem)obj).Value.ToString();
    else if (obj is string)  sSeriesEachAsStr = (string)obj;

    nSeriesEach = (RptReport.FOREACH)Globals.StringToLong(sSeriesEachAsStr);
  } // end SetSeriesEach

  public void SetSeriesEachUpdate(Object obj)
  {
    int nOrigEachAsInt = GetSeriesEachAsInt();

    SetSeriesEach(obj);

    int nNewEachAsInt = GetSeriesEachAsInt();
    if (nOrigEachAsInt != nNewEachAsInt)
    {
    } // end if
  } // end SetSeriesEachUpdate

  public string GetColStyleAsText()
  {
    if (ColStyle != null) return ColStyle.sName;

    return "";
  } // end GetColStyleAsText

  public string GetColStyleId()
  {
    if (ColStyle != null) return ColStyle.sGuid;

    return "";
  } // end GetColStyleId

  /// <summary>
  /// The incoming text is looked up as a style id via GetStyleById, yet the style's name is what
  /// gets stored in sColStyle and later resolved in Load. An unknown id returns null and keeps the
  /// current style.
  /// </summary>
  public RptStyle SetColStyle(Object obj)
  {
    string sStyleName = obj as string;
    TreeListItem item = obj as TreeListItem;
    RptStylesProperty SProp = obj as RptStylesProperty;
    if (SProp  != null) sStyleName = SProp.Value as string;
    else if (item != null)  sStyleName = item.Value as string;
    if (string.IsNullOrEmpty(sStyleName)) return null;

    RptStyle RptStyle1 = Report.GetStyleById(sStyleName);
    if (RptStyle1 == null) return null;

    // okay, set fields
    this.ColStyle = RptStyle1;
    this.sColStyle = this.ColStyle.sName;

    return RptStyle1;
  } // end SetColStyle()

  public string GetRowStyleAsText()
  {
    if (RowStyle != null) return RowStyle.sName;

    return "";
  } // end GetRowStyleAsText

  public string GetRowStyleId()
  {
    if (RowStyle != null) return RowStyle.sGuid;

    return "";
  } // end GetRowStyleId

  public RptStyle SetRowStyle(Object obj)
  {
    string sStyleName = obj as string;
    TreeListItem item = obj as TreeListItem;
    RptStylesProperty SProp = obj as RptStylesProperty;
    if (SProp  != null) sStyleName = SProp.Value as string;
    else if (item != null)  sStyleName = item.Value as string;
    if (string.IsNullOrEmpty(sStyleName)) return null;

    RptStyle RptStyle1 = Report.GetStyleById(sStyleName);
    if (RptStyle1 == null) return null;

    // okay, set fields
    this.RowStyle = RptStyle1;
    this.sRowStyle = this.RowStyle.sName;

    return RptStyle1;
  } // end SetRowStyle()

  /// <summary>
  /// Compares guids case-insensitively and clears whichever of the three grid styles matches, then
  /// lets the base class remove it too.
  /// </summary>
  public override void RemoveStyle(RptStyle RemoveStyle)
  {
    if (RemoveStyle == null) return;

    if (ColStyle != null && string.Compare(ColStyle.sGuid, RemoveStyle.sGuid, true) == 0) ColStyle = null;
    if (RowStyle != null && string.Compare(RowStyle.sGuid, RemoveStyle.sGuid, true) == 0) RowStyle = null;
    if (ValStyle != null && string.Compare(ValStyle.sGuid, RemoveStyle.sGuid, true) == 0) ValStyle = null;

    base.RemoveStyle(RemoveStyle); // from the heap, too
  } // end RemoveStyle()

  public string GetValStyleAsText()
  {
    if (ValStyle != null) return ValStyle.sName;

    return "";
  } // end GetValStyleAsText

  public string GetValStyleId()
  {
    if (ValStyle != null) return ValStyle.sGuid;

    return "";
  } // end GetValStyleId

  public RptStyle SetValStyle(Object obj)
  {
    string sStyleName = obj as string;
    TreeListItem item = obj as TreeListItem;
    RptStylesProperty SProp = obj as RptStylesProperty;
    if (SProp  != null) sStyleName = SProp.Value as string;
    else if (item != null)  sStyleName = item.Value as string;
    if (string.IsNullOrEmpty(sStyleName)) return null;

    RptStyle RptStyle1 = Report.GetStyleById(sStyleName);
    if (RptStyle1 == null) return null;

    // okay, set fields
    this.ValStyle = RptStyle1;
    this.sValStyle = this.ValStyle.sName;

    return RptStyle1;
  } // end SetValStyle()

  /// <summary>
  /// Runs the full query, data fetch included, just to return the SQL text; on failure it returns
  /// the error text instead.
  /// </summary>
  public string GetSqlScript()
  {
    string sSql = "";
    string sError = "";
    DataTable GridDataTable;
    bool b = Query(Report.ReportDisplayOptions, out GridDataTable, out sSql, out sError);

    // okay?
    if (b) return sSql;

    // string? then report error
    if (!string.IsNullOrEmpty(sError)) return sError; // report error
    
    return "Unknown error"; // not good, but hard to report it
  } // end GetSqlScript()

  public string GetRowsColsAsText()
  {
    string sGridSql = "";
    string sError = "";
    DataTable GridDataTable;
    bool b = Query(Report.ReportDisplayOptions, out GridDataTable, out sGridSql, out sError);
    // Returns "rows, columns"; for the BuildGridTable example that is "3, 4", counting the totals
    // row and the label column.
    if(b && GridDataTable != null) return GridDataTable.Rows.Count.ToString() + ", " + GridDataTable.Columns.Count.ToString();

    // string? then report error
    if (!string.IsNullOrEmpty(sError)) return sError; // report error
    
    return "Unknown error"; // not good, but hard to report it
  } // end GetRowsColsAsText()

  public override object GetPropertyObjectValue(string sProperty)
  {
    // Property names must match character for character across the get, set and combo-box
    // switches. "SQL script" and "Rows and columns" exist only here, so setting them falls through
    // to the base class.
    switch (sProperty)
    {
      // ------- grid -----------------------------------------

      case "Colunms column": return new TreeListItem(sSeriesColumn, sSeriesColumn);
      case "Rows column":    return new TreeListItem(sGroupColumn, sGroupColumn);
      case "Values column":  return new TreeListItem(sValueColumn, sValueColumn);

      case "Filter subreport SQL": return new MultilineTextProperty(sSubreportSQL);

      case "Column every": return new TreeListItem(GetSeriesEachAsString(), GetSeriesEachAsInt().ToString());
      case "Row every":    return new TreeListItem(GetGroupEachAsString(), GetGroupEachAsInt().ToString());

      case "Column headers": return bColHeader;
      case "Row headers":    return bRowHeader;

      case "Column totals": return bColTotals;
      case "Row totals":    return bRowTotals;

      case "Table joins": return new MultilineTextProperty(RptReport.JoinsToString(Joins));

      case "Hours":         return bFmtHours;
      case "Currency":      return bFmtCurrency;
      case "Decimal points": return iDecPoints;

      case "Column style": return new RptStylesProperty(Report, GetColStyleId());
      case "Row style":    return new RptStylesProperty(Report, GetRowStyleId());
      case "Value style": return new RptStylesProperty(Report, GetValStyleId());

      case "SQL script":      return GetSqlScript(); // common
      case "Rows and columns": return GetRowsColsAsText();

      default: return base.GetPropertyObjectValue(sProperty);
    } // end switch
  } // end GetPropertyObjectValue

  public override void SetPropertyObjectValue(string sProperty, Object obj)
  {
    string sObj = obj as string;
    double dObj = Globals.StringToDouble(sObj);
    if (obj is double) dObj = (double)obj;

    switch (sProperty)
    {
      // ------- grid -----------------------------------------

      case "Colunms column": SetSeriesFullColumn(obj); break;
      case "Rows column":    SetGroupFullColumn(obj); break;
      case "Values column":  SetValueFullColumn(obj); break;

      // Any non-string argument becomes null, which Query treats as no filter.
      case "Filter subreport SQL": sSubreportSQL = obj as string; break;

      case "Column every": SetSeriesEach(obj); break;
      case "Row every":    SetGroupEach(obj); break;

      case "Column headers": bColHeader = Globals.StringToBool(obj); break;
      case "Row headers":    bRowHeader = Globals.StringToBool(obj); break;

      case "Column totals": bColTotals = Globals.StringToBool(obj); break;
      case "Row totals":    bRowTotals = Globals.StringToBool(obj); break;

      // Replaces the whole join list with the parsed text rather than merging it.
      case "Table joins": Joins = RptReport.StringToJoins(obj as string); break;

      case "Hours":         bFmtHours = Globals.StringToBool(obj); break;
      case "Currency":      bFmtCurrency = Globals.StringToBool(obj); break;
      case "Decimal points": iDecPoints = Globals.StringToLong(obj); break;

      case "Column style": SetColStyle(obj); break;
      case "Row style": SetRowStyle(obj); break;
      case "Value style": SetValStyle(obj); break;

      default: base.SetPropertyObjectValue(sProperty, obj); break;
    } // end switch
    
  } // end SetPropertyObjectValue

  public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
  {
    switch (sProperty)
    {
      // ------- grid -----------------------------------------

      case "Colunms column": return Report.GetDatabaseColumnChoices();
      case "Rows column":    return Report.GetDatabaseColumnChoices();
      case "Values column":  return Report.GetDatabaseColumnChoices();

      case "Column every": return RptReport.GetEachChoices();
      case "Row every":    return RptReport.GetEachChoices();

      // "Style" appears only in this switch; its get and set go to the base class.
      case "Style":        return Report.GetStyleChoices(bAddNoneOption);
      case "Column style": return Report.GetStyleChoices(bAddNoneOption);
      case "Row style":    return Report.GetStyleChoices(bAddNoneOption);
      case "Value style":  return Report.GetStyleChoices(bAddNoneOption);

      default: return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
    } // end switch
  } // end GetPropertyComboBoxListChoices

  /// <summary>
  /// Base properties load first, and a base failure stops the load. The boolean flags are read with
  /// a default of true, and the two "every" values are cast directly to FOREACH. Exceptions append
  /// their message to sError and return false.
  /// </summary>
  public override bool Load(XElement XElement, ref string sError)
  {
    bool b = base.Load(XElement, ref sError);
    if (!b) return false;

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

      int nEach = 0;
      RptReport.GetXlmValue(XElement, "GROUPEVERY", out nEach);
      nGroupEach = (RptReport.FOREACH)nEach;

      int nSeries = 0;
      RptReport.GetXlmValue(XElement, "SERIESEVERY", out nSeries);
      nSeriesEach = (RptReport.FOREACH)nSeries;

      // restore style from name to RptStyle
      ColStyle = Report.FindStyleByName(sColStyle);
      RowStyle = Report.FindStyleByName(sRowStyle);
      ValStyle = Report.FindStyleByName(sValStyle);

      // load any joins
      XElement JoinsElement = XElement.Element("JOINS");
      // Joins come from a child JOINS element, matching the element that Save writes.
      Report.LoadJoins(JoinsElement, ref Joins, ref sError);

      return true;
    }
    catch (System.Exception se) { sError += se.Message; }

    return false;
  } // end Load()

  /// <summary>
  /// Writes element names that Load reads back. Null column and filter strings are saved as empty
  /// text. Style names rather than ids are stored, and base properties are appended last.
  /// </summary>
  public override XElement Save()
  {
    XElement XElement = new XElement("OBJGRID");
    XElement.Add(new XElement("SERIESCOLM", (null != sSeriesColumn ? sSeriesColumn : ""))); 
    XElement.Add(new XElement("GROUPCOLM", (null != sGroupColumn ? sGroupColumn : ""))); 
    XElement.Add(new XElement("VALUECOLM", (null != sValueColumn ? sValueColumn : ""))); 
    XElement.Add(new XElement("SQLSUB", (null != sSubreportSQL ? sSubreportSQL : ""))); 

    XElement.Add(new XElement("SERIESEVERY", (int)nSeriesEach)); 
    XElement.Add(new XElement("GROUPEVERY", (int)nGroupEach)); 

    XElement.Add(new XElement("COLHEADER", bColHeader)); 
    XElement.Add(new XElement("ROWHEADER", bRowHeader)); 
    XElement.Add(new XElement("COLTOTALS", bColTotals)); 
    XElement.Add(new XElement("ROWTOTALS", bRowTotals)); 

    XElement.Add(new XElement("COLSTYLE", sColStyle)); 
    XElement.Add(new XElement("ROWSTYLE", sRowStyle)); 
    XElement.Add(new XElement("VALSTYLE", sValStyle)); 

    // save joins
    XElement JoinsElement = Report.BuildJoinsElements(Joins);
    XElement.Add(JoinsElement);

    base.AddElements(XElement); // all object properties

    return XElement;
  } // end Save()
} // end RptGrid class
} // end namespace
