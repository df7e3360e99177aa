/*
 * Loads, edits and saves project records. It fills pick lists of portfolios and assembly lines. It
 * recalculates a project's dates, cost and duration from its tasks. It selects the projects shown
 * on the timesheet grid and offers get/set methods for client, manager, department, portfolio,
 * billing and salary methods, assignments, scripts and the task outline. Setters accept a
 * TreeListItem or a string, resolve names to ids and leave the field unchanged when the input
 * can't be resolved; the *Update variants compare the old and new values afterwards. Billing and
 * salary methods share the single BillingType column, and both timesheet queries build a WHERE
 * clause, fill the Projects table and return its row count.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.DirectoryServices;
using System.IO.Compression;



namespace cysafen
{
	/// <summary>
	/// Data access functions.
	/// </summary>
	public partial class ProjectSet : BaseDataSet
	{
        /// <summary>
        /// Appends one entry per portfolio id to Items, showing the portfolio's name and carrying
        /// its id as the value. Ids whose record can't be loaded, or whose name is empty, are
        /// skipped, and entries already in Items are kept.
        /// </summary>
        public void FillDropDownArrayListPortfolios(ref ArrayList Items)
        {
            foreach (string sId in GetPortfolioList())
            {
                // A new PortfolioSet is built for every id, so each QueryById works on its own
                // data set.
                PortfolioSet PortSet = new PortfolioSet(GlobalVars);
                if (PortSet.QueryById(sId) == 0) // Not found.
                    continue;

                string sName = PortSet.GetValue("Name");
                if (string.IsNullOrEmpty(sName))
                    continue;

                Items.Add(new TreeListItem(sName, sId, Images.GetImageStatic(Images.RECORD_PORTFOLIO_ENABLED), 0));
            }
        }

        /// <summary>
        /// Same pattern as the portfolio list: one entry per assembly line that can be loaded and
        /// has a non-empty name, appended to whatever Items already holds.
        /// </summary>
        public void FillDropDownArrayListAssemblyLines(ref ArrayList Items)
        {
            foreach (string sId in GetAssemblyLineList())
            {
                AssemblyLineSet AssyLines = new AssemblyLineSet(GlobalVars);
                if (AssyLines.QueryById(sId) == 0) // Not found.
                    continue;

                string sName = AssyLines.GetValue("Name");
                if (string.IsNullOrEmpty(sName))
                    continue;

                Items.Add(new TreeListItem(sName, sId, Images.GetImageStatic(Images.RECORD_ASSYLINE_ENABLED), 0));
            }
        }

        /// <summary>
        /// Entry point by id: loads the project set for sProjectId and runs the parameterless
        /// recalculation on it. An empty id, or a project that GetProjectSet can't find, does
        /// nothing.
        /// </summary>
        public void QueryUpdateProjectStartFinish(string sProjectId)
        {
            if (string.IsNullOrEmpty(sProjectId))
                return;

            ProjectSet ProjSet = GetProjectSet(sProjectId, false);
            if (null != ProjSet)
                ProjSet.QueryUpdateProjectStartFinish();
        }

        /// <summary>
        /// Recomputes the project's start, finish, quoted cost and quoted duration from its tasks
        /// and saves them. Each of the three groups (dates, cost, hours) can be switched off by a
        /// feature flag. The flags are checked for the first admin user id, not for the current
        /// user. Nothing is written when all groups are off or when the task queries yield no
        /// figures at all.
        /// </summary>
        public void QueryUpdateProjectStartFinish()
        {
            UserSet CurrentUserSet = GetGlobalUserSet(false);
            // Without the global user set the feature flags can't be read, so the method stops
            // before touching any data.
            if (null == CurrentUserSet)
                return;

            string sUsername = new UserSet(GlobalVars).QueryFirstAdminUserId();

            // The flags are negative: having the feature disables that group, so each result is
            // inverted.
            bool UpdateStartFinish = !CurrentUserSet.HasFeature(sUsername, Globals.UF_PROJ_NO_UPDDATES, true);
            bool UpdateCost = !CurrentUserSet.HasFeature(sUsername, Globals.UF_PROJ_NO_UPDCOST, true);
            bool UpdateHours = !CurrentUserSet.HasFeature(sUsername, Globals.UF_PROJ_NO_UPDHRS, true);

            // All three groups disabled means nothing could change, so the task queries are
            // skipped.
            if (!UpdateStartFinish && !UpdateCost && !UpdateHours)
                return;

            ProjectTaskSet TaskSet = new ProjectTaskSet(GlobalVars);
            string sProjectName = GetName();
            string sProjectId = GetGUID();

            // Get New Calculations.
            bool HaveStart = false;
            bool HaveFinish = false;
            bool HaveCost = false;
            bool HaveHours = false;
            DateTime StartDate = new DateTime();
            DateTime FinishDate = new DateTime();
            double dCost = 0;
            double Duration = 0;

            // Each query reports through its Have flag whether it found a value. A figure is used
            // only when its flag is true, so the default DateTime and the zeros set above are
            // never written.
            TaskSet.QueryEarliestStart(sProjectId, "", out HaveStart, out StartDate);
            TaskSet.QueryLatestFinish(sProjectId, "", out HaveFinish, out FinishDate);
            TaskSet.QuerySumCostClient(sProjectId, out HaveCost, out dCost);
            TaskSet.QuerySumDuration(sProjectId, out HaveHours, out Duration);

            if (!HaveStart && !HaveFinish && !HaveCost && !HaveHours)
                return;
            // Start and finish share one flag, while cost and hours each have their own. For
            // example, with only UF_PROJ_NO_UPDCOST present, dates and duration are updated but
            // the quoted cost keeps its value.
            if (HaveStart && UpdateStartFinish)
                SetStartDateNoUpdate(StartDate);
            if (HaveFinish && UpdateStartFinish)
                SetFinishDateNoUpdate(FinishDate);
            if (HaveCost && UpdateCost)
                SetQuotedCost(dCost);
            if (HaveHours && UpdateHours)
                SetQuotedDuration(Duration);

            // All new values are set first and the record is marked modified, then saved with a
            // single Update call.
            SetModified();
            Update();

            // Important that these guys be reloaded so we see the updated values.
            GetGlobalProjectSet(true);
            GetProjectSet(sProjectId, true);
        }

		/// <summary>
		/// True only for a non-empty id that GetProjectSet can resolve to a loaded project set.
		/// </summary>
		public bool VerifyProjectId(string sProjectId)
		{
			if (String.IsNullOrEmpty(sProjectId))
				return false;

            if (GetProjectSet(sProjectId, false) != null)
                return true;

            return false;
		}

        // ***** Timesheet methods *****

        public int QueryTimesheetProjects(TimesheetGridDisplayOptions DisplayOptions, BaseDataSet TimesheetRecordset)
        {
            // Picks the projects for the timesheet grid from the display filters and fills the
            // Projects table. The clause always starts with active projects that allow time
            // logging, and each chosen filter adds one AND condition. Placeholders are '?' and
            // sqlParams collects their values in the order they appear, because OLE DB binds
            // parameters by position.
            List<string> sqlParams = new List<string>();
            string sql = "\r\n ";
            sql += "Projects.Active <> 0";
            sql += " AND\r\n    ";
            sql += "Projects.CanLogTime <> 0";
            // Any non-empty project filter, including "All projects", also limits the rows to
            // projects flagged for timesheets.
            if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Projects")))
            {
                sql += " AND\r\n    ";
                sql += "Projects.Timesheet <> 0";
            }

            // Filter by favorite projects if specified.
            AddIdsToWhereClause(DisplayOptions.GetFilterValue("Favorites-Projects"), "Projects.GUID", "Projects", ref sql);

            // The user filter falls back to the logged-in user; userId is only used by the
            // recent-activity filter below.
            string userId = DisplayOptions.GetFilterValue("Users");
            if (String.IsNullOrEmpty(userId) && null != GlobalVars.UserLogin)
                userId = GlobalVars.UserLogin.sUserId;

            // Automatically filter out projects the user has no recent activity in.
            bool AutoFilter = true;

            // Favorites filter overrides everything else.
            if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Favorites-Projects")))
            {
                // Favorites only turn off the recent-activity filter; the other filters below
                // still add their conditions.
                AutoFilter = false;
            }

            // Filter by project list.
            if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Projects")) && String.Compare(DisplayOptions.GetFilterValue("Projects"), "All projects", true) != 0)
            {
                // Any explicit selection in this filter or the ones below also turns the
                // recent-activity filter off.
                AutoFilter = false;
                sql += " AND\r\n    ";
                // A value starting with FOLDERLISTPREFIX names a folder path. The two parameters
                // match that folder and every folder beneath it: path "A:B" matches "A:B" and
                // "A:B:C" but not "A:BC".
                if (DisplayOptions.GetFilterValue("Projects").IndexOf(FOLDERLISTPREFIX) == 0)
                {
                    string folderpath = DisplayOptions.GetFilterValue("Projects").Remove(0, FOLDERLISTPREFIX.Length);
                    sql += "("
                        + "Projects.Folder = ?"
                        + " OR "
                        + "Projects.Folder LIKE ?"
                        + ")";
                    sqlParams.Add(folderpath);
                    sqlParams.Add(folderpath + ":%");
                }
                else
                {
                    // Without the prefix the value is a single project GUID.
                    sql += "Projects.GUID = ?";
                    sqlParams.Add(DisplayOptions.GetFilterValue("Projects"));
                }
            }

            // Filter by selected client.
            if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Clients")) && String.Compare(DisplayOptions.GetFilterValue("Clients"), "All clients", true) != 0)
            {
                // The client folder condition reads Clients.Folder, which is available through the
                // Clients join added at the end.
                AutoFilter = false;
                sql += " AND\r\n    ";
                if (DisplayOptions.GetFilterValue("Clients").IndexOf(FOLDERLISTPREFIX) == 0)
                {
                    string folderpath = DisplayOptions.GetFilterValue("Clients").Remove(0, FOLDERLISTPREFIX.Length);
                    sql += "("
                        + "Clients.Folder = ?"
                        + " OR "
                        + "Clients.Folder LIKE ?"
                        + ")";
                    sqlParams.Add(folderpath);
                    sqlParams.Add(folderpath + ":%");
                }
                else
                {
                    // Without the prefix the value is compared directly with the project's
                    // ClientID.
                    sql += "Projects.ClientID = ?";
                    sqlParams.Add(DisplayOptions.GetFilterValue("Clients"));
                }
            }

            // Filter by selected project type (portfolio).
            if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Portfolios")) && String.Compare(DisplayOptions.GetFilterValue("Portfolios"), "All portfolios", true) != 0)
            {
                AutoFilter = false;
                sql += " AND\r\n    ";
                // Every occurrence of "PORT" is removed from the selected value before it is
                // compared with ProjectTypeID; for example, "PORT42" becomes "42".
                string portid = DisplayOptions.GetFilterValue("Portfolios").Replace("PORT", "");
                sql += "Projects.ProjectTypeID = ?";
                sqlParams.Add(portid);
            }

            // Filter by project manager.
            if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Project managers")) && String.Compare(DisplayOptions.GetFilterValue("Project managers"), "All users", true) != 0)
            {
                // The manager filter compares the selected value directly with ManagerID; "All
                // users" leaves it out.
                AutoFilter = false;
                sql += " AND\r\n    ";
                sql += "Projects.ManagerID = ?";
                sqlParams.Add(DisplayOptions.GetFilterValue("Project managers"));
            }

            // Filter by assembly line.
            if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Assembly lines")) && String.Compare(DisplayOptions.GetFilterValue("Assembly lines"), "All assembly lines", true) != 0)
            {
                AutoFilter = false;
                sql += " AND\r\n    ";
                // Folder paths match the same way as for projects and clients, here against
                // AssemblyLines.Folder.
                if (DisplayOptions.GetFilterValue("Assembly lines").IndexOf(FOLDERLISTPREFIX) == 0)
                {
                    string folderpath = DisplayOptions.GetFilterValue("Assembly lines").Remove(0, FOLDERLISTPREFIX.Length);
                    sql += "("
                        + "AssemblyLines.Folder = ?"
                        + " OR "
                        + "AssemblyLines.Folder LIKE ?"
                        + ")";
                    sqlParams.Add(folderpath);
                    sqlParams.Add(folderpath + ":%");
                }
                else
                {
                    // Without the prefix the id is matched as a substring anywhere in the
                    // AssemblyLineIDs column.
                    sql += "Projects.AssemblyLineIDs LIKE ?";
                    sqlParams.Add("%" + DisplayOptions.GetFilterValue("Assembly lines") + "%");
                }
            }

            // Match by active timesheets, possibly limited by recency.
            if (AutoFilter)
            {
                // Reached only when no filter above made a selection. It restricts the rows to the
                // ids that QueryRecentProjectIds returns for userId with argument 60. It also adds
                // a label to sAutoFilter, with a comma separator when text is already there.
                TaskSet TskSet = new TaskSet(GlobalVars);
                AddIdsToWhereClause(TskSet.QueryRecentProjectIds(userId, 60), "Projects.GUID", "Projects", ref sql);
                if (!String.IsNullOrEmpty(DisplayOptions.sAutoFilter))
                    DisplayOptions.sAutoFilter += ", ";
                DisplayOptions.sAutoFilter += "Recent timesheet activity";
            }

            // Also include all projects that already have open timesheets bound to them,
            //  this will override all previous filters.
            if (null != TimesheetRecordset)
            {
                // Projects bound to open timesheets form a separate id clause that is ORed with
                // everything built so far. Such a project therefore appears even when it fails the
                // filters. For example, filters "A AND B" and id clause C become "(A AND B) OR C".
                string sql2 = "";
                AddIdsToWhereClause(TimesheetRecordset.GetAllProjectIds(), "Projects.GUID", "Projects", ref sql2);

                // The parentheses keep the ANDed filters together; without them OR would bind only
                // to the last condition.
                if (!String.IsNullOrEmpty(sql) && !String.IsNullOrEmpty(sql2))
                    sql = "(" + sql + ") OR ";

                sql += sql2;
            }

            List<string> extraClauses = new List<string>();
            // Clients and ProjectTypes are LEFT OUTER joins, so projects with no client or type
            // still appear.
            extraClauses.Add("LEFT OUTER JOIN Clients ON (Projects.ClientID = Clients.GUID)");
            extraClauses.Add("LEFT OUTER JOIN ProjectTypes ON (Projects.ProjectTypeID = ProjectTypes.GUID)");
            // The assembly line folder filter above reads AssemblyLines.Folder.
            extraClauses.Add(GetJoinsList().Find(sJoin => sJoin.Contains("JOIN AssemblyLines")));
            string sFrom = base.BuildFromClause("Projects", extraClauses);

            string sql2b = "SELECT Projects.GUID, Projects.[Name], Projects.Active, Projects.Color "
                + sFrom
                + " WHERE " + sql + "\r\n"
                + "ORDER BY Projects.Name";
            System.Data.OleDb.OleDbCommand Command = new System.Data.OleDb.OleDbCommand(sql2b, Connection);
            // Values are added in list order so each one lands on its matching '?'.
            foreach (string sParam in sqlParams)
                Command.Parameters.AddWithValue("?", sParam);
            // The command is stored both on the set and on the adapter before Fill runs it.
            SelectCommand = Command;
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            // The count stays 0 if no Projects table exists after the fill.
            int Count = 0;
            DataTable dt = Tables["Projects"];
            if (null != dt)
                Count = dt.Rows.Count;

            return Count;
        }

        /// <summary>
        /// Works from a precomputed id list instead of display filters. It adds projects bound to
        /// open timesheets, removes projects not visible to the filtered user (except those
        /// timesheet projects), and selects what remains. No query parameters are used; the ids go
        /// through AddIdsToWhereClause.
        /// </summary>
        public int QueryTimesheetProjects(TimesheetGridDisplayOptions DisplayOptions, List<string> ProjectIds, BaseDataSet TimesheetRecordset)
        {
            string sql = "";

            // Visibility below is checked for the user chosen in the display options, which can
            // differ from the logged-in user.
            string sUserIdToCheck = DisplayOptions.GetFilteredUserId(GlobalVars.UserLogin);

            // Also include all projects that already have open timesheets bound to them.
            List<string> TimesheetProjectIds = new List<string>();
            if (null != TimesheetRecordset)
            {
                TimesheetProjectIds = TimesheetRecordset.GetAllProjectIds();

                foreach (string sId in TimesheetProjectIds)
                {
                    // The IndexOf check keeps repeats out. These Adds change the caller's list,
                    // while the visibility filtering below builds a new list.
                    if (ProjectIds.IndexOf(sId) < 0)
                    {
                        ProjectIds.Add(sId);
                    }
                }
            }

            // Remove projects not visible to user.
            // Check visibility, groups, etc.
            // This should prevent the grid from showing projects not visible in other parts of workthing.
            if (null != GlobalVars.UserLogin)
            {
                OrgObjectSet OrgSet = new OrgObjectSet(GlobalVars);
                List<string> NotVisible = OrgSet.QueryProjectsNotVisibleToUser(sUserIdToCheck);
                if (null != NotVisible && NotVisible.Count > 0)
                {
                    // Do not remove entries bound to an open timesheet.
                    NotVisible = NotVisible.Except(TimesheetProjectIds).ToList();

                    // Except also collapses any duplicate ids left in the list.
                    ProjectIds = ProjectIds.Except(NotVisible).ToList();
                }
            }

            // With no ids left, a single placeholder id is used, so the id clause is still built
            // from a non-empty list.
            if (ProjectIds.Count == 0)
                ProjectIds.Add("NO_PROJECTIDS");

            // Filter by favorite projects if specified.
            //  Favorite projects overrides everything.
            if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Favorites-Projects")))
            {
                // Favorites replace the whole computed list, including the timesheet ids and the
                // visibility filtering.
                AddIdsToWhereClause(DisplayOptions.GetFilterValue("Favorites-Projects"), "Projects.GUID", "Projects", ref sql);

            }
            else
            {
                AddIdsToWhereClause(ProjectIds, "Projects.GUID", "Projects", ref sql);
            }

            List<string> extraClauses = new List<string>();
            extraClauses.Add("LEFT OUTER JOIN Clients ON (Projects.ClientID = Clients.GUID)");
            extraClauses.Add("LEFT OUTER JOIN ProjectTypes ON (Projects.ProjectTypeID = ProjectTypes.GUID)");
            string sFrom = base.BuildFromClause("Projects", extraClauses);

            // WHERE is added only when an id clause was produced; otherwise the SELECT has no
            // WHERE.
            if (!String.IsNullOrEmpty(sql))
                sql = " WHERE " + sql;

            string sql2b = "SELECT Projects.GUID, Projects.[Name], Projects.Active, Projects.Color "
                + sFrom
                + sql + "\r\n"
                + "ORDER BY Projects.Name";
            SelectCommand = new System.Data.OleDb.OleDbCommand(sql2b, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int Count = 0;
            DataTable dt = Tables["Projects"];
            if (null != dt)
                Count = dt.Rows.Count;

            return Count;
        }

        public bool GetActive() { return GetValueAsBool("Active"); }

        /// <summary>
        /// A bool is used as is; any other value, including strings, is converted by
        /// Globals.StringToBool.
        /// </summary>
        public void SetActive(object obj)
        {
            bool bv = true;
            if (obj is bool)
                bv = (bool)obj;
            else
                bv = Globals.StringToBool(obj);
            SetValue("Active", bv);
        }

        /// <summary>
        /// Returns the linked client's "Company name", or "" when no client set is found for
        /// ClientID.
        /// </summary>
        public string GetClientName()
        {
            string sClientId = GetValue("ClientID");
            ClientSet ClSet = GetClientSet(sClientId, false);
            if (null == ClSet)
                return "";
            return ClSet.GetValue("Company name");
        }

        /// <summary>
        /// Sets ClientId from a TreeListItem's value or from a string; null returns at once and any
        /// other type keeps the current id. sNoItems or an empty value clears the client. Otherwise
        /// the input is first checked as an id, then looked up by name or id, and the field stays
        /// unchanged if the result is still not a valid id.
        /// </summary>
        public void SetClientId(object obj)
        {
            if (null == obj)
                return;

            string sClientId = GetValue("ClientId");
            if (obj is TreeListItem)
                sClientId = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)
                sClientId = (string)obj;

            // sNoItems is the pick-list entry for "nothing selected", so it is stored as an empty
            // id.
            if (sClientId == sNoItems)
                sClientId = "";

            if (String.IsNullOrEmpty(sClientId))
            {
                SetValue("ClientId", sClientId);
                return;
            }

            ClientSet set = new ClientSet(GlobalVars);
            if (!set.VerifyClientId(sClientId))
            {
                ClientSet Cset = new ClientSet(GlobalVars);
                sClientId = Cset.QueryByNameOrId(sClientId);
                if (!Cset.VerifyClientId(sClientId))
                    return;
            }

            SetValue("ClientId", sClientId);
        }

        /// <summary>
        /// Runs SetClientId and, when the stored id actually changed (compared ignoring case),
        /// writes the new client id for this project's GUID through a separate data set. If
        /// SetClientId rejected the input, old and new match and nothing is written.
        /// </summary>
        public void SetClientIdUpdate(object obj)
        {
            string sOldClientId = GetValue("ClientId");

            SetClientId(obj);

            string sNewClientId = GetValue("ClientId");

            if (String.Compare(sOldClientId, sNewClientId, true) != 0)
            {
                GetClientSet(sNewClientId, false);

                // It is more efficient to perform an update on this object than to fill and save it.
                BaseDataSet ds1 = new BaseDataSet(GlobalVars);
                ds1.QueryUpdateClientId(GetGUID(), sNewClientId);
            }
        }

        public string GetClientId()
        {
            return GetValue("ClientID");
        }

        /// <summary>
        /// Returns the manager's "User" value, or "" when no user set is found for ManagerID.
        /// </summary>
        public string GetManagerName()
        {
            string sManagerId = GetValue("ManagerID");
            UserSet ManSet = GetUserSet(sManagerId, false);
            if (null == ManSet)
                return "";
            return ManSet.GetValue("User");
        }

        public UserSet GetManagerSet()
        {
            string sManagerId = GetValue("ManagerID");
            return GetUserSet(sManagerId, false);
        }

        /// <summary>
        /// Follows the same resolution rules as SetClientId, checking and resolving the id through
        /// UserSet.
        /// </summary>
        public void SetManagerId(object obj)
        {
            if (null == obj)
                return;

            string sManagerId = GetValue("ManagerId");
            if (obj is TreeListItem)
                sManagerId = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)
                sManagerId = (string)obj;

            if (sManagerId == sNoItems)
                sManagerId = "";

            if (String.IsNullOrEmpty(sManagerId))
            {
                SetValue("ManagerId", sManagerId);
                return;
            }

            UserSet set = new UserSet(GlobalVars);
            if (!set.VerifyUserId(sManagerId))
            {
                UserSet Uset = new UserSet(GlobalVars);
                sManagerId = Uset.QueryByNameOrId(sManagerId);

                // Now it should be a GUID
                if (!Uset.VerifyUserId(sManagerId))
                {
                    return;
                }
            }

            SetValue("ManagerId", sManagerId);
        }

        /// <summary>
        /// Compares ManagerId before and after SetManagerId, ignoring case, and calls GetUserSet
        /// only when it changed.
        /// </summary>
        public void SetManagerIdUpdate(object obj)
        {
            string sOldManagerId = GetValue("ManagerId");

            SetManagerId(obj);

            string sNewManagerId = GetValue("ManagerId");

            if (String.Compare(sOldManagerId, sNewManagerId, true) != 0)
            {
                GetUserSet(sNewManagerId, false);
            }
        }
        /// <summary>
        /// The department id is checked and resolved through UserSet, with the same rules and early
        /// returns as the manager id.
        /// </summary>
        public void SetDepartmentId(object obj)
        {
            if (null == obj)
                return;

            string sDepartmentId = GetValue("DepartmentId");
            if (obj is TreeListItem)
                sDepartmentId = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)
                sDepartmentId = (string)obj;

            if (sDepartmentId == sNoItems)
                sDepartmentId = "";

            if (String.IsNullOrEmpty(sDepartmentId))
            {
                SetValue("DepartmentId", sDepartmentId);
                return;
            }

            UserSet set = new UserSet(GlobalVars);
            if (!set.VerifyUserId(sDepartmentId))
            {
                UserSet Uset = new UserSet(GlobalVars);
                sDepartmentId = Uset.QueryByNameOrId(sDepartmentId);

                // Now it should be a GUID
                if (!Uset.VerifyUserId(sDepartmentId))
                {
                    return;
                }
            }

            SetValue("DepartmentId", sDepartmentId);
        }

        /// <summary>
        /// Compares DepartmentId before and after SetDepartmentId, ignoring case, and calls
        /// GetUserSet only when it changed.
        /// </summary>
        public void SetDepartmentIdUpdate(object obj)
        {
            string sOldDepartmentId = GetValue("DepartmentId");

            SetDepartmentId(obj);

            string sNewDepartmentId = GetValue("DepartmentId");

            if (String.Compare(sOldDepartmentId, sNewDepartmentId, true) != 0)
            {
                GetUserSet(sNewDepartmentId, false);
            }
        }

        /// <summary>
        /// The portfolio id is stored in the ProjectTypeID column and is checked and resolved
        /// through PortfolioSet.
        /// </summary>
        public void SetPortfolioId(object obj)
        {
            if (null == obj)
                return;

            string sPortfolioId = GetValue("ProjectTypeID");
            if (obj is TreeListItem)
                sPortfolioId = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)
                sPortfolioId = (string)obj;

            if (sPortfolioId == sNoItems)
                sPortfolioId = "";

            if (String.IsNullOrEmpty(sPortfolioId))
            {
                SetValue("ProjectTypeID", sPortfolioId);
                return;
            }

            PortfolioSet set = new PortfolioSet(GlobalVars);
            if (!set.VerifyPortfolioId(sPortfolioId))
            {
                PortfolioSet Uset = new PortfolioSet(GlobalVars);
                sPortfolioId = Uset.QueryByNameOrId(sPortfolioId);

                // Now it should be a GUID
                if (!Uset.VerifyPortfolioId(sPortfolioId))
                {
                    return;
                }
            }

            SetValue("ProjectTypeID", sPortfolioId);
        }

        /// <summary>
        /// Compares ProjectTypeID before and after SetPortfolioId, ignoring case, and calls
        /// GetPortfolioSet only when it changed.
        /// </summary>
        public void SetPortfolioIdUpdate(object obj)
        {
            string sOldPortfolioId = GetValue("ProjectTypeID");

            SetPortfolioId(obj);

            string sNewPortfolioId = GetValue("ProjectTypeID");

            if (String.Compare(sOldPortfolioId, sNewPortfolioId, true) != 0)
            {
                GetPortfolioSet(sNewPortfolioId, false);
            }
        }

        /// <summary>
        /// Returns the stored BillingType code, or 0 when the column is missing;
        /// GetBillingMethodAsText reads 0 as category rates.
        /// </summary>
        public int GetBillingMethod()
        {
            if (!HasColumn("BillingType"))
                return 0;

            return GetValueAsInt("BillingType");
        }

        /// <summary>
        /// BillingType encodes both a billing method and a salary variant, so codes pair up on the
        /// same billing text: 0 and 3 are category, 1 and 8 user, 2 and 4 project, 6 and 7 role,
        /// and 5 is BILLING_BYOPTY. Unknown codes read as user rates.
        /// </summary>
        public string GetBillingMethodAsText()
        {
            switch (GetBillingMethod())
            {
                case 0: return "By category rates (Override by project)";
                case 1: return "By user rates (Override by project)";
                case 2: return "By project rates";
                case 3: return "By category rates (Override by project)";
                case 4: return "By project rates";
                case 5: return BILLING_BYOPTY;
                case 6: return "By role rates";
                case 7: return "By role rates";
                case 8: return "By user rates (Override by project)";
            }

            return "By user rates (Override by project)";
        }

        /// <summary>
        /// Gives the salary text for the same code. Codes 0, 1, 2 and 6 report the billing text
        /// itself, 3, 4, 5 and 7 report SALARY_BYUNRD, and 8 reports SALARY_BYUDEF. With
        /// GetBillingMethodAsText, each code thus names one billing/salary combination.
        /// </summary>
        public string GetSalaryMethodAsText()
        {
            switch (GetBillingMethod())
            {
                case 0: return "By category rates (Override by project)";
                case 1: return "By user rates (Override by project)";
                case 2: return "By project rates";
                case 3: return SALARY_BYUNRD;
                case 4: return SALARY_BYUNRD;
                case 5: return SALARY_BYUNRD;
                case 6: return "By role rates"; 
                case 7: return SALARY_BYUNRD; 
                case 8: return SALARY_BYUDEF; 
            }

            return "By user rates (Override by project)";
        }

        /// <summary>
        /// Maps the chosen billing text to one code of its pair: user 1, category 3, project 4,
        /// role 6, BILLING_BYOPTY 5; unrecognized text stores 1. Choosing a billing method
        /// therefore also resets the salary side. For example, "By project rates" stores 4, which
        /// GetSalaryMethodAsText reports as SALARY_BYUNRD.
        /// </summary>
        public void SetBillingMethod(object obj)
        {
            if (null == obj)
                return;

            // If obj is neither a TreeListItem nor a string, the current billing text is
            // reapplied.
            string sBillingMethod = GetBillingMethodAsText();
            if (obj is TreeListItem)
                sBillingMethod = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)
                sBillingMethod = (string)obj;

            int iBillingType = 1;

            int OldBillingType = GetBillingMethod();

            switch (sBillingMethod)
            { 
                case "By user rates (Override by project)":
                    iBillingType = 1;
                    break;
                case "By category rates (Override by project)":
                    iBillingType = 3;
                    break;
                case "By project rates":
                    iBillingType = 4;
                    break;
                case "By role rates":
                    iBillingType = 6;
                    break;
                case BILLING_BYOPTY:
                    iBillingType = 5;
                    break;
            }

            SetValue("BillingType", iBillingType);
        }

        /// <summary>
        /// Moves between the two codes of the current billing pair according to the chosen salary
        /// text, keeping the billing side. SALARY_BYUNRD turns 0 into 3, 2 into 4 and 6 into 7;
        /// category turns 3 into 0, project 4 into 2, role 7 into 6, SALARY_BYUDEF 1 into 8, and
        /// user 8 into 1. Any other combination, or unrecognized text, leaves the code as it is.
        /// </summary>
        public void SetSalaryMethod(object obj)
        {
            if (null == obj)
                return;

            string sBillingMethod = GetSalaryMethodAsText();
            if (obj is TreeListItem)
                sBillingMethod = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)
                sBillingMethod = (string)obj;

            // Starting from the stored code means every unmatched branch writes back the same
            // value; for example, code 2 with SALARY_BYUNRD becomes 4.
            int iBillingType = GetBillingMethod();

            switch (sBillingMethod)
            {
                case SALARY_BYUNRD:
                    if (iBillingType == 7 || iBillingType == 8)
                    { // Do not change if already set to By role, By option year or By user.
                    }
                    else if (iBillingType == 0)
                        iBillingType = 3;
                    else if (iBillingType == 1)
                        iBillingType = 1;
                    else if (iBillingType == 2)
                        iBillingType = 4;
                    else if (iBillingType == 6)
                        iBillingType = 7;
                    break;
                case "By category rates (Override by project)":
                    if (iBillingType == 0 || iBillingType == 1 || iBillingType == 2 || iBillingType == 4 || iBillingType == 5 || iBillingType == 6 || iBillingType == 7 || iBillingType == 8)
                    { // Do not change if already set to one of these.
                    }
                    else if (iBillingType == 3)
                        iBillingType = 0;
                    break;
                case "By project rates":
                    if (iBillingType == 0 || iBillingType == 1 || iBillingType == 2 || iBillingType == 3 || iBillingType == 5 || iBillingType == 6 || iBillingType == 7 || iBillingType == 8)
                    { // Do not change if already set to one of these.
                    }
                    else if (iBillingType == 4)
                        iBillingType = 2;
                    break;
                case "By role rates":
                    if (iBillingType == 0 || iBillingType == 1 || iBillingType == 2 || iBillingType == 3 || iBillingType == 4 || iBillingType == 5 || iBillingType == 6 || iBillingType == 8)
                    { // Do not change if already set to one of these.
                    }
                    else if (iBillingType == 7)
                        iBillingType = 6;
                    break;
                case SALARY_BYUDEF:
                    if (iBillingType == 0 || iBillingType == 2 || iBillingType == 3 || iBillingType == 4 || iBillingType == 5 || iBillingType == 6 || iBillingType == 7 || iBillingType == 8)
                    { // Do not change if already set to one of these.
                    }
                    else if (iBillingType == 1)
                        iBillingType = 8;
                    break;
                case "By user rates (Override by project)":
                    if (iBillingType == 0 || iBillingType == 1 || iBillingType == 2 || iBillingType == 3 || iBillingType == 4 || iBillingType == 5 || iBillingType == 6 || iBillingType == 7)
                    { // Do not change if already set to one of these.
                    }
                    else if (iBillingType == 8)
                        iBillingType = 1;
                    break;
            }

            SetValue("BillingType", iBillingType);
        }

        /// <summary>
        /// Offers exactly the texts that SetBillingMethod's switch recognizes. The display text and
        /// the value are the same, so the selection passed back to the setter is the text itself.
        /// </summary>
        public System.ComponentModel.TypeConverter.StandardValuesCollection GetBillingMethodComboBoxListChoices()
        {
            // This is used by wtmodalEditor.

            return new System.ComponentModel.TypeConverter.StandardValuesCollection(
                new ArrayList {
                    new TreeListItem("By user rates (Override by project)", "By user rates (Override by project)", Images.GetImageStatic(Images.BILLING_ENABLED), 0),
                    new TreeListItem("By category rates (Override by project)", "By category rates (Override by project)", Images.GetImageStatic(Images.BILLING_ENABLED), 0),
                    new TreeListItem("By project rates", "By project rates", Images.GetImageStatic(Images.BILLING_ENABLED), 0),
                    new TreeListItem("By role rates", "By role rates", Images.GetImageStatic(Images.BILLING_ENABLED), 0),
                    new TreeListItem(BILLING_BYOPTY, BILLING_BYOPTY, Images.GetImageStatic(Images.BILLING_ENABLED), 0)
                });
        }

        /// <summary>
        /// Offers the salary options that belong to the current billing code. Codes 0 or 3 give
        /// SALARY_BYUNRD and category rates, 1 or 8 give user rates and SALARY_BYUDEF, 2 or 4 give
        /// SALARY_BYUNRD and project rates, and 5 offers only user rates. Codes outside 0 to 8 fall
        /// to the default pair.
        /// </summary>
        public System.ComponentModel.TypeConverter.StandardValuesCollection GetSalaryMethodComboBoxListChoices()
        {
            // This is used by wtmodalEditor.
            ArrayList choices = new ArrayList();

            switch (GetBillingMethod())
            {
                case 0:
                case 3:
                    choices.Add(new TreeListItem(SALARY_BYUNRD, SALARY_BYUNRD, Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    choices.Add(new TreeListItem("By category rates (Override by project)", "By category rates (Override by project)", Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    break;
                case 1:
                    choices.Add(new TreeListItem("By user rates (Override by project)", "By user rates (Override by project)", Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    choices.Add(new TreeListItem(SALARY_BYUDEF, SALARY_BYUDEF, Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    break;
                case 2:
                case 4:
                    choices.Add(new TreeListItem(SALARY_BYUNRD, SALARY_BYUNRD, Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    choices.Add(new TreeListItem("By project rates", "By project rates", Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    break;
                case 5:
                    choices.Add(new TreeListItem("By user rates (Override by project)", "By user rates (Override by project)", Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    break;
                case 6:
                case 7:
                    choices.Add(new TreeListItem("By role rates", "By role rates", Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    choices.Add(new TreeListItem("By user rates", "By user rates", Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    break;
                case 8:
                    choices.Add(new TreeListItem("By user rates (Override by project)", "By user rates (Override by project)", Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    choices.Add(new TreeListItem(SALARY_BYUDEF, SALARY_BYUDEF, Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    break;
                default:
                    choices.Add(new TreeListItem("By user rates (Override by project)", "By user rates (Override by project)", Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    choices.Add(new TreeListItem("By category rates (Override by project)", "By category rates (Override by project)", Images.GetImageStatic(Images.BILLING_ENABLED), 0));
                    break;
            }
            
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(
                choices
                );
        }

        public string GetUserAssignmentAsText()
        {
            OrgObjectSet Set = new OrgObjectSet(GlobalVars);
            return Set.GetObjectAssignments(GetValue("GUID"), "All users");
        }

        /// <summary>
        /// Reads the assigned ids before and after the base class changes them, then passes both
        /// lists with the logged-in user to CheckQueueAssignToProject so it can compare them.
        /// OldIds must be read before the base call; read afterwards, both lists would be the same.
        /// </summary>
        public override void SetAssignmentByUsernames(string sUsernames)
        {
            OrgObjectSet Set1 = new OrgObjectSet(GlobalVars);

            List<string> OldIds = new List<string>();
            Set1.QueryObjectAssignments(GetGUID(), out OldIds);

            base.SetAssignmentByUsernames(sUsernames);

            OrgObjectSet Set2 = new OrgObjectSet(GlobalVars);

            List<string> NewIds = new List<string>();
            Set2.QueryObjectAssignments(GetGUID(), out NewIds);

            EmailNotifications Emailer = new EmailNotifications(GlobalVars);
            Emailer.CheckQueueAssignToProject(GlobalVars.UserLogin, GetGUID(), OldIds, NewIds);
        }

        /// <summary>
        /// Uses the same before/after snapshot around a direct write of assignment ids. The input
        /// is split on commas, trimmed, and blank or repeated entries are dropped: " a, b,,a" gives
        /// [a, b]. Null is treated as empty, which writes an empty list.
        /// </summary>
        public void SetAssignmentByIds(string sIds)
        {
            OrgObjectSet Set1 = new OrgObjectSet(GlobalVars);

            List<string> OldIds = new List<string>();
            Set1.QueryObjectAssignments(GetGUID(), out OldIds);

            ArrayList alList = new ArrayList();
            foreach (string value in (sIds != null ? sIds : "").Split(new Char[] { ',' }))
            {
                // Check for unique and valid values.
                if ((value.Trim().Length > 0) && !alList.Contains(value.Trim()))
                    alList.Add(value.Trim());
            }

            OrgObjectSet Set2 = new OrgObjectSet(GlobalVars);
            // Writes the cleaned list between the two snapshots, so NewIds reflects this change.
            Set2.SetObjectAssignments(GetGUID(), alList);

            OrgObjectSet Set3 = new OrgObjectSet(GlobalVars);

            List<string> NewIds = new List<string>();
            Set3.QueryObjectAssignments(GetGUID(), out NewIds);

            EmailNotifications Emailer = new EmailNotifications(GlobalVars);
            Emailer.CheckQueueAssignToProject(GlobalVars.UserLogin, GetGUID(), OldIds, NewIds);
        }

        public void SetQuotedDurationNoUpdate(double dDuration)
        {
            // Multiplies by 3600 and rounds to the nearest integer before storing; for example,
            // 1.5 stores 5400.
            int Minutes = (int)Math.Round(dDuration * 60 * 60);
            SetValue("QuotedDuration", Minutes);
        }

        /// <summary>
        /// A double is used directly and a string is parsed with Globals.StringToDouble; null and
        /// any other type store 0.
        /// </summary>
        public void SetQuotedDurationUpdate(object obj)
        {
            double v = 0;
            if (obj is double)
                v = (double)obj;
            else if (obj is string)
                v = Globals.StringToDouble(obj);
            SetQuotedDurationNoUpdate(v);
        }

        /// <summary>
        /// Runs a script for this project and returns its output as text. An empty id or unknown
        /// script gives "", a script not available to the user gives a fixed message, and any
        /// exception returns its message instead of throwing, so callers always get a string.
        /// </summary>
        public override string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
        {
            try
            {
                if (String.IsNullOrEmpty(sScriptId))
                    return "";

                ScriptSet Set = GetScriptSet(sScriptId, false);
                if (null == Set)
                {
                    return "";
                }

                if (!Set.CheckAvailableToLoggedInUser())
                    return "Unavailable to this user";

                // Options and the temporary project and client ids are set on the script set
                // before Run, so the script runs with this project's context.
                Set.Options = DisplayOptions;
                Set.sScriptTempProjectId = GetValue("GUID");
                Set.sScriptTempClientId = GetValue("ClientID");
                return Set.Run((BaseDataSet)this);
            }
            catch (Exception excp)
            {
                return excp.Message;
            }
        }

        /// <summary>
        /// Accepts every import row and leaves the error text empty.
        /// </summary>
        public override bool CanImportDataRow(string[] ImportColumnNames, string[] RowValues, out string sError)
        {
            sError = "";
            return true;
        }

        /// <summary>
        /// Applies edited outline text to the project's subprojects and tasks. The current text is
        /// read from TaskListString_Property before obj is examined, and nothing happens for null,
        /// empty or unchanged text. The text is compared with the loaded outline, the changed rows
        /// are applied, and an overall error or any per-change error is thrown as an exception.
        /// </summary>
        public void RebuildSubprojectsAndTasks(object obj)
        {
            string sTextOld = GetPropertyObjectValue("TaskListString_Property") as string;
            string sText = sTextOld;

            if (null == obj)
                return;

            if (obj is TreeListItem)
                sText = ((TreeListItem)obj).Value.ToString();
            else if (obj is string)
                sText = (string)obj;

            if (String.IsNullOrEmpty(sText))
                return;

            // Ref: BuildSubrojectAndTaskListAsString()

            if (sTextOld == sText)
                return; // We could be called by a SetValue() on another field, so nothing has really changed.

            // Parse text.
            string sProjectId = GetGUID();

            ProjectOutline Outline = new ProjectOutline(GlobalVars);

            // The outline is loaded first so TextToRows can compare the new text with the existing
            // rows and return only what differs.
            List<ProjectOutlineRow> oldChecklist = Outline.Load(sProjectId);
            List<ProjectOutlineRow> changedChecklist
                = Outline.TextToRows(sText, oldChecklist);

            // An empty result means the text parsed to no changes, so Apply is not called.
            if (0 == changedChecklist.Count)
                return;

            // Apply changes.
            string sError;
            // Apply receives the ids of the existing rows that have one, the flag true, and an out
            // error string.
            List<ProjectOutlineChange> ChangeList
                = Outline.Apply(sProjectId, changedChecklist
                , (from r in oldChecklist where !String.IsNullOrEmpty(r.Id) select r.Id).ToList()
                , true
                , out sError);

            if (!String.IsNullOrEmpty(sError))
                throw new Exception(sError);

            // Each change marked "Error" becomes a "Name: Detail" line, and all lines are joined
            // with CRLF into one exception message.
            List<string> Errors = (from c in ChangeList where c.Action == "Error" select c.Name + ": " + c.Detail).ToList();
            if (Errors.Count > 0)
                throw new Exception(String.Join("\r\n", Errors));
        }

        public string GetTaskEditListAsString() { return BuildSubrojectAndTaskListAsString(); }

        /// <summary>
        /// Builds the editable outline text from the project's subprojects and returns "" when the
        /// project has no GUID. The rows come from the "Subsystems" table that QueryByProject fills
        /// and are handed to BuildSubprojectLevelAsString with "" and 0 as its starting arguments.
        /// </summary>
        public string BuildSubrojectAndTaskListAsString()
        {
            string ProjectId = GetGUID();
            if (String.IsNullOrEmpty(ProjectId))
                return "";

            SubprojectSet sSet = new SubprojectSet(GlobalVars);
            sSet.QueryByProject(ProjectId);

            DataTable dt = sSet.Tables["Subsystems"];
            return BuildSubprojectLevelAsString(dt, ProjectId, "", 0);
        }

    } // public class ProjectSet : BaseDataSet
} // namespace cysafen
