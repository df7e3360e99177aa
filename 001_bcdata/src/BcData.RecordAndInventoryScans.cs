/*
 * Most methods here test a scanned string for one kind of input: a tag prefix, an exact command,
 * or a record name looked up through the cysafen record sets. When a method recognizes the text it
 * acts on it and returns true; false mostly means the text was not claimed. Recognized scans
 * update shared selection fields such as sUserId, sProjectId, sSubprojectId, sTaskId, sCategoryId
 * and sWorkOrderId. They also update UI-bound properties such as InputTextBox_Text,
 * StatusLabel_Text and bScanError. Earlier scans shape later ones: tasks are searched within the
 * selected project, and timer checks use the selected user. The inventory commands queue Prompt
 * objects on Prompts for the user to answer instead of acting at once.
 */
using System;
using System.Linq;
using System.Threading;
using cysafen;


namespace bcdata
{
public partial class BcData
{
    /// <summary>
    /// Recognizes the task-status tag, case-insensitively, at the start of the trimmed text. The
    /// rest of the text, in its original case, is written to the Status field of the selected task
    /// along with a Modified stamp. For "tkStatus- Done" the nine tag characters are cut and "Done"
    /// is stored. Returns true whenever the tag matches, even when no task is selected or the
    /// lookup fails, so a tagged scan is always claimed.
    /// </summary>
    private bool CheckSetTaskStatus(string sText)
    {
		string sTag = "TKSTATUS-";
		sTag = sTag.ToLower();
		// Modified is stamped from local DateTime.Now, formatted with the current culture's short
		// date and long time patterns.
		DateTime dateTimeUtc = System.DateTime.Now;
		string	 sNowDate = dateTimeUtc.ToShortDateString() + " " + dateTimeUtc.ToLongTimeString();

        // Matching uses the lower-cased copy, while the cut uses the copy that keeps the user's
        // case; both are trimmed so leading spaces neither block the match nor shift the cut.
        string sText1 = sText;
		string sText2 = sText;
		sText2 = sText2.ToLower();
		sText2 = sText2.Trim();
		sText1 = sText1.Trim();
		if(sText2.IndexOf(sTag) == 0)
		{
			InputTextBox_Text = "";
			sText1 = sText1.Remove(0, sTag.Length);
			sText1 = sText1.Trim();
			if(!String.IsNullOrEmpty(sTaskId))
			{
				cysafen.ProjectTaskSet rs = new cysafen.ProjectTaskSet(GlobalVars);
				int nRet = rs.QueryById(sTaskId);
				// Only an exact single match is updated; zero or several matches leave the task
				// untouched and the status label unchanged.
				if(nRet == 1)
				{
					rs.SetValue("Status",sText1);
					rs.SetValue("Modified",sNowDate);
					rs.Update();

					string sMsg = String.Format("Project status set to '{0}'", sText1);
					StatusLabel_Text = sMsg;
					InputTextBox_Text = "";
				}
			}
			else
			{
				StatusLabel_Text = "Please scan task name first";
				InputTextBox_Text = "";
			}
			return true;
        }

		return false;
    }

    /// <summary>
    /// Sets the Active flag of a project from an ACTIVATEJOB or DEACTIVATEJOB scan, ignoring
    /// anything after the tag. The target is the selected project or, when that lookup fails, the
    /// project last rejected as inactive by CheckSetProject. A user can therefore scan an inactive
    /// job and then ACTIVATEJOB to switch it back on.
    /// </summary>
    private bool CheckSetProjectActive(string sText)
    {
		string sTagDeactivate = "DEACTIVATEJOB";
		string sTagActivate   = "ACTIVATEJOB";
		sTagDeactivate = sTagDeactivate.ToLower();
		sTagActivate   = sTagActivate.ToLower();

        string sText1 = sText;
		string sText2 = sText;
		sText2 = sText2.ToLower();
		sText2 = sText2.Trim();
		sText1 = sText1.Trim();
		if(sText2.IndexOf(sTagDeactivate) == 0 || sText2.IndexOf(sTagActivate) == 0)
		{
			InputTextBox_Text = "";

			bool bActive = false;
			// The IndexOf == 0 test keeps "deactivatejob" from also counting as an activation,
			// because it contains "activatejob" only at index 2.
			if(sText2.IndexOf(sTagActivate) == 0)
				bActive = true;

			if(!String.IsNullOrEmpty(sProjectId) || !String.IsNullOrEmpty(this.sLastDeactiveProjectId))
			{
				cysafen.ProjectSet rs = new cysafen.ProjectSet(GlobalVars);
				// sProjectId may be empty when only the remembered id is set; a non-positive
				// result then falls through to the remembered project.
				int nRet = rs.QueryById(sProjectId);
				if(nRet <= 0)
					nRet = rs.QueryById(this.sLastDeactiveProjectId);
				if(nRet > 0)
				{
					rs.SetActive(bActive);
					rs.Update();
					string sMsg = rs.GetName();
					sMsg += " ";
					sMsg += bActive ? "activated" : "deactivated" ;
					StatusLabel_Text = sMsg;
					InputTextBox_Text = "";
				}
			}
			else
			{
				StatusLabel_Text = "Please scan project name first";
				InputTextBox_Text = "";
			}
			return true;
        }

		return false;
    }

    /// <summary>
    /// Handles two tags against the selected work order. WOSTATUS- stores the remaining text as its
    /// Status. WOBUILT- ignores any remaining text and adds one to QtyBuilt. Both stamp Modified
    /// and show a message. The two tags cannot both match, since each must sit at index 0 and they
    /// differ in their third letter.
    /// </summary>
    private bool CheckSetWorkOrderStatus(string sText)
    {
		string sTagStatus = "WOSTATUS-";
		string sTagBuilt = "WOBUILT-";
		sTagStatus = sTagStatus.ToLower();
		sTagBuilt  = sTagBuilt.ToLower();
		DateTime dateTimeUtc = System.DateTime.Now;
		string	 sNowDate = dateTimeUtc.ToShortDateString() + " " + dateTimeUtc.ToLongTimeString();
   
        string sText1 = sText;
		string sText2 = sText;
		sText2 = sText2.ToLower();
		sText2 = sText2.Trim();
		sText1 = sText1.Trim();
		bool bStatus = false;
		bool bBuilt = false;
		bStatus = (sText2.IndexOf(sTagStatus) == 0) ? true : false;
		bBuilt =  (sText2.IndexOf(sTagBuilt) == 0) ? true : false;
		if(bStatus || bBuilt)
		{
			InputTextBox_Text = "";
			if(bStatus)
				sText1 = sText1.Remove(0, sTagStatus.Length);
			if(bBuilt)
				sText1 = sText1.Remove(0, sTagBuilt.Length);
			sText1 = sText1.Trim();
			// sWorkOrderId must be non-null here; an empty id asks the user to scan a work order
			// first.
			if(sWorkOrderId.Length > 0)
			{
				cysafen.WorkOrderSet rs = new cysafen.WorkOrderSet(GlobalVars);
				int nRet = rs.QueryById(sWorkOrderId);
				if(nRet > 0)
				{
					// sMsg first holds the status message; the built branch replaces it with a
					// count.
					string sMsg = sText1;
					sMsg = String.Format("Work order status set to '{0}'", sText1);
					if(bStatus)
						rs.SetValue("Status", sText1);
					else if(bBuilt)
					{
						// Example: QtyBuilt "4" and QtyToBuild "10" give QtyBuilt "5" and the
						// label "Quantity built: 5 of 10". The count is read from the record each
						// time, so repeated scans keep counting up from its current value.
						long nBuilt = Globals.StringToLong(rs.GetValue("QtyBuilt"));
						long nTot =  Globals.StringToLong(rs.GetValue("QtyToBuild"));
						nBuilt ++;
						rs.SetValue("QtyBuilt", nBuilt.ToString());
						sMsg = String.Format("Quantity built: {0} of {1}", nBuilt, nTot);
					}
					rs.SetValue("Modified",sNowDate);
					rs.Update();
					StatusLabel_Text = sMsg;
					InputTextBox_Text = "";
				}
			}
			else
			{
				StatusLabel_Text = "Please scan work order first";
				InputTextBox_Text = "";
			}
			return true;
        }

		return false;

    }

    /// <summary>
    /// Returns true whenever the tag matches, whether or not a recent timelog was found or a copy
    /// was started.
    /// </summary>
    private bool CheckRestartLastTimelog(string sText)
    {
		
		// This tag begins searching for your, the user's, most recent timelog (within 8 days) and starts a timer that is a
		// replica of the most recent timelog
		string sTag = "RESTARTLASTJOB";
		sTag = sTag.ToLower();
		DateTime dateTimeUtc = System.DateTime.Now;
		string	 sNowDate = dateTimeUtc.ToShortDateString() + " " + dateTimeUtc.ToLongTimeString();

        string sText1 = sText;
		string sText2 = sText;
		sText2 = sText2.ToLower();
		sText2 = sText2.Trim();
		sText1 = sText1.Trim();
		if(sText2.IndexOf(sTag) == 0)
		{
			InputTextBox_Text = "";
			sText1 = sText1.Remove(0, sTag.Length);
			sText1 = sText1.Trim();
			if(this.sUserId.Length > 0)
			{
				// Query what is the most recent timelog for this user within the last 8 days
				string sLastTaskId = "";
				cysafen.TaskSet rsLast = new cysafen.TaskSet(GlobalVars);
				// QueryRecentRecord must both succeed and return a non-empty id before anything is
				// loaded; otherwise the scan is claimed silently.
				if (rsLast.QueryRecentRecord(this.sUserId, 691200, ref sLastTaskId) && (!String.IsNullOrEmpty(sLastTaskId)))
				{
					// Create a new timelog that has the same defining information as the most found timelog
					cysafen.TaskSet rs = new cysafen.TaskSet(GlobalVars);
					rs.QueryById(sLastTaskId);
					
					// Only start the copy when no timer is running
					bool bIsRunning = new cysafen.TaskSet(GlobalVars).IsTimerRunning(this.sUserId, ref this.sTimerStatus, false);
					if (!bIsRunning)
					{
						new cysafen.TaskSet(GlobalVars).StartTimerByCopy(rs);
					}
					// bTimerStarted is set and the UI refreshed even when a timer was already
					// running and no copy was made.
					this.bTimerStarted = true;
					UpdateUIScanValues();
				}
			}
			else
			{
				StatusLabel_Text = "Please scan username first";
				InputTextBox_Text = "";
			}

			return true;
        }

		return false;

    }

    
    /// <summary>
    /// Resolves scanned text to a user GUID through the global user set, then reloads that user to
    /// read its flags. Only users that are both Active and allowed to Login are accepted; others
    /// get a message on the employee label and return false. Resource types other than employee are
    /// claimed with a red error. If the employee already has a running timer, the scan values are
    /// taken from that timer instead of starting a new selection.
    /// </summary>
    private bool CheckSetEmployee(string sText, bool bCheckStartTimer)
    {
		cysafen.UserSet rsUser = new cysafen.BaseDataSet(GlobalVars).GetGlobalUserSet(false);
		// The null-conditional leaves sId null when no global user set is available, and the
		// method then returns false.
		string sId = rsUser?.FindUserGuidByName(sText, false);
		
		if(String.IsNullOrEmpty(sId))
			return false;

		cysafen.UserSet rs = new cysafen.UserSet(GlobalVars);
		if(rs.QueryById(sId) == 0)
			return false;
		bool bActive   = Globals.StringToBool(rs.GetValue("Active"));
		bool bLogin    = Globals.StringToBool(rs.GetValue("Login"));
		bool bWorkgroup = Globals.StringToBool(rs.GetValue("Workgroup"));
		int nResType = Globals.StringToLong(rs.GetValue("ResourceType"));
		// sUserName is set before the Active/Login check so the rejection message can name the
		// user.
		sUserName = rs.GetValue("User");

		if(bActive && bLogin)
		{
			InputTextBox_Text = "";
			if(nResType != 0) // 0 = employee
			{
				StatusLabel_Text = "Only employees may be scanned, not machines or workstations"; 
				StatusLabel_ForeColor = System.Drawing.Color.Red;
				EmployeeLabel_Text = sText;
				return true;
			}
			else
			{
				// Is there an active timer for this employee?
				cysafen.TaskSet rsExists = new cysafen.TaskSet(GlobalVars);
				string sTimingId = "";
				// QueryTimingTask finds a timing task, and the case-insensitive UserID comparison
				// makes sure it belongs to this employee before its values are adopted.
				if(rsExists.QueryTimingTask(sId, ref sTimingId) 
					&& (string.Compare(sId, rsExists.GetValue("UserID"),true) == 0)) // if timer for this employee
				{
					sUserId = sId; // must be set before UpdateValuesFromRunningTimer()
					UpdateValuesFromRunningTimer();
					UpdateUIScanValues();
					return true;
				}
				cysafen.UserSet defUserRs = new cysafen.BaseDataSet(GlobalVars).GetUserSet(this.sDefaultUserId, false);
				// Existing selections are cleared only when a different employee replaces a
				// selected one and no record is found for sDefaultUserId. With a default user
				// present, the earlier project and task are kept.
				if((sId != sUserId) && (sUserId.Length > 0) && (null == defUserRs)) 	//if different employee but don't clear if default user
				{
					Clear();  
				}
				sUserId = sId;    // must be set before UpdateUIScanValues()           
				// nScanSequence restarts at 1 for each newly accepted employee.
				nScanSequence = 1;
				UpdateUIScanValues();

				// bTimerRunning is refreshed for the new user so CheckCanStartTimer runs only when
				// the caller asks for it and no timer is already going.
				bTimerRunning = new cysafen.TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sTimerStatus, false);
				if(bCheckStartTimer && (false == bTimerRunning))
					CheckCanStartTimer();
				return true;
			}
		}
		else if(!bActive || !bLogin)	
		{
			String sMsg = String.Format("User '{0}' is not active or cannot log in", sUserName);
			EmployeeLabel_Text = sMsg;
			InputTextBox_Text = "";
			return false;
		}

		return false;
	}

	/// <summary>
	/// Looks up a project task by name or id, first within the current project and subproject, then
	/// within the project with any subproject. Once at least one task matches, the scan is claimed
	/// even if an error is then reported; false means no task matched. On success it commits
	/// sTaskId, refreshes the UI and the task percent control, and may try to start a timer.
	/// </summary>
	private bool CheckSetTask(string sText, bool bCheckStartTimer)
	{
		cysafen.ProjectTaskSet rs = new cysafen.ProjectTaskSet(GlobalVars);
		int n = rs.QueryByNameOrId(sText, sProjectId, this.sSubprojectId);
		if(n == 0)
			n = rs.QueryByNameOrId(sText, sProjectId, "");
		if(n == 0)
			return false;
		else if (n > 1 && string.IsNullOrEmpty(this.sProjectId))
		{
			this.StatusLabel_Text = "Please scan project name first";
            this.InputTextBox_Text = "";
            this.StatusLabel_ForeColor = System.Drawing.Color.Red;
            this.bScanError = true;
			return true;
		}
		else if (n > 1 && !string.IsNullOrEmpty(this.sProjectId))
		{
			cysafen.UserSet rsUser = new cysafen.BaseDataSet(this.GlobalVars).GetGlobalUserSet(false);
			bool bHasMultipleTaskNoScan = rsUser != null && rsUser.HasFeature(cysafen.Globals.UF_SCAN_MULTIPLE_TASKS, true);
			if (!bHasMultipleTaskNoScan)
			{
				cysafen.ProjectSet rsP = new cysafen.BaseDataSet(this.GlobalVars).GetProjectSet(this.sProjectId, false);
				this.StatusLabel_Text = "Multiple tasks in: " + rsP.GetName() + " named '" + sText + "'";
				this.InputTextBox_Text = "";
				this.StatusLabel_ForeColor = System.Drawing.Color.Red;
				this.bScanError = true;
				return true;
			}
		} 

		string sMsg = "";
		if (!rs.CheckCanLogTimeScript(ref sMsg))
		{
			this.StatusLabel_Text = sMsg;
			// The script message may contain literal backslash-r-backslash-n sequences; they are
			// turned into real line breaks for the label.
			this.StatusLabel_Text = StatusLabel_Text.Replace("\\r\\n", "\r\n");
            this.InputTextBox_Text = "";
            this.StatusLabel_ForeColor = System.Drawing.Color.Red;
            this.bScanError = true;
			return true;
		}
		// sTaskId is committed here, before the timer checks below, so the task stays selected
		// even when one of them reports an error.
		this.sTaskId = rs.GetValue("GUID");
		string sName = rs.GetValue("Name");
		UpdateUIScanValues();
		this.InputTextBox_Text = "";
		string sTimingTaskId = "";
		cysafen.TaskSet taskSet = new cysafen.TaskSet(this.GlobalVars);
		bool bTimerExists = taskSet.QueryTimingTask(sUserId, ref sTimingTaskId);
		// A running timer on the same task is an error; the task GUIDs are compared ignoring case.
		if(bTimerExists && (string.Compare(this.sTaskId, taskSet.GetValue("ProjectTaskID"),true) == 0))
		{
			cysafen.UserSet rsUser1 = new cysafen.BaseDataSet(this.GlobalVars).GetUserSet(this.sUserId, false);
			this.StatusLabel_Text = "Timer already running for: " + rsUser1.GetName() + ", " + rs.GetName();
			this.StatusLabel_ForeColor = System.Drawing.Color.Red;
			this.bScanError = true;
			return true;
		}
		else if(bTimerExists && (string.Compare(this.sTaskId, taskSet.GetValue("ProjectTaskID"),true) != 0))
		{
			// When bAddTimer is set the switch check is skipped. Otherwise CheckCanSwitchTasks
			// judges the new and running task ids, and its message is shown when it refuses.
			if(!this.bAddTimer)
			{
				string sMsg2 = "";
				bool bCheckCan = this.CheckCanSwitchTasks(this.sTaskId, taskSet.GetValue("ProjectTaskID"), out sMsg2);
				if(!bCheckCan)
				{
					this.StatusLabel_Text = sMsg2;
					this.StatusLabel_ForeColor = System.Drawing.Color.Red;
					this.bScanError = true;
					return true;
				}
			}
		}

		string sStartMsg;
		// Only the returned message is used: any non-empty text is shown in red and ends the scan
		// before the timer start.
		bool bCanStart = this.GetCanStartTimerErrorMsg(out sStartMsg);
		if (!string.IsNullOrEmpty(sStartMsg))
		{
			this.StatusLabel_Text = sStartMsg;
			this.StatusLabel_ForeColor = System.Drawing.Color.Red;
			return true;
		}
		UpdateProjectTaskPercentCtrl();
		if(bCheckStartTimer)
			CheckCanStartTimer();
		return true;
	}
    
		

	/// <summary>
	/// Matches the scan against project names and codes. An empty id with several code matches is
	/// reported as ambiguous and claimed; an empty id with none returns false. A project that is
	/// active and allows time logging becomes the selection, with a default task chosen. A project
	/// that fails either check is remembered in sLastDeactiveProjectId so a later ACTIVATEJOB scan
	/// can reach it.
	/// </summary>
	private bool CheckSetProject(string sText, bool bCheckStartTimer)
    {
		// Get the projectID of a matching, existing project
		cysafen.ProjectSet rs = new cysafen.ProjectSet(GlobalVars);
		System.Collections.Generic.List<string> nameMatch;
		System.Collections.Generic.List<string> codeMatch;
		// The local sProjectId shadows the field. The field is assigned only once every check has
		// passed, so a rejected project leaves the previous selection in place.
		string sProjectId = rs.QueryByNameOrCode(sText, out nameMatch, out codeMatch);
		
		if(string.IsNullOrEmpty(sProjectId))
		{
			if (codeMatch != null && codeMatch.Count > 0)
			{
				this.InputTextBox_Text = "";
				// Example: with codeMatch holding J100 and J200, the label reads "Multiple
				// matching jobs: J100, J200".
				string sMatches = String.Join(", ", codeMatch.Select(x => x).ToArray());
				this.StatusLabel_Text = "Multiple matching jobs: " + sMatches;
				this.StatusLabel_ForeColor = System.Drawing.Color.Red;
				this.bScanError = true;			
				return true;
			}
			return false;
		}
		string sName = rs.GetValue("Name");
		bool bActive    = Globals.StringToBool(rs.GetValue("Active"));
		bool bCanLogTime = Globals.StringToBool(rs.GetValue("CanLogTime"));

		if (bActive && bCanLogTime)
		{
			this.InputTextBox_Text = "";

			// Is there an active timer for this project?
			string sTimingTaskId = "";
			string sRunningProjectId = "";
			bool bProjTimerExists = false;
			bool bProjTimerDiffers = false;
			cysafen.TaskSet taskSetProj = new cysafen.TaskSet(this.GlobalVars);
			bool bTimerExists = taskSetProj.QueryTimingTask(this.sUserId, ref sTimingTaskId);
			if (bTimerExists)
			{
				sRunningProjectId = taskSetProj.GetValue("ProjectID");
				// The running timer's ProjectID is compared case-insensitively. Only a timer on
				// this same project blocks the scan; a timer on another project lets selection
				// continue.
				bProjTimerExists =  string.Compare(sProjectId, sRunningProjectId, true) == 0; 
				bProjTimerDiffers = !bProjTimerExists;
			}
			if (bTimerExists && bProjTimerExists) 
			{
				cysafen.UserSet rsUser = new cysafen.BaseDataSet(this.GlobalVars).GetUserSet(this.sUserId, false);
				this.StatusLabel_Text = "Timer already running for: " + rsUser.GetName() + ", " + rs.GetName();
				this.StatusLabel_ForeColor = System.Drawing.Color.Red;
				this.bScanError = true;
				return true;
			}
			string sMsg = "";
			if (!rs.CheckCanLogTimeScript(ref sMsg, null))
			{
				this.StatusLabel_Text = sMsg;
				this.InputTextBox_Text = "";
				this.StatusLabel_ForeColor = System.Drawing.Color.Red;
				this.bScanError = true;
				return true;
			}
			this.sProjectId = sProjectId;
			this.sClientId = rs.GetValue("ClientID");
			this.sTaskId = "";
			this.sCategoryId = "";
			// Task, category and subproject are reset so nothing from the earlier selection
			// carries over; SetupDefaultProjectTaskFromName then fills in a task for the new
			// project.
			this.sSubprojectId = "";
			// set up the default task
			SetupDefaultProjectTaskFromName();
			UpdateUIScanValues();
			if(bCheckStartTimer)
				CheckCanStartTimer();
			return true;
		}
		else  // not active or cannot log time
		{

			this.InputTextBox_Text = "";
			this.sLastDeactiveProjectId = sProjectId;
			string sSuffix = "cannot be used. See your Administrator.";
			
			// Inactive is checked first, so a project that is both inactive and unable to log time
			// reports "is not active".
			if (!bActive)
			{
				sSuffix = "is not active. It must be active to log time. See your Administrator.";
			}
			else if (!bCanLogTime)
			{
				sSuffix = "is not ready to log time. See your Administrator.";
			}

			this.StatusLabel_Text = sName + " " + sSuffix;
			this.StatusLabel_ForeColor = System.Drawing.Color.Red;
			this.bScanError = true;
			return true;
		}
	}

    /// <summary>
    /// Searches subprojects twice. The first search, across all projects, only decides whether the
    /// text is a subproject name at all; the second is limited to the selected project. A known
    /// name with no project selected is claimed with a prompt to scan the project first. A name not
    /// found in the selected project, or an inactive one, returns false.
    /// </summary>
    private bool CheckSetSubproject(string sText, bool bCheckStartTimer)
    {
		cysafen.SubprojectSet rs = new cysafen.SubprojectSet(GlobalVars);
		string sId = rs.QueryByNameOrExtendedName(sText, "");
		if(string.IsNullOrEmpty(sId))
			return false;
		if(string.IsNullOrEmpty(sProjectId))
		{
			StatusLabel_Text = "Please scan project name first";
			InputTextBox_Text = "";
			return true;
		}
		
		// Now restrict to just this project
		rs = new cysafen.SubprojectSet(GlobalVars);
		sId = rs.QueryByNameOrExtendedName(sText, sProjectId);
		if(string.IsNullOrEmpty(sId))
			return false;
		string sName = rs.GetValue("Name");
		bool bActive = rs.GetValueAsBool("Active");
		if (!bActive)
			return false;

		// Setting the subproject re-runs default-task setup so the task follows the new
		// subproject.
		this.sSubprojectId = sId;
		SetupDefaultProjectTaskFromName();
		UpdateUIScanValues();
		InputTextBox_Text = "";
		if(bCheckStartTimer)
			 CheckCanStartTimer();
		return true;
	}
    /// <summary>
    /// Accepts an active category by name; an inactive or unknown one returns false. A running
    /// timer of the current user that is already on this category is reported as an error and the
    /// scan is claimed.
    /// </summary>
    private bool CheckSetCategory(string sText, bool bCheckStartTimer)
    {
		cysafen.CategorySet rs = new cysafen.CategorySet(GlobalVars);
		string sId = rs.QueryByName(sText);
		if(sId == null || sId.Length == 0)
			return false;
		string sName = rs.GetValue("Name");
		bool bActive   = Globals.StringToBool(rs.GetValue("Active"));
		if(bActive)
		{
			InputTextBox_Text = "";

			// Is there an active timer for this category?
			string sTimingTaskId = "";
			cysafen.TaskSet taskSetCat = new cysafen.TaskSet(GlobalVars);
			bool bTimerExists = taskSetCat.QueryTimingTask(sUserId, ref sTimingTaskId);
			if(bTimerExists && (string.Compare(sId, taskSetCat.GetValue("CategoryID"),true) == 0))
			{
				cysafen.UserSet rsUser = new cysafen.BaseDataSet(GlobalVars).GetUserSet(sUserId, false);
				StatusLabel_Text = "Timer already running for: " + rsUser.GetName() + ", " + rs.GetName();
				StatusLabel_ForeColor = System.Drawing.Color.Red;
				bScanError = true;
				return true;
			}
			this.sCategoryId = sId;
			UpdateUIScanValues();
			if(bCheckStartTimer) 
				CheckCanStartTimer();
			return true;
		}
		return false;
	}
	/// <summary>
	/// Selects any work order found by name, with no active-state check, and may try to start a
	/// timer; an unknown name returns false.
	/// </summary>
	private bool CheckSetWorkOrder(string sText, bool bCheckStartTimer)
    {
		cysafen.WorkOrderSet rs = new cysafen.WorkOrderSet(GlobalVars);
		string sId = rs.QueryByName(sText);
		if(sId == null || sId.Length == 0)
			return false;
		string sName = rs.GetValue("Name");
		bool bOk = (true);
		if(bOk)
		{
			sWorkOrderId = sId;
			UpdateUIScanValues();
			InputTextBox_Text = "";
			if(bCheckStartTimer) 
				CheckCanStartTimer();
			return true;      
		}
		return false;
	}



	/// <summary>
	/// Splits one scan holding several tagged values into user, task, project and category parts.
	/// Each part is fed through its own handler with timer starts suppressed, and a timer start is
	/// tried at most once at the end. Each part runs from one character after its tag to the start
	/// of the next tag found later in the text, or to the end. Tags are matched case-sensitively,
	/// and only their first occurrence counts.
	/// </summary>
	private bool CheckParseComposite(string sText, bool bCheckStartTimer)
	{
		string sTagUser    = "USERNAME";
		string sTagTask    = "TASK";
		string sTagProject = "PROJECT";
		string sTagCategory = "CATEGORY";

		int nUser    = sText.IndexOf(sTagUser);
		int nEndUser = sText.Length;
		int nTask    = sText.IndexOf(sTagTask);
		int nEndTask = sText.Length;
		int nProj    = sText.IndexOf(sTagProject);
		int nEndProj = sText.Length;
		int nCat     = sText.IndexOf(sTagCategory);
		int nEndCat  = sText.Length;

		// For every tag found, these comparisons set its end to the smallest start of any tag that
		// follows it.
		if(nUser >= 0 && nProj > nUser)
			nEndUser = Math.Min(nEndUser, nProj);
		if(nUser >= 0 && nTask > nUser)
			nEndUser = Math.Min(nEndUser, nTask);
		if(nUser >= 0 && nCat > nUser)
			nEndUser = Math.Min(nEndUser, nCat);

		if(nTask >= 0 && nProj > nTask)
			nEndTask = Math.Min(nEndTask, nProj);
		if(nTask >= 0 && nUser > nTask)
			nEndTask = Math.Min(nEndTask, nUser);
		if(nTask >= 0 && nCat > nTask)
			nEndTask = Math.Min(nEndTask, nCat);

		if(nProj >= 0 && nTask > nProj)
			nEndProj = Math.Min(nEndProj, nTask);
		if(nProj >= 0 && nUser > nProj)
			nEndProj = Math.Min(nEndProj, nUser);
		if(nProj >= 0 && nCat > nProj)
			nEndProj = Math.Min(nEndProj, nCat);

		if(nCat >= 0 && nTask > nCat)
			nEndCat = Math.Min(nEndCat, nTask);
		if(nCat >= 0 && nUser > nCat)
			nEndCat = Math.Min(nEndCat, nUser);
		if(nCat >= 0 && nProj > nCat)
			nEndCat = Math.Min(nEndCat, nProj);


		// Each start moves past its tag, and the Substring calls skip one more character, the
		// separator. Example: "USERNAME:bob TASK:weld" gives nUser 8 and end 13, so Substring(9,
		// 4) is "bob ", trimmed to "bob". nTask becomes 17 with end 22, giving "weld".
		if(nUser  >= 0)   nUser += sTagUser.Length;
		if(nTask  >= 0)   nTask += sTagTask.Length;
		if(nProj  >= 0)   nProj += sTagProject.Length;
		if(nCat   >= 0)   nCat  += sTagCategory.Length;

		string sUser = "";
		string sTask = "";
		string sProj = "";
		string sCat  = "";
		// A tag that ends the text, or has only its separator after it, leaves its part empty.
		if(nUser >= 0 && (nUser + 1) < sText.Length)
			sUser    = sText.Substring(nUser + 1, nEndUser  - nUser - 1);
		if(nTask >= 0 && (nTask + 1) < sText.Length)
			sTask    = sText.Substring(nTask + 1, nEndTask  - nTask - 1);
		if(nProj >= 0 && (nProj + 1) < sText.Length)
			sProj    = sText.Substring(nProj + 1, nEndProj  - nProj - 1);
		if(nCat >= 0  && (nCat  + 1) < sText.Length)
			sCat     = sText.Substring(nCat  + 1, nEndCat   - nCat  - 1);
		sUser = sUser.Trim();
		sTask = sTask.Trim();
		sProj = sProj.Trim();
		sCat  = sCat.Trim();

		// The scan counts as composite when any part is non-empty.
		bool bFound = sUser.Length > 0 || sTask.Length > 0 || sProj.Length > 0 || sCat.Length > 0;
		if(bFound)
		{
			// Every handler is called, even with an empty part. Employee and project go first
			// because CheckSetTask searches within sProjectId and the timer checks use sUserId.
			CheckSetEmployee(sUser, false);
			CheckSetProject(sProj, false);
			CheckSetTask(sTask, false);
			CheckSetCategory(sCat, false);
			if(bCheckStartTimer) 
				CheckCanStartTimer();
		}
		return bFound;
	}

	/// <summary>
	/// Stores free text on the current user's running timer as UserText1, then clears the scan
	/// selection. Returns false for empty or blank text, when no user is selected, or when no timer
	/// is running.
	/// </summary>
	private bool CheckSetTextWhileRunning(string sText)
	{
		if(sText.Length == 0)
			return false;
		if(sUserId.Length == 0)
			return false;
	
		sText = sText.Trim();
		if(sText.Length == 0)
			return false;

		string sTimingTaskId = "";
		cysafen.TaskSet taskSetText = new cysafen.TaskSet(this.GlobalVars);
		bool bTimerExists = taskSetText.QueryTimingTask(sUserId, ref sTimingTaskId);
		if(bTimerExists)
		{
			taskSetText.SetValue("UserText1",sText);
			taskSetText.Update();
			InputTextBox_Text = "";
			this.Clear();
			UpdateUIScanValues();
			return true;
		}
		return false;
    }


    /// <summary>
    /// Creates an expense from a template found by name, first among the current project's
    /// templates and then with no project. When the selected user exists and has a running timer,
    /// the project, subproject, client, category and work order fields are first overwritten from
    /// that timer. The template lookup and the new expense then follow the timed job; the overwrite
    /// happens even when no template matches. A found template without a valid user returns false
    /// after asking for a username.
    /// </summary>
    private bool CheckScanExpenseTemplate(string sText) 
    {
        cysafen.ExpenseTemplateSet rsT = new cysafen.ExpenseTemplateSet(GlobalVars);
        cysafen.UserSet rsUser = new cysafen.UserSet(GlobalVars);
        bool bUser = (rsUser.QueryById(sUserId) > 0);

        if (bUser) {
            string sTimingTaskId = "";
            cysafen.TaskSet taskSetText = new cysafen.TaskSet(this.GlobalVars);
            bool bTimerExists = taskSetText.QueryTimingTask(sUserId, ref sTimingTaskId);
            if (bTimerExists){
                sProjectId = taskSetText.GetValue("ProjectID");
                sSubprojectId = taskSetText.GetValue("SubsystemID");
                sClientId = taskSetText.GetValue("ClientID");
                sCategoryId = taskSetText.GetValue("CategoryID");
                sWorkOrderId = taskSetText.GetValue("WorkOrderID");
            }
            
        }
        string sValue = sText;
        string sId = rsT.QueryByName(sValue, sProjectId);
        if (sId == null || sId.Length == 0){ sId = rsT.QueryByName(sValue, ""); }
        if (sId != null && sId.Length > 0) {
            if (false == bUser) {
                StatusLabel_Text = "Please scan username first";
                InputTextBox_Text = "";
                return false;
            }

            cysafen.ExpenseSet rsE = new cysafen.ExpenseSet(GlobalVars);
            string sEId = rsE.CreateRecord();
            if (sEId != null && sEId.Length > 0) {
                InputTextBox_Text = "";
                // TemplateToRecord fills the record from the template for this project, user and
                // the current time; ClientUID is then overwritten and the record saved.
                rsE.TemplateToRecord(rsT, sProjectId, sUserId, DateTime.Now, 0);
                rsE.SetValue("ClientUID", sClientId);    // Doesn't matter what is in the Template; this is the right Client
                rsE.Update();
                StatusLabel_Text = "New expense from template: " + rsE.GetValue("Description");
                // With no project, the project label is blanked.
                if (0 == sProjectId.Length)
                    this.ProjectLabel_Text = "";

                string sInvId = rsT.GetValue("InventoryID");
                string sBomId = rsT.GetValue("BomID");
                // A template that names an inventory item takes one unit out of stock for each
                // expense created.
                if (sInvId != null && sInvId.Length > 0) {
                    cysafen.InventorySet rsI = new cysafen.InventorySet(GlobalVars);
                    double dqty = -1.0;
                    rsI.AdjustQtyInStock(sInvId, dqty, 2);      // 2 = Job
                }
                return true;
            }
        }
        return false;
    }



	/// <summary>
	/// Strips a leading "ADD-n-" or "SUB-n-" quantity prefix, case-sensitively. Example:
	/// "ADD-5-WIDGET" becomes "WIDGET" with dAdd 5, and "SUB-2-WIDGET" gives dAdd -2. When no dash
	/// follows the number, the four prefix characters are still removed and dAdd is left at 1.0,
	/// but false is returned. Text with neither prefix is unchanged.
	/// </summary>
	private bool FindAddSubQty(ref string sText, ref double dAdd)
	{
		if(sText.IndexOf("ADD-") == 0)
		{
			dAdd = 1.0;
			sText = sText.Remove(0,4);
			// nQ must be above 0, so an empty quantity, as in "ADD--X", does not count.
			int nQ = sText.IndexOf("-");
			if(nQ > 0)
			{
				string sQty = sText;
				sQty = sQty.Remove(nQ, sQty.Length - nQ);
				dAdd = Globals.StringToDouble(sQty);
				sText = sText.Remove(0, nQ + 1);
				return true;
			}
		}
		if(sText.IndexOf("SUB-") == 0)
		{
			dAdd = 1.0;
			sText = sText.Remove(0,4);
			int nQ = sText.IndexOf("-");
			if(nQ > 0)
			{
				string sQty = sText;
				sQty = sQty.Remove(nQ, sQty.Length - nQ);
				dAdd = - Globals.StringToDouble(sQty);
				sText = sText.Remove(0, nQ + 1);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Handles "PROMPT-" or "PROMPT_" followed by an inventory name or SKU, matched after
	/// upper-casing. On exactly one match it records the item in sToolControlId and replaces sText
	/// with the upper-cased name. It also sets dAdd to 0 and queues a quantity prompt that carries
	/// the inventory record, with "1" as its default. No match or several matches set both error
	/// flags and show a red message. Returns true in all three cases, and false with dAdd -1 when
	/// the prefix is absent.
	/// </summary>
	private bool FindPromptAddSubQty(ref string sText, out double dAdd, out bool bPromptError)
	{
		dAdd = -1.0;
		bPromptError = false;

		string sStripped = sText;
		sStripped = sStripped.ToUpper();

		if (sStripped.IndexOf("PROMPT-") == 0 || sStripped.IndexOf("PROMPT_") == 0)
		{
			// Both prefixes are seven characters long, so one Remove serves either.
			sStripped = sStripped.Remove(0, 7);

			cysafen.InventorySet rs = new cysafen.InventorySet(GlobalVars);
			int nRet = rs.QueryByNameOrCode(sStripped);
			if(nRet == 1)
			{
				sToolControlId = rs.GetGUID();
				sText = sStripped;
				
				dAdd = 0;
				InputTextBox_Text = "";
				UpdateUIScanValues();

				cysafen.Prompt x = new cysafen.Prompt();
				x.sTitle = "Deduct from Stock";
				x.sPrompt = "Please enter or scan a quantity";
				x.UserObject1 = rs;
				x.sValue = "1";
				x.sField = "";
				x.bScanValue = false;

				Prompts.Add(x);
				return true;
			}
			if(nRet == 0)
			{
				StatusLabel_Text = "No inventory item with this name or SKU: " + sStripped;
				StatusLabel_ForeColor = System.Drawing.Color.Red;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bPromptError = true;
				bScanError = true;

				return true;
			}
			if(nRet > 1)
			{
				StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sStripped;
				StatusLabel_ForeColor = System.Drawing.Color.Red;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bPromptError = true;
				bScanError = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Resolves a scan to one inventory item and hands it on through ScanInventorySet and
	/// dPromptQty, but does nothing while a BOM is being built or checked. The quantity starts at
	/// -1.0. An ADD-/SUB- prefix changes it to n or -n, and a PROMPT- prefix that queued a quantity
	/// prompt sets it to 0. Several matches are claimed with an error; none returns false.
	/// </summary>
	private bool CheckScanInventoryItem(string sText)
	{
		double dAdd = -1.0;
		string sSearch = sText;
		if(bConstructInventoryBom || bCheckInventoryBom)
			return false;
		FindAddSubQty(ref sSearch, ref dAdd);

		bool bPromptError = false;
		double dPromptAdd;
		if (FindPromptAddSubQty(ref sSearch, out dPromptAdd, out bPromptError))
			dAdd = dPromptAdd;
		// A prompt lookup error has already shown its message, so the scan ends here as claimed.
		if (bPromptError)
			return true;

		cysafen.InventorySet rs = new cysafen.InventorySet(GlobalVars);

		// After a PROMPT- match, sSearch holds the upper-cased name, so the item is looked up a
		// second time here.
		int nRet = rs.QueryByNameOrCode(sSearch);
		string sId = rs.GetGUID();
		if(nRet == 1)
		{
			this.ScanInventorySet = rs;
			this.dPromptQty = dAdd;
			InputTextBox_Text = "";
			return true;
		} 
		else if(nRet > 1)
		{
			StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sSearch;
			StatusLabel_ForeColor = System.Drawing.Color.Red;
			StatusLabel_Visible = true;
			InputTextBox_Text = "";
			bScanError = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Answers the exact commands INV-ADD, INV-SUB and INV-BUILD, in any case, by queuing two
	/// prompts: the item first, which takes a scanned value, then the quantity. Both carry
	/// TAG_INV_ADD_SUB_BUILD and the operation code 1, 2 or 3 for add, subtract or build. Any other
	/// text returns false.
	/// </summary>
	private bool CheckScanPromptInventory(string sText)
	{
		string sTest = sText;
		sTest = sTest.ToUpper();
		string sAdd   = "INV-ADD";
		string sSub   = "INV-SUB";
		string sBuild = "INV-BUILD";
		bool bAdd = (sTest.ToUpper() == sAdd);
		bool bSub = (sTest.ToUpper() == sSub);
		bool bBuild = (sTest.ToUpper() == sBuild);
		if(bAdd || bSub || bBuild)
		{
			InputTextBox_Text = "";
			UpdateUIScanValues();
			int nVal = 0;
			if(bAdd) nVal = 1;
			else if(bSub) nVal = 2;
			else if(bBuild) nVal  = 3;

			cysafen.Prompt x = new cysafen.Prompt();
			x.sTitle = "Inventory";
			x.sPrompt = "Please scan inventory name or SKU";
			x.UserObject1 = TAG_INV_ADD_SUB_BUILD;
			x.UserObject2 = nVal;
			x.sValue = "";
			x.sField = "";
			x.bScanValue = true;

			this.Prompts.Add(x);

			x = new cysafen.Prompt();
			x.sTitle = "Quantity";
			x.sPrompt = "Please scan or enter quantity";
			x.UserObject1 = TAG_INV_ADD_SUB_BUILD;
			x.UserObject2 = nVal;
			x.sValue = "";
			x.sField = "";
			x.bScanValue = false;

			this.Prompts.Add(x);
			return true;
		}  
		return false;
	}

	/// <summary>
	/// Answers the five exact INV-…-LOC commands by queuing prompts tagged TAG_INV_LOC with the
	/// upper-cased command, starting with the item. ADD, SUB and SET then ask for one location and
	/// a quantity, three prompts in all. MOV asks for a source location, a destination location and
	/// a quantity, four in all. DEL asks only for the location to delete, two in all.
	/// </summary>
	private bool CheckScanPromptInventoryLocation(string sText)
	{
		string sTest = sText;
		sTest = sTest.ToUpper();
		string sAdd   = "INV-ADD-LOC";
		string sSub   = "INV-SUB-LOC";
		string sSet   = "INV-SET-LOC";
		string sMov   = "INV-MOV-LOC";
		string sDel   = "INV-DEL-LOC";
		bool bAdd = (sTest.ToUpper() == sAdd);
		bool bSub = (sTest.ToUpper() == sSub);
		bool bSet = (sTest.ToUpper() == sSet);
		bool bMov = (sTest.ToUpper() == sMov);
		bool bDel = (sTest.ToUpper() == sDel);
		if(bAdd || bSub || bSet || bMov || bDel)
		{
			InputTextBox_Text = "";
			UpdateUIScanValues();

			cysafen.Prompt x = new cysafen.Prompt();
			x.sTitle = "Inventory";
			x.sPrompt = "Please scan inventory name or SKU";
			x.UserObject1 = TAG_INV_LOC;
			x.UserObject2 = sTest;
			x.sValue = "";
			x.sField = "";
			x.bScanValue = true;

			this.Prompts.Add(x);

			if(bAdd | bSub | bSet)
			{
				x = new cysafen.Prompt();
				x.sTitle = "Add To Location";
				// The default title "Add To Location" is replaced for SUB and SET.
				if (bSub)
					x.sTitle = "Deduct From Location";
				else if(bSet)
					x.sTitle = "Choose Location";
				x.sPrompt = "Please scan inventory location";
				x.UserObject1 = TAG_INV_LOC;
				x.UserObject2 = sTest;
				x.sValue = "";
				x.sField = "";
				x.bScanValue = false;

				this.Prompts.Add(x);
			}
			else if(bMov)
			{
				x = new cysafen.Prompt();
				x.sTitle = "Move From Location";
				x.sPrompt = "Please scan inventory location";
				x.UserObject1 = TAG_INV_LOC;
				x.UserObject2 = sTest;
				x.sValue = "";
				x.sField = "";
				x.bScanValue = false;

				this.Prompts.Add(x);

				x = new cysafen.Prompt();
				x.sTitle = "Move To Location";
				x.sPrompt = "Please scan inventory location";
				x.UserObject1 = TAG_INV_LOC;
				x.UserObject2 = sTest;
				x.sValue = "";
				x.sField = "";
				x.bScanValue = false;

				this.Prompts.Add(x);
			}
			else if(bDel)
			{
				x = new cysafen.Prompt();
				x.sTitle = "Delete Inventory Location";
				x.sPrompt = "Please scan location to delete";
				x.UserObject1 = TAG_INV_LOC;
				x.UserObject2 = sTest;
				x.sValue = "";
				x.sField = "";
				x.bScanValue = false;

				this.Prompts.Add(x);
				return true;   // no qty prompt
			}
			x = new cysafen.Prompt();
			x.sTitle = "Quantity";
			x.sPrompt = "Please scan or enter quantity";
			x.UserObject1 = TAG_INV_LOC;
			x.UserObject2 = sTest;
			x.sValue = "";
			x.sField = "";
			x.bScanValue = false;

			this.Prompts.Add(x);
			return true;
		}  
		return false;
	}

}
}
