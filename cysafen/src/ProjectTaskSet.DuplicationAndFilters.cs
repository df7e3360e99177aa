using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace cysafen
{
	public partial class ProjectTaskSet : BaseDataSet
	{

		public void DuplicateProjectTasks(string sOldProjectId, string sNewProjectId, string sOldSubprojectId,
										  string sNewSubProjectId, ArrayList OriginalTaskIds, ArrayList NewTaskIds)
		{
			string sWhere = "";
			sWhere = sWhere + "ProjectID LIKE ?";
			sWhere = sWhere + " AND ";
			sWhere = sWhere + "((SubsystemID LIKE ?)";
			// sOldSubprojectId must not be null here, since Length is read before the query is
			// built.
			if (sOldSubprojectId.Length == 0)
			{
				// LIKE against an empty string only matches an empty SubsystemID, so tasks with no
				// subproject stored as NULL are also matched when no old subproject is given.
				sWhere = sWhere + " OR (SubsystemID IS NULL)";
			}
			sWhere = sWhere + ")";
			// OleDb binds parameters by position and ignores their names, so the two AddWithValue
			// calls must stay in the same order as the "?" marks in sWhere.
			System.Data.OleDb.OleDbCommand Command = new System.Data.OleDb.OleDbCommand("SELECT * FROM ProjectTasks WHERE " + sWhere, Connection);
			Command.Parameters.AddWithValue("@ProjectID", sOldProjectId ?? "");
			Command.Parameters.AddWithValue("@SubsystemID", sOldSubprojectId);
			SelectCommand = Command;
			DataAdapter.SelectCommand = SelectCommand;
			Fill();
			System.Data.DataTable Datatable = Tables["ProjectTasks"];
			if (Datatable == null)
			{
				return;
			}
			if (Datatable.Rows.Count == 0)
			{
				return;
			}
			foreach (System.Data.DataRow row in Datatable.Rows)
			{
				string sNewName = row[CONST_NAME].ToString();
				DuplicateProjectTask(row, sNewName, sNewProjectId, sNewSubProjectId,
									 OriginalTaskIds, NewTaskIds);
			}
		}

		public string DuplicateProjectTask(System.Data.DataRow CopyFromRow, string sNewName, string sNewProjectId, string sNewSubProjectId,
												ArrayList OriginalTaskIds, ArrayList NewTaskIds)
		{
			string sOldId = CopyFromRow[CONST_GUID].ToString();

			DateTime dateNow = DateTime.Now;
			// Created and modified times are stored as text in the current culture's short date
			// and long time format.
			string sTime = dateNow.ToShortDateString() + " " + dateNow.ToLongTimeString();

			// A fresh set is used per copy so that CreateRecord's new row is Rows[0] of its table.
			ProjectTaskSet NewTaskSet = new ProjectTaskSet(GlobalVars);
			string sNewTaskId = NewTaskSet.CreateRecord();
			if (sNewTaskId.Length > 0)
			{
				System.Data.DataTable Datatable = NewTaskSet.Tables["ProjectTasks"];
				// Every column is copied first and only the fields below are reset, so any other
				// column carries over, including successor and predecessor links that still hold
				// the source task ids until ReplaceTaskLinkIds remaps them.
				Datatable.Rows[0].ItemArray = CopyFromRow.ItemArray.Clone() as object[];
				// The GUID must be overwritten after the ItemArray copy, or the new row would
				// carry the source task's id.
				Datatable.Rows[0][CONST_GUID] = sNewTaskId;
				Datatable.Rows[0][CONST_CREATED] = sTime;    // New task, new create time
				Datatable.Rows[0][CONST_MODIFIED] = sTime;   // New task, new changed time
				Datatable.Rows[0][CONST_NAME] = sNewName;
				Datatable.Rows[0][CONST_PROJECTID] = sNewProjectId;
				Datatable.Rows[0][CONST_SUBSYSTEMID] = sNewSubProjectId;
				Datatable.Rows[0][CONST_FORUMID] = "";
				Datatable.Rows[0][COL_ATTACHMENTS] = "";
				Datatable.Rows[0][CONST_HISTORY] = "";    // History does not duplicate
				Datatable.Rows[0]["CostSalary"] = "0";
				Datatable.Rows[0]["CostClient"] = "0";
				Datatable.Rows[0]["CostSalaryActual"] = "0";
				Datatable.Rows[0]["CostClientActual"] = "0";
				Datatable.Rows[0]["CostSalaryRemain"] = "0";
				Datatable.Rows[0]["CostClientRemain"] = "0";

				Datatable.Rows[0][CONST_ACTUAL_WORK] = "0";
				Datatable.Rows[0][CONST_COMPLETED] = "0";
				Datatable.Rows[0][CONST_PERCENTCOMPLETE] = "0";

				// Costs are recalculated from the zeroed values before the record is saved.
				NewTaskSet.UpdateCostValues();

				NewTaskSet.Update();

				// 26/4/2008) keep track of original and new task IDs so
				// we can update Successor and Predecessor links later on
				OriginalTaskIds.Add(sOldId);
				NewTaskIds.Add(sNewTaskId);
			}
			return sNewTaskId;
		}

		// 26/4/2008) new function to duplicate Successor / Predecessor links if they were
		// part of the duplication arrays (in other projects duplicated cannot overlap.)
		public void ReplaceTaskLinkIds(ArrayList OriginalTaskIds, ArrayList NewTaskIds)
		{
			// The lists are paired by index, so if their lengths differ no link is remapped at
			// all.
			if (OriginalTaskIds.Count != NewTaskIds.Count)
			{
				return;
			}

			// So now to update the original task ids with their new counterparts.
			for (int i = 0; i < NewTaskIds.Count; i++)
			{
				string sNewProjectTaskId = (string)NewTaskIds[i];
				ProjectTaskSet NewProjectTaskSet = new ProjectTaskSet(GlobalVars);
				if (NewProjectTaskSet.QueryById(sNewProjectTaskId) == 1)
				{
					string sSuccessors = NewProjectTaskSet.GetValue(CONST_SUCCESSORS);
					string sPredecessors = NewProjectTaskSet.GetValue(CONST_PREDECESSORS);
					if (!string.IsNullOrEmpty(sSuccessors) || !string.IsNullOrEmpty(sPredecessors))
					{
						string sOrigSuccessors = sSuccessors;
						string sOrigPredecessors = sPredecessors;
						// Go through each Task Id replacement and update the successor and predecessors 
						// string first
						for (int j = 0; j < NewTaskIds.Count; j++)
						{
							string sNewTaskId = (string)NewTaskIds[j];
							string sOriginalTaskId = (string)OriginalTaskIds[j];
							// Each original id is swapped for the new id at the same index. Links
							// to tasks that were not copied keep their old ids, so a list naming
							// tasks A and B, where only A was copied as A2, ends up naming A2 and
							// B.
							sSuccessors = sSuccessors.Replace(sOriginalTaskId, sNewTaskId);
							sPredecessors = sPredecessors.Replace(sOriginalTaskId, sNewTaskId);
						}
						// Determine if a change occurred in either of them.  If both did not change
						// then do not need to update them, however, if either one of the changes then
						// need to update... so change both even if only one changed.
						bool bChanged = ((sOrigSuccessors != sSuccessors) || (sOrigPredecessors != sPredecessors));
						if (bChanged)
						{
							NewProjectTaskSet.SetValue(CONST_SUCCESSORS, sSuccessors);
							NewProjectTaskSet.SetValue(CONST_PREDECESSORS, sPredecessors);
							NewProjectTaskSet.SetModified();
							NewProjectTaskSet.Update();
						}
					}
				}
			}
		}

		// カレントユーザのカレントデータセットを書き換え、サーバデータベースに変更を伝えます
		public void RenameAndUpdate(string sNewName)
		{
			// A rename that differs only in letter case is treated as no change and is not saved.
			if (string.Compare(GetName(), sNewName, true) == 0)
			{
				// Already same name
				return;
			}
			SetValue(CONST_NAME, sNewName);
			Update();
		}

		public override BaseDataSet Duplicate()
		{
			string Id = DuplicateAndUpdate(GetGUID(), GetName() + " - copy");
			return GetProjectTaskSet(Id, false);
		}

		public string DuplicateAndUpdate(string sProjectTaskId, string sNewName)
		{
			DataTable Datatable = Tables["ProjectTasks"];
			if (Datatable == null)
			{
				return "";
			}
			if (Datatable.Rows.Count == 0)
			{
				return "";
			}
			string sOldName = GetName();
			// An empty or null name falls back to the old name with " - copy" appended.
			if (string.IsNullOrEmpty(sNewName))
			{
				sNewName = sOldName + " - copy";
			}
			DataRow row = Datatable.Rows[0];

			string sProjectId = GetValue(CONST_PROJECTID);
			string sSubProjectId = GetValue(CONST_SUBSYSTEMID);

			// 26/4/2008) keep track of original and new task IDs so
			// we can update Successor and Predecessor links later on
			ArrayList OriginalTaskIds = new ArrayList();
			ArrayList NewTaskIds = new ArrayList();

			// Only the first loaded row is copied, into the same project and subproject.
			string NewId = DuplicateProjectTask(row, sNewName, sProjectId, sSubProjectId,
								 OriginalTaskIds, NewTaskIds);

			// 26/4/2008) need to duplicate Successor / Predecessor links to NEW tasks
			// if this is a summary.
			ProjectTaskSet NewProjectTaskSet = new ProjectTaskSet(GlobalVars);
			// With a single id pair, only links that point at the copied task itself are remapped.
			NewProjectTaskSet.ReplaceTaskLinkIds(OriginalTaskIds, NewTaskIds);

			return NewId;
		}

		// Copy over stuff from input task stored on server:
		public override void CopyValuesFromRecordset(BaseDataSet SrcRecordset)
		{
			if (SrcRecordset == null)
			{
				return;
			}

			// Only the first matching type branch runs, and a source of any other type leaves this
			// record unchanged.
			if (SrcRecordset is TaskSet)
			{
				// Just copy some properties from the source
				SetValue("UserID", SrcRecordset.GetValue("UserID"));

				SetValue(CONST_PROJECTID, SrcRecordset.GetValue(CONST_PROJECTID));
				SetValue(CONST_CLIENTID, SrcRecordset.GetValue(CONST_CLIENTID));
				SetValue(CONST_SUBSYSTEMID, SrcRecordset.GetValue(CONST_SUBSYSTEMID));
				SetValue(CONST_CATEGORYID, SrcRecordset.GetValue(CONST_CATEGORYID));
				// Stored here as the text "true" or "false".
				string sBillable = Globals.StringToBool(SrcRecordset.GetValue(CONST_BILLABLE)) ? "true" : "false";
				SetValue(CONST_BILLABLE, sBillable);
			}

			else if (SrcRecordset is ProjectSet)
			{
				// For a project source, the project's own GUID becomes this task's ProjectID.
				SetValue(CONST_PROJECTID, SrcRecordset.GetValue(CONST_GUID));
				SetValue(CONST_CLIENTID, SrcRecordset.GetValue(CONST_CLIENTID));
			}

			else if (SrcRecordset is ProjectTaskSet)
			{
				SetValue(CONST_PROJECTID, SrcRecordset.GetValue(CONST_PROJECTID));
				SetValue(CONST_CLIENTID, SrcRecordset.GetValue(CONST_CLIENTID));
				SetValue(CONST_SUBSYSTEMID, SrcRecordset.GetValue(CONST_SUBSYSTEMID));
				SetValue(CONST_CATEGORYID, SrcRecordset.GetValue(CONST_CATEGORYID));
				SetValue(CONST_BILLABLE, Globals.StringToBool(SrcRecordset.GetValue(CONST_BILLABLE)));
				SetValue(CONST_USERTEXT1, SrcRecordset.GetValue(CONST_USERTEXT1));
				SetValue(CONST_USERTEXT2, SrcRecordset.GetValue(CONST_USERTEXT2));
				SetValue(CONST_USERTEXT3, SrcRecordset.GetValue(CONST_USERTEXT3));

				// Pay type
				SetValue("PayType", SrcRecordset.GetValue("PayType"));
				SetValue(CONST_SKILLS, SrcRecordset.GetValue(CONST_SKILLS));

				// Update any options for custom columns of reference
				CopyCustomColumnsFromRecordset(SrcRecordset);
			}

			else if (SrcRecordset is SubprojectSet)
			{
				// Set Project Id and Subproject Id
				// Note that SrcRecordset is Subproject, so used to find ProjectId
				SetValue(CONST_PROJECTID, SrcRecordset.GetValue(CONST_PROJECTUID));
				SetValue(CONST_SUBSYSTEMID, SrcRecordset.GetValue(CONST_GUID));
				ProjectSet ProjectSet = ((SubprojectSet)SrcRecordset).GetProjectSet();
				if (ProjectSet != null)
				{
					SetValue(CONST_CLIENTID, ProjectSet.GetValue(CONST_CLIENTID));
				}
			}

			else if (SrcRecordset is CategorySet)
			{
				SetValue(CONST_CATEGORYID, SrcRecordset.GetValue(CONST_GUID));
			}
		}

		// Find all subtasks in parent:
		public ProjectTaskSet QuerySubtasks()
		{
			if (IsSummary() == false)
			{
				// Returns an empty set rather than null, so callers only need to check its table.
				return new ProjectTaskSet(GlobalVars);
			}

			string sParentName = GetValue(CONST_NAME);
			string sParentId = GetValue(CONST_GUID);		// File Id if Windows Project
															// ParentId can either be a GUID of a project, a GUID of a subproject,
															// or a GUID of an imported project
			string sProjectId = "";
			string sSubprojectId = "";
			List<string> IdArray = new List<string>();

			ProjectSet ProjectSet = new ProjectSet(GlobalVars);
			SubprojectSet SubprojectSet = GetSubprojectSet(sParentId, false);
			ProjectSet ParentProjectSet = GetProjectSet(sParentId, false);
			// A project match is checked first. If the id matches neither a project nor a
			// subproject, the query runs with an empty project id and no subproject ids.
			if (ParentProjectSet != null)
			{
				sProjectId = sParentId;
			}
			else if (SubprojectSet != null)
			{
				sSubprojectId = sParentId;
				sProjectId = SubprojectSet.GetValue(CONST_PROJECTUID);
				SubprojectSet GetSubprojectSet = new SubprojectSet(GlobalVars);
				GetSubprojectSet.QueryById(SubprojectSet.GetGUID());
				IdArray = GetSubprojectSet.QuerySubItems(true);
				// The subproject itself goes first in the id list, ahead of its sub-items.
				IdArray.Insert(0, sSubprojectId);
			}

			// Find tasks involved:
			ProjectTaskSet ChildTaskSet = new ProjectTaskSet(GlobalVars);
			ChildTaskSet.QueryByValues(sProjectId, IdArray);

			return ChildTaskSet;
		}

		// Same as SetStartDate, but does additional updates related to this task instance
		public void SetSubtasksStartDateUpdate(DateTime NewSummaryTime, ref ArrayList UpdatedSucessors)
		{
			if (IsSummary() == false)
			{
				return;
			}

			// Years before 1970 are treated as an unset date, and nothing is moved.
			if (NewSummaryTime.Year < 1970)
			{
				return;
			}

			// Find all tasks involved:
			ProjectTaskSet QuerySet = QuerySubtasks();
			DataTable Table = QuerySet.Tables["ProjectTasks"];
			if (Table == null)
			{
				return;
			}
			if (Table.Rows.Count == 0)
			{
				return;
			}

			// Summary move: Calculate difference in provided date:
			DateTime OldSummaryTime = GetStartDate();
			if (OldSummaryTime.Year < 1970)
			{
				// With no usable old start, the shift is measured from today's date.
				OldSummaryTime = DateTime.Now.Date;
			}
			// For example, moving the summary start forward 3 days moves each eligible child start
			// forward 3 days.
			TimeSpan dsTimeDiff = NewSummaryTime - OldSummaryTime;

			// Go through tasks:
			foreach (DataRow row in Table.Rows)
			{
				string sSubtaskId = row[CONST_GUID].ToString();
				ProjectTaskSet SubtaskItem = GetProjectTaskSet(sSubtaskId, true);
				// Only update dates if any of the task do not have linkes (predecessors):
				if ((SubtaskItem != null) && !SubtaskItem.IsSummary() && !SubtaskItem.HasPredecessors())
				{
					//  Current start/finish:
					DateTime ChildStartTime = SubtaskItem.GetStartDate();
					if (ChildStartTime.Year < 1970)
					{
						// A child with no usable start lands on the new summary start once the
						// difference is added.
						ChildStartTime = OldSummaryTime;
					}
					ChildStartTime = ChildStartTime.Add(dsTimeDiff);

					// Do the task update:
					ArrayList Sucessors = new ArrayList();

					SubtaskItem.SetStartDateUpdate(ChildStartTime, ref Sucessors);

					// Update in database:
					SubtaskItem.Update();

					// Re-query to update dataset after sucessors updated:
					GetProjectTaskSet(sSubtaskId, true);
				}
			}
		}

		public bool IsTimerRunning()
		{
			TaskSet GlobalTaskSet = new TaskSet(GlobalVars);
			if (GlobalTaskSet.QueryRunningTimersByValues("", "", GetGUID()) > 0)
			{
				// Match, return immediately:
				return true;
			}
			return false;
		}

		// Will invoke timelog input data set:
		public void StartTimerFromProjectTask()
		{
			// Do not start new one is one is already running:
			if (IsTimerRunning())
			{
				return;
			}

			TaskSet GlobalTaskSet = new TaskSet(GlobalVars);
			string sPreviousTimerId = "";
			bool bPreviousTimerFound = false;
			if (GlobalVars.UserLogin != null)
			{
				// The previous timer is looked up before all timers are stopped, so its id is
				// still known afterwards and its end time can be read.
				bPreviousTimerFound = GlobalTaskSet.QueryTimingTask(GlobalVars.UserLogin.sUserId, ref sPreviousTimerId);
			}

			// Stop all previously running timers:
			TaskSet PreviousTaskSet = new TaskSet(GlobalVars);
			PreviousTaskSet.StopAllTimersForLoggedInUser();

			string sNewId = "";

			// Create new:
			TaskSet NewTime = new TaskSet(GlobalVars);
			NewTime.StartTimerByCopy(this, out sNewId);

			// The new timer's start is moved to the previous timer's end time so the two entries
			// leave no gap. This happens only when that end time is after 1970.
			if (bPreviousTimerFound && !string.IsNullOrEmpty(sPreviousTimerId))
			{
				// Take end time of previous and insert into this timer:
				GlobalTaskSet = GetTimelogSet(sPreviousTimerId, true);
				DateTime dtPrevStop = GlobalTaskSet.GetValueAsDateTime(CONST_ENDTIME);

				if (dtPrevStop.Year > 1970)
				{
					TaskSet MyTime = GetTimelogSet(sNewId, true);
					if (MyTime != null)
					{
						MyTime.SetStartUpdate(dtPrevStop);
						MyTime.Update();
					}
				}
			}
		}

		// Queries how much of tasks is built in project:
		public double QueryQtyBuilt()
		{
			double dRetVal = 0.0;

			return dRetVal;
		}

		// Get name of the CanLogTime Script for SubTask
		public string GetCanLogTimeScriptName()
		{
			string sScriptId = GetValue(CONST_CANLOGTIME_SCRIPTID);

			ScriptSet FoundRow = GetScriptSet(sScriptId, false);
			if (FoundRow == null)
			{
				return "";
			}

			// Return name of script
			return FoundRow.GetValue(CONST_NAME);
		}

		// Set the CanLogTimeScriptId
		public void SetCanLogTimeScriptId(Object obj)
		{
			if (obj == null)
			{
				return;
			}

			string sScriptId = GetValue(CONST_CANLOGTIME_SCRIPTID);
			// An object that is neither a TreeListItem nor a string keeps the current id.
			if (obj is TreeListItem)
			{
				sScriptId = ((TreeListItem)obj).Value.ToString();
			}
			else if (obj is string)
			{
				sScriptId = (string)obj;
			}

			// Check special cases:
			ScriptSet ReferenceSet = new ScriptSet(GlobalVars);
			// Empty, the all-items or no-items markers, or "none" in any letter case all clear the
			// stored script id.
			if (string.IsNullOrEmpty(sScriptId) ||
				sScriptId == ReferenceSet.sAllItems ||
				sScriptId == ReferenceSet.sNoItems ||
				sScriptId.ToLower() == "none")
			{
				// Write empty string since this is the only place supporting an option to
				// clear out date when clicked.
				SetValue(CONST_CANLOGTIME_SCRIPTID, "");
			}
			else
			{
				SetValue(CONST_CANLOGTIME_SCRIPTID, sScriptId);
			}
		}

		public void SetCanLogTimeScriptIdUpdate(Object obj)
		{
			string sPrevScriptId = GetValue(CONST_CANLOGTIME_SCRIPTID);
			SetCanLogTimeScriptId(obj);
			string sNewScriptId = GetValue(CONST_CANLOGTIME_SCRIPTID);
			// Compared case-insensitively, so a change of letter case alone does not trigger the
			// re-query.
			if (string.Compare(sPrevScriptId, sNewScriptId, true) != 0)
			{
				// Must re-query script to keep scriptset loaded with same data:
				GetScriptSet(sNewScriptId, false);
			}
		}

		// Returns true if OK to log time
		public bool CheckCanLogTimeScript(out string sError)
		{
			sError = "";
			string sProjectScriptId = "";
			ProjectSet ProjectSet = GetProjectSet();
			string sTaskScriptId = GetValue(CONST_CANLOGTIME_SCRIPTID);

			if (ProjectSet != null)
			{
				sProjectScriptId = ProjectSet.GetCanLogTimeScriptId();
			}

			bool bIsTaskScriptValid = !string.IsNullOrEmpty(sTaskScriptId);
			bool bIsProjectScriptValid = !string.IsNullOrEmpty(sProjectScriptId);
			// With no script at either level, time logging is always allowed.
			if (!bIsTaskScriptValid && !bIsProjectScriptValid)
			{
				return true;
			}

			// A task-level script takes precedence, and the project script is consulted only when
			// the task has none. If the task script id is set but not found, time logging is
			// allowed.
			if (bIsTaskScriptValid)
			{
				ScriptSet TaskScriptSet = GetScriptSet(sTaskScriptId, true);
				if (TaskScriptSet == null)
				{
					return true;
				}

				// Stays true unless RunAsBoolResult reports otherwise.
				bool bCheckResult = true;

				// OK: Run script and check result.  Only request verification of task
				TaskScriptSet.RunAsBoolResult("", "", out bCheckResult, out sError, this);
				return bCheckResult;
			}
			if (bIsProjectScriptValid && (ProjectSet != null))
			{
				if (!ProjectSet.CheckCanLogTimeScript(out sError, this))
				{
					return false;
				}
				return true;
			}
			return true;
		}

		public override void GetTooltipText(out string sTitle, out string sText)
		{
			string sName = GetValue(CONST_NAME);
			string sProjectName = GetProjectAsString();
			string sStartDate = GetStartDateAsString();
			string sFinishDate = GetFinishDateAsString();
			string sDuration = GetDurationAsString();
			string sActualWork = GetActualWorkAsString();
			string sRemaining = GetRemainingAsString();
			string sPercentComplete = GetPercentCompleteAsString();
			string sUsers = GetAssignedUsersAsString();

			// When there is no project name, the title is just the task name, with no leading
			// separator.
			sTitle = sProjectName + " / " + sName;
			if (string.IsNullOrEmpty(sProjectName))
			{
				sTitle = sName;
			}
			sText = "\r\n";
			sText += sName;
			if (!string.IsNullOrEmpty(sProjectName))
			{
				sText += "\r\nProject: " + sProjectName;
			}
			sText += "\r\nStart: " + sStartDate;
			sText += "\r\nFinish: " + sFinishDate;
			sText += "\r\nDuration: " + sDuration;
			sText += "\r\nActual: " + sActualWork;
			sText += "\r\nRemain: " + sRemaining;
			sText += "\r\n% Complete: " + sPercentComplete;
			sText += "\r\nUsers: " + sUsers;

			double slipDays = GetTotalFloat();
			if (!IsCriticalPath() && slipDays > 0.001)
			{
				// Whole weeks and days are truncated: 10 days shows "1 wk", 1.5 shows "1 day", and
				// 0.5 shows "0 days". The 0.001 threshold keeps tiny floating-point float values
				// from being shown.
				string sFloat = slipDays >= 7
					? $"{(int)(slipDays / 7.0)} wk"
					: $"{(int)slipDays} day{((int)slipDays == 1 ? "" : "s")}";
				sText += $"\r\nFloat: {sFloat} (can slip without delaying project)";
			}
			else if (IsCriticalPath())
			{
				sText += "\r\nCritical path — any slip delays the project";
			}
		}

		//===========  Filtering Interface  ============
		// Populate the filter drop-down
		public override List<TreeListItem> BuildFilterTreeList(int nShowActive)
		{
			// Stale global caches are cleared before any sub-list is built from them.
			CheckClearChangedGlobalCaches();        // 9/9/2008) moved function call out of each BuildFilterTreeList function

			List<TreeListItem> Items = new List<TreeListItem>();
			List<TreeListItem> SubList = null;

			// The node texts "Date range", "Created" and "Due dates" are the keys BuildWhereClause
			// passes to GetFilterValue, so renaming them breaks filtering.
			TreeListItem RootCategory = new TreeListItem("Date range", "Date range", Images.GetImageStatic(Images.CALENDAR_ENABLED), 0);
			Items.Add(RootCategory);
			SubList = BuildDatesFilterTreeList(RootCategory);
			Items.AddRange(SubList);

			TreeListItem dr6 = new TreeListItem("Created", "Created", Images.GetImageStatic(Images.CALENDAR_ENABLED), 0);
			Items.Add(dr6);
			SubList = BuildDatesFilterTreeList(dr6);
			Items.AddRange(SubList);

			TreeListItem dr7 = new TreeListItem("Due dates", "Due dates", Images.GetImageStatic(Images.CALENDAR_ENABLED), 0);
			Items.Add(dr7);
			SubList = BuildDatesFilterTreeList(dr7);
			Items.AddRange(SubList);

			SubList = BuildClientsFilterTreeList(nShowActive);
			Items.AddRange(SubList);

			SubList = BuildProjectsFilterTreeList(nShowActive);
			Items.AddRange(SubList);

			SubList = BuildUsersFilterTreeList(nShowActive);
			Items.AddRange(SubList);

			SubList = BuildCategoriesFilterTreeList(nShowActive);
			Items.AddRange(SubList);

			SubList = BuildBillingFilterTreeList();
			Items.AddRange(SubList);

			SubList = BuildPortfolioFilterTreeList(nShowActive);
			Items.AddRange(SubList);

			SubList = BuildProjectManagersFilterTreeList(nShowActive);
			Items.AddRange(SubList);

			SubList = BuildTimerFilterTreeList();
			Items.AddRange(SubList);

			SubList = BuildProjectTaskCompletionFilterTreeList();
			Items.AddRange(SubList);

			SubList = BuildProjectTaskDurationFilterTreeList();
			Items.AddRange(SubList);

			SubList = BuildAssyLinesFilterTreeList(nShowActive);
			Items.AddRange(SubList);

			SubList = BuildCustomFieldsFilterTreeList(nShowActive);
			Items.AddRange(SubList);

			// 25/10) added top 500 records in the filter list
			SubList = BuildTop500FilterTreeList();
			Items.AddRange(SubList);

			SubList = BuildUnfilteredFreeList(nShowActive);
			Items.AddRange(SubList);

			SubList = BuildSearchFieldsFilterTreeList();
			Items.AddRange(SubList);

			AddFilterTreeCreatedDiagnosticsNodes(Items);

			return Items;
		}

		public override List<TreeListItem> BuildBillingFilterTreeList()
		{
			List<TreeListItem> Items = new List<TreeListItem>();
			TreeListItem bi0 = null;

			// This is the root TreeList item
			bi0 = new TreeListItem("Billing", "Billing", Images.GetImageStatic(Images.BILLING_ENABLED), 0);
			Items.Add(bi0);
			// Children sit at indent 1 under the root at indent 0.
			List<TreeListItem> SubList = BuildBillingDropDownArrayList(bi0, 1);
			Items.AddRange(SubList);

			return Items;
		}

		public List<TreeListItem> BuildBillingDropDownArrayList(TreeListItem Parent, int nIndentLevel)
		{
			List<TreeListItem> Items = new List<TreeListItem>();

			TreeListItem biAll = new TreeListItem("All billing", "All billing", Images.GetImageStatic(Images.BILLING_ENABLED), nIndentLevel);
			biAll.Parent = Parent;
			Items.Add(biAll);

			// Add fixed items:
			AddBillingFilterItem(Parent, Items, "Not billable", "Not billable", nIndentLevel);
			// The display text and the stored filter value differ, and the value is what the
			// billing where clause receives.
			AddBillingFilterItem(Parent, Items, "Billable", "Billable, billed and unbilled", nIndentLevel);
			return Items;
		}

		public TreeListItem AddBillingFilterItem(TreeListItem Parent, List<TreeListItem> Items, string sText, string sValue, int nIndentLevel)
		{
			TreeListItem NewItem = new TreeListItem(sText, sValue, Images.GetImageStatic(Images.BILLING_ENABLED), nIndentLevel);
			NewItem.Parent = Parent;
			Items.Add(NewItem);
			return NewItem;
		}

		// Build where clause
		public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			string sWhere = "";

			// Cleared first so the text describes only the automatic limits added by this call.
			DisplayOptions.sAutoFilter = "";

			// If user has chose "Remove filter"
			string sFilter6 = DisplayOptions.GetFilterValue("Remove filter");
			// Choosing "Unfiltered" returns an empty clause, which also skips the
			// inactive-project, inactive-subproject and user-assignment clauses added at the end.
			if (!string.IsNullOrEmpty(sFilter6) && (string.Compare(sFilter6, "Unfiltered", true) == 0))
			{
				return "";
			}

			string sFilter = "";
			bool bRootFavSelected = true;

			sFilter = DisplayOptions.GetFilterValue("Projects");
			if (!string.IsNullOrEmpty(sFilter))
			{
				bRootFavSelected = (string.Compare(sFilter, "All projects", true) == 0);
			}
			else
			{
				bRootFavSelected = true;
			}

			int nNumProjects = 0;
			if (GetGlobalProjectSet(false) != null)
			{
				nNumProjects = GetGlobalProjectSet(false).GetNumRecords();
			}

			sFilter = DisplayOptions.GetFilterValue("Created");
			DisplayOptions.AddDateRangeWhereClause(sFilter, "ProjectTasks.Created", ref sWhere);

			string sFilter2 = DisplayOptions.GetFilterValue("Users");
			AddUserWhereClause(sFilter2, "ProjectTasks.UserID", ref sWhere);

			BaseDataSet.AddIdsToWhereClause(DisplayOptions.GetFilterValue("Favorites-Projects"), "ProjectTasks.ProjectID", "Projects", ref sWhere);
			AddProjectWhereClause(DisplayOptions.GetFilterValue("Projects"), "ProjectTasks.ProjectID", ref sWhere);

			// 2020/9) Add Subprojects, Categories and Clients column onto Project Task list's where clause
			AddSubprojectWhereClause(DisplayOptions.GetFilterValue("Subprojects"), "ProjectTasks.SubsystemID", ref sWhere);

			AddCategoryWhereClause(DisplayOptions.GetFilterValue("Categories"), "ProjectTasks.CategoryID", ref sWhere);

			AddClientWhereClause(DisplayOptions.GetFilterValue("Clients"), "ProjectTasks.ClientID", ref sWhere);

			AddBillingWhereClause(DisplayOptions.GetFilterValue("Billing"), "ProjectTasks.Billable", ref sWhere);

			AddPortfolioWhereClause(DisplayOptions.GetFilterValue("Portfolios"), "Projects.ProjectTypeID", ref sWhere);

			AddProjMgrWhereClause(DisplayOptions.GetFilterValue("Project managers"), "Projects.ManagerID", ref sWhere);

			AddAssyLineWhereClause(DisplayOptions.GetFilterValue("Assembly lines"), "Projects.AssemblyLineIDs", ref sWhere);

			DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Due dates"), "ProjectTasks.DueDate", ref sWhere);

			AddTimerWhereClause(DisplayOptions.GetFilterValue("Timer"), ref sWhere);

			AddCompletionWhereClause(DisplayOptions.GetFilterValue("Completion"), ref sWhere);

			AddDurationWhereClause(DisplayOptions.GetFilterValue("Duration"), "ProjectTasks", ref sWhere);

			AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "ProjectTasks.[Name]", ref sWhere);

			AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Task name"), "ProjectTasks.[Name]", ref sWhere);
			AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 1"), "ProjectTasks.UserText1", ref sWhere);
			AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 2"), "ProjectTasks.UserText2", ref sWhere);
			AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 3"), "ProjectTasks.UserText3", ref sWhere);

			AddCustomFieldsWhereClause(DisplayOptions, ref sWhere);

			AddStartsWithWhereClause(DisplayOptions.GetFilterValue("Starts with"), ref sWhere);

			// Captured before the date range and default clauses are added, so the automatic
			// limits below apply only when the user chose no other filter.
			bool bNoExplicitFilters = string.IsNullOrEmpty(sWhere);

			DateTime dtDateRange1, dtDateRange2;
			string sDateRange = DisplayOptions.GetFilterValue("Date range");
			DisplayOptions.GetWhereClauseDates(sDateRange, "ProjectTasks.StartDate", out dtDateRange1, out dtDateRange2);

			if ((dtDateRange1.Year < 1970) && (dtDateRange2.Year < 1970))
			{
				if (sDateRange == "Not specified")
				{
					// (ProjectTask.StartDate IS NULL OR ProjectTask.StartDate < 1970-01-01)
					if (!string.IsNullOrEmpty(sWhere))
					{
						sWhere += " AND\r\n    ";
					}
					DateTime dtPopulateDate = new DateTime(1970, 1, 1, 0, 0, 0);
					// This matches tasks with no start date or a start date before 1970, which the
					// rest of this class treats as unset.
					sWhere += "(ProjectTasks.StartDate IS NULL OR ProjectTasks.StartDate < " + Globals.BuildSQLQueryDateString(GlobalVars, dtPopulateDate, true) + ")";
				}
				else
				{
					// 27/5/2008) avoid queries for tasks older than 30 days if list is too big.
					// sample questions asked "Requests this week" & "Which ones do I have signoff on?"
					// MUST BE DONE AFTER OTHER CRITERIA ADDED TO WHERE CLAUSE
					if (DisplayOptions.bSupplyDefaultDatesWhenNone)
					{
						if (bNoExplicitFilters)
						{
							int nNumDays = 30;	// Default timespan covered
							BaseDataSet GetMaxCreatedDate = new BaseDataSet(GlobalVars);
							DateTime dtFirstRecordCreatedDate = GetMaxCreatedDate.QueryMostRecentCreationDate("Projects");
							if (dtFirstRecordCreatedDate.Year > 1970)
							{
								// The window reaches 30 days before the newest project's creation
								// date. If that project was created 10 days ago, nNumDays = 10 +
								// 30 = 40.
								nNumDays = (System.DateTime.Now - dtFirstRecordCreatedDate.AddDays(-nNumDays)).Days;
							}
							// The project-creation limit and the Projects.Active = 1 term are
							// added only when there are more than 500 projects.
							if (nNumProjects > 500)
							{
								if (!string.IsNullOrEmpty(sWhere))
								{
									sWhere += " AND\r\n    ";
								}
								sWhere += "Projects.Created >= " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.LastDays(nNumDays), true);
								sWhere += " AND\r\n    ";
								sWhere += "Projects.Active = 1";
								if (!string.IsNullOrEmpty(DisplayOptions.sAutoFilter))
								{
									DisplayOptions.sAutoFilter += ", ";
								}
								DisplayOptions.sAutoFilter += "Projects created > " + Globals.LastDays(nNumDays).ToShortDateString();
							}
						}

						if (bNoExplicitFilters)
						{
							if (!string.IsNullOrEmpty(sWhere))
							{
								sWhere += " AND\r\n    ";
							}

							// 9/11/09) if the number of projects is large,
							// then filter created date to fewer days.
							int nFilterByNumDays = 20; // default
							// More projects gives a shorter window: over 3000 gives 7 days, over
							// 2000 gives 10, over 1000 gives 14, and otherwise 20.
							if (nNumProjects > 3000)
							{
								nFilterByNumDays = 7;
							}
							else if (nNumProjects > 2000)
							{
								nFilterByNumDays = 10;
							}
							else if (nNumProjects > 1000)
							{
								nFilterByNumDays = 14;
							}
							string sAutoQueryCreationDate = Globals.BuildSQLQueryDateString(GlobalVars, Globals.LastDays(nFilterByNumDays), true);
							// The result is (Created >= cutoff OR (StartDate >= start of this
							// month AND StartDate < next year)), bracketed so it joins the earlier
							// criteria with AND as one term.
							sWhere += "(";
							// 5/8/08) return tasks which have been created.
							// sample questions asked "Show me the tasks which are at risk"
							sWhere += "ProjectTasks.Created >= " + sAutoQueryCreationDate;
							sWhere += " OR\r\n    ";
							// or else, fall back to tasks in the current month
							sWhere += "(";
							sWhere += "ProjectTasks.StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.ThisMonth(), true);
							sWhere += " AND ";
							sWhere += "ProjectTasks.StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.NextYear(), true);
							sWhere += ")";
							sWhere += ")";

							if (!string.IsNullOrEmpty(DisplayOptions.sAutoFilter))
							{
								DisplayOptions.sAutoFilter += ", ";
							}
							DisplayOptions.sAutoFilter += "Tasks created > " + Globals.LastDays(nFilterByNumDays).ToShortDateString();
						}
					}
				}
			}
			else
			{
				// Add date range WhereClause
				if (!string.IsNullOrEmpty(sWhere))
				{
					sWhere += " AND\r\n    ";
				}
				// Either bound may be missing, which gives an open-ended range. The lower bound is
				// inclusive and the upper bound exclusive.
				if (dtDateRange1.Year > 1970)
				{
					sWhere += "ProjectTasks.StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, dtDateRange1, true);
				}
				if ((dtDateRange1.Year > 1970) && (dtDateRange2.Year > 1970))
				{
					sWhere += " AND ";
				}
				if (dtDateRange2.Year > 1970)
				{
					sWhere += "ProjectTasks.StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, dtDateRange2, true);
				}
			}

			// These three clauses are appended for every other filter choice, including the
			// automatic default ranges.
			AddInactiveWhereClause(DisplayOptions, "Projects", ref sWhere);             // T:2252470. Default Projects Task page view filter to show only Active Projects
			AddInactiveWhereClause(DisplayOptions, "Subsystems", ref sWhere);			 // 10/6) adding this bit for subprojects
			AddLoginUserProjectAssignmentsWhereClause(ref sWhere);                      // 6/6/2012) TaskList User Access Control

			// 12/6) Top X records in the Task List
			DisplayOptions.AddLimitRecordsToAutoFilter();

			return sWhere;
		}

		// Build select clause for displaying this recordset in a calendar
		public override string BuildCalendarSelectClause(RecordsetDisplayOptions Options, string sFromTable)
		{
			if (string.IsNullOrEmpty(sFromTable))
			{
				sFromTable = sDbTable;
			}

			// Duration is in seconds, so dividing by 3600 gives hours, for example 9000 gives
			// 2.50. Access has no CAST or NVARCHAR, so it uses ROUND instead.
			string sDurCol = "CAST((ProjectTasks.Duration/3600.0) AS NUMERIC (16,2))";
			if (GlobalVars.bMsAccess)
			{
				sDurCol = "ROUND((ProjectTasks.Duration/3600.0), 2)";
			}

			// Percent complete is ActualWork / Duration * 100, so 5400 of 7200 gives 75%. NULLIF
			// and COALESCE turn a zero Duration into 0% instead of a division error.
			string sItemDetailCol = "'Dur: ' + CAST(CAST((ProjectTasks.Duration/3600.0) AS NUMERIC (16,2)) AS NVARCHAR(20)) + ', Rem: ' + CAST(CAST((ProjectTasks.RemainingDuration/3600.0) AS NUMERIC (16,2)) AS NVARCHAR(20)) + ', ' + CAST(CAST(COALESCE(ProjectTasks.ActualWork/3600.0 / NULLIF(ProjectTasks.Duration/3600.0, 0) * 100.0, 0) AS NUMERIC (16,0)) AS NVARCHAR(20)) + '%'";
			if (GlobalVars.bMsAccess)
			{
				// The Access form uses & concatenation, Format and IIf, with the same
				// zero-duration and null-work guards.
				sItemDetailCol = "'Dur: ' & Format(ProjectTasks.Duration/3600.0, '0.00') & ', Rem: ' & Format(ProjectTasks.RemainingDuration/3600.0, '0.00') &', ' & Format(IIf(ProjectTasks.Duration = 0, 0, IIf(IsNull(ProjectTasks.ActualWork), 0, ProjectTasks.ActualWork / 3600.0 / (ProjectTasks.Duration / 3600.0) * 100.0)), '0') & '%'";
			}

			// The calendar query returns at most 500 rows.
			string sClause = "SELECT TOP 500 ";
			sClause = sClause + "\r\n";
			sClause = sClause + "    " + "ProjectTasks.GUID" + " AS 'GUID', " + "\r\n";
			sClause = sClause + "    " + "ProjectTasks.[Name]" + " AS '" + COL_CALN_ITEMNAME + "', " + "\r\n";
			sClause = sClause + "    " + "ProjectTasks." + CONST_STARTDATE + " AS '" + COL_CALN_ITEMSTART + "', " + "\r\n";
			sClause = sClause + "    " + "ProjectTasks." + CONST_FINISHDATE + " AS '" + COL_CALN_ITEMEND + "', " + "\r\n";
			sClause = sClause + $"    (ProjectTasks.{CONST_DURATION}/3600.0) AS '{COL_CALN_ITEMHOURS}', " + "\r\n";
			sClause = sClause + "    " + "'" + Images.RECORD_PROJECTTASK_ENABLED + "'" + " AS '" + COL_CALN_ITEMIMAGE + "', " + "\r\n";
			sClause = sClause + "    " + "'0'" + " AS '" + COL_CALN_ITEMCOLOR + "', " + "\r\n";
			sClause = sClause + "    " + sDurCol + " AS '" + COL_CALN_ITEMEXTRA + "', " + "\r\n";
			sClause = sClause + "    " + sItemDetailCol + " AS '" + COL_CALN_ITEMDETAIL + "', " + "\r\n";
			sClause = sClause + $"    Projects.[Name] AS '{COL_CALN_ITEMGROUP}', \r\n";
			sClause = sClause + $"    ProjectTasks.[Name] AS '{COL_CALN_ITEMTOOLTIP}', \r\n";
			sClause = sClause + "    " + "'" + sFromTable + "'" + " AS '" + COL_DBTABLE + "', " + "\r\n";
			sClause = sClause + "    " + "''" + " AS '" + COL_RECORDSET + "'";
			return sClause;
		}

		public override void UpdateCalendarRowValues(DataTable DataTable)
		{
			if (DataTable == null)
			{
				return;
			}
			foreach (DataRow DataRow in DataTable.Rows)
			{
				// Must set end date to something if not provided, else ai.set... will try
				// setting it to something daft
				string sStartDate = DataRow[COL_CALN_ITEMSTART].ToString();
				// An invalid start leaves the default DateTime, so the end is built from that
				// date.
				DateTime StartDate = new DateTime();
				if (Globals.IsValidDate(sStartDate))
				{
					StartDate = Globals.StringToDateTime(sStartDate);
				}
				if (string.IsNullOrEmpty(DataRow[COL_CALN_ITEMEND].ToString()))
				{
					// A row with no end gets 17:00 on its start day, so a task starting at 09:00
					// ends at 17:00.
					DateTime EndDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 17, 0, 0);
					DataRow[COL_CALN_ITEMEND] = EndDate.ToShortDateString() + " " + EndDate.ToShortTimeString();
				}
			}
		}

		// Give each type of record the chance to add columns to the select query.  Allows user to add things
		// which should not be changed, for instance since column is hidden or used to update
		// linked data
		public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
		{
			// ProjectID and SubsystemID are always selected so grid rows keep their links even
			// when those columns are not shown.
			sSelect += ",\r\n    ProjectTasks.ProjectID";
			sSelect += ",\r\n    ProjectTasks.SubsystemID";
		}
	}
}
