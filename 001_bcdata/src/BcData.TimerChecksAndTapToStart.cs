/*
 * Handles barcode scans and tap-to-start choices that drive an employee's work timer, working on
 * the shared selection fields (sUserId, sProjectId, sTaskId and others) and the CurrentScans list.
 * A scan is split into prefix/value pairs by ParsePrefixScans and applied by ProcessPrefixScans,
 * which matches each prefix to a BarcodePfxSet kept in CurrentScans. Values from required scans
 * are written into the running timelog record and saved. CheckCanStartTimer and its helpers decide
 * from user rights and the current selections whether a timer may start, recording the outcome in
 * bStartTimer. The tap-to-start methods build the main menu items and then, per item, the record
 * or timer choices as a list or mini HTML tree view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Microsoft.Win32;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Web.UI;
using System.Net.Mail;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.Threading;

using bchelp;
using cysafen;
using stmail;
using bccontrol;

namespace bcdata
{
    public partial class BcData
    {
        /// <summary>
        /// Each label is used both as the shown text and as the value of its choice in
        /// GetScannableListChoices, so changing the text changes the value a stored setting must
        /// match.
        /// </summary>
        public static string SCANNABLE_NONE = "None of these";
        public static string SCANNABLE_USER = "Employee, operator, worker";
        public static string SCANNABLE_PROJ = "Project, work order, job number, sales order";
        public static string SCANNABLE_TASK = "Task, step, process, activity";
        public static string SCANNABLE_INVT = "Inventory, SKU, materials, BOM";
        public static string SCANNABLE_EXPT = "Frequently used expense (not inventory)";
        public static string SCANNABLE_TOOL = "Tool control for checking in/out";
        public static string SCANNABLE_REPT = "Report I'd like to run when scanned";
        public static string SCANNABLE_SCPT = "Script I'd like to run when scanned";
        public static string SCANNABLE_RFID = "Barcode or RFID to associate with an action";
        public static string SCANNABLE_CATR = "Category (not a task)";
        public static string SCANNABLE_SUBP = "Subproject breakdown under a full project or job";
        public static string SCANNABLE_CLNT = "Customer or client who pays us (not a specific job)";

        /// <summary>
        /// Copies every required-scan value into the user's running timelog and saves it; returns
        /// at once when no user is selected or no timer is running.
        /// </summary>
        private void UpdateRequiredScanFields(bool bStartTimer)
        {
            if (sUserId.Length == 0)
                return;

            string sTimelogId = "";
            TaskSet TaskSet = new TaskSet(GlobalVars);
            bool bTimerRunning = TaskSet.QueryTimingTask(sUserId, ref sTimelogId);

            if (bTimerRunning && sTimelogId != null && sTimelogId.Length > 0)
            {
                // The loop bound is the record count reported by BarcodeReqSet, read before the
                // rows are indexed.
                int numRecs = BarcodeReqSet.GetNumRecords();
                DataTable ReqTable = BarcodeReqSet.Tables[BarcodeReqSet.sDbTable];

                for (int i = 0; i < numRecs; i++)
                {
                    DataRow R = ReqTable.Rows[i];
                    string sField = R["FieldName"].ToString();
                    string sValue = R["ScanValue"].ToString();

                    // A '~' marks a compound field such as "A~B" with value "1~2", which sets A to
                    // "1" and B to "2"; a '~' at position 0 does not count, so such a field is
                    // treated as a single name.
                    bool bCompound = sField.IndexOf('~') > 0;
                    if (!bCompound)
                    {
                        // Only single-field values are trimmed; the parts of a compound value are
                        // stored as split.
                        sValue = sValue.Trim();
                        string sDbColumn = new TaskSet(GlobalVars).FieldNameToDbColumn(sField);
                        // Field names that map to no database column are skipped instead of
                        // failing.
                        if (sDbColumn != null && sDbColumn.Length > 0)
                            TaskSet.SetValue(sDbColumn, sValue);
                    }
                    else
                    {
                        ArrayList FieldNames = Globals.StringToArray(sField, '~');
                        ArrayList FieldValues = Globals.StringToArray(sValue, '~');
                        for (int k = 0; k < FieldNames.Count; k++)
                        {
                            string sNameK = (string)FieldNames[k];
                            string sValueK = "";
                            // When the value has fewer '~' parts than the field name, the missing
                            // parts are stored as empty strings.
                            if (k < FieldValues.Count)
                                sValueK = (string)FieldValues[k];
                            string sDbColumn = new TaskSet(GlobalVars).FieldNameToDbColumn(sNameK);
                            if (sDbColumn != null && sDbColumn.Length > 0)
                                TaskSet.SetValue(sDbColumn, sValueK);
                        }
                    }
                }
                // Costs are recalculated after all values are set so they reflect the new values;
                // the history hint is set before Update so the saved change carries it.
                TaskSet.UpdateCostValues();
                TaskSet.sHistoryHint = "RV";
                TaskSet.Update();
            }
        }

        /// <summary>
        /// Writes one scanned value into the given timelog record, also registers it through
        /// AddRequiredScanValue, and saves, using the same single/compound '~' split as
        /// UpdateRequiredScanFields.
        /// </summary>
        private void SaveTimelogValue(TaskSet TaskSet, string sField, string sValue)
        {
            bool bCompound = sField.IndexOf('~') > 0;
            if (!bCompound)
            {
                string sDbColumn = new TaskSet(GlobalVars).FieldNameToDbColumn(sField);
                if (!String.IsNullOrEmpty(sDbColumn))
                {
                    sValue = sValue.Trim();
                    TaskSet.SetValue(sDbColumn, sValue);
                    TaskSet.AddRequiredScanValue(sDbColumn, sValue);
                }
            }
            else
            {
                ArrayList FieldNames = Globals.StringToArray(sField, '~');
                ArrayList FieldValues = Globals.StringToArray(sValue, '~');
                for (int k = 0; k < FieldNames.Count; k++)
                {
                    string sNameK = (string)FieldNames[k];
                    string sValueK = "";
                    if (k < FieldValues.Count)
                        sValueK = (string)FieldValues[k];
                    string sDbColumn = new TaskSet(GlobalVars).FieldNameToDbColumn(sNameK);
                    if (!String.IsNullOrEmpty(sDbColumn))
                    {
                        TaskSet.SetValue(sDbColumn, sValueK);
                        TaskSet.AddRequiredScanValue(sDbColumn, sValueK);
                    }
                }
            }
            // Runs even when no column was mapped, so the record is recalculated and saved on
            // every call.
            TaskSet.UpdateCostValues();
            TaskSet.Update();
        }

        /// <summary>
        /// Shows the task completion bar and label only for a selected task longer than eight
        /// hours, coloring them red when the task has reached 100% or gone past its warning level.
        /// </summary>
        private void UpdateProjectTaskPercentCtrl()
        {
            bool bShowCtrl = false;
            if (sTaskId.Length > 0)
            {
                ProjectTaskSet ProjTaskSet = new ProjectTaskSet(GlobalVars);
                ProjTaskSet.QueryById(sTaskId);
                if (ProjTaskSet.QueryById(sTaskId) == 1)
                {
                    // Duration is in seconds, so 36000 becomes 10.0 hours and shows the control,
                    // while 28800 gives exactly 8.0 and keeps it hidden.
                    double dhDuration = Globals.StringToDouble(ProjTaskSet.GetValue("Duration")) / 3600.0;
                    if (dhDuration > 8.0)
                    {
                        bShowCtrl = true;
                        int iPerc = Globals.StringToLong(ProjTaskSet.GetValue("PercentComplete"));
                        int iWarnAt = Globals.StringToLong(ProjTaskSet.GetValue("TaskPercWarn"));
                        // A warning level of zero or below falls back to 100, so only reaching
                        // 100% turns the display red.
                        if (iWarnAt <= 0)
                            iWarnAt = 100;
                        // The bar is capped at 100 while the label keeps the true figure: 120%
                        // complete shows a full red bar and the text "Task completion: 120%"; with
                        // warning level 80, 85% is red and 50% is blue.
                        int iPercNoOver100 = Math.Min(iPerc, 100);
                        TaskPercCtrl_Value = iPercNoOver100;
                        if (iPerc > iWarnAt || iPerc >= 100)
                            TaskPercCtrl_ForeColor = Color.Red;
                        else
                            TaskPercCtrl_ForeColor = Color.Blue;
                        TaskCompletionLabel_Text = $"Task completion: {iPerc}%";
                        if (iPerc > iWarnAt || iPerc >= 100)
                            TaskCompletionLabel_ForeColor = Color.Red;
                        else
                            TaskCompletionLabel_ForeColor = Color.Blue;
                    }
                }
            }
            // Both controls end hidden when there is no task, the task is not found, or it is
            // eight hours or shorter.
            TaskPercCtrl_Visible = bShowCtrl;
            TaskCompletionLabel_Visible = bShowCtrl;
        }

        /// <summary>
        /// Splits a raw scan into prefix/value pairs appended to Prefixes and Strings, trying each
        /// known prefix from BarcodePfxSet in record order and nothing when no prefixes are
        /// defined.
        /// </summary>
        private void ParsePrefixScans(string sScan, ArrayList Prefixes, ArrayList Strings)
        {
            int iNum = BarcodePfxSet.GetNumRecords();
            if (iNum == 0)
                return;

            DataTable PfxTable = BarcodePfxSet.Tables[BarcodePfxSet.sDbTable];
            for (int i = 0; i < iNum; i++)
            {
                string sPrefix = PfxTable.Rows[i]["Prefix"].ToString();
                // The search runs from the end, so the last occurrence of a prefix is taken first;
                // with prefix "T-" and scan "T-42" the match is at position 0, giving the pair
                // ("T-", "42").
                for (int j = sScan.Length - 1; j >= 0; j--)
                {
                    if (sScan.IndexOf(sPrefix, j) == j)
                    {
                        string sPrefixedString = sScan.Substring(j, sScan.Length - j);
                        string sString = sPrefixedString.Substring(sPrefix.Length, sPrefixedString.Length - sPrefix.Length);
                        // The matched prefix and its value are cut from the scan, so later
                        // prefixes only see the text before it.
                        sScan = sScan.Remove(j, sPrefixedString.Length);
                        sScan = sScan.Trim();
                        if (sScan.Length > 0)
                            ParsePrefixScans(sString, Prefixes, Strings);
                        Prefixes.Add(sPrefix);
                        Strings.Add(sString);
                        // Only one occurrence per prefix record is taken before moving on to the
                        // next prefix.
                        break;
                    }
                }
            }

            // Unrecognized text is only kept, under the "[unknown]" prefix, when no pair was found
            // and at least one scan is already current.
            int iValueCount = Prefixes.Count;
            if (iValueCount == 0)
            {
                int iNumCurr = CurrentScans.Count;
                if (iNumCurr > 0)
                {
                    // Only if we are already timing and scanning data. Ignore initial scan in
                    // case it is something that looks like random barcode data.

                    Prefixes.Add("[unknown]");
                    Strings.Add(sScan);
                }
            }
        }

        /// <summary>
        /// Applies each parsed pair in order, loading and registering the prefix definition the
        /// first time it is seen in this session.
        /// </summary>
        private void ProcessPrefixScans(string sScan, ArrayList Prefixes, ArrayList Strings)
        {
            int iValueCount = Prefixes.Count;
            for (int i = 0; i < iValueCount; i++)
            {
                string sPrefixI = Prefixes[i].ToString();
                string sStringI = Strings[i].ToString();
                BarcodePfxSet BarcodePfxSet = FindCurrentBarcodeScan(sPrefixI);
                if (BarcodePfxSet == null)
                {
                    BarcodePfxSet = new BarcodePfxSet(GlobalVars);
                    BarcodePfxSet.SetValue("Prefix", sPrefixI);
                    // A prefix with no stored definition stops processing of this and any later
                    // pairs and leaves the input text in place.
                    string rc = BarcodePfxSet.QueryByPrefix(sPrefixI);
                    if (rc == null || rc.Length == 0)
                        return;
                    this.CurrentScans.Add(BarcodePfxSet);
                    GetPrefixValues(BarcodePfxSet);
                    UpdateUIScanValues();
                }
                bool bWasTaskId = false;
                bool bWasUserId = false;
                BarcodePfxSet.SetLastScanned(DateTime.Now);
                ProcessPrefixScan(BarcodePfxSet, sStringI, ref bWasTaskId, ref bWasUserId);

                // Processing stops at the first pair that did not set a task id, so the input box
                // is cleared only when every pair did, or when there were no pairs at all.
                if (!bWasTaskId)
                    return;
            }
            InputTextBox_Text = "";
            UpdateUIScanValues();
        }

        /// <summary>
        /// Returns the first current scan whose prefix matches, ignoring letter case, or null when
        /// none does.
        /// </summary>
        public BarcodePfxSet FindCurrentBarcodeScan(string sFindPrefix)
        {
            foreach (BarcodePfxSet BarcodePfxSet in CurrentScans)
            {
                string sPrefix = BarcodePfxSet.GetValue("Prefix");
                if (string.Compare(sFindPrefix, sPrefix, true) == 0)
                    return BarcodePfxSet;
            }
            return null;
        }

        /// <summary>
        /// Adds the set only when IndexOf does not already find it, so the list never holds it
        /// twice.
        /// </summary>
        public void AddCurrentBarcodeScan(BarcodePfxSet BarcodePfxSet)
        {
            int iIndex = CurrentScans.IndexOf(BarcodePfxSet);
            if (iIndex >= 0)
                return;
            CurrentScans.Add(BarcodePfxSet);
        }

        /// <summary>
        /// Removes the set when IndexOf finds it; otherwise does nothing.
        /// </summary>
        public void DeleteCurrentBarcodeScan(BarcodePfxSet BarcodePfxSet)
        {
            int iIndex = CurrentScans.IndexOf(BarcodePfxSet);
            if (iIndex < 0)
                return;
            CurrentScans.RemoveAt(iIndex);
        }

        /// <summary>
        /// Stops the user's running timer, if any, and returns whether a running timer was found;
        /// StopTimerByUser writes the stopped timelog id into sTimelogId.
        /// </summary>
        private bool CheckStopTimer()
        {
            // get the Task that was added to our db when the user started the timer
            string sTasksTimingId = "";
            bool bStopping = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sTasksTimingId, false);
            if (bStopping)
                new TaskSet(GlobalVars).StopTimerByUser(sUserId, false, false, ref sTimelogId);

            return bStopping;
        }

        /// <summary>
        /// Returns false when a needed selection is missing or CheckProjectControl blocks the task
        /// or project; otherwise returns true and sets bStartTimer only when CollectRequiredScans
        /// reports the required scans are complete.
        /// </summary>
        private bool CheckCanStartTimer()
        {
            bStartTimer = false;
            if (String.IsNullOrEmpty(sUserId))
                return false;

            UserSet UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            // Without the UR_CT_NONE right a category is needed, taken either from the selection
            // or from the selected task.
            bool bCategoryOk = UserSet.HasRight(sUserId, UserSet.UR_CT_NONE);
            if (!bCategoryOk)
            {
                if (!HasCategoryId())
                    return false;
            }

            bool bProjOk = UserSet.HasRight(sUserId, UserSet.UR_PR_NONE);
            bool bSubprojOk = UserSet.HasRight(sUserId, UserSet.UR_SP_NONE);
            bool bTaskOk = UserSet.HasRight(sUserId, Globals.UR_PT_NONE);
            // A project is needed when the user lacks either UR_PR_NONE or Globals.UR_PT_NONE; the
            // task check below then also requires a selected task when UR_PT_NONE is missing.
            if (!bProjOk || !bTaskOk)
            {
                if (!HasProjectId())
                    return false;
            }
            if (!bSubprojOk)
            {
                if (!HasSubprojectId())
                    return false;
            }
            if (!bTaskOk)
            {
                if (String.IsNullOrEmpty(sTaskId))
                    return false;
            }

            // A selected task is checked first, then a project alone when tasks are optional; each
            // path returns as soon as its scans are complete.
            if (!String.IsNullOrEmpty(sTaskId))
            {
                if (CheckProjectControl())
                    return false;

                //  automatic timer start after collecting required scans
                if (CollectRequiredScans(true))
                {
                    bStartTimer = true;
                    return true;
                }
            }

            if (!String.IsNullOrEmpty(sProjectId) && bTaskOk)
            {
                if (CheckProjectControl())
                    return false;

                if (CollectRequiredScans(true))
                {
                    bStartTimer = true;
                    return true;
                }
            }

            // Reaching here returns true in both branches, so a true result with bStartTimer false
            // means the checks passed but the timer is not yet started.
            if (CollectRequiredScans(true))
            {
                bStartTimer = true;
                return true;
            }
            else
            {
                bStartTimer = false;
                return true;
            }
        }

        /// <summary>
        /// True when a category is selected or the selected task record has one; the local variable
        /// below shadows the field, so a category found through the task does not fill sCategoryId.
        /// </summary>
        private bool HasCategoryId()
        {
            if (!String.IsNullOrEmpty(sCategoryId))
                return true;

            if (!String.IsNullOrEmpty(sTaskId))
            {
                ProjectTaskSet ProjectTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId, false);
                if (ProjectTaskSet != null)
                {
                    string sCategoryId = ProjectTaskSet.GetCategoryId();
                    if (!String.IsNullOrEmpty(sCategoryId))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when a project is selected or the selected task record names one; as with the
        /// category, the field itself is not filled.
        /// </summary>
        private bool HasProjectId()
        {
            if (!String.IsNullOrEmpty(sProjectId))
                return true;

            if (!String.IsNullOrEmpty(sTaskId))
            {
                ProjectTaskSet ProjectTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId, false);
                if (ProjectTaskSet != null)
                {
                    string sProjectId = ProjectTaskSet.GetProjectId();
                    if (!String.IsNullOrEmpty(sProjectId))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when a subproject is selected or the selected task record names one, without
        /// filling sSubprojectId.
        /// </summary>
        private bool HasSubprojectId()
        {
            if (!String.IsNullOrEmpty(sSubprojectId))
                return true;

            if (!String.IsNullOrEmpty(sTaskId))
            {
                ProjectTaskSet ProjectTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId, false);
                if (ProjectTaskSet != null)
                {
                    string sSubprojectId = ProjectTaskSet.GetSubprojectId();
                    if (!String.IsNullOrEmpty(sSubprojectId))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only resets the stop flag to false.
        /// </summary>
        private void CheckCanStopTimer()
        {
            bStopTimer = false;
        }

        /// <summary>
        /// Returns true with a message only when a category is needed by the UR_CT_NONE right, none
        /// is available, and a task is selected; every other case returns false with an empty
        /// message.
        /// </summary>
        private bool GetCanStartTimerErrorMsg(out string sCanStartTimerError)
        {
            sCanStartTimerError = "";
            UserSet UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            bool bProjOk = UserSet.HasRight(sUserId, UserSet.UR_CT_NONE);
            if (!bProjOk)
            {
                if (!HasCategoryId())
                {
                    if (!String.IsNullOrEmpty(sTaskId))
                    {
                        sCanStartTimerError = "Please scan a category to proceed";
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reloads the required-scan definitions and allows the switch only when none exist; any
        /// defined required scan blocks it with a message telling the user to scan STOP first.
        /// </summary>
        private bool CheckCanSwitchTasks(string sNewTaskId, string sCurrentTaskId, out string sCanStartTimerError)
        {
            sCanStartTimerError = "";
            ReadRequiredScans(false);
            if (BarcodeReqSet == null)
                return true;
            if (BarcodeReqSet.GetNumRecords() == 0)
                return true;
            DataTable ReqTable = BarcodeReqSet.Tables[BarcodeReqSet.sDbTable];
            if (ReqTable == null)
                return true;
            sCanStartTimerError = "You cannot switch to a new task. Scan STOP to end this timer first.";
            return false;
        }

        /// <summary>
        /// Builds the shift total label from the user's Tasks.Duration totals between 13 hours ago
        /// and one hour ahead; an empty user id or a user not found gives an empty string.
        /// </summary>
        private string GetShiftTotalHours()
        {
            if (sUserId.Length == 0)
                return "";

            UserSet UserSet = new UserSet(GlobalVars);
            if (UserSet.QueryById(sUserId) == 0)
                return "";

            TaskSet TaskSet = new TaskSet(GlobalVars);
            DateTime StartTime = DateTime.Now - new TimeSpan(0, 13, 0, 0);
            DateTime EndTime = DateTime.Now + new TimeSpan(0, 1, 0, 0);
            double dhDurationTotal = TaskSet.QueryTotalByDbColumn("Tasks.Duration", StartTime, EndTime, sUserId, "", "", "", "", "", "");
            // Two decimals, so a total of 7.5 becomes "Shift total: 7.50 hours", formatted with
            // the current culture.
            string sHourTotal = dhDurationTotal.ToString("F2");
            string sLabel = $"Shift total: {sHourTotal} hours";
            return sLabel;
        }

        /// <summary>
        /// Copies an embedded resource of this assembly into a new MemoryStream, returning null
        /// when it is missing or reading throws.
        /// </summary>
        public MemoryStream GetResourceMemoryStream(string sEmbeddedResourceName)
        {
            try
            {
                Assembly Assembly = this.GetType().Assembly;

                Stream stream = Assembly.GetManifestResourceStream(sEmbeddedResourceName);
                // Manifest resource names usually carry the default namespace, so "beep.wav" is
                // retried as "bcdata.beep.wav".
                if (stream == null && !sEmbeddedResourceName.StartsWith("bcdata."))
                    stream = Assembly.GetManifestResourceStream("bcdata." + sEmbeddedResourceName);
                if (stream == null)
                    return null;

                MemoryStream MemoryStream = new MemoryStream();
                // After CopyTo the stream position is at its end; a caller that reads from the
                // stream must reset Position first, while ToArray is unaffected.
                stream.CopyTo(MemoryStream);
                return MemoryStream;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the resource as a WAV data URI ready for an audio source, or null when it is
        /// missing, empty or fails to load.
        /// </summary>
        public string GetSoundBase64String(string sEmbeddedResourceName)
        {
            try
            {
                MemoryStream MemoryStream = GetResourceMemoryStream(sEmbeddedResourceName);
                if (MemoryStream == null)
                    return null;
                Byte[] bytes = MemoryStream.ToArray();
                if (bytes == null || bytes.Length == 0)
                    return null;
                string sBase64 = Convert.ToBase64String(bytes);
                sBase64 = "data:audio/wav;base64," + sBase64;
                return sBase64;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the project, subproject, client, category, work order and task ids from the
        /// running timelog into the selection fields; with no user or no running timer the fields
        /// are left unchanged.
        /// </summary>
        public void UpdateValuesFromRunningTimer()
        {
            if (String.IsNullOrEmpty(sUserId))
                return;

            string sTasksTimingId = "";
            TaskSet TaskSet = new TaskSet(GlobalVars);
            bool bTimerRunning = TaskSet.QueryTimingTask(sUserId, ref sTasksTimingId);
            if (!bTimerRunning)
                return;

            sTimelogId = TaskSet.GetGUID();
            sProjectId = TaskSet.GetValue("ProjectID");
            // The subproject id is stored in the SubsystemID column.
            sSubprojectId = TaskSet.GetValue("SubsystemID");
            sClientId = TaskSet.GetValue("ClientID");
            sCategoryId = TaskSet.GetValue("CategoryID");
            sWorkOrderId = TaskSet.GetValue("WorkOrderID");
            sTaskId = TaskSet.GetValue("ProjectTaskID");
        }

        /// <summary>
        /// Forwards text to the diagnostics collector, doing nothing when GlobalVars is null.
        /// </summary>
        public void CollectDiagnosticsText(string sText, bool bNewLineBefore = false)
        {
            if (GlobalVars != null)
                GlobalVars.CollectDiagnosticsText(sText, bNewLineBefore);
        }

        /// <summary>
        /// Offers the thirteen scannable kinds as standard values for a TypeConverter drop-down,
        /// each with its icon and with "None of these" placed last.
        /// </summary>
        public static TypeConverter.StandardValuesCollection GetScannableListChoices()
        {
            List<TreeListItem> Choices = new List<TreeListItem>();
            Choices.Add(new TreeListItem(SCANNABLE_USER, SCANNABLE_USER, Images.GetImageStatic(Images.RECORD_USER_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_PROJ, SCANNABLE_PROJ, Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_TASK, SCANNABLE_TASK, Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_INVT, SCANNABLE_INVT, Images.GetImageStatic(Images.RECORD_INVENTORY_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_EXPT, SCANNABLE_EXPT, Images.GetImageStatic(Images.RECORD_EXPENSE_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_TOOL, SCANNABLE_TOOL, Images.GetImageStatic(Images.RECORD_TOOLCONTROL_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_REPT, SCANNABLE_REPT, Images.GetImageStatic(Images.CUSTOMREPORT), 0));
            Choices.Add(new TreeListItem(SCANNABLE_SCPT, SCANNABLE_SCPT, Images.GetImageStatic(Images.RECORD_SCRIPT_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_RFID, SCANNABLE_RFID, Images.GetImageStatic(Images.BARCODE), 0));
            Choices.Add(new TreeListItem(SCANNABLE_CATR, SCANNABLE_CATR, Images.GetImageStatic(Images.RECORD_CATEGORY_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_SUBP, SCANNABLE_SUBP, Images.GetImageStatic(Images.RECORD_SUBPROJECT_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_CLNT, SCANNABLE_CLNT, Images.GetImageStatic(Images.RECORD_CLIENT_ENABLED), 0));
            Choices.Add(new TreeListItem(SCANNABLE_NONE, SCANNABLE_NONE, Images.GetImageStatic(Images.DELETE), 0));
            return new TypeConverter.StandardValuesCollection(Choices);
        }

        /// <summary>
        /// Builds the main tap-to-start menu: the timer item, a separator, employee and project,
        /// the task item when any tasks exist, another separator, then inventory, expense and
        /// category items when their tables have records.
        /// </summary>
        public List<TapToStartItem> BuildPrimaryTapToStartItems()
        {
            List<TapToStartItem> Items = new List<TapToStartItem>();
            bool bShowTasks = true;
            if (!String.IsNullOrEmpty(sUserId))
            {
                UserSet UserSet = new UserSet(GlobalVars);
                UserSet.QueryById(sUserId);
                bShowTasks = UserSet.HasRight(sUserId, Globals.UR_PT_NONE);
            }

            //  TIMER ITEM
            bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sTimerStatus, true);
            if (bTimerRunning)
            {
                Items.Add(new TapToStartItem(
                  Images.TIMER_STOP_ENABLED,
                  "Timer",
                  sTimerStatus,
                  TAPTOSTART_STOP_TIMER,
                  TAPTOSTART_STOP_TIMER,
                  typeof(BcData),
                  typeof(TreeListItem),
                  typeof(BcData).ToString(),
                  "OnClickTapToStartItem"));
            }
            else
            {
                // Overwrites the status left by IsTimerRunning so the idle item explains whether
                // an employee is selected.
                sTimerStatus = "Not running";
                if (String.IsNullOrEmpty(sUserId))
                    sTimerStatus = "No employee selected";

                Items.Add(new TapToStartItem(
                  Images.TIMER_START_ENABLED,
                  "Timer",
                  sTimerStatus,
                  TAPTOSTART_START_TIMER,
                  TAPTOSTART_START_TIMER,
                  typeof(BcData),
                  typeof(TreeListItem),
                  typeof(BcData).ToString(),
                  "OnClickTapToStartItem"));
            }

            //  SEPARATOR
            Items.Add(new TapToStartItem("--"));

            //  EMPLOYEES ITEM
            Items.Add(new TapToStartItem(
              Images.RECORD_USER_ENABLED,
              new UserSet(GlobalVars).sDisplayName,
              sUserName,
              sUserId,
              "Employee",
              typeof(UserSet),
              typeof(TreeListItem),
              new UserSet(GlobalVars).sDbTable,
              "OnClickTapToStartItem"));

            Items.Add(new TapToStartItem(
              Images.RECORD_PROJECT_ENABLED,
              new ProjectSet(GlobalVars).sDisplayName,
              sProjectName,
              sProjectId,
              "Job, Work Order, or Project",
              typeof(ProjectSet),
              typeof(TreeListItem),
              new ProjectSet(GlobalVars).sDbTable,
              "OnClickTapToStartItem"));

            if (new ProjectTaskSet(GlobalVars).QueryHasRecords())
            {
                Items.Add(new TapToStartItem(
                  Images.RECORD_PROJECTTASK_ENABLED,
                  new ProjectTaskSet(GlobalVars).sDisplayName,
                  sTaskName,
                  sTaskId,
                  "Task, Activity, Process Step",
                  typeof(ProjectTaskSet),
                  typeof(TreeListItem),
                  new ProjectTaskSet(GlobalVars).sDbTable,
                  "OnClickTapToStartItem"));
            }

            Items.Add(new TapToStartItem("--"));

            if (new InventorySet(GlobalVars).QueryHasRecords())
            {
                Items.Add(new TapToStartItem(
                  Images.RECORD_INVENTORY_ENABLED,
                  new InventorySet(GlobalVars).sDisplayName,
                  sInventoryName,
                  sToolControlId,
                  "Inventory",
                  typeof(InventorySet),
                  typeof(TreeListItem),
                  new InventorySet(GlobalVars).sDbTable,
                  "OnClickTapToStartItem"));
            }

            if (new ExpenseTemplateSet(GlobalVars).QueryHasRecords())
            {
                Items.Add(new TapToStartItem(
                  Images.RECORD_EXPENSE_ENABLED,
                  new ExpenseTemplateSet(GlobalVars).sDisplayName,
                  "",
                  "",
                  "Expense",
                  typeof(ExpenseTemplateSet),
                  typeof(TreeListItem),
                  new ExpenseTemplateSet(GlobalVars).sDbTable,
                  "OnClickTapToStartItem"));
            }

            if (new CategorySet(GlobalVars).QueryHasRecords())
            {
                Items.Add(new TapToStartItem(
                  Images.RECORD_CATEGORY_ENABLED,
                  new CategorySet(GlobalVars).sDisplayName,
                  sCategoryName,
                  sCategoryId,
                  "Employee",
                  typeof(CategorySet),
                  typeof(TreeListItem),
                  new CategorySet(GlobalVars).sDbTable,
                  "OnClickTapToStartItem"));
            }

            return Items;
        }

        /// <summary>
        /// Returns the HTML tree for a tapped item: tasks of the current project and subproject,
        /// the active scannable records of a recognized record type, or the timer choices; sError
        /// carries any error text.
        /// </summary>
        public string GetTapToStartItemsAsMiniHtmlTreeView(string sItemObjectType, string sItemPropertyType, string sItemDbTable, 
            string sItemText, string sItemValue, string sItemValueId, string OnClickFunction, string OnDragStartFunction, out string sError)
        {
            sError = "";
            if (sItemObjectType == typeof(ProjectTaskSet).ToString())
            {
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                ProjectTaskSet.QueryByValues("", sProjectId, sSubprojectId, DateTime.MinValue, DateTime.MinValue, false, false, "", false);
                string sHtml = ProjectTaskSet.GetComboBoxListChoicesAsMiniHtmlTreeView(OnClickFunction, OnDragStartFunction, ref sError);
                return sHtml;
            }
            else
            {
                sError = "";

                bool b1 = false, b2 = false, b3 = false, b4 = false;
                // The record type is resolved from the content type string first and from the
                // table name when that fails.
                Type PropertyType = BaseDataSet.GetRecordInfoFromContentType(sItemObjectType, ref b1, ref b2, ref b3, ref b4);
                if (PropertyType == null)
                    PropertyType = new BaseDataSet(GlobalVars).GetRecordInfoFromTable(sItemDbTable);
                if (PropertyType != null)
                    return GetRecordItemsAsMiniHtmlTreeView(sItemObjectType, sItemDbTable, OnClickFunction, OnDragStartFunction, out sError);
                else
                {
                    // When neither resolves, the value id is treated as a timer item id; an empty
                    // string is returned when it yields no choices.
                    List<TreeListItem> ListItems = GetTapToStartTimerChoices(sItemValueId);
                    if (ListItems != null)
                    {
                        // Images are turned into base64 URLs before the HTML is built so the tree
                        // can embed them inline.
                        BaseDataSet.CreateBase64ImageUrls(ListItems);
                        string sHtml = BaseDataSet.BuildMiniHtmlTreeView(ListItems, OnClickFunction, OnDragStartFunction);
                        return sHtml;
                    }
                    return "";
                }
            }
        }

        /// <summary>
        /// Refreshes bTimerRunning and sTimerStatus, then returns the stop menu (Stop, a blank
        /// spacer with an invisible image, Completed, Completed100%) only for the stop item while a
        /// timer runs; every other case returns null.
        /// </summary>
        public List<TreeListItem> GetTapToStartTimerChoices(string sItemValueId)
        {
            bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sTimerStatus, false);

            if (sItemValueId == TAPTOSTART_START_TIMER)
            {
            }
            else if (sItemValueId == TAPTOSTART_STOP_TIMER)
            {
                if (bTimerRunning)
                {
                    List<TreeListItem> ListItems = new List<TreeListItem>();
                    ListItems.Add(new TreeListItem("Stop", "Stop",
                      Images.GetImageStatic(Images.STOP),
                      0));
                    ListItems.Add(new TreeListItem(" ", " ",
                      Images.GetImageStatic(Images.INVISIBLE),
                      0));
                    ListItems.Add(new TreeListItem("Completed", "Completed",
                      Images.GetImageStatic(Images.STOP),
                      0));
                    ListItems.Add(new TreeListItem("Completed100%", "Completed100%",
                      Images.GetImageStatic(Images.STOP),
                      0));
                    return ListItems;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the record type the same way as GetTapToStartItemsAsMiniHtmlTreeView and
        /// renders its active, barcode-scannable records as a mini HTML tree, or returns an empty
        /// string.
        /// </summary>
        public string GetRecordItemsAsMiniHtmlTreeView(string ContentType, string TableName,
            string OnClickFunction, string OnDragStartFunction, out string sError)

        {
            sError = "";

            BaseDataSet BaseDataSet = null;
            bool b1 = false, b2 = false, b3 = false, b4 = false;
            Type PropertyType = BaseDataSet.GetRecordInfoFromContentType(ContentType, ref b1, ref b2, ref b3, ref b4);
            if (PropertyType == null)
                PropertyType = new BaseDataSet(GlobalVars).GetRecordInfoFromTable(TableName);
            if (PropertyType != null)
            {
                // The resolved type must have a constructor taking GlobalVars; a type that is not
                // a BaseDataSet yields an empty string.
                object obj = Activator.CreateInstance(PropertyType, GlobalVars);
                BaseDataSet = obj as BaseDataSet;
                if (BaseDataSet != null)
                {
                    BaseDataSet.QueryActiveAndCanScanBarcode();
                    string sHtml = BaseDataSet.GetComboBoxListChoicesAsMiniHtmlTreeView(OnClickFunction, OnDragStartFunction, ref sError);
                    return sHtml;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the choices for a record type as a list, or null when the type cannot be
        /// resolved or created.
        /// </summary>
        public List<TreeListItem> GetRecordsetChoices(string ContentType, string TableName, string OnClickFunction, string OnDragStartFunction, out string sError)
        {
            sError = "";
            bool b1 = false, b2 = false, b3 = false, b4 = false;
            Type PropertyType = BaseDataSet.GetRecordInfoFromContentType(ContentType, ref b1, ref b2, ref b3, ref b4);
            if (PropertyType == null)
                PropertyType = new BaseDataSet(GlobalVars).GetRecordInfoFromTable(TableName);
            if (PropertyType != null)
            {
                BaseDataSet BaseDataSet = null;
                object obj = Activator.CreateInstance(PropertyType, GlobalVars);
                BaseDataSet = obj as BaseDataSet;
                if (BaseDataSet != null)
                {
                    ProjectTaskSet ProjectTaskSet = BaseDataSet as ProjectTaskSet;
                    // Tasks are limited to the current project and subproject; other record types
                    // list only active records that can be scanned.
                    if (ProjectTaskSet != null)
                        ProjectTaskSet.QueryByValues("", sProjectId, sSubprojectId, DateTime.MinValue, DateTime.MinValue, false, false, "", false);
                    else
                        BaseDataSet.QueryActiveAndCanScanBarcode();
                    List<TreeListItem> ListItems = BaseDataSet.GetComboBoxListChoices(OnClickFunction, OnDragStartFunction, ref sError);

                    // Special case: when the whole list sits under a single
                    // parent group, return only the items in that group.
                    if (ListItems != null && ListItems.Count == 1 && ListItems[0].ChildItems != null && ListItems[0].ChildItems.Count > 0)
                        return ListItems[0].ChildItems;

                    return ListItems;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the choices for a tapped menu item: record choices when its type or table
        /// resolves, otherwise the timer choices, which may be null; a null item gives an empty
        /// list.
        /// </summary>
        public List<TreeListItem> GetTapToStartMenuItems(TapToStartItem TapToStartItem)
        {
            List<TreeListItem> ContentListItems = new List<TreeListItem>();

            if (TapToStartItem == null)
                return ContentListItems;

            string sContentType = "";
            string sTableName = "";
            if (TapToStartItem.PropertyType != null)
                sContentType = TapToStartItem.PropertyType.ToString();
            if (!String.IsNullOrEmpty(TapToStartItem.sDbTable))
                sTableName = TapToStartItem.sDbTable;

            // Error text from the lookup is left in the sError field.
            sError = "";

            ContentListItems = GetRecordsetChoices(sContentType, sTableName, TapToStartItem.sClickFunction, "", out sError);
            if (ContentListItems != null)
                return ContentListItems;

            ContentListItems = GetTapToStartTimerChoices(TapToStartItem.sValueId);
            return ContentListItems;
        }
    }
}
