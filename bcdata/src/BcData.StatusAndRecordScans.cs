/*
 * Turns one scanned barcode string into an action against the time-tracking data. Some methods
 * match a command prefix, such as stop or completed, SHIFT TOTAL, TIMELOG-, PRSTATUS-, TKSTATUS-,
 * ACTIVATEJOB/DEACTIVATEJOB, WOSTATUS-/WOBUILT- or RESTARTLASTJOB, and then act on records. Others
 * resolve the text as an employee, task, project, subproject, category or work order. Every method
 * reads and writes the same instance fields: sUserId, sProjectId, sSubprojectId, sTaskId,
 * sCategoryId, sClientId, sWorkOrderId, the timer flags, and the UI-bound InputTextBox_Text,
 * StatusLabel_Text and StatusLabel_ForeColor. A true return means the scan was handled, including
 * when only an error message was shown; false means the text was not this kind of scan and another
 * check may try it. Most commands need an earlier scan (user, project, task or work order) to have
 * filled the matching field, so scan order matters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using cysafen;

namespace bcdata
{
    public partial class BcData
    {
        /// <summary>
        /// Handles the stop, completed and completed100% commands, with an optional user name after
        /// them. It ends the user's running timer once the required scans are collected, or else
        /// marks the current work order completed. It returns false when the text is not one of
        /// these commands or when CollectRequiredScans fails; every other path returns true.
        /// </summary>
        private bool CheckStop(string sText)
        {
            string sStop = "stop";
            string sCompleted = "completed";
            string sCompleted100 = "completed100%";
            string sUsername = "USERNAME";
            string sWorkingText = sText;
            sWorkingText.Trim();

            string sTextNoCase = sText;
            sTextNoCase.Trim();
            sTextNoCase = sTextNoCase.ToLower();

            // The prefix test runs on the lower-cased copy, so "STOP", "Stop" and "stop" all
            // match.
            bool bStop = sTextNoCase.IndexOf(sStop) == 0;
            // The bTaskCompleted and bTaskCompleted100 fields are overwritten on every call,
            // including calls whose text matches nothing. Text starting with "completed100%" also
            // starts with "completed", so both flags become true for it.
            bTaskCompleted = sTextNoCase.IndexOf(sCompleted) == 0;
            bTaskCompleted100 = sTextNoCase.IndexOf(sCompleted100) == 0;
            // A stop match only counts when the whole lower-cased text is exactly "stop". So a
            // stop scan never carries a user name, while the completed forms may.
            if (bStop && sTextNoCase.Length != sStop.Length)
                bStop = false;

            // Everything below runs only when this scan is one of the three commands. Other text
            // falls through to return false with no state changed.
            if (bStop || bTaskCompleted || bTaskCompleted100)
            {
                // Clear any state
                InputTextBox_Text = "";

                // Records a diagnostic text; the false argument is passed on to
                // CollectDiagnosticsText as-is.
                CollectDiagnosticsText("Stop Timer Begin", false);
                // When the bar code is scanned "STOPUSERNAME IsaacNewton" becomes this

                string sUserName = sWorkingText;

                // Remove STOP
                if (bStop)
                    sUserName = sUserName.Remove(0, sStop.Length);
                else if (bTaskCompleted100)
                    sUserName = sUserName.Remove(0, sCompleted100.Length);
                else if (bTaskCompleted)
                    sUserName = sUserName.Remove(0, sCompleted.Length);

                // The prefix is cut from the text in its original case, using the lengths of the
                // lower-case keywords. The completed100% branch is tested before completed, so 13
                // characters are removed for it rather than 9. Example: "completed USERNAME Ann"
                // loses 9 characters, leaving " USERNAME Ann", which trims to "USERNAME Ann".
                sUserName = sUserName.Trim();


                // Remove USERNAME
                int nPos = sUserName.IndexOf(sUsername);
                // The USERNAME keyword is matched case-sensitively and may appear anywhere, not
                // only at the start. Continuing the example, removing its 8 characters at position
                // 0 leaves " Ann", which trims to "Ann".
                if (nPos >= 0)
                {
                    sUserName = sUserName.Remove(nPos, sUsername.Length);
                    sUserName = sUserName.Trim();
                }

                // When a name is present, the scan switches to that user. This happens only if the
                // name resolves and the account is both active and allowed to log in. Otherwise
                // sUserId keeps whatever an earlier scan set.
                if (sUserName.Length > 0)
                {
                    CollectDiagnosticsText("Stop Timer with sUsername", false);
                    // Fill loads the user table before QueryByName runs, and the GetValue calls
                    // below read the row that the query positioned on.
                    cysafen.UserSet userSet = new cysafen.UserSet(this.GlobalVars);

                    userSet.Fill();

                    string sGuid = userSet.QueryByName(sUserName);
                    if (sGuid != null && sGuid.Length > 0)
                    {
                        bool bActive = Globals.StringToBool(userSet.GetValue("Active"));
                        bool bLogin = Globals.StringToBool(userSet.GetValue("Login"));
                        if (bActive && bLogin)
                        {
                            // Clear runs before sUserId is assigned, so the previous scan context
                            // is dropped and the new user id survives.
                            Clear();

                            sUserId = userSet.GetValue("GUID");

                            UpdateUIScanValues();
                        }
                    }
                }

                // Priority: a known user stops their timer; with no user, a known work order is
                // completed; with neither, the user is asked to scan a user name.
                if (this.sUserId.Length > 0)
                {
                    CollectDiagnosticsText("Stop Timer, check if timer is running", false);
                    cysafen.TaskSet taskSet = new cysafen.TaskSet(this.GlobalVars);

                    // IsTimerRunning also writes its status text into the sTimerStatus field
                    // through the ref parameter.
                    bool bIsTimerRunning = taskSet.IsTimerRunning(sUserId, ref this.sTimerStatus, false);
                    if (!bIsTimerRunning)
                    {
                        this.InputTextBox_Text = "";
                        this.StatusLabel_Text = "Timer is not running. Start the timer first.";
                        this.StatusLabel_ForeColor = System.Drawing.Color.Black;
                        // This returns true because the scan was handled: the user only needs to
                        // start a timer first.
                        return true;
                    }

                    CollectDiagnosticsText("Stop Timer, values from running timer", false);
                    // The values from the running timer are loaded before the required scans are
                    // collected, so those checks see the timer's project and task.
                    UpdateValuesFromRunningTimer();

                    CollectDiagnosticsText("Stop Timer, collect required scans start", false);
                    // If the required scans are not complete, false is returned and bStopTimer
                    // stays unset, so the timer is not stopped by this scan.
                    if (!CollectRequiredScans(false))
                        return false;

                    UpdateRequiredScanFields(false);
                    CollectDiagnosticsText("Stop Timer, collect required scans end", false);

                    // This only sets the bStopTimer flag; the stop itself is done by code that
                    // reads it.
                    this.bStopTimer = true;
                }
                else if (sWorkOrderId.Length > 0)
                {
                    WorkOrderSet workOrderSet = new WorkOrderSet(this.GlobalVars);
                    // The work order is completed only when exactly one record matches the id.
                    if (workOrderSet.QueryById(this.sWorkOrderId) == 1)
                    {
                        System.DateTime d = new DateTime();
                        d = System.DateTime.Now;
                        // The timestamp is the local short date plus the long time, so its format
                        // follows the current culture.
                        string sDate = d.ToShortDateString() + " " + d.ToLongTimeString();

                        workOrderSet.SetValue("CompletedDate", sDate);
                        workOrderSet.SetValue("Completed", "1");
                        workOrderSet.SetModified();
                        workOrderSet.Update();
                        return true;
                    }
                }
                else
                {
                    this.StatusLabel_Text = "Please scan username first";
                    this.StatusLabel_ForeColor = System.Drawing.Color.Black;
                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles "SHIFT TOTAL [USERNAME name]". It resolves the optional user the same way
        /// CheckStop does, then asks the UI to show that user's shift total. The prefix match is
        /// case-sensitive and must be at position 0 of the untrimmed text.
        /// </summary>
        private bool CheckShiftTotal(string sText)
        {
            String sShiftTotal = "SHIFT TOTAL";
            String sUsername = "USERNAME";
            String sWorkingText = sText;
            sWorkingText.Trim();
            if (sText.IndexOf(sShiftTotal) == 0)
            {
                // Clear any state
                InputTextBox_Text = "";

                // When the bar code is scanned "SHIFT TOTAL USERNAME IsaacNewton" becomes this

                String sUserName = sWorkingText;

                // Remove SHIFT TOTAL
                sUserName = sUserName.Remove(0, sShiftTotal.Length);
                // Example: "SHIFT TOTAL USERNAME Ann" has its 11-character prefix removed, leaving
                // " USERNAME Ann", which trims to "USERNAME Ann".
                sUserName = sUserName.Trim();


                // Remove USERNAME
                int nPos = sUserName.IndexOf(sUsername);
                if (nPos >= 0)
                {
                    sUserName = sUserName.Remove(nPos, sUsername.Length);
                    sUserName = sUserName.Trim();
                }

                // If the name is empty, unknown, inactive or not allowed to log in, sUserId stays
                // as it was. The shift total is then shown for any user selected earlier.
                if (sUserName.Length > 0)
                {
                    cysafen.UserSet userSet = new cysafen.UserSet(this.GlobalVars);

                    userSet.Fill();

                    string sGuid = userSet.QueryByName(sUserName);
                    if (sGuid != null && sGuid.Length > 0)
                    {
                        bool bActive = Globals.StringToBool(userSet.GetValue("Active"));
                        bool bLogin = Globals.StringToBool(userSet.GetValue("Login"));
                        if (bActive && bLogin)
                        {
                            Clear();

                            sUserId = userSet.GetValue("GUID");

                            UpdateUIScanValues();
                        }
                    }
                }

                // With no user at all, the command is still handled and returns true, but nothing
                // is shown.
                if (sUserId.Length > 0)
                {
                    bShowShiftTotal = true;
                    UpdateUIScanValues();
                }

                return true;
            }
            return false;
        }


        /// <summary>
        /// Creates a finished time log from "TIMELOG-&lt;text&gt;-&lt;hours&gt;". It resolves
        /// &lt;text&gt; as an employee, task, category or project, fills the rest from defaults,
        /// and stores the hours as a duration in seconds. It returns false only when the prefix is
        /// absent or the new record cannot be created.
        /// </summary>
        private bool CheckStatusTimelog(string sText)
        {
            String sTimelog = "TIMELOG-";
            sTimelog = sTimelog.ToLower();
            String sWorkingText = sText;
            String sTextNoCase = sText;
            sTextNoCase = sTextNoCase.ToLower();
            sTextNoCase = sTextNoCase.Trim();
            sWorkingText.Trim();
            if (sTextNoCase.IndexOf(sTimelog) == 0)
            {
                // Clear any state
                InputTextBox_Text = "";

                // When the bar code is scanned "TIMELOG-<text>-0.25" becomes this
                sWorkingText = sWorkingText.Remove(0, sTimelog.Length);
                // Example: "TIMELOG-Widget-0.25" loses the 8-character prefix and becomes
                // "Widget-0.25".
                sWorkingText = sWorkingText.Trim();

                // your bar code is<text>, the hours number
                double dHours = 0;
                // The last dash separates the hours, so the description itself may contain dashes.
                // In the example the dash is at index 6, the hours text is "0.25", and removing 5
                // characters from index 6 leaves "Widget". With no dash, dHours stays 0.
                int nPos = sWorkingText.LastIndexOf('-');
                if (nPos >= 0)
                {
                    String sHoursText = sWorkingText.Substring(nPos + 1);
                    dHours = Globals.StringToDouble(sHoursText);
                    sWorkingText = sWorkingText.Remove(nPos, sHoursText.Length + 1);
                    sWorkingText = sWorkingText.Trim();
                }

                String sDesc = sWorkingText;

                // The description is tried as an employee, then a task, then a category, then a
                // project; the first match sets its field. All are called with false, so none of
                // them starts a timer. Each may still write status or input text while checking.
                if (!this.CheckSetEmployee(sDesc, false))
                {
                    if (!this.CheckSetTask(sDesc, false))
                    {
                        if (!this.CheckSetCategory(sDesc, false))
                        {
                            this.CheckSetProject(sDesc, false);
                        }
                    }
                }

                System.DateTime d = new DateTime();
                d = System.DateTime.Now;

                String sText1 = "Barcode scan";

                cysafen.UserSet userSet = new cysafen.UserSet(this.GlobalVars);
                userSet.Fill();

                // With no user scanned, the time log is attributed to the first admin account.
                if (sUserId == null || sUserId.Length == 0)
                    sUserId = userSet.GetFirstAdmin();

                String sUserName = userSet.FindUserNameByGuid(sUserId);
                String sOrgId = userSet.GetParentId(sUserId);

                // With no category, the default category is used.
                if (sCategoryId == null || sCategoryId.Length == 0)
                {
                    CategorySet categorySet = new CategorySet(this.GlobalVars);
                    sCategoryId = categorySet.QueryDefaultCategoryId();
                }

                cysafen.ProjectSet projectSet = new cysafen.BaseDataSet(GlobalVars).GetProjectSet(sProjectId, false);
                // The description starts as "Barcode scan" and becomes the project name when the
                // project can be loaded.
                if (projectSet != null)
                    sText1 = projectSet.GetName();

                // If there is a task, use it
                if (this.sTaskId.Length > 0)
                {
                    cysafen.ProjectTaskSet taskSet = new cysafen.ProjectTaskSet(GlobalVars);
                    if (taskSet.QueryById(this.sTaskId) == 1)
                    {
                        this.sProjectId = taskSet.GetValue("ProjectID");
                        this.sSubprojectId = taskSet.GetValue("SubsystemID");
                        this.sClientId = taskSet.GetValue("ClientID");
                        this.sCategoryId = taskSet.GetValue("CategoryID");
                        sText1 = taskSet.GetProjectName() + ", " + taskSet.GetName();
                    }
                }

                cysafen.TaskSet timeLogSet = new cysafen.TaskSet(this.GlobalVars);
                // Fill loads the time log table before CreateRecord adds the new row, and the
                // SetValue calls below write into that row.
                timeLogSet.Fill();
                String sNewId = timeLogSet.CreateRecord();
                if (sNewId == null || sNewId.Length == 0)
                {
                    this.sError = "Error: Failed to create time log record!";
                    return false;
                }

                // Hours outside 0–24 are replaced by 0 rather than rejected, so the record is
                // still created.
                if (dHours > 24 || dHours < 0)
                    dHours = 0;

                timeLogSet.SetValue("Username", sUserName);
                timeLogSet.SetValue("UserID", sUserId);
                timeLogSet.SetValue("OrganizationID", sOrgId);
                timeLogSet.SetValue("ProjectID", sProjectId);
                timeLogSet.SetValue("SubsystemID", sSubprojectId);
                timeLogSet.SetValue("ClientID", sClientId);
                timeLogSet.SetValue("ProjectTaskID", sTaskId);
                timeLogSet.SetValue("CategoryID", sCategoryId);
                // UserText1 keeps the scanned description without the prefix and hours; Desc holds
                // the project or task label built above.
                timeLogSet.SetValue("UserText1", sWorkingText);
                timeLogSet.SetValue("Desc", sText1);
                // Duration is stored in whole seconds, truncated toward zero. For example, 0.25 h
                // gives 900 and 1.5 h gives 5400.
                timeLogSet.SetValue("Duration", ((int)(dHours * 3600)).ToString());
                // Cost values are recalculated after Duration is set and before Update saves the
                // row.
                timeLogSet.UpdateCostValues();
                timeLogSet.Update();

                cysafen.ProjectTaskSet projTaskSet = new ProjectTaskSet(this.GlobalVars);
                // After the log is saved, the task's actual work is refreshed from its time logs.
                // This runs with sTaskId even when it is empty.
                projTaskSet.CheckUpdateActualWorkFromTimeLogs(sTaskId);

                this.StatusLabel_Text = "New time log event";
                if (!String.IsNullOrEmpty(sWorkingText))
                    this.StatusLabel_Text += ": " + sWorkingText;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles "PRSTATUS-&lt;status&gt;", which writes the status text, in its original case,
        /// onto the currently selected project and stamps Modified. Any PRSTATUS scan returns true.
        /// If the project id finds no record, nothing changes and no message is shown.
        /// </summary>
        private bool CheckSetProjectStatus(string sText)
        {
            // Set project status '<status label>'
            String s = "PRSTATUS-";
            s = s.ToLower();

            System.DateTime d = new DateTime();
            d = System.DateTime.Now;
            // The Modified timestamp uses the current culture's short date plus long time.
            string sDate = d.ToShortDateString() + " " + d.ToLongTimeString();

            String sWorkingText = sText;
            String sTextNoCase = sText;
            sTextNoCase = sTextNoCase.ToLower();
            sTextNoCase = sTextNoCase.Trim();
            sWorkingText.Trim();

            // The prefix match is case-insensitive, and the status after it keeps the letter case
            // of the scanned text.
            if (sTextNoCase.IndexOf(s) == 0)
            {
                InputTextBox_Text = "";
                sWorkingText = sWorkingText.Remove(0, s.Length);
                sWorkingText = sWorkingText.Trim();

                if (this.sProjectId.Length > 0)
                {
                    cysafen.ProjectSet projectSet = new cysafen.ProjectSet(this.GlobalVars);
                    if (projectSet.QueryById(this.sProjectId) > 0)
                    {
                        projectSet.SetValue("Status", sWorkingText);
                        projectSet.SetValue("Modified", sDate);
                        projectSet.Update();

                        string sMsg = $"Project status set to '{sWorkingText}'";
                        this.StatusLabel_Text = sMsg;
                        InputTextBox_Text = "";
                        return true;
                    }
                }
                else
                {
                    this.StatusLabel_Text = "Please scan project name first";
                    InputTextBox_Text = "";
                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles "TKSTATUS-&lt;status&gt;" for the currently selected task in the same way
        /// CheckSetProjectStatus handles projects. The update needs exactly one matching task
        /// record. Any TKSTATUS scan returns true, whether or not the update happened.
        /// </summary>
        private bool CheckSetTaskStatus(string sText)
        {
            // Set task status '<status label>'
            String s = "TKSTATUS-";
            s = s.ToLower();

            System.DateTime d = new DateTime();
            d = System.DateTime.Now;
            string sDate = d.ToShortDateString() + " " + d.ToLongTimeString();

            String sWorkingText = sText;
            String sTextNoCase = sText;
            sTextNoCase = sTextNoCase.ToLower();
            sTextNoCase = sTextNoCase.Trim();
            sWorkingText.Trim();

            if (sTextNoCase.IndexOf(s) == 0)
            {
                InputTextBox_Text = "";
                sWorkingText = sWorkingText.Remove(0, s.Length);
                sWorkingText = sWorkingText.Trim();

                if (!string.IsNullOrEmpty(this.sTaskId))
                {
                    cysafen.ProjectTaskSet projectTaskSet = new cysafen.ProjectTaskSet(this.GlobalVars);
                    int nRecs = projectTaskSet.QueryById(this.sTaskId);
                    // If no record or more than one record matches, nothing is written and the
                    // status label is left unchanged.
                    if (nRecs == 1)
                    {
                        projectTaskSet.SetValue("Status", sWorkingText);
                        projectTaskSet.SetValue("Modified", sDate);
                        projectTaskSet.Update();

                        string sMsg = $"Project status set to '{sWorkingText}'";
                        this.StatusLabel_Text = sMsg;
                        InputTextBox_Text = "";
                        return true;
                    }
                }
                else
                {
                    this.StatusLabel_Text = "Please scan task name first";
                    InputTextBox_Text = "";
                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles ACTIVATEJOB and DEACTIVATEJOB, setting the Active flag of the current project.
        /// If none is loaded, it uses the project most recently rejected as inactive.
        /// </summary>
        private bool CheckSetProjectActive(string sText)
        {
            String sDeactivateJob = "DEACTIVATEJOB";
            String sActivateJob = "ACTIVATEJOB";
            sDeactivateJob = sDeactivateJob.ToLower();
            sActivateJob = sActivateJob.ToLower();

            String sWorkingText = sText;
            String sTextNoCase = sText;
            sTextNoCase = sTextNoCase.ToLower();
            sTextNoCase = sTextNoCase.Trim();
            sWorkingText.Trim();

            if (sTextNoCase.IndexOf(sDeactivateJob) == 0 || sTextNoCase.IndexOf(sActivateJob) == 0)
            {
                InputTextBox_Text = "";

                // "deactivatejob" does not start with "activatejob", so this test tells the two
                // commands apart.
                bool bActive = (sTextNoCase.IndexOf(sActivateJob) == 0);

                // sLastDeactiveProjectId is set by CheckSetProject when a scanned project could
                // not be used. This lets a project that was just refused be activated without a
                // successful project scan first.
                if (!String.IsNullOrEmpty(this.sProjectId) || !String.IsNullOrEmpty(this.sLastDeactiveProjectId))
                {
                    cysafen.ProjectSet projectSet = new cysafen.ProjectSet(this.GlobalVars);
                    // The current project is tried first. The fallback id is queried only when the
                    // first query returns no record.
                    if (projectSet.QueryById(this.sProjectId) > 0 || projectSet.QueryById(this.sLastDeactiveProjectId) > 0)
                    {
                        projectSet.SetActive(bActive);
                        projectSet.Update();

                        string sMsg = projectSet.GetName();
                        sMsg += " ";
                        sMsg += bActive ? "activated" : "deactivated";

                        this.StatusLabel_Text = sMsg;
                        InputTextBox_Text = "";
                        return true;
                    }
                }
                else
                {
                    this.StatusLabel_Text = "Please scan project name first";
                    InputTextBox_Text = "";
                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles "WOSTATUS-&lt;status&gt;", which sets the status text, and "WOBUILT-", which
        /// adds one to the built quantity, on the currently selected work order. Both stamp
        /// Modified. Any matching scan returns true.
        /// </summary>
        private bool CheckSetWorkOrderStatus(string sText)
        {
            String sWorkOrderStatus = "WOSTATUS-";
            String sWorkOrderBuilt = "WOBUILT-";
            sWorkOrderStatus = sWorkOrderStatus.ToLower();
            sWorkOrderBuilt = sWorkOrderBuilt.ToLower();

            System.DateTime d = new DateTime();
            d = System.DateTime.Now;
            string sDate = d.ToShortDateString() + " " + d.ToLongTimeString();

            String sWorkingText = sText;
            String sTextNoCase = sText;
            sTextNoCase = sTextNoCase.ToLower();
            sTextNoCase = sTextNoCase.Trim();
            sWorkingText.Trim();

            bool bWorkOrderStatus = sTextNoCase.IndexOf(sWorkOrderStatus) == 0;
            bool bWorkOrderBuilt = sTextNoCase.IndexOf(sWorkOrderBuilt) == 0;
            if (bWorkOrderStatus || bWorkOrderBuilt)
            {
                InputTextBox_Text = "";

                if (bWorkOrderStatus)
                    sWorkingText = sWorkingText.Remove(0, sWorkOrderStatus.Length);

                if (bWorkOrderBuilt)
                    sWorkingText = sWorkingText.Remove(0, sWorkOrderBuilt.Length);
                // For WOBUILT- the text after the prefix is only the fallback message, and the
                // branch below replaces it.
                sWorkingText = sWorkingText.Trim();


                if (this.sWorkOrderId.Length > 0)
                {
                    cysafen.WorkOrderSet workOrderSet = new cysafen.WorkOrderSet(this.GlobalVars);
                    if (workOrderSet.QueryById(this.sWorkOrderId) > 0)
                    {
                        string sMsg = sWorkingText;

                        if (bWorkOrderStatus)
                        {
                            sMsg = $"Work order status set to '{sWorkingText}'";
                            workOrderSet.SetValue("Status", sWorkingText);
                        }
                        else if (bWorkOrderBuilt)
                        {
                            // Each WOBUILT scan adds exactly one. Example: QtyBuilt 4 and
                            // QtyToBuild 10 become 5, shown as "Quantity built: 5 of 10". The
                            // count is not limited to QtyToBuild.
                            int nBuilt = Globals.StringToLong(workOrderSet.GetValue("QtyBuilt"));
                            int nToBuild = Globals.StringToLong(workOrderSet.GetValue("QtyToBuild"));

                            ++nBuilt;

                            workOrderSet.SetValue("QtyBuilt", nBuilt.ToString());

                            sMsg = $"Quantity built: {nBuilt} of {nToBuild}";
                        }

                        workOrderSet.SetValue("Modified", sDate);
                        workOrderSet.Update();

                        this.StatusLabel_Text = sMsg;
                        InputTextBox_Text = "";
                        return true;
                    }
                }
                else
                {
                    this.StatusLabel_Text = "Please scan work order first";
                    InputTextBox_Text = "";
                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles RESTARTLASTJOB, which starts a new timer copied from the user's most recent time
        /// log, but only if no timer is already running for them.
        /// </summary>
        private bool CheckRestartLastTimelog(string sText)
        {
            String sRestartLastTimelog = "RESTARTLASTJOB";
            sRestartLastTimelog = sRestartLastTimelog.ToLower();

            System.DateTime d = new DateTime();
            d = System.DateTime.Now;
            string sDate = d.ToShortDateString() + " " + d.ToLongTimeString();

            String sWorkingText = sText;
            String sTextNoCase = sText;
            sTextNoCase = sTextNoCase.ToLower();
            sTextNoCase = sTextNoCase.Trim();
            sWorkingText.Trim();

            if (sTextNoCase.IndexOf(sRestartLastTimelog) == 0)
            {
                this.InputTextBox_Text = "";
                sWorkingText = sWorkingText.Remove(0, sRestartLastTimelog.Length);
                sWorkingText = sWorkingText.Trim();

                if (this.sUserId.Length > 0)
                {
                    String sTimeLogId = "";
                    TaskSet taskSet = new TaskSet(GlobalVars);
                    // Get timelog within the last 8 days
                    if (taskSet.QueryRecentRecord(this.sUserId, 8*24*3600, ref sTimeLogId) && !String.IsNullOrEmpty(sTimeLogId))
                    {
                        TaskSet recentTask = new TaskSet(GlobalVars);
                        recentTask.QueryById(sTimeLogId);

                        // IsTimerRunning refreshes sTimerStatus. When a timer is already running,
                        // no copy is made, but bTimerStarted is still set and the UI refreshed
                        // below.
                        bool bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(this.sUserId, ref this.sTimerStatus, false);
                        if (!bTimerRunning)
                            new TaskSet(GlobalVars).StartTimerByCopy(recentTask);

                        this.bTimerStarted = true;
                        UpdateUIScanValues();
                    }
                }
                else
                {
                    this.StatusLabel_Text = "Please scan username first";
                    this.InputTextBox_Text = "";
                    return true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves the text as a user name and makes that user the current scanner. It returns
        /// true when the scan was handled. It returns false when the name is unknown, or when the
        /// account is inactive or cannot log in, so a caller can try another interpretation.
        /// </summary>
        private bool CheckSetEmployee(string sText, bool bCheckStartTimer)
        {
            cysafen.UserSet userSet = new cysafen.BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            if (userSet == null)
                return false;

            // The name is first looked up in the global user set, and the full record is then
            // loaded by GUID for the flag checks below.
            string sGuid = userSet.FindUserGuidByName(sText, false);
            if (String.IsNullOrEmpty(sGuid))
                return false;

            cysafen.UserSet set = new cysafen.UserSet(GlobalVars);
            if (set.QueryById(sGuid) == 0)
                return false;

            bool bActive = Globals.StringToBool(set.GetValue("Active"));
            bool bLogin = Globals.StringToBool(set.GetValue("Login"));
            bool bIsGroup = Globals.StringToBool(set.GetValue("Workgroup"));
            int nResourceType = Globals.StringToLong(set.GetValue("ResourceType"));
            // The sUserName field is set before the active and login checks, so it also holds the
            // name of a rejected user.
            sUserName = set.GetValue("User");
            if (bActive && bLogin)
            {
                this.InputTextBox_Text = "";

                // A non-zero ResourceType is rejected as a non-employee. The scan is still handled
                // (true), but sUserId is left unchanged.
                if (nResourceType != 0)
                {
                    this.StatusLabel_Text = "Only employees may be scanned, not machines or workstations";
                    this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                    this.EmployeeLabel_Text = sText;
                    return true;
                }

                // If timer is running for this user then show the running task
                String sTimerRunningTaskId = "";
                cysafen.TaskSet task = new cysafen.TaskSet(GlobalVars);
                // If the user already has a running timer, and that timing record belongs to them
                // (case-insensitive GUID compare), the scan context is loaded from that timer. No
                // fields are cleared and no timer is started.
                if (task.QueryTimingTask(sGuid, ref sTimerRunningTaskId) && String.Compare(sGuid, task.GetValue("UserID"), true) == 0)
                {
                    sUserId = sGuid;
                    UpdateValuesFromRunningTimer();
                    UpdateUIScanValues();
                    return true;
                }

                // Switching employees, clear any remaining values. Lets us use same project and category for different
                // employees in a row.
                cysafen.UserSet defaultEmployee = new cysafen.BaseDataSet(GlobalVars).GetUserSet(sDefaultUserId, false);
                // The scan context is cleared only when switching from a different user and no
                // default employee set is found. When one is found, the previous project and
                // category carry over to the next employee.
                if (sGuid != sUserId && sUserId.Length > 0 && defaultEmployee == null)
                {
                    Clear();
                }

                sUserId = sGuid;
                // nScanSequence restarts at 1 for each accepted employee scan.
                this.nScanSequence = 1;

                UpdateUIScanValues();

                // The result is stored in the bTimerRunning field and sTimerStatus is refreshed. A
                // start is attempted only when the caller asked for it.
                bTimerRunning = new cysafen.TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sTimerStatus, false);
                if (bCheckStartTimer && !bTimerRunning)
                    CheckCanStartTimer();

                return true;
            }
            else if (!bActive || !bLogin)
            {
                string sMsg = $"User '{sUserName}' is not active or cannot log in";
                this.EmployeeLabel_Text = sMsg;
                this.InputTextBox_Text = "";
                return false;
            }

            return false;
        }

        /// <summary>
        /// Resolves the text as a task, scoped to the current project and, if set, the subproject.
        /// It validates the match against ambiguity, the log-time script and running-timer rules
        /// before optionally starting a timer. It returns false only when no task matches; every
        /// rejection returns true with a red status and, except for the start-timer error,
        /// bScanError set.
        /// </summary>
        private bool CheckSetTask(string sText, bool bCheckStartTimer)
        {
            cysafen.ProjectTaskSet projectTaskSet = new cysafen.ProjectTaskSet(GlobalVars);
            // The search is first scoped to project and subproject. When that finds nothing, it is
            // retried with the project alone, so a task outside the selected subproject can still
            // be found.
            int nTaskCount = projectTaskSet.QueryByNameOrId(sText, sProjectId, sSubprojectId);
            if (nTaskCount == 0)
                nTaskCount = projectTaskSet.QueryByNameOrId(sText, sProjectId, "");

            if (nTaskCount == 0)
                return false;

            // Several tasks with the same name and no selected project cannot be told apart, so a
            // project scan is requested.
            if (nTaskCount > 1 && String.IsNullOrEmpty(sProjectId))
            {
                this.StatusLabel_Text = "Please scan project name first";
                this.InputTextBox_Text = "";
                this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                bScanError = true;
                return true;
            }

            if (nTaskCount > 1 && !String.IsNullOrEmpty(sProjectId))
            {
                cysafen.UserSet userSet = new cysafen.BaseDataSet(GlobalVars).GetGlobalUserSet(false);
                // Inside a known project, duplicate task names are allowed only when the global
                // user set has the multiple-task scan feature. Otherwise the scan is refused.
                bool bScanMultipleTasksFeature = (userSet != null && userSet.HasFeature(cysafen.Globals.UF_SCAN_MULTIPLE_TASKS, true));

                // If the feature is on for the user then multiples are allowed. If its off then there is an error
                if (!bScanMultipleTasksFeature)
                {
                    cysafen.ProjectSet projectInTask = new cysafen.BaseDataSet(GlobalVars).GetProjectSet(sProjectId, false);
                    this.StatusLabel_Text = $"Multiple tasks in: {projectInTask.GetName()} named '{sText}'";
                    this.InputTextBox_Text = "";
                    this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                    bScanError = true;
                    return true;
                }
            }

            string sError = "";

            if (!projectTaskSet.CheckCanLogTimeScript(out sError))
            {
                this.StatusLabel_Text = sError;
                // Literal backslash-r-backslash-n sequences in the script message are turned into
                // real line breaks for display.
                this.StatusLabel_Text = this.StatusLabel_Text.Replace(@"\r\n", "\r\n");
                this.InputTextBox_Text = "";
                this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                bScanError = true;
                return true;
            }

            // sTaskId and the UI are updated before the timer checks below. A scan rejected by
            // those checks therefore still leaves the task selected.
            sTaskId = projectTaskSet.GetValue("GUID");
            string sTaskName = projectTaskSet.GetValue("Name");
            UpdateUIScanValues();

            this.InputTextBox_Text = "";

            // If timer is already running for this task, generate an error and don't start or switch tasks.
            string sTimeLogRunningTaskId = "";
            cysafen.TaskSet taskSet = new cysafen.TaskSet(GlobalVars);
            bool bIsTimerRunning = taskSet.QueryTimingTask(sUserId, ref sTimeLogRunningTaskId);
            // Scanning the task whose timer is already running is an error. The exception is the
            // split mode, where bAddTimerSplit allows a second entry for the same task.
            if (!bAddTimerSplit && bIsTimerRunning && String.Compare(sTaskId, taskSet.GetValue("ProjectTaskID"), true) == 0)
            {
                cysafen.UserSet user = new cysafen.BaseDataSet(GlobalVars).GetUserSet(this.sUserId, false);
                this.StatusLabel_Text = $"Timer already running for: {user.GetName()}, {projectTaskSet.GetName()}";
                this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                bScanError = true;
                return true;
            }

            // A running timer on a different task is a switch. Outside the add modes,
            // CheckCanSwitchTasks must allow it, and its message is shown otherwise.
            if (bIsTimerRunning && String.Compare(sTaskId, taskSet.GetValue("ProjectTaskID"), true) != 0)
            {
                if (!bAddTimer && !bAddTimerSplit)
                {
                    string sErrorString1;
                    bool bCanSwitch = CheckCanSwitchTasks(this.sTaskId, taskSet.GetValue("ProjectTaskID"), out sErrorString1);
                    if (!bCanSwitch)
                    {
                        this.StatusLabel_Text = sErrorString1;
                        this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                        bScanError = true;
                        return true;
                    }
                }
            }

            // The decision rests on whether an error message was returned, not on the boolean
            // result.
            bool bCanStart = GetCanStartTimerErrorMsg(out string sErrorString);
            if (!string.IsNullOrEmpty(sErrorString))
            {
                this.StatusLabel_Text = $"{sErrorString}";
                this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                return true;
            }

            UpdateProjectTaskPercentCtrl();

            if (bCheckStartTimer)
                CheckCanStartTimer();

            return true;
        }

        /// <summary>
        /// Resolves the text as a project name or code. It rejects ambiguous, inactive,
        /// not-loggable or already-timed projects, then selects the project and resets the task,
        /// category and subproject. It returns false only when nothing matches.
        /// </summary>
        private bool CheckSetProject(string sText, bool bCheckStartTimer)
        {
            cysafen.ProjectSet projectSet = new cysafen.ProjectSet(GlobalVars);
            List<string> matchingNames;
            List<string> matchingProjects;
            string sWorkingProjectId = projectSet.QueryByNameOrCode(sText, out matchingNames, out matchingProjects);
            if (String.IsNullOrEmpty(sWorkingProjectId))
            {
                // An empty id with a list of matches means the text was ambiguous. The matching
                // project names are listed, and the scan counts as handled.
                if (matchingProjects != null && matchingProjects.Count > 0)
                {
                    this.InputTextBox_Text = "";
                    string sProjectNames = String.Join(", ", matchingProjects.Select(x => x).ToArray());
                    this.StatusLabel_Text = $"Multiple matching jobs: {sProjectNames}";
                    this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                    bScanError = true;
                    return true;
                }
                return false;
            }

            string sProjectName = projectSet.GetValue("Name");
            bool bActive = Globals.StringToBool(projectSet.GetValue("Active"));
            bool bCanLogTime = Globals.StringToBool(projectSet.GetValue("CanLogTime"));

            if (bActive && bCanLogTime)
            {
                this.InputTextBox_Text = "";

                string sTimerRunningTaskId = "";

                string sTimerRunningProjectId = "";
                bool bProjectsEqual = false;
                bool bProjectsNotEqual = false;

                cysafen.TaskSet taskSet = new cysafen.TaskSet(GlobalVars);
                bool bIsTimerRunning = taskSet.QueryTimingTask(sUserId, ref sTimerRunningTaskId);
                if (bIsTimerRunning)
                {
                    sTimerRunningProjectId = taskSet.GetValue("ProjectID");
                    bProjectsEqual = (String.Compare(sWorkingProjectId, sTimerRunningProjectId, true) == 0);
                    bProjectsNotEqual = !bProjectsEqual;
                }

                // Re-scanning the project that is already being timed is refused, unless one of
                // the add modes allows another entry.
                if (!bAddTimer && !bAddTimerSplit && bIsTimerRunning && bProjectsEqual)
                {
                    cysafen.UserSet user = new cysafen.BaseDataSet(GlobalVars).GetUserSet(this.sUserId, false);
                    this.StatusLabel_Text = $"Timer already running for: {user.GetName()}, {projectSet.GetName()}";
                    this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                    bScanError = true;
                    return true;
                }

                // Next check 'log time' script to see if we can log time.
                string sError = "";
                if (!projectSet.CheckCanLogTimeScript(out sError, null))
                {
                    this.StatusLabel_Text = sError;
                    this.InputTextBox_Text = "";
                    this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                    bScanError = true;
                    return true;
                }

                // Selecting a project clears the previous task, category and subproject, so values
                // from another project cannot be left behind. SetupDefaultProjectTaskFromName may
                // then fill a default task.
                this.sProjectId = sWorkingProjectId;
                this.sClientId = projectSet.GetValue("ClientID");
                this.sTaskId = "";
                this.sCategoryId = "";
                this.sSubprojectId = "";
                SetupDefaultProjectTaskFromName();

                UpdateUIScanValues();

                if (bCheckStartTimer)
                    CheckCanStartTimer();

                return true;
            }
            else
            {
                this.InputTextBox_Text = "";
                // The refused project id is remembered so that a following ACTIVATEJOB scan can
                // act on it.
                sLastDeactiveProjectId = sWorkingProjectId;

                string sMsg = "cannot be used. See your Administrator.";
                // The inactive message takes precedence when both flags are false. The generic
                // text remains only as the starting value.
                if (!bActive)
                    sMsg = "is not active. It must be active to log time. See your Administrator.";
                else if (!bCanLogTime)
                    sMsg = "is not ready to log time. See your Administrator.";

                this.StatusLabel_Text = $"{sProjectName} {sMsg}";
                this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                bScanError = true;
                return true;
            }
        }

        /// <summary>
        /// Resolves the text as a subproject of the currently selected project. The text is first
        /// matched across all projects, so a real subproject name can be answered with a request to
        /// scan a project first instead of being passed on.
        /// </summary>
        private bool CheckSetSubproject(string sText, bool bCheckStartTimer)
        {
            cysafen.SubprojectSet subprojectSet = new cysafen.SubprojectSet(GlobalVars);
            string sProject = subprojectSet.QueryByNameOrExtendedName(sText, "");
            if (String.IsNullOrEmpty(sProject))
                return false;

            if (String.IsNullOrEmpty(this.sProjectId))
            {
                this.StatusLabel_Text = "Please scan project name first";
                this.InputTextBox_Text = "";
                return true;
            }

            subprojectSet = new cysafen.SubprojectSet(GlobalVars);
            // The second query is limited to sProjectId. A name that exists only under other
            // projects returns false here.
            sProject = subprojectSet.QueryByNameOrExtendedName(sText, sProjectId);
            if (String.IsNullOrEmpty(sProject))
                return false;

            string sSubprojectName = subprojectSet.GetValue("Name");
            bool bActive = subprojectSet.GetValueAsBool("Active");
            // An inactive subproject returns false and is not reported, so the text may still be
            // tried as something else.
            if (!bActive)
                return false;

            this.sSubprojectId = sProject;

            // A new subproject can change the default task, so SetupDefaultProjectTaskFromName
            // runs before the UI refresh.
            SetupDefaultProjectTaskFromName();

            UpdateUIScanValues();

            this.InputTextBox_Text = "";

            // The duplicate-timer check applies only when a start was requested, no add mode is on
            // and a task is selected. Both the subproject and the task must equal the running
            // timer's values to count as the same work.
            if (bCheckStartTimer && !bAddTimer && !bAddTimerSplit && !String.IsNullOrEmpty(sTaskId))
            {
                // If timer is already running for this task, generate an error and don't start or switch tasks
                String sTimeLogTask = "";
                cysafen.TaskSet taskSet = new cysafen.TaskSet(GlobalVars);
                bool bTimerAlreadyRunning = taskSet.QueryTimingTask(sUserId, ref sTimeLogTask);
                if (bTimerAlreadyRunning && String.Compare(sSubprojectId, taskSet.GetValue("SubsystemID"), true) == 0 &&
                    String.Compare(sTaskId, taskSet.GetValue("ProjectTaskID"), true) == 0)
                {
                    cysafen.UserSet user = new cysafen.BaseDataSet(GlobalVars).GetUserSet(sUserId, false);
                    this.StatusLabel_Text = $"Timer already running for: {user.GetName()}, {sSubprojectName}";
                    this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                    bScanError = true;
                    return true;
                }
            }

            if (bCheckStartTimer)
                CheckCanStartTimer();

            return true;
        }

        /// <summary>
        /// Resolves the text as an active category and selects it. It refuses when the user's
        /// running timer already has that category, unless split mode is on. Inactive or unknown
        /// categories return false.
        /// </summary>
        private bool CheckSetCategory(string sText, bool bCheckStartTimer)
        {
            cysafen.CategorySet categorySet = new cysafen.CategorySet(GlobalVars);

            // This local sCategoryId hides the field of the same name until the assignment to
            // this.sCategoryId below.
            string sCategoryId = categorySet.QueryByName(sText);
            if (sCategoryId == null || sCategoryId.Length == 0)
                return false;

            string sName = categorySet.GetValue("Name");
            bool bActive = Globals.StringToBool(categorySet.GetValue("Active"));
            if (bActive)
            {
                this.InputTextBox_Text = "";

                string sTimeLogTask = "";
                cysafen.TaskSet taskSet = new cysafen.TaskSet(GlobalVars);
                bool bIsTimerRunning = taskSet.QueryTimingTask(sUserId, ref sTimeLogTask);

                // If timer is already running for this category, generate an error and don't start or switch tasks
                if (!bAddTimerSplit && bIsTimerRunning && String.Compare(sCategoryId, taskSet.GetValue("CategoryID"), true) == 0)
                {
                    cysafen.UserSet user = new cysafen.BaseDataSet(GlobalVars).GetUserSet(sUserId, false);
                    this.StatusLabel_Text = $"Timer already running for: {user.GetName()}, {categorySet.GetName()}";
                    this.StatusLabel_ForeColor = System.Drawing.Color.Red;
                    bScanError = true;
                    return true;
                }

                this.sCategoryId = sCategoryId;

                UpdateUIScanValues();

                if (bCheckStartTimer)
                    CheckCanStartTimer();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves the text as a work order name and selects it. This local sWorkOrderId hides the
        /// field until it is assigned to this.sWorkOrderId.
        /// </summary>
        private bool CheckSetWorkOrder(string sText, bool bCheckStartTimer)
        {
            cysafen.WorkOrderSet workOrderSet = new cysafen.WorkOrderSet(GlobalVars);

            string sWorkOrderId = workOrderSet.QueryByName(sText);
            if (sWorkOrderId == null || sWorkOrderId.Length == 0)
                return false;

            string sName = workOrderSet.GetValue("Name");
            // bActive is fixed to true, so every work order the query finds is accepted.
            bool bActive = true;
            if (bActive)
            {
                this.sWorkOrderId = sWorkOrderId;

                UpdateUIScanValues();
                this.InputTextBox_Text = "";

                if (bCheckStartTimer)
                    CheckCanStartTimer();

                return true;
            }

            return false;
        }
    }
}
