#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using cysafen;

namespace radata
{
	/// <summary>
	/// Turns planned task hours and time off into per-period totals for one user or group, and
	/// drives the chart, grid, alert, per-user, slot-finding and leveling outputs. One instance
	/// holds the state of one query; the helper methods spin up separate worker instances for their
	/// windows.
	/// </summary>
	public class RaData
	{
		/// <summary>
		/// Capacity given to the "Before" and "After" periods so that they always look like they
		/// have room; views that show capacity test for this value to treat those periods as having
		/// none.
		/// </summary>
		private const int MAX_NOMINAL = 1000000;
		private const string COLM_PERIOD = "Period";
		private const string COLM_ALLOCHRS = "Allocated Hours";
		private const string COLM_BARCOLOR = "Bar color";
		private const string COLM_BARTASKS = "Bar tasks";
		private const string COLM_TOOLTIP = "ToolTip";
		private const string COLM_TIMEPERIODOBJ = "TimePeriodObj";
		public const string COLM_CLIPPED = "Clipped";
		/// <summary>
		/// The axis is only capped when a before or after bar is more than this many times the
		/// largest regular bar.
		/// </summary>
		private const double AXISCAP_OUTLIER_RATIO = 2;
		/// <summary>
		/// The capped axis leaves 15% room above the largest regular bar.
		/// </summary>
		private const double AXISCAP_HEADROOM = 1.15;
		/// <summary>
		/// Below one hour in the regular bars, the axis is never capped.
		/// </summary>
		private const double AXISCAP_MIN_NORMAL = 1;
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
		/// <summary>
		/// Upper limit on rows in one page of per-user periods; it also doubles as the day limit of
		/// a week-granularity window in ValidateWindow.
		/// </summary>
		public const int MaxRows = 400;
		/// <summary>
		/// Most tasks one leveling proposal may move.
		/// </summary>
		public const int MaxRowsPerProposal = 200;
		/// <summary>
		/// Furthest, in calendar days, a task's start is shifted either way while leveling.
		/// </summary>
		private const int MaxShiftDays = 60;

		public GlobalVars GlobalVars = null;
		public SHOWUSERS nShowUsers = SHOWUSERS.USERLIST;
		public string sSelectedUserId = "";
		public ArrayList SelectedProjectIds = new ArrayList ();
		/// <summary>
		/// QueryStart and QueryEnd take their values when the object is built, so a long-lived
		/// instance keeps an old window unless the caller sets them.
		/// </summary>
		public DateTime QueryStart = DateTime.Now;
		public DateTime QueryEnd = DateTime.Now.AddDays (90);
		public TIMEPERIOD nTimePeriod = TIMEPERIOD.MONTH;
		public VIEWTYPE nViewType = VIEWTYPE.RESALLOCBAR;
		public bool bIncludeBeforeValue = true;
		public bool bIncludeAfterValue = true;
		public bool bShareUnassigned = true;
		public bool bFlatCapacity = false;
		/// <summary>
		/// Every task set whose dates, hours or assignees come from the what-if; looked up by task
		/// id before the database copy, so the what-if wins.
		/// </summary>
		internal List<ProjectTaskSet> WhatIfTasks = new List<ProjectTaskSet> ();
		/// <summary>
		/// What-if edits keyed by task id; null or empty means the query reads the database as it
		/// is.
		/// </summary>
		internal Dictionary<string, RaTaskDates> TaskDateOverride = null;
		public bool bAllAssignedTasks = false;
		public DataTable TableResults = new DataTable ();
		public string sRecordIds = "";
		public string SeriesName = "";
		public string XValueMember = "";
		public string YValueMembers = "";
		public string BarColorColm = "";
		public string BarTasksColm = "";
		public string TimePeriodColm = "";
		public string ToolTipColm = "";
		public double AxisMax = 0;
		public DataGridViewAttributes dgva = new DataGridViewAttributes ();
		public ArrayList FrozenColumns = new ArrayList ();
		public ArrayList FrozenRows = new ArrayList ();
		public ArrayList RightAlignedColumns = new ArrayList ();
		public ArrayList SplitterColumns = new ArrayList ();
		public ArrayList SplitterRows = new ArrayList ();
		public ArrayList EllipsisColumns = new ArrayList ();
		public ArrayList WideRows = new ArrayList ();
		public ArrayList ToolTips = new ArrayList ();
		public Dictionary<string, long> ShadedRows = new Dictionary<string, long> ();
		public Dictionary<string, long> ShadedCells = new Dictionary<string, long> ();
		public Dictionary<long, long> RowHierarchy = new Dictionary<long, long> ();
		public string sHierarchyColumn = "";
		public DayOfWeek iWS = DayOfWeek.Monday;
		/// <summary>
		/// Holds TimePeriod objects in date order; once built, the "Before" period, if wanted, sits
		/// first and the "After" period last.
		/// </summary>
		private ArrayList TimePeriods = new ArrayList ();
		private List<string> SelectedUserIds = new List<string> ();
		private ProjectTaskSet ProjectTaskSet = null;
		private List<ProjectTaskSet> TimeOffTasks = null;
		private bool bSelectedUserIsGroup = false;
		/// <summary>
		/// Never below 1, so it can be used as a divisor.
		/// </summary>
		private int iSelectedUsers = 1;
		/// <summary>
		/// Never below 1 after BuildUserList, for the same reason.
		/// </summary>
		private int iUsersInGroup = 1;
		/// <summary>
		/// Flat default working day, used wherever a user has no calendar.
		/// </summary>
		private int iHoursPerDay = 8;
		private int iBars = 0;
		private int nFirstTimePeriodCol = 0;
		/// <summary>
		/// Hours each user is scheduled per day, indexed by days since CalendarStart; null means
		/// every capacity question falls back to the flat Monday-Friday rule.
		/// </summary>
		private Dictionary<string, double[]> UserDayHours = null;
		private DateTime CalendarStart = DateTime.MinValue;
		private int nCalendarDays = 0;
		/// <summary>
		/// Keyed by a period's start and end ticks; only valid for the calendars of the current
		/// query.
		/// </summary>
		private Dictionary<string, List<string>> WorkingUsersCache = new Dictionary<string, List<string>> ();
		/// <summary>
		/// Set as a side effect of CapacityFor, so it must be read straight after that call for the
		/// same user.
		/// </summary>
		private string LastCapacitySource = "default";

		public static string sSQLConnect = "";
		public static bool IncludeUnassignedByDefault = true;
		/// <summary>
		/// Replaceable sink for the shadow comparison messages; the default writes to the trace
		/// listeners, which the TRACE define at the top keeps compiled in.
		/// </summary>
		public static Action<string> LogAction = sText => Trace.WriteLine (sText);
		/// <summary>
		/// Percent of calls that run the shadow comparison; 0 turns it off and 100 or more runs it
		/// every time.
		/// </summary>
		public static int ShadowSamplePercent = 100;
		/// <summary>
		/// Shared across threads, so every draw takes a lock on it.
		/// </summary>
		private static readonly Random ShadowRandom = new Random ();

		// Region: Access from outside this DLL

		public RaData (GlobalVars gv)
		{
			GlobalVars = gv;
		}

		/// <summary>
		/// Fresh task sets for each query, so a second Query on the same object does not add to the
		/// first one's tasks.
		/// </summary>
		public void SetupRecordSets ()
		{
			ProjectTaskSet = new ProjectTaskSet (GlobalVars);
			TimeOffTasks = new List<ProjectTaskSet> ();
			WhatIfTasks = new List<ProjectTaskSet> ();
		}

		/// <summary>
		/// Runs the whole pipeline in order; each step relies on the state left by the one before,
		/// so the order can't change. Returns the same table that stays on TableResults.
		/// </summary>
		public DataTable Query ()
		{
			// start a stopwatch
			Stopwatch stopWatch = new Stopwatch();
			stopWatch.Start ();
			TimeSpan ts1 = stopWatch.Elapsed;

			// set up the DataSet and any other local vars
			sRecordIds = "";
			// Clears the record id list before a new query appends to it.
			SetupRecordSets ();
			
			// Checks some of the values used to query for data
			CheckValues ();

			// reads the global settings the queries need
			FillRecordSets ();

			// builds the user list
			BuildUserList ();

			// Fills the project task set and time off tasks
			ReadAllTasks ();

			// builds the list of time periods
			BuildTimePeriods ();

			// assigns the tasks to the time periods
			FillTimePeriods ();

			// builds the table of results
			BuildTableResults ();

			// compute the elapsed time
			TimeSpan ts2 = stopWatch.Elapsed;
			// The elapsed time is worked out but not passed on.
			TimeSpan ts3 = ts2 - ts1;

			// finish with timer for this object
			stopWatch.Stop ();

			return TableResults;
		}

		/// <summary>
		/// Name of the view as shown to users; unknown values fall back to the allocation chart
		/// name.
		/// </summary>
		public static string GetViewName (VIEWTYPE nViewType)
		{
			switch (nViewType) {
			case VIEWTYPE.RESALLOCBAR:
				return "Resource Allocation";
			case VIEWTYPE.TASKGRID:
				return "RA Task Grid";
			case VIEWTYPE.USERGRID:
				return "RA Resource Grid";
			case VIEWTYPE.AVAILBAR:
				return "Employee Availability";
			case VIEWTYPE.RESREQBAR:
				return "Resource Requirements";
			case VIEWTYPE.RESREQGRID:
				return "RA Requirements Grid";
			case VIEWTYPE.ALERTSGRID:
				return "Resource Alerts";
			default:
				return "Resource Allocation";
			}
		}

		/// <summary>
		/// Only the three bar views count as charts; every other value, NONE included, counts as a
		/// grid.
		/// </summary>
		public static bool IsChart (VIEWTYPE nView)
		{
			return nView == VIEWTYPE.RESALLOCBAR || nView == VIEWTYPE.AVAILBAR || nView == VIEWTYPE.RESREQBAR;
		}

		public static bool IsGrid (VIEWTYPE nView)
		{
			return !IsChart (nView);
		}

		/// <summary>
		/// Stores one allocation record per regular visible period for the selected user. Before
		/// and after periods are skipped because their dates and capacity are placeholders. An
		/// existing record for the same dates, user, project and value type is updated rather than
		/// duplicated.
		/// </summary>
		public void WriteQueryResultsToDb ()
		{
			VersionSet SetVersion = new VersionSet (GlobalVars);
			SetVersion.CheckLatestVersionGreaterThan (15.02);

			// Only value type 0 and an empty project id are ever written here, so the stored rows
			// are whole-user totals.
			int nValueType = 0; 			// actual value
			string sProjectId = "";		// no project

			// check each time period
			int nPeriods = TimePeriods.Count;
			for (int nTimePeriod = 0; nTimePeriod < nPeriods; nTimePeriod++) {
				TimePeriod Period = (TimePeriod)TimePeriods [nTimePeriod];
				if (Period.bVisible == false || Period.bBefore == true || Period.bAfter == true)
					continue;
				ResAllocationSet RSet = new ResAllocationSet (GlobalVars);

				// check for existing record to update
				int nQuery = RSet.QueryByValues (Period.StartDate, Period.EndDate, sSelectedUserId, sProjectId, nValueType);
				if (nQuery == 0) {
					// no record found; create a new one
					RSet.CreateRecord ();
				}

				// now that it exists, fill it; update or insert
				RSet.SetValue ("PeriodStart", Period.StartDate.ToShortDateString ());
				RSet.SetValue ("PeriodEnd", Period.EndDate.ToShortDateString ());
				RSet.SetValue ("PeriodLabel", Period.sLabel);
				RSet.SetValue ("UserID", sSelectedUserId);
				RSet.SetValue ("ProjectID", sProjectId);
				RSet.SetValue ("ValueType", (long)nValueType);
				RSet.SetValue ("ActualValue", Period.dTotalValue);
				RSet.SetValue ("NominalValue", Period.dNominalValue);
				RSet.SetValue ("NominalValuePerUser", Period.dNominalPerUser);
				RSet.Update ();
			}
		}

		/// <summary>
		/// Writes the same regular periods as WriteQueryResultsToDb to a CSV file under the user's
		/// documents folder. The file name holds the user name and the day count, so a second run
		/// with the same values overwrites the first.
		/// </summary>
		public void WriteQueryResultsToFile (int nDays)
		{
			// Used when no user is selected, which puts all such runs in one file.
			string sUserName = "Unknown";
			if (!String.IsNullOrEmpty (sSelectedUserId)) {
				UserSet UsrSet = new UserSet (GlobalVars);
				sUserName = UsrSet.GetUserName (sSelectedUserId);
			}
			string sDocPath = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
			sDocPath = Path.Combine (sDocPath, "FenmeNex");
			// Directory.CreateDirectory does nothing when the folder exists, so this is safe to
			// repeat.
			Directory.CreateDirectory (sDocPath);
			sDocPath = Path.Combine (sDocPath, "Resource Allocation");
			Directory.CreateDirectory (sDocPath);
			sDocPath = Path.Combine (sDocPath, sUserName + " - " + nDays.ToString () + " days.csv");

			string sContent = "Start,End,Hours,Nominal,NominalPerUser\r\n";

			// check each time period
			int nPeriods = TimePeriods.Count;
			for (int nTimePeriod = 0; nTimePeriod < nPeriods; nTimePeriod++) {
				TimePeriod Period = (TimePeriod)TimePeriods [nTimePeriod];
				if (Period.bVisible == false || Period.bBefore == true || Period.bAfter == true)
					continue;
				// Dates use the current culture's short format and the numbers its default format,
				// so the file reads differently from one locale to another.
				sContent += Period.StartDate.ToShortDateString () + ",";
				sContent += Period.EndDate.ToShortDateString () + ",";
				sContent += Period.dTotalValue.ToString () + ",";
				sContent += Period.dNominalValue.ToString () + ",";
				sContent += Period.dNominalPerUser.ToString () + "\r\n";
			}
			File.WriteAllText (sDocPath, sContent);
		}

		// Region: Access from inside this class
		private void CheckValues ()
		{
		}

		/// <summary>
		/// Weeks snap to the global week start day read here, so this has to run before
		/// BuildTimePeriods.
		/// </summary>
		private void FillRecordSets ()
		{
			// get global week start day
			UserSet GlobalUserSet = (new BaseDataSet (GlobalVars)).GetGlobalUserSet (false);
			iWS = GlobalUserSet.GetWeekStart ();
		}

		/// <summary>
		/// Fills SelectedUserIds with the user, or with every member of the selected group. The
		/// selected id falls back to the logged-in user, then to the top-level group. Throws when
		/// none can be found or the id matches no user record.
		/// </summary>
		private void BuildUserList ()
		{
			// create the lists of non-record data
			SelectedUserIds = new List<string> ();

			// make sure something has been requested
			if (nShowUsers == SHOWUSERS.NONE)
				throw new ArgumentException ("nShowUsers must represent the type of user list, such as USERLIST. Set RaData.nShowUsers to a valid enumerations before calling Query()");

			if (String.IsNullOrEmpty (sSelectedUserId)) {
				if (GlobalVars.UserLogin != null)
					sSelectedUserId = GlobalVars.UserLogin.sUserId;
				if (String.IsNullOrEmpty (sSelectedUserId)) {
					// try to search for the top group
					UserSet SearchUserSet = new UserSet (GlobalVars);
					sSelectedUserId = SearchUserSet.QueryTopLevelGroup ();
				}
			}
			if (String.IsNullOrEmpty (sSelectedUserId))
				throw new ArgumentException ("sSelectedUserId must contain a valid user guid.  Set RaData.sSelectedUserId to a valid user guid before calling Query()");

			// see if sSelectedUserId is a user or a group
			UserSet GlobalUserSet = new UserSet (GlobalVars);
			int iResults = GlobalUserSet.QueryById (sSelectedUserId);
			if (iResults != 1)
				throw new ArgumentException ("UserSet.QueryById(sSelectedUserId) does not return a record");
			bSelectedUserIsGroup = Globals.StringToBool (GlobalUserSet.GetValue ("Workgroup"));
			// A single user is the only entry; for a group, the group's own id is left out of the
			// list.
			if (bSelectedUserIsGroup == false)
				SelectedUserIds.Add (sSelectedUserId);
			else {
				// this call explicitly excludes the group from the list
				GlobalUserSet = (new BaseDataSet (GlobalVars)).GetGlobalUserSet (false);
				GlobalUserSet.GetClanUsers (sSelectedUserId, SelectedUserIds, false, false);
			}

			// get the number of users in the user list
			iUsersInGroup = SelectedUserIds.Count;

			// fix it for use later
			iUsersInGroup = Math.Max (iUsersInGroup, 1);
			// iSelectedUsers and iUsersInGroup start equal; both are at least 1 even for an empty
			// group.
			iSelectedUsers = iUsersInGroup;
		}

		/// <summary>
		/// The alerts grid works from stored allocation records, so it reads no tasks.
		/// </summary>
		private void ReadAllTasks ()
		{
			// the grid doesn't need the following, so quit if for grid
			if (nViewType == VIEWTYPE.ALERTSGRID)
				return;

			// read actual tasks
			ReadProjectTasks ();

			// read time off as tasks
			ReadTimeOffTasks ();

			// read percentage tasks
			ReadProjectPercTasks ();
		}

		/// <summary>
		/// Reads the tasks the view covers into ProjectTaskSet. The read starts 30 days before
		/// QueryStart, so tasks that started shortly before the window still count. A group or a
		/// project filter reads per project, or per user in the skill and role lists. A single user
		/// with no filter reads project by project over the projects available to that user.
		/// bAllAssignedTasks instead reads all the user's tasks in one query.
		/// </summary>
		private void ReadProjectTasks ()
		{
			ProjectTaskSet = new ProjectTaskSet (GlobalVars);

			// start this far back so we can inspect as-of and more-than-30-ago tasks
			DateTime WindowStart = QueryStart.AddDays (-30);
			// Only used to decide whether to merge.
			int nResults;

			// For a group under USERLIST, the reads below use the group's id, not each member's.
			if (bSelectedUserIsGroup || SelectedProjectIds.Count > 0) {
				if (nShowUsers == RaData.SHOWUSERS.USERLIST) {
					// loop through the project guid's and do one select per project
					if (SelectedProjectIds.Count > 0) {
						for (int i = 0; i < SelectedProjectIds.Count; i++) {
							string sSelectedProjectId = (string)SelectedProjectIds [i];

							// get assignments for this user - full range
							ProjectTaskSet TempProjectTaskSet = new ProjectTaskSet (GlobalVars);
							nResults = TempProjectTaskSet.QueryByValues (sSelectedUserId, sSelectedProjectId, "", 
								WindowStart, QueryEnd, false, true, "", false);
							// one or more may not have results, so don't use one to tell all
							if (nResults > 0)
								ProjectTaskSet.Merge (TempProjectTaskSet);
						}
					} else {
						// get assignments for this user - full range
						nResults = ProjectTaskSet.QueryByValues (sSelectedUserId, "", "", 
							WindowStart, QueryEnd, false, true, "", false);
					}
				} else if (nShowUsers == RaData.SHOWUSERS.SKILLIST) {
					// get assignments for every user in the list - full range
					for (int i = 0; i < SelectedUserIds.Count; i++) {
						string sSelectedUserId = SelectedUserIds [i];
						// loop through the project guid's and do one select per project
						if (SelectedProjectIds.Count > 0) {
							for (int j = 0; j < SelectedProjectIds.Count; j++) {
								string sSelectedProjectId = (string)SelectedProjectIds [j];

								// get assignments for this user - full range
								ProjectTaskSet TempProjectTaskSet = new ProjectTaskSet (GlobalVars);
								nResults = TempProjectTaskSet.QueryByValues (sSelectedUserId, sSelectedProjectId, "", 
									WindowStart, QueryEnd, false, true, "", false);
								// one or more may not have results, so don't use one to tell all
								if (nResults > 0)
									ProjectTaskSet.Merge (TempProjectTaskSet);
							}
						} else {
							// get assignments for this user - full range
							nResults = ProjectTaskSet.QueryByValues (sSelectedUserId, "", "", 
								WindowStart, QueryEnd, false, true, "", false);
						}
					}
				} else if (nShowUsers == RaData.SHOWUSERS.ROLELIST) {
					// get assignments for every user in the list - full range
					for (int i = 0; i < SelectedUserIds.Count; i++) {
						string sSelectedUserId = SelectedUserIds [i];
						// loop through the project guid's and do one select per project
						if (SelectedProjectIds.Count > 0) {
							for (int j = 0; j < SelectedProjectIds.Count; j++) {
								string sSelectedProjectId = (string)SelectedProjectIds [j];

								// get assignments for this user - full range
								ProjectTaskSet TempProjectTaskSet = new ProjectTaskSet (GlobalVars);
								nResults = TempProjectTaskSet.QueryByValues (sSelectedUserId, sSelectedProjectId, "", 
									WindowStart, QueryEnd, false, true, "", false);
								// one or more may not have results, so don't use one to tell all
								if (nResults > 0)
									ProjectTaskSet.Merge (TempProjectTaskSet);
							}
						} else {
							// get assignments for this user - full range
							nResults = ProjectTaskSet.QueryByValues (sSelectedUserId, "", "", 
								WindowStart, QueryEnd, false, true, "", false);
						}
					}
				}
			} else {
				// requesting just one user who isn't a group
				// get assignments for this user - full range
				ArrayList ProjectGuids = new ArrayList ();
				// query global project set for projects owned by or available to this user
				ProjectSet GlobalProjectSet = (new BaseDataSet (GlobalVars)).GetGlobalProjectSet (false);
				GlobalProjectSet.GetProjectsAvailableToUser (sSelectedUserId, ProjectGuids);

				// query for all assigned tasks for each selected project -- could be zero projects
				int nNumSelProjGuids = ProjectGuids.Count;
				// Forcing zero sends the flow into the single unfiltered read below.
				if (bAllAssignedTasks)
					nNumSelProjGuids = 0;		// get all the user's tasks
				if (nNumSelProjGuids == 0) {
					// get assignments for this user - full range
					nResults = ProjectTaskSet.QueryByValues (sSelectedUserId, "", "", 
						WindowStart, QueryEnd, false, true, "", false);
				} else {
					for (int i = 0; i < nNumSelProjGuids; i++) {
						string sProjectGuid = (string)ProjectGuids [i];

						// get assignments for this user - full range
						ProjectTaskSet TempProjectTaskSet = new ProjectTaskSet (GlobalVars);
						nResults = TempProjectTaskSet.QueryByValues (sSelectedUserId, sProjectGuid, "", 
							WindowStart, QueryEnd, false, true, "", false);
						// one or more may not have results, so don't use one to tell all
						if (nResults > 0)
							ProjectTaskSet.Merge (TempProjectTaskSet);
					} // for loop
				}
			}

			// Merge in "what if" tasks with revised dates/hours/assignees, so the
			// capacity math runs as though the tasks were where the what-if puts them.
			ApplyTaskDateOverride (WindowStart);

			// Needs to run after every merge, including the what-if ones, so all columns get the
			// same names.
			CheckStripTableNameFromDataTable ();
			// let the DataSet know how many records we retrieved.
			int nRecords = ProjectTaskSet.GetNumRecords ();
		}

		// Merges what-if tasks into ProjectTaskSet and applies revised dates/hours/assignees.
		// Tasks whose revised start date falls outside the query window are dropped.
		private void ApplyTaskDateOverride (DateTime WindowStart)
		{
			// Adds the what-if tasks to ProjectTaskSet and lays their changes over rows already
			// read. Pass 1 pulls in tasks the selected user already has in projects not read yet.
			// Pass 2 pulls in tasks the what-if gives to selected users, even when those users are
			// not on them today. Pass 3 overlays dates, hours and assignees and drops rows the
			// what-if moves out of the window or away from every selected user. Pass 4 adds
			// brand-new tasks. Each pass adds ids to Have, so no task gets merged twice.
			if (TaskDateOverride == null || TaskDateOverride.Count == 0)
				return;
			// A missing date counts as inside, so an edit that leaves the start alone is never
			// dropped on date grounds. The window is WindowStart (QueryStart less 30 days) up to,
			// but not including, QueryEnd.
			Func<DateTime?, bool> InWindow = d => !d.HasValue || (d.Value >= WindowStart && d.Value < QueryEnd);

			DataTable Existing = (ProjectTaskSet.Tables != null && ProjectTaskSet.Tables.Contains ("ProjectTasks"))
				? ProjectTaskSet.Tables ["ProjectTasks"] : null;
			HashSet<string> Have = new HashSet<string> (StringComparer.OrdinalIgnoreCase);
			if (Existing != null)
				foreach (DataRow Row in Existing.Rows)
					Have.Add (Row ["GUID"].ToString ());

			// Pass 1: what-if tasks of the selected user in projects not read yet.
			// The user's project list is computed once, on demand.
			ArrayList ProjectIdsForUser = null;
			// Projects holding edited tasks that exist in the database, are not loaded yet, and
			// start inside the window; each project is queried only once.
			foreach (string sSourceProjectId in TaskDateOverride.Where (kv => !kv.Value.IsNew
				&& kv.Value.ProjectId.Length > 0 && !Have.Contains (kv.Key) && InWindow (kv.Value.Start)).Select (kv => kv.Value.ProjectId).Distinct (StringComparer.OrdinalIgnoreCase).ToList ()) {
				// With a project filter, projects outside it are never added.
				if (SelectedProjectIds.Count > 0 && SelectedProjectIds.IndexOf (sSourceProjectId) < 0)
					continue;
				// a single user read by project only sees the projects available to the user
				if (!bAllAssignedTasks && !bSelectedUserIsGroup && SelectedProjectIds.Count == 0)
				{
					if (ProjectIdsForUser == null)
					{
						ProjectIdsForUser = new ArrayList ();
						(new BaseDataSet (GlobalVars)).GetGlobalProjectSet (false).GetProjectsAvailableToUser (sSelectedUserId, ProjectIdsForUser);
					}
					// An empty list of available projects lets every project through.
					if (ProjectIdsForUser.Count > 0 && ProjectIdsForUser.IndexOf (sSourceProjectId) < 0)
						continue;
				}
				ProjectTaskSet OneProject = new ProjectTaskSet (GlobalVars);
				// The default dates read the user's tasks in the project over all time; the window
				// is enforced by the overlay in pass 3.
				if (OneProject.QueryByValues (sSelectedUserId, sSourceProjectId, "", default, default, false, true, "", false) == 0)
					continue;
				DataTable FromProject = OneProject.Tables ["ProjectTasks"];
				// A copy of the rows, so rows can be removed while walking them.
				foreach (DataRow Row1 in FromProject.Rows.Cast<DataRow> ().ToList ()) {
					string sId = Row1 ["GUID"].ToString ();
					RaTaskDates D;
					// Only tasks the what-if edits are kept, and never ones already read or ones
					// the what-if marks as new.
					if (Have.Contains (sId) || !TaskDateOverride.TryGetValue (sId, out D) || D.IsNew)
						FromProject.Rows.Remove (Row1);
				}
				if (FromProject.Rows.Count == 0)
					continue;
				foreach (DataRow Row2 in FromProject.Rows)
					Have.Add (Row2 ["GUID"].ToString ());
				ProjectTaskSet.Merge (OneProject);
			}

			// Pass 2: tasks the what-if assigns to the selected users (the user may not own them)
			Func<IEnumerable, bool> CoversSelectedIds = Ids => {
				UserSet GlobalUsers = (new BaseDataSet (GlobalVars)).GetGlobalUserSet (false);
				foreach (string sAssigneeId in Ids) {
					if (GlobalUsers.IsGroup (sAssigneeId)) {
						List<string> Members = new List<string> ();
						GlobalUsers.GetClanUsers (sAssigneeId, Members, false, false);
						if (Members.Any (m => SelectedUserIds.IndexOf (m) >= 0))
							return true;
					} else if (SelectedUserIds.IndexOf (sAssigneeId) >= 0)
						return true;
				}
				return false;
			};
			Func<RaTaskDates, bool> CoversSelectedUser = D2 => D2.NewAssigneeIds != null && CoversSelectedIds (D2.NewAssigneeIds);
			foreach (string sDestProjectId in TaskDateOverride.Where (kv => !kv.Value.IsNew
				&& kv.Value.ProjectId.Length > 0 && !Have.Contains (kv.Key) && InWindow (kv.Value.Start)
				&& CoversSelectedUser (kv.Value)).Select (kv => kv.Value.ProjectId).Distinct (StringComparer.OrdinalIgnoreCase).ToList ()) {
				if (SelectedProjectIds.Count > 0 && SelectedProjectIds.IndexOf (sDestProjectId) < 0)
					continue;
				ProjectTaskSet OneProject = new ProjectTaskSet (GlobalVars);
				// The empty user id reads every task in the project, because the task may have
				// nobody from this view on it yet.
				if (OneProject.QueryByValues ("", sDestProjectId, "", default, default, false, true, "", false) == 0)
					continue;
				DataTable FromProject = OneProject.Tables ["ProjectTasks"];
				foreach (DataRow Row in FromProject.Rows.Cast<DataRow> ().ToList ()) {
					string sId = Row ["GUID"].ToString ();
					bool bKeep = !Have.Contains (sId) && TaskDateOverride.TryGetValue (sId, out RaTaskDates D)
						&& !D.IsNew && D.ProjectId.Length > 0 && CoversSelectedUser (D);
					// a what-if that leaves the start date blank keeps the old one, which
					// must then fall inside the window
					if (bKeep) {
						// The out variable is not definitely assigned after the short-circuit
						// above, so it is read again here.
						D = TaskDateOverride [sId];
						if (!D.Start.HasValue && FromProject.Columns.Contains ("StartDate")) {
							string sOldStart = Row ["StartDate"].ToString ();
							if (sOldStart.Length > 0 && Globals.IsValidDate (sOldStart)) {
								DateTime OldStart = Globals.StringToDateTime (sOldStart);
								// Years of 1970 or earlier mark an unset date everywhere in this
								// class, so such dates are never checked against the window.
								if (OldStart.Year > 1970 && !InWindow (OldStart))
									bKeep = false;
							}
						}
					}
					if (!bKeep)
						FromProject.Rows.Remove (Row);
				}
				if (FromProject.Rows.Count == 0)
					continue;
				foreach (DataRow Row in FromProject.Rows)
					Have.Add (Row ["GUID"].ToString ());
				ProjectTaskSet.Merge (OneProject);
			}

			// Pass 3: overlay dates/hours/assignees on any matching rows
			Existing = (ProjectTaskSet.Tables != null && ProjectTaskSet.Tables.Contains ("ProjectTasks"))
				? ProjectTaskSet.Tables ["ProjectTasks"] : null;
			if (Existing != null) {
				foreach (DataRow Row in Existing.Rows.Cast<DataRow> ().ToList ()) {
					// New tasks are not in the database rows; pass 4 adds them.
					if (!TaskDateOverride.TryGetValue (Row ["GUID"].ToString (), out RaTaskDates D) || D.IsNew)
						continue;
					if (!InWindow (D.Start)) {
						// The what-if moves the task's start out of the window, so it no longer
						// counts here.
						Existing.Rows.Remove (Row);
						continue;
					}
					if (D.Start.HasValue && Existing.Columns.Contains ("StartDate"))
						Row ["StartDate"] = D.Start.Value;
					if (D.Finish.HasValue && Existing.Columns.Contains ("FinishDate"))
						Row ["FinishDate"] = D.Finish.Value;
					if (D.Due.HasValue && Existing.Columns.Contains ("DueDate"))
						Row ["DueDate"] = D.Due.Value;
					ApplyHoursOverride (Row, D);
					// The row is dropped when the new assignees leave it with nobody this view
					// shows.
					if (D.NewAssigneeIds != null && !ApplyAssignmentOverride (Row, D, Existing))
						Existing.Rows.Remove (Row);
				}
			}

			// Pass 4: tasks added by the what-if
			foreach (KeyValuePair<string, RaTaskDates> Pair in TaskDateOverride.Where (kv => kv.Value.IsNew
				&& kv.Value.Hours > 0 && kv.Value.AssigneeIds.Count > 0 && InWindow (kv.Value.Start)
				&& CoversSelectedIds (kv.Value.AssigneeIds))) {
				// Hours are stored as whole seconds: 2.5 hours becomes "9000".
				string DurationSeconds = Math.Round (Pair.Value.Hours * 3600).ToString (CultureInfo.InvariantCulture);
				ProjectTaskSet NewTask = new ProjectTaskSet (GlobalVars);
				NewTask.CreateRecord ();
				NewTask.SetValue ("GUID", Pair.Key);
				NewTask.SetValue (COLM_NAME, String.IsNullOrEmpty (Pair.Value.Name) ? "New task" : Pair.Value.Name);
				if (Pair.Value.ProjectId.Length > 0)
					NewTask.SetValue ("ProjectID", Pair.Value.ProjectId);
				// Invariant date text, so the value parses the same in every locale.
				const string SqlDateFormat = "yyyy-MM-dd HH:mm:ss";
				if (Pair.Value.Start.HasValue)
					NewTask.SetValue ("StartDate", Pair.Value.Start.Value.ToString (SqlDateFormat, CultureInfo.InvariantCulture));
				if (Pair.Value.Finish.HasValue)
					NewTask.SetValue ("FinishDate", Pair.Value.Finish.Value.ToString (SqlDateFormat, CultureInfo.InvariantCulture));
				if (Pair.Value.Due.HasValue)
					NewTask.SetValue ("DueDate", Pair.Value.Due.Value.ToString (SqlDateFormat, CultureInfo.InvariantCulture));
				NewTask.SetValue ("Duration", DurationSeconds);
				NewTask.SetValue ("RemainingDuration", DurationSeconds);
				// No work done yet, so the remaining duration equals the whole duration.
				NewTask.SetValue ("ActualWork", "0");
				NewTask.SetAssignmentByIds (String.Join (",", Pair.Value.AssigneeIds));
				ProjectTaskSet.Merge (NewTask);
				// Kept so later lookups by id find the new task's assignees without reading the
				// database.
				WhatIfTasks.Add (NewTask);
			}
		}

		// Writes seconds into a column in the column's own data type
		private static void SetSeconds (DataRow Row, string sColumn, double dSeconds)
		{
			if (Row.Table.Columns.Contains (sColumn) == false)
				return;
			DataColumn Col = Row.Table.Columns [sColumn];
			if (Col.DataType == typeof (string))
				Row [sColumn] = dSeconds.ToString (CultureInfo.InvariantCulture);
			else
				Row [sColumn] = Convert.ChangeType (dSeconds, Col.DataType, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Applies a what-if change of hours. A new total keeps the work already done: 10 new hours
		/// (36000 s) with 7200 s done leaves 28800 s remaining, and never less than zero. A new
		/// remaining figure alone can raise the total to match it but never lowers it. When both
		/// are given, the total wins.
		/// </summary>
		private static void ApplyHoursOverride (DataRow Row, RaTaskDates D)
		{
			if (!D.NewHours.HasValue && !D.NewRemainingHours.HasValue)
				return;
			// Rows without both duration columns are left unchanged.
			if (Row.Table.Columns.Contains ("Duration") == false || Row.Table.Columns.Contains ("RemainingDuration") == false)
				return;
			double dActualWork = Row.Table.Columns.Contains ("ActualWork") ? Globals.StringToDouble (Row ["ActualWork"].ToString ()) : 0;
			if (D.NewHours.HasValue)
			{
				double dDuration = Math.Round (D.NewHours.Value * 3600);
				SetSeconds (Row, "Duration", dDuration);
				SetSeconds (Row, "RemainingDuration", Math.Max (dDuration - dActualWork, 0));
			}
			else
			{
				double dRemaining = Math.Round (D.NewRemainingHours.Value * 3600);
				double dDuration = Globals.StringToDouble (Row ["Duration"].ToString ());
				SetSeconds (Row, "RemainingDuration", dRemaining);
				if (dRemaining > dDuration)
					SetSeconds (Row, "Duration", dRemaining);
			}
		}

		// Returns false if the proposed assignment leaves the task with nobody this view shows.
		// Only the assignment columns of the row are changed.
		private bool ApplyAssignmentOverride (DataRow Row, RaTaskDates D, DataTable table)
		{
			string sId = Row ["GUID"].ToString ();
			ProjectTaskSet WhatIfTask = new ProjectTaskSet (GlobalVars);
			if (WhatIfTask.QueryById (sId) <= 0)
				return true;
			WhatIfTask.SetAssignmentByIds (String.Join (",", D.NewAssigneeIds));

			List<string> AllUserIds = null;
			WhatIfTask.GetAllAssignedUserIds (out AllUserIds);
			// A task left with no assignees at all is kept, just as an unassigned task from the
			// database would be.
			if (AllUserIds.Count > 0) {
				List<string> ActualUserIds = null;
				WhatIfTask.GetAssignedUsersAsActualUsers (out ActualUserIds);
				if (ActualUserIds.Any (a => SelectedUserIds.IndexOf (a) >= 0) == false)
					return false;
			}

			// copy the assignment columns from the what-if task
			foreach (string sColumn in new[] { "OwnerID", "UserIDs", "GroupIDs", "Usernames" })
				if (table.Columns.Contains (sColumn))
					Row [sColumn] = WhatIfTask.GetValue (sColumn);
			// Registered so the allocation steps take their assignees from this copy, not from the
			// database.
			WhatIfTasks.Add (WhatIfTask);
			return true;
		}

		private void ReadTimeOffTasks ()
		{
			TimeOffSet Sched = new TimeOffSet (GlobalVars);
			if (!Sched.HasRecords ())
				return;		// there are no time off records

			// loop through the selected users
			for (int i = 0; i < SelectedUserIds.Count; i++) {
				string sSelectedUserId = SelectedUserIds [i];

				// get users time off
				TimeOffSet UserTimeOffSet = new TimeOffSet (GlobalVars);
				int nRecords = UserTimeOffSet.QueryByValues (sSelectedUserId,
					                QueryStart, QueryEnd);
				if (nRecords == 0) {
					// the user may not have any time off, so just keep going
					continue;
				}

				DataTable TimeOffTable = UserTimeOffSet.Tables ["TimeOff"];

				// convert each time off record into a "fake" project task record
				foreach (DataRow TimeOffRow in TimeOffTable.Rows) {
					// read the time off data
					string sTimeOffId = TimeOffRow ["GUID"].ToString ();
					string sTimeOffReasonId = TimeOffRow ["ReasonID"].ToString ();
					string sBeginDate = TimeOffRow ["BeginDate"].ToString ();
					string sEndDate = TimeOffRow ["EndDate"].ToString ();
					string sHoursOff = TimeOffRow ["HoursOff"].ToString ();
					// Unparseable dates fall back to now, so such a record is never dropped as
					// past.
					DateTime BeginDate = DateTime.Now;
					DateTime EndDate = DateTime.Now;
					if (Globals.IsValidDate (sBeginDate))
						BeginDate = Globals.StringToDateTime (sBeginDate);
					if (Globals.IsValidDate (sEndDate))
						EndDate = Globals.StringToDateTime (sEndDate);
					// HoursOff is read as seconds; it is divided and multiplied back, so the
					// stored duration stays in seconds.
					double dHours = Globals.StringToDouble (sHoursOff) / 3600;
					string sSeconds = (dHours * 3600).ToString ();

					// find dates that are before today and filter them out
					if (EndDate < DateTime.Now) {
						continue;		// next row
					}

					// look up type for name
					TimeOffReasonSet TimeOffReasonSet = new TimeOffReasonSet (GlobalVars);
					TimeOffReasonSet.QueryById (sTimeOffReasonId);
					string sReasonName = TimeOffReasonSet.GetValue (COLM_NAME);

					// create fake task and add it to the task set
					string sTaskName = String.Format ("TIME OFF: {0}", sReasonName);
					ProjectTaskSet FakeTask = new ProjectTaskSet (GlobalVars);
					FakeTask.CreateRecord ();
					// The prefix keeps these ids apart from real task ids; the tooltip code tests
					// for it.
					FakeTask.SetValue ("GUID", "TIMEOFFID:" + sTimeOffId);
					FakeTask.SetValue (COLM_NAME, sTaskName);
					FakeTask.SetValue ("StartDate", sBeginDate);
					FakeTask.SetValue ("FinishDate", sEndDate);
					FakeTask.SetValue ("DueDate", sEndDate);
					FakeTask.SetValue ("Duration", sSeconds);
					FakeTask.SetValue ("RemainingDuration", sSeconds);
					FakeTask.SetValue ("ActualWork", "0");
					// set this key so we can find these records later to treat as workless
					FakeTask.SetValue ("UserText1", "FAKETIMEOFFRECORD");
					FakeTask.SetAssignmentByIds (sSelectedUserId);

					// we can look at number of records in a data table to see if this works
					int nRecordsBefore = ProjectTaskSet.GetNumRecords ();
					ProjectTaskSet.Merge (FakeTask);
					int nRecordsAfter = ProjectTaskSet.GetNumRecords ();
					// A merge that adds no row means the schemas did not line up; this is treated
					// as fatal rather than letting the user's capacity be shown without their time
					// off.
					if (nRecordsAfter <= nRecordsBefore) {
						// merge failed because there were no column names
						throw new ArgumentException ("TIME OFF task record not added to list of project tasks");
					}
					TimeOffTasks.Add (FakeTask);
				}
			}
		}

		// MS Access prefixes column names with the table name, so strip it
		private void CheckStripTableNameFromDataTable ()
		{
			// Only the first table is fixed, which is the one the task read fills.
			if (!GlobalVars.bMsAccess)
				return;

			// is there anything to work with?
			if (ProjectTaskSet == null)
				return;
			if (ProjectTaskSet.Tables == null || ProjectTaskSet.Tables.Count == 0)
				return;

			// for now, just one table
			DataTable SchedTable = ProjectTaskSet.Tables [0];
			for (int nColumn = 0; nColumn < SchedTable.Columns.Count; nColumn++) {
				DataColumn DataCol = SchedTable.Columns [nColumn];
				DataCol.ColumnName = DataCol.ColumnName.Replace ("ProjectTasks.", "");
			}
		}

		private void ReadProjectPercTasks ()
		{
		}

		private ProjectTaskSet FindWhatIfTaskById (string sTaskId)
		{
			// Ids compare without regard to case.
			if (String.IsNullOrEmpty (sTaskId) || WhatIfTasks.Count == 0)
				return null;
			foreach (ProjectTaskSet What in WhatIfTasks)
				if (String.Compare (sTaskId, What.GetGUID (), true) == 0)
					return What;
			return null;
		}

		private ProjectTaskSet FindTimeOffTaskById (string sTimeOffProjectTaskId)
		{
			if (String.IsNullOrEmpty (sTimeOffProjectTaskId))
				return null;

			foreach (ProjectTaskSet TimeOff in TimeOffTasks) {
				if (String.Compare (sTimeOffProjectTaskId, TimeOff.GetGUID (), true) == 0)
					return TimeOff;
			}

			return null;
		}

		/// <summary>
		/// Builds the periods from the snapped start of the earliest task (or today) up to
		/// QueryEnd, with each period's capacity from the calendars. Periods that end on or before
		/// QueryStart are kept but hidden, so ConsolidateBeforeTimePeriods can fold them into
		/// "Before". An "After" period runs from QueryEnd about 2000 days on.
		/// </summary>
		private void BuildTimePeriods ()
		{
			// quit if grid data requested: it doesn't need them
			if (nViewType == RaData.VIEWTYPE.ALERTSGRID)
				return;

			// note that it's OK to request an unsupported value of timeperiod, since we'll
			// just replace it with a reasonable guess
			if (nTimePeriod == TIMEPERIOD.NONE) {
				// An unset period is chosen from the window length: up to 32 days by day, 64 by
				// week, 366 by month, longer by year. Quarters are never picked here.
				nTimePeriod = TIMEPERIOD.MONTH;
				TimeSpan QueryWindow = QueryEnd - QueryStart;
				if (QueryWindow.TotalDays <= 32)
					nTimePeriod = TIMEPERIOD.DAY;
				else if (QueryWindow.TotalDays <= 64)
					nTimePeriod = TIMEPERIOD.WEEK;
				else if (QueryWindow.TotalDays <= 366)
					nTimePeriod = TIMEPERIOD.MONTH;
				else if (QueryWindow.TotalDays > 366)
					nTimePeriod = TIMEPERIOD.YEAR;
			}

			// if no view requested, get the default
			if (nViewType == RaData.VIEWTYPE.NONE)
				nViewType = RaData.VIEWTYPE.RESALLOCBAR;

			// this variable holds the start of a series of time periods
			DateTime BuildPeriodsDate = GetStartOfTimePeriod ();
			// Calendars have to exist before the loop asks for period hours.
			BuildCalendars ();
			iBars = 0;

			// allocate task hours to the time periods
			TimePeriods = new ArrayList ();

			// loop through all the time periods needed
			while (BuildPeriodsDate < QueryEnd) {
				TimePeriod Period = new TimePeriod (GlobalVars);
				string sLabel = "";
				DateTime EndDate = GetPeriodEndingDate (BuildPeriodsDate, ref sLabel);

				double dPeriodHours = GetGroupHoursInPeriod (BuildPeriodsDate, EndDate);

				Period.StartDate = BuildPeriodsDate;
				Period.EndDate = EndDate;
				// A period is visible when it ends after QueryStart, so the period that holds
				// QueryStart is shown.
				Period.bVisible = BuildPeriodsDate >= QueryStart || EndDate > QueryStart;
				// Per-user capacity is the group's hours spread evenly: 320 group hours over 4
				// users gives 80.
				Period.dNominalPerUser = dPeriodHours / Math.Max (1, iUsersInGroup);
				Period.dNominalValue = dPeriodHours;
				Period.sLabel = sLabel;

				TimePeriods.Add (Period);
				if (Period.bVisible)
					iBars++;
				BuildPeriodsDate = EndDate;
			}

			// add an "after" value period
			if (bIncludeAfterValue) {
				string sAfter = "After";
				TimePeriod AfterPeriod = new TimePeriod (GlobalVars);
				AfterPeriod.StartDate = QueryEnd;
				// 2000 days so that any task past the window lands in it.
				AfterPeriod.EndDate = QueryEnd.AddDays (2000);	// far, far into the future
				AfterPeriod.bVisible = true;
				AfterPeriod.bAfter = true;
				AfterPeriod.dNominalPerUser = 0;
				AfterPeriod.dNominalValue = MAX_NOMINAL;
				AfterPeriod.sLabel = sAfter;
				TimePeriods.Add (AfterPeriod);
				iBars++;
			}
		}

		// Loop through all the project tasks and find the earliest date
		private DateTime GetProjectStartDate ()
		{
			DateTime EarliestDateTime = DateTime.Now;
			DataTable TaskTable = ProjectTaskSet.Tables ["ProjectTasks"];
			if (TaskTable == null)
				return EarliestDateTime;
			foreach (DataRow Row in TaskTable.Rows) {
				string sTaskName = Row [COLM_NAME].ToString ();
				string sStartDate = Row ["StartDate"].ToString ();

				if (sStartDate != null && sStartDate.Length > 0 && Globals.IsValidDate (sStartDate)) {
					// earliest date in this table
					DateTime TaskStartDateTime = Globals.StringToDateTime(sStartDate);
					if (TaskStartDateTime < EarliestDateTime)
						EarliestDateTime = TaskStartDateTime;
				}

			}
			EarliestDateTime = new DateTime (EarliestDateTime.Year, EarliestDateTime.Month, 
				EarliestDateTime.Day, 0, 0, 0);	// round to 12:00:00 AM
			return EarliestDateTime;
		}

		private DateTime GetStartOfTimePeriod ()
		{
			return SnapToPeriodStart (GetProjectStartDate ());
		}

		// Rolls a date back to the first day of the period it falls in (weeks start on the global week start day)
		private DateTime SnapToPeriodStart (DateTime StartDate)
		{
			switch (nTimePeriod) {
			case TIMEPERIOD.WEEK:
				// loop to first day of week
				while (StartDate.DayOfWeek != iWS)
					StartDate = StartDate.AddDays (-1);
				break;
			case TIMEPERIOD.MONTH:
				// loop to first day of month
				while (StartDate.Day != 1)
					StartDate = StartDate.AddDays (-1);
				break;
			case TIMEPERIOD.QUARTER:
				// make sure the date is the first date of the quarter
				int nCurMonth = StartDate.Month;
				int nQtrMonth = nCurMonth;		// assume it starts there
				if (nCurMonth >= 1 && nCurMonth <= 3)
					nQtrMonth = 1;
				if (nCurMonth >= 4 && nCurMonth <= 6)
					nQtrMonth = 4;
				if (nCurMonth >= 7 && nCurMonth <= 9)
					nQtrMonth = 7;
				if (nCurMonth >= 10 && nCurMonth <= 12)
					nQtrMonth = 10;
				while (StartDate.Month != nQtrMonth)
					StartDate = StartDate.AddDays (-8);
				while (StartDate.Day != 1)
					StartDate = StartDate.AddDays (-1);
				break;
			case TIMEPERIOD.YEAR:
				while (StartDate.Month != 1)
					StartDate = StartDate.AddDays (-28);
				while (StartDate.Day != 1)
					StartDate = StartDate.AddDays (-1);
				break;
			}

			StartDate = new DateTime (StartDate.Year, StartDate.Month, StartDate.Day, 0, 0, 0);
			return StartDate;
		}

		/// <summary>
		/// End of the period that starts at StartDate, which is also the start of the next one,
		/// with a label for it. Months and quarters move forward a fixed count of days and then on
		/// to day 1, so they are only right when StartDate is already the first of a month: from
		/// the 1st of a month, 26 days on is still inside it before the loop reaches the next 1st.
		/// </summary>
		private DateTime GetPeriodEndingDate (DateTime StartDate, ref string sLabel)
		{
			DateTime WorkingDate = StartDate;

			// get the end date based on the time order
			switch (nTimePeriod) {
			case TIMEPERIOD.DAY:
				WorkingDate = WorkingDate.AddDays (1);
				sLabel = StartDate.ToShortDateString ();
				break;
			case TIMEPERIOD.WEEK:
				// one week later
				WorkingDate = WorkingDate.AddDays (7);
				sLabel = StartDate.ToShortDateString ();
				break;
			case TIMEPERIOD.MONTH:
				// loop to first day of next month
				WorkingDate = WorkingDate.AddDays (26);
				while (WorkingDate.Day != 1)
					WorkingDate = WorkingDate.AddDays (1);
				// This label is replaced on the next line.
				sLabel = StartDate.ToShortDateString ();
				sLabel = Globals.GetMonthYearString (StartDate);
				break;
			case TIMEPERIOD.QUARTER:
				// loop to first day of next quarter
				WorkingDate = WorkingDate.AddDays (86);
				while (WorkingDate.Day != 1)
					WorkingDate = WorkingDate.AddDays (1);
				sLabel = StartDate.ToShortDateString ();
				sLabel = Globals.GetQuarterString (StartDate);
				break;
			case TIMEPERIOD.YEAR:
				WorkingDate = WorkingDate.AddYears (1);
				sLabel = StartDate.Year.ToString ();
				break;
			}
			WorkingDate = new DateTime (WorkingDate.Year, WorkingDate.Month, WorkingDate.Day, 0, 0, 0);
			return WorkingDate;
		}

		// One schedule read per user, from the start of the window (or today) to well past the
		// window end; everything that asks how many hours a user is scheduled works from this
		// cache. Leaving it null gives the flat Monday-Friday behavior at iHoursPerDay.
		private void BuildCalendars ()
		{
			UserDayHours = null;
			if (bFlatCapacity || SelectedUserIds == null || SelectedUserIds.Count == 0)
				return;

			DateTime Start = SnapToPeriodStart (QueryStart.Date < DateTime.Today ? QueryStart.Date : DateTime.Today);
			// One extra period's worth of days: 366, 92, 31 or 7.
			int ExtraDays = nTimePeriod == TIMEPERIOD.YEAR ? 366 : nTimePeriod == TIMEPERIOD.QUARTER ? 92 : nTimePeriod == TIMEPERIOD.MONTH ? 31 : 7;
			DateTime End = QueryEnd.Date.AddDays (ExtraDays + 120);
			if (End <= Start)
				return;

			ScheduleSet Sched = new ScheduleSet (GlobalVars);
			Dictionary<string, double[]> Calendars = new Dictionary<string, double[]> (StringComparer.OrdinalIgnoreCase);
			int Days = (int)(End - Start).TotalDays + 1;
			foreach (string sUserId in SelectedUserIds) {
				double[] HoursPerDay = new double[Days];
				ArrayList Intervals = new ArrayList ();
				// Intervals come back as open and close pairs; a trailing unpaired value is
				// ignored by the loop below.
				Sched.RenderUserSchedule (sUserId, Start, End.AddDays (1), ref Intervals, false);
				for (int i = 0; i + 1 < Intervals.Count; i += 2) {
					DateTime DayOpen = (DateTime)Intervals [i];
					DateTime DayClose = (DateTime)Intervals [i + 1];
					// A stretch that crosses midnight is split by calendar day: 22:00 to 02:00
					// puts 2 hours on each day.
					for (DateTime Day = DayOpen.Date; Day < DayClose; Day = Day.AddDays (1)) {
						int nOffset = (int)(Day - Start).TotalDays;
						if (nOffset < 0 || nOffset >= Days)
							continue;
						DateTime RangeStart = DayOpen > Day ? DayOpen : Day;
						DateTime RangeEnd = DayClose < Day.AddDays (1) ? DayClose : Day.AddDays (1);
						if (RangeEnd > RangeStart)
							HoursPerDay [nOffset] += (RangeEnd - RangeStart).TotalHours;
					}
				}
				Calendars [sUserId] = HoursPerDay;
			}
			CalendarStart = Start;
			nCalendarDays = Days;
			UserDayHours = Calendars;
		}

		/// <summary>
		/// Scheduled hours for one user on one day, or the flat default (0 at weekends,
		/// iHoursPerDay otherwise) when there is no calendar or the day is outside it.
		/// </summary>
		private double GetUserHoursOnDay (string sUserId, DateTime Day)
		{
			double[] HoursPerDay;
			if (UserDayHours != null && sUserId != null && UserDayHours.TryGetValue (sUserId, out HoursPerDay)) {
				int nOffset = (int)(Day.Date - CalendarStart).TotalDays;
				if (nOffset >= 0 && nOffset < nCalendarDays)
					return HoursPerDay [nOffset];
			}
			return Day.DayOfWeek == DayOfWeek.Saturday || Day.DayOfWeek == DayOfWeek.Sunday ? 0 : iHoursPerDay;
		}

		/// <summary>
		/// The end date is exclusive.
		/// </summary>
		private double GetUserHoursInPeriod (string sUserId, DateTime StartDate, DateTime EndDate)
		{
			double dHours = 0;
			for (DateTime Day = StartDate.Date; Day < EndDate; Day = Day.AddDays (1))
				dHours += GetUserHoursOnDay (sUserId, Day);
			return dHours;
		}

		// Same hours as iUsersInGroup * GetHoursInPeriod when there are no calendars
		private double GetGroupHoursInPeriod (DateTime StartDate, DateTime EndDate)
		{
			if (UserDayHours == null)
				return GetHoursInPeriod (StartDate, EndDate) * iUsersInGroup;
			double dHours = 0;
			foreach (string sUserId in SelectedUserIds)
				dHours += GetUserHoursInPeriod (sUserId, StartDate, EndDate);
			return dHours;
		}

		// Users the task's work can land on inside this view: every selected assignee, else the
		// whole view
		private List<string> GetTaskCalendarUsers (DataRow TaskRow)
		{
			List<string> Users = new List<string> ();
			string sAssigned = TaskRow.Table.Columns.Contains ("UserIDs") ? TaskRow ["UserIDs"].ToString () : "";
			if (sAssigned.Length == 0 && TaskRow.Table.Columns.Contains ("OwnerID"))
				sAssigned = TaskRow ["OwnerID"].ToString ();
			foreach (string sId in cysafen.Globals.StringToList (sAssigned, ','))
				if (SelectedUserIds.IndexOf (sId) >= 0 && Users.IndexOf (sId) < 0)
					Users.Add (sId);
			if (Users.Count == 0)
				Users.AddRange (SelectedUserIds);
			return Users;
		}

		// Fraction of a full working day the users have on one day: 0 on a day off or a
		// weekend, 0.5 when half the day is scheduled
		private double GetWorkFraction (List<string> Users, DateTime Day)
		{
			if (Users == null || Users.Count == 0)
				return Day.DayOfWeek == DayOfWeek.Saturday || Day.DayOfWeek == DayOfWeek.Sunday ? 0 : 1;
			double dHours = 0;
			foreach (string sUserId in Users)
				dHours += GetUserHoursOnDay (sUserId, Day);
			return dHours / (iHoursPerDay * Users.Count);
		}

		// Region: Support functions
		internal int GetHoursInPeriod (DateTime StartDate, DateTime EndDate)
		{
			int iHours = 0;
			// count the weekdays in the period
			for (DateTime WorkingDate = StartDate; WorkingDate < EndDate; WorkingDate = WorkingDate.AddDays (1)) {
				// skip weekends
				DayOfWeek iDowDay = WorkingDate.DayOfWeek;
				if (iDowDay == DayOfWeek.Sunday)
					continue;
				if (iDowDay == DayOfWeek.Saturday)
					continue;
				iHours += iHoursPerDay;
			}
			return iHours;
		}

		/// <summary>
		/// Time periods have to exist before this runs, and the alerts grid skips both.
		/// </summary>
		private void FillTimePeriods ()
		{
			// is this a grid?
			if (nViewType == RaData.VIEWTYPE.ALERTSGRID)
				return;

			// for each task, add hours to the time period
			if (nShowUsers != RaData.SHOWUSERS.LINELIST)
				FillTaskTimePeriods ();

			// for each assembly line, add hours to the time period
			if (nShowUsers == RaData.SHOWUSERS.LINELIST)
				FillAssyLineTimePeriods ();
		}

		/// <summary>
		/// Three passes over the tasks. Dated tasks are placed first so that undated ones only fill
		/// the capacity left over. Then the before periods are folded together and the totals are
		/// converted for the availability or requirement views.
		/// </summary>
		private void FillTaskTimePeriods ()
		{
			DataTable TaskTable = ProjectTaskSet.Tables ["ProjectTasks"];
			if (TaskTable == null)
				return;

			// first pass: timephased rows
			foreach (DataRow TaskRow in TaskTable.Rows) {
				string sTaskName = TaskRow[COLM_NAME].ToString();
				// This returns 0 at present, so the first pass adds nothing.
				double dTimephased = FillTimePeriodsWithTimephased (TaskRow);
				if (dTimephased > 0)
					AddEmptyTaskContribution (TaskRow);
			}

			// second pass: we look at all the tasks and assign hours to the time periods for all the tasks that have dates
			foreach (DataRow TaskRow in TaskTable.Rows) {
				string sTaskName = TaskRow [COLM_NAME].ToString ();
				string sStartDate = TaskRow ["StartDate"].ToString ();
				double dDurationHours = Globals.StringToDouble (TaskRow ["RemainingDuration"].ToString ()) / 3600;

				if (sStartDate != null && sStartDate.Length > 0 && Globals.IsValidDate (sStartDate)) {
					DateTime TaskStartDateTime = Globals.StringToDateTime (sStartDate);
					// Dates in 1970 or earlier count as unset, and such rows are left out of both
					// the dated and undated passes.
					if (TaskStartDateTime.Year <= 1970) {
						continue;		// skip
					}
					FillTimePeriods (TaskRow);
				}
			}

			// third pass: we look at all the tasks and just assign hours to any time periods that
			// collect tasks without dates at their remaining hours
			foreach (DataRow TaskRow in TaskTable.Rows) {
				string sTaskId = TaskRow ["GUID"].ToString ();
				string sTaskName = TaskRow [COLM_NAME].ToString ();
				string sStartDate = TaskRow ["StartDate"].ToString ();
				double dDurationHours = Globals.StringToDouble (TaskRow ["RemainingDuration"].ToString ()) / 3600;

				// only pass tasks without dates
				if (sStartDate == null || sStartDate.Length == 0) {
					FillTimePeriods (TaskRow);
				}
			}

			// consolidate gathers but doesn't allocate.
			ConsolidateBeforeTimePeriods ();
			// The conversions replace hours with derived figures, so they must come after every
			// pass and the consolidation.
			if (nViewType == VIEWTYPE.AVAILBAR)
				ConvertToAvailability ();
			if (nViewType == VIEWTYPE.RESREQBAR || nViewType == VIEWTYPE.RESREQGRID)
				ConvertToResRequirements ();
		}

		/// <summary>
		/// Spreads a task's remaining hours over the periods from its first one on, until the hours
		/// are used up or the periods run out; hours left over past the last period are dropped. An
		/// undated task skips periods that are already full.
		/// </summary>
		private void FillTimePeriods (DataRow TaskRow)
		{
			if (TaskRow == null)
				return;

			// get data
			DateTime CurrentDateTime = DateTime.Now;
			string sTaskName = TaskRow [COLM_NAME].ToString ();
			string sTaskId = TaskRow ["GUID"].ToString ();
			string sStartDate = TaskRow ["StartDate"].ToString ();
			string sDueDate = TaskRow ["DueDate"].ToString ();
			string sRemainingDuration = TaskRow ["RemainingDuration"].ToString ();
			double dDurationHours = Globals.StringToDouble (sRemainingDuration) / 3600;
			if (dDurationHours <= 0) {
				return;		// nothing to do
			}

			// what-if assignment changes re-key the assignee count below
			RaTaskDates WhatIfHint = null;
			int iAssignedUsers;
			ProjectTaskSet WhatIfTask = null;
			// Brand-new what-if tasks count their own assignee list, and at least one.
			if (TaskDateOverride != null && TaskDateOverride.TryGetValue (sTaskId, out WhatIfHint) && WhatIfHint.IsNew) {
				// the task doesn't exist in the database yet; its assignees are all it has
				iAssignedUsers = Math.Max (1, WhatIfHint.AssigneeIds.Count);
			} else if (WhatIfHint != null && WhatIfHint.NewAssigneeIds != null
				&& (WhatIfTask = FindWhatIfTaskById (sTaskId)) != null) {
				iAssignedUsers = new ProjectTaskSet (GlobalVars).CountAssignedUsers (WhatIfTask, true);
			} else {
				iAssignedUsers = new ProjectTaskSet (GlobalVars).CountAssignedUsers (TaskRow, true);
			}

			DateTime TaskStartDate = new DateTime (1970, 1, 1);
			DateTime TaskDueDate = new DateTime (1970, 1, 1);
			if (sStartDate != null && sStartDate.Length > 0 && Globals.IsValidDate (sStartDate))
				TaskStartDate = Globals.StringToDateTime (sStartDate);
			if (sDueDate != null && sDueDate.Length > 0 && Globals.IsValidDate (sDueDate))
				TaskDueDate = Globals.StringToDateTime (sDueDate);

			// special case: if the start date has already past, use current date
			// by the way, the sent dates are UTC, and overuse of .ToLocalTime() can cause errors
			if (TaskStartDate.Year > 1970 && TaskStartDate < CurrentDateTime && TaskDueDate > CurrentDateTime)
				TaskStartDate = CurrentDateTime;

			// account for resource share percentages
			dDurationHours = GetTaskHoursByPercentage (TaskRow, iAssignedUsers, dDurationHours);

			// having computed the percentages, we can figure out the average work per day
			double dAverageHrsPerDay = 0;
			// The daily rate is only known when both dates are set; 0 means the full day rate is
			// used later.
			if (TaskStartDate.Year > 1970 && TaskDueDate.Year > 1970)
				dAverageHrsPerDay = GetAverageHoursPerWorkingDay (TaskRow, iAssignedUsers, dDurationHours);

			// start with the time period that contains this task and go through them
			// until the task is completely accounted for
			int iFirstTimePeriod = FindFirstTimePeriod (TaskRow);
			if (iFirstTimePeriod < 0) {
				// nothing to do
				return;
			}

			int nPeriods = TimePeriods.Count;
			for (int nTimePeriod = iFirstTimePeriod; nTimePeriod < nPeriods; nTimePeriod++) {
				TimePeriod Period = (TimePeriod)TimePeriods [nTimePeriod];
				// if the time period is already over-allocated, and we don't have a task start
				// date set, then don't allocate this task to those days
				if (TaskStartDate.Year <= 1970 && Period.dTotalValue >= Period.dNominalValue)
					continue;
				AddHoursToTimePeriod (Period,
					                  TaskRow,
					                  iAssignedUsers,
					                  ref dDurationHours,
					                  ref TaskStartDate,
					                  TaskDueDate,
					                  dAverageHrsPerDay);

				if (dDurationHours <= 0)
					break;
			}
		}

		/// <summary>
		/// Part of the task's hours that belongs to the selected users. Without percentages it is
		/// an even split: 30 hours over 3 assignees with 2 selected gives 20. With percentages,
		/// each listed user or group adds its share. A group that contains a selected user adds its
		/// share over its member count times the selected count: 50% of 40 hours to a group of 4
		/// with 1 selected gives 5. When no listed id matches, the hours stay as given.
		/// </summary>
		private double GetTaskHoursByPercentage (DataRow TaskRow, int iAssignedUsers, double dDurationHours)
		{
			if (TaskRow == null)
				return dDurationHours;
			DateTime CurrentDateTime = DateTime.Now;
			string sTaskName = TaskRow [COLM_NAME].ToString ();
			string sTaskId = TaskRow ["GUID"].ToString ();
			string sAssignPerc = TaskRow ["AssignPerc"].ToString ();
			bool bHasPercentages = sAssignPerc.Length > 0;
			iAssignedUsers = Math.Max (iAssignedUsers, 1);
			double dHourPerUser = dDurationHours / iAssignedUsers;

			// if percentages are not set, just divide the total task hours by the number of assigned users
			if (!bHasPercentages) {
				dDurationHours = dHourPerUser * Math.Min (iAssignedUsers, iSelectedUsers);
			} else {
				// get the list of percentages and assigned users to fine tune the percentage computation
				List<string> UserGuids = new List<string> ();
				ArrayList UserAssignPercs = new ArrayList ();
				ProjectTaskSet ThisTask = new ProjectTaskSet (GlobalVars);
				ThisTask.QueryById (sTaskId);
				ThisTask.GetAssignPercUserIds (out UserGuids, out UserAssignPercs);
				bool bFound = false;
				double dPercentagedDurationHrs = 0;
				for (int nUser = 0, nNumUsers = UserGuids.Count; nUser < nNumUsers; nUser++) {
					string sUserGuid = UserGuids [nUser];
					double dPerc = (double)UserAssignPercs [nUser];
					double dThisUserHours = dDurationHours * (dPerc / 100);
					// does this user guid have a selected user or one of its parent guids?
					bool bSelectedUser = SelectedUserIds.IndexOf (sUserGuid) >= 0;
					// Starts equal to bSelectedUser, so it adds nothing to the test below.
					bool bSelectedUserIsParent = bSelectedUser;
					bool bAllSelectedUsersInGroup = false;
					UserSet GlobalUserSet = (new BaseDataSet (GlobalVars)).GetGlobalUserSet (false);
					if (GlobalUserSet.IsGroup (sUserGuid)) {
						for (int iIndex = 0; iIndex < SelectedUserIds.Count; iIndex++) {
							string sSelId = SelectedUserIds [iIndex];
							if (GlobalUserSet.IsAncestorOfUser (sSelId, sUserGuid)) {
								bAllSelectedUsersInGroup = true;
								break;
							}
						}
					}
					if (bSelectedUser || bSelectedUserIsParent) {
						dPercentagedDurationHrs += dThisUserHours;
						bFound = true;
					} else if (bAllSelectedUsersInGroup) {
						int iUsersInNestedGroup = GlobalUserSet.CountUsersInClan (sUserGuid);
						// CountUsersInClan's result is used as a divisor.
						dThisUserHours /= iUsersInNestedGroup;
						dThisUserHours *= iSelectedUsers;
						dPercentagedDurationHrs += dThisUserHours;
						bFound = true;
					}
				}
				if (bFound)
					dDurationHours = dPercentagedDurationHrs;
			}

			return dDurationHours;
		}

		/// <summary>
		/// Hours per working day per assignee. 40 hours over 5 working days, with 2 assignees in
		/// view, gives 4. When there are no working days, the whole duration comes back as the day
		/// rate.
		/// </summary>
		private double GetAverageHoursPerWorkingDay (DataRow TaskRow, int iAssignedUsers,
			                                                         double dDurationHours)
		{
			string sTaskUid = (string)TaskRow ["GUID"];
			double dNumDays = GetNumWorkingDays (TaskRow);

			// have to make sure we don't divide by zero
			if (dNumDays <= 0)
				return dDurationHours;

			// we don't know exactly how to assign hours to individual work days,
			// so we make up for excess hours by assigning the average amount
			// to all the days
			double dAverageHrsPerDay = dDurationHours / dNumDays;
			iAssignedUsers = Math.Max (iAssignedUsers, 1);
			// The divisor is the smaller of group size and assignee count, so an assignee outside
			// the view is not counted.
			dAverageHrsPerDay /= Math.Min (iUsersInGroup, iAssignedUsers);

			return dAverageHrsPerDay;
		}

		/// <summary>
		/// Working days between the start (or now, for a task under way) and the due date, end
		/// exclusive, each weighted by the assignees' scheduled fraction; half days count 0.5.
		/// </summary>
		private double GetNumWorkingDays (DataRow TaskRow)
		{
			if (TaskRow == null)
				return 0;

			// get data
			DateTime CurrentDateTime = DateTime.Now;
			string sTaskName = TaskRow [COLM_NAME].ToString ();
			string sStartDate = TaskRow ["StartDate"].ToString ();
			string sDueDate = TaskRow ["DueDate"].ToString ();
			DateTime TaskStartDate = new DateTime (1970, 1, 1);
			DateTime TaskDueDate = new DateTime (1970, 1, 1);
			if (sStartDate != null && sStartDate.Length > 0 && Globals.IsValidDate (sStartDate))
				TaskStartDate = Globals.StringToDateTime (sStartDate);
			if (sDueDate != null && sDueDate.Length > 0 && Globals.IsValidDate (sDueDate))
				TaskDueDate = Globals.StringToDateTime (sDueDate);

			// special case: if the start date has already past, use current date
			// by the way, the sent dates are UTC, and overuse of .ToLocalTime() can cause errors
			if (TaskStartDate.Year > 1970 && TaskStartDate < CurrentDateTime && TaskDueDate > CurrentDateTime)
				TaskStartDate = CurrentDateTime;

			// a task spreads over its assignees' calendars, so a user off the whole
			// time adds no days (with the flat default every weekday counts once)
			List<string> TaskUsers = GetTaskCalendarUsers (TaskRow);
			double dNumDays = 0;
			for (DateTime WorkingDate = TaskStartDate; WorkingDate < TaskDueDate; WorkingDate = WorkingDate.AddDays (1))
				dNumDays += GetWorkFraction (TaskUsers, WorkingDate);
			return dNumDays;
		}

		/// <summary>
		/// Index of the first period to place the task in, or -1. A dated task goes to the period
		/// holding its start. An undated one goes to the first period that starts today or later,
		/// ends after its project's start, and still has room. Returns -1 when the task is found in
		/// neither the what-if, database nor time-off sets.
		/// </summary>
		private int FindFirstTimePeriod (DataRow TaskRow)
		{
			if (TaskRow == null)
				return -1;

			// get data
			string sTaskId = TaskRow ["GUID"].ToString ();
			var WhatIfTask = FindWhatIfTaskById (sTaskId);
			// The what-if copy comes first so the project start follows its changes.
			ProjectTaskSet ProjectTaskSet = WhatIfTask ?? (new BaseDataSet (GlobalVars).GetProjectTaskSet (sTaskId, false));
			if (ProjectTaskSet == null)
				ProjectTaskSet = FindTimeOffTaskById (sTaskId);
			if (ProjectTaskSet == null)
				return -1;
			DateTime CurrentDateTime = DateTime.Now;
			string sTaskName = TaskRow [COLM_NAME].ToString ();
			string sStartDate = TaskRow ["StartDate"].ToString ();
			string sDueDate = TaskRow ["DueDate"].ToString ();
			string sRemainingDuration = TaskRow ["RemainingDuration"].ToString ();
			double dDurationHours = Globals.StringToDouble (sRemainingDuration) / 3600;
			DateTime TaskStartDate = new DateTime (1970, 1, 1);
			DateTime TaskDueDate = new DateTime (1970, 1, 1);
			if (sStartDate != null && sStartDate.Length > 0 && Globals.IsValidDate (sStartDate))
				TaskStartDate = Globals.StringToDateTime (sStartDate);
			if (sDueDate != null && sDueDate.Length > 0 && Globals.IsValidDate (sDueDate))
				TaskDueDate = Globals.StringToDateTime (sDueDate);

			// special case: if the start date has already past, use current date
			// by the way, the sent dates are UTC, and overuse of .ToLocalTime() can cause errors
			if (TaskStartDate.Year > 1970 && TaskStartDate < CurrentDateTime && TaskDueDate > CurrentDateTime)
				TaskStartDate = CurrentDateTime;

			// We want to start allocating task hours without dates from the project start or now
			DateTime StartDate = ProjectTaskSet.GetProjectStartDate ();
			// A project with no start date counts from now.
			if (StartDate.Year < 1970)
				StartDate = DateTime.Now;

			// loop through the time periods until we find one in the future that has space or
			// the date of the task that matches the date of the time period
			int nPeriods = TimePeriods.Count;
			for (int nTimeOrder = 0; nTimeOrder < nPeriods; nTimeOrder++) {
				TimePeriod Period = (TimePeriod)TimePeriods [nTimeOrder];
				// if assigned, then use assigned date
				if (TaskStartDate.Year > 1970) {
					if (TaskStartDate >= Period.StartDate && TaskStartDate < Period.EndDate) {
						// this is the period we want
						return nTimeOrder;
					}
				} else {
					// in the past? skip it
					if (Period.StartDate < DateTime.Now.Date)
						continue;
					// if not assigned, then use any future period that has space
					if (Period.EndDate > StartDate && Period.dTotalValue < Period.dNominalValue) {
						// this is the period we want
						return nTimeOrder;
					}
				}
			}

			// failed to find a time period
			return -1;
		}

		/// <summary>
		/// Puts as much of the task as fits in one period and moves TaskStart on to 8:00 the day
		/// after the last day used. dDurationHours is reduced by what went in. Dated work fills day
		/// by day at the daily rate times the assignees' working fraction. Undated work takes
		/// whatever capacity the period has left.
		/// </summary>
		private void AddHoursToTimePeriod (TimePeriod TimePeriod, DataRow TaskRow,
			int iAssignedUsers, ref double dDurationHours, ref DateTime TaskStart, DateTime DueDate,
			double dAverageHrsPerDay)
		{
			double dHoursAssigned = 0;					// later assigned to dDurationHours

			// get arguments
			if (TimePeriod == null)
				return;
			if (TaskRow == null)
				return;

			// get data
			DateTime CurrentDateTime = DateTime.Now;
			string sTaskName = TaskRow [COLM_NAME].ToString ();
			string sTaskId = TaskRow ["GUID"].ToString ();
			string sProjectId = TaskRow ["ProjectID"].ToString ();
			string sSubsystemId = TaskRow ["SubsystemID"].ToString ();
			string sRemainingDuration = TaskRow ["RemainingDuration"].ToString ();
			string sTypeDesc = TaskRow ["UserText1"].ToString ();
			ProjectSet GlobalProjectSet = (new BaseDataSet (GlobalVars)).GetGlobalProjectSet (false);
			UserSet GlobalUserSet = (new BaseDataSet (GlobalVars)).GetGlobalUserSet (false);
			bool bTimeOff = sTypeDesc == "FAKETIMEOFFRECORD";

			if (bTimeOff)
				iAssignedUsers = 1;
			if (TaskStart.Year > 1970) {
				// We need to check that the a-day-is-N-hours as computed is not going
				// above the set-aside hours in the time period.
				int iDaysWorked = 0;
				double dNumHoursInDay = dAverageHrsPerDay == 0 ? iHoursPerDay : dAverageHrsPerDay;
				// The rate per person is scaled to the assignees in view: 4 hours a day for 2 of
				// them gives 8 a day.
				dNumHoursInDay *= Math.Min (iUsersInGroup, iAssignedUsers);

				// each day is worked in proportion to the assignees' scheduled hours; the hours of
				// the first day before the task's start hour are subtracted once
				List<string> TaskUsers = GetTaskCalendarUsers (TaskRow);
				double dInitHoursBeforeStart = 0;
				// The working day is taken as 8:00-12:00 and 13:00-17:00. A 10:00 start takes 2
				// hours off the first day; a 14:00 start takes 1 + 4 = 5.
				int iStartHour = TaskStart.Hour;
				if (iStartHour < 8)
					iStartHour = 8;
				if (iStartHour <= 12)
					dInitHoursBeforeStart = iStartHour - 8;
				else
					dInitHoursBeforeStart = (double)Math.Max (iStartHour - 13, 0) + 4;

				for (DateTime WorkingDate = TaskStart; WorkingDate < TimePeriod.EndDate; WorkingDate = WorkingDate.AddDays (1)) {
					// assigned users were only able to work the number of hours each day
					dHoursAssigned += dNumHoursInDay * GetWorkFraction (TaskUsers, WorkingDate);
					iDaysWorked++;

					// Subtract the hours before the start on the first day
					if (dInitHoursBeforeStart > 0) {
						dHoursAssigned -= dInitHoursBeforeStart;
						dHoursAssigned = Math.Max (0, dHoursAssigned);
						dInitHoursBeforeStart = 0;
					}

					// we want to exit as soon as we pass up the task duration
					if (dHoursAssigned >= dDurationHours) {
						// treat this as if we went through all the time
						dHoursAssigned = dDurationHours;
						// Capped at what remains, so no more than the task's hours are placed.
						break;
					}
				} // for loop

				// Counts every calendar day walked, weekends too, so the next period picks up the
				// day after the last one used.
				TaskStart = TaskStart.AddDays (iDaysWorked);
				// Later periods start at 8:00, so the first-day cut does not apply again.
				TaskStart = new DateTime (TaskStart.Year, TaskStart.Month, TaskStart.Day, 8, 0, 0);	// continue at 8:00 AM
			} else {
				// tasks without dates fill whatever capacity is left in the period
				double dTotalHours = TimePeriod.dNominalValue - TimePeriod.dTotalValue;
				if (dTotalHours > 0) {
					if (dTotalHours >= dDurationHours)
						dHoursAssigned = dDurationHours;
					else
						dHoursAssigned = dTotalHours;
				}
			}

			// process hours assigned
			if (dHoursAssigned > 0) {
				ProjectTaskSet TaskAssigns = new BaseDataSet (GlobalVars).GetProjectTaskSet (sTaskId , false);
				if (bTimeOff)
					TaskAssigns = FindTimeOffTaskById (sTaskId);
				var WhatIfTask = FindWhatIfTaskById (sTaskId);
				if (WhatIfTask != null)
					TaskAssigns = WhatIfTask;
				if (TaskAssigns == null)
					TaskAssigns = new ProjectTaskSet (GlobalVars);
				string sUserGuids = TaskAssigns.RenderCompleteListOfAssignedUserIds ();
				dDurationHours = dDurationHours - dHoursAssigned;
				int iSecondsAssigned = (int) (dHoursAssigned * 3600);

				// assign the hours to the time period and the hours to the users
				bool bFiller = TaskStart.Year <= 1970;

				// compute proportion attributed to this time period
				double dTimePeriodNominal = TimePeriod.dNominalPerUser;
				// A period with no per-user capacity is treated as a 40-hour week so the division
				// below has a divisor.
				if (dTimePeriodNominal == 0)		// avoid divide by 0 errors
					dTimePeriodNominal = 40;
				// The requirement views count people rather than hours: 80 hours against 40 per
				// person is 2.
				if (nViewType == VIEWTYPE.RESREQBAR || nViewType == VIEWTYPE.RESREQGRID)
					dHoursAssigned /= dTimePeriodNominal;

				TaskContribution Contribution = new TaskContribution ();
				Contribution.sGuid = sTaskId;
				Contribution.sName = sTaskName;
				Contribution.dHours = dHoursAssigned;
				Contribution.sUserGuids = sUserGuids;
				Contribution.sProjectName = GlobalProjectSet.GetValue (sProjectId, COLM_NAME);
				Contribution.sProjectId = sProjectId;
				Contribution.sSubprojectId = sSubsystemId;
				Contribution.bFiller = bFiller;
				Contribution.bTimeOffTask = bTimeOff;
				AddResourceContributions (Contribution, TaskAssigns, dHoursAssigned);

				// Period totals, the task list and the id list move together; code elsewhere reads
				// Guids and Tasks by the same index.
				TimePeriod.dTotalValue += dHoursAssigned;
				TimePeriod.Guids.Add (sTaskId);
				TimePeriod.Tasks.Add (Contribution);
				// Substring test, so an id that happens to sit inside another one is not added
				// again.
				if (sRecordIds.IndexOf (sTaskId) == -1) {
					if (!String.IsNullOrEmpty (sRecordIds))
						sRecordIds += ",";
					sRecordIds += sTaskId;
				}

				// detail in tooltip
				AddProjectTaskToolTip (TimePeriod, TaskAssigns);
			}
		}

		/// <summary>
		/// Gives each selected assignee an equal part of the hours placed: 12 hours with 3
		/// assignees in view gives 4 each. A task with no assignees uses the project's assignments.
		/// Hours meant for assignees outside the selection are not given to anyone, and show up as
		/// unassigned.
		/// </summary>
		private void AddResourceContributions (TaskContribution TaskContribution, ProjectTaskSet ProjectTaskSet,
			double dAllocateHours)
		{
			// lots of stuff just to get underlying users
			UserSet GlobalUserSet = (new BaseDataSet (GlobalVars)).GetGlobalUserSet (false);
			List<string> AssignedUserIds = new List<string> ();
			ProjectTaskSet.GetAllAssignedUserIds (out AssignedUserIds);
			int iNumAssignedUsers = AssignedUserIds.Count;
			if (iNumAssignedUsers == 0) {
				// no users on the task, so use the project's assignments
				string sProjectGuid = ProjectTaskSet.GetValue ("ProjectID");
				OrgObjectSet WhoSet = new OrgObjectSet (GlobalVars);
				WhoSet.QueryObjectAssignments (sProjectGuid, out AssignedUserIds);
				iNumAssignedUsers = AssignedUserIds.Count;
			}
			iNumAssignedUsers = Math.Max (iNumAssignedUsers, 1);

			// The divisor is capped at the group size, in step with the daily rate.
			double dAssignedHoursPerUser = dAllocateHours / Math.Min (iUsersInGroup, iNumAssignedUsers);
			int nSelectedUsers = SelectedUserIds.Count;
			for (int j = 0; j < nSelectedUsers; j++) {
				string sSelectedUserId = SelectedUserIds [j];
				if (AssignedUserIds.IndexOf (sSelectedUserId) < 0)
					continue;
				RsrcContribution RsrcContribution = new RsrcContribution ();
				RsrcContribution.sGuid = sSelectedUserId;
				RsrcContribution.sName = GlobalUserSet.GetValue (sSelectedUserId, COLM_USER);
				RsrcContribution.dHours = dAssignedHoursPerUser;
				RsrcContribution.bTimephased = false;
				TaskContribution.Resources.Add (RsrcContribution);
			}
		}

		private void AddProjectTaskToolTip (TimePeriod TimePeriod, string sProjectTaskId)
		{
			// Find the task from which to add the tool tip
			ProjectTaskSet ProjectTaskSet = new BaseDataSet (GlobalVars).GetProjectTaskSet (sProjectTaskId, false);
			if (ProjectTaskSet != null)
				AddProjectTaskToolTip (TimePeriod, ProjectTaskSet);
		}

		private void AddProjectTaskToolTip (TimePeriod TimePeriod, ProjectTaskSet ProjectTaskSet)
		{
			// date	name	users	project/name	remaining
			string sToolTip = GetProjectTaskToolTip (ProjectTaskSet);

			// The same tooltip is listed once per period.
			if (!String.IsNullOrEmpty (sToolTip)) {
				if (TimePeriod.Names.IndexOf (sToolTip) < 0)
					TimePeriod.Names.Add (sToolTip);
			}
		}

		/// <summary>
		/// Builds "start, remaining, users, project/task". Time off leaves out the project part,
		/// and an unset start reads "As soon as possible".
		/// </summary>
		private string GetProjectTaskToolTip (ProjectTaskSet ProjectTaskSet)
		{
			if (ProjectTaskSet == null)
				return "";
			if (!ProjectTaskSet.HasRecord ())
				return "";
			string sProjectTaskId = ProjectTaskSet.GetGUID ();
			bool bTimeOff = sProjectTaskId.IndexOf ("TIMEOFFID:") == 0;
			string sStartDate = ProjectTaskSet.GetStartDateAsString ();
			if (String.IsNullOrEmpty (sStartDate))
				sStartDate = "As soon as possible";
			string sRemaining = ProjectTaskSet.GetRemainingAsString ();
			string sUsers = ProjectTaskSet.GetAssignedUsersAsString ();
			string sProjectName = ProjectTaskSet.GetProjectName ();
			if (String.IsNullOrEmpty (sProjectName))
				sProjectName = "No project";
			string sTaskName = ProjectTaskSet.GetName ();
			string sToolTip = "";
			sToolTip += sStartDate;
			sToolTip += ", ";
			sToolTip += sRemaining;
			sToolTip += ", ";
			sToolTip += sUsers;
			sToolTip += ", ";
			if (!bTimeOff) {
				sToolTip += sProjectName;
				sToolTip += "/";
			}
			sToolTip += sTaskName;
			return sToolTip;
		}

		private double FillTimePeriodsWithTimephased (DataRow TaskRow)
		{
			return 0;		// hours allocated in this task
		}

		private void AddEmptyTaskContribution (DataRow TaskRow)
		{
		}

		private void FillAssyLineTimePeriods ()
		{
		}

		// consolidates the before periods (ie before period start date) into one "Before" period
		private void ConsolidateBeforeTimePeriods ()
		{
			string sBefore = "Before";
			TimePeriod BeforePeriod = new TimePeriod (GlobalVars);
			// TimeSpan(2000, 0, 0) is 2000 hours, about 83 days.
			BeforePeriod.StartDate = QueryStart - (new TimeSpan (2000, 0, 0));
			BeforePeriod.EndDate = QueryEnd;
			BeforePeriod.bVisible = true;
			BeforePeriod.bBefore = true;
			BeforePeriod.dNominalPerUser = 0;
			BeforePeriod.dNominalValue = MAX_NOMINAL;
			BeforePeriod.sLabel = sBefore;

			// consolidate the leading invisible periods
			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
				TimePeriod Period = (TimePeriod)TimePeriods [nPeriod];
				if (Period.bVisible == false) {
					// add hours and tasks of the invisible period
					BeforePeriod.dTotalValue += Period.dTotalValue;
					int nTimeGuids = Period.Guids.Count;
					int nTimeTasks = Period.Tasks.Count;
					for (int nTimeIndex = 0; nTimeIndex < nTimeTasks; nTimeIndex++) {
						TaskContribution NextTask = Period.Tasks [nTimeIndex] as TaskContribution;
						// Guids and Tasks are read by the same index, which the allocation keeps
						// in step.
						string sGuid = (string)Period.Guids [nTimeIndex];
						if (NextTask.bTimeOffTask)
						{
							// individual time off tasks are not consolidated into the before time periods
							continue;
						}
						int nFindGuid = BeforePeriod.Guids.IndexOf (sGuid);
						if (nFindGuid >= 0) {
							TaskContribution Contribution = BeforePeriod.Tasks [nFindGuid] as TaskContribution;
							Contribution.dHours += NextTask.dHours;
							if (Contribution.sUserGuids.Length > 0 && NextTask.sUserGuids.Length > 0)
								Contribution.sUserGuids += ",";
							Contribution.sUserGuids += NextTask.sUserGuids;
							Contribution.CopyResourceContributions (NextTask);
							Contribution.AddResourceContributionHours (NextTask);
						} else {
							TaskContribution Contribution = new TaskContribution (NextTask);
							// Work moved into "Before" no longer counts as filler.
							Contribution.bFiller = false;
							BeforePeriod.Guids.Add (sGuid);
							BeforePeriod.Tasks.Add (Contribution);
							AddProjectTaskToolTip (BeforePeriod, Contribution.sGuid);
						}
					}
					// we don't always have a tasks array
					if (nTimeTasks == 0) {
						// add task guids; details about the tasks are added elsewhere
						for (int nTimeIndex = 0; nTimeIndex < nTimeGuids; nTimeIndex++) {
							string sGuid = (string)Period.Guids [nTimeIndex];
							int nFindGuid = BeforePeriod.Guids.IndexOf (sGuid);
							if (nFindGuid < 0) {
								BeforePeriod.Guids.Add (sGuid);
								AddProjectTaskToolTip (BeforePeriod, sGuid);
							}
						}
					}

				} else {
					// no need to look at the rest of the time periods
					break;
				}
			}

			// remove all other "before" time periods since we have just one to deal with
			while (TimePeriods.Count > 0) {
				TimePeriod TestPeriod = (TimePeriod)TimePeriods [0];
				if (TestPeriod.bVisible == false)
					TimePeriods.RemoveAt (0);
				else
					break;		// at least one visible
			}

			// add the new period if it's wanted
			if (bIncludeBeforeValue) {
				TimePeriods.Insert (0, BeforePeriod);
				iBars++;
			}
		}

		// Drops the "Before" and "After" periods and turns the rest into free hours per period
		private void ConvertToAvailability ()
		{
			ArrayList newTimePeriods = new ArrayList();
			if (TimePeriods.Count > 0 && ((TimePeriod)TimePeriods[TimePeriods.Count - 1]).bAfter)
			{
				TimePeriods.RemoveAt(TimePeriods.Count - 1);
				// One bar fewer for the period removed.
				iBars--;
			}
			if (TimePeriods.Count > 0 && ((TimePeriod)TimePeriods[0]).bBefore)
			{
				TimePeriods.RemoveAt(0);
				// One bar fewer for the period removed.
				iBars--;
			}

			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
				TimePeriod OldPeriod = (TimePeriod)TimePeriods [nPeriod];

				TimePeriod NewPeriod = new TimePeriod (GlobalVars);
				newTimePeriods.Add(NewPeriod);
				UserSet GlobalUserSet = (new BaseDataSet (GlobalVars)).GetGlobalUserSet (false);
				NewPeriod.StartDate = OldPeriod.StartDate;
				NewPeriod.EndDate = OldPeriod.EndDate;
				NewPeriod.dNominalPerUser = OldPeriod.dNominalPerUser;
				NewPeriod.dNominalValue = OldPeriod.dNominalValue;
				NewPeriod.dTotalValue = Math.Max(0, OldPeriod.dNominalValue - OldPeriod.dTotalValue);
				NewPeriod.sLabel = OldPeriod.sLabel;
				NewPeriod.bVisible = OldPeriod.bVisible;
				// Any placeholder period that is still left shows no availability.
				if (OldPeriod.dNominalValue == MAX_NOMINAL) {
					NewPeriod.dTotalValue = 0;
					NewPeriod.dNominalValue = 0;
					NewPeriod.dNominalPerUser = 0;
				}

				// record hours free
				string sAltText = "";
				int iUsers = SelectedUserIds.Count;
				for (int i = 0; i < iUsers; i++) {
					string sUser = SelectedUserIds [i];
					double dAllocHours = GetAllocatedHours (sUser, OldPeriod);
					double dFreeHours = GetUserHoursInPeriod (sUser, OldPeriod.StartDate, OldPeriod.EndDate) - dAllocHours;
					if (dFreeHours > 0) {
						if (sAltText.Length > 0)
							sAltText += "\n";
						sAltText += GlobalUserSet.GetValue (sUser, COLM_USER);
						sAltText += ": ";
						sAltText += dFreeHours.ToString ("F2");
					}
				}
				NewPeriod.sAltValueText = sAltText;
			}
			TimePeriods = new ArrayList ();
			TimePeriods.AddRange (newTimePeriods);
		}

		/// <summary>
		/// Hours of a task contribution not given to any selected user; never negative.
		/// </summary>
		private static double GetUnassignedHours (TaskContribution TaskContribution)
		{
			double dAssigned = 0;
			foreach (object ResObject in TaskContribution.Resources) {
				RsrcContribution RsrcContribution = ResObject as RsrcContribution;
				if (RsrcContribution != null)
					dAssigned += RsrcContribution.dHours;
			}
			return Math.Max (0, TaskContribution.dHours - dAssigned);
		}

		/// <summary>
		/// Users scheduled in the period, or all of them if nobody is, so shared hours always have
		/// someone to go to.
		/// </summary>
		private List<string> GetWorkingUsers (DateTime StartDate, DateTime EndDate)
		{
			// cached per period; users with no scheduled hours are left out, and if there
			// are none left, all are returned
			string sKey = StartDate.Ticks.ToString () + "|" + EndDate.Ticks.ToString ();
			List<string> Users;
			if (WorkingUsersCache.TryGetValue (sKey, out Users))
				return Users;
			Users = new List<string> ();
			foreach (string sUserId in SelectedUserIds)
				if (GetUserHoursInPeriod (sUserId, StartDate, EndDate) > 0.000001)
					Users.Add (sUserId);
			if (Users.Count == 0)
				Users.AddRange (SelectedUserIds);
			WorkingUsersCache [sKey] = Users;
			return Users;
		}

		/// <summary>
		/// The user's even share of the period's unassigned hours: 6 unassigned hours over 3
		/// working users gives 2 each. A user not working in the period gets none.
		/// </summary>
		private double GetSharedUnassignedHours (string sUserId, TimePeriod TimePeriod)
		{
			List<string> WorkingUsers = GetWorkingUsers (TimePeriod.StartDate, TimePeriod.EndDate);
			if (WorkingUsers.IndexOf (sUserId) < 0)
				return 0;

			double dUnassigned = 0;
			for (int nContribution = 0; nContribution < TimePeriod.Tasks.Count; nContribution++) {
				TaskContribution TaskContribution = TimePeriod.Tasks [nContribution] as TaskContribution;
				if (TaskContribution != null)
					dUnassigned += GetUnassignedHours (TaskContribution);
			}
			return dUnassigned / Math.Max (1, WorkingUsers.Count);
		}

		private double GetUserLoad (string sUserId, TimePeriod TimePeriod, bool bShared)
		{
			return GetAllocatedHours (sUserId, TimePeriod) + (bShared ? GetSharedUnassignedHours (sUserId, TimePeriod) : 0);
		}

		// hours the user's resource contributions carry in the period
		private double GetAllocatedHours (string sUserId, TimePeriod TimePeriod)
		{
			double dHours = 0;
			for (int nContribution = 0, n1 = TimePeriod.Tasks.Count; nContribution < n1; nContribution++) {
				TaskContribution TaskContribution = TimePeriod.Tasks [nContribution] as TaskContribution;
				for (int nResource = 0, n2 = TaskContribution.Resources.Count; nResource < n2; nResource++) {
					RsrcContribution RsrcContribution = TaskContribution.Resources [nResource] as RsrcContribution;
					if (String.Compare (RsrcContribution.sGuid, sUserId, true) == 0)
						dHours += RsrcContribution.dHours;
				}
			}
			return dHours;
		}

		/// <summary>
		/// Changes the period figures from hours to people. Capacity becomes a headcount: 120 over
		/// 40 per user gives 3. The total is rounded up once the fraction reaches 0.25: 2.3 becomes
		/// 3 and 2.2 stays 2.
		/// </summary>
		private void ConvertToResRequirements ()
		{
			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
				TimePeriod Period = (TimePeriod)TimePeriods [nPeriod];
				// this assures we don't divide by zero
				if (Period.dNominalPerUser != 0)
					Period.dNominalValue = Period.dNominalValue / Period.dNominalPerUser;
				Period.dNominalPerUser = 1;
				Period.dTotalValue = (long)(Period.dTotalValue + 0.75);		// round up
			}
		}

		/// <summary>
		/// A project counts when at least one of its tasks shows in a visible period.
		/// </summary>
		private bool IsProjectInTasks (string sFindProjectId)
		{
			// loop through all the records
			DataTable TaskTable = ProjectTaskSet.Tables ["ProjectTasks"];
			if (TaskTable == null)
				return false;

			foreach (DataRow TaskRow in TaskTable.Rows) {
				string sTaskName = TaskRow [COLM_NAME].ToString ();
				string sTaskId = TaskRow ["GUID"].ToString ();
				string sProjectId = TaskRow ["ProjectID"].ToString ();

				// project in list of tasks?
				if (String.Compare (sProjectId, sFindProjectId, true) == 0) {
					if (IncludeTaskInGrid (sTaskId))
						return true;
				}
			}

			// no tasks in that project came up in the time period range
			return false;
		}

		/// <summary>
		/// Same test for tasks in the subproject or any subproject below it.
		/// </summary>
		private bool IsSubprojectInTasks (string sFindProjectId, string sFindSubprojectId)
		{
			// loop through all the records
			DataTable TaskTable = ProjectTaskSet.Tables ["ProjectTasks"];
			if (TaskTable == null)
				return false;
			ProjectSet GlobalProjectSet = (new BaseDataSet (GlobalVars)).GetGlobalProjectSet (false);

			// first find all the clan of this subproject so we can inspect their tasks
			ArrayList ClanProjectIds = new ArrayList ();
			GlobalProjectSet.GetClan (sFindSubprojectId, ClanProjectIds, false);

			// then look for a task that is in the project and in a subproject of this node
			foreach (DataRow TaskRow in TaskTable.Rows) {
				string sTaskName = TaskRow [COLM_NAME].ToString ();
				string sTaskId = TaskRow ["GUID"].ToString ();
				string sProjectId = TaskRow ["ProjectID"].ToString ();
				string sSubsystemId = TaskRow ["SubsystemID"].ToString ();

				// project in list of tasks and subproject in clan?
				if (String.Compare (sProjectId, sFindProjectId, true) == 0) {
					if (ClanProjectIds.IndexOf (sSubsystemId) >= 0) {
						if (IncludeTaskInGrid (sTaskId))
							return true;
					}
				}
			}

			// no tasks in that project came up in the time period range
			return false;
		}

		/// <summary>
		/// True when the task put hours into any visible period, the "Before" and "After" periods
		/// included.
		/// </summary>
		private bool IncludeTaskInGrid (string sTaskId)
		{
			// now go through timeperiods and find this guid to include it
			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
				TimePeriod Period = (TimePeriod)TimePeriods [nPeriod];

				// only collect from visible time periods
				if (Period.bVisible != true)
					continue;

				// loop through all the guids in the time period and see if the
				// task table row guid is there
				int nGuidCount = Period.Guids.Count;
				for (int nGuidIndex = 0; nGuidIndex < nGuidCount; nGuidIndex++) {
					string sGuid = (string)Period.Guids [nGuidIndex];
					if (String.Compare (sTaskId, sGuid, true) == 0)
						return true;
				}
			}

			return false;
		}

		private DataRow FindTaskTableRowById (string sFindTaskId)
		{
			// loop through all the records
			DataTable TaskTable = ProjectTaskSet.Tables ["ProjectTasks"];
			if (TaskTable == null)
				return null;

			foreach (DataRow TaskRow in TaskTable.Rows) {
				string sTaskName = TaskRow [COLM_NAME].ToString ();
				string sTaskId = TaskRow ["GUID"].ToString ();
				if (String.Compare (sTaskId, sFindTaskId, true) == 0)
					return TaskRow;
			}

			// the task is not in the table
			return null;
		}

		// Caps the chart axis when the before/after bars dwarf the regular periods, and marks
		// the before/after rows that go past the cap as clipped.
		private void ApplyAxisCap()
		{
			AxisMax = 0;
			double dTasksMax = 0;
			double dGuardRailMax = 0;
			foreach (System.Data.DataRow WalkRow in TableResults.Rows)
			{
				TimePeriod WalkPeriod = WalkRow[COLM_TIMEPERIODOBJ] as TimePeriod;
				if (WalkPeriod == null)
					continue;
				double dWalkTotal = WalkPeriod.dTotalValue;
				if (WalkPeriod.bBefore || WalkPeriod.bAfter)
					dGuardRailMax = Math.Max(dGuardRailMax, dWalkTotal);
				else
					dTasksMax = Math.Max(dTasksMax, dWalkTotal);
			}
			// headroom above the largest regular period, snapped up to two significant digits
			if (dTasksMax < AXISCAP_MIN_NORMAL)
				return;
			if (dGuardRailMax <= dTasksMax * AXISCAP_OUTLIER_RATIO)
				return;
			double dHeadroom = dTasksMax * AXISCAP_HEADROOM;
			double dStep = Math.Pow(10, Math.Floor(Math.Log10(dHeadroom)) - 1);
			// The small subtraction stops a value already on a step from being rounded up one more
			// step.
			AxisMax = Math.Ceiling(dHeadroom / dStep - 0.000000001) * dStep;
			foreach (System.Data.DataRow WalkRow in TableResults.Rows)
			{
				TimePeriod WalkPeriod = WalkRow[COLM_TIMEPERIODOBJ] as TimePeriod;
				if (WalkPeriod == null || (!WalkPeriod.bBefore && !WalkPeriod.bAfter))
					continue;
				if (WalkPeriod.dTotalValue > AxisMax)
					WalkRow[COLM_CLIPPED] = "1";
			}
		}

		/// <summary>
		/// Rebuilds TableResults for the view, either one row per visible period or a grid. The
		/// hidden helper columns are flagged for every view.
		/// </summary>
		private void BuildTableResults ()
		{
			// create a table of values summing all the days in each time period, and also a list of
			// the tasks and the amount of time assigned to them in each time period
			TableResults = new DataTable ();
			TableResults.TableName = "RaData.TableResults";

			// this is used to clear any display from a prior query
			SeriesName = COLM_ALLOCHRS;
			XValueMember = COLM_PERIOD;
			YValueMembers = COLM_ALLOCHRS;
			BarColorColm = COLM_BARCOLOR;
			BarTasksColm = COLM_BARTASKS;
			TimePeriodColm = COLM_TIMEPERIODOBJ;
			ToolTipColm = COLM_TOOLTIP;

			// build chart columns?
			if (nViewType == RaData.VIEWTYPE.RESALLOCBAR || nViewType == RaData.VIEWTYPE.AVAILBAR
				|| nViewType == RaData.VIEWTYPE.RESREQBAR) {
				// add columns
				TableResults.Columns.Add (COLM_PERIOD);
				TableResults.Columns.Add (COLM_ALLOCHRS);
				TableResults.Columns.Add (COLM_BARCOLOR);
				TableResults.Columns.Add (new DataColumn (COLM_BARTASKS, typeof (ArrayList)));
				TableResults.Columns.Add (new DataColumn (COLM_TIMEPERIODOBJ, typeof (TimePeriod)));
				TableResults.Columns.Add (COLM_TOOLTIP);
				TableResults.Columns.Add (BaseDataSet.COL_GUID);
				TableResults.Columns.Add (BaseDataSet.COL_IMAGENAME);
				TableResults.Columns.Add (BaseDataSet.COL_LEVEL);
				TableResults.Columns.Add (BaseDataSet.COL_SUMMARY);
				// guard against double adding this column because we want it to be last in column order
				if (TableResults.Columns [BaseDataSet.COL_RECORDSET] == null)
					TableResults.Columns.Add (BaseDataSet.COL_RECORDSET, typeof (BaseDataSet));
				TableResults.Columns.Add (BaseDataSet.COL_ROWHEIGHTMULT);
				TableResults.Columns.Add (BaseDataSet.COL_ROWBKCOLOR);
				TableResults.Columns.Add (BaseDataSet.COL_SPLITTERROW);
				TableResults.Columns.Add (COLM_CLIPPED);

				AxisMax = 0;
				int nPeriods = TimePeriods.Count;
				for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
					TimePeriod Period = (TimePeriod)TimePeriods [nPeriod];
					if (Period.bVisible == false)
						continue;

					DataRow NewRow = TableResults.NewRow();
					NewRow [COLM_PERIOD] = Period.sLabel;
					// Stored as fixed two-decimal text, not as a number.
					NewRow [COLM_ALLOCHRS] = Period.dTotalValue.ToString ("F2");
					NewRow [COLM_BARCOLOR] = Period.GetBarColor().ToArgb();
					// The period's own list, not a copy; changes to the period show up in the row.
					NewRow [COLM_BARTASKS] = Period.Tasks;			// reference type containing data about the tasks
					NewRow [COLM_TIMEPERIODOBJ] = Period;
					NewRow [COLM_TOOLTIP] = Period.GetToolTip ("\r\n");
					TableResults.Rows.Add (NewRow);
				}

				// Only the allocation chart is capped; the other charts keep AxisMax at 0.
				if (nViewType == RaData.VIEWTYPE.RESALLOCBAR)
					ApplyAxisCap ();

				switch (nViewType) {
				case RaData.VIEWTYPE.RESALLOCBAR:
					SeriesName = COLM_ALLOCHRS;
					break;
				case RaData.VIEWTYPE.AVAILBAR:
					SeriesName = STR_AVAILHRS;
					break;
				case RaData.VIEWTYPE.RESREQBAR:
					SeriesName = STR_RESRQMTS;
					break;
				}
			} else if (nViewType == VIEWTYPE.TASKGRID || nViewType == VIEWTYPE.USERGRID
				|| nViewType == VIEWTYPE.RESREQGRID) {
				AddResourceGridColumns ();
				AddResourceGridRows ();
			} else if (nViewType == VIEWTYPE.ALERTSGRID) {
				AddAlertsGridColumns ();
				AddAlertsGridRows ();
			}

			// These are added on every call to the same dgva, so repeated queries add them again.
			dgva.HiddenColumns.Add (BaseDataSet.COL_GUID);
			dgva.HiddenColumns.Add (BaseDataSet.COL_IMAGENAME);
			dgva.HiddenColumns.Add (BaseDataSet.COL_LEVEL);
			dgva.HiddenColumns.Add (BaseDataSet.COL_SUMMARY);
			dgva.HiddenColumns.Add (BaseDataSet.COL_RECORDSET);
			dgva.HiddenColumns.Add (BaseDataSet.COL_ROWHEIGHTMULT);
			dgva.HiddenColumns.Add (BaseDataSet.COL_ROWBKCOLOR);
			dgva.HiddenColumns.Add (BaseDataSet.COL_SPLITTERROW);
		}

		/// <summary>
		/// Puts the fixed columns first and one column per visible period after them, named by the
		/// period's label. nFirstTimePeriodCol keeps the index of the first period column; the
		/// total and task rows count on period columns coming in the order of the visible periods.
		/// </summary>
		private void AddResourceGridColumns ()
		{
			// the user or task name column
			TableResults.Columns.Add (COLM_NAME);
			TableResults.Columns.Add (COLM_START);
			TableResults.Columns.Add (COLM_REMAIN);
			TableResults.Columns.Add (COLM_USER);
			// these columns are just for program pointer use
			TableResults.Columns.Add (BaseDataSet.COL_GUID);
			TableResults.Columns.Add (BaseDataSet.COL_IMAGENAME);
			TableResults.Columns.Add (BaseDataSet.COL_LEVEL);
			TableResults.Columns.Add (BaseDataSet.COL_SUMMARY);
			// guard against double adding this column because we want it to be last in column order
			if (TableResults.Columns [BaseDataSet.COL_RECORDSET] == null)
				TableResults.Columns.Add (BaseDataSet.COL_RECORDSET, typeof (BaseDataSet));
			TableResults.Columns.Add (BaseDataSet.COL_ROWHEIGHTMULT);
			TableResults.Columns.Add (BaseDataSet.COL_ROWBKCOLOR);
			TableResults.Columns.Add (BaseDataSet.COL_SPLITTERROW);

			// the splitter column between the frozen columns and the time periods
			TableResults.Columns.Add (COLM_SPLITTER);

			//
			// Make decisions about display attributes
			//
			nFirstTimePeriodCol = 0;		// won't be right until we know how many extras to skip
			sHierarchyColumn = COLM_NAME;
			dgva.FrozenColumns = new ArrayList ();
			RightAlignedColumns = new ArrayList ();
			RightAlignedColumns.Add (TableResults.Columns.IndexOf (COLM_REMAIN));
			dgva.FrozenColumns.Add (TableResults.Columns.IndexOf (COLM_NAME));
			dgva.FrozenColumns.Add (TableResults.Columns.IndexOf (COLM_START));
			dgva.FrozenColumns.Add (TableResults.Columns.IndexOf (COLM_REMAIN));
			dgva.FrozenColumns.Add (TableResults.Columns.IndexOf (COLM_USER));
			dgva.FrozenColumns.Add (TableResults.Columns.IndexOf (COLM_SPLITTER));
			dgva.SplitterColumns.Add (TableResults.Columns.IndexOf (COLM_SPLITTER));
			dgva.EllipsisColumns.Add (TableResults.Columns.IndexOf (COLM_USER));

			// add a column for each visible time period
			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
				TimePeriod Period = (TimePeriod)TimePeriods [nPeriod];
				if (Period.bVisible == false)
					continue;		// go to next period if this one not visible
				if (nFirstTimePeriodCol == 0)
					nFirstTimePeriodCol = TableResults.Columns.Count;
				// The index is read before the column is added, so it points at the new column.
				RightAlignedColumns.Add (TableResults.Columns.Count);
				TableResults.Columns.Add (Period.sLabel);
			}
		}

		// Task grid row starts at level 0, one indent for each additional level. User
		// grid, project at level 0; tasks are added by parent level. Values are pretty
		// much grid-ready, with dates in short format, numbers with two decimal places

		private void AddResourceGridRows ()
		{
			// make sure no left over ArrayList, since we add to these first
			WideRows = new ArrayList ();
			FrozenRows = new ArrayList ();
			SplitterRows = new ArrayList ();
			ShadedRows = new Dictionary<string, long> ();
			ShadedCells = new Dictionary<string, long> ();
			RowHierarchy = new Dictionary<long, long> ();

			// add one data row per project, and add a subrow to it for each project task
			if (nViewType == VIEWTYPE.TASKGRID || nViewType == VIEWTYPE.RESREQGRID)
				AddProjectRows ();
			else if (nViewType == VIEWTYPE.USERGRID)
				AddUserRows ();

			// add a splitter row between the data and the totals
			AddSplitterRow ();

			// always add the shaded summary rows to the bottom
			AddAllocationTotalRows ();
		}

		// Adds a thin splitter row between the data rows and the totals
		private void AddSplitterRow ()
		{
			// this index is used later to flag the splitter
			int nSplitterRow = TableResults.Rows.Count;

			// add splitter row
			DataRow SplitterRow = TableResults.NewRow ();
			TableResults.Rows.Add (SplitterRow);

			// record splitter row index for doubleclick
			SplitterRows.Add (TableResults.Rows.IndexOf (SplitterRow));
			SplitterRow [BaseDataSet.COL_ROWHEIGHTMULT] = "0.25";
			SplitterRow [BaseDataSet.COL_ROWBKCOLOR] = Globals.SwapRedAndBlue (Color.SlateGray).ToArgb().ToString ();
		}

		private void AddAllocationTotalRows ()
		{
			AddTotalAllocatedRow ();
			AddTotalCapacityRow ();
			AddPercAllocationRow ();
		}

		/// <summary>
		/// Totals per visible period, colored by how close they are to capacity. Within 10% is
		/// green and is not shaded; more than 10% over is red; more than 10% under is yellow; no
		/// real capacity is gray. With capacity 40: 43 is green, 45 red, 30 yellow.
		/// </summary>
		private void AddTotalAllocatedRow ()
		{
			int nRowNum = TableResults.Rows.Count;
			WideRows.Add (TableResults.Rows.Count);
			DataRow TotalRow = TableResults.NewRow ();
			TableResults.Rows.Add (TotalRow);
			string sTotalRow;
			if (nViewType == VIEWTYPE.RESREQGRID)
				sTotalRow = "Total allocated resources";
			else
				sTotalRow = "Total allocated hours";
			TotalRow [COLM_NAME] = sTotalRow;
			TotalRow [BaseDataSet.COL_IMAGENAME] = Images.TOTALS_ENABLED;
			TotalRow [BaseDataSet.COL_LEVEL] = "0";
			TotalRow [BaseDataSet.COL_SUMMARY] = "0";
			TotalRow [BaseDataSet.COL_RECORDSET] = null;		// summary of specific task
			TotalRow [BaseDataSet.COL_ROWHEIGHTMULT] = "2.0";
			TotalRow [BaseDataSet.COL_ROWBKCOLOR] = Globals.SwapRedAndBlue (Color.Orange).ToArgb().ToString ();

			// add a column for each time period
			int nCol = nFirstTimePeriodCol;
			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
				// add period total
				TimePeriod Period = (TimePeriod)TimePeriods [nPeriod];
				if (Period.bVisible == false)
					continue;		// go to next period if this one not visible
				if (Period.dTotalValue > 0) {
					TotalRow [nCol] = Period.dTotalValue.ToString ("F2");
					// green within 10% of capacity, red if over, yellow if under, gray if no capacity
					Color ColorOverBelow = Color.FromArgb (0, 128, 0);		// green
					Color Red = Color.FromArgb (255, 128, 128);
					Color YellowLowOverage = Color.FromArgb (255, 255, 128);
					Color GrayNoneSet = Color.FromArgb (192, 192, 220);
					// Any figure over 10000 is taken to be the "Before"/"After" placeholder and
					// counts as no capacity.
					double dMaxHours = Period.dNominalValue > 10000 ? 0 : Period.dNominalValue;
					double dDeltaDays = Period.dTotalValue - dMaxHours;
					double dPercentDiff = 0;
					if (dMaxHours > 0)
						dPercentDiff = Math.Abs (dDeltaDays) / dMaxHours;
					Color color = dPercentDiff <= 0.1 ? ColorOverBelow : dDeltaDays > 0 ? Red : YellowLowOverage;
					if (dMaxHours <= 0)
						color = GrayNoneSet;
					if (color != ColorOverBelow)
						ShadedCells.Add (nRowNum.ToString () + "," + nCol.ToString (), (long)(color.ToArgb ()));
				}
				nCol++;
			}
		}

		private void AddTotalCapacityRow ()
		{
			WideRows.Add (TableResults.Rows.Count);
			DataRow TotalRow = TableResults.NewRow ();
			TableResults.Rows.Add (TotalRow);
			TotalRow [COLM_NAME] = "Total capacity";
			TotalRow [BaseDataSet.COL_IMAGENAME] = Images.TOTALS_ENABLED;
			TotalRow [BaseDataSet.COL_LEVEL] = "0";
			TotalRow [BaseDataSet.COL_SUMMARY] = "0";
			TotalRow [BaseDataSet.COL_RECORDSET] = null;		// summary of specific task
			TotalRow [BaseDataSet.COL_ROWHEIGHTMULT] = "2.0";
			TotalRow [BaseDataSet.COL_ROWBKCOLOR] = Globals.SwapRedAndBlue (Color.Orange).ToArgb().ToString ();

			// add a column for each time period
			int nCol = nFirstTimePeriodCol;
			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
				// add period total
				TimePeriod Period = (TimePeriod)TimePeriods [nPeriod];
				if (Period.bVisible == false)
					continue;		// go to next period if this one not visible
				// The placeholder periods show no capacity.
				if (Period.dNominalValue > 0 && !Period.bBefore && !Period.bAfter) {
					TotalRow [nCol] = Period.dNominalValue.ToString ("F2");
				}
				nCol++;
			}
		}

		private void AddPercAllocationRow ()
		{
			WideRows.Add (TableResults.Rows.Count);
			DataRow TotalRow = TableResults.NewRow ();
			TableResults.Rows.Add (TotalRow);
			TotalRow [COLM_NAME] = "Percent allocated";
			TotalRow [BaseDataSet.COL_IMAGENAME] = Images.TOTALS_ENABLED;
			TotalRow [BaseDataSet.COL_LEVEL] = "0";
			TotalRow [BaseDataSet.COL_SUMMARY] = "0";
			TotalRow [BaseDataSet.COL_RECORDSET] = null;		// summary of specific task
			TotalRow [BaseDataSet.COL_ROWHEIGHTMULT] = "2.0";
			TotalRow [BaseDataSet.COL_ROWBKCOLOR] = Globals.SwapRedAndBlue (Color.Orange).ToArgb().ToString ();

			// add a column for each time period
			int nCol = nFirstTimePeriodCol;
			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
				// add period total
				TimePeriod Period = (TimePeriod)TimePeriods [nPeriod];
				if (Period.bVisible == false)
					continue;		// go to next period if this one not visible
				// 30 hours against 40 of capacity shows "75%".
				if (Period.dTotalValue > 0 && Period.dNominalValue > 0 && !Period.bBefore && !Period.bAfter) {
					double dPercent = Period.dTotalValue / Period.dNominalValue * 100;
					TotalRow [nCol] = (dPercent.ToString ("F0") + "%");
				}
				nCol++;
			}
		}

		/// <summary>
		/// One blue row per active project that has visible hours, then its tasks and subprojects
		/// beneath it.
		/// </summary>
		private void AddProjectRows ()
		{
			ProjectSet GlobalProjectSet = (new BaseDataSet (GlobalVars)).GetGlobalProjectSet (false);
			DataTable ProjectTable = GlobalProjectSet.Tables ["Projects"];
			if (ProjectTable == null)
				return;
			foreach (DataRow ProjectOrSubRow in ProjectTable.Rows)
			{
				string sProjectName = ProjectOrSubRow[COLM_NAME].ToString();
				string sProjectGuid = ProjectOrSubRow["GUID"].ToString();
				string sActive = ProjectOrSubRow["Active"].ToString();
				bool bActive = Globals.StringToBool(sActive);
				if (!bActive)
					continue;

				if (!IsProjectInTasks(sProjectGuid))     // is the guid in TaskTable tasks and TimePeriods?
					continue;

				// get the project set for drilling
				ProjectSet ProjectSet = new BaseDataSet (GlobalVars).GetProjectSet(sProjectGuid, false);

				// project rows are shaded blue
				System.Drawing.Color ShadingColor = Color.FromArgb (MaxRowsPerProposal, MaxRowsPerProposal, 255);
				ShadedRows.Add (TableResults.Rows.Count.ToString(), (long) ShadingColor.ToArgb ());
				WideRows.Add (TableResults.Rows.Count);

				DataRow GridProjectRow = TableResults.NewRow();
				TableResults.Rows.Add(GridProjectRow);
				RowHierarchy [TableResults.Rows.IndexOf(GridProjectRow)] = 0;
				GridProjectRow [COLM_NAME] = sProjectName;
				GridProjectRow [BaseDataSet.COL_GUID] = sProjectGuid;
				GridProjectRow [BaseDataSet.COL_IMAGENAME] = Images.RECORD_PROJECT_ENABLED;
				GridProjectRow [BaseDataSet.COL_LEVEL] = "0";
				GridProjectRow [BaseDataSet.COL_SUMMARY] = "1";
				GridProjectRow [BaseDataSet.COL_RECORDSET] = ProjectSet;
				GridProjectRow [BaseDataSet.COL_ROWHEIGHTMULT] = "2.0";
				GridProjectRow [BaseDataSet.COL_ROWBKCOLOR] = ProjectSet.GetValue ("Color");

				FillProjectFields(ProjectOrSubRow, GridProjectRow);
				FillProjectPeriodTotals (ProjectOrSubRow, GridProjectRow);

				// add the tasks at this level and the subprojects below it
				AddParentSubprojectRow(sProjectGuid, "", GridProjectRow, 1);
			}
		}

		// Note that after this routine has created sub-project rows, it then calls AddTaskRow to add the tasks at
		// each level
		private void AddParentSubprojectRow(string sFindProjectId, string sParentSubprojectId, DataRow ParentGridRow, int nLevel)
		{
			// if the subproject has an ID, add its row
			if (sParentSubprojectId != null && sParentSubprojectId.Length > 0)
			{
				DataRow gridSubProjectRow = AddSubprojectRow(sParentSubprojectId, ParentGridRow, nLevel);
				if (gridSubProjectRow != null)
					ParentGridRow = gridSubProjectRow;
			}

			// Now add all the tasks assigned at this stage
			DataTable TaskTable = ProjectTaskSet.Tables["ProjectTasks"];
			if (TaskTable == null)
				return;

			// get a project set object for drilling
			ProjectSet ProjectSet = (new BaseDataSet(GlobalVars)).GetGlobalProjectSet(false);

			SubprojectSet SubSet = (new BaseDataSet(GlobalVars)).GetGlobalSubprojectSet(false);

			// first look for tasks are at this level
			foreach (DataRow TaskRow in TaskTable.Rows)
			{
				string sTaskName = TaskRow[COLM_NAME].ToString();
				string sTaskGuid = TaskRow["GUID"].ToString();
				string sProjectId = TaskRow["ProjectID"].ToString();
				string sSubsystemId = TaskRow["SubsystemID"].ToString();

				// project in list of tasks?
				if (String.Compare(sProjectId, sFindProjectId, true) != 0)
					continue;

				// task match on sub level?
				if (String.Compare(sSubsystemId, sParentSubprojectId, true) != 0)
					continue;

				if (IncludeTaskInGrid(sTaskGuid))
					AddTaskRow(TaskRow, ParentGridRow, nLevel + 1);
			}

			// then look for child subprojects and recurse
			TaskTable = SubSet.Tables["Subsystems"];
			if (TaskTable == null)
				return;
			foreach (DataRow SubRow in TaskTable.Rows)
			{
				string sSubName = SubRow[COLM_NAME].ToString();
				string sSubProjectId = SubRow["ProjectUID"].ToString();
				string sSubGuid = SubRow["GUID"].ToString();
				string sSubParentId = SubRow["ParentUID"].ToString();
				string sSubActive = SubRow["Active"].ToString().ToLower();
				bool bActive = Globals.StringToBool(sSubActive);
				if (!bActive)
					continue;

				// child of this subproject?
				if (String.Compare(sSubParentId, sParentSubprojectId, true) != 0)
					continue;

				// does the subproject have tasks in the grid?
				if (IsSubprojectInTasks(sFindProjectId, sSubGuid))
					AddParentSubprojectRow(sFindProjectId, sSubGuid, ParentGridRow, nLevel + 1);
			}
		}

		/// <summary>
		/// Null when the subproject can't be found, and the caller keeps the parent row.
		/// </summary>
		private DataRow AddSubprojectRow(string sSubprojectId, DataRow ParentGridRow, int nLevel)
		{
			SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
			int nFind = SubprojectSet.QueryById(sSubprojectId);
			if (nFind == 0)
				return null;
			string sSubprojectName = SubprojectSet.GetValue(COLM_NAME);
			System.Drawing.Color SubprojDynLightBlue = Color.FromArgb (240, 240, 255);
			// The shade is keyed by the row index the new row is about to take.
			ShadedRows.Add (TableResults.Rows.Count.ToString(), (long) SubprojDynLightBlue.ToArgb ());	// project light blue
			DataRow GridSubprojectRow = TableResults.NewRow();
			if (ParentGridRow != null)
				GridSubprojectRow.SetParentRow(ParentGridRow);
			TableResults.Rows.Add(GridSubprojectRow);
			RowHierarchy [TableResults.Rows.IndexOf(GridSubprojectRow)] = nLevel;
			GridSubprojectRow [COLM_NAME] = sSubprojectName;
			GridSubprojectRow [BaseDataSet.COL_GUID] = sSubprojectId;
			GridSubprojectRow [BaseDataSet.COL_IMAGENAME] = Images.RECORD_SUBPROJECT_ENABLED;
			GridSubprojectRow [BaseDataSet.COL_LEVEL] = nLevel.ToString ();
			GridSubprojectRow [BaseDataSet.COL_SUMMARY] = "1";
			GridSubprojectRow [BaseDataSet.COL_RECORDSET] = SubprojectSet;
			return GridSubprojectRow;
		}

		private void AddTaskRow(DataRow TaskTableRow, DataRow ParentGridRow, int nLevel)
		{
			string sTaskName = TaskTableRow[COLM_NAME].ToString();
			string sTaskGuid = TaskTableRow["GUID"].ToString();
			ProjectTaskSet TaskRecord = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskGuid, false);
			DataRow DataRow = TableResults.NewRow ();
			// allow for possibility task is not in the project database
			if (ParentGridRow != null)
				DataRow.SetParentRow (ParentGridRow);
			TableResults.Rows.Add (DataRow);
			RowHierarchy [TableResults.Rows.IndexOf(DataRow)] = nLevel;
			FillTaskFields(TaskTableRow, DataRow);
			FillTaskPeriodTotals(TaskTableRow, DataRow);
			DataRow [BaseDataSet.COL_GUID] = sTaskGuid;
			DataRow [BaseDataSet.COL_LEVEL] = nLevel.ToString ();
			DataRow [BaseDataSet.COL_SUMMARY] = "0";
			DataRow [BaseDataSet.COL_IMAGENAME] = Images.RECORD_PROJECTTASK_ENABLED;
			DataRow [BaseDataSet.COL_RECORDSET] = TaskRecord;
			DataRow [BaseDataSet.COL_ROWBKCOLOR] = TaskRecord != null ? TaskRecord.GetObjectColorAsString() : "";
		}

		private void FillProjectFields (DataRow ProjectTableRow, DataRow ProjectGridRow)
		{
			string sProjectName = ProjectTableRow[COLM_NAME].ToString();
			string sProjectGuid = ProjectTableRow["GUID"].ToString();
			string sStartDate = ProjectTableRow["StartDate"].ToString();
			double dTotalDuration = 0;
			string sTotalDurationHours = "";

			DateTime DueDateTime = new DateTime(1969, 1, 1);

			// sum the remaining hours of the project's tasks
			DataTable TaskTable = ProjectTaskSet.Tables["ProjectTasks"];
			if (TaskTable != null)
			{
				foreach (DataRow TaskRow in TaskTable.Rows)
				{
					string sProjectId = TaskRow["ProjectID"].ToString();
					if (String.Compare(sProjectId, sProjectGuid, true) != 0)
						continue;
					string sRemainingDuration = TaskRow["RemainingDuration"].ToString();
					double dDurationHours = Globals.StringToDouble(sRemainingDuration) / 3600;
					dTotalDuration += dDurationHours;
				}
			}

			sTotalDurationHours = dTotalDuration.ToString("F2");

			// who is assigned to the project
			OrgObjectSet OrgObjectSet = new OrgObjectSet (GlobalVars);
			String sProjectAssignments = OrgObjectSet.GetObjectAssignments (sProjectGuid, "All users");

			// prepare date strings
			if (Globals.IsValidDate (sStartDate)) {
				sStartDate = Globals.StringToDateTime (sStartDate).ToShortDateString ();
			}

			ProjectGridRow [COLM_NAME] = sProjectName;
			ProjectGridRow [COLM_START] = sStartDate;
			ProjectGridRow [COLM_REMAIN] = sTotalDurationHours;
			ProjectGridRow [COLM_USER] = sProjectAssignments;
		}

		private void FillProjectPeriodTotals(DataRow ProjectTableRow, DataRow ProjectGridRow)
		{
			string sProjectName = ProjectTableRow[COLM_NAME].ToString();
			string sProjectGuid = ProjectTableRow["GUID"].ToString();
			// add period totals
			int nCol = nFirstTimePeriodCol;
			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++)
			{
				// add period total
				TimePeriod Period = (TimePeriod)TimePeriods[nPeriod];
				if (Period.bVisible == false)
					continue;		// go to next period if this one not visible
				double dProjectTotalHours = 0;
				int nNumTasks = Period.Tasks.Count;
				for (int iTask = 0; iTask < nNumTasks; iTask++)
				{
					TaskContribution Task = Period.Tasks[iTask] as TaskContribution;
					if (String.Compare(sProjectGuid, Task.sProjectId, true) == 0)
						dProjectTotalHours += Task.dHours;
				}
				if (dProjectTotalHours > 0)
					ProjectGridRow[nCol] = dProjectTotalHours.ToString("F2");
				nCol++;
			}
		}

		/// <summary>
		/// Remaining hours show with two decimals. A start that isn't a valid date shows "Anytime".
		/// The resource grid puts the project name before the task name.
		/// </summary>
		private void FillTaskFields(DataRow TaskTableRow, DataRow TaskGridRow)
		{
			ProjectSet ProjectSet = new BaseDataSet (GlobalVars).GetGlobalProjectSet (false);
			string sTaskName = TaskTableRow[COLM_NAME].ToString();
			string sTaskGuid = TaskTableRow["GUID"].ToString();
			string sTaskProjectId = TaskTableRow["ProjectID"].ToString();
			string sStartDate = TaskTableRow["StartDate"].ToString();
			string sRemainingDuration = TaskTableRow["RemainingDuration"].ToString();
			string sUsernames = TaskTableRow["Usernames"].ToString();

			double dDurationHours = Globals.StringToDouble(sRemainingDuration) / 3600;
			sRemainingDuration = dDurationHours.ToString("F2");

			if (nViewType == RaData.VIEWTYPE.USERGRID)
			{
				// prefix the project name
				string sProject = ProjectSet.GetValue (sTaskProjectId, COLM_NAME);
				sTaskName = sProject + "/" + sTaskName;
			}

			if (Globals.IsValidDate (sStartDate)) {
				sStartDate = Globals.StringToDateTime (sStartDate).ToShortDateString ();
			} else
				sStartDate = "Anytime";

			TaskGridRow[COLM_NAME] = sTaskName;
			TaskGridRow[COLM_START] = sStartDate;
			TaskGridRow[COLM_REMAIN] = sRemainingDuration;
			TaskGridRow[COLM_USER] = sUsernames;
		}

		/// <summary>
		/// Adds up every contribution of the task in each visible period.
		/// </summary>
		private void FillTaskPeriodTotals(DataRow TaskTableRow, DataRow TaskGridRow)
		{
			string sTaskName = TaskTableRow[COLM_NAME].ToString();
			string sTaskGuid = TaskTableRow["GUID"].ToString();
			// add period totals
			int nCol = nFirstTimePeriodCol;
			int nPeriods = TimePeriods.Count;
			for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++) {
				// add period total
				TimePeriod Period = (TimePeriod)TimePeriods [nPeriod];
				if (Period.bVisible == false)
					continue;		// go to next period if this one not visible
				double dTaskTotalHours = 0;
				bool bFoundTimephased = false;
				bool bFoundNonTimephased = false;
				int nNumTasks = Period.Tasks.Count;
				for (int iTask = 0; iTask < nNumTasks; iTask++) {
					double dOneTaskTotalHours = 0;
					string sOneTaskGuid = (string)Period.Guids[iTask];
					if (String.Compare(sOneTaskGuid, sTaskGuid, true) == 0) {
						TaskContribution Task = Period.Tasks[iTask] as TaskContribution;
						dOneTaskTotalHours = Task.dHours;
						bool bThisTaskTimephased = Task.bTimephased;
						bool bThisTaskNonTimephased = !Task.bTimephased;
						if (bThisTaskTimephased)
							bFoundTimephased = true;
						if (bThisTaskNonTimephased)
							bFoundNonTimephased = true;
					}
					dTaskTotalHours += dOneTaskTotalHours;
				}
				if (dTaskTotalHours > 0)
					TaskGridRow [nCol] = dTaskTotalHours.ToString ("F2");
				nCol++;
			}
		}

		/// <summary>
		/// USERLIST shows the selected user's parents and clan; SKILLIST shows the skilled users
		/// and their parents. Other lists pass empty lists, so only a non-group selection shows
		/// anything.
		/// </summary>
		private void AddUserRows()
		{
			ArrayList Parents = new ArrayList();
			ArrayList Clan = new ArrayList();
			UserSet GlobalUserSet = (new BaseDataSet(GlobalVars)).GetGlobalUserSet(false);
			if (nShowUsers == RaData.SHOWUSERS.USERLIST)
			{
				GlobalUserSet.GetAllParents(sSelectedUserId, Parents);
				GlobalUserSet.GetClan(sSelectedUserId, Clan);
			}
			else if (nShowUsers == RaData.SHOWUSERS.SKILLIST)
			{
				// create a list of parents of all the skilled users
				for (int i = 0; i < SelectedUserIds.Count; i++)
				{
					string sSelectedUserId = SelectedUserIds[i];
					GlobalUserSet.GetAllParents(sSelectedUserId, Parents);
				}
				Clan.AddRange(SelectedUserIds);
			}

			// a selected group is a parent of its own rows
			if (bSelectedUserIsGroup)
				Parents.Add(sSelectedUserId);

			AddUsersToGrid("", Parents, Clan, null, 0);
		}

		/// <summary>
		/// Recursive from the top-level users (empty parent id) down. A group selection shows its
		/// parents and clan. A single user shows their parent groups and themselves.
		/// </summary>
		private void AddUsersToGrid(string sParentId, ArrayList Parents, ArrayList Clan,
		                           DataRow ParentGridRow, int nLevel)
		{
			UserSet GlobalUserSet = (new BaseDataSet(GlobalVars)).GetGlobalUserSet(false);
			DataTable UserTable = GlobalUserSet.Tables["Users"];
			if (UserTable == null)
				return;

			foreach (DataRow UserRow in UserTable.Rows)
			{
				string sUserName = UserRow[COLM_USER].ToString();
				string sUserGuid = UserRow["GUID"].ToString();
				string sParentGuid = UserRow["ParentUID"].ToString();
				// inactive users don't count towards capacity
				string sActive = UserRow["Active"].ToString();
				string sWorkgroup = UserRow["Workgroup"].ToString();
				bool bIsWorkgroup = Globals.StringToBool(sWorkgroup);
				bool bActive = Globals.StringToBool (sActive);
				// Workgroups can be inactive, actually, so filter that out
				if (!bActive && !bIsWorkgroup)
					continue;

				if (sParentGuid != sParentId)
					continue;       // go to next user

				// Is this user itself a relative of the selected user?
				if (bSelectedUserIsGroup) {
					if (Parents.IndexOf(sUserGuid) == -1 && Clan.IndexOf(sUserGuid) == -1)
						continue;   // go to next user
				} else {
					if (bIsWorkgroup) {
						if (Parents.IndexOf (sUserGuid) == -1)
							continue;	// go to next user
					} else if (sUserGuid != sSelectedUserId)
						continue;   // go to next user
				}

				// add this user's name to the grid result
				DataRow DataRow = AddUserRow(UserRow, ParentGridRow, nLevel);

				// look through user's tasks for matches
				AddUserTaskRows(sUserGuid, UserRow, DataRow, nLevel + 1);

				// do child users
				AddUsersToGrid(sUserGuid, Parents, Clan, DataRow, nLevel + 1);
			}
		}

		private DataRow AddUserRow(DataRow UserTableRow, DataRow ParentGridRow, int nLevel)
		{
			string sUserName = UserTableRow[COLM_USER].ToString();
			string sUserGuid = UserTableRow["GUID"].ToString();
			string sParentGuid = UserTableRow["ParentUID"].ToString();
			string sWorkgroup = UserTableRow["Workgroup"].ToString();
			bool bIsWorkgroup = Globals.StringToBool(sWorkgroup);
			UserSet UserSet = new BaseDataSet(GlobalVars).GetUserSet(sUserGuid, false);

			DataRow UserRow = TableResults.NewRow ();
			if (ParentGridRow != null)
				UserRow.SetParentRow(ParentGridRow);
			TableResults.Rows.Add(UserRow);
			RowHierarchy [TableResults.Rows.IndexOf(UserRow)] = nLevel;
			if (bIsWorkgroup) {
				System.Drawing.Color Color = Color.FromArgb (MaxRowsPerProposal, MaxRowsPerProposal, 255);
				System.Drawing.Color SubprojDynLightBlue = Color.FromArgb (240, 240, 255);
				System.Drawing.Color enhColor = nLevel == 0 ? Color : SubprojDynLightBlue;
				ShadedRows.Add(TableResults.Rows.IndexOf(UserRow).ToString(), (long) enhColor.ToArgb ());	// dark or light blue
				if (nLevel == 0)
					WideRows.Add(TableResults.Rows.IndexOf(UserRow));
			}

			UserRow[COLM_NAME] = sUserName;
			UserRow[BaseDataSet.COL_GUID] = sUserGuid;
			UserRow[BaseDataSet.COL_IMAGENAME] = Images.RECORD_USER_ENABLED;
			UserRow[BaseDataSet.COL_LEVEL] = nLevel.ToString ();
			UserRow[BaseDataSet.COL_SUMMARY] = "1";
			UserRow[BaseDataSet.COL_RECORDSET] = UserSet;
			UserRow[BaseDataSet.COL_ROWHEIGHTMULT] = bIsWorkgroup && nLevel == 0 ? "2.0" : "0";

			return UserRow;
		}

		/// <summary>
		/// Adds each task that touches the user in a visible period, once. A contribution with no
		/// user list counts for everyone. The id match is a substring test.
		/// </summary>
		private int AddUserTaskRows(string sUserId, DataRow UserTableRow,
		                            DataRow ParentGridRow, int nLevel)
		{
			string sUserName = UserTableRow[COLM_USER].ToString();
			string sUIDent = UserTableRow["GUID"].ToString();
			string sWorkgroup = UserTableRow["Workgroup"].ToString();
			bool bIsWorkgroup = Globals.StringToBool(sWorkgroup);
			if (bIsWorkgroup)
				return 0;		// don't add any rows for resource hierarchy mode

			// loop through all the rows in all the time periods
			ArrayList TaskGuids = new ArrayList();
			int iTimePeriods = TimePeriods.Count;
			for (int iPeriod = 0; iPeriod < iTimePeriods; iPeriod++) {
				TimePeriod TimePeriod = (TimePeriod)TimePeriods[iPeriod];
				if (TimePeriod.bVisible == false)
					continue;		// go to next period if this one not visible
				int iTimeGuids = TimePeriod.Guids.Count;
				for (int iGuids = 0; iGuids < iTimeGuids; iGuids++) {
					string sTaskId = (string)TimePeriod.Guids[iGuids];
					// Guids and Tasks share an index, so the contribution belongs to this id.
					TaskContribution TaskContribution = TimePeriod.Tasks[iGuids] as TaskContribution;

					// Match the user to the task contributions
					bool bFoundUserId = false;
					if (TaskContribution.sUserGuids.Length == 0 || TaskContribution.sUserGuids.IndexOf (sUserId) != -1)
						bFoundUserId = true;
					if (!bFoundUserId)
						continue;

					// find task corresponding to this task id
					DataRow TaskTableRow = FindTaskTableRowById(sTaskId);

					if (TaskTableRow == null)
						continue;

					// new assignment, do the stuff
					if (TaskGuids.IndexOf(sTaskId) >= 0)
						continue;
					TaskGuids.Add (sTaskId);

					// add the task row under this user row
					AddTaskRow (TaskTableRow, ParentGridRow, nLevel);
				}
			}

			// no child levels, so...
			return 0;
		}

		private void AddAlertsGridColumns ()
		{
			TableResults.Columns.Add (COLM_NAME);
			TableResults.Columns.Add (COLM_PERIOD);
			TableResults.Columns.Add (COLM_HOURS);
			TableResults.Columns.Add (COLM_ALERTMSG);
			TableResults.Columns.Add (BaseDataSet.COL_GUID);
			TableResults.Columns.Add (BaseDataSet.COL_IMAGENAME);
			TableResults.Columns.Add (BaseDataSet.COL_LEVEL);
			TableResults.Columns.Add (BaseDataSet.COL_SUMMARY);
			// guard against double adding this column because we want it to be last in column order
			if (TableResults.Columns [BaseDataSet.COL_RECORDSET] == null)
				TableResults.Columns.Add (BaseDataSet.COL_RECORDSET, typeof (BaseDataSet));
			RightAlignedColumns = new ArrayList ();
			RightAlignedColumns.Add (TableResults.Columns.IndexOf (COLM_HOURS));
		}

		// one alert row per selected user, from the stored allocation records
		private void AddAlertsGridRows ()
		{
			ResAllocationSet AllocSet = new ResAllocationSet (GlobalVars);
			AllocSet.QueryFutureRecords (QueryStart, QueryEnd, (int)nTimePeriod);
			DataTable AllocTable = AllocSet.Tables ["ResAllocation"];
			if (AllocTable == null)
				return;
			ArrayList AlertedUserIds = new ArrayList ();
			foreach (DataRow AllocRow in AllocTable.Rows) {
				string sUserId = AllocRow ["UserID"].ToString ();
				if (AlertedUserIds.IndexOf (sUserId) >= 0)
					continue;
				if (SelectedUserIds.IndexOf (sUserId) < 0)
					continue;
				DataRow AlertRow = AddAlertsGridRow (AllocRow);
				if (AlertRow != null)
					AlertedUserIds.Add (sUserId);
			}
		}

		/// <summary>
		/// Adds an alert row when actual and nominal hours are a quarter or more apart, and returns
		/// null otherwise. With nominal 40: 30 gives 0.25 and alerts as under; 45 gives 0.125 and
		/// does not alert. A zero actual always alerts.
		/// </summary>
		private DataRow AddAlertsGridRow (DataRow ResAllocationTableRow)
		{
			UserSet GlobalUserSet = (new BaseDataSet (GlobalVars)).GetGlobalUserSet (false);
			string sUserId = ResAllocationTableRow ["UserID"].ToString ();
			string sUserName = GlobalUserSet.FindUserNameByGuid (sUserId);
			string sPeriodStart = ResAllocationTableRow ["PeriodStart"].ToString ();
			DateTime PeriodStart = DateTime.Now;
			if (Globals.IsValidDate (sPeriodStart))
				PeriodStart = Globals.StringToDateTime (sPeriodStart);
			sPeriodStart = PeriodStart.ToShortDateString ();
			string sPeriodEnd = ResAllocationTableRow ["PeriodEnd"].ToString ();
			DateTime PeriodEnd = DateTime.Now;
			if (Globals.IsValidDate (sPeriodEnd))
				PeriodEnd = Globals.StringToDateTime (sPeriodEnd);
			sPeriodEnd = PeriodEnd.ToShortDateString ();

			// alert when the allocation is off the nominal hours by a quarter or more
			double dActual = Globals.StringToDouble (ResAllocationTableRow ["ActualValue"].ToString ());
			double dNominal = Globals.StringToDouble (ResAllocationTableRow ["NominalValue"].ToString ());
			double dDelta = Math.Abs (dActual - dNominal);
			double dDeltaRatio = 100;
			if (dActual != 0)
				dDeltaRatio = dDelta / dNominal;
			if (dDeltaRatio < 0.25)
				return null;
			bool bUnder = dActual <= dNominal;
			string sAlert = "";
			if (bUnder)
				sAlert = "Under allocated for this time period";
			else
				sAlert = "Over allocated for this time period";

			DataRow AlertRow = TableResults.NewRow ();
			TableResults.Rows.Add (AlertRow);
			AlertRow [COLM_NAME] = sUserName;
			AlertRow [COLM_PERIOD] = sPeriodStart + " - " + sPeriodEnd;
			AlertRow [COLM_HOURS] = dActual.ToString ("F2");
			AlertRow [COLM_ALERTMSG] = sAlert;
			AlertRow [BaseDataSet.COL_IMAGENAME] = Images.WARNING;
			// The level column gets the image name here, not a number.
			AlertRow [BaseDataSet.COL_LEVEL] = Images.WARNING;
			AlertRow [BaseDataSet.COL_SUMMARY] = "0";
			AlertRow [BaseDataSet.COL_RECORDSET] = null;
			return AlertRow;
		}

		// The steps of Query up to, but not including, the results table
		private void ComputeWindow ()
		{
			sRecordIds = "";
			SetupRecordSets ();
			CheckValues ();
			FillRecordSets ();
			BuildUserList ();
			ReadAllTasks ();
			BuildTimePeriods ();
			FillTimePeriods ();
		}

		/// <summary>
		/// A separate worker for one computation, so the caller's state is untouched. With no
		/// options it reads all assigned tasks, uses calendars and follows
		/// IncludeUnassignedByDefault. It shows the allocation chart with an "After" period but no
		/// "Before" one.
		/// </summary>
		private RaData NewWorker (RaOptions Ra)
		{
			RaData Worker = new RaData (GlobalVars);
			Worker.bAllAssignedTasks = Ra == null || Ra.AllAssignedTasks;
			Worker.bFlatCapacity = Ra != null && Ra.UseFlatCapacity;
			Worker.bShareUnassigned = Ra != null && Ra.IncludeUnassigned.HasValue ? Ra.IncludeUnassigned.Value : IncludeUnassignedByDefault;
			Worker.nViewType = VIEWTYPE.RESALLOCBAR;
			Worker.nShowUsers = SHOWUSERS.USERLIST;
			Worker.bIncludeBeforeValue = false;
			Worker.bIncludeAfterValue = true;
			Worker.TaskDateOverride = Ra != null && Ra.TaskDates != null && Ra.TaskDates.Count > 0 ? Ra.TaskDates : null;
			return Worker;
		}

		private static string PeriodName (RaData.TIMEPERIOD nPeriod)
		{
			switch (nPeriod) {
			case RaData.TIMEPERIOD.DAY:
				return "day";
			case RaData.TIMEPERIOD.WEEK:
				return "week";
			case RaData.TIMEPERIOD.MONTH:
				return "month";
			case RaData.TIMEPERIOD.QUARTER:
				return "quarter";
			case RaData.TIMEPERIOD.YEAR:
				return "year";
			}
			return "none";
		}

		// Limits the window to 92 days by day, MaxRows days by week and 3700 days otherwise
		public static void ValidateWindow (DateTime Start, DateTime End, RaData.TIMEPERIOD nPeriod)
		{
			if (nPeriod == RaData.TIMEPERIOD.NONE)
				throw new ArgumentException ("Choose a period: day, week, month, quarter or year.");
			if (End <= Start)
				throw new ArgumentException ("The end of the window must be after its start.");
			int nMaxDays = nPeriod == RaData.TIMEPERIOD.DAY ? 92 : nPeriod == RaData.TIMEPERIOD.WEEK ? MaxRows : 3700;
			double dDays = (End - Start).TotalDays;
			if (dDays > nMaxDays)
				throw new ArgumentException ("The window is " + Math.Ceiling (dDays).ToString ()
					+ " days; the limit is " + nMaxDays.ToString () + " days at " + PeriodName (nPeriod)
					+ " granularity. Use a shorter window"
					+ (nPeriod == RaData.TIMEPERIOD.DAY ? " or the week period." : "."));
		}

		/// <summary>
		/// Cache key covering everything that changes the result. The id, projects and task ids are
		/// lowercased, edits and capacity changes are sorted, and times count to the minute. Every
		/// option is written in, so a result made under other options is never reused.
		/// </summary>
		private static string CacheKey (string sId, DateTime Start, DateTime End, RaData.TIMEPERIOD nPeriod,
			IList ProjectIds, RaOptions Ra)
		{
			StringBuilder Key = new StringBuilder ();
			Key.Append ((sId ?? "").ToLowerInvariant ()).Append ('|')
				.Append (Start.ToString ("yyyyMMddHHmm")).Append ('|')
				.Append (End.ToString ("yyyyMMddHHmm")).Append ('|')
				.Append ((int)nPeriod).Append ('|');
			if (ProjectIds != null)
				foreach (object Id in ProjectIds)
					Key.Append (Convert.ToString (Id).ToLowerInvariant ()).Append (',');
			Key.Append ('|').Append (Ra != null && Ra.UseFlatCapacity ? 'F' : 'S')
				.Append (Ra == null || Ra.AllAssignedTasks ? 'A' : 'P')
				.Append ((Ra != null && Ra.IncludeUnassigned.HasValue ? Ra.IncludeUnassigned.Value : IncludeUnassignedByDefault) ? 'U' : 'u');
			if (Ra != null && Ra.TaskDates != null && Ra.TaskDates.Count > 0)
				Key.Append ('|').Append (String.Join (";", Ra.TaskDates.OrderBy (kv => kv.Key, StringComparer.OrdinalIgnoreCase)
					.Select (kv => kv.Key.ToLowerInvariant () + "=" + kv.Value.Fingerprint ())));
			if (Ra != null && Ra.CapacityChanges != null && Ra.CapacityChanges.Count > 0) {
				CultureInfo Inv = CultureInfo.InvariantCulture;
				Key.Append ("|C");
				foreach (KeyValuePair<string, List<RaCapacityChange>> ForUser in Ra.CapacityChanges.OrderBy (k => k.Key, StringComparer.OrdinalIgnoreCase)) {
					Key.Append (ForUser.Key.ToLowerInvariant ()).Append ('=').Append (String.Join (",", ForUser.Value
						.OrderBy (c => c.From).ThenBy (c => c.To)
						.Select (c => c.From.Ticks.ToString () + "-" + c.To.Ticks.ToString () + "-" + c.Factor.ToString ("R", Inv)))).Append (';');
				}
			}
			return Key.ToString ();
		}

		// Scales each period's capacity by the user's capacity changes: each change's factor
		// (clamped to 0..3) applies in proportion to the share of the period's weekday hours
		// the change covers; several covering changes multiply.
		private double[] ScaleCapacity (string sUserId, double[] Cap, List<DateTime[]> Periods, RaOptions Ra)
		{
			if (Ra == null || Ra.CapacityChanges == null || Ra.CapacityChanges.Count == 0)
				return Cap;
			List<RaCapacityChange> Changes = null;
			foreach (KeyValuePair<string, List<RaCapacityChange>> ForUser in Ra.CapacityChanges)
				if (String.Equals (ForUser.Key, sUserId, StringComparison.OrdinalIgnoreCase)) {
					Changes = ForUser.Value;
					break;
				}
			if (Changes == null || Changes.Count == 0)
				return Cap;
			double[] Out = (double[])Cap.Clone ();
			for (int nWeek = 0; nWeek < Out.Length && nWeek < Periods.Count; nWeek++) {
				int nRangeHours = GetHoursInPeriod (Periods [nWeek] [0], Periods [nWeek] [1]);
				// A period with no weekdays is left as it is.
				if (nRangeHours <= 0)
					continue;
				double dFactor = 1.0;
				foreach (RaCapacityChange Change in Changes) {
					// the part of the change's whole days that falls inside the period
					DateTime From = Change.From.Date > Periods [nWeek] [0] ? Change.From.Date : Periods [nWeek] [0];
					// A change's To date is inclusive, so its range ends the day after.
					DateTime To = Change.To.Date.AddDays (1) < Periods [nWeek] [1] ? Change.To.Date.AddDays (1) : Periods [nWeek] [1];
					if (To <= From)
						continue;
					double dHours = GetHoursInPeriod (From, To);
					double dGuard = Math.Max (0, Math.Min (3.0, Change.Factor));
					dFactor *= 1 + (dGuard - 1) * (dHours / nRangeHours);
				}
				Out [nWeek] *= dFactor;
			}
			return Out;
		}

		/// <summary>
		/// Per-user rows for the window: capacity, allocated hours and the tasks behind them,
		/// worked out the same way as the chart. Results are cached per key in the options' cache.
		/// </summary>
		private RaComputed ComputeRows (string sId, DateTime Start, DateTime End,
			RaData.TIMEPERIOD nPeriod, IList ProjectIds, RaOptions Ra)
		{
			ValidateWindow (Start, End, nPeriod);
			if (String.IsNullOrEmpty (sId))
				throw new ArgumentException ("A user or group id is required.");

			string sKey = CacheKey (sId, Start, End, nPeriod, ProjectIds, Ra);
			RaTurnCache Cache = Ra == null ? null : Ra.Cache;
			if (Cache != null && Cache.Rows.ContainsKey (sKey))
				return Cache.Rows [sKey];

			RaData Worker = NewWorker (Ra);
			Worker.sSelectedUserId = sId;
			Worker.QueryStart = Start.Date;
			Worker.QueryEnd = End;
			Worker.nTimePeriod = nPeriod;
			if (ProjectIds != null)
				foreach (object Id in ProjectIds)
					Worker.SelectedProjectIds.Add (Id);

			try {
				Worker.ComputeWindow ();
			} catch (ArgumentException ex) {
				// The lookup failure from BuildUserList is reworded for callers; other argument
				// errors pass through unchanged.
				if (ex.Message.IndexOf ("does not return a record", StringComparison.OrdinalIgnoreCase) >= 0)
					throw new ArgumentException ("User or group not found.");
				throw;
			}

			// Date ranges the same way BuildTimePeriods builds them, so the rows match the bars
			List<DateTime[]> Periods = new List<DateTime[]> ();
			DateTime Cursor = Worker.SnapToPeriodStart (Start.Date);
			string sLabel = "";
			while (Cursor < End) {
				DateTime Ending = Worker.GetPeriodEndingDate (Cursor, ref sLabel);
				Periods.Add (new DateTime[] { Cursor, Ending });
				Cursor = Ending;
			}

			// Bar values by start date; the period objects keep the contributions
			Dictionary<DateTime, TimePeriod> ByStart = new Dictionary<DateTime, TimePeriod> ();
			foreach (object Visible in Worker.TimePeriods) {
				TimePeriod Period = (TimePeriod)Visible;
				if (Period.bBefore || Period.bAfter)
					continue;
				ByStart [Period.StartDate] = Period;
			}

			UserSet GlobalUserSet = new BaseDataSet (GlobalVars).GetGlobalUserSet (false);
			bool bFlat = Ra != null && Ra.UseFlatCapacity;
			RaComputed Result = new RaComputed ();
			Result.UserIds.AddRange (Worker.SelectedUserIds);
			Result.Worker = Worker;
			Dictionary<string, double[]> Capacity = new Dictionary<string, double[]> ();
			Dictionary<string, string> Sources = new Dictionary<string, string> ();
			Dictionary<string, string> Names = new Dictionary<string, string> ();
			foreach (string sUserId in Worker.SelectedUserIds) {
				string sIgnoredSource;
				// CapacityFor sets LastCapacitySource, which is read on the next line.
				Capacity [sUserId] = Periods.Count == 0 ? new double[0] : Worker.CapacityFor (sUserId, Periods, bFlat, out sIgnoredSource);
				Sources [sUserId] = Periods.Count == 0 ? "default" : Worker.LastCapacitySource;
				if (Periods.Count > 0)
					Capacity [sUserId] = Worker.ScaleCapacity (sUserId, Capacity [sUserId], Periods, Ra);
				Names [sUserId] = GlobalUserSet.GetValue (sUserId, COLM_USER);
			}

			for (int nWeek = 0; nWeek < Periods.Count; nWeek++) {
				TimePeriod Period = ByStart.ContainsKey (Periods [nWeek] [0]) ? ByStart [Periods [nWeek] [0]] : null;
				foreach (string sUserId in Worker.SelectedUserIds) {
					RaUserPeriod Row = new RaUserPeriod ();
					Row.UserId = sUserId;
					Row.UserName = Names [sUserId];
					Row.PeriodStart = Periods [nWeek] [0];
					Row.PeriodEnd = Periods [nWeek] [1];
					Row.CapacityHours = Capacity [sUserId] [nWeek];
					Row.CapacitySource = Sources [sUserId];
					if (Period != null) {
						// the same allocation rule the chart uses
						Row.AllocatedHours = Worker.GetAllocatedHours (sUserId, Period);
						foreach (object TaskObject in Period.Tasks) {
							TaskContribution Task = TaskObject as TaskContribution;
							if (Task == null)
								continue;
							foreach (object ResObject in Task.Resources) {
								RsrcContribution Resource = ResObject as RsrcContribution;
								if (Resource == null || String.Compare (Resource.sGuid, sUserId, true) != 0)
									continue;
								RaContributor Contributor = new RaContributor ();
								Contributor.TaskId = Task.sGuid;
								Contributor.TaskName = Task.sName;
								Contributor.ProjectId = Task.sProjectId;
								Contributor.ProjectName = Task.sProjectName;
								Contributor.Hours = Resource.dHours;
								Contributor.IsTimeOff = Task.bTimeOffTask;
								Contributor.IsFiller = Task.bFiller;
								Contributor.IsTimephased = Task.bTimephased || Resource.bTimephased;
								Row.Contributors.Add (Contributor);
							}
							// unassigned hours are shared by the users who work in the period
							if (Worker.bShareUnassigned && Period != null) {
								double dUnassigned = GetUnassignedHours (Task);
								List<string> Workers = Worker.GetWorkingUsers (Period.StartDate, Period.EndDate);
								if (dUnassigned > 0.000001 && Workers.IndexOf (sUserId) >= 0) {
									double dShare = dUnassigned / Math.Max (1, Workers.Count);
									Row.AllocatedHours += dShare;
									Row.Contributors.Add (new RaContributor () { TaskId = Task.sGuid, TaskName = Task.sName, ProjectId = Task.sProjectId, ProjectName = Task.sProjectName, Hours = dShare, IsTimeOff = Task.bTimeOffTask, IsFiller = Task.bFiller, IsTimephased = Task.bTimephased, IsUnassigned = true });
								}
							}
						}
					}
					// In day mode, days with no capacity and no work are dropped, which takes out
					// weekends without a schedule.
					if (nPeriod == RaData.TIMEPERIOD.DAY && Row.CapacityHours <= 0 && Row.AllocatedHours <= 0)
						continue;       // weekend days are noise in day mode
					Row.Finish ();
					Result.Rows.Add (Row);
				}
			}

			if (Cache != null) {
				Cache.Rows [sKey] = Result;
				Cache.Computes++;
			}
			return Result;
		}

		// Capacity per period from the user's calendar; the source says whether the user
		// has a schedule or works the flat default
		private double[] CapacityFor (string sUserId, List<DateTime[]> Periods, bool bFlat, out string sSource)
		{
			double[] Cap = new double[Periods.Count];
			for (int nWeek = 0; nWeek < Periods.Count; nWeek++)
				Cap [nWeek] = GetUserHoursInPeriod (sUserId, Periods [nWeek] [0], Periods [nWeek] [1]);
			if (bFlat) {
				sSource = "default";
			} else {
				ScheduleSet Schedule = new ScheduleSet (GlobalVars).GetUserScheduleSet (sUserId);
				sSource = Schedule != null && Schedule.GetNumRecords () != 0 ? "schedule" : "default";
			}
			LastCapacitySource = sSource;
			return Cap;
		}

		private List<RaUserPeriod> ScopedRows (string sId, DateTime Start, DateTime End,
			RaData.TIMEPERIOD nPeriod, bool bDetail, RaScope Scope, RaOptions Ra, IList ProjectIds = null)
		{
			RaData Ignored;
			return ScopedRows (sId, Start, End, nPeriod, bDetail, Scope, Ra, ProjectIds, out Ignored);
		}

		/// <summary>
		/// Rows for the users the scope may see. Throws as if not found when neither the id nor any
		/// user it covers is visible. Task details from projects outside the scope are blanked and
		/// flagged hidden, but keep their hours; time off is always shown.
		/// </summary>
		private List<RaUserPeriod> ScopedRows (string sId, DateTime Start, DateTime End,
			RaData.TIMEPERIOD nPeriod, bool bDetail, RaScope Scope, RaOptions Ra, IList ProjectIds, out RaData Worker)
		{
			RaComputed Computed = ComputeRows (sId, Start, End, nPeriod, ProjectIds, Ra);
			Worker = Computed.Worker;
			if (Scope != null && Scope.UserIds != null) {
				bool bSelectedVisible = Computed.UserIds.Exists (delegate (string u) { return Scope.CanSeeUser (u); });
				if (!Scope.CanSeeUser (sId) && !bSelectedVisible)
					throw new ArgumentException ("User or group not found.");
			}
			List<RaUserPeriod> Out = new List<RaUserPeriod> ();
			foreach (RaUserPeriod Computed1 in Computed.Rows) {
				if (Scope != null && !Scope.CanSeeUser (Computed1.UserId))
					continue;
				// The computed rows may be cached, so copies are changed rather than the
				// originals.
				RaUserPeriod Row = Computed1.CloneWithoutContributors ();
				if (bDetail) {
					foreach (RaContributor Contributor in Computed1.Contributors) {
						RaContributor Copy = Contributor.Copy ();
						if (Scope != null && !Copy.IsTimeOff && !Scope.CanSeeProject (Copy.ProjectId)) {
							Copy.Hidden = true;
							Copy.TaskId = "";
							Copy.TaskName = "";
							Copy.ProjectId = "";
							Copy.ProjectName = "";
						}
						Row.Contributors.Add (Copy);
					}
				}
				Out.Add (Row);
			}
			return Out;
		}

		/// <summary>
		/// At most MaxRows rows; Truncated says how many more there were.
		/// </summary>
		public RaPage<RaUserPeriod> GetUserPeriods (string sUserOrGroupId, DateTime Start, DateTime End,
			RaData.TIMEPERIOD nPeriod, bool bDetail, RaScope Scope, RaOptions Ra = null)
		{
			List<RaUserPeriod> All = ScopedRows (sUserOrGroupId, Start, End, nPeriod, bDetail, Scope, Ra);
			RaPage<RaUserPeriod> Page = new RaPage<RaUserPeriod> ();
			Page.Total = All.Count;
			Page.Rows = All.Take (MaxRows).ToList ();
			Page.Truncated = All.Count - Page.Rows.Count;
			return Page;
		}

		// Finds, per candidate user, the first run of free days that covers the hours
		public RaSlotResult FindSlots (List<string> CandidateUserIds, double dHours, DateTime Earliest,
			DateTime Deadline, int nMaxResults, RaScope Scope, RaOptions Ra = null)
		{
			if (dHours <= 0)
				throw new ArgumentException ("Hours must be greater than zero.");
			Earliest = Earliest.Date;
			Deadline = Deadline.Date;
			if (Deadline < Earliest)
				throw new ArgumentException ("The deadline is before the earliest date.");
			// The deadline day is included, so the window ends the day after.
			DateTime End = Deadline.AddDays (1);
			ValidateWindow (Earliest, End, RaData.TIMEPERIOD.DAY);

			RaSlotResult Result = new RaSlotResult ();
			HashSet<string> Seen = new HashSet<string> (StringComparer.OrdinalIgnoreCase);
			foreach (string sUser in CandidateUserIds ?? new List<string> ()) {
				if (String.IsNullOrEmpty (sUser) || !Seen.Add (sUser))
					continue;
				if (Scope != null && !Scope.CanSeeUser (sUser))
					continue;
				List<RaUserPeriod> Rows = ScopedRows (sUser, Earliest, End, RaData.TIMEPERIOD.DAY, false, Scope, Ra);
				double dFreeTotal = 0;
				double dRunning = 0;
				DateTime? Begun = null;
				DateTime? Finished = null;
				string sName = "";
				foreach (RaUserPeriod Row in Rows.OrderBy (r => r.PeriodStart)) {
					sName = Row.UserName;
					double dFree = Math.Max (0, Row.FreeHours);
					dFreeTotal += dFree;
					// Free totals still add up after the slot is found.
					if (Finished.HasValue || dFree <= 0.01)
						continue;
					if (!Begun.HasValue)
						Begun = Row.PeriodStart;
					dRunning += dFree;
					// The small tolerance stops rounding from missing a run that is exactly long
					// enough.
					if (dRunning >= dHours - 0.0001)
						Finished = Row.PeriodStart;
				}
				Result.FreeHoursTotal += dFreeTotal;
				if (!Finished.HasValue) {
					Result.Omitted++;
					continue;
				}
				RaSlot Slot = new RaSlot ();
				Slot.UserId = sUser;
				Slot.UserName = sName;
				Slot.Start = Begun.Value;
				Slot.Finish = Finished.Value;               /* inclusive: last free day */
				Slot.FreeHours = dFreeTotal;
				Slot.Reason = dFreeTotal.ToString ("0.##", CultureInfo.InvariantCulture)
					+ " free hours from " + Earliest.ToString ("yyyy-MM-dd") + " to " + Deadline.ToString ("yyyy-MM-dd");
				Result.Slots.Add (Slot);
			}
			Result.Slots = Result.Slots.OrderBy (s => s.Finish).ThenByDescending (s => s.FreeHours)
				.ThenBy (s => s.UserName, StringComparer.OrdinalIgnoreCase).ToList ();
			if (nMaxResults > 0 && Result.Slots.Count > nMaxResults)
				Result.Slots = Result.Slots.Take (nMaxResults).ToList ();
			Result.FitsTotal = Result.FreeHoursTotal + 0.0001 >= dHours;
			Result.ShortBy = Result.FitsTotal ? 0 : dHours - Result.FreeHoursTotal;
			return Result;
		}

		// Null on an unscheduled date
		private static Nullable<DateTime> ParseDate (string sValue)
		{
			if (String.IsNullOrEmpty (sValue) || !Globals.IsValidDate (sValue))
				return null;
			return Globals.StringToDateTime (sValue);
		}

		// The task's dates, editability and each assignee's share of the remaining hours
		public RaTaskLoad GetTaskLoad (string sProjectTaskId, RaOptions Ra = null)
		{
			if (String.IsNullOrEmpty (sProjectTaskId))
				return null;
			RaTurnCache Cache = Ra == null ? null : Ra.Cache;
			if (Cache != null && Cache.Tasks.ContainsKey (sProjectTaskId))
				return Cache.Tasks [sProjectTaskId];
			ProjectTaskSet TaskSet = new ProjectTaskSet (GlobalVars);
			RaTaskLoad Load = null;
			if (TaskSet.QueryById (sProjectTaskId) == 1) {
				Load = new RaTaskLoad ();
				Load.TaskId = sProjectTaskId;
				Load.TaskName = TaskSet.GetValue (COLM_NAME);
				Load.ProjectId = TaskSet.GetValue ("ProjectID");
				Load.RemainingHours = TaskSet.GetRemainingDuration ();
				Load.PercentComplete = Globals.StringToDouble (TaskSet.GetValue ("PercentComplete"));
				Load.StartDate = ParseDate (TaskSet.GetValue ("StartDate"));
				Load.FinishDate = ParseDate (TaskSet.GetValue ("FinishDate"));
				Load.DueDate = ParseDate (TaskSet.GetValue ("DueDate"));
				Load.IsSummary = TaskSet.IsSummary ();
				Load.HasSuccessors = TaskSet.HasSuccessors ();
				Load.StartDateEditable = !TaskSet.GetPropertyReadOnly ("StartDate_Property");
				List<string> UserIds = null;
				ArrayList Percs = null;
				TaskSet.GetAssignPercUserIds (out UserIds, out Percs);
				if (UserIds.Count > 0) {
					for (int nShare = 0; nShare < UserIds.Count; nShare++) {
						RaShare Share = new RaShare ();
						Share.UserId = UserIds [nShare];
						Share.Hours = Load.RemainingHours * Convert.ToDouble (Percs [nShare]) / 100.0;
						Load.Shares.Add (Share);
					}
				} else {
					List<string> Assigned = null;
					TaskSet.GetAllAssignedUserIds (out Assigned);
					Assigned = Assigned.Where (x => !String.IsNullOrEmpty (x)).Distinct (StringComparer.OrdinalIgnoreCase).ToList ();
					foreach (string sUser in Assigned) {
						RaShare Share = new RaShare ();
						Share.UserId = sUser;
						Share.Hours = Load.RemainingHours / Assigned.Count;
						Load.Shares.Add (Share);
					}
				}
			}
			if (Cache != null)
				Cache.Tasks [sProjectTaskId] = Load;
			return Load;
		}

		// Group members, active non-group users with the skill or role, and the given user ids,
		// minus whoever the scope may not see
		public List<string> ExpandCandidates (string sGroupId, string sSkillId, string sRoleId,
			List<string> UserIds, RaScope Scope, RaOptions Ra = null)
		{
			List<string> Found = new List<string> ();
			UserSet GlobalUserSet = new BaseDataSet (GlobalVars).GetGlobalUserSet (false);
			if (!String.IsNullOrEmpty (sGroupId))
				GlobalUserSet.GetClanUsers (sGroupId, Found, false, false);
			DataTable UserTable = GlobalUserSet.Tables ["Users"];
			if (UserTable != null && (!String.IsNullOrEmpty (sSkillId) || !String.IsNullOrEmpty (sRoleId))) {
				foreach (DataRow Row in UserTable.Rows) {
					if (Globals.StringToBool (Row ["Workgroup"].ToString ()) || !Globals.StringToBool (Row ["Active"].ToString ()))
						continue;
					string sUserId = Row ["GUID"].ToString ();
					if (!String.IsNullOrEmpty (sSkillId) && UserTable.Columns.Contains ("Skills")
						&& Row ["Skills"].ToString ().IndexOf (sSkillId.Trim (), StringComparison.OrdinalIgnoreCase) >= 0)
						Found.Add (sUserId);
					if (!String.IsNullOrEmpty (sRoleId) && UserTable.Columns.Contains ("RoleID")
						&& String.Compare (Row ["RoleID"].ToString (), sRoleId, true) == 0)
						Found.Add (sUserId);
				}
			}
			if (UserIds != null)
				Found.AddRange (UserIds.Where (x => !String.IsNullOrEmpty (x)));
			return Found.Distinct (StringComparer.OrdinalIgnoreCase).Where (u => Scope == null || Scope.CanSeeUser (u)).ToList ();
		}

		// Monday to Friday days from one date up to, not including, the other
		private static int CountWeekdays (DateTime From, DateTime To)
		{
			int dWeekdays = 0;
			for (DateTime Day = From.Date; Day < To.Date; Day = Day.AddDays (1))
				if (Day.DayOfWeek != DayOfWeek.Saturday && Day.DayOfWeek != DayOfWeek.Sunday)
					dWeekdays++;
			return dWeekdays;
		}

		private static bool IsWorkDay (DateTime Day)
		{
			return Day.DayOfWeek != DayOfWeek.Saturday && Day.DayOfWeek != DayOfWeek.Sunday;
		}

		// Against the worker's calendars when there is a worker, else Monday to Friday
		private static bool UserWorks (RaData W, string sUserId, DateTime Day)
		{
			return W == null ? IsWorkDay (Day) : W.GetUserHoursOnDay (sUserId, Day) > 0;
		}

		// Work days between two dates for one user, negative in the past direction
		private static int UserWorkDaysBetween (RaData W, string sUserId, DateTime From, DateTime To)
		{
			int nSign = To >= From ? 1 : -1;
			DateTime First = nSign > 0 ? From.Date : To.Date;
			DateTime Last = nSign > 0 ? To.Date : From.Date;
			int dDays = 0;
			for (DateTime Day = First.AddDays (1); Day <= Last; Day = Day.AddDays (1))
				if (UserWorks (W, sUserId, Day))
					dDays++;
			return nSign * dDays;
		}

		/// <summary>
		/// Moves nDays working days from Day; stops after 3650 calendar days, so a user who never
		/// works still gets an answer.
		/// </summary>
		private static DateTime AddUserWorkDays (RaData W, string sUserId, DateTime Day, int nDays)
		{
			DateTime Out = Day.Date;
			int nStep = nDays < 0 ? -1 : 1;
			for (int dLeft = Math.Abs (nDays), nGuard = 0; dLeft > 0 && nGuard < 3650; nGuard++) {
				Out = Out.AddDays (nStep);
				if (UserWorks (W, sUserId, Out))
					dLeft--;
			}
			return Out;
		}

		/// <summary>
		/// Working days from Start up to Due, weighted by the user's scheduled fraction; flat
		/// Monday-Friday without a worker.
		/// </summary>
		private static double CountChartDays (RaData W, string sUserId, DateTime Start, DateTime Due)
		{
			double dDays = 0;
			List<string> Users = new List<string> () { sUserId };
			for (DateTime Day = Start; Day < Due; Day = Day.AddDays (1))
				dDays += W == null ? (IsWorkDay (Day) ? 1 : 0) : W.GetWorkFraction (Users, Day);
			return dDays;
		}

		// A share's hours spread the way the chart would place them: over the task's future
		// part (a past start counts as now), in proportion to the user's working fraction of
		// each day. A share that no working day covers lands on the first working day at or
		// after its start.
		private static List<LevelEntry> SpreadTask (RaData W, string sUserId, double dShareHours, DateTime Start, DateTime Due)
		{
			List<LevelEntry> Out = new List<LevelEntry> ();
			DateTime Now = DateTime.Now;
			DateTime Begins = Start < Now && Due > Now ? Now : Start;
			double dWorkDays = CountChartDays (W, sUserId, Begins, Due);
			List<string> Users = new List<string> () { sUserId };
			if (dWorkDays <= 0) {
				DateTime NextWork = Begins.Date;
				while (!UserWorks (W, sUserId, NextWork) && NextWork < Begins.Date.AddDays (60))
					NextWork = NextWork.AddDays (1);
				Out.Add (new LevelEntry () { UserId = sUserId, Day = NextWork, Hours = dShareHours });
				return Out;
			}
			for (DateTime Day = Begins; Day < Due; Day = Day.AddDays (1)) {
				double dFraction = W == null ? (IsWorkDay (Day) ? 1 : 0) : W.GetWorkFraction (Users, Day);
				if (dFraction <= 0)
					continue;
				Out.Add (new LevelEntry () { UserId = sUserId, Day = Day.Date, Hours = dShareHours * dFraction / dWorkDays });
			}
			return Out;
		}

		// Warnings for the days or weeks in which adding the users to the task would
		// over allocate them
		public List<string> CheckAssignment (string sProjectTaskId, List<string> AddedUserIds, List<string> RemovedUserIds,
			RaScope Scope, RaOptions Ra = null)
		{
			List<string> Warnings = new List<string> ();
			RaTaskLoad Load = GetTaskLoad (sProjectTaskId, Ra);
			if (Load == null || AddedUserIds == null || AddedUserIds.Count == 0 || Load.RemainingHours <= 0)
				return Warnings;

			DateTime Start = (Load.StartDate ?? DateTime.Today).Date;
			DateTime End = (Load.DueDate ?? Load.FinishDate ?? Start.AddDays (14)).Date.AddDays (1);
			if (End <= Start)
				End = Start.AddDays (1);
			if ((End - Start).TotalDays > 400)
				End = Start.AddDays (400);

			// groups are expanded to their members
			UserSet GlobalUserSet = new BaseDataSet (GlobalVars).GetGlobalUserSet (false);
			List<string> NewUserIds = new List<string> ();
			foreach (string sUser in AddedUserIds) {
				if (String.IsNullOrEmpty (sUser))
					continue;
				if (GlobalUserSet.IsGroup (sUser))
					NewUserIds.AddRange (ExpandCandidates (sUser, null, null, null, Scope, Ra));
				else
					NewUserIds.Add (sUser);
			}
			NewUserIds = NewUserIds.Distinct (StringComparer.OrdinalIgnoreCase).ToList ();

			// the remaining hours are split evenly over the assignees after the change
			HashSet<string> Existing = new HashSet<string> (Load.Shares.Select (s => s.UserId), StringComparer.OrdinalIgnoreCase);
			HashSet<string> Removed = new HashSet<string> (RemovedUserIds ?? new List<string> (), StringComparer.OrdinalIgnoreCase);
			// Assignees after the change: 3 existing, 1 removed and 2 added gives 4.
			int nAssignees = Math.Max (1, Existing.Count (x => !Removed.Contains (x)) + NewUserIds.Count (x => !Existing.Contains (x)));
			double dShareHours = Load.RemainingHours / nAssignees;

			foreach (string sUser in NewUserIds) {
				if (Existing.Contains (sUser) && !Removed.Contains (sUser))
					continue;
				if (Scope != null && !Scope.CanSeeUser (sUser))
					continue;
				bool bByDay = (End - Start).TotalDays <= 14;
				RaData W;
				List<RaUserPeriod> Rows = ScopedRows (sUser, Start, End, bByDay ? TIMEPERIOD.DAY : TIMEPERIOD.WEEK, false, Scope, Ra, null, out W);
				double dTaskDays = CountChartDays (W, sUser, Start, End);
				if (dTaskDays <= 0)
					continue;
				foreach (RaUserPeriod Row in Rows) {
					DateTime From = Row.PeriodStart > Start ? Row.PeriodStart : Start;
					DateTime To = Row.PeriodEnd < End ? Row.PeriodEnd : End;
					double dDays = CountChartDays (W, sUser, From, To);
					if (dDays <= 0)
						continue;
					// 10 share hours over a 5-day task with 2 of those days in the week adds 4
					// hours to that week.
					double dAdded = dShareHours * dDays / dTaskDays;
					double dOver = Row.AllocatedHours + dAdded - Row.CapacityHours;
					if (dOver > 0.01)
						Warnings.Add (Row.UserName + " would be over allocated by " + dOver.ToString ("0.#", CultureInfo.InvariantCulture)
							+ " hours " + (bByDay ? "on " : "in the week of ") + Row.PeriodStart.ToString ("yyyy-MM-dd") + ".");
				}
			}
			return Warnings;
		}

		// Proposes start date shifts that clear the overloaded days of the user or group
		public RaProposal ProposeLevel (string sUserOrGroupId, DateTime Start, DateTime End, RaLevelOptions Options,
			RaScope Scope, RaOptions Ra = null)
		{
			RaLevelOptions Opt = Options ?? new RaLevelOptions ();
			Start = Start.Date;
			End = End.Date;
			RaData W;
			List<RaUserPeriod> Rows = ScopedRows (sUserOrGroupId, Start, End, TIMEPERIOD.DAY, true, Scope, Ra, null, out W);
			RaProposal Proposal = new RaProposal ();
			Func<string, DateTime, string> Key = (sUser, Day) => sUser + "|" + Day.ToString ("yyyyMMdd");

			Dictionary<string, double> Alloc = new Dictionary<string, double> ();
			Dictionary<string, double> Cap = new Dictionary<string, double> ();
			Dictionary<string, RaUserPeriod> RowByKey = new Dictionary<string, RaUserPeriod> ();
			Dictionary<string, List<LevelEntry>> Tasks = new Dictionary<string, List<LevelEntry>> ();
			Dictionary<string, string> TaskNames = new Dictionary<string, string> ();
			foreach (RaUserPeriod Row in Rows) {
				string sKey = Key (Row.UserId, Row.PeriodStart);
				Alloc [sKey] = Row.AllocatedHours;
				Cap [sKey] = Row.CapacityHours;
				RowByKey [sKey] = Row;
				// only plain, visible task work can be moved
				foreach (RaContributor Contributor in Row.Contributors) {
					if (Contributor.Hidden || Contributor.IsTimeOff || Contributor.IsFiller || Contributor.IsTimephased
						|| Contributor.IsUnassigned || String.IsNullOrEmpty (Contributor.TaskId))
						continue;
					if (!Tasks.ContainsKey (Contributor.TaskId))
						Tasks [Contributor.TaskId] = new List<LevelEntry> ();
					Tasks [Contributor.TaskId].Add (new LevelEntry () { UserId = Row.UserId, Day = Row.PeriodStart, Hours = Contributor.Hours });
					TaskNames [Contributor.TaskId] = Contributor.TaskName;
				}
			}

			Dictionary<int, List<string>> Shifts = new Dictionary<int, List<string>> ();
			HashSet<string> Moved = new HashSet<string> (StringComparer.OrdinalIgnoreCase);
			HashSet<string> Affected = new HashSet<string> (StringComparer.OrdinalIgnoreCase);
			int nMaxOps = Math.Max (0, Opt.MaxOperations);
			List<DateTime> Days = Rows.Select (r => r.PeriodStart.Date).Distinct ().OrderBy (d => d).ToList ();
			List<string> Users = Rows.Select (r => r.UserId).Distinct ().ToList ();
			foreach (DateTime Day in Days) {
				foreach (string sUser in Users) {
					string sKey = Key (sUser, Day);
					int nTries = 0;
					// 50 tries per user-day stops the loop even if a move does not lower the load.
					while (Alloc.ContainsKey (sKey) && Alloc [sKey] > Cap [sKey] + 0.01 && nTries++ < 50) {
						string sReason;
						if (!TryLevelMove (W, sUser, Day, Start, End, Opt, nMaxOps, Key, Alloc, Cap, Tasks, Moved, Shifts, Affected, Ra, out sReason)) {
							Proposal.Unresolved.Add (Day.ToString ("yyyy-MM-dd") + " " + RowByKey [sKey].UserName + ": " + sReason);
							break;
						}
					}
				}
			}

			// one operation per shift
			foreach (int nShift in Shifts.Keys.OrderBy (x => x)) {
				Dictionary<string, object> Operation = new Dictionary<string, object> ();
				Operation ["op"] = "set_property";
				Operation ["scope"] = new Dictionary<string, object> () { { "ids", Shifts [nShift].Cast<object> ().ToList () } };
				Operation ["property"] = "StartDate";
				Operation ["mode"] = "adjust";
				Operation ["value"] = new Dictionary<string, object> () { { "add_days", nShift } };
				Proposal.Operations.Add (Operation);
			}
			Proposal.TasksMoved = Moved.Count;

			foreach (RaUserPeriod Row in Rows) {
				if (!Affected.Contains (Row.UserId))
					continue;
				Proposal.Before.Add (Row.CloneWithoutContributors ());
				RaUserPeriod After = Row.CloneWithoutContributors ();
				After.AllocatedHours = Math.Max (0, Alloc [Key (Row.UserId, Row.PeriodStart)]);
				After.Finish ();
				Proposal.After.Add (After);
			}

			StringBuilder Summary = new StringBuilder ();
			if (Proposal.Operations.Count == 0)
				Summary.Append ("No tasks need to move.");
			else
				Summary.Append ("Move " + Moved.Count.ToString () + " task(s) later in " + Proposal.Operations.Count.ToString ()
					+ " change(s) (" + String.Join (", ", Shifts.Keys.OrderBy (x => x).Select (x => "+" + x.ToString () + " day" + (x == 1 ? "" : "s")))
					+ "); the dates after the move are an estimate because the finish is recalculated from the working calendar. Tasks with linked successors are never moved.");
			if (Proposal.Unresolved.Count > 0)
				Summary.Append (" " + Proposal.Unresolved.Count.ToString () + " overloaded day(s) could not be fixed.");
			Proposal.Summary = Summary.ToString ();
			return Proposal;
		}

		// Tries to clear one overloaded user-day by shifting one task's start date; on success the
		// allocations, task entries and shift lists are updated
		private bool TryLevelMove (RaData W, string sUser, DateTime Day, DateTime WinStart, DateTime WinEnd,
			RaLevelOptions Opt, int nMaxOps, Func<string, DateTime, string> Key,
			Dictionary<string, double> Alloc, Dictionary<string, double> Cap,
			Dictionary<string, List<LevelEntry>> Tasks, HashSet<string> Moved,
			Dictionary<int, List<string>> Shifts, HashSet<string> Affected, RaOptions Ra, out string sReason)
		{
			string sDayKey = Key (sUser, Day);
			List<LevelCandidate> Candidates = new List<LevelCandidate> ();
			List<string> Skipped = new List<string> ();

			// candidate tasks on the day, with slack before their due date
			foreach (KeyValuePair<string, List<LevelEntry>> TaskEntry in Tasks) {
				if (!TaskEntry.Value.Exists (e => e.UserId == sUser && e.Day == Day))
					continue;
				string sTaskId = TaskEntry.Key;
				if (Moved.Contains (sTaskId)) {
					Skipped.Add ("the task was already moved");
					continue;
				}
				if (Opt.KeepTaskIds != null && Opt.KeepTaskIds.Exists (x => String.Equals (x, sTaskId, StringComparison.OrdinalIgnoreCase))) {
					Skipped.Add ("the task is on the keep list");
					continue;
				}
				if (Opt.OnlyTaskIds != null && !Opt.OnlyTaskIds.Exists (x => String.Equals (x, sTaskId, StringComparison.OrdinalIgnoreCase)))
					continue;
				RaTaskLoad Load = GetTaskLoad (sTaskId, Ra);
				if (Load == null)
					continue;
				if (Load.IsSummary)
					Skipped.Add ("it is a summary task");
				else if (!Load.StartDateEditable)
					Skipped.Add ("start date is calculated");
				else if (Load.HasSuccessors)
					Skipped.Add ("it has linked successors that would move with it");
				else if (!Load.StartDate.HasValue)
					Skipped.Add ("no start date");
				else if (!Load.DueDate.HasValue)
					Skipped.Add ("no due date");
				else {
					DateTime Finish = (Load.FinishDate ?? TaskEntry.Value.Max (e => e.Day)).Date;
					// Slack is the days from the finish (or the task's last entry) to the due
					// date.
					int nSlack = (Load.DueDate.Value.Date - Finish).Days;
					if (nSlack <= 0 && !Opt.AllowPastDueDate)
						Skipped.Add ("no task with slack");
					else
						Candidates.Add (new LevelCandidate () { TaskId = sTaskId, Load = Load, Finish = Finish, Slack = nSlack });
				}
			}
			Candidates = Candidates.OrderByDescending (c => c.Slack).ThenBy (c => c.Load.PercentComplete)
				.ThenBy (c => c.Load.TaskName, StringComparer.OrdinalIgnoreCase).ToList ();

			bool bOutOfOps = false;
			bool bTooSmall = false;
			foreach (LevelCandidate Candidate in Candidates) {
				List<LevelEntry> Entries = Tasks [Candidate.TaskId];
				double dOnDay = Entries.Where (e => e.UserId == sUser && e.Day == Day).Sum (e => e.Hours);
				// A task whose hours on the day don't bring it under capacity can't clear the day
				// alone.
				if (Alloc [sDayKey] - dOnDay > Cap [sDayKey] + 0.01) {
					// moving this task alone doesn't clear the day
					bTooSmall = true;
					continue;
				}
				for (int nTry = 1; nTry <= 120; nTry++) {
					// +1, -1, +2, -2 ... when moving both ways, else +1, +2 ...
					int nShift = Opt.MoveBothDirections ? (nTry % 2 == 1 ? (nTry + 1) / 2 : -(nTry / 2)) : nTry;
					if (!Opt.MoveBothDirections && nTry > MaxShiftDays)
						break;
					if (Math.Abs (nShift) > MaxShiftDays)
						break;
					DateTime NewStart = Candidate.Load.StartDate.Value.Date.AddDays (nShift);
					List<string> EntryUsers = Entries.Select (e => e.UserId).Distinct ().ToList ();
					if (EntryUsers.Any (u => !UserWorks (W, u, NewStart)))
						continue;
					// A start is never moved into the past.
					if (NewStart < DateTime.Today)
						continue;
					string sFirstUser = EntryUsers.Count > 0 ? EntryUsers [0] : sUser;
					// The finish moves by the same number of working days as the start, counted on
					// the first assignee's calendar.
					int nWorkDays = UserWorkDaysBetween (W, sFirstUser, Candidate.Load.StartDate.Value.Date, NewStart);
					if (nWorkDays == 0)
						continue;
					DateTime NewFinish = AddUserWorkDays (W, sFirstUser, Candidate.Finish, nWorkDays);
					bool bPastDue = !Opt.AllowPastDueDate && NewFinish > Candidate.Load.DueDate.Value.Date;
					if (bPastDue) {
						// Going forward only, a later start only lands later still, so the search
						// stops here.
						if (nShift > 0 && !Opt.MoveBothDirections)
							break;
						continue;
					}
					// A new shift size needs a free operation slot, and the number of moved tasks
					// is capped at MaxRowsPerProposal.
					if (!(Shifts.ContainsKey (nShift) || Shifts.Count < nMaxOps) || Moved.Count >= MaxRowsPerProposal) {
						bOutOfOps = true;
						continue;
					}

					// spread the shares again from the new start
					List<LevelEntry> Spread = new List<LevelEntry> ();
					foreach (string sEntryUser in EntryUsers) {
						RaShare Share = Candidate.Load.Shares.FirstOrDefault (sh => String.Equals (sh.UserId, sEntryUser, StringComparison.OrdinalIgnoreCase));
						double dShareHours = Share != null ? Share.Hours : Entries.Where (e => e.UserId == sEntryUser).Sum (e => e.Hours);
						// The original time of day is kept on the new start.
						Spread.AddRange (SpreadTask (W, sEntryUser, dShareHours, NewStart.Date.Add (Candidate.Load.StartDate.Value.TimeOfDay), Candidate.Load.DueDate.Value));
					}

					// the change per user-day: the old entries out, the new ones inside the window in
					Dictionary<string, double> Delta = new Dictionary<string, double> ();
					foreach (LevelEntry Old in Entries) {
						string sKey = Key (Old.UserId, Old.Day);
						Delta [sKey] = (Delta.ContainsKey (sKey) ? Delta [sKey] : 0) - Old.Hours;
					}
					List<LevelEntry> Kept = new List<LevelEntry> ();
					foreach (LevelEntry Added in Spread) {
						// Hours that land outside the window are left out of the totals and the
						// entries.
						if (Added.Day < WinStart || Added.Day >= WinEnd)
							continue;
						Kept.Add (Added);
						string sKey = Key (Added.UserId, Added.Day);
						Delta [sKey] = (Delta.ContainsKey (sKey) ? Delta [sKey] : 0) + Added.Hours;
					}

					// no day may become overloaded
					bool bFits = true;
					foreach (KeyValuePair<string, double> Change in Delta) {
						double dAlloc = Alloc.ContainsKey (Change.Key) ? Alloc [Change.Key] : 0;
						double dCap = Cap.ContainsKey (Change.Key) ? Cap [Change.Key] : 0;
						// Only days that gain hours are checked.
						if (Change.Value > 0 && dAlloc + Change.Value > dCap + 0.01) {
							bFits = false;
							break;
						}
					}
					if (!bFits)
						continue;

					foreach (KeyValuePair<string, double> Change in Delta) {
						if (!Alloc.ContainsKey (Change.Key))
							Alloc [Change.Key] = 0;
						// Days new to the map get zero capacity so later checks find a value.
						if (!Cap.ContainsKey (Change.Key))
							Cap [Change.Key] = 0;
						Alloc [Change.Key] += Change.Value;
					}
					foreach (LevelEntry Old in Entries)
						Affected.Add (Old.UserId);
					Entries.Clear ();
					Entries.AddRange (Kept);
					if (!Shifts.ContainsKey (nShift))
						Shifts [nShift] = new List<string> ();
					Shifts [nShift].Add (Candidate.TaskId);
					Moved.Add (Candidate.TaskId);
					sReason = "";
					return true;
				}
			}

			if (bOutOfOps)
				sReason = "more changes needed";
			else if (Candidates.Count > 0 && !bTooSmall)
				sReason = "would pass the due date or overload another day";
			else if (Candidates.Count > 0)
				sReason = "no single task clears the overload by moving";
			else if (Skipped.Count > 0)
				sReason = Skipped [0];
			else
				sReason = "no task with slack";
			return false;
		}

		// Runs CompareWithChart for the configured percentage of calls
		public void CompareWithChartIfSampled ()
		{
			int nPercent = ShadowSamplePercent;
			if (nPercent <= 0)
				return;
			if (nPercent < 100) {
				int nRoll;
				lock (ShadowRandom) {
					nRoll = ShadowRandom.Next (100);
				}
				if (nRoll >= nPercent)
					return;
			}
			CompareWithChart ();
		}

		// Logs where the per-user rows disagree with the chart of the last query, and a dry run
		// of the leveling proposal; never throws
		public void CompareWithChart ()
		{
			try {
				if (nViewType != VIEWTYPE.RESALLOCBAR || nShowUsers != SHOWUSERS.USERLIST || String.IsNullOrEmpty (sSelectedUserId))
					return;
				Stopwatch Total = Stopwatch.StartNew ();
				// Options picked to match how the chart was built, so only real differences are
				// logged.
				RaOptions Options = new RaOptions () { UseFlatCapacity = bFlatCapacity, AllAssignedTasks = false, IncludeUnassigned = true };
				RaComputed Computed = ComputeRows (sSelectedUserId, QueryStart.Date, QueryEnd, nTimePeriod, SelectedProjectIds, Options);
				long nTypedMs = Total.ElapsedMilliseconds;

				int nDiffs = 0;
				foreach (RaUserPeriod Row in Computed.Rows) {
					TimePeriod Match = null;
					foreach (object PeriodObject in TimePeriods) {
						TimePeriod Period = (TimePeriod)PeriodObject;
						if (!Period.bBefore && !Period.bAfter && Period.StartDate == Row.PeriodStart) {
							Match = Period;
							break;
						}
					}
					double dChart = Match == null ? 0 : GetUserLoad (Row.UserId, Match, true);
					if (Math.Abs (dChart - Row.AllocatedHours) > 0.01) {
						nDiffs++;
						LogAction ("RaData shadow: DIFF user " + Row.UserName + " period " + Row.PeriodStart.ToString ("yyyy-MM-dd")
							+ " chart " + dChart.ToString ("0.##") + " typed " + Row.AllocatedHours.ToString ("0.##"));
					}
				}
				LogAction ("RaData shadow: compared " + Computed.Rows.Count.ToString () + " user-periods, " + nDiffs.ToString ()
					+ " differences; typed pass " + nTypedMs.ToString () + " ms");

				int nBarDiffs = 0;
				foreach (object PeriodObject in TimePeriods) {
					TimePeriod Period = (TimePeriod)PeriodObject;
					if (Period.bBefore || Period.bAfter || !Period.bVisible)
						continue;
					double dAllUsers = 0;
					foreach (string sUserId in SelectedUserIds)
						dAllUsers += GetUserLoad (sUserId, Period, true);
					// The tolerance grows with the user count, 0.01 hours each.
					if (Math.Abs (Period.dTotalValue - dAllUsers) > 0.01 * Math.Max (1, SelectedUserIds.Count)) {
						nBarDiffs++;
						LogAction ("RaData shadow: DIFF bar total of the period " + Period.StartDate.ToString ("yyyy-MM-dd")
							+ " chart " + Period.dTotalValue.ToString ("0.##") + " all users " + dAllUsers.ToString ("0.##"));
					}
				}

				DateTime LevelEnd = QueryEnd.Date;
				if ((LevelEnd - QueryStart.Date).TotalDays > 92)
					LevelEnd = QueryStart.Date.AddDays (92);
				Stopwatch LevelTimer = Stopwatch.StartNew ();
				RaProposal Proposal = ProposeLevel (sSelectedUserId, QueryStart.Date, LevelEnd, null, null,
					new RaOptions () { UseFlatCapacity = false, AllAssignedTasks = true });
				bool bTooMany = Proposal.Operations.Count > 10;
				LogAction ("RaData shadow: level dry run " + Proposal.Operations.Count.ToString () + " operation(s), "
					+ Proposal.TasksMoved.ToString () + " task(s), " + Proposal.Unresolved.Count.ToString () + " unresolved, "
					+ LevelTimer.ElapsedMilliseconds.ToString () + " ms" + (bTooMany ? " RULE VIOLATION: more than 10 operations" : ""));
				LogAction ("RaData shadow: total " + Total.ElapsedMilliseconds.ToString () + " ms");
			} catch (Exception ex) {
				try {
					// Logging itself can fail; the comparison must never reach the caller.
					LogAction ("RaData shadow: EXCEPTION " + ex.ToString ());
				} catch (Exception) {
				}
			}
		}

		/// <summary>
		/// Hours one user carries for one task on one day while leveling.
		/// </summary>
		private class LevelEntry
		{
			public string UserId;
			public DateTime Day;
			public double Hours;
		}

		/// <summary>
		/// A task that could be moved, with its finish and slack in days.
		/// </summary>
		private class LevelCandidate
		{
			public string TaskId;
			public RaTaskLoad Load;
			public DateTime Finish;
			public int Slack;
		}

		public enum SHOWPROJECTS
		{
			NONE = -1,
			PROJLIST = 0,
			FOLDIST = 1,
			PORTLIST = 2,
			ASSYLIST = 3,
		}

		public enum SHOWUSERS
		{
			NONE = -1,
			USERLIST = 0,
			SKILLIST = 1,
			ROLELIST = 2,
			LINELIST = 3,
		}

		public enum TIMEPERIOD
		{
			NONE = -1,
			DAY = 0,
			WEEK = 1,
			MONTH = 2,
			QUARTER = 3,
			YEAR = 4,
		}

		public enum VIEWTYPE
		{
			NONE = -1,
			RESALLOCBAR = 0,
			TASKGRID = 1,
			USERGRID = 2,
			AVAILBAR = 3,
			RESREQBAR = 4,
			RESREQGRID = 5,
			ALERTSGRID = 6,
		}
	}
}
