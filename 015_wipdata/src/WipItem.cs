/*
 * Computes and formats one row of a work-in-progress grid from a set of timer logs. Once TimeLogs
 * and the grouping values are filled, Calc finds the newest and oldest log, loads the project,
 * project task and user records named by the newest log, and queries database totals for hours,
 * client cost and planned duration. It then adds time still running on open timers and derives a
 * rounded percent complete. GetColumnValues, GetValueByColumnName and the property-descriptor
 * methods read those cached fields and records, so their values are stale or empty until Calc has
 * run. The owning WipData's grouping, job, department and status field settings switch the
 * behaviour throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using cysafen;

namespace wipdata
{
	/// <summary>
	/// Each instance is one grid row. Its totals and looked-up records are only as fresh as the
	/// last Calc call, and GetColumnValues locates the row by its index in WipData.WipItems.
	/// </summary>
	public class WipItem
	{
		/// <summary>
		/// The owning container supplies GlobalVars for every data set and query, plus the grouping
		/// and field-selection settings that steer the branches below. The constructor dereferences
		/// it, so a null argument throws there.
		/// </summary>
		public WipData WipData = null;
		/// <summary>
		/// Holds TaskSet records. Every loop casts each element to TaskSet, so any other element
		/// type throws InvalidCastException at the next Calc or query.
		/// </summary>
		public ArrayList TimeLogs = new ArrayList();

		/// <summary>
		/// In employee grouping, FillRecordSets uses this value as the user id. GetProjectName
		/// treats a value containing '~' as composite when grouping is WIP_GROUP_EMPR.
		/// </summary>
		public String sGroupFieldValue = "";
		public String sName = "";
		public String sEmployee = "";
		/// <summary>
		/// Set by GetOldestAndNewestTimeLogs to the log with the latest StartTime, and null when
		/// TimeLogs is empty. FillRecordSets takes the project, task and user ids from it, and most
		/// single-value columns read from it.
		/// </summary>
		public TaskSet NewestTimeLog = null;
		/// <summary>
		/// The log with the earliest StartTime; it supplies the Started column.
		/// </summary>
		public TaskSet OldestTimeLog = null;
		public DateTime NewestTimeLogDate = DateTime.Now;
		public DateTime OldestTimeLogDate = DateTime.Now;
		/// <summary>
		/// Hours and client cost totals. Calc resets them, then rebuilds them from a database query
		/// plus the elapsed time of any running timers.
		/// </summary>
		public double dTotalHours = 0.0;
		public double dTotalCost = 0.0;
		public int nPercentComplete = 0;
		/// <summary>
		/// The planned hours the percentage is measured against. It stays 0 when no branch of
		/// QueryDuration applies.
		/// </summary>
		public double dDuration = 0.0;
		/// <summary>
		/// The unrounded percentage. Calc only writes it when dDuration is non-zero; otherwise it
		/// keeps its earlier value, which is 0.0 on a new item.
		/// </summary>
		public double dPerc = 0.0;
		public String sPerc = "";
		public String sProjectId = "";
		public String sProjectTaskId = "";
		public String sUserId = "";
		/// <summary>
		/// True when Calc found at least one log with no valid end time. It feeds the Timer and
		/// Status columns.
		/// </summary>
		public bool bTimerRunning = false;
		public int nLevel = 0;
		public bool bSummary = false;
		/// <summary>
		/// A fresh uppercase GUID string per instance, fixed for the object's lifetime.
		/// </summary>
		public String sGuid = Guid.NewGuid().ToString().ToUpper();
		public String sDisplayName = "Work In Progress";
		public String sDisplayDesc = "Jobs and work in progress at this time";
		public String sImageName = "";

		/// <summary>
		/// When this holds a ProjectSet, GetValueFromValueObject answers a subset of columns from
		/// it ahead of the time-log based values.
		/// </summary>
		public object ValueObject = null;

		/// <summary>
		/// Record caches filled by FillRecordSets. The instances created by the constructor are
		/// replaced on every Calc.
		/// </summary>
		private ProjectSet ProjectSet = null;
		private ProjectTaskSet ProjectTaskSet = null;
		private UserSet UserSet = null;

		/// <summary>
		/// Creates empty project, task and user sets so the getters have non-null objects before
		/// Calc first runs.
		/// </summary>
		public WipItem(WipData wd)
		{
			// ctor
			this.WipData = wd;

			this.ProjectSet = new ProjectSet(this.WipData.GlobalVars);
			this.ProjectTaskSet = new ProjectTaskSet(this.WipData.GlobalVars);
			this.UserSet = new UserSet(this.WipData.GlobalVars);
		}

		public String GetGUID()
		{
			return this.sGuid;
		}

		public String GetImageName()
		{
			return this.sImageName;
		}

		public Image GetImage()
		{
			return Images.GetImageStatic(this.sImageName);
		}

		public virtual String GetDisplayName()
		{
			return this.sDisplayName;
		}

		public virtual String GetDisplayDesc()
		{
			return this.sDisplayDesc;
		}

		/// <summary>
		/// Doubles each single quote so a value can sit inside a quoted SQL literal; for example,
		/// O'Hara becomes O''Hara, and null becomes the empty string. Every id concatenated into
		/// the queries below passes through here.
		/// </summary>
		private static String EscapeSql(String sValue)
		{
			return (sValue == null) ? "" : sValue.Replace("'", "''");
		}

		/// <summary>
		/// The order of steps matters. The newest log must be found before FillRecordSets reads ids
		/// from it, and those ids must be set before the three Query methods use them. Time on open
		/// timers is then added on top of the queried totals.
		/// </summary>
		public void Calc()
		{
			// Init primary values
			this.dTotalHours = 0.0;
			this.dTotalCost = 0.0;
			this.nPercentComplete = 0;
			this.dDuration = 0.0;
			this.bTimerRunning = false;

			// Also sets both date fields. With no logs, both log references become null and later
			// steps take their empty-log branches.
			this.GetOldestAndNewestTimeLogs();

			// Read recordsets
			this.FillRecordSets();

			// Each of these three calls may replace a zeroed total. A case that matches no branch
			// leaves the zero in place.
			this.QueryTotalHours();

			this.QueryTotalCost();

			this.QueryDuration();

			int count = this.TimeLogs.Count;
			// Adds time on timers that have not stopped. A log counts as running when its EndTime
			// is empty or not a valid date.
			for (int i = 0; i < count; i++)
			{
				TaskSet TimeLog = (TaskSet)this.TimeLogs[i];
				String sStartTime = TimeLog.GetValue("StartTime");
				String sEndTime = TimeLog.GetValue("EndTime");
				if (String.IsNullOrEmpty(sEndTime) || !Globals.IsValidDate(sEndTime))
				{
					// No start/end, must be running still, calc diff to now
					DateTime dtStart = Globals.StringToDateTime(sStartTime);
					// When doing dateime diffs, we want to use the time they are seeing, which is the user's local time
					DateTime dtEnd = TimeLog.ConvertDateWithUserTimeZone(DateTime.Now, false);
					// The span runs from the start time to now in the log user's time zone. For
					// example, a timer started 90 minutes ago gives 5400 seconds, which is 1.5
					// hours. A negative span, such as a start in the future, is clamped to zero on
					// the next line.
					TimeSpan ts = dtEnd - dtStart;
					int nSeconds = Math.Max(0, (int)ts.TotalSeconds);
					double dHours = (double)nSeconds / 3600.0;
					this.dTotalHours += dHours;

					// Calc and add cost
					double dRate = Globals.StringToDouble(TimeLog.GetValue("ClientRate"));
					// Cost uses the log's ClientRate per hour. At a rate of 40, the 1.5 hours
					// above add 60.0 to dTotalCost.
					double dCost = dRate * dHours;
					this.dTotalCost += dCost;
					// And keep track of the fact that the timer is still running for this WIP Item
					this.bTimerRunning = true;
				}
			}

			// Calc percentage
			if (this.dDuration != 0)
			{
				// For example, 30 actual hours against a 40-hour duration gives 75.0. The guard
				// skips the division when no duration is known.
				this.dPerc = (this.dTotalHours * 100) / this.dDuration;
			}

			// Adding 0.5 and then truncating rounds a non-negative value to the nearest whole
			// percent: 74.6 becomes 75 and 74.4 becomes 74.
			this.nPercentComplete = (int)(this.dPerc + 0.5);
			this.sPerc = this.nPercentComplete.ToString() + "%";
		}

		/// <summary>
		/// Picks the source for dTotalHours. Ungrouped rows, and grouped rows with no project id,
		/// take the newest log's own duration. Otherwise a SUM of Tasks.Duration, stored in
		/// seconds, is divided by 3600. The default and work-order job fields sum by project. The
		/// task field sums by project task when a task id exists and by project otherwise. Any
		/// other job field leaves the zero set by Calc.
		/// </summary>
		private void QueryTotalHours()
		{
			bool bHasDisplayOptions = (this.WipData.DisplayOptions != null);

			// Should we group records or merely show all time logs that meet criteria?
			// NOTE: We have to derive this from display options... Ideally this should 
			//       be passed into the Wip Data container class and the FillWipData function.
			bool bGroup = !bHasDisplayOptions || (this.WipData.DisplayOptions.bGroupRecords);
			// Grouping is on when no display options exist, or when they ask for grouped records.
			if (!bGroup)
			{
				if (this.NewestTimeLog != null)
				{
					this.dTotalHours = this.NewestTimeLog.GetDuration();
				}
			}
			else if (String.IsNullOrEmpty(this.sProjectId))
			{
				if (this.NewestTimeLog != null)
				{
					this.dTotalHours = this.NewestTimeLog.GetDuration();
				}
			}
			else if (this.WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_DFLT ||
					 this.WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO)
			{
				BaseDataSet ds = new BaseDataSet(this.WipData.GlobalVars);
				ds.sDbTable = "Tasks";
				String sValue = ds.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE FROM Tasks WHERE ProjectId = '" + EscapeSql(this.sProjectId) + "'");
				// For example, a summed 9000 seconds gives 2.5 hours.
				this.dTotalHours = Globals.StringToDouble(sValue) / 3600;	// Secs to hours
			}
			else if (this.WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK)
			{
				BaseDataSet ds = new BaseDataSet(this.WipData.GlobalVars);
				ds.sDbTable = "ProjectTasks";
				// Prefers the task id, so a task row counts only its own logs. A row with no task
				// falls back to the whole project.
				if (!String.IsNullOrEmpty(this.sProjectTaskId))
				{
					String sValue = ds.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE FROM Tasks WHERE ProjectTaskId = '" + EscapeSql(this.sProjectTaskId) + "'");
					this.dTotalHours = Globals.StringToDouble(sValue) / 3600;	// Secs to hours
				}
				else
				{
					String sValue = ds.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE FROM Tasks WHERE ProjectId = '" + EscapeSql(this.sProjectId) + "'");
					this.dTotalHours = Globals.StringToDouble(sValue) / 3600;	// Secs to hours
				}
			}
		}

		/// <summary>
		/// Returns, as a two-decimal string, the hours one user logged with StartTime between Start
		/// and End. The SQL sum covers stored durations. The loop then adds the elapsed time of
		/// that user's running timers from TimeLogs, clipped to the range.
		/// </summary>
		private String QueryUserHours(String sUserId, DateTime Start, DateTime End)
		{
			// Build the time restriction part
			String sTimeRestriction = "";
			// Both bounds are inclusive, so a log starting exactly at End is counted.
			sTimeRestriction += "Tasks.StartTime >= " + cysafen.Globals.BuildSQLQueryDateTimeString(this.WipData.GlobalVars, Start, true) + " AND ";
			sTimeRestriction += "Tasks.StartTime <= " + cysafen.Globals.BuildSQLQueryDateTimeString(this.WipData.GlobalVars, End, true);

			BaseDataSet ds = new BaseDataSet(this.WipData.GlobalVars);
			ds.sDbTable = "Tasks";
			String sValue = ds.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE FROM Tasks WHERE UserId = '" + EscapeSql(sUserId) + "' AND " + sTimeRestriction);
			double dTotalHours = Globals.StringToDouble(sValue) / 3600;	// Secs to hours

			// Include active timer running info
			int count = this.TimeLogs.Count;
			for (int i = 0; i < count; i++)
			{
				TaskSet TimeLog = (TaskSet)this.TimeLogs[i];
				String sStartTime = TimeLog.GetValue("StartTime");
				String sEndTime = TimeLog.GetValue("EndTime");
				String sLogUserId = TimeLog.GetValue("UserId");
				// User ids are compared case-insensitively, so 'abc' and 'ABC' match.
				if (String.Compare(sLogUserId, sUserId, true) != 0)	// true = ignore case
				{
					continue;
				}
				if (String.IsNullOrEmpty(sEndTime) || !Globals.IsValidDate(sEndTime))
				{
					// No start/end, must be running still, calc diff to now
					DateTime dtStart = Globals.StringToDateTime(sStartTime);
					// When doing dateime diffs, we want to use the time they are seeing, which is the user's local time
					DateTime dtEnd = TimeLog.ConvertDateWithUserTimeZone(DateTime.Now, false);
					// Count only the part of the running time that falls inside the requested range
					if (dtStart < Start) dtStart = Start;
					// Clipping example: with a range of 08:00 to 17:00, a timer started at 07:30
					// with the time now 09:00 counts 08:00 to 09:00, which is one hour. A timer
					// that starts after End gives a negative span, which is clamped to zero below.
					if (dtEnd > End) dtEnd = End;
					TimeSpan ts = dtEnd - dtStart;
					int nSeconds = Math.Max(0, (int)ts.TotalSeconds);
					double dHours = (double)nSeconds / 3600.0;
					dTotalHours += dHours;
				}
			}

			// 'F2' formats with two decimals in the current culture; for example, 2.5 hours
			// becomes 2.50.
			return dTotalHours.ToString("F2");
		}

		/// <summary>
		/// Works like QueryUserHours, but filters stored logs and running timers by project id
		/// instead of user id.
		/// </summary>
		private String QueryProjectHours(String sProjectId, DateTime Start, DateTime End)
		{
			// Build the time restriction part
			String sTimeRestriction = "";
			sTimeRestriction += "Tasks.StartTime >= " + cysafen.Globals.BuildSQLQueryDateTimeString(this.WipData.GlobalVars, Start, true) + " AND ";
			sTimeRestriction += "Tasks.StartTime <= " + cysafen.Globals.BuildSQLQueryDateTimeString(this.WipData.GlobalVars, End, true);

			BaseDataSet ds = new BaseDataSet(this.WipData.GlobalVars);
			ds.sDbTable = "Tasks";
			String sValue = ds.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE FROM Tasks WHERE ProjectId = '" + EscapeSql(sProjectId) + "' AND " + sTimeRestriction);
			double dTotalHours = Globals.StringToDouble(sValue) / 3600;	// Secs to hours

			// Include active timer running info
			int count = this.TimeLogs.Count;
			for (int i = 0; i < count; i++)
			{
				TaskSet TimeLog = (TaskSet)this.TimeLogs[i];
				String sStartTime = TimeLog.GetValue("StartTime");
				String sEndTime = TimeLog.GetValue("EndTime");
				String sLogProjectId = TimeLog.GetValue("ProjectId");
				// Project ids are compared case-insensitively.
				if (String.Compare(sLogProjectId, sProjectId, true) != 0)	// true = ignore case
				{
					continue;
				}
				if (String.IsNullOrEmpty(sEndTime) || !Globals.IsValidDate(sEndTime))
				{
					// No start/end, must be running still, calc diff to now
					DateTime dtStart = Globals.StringToDateTime(sStartTime);
					// When doing dateime diffs, we want to use the time they are seeing, which is the user's local time
					DateTime dtEnd = TimeLog.ConvertDateWithUserTimeZone(DateTime.Now, false);
					// Count only the part of the running time that falls inside the requested range
					if (dtStart < Start) dtStart = Start;
					if (dtEnd > End) dtEnd = End;
					TimeSpan ts = dtEnd - dtStart;
					int nSeconds = Math.Max(0, (int)ts.TotalSeconds);
					double dHours = (double)nSeconds / 3600.0;
					dTotalHours += dHours;
				}
			}

			return dTotalHours.ToString("F2");
		}

		/// <summary>
		/// Serves the Today and Week columns. Employee-grouped rows sum that user's hours; every
		/// other grouping sums the row's project.
		/// </summary>
		private String QueryHours(DateTime Start, DateTime End)
		{
			if (this.WipData.nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL)
			{
				return this.QueryUserHours(this.sUserId, Start, End);
			}
			
			return this.QueryProjectHours(this.sProjectId, Start, End);
		}

		/// <summary>
		/// Follows the same branch order as QueryTotalHours, but for client cost. For the task job
		/// field with a task id, QueryProjectTaskTime fills dTotalCost directly through its ref
		/// parameter, and its other three outputs are discarded. Every other grouped case with a
		/// project id, including the task field without a task id, sums Tasks.CostClient for the
		/// project.
		/// </summary>
		private void QueryTotalCost()
		{
			bool bHasDisplayOptions = (this.WipData.DisplayOptions != null);

			// Should we group records or merely show all time logs that meet criteria?
			// NOTE: We have to derive this from display options... Ideally this should 
			//       be passed into the Wip Data container class and the FillWipData function.
			bool bGroup = !bHasDisplayOptions || (this.WipData.DisplayOptions.bGroupRecords);
			if (!bGroup)
			{
				if (this.NewestTimeLog != null)
				{
					this.dTotalCost = this.NewestTimeLog.GetCostClient();
				}
			}
			else if (String.IsNullOrEmpty(this.sProjectId))
			{
				if (this.NewestTimeLog != null)
				{
					this.dTotalCost = this.NewestTimeLog.GetCostClient();
				}
			}
			else if (this.WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK && !String.IsNullOrEmpty(this.sProjectTaskId))
			{
				long lActualWork = 0, lYtdActual = 0;
				double dCostSalary = 0;
				new TaskSet(this.WipData.GlobalVars).QueryProjectTaskTime(this.sProjectTaskId, ref lActualWork, ref lYtdActual, ref this.dTotalCost, ref dCostSalary);
			}
			else
			{
				BaseDataSet ds = new BaseDataSet(this.WipData.GlobalVars);
				ds.sDbTable = "Tasks";
				String sValue = ds.ExecuteSqlWithResult("SELECT SUM(CostClient) AS RETURN_VALUE FROM Tasks WHERE ProjectId = '" + EscapeSql(this.sProjectId) + "'");
				// The summed cost is used as is, with no unit conversion.
				this.dTotalCost = Globals.StringToDouble(sValue);
			}
		}

		/// <summary>
		/// Computes planned hours. For the default and work-order job fields, a project that has
		/// ProjectTasks rows uses the sum of their Duration, and one with none uses the project's
		/// QuotedDuration. For the task field, the task's own Duration is used, or the project's
		/// QuotedDuration when there is no task. All values are seconds converted to hours.
		/// </summary>
		private void QueryDuration()
		{
			bool bHasDisplayOptions = (this.WipData.DisplayOptions != null);

			// Should we group records or merely show all time logs that meet criteria?
			// NOTE: We have to derive this from display options... Ideally this should 
			//       be passed into the Wip Data container class and the FillWipData function.
			bool bGroup = !bHasDisplayOptions || (this.WipData.DisplayOptions.bGroupRecords);
			if (!bGroup)
			{
				if (this.NewestTimeLog != null)
				{
					this.dDuration = this.NewestTimeLog.GetDuration();
				}
			}
			else if (String.IsNullOrEmpty(this.sProjectId))
			{
				if (this.NewestTimeLog != null)
				{
					this.dDuration = this.NewestTimeLog.GetDuration();
				}
			}
			else if (this.WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_DFLT ||
					 this.WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO)
			{
				if (!String.IsNullOrEmpty(this.sProjectId))
				{
					BaseDataSet ds = new BaseDataSet(this.WipData.GlobalVars);
					ds.sDbTable = "ProjectTasks";
					String sValueCount = ds.ExecuteSqlWithResult("SELECT COUNT(*) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectId = '" + EscapeSql(this.sProjectId) + "'");
					// Counting first decides whether subtasks exist. A project with subtasks
					// ignores its own quoted duration.
					bool bSubTasks = Globals.StringToLong(sValueCount) > 0;
					if (bSubTasks)
					{
						String sValue = ds.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectId = '" + EscapeSql(this.sProjectId) + "'");
						// Dividing by 3600.0 keeps the fraction: 144000 seconds gives 40.0 hours,
						// and 5400 gives 1.5 rather than 1.
						this.dDuration = Globals.StringToLong(sValue) / 3600.0; // Because it's in seconds here, but we want hours
					}
					else
					{
						String sValue = ds.ExecuteSqlWithResult("SELECT QuotedDuration AS RETURN_VALUE FROM Projects WHERE GUID = '" + EscapeSql(this.sProjectId) + "'");
						this.dDuration = Globals.StringToLong(sValue) / 3600.0; // Because it's in seconds here, but we want hours
					}
				}
			}
			else if (this.WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK)
			{
				BaseDataSet ds = new BaseDataSet(this.WipData.GlobalVars);
				ds.sDbTable = "ProjectTasks";
				if (!String.IsNullOrEmpty(this.sProjectTaskId))
				{
					String sValue = ds.ExecuteSqlWithResult("SELECT Duration AS RETURN_VALUE FROM ProjectTasks WHERE GUID = '" + EscapeSql(this.sProjectTaskId) + "'");
					this.dDuration = Globals.StringToLong(sValue) / 3600.0;	// Secs to hours
				}
				else
				{
					String sValue = ds.ExecuteSqlWithResult("SELECT QuotedDuration AS RETURN_VALUE FROM Projects WHERE GUID = '" + EscapeSql(this.sProjectId) + "'");
					this.dDuration = Globals.StringToLong(sValue) / 3600.0;	// Secs to hours
				}
			}
		}

		/// <summary>
		/// Makes a linear scan for the logs with the latest and earliest StartTime. The placeholder
		/// dates of now plus or minus one year are overwritten on the first pass, so they only
		/// remain when TimeLogs is empty. The comparisons are strict, so on equal start times the
		/// earlier element in the list is kept.
		/// </summary>
		private void GetOldestAndNewestTimeLogs()
		{
			this.NewestTimeLog = null;
			this.OldestTimeLog = null;
			this.NewestTimeLogDate = DateTime.Now.AddYears(-1);
			this.OldestTimeLogDate = DateTime.Now.AddYears(1);

			int count = this.TimeLogs.Count;
			for (int i = 0; i < count; i++)
			{
				TaskSet TimeLog = (TaskSet)this.TimeLogs[i];
				DateTime dtStarted = TimeLog.GetValueAsDateTime("StartTime");
				String sDesc = TimeLog.GetDescription();

				// Init pointers the first time thru the loop
				if (this.NewestTimeLog == null)
				{
					this.NewestTimeLog = TimeLog;
					this.NewestTimeLogDate = dtStarted;
				}

				if (this.OldestTimeLog == null)
				{
					this.OldestTimeLog = TimeLog;
					this.OldestTimeLogDate = dtStarted;
				}

				// Re-reads the current holders' start times on each pass; the comparisons that
				// follow work from these values.
				this.NewestTimeLogDate = NewestTimeLog.GetValueAsDateTime("StartTime");
				this.OldestTimeLogDate = OldestTimeLog.GetValueAsDateTime("StartTime");

				if (dtStarted > this.NewestTimeLogDate)
				{
					this.NewestTimeLog = TimeLog;
					this.NewestTimeLogDate = dtStarted;
				}

				if (this.OldestTimeLogDate > dtStarted)
				{
					this.OldestTimeLog = TimeLog;
					this.OldestTimeLogDate = dtStarted;
				}
			}
		}

		/// <summary>
		/// Loads, as read-only sets, the project, project task and user records that the name,
		/// department, status and due-date getters read. With no newest log it returns after the
		/// employee lookup, leaving sProjectId, sProjectTaskId and sUserId as they were.
		/// </summary>
		private void FillRecordSets()
		{
			// Reuse expensive objects
			this.ProjectSet = new ProjectSet(this.WipData.GlobalVars);
			this.ProjectTaskSet = new ProjectTaskSet(this.WipData.GlobalVars);
			this.UserSet = new UserSet(this.WipData.GlobalVars);

			this.ProjectSet.bReadOnly = true;
			this.ProjectTaskSet.bReadOnly = true;
			this.UserSet.bReadOnly = true;

			// In employee grouping the user comes from the group value, before the newest-log
			// check, so an employee row gets a name even when it has no logs.
			if (this.WipData.nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL)
			{
				// Employee id is encoded in the group field value name
				// Get that employees info
				this.UserSet.QueryById(this.sGroupFieldValue);
				this.sEmployee = this.UserSet.GetValue("User");
			}
			if (this.NewestTimeLog == null)
			{
				return;
			}
			// The ids come from the newest log only; older logs in the row may name other projects
			// or tasks.
			this.sProjectId = NewestTimeLog.GetValue("ProjectID");
			this.sProjectTaskId = this.NewestTimeLog.GetValue("ProjectTaskID");
			this.sUserId = this.NewestTimeLog.GetValue("UserID");

			// Query project, if present
			this.ProjectSet.QueryById(this.sProjectId);

			// Query subproject, if present
			this.ProjectTaskSet.QueryById(this.sProjectTaskId);

			// Other groupings take the user from the newest log instead.
			if (this.WipData.nGroup != WipData.WIP_GROUP.WIP_GROUP_EMPL)
			{
				// Query required sub-records
				this.UserSet.QueryById(this.sUserId);
				this.sEmployee = this.UserSet.GetValue("User");
			}
		}

		/// <summary>
		/// Uses a fallback chain: the grouping-specific name, then the newest log's description,
		/// then the literal '[None]', so the result is never empty.
		/// </summary>
		public String GetName()
		{
			String sVal = this.GetNameByGroup();
			if (String.IsNullOrEmpty(sVal) && (this.NewestTimeLog != null))
			{
				sVal = this.NewestTimeLog.GetDescription();
			}
			if (String.IsNullOrEmpty(sVal))
			{
				sVal = "[None]";
			}
			return sVal;
		}

		/// <summary>
		/// Default and project grouping, and any value not listed, use the project name.
		/// WIP_GROUP_SOON returns the sName field.
		/// </summary>
		public String GetNameByGroup()
		{
			switch (this.WipData.nGroup)
			{
				case WipData.WIP_GROUP.WIP_GROUP_DFLT:
					return this.GetProjectName();
				case WipData.WIP_GROUP.WIP_GROUP_PROJ:
					return this.GetProjectName();
				case WipData.WIP_GROUP.WIP_GROUP_EMPL:
					return this.GetEmployeeName();
				case WipData.WIP_GROUP.WIP_GROUP_ASSY:
					return this.GetAssemblyLineNames();
				case WipData.WIP_GROUP.WIP_GROUP_SOON:
					return this.sName;
			}
			return this.GetProjectName();
		}

		/// <summary>
		/// Needs a newest log and the records loaded by FillRecordSets. When grouping is
		/// WIP_GROUP_EMPR and the group value is composite, the newest log's user name is returned
		/// instead. Otherwise the job field picks the project record name, a user text field of the
		/// newest log, or the task record name. Any other job field, such as the default and
		/// work-order ones, falls to the newest log's project name.
		/// </summary>
		public String GetProjectName()
		{
			if (this.NewestTimeLog == null)
			{
				return "";
			}

			// A '~' anywhere in the group value marks it as composite.
			bool bIsComposite = this.sGroupFieldValue.Contains("~");

			if ((this.WipData.nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPR) & bIsComposite)
			{
				return this.NewestTimeLog.GetUserName();
			}

			switch (this.WipData.nJobField)
			{
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ:
					return this.ProjectSet.GetValue("Name");
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT1:
					return this.NewestTimeLog.GetValue("UserText1");
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT2:
					return this.NewestTimeLog.GetValue("UserText2");
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT3:
					return this.NewestTimeLog.GetValue("UserText3");
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK:
					return this.ProjectTaskSet.GetValue("Name");
			}
			return this.NewestTimeLog.GetProjectName();
		}

		/// <summary>
		/// Trims the employee name captured by FillRecordSets.
		/// </summary>
		private String GetEmployeeName()
		{
			return this.sEmployee.Trim();
		}

		/// <summary>
		/// Returns the department text chosen by nDeptField; an unlisted setting gives an empty
		/// string.
		/// </summary>
		private String GetDept()
		{
			if (this.NewestTimeLog == null)
			{
				return "";
			}

			switch (this.WipData.nDeptField)
			{
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_PROJ:
					return this.ProjectSet.GetDepartmentName();
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_USER:
					return this.NewestTimeLog.GetGroupName();
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT1:
					return this.NewestTimeLog.GetValue("UserText1");
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT2:
					return this.NewestTimeLog.GetValue("UserText2");
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT3:
					return this.NewestTimeLog.GetValue("UserText3");
			}
			return "";
		}

		/// <summary>
		/// When the configured status source is empty, falls back to the running state found by
		/// Calc.
		/// </summary>
		private String GetStatus()
		{
			String sVal = this.GetStatusRaw();
			if (String.IsNullOrEmpty(sVal))
			{
				if (this.bTimerRunning)
				{
					return "In Progress";
				}

				return "Stopped";
			}
			return sVal;
		}

		/// <summary>
		/// For the task and task-name settings, a row without a task id shows the project status
		/// instead. With a task id, the task setting shows the task status and the task-name
		/// setting shows the task name.
		/// </summary>
		private String GetStatusRaw()
		{
			if (this.NewestTimeLog == null)
			{
				return "";
			}

			switch (this.WipData.nStatusField)
			{
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_PROJ:
					return this.ProjectSet.GetValue("Status");
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT1:
					return this.NewestTimeLog.GetValue("UserText1");
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT2:
					return this.NewestTimeLog.GetValue("UserText2");
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT3:
					return this.NewestTimeLog.GetValue("UserText3");
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TASK:
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TNAM:
					if (String.IsNullOrEmpty(this.sProjectTaskId))
					{
						return this.ProjectSet.GetValue("Status");
					}
					else
					{
						if (this.WipData.nStatusField == WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TASK)
						{
							return this.ProjectTaskSet.GetValue("Status");
						}
						else if (this.WipData.nStatusField == WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TNAM)
						{
							return this.ProjectTaskSet.GetValue("Name");
						}
					}
					break;
			}
			return "";
		}

		/// <summary>
		/// Returns an empty string without a project id; otherwise it delegates to the cached
		/// project record.
		/// </summary>
		private String GetAssemblyLineNames()
		{
			if (String.IsNullOrEmpty(this.sProjectId))
			{
				return "";
			}
			if (this.ProjectSet == null)
			{
				return "";
			}
			return this.ProjectSet.GetAssemblyLineNames();
		}

		private String GetLocation()
		{
			if (this.NewestTimeLog == null)
			{
				return "";
			}
			return this.NewestTimeLog.GetValue("Location");
		}

		private String GetDevice()
		{
			if (this.NewestTimeLog == null)
			{
				return "";
			}
			return this.NewestTimeLog.GetValue("Device");
		}

		/// <summary>
		/// Returns the cached project's FinishDate as stored text, or an empty string when the row
		/// has no project.
		/// </summary>
		private String GetDueDate()
		{
			if (String.IsNullOrEmpty(this.sProjectId))
			{
				return "";
			}
			if (this.ProjectSet == null)
			{
				return "";
			}
			return this.ProjectSet.GetValue("FinishDate");
		}

		/// <summary>
		/// Builds a comma-separated, de-duplicated list of user names from the row's logs, in log
		/// order; logs for users A, B, A give 'A, B'. Duplicates are judged by display name, so two
		/// users with the same name appear once. Logs without a user id, a resolvable user or a
		/// name are skipped. With bActiveTimersOnly, only logs whose timer is running now count.
		/// </summary>
		private String GetEmployeeNames(bool bActiveTimersOnly)
		{
			String sResult = "";
			ArrayList Added = new ArrayList();

			// Iterate thru timelogs
			int count = this.TimeLogs.Count;
			for (int i = 0; i < count; i++)
			{
				TaskSet TimeLog = (TaskSet)this.TimeLogs[i];

				// This is a userid
				String sUserId = TimeLog.GetValue("UserId");
				if (String.IsNullOrEmpty(sUserId))
				{
					continue;
				}

				if (bActiveTimersOnly)
				{
					// Is the timer running for this timelog right now?
					bool bRunning = TimeLog.IsThisTimelogRunning();
					if (!bRunning)
					{
						continue;
					}
				}

				// Get User
				UserSet User = new BaseDataSet(this.WipData.GlobalVars).GetUserSet(sUserId, false);
				if (User == null)
				{
					continue;
				}

				// Get username
				String sUser = User.GetName();
				if (String.IsNullOrEmpty(sUser))
				{
					continue;
				}

				// Add to returned name list
				// Dont add the same users twice
				if (Added.IndexOf(sUser) >= 0)
				{
					continue;
				}
				Added.Add(sUser);
				if (!String.IsNullOrEmpty(sResult))
				{
					sResult += ", ";
				}
				sResult += sUser;
			}
			return sResult;
		}

		/// <summary>
		/// Runs the script with the given name against the newest log. It returns an empty string
		/// when there is no log or no script by that name.
		/// </summary>
		private String GetScriptResult(String sScriptName)
		{
			if (this.NewestTimeLog == null)
			{
				return "";
			}
			ScriptSet Script = new ScriptSet(this.WipData.GlobalVars);
			String sScriptId = Script.QueryByName(sScriptName);
			if (!String.IsNullOrEmpty(sScriptId))
			{
				String sResult = Script.Run(this.NewestTimeLog);
				return sResult;
			}
			return "";
		}

		/// <summary>
		/// Returns the text for one grid cell. For the '% Status' column it also sets the cell
		/// background as a hex string in sHexBkColor, which stays empty for every other column.
		/// Script columns and custom time-log columns return early and are not truncated;
		/// everything else goes through GetValueByColumnName.
		/// </summary>
		public String GetColumnValues(GridColumn GridColumn, out String sHexBkColor)
		{
			sHexBkColor = "";

			// Special cases first
			String sHeader = GridColumn.sHeader;
			String sName = "";
			if (sHeader == "Name")
			{
				sName = this.GetName();
			}
			if (sHeader == "Employee")
			{
				sName = this.sEmployee;
			}
			if (sHeader == "Level")
			{
				sName = this.nLevel.ToString();
			}

			// Scripted column?
			if (this.WipData.IsScriptDbColumn(GridColumn))
			{
				// Strips the 'SCPT~' prefix; for example, 'SCPT~Margin' becomes 'Margin'. Without
				// a newest log, a blank TaskSet supplies the value instead.
				String sDbColumnName = GridColumn.sDbColumn.Remove(0, "SCPT~".Length);
				if (this.NewestTimeLog != null)
				{
					return this.NewestTimeLog.GetScriptValue(sDbColumnName, this.WipData.DisplayOptions);
				}
				TaskSet TS = new TaskSet(this.WipData.GlobalVars);
				return TS.GetScriptValue(sDbColumnName, this.WipData.DisplayOptions);
			}

			// Custom timelog column?
			if (this.WipData.IsCustomTimelogDbColumn(sHeader))
			{
				// Reads the mapped database column from the newest log, or returns an empty string
				// when there is none.
				if (this.NewestTimeLog != null)
				{
					return this.NewestTimeLog.GetValue(this.WipData.GetCustomTimelogDbColumn(sHeader));
				}
				return "";
			}

			// All other columns
			sName = this.GetValueByColumnName(sHeader);

			// If this is a %S status cell then we're going to shade it
			// and _NOT_ respect the grid's pref for alt cell backgrounds
			// since the percentage bg pref would override them.
			if (sHeader == "% Status")
			{
				// Add cell to shading dictionary in data attributes
				// for data grid view to use when applying styles.
				int nRowIdx = this.WipData.WipItems.IndexOf(this);
				// The key is 'row,column'; for example, '3,5' is the fourth item and the sixth
				// displayed column. If this item or column is not in its list, IndexOf contributes
				// -1.
				int nColIdx = this.WipData.DisplayOptions.Columns.DisplayGridColumns.IndexOf(GridColumn);
				String sKey = nRowIdx.ToString() + "," + nColIdx.ToString();
				// Below 75 percent gives 0xFF00AA00, 75 to 99 gives 0xFFEEEE00, and 100 or more
				// gives 0xFFFF0000; for example, 80 selects 0xFFEEEE00.
				long nBackColor = (this.nPercentComplete < 75) ? 0xFF00AA00 :
						  !(this.nPercentComplete < 75 || this.nPercentComplete >= 100) ? 0xFFEEEE00 :
						  0xFFFF0000;

				// Get hex val which must be R,G,B
				sHexBkColor = nBackColor.ToString("X"); // Comes back as A,R,G,B
				// So, ignore the A.
				Color ColorBack = cysafen.Globals.FromHex(sHexBkColor);
				sHexBkColor = cysafen.Globals.ColorToHexString(ColorBack).Replace("#", "");

				// Any exception while updating ShadedCells is swallowed, so a failure there never
				// stops the cell text from being returned.
				try
				{
					if (this.WipData.DataGridViewAttributes.ShadedCells.ContainsKey(sKey))
					{
						this.WipData.DataGridViewAttributes.ShadedCells[sKey] = nBackColor;
					}
					else
					{
						this.WipData.DataGridViewAttributes.ShadedCells.Add(sKey, nBackColor);
					}
				}
				catch (Exception)
				{
				}
			}

			// Long text is cut to 50 characters plus '...', so a 60-character name becomes 53
			// characters.
			if (!String.IsNullOrEmpty(sName) && sName.Length > 50)
			{
				sName = sName.Substring(0, 50) + "...";
			}

			return sName;
		}

		/// <summary>
		/// Convert a column name in the grid to an actual value.
		/// </summary>
		public String GetValueByColumnName(String sColumn)
		{
			String sName = "";

			// A ProjectSet held in ValueObject answers first. Otherwise the header string selects
			// the value, an unknown header gives an empty string, and a null result also becomes
			// an empty string.
			bool bHasValue = false;
			sName = this.GetValueFromValueObject(sColumn, out bHasValue);
			if (bHasValue)
			{
				// This is a project or task etc. value row
				return sName;
			}

			// All other columns...
			switch (sColumn)
			{
				case "Name":
					sName = this.GetName();
					break;
				case "Job":
					sName = this.GetProjectName();
					break;
				case "Started":
					// Started is the oldest log's raw StartTime text, while Last activity below is
					// the newest log's Modified value.
					sName = (this.OldestTimeLog != null) ? this.OldestTimeLog.GetValue("StartTime") : "";
					break;
				case "Employee":
					sName = this.sEmployee;
					break;
				case "Employees":
					sName = this.GetEmployeeNames(false);
					break;
				case "Employees active":
					sName = this.GetEmployeeNames(true);
					break;
				case "Task":
					sName = (this.NewestTimeLog != null) ? this.NewestTimeLog.GetProjectTaskName() : "";
					break;
				case "Subproject":
					sName = (this.NewestTimeLog != null) ? this.NewestTimeLog.GetSubprojectName() : "";
					break;
				case "Timer":
					sName = this.bTimerRunning ? "Yes" : "No";
					break;
				case "Actual hrs":
					sName = this.dTotalHours.ToString("F2");
					break;
				case "Cost":
					sName = this.dTotalCost.ToString("F2");
					break;
				case "% Complete":
					sName = this.nPercentComplete.ToString() + "%";
					break;
				case "% Status":
					sName = this.nPercentComplete.ToString() + "%";
					break;
				case "Dept":
					sName = this.GetDept();
					break;
				case "Status":
					sName = this.GetStatus();
					break;
				case "Client":
					sName = (this.NewestTimeLog != null) ? this.NewestTimeLog.GetClientName() : "";
					break;
				case "Last activity":
					sName = (this.NewestTimeLog != null) ? this.NewestTimeLog.GetValue("Modified") : "";
					break;
				case "Level":
					sName = this.nLevel.ToString();
					break;
				case "Due":
					sName = this.GetDueDate();
					break;
				case "Duration":
					sName = this.dDuration.ToString("F2");
					break;
				case "Desc":
					sName = (this.NewestTimeLog != null) ? this.NewestTimeLog.GetValue("Desc") : "";
					break;
				case "Today":
					// Both ranges end at the value of GetTomorrow; Week starts from GetThisWeek
					// instead of GetToday.
					sName = this.QueryHours(Globals.GetToday(), Globals.GetTomorrow());
					break;
				case "Week":
					sName = this.QueryHours(Globals.GetThisWeek(), Globals.GetTomorrow());
					break;
				case "Assy line":
					sName = this.GetAssemblyLineNames();
					break;
				case "Location":
					sName = this.GetLocation();
					break;
				case "Device":
					sName = this.GetDevice();
					break;
				case "Script":
					// Passes the header itself, so this runs a script named 'Script'.
					sName = this.GetScriptResult(sColumn);
					break;
				case "Start":
					// Start has no time-log value; only a project in ValueObject supplies one.
					sName = "";
					break;
			}
			if (sName == null)
			{
				sName = "";
			}
			return sName;
		}

		/// <summary>
		/// Only a ProjectSet is recognised; any other ValueObject type, or no object, reports
		/// bHasValue as false. A column name outside the six handled here also resets bHasValue,
		/// letting the caller fall back to its own switch.
		/// </summary>
		protected String GetValueFromValueObject(String sColumn, out bool bHasValue)
		{
			bHasValue = false;

			if (this.ValueObject == null)
			{
				return "";
			}

			String sName = "";

			// Is this a project?
			ProjectSet Project = (this.ValueObject as ProjectSet);
			if (Project != null)
			{
				bHasValue = true;
				switch (sColumn)
				{
					case "Name":
						sName = Project.GetName();
						break;
					case "Start":
						// Dates use ToShortDateString, so the output follows the current culture.
						sName = Project.GetStartDate().ToShortDateString();
						break;
					case "Status":
						sName = Project.GetValue("Status");
						break;
					case "Client":
						sName = Project.GetClientName();
						break;
					case "Due":
						sName = Project.GetFinishDate().ToShortDateString();
						break;
					case "Desc":
						sName = Project.GetValue("Description");
						break;
					default:
						// We didn't return a value for this column
						bHasValue = false;
						break;
				}
			}
			if (sName == null)
			{
				sName = "";
			}
			return sName;
		}

		// OVERLOAD this to return custom menu cmds
		public List<MenuCmdItem> GetSingleRecordMenuCmdItems(WipItem SelectedWipItem, cysafen.AppContext AppContext)
		{
			// Builds the row's context menu. A parent item labelled with the project name holds a
			// Properties entry. It is followed by the commands of the project, project task and
			// user named by this row, each added only when that record is found.
			List<MenuCmdItem> listCmds = new List<MenuCmdItem>();

			// Record with sub cmds
			String sText = "Wip Item: " + this.GetProjectName();
			MenuCmdItem MenuCmdItemParent = new MenuCmdItem(sText, Images.RECORD_PROJECTTASK_ENABLED, null, null, null, null);
			MenuCmdItem MenuCmdItemProperties = new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, null, null, null, null);
			MenuCmdItemParent.Items.Add(MenuCmdItemProperties);
			listCmds.Add(MenuCmdItemParent);

			// Gather project items
			ProjectSet Project = (new BaseDataSet(this.WipData.GlobalVars)).GetProjectSet(this.sProjectId, false);
			if (Project != null)
			{
				List<MenuCmdItem> listProjCmds = Project.GetSingleRecordMenuCmdItems(null, AppContext);
				listCmds.AddRange(listProjCmds);
			}

			// Gather proj task items
			ProjectTaskSet ProjectTask = (new BaseDataSet(this.WipData.GlobalVars)).GetProjectTaskSet(this.sProjectTaskId, false);
			if (ProjectTask != null)
			{
				List<MenuCmdItem> listProjTaskCmds = ProjectTask.GetSingleRecordMenuCmdItems(null, AppContext);
				listCmds.AddRange(listProjTaskCmds);
			}

			// Gather user items
			UserSet User = (new BaseDataSet(this.WipData.GlobalVars)).GetUserSet(this.sUserId, false);
			if (User != null)
			{
				List<MenuCmdItem> listUserCmds = User.GetSingleRecordMenuCmdItems(null, AppContext);
				listCmds.AddRange(listUserCmds);
			}

			return listCmds;
		}

		// OVERLOAD this to return custom menu cmds
		public static List<MenuCmdItem> GetNonRecordMenuCmdItems(cysafen.AppContext AppContext)
		{
			// Do this so we have centralized custom cmd handling
			List<MenuCmdItem> listCmds = new List<MenuCmdItem>();

			// Returns an empty list, so rows contribute no commands outside a record selection.
			return listCmds;
		}

		// OVERLOAD this to performed more cmd options
		public void PerformMenuItem(String sMenuText, MenuCmdItem MenuCmdItem, out String sNewRecordId)
		{
			// Handles no command; sNewRecordId is always empty.
			sNewRecordId = "";
		}

		/// <summary>
		/// Property values are the same strings the grid shows, looked up by column name.
		/// </summary>
		public virtual Object GetPropertyObjectValue(String sDbColumn)
		{
			return this.GetValueByColumnName(sDbColumn);
		}

		/// <summary>
		/// Ignores writes, so no property of a row changes through this method.
		/// </summary>
		public virtual void SetPropertyObjectValue(String sDbColumn, Object obj)
		{
		}

		public virtual System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(String sDbColumn, bool bAddAllOption, bool bAddNoneOption)
		{
			// The returned choice list is always empty.
			ArrayList lst = new ArrayList();

			return new System.ComponentModel.TypeConverter.StandardValuesCollection(lst);
		}

		public virtual bool GetPropertyReadOnly(String sDbColumn)
		{
			bool bReadOnly = false;
			return bReadOnly;
		}

		/// <summary>
		/// Filters the full descriptor list to those whose column or property name appears in
		/// IncludePropertyNames; a null or empty filter returns everything. Matching uses
		/// ArrayList.IndexOf, which compares with Equals, so string names must match exactly,
		/// including case. The full list's order is kept.
		/// </summary>
		public virtual List<WipItemPropertyDescriptor> GetPropertyDescriptors(ArrayList IncludePropertyNames)
		{
			List<WipItemPropertyDescriptor> lst = this.GetPropertyDescriptors();

			// If there are no properties limit them, return the WHOLE list
			if (IncludePropertyNames == null || IncludePropertyNames.Count == 0)
			{
				return lst;
			}

			// Return properties in the include filter only
			List<WipItemPropertyDescriptor> listIncludeProps = new List<WipItemPropertyDescriptor>();
			foreach (WipItemPropertyDescriptor PropInfo in lst)
			{
				if ((IncludePropertyNames.IndexOf(PropInfo.sDbColumn) >= 0) ||
					(IncludePropertyNames.IndexOf(PropInfo.sProperty) >= 0))
				{
					listIncludeProps.Add(PropInfo);
				}
			}

			return listIncludeProps;
		}

		/// <summary>
		/// Drops descriptors whose PropertyKindFilterListAttribute matches any excluded kind, and
		/// always keeps descriptors without that attribute. A null or empty exclusion list returns
		/// the input list itself rather than a copy.
		/// </summary>
		public virtual List<WipItemPropertyDescriptor> ExcludePropertiesByKind(List<WipItemPropertyDescriptor> List, ArrayList ExcludePropertyKinds)
		{
			// If there are no properties exclusions, return the WHOLE list
			if (ExcludePropertyKinds == null || ExcludePropertyKinds.Count == 0)
			{
				return List;
			}

			// Return properties not in the exclude filter only
			List<WipItemPropertyDescriptor> listIncludeProps = new List<WipItemPropertyDescriptor>();
			foreach (WipItemPropertyDescriptor PropInfo in List)
			{
				// Only the first attribute of that type is consulted.
				PropertyKindFilterListAttribute KindFilter = PropInfo.Attributes.OfType<PropertyKindFilterListAttribute>().FirstOrDefault();
				if (KindFilter != null)
				{
					if (KindFilter.HasFilter(ExcludePropertyKinds))  // Filter returns true when in filter list
					{
						continue;
					}
				}

				listIncludeProps.Add(PropInfo);
			}

			return listIncludeProps;
		}

		/// <summary>
		/// Declares 24 properties in three categories: seven under Name and Description, eight
		/// under Timer and nine under Extras. PropertyOrder restarts at 1 in each category. Each
		/// name doubles as the column key passed to GetValueByColumnName, so renaming one here
		/// without changing that switch makes the property show an empty value.
		/// </summary>
		public List<WipItemPropertyDescriptor> GetPropertyDescriptors()
		{
			List<WipItemPropertyDescriptor> lst = new List<WipItemPropertyDescriptor>();

			lst.Add(new WipItemPropertyDescriptor(this, "Name", "Name", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Name"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(1) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Desc", "Desc", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Desciption of work"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(2) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Job", "Job", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Job"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(3) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Client", "Client", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Client"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(4) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Employee", "Employee", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Employee"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(5) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Task", "Task", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Task"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(6) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Subproject", "Subproject", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Subproject"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(7) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Timer", "Timer", new Attribute[] { new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Timer"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(1) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Duration", "Duration", new Attribute[] { new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Estimated duration"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(2) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Actual hrs", "Actual hrs", new Attribute[] { new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Actual hours logged"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(3) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Started", "Started", new Attribute[] { new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Oldest start time"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(4) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Last activity", "Last activity", new Attribute[] { new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Newest start time"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(5) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Today", "Today", new Attribute[] { new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Hours for today"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(6) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Week", "Week", new Attribute[] { new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Hours for this week"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(7) }));
			lst.Add(new WipItemPropertyDescriptor(this, "% Complete", "% Complete", new Attribute[] { new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Percentage completion"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(8) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Employees", "Employees", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Employees contributing to job"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(1) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Employees active", "Employees active", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Employees actively on job"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(2) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Due", "Due", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Due date"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(3) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Cost", "Cost", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Client billable cost"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(4) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Dept", "Dept", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Department work was performed in"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(5) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Location", "Location", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Location work was performed in"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(6) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Device", "Device", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Device or machine work was performed on"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(7) }));
			lst.Add(new WipItemPropertyDescriptor(this, "Assy line", "Assy line", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Assembly line"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(8) }));

			// Script comes after the other Extras entries with order 9. Its value runs a script
			// named 'Script' through GetScriptResult.
			lst.Add(new WipItemPropertyDescriptor(this, "Script", "Script", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Scipt results"), new BrowsableAttribute(true) { }, new PropertyOrderAttribute(9) }));

			return lst;
		}
	}
}
