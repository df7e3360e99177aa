/*
 * Builds the Chart.js configuration JSON for a chart over a recordset. Build runs the steps in a
 * fixed order. BuildDisplayOptions parses the filter and settings JSON, and SetupChartData puts
 * the user, projects, date range and time bucket on RecordSetChartBuilder. Query fills
 * ChartDataTable, BuildChartValuesFromDataTable turns each row into entries in parallel lists, and
 * BuildChartModel serializes those lists with axis and label options into ChartDataJsonString.
 * Recordset, ContentType and both JSON strings must be set before Build, and any exception leaves
 * "{}" and an HTML-encoded message in sError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using Intuit.Ipp.OAuth2PlatformClient;
using cysafen;
using FenmeNex_Web.Controllers;
using Newtonsoft.Json;

namespace FenmeNex_Web.Models
{
	public class ModelRecordsetChart
	{
        public BaseDataSet Recordset;
        public RecordSetChartBuilder RecordSetChartBuilder;
        public BaseDisplayOptions DisplayOptions; 
        public string sResultsSql = "";
        public string sResultsRecordIds = "";
        public string sError = "";
        public DataTable ChartDataTable = new DataTable();
        /// <summary>
        /// These six lists run in parallel: index i of each describes the same bar, and each row of
        /// ChartDataTable adds one entry to every list.
        /// </summary>
        public List<string> ChartXLabels = new List<string>();
        public List<double> ChartYValues = new List<double>();
        public List<string> ChartColors = new List<string>();
        public List<string> ChartTooltips = new List<string>();
        public List<string> ChartRecordIds = new List<string>();
        public List<string> ChartRecordTables = new List<string>();
        /// <summary>
        /// The "Hours" default is replaced in Query by the name of the y-value column.
        /// </summary>
        public string sChartLabel = "Hours";
        public string sChartType = "bar";
        /// <summary>
        /// A format code embedded as a quoted argument in the client-side tick and data-label
        /// formatter calls. Expense charts switch it to "C".
        /// </summary>
        public string sYAxisFormatString = "F2";
        public string ChartDataJsonString = "";
        public FilterStatus FilterStatus;
        public string ContentType;
        public string FilterJsonString;
        public string SettingsJsonString;
        public string ValueString;

        public ModelRecordsetChart()
        {
            GlobalVars cGlobalVars = SessionData.GetStGlobalVarsFromSession();
            RecordSetChartBuilder = new RecordSetChartBuilder(cGlobalVars);
            DisplayOptions = new BaseDisplayOptions(cGlobalVars);
            FilterStatus = new FilterStatus(cGlobalVars);
        }
        /// <summary>
        /// Order matters. SetupChartData reads the filter parsed by BuildDisplayOptions, Query
        /// needs the builder settings, and the value lists need ChartDataTable and the column names
        /// that Query sets. An exception in any step skips the rest.
        /// </summary>
        public virtual void Build()
        {
            try
            {
                BuildDisplayOptions();
                SetupChartData();
                Query();
                BuildChartValuesFromDataTable();
                // Runs after the values are built, so FilterStatus reflects the options actually
                // used.
                FilterStatus.FillStatus(DisplayOptions);
                BuildChartModel();
            }
            catch (Exception e)
            {
                ChartDataJsonString = "{}";
                sError = HttpUtility.HtmlEncode(e.Message);
            }
        }
        /// <summary>
        /// Nests anonymous objects into {type, data:{labels, datasets:[one dataset]},
        /// options:{responsive, maintainAspectRatio, plugins:{datalabels},
        /// scales:{yAxes:{ticks:{callback}}}}} and serializes them with Json.NET. Its own catch
        /// lets it report errors when called outside Build.
        /// </summary>
        public virtual void BuildChartModel()
        {
            try
            {
                // attribute chartdata
                var attrChart = new
                {
                    label = sChartLabel,
                    backgroundColor = ChartColors,
                    data = ChartYValues,
                    tooltips = ChartTooltips,
                    recordids = ChartRecordIds,
                    recordtables = ChartRecordTables
                };
                List<object> attrDatasets = new List<object>();
                attrDatasets.Add(attrChart);
                var attrData = new
                {
                    labels = ChartXLabels,
                    datasets = attrDatasets
                };

                // attribute scales
                string sTicksJsFormat = "function(value, index, ticks) { return OnChartJsFormatYAxisTickLabel(value, index, ticks, '" + sYAxisFormatString + "') }";
                var attrTicksCallback = new
                {
                    callback = sTicksJsFormat
                };
                var attrYTicks = new
                {
                    ticks = attrTicksCallback
                };
                var attrScales = new
                {
                    yAxes = attrYTicks
                };

                // attribute data labels
                string sDataLabelJsFormat = "function(value, context) { return OnChartJsFormatYAxisDataLabel(value, context, '" + sYAxisFormatString + "') }";
                // Data labels are anchored at the end of each bar and formatted with the same
                // format code as the axis ticks.
                var attrDataLabels = new
                {
                    align = "#00",
                    anchor = "end",
                    offset = "end",
                    formatter = sDataLabelJsFormat
                };
                var attrPlugins = new
                {
                    datalabels = attrDataLabels
                };
                var attrOptions = new
                {
                    responsive = true,
                    maintainAspectRatio = false,
                    plugins = attrPlugins,
                    scales = attrScales
                };
                var cData= new
                {
                    type = sChartType,
                    data = attrData,
                    options= attrOptions
                };
                ChartDataJsonString = JsonConvert.SerializeObject(cData);
            }
            catch (Exception e)
            {
                ChartDataJsonString = "{}";
                sError = HttpUtility.HtmlEncode(e.Message);
            }
        }
        /// <summary>
        /// Always replaces DisplayOptions with a new RecordsetChartDisplayOptions, discarding the
        /// constructor's BaseDisplayOptions. It then applies the filter JSON and the settings JSON.
        /// </summary>
        public virtual void BuildDisplayOptions()
        {
            GlobalVars cGlobalVars = SessionData.GetStGlobalVarsFromSession();

            DisplayOptions = new RecordsetChartDisplayOptions(cGlobalVars);
            DisplayOptions.BuildFilterFromJsonString(FilterJsonString);
            DisplayOptions.BuildPropertiesFromJsonString(SettingsJsonString);

            // These values are set after the settings JSON, so expense charts always use currency
            // columns and the "C" format, whatever the settings say.
            if (ContentType == BaseDataSet.CONTENTTYPE.EXPENSECHART.ToString())
            {
                ((RecordsetChartDisplayOptions)DisplayOptions).bColumnsUseNominalValue = false;
                ((RecordsetChartDisplayOptions)DisplayOptions).bColumnsInHours = false;
                ((RecordsetChartDisplayOptions)DisplayOptions).bColumnsInCurrency = true;
                ((RecordsetChartDisplayOptions)DisplayOptions).sTotalsFmt = "C";
                sYAxisFormatString = "C";
            }
        }
        /// <summary>
        /// The as-cast passes null if DisplayOptions was replaced by another type. The result table
        /// becomes ChartDataTable, and the y-value column name becomes the dataset label.
        /// </summary>
        public virtual void Query()
        {
            RecordSetChartBuilder.BuildChart(Recordset, DisplayOptions as RecordsetChartDisplayOptions, true, out sResultsSql);
            ChartDataTable = RecordSetChartBuilder.RecordSetChartResults.TableResults;
            sChartLabel = RecordSetChartBuilder.RecordSetChartResults.YValueMembers;
        }
        /// <summary>
        /// Returns without changing the builder when Recordset is null. The chosen user, projects,
        /// dates and time bucket are all stored on RecordSetChartBuilder for Query.
        /// </summary>
        public virtual void SetupChartData()
        {
            GlobalVars cGlobalVars = SessionData.GetStGlobalVarsFromSession();
            if (Recordset == null)
            {
                return;
            }
            if (DisplayOptions == null)
            {
                DisplayOptions = new RecordsetChartDisplayOptions(cGlobalVars);
            }
            // find appropriate user/groups/projects to search from
            RecordSetChartBuilder.sSelectedUserId = "";
            // A "Users" filter other than empty or "All users" is used as given. Otherwise admins
            // get UserSet's top-level group id and other users get their own login id.
            string sUser = DisplayOptions.GetFilterValue("Users");
            if (!string.IsNullOrEmpty(sUser) && sUser != "All users")
            {
                RecordSetChartBuilder.sSelectedUserId = sUser;
            }
            else if (cGlobalVars.UserLogin.bAdmin)
            {
                UserSet cFindUsers = new UserSet(cGlobalVars);
                RecordSetChartBuilder.sSelectedUserId = cFindUsers.QueryTopLevelGroup();
            }
            else
            {
                RecordSetChartBuilder.sSelectedUserId = cGlobalVars.UserLogin.sUserId;
            }

            RecordSetChartBuilder.SelectedProjectIds = DisplayOptions.GetSelectedProjects();

            // find appropriate date range to search from
            DateTime dStart;
            DateTime dEnd;
            string sDateRange = DisplayOptions.GetFilterValue("Date range");
            // Dates with a year before 1970 count as unset. A missing start becomes
            // Globals.ThisMonth(). A missing end becomes NextMonth plus one month for project
            // task, invoice and time-off sets, and the next week by WeekStart for all other sets.
            DisplayOptions.GetWhereClauseDates(out dStart, out dEnd);
            if (dStart.Year < 1970)
            {
                dStart = Globals.ThisMonth();
            }
            if (dEnd.Year < 1970)
            {
                if (Recordset != null)
                {
                    if (Recordset is ProjectTaskSet || Recordset is InvoiceSet || Recordset is TimeOffSet)
                    {
                        // datasets with long time periods default to a longer range if invalid dates
                        dEnd = Globals.NextMonth().AddMonths(1);
                    }
                    else
                    {
                        dEnd = Globals.NextWeek(DisplayOptions.WeekStart);
                    }
                }
                else
                {
                    dEnd = Globals.NextWeek(DisplayOptions.WeekStart);
                }
            }
            RecordSetChartBuilder.QueryStart = dStart;
            RecordSetChartBuilder.QueryEnd = dEnd;

            // use time period for legends
            TimeSpan timediff = RecordSetChartBuilder.QueryEnd - RecordSetChartBuilder.QueryStart;
            if (timediff.TotalDays <= 32)
            {
                // up to a month: use days
                RecordSetChartBuilder.nTimePeriod = RecordSetChartBuilder.TIMEPERIOD.DAY;
            }
            else if (timediff.TotalDays <= 64)
            {
                // up to two months: use weeks
                RecordSetChartBuilder.nTimePeriod = RecordSetChartBuilder.TIMEPERIOD.WEEK;
            }
            else if (timediff.TotalDays <= 366)
            {
                // up to a year: use months
                RecordSetChartBuilder.nTimePeriod = RecordSetChartBuilder.TIMEPERIOD.MONTH;
            }
            else
            {
                // more than a year: use years
                RecordSetChartBuilder.nTimePeriod = RecordSetChartBuilder.TIMEPERIOD.YEAR;
            }
            return;
        }
        /// <summary>
        /// Appends one entry per row to each parallel list, reading columns whose names come from
        /// RecordSetChartResults. A null table, or one with no columns or no rows, adds nothing.
        /// The lists are not cleared first.
        /// </summary>
        public virtual void BuildChartValuesFromDataTable()
        {
            if (ChartDataTable == null)
            {
                return;
            }
            if (ChartDataTable.Columns.Count == 0)
            {
                return;
            }
            if (ChartDataTable.Rows.Count== 0)
            {
                return;
            }
            string sColmnXValues = RecordSetChartBuilder.RecordSetChartResults.XValueMember;
            string sColmnYValue = RecordSetChartBuilder.RecordSetChartResults.YValueMembers;
            foreach (DataRow row in ChartDataTable.Rows)
            {
                string sXValue = row[sColmnXValues].ToString();
                string sYValue = row[sColmnYValue].ToString();
                string sTooltip = row[RecordSetChartBuilder.RecordSetChartResults.ToolTipColm].ToString();
                double dYValue = Globals.StringToDouble(sYValue);
                string sColorValue = row[RecordSetChartBuilder.RecordSetChartResults.BarColorColm].ToString();
                // The color cell holds a packed ARGB integer. FromArgb unpacks it and only R, G
                // and B are kept, so 0xFF336699 becomes "rgb(51, 102, 153)".
                int nColorValue = Globals.StringToLong(sColorValue);
                Color cColor = Color.FromArgb(nColorValue);
                string sColor = "rgb(" + cColor.R.ToString() + ", " + cColor.G.ToString() + ", " + cColor.B.ToString() + ")";
                string sRecordIds = "";
                // The cell holds an ArrayList of id strings, which are joined with commas, e.g.
                // [a, b] gives "a,b". A missing or non-ArrayList cell gives "", so every list
                // still gets one entry per row.
                ArrayList listRecordIds = row[RecordSetChartBuilder.RecordSetChartResults.BarRecordIdColm] as ArrayList;
                if (listRecordIds != null)
                {
                    if (listRecordIds.Count > 0)
                    {
                        foreach (string sRecordId in listRecordIds)
                        {
                            if (!string.IsNullOrEmpty(sRecordIds))
                            {
                                sRecordIds += ",";
                            }
                            sRecordIds += sRecordId;
                        }
                    }
                }
                string sRecordTables = "";
                // Table names are joined the same way and in stored order, so the nth table lines
                // up with the nth record id.
                ArrayList listRecordTables = row[RecordSetChartBuilder.RecordSetChartResults.BarRecordTablesColm] as ArrayList;
                if (listRecordTables != null)
                {
                    if (listRecordTables.Count > 0)
                    {
                        foreach (string sRecordTable in listRecordTables)
                        {
                            if (!string.IsNullOrEmpty(sRecordTables))
                            {
                                sRecordTables += ",";
                            }
                            sRecordTables += sRecordTable;
                        }
                    }
                }
                // All six lists are appended together for each row, which keeps their indexes
                // aligned.
                ChartXLabels.Add(sXValue);
                ChartYValues.Add(dYValue);
                ChartColors.Add(sColor);
                ChartTooltips.Add(sTooltip);
                ChartRecordIds.Add(sRecordIds);
                ChartRecordTables.Add(sRecordTables);
            }
        }
    }
}
