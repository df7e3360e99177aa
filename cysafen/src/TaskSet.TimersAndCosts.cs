using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Threading;

namespace cysafen
{
	/// <summary>
	/// Derived data set class is defined in this file.
	/// When possible keep generic logic in the base class BaseDataSet
	/// </summary>
	public partial class TaskSet : BaseDataSet
	{
		/// <summary>
		/// Clones the user's first recent timelog as a new running timer. Failing that, it starts
		/// one from the selected record's project context. The new ID is returned through
		/// sNewTimelogId.
		/// </summary>
		public bool StartTimerFromRecentTimelog(string sUserId, BaseDataSet SelectedRecord, out string sNewTimelogId)
		{
			sNewTimelogId = "";

			// Get user's timelogs
			TaskSet TaskList = new TaskSet(GlobalVars);
			// The window runs from 14 days back to 1 day ahead of now. The first row returned is
			// the one cloned.
			if (TaskList.QueryByValues(System.DateTime.Now.AddDays(-14), System.DateTime.Now.AddDays(1), sUserId, "", "", "", "", "", "") != 0)
			{
				// Clone first one
				string sId = TaskList.GetValue("GUID");
				TaskSet Timelog = GetTimelogSet(sId, false);
				if (Timelog != null)
				{
					TaskSet CloneTimelog = Timelog.Duplicate() as TaskSet;
					if (CloneTimelog != null)
					{
						// Initialize new timelog
						DateTime NowUserTime = CloneTimelog.ConvertDateWithUserTimeZone(DateTime.Now, false);
						CloneTimelog.SetValue("StartTime", NowUserTime.ToString());
						// A null EndTime with a zero Duration is what marks the clone as a running
						// timer.
						CloneTimelog.SetValue("EndTime", null);
						CloneTimelog.SetValue("Duration", 0);
						CloneTimelog.SetValue("EntryType", 1);  // 0 = Manual entry; 1 = Timer

						// Costs are recomputed after Duration is reset, so they come out as zero.
						// If the copied row is marked billed, its old cost values are kept.
						CloneTimelog.UpdateCostValues();

						CloneTimelog.sHistoryHint = "SR";

						// Save
						CloneTimelog.Update();

						sNewTimelogId = CloneTimelog.GetGUID();

						return true;
					}
				}
			}

			// If there are no recent timelogs for this user,
			// start timer using Project Task and other Selected Record info
			string sProjId = "", sSubprojId = "", sCatId = "", sTaskId = "";

			// Get selection context -- Project, Subproject, Category, Project Task
			if (SelectedRecord != null)
			{
				// At most one branch below runs, and the first matching type wins.
				TaskSet mTaskRecord = SelectedRecord as TaskSet;
				ProjectTaskSet mProjectTaskRecord = SelectedRecord as ProjectTaskSet;
				ProjectSet mProjectRecord = SelectedRecord as ProjectSet;
				SubprojectSet mSubprojectRecord = SelectedRecord as SubprojectSet;

				if (mTaskRecord != null)
				{
					sProjId = mTaskRecord.GetProjectId();
					sSubprojId = mTaskRecord.GetSubprojectId();
					sCatId = mTaskRecord.GetCategoryId();
					sTaskId = mTaskRecord.GetProjectTaskId();
				}
				else if (mProjectTaskRecord != null)
				{
					sProjId = mProjectTaskRecord.GetProjectId();
					sSubprojId = mProjectTaskRecord.GetSubprojectId();
					sCatId = mProjectTaskRecord.GetCategoryId();
					sTaskId = mProjectTaskRecord.GetGUID();
				}
				else if (mProjectRecord != null)
				{
					sProjId = mProjectRecord.GetGUID();
				}
				else if (mSubprojectRecord != null)
				{
					sProjId = mSubprojectRecord.GetProjectId();
					sSubprojId = mSubprojectRecord.GetGUID();
				}
			}

			// This path is reached when there is no recent timelog or the clone could not be made.
			// Levels the selection does not supply are passed as empty IDs.
			return StartTimerByValues(sUserId, sProjId, sSubprojId, sCatId, sTaskId,
				ref sNewTimelogId, 0);
		}

		/// <summary>
		/// Create a new timer by copying recent timers
		/// </summary>
		/// <param name="TaskSetSrc"></param>
		/// <returns></returns>
		public bool StartTimerByCopy(TaskSet TaskSetSrc)
		{
			if (TaskSetSrc == null)
				return false;

			TaskSet newTaskSet = new TaskSet(GlobalVars);

			TaskSet CopyRecord = newTaskSet.CopyRecord(TaskSetSrc);
			if (CopyRecord == null)
				return false;

			// Set Start to today
			CopyRecord.SetValue("StartTime", CopyRecord.ConvertDateWithUserTimeZone(System.DateTime.Now, false).ToString());
			CopyRecord.SetValue("EndTime", null);
			CopyRecord.SetValue("Duration", "0");
			CopyRecord.SetValue("Qty", "0");

			CopyRecord.UpdateCostValues();

			CopyRecord.sHistoryHint = "SC";
			CopyRecord.Update();

			return true;
		}

		/// <summary>
		/// Create a new timer by copying a project task
		/// </summary>
		/// <param name="ProjectTaskSet"></param>
		/// <param name="sNewTimerId"></param>
		/// <returns></returns>
		public bool StartTimerByCopy(ProjectTaskSet ProjectTaskSet, out string sNewTimerId)
		{
			sNewTimerId = "";
			if (ProjectTaskSet == null)
				return false;

			TaskSet newTaskSet = new TaskSet(GlobalVars);

			TaskSet CopyRecord = newTaskSet.CopyRecord(ProjectTaskSet);

			// The current user should own this timer
			if (GlobalVars.UserLogin != null)
			{
				// With no logged-in user, UserId keeps whatever the copy set.
				CopyRecord.SetValue("UserId", GlobalVars.UserLogin.sUserId);
			}

			// Set Start to today
			DateTime Now = CopyRecord.ConvertDateWithUserTimeZone(System.DateTime.Now, false);
			CopyRecord.SetValue("StartTime", Now.ToString());

			// The new timer's description is the project task name.
			CopyRecord.SetValue("Desc", ProjectTaskSet.GetName());
			CopyRecord.SetValue("EndTime", null);
			CopyRecord.SetValue("Duration", "0");

			CopyRecord.UpdateCostValues();

			CopyRecord.sHistoryHint = "SC";
			CopyRecord.Update();

			sNewTimerId = CopyRecord.GetGUID();
			return true;
		}

		public void StopAllTimersByValues(string sUserId, string sProjectId, string sProjectTaskId, out string sResults)
		{
			sResults = "";

			// Get timers
			TaskSet ts = new TaskSet(GlobalVars);
			int iTimers = ts.QueryRunningTimersByValues(sUserId, sProjectId, sProjectTaskId);
			// The message is set only when the query finds no timers. The early returns below
			// leave results empty.
			if (iTimers == 0)
			{
				sResults = "No timers running";
				return;
			}

			DataTable TimersTable = ts.Tables[ts.sDbTable];
			if (TimersTable == null)
				return;

			if (TimersTable.Rows.Count == 0)
				return;

			// Stop timers
			foreach (DataRow TimerRow in TimersTable.Rows)
			{
				string sTimerId = TimerRow["GUID"].ToString();

				// Each timer is reloaded by GUID before being stopped, rather than stopped from
				// the query row.
				TaskSet TimerRecord = GetTimelogSet(sTimerId, true);
				if (TimerRecord != null)
				{
					TimerRecord.StopTimer();

					if (!string.IsNullOrEmpty(sResults))
					{
						sResults += "\r\n";
					}
					// Each stopped timer adds one line of results, separated by CRLF, for example
					// "User: X, Project: Y, Started: Z".
					sResults += "User: " + TimerRecord.GetUserName() + ", ";
					sResults += "Project: " + TimerRecord.GetProjectName() + ", ";
					sResults += "Started: " + TimerRecord.GetStartTimeAsString();
				}
			}
		}

		/// <summary>
		/// Stop all timer used by user. 
		/// Does not requires a TimerSet object -- can be run from any object.
		/// </summary>
		/// <param name="GlobalVars"></param>
		/// <param name="sUserId"></param>
		public static void StopAllUserTimers(GlobalVars GlobalVars, string sUserId)
		{
			string sResults = "";
			TaskSet TimerSet = new TaskSet(GlobalVars);
			TimerSet.StopAllTimersByValues(sUserId, "", "", out sResults);
		}

		/// <summary>
		/// Stop all teh current logged user's timers
		/// </summary>
		public void StopAllTimersForLoggedInUser()
		{
			if (GlobalVars == null)
				return;

			if (GlobalVars.UserLogin == null)
				return;

			if (string.IsNullOrEmpty(GlobalVars.UserLogin.sUserId))
				return;

			string sResults = "";

			TaskSet TimerSet = new TaskSet(GlobalVars);
			TimerSet.StopAllTimersByValues(GlobalVars.UserLogin.sUserId, "", "", out sResults);
		}

		/// <summary>
		/// An empty user ID returns false without creating a timer.
		/// </summary>
		public bool AddTimerByValues(string sUserId, string sProjectId,
			string sSubprojectId, string sCategoryId, string sTaskId,
			ref string sNewTimelogId, int nEntryType)
		{
			sNewTimelogId = "";
			if (string.IsNullOrEmpty(sUserId))
				return false;

			return NewTimerByValues(sUserId, sProjectId, sSubprojectId,
				sCategoryId, sTaskId, ref sNewTimelogId, nEntryType);
		}

		/// <summary>
		/// Static method for replacing notes with name proper values and updating
		/// </summary>
		/// <param name="gv"></param>
		/// <param name="sTimelogId"></param>
		public static void ReplaceNotesWithPropertyValuesAndUpdate(GlobalVars gv, string sTimelogId)
		{
			// A missing or unknown ID leaves the data untouched.
			if (string.IsNullOrEmpty(sTimelogId))
				return;

			TaskSet rsTimelog = new TaskSet(gv);
			rsTimelog.QueryById(sTimelogId);

			if (rsTimelog.GetNumRecords() == 0)
				return;

			rsTimelog.ReplaceNotesWithPropertyValuesAndUpdate();
		}

		/// <summary>
		/// For Time Entry screen
		/// Builds the notes from the record's names and scan values and saves.
		/// </summary>
		public void ReplaceNotesWithPropertyValuesAndUpdate()
		{
			string sUserName = GetUserName();
			string sProjName = GetProjectName();
			string sPhaseName = GetSubprojectName();
			string sTaskName = GetProjectTaskName();
			string sCatName = GetCategoryName();

			string sRequiredScanValues = GetValue("RequiredScanValues");

			bool bNoteIncProject = UserHasFeature(Globals.UF_TL_NOTESPR);
			bool bNoteIncPhase = UserHasFeature(Globals.UF_TL_NOTESPT);
			bool bNoteIncTask = UserHasFeature(Globals.UF_TL_NOTESTK);

			// The flags take precedence in this order: project, then phase, then task. Project
			// mode keeps project, phase and scan values. Phase mode keeps project, phase, task and
			// scan values. Task mode keeps task and scan values. With no flag, user, project,
			// phase, task and scan values are all kept.
			if (bNoteIncProject)
			{
				sUserName = "";
				sTaskName = "";
				sCatName = "";
			}
			else if (bNoteIncPhase)
			{
				sUserName = "";
				sCatName = "";
			}
			else if (bNoteIncTask)
			{
				sUserName = "";
				sProjName = "";
				sPhaseName = "";
				sCatName = "";
			}

			string sNoteValues = "";
			if (!string.IsNullOrEmpty(sUserName))
				sNoteValues = Globals.AddToCommaSepList(sNoteValues, sUserName, true);

			if (!string.IsNullOrEmpty(sProjName))
				sNoteValues = Globals.AddToCommaSepList(sNoteValues, sProjName, true);

			if (!string.IsNullOrEmpty(sPhaseName))
				sNoteValues = Globals.AddToCommaSepList(sNoteValues, sPhaseName, true);

			if (!string.IsNullOrEmpty(sTaskName))
				sNoteValues = Globals.AddToCommaSepList(sNoteValues, sTaskName, true);

			if (!string.IsNullOrEmpty(sRequiredScanValues))
				sNoteValues = Globals.AddToCommaSepList(sNoteValues, sRequiredScanValues, true);

			// The category name is added only as a last resort, when there is neither a task name
			// nor scan values.
			if (string.IsNullOrEmpty(sTaskName) && string.IsNullOrEmpty(sRequiredScanValues))
			{
				if (!string.IsNullOrEmpty(sCatName))
					sNoteValues = Globals.AddToCommaSepList(sNoteValues, sCatName, true);
			}

			// Normalize separators to ", "
			sNoteValues = sNoteValues.Replace(", ", ",");
			// Separators are collapsed first and then expanded, so "A,B, C" becomes "A,B,C" and
			// then "A, B, C" without doubled spaces. Commas inside names are spaced the same way.
			sNoteValues = sNoteValues.Replace(",", ", ");

			SetNotes(sNoteValues);
			Update();
		}

		/// <summary>
		/// Copy a time log record from another.
		/// </summary>
		/// <param name="Src"></param>
		/// <returns></returns>
		public TaskSet CopyRecord(TaskSet Src)
		{
			// Create destination record
			TaskSet Dst = new TaskSet(GlobalVars);
			Dst.Fill();  // Need to fill to add row to dummy
			string sNewGuid = Dst.CreateRecord();
			if (string.IsNullOrEmpty(sNewGuid))
				return null;

			// Sanity checks
			DataTable SrcTable = Src.Tables[Src.sDbTable];
			if (SrcTable == null || SrcTable.Rows.Count == 0)
				return null;

			DataTable DstTable = Dst.Tables[Dst.sDbTable];
			if (DstTable == null || DstTable.Rows.Count == 0)
				return null;

			// Created and Modified use the user's time zone, formatted as short date plus long
			// time in the current culture.
			DateTime Now = ConvertDateWithUserTimeZone(DateTime.Now, false);
			string sNow = Now.ToShortDateString() + " " + Now.ToLongTimeString();

			// The bulk copy also copies the source GUID and timestamps, so the three assignments
			// below must come after it.
			DstTable.Rows[0].ItemArray = SrcTable.Rows[0].ItemArray;
			DstTable.Rows[0]["GUID"] = sNewGuid;
			DstTable.Rows[0]["Created"] = sNow;
			DstTable.Rows[0]["Modified"] = sNow;

			return Dst;
		}

		public TaskSet CopyRecord(ProjectTaskSet Src)
		{
			// Create destination record
			TaskSet Dst = new TaskSet(GlobalVars);

			// Create and fill!
			Dst.Fill();  // Need to fill to add row to dummy
			string sNewGuid = Dst.CreateRecord();
			if (string.IsNullOrEmpty(sNewGuid))
				return null;

			// Record SHOULD exist in local table only -- in CreateRecord() above
			// Copy values from task
			Dst.CopyValuesFromRecordset(Src);

			return Dst;
		}

		/// <summary>
		/// Update the Rounding of a time log
		/// The rounding is based on Timesheet Period and stored in the DB itself
		/// </summary>
		public void UpdateRoundingInThread()
		{
			// The new thread is a foreground thread, so the process stays alive until it finishes.
			// The call returns at once and nothing reports the outcome.
			Thread thread = new Thread(new ThreadStart(RunInThreadUpdateRounding));
			thread.Start();
		}

		public void RunInThreadUpdateRounding()
		{
			try
			{
				TaskSet UpdateSet = new TaskSet(GlobalVars);
				// GetGUID is read on the worker thread, so it reflects this instance at the time
				// the thread runs.
				UpdateSet.QueryById(GetGUID());
				UpdateSet.UpdateRounding();
			}
			catch (Exception ex)
			{
				string sMsg = ex.Message;
			}
		}



		private void UpdateProjectTaskActualWorkAndStartDateInThread()
		{
			    Thread thread = new Thread(new ThreadStart(RunInThreadUpdateProjectTaskActualWorkAndStartDate));
			    thread.Start();
		}

		private void UpdateProjectTaskActualWorkInThread()
		{
					Thread thread = new Thread(new ThreadStart(RunInThreadUpdateProjectTaskActualWork));
			thread.Start();
		}

		private void UpdateProjectAndTaskQtyBuiltInThread()
		{
					Thread thread = new Thread(new ThreadStart(RunInThreadUpdateProjectAndTaskQtyBuilt));
			thread.Start();
		}


		public void RunInThreadUpdateProjectTaskActualWorkAndStartDate()
		{
			try
			{
				// Sleep(0) only yields the rest of the time slice. It does not add a delay.
				Thread.Sleep(0);

				ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
				// ProjectTaskID is read from this instance when the thread runs, not when it is
				// started. 10 is the retry count passed to the recount.
				ProjectTaskSet.CheckUpdateActualWorkFromTimeLogsWithRetries(GetValue("ProjectTaskID"), 10);
				
				Thread.Sleep(0);

				ProjectTaskSet ProjectTaskSet2 = new ProjectTaskSet(GlobalVars);
				// The start-date check receives this timelog itself, so its values are read on the
				// worker thread.
				ProjectTaskSet2.CheckSetProjectTaskStartDate(this);
			}
			catch (Exception ex)
			{
				string sMsg = ex.Message;
			}
		}

		public void RunInThreadUpdateProjectTaskActualWork()
		{
			try
			{
				Thread.Sleep(0);

				ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
				ProjectTaskSet.CheckUpdateActualWorkFromTimeLogsWithRetries(GetValue("ProjectTaskID"), 10);
			}
			catch (Exception ex)
			{
				string sMsg = ex.Message;
			}
		}

		public void RunInThreadUpdateProjectAndTaskQtyBuilt()
		{
			try
			{
				Thread.Sleep(0);

				ProjectTaskSet zProjectTaskSet = new ProjectTaskSet(GlobalVars);
				zProjectTaskSet.CheckUpdateQtyBuiltFromTimelogsWithRetries(GetValue("ProjectTaskID"), 10);

				ProjectSet zProjectSet = new ProjectSet(GlobalVars);
				// The project task count is refreshed before the project count, each with 10
				// retries.
				zProjectSet.CheckUpdateQtyBuiltFromTimelogsWithRetries(GetValue("ProjectID"), 10);
			}
			catch (Exception ex)
			{
				string sMsg = ex.Message;
			}
		}

		private void UpdateProjectTaskActualWorkInThreadById(string sProjectTaskId, int nSleepBeforeMs = 1000)
		{
				    // The lambda captures the task ID and delay at call time. The worker waits
				    // nSleepBeforeMs, one second by default, before the recount.
				    Thread thread = new Thread(new ThreadStart(() => RealUpdateProjectTaskActualWorkInThreadById(sProjectTaskId, nSleepBeforeMs)));
			    thread.Start();
		}

		private void RealUpdateProjectTaskActualWorkInThreadById(string sProjectTaskId, int nSleepBeforeMs)
		{
			try
			{
				Thread.Sleep(nSleepBeforeMs);

				ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
				ProjectTaskSet.CheckUpdateActualWorkFromTimeLogsWithRetries(sProjectTaskId, 10);
			}
			catch (Exception ex)
			{
				string sMsg = ex.Message;
			}
		}

		/// <summary>
		/// If timelog is saved with a new actual work value, estimate the new Project Stats and decide whether to proceed oor not.
		/// bCanProceed false indicates Can't Proceed.
		/// bCanProceed true and bCanSetValueAfterPrompt false indicates Can Proceed with prompt.
		/// bCanProceed true and bCanSetValueAfterPrompt true indicates Can Proceed with no prompt.
		/// </summary>
		/// <param name="dOldActualWork">Previous actual work</param>
		/// <param name="dNewActualWork">New actual work</param>
		/// <param name="bCanProceed">If return value is true, can the set continue</param>
		/// <param name="bCanSetValueAfterPrompt"></param>
		/// <param name="Prompt">Prompt about actual work</param>
		/// <returns>If a prompt should be shown</returns>
		public bool CheckWillExceedTaskPercWarning(double dOldActualWork, double dNewActualWork, 
			out bool bCanProceed, out bool bCanSetValueAfterPrompt, out Prompt Prompt)
		{
			bCanProceed = true;
			bCanSetValueAfterPrompt = true;
			Prompt = null;

			// With no matching project task, the method returns false and both flags stay true.
			ProjectTaskSet ProjectTaskSet = GetProjectTaskSet(GetValue("ProjectTaskID"), false);
			if (ProjectTaskSet != null)
			{
				string sTaskDescription = ProjectTaskSet.GetName();

				double dActualWorkDiff = dNewActualWork - dOldActualWork;

				// Only an increase in actual work is checked against the task's percentage
				// warning. A decrease or no change returns false, leaving bCanProceed and
				// bCanSetValueAfterPrompt true.
				if (dActualWorkDiff > 0.0)
				{
					return ProjectTaskSet.CheckWillExceedTaskPercWarning(dActualWorkDiff,
						out bCanProceed, out bCanSetValueAfterPrompt, out Prompt);
				}
			}

			return false;
		}

		public string FieldNameToDbColumn(string sFieldName)
		{
			string sFieldNameLower = sFieldName.ToLower();

			// The four fixed names match case-insensitively. Other names are looked up with their
			// original casing and returned unchanged when no column is found.
			switch (sFieldNameLower)
			{
				case "text 1": return "UserText1";
				case "text 2": return "UserText2";
				case "text 3": return "UserText3";
				case "qty": return "Qty";
				default:
					ColumnSet cs = new ColumnSet(GlobalVars);
					string sCol = cs.QueryColumnByFieldName(sFieldName);
					if (sCol != null && sCol.Length > 0)
						return sCol;
					break;
			}

			return sFieldName;
		}

		public void AddRequiredScanValue(string sDbColumn, string sValue)
		{
			string sFields = GetValue("RequiredScanFields");
			string sValues = GetValue("RequiredScanValues");

			// Don't allow duplicates
			if (sFields.IndexOf(sDbColumn) >= 0)
				return;

			// Must have both!
			if (!string.IsNullOrEmpty(sFields))
			{
				sFields += ",";
				sValues += ",";
			}

			sFields += sDbColumn;
			sValues += sValue;

			SetValue("RequiredScanFields", sFields);
			SetValue("RequiredScanValues", sValues);
		}



		#region Cost Helpers
		/// <summary>
		/// Gets the billing rate, salary rate and currency of a time log row,
		/// depending on the billing type of its project.
		/// </summary>
		/// <param name="TaskRow"></param>
		/// <param name="dBillingRate"></param>
		/// <param name="dSalaryRate"></param>
		/// <param name="sCurrencyID"></param>
		/// <param name="sCurrencyCode"></param>
		/// <param name="sCurrencySym"></param>
		private void GetBillingRates(DataRow TaskRow,
			ref double dBillingRate, ref double dSalaryRate, ref string sCurrencyID,
			ref string sCurrencyCode, ref string sCurrencySym)
		{
			// Rates are reset to zero first, so every early return, an empty project ID, billing
			// type "5" or an unrecognised type all leave zero rates. Currency values are then left
			// as the caller passed them.
			dBillingRate = 0.0;
			dSalaryRate = 0.0;

			string sProjID = TaskRow["ProjectID"].ToString();
			if (sProjID == null || sProjID.Length <= 0)
				return;

			GetGlobalProjectSet(false);
			GetGlobalUserSet(false);

			string sBillingType = GlobalVars.GlobalProjectSet.GetValue(sProjID, "BillingType");
			string sStartTime = TaskRow["StartTime"].ToString();
			// When StartTime is not a valid date, rate lookups are dated 1 January 1970 instead of
			// failing.
			DateTime DateAsOf = new DateTime(1970, 1, 1);  // 1 January 1970
			if (Globals.IsValidDate(sStartTime))
				DateAsOf = Convert.ToDateTime(sStartTime);

			if (sBillingType == "0")
			{
				// Bills by project category, timesheets pay rates by category
				// 1) Check for Project-Category match, 2) Use Category rate
				string sCatID = TaskRow["CategoryID"].ToString();
				if (sCatID != null && sCatID.Length > 0)
				{
					bool bExists = false;
					BillingRateSet ProjBillingRateSet = new BillingRateSet(GlobalVars);
					// A false result from the project-level lookup means no project-category rate
					// applied, so the category's own rates are used.
					if (!ProjBillingRateSet.LoadProjectRates(sProjID, "", sCatID, DateAsOf, DateAsOf, false,
						out dBillingRate, out dSalaryRate, out bExists))
					{
						CategorySet CategorySet = new CategorySet(GlobalVars);
						CategorySet.Fill();
						CategorySet.GetBillingRates(sCatID, ref dBillingRate, ref dSalaryRate);
					}
				}

				// Assumption: project or user have these, category does not
				sCurrencyID = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencyID");
				sCurrencyCode = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencyCode");
				sCurrencySym = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencySym");
				return;
			}
			// Bills by employee: 1) Check for Project-Employee match, 2) Use Employee rate
			else if (sBillingType == "1" || sBillingType == "8")
			{
				string sUserID = TaskRow["UserID"].ToString();
				if (sUserID != null && sUserID.Length > 0)
				{
					bool bExists = false;
					BillingRateSet ProjBillingRateSet = new BillingRateSet(GlobalVars);
					if (!ProjBillingRateSet.LoadProjectRates(sProjID, sUserID, "", DateAsOf, DateAsOf, false,
						out dBillingRate, out dSalaryRate, out bExists))
					{
						GlobalVars.GlobalUserSet.GetBillingRates(sUserID, ref dBillingRate, ref dSalaryRate);
					}

					// If we bill based on employee and not cost,
					// pull cost from employee regardless of project values
					if (sBillingType == "8")
					{
						double dBillingRateNotUsed = 0.0;
						GlobalVars.GlobalUserSet.GetBillingRates(sUserID, ref dBillingRateNotUsed, ref dSalaryRate);
					}
				}

				// Assumption: project or user (not category) have these
				sCurrencyID = GlobalVars.GlobalUserSet.GetValue(sUserID, "CurrencyID");
				sCurrencyCode = GlobalVars.GlobalUserSet.GetValue(sUserID, "CurrencyCode");
				sCurrencySym = GlobalVars.GlobalUserSet.GetValue(sUserID, "CurrencySym");
				return;
			}
			// Bills and pays by project rate
			else if (sBillingType == "2")
			{
				GlobalVars.GlobalProjectSet.GetBillingRates(sProjID, ref dBillingRate, ref dSalaryRate);

				// Assumption: project or user have these, category does not
				sCurrencyID = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencyID");
				sCurrencyCode = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencyCode");
				sCurrencySym = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencySym");
				return;
			}
			// Bills by category and timesheets pay rates by employee
			// 1) Check for Project-Category match, else Category rate
			// 2) Check for Project-Employee match, else Employee rate
			else if (sBillingType == "3")
			{
				// Type "3" takes only the billing rate from the category lookups and only the
				// salary rate from the employee lookups. The other half of each result goes into
				// this scratch variable.
				double dProjSalaryRateNotUsed = 0.0;
				string sCatID = TaskRow["CategoryID"].ToString();
				string sUserID = TaskRow["UserID"].ToString();
				if (sCatID != null && sCatID.Length > 0)
				{
					bool bExists = false;
					BillingRateSet ProjBillingRateSet = new BillingRateSet(GlobalVars);
					if (!ProjBillingRateSet.LoadProjectRates(sProjID, "", sCatID, DateAsOf, DateAsOf, false, 
						out dBillingRate, out dProjSalaryRateNotUsed, out bExists))
					{
						CategorySet CategorySet = new CategorySet(GlobalVars);
						CategorySet.Fill();
						CategorySet.GetBillingRates(sCatID, ref dBillingRate, ref dProjSalaryRateNotUsed);
					}
				}
				if (sUserID != null && sUserID.Length > 0)
				{
					bool bExists = false;
					BillingRateSet ProjBillingRateSet = new BillingRateSet(GlobalVars);
					if (!ProjBillingRateSet.LoadProjectRates(sProjID, sUserID, "", DateAsOf, DateAsOf, false,
						out dProjSalaryRateNotUsed, out dSalaryRate, out bExists))
					{
						GlobalVars.GlobalUserSet.GetBillingRates(sUserID, ref dProjSalaryRateNotUsed, ref dSalaryRate);
					}
				}

				// Assumption mix of category/project or employee
				sCurrencyID = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencyID");
				sCurrencyCode = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencyCode");
				sCurrencySym = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencySym");
				return;
			}
			// Bills by project and timesheets pay rates by employee 
			// 1) Project
			// 2) Check for Project-Employee match, else Employee rate
			else if (sBillingType == "4")
			{
				double dProjSalaryRateNotUsed = 0.0;
				string sUserID = TaskRow["UserID"].ToString();

				// The project salary rate set here survives only when the row has no user.
				// Otherwise the project-employee or employee lookup below replaces it.
				GlobalVars.GlobalProjectSet.GetBillingRates(sProjID, ref dBillingRate, ref dSalaryRate);

				// Assumption mix of project or employee
				sCurrencyID = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencyID");
				sCurrencyCode = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencyCode");
				sCurrencySym = GlobalVars.GlobalProjectSet.GetValue(sProjID, "CurrencySym");

				if (sUserID != null && sUserID.Length > 0)
				{
					bool bExists = false;
					BillingRateSet ProjBillingRateSet = new BillingRateSet(GlobalVars);
					if (!ProjBillingRateSet.LoadProjectRates(sProjID, sUserID, "", DateAsOf, DateAsOf, false,
						out dProjSalaryRateNotUsed, out dSalaryRate, out bExists))
					{
						GlobalVars.GlobalUserSet.GetBillingRates(sUserID, ref dProjSalaryRateNotUsed, ref dSalaryRate);
					}
				}
				return;
			}
			// No Rate, unbillable
			else if (sBillingType == "5")
			{
				// Rates stay zero. UpdateCostValues passes empty currency strings, so the currency
				// columns are blanked for this type.
				return;
			}
			// Bills by employee role, timesheets pay rate by employee or role
			else if (sBillingType == "6" ||
					 sBillingType == "7")
			{
				string sUserID = TaskRow["UserID"].ToString();
				if (sUserID != null && sUserID.Length > 0)
				{
					GlobalVars.GlobalUserSet.GetBillingRates(sUserID,
						ref dBillingRate, ref dSalaryRate);

					string sRoleID = GlobalVars.GlobalUserSet.GetValue(sUserID, "RoleID");
					if (sRoleID != null && sRoleID.Length > 0)
					{
						double dRoleSalaryRateNotUsed = 0.0;

						RoleSet RoleSet = new RoleSet(GlobalVars);
						RoleSet.Fill();
						// When the user has a role, the role's billing rate is requested in place
						// of the employee's. Type "6" also takes the role's salary rate, while
						// type "7" keeps the employee's.
						RoleSet.GetBillingRates(sRoleID,
							ref dBillingRate, ref dRoleSalaryRateNotUsed);

						if (sBillingType == "6")
						{
							dSalaryRate = dRoleSalaryRateNotUsed;
						}
					}
				}

				// Assumption mix of category/project or employee
				sCurrencyID = GlobalVars.GlobalUserSet.GetValue(sUserID, "CurrencyID");
				sCurrencyCode = GlobalVars.GlobalUserSet.GetValue(sUserID, "CurrencyCode");
				sCurrencySym = GlobalVars.GlobalUserSet.GetValue(sUserID, "CurrencySym");
				return;
			}
		}

		public void UpdateCostValues()
		{
			DataTable TaskTable = Tables["Tasks"];
			if (TaskTable == null)
				return;
			if (TaskTable.Rows.Count == 0)
				return;

			DataRow TaskRow = TaskTable.Rows[0];

			UpdateCostValues(TaskRow);
		}

		/// <summary>
		/// Caller must save the changes with Update()
		/// </summary>
		/// <param name="TaskRow"></param>
		private void UpdateCostValues(DataRow TaskRow)
		{
			// If timelogs are "billed" the cost values are not updated
			if (Globals.StringToBool(TaskRow["Billed"].ToString()))
				return;

			double dBillingRate = 0.0;
			double dSalaryRate = 0.0;
			string sCurrencyID = "";
			string sCurrencyCode = "";
			string sCurrencySym = "";
			GetBillingRates(TaskRow, ref dBillingRate, ref dSalaryRate, ref sCurrencyID, ref sCurrencyCode, ref sCurrencySym);

			// If not billalbe, set billing rate to Zero (0.00)
			if (!Globals.StringToBool(TaskRow["Billable"].ToString()))
				dBillingRate = 0.0;

			// Pay type "2" multiplies salary cost by 1.5 and "3" by 2.0. Any other value,
			// including empty, uses 1.0. The multiplier never applies to client cost.
			string sPayTypeID = TaskRow["PayType"].ToString();
			double dPayMult = 1.0;
			if (sPayTypeID == "2")
				dPayMult = 1.5;
			if (sPayTypeID == "3")
				dPayMult = 2.0;

			// Duration is stored in seconds and negative values are clamped to 0 before converting
			// to hours. For example, 5400 s is 1.5 h. With a salary rate of 20, pay type 2 and a
			// billing rate of 30, salary cost is 1.5 × 20 × 1.5 = 45.00 and client cost is 1.5 ×
			// 30 = 45.00.
			double dTime = System.Math.Max(Globals.StringToLong(TaskRow["Duration"]), 0L) / 3600.0;
			double dCostSalary = dTime * dSalaryRate * dPayMult;
			double dCostClient = dTime * dBillingRate;

			// Costs and rates are written as culture-formatted strings with two decimals, so
			// 1234.5 becomes "1,234.50" under an en-US culture.
			TaskRow["CostSalary"] = dCostSalary.ToString("n");
			TaskRow["CostClient"] = dCostClient.ToString("n");
			TaskRow["ClientRate"] = dBillingRate.ToString("n");
			TaskRow["SalaryRate"] = dSalaryRate.ToString("n");

			TaskRow["CurrencyID"] = sCurrencyID;
			TaskRow["CurrencyCode"] = sCurrencyCode;
			TaskRow["CurrencySym"] = sCurrencySym;
		}

		/// <summary>
		/// Updates the cost and salary rates based on user defined rate tables.
		/// </summary>
		/// <param name="sProjectID"></param>
		/// <param name="sUserID"></param>
		/// <param name="sCategoryID"></param>
		/// <param name="sStartDate"></param>
		/// <param name="sEndDate"></param>
		public void UpdateCostValues(string sProjectID, string sUserID,
			string sCategoryID, string sStartDate, string sEndDate)
		{
			string sSql = "";

			if (sProjectID != null && sProjectID.Length > 0)
			{
				sSql += "ProjectID LIKE '" + EscapeSqlValue(sProjectID) + "'";
			}
			if (sCategoryID != null && sCategoryID.Length > 0)
			{
				if (sSql.Length > 0)
					sSql += " AND ";

				sSql += "CategoryID LIKE '" + EscapeSqlValue(sCategoryID) + "'";
			}
			if (sUserID != null && sUserID.Length > 0)
			{
				if (sSql.Length > 0)
					sSql += " AND ";

				sSql += "UserID LIKE '" + EscapeSqlValue(sUserID) + "'";
			}
			// The date filter applies only when both dates are valid. The end date is exclusive.
			if (sStartDate != null && sStartDate.Length > 0 &&
				sEndDate != null && sEndDate.Length > 0 &&
				Globals.IsValidDate(sStartDate) && Globals.IsValidDate(sEndDate))
			{
				DateTime dStart = Convert.ToDateTime(sStartDate);
				DateTime dEnd = Convert.ToDateTime(sEndDate);

				string StartDateStr = "";
				if (sStartDate != null && sStartDate.Length > 0)
				{
					StartDateStr = "(StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, dStart, true) + " AND ";
					StartDateStr += "StartTime < " + Globals.BuildSQLQueryDateString(GlobalVars, dEnd, true) + ")";
				}
				if (sSql.Length > 0)
					sSql += " AND ";

				sSql += StartDateStr;
			}

			SelectCommand = new OleDbCommand("SELECT * FROM Tasks WHERE " + sSql, Connection);
			DataAdapter.SelectCommand = SelectCommand;
			// Only the first Tasks table is used for the filled rows, and a single Update below
			// saves every changed row.
			Fill();

			DataTable TaskTable = Tables["Tasks"];
			if (TaskTable == null)
				return;
			if (TaskTable.Rows.Count == 0)
				return;

			foreach (DataRow TaskRow in TaskTable.Rows)
			{
				UpdateCostValues(TaskRow);
			}

			Update();
		}

		public void UpdateCostValuesForProjects(string sProjectId, out ArrayList AffectProjectTaskIds)
		{
			// The window is the last 365 days by Created, not StartTime. An empty ID widens the
			// query to every timelog created in that window.
			DateTime RangeStart = System.DateTime.Now.AddDays(-365);
			string Start = Globals.BuildSQLQueryDateString(GlobalVars, RangeStart, true);

			string sSql = "SELECT GUID, ProjectTaskID FROM Tasks WHERE ProjectID = '" + EscapeSqlValue(sProjectId) + "' AND Created > " + Start;
			if (string.IsNullOrEmpty(sProjectId))
				sSql = "SELECT GUID, ProjectTaskID FROM Tasks WHERE Created > " + Start;

			UpdateCostValuesByQuery(sSql, out AffectProjectTaskIds);
		}


		public void UpdateCostValuesForUsers(string sUserId, out ArrayList AffectProjectTaskIds)
		{
			DateTime RangeStart = System.DateTime.Now.AddDays(-365);
			string Start = Globals.BuildSQLQueryDateString(GlobalVars, RangeStart, true);

			string sSql = "SELECT GUID, ProjectTaskID FROM Tasks WHERE UserID = '" + EscapeSqlValue(sUserId) + "' AND Created > " + Start;
			if (string.IsNullOrEmpty(sUserId))
				sSql = "SELECT GUID, ProjectTaskID FROM Tasks WHERE Created > " + Start;

			UpdateCostValuesByQuery(sSql, out AffectProjectTaskIds);
		}

		public void UpdateCostValuesForCategories(string sCategoryId, out ArrayList AffectProjectTaskIds)
		{
			DateTime RangeStart = System.DateTime.Now.AddDays(-365);
			string Start = Globals.BuildSQLQueryDateString(GlobalVars, RangeStart, true);

			string sSql = "SELECT GUID, ProjectTaskID FROM Tasks WHERE CategoryID = '" + EscapeSqlValue(sCategoryId) + "' AND Created > " + Start;
			if (string.IsNullOrEmpty(sCategoryId))
				sSql = "SELECT GUID, ProjectTaskID FROM Tasks WHERE Created > " + Start;

			UpdateCostValuesByQuery(sSql, out AffectProjectTaskIds);
		}

		public void UpdateCostValuesForValues(string sUserId, string sCategoryId, string sRoleId, string sProjectId, out ArrayList AffectProjectTaskIds)
		{
			DateTime RangeStart = System.DateTime.Now.AddDays(-365);
			string Start = Globals.BuildSQLQueryDateString(GlobalVars, RangeStart, true);

			// sWhere always starts with the Created filter, so each later filter is joined with "
			// AND ".
			string sWhere = "Created > " + Start;

			if (!string.IsNullOrEmpty(sUserId))
			{
				if (!string.IsNullOrEmpty(sWhere))
					sWhere += " AND ";
				sWhere += "UserID = '" + EscapeSqlValue(sUserId) + "'";
			}

			if (!string.IsNullOrEmpty(sCategoryId))
			{
				if (!string.IsNullOrEmpty(sWhere))
					sWhere += " AND ";
				sWhere += "CategoryID = '" + EscapeSqlValue(sCategoryId) + "'";
			}

			if (!string.IsNullOrEmpty(sProjectId))
			{
				if (!string.IsNullOrEmpty(sWhere))
					sWhere += " AND ";
				sWhere += "ProjectID = '" + EscapeSqlValue(sProjectId) + "'";
			}

			string sSql = "SELECT GUID, ProjectTaskID FROM Tasks WHERE " + sWhere;

			UpdateCostValuesByQuery(sSql, out AffectProjectTaskIds);
		}

		public void UpdateCostValuesByQuery(string sSql, out ArrayList AffectProjectTaskIds)
		{
			AffectProjectTaskIds = new ArrayList();

			// Get task ids
			TaskSet TasksForRerender = new TaskSet(GlobalVars);
			int iCount = TasksForRerender.QuerySql(sSql);
			if (iCount == 0)
				return;

			DataTable TasksTable = TasksForRerender.Tables[TasksForRerender.sDbTable];

			if (TasksTable == null || TasksTable.Rows == null || TasksTable.Rows.Count == 0)
				return;

			// With task ID's, query and update tasks
			foreach (DataRow TaskRow in TasksTable.Rows)
			{
				// Start with fresh task and just update its cost values
				string sTaskId = TaskRow["GUID"].ToString();
				string sProjectTaskId = TaskRow["ProjectTaskID"].ToString();

				// Each timelog is reloaded in full because the selecting query returns only GUID
				// and ProjectTaskID, and cost calculation needs the other columns.
				TaskSet TaskRecord = new TaskSet(GlobalVars);
				TaskRecord.QueryById(sTaskId);
				if (TaskRecord != null && TaskRecord.HasOneRecord())
				{
					TaskRecord.UpdateCostValues();

					TaskRecord.sHistoryHint = "UC";
					TaskRecord.Update();

					// Project task IDs are collected once each, in first-seen order, and empty IDs
					// are skipped.
					if (!string.IsNullOrEmpty(sProjectTaskId) &&
						AffectProjectTaskIds.IndexOf(sProjectTaskId) < 0)
					{
						AffectProjectTaskIds.Add(sProjectTaskId);
					}
				}

				// Yields between rows, since a long query can touch many timelogs.
				Thread.Sleep(0);
			}
		}
		#endregion  // Cost Helpers

		#region ProjectTask Helpers
		/// <summary>
		/// Returns the total duration, sec, of the time logs of a project task
		/// </summary>
		/// <param name="sProjectTaskGuid"></param>
		/// <returns></returns>
		public long QueryProjectTaskDuration(string sProjectTaskGuid)
		{
			string sSql = "";

			sSql += "ProjectTaskID LIKE '" + EscapeSqlValue(sProjectTaskGuid) + "'";

			SelectCommand = new OleDbCommand(
				"SELECT " + (GlobalVars.bMsAccess ? "SUM(Duration)" : "SUM(CAST(Duration AS BIGINT))") + " AS total FROM Tasks WHERE " + sSql, Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			DataTable TasksTable = Tables["Tasks"];
			if (TasksTable == null)
				return 0;
			if (TasksTable.Rows.Count == 0)
				return 0;

			DataRow TasksRow = TasksTable.Rows[0];

			long iRes = 0;

			if (!Convert.IsDBNull(TasksRow["total"]))
				iRes = Globals.StringToLong(TasksRow["total"]);

			return iRes;
		}

		/// <summary>
		/// For Project Task list detail display
		/// Returns the actual work and costs of a project task
		/// </summary>
		/// <param name="sProjectTaskID"></param>
		/// <param name="lActualWorkDuration">Returns actual work, sec</param>
		/// <param name="lYTDActual">Returns year to date actual work, sec</param>
		/// <param name="dCostClientActual">Returns the Actual Cost - Client. This value dollar currency units</param>
		/// <param name="dCostSalaryActual">Returns the Actual Cost - Salaries. This value dollar currency units</param>
		public void QueryProjectTaskTime(string sProjectTaskID,
			ref long lActualWorkDuration, ref long lYTDActual,
			ref double dCostClientActual, ref double dCostSalaryActual)
		{
			// The totals start at zero, so a NULL sum for a task with no timelogs reports 0.
			lActualWorkDuration = 0;
			dCostClientActual = 0.0;
			dCostSalaryActual = 0.0;

			// All time
			string sSql = "";
			sSql += "ProjectTaskID LIKE '" + EscapeSqlValue(sProjectTaskID) + "'";

			SelectCommand = new OleDbCommand(
				"SELECT SUM(CostSalary) AS TotalSal, SUM(CostClient) AS TotalCli, SUM(Duration) AS TotalAct FROM Tasks WHERE " + sSql, Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			DataTable TasksTable = Tables["Tasks"];
			if (TasksTable == null)
				return;
			if (TasksTable.Rows.Count == 0)
				return;

			DataRow TasksRow = TasksTable.Rows[0];

			if (!Convert.IsDBNull(TasksRow["TotalAct"]))
				lActualWorkDuration = Globals.StringToLong(TasksRow["TotalAct"]);
			if (!Convert.IsDBNull(TasksRow["TotalSal"]))
				dCostSalaryActual = Convert.ToDouble(TasksRow["TotalSal"]);
			if (!Convert.IsDBNull(TasksRow["TotalCli"]))
				dCostClientActual = Convert.ToDouble(TasksRow["TotalCli"]);

			// YTD
			DateTime dateStart = System.DateTime.Now;
			DateTime dateEnd = System.DateTime.Now;

			// The YTD range starts at 1 January 00:00 of the current year and runs to the start of
			// tomorrow, exclusive. On 15 March it covers up to 16 March 00:00. Both dates use the
			// machine's local time.
			dateStart = new DateTime(dateStart.Year, 1, 1, 0, 0, 0);
			dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, 0, 0, 0);

			// Include today
			dateEnd = dateEnd.AddDays(1);

			sSql = "";
			sSql += "ProjectTaskID LIKE '" + EscapeSqlValue(sProjectTaskID) + "'";
			sSql += " AND ";
			sSql += "StartTime >= " + Globals.BuildSQLQueryDateString(GlobalVars, dateStart, true) + " AND ";
			sSql += "StartTime < " + Globals.BuildSQLQueryDateString(GlobalVars, dateEnd, true);

			SelectCommand = new OleDbCommand(
				"SELECT " + (GlobalVars.bMsAccess ? "SUM(Duration)" : "SUM(CAST(Duration AS BIGINT))") + " AS TotalAct FROM Tasks WHERE " + sSql, Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			TasksTable = Tables["Tasks"];
			if (TasksTable == null)
				return;
			if (TasksTable.Rows.Count == 0)
				return;

			TasksRow = TasksTable.Rows[0];

			if (!Convert.IsDBNull(TasksRow["TotalAct"]))
				lYTDActual = Globals.StringToLong(TasksRow["TotalAct"]);
		}
		#endregion  // Helpers

		#region Misc
		/// <summary>
		/// Returns the description
		/// </summary>
		/// <returns></returns>
		public string GetDescription()
		{
			// Desc doubles as the notes text, as shown by GetNotes.
			return GetValue("Desc");
		}

		public override string GetNotes()
		{
			return GetDescription();
		}

		/// <summary>
		/// Returns time duration, hours
		/// </summary>
		/// <returns></returns>
		public double GetDuration()
		{
			return GetActualWork();
		}

		/// <summary>
		/// Sets the time duration, except, doesn't call Update() yet, please call yourself
		/// </summary>
		/// <param name="dDuration">hours</param>
		public void SetDurationNoUpdate(double dDuration)
		{
			// Hours are rounded to whole seconds, so 1.25 h becomes 4500 s. Values above about
			// 596,523 hours do not fit in an int.
			int sec = (int)System.Math.Round(dDuration * 3600.0);

			SetValue("Duration", sec);
		}

		/// <summary>
		/// For use only if there's no Duration column.
		/// </summary>
		/// <returns></returns>
		public double CalcDurationFromStartAndStop()
		{
			// The result is negative when the stop time precedes the start time.
			return (GetStopDate() - GetStartDate()).TotalHours;
		}

		/// <summary>
		/// Returns actual work, hours
		/// </summary>
		/// <returns></returns>
		public double GetActualWork()
		{
			// Duration is in seconds, so 5400 becomes 1.5 hours.
			return Globals.StringToDouble(GetValue("Duration")) / 3600.0;
		}

		/// <summary>
		/// Doubles single quotes so a value can be placed inside a quoted SQL string
		/// </summary>
		/// <param name="sValue"></param>
		/// <returns></returns>
		private static string EscapeSqlValue(string sValue)
		{
			if (sValue == null)
				return "";

			// Doubling quotes lets "it's" be written as 'it''s' inside a SQL literal. A null value
			// becomes empty.
			return sValue.Replace("'", "''");
		}
		#endregion  // Misc
	}
}
