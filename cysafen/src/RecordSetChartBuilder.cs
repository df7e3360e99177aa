using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace cysafen
{
    public class RecordSetChartResults
    {
        public System.Data.DataTable TableResults = new System.Data.DataTable();

        public string SeriesName = "";
        public string XValueMember = "";
        public string YValueMembers = "";

        public string BarColorColm = "";
        public string BarTasksColm = "";
        public string ToolTipColm = "";
        public string BarRecordIdColm = "";
        public string BarRecordTablesColm = "";
        public string TimePeriodColm = "";

        public string sSql = "";
    }


	public class RecordSetChartBuilder
	{
        #region enums
        public enum TIMEPERIOD
        {
            NONE = -1,
            DAY,WEEK,MONTH,QUARTER,YEAR
        }
        #endregion



        #region constants
        public GlobalVars GlobalVars;   //set in constructor

        //columns for the final output RecordSetChartResults.TableResults
        private const string COLM_PERIOD = "Period";
        private const string COLM_ALLOCHRS = "Allocated Hours";
        private const string COLM_BARCOLOR = "Bar color";
        private const string COLM_RECORDIDS = "Record GUIDs";
        private const string COLM_RECORDTABLES = "Record Tables";
        private const string COLM_TOOLTIP = "ToolTip";
        private const string COLM_TIMEPERIODOBJ = "TimePeriodObj";
        #endregion



        #region properties
        //query parameters
        public string sSelectedUserId = "";                              //supports blank for current user
        public System.Collections.ArrayList SelectedProjectIds = new System.Collections.ArrayList();    //not yet supported

        //properties related to the recordset, which can be set after construction
        private bool bSelectedUserIsGroup = false;     //true if the selected user is a group (will be set by BuildUserList)
        public System.DateTime QueryStart = System.DateTime.Now;       //set to Now
        public System.DateTime QueryEnd = System.DateTime.Now.AddDays(90);  //set to 3 months from Now

        public TIMEPERIOD nTimePeriod = TIMEPERIOD.WEEK;   //indicates the time period to use between QueryStart and QueryEnd
		public DayOfWeek iWS = System.DayOfWeek.Monday;		//indicates which day is first in each week. This is really only important for initial date detection.
        #endregion


        #region internal variables
        #region time periods
        private ArrayList TimePeriods = new ArrayList();   //ArrayList of TimePeriods.  Computed in BuildTimePeriods()
        #endregion

        #region selected users
        private List<string> SelectedUserIds = new List<string>();                  //will contain either a single userid or a list of UserIds for a group
        #endregion

        #region recordset chart display options
        public bool bIncludeBeforeValue = false;
        public bool bIncludeAfterValue = false;
        #endregion

        #region counters and secondary variables
        private int iBars = 0;
        private int iSelectedUsers = 1;             //number of users who account for any of the values in SelectedUserIds
        private int iUsersInGroup = 1;    //the number of users who report into the group SelectedUserIds, regardless of whether they're active or not.  <= iSelectedUsers
        private RecordsetChartDisplayOptions DisplayOptions;
        private int iHoursPerDay = 8;
        #endregion

        #endregion

        


        #region Results
        public RecordSetChartResults RecordSetChartResults = new RecordSetChartResults();
        #endregion


        //constructor
        public RecordSetChartBuilder(GlobalVars gv)
        {
            this.GlobalVars = gv;
        }

        public BaseDataSet Recordset;

        

        #region primary entry point
        /// <summary>
        /// Order matters. Users are resolved first because the group size scales each bar's nominal
        /// hours. Records are queried before the periods are built because the first period starts
        /// from the earliest record start. Periods must exist before records are placed into them.
        /// A null recordset returns the previous results unchanged, with sSql left blank.
        /// </summary>
        public RecordSetChartResults BuildChart(BaseDataSet recordset, RecordsetChartDisplayOptions options, bool bQueryRecords, out string sSql)
        {
            sSql = "";
            Recordset = recordset;
            DisplayOptions = options;

            if (recordset == null)
            {
                return this.RecordSetChartResults;  //return blank results if the recordset doesn't yet exist
            }

            if (DisplayOptions == null)
            {
                DisplayOptions = new RecordsetChartDisplayOptions(this.GlobalVars);
            }



            BuildUserList();

            if (bQueryRecords)
			    ReadAllRecords(out sSql);                //queries all matching tasks for in into a single dataset.

            BuildTimePeriods();
            FillTimePeriods();                  //will fill the timeperiods with the relevant records and their values

            BuildTableResults();

            // RecordSetChartResults.sSql is only set by ReadAllRecords, so when bQueryRecords is
            // false this returns the SQL from the last call that queried.
            sSql = this.RecordSetChartResults.sSql;

            return RecordSetChartResults;

         }
        #endregion

        #region BuildUserList
        private void BuildUserList()
        {
            // Rebuilt on every call. A blank sSelectedUserId is overwritten with the resolved id,
            // so later calls keep that user instead of resolving the current login again.
            SelectedUserIds = new List<string>();  //hardset - blank user gets current

            if (string.IsNullOrEmpty(sSelectedUserId))
            {
                if (this.GlobalVars.UserLogin != null)
                    sSelectedUserId = this.GlobalVars.UserLogin.sUserId;

                if (string.IsNullOrEmpty(sSelectedUserId))
                {
                    // When there is no logged-in user id, the top-level group is used.
                    var usrs = new UserSet(this.GlobalVars);     //compensate for the fact that UserLogin might not be always be defined
                    sSelectedUserId = usrs.QueryTopLevelGroup();
                }
            }

            if (string.IsNullOrEmpty(sSelectedUserId))
            {
                throw new System.ArgumentException("sSelectedUserId must contain a valid user guid.  Set RaData.sSelectedUserId to a valid user guid before calling Query()");
            }

            UserSet User = new UserSet(this.GlobalVars);
            int iCount = User.QueryById(sSelectedUserId);
            // Zero or several matches both throw, so the selected id must identify exactly one
            // user or group.
            if (iCount != 1)
            {
                throw new System.ArgumentException("UserSet.QueryById(sSelectedUserId) does not return a record for: " + sSelectedUserId + ",  ("+iCount.ToString()+" records)");
            }
            bSelectedUserIsGroup = Globals.StringToBool(User.GetValue("Workgroup")); 

            if (!bSelectedUserIsGroup)
            {
                SelectedUserIds.Add(sSelectedUserId);
            }
            else
            {
                // The user count below is taken from whatever this call leaves in SelectedUserIds.
                this.Recordset.GetGlobalUserSet(false).GetClanUsers(sSelectedUserId, SelectedUserIds, false, false);
            }

            iUsersInGroup = SelectedUserIds.Count;

            // An empty group still counts as one user, so nominal hours never scale to zero.
            iUsersInGroup = Math.Max(iUsersInGroup, 1);

            iSelectedUsers = iUsersInGroup;
        }
        #endregion


        #region BuildTimePeriods
        /// <summary>
        /// Periods are contiguous, because each one starts where the previous ended, and each end
        /// is exclusive. Periods before QueryStart are still built so early records have a bar to
        /// land in, but they are hidden.
        /// </summary>
        private void BuildTimePeriods()
        {
            if (nTimePeriod == TIMEPERIOD.NONE) throw new ArgumentException("nTimePeriod must indicate the duration of time periods, such as WEEK. Set RaData.nTimePeriod to a valid enumerator before calling Build");

            DateTime NextPeriodStart = GetStartOfTimePeriod();      //get the R_Start value.  NextPeriodStart will be used as a marker for each time period start.
            iBars = 0;

            bool bFirst = true;
            TimePeriods = new ArrayList();
            // bFirst guarantees at least one period even when QueryEnd is not after the first
            // period start.
            while (NextPeriodStart < QueryEnd || bFirst)
            {
                bFirst = false;
                TimePeriod TimePeriod = new TimePeriod(GlobalVars);
                string sLabel = "";

                DateTime PeriodEndingDate = GetPeriodEndingDate(NextPeriodStart, ref sLabel);
                int iNominalHours = GetHoursInPeriod(NextPeriodStart, PeriodEndingDate);


                TimePeriod.StartDate = NextPeriodStart;
                TimePeriod.EndDate = PeriodEndingDate;

                // The period that contains QueryStart is visible as well as every later one.
                // Hidden periods are excluded from iBars and from the output table.
                TimePeriod.bVisible = NextPeriodStart >= QueryStart || PeriodEndingDate > QueryStart;  //the bars that appear to the left of the xaxis range are not include but still accounted for
                
                if (DisplayOptions != null && DisplayOptions.bColumnsUseNominalValue)
                {
                    // For example, a Monday-to-Sunday week is 5 weekdays * 8 = 40 hours per user,
                    // and a group of 3 users gives a nominal value of 120.
                    TimePeriod.dNominalPerUser = iNominalHours;
                    TimePeriod.dNominalValue = iNominalHours * iUsersInGroup;
                }
                TimePeriod.sLabel = sLabel;
                TimePeriod.sValueFormat = this.Recordset.sValueFormat;

                TimePeriods.Add(TimePeriod);


                if (TimePeriod.bVisible) 
                    iBars++;

                NextPeriodStart = PeriodEndingDate;
            }

            //include the special "missed" bar if necessary:
            if (this.bIncludeAfterValue)
            {
                string sLabel = "After";

                TimePeriod TimePeriod = new TimePeriod(GlobalVars);

                // Appended last, so it is always the final entry. Its huge nominal value means it
                // never counts as full, which lets undated records that fit nowhere earlier land
                // here.
                TimePeriod.StartDate = QueryEnd;
                TimePeriod.EndDate = QueryEnd.AddDays(2000);

                TimePeriod.bVisible = true;
                TimePeriod.bAfter = true;
                TimePeriod.dNominalPerUser = 0;

                if (DisplayOptions != null && DisplayOptions.bColumnsUseNominalValue) 
                {
                    TimePeriod.dNominalValue = 1000000; //bottom bar's criteria for showing is nominal > 0 && total < nominal
                }
                TimePeriod.sLabel = sLabel;

                TimePeriods.Add(TimePeriod);

                iBars++;
            }
        }
        #endregion

        #region GetRecordsetStartDate
        private DateTime GetRecordsetStartDate()
        {
            // The start begins at QueryStart and only moves earlier, so the result is never after
            // QueryStart unless QueryStart itself is before 1970. It falls back to QueryStart when
            // the table is missing.
            DateTime LowestStart = this.QueryStart;
            DataTable Table = this.Recordset.Tables[this.Recordset.sDbTable];
            if (Table == null)
            {
                return LowestStart; ;
            }


            foreach (System.Data.DataRow Row in Table.Rows)
            {
                string sName = Row[Globals.StripBrackets(this.Recordset.sDbNameColumn)].ToString();
                string sStartDate = Row[this.Recordset.sDbStartColumn].ToString();

                if (Globals.IsValidDate(sStartDate))
                {
                    DateTime StartDate = Globals.StringToDateTime(sStartDate);
                    // Dates up to 1970 are placeholders and are skipped, so they do not stretch
                    // the chart backwards. A pre-1970 QueryStart is replaced by the next valid
                    // date.
                    if (StartDate.Year > 1970 && (StartDate < LowestStart || LowestStart.Year < 1970))
                    {
                        LowestStart = StartDate;
                    }
                }
            }

            if (LowestStart.Year < 1970) 
            {
                LowestStart = this.QueryStart;
            }

            // The time is dropped so that period boundaries fall at midnight.
            LowestStart = new DateTime(LowestStart.Year, LowestStart.Month, LowestStart.Day, 0,0,0);

            return LowestStart;
        }
        #endregion



        #region GetStartOfTimePeriod
        private DateTime GetStartOfTimePeriod()
        {
            //this will return the start of the period containing the QueryStart - as calculated using the scheme given below:

            DateTime StartOfPeriod = GetRecordsetStartDate(); 
            switch (this.nTimePeriod)
            {
                case TIMEPERIOD.WEEK:
                    // DAY needs no adjustment beyond the midnight truncation below.
                    while (StartOfPeriod.DayOfWeek != iWS)
                    {
                        StartOfPeriod = StartOfPeriod.AddDays(-1);
                    }
                    break;
                case TIMEPERIOD.MONTH:
                    while (StartOfPeriod.Day != 1)
                    {
                        StartOfPeriod = StartOfPeriod.AddDays(-1);
                    }
                    break;
                case TIMEPERIOD.QUARTER:
                    int I = StartOfPeriod.Month;   
                    int QuarterMonth = I;
                    if (I >= 1 && I <= 3) QuarterMonth = 1;
                    if (I >= 4 && I <= 6) QuarterMonth = 4;
                    if (I >= 7 && I <= 9) QuarterMonth = 7;
                    if (I >= 10 && I <= 12) QuarterMonth = 10;

                    // Eight-day steps cannot skip a month of at least 28 days. For example, 15 May
                    // gives QuarterMonth 4, then 7 May, then 29 Apr, and the day loop then reaches
                    // 1 Apr.
                    while (StartOfPeriod.Month != QuarterMonth)
                    {
                        StartOfPeriod = StartOfPeriod.AddDays(-8); //fast loop back into the quarter's first month
                    }
                    while (StartOfPeriod.Day != 1)
                    {
                        StartOfPeriod = StartOfPeriod.AddDays(-1);
                    } 
                    break;
                case TIMEPERIOD.YEAR:
                    // January has 31 days, so 28-day steps always land in it. For example, 15 Mar
                    // becomes 15 Feb, then 18 Jan, and then 1 Jan.
                    while (StartOfPeriod.Month != 1)
                    {
                        StartOfPeriod = StartOfPeriod.AddDays(-28); //28 days = 4 weeks (fast loop for quick convergence)
                    }

                    while (StartOfPeriod.Day != 1)
                    {
                        StartOfPeriod = StartOfPeriod.AddDays(-1);
                    } 
                    break;
                    
            }

            StartOfPeriod = new DateTime(StartOfPeriod.Year, StartOfPeriod.Month, StartOfPeriod.Day, 0, 0, 0);


            return StartOfPeriod;
        }

        #endregion

        #region GetPeriodEndingDate
        //Figures out the end date of the time period given the start of the timeperiod.  The timeperiod is simple in that it has a known duration (day, week, month, quarter, year).
        private DateTime GetPeriodEndingDate(DateTime StartDate, ref string sLabel)
        {
            DateTime PeriodEnding = StartDate;
            switch (this.nTimePeriod)
            {
                //this will return the end of the period containing the QueryStart - as calculated using the scheme given below:
                case TIMEPERIOD.DAY:
                    PeriodEnding = PeriodEnding.AddDays(1);
                    sLabel = StartDate.ToShortDateString();
                    break;
                case TIMEPERIOD.WEEK:
                    PeriodEnding = PeriodEnding.AddDays(7);
                    sLabel = StartDate.ToShortDateString();
                    break;
                case TIMEPERIOD.MONTH:
                    // From the 1st, 26 days reaches the 27th, which is before the next 1st in
                    // every month. For example, 1 Feb + 26 = 27 Feb, which then steps forward to 1
                    // Mar.
                    PeriodEnding = PeriodEnding.AddDays(26);

                    while (PeriodEnding.Day != 1)
                    {
                        PeriodEnding = PeriodEnding.AddDays(1);
                    }
                    sLabel = StartDate.ToShortDateString();
                    sLabel = Globals.GetMonthYearString(StartDate);
                    break;
                case TIMEPERIOD.QUARTER:
                    // 86 days gets us nearly 3 months down the road, so the subsequent loop will march us out to the exact month that we fall into
                    PeriodEnding = PeriodEnding.AddDays(86);    // 365 * 0.25  is how many days are in a Quarter

                    while (PeriodEnding.Day != 1)
                    {
                        PeriodEnding = PeriodEnding.AddDays(1);
                    }
                    sLabel = StartDate.ToShortDateString();
                    sLabel = Globals.GetQuarterString(StartDate);
                    break;
                case TIMEPERIOD.YEAR:
                    PeriodEnding = PeriodEnding.AddYears(1);
                    sLabel = StartDate.Year.ToString();
                    break;
            }


            PeriodEnding = new DateTime(PeriodEnding.Year, PeriodEnding.Month, PeriodEnding.Day, 0, 0, 0);


            return PeriodEnding;
        }

        #endregion

        #region GetHoursInPeriod
        //returns the number of working hours in a given period
        private int GetHoursInPeriod(DateTime StartDate, DateTime EndDate)
        {
            int iHours = 0;

            for (DateTime Day = StartDate; Day < EndDate; Day = Day.AddDays(1))
            {

                switch (Day.DayOfWeek)
                {
                    case DayOfWeek.Sunday : continue;               //not part of a work week
                    case DayOfWeek.Saturday : continue;             //not part of a work week
                    
                    default : iHours += iHoursPerDay; break;        //just a plain old work day
                }

            }


            return iHours;
        }
        #endregion



        #region FillTimePeriods
        //after this method runs, ALL of the TIMEPERIODs in the ArrayList TimePeriods will have data that loosely reflects the proper amount of time to account for each task.
        private void FillTimePeriods()
        {
            DataTable Table = this.Recordset.Tables[Recordset.sDbTable];
            if (Table == null)
            {
                return;
            }


            foreach (System.Data.DataRow Row in Table.Rows)
            {
                string sName = Row[Globals.StripBrackets(Recordset.sDbNameColumn)].ToString();
                string sStartDate = Row[Recordset.sDbStartColumn].ToString();

                if (Globals.IsValidDate(sStartDate))
                {
                    DateTime StartDate = Globals.StringToDateTime(sStartDate);

                    if (StartDate.Year > 1970)
                    {
                        FillTimePeriods(Row);
                    }
                }
            }


            foreach (System.Data.DataRow Row in Table.Rows)
            {
                string sName = Row[Globals.StripBrackets(Recordset.sDbNameColumn)].ToString();
                string sStartDate = Row[Recordset.sDbStartColumn].ToString();

                if (string.IsNullOrEmpty(sStartDate) || (Globals.IsValidDate(sStartDate) && Globals.StringToDateTime(sStartDate).Year <= 1970))
                {
                    FillTimePeriods(Row);
                }
            }
        }

        private void FillTimePeriods(System.Data.DataRow Row)
        {
            int iFirstTimePeriodId = FindFirstTimePeriod(Row);
            if (iFirstTimePeriodId < 0) return;

            string sName = Row[Globals.StripBrackets(this.Recordset.sDbNameColumn)].ToString();
            string sGuid = Row["GUID"].ToString();
            string sStartDate = Row[this.Recordset.sDbStartColumn].ToString();

            BaseDataSet Ds = Recordset.GetRecordSet(sGuid, Recordset.sDbTable, false);
            if (Ds == null) return;
            double RecordValue = Ds.GetValue();

            DateTime RecordStart = new DateTime(1970, 1, 1);
            if (Globals.IsValidDate(sStartDate))
            {
                RecordStart = Globals.StringToDateTime(sStartDate);
            }

            const double MAX_RECORD_VALUE = 8;



            int n = TimePeriods.Count;  
            
            // AddValueToTimePeriod consumes the whole value, so the loop stops after one period
            // and each record adds to exactly one bar.
            for (int i = iFirstTimePeriodId;
                 i < n ; 
                 i++)
            {
                TimePeriod TimePeriod = (TimePeriod)TimePeriods[i];

                bool bBarIsFull = TimePeriod.dTotalValue >= TimePeriod.dNominalValue;
                if (DisplayOptions != null && !DisplayOptions.bColumnsUseNominalValue) bBarIsFull = false;  //if we're not using nominal values, no bar counts as full.

                if (RecordStart.Year > 1970 || bBarIsFull == false)        //if year is right after 1970, then it represents a blank date, in which case we need to fill as many bars as possible
                {
                    AddValueToTimePeriod(TimePeriod, Row, ref RecordValue, ref RecordStart, MAX_RECORD_VALUE);
                    if (RecordValue <= 0d)
                    {
                        break;                                            //assign time until we have run out of time
                    }
                }

            }
        }

        private void AddValueToTimePeriod(TimePeriod TimePeriod, System.Data.DataRow Row, ref double dValue, ref DateTime RecordStart, double dAverageHrsPerDay)
        {
            // The value is added on every call. Ids are deduplicated, and Guids, Names and
            // RecordTables are only appended together, so their indexes stay aligned.
            TimePeriod.dTotalValue += dValue;

            string sName = Row[Globals.StripBrackets(Recordset.sDbNameColumn)].ToString();
            string sGuid = Row["GUID"].ToString();
            string sTable = Recordset.sDbTable;

            if (TimePeriod.Guids.IndexOf(sGuid) < 0)
            {
                TimePeriod.Guids.Add(sGuid);
                TimePeriod.Names.Add(sName);
                TimePeriod.RecordTables.Add(sTable);
            }

            dValue = 0;             //consume all of the record's value.
        }

        /// <summary>
        /// Returns -1 when no period fits, and the record is then not charted. A dated record needs
        /// StartDate &lt;= start &lt; EndDate, so a start past the last period is dropped.
        /// </summary>
        private int FindFirstTimePeriod(System.Data.DataRow Row)
        {
            if (Row == null) return -1;

            DateTime Now = DateTime.Now;

            string sName = Row[Globals.StripBrackets(this.Recordset.sDbNameColumn)].ToString();
			string sStartDate = Row[this.Recordset.sDbStartColumn].ToString();

            DateTime RecordStart = new DateTime(1970,1,1);
            bool bHasStart = Globals.IsValidDate(sStartDate);

            if (bHasStart)
            {
                RecordStart = Globals.StringToDateTime(sStartDate);
            }

            int n = TimePeriods.Count;
            for (int i = 0; i < n; i++)
            {
                TimePeriod TimePeriod = (TimePeriod)TimePeriods[i];

                if (RecordStart.Year > 1970)     //if year is right after 1970, then it represents a blank date, in which case we need to fill as many bars as possible
                {
                    if (RecordStart >= TimePeriod.StartDate && RecordStart < TimePeriod.EndDate)
                    {
                        return i;
                    }
                }
                else 
                {
                    // An undated record goes to the first period that ends after now and is not
                    // full. When nominal values are off, nothing is full, so that is simply the
                    // first period ending after now.
                    bool bBarIsFull = TimePeriod.dTotalValue >= TimePeriod.dNominalValue;
                    if (DisplayOptions != null && !DisplayOptions.bColumnsUseNominalValue) bBarIsFull = false;  //if we're not using nominal values, no bar counts as full.

                    if (TimePeriod.EndDate > Now & !bBarIsFull)
                    {
                        return i;   //return first period containing "Now"
                    }
                }
            }

            return -1;
        }

        #endregion




        #region ReadAllRecords
        private void ReadAllRecords(out string sSqlQuery)
        {
            sSqlQuery = Recordset.BuildChartSql(DisplayOptions);
            this.RecordSetChartResults.sSql = sSqlQuery;

            Recordset.QuerySql(sSqlQuery);
        }
        #endregion

        #region BuildTableResults
        /// <summary>
        /// TableResults is replaced on every build. Columns.Add throws on a duplicate name, so
        /// sValueLabel must differ from every other column name added here.
        /// </summary>
        private void BuildTableResults()
        {
            //build the table
            RecordSetChartResults.TableResults = new System.Data.DataTable();
            DataTable Dt = RecordSetChartResults.TableResults;
            Dt.TableName = "RecordSetChartBuilder.RecordSetChartResults.TableResults";

            RecordSetChartResults.SeriesName = this.Recordset.sValueLabel;
            RecordSetChartResults.XValueMember = COLM_PERIOD;
            RecordSetChartResults.YValueMembers = this.Recordset.sValueLabel;

            RecordSetChartResults.BarColorColm = COLM_BARCOLOR;
            // BarTasksColm and BarRecordIdColm both name the same column.
            RecordSetChartResults.BarTasksColm = COLM_RECORDIDS;
            RecordSetChartResults.ToolTipColm = COLM_TOOLTIP;
            RecordSetChartResults.BarRecordIdColm = COLM_RECORDIDS;
            RecordSetChartResults.BarRecordTablesColm = COLM_RECORDTABLES;
            RecordSetChartResults.TimePeriodColm = COLM_TIMEPERIODOBJ;


            Dt.Columns.Add(COLM_PERIOD);
            Dt.Columns.Add(this.Recordset.sValueLabel, typeof(double));
            Dt.Columns.Add(COLM_BARCOLOR);
            Dt.Columns.Add(new DataColumn(COLM_RECORDIDS, typeof(System.Collections.ArrayList)));
            Dt.Columns.Add(new DataColumn(COLM_RECORDTABLES, typeof(System.Collections.ArrayList)));
            Dt.Columns.Add(new DataColumn(COLM_TIMEPERIODOBJ, typeof(TimePeriod)));
            Dt.Columns.Add(COLM_TOOLTIP);
            Dt.Columns.Add(BaseDataSet.COL_GUID);
            Dt.Columns.Add(BaseDataSet.COL_IMAGENAME);
            Dt.Columns.Add(BaseDataSet.COL_LEVEL);
            Dt.Columns.Add(BaseDataSet.COL_SUMMARY);
            if (Dt.Columns[BaseDataSet.COL_RECORDSET] == null)
            {
                Dt.Columns.Add(BaseDataSet.COL_RECORDSET, typeof(BaseDataSet));
            }
            Dt.Columns.Add(BaseDataSet.COL_ROWHEIGHTMULT);      // float value - multiply the standard row height by this factor
            Dt.Columns.Add(BaseDataSet.COL_ROWBKCOLOR);      // color value - set the row to this color
            Dt.Columns.Add(BaseDataSet.COL_SPLITTERROW);       // boolean value - true if the row is only to be used as a spacer row




            //convert the array list to datarows
            int n = TimePeriods.Count;
            for (int i = 0; i < n; i++)
            {
                TimePeriod TimePeriod = (TimePeriod)TimePeriods[i];
                if (TimePeriod.bVisible)
                {



                    Color WeekColor = Color.FromArgb(0, 128, 0);    //this is the dk green

                    System.Data.DataRow Row = Dt.NewRow();

                    Color BarColor = TimePeriod.GetBarColor();
                    // Without nominal values there is no full or under-filled state to show, so
                    // every bar gets one colour.
                    if (DisplayOptions != null && !DisplayOptions.bColumnsUseNominalValue)
                    {
                        BarColor = Color.DarkGreen;
                    }

                    Row[COLM_PERIOD] = TimePeriod.sLabel; 
                    Row[this.Recordset.sValueLabel] = TimePeriod.dTotalValue;
                    Row[COLM_BARCOLOR] = BarColor.ToArgb();

                    Row[COLM_RECORDIDS] = TimePeriod.Guids;
                    Row[COLM_RECORDTABLES] = TimePeriod.RecordTables;

                    Row[COLM_TOOLTIP] = TimePeriod.GetToolTip("\r\n");

                    Row[COLM_TIMEPERIODOBJ] = TimePeriod;

                    Dt.Rows.Add(Row);

                }
            }
        }
        #endregion

    }
}
