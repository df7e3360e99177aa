/*
 * Builds the work-in-progress grid. BuildGridDataTable fixes the grouping and the columns.
 * BuildTableResults then queries timelogs through a WHERE clause built from the display filters,
 * and sorts them into WipItem groups keyed by the chosen job field, user, assembly line or
 * job~user pair. After WipItem.Calc runs on each item, job rows and sums are loaded in batches,
 * the items are sorted, and BuildTableFromWipItems writes one DataTable row per item plus hidden
 * support columns. The project-total and hours caches are live only between their begin and end
 * steps, and the upcoming-jobs grouping reads the Projects table directly instead.
 */
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Drawing;
using cysafen;

namespace wipdata
{
    /// <summary>
    /// Work In Progress database.
    /// </summary>
    public class WipData
    {
        public static string sSQLConnect = "";

        /// <summary>
        /// Shared context handed to every data set, option object and grid column this class
        /// creates.
        /// </summary>
        public GlobalVars GlobalVars;

        #region Constants

        /// <summary>
        /// Column header texts. GetAllGridColumns uses each text as both the header and the db
        /// column name of its GridColumn. BuildColumnAttributes, IsColumnNumeric and the default
        /// column lists match columns by these exact strings.
        /// </summary>
        public const string COLM_NONE = "None";

        /// <summary>
        /// Also read as a column name of the Projects rows in CreateWipItemsForUpcomingJobs.
        /// </summary>
        public const string COLM_NAME = "Name";

        public const string COLM_JOB = "Job";

        public const string COLM_START = "Started";

        public const string COLM_EMPL = "Employee";

        public const string COLM_EMPLS = "Employees";

        public const string COLM_EMPLACTV = "Employees active";

        public const string COLM_TASK = "Task";

        public const string COLM_SUBPROJ = "Subproject";

        public const string COLM_TIMER = "Timer";

        public const string COLM_HOURS = "Actual hrs";

        /// <summary>
        /// Also the alias TryGetProjectTimeLogSums reads back from its SUM(Tasks.CostClient) AS
        /// Cost query, so the two must keep the same text.
        /// </summary>
        public const string COLM_COST = "Cost";

        public const string COLM_PERC = "% Complete";

        public const string COLM_PSTT = "% Status";

        public const string COLM_DEPT = "Dept";

        public const string COLM_STATUS = "Status";

        public const string COLM_CLIENT = "Client";

        public const string COLM_LAST = "Last activity";

        public const string COLM_DUE = "Due";

        public const string COLM_DUR = "Duration";

        public const string COLM_ACTV = "Desc";

        public const string COLM_TODY = "Today";

        public const string COLM_WEEK = "Week";

        public const string COLM_LEVEL = "Level";

        public const string COLM_ASSYLINE = "Assy line";

        public const string COLM_LOCATION = "Location";

        public const string COLM_DEVICE = "Device";

        public const string COLM_SCRIPT = "Script";

        public const string COLM_STARTDATE = "Start";

        public const string TITLE_WORK_IN_PROGRESS = "Work In Progress";

        /// <summary>
        /// GetGroupName returns these texts for the project, employee status, top jobs and upcoming
        /// groupings.
        /// </summary>
        public const string WIP_GROUP_PROJ = "Work In Progress";

        public const string WIP_GROUP_EMPL = "Employee Status";

        public const string WIP_GROUP_EMPR = "Employees On Jobs";

        public const string WIP_GROUP_ASSY = "Assy Lines";

        public const string WIP_GROUP_TOPJ = "Top Jobs";

        public const string WIP_GROUP_SOON = "Upcoming jobs";

        private const int MAX_NOMINAL = 1000000;

        /// <summary>
        /// Days without activity before a row is shown as idle.
        /// </summary>
        private const int IDLE_DAYS = 7;

        /// <summary>
        /// Number of job ids per batched query.
        /// </summary>
        private const int PROJECT_TOTALS_CHUNK = 200;

        #endregion

        #region Properties

        /// <summary>
        /// Work in progress grouping.
        /// </summary>
        public WIP_GROUP nGroup;

        /// <summary>
        /// How and where to display job in the Project/WO WIP display.
        /// </summary>
        public WIP_PROJ_FIELD nJobField;

        /// <summary>
        /// How and where to display department in the Project/WO WIP display.
        /// </summary>
        public WIP_DEPT_FIELD nDeptField;

        /// <summary>How and where to display status in the Project/WO WIP display.</summary>
        public WIP_STAT_FIELD nStatusField;

        /// <summary>
        /// Display and filter options.
        /// </summary>
        public WipGridDisplayOptions DisplayOptions;

        /// <summary>
        /// Timelogs of the last query.
        /// </summary>
        private TaskSet TaskSet;

        /// <summary>
        /// Per-job pre-aggregation state.
        /// </summary>
        private bool bProjectTotalsActive;

        /// <summary>
        /// Distinct job ids of the current WIP items, in first-seen order and compared
        /// case-insensitively. ProjectTotalChunks slices this list, so it must be set before any
        /// batched query runs.
        /// </summary>
        private List<string> ProjectTotalIds;

        /// <summary>
        /// Per job id, a pair of summed seconds and summed cost from Tasks. Loaded on the first
        /// TryGetProjectTimeLogSums call; null before that or after a failed load.
        /// </summary>
        private Dictionary<string, string[]> TasksSumsByProject;

        /// <summary>
        /// Per job id, a pair of project task count and summed seconds from ProjectTasks, loaded
        /// lazily by TryGetProjectTaskSums.
        /// </summary>
        private Dictionary<string, string[]> ProjectTaskSumsByProject;

        /// <summary>
        /// Projects rows keyed by GUID, filled by BeginProjectTotals. It is null when that load
        /// failed or totals are inactive, and then TryGetProjectQuotedDuration returns false.
        /// </summary>
        private Dictionary<string, DataRow> ProjectRowsById;

        /// <summary>
        /// Set before the load is attempted, so a failed load is not retried for each job within
        /// the same build.
        /// </summary>
        private bool bTasksSumsLoaded;

        /// <summary>
        /// Same role as bTasksSumsLoaded, for the project task sums.
        /// </summary>
        private bool bProjectTaskSumsLoaded;

        /// <summary>
        /// True while the hours cache is in use.
        /// </summary>
        private bool bHoursCacheActive;

        /// <summary>
        /// Which user are we displaying?
        /// </summary>
        public string sSelectedUserId = "";

        /// <summary>
        /// User name that corresponds to the user id.
        /// </summary>
        public string sSelectedUserName = ""; 

        /// <summary>The number of top jobs to display.</summary>
        public int nTopJobs = 3;

        /// <summary>
        /// Resulting list of WIP items.
        /// </summary>
        public ArrayList WipItems = new ArrayList();

        /// <summary>
        /// All available columns.
        /// </summary>
        public ArrayList Columns = new ArrayList();

        /// <summary>
        /// The user's configured Timelogs custom columns.
        /// Keys are the user-facing column text.
        /// Values are the SQL column names.
        /// </summary>
        public Dictionary<string, string> CustomTimelogColumns = new Dictionary<string, string>();

        /// <summary>
        /// Grid data table.
        /// </summary>
        public System.Data.DataTable TableResults = new System.Data.DataTable();

        /// <summary>
        /// SQL query for the results.
        /// </summary>
        public string sSqlResults = "";

        /// <summary>
        /// DataGridView storage.
        /// </summary>
        public DataGridViewAttributes DataGridViewAttributes = new DataGridViewAttributes();

        /// <summary>
        /// First day of the work week.
        /// </summary>
        public DayOfWeek iWS = DayOfWeek.Monday;

        /// <summary>
        /// User display names keyed by user id.
        /// </summary>
        private Dictionary<string, string> UserNamesById = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Duration sums per time range, keyed by user or project id.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> HoursCache = new Dictionary<string, Dictionary<string, string>>();

        #endregion

        #region Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gv"></param>
        public WipData(GlobalVars gv)
        {
            // Kept for the whole life of the object; every data set created here gets it.
            this.GlobalVars = gv;

            // Gives members that read DisplayOptions a default before BuildGridDataTable replaces
            // it.
            this.DisplayOptions = new WipGridDisplayOptions(this.GlobalVars);
        }

        /// <summary>
        /// Recordsets are created per query.
        /// </summary>
        public void SetupRecordSets()
        {
        }

        /// <summary>
        /// Load the user's configured Timelogs custom columns.
        /// </summary>
        public void PrepDatabase()
        {
            // Must run before GetCustomTimelogDbColumn or IsCustomTimelogDbColumn are used, since
            // both read only the dictionary this fills.
            this.QueryCustomTimelogColumns();
        }

        /// <summary>
        /// Build the query results.
        /// </summary>
        private void BuildTableResults()
        {
            // A fresh table on each build, so columns from an earlier grouping never carry over.
            this.TableResults = new System.Data.DataTable();

            // Upcoming jobs come from the Projects table, not from timelogs, and that path builds
            // its own table. None of the calculation, project totals or sorting below applies to
            // it.
            if (nGroup == WipData.WIP_GROUP.WIP_GROUP_SOON)
            {
                CreateWipItemsForUpcomingJobs();
                return;
            }

            // The join list comes from TaskSet, so the FROM clause has the joined tables that
            // filters such as Projects.ProjectTypeID in BuildWhereClause refer to.
            List<string> Joins = new TaskSet(GlobalVars).GetJoinsList();
            string sFrom = new BaseDataSet(GlobalVars).BuildFromClause("Tasks", Joins);
            // WHERE_CLAUSE is a placeholder, replaced once the filter text is known. Newest end
            // times come first, and that is the order in which grouping sees the rows.
            sSqlResults = "SELECT Tasks.*\r\n" + sFrom + "  WHERE_CLAUSE\r\nORDER BY\r\n    EndTime DESC";

            // Where clause for the query.
            string sWhere = BuildWhereClause();
            // With no filters the placeholder is removed and no WHERE keyword is written at all.
            sSqlResults = sSqlResults.Replace("WHERE_CLAUSE", string.IsNullOrEmpty(sWhere) ? "" : "\r\nWHERE\r\n    " + sWhere);
            // Kept in a field because CreateWipItemsByGrouping reads this set's Tasks table.
            TaskSet = new TaskSet(GlobalVars);

            this.TaskSet.QuerySql(sSqlResults);

            // Cleared before the employee items are created, so items from a previous build never
            // mix in.
            this.WipItems.Clear();

            // If employee summary then gather up all users, even the ones with no
            // logs.
            if (nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL)
            {
                // The user items are created first, so FindWipItemByGroupValue later finds them by
                // user id and attaches logs to them. Users without logs still get a row, and the
                // workgroup tree order stays as created.
                CreateAllUserWipItems();
            }

            // Reads the TaskSet queried above and fills WipItems, creating items for keys not seen
            // yet.
            CreateWipItemsByGrouping();

            // Calculate algorithmic values.
            CalcWipItems();

            // Load each job/WO once and share it with its row.
            BeginProjectTotals();

            // Sort by modified date.
            try
            {
                // The modified-date sort runs first. For the employee, employees-on-jobs and
                // top-jobs groupings it returns early, and for top jobs the hours sort below sets
                // the order.
                SortWipItemsByModifiedDate();

                // For top jobs sort by total hours worked.
                SortWipItemsByActualHours();

                // Build the table from the WIP items.
                BuildTableFromWipItems();
            }
            finally
            {
                // Runs even if sorting or table building throws, so no later TryGetProject call is
                // answered from this build's caches.
                EndProjectTotals();
            }
        }

        /// <summary>
        /// Build the grid datatable.
        /// </summary>
        /// <param name="BuildOptions"></param>
        /// <param name="sSqlOut"></param>
        public virtual System.Data.DataTable BuildGridDataTable(WipGridDisplayOptions BuildOptions, out string sSqlOut)
        {
            // Cleared so that only the path taken by this build fills it.
            this.sSqlResults = "";

            // A null argument gets default options, so DisplayOptions is never null after this.
            if (BuildOptions == null)
            {
                BuildOptions = new WipGridDisplayOptions(this.GlobalVars);
            }

            // Stored on the instance because BuildWhereClause, the grouping and the table build
            // all read DisplayOptions, not the argument.
            this.DisplayOptions = BuildOptions;

            // Grouping.
            nGroup = (WipData.WIP_GROUP)DisplayOptions.nWipGroup;

            // Default columns.
            if (DisplayOptions.Columns == null)
            {
                // Defaults are needed when there is no column set, no display list, or an empty
                // display list. InitializeGridColumns reads nGroup, which is why the grouping is
                // assigned just before.
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);
            }
            else if (DisplayOptions.Columns.DisplayGridColumns == null)
            {
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);
            }
            else if (DisplayOptions.Columns.DisplayGridColumns.Count == 0)
            {
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);
            }

            // nJobField and the other field choices aren't set here, so callers set them before
            // building.
            BuildTableResults();

            // Returns the SQL that was actually run: the timelog query, or the Projects query for
            // upcoming jobs.
            sSqlOut = sSqlResults;
            return this.TableResults;
        }

        /// <summary>
        /// SQL where clause.
        /// </summary>
        /// <returns></returns>
        public string BuildWhereClause()
        {
            // Conditions are appended in order; each helper adds its own AND joiner when sWhere
            // already has text.
            string sWhere = "";

            // Default auto filter is date range.
            DisplayOptions.sAutoFilter = "";

            // A "Created" filter selects tasks on WHEN THEY WERE CREATED, which can
            // predate the start time. Skip the automatic default date window below
            // then, so a creation-date range can't fall outside a hidden window.
            bool bCreatedFilter = !string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Created"));

            // Task creation time; blank when no "Created" filter is set.
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"),
                "Tasks.Created", ref sWhere);

            // Timelog start time.
            DateTime tStart;
            DateTime tEnd;
            // Only reports the chosen dates; the start-time bounds are appended below by hand. A
            // year before 1970 on both dates is read as no range chosen.
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), 
                "Tasks.StartTime", out tStart, out tEnd);

            // Supply default dates unless the user already filtered on created, in which
            // case never supply default dates.
            if (!bCreatedFilter && tStart.Year < 1970 && tEnd.Year < 1970)
            {
                // Supply default dates.
                if (DisplayOptions.bSupplyDefaultDatesWhenNone)
                {
                    // The default window runs from 30 days before now up to the date NextWeek
                    // returns for DisplayOptions.WeekStart, with the end exclusive. sAutoFilter
                    // records the lower bound, so the display can show which automatic filter was
                    // used.
                    sWhere += "Tasks.StartTime >= " +
                        cysafen.Globals.BuildSQLQueryDateString(GlobalVars, DateTime.Now.AddDays(-30), true);
                    sWhere += " AND ";
                    sWhere += "Tasks.StartTime <  " +
                        cysafen.Globals.BuildSQLQueryDateString(GlobalVars, cysafen.Globals.NextWeek(DisplayOptions.WeekStart), true);

                    DisplayOptions.sAutoFilter = "Activity since: " + 
                        DateTime.Now.AddDays(-30).ToShortDateString();
                }
            }
            else if (!bCreatedFilter)
            {
                // An explicit range may be open on one side. A start with an unset end adds only
                // the lower bound, and the AND is written only when both bounds are present.
                if (tStart.Year > 1970)
                {
                    sWhere += "Tasks.StartTime >= " +
                        cysafen.Globals.BuildSQLQueryDateString(GlobalVars, tStart, true);
                }

                if (tStart.Year > 1970 && tEnd.Year > 1970)
                {
                    sWhere += " AND ";
                }

                if (tEnd.Year > 1970)
                {
                    // The upper bound is exclusive, as in the default window.
                    sWhere += "Tasks.StartTime <  " +
                        cysafen.Globals.BuildSQLQueryDateString(GlobalVars, tEnd, true);
                }
            }

            // User filter.
            AddUserGroupWhere(ref sWhere);

            // Projects/WO.
            TaskSet set = new TaskSet(GlobalVars);
            // Each helper gets a filter value and a target column, and may append to sWhere by
            // reference. The order here sets only the order of the conditions in the SQL.
            set.AddProjectWhereClause(DisplayOptions.GetFilterValue("Projects"), 
                "Tasks.ProjectID", ref sWhere);

            // Subprojects.
            set.AddSubprojectWhereClause(DisplayOptions.GetFilterValue("Subprojects"),
                "Tasks.SubsystemID", ref sWhere);

            // Tasks.
            BaseDataSet.AddProjectTaskWhereClause(DisplayOptions.GetFilterValue("Project tasks"),
                "Tasks.ProjectTaskID", ref sWhere);

            // Categories.
            set.AddCategoryWhereClause(DisplayOptions.GetFilterValue("Categories"), 
                "Tasks.CategoryID", ref sWhere);

            // Clients.
            set.AddClientWhereClause(DisplayOptions.GetFilterValue("Clients"), 
                "Tasks.ClientID", ref sWhere);

            // Billing.
            set.AddBillingWhereClause(DisplayOptions.GetFilterValue("Billing"),
                "Tasks.Billable", ref sWhere);

            // Portfolios.
            set.AddPortfolioWhereClause(DisplayOptions.GetFilterValue("Portfolios"),
                "Projects.ProjectTypeID", ref sWhere);

            // Duration action button.
            BaseDataSet.AddDurationWhereClause(DisplayOptions.GetFilterValue(WipData.COLM_DUR), ref sWhere);

            // Timer action button.
            set.AddTimerWhereClause(DisplayOptions.GetFilterValue(WipData.COLM_TIMER), ref sWhere);

            // Completion.
            set.AddCompletionWhereClause(DisplayOptions.GetFilterValue("Completion"), ref sWhere);

            AddProjectActiveWhere(ref sWhere);

            // May be empty, in which case BuildTableResults drops the WHERE keyword.
            return sWhere;
        }

        /// <summary>
        /// Add user/workgroup filter clause.
        /// </summary>
        /// <param name="sWhere"></param>
        private void AddUserGroupWhere(ref string sWhere)
        {
            List<string> UserIds = new List<string>();

            // GetFilterUserId both picks the user id and fills UserIds with the ids that this user
            // id covers.
            string sFilterUserId = GetFilterUserId(out UserIds);

            // A blank id means no user condition: an admin who chose All users, or no login.
            if (string.IsNullOrEmpty(sFilterUserId))
            {
                return;
            }

            UserSet set = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);
            if (set == null)
            {
                return;
            }

            // A top-level parent covers everyone, so no user condition is added. GetFilterUserId
            // leaves UserIds empty in that case as well.
            if (set.IsTopLevelParent(sFilterUserId))
            {
                return;
            }

            // No ids were gathered for the selection, so no condition is added.
            if (UserIds.Count == 0)
            {
                return;
            }

            string sW = "";
            // Writes one equality per id, joined by OR, with single quotes doubled and blank ids
            // skipped. Example: ids U1 and U2 give Tasks.UserID = 'U1' OR Tasks.UserID = 'U2'.
            for (int i = 0, iLen = UserIds.Count; i < iLen; i++)
            {
                string sId = UserIds[i];

                if (string.IsNullOrEmpty(sId))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(sW))
                {
                    sW += " OR ";
                }

                sW += "Tasks.UserID =  '" + sId.Replace("'", "''") + "'";
            }

            // The parentheses keep the OR list from binding to the earlier AND conditions.
            if (!string.IsNullOrEmpty(sWhere))
            {
                sWhere += " AND\r\n    ";
            }

            sWhere += "(" + sW + ")";
        }

        /// <summary>
        /// Add project filter clause.
        /// </summary>
        /// <param name="sWhere"></param>
        private void AddProjectWhere(ref string sWhere)
        {
            ArrayList FilterProjectIds = new ArrayList();

            // Works like AddUserGroupWhere, but over the '~' separated Projects filter.
            GetFilterProjectIds(out FilterProjectIds);

            if (FilterProjectIds.Count == 0)
            {
                return;
            }

            string sW = "";
            foreach (string sId in FilterProjectIds)
            {
                // GetFilterProjectIds keeps blank pieces; an empty filter, for example, gives one
                // empty id. Those pieces are skipped here.
                if (string.IsNullOrEmpty(sId))
                {
                    continue;
                }

            if (!string.IsNullOrEmpty(sW))
            {
                sW += " OR\r\n    ";
            }

            sW += "Tasks.ProjectID =  '" + sId.Replace("'", "''") + "'";
            }

            // When every id was blank, no condition is added, which keeps an empty () out of the
            // SQL.
            if (string.IsNullOrEmpty(sW))
            {
                return;
            }

            if (!string.IsNullOrEmpty(sWhere))
            {
                sWhere += " AND\r\n    ";
            }

            sWhere += "(" + sW + ")";
        }

        /// <summary>
        /// Add clients filter clause.
        /// </summary>
        /// <param name="sWhere"></param>
        private void AddClientWhere(ref string sWhere)
        {
            ArrayList FilterClientIds = new ArrayList();

            // Same pattern for the '~' separated Clients filter.
            GetFilterClientIds(out FilterClientIds);

            if (FilterClientIds.Count == 0)
            {
                return;
            }

            string sW = "";
            foreach (string sId in FilterClientIds)
            {
                // Blank pieces of the split filter are skipped.
                if (string.IsNullOrEmpty(sId))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(sW))
                {
                    sW += " OR\r\n    ";
                }

                sW += "Tasks.ClientID =  '" + sId.Replace("'", "''") + "'";
            }

            // When every id was blank, no condition is added.
            if (string.IsNullOrEmpty(sW))
            {
                return;
            }

            if (!string.IsNullOrEmpty(sWhere))
            {
                sWhere += " AND\r\n    ";
            }

            sWhere += "(" + sW + ")";
        }

        /// <summary>
        /// Add an "active" filter.
        /// </summary>
        /// <param name="sWhere"></param>
        private void AddProjectActiveWhere(ref string sWhere)
        {
        }

        /// <summary>
        /// Get user id of the selected user.
        /// </summary>
        /// <returns></returns>
        private string GetFilterUserId(out List<string> UserIds)
        {
            // Assigned first, so callers get an empty list on every early return.
            UserIds = new List<string>();
            
            // With no options there is no selection, so the id is blank and the list is empty.
            if (DisplayOptions == null)
            {
                return "";
            }

            UserSet set = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);
            if (set == null)
            {
                return "";
            }

            // Default user is selected user.
            string sUserId = DisplayOptions.GetFilterValue("Users");
            
            // Special case.
            if (string.Compare(sUserId, "All users", true) == 0)
            {
                // All users, compared case-insensitively, is treated like no selection.
                sUserId = "";
            }

            // Only admin user has "All users" option.
            if (string.IsNullOrEmpty(sUserId))
            {
                // A non-admin with no selection is limited to their own logs. An admin keeps the
                // blank id and sees everyone; with no login the id stays blank.
                if (GlobalVars.UserLogin != null)
                {
                    if (!GlobalVars.UserLogin.bAdmin)
                    {
                        sUserId = GlobalVars.UserLogin.sUserId;
                    }
                }
            }

            // Selected user id's may be different from default selected user id.
            if (!string.IsNullOrEmpty(sUserId))
            {
                // If workgroup parent selected then include all child users and workgroups.
                if (!set.IsTopLevelParent(sUserId))
                {
                    // Collects the users under the selected id, then its parent ids, into UserIds.
                    // A top-level parent skips this, so UserIds stays empty and no filter is
                    // applied.
                    set.GetClanUsers(sUserId, UserIds, true, false);
                    set.GetParentIds(sUserId, ref UserIds);
                }
            }

            // The returned id can differ from the filter text: it is blank for All users and is
            // the login id for a non-admin.
            return sUserId;
        }

        /// <summary>
        /// Get project ids.
        /// </summary>
        /// <param name="ProjectIds"></param>
        private void GetFilterProjectIds(out ArrayList ProjectIds)
        {
            // Assigned first, so every early return hands back an empty list.
            ProjectIds = new ArrayList();

            if (DisplayOptions == null)
            {
                return;
            }

            // The raw Projects filter text holds ids separated by '~'.
            string sFilter = DisplayOptions.GetFilterValue("Projects");

            // Special case.
            if (string.Compare(sFilter, "All projects", true) == 0)
            {
                // All projects, compared case-insensitively, means no project ids.
                return;
            }

            // Example: A~B~A gives A and B in that order after the duplicate check below, and an
            // empty filter gives one empty id.
            string[] sIds = sFilter.Split(new char[] { '~' });

            if (sIds == null || sIds.Length == 0)
            {
                return;
            }

            foreach (string s in sIds)
            {
                // ArrayList.IndexOf compares with Equals, so repeats are dropped case-sensitively
                // and the first-seen order is kept.
                if (ProjectIds.IndexOf(s) < 0)
                {
                    ProjectIds.Add(s);
                }
            }
        }

        /// <summary>
        /// Get client ids.
        /// </summary>
        /// <param name="ClientIds"></param>
        private void GetFilterClientIds(out ArrayList ClientIds)
        {
            ClientIds = new ArrayList();

            if (DisplayOptions == null)
            {
                return;
            }

            // The raw Clients filter text holds ids separated by '~'.
            string sFilter = DisplayOptions.GetFilterValue("Clients");

            // Special case.
            if (string.Compare(sFilter, "All clients", true) == 0)
            {
                // All clients, compared case-insensitively, means no client ids.
                return;
            }

            string[] sIds = sFilter.Split(new char[] { '~' });

            if (sIds == null || sIds.Length == 0)
            {
                return;
            }

            foreach (string s in sIds)
            {
                // Repeats are dropped and the first-seen order is kept.
                if (ClientIds.IndexOf(s) < 0)
                {
                    ClientIds.Add(s);
                }
            }
        }

        /// <summary>
        /// Load a timelog set from a row. With a schema table the row is used directly,
        /// otherwise the timelog is queried by its id.
        /// </summary>
        /// <param name="Row"></param>
        /// <param name="SchemaOnly">Never populated table cloned from the query result for its schema.</param>
        /// <param name="sGuidColumnName">GUID column, disambiguated for a joined query.</param>
        /// <returns>Null when the timelog is not found.</returns>
        private TaskSet LoadTimelog(DataRow Row, DataTable SchemaOnly, string sGuidColumnName)
        {
            if (SchemaOnly != null)
            {
                // Turns the row already fetched into a TaskSet through the shared schema copy,
                // with no further query.
                return TaskSet.FromRow(this.GlobalVars, SchemaOnly, Row);
            }

            TaskSet set = new TaskSet(GlobalVars);
            // QueryById returns a count; zero means the timelog was not found, and null is
            // returned.
            return set.QueryById(Row[sGuidColumnName].ToString()) != 0 ? set : null;
        }

        /// <summary>
        /// Given all the timelogs for one user, keep the latest (for the "today/week"
        /// totals) and the earliest (for the active-date range). Logs with no valid end
        /// time (running timers) are kept too.
        /// </summary>
        /// <param name="UserRows"></param>
        public static List<DataRow> SelectEmployeeLogsToKeep(List<DataRow> UserRows)
        {
            // A null or empty input returns an empty list, not null.
            List<DataRow> KeptRows = new List<DataRow>();
            if (UserRows == null || UserRows.Count == 0)
            {
                return KeptRows;
            }

            DataRow LatestRow = null;
            DataRow EarliestRow = null;

            DateTime dtLatest = DateTime.MinValue;
            DateTime dtEarliest = DateTime.MinValue;

            // Rows always kept: latest, earliest and any open timer.
            HashSet<DataRow> ForceKeptRows = new HashSet<DataRow>();

            foreach (DataRow TimelogRow in UserRows)
            {
                // Start times decide which row is latest and which is earliest; the end time
                // decides only the open-timer case.
                DateTime dtStart = cysafen.Globals.StringToDateTime(TimelogRow["StartTime"].ToString());

                // The first row sets both latest and earliest.
                if (LatestRow == null)
                {
                    LatestRow = TimelogRow;
                    dtLatest = dtStart;
                    EarliestRow = TimelogRow;
                    dtEarliest = dtStart;
                }
                else
                {
                    // Strict comparisons keep the first row seen when start times tie, for both
                    // latest and earliest.
                    if (dtStart > dtLatest)
                    {
                        LatestRow = TimelogRow;
                        dtLatest = dtStart;
                    }

                    if (dtEarliest > dtStart)
                    {
                        EarliestRow = TimelogRow;
                        dtEarliest = dtStart;
                    }
                }

                // A log with no valid end time is an open timer.
                string sEndTime = TimelogRow["EndTime"].ToString();
                // A blank or unparseable end time marks a running timer, which is kept whatever
                // its start.
                if (string.IsNullOrEmpty(sEndTime) || !Globals.IsValidDate(sEndTime))
                {
                    ForceKeptRows.Add(TimelogRow);
                }
            }

            // The HashSet compares rows by reference, so a row that is both latest and earliest is
            // kept once. Example: four rows with one open timer, plus a separate latest and a
            // separate earliest, keep three rows.
            ForceKeptRows.Add(LatestRow);
            ForceKeptRows.Add(EarliestRow);

            // The second pass keeps the input order instead of the set's order.
            foreach (DataRow TimelogRow in UserRows)
            {
                if (ForceKeptRows.Contains(TimelogRow))
                {
                    KeptRows.Add(TimelogRow);
                }
            }

            return KeptRows;
        }

        /// <summary>
        /// Create the employee items, keeping only the selected timelogs of each user.
        /// </summary>
        /// <param name="TimelogDataTable"></param>
        /// <param name="SchemaOnly">Never populated table cloned from the query result for its schema.</param>
        /// <param name="sGuidColumnName">GUID column, disambiguated for a joined query.</param>
        private void CreateEmployeeWipItemLogs(DataTable TimelogDataTable, DataTable SchemaOnly, string sGuidColumnName)
        {
            // The dictionary groups rows per item, and InOrder records first appearance, so items
            // are filled in the order their first log arrived.
            Dictionary<WipItem, List<DataRow>> ByWipItem = new Dictionary<WipItem, List<DataRow>>();
            List<WipItem> InOrder = new List<WipItem>();

            foreach (DataRow TimelogRow in TimelogDataTable.Rows)
            {
                string sUserId = TimelogRow["UserID"].ToString();

                // Use an existing WIP item if found, otherwise a new one.
                WipItem WipItem = FindWipItemByGroupValue(sUserId, true, -1);

                // Items already created per user by CreateAllUserWipItems are matched by user id.
                // A user not in that list gets a new item at the end.
                if (WipItem == null)
                {
                    continue;
                }

                if (!ByWipItem.TryGetValue(WipItem, out List<DataRow> Rows))
                {
                    Rows = new List<DataRow>();
                    ByWipItem[WipItem] = Rows;
                    InOrder.Add(WipItem);
                }

                // All of a user's rows are gathered before any are loaded, since the choice of
                // which to keep needs the whole set.
                Rows.Add(TimelogRow);
            }

            // Only the rows SelectEmployeeLogsToKeep picks become TaskSets, so each user's item
            // holds at most the latest, the earliest and any open-timer logs.
            foreach (WipItem WipItem in InOrder)
            {
                // Latest is for totals by day.
                // Earliest is for total time active date range.
                foreach (DataRow TimelogRow in SelectEmployeeLogsToKeep(ByWipItem[WipItem]))
                {
                    // Create another time log w/same table data.
                    TaskSet timelog = LoadTimelog(TimelogRow, SchemaOnly, sGuidColumnName);

                    // A timelog that cannot be loaded is dropped.
                    if (timelog != null)
                    {
                        WipItem.TimeLogs.Add(timelog);
                    }
                }
            }
        }

        /// <summary>
        /// Create the items based on the timelog grouping.
        /// </summary>
        private void CreateWipItemsByGrouping()
        {
            // Timelog table.
            DataTable dtTasksToPopulate = TaskSet.Tables["Tasks"];
            // With no query result or no rows, WipItems keeps whatever CreateAllUserWipItems put
            // there.
            if (dtTasksToPopulate == null)
            {
                return;
            }

            if (dtTasksToPopulate.Rows.Count == 0)
            {
                return;
            }

            // Timelog row id column.
            bool bColumnExists = BaseDataSet.HasColumn(dtTasksToPopulate, "Tasks.GUID");
            // A joined query returns prefixed names such as Tasks.GUID. With plain names, the
            // table's rows can be turned into TaskSets directly.
            string sGuidColumnName = bColumnExists ? "Tasks.GUID" : "GUID";

            // Schema-only copy of the timelog table, shared across every WIP item below.
            // Null for a prefixed column, then each timelog is queried by its id.
            DataTable SchemaOnly = bColumnExists ? null : dtTasksToPopulate.Clone();

            // Missing options count as grouping turned on.
            bool bGroupRecords = DisplayOptions == null || DisplayOptions.bGroupRecords;

            // Employee summary only - separate method.
            if (nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL && bGroupRecords && !bColumnExists)
            {
                // The employee grouping with plain column names takes the reduced-log path. Every
                // other case attaches each timelog below.
                CreateEmployeeWipItemLogs(dtTasksToPopulate, SchemaOnly, sGuidColumnName);
                return;
            }

            // The rows arrive newest end time first, which sets the order in which new items are
            // created.
            foreach (DataRow TimelogRow in dtTasksToPopulate.Rows)
            {
                // Create another time log w/same table data.
                TaskSet timelog = LoadTimelog(TimelogRow, SchemaOnly, sGuidColumnName);

                if (timelog == null)
                {
                    continue;
                }

                // The project id is the default key; the switch replaces it for each grouping.
                string sProjectId = timelog.GetValue("ProjectID");

                // Most of the cases.
                switch (nGroup)
                {
                    // For these three groupings, nJobField picks which timelog value names the
                    // job.
                    case WipData.WIP_GROUP.WIP_GROUP_PROJ:
                    case WipData.WIP_GROUP.WIP_GROUP_EMPR:
                    case WipData.WIP_GROUP.WIP_GROUP_TOPJ:
                        switch (nJobField)
                        {
                            // Add item for each Project/WO.
                            case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ:
                                sProjectId = timelog.GetValue("ProjectID");
                                break;

                            // Add item for each Project/WO.
                            case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO:
                                sProjectId = timelog.GetValue("WorkOrderID");
                                break;

                            // Add item for each text 1.
                            case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT1:
                                sProjectId = timelog.GetValue("UserText1");
                                break;

                            // Add item for each text 2.
                            case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT2:
                                sProjectId = timelog.GetValue("UserText2");
                                break;

                            // Add item for each text 3.
                            case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT3:
                                sProjectId = timelog.GetValue("UserText3");
                                break;

                            // Add item for each task.
                            case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK:
                                sProjectId = timelog.GetValue("ProjectTaskID");
                                break;
                        }

                        // If this is the employees on jobs then we need summary and detail rows.
                        if (nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPR)
                        {
                            // First is job summary.
                            WipItem WipItem0 = FindWipItemByGroupValue(sProjectId, true, -1);

                            // Employees on jobs builds two levels: a job summary that holds all of
                            // the job's logs, then one detail item for each job and user pair.
                            if (WipItem0 == null)
                            {
                                continue;
                            }

                            WipItem0.bSummary = true;
                            WipItem0.TimeLogs.Add(timelog);

                            // A detail item goes directly under its summary, so each new employee
                            // pushes the earlier ones down. Example: logs for job J from user A,
                            // then user B, give J, J~B, J~A.
                            int idx = WipItems.IndexOf(WipItem0) + 1;

                            // Second is job-employee summary.
                            sProjectId += "~" + timelog.GetValue("UserID");

                            // An existing detail item is returned where it already sits; only a
                            // new one is inserted at idx.
                            WipItem EmployeeItem = FindWipItemByGroupValue(sProjectId, true, idx);

                            if (EmployeeItem == null)
                            {
                                continue;
                            }

                            // Level 1 marks the detail rows as children of the summary in the
                            // grid.
                            EmployeeItem.nLevel = 1;
                            EmployeeItem.sImageName = Images.RECORD_USER_ENABLED;
                            EmployeeItem.TimeLogs.Add(timelog);
                            // Skips the general attach below, which would add the same log to a
                            // third item.
                            continue;
                        }
                        break;

                    // Add item for each user.
                    case WipData.WIP_GROUP.WIP_GROUP_EMPL:
                        // The employee grouping keys on the user id when it doesn't take the
                        // reduced-log path.
                        sProjectId = timelog.GetValue("UserID");
                        break;

                    // Add item for each assembly line.
                    case WipData.WIP_GROUP.WIP_GROUP_ASSY:
                        // Runs one Projects query per timelog. The whole AssemblyLineIDs text is
                        // the key, so jobs share an item only when that text matches exactly.
                        BaseDataSet bdsTemp = new ProjectSet(GlobalVars);
                        bdsTemp.QueryById(timelog.GetValue("ProjectID"));

                        sProjectId = bdsTemp.GetValue("AssemblyLineIDs");
                        break;
                }

                // The general path finds or creates the item for the key chosen above.
                WipItem WipItem = FindWipItemByGroupValue(sProjectId, true, -1);

                // This should never happen but we have to check something.
                if (WipItem == null)
                {
                    continue;
                }

                // Lastly, add this timelog into this WIP item.
                WipItem.TimeLogs.Add(timelog);
            }
        }

        /// <summary>
        /// Find WIP item believed to be a duplicate. Optionally create if not found and add it to the table.
        /// </summary>
        /// <param name="sGroupFieldValue"></param>
        /// <param name="bCreateNew"></param>
        /// <returns></returns>
        private WipItem FindWipItemByGroupValue(string sGroupFieldValue, bool bCreateNew, int idxInsertAt)
        {
            // Missing options count as grouping turned on.
            bool bGroupRecords = DisplayOptions == null || DisplayOptions.bGroupRecords;

            // A linear search with case-sensitive ==. The first item whose key matches is
            // returned, even when grouping is off.
            for (int i = 0, iLen = WipItems.Count; i < iLen; i++)
            {
                WipItem WipItem = (WipItem)WipItems[i];
                if (sGroupFieldValue == WipItem.sGroupFieldValue)
                {
                    return WipItem;
                }
            }

            if (bCreateNew)
            {
                WipItem WipItem = new WipItem(this);

                // A negative or past-the-end index appends; otherwise the new item goes in at that
                // position.
                if (idxInsertAt < 0 || idxInsertAt > WipItems.Count)
                {
                    WipItems.Add(WipItem);
                }
                else
                {
                    WipItems.Insert(idxInsertAt, WipItem);
                }

                // The item's key and image are set here, after it has been placed in the list.
                WipItem.WipData = this;
                WipItem.sGroupFieldValue = sGroupFieldValue;
                WipItem.sImageName = Images.RECORD_PROJECT_ENABLED;

                // If not grouping then give each item a unique id and just use it.
                if (!bGroupRecords)
                {
                    // Without grouping, the key is replaced by a unique NO-GROUPING- value. No
                    // later search by a job, user or line value matches it, so each timelog gets
                    // its own item.
                    string sUniqueId = Guid.NewGuid().ToString().ToUpper();
                    WipItem.sGroupFieldValue = "NO-GROUPING-" + sUniqueId;
                    WipItem.sImageName = Images.RECORD_TIMELOG_ENABLED;
                }
                
                return WipItem;
            }

            return null;
        }

        /// <summary>
        /// Decide whether to pre-aggregate per-job totals, and reset the lookups.
        /// </summary>
        private void BeginProjectTotals()
        {
            // Resets every cache first, so any early return below leaves totals inactive and every
            // TryGetProject call returns false.
            EndProjectTotals();

            // The employee grouping has no job rows for these totals to serve.
            if (nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL)
            {
                return;
            }

            // Only Project/WO rows show the columns this cache serves.
            if (nJobField != WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ &&
                nJobField != WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO)
            {
                return;
            }

            // Collects the distinct non-blank sProjectId values, case-insensitively and in
            // first-seen order. In BuildTableResults this runs after CalcWipItems.
            ProjectTotalIds = new List<string>();
            HashSet<string> Seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (WipItem Item in WipItems)
            {
                if (!string.IsNullOrEmpty(Item.sProjectId) && Seen.Add(Item.sProjectId))
                {
                    ProjectTotalIds.Add(Item.sProjectId);
                }
            }

            // Set before the batch load, so the lazy sums in TryGetProjectTimeLogSums and
            // TryGetProjectTaskSums still work if the Projects load below fails.
            bProjectTotalsActive = true;

            try
            {
                // Query the jobs in batches.
                Dictionary<string, DataRow> Byid = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);
                DataTable ProjectTable = null;

                // Queries the ids in batches of PROJECT_TOTALS_CHUNK. Example: 450 ids give
                // queries of 200, 200 and 50.
                foreach (List<string> Chunk in ProjectTotalChunks())
                {
                    ProjectSet projSet = new ProjectSet(GlobalVars);
                    projSet.QueryByIdsIn(Chunk);

                    // A batch that returns no Projects table is skipped.
                    DataTable Part = projSet.Tables["Projects"];

                    if (Part == null)
                    {
                        continue;
                    }

                    // The first returned batch's schema is cloned once, so each row can later
                    // become a ProjectSet.
                    if (ProjectTable == null)
                    {
                        ProjectTable = Part.Clone();
                    }

                    foreach (DataRow Row in Part.Rows)
                    {
                        // Rows without a GUID can't be matched to an item.
                        if (Row["GUID"] is DBNull)
                        {
                            continue;
                        }

                        // Keyed by GUID with the same case-insensitive comparer as the ids; a
                        // repeated GUID keeps the last row.
                        Byid[Row["GUID"].ToString()] = Row;
                    }
                }

                // Stored even when empty. With no Projects table returned, no item gets a
                // ProjectSet.
                ProjectRowsById = Byid;

                if (ProjectTable == null)
                {
                    return;
                }

                // Items share a job row when their sProjectId values match case-insensitively.
                foreach (WipItem Item in WipItems)
                {
                    if (string.IsNullOrEmpty(Item.sProjectId))
                    {
                        continue;
                    }

                    if (!Byid.TryGetValue(Item.sProjectId, out DataRow Row))
                    {
                        continue;
                    }

                    // Each item with a loaded row gets a ProjectSet built from the cloned schema
                    // and that row. The set is flagged read-only before it is handed over through
                    // SetProjectSet.
                    ProjectSet projSet = ProjectSet.FromRow(GlobalVars, ProjectTable, Row);
                    if (projSet == null)
                    {
                        continue;
                    }

                    projSet.bReadOnly = true;
                    Item.SetProjectSet(projSet);
                }
            }
            catch (Exception)
            {
                // Fall back to the per-row queries.
                ProjectRowsById = null;
            }
        }

        /// <summary>
        /// Called at the start of BeginProjectTotals and in the finally block of BuildTableResults.
        /// After it, every TryGetProject method returns false until the next BeginProjectTotals.
        /// </summary>
        private void EndProjectTotals()
        {
            bProjectTotalsActive = false;
            ProjectTotalIds = null;
            TasksSumsByProject = null;
            ProjectTaskSumsByProject = null;
            ProjectRowsById = null;
            bTasksSumsLoaded = false;
            bProjectTaskSumsLoaded = false;
        }

        /// <summary>
        /// Split the id list into chunks of PROJECT_TOTALS_CHUNK ids.
        /// </summary>
        private IEnumerable<List<string>> ProjectTotalChunks()
        {
            // Lazily yields GetRange copies, with the remainder in the last chunk. It needs
            // ProjectTotalIds, which only BeginProjectTotals sets.
            for (int nStart = 0; nStart < ProjectTotalIds.Count; nStart += PROJECT_TOTALS_CHUNK)
            {
                int nCount = Math.Min(PROJECT_TOTALS_CHUNK, ProjectTotalIds.Count - nStart);
                yield return ProjectTotalIds.GetRange(nStart, nCount);
            }
        }

        /// <summary>
        /// Comma separated, single-quoted id list for an IN() clause.
        /// </summary>
        private static string ProjectInList(List<string> Ids)
        {
            // Wraps each id in single quotes, doubling any quote inside and turning null into ''.
            // Example: A and B'C give 'A', 'B''C'.
            return string.Join(", ", Ids.ConvertAll(sId => "'" + (sId ?? "").Replace("'", "''") + "'").ToArray());
        }

        /// <summary>
        /// Timelog sums for this job, if the pre-aggregation is active.
        /// </summary>
        public bool TryGetProjectTimeLogSums(string sProjectId, out string sSecs, out string sCost)
        {
            // The outputs are blank on every false return.
            sSecs = "";
            sCost = "";

            // Works only between BeginProjectTotals and EndProjectTotals.
            if (!bProjectTotalsActive || string.IsNullOrEmpty(sProjectId))
            {
                return false;
            }

            if (!bTasksSumsLoaded)
            {
                // The flag is set before the query, so a failure leaves the cache null for the
                // rest of the build and isn't retried for each job.
                bTasksSumsLoaded = true;
                try
                {
                    Dictionary<string, string[]> Sums = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

                    // One grouped query per chunk sums Duration and CostClient for each job in it.
                    foreach (List<string> Chunk in ProjectTotalChunks())
                    {
                        BaseDataSet set = new BaseDataSet(GlobalVars) { sDbTable = "Tasks" };
                        set.QuerySql("SELECT Tasks.ProjectID AS KeyId, SUM(Tasks.Duration) AS Secs, SUM(Tasks.CostClient) AS Cost" +
                                     " FROM Tasks" +
                                     " WHERE Tasks.ProjectID IN (" + ProjectInList(Chunk) + ") GROUP BY Tasks.ProjectID");

                        DataTable t = set.Tables["Tasks"];

                        if (t == null)
                        {
                            continue;
                        }

                        foreach (DataRow r in t.Rows)
                        {
                            // Rows with a NULL job id are skipped.
                            if (r["KeyId"] is DBNull)
                            {
                                continue;
                            }

                            // Values stay as text; a NULL sum becomes an empty string through
                            // DBNull.ToString.
                            Sums[r["KeyId"].ToString()] = new string[] { r["Secs"].ToString(), r[COLM_COST].ToString() };
                        }
                    }

                    TasksSumsByProject = Sums;
                }
                catch (Exception)
                {
                    TasksSumsByProject = null;
                }
            }

            // A job missing from the sums returns false, and so does every job after a failed
            // load.
            if (TasksSumsByProject == null || !TasksSumsByProject.TryGetValue(sProjectId, out string[] val))
            {
                return false;
            }

            // Seconds come first and cost second, in the order they were stored above.
            sSecs = val[0];
            sCost = val[1];
            return true;
        }

        /// <summary>
        /// Project-task sums for this job, if the pre-aggregation is active.
        /// </summary>
        public bool TryGetProjectTaskSums(string sProjectId, out string sCount, out string sSecs)
        {
            sCount = "";
            sSecs = "";

            if (!bProjectTotalsActive || string.IsNullOrEmpty(sProjectId))
            {
                return false;
            }

            if (!bProjectTaskSumsLoaded)
            {
                // The flag is set before the query, as in TryGetProjectTimeLogSums, so a failed
                // load is not retried.
                bProjectTaskSumsLoaded = true;
                try
                {
                    Dictionary<string, string[]> Sums = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

                    foreach (List<string> Chunk in ProjectTotalChunks())
                    {
                        BaseDataSet set = new BaseDataSet(GlobalVars);
                        set.sDbTable = "ProjectTasks";
                        // COUNT(*) and SUM(Duration) for each job from ProjectTasks, in one
                        // grouped query per chunk.
                        set.QuerySql("SELECT ProjectID AS KeyId, COUNT(*) AS N, SUM(Duration) AS Secs" +
                                     " FROM ProjectTasks" +
                                     " WHERE ProjectID IN (" + ProjectInList(Chunk) + ") GROUP BY ProjectID");

                        DataTable t = set.Tables["ProjectTasks"];

                        if (t == null)
                        {
                            continue;
                        }

                        foreach (DataRow r in t.Rows)
                        {
                            if (r["KeyId"] is DBNull)
                            {
                                continue;
                            }

                            // Count comes first and seconds second in each stored pair.
                            Sums[r["KeyId"].ToString()] = new string[] { r["N"].ToString(), r["Secs"].ToString() };
                        }
                    }

                    ProjectTaskSumsByProject = Sums;
                }
                catch (Exception)
                {
                    ProjectTaskSumsByProject = null;
                }
            }

            // Only a failed load returns false here.
            if (ProjectTaskSumsByProject == null)
            {
                return false;
            }

            if (ProjectTaskSumsByProject.TryGetValue(sProjectId, out string[] val))
            {
                sCount = val[0];
                sSecs = val[1];
            }
            else
            {
                // Once the sums are loaded, a job with no project tasks gets a count of 0 and
                // blank seconds, and the method returns true, unlike TryGetProjectTimeLogSums.
                sCount = "0";
            }

            return true;
        }

        /// <summary>
        /// Quoted duration of this job, if the pre-aggregation is active.
        /// </summary>
        public bool TryGetProjectQuotedDuration(string sProjectId, out string sQuoted)
        {
            sQuoted = "";

            // Needs the Projects rows loaded by BeginProjectTotals; it returns false when that
            // load failed or found no row.
            if (!bProjectTotalsActive || ProjectRowsById == null || string.IsNullOrEmpty(sProjectId))
            {
                return false;
            }

            if (!ProjectRowsById.TryGetValue(sProjectId, out DataRow row))
            {
                return false;
            }

            // Read as text from the cached row; a NULL becomes an empty string.
            sQuoted = row["QuotedDuration"].ToString();
            return true;
        }

        /// <summary>
        /// Load every user's display name once so each WIP item's row hydration is a dictionary lookup.
        /// </summary>
        private void BuildUserNameLookup()
        {
            // Replaced rather than cleared, with a case-insensitive dictionary. When the user set
            // or its table is missing, the lookup stays empty and TryGetUserName returns false.
            UserNamesById = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            UserSet set = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);
            if (set == null)
            {
                return;
            }

            DataTable table = set.Tables["Users"];

            if (table == null)
            {
                return;
            }

            foreach (DataRow Row in table.Rows)
            {
                // A repeated GUID keeps the last name.
                UserNamesById[Row["GUID"].ToString()] = Row["User"].ToString();
            }
        }

        /// <summary>
        /// Display name for a user, if the cached lookup knows it.
        /// </summary>
        public bool TryGetUserName(string sUserId, out string sUserName)
        {
            // Blank on every false return.
            sUserName = "";

            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }

            // A case-insensitive lookup; it is true only for ids in the lookup most recently built
            // by CalcWipItems.
            return UserNamesById.TryGetValue(sUserId, out sUserName);
        }

        /// <summary>
        /// Builds the user name lookup before any item calculates, then runs WipItem.Calc on each
        /// item in list order. BeginProjectTotals and both sorts come after this in
        /// BuildTableResults.
        /// </summary>
        private void CalcWipItems()
        {
            BuildUserNameLookup();

            for (int i = 0, iLen = WipItems.Count; i < iLen; i++)
            {
                WipItem WipItem = (WipItem)WipItems[i];
                WipItem.Calc();
            }
        }

        /// <summary>
        /// Sort by timestamp
        /// </summary>
        private void SortWipItemsByModifiedDate()
        {
            // This breaks summary rows.
            if (nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL)
            {
                return;
            }

            // Employees on jobs keeps its order because detail rows must stay under their summary.
            // Top jobs is ordered by hours instead.
            if (nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPR)
            {
                return;
            }
            
            if (nGroup == WipData.WIP_GROUP.WIP_GROUP_TOPJ)
            {
                return;
            }

            // Rebuilds the list by insertion: each item goes before the first placed item with an
            // older NewestTimeLogDate, so the list ends up newest first.
            ArrayList WipItemsCopy = new ArrayList();
            WipItemsCopy.AddRange(this.WipItems);

            this.WipItems.Clear();

            for (int i = 0, iLen = WipItemsCopy.Count; i < iLen; i++)
            {
                WipItem Item = (WipItem)WipItemsCopy[i];

                // Null entries are dropped from the rebuilt list.
                if (Item == null)
                {
                    continue;
                }

                DateTime itemDate = Item.NewestTimeLogDate;

                bool bAdded = false;

                for (int j = 0, iLenNew = WipItems.Count; j < iLenNew; j++)
                {
                    WipItem ItemNew = (WipItem)WipItems[j];

                    DateTime itemNewDate = ItemNew.NewestTimeLogDate;

                    // The strict > keeps equal dates in their earlier order. Example: dates of day
                    // 3, day 5 and day 3 end up 5, 3, 3, with the first day-3 item ahead of the
                    // second.
                    if (itemDate > itemNewDate)
                    {
                        WipItems.Insert(j, Item);
                        bAdded = true;
                        break;
                    }
                }

                if (!bAdded)
                {
                    WipItems.Add(Item);
                }
            }
        }

        /// <summary>
        /// Sort rows by actual hours worked.
        /// </summary>
        private void SortWipItemsByActualHours()
        {
            // Only the top-jobs grouping is reordered here.
            if (nGroup != WipData.WIP_GROUP.WIP_GROUP_TOPJ)
            {
                return;
            }

            ArrayList WipItemsCopy = new ArrayList();
            WipItemsCopy.AddRange(this.WipItems);

            this.WipItems.Clear();

            for (int i = 0, iLen = WipItemsCopy.Count; i < iLen; i++)
            {
                WipItem Item = (WipItem)WipItemsCopy[i];

                if (Item == null)
                {
                    continue;
                }

                // Reads dTotalHours, which the item computed during CalcWipItems.
                double itemHours = Item.dTotalHours;

                bool bAdded = false;

                for (int j = 0, iLenNew = WipItems.Count; j < iLenNew; j++)
                {
                    WipItem ItemNew = (WipItem)WipItems[j];

                    double itemNewHours = ItemNew.dTotalHours;

                    // The same insertion sort on dTotalHours: most hours first, ties in their
                    // prior order. Example: 2, 8 and 5 hours give 8, 5, 2.
                    if (itemHours > itemNewHours)
                    {
                        WipItems.Insert(j, Item);
                        bAdded = true;
                        break;
                    }
                }

                if (!bAdded)
                {
                    WipItems.Add(Item);
                }
            }
        }

        /// <summary>
        /// Build the output table from the collected WIP items.
        /// </summary>
        private void BuildTableFromWipItems()
        {
            // Duration sums are cached per range while the table is built, then cleared.
            this.HoursCache.Clear();
            // While this flag is on, GetDurationSecondsSum answers every user or project from one
            // grouped query per time range, not from one query per cell.
            this.bHoursCacheActive = true;

            try
            {
                BuildTableFromWipItemsCore();
            }
            finally
            {
                // Turned off and emptied even when building throws, so later calls query directly
                // and can't see sums from this build.
                this.bHoursCacheActive = false;
                this.HoursCache.Clear();
            }
        }

        /// <summary>
        /// SUM(Duration) over a user's or project's timelogs in a time range. Served from
        /// the per-build cache while BuildTableFromWipItems runs, otherwise computed per call.
        /// </summary>
        public string GetDurationSecondsSum(bool bByUser, DateTime Start, DateTime End, string sKeyId)
        {
            // The bounds are formatted once and used by both the grouped and the direct query;
            // both ends are inclusive.
            string sQueryStart = cysafen.Globals.BuildSQLQueryDateTimeString(this.GlobalVars, Start, true);
            string sQueryEnd = cysafen.Globals.BuildSQLQueryDateTimeString(this.GlobalVars, End, true);

            // Served from the per-build cache while BuildTableFromWipItems runs,
            // otherwise queried per call.
            if (this.bHoursCacheActive)
            {
                // The cache key combines the kind and the exact range ticks, for example
                // U|startticks|endticks. User and project sums for the same range are therefore
                // stored apart.
                string sKey = (bByUser ? "U|" : "P|") + Start.Ticks.ToString() + "|" + End.Ticks.ToString();

                if (!this.HoursCache.TryGetValue(sKey, out Dictionary<string, string> Sums))
                {
                    try
                    {
                        // Groups by the key column over all timelogs in the range, so one query
                        // covers every user or project that later asks for the same range.
                        string sKeyCol = bByUser ? "Tasks.UserID" : "Tasks.ProjectID";
                        string sql = "SELECT " + sKeyCol + " AS KeyId, SUM(Tasks.Duration) AS Secs" +
                                     " FROM Tasks" +
                                     " WHERE Tasks.StartTime >= " + sQueryStart +
                                     " AND Tasks.StartTime <= " + sQueryEnd +
                                     " GROUP BY " + sKeyCol;

                        BaseDataSet set = new BaseDataSet(GlobalVars) { sDbTable = "Tasks" };
                        set.QuerySql(sql);

                        Sums = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        DataTable t = set.Tables["Tasks"];
                        if (t != null)
                        {
                            foreach (DataRow r in t.Rows)
                            {
                                // Rows with a NULL key are skipped.
                                if (r["KeyId"] is DBNull)
                                {
                                    continue;
                                }
                                Sums[r["KeyId"].ToString()] = r["Secs"].ToString();
                            }
                        }
                        // Only a successful load is stored. After a failure, the next call for
                        // this range tries the grouped query again.
                        this.HoursCache[sKey] = Sums;
                    }
                    catch (Exception)
                    {
                        Sums = null;  // fall back to the direct query below
                    }
                }

                if (Sums != null)
                {
                    // Ids not in the sums had no timelogs in the range and get an empty string; a
                    // null id also gets an empty string.
                    return sKeyId != null && Sums.TryGetValue(sKeyId, out string val) ? val : "";
                }
            }

            // Outside a build, or after the grouped query failed, each call runs one scalar query
            // with the id quote-escaped.
            BaseDataSet dbSet = new BaseDataSet(this.GlobalVars) { sDbTable = "Tasks" };

            return dbSet.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE" +
                                              " FROM Tasks" +
                                              " WHERE " + (bByUser ? "UserId" : "ProjectId") + " = '" + (sKeyId ?? "").Replace("'", "''") + "'" +
                                              " AND Tasks.StartTime >= " + sQueryStart + 
                                              " AND Tasks.StartTime <= " + sQueryEnd);
        }

        /// <summary>
        /// Build the output table from the collected WIP items.
        /// </summary>
        private void BuildTableFromWipItemsCore()
        {
            // The results.
            TableResults = new System.Data.DataTable();
            // The table keeps a reference to this WipData under the key WipData in its
            // ExtendedProperties.
            TableResults.TableName = "WipData.TableResults";
            TableResults.ExtendedProperties.Add("WipData", this);

            // Sanity check.
            if (DisplayOptions == null)
            {
                // Falls back to default options so the column setup below has something to read.
                DisplayOptions = new WipGridDisplayOptions(GlobalVars);
            }

            // Rebuilds the default columns when there is no column set or the display list is
            // empty.
            if (DisplayOptions.Columns == null || DisplayOptions.Columns.DisplayGridColumns.Count == 0)
            {
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);
            }

            int colsLen = DisplayOptions.Columns.DisplayGridColumns.Count;

            // User columns.
            for (int i = 0; i < colsLen; i++)
            {
                GridColumn Column = DisplayOptions.Columns.DisplayGridColumns[i];

                string sHead = Column.sHeader;

                // One text column per display column, named by its header. Headers must therefore
                // be unique, because DataColumnCollection.Add throws on a repeated name. The
                // GridColumn is kept in ExtendedProperties for GetDataTableGridColumn.
                System.Data.DataColumn dc = this.TableResults.Columns.Add(sHead);
                dc.ExtendedProperties.Add("GridColumn", Column);
            }

            // Support columns.
            AddHiddenColumns();

            // Everything got added to the grid.
            int WipItemsLen = this.WipItems.Count;
            // Rows follow the WipItems order set by the sorts.
            for (int idx = 0; idx < WipItemsLen; idx++)
            {
                WipItem WipItem = (WipItem)this.WipItems[idx];
                DataRow Row = this.TableResults.NewRow();
                // The row is added to the table before it is filled, so SetRowAttributes can find
                // its index for the alternating colors.
                this.TableResults.Rows.Add(Row);

                Row[BaseDataSet.COL_GUID] = WipItem.GetGUID();
                // Stores the WipItem object itself, so GetWipItemFromRow can recover it from a
                // grid row.
                Row[BaseDataSet.COL_OBJECT] = WipItem;
                Row[BaseDataSet.COL_DBTABLE] = "WIPITEM";
                Row[BaseDataSet.COL_IMAGENAME] = WipItem.GetImageName();
                Row[BaseDataSet.COL_LEVEL] = WipItem.nLevel;
                // Summary items fill both the group and the summary flags.
                Row[BaseDataSet.COL_GROUP] = WipItem.bSummary;
                Row[BaseDataSet.COL_SUMMARY] = WipItem.bSummary;

                for (int colidx = 0; colidx < colsLen; colidx++)
                {
                    GridColumn Column = DisplayOptions.Columns.DisplayGridColumns[colidx];

                    string sHead = Column.sHeader;
                    string sDbColumn = BaseDataSet.ConvertDbColumnToTaggedText(Column.sDbColumn);

                    string sRgb = "";
                    // GetColumnValues returns the cell text and, through sRgb, an optional
                    // background color.
                    string value = WipItem.GetColumnValues(Column, out sRgb);
                    Row[sHead] = value;

                    // Build cell background rgb string.
                    if (!string.IsNullOrEmpty(sRgb))
                    {
                        // Each colored cell adds dbcolumn:index:rgb, and the entries are joined by
                        // commas in COL_COLMBKCLRS. Example: colors on columns 1 and 3 give
                        // db1:1:rgb1,db3:3:rgb3.
                        sRgb = sDbColumn + ":" + colidx.ToString() + ":" + sRgb;

                        // The cell starts as DBNull, which the as-cast turns into null.
                        string sCellBkClrs = Row[BaseDataSet.COL_COLMBKCLRS] as string;
                        if (sCellBkClrs == null)
                        {
                            sCellBkClrs = "";
                        }

                        if (!string.IsNullOrEmpty(sCellBkClrs))
                        {
                            sCellBkClrs += ",";
                        }

                        sCellBkClrs += sRgb;
                        Row[BaseDataSet.COL_COLMBKCLRS] = sCellBkClrs;
                    }
                }

                // Deault rows colors and heights.
                SetRowAttributes(DisplayOptions, Row, WipItem);

                // Top-N.
                if (nGroup == WipData.WIP_GROUP.WIP_GROUP_TOPJ && idx >= nTopJobs - 1)
                {
                    // Stops after index nTopJobs - 1. With the default nTopJobs of 3, rows for
                    // indexes 0, 1 and 2 are written and the rest of the sorted items are left
                    // out.
                    break;
                }
            }
        }

        /// <summary>
        /// Create a WIP item for each known user.
        /// </summary>
        private void CreateAllUserWipItems()
        {
            // Only the employee grouping lists users without logs.
            if (nGroup != WipData.WIP_GROUP.WIP_GROUP_EMPL)
            {
                return;
            }

            // Missing options count as grouping turned on.
            bool bGroupRecords = DisplayOptions == null || DisplayOptions.bGroupRecords;

            // Filter on selected user if none selected then get all users.
            List<string> UserIds = new List<string>();
            // Reuses the user filter; an empty UserIds means every user qualifies.
            GetFilterUserId(out UserIds);

            // Hierarchical.
            if (bGroupRecords)
            {
                // The tree build starts at users whose ParentUID is blank, at level 0.
                CreateWipItemByUserParent(UserIds, "", 0);
                return;
            }

            // Flat.
            CreateWipItemsNoParents(UserIds);
        }

        /// <summary>
        /// Create a WIP item.
        /// </summary>
        /// <param name="UserIds"></param>
        /// <param name="sFindParentId"></param>
        /// <returns></returns>
        private void CreateWipItemByUserParent(List<string> UserIds, string sFindParentId, int nLevel)
        {
            // Fetched again on every recursive call, and each call scans all user rows for the
            // children of sFindParentId.
            UserSet set = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);
            if (set == null)
            {
                return;
            }

            DataTable table = set.Tables["Users"];

            if (table == null)
            {
                return;
            }

            if (table.Rows.Count == 0)
            {
                return;
            }

            for (int i = 0, iLen = table.Rows.Count; i < iLen; i++)
            {
                DataRow row = table.Rows[i];
                
                string sUser = row["User"].ToString();
                string sGuid = row["GUID"].ToString();
                string sParentId = row["ParentUID"].ToString();

                // Check parent , add child.
                if (string.Compare(sFindParentId, sParentId, false) == 0)
                {
                    // Children are matched by an exact, case-sensitive compare of the ParentUID
                    // text.
                    bool bWorkgroup = Globals.StringToBool(row["Workgroup"].ToString());

                    // Is active or is a workgroup - if it is disabled then we don't want to see it.
                    if (Globals.StringToBool(row["Active"].ToString()) || bWorkgroup)
                    {
                        // List of selected ids or no user selected then this user included...
                        if (UserIds.Count == 0 || UserIds.IndexOf(sGuid) >= 0)
                        {
                            // Create WipItem.
                            WipItem WipItem = new WipItem(this);
                            // Depth-first, so each item is added before its children and a
                            // workgroup's subtree follows it directly. The recursion runs even
                            // when this id isn't in UserIds, so selected children of an unselected
                            // workgroup still appear at their tree level. The children of an
                            // inactive non-workgroup user are not visited.
                            this.WipItems.Add(WipItem);
                            WipItem.WipData = this;

                            // Key for the item.
                            WipItem.sGuid = sGuid;
                            WipItem.sUserId = sGuid;
                            WipItem.sGroupFieldValue = sGuid;

                            // Level find the user.
                            WipItem.nLevel = nLevel;

                            // Users.
                            WipItem.bSummary = bWorkgroup;
                            // Workgroups become summary rows with the workgroup image; plain users
                            // get the user image.
                            WipItem.sImageName = bWorkgroup? Images.RECORD_USER_WORKGROUP : Images.RECORD_USER_ENABLED;
                        }

                        // Recursive.
                        CreateWipItemByUserParent(UserIds, sGuid, nLevel + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Create a WIP item.
        /// </summary>
        /// <param name="UserIds"></param>
        /// <returns></returns>
        private void CreateWipItemsNoParents(List<string> UserIds)
        {
            // Same source as the tree build, but without recursion.
            UserSet set = new BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);
            if (set == null)
            {
                return;
            }

            DataTable table = set.Tables["Users"];

            if (table == null)
            {
                return;
            }

            if (table.Rows.Count == 0)
            {
                return;
            }

            for (int i = 0, iLen = table.Rows.Count; i < iLen; i++)
            {
                DataRow row = table.Rows[i];

                string sUser = row["User"].ToString();
                string sGuid = row["GUID"].ToString();
                string sParentId = row["ParentUID"].ToString();
                // Parent ids are not used in the flat list.
                bool bWorkgroup = Globals.StringToBool(row["Workgroup"].ToString());

                // Is active - if it is disabled then we don't want to see it.
                if (Globals.StringToBool(row["Active"].ToString()) && !bWorkgroup)
                {
                    // List of selected ids or no user selected then this user included...
                    if (UserIds.Count == 0 || UserIds.IndexOf(sGuid) >= 0)
                    {
                        // Create WipItem.
                        WipItem WipItem = new WipItem(this);
                        // Only active non-workgroup users are listed, all at level 0. So bSummary
                        // is always false here and the image is always the user one.
                        this.WipItems.Add(WipItem);
                        WipItem.WipData = this;

                        // Key for the item.
                        WipItem.sGuid = sGuid;
                        WipItem.sUserId = sGuid;
                        WipItem.sGroupFieldValue = sGuid;

                        // Flat list, no person is under another one here.
                        WipItem.nLevel = 0;

                        // Users.
                        WipItem.bSummary = bWorkgroup;
                        WipItem.sImageName = bWorkgroup ? Images.RECORD_USER_WORKGROUP : Images.RECORD_USER_ENABLED;
                    }
                }
            }
        }

        /// <summary>
        /// Set the row attributes from the WipData.
        /// </summary>
        /// <param name="DisplayOptions"></param>
        /// <param name="Row"></param>
        /// <param name="WipItem"></param>
        private void SetRowAttributes(WipGridDisplayOptions DisplayOptions, DataRow Row, WipItem WipItem)
        {
            // Sanity check.
            if (Row == null)
            {
                // Rows not yet in a table are skipped, which is why the caller adds each row
                // before calling.
                return;
            }

            if (Row.Table == null)
            {
                return;
            }

            if (Row.Table.Rows.Count == 0)
            {
                return;
            }

            if (WipItem == null)
            {
                return;
            }

            // The row's position in the table drives the alternating shade.
            int idx = Row.Table.Rows.IndexOf(Row);
            if (idx < 0)
            {
                return;
            }

            // Grid attributes.
            if (DisplayOptions != null && DisplayOptions.bAltRowColors)
            {
                // Style for every other row in the DataGridView.
                bool altRowHue = ((idx % 2) == 0);

                // Row color by activity, light text by default.
                Color color;
                // Even table indexes use the first shade of each pair, odd indexes the second.
                Color textColor = Color.WhiteSmoke;

                // Activity determines the color.
                bool bTimerRunning = !WipItem.bSummary && WipItem.bTimerRunning;
                // The Modified value of the newest timelog marks the last activity. With no
                // timelog, a non-summary row without a timer keeps bHasLatestActivity true and is
                // drawn as idle.
                DateTime latestActivity = WipItem.NewestTimeLog != null ? WipItem.NewestTimeLog.GetValueAsDateTime("Modified") : DateTime.MinValue;
                bool bHasLatestActivity = !WipItem.bSummary && !bTimerRunning;
                if (bHasLatestActivity && WipItem.NewestTimeLog != null)
                {
                    // Idle means more than IDLE_DAYS between now, in the user's time zone, and
                    // that Modified value. Example: 10 days counts as idle; exactly 7.0 days does
                    // not.
                    bHasLatestActivity = (WipItem.NewestTimeLog.ConvertDateWithUserTimeZone(DateTime.Now, false) - latestActivity).TotalDays > IDLE_DAYS;
                }

                // A running timer wins over idle. Summary rows get neither, so they take the
                // normal shade.
                if (bTimerRunning)
                {
                    color = altRowHue ? Color.FromArgb(10, 69, 53) : Color.FromArgb(15, 97, 73);
                }
                else if (bHasLatestActivity)
                {
                    color = altRowHue ? Color.FromArgb(42, 52, 68) : Color.FromArgb(52, 64, 82);
                    textColor = Color.FromArgb(154, 167, 186);
                }
                else
                {
                    color = altRowHue ? Color.FromArgb(15, 42, 82) : Color.FromArgb(20, 54, 101);
                }

                // Colors are stored as ARGB integers in text, after SwapRedAndBlue. Text is
                // WhiteSmoke except on idle rows.
                Row[BaseDataSet.COL_ROWBKCOLOR] = cysafen.Globals.SwapRedAndBlue(color).ToArgb().ToString();
                Row[BaseDataSet.COL_ROWTEXTCOLOR] = cysafen.Globals.SwapRedAndBlue(textColor).ToArgb().ToString();
            }
            else
            {
                // Reset style back to normal.
                Row[BaseDataSet.COL_ROWBKCOLOR] = cysafen.Globals.SwapRedAndBlue(Color.WhiteSmoke).ToArgb().ToString();
                // Without alternating colors, every row gets the same fixed background and text
                // color.
                Row[BaseDataSet.COL_ROWTEXTCOLOR] = cysafen.Globals.SwapRedAndBlue(Color.DarkBlue).ToArgb().ToString();
            }

            // Every row gets a height multiplier of 2.0, in both branches.
            Row[BaseDataSet.COL_ROWHEIGHTMULT] = 2.0;
        }

        /// <summary>
        /// Setup for time of day columns - these go beyond normal grid columns.
        /// </summary>
        private void AddHiddenColumns()
        {
            // Nothing to add without a results table.
            if (this.TableResults == null)
            {
                return;
            }

            // DataGridView row color support.
            if (this.TableResults.Columns[BaseDataSet.COL_GUID] == null)
            {
                // Each support column is added only if it is missing, so a second call on the same
                // table doesn't throw.
                this.TableResults.Columns.Add(BaseDataSet.COL_GUID);
            }

            if (this.TableResults.Columns[BaseDataSet.COL_DBTABLE] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_DBTABLE);
            }

            if (this.TableResults.Columns[BaseDataSet.COL_OBJECT] == null)
            {
                // Typed as WipItem so the row can hold the item object itself.
                this.TableResults.Columns.Add(BaseDataSet.COL_OBJECT, typeof(WipItem));
            }

            if (this.TableResults.Columns[BaseDataSet.COL_IMAGENAME] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_IMAGENAME);
            }

            if (this.TableResults.Columns[BaseDataSet.COL_LEVEL] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_LEVEL);
            }
            
            if (this.TableResults.Columns[BaseDataSet.COL_GROUP] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_GROUP);
            }

            if (this.TableResults.Columns[BaseDataSet.COL_SUMMARY] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_SUMMARY);
            }

            if (this.TableResults.Columns[BaseDataSet.COL_ROWBKCOLOR] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_ROWBKCOLOR);
            }

            if (this.TableResults.Columns[BaseDataSet.COL_ROWHEIGHTMULT] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_ROWHEIGHTMULT);
            }

            if (this.TableResults.Columns[BaseDataSet.COL_ROWFONTSTYLE] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_ROWFONTSTYLE);
            }

            if (this.TableResults.Columns[BaseDataSet.COL_ROWTEXTCOLOR] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_ROWTEXTCOLOR);
            }

            if (this.TableResults.Columns[BaseDataSet.COL_COLMBKCLRS] == null)
            {
                this.TableResults.Columns.Add(BaseDataSet.COL_COLMBKCLRS);
            }

            // Lists the support columns by name for the grid to hide.
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_GUID);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_DBTABLE);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_OBJECT);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_IMAGENAME);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_LEVEL);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_GROUP);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_SUMMARY);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_ROWBKCOLOR);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_ROWHEIGHTMULT);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_ROWFONTSTYLE);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_ROWTEXTCOLOR);
            this.DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_COLMBKCLRS);
        }

        /// <summary>
        /// Convert project field option to a sendible word description.
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string GetProjectFieldName(WIP_PROJ_FIELD Value)
        {
            // These texts are what GetProjectFieldFromName matches against, so changing one
            // changes which names parse.
            switch (Value)
            {
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ:
                    return "Project name";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK:
                    return "Project task";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO:
                    return "Work order name";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT1:
                    return "Text 1";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT2:
                    return "Text 2";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT3:
                    return "Text 3";
            }

            // Values outside the listed members map to unknown.
            return "unknown";
        }

        /// <summary>
        /// Convert dept field option to a sendible word description.
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string GetDeptFieldName(WIP_DEPT_FIELD Value)
        {
            // These texts are what GetDeptFieldFromName matches against.
            switch (Value)
            {
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_PROJ:
                    return "Project department";
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT1:
                    return "Text 1";
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT2:
                    return "Text 2";
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT3:
                    return "Text 3";
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_USER:
                    return "User workgroup";
            }

            return "unknown";
        }

        /// <summary>
        /// Convert status field option to a sendible word description.
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string GetStatusFieldName(WIP_STAT_FIELD Value)
        {
            // These texts are what GetStatusFieldFromName matches against.
            switch (Value)
            {
                case WIP_STAT_FIELD.WIP_STAT_FIELD_PROJ:
                    return "Project status";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT1:
                    return "Text 1";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT2:
                    return "Text 2";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT3:
                    return "Text 3";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TASK:
                    return "Task status";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TNAM:
                    return "Project task";
            }

            return "unknown";
        }

        /// <summary>
        /// Convert project text description to enumerated value.
        /// </summary>
        /// <param name="sFindName"></param>
        /// <returns></returns>
        public static WIP_PROJ_FIELD GetProjectFieldFromName(string sFindName)
        {
            // Tries every enum value and compares its display name case-sensitively. No match,
            // including null, falls back to WIP_PROJ_FIELD_PROJ. Example: Text 2 gives
            // WIP_PROJ_FIELD_TEXT2, while text 2 gives WIP_PROJ_FIELD_PROJ.
            var vals = Enum.GetValues(typeof(WIP_PROJ_FIELD));

            for (int i = 0; i < vals.Length; i++)
            {
                WIP_PROJ_FIELD val = (WIP_PROJ_FIELD)vals.GetValue(i);
                string sName = GetProjectFieldName(val);

                if (string.Compare(sFindName, sName, false) == 0)
                {
                    return val;
                }
            }

            return WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ;
        }

        /// <summary>
        /// Convert dept text description to enumerated value.
        /// </summary>
        /// <param name="sFindName"></param>
        /// <returns></returns>
        public static WIP_DEPT_FIELD GetDeptFieldFromName(string sFindName)
        {
            // Same search over the department names; no match gives WIP_DEPT_FIELD_PROJ.
            var vals = Enum.GetValues(typeof(WIP_DEPT_FIELD));

            for (int i = 0; i < vals.Length; i++)
            {
                WIP_DEPT_FIELD val = (WIP_DEPT_FIELD)vals.GetValue(i);
                    string sName = GetDeptFieldName(val);

                if (string.Compare(sFindName, sName, false) == 0)
                {
                    return val;
                }
            }

            return WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_PROJ;
        }

        /// <summary>
        /// Convert status text description to enumerated value.
        /// </summary>
        /// <param name="sFindName"></param>
        /// <returns></returns>
        public static WIP_STAT_FIELD GetStatusFieldFromName(string sFindName)
        {
            // Same search over the status names; no match gives WIP_STAT_FIELD_PROJ.
            var vals = Enum.GetValues(typeof(WIP_STAT_FIELD));

            for (int i = 0; i < vals.Length; i++)
            {
                WIP_STAT_FIELD val = (WIP_STAT_FIELD)vals.GetValue(i);
                string sName = GetStatusFieldName(val);

                if (string.Compare(sFindName, sName, false) == 0)
                {
                    return val;
                }
            }

            return WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_PROJ;
        }

        /// <summary>
        /// Build the column attributes including special columns.
        /// </summary>
        private void BuildColumnAttributes()
        {
            // Fresh dictionaries each time. Keys are the display column index as text, so Add
            // never meets a duplicate key.
            DataGridViewAttributes.ColAlign = new Dictionary<string, long>();
            DataGridViewAttributes.ColNumeric = new Dictionary<string, long>();
            DataGridViewAttributes.FrozenColumns = new ArrayList();

            for (int i = 0, iLen = DisplayOptions.Columns.DisplayGridColumns.Count; i < iLen; i++)
            {
                GridColumn Column = DisplayOptions.Columns.DisplayGridColumns[i];
                string sHeader = Column.sHeader;

                // "Right" alignment
                if (sHeader == WipData.COLM_HOURS || sHeader == WipData.COLM_COST || sHeader == WipData.COLM_PERC ||
                    sHeader == WipData.COLM_PSTT || sHeader == WipData.COLM_DUR ||
                    sHeader == WipData.COLM_TODY || sHeader == WipData.COLM_WEEK)
                {
                    // Right alignment covers the same seven headers that IsColumnNumeric treats as
                    // numeric.
                    DataGridViewAttributes.ColAlign.Add(i.ToString(), 1L);
                }

                // Numeric sort
                if (IsColumnNumeric(Column))
                {
                    // Numeric sorting is flagged by column index as text.
                    DataGridViewAttributes.ColNumeric.Add(i.ToString(), 1L);
                }

                // "Job" column is always frozen
                if (sHeader == WipData.COLM_JOB ||
                    (sHeader == WipData.COLM_EMPL && nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL))
                {
                    // Job is frozen in every grouping; Employee is frozen only in the employee
                    // grouping.
                    DataGridViewAttributes.FrozenColumns.Add(i);
                }

                // Hierarchy special char column.
                if (sHeader == WipData.COLM_EMPL && nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL)
                {
                    // The hierarchy column is Employee for the employee tree and Job for employees
                    // on jobs.
                    DataGridViewAttributes.idxHierarchyCol = i;
                    DataGridViewAttributes.sHierarchyColumn = sHeader;
                }

                // Job hierarchy column.
                if (sHeader == WipData.COLM_JOB && nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPR)
                {
                    DataGridViewAttributes.idxHierarchyCol = i;
                    DataGridViewAttributes.sHierarchyColumn = sHeader;
                }

                // Level column.
                if (sHeader == WipData.COLM_LEVEL && nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL)
                {
                    // The level column is recorded only for the employee tree.
                    DataGridViewAttributes.idxLevelCol = i;
                }
            }
        }

        /// <summary>
        /// Return the grid attributes.
        /// </summary>
        /// <param name="bGroupRecords"></param>
        /// <param name="bTotalsAtTop"></param>
        /// <returns></returns>
        public virtual DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            // Returns the shared attributes object filled during the build; the two flags don't
            // change it.
            return DataGridViewAttributes;
        }

        /// <summary>
        /// Blank line to allow sorting.
        /// </summary>
        private void AddSplitterRow()
        {
            // An empty row is appended and its index is recorded in SplitterRows.
            int NumberOfItems = TableResults.Rows.Count;

            DataRow SeparatorRow = TableResults.NewRow();
            TableResults.Rows.Add(SeparatorRow);

            DataGridViewAttributes.SplitterRows.Add(TableResults.Rows.IndexOf(SeparatorRow));
        }

        /// <summary>
        /// Read the user's configured Timelogs custom columns into CustomTimelogColumns.
        /// Keys are the column header text; values are the SQL column names.
        /// </summary>
        public void QueryCustomTimelogColumns()
        {
            // Cleared first, so a reload doesn't stack entries.
            CustomTimelogColumns.Clear();

            ColumnSet colSet = new ColumnSet(GlobalVars);

            // Reads the configured columns of the timelog view.
            List<GridColumn> lColumns = colSet.QueryGridColumnListByViewType(ColumnSet.VIEW_TYPE.TIMELOG);

            foreach (GridColumn lColumn in lColumns)
            {
                // Dictionary.Add throws if two configured columns share a header text; keys are
                // compared case-sensitively.
                CustomTimelogColumns.Add(lColumn.sHeader, lColumn.sDbColumn);
            }
        }

        /// <summary>
        /// The DB column backing a user-configured Timelogs custom column, matched by its
        /// configured display text, or "" when no such custom column is configured.
        /// </summary>
        public string GetCustomTimelogDbColumn(string sColumnName)
        {
            // The dictionary is keyed by the custom column's configured display text.
            return CustomTimelogColumns.ContainsKey(sColumnName) ? CustomTimelogColumns[sColumnName] : "";
        }

        /// <summary>
        /// True when this grid column is a user-configured Timelogs custom column.
        /// </summary>
        public bool IsCustomTimelogDbColumn(string sColumnName)
        {
            // A configured column with an empty db column counts as not custom.
            return !string.IsNullOrEmpty(GetCustomTimelogDbColumn(sColumnName));
        }

        /// <summary>
        /// True when a grid column is a scripting column: its sDbColumn carries the "SCPT~" prefix.
        /// </summary>
        public bool IsScriptDbColumn(GridColumn GridColumn)
        {
            // A case-sensitive prefix check; a null GridColumn gives false.
            return GridColumn != null && GridColumn.sDbColumn.StartsWith("SCPT~");
        }

        /// <summary>
        /// True for numeric columns.
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public bool IsColumnNumeric(int idx)
        {
            // With no options or columns, nothing is numeric.
            if (this.DisplayOptions == null || this.DisplayOptions.Columns == null)
            {
                return false;
            }

            // Out-of-range indexes give false rather than throwing.
            if (idx < 0 || idx >= this.DisplayOptions.Columns.DisplayGridColumns.Count)
            {
                return false;
            }

            var oColumn = this.DisplayOptions.Columns.DisplayGridColumns[idx];
            if (oColumn == null)
            {
                return false;
            }

            // Delegates to the header check below.
            return IsColumnNumeric(oColumn);
        }

        /// <summary>
        /// True for numeric columns.
        /// </summary>
        /// <param name="GridColumn"></param>
        /// <returns></returns>
        public bool IsColumnNumeric(GridColumn GridColumn)
        {
            // Matched by exact header text, so a renamed header loses numeric sorting.
            return GridColumn.sHeader == WipData.COLM_HOURS
                || GridColumn.sHeader == WipData.COLM_COST
                || GridColumn.sHeader == WipData.COLM_PERC
                || GridColumn.sHeader == WipData.COLM_PSTT

                || GridColumn.sHeader == WipData.COLM_DUR
                || GridColumn.sHeader == WipData.COLM_TODY
                || GridColumn.sHeader == WipData.COLM_WEEK;
        }

        /// <summary>
        /// Initialize the grid column descriptors.
        /// </summary>
        /// <returns></returns>
        public virtual GridColumns InitializeGridColumns(WipGridDisplayOptions Options)
        {
            if (Options == null)
            {
                // A null argument gets default options.
                Options = new WipGridDisplayOptions(GlobalVars);
            }

            // The defaults depend on the nGroup field, not on Options, so nGroup must be set
            // first, as BuildGridDataTable does.
            GridColumns fields = new GridColumns();

            fields.AllGridColumns = GetAllGridColumns();

            // Find default fields.
            fields.DefaultGridColumns = GetDefaultGridColumns(fields.AllGridColumns, Options.bGroupRecords,
                                                                                     Options.bTotalsAtTop);

            // Assign all grid fields to this user's selected and saved fields.
            fields.DisplayGridColumns = GetDefaultGridColumns(fields.AllGridColumns, Options.bGroupRecords,
                                                                                     Options.bTotalsAtTop);

            // Sorted with GridColumn's own comparison after the defaults are picked, so the
            // default lists keep their hand-set order. The two lists come from separate calls but
            // hold the same GridColumn objects as AllGridColumns.
            fields.AllGridColumns.Sort();
            return fields;
        }

        /// <summary>
        /// This data can be used to create column choices.
        /// </summary>
        /// <returns></returns>
        public virtual List<GridColumn> GetAllGridColumns()
        {
            // Each column uses its header text as its db column too, so FindGridColumnByDbName
            // finds the same entries as the header lookups.
            var GridColumns = new List<GridColumn>();

            AddGridColumn(ref GridColumns, WipData.COLM_NAME, WipData.COLM_NAME);
            AddGridColumn(ref GridColumns, WipData.COLM_JOB, WipData.COLM_JOB);
            AddGridColumn(ref GridColumns, WipData.COLM_START, WipData.COLM_START);
            AddGridColumn(ref GridColumns, WipData.COLM_EMPL, WipData.COLM_EMPL);

            AddGridColumn(ref GridColumns, WipData.COLM_EMPLS, WipData.COLM_EMPLS);
            AddGridColumn(ref GridColumns, WipData.COLM_EMPLACTV, WipData.COLM_EMPLACTV);

            AddGridColumn(ref GridColumns, WipData.COLM_TASK, WipData.COLM_TASK);
            AddGridColumn(ref GridColumns, WipData.COLM_SUBPROJ, WipData.COLM_SUBPROJ);
            AddGridColumn(ref GridColumns, WipData.COLM_TIMER, WipData.COLM_TIMER);
            AddGridColumn(ref GridColumns, WipData.COLM_HOURS, WipData.COLM_HOURS);
            AddGridColumn(ref GridColumns, WipData.COLM_COST, WipData.COLM_COST);
            AddGridColumn(ref GridColumns, WipData.COLM_PERC, WipData.COLM_PERC);
            AddGridColumn(ref GridColumns, WipData.COLM_PSTT, WipData.COLM_PSTT);
            AddGridColumn(ref GridColumns, WipData.COLM_DEPT, WipData.COLM_DEPT);
            AddGridColumn(ref GridColumns, WipData.COLM_STATUS, WipData.COLM_STATUS);
            AddGridColumn(ref GridColumns, WipData.COLM_CLIENT, WipData.COLM_CLIENT);
            AddGridColumn(ref GridColumns, WipData.COLM_LAST, WipData.COLM_LAST);
            AddGridColumn(ref GridColumns, WipData.COLM_DUE, WipData.COLM_DUE);
            AddGridColumn(ref GridColumns, WipData.COLM_DUR, WipData.COLM_DUR);
            AddGridColumn(ref GridColumns, WipData.COLM_ACTV, WipData.COLM_ACTV);
            AddGridColumn(ref GridColumns, WipData.COLM_TODY, WipData.COLM_TODY);
            AddGridColumn(ref GridColumns, WipData.COLM_WEEK, WipData.COLM_WEEK);

            AddGridColumn(ref GridColumns, WipData.COLM_LEVEL, WipData.COLM_LEVEL);
            AddGridColumn(ref GridColumns, WipData.COLM_ASSYLINE, WipData.COLM_ASSYLINE);
            AddGridColumn(ref GridColumns, WipData.COLM_LOCATION, WipData.COLM_LOCATION);
            AddGridColumn(ref GridColumns, WipData.COLM_DEVICE, WipData.COLM_DEVICE);
            AddGridColumn(ref GridColumns, WipData.COLM_STARTDATE, WipData.COLM_STARTDATE);

            return GridColumns;
        }

        /// <summary>
        /// The default grid columns offered as new column choices.
        /// </summary>
        /// <param name="AllGridColumns">All available grid columns.</param>
        /// <param name="bGroupRecords">True to display group records.</param>
        /// <param name="bTotalsAtTop">True to display the totals at the top.</param>
        /// <returns></returns>
        public virtual List<GridColumn> GetDefaultGridColumns(List<GridColumn> AllGridColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            var OutGridColumns = new List<GridColumn>();

            // The choice depends on nGroup; the two flags don't affect the result. Headers not
            // found are skipped by FindAndAddGridColumnByHeader.
            switch (nGroup)
            {
                case WipData.WIP_GROUP.WIP_GROUP_PROJ:
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_LAST);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_HOURS);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_EMPL);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_TIMER);
                    break;

                case WipData.WIP_GROUP.WIP_GROUP_EMPL:
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_ACTV);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_LAST);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_TODY);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_WEEK);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_TIMER);
                    break;

                case WipData.WIP_GROUP.WIP_GROUP_EMPR:
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_LAST);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_ACTV);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_TIMER);
                    break;

                case WipData.WIP_GROUP.WIP_GROUP_TOPJ:
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_DUE);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_DUR);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_HOURS);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_PERC);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_STATUS);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_TIMER);
                    break;

                case WipData.WIP_GROUP.WIP_GROUP_ASSY:
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_JOB);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_LAST);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_TIMER);
                    break;

                case WipData.WIP_GROUP.WIP_GROUP_SOON:
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, OutGridColumns, WipData.COLM_STARTDATE);
                    break;
            }

            return OutGridColumns;
        }

        /// <summary>
        /// Add a new grid column to the selection.
        /// </summary>
        /// <param name="GridColumns"></param>
        /// <param name="sHeader"></param>
        /// <param name="sDbColumn"></param>
        /// <param name="sDbSql"></param>
        /// <param name="TotalType"></param>
        /// <param name="HAlign"></param>
        public virtual GridColumn AddGridColumn(ref List<GridColumn> GridColumns, string sDbColumn, string sHeader,
            string sDbSql = "", GridColumn.GRID_TOTAL TotalType = GridColumn.GRID_TOTAL.GT_NONE, int HAlign = 0)
        {
            // The parameter order is db column first, header second.
            GridColumn GridColumn = new GridColumn(this.GlobalVars);

            GridColumn.sDbColumn = sDbColumn;
            GridColumn.sHeader = sHeader;
            GridColumn.sDbSql = sDbSql;
            GridColumn.TotalType = TotalType;
            GridColumn.HAlign = HAlign;

            // Appended to the caller's list and also returned, so callers can adjust it further.
            GridColumns.Add(GridColumn);

            return GridColumn;
        }

        /// <summary>
        /// Find grid column by db name.
        /// </summary>
        /// <param name="AllGridColumns"></param>
        /// <param name="sDbColumn"></param>
        /// <returns></returns>
        public GridColumn FindGridColumnByDbName(List<GridColumn> AllGridColumns, string sDbColumn)
        {
            // Case-insensitive; the first match wins, and null is returned when none matches.
            foreach (GridColumn GridColumn in AllGridColumns)
            {
                if (string.Compare(sDbColumn, GridColumn.sDbColumn, true) == 0)
                {
                    return GridColumn;
                }
            }

            return null;
        }

        /// <summary>
        /// Find grid column by header text.
        /// </summary>
        /// <param name="AllGridColumns"></param>
        /// <param name="sHeader"></param>
        /// <returns></returns>
        public GridColumn FindGridColumnByHeader(List<GridColumn> AllGridColumns, string sHeader)
        {
            // Case-insensitive; the first match wins, and null is returned when none matches.
            foreach (GridColumn GridColumn in AllGridColumns)
            {
                if (string.Compare(sHeader, GridColumn.sHeader, true) == 0)
                {
                    return GridColumn;
                }
            }

            return null;
        }

        /// <summary>
        /// Find and add using dbcolumn rather than header text.
        /// </summary>
        /// <param name="AllGridColumns"></param>
        /// <param name="GridColumns"></param>
        /// <param name="sDbColumn"></param>
        public void FindAndAddGridColumnByDbColumn(List<GridColumn> AllGridColumns, List<GridColumn> GridColumns, string sDbColumn)
        {
            // Script columns start with SCPT~ and return a custom grid column.
            if (sDbColumn.StartsWith("SCPT~"))
            {
                // The text after SCPT~ is the script id. The column's header is the script's name,
                // and its db column keeps the prefix, which IsScriptDbColumn checks.
                string scriptId = sDbColumn.Remove(0, "SCPT~".Length);
                ScriptSet script = new BaseDataSet(this.GlobalVars).GetScriptSet(scriptId, true);

                if (script == null)
                {
                    // An unknown script adds nothing.
                    return;
                }

                GridColumn gridColumnScript = new GridColumn(this.GlobalVars);
                gridColumnScript.sHeader = script.GetName();
                gridColumnScript.sDbColumn = sDbColumn;

                GridColumns.Add(gridColumnScript);

                return;
            }

            // Standard columns just search on their dbname.
            GridColumn gridColumn = FindGridColumnByDbName(AllGridColumns, sDbColumn);

            // A db column not among the available columns adds nothing.
            if (gridColumn != null)
            {
                GridColumns.Add(gridColumn);
            }
        }

        /// <summary>
        /// Find and add grid column.
        /// </summary>
        /// <param name="AllGridColumns"></param>
        /// <param name="GridColumns"></param>
        /// <param name="sHeader"></param>
        public void FindAndAddGridColumnByHeader(List<GridColumn> AllGridColumns, List<GridColumn> GridColumns, string sHeader)
        {
            // Adds nothing when the header isn't found.
            GridColumn oGridColumn = FindGridColumnByHeader(AllGridColumns, sHeader);

            if (oGridColumn != null)
            {
                GridColumns.Add(oGridColumn);
            }
        }

        /// <summary>
        /// Header right-click support.
        /// </summary>
        /// <param name="DisplayOptions"></param>
        /// <param name="sDbColumn"></param>
        /// <param name="idxColumn"></param>
        /// <param name="AppContext"></param>
        /// <returns></returns>
        public virtual List<MenuCmdItem> GetColumnHeaderMenuCmdItems(WipGridDisplayOptions DisplayOptions, string sDbColumn,
            int idxColumn, cysafen.AppContext AppContext = null)
        {
            var MenuCmds = new List<MenuCmdItem>();

            // Grid column names arrive in tagged form and are turned back into db column names.
            sDbColumn = BaseDataSet.ConvertTaggedTextToDbColumn(sDbColumn);

            // Sanity check.
            if (DisplayOptions == null)
            {
                DisplayOptions = new WipGridDisplayOptions(GlobalVars);
            }

            // Column defaults are rebuilt when the column set is missing, or its full list is
            // missing or empty.
            if (DisplayOptions.Columns == null)
            {
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);
            }else if (DisplayOptions.Columns.AllGridColumns == null)
            {
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);
            }
            else if (DisplayOptions.Columns.AllGridColumns.Count == 0)
            {
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);
            }

            // Insert Column is a submenu holding one entry per available column.
            var oMainMenu = new MenuCmdItem("Insert Column", "", (BaseDataSet)null, (OpenFileInfo)null);

            MenuCmdItem oHideCmd = new MenuCmdItem("Hide Column", "", idxColumn, "HideGridColumn", (cysafen.AppContext)null);
            // The parameters alternate names and values: the clicked column index, then its db
            // column.
            oHideCmd.PerformMenuActionParameters = new object[] { "ColumnIdx", idxColumn, "DbColumn", sDbColumn };

            MenuCmdItem oResetCmd = new MenuCmdItem("Revert To Default Columns", "", (BaseDataSet)null, "DefaultGridColumns", (cysafen.AppContext)null);

            for (int i = 0, iLen = DisplayOptions.Columns.AllGridColumns.Count; i < iLen; i++)
            {
                GridColumn Column = DisplayOptions.Columns.AllGridColumns[i];

                MenuCmdItem item = new MenuCmdItem(Column.sHeader, Images.GRID, (object)Column.sDbColumn, "InsertGridColumn", (cysafen.AppContext)null);
                // Each insert entry carries the clicked position and the db column to insert
                // there.
                item.PerformMenuActionParameters = new object[] { "ColumnIdx", idxColumn, "DbColumn", Column.sDbColumn };

                oMainMenu.Items.Add(item);
            }

            // BaseDataSet adds script columns to the same submenu.
            new BaseDataSet(GlobalVars).CheckAddInsertColumnScripts(oMainMenu, idxColumn);

            // The final order is the Insert submenu, Hide, a '-' separator, then Revert.
            MenuCmds.Add(oMainMenu);
            MenuCmds.Add(oHideCmd);
            MenuCmds.Add(new MenuCmdItem("-", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (cysafen.AppContext)null));
            MenuCmds.Add(oResetCmd);

            return MenuCmds;
        }

        #region Static Methods

        /// <summary>
        /// Get the grid column for this data column.
        /// </summary>
        /// <param name="DataColumn"></param>
        /// <returns></returns>
        public static GridColumn GetDataTableGridColumn(System.Data.DataColumn DataColumn)
        {
            if (DataColumn == null)
            {
                return null;
            }

            // Reads the GridColumn stored by BuildTableFromWipItemsCore; support columns have none
            // and give null.
            return (GridColumn)GetDataColumnExtendedProperty(DataColumn, "GridColumn");
        }

        /// <summary>
        /// Get the extended property of a DataColumn.
        /// </summary>
        /// <param name="DataColumn"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static object GetDataColumnExtendedProperty(System.Data.DataColumn DataColumn, string sKey)
        {
            if (DataColumn == null)
            {
                return null;
            }

            if (DataColumn.ExtendedProperties == null)
            {
                return null;
            }

            if (DataColumn.ExtendedProperties.Count == 0)
            {
                return null;
            }

            // A missing key gives null.
            if (DataColumn.ExtendedProperties[sKey] == null)
            {
                return null;
            }

            return DataColumn.ExtendedProperties[sKey];
        }

        /// <summary>
        /// Get text description of group type.
        /// </summary>
        /// <param name="nGroupType"></param>
        /// <returns></returns>
        public static string GetGroupName(WIP_GROUP nGroupType)
        {
            // Employees on jobs and assembly lines return their own texts here. Values outside the
            // enum fall back to the project group name.
            switch (nGroupType)
            {
                case WIP_GROUP.WIP_GROUP_PROJ:
                    return WIP_GROUP_PROJ;
                case WIP_GROUP.WIP_GROUP_EMPL:
                    return WIP_GROUP_EMPL;
                case WIP_GROUP.WIP_GROUP_EMPR:
                    return "Employees on Jobs";
                case WIP_GROUP.WIP_GROUP_TOPJ:
                    return WIP_GROUP_TOPJ;
                case WIP_GROUP.WIP_GROUP_ASSY:
                    return "Assembly Lines";
                case WIP_GROUP.WIP_GROUP_SOON:
                    return WIP_GROUP_SOON;
            }

            return WipData.WIP_GROUP_PROJ;
        }

        /// <summary>
        /// Get the WIP item associated with tis row.
        /// </summary>
        /// <param name="Row"></param>
        /// <returns></returns>
        public static WipItem GetWipItemFromRow(System.Data.DataRow Row)
        {
            if (Row == null)
            {
                return null;
            }

            if (Row.Table == null)
            {
                return null;
            }

            WipItem WipItem = null;
            // Tables without the object column, or cells holding anything other than a WipItem,
            // give null.
            if (Row.Table.Columns[BaseDataSet.COL_OBJECT] != null)
            {
                if (Row[BaseDataSet.COL_OBJECT] is WipItem oWipItem)
                {
                    WipItem = (WipItem)Row[BaseDataSet.COL_OBJECT];
                }
            }

            if (WipItem != null)
            {
                return WipItem;
            }

            return null;
        }

        /// <summary>
        /// Build WIP items for upcoming projects.
        /// </summary>
        public void CreateWipItemsForUpcomingJobs()
        {
            // Cleared here because BuildTableResults returns before its own clear on this path.
            WipItems.Clear();

            ProjectSet set = new ProjectSet(GlobalVars);

            List<string> ProjectTypeIds = new List<string>();

            string sFrom = "FROM Projects";

            // Projects ordered by start date, using the same WHERE_CLAUSE placeholder as the
            // timelog query.
            sSqlResults = "SELECT *\r\n"
                + sFrom
                + "  WHERE_CLAUSE\r\n"
                + "ORDER BY\r\n"
                + "    Projects.StartDate";

            // Where clause for the query.
            string sWhere = "";
                
            // A chosen date range filters the project start date.
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Date range"),
                "Projects.StartDate", ref sWhere);

            // Default to upcoming.
            if (string.IsNullOrEmpty(sWhere))
            {
                DateTime tStart;
                DateTime tEnd;
                DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), 
                    "Projects.StartDate", out tStart, out tEnd);

                // With no range at all, the window runs from today up to the date NextWeek returns
                // for DisplayOptions.WeekStart, with the end exclusive.
                if (tStart.Year < 1970 && tEnd.Year < 1970)
                {
                    // All jobs that are starting between now and the next DisplayOptions.WeekStart.
                    sWhere += "Projects.StartDate >= " +
                        cysafen.Globals.BuildSQLQueryDateString(GlobalVars, cysafen.Globals.GetToday(), true);
                    sWhere += " AND ";
                    sWhere += "Projects.StartDate <  " +
                        cysafen.Globals.BuildSQLQueryDateString(GlobalVars, cysafen.Globals.NextWeek(DisplayOptions.WeekStart), true);
                }
            }

            // The WHERE keyword is always written on this path.
            sSqlResults = sSqlResults.Replace("WHERE_CLAUSE", "\r\nWHERE\r\n    " + sWhere);

            // A result of 0 means no rows; the table is still built so the grid gets its columns.
            int nResult = set.QuerySql(sSqlResults);

            if (nResult == 0)
            {
                BuildTableFromWipItems();
                return;
            }

            // The rows are read from the table named by the set's sDbTable.
            DataTable table = set.Tables[set.sDbTable];
            if (table == null || table.Rows == null)
            {
                BuildTableFromWipItems();
                return;
            }

            for (int i = 0, iLen = table.Rows.Count; i < iLen; i++)
            {
                DataRow projRow = table.Rows[i];

                // The Name column is read through COLM_NAME.
                string sName = projRow[WipData.COLM_NAME].ToString();
                string sGUID = projRow["GUID"].ToString();
                string sStartDate = projRow["StartDate"].ToString();

                // Each row's job is loaded again through GetProjectSet, and a job that can't be
                // loaded is left out.
                ProjectSet projset = new BaseDataSet(this.GlobalVars).GetProjectSet(sGUID, false);
                if (projset == null)
                {
                    continue;
                }

                WipItem wipItem = new WipItem(this);
                WipItems.Add(wipItem);
                wipItem.WipData = this;

                // ValueObject holds the job. The group key is blank because these items are never
                // looked up by key.
                wipItem.ValueObject = projset;
                wipItem.sGuid = sGUID;
                wipItem.sName = sName;
                wipItem.sGroupFieldValue = "";
                wipItem.sImageName = Images.RECORD_PROJECT_ENABLED;
            }

            // Skips Calc, sorting and project totals, so the SQL ORDER BY gives the row order.
            BuildTableFromWipItems();
        }

        /// <summary>
        /// Conversion to enum.
        /// </summary>
        /// <param name="sGroup"></param>
        /// <returns></returns>
        public static WipData.WIP_GROUP StringToWipGroup(string sGroup)
        {
            try
            {
                var value = WipData.WIP_GROUP.WIP_GROUP_PROJ;
                // TryParse accepts member names such as WIP_GROUP_TOPJ as well as numbers. On
                // failure it sets the value to 0, which is WIP_GROUP_PROJ, and a null string fails
                // without throwing.
                Enum.TryParse(sGroup, out value);

                return value;
            }
            catch (Exception exc)
            {
                string sMessage = exc.Message;
                return WipData.WIP_GROUP.WIP_GROUP_PROJ;
            }
        }

        #endregion

        #endregion

        #region Enums

        /// <summary>
        /// Source of the department value.
        /// </summary>
        public enum WIP_DEPT_FIELD
        {
            /// <summary>
            /// GetDeptFieldFromName falls back to 0, WIP_DEPT_FIELD_PROJ, for unknown names.
            /// </summary>
            WIP_DEPT_FIELD_PROJ = 0,
            WIP_DEPT_FIELD_USER = 1,
            WIP_DEPT_FIELD_TEXT1 = 2,
            WIP_DEPT_FIELD_TEXT2 = 3,
            WIP_DEPT_FIELD_TEXT3 = 4,
        }

        /// <summary>
        /// Work in progress grouping.
        /// </summary>
        public enum WIP_GROUP
        {
            /// <summary>
            /// BuildGridDataTable casts DisplayOptions.nWipGroup straight to this enum, so these
            /// numbers are the stored grouping values.
            /// </summary>
            WIP_GROUP_PROJ = 0,
            WIP_GROUP_EMPL = 1,
            WIP_GROUP_EMPR = 2,
            WIP_GROUP_ASSY = 3,
            WIP_GROUP_TOPJ = 4,
            WIP_GROUP_SOON = 5,
        }

        /// <summary>
        /// Source of the job value.
        /// </summary>
        public enum WIP_PROJ_FIELD
        {
            /// <summary>
            /// GetProjectFieldFromName falls back to 0, WIP_PROJ_FIELD_PROJ, for unknown names.
            /// </summary>
            WIP_PROJ_FIELD_PROJ = 0,
            WIP_PROJ_FIELD_TASK = 1,
            WIP_PROJ_FIELD_WO = 2,
            WIP_PROJ_FIELD_TEXT1 = 3,
            WIP_PROJ_FIELD_TEXT2 = 4,
            WIP_PROJ_FIELD_TEXT3 = 5,
        }

        /// <summary>
        /// Source of the status value.
        /// </summary>
        public enum WIP_STAT_FIELD
        {
            /// <summary>
            /// GetStatusFieldFromName falls back to 0, WIP_STAT_FIELD_PROJ, for unknown names.
            /// </summary>
            WIP_STAT_FIELD_PROJ = 0,
            WIP_STAT_FIELD_TASK = 1,
            WIP_STAT_FIELD_TNAM = 2,
            WIP_STAT_FIELD_TEXT1 = 3,
            WIP_STAT_FIELD_TEXT2 = 4,
            WIP_STAT_FIELD_TEXT3 = 5,
        }

        #endregion
    }
}
