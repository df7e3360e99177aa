/*
 * Defines a report item that draws a chart from a summarizing database query. Query builds a
 * throwaway RptReport with one section and fields for the group, series and value columns, adds
 * date grouping when chosen, sums the value column and runs it into RptRecordset, whose first
 * table it names RPTCHARTTABLE. BuildChart turns that table into a System.Web.UI.DataVisualization
 * chart, and BuildSimpleChart feeds the same table to the program's SimpleChart. ObjectToHtml and
 * BuildChartImage render the chart control as PNG. The designer reads and writes settings through
 * the property-name switches and choice lists, and Load and Save keep them as XML; each build
 * replaces ChartSubreport, RptRecordset and UIChartObject, so these reflect only the latest query.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Xml.Linq;
using System.ComponentModel;

using cysafen;

using System.Web.UI.WebControls;
using System.Web.UI.DataVisualization.Charting;

namespace rptdata
{
    /// <summary>
    /// A report object whose settings describe a chart and whose build methods query data and
    /// render it; these settings are filled by the designer property switches or by Load.
    /// </summary>
    public class RptChart : RptObject
    {
        /// <summary>
        /// Values are stored as plain integers in nChartType and written to XML by Save, so
        /// inserting or reordering members changes the meaning of charts already saved.
        /// </summary>
        public enum CHARTTYPE
        {
            CHARTTYPE_NONE,
            CHARTTYPE_AREA,
            CHARTTYPE_BAR,
            CHARTTYPE_BUBBLE,
            CHARTTYPE_CANDLESTICK,
            CHARTTYPE_CONTOUR,
            CHARTTYPE_CUBE,
            CHARTTYPE_CURVE,
            CHARTTYPE_CURVEAREA,
            CHARTTYPE_GANTT,
            CHARTTYPE_HILOWCLOSE,
            CHARTTYPE_LINES,
            CHARTTYPE_OPENHILOCLOSE,
            CHARTTYPE_PARETO,
            CHARTTYPE_PIE,
            CHARTTYPE_DOUGHNUT,
            CHARTTYPE_PYRAMID,
            CHARTTYPE_RADAR,
            CHARTTYPE_SCATTER,
            CHARTTYPE_STEP,
            CHARTTYPE_SURFACE
        };

        /// <summary>
        /// Member order follows the charting library's SeriesChartType, because BuildChart casts a
        /// value of this enum straight to SeriesChartType and BuildSimpleChart compares the
        /// numbers; moving a member would map charts to the wrong kind.
        /// </summary>
        public enum WindowsSeriesChartType
        {
            Point,
            FastPoint,
            Bubble,
            Line,
            Spline,
            StepLine,
            FastLine,
            Bar,
            StackedBar,
            StackedBar100,
            Column,
            StackedColumn,
            StackedColumn100,
            Area,
            SplineArea,
            StackedArea,
            StackedArea100,
            Pie,
            Doughnut,
            Stock,
            Candlestick,
            Range,
            SplineRange,
            RangeBar,
            RangeColumn,
            Radar,
            Polar,
            ErrorBar,
            BoxPlot,
            Renko,
            ThreeLineBreak,
            Kagi,
            PointAndFigure,
            Funnel,
            Pyramid
        };

        /// <summary>
        /// Holds a CHARTTYPE value as an integer; GetWindowsChartType turns it into a drawing type,
        /// and values outside the enum draw as columns.
        /// </summary>
        public int nChartType = 0;
        public bool b3D = false;
        public bool bLegend = false;
        public bool bValues = false;
        /// <summary>
        /// 0 draws side by side, 1 stacked and 2 stacked to 100 percent; only bar and area charts
        /// read it.
        /// </summary>
        public int nStacked = 0;
        public int nSeriesEach = 0;
        /// <summary>
        /// Holds a RptReport.FOREACH value; any value other than FOREACH_NONE makes Query group the
        /// X column by that unit, and BuildChart uses it to set the X axis interval type.
        /// </summary>
        public int nGroupEach = 0;
        /// <summary>
        /// Full column names that BaseDataSet.SplitTableAndColumn splits into a table part and a
        /// column part.
        /// </summary>
        public string sSeriesColumn = "";
        public string sGroupColumn = "";
        public string sValueColumn = "";
        /// <summary>
        /// Built on each read from bFmtCurrency and iDecPoints as a .NET numeric format,
        /// fixed-point or currency: with 2 decimals and no currency it gives "F2", with currency
        /// "c2".
        /// </summary>
        public string sValueFormat
        {
            set
            {
                ;
            }

            get
            {
                if (bFmtCurrency == false)
                    return "F" + iDecPoints.ToString();

                else
                    return "c" + iDecPoints.ToString();
            }
        }


        public string sTitle = "";
        public string sSubTitle = "";
        public string sXAxisTitle = "";
        public string sYAxisTitle = "";
        /// <summary>
        /// Passed to the chart recordset as sAddToWhere to narrow the rows the query reads.
        /// </summary>
        public string sSubreportSQL = "";

        /// <summary>
        /// Replaced by a fresh report on each Query; the constructor's instance only keeps the
        /// field non-null before the first query.
        /// </summary>
        public RptReport ChartSubreport = null;
        /// <summary>
        /// Query hands this same list to ChartSubreport, so the chart query uses these joins
        /// without copying them.
        /// </summary>
        public List<RptJoin> Joins = new List<RptJoin>();
        public RptRecordset RptRecordset = new RptRecordset();
        private ArrayList SeriesDataArray = null;
        private ArrayList GroupDataArray = null;
        private ArrayList ValueDataArray = null;
        /// <summary>
        /// After Query, the bare column part of the X column (the group column, or the series
        /// column when there is no group); YValueMembers likewise holds the value column.
        /// </summary>
        public string XValueMember = "";
        public string YValueMembers = "";
        public object UIChartObject = null; // This is a placeholder for the most recent UI Chart built for this chart

        public RptChart(GlobalVars gv)
            : base(gv)
        {
            ChartSubreport = new RptReport(gv);
        }

        /// <summary>
        /// Falls back from the title to the chart type name to the series column, so a chart with
        /// no title still gets a label, for example "CHART: Pie".
        /// </summary>
        public override string GetDesignText()
        {
            string sText = sTitle;

            if (String.IsNullOrEmpty(sText) == true)
                sText = GetChartTypeAsString();

            if (String.IsNullOrEmpty(sText) == true)
                sText = sSeriesColumn;

            return "CHART: " + sText;
        }

        /// <summary>
        /// Joins the stored type number and the filter SQL, e.g. a pie chart (enum value 14)
        /// filtered by "x=1" gives "14,x=1".
        /// </summary>
        public override string ToString()
        {
            return nChartType.ToString() + "," + sSubreportSQL;
        }

        /// <summary>
        /// Builds and runs the chart's summarizing query into RptRecordset. Returns true when the
        /// query ran, false when a required column is missing or any step throws; in the throw case
        /// sError holds the message and stack trace.
        /// </summary>
        public bool Query(ReportDisplayOptions DisplayOptions, out string sError)
        {
            sError = "";

            try
            {
                // Both the series and value columns are required; a false return here leaves
                // sError empty, so callers see a failure with no message.
                if (String.IsNullOrEmpty(sSeriesColumn) == true) return false;
                if (String.IsNullOrEmpty(sValueColumn) == true) return false;

                ChartSubreport = new RptReport(Report.GlobalVars) ; ;
                ChartSubreport.sSQLConnect = Report.sSQLConnect;
                ChartSubreport.ReportDisplayOptions = DisplayOptions;

                // sTable is written by both split calls below, so after them it holds the value
                // column's table; only the column parts are kept.
                string sTable = "[NOTABLE]";
                string sXColumn = "[NOCOLUMN]";
                string sYColumn = "[NOCOLUMN]";

                if (String.IsNullOrEmpty(sGroupColumn) == false)
                {
                    // With a group column, groups form the X axis and the series column only
                    // separates lines; without one, the series column itself is the X axis.
                    BaseDataSet.SplitTableAndColumn(sGroupColumn, ref sTable, ref sXColumn);
                }
                else
                {
                    BaseDataSet.SplitTableAndColumn(sSeriesColumn, ref sTable, ref sXColumn);
                }

                BaseDataSet.SplitTableAndColumn(sValueColumn, ref sTable, ref sYColumn);


                XValueMember = sXColumn;
                YValueMembers = sYColumn;

                //   Create sections in the chart report object
                RptSection Section = new RptSection(Report.GlobalVars);
                // The single section of the chart report is keyed on the same column used for the
                // X axis.
                Section.Report = ChartSubreport;

                string sSectionColumn = (String.IsNullOrEmpty(sGroupColumn) == false ? sGroupColumn : sSeriesColumn);

                Section.sFullColumn = sSectionColumn;
                ChartSubreport.Sections.Add(Section);

                // Shares the chart's own join list with the subreport, so later edits to Joins
                // show up in the next query.
                ChartSubreport.Joins = this.Joins;

                // A fresh recordset per query means the table that BuildChart and BuildSimpleChart
                // read always comes from this call.
                RptRecordset = new RptRecordset();
                RptRecordset.Report = ChartSubreport;
                RptRecordset.Report.GlobalVars = Report.GlobalVars;

                if (String.IsNullOrEmpty(sGroupColumn) == false)
                {
                    RptField FieldGroup = new RptField(Report.GlobalVars);
                    FieldGroup.Report = ChartSubreport;
                    FieldGroup.sFullColumn = sGroupColumn;

                    ChartSubreport.Items.Add(FieldGroup);
                    Section.Items.Add(FieldGroup);

                    // Date grouping such as by month is only added when a FOREACH unit other than
                    // none is chosen.
                    if (nGroupEach != (int)RptReport.FOREACH.FOREACH_NONE)
                    {
                        RptRecordset.AddGroupByColumn(sGroupColumn, (RptReport.FOREACH)nGroupEach);

                    }


                }


                if (String.IsNullOrEmpty(sSeriesColumn) == false)
                {
                    RptField FieldSeries = new RptField(Report.GlobalVars);
                    FieldSeries.Report = ChartSubreport;
                    FieldSeries.sFullColumn = sSeriesColumn;

                    ChartSubreport.Items.Add(FieldSeries);
                    Section.Items.Add(FieldSeries);

                    // When there is no group column, the chosen date unit applies to the series
                    // column instead, since that column is then the X axis.
                    if ((nGroupEach != (int)RptReport.FOREACH.FOREACH_NONE) &&
                        (String.IsNullOrEmpty(sGroupColumn) == true))
                    {
                        RptRecordset.AddGroupByColumn(sSeriesColumn, (RptReport.FOREACH)nGroupEach);
                    }

                }


                if (String.IsNullOrEmpty(sValueColumn) == false)
                {
                    RptField FieldValue = new RptField(Report.GlobalVars);
                    FieldValue.Report = ChartSubreport;
                    FieldValue.sFullColumn = sValueColumn;

                    ChartSubreport.Items.Add(FieldValue);
                    Section.Items.Add(FieldValue);

                    // The value column is summed, so each distinct combination of the grouped
                    // columns yields one total per row.
                    RptRecordset.AddSumColumn(sValueColumn);
                }

                RptRecordset.sAddToWhere = sSubreportSQL;

                // Runs the built query; the order above matters, because sections, fields,
                // grouping and the where text must all be in place before this call.
                RptRecordset.Query();


                // Naming the first result table gives it a known name for code that looks it up
                // after the query.
                RptRecordset.Recordset.sDbTable = "RPTCHARTTABLE";

                if (RptRecordset.Recordset.Tables != null && RptRecordset.Recordset.Tables.Count > 0)
                    RptRecordset.Recordset.Tables[0].TableName = RptRecordset.Recordset.sDbTable;


                return true;
            }
            catch (Exception e)
            {
                // Keeps the stack trace after two line breaks so the designer can show where the
                // query failed.
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }


            return false;
        }

        /// <summary>
        /// Maps the stored chart type and stacking choice to the drawing library's chart kind. Bar
        /// and area charts are resolved first because their result depends on nStacked; every other
        /// type goes through the switch.
        /// </summary>
        public WindowsSeriesChartType GetWindowsChartType()
        {
            if (nChartType == (int)RptChart.CHARTTYPE.CHARTTYPE_BAR)
            {
                // For example a bar chart with nStacked 2 becomes StackedColumn100; any value
                // other than 1 or 2 draws plain columns, and bars are always drawn vertical.
                if (nStacked == 1)
                    return WindowsSeriesChartType.StackedColumn;
                else if (nStacked == 2)
                    return WindowsSeriesChartType.StackedColumn100;
                else
                    return WindowsSeriesChartType.Column;
            }
            else if (nChartType == (int)RptChart.CHARTTYPE.CHARTTYPE_AREA)
            {
                if (nStacked == 1)
                    return WindowsSeriesChartType.StackedArea;
                else if (nStacked == 2)
                    return WindowsSeriesChartType.StackedArea100;
                else
                    return WindowsSeriesChartType.Area;
            }

            // Types without a matching library kind, such as Gantt or Surface, draw as columns, as
            // does any number outside the enum.
            switch ((CHARTTYPE)nChartType)
            {
                case CHARTTYPE.CHARTTYPE_NONE: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_AREA: return WindowsSeriesChartType.Area;
                case CHARTTYPE.CHARTTYPE_BAR: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_BUBBLE: return WindowsSeriesChartType.Bubble;
                case CHARTTYPE.CHARTTYPE_CANDLESTICK: return WindowsSeriesChartType.Candlestick;
                case CHARTTYPE.CHARTTYPE_CONTOUR: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_CUBE: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_CURVE: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_CURVEAREA: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_GANTT: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_HILOWCLOSE: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_LINES: return WindowsSeriesChartType.Line;
                case CHARTTYPE.CHARTTYPE_OPENHILOCLOSE: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_PARETO: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_PIE: return WindowsSeriesChartType.Pie;
                case CHARTTYPE.CHARTTYPE_DOUGHNUT: return WindowsSeriesChartType.Doughnut;
                case CHARTTYPE.CHARTTYPE_PYRAMID: return WindowsSeriesChartType.Pyramid;
                case CHARTTYPE.CHARTTYPE_RADAR: return WindowsSeriesChartType.Radar;
                case CHARTTYPE.CHARTTYPE_SCATTER: return WindowsSeriesChartType.Column;
                case CHARTTYPE.CHARTTYPE_STEP: return WindowsSeriesChartType.StepLine;
                case CHARTTYPE.CHARTTYPE_SURFACE: return WindowsSeriesChartType.Column;
                default: return WindowsSeriesChartType.Column;
            }
        }

        public string GetChartTypeAsString()
        {
            // Looks up the display text for the stored number in the offered choices, passing
            // "Unknown" as the default text for numbers that are not offered.
            return Report.GetItemChoiceAsText(GetChartTypeChoices(), GetChartTypeAsInt().ToString(), "Unknown");
        }

        public int GetChartTypeAsInt()
        {
            return nChartType;
        }

        /// <summary>
        /// Accepts a TreeListItem, whose Value carries the number as text, or the number as a
        /// string; null leaves the type unchanged, and any other object re-parses the current
        /// value.
        /// </summary>
        public void SetChartType(object obj)
        {

            if (obj == null)
                return;

            string sValue = GetChartTypeAsInt().ToString();

            if (obj is TreeListItem)
            {
                sValue = (((TreeListItem)obj).Value).ToString();
            }
            else if (obj is string)
            {
                sValue = (string)obj;
            }

            // The text is converted by Globals.StringToLong and stored as is; no check is made
            // that it names a CHARTTYPE member.
            nChartType = Globals.StringToLong(sValue);

        }

        /// <summary>
        /// Has the same effect as SetChartType; the field assignments around the call only read the
        /// current value back.
        /// </summary>
        public void SetChartTypeUpdate(object obj)
        {
            nChartType = GetChartTypeAsInt();
            SetChartType(obj);
            nChartType = GetChartTypeAsInt();
        }

        /// <summary>
        /// The chart types offered in the designer, mapped from display name to the enum number as
        /// text; only these ten of the enum's types appear in the list.
        /// </summary>
        static public Dictionary<string, string> GetChartTypeDbValueTranslation()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>()
            {
                { "Area", ((int)RptChart.CHARTTYPE.CHARTTYPE_AREA).ToString() },
                { "Bar", ((int)RptChart.CHARTTYPE.CHARTTYPE_BAR).ToString() },
                { "Bubble", ((int)RptChart.CHARTTYPE.CHARTTYPE_BUBBLE).ToString() },
                { "Candlestick", ((int)RptChart.CHARTTYPE.CHARTTYPE_CANDLESTICK).ToString() },
                { "Line", ((int)RptChart.CHARTTYPE.CHARTTYPE_LINES).ToString() },
                { "Pie", ((int)RptChart.CHARTTYPE.CHARTTYPE_PIE).ToString() },
                { "Doughnut", ((int)RptChart.CHARTTYPE.CHARTTYPE_DOUGHNUT).ToString() },
                { "Pyramid", ((int)RptChart.CHARTTYPE.CHARTTYPE_PYRAMID).ToString() },
                { "Radar", ((int)RptChart.CHARTTYPE.CHARTTYPE_RADAR).ToString() },
                { "Step", ((int)RptChart.CHARTTYPE.CHARTTYPE_STEP).ToString() },
            };

            return dict;
        }

        /// <summary>
        /// Wraps each name and number in a TreeListItem so the designer shows the name and hands
        /// the number back to SetChartType.
        /// </summary>
        static public TypeConverter.StandardValuesCollection GetChartTypeChoices()
        {
            Dictionary<string, string> dict = GetChartTypeDbValueTranslation();
            ArrayList lstNames = new ArrayList();

            foreach (string sText in dict.Keys)
            {
                string sValue = dict[sText];

                lstNames.Add(new TreeListItem(sText, sValue));
            }

            return new TypeConverter.StandardValuesCollection(lstNames);
        }

        /// <summary>
        /// Uses the report's shared FOREACH choice list, so the text matches what the designer
        /// offers for date units.
        /// </summary>
        public string GetSeriesEachAsString()
        {
            return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetSeriesEachAsInt().ToString(), "Unknown");
        }

        public int GetSeriesEachAsInt()
        {
            return nSeriesEach;
        }

        /// <summary>
        /// Same input rules as SetChartType: TreeListItem or string, null ignored, anything else
        /// keeps the current value.
        /// </summary>
        public void SetSeriesEach(object obj)
        {

            if (obj == null)
                return;

            string sValue = GetSeriesEachAsInt().ToString();

            if (obj is TreeListItem)
            {
                sValue = (((TreeListItem)obj).Value).ToString();
            }
            else if (obj is string)
            {
                sValue = (string)obj;
            }

            nSeriesEach = Globals.StringToLong(sValue);


        }

        public void SetSeriesEachUpdate(object obj)
        {
            nSeriesEach = GetSeriesEachAsInt();
            SetSeriesEach(obj);
            nSeriesEach = GetSeriesEachAsInt();
        }


        public string GetGroupEachAsString()
        {
            return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetGroupEachAsInt().ToString(), "Unknown");
        }

        public int GetGroupEachAsInt()
        {
            return nGroupEach;
        }

        /// <summary>
        /// Same input rules as SetChartType; the stored number later selects date grouping in Query
        /// and the X axis interval in BuildChart.
        /// </summary>
        public void SetGroupEach(object obj)
        {

            if (obj == null)
                return;

            string sValue = GetGroupEachAsInt().ToString();

            if (obj is TreeListItem)
            {
                sValue = (((TreeListItem)obj).Value).ToString();
            }
            else if (obj is string)
            {
                sValue = (string)obj;
            }

            nGroupEach = Globals.StringToLong(sValue);
        }

        public void SetGroupEachUpdate(object obj)
        {
            nGroupEach = GetGroupEachAsInt();
            SetGroupEach(obj);
            nGroupEach = GetGroupEachAsInt();
        }

        /// <summary>
        /// Only 0 and 1 are offered, so the 100 percent stacking handled by GetWindowsChartType can
        /// only come from saved XML or code.
        /// </summary>
        static public Dictionary<string, string> GetStackedDbValueTranslation()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>()
            {
                { "Side by side", "0"},
                { "Stacked column", "1"}
            };

            return dict;
        }

        static public TypeConverter.StandardValuesCollection GetStackedChoices()
        {
            Dictionary<string, string> dict = GetStackedDbValueTranslation();
            ArrayList lstNames = new ArrayList();

            foreach (string sText in dict.Keys)
            {
                string sValue = dict[sText];

                lstNames.Add(new TreeListItem(sText, sValue));
            }

            return new TypeConverter.StandardValuesCollection(lstNames);
        }

        public int GetStackedAsInt()
        {
            return nStacked;
        }

        public string GetStackedAsString()
        {
            // Passes "Side by side" as the default text, so a number missing from the list is
            // shown as the unstacked choice.
            return Report.GetItemChoiceAsText(GetStackedChoices(), GetStackedAsInt().ToString(), "Side by side");
        }

        /// <summary>
        /// Unlike the other setters, null and objects that are neither a string nor a TreeListItem
        /// are not skipped: the string cast yields null and that null goes to Globals.StringToLong.
        /// </summary>
        public void SetStackedUpdate(object obj)
        {
            int nOldValue = nStacked;
            string sValue = obj as string;

            if (obj is TreeListItem)
            {
                TreeListItem itm = (TreeListItem)obj;
                sValue = itm.Value.ToString();
            }

            nStacked = Globals.StringToLong(sValue);

            int nNewValue = nStacked;
        }

        /// <summary>
        /// An empty or null choice is ignored, so the series column cannot be cleared through this
        /// setter; the group and value setters below follow the same rule.
        /// </summary>
        public void SetSeriesFullColumn(object obj)
        {
            string sValue = obj as string;

            if (obj is TreeListItem)
            {
                TreeListItem itm = (TreeListItem)obj;
                sValue = itm.Value.ToString();
            }

            if (String.IsNullOrEmpty(sValue) == false)
            {
                sSeriesColumn = sValue;
            }



        }

        public void SetGroupFullColumn(object obj)
        {
            string sValue = obj as string;

            if (obj is TreeListItem)
            {
                TreeListItem itm = (TreeListItem)obj;
                sValue = itm.Value.ToString();
            }

            if (String.IsNullOrEmpty(sValue) == false)
            {
                sGroupColumn = sValue;
            }



        }


        public void SetValueFullColumn(object obj)
        {
            string sValue = obj as string;

            if (obj is TreeListItem)
            {
                TreeListItem itm = (TreeListItem)obj;
                sValue = itm.Value.ToString();
            }

            if (String.IsNullOrEmpty(sValue) == false)
            {
                sValueColumn = sValue;
            }



        }


        protected void SetupValueFormat()
        {
            this.sValueFormat = "F2";
        }

        /// <summary>
        /// Renders the chart as an absolutely positioned designer block holding a PNG embedded as a
        /// data URI. The TAG-... words are left in the markup as literal tokens; this method does
        /// not substitute them. When the chart cannot be built the image source stays empty.
        /// </summary>
        public override string ObjectToHtml(DisplayObject DisplayObject, out string sError)
        {
            string sHtml;
            string sJsEvents;
            string sChartImgSrc = "";

            sError = "";

            Chart chart = BuildChart(out sHtml, out sJsEvents, out sError);

            // The second out value of BuildChart carries the query error text.
            if (String.IsNullOrEmpty(sError) == true)
                sError = sJsEvents;

            if(chart != null)
            { 
                
                // The PNG bytes are base64-encoded into the img src, so the page needs no separate
                // image request.
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    chart.SaveImage(ms, ChartImageFormat.Png);
                    byte[] bytImage = ms.ToArray();

                    sChartImgSrc = Convert.ToBase64String(bytImage);
                    sChartImgSrc = "data:image/png;base64," + sChartImgSrc;

                }
            }

            // The markup is built from scratch here, so the SQL text BuildChart placed in sHtml is
            // not part of the returned HTML.
            sHtml = "";

            sHtml += "<div class=\"searchableitem lightgrayhover\" ";
            sHtml += "style=\"position: absolute; ";
            sHtml += "left: TAG-POS-LEFT; ";
            sHtml += "top: TAG-POS-TOP; ";
            sHtml += "width: TAG-WIDTH; ";
            sHtml += "height: TAG-HEIGHT; ";
            sHtml += "color: TAG-COLOR; ";
            sHtml += "background-color: TAG-BK-COLOR; ";
            sHtml += "cursor: pointer; ";
            sHtml += "font-family: TAG-FONT-FAMILY; ";
            sHtml += "font-size: TAG-FONT-SIZE;";
            sHtml += "font-weight: TAG-FONT-WEIGHT;";
            sHtml += "text-align: TAG-TEXT-ALIGN;\"";
            // The click, double-click, right-click and drag handlers receive the element, and the
            // data attributes carry the object's guid, the report path and the drag-handle bits
            // for them to read.
            sHtml += "onclick=\"OnClickReportObject(this)\"" +
                    "ondblclick=\"OnDoubleClickReportObject(this)\"" +
                    "oncontextmenu=\"OnRightClickReportObject(this)\"" +
                    "data-guid=\"" + sGuid + "\"" +
                    "data-pathname=\"" + Report.sPathname + "\"" +
                    "data-draghandles=\"" + GetDragHandleBits().ToString() + "\"" +
                    "draggable=\"true\"ondragstart=\"OnDragStartMoveReportObject(event)\"";

            sHtml += ">";
            // Height fills the block while width is automatic, keeping the image's 3:2 aspect
            // ratio.
            sHtml += "<img src=\"" + sChartImgSrc + "\" style = \"height:100%; width:auto;\" data-guid=\"" + sGuid + "\">";
            sHtml += "</div>";

            return sHtml;
        }


        /// <summary>
        /// The chart as the program's own SimpleChart, for the report view to draw: the same
        /// query, one series a distinct series value, X from the group column (or the series
        /// column), Y the summed values.
        /// </summary>
        public SimpleChart BuildSimpleChart(ReportDisplayOptions DisplayOptions, out string sSql, out string sError, out string sBuildError)
        {
            sSql = "";
            sError = "";
            sBuildError = "";
            try
            {
                // The query's error text goes to sBuildError, while sError is kept for exceptions
                // thrown while building the chart.
                bool bSuccessfulChartQuery = Query(DisplayOptions, out sBuildError);
                if (RptRecordset != null)
                    sSql = RptRecordset.sSql;
                if (bSuccessfulChartQuery == false)
                    return null;

                DataTable dataTable = this.RptRecordset.Recordset.Tables[0];
                string sSeriesColumnName = BaseDataSet.GetActualDataTableColumn(sSeriesColumn, dataTable);
                string sGroupColumnName = BaseDataSet.GetActualDataTableColumn(sGroupColumn, dataTable);
                string sValueColumnName = BaseDataSet.GetActualDataTableColumn(sValueColumn, dataTable);
                // Without a group column the series column doubles as the X axis, as in Query.
                if (String.IsNullOrEmpty(sGroupColumnName) == true)
                    sGroupColumnName = sSeriesColumnName;

                // SimpleChartType keeps SeriesChartType's numbers; bars are drawn as columns.
                int nType = (int)GetWindowsChartType();
                // Bar kinds are shifted onto the matching column kinds: Bar 7, StackedBar 8 and
                // StackedBar100 9 each gain 10 - 7 = 3 and become Column 10, StackedColumn 11 and
                // StackedColumn100 12.
                if (nType >= (int)WindowsSeriesChartType.Bar && nType <= (int)WindowsSeriesChartType.StackedBar100)
                    nType += (int)WindowsSeriesChartType.Column - (int)WindowsSeriesChartType.Bar;
                SimpleChart Chart = new SimpleChart();
                // A number with no SimpleChartType member falls back to a column chart rather than
                // throwing.
                Chart.ChartType = Enum.IsDefined(typeof(SimpleChartType), nType) ? (SimpleChartType)nType : SimpleChartType.Column;
                Chart.AddSeriesFromTable(dataTable, sSeriesColumnName, sGroupColumnName, sValueColumnName);
                Chart.Title = sTitle ?? "";
                Chart.SubTitle = sSubTitle ?? "";
                Chart.XAxisTitle = sXAxisTitle ?? "";
                Chart.YAxisTitle = sYAxisTitle ?? "";
                // The legend is only shown when the query returned rows, matching BuildChart.
                Chart.ShowLegend = bLegend && dataTable.Rows.Count > 0;
                Chart.ShowValues = bValues;
                Chart.Enable3D = b3D;
                Chart.ValueFormat = sValueFormat;
                Chart.AxisValueFormat = sValueFormat;
                // Only day, week, month, quarter and year set a date unit; other FOREACH values
                // leave the SimpleChart default.
                switch ((RptReport.FOREACH)nGroupEach)
                {
                    case RptReport.FOREACH.DAY: Chart.DateUnit = SimpleChartDateUnit.Day; break;
                    case RptReport.FOREACH.WEEK: Chart.DateUnit = SimpleChartDateUnit.Week; break;
                    case RptReport.FOREACH.MONTH: Chart.DateUnit = SimpleChartDateUnit.Month; break;
                    case RptReport.FOREACH.QUARTER: Chart.DateUnit = SimpleChartDateUnit.Quarter; break;
                    case RptReport.FOREACH.YEAR: Chart.DateUnit = SimpleChartDateUnit.Year; break;
                }
                // Without a style the SimpleChart keeps its own font defaults; unlike BuildChart,
                // the size is not scaled up.
                if (this.Style != null)
                {
                    Chart.FontName = this.Style.sFontName;
                    Chart.FontSize = (float)this.Style.dFontSize;
                }
                this.UIChartObject = Chart;
                return Chart;
            }
            catch (Exception e)
            {
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }
            return null;
        }

        /// <summary>The chart drawn as an image, for exports (null when it cannot be built).</summary>
        public System.Drawing.Image BuildChartImage()
        {
            // Only the chart is used here; the SQL and error texts from the build are dropped, so
            // failures show up only as a null result.
            string sResultsSql, sChartBuildError, sError;
            Chart chart = BuildChart(out sResultsSql, out sChartBuildError, out sError);
            if (chart == null)
                return null;
            // The chart is saved to PNG and read back, giving a plain bitmap that no longer
            // depends on the chart control.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                chart.SaveImage(ms, ChartImageFormat.Png);
                // The Bitmap gets its own stream that is left open, because GDI+ needs the source
                // stream for the whole life of the image; the outer stream can be disposed.
                return new Bitmap(new System.IO.MemoryStream(ms.ToArray()));
            }
        }

        /// <summary>
        /// Runs Query with the report's display options and builds a chart control from its table.
        /// Returns null on a failed query (the reason in sChartBuildError) or on an exception (in
        /// sError); sResultsSql receives the chart's SQL under a "-- Chart SQL:" header line
        /// carrying the title, even when the query fails.
        /// </summary>
        private Chart BuildChart(out string sResultsSql, out string sChartBuildError, out string sError)
        {
            sResultsSql = "";
            sChartBuildError = "";
            sError = "";

            string sChartSqlHeader = "";

            try
            {
                // The query must run before anything below, since the SQL text and the data table
                // both come from the recordset it fills.
                bool bSuccessfulChartQuery = Query(Report.ReportDisplayOptions, out sChartBuildError);
                sChartSqlHeader = "-- Chart SQL: " + sTitle;

                // Adds the header and SQL only when that header is not yet in the text.
                if(sResultsSql.IndexOf(sChartSqlHeader) < 0)
                {
                    sResultsSql += "\r\n\r\n";
                    sResultsSql += sChartSqlHeader;
                    sResultsSql += "\r\n";
                    sResultsSql += RptRecordset.sSql;
                }
                
                if(bSuccessfulChartQuery == false)
                {
                    return null;
                }

                // A successful Query only ran the recordset; this line expects its result to hold
                // at least one table, and an empty result throws into the catch below.
                DataTable dataTable = this.RptRecordset.Recordset.Tables[0];

                // Maps the configured full column names to the names actually present in the
                // result table; an empty group name falls back to the series column below.
                string sSeriesColumnName = BaseDataSet.GetActualDataTableColumn(sSeriesColumn, dataTable);
                string sGroupColumnName = BaseDataSet.GetActualDataTableColumn(sGroupColumn, dataTable);
                string sValueColumnName = BaseDataSet.GetActualDataTableColumn(sValueColumn, dataTable);

                SeriesChartType sct = (SeriesChartType)GetWindowsChartType();

                // Pie charts skip splitting by series and the X axis interval, and get percentage
                // labels instead.
                bool bPie = (sct == SeriesChartType.Pie);

                if (String.IsNullOrEmpty(sGroupColumnName) == true)
                {
                    sGroupColumnName = sSeriesColumnName;
                }

                Chart chart = new Chart();


                ChartArea chartArea = new ChartArea();
                chartArea.Name = "ChartArea1";
                chart.ChartAreas.Add(chartArea);

                // Defaults apply when the item has no style; a style's point size is multiplied by
                // 4, e.g. 10 becomes 40 and the legend size 20, to suit the large image below.
                string sFontName = "Arial";
                double dFontSize = 32.0;

                if (this.Style != null)
                {
                    sFontName = this.Style.sFontName;
                    dFontSize = this.Style.dFontSize;

                    dFontSize *= 4;
                }

                double dFontSizeSmall = dFontSize * .5;

                // A fixed 1500 by 1000 pixel image; int values convert to pixel units.
                chart.Width = (Unit)(50 * 30);
                chart.Height = (Unit)(50 * 20);

                // One series is drawn per distinct value of the series column; for pie charts, or
                // when no values are found, the else branch draws a single series instead.
                var distinctSeries = BaseDataSet.GetUniqueValueListFromTable(sSeriesColumnName, dataTable);

                if (distinctSeries != null && distinctSeries.Count > 0 && bPie == false)
                {
                    foreach (Object o in distinctSeries)
                    {
                        if (o is DBNull && distinctSeries.Contains(""))
                            continue; // the empty value's series below takes the NULL rows too
                        string sThisVal = o.ToString();

                        // Quotes in the value are doubled for the DataTable filter syntax, e.g.
                        // O'Brien becomes Name ='O''Brien'.
                        string sFilter = sSeriesColumnName + @" ='" + sThisVal.Replace("'", "''") + @"'";

                        // An empty value also matches NULL rows; a DBNull value with no empty
                        // value in the list prints as an empty string too, so it lands here and
                        // the NULL rows form one series.
                        if (String.IsNullOrEmpty(sThisVal) == true)
                            sFilter += " OR " + sSeriesColumnName + " IS NULL";

                        DataRow[] drSeries = dataTable.Select(sFilter);

                        // Series names cannot be empty, so the empty or NULL value's series is
                        // named "[None]".
                        string sText = sThisVal;
                        if (String.IsNullOrEmpty(sText) == true)
                            sText = "[None]";

                        Series series1 = new Series();
                        series1.ChartArea = "ChartArea1";
                        series1.Name = sText;
                        series1.ChartType = sct;

                        // Binds only this series' rows, with the group column as X and the summed
                        // value as Y.
                        series1.Points.DataBind(drSeries, sGroupColumnName, sValueColumnName, "");

                        series1.IsValueShownAsLabel = bValues;
                        series1.LabelFormat = this.sValueFormat;

                        series1.XValueMember = sGroupColumnName;
                        series1.YValueMembers = sValueColumnName;

                        // The size is cut to a whole number before use, e.g. 8.3 × 4 = 33.2 draws
                        // at 33.
                        series1.Font = new Font(sFontName, (float)(int)dFontSize);

                        chart.Series.Add(series1);
                    }
                }
                else
                {
                    // Used for pie charts and for tables without series values; all rows go into
                    // one series named "Series1".
                    Series series1 = new Series();
                    series1.ChartArea = "ChartArea1";
                    series1.Name = "Series1";
                    series1.Font = new Font(sFontName, (float)(int)dFontSize);
                    series1.ChartType = sct;

                    if (dataTable.Rows.Count > 0)
                    {
                        series1.Points.DataBind(dataTable.Rows, sGroupColumnName, sValueColumnName, "");
                    }
                    else
                    {
                        // With no rows a single point at 0,0 labelled "No data" keeps the chart
                        // drawable instead of empty.
                        series1.Points.Add(new DataPoint(0.0, 0.0));
                        series1.AxisLabel = "No data";
                    }

                    if (bPie == true)
                    {
                        foreach (DataPoint pnt in series1.Points)
                        {
                            // Chart label keywords: each slice shows its X value and its share as
                            // a whole-number percentage.
                            pnt.Label = "#VALX  (#PERCENT{P0})"; ;
                        }
                    }


                    chart.Series.Add(series1);
                }


                // Stops the Y axis from shrinking or wrapping its labels to fit.
                chartArea.AxisY.IsLabelAutoFit = false;

                chartArea.Area3DStyle.Enable3D = b3D;
                chart.BackColor = System.Drawing.Color.Transparent;

                // Default legends are removed so that a legend appears only through the check
                // below.
                chart.Legends.Clear();

                chart.ChartAreas[0].AxisX.Title = sXAxisTitle;
                chart.ChartAreas[0].AxisY.Title = sYAxisTitle;

                if(bPie == false)
                { 
                    // Ties the X axis step to the chosen date unit, and an interval of 1 labels
                    // every unit, e.g. every month when grouping by month.
                    chart.ChartAreas[0].AxisX.IntervalType = (DateTimeIntervalType)Report.ForEachToDateTimeIntervalType((RptReport.FOREACH)this.nGroupEach);
                    chart.ChartAreas[0].AxisX.Interval = 1;
                }
                // https://stackoverflow.com/questions/16827354/chartarea-axisx-how-to-achieve-more-detail-in-the-x-axis-labels/16827391#16827391
                chart.ChartAreas[0].AxisX.LabelStyle.Angle = -45;

                chart.ChartAreas[0].BorderColor = System.Drawing.Color.LightGray;

                chart.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.LightGray;
                chart.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.LightGray;

                // Formats Y axis labels the same way as value labels, e.g. "F2" shows 1234.5 as
                // 1234.50.
                chart.ChartAreas[0].AxisY.LabelStyle.Format = sValueFormat;


                // A legend is added only when requested and there is data, matching the "No data"
                // placeholder case which has nothing to list.
                if (bLegend == true && dataTable.Rows.Count > 0)
                {
                        Legend y_legend = new Legend();
                        y_legend.Font = new Font(sFontName, (float)(int)dFontSizeSmall);
                        chart.Legends.Add(y_legend);
                }

                if (String.IsNullOrEmpty(sTitle) == false)
                {
                    // www.csharp-examples.net/setting-chart-title/

                    Title title = chart.Titles.Add("Title");

                    // Title text comes from sTitle; the "Title" and "SubTitle" strings passed to
                    // Add are the titles' names.
                    if (title != null)
                    {
                        title.Text = sTitle;

                    }
                }

                if (String.IsNullOrEmpty(sSubTitle) == false)
                {
                    //www.csharp-examples.net/setting-chart-title/

                    Title title = chart.Titles.Add("SubTitle");

                    if (title != null)
                    {
                        title.Text = sSubTitle;
                    }

                }

                // Keeps this chart as the latest built UI object; BuildSimpleChart stores its
                // SimpleChart in the same field, so the field holds whichever build ran last.
                this.UIChartObject = chart;

                return chart;
            }
            catch(Exception e)
            {
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }

            return null;
        }

        /// <summary>
        /// Returns the current value for a designer property name; these names must match
        /// SetPropertyObjectValue and GetPropertyComboBoxListChoices, and unknown names fall
        /// through to the base class.
        /// </summary>
        public override object GetPropertyObjectValue(string sProperty)
        {
            switch (sProperty)
            {
                case "Chart type":
                    {
                        var sTemp = GetChartTypeAsString();
                        int nTemp = GetChartTypeAsInt();

                        // Choice-based properties return a TreeListItem of display text and stored
                        // number, so the designer can show the name and hand the number back to
                        // the setter.
                        return new TreeListItem(sTemp, nTemp.ToString());
                    };

                case "3D": return b3D;
                case "Show legend": return bLegend;
                case "Show value labels": return bValues;
                case "Filter subreport SQL": return new MultilineTextProperty(sSubreportSQL);

                case "Series column":
                    return new TreeListItem(sSeriesColumn, sSeriesColumn);

                case "Group column":
                    return new TreeListItem(sGroupColumn, sGroupColumn);

                case "Value column":
                    return new TreeListItem(sValueColumn, sValueColumn);

                case "Chart title": return sTitle;
                case "Chart subtitle": return sSubTitle;

                case "X Axis": return sXAxisTitle;
                case "Y Axis": return sYAxisTitle;

                case "Series each":
                    {
                        var sTemp = GetSeriesEachAsString();
                        int nTemp = GetSeriesEachAsInt();

                        return new TreeListItem(sTemp, nTemp.ToString());
                    };

                case "Group each":
                    {
                        var sTemp = GetGroupEachAsString();
                        int nTemp = GetGroupEachAsInt();

                        return new TreeListItem(sTemp, nTemp.ToString());
                    };

                case "Table joins":
                    return new MultilineTextProperty(RptReport.JoinsToString(Joins));

                case "Stacked":
                    {
                        var sTemp = GetStackedAsString();
                        int nTemp = GetStackedAsInt();

                        return new TreeListItem(sTemp, nTemp.ToString());
                    };

                default: break;
            }
            return base.GetPropertyObjectValue(sProperty);
        }

        /// <summary>
        /// Stores a designer edit by property name, routing choice properties through their setters
        /// so TreeListItems and strings are both accepted.
        /// </summary>
        public override void SetPropertyObjectValue(string sProperty, object obj)
        {
            string sTemp = obj as string;
            double fTemp = Globals.StringToDouble(sTemp);
            if (obj is Double)
            {
                fTemp = (double)obj;
            }

            switch (sProperty)
            {

                case "Chart type":
                    this.SetChartType(obj);
                    break;

                case "3D":
                    b3D = Globals.StringToBool(obj);
                    break;

                case "Show legend":
                    bLegend = Globals.StringToBool(obj);
                    break;

                case "Show value labels":
                    bValues = Globals.StringToBool(obj);
                    break;

                case "Filter subreport SQL":
                    // A non-string value becomes null here; Save writes such nulls as empty
                    // elements, and the text properties below behave the same way.
                    sSubreportSQL = obj as string;
                    break;

                case "Series column":
                    this.SetSeriesFullColumn(obj);
                    break;

                case "Group column":
                    this.SetGroupFullColumn(obj);
                    break;

                case "Value column":
                    this.SetValueFullColumn(obj);
                    break;

                case "Chart title":
                    sTitle = obj as string;
                    break;

                case "Chart subtitle":
                    sSubTitle = obj as string;
                    break;

                case "X Axis":
                    sXAxisTitle = obj as string;
                    break;

                case "Y Axis":
                    sYAxisTitle = obj as string;
                    break;

                case "Series each":
                    this.SetSeriesEachUpdate(obj);
                    break;

                case "Group each":
                    this.SetGroupEachUpdate(obj);
                    break;

                case "Table joins":
                    // Joins are replaced with a new list parsed from the edited text, which the
                    // next Query shares with the subreport.
                    this.Joins = RptReport.StringToJoins(obj as string);
                    break;

                case "Stacked":
                    this.SetStackedUpdate(obj);
                    break;

                default: base.SetPropertyObjectValue(sProperty, obj); break;
            }
        }

        /// <summary>
        /// Column properties list the report's database columns, chart type and stacking use this
        /// class's lists, and both FOREACH properties share the report's date-unit list.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sProperty)
            {

                case "Series column":
                    return Report.GetDatabaseColumnChoices();

                case "Group column":
                    return Report.GetDatabaseColumnChoices();

                case "Value column":
                    return Report.GetDatabaseColumnChoices();

                case "Chart type":
                    return GetChartTypeChoices();

                case "Stacked":
                    return GetStackedChoices();

                case "Series each":
                case "Group each":
                    return RptReport.GetEachChoices();

                default: break;
            }
            return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// Reads the chart settings after the base object's own; a failed base load stops here with
        /// false. An exception appends its message to sError and returns false.
        /// </summary>
        public override Boolean Load(XElement XElement, ref string sError)
        {
            if (base.Load(XElement, ref sError) == false)
                return false;

            try
            {
                // Element names must match those written by Save; the boolean reads pass false,
                // and the numbers are stored as read, with no range check.
                RptReport.GetXlmValue(XElement, "CHARTTYPE", out nChartType);
                RptReport.GetXlmValue(XElement, "THREED", false, out b3D);
                RptReport.GetXlmValue(XElement, "LEGEND", false, out bLegend);
                RptReport.GetXlmValue(XElement, "VALUES", false, out bValues);
                RptReport.GetXlmValue(XElement, "STACKED", out nStacked);

                RptReport.GetXlmValue(XElement, "SERIESCOLM", out sSeriesColumn);
                RptReport.GetXlmValue(XElement, "GROUPCOLM", out sGroupColumn);
                RptReport.GetXlmValue(XElement, "VALUECOLM", out sValueColumn);

                RptReport.GetXlmValue(XElement, "SQLSUB", out sSubreportSQL);

                RptReport.GetXlmValue(XElement, "TITLE", out sTitle);
                RptReport.GetXlmValue(XElement, "SUBTITLE", out sSubTitle);

                RptReport.GetXlmValue(XElement, "XAXISTITLE", out sXAxisTitle);
                RptReport.GetXlmValue(XElement, "YAXISTITLE", out sYAxisTitle);

                RptReport.GetXlmValue(XElement, "SERIESEVERY", out nSeriesEach);
                RptReport.GetXlmValue(XElement, "GROUPEVERY", out nGroupEach);


                // Joins come from the JOINS child element and are loaded into this chart's own
                // list.
                var JoinElements = XElement.Element("JOINS");
                Report.LoadJoins(JoinElements, ref Joins, ref sError);

                return true;
            }
            catch (Exception e)
            {
                sError = sError + e.Message;
            }
            return false;
        }

        /// <summary>
        /// Writes the chart settings under an OBJCHART element, using the names that Load reads;
        /// null strings are written as empty text.
        /// </summary>
        public override XElement Save()
        {
            XElement val;

            val = new XElement("OBJCHART");

            // Chart type, stacking and both date units are saved as raw numbers, which is why the
            // enum order must stay fixed.
            val.Add(new XElement("CHARTTYPE", nChartType));
            val.Add(new XElement("THREED", b3D));
            val.Add(new XElement("LEGEND", bLegend));
            val.Add(new XElement("VALUES", bValues));
            val.Add(new XElement("STACKED", nStacked));

            val.Add(new XElement("SERIESCOLM", sSeriesColumn != null ? sSeriesColumn : ""));
            val.Add(new XElement("GROUPCOLM", sGroupColumn != null ? sGroupColumn : ""));
            val.Add(new XElement("VALUECOLM", sValueColumn != null ? sValueColumn : ""));
            val.Add(new XElement("SQLSUB", sSubreportSQL != null ? sSubreportSQL : ""));

            val.Add(new XElement("TITLE", sTitle != null ? sTitle : ""));
            val.Add(new XElement("SUBTITLE", sSubTitle != null ? sSubTitle : ""));

            val.Add(new XElement("XAXISTITLE", sXAxisTitle != null ? sXAxisTitle : ""));
            val.Add(new XElement("YAXISTITLE", sYAxisTitle != null ? sYAxisTitle : ""));

            val.Add(new XElement("SERIESEVERY", nSeriesEach));
            val.Add(new XElement("GROUPEVERY", nGroupEach));


            var JoinElements = Report.BuildJoinsElements(Joins);
            val.Add(JoinElements);

            // The base object's elements are appended after the chart's own, inside the same
            // element.
            base.AddElements(val);

            return val;
        }


    }
}
