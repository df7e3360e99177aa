/*
 * Keeps the settings of one chart on a report page, turns them into a grouped and summed query,
 * and draws the result as a PNG chart image for the page's HTML view. Query builds a one-section
 * subreport with fields for the group, series and value columns. It hands that subreport to a
 * fresh RptRecordset, which runs the query. BuildChart calls Query, splits the first result table
 * into one chart series per distinct series value, and styles the axes, legend and titles.
 * ObjectToHtml calls BuildChart and embeds the image as a base64 data URI. The property-grid
 * accessors and the XML Load/Save pair read and write the same fields under matching names and
 * tags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web.UI.DataVisualization.Charting;
using System.Xml.Linq;
using cysafen;

namespace rptdata
{
    /// <summary>
    /// Report object that draws a chart. Its query is rebuilt on every render, and the last result
    /// is kept in RptRecordset until the next call to Query.
    /// </summary>
    public class RptChart : RptObject
    {
        private ArrayList SeriesDataArray;          // Class data
        private ArrayList GroupDataArray;
        private ArrayList ValueDataArray;

        /// <summary>
        /// These numbers are stored in nChartType, written to the CHARTTYPE XML tag and used as
        /// choice codes, so existing members must keep their values.
        /// </summary>
        public enum CHARTTYPE                      // As defined in reports database
        {
            CHARTTYPE_NONE = 0,
            CHARTTYPE_AREA = 1,
            CHARTTYPE_BAR = 2,
            CHARTTYPE_BUBBLE = 3,
            CHARTTYPE_CANDLESTICK = 4,
            CHARTTYPE_CONTOUR = 5,
            CHARTTYPE_CUBE = 6,
            CHARTTYPE_CURVE = 7,
            CHARTTYPE_CURVEAREA = 8,
            CHARTTYPE_GANTT = 9,
            CHARTTYPE_HILOWCLOSE = 10,
            CHARTTYPE_LINES = 11,
            CHARTTYPE_OPENHILOCLOSE = 12,
            CHARTTYPE_PARETO = 13,
            CHARTTYPE_PIE = 14,
            CHARTTYPE_DOUGHNUT = 15,
            CHARTTYPE_PYRAMID = 16,
            CHARTTYPE_RADAR = 17,
            CHARTTYPE_SCATTER = 18,
            CHARTTYPE_STEP = 19,
            CHARTTYPE_SURFACE = 20
        };

        /// <summary>
        /// BuildChart casts a member of this enum straight to the charting library's
        /// SeriesChartType by its integer value, so the members must stay in the same order as that
        /// library enum.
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
        /// Holds a CHARTTYPE code as a plain int. GetWindowsChartType maps any code it does not
        /// recognise to a column chart.
        /// </summary>
        public int nChartType = (int)CHARTTYPE.CHARTTYPE_NONE;
        public bool b3D = false;
        public bool bLegend = false;
        public bool bValues = false;
        /// <summary>
        /// 0 is side by side, 1 is stacked and 2 is 100% stacked. Only bar and area charts look at
        /// this value.
        /// </summary>
        public int nStacked = (int)0;
        /// <summary>
        /// Always built from bFmtCurrency and iDecPoints, and the setter keeps nothing. For
        /// example, currency with 2 decimals gives "c2", and otherwise 2 decimals gives "F2". It is
        /// used for the point labels and the Y axis labels.
        /// </summary>
        public string sValueFormat {

            get
            {
                return bFmtCurrency ? "c" + iDecPoints.ToString() : "F" + iDecPoints.ToString();
            }

            set
            {
            }
        }

        /// <summary>
        /// Column names may be written in the form table.column. Query splits off the column part
        /// for XValueMember and YValueMembers, but passes the full names to the subreport fields.
        /// </summary>
        public string sSeriesColumn = "";
        public string sGroupColumn = "";
        public string sValueColumn = "";
        public string sTitle = "";
        public string sSubTitle = "";
        public string sXAxisTitle = "";
        public string sYAxisTitle = "";

        /// <summary>
        /// Cast to RptReport.FOREACH. In Query, a non-zero nGroupEach adds a group-by on the group
        /// column, or on the series column when there is no group column. BuildChart also uses it
        /// to pick the X axis interval type.
        /// </summary>
        public int nSeriesEach = 0;
        public int nGroupEach = 0;
        /// <summary>
        /// Text that Query passes to the recordset as sAddToWhere, which narrows the chart's rows.
        /// </summary>
        public string sSubreportSQL = "";
        /// <summary>
        /// Query assigns this same list instance to the subreport, so edits made through either one
        /// show in both.
        /// </summary>
        public List<RptJoin> Joins = new List<RptJoin>();
        /// <summary>
        /// Replaced with a new report on each successful pass through Query. The one made in the
        /// constructor is only a placeholder.
        /// </summary>
        public RptReport ChartSubreport = null;
        /// <summary>
        /// Replaced on each Query. BuildChart reads the first table of its Recordset after a
        /// successful query.
        /// </summary>
        public RptRecordset RptRecordset = new RptRecordset();

        /// <summary>
        /// Set by Query to the column part of the group column, or of the series column when there
        /// is no group column.
        /// </summary>
        public string XValueMember = "";
        public string YValueMembers = "";
        /// <summary>
        /// Set only when BuildChart finishes without an exception.
        /// </summary>
        public object UIChartObject = null;        // The chart last built, casted as an object.

        //----------------------------------------------
        // RptChart::RptChart 
        //----------------------------------------------
        public RptChart(GlobalVars gv) : base(gv)
        {

            // Additional report definitions needed for the chart.
            ChartSubreport = new RptReport(gv);
        }

        //----------------------------------------------
        // RptChart::GetDesignText 
        //----------------------------------------------
        public override string GetDesignText()
        {
            // Picks a label by first match: the chart title, then the chart-type text, then the
            // series column name.
            string sTitle = this.sTitle;
            if (string.IsNullOrEmpty(sTitle)) sTitle = GetChartTypeAsString();
            if (string.IsNullOrEmpty(sTitle)) sTitle = sSeriesColumn;
            return "CHART: " + sTitle;
        }
        //----------------------------------------------
        // RptChart::ToString 
        //----------------------------------------------
        public override string ToString()
        {
            string s = "";
            // For a bar chart filtered by Region='West', this gives "2,Region='West'".
            s = nChartType.ToString() + "," + sSubreportSQL;
            return s;
        }

        //----------------------------------------------
        // RptChart::Query 
        //----------------------------------------------
        public bool Query(ReportDisplayOptions DisplayOptions, out String sError)
        {
            // Returns true only when the query ran without throwing. If the series or value column
            // is missing, it returns false and leaves sError empty. On an exception, sError holds
            // the message and the stack trace.
            bool bResult = false;
            sError = "";

            try
            {

                // Users MUST define a series and a value
                if (string.IsNullOrEmpty(sSeriesColumn)) return false;
                // The field blocks below test these same columns again. Because of these two
                // guards, the series block and the value block always run.
                if (string.IsNullOrEmpty(sValueColumn)) return false;


                //  Create a subreport for this chart and copy in a bunch of report settings
                this.ChartSubreport = new RptReport(this.Report.GlobalVars);
                // Builds a fresh subreport on every call, so fields from an earlier call never
                // pile up. It copies the connection string and the caller's display options.
                this.ChartSubreport.sSQLConnect = this.Report.sSQLConnect;
                this.ChartSubreport.ReportDisplayOptions = DisplayOptions;

                // Create a section
                string sTable = "[NOTABLE]";      // First we have to isolate these just in case they are dotted.
                string sGroupCol = "[NOCOLUMN]";
                string sValueCol = "[NOCOLUMN]";
                // The same sTable variable receives the table part from both splits, so after the
                // second call it holds the value column's table. Only the column parts are kept.
                if (!string.IsNullOrEmpty(sGroupColumn)) cysafen.BaseDataSet.SplitTableAndColumn(sGroupColumn, ref sTable, ref sGroupCol); else cysafen.BaseDataSet.SplitTableAndColumn(sSeriesColumn, ref sTable, ref sGroupCol);
                cysafen.BaseDataSet.SplitTableAndColumn(sValueColumn, ref sTable, ref sValueCol);
                // These bare column names become the chart's X and Y members. With no group
                // column, the series column is used for X.
                XValueMember = sGroupCol;
                YValueMembers = sValueCol;

                // Add a single section to the report for this chart
                RptSection SubreportSection = new RptSection(this.Report.GlobalVars);
                // The section belongs to the subreport, not to the report that holds this chart.
                SubreportSection.Report = this.ChartSubreport;

                // This is to build something to query, the value of the section here isn't important.
                string scolumn = !string.IsNullOrEmpty(sGroupColumn) ? sGroupColumn : sSeriesColumn;
                // The section only needs some real column so that there is something to query.
                SubreportSection.sFullColumn = scolumn;
                this.ChartSubreport.Sections.Add(SubreportSection);

                // Pass the report any joins
                this.ChartSubreport.Joins = this.Joins;

                // Create a new query group for this chart
                this.RptRecordset = new RptRecordset();
                // The new recordset is tied to the subreport, and it gets the GlobalVars of the
                // outer report.
                this.RptRecordset.Report = this.ChartSubreport;
                this.RptRecordset.Report.GlobalVars = this.Report.GlobalVars;

                // Add the group by column
                if (!string.IsNullOrEmpty(sGroupColumn))         // If there's a group by column then create a field for it and add to the report
                {
                    // Each field is added both to the report's Items and to the section's Items.
                    RptField tField = new RptField(this.Report.GlobalVars);
                    tField.Report = this.ChartSubreport;
                    tField.sFullColumn = sGroupColumn;
                    this.ChartSubreport.Items.Add(tField);
                    SubreportSection.Items.Add(tField);

                    // Groupby
                    if (this.nGroupEach != 0)
                    {
                        // Adds the group-by only when a group-each interval is chosen. Otherwise
                        // the group column is selected and the grouping is left to the recordset.
                        this.RptRecordset.AddGroupByColumn(sGroupColumn, (RptReport.FOREACH)nGroupEach);
                    }
                }

                // series by column
                if (!string.IsNullOrEmpty(sSeriesColumn))            // If there's a series column then create a field for it and add to the report
                {
                    RptField tField = new RptField(this.Report.GlobalVars);
                    tField.Report = this.ChartSubreport;
                    tField.sFullColumn = sSeriesColumn;
                    this.ChartSubreport.Items.Add(tField);
                    SubreportSection.Items.Add(tField);

                    // Groupby
                    if (this.nGroupEach != 0 && string.IsNullOrEmpty(sGroupColumn))
                        this.RptRecordset.AddGroupByColumn(sSeriesColumn, (RptReport.FOREACH)nGroupEach);
                }

                // value to sum
                if (!string.IsNullOrEmpty(sValueColumn))           // If there's a value column then create a field for it and add to the report
                {
                    RptField tField = new RptField(this.Report.GlobalVars);
                    tField.Report = this.ChartSubreport;
                    tField.sFullColumn = sValueColumn;
                    this.ChartSubreport.Items.Add(tField);
                    SubreportSection.Items.Add(tField);

                    // Add sum to query
                    this.RptRecordset.AddSumColumn(sValueColumn);
                }


                // Pass the report a filter
                this.RptRecordset.sAddToWhere = this.sSubreportSQL;

                // Query
                this.RptRecordset.Query();
                // Gives the result a fixed name, and renames the first table to match when there
                // is one.
                this.RptRecordset.Recordset.sDbTable = "RPTCHARTTABLE";
                if (this.RptRecordset.Recordset.Tables != null && this.RptRecordset.Recordset.Tables.Count > 0) this.RptRecordset.Recordset.Tables[0].TableName = this.RptRecordset.Recordset.sDbTable;


                // Reached only when the query ran without an exception. An empty result set still
                // counts as success here.
                bResult = true;
            }

            catch (Exception e)
            {
                // Keeps the stack trace in the error text. bResult stays false, so the caller sees
                // a failure.
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }

            return bResult;
        }

        //----------------------------------------------
        // Must have:
        //      nChartType (see enum above)
        //      nStacked
        //
        //----------------------------------------------
        public WindowsSeriesChartType GetWindowsChartType()
        {
            // This function receives the CHARTTYPE, nStacked, and other settings and returns the correct windows enum type

            if (nChartType == (int)CHARTTYPE.CHARTTYPE_BAR)
            {
                // Bar and area charts pick a variant from nStacked. For example, a bar chart with
                // nStacked 1 gives StackedColumn, and an area chart with nStacked 2 gives
                // StackedArea100. Any other nStacked falls through to the plain mapping below.
                if (nStacked == (int)0) return WindowsSeriesChartType.Column;
                if (nStacked == (int)1) return WindowsSeriesChartType.StackedColumn;
                if (nStacked == (int)2) return WindowsSeriesChartType.StackedColumn100;
            }

            if (nChartType == (int)CHARTTYPE.CHARTTYPE_AREA)
            {
                if (nStacked == (int)0) return WindowsSeriesChartType.Area;
                if (nStacked == (int)1) return WindowsSeriesChartType.StackedArea;
                if (nStacked == (int)2) return WindowsSeriesChartType.StackedArea100;
            }


            // No stacking, return what we can
            switch ((CHARTTYPE)nChartType)
            {
                // Chart types that have no matching library type here (contour, cube, curve,
                // gantt, scatter, surface and others) are drawn as columns.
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
            }
            // Reached only when nChartType is not a CHARTTYPE value, such as 99.
            return WindowsSeriesChartType.Column;
        }
        //----------------------------------------------
        // RptChart::GetChartTypeAsString 
        //----------------------------------------------
        public string GetChartTypeAsString()
        {
            // Looks up the current code among the offered choices. A code that is not offered,
            // such as 5 for contour, shows as "Unknown".
            return Report.GetItemChoiceAsText(RptChart.GetChartTypeChoices(), GetChartTypeAsInt().ToString(), "Unknown");
        }
        //----------------------------------------------
        // RptChart::GetChartTypeAsInt 
        //----------------------------------------------
        public int GetChartTypeAsInt()
        {
            return nChartType;
        }

        //----------------------------------------------
        // RptChart::SetChartType 
        //----------------------------------------------
        public void SetChartType(object obj)
        {
            // obj can come in form of:
            //          TreeListItem
            //          string

            if (obj == null) return;
            // The current code is the default, so an object that is neither a TreeListItem nor a
            // string sets the same code again. A null object returns before anything changes.
            string sValue = GetChartTypeAsInt().ToString("d");           // Assume the current one first
            // A TreeListItem carries its code in Value. Its display text is ignored.
            if (obj is TreeListItem) sValue = ((object)((TreeListItem)obj).Value).ToString();
            else if (obj is string) sValue = (string)obj;
            // Globals.StringToLong turns the text, for example "14", into the stored code.
            nChartType = Globals.StringToLong(sValue);
        }
        //----------------------------------------------
        // RptChart::SetChartTypeUpdate 
        //----------------------------------------------
        public void SetChartTypeUpdate(object obj)
        {
            // obj can come in form of:
            //          TreeListItem
            //          string

            // Find out what the current one is.
            int nOldValue = GetChartTypeAsInt();

            // Set it to the new one
            SetChartType(obj);

            // Now see if there's a change
            int nNewValue = GetChartTypeAsInt();
            if (nOldValue == nNewValue)
            {
                // No change
            }
        }

        //----------------------------------------------
        // RptChart::GetChartTypeDbValueTranslation 
        //----------------------------------------------
        public static Dictionary<string, string> GetChartTypeDbValueTranslation()
        {
            // Maps display names to code strings. Only these ten chart types are offered to users.
            // Other codes can still be loaded from XML and are mapped in GetWindowsChartType.
            Dictionary<string, string> GroupDictionary = new Dictionary<string, string>();
            GroupDictionary.Add("Area", ((int)CHARTTYPE.CHARTTYPE_AREA).ToString());
            GroupDictionary.Add("Bar", ((int)CHARTTYPE.CHARTTYPE_BAR).ToString());
            GroupDictionary.Add("Bubble", ((int)CHARTTYPE.CHARTTYPE_BUBBLE).ToString());
            GroupDictionary.Add("Candlestick", ((int)CHARTTYPE.CHARTTYPE_CANDLESTICK).ToString());
            GroupDictionary.Add("Line", ((int)CHARTTYPE.CHARTTYPE_LINES).ToString());
            GroupDictionary.Add("Pie", ((int)CHARTTYPE.CHARTTYPE_PIE).ToString());
            GroupDictionary.Add("Doughnut", ((int)CHARTTYPE.CHARTTYPE_DOUGHNUT).ToString());
            GroupDictionary.Add("Pyramid", ((int)CHARTTYPE.CHARTTYPE_PYRAMID).ToString());
            GroupDictionary.Add("Radar", ((int)CHARTTYPE.CHARTTYPE_RADAR).ToString());
            GroupDictionary.Add("Step", ((int)CHARTTYPE.CHARTTYPE_STEP).ToString());
            return GroupDictionary;
        }

        //----------------------------------------------
        // RptChart::GetChartTypeChoices 
        //----------------------------------------------
        public static TypeConverter.StandardValuesCollection GetChartTypeChoices()
        {
            // Wraps each name and code as a TreeListItem, with the name as the text and the code
            // as the value, for the property grid's dropdown.
            Dictionary<string, string> dic = GetChartTypeDbValueTranslation();
            ArrayList arrayList = new ArrayList();

            foreach (string key in dic.Keys)
            {
                string value = dic[key];
                arrayList.Add(new TreeListItem(key, value));
            }
            TypeConverter.StandardValuesCollection StandardValues = new TypeConverter.StandardValuesCollection(arrayList);
            return StandardValues;
        }

        //----------------------------------------------
        // RptChart::GetSeriesEachAsString 
        //----------------------------------------------
        public string GetSeriesEachAsString()
        {
            // Uses the shared each-choices of RptReport, so series and group intervals offer the
            // same list.
            return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetSeriesEachAsInt().ToString(), "Unknown");
        }
        //----------------------------------------------
        // RptChart::GetSeriesEachAsInt 
        //----------------------------------------------
        public int GetSeriesEachAsInt()
        {
            return nSeriesEach;
        }

        //----------------------------------------------
        // RptChart::SetSeriesEach 
        //----------------------------------------------
        public void SetSeriesEach(object obj)
        {
            // obj can come in form of:
            //          TreeListItem
            //          string

            if (obj == null) return;
            // Follows the same steps as SetChartType: null returns, a TreeListItem gives its
            // Value, a string is used as it is, and anything else keeps the current value.
            string sValue = GetSeriesEachAsInt().ToString("d");           // Assume the current one first
            if (obj is TreeListItem) sValue = ((object)((TreeListItem)obj).Value).ToString();
            else if (obj is string) sValue = (string)obj;
            nSeriesEach = Globals.StringToLong(sValue);
        }
        //----------------------------------------------
        // RptChart::SetSeriesEachUpdate 
        //----------------------------------------------
        public void SetSeriesEachUpdate(object obj)
        {
            // obj can come in form of:
            //          TreeListItem
            //          string

            // Find out what the current one is.
            int nOldValue = GetSeriesEachAsInt();

            // Set it to the new one
            SetSeriesEach(obj);

            // Now see if there's a change
            int nNewValue = GetSeriesEachAsInt();
            if (nOldValue == nNewValue)
            {
                // No change
            }
        }

        //----------------------------------------------
        // RptChart::GetGroupEachAsString 
        //----------------------------------------------
        public string GetGroupEachAsString()
        {
            return Report.GetItemChoiceAsText(RptReport.GetEachChoices(), GetGroupEachAsInt().ToString(), "Unknown");
        }
        //----------------------------------------------
        // RptChart::GetGroupEachAsInt 
        //----------------------------------------------
        public int GetGroupEachAsInt()
        {
            return nGroupEach;
        }

        //----------------------------------------------
        // RptChart::SetGroupEach 
        //----------------------------------------------
        public void SetGroupEach(object obj)
        {
            // obj can come in form of:
            //          TreeListItem
            //          string

            if (obj == null) return;
            // Same parsing steps as SetSeriesEach, but stores into nGroupEach, which drives both
            // grouping and the X axis interval.
            string sValue = GetGroupEachAsInt().ToString("d");           // Assume the current one first
            if (obj is TreeListItem) sValue = ((object)((TreeListItem)obj).Value).ToString();
            else if (obj is string) sValue = (string)obj;
            nGroupEach = Globals.StringToLong(sValue);
        }
        //----------------------------------------------
        // RptChart::SetGroupEachUpdate 
        //----------------------------------------------
        public void SetGroupEachUpdate(object obj)
        {
            // obj can come in form of:
            //          TreeListItem
            //          string

            // Find out what the current one is.
            int nOldValue = GetGroupEachAsInt();

            // Set it to the new one
            SetGroupEach(obj);

            // Now see if there's a change
            int nNewValue = GetGroupEachAsInt();
            if (nOldValue == nNewValue)
            {
                // No change
            }
        }

        //----------------------------------------------
        // RptChart::GetStackedDbValueTranslation 
        //----------------------------------------------
        public static Dictionary<string, string> GetStackedDbValueTranslation()
        {
            // 0=s/s; 1=stacked; 2=100%
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Only 0 and 1 are offered. A stored 2 still maps to a 100% variant in
            // GetWindowsChartType, but GetStackedAsString shows it as "Side by side".
            dic.Add("Side by side", "0");
            dic.Add("Stacked column", "1");
            return dic;
        }

        //----------------------------------------------
        // RptChart::GetStackedChoices 
        //----------------------------------------------
        public static TypeConverter.StandardValuesCollection GetStackedChoices()
        {
            // Builds TreeListItem choices in the same way as GetChartTypeChoices.
            Dictionary<string, string> dic = GetStackedDbValueTranslation();
            ArrayList arrayList = new ArrayList();

            foreach (string key in dic.Keys)
            {
                string value = dic[key];
                arrayList.Add(new TreeListItem(key, value));
            }
            TypeConverter.StandardValuesCollection StandardValues = new TypeConverter.StandardValuesCollection(arrayList);
            return StandardValues;
        }

        //----------------------------------------------
        // RptChart::GetStackedAsInt 
        //----------------------------------------------
        public int GetStackedAsInt()
        {
            return nStacked;
        }

        //----------------------------------------------
        // RptChart::GetStackedAsString 
        //----------------------------------------------
        public string GetStackedAsString()
        {
            // Uses "Side by side" instead of "Unknown" when the code is not among the offered
            // choices.
            return Report.GetItemChoiceAsText(RptChart.GetStackedChoices(), GetStackedAsInt().ToString(), "Side by side");
        }

        //----------------------------------------------
        // RptChart::SetStackedUpdate 
        //----------------------------------------------
        public void SetStackedUpdate(object obj)
        {
            // Unlike the other setters, this one has no null check. The parsed result is always
            // assigned, even when obj is neither a string nor a TreeListItem.
            int nOldValue = nStacked;
            string sValue = obj as string;
            if (obj is TreeListItem) sValue = ((object)((TreeListItem)obj).Value).ToString();
            nStacked = Globals.StringToLong(sValue);
            if (nOldValue == nStacked)
            {
                // Nothing to do
            }
        }

        //----------------------------------------------
        // RptChart::SetSeriesFullColumn 
        //---------------------------------------------- 
        public void SetSeriesFullColumn(object obj)
        {
            // A null or empty value leaves the series column as it was, so this setter cannot
            // clear it.
            string sValue = obj as string;
            if (obj is TreeListItem) sValue = ((object)((TreeListItem)obj).Value).ToString();
            if (!string.IsNullOrEmpty(sValue)) sSeriesColumn = sValue;
        }

        //----------------------------------------------
        // RptChart::SetGroupFullColumn 
        //---------------------------------------------- 
        public void SetGroupFullColumn(object obj)
        {
            // Same steps as SetSeriesFullColumn. An empty value keeps the current group column.
            string sValue = obj as string;
            if (obj is TreeListItem) sValue = ((object)((TreeListItem)obj).Value).ToString();
            if (!string.IsNullOrEmpty(sValue)) sGroupColumn = sValue;
        }

        //----------------------------------------------
        // RptChart::SetValueFullColumn 
        //---------------------------------------------- 
        public void SetValueFullColumn(object obj)
        {
            // Same steps again. An empty value keeps the current value column.
            string sValue = obj as string;
            if (obj is TreeListItem) sValue = ((object)((TreeListItem)obj).Value).ToString();
            if (!string.IsNullOrEmpty(sValue)) sValueColumn = sValue;
        }

        protected void SetupValueFormat()
        {
            sValueFormat = "F2";
        }


        // Converts the object to an HTML string that can be used in a UI display.
        public override string ObjectToHtml(DisplayObject DisplayObject, out string sError)
        {
            // Builds the markup for the page view. When the chart can't be built, the markup is
            // still returned, with an empty image source and the error in sError.
            string sResultsSql = "";
            string sChartBuildError = "";
            string sBase64chart = "";
            string html = "";
            sError = "";

            Chart chart = BuildChart(out sResultsSql, out sChartBuildError, out sError);
            // An exception raised inside BuildChart comes first. Otherwise the error text from
            // Query is passed on.
            if (string.IsNullOrEmpty(sError)) sError = sChartBuildError;
            if (chart != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {

                    // The image is rendered to memory at the chart's fixed 1500x1000 size and
                    // never touches disk.
                    chart.SaveImage(ms, ChartImageFormat.Png);

                    sBase64chart = Convert.ToBase64String(ms.ToArray());
                    // Turns the bytes into a data URI, so the img tag needs no separate request.
                    sBase64chart = "data:image/png;base64," + sBase64chart;
                }
            }

            html = "";
            // The TAG-* tokens are written into the style literally. The data attributes carry the
            // object's guid, the report path and the drag-handle bits, so the page's click and
            // drag handlers can find this object.
            html += "<div class=\"searchableitem lightgrayhover\" style=\"position: absolute; left: TAG-POS-LEFT; top: TAG-POS-TOP; width: TAG-WIDTH; height: TAG-HEIGHT; color: TAG-COLOR; background-color: TAG-BK-COLOR; cursor: pointer; font-family: TAG-FONT-FAMILY; font-size: TAG-FONT-SIZE;font-weight: TAG-FONT-WEIGHT;text-align: TAG-TEXT-ALIGN;\"" +
                                 "onclick=\"OnClickReportObject(this)\"" +
                                 "ondblclick=\"OnDoubleClickReportObject(this)\"" +
                                 "oncontextmenu=\"OnRightClickReportObject(this)\"" +
                                 "data-guid=\"" + sGuid + "\"" +
                                 "data-pathname=\"" + Report.sPathname + "\"" +
                                 "data-draghandles=\"" + GetDragHandleBits() + "\"" +
                                 "draggable=\"true\"ondragstart=\"OnDragStartMoveReportObject(event)\"" +
                "><img src=\"" + sBase64chart + "\" style = \"height:100%; width:auto;\" data-guid=\"" + sGuid + "\"></div>";
            return html;
        }

        private Chart BuildChart(out string sResultsSql, out string sChartBuildError, out string sError)
        {
            // Returns the finished chart, or null when the query fails or an exception is raised.
            // A failed query leaves its message in sChartBuildError, and an exception leaves its
            // message in sError.
            sResultsSql = "";
            sChartBuildError = "";
            sError = "";

            try
            {
                // Query for chart data - data is in this.RptRecordset
                bool bResult = Query(Report.ReportDisplayOptions, out sChartBuildError);

                // Adds a header line with the chart title and then the recordset's SQL. This
                // happens before bResult is checked, so the SQL text is built even when the query
                // failed.
                string sChartSQL = "-- Chart SQL: " + this.sTitle;      // Save query for reference
                if (sResultsSql.IndexOf(sChartSQL) < 0)
                {
                    sResultsSql += "\r\n\r\n";
                    sResultsSql += sChartSQL;
                    sResultsSql += "\r\n";
                    sResultsSql += this.RptRecordset.sSql;
                }

                // A failed query ends here, before Tables[0] is read.
                if (!bResult) return null;

                // We want a fresh chart for each query                
                DataTable dataTable = this.RptRecordset.Recordset.Tables[0];

                // Each configured name goes through BaseDataSet.GetActualDataTableColumn with the
                // result table. The returned names are what the filters and data bindings below
                // use.
                string sSeriesCol = BaseDataSet.GetActualDataTableColumn(sSeriesColumn, dataTable);
                string sGroupCol = BaseDataSet.GetActualDataTableColumn(sGroupColumn, dataTable);
                string sValueCol = BaseDataSet.GetActualDataTableColumn(sValueColumn, dataTable);

                string sGroupMember = sGroupCol;
                string sValueMember = sValueCol;

                // If no group by column, we will just use the first discrete column of the table
                if (string.IsNullOrEmpty(sGroupCol)) sGroupCol = sSeriesCol;

                // Casts by integer value into the library enum. See the note on
                // WindowsSeriesChartType.
                SeriesChartType chartType = (SeriesChartType)GetWindowsChartType();

                // Pie charts get their own series and labels below.
                bool bPie = chartType == SeriesChartType.Pie;

                // Allocate a new chart object that will represent the entire report.
                Chart chart = new Chart();
                // The series below refer to this area by the name "ChartArea1", so the two strings
                // must match.
                ChartArea chartArea = new ChartArea();
                chartArea.Name = "ChartArea1";
                chart.ChartAreas.Add(chartArea);

                // See if they specified a font
                string sFontName = "Arial";
                // With no style, Arial at 32 is used. With a style, the size is four times the
                // style size and is truncated to int later. For example, 10.5 gives 42 for the
                // series font and 21 for the legend font.
                double nFontSize = 32;          //  & minimum
                if (this.Style != null)
                {
                    sFontName = Style.sFontName;
                    nFontSize = Style.dFontSize;
                    nFontSize = nFontSize * 4;        // so therefore: at least return 4x that size
                }
                double nLegendFontSize = nFontSize * 0.5;           // Legend is fixed at half

                // As of .net 4.x you can't set the figures is a unit like 4cm, so we'll use a fied size of 1500x1000
                chart.Width = new System.Web.UI.WebControls.Unit(1500);
                // These are plain pixel units. The image keeps this size no matter how big the
                // object is on the page.
                chart.Height = new System.Web.UI.WebControls.Unit(1000);



                // Each distinct value of the series column becomes its own series. Pie charts skip
                // this loop and use a single series.
                List<object> DistinctValueList = BaseDataSet.GetUniqueValueListFromTable(sSeriesCol, dataTable);
                if (DistinctValueList != null && DistinctValueList.Count > 0 && !bPie)
                {
                    // If we got some data back we can loop through it now and create a series for each distinct value in the SeriesColumn
                    foreach (object val in DistinctValueList)
                    {
                        // Both the empty-string series and a NULL series would pick up the NULL
                        // rows, so only one of them is kept. When no empty string is present, the
                        // NULL value is kept, and its empty ToString builds the same filter as the
                        // empty string.
                        if (val is DBNull && DistinctValueList.Contains("")) continue; // the empty value's series takes the NULL rows too
                        // Build filter
                        string sValue = val.ToString();
                        // Single quotes are doubled for DataTable.Select. For example, O'Neil
                        // gives Rep ='O''Neil'. An empty value gives Rep ='' OR Rep IS NULL.
                        string sFilter = sSeriesCol + " ='" + sValue.Replace("'", "''") + "'";
                        if (string.IsNullOrEmpty(sValue)) sFilter += " OR " + sSeriesCol + " IS NULL";

                        // Get the rows
                        DataRow[] dataRows = dataTable.Select(sFilter);

                        // If this value is empty set it to something
                        string sName = sValue;
                        // A chart needs a visible series name, so a blank value is shown as
                        // "[None]".
                        if (string.IsNullOrEmpty(sName)) sName = "[None]";

                        // Create a series using all rows that match
                        Series series = new Series();
                        series.ChartArea = "ChartArea1";
                        series.Name = sName;
                        series.ChartType = chartType;

                        // Binds X to the group column, or to the series column when there is no
                        // group column, and Y to the summed value. Only the rows picked by the
                        // filter are used.
                        series.Points.DataBind(dataRows, sGroupCol, sValueCol, "");
                        series.IsValueShownAsLabel = bValues;
                        series.LabelFormat = sValueFormat;
                        series.XValueMember = sGroupCol;
                        series.YValueMembers = sValueCol;
                        series.Font = new Font(sFontName, (int)nFontSize);
                        chart.Series.Add(series);
                    }
                }
                else
                {
                    // If only 1 series, do all rows now
                    Series series = new Series();
                    // Used for pie charts, and when the series column gives no distinct values.
                    // All rows go into one series.
                    series.ChartArea = "ChartArea1";
                    series.Name = "Series1";
                    series.Font = new Font(sFontName, (int)nFontSize);

                    series.ChartType = chartType;
                    if (dataTable.Rows.Count > 0)
                        series.Points.DataBind(dataTable.Rows, sGroupCol, sValueCol, "");
                    else
                    {
                        // An empty result still gets one (0,0) point labelled "No data", so the
                        // chart still draws.
                        series.Points.Add(new DataPoint(0, 0));
                        series.AxisLabel = "No data";
                    }

                    if (bPie)
                    {
                        foreach (DataPoint point in series.Points)
                        {
                            // Chart keywords for the X value and its share of the whole with no
                            // decimals, for example "East  (25%)".
                            point.Label = "#VALX  (#PERCENT{P0})";
                        }
                    }

                    chart.Series.Add(series);
                }

                // Set format
                chartArea.AxisY.IsLabelAutoFit = false;
                // The Y axis labels keep the size set by the font rather than shrinking to fit.
                chartArea.Area3DStyle.Enable3D = b3D;

                chart.BackColor = Color.Transparent;

                // Clears any default legends, so a legend appears only when the block below adds
                // one.
                chart.Legends.Clear();

                chart.ChartAreas[0].AxisX.Title = this.sXAxisTitle;
                chart.ChartAreas[0].AxisY.Title = this.sYAxisTitle;

                if (!bPie)
                {
                    // Pie charts have no X axis. For the others, the group-each interval sets the
                    // X axis unit, and an interval of 1 puts a label on every unit.
                    chart.ChartAreas[0].AxisX.IntervalType = (DateTimeIntervalType)Report.ForEachToDateTimeIntervalType((RptReport.FOREACH)this.nGroupEach);
                    chart.ChartAreas[0].AxisX.Interval = 1;
                }

                chart.ChartAreas[0].AxisX.LabelStyle.Angle = -45;
                chart.ChartAreas[0].BorderColor = Color.LightGray;
                chart.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.LightGray;
                chart.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.LightGray;
                // Uses the same format as the point labels, for example "c2" for currency with two
                // decimals.
                chart.ChartAreas[0].AxisY.LabelStyle.Format = sValueFormat;

                // Add legend if necessary
                if (this.bLegend && dataTable.Rows.Count > 0)
                {
                    // Added only when the legend is turned on and rows exist, so the "No data"
                    // placeholder never gets a legend.
                    Legend legend = new Legend();
                    legend.Font = new Font(sFontName, (int)nLegendFontSize);
                    chart.Legends.Add(legend);
                }

                // If there is a series title, add it
                if (!string.IsNullOrEmpty(this.sTitle))
                {
                    // The title is named "Title". The subtitle below is a second title named
                    // "SubTitle" and comes after it.
                    var chartTitle = chart.Titles.Add("Title");
                    if (chartTitle != null) chartTitle.Text = this.sTitle;
                }

                // If there is a series title, add it
                if (!string.IsNullOrEmpty(this.sSubTitle))
                {
                    var chartTitle = chart.Titles.Add("SubTitle");
                    if (chartTitle != null) chartTitle.Text = this.sSubTitle;
                }

                // Keeps the last successful chart for callers that need the live object instead of
                // the image.
                this.UIChartObject = chart;
                return chart;
            }

            catch (Exception e)
            {
                // Returns null after this. ObjectToHtml then writes its markup with an empty image
                // source.
                sError = e.Message + "\r\n\r\n" + e.StackTrace;
            }

            return null;
        }

        public override object GetPropertyObjectValue(string sProperty)
        {
            // The property names here must match those in SetPropertyObjectValue and
            // GetPropertyComboBoxListChoices exactly. Dropdown properties return a TreeListItem of
            // display text and code. Unknown names go to the base class.
            switch (sProperty)
            {
                case "Chart type":
                    return new TreeListItem(GetChartTypeAsString(), GetChartTypeAsInt().ToString());
                case "3D":
                    return this.b3D;
                case "Show legend":
                    return this.bLegend;
                case "Show value labels":
                    return this.bValues;
                case "Filter subreport SQL":
                    return new MultilineTextProperty(this.sSubreportSQL);
                case "Series column":
                    // Column properties use the stored column name both as the text and as the
                    // value.
                    return new TreeListItem(this.sSeriesColumn, this.sSeriesColumn);          // text is actual value
                case "Group column":
                    return new TreeListItem(this.sGroupColumn, this.sGroupColumn);          // text is actual value
                case "Value column":
                    return new TreeListItem(this.sValueColumn, this.sValueColumn);          // text is actual value
                case "Chart title":
                    return this.sTitle;
                case "Chart subtitle":
                    return this.sSubTitle;
                case "X Axis":
                    return this.sXAxisTitle;
                case "Y Axis":
                    return this.sYAxisTitle;
                case "Series each":
                    return new TreeListItem(GetSeriesEachAsString(), GetSeriesEachAsInt().ToString());
                case "Group each":
                    return new TreeListItem(GetGroupEachAsString(), GetGroupEachAsInt().ToString());
                case "Table joins":
                    // The joins are shown as one multi-line text that RptReport.StringToJoins
                    // reads back on set.
                    return new MultilineTextProperty(RptReport.JoinsToString(this.Joins));
                case "Stacked":
                    return new TreeListItem(GetStackedAsString(), GetStackedAsInt().ToString());
                default:
                    return base.GetPropertyObjectValue(sProperty);
            }
        }

        //----------------------------------------------
        // RptChart::SetPropertyObjectValue 
        //----------------------------------------------
        public override void SetPropertyObjectValue(string sProperty, object obj)
        {
            string s = obj as string;
            double d = Globals.StringToDouble(s);
            if (obj is double) d = (double)obj;

            // Dropdown properties go through the setters, which accept either a TreeListItem or a
            // string. Plain text properties take obj as string, which gives null for any other
            // type.
            switch (sProperty)
            {
                case "Chart type":
                    SetChartType(obj);
                    break;
                case "3D":
                    // Globals.StringToBool gets the raw object, so the grid may pass either a bool
                    // or text.
                    this.b3D = Globals.StringToBool(obj);
                    break;
                case "Show legend":
                    this.bLegend = Globals.StringToBool(obj);
                    break;
                case "Show value labels":
                    this.bValues = Globals.StringToBool(obj);
                    break;
                case "Filter subreport SQL":
                    this.sSubreportSQL = obj as string;
                    break;
                case "Series column":
                    SetSeriesFullColumn(obj);
                    break;

                case "Group column":
                    SetGroupFullColumn(obj);
                    break;

                case "Value column":
                    SetValueFullColumn(obj);
                    break;

                case "Chart title":
                    this.sTitle = obj as string;
                    break;

                case "Chart subtitle":
                    this.sSubTitle = obj as string;
                    break;
                case "X Axis":
                    this.sXAxisTitle = obj as string;
                    break;
                case "Y Axis":
                    this.sYAxisTitle = obj as string;
                    break;
                case "Series each":
                    // A blank or unknown value keeps its old number, because the set methods fall
                    // back to the current value.
                    SetSeriesEachUpdate(obj);
                    break;
                case "Group each":
                    SetGroupEachUpdate(obj);
                    break;
                case "Table joins":
                    // Replaces the join list with one parsed from text. Any subreport built
                    // earlier keeps the old list until the next Query.
                    this.Joins = RptReport.StringToJoins(obj as string);
                    break;
                case "Stacked":
                    SetStackedUpdate(obj);
                    break;

                default:
                    base.SetPropertyObjectValue(sProperty, obj);
                    break;
            }
        }
        //----------------------------------------------
        // RptChart::GetPropertyComboBoxListChoices 
        //----------------------------------------------
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            // The three column properties offer the report's database columns. The two interval
            // properties share RptReport's each-choices.
            switch (sProperty)
            {
                case "Series column":
                    return Report.GetDatabaseColumnChoices();
                case "Group column":
                    return Report.GetDatabaseColumnChoices();
                case "Value column":
                    return Report.GetDatabaseColumnChoices();
                case "Chart type":
                    return RptChart.GetChartTypeChoices();
                case "Stacked":
                    return RptChart.GetStackedChoices();
                case "Series each":
                    return RptReport.GetEachChoices();
                case "Group each":
                    return RptReport.GetEachChoices();
                default:
                    return base.GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
            }
        }
        //----------------------------------------------
        // RptChart::Load 
        //----------------------------------------------
        public override bool Load(XElement XElement, ref string sError)
        {
            // The base class reads the common elements first. If that fails, none of this chart's
            // fields are read.
            bool bResult = base.Load(XElement, ref sError);
            if (!bResult) return false;

            try
            {
                // The tags must match those written by Save. The boolean reads pass false as their
                // default.
                RptReport.GetXlmValue(XElement, "CHARTTYPE", out this.nChartType);
                RptReport.GetXlmValue(XElement, "THREED", false, out this.b3D);
                RptReport.GetXlmValue(XElement, "LEGEND", false, out this.bLegend);
                RptReport.GetXlmValue(XElement, "VALUES", false, out this.bValues);
                RptReport.GetXlmValue(XElement, "STACKED", out this.nStacked);

                RptReport.GetXlmValue(XElement, "SERIESCOLM", out this.sSeriesColumn);
                RptReport.GetXlmValue(XElement, "GROUPCOLM", out this.sGroupColumn);
                RptReport.GetXlmValue(XElement, "VALUECOLM", out this.sValueColumn);
                RptReport.GetXlmValue(XElement, "SQLSUB", out this.sSubreportSQL);

                RptReport.GetXlmValue(XElement, "TITLE", out this.sTitle);
                RptReport.GetXlmValue(XElement, "SUBTITLE", out this.sSubTitle);
                RptReport.GetXlmValue(XElement, "XAXISTITLE", out this.sXAxisTitle);
                RptReport.GetXlmValue(XElement, "YAXISTITLE", out this.sYAxisTitle);
                RptReport.GetXlmValue(XElement, "SERIESEVERY", out this.nSeriesEach);
                RptReport.GetXlmValue(XElement, "GROUPEVERY", out this.nGroupEach);

                // Table joins
                XElement JoinsInfoElement = XElement.Element("JOINS");         // Table joins
                // Joins sit in a JOINS child element, which the report reads into this chart's
                // list.
                Report.LoadJoins(JoinsInfoElement, ref this.Joins, ref sError);

                return true;
            }

            catch (Exception e)
            {
                // The message is added to any text already in sError, and the load reports
                // failure.
                sError += e.Message;
                return false;
            }
        }
        public override XElement Save()
        {
            // Writes the chart under an OBJCHART element. The tag names are the ones Load reads
            // back.
            XElement XElement = new XElement("OBJCHART");
            XElement.Add(new XElement("CHARTTYPE", this.nChartType));
            XElement.Add(new XElement("THREED", this.b3D));
            XElement.Add(new XElement("LEGEND", this.bLegend));
            XElement.Add(new XElement("VALUES", this.bValues));
            XElement.Add(new XElement("STACKED", this.nStacked));

            // Null strings are written as empty, so every tag is always present.
            XElement.Add(new XElement("SERIESCOLM", this.sSeriesColumn != null ? this.sSeriesColumn : ""));
            XElement.Add(new XElement("GROUPCOLM", this.sGroupColumn != null ? this.sGroupColumn : ""));
            XElement.Add(new XElement("VALUECOLM", this.sValueColumn != null ? this.sValueColumn : ""));

            XElement.Add(new XElement("SQLSUB", this.sSubreportSQL != null ? this.sSubreportSQL : ""));

            XElement.Add(new XElement("TITLE", this.sTitle != null ? this.sTitle : ""));
            XElement.Add(new XElement("SUBTITLE", this.sSubTitle != null ? this.sSubTitle : ""));
            XElement.Add(new XElement("XAXISTITLE", this.sXAxisTitle != null ? this.sXAxisTitle : ""));
            XElement.Add(new XElement("YAXISTITLE", this.sYAxisTitle != null ? this.sYAxisTitle : ""));
            XElement.Add(new XElement("SERIESEVERY", this.nSeriesEach));
            XElement.Add(new XElement("GROUPEVERY", this.nGroupEach));

            // Table joins
            XElement joinElements = Report.BuildJoinsElements(this.Joins);
            // Joins are nested as the element built by the report, which Load reads back from
            // JOINS.
            XElement.Add(joinElements);

            // The base class adds its own common elements to the same element, after the chart's
            // own.
            base.AddElements(XElement);
            return XElement;
        }
    }
}
