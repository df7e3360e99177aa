/*
 * Recognizes command scans and acts on them: resetting the scan state, stopping a timer or
 * completing a work order, showing a shift total, writing a time log entry, or setting a project's
 * status. Clear empties every per-scan field that the handlers fill and then refreshes the UI.
 * Each Check method takes the raw scan text and returns false when the text does not start with
 * its label. Otherwise it returns true, except where record creation or required-scan collection
 * fails. The handlers share the instance's ID fields, so a user, project, task or work order set
 * by an earlier scan decides what a later command acts on.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Data;

using cysafen;

namespace bcdata
{
    /// <summary>
    /// Summary description for BcData.
    /// </summary>
    /// 

    public partial class BcData
    {
        //******************************************************************
        public void Clear()
        //******************************************************************
        {
            // IDs and names are reset to empty strings, not null, because the handlers below test
            // them with .Length and would throw on null.
            sTimelogId = "";
            sProjectId = "";
            sSubprojectId = "";
            sClientId = "";
            sCategoryId = "";
            sTaskId = "";
            sUserId = "";
            sWorkOrderId = "";
            sToolId = "";
            sProjectName = "";
            sSubprojectName = "";
            sClientName = "";
            sCategoryName = "";
            sTaskName = "";
            sUserName = "";
            sWorkOrderName = "";
            sToolName = "";
            // Only these flags are reset here; fields such as bTaskCompleted, bStopTimer and the
            // inventory BOM mode flags keep their values across Clear.
            bCheckOut = false;
            bCheckIn = false;
            bShowShiftTotal = false;
            TaskPercCtrl_Visible = false;
            TaskCompletionLabel_Visible = false;
            // New lists are assigned rather than clearing the old ones, so any other reference to
            // the previous lists keeps its items.
            Prompts = new ArrayList();
            Errors = new ArrayList();
            ShellExecutePaths = new ArrayList();
            FilePreviewPaths = new ArrayList();
            PlaySoundPaths = new ArrayList();
            NewPropertyValues = new System.Collections.Generic.List<RecordsetPropertyValue>();
            bUnrecognizedScan = false;
            sUnrecognizedScan = "";
            bAddTimer = false;
            bEndTimer = false;
            nScanSequence = 1;
            // Runs last so the UI refresh sees every field already reset.
            UpdateUIScanValues();
        }

        //******************************************************************
        private bool CheckClear(string sText)
        //******************************************************************
        {
            // The text is upper-cased but not trimmed, so "cancel" matches while "clear " with a
            // trailing space does not.
            string sLabel = sText;
            sLabel = sLabel.ToUpper();
            if (sLabel == "CLEAR" || sLabel == "CANCEL")
            {
                InputTextBox_Text = "";
                // The input box is emptied first and Clear then resets all per-scan state.
                Clear();
                UpdateUIScanValues();
                return true;
            }
            return false;
        }

        //******************************************************************
        private bool CheckStop(string sText)
        //******************************************************************
        {
            // The labels are compared against a lower-cased copy of the scan, so matching ignores
            // case, while the USERNAME marker below is searched in the original text and is
            // case-sensitive.
            string sLabel = "stop";
            string sLabelCompleted = "completed";
            string sLabelCompletedTask = "completed100%";
            string sUsername = "USERNAME";

            string sScan = sText;
            sScan.Trim();
            string sScanCopy = sText;
            sScanCopy.Trim();
            sScanCopy = sScanCopy.ToLower();
            // All three labels must sit at position 0. Because "completed100%" also starts with
            // "completed", a 100% scan sets both completion flags.
            bool bStop = sScanCopy.IndexOf(sLabel) == 0;
            // These are fields and are assigned on every call, so after a non-matching scan they
            // read false.
            bTaskCompleted = sScanCopy.IndexOf(sLabelCompleted) == 0;
            bTaskCompleted100 = sScanCopy.IndexOf(sLabelCompletedTask) == 0;
            // "stop" must be the whole scan: "stop ab" or "stopwatch" is not a stop. For a plain
            // stop, removing the label therefore leaves an empty string, and only completion scans
            // reach the user lookup below.
            if (bStop && sScanCopy.Length != sLabel.Length) bStop = false;
            if (bStop || bTaskCompleted || bTaskCompleted100)
            {
                InputTextBox_Text = "";
                CollectDiagnosticsText("Stop Timer Begin", false);

                string sTemp = sScan;
                // The 100% flag is tested before the plain completion flag so the longer label is
                // removed. Example: "Completed100% USERNAME ab" loses its 13-character label,
                // leaving " USERNAME ab". That is trimmed, the marker is removed, and "ab"
                // remains.
                if (bStop) sTemp = sTemp.Remove(0, sLabel.Length);
                else if (bTaskCompleted100) sTemp = sTemp.Remove(0, sLabelCompletedTask.Length);
                else if (bTaskCompleted) sTemp = sTemp.Remove(0, sLabelCompleted.Length);
                sTemp = sTemp.Trim();
                int nStart = sTemp.IndexOf(sUsername);
                if (nStart >= 0)
                {
                    sTemp = sTemp.Remove(nStart, sUsername.Length);
                    sTemp = sTemp.Trim();
                }

                // Whatever text is left after the label and marker is treated as a user name.
                if (sTemp.Length > 0)
                {
                    CollectDiagnosticsText("Stop Timer with sUsername", false);
                    // The user list is filled and searched by name. Only an active user with login
                    // enabled replaces the current state.
                    UserSet Set = new UserSet(GlobalVars);
                    Set.Fill();
                    string sUserId2 = Set.QueryByName(sTemp);
                    if (sUserId2 != null && sUserId2.Length > 0)
                    {
                        bool bActiveStripped = Globals.StringToBool(Set.GetValue("Active"));
                        bool bLogin = Globals.StringToBool(Set.GetValue("Login"));
                        if (bActiveStripped && bLogin)
                        {
                            // Clear also empties sWorkOrderId, so once a user is found here the
                            // work order branch below cannot run.
                            Clear();
                            sUserId = Set.GetValue("GUID");
                            UpdateUIScanValues();
                        }
                    }
                }

                // With a user known, the stop goes ahead only if that user has a running timer.
                // IsTimerRunning also writes sTimerStatus through the ref argument.
                if (sUserId.Length > 0)
                {
                    CollectDiagnosticsText("Stop Timer, check if timer is running", false);
                    if (!(new TaskSet(GlobalVars)).IsTimerRunning(sUserId, ref sTimerStatus, false))
                    {
                        InputTextBox_Text = "";
                        StatusLabel_Text = "Timer is not running. Start the timer first.";
                        StatusLabel_ForeColor = Color.Black;
                        // A scan with no running timer still counts as handled, so true is
                        // returned with only a status message.
                        return true;
                    }

                    CollectDiagnosticsText("Stop Timer, values from running timer", false);
                    // The running timer's values are loaded into the fields before required scans
                    // are collected, so the collected scans are matched against the running
                    // timer's values.
                    UpdateValuesFromRunningTimer();

                    CollectDiagnosticsText("Stop Timer, collect required scans start", false);
                    // If required scans are not complete, false is returned and bStopTimer stays
                    // as it was.
                    if (!CollectRequiredScans(false))
                        return false;

                    UpdateRequiredScanFields(false);
                    CollectDiagnosticsText("Stop Timer, collect required scans end", false);
                    // The timer is not stopped in this method; only this flag is set.
                    bStopTimer = true;
                }
                else if (sWorkOrderId.Length > 0)
                {
                    // With no user but a work order loaded, the scan marks that work order
                    // completed. The completion date is the current local time, formatted by the
                    // current culture as short date plus long time. If the lookup does not return
                    // exactly one record, nothing is changed and true is still returned.
                    WorkOrderSet Set = new WorkOrderSet(GlobalVars);
                    if (Set.QueryById(sWorkOrderId) == 1)
                    {
                        System.DateTime date = new System.DateTime();
                        date = System.DateTime.Now;
                        string sTimeModified = date.ToShortDateString() + " " + date.ToLongTimeString();
                        Set.SetValue("CompletedDate", sTimeModified);
                        Set.SetValue("Completed", "1");
                        Set.SetModified();
                        Set.Update();
                        return true;
                    }
                }
                else
                {
                    // A completion or stop scan with neither a user nor a work order is consumed
                    // with a prompt to scan a user first.
                    StatusLabel_Text = "Please scan username first";
                    StatusLabel_ForeColor = Color.Black;
                    return true;
                }

                return true;
            }
            return false;
        }

        //******************************************************************
        private bool CheckShiftTotal(string sText)
        //******************************************************************
        {
            string sLabel = "SHIFT TOTAL";
            string sUsername = "USERNAME";
            string sScan = sText;
            sScan.Trim();
            // Unlike the other handlers, this match is case-sensitive and works on the untrimmed
            // text, so only a scan beginning exactly with "SHIFT TOTAL" is taken.
            if (sText.IndexOf(sLabel) == 0)
            {
                InputTextBox_Text = "";
                // The user name is taken from the text after the label, with any "USERNAME" marker
                // removed, as in CheckStop.
                string sUsername2 = sScan;
                sUsername2 = sUsername2.Remove(0, sLabel.Length);
                sUsername2 = sUsername2.Trim();
                int nStart = sUsername2.IndexOf(sUsername);
                if (nStart >= 0)
                {
                    sUsername2 = sUsername2.Remove(nStart, sUsername.Length);
                    sUsername2 = sUsername2.Trim();
                }

                // A named user replaces the current state only if active and allowed to log in.
                // Otherwise the user already loaded, if any, is kept.
                if (sUsername2.Length > 0)
                {
                    UserSet Set = new UserSet(GlobalVars);
                    Set.Fill();
                    string sUserId2 = Set.QueryByName(sUsername2);
                    if (sUserId2 != null && sUserId2.Length > 0)
                    {
                        bool bActiveStripped = Globals.StringToBool(Set.GetValue("Active"));
                        bool bLogin = Globals.StringToBool(Set.GetValue("Login"));
                        if (bActiveStripped && bLogin)
                        {
                            Clear();
                            sUserId = Set.GetValue("GUID");
                            UpdateUIScanValues();
                        }
                    }
                }

                // With no user known, the scan is still consumed but no shift total is shown.
                if (sUserId.Length > 0)
                {
                    bShowShiftTotal = true;
                    UpdateUIScanValues();
                }
                return true;
            }
            return false;
        }

        //******************************************************************
        private bool CheckStatusTimelog(string sText)
        //******************************************************************
        {
            // Matching uses a lower-cased, trimmed copy of the scan, while sTimeLog keeps the
            // original case for the stored text.
            string sLabel = "TIMELOG-";
            sLabel = sLabel.ToLower();
            string sTimeLog = sText;
            string sScan = sText;
            sScan = sScan.ToLower();
            sScan = sScan.Trim();
            sTimeLog = sTimeLog.Trim();
            if (sScan.IndexOf(sLabel) == 0)
            {
                InputTextBox_Text = "";
                sTimeLog = sTimeLog.Remove(0, sLabel.Length);
                sTimeLog = sTimeLog.Trim();
                double dHoursWorked = 0;
                // Hours follow the last hyphen. Example: "TIMELOG-Assembly-1.5" becomes
                // "Assembly-1.5" after the 8-character label is removed. The hyphen at index 8
                // gives hours "1.5", and removing 4 characters from index 8 leaves "Assembly".
                int nIndex = sTimeLog.LastIndexOf('-');
                if (nIndex >= 0)
                {
                    string sHours = sTimeLog.Substring(nIndex + 1);
                    dHoursWorked = Globals.StringToDouble(sHours);
                    // The hyphen and the hours are removed together, which cuts the string from
                    // the hyphen to its end.
                    sTimeLog = sTimeLog.Remove(nIndex, sHours.Length + 1);
                    sTimeLog = sTimeLog.Trim();
                }

                // The remaining text is tried against each kind of record in the order below, and
                // the first match sets the corresponding IDs.
                string sScanName = sTimeLog;

                // check user first
                if (!CheckSetEmployee(sScanName, false))
                {
                    // then check task
                    if (!CheckSetTask(sScanName, false))
                    {

                        // then check category, it may inherit the project before checking project
                        if (!CheckSetCategory(sScanName, false))
                        {
                            // then check project
                            CheckSetProject(sScanName, false);
                        }
                    }
                }

                System.DateTime dateTimeEvent = new System.DateTime();
                dateTimeEvent = System.DateTime.Now;

                // The description starts as this default. It is replaced by the project name if a
                // project loads, then by "project, task" if a task loads.
                string sDescription = "Barcode scan";

                // bootstrap in the task name, project name or defaults
                UserSet userSet = new UserSet(GlobalVars);
                userSet.Fill();

                // A log with no scanned user is booked to the first administrator. The user's name
                // and parent organization are then read from the same filled list.
                if (sUserId == null || sUserId.Length == 0)
                    sUserId = userSet.GetFirstAdmin();

                string sUsername = userSet.FindUserNameByGuid(sUserId);
                string sUserParentId = userSet.GetParentId(sUserId);

                // A missing category falls back to the default category.
                if (sCategoryId == null || sCategoryId.Length == 0)
                {
                    CategorySet categorySet = new CategorySet(GlobalVars);
                    sCategoryId = categorySet.QueryDefaultCategoryId();
                }

                cysafen.ProjectSet project = new cysafen.BaseDataSet(GlobalVars).GetProjectSet(sProjectId, false);
                if (project != null)
                    sDescription = ((cysafen.BaseDataSet)project).GetName();


                // A task found by ID overwrites project, subproject, client and category with the
                // task's own values, replacing anything set by the name scan.
                if (sTaskId.Length > 0)
                {
                    ProjectTaskSet projectTaskSet = new ProjectTaskSet(GlobalVars);
                    if (projectTaskSet.QueryById(sTaskId) == 1)
                    {
                        sProjectId = ((BaseDataSet)projectTaskSet).GetValue("ProjectID");
                        sSubprojectId = ((BaseDataSet)projectTaskSet).GetValue("SubsystemID");
                        sClientId = ((BaseDataSet)projectTaskSet).GetValue("ClientID");
                        sCategoryId = ((BaseDataSet)projectTaskSet).GetValue("CategoryID");
                        sDescription = projectTaskSet.GetProjectName() + ", " +
                                       ((BaseDataSet)projectTaskSet).GetName();
                    }
                }

                TaskSet taskSet = new TaskSet(GlobalVars);
                taskSet.Fill();

                // The time log record is created before any value is set. If no ID comes back,
                // sError is set and false is returned, so the scan counts as not handled.
                string sTaskID = taskSet.CreateRecord();
                if (sTaskID == null || sTaskID.Length == 0)
                {
                    sError = "Error: Failed to create time log record!";
                    return false;
                }

                // Hours outside 0 to 24 are stored as 0.
                if (dHoursWorked > 24 || dHoursWorked < 0)
                    dHoursWorked = 0;
                taskSet.SetValue("Username", sUsername);
                taskSet.SetValue("UserID", sUserId);
                taskSet.SetValue("OrganizationID", sUserParentId);
                taskSet.SetValue("ProjectID", sProjectId);
                taskSet.SetValue("SubsystemID", sSubprojectId);
                taskSet.SetValue("ClientID", sClientId);
                taskSet.SetValue("ProjectTaskID", sTaskId);
                taskSet.SetValue("CategoryID", sCategoryId);
                taskSet.SetValue("UserText1", sTimeLog);
                taskSet.SetValue("Desc", sDescription);
                // Duration is stored in whole seconds, truncated by the int cast: 1.5 hours gives
                // 5400, and 0.0003 hours gives 1.
                taskSet.SetValue("Duration", ((int)(dHoursWorked * (3600))).ToString());
                // Cost values are updated after every field, including Duration, has been set and
                // before Update writes the record.
                taskSet.UpdateCostValues();
                taskSet.Update();

                ProjectTaskSet taskSet2 = new ProjectTaskSet(GlobalVars);
                // After the log is saved, the task's actual work is updated from its time logs.
                taskSet2.CheckUpdateActualWorkFromTimeLogs(sTaskId);

                StatusLabel_Text = "New time log event";
                if (!String.IsNullOrEmpty(sTimeLog))
                    StatusLabel_Text += ": " + sTimeLog;

                return true;
            }
            return false;
        }

        //******************************************************************
        private bool CheckSetProjectStatus(string sText)
        //******************************************************************
        {
            // The modified timestamp is built before the label test, so it is computed even for
            // scans that do not match.
            string sLabel = "PRSTATUS-";
            sLabel = sLabel.ToLower();
            System.DateTime dateTimeEvent = new System.DateTime();
            dateTimeEvent = System.DateTime.Now;
            string sModified = dateTimeEvent.ToShortDateString() + " " + dateTimeEvent.ToLongTimeString();
            string sText2 = sText;
            string sScan = sText;
            sScan = sScan.ToLower();
            sScan = sScan.Trim();
            sText2 = sText2.Trim();
            // The match is case-insensitive, but the status value keeps its original case:
            // "PRSTATUS-On Hold" sets "On Hold", and a bare "PRSTATUS-" sets an empty status.
            if (sScan.IndexOf(sLabel) == 0)
            {
                InputTextBox_Text = "";
                sText2 = sText2.Remove(0, sLabel.Length);
                sText2 = sText2.Trim();
                // A project must already be loaded from an earlier scan. If its lookup fails, true
                // is still returned with no message.
                if (sProjectId.Length > 0)
                {
                    ProjectSet Set = new ProjectSet(GlobalVars);
                    if (Set.QueryById(sProjectId) > 0)
                    {
                        Set.SetValue("Status", sText2);
                        Set.SetValue("Modified", sModified);
                        Set.Update();

                        string sText3 = String.Format("Project status set to '{0}'", sText2);
                        StatusLabel_Text = sText3;
                        InputTextBox_Text = "";
                        return true;
                    }
                }
                else
                {
                    StatusLabel_Text = "Please scan project name first";
                    InputTextBox_Text = "";
                    return true;
                }

                return true;
            }
            return false;
        }
    }
}
