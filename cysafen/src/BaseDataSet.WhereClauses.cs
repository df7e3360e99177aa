/*
 * Builds SQL WHERE-clause text from UI filter choices for the data set classes, and rewrites date
 * placeholder tokens in finished SQL. Each Add...WhereClause method returns without change when
 * its filter is empty or an "All ..." choice. Otherwise it builds one condition and appends it to
 * the ref string sWhere, joined to any earlier text by " AND", a line break and an indent, so one
 * sWhere can be passed through several of these calls in turn. Many methods accept either an ID or
 * a display name: they try a lookup by ID first and fall back to a name query. Quoted values have
 * single quotes doubled before insertion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Renci.SshNet;
using System.Security.Authentication;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace cysafen
{
  public partial class BaseDataSet : System.Data.DataSet
  {
    /// <summary>
    /// Matches the folder itself or any folder below it, since the colon separates folder levels.
    /// For example, "Work" gives "(col = 'Work' OR col LIKE 'Work:%')", which matches "Work:Sub"
    /// but not "Workshop". The whole item is wrapped in parentheses so its OR does not mix with the
    /// surrounding ANDs.
    /// </summary>
    public static void AddFolderWhereClause(string sFilter, string sDbFolderColumn, ref string sWhere)
    {
      // The "All folders" test ignores case because the third argument of string.Compare is true.
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All folders", true) == 0)
        return;
      //---
      if (string.IsNullOrEmpty(sDbFolderColumn))
        return;
      //---
      sFilter = sFilter.Replace("'", "''");
      //---
      string sFilterItem = sDbFolderColumn + " = '" + sFilter + "'";
      //---
      sFilterItem += " OR ";
      sFilterItem += sDbFolderColumn + " LIKE '" + sFilter + ":%'";
      //---
      if (string.IsNullOrEmpty(sFilterItem))
        return;
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Resolves the filter with GetSubprojectSet and then queries its sub items. It ORs an equality
    /// for the subproject and for each sub item. For example, filter "A" with sub items "B" and "C"
    /// gives "(col = 'A' OR col = 'B' OR col = 'C')".
    /// </summary>
    public void AddSubprojectWhereClause(string sFilter, string sDbSubprojectIdColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All subprojects", true) == 0)
        return;
      //---
      SubprojectSet subprojectSet = GetSubprojectSet(sFilter, false);
      // An unknown subproject adds no condition, so the result is not narrowed.
      if (subprojectSet == null)
        return;
      //---
      SubprojectSet qrySubprojectSet = new SubprojectSet(GlobalVars);
      qrySubprojectSet.QueryById(subprojectSet.GetGUID());
      List<string> grandparentSubprojects = qrySubprojectSet.QuerySubItems(true);
      // Inserted at the front so the chosen subproject itself matches, not only the items returned
      // by QuerySubItems.
      grandparentSubprojects.Insert(0, sFilter);
      //---
      string sFilterItem = "";
      foreach (string sGrandparent in grandparentSubprojects)
      {
        // The OR separator is written only before the second and later items.
        if (!string.IsNullOrEmpty(sFilterItem))
          sFilterItem += " OR ";
        sFilterItem += sDbSubprojectIdColumn + " = '" + sGrandparent.Replace("'", "''") + "'";
      }
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// The filter is used directly as the ID, with no name lookup and no check that it exists.
    /// </summary>
    public static void AddProjectTaskWhereClause(string sFilter, string sDbProjectTaskIdColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All project tasks", true) == 0)
        return;
      //---
      string sFilterItem = "";
      //--- project task
      sFilterItem += sDbProjectTaskIdColumn + " = '" + sFilter.Replace("'", "''") + "'";
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// The filter may carry a prefix before its first colon. IndexOf(":") &gt; 0 means a leading
    /// colon gives no prefix. Only the text after the first colon is kept, so "X:Work:Sub" yields
    /// prefix "X" and remainder "Work:Sub".
    /// </summary>
    public void AddCategoryWhereClause(string sFilter, string sDbCategoryIdColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All categories", true) == 0)
        return;
      //---
      string sPrefix = sFilter.IndexOf(":") > 0 ? sFilter.Split(':')[0] : "";
      //---
      if (!string.IsNullOrEmpty(sPrefix))
        sFilter = sFilter.Substring(sPrefix.Length + 1);
      //---
      string sFilterItem = "";
      // Without a prefix, the value is an ID or a category name.
      if (sPrefix == "")
      {
        string sId = sFilter;
        //---
        if (GetCategorySet(sId, false) == null)
        {
          // Name fallback; an empty result means no match, and no condition is added.
          CategorySet qryCategorySet = new CategorySet(GlobalVars);
          sId = qryCategorySet.QueryByName(sFilter);
          //---
          if (string.IsNullOrEmpty(sId))
            return;
        }
        //---
        sFilterItem = sDbCategoryIdColumn + " = '" + sId.Replace("'", "''") + "'";
      }
      else if ((sPrefix + ":") == FOLDERLISTPREFIX)
      {
        // AddFolderWhereClause appends to sWhere itself, so this branch returns to avoid the
        // append below. Any other prefix leaves sFilterItem empty and adds nothing.
        AddFolderWhereClause(sFilter, "Categories.Folder", ref sWhere);
        return;
      }
      //---
      if (string.IsNullOrEmpty(sFilterItem))
        return;
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Matches "Active" and "Inactive" exactly, with case. Any other value adds nothing. The
    /// comparison is appended without parentheses because it is a single test.
    /// </summary>
    public virtual void AddActiveWhereClause(string sFilter, string sDbActiveColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All active and inactive", true) == 0)
        return;
      //---
      string sFilterItem = "";
      // The separator check below also needs a non-empty item, so an unrecognised value does not
      // leave a trailing AND.
      switch (sFilter)
      {
        case "Active":
          sFilterItem = sDbActiveColumn + " = 1";
          break;
        case "Inactive":
          sFilterItem = sDbActiveColumn + " = 0";
          break;
      }
      //---
      if (sWhere.Length > 0 && sFilterItem.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += sFilterItem;
    }

    /// <summary>
    /// The billed tests always use Tasks.Billed, whatever column is passed, so the query must
    /// include the Tasks table. The items are not parenthesised; the compound ones contain only
    /// AND.
    /// </summary>
    public virtual void AddBillingWhereClause(string sFilter, string sDbBillableColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All billing", true) == 0)
        return;
      //---
      string sFilterItem = "";
      switch (sFilter)
      {
        case "Not billable":
          sFilterItem = sDbBillableColumn + " = 0";
          break;
        case "Billable, billed and unbilled":
          sFilterItem = sDbBillableColumn + " <> 0";
          break;
        case "Billable, unbilled":
          sFilterItem = sDbBillableColumn + " <> 0 AND Tasks.Billed = 0";
          break;
        case "Billable, billed":
          sFilterItem = sDbBillableColumn + " <> 0 AND Tasks.Billed = 1";
          break;
        case "Not billed":
          // "Not billed" ignores sDbBillableColumn entirely.
          sFilterItem = "Tasks.Billed = 0";
          break;
      }
      //---
      if (sWhere.Length > 0 && sFilterItem.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += sFilterItem;
    }

    /// <summary>
    /// Chooses the SQL by the runtime type of this set. Unlike most filters here, "All status" is
    /// compared with case. For set types not listed, the running and not-running choices add
    /// nothing. The "Running longer than" and "Started before today" choices delegate to
    /// AddTimerRunningBeforeWhereClause and return at once, because that method appends for itself.
    /// </summary>
    public virtual void AddTimerWhereClause(string sFilter, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All status") == 0)
        return;
      //---
      string sFilterItem = "";
      switch (sFilter)
      {
        case "Timer running":
          if (this is TaskSet)
          {
            sFilterItem = "Tasks.EndTime IS NULL";
          }
          else if (this is ProjectTaskSet)
          {
            // A project task counts as running when any task that references it has no end time.
            sFilterItem = "ProjectTasks.GUID IN (SELECT Tasks.ProjectTaskID FROM Tasks WHERE Tasks.EndTime IS NULL)";
          }
          else if (this is ProjectSet)
          {
            sFilterItem = "(Projects.GUID IN (SELECT DISTINCT Projects.GUID FROM Projects JOIN Tasks ON Projects.GUID = Tasks.ProjectId WHERE Tasks.EndTime IS NULL))";
          }
          else if (this is UserSet)
          {
            sFilterItem = "(Users.GUID IN (SELECT DISTINCT Users.GUID FROM Users JOIN Tasks ON Users.GUID = Tasks.UserId WHERE Tasks.EndTime IS NULL))";
          }
          break;
        case "Timer not running":
          if (this is TaskSet)
          {
            sFilterItem = "Tasks.EndTime IS NOT NULL";
          }
          else if (this is ProjectTaskSet)
          {
            // The negated form of the running test: no task for this project task is still open.
            sFilterItem = "ProjectTasks.GUID NOT IN (SELECT Tasks.ProjectTaskID FROM Tasks WHERE EndTime IS NULL)";
          }
          else if (this is ProjectSet)
          {
            sFilterItem = "(Projects.GUID NOT IN (SELECT DISTINCT Projects.GUID FROM Projects JOIN Tasks ON Projects.GUID = Tasks.ProjectId WHERE Tasks.EndTime IS NULL))";
          }
          else if (this is UserSet)
          {
            sFilterItem = "(Users.GUID NOT IN (SELECT DISTINCT Users.GUID FROM Users JOIN Tasks ON Users.GUID = Tasks.UserId WHERE Tasks.EndTime IS NULL))";
          }
          break;
        case "Running longer than 4 hours":
          // The cutoff is now minus 4 hours. At 14:00 that is 10:00, so timers started at or
          // before 10:00 match.
          AddTimerRunningBeforeWhereClause(DateTime.Now.AddHours(-4), sFilter, ref sWhere);
          return;
        case "Running longer than 8 hours":
          AddTimerRunningBeforeWhereClause(DateTime.Now.AddHours(-8), sFilter, ref sWhere);
          return;
        case "Running longer than 10 hours":
          AddTimerRunningBeforeWhereClause(DateTime.Now.AddHours(-10), sFilter, ref sWhere);
          return;
        case "Started before today":
          // Uses today's date from Globals.GetToday as the cutoff.
          AddTimerRunningBeforeWhereClause(Globals.GetToday(), sFilter, ref sWhere);
          return;
      }
      //---
      if (!string.IsNullOrEmpty(sWhere) && !string.IsNullOrEmpty(sFilterItem))
        sWhere += " AND\r\n    ";
      //---
      if (!string.IsNullOrEmpty(sFilterItem))
        sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Builds the "Timer running" clause for this set type by calling AddTimerWhereClause with a
    /// fresh empty string. It then rewrites every "Tasks.EndTime IS NULL" to add "AND
    /// Tasks.StartTime &lt;= cutoff". For project task, project and user sets, the added bound
    /// lands inside the subquery. This relies on that exact substring; if the text produced above
    /// changes, the bound is lost.
    /// </summary>
    public void AddTimerRunningBeforeWhereClause(DateTime Before, string sFilter, ref string sWhere)
    {
      string sFilterItem = "";
      AddTimerWhereClause("Timer running", ref sFilterItem);
      string sDateTime = Globals.BuildSQLQueryDateTimeString(GlobalVars, Before, true);
      // A cutoff at exact midnight is written as a date literal rather than a date-time literal.
      if (Before.Hour == 0 && Before.Minute == 0 && Before.Second == 0)
        sDateTime = Globals.BuildSQLQueryDateString(GlobalVars, Before, true);
      string sReplace = "Tasks.EndTime IS NULL AND ";
      sReplace += "Tasks.StartTime <= " + sDateTime; 
      sFilterItem = sFilterItem.Replace("Tasks.EndTime IS NULL", sReplace);
      // Empty when this set type has no running-timer clause, so nothing is added.
      if (string.IsNullOrEmpty(sFilterItem))
        return;
      //---
      if (!string.IsNullOrEmpty(sWhere))
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Maps fixed status names to ProjectTasks conditions, then falls back to parsing an "over N%"
    /// choice. sNow is built on every call but is only used by "Past due".
    /// </summary>
    public virtual void AddCompletionWhereClause(string sFilter, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All status") == 0)
        return;
      //---
      string sNow = Globals.BuildSQLQueryDateTimeString(GlobalVars, DateTime.Now, true);
      string sFilterItem = "";
      switch (sFilter)
      {
        case "Uncompleted":
          sFilterItem = "ProjectTasks.Completed = 0";
          break;
        case "Completed":
          sFilterItem = "ProjectTasks.Completed = 1";
          break;
        case "Past due":
          sFilterItem = "ProjectTasks.Completed = 0 AND ProjectTasks.DueDate < " + sNow;
          break;
        case "0% complete":
          sFilterItem = "ProjectTasks.Completed = 0 AND ProjectTasks.PercentComplete = 0";
          break;
        case "No actual work":
          sFilterItem = "ProjectTasks.ActualWork = 0";
          break;
        case "Has actual work":
          sFilterItem = "ProjectTasks.ActualWork > 0";
          break;
      }
      //---
      if (string.IsNullOrEmpty(sFilterItem))
        if (sFilter.ToLower().Contains("over") && sFilter.Contains("%"))
        {
          // Reads N as the text between the last space before '%' and the '%' itself. For "Over
          // 50%", nPercentPos is 7 and nOverPos is 4, so Substring(5, 2) gives "50" and the
          // condition PercentComplete > 50.
          int nPercentPos = sFilter.IndexOf("%");
          int nOverPos = sFilter.LastIndexOf(' ', nPercentPos);
          // LastIndexOf returns -1 when no space precedes '%', and this guard then skips the
          // clause.
          if (nPercentPos >= 0 && nOverPos >= 0 && nOverPos < nPercentPos)
          {
            int nPercent = Globals.StringToLong(sFilter.Substring(nOverPos + 1, nPercentPos - nOverPos - 1));
            sFilterItem = "ProjectTasks.Completed = 0 AND ProjectTasks.PercentComplete > " + nPercent.ToString();
          }
        }
      //---
      if (!string.IsNullOrEmpty(sWhere) && !string.IsNullOrEmpty(sFilterItem))
        sWhere += " AND\r\n    ";
      //---
      if (!string.IsNullOrEmpty(sFilterItem))
        sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Overload that applies duration filters to the ProjectTasks table.
    /// </summary>
    public static void AddDurationWhereClause(string sFilter, ref string sWhere)
    {
      AddDurationWhereClause(sFilter, "ProjectTasks", ref sWhere);
    }

    /// <summary>
    /// Durations are compared in seconds. ProjectTasks supports milestone and remaining-duration
    /// choices as well as the numeric thresholds; Tasks supports only the five thresholds. Any
    /// other table or choice adds nothing. Each item is already parenthesised, so it is appended
    /// directly.
    /// </summary>
    public static void AddDurationWhereClause(string sFilter, string sDbTable, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All durations", true) == 0)
        return;
      //---
      string sDbDurationCol = sDbTable + ".Duration";
      //---
      string sFilterItem = "";
      switch (sDbTable)
      {
        case "ProjectTasks":
          switch (sFilter)
          {
            case "Milestones only":
              sFilterItem = "(ProjectTasks.Duration = 0)";
              break;

            case "Less than 1 min":
              // Multiplication binds before concatenation, so "Less than 1 min" yields
              // "(ProjectTasks.Duration < 60)" and 8 * 60 * 60 becomes 28800.
              sFilterItem = "(" + sDbDurationCol + " < " + 1 * 60 + ")";
              break;

            case "Less than 5 min":
              sFilterItem = "(" + sDbDurationCol + " < " + 5 * 60 + ")";
              break;

            case "Tasks only":
              sFilterItem = "(ProjectTasks.Duration > 0)";
              break;

            case "Tasks with remaining duration":
              sFilterItem = "(ProjectTasks.Duration > 0 AND ProjectTasks.RemainingDuration > 0)";
              break;

            case "Greater than 8 hrs":
              sFilterItem = "(" + sDbDurationCol + " > " + 8 * 60 * 60 + ")";
              break;

            case "Greater than 10 hrs":
              sFilterItem = "(" + sDbDurationCol + " > " + 10 * 60 * 60 + ")";
              break;

            case "Greater than 24 hrs":
              sFilterItem = "(" + sDbDurationCol + " > " + 24 * 60 * 60 + ")";
              break;
          }
          break;

        case "Tasks":
          switch (sFilter)
          {
            case "Less than 1 min":
              sFilterItem = "(" + sDbDurationCol + " < " + 1 * 60 + ")";
              break;

            case "Less than 5 min":
              sFilterItem = "(" + sDbDurationCol + " < " + 5 * 60 + ")";
              break;

            case "Greater than 8 hrs":
              sFilterItem = "(" + sDbDurationCol + " > " + 8 * 60 * 60 + ")";
              break;

            case "Greater than 10 hrs":
              sFilterItem = "(" + sDbDurationCol + " > " + 10 * 60 * 60 + ")";
              break;

            case "Greater than 24 hrs":
              sFilterItem = "(" + sDbDurationCol + " > " + 24 * 60 * 60 + ")";
              break;
          }
          break;
      }
      //---
      if (string.IsNullOrEmpty(sFilterItem))
        return;
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += sFilterItem;
    }

    /// <summary>
    /// The filter may be a user ID or a user name. Both "All project managers" and "All projects"
    /// mean no filter.
    /// </summary>
    public virtual void AddProjMgrWhereClause(string sFilter, string sDbIdColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All project managers", true) == 0
                                        || string.Compare(sFilter, "All projects", true) == 0)
        return;
      //---
      string sId = sFilter;
      //---
      if (GetUserSet(sId, false) == null)
      {
        // Name fallback; an unknown name adds no condition.
        UserSet qryUserSet = new UserSet(GlobalVars);
        //---
        sId = qryUserSet.QueryByName(sFilter);
        //---
        if (string.IsNullOrEmpty(sId))
          return;
      }
      //---
      string sFilterItem = sDbIdColumn + " = '" + sId.Replace("'", "''") + "'";
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// A prefix before the first colon is removed and otherwise ignored. The remainder is resolved
    /// as a portfolio ID or name.
    /// </summary>
    public void AddPortfolioWhereClause(string sFilter, string sDbPortfolioIdColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All portfolios", true) == 0
                                        || string.Compare(sFilter, "All projects", true) == 0)
        return;
      //---
      string sPrefix = sFilter.IndexOf(":") > 0 ? sFilter.Split(':')[0] : "";
      if (!string.IsNullOrEmpty(sPrefix))
        sFilter = sFilter.Substring(sPrefix.Length + 1);
      //---
      string sFilterItem = "";
      //--- portfolio
      string sPortfolioId = sFilter;
      // Not found by ID, so the remainder is treated as a portfolio name.
      if (GetPortfolioSet(sPortfolioId, false) == null)
      {
        PortfolioSet qryPortfolioSet = new PortfolioSet(GlobalVars);
        sPortfolioId = qryPortfolioSet.QueryByName(sFilter);
        if (string.IsNullOrEmpty(sPortfolioId))
          return;
      }
      // sFilterItem is always non-empty after this assignment, because an empty ID has already
      // returned.
      sFilterItem = sDbPortfolioIdColumn + " = '" + sPortfolioId.Replace("'", "''") + "'";
      //---
      if (string.IsNullOrEmpty(sFilterItem))
        return;
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Same ID-or-name resolution as the portfolio filter. Any prefix is discarded, and no folder
    /// branch exists here.
    /// </summary>
    public void AddRoleWhereClause(string sFilter, string sDbRoleIdColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All roles", true) == 0)
        return;
      //---
      string sPrefix = sFilter.IndexOf(":") > 0 ? sFilter.Split(':')[0] : "";
      //---
      if (!string.IsNullOrEmpty(sPrefix))
        sFilter = sFilter.Substring(sPrefix.Length + 1);
      //---
      string sFilterItem = "";
      //---
      string sId = sFilter;
      //---
      if (GetRoleSet(sId, false) == null)
      {
        // Name fallback; an unknown role name adds no condition.
        RoleSet qryRoleSet = new RoleSet(GlobalVars);
        //---
        sId = qryRoleSet.QueryByName(sFilter);
        //---
        if (string.IsNullOrEmpty(sId))
          return;
      }
      //---
      sFilterItem = sDbRoleIdColumn + " = '" + sId.Replace("'", "''") + "'";
      //---
      if (string.IsNullOrEmpty(sFilterItem))
        return;
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Matches assembly lines by substring on the ID column rather than by equality. The ID is
    /// passed through Globals.SqlEscapeLikeCharacters before quotes are doubled. A folder prefix
    /// delegates to AddFolderWhereClause on AssemblyLines.Folder.
    /// </summary>
    public void AddAssyLineWhereClause(string sFilter, string sDbAssyLineIdColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All assembly lines", true) == 0)
        return;
      //---
      string sPrefix = sFilter.IndexOf(":") > 0 ? sFilter.Split(':')[0] : "";
      //---
      if (!string.IsNullOrEmpty(sPrefix))
        sFilter = sFilter.Substring(sPrefix.Length + 1);
      //---
      string sFilterItem = "";
      if (sPrefix == "")
      {
        string sId = sFilter;
        //---
        if (GetAssemblyLineSet(sId, false) == null)
        {
          // Name fallback; an empty result returns without adding anything.
          AssemblyLineSet qryAssemblyLineSet = new AssemblyLineSet(GlobalVars);
          sId = qryAssemblyLineSet.QueryByName(sFilter);
          //---
          if (string.IsNullOrEmpty(sId))
            return;
        }
        //---
        sFilterItem = sDbAssyLineIdColumn + " LIKE '%" + Globals.SqlEscapeLikeCharacters(sId).Replace("'", "''") + "%'";
      }
      else if ((sPrefix + ":") == FOLDERLISTPREFIX)
      {
        // Delegated call appends for itself, hence the return.
        AddFolderWhereClause(sFilter, "AssemblyLines.Folder", ref sWhere);
        return;
      }
      //---
      if (string.IsNullOrEmpty(sFilterItem))
        return;
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Hides projects the logged-in user may not see. It does nothing when there is no login or
    /// user ID, when the user is not found, or when the user is a superuser. For hidden IDs P1 and
    /// P2 it appends "(Projects.GUID IS NULL OR (Projects.GUID &lt;&gt; 'P1' AND Projects.GUID
    /// &lt;&gt; 'P2'))", so rows with no project still pass.
    /// </summary>
    public virtual void AddLoginUserProjectAssignmentsWhereClause(ref string sWhere)
    {
      if (GlobalVars.UserLogin == null)
        return;
      //---
      if (string.IsNullOrEmpty(GlobalVars.UserLogin.sUserId))
        return;
      //---
      if (GetUserSet(GlobalVars.UserLogin.sUserId, false) == null)
        return;
      //---
      if (GlobalVars.UserLogin.bSuperuser)
        return;
      //---
      OrgObjectSet qryOrgObjectSet = new OrgObjectSet(this.GlobalVars);
      // A null or empty list adds no restriction.
      List<string> projectsNotVisibleToUser = qryOrgObjectSet.QueryProjectsNotVisibleToUser(GlobalVars.UserLogin.sUserId);
      //---
      if (projectsNotVisibleToUser == null || projectsNotVisibleToUser.Count == 0)
        return;
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(Projects.GUID IS NULL OR\r\n    ";
      sWhere += "(";
      //---
      for (int iIndex = 0; iIndex < projectsNotVisibleToUser.Count; iIndex++)
      {
        if (iIndex > 0)
          sWhere += " AND\r\n    ";
        string sID = projectsNotVisibleToUser[iIndex];
        sWhere += "Projects.GUID <> '" + sID + "'";
      }
      //---
      sWhere += "))";
    }

    /// <summary>
    /// Same ID-or-name resolution as the other lookups, against time off reasons.
    /// </summary>
    public void AddTimeOffReasonWhereClause(string sFilter, string sDbReasonIdColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All time off reasons", true) == 0)
        return;
      //---
      string sId = sFilter;
      //---
      if (GetTimeOffReasonSet(sId, false) == null)
      {
        TimeOffReasonSet qryTimeOffReasonSet = new TimeOffReasonSet(GlobalVars);
        //---
        sId = qryTimeOffReasonSet.QueryByName(sFilter);
        //---
        if (string.IsNullOrEmpty(sId))
          return;
      }
      //---
      string sFilterItem = sDbReasonIdColumn + " = '" + sId.Replace("'", "''") + "'";
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Maps status text to codes 1 to 4. Unknown text, and "All status" with exact case, leave
    /// sWhere unchanged.
    /// </summary>
    public static void AddTimeOffStatusWhereClause(string sFilter, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All status") == 0)
        return;
      //---
      string sFilterItem = "";
      if (sFilter == "Submitted")
        sFilterItem = "TimeOff.Status = 1";
      else if (sFilter == "In progress")
        sFilterItem = "TimeOff.Status = 2";
      else if (sFilter == "Approved")
        sFilterItem = "TimeOff.Status = 3";
      else if (sFilter == "Not approved")
        sFilterItem = "TimeOff.Status = 4";
      else
        return;
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Same ID-or-name resolution, against inventory items; an unknown name adds nothing.
    /// </summary>
    public void AddInventoryWhereClause(string sFilter, string sDbIdColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All inventory items", true) == 0)
        return;
      //---
      string sId = sFilter;
      //---
      if (GetInventorySet(sId, false) == null)
      {
        InventorySet qryInventorySet = new InventorySet(GlobalVars);
        //---
        sId = qryInventorySet.QueryByName(sFilter);
        //---
        if (string.IsNullOrEmpty(sId))
          return;
      }
      //---
      string sFilterItem = sDbIdColumn + " = '" + sId.Replace("'", "''") + "'";
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Inserts the caller's text as SQL, not as a quoted value, so it must already be a complete
    /// condition. The parentheses keep any OR inside it grouped.
    /// </summary>
    public static void AddCustomWhereClause(string sCustomWhere, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sCustomWhere))
        return;
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sCustomWhere + ")";
    }

    /// <summary>
    /// Substring match on the given column. Only quotes are doubled; the value is not passed
    /// through SqlEscapeLikeCharacters as it is in AddDbColumnWhereClause.
    /// </summary>
    public void AddItemNameWhereClause(string sFilter, string sDbColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilter))
        return;
      //---
      string sFilterItem = sDbColumn + " LIKE '%" + sFilter.Replace("'", "''") + "%'";
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Substring match: "abc" becomes "col LIKE '%abc%'" after escaping and quote doubling.
    /// </summary>
    public void AddDbColumnWhereClause(string sFilterValue, string sDbColumn, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilterValue))
        return;
      //---
      sFilterValue = Globals.SqlEscapeLikeCharacters(sFilterValue).Replace("'", "''");
      //---
      string sFilterItem = sDbColumn + " LIKE '%" + sFilterValue + "%'";
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Prefix match on this set's own table and name column. For example, "Ab" gives "Table.Name
    /// LIKE 'Ab%'".
    /// </summary>
    public void AddStartsWithWhereClause(string sFilterValue, ref string sWhere)
    {
      if (string.IsNullOrEmpty(sFilterValue))
        return;
      //---
      sFilterValue = Globals.SqlEscapeLikeCharacters(sFilterValue).Replace("'", "''");
      //---
      string sFilterItem = sDbTable + "." + sDbNameColumn + " LIKE '" + sFilterValue + "%'";
      //---
      if (sWhere.Length > 0)
        sWhere += " AND\r\n    ";
      //---
      sWhere += "(" + sFilterItem + ")";
    }

    /// <summary>
    /// Scans FilterDictionary for keys containing "Custom fields" and at least one '~'. Their
    /// values split on '~' into a column at index 1 and a filter value at index 2. A substring
    /// clause is added only when the column's table, after StripParentheses, equals this set's
    /// sDbTable, ignoring case. Returns true when at least one such column was handled.
    /// </summary>
    public virtual bool AddCustomFieldsWhereClause(BaseDisplayOptions DisplayOptions, ref string sWhere)
    {
      if (DisplayOptions == null)
        return false;
      //---
      if (DisplayOptions.FilterDictionary == null)
        return false;
      //---
      bool bFoundOutsideTable = false;
      //---
      foreach (KeyValuePair<string,string> kvp in DisplayOptions.FilterDictionary)
      {
        if (kvp.Key != null && kvp.Key.Contains("Custom fields"))
        {
          string[] KeyPieces = kvp.Key.Split('~');
          string[] ValuePieces = kvp.Value.Split('~');
          if (KeyPieces != null && KeyPieces.Length > 1 &&
              ValuePieces != null && ValuePieces.Length > 2)
          {
            // For example, the value "x~Table.Col~abc" gives column "Table.Col" and filter "abc";
            // index 0 is not used.
            string sColumn = ValuePieces[1];
            string sFilterValue = ValuePieces[2];
            string sDbCustomTable = "";
            string sDbCustomColumn = "";
            SplitTableAndColumn(sColumn, ref sDbCustomTable, ref sDbCustomColumn);
            if (!string.IsNullOrEmpty(sColumn) &&
                !string.IsNullOrEmpty(sDbCustomTable) &&
                !string.IsNullOrEmpty(sDbCustomColumn))
            {
              StripParentheses(ref sDbCustomTable);
              if (string.Compare(this.sDbTable, sDbCustomTable, true) == 0)
              {
                sColumn = BracketedFromFullColumn(sColumn);
                AddDbColumnWhereClause(sFilterValue, sColumn, ref sWhere);
                // The flag is set even when sFilterValue is empty and AddDbColumnWhereClause added
                // nothing.
                bFoundOutsideTable = true;
              }
            }
          }
        }
      }
      //---
      return bFoundOutsideTable;
    }

    /// <summary>
    /// Runs in three passes. First it replaces fixed tokens such as [TODAY] with date literals.
    /// Then it replaces date-time tokens like [TODAY(08:30)] through CheckReplaceRelativeDateTimes.
    /// Finally it replaces [RELATIVEDATE(n)] with today plus n days. The week start comes from the
    /// login and defaults to Monday.
    /// </summary>
    public void CheckReplaceRelativeDates(ref string sSQL)
    {
      DayOfWeek WeekStart = DayOfWeek.Monday;
      if (GlobalVars.UserLogin != null)
        WeekStart = GlobalVars.UserLogin.WeekStart;

      DateTime dtToday = Globals.GetToday();
      DateTime dtTomorrow = Globals.GetTomorrow();
      DateTime dtYesterday = Globals.GetYesterday();
      DateTime dtThisWeek = Globals.ThisWeek(WeekStart);
      DateTime dtLastWeek = Globals.LastWeek(WeekStart);
      DateTime dtNextWeek = Globals.NextWeek(WeekStart);
      DateTime dtThisMonth = Globals.ThisMonth();
      DateTime dtLastMonth = Globals.LastMonth();
      DateTime dtNextMonth = Globals.NextMonth();

      string sDTToday = Globals.BuildSQLQueryDateString(GlobalVars, dtToday, true);
      string sDTTomorrow = Globals.BuildSQLQueryDateString(GlobalVars, dtTomorrow, true);
      string sDTYesterday = Globals.BuildSQLQueryDateString(GlobalVars, dtYesterday, true);
      string sDTThisWeek = Globals.BuildSQLQueryDateString(GlobalVars, dtThisWeek, true);
      string sDTLastWeek = Globals.BuildSQLQueryDateString(GlobalVars, dtLastWeek, true);
      string sDTNextWeek = Globals.BuildSQLQueryDateString(GlobalVars, dtNextWeek, true);
      string sDTThisMonth = Globals.BuildSQLQueryDateString(GlobalVars, dtThisMonth, true);
      string sDTLastMonth = Globals.BuildSQLQueryDateString(GlobalVars, dtLastMonth, true);
      string sDTNextMonth = Globals.BuildSQLQueryDateString(GlobalVars, dtNextMonth, true);

      // Fixed tokens end in "]" right after the name, so they never match the "[TODAY(" forms
      // handled next.
      sSQL = sSQL.Replace("[TODAY]", sDTToday);
      sSQL = sSQL.Replace("[TOMORROW]", sDTTomorrow);
      sSQL = sSQL.Replace("[YESTERDAY]", sDTYesterday);
      sSQL = sSQL.Replace("[THISWEEK]", sDTThisWeek);
      sSQL = sSQL.Replace("[LASTWEEK]", sDTLastWeek);
      // Each week-start and month-start token uses the same value as its plain week or month
      // counterpart.
      sSQL = sSQL.Replace("[THISWEEKSTART]", sDTThisWeek);
      sSQL = sSQL.Replace("[LASTWEEKSTART]", sDTLastWeek);
      sSQL = sSQL.Replace("[NEXTWEEKSTART]", sDTNextWeek);
      sSQL = sSQL.Replace("[THISMONTHSTART]", sDTThisMonth);
      sSQL = sSQL.Replace("[LASTMONTHSTART]", sDTLastMonth);
      sSQL = sSQL.Replace("[NEXTMONTHSTART]", sDTNextMonth);
      CheckReplaceRelativeDateTimes(ref sSQL);

      string sRel = "[RELATIVEDATE(";

      // Each pass replaces every copy of one exact token. The cap of 1000 bounds the loop, and a
      // token missing ")" or "]" stops it.
      for (int i = 0; i < 1000; i++)
      {
        int ip = sSQL.IndexOf(sRel);
        if (ip < 0)
          break;
        int iAfterPrefix = ip + sRel.Length;
        int iCloseParen = sSQL.IndexOf(")", iAfterPrefix);
        int iCloseBracket = sSQL.IndexOf("]", iAfterPrefix);
        if (iCloseParen < 0 || iCloseBracket < 0)
          break;
        // "[RELATIVEDATE(-7)]" gives nDays -7, which becomes the date seven days before today. A
        // fraction is truncated, so "1.9" gives 1.
        int nDays = (int)Globals.StringToDouble(sSQL.Substring(iAfterPrefix, iCloseParen - iAfterPrefix));
        string sToReplace = sSQL.Substring(ip, iCloseBracket - ip + 1);
        DateTime dt = dtToday;
        dt = dt.AddDays(nDays);
        string sDT = Globals.BuildSQLQueryDateString(GlobalVars, dt, true);
        sSQL = sSQL.Replace(sToReplace, sDT);
      }
    }

    /// <summary>
    /// Each tag is handled once. Only the first token found per tag, together with any identical
    /// copies, is replaced.
    /// </summary>
    public void CheckReplaceRelativeDateTimes(ref string sSQL)
    {
      CheckReplaceRelativeDateTimes("[TODAY(", ref sSQL);
      CheckReplaceRelativeDateTimes("[YESTERDAY(", ref sSQL);
      CheckReplaceRelativeDateTimes("[TOMORROW(", ref sSQL);
      CheckReplaceRelativeDateTimes("[THISWEEK(", ref sSQL);
      CheckReplaceRelativeDateTimes("[LASTWEEK(", ref sSQL);
      CheckReplaceRelativeDateTimes("[THISWEEKSTART(", ref sSQL);
      CheckReplaceRelativeDateTimes("[LASTWEEKSTART(", ref sSQL);
      CheckReplaceRelativeDateTimes("[THISMONTH(", ref sSQL);
      CheckReplaceRelativeDateTimes("[LASTMONTH(", ref sSQL);
      CheckReplaceRelativeDateTimes("[NEXTMONTH(", ref sSQL);
      CheckReplaceRelativeDateTimes("[THISMONTHSTART(", ref sSQL);
      CheckReplaceRelativeDateTimes("[LASTMONTHSTART(", ref sSQL);
      CheckReplaceRelativeDateTimes("[NEXTMONTHSTART(", ref sSQL);
     }

    /// <summary>
    /// Parses the time between the tag and ")", pairs it with the date for the tag, and replaces
    /// the token up to the first "]" with a date-time literal. For example, "[TODAY(08:30)]"
    /// becomes today at 08:30:00. Returns the literal, or "" when nothing was replaced.
    /// </summary>
    public string CheckReplaceRelativeDateTimes(string sTag, ref string sSQL)
    {
      int iTagPos = sSQL.IndexOf(sTag);
      if (iTagPos < 0) return "";
      int iAfterPrefix = iTagPos + sTag.Length;
      int iCloseParen = sSQL.IndexOf(")", iAfterPrefix);
      int iCloseBracket = sSQL.IndexOf("]", iAfterPrefix);
      if (iCloseParen < 0 || iCloseBracket < 0) return "";

      string sToReplace = sSQL.Substring(iTagPos, iCloseBracket - iTagPos + 1);
      string sTime = sSQL.Substring(iAfterPrefix, iCloseParen - iAfterPrefix);
      if (string.IsNullOrEmpty(sTime)) return "";
      DateTime dtTime = new DateTime();
      // An unparseable time leaves the token in place.
      if (!Globals.IsValidDate(sTime)) return "";
      dtTime = Globals.StringToDateTime(sTime);

      DateTime dtDate = new DateTime();
      DayOfWeek WeekStart = DayOfWeek.Monday;
      if (GlobalVars.UserLogin != null)
        WeekStart = GlobalVars.UserLogin.WeekStart;
      DateTime dtToday = Globals.GetToday();
      DateTime dtTomorrow = Globals.GetTomorrow();
      DateTime dtYesterday = Globals.GetYesterday();
      DateTime dtThisWeek = Globals.ThisWeek(WeekStart);
      DateTime dtLastWeek = Globals.LastWeek(WeekStart);
      DateTime dtNextWeek = Globals.NextWeek(WeekStart);
      DateTime dtThisMonth = Globals.ThisMonth();
      DateTime dtLastMonth = Globals.LastMonth();
      DateTime dtNextMonth = Globals.NextMonth();

      switch (sTag)
      {
        case "[TODAY(":
          dtDate = dtToday;
          break;
        case "[YESTERDAY(":
          dtDate = dtYesterday;
          break;
        case "[TOMORROW(":
          dtDate = dtTomorrow;
          break;
        case "[THISWEEK(":
          dtDate = dtThisWeek;
          break;
        case "[LASTWEEK(":
          dtDate = dtLastWeek;
          break;
        case "[THISWEEKSTART(":
          dtDate = dtThisWeek;
          break;
        case "[LASTWEEKSTART(":
          dtDate = dtLastWeek;
          break;
        case "[THISMONTH(":
          dtDate = dtThisMonth;
          break;
        case "[LASTMONTH(":
          dtDate = dtLastMonth;
          break;
        case "[NEXTMONTH(":
          dtDate = dtNextMonth;
          break;
        case "[THISMONTHSTART(":
          dtDate = dtThisMonth;
          break;
        case "[LASTMONTHSTART(":
          dtDate = dtLastMonth;
          break;
        case "[NEXTMONTHSTART(":
          dtDate = dtNextMonth;
          break;
      }
      // An unrecognised tag leaves dtDate at its default year-1 value, and this guard then skips
      // the replacement.
      if (dtDate.Year < 1970) return "";

      // Only the hour, minute and second of the parsed time are used; any date part of it is
      // dropped.
      DateTime dt = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, dtTime.Hour, dtTime.Minute, dtTime.Second);
      string sDT = Globals.BuildSQLQueryDateTimeString(GlobalVars, dt, true);
      sSQL = sSQL.Replace(sToReplace, sDT);
      return sDT;
    }

    /// <summary>
    /// Runs a script against this set and returns its output as text. Errors are returned as their
    /// message rather than thrown. A missing script gives "", and a script the user may not use
    /// gives a fixed notice.
    /// </summary>
    public virtual string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
    {
      try
      {
        if (string.IsNullOrEmpty(sScriptId))
          return "";
        ScriptSet ScriptSet = GetScriptSet(sScriptId, false);
        if (ScriptSet == null)
          return "";
        if (!ScriptSet.CheckAvailableToLoggedInUser())
          return "Unavailable to this user";
        // The options are assigned before Run so the script sees the current display options.
        ScriptSet.Options = DisplayOptions;
        return ScriptSet.Run(this);
      }
      catch (Exception ex)
      {
        return ex.Message;
      }
    }

    /// <summary>
    /// Default refusal that names the concrete type in sError; a set that can import data overrides
    /// this.
    /// </summary>
    public virtual bool CanImportDataRow(string[] ImportFieldNames, string[] RowValues, out string sError)
    {
      sError = "This recordset cannot import data: " + this.GetType().ToString();
      return false;
    }
  }
}
