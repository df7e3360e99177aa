/*
 * Computes how many working hours a user or workgroup has allocated to project tasks over a date
 * range, bucketed by day, week, month, quarter or year, and shapes the result into a DataTable for
 * a bar chart, a hierarchical task or resource grid, or an alerts grid. Callers set the public
 * query fields and call Query(), which runs a fixed pipeline: resolve the selected users, read
 * their project tasks and future time-off entries into one merged ProjectTaskSet, build TimePeriod
 * buckets with nominal capacity, spread each task's remaining hours over those buckets, then
 * render TableResults. The bucket list, the merged task set and SelectedUserIds are shared state
 * that each later step reads, so the steps depend on the ones before them. WriteQueryResultsToDb
 * and WriteQueryResultsToFile persist the buckets left by the last Query(), and the alerts grid
 * reads those persisted rows back instead of reading tasks.
 */
using System.Diagnostics;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Data.Odbc;

using cysafen;

namespace radata
{
    /// <summary>
    /// Holds the query settings as public fields, runs the allocation pipeline through Query(), and
    /// exposes the resulting DataTable together with grid-formatting collections (frozen, shaded,
    /// wide and splitter rows and columns, row hierarchy) for a chart or grid control to consume
    /// after the query returns.
    /// </summary>
    public class RaData
    {
        /// <summary>
        /// Sentinel nominal capacity given to the Before and After buckets so they never look full
        /// and can absorb any amount of hours. ConvertToAvailability tests for equality with this
        /// value to zero those buckets, and AddTotalAllocatedRow treats any nominal above 10000 as
        /// no capacity at all.
        /// </summary>
        private const int MAX_NOMINAL = 1000000;

        /// <summary>
        /// Chooses which shape BuildTableResults produces. RESALLOCBAR, AVAILBAR and RESREQBAR give
        /// one chart row per bucket; TASKGRID, USERGRID and RESREQGRID give a hierarchical grid;
        /// ALERTSGRID skips task reading and bucket building entirely. NONE is replaced with
        /// RESALLOCBAR when the buckets are built.
        /// </summary>
        public enum VIEWTYPE { NONE = -1, RESALLOCBAR, TASKGRID, USERGRID, AVAILBAR, RESREQBAR, RESREQGRID, ALERTSGRID };
        public const string TIMEPERIOD_AUTO = "Auto-select";
        public const string TIMEPERIOD_DAY = "Days";
        public const string TIMEPERIOD_WEEK = "Weeks";
        public const string TIMEPERIOD_MONTH = "Months";
        public const string TIMEPERIOD_QTR = "Quarters";
        public const string TIMEPERIOD_YEAR = "Years";
        public const string VIEW_BAR = "Bar chart";
        public const string VIEW_GRID_TASK = "Task grid (task hierarchy)";
        public const string VIEW_GRID_USER = "Task grid (resource hierarchy)";
        public const string VIEW_AVAILBAR = "Availability bar chart";
        public const string VIEW_RESREQ = "Resource requirements bar chart";
        public const string VIEW_GRID_RESREQ = "Resource requirements grid";
        public const string VIEW_GRID_ALERTS = "Resource alerts";

        public static string sSQLConnect = "";

        public cysafen.GlobalVars GlobalVars = null;

        public enum SHOWPROJECTS { NONE = -1, PROJLIST, FOLDIST, PORTLIST, ASSYLIST };
        /// <summary>
        /// Decides how tasks are queried and how user rows are nested. NONE makes BuildUserList
        /// throw, and LINELIST sends bucket filling to FillAssyLineTimePeriods instead of the
        /// task-based fill.
        /// </summary>
        public enum SHOWUSERS { NONE = -1, USERLIST, SKILLIST, ROLELIST, LINELIST };
        public SHOWUSERS nShowUsers = SHOWUSERS.USERLIST;

        /// <summary>
        /// May hold a single user or a workgroup id. When empty at query time, BuildUserList fills
        /// it from the logged-in user or, failing that, the top-level group, so the field is
        /// changed by Query().
        /// </summary>
        public string sSelectedUserId = "";
        /// <summary>
        /// Project ids as strings. When non-empty, every task query is narrowed to these projects
        /// one by one and the results are merged.
        /// </summary>
        public ArrayList SelectedProjectIds = new ArrayList();

        /// <summary>
        /// The default range runs from now to 90 days ahead. Task reading starts 30 days before
        /// QueryStart, and buckets starting before QueryStart are later folded into the Before
        /// bucket.
        /// </summary>
        public DateTime QueryStart = DateTime.Now;
        public DateTime QueryEnd = DateTime.Now.AddDays(90);

        public enum TIMEPERIOD { NONE = -1, DAY, WEEK, MONTH, QUARTER, YEAR };
        /// <summary>
        /// NONE asks BuildTimePeriods to pick a bucket size from the length of the range, and that
        /// choice is written back into this field.
        /// </summary>
        public TIMEPERIOD nTimePeriod = TIMEPERIOD.MONTH;

        public VIEWTYPE nViewType = VIEWTYPE.RESALLOCBAR;

        /// <summary>
        /// When false, hours that fall before the range or past its end are dropped from the
        /// results instead of being shown in a Before or After bucket.
        /// </summary>
        public bool bIncludeBeforeValue = true;
        public bool bIncludeAfterValue = true;

        /// <summary>
        /// Either the one selected user or every member returned by GetClanUsers for a selected
        /// group. Most per-user checks in allocation, availability tooltips and alerts test
        /// membership in this list.
        /// </summary>
        private List<string> SelectedUserIds = new List<string>();
        /// <summary>
        /// Single merged set holding every task read for the query, including the synthetic
        /// time-off tasks, so all later passes iterate one "ProjectTasks" table.
        /// </summary>
        private ProjectTaskSet ProjectTaskSet = null;
        /// <summary>
        /// Keeps each synthetic time-off task set so AddHoursToTimePeriod can find it by GUID,
        /// since these records are built in memory rather than read from storage.
        /// </summary>
        private List<ProjectTaskSet> TimeOffTasks = null;
        private bool bSelectedUserIsGroup = false;

        /// <summary>
        /// Ordered TimePeriod buckets. After filling, leading hidden buckets are replaced by a
        /// single Before bucket at index 0 and the After bucket sits at the end; every grid column
        /// walk relies on this order.
        /// </summary>
        private ArrayList TimePeriods = new ArrayList();
        /// <summary>
        /// Both counts equal the number of SelectedUserIds, floored at 1 so they can be used as
        /// divisors and multipliers without zero checks.
        /// </summary>
        private int iSelectedUsers = 1;
        private int iUsersInGroup = 1;
        /// <summary>
        /// Working hours credited to every Monday–Friday day when computing capacity and when
        /// spreading dated tasks that have no average daily rate.
        /// </summary>
        private int iHoursPerDay = 8;
        /// <summary>
        /// Count of visible bars; incremented for each visible bucket, the After bucket and the
        /// Before bucket, and decremented when availability removes them.
        /// </summary>
        private int iBars = 0;
        /// <summary>
        /// Column index of the first time-period column in grid views; every row filler starts
        /// writing at this index and advances one column per visible bucket.
        /// </summary>
        private int nFirstTimePeriodCol = 0;

        public DataTable TableResults = new DataTable();
        /// <summary>
        /// Comma-separated GUIDs of every task that received hours in any bucket, reset at the
        /// start of each Query().
        /// </summary>
        public string sRecordIds = "";

        /// <summary>
        /// Chart binding names: the series title, the column used for X labels and the column
        /// holding Y values, set by BuildTableResults.
        /// </summary>
        public string SeriesName = "";
        public string XValueMember = "";
        public string YValueMembers = "";

        /// <summary>
        /// Names of the extra chart columns, exposed so the caller can read bar colour, the task
        /// contribution list, the bucket object and tooltip text per row.
        /// </summary>
        public string BarColorColm = "";
        public string BarTasksColm = "";
        public string TimePeriodColm = "";
        public string ToolTipColm = "";

        private const string COLM_PERIOD = "Period";
        private const string COLM_ALLOCHRS = "Allocated Hours";
        private const string COLM_BARCOLOR = "Bar color";
        private const string COLM_BARTASKS = "Bar tasks";
        private const string COLM_TOOLTIP = "ToolTip";
        private const string COLM_TIMEPERIODOBJ = "TimePeriodObj";

        /// <summary>
        /// Grid display attributes filled while building grid columns; frozen, splitter, ellipsis
        /// and hidden columns are recorded here by column index or name.
        /// </summary>
        public cysafen.DataGridViewAttributes dgva = new DataGridViewAttributes();
        public ArrayList FrozenColumns = new ArrayList();
        public ArrayList FrozenRows = new ArrayList();
        public ArrayList RightAlignedColumns = new ArrayList();
        public ArrayList SplitterColumns = new ArrayList();
        public ArrayList SplitterRows = new ArrayList();
        public ArrayList EllipsisColumns = new ArrayList();
        public ArrayList WideRows = new ArrayList();
        public ArrayList ToolTips = new ArrayList();
        /// <summary>
        /// Keys are the row index as a string; values are ARGB colours. ShadedCells keys are
        /// "row,column", so only individual cells in the totals row are shaded.
        /// </summary>
        public Dictionary<string, long> ShadedRows = new Dictionary<string, long>();
        public Dictionary<string, long> ShadedCells = new Dictionary<string, long>();
        /// <summary>
        /// Maps a grid row index to its nesting depth, used with sHierarchyColumn to draw the tree
        /// in the Name column.
        /// </summary>
        public Dictionary<long, long> RowHierarchy = new Dictionary<long, long>();
        public string sHierarchyColumn = "";

        private const string STR_ALLOCHRS = "Allocated Hours";
        private const string STR_AVAILHRS = "Available Hours";
        private const string STR_RESRQMTS = "Resource Requirements";

        private const string COLM_NAME = "Name";
        private const string COLM_START = "Start";
        private const string COLM_REMAIN = "Remain";
        private const string COLM_USER = "User";
        private const string COLM_SPLITTER = "Splitter";
        private const string COLM_ALERTMSG = "Alert";
        private const string COLM_HOURS = "Hours";

        /// <summary>
        /// First day of the week used to align weekly buckets; the default is replaced by the
        /// global user set's setting during FillRecordSets.
        /// </summary>
        public DayOfWeek iWS = DayOfWeek.Monday;

        public RaData(GlobalVars gv)
        {
            this.GlobalVars = gv;
        }

        /// <summary>
        /// Replaces the task set and time-off list with empty ones so nothing from a previous
        /// Query() carries into the next run.
        /// </summary>
        public void SetupRecordSets()
        {
            this.ProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
            this.TimeOffTasks = new List<ProjectTaskSet>();
        }

        /// <summary>
        /// Runs the full pipeline and returns TableResults. The order matters: users must be
        /// resolved before tasks because group and skill queries loop over SelectedUserIds, tasks
        /// must be read before buckets because the first bucket is aligned to the earliest task
        /// start, and buckets must be filled before the table is rendered.
        /// </summary>
        public DataTable Query()
        {
            Stopwatch stw = new Stopwatch();
            stw.Start();
            System.TimeSpan ts1 = stw.Elapsed;

            // AddHoursToTimePeriod appends to this list, so it is cleared before any bucket is
            // filled.
            this.sRecordIds = "";

            SetupRecordSets();

            CheckValues();

            FillRecordSets();

            BuildUserList();

            ReadAllTasks();

            BuildTimePeriods();

            FillTimePeriods();

            BuildTableResults();

            System.TimeSpan ts2 = stw.Elapsed;
            System.TimeSpan ts = ts2 - ts1;
            stw.Stop();

            return this.TableResults;
        }

        //----------------------------------------------------------------
        public static string GetViewName(VIEWTYPE nViewType)
        {
            // Maps a view to its display title; unknown values, including NONE, fall back to the
            // allocation title.
            switch (nViewType)
            {
                case VIEWTYPE.RESALLOCBAR: return "Resource Allocation";
                case VIEWTYPE.TASKGRID: return "RA Task Grid";
                case VIEWTYPE.USERGRID: return "RA Resource Grid";
                case VIEWTYPE.AVAILBAR: return "Employee Availability";
                case VIEWTYPE.RESREQBAR: return STR_RESRQMTS;
                case VIEWTYPE.RESREQGRID: return "RA Requirements Grid";
                case VIEWTYPE.ALERTSGRID: return "Resource Alerts";
                default: return "Resource Allocation";
            }
        }

        //----------------------------------------------------------------
        public void WriteQueryResultsToDb()
        {
            // Calls the VersionSet check against 15.02 before any allocation rows are touched;
            // what happens when the check fails is decided by VersionSet.
            VersionSet vs = new VersionSet(this.GlobalVars);
			vs.CheckLatestVersionGreaterThan(15.02);

			// Rows are stored with value type 0 and an empty project id, so each row is a per-user
			// total across all projects.
			int iValueType = 0;
            string sProjectId = "";
            int nTP = this.TimePeriods.Count;

            for (int nTPCnt = 0; nTPCnt < nTP; nTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[nTPCnt];
                // Only the real, visible buckets are stored; hidden buckets and the open-ended
                // Before and After buckets are skipped.
                if (!tp.bVisible || tp.bBefore || tp.bAfter) continue;

                ResAllocationSet ras = new ResAllocationSet(this.GlobalVars);
                // Upsert: looks for an existing row for this period, user, project and value type
                // and creates one only when none is found, then overwrites every field. Because
                // AVAILBAR and RESREQ views replace or rescale the buckets, the stored values are
                // whatever the last Query() computed for its view type.
                Int64 lCnt = ras.QueryByValues(tp.StartDate, tp.EndDate, this.sSelectedUserId, sProjectId, iValueType);
                if (lCnt == 0)
                    ras.CreateRecord();

                ras.SetValue("PeriodStart", tp.StartDate.ToShortDateString());
                ras.SetValue("PeriodEnd", tp.EndDate.ToShortDateString());
                ras.SetValue("PeriodLabel", tp.sLabel);
                ras.SetValue("UserID", this.sSelectedUserId);
                ras.SetValue("ProjectID", sProjectId);
                ras.SetValue("ValueType", (long)iValueType);
                ras.SetValue("ActualValue", tp.dTotalValue);
                ras.SetValue("NominalValue", tp.dNominalValue);
                ras.SetValue("NominalValuePerUser", tp.dNominalPerUser);

                ras.Update();
            }
        }

        //----------------------------------------------------------------
        public void WriteQueryResultsToFile(int nDays)
        {
            // Writes the visible regular buckets as CSV into a folder under the user's personal
            // documents folder. nDays only forms part of the file name; an existing file with that
            // name is replaced.
            string sUserName = "Unknown";
            if (!string.IsNullOrEmpty(this.sSelectedUserId))
                sUserName = new UserSet(this.GlobalVars).GetUserName(this.sSelectedUserId);

            string sFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sFolder = Path.Combine(sFolder, "FenmeNex");
            // CreateDirectory does nothing when the folder already exists, so both levels are
            // created on demand.
            Directory.CreateDirectory(sFolder);
            sFolder = Path.Combine(sFolder, "Resource Allocation");
            Directory.CreateDirectory(sFolder);

            string sFilePath = Path.Combine(sFolder, sUserName + " - " + nDays.ToString() + " days.csv");
			
// Header of the CSV; each following row holds the bucket's start and end as short dates, allocated
// hours, group nominal hours and per-user nominal hours.
string sData = "Start,End,Hours,Nominal,NominalPerUser\r\n";
            int iTPCnt = this.TimePeriods.Count;

            for (int nTPCnt = 0; nTPCnt < iTPCnt; nTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[nTPCnt];
				if (!tp.bVisible || tp.bBefore || tp.bAfter) continue;

				sData += tp.StartDate.ToShortDateString() + ",";
				sData += tp.EndDate.ToShortDateString() + ",";
				sData += tp.dTotalValue.ToString() + ",";
				sData += tp.dNominalValue.ToString() + ",";
				sData += tp.dNominalPerUser.ToString() + "\r\n";
            }

            File.WriteAllText(sFilePath, sData);

        }

        //----------------------------------------------------------------
        private void CheckValues()
        {
        }

        //----------------------------------------------------------------
        private void FillRecordSets()
        {
            // Reads the week-start day used by GetStartOfTimePeriod to align weekly buckets.
            UserSet us = new cysafen.BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);
            this.iWS = us.GetWeekStart();
        }

        //----------------------------------------------------------------
        private void BuildUserList()
        {
            // Rebuilds the selected-user list on each query and fixes the user counts used by
            // every later division.
            this.SelectedUserIds = new List<string>();

            if (this.nShowUsers == SHOWUSERS.NONE)
                throw new ArgumentException("nShowUsers must represent the type of user list, such as USERLIST. Set RaData.nShowUsers to a valid enumerations before calling Query()");

            // Fallback chain for an empty selection: the logged-in user first, then the top-level
            // group from QueryTopLevelGroup; if both fail the next check throws.
            if (string.IsNullOrEmpty(sSelectedUserId))
            {
                if (this.GlobalVars.UserLogin != null)
                    this.sSelectedUserId = this.GlobalVars.UserLogin.sUserId;

                if (string.IsNullOrEmpty(sSelectedUserId))
                {
                    UserSet us0 = new UserSet(this.GlobalVars);
                    this.sSelectedUserId = us0.QueryTopLevelGroup();
                }
            }
            if (string.IsNullOrEmpty(sSelectedUserId))
                throw new ArgumentException("sSelectedUserId must contain a valid user guid.  Set RaData.sSelectedUserId to a valid user guid before calling Query()");

            UserSet us = new UserSet(this.GlobalVars);
            // Exactly one record must match; zero or more than one throws before any tasks are
            // read.
            int iCount1y = us.QueryById(this.sSelectedUserId);
            if (iCount1y != 1)
                throw new ArgumentException("UserSet.QueryById(sSelectedUserId) does not return a record");

            // A group selection is expanded to its member users, while a single user selection
            // holds just that id.
            this.bSelectedUserIsGroup = Globals.StringToBool(us.GetValue("Workgroup"));
            if (!this.bSelectedUserIsGroup)
                this.SelectedUserIds.Add(this.sSelectedUserId);
            else
            {
                UserSet us0 = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);
                us0.GetClanUsers(this.sSelectedUserId, this.SelectedUserIds, false, false);
            }

            // A group with no members still yields a count of 1, so nominal capacity and per-user
            // splits never multiply or divide by zero.
            this.iUsersInGroup = this.SelectedUserIds.Count;
            this.iUsersInGroup = Math.Max(this.iUsersInGroup, 1);
            this.iSelectedUsers = this.iUsersInGroup;
        }

        //----------------------------------------------------------------
        private void ReadAllTasks()
        {
            // The alerts grid reads stored allocation rows instead, so no tasks are loaded for it.
            if (this.nViewType == VIEWTYPE.ALERTSGRID)
                return;

            ReadProjectTasks();
            ReadTimeOffTasks();
            ReadProjectPercTasks();
        }

        //----------------------------------------------------------------
        private void ReadProjectTasks()
        {
            // Chooses one of three query strategies. Groups or explicit projects query per user
            // list type, otherwise all projects visible to the selected user are queried one at a
            // time. Reading starts 30 days before QueryStart so tasks that began shortly before
            // the range are still loaded.
            this.ProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
            DateTime StartDate = this.QueryStart.AddDays(-30);

            // Only USERLIST, SKILLIST and ROLELIST have query code in this branch; other list
            // types leave the task set empty here.
            if (this.bSelectedUserIsGroup || this.SelectedProjectIds.Count > 0)
            {
                if (this.nShowUsers == SHOWUSERS.USERLIST)
                {
                    if (this.SelectedProjectIds.Count > 0)
                    {
                        for (var z = 0; z < this.SelectedProjectIds.Count; z++)
                        {
                            string ProjectId = (string)this.SelectedProjectIds[z];

                            ProjectTaskSet projecttaskset0 = new ProjectTaskSet(this.GlobalVars);
                            // Each project is queried into its own set and merged only when it
                            // returned rows.
                            Int64 iCount1 = projecttaskset0.QueryByValues(this.sSelectedUserId, ProjectId, "", StartDate, this.QueryEnd, false, true, "", false);
                            if (iCount1 > 0) this.ProjectTaskSet.Merge(projecttaskset0);
                        }
                    }
                    else
                    {
                        // Without a project filter the group id itself is passed as the user id in
                        // one query.
                        Int64 iCount1 = this.ProjectTaskSet.QueryByValues(this.sSelectedUserId, "", "", StartDate, this.QueryEnd, false, true, "", false);
                    }
                }
                else if (this.nShowUsers == SHOWUSERS.SKILLIST)
                {
                    // SKILLIST and ROLELIST query once per selected user, or once per user and
                    // project pair when a project filter is set, merging non-empty results.
                    for (var i = 0; i < this.SelectedUserIds.Count; i++)
                    {
                        string UserId = this.SelectedUserIds[i];

                        if (this.SelectedProjectIds.Count > 0)
                        {
                            for (var z = 0; z < this.SelectedProjectIds.Count; z++)
                            {
                                string ProjectId = (string)this.SelectedProjectIds[z];

                                var projecttaskset0 = new ProjectTaskSet(this.GlobalVars);
                                Int64 iCount1 = projecttaskset0.QueryByValues(UserId, ProjectId, "", StartDate, this.QueryEnd, false, true, "", false);
                                if (iCount1 > 0) this.ProjectTaskSet.Merge(projecttaskset0);
                            }
                        }
                        else
                        {
                            Int64 iCount1 = this.ProjectTaskSet.QueryByValues(UserId, "", "", StartDate, this.QueryEnd, false, true, "", false);
                        }
                    }
                }
                else if (this.nShowUsers == SHOWUSERS.ROLELIST)
                {
                    for (var i = 0; i < this.SelectedUserIds.Count; i++)
                    {
                        string UserId = this.SelectedUserIds[i];

                        if (this.SelectedProjectIds.Count > 0)
                        {
                            for (var z = 0; z < this.SelectedProjectIds.Count; z++)
                            {
                                string ProjectId = (string)this.SelectedProjectIds[z];

                                var projecttaskset0 = new ProjectTaskSet(this.GlobalVars);
                                Int64 iCount1 = projecttaskset0.QueryByValues(UserId, ProjectId, "", StartDate, this.QueryEnd, false, true, "", false);
                                if (iCount1 > 0) this.ProjectTaskSet.Merge(projecttaskset0);
                            }
                        }
                        else
                        {
                            Int64 iCount1 = this.ProjectTaskSet.QueryByValues(UserId, "", "", StartDate, this.QueryEnd, false, true, "", false);
                        }
                    }
                }
            }
            else
            {
                // Single user with no project filter: projects available to that user are
                // collected first and each one is queried separately.
                ArrayList AllProjectIds = new ArrayList();
                ProjectSet projectset = new BaseDataSet(this.GlobalVars).GetGlobalProjectSet(false);
                projectset.GetProjectsAvailableToUser(this.sSelectedUserId, AllProjectIds);

                Int64 iTaskCnt = AllProjectIds.Count; ;
                // When no projects are available, a single query by user id alone is used instead.
                if (iTaskCnt == 0)
                {
                    Int64 iCount1 = this.ProjectTaskSet.QueryByValues(this.sSelectedUserId, "", "", StartDate, this.QueryEnd, false, true, "", false);
                }
                else
                {
                    for (var z = 0; z < iTaskCnt; z++)
                    {
                        string ProjectId = (string)AllProjectIds[z];
                        ProjectTaskSet projecttaskset0 = new ProjectTaskSet(this.GlobalVars);
                        Int64 iCount1 = projecttaskset0.QueryByValues(this.sSelectedUserId, ProjectId, "", StartDate, this.QueryEnd, false, true, "", false);
                        if (iCount1 > 0) this.ProjectTaskSet.Merge(projecttaskset0);
                    }
                }
            }

            // Must run after all merges so the column names of the final merged table are
            // adjusted.
            CheckStripTableNameFromDataTable();
            Int64 iCount = this.ProjectTaskSet.GetNumRecords();
        }

        //----------------------------------------------------------------
        private void ReadTimeOffTasks()
        {
            // Turns each current or future time-off entry of each selected user into a synthetic
            // task merged into ProjectTaskSet, so time off consumes capacity exactly like work.
            var TimeOffSetPrior = new TimeOffSet(this.GlobalVars);
            // Skips all per-user queries when there are no time-off records at all.
            if (!TimeOffSetPrior.HasRecords()) return;

            int iTaskUserCnt = this.SelectedUserIds.Count;
            for (var z = 0; z < iTaskUserCnt; z++)
            {
                string User = this.SelectedUserIds[z];

                TimeOffSet timeoffset0 = new TimeOffSet(this.GlobalVars);
                Int64 iCount1 = timeoffset0.QueryByValues(User, this.QueryStart, this.QueryEnd);
                if (iCount1 == 0) continue;

                DataTable dt = timeoffset0.Tables["TimeOff"];

                foreach (DataRow dr in dt.Rows)
                {
                    string TimeOffGuid = dr["GUID"].ToString();
                    string Reason = dr["ReasonID"].ToString();
                    string BeginDate = dr["BeginDate"].ToString();
                    string EndDate = dr["EndDate"].ToString();
                    string HoursOff = dr["HoursOff"].ToString();

                    // Missing or invalid dates default to the current moment.
                    DateTime StartDate = DateTime.Now;
                    DateTime FinishDate = DateTime.Now;
                    if (Globals.IsValidDate(BeginDate)) StartDate = Globals.StringToDateTime(BeginDate);
                    if (Globals.IsValidDate(EndDate)) FinishDate = Globals.StringToDateTime(EndDate);
                    // HoursOff is in seconds; converting to hours and back gives the same number,
                    // e.g. 28800 becomes 8 hours and then "28800", which is the unit
                    // RemainingDuration uses for real tasks.
                    double dHrs = Globals.StringToDouble(HoursOff) / 3600.0;
                    string sRemain = (dHrs * 3600).ToString();

                    // Entries that have already ended are ignored.
                    if (FinishDate < System.DateTime.Now) continue;

                    var toffreasonset = new TimeOffReasonSet(this.GlobalVars);
                    toffreasonset.QueryById(Reason);
                    string sReason = toffreasonset.GetValue(COLM_NAME);
                    string sName = string.Format("TIME OFF: {0}", sReason);

                    var timeofftask = new ProjectTaskSet(this.GlobalVars);
                    timeofftask.CreateRecord();
                    // The "TIMEOFFID:" prefix is what GetProjectTaskToolTip uses to spot a
                    // time-off task, and the UserText1 marker is what AddHoursToTimePeriod uses.
                    timeofftask.SetValue("GUID", "TIMEOFFID:" + TimeOffGuid);
                    timeofftask.SetValue(COLM_NAME, sName);
                    timeofftask.SetValue("StartDate", BeginDate);
                    timeofftask.SetValue("FinishDate", EndDate);
                    timeofftask.SetValue("DueDate", EndDate);
                    timeofftask.SetValue("Duration", sRemain);
                    timeofftask.SetValue("RemainingDuration", sRemain);
                    timeofftask.SetValue("ActualWork", "0");
                    timeofftask.SetValue("UserText1", "FAKETIMEOFFRECORD");

                    // Assigns the synthetic task to the one user whose time off it represents.
                    timeofftask.SetAssignmentByIds(User);

                    // Compares row counts around the merge and throws when the synthetic record
                    // was not added.
                    Int64 iCount = this.ProjectTaskSet.GetNumRecords();
                    this.ProjectTaskSet.Merge(timeofftask);
                    Int64 iCount2 = this.ProjectTaskSet.GetNumRecords();
                    if (iCount2 <= iCount) throw new ArgumentException("TIME OFF task record not added to list of project tasks");

                    this.TimeOffTasks.Add(timeofftask);
                }
            }
        }

        //----------------------------------------------------------------
        private void CheckStripTableNameFromDataTable()
        {
            // Only for MS Access: merged column names carry a "ProjectTasks." prefix, and removing
            // it lets later code read columns such as StartDate and GUID by their bare names.
            if (!GlobalVars.bMsAccess)
                return;

            if (this.ProjectTaskSet == null)
                return;

            if (this.ProjectTaskSet.Tables == null || this.ProjectTaskSet.Tables.Count == 0)
                return;

            DataTable dtInProjectTask = this.ProjectTaskSet.Tables[0];
            for (var cntir = 0; cntir < dtInProjectTask.Columns.Count; cntir++)
            {
                var dcInTask = dtInProjectTask.Columns[cntir];
                dcInTask.ColumnName = dcInTask.ColumnName.Replace("ProjectTasks.", "");
            }
        }

        //----------------------------------------------------------------
        private void ReadProjectPercTasks()
        {
        }

        //----------------------------------------------------------------
        private ProjectTaskSet FindTimeOffTaskById(string sTimeOffProjectTaskId)
        {
            // Case-insensitive GUID match over the synthetic time-off sets; returns null for an
            // empty id or no match.
            if (string.IsNullOrEmpty(sTimeOffProjectTaskId)) return null;

            foreach (var ProjectTaskSet in this.TimeOffTasks)
            {
                if (string.Compare(sTimeOffProjectTaskId, ProjectTaskSet.GetGUID(), true) == 0)
                    return ProjectTaskSet;
            }
            return null;
        }

        //----------------------------------------------------------------
        private void BuildTimePeriods()
        {
            // Builds the bucket list from the aligned start until QueryEnd, then appends the After
            // bucket when requested.
            if (this.nViewType == VIEWTYPE.ALERTSGRID)
                return;

            // Auto choice by range length: up to 32 days gives days, up to 64 weeks, up to 366
            // months, longer years. The default 90-day range gives months; quarters are never
            // auto-selected.
            if (this.nTimePeriod == TIMEPERIOD.NONE)
            {
                this.nTimePeriod = TIMEPERIOD.MONTH;
                TimeSpan ts = this.QueryEnd - this.QueryStart;
                if (ts.TotalDays <= 32) this.nTimePeriod = TIMEPERIOD.DAY;
                else if (ts.TotalDays <= 64) this.nTimePeriod = TIMEPERIOD.WEEK;
                else if (ts.TotalDays <= 366) this.nTimePeriod = TIMEPERIOD.MONTH;
                else if (ts.TotalDays > 366) this.nTimePeriod = TIMEPERIOD.YEAR;
            }

            if (this.nViewType == VIEWTYPE.NONE)
                this.nViewType = VIEWTYPE.RESALLOCBAR;

            // Starting at the earliest task start lets hours of older tasks land in hidden buckets
            // that ConsolidateBeforeTimePeriods later folds into Before.
            DateTime StartDate = GetStartOfTimePeriod();
            this.iBars = 0;
            this.TimePeriods = new ArrayList();

            // Each bucket's end becomes the next one's start, so buckets tile the timeline with no
            // gaps; the last one may extend past QueryEnd.
            while (StartDate < this.QueryEnd)
            {
                TimePeriod tp = new TimePeriod(this.GlobalVars);
                string sLabelX = "";
                DateTime EndDate = GetPeriodEndingDate(StartDate, ref sLabelX);
                int iHours = GetHoursInPeriod(StartDate, EndDate);

                tp.StartDate = StartDate;
                tp.EndDate = EndDate;
                // A bucket is visible when it ends after QueryStart. With QueryStart on 15 March
                // and monthly buckets, February is hidden and March (1 March to 1 April) is
                // visible.
                tp.bVisible = (StartDate >= this.QueryStart || EndDate > this.QueryStart);
                // Per-user capacity is weekday hours in the bucket and group capacity multiplies
                // by members; a month with 22 weekdays gives 176 per user and 528 for a group of
                // 3.
                tp.dNominalPerUser = iHours;
                tp.dNominalValue = iHours * this.iUsersInGroup;
                tp.sLabel = sLabelX;
                this.TimePeriods.Add(tp);
                if (tp.bVisible) this.iBars++;

                StartDate = EndDate;
            }

            // Open-ended bucket from QueryEnd over the next 2000 days with the sentinel capacity,
            // so it can absorb hours that do not fit inside the range; per-user capacity 0 keeps
            // it out of per-user figures.
            if (this.bIncludeAfterValue)
            {
                string sLabel1 = "After";
                TimePeriod tp = new TimePeriod(this.GlobalVars);
                tp.StartDate = this.QueryEnd;
                tp.EndDate = this.QueryEnd.AddDays(2000);
                tp.bVisible = true;
                tp.bAfter = true;
                tp.dNominalPerUser = 0;
                tp.dNominalValue = MAX_NOMINAL;
                tp.sLabel = sLabel1;
                this.TimePeriods.Add(tp);
                this.iBars++;
            }
        }

        //----------------------------------------------------------------
        private DateTime GetProjectStartDate()
        {
            // Returns the earliest valid task StartDate, but never later than now, truncated to
            // midnight; with no tasks it returns today.
            DateTime dt = DateTime.Now;

            DataTable dtNames = this.ProjectTaskSet.Tables["ProjectTasks"];
            if (dtNames == null)
                return dt;
            foreach (DataRow dr in dtNames.Rows)
            {
                string sName = dr[COLM_NAME].ToString();

                string StartDate = dr["StartDate"].ToString();
                if (StartDate != null && StartDate.Length > 0 && Globals.IsValidDate(StartDate))
                {
                    DateTime dt1 = Globals.StringToDateTime(StartDate);
                    if (dt1 < dt)
                        dt = dt1;
                }
            }
            dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
            return dt;
        }

        //----------------------------------------------------------------
        private DateTime GetStartOfTimePeriod()
        {
            // Moves the start date back to the boundary of the chosen bucket size. DAY needs no
            // change. WEEK steps back to iWS. MONTH steps back to the 1st.
            DateTime dt = GetProjectStartDate();

            switch (this.nTimePeriod)
            {
                case TIMEPERIOD.WEEK:
                    {
                        while (dt.DayOfWeek != this.iWS)
                            dt = dt.AddDays(-1);
                    }
                    break;
                case TIMEPERIOD.MONTH:
                    {
                        while (dt.Day != 1)
                            dt = dt.AddDays(-1);
                    }
                    break;
                // Steps back 8 days at a time until the date is in the first month of its quarter,
                // then back to the 1st: 20 May steps to 12 May, 4 May, 26 April, then 1 April.
                case TIMEPERIOD.QUARTER:
                    {
                        int iMonth = dt.Month;
                        int iQuarter = iMonth;
                        if (iMonth >= 1 && iMonth <= 3) iQuarter = 1;
                        if (iMonth >= 4 && iMonth <= 6) iQuarter = 4;
                        if (iMonth >= 7 && iMonth <= 9) iQuarter = 7;
                        if (iMonth >= 10 && iMonth <= 12) iQuarter = 10;
                        while (dt.Month != iQuarter)
                            dt = dt.AddDays(-8);
                        while (dt.Day != 1)
                            dt = dt.AddDays(-1);
                    }
                    break;
                // Steps back 28 days at a time until the date is in January, then back to the 1st:
                // 10 March goes to 10 February, 13 January, then 1 January.
                case TIMEPERIOD.YEAR:
                    {
                        while (dt.Month != 1)
                            dt = dt.AddDays(-28);
                        while (dt.Day != 1)
                            dt = dt.AddDays(-1);
                    }
                    break;
            }
            dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
            return dt;
        }

        //----------------------------------------------------------------
        private DateTime GetPeriodEndingDate(DateTime StartDate, ref string sLabel)
        {
            // Returns the start of the next bucket and sets the label. MONTH adds 26 days and then
            // moves forward to the 1st, so 1 March gives 27 March and then 1 April. QUARTER adds
            // 86 days, so 1 January gives 28 March and then 1 April. Both rely on StartDate
            // already being the 1st of a month.
            DateTime dt = StartDate;

            switch (this.nTimePeriod)
            {
                case TIMEPERIOD.DAY:
                    dt = dt.AddDays(1);
                    sLabel = StartDate.ToShortDateString();
                    break;
                case TIMEPERIOD.WEEK:
                    dt = dt.AddDays(7);
                    sLabel = StartDate.ToShortDateString();
                    break;
                case TIMEPERIOD.MONTH:
                    {
                        dt = dt.AddDays(26);
                        while (dt.Day != 1)
                            dt = dt.AddDays(1);
                        sLabel = StartDate.ToShortDateString();
                        sLabel = Globals.GetMonthYearString(StartDate);
                    }
                    break;
                case TIMEPERIOD.QUARTER:
                    {
                        dt = dt.AddDays(86);
                        while (dt.Day != 1)
                            dt = dt.AddDays(1);
                        sLabel = StartDate.ToShortDateString();
                        sLabel = Globals.GetQuarterString(StartDate);
                    }
                    break;
                case TIMEPERIOD.YEAR:
                    dt = dt.AddYears(1);
                    sLabel = StartDate.Year.ToString();
                    break;
            }
            // Truncated to midnight so bucket boundaries compare cleanly with other midnight
            // dates.
            dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
            return dt;
        }

        //----------------------------------------------------------------
        private int GetHoursInPeriod(DateTime StartDate, DateTime EndDate)
        {
            // Counts Monday to Friday days from StartDate up to but not including EndDate at
            // iHoursPerDay each; a Monday-to-Monday week gives 5 × 8 = 40 hours. Holidays are not
            // considered.
            int iHours = 0;

            for (var dt = StartDate; dt < EndDate; dt = dt.AddDays(1))
            {
                var day = dt.DayOfWeek;
                if (day == DayOfWeek.Sunday)
                    continue;
                if (day == DayOfWeek.Saturday)
                    continue;

                iHours += (int)this.iHoursPerDay;
            }

            return iHours;
        }

        //----------------------------------------------------------------
        private void FillTimePeriods()
        {
            if (this.nViewType == VIEWTYPE.ALERTSGRID)
                return;

            // LINELIST uses the assembly-line fill; every other list type spreads task hours.
            if (this.nShowUsers != SHOWUSERS.LINELIST) FillTaskTimePeriods();
            else if (this.nShowUsers == SHOWUSERS.LINELIST) FillAssyLineTimePeriods();
        }

        //----------------------------------------------------------------
        private void FillTaskTimePeriods()
        {
            // Spreads every task's hours over the buckets, then post-processes them. Dated tasks
            // are placed before undated ones so that undated work only fills capacity left after
            // scheduled work.
            DataTable dtProjectTasks = this.ProjectTaskSet.Tables["ProjectTasks"];
            if (dtProjectTasks == null)
                return;

            //  Pass 1 - Add task hours to time percent records
            foreach (DataRow dr in dtProjectTasks.Rows)
            {
                string sName = dr[COLM_NAME].ToString();

                double dTotReqd = FillTimePeriodsWithTimephased(dr);

                if (dTotReqd > 0)
                {
                    AddEmptyTaskContribution(dr);
                }
            }

            //  Pass 2 - Add task hours to all tasks with a start date, so we get the earliest starting tasks approximately right.
            foreach (DataRow dr in dtProjectTasks.Rows)
            {
                string sName = dr[COLM_NAME].ToString();
                string StartDate = dr["StartDate"].ToString();
                double dHrs = Globals.StringToDouble(dr["RemainingDuration"].ToString()) / 3600.0;

                // A task counts as dated when its StartDate parses and its year is after 1970; the
                // 1970 date serves as the "no date" marker in all allocation code.
                if (StartDate != null && StartDate.Length > 0 && Globals.IsValidDate(StartDate))
                {
                    DateTime dtStart = Globals.StringToDateTime(StartDate);
                    if (dtStart.Year > 1970)
                        FillTimePeriods(dr);
                }
            }

            //  Pass 3 - Add task hours to all tasks without a start date.  These fill buckets, particularly backlog, which are empty.
            foreach (DataRow dr in dtProjectTasks.Rows)
            {
                string Guid = dr["GUID"].ToString();
                string sName = dr[COLM_NAME].ToString();
                string StartDate = dr["StartDate"].ToString();
                double dHrs = Globals.StringToDouble(dr["RemainingDuration"].ToString()) / 3600.0;

                // Only tasks whose StartDate is empty go through this pass, filling free capacity
                // bucket by bucket.
                if (StartDate == null || StartDate.Length == 0)
                {
                    FillTimePeriods(dr);
                }
            }


            //  Make sure data table of results has a single before bucket.
            ConsolidateBeforeTimePeriods();

            //  Convert chart type from allocation to availability, if required
            if (this.nViewType == VIEWTYPE.AVAILBAR)
                ConvertToAvailability();

            //  Convert chart type from allocation to resource requirements, if required
            if (this.nViewType == VIEWTYPE.RESREQBAR || this.nViewType == VIEWTYPE.RESREQGRID)
                ConvertToResRequirements();
        }

        //----------------------------------------------------------------
        private void FillTimePeriods(DataRow TaskRow)
        {
            // Places one task's remaining hours into buckets starting at its first bucket, letting
            // AddHoursToTimePeriod consume hours and advance the running start date until nothing
            // is left or the buckets run out.
            if (TaskRow == null) return;

            DateTime dtNow = DateTime.Now;
            string sName = TaskRow[COLM_NAME].ToString();
            string Guid = TaskRow["GUID"].ToString();
            string StartDate = TaskRow["StartDate"].ToString();
            string DueDate = TaskRow["DueDate"].ToString();
            string RemainingDuration = TaskRow["RemainingDuration"].ToString();
            // RemainingDuration is stored in seconds; tasks with nothing left are skipped.
            double dDurationHours = Globals.StringToDouble(RemainingDuration) / 3600.0;
            if (dDurationHours <= 0) return;

            int iAssignedUsers = new ProjectTaskSet(this.GlobalVars).CountAssignedUsers(TaskRow, true);

            //--------------------------------------------------------
            DateTime dtStartDate = new DateTime(1970, 1, 1);
            DateTime dtDueDate = new DateTime(1970, 1, 1);
            if (StartDate != null && StartDate.Length > 0 && Globals.IsValidDate(StartDate))
                dtStartDate = Globals.StringToDateTime(StartDate);
            if (DueDate != null && DueDate.Length > 0 && Globals.IsValidDate(DueDate))
                dtDueDate = Globals.StringToDateTime(DueDate);

            //Don't allow task to start in the past
            if (dtStartDate.Year > 1970 && dtStartDate < dtNow && dtDueDate > dtNow)
                dtStartDate = dtNow;

            //--------------------------------------------------------
            dDurationHours = GetTaskHoursByPercentage(TaskRow, iAssignedUsers, dDurationHours);

            double dHrsPerDay = 0;
            // Without both dates the daily rate stays 0, and AddHoursToTimePeriod falls back to
            // iHoursPerDay.
            if (dtStartDate.Year > 1970 && dtDueDate.Year > 1970)
                dHrsPerDay = GetAverageHoursPerWorkingDay(TaskRow, iAssignedUsers, dDurationHours);

            // A negative index means no bucket fits the task, so none of its hours are placed.
            int iIdxStart = FindFirstTimePeriod(TaskRow);
            if (iIdxStart < 0) return;

            int iTP = this.TimePeriods.Count;
            for (var iIdx = iIdxStart; iIdx < iTP; iIdx++)
            {
                var tp = (TimePeriod)this.TimePeriods[iIdx];

                //Don't bother to fill a time period with nominal hours that are already full.
                if (dtStartDate.Year <= 1970) //No specified start date.
                {
                    if (tp.dTotalValue >= tp.dNominalValue)
                        continue;
                }

                AddHoursToTimePeriod(tp, TaskRow, iAssignedUsers, ref dDurationHours, ref dtStartDate, dtDueDate, dHrsPerDay);
                if (dDurationHours <= 0)
                    break;
            }
        }

        //----------------------------------------------------------------
        private double GetTaskHoursByPercentage(DataRow TaskRow, int iAssignedUsers, double dDurationHours)
        {
            // Returns the part of a task's hours attributable to the selected users. Without
            // percentages: 30 hours over 3 assignees with one selected user gives 10 hours, while
            // a selected group of 5 gives all 30.
            if (TaskRow == null) return dDurationHours;

            DateTime dtNow = DateTime.Now;
            string sName = TaskRow[COLM_NAME].ToString();
            string Guid = TaskRow["GUID"].ToString();
            string AssignPerc = TaskRow["AssignPerc"].ToString();

            bool bHasPerc = (AssignPerc.Length > 0);
            // A task with no counted assignees is treated as having one.
            iAssignedUsers = Math.Max(iAssignedUsers, 1);
            double dHrsPerAssn = dDurationHours / iAssignedUsers;

            if (!bHasPerc)
            {
                dDurationHours = dHrsPerAssn * Math.Min(iAssignedUsers, this.iSelectedUsers);
            }
            else
            {
                //parse a delimited string to divy up the task hours according to percent specifications.
                List<string> UserGuids = new List<string>();
                ArrayList PercValues = new ArrayList();
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(this.GlobalVars);
                ProjectTaskSet.QueryById(Guid);
                ProjectTaskSet.GetAssignPercUserIds(ref UserGuids, ref PercValues);
                bool bFoundUser = false;
                double dHrsForAnyUser = 0;

                int iCntG = UserGuids.Count;
                for (int g = 0; g < iCntG; g++)
                {
                    string guid = UserGuids[g];
                    double dListedPerc = (double)PercValues[g];
                    double dHrsForThisUser = dDurationHours * (dListedPerc / 100.0);

                    bool bFoundInSel = (this.SelectedUserIds.IndexOf(guid) >= 0);
                    bool bFoundSelClan = bFoundInSel;
                    bool bFoundUserClan = false;
                    var usr = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);

                    // A listed group id is checked against each selected user through
                    // IsAncestorOfUser, stopping at the first link found.
                    if (usr.IsGroup(guid))
                    {
                        for (int s = 0; s < this.SelectedUserIds.Count; s++)
                        {
                            string selid = this.SelectedUserIds[s];
                            if (usr.IsAncestorOfUser(selid, guid))
                            {
                                bFoundUserClan = true;
                                break;
                            }
                        }
                    }

                    if (bFoundSelClan || bFoundInSel)
                    {
                        dHrsForAnyUser += dHrsForThisUser;
                        bFoundUser = true;
                    }
                    else if (bFoundUserClan)
                    {
                        int iUsrClanCnt = usr.CountUsersInClan(guid);
                        dHrsForThisUser = dHrsForThisUser / iUsrClanCnt;
                        dHrsForThisUser = dHrsForThisUser * this.iSelectedUsers;
                        dHrsForAnyUser += dHrsForThisUser;
                        bFoundUser = true;
                    }
                }
                if (bFoundUser)
                    dDurationHours = dHrsForAnyUser;
            }

            return dDurationHours;
        }

        //----------------------------------------------------------------
        private double GetAverageHoursPerWorkingDay(DataRow TaskRow, int iAssignedUsers, double dDurationHours)
        {
            // Average hours per person per working day: 40 hours over 10 weekdays with 2 assignees
            // and a group of 3 gives 4 / min(3, 2) = 2. When there are no working days the whole
            // hour total is returned.
            string Guid = (string)TaskRow["GUID"];
            int iDays = GetNumWorkingDays(TaskRow);
            if (iDays == 0) return dDurationHours;

            double dAverageHrsPerDay = dDurationHours / iDays;

            iAssignedUsers = Math.Max(iAssignedUsers, 1);
            dAverageHrsPerDay /= Math.Min(this.iUsersInGroup, iAssignedUsers);

            return dAverageHrsPerDay;
        }

        //----------------------------------------------------------------
        private int GetNumWorkingDays(DataRow TaskRow)
        {
            // Counts weekdays from start up to but not including the due date, applying the same
            // "running tasks start now" rule as FillTimePeriods so the rate matches the placement.
            // Missing dates leave both at 1970 and give 0.
            if (TaskRow == null) return 0;

            DateTime dtNow = DateTime.Now;
            string sName = TaskRow[COLM_NAME].ToString();
            string sStartDate = TaskRow["StartDate"].ToString();
            string sDueDate = TaskRow["DueDate"].ToString();

            DateTime dtStartDate = new DateTime(1970, 1, 1);
            DateTime dtDueDate = new DateTime(1970, 1, 1);
            if (sStartDate != null && sStartDate.Length > 0 && Globals.IsValidDate(sStartDate)) dtStartDate = Globals.StringToDateTime(sStartDate);
            if (sDueDate != null && sDueDate.Length > 0 && Globals.IsValidDate(sDueDate)) dtDueDate = Globals.StringToDateTime(sDueDate);
            if (dtStartDate.Year > 1970 && dtStartDate < dtNow && dtDueDate > dtNow) dtStartDate = dtNow;

            int iDays = 0;
            for (var dt = dtStartDate; dt < dtDueDate; dt = dt.AddDays(1))
            {
                var day = dt.DayOfWeek;
                if (day == DayOfWeek.Sunday)
                    continue;
                if (day == DayOfWeek.Saturday)
                    continue;

                iDays++;
            }

            return iDays;
        }


        //----------------------------------------------------------------
        private int FindFirstTimePeriod(DataRow TaskRow)
        {
            // Returns the index of the bucket where a task's hours begin, or -1. A task whose set
            // cannot be loaded through GetProjectTaskSet also yields -1.
            if (TaskRow == null) return -1;

            string Guid = TaskRow["GUID"].ToString();
            ProjectTaskSet pts = new BaseDataSet(this.GlobalVars).GetProjectTaskSet(Guid, false);
            if (pts == null) return -1;

            DateTime dtNow = DateTime.Now;
            string sName = TaskRow[COLM_NAME].ToString();
            string StartDate = TaskRow["StartDate"].ToString();
            string DueDate = TaskRow["DueDate"].ToString();
            string RemainingDuration = TaskRow["RemainingDuration"].ToString();
            double dDurationHours = Globals.StringToDouble(RemainingDuration) / 3600.0;

            DateTime dtStartDate = new DateTime(1970, 1, 1);
            DateTime dtDueDate = new DateTime(1970, 1, 1);
            if (StartDate != null && StartDate.Length > 0 && Globals.IsValidDate(StartDate))
                dtStartDate = Globals.StringToDateTime(StartDate);
            if (DueDate != null && DueDate.Length > 0 && Globals.IsValidDate(DueDate))
                dtDueDate = Globals.StringToDateTime(DueDate);

            //Don't allow task to start in the past
            if (dtStartDate.Year > 1970 && dtStartDate < dtNow && dtDueDate > dtNow)
                dtStartDate = dtNow;

            // The project start date bounds where undated work may begin; dates before 1970 fall
            // back to now.
            DateTime dtStart = pts.GetProjectStartDate();
            if (dtStart.Year < 1970)
                dtStart = DateTime.Now;

            int iTP = this.TimePeriods.Count;
            for (int iTPCnt = 0; iTPCnt < iTP; iTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];

                // Dated tasks go into the bucket containing their start date; a start outside
                // every bucket returns -1.
                if (dtStartDate.Year > 1970)
                {
                    if (dtStartDate >= tp.StartDate && dtStartDate < tp.EndDate)
                        return iTPCnt;
                }
                else //No specified start date.
                {
                    // Undated tasks take the first bucket starting today or later that ends after
                    // the project start and still has spare capacity.
                    if (tp.StartDate < DateTime.Now.Date) continue;

                    if (tp.EndDate > dtStart && tp.dTotalValue < tp.dNominalValue)
                        return iTPCnt;
                }
            }

            return -1;
        }

        //----------------------------------------------------------------
        private void AddHoursToTimePeriod(TimePeriod TimePeriod, DataRow TaskRow, int iAssignedUsers,
            ref double dDurationHours, ref DateTime TaskStart, DateTime DueDate, double dAverageHrsPerDay)
        {
            // Places part of a task into one bucket and updates the running state by reference:
            // dDurationHours loses the placed hours and TaskStart moves to where the next bucket
            // continues. It also records the task contribution, per-user shares, record id and
            // tooltip on the bucket.
            double dHrs = 0;

            if (TimePeriod == null)
                return;
            if (TaskRow == null)
                return;

            DateTime dtNow = DateTime.Now;
            string sName = TaskRow[COLM_NAME].ToString();
            string Guid = TaskRow["GUID"].ToString();
            string ProjectId = TaskRow["ProjectID"].ToString();
            string Subproject = TaskRow["SubsystemID"].ToString();
            string RemainingDuration = TaskRow["RemainingDuration"].ToString();
            string UserText1 = TaskRow["UserText1"].ToString();
            ProjectSet ProjectSet = new BaseDataSet(this.GlobalVars).GetGlobalProjectSet(false);
            UserSet UserSet = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);

            // Synthetic time-off tasks always count as one assignee so the whole block lands on
            // that one user.
            bool bTimeOffTask = (UserText1 == "FAKETIMEOFFRECORD");
            if (bTimeOffTask)
                iAssignedUsers = 1;

            // Dated branch: walks calendar days from TaskStart to the bucket's end, adding the
            // team's daily rate on weekdays until the remaining hours are reached.
            if (TaskStart.Year > 1970)
            {
                int iTotalCalendarDaysToFinish = 0;

                // Team rate is the per-person daily rate, or iHoursPerDay when none was computed,
                // times the smaller of group size and assignee count.
                double dAvgHrsPerDayForTeam = (dAverageHrsPerDay == 0 ? this.iHoursPerDay : dAverageHrsPerDay) * Math.Min(this.iUsersInGroup, iAssignedUsers);
                double dHrsAllocatedForTask = 0;
                double dHrsRemainingAfterFirstDay = 0; //acts also as flag for not first day.
                int iHours = TaskStart.Hour;
                if (iHours < 8) iHours = 8;  //Changed code here to handle tasks that may be starting at 4 am or 6 pm
                // Hours already lost on the first day: a 10:00 start loses 2 hours; afternoon
                // starts also lose the four morning hours plus the hours after 13:00, so 15:00
                // loses 2 + 4 = 6 and 13:00 loses 4.
                if (iHours <= 12) dHrsRemainingAfterFirstDay = (iHours - 8);
                else dHrsRemainingAfterFirstDay = Math.Max(iHours - 13, 0) + 4;

                for (var dt = TaskStart; dt < TimePeriod.EndDate; dt = dt.AddDays(1))
                {
                    var day = dt.DayOfWeek;
                    if (day != DayOfWeek.Sunday && day != DayOfWeek.Saturday)
                        dHrsAllocatedForTask += dAvgHrsPerDayForTeam;

                    //  subtract off the hours if the task starts after the morning.
                    iTotalCalendarDaysToFinish++;
                    if (dHrsRemainingAfterFirstDay > 0)
                    {
                        // The first-day loss is taken once, on the first day walked, and the total
                        // cannot go below 0.
                        dHrsAllocatedForTask -= dHrsRemainingAfterFirstDay;
                        dHrsAllocatedForTask = Math.Max(0, dHrsAllocatedForTask);

                        dHrsRemainingAfterFirstDay = 0;
                    }

                    // Caps the placement at what remains; e.g. a Wednesday 08:00 start at 8 hours
                    // a day with 20 hours left gives 8, 16, then 24, capped to 20 after 3 days.
                    if (dHrsAllocatedForTask >= dDurationHours)
                    {
                        dHrsAllocatedForTask = dDurationHours;
                        break;
                    }
                }

                // The next bucket resumes after the days walked, at 08:00; in the example above
                // that is Saturday 08:00.
                TaskStart = TaskStart.AddDays(iTotalCalendarDaysToFinish);
                TaskStart = new DateTime(TaskStart.Year, TaskStart.Month, TaskStart.Day, 8, 0, 0);

                dHrs = dHrsAllocatedForTask;
            }
            else //No specified start date.
            {
                // Undated branch: takes the smaller of the remaining hours and the bucket's free
                // capacity, and nothing when the bucket is already full.
                double dAvailHrs = TimePeriod.dNominalValue - TimePeriod.dTotalValue;
                if (dAvailHrs > 0)
                {
                    if (dAvailHrs >= dDurationHours)
                        dHrs = dDurationHours;
                    else
                        dHrs = dAvailHrs;
                }
            }

            if (dHrs > 0)
            {
                // Uses the cached task set, the synthetic one for time-off tasks, or an empty set
                // when neither is found, so later calls always have an object.
                ProjectTaskSet ProjectTaskSet = new BaseDataSet(this.GlobalVars).GetProjectTaskSet(Guid, false);

                if (bTimeOffTask)
                    ProjectTaskSet = FindTimeOffTaskById(Guid);

                if (ProjectTaskSet == null)
                    ProjectTaskSet = new ProjectTaskSet(this.GlobalVars);

                string UserList = ProjectTaskSet.RenderCompleteListOfAssignedUserIds();

                // Remaining hours are reduced in hours before any unit conversion below, so the
                // running total stays in hours.
                dDurationHours = (dDurationHours - dHrs);
                int iRemain = (int)(dHrs * 3600);   //dDurationHours must be the remaining value of the whole task.
                // Undated placements are marked as filler.
                bool bFiller = (TaskStart.Year <= 1970);

                // Requirement views record headcount instead of hours: hours ÷ per-user capacity,
                // with 40 used when that capacity is 0 as in Before and After. 88 hours in a month
                // with 176 per-user hours becomes 0.5.
                double dDivide1 = TimePeriod.dNominalPerUser;
                if (dDivide1 == 0) dDivide1 = 40;
                if (nViewType == VIEWTYPE.RESREQBAR || nViewType == VIEWTYPE.RESREQGRID) dHrs /= dDivide1;

                TaskContribution Task = new TaskContribution();
                Task.sGuid = Guid;
                Task.sName = sName;
                Task.dHours = dHrs;
                Task.sUserGuids = UserList;
                Task.sProjectName = ProjectSet.GetValue(ProjectId, COLM_NAME);
                Task.sProjectId = ProjectId;
                Task.sSubprojectId = Subproject;
                Task.bFiller = bFiller;
                Task.bTimeOffTask = bTimeOffTask;

                AddResourceContributions(Task, ProjectTaskSet, dHrs);

                // Guids and Tasks are appended together so they stay index-aligned; consolidation
                // and the grid totals read them by shared index.
                TimePeriod.dTotalValue += dHrs;
                TimePeriod.Guids.Add(Guid);
                TimePeriod.Tasks.Add(Task);

                // Adds the GUID only when its text is not already found in the list.
                if (this.sRecordIds.IndexOf(Guid) == -1)
                {
                    if (!string.IsNullOrEmpty(this.sRecordIds))
                        this.sRecordIds += ",";
                    this.sRecordIds += Guid;
                }

                AddProjectTaskToolTip(TimePeriod, ProjectTaskSet);
            }
        }

        //----------------------------------------------------------------
        private void AddResourceContributions(TaskContribution TaskContribution, ProjectTaskSet ProjectTaskSet, double dAllocateHours)
        {
            // Builds per-user shares of a placement, only for selected users who are assigned to
            // the task. When the task has no assignees, the project's org-object assignments are
            // used instead. Each share is the placed amount ÷ min(group size, assignee count), so
            // 12 hours with 3 assignees in a group of 5 gives 4 each.
            UserSet usrset1_ = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);

            List<string> AssignedUserIds = new List<string>();
            ProjectTaskSet.GetAllAssignedUserIds(ref AssignedUserIds);
            Int64 iCnt = AssignedUserIds.Count;

            if (iCnt == 0)
            {
                string ProjectId = ProjectTaskSet.GetValue("ProjectID");
                OrgObjectSet OrgObjectSet = new OrgObjectSet(this.GlobalVars);
                OrgObjectSet.QueryObjectAssignments(ProjectId, ref AssignedUserIds);
                iCnt = AssignedUserIds.Count;
            }

            iCnt = Math.Max(iCnt, 1);
            double dHrs = dAllocateHours / Math.Min(this.iUsersInGroup, iCnt);
            int iSelUserCnt = this.SelectedUserIds.Count;

            for (int iSelUserIdx = 0; iSelUserIdx < iSelUserCnt; iSelUserIdx++)
            {
                string seluserguid = this.SelectedUserIds[iSelUserIdx];
                int index = AssignedUserIds.IndexOf(seluserguid);
                if (index == -1) continue;

                RsrcContribution Rsrc = new RsrcContribution();
                Rsrc.sGuid = seluserguid;
                Rsrc.sName = usrset1_.GetValue(seluserguid, COLM_USER);
                Rsrc.dHours = dHrs;
                Rsrc.bTimephased = false;
                TaskContribution.Resources.Add(Rsrc);
            }
        }

        //----------------------------------------------------------------
        private void AddProjectTaskToolTip(TimePeriod TimePeriod, string sProjectTaskId)
        {
            // Looks the task set up by id and adds its tooltip only when it is found.
            ProjectTaskSet ProjectTaskSet = new BaseDataSet(this.GlobalVars).GetProjectTaskSet(sProjectTaskId, false);

            if (ProjectTaskSet != null)
                AddProjectTaskToolTip(TimePeriod, ProjectTaskSet);
        }

		//----------------------------------------------------------------
		private void AddProjectTaskToolTip(TimePeriod TimePeriod, ProjectTaskSet ProjectTaskSet)
        {
            // Each distinct tooltip line is added to the bucket once, even when the same task
            // contributes several times.
            string sToolTip = GetProjectTaskToolTip(ProjectTaskSet);

            if (!string.IsNullOrEmpty(sToolTip))
            {
                if (TimePeriod.Names.IndexOf(sToolTip) < 0)
                    TimePeriod.Names.Add(sToolTip);
            }
        }

        //----------------------------------------------------------------
        private string GetProjectTaskToolTip(ProjectTaskSet ProjectTaskSet)
        {
            // Builds "start, remaining, assigned users, project/task" for a task; time-off tasks
            // omit the project part. An empty start date reads as "As soon as possible" and a
            // missing project as "No project". Empty or recordless sets give an empty string,
            // which callers skip.
            if (ProjectTaskSet == null) return "";

            if (!ProjectTaskSet.HasRecord()) return "";

            string sGuid = ProjectTaskSet.GetGUID();
            bool bIsTimeOffTask = (sGuid.IndexOf("TIMEOFFID:") == 0);
            string sStartDate = ProjectTaskSet.GetStartDateAsString();

            if (string.IsNullOrEmpty(sStartDate))
                sStartDate = "As soon as possible";
            string sRemaining = ProjectTaskSet.GetRemainingAsString();
            string sAssignedUser = ProjectTaskSet.GetAssignedUsersAsString();
            string sProject = ProjectTaskSet.GetProjectName();
            if (string.IsNullOrEmpty(sProject))
                sProject = "No project";
            string sTaskName = ProjectTaskSet.GetName();

            string sToolTip = "";
            sToolTip += sStartDate;
            sToolTip += ", ";
            sToolTip += sRemaining;
            sToolTip += ", ";
            sToolTip += sAssignedUser;
            sToolTip += ", ";
            if (!bIsTimeOffTask)
            {
                sToolTip += sProject;
                sToolTip += "/";
            }
            sToolTip += sTaskName;

            return sToolTip;
        }

        //----------------------------------------------------------------
        private double FillTimePeriodsWithTimephased(DataRow TaskRow)
        {
            return 0;
        }

        //----------------------------------------------------------------
        private void AddEmptyTaskContribution(DataRow TaskRow)
        {
        }

        //----------------------------------------------------------------
        private void FillAssyLineTimePeriods()
        {
        }

        //----------------------------------------------------------------
        private void ConsolidateBeforeTimePeriods()
        {
            // Folds every leading hidden bucket into one Before bucket, merging contributions of
            // the same task so each task appears once. The walk stops at the first visible bucket,
            // so only buckets before the range are merged.
            string sLabel1 = "Before";
            TimePeriod tpBefore = new TimePeriod(this.GlobalVars);
            // The TimeSpan(2000, 0, 0) is 2000 hours, so the bucket starts about 83 days before
            // QueryStart.
            tpBefore.StartDate = this.QueryStart - new TimeSpan(2000, 0, 0);
            tpBefore.EndDate = this.QueryEnd;
            tpBefore.bVisible = true;
            tpBefore.bBefore = true;
            tpBefore.dNominalPerUser = 0;
            tpBefore.dNominalValue = MAX_NOMINAL;
            tpBefore.sLabel = sLabel1;

            int iItml = this.TimePeriods.Count;
            for (var whole = 0; whole < iItml; whole++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[whole];
                if (!tp.bVisible)
                {
                    // The hours are summed before the time-off filter below, so time off still
                    // counts in the Before total but gets no task entry.
                    tpBefore.dTotalValue += tp.dTotalValue;

                    int iCnt = tp.Guids.Count;
                    int iTaskCnt = tp.Tasks.Count;
                    for (var idx = 0; idx < iTaskCnt; idx++)
                    {
                        TaskContribution tc = tp.Tasks[idx] as TaskContribution;
                        string guid = (string)tp.Guids[idx];

                        if (tc.bTimeOffTask)
                            continue;

                        // Repeated task GUIDs add their hours, user lists and resource
                        // contributions into the existing entry instead of creating a duplicate.
                        int index = tpBefore.Guids.IndexOf(guid);
                        if (index >= 0)
                        {
                            TaskContribution tc2 = tpBefore.Tasks[index] as TaskContribution;
                            tc2.dHours += tc.dHours;
                            if (tc2.sUserGuids.Length > 0 && tc.sUserGuids.Length > 0) tc2.sUserGuids += ",";
                            tc2.sUserGuids += tc.sUserGuids;
                            tc2.CopyResourceContributions(tc);
                            tc2.AddResourceContributionHours(tc);
                        }
                        else
                        {
                            // New entries are copied and marked non-filler, and their tooltip is
                            // added by id.
                            TaskContribution tc2 = new TaskContribution(tc);
                            tc2.bFiller = false;
                            tpBefore.Guids.Add(guid);
                            tpBefore.Tasks.Add(tc2);
                            AddProjectTaskToolTip(tpBefore, tc2.sGuid);
                        }
                    }

                    // Buckets with GUIDs but no task entries contribute GUIDs and tooltips only.
                    if (iTaskCnt == 0)
                    {
                        //  Fill Guids but not Tasks
                        for (var idx = 0; idx < iCnt; idx++)
                        {
                            string guid = (string)tp.Guids[idx];

                            int index = tpBefore.Guids.IndexOf(guid);
                            if (index < 0)
                            {
                                tpBefore.Guids.Add(guid);
                                AddProjectTaskToolTip(tpBefore, guid);
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            // Removes the leading hidden periods, up to the first visible one if there is one.
            while (this.TimePeriods.Count > 0)
            {
                TimePeriod tp2 = (TimePeriod)this.TimePeriods[0];
                if (!tp2.bVisible)
                    this.TimePeriods.RemoveAt(0);
                else
                    break;
            }

            // Without the Before flag, the hidden buckets are still removed, so their hours
            // disappear from the results.
            if (this.bIncludeBeforeValue)
            {
                this.TimePeriods.Insert(0, tpBefore);
                this.iBars++;
            }
        }

        //----------------------------------------------------------------
        private void ConvertToAvailability()
        {
            // Replaces allocation with spare capacity in new buckets: nominal minus allocated,
            // never below 0, so 176 nominal with 150 allocated shows 26. Before and After are
            // removed first, and the new buckets carry no task contributions.
            ArrayList TimePeriodsAvail = new ArrayList();

            // Removes the Before bucket (first) and the After bucket (last) when they are present.
            if (this.TimePeriods.Count > 0 && ((TimePeriod)this.TimePeriods[this.TimePeriods.Count - 1]).bAfter)
            {
                this.TimePeriods.RemoveAt(this.TimePeriods.Count - 1);  //TimePeriods.Count-1 = "After"
                this.iBars--;
            }
            if (this.TimePeriods.Count > 0 && ((TimePeriod)this.TimePeriods[0]).bBefore)
            {
                this.TimePeriods.RemoveAt(0);                           //0 = "Before"
                this.iBars--;
            }

            int iCnt = this.TimePeriods.Count;
            for (var idx = 0; idx < iCnt; idx++)
            {
                TimePeriod TimePeriod = (TimePeriod)this.TimePeriods[idx];

                TimePeriod tp2 = new TimePeriod(this.GlobalVars);
                TimePeriodsAvail.Add(tp2);

                var usrset1_ = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);

                tp2.StartDate = TimePeriod.StartDate;
                tp2.EndDate = TimePeriod.EndDate;
                tp2.dNominalPerUser = TimePeriod.dNominalPerUser;
                tp2.dNominalValue = TimePeriod.dNominalValue;
                tp2.dTotalValue = Math.Max(0, TimePeriod.dNominalValue - TimePeriod.dTotalValue);
                tp2.sLabel = TimePeriod.sLabel;
                tp2.bVisible = TimePeriod.bVisible;
                // Sentinel buckets would otherwise show the whole sentinel as available, so all
                // their values are zeroed.
                if (TimePeriod.dNominalValue == MAX_NOMINAL)
                {
                    tp2.dTotalValue = 0;
                    tp2.dNominalValue = 0;
                    tp2.dNominalPerUser = 0;
                }

                //  Build a text string that lists the available resources and their hours available
                string ToolTipTextArray = "";
                int iUserCnt = this.SelectedUserIds.Count;
                for (int iSelUserIdx = 0; iSelUserIdx < iUserCnt; iSelUserIdx++)
                {
                    string seluserguid = this.SelectedUserIds[iSelUserIdx];

                    double dHrsThisUseAllocated = GetAllocatedHours(seluserguid, TimePeriod);
                    double dHrsAvail = TimePeriod.dNominalPerUser - dHrsThisUseAllocated;
                    if (dHrsAvail > 0)
                    {
                        if (ToolTipTextArray.Length > 0) ToolTipTextArray += "\n";
                        ToolTipTextArray += usrset1_.GetValue(seluserguid, COLM_USER);
                        ToolTipTextArray += ": ";
                        ToolTipTextArray += dHrsAvail.ToString("F2");
                    }
                }
                tp2.sAltValueText = ToolTipTextArray;
            }

            // The list is replaced wholesale, so later steps and the file or database writers see
            // availability rather than allocation.
            this.TimePeriods = new ArrayList();
            this.TimePeriods.AddRange(TimePeriodsAvail);
        }

        //----------------------------------------------------------------
        private double GetAllocatedHours(string sUserId, TimePeriod TimePeriod)
        {
            // Sums a user's hours across all task contributions in one bucket, matching ids
            // case-insensitively.
            double dHrsThisUseAllocated = 0;

            int itasks = TimePeriod.Tasks.Count;
            for (int iTask = 0; iTask < itasks; iTask++)
            {
                TaskContribution tc = TimePeriod.Tasks[iTask] as TaskContribution;

                int irsrc = tc.Resources.Count;
                for (int iRsrc = 0; iRsrc < irsrc; iRsrc++)
                {
                    RsrcContribution rc = tc.Resources[iRsrc] as RsrcContribution;

                    if (string.Compare(rc.sGuid, sUserId, true) == 0)
                        dHrsThisUseAllocated += rc.dHours;
                }
            }

            return dHrsThisUseAllocated;
        }

        //----------------------------------------------------------------
        private void ConvertToResRequirements()
        {
            // Turns capacity into headcount: nominal ÷ per-user capacity is the group size,
            // per-user becomes 1, and totals round up from a quarter, so 1.3 becomes 2 and 1.2
            // becomes 1. Before and After have per-user 0, so their sentinel nominal stays.
            int iCnt = this.TimePeriods.Count;
            for (var idx = 0; idx < iCnt; idx++)
            {
                TimePeriod TimePeriod = (TimePeriod)this.TimePeriods[idx];

                if (TimePeriod.dNominalPerUser != 0)
                    TimePeriod.dNominalValue = TimePeriod.dNominalValue / TimePeriod.dNominalPerUser;
                TimePeriod.dNominalPerUser = 1;
                TimePeriod.dTotalValue = (long)(TimePeriod.dTotalValue + 0.75);
            }
            return;
        }

        //----------------------------------------------------------------
        private bool IsProjectInTasks(string sFindProjectId)
        {
            // True when any loaded task of the project has hours in a visible bucket; decides
            // whether a project row is shown.
            DataTable dtProjectTasks = this.ProjectTaskSet.Tables["ProjectTasks"];
            if (dtProjectTasks == null) return false;

            foreach (DataRow dr in dtProjectTasks.Rows)
            {
                string sName = dr[COLM_NAME].ToString();
                string Guid = dr["GUID"].ToString();
                string ProjectId = dr["ProjectID"].ToString();

                if (string.Compare(ProjectId, sFindProjectId, true) == 0)
                {
                    if (IncludeTaskInGrid(Guid)) return true;
                }
            }

            return false;
        }

        //----------------------------------------------------------------
        private bool IsSubprojectInTasks(string sFindProjectId, string sFindSubprojectId)
        {
            // Same test for a subproject, counting tasks in the subproject or any of its
            // descendants gathered through GetClan.
            DataTable dtProjectTasks = this.ProjectTaskSet.Tables["ProjectTasks"];
            if (dtProjectTasks == null) return false;
            ProjectSet ProjectSet = new BaseDataSet(this.GlobalVars).GetGlobalProjectSet(false);

            ArrayList Subprojects = new ArrayList();
            ProjectSet.GetClan(sFindSubprojectId, Subprojects, false);

            foreach (DataRow dr in dtProjectTasks.Rows)
            {
                string sName = dr[COLM_NAME].ToString();
                string Guid = dr["GUID"].ToString();
                string ProjectId = dr["ProjectID"].ToString();
                string Subproject = dr["SubsystemID"].ToString();

                if (string.Compare(ProjectId, sFindProjectId, true) == 0)
                {
                    if (Subprojects.IndexOf(Subproject) >= 0)
                    {
                        if (IncludeTaskInGrid(Guid)) return true;
                    }
                }
            }

            return false;
        }

        //----------------------------------------------------------------
        private bool IncludeTaskInGrid(string sTaskId)
        {
            // True when the task GUID appears, case-insensitively, in any visible bucket.
            int iItml = this.TimePeriods.Count;
            for (int iTPCnt = 0; iTPCnt < iItml; iTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];
                if (!tp.bVisible) continue;

                int iCnt = tp.Guids.Count;
                for (int iTaskIdx = 0; iTaskIdx < iCnt; iTaskIdx++)
                {
                    string guid = (string)tp.Guids[iTaskIdx];

                    if (string.Compare(sTaskId, guid, true) == 0)
                        return true;
                }
            }

            return false;
        }

        //----------------------------------------------------------------
        private DataRow FindTaskTableRowById(string sFindTaskId)
        {
            // Linear case-insensitive search of the merged task table; null when the GUID is not
            // loaded.
            DataTable dtProjectTasks = this.ProjectTaskSet.Tables["ProjectTasks"];
            if (dtProjectTasks == null) return null;

            foreach (DataRow dr in dtProjectTasks.Rows)
            {
                string sName = dr[COLM_NAME].ToString();
                string Guid = dr["GUID"].ToString();

                if (string.Compare(Guid, sFindTaskId, true) == 0)
                    return dr;
            }

            return null;
        }

        //----------------------------------------------------------------
        private void BuildTableResults()
        {
            // Starts a fresh table on each query, sets the chart binding names, then builds
            // columns and rows for the view family selected by nViewType.
            this.TableResults = new DataTable();
            this.TableResults.TableName = "RaData.TableResults";

            this.SeriesName = "Allocated Hours";
            this.XValueMember = COLM_PERIOD;
            this.YValueMembers = "Allocated Hours";

            this.BarColorColm = COLM_BARCOLOR;
            this.BarTasksColm = COLM_BARTASKS;
            this.TimePeriodColm = COLM_TIMEPERIODOBJ;
            this.ToolTipColm = COLM_TOOLTIP;

            // Chart views get one row per visible bucket with its label, hours as "F2" text, bar
            // colour as ARGB, the live task list and the bucket object itself for drill-down.
            if (this.nViewType == VIEWTYPE.RESALLOCBAR || this.nViewType == VIEWTYPE.AVAILBAR || this.nViewType == VIEWTYPE.RESREQBAR)
            {
                this.TableResults.Columns.Add(COLM_PERIOD);
                this.TableResults.Columns.Add(COLM_ALLOCHRS);
                this.TableResults.Columns.Add(COLM_BARCOLOR);
                this.TableResults.Columns.Add(new DataColumn(COLM_BARTASKS, typeof(ArrayList)));
                this.TableResults.Columns.Add(new DataColumn(COLM_TIMEPERIODOBJ, typeof(TimePeriod)));
                this.TableResults.Columns.Add(COLM_TOOLTIP);

                this.TableResults.Columns.Add(BaseDataSet.COL_GUID);
                this.TableResults.Columns.Add(BaseDataSet.COL_IMAGENAME);
                this.TableResults.Columns.Add(BaseDataSet.COL_LEVEL);
                this.TableResults.Columns.Add(BaseDataSet.COL_SUMMARY);
                if (this.TableResults.Columns[BaseDataSet.COL_RECORDSET] == null)
                    this.TableResults.Columns.Add(BaseDataSet.COL_RECORDSET, typeof(cysafen.BaseDataSet));
                this.TableResults.Columns.Add(BaseDataSet.COL_ROWHEIGHTMULT);
                this.TableResults.Columns.Add(BaseDataSet.COL_ROWBKCOLOR);
                this.TableResults.Columns.Add(BaseDataSet.COL_SPLITTERROW);

                int iItml = this.TimePeriods.Count;
                for (int iTPCnt = 0; iTPCnt < iItml; iTPCnt++)
                {
                    TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];
                    if (!tp.bVisible) continue;

                    Color cTimeOff = Color.FromArgb(0, 128, 0);
                    DataRow dr = TableResults.NewRow();
                    dr[COLM_PERIOD] = tp.sLabel;
                    dr[COLM_ALLOCHRS] = tp.dTotalValue.ToString("F2");
                    dr[COLM_BARCOLOR] = tp.GetBarColor().ToArgb();
                    dr[COLM_BARTASKS] = tp.Tasks;
                    dr[COLM_TIMEPERIODOBJ] = tp;
                    dr[COLM_TOOLTIP] = tp.GetToolTip("\r\n");

                    TableResults.Rows.Add(dr);
                }

                // Only the series title changes between the three chart views; the Y column stays
                // "Allocated Hours".
                switch (this.nViewType)
                {
                    case VIEWTYPE.RESALLOCBAR:
                        this.SeriesName = COLM_ALLOCHRS;
                        break;
                    case VIEWTYPE.AVAILBAR:
                        this.SeriesName = STR_AVAILHRS;
                        break;
                    case VIEWTYPE.RESREQBAR:
                        this.SeriesName = STR_RESRQMTS;
                        break;
                }
            }
            else if (this.nViewType == VIEWTYPE.TASKGRID || this.nViewType == VIEWTYPE.USERGRID || this.nViewType == VIEWTYPE.RESREQGRID)
            {
                AddResourceGridColumns();
                AddResourceGridRows();
            }
            else if (this.nViewType == VIEWTYPE.ALERTSGRID)
            {
                AddAlertsGridColumns();
                AddAlertsGridRows();
            }

            //  List the hidden columns
            dgva.HiddenColumns.Add(BaseDataSet.COL_GUID);
            dgva.HiddenColumns.Add(BaseDataSet.COL_IMAGENAME);
            dgva.HiddenColumns.Add(BaseDataSet.COL_LEVEL);
            dgva.HiddenColumns.Add(BaseDataSet.COL_SUMMARY);
            dgva.HiddenColumns.Add(BaseDataSet.COL_RECORDSET);
            dgva.HiddenColumns.Add(BaseDataSet.COL_ROWHEIGHTMULT);
            dgva.HiddenColumns.Add(BaseDataSet.COL_ROWBKCOLOR);
            dgva.HiddenColumns.Add(BaseDataSet.COL_SPLITTERROW);
        }

        //----------------------------------------------------------------
        private void AddResourceGridColumns()
        {
            // Grid layout: Name, Start, Remain and User, the hidden helper columns, a splitter,
            // then one column per visible bucket named by its label.
            this.TableResults.Columns.Add(COLM_NAME);
            this.TableResults.Columns.Add(COLM_START);
            this.TableResults.Columns.Add(COLM_REMAIN);
            this.TableResults.Columns.Add(COLM_USER);

            this.TableResults.Columns.Add(BaseDataSet.COL_GUID);
            this.TableResults.Columns.Add(BaseDataSet.COL_IMAGENAME);
            this.TableResults.Columns.Add(BaseDataSet.COL_LEVEL);
            this.TableResults.Columns.Add(BaseDataSet.COL_SUMMARY);
            if (this.TableResults.Columns[BaseDataSet.COL_RECORDSET] == null)
                this.TableResults.Columns.Add(BaseDataSet.COL_RECORDSET, typeof(cysafen.BaseDataSet));
            this.TableResults.Columns.Add(BaseDataSet.COL_ROWHEIGHTMULT);
            this.TableResults.Columns.Add(BaseDataSet.COL_ROWBKCOLOR);
            this.TableResults.Columns.Add(BaseDataSet.COL_SPLITTERROW);

            this.TableResults.Columns.Add(COLM_SPLITTER);

            // Set to the column count when the first bucket column is added, so every row filler
            // can step from here in the same bucket order.
            this.nFirstTimePeriodCol = 0;
            sHierarchyColumn = COLM_NAME;

            // Name through Splitter stay frozen while bucket columns scroll; Remain and each
            // bucket column are right-aligned.
            dgva.FrozenColumns = new ArrayList();
            this.RightAlignedColumns = new ArrayList();
            this.RightAlignedColumns.Add(this.TableResults.Columns.IndexOf(COLM_REMAIN));
            this.dgva.FrozenColumns.Add(this.TableResults.Columns.IndexOf(COLM_NAME));
            this.dgva.FrozenColumns.Add(this.TableResults.Columns.IndexOf(COLM_START));
            this.dgva.FrozenColumns.Add(this.TableResults.Columns.IndexOf(COLM_REMAIN));
            this.dgva.FrozenColumns.Add(this.TableResults.Columns.IndexOf(COLM_USER));
            this.dgva.FrozenColumns.Add(this.TableResults.Columns.IndexOf(COLM_SPLITTER));
            this.dgva.SplitterColumns.Add(this.TableResults.Columns.IndexOf(COLM_SPLITTER));
            this.dgva.EllipsisColumns.Add(this.TableResults.Columns.IndexOf(COLM_USER));

            int iItml = this.TimePeriods.Count;
            for (int iTPCnt = 0; iTPCnt < iItml; iTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];
                if (!tp.bVisible) continue;

                if (this.nFirstTimePeriodCol == 0)
                    this.nFirstTimePeriodCol = this.TableResults.Columns.Count;
                this.RightAlignedColumns.Add(this.TableResults.Columns.Count);
                this.TableResults.Columns.Add(tp.sLabel);
            }
        }

        //----------------------------------------------------------------
        private void AddResourceGridRows()
        {
            // Resets the row-formatting collections, adds project or user rows, then a splitter
            // and the three total rows at the bottom.
            this.WideRows = new ArrayList();
            this.FrozenRows = new ArrayList();
            this.SplitterRows = new ArrayList();
            this.ShadedRows = new Dictionary<string, long>();
            this.ShadedCells = new Dictionary<string, long>();
            this.RowHierarchy = new Dictionary<long, long>();

            if (this.nViewType == VIEWTYPE.TASKGRID || this.nViewType == VIEWTYPE.RESREQGRID)
                AddProjectRows();
            else if (this.nViewType == VIEWTYPE.USERGRID)
                AddUserRows();

            AddSplitterRow();
            AddAllocationTotalRows();
        }

        //----------------------------------------------------------------
        private void AddSplitterRow()
        {
            // The new row's index is recorded before formatting; it is drawn at a quarter row
            // height in a slate colour.
            Int64 iRow = this.TableResults.Rows.Count;
            DataRow drW = this.TableResults.NewRow();
            this.TableResults.Rows.Add(drW);
            this.SplitterRows.Add(this.TableResults.Rows.IndexOf(drW));

            drW[BaseDataSet.COL_ROWHEIGHTMULT] = "0.25";
            Color c = Globals.SwapRedAndBlue(Color.SlateGray);
            drW[BaseDataSet.COL_ROWBKCOLOR] = c.ToArgb().ToString();
        }

        //----------------------------------------------------------------
        private void AddAllocationTotalRows()
        {
            AddTotalAllocatedRow();
            AddTotalCapacityRow();
            AddPercAllocationRow();
        }

        //----------------------------------------------------------------
        private void AddTotalAllocatedRow()
        {
            // iRow is read before the add, so it equals the new row's index and is used to key
            // shaded cells.
            Int64 iRow = this.TableResults.Rows.Count;
            this.WideRows.Add(this.TableResults.Rows.Count);
            DataRow drW = this.TableResults.NewRow();
            this.TableResults.Rows.Add(drW);

            // name
            string sTitle;
            if (this.nViewType == VIEWTYPE.RESREQGRID) sTitle = "Total allocated resources";
            else sTitle = "Total allocated hours";
            drW[COLM_NAME] = sTitle;
            drW[BaseDataSet.COL_IMAGENAME] = Images.TOTALS_ENABLED;
            drW[BaseDataSet.COL_LEVEL] = "0";
            drW[BaseDataSet.COL_SUMMARY] = "0";
            drW[BaseDataSet.COL_RECORDSET] = null;
            drW[BaseDataSet.COL_ROWHEIGHTMULT] = "2.0";
            Color c = Globals.SwapRedAndBlue(Color.Orange);
            drW[BaseDataSet.COL_ROWBKCOLOR] = c.ToArgb().ToString();

            //  time periods
            int itpcol = this.nFirstTimePeriodCol;
            int iTPCnt2 = this.TimePeriods.Count;
            for (int iTPCnt = 0; iTPCnt < iTPCnt2; iTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];
                if (!tp.bVisible) continue;

                // Cell colour compares the total with capacity: within 10% gets no shading, more
                // is over and less is under. With 160 nominal, 180 gives 12.5% over, 150 gives
                // 6.25% and no shading, and 100 is under. Sentinel capacities above 10000 count as
                // 0 and get the extra-allocation colour.
                if (tp.dTotalValue > 0)
                {
                    drW[itpcol] = tp.dTotalValue.ToString("F2");

                    //Determine Cell Color
                    Color cTimeOff = Color.FromArgb(0, 128, 0);
                    Color cOverAlloc = Color.FromArgb(255, 128, 128);
                    Color cUnderAlloc = Color.FromArgb(255, 255, 128);
                    Color cExtraAlloc = Color.FromArgb(192, 192, 220);
                    double dNominalValue = tp.dNominalValue > 10000 ? 0 : tp.dNominalValue;
                    double dActual = tp.dTotalValue - dNominalValue;
                    double dPercDiff = 0;
                    if (dNominalValue > 0) dPercDiff = Math.Abs(dActual) / dNominalValue;
                    Color cDiff = dPercDiff <= 0.1 ? cTimeOff : dActual > 0 ? cOverAlloc : cUnderAlloc;
                    if (dNominalValue <= 0) cDiff = cExtraAlloc;
                    if (cDiff != cTimeOff)
                        ShadedCells.Add(iRow.ToString() + "," + itpcol.ToString(), cDiff.ToArgb());
                }
                itpcol++;
            }
        }

        //----------------------------------------------------------------
        private void AddTotalCapacityRow()
        {
            // Capacity row: group nominal hours per bucket, left blank for Before and After and
            // for zero capacity.
            this.WideRows.Add(this.TableResults.Rows.Count);
            DataRow drW = this.TableResults.NewRow();
            this.TableResults.Rows.Add(drW);

            // name
            drW[COLM_NAME] = "Total capacity";
            drW[BaseDataSet.COL_IMAGENAME] = Images.TOTALS_ENABLED;
            drW[BaseDataSet.COL_LEVEL] = "0";
            drW[BaseDataSet.COL_SUMMARY] = "0";
            drW[BaseDataSet.COL_RECORDSET] = null;
            drW[BaseDataSet.COL_ROWHEIGHTMULT] = "2.0";
            Color c = Globals.SwapRedAndBlue(Color.Orange);
            drW[BaseDataSet.COL_ROWBKCOLOR] = c.ToArgb().ToString();

            //  time periods
            int itpcol = this.nFirstTimePeriodCol;
            int iTPCnt2 = this.TimePeriods.Count;
            for (int iTPCnt = 0; iTPCnt < iTPCnt2; iTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];
                if (!tp.bVisible) continue;

                if (tp.dNominalValue > 0 && !tp.bBefore && !tp.bAfter)
                {
                    drW[itpcol] = tp.dNominalValue.ToString("F2");
                }
                itpcol++;
            }
        }

        //----------------------------------------------------------------
        private void AddPercAllocationRow()
        {
            // Percent row: allocated ÷ capacity as a whole percent, e.g. 132 of 176 shows "75%";
            // Before, After and empty buckets stay blank.
            this.WideRows.Add(this.TableResults.Rows.Count);
            DataRow drW = this.TableResults.NewRow();
            this.TableResults.Rows.Add(drW);

            // name
            drW[COLM_NAME] = "Percent allocated";
            drW[BaseDataSet.COL_IMAGENAME] = Images.TOTALS_ENABLED;
            drW[BaseDataSet.COL_LEVEL] = "0";
            drW[BaseDataSet.COL_SUMMARY] = "0";
            drW[BaseDataSet.COL_RECORDSET] = null;
            drW[BaseDataSet.COL_ROWHEIGHTMULT] = "2.0";
            Color c = Globals.SwapRedAndBlue(Color.Orange);
            drW[BaseDataSet.COL_ROWBKCOLOR] = c.ToArgb().ToString();

            //  time periods
            int itpcol = this.nFirstTimePeriodCol;
            int iTPCnt2 = this.TimePeriods.Count;
            for (int iTPCnt = 0; iTPCnt < iTPCnt2; iTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];
                if (!tp.bVisible) continue;

                if (tp.dTotalValue > 0 && tp.dNominalValue > 0 && !tp.bBefore && !tp.bAfter)
                {
                    double perc = tp.dTotalValue / tp.dNominalValue;
                    drW[itpcol] = (perc * 100).ToString("F0") + "%";
                }
                itpcol++;
            }
        }

        //----------------------------------------------------------------
        private void AddProjectRows()
        {
            // One level-0 row per active project that has a visible task, shaded and wide,
            // followed by its subproject and task tree.
            var projectset1_ = new BaseDataSet(this.GlobalVars).GetGlobalProjectSet(false);
            DataTable dtProjects1 = projectset1_.Tables["Projects"];
            if (dtProjects1 == null)
                return;

            foreach (DataRow dr in dtProjects1.Rows)
            {
                string sName = dr[COLM_NAME].ToString();
                string Guid = dr["GUID"].ToString();
                string Active = dr["Active"].ToString();
                bool bActive = Globals.StringToBool(Active);

                if (!bActive) continue;
                if (!IsProjectInTasks(Guid)) continue;

                ProjectSet ProjectSet = new BaseDataSet(this.GlobalVars).GetProjectSet(Guid, false);

                Color c1 = Color.FromArgb(200, 200, 255);
                this.ShadedRows.Add(this.TableResults.Rows.Count.ToString(), c1.ToArgb());

                this.WideRows.Add(this.TableResults.Rows.Count);
                DataRow drW = this.TableResults.NewRow();
                this.TableResults.Rows.Add(drW);
                RowHierarchy[this.TableResults.Rows.IndexOf(drW)] = 0;

                // name
                drW[COLM_NAME] = sName;
                drW[BaseDataSet.COL_GUID] = Guid;
                drW[BaseDataSet.COL_IMAGENAME] = Images.RECORD_PROJECT_ENABLED;
                drW[BaseDataSet.COL_LEVEL] = "0";
                drW[BaseDataSet.COL_SUMMARY] = "1";
                drW[BaseDataSet.COL_RECORDSET] = ProjectSet;
                drW[BaseDataSet.COL_ROWHEIGHTMULT] = "2.0";
                drW[BaseDataSet.COL_ROWBKCOLOR] = ProjectSet.GetValue("Color");

                FillProjectFields(dr, drW);
                //  time periods
                FillProjectPeriodTotals(dr, drW);

                // Starts the tree with an empty subproject id, meaning tasks with no subproject,
                // at level 1.
                AddParentSubprojectRow(Guid, "", drW, 1);
            }
        }

        //----------------------------------------------------------------
        private void AddParentSubprojectRow(string sFindProjectId, string sParentSubprojectId, DataRow ParentGridRow, int nLevel)
        {
            // Recursive tree builder: adds the subproject row (when an id is given) as the new
            // parent, then the tasks directly in that project and subproject, then recurses into
            // active child subprojects with visible tasks. From the root call at level 1, root
            // tasks sit at level 2, child subprojects at level 2 and their tasks at level 3.
            if (sParentSubprojectId != null && sParentSubprojectId.Length > 0)
            {
                DataRow drP = AddSubprojectRow(sParentSubprojectId, ParentGridRow, nLevel);
                if (drP != null)
                    ParentGridRow = drP;
            }

            DataTable dtProjectTasks = this.ProjectTaskSet.Tables["ProjectTasks"];
            if (dtProjectTasks == null) return;

            SubprojectSet SubprojectSet = new BaseDataSet(this.GlobalVars).GetGlobalSubprojectSet(false);
            ProjectSet ProjectSet = new BaseDataSet(this.GlobalVars).GetGlobalProjectSet(false);

            //  Write out project tasks that are assigned to the specified project and subproject.
            foreach (DataRow dr in dtProjectTasks.Rows)
            {
                string sName = dr[COLM_NAME].ToString();
                string Guid = dr["GUID"].ToString();
                string ProjectId = dr["ProjectID"].ToString();
                string Subproject = dr["SubsystemID"].ToString();

                if (string.Compare(ProjectId, sFindProjectId, true) != 0) continue;
                if (string.Compare(Subproject, sParentSubprojectId, true) != 0) continue;
                if (IncludeTaskInGrid(Guid))
                    AddTaskRow(dr, ParentGridRow, nLevel + 1);
            }

            //  Read and create child subprojects of the specified project and subproject.
            dtProjectTasks = SubprojectSet.Tables["Subsystems"];
            if (dtProjectTasks == null) return;

            foreach (DataRow dr in dtProjectTasks.Rows)
            {
                string sName = dr[COLM_NAME].ToString();
                string ProjectUID = dr["ProjectUID"].ToString();
                string Guid = dr["GUID"].ToString();
                string ParentUID = dr["ParentUID"].ToString();
                string Active = dr["Active"].ToString().ToLower();
                bool bActive = Globals.StringToBool(Active);

                if (!bActive) continue;
                if (string.Compare(ParentUID, sParentSubprojectId, true) != 0) continue;
                if (IsSubprojectInTasks(sFindProjectId, Guid))
                    AddParentSubprojectRow(sFindProjectId, Guid, ParentGridRow, nLevel + 1);
            }
        }

        //----------------------------------------------------------------
        private DataRow AddSubprojectRow(string sSubprojectId, DataRow ParentGridRow, int nLevel)
        {
            // Returns null when the subproject is not found, so the caller keeps the previous
            // parent row.
            SubprojectSet SubprojectSet = new SubprojectSet(this.GlobalVars);
            Int64 iCount = SubprojectSet.QueryById(sSubprojectId);
            if (iCount == 0) return null;
            string sSubprojectTitle = SubprojectSet.GetValue(COLM_NAME);

            Color c1 = Color.FromArgb(240, 240, 255);
            this.ShadedRows.Add(this.TableResults.Rows.Count.ToString(), c1.ToArgb());

            DataRow drW = this.TableResults.NewRow();
            if (ParentGridRow != null)
                drW.SetParentRow(ParentGridRow);    //this creates a nested or hierarchical row!
            this.TableResults.Rows.Add(drW);
            RowHierarchy[this.TableResults.Rows.IndexOf(drW)] = nLevel;

            // name
            drW[COLM_NAME] = sSubprojectTitle;
            drW[BaseDataSet.COL_GUID] = sSubprojectId;
            drW[BaseDataSet.COL_IMAGENAME] = Images.RECORD_SUBPROJECT_ENABLED;
            drW[BaseDataSet.COL_LEVEL] = nLevel.ToString();
            drW[BaseDataSet.COL_SUMMARY] = "1";
            drW[BaseDataSet.COL_RECORDSET] = SubprojectSet;

            return drW;
        }

        //----------------------------------------------------------------
        private void AddTaskRow(DataRow TaskTableRow, DataRow ParentGridRow, int nLevel)
        {
            // Adds one task row under the given parent with its fields and per-bucket hours; the
            // cached task set is stored in the record-set column.
            string sName = TaskTableRow[COLM_NAME].ToString();
            string Guid = TaskTableRow["GUID"].ToString();
            ProjectTaskSet ProjectTaskSet = new BaseDataSet(this.GlobalVars).GetProjectTaskSet(Guid, false);

            DataRow drW = this.TableResults.NewRow();
            if (ParentGridRow != null)
                drW.SetParentRow(ParentGridRow);    //this creates a nested or hierarchical row!
            this.TableResults.Rows.Add(drW);
            RowHierarchy[this.TableResults.Rows.IndexOf(drW)] = nLevel;

            this.FillTaskFields(TaskTableRow, drW);
            this.FillTaskPeriodTotals(TaskTableRow, drW);

            drW[BaseDataSet.COL_GUID] = Guid;
            drW[BaseDataSet.COL_LEVEL] = nLevel.ToString();
            drW[BaseDataSet.COL_SUMMARY] = "0";
            drW[BaseDataSet.COL_IMAGENAME] = Images.RECORD_PROJECTTASK_ENABLED;
            drW[BaseDataSet.COL_RECORDSET] = ProjectTaskSet;
            drW[BaseDataSet.COL_ROWBKCOLOR] = ProjectTaskSet != null ? ProjectTaskSet.GetObjectColorAsString() : "";
        }

        //----------------------------------------------------------------
        private void FillProjectFields(DataRow ProjectTableRow, DataRow ProjectGridRow)
        {
            // The Remain column shows the summed remaining hours of all loaded tasks in the
            // project, not only visible ones, held in DueDate as "F2" text. The User column lists
            // the project's org assignments.
            string sName = ProjectTableRow[COLM_NAME].ToString();
            string Guid = ProjectTableRow["GUID"].ToString();
            string StartDate = ProjectTableRow["StartDate"].ToString();
            string DueDate = "";

            double Hours = 0;
            DateTime Best = new DateTime(1969, 1, 1);

            //  Find and return total work hours for remaining tasks in the project.
            DataTable dtNames = this.ProjectTaskSet.Tables["ProjectTasks"];
            if (dtNames != null)
            {
                foreach (DataRow dr in dtNames.Rows)
                {
                    string ProjectId = dr["ProjectID"].ToString();
                    if (string.Compare(ProjectId, Guid, true) != 0)
                        continue;

                    string RemainingDuration = dr["RemainingDuration"].ToString();
                    double dDurHrs = Globals.StringToDouble(RemainingDuration) / 3600.0;

                    Hours += dDurHrs;
                }
            }

            DueDate = Hours.ToString("F2");

            var orgobjectset = new OrgObjectSet(this.GlobalVars);
            string sManNames = orgobjectset.GetObjectAssignments(Guid, "All users");

            if (Globals.IsValidDate(StartDate))
            {
                StartDate = Globals.StringToDateTime(StartDate).ToShortDateString();
            }

            ProjectGridRow[COLM_NAME] = sName;
            ProjectGridRow[COLM_START] = StartDate;
            ProjectGridRow[COLM_REMAIN] = DueDate;
            ProjectGridRow[COLM_USER] = sManNames;
        }

        //----------------------------------------------------------------
        private void FillProjectPeriodTotals(DataRow ProjectTableRow, DataRow ProjectGridRow)
        {
            // Per visible bucket, sums contributions whose project id matches, case-insensitively,
            // and writes only non-zero totals.
            string sName = ProjectTableRow[COLM_NAME].ToString();
            string Guid = ProjectTableRow["GUID"].ToString();

            int itpcol = this.nFirstTimePeriodCol;
            int iItml = this.TimePeriods.Count;
            for (int iTPCnt = 0; iTPCnt < iItml; iTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];
                if (!tp.bVisible) continue;

                double dTotal = 0;
                int iCnt = tp.Tasks.Count;
                for (int iTaskIdx = 0; iTaskIdx < iCnt; iTaskIdx++)
                {
                    TaskContribution Task = tp.Tasks[iTaskIdx] as TaskContribution;
                    if (string.Compare(Guid, Task.sProjectId, true) == 0)
                        dTotal += Task.dHours;
                }

                if (dTotal > 0)
                    ProjectGridRow[itpcol] = dTotal.ToString("F2");

                itpcol++;
            }
        }

        //----------------------------------------------------------------
        private void FillTaskFields(DataRow TaskTableRow, DataRow TaskGridRow)
        {
            // User grids prefix the task name with its project name; a missing or invalid start
            // reads "Anytime" and remaining seconds are shown as hours.
            ProjectSet ps = new BaseDataSet(this.GlobalVars).GetGlobalProjectSet(false);

            string sName = TaskTableRow[COLM_NAME].ToString();
            string Guid = TaskTableRow["GUID"].ToString();
            string ProjectId = TaskTableRow["ProjectID"].ToString();
            string StartDate = TaskTableRow["StartDate"].ToString();
            string RemainingDuration = TaskTableRow["RemainingDuration"].ToString();
            string sUsers = TaskTableRow["Usernames"].ToString();

            RemainingDuration = (Globals.StringToDouble(RemainingDuration) / 3600.0).ToString("F2");

            if (nViewType == VIEWTYPE.USERGRID)
            {
                string proj = ps.GetValue(ProjectId, COLM_NAME);
                sName = proj + "/" + sName;
            }

            if (Globals.IsValidDate(StartDate))
            {
                StartDate = Globals.StringToDateTime(StartDate).ToShortDateString();
            }
            else
                StartDate = "Anytime";

            TaskGridRow[COLM_NAME] = sName;
            TaskGridRow[COLM_START] = StartDate;
            TaskGridRow[COLM_REMAIN] = RemainingDuration;
            TaskGridRow[COLM_USER] = sUsers;
        }

        //----------------------------------------------------------------
        private void FillTaskPeriodTotals(DataRow TaskTableRow, DataRow TaskGridRow)
        {
            // Per visible bucket, sums contributions of this task by GUID, relying on Guids and
            // Tasks sharing indexes.
            string sName = TaskTableRow[COLM_NAME].ToString();
            string Guid = TaskTableRow["GUID"].ToString();

            int itpcol = this.nFirstTimePeriodCol;
            int iItml = this.TimePeriods.Count;
            for (int iTPCnt = 0; iTPCnt < iItml; iTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];
                if (!tp.bVisible) continue;

                double dTotal = 0;
                bool bHasTimephased = false;
                bool bHasOther = false;
                int iCnt = tp.Tasks.Count;
                for (int iTaskIdx = 0; iTaskIdx < iCnt; iTaskIdx++)
                {
                    double dThis = 0;
                    string guid = (string)tp.Guids[iTaskIdx];
                    if (string.Compare(guid, Guid, true) == 0)
                    {
                        TaskContribution c = tp.Tasks[iTaskIdx] as TaskContribution;
                        dThis = c.dHours;
                        bool bTimephasedResult = c.bTimephased;

                        bool bTask = !c.bTimephased;
                        if (bTimephasedResult) bHasTimephased = true;
                        if (bTask) bHasOther = true;
                    }
                    dTotal += dThis;
                }

                if (dTotal > 0)
                    TaskGridRow[itpcol] = dTotal.ToString("F2");

                itpcol++;
            }
        }

        //----------------------------------------------------------------
        private void AddUserRows()
        {
            // Collects which user tree nodes to show: for USERLIST the selected id's ancestors and
            // clan, for SKILLIST every selected user's ancestors plus those users. A selected
            // group is also added as a parent. Other list types start with both lists empty.
            ArrayList AllParentIds = new ArrayList();
            ArrayList Clan = new ArrayList();
            UserSet UserSet = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);

            if (this.nShowUsers == SHOWUSERS.USERLIST)
            {
                UserSet.GetAllParents(this.sSelectedUserId, AllParentIds);
                UserSet.GetClan(this.sSelectedUserId, Clan);
            }
            else if (this.nShowUsers == SHOWUSERS.SKILLIST)
            {
                //  Select all the parents of all the users who have this skill.
                for (int i = 0; i < SelectedUserIds.Count; i++)
                {
                    string guid = SelectedUserIds[i];
                    UserSet.GetAllParents(guid, AllParentIds);
                }

                Clan.AddRange(this.SelectedUserIds);
            }
            if (bSelectedUserIsGroup)
                AllParentIds.Add(this.sSelectedUserId);

            AddUsersToGrid("", AllParentIds, Clan, null, 0);
        }

        //----------------------------------------------------------------
        private void AddUsersToGrid(string sParentId, ArrayList Parents, ArrayList Clan, DataRow ParentGridRow, int nLevel)
        {
            // Walks the user table as a tree from the given parent, depth first. For a group
            // selection a node is shown when it is a collected parent or clan member; for a single
            // user only ancestor groups and that user are shown. Each shown node gets its task
            // rows before its children.
            DataTable dtUsers = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false).Tables["Users"];
            if (dtUsers == null) return;

            foreach (DataRow dr in dtUsers.Rows)
            {
                string sUser = dr[COLM_USER].ToString();
                string Guid = dr["GUID"].ToString();
                string ParentId = dr["ParentUID"].ToString();
                string Active = dr["Active"].ToString();
                string Workgroup = dr["Workgroup"].ToString();
                bool bWorkgroup = Globals.StringToBool(Workgroup);
                // Inactive users are skipped but inactive groups are kept, so the tree stays
                // connected.
                if (!Globals.StringToBool(Active) && !bWorkgroup) continue;

                // Parent ids are matched exactly and case-sensitively here, unlike the
                // case-insensitive comparisons elsewhere.
                if (ParentId != sParentId)
                    continue;

                if (bSelectedUserIsGroup)
                {
                    if (Parents.IndexOf(Guid) < 0 && Clan.IndexOf(Guid) < 0)
                        continue;
                }
                else
                {
                    if (bWorkgroup)
                    {
                        if (Parents.IndexOf(Guid) < 0)
                            continue;
                    }
                    else
                    {
                        if (Guid != this.sSelectedUserId)
                            continue;
                    }
                }

                DataRow drP = AddUserRow(dr, ParentGridRow, nLevel);

                AddUserTaskRows(Guid, dr, drP, nLevel + 1);
                AddUsersToGrid(Guid, Parents, Clan, drP, nLevel + 1);
            }
        }

        //----------------------------------------------------------------
        private DataRow AddUserRow(DataRow UserTableRow, DataRow ParentGridRow, int nLevel)
        {
            // Groups are shaded darker at level 0 and lighter below; top-level groups are wide and
            // double height, and every other row gets height "0".
            string sUser = UserTableRow[COLM_USER].ToString();
            string Guid = UserTableRow["GUID"].ToString();
            string ParentId = UserTableRow["ParentUID"].ToString();
            string Workgroup = UserTableRow["Workgroup"].ToString();
            bool bWorkgroup = Globals.StringToBool(Workgroup);

            cysafen.UserSet UserSet = new BaseDataSet(this.GlobalVars).GetUserSet(Guid, false);

            DataRow drW = this.TableResults.NewRow();
            if (ParentGridRow != null)
                drW.SetParentRow(ParentGridRow);    //this creates a nested or hierarchical row!
            this.TableResults.Rows.Add(drW);
            this.RowHierarchy[this.TableResults.Rows.IndexOf(drW)] = nLevel;

            if (bWorkgroup)
            {
                Color ParentBackColor = Color.FromArgb(200, 200, 255);
                Color ChildBackColor = Color.FromArgb(240, 240, 255);
                Color RowColor = nLevel == 0 ? ParentBackColor : ChildBackColor;
                this.ShadedRows.Add(this.TableResults.Rows.IndexOf(drW).ToString(), RowColor.ToArgb());
                if (nLevel == 0) this.WideRows.Add(this.TableResults.Rows.IndexOf(drW));
            }

            // name
            drW[COLM_NAME] = sUser;
            drW[BaseDataSet.COL_GUID] = Guid;
            drW[BaseDataSet.COL_IMAGENAME] = Images.RECORD_USER_ENABLED;
            drW[BaseDataSet.COL_LEVEL] = nLevel.ToString();
            drW[BaseDataSet.COL_SUMMARY] = "1";
            drW[BaseDataSet.COL_RECORDSET] = UserSet;
            drW[BaseDataSet.COL_ROWHEIGHTMULT] = (bWorkgroup && nLevel == 0) ? "2.0" : "0";

            return drW;
        }

        //----------------------------------------------------------------
        private int AddUserTaskRows(string sUserId, DataRow UserTableRow, DataRow ParentGridRow, int nLevel)
        {
            // Adds each task with hours for this user once, scanning every visible bucket; groups
            // get no task rows. Returns 0 in every case.
            string sUser = UserTableRow[COLM_USER].ToString();
            string Guid = UserTableRow["GUID"].ToString();
            string Workgroup = UserTableRow["Workgroup"].ToString();
            bool bWorkgroup = Globals.StringToBool(Workgroup);
            if (bWorkgroup) return 0;

            ArrayList DupesCatcher = new ArrayList();

            int itpcol = this.nFirstTimePeriodCol;
            int iTCNT = this.TimePeriods.Count;
            for (int iTPCnt = 0; iTPCnt < iTCNT; iTPCnt++)
            {
                TimePeriod tp = (TimePeriod)this.TimePeriods[iTPCnt];
                if (!tp.bVisible) continue;

                int iSubCount = tp.Guids.Count;
                for (int iSubIdx = 0; iSubIdx < iSubCount; iSubIdx++)
                {
                    string guid = (string)tp.Guids[iSubIdx];

                    TaskContribution c = tp.Tasks[iSubIdx] as TaskContribution;
                    // Tasks with an empty user list are shown under every user, while others need
                    // the user id to appear as a substring of the list.
                    if (c.sUserGuids.Length > 0 && c.sUserGuids.IndexOf(sUserId) < 0) continue;

                    DataRow TaskTableRow = FindTaskTableRowById(guid);
                    if (TaskTableRow == null) continue;

                    if (DupesCatcher.IndexOf(guid) < 0)
                    {
                        DupesCatcher.Add(guid);
                        AddTaskRow(TaskTableRow, ParentGridRow, nLevel);
                    }
                }
            }

            return 0;
        }

        //----------------------------------------------------------------
        public static bool IsChart(VIEWTYPE nView)
        {
            // The three bar views are charts; IsGrid is its negation, so NONE counts as a grid.
            bool b = (nView == VIEWTYPE.RESALLOCBAR ||
                nView == VIEWTYPE.AVAILBAR ||
                nView == VIEWTYPE.RESREQBAR);
            return b;
        }

        //----------------------------------------------------------------
        public static bool IsGrid(VIEWTYPE nView)
        {
            bool b = !IsChart(nView);
            return b;
        }

        //----------------------------------------------------------------
        //  ALERTS GRID
        //----------------------------------------------------------------
        private void AddAlertsGridColumns()
        {
            // Alerts grid columns: user name, period range, hours and message, with hours
            // right-aligned.
            this.TableResults.Columns.Add(COLM_NAME);
            this.TableResults.Columns.Add(COLM_PERIOD);
            this.TableResults.Columns.Add(COLM_HOURS);
            this.TableResults.Columns.Add(COLM_ALERTMSG);

            this.TableResults.Columns.Add(BaseDataSet.COL_GUID);
            this.TableResults.Columns.Add(BaseDataSet.COL_IMAGENAME);
            this.TableResults.Columns.Add(BaseDataSet.COL_LEVEL);
            this.TableResults.Columns.Add(BaseDataSet.COL_SUMMARY);
            if (this.TableResults.Columns[BaseDataSet.COL_RECORDSET] == null)
                this.TableResults.Columns.Add(BaseDataSet.COL_RECORDSET, typeof(cysafen.BaseDataSet));

            RightAlignedColumns = new ArrayList();
            this.RightAlignedColumns.Add(this.TableResults.Columns.IndexOf(COLM_HOURS));
        }

        //----------------------------------------------------------------
        private void AddAlertsGridRows()
        {
            // Reads stored allocation rows, as written by WriteQueryResultsToDb, for the range and
            // bucket type, and shows at most one alert per selected user: the first row that
            // passes the threshold. Users whose row does not qualify are tried again on later
            // rows.
            ResAllocationSet ResAllocationSet = new ResAllocationSet(this.GlobalVars);
            ResAllocationSet.QueryFutureRecords(this.QueryStart, this.QueryEnd, (int)this.nTimePeriod);

            DataTable dtResAllocations = ResAllocationSet.Tables["ResAllocation"];
            if (dtResAllocations == null)
                return;

            ArrayList UsersAdded = new ArrayList();
            foreach (DataRow dr in dtResAllocations.Rows)
            {
                string UserId = dr["UserID"].ToString();
                int iAdded = UsersAdded.IndexOf(UserId);
                if (iAdded >= 0) continue;

                int iIndex = this.SelectedUserIds.IndexOf(UserId);
                if (iIndex < 0) continue;

                DataRow drW = this.AddAlertsGridRow(dr);
                if (drW != null)
                    UsersAdded.Add(UserId);
            }
        }

        //----------------------------------------------------------------
        private DataRow AddAlertsGridRow(DataRow ResAllocationTableRow)
        {
            // Builds an alert row, or returns null below the threshold. Zero allocated hours
            // always alert as under. Otherwise the gap ÷ nominal must be at least 0.25: 120
            // against 160 gives 0.25 and alerts as under, while 180 against 160 gives 0.125 and
            // shows nothing.
            var usrset1_ = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);

            string UserID = ResAllocationTableRow["UserID"].ToString();

            string sUser = usrset1_.FindUserNameByGuid(UserID);
            string sStartDate = ResAllocationTableRow["PeriodStart"].ToString();
            DateTime StartDate = DateTime.Now;
            // Invalid stored dates fall back to today.
            if (Globals.IsValidDate(sStartDate)) StartDate = Globals.StringToDateTime(sStartDate);
            sStartDate = StartDate.ToShortDateString();

            string sEndDate = ResAllocationTableRow["PeriodEnd"].ToString();
            DateTime EndDate = DateTime.Now;
            if (Globals.IsValidDate(sEndDate)) EndDate = Globals.StringToDateTime(sEndDate);
            sEndDate = EndDate.ToShortDateString();

            double dHoursAlloc = Globals.StringToDouble(ResAllocationTableRow["ActualValue"].ToString());
            double dHoursNominal = Globals.StringToDouble(ResAllocationTableRow["NominalValue"].ToString());
            double dDiff = Math.Abs(dHoursAlloc - dHoursNominal);

            double Ratio = 100;
            if (dHoursAlloc != 0)
                Ratio = dDiff / dHoursNominal;
            if (Ratio < 0.25)
                return null;

            bool bUnderAllocation = dHoursAlloc <= dHoursNominal;
            string sAlertMessage = "";
            if (bUnderAllocation)
                sAlertMessage = "Under allocated for this time period";
            else
                sAlertMessage = "Over allocated for this time period";

            DataRow dr = this.TableResults.NewRow();
            this.TableResults.Rows.Add(dr);
            dr[COLM_NAME] = sUser;
            dr[COLM_PERIOD] = sStartDate + " - " + sEndDate;
            dr[COLM_HOURS] = dHoursAlloc.ToString("F2");
            dr[COLM_ALERTMSG] = sAlertMessage;

            //  These are just for resolving the image.
            dr[BaseDataSet.COL_IMAGENAME] = Images.WARNING;
            dr[BaseDataSet.COL_LEVEL] = Images.WARNING;
            dr[BaseDataSet.COL_SUMMARY] = "0";
            dr[BaseDataSet.COL_RECORDSET] = null;

            return dr;
        }


    }
}
