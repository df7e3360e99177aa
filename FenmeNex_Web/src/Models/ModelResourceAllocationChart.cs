using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;

using Infragistics.Web.Mvc;
using radata;
using rptdata;
using cysafen;

using Image = System.Drawing.Image;     // fully qualify this Image class

namespace FenmeNex_Web.Models
{
    public class ModelResourceAllocationChart : ModelRecordsetChart
    {
        // used for querying results
        RaData RaData;
        public radata.RaData.VIEWTYPE ViewType;      // View, PROJECTTEAM or TIMETEAM

        public ModelResourceAllocationChart()
            : base()
        {
            GlobalVars gs = SessionData.GetStGlobalVarsFromSession();
            RaData = new RaData(gs);
        }

        public override void BuildDisplayOptions()
        {
            GlobalVars gs = SessionData.GetStGlobalVarsFromSession();
            DisplayOptions = new ResourceAllocationDisplayOptions(gs);
            ResourceAllocationDisplayOptions DisplayOptions2 = (ResourceAllocationDisplayOptions)DisplayOptions;
            DisplayOptions2.nViewType = (int)ViewType;

            DisplayOptions.BuildFilterFromJsonString(FilterJsonString);
            DisplayOptions.BuildPropertiesFromJsonString(SettingsJsonString);
        }

        public override void Query()
        {
            RaData.Query();

            ChartDataTable = RaData.TableResults;
            sResultsRecordIds = RaData.sRecordIds;
            sChartLabel = new VIEWTYPEConverter().FromIntToString((int)RaData.nViewType);
        }

        public string GetContentTypeFromPropertySettings(string ContentType, string SettingsJsonString, out radata.RaData.VIEWTYPE ViewType)
        {
            GlobalVars gs = SessionData.GetStGlobalVarsFromSession();
            ViewType = 0;
            ContentType = ContentType.Replace("RA_", "");       // strip RA_ from prefix
            ResourceAllocationDisplayOptions DisplayOptions = new ResourceAllocationDisplayOptions(gs);
            DisplayOptions.nViewType = -1;
            DisplayOptions.BuildPropertiesFromJsonString(SettingsJsonString);
            if (DisplayOptions.nViewType >= 0)
            {
                ViewType = (radata.RaData.VIEWTYPE)DisplayOptions.nViewType;
            }
            else
            {
                ViewType = 0;
                Enum.TryParse(ContentType, out ViewType);
            }
            ContentType = ViewType.ToString();

            return ContentType;
        }

        public override void SetupChartData()
        {
            // select a resource allocation query based on the users selections in the PropertiesEditor
            GlobalVars gs = SessionData.GetStGlobalVarsFromSession();

            // recreate our internal implementations of our display options
            if (RaData == null)
            {
                RaData = new RaData(gs);
            }
            if (DisplayOptions == null)
            {
                DisplayOptions = new ResourceAllocationDisplayOptions(gs);
            }
            ResourceAllocationDisplayOptions DisplayOptions2 = (ResourceAllocationDisplayOptions)DisplayOptions;

            // if users isn't specified, use the current users' logged in view
            RaData.sSelectedUserId = "";
            string sUserId = DisplayOptions.GetFilterValue("Users");
            if (!string.IsNullOrEmpty(sUserId) && sUserId != "All users")
            {
                RaData.sSelectedUserId = sUserId;
            }
            else
            {
                if (gs.UserLogin.bAdmin)        // allow admins to see all users
                {
                    UserSet Users = new UserSet(gs);
                    RaData.sSelectedUserId = Users.QueryTopLevelGroup();
                }
                else
                {
                    RaData.sSelectedUserId = gs.UserLogin.sUserId;      // regular user
                }
            }

            RaData.SelectedProjectIds = DisplayOptions.GetSelectedProjects();

            // get the date range - if none is set, use this month, next month
            string sAutoFilter = DisplayOptions.GetFilterValue("Date range");
            DateTime StartDate;
            DateTime EndDate;
            DisplayOptions.GetWhereClauseDates(out StartDate, out EndDate);       // find a match for our where clause and set our start and end dates
            if (StartDate.Year < 1970)     // leave it alone until query - 1/1/1969 kills the RaData.CreateWhereClause function) 
            {
                StartDate = Globals.ThisMonth();
            }
            if (EndDate.Year < 1970)
            {
                EndDate = Globals.NextMonth().AddMonths(1);
            }
            RaData.QueryStart = StartDate;
            RaData.QueryEnd = EndDate;

            if (string.IsNullOrEmpty(sAutoFilter))
            {
                DisplayOptions.sAutoFilter = RaData.QueryStart.ToShortDateString() + " - " + RaData.QueryEnd.ToShortDateString();
            }

            RaData.nViewType = ViewType;
            RaData.nTimePeriod = (RaData.TIMEPERIOD)DisplayOptions2.nTimePeriod;
            if (RaData.nTimePeriod == RaData.TIMEPERIOD.NONE)
            {
                RaData.nTimePeriod = RaData.TIMEPERIOD.MONTH;
                TimeSpan ts = RaData.QueryEnd - RaData.QueryStart;      // set time period based on chart x-axis length
                if (ts.TotalDays <= 32)
                {
                    RaData.nTimePeriod = RaData.TIMEPERIOD.DAY;
                }
                else if (ts.TotalDays <= 64)
                {
                    RaData.nTimePeriod = RaData.TIMEPERIOD.WEEK;
                }
                else if (ts.TotalDays <= 366)
                {
                    RaData.nTimePeriod = RaData.TIMEPERIOD.MONTH;
                }
                else if (ts.TotalDays > 366)
                {
                    RaData.nTimePeriod = RaData.TIMEPERIOD.YEAR;
                }
            }
        }

        public override void BuildChartValuesFromDataTable()
        {
            if (ChartDataTable == null)
            {
                return;
            }
            if (ChartDataTable.Columns.Count == 0)
            {
                return;
            }
            if (ChartDataTable.Rows.Count == 0)
            {
                return;
            }

            // example rows returned from RaData
            // [0,1,7.1,0,rgb(64,127,255),4/2/2020 11:59:59 PM,-1,,<br>4/2/2020 8:00:00 AM -> 4/2/2020 11:59:59 PM (0)<br>4/3/2020 8:00:00 AM -> 4/3/2020 8:52:06 AM @ 5.8]
            // [2,1,0,0,rgb(255,127,64),4/6/2020 12:00:00 AM,-1,,4/6/2020 12:00:00 AM -> 4/6/2020 2:07:48 AM (0)],
            // ["X","1","Y","0",{"role":"style"},{"role":"annotation"},"BAR_BOOKING_ID","dataObject","ToolTips"],
            // [0,"1",7.1,"0","rgb(64,127,255)","","0",[{"COL_PROJECTNAME":"","COL_CONTRIBUTION":"5.8"},{"COL_PROJECTNAME":"","COL_CONTRIBUTION":"0.8"}],"<br>4/2/2020 8:00:00 AM -> 4/2/2020 11:59:59 PM (0)<br>4/3/2020 8:00:00 AM -> 4/3/2020 8:52:06 AM @ 5.8"],
            // [2,"1",0,"0","rgb(255,127,64)","","0",[{"COL_PROJECTNAME":"","COL_CONTRIBUTION":"0"}],"4/6/2020 12:00:00 AM -> 4/6/2020 2:07:48 AM (0)"]

            // column names in our query
            string sSeriesName = RaData.SeriesName;
            string sXValueMember = RaData.XValueMember;
            string sYValueMember = RaData.YValueMembers;
            string sBarColorColumn = RaData.BarColorColm;
            string sBarTasksColumn = RaData.BarTasksColm;
            string sToolTipColumn = RaData.ToolTipColm;

            foreach (DataRow dr in ChartDataTable.Rows)
            {
                string sX = dr[sXValueMember].ToString();  // name of X member from our datatable
                string sY = dr[sYValueMember].ToString();
                string sToolTip = dr[sToolTipColumn].ToString();

                // double conversion not liking something about our local conversion
                double dValue = Globals.StringToDouble(sY);

                // color conversion of rgb(64, 127, 255) to System.Drawing.Color and back to Html Color name string 
                // stripping all but 128,128,128 from (255,51,51,51)
                string sBarColor = dr[sBarColorColumn].ToString();        // RGB number is in our datatable
                int nBarColor = Globals.StringToLong(sBarColor);
                Color BarColor = Color.FromArgb(nBarColor);
                sBarColor = "rgb(" + BarColor.R + ", " + BarColor.G + ", " + BarColor.B + ")";

                string sIds = "";
                string sTables = "";
                ArrayList ContributionArray = dr[sBarTasksColumn] as ArrayList;
                if (ContributionArray != null 
                    && ContributionArray.Count > 0)
                {
                    foreach (TaskContribution Contribution in ContributionArray)
                    {
                        if (!string.IsNullOrEmpty(sIds))
                        {
                            sIds += ",";
                        }
                        sIds += Contribution.sGuid;
                        if (!string.IsNullOrEmpty(sTables))
                        {
                            sTables += ",";
                        }
                        sTables += "ProjectTasks";
                    }
                }

                // build the series from our dataset absed on our X axis type
                ChartXLabels.Add(sX);
                ChartYValues.Add(dValue);
                ChartColors.Add(sBarColor);
                ChartTooltips.Add(sToolTip);
                ChartRecordIds.Add(sIds);
                ChartRecordTables.Add(sTables);
            }
        }
    }
}
