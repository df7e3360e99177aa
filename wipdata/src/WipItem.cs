/*
 * Builds one row of a work-in-progress grid from a list of time log records. Calc resets the
 * totals and finds the newest and oldest log. It then copies the project, project task and user
 * ids from the newest log, and measures timers that have no valid end time. Hours, client cost and
 * estimated duration come from the database or the owner's cached sums on the first read of a
 * total property after Calc. These are merged with the running-timer amounts into a percent
 * complete. Grid cells, property-grid values and menu items are then resolved by column name, with
 * the owner's grouping and field settings choosing which record field feeds each one.
 */
using cysafen;
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace wipdata
{
	public class WipItem
	{
		/// <summary>
		/// Owning collection, set once by the constructor. It supplies GlobalVars, the grouping and
		/// job/department/status field settings, display options and the cached sums that every
		/// query below consults.
		/// </summary>
		public WipData WipData;
		/// <summary>
		/// Set by GetOldestAndNewestTimeLogs to the log with the latest StartTime. Ids, names,
		/// status and most columns are read from it, so nearly every lookup returns "" while it is
		/// null.
		/// </summary>
		public TaskSet NewestTimeLog = null;
		/// <summary>
		/// The log with the earliest StartTime; within this class only the "Started" column reads
		/// it.
		/// </summary>
		public TaskSet OldestTimeLog = null;
		/// <summary>
		/// Cached project record for sProjectId. FillRecordSets clears it on every Calc so the
		/// ProjectSet getter reloads it for the current ids.
		/// </summary>
		private ProjectSet _ProjectSet = null; //lazy loaded
		private ProjectTaskSet _ProjectTaskSet = null; //lazy loaded
		/// <summary>
		/// Set by FillRecordSets once ids have been copied from the newest log. While false, the
		/// lazy getters create empty record sets without running QueryById.
		/// </summary>
		private bool bRecordSetIdsKnown;
		/// <summary>
		/// Every loop in this class casts each element to TaskSet, so any other element type throws
		/// InvalidCastException there.
		/// </summary>
		public ArrayList TimeLogs = new ArrayList();
		/// <summary>
		/// Grouping key supplied by the owner. Under employee grouping FillRecordSets looks it up
		/// as a user id, and GetProjectName treats a "~" in it as employee mode.
		/// </summary>
		public string sGroupFieldValue = "";
		public string sName = "";
		public string sEmployee = "";
		/// <summary>
		/// Replaced by GetOldestAndNewestTimeLogs on each Calc; with no logs it ends one year after
		/// or before now rather than at a log date.
		/// </summary>
		public DateTime NewestTimeLogDate = DateTime.Now;
		public DateTime OldestTimeLogDate = DateTime.Now;

		//calculations
		private double _dTotalHours = 0;
		/// <summary>
		/// Backing fields for the total properties. They are filled by the Query methods inside
		/// EnsureTotals, except in task mode, where QueryProjectTaskTime writes _dTotalCost
		/// directly.
		/// </summary>
		private double _dTotalCost = 0;
		private int _nPercentComplete = 0;
		private double _dDuration = 0;
		private double _dPerc = 0;
		/// <summary>
		/// Hours and client cost of timers still running, measured by Calc against the current
		/// time. EnsureTotals adds them to the stored totals so unsaved time still counts.
		/// </summary>
		private double dRunningHours = 0;
		private double dRunningCost = 0;
		/// <summary>
		/// Set only at the end of Calc. Until then EnsureTotals returns at once and the total
		/// properties return their backing fields unchanged.
		/// </summary>
		private bool bCalculated = false;
		/// <summary>
		/// Cleared by Calc and set by the first total read afterwards, so the database queries run
		/// once per Calc, not once per property read.
		/// </summary>
		private bool bTotalsReady = false;
		/// <summary>
		/// True when at least one log lacked a valid end time at the last Calc; it drives the
		/// "Timer" column and the "In Progress"/"Stopped" status fallback.
		/// </summary>
		public bool bTimerRunning = false;
		private string _sPerc = "";

		/// <summary>
		/// Shown as-is by the "Level" column.
		/// </summary>
		public int nLevel = 0;
		public bool bSummary = false;
		/// <summary>
		/// When this holds a ProjectSet, GetValueFromValueObject answers Name, Start, Status,
		/// Client, Due and Desc from it before the normal column switch runs.
		/// </summary>
		public object ValueObject = null;
		public string sProjectId = "";
		public string sProjectTaskId = "";
		public string sUserId = "";
		/// <summary>
		/// A fresh upper-case GUID string per instance, returned by GetGUID.
		/// </summary>
		public string sGuid = Guid.NewGuid().ToString().ToUpper();
		public string sDisplayName = "Work In Progress";
		public string sDisplayDesc = "Jobs and work in progress at this time";
		public string sImageName = "";

		/// <summary>
		/// Only the owner is stored; the totals stay at zero and the ids stay empty until Calc
		/// runs.
		/// </summary>
		public WipItem(WipData wd)
		{
			this.WipData = wd;
		}

		public string GetGUID()
		{
			return sGuid;
		}

		public string GetImageName()
		{
			return sImageName;
		}

		/// <summary>
		/// Looks the image up by sImageName through the shared Images helper.
		/// </summary>
		public Image GetImage()
		{
			return Images.GetImageStatic(sImageName);
		}

		public virtual string GetDisplayName()
		{
			return sDisplayName;
		}

		public virtual string GetDisplayDesc()
		{
			return sDisplayDesc;
		}

		/// <summary>
		/// Each total getter first runs EnsureTotals, so the first read after Calc triggers the
		/// queries. A value stored through a setter before that read is overwritten; one stored
		/// afterwards is kept until the next Calc.
		/// </summary>
		public double dTotalHours
		{
			get
			{
				EnsureTotals();
				return _dTotalHours;
			}
			set { _dTotalHours = value; }
		}

		public double dTotalCost
		{
			get
			{
				EnsureTotals();
				return _dTotalCost;
			}
			set { _dTotalCost = value; }
		}

		public int nPercentComplete
		{
			get
			{
				EnsureTotals();
				return _nPercentComplete;
			}
			set { _nPercentComplete = value; }
		}

		public double dDuration
		{
			get
			{
				EnsureTotals();
				return _dDuration;
			}
			set { _dDuration = value; }
		}

		/// <summary>
		/// Raw percentage before rounding; when the estimated duration is zero EnsureTotals leaves
		/// it at its current value.
		/// </summary>
		public double dPerc
		{
			get
			{
				EnsureTotals();
				return _dPerc;
			}
			set { _dPerc = value; }
		}

		/// <summary>
		/// Rounded percentage text such as "75%", built in EnsureTotals from nPercentComplete.
		/// </summary>
		public string sPerc
		{
			get
			{
				EnsureTotals();
				return _sPerc;
			}
			set { _sPerc = value; }
		}

		/// <summary>
		/// Lets the owner hand over an already loaded project record. Calc clears _ProjectSet in
		/// FillRecordSets, so a record set here before Calc is dropped.
		/// </summary>
		internal void SetProjectSet(ProjectSet Preloaded)
		{
			_ProjectSet = Preloaded;
		}

		/// <summary>
		/// Created read-only on first use. The record is queried by sProjectId only when
		/// FillRecordSets found ids; otherwise the getter caches an unqueried set whose GetValue
		/// calls the lookups rely on.
		/// </summary>
		private ProjectSet ProjectSet
		{
			get
			{
				if (_ProjectSet == null)
				{
					//lazy loaded
					_ProjectSet = new ProjectSet(WipData.GlobalVars);
					_ProjectSet.bReadOnly = true;
					if (bRecordSetIdsKnown)
					{
						_ProjectSet.QueryById(sProjectId);
					}
				}
				return _ProjectSet;
			}
			set { _ProjectSet = value; }
		}

		/// <summary>
		/// Same lazy, read-only pattern as ProjectSet, keyed by sProjectTaskId; there is no setter,
		/// so only FillRecordSets resets it.
		/// </summary>
		private ProjectTaskSet ProjectTaskSet
		{
			get
			{
				if (_ProjectTaskSet == null)
				{
					//lazy loaded
					_ProjectTaskSet = new ProjectTaskSet(WipData.GlobalVars);
					_ProjectTaskSet.bReadOnly = true;
					if (bRecordSetIdsKnown)
					{
						_ProjectTaskSet.QueryById(sProjectTaskId);
					}
				}
				return _ProjectTaskSet;
			}
		}

		/// <summary>
		/// Doubles each single quote so the value stays inside the quoted SQL literal built by the
		/// callers, for example O'Brien becomes O''Brien; null becomes "".
		/// </summary>
		private static string SqlEscape(string sValue)
		{
			return sValue == null ? "" : sValue.Replace("'", "''");
		}

		/// <summary>
		/// Must run before any total is read. The oldest/newest search comes first because
		/// FillRecordSets reads its ids from NewestTimeLog, and the running-timer loop needs
		/// nothing from either.
		/// </summary>
		public void Calc()
		{
			//calcs
			_dTotalHours = 0;
			_dTotalCost = 0;
			_nPercentComplete = 0;
			_dDuration = 0;
			dRunningHours = 0;
			dRunningCost = 0;
			bTimerRunning = false;
			bTotalsReady = false;

			GetOldestAndNewestTimeLogs();
			FillRecordSets();

			//get runnng timelogs
			int nTimeLogs = TimeLogs.Count;
			// Only logs without a valid end time are measured here; finished logs are counted by
			// the database sums in EnsureTotals.
			for (int i = 0; i < nTimeLogs; i++)
			{
				TaskSet tl = (TaskSet) TimeLogs[i];
				string sStartTime = tl.GetValue("StartTime");
				string sEndTime = tl.GetValue("EndTime");
				// A missing end time or one that is not a valid date both mean the timer is still
				// running.
				if (string.IsNullOrEmpty(sEndTime) || !Globals.IsValidDate(sEndTime))
				{
					//timer is running
					DateTime dtStart = Globals.StringToDateTime(sStartTime);
					// The current time is shifted into the log user's time zone before the stored
					// start is subtracted, so both sides are on the same clock. For example, a
					// start at 09:00 with a converted now of 10:30 gives 90 minutes.
					TimeSpan tsCompare = tl.ConvertDateWithUserTimeZone(DateTime.Now, false) - dtStart;
					// Truncates to whole seconds, and Math.Max turns a start that lies in the
					// future into zero. With 5400 seconds this gives 1.5 hours.
					double dHrs = Math.Max(0, (int) tsCompare.TotalSeconds)/(60.0*60);
					dRunningHours += dHrs;
					// Cost is the log's ClientRate times the running hours, for example 40 × 1.5 =
					// 60.
					double dRate = Globals.StringToDouble(tl.GetValue("ClientRate"));
					double dCost = dRate*dHrs;
					dRunningCost += dCost;
					bTimerRunning = true;
				}
			}

			bCalculated = true;
		}

		/// <summary>
		/// Runs at most once per Calc and does nothing before the first Calc. Hours, cost and
		/// duration are queried first, then the running-timer amounts are added, then the
		/// percentage is derived from the combined hours.
		/// </summary>
		private void EnsureTotals()
		{
			if (bTotalsReady || !bCalculated)
			{
				return;
			}

			// Set before the queries so a property read made inside them returns the backing field
			// instead of starting the queries again.
			bTotalsReady = true;
			QueryTotalHours();
			QueryTotalCost();
			QueryDuration();

			//add running total
			_dTotalHours += dRunningHours;
			_dTotalCost += dRunningCost;

			// The percentage uses actual hours over estimated hours. For example, 6 logged against
			// an estimate of 8 gives 75.
			if (_dDuration != 0)
			{
				_dPerc = (_dTotalHours*100)/_dDuration;
			}

			// Adding .5 before the int cast rounds to the nearest whole number for positive
			// values: 74.6 becomes 75 and 74.4 becomes 74.
			_nPercentComplete = (int) (_dPerc + .5);
			_sPerc = _nPercentComplete.ToString() + "%";
		}

		/// <summary>
		/// Without grouping, or without a project, the hours come from the newest log alone.
		/// Otherwise the job field decides whether the sum covers the whole project or one project
		/// task.
		/// </summary>
		private void QueryTotalHours()
		{
			if (WipData.DisplayOptions != null && WipData.DisplayOptions.bGroupRecords == false)
			{
				//do not group -- just display timelog summaries
				if (NewestTimeLog != null)
				{
					_dTotalHours = NewestTimeLog.GetDuration();
				}
				return;
			}

			//group records by job

			if (string.IsNullOrEmpty(sProjectId))
			{
				//can't do totals without a project
				if (NewestTimeLog != null)
				{
					_dTotalHours = NewestTimeLog.GetDuration();
				}
				return;
			}

			//get sum of time logs
			if (WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ ||
			    WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO)
			{
				string strVal;
				string strCost;
				// The owner's cached per-project sums are tried first. The SQL fallback sums the
				// Duration column, which holds seconds, over every log of the project.
				if (!WipData.TryGetProjectTimeLogSums(sProjectId, out strVal, out strCost))
				{
					strVal = new BaseDataSet(WipData.GlobalVars)
						{
							sDbTable = "Tasks"
						}.ExecuteSqlWithResult("SELECT SUM(Duration) AS RETURN_VALUE FROM Tasks WHERE ProjectId = '" +
						                       SqlEscape(sProjectId) + "'");
				}
				// Seconds to hours, for example 27000 gives 7.5.
				_dTotalHours = Globals.StringToDouble(strVal)/(60*60);
			}
			else if (WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK)
			{
				//sum project timelogs

				BaseDataSet ds = new BaseDataSet(WipData.GlobalVars);
				ds.sDbTable = "ProjectTasks";

				// In task mode the hours cover only logs of this project task when one is known,
				// and the whole project otherwise.
				if (!string.IsNullOrEmpty(sProjectTaskId))
				{
					string strVal = ds.ExecuteSqlWithResult(
						"SELECT SUM(Duration) AS RETURN_VALUE FROM Tasks WHERE ProjectTaskId = '" + SqlEscape(sProjectTaskId) + "'");
					_dTotalHours = Globals.StringToDouble(strVal)/(60*60);
				}
				else
				{
					string strVal = ds.ExecuteSqlWithResult(
						"SELECT SUM(Duration) AS RETURN_VALUE FROM Tasks WHERE ProjectId = '" + SqlEscape(sProjectId) + "'");
					_dTotalHours = Globals.StringToDouble(strVal)/(60*60);
				}
			}
		}

		/// <summary>
		/// Stored seconds for this user within the range, plus any running timer of the same user
		/// from TimeLogs, returned as a two-decimal string.
		/// </summary>
		private string QueryUserHours(string sUserId, DateTime Start, DateTime End)
		{
			//get sum of time logs
			string strVal = WipData.GetDurationSecondsSum(true, Start, End, sUserId);

			double dHrs = Globals.StringToDouble(strVal)/(60*60);

			// Running timers are matched by user id with a case-insensitive comparison and clipped
			// to the range before their seconds are added.
			int nTimeLogs = TimeLogs.Count;
			for (int i = 0; i < nTimeLogs; i++)
			{
				TaskSet tl = (TaskSet) TimeLogs[i];
				string sStartTime = tl.GetValue("StartTime");
				string sEndTime = tl.GetValue("EndTime");

				if (String.Compare(tl.GetValue("UserId"), sUserId, true) == 0)
				{
					if (string.IsNullOrEmpty(sEndTime) || !Globals.IsValidDate(sEndTime))
					{
						//timer is running
						DateTime dtStart = Globals.StringToDateTime(sStartTime);
						DateTime dtEnd = tl.ConvertDateWithUserTimeZone(DateTime.Now, false);
						// Count only the part of the running time that falls inside the requested range
						if (dtStart < Start) dtStart = Start;
						// Clipping example for a range of today 00:00 to tomorrow 00:00: a timer
						// started yesterday at 22:00, with a converted now of 01:00, counts as
						// 00:00 to 01:00, which is one hour. A timer that lies wholly outside the
						// range gives a negative span, which Math.Max turns into zero.
						if (dtEnd > End) dtEnd = End;
						TimeSpan tsCompare = dtEnd - dtStart;
						double dHrsToAdd = Math.Max(0, (int) tsCompare.TotalSeconds)/(60.0*60);
						dHrs += dHrsToAdd;
					}
				}
			}
			// Fixed two decimals, for example 1.5 becomes "1.50".
			return dHrs.ToString("F2");
		}

		/// <summary>
		/// Mirrors QueryUserHours but filters both the stored sum and the running timers by project
		/// id instead of user id.
		/// </summary>
		private string QueryProjectHours(string sProjectId, DateTime Start, DateTime End)
		{
			//get sum of time logs
			string strVal = WipData.GetDurationSecondsSum(false, Start, End, sProjectId);

			double dHrs = Globals.StringToDouble(strVal)/(60*60);

			int nTimeLogs = TimeLogs.Count;
			for (int i = 0; i < nTimeLogs; i++)
			{
				TaskSet tl = (TaskSet) TimeLogs[i];
				string sStartTime = tl.GetValue("StartTime");
				string sEndTime = tl.GetValue("EndTime");
				if (String.Compare(tl.GetValue("ProjectId"), sProjectId, true) == 0)
				{
					if (string.IsNullOrEmpty(sEndTime) || !Globals.IsValidDate(sEndTime))
					{
						//timer is running
						DateTime dtStart = Globals.StringToDateTime(sStartTime);
						DateTime dtEnd = tl.ConvertDateWithUserTimeZone(DateTime.Now, false);
						// Count only the part of the running time that falls inside the requested range
						if (dtStart < Start) dtStart = Start;
						if (dtEnd > End) dtEnd = End;
						TimeSpan tsCompare = dtEnd - dtStart;
						double dHrsToAdd = Math.Max(0, (int) tsCompare.TotalSeconds)/(60.0*60);
						dHrs += dHrsToAdd;
					}
				}
			}
			return dHrs.ToString("F2");
		}

		/// <summary>
		/// Feeds the "Today" and "Week" columns. Employee grouping measures the user from the
		/// newest log; every other grouping measures the project.
		/// </summary>
		private string QueryHours(DateTime Start, DateTime End)
		{
			//query either total hours for employee or hours for job record
			if (WipData.nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL)
			{
				return QueryUserHours(sUserId, Start, End);
			}
			return QueryProjectHours(sProjectId, Start, End);
		}

		/// <summary>
		/// Follows the same branch order as QueryTotalHours, so cost and hours always cover the
		/// same set of logs.
		/// </summary>
		private void QueryTotalCost()
		{
			//get sum of time logs
			if (WipData.DisplayOptions != null && WipData.DisplayOptions.bGroupRecords == false)
			{
				//do not group -- just display timelog summaries
				if (NewestTimeLog != null)
				{
					_dTotalCost = NewestTimeLog.GetCostClient();
				}
				return;
			}

			if (string.IsNullOrEmpty(sProjectId))
			{
				//can't do totals without a project
				if (NewestTimeLog != null)
				{
					_dTotalCost = NewestTimeLog.GetCostClient();
				}
				return;
			}

			string strVal;
			if (WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ ||
			    WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO)
			{
				//get sum of time logs
				string strHours;
				// Uses the same cached call as the hours query; only the cost output is used here.
				if (!WipData.TryGetProjectTimeLogSums(sProjectId, out strHours, out strVal))
				{
					strVal = new BaseDataSet(WipData.GlobalVars)
						{
							sDbTable = "Tasks"
						}.ExecuteSqlWithResult("SELECT SUM(CostClient) AS RETURN_VALUE FROM Tasks WHERE ProjectId = '" +
						                       SqlEscape(sProjectId) + "'");
				}
			}
			else
			{
				//sum project timelogs
				if (WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK && !string.IsNullOrEmpty(sProjectTaskId))
				{
					// In task mode the cost covers only this project task, as the hours do.
					long lActualWork = 0, lYtdActual = 0;
					double dCostSalary = 0;
					// Task-mode cost for one project task comes from QueryProjectTaskTime, which
					// writes _dTotalCost through ref. The return skips the string conversion
					// below.
					new TaskSet(WipData.GlobalVars).QueryProjectTaskTime(sProjectTaskId, ref lActualWork, ref lYtdActual, ref _dTotalCost, ref dCostSalary);
					return;
				}
				strVal = new BaseDataSet(WipData.GlobalVars)
					{
						sDbTable = "Tasks"
					}.ExecuteSqlWithResult("SELECT SUM(CostClient) AS RETURN_VALUE FROM Tasks WHERE ProjectId = '" +
					                       SqlEscape(sProjectId) + "'");
			}
			// Cost is already in currency, so no unit conversion is applied, unlike the hour sums.
			_dTotalCost = Globals.StringToDouble(strVal);
		}

		/// <summary>
		/// Estimated duration in hours. Without grouping, or without a project, it falls back to
		/// the newest log's duration; otherwise the job field picks between the project task
		/// estimates and the project's quoted duration.
		/// </summary>
		private void QueryDuration()
		{
			//get sum of time logs
			if (WipData.DisplayOptions != null && WipData.DisplayOptions.bGroupRecords == false)
			{
				//do not group -- just display timelog summaries
				if (NewestTimeLog != null)
				{
					_dDuration = NewestTimeLog.GetDuration();
				}
				return;
			}

			if (string.IsNullOrEmpty(sProjectId))
			{
				//can't do totals without a project
				if (NewestTimeLog != null)
				{
					_dDuration = NewestTimeLog.GetDuration();
				}
				return;
			}

			if (WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ ||
			    WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_WO)
			{
				//get total project quoted duration
				if (!string.IsNullOrEmpty(sProjectId))
				{
					BaseDataSet ds = new BaseDataSet(WipData.GlobalVars);
					ds.sDbTable = "ProjectTasks";

					//find out if project tasks exist
					string strVal;
					string strSum;
					// The cache returns both the task count and the sum. On a miss the count is
					// queried first, and the sum only if tasks exist.
					bool bHasProjectTasks = WipData.TryGetProjectTaskSums(sProjectId, out strVal, out strSum);
					if (!bHasProjectTasks)
					{
						strVal =
							ds.ExecuteSqlWithResult(
								"SELECT COUNT(*) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectId = '" + SqlEscape(sProjectId) + "'");
					}

					// When the project has tasks, their summed Duration is the estimate; with
					// none, the project's QuotedDuration is used. For example, two tasks of 14400
					// and 7200 seconds give 6.0 hours.
					long nTaskCount = Globals.StringToLong(strVal);
					if (nTaskCount > 0)
					{
						//get sum of project tasks
						strVal = bHasProjectTasks
							         ? strSum
							         : ds.ExecuteSqlWithResult(
								         "SELECT SUM(Duration) AS RETURN_VALUE FROM ProjectTasks WHERE ProjectId = '" + SqlEscape(sProjectId) + "'");
						// StringToLong followed by a division by 3600.0 keeps fractions, so 5400
						// seconds becomes 1.5 hours.
						_dDuration = Globals.StringToLong(strVal)/(60.0*60);
					}
					else
					{
						if (!WipData.TryGetProjectQuotedDuration(sProjectId, out strVal))
						{
							strVal =
								ds.ExecuteSqlWithResult("SELECT QuotedDuration AS RETURN_VALUE FROM Projects WHERE GUID = '" +
								                        SqlEscape(sProjectId) + "'");
						}

						_dDuration = Globals.StringToLong(strVal)/(60.0*60);
					}
				}
			}
			else if (WipData.nJobField == WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK)
			{
				//get sum of time logs
				BaseDataSet ds = new BaseDataSet(WipData.GlobalVars);
				ds.sDbTable = "ProjectTasks";

				// In task mode the estimate is the project task's own Duration, or the project's
				// QuotedDuration when no task id was found.
				if (!string.IsNullOrEmpty(sProjectTaskId))
				{
					//get estimated hours
					string strVal =
						ds.ExecuteSqlWithResult("SELECT Duration AS RETURN_VALUE FROM ProjectTasks WHERE GUID = '" +
						                        SqlEscape(sProjectTaskId) + "'");
					_dDuration = Globals.StringToLong(strVal)/(60.0*60);
				}
				else
				{
					string strVal =
						ds.ExecuteSqlWithResult("SELECT QuotedDuration AS RETURN_VALUE FROM Projects WHERE GUID = '" + SqlEscape(sProjectId) +
						                        "'");
					_dDuration = Globals.StringToLong(strVal)/(60.0*60);
				}
			}
		}

		/// <summary>
		/// A linear scan over TimeLogs. With an empty list both logs stay null and the dates stay
		/// one year either side of now.
		/// </summary>
		private void GetOldestAndNewestTimeLogs()
		{
			NewestTimeLog = null;
			OldestTimeLog = null;
			NewestTimeLogDate = DateTime.Now.AddYears(-1);
			OldestTimeLogDate = DateTime.Now.AddYears(1);

			int nTimeLogs = TimeLogs.Count;
			for (int i = 0; i < nTimeLogs; i++)
			{
				TaskSet tl = (TaskSet) TimeLogs[i];
				DateTime dtStart = tl.GetValueAsDateTime("StartTime");
				string s = tl.GetDescription();

				// The first log seeds both the newest and the oldest slot, so later comparisons
				// always have a log to compare against.
				if (NewestTimeLog == null)
				{
					NewestTimeLog = tl;
					NewestTimeLogDate = dtStart;
				}

				if (OldestTimeLog == null)
				{
					OldestTimeLog = tl;
					OldestTimeLogDate = dtStart;
				}

				// The stored dates are re-read from the current holders on each pass before
				// comparing.
				NewestTimeLogDate = NewestTimeLog.GetValueAsDateTime("StartTime");
				OldestTimeLogDate = OldestTimeLog.GetValueAsDateTime("StartTime");

				// Both comparisons are strict, so among logs with equal start times the one met
				// first in the list is kept.
				if (dtStart > NewestTimeLogDate)
				{
					NewestTimeLog = tl;
					NewestTimeLogDate = dtStart;
				}
				if (OldestTimeLogDate > dtStart)
				{
					OldestTimeLog = tl;
					OldestTimeLogDate = dtStart;
				}
			}
		}

		/// <summary>
		/// Clears the cached record sets so the lazy getters reload them for the ids found in this
		/// Calc. It must run after GetOldestAndNewestTimeLogs.
		/// </summary>
		private void FillRecordSets()
		{
			_ProjectSet = null;
			_ProjectTaskSet = null;
			bRecordSetIdsKnown = false;

			//get info fromwhich records are involved
			if (WipData.nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPL)
			{
				// Under employee grouping the employee name comes from the group key, even when
				// there are no logs.
				sEmployee = GetUserNameById(sGroupFieldValue);
			}

			if (NewestTimeLog == null)
			{
				return;
			}

			// Ids are copied only from the newest log; the other logs in the row are not
			// consulted.
			sProjectId = NewestTimeLog.GetValue("ProjectID");
			sProjectTaskId = NewestTimeLog.GetValue("ProjectTaskID");
			sUserId = NewestTimeLog.GetValue("UserID");

			//store ids to use on querybyid later
			bRecordSetIdsKnown = true;

			//set employee
			if (WipData.nGroup != WipData.WIP_GROUP.WIP_GROUP_EMPL)
			{
				// Outside employee grouping the employee is the user of the newest log.
				sEmployee = GetUserNameById(sUserId);
			}
		}

		/// <summary>
		/// The owner's cached name is tried first; on a miss, a read-only UserSet is queried by id
		/// and its "User" field is returned.
		/// </summary>
		private string GetUserNameById(string sId)
		{
			string sUser;
			if (WipData.TryGetUserName(sId, out sUser))
			{
				return sUser;
			}

			UserSet userset = new UserSet(WipData.GlobalVars);
			userset.bReadOnly = true;
			userset.QueryById(sId);
			return userset.GetValue("User");
		}

		/// <summary>
		/// Falls back from the grouping name to the newest log's description, then to "[None]", so
		/// the result is never empty.
		/// </summary>
		public string GetName()
		{
			string s = GetNameByGroup();
			if (string.IsNullOrEmpty(s))
			{
				if (NewestTimeLog != null)
				{
					s = NewestTimeLog.GetDescription();
				}
			}
			if (string.IsNullOrEmpty(s))
			{
				s = "[None]";
			}
			return s;
		}

		/// <summary>
		/// The grouping setting chooses the name source; any grouping not listed falls through to
		/// the project name.
		/// </summary>
		public string GetNameByGroup()
		{
			switch (WipData.nGroup)
			{
				case WipData.WIP_GROUP.WIP_GROUP_PROJ:
					return GetProjectName();
				case WipData.WIP_GROUP.WIP_GROUP_EMPL:
					return GetEmployeeName();
				case WipData.WIP_GROUP.WIP_GROUP_ASSY:
					return GetAssemblyLineNames();
				case WipData.WIP_GROUP.WIP_GROUP_SOON:
					return sName;
				default:
					return GetProjectName();
			}
		}

		public string GetProjectName()
		{
			if (NewestTimeLog == null)
			{
				return "";
			}

			//some multiple users were taking too long to process (this told me they were not really using this field combination), so I am putting a flag in to check for multiple users in this field
			//we need to know this mode for the employee resource view.
			bool bEmployeeMode = sGroupFieldValue.Contains("~");

			if (WipData.nGroup == WipData.WIP_GROUP.WIP_GROUP_EMPR & bEmployeeMode)
			{
				return NewestTimeLog.GetUserName();
			}
			// The job field setting chooses the name source. PROJ and TASK read through the lazy
			// record sets, which may query the database on first use.
			switch (WipData.nJobField)
			{
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_PROJ:
					return ProjectSet.GetValue("Name");
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT1:
					return NewestTimeLog.GetValue("UserText1");
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT2:
					return NewestTimeLog.GetValue("UserText2");
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TEXT3:
					return NewestTimeLog.GetValue("UserText3");
				case WipData.WIP_PROJ_FIELD.WIP_PROJ_FIELD_TASK:
					return ProjectTaskSet.GetValue("Name");
				default:
					return NewestTimeLog.GetProjectName();
			}
		}

		private string GetEmployeeName()
		{
			//get it here
			return sEmployee.Trim();
		}

		/// <summary>
		/// The department field setting picks between the project's department, the newest log
		/// user's group, and one of the three user text fields.
		/// </summary>
		private string GetDept()
		{
			if (NewestTimeLog == null)
			{
				return "";
			}

			switch (WipData.nDeptField)
			{
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_PROJ:
					return ProjectSet.GetDepartmentName();
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_USER:
					return NewestTimeLog.GetGroupName();
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT1:
					return NewestTimeLog.GetValue("UserText1");
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT2:
					return NewestTimeLog.GetValue("UserText2");
				case WipData.WIP_DEPT_FIELD.WIP_DEPT_FIELD_TEXT3:
					return NewestTimeLog.GetValue("UserText3");
				default:
					return "";
			}
		}

		/// <summary>
		/// When the configured field is empty, the status is reported from the running-timer flag
		/// set by Calc.
		/// </summary>
		private string GetStatus()
		{
			string s = GetStatusRaw();
			if (string.IsNullOrEmpty(s))
			{
				if (bTimerRunning)
				{
					return "In Progress";
				}
				return "Stopped";
			}
			return s;
		}

		/// <summary>
		/// Returns "" with no newest log, so GetStatus then falls back to "In Progress" or
		/// "Stopped".
		/// </summary>
		private string GetStatusRaw()
		{
			if (NewestTimeLog == null)
			{
				return "";
			}

			switch (WipData.nStatusField)
			{
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_PROJ:
					return ProjectSet.GetValue("Status");
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT1:
					return NewestTimeLog.GetValue("UserText1");
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT2:
					return NewestTimeLog.GetValue("UserText2");
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TEXT3:
					return NewestTimeLog.GetValue("UserText3");
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TASK:
				case WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TNAM:
					// TASK and TNAM share this branch. Without a project task id both report the
					// project's status; with one, TASK reads the task's status and TNAM reads its
					// name.
					if (string.IsNullOrEmpty(sProjectTaskId))
					{
						return ProjectSet.GetValue("Status");
					}
					//lets get task fom projecttask record
					if (WipData.nStatusField == WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TASK)
					{
						return ProjectTaskSet.GetValue("Status");
					}
					if (WipData.nStatusField == WipData.WIP_STAT_FIELD.WIP_STAT_FIELD_TNAM)
					{
						return ProjectTaskSet.GetValue("Name");
					}
					return "";
				default:
					return "";
			}
		}

		/// <summary>
		/// Returns "" without a project id, so no project query is made for rows with no job.
		/// </summary>
		private string GetAssemblyLineNames()
		{
			if (string.IsNullOrEmpty(sProjectId))
			{
				return "";
			}
			return ProjectSet.GetAssemblyLineNames();
		}

		private string GetLocation()
		{
			if (NewestTimeLog == null)
			{
				return "";
			}
			return NewestTimeLog.GetValue("Location");
		}

		private string GetDevice()
		{
			if (NewestTimeLog == null)
			{
				return "";
			}
			return NewestTimeLog.GetValue("Device");
		}

		/// <summary>
		/// FinishDate is returned as the stored string, with no date formatting.
		/// </summary>
		private string GetDueDate()
		{
			if (string.IsNullOrEmpty(sProjectId))
			{
				return "";
			}
			return ProjectSet.GetValue("FinishDate");
		}

		/// <summary>
		/// Builds a comma-separated list of distinct user names from the logs, in list order. For
		/// example, logs by users A, B and A give "A, B".
		/// </summary>
		private string GetEmployeeNames(bool bActiveTimersOnly)
		{
			string s = "";
			ArrayList arrEmployeeNames = new ArrayList();

			int nTimeLogs = TimeLogs.Count;
			for (int i = 0; i < nTimeLogs; i++)
			{
				TaskSet tl = (TaskSet) TimeLogs[i];
				string sUserId = tl.GetValue("UserId");
				if (string.IsNullOrEmpty(sUserId))
				{
					continue;
				}

				// With bActiveTimersOnly, logs whose timer is not running are skipped.
				if (bActiveTimersOnly)
				{
					if (!tl.IsThisTimelogRunning())
					{
						continue;
					}
				}

				// A user record is fetched for each log that passes the filters, including repeats
				// of the same user; only the name list removes duplicates.
				BaseDataSet ds = new BaseDataSet(WipData.GlobalVars);
				UserSet user = ds.GetUserSet(sUserId, false);
				if (user != null)
				{
					string sUser = user.GetName();
					if (!string.IsNullOrEmpty(sUser))
					{
						//add to list if not already there
						if (arrEmployeeNames.IndexOf(sUser) < 0)
						{
							arrEmployeeNames.Add(sUser);
							if (!string.IsNullOrEmpty(s))
							{
								s += ", ";
							}
							s += sUser;
						}
					}
				}
			}

			return s;
		}

		/// <summary>
		/// Runs the named script against the newest log; a script that QueryByName does not find
		/// yields "".
		/// </summary>
		private string GetScriptResult(string sScriptName)
		{
			if (NewestTimeLog == null)
			{
				return "";
			}

			ScriptSet sc = new ScriptSet(WipData.GlobalVars);
			if (!string.IsNullOrEmpty(sc.QueryByName(sScriptName)))
			{
				return sc.Run(NewestTimeLog);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Script and custom timelog columns return early, without truncation or shading. All other
		/// columns go through GetValueByColumnName; then "% Status" gets its background colour, and
		/// long values are cut to 50 characters.
		/// </summary>
		public string GetColumnValues(GridColumn GridColumn, out string sHexBkColor)
		{
			sHexBkColor = "";

			string sColumnName = GridColumn.sHeader;
			string strVal = "";
			if (sColumnName == "Name")
			{
				strVal = GetName();
			}
			if (sColumnName == "Employee")
			{
				strVal = sEmployee;
			}
			if (sColumnName == "Level")
			{
				strVal = nLevel.ToString();
			}

			//get database value for script columns
			if (WipData.IsScriptDbColumn(GridColumn))
			{
				// The "SCPT~" prefix is stripped to get the script name, for example "SCPT~Total"
				// gives "Total". Without a newest log, a blank TaskSet evaluates the script.
				string sScriptName = GridColumn.sDbColumn.Remove(0, "SCPT~".Length);
				if (NewestTimeLog != null)
				{
					return NewestTimeLog.GetScriptValue(sScriptName, WipData.DisplayOptions);
				}
				return new TaskSet(WipData.GlobalVars).GetScriptValue(sScriptName, WipData.DisplayOptions);
			}

			//get database values for custom timelog columns
			if (WipData.IsCustomTimelogDbColumn(sColumnName))
			{
				// Custom timelog columns read the mapped database column of the newest log, and
				// are "" without one.
				if (NewestTimeLog == null)
				{
					return "";
				}
				return NewestTimeLog.GetValue(WipData.GetCustomTimelogDbColumn(sColumnName));
			}

			//normal columns use the wip item value hash
			strVal = GetValueByColumnName(sColumnName);

			//shade background of % complete
			if (sColumnName == "% Status")
			{
				// The shaded-cell key is the row index of this item in the owner's list and the
				// column index among the displayed columns, for example "3,5".
				int row = WipData.WipItems.IndexOf(this);
				int col = WipData.DisplayOptions.Columns.DisplayGridColumns.IndexOf(GridColumn);
				string id = row + "," + col;

				// Three colours are chosen by percent complete: below 75, from 75 to 99, and 100
				// or above.
				long color = nPercentComplete < 75
				             	? 0xFF00AA00
				             	: (nPercentComplete >= 75 && nPercentComplete < 100
				             	   	? 0xFFEEEE00
				             	   	: 0xFFFF0000);

				// The long is formatted as hex, parsed into a Color and formatted again, so the
				// returned string is what ColorToHexString produces, without the "#".
				sHexBkColor = color.ToString("X");

				//convert to hex, then to Color
				Color NewColor = cysafen.Globals.FromHex(sHexBkColor);

				//convert back to fix up the 'A' issue I have with colors
				sHexBkColor = cysafen.Globals.ColorToHexString(NewColor).Replace("#", "");

				// The shaded-cell map entry is replaced or added under its key; any exception
				// while updating it is ignored, and the cell still gets its returned colour.
				try
				{
					if (WipData.DataGridViewAttributes.ShadedCells.ContainsKey(id))
					{
						WipData.DataGridViewAttributes.ShadedCells[id] = color;
					}
					else
					{
						WipData.DataGridViewAttributes.ShadedCells.Add(id, color);
					}
				}
				catch (Exception)
				{
					//okay
				}
			}

			//truncate long job names
			if (!string.IsNullOrEmpty(strVal))
			{
				// Values longer than 50 characters keep their first 50 characters and gain "...",
				// so a 60-character name shows as 53 characters.
				if (strVal.Length > 50)
				{
					strVal = strVal.Substring(0, 50) + "...";
				}
			}

			return strVal;
		}

		/// <summary>
		/// A ProjectSet in ValueObject is consulted first. Otherwise the column header selects the
		/// source, and a header not listed in the switch yields "".
		/// </summary>
		public string GetValueByColumnName(string sColumn)
		{
			string s = "";
			bool bHasValue;

			//allow subclasses to override value from value object field
			s = GetValueFromValueObject(sColumn, out bHasValue);
			if (bHasValue)
			{
				return s;
			}

			// These header strings must match the names used in GetPropertyDescriptors and in the
			// grid column headers; a header missing here shows as an empty column.
			switch (sColumn)
			{
				//NOTE: Columns can disappear if below is not properly updated
				case "% Complete":
					s = nPercentComplete + "%";
					break;
				case "% Status":
					s = nPercentComplete + "%";
					break;
				case "Actual hrs":
					s = dTotalHours.ToString("F2");
					break;
				case "Assy line":
					s = GetAssemblyLineNames();
					break;
				case "Client":
					s = NewestTimeLog != null ? NewestTimeLog.GetClientName() : "";
					break;
				case "Cost":
					s = dTotalCost.ToString("F2");
					break;
				case "Desc":
					s = NewestTimeLog != null ? NewestTimeLog.GetValue("Desc") : "";
					break;
				case "Device":
					s = GetDevice();
					break;
				case "Dept":
					s = GetDept();
					break;
				case "Duration":
					s = dDuration.ToString("F2");
					break;
				case "Due":
					s = GetDueDate();
					break;
				case "Employee":
					s = sEmployee;
					break;
				case "Employees":
					s = GetEmployeeNames(false);
					break;
				case "Employees active":
					s = GetEmployeeNames(true);
					break;
				case "Job":
					s = GetProjectName();
					break;
				case "Last activity":
					s = NewestTimeLog != null ? NewestTimeLog.GetValue("Modified") : "";
					break;
				case "Level":
					s = nLevel.ToString();
					break;
				case "Location":
					s = GetLocation();
					break;
				case "Name":
					s = GetName();
					break;
				case "Script":
					s = GetScriptResult(sColumn);
					break;
				case "Started":
					s = OldestTimeLog != null ? OldestTimeLog.GetValue("StartTime") : "";
					break;
				case "Subproject":
					s = NewestTimeLog != null ? NewestTimeLog.GetSubprojectName() : "";
					break;
				case "Start":
					s = "";
					break;
				case "Status":
					s = GetStatus();
					break;
				case "Task":
					s = NewestTimeLog != null ? NewestTimeLog.GetProjectTaskName() : "";
					break;
				case "Timer":
					s = bTimerRunning ? "Yes" : "No";
					break;
				case "Today":
					// Today's hours run from the start of today up to the start of tomorrow.
					s = QueryHours(Globals.GetToday(), Globals.GetTomorrow());
					break;
				case "Week":
					// This week's hours run from the start of the week up to the start of
					// tomorrow, so they include all of today.
					s = QueryHours(Globals.GetThisWeek(), Globals.GetTomorrow());
					break;
			}

			// Lookups such as GetValue may return null; the grid always receives a string.
			if (s == null)
			{
				s = "";
			}

			return s;
		}

		/// <summary>
		/// Sets bHasValue only for the six project columns it knows, so other columns fall through
		/// to the normal switch. Subclasses can call it from overrides.
		/// </summary>
		protected string GetValueFromValueObject(string sColumn, out bool bHasValue)
		{
			bHasValue = false;
			if (ValueObject == null)
			{
				return "";
			}

			string s = "";

			//handle project treeview
			ProjectSet ps = ValueObject as ProjectSet;
			if (ps != null)
			{
				bHasValue = true;
				switch (sColumn)
				{
					case "Name":
						s = ps.GetName();
						break;
					case "Start":
						s = ps.GetStartDate().ToShortDateString();
						break;
					case "Status":
						s = ps.GetValue("Status");
						break;
					case "Client":
						s = ps.GetClientName();
						break;
					case "Due":
						s = ps.GetFinishDate().ToShortDateString();
						break;
					case "Desc":
						s = ps.GetValue("Description");
						break;
					default:
						bHasValue = false; //not found, let subclass resolve it
						break;
				}
			}

			if (s == null)
			{
				s = "";
			}

			return s;
		}

		#region Menu Operations

		/// <summary>
		/// The first item is a header for this row with a Properties entry. The menus of the
		/// related project, project task and user records are appended when those records are found
		/// by the ids from Calc.
		/// </summary>
		public List<MenuCmdItem> GetSingleRecordMenuCmdItems(WipItem SelectedWipItem, cysafen.AppContext AppContext)
		{
			List<MenuCmdItem> cmditems = new List<MenuCmdItem>();

			MenuCmdItem itm = new MenuCmdItem("Wip Item: " + GetProjectName(), Images.RECORD_PROJECTTASK_ENABLED, null,
			                                  null, null, null);
			itm.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, null, null, null, null));
			cmditems.Add(itm);

			//get related records
			ProjectSet proj = new BaseDataSet(WipData.GlobalVars).GetProjectSet(sProjectId, false);
			// GetProjectSet may return null, for example when no record matches the id, and the
			// project's menu is then left out.
			if (proj != null)
			{
				List<MenuCmdItem> itms = proj.GetSingleRecordMenuCmdItems(null, AppContext);
				cmditems.AddRange(itms);
			}

			ProjectTaskSet projtask = new BaseDataSet(WipData.GlobalVars).GetProjectTaskSet(sProjectTaskId, false);
			if (projtask != null)
			{
				List<MenuCmdItem> itms = projtask.GetSingleRecordMenuCmdItems(null, AppContext);
				cmditems.AddRange(itms);
			}

			UserSet userset = new BaseDataSet(WipData.GlobalVars).GetUserSet(sUserId, false);
			if (userset != null)
			{
				List<MenuCmdItem> itms = userset.GetSingleRecordMenuCmdItems(null, AppContext);
				cmditems.AddRange(itms);
			}

			return cmditems;
		}

		/// <summary>
		/// Returns an empty list, so no menu items are offered when no record is selected.
		/// </summary>
		public static List<MenuCmdItem> GetNonRecordMenuCmdItems(cysafen.AppContext AppContext)
		{
			//NOTE: Development: Right now there are no right click menu options programmed for this record
			return new List<MenuCmdItem>();
		}

		/// <summary>
		/// Makes no change; the out parameter is always "".
		/// </summary>
		public void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, out string sNewRecordId)
		{
			sNewRecordId = "";
		}

		#endregion

		#region Property Grid support

		/// <summary>
		/// The property grid reads the same values as the grid columns, keyed by column name.
		/// </summary>
		public virtual object GetPropertyObjectValue(string sDbColumn)
		{
			return GetValueByColumnName(sDbColumn);
		}

		/// <summary>
		/// Edits made through the property grid are not stored for this type.
		/// </summary>
		public virtual void SetPropertyObjectValue(string sDbColumn, object obj)
		{
		}

		public virtual TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn,
		                                                                                     bool bAddAllOption, bool bAddNoneOption)
		{
			//none for wipitem
			return new TypeConverter.StandardValuesCollection(new ArrayList());
		}

		/// <summary>
		/// Returns false for every column, leaving editing to SetPropertyObjectValue, which stores
		/// nothing.
		/// </summary>
		public virtual bool GetPropertyReadOnly(string sDbColumn)
		{
			return false;
		}

		/// <summary>
		/// A null or empty include list returns every descriptor. Otherwise a descriptor is kept
		/// when its column name or property name is in the list.
		/// </summary>
		public virtual List<WipItemPropertyDescriptor> GetPropertyDescriptors(ArrayList IncludePropertyNames)
		{
			List<WipItemPropertyDescriptor> propertydescriptors = GetPropertyDescriptors();

			if (IncludePropertyNames == null || IncludePropertyNames.Count == 0)
			{
				//fast
				return propertydescriptors;
			}

			List<WipItemPropertyDescriptor> retlist = new List<WipItemPropertyDescriptor>();

			foreach (WipItemPropertyDescriptor descriptor in propertydescriptors)
			{
				if (IncludePropertyNames.IndexOf(descriptor.sDbColumn) >= 0 || IncludePropertyNames.IndexOf(descriptor.sProperty) >= 0)
				{
					retlist.Add(descriptor);
				}
			}
			return retlist;
		}

		/// <summary>
		/// Drops descriptors whose PropertyKindFilterListAttribute matches one of the excluded
		/// kinds; descriptors without that attribute are always kept.
		/// </summary>
		public virtual List<WipItemPropertyDescriptor> ExcludePropertiesByKind(List<WipItemPropertyDescriptor> List,
		                                                                       ArrayList ExcludePropertyKinds)
		{
			if (ExcludePropertyKinds == null || ExcludePropertyKinds.Count == 0)
			{
				//fast
				return List;
			}

			List<WipItemPropertyDescriptor> retval = new List<WipItemPropertyDescriptor>();

			foreach (WipItemPropertyDescriptor descriptor in List)
			{
				// Only the first attribute of this type on a descriptor is checked.
				PropertyKindFilterListAttribute attr =
					descriptor.Attributes.OfType<PropertyKindFilterListAttribute>().FirstOrDefault();
				if (attr == null || attr.HasFilter(ExcludePropertyKinds) == false)
				{
					retval.Add(descriptor);
				}
			}

			return retval;
		}

		/// <summary>
		/// Every name passed here must also be a case in GetValueByColumnName, or its property
		/// shows empty. Categories sort by their second argument (1, 2, then 10), and
		/// PropertyOrderAttribute orders entries within a category.
		/// </summary>
		public List<WipItemPropertyDescriptor> GetPropertyDescriptors()
		{
			//NOTE: THIS ****MUST*** BE KEPT IN SYNCH WITH wIPdATA.GetPropertyDescriptors()

			List<WipItemPropertyDescriptor> descriptors = new List<WipItemPropertyDescriptor>();

			descriptors.Add(new WipItemPropertyDescriptor(this, "Name", "Name",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Name"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(1)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Desc", "Desc",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Desciption of work"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(2)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Job", "Job",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Job"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(3)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Client", "Client",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Client"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(4)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Employee", "Employee",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Employee"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(5)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Task", "Task",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Task"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(6)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Subproject", "Subproject",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Subproject"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(7)
			                                              	}));
			// Timer category: timer state, estimate, actual hours, start and activity times,
			// period hours and percent complete.
			descriptors.Add(new WipItemPropertyDescriptor(this, "Timer", "Timer",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Timer"), new BrowsableAttribute(true),
			                                              		new PropertyOrderAttribute(1)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Duration", "Duration",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Estimated duration"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(2)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Actual hrs", "Actual hrs",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Actual hours logged"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(3)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Started", "Started",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Oldest start time"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(4)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Last activity", "Last activity",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Newest start time"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(5)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Today", "Today",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Hours for today"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(6)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Week", "Week",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Hours for this week"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(7)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "% Complete", "% Complete",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Timer", 2, 15), new DescriptionAttribute("Percentage completion"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(8)
			                                              	}));
			// Extras category: contributors, due date, cost, department, location, device,
			// assembly line and script result.
			descriptors.Add(new WipItemPropertyDescriptor(this, "Employees", "Employees",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Employees contributing to job"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(1)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Employees active", "Employees active",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Employees actively on job"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(2)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Due", "Due",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Due date"), new BrowsableAttribute(true),
			                                              		new PropertyOrderAttribute(3)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Cost", "Cost",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Client billable cost"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(4)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Dept", "Dept",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Department work was performed in"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(5)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Location", "Location",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Location work was performed in"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(6)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Device", "Device",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Device or machine work was performed on"),
			                                              		new BrowsableAttribute(true), new PropertyOrderAttribute(7)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Assy line", "Assy line",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Assembly line"), new BrowsableAttribute(true),
			                                              		new PropertyOrderAttribute(8)
			                                              	}));
			descriptors.Add(new WipItemPropertyDescriptor(this, "Script", "Script",
			                                              new Attribute[]
			                                              	{
			                                              		new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Scipt results"), new BrowsableAttribute(true),
			                                              		new PropertyOrderAttribute(9)
			                                              	}));

			return descriptors;
		}

		#endregion
	}
}
