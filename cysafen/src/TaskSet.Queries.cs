/*
 * Queries and updates the Tasks table of time log entries, covering hour totals, filtered lists,
 * running timers, approval flags, overtime, and starting and stopping timers. Most methods build a
 * WHERE clause as a string, put an OleDbCommand in SelectCommand and DataAdapter.SelectCommand,
 * call Fill, and then read from Tables or GetValue, so each call replaces what the instance has
 * loaded. Several methods run their lookups on a new TaskSet so that the caller's loaded rows stay
 * in place. A timer is running while its row has a NULL EndTime: starting one inserts such a row,
 * and stopping it fills in EndTime and Duration in seconds. StartTimerByValues stops any running
 * timer before NewTimerByValues creates the next row.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.DirectoryServices.AccountManagement;

namespace cysafen
{
    public partial class TaskSet : BaseDataSet
	{
        #region Globals

        #endregion

        #region OleDb

        /// <summary>
        /// Gates text that is spliced directly into a SELECT SUM(...) expression. Only letters,
        /// digits, underscore, dot and square brackets pass, so "Tasks.Duration" and "[Duration]"
        /// are accepted, while "Duration)" or "a b" are rejected.
        /// </summary>
        private static bool IsColumnName(string sColumn)
        {
            // A null or empty name returns false, so QueryTotalByDbColumn throws for it instead of
            // building "SUM()".
            if (string.IsNullOrEmpty(sColumn))
                return false;
            foreach (char c in sColumn)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '[' || c == ']'))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the shared filter used by the totals, listing, billing and overtime queries,
        /// adding one condition for each non-empty argument. The result always ends with the
        /// non-correction test, so it is never empty, and callers can prefix "WHERE " without
        /// checking.
        /// </summary>
        public string BuildQueryByValuesWhereClause(DateTime StartDate, DateTime EndDate, string sUserId = "",
            string sProjectId = "", string sSubprojectId = "", string sProjectTaskId = "",
            string sCategoryId = "", string sClientId = "", string sFolder = "")
        {
            string sWhere = "";
            // The date range applies only when both dates are past 1970, so a default DateTime
            // (year 1) in either argument drops the date filter completely. The range includes
            // StartDate and excludes EndDate.
            if (StartDate.Year > 1970 && EndDate.Year > 1970)
            {
                sWhere += "StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
                sWhere += "StartTime <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);
            }
            if (!string.IsNullOrEmpty(sUserId))
            {
                // BuildUserQueryString can return an empty string, and in that case no user
                // condition is added.
                string sWhere2 = BuildUserQueryString(sUserId, "Tasks.UserID");
                if (!string.IsNullOrEmpty(sWhere2))
                {
                    // Before each condition, the result of WhereAnd on the clause built so far is
                    // inserted, so the conditions join in the order shown here.
                    sWhere += WhereAnd(sWhere) + sWhere2;
                }
            }
            if (!string.IsNullOrEmpty(sProjectId))
            {
                sWhere += WhereAnd(sWhere) + "ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
            }
            if (!string.IsNullOrEmpty(sSubprojectId))
            {
                sWhere += WhereAnd(sWhere) + "SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";
            }
            if (!string.IsNullOrEmpty(sProjectTaskId))
            {
                sWhere += WhereAnd(sWhere) + "ProjectTaskID = '" + EscapeSqlValue(sProjectTaskId) + "'";
            }
            if (!string.IsNullOrEmpty(sCategoryId))
            {
                sWhere += WhereAnd(sWhere) + "CategoryID = '" + EscapeSqlValue(sCategoryId) + "'";
            }
            if (!string.IsNullOrEmpty(sClientId))
            {
                sWhere += WhereAnd(sWhere) + "ClientID = '" + EscapeSqlValue(sClientId) + "'";
            }
            if (!string.IsNullOrEmpty(sFolder))
            {
                // The folder test names Projects.Folder, but every query in this file that uses
                // the clause selects only FROM Tasks.
                sWhere += WhereAnd(sWhere) + "Projects.Folder = '" + EscapeSqlValue(sFolder) + "'";
            }
            // The separator is needed only when an earlier condition exists. With no dates and no
            // ids, the clause is just the correction test.
            if (sWhere.Length > 0)
            {
                sWhere += " AND ";
            }
            sWhere += "(CorrectionID IS NULL OR CorrectionID = '')"; // actual entry, not correction
            return sWhere;
        }

        /// <summary>
        /// Sums one column of Tasks over the shared filter. For a column whose name contains
        /// "Duration", the stored seconds are turned into hours, so a sum of 9000 returns 2.5. For
        /// any other column, the raw sum is returned as a double.
        /// </summary>
        public double QueryTotalByDbColumn(string sDbQueryColumn,
            DateTime StartDate, DateTime EndDate, string sUserId = "",
            string sProjectId = "", string sSubprojectId = "", string sProjectTaskId = "",
            string sCategoryId = "", string sClientId = "", string sFolder = "")
        {
            // The column name is concatenated into the SQL text, so it must pass IsColumnName
            // first. Anything else stops here with an ArgumentException.
            if (!IsColumnName(sDbQueryColumn))
            {
                throw new ArgumentException("Invalid column name", "sDbQueryColumn");
            }
            string sWhere = BuildQueryByValuesWhereClause(StartDate, EndDate, sUserId,
                sProjectId, sSubprojectId, sProjectTaskId, sCategoryId, sClientId, sFolder);
            if (!string.IsNullOrEmpty(sWhere))
            {
                sWhere = " WHERE " + sWhere;
            }
            // This test ignores case. On databases other than MS Access, the duration column is
            // cast to BIGINT before summing.
            if (sDbQueryColumn.ToLower().Contains("duration"))
            {
                if ((GlobalVars != null) && GlobalVars.bMsAccess)
                    SelectCommand = new OleDbCommand("SELECT SUM(" + sDbQueryColumn + ") as Total FROM Tasks " + sWhere, Connection);
                else
                    SelectCommand = new OleDbCommand("SELECT SUM(CAST(" + sDbQueryColumn + " AS BIGINT)) as Total FROM Tasks " + sWhere, Connection);
            }
            else
            {
                SelectCommand = new OleDbCommand("SELECT SUM(" + sDbQueryColumn + ") as Total FROM Tasks " + sWhere, Connection);
            }
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            // This test is case sensitive ("Duration"), unlike the lowercase test above, so the
            // seconds-to-hours conversion depends on how the caller spells the column.
            if (sDbQueryColumn.IndexOf("Duration") >= 0)
            {   // Convert seconds to hours
                return (Globals.StringToLong(GetValue("Total")) / (3600.0));
            }
            return (Globals.StringToDouble(GetValue("Total")));
        }

        /// <summary>
        /// Loads every Tasks row that matches the shared filter, newest StartTime first, into this
        /// instance and returns the row count. A missing table counts as 0 rows. Later calls such
        /// as SetBilledFalseByValues read the rows from Tables[sDbTable].
        /// </summary>
        public int QueryByValues(DateTime StartDate, DateTime EndDate, string sUserId = "",
            string sProjectId = "", string sSubprojectId = "", string sProjectTaskId = "",
            string sCategoryId = "", string sClientId = "", string sFolder = "")
        {
            string sWhere = BuildQueryByValuesWhereClause(StartDate, EndDate, sUserId,
                sProjectId, sSubprojectId, sProjectTaskId, sCategoryId, sClientId, sFolder);
            // The WHERE prefix needs no emptiness check because BuildQueryByValuesWhereClause
            // always returns at least the correction test.
            SelectCommand = new OleDbCommand("SELECT * FROM Tasks WHERE " + sWhere + " ORDER BY StartTime DESC", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable table = Tables[sDbTable];
            if (table == null)
            {
                return (0);
            }
            return (table.Rows.Count);
        }

        /// <summary>
        /// Clears the Billed flag on every matching entry that is currently billed, and returns how
        /// many entries were changed. Rows that are not billed, or whose GUID cannot be loaded, are
        /// skipped and not counted.
        /// </summary>
        public int SetBilledFalseByValues(DateTime StartDate, DateTime EndDate, string sUserId = "",
            string sProjectId = "", string sSubprojectId = "", string sProjectTaskId = "",
            string sCategoryId = "", string sClientId = "", string sFolder = "",
            string sHistoryHint = "Invoice deleted, marked unbilled")
        {
            // This fills this instance's table. The loop below walks those rows and writes each
            // change through a separate TaskSet.
            int nRows = QueryByValues(StartDate, EndDate, sUserId,
                sProjectId, sSubprojectId, sProjectTaskId, sCategoryId, sClientId, sFolder);
            if (nRows == 0)
                return 0;

            DataTable table = Tables[sDbTable];
            if (table == null)
                return 0;

            int nUpdated = 0; // Count of tasks updated by this call
            foreach (DataRow row in table.Rows)
            {
                string sGUID = row["GUID"].ToString();
                // Each row is reloaded by GUID into its own TaskSet, so SetValue and Update act on
                // that single entry and not on the whole listing.
                TaskSet tasks = GetTimelogSet(sGUID, true);
                if ((tasks != null) && tasks.IsBilled())
                {
                    tasks.SetValue("Billed", "false");
                    // The hint is set before Update, so the history written for the change carries
                    // the given reason.
                    tasks.sHistoryHint = sHistoryHint;
                    tasks.Update();
                    nUpdated++;
                }
            }
            return nUpdated;
        }

        /// <summary>
        /// Adds up a user's logged hours in the date range and, if asked, the scheduled time-off
        /// hours in that range. The method always returns true, and the total comes back through
        /// dHours.
        /// </summary>
        public bool QueryTimesheetHours(string sUserId, DateTime StartDate, DateTime EndDate, bool bIncludeTimeOff, out double dHours)
        {
            // If bIncludeTimeOff is true, then scheduled billable hours (PTO, OOO etc.) will be included in the totals

            dHours = 0.0;
            // A new TaskSet runs the sum, so this instance's loaded rows are left as they are.
            TaskSet tasks = new TaskSet(GlobalVars);
            // Convert secs to hours
            double dSecsRegular = tasks.QueryTotalByDbColumn("Tasks.Duration", StartDate, EndDate, sUserId, "", "", "", "", "");

            // QueryTotalByDbColumn already converts "Tasks.Duration" to hours, so dSecsRegular
            // holds hours and adds directly to dScheduledHours. For example, 7200 seconds returns
            // 2.0, and 2.0 plus 8.0 scheduled gives a dHours of 10.0.
            double dScheduledHours = 0.0;
            if (bIncludeTimeOff)
            {
                TimeOffSet scheduled = new TimeOffSet(GlobalVars);
                scheduled.QueryByValues(sUserId, StartDate, EndDate);
                DataTable table = scheduled.Tables[scheduled.sDbTable];
                if (table != null && table.Rows != null)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        string sGUID = row["GUID"].ToString();
                        // Each time-off row is reloaded by GUID. Its hours are measured only over
                        // the requested StartDate to EndDate range, and rows that fail to load add
                        // nothing.
                        TimeOffSet timeoff = GetTimeOffSet(sGUID);
                        if (timeoff != null)
                        {
                            double dScheduledHoursThis = timeoff.GetScheduledHours(StartDate, EndDate);
                            dScheduledHours += dScheduledHoursThis;
                        }
                    }
                }
            }

            dHours = dSecsRegular + dScheduledHours;

            return true;
        }

        /// <summary>
        /// Lists a user's entries that start at or after StartDate and end at or before EndDate,
        /// newest first, and returns the count. Each bound is used only if its year is past 1970.
        /// Running timers have a NULL EndTime, so when EndDate is used they fall outside the
        /// result.
        /// </summary>
        public int QueryStartAndStopTimes(DateTime StartDate, DateTime EndDate, string sUserId = "")
        {
            string sWhere = "";
            if (StartDate.Year > 1970)
            {
                // This version uses the date-time formatter rather than the date-only one that
                // BuildQueryByValuesWhereClause uses.
                sWhere += "StartTime >= " + Globals.BuildSQLQueryDateTimeString(GlobalVars, StartDate, true);
            }
            if (EndDate.Year > 1970)
            {
                sWhere += WhereAnd(sWhere) + "EndTime <= " + Globals.BuildSQLQueryDateTimeString(GlobalVars, EndDate, true);
            }
            if (!string.IsNullOrEmpty(sUserId))
            {
                string sWhere2 = BuildUserQueryString(sUserId, "Tasks.UserID");
                if (!string.IsNullOrEmpty(sWhere2))
                {
                    sWhere += WhereAnd(sWhere) + sWhere2;
                }
            }

            // Corrections are not filtered out here. When neither date is set and the user id is
            // empty or yields no condition, sWhere stays empty, and the text after "WHERE " is
            // only the ORDER BY clause.
            SelectCommand = new OleDbCommand("SELECT * FROM Tasks WHERE " + sWhere + " ORDER BY StartTime DESC", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable table = Tables[sDbTable];
            if (table == null)
            {
                return 0;
            }
            return (table.Rows.Count);
        }

        /// <summary>
        /// Finds the user's running timer, meaning a non-correction row with a NULL EndTime, and
        /// returns its GUID through sTimelogId. The row stays loaded in this instance, so callers
        /// such as IsTimerRunning and StopTimerByUser read its StartTime, ProjectID and other
        /// fields with GetValue on the same TaskSet.
        /// </summary>
        public bool QueryTimingTask(string sUserId, ref string sTimelogId)
        {
            // An empty user id returns false and leaves sTimelogId unchanged.
            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }

            string sWhere = "";
            sWhere += "EndTime IS NULL AND ";
            sWhere += "UserID = '" + EscapeSqlValue(sUserId) + "'";
            if (sWhere.Length > 0)
            {
                sWhere += " AND ";
            }
            sWhere += "(CorrectionID IS NULL OR CorrectionID = '')"; // actual entry, not correction

            SelectCommand = new OleDbCommand("SELECT * FROM Tasks WHERE " + sWhere, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable tasks = Tables["Tasks"];
            if (tasks == null)
            {
                return false;
            }
            if (tasks.Rows.Count == 0)
            {
                return false;
            }
            // Only one task should be running...
            // In case there are more they should be logged off
            DataRow row = tasks.Rows[0];
            // There is no ORDER BY, so if several rows are running, the row taken is whichever the
            // database returns first.
            sTimelogId = row["GUID"].ToString();
            return !string.IsNullOrEmpty(sTimelogId);
        }

        /// <summary>
        /// Asks on a new TaskSet so that this instance's loaded rows do not change, and returns
        /// only whether a running timer exists.
        /// </summary>
        public bool QueryIsLoggingTime(string sUserId)
        {
            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }
            string sTimelogId = "";
            TaskSet tasks = new TaskSet(GlobalVars);
            return (tasks.QueryTimingTask(sUserId, ref sTimelogId));
        }

        /// <summary>
        /// Loads all running timers, newest first, and returns how many there are.
        /// AddLoginUserWhereClause receives the clause by reference, and the trailing space after
        /// "IS NULL " leaves room for whatever it appends.
        /// </summary>
        public int QueryAllRunningTimers()
        {   // Find all running timelogs
            string sWhere = "";
            sWhere += "EndTime IS NULL ";
            AddLoginUserWhereClause("Tasks.UserID", ref sWhere);

            SelectCommand = new OleDbCommand("SELECT * FROM Tasks WHERE " + sWhere + " ORDER BY StartTime DESC", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable tasks = Tables["Tasks"];
            if (tasks == null)
            {
                return 0;
            }
            if (tasks.Rows.Count == 0)
            {
                return 0;
            }
            return (tasks.Rows.Count);
        }

        /// <summary>
        /// Counts running timers, optionally narrowed by user, project and project task. Each
        /// non-empty argument adds an AND condition to the fixed "EndTime IS NULL" start.
        /// </summary>
        public int QueryRunningTimersByValues(string sUserId, string sProjectId, string sProjectTaskId)
        {   // Find all running timelogs
            string sWhere = "";
            sWhere += "EndTime IS NULL ";
            if (!string.IsNullOrEmpty(sUserId))
            {
                // This appends BuildUserQueryString's result directly after " AND ", without the
                // empty-result check that the other builders in this file make.
                sWhere += " AND " + BuildUserQueryString(sUserId, "Tasks.UserID");
            }
            if (!string.IsNullOrEmpty(sProjectId))
            {
                sWhere += " AND Tasks.ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
            }
            if (!string.IsNullOrEmpty(sProjectTaskId))
            {
                sWhere += " AND Tasks.ProjectTaskID = '" + EscapeSqlValue(sProjectTaskId) + "'";
            }

            SelectCommand = new OleDbCommand("SELECT * FROM Tasks WHERE " + sWhere + " ORDER BY StartTime DESC", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable tasks = Tables["Tasks"];
            if (tasks == null)
            {
                return 0;
            }
            if (tasks.Rows.Count == 0)
            {
                return 0;
            }
            return (tasks.Rows.Count);
        }

        /// <summary>
        /// Moves every entry from one project task id to another in a single statement. The UPDATE
        /// text goes through the same SelectCommand and Fill path that the queries use.
        /// </summary>
        public void QueryUpdateProjectTaskId(string sOldProjectTaskId, string sNewProjectTaskId)
        {
            SelectCommand = new OleDbCommand("UPDATE Tasks SET ProjectTaskID = '" + EscapeSqlValue(sNewProjectTaskId) + "' WHERE ProjectTaskID = '" + EscapeSqlValue(sOldProjectTaskId) + "'", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
        }

        /// <summary>
        /// Checks the logged-in user's timer. With no login, it returns false and queries nothing.
        /// </summary>
        public bool IsTimerRunning()
        {
            if (GlobalVars.UserLogin != null)
            {
                return QueryIsLoggingTime(GlobalVars.UserLogin.sUserId);
            }
            return false;
        }

        /// <summary>
        /// Reports whether the user has any entry, corrections included, starting at or after the
        /// given time. QuerySql runs on a new TaskSet and returns a row count, and any count above
        /// zero means true.
        /// </summary>
        public bool HasTimelogStartedAtOrAfter(string sUserId, DateTime Time)
		{
            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }
            var sSql = "SELECT GUID FROM Tasks WHERE UserID = '" + EscapeSqlValue(sUserId) + "' AND StartTime >= " + Globals.BuildSQLQueryDateTimeString(GlobalVars, Time, true);
            TaskSet tasks = new TaskSet(GlobalVars);
            return (tasks.QuerySql(sSql) > 0);
		}

		/// <summary>
		/// A lighter check than QueryTimingTask: it selects only GUIDs on a new TaskSet and counts
		/// rows with a NULL EndTime, correction rows included.
		/// </summary>
		public bool IsTimerRunning(string sUserId)
        {
            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }
            string sSql = "SELECT GUID FROM Tasks WHERE UserId = '" + EscapeSqlValue(sUserId) + "' AND EndTime IS NULL";
            TaskSet tasks = new TaskSet(GlobalVars);
            return (tasks.QuerySql(sSql) > 0);
        }

        /// <summary>
        /// Reports whether the user has a running timer and writes a status text. The short form is
        /// just the start time. The long form is "Started: {start}, {description}", where the
        /// description comes from the project, project task and category names and any scan values.
        /// sStatus is cleared only when sUserId is non-empty.
        /// </summary>
        public bool IsTimerRunning(string sUserId, ref string sStatus, bool bShortDescription = false)
        {
            if (String.IsNullOrEmpty(sUserId))
            {
                return false;
            }

            sStatus = "";
            string sTimelogId = "";
            TaskSet tasks = new TaskSet(GlobalVars);
            bool bRunning = tasks.QueryTimingTask(sUserId, ref sTimelogId);
            if (bRunning)
            {
                string sDescription = "";

                string sProjectName = "";
                string sProjectTaskName = "";
                string sProjectTask = "";
                string sCategory = "";

                // The `tasks` instance still holds the running row that QueryTimingTask loaded, so
                // its StartTime and ids can be read here.
                string sStartTime = tasks.GetValue("StartTime");

                ProjectSet projects = new ProjectSet(GlobalVars);
                // A lookup that finds nothing leaves its name empty, and the description then
                // simply skips that part.
                if (projects.QueryById(tasks.GetValue("ProjectID")) != 0)
                {
                    sProjectName = projects.GetValue("Name");
                }

                CategorySet categories = new CategorySet(GlobalVars);
                if (categories.QueryById(tasks.GetValue("CategoryID")) != 0)
                {
                    sCategory = categories.GetValue("Name");
                }

                ProjectTaskSet projecttasks = new ProjectTaskSet(GlobalVars);
                if (projecttasks.QueryById(tasks.GetValue("ProjectTaskID")) != 0)
                {
                    sProjectTaskName = projecttasks.GetValue("Name");
                }

                // The category is used only when there is no project task name. Project "Alpha"
                // with task "Design" gives "Alpha, Design", while "Alpha" with no task and
                // category "Meeting" gives "Alpha, Meeting".
                sDescription = sProjectName;
                if (!string.IsNullOrEmpty(sProjectTaskName))
                {
                    sDescription += ", ";
                }
                sDescription += sProjectTaskName;
                if (!string.IsNullOrEmpty(sCategory))
                {
                    if (string.IsNullOrEmpty(sProjectTaskName))
                    {
                        sDescription += ", ";
                        sDescription += sCategory;
                    }
                }
                // Add extra flags from RequiredScanValues
                string sRequiredScanValues = tasks.GetValue("RequiredScanValues");
                if (!string.IsNullOrEmpty(sRequiredScanValues))
                {
                    // A space is added after each comma in the stored list, so "A,B" is appended
                    // as ", A, B".
                    sRequiredScanValues = sRequiredScanValues.Replace(",", ", ");
                    sDescription += ", " + sRequiredScanValues;
                }

                // The description is built even in short mode, but only the start time is returned
                // in that case.
                if (bShortDescription)
                {
                    sStatus = (String.Format("{0}", sStartTime));
                    return (bRunning);
                }

                sStatus = (String.Format("Started: {0}, {1}", sStartTime, sDescription));
            }
            return (bRunning);
        }

        /// <summary>
        /// Counts running timers with COUNT(*), using the user condition only when
        /// BuildUserQueryString returns one. An empty condition counts every running timer in
        /// Tasks.
        /// </summary>
        public int GetNumTimersRunning(string sUserId)
        {
            string sWhereUser = BuildUserQueryString(sUserId, "Tasks.UserID");
            string sSql = "SELECT COUNT(*) AS 'Total' FROM Tasks WHERE EndTime IS NULL";
            if (!string.IsNullOrEmpty(sWhereUser))
            {
                sSql += " AND ";
                sSql += sWhereUser;
            }
            SelectCommand = new OleDbCommand(sSql, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            // The single aggregate row is read by its alias "Total", which GetValue resolves from
            // the row just loaded.
            return (Globals.StringToLong(GetValue("Total")));
        }

        /// <summary>
        /// Finds the newest non-correction entry created within the last nSeconds that also starts
        /// before now, and returns its GUID through sGuid. For example, with nSeconds set to 30,
        /// only rows whose Created time is later than 30 seconds ago qualify. An empty user id
        /// removes the user condition.
        /// </summary>
        public bool QueryRecentRecord(string sUserId, int nSeconds, ref string sGuid)
        {
            string sWhere = "";
            if (!String.IsNullOrEmpty(sUserId))
            {
                sWhere += "UserID = '" + EscapeSqlValue(sUserId) + "'";
            }
            // Both bounds come from DateTime.Now without ConvertDateWithUserTimeZone, unlike the
            // times that StopTimerByUser and NewTimerByValues write.
            DateTime dtStart = DateTime.Now - new TimeSpan(0, 0, nSeconds);
            string sQueryStart = Globals.BuildSQLQueryDateTimeString(GlobalVars, dtStart, true);
            DateTime dtEnd = DateTime.Now;
            string sQueryEnd = Globals.BuildSQLQueryDateTimeString(GlobalVars, dtEnd, true);
            if (sWhere.Length > 0)
            {
                sWhere += " AND ";
            }
            sWhere += "Created > " + sQueryStart;
            sWhere += " AND ";
            sWhere += "StartTime < " + sQueryEnd;
            // This test is always true here because the Created and StartTime conditions are
            // already in place.
            if (sWhere.Length > 0)
            {
                sWhere += " AND ";
            }
            sWhere += "(CorrectionID IS NULL OR CorrectionID = '')"; // actual entry, not correction

            SelectCommand = new OleDbCommand("SELECT * FROM Tasks WHERE " + sWhere + " ORDER BY StartTime DESC", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable tasks = Tables["Tasks"];
            if (tasks == null)
            {
                return false;
            }
            if (tasks.Rows.Count == 0)
            {
                return false;
            }
            DataRow row = tasks.Rows[0];
            sGuid = row["GUID"].ToString();
            bool bFound = (sGuid.Length > 0);
            return (bFound);
        }

        /// <summary>
        /// Builds the list from rows created within the last nRecentDays, optionally for one user.
        /// </summary>
        public List<string> QueryRecentProjectIds(string sUserId, int nRecentDays)
        {   // Returns list of distinct project ids, most recent first
            List<string> items = new List<string>();
            string sWhere = "";
            if (!String.IsNullOrEmpty(sUserId))
            {
                sWhere += "UserID = '" + EscapeSqlValue(sUserId) + "'";
            }
            DateTime dtStart = DateTime.Now - new TimeSpan(nRecentDays, 0, 0, 0);
            string sQueryStart = Globals.BuildSQLQueryDateTimeString(GlobalVars, dtStart, true);
            DateTime dtEnd = DateTime.Now;
            string sQueryEnd = Globals.BuildSQLQueryDateTimeString(GlobalVars, dtEnd, true);
            if (sWhere.Length > 0)
            {
                sWhere += " AND ";
            }
            sWhere += "Created > " + sQueryStart;

            // DISTINCT applies to the ProjectID and StartTime pair, so one project can still come
            // back on many rows. The loop below removes those repeats.
            SelectCommand = new OleDbCommand("SELECT DISTINCT ProjectID, StartTime FROM Tasks WHERE " + sWhere + " ORDER BY StartTime DESC", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            DataTable tasks = Tables["Tasks"];
            if (tasks == null)
            {
                return items;
            }
            if (tasks.Rows.Count == 0)
            {
                return items;
            }

            // The rows are sorted by StartTime descending, so the first time a project appears is
            // its most recent use. Rows P1 10:00, P2 09:00 and P1 08:00 give [P1, P2]. Empty
            // project ids are skipped.
            foreach (DataRow row in tasks.Rows)
            {
                string sProjectId = row["ProjectID"].ToString();
                if (string.IsNullOrEmpty(sProjectId) || (items.IndexOf(sProjectId) >= 0))
                    continue;

                items.Add(sProjectId);
            }

            return (items);
        }

        /// <summary>
        /// Returns the overtime hours in the range as two parts added together. The first part is
        /// all time booked to pay types 2 to 5, which counts in full. The second part is the OT and
        /// DT hours that OvertimeSet reports for each other entry.
        /// </summary>
        public double QueryOvertimeHours(DateTime StartDate, DateTime EndDate, string sUserId = "")
        {
            // First get total of tasks entered to paytypes 2,3,4,5
            TaskSet tasksOT = new TaskSet(GlobalVars);
            // Each part runs on its own TaskSet, so the two queries do not overwrite each other or
            // this instance.
            string sWhere1 = tasksOT.BuildQueryByValuesWhereClause(StartDate, EndDate, sUserId);
            if (!string.IsNullOrEmpty(sWhere1))
            {
                sWhere1 += " AND ";
            }
            sWhere1 += "(Tasks.PayType = 2 OR Tasks.PayType = 3 OR Tasks.PayType = 4 OR Tasks.PayType = 5)";

            // Convert seconds to hours
            if ((GlobalVars != null) && GlobalVars.bMsAccess)
                tasksOT.SelectCommand = new OleDbCommand("SELECT SUM(Duration) as Total FROM Tasks WHERE " + sWhere1, tasksOT.Connection);
            else
                tasksOT.SelectCommand = new OleDbCommand("SELECT SUM(CAST(Duration AS BIGINT)) as Total FROM Tasks WHERE " + sWhere1, tasksOT.Connection);
            tasksOT.DataAdapter.SelectCommand = tasksOT.SelectCommand;
            tasksOT.Fill();
            // Duration is stored in seconds, so a total of 5400 becomes 1.5 hours.
            double dTotalOvertimeSeconds = Globals.StringToLong(tasksOT.GetValue("Total"));
            double dTotalOvertimeHours = dTotalOvertimeSeconds / 3600.0;

            // Then add OT or DT hours from any entries for task types 1 or 6
            TaskSet tasksNormal = new TaskSet(GlobalVars);
            string sWhere2 = tasksNormal.BuildQueryByValuesWhereClause(StartDate, EndDate, sUserId); // (PayType == null || PayType == 1 || PayType == 6)
            if (!string.IsNullOrEmpty(sWhere2))
            {
                sWhere2 += " AND ";
            }
            // This is the complement of the first query: any pay type outside 2 to 5 is included,
            // and a NULL PayType is tested separately because NOT IN does not match NULL.
            sWhere2 += "(Tasks.PayType IS NULL OR Tasks.PayType NOT IN (2, 3, 4, 5))";

            double dOvertimeHours = 0.0; // Overtime in hours
            tasksNormal.QuerySql("SELECT GUID, UserID, StartTime FROM Tasks WHERE " + sWhere2);
            DataTable table = tasksNormal.Tables[tasksNormal.sDbTable];
            if (table != null)
            {
                { 
                    OvertimeSet timelogOvertime = new OvertimeSet(GlobalVars);
                    foreach (DataRow row in table.Rows)
                    {
                        // A StartTime that is not a DateTime, such as DBNull, is replaced by a
                        // default DateTime before the overtime lookup.
                        DateTime TaskDate = (row["StartTime"] is DateTime) ? ((DateTime)row["StartTime"]) : new DateTime();
                        OvertimeTimelogHours timelogOTHours = timelogOvertime.GetTimelogOvertimeHours(row["GUID"].ToString(), row["UserID"].ToString(), TaskDate);
                        if (timelogOTHours != null)
                        {   // Should only be returned if there is nonzero OT hours (dOTHrs) or DT hours (dDTHrs)
                            // Both the overtime and double-time parts are added together as plain
                            // hours, and a null result adds nothing.
                            dOvertimeHours += timelogOTHours.dOTHrs;
                            dOvertimeHours += timelogOTHours.dDTHrs;
                        }
                    }
                }
            }

            return (dTotalOvertimeHours + dOvertimeHours);
        }

		/// <summary>
		/// Sets the Approved flag on a user's entries whose StartTime falls in the range (end
		/// exclusive). A positive nApproved also records the logged-in user and the current time as
		/// approver and date, while zero or below clears both. Errors, including the date check,
		/// come back as false with the text in sError.
		/// </summary>
		public bool QueryUpdateApproved(int nApproved, string sUserId, DateTime StartDate, DateTime EndDate, out string sError)
		{
            sError = "";
            try
			{
				// A date before 1970, such as a default DateTime, is rejected before any SQL runs.
				if (StartDate.Year < 1970 || EndDate.Year < 1970)
				{
					sError = "Set Approved\r\n\r\nDate range is invalid, no dates supplied";
					return (false);
				}

                // The approval time is converted to the user's time zone and written as "short
                // date long time" text.
                DateTime dtNow = ConvertDateWithUserTimeZone(DateTime.Now);
                string sApprovedDate = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();

				string sWhereUser = BuildUserQueryString(sUserId, "Tasks.UserID");
				string sWhere = "";
				string sWhereDate = "";
				sWhereDate += "(StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
				sWhereDate +=   "StartTime < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";
                // The user condition is placed first with no emptiness check, so this clause
                // depends on BuildUserQueryString returning a condition for sUserId.
                sWhere += sWhereUser;
                sWhere += " AND ";
                sWhere += sWhereDate;

                string sSet = "Approved = '" + nApproved.ToString() + "', ";
                if (nApproved > 0)
                {
                    // This reads GlobalVars.UserLogin without a null check. If it throws, the
                    // catch below turns that into a false result.
                    sSet += "ApprovedID = '" + GlobalVars.UserLogin.sUserId + "', ApprovedDate = '" + sApprovedDate + "'";
                }
                else
                {
                    sSet += "ApprovedID = NULL, ApprovedDate = NULL";
                }
                SelectCommand = new OleDbCommand("UPDATE Tasks SET " + sSet + " WHERE " + sWhere, Connection);
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				return (true);
			}
			catch (Exception exc)
			{
				sError = "Set Approved\r\n\r\n" + exc.Message + "\r\n\r\n" + exc.StackTrace;
				return (false);
			}
		}

		///<summary>
		///Query to see if all the tasks for a user/date range have been approved.
		///sApprovedById gets set to the id of the approver if approved status is true, otherwise stays an empty string.
		///</summary>
		public bool QueryApproved(string sUserId, DateTime StartDate, DateTime EndDate, out string sApprovedById, out DateTime ApprovedDate, out string sError)
		{
            sApprovedById = "";
            ApprovedDate = new DateTime();
            sError = "";
            try
			{
				if (StartDate.Year < 1970 || EndDate.Year < 1970)
				{
					sError = "Set Approved\r\n\r\nDate range is invalid, no dates supplied";
					return (false);
				}
				DateTime dtNow = ConvertDateWithUserTimeZone(DateTime.Now);
				string sApprovedDate = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();
				string sWhereDate = "";
				sWhereDate += "(StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + " AND ";
				sWhereDate +=   "StartTime < " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";
				string sWhereUser = BuildUserQueryString(sUserId, "Tasks.UserID");
				string sWhere = "Approved = 1";
				sWhere += " AND ";
				sWhere += sWhereUser;
				sWhere += " AND ";
				sWhere += sWhereDate;
				// Three separate queries run on this instance in turn. Each Fill replaces the
				// previous result, so every count is read right after its own query.
				SelectCommand = new OleDbCommand("SELECT COUNT(*) AS 'ApprovedTotal' FROM Tasks WHERE " + sWhere, Connection);
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				int nApprovedCount = Globals.StringToLong(GetValue("ApprovedTotal"));

				sWhere = "Approved = 0";
				sWhere += " AND ";
				sWhere += sWhereUser;
				sWhere += " AND ";
				sWhere += sWhereDate;
				SelectCommand = new OleDbCommand("SELECT COUNT(*) AS 'NotApprovedTotal' FROM Tasks WHERE " + sWhere, Connection);
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				int nNotApprovedCount = Globals.StringToLong(GetValue("NotApprovedTotal"));
				// No entries at all give an approved count of 0, so an empty range is reported as
				// not approved.
				bool bApproved = (nApprovedCount > 0 && nNotApprovedCount == 0);
				if (bApproved)
				{
					sWhere = "Approved = 1";
					sWhere += " AND ";
					sWhere += sWhereUser;
					sWhere += " AND ";
					sWhere += sWhereDate;
					SelectCommand = new OleDbCommand("SELECT * FROM Tasks WHERE " + sWhere, Connection);
					DataAdapter.SelectCommand = SelectCommand;
					Fill();
					sApprovedById = GetValue("ApprovedID");
					ApprovedDate = Globals.StringToDateTime(GetValue("ApprovedDate"));
				}
				return (bApproved);
			}
			catch (Exception exc)
			{
				sError = "Set Approved\r\n\r\n" + exc.Message + "\r\n\r\n" + exc.StackTrace;
				return (false);
			}
		}

        /// <summary>
        /// Stops the user's running timer and saves its end time, duration in seconds and cost
        /// values. It then handles the linked project task: it waits for that task's actual work to
        /// catch up and, if requested, marks it complete. Finally it runs CheckAutosplitTimelog on
        /// the stopped entry. sNewTimelogId receives the GUID of the stopped entry, or stays empty
        /// when nothing was running.
        /// </summary>
        public void StopTimerByUser(string sUserId, bool bTaskCompleted, bool bTaskCompleted100, ref string sNewTimelogId)
        {
            sNewTimelogId = "";
            string sCurrentTimelog = "";
            TaskSet tasks = new TaskSet(GlobalVars);
            bool bIsRunning = tasks.QueryTimingTask(sUserId, ref sCurrentTimelog);
            if (!bIsRunning)
            {
                return;
            }

            // The stored StartTime and the stop time are both in the user's time zone, so their
            // difference is the elapsed time.
            DateTime dtTimeStart = Globals.StringToDateTime(tasks.GetValue("StartTime"));
            DateTime dtStopTime = tasks.ConvertDateWithUserTimeZone(DateTime.Now);
            TimeSpan tInterval = dtStopTime - dtTimeStart;
            // A start time later than now would give a negative duration, so it is clamped. A
            // start 20 seconds in the future yields 0 seconds, not -20.
            if (tInterval.TotalSeconds < 0)
            {
                tInterval = new TimeSpan(0); // Sometimes we got AWS servers out of sync
            }
            // The fractional part is dropped: 90.9 seconds is stored as "90".
            int nSecs = (int)tInterval.TotalSeconds;
            string sSeconds = Convert.ToString(nSecs);
            Console.WriteLine("StopTimerByUser Seconds: " + nSecs.ToString());
            tasks.SetValue("EndTime", dtStopTime.ToString());
            tasks.SetValue("Duration", sSeconds);
            // Cost values are recalculated after Duration is set and before Update, so they are
            // based on the final duration.
            tasks.UpdateCostValues();
            tasks.sHistoryHint = "SP";
            tasks.Update();
            sNewTimelogId = tasks.GetValue("GUID");

            // If task was completed (bTaskCompleted) and we know the task id then set the task complete
            // Also if task was completed (bTaskCompleted100) then update percentcomplete to 100% and set the actual work to the duration, if we know the task id
            ProjectTaskSet projecttasks = new ProjectTaskSet(GlobalVars);
            string sTaskId = tasks.GetValue("ProjectTaskID");

            // Before returning back wait to verify actualwork time is updated it could be still running thread in background
            projecttasks.CheckUpdateActualWorkFromTimeLogsWithRetries(sTaskId, 10);
            // Log Task Completed
            if ((bTaskCompleted || bTaskCompleted100) && (sTaskId != null) && (sTaskId.Length > 0))
            {
                projecttasks = new ProjectTaskSet(GlobalVars);
                if (projecttasks.QueryById(sTaskId) > 0)
                {
                    DateTime dtNow = tasks.ConvertDateWithUserTimeZone(DateTime.Now);
                    string sNowForDB = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();
                    projecttasks.SetValue("Completed", "1");
                    projecttasks.SetValue("CompletedDate", sNowForDB);
                    if (bTaskCompleted100)
                    {   // Only update to 100% and sets units to hours increment 
                        double dActualWorkHours = projecttasks.GetActualWork();
                        projecttasks.SetDurationUpdate(dActualWorkHours);
                    }
                    projecttasks.SetValue("Modified", sNowForDB);
                    projecttasks.UpdatePercentComplete();
                    projecttasks.UpdateCostValues();
                    projecttasks.Update();

                    // Recalculate successor tasks start dates if finish moved later
                    ArrayList modified = new ArrayList();
                    ProjectTaskSet successors = new ProjectTaskSet(GlobalVars);
                    // Successor tasks are moved after the completed task is saved, so they see its
                    // new finish. `modified` collects whatever the call adds to it and is not used
                    // afterwards.
                    successors.UpdateSuccessorDatesFromPredecessor(projecttasks, true, ref modified);

                    // Send task completed email notifications
                    EmailNotifications emails = new EmailNotifications(GlobalVars);
                    emails.CheckSendCompletedTask(sUserId, sTaskId);
                }
            }

            // Combine back to back records
            tasks.CheckAutosplitTimelog(sNewTimelogId);
        }

        /// <summary>
        /// Starts a timer for the user after stopping any timer that is already running, so a new
        /// entry is always added instead of the old one being edited. The result is
        /// NewTimerByValues' result.
        /// </summary>
        public bool StartTimerByValues(string sUserId, string sProjectId, string sSubprojectId, string sCategoryId, string sTaskId, ref string sNewTimelogId, int nEntryType)
        {
            sNewTimelogId = "";
            string sOldGuid = "";
            string sTimelogId = "";
            TaskSet tasks = new TaskSet(GlobalVars);
            bool bIsRunning = tasks.QueryTimingTask(sUserId, ref sOldGuid);
            if (bIsRunning)
            {   // Stop the other uses timer, add time for this task as new timelog entries (not edit old ones)
                // The stopped entry's GUID lands in sTimelogId and is discarded; the caller
                // receives only the new timer's GUID.
                StopTimerByUser(sUserId, false, false, ref sTimelogId);
            }

            return (NewTimerByValues(sUserId, sProjectId, sSubprojectId, sCategoryId, sTaskId, ref sNewTimelogId, nEntryType));
        }

        /// <summary>
        /// Static form for callers that have no TaskSet. It stops the running timer if there is
        /// one, without task-completion handling.
        /// </summary>
        public static void StopTimerByUser(GlobalVars GlobalVars, string sUserId)
        {
            string sOldGuid = "";
            string sTimelogId = "";
            TaskSet tasks = new TaskSet(GlobalVars);
            bool bIsRunning = tasks.QueryTimingTask(sUserId, ref sOldGuid);
            if (bIsRunning)
            {   // Stop the other uses timer, add time for this task as new timelog entries (not edit old ones)
                tasks.StopTimerByUser(sUserId, false, false, ref sTimelogId);
            }
        }

        /// <summary>
        /// Creates a running timer entry for the user and fills its project, subproject, client,
        /// task, category and description fields. Values from a valid project task override the
        /// project and subproject passed in. The method returns false if the user cannot be found
        /// or the new record gets no GUID; otherwise sNewTimelogId receives the new GUID.
        /// </summary>
        public bool NewTimerByValues(string sUserId, string sProjectId, string sSubprojectId, string sCategoryId, string sTaskId, ref string sNewTimelogId, int nEntryType)
        {
            UserSet user = new UserSet(GlobalVars);
            if (user.QueryById(sUserId) == 0)
            {
                return false;
            }
            string sUserName = user.GetValue("User");
            string sOrganizationId = user.GetValue("ParentUID");
            string sDescription = "";

            string sClientId = "";
            string sProjectName = "";
            string sProjectTask = "";
            string sProjectAssemblyLine = "";
            string sUserText1 = "";
            string sUserText2 = "";
            string sUserText3 = "";
            ProjectSet projects = new ProjectSet(GlobalVars);
            // Project fields are read first as a fallback. A project task found below replaces the
            // client and description, but the assembly line ids always come from this project
            // lookup.
            if (projects.QueryById(sProjectId) != 0)
            {
                sProjectName = projects.GetName();
                sClientId = projects.GetValue("ClientID");
                sDescription = projects.GetValue("Name");
                sProjectAssemblyLine = projects.GetValue("AssemblyLineIDs");
            }
            if (!string.IsNullOrEmpty(sTaskId))
            {   // Project Task may determine whether project and subproject ids are set correctly
                ProjectTaskSet tasks = new ProjectTaskSet(GlobalVars);
                // The task's fields are used only when exactly one row matches. A passed category
                // still takes precedence over the task's own category.
                if (tasks.QueryById(sTaskId) == 1)
                {
                    sProjectId = tasks.GetValue("ProjectID");
                    sSubprojectId = tasks.GetValue("SubsystemID");
                    sClientId = tasks.GetValue("ClientID");
                    string sCategoryIdFromTask = tasks.GetValue("CategoryID");
                    if (string.IsNullOrEmpty(sCategoryId))
                    {   // Grab it from the project task if not passed
                        sCategoryId = sCategoryIdFromTask;
                    }
                    sDescription = tasks.GetValue("Name");
                    sUserText1 = tasks.GetValue("UserText1");
                    sUserText2 = tasks.GetValue("UserText2");
                    sUserText3 = tasks.GetValue("UserText3");
                    string sProjectSubprojectName = tasks.GetSubprojectName();
                    sProjectName = tasks.GetProjectName();
                    // The task's name is placed after the project and subproject path. Project
                    // "Alpha", subproject "Phase 1" and task "Design" give "Alpha, Phase 1,
                    // Design". A task with no name gives just "Alpha, Phase 1".
                    if (!string.IsNullOrEmpty(sProjectName))
                    {   // Use full project path name - Project name followed by subproject name
                        if (!string.IsNullOrEmpty(sProjectSubprojectName))
                        {
                            sProjectName += ", ";
                            sProjectName += sProjectSubprojectName;
                        }
                        if (string.IsNullOrEmpty(sDescription))
                        {
                            sDescription = sProjectName;
                        }
                        else
                        {
                            sDescription = sProjectName + ", ";
                            sDescription += tasks.GetValue("Name");
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(sCategoryId))
            { // When sTaskId is null append sCategoryId to the end of the timelog desc.
                CategorySet cats = new CategorySet(GlobalVars);
                cats.QueryById(sCategoryId);
                string categoryName = cats.GetValue("Name");
                if (!string.IsNullOrEmpty(categoryName))
                {
                    if (!string.IsNullOrEmpty(sDescription))
                    {
                        sDescription += ", ";
                    }
                    sDescription += categoryName;
                }
            }

            // When neither the caller nor the project task supplied a category, the default
            // category id is used.
            if (string.IsNullOrEmpty(sCategoryId))
            {
                CategorySet categories = new CategorySet(GlobalVars);
                sCategoryId = categories.QueryDefaultCategoryId();
            }

            TaskSet newTasks = new TaskSet(GlobalVars);
            string sNewGuid = newTasks.CreateRecord();
            if (string.IsNullOrEmpty(sNewGuid) || sNewGuid.Length == 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(sDescription))
            {
                sDescription = sUserName;
                // IsLogging description
                string sRequiredScanValues = GetValue("RequiredScanValues");
                if (!string.IsNullOrEmpty(sRequiredScanValues))
                {
                    sDescription += ", " + sRequiredScanValues;
                }
            }

            // Convert local date to DB date
            DateTime dtNow = newTasks.ConvertDateWithUserTimeZone(DateTime.Now);

            newTasks.SetValue("StartTime", dtNow.ToString());
            // A NULL EndTime is what every running-timer query in this file looks for. Duration
            // starts at zero until the timer is stopped.
            newTasks.SetValue("EndTime", (string)null);
            newTasks.SetValue("Duration", "0");
            newTasks.SetValue("Username", sUserName);
            newTasks.SetValue("UserID", sUserId);
            newTasks.SetValue("OrganizationID", sOrganizationId);
            newTasks.SetValue("ProjectID", sProjectId);
            newTasks.SetValue("SubsystemID", sSubprojectId);
            newTasks.SetValue("ClientID", sClientId);
            newTasks.SetValue("ProjectTaskID", sTaskId);
            newTasks.SetValue("CategoryID", sCategoryId);
            newTasks.SetValue("AssemblyLineIDs", sProjectAssemblyLine);
            newTasks.SetValue("Desc", sDescription);
            newTasks.SetValue("UserText1", sUserText1); // Updated from project task if task id valid
            newTasks.SetValue("UserText2", sUserText2);
            newTasks.SetValue("UserText3", sUserText3);
            newTasks.SetValue("EntryType", nEntryType.ToString());
            newTasks.UpdateCostValues();

            // "ST" is set before Update so the history written for this insert carries it, in the
            // same way that StopTimerByUser uses "SP".
            newTasks.sHistoryHint = "ST";
            newTasks.Update();
            sNewTimelogId = newTasks.GetValue("GUID");
            // The project task's actual work and start date are updated by a background thread,
            // which is why StopTimerByUser waits with retries before it reads them.
            newTasks.UpdateProjectTaskActualWorkAndStartDateInThread();
            return (true);
        }

        #endregion
    }
}
