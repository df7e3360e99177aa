/*
 * Turns task records into a work-in-progress grid table, grouped by job, employee, assembly line
 * or top jobs, or lists upcoming projects instead. BuildGridDataTable sets nGroup and the column
 * set from the display options. BuildTableResults then fills a SQL template with conditions from
 * BuildWhereClause, runs it through TaskSet, and files each task into a WipItem keyed by its
 * grouping value. The items are calculated, sorted by recent activity or by hours depending on the
 * grouping, and written by BuildTableFromWipItems as one DataRow each, with hidden columns
 * carrying the item itself, its level, image and colors. nGroup, DisplayOptions, WipItems,
 * TableResults and sSqlResults are shared across these steps and rebuilt on each call, and nGroup
 * must be set before the default columns are chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows;
using cysafen;

namespace wipdata
{
    /// <summary>
    /// Presents a hierarchy of users and stuff they are currently working on
    /// </summary>
    public class WipData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public WipData(GlobalVars gv)
        {
            // GlobalVars is assigned first because the display options are built from it; the data
            // sets and grid columns created later in the class receive this same instance.
            GlobalVars = gv;
            DisplayOptions = new WipGridDisplayOptions(GlobalVars);
        }

        public static string sSQLConnect = "";

        //A number of possible column names, some of which are only used in this library
        public const string COLM_NONE = "None";
        /// <summary>
        /// Each column constant serves as both the grid header and the database column name in
        /// GetAllGridColumns. IsColumnNumeric compares headers to these strings exactly, while
        /// GetDefaultGridColumns finds them case-insensitively. Renaming one therefore changes the
        /// visible header, the default column picks and the numeric alignment together.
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
        /// BuildGridDataTable casts DisplayOptions.nWipGroup straight to this enum, so stored
        /// integer values follow this declaration order. StringToWipGroup falls back to the first
        /// member, WIP_GROUP_PROJ, when parsing fails.
        /// </summary>
        public enum WIP_GROUP { WIP_GROUP_PROJ, WIP_GROUP_EMPL, WIP_GROUP_EMPR, WIP_GROUP_ASSY, WIP_GROUP_TOPJ, WIP_GROUP_SOON }
        /// <summary>
        /// Selects which task field becomes the grouping key in CreateWipItemsByGrouping for the
        /// project-style groupings; GetProjectFieldName and GetProjectFieldFromName translate each
        /// member to and from a display label.
        /// </summary>
        public enum WIP_PROJ_FIELD { WIP_PROJ_FIELD_PROJ, WIP_PROJ_FIELD_TASK, WIP_PROJ_FIELD_WO, WIP_PROJ_FIELD_TEXT1, WIP_PROJ_FIELD_TEXT2, WIP_PROJ_FIELD_TEXT3 }
        /// <summary>
        /// Translated to and from display labels by GetDeptFieldName and GetDeptFieldFromName; an
        /// unrecognised label falls back to WIP_DEPT_FIELD_PROJ.
        /// </summary>
        public enum WIP_DEPT_FIELD { WIP_DEPT_FIELD_PROJ, WIP_DEPT_FIELD_USER, WIP_DEPT_FIELD_TEXT1, WIP_DEPT_FIELD_TEXT2, WIP_DEPT_FIELD_TEXT3 }
        /// <summary>
        /// Translated to and from display labels by GetStatusFieldName and GetStatusFieldFromName;
        /// an unrecognised label falls back to WIP_STAT_FIELD_PROJ.
        /// </summary>
        public enum WIP_STAT_FIELD { WIP_STAT_FIELD_PROJ, WIP_STAT_FIELD_TASK, WIP_STAT_FIELD_TNAM, WIP_STAT_FIELD_TEXT1, WIP_STAT_FIELD_TEXT2, WIP_STAT_FIELD_TEXT3 }

        /// <summary>
        /// Display titles for the groupings. GetGroupName returns these constants for PROJ, EMPL,
        /// TOPJ and SOON, while EMPR and ASSY get their own literal strings there.
        /// </summary>
        public const string WIP_GROUP_PROJ = "Work In Progress";
        public const string WIP_GROUP_EMPL = "Employee Status";
        public const string WIP_GROUP_EMPR = "Employees On Jobs";
        public const string WIP_GROUP_ASSY = "Assy Lines";
        public const string WIP_GROUP_TOPJ = "Top Jobs";
        public const string WIP_GROUP_SOON = "Upcoming jobs";
        const int MAX_NOMINAL = 1000000;

        /// <summary>
        /// Global parameters for this object
        /// </summary>
        public GlobalVars GlobalVars = null; 

        public string sSelectedUserId = "";           //UserSet id of User to display tasks for. Empty if All users should be displayed
        public string sSelectedUserName = "";         //UserSet name of User to display tasks for. Empty if All users should be displayed

        /// <summary>
        /// Chooses the whole build path. SOON queries projects instead of tasks, EMPL pre-creates
        /// user rows, EMPR builds job roots with user children, and TOPJ sorts by hours and
        /// truncates. BuildGridDataTable overwrites this field from DisplayOptions.nWipGroup on
        /// every build.
        /// </summary>
        public WIP_GROUP nGroup = WIP_GROUP.WIP_GROUP_PROJ;
        /// <summary>
        /// Read only for the PROJ, EMPR and TOPJ groupings, to pick the task value that tasks are
        /// grouped by; the default groups by ProjectID.
        /// </summary>
        public WIP_PROJ_FIELD nJobField = WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ;
        public WIP_DEPT_FIELD nDeptField = WIP_DEPT_FIELD.WIP_DEPT_FIELD_PROJ;
        public WIP_STAT_FIELD nStatusField = WIP_STAT_FIELD.WIP_STAT_FIELD_PROJ;
        /// <summary>
        /// Row limit that BuildTableFromWipItems applies only when nGroup is TOPJ, after the hours
        /// sort has put the largest items first.
        /// </summary>
        public int nTopJobs = 3;

        public WipGridDisplayOptions DisplayOptions = null;                      //Various properties affecting display of grid 
        /// <summary>
        /// The order of this list is the order of rows in TableResults. For EMPL and EMPR, a child
        /// item must sit directly after its parent, which is why those groupings skip the date
        /// sort.
        /// </summary>
        public ArrayList WipItems = new ArrayList();                             //Members of the collection are type WipItem
        public ArrayList Columns = new ArrayList();                              //Members of the collection are type WipColumn
        /// <summary>
        /// Stays empty until PrepDatabase or QueryCustomTimelogColumns fills it;
        /// GetCustomTimelogDbColumn returns "" for any header not present.
        /// </summary>
        public Dictionary<string, string> CustomTimelogColumns = new Dictionary<string, string>();  //Key=column title, value=timelog column name
        /// <summary>
        /// Replaced by a new instance on each build, so a caller still holding an earlier table
        /// keeps the earlier rows.
        /// </summary>
        public DataTable TableResults = new DataTable();                         //Fully built table, task attributes with datagrid attribute columns appended
        public string sSqlResults = "";                                          //SQL string that was used to build the TableResults
        /// <summary>
        /// Lives across builds: AddHiddenColumns adds to its HiddenColumns whenever a table is
        /// built, and GetDataGridViewAttributes hands out this same instance.
        /// </summary>
        public DataGridViewAttributes DataGridViewAttributes = new DataGridViewAttributes();      //Final datagridview attributes data blob

        public DayOfWeek WeekStart = DayOfWeek.Monday;                           //Day to use as beginning of the work week

        /// <summary>
        /// Holds the result of the main task query from the last BuildTableResults.
        /// CreateWipItemsByGrouping reads its "Tasks" table, so it must be assigned before grouping
        /// runs.
        /// </summary>
        TaskSet TaskSet = null;

        /// <summary>
        /// Get all possible SQL queries ready to populate the WIP results table
        /// </summary>
        public void SetupRecordSets()
        {
        }

        /// <summary>
        /// Loads the timelog column map. Call it before relying on GetCustomTimelogDbColumn or
        /// IsCustomTimelogDbColumn, which otherwise see an empty dictionary.
        /// </summary>
        public void PrepDatabase()
        {
            QueryCustomTimelogColumns();
        }

        /// <summary>
        /// Create a new table and set of results based on criteria
        /// </summary>
        private void BuildTableResults()
        {
            //Create the table
            TableResults = new DataTable();

            // Upcoming jobs read the Projects table rather than tasks and build the table
            // themselves. This return therefore skips the task query and the calculation and
            // sorting steps below entirely.
            if (nGroup == WIP_GROUP.WIP_GROUP_SOON)
            {
                CreateWipItemsForUpcomingJobs();
                return;
            }

            //Based on the criteria, get a collection of all the records we need to know about to build the WIP table
            BaseDataSet dSet = new TaskSet(GlobalVars);
            // The joins reported by TaskSet go into the FROM clause, so the where conditions can
            // name columns outside Tasks, such as the portfolio condition on
            // Projects.ProjectTypeID added in BuildWhereClause.
            List<string> AdditionalTables = dSet.GetJoinsList();
            string sFromClause = new BaseDataSet(GlobalVars).BuildFromClause("Tasks", AdditionalTables);

            // The statement is a template with a WHERE_CLAUSE placeholder, so the filter text can
            // be built separately and spliced in. Tasks arrive newest EndTime first, which is the
            // order in which CreateWipItemsByGrouping meets them and appends new items.
            sSqlResults = "SELECT Tasks.*\r\n" + sFromClause + "  WHERE_CLAUSE\r\nORDER BY\r\n    EndTime DESC";

            string sWhere = BuildWhereClause();

            // The WHERE keyword is only written when there is at least one condition. If every
            // filter is empty and no default dates apply, the query has no WHERE at all.
            sSqlResults = sSqlResults.Replace("WHERE_CLAUSE", string.IsNullOrEmpty(sWhere) ? "" : "\r\nWHERE\r\n    " + sWhere);

            //Execute the query based on that criteria. Leave the query set available incase we need a lookup
            TaskSet = new TaskSet(GlobalVars);
            // The steps after the query must keep their order. For EMPL, user items are created
            // before tasks are grouped, so each task finds its user's row by UserID. Items are
            // calculated before the sorts compare them. The table is built last, from the final
            // list order.
            TaskSet.QuerySql(sSqlResults);

            //Initialize the collection of table rows
            WipItems.Clear();

            //Create some rows if not table, but grouping dept etc not available
            if (nGroup == WIP_GROUP.WIP_GROUP_EMPL)
                CreateAllUserWipItems();

            //Iterate through every record and create the appropriate attributes for it as currently configured
            //Will create new WipItems as necessary
            CreateWipItemsByGrouping();

            //Calculate attributes from the collected tasks
            CalcWipItems();

            //Sort more recently updated records to the top 
            SortWipItemsByModifiedDate();

            //Sort by most active (total hours)
            SortWipItemsByActualHours();

            //Finally build the table
            BuildTableFromWipItems();
        }

        /// <summary>
        /// Public entry point. A null options object is replaced by fresh defaults. The out
        /// parameter receives the SQL text that produced the rows, taken from sSqlResults after the
        /// build; both the task path and the upcoming-jobs path write it.
        /// </summary>
        public virtual DataTable BuildGridDataTable(WipGridDisplayOptions BuildOptions, out string sSqlOut)
        {
            // Cleared first; whichever build path runs writes the statement it executes back into
            // this field.
            sSqlResults = "";

            if (BuildOptions == null)
                BuildOptions = new WipGridDisplayOptions(GlobalVars);

            DisplayOptions = BuildOptions;
            // nGroup must be set before InitializeGridColumns below, because GetDefaultGridColumns
            // picks the default column set from nGroup rather than from the options.
            nGroup = (WIP_GROUP)DisplayOptions.nWipGroup;

            //Initialize the grid columns in case they haven't been initialized yet (default set)
            if (DisplayOptions.Columns == null || DisplayOptions.Columns.DisplayGridColumns == null || DisplayOptions.Columns.DisplayGridColumns.Count == 0)
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);

            //Build the dtat from records in the database and append the attribute row data
            BuildTableResults();

            //Output the built sql string execute found on the Saved Filter attributes
            sSqlOut = sSqlResults;

            // The same object as the TableResults field, so the caller and this instance share the
            // built rows.
            return TableResults;
        }

        /// <summary>
        /// Builds the condition text without the WHERE keyword and returns "" when nothing applies.
        /// It also resets DisplayOptions.sAutoFilter and may set it again, so that caption reflects
        /// only the latest call.
        /// </summary>
        public string BuildWhereClause()
        {
            string sWhere = "";

            DisplayOptions.sAutoFilter = "";

            // A non-empty "Created" filter counts as a manual range. When it is set, both the
            // "Date range" filter and the default dates are ignored, and only the Created
            // condition limits the dates.
            bool bManualDateRange = ((string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Created")) == false));
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Tasks.Created", ref sWhere);

            DateTime dtStart;
            DateTime dtEnd;
            // Dates with a year before 1970 are treated as not given. When both are missing and
            // there is no Created filter, the default window below is used if
            // bSupplyDefaultDatesWhenNone is set; otherwise no StartTime condition is written at
            // all.
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Tasks.StartTime", out dtStart, out dtEnd);

            if (dtStart.Year < 1970 && dtEnd.Year < 1970 && (bManualDateRange == false))
            {
                if (DisplayOptions.bSupplyDefaultDatesWhenNone == true)
                {
                    // The default window runs from 30 days before now up to
                    // Globals.NextWeek(DisplayOptions.WeekStart). Both bounds go through
                    // BuildSQLQueryDateString, and the upper bound is exclusive (<).
                    sWhere += "Tasks.StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, DateTime.Now.AddDays(-30), true);
                    sWhere += " AND ";
                    sWhere += "Tasks.StartTime <  " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.NextWeek(DisplayOptions.WeekStart), true);

                    // sAutoFilter carries a caption for the automatic lower bound; it stays empty
                    // whenever the default window is not used.
                    DisplayOptions.sAutoFilter = "Activity since: " + DateTime.Now.AddDays(-30).ToShortDateString();
                }
            }
            else if (bManualDateRange == false)
            {
                // Either bound can stand alone: only a start gives an open-ended ">=" condition,
                // only an end gives "<", and " AND " is written only when both are present.
                if (dtStart.Year > 1970)
                    sWhere += "Tasks.StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, dtStart, true);
                if (dtStart.Year > 1970 && dtEnd.Year > 1970)
                    sWhere += " AND ";
                if (dtEnd.Year > 1970)
                    sWhere += "Tasks.StartTime <  " + Globals.BuildSQLQueryDateString(GlobalVars, dtEnd, true);
            }

            // The user restriction comes first, then the id-based filters. Each helper receives
            // sWhere by reference and extends the accumulated text.
            AddUserGroupWhere(ref sWhere);

            // A separate TaskSet supplies the instance helpers. Filter values are read by their
            // filter names, e.g. "Projects", "Clients" or "Billing", and each is applied to the
            // Tasks or Projects column named beside it.
            TaskSet dSet = new TaskSet(GlobalVars);
            dSet.AddProjectWhereClause(           DisplayOptions.GetFilterValue("Projects"), "Tasks.ProjectID", ref sWhere);
            dSet.AddSubprojectWhereClause(        DisplayOptions.GetFilterValue("Subprojects"), "Tasks.SubsystemID", ref sWhere);
            BaseDataSet.AddProjectTaskWhereClause(DisplayOptions.GetFilterValue("Project tasks"), "Tasks.ProjectTaskID", ref sWhere);
            dSet.AddCategoryWhereClause(          DisplayOptions.GetFilterValue("Categories"), "Tasks.CategoryID", ref sWhere);
            dSet.AddClientWhereClause(            DisplayOptions.GetFilterValue("Clients"), "Tasks.ClientID", ref sWhere);
            dSet.AddBillingWhereClause(           DisplayOptions.GetFilterValue("Billing"), "Tasks.Billable", ref sWhere);
            dSet.AddPortfolioWhereClause(         DisplayOptions.GetFilterValue("Portfolios"), "Projects.ProjectTypeID", ref sWhere);
            // The duration and timer filters use the header constants as filter names, so their
            // filter keys are the same strings as the COLM_DUR and COLM_TIMER column headers.
            TaskSet.AddDurationWhereClause(       DisplayOptions.GetFilterValue(COLM_DUR), ref sWhere);
                                                  
            dSet.AddTimerWhereClause(             DisplayOptions.GetFilterValue(COLM_TIMER), ref sWhere);
            dSet.AddCompletionWhereClause(        DisplayOptions.GetFilterValue("Completion"), ref sWhere);

            AddProjectActiveWhere(ref sWhere);

            return sWhere;
        }

        /// <summary>
        /// Limits tasks to the users collected by GetFilterUserId. Nothing is added when no user is
        /// selected, as for an admin with "All users". Nothing is added either when the user set
        /// cannot be loaded, when the selected id is a top-level parent, or when no ids were
        /// collected.
        /// </summary>
        private void AddUserGroupWhere(ref string sWhere)
        {
            List<string> UserIds = new List<string>();
            string UserGuid = GetFilterUserId(out UserIds);

            if (String.IsNullOrEmpty(UserGuid)) 
                return;

            UserSet dSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            if (dSet == null)
                return;

            // A top-level parent stands for the whole hierarchy, so no user restriction is written
            // in that case.
            bool bIsParent = dSet.IsTopLevelParent(UserGuid);
            if (bIsParent == true)
                return;

            if (UserIds.Count == 0)
                return;

            string sUserWhere = "";
            // Example: with ids "A1" and "B2" and sWhere already "X", the result is X AND
            // (Tasks.UserID =  'A1' OR Tasks.UserID =  'B2'). Empty ids are skipped, and single
            // quotes inside an id are doubled for the SQL literal.
            for (int i = 0; i < UserIds.Count; i++)
            {
                string sUserId = UserIds[i];
                if (String.IsNullOrEmpty(sUserId)) 
                    continue;

                if (!String.IsNullOrEmpty(sUserWhere)) 
                    sUserWhere += " OR ";
                sUserWhere += "Tasks.UserID =  '" + sUserId.Replace("'", "''") + "'";
            }

            // The OR list is wrapped in parentheses, so it binds as one condition beside the other
            // AND-joined filters.
            if (!String.IsNullOrEmpty(sWhere)) 
                sWhere += " AND\r\n    ";
            sWhere += "(" + sUserWhere + ")";
        }

        private void AddProjectWhere(ref string sWhere)
        {
            ArrayList ProjectIds = new ArrayList();
            GetFilterProjectIds(out ProjectIds);

            if (ProjectIds.Count == 0)
                return;

            string sCmd = "";
            foreach (string Id in ProjectIds)
            {
                if (String.IsNullOrEmpty(Id)) 
                    continue;

                if (!String.IsNullOrEmpty(sCmd)) 
                    sCmd += " OR\r\n    ";
                sCmd += "Tasks.ProjectID =  '" + Id.Replace("'", "''") + "'";
            }
            if (String.IsNullOrEmpty(sCmd)) 
                return;

            if (!String.IsNullOrEmpty(sWhere)) 
                sWhere += " AND\r\n    ";
            sWhere += "(" + sCmd + ")";
        }

        private void AddClientWhere(ref string sWhere)
        {
            ArrayList ClientIds = new ArrayList();
            GetFilterClientIds(out ClientIds);

            if (ClientIds.Count == 0)
                return;

            string sCmd = "";
            foreach (string Id in ClientIds)
            {
                if (String.IsNullOrEmpty(Id)) 
                    continue;

                if (!String.IsNullOrEmpty(sCmd)) 
                    sCmd += " OR\r\n    ";
                sCmd += "Tasks.ClientID =  '" + Id.Replace("'", "''") + "'";
            }
            if (String.IsNullOrEmpty(sCmd)) 
                return;

            if (!String.IsNullOrEmpty(sWhere)) 
                sWhere += " AND\r\n    ";
            sWhere += "(" + sCmd + ")";
        }

        private void AddProjectActiveWhere(ref string sWhere)
        {

        }

        /// <summary>
        /// Returns the selected user id and fills UserIds with the ids the query should accept. A
        /// non-admin with no selection is narrowed to their own id. An admin with no selection gets
        /// "" and an empty list, which leaves both the query and the EMPL user rows unrestricted.
        /// </summary>
        private string GetFilterUserId(out List<string> UserIds)
        {
            UserIds = new List<string>();

            if (DisplayOptions == null) 
                return "";

            UserSet UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            if (UserSet == null) 
                return "";

            string sUser = DisplayOptions.GetFilterValue("Users");
            // "All users" is matched case-insensitively and treated the same as no selection.
            if (string.Compare(sUser, "All users", true) == 0)
                sUser = "";

            //If no filter selected, zoom in on the logged in user id
            if (string.IsNullOrEmpty(sUser) == true)
            {
                // Without a UserLogin, sUser stays empty, so no user restriction results.
                if (GlobalVars.UserLogin != null)
                {
                    if (GlobalVars.UserLogin.bAdmin == false)
                        sUser = GlobalVars.UserLogin.sUserId;
                }
            }

            //Look for clan users, the only ones included in this result, unless Admin
            if (String.IsNullOrEmpty(sUser) == false && UserSet.IsTopLevelParent(sUser) == false)
            {
                UserSet.GetClanUsers(sUser, UserIds, true, false);         //Loop until all clan users found. Skip workgroups so their members aren't included, but include their clan members
                UserSet.GetParentIds(sUser, ref UserIds);                  //Find enclosing workgroups, which go into the additional where clause
            }

            // AddUserGroupWhere uses the returned id for its top-level-parent check; the id list
            // is what is actually matched against Tasks.UserID and against user rows.
            return sUser;
        }

        private void GetFilterProjectIds(out ArrayList ProjectIds)
        {
            ProjectIds = new ArrayList();

            if (DisplayOptions == null) 
                return;

            string sFilter = DisplayOptions.GetFilterValue("Projects");
            if (string.Compare(sFilter, "All projects", true) == 0)
                return;

            string[] sFilterIdValues = sFilter.Split('~');
            if (sFilterIdValues == null || sFilterIdValues.Length == 0 )
                return;
            foreach (string sGuid in sFilterIdValues)
            {
                if (ProjectIds.IndexOf(sGuid) < 0)
                    ProjectIds.Add(sGuid);
            }
        }

        private void GetFilterClientIds(out ArrayList ClientIds)
        {
            ClientIds = new ArrayList();

            if (DisplayOptions == null) 
                return;

            string sFilter = DisplayOptions.GetFilterValue("Clients");
            if (string.Compare(sFilter, "All clients", true) == 0)
                return;

            string[] sFilterIdValues = sFilter.Split('~');
            if (sFilterIdValues == null || sFilterIdValues.Length == 0)
                return;

            foreach (string sGuid in sFilterIdValues)
            {
                if (ClientIds.IndexOf(sGuid) < 0)
                    ClientIds.Add(sGuid);
            }
        }

        /// <summary>
        /// Walks every task row from the main query and files it into the WipItem whose
        /// sGroupFieldValue equals the grouping key for the current nGroup. Each task is re-read by
        /// GUID into its own TaskSet, and that per-task set is what goes into the item's TimeLogs,
        /// so an item holds one set per task.
        /// </summary>
        private void CreateWipItemsByGrouping()
        {
            DataTable dTable = TaskSet.Tables["Tasks"];
            if (dTable == null) 
                return;

            if (dTable.Rows.Count == 0) 
                return;

            // The key column may come back either as "GUID" or qualified as "Tasks.GUID",
            // depending on the joined result, so the name is checked before reading.
            string sGuidField = "GUID";
            if (BaseDataSet.HasColumn(dTable, "Tasks.GUID"))
                sGuidField = "Tasks.GUID";

            foreach (DataRow TaskRow in dTable.Rows)
            {
                string sGuid = TaskRow[sGuidField].ToString();

                TaskSet dSet = new TaskSet(GlobalVars);
                // A row whose GUID no longer returns a record is skipped without creating an item.
                int nCount = dSet.QueryById(sGuid);
                if (nCount == 0) 
                    continue;

                string sSortField = dSet.GetValue("StartTime");   //A sortfield for WipItems
                string sName = dSet.GetProjectName();
                string sUserName = dSet.GetUserName();
                string sColumnData = dSet.GetValue("ProjectID");        //The group field gets used to locate the WipItem for this Task record. Extract a GUID which identifies the project, subproject, client etc based on the grouping we are using

                switch (nGroup)
                {
                    case WIP_GROUP.WIP_GROUP_PROJ:
                    case WIP_GROUP.WIP_GROUP_EMPR:      //Same code, different display options
                    case WIP_GROUP.WIP_GROUP_TOPJ:      //Same code, different display options
                        // The chosen field's raw value becomes the key, and tasks with an
                        // identical value share one row. Example: WIP_PROJ_FIELD_TEXT1 puts all
                        // tasks with the same UserText1 into a single item.
                        switch (nJobField)
                        {
                            case WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ:
                                sColumnData = dSet.GetValue("ProjectID");
                                break;
                            case WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO:
                                sColumnData = dSet.GetValue("WorkOrderID");
                                break;
                            case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT1:
                                sColumnData = dSet.GetValue("UserText1");
                                break;
                            case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT2:
                                sColumnData = dSet.GetValue("UserText2");
                                break;
                            case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT3:
                                sColumnData = dSet.GetValue("UserText3");
                                break;
                            case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK:
                                sColumnData = dSet.GetValue("ProjectTaskID");
                                break;
                        }
                        //Building the employees on jobs report takes projects as roots, 
                        //then creates children slots for each employee working on them
                        if (nGroup == WIP_GROUP.WIP_GROUP_EMPR)
                        {
                            //Find the root project and capture it's index
                            WipItem RootWipItem = FindWipItemByGroupValue(sColumnData, true);
                            // For EMPR, the item for the job is marked as a summary row and
                            // receives every task of that job, so it aggregates across all users
                            // on it.
                            if (RootWipItem != null)
                            {
                                RootWipItem.bSummary = true;
                                RootWipItem.TimeLogs.Add(dSet);

                                // The root's position is captured so that a new child can be
                                // inserted directly below it rather than at the end of the list.
                                int nWipItemIdx = WipItems.IndexOf(RootWipItem);

                                //Now find one or more children, separated by user name, and capture those
                                sColumnData += "~" + dSet.GetValue("UserID");
                                // The child key is the job key plus "~" plus the user id, e.g.
                                // "P1~U7". A new child goes into the slot right after the root, so
                                // users met later end up above users met earlier. Example: with
                                // the root at 0, child U1 is created at 1; then U2 is inserted at
                                // 1, pushing U1 to 2.
                                WipItem ChildWipItem = FindWipItemByGroupValue(sColumnData, true, nWipItemIdx + 1);
                                if (ChildWipItem != null)
                                {
                                    // Level 1 and the user image mark the child as an indented
                                    // user row under its job; the task is counted in both the root
                                    // and the child.
                                    ChildWipItem.nLevel = 1;
                                    ChildWipItem.sImageName = Images.RECORD_USER_ENABLED;
                                    ChildWipItem.TimeLogs.Add(dSet);
                                }
                            }
                            // The continue skips the common lookup at the end, which, with
                            // sColumnData now holding the child key, would add the same task to
                            // the child a second time.
                            continue;
                        }
                        break;

                    case WIP_GROUP.WIP_GROUP_EMPL:
                        // Keys by user id, so the task joins the user row made earlier by
                        // CreateAllUserWipItems, whose sGroupFieldValue is the user GUID. A user
                        // without such a row gets a new item appended at the end.
                        sColumnData = dSet.GetValue("UserID");
                        break;

                    case WIP_GROUP.WIP_GROUP_ASSY:
                        // The assembly line key comes from the task's project, read with a
                        // separate ProjectSet query per task. The whole AssemblyLineIDs value is
                        // one key, so projects with an identical value share a row.
                        ProjectSet projSet = new ProjectSet(GlobalVars);
                        projSet.QueryById(dSet.GetValue("ProjectID"));
                        sColumnData = projSet.GetValue("AssemblyLineIDs");
                        break;
                }

                // For every grouping except EMPR, this single lookup creates the item on the first
                // sight of a key and reuses it afterwards.
                WipItem WipItem = FindWipItemByGroupValue(sColumnData, true);
                if (WipItem != null)
                    WipItem.TimeLogs.Add(dSet);
            }
        }

        /// <summary>
        /// Searches linearly with exact, case-sensitive string equality on sGroupFieldValue and
        /// returns the first match; with bCreateNew it otherwise makes a new item. An idxInsertAt
        /// from 0 to Count inserts there; anything else appends. Example: with 4 items, an index of
        /// -1 or 5 appends and an index of 1 inserts second.
        /// </summary>
        private WipItem FindWipItemByGroupValue(string sGroupFieldValue, bool bCreateNew, int idxInsertAt = -1)
        {
            // Grouping counts as on when there are no display options.
            bool bGroupRecords = (DisplayOptions == null || DisplayOptions.bGroupRecords);

            int nCount = WipItems.Count;
            for (int i = 0; i < nCount; i++)
            {
                WipItem item = (WipItem)WipItems[i];
                if (sGroupFieldValue == item.sGroupFieldValue)
                    return item;
            }

            if (bCreateNew)
            {
                WipItem NewItem = new WipItem(this);
                
                if (idxInsertAt < 0 || idxInsertAt > WipItems.Count)
                    WipItems.Add(NewItem);
                else
                    WipItems.Insert(idxInsertAt, NewItem);
                NewItem.WipData = this;
                NewItem.sGroupFieldValue = sGroupFieldValue;
                NewItem.sImageName = Images.RECORD_PROJECT_ENABLED;

                // With grouping off, the stored key is replaced by a fresh "NO-GROUPING-" GUID
                // that no later lookup can equal, so each call creates another item and each task
                // gets its own row. Existing items whose key does match, such as pre-created user
                // rows, are still reused by the search above.
                if (bGroupRecords == false)
                {
                    string sGuid = Guid.NewGuid().ToString().ToUpper();
                    NewItem.sGroupFieldValue = "NO-GROUPING-" + sGuid;
                    NewItem.sImageName = Images.RECORD_TIMELOG_ENABLED;
                }

                return NewItem;
            }
            else
                return null;
        }

        /// <summary>
        /// Run through the collection of WipItems and calculate all the calulated values
        /// </summary>
        private void CalcWipItems()
        {
            // Calls Calc on each item in list order; this runs before the sorts, so they compare
            // calculated values.
            int nCount = WipItems.Count;
            for (int i = 0; i < nCount; i++)
            {
                WipItem item = (WipItem)WipItems[i];
                item.Calc();
            }
        }

        /// <summary>
        /// Descending insertion sort on NewestTimeLogDate. EMPL and EMPR are skipped because their
        /// lists carry parent-then-child order that a flat sort would break, and TOPJ is ordered by
        /// hours instead.
        /// </summary>
        private void SortWipItemsByModifiedDate()
        {
            //don't bother sorting task groupings
            if (nGroup == WIP_GROUP.WIP_GROUP_EMPL)
                return;

            if (nGroup == WIP_GROUP.WIP_GROUP_EMPR)
                return;

            if (nGroup == WIP_GROUP.WIP_GROUP_TOPJ)
                return;

            ArrayList NewList = new ArrayList();
            // The items are copied out and the list emptied, then re-inserted one at a time into
            // WipItems at their sorted position.
            NewList.AddRange(WipItems);
            WipItems.Clear();

            //actual sorting algo - for each item in the original unsorted list, insert into new list sorting from newest to oldest
            //newly inserted at 0th position... therefore sorting newest to oldest because newer items come later. Yeah, confuising.
            int iWipItemCount = NewList.Count;
            // Example: A is oldest, B newest, C in between. A gives [A]. B is newer than A, so it
            // goes in at 0: [B, A]. C is not newer than B but is newer than A, so it goes in at 1:
            // [B, C, A].
            for (int i = 0; i < iWipItemCount; i++)
            {
                WipItem WipItem = (WipItem)NewList[i];
                // Null entries are dropped from the rebuilt list.
                if (WipItem == null) continue;

                DateTime dtNewestInWipItem = WipItem.NewestTimeLogDate;
                bool bInserted = false;

                int nWipItemCount = WipItems.Count;
                for (int j = 0; j < nWipItemCount; j++)
                {
                    WipItem Temp = (WipItem)WipItems[j];
                    DateTime dtExistInNewList = Temp.NewestTimeLogDate;

                    // Strictly greater means an item with an equal date does not move ahead of one
                    // already placed, so ties keep their earlier relative order.
                    if (dtNewestInWipItem > dtExistInNewList)
                    { 
                        WipItems.Insert(j, WipItem); 
                        bInserted = true;
                        break;
                    }
                }

                if (!bInserted) 
                    WipItems.Add(WipItem);
            }
        }

        /// <summary>
        /// The same descending insertion sort, keyed on dTotalHours and applied only for TOPJ.
        /// Since the date sort is skipped for TOPJ, ties keep the order in which items were
        /// created. Example: hours 2.5, 7, 7 become [first 7, second 7, 2.5].
        /// </summary>
        private void SortWipItemsByActualHours()
        {
            //only sort by total hours if grouping by top jobs
            if (nGroup != WIP_GROUP.WIP_GROUP_TOPJ)
                return;

            ArrayList NewList = new ArrayList();
            NewList.AddRange(WipItems);
            WipItems.Clear();

            //actual sorting algo - for each item in the original unsorted list, insert into new list sorting from most to fewest hours
            int iWipItemCount = NewList.Count;
            for (int i = 0; i < iWipItemCount; i++)
            {
                WipItem WipItem = (WipItem)NewList[i];
                if (WipItem == null) continue;

                double dTotalHours = WipItem.dTotalHours;
                bool bInserted = false;

                int nWipItemCount = WipItems.Count;
                for (int j = 0; j < nWipItemCount; j++)
                {
                    WipItem Temp = (WipItem)WipItems[j];
                    double dExistInNewList = Temp.dTotalHours;

                    // Strictly greater keeps equal-hour items in the order they were met.
                    if (dTotalHours > dExistInNewList)
                    {
                        WipItems.Insert(j, WipItem);
                        bInserted = true;
                        break;
                    }
                }

                if (!bInserted)
                    WipItems.Add(WipItem);
            }
        }

        /// <summary>
        /// Writes one DataRow per WipItem in list order. The visible columns are named after each
        /// GridColumn header, followed by hidden structural columns carrying the item reference,
        /// GUID, image, level, summary flags and color data.
        /// </summary>
        private void BuildTableFromWipItems()
        {
            TableResults = new DataTable();
            TableResults.TableName = "WipData.TableResults";
            // The builder is stored on the table, so code receiving only the DataTable can reach
            // back to this WipData.
            TableResults.ExtendedProperties.Add("WipData", this);      //Save a reference to this object we are building the table from. Overkill, but..

            if (DisplayOptions == null)                                //Do we have a set of display options yet.. no, make some.. Initialize all to false
                DisplayOptions = new WipGridDisplayOptions(GlobalVars);

            // Repeats the column check from BuildGridDataTable, so the table still gets the
            // default columns for nGroup if none are set.
            if ((DisplayOptions.Columns == null) || (DisplayOptions.Columns.DisplayGridColumns.Count == 0))
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);

            //Add the visible column headers to the table definition
            int nOriginalColumns = DisplayOptions.Columns.DisplayGridColumns.Count;
            for (int col = 0; col < nOriginalColumns; col++)            //For each column in the current set of displayable columns..
            {
                GridColumn GridColumn = DisplayOptions.Columns.DisplayGridColumns[col];
                string sHeaderName = GridColumn.sHeader;

                // Visible columns are keyed by header text, so two displayed columns with the same
                // header cannot both be added: DataColumnCollection.Add throws
                // DuplicateNameException. The attached GridColumn is what GetDataTableGridColumn
                // reads back later.
                DataColumn Column = TableResults.Columns.Add(sHeaderName);
                Column.ExtendedProperties.Add("GridColumn", GridColumn);
            }

            //Include the hidden columns to carry additional data with each row
            AddHiddenColumns();

            //Build each record
            int nCount = WipItems.Count;
            for (int i = 0; i < nCount; i++)        //For each wipitem in the table...
            {
                WipItem WipItem = (WipItem)WipItems[i];                                      //Get a record
                DataRow Row = TableResults.NewRow();    //Create a new table row
                // The row joins the table before it is filled, because SetRowAttributes finds its
                // position with Rows.IndexOf and returns early for a row not in the table.
                TableResults.Rows.Add(Row);

                //Build all the data for each displayable data column
                Row[BaseDataSet.COL_GUID] = WipItem.GetGUID();
                Row[BaseDataSet.COL_OBJECT] = WipItem;
                Row[BaseDataSet.COL_DBTABLE] = "WIPITEM";
                Row[BaseDataSet.COL_IMAGENAME] = WipItem.GetImageName();
                Row[BaseDataSet.COL_LEVEL] = WipItem.nLevel;
                // COL_GROUP and COL_SUMMARY both take bSummary, so workgroup rows and EMPR job
                // roots are flagged both ways.
                Row[BaseDataSet.COL_GROUP] = WipItem.bSummary;
                Row[BaseDataSet.COL_SUMMARY] = WipItem.bSummary;

                for (int j = 0; j < nOriginalColumns; j++)
                {
                    GridColumn GridColumn = DisplayOptions.Columns.DisplayGridColumns[j];
                    string sHeader = GridColumn.sHeader;
                    string sDbColumn = GridColumn.sDbColumn;
                    // The tagged form of the db column is the identifier used in the background
                    // color list; GetColumnHeaderMenuCmdItems turns such tagged text back with
                    // ConvertTaggedTextToDbColumn.
                    string sTaggedText = BaseDataSet.ConvertDbColumnToTaggedText(sDbColumn);

                    string sBackgroundColor = "";
                    // The cell text and an optional background color come from the item for this
                    // column; an empty color adds nothing to the row.
                    string sData = WipItem.GetColumnValues(GridColumn, out sBackgroundColor);
                    Row[sHeader] = sData;

                    if (!string.IsNullOrEmpty(sBackgroundColor))
                    {
                        // Each entry is "tagged:index:color", and entries are comma-joined in
                        // COL_COLMBKCLRS. Example: colors at columns 1 and 3 give "a:1:c1,b:3:c3",
                        // where a and b are the tagged column names.
                        sBackgroundColor = sTaggedText + ":" + j.ToString() + ":" + sBackgroundColor;
                        string sFullBackgroundColors = Row[BaseDataSet.COL_COLMBKCLRS] as string;
                        if (sFullBackgroundColors == null)
                            sFullBackgroundColors = "";

                        if (!String.IsNullOrEmpty(sFullBackgroundColors))
                            sFullBackgroundColors += ",";

                        sFullBackgroundColors += sBackgroundColor;
                        Row[BaseDataSet.COL_COLMBKCLRS] = sFullBackgroundColors;
                    }
                }

                // Row colors and height are set after the cells, once the row is in the table.
                SetRowAttributes(DisplayOptions, Row, WipItem);

                //Show at most nTopJobs jobs, if in that grouping mode
                if (nGroup == WIP_GROUP.WIP_GROUP_TOPJ)
                {
                    // The row is added before this check, so with nTopJobs at 3 the method returns
                    // right after writing rows 0, 1 and 2; items further down the sorted list stay
                    // out of the table.
                    if (i >= nTopJobs - 1)
                        return;
                }
            }
        }

        /// <summary>
        /// For EMPL, pre-creates one row per eligible user, so users appear even with no tasks in
        /// range and tasks grouped by UserID attach to them. With grouping on, the rows follow the
        /// user hierarchy; otherwise they form a flat list of active non-workgroup users.
        /// </summary>
        private void CreateAllUserWipItems()
        {
            if (nGroup != WIP_GROUP.WIP_GROUP_EMPL)
                return;

            bool bGroupRecords = (DisplayOptions == null || DisplayOptions.bGroupRecords);

            //Get the selected user(s) for the criteria
            List<string> UserIds = new List<string> { };
            // Only UserIds matters here. An empty list means no restriction, so an admin with no
            // selection sees every eligible user.
            string UserGuid = GetFilterUserId(out UserIds);

            //If grouping users (by codin groups of userids under userids) use that navigation approach
            if (bGroupRecords)
                CreateWipItemByUserParent(UserIds, "", 0);
            else
                CreateWipItemsNoParents(UserIds);
        }

        /// <summary>
        /// Parents get created first because tasks should be children but it would be confusing to have a task at the top level
        /// </summary>
        private void CreateWipItemByUserParent(List<string> UserIds, string sFindParentId, int nLevel)
        {
            // Depth-first walk of the user hierarchy. Each call scans all user rows for those
            // whose ParentUID equals sFindParentId, adds a row for each, then recurses with that
            // user's GUID at nLevel + 1, so children land right after their parent. The first call
            // passes "" to start from rows whose ParentUID reads as empty.
            UserSet UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            if (UserSet == null)
                return;

            DataTable dTable = UserSet.Tables["Users"];
            if (dTable == null) return;
            if (dTable.Rows.Count == 0) return;

            foreach (DataRow UserRow in dTable.Rows)
            {
                string sText = UserRow["User"].ToString();
                string sGuid = UserRow["GUID"].ToString();
                string sParentId = UserRow["ParentUID"].ToString();

                //Find those at each level of the hierarchy
                if (string.Compare(sFindParentId, sParentId, false) != 0)
                    continue;

                bool bWorkGroup = Globals.StringToBool(UserRow["Workgroup"].ToString());
                // Inactive users are skipped together with everything below them, because the
                // recursive call is never reached; workgroups are kept even when inactive.
                if (!Globals.StringToBool(UserRow["Active"].ToString()) && !bWorkGroup)
                {
                    continue;
                }

                // A user outside the filter list gets no row, but the recursion still runs for
                // them. An included user below an excluded parent therefore still appears, at its
                // own hierarchy level.
                if (UserIds.Count == 0 || UserIds.IndexOf(sGuid) >= 0)
                {
                    //This item divies the guts of the grid by some criteria, so create a wipitem for the section
                    WipItem NewItem = new WipItem(this);
                    WipItems.Add(NewItem);
                    NewItem.WipData = this;
                    NewItem.sGuid = sGuid;
                    NewItem.sUserId = sGuid;
                    NewItem.sGroupFieldValue = sGuid;
                    NewItem.nLevel = nLevel;
                    // Workgroups become summary rows with the workgroup image; ordinary users get
                    // the user image.
                    NewItem.bSummary = bWorkGroup;
                    NewItem.sImageName = bWorkGroup == true ? Images.RECORD_USER_WORKGROUP : Images.RECORD_USER_ENABLED;
                }

                //Find any levels above this by recursion
                CreateWipItemByUserParent(UserIds, sGuid, nLevel + 1);
            }
        }

        private void CreateWipItemsNoParents(List<string> UserIds)
        {
            // Flat variant used when grouping is off: a single pass over the user table, adding
            // rows at level 0 in table order.
            UserSet UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            if (UserSet == null)
                return;

            DataTable dTable = UserSet.Tables["Users"];
            if (dTable == null) return;
            if (dTable.Rows.Count == 0) return;

            foreach (DataRow UserRow in dTable.Rows)
            {
                string sText = UserRow["User"].ToString();
                string sGuid = UserRow["GUID"].ToString();
                string sParentId = UserRow["ParentUID"].ToString();

                //If containing workgroups, skip them because we are not showing them as separate elements
                bool bWorkGroup = Globals.StringToBool(UserRow["Workgroup"].ToString());
                bool bActive = Globals.StringToBool(UserRow["Active"].ToString());
                // Inactive users and workgroups are both left out, so each row added here is an
                // ordinary user at level 0 with bSummary false.
                if (!bActive)
                {
                    continue;
                }
                if(bWorkGroup)
                {
                    continue;
                }

                if (UserIds.Count == 0 || UserIds.IndexOf(sGuid) >= 0)
                {
                    //This item divies the guts of the grid by some criteria, so create a wipitem for the section
                    WipItem NewItem = new WipItem(this);
                    WipItems.Add(NewItem);
                    NewItem.WipData = this;
                    NewItem.sGuid = sGuid;
                    NewItem.sUserId = sGuid;
                    NewItem.sGroupFieldValue = sGuid;
                    NewItem.nLevel = 0;
                    NewItem.bSummary = bWorkGroup;
                    NewItem.sImageName = bWorkGroup == true ? Images.RECORD_USER_WORKGROUP : Images.RECORD_USER_ENABLED;
                }
            }
        }

        /// <summary>
        /// Writes the row colors and height multiplier. The DisplayOptions parameter shadows the
        /// field of the same name. The method returns without changes for a null or detached row or
        /// a null item.
        /// </summary>
        private void SetRowAttributes(WipGridDisplayOptions DisplayOptions, DataRow Row, WipItem WipItem)
        {
            if (Row == null) return;
            if (Row.Table == null) return;
            if (Row.Table.Rows.Count == 0) return;

            if (WipItem == null) return;

            int nRowIdx = Row.Table.Rows.IndexOf(Row);
            if (nRowIdx < 0)
                return;

            // With alternating colors on, even row indexes get RoyalBlue and odd ones Blue, both
            // with WhiteSmoke text. Otherwise every row gets a WhiteSmoke background with DarkBlue
            // text.
            if (DisplayOptions != null && DisplayOptions.bAltRowColors)
            {
                Color BackColor = Color.Blue;
                if (nRowIdx % 2 == 0)
                    BackColor = Color.RoyalBlue;

                // Each color passes through Globals.SwapRedAndBlue and is stored as the string of
                // its ARGB integer in the hidden color columns.
                Row[cysafen.BaseDataSet.COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(BackColor).ToArgb().ToString();
                Row[cysafen.BaseDataSet.COL_ROWTEXTCOLOR] = Globals.SwapRedAndBlue(Color.WhiteSmoke).ToArgb().ToString();
            }
            else
            {
                Row[cysafen.BaseDataSet.COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.WhiteSmoke).ToArgb().ToString();
                Row[cysafen.BaseDataSet.COL_ROWTEXTCOLOR] = Globals.SwapRedAndBlue(Color.DarkBlue).ToArgb().ToString();
            }

            //Provides additional space on height axis to see full text characters
            Row[cysafen.BaseDataSet.COL_ROWHEIGHTMULT] = 2.0;
        }

        /// <summary>
        /// Include hidden structural columns to carry data behind the scenes
        /// </summary>
        private void AddHiddenColumns()
        {
            // Each column is added only if absent. COL_OBJECT is typed WipItem, so its cell holds
            // the item reference that GetWipItemFromRow reads back; the others are added by name
            // alone and so hold strings.
            if (TableResults == null) return;

            //In the DataGridViewAttributes sense, this sets the attributes for the fields referenced
            if (TableResults.Columns[BaseDataSet.COL_GUID] == null) TableResults.Columns.Add(BaseDataSet.COL_GUID);
            if (TableResults.Columns[BaseDataSet.COL_DBTABLE] == null) TableResults.Columns.Add(BaseDataSet.COL_DBTABLE);
            if (TableResults.Columns[BaseDataSet.COL_OBJECT] == null) TableResults.Columns.Add(BaseDataSet.COL_OBJECT, typeof(WipItem));

            if (TableResults.Columns[BaseDataSet.COL_IMAGENAME] == null) TableResults.Columns.Add(BaseDataSet.COL_IMAGENAME);
            if (TableResults.Columns[BaseDataSet.COL_LEVEL] == null) TableResults.Columns.Add(BaseDataSet.COL_LEVEL);
            if (TableResults.Columns[BaseDataSet.COL_GROUP] == null) TableResults.Columns.Add(BaseDataSet.COL_GROUP);
            if (TableResults.Columns[BaseDataSet.COL_SUMMARY] == null) TableResults.Columns.Add(BaseDataSet.COL_SUMMARY);
            if (TableResults.Columns[BaseDataSet.COL_ROWBKCOLOR] == null) TableResults.Columns.Add(BaseDataSet.COL_ROWBKCOLOR); 
            if (TableResults.Columns[BaseDataSet.COL_ROWHEIGHTMULT] == null) TableResults.Columns.Add(BaseDataSet.COL_ROWHEIGHTMULT);
            if (TableResults.Columns[BaseDataSet.COL_ROWFONTSTYLE] == null) TableResults.Columns.Add(BaseDataSet.COL_ROWFONTSTYLE); 
            if (TableResults.Columns[BaseDataSet.COL_ROWTEXTCOLOR] == null) TableResults.Columns.Add(BaseDataSet.COL_ROWTEXTCOLOR);
            if (TableResults.Columns[BaseDataSet.COL_COLMBKCLRS] == null) TableResults.Columns.Add(BaseDataSet.COL_COLMBKCLRS);

            // The same names go into DataGridViewAttributes.HiddenColumns, which tells the grid
            // which of the table's columns stay out of view.
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_GUID);
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_DBTABLE);
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_OBJECT);

            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_IMAGENAME);
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_LEVEL);
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_GROUP);
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_SUMMARY);
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_ROWBKCOLOR); 
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_ROWHEIGHTMULT);
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_ROWFONTSTYLE); 
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_ROWTEXTCOLOR);
            DataGridViewAttributes.HiddenColumns.Add(BaseDataSet.COL_COLMBKCLRS);
        }
        /// <summary>
        /// Display label for each job field. GetProjectFieldFromName reverses this mapping, so
        /// labels must stay distinct within this enum; a value outside the enum gives "unknown".
        /// </summary>
        public static string GetProjectFieldName(WIP_PROJ_FIELD Value)
        {
            switch (Value)
            {
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ: return "Project name";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK: return "Project task";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO: return "Work order name";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT1: return "Text 1";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT2: return "Text 2";
                case WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT3: return "Text 3";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Display label for each department field, mapped per member regardless of switch order;
        /// GetDeptFieldFromName reverses it, and a value outside the enum gives "unknown".
        /// </summary>
        public static string GetDeptFieldName(WIP_DEPT_FIELD Value)
        {
            switch (Value)
            {
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_PROJ: return "Project department";
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT1: return "Text 1";
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT2: return "Text 2";
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT3: return "Text 3";
                case WIP_DEPT_FIELD.WIP_DEPT_FIELD_USER: return "User workgroup";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Display label for each status field. WIP_STAT_FIELD_TNAM shares "Project task" with a
        /// project-field label, but each reverse lookup searches only its own enum, so they do not
        /// collide.
        /// </summary>
        public static string GetStatusFieldName(WIP_STAT_FIELD Value)
        {
            switch (Value)
            {
                case WIP_STAT_FIELD.WIP_STAT_FIELD_PROJ: return "Project status";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT1: return "Text 1";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT2: return "Text 2";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT3: return "Text 3";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TASK: return "Task status";
                case WIP_STAT_FIELD.WIP_STAT_FIELD_TNAM: return "Project task";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Scans all members, compares each label case-sensitively with sFindName and returns the
        /// first match. Any unmatched text, including "unknown" or null, falls back to
        /// WIP_PROJ_FIELD_PROJ. Example: "Text 2" gives WIP_PROJ_FIELD_TEXT2, while "text 2" gives
        /// WIP_PROJ_FIELD_PROJ.
        /// </summary>
        public static WIP_PROJ_FIELD GetProjectFieldFromName(string sFindName)
        {
            Array ProjFields = Enum.GetValues(typeof(WIP_PROJ_FIELD));
            for (int i = 0; i < ProjFields.Length; i++)
            {
                WIP_PROJ_FIELD Field = (WIP_PROJ_FIELD)ProjFields.GetValue(i);
                string sName = GetProjectFieldName(Field);
                if (string.Compare(sFindName, sName, false) == 0) 
                    return Field;
            }

            return WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ;
        }

        /// <summary>
        /// Same case-sensitive reverse lookup for department labels. Example: "User workgroup"
        /// gives WIP_DEPT_FIELD_USER; any other text falls back to WIP_DEPT_FIELD_PROJ.
        /// </summary>
        public static WIP_DEPT_FIELD GetDeptFieldFromName(string sFindName)
        {
            Array ProjFields = Enum.GetValues(typeof(WIP_DEPT_FIELD));
            for (int i = 0; i < ProjFields.Length; i++)
            {
                WIP_DEPT_FIELD Field = (WIP_DEPT_FIELD)ProjFields.GetValue(i);
                string sName = GetDeptFieldName(Field);
                if (string.Compare(sFindName, sName, false) == 0) 
                    return Field;
            }

            return WIP_DEPT_FIELD.WIP_DEPT_FIELD_PROJ;
        }

        /// <summary>
        /// Same case-sensitive reverse lookup for status labels. Example: "Task status" gives
        /// WIP_STAT_FIELD_TASK; unmatched text falls back to WIP_STAT_FIELD_PROJ.
        /// </summary>
        public static WIP_STAT_FIELD GetStatusFieldFromName(string sFindName)
        {
            Array ProjFields = Enum.GetValues(typeof(WIP_STAT_FIELD));
            for (int i = 0; i < ProjFields.Length; i++)
            {
                WIP_STAT_FIELD Field = (WIP_STAT_FIELD)ProjFields.GetValue(i);
                string sName = GetStatusFieldName(Field);
                if (string.Compare(sFindName, sName, false) == 0) 
                    return Field;
            }

            return WIP_STAT_FIELD.WIP_STAT_FIELD_PROJ;
        }

        private void BuildColumnAttributes()
        {
            DataGridViewAttributes.ColAlign = new Dictionary<string, long>();
            DataGridViewAttributes.ColNumeric = new Dictionary<string, long>();
            DataGridViewAttributes.FrozenColumns = new ArrayList();

            int nCount = DisplayOptions.Columns.DisplayGridColumns.Count;
            for (int iVisibleCol = 0; iVisibleCol < nCount; iVisibleCol++)  //Iterate over every column that is to be displayed
            {
                GridColumn GridColumn = DisplayOptions.Columns.DisplayGridColumns[iVisibleCol];
                string sHeader = GridColumn.sHeader;

                bool bRightJustify =    (sHeader == COLM_HOURS || 
                                         sHeader == COLM_COST ||
                                         sHeader == COLM_PERC || 
                                         sHeader == COLM_PSTT ||
                                         sHeader == COLM_DUR  || 
                                         sHeader == COLM_TODY || 
                                         sHeader == COLM_WEEK);
                if (bRightJustify == true)
                    DataGridViewAttributes.ColAlign.Add(iVisibleCol.ToString(), (long)1);

                //Numeric columns default to aligning to right edge of displayed column
                bool bIsNumeric = IsColumnNumeric(GridColumn);
                if (bIsNumeric == true)
                    DataGridViewAttributes.ColNumeric.Add(iVisibleCol.ToString(), (long)1);

                //Pinned columns
                if (sHeader == COLM_JOB || (sHeader == COLM_EMPL && nGroup == WIP_GROUP.WIP_GROUP_EMPL))
                    DataGridViewAttributes.FrozenColumns.Add(iVisibleCol);

                //Outline grouping columns
                if (sHeader == COLM_EMPL && nGroup == WIP_GROUP.WIP_GROUP_EMPL)
                {
                    DataGridViewAttributes.idxHierarchyCol = iVisibleCol;
                    DataGridViewAttributes.sHierarchyColumn = sHeader;
                }

                if (sHeader == COLM_JOB && nGroup == WIP_GROUP.WIP_GROUP_EMPR)
                {
                    DataGridViewAttributes.idxHierarchyCol = iVisibleCol;
                    DataGridViewAttributes.sHierarchyColumn = sHeader;
                }

                if (sHeader == COLM_LEVEL && nGroup == WIP_GROUP.WIP_GROUP_EMPL)
                    DataGridViewAttributes.idxLevelCol = iVisibleCol;
            }
        }

        /// <summary>
        /// Returns the shared attributes instance filled during table builds, whatever flags are
        /// passed; derived classes can override it.
        /// </summary>
        public virtual DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            return DataGridViewAttributes;
        }

        /// <summary>
        /// Just to visually split a group 
        /// </summary>
        private void AddSplitterRow()
        {
            int idxRow = TableResults.Rows.Count;

            DataRow SplitterRow = TableResults.NewRow();
            TableResults.Rows.Add(SplitterRow);
            DataGridViewAttributes.SplitterRows.Add(TableResults.Rows.IndexOf(SplitterRow));
        }

        /// <summary>
        /// Rebuilds the header-to-db-column map from the timelog grid columns. Dictionary.Add
        /// throws on a repeated key, so two timelog columns with the same header stop the load.
        /// Clearing first keeps repeated calls from colliding with keys loaded earlier.
        /// </summary>
        public void QueryCustomTimelogColumns()
        {
            //Reset the array just to be sure
            CustomTimelogColumns.Clear();

            ColumnSet ColumnSet = new ColumnSet(GlobalVars);
            List<GridColumn> GridColumns = ColumnSet.QueryGridColumnListByViewType(ColumnSet.VIEW_TYPE.VIEW_TIMELOG);
            foreach (GridColumn COl in GridColumns)
            {
                CustomTimelogColumns.Add(COl.sHeader, COl.sDbColumn);
            }
        }

        /// <summary>
        /// Returns "" for a header not in the map; matching uses the dictionary's default,
        /// case-sensitive comparison. IsCustomTimelogDbColumn treats that "" as not custom.
        /// </summary>
        public string GetCustomTimelogDbColumn(string sColumnName)
        {
            if (CustomTimelogColumns.ContainsKey(sColumnName))
                return CustomTimelogColumns[sColumnName];

            return "";
        }

        public bool IsCustomTimelogDbColumn(string sColumnName)
        {
            return !string.IsNullOrEmpty(GetCustomTimelogDbColumn(sColumnName));
        }

        /// <summary>
        /// Script columns are recognised by a db column starting with "SCPT~"; a null column gives
        /// false.
        /// </summary>
        public bool IsScriptDbColumn(GridColumn GridColumn)
        {
            if(GridColumn == null) return false;
            return GridColumn.sDbColumn.StartsWith("SCPT~");
        }

        /// <summary>
        /// Null options and out-of-range indexes return false instead of throwing, e.g. an idx of
        /// -1 or one equal to the column count.
        /// </summary>
        public bool IsColumnNumeric(int idx)
        {
            if (DisplayOptions == null || DisplayOptions.Columns == null) return false;
            if (idx < 0 || idx >= DisplayOptions.Columns.DisplayGridColumns.Count) return false;
                
            GridColumn gc = DisplayOptions.Columns.DisplayGridColumns[idx];        //Get the header text
            if (gc == null) return false;

            return IsColumnNumeric(gc);
        }

        /// <summary>
        /// Numeric means one of seven headers (hours, cost, percent complete, percent status,
        /// duration, today, week), compared exactly and case-sensitively.
        /// </summary>
        public bool IsColumnNumeric(GridColumn GridColumn)
        {
            bool bRightJustify = (GridColumn.sHeader == COLM_HOURS ||
                                  GridColumn.sHeader == COLM_COST ||
                                  GridColumn.sHeader == COLM_PERC ||
                                  GridColumn.sHeader == COLM_PSTT ||
                                  GridColumn.sHeader == COLM_DUR ||
                                  GridColumn.sHeader == COLM_TODY || 
                                  GridColumn.sHeader == COLM_WEEK);

            return bRightJustify;
        }

        #region GridColumns

        /// <summary>
        /// Builds the full catalogue and the default set for the current nGroup. The default and
        /// display lists come from two separate calls, so editing the displayed list leaves the
        /// defaults intact, although both hold the same GridColumn objects taken from the
        /// catalogue.
        /// </summary>
        public virtual GridColumns InitializeGridColumns(WipGridDisplayOptions Options)
        {
            if (Options == null)
                Options = new WipGridDisplayOptions(GlobalVars);

            GridColumns GridColumns = new GridColumns();
            GridColumns.AllGridColumns = GetAllGridColumns();
            GridColumns.DefaultGridColumns = GetDefaultGridColumns(GridColumns.AllGridColumns, Options.bGroupRecords, Options.bTotalsAtTop);
            GridColumns.DisplayGridColumns = GetDefaultGridColumns(GridColumns.AllGridColumns, Options.bGroupRecords, Options.bTotalsAtTop);
            // The catalogue is sorted only after the defaults are taken, so the default lists keep
            // the order written in GetDefaultGridColumns while the insert menu lists the sorted
            // catalogue.
            GridColumns.AllGridColumns.Sort();

            return GridColumns;
        }

        /// <summary>
        /// Each built-in column uses its header text as its db column name as well, so
        /// FindGridColumnByDbName and FindGridColumnByHeader locate the same entries.
        /// </summary>
        public virtual List<GridColumn> GetAllGridColumns()
        {
            List<GridColumn> GridColumns = new List<GridColumn>();
            AddGridColumn(ref GridColumns, COLM_NAME, COLM_NAME);

            AddGridColumn(ref GridColumns, COLM_JOB, COLM_JOB);
            AddGridColumn(ref GridColumns, COLM_START, COLM_START);

            AddGridColumn(ref GridColumns, COLM_EMPL, COLM_EMPL);
            AddGridColumn(ref GridColumns, COLM_EMPLS, COLM_EMPLS);
            AddGridColumn(ref GridColumns, COLM_EMPLACTV, COLM_EMPLACTV);

            AddGridColumn(ref GridColumns, COLM_TASK, COLM_TASK);
            AddGridColumn(ref GridColumns, COLM_SUBPROJ, COLM_SUBPROJ);

            AddGridColumn(ref GridColumns, COLM_TIMER, COLM_TIMER);

            AddGridColumn(ref GridColumns, COLM_HOURS, COLM_HOURS);
            AddGridColumn(ref GridColumns, COLM_COST, COLM_COST);

            AddGridColumn(ref GridColumns, COLM_PERC, COLM_PERC);
            AddGridColumn(ref GridColumns, COLM_PSTT, COLM_PSTT);
            
            AddGridColumn(ref GridColumns, COLM_DEPT, COLM_DEPT);
            AddGridColumn(ref GridColumns, COLM_STATUS, COLM_STATUS);
            AddGridColumn(ref GridColumns, COLM_CLIENT, COLM_CLIENT);

            AddGridColumn(ref GridColumns, COLM_LAST, COLM_LAST);
            AddGridColumn(ref GridColumns, COLM_DUE, COLM_DUE);

            AddGridColumn(ref GridColumns, COLM_DUR, COLM_DUR);
            AddGridColumn(ref GridColumns, COLM_ACTV, COLM_ACTV);

            AddGridColumn(ref GridColumns, COLM_TODY, COLM_TODY);
            AddGridColumn(ref GridColumns, COLM_WEEK, COLM_WEEK);
            AddGridColumn(ref GridColumns, COLM_LEVEL, COLM_LEVEL);

            AddGridColumn(ref GridColumns, COLM_ASSYLINE, COLM_ASSYLINE);
            AddGridColumn(ref GridColumns, COLM_LOCATION, COLM_LOCATION);
            AddGridColumn(ref GridColumns, COLM_DEVICE, COLM_DEVICE);
            AddGridColumn(ref GridColumns, COLM_STARTDATE, COLM_STARTDATE);

            return GridColumns;
        }

        /// <summary>
        /// Picks columns by the nGroup field, so nGroup must already be set. Each header is looked
        /// up case-insensitively in AllGridColumns and skipped if absent, and an nGroup outside the
        /// listed cases gives an empty list.
        /// </summary>
        public virtual List<GridColumn> GetDefaultGridColumns(List<GridColumn> AllGridColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            List<GridColumn> GridColumns = new List<GridColumn>();
            switch (nGroup)
            {
                case WIP_GROUP.WIP_GROUP_PROJ:
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_LAST);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_HOURS);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_EMPL);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_TIMER);
                    break;

                case WIP_GROUP.WIP_GROUP_EMPL:
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_ACTV);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_LAST);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_TODY);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_WEEK);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_TIMER);
                    break;

                case WIP_GROUP.WIP_GROUP_EMPR:
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_LAST);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_ACTV);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_TIMER);
                    break;

                case WIP_GROUP.WIP_GROUP_TOPJ:
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_DUE);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_DUR);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_HOURS);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_PERC);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_STATUS);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_TIMER);
                    break;

                case WIP_GROUP.WIP_GROUP_ASSY:
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_JOB);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_LAST);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_TIMER);
                    break;
                case WIP_GROUP.WIP_GROUP_SOON:
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_NAME);
                    FindAndAddGridColumnByHeader(AllGridColumns, GridColumns, COLM_STARTDATE);
                    break;
            }
            return GridColumns;
        }

        /// <summary>
        /// Appends the new column and returns it, so callers can adjust it further; the SQL, total
        /// type and alignment default to "", TOTAL_NONE and 0.
        /// </summary>
        public virtual GridColumn AddGridColumn(ref List<GridColumn> GridColumns, string sDbColumn, string sHeader, string sDbSql = "", GridColumn.GRID_TOTAL TotalType= GridColumn.GRID_TOTAL.TOTAL_NONE, int HAlign=0)
        {
            GridColumn GridColumn = new GridColumn(GlobalVars);
            GridColumn.sDbColumn = sDbColumn;
            GridColumn.sHeader = sHeader;
            GridColumn.sDbSql = sDbSql;
            GridColumn.TotalType = TotalType;
            GridColumn.HAlign= HAlign;

            GridColumns.Add(GridColumn);
            return GridColumn;
        }

        /// <summary>
        /// Case-insensitive match on the db column name; the first match wins, and null means no
        /// column matched.
        /// </summary>
        public GridColumn FindGridColumnByDbName(List<GridColumn> AllGridColumns, string sDbColumn)
        {
            foreach (GridColumn GridColumn in AllGridColumns)
            {
                if (string.Compare(sDbColumn, GridColumn.sDbColumn, true) == 0)
                    return GridColumn;
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive match on the header text; the first match wins, and null means no
        /// column matched.
        /// </summary>
        public GridColumn FindGridColumnByHeader(List<GridColumn> AllGridColumns, string sHeader)
        {
            foreach (GridColumn GridColumn in AllGridColumns)
            {
                if (string.Compare(sHeader, GridColumn.sHeader, true) == 0)
                    return GridColumn;
            }
            return null;
        }

        /// <summary>
        /// For "SCPT~name", the prefix is stripped to find the script, e.g. "SCPT~Margin" looks up
        /// script "Margin". A new column titled with the script's name is created rather than taken
        /// from the catalogue, and an unknown script adds nothing. Other names are looked up
        /// case-insensitively in AllGridColumns and skipped when absent.
        /// </summary>
        public void FindAndAddGridColumnByDbColumn(List<GridColumn> AllGridColumns, List<GridColumn> GridColumns, string sDbColumn)
        {
            if (sDbColumn.StartsWith("SCPT~"))
            {
                string sName = sDbColumn.Remove(0, "SCPT~".Length);
                ScriptSet ScriptSet = new BaseDataSet(GlobalVars).GetScriptSet(sName, true);
                if (ScriptSet == null)
                    return;

                GridColumn GC = new GridColumn(GlobalVars);
                GC.sHeader = ScriptSet.GetName();
                GC.sDbColumn = sDbColumn;
                GridColumns.Add(GC);
            }
            else
            {
                GridColumn GridColumn = FindGridColumnByDbName(AllGridColumns, sDbColumn);
                if (GridColumn != null)
                    GridColumns.Add(GridColumn);
            }
        }

        /// <summary>
        /// A header not found in the catalogue is skipped without error, so a default list never
        /// gains a null entry.
        /// </summary>
        public void FindAndAddGridColumnByHeader(List<GridColumn> AllGridColumns, List<GridColumn> GridColumns, string sHeader)
        {
            GridColumn GridColumn = FindGridColumnByHeader(AllGridColumns, sHeader);
            if (GridColumn != null)
                GridColumns.Add(GridColumn);
        }
        #endregion GridColumns

        #region ColumnContextMenu

        /// <summary>
        /// Builds the header context menu: an Insert Column submenu with one entry per catalogue
        /// column, a Hide Column entry, a separator and Revert To Default Columns. The insert and
        /// hide entries carry the clicked column index and a db column name as name/value pairs in
        /// their parameters.
        /// </summary>
        public virtual List<MenuCmdItem> GetColumnHeaderMenuCmdItems(WipGridDisplayOptions DisplayOptions, string sDbColumn, int idxColumn, AppContext AppContext = null)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();

            // The incoming name is converted from tagged text, the form BuildTableFromWipItems
            // writes, back to a db column name before it goes into the hide parameters.
            sDbColumn = BaseDataSet.ConvertTaggedTextToDbColumn(sDbColumn);

            if (DisplayOptions == null)
                DisplayOptions = new WipGridDisplayOptions(GlobalVars);

            // Columns are initialised here when absent, so the menu can be built before any table
            // exists; the defaults then follow the current nGroup.
            if (DisplayOptions.Columns == null || DisplayOptions.Columns.AllGridColumns == null || DisplayOptions.Columns.AllGridColumns.Count == 0)
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);

            MenuCmdItem InsertColumn = new MenuCmdItem("Insert Column");
            MenuCmdItem HideColumn = new MenuCmdItem("Hide Column", "", idxColumn, "HideGridColumn");
            HideColumn.PerformMenuActionParameters = new object[] { "ColumnIdx", idxColumn, "DbColumn", sDbColumn };
            MenuCmdItem DefaultColumns = new MenuCmdItem("Revert To Default Columns", "", (BaseDataSet)null, "DefaultGridColumns");

            for (int i = 0; i < DisplayOptions.Columns.AllGridColumns.Count; i++)
            {
                GridColumn GridColumn = DisplayOptions.Columns.AllGridColumns[i];

                MenuCmdItem GridColumnCmd = new MenuCmdItem(GridColumn.sHeader, Images.GRID, GridColumn.sDbColumn, "InsertGridColumn");
                GridColumnCmd.PerformMenuActionParameters = new object[] { "ColumnIdx", idxColumn, "DbColumn", GridColumn.sDbColumn };
                InsertColumn.Items.Add(GridColumnCmd);
            }

            // The shared BaseDataSet helper adds script columns to the Insert submenu, after the
            // built-in entries.
            new BaseDataSet(GlobalVars).CheckAddInsertColumnScripts(InsertColumn, idxColumn);

            MenuCmdItems.Add(InsertColumn);
            MenuCmdItems.Add(HideColumn);
            MenuCmdItems.Add(new MenuCmdItem("-"));
            MenuCmdItems.Add(DefaultColumns);

            return MenuCmdItems;
        }
        #endregion ColumnContextMenu

        /// <summary>
        /// Returns the GridColumn stored on a column by BuildTableFromWipItems, or null when the
        /// column is null or carries none.
        /// </summary>
        public static GridColumn GetDataTableGridColumn(DataColumn DataColumn)
        {
            if (DataColumn == null) return null;

            GridColumn GridColumn = (GridColumn)GetDataColumnExtendedProperty(DataColumn, "GridColumn");
            return GridColumn;
        }

        /// <summary>
        /// Reads one extended property; a null column, an empty collection or an absent key all
        /// give null.
        /// </summary>
        public static object GetDataColumnExtendedProperty(DataColumn DataColumn, string sKey)
        {
            if (DataColumn == null) return null;
            if (DataColumn.ExtendedProperties == null || DataColumn.ExtendedProperties.Count == 0) return null;
            if (DataColumn.ExtendedProperties[sKey] == null) return null;

            object Object = DataColumn.ExtendedProperties[sKey];
            return Object;
        }

        /// <summary>
        /// Maps a grouping to its title; values outside the enum fall back to the PROJ title.
        /// </summary>
        public static string GetGroupName(WIP_GROUP nGroupType)
        {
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
                default:
                    return WIP_GROUP_PROJ;
            }
        }

        /// <summary>
        /// Returns the WipItem held in the hidden COL_OBJECT cell. The result is null when the row
        /// is detached, the table has no such column, or the cell holds something else such as
        /// DBNull.
        /// </summary>
        public static WipItem GetWipItemFromRow(DataRow Row)
        {
            if (Row == null) return null;
            if (Row.Table == null) return null;

            WipItem WipItem = null;
            DataTable dTable = Row.Table;
            if (dTable.Columns[BaseDataSet.COL_OBJECT] != null)
            {
                if (Row[BaseDataSet.COL_OBJECT] is WipItem)
                    WipItem = (WipItem)Row[BaseDataSet.COL_OBJECT];
            }

            if (WipItem != null)
                return WipItem;

            return null;
        }

        /// <summary>
        /// Upcoming-jobs build: queries projects by start date and makes one plain item per project
        /// in StartDate order, then writes the table directly. No Calc or sorting runs on this
        /// path. The table is still built when no project matches, giving headers with no rows.
        /// </summary>
        public void CreateWipItemsForUpcomingJobs()
        {
            WipItems.Clear();

            ProjectSet pSet = new ProjectSet(GlobalVars);

            List<string> AdditionalTables = new List<string> { };
            string sFromClause = "FROM Projects";
            sSqlResults = "SELECT *\r\n" + sFromClause + "  WHERE_CLAUSE\r\nORDER BY\r\n    Projects.StartDate";

            string sWhere = "";
            // A "Date range" filter applies to Projects.StartDate; only when it yields no
            // condition are the dates checked for a default.
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Date range"), "Projects.StartDate", ref sWhere);

            if (string.IsNullOrEmpty(sWhere))
            {
                DateTime dtStart;
                DateTime dtEnd;
                DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "Projects.StartDate", out dtStart, out dtEnd);

                // With no usable dates, the window runs from today up to
                // Globals.NextWeek(DisplayOptions.WeekStart), with the upper bound exclusive.
                if (dtStart.Year < 1970 && dtEnd.Year < 1970)
                {
                    sWhere += "Projects.StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.GetToday(), true);
                    sWhere += " AND ";
                    sWhere += "Projects.StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.NextWeek(DisplayOptions.WeekStart), true);
                }
            }

            sSqlResults = sSqlResults.Replace("WHERE_CLAUSE", "\r\nWHERE\r\n    " + sWhere);
            // QuerySql returns the record count; a count of zero goes straight to an empty table.
            int nRecords = pSet.QuerySql(sSqlResults);
            if (nRecords == 0)
            {
                BuildTableFromWipItems();
                return;
            }

            // Rows are read from the table named by pSet.sDbTable; a missing table also ends in an
            // empty grid.
            DataTable dTable = pSet.Tables[pSet.sDbTable];
            if (dTable == null || dTable.Rows == null)
            {
                BuildTableFromWipItems();
                return;
            }

            foreach (DataRow ProjectRow in dTable.Rows)
            {
                string sText = ProjectRow[COLM_NAME].ToString();
                string sGuid = ProjectRow["GUID"].ToString();
                string sStartDate = ProjectRow["StartDate"].ToString();

                // Each project is looked up again through GetProjectSet, and projects that do not
                // resolve are skipped. The resolved set becomes the item's ValueObject.
                ProjectSet ProjSet = new BaseDataSet(GlobalVars).GetProjectSet(sGuid, false);
                if (ProjSet == null) continue;

                WipItem NewItem = new WipItem(this);
                WipItems.Add(NewItem);
                NewItem.WipData = this;
                NewItem.ValueObject = ProjSet;
                NewItem.sGuid = sGuid;
                NewItem.sName = sText;
                // The group value stays empty because this path never looks items up by key; each
                // project keeps its own row.
                NewItem.sGroupFieldValue = "";
                NewItem.sImageName = Images.RECORD_PROJECT_ENABLED;
            }

            //Finally build the table
            BuildTableFromWipItems();
        }

        /// <summary>
        /// Accepts a member name such as "WIP_GROUP_EMPL" (matched case-sensitively) or a numeric
        /// string. When parsing fails, Enum.TryParse leaves the default member, WIP_GROUP_PROJ,
        /// which is what is returned.
        /// </summary>
        public static WIP_GROUP StringToWipGroup(string sGroup)
        {
            try
            {
                WIP_GROUP wipGroup = WIP_GROUP.WIP_GROUP_PROJ;
                Enum.TryParse(sGroup, out wipGroup);
                return wipGroup;
            }
            catch (Exception ex)
            {
                string exMsg = ex.Message;
                return WIP_GROUP.WIP_GROUP_PROJ;
            }
        }
    }
}
