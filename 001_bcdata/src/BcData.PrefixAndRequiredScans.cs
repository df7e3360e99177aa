/*
 * Turns barcode text read through a scanner prefix record into time-tracking actions: it matches
 * the text against users, categories, projects, tasks and the stop, completed and clear keywords,
 * then starts or stops timers and creates expenses. Lookups fill shared fields (sUserId,
 * sProjectId, sCategoryId, sTaskId, sSubprojectId, sTimelogId), which later steps read. Before a
 * timer starts, CollectRequiredScans rebuilds BarcodeReqSet through ReadRequiredScans, and
 * CollectRequiredScan queues one Prompt per remaining requirement. Results reach the UI through
 * fields such as StatusLabel_Text, InputTextBox_Text and DataGridViewScans_DataSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using cysafen;
using System.Drawing;
using System.IO.Ports;
using System.Data;

namespace bcdata
{
	public partial class BcData
	{
		#region CheckCreateCompletedExpenseByPrefix

		/// <summary>
		/// Creates one expense record for the prefix's user when the prefix has expense creation
		/// turned on. It falls back to the current user when the prefix has none, and returns
		/// early, leaving the last-scanned time unchanged, when no user is found or the user is
		/// inactive.
		/// </summary>
		void CheckCreateCompletedExpenseByPrefix(BarcodePfxSet BarcodePfxSet, string sText)
		{
			if (BarcodePfxSet.GetCreateExpense() == false) return;
			string sUserId = BarcodePfxSet.GetValue("UserID");
			// An empty prefix user falls back to the user running this session; if that is also
			// empty the method stops on the next line.
			if (sUserId == null || sUserId.Length == 0) sUserId = new UserSet(GlobalVars).GetThisUserId();
			if (sUserId == null || sUserId.Length == 0) return;
			UserSet UserSet = new UserSet(GlobalVars);
			UserSet.QueryById(sUserId);
			string sUser = UserSet.GetValue("User");
			string sParentUID = UserSet.GetValue("ParentUID");
			bool bActive = Globals.StringToBool(UserSet.GetValue("Active"));
			if (bActive == false) return;
			DateTime dtNow = DateTime.Now;
			string sEndTime = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();
			// Duration is divided by 3600 to give hours, for example 5400 becomes 1.5 and is
			// formatted "1.50".
			double dDuration = Globals.StringToLong(BarcodePfxSet.GetValue("Duration")) / 3600.0;
			string sDuration = dDuration.ToString("F2");
			string sPfxProjectId = BarcodePfxSet.GetValue("ProjectID");
			string sPfxCategoryId = BarcodePfxSet.GetValue("CategoryID");
			string sTaskId = BarcodePfxSet.GetValue("ProjectTaskID");
			ProjectSet ProjectSet = new ProjectSet(GlobalVars);
			ProjectSet.QueryById(sPfxProjectId);
			// The client is taken from the prefix's project; a matching task below can replace it.
			string sPfxClientId = ProjectSet.GetValue("ClientID");

			string sAmount = BarcodePfxSet.GetValue("Amount");
			double dAmount = Globals.StringToDouble(sAmount);
			string sExpenseTemplateID = BarcodePfxSet.GetValue("ExpenseTemplateID");
			ExpenseTemplateSet ExpenseTemplateSet = new ExpenseTemplateSet(GlobalVars);
			// The template is applied only when the query returns at least one row.
			bool bHasTemplate = ExpenseTemplateSet.QueryById(sExpenseTemplateID) > 0;

			// When exactly one task matches, its project, category and client replace the prefix
			// values, and the shared sSubprojectId field is overwritten as well.
			if (sTaskId.Length > 0)
			{
				ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
				if (ProjectTaskSet.QueryById(sTaskId) == 1)
				{
					sPfxProjectId = ProjectTaskSet.GetValue("ProjectID");
					sSubprojectId = ProjectTaskSet.GetValue("SubsystemID");
					sPfxClientId = ProjectTaskSet.GetValue("ClientID");
					sPfxCategoryId = ProjectTaskSet.GetValue("CategoryID");
				}
			}

			ExpenseSet ExpenseSet = new ExpenseSet(GlobalVars);
			string sNewRecord = ExpenseSet.CreateRecord();
			if (sNewRecord != null && sNewRecord.Length > 0)
			{
				// The template is applied first so that the StartDate, project, category and
				// client set on the following lines override whatever it wrote.
				if (bHasTemplate) ExpenseSet.TemplateToRecord(ExpenseTemplateSet, sPfxProjectId, sUserId, DateTime.Now, dAmount);

				ExpenseSet.SetValue("StartDate", sEndTime);
				ExpenseSet.SetValue("ProjectUID", sPfxProjectId);
				ExpenseSet.SetValue("CategoryUID", sPfxCategoryId);
				ExpenseSet.SetValue("ClientUID", sPfxClientId);
				ExpenseSet.Update();
				StatusLabel_Text = "New expense from template: " + ExpenseSet.GetValue("Description");
				StatusLabel_ForeColor = Color.Black;
			}

			// Reached whether or not record creation succeeded, as long as the early returns were
			// not taken.
			BarcodePfxSet.SetLastScanned(DateTime.Now);
		}

		#endregion

		#region CheckStopTimerByPrefix

		/// <summary>
		/// Copies the prefix values into the shared fields and, if the prefix's user has a running
		/// timer, loads that timer's values and raises the bStopTimer field instead of stopping the
		/// timer here. bTimerStopped reports whether that happened.
		/// </summary>
		void CheckStopTimerByPrefix(BarcodePfxSet BarcodePfxSet, ref bool bTimerStopped, bool bTaskCompleted)
		{
			bTimerStopped = false;
			sUserId = BarcodePfxSet.GetValue("UserID");
			sCategoryId = BarcodePfxSet.GetValue("CategoryID");
			sProjectId = BarcodePfxSet.GetValue("ProjectID");
			sTaskId = BarcodePfxSet.GetValue("ProjectTaskID");

			bool bCompletedTimeLog = Globals.StringToBool(BarcodePfxSet.GetValue("CompletedTimeLog"));
			// Without a user there is no timer to look up, so bTimerStopped stays false.
			if (sUserId.Length == 0) return;

			var TaskSet = new TaskSet(GlobalVars);
			string sLastUpdate = "";
			bool bTimerRunning = TaskSet.IsTimerRunning(sUserId, ref sLastUpdate);
			if (bTimerRunning)
			{
				CheckLoadValuesFromRunningTimer(BarcodePfxSet);
				bStopTimer = true;
				// Backdates the last scan by one day, the same value the clear keyword writes in
				// ProcessPrefixScan.
				BarcodePfxSet.SetLastScanned(DateTime.Now - new TimeSpan(1, 0, 0, 0));
				bTimerStopped = true;
			}

			return;
		}

		#endregion

		#region CheckStartTimerByPrefix

		/// <summary>
		/// Starts a timer for the prefix's user, on the scanned task if there is one, otherwise on
		/// project, subproject and category if the user has the free-entry right. Required scans
		/// must succeed before the timer starts. After a start, default values, required fields and
		/// the UI are refreshed.
		/// </summary>
		void CheckStartTimerByPrefix(BarcodePfxSet BarcodePfxSet, string sText, ref bool bTimerStarted)
		{
			bTimerStarted = false;
			// GetPrefixValues runs first; the four shared fields are then reset from the prefix
			// record, so those values take precedence.
			GetPrefixValues(BarcodePfxSet);
			sUserId = BarcodePfxSet.GetValue("UserID");
			sCategoryId = BarcodePfxSet.GetValue("CategoryID");
			sProjectId = BarcodePfxSet.GetValue("ProjectID");
			sTaskId = BarcodePfxSet.GetValue("ProjectTaskID");

			bool bCompletedTimeLog = Globals.StringToBool(BarcodePfxSet.GetValue("CompletedTimeLog"));

			// A user and a project are both required, and prefixes marked for completed time logs
			// never start a live timer.
			if (sUserId.Length == 0) return;
			if (sProjectId.Length == 0) return;
			if (bCompletedTimeLog) return;

			CheckRemoveUserFilter(sUserId);

			bool bTimerRunning;
			string sLastUpdate = "";
			bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sLastUpdate);
			// A timer already running is not replaced; only the scan values and UI are refreshed
			// from it.
			if (bTimerRunning)
			{
				CheckLoadValuesFromRunningTimer(BarcodePfxSet);
				InputTextBox_Text = "";
				UpdateUIScanValues();

				return;
			}

			if (sTaskId.Length > 0)
			{
				// A false result, for example when bPreventTimer is set, abandons the start before
				// any running timer is stopped.
				if (!CollectRequiredScans(true)) return;
				CheckStopTimer();
				// Only the task id is passed, since project and category come from the task;
				// sTimelogId receives the new time log's id.
				bTimerStarted = new TaskSet(GlobalVars).StartTimerByValues(sUserId, "", "", "", sTaskId, ref sTimelogId);
				if (bTimerStarted)
				{
					CheckSetDefaultTimelogValues(BarcodePfxSet, sText);
					UpdateRequiredScanFields();
					CheckLoadValuesFromRunningTimer(BarcodePfxSet);
					BarcodePfxSet.SetTimerStarted(true);
					InputTextBox_Text = "";
					UpdateUIScanValues();
				}
				return;
			}

			UserSet UserSet = new UserSet(GlobalVars);
			UserSet.Fill();
			// Without a task, starting is allowed only for users holding the UR_PT_NONE right;
			// otherwise nothing starts.
			bool bAllowFree = UserSet.HasRight(sUserId, Globals.UR_PT_NONE);
			bool bIsTaskRecognized = sTaskId.Length > 0;
			if (bAllowFree)
			{
				if (!CollectRequiredScans(true)) return;
				// Any timer running now is stopped before the new one starts on project,
				// subproject and category.
				bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sLastUpdate);
				if (bTimerRunning) new TaskSet(GlobalVars).StopTimerByUser(sUserId, false, false, ref sTimelogId);
				bTimerStarted = new TaskSet(GlobalVars).StartTimerByValues(sUserId, sProjectId, sSubprojectId, sCategoryId, "", ref sTimelogId);
				if (bTimerStarted)
				{
					CheckSetDefaultTimelogValues(BarcodePfxSet, sText);
					UpdateRequiredScanFields();
					CheckLoadValuesFromRunningTimer(BarcodePfxSet);
					BarcodePfxSet.SetTimerStarted(true);
					InputTextBox_Text = "";
					UpdateUIScanValues();
				}
			}
		}

		#endregion

		#region CheckRemoveUserFilter

		/// <summary>
		/// Clears the registry username when it resolves to an admin user other than the scanned
		/// user and the stored active view is 3. It returns without change if the registry entry is
		/// empty or names no known user.
		/// </summary>
		void CheckRemoveUserFilter(string sUserId)
		{
			string sRegUsername = Globals.GetRegKey("Database", "Username");
			if (sRegUsername == null || sRegUsername.Length == 0) return;
			var UserSet = new UserSet(GlobalVars);
			UserSet.Fill();
			string sRegUserId = UserSet.FindUserGuidByName(sRegUsername, true);
			if (sRegUserId == null || sRegUserId.Length == 0) return;
			// Comparison ignores case, so GUIDs differing only in letter case count as the same
			// user.
			if (String.Compare(sUserId, sRegUserId, true) != 0)
			{
				var UserSetCurrent = new UserSet(GlobalVars);
				UserSetCurrent.QueryById(sRegUserId);
				bool bCurrUserIsAdmin = Globals.StringToBool(UserSetCurrent.GetValue("Admin"));
				if (bCurrUserIsAdmin)
				{
					long l = Globals.StringToLong(Globals.GetRegKey("Prefs", "Active View"));
					if (l == 3) Globals.SetRegKey("Database", "Username", "");
				}
			}
		}

		#endregion

		#region IsTimerRunningForPrefix

		/// <summary>
		/// Reports whether the prefix's user has a running timer; a prefix without a user gives
		/// false without any query.
		/// </summary>
		bool IsTimerRunningForPrefix(BarcodePfxSet BarcodePfxSet)
		{
			string sUserId = BarcodePfxSet.GetValue("UserID");
			if (sUserId.Length == 0) return false;
			string sLastUpdate = "";
			bool bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sLastUpdate);
			return bTimerRunning;
		}

		#endregion

		#region ProcessPrefixScan

		/// <summary>
		/// Tries the scanned text as a user, then a category, project or task, then as a stop,
		/// completed or clear keyword, and finally passes it on as free text. bProcessed is true
		/// when the scan was consumed, including scans ignored because a timer is running.
		/// </summary>
		void ProcessPrefixScan(BarcodePfxSet BarcodePfxSet, string sString, ref bool bProcessed, ref bool bTimerStarted)
		{
			if (BarcodePfxSet == null) return;
			bProcessed = false;
			bTimerStarted = false;

			//.find a user

			UserSet UserSet = new UserSet(GlobalVars);
			UserSet.Fill();
			// Only users both active and allowed to log in are taken; any other match falls
			// through to the category search.
			string sScanUserGUID = UserSet.QueryByName(sString);
			if (sScanUserGUID != null && sScanUserGUID.Length > 0)
			{
				bool bActive = Globals.StringToBool(UserSet.GetValue("Active"));
				bool bLogin = Globals.StringToBool(UserSet.GetValue("Login"));
				if (bActive && bLogin)
				{
					string sUserUID = BarcodePfxSet.GetValue("UserID");
					if (String.Compare(sScanUserGUID, sUserUID, true) == 0)
					{
						CheckLoadValuesFromRunningTimer(BarcodePfxSet);
					}
					else
					{
						// Switching to another user clears the previous user's values and reloads
						// the prefix defaults, unless values were already scanned for this prefix.
						if (!BarcodePfxSet.GetValuesScanned())
						{
							BarcodePfxSet.SetValue("UserID", "");
							BarcodePfxSet.SetValue("CategoryID", "");
							BarcodePfxSet.SetValue("ProjectID", "");
							BarcodePfxSet.SetValue("ProjectTaskID", "");
							BarcodePfxSet.QueryByPrefix(BarcodePfxSet.GetValue("Prefix"));
						}

						BarcodePfxSet.SetValue("UserID", sScanUserGUID);
						CheckLoadValuesFromRunningTimer(BarcodePfxSet);
					}

					// The timer, completed time log and expense checks run in this order after
					// every recognized user, category, project or task; each check decides for
					// itself whether it applies.
					CheckStartTimerByPrefix(BarcodePfxSet, "", ref bTimerStarted);
					CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, "");
					CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, "");
					bProcessed = true;
					return;
				}
			}

			//.find a category

			string sLastUpdate = "";
			string sUserId = BarcodePfxSet.GetValue("UserID");
			// With no user on the prefix, no timer query is made and the timer counts as not
			// running.
			bool bTimerRunning = sUserId.Length > 0 && new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sLastUpdate);

			var CategorySet = new CategorySet(GlobalVars);
			string sScanCategoryGUID = CategorySet.QueryByName(sString);
			if (sScanCategoryGUID != null && sScanCategoryGUID.Length > 0)
			{
				// An inactive category, or one scanned while a timer runs, is still marked
				// processed but changes nothing.
				if (Globals.StringToBool(CategorySet.GetValue("Active")) && !bTimerRunning)
				{
					BarcodePfxSet.SetValue("CategoryID", sScanCategoryGUID);
					BarcodePfxSet.SetValuesScanned(true);
					CheckStartTimerByPrefix(BarcodePfxSet, "", ref bTimerStarted);
					CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, "");
					CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, "");
				}

				bProcessed = true;
			}
			else
			{
				//.find a project

				var ProjectSet = new ProjectSet(GlobalVars);
				string sScanProjectGUID = ProjectSet.QueryByName(sString);
				if (sScanProjectGUID != null && sScanProjectGUID.Length > 0)
				{
					if (Globals.StringToBool(ProjectSet.GetValue("Active")) && !bTimerRunning)
					{
						BarcodePfxSet.SetValue("ProjectID", sScanProjectGUID);
						SetPrefixNotes(BarcodePfxSet);

						BarcodePfxSet.SetValuesScanned(true);
						CheckStartTimerByPrefix(BarcodePfxSet, "", ref bTimerStarted);
						CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, "");
						CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, "");
					}

					bProcessed = true;
				}
				else
				{
					//.find a task

					var ProjectTaskSet = new ProjectTaskSet(GlobalVars);
					string sScanPrefixProjectGUID = BarcodePfxSet.GetValue("ProjectID");
					// Task names are matched within the prefix's project and the shared
					// sSubprojectId, which narrows duplicates when a project was scanned first.
					long lMatches = ProjectTaskSet.QueryByName(sString, sScanPrefixProjectGUID, sSubprojectId);
					if (lMatches > 0)
					{
						// A task name found more than once with no project known, for example the
						// same name in two projects, is rejected with a request to scan the
						// project first.
						if (lMatches > 1 && sScanPrefixProjectGUID.Length == 0)
						{
							StatusLabel_Text = "Please scan project name first";
							InputTextBox_Text = "";
							bProcessed = true;
						}
						else
						{
							if (!bTimerRunning)
							{
								// The task's own project and category replace the prefix values,
								// so the prefix always holds a consistent set for the chosen task.
								sScanPrefixProjectGUID = ProjectTaskSet.GetValue("ProjectID");
								string sScanTaskGUID = ProjectTaskSet.GetValue("GUID");
								string sScanCatGUID = ProjectTaskSet.GetValue("CategoryID");
								BarcodePfxSet.SetValue("ProjectID", sScanPrefixProjectGUID);
								BarcodePfxSet.SetValue("CategoryID", sScanCatGUID);
								BarcodePfxSet.SetValue("ProjectTaskID", sScanTaskGUID);
								SetPrefixNotes(BarcodePfxSet);

								BarcodePfxSet.SetValuesScanned(true);
								CheckStartTimerByPrefix(BarcodePfxSet, "", ref bTimerStarted);
								CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, "");
								CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, "");
							}

							bProcessed = true;
						}
					}
					else
					{
						string s = sString;
						s = s.ToLower();
						// Keywords are matched case-insensitively at the start of the text, so
						// "STOP" and "Stop-1" both stop, while "nostop" does not.
						bool bStop = s.IndexOf("stop") == 0;
						bool bCompleted = s.IndexOf("completed") == 0;
						if (bStop || bCompleted)
						{
							bool bTimerStopped = false;
							CheckStopTimerByPrefix(BarcodePfxSet, ref bTimerStopped, bCompleted);
							bProcessed = true;
						}
						else if (s.IndexOf("clear") == 0)
						{
							// Clear only backdates the last scan by one day and stores no other
							// values.
							BarcodePfxSet.SetLastScanned(DateTime.Now - new TimeSpan(1, 0, 0, 0));
							bProcessed = true;
						}
						else
						{
							// Unrecognized text reaches all three checks as sText, and bProcessed
							// stays false.
							CheckStartTimerByPrefix(BarcodePfxSet, sString, ref bTimerStarted);
							CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, sString);
							CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, sString);
						}
					}
				}
			}
		}

		#endregion

		#region BuildGridDataTable

		/// <summary>
		/// Rebuilds the scanner grid with one row per entry in CurrentScans. The grid is hidden and
		/// left unchanged when there are no scans.
		/// </summary>
		void BuildGridDataTable()
		{
			bool b = CurrentScans.Count > 0;
			DataGridViewScans_Visible = b;
			if (b == false) return;

			var dt = new DataTable();
			DataColumn c0 = dt.Columns.Add("Scanner");
			DataColumn c1 = dt.Columns.Add("User");
			DataColumn c2 = dt.Columns.Add("Project");
			DataColumn c3 = dt.Columns.Add("Task");
			DataColumn c4 = dt.Columns.Add("Timer");

			foreach (BarcodePfxSet ur in CurrentScans)
			{
				string sUserGuid = ur.GetValue("UserId");
				string sProjectId = ur.GetValue("ProjectId");
				string sCatId = ur.GetValue("CategoryId");

				var UserSet = new UserSet(GlobalVars);
				UserSet.QueryById(sUserGuid);
				string sUserName = UserSet.GetValue("User");

				string sTaskName = "None";
				string sTaskId = ur.GetValue("ProjectTaskId");
				// A task found by id replaces the prefix's project and category, so the row shows
				// the task's own project.
				if (sTaskId.Length > 0)
				{
					ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
					if (ProjectTaskSet.QueryById(sTaskId) == 1)
					{
						sTaskName = ProjectTaskSet.GetValue("Name");
						sProjectId = ProjectTaskSet.GetValue("ProjectID");
						sCatId = ProjectTaskSet.GetValue("CategoryID");
					}
				}

				var ProjectSet = new ProjectSet(GlobalVars);
				ProjectSet.QueryById(sProjectId);
				string sProjectName = ProjectSet.GetValue("Name");

				var CategorySet = new CategorySet(GlobalVars);
				CategorySet.QueryById(sCatId);
				string sCatName = CategorySet.GetValue("Name");

				string sTimerStartTime = "Waiting for scan";
				string sLastUpdate = "";
				var TaskSetForTimer = new TaskSet(GlobalVars);
				// The Timer column shows the start time of the user's timing task, or "Waiting for
				// scan" when none is found.
				if (TaskSetForTimer.QueryTimingTask(sUserGuid, ref sLastUpdate)) sTimerStartTime = TaskSetForTimer.GetValue("StartTime");

				var r1 = dt.NewRow();
				r1["Scanner"] = ur.GetValue("Prefix");
				r1["User"] = sUserName;
				r1["Project"] = sProjectName;
				r1["Task"] = sTaskName;
				r1["Timer"] = sTimerStartTime;
				dt.Rows.Add(r1);
			}

			DataGridViewScans_DataSource = dt;
		}

		#endregion

		#region CollectRequiredScans

		/// <summary>
		/// Returns false when bPreventTimer is set or collection fails or is cancelled, and true
		/// when there is nothing to collect. It rebuilds the before- or after-start requirement
		/// list, queues a prompt for each row, then strips a leading scanner prefix from each row's
		/// ScanValue.
		/// </summary>
		bool CollectRequiredScans(bool bBeforeTimerStarts)
		{
			if (bPreventTimer) return false;

			DeleteAllRequiredScans();
			ReadRequiredScans(bBeforeTimerStarts);

			int lMatchesCount = BarcodeReqSet.GetNumRecords();
			if (lMatchesCount == 0) return true;

			var DataTable = BarcodeReqSet.Tables[BarcodeReqSet.sDbTable];
			if (DataTable == null) return true;
			// The ScanValue column is added only once, so calling this again on the same table
			// does not fail on a duplicate column.
			bool bAlreadyAdded = DataTable.Columns["ScanValue"] != null;
			if (!bAlreadyAdded) DataTable.Columns.Add("ScanValue");

			bool bCancelSequence = false;

			lMatchesCount = BarcodeReqSet.GetNumRecords();
			for (int i = 0; i < lMatchesCount; i++)
			{
				var DataRow = DataTable.Rows[i];
				if (!CollectRequiredScan(DataRow, ref bCancelSequence)) return false;
				if (bCancelSequence) return false;
			}

			//... cleanup user prefixes from ScanValue

			int lPrefixCount = BarcodePfxSet.GetNumRecords();
			var PrefixDataTable = BarcodePfxSet.Tables[BarcodePfxSet.sDbTable];
			if (PrefixDataTable == null) return true;

			lMatchesCount = BarcodeReqSet.GetNumRecords();
			for (int i = 0; i < lMatchesCount; i++)
			{
				var DataRow = DataTable.Rows[i];
				string sValue = DataRow["ScanValue"].ToString();
				for (int j = 0; j < lPrefixCount; j++)
				{
					string sPrefix = PrefixDataTable.Rows[j]["Prefix"].ToString();
					// Only the first prefix that starts the value is removed, for example prefix
					// "A1" turns "A1123" into "123"; an empty prefix matches at index 0 and ends
					// the search without removing anything.
					if (sValue.IndexOf(sPrefix) == 0)
					{
						sValue = sValue.Remove(0, sPrefix.Length);
						break;
					}
				}
				DataRow["ScanValue"] = sValue;
			}

			return true;
		}

		/// <summary>
		/// Replaces BarcodeReqSet with the requirements for the current project and category, taken
		/// from the task when exactly one matches. It then drops rows for other tasks, rows outside
		/// the user's groups, rows for the other timing phase, and rows whose condition script
		/// fails.
		/// </summary>
		void ReadRequiredScans(bool bBeforeTimerStarts)
		{
			BarcodeReqSet = new BarcodeReqSet(GlobalVars);

			string sPProjectId = sProjectId;
			string sSSubsystemId = sSubprojectId;
			string sPCategoryId = sCategoryId;
			string sTaskName = "";
			if (sTaskId.Length > 0)
			{
				var TaskSetTask = new ProjectTaskSet(GlobalVars);
				if (TaskSetTask.QueryById(sTaskId) == 1)
				{
					sTaskName = TaskSetTask.GetValue("Name");
					sPProjectId = TaskSetTask.GetValue("ProjectID");
					sSSubsystemId = TaskSetTask.GetValue("SubsystemID");
					sPCategoryId = TaskSetTask.GetValue("CategoryID");
				}
			}

			// When the query finds nothing, the replaced BarcodeReqSet stays empty and the
			// filtering below is skipped.
			BarcodeReqSet.QueryByValues(sPProjectId, sPCategoryId);
			if (BarcodeReqSet.GetNumRecords() == 0) return;

			var UserSet = new UserSet(GlobalVars);
			UserSet.ResolveBarcodeReqUserGroups(BarcodeReqSet, sUserId);

			int l = BarcodeReqSet.GetNumRecords();
			DataTable DataTable = BarcodeReqSet.Tables[BarcodeReqSet.sDbTable];
			bool bColAdded = DataTable.Columns["UsrGrp"] != null;
			if (!bColAdded) DataTable.Columns.Add("UsrGrp");
			// Rows are walked from the end so each RemoveAt leaves the indices of rows not yet
			// visited unchanged.
			for (int i = l - 1; i >= 0; i--)
			{
				var r = DataTable.Rows[i];
				if (!String.IsNullOrEmpty(sTaskName))
				{
					sTaskName = sTaskName.Trim();
					string sBrTaskName = r["TaskName"].ToString();
					// TaskName holds '~'-separated names; an empty value applies to every task.
					// Otherwise a row is kept when any name begins the task's name, for example
					// "Weld" keeps a row for task "Welding frame". The match is case-sensitive.
					string[] arrayBrTaskNames = sBrTaskName.Split('~');
					bool bAppliesToAllTasks = arrayBrTaskNames.Length == 0 || String.IsNullOrEmpty(sBrTaskName);
					bool bFound = false;
					string sOneTask;

					for (int j = 0; j < arrayBrTaskNames.Length; j++)
					{
						sOneTask = arrayBrTaskNames[j];
						if (String.IsNullOrEmpty(sOneTask)) continue;
						sOneTask = sOneTask.Trim();
						if (sTaskName.IndexOf(sOneTask) == 0) bFound = true;
					}

					if (bAppliesToAllTasks == false && bFound == false)
					{
						DataTable.Rows.RemoveAt(i);
						continue;
					}
				}

				// UsrGrp is filled by ResolveBarcodeReqUserGroups; rows it did not mark true are
				// removed.
				bool bInUsrGrp = Globals.StringToBool(r["UsrGrp"].ToString());
				if (bInUsrGrp == false)
				{
					DataTable.Rows.RemoveAt(i);
					continue;
				}

				// ScanWhen 0 marks a requirement collected before the timer starts, and any other
				// value one collected later; each call keeps only one of the two groups.
				long l0 = Globals.StringToLong(r["ScanWhen"].ToString());
				if (bBeforeTimerStarts)
				{
					if (l0 != 0)
					{
						DataTable.Rows.RemoveAt(i);
						continue;
					}
				}
				else
				{
					if (l0 == 0)
					{
						DataTable.Rows.RemoveAt(i);
						continue;
					}
				}

				if (!CheckRequiredScanConditionScript(r))
				{
					DataTable.Rows.RemoveAt(i);
					continue;
				}
			}
		}

		/// <summary>
		/// Keeps the row (true) when it has no condition script or the script id matches nothing.
		/// Otherwise the script runs against the current time log, or against an in-memory log
		/// built from the scanned values when sTimelogId gives no record.
		/// </summary>
		bool CheckRequiredScanConditionScript(DataRow Row)
		{
			if (Row == null) return true;
			string sName = Row["Name"].ToString();
			string sFieldName = Row["FieldName"].ToString();

			var sConditionScriptId = Row["ConditionScriptID"].ToString();
			if (String.IsNullOrEmpty(sConditionScriptId)) return true;
			var ScriptSet = new ScriptSet(GlobalVars);
			int lCount = ScriptSet.QueryById(sConditionScriptId);
			if (lCount < 1) return true;

			var BaseDataSet = new BaseDataSet(GlobalVars);
			var RecordSetFromIdOnly = BaseDataSet.GetRecordSetFromIdOnly(sTimelogId, false);
			if (RecordSetFromIdOnly == null) RecordSetFromIdOnly = CreateTempTimelogFromScannedValues();
			bool bCheckPassed = true; // Do not skip Required Scans unless valid scripting can be run.
			ScriptSet.RunAsBoolResult(sName, sFieldName, ref bCheckPassed, ref sError, RecordSetFromIdOnly);
			return bCheckPassed;
		}

		/// <summary>
		/// Drops the previous requirement list by replacing BarcodeReqSet with a new instance.
		/// </summary>
		void DeleteAllRequiredScans()
		{
			BarcodeReqSet = new BarcodeReqSet(GlobalVars);
		}

		/// <summary>
		/// Validates the row's time log field names, then queues a Prompt built from the row and
		/// the shared scan fields. A setup problem is reported through sError and the status label,
		/// and the row is skipped while the sequence continues, since this still returns true.
		/// </summary>
		bool CollectRequiredScan(DataRow Row, ref bool bCancelSequence)
		{
			string sName = Row["Name"].ToString();
			string sFieldName = Row["FieldName"].ToString();
			Row["ScanValue"] = "";

			if (sFieldName.Length == 0)
			{
				string s = String.Format("The setup for this barcode requirement is missing the time log field name. Without a field name, scanned values cannot be placed into a time log.\n\n    {0}", sName);
				sError = s;
				StatusLabel_Text = s;
				return true;
			}

			// A '~' after the first character marks a list of fields; each name in the list must
			// map to a time log column.
			bool bMultiField = sFieldName.IndexOf('~') > 0;
			if (!bMultiField)
			{
				string sDbCol = new TaskSet(GlobalVars).FieldNameToDbColumn(sFieldName);
				if (sDbCol == null || sDbCol.Length == 0)
				{
					string s = String.Format("The setup for this barcode requirement has a problem:\n\n    {0}\n\nThe time log field '{1}' does not exist.", sName, sFieldName);
					sError = s;
					StatusLabel_Text = s;
					return true;
				}
			}
			else
			{
				ArrayList arrayNames = Globals.StringToArray(sFieldName, '~');
				for (int i = 0; i < arrayNames.Count; i++)
				{
					string sName2 = (string)arrayNames[i];
					var sDbCol = new TaskSet(GlobalVars).FieldNameToDbColumn(sName2);
					if (sDbCol == null || sDbCol.Length == 0)
					{
						string s = String.Format("The setup for this barcode requirement has a problem:\n\n    {0}\n\nThe time log field '{1}' does not exist.", sName, sName2);
						sError = s;
						StatusLabel_Text = s;
						return true;
					}
				}
			}

			// A field that already has a pending value in NewPropertyValues gets no prompt.
			if (NewPropertyValues != null && NewPropertyValues.FirstOrDefault(x => x.sProperty == sFieldName) != null) return true;

			string sGUID = Row["GUID"].ToString();
			var BarcodeReqSet = new BarcodeReqSet(GlobalVars);
			BarcodeReqSet.QueryById(sGUID);
			// InfoType 1 makes the prompt ask for a quantity.
			int lnInfoType = Globals.StringToLong(Row["InfoType"]);
			bool bRequestQty = (lnInfoType == 1);
			var Prompt = new Prompt();
			Prompt.GlobalVars = GlobalVars;
			Prompt.sTitle = Row["Name"].ToString();
			Prompt.sPrompt = Row["Prompt"].ToString();
			// The first queued prompt takes any unrecognized scan as its initial value; the value
			// is cleared right after, so later prompts start empty.
			Prompt.sInitialValue = sFirstRequiredScanInitialValue;
			Prompt.UserObject1 = new TaskSet(GlobalVars);
			Prompt.sRecordsetId = sTimelogId;

			Prompt.sValue = "";
			Prompt.sField = Row["FieldName"].ToString();
			// Entry 0 means the value is expected from a scan rather than typed in.
			Prompt.bScanValue = Globals.StringToLong(Row["Entry"].ToString()) == 0;
			Prompt.sRuleBits = Row["RuleBits"].ToString();
			Prompt.sContainsValue = Row["RuleValue"].ToString().Trim();
			Prompt.nRuleType = Globals.StringToLong(Row["RuleType"].ToString());
			Prompt.sRuleChoices = Row["RuleChoices"].ToString();
			Prompt.sRuleScriptId = Row["RuleScriptID"].ToString();

			Prompt.sConditionProjectId = Row["ProjectID"].ToString();
			Prompt.sConditionCategoryId = Row["CategoryID"].ToString();
			Prompt.sConditionTaskNames = Row["TaskName"].ToString();
			if (Prompt.sConditionTaskNames != null) Prompt.sConditionTaskNames = Prompt.sConditionTaskNames.Trim();

			Prompt.nInfoType = lnInfoType;
			Prompt.bRequestQty = bRequestQty;
			Prompt.sTimelogId = sTimelogId;
			Prompt.sUserId = sUserId;
			Prompt.sTaskId = sTaskId;
			Prompt.sProjectId = sProjectId;
			Prompt.sCategoryId = sCategoryId;
			Prompt.sClientId = sClientId;
			Prompt.sInventoryId = sToolControlId;
			Prompt.sToolId = sToolId;

			// Prompts are only queued here; showing them and storing the answers happens
			// elsewhere.
			Prompts.Add(Prompt);
			sFirstRequiredScanInitialValue = "";

			return true;
		}

		/// <summary>
		/// Builds a TaskSet record filled from the shared scan fields so condition scripts have
		/// time log values to read before a real time log exists.
		/// </summary>
		TaskSet CreateTempTimelogFromScannedValues()
		{
			var MemoryTimelogSet = new TaskSet(GlobalVars);
			MemoryTimelogSet.CreateRecord();
			MemoryTimelogSet.SetUserIdUpdate(sUserId);
			MemoryTimelogSet.SetClientIdUpdate(sClientId);
			MemoryTimelogSet.SetProjectIdUpdate(sProjectId);
			MemoryTimelogSet.SetSubprojectIdUpdate(sSubprojectId);
			MemoryTimelogSet.SetCategoryIdUpdate(sCategoryId);
			MemoryTimelogSet.SetProjectTaskIdUpdate(sTaskId);
			return MemoryTimelogSet;
		}

		#endregion

		/// <summary>
		/// Resolves project, category and task name the same way as ReadRequiredScans, runs the
		/// project controls for the user, and adds their alerts to MessageBoxAlerts. The returned
		/// value is also stored in bPreventTimer, which makes CollectRequiredScans refuse to start.
		/// </summary>
		bool CheckProjectControl()
		{
			string sPProjectId = sProjectId;
			string sSSubsystemId = sSubprojectId;
			string sPCategoryId = sCategoryId;
			string sTaskName = "";
			if (sTaskId.Length > 0)
			{
				var TaskSetTask = new ProjectTaskSet(GlobalVars);
				if (TaskSetTask.QueryById(sTaskId) == 1)
				{
					sTaskName = TaskSetTask.GetValue("Name");
					sPProjectId = TaskSetTask.GetValue("ProjectID");
					sSSubsystemId = TaskSetTask.GetValue("SubsystemID");
					sPCategoryId = TaskSetTask.GetValue("CategoryID");
				}
			}

			var ArrayListMsgAlerts = new ArrayList();
			new ProjectControlSet(GlobalVars).CheckProjectControls(sUserId, sPProjectId, sPCategoryId, sTaskName, ref ArrayListMsgAlerts, ref bPreventTimer);
			foreach (MessageAlert ma in ArrayListMsgAlerts) MessageBoxAlerts.Add(ma);
			return bPreventTimer;
		}

		#region CheckApplyUnrecognizedScanToFirstRequiredScan

		/// <summary>
		/// Uses an unrecognized scan as the first before-start required value. It returns true only
		/// when before-start requirements exist, no after-start requirements exist, and
		/// CheckCanStartTimer agrees; in that case the input box is cleared and the text shown.
		/// </summary>
		public bool CheckApplyUnrecognizedScanToFirstRequiredScan(string sText)
		{
			try
			{
				if (String.IsNullOrEmpty(sText)) return false;
				if (String.IsNullOrEmpty(sText.Trim())) return false;

				sText = sText.Trim();
				sFirstRequiredScanInitialValue = "";

				// Each ReadRequiredScans call replaces BarcodeReqSet, so after this method it
				// holds the after-start list.
				ReadRequiredScans(true);
				if (BarcodeReqSet == null) return false;
				if (BarcodeReqSet.GetNumRecords() == 0) return false;

				ReadRequiredScans(false);
				if (BarcodeReqSet == null) return false;
				if (BarcodeReqSet.GetNumRecords() > 0) return false;

				// Set before CheckCanStartTimer so that CollectRequiredScan can copy it into the
				// first prompt it queues.
				sFirstRequiredScanInitialValue = sText;
				bool bCanStart = CheckCanStartTimer();
				if (!bCanStart) return false;

				InputTextBox_Text = "";
				StatusLabel_Text = sText.Trim();

				return true;
			}
			catch (Exception ex)
			{
				string s = ex.Message;
			}
			finally
			{
				// Cleared on every exit, including success, so the text cannot become the initial
				// value of prompts from a later scan.
				sFirstRequiredScanInitialValue = ""; 
			}

			return false;
		}

		#endregion
	}
}
