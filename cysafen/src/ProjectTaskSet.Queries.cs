/*
 * Defines the MYTRACE symbol for conditional compilation in this file only, ahead of the
 * ProjectTaskSet query members. Most queries build a WHERE clause by appending fragments joined
 * with AND, escape quoted values with EscapeSqlValue, set the result on SelectCommand and
 * DataAdapter, call Fill and return the row count of the ProjectTasks table. Aggregates such as
 * MIN, MAX and SUM run on a separate BaseDataSet through ExecuteSqlWithResult, so they leave this
 * set's loaded rows alone. Several methods load rows first, then reopen each task by GUID through
 * GetProjectTaskSet to read per-task values or to update it. User and group filters come from
 * BuildUserQueryString and BuildThisUserQueryString, which read the global user set.
 */
#define MYTRACE
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
namespace cysafen
{
	/// <summary>
	/// ProjectTaskSet
	/// 
	/// GUID key exists in parent class, BaseDataSet.
	/// 
	/// </summary>
	public partial class ProjectTaskSet : BaseDataSet
	{
		#region Member Variables
		
		#endregion
		#region Initialization
		/// <summary>
		/// Lets base-class code create a new set of this same type that shares this set's
		/// GlobalVars.
		/// </summary>
		protected override BaseDataSet CreateInstance()
		{
			return new ProjectTaskSet(GlobalVars);
		}
		/// <summary>
		/// Names the columns that the base class checks for reserved keywords.
		/// </summary>
		protected override List<string> GetReservedKeywordCheckFields()
		{
			return new List<string> { "Name", "ID" };
		}
		/// <summary>
		/// Runs the base row setup first, then fills this table's defaults. Numeric columns are
		/// given as strings and converted by the DataRow column types.
		/// </summary>
		public override void InitRowEnd(ref DataRow NewRow)
		{
			base.InitRowEnd(ref NewRow);

			// Date columns start as DBNull. These are the rows that the "StartDate IS NULL"
			// branches in QueryByValues and QueryCalculateLatestFromFinishTasksWithNoStart match.
			NewRow["StartDate"] = System.DBNull.Value;
			NewRow["FinishDate"] = System.DBNull.Value;
			NewRow["DueDate"] = System.DBNull.Value;
			NewRow["CompletedDate"] = System.DBNull.Value;
			NewRow["StartDate"] = System.DBNull.Value;

			// QuerySumDuration divides Duration by 3600 to get hours, so Duration is in seconds
			// and this default is 28800 / 3600 = 8 hours. RemainingDuration starts at 0, so a new
			// row fails the bMustHaveDuration filter until its remaining duration is set.
			NewRow["Duration"] = "28800".ToString();
			NewRow["RemainingDuration"] = "0";
			NewRow["ActualWork"] = "0";
			NewRow["CalendarDuration"] = "0";

			NewRow["CalcStartDate"] = "0";
			NewRow["CalcFinishDate"] = "0";
			NewRow["CalcDueDate"] = "0";
			// MSTaskID 0 never matches QueryByMsTask(int, ...), because that method returns early
			// for any UID <= 0.
			NewRow["MSTaskID"] = "0";
			NewRow["YTDActual"] = "0";
			NewRow["Completed"] = "0";
			NewRow["PercentComplete"] = "0";
			// Billable and QuickTask default to 1. Every other numeric column here defaults to 0.
			NewRow["Billable"] = "1";
			NewRow["QuickTask"] = "1";
			NewRow["CostSalary"] = "0";
			NewRow["CostClient"] = "0";
			NewRow["CostSalaryActual"] = "0";
			NewRow["CostClientActual"] = "0";
			NewRow["CostSalaryRemain"] = "0";
			NewRow["CostClientRemain"] = "0";
			NewRow["QuotedDuration"] = "0";
			NewRow["QuotedCost"] = "0";
			NewRow["MaterialCost"] = "0";
			NewRow["ActualMaterialCost"] = "0";
			NewRow["RemainMaterialCost"] = "0";
			NewRow["ClientRate"] = "0";
			NewRow["SalaryRate"] = "0";
			NewRow["TaskPercWarn"] = "0";
			NewRow["TaskPercError"] = "0";
			NewRow["PayType"] = "0";
			NewRow["Color"] = "0";
			NewRow["Qty"] = "0";
			NewRow["QtyBuilt"] = "0";
			NewRow["UnitDuration"] = "0";
			NewRow["Order"] = "0";
		}
		#endregion
		#region Update
		/// <summary>
		/// Saves through the base class first. The modifier ID and the hours and percent snapshots
		/// are recorded after that save, and then the percent-exceeded email check runs with them.
		/// </summary>
		public override void Update()
		{
			base.Update();

			// Falls back to an empty user ID when no user is logged in.
			sModifiedByUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";
			// These snapshots hold the saved values, for comparison on the next update.
			dActualHoursAfterLastUpdate = GetActualWork();
			nPercentCompleteAfterLastUpdate = GetPercentComplete();
			CheckSendPercentExceededEmailInThread();
		}
		#endregion

		#region Filling
		/// <summary>
		/// Caches the global user and project sets in this set's UserSet and ProjectSet fields.
		/// </summary>
		private void FillRecordsets()
		{
			UserSet = GetGlobalUserSet();
			ProjectSet = GetGlobalProjectSet();
		}
		#endregion
		#region Queries
		/// <summary>
		/// Doubles each single quote so the value stays inside a '...' SQL literal. For example,
		/// O'Brien becomes O''Brien. A null value becomes an empty string.
		/// </summary>
		private static string EscapeSqlValue(string sValue)
		{
			return sValue == null ? "" : sValue.Replace("'", "''");
		}

		/// <summary>
		/// Leave Subproject ID empty to get all Project Tasks in the Project.
		/// </summary>
		/// <param name="sName"></param>
		/// <param name="sProjectId"></param>
		/// <param name="sSubprojectId"></param>
		/// <returns></returns>
		public int QueryByName(
			string sName,
			string sProjectId,
			string sSubprojectId = "")
		{
			// No wildcards are added, so LIKE acts as an exact match unless the caller includes %
			// or _. sName must not be null, because it is escaped with Replace directly.
			var sWhereClause = "";
			sWhereClause += "Name LIKE '" + sName.Replace("'", "''") + "'";
			if (!string.IsNullOrEmpty(sProjectId))
				sWhereClause += " AND ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			if (!string.IsNullOrEmpty(sSubprojectId))
				sWhereClause += " AND SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";
			SelectCommand = new OleDbCommand("SELECT * FROM ProjectTasks WHERE " + sWhereClause, Connection);
			DataAdapter.SelectCommand = SelectCommand;

			// The count comes from the ProjectTasks table after Fill. It is 0 when that table is
			// absent.
			Fill();

			var nCount = 0;
			var Table = Tables["ProjectTasks"];
			if (Table != null)
				nCount = Table.Rows.Count;

			return nCount;
		}

		/// <summary>
		/// Leave Subproject ID empty to get all Project Tasks in the Project.
		/// </summary>
		/// <param name="sName"></param>
		/// <param name="sProjectId"></param>
		/// <param name="sSubprojectId"></param>
		/// <returns></returns>
		public int QueryByNameOrId(
			string sName,
			string sProjectId,
			string sSubprojectId)
		{
			var sWhereClause = "";
			// The parentheses keep the Name-or-ID OR from binding with the project and subproject
			// AND filters that follow. The same pattern is tested against both Name and ID.
			sWhereClause += "(Name LIKE '" + sName.Replace("'", "''") + "'";
			sWhereClause += "OR ID LIKE '" + sName.Replace("'", "''") + "')";
			if (!string.IsNullOrEmpty(sProjectId))
				sWhereClause += " AND ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			if (!string.IsNullOrEmpty(sSubprojectId))
				sWhereClause += " AND SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";
			// Results are ordered by ID, then by SubsystemID.
			SelectCommand = new OleDbCommand("SELECT * FROM ProjectTasks WHERE " + sWhereClause + " ORDER BY ID, SubsystemID", Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();

			var nCount = 0;
			var Table = Tables["ProjectTasks"];
			if (Table != null)
				nCount = Table.Rows.Count;

			return nCount;
		}

		/// <summary>
		/// Specify either Project ID or Subproject ID. If neither is specified,
		/// will return EVERY project task assigned to the user.
		/// </summary>
		/// <param name="sUserId"></param>
		/// <param name="sProjectId"></param>
		/// <param name="sSubprojectId"></param>
		/// orderTasksBy
		/// <returns></returns>
		public int QueryByValues(
			string sUserId,
			string sProjectId,
			string sSubprojectId,
			DateTime FirstStartDate,
			DateTime LastStartDate,
			bool bMustNotBeCompleted,
			bool bMustHaveDuration,
			string sOrderTasksBy = "",
			bool bThisUserOnly = false)
		{
			var sWhereString = "";
            string sFromClause;
            string sQuery;

            // Owner or Assigned to.
            if (sUserId != null && sUserId.Length > 0)
			{
				// Each filter adds " AND " only when the clause already has text, so any mix of
				// empty arguments still gives valid joins.
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				var sUserQueryString = "";
				// With bThisUserOnly, only tasks the user owns or is listed on match. Otherwise
				// BuildUserQueryString also adds group membership and unassigned tasks.
				if (bThisUserOnly)
					sUserQueryString = BuildThisUserQueryString(sUserId);
				else
					sUserQueryString = BuildUserQueryString(sUserId);

				sWhereString += sUserQueryString;
			}

			if (sProjectId != null && sProjectId.Length > 0)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				sWhereString += "ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			}

			if (sSubprojectId != null && sSubprojectId.Length > 0)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				sWhereString += "SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";
			}

			// A year of 1970 or earlier means "no bound", so a default DateTime (year 1) skips the
			// filter. Tasks with a null StartDate pass both bounds. For example, with a first
			// start of 1 Jan and a last start of 1 Feb, start dates in [1 Jan, 1 Feb) match, and
			// so do null ones.
			if (FirstStartDate.Year > 1970)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				// This uses the date-and-time string, unlike QueryIntersectingStartFinish and
				// QueryByDates, which use date-only strings.
				var DateTimeString = Globals.BuildSQLQueryDateTimeString(GlobalVars, FirstStartDate);
				var sQueryString = "((ProjectTasks.StartDate >= "+ DateTimeString + ") OR " +
					"(ProjectTasks.StartDate IS NULL))";
				sWhereString += sQueryString;
			}

			if (LastStartDate.Year > 1970)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				string DateTimeString = Globals.BuildSQLQueryDateTimeString(GlobalVars, LastStartDate);
				var sQueryString = "((ProjectTasks.StartDate < " + DateTimeString + ") OR " +
					"(ProjectTasks.StartDate IS NULL))";
				sWhereString += sQueryString;
			}

			if (bMustNotBeCompleted)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				// Completed is stored as 0 or 1, so 0 selects open tasks.
				sWhereString += "Completed = 0";
			}

			if (bMustHaveDuration)
			{
				if (!string.IsNullOrEmpty(sWhereString)) sWhereString += " AND ";
				// Both the planned and the remaining duration must be positive. A task with work
				// planned but none remaining is excluded.
				sWhereString += "Duration > 0 AND RemainingDuration > 0";
			}

			// BuildInactiveFromClause supplies the FROM clause, and its paired where fragment is
			// appended last. The two belong together, and the WHERE keyword below is written
			// without a check.
			sFromClause = BuildInactiveFromClause();
			if (!string.IsNullOrEmpty(sWhereString)) sWhereString += " AND ";
			sWhereString += GetInactiveWhereString();

			if (string.IsNullOrEmpty(sOrderTasksBy))
				sOrderTasksBy = "ProjectTasks.StartDate, ProjectTasks.Name";
			// sOrderTasksBy goes into the SQL as written, so callers pass column names, not user
			// input.
			sQuery = "SELECT * " + sFromClause + " WHERE " + sWhereString + " ORDER BY " + sOrderTasksBy;
			SelectCommand = new OleDbCommand(sQuery, Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();

			var nCount = 0;
			var Table = Tables["ProjectTasks"];
			if (Table != null)
				nCount = Table.Rows.Count;

			return nCount;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sProjectId"></param>
		/// <param name="SubprojectIds"></param>
		/// <returns>The number of tasks returned.</returns>
		public int QueryByValues(
			string sProjectId,
			List<string> SubprojectIds)
		{
			// This overload filters by project and by any number of subprojects. Empty filters are
			// dropped.
			var sWhereString = "";
			if (!string.IsNullOrEmpty(sProjectId))
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND\r\n    ";
				sWhereString += "ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			}
			// SubprojectIds must not be null. An empty list means every subproject in the project.
			if (SubprojectIds.Count > 0)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND\r\n    ";
				// The subprojects are ORed inside parentheses, so the project filter still applies
				// to all of them. For example, project P with subprojects [A, B] gives ProjectID =
				// 'P' AND (SubsystemID = 'A' OR SubsystemID = 'B').
				sWhereString += "(";

				var nSubprojectsCount = SubprojectIds.Count;
				for (var nRowPos = 0; nRowPos < nSubprojectsCount; nRowPos++)
				{
					var sSubprojectId = SubprojectIds[nRowPos];
					if (nRowPos != 0)
						sWhereString += " OR\r\n    ";
					sWhereString += "SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";
				}

				sWhereString += ")";
			}
			// With no project and no subprojects, no WHERE is written and every task is loaded.
			if (!string.IsNullOrEmpty(sWhereString))
				sWhereString = "WHERE " + sWhereString;

			// Order and Name are bracketed so the database reads them as column names, not
			// keywords.
			SelectCommand = new OleDbCommand("SELECT * FROM ProjectTasks " + sWhereString + " ORDER BY [Order], [Name]", Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();

			var nCount = 0;
			var Table = Tables["ProjectTasks"];
			if (Table != null)
				nCount = Table.Rows.Count;

			return nCount;
		}

		public void QueryEarliestStart(
			string sProjectId,
			string sSubprojectId,
			out bool bHasValue,
			out DateTime Date)
		{
			// The outputs start as "no value", with a default date, until a valid result comes
			// back.
			bHasValue = false;
			Date = new DateTime();

			var sSubprojectIdClause = "";
			if (!string.IsNullOrEmpty(sSubprojectId))
				sSubprojectIdClause = " AND ProjectTasks.SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";

			//No longer need to filter out null start date, just use MIN.
			var SearchDate = new DateTime(2000, 1, 1);
            string sSql = "select MIN(ProjectTasks.StartDate) AS RETURN_VALUE FROM ProjectTasks " +
				"WHERE ProjectTasks.ProjectID = '" + EscapeSqlValue(sProjectId) + "'" + sSubprojectIdClause + " AND " +
				"ProjectTasks.StartDate > " + 
				Globals.BuildSQLQueryDateString(GlobalVars, SearchDate);
			var Set = new BaseDataSet(GlobalVars);
			// This runs on its own BaseDataSet, so the rows loaded in this set are not replaced.
			var ReturnValue = Set.ExecuteSqlWithResult(sSql);

			// bHasValue is set only when the returned text is a valid date. With no matching rows,
			// MIN gives no date and the outputs keep their defaults.
			if (Globals.IsValidDate(ReturnValue))
			{
				bHasValue = true;
				Date = Globals.StringToDateTime(ReturnValue);
			}
		}
		/// <summary>
		/// Mirrors QueryEarliestStart, but takes MAX of FinishDate after 1 Jan 2000, for a project
		/// and an optional subproject.
		/// </summary>
		public void QueryLatestFinish(
			string sProjectId, 
			string sSubprojectId, 
			out bool bHasValue, 
			out DateTime Date)
		{
			bHasValue = false;
			Date = new DateTime();

			var sSubprojectIdClause = "";
			if (!string.IsNullOrEmpty(sSubprojectId))
				sSubprojectIdClause = " AND ProjectTasks.SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";

			//No longer need to filter out null finish date, just use MAX.
			var SearchDate = new DateTime(2000, 1, 1);
            var sSql = "select MAX(ProjectTasks.FinishDate) AS RETURN_VALUE FROM " + 
				"ProjectTasks WHERE ProjectTasks.ProjectID = '" + EscapeSqlValue(sProjectId) + "'" + 
				sSubprojectIdClause + " AND " +
				"ProjectTasks.FinishDate > " + 
				Globals.BuildSQLQueryDateString(GlobalVars, SearchDate);
			var Set = new BaseDataSet(GlobalVars);
			var ReturnValue = Set.ExecuteSqlWithResult(sSql);

            if (Globals.IsValidDate(ReturnValue))
            {
                bHasValue = true;
                Date = Globals.StringToDateTime(ReturnValue);
            }
        }
		/// <summary>
		/// Takes the latest finish date across all projects. There is no bHasValue, so when nothing
		/// is found Date stays a default DateTime with year 1.
		/// </summary>
		public void QueryLatestFinish(
			out DateTime Date)
		{
			Date = new DateTime();

			//No longer need to filter out null finish date, just use MAX.
			var SearchDate = new DateTime(2000, 1, 1);
			var sSql = "select MAX(ProjectTasks.FinishDate) AS RETURN_VALUE FROM " +
				"ProjectTasks WHERE " +
				"ProjectTasks.FinishDate > " +
				Globals.BuildSQLQueryDateString(GlobalVars, SearchDate);
			var Set = new BaseDataSet(GlobalVars);
			var ReturnValue = Set.ExecuteSqlWithResult(sSql);

			if(Globals.IsValidDate(ReturnValue))
				Date = Globals.StringToDateTime(ReturnValue);
		}


		/// <summary>
		/// Queries the tasks in the database and takes the latest finish
		/// date that doesn't have a manual start date.
		/// </summary>
		/// <param name="sProjectId">The project to calculate.</param>
		/// <param name="sSubprojectId">The subproject to calculate, or empty to calculate the entire project.</param>
		/// <param name="bHasValue">Whether we found a valid latest finish date.</param>
		/// <param name="LatestFinishDate">The latest finish date found.</param>
		/// <returns>The number of tasks.</returns>
		public int QueryCalculateLatestFromFinishTasksWithNoStart(
			string sProjectId,
			string sSubprojectId,
			out bool bHasValue,
			out DateTime LatestFinishDate)
		{
			// Counts a task as having no manual start when its StartDate is null or before 1 Jan
			// 2000.
			bHasValue = false;
			LatestFinishDate = new DateTime();

			var sWhereString = "";
			var MinDate = new DateTime(2000, 1, 1);
			sWhereString += "(ProjectTasks.StartDate IS NULL OR ProjectTasks.StartDate < " +
				Globals.BuildSQLQueryDateString(GlobalVars, MinDate) + ")";

			sWhereString += " AND ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			if(!string.IsNullOrEmpty(sSubprojectId))
				sWhereString += " AND ProjectTasks.SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";
			SelectCommand = new OleDbCommand("SELECT * FROM ProjectTasks WHERE " + sWhereString, Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();

            // The table is read by sDbTable here, not by the literal "ProjectTasks".
            var Table = Tables[sDbTable];
			if (Table == null || Table.Rows.Count == 0)
				return 0;
			// The return value is the number of rows matched, not the number of tasks that load
			// through GetProjectTaskSet.
			var nCount = Table.Rows.Count;

			foreach (DataRow Row in Table.Rows)
			{
				string sGuid = Row["GUID"].ToString();
				// Each row is reopened by GUID so the finish date comes from GetFinishDate, not
				// from the raw column. Rows whose set cannot be loaded are skipped.
				ProjectTaskSet TaskSet = GetProjectTaskSet(sGuid);
				if (TaskSet != null)
				{
					// bHasValue becomes true once any task loads, even if its finish date does not
					// raise the maximum.
					bHasValue = true;
					string sDummy = TaskSet.GetName();
					DateTime FinishDate = TaskSet.GetFinishDate();
					// LatestFinishDate starts at the default DateTime, so the first real finish
					// date replaces it.
					if (FinishDate > LatestFinishDate)
						LatestFinishDate = FinishDate;
				}
			}

			return nCount;
		}
		/// <summary>
		/// Queries the tasks in the database and takes latest finish date
		/// that has a manual start date.
		/// 
		/// Do not use this until we have found a way to remove dependency
		/// and scheduling tracks to clearly mark tasks that don't have
		/// manually set start/finishes as different.
		/// </summary>
		/// <param name="sProjectId"></param>
		/// <param name="sSubprojectId"></param>
		/// <returns></returns>
		public int QueryCalculateLatestFromFinishTasksWithStart(
			string sProjectId,
			string sSubprojectId,
			out bool bHasValue,
			out DateTime LatestFinishDate)
		{
			// This is the complement of QueryCalculateLatestFromFinishTasksWithNoStart. Only tasks
			// whose StartDate is set and after 1 Jan 2000 are selected. The loop and the return
			// value work the same way.
			bHasValue = false;
			LatestFinishDate = new DateTime();

			var sWhereString = "";
			var MinDate = new DateTime(2000, 1, 1);
			//Only tasks with a start date GREATER than 1/1/2000
			//should be considered, to filter out date errors.
			sWhereString += "(ProjectTasks.StartDate IS NOT NULL AND ProjectTasks.StartDate > " +
				Globals.BuildSQLQueryDateString(GlobalVars, MinDate) + ")";

			sWhereString += " AND ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			if (!string.IsNullOrEmpty(sSubprojectId))
				sWhereString += " AND ProjectTasks.SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";
			SelectCommand = new OleDbCommand("SELECT * FROM ProjectTasks WHERE " + sWhereString, Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();

			var Table = Tables[sDbTable];
			if (Table == null || Table.Rows.Count == 0)
				return 0;
			var nCount = Table.Rows.Count;

			foreach (DataRow Row in Table.Rows)
			{
				string sGuid = Row["GUID"].ToString();
				ProjectTaskSet TaskSet = GetProjectTaskSet(sGuid);
				if (TaskSet != null)
				{
					bHasValue = true;
					string sDummy = TaskSet.GetName();
					DateTime FinishDate = TaskSet.GetFinishDate();
					if (FinishDate > LatestFinishDate)
						LatestFinishDate = FinishDate;
				}
			}

			return nCount;
		}
		/// <summary>
		/// Like QueryByValues for user, project, subproject, duration, ordering and the inactive
		/// filter, but it picks tasks whose dates overlap StartDate to EndDate.
		/// </summary>
		public int QueryIntersectingStartFinish(
			string sUserId,
			string sProjectId,
			string sSubprojectId,
			DateTime StartDate,
			DateTime EndDate,
			bool bIncludedCompletedTasks,
			bool bMustHaveDuration,
			string sOrderTasksBy = "",
			bool bThisUserOnly = false)
		{
			var sWhereString = "";

			// Owner or Assigned to.
			if (sUserId != null && sUserId.Length > 0)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				var sUserQueryString = "";
				if (bThisUserOnly)
					sUserQueryString = BuildThisUserQueryString(sUserId);
				else
					sUserQueryString = BuildUserQueryString(sUserId);

				sWhereString += sUserQueryString;
			}

			if (sProjectId != null && sProjectId.Length > 0)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				sWhereString += "ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			}

			if (sSubprojectId != null && sSubprojectId.Length > 0)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				sWhereString += "SubsystemID = '" + EscapeSqlValue(sSubprojectId) + "'";
			}

			// A task matches when its start is in the range, its finish is in the range, or it
			// covers the whole range. For a range of 1 to 31 Mar, 20 Feb–5 Mar matches by finish,
			// 10 Mar–10 Apr by start, and 1 Feb–30 Apr by spanning. Tasks with both dates null
			// satisfy none of the three.
			var sStartBetween = "";
			var sFinishBetween = "";
			var sTaskSpansTimePeriod = "";
			sStartBetween += "(ProjectTasks.StartDate  >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate) + ") AND ";
			sStartBetween += "(ProjectTasks.StartDate  <= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate) + ")";
			sFinishBetween += "(ProjectTasks.FinishDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate) + ") AND ";
			sFinishBetween += "(ProjectTasks.FinishDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate) + ")";
			sTaskSpansTimePeriod += "(ProjectTasks.StartDate  <= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate) + ") AND ";
			sTaskSpansTimePeriod += "(ProjectTasks.FinishDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate) + ")";
			if (!string.IsNullOrEmpty(sWhereString)) sWhereString += " AND ";
			// The double parentheses keep the three OR cases together as one AND term.
			sWhereString += "((" + sStartBetween + ") OR (" + sFinishBetween + ") OR (" + sTaskSpansTimePeriod + "))";

			// The flag is the reverse of bMustNotBeCompleted in QueryByValues: false excludes
			// completed tasks.
			if (bIncludedCompletedTasks == false)
			{
				if (sWhereString != null && sWhereString.Length > 0) sWhereString += " AND ";
				sWhereString += "Completed = 0";
			}

			if (bMustHaveDuration)
			{
				if (!string.IsNullOrEmpty(sWhereString)) sWhereString += " AND ";
				sWhereString += "Duration > 0 AND RemainingDuration > 0";
			}

			var sFromClause = BuildInactiveFromClause();
			if (!string.IsNullOrEmpty(sWhereString)) sWhereString += " AND ";
			sWhereString += GetInactiveWhereString();

			if (string.IsNullOrEmpty(sOrderTasksBy))
				sOrderTasksBy = "ProjectTasks.StartDate, ProjectTasks.Name";

			var sQuery = "SELECT * " + sFromClause + " WHERE " + sWhereString + " ORDER BY " + sOrderTasksBy;
			SelectCommand = new OleDbCommand(sQuery, Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();
			
			var nCount = 0;
			var Table = Tables["ProjectTasks"];
			if (Table != null)
				nCount = Table.Rows.Count;

			return nCount;
		}
		/// <summary>
		/// Sums CostClient over every task in the project, on a separate BaseDataSet. bHasValue is
		/// set only when the result text is non-empty.
		/// </summary>
		public void QuerySumCostClient(
			string sProjectId,
			out bool bHasValue,
			out double dCostClient)
		{
			bHasValue = false;
			dCostClient = 0;

			var sSqlQuery = "select SUM(ProjectTasks.CostClient) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectTasks.ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			var Set = new BaseDataSet(GlobalVars);
			var sReturnValue = Set.ExecuteSqlWithResult(sSqlQuery);
			if (!string.IsNullOrEmpty(sReturnValue))
			{
				bHasValue = true;
				dCostClient = Globals.StringToDouble(sReturnValue);
			}
		}
		public void QuerySumDuration(
			string sProjectId,
			out bool bHasValue,
			out double dDurationHours)
		{
			bHasValue = false;
			dDurationHours = 0;

			// Duration is stored in seconds, so dividing the sum by 3600 gives hours.
			var sSqlQuery = "select (SUM(ProjectTasks.Duration) / 3600) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectTasks.ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			var Set = new BaseDataSet(GlobalVars);
			var sReturnValue = Set.ExecuteSqlWithResult(sSqlQuery);
			if (!string.IsNullOrEmpty(sReturnValue))
			{
				bHasValue = true;
				dDurationHours = Globals.StringToDouble(sReturnValue);
			}
		}
		/// <summary>
		/// Reloads every task in the project into this set, then opens and saves each one on its
		/// own. Update's per-task steps (modifier ID, snapshots, email check) run for each task. An
		/// empty project ID returns before any query.
		/// </summary>
		public void QueryUpdateBillable(
			string sProjectId,
			bool bBillable)
		{
			if(string.IsNullOrEmpty(sProjectId))
				return;

			//Use an empty subproject ID - update all tasks in the project.
			QueryByValues(sProjectId, new List<string>());

			DataTable Table = Tables[sDbTable];
			if (Table == null || Table.Rows == null || Table.Rows.Count == 0)
				return;

			foreach (DataRow Row in Table.Rows)
			{
				string sGuid = Row["GUID"].ToString();
				ProjectTaskSet TaskSet = GetProjectTaskSet(sGuid, false);
				// Only a set holding exactly one record is changed and saved.
				if (TaskSet != null && TaskSet.HasOneRecord())
				{
					TaskSet.SetBillableUpdate(bBillable);
					TaskSet.Update();
				}
			}
		}

		public int QueryModifiedAfter(
			DateTime Date,
			string sProjectId)
		{
			var sWhereClause = "";
			// The comparison is strict, so rows modified exactly at Date are left out. The project
			// filter is optional.
			sWhereClause += "Modified > " + Globals.BuildSQLQueryDateTimeString(GlobalVars, Date);
			if (sProjectId != null && sProjectId.Length > 0)
			{
				sWhereClause += " AND ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			}
			SelectCommand = new OleDbCommand("SELECT * FROM ProjectTasks WHERE " + sWhereClause, Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();

			var nCount = 0;
			var Table = Tables["ProjectTasks"];
			if (Table != null)
				nCount = Table.Rows.Count;

			return nCount;
		}


		/// <summary>
		/// The start is the earliest GetCalculatedStartTime and the finish is the latest
		/// GetFinishDate across the project's tasks. Both outputs stay default when there are no
		/// tasks.
		/// </summary>
		public void QueryCalculateStartFinish(
			string sProjectId,
			out DateTime StartDate,
			out DateTime FinishDate)
		{
			StartDate = new DateTime();
			FinishDate = new DateTime();
			
			// The rows are loaded into a new set, so this set's current rows are not replaced.
			var Set = new ProjectTaskSet(GlobalVars);
			Set.QueryByValues(sProjectId, new List<string>());

			DataTable Table = Set.Tables[Set.sDbTable];
			if (Table == null)
				return;
			if (Table.Rows == null)
				return;
			if (Table.Rows.Count == 0)
				return;

			foreach (DataRow Row in Table.Rows)
			{
				string sGuid = Row["GUID"].ToString();
				ProjectTaskSet TaskSet = GetProjectTaskSet(sGuid, false);
				if (TaskSet != null)
				{
					var CurStartDate = TaskSet.GetCalculatedStartTime();
					var CurEndDate = TaskSet.GetFinishDate();
					// An output with a year before 1970 is still unset, so the first task seeds
					// both outputs. For example, tasks 1–10 Mar and 20 Feb–5 Mar give 20 Feb and
					// 10 Mar.
					if (CurStartDate < StartDate || StartDate.Year < 1970)
						StartDate = CurStartDate;
					if (CurEndDate > FinishDate || FinishDate.Year < 1970)
						FinishDate = CurEndDate;
				}
			}
		}

		/// <summary>
		/// Looks up by MS task GUID first and falls back to the integer UID only when the GUID
		/// gives no single match. It returns "" when both fail.
		/// </summary>
		public string QueryByMsTask(
			string sMsTaskGuid, 
			int iMsTaskUID,
			string sProjectId)
		{
			var sGuid = QueryByMsTask(sMsTaskGuid, sProjectId);
			if (sGuid == null || sGuid.Length == 0)
				sGuid = QueryByMsTask(iMsTaskUID, sProjectId);
			return sGuid;
		}

		/// <summary>
		/// Queries Projects only, not Subprojects.
		/// </summary>
		/// <param name="sMsTaskGuid">The GUID uniquely identifying the MS Task.</param>
		/// <param name="sProjectId">Optional - the project it belongs to.</param>
		/// <returns></returns>
		public string QueryByMsTask(
			string sMsTaskGuid,
			string sProjectId)
		{
			// An empty GUID returns "" without querying.
			if(sMsTaskGuid == null || sMsTaskGuid.Length == 0)
				return "";

			var sWhereString = "";
			sWhereString += "MSTaskGuid = '" + EscapeSqlValue(sMsTaskGuid) + "'";
			if (sProjectId != null && sProjectId.Length > 0)
			{
				sWhereString += "AND ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			}
			SelectCommand = new OleDbCommand("SELECT * FROM ProjectTasks WHERE " + sWhereString, Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();

			var nCount = 0;
			var Table = Tables["ProjectTasks"];
			if (Table != null)
				nCount = Table.Rows.Count;

			// Only exactly one match returns a GUID, read from the current record. Zero or several
			// matches return "".
			if (nCount == 1)
				return GetValue("GUID");
			return "";
		}
		/// <summary>
		/// Queries Projects only, not Subprojects.
		/// </summary>
		/// <param name="iMsTaskUID">The Guid uniquely identifying the Ms Task.</param>
		/// <param name="sProjectId">Optional - the project it belongs to.</param>
		/// <returns></returns>
		public string QueryByMsTask(
			int iMsTaskUID,
			string sProjectId)
		{
			// A UID of 0 or less returns "" without querying.
			if (iMsTaskUID <= 0)
				return "";

			var sWhereString = "";
			// The UID is an int, so it is concatenated without quotes.
			sWhereString += "MSTaskID = " + iMsTaskUID;
			if (sProjectId != null && sProjectId.Length > 0)
			{
				sWhereString += " AND ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			}
			SelectCommand = new OleDbCommand("SELECT * FROM ProjectTasks WHERE " + sWhereString, Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();

			var nCount = 0;
			var Table = Tables["ProjectTasks"];
			if (Table != null)
				nCount = Table.Rows.Count;

			if(nCount == 1)
				return GetValue("GUID");
			return "";
		}

		#region QueryByDates
		/// <summary>
		/// sDbDateColumn goes into the SQL as written. The bounds form a half-open range [start,
		/// end), and a year of 1970 or earlier skips a bound. Unlike QueryByValues, rows with a
		/// null date fail any bound that is set.
		/// </summary>
		public List<ProjectTaskSet> QueryByDates(string sDbDateColumn, DateTime DateRangeStart, DateTime DateRangeEnd)
		{
			var aSets = new List<ProjectTaskSet>();

			var sWhereClause = "";
			if (DateRangeStart.Year > 1970)
			{
				if (!string.IsNullOrEmpty(sWhereClause))
					sWhereClause += " AND ";

				var sStartDate = Globals.BuildSQLQueryDateString(GlobalVars, DateRangeStart);
				var sQueryString = "(" + sDbDateColumn + " >= " + sStartDate + ")";
				sWhereClause += sQueryString;
			}

			if (DateRangeEnd.Year > 1970)
			{
				if (!string.IsNullOrEmpty(sWhereClause))
					sWhereClause += " AND ";

				var sEndDate = Globals.BuildSQLQueryDateString(GlobalVars, DateRangeEnd);
				var sQueryString = "(" + sDbDateColumn + " < " + sEndDate + ")";
				sWhereClause += sQueryString;
			}

			if (!string.IsNullOrEmpty(sWhereClause))
				sWhereClause += " AND ";
			// Completed tasks are always excluded, whatever the dates are.
			sWhereClause += "Completed = 0";

			// The query runs on a new set, so this set's loaded rows stay as they were.
			var TaskSet = new ProjectTaskSet(GlobalVars);
			var sFromClause = TaskSet.BuildInactiveFromClause();
			if (!string.IsNullOrEmpty(sWhereClause))
				sWhereClause += " AND ";
			sWhereClause += TaskSet.GetInactiveWhereString();

			var sOrderByFields = "ProjectTasks.StartDate, ProjectTasks.Name";
			TaskSet.SelectCommand = new OleDbCommand("SELECT * " + sFromClause + " WHERE " + sWhereClause + " ORDER BY " + sOrderByFields, TaskSet.Connection);
			TaskSet.DataAdapter.SelectCommand = TaskSet.SelectCommand;

			TaskSet.Fill();
			var Table = TaskSet.Tables[TaskSet.sDbTable];
			if (Table == null)
				return aSets;

			if (Table.Rows == null)
				return aSets;
			if (Table.Rows.Count == 0)
				return aSets;

			foreach (DataRow Row in Table.Rows)
			{
				string sGuid = Row["GUID"].ToString();
				ProjectTaskSet CurTaskSet = GetProjectTaskSet(sGuid, false);
				if (CurTaskSet != null)
				{
					// IndexOf keeps any task set equal to one already in the list from being added
					// twice.
					if(aSets.IndexOf(CurTaskSet) < 0)
						aSets.Add(CurTaskSet);
				}
			}

			return aSets;
		}
		#endregion

		/// <summary>
		/// Returns parallel lists, so UserIds[i] goes with Hours[i]. Both lists are empty, not
		/// null, when nothing matches.
		/// </summary>
		public void QueryUserHours(
			string sProjectTaskId,
			out List<string> UserIds,
			out List<double> Hours)
		{
			UserIds = new List<string>();
			Hours = new List<double>();

			// Outside Access, each duration is cast to BIGINT so the sum is taken in 64 bits.
			// Access gets a plain SUM. Dividing by 3600.0 gives fractional hours.
			var sTotal = "SUM(CAST(Tasks.Duration AS BIGINT))";
			if (GlobalVars != null && GlobalVars.bMsAccess)
				sTotal = "SUM(Tasks.Duration)";
			// GROUP BY UserID gives one row per user with that user's total.
			var sQuery = "SELECT " + sTotal + " / 3600.0 AS Hours,\r\n" +
							"                            Tasks.UserID AS UserID\r\n" +
							"                        FROM\r\n" +
							"                            Tasks\r\n" +
							"                        WHERE\r\n" +
							"                            Tasks.ProjectTaskID = '" + EscapeSqlValue(sProjectTaskId) + "'\r\n" +
							"                        GROUP BY\r\n" +
							"                            Tasks.UserID";

			var Set = new ProjectTaskSet(GlobalVars);
			Set.QuerySql(sQuery);

			DataTable Table = Set.Tables[Set.sDbTable];
			if (Table == null)
				return;
			if (Table.Rows == null)
				return;
			if (Table.Rows.Count == 0)
				return;

			foreach (DataRow Row in Table.Rows)
			{
				string sUserId = Row["UserID"].ToString();
				double dHours = Globals.StringToDouble(Row["Hours"].ToString());
				UserIds.Add(sUserId);
				Hours.Add(dHours);
			}
		}

		/// <summary>
		/// Owner or Assigned To (UserIDs or GroupIDs list)
		/// </summary>
		/// <param name="sUserId"></param>
		/// <returns></returns>
		public string BuildUserQueryString(string sUserId)
		{
			return BuildUserQueryString(sUserId, true);
		}
		/// <summary>
		/// Owner or Assigned To (UserIDs or GroupIDs list)
		/// </summary>
		/// <param name="sUserId"></param>
		/// <returns></returns>
		public string BuildUserQueryString(string sUserId, bool bIncludeUnassigned)
		{
			// An empty ID gives an empty fragment, which callers skip.
			if(string.IsNullOrEmpty(sUserId))
				return "";

			var OrList = new List<string>();
			// For a user (not a group), the fragment ORs together unassigned tasks (when the flag
			// is set), tasks the user owns, tasks listing the user, and tasks assigned to any of
			// the user's parent groups. For user U in groups G1 and G2, it yields OwnerID LIKE 'U'
			// OR UserIDs LIKE '%U%' OR GroupIDs LIKE '%G1%' OR GroupIDs LIKE '%G2%', plus the
			// unassigned term.
			if (GetGlobalUserSet().IsGroup(sUserId) == false)
			{
				//Get all the groups user is a part of.
				List<string> Ids1 = new List<string>();
				GetGlobalUserSet().GetParentIds(sUserId, ref Ids1);

				//Also show all records marked as Owned/Assigned To one of these groups. 
				//But only if the user is a Team Member or Team Leader - Don't show unassigned tasks otherwise.
				if (bIncludeUnassigned)
				{
					// Unassigned means OwnerID, UserIDs and GroupIDs are all null or empty.
					var sGroup = "((ProjectTasks.OwnerID IS NULL OR ProjectTasks.OwnerID LIKE '') AND" +
						" (ProjectTasks.UserIDs IS NULL OR ProjectTasks.UserIDs LIKE '') AND" +
						" (ProjectTasks.GroupIDs IS NULL OR ProjectTasks.GroupIDs LIKE ''))";
					OrList.Add(sGroup);
				}

				//Show all records marked as Owned/Assigned To this user.
				var sOneUser1 = "ProjectTasks.OwnerID LIKE '" + EscapeSqlValue(sUserId) + "'";
				// UserIDs and GroupIDs hold several IDs in one string, so these tests match
				// substrings. OwnerID is matched whole.
				var sOneUser2 = "ProjectTasks.UserIDs LIKE '%" + EscapeSqlValue(sUserId) + "%'";
				OrList.Add(sOneUser1);
				OrList.Add(sOneUser2);

				//Show all records marked as Owned/Assigned To one of these groups. 
				//But only if the user is a Team Member or Team Leader.
				for (int nRowPos = 0, nCount = Ids1.Count; nRowPos < nCount; nRowPos++)
				{
					var sId = Ids1[nRowPos].ToString();
					var sGroup = "ProjectTasks.GroupIDs LIKE '%" + EscapeSqlValue(sId) + "%'";
					OrList.Add(sGroup);
				}
			}
			else
			{
				//OLD COMMENT - I don't know if this is still applicable because of the new complex, recursive set people.
				//  This is all new and I need to tinker with it. We don't have enough info to know if this worked.

				var ClanGroupGuids = new List<string>();
				// For a group ID, the fragment ORs GroupIDs matches for clan groups and parent
				// groups, plus owner and UserIDs matches for every non-group clan member.
				GetGlobalUserSet().GetUserClanGroupGuids(sUserId, ClanGroupGuids);

				if (bIncludeUnassigned)
				{
					// This branch's unassigned test checks only for NULL OwnerID and GroupIDs.
					// Empty strings and UserIDs are not looked at.
					var sGroup = "(OwnerID IS NULL AND GroupIDs IS NULL)";
					OrList.Add(sGroup);
				}

				var nCount = ClanGroupGuids.Count;
				for (var nRowPos = 0; nRowPos < nCount; nRowPos++)
				{
					var sUserGroupGuid = ClanGroupGuids[nRowPos];
					var sGroup = "GroupIDs LIKE '%" + EscapeSqlValue(sUserGroupGuid) + "%'";
					OrList.Add(sGroup);
				}

				var UserParentIds = new List<string>();
				GetGlobalUserSet().GetParentIds(sUserId, ref UserParentIds);

				nCount = UserParentIds.Count;
				for (var nRowPos = 0; nRowPos < nCount; nRowPos++)
				{
					var sUserGroupGuid = UserParentIds[nRowPos];
					var sGroup = "GroupIDs LIKE '%" + EscapeSqlValue(sUserGroupGuid) + "%'";
					OrList.Add(sGroup);
				}

				var ClanUserIds = new List<string>();
				GetGlobalUserSet().GetUserClanNonGroupIds(sUserId, ClanUserIds);

				nCount = ClanUserIds.Count;
				for (var nRowPos = 0; nRowPos < nCount; nRowPos++)
				{
					var sOwnerId = ClanUserIds[nRowPos];
					//These need to check for substring match, if I understand correctly-
					//  Old comment: because it's a list of matching combo-box selections.
					//  But alas, it seems to be a string of matching comma-separated ids.
					var sOwner = "OwnerID LIKE '" + EscapeSqlValue(sOwnerId) + "'";
					var sUser = "UserIDs LIKE '%" + EscapeSqlValue(sOwnerId) + "%'";
					OrList.Add(sOwner);
					OrList.Add(sUser);
				}
			}

			// An empty list gives "". Otherwise the terms are wrapped in parentheses so the OR
			// chain can be joined with AND.
			if (OrList.Count == 0)
				return "";
			return "(" + string.Join(" OR\r\n    ", OrList) + ")";
		}
		/// <summary>
		/// Owner or Assigned To (UserIDs or GroupIDs list)
		/// </summary>
		/// <param name="sUserId"></param>
		/// <returns></returns>
		public string BuildUserCostRecalcQueryString(string sUserId)
		{
			// Unassigned tasks are included only when sUserId matches the first admin user. The
			// comparison ignores case.
			if (string.IsNullOrEmpty(sUserId))
				return "";

			//If this is the admin user, then we need to recalculate everything if the
			//rollup is set to first admin user.
			var sAdminUserId = GetGlobalUserSet().GetFirstAdminUserId();

			var bIsAdmin = 
				!string.IsNullOrEmpty(sAdminUserId) && 
				string.Compare(sAdminUserId, sUserId, true) == 0;
			var sTasks = BuildUserQueryString(sUserId, bIsAdmin);
			
			// When no fragment is built, a fixed OwnerID comparison is returned, so callers always
			// get a condition to place in a WHERE clause.
			if (string.IsNullOrEmpty(sTasks))
				return "ProjectTasks.OwnerID = 'NO_USER_IDS'";
			return sTasks;
		}
		/// <summary>
		/// Owner or Assigned To (UserIDs)
		/// </summary>
		/// <param name="sUserId"></param>
		/// <returns></returns>
		public string BuildThisUserQueryString(string sUserId)
		{
			// Matches only tasks the user owns or is listed on. There are no group or unassigned
			// terms.
			if (string.IsNullOrEmpty(sUserId))
				return "";

			var sField1 = "";
			sField1 += "(";

			var sOwner = " ProjectTasks.OwnerID LIKE '" + EscapeSqlValue(sUserId) + "' ";
			var sUser = " ProjectTasks.UserIDs LIKE '%" + EscapeSqlValue(sUserId) + "%' ";
			sField1 += sOwner + " OR\r\n";
			sField1 += sUser + "";

			sField1 += ")";
			return sField1;
		}

		/// <summary>
		/// Queries all tasks that are not marked completed.
		/// </summary>
		/// <returns></returns>
		public override int QueryActiveAndCanScanBarcode()
		{
			// Loads every task not marked completed from sDbTable. The order is sDbOrderBy when
			// set. No user or inactive filter is applied.
			var sWhereClause = "";
			sWhereClause += "Completed = 0";
			var sOrderBy = "";
			if (!string.IsNullOrEmpty(sDbOrderBy))
				sOrderBy = " ORDER BY " + sDbOrderBy;

			SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhereClause + sOrderBy, Connection);
			DataAdapter.SelectCommand = SelectCommand;

			Fill();

			var nCount = 0;
			var Table = Tables[sDbTable];
			if (Table != null)
				nCount = Table.Rows.Count;

			return nCount;
		}
		#endregion
	}
}
