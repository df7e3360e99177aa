/*
 * Maps a project task's grid property names to display values and routes edited values back into
 * the task's setters. It also decides which properties are read-only and which combo-box choices
 * each offers, and plans and performs drag-and-drop of task rows. A row drop enters through
 * PlanRowDrop. That either plans a reorder inside the project through PlanMoveBefore, which writes
 * nothing, or plans a move to a project, client or subproject. MoveBefore carries out a reorder by
 * renumbering the project's Order values from 1. Both the reorder plan and the move re-read the
 * project's tasks through QueryProjectTaskIdsInOrder, and property names not handled here fall
 * through to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace cysafen
{
	public partial class ProjectTaskSet : BaseDataSet
	{

		/// <summary>
		/// Combobox-style properties come back as a TreeListItem pairing display text with the
		/// stored id, so the editor can show one and save the other. Duration-type columns are
		/// stored in seconds and returned in hours. Names not matched by any case fall through to
		/// the base implementation.
		/// </summary>
		public override Object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, String sDbColumn)
		{
			switch (sDbColumn)
			{
				case "Description_Property"		:	// Custom multiline text + editor
					return new cysafen.MultilineRecordsetTextProperty(this,"Description");

				case "StartDate_Property"			:	return GetObjectValue("StartDate");
				case "FinishDate_Property"			:	return GetObjectValue("FinishDate");
				case "DueDate_Property"				:	return GetObjectValue("DueDate");
				
				case "Project_Property"				:	return new TreeListItem(GetProjectName(),GetValue("ProjectID"));	// Custom Combobox support
				case "Client_Property"				:	return new TreeListItem(GetClientName(),GetValue("ClientID"));		// Custom Combobox support
				case "Subproject_Property"			:	return new TreeListItem(GetSubprojectName(),GetValue("SubsystemID"));	// Custom Combobox support
				case "Category_Property"			:	return new TreeListItem(GetCategoryName(),GetValue("CategoryID"));	// Custom Combobox support

				case "CalnDuration_Property"		:	return GetCalendarDurationDays();
				// Dividing by 3600 turns stored seconds into hours, so 9000 becomes 2.5 and 5400
				// becomes 1.5.
				case "QuotedDuration_Property"		:	return GetValueAsDouble("QuotedDuration")/3600;
				case "Duration_Property"			:	return GetValueAsDouble("Duration")/3600;
				case "ActualWork_Property"			:	return GetValueAsDouble("ActualWork")/3600;
				case "Remaining_Property"			:	return GetValueAsDouble("RemainingDuration")/3600;
				case "UnitDuration_Property"		:	return GetValueAsDouble("UnitDuration")/3600;

				case "Percent_Property"				:	return GetPercentComplete();
				case "Completed_Property"			:	return GetCompleted();
				case "Billable_Property"			:	return GetBillable();

				case "PayType_Property"				:	return new TreeListItem(GetPayTypeAsString(),GetValue("PayType"));

				// The calculated-date values are int codes, so ToString makes them the item's
				// string value while the text comes from the matching display method.
				case "CalcStart_Property"			:	String sCalcStartText = GetCalcStartDateAsText();
														int iCalcStartValue = GetCalcStartDate();
														return new TreeListItem(sCalcStartText, iCalcStartValue.ToString());

				case "CalcFinish_Property"			:	String sCalcFinishText = GetCalcFinishDateAsText();
														int iCalcFinishValue = GetCalcFinishDate();
														return new TreeListItem(sCalcFinishText, iCalcFinishValue.ToString());

				case "CalcDue_Property"				:	String sCalcDueText = GetCalcDueDateDisplayText();
														int iCalcDueValue = GetCalcDueDate();
														return new TreeListItem(sCalcDueText, iCalcDueValue.ToString());

				case "Assign_Property"				:	return new cysafen.TaskUserAssignProperty(this);
				// Both assignment properties share one property class, which is told apart by the
				// column name passed in.
				case "AssignPercent_Property"		:	return new cysafen.TaskPercAssignProperty(this,sDbColumn);
				case "AssignHours_Property" 		:	return new cysafen.TaskPercAssignProperty(this,sDbColumn);

				case "ActualWorkByUser_Property"	:	return GetActualWorkByUserAsString();

				case "Predecessors_Property"		:	return new cysafen.TaskLinkDetails(this,GetPredecessorNames());
				case "Successors_Property"			:	return new cysafen.TaskLinkDetails(this,GetSuccessorNames());
				case "PredLinkType_Property"		:	return new cysafen.TaskLinkDetails(this,GetPredecessorNamesWithLinkType());
				case "SuccLinkType_Property"		:	return new cysafen.TaskLinkDetails(this,GetSuccessorNamesWithLinkType());

				// The 7-day and 30-day sparklines differ only in the count argument.
				case "Sparkline7_Property"			:	return BuildSparklineColumnImage(DisplayOptions,false,7,1);
				case "Sparkline30_Property"			:	return BuildSparklineColumnImage(DisplayOptions,false,30,1);

				case "PercentStatus_Property"		:	return GetPercentStatusColumnImage();

				case "CriticalPath_Property"		:	return IsCriticalPath();
				case "CriticalPathWhy_Property"		:	return GetCriticalPathWhy();
				case "TotalFloat_Property"			:	return GetTotalFloat();
				case "Link_Property"				:	return GetLinkColumnImage();
				case "Gantt_Property"				:	return BuildGanttValuesJsonString();

				case "TimerRunning_Property"		:	return IsTimerRunning();
				case "StartTimer_Property"			:	return GetStartTimerColumnImage();

				case "CanLogTimeScript_Property"	:	return new cysafen.TreeListItem(GetCanLogTimeScriptName(),GetValue("CanLogTimeScriptID"));
			}

			return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
		}

		
		/// <summary>
		/// Each editable property goes to its own update setter. ActualWork, ActualWorkByUser,
		/// Gantt and TimerRunning hit an empty case, so their values are dropped and never reach
		/// the base setter. Any other name goes to the base implementation.
		/// </summary>
		public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, String sDbColumn, Object obj )
		{
			switch (sDbColumn)
			{
				case "Description_Property"		:		SetDescription(obj); break;

				case "Name_Property"				:	SetName(Convert.ToString(obj)); break;
				case "Status_Property"				:	SetValue("Status",Convert.ToString(obj)); break;
				case "Project_Property"				:	SetProjectIdUpdate(obj); break;
				case "Client_Property"				:	SetClientIdUpdate(obj); break;
				case "Subproject_Property"			:	SetSubprojectIdUpdate(obj); break;
				case "Category_Property"			:	SetCategoryIdUpdate(obj); break;
				case "StartDate_Property"			:	SetStartDateUpdate(obj); break;
				case "FinishDate_Property"			:	SetFinishDateUpdate(obj); break;
				case "DueDate_Property"				:	SetDueDateUpdate(obj); break;
				case "Billable_Property"			:	SetBillableUpdate(obj); break;

				case "CalnDuration_Property"		:	SetCalendarDurationDaysUpdate(obj ); break;
				case "Duration_Property"			:	SetDurationUpdate(obj); break;
				// The value is dropped here, which matches GetPropertyReadOnly always reporting
				// ActualWork_Property as read-only.
				case "ActualWork_Property"			:	break;
				case "Remaining_Property"			:	SetRemainingUpdate(obj ); break;
				case "Percent_Property"				:	SetPercentCompleteUpdate(obj ); break;
				case "Completed_Property"			:	SetCompletedUpdate(obj ); break;
				case "QuotedDuration_Property"		:	SetQuotedDuration(obj ); break;
				case "UnitDuration_Property"		:	SetUnitDuration(obj ); break;

				case "PayType_Property"				:	SetPayTypeUpdate(obj ); break;

				case "CalcStart_Property"			:	SetCalcStartDateUpdate(obj ); break;
				case "CalcFinish_Property"			:	SetCalcFinishDateUpdate(obj ); break;
				case "CalcDue_Property"				:	SetCalcDueDateUpdate(obj ); break;

				case "Assign_Property"				:	SetAssignmentByUsernames(obj); break;
				case "AssignPercent_Property"		:	SetAssignedUserPercent(obj,"",-1); break;
				case "AssignHours_Property"			:	SetAssignedUserHours(obj,"",-1) ; break;
				case "ActualWorkByUser_Property"	:	break;

				case "Predecessors_Property"		:	SetPredecessors(obj ); break;
				case "Successors_Property"			:	SetSuccessors(obj ); break;

				case "Gantt_Property"				:	break;

				case "TimerRunning_Property"		:	break;	// Cannot reset the timer

				case "CanLogTimeScript_Property"	:	SetCanLogTimeScriptIdUpdate(obj ); break;

				default								:	base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj); break;
			}
		}

		/// <summary>
		/// Returns the same fixed message whatever the task or user.
		/// </summary>
		public override string GetRowDropRefusal()
		{
			return "Your user rights do not allow modifications to project tasks.";
		}

		public override bool SupportsRowReorder()
		{
			return true;
		}

		// The project's task Ids in current task order. Also hands back each Id's
		// current Order number.
		private List<string> QueryProjectTaskIdsInOrder(String sProjectId, out Dictionary<string,int> OrderById)
		{
			// The list follows the row order returned by QueryByValues for the project with an
			// empty value list. The dictionary compares keys case-insensitively to match the
			// case-insensitive id comparisons in MoveBefore and PlanMoveBefore. If no ProjectTasks
			// table comes back, both the list and the dictionary are empty.
			List<string> TaskIds = new List<string>();
			OrderById = new Dictionary<string,int>(StringComparer.OrdinalIgnoreCase);
			ProjectTaskSet AllTasks = new ProjectTaskSet(GlobalVars);
			AllTasks.QueryByValues(sProjectId, new List<string>());
			DataTable Tasks = AllTasks.Tables["ProjectTasks"];
			if (Tasks == null)
				return TaskIds;
			foreach (DataRow Row in Tasks.Rows)
			{
				String sGuid = Row["GUID"].ToString();
				TaskIds.Add(sGuid);
				OrderById[sGuid] = Globals.StringToLong(Row["Order"].ToString());
			}
			return TaskIds;
		}

		// Move this task to just before 'sBeforeId' in its project's task order, by
		// renumbering. No-op if 'sBeforeId' isn't in this project. Tasks whose number
		// is already right are never touched.
		public void MoveBefore(String sBeforeId)
		{
			// Worked example: tasks A(1), B(2), C(3), D(4), with D moved before B. Removing D
			// leaves A,B,C, and B is found at index 1. Inserting D gives A,D,B,C, numbered 1 to 4.
			// A keeps 1 and is skipped. D goes from 4 to 2, B from 2 to 3 and C from 3 to 4.
			String sProjectId = GetProjectId();
			String sThisId = GetGUID();
			Dictionary<string,int> OrderById;
			List<string> TaskIds = QueryProjectTaskIdsInOrder(sProjectId, out OrderById);
			// This task is removed first so the index found for the target is its position without
			// this task. If sBeforeId is this task's own id, the search then fails and the method
			// returns.
			TaskIds.RemoveAll(delegate(string id) { return String.Compare(id, sThisId, true) == 0; });
			int iIndex = TaskIds.FindIndex(delegate(string id) { return String.Compare(id, sBeforeId, true) == 0; });
			if (iIndex < 0)
				return;
			TaskIds.Insert(iIndex, sThisId);

			for (int i = 0; i < TaskIds.Count; i++)
			{
				String sId = TaskIds[i];
				int iNewOrder = i + 1;
				int iCurrentOrder;
				if (OrderById.TryGetValue(sId, out iCurrentOrder) && iCurrentOrder == iNewOrder)
					continue;						// Already numbered right - leave it alone
				if (String.Compare(sId, sThisId, true) == 0)
				{
					// This task's own row is changed only in memory, with no Update call here, so
					// saving it falls to the caller.
					SetValue("Order",(long)iNewOrder);
				}
				else
				{
					ProjectTaskSet Row2 = new ProjectTaskSet(GlobalVars);
					// Every other task whose number changes is re-read by id, renumbered and saved
					// one at a time. A task that does not come back as exactly one row is left
					// with its old number.
					if (Row2.QueryById(sId) == 1)
					{
						Row2.SetValue("Order",(long)iNewOrder);
						Row2.Update();
					}
				}
			}
		}

		// Plan a move before 'sBeforeId' without touching the database: is it allowed,
		// what would move, and what would change - for the drag-and-drop preview.
		private RowDropItem PlanMoveBefore(String sBeforeId)
		{
			// The checks run in a fixed order, and the first failure returns with a Blocker. A
			// user who holds UR_USR_ASSIGN but is not assigned to this project is blocked. So is a
			// target that no longer exists, or one in another project, compared case-insensitively
			// with a null id treated as "". A drop onto the task's own row only sets AlreadyThere.
			RowDropItem Item = new RowDropItem(this);
			String sProjectId = GetProjectId() ?? "";
			UserSet Users = GetGlobalUserSet(false);
			String sLoginId = GlobalVars.UserLogin.sUserId;
			if (Users.HasRight(sLoginId, UserSet.UR_USR_ASSIGN)
				&& !Users.IsUserAssignedToProject(sProjectId, sLoginId))
			{
				Item.Blocker = "This record type cannot be moved here";
				return Item;
			}
			ProjectTaskSet Before = new ProjectTaskSet(GlobalVars);
			if (String.IsNullOrEmpty(sBeforeId) || Before.QueryById(sBeforeId) != 1)
			{
				Item.Blocker = "The row to move before no longer exists";
				return Item;
			}
			if (String.Compare(Before.GetProjectId() ?? "", sProjectId, true) != 0)
			{
				Item.Blocker = "Rows can only be reordered inside one project";
				return Item;
			}
			String sThisId = GetGUID();
			if (String.Compare(Before.GetGUID(), sThisId, true) == 0)
			{
				Item.AlreadyThere = true;						// Dropped on its own row - nothing to do
				return Item;
			}
			Dictionary<string,int> OrderById;
			List<string> TaskIds = QueryProjectTaskIdsInOrder(sProjectId, out OrderById);
			int iThisIndex = TaskIds.FindIndex(delegate(string id) { return String.Compare(id, sThisId, true) == 0; });
			int iBeforeIndex = TaskIds.FindIndex(delegate(string id) { return String.Compare(id, Before.GetGUID(), true) == 0; });
			// Moving before the task directly below changes nothing. For example, if this task is
			// at index 2 and the target at index 3, AlreadyThere is true and no gate is run.
			Item.AlreadyThere = iThisIndex >= 0 && iThisIndex + 1 == iBeforeIndex;
			Item.OrderBeforeId = Before.GetGUID();
			if (!Item.AlreadyThere)
				RowDropGate(Item, "Order_Property", GetValue("Order"), "");
			return Item;
		}

		public override bool SupportsRowDrop()
		{
			return true;
		}

		/// <summary>
		/// Row drops need the UR_PT_EDIT right, and a missing user set gives false.
		/// </summary>
		public override bool CanLoggedInUserRowDrop()
		{
			UserSet Users = GetGlobalUserSet(false);
			return Users != null && Users.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_PT_EDIT);
		}

		/// <summary>
		/// A kind starting with DROPKIND_BEFORE carries the target task id after the prefix, and
		/// sTargetId is not used for it. Project, subproject and client drops go to
		/// PlanProjectKindDrop, and every other kind goes to the base class. A client drop is
		/// blocked when EnableClient returns false.
		/// </summary>
		public override RowDropItem PlanRowDrop(String sTargetKind, String sTargetId)
		{
			// A user dragging a task to a project, client or subproject: put it in that
			// project (and take on its client) or assign it to that subproject.
			if (sTargetKind != null && sTargetKind.StartsWith(DROPKIND_BEFORE))
				return PlanMoveBefore(sTargetKind.Substring(DROPKIND_BEFORE.Length));
			if (sTargetKind != DROPKIND_PROJECT && sTargetKind != DROPKIND_SUBPROJECT
				&& sTargetKind != DROPKIND_CLIENT)
				return base.PlanRowDrop(sTargetKind, sTargetId);
			if (sTargetKind == DROPKIND_CLIENT && !EnableClient())
				return new RowDropItem(this) { Blocker = "Its client comes from its project" };
			RowDropItem Item = PlanProjectKindDrop(sTargetKind, sTargetId);
			// When nothing would move, the link check below is skipped and the plan is returned as
			// is.
			if (!Item.WillMove)
				return Item;
			// Moving this task to another project removes its predecessor/successor links.
			bool bMovingToOtherProject = false;
			// A change keyed "Project_Property" in the plan marks a move to another project.
			foreach (KeyValuePair<string,string> oChange in Item.Changes)
				if (oChange.Key == "Project_Property")
					bMovingToOtherProject = true;
			if (bMovingToOtherProject)
			{
				if (GetPredecessorIds().Count > 0 || GetSuccessorIds().Count > 0)
				{
					Item.ClearLinks = true;
					String sNote = "Their predecessor/successor links will be removed";
					// An existing note is kept, and this one is appended with a lowercased first
					// letter. For example, "X" becomes "X; their predecessor/successor links will
					// be removed".
					Item.Note = String.IsNullOrEmpty(Item.Note) ? sNote
						: Item.Note + "; " + sNote.Substring(0,1).ToLower() + sNote.Substring(1);
				}
			}
			return Item;
		}

		/// <summary>
		/// The date and client fields follow their Enable checks, and ActualWork is always
		/// read-only. Calendar duration can be edited only when GetCalcStartDate returns 2 or
		/// GetCalcFinishDate returns 1. Every other property is editable.
		/// </summary>
		public override Boolean GetPropertyReadOnly( String sDbColumn )
		{
			switch(sDbColumn)
			{
				case "StartDate_Property"	:	return !EnableStartDate() ;
				case "FinishDate_Property"	:	return !EnableFinishDate() ;
				case "DueDate_Property"		:	return !EnableDueDate() ;
				case "Client_Property"		:	return !EnableClient() ;
				case "CalnDuration_Property":	int iC1 = GetCalcStartDate();int iC2 = GetCalcFinishDate();
												return (iC1 != 2 && iC2 != 1);
				case "ActualWork_Property"	:	return true;
				default						:	return false;
			}
		}

		// ---------------------------------------------------------------
		//  Override base function to control display list choices per dataset
		//  per project setup specifics:
		// ---------------------------------------------------------------
		public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(String sDbColumn, Boolean bAddAllOption, Boolean bAddNoneOption)
		{
			// The project, client, category and script lists first refresh the matching global set
			// with a true argument and store it back into GlobalVars. The project list is built
			// without a None option, while the client, category and script lists include one. The
			// caller's bAddAllOption and bAddNoneOption apply only to names passed to the base
			// class.
			switch (sDbColumn)
			{	
				case "Project_Property"				:	GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true); 
														return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("",false,false);
				case "Client_Property"				:	GlobalVars.GlobalClientSet = GetGlobalClientSet(true); 
														return GlobalVars.GlobalClientSet.GetPropertyComboBoxListChoices("",false,true);
				// Subproject choices are limited to the task's current ProjectID, using a new
				// SubprojectSet queried on each call.
				case "Subproject_Property"			:	String sProjId = GetValue("ProjectID");
														String sSubTaskId = GetValue("SubsystemID");
														SubprojectSet SubSet = new SubprojectSet(GlobalVars);
														SubSet.QueryByProject(sProjId);
														return SubSet.GetPropertyComboBoxListChoices("",false,true);
				case "Category_Property"			:	GlobalVars.GlobalCategorySet = GetGlobalCategorySet(true); 
														return GlobalVars.GlobalCategorySet.GetPropertyComboBoxListChoices("",false,true);
				case "CalcStart_Property"			:	return GetCalcStartDateChoices();
				case "CalcFinish_Property"			:	return GetCalcFinishDateChoices();
				case "CalcDue_Property"				:	return GetCalcDueDateChoices();
				case "PayType_Property"				:	return GetPayTypeChoices();
				case "CanLogTimeScript_Property"	:	GlobalVars.GlobalScriptSet = GetGlobalScriptSet(true); 
														return GlobalVars.GlobalScriptSet.GetPropertyComboBoxListChoices("",false,true);

			}
			return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption); 
		}

	} // End class
}
