/*
 * Turns prefixed barcode scans into timer actions and collects the extra "required scan" values
 * that go with a time log. ProcessPrefixScan matches the scanned text against users, categories,
 * projects and tasks in that order, stores the matched ids on the BarcodePfxSet record, and calls
 * CheckStartTimerByPrefix, which copies those ids into the class fields and starts a task timer or
 * a project-level timer. Before a start, CollectRequiredScans uses ReadRequiredScans to fill the
 * shared BarcodeReqSet with the requirements that apply and queues one Prompt per row. After a
 * start, UpdateRequiredScanFields writes the ScanValue column of that same set into the running
 * time log. The methods share sUserId, sProjectId, sSubprojectId, sCategoryId, sTaskId,
 * sTimelogId, BarcodeReqSet and bPreventTimer, so ReadRequiredScans sees whatever ids the last
 * prefix scan left in those fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

using cysafen;

namespace bcdata
{
	public partial class BcData
	{
        /// <summary>
        /// Starts a timer only when the prefix record has a user and a project, is not a
        /// completed-time-log prefix, and the user has no running timer. A task timer is tried
        /// first when a task id is present. If that does not start, a project-level timer with no
        /// task is tried, but only when the user holds the UR_PT_NONE right. Both paths collect the
        /// before-start required scans first, then apply default values and write the required scan
        /// fields to the new log.
        /// </summary>
        void CheckStartTimerByPrefix(BarcodePfxSet BarcodePfxSet, string sText, ref bool bTimerStarted)
		{
			// Reset first so that every early return reports that no timer was started.
			bTimerStarted = false;

			GetPrefixValues(BarcodePfxSet);
			
			// These class fields, not the prefix record, are what ReadRequiredScans,
			// CheckRequiredScanConditionScript and the Prompt setup read later.
			sUserId     = BarcodePfxSet.GetValue("UserID");
			sCategoryId = BarcodePfxSet.GetValue("CategoryID");
			sProjectId  = BarcodePfxSet.GetValue("ProjectID");
			sTaskId     = BarcodePfxSet.GetValue("ProjectTaskID");

			// A completed-time-log prefix never starts a timer here. ProcessPrefixScan calls
			// CheckCreateCompletedTimeLogByPrefix right after this method to handle that case.
			bool bCompletedTimeLog = Globals.StringToBool(BarcodePfxSet.GetValue("CompletedTimeLog"));

			if (sUserId.Length == 0)
				return;
			if (sProjectId.Length == 0)
				return;
			if (bCompletedTimeLog)
				return;
	
			//	If user is configured as the default user of the filter, and the scanned timer started has a different user,
			//	remove the filter.

			CheckRemoveUserFilter(sUserId);

			string sTemp = "";

			// The running log id lands in sTemp and is thrown away. When a timer is already
			// running, nothing new is started; the prefix only takes its values from that timer
			// and the UI is refreshed.
			bool bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sTemp, false);

			if (bTimerRunning)
			{
				CheckLoadValuesFromRunningTimer(BarcodePfxSet);
				InputTextBox_Text = "";
				UpdateUIScanValues();
			}
			else
			{
				if (sTaskId.Length > 0)
				{
					// Returns false when bPreventTimer is set or a requirement cancels the
					// sequence. In either case no timer is stopped or started.
					if (!CollectRequiredScans(true))
						return;

					CheckStopTimer();

					// Only the task id is passed. The project, subproject and category stay empty
					// because the task record carries them. sTimelogId receives the id of the new
					// log.
					bTimerStarted = new TaskSet(GlobalVars).StartTimerByValues(sUserId, "", "", "", sTaskId, ref sTimelogId, (int)TaskLogType.Task);

					if (bTimerStarted)
					{
						// Defaults go in first. UpdateRequiredScanFields then finds the new log
						// through QueryTimingTask and writes the collected ScanValue entries into
						// it. Only after that is the prefix reloaded from the running timer.
						CheckSetDefaultTimelogValues(BarcodePfxSet, sText, true);
						UpdateRequiredScanFields(true);
						CheckLoadValuesFromRunningTimer(BarcodePfxSet);
						
						// Marks the prefix record as the one that started the timer.
						BarcodePfxSet.SetTimerStarted(true);

						InputTextBox_Text = "";
						UpdateUIScanValues();
						return;
					}
				}

				//	Check the permission value before trying to start a timer for the project-only, generic task.

				UserSet UserSet = new UserSet(GlobalVars);

				// Fill loads the user records before HasRight is asked about sUserId.
				UserSet.Fill();

				bool bPerm = UserSet.HasRight(sUserId, Globals.UR_PT_NONE);
				bool bHasTaskGuid = (sTaskId.Length > 0);

				//	Allow the user to timing without an assigned task?

				if (bPerm)
				{
					//	Required scann need to be called before the timelog is started (so
					//	the timelog taskid can be set).

					if (!CollectRequiredScans(true))
						return;

					sTemp = "";

					// The running state is checked again after the required scans are collected.
					// Any running timer is stopped before the project-level timer starts, so the
					// user never has two timers. The stop and the start both write sTimelogId, and
					// the start's value is the one that remains.
					bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sTemp, false);

					if (bTimerRunning)
						new TaskSet(GlobalVars).StopTimerByUser(sUserId, false, false, ref sTimelogId);

					// An empty task id starts a generic timer on the project, subproject and
					// category.
					bTimerStarted = new TaskSet(GlobalVars).StartTimerByValues(sUserId, sProjectId, sSubprojectId, sCategoryId, "", 
						ref sTimelogId, (int)TaskLogType.Task);

					if (bTimerStarted)
					{
						CheckSetDefaultTimelogValues(BarcodePfxSet, sText, true);
						UpdateRequiredScanFields(true);
						CheckLoadValuesFromRunningTimer(BarcodePfxSet);

						BarcodePfxSet.SetTimerStarted(true);

						InputTextBox_Text = "";
						UpdateUIScanValues();
					}
				}
			}
		}

		/// <summary>
		/// Reads the database username stored in the registry and looks up its user. The stored
		/// username is cleared only when that user differs from the scanned one, is an Admin, and
		/// the Active View preference equals Current. Example: the stored name belongs to admin A
		/// and user B is scanned, so the name is cleared. If A is scanned, it is kept.
		/// </summary>
		void CheckRemoveUserFilter(string sUserId)
		{
			//	Prevent the current user from getting the scan value.

			string sUsername = Globals.GetRegKey("Database", "Username");

			if (sUsername == null || sUsername.Length == 0)
				return;

			UserSet UserSet = new UserSet(GlobalVars);

			UserSet.Fill();

			string sPreventGuid = UserSet.FindUserGuidByName(sUsername, true);

			if (sPreventGuid == null || sPreventGuid.Length == 0)
				return;
			// The GUIDs are compared case-insensitively, so the same id in a different letter case
			// counts as the same user.
			if (String.Compare(sUserId, sPreventGuid, true) != 0)
			{
				UserSet = new UserSet(GlobalVars);

				UserSet.QueryById(sPreventGuid);

				bool bAdmin = Globals.StringToBool(UserSet.GetValue("Admin"));

				if (bAdmin)
				{
					// The registry value is parsed as a number before it is compared with the
					// ActiveViewType enum value.
					long nActiveView = Globals.StringToLong(Globals.GetRegKey("Prefs", "Active View"));

					if (nActiveView == (int)ActiveViewType.Current)
					{
						Globals.SetRegKey("Database", "Username", "");
					}
				}
			}
		}

		/// <summary>
		/// Returns false when the prefix has no user. The local sTimelogId hides the class field of
		/// the same name, so this check never changes the shared time log id.
		/// </summary>
		bool IsTimerRunningForPrefix(BarcodePfxSet BarcodePfxSet)
		{
			string sUserId = BarcodePfxSet.GetValue("UserID");

			if (sUserId.Length == 0)
				return false;

			string sTimelogId = "";

			bool bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sTimelogId, false);

			return bTimerRunning;
		}

		/// <summary>
		/// Decides what the text after a prefix means. It is tried in this order: an active login
		/// user, a category, a project, a task, and then the keywords stop, completed and clear.
		/// bProcessed ends true for each of these. Any other text is passed to the timer and
		/// completed-entry handlers, and bProcessed stays false.
		/// </summary>
		void ProcessPrefixScan(BarcodePfxSet BarcodePfxSet, string sString, ref bool bProcessed, ref bool bTimerStarted)
		{
			// Returns before the ref flags are reset, so on a null prefix the caller keeps the
			// values it passed in.
			if (BarcodePfxSet == null)
				return;

			bProcessed = false;
			bTimerStarted = false;

			UserSet UserSet = new UserSet(GlobalVars);

			UserSet.Fill();

			// QueryByName returns the matching user id. An empty result means the text is not a
			// user name.
			string sTemp = UserSet.QueryByName(sString);

			if (sTemp != null && sTemp.Length > 0)
			{
				bool bActive = Globals.StringToBool(UserSet.GetValue("Active"));
				bool bLogin  = Globals.StringToBool(UserSet.GetValue("Login"));

				// A user who is inactive or cannot log in is not treated as a user scan. The text
				// then goes on to the category, project and task lookups.
				if (bActive && bLogin)
				{
					string sPrefixUserId2 = BarcodePfxSet.GetValue("UserID");

					// Scanning the user the prefix already holds keeps the prefix values and only
					// reloads them from that user's running timer.
					if (String.Compare(sTemp, sPrefixUserId2, true) == 0)
					{
						CheckLoadValuesFromRunningTimer(BarcodePfxSet);
					}
					else
					{
						//	Clear these values so that a default task can change.

						if (!BarcodePfxSet.GetValuesScanned())
						{
							// Values set by an earlier category, project or task scan set the
							// ValuesScanned flag and are kept. Without that flag, the ids are
							// cleared and the prefix record is queried again, which brings back
							// its stored defaults.
							BarcodePfxSet.SetValue("UserID", "");
							BarcodePfxSet.SetValue("CategoryID", "");
							BarcodePfxSet.SetValue("ProjectID", "");
							BarcodePfxSet.SetValue("ProjectTaskID", "");
							BarcodePfxSet.QueryByPrefix(BarcodePfxSet.GetValue("Prefix"));
						}

						// The new user id is set after the reload, so the query cannot overwrite
						// it.
						BarcodePfxSet.SetValue("UserID", sTemp);
						CheckLoadValuesFromRunningTimer(BarcodePfxSet);
					}

					//	If the:
					//	A) timer is not running or 
					//	B) scanned user does not have a task assigned and the user is running without a task
					//	create a new time log, else the created time log will be created on the active task

					CheckStartTimerByPrefix(BarcodePfxSet, "", ref bTimerStarted);

					CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, "");
					CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, "");

					// A user scan counts as processed even when no timer was started.
					bProcessed = true;

					return;
				}
			}

			//	The user's scan identified no new users. 
			//	Allow scanning a category, project, or task while a user is timing without a task.
			//	A timelog will not be started if the user is running on a timer.

			sTemp = "";

			string sPrefixUserId = BarcodePfxSet.GetValue("UserID");

			// The && short-circuits, so the timer is only queried when the prefix has a user.
			bool bTiming = (sPrefixUserId.Length > 0) && new TaskSet(GlobalVars).IsTimerRunning(sPrefixUserId, ref sTemp, false);
			
			string sCategoryId;

			CategorySet CategorySet = new CategorySet(GlobalVars);

			sCategoryId = CategorySet.QueryByName(sString);

			if (sCategoryId != null && sCategoryId.Length > 0)
			{
				// When the category is inactive or the user is already timing, the scan is still
				// consumed (bProcessed true) but changes nothing.
				if (Globals.StringToBool(CategorySet.GetValue("Active")) && !bTiming)
				{
					BarcodePfxSet.SetValue("CategoryID", sCategoryId);
					// Setting ValuesScanned keeps this category when a different user is scanned
					// next on the same prefix.
					BarcodePfxSet.SetValuesScanned(true);

					CheckStartTimerByPrefix(BarcodePfxSet, "", ref bTimerStarted);

					CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, "");
					CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, "");
				}

				bProcessed = true;

				return;
			}

			string sProjectId;

			ProjectSet ProjectSet = new ProjectSet(GlobalVars);

			//	Because a project (ClientNumber) and a task are scanned using the same convention, check for a project first.

			sProjectId = ProjectSet.QueryByName(sString);

			if (sProjectId != null && sProjectId.Length > 0)
			{
				if (Globals.StringToBool(ProjectSet.GetValue("Active")) && !bTiming)
				{
					BarcodePfxSet.SetValue("ProjectID", sProjectId);
					SetPrefixNotes(BarcodePfxSet);
					BarcodePfxSet.SetValuesScanned(true);

					CheckStartTimerByPrefix(BarcodePfxSet, "", ref bTimerStarted);

					CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, "");
					CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, "");
				}

				bProcessed = true;

				return;
			}

			string sProjectTaskId;

			ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);

			sProjectId = BarcodePfxSet.GetValue("ProjectID");

			// The task lookup is narrowed by the prefix's current project and the class
			// subproject. The return value is the number of tasks that match.
			int nNumRecords = ProjectTaskSet.QueryByName(sString, sProjectId, sSubprojectId);
			
			if (nNumRecords > 0)
			{
				//	If multiple tasks are returned and there's no project, prompt for a project.

				if (nNumRecords > 1 && sProjectId.Length == 0)
				{
					StatusLabel_Text = "Please scan project name first";
					InputTextBox_Text = "";
					bProcessed = true;
				}
				else
				{
					//	First save the now complete task record to the timelog record.
					//	If the user is timing, save the task values to the barcode prefix for when the user task ends.

					if (!bTiming)
					{
						// The task's own project and category replace whatever the prefix held, so
						// all three ids agree.
						sProjectId = ProjectTaskSet.GetValue("ProjectID");
						string sTaskId = ProjectTaskSet.GetValue("GUID");
						string sCategoryId2 = ProjectTaskSet.GetValue("CategoryID");

						BarcodePfxSet.SetValue("ProjectID", sProjectId);
						BarcodePfxSet.SetValue("CategoryID", sCategoryId2);
						BarcodePfxSet.SetValue("ProjectTaskID", sTaskId);
						SetPrefixNotes(BarcodePfxSet);
						BarcodePfxSet.SetValuesScanned(true);

						CheckStartTimerByPrefix(BarcodePfxSet, "", ref bTimerStarted);

						CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, "");
						CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, "");
					}

					bProcessed = true;
				}

				return;
			}

			string sTemp2 = sString;

			//	If 'Stop', 'Completed', or 'Clear' was scanned...
			//	Handle both "completed &kdjflsfj..." and "completed &" scans, meaning the time log is complete.
		
			sTemp2 = sTemp2.ToLower();

			// After lowercasing, IndexOf(...) == 0 means "starts with". So "STOP", "Stop now" and
			// "completed &x" all match.
			bool bStop      = sTemp2.IndexOf("stop") == 0;
			bool bCompleted = sTemp2.IndexOf("completed") == 0;

			if (bStop || bCompleted)
			{
				bool bCompletedTimeLog = false;

				// The completed flag tells the stop routine whether to mark the log as complete.
				// The bCompletedTimeLog it returns is not used here.
				CheckStopTimerByPrefix(BarcodePfxSet, ref bCompletedTimeLog, bCompleted);

				bProcessed = true;
			}
			else if (sTemp2.IndexOf("clear") == 0)
			{
				//	Clear the last scan so that a new one can happen immediately and the timer won't be started.

				BarcodePfxSet.SetLastScanned(DateTime.Now - new TimeSpan(1, 0, 0, 0));

				bProcessed = true;
			}
			else
			{
				// The raw text goes to the start and completed handlers. bProcessed stays false,
				// so the caller can still treat the scan as unrecognized.
				CheckStartTimerByPrefix(BarcodePfxSet, sString, ref bTimerStarted);

				CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet, sString);
				CheckCreateCompletedExpenseByPrefix(BarcodePfxSet, sString);
			}
		}

		/// <summary>
		/// Builds one grid row per active prefix scan, showing the scanner prefix, user, project,
		/// task and timer state. When there are no scans, the grid is hidden and its data source is
		/// left unchanged.
		/// </summary>
		void BuildGridDataTable()
		{
			bool bHasScans = CurrentScans.Count > 0;

			DataGridViewScans_Visible = bHasScans;

			if (!bHasScans)
				return;

			DataTable DataTable = new DataTable();

			DataColumn Column = DataTable.Columns.Add("Scanner");
			DataTable.Columns.Add("User");
			DataTable.Columns.Add("Project");
			DataTable.Columns.Add("Task");
			DataTable.Columns.Add("Timer");

			foreach (BarcodePfxSet BarcodePfxSet in CurrentScans)
			{
				string sUserId = BarcodePfxSet.GetValue("UserId");
				string sProjectId = BarcodePfxSet.GetValue("ProjectId");
				string sCategoryId = BarcodePfxSet.GetValue("CategoryId");

				UserSet UserSet = new UserSet(GlobalVars);

				UserSet.QueryById(sUserId);

				string sUser = UserSet.GetValue("User");
				string sTask = "None";
				string sTaskId = BarcodePfxSet.GetValue("ProjectTaskId");

				// When the task id resolves to exactly one record, that task's project and
				// category replace the ones stored on the prefix.
				if (sTaskId.Length > 0)
				{
					ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);

					if (ProjectTaskSet.QueryById(sTaskId) == 1)
					{
						sTask = ProjectTaskSet.GetValue("Name");
						sProjectId = ProjectTaskSet.GetValue("ProjectID");
						sCategoryId = ProjectTaskSet.GetValue("CategoryID");
					}
				}

				ProjectSet ProjectSet = new ProjectSet(GlobalVars);

				ProjectSet.QueryById(sProjectId);

				string sProject = ProjectSet.GetValue("Name");

				CategorySet CategorySet = new CategorySet(GlobalVars);

				CategorySet.QueryById(sCategoryId);

				string sCategory = CategorySet.GetValue("Name");
				string sTimer = "Waiting for scan";

				string sTimelogId = "";

				TaskSet TaskSet = new TaskSet(GlobalVars);

				// The Timer column shows the StartTime of the user's running log. It stays
				// "Waiting for scan" when the user has no running log.
				if (TaskSet.QueryTimingTask(sUserId, ref sTimelogId))
					sTimer = TaskSet.GetValue("StartTime");

				DataRow DataRow = DataTable.NewRow();
				DataRow["Scanner"] = BarcodePfxSet.GetValue("Prefix");
				DataRow["User"] = sUser;
				DataRow["Project"] = sProject;
				DataRow["Task"] = sTask;
				DataRow["Timer"] = sTimer;
				DataTable.Rows.Add(DataRow);
			}

			DataGridViewScans_DataSource = DataTable;
		}

		/// <summary>
		/// Returns true if the current scan is allowed
		/// </summary>
		/// <param name="bBeforeTimerStarts"></param>
		/// <returns></returns>
		bool CollectRequiredScans(bool bBeforeTimerStarts)
		{
			// bPreventTimer is set by CheckProjectControl, and while it is true this method blocks
			// every start.
			if (bPreventTimer)
				return false;
	
			DeleteAllRequiredScans();
			
			ReadRequiredScans(bBeforeTimerStarts);

			// No applicable requirement means the scan is allowed without any prompt.
			if (BarcodeReqSet.GetNumRecords() == 0)
				return true;

			DataTable DataTable = BarcodeReqSet.Tables[BarcodeReqSet.sDbTable];

			if (DataTable == null)
				return true;

			// ScanValue holds each row's collected value. UpdateRequiredScanFields reads it later,
			// so the column must exist before CollectRequiredScan writes to it.
			bool bIsScanValue = (DataTable.Columns["ScanValue"] != null);

			if (!bIsScanValue)
				DataTable.Columns.Add("ScanValue");

			bool bCancelSequence = false;

			int nNumRecords = BarcodeReqSet.GetNumRecords();

			for (int nRow = 0; nRow < nNumRecords; nRow++)
			{
				DataRow Row = DataTable.Rows[nRow];

				// Each row queues a Prompt and resets its ScanValue to empty.
				if (!CollectRequiredScan(Row, ref bCancelSequence))
					return false;

				if (bCancelSequence)
					return false;
			}

			//	Remove any prefix from the values. This supports use of a barcode prefix as a suffix in time logs.

			int nNumPfxRecords = BarcodePfxSet.GetNumRecords();
			// Removes at most one scanner prefix from the front of each value, taking the first
			// match in prefix-table order. Example: with prefixes "A1" and "B2", the value "A1123"
			// becomes "123", while "123A1" is left unchanged.
			DataTable PfxDataTable = BarcodePfxSet.Tables[BarcodePfxSet.sDbTable];

			// Without a prefix table, the collected values are kept exactly as they are.
			if (PfxDataTable == null)
				return true;

			nNumRecords = BarcodeReqSet.GetNumRecords();

			for (int nRow = 0; nRow < nNumRecords; nRow++)
			{
				DataRow Row = DataTable.Rows[nRow];
				string sValue = Row["ScanValue"].ToString();

				for (int nPfxRow = 0; nPfxRow < nNumPfxRecords; nPfxRow++)
				{
					string sPrefix = PfxDataTable.Rows[nPfxRow]["Prefix"].ToString();
					
					if (sValue.IndexOf(sPrefix) == 0)
					{
						sValue = sValue.Remove(0, sPrefix.Length);
						break;
					}
				}

				Row["ScanValue"] = sValue;
			}

			return true;
		}

		/// <summary>
		/// Replaces BarcodeReqSet with the requirements for the current project and category. It
		/// then removes the rows that are inactive, that name other tasks, that are outside the
		/// user's groups, that have the wrong scan timing, or whose condition script fails. The ids
		/// are copied into locals, so the class fields are not changed.
		/// </summary>
		void ReadRequiredScans(bool bBeforeTimerStarts)
		{
			BarcodeReqSet = new BarcodeReqSet(GlobalVars);

			string sProjectId    = this.sProjectId;
			string sSubsystemId  = this.sSubprojectId;
			string sCategoryId   = this.sCategoryId;
			string sTaskNameText = "";

			//	If there is a task, override the timer, project, category, and ui values because the task may have changed since the UI was saved...

			if (sTaskId.Length > 0)
			{
				ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);

				if (ProjectTaskSet.QueryById(sTaskId) == 1)
				{
					sTaskNameText  = ProjectTaskSet.GetValue("Name");
					sProjectId    = ProjectTaskSet.GetValue("ProjectID");
					sSubsystemId  = ProjectTaskSet.GetValue("SubsystemID");
					sCategoryId   = ProjectTaskSet.GetValue("CategoryID");
				}
			}

			BarcodeReqSet.QueryByValues(sProjectId, sCategoryId);

			if (BarcodeReqSet.GetNumRecords() == 0)
				return;
		
			// This resolves the requirements against the user's groups. The UsrGrp column is added
			// when it is missing, so the group check below never reads a column that does not
			// exist.
			new UserSet(GlobalVars).ResolveBarcodeReqUserGroups(BarcodeReqSet, sUserId);

			int nNumRecords = BarcodeReqSet.GetNumRecords();

			DataTable BarcodeReqDataTable = BarcodeReqSet.Tables[BarcodeReqSet.sDbTable];

			bool bUserGroups = (BarcodeReqDataTable.Columns["UsrGrp"] != null);

			if (!bUserGroups)
				BarcodeReqDataTable.Columns.Add("UsrGrp");

			//	Eliminate all records where the required scan is not active (marked as Done)
			//	This code actually starts at the end of the list because we are deleting rows.

			int nRow;

			// The loop runs backwards because RemoveAt only shifts rows that have already been
			// visited. The rows still to be checked keep their indexes.
			for (nRow = nNumRecords - 1; nRow >= 0; nRow--)
			{
				DataRow BarcodeReqDataRow = BarcodeReqDataTable.Rows[nRow];
				string sBarcodeReqGuid = BarcodeReqDataRow["GUID"].ToString();

				BarcodeReqSet BarcodeReqSetEx = new BaseDataSet(GlobalVars).GetBarcodeReqSet(sBarcodeReqGuid, true);

				//	Remove any required scans which have been marked as 'Done'

				if (BarcodeReqSetEx == null || !BarcodeReqSetEx.IsActive())
				{
					BarcodeReqDataTable.Rows.RemoveAt(nRow);

					continue;
				}

				//	Eliminate all required scans which only apply to...
				//	Task

				if (!String.IsNullOrEmpty(sTaskNameText))
				{
					sTaskNameText = sTaskNameText.Trim();

					string sTaskName = BarcodeReqDataRow["TaskName"].ToString();
					// TaskName holds ~-separated name prefixes; an empty TaskName applies to every
					// task. Example: with "Weld~Paint", the task "Paint booth" is kept because
					// "Paint" sits at index 0, while "Assemble" is removed.
					string[] Names = sTaskName.Split(new char[] {'~'});
					bool bApplyToTask = (Names.Length > 0 && sTaskName.Length > 0);
					bool bTaskMatches = false;

					for (int nTask = 0; nTask < Names.Length; nTask++)
					{
						string sName = Names[nTask];
						
						if (String.IsNullOrEmpty(sName))
							continue;
				
						//	Require the name to be not only contained in the task name but the first characters.

						sName = sName.Trim();

						// The match is case-sensitive and must start at the first character. A
						// name found later in the task name does not match.
						if (sTaskNameText.IndexOf(sName) == 0)
							bTaskMatches = true;
					}

					if (bApplyToTask && !bTaskMatches)
					{
						BarcodeReqDataTable.Rows.RemoveAt(nRow);
						continue;
					}
				}

				//	User group

				bool bInGroup = Globals.StringToBool(BarcodeReqDataRow["UsrGrp"].ToString());

				if (!bInGroup)
				{
					BarcodeReqDataTable.Rows.RemoveAt(nRow);
					continue;
				}

				long nScanWhen = Globals.StringToLong(BarcodeReqDataRow["ScanWhen"].ToString());

				// The before-start pass keeps only requirements whose ScanWhen is Before. The
				// after-start pass keeps every other value.
				if (bBeforeTimerStarts)
				{
					if (nScanWhen != (long)BarcodeReqScanWhenType.Before)
					{
						BarcodeReqDataTable.Rows.RemoveAt(nRow);
						continue;
					}
				}
				else
				{
					if (nScanWhen == (long)BarcodeReqScanWhenType.Before)
					{
						BarcodeReqDataTable.Rows.RemoveAt(nRow);
						continue;
					}
				}

				//	ConditionScriptID

				if (!this.CheckRequiredScanConditionScript(BarcodeReqDataRow))
				{
					BarcodeReqDataTable.Rows.RemoveAt(nRow);
				}
			}
		}

		/// <summary>
		/// Keeps the row (returns true) when there is no script id or the script cannot be found.
		/// Otherwise the script runs as a boolean test against the current time log. When
		/// sTimelogId does not resolve to a record, it runs against an unsaved log built from the
		/// scanned ids. Any script error message is written to sError.
		/// </summary>
		bool CheckRequiredScanConditionScript(DataRow Row)
		{
			if (Row == null)
				return true;

			string sName   = Row["Name"].ToString();
			string sField  = Row["FieldName"].ToString();
			string sScript = Row["ConditionScriptID"].ToString();

			if (string.IsNullOrEmpty(sScript))
				return true;
			
			ScriptSet ScriptSet = new ScriptSet(GlobalVars);

			int numRecords = ScriptSet.QueryById(sScript);

			if (numRecords < 1)
				return true;

			BaseDataSet RecordSet = new BaseDataSet(GlobalVars).GetRecordSetFromIdOnly(sTimelogId, false);

			if (RecordSet == null)
			{
				RecordSet = CreateTempTimelogFromScannedValues();
			}

			bool bResult = true;

			ScriptSet.RunAsBoolResult(sName, sField, out bResult, out sError, RecordSet);
			
			return bResult;
		}

		/// <summary>
		/// Swaps in a new, empty set. The rows of the previous set are dropped with it.
		/// </summary>
		void DeleteAllRequiredScans()
		{
			BarcodeReqSet = new BarcodeReqSet(GlobalVars);
		}
	
		/// <summary>
		/// Checks the row's time log field names and then queues a Prompt for the row. A setup
		/// problem is shown in the status label and sError but still returns true, so the remaining
		/// rows are processed and this row gets no prompt.
		/// </summary>
		bool CollectRequiredScan(DataRow Row, ref bool bCancelSequence)
		{
			string sName  = Row["Name"].ToString();
			string sField = Row["FieldName"].ToString();

			Row["ScanValue"] = "";

			//	If no time log field name has been assigned, show an error message.

			if (sField.Length == 0)
			{
				string sMsg = string.Format("The setup for this barcode requirement is missing the time log field name. Without a field name, scanned values cannot be placed into a time log.\n\n    {0}", sName);

				sError = sMsg;
				StatusLabel_Text = sMsg;

				return true;
			}

			//	If the time log field doesn't exist, show an error message.

			bool bMultiple = (sField.IndexOf('~') > 0);

			if (!bMultiple)
			{
				string sDbField = new TaskSet(this.GlobalVars).FieldNameToDbColumn(sField);

				if (sDbField == null || sDbField.Length == 0)
				{
					string sMsg = string.Format("The setup for this barcode requirement has a problem:\n\n    {0}\n\nThe time log field '{1}' does not exist.",
						sName, sField);

					sError = sMsg;
					StatusLabel_Text = sMsg;

					return true;
				}
			}
			else
			{
				ArrayList Fields = Globals.StringToArray(sField, '~');

				for (int i = 0; i < Fields.Count; i++)
				{
					string sFieldName = (string)Fields[i];
					string sDbField = new TaskSet(this.GlobalVars).FieldNameToDbColumn(sFieldName);

					if (sDbField == null || sDbField.Length == 0)
					{
						string sMsg = string.Format("The setup for this barcode requirement has a problem:\n\n    {0}\n\nThe time log field '{1}' does not exist.",
							sName, sFieldName);

						sError = sMsg;
						StatusLabel_Text = sMsg;

						return true;
					}
				}
			}

			//	If this field has a passed in property value, no prompt is needed.

			if (NewPropertyValues != null && NewPropertyValues.FirstOrDefault(x => x.sProperty == sField) != null)
				return true;

			string sBarcodeReqGuid = Row["GUID"].ToString();

			// This local BarcodeReqSet hides the class field, so the shared set of rows being
			// collected is not replaced.
			BarcodeReqSet BarcodeReqSet = new BarcodeReqSet(GlobalVars);

			BarcodeReqSet.QueryById(sBarcodeReqGuid);

			int nInfoType = Globals.StringToLong(Row["InfoType"]);

			// Requirements of the Consumes type also ask for a quantity.
			bool bReqQty = nInfoType == (long)BarcodeReqIfType.Consumes;

			Prompt Prompt = new Prompt();

			Prompt.GlobalVars = GlobalVars;
			Prompt.sTitle = Row["Name"].ToString();
			Prompt.sPrompt = Row["Prompt"].ToString();
			// The initial value pre-fills only the first prompt, because it is cleared once the
			// Prompt is queued.
			Prompt.sInitialValue = sFirstRequiredScanInitialValue;
			Prompt.UserObject1 = new TaskSet(GlobalVars);   
			Prompt.sRecordsetId = sTimelogId;
			Prompt.sValue = "";
			Prompt.sField = Row["FieldName"].ToString();
			// A true bScanValue means the entry type is Scanner, so the value is expected from a
			// scan.
			Prompt.bScanValue = Globals.StringToLong(Row["Entry"].ToString()) == (long)BarcodeReqEntryType.Scanner;
			Prompt.sRuleBits = Row["RuleBits"].ToString();
			Prompt.sContainsValue = Row["RuleValue"].ToString().Trim();
			Prompt.nRuleType = Globals.StringToLong(Row["RuleType"].ToString());
			Prompt.sRuleChoices = Row["RuleChoices"].ToString();
			Prompt.sRuleScriptId = Row["RuleScriptID"].ToString();
			Prompt.sConditionProjectId = Row["ProjectID"].ToString();
			Prompt.sConditionCategoryId = Row["CategoryID"].ToString();
			Prompt.sConditionTaskNames = Row["TaskName"].ToString();

			if (Prompt.sConditionTaskNames != null)
				Prompt.sConditionTaskNames = Prompt.sConditionTaskNames.Trim();

			Prompt.nInfoType = nInfoType;
			Prompt.bRequestQty = bReqQty;
			Prompt.sTimelogId = sTimelogId;
			Prompt.sUserId = sUserId;
			Prompt.sTaskId = sTaskId;
			Prompt.sProjectId = sProjectId;
			Prompt.sSubprojectId = sSubprojectId;
			Prompt.sCategoryId = sCategoryId;
			Prompt.sClientId = sClientId;
			Prompt.sInventoryId = sToolControlId;
			Prompt.sToolId = sToolId;

			this.Prompts.Add(Prompt);

			this.sFirstRequiredScanInitialValue = "";

			return true;
		}

		/// <summary>
		/// Creates a time log record in memory from the current class ids and returns it without
		/// calling Update. This lets condition scripts see the scanned values before any log
		/// exists.
		/// </summary>
		TaskSet CreateTempTimelogFromScannedValues()
		{
			TaskSet TaskSet = new TaskSet(GlobalVars);

			TaskSet.CreateRecord();

			TaskSet.SetUserIdUpdate(this.sUserId);
			TaskSet.SetClientIdUpdate(this.sClientId);
			TaskSet.SetProjectIdUpdate(this.sProjectId);
			TaskSet.SetSubprojectIdUpdate(this.sSubprojectId);
			TaskSet.SetCategoryIdUpdate(this.sCategoryId);
			TaskSet.SetProjectTaskIdUpdate(this.sTaskId);

			return TaskSet;
		}
	
		/// <summary>
		/// Resolves the task's project and category the same way ReadRequiredScans does, then runs
		/// the project controls. Any alerts are added to the class MessageBoxAlerts. The controls
		/// may set bPreventTimer, which is returned (true means blocked) and which
		/// CollectRequiredScans checks next.
		/// </summary>
		bool CheckProjectControl()
		{
			string sTaskNameText = "";
			string sProjectId = this.sProjectId;
			string sSubsystemId = this.sSubprojectId;
			string sCategoryId = this.sCategoryId;

			//	If there is a task, override the timer, project, category, and ui values because the task may have changed since the UI was saved...

			if (sTaskId.Length > 0)
			{
				ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);

				if (ProjectTaskSet.QueryById(sTaskId) == 1)
				{
					sTaskNameText  = ProjectTaskSet.GetValue("Name");
					sProjectId    = ProjectTaskSet.GetValue("ProjectID");
					sSubsystemId  = ProjectTaskSet.GetValue("SubsystemID");
					sCategoryId   = ProjectTaskSet.GetValue("CategoryID");
				}
			}

			ArrayList MessageBoxAlerts = new ArrayList();

			ProjectControlSet ProjectControlSet = new ProjectControlSet(GlobalVars);

			ProjectControlSet.CheckProjectControls(sUserId, sProjectId, sCategoryId, 
												   sTaskNameText, ref MessageBoxAlerts, ref bPreventTimer);

			foreach (MessageAlert MessageAlert in MessageBoxAlerts)
				this.MessageBoxAlerts.Add(MessageAlert);

			return bPreventTimer;
		}

		/// <summary>
		/// Uses unrecognized text as the starting value of the first required prompt. This only
		/// happens when before-start requirements exist, no after-start requirements exist, and
		/// CheckCanStartTimer succeeds. Any exception returns false. The finally block clears
		/// sFirstRequiredScanInitialValue on every exit, so the value never carries over to a later
		/// scan.
		/// </summary>
		public bool CheckApplyUnrecognizedScanToFirstRequiredScan(string sText)
		{
			try
			{
				if (String.IsNullOrEmpty(sText))
					return false;

				// Text that is only whitespace is rejected like empty text.
				if (String.IsNullOrEmpty(sText.Trim()))
					return false;

				sText = sText.Trim();

				//	If a timelog is running, change the required scan values and don't consider the new text as a new user scan.

				this.sFirstRequiredScanInitialValue = "";
				
				this.ReadRequiredScans(true);
				
				if (this.BarcodeReqSet == null)
					return false;
				if (this.BarcodeReqSet.GetNumRecords() == 0)
					return false;

				// This second read replaces BarcodeReqSet. On return the set holds the after-start
				// rows, and when this method succeeds it is empty.
				this.ReadRequiredScans(false);

				if (this.BarcodeReqSet == null)
					return false;
				if (this.BarcodeReqSet.GetNumRecords() > 0)
					return false;

				// The value is set only for the CheckCanStartTimer call, where CollectRequiredScan
				// gives it to the first Prompt.
				this.sFirstRequiredScanInitialValue = sText;

				bool bOK = CheckCanStartTimer();

				//	Don't save anything unless the timer can actually start.

				if (!bOK)
					return false;
				
				this.InputTextBox_Text = "";
				this.StatusLabel_Text = sText.Trim();

				return true;
			}
			catch (Exception e)
			{
				string sMsg = e.Message;
			}
			finally
			{
				this.sFirstRequiredScanInitialValue = "";
			}

			return false;
		}

		/// <summary>
		/// Writes each ScanValue in BarcodeReqSet into the user's running time log, then
		/// recalculates costs and saves. A multi-field name is split on ~ and paired with the
		/// values by position, and missing values are written as empty. Example: FieldName
		/// "Lot~Qty" with ScanValue "L7~3" gives Lot=L7 and Qty=3. With ScanValue "L7", Qty is
		/// written empty.
		/// </summary>
		void UpdateRequiredScanFields(bool bStartTimer)
		{
			if (this.sUserId.Length == 0)
				return;

			string sCompletedTimeLogId = "";

			TaskSet TaskSet = new TaskSet(GlobalVars);

			bool bTiming = TaskSet.QueryTimingTask(this.sUserId, ref sCompletedTimeLogId);

			// Nothing is written unless a timing log with an id is found, so this must run after
			// the timer starts.
			if (bTiming && sCompletedTimeLogId != null && sCompletedTimeLogId.Length > 0)
			{
				int nNumRecords = BarcodeReqSet.GetNumRecords();
				DataTable DataTable = BarcodeReqSet.Tables[BarcodeReqSet.sDbTable];

				for (int nRow = 0; nRow < nNumRecords; nRow++)
				{
					DataRow Row = DataTable.Rows[nRow];
					string sField = Row["FieldName"].ToString();
					string sValue = Row["ScanValue"].ToString();

					bool bMultiple = (sField.IndexOf('~') > 0);

					if (!bMultiple)
					{
						// Only single-field values are trimmed. The parts of a multi-field value
						// are written as split.
						sValue = sValue.Trim();

						string sDbField = new TaskSet(this.GlobalVars).FieldNameToDbColumn(sField);

						if (sDbField != null && sDbField.Length > 0)
							TaskSet.SetValue(sDbField, sValue);
					}
					else
					{
						ArrayList Fields = Globals.StringToArray(sField, '~');
						ArrayList Values = Globals.StringToArray(sValue, '~');

						for (int i = 0; i < Fields.Count; i++)
						{
							string sFieldName = (string)Fields[i];
							string sFieldValue = "";

							if (i < Values.Count)
								sFieldValue = (string)Values[i];

							string sDbField = new TaskSet(this.GlobalVars).FieldNameToDbColumn(sFieldName);

							if (sDbField != null && sDbField.Length > 0)
								TaskSet.SetValue(sDbField, sFieldValue);
						}
					}

				}

				//recalculate human and material costs if corressponding queries are not null, otherwise do nothing
				TaskSet.UpdateCostValues();
				// Costs are recalculated before Update, so the new values and costs are saved
				// together.
				TaskSet.sHistoryHint = "RV";
				TaskSet.Update();
			}
		}

		/// <summary>
		/// Writes one required-scan field, or a ~-separated group of fields, into the given log. It
		/// also records each pair through AddRequiredScanValue, then recalculates costs and saves.
		/// Field names that do not map to a database column are skipped.
		/// </summary>
		void SaveTimelogValue(TaskSet TaskSet, string sField, string sValue)
		{
			bool bMultiple = (sField.IndexOf('~') > 0);

			if (!bMultiple)
			{
				string sDbField = new TaskSet(this.GlobalVars).FieldNameToDbColumn(sField);

				if (!string.IsNullOrEmpty(sDbField))
				{
					sValue = sValue.Trim();

					TaskSet.SetValue(sDbField, sValue);
                    TaskSet.AddRequiredScanValue(sDbField, sValue);
				}
			}
			else
			{
				ArrayList Fields = Globals.StringToArray(sField, '~');
				ArrayList Values = Globals.StringToArray(sValue, '~');

				for (int i = 0; i < Fields.Count; i++)
				{
					string sFieldName = (string)Fields[i];
					string sFieldValue = "";

					if (i < Values.Count)
						sFieldValue = (string)Values[i];

					string sDbField = new TaskSet(this.GlobalVars).FieldNameToDbColumn(sFieldName);

					if (!String.IsNullOrEmpty(sDbField))
					{
						TaskSet.SetValue(sDbField, sFieldValue);
                        TaskSet.AddRequiredScanValue(sDbField, sFieldValue);
                    }
				}
			}

			//recalculate human and material costs if corressponding queries are not null, otherwise do nothing
			TaskSet.UpdateCostValues();
			TaskSet.Update();
		}
	
		/// <summary>
		/// Shows the completion bar and label only for tasks longer than 8 hours. Duration is in
		/// seconds, so 36000 gives 10 hours and is shown, while 28800 gives exactly 8 and is
		/// hidden.
		/// </summary>
		void UpdateProjectTaskPercentCtrl()
		{
			bool bVisible = false;

			if (sTaskId.Length > 0)
			{
				ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);

				ProjectTaskSet.QueryById(sTaskId);

				if (ProjectTaskSet.QueryById(sTaskId) == 1)
				{
					double dHours = Globals.StringToDouble(ProjectTaskSet.GetValue("Duration")) / 3600;
					
					if (dHours > 8)
					{
						bVisible = true;

						int nPercentComplete = Globals.StringToLong(ProjectTaskSet.GetValue("PercentComplete"));
						int nWarnPercent = Globals.StringToLong(ProjectTaskSet.GetValue("TaskPercWarn"));

						// A missing or zero warning percent falls back to 100.
						if (nWarnPercent <= 0)
							nWarnPercent = 100;
						
						// The bar is capped at 100 but the label shows the real figure. Example:
						// 120% with a warning level of 90 gives a full red bar and the label "Task
						// completion: 120%".
						int nNewValue = Math.Min(nPercentComplete, 100);

						TaskPercCtrl_Value = nNewValue;
						TaskPercCtrl_ForeColor = (nPercentComplete > nWarnPercent || nPercentComplete >= 100) ? Color.Red : Color.Blue;

						TaskCompletionLabel_Text = string.Format("Task completion: {0}%", nPercentComplete);
						TaskCompletionLabel_ForeColor = (nPercentComplete > nWarnPercent || nPercentComplete >= 100) ? Color.Red : Color.Blue;
					}
				}
			}

			TaskPercCtrl_Visible = bVisible;
			TaskCompletionLabel_Visible = bVisible;
		}

		/// <summary>
		/// Splits a combined scan into prefix/value pairs appended to the two parallel lists. For
		/// each configured prefix, the last place it occurs is found, the text after it becomes the
		/// value, and that part is cut from sScan. Example: with prefix "S1", the scan "S1JOHN"
		/// adds ("S1", "JOHN").
		/// </summary>
		void ParsePrefixScans(string sScan, ArrayList Prefixes, ArrayList Strings)
		{
			int nNumRecords = BarcodePfxSet.GetNumRecords();
			
			if (nNumRecords == 0)
				return;

			DataTable DataTable = BarcodePfxSet.Tables[BarcodePfxSet.sDbTable];

			for (int nRow = 0; nRow < nNumRecords; nRow++)
			{
				string sPrefix = DataTable.Rows[nRow]["Prefix"].ToString();

				for (int i = sScan.Length - 1; i >= 0; i--)
				{
					// IndexOf returning i means the prefix starts exactly at i. Walking i down
					// from the end therefore finds the last occurrence first.
					if (sScan.IndexOf(sPrefix, i) == i)
					{
						string sPrefixAScan = sScan.Substring(i, sScan.Length - i);
						string sFoundValue = sPrefixAScan.Substring(sPrefix.Length, sPrefixAScan.Length - sPrefix.Length);

						sScan = sScan.Remove(i, sPrefixAScan.Length);
						sScan = sScan.Trim();

						// When text remains before the match, the found value is parsed again for
						// further prefixes.
						if (sScan.Length > 0)
						{
							ParsePrefixScans(sFoundValue, Prefixes, Strings);
						}

						Prefixes.Add(sPrefix);
						Strings.Add(sFoundValue);
						break;
					}
				}
			}

			int nMatches = Prefixes.Count;

			// When no prefix matched and scans are already in progress, the whole scan is kept
			// under "[unknown]". With no scans in progress, the lists stay empty.
			if (nMatches == 0)
			{
				int nScans = this.CurrentScans.Count;
				
				if (nScans > 0)
				{
					Prefixes.Add("[unknown]");
					Strings.Add(sScan);
				}
			}
		}
	}
}
