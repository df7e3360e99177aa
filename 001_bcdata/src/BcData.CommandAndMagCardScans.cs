/*
 * Handles command scans and card-reader or prefix scans typed into the scan input box, each Check
 * method returning true once it has consumed the scan. Timer commands read the shared scan state
 * (user, project, task and related ids) and either write timelog rows directly or set flags,
 * prompts and id lists for later processing. Card or prefix scans are matched against the rows of
 * BarcodePfxSet and toggle a timer per prefix through the CurrentScans list. Several helpers copy
 * values between a prefix record, the running or recent timelog and the shared id fields, so
 * calling them changes that shared state as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using cysafen;

namespace bcdata
{
    public partial class BcData
    {
        /// <summary>
        /// Returns false when the scan is not an add-timer command. Every other path returns true
        /// except the one that asks for a work order. A plain "ADDTIMER" only arms the next project
        /// scan; "ADDTIMER-name-value" writes a new open timelog at once.
        /// </summary>
        private bool CheckAddTimer(string sText)
        {
            // Line breaks are stripped after Trim, so a scanner's trailing CR/LF cannot stop the
            // keyword or the UserText3 match from working.
            sText = sText.Trim().Replace("\r", "").Replace("\n", "");

            //*** remove space from 'add timer' ***
            if (sText.ToUpper().StartsWith("ADD TIMER")) sText = "ADDTIMER" + sText.Substring("ADD TIMER".Length);
            // The normalised text is what gets stored in UserText3 later. "add timer-WO-5" is
            // therefore saved as "ADDTIMER-WO-5", and the duplicate check compares against that
            // form.
            string text = sText;

            // Both keywords must sit at position 0, compared in upper case, so "atimer-x" is
            // accepted but "x-ATIMER" is not.
            if (text.ToUpper().IndexOf("ADDTIMER") != 0 && text.ToUpper().IndexOf("ATIMER") != 0) return false;

            // The user lookup runs before the empty-id check, so the check below covers both a
            // missing id and an id with no user record.
            UserSet US = new UserSet(GlobalVars).GetUserSet(sUserId, false);
            //*** must have user ***
            if (string.IsNullOrEmpty(sUserId) || US == null)
            {
                StatusLabel_Text = "Please scan username first";
                InputTextBox_Text = "";
                return true;
            }   //*** must have user ***

            // With no dash, nDashPos is -1 and Remove(0, 0) leaves the whole text. The next branch
            // uses nDashPos rather than sAddTimer to spot this case.
            int nDashPos = text.IndexOf('-');
            string sAddTimer = text.Remove(0, nDashPos + 1);

            //*** add simple timer ***
            if (nDashPos < 0)
            {
                // Clearing every selection id and name means the next project scan starts a fresh
                // timer instead of adding to the current one.
                bAddTimer = true;
                bEndTimer = false;

                sTimelogId = "";
                sProjectId = "";
                sSubprojectId = "";
                sTaskId = "";
                sCategoryId = "";
                sProjectName = "";
                sTaskName = "";
                sSubprojectName = "";
                sCategoryName = "";
                sWorkOrderName = "";

                bool bAllocateProjects = true;
                // The prompt text depends on this right: with it only a project scan is asked for,
                // without it a project and then a task.
                if (US != null) bAllocateProjects = US.HasRight(UserSet.UR_PT_NONE);
                InputTextBox_Text = "";
                if (bAllocateProjects) StatusLabel_Text = "Scan another project to add a new timer";
                else StatusLabel_Text = "Scan another project, then a task to add a new timer";
                return true;
            }   //*** add simple timer ***

            //*** add timer with more information ***
            if (sAddTimer.IndexOf('-') == 0) sAddTimer = sAddTimer.Substring(1, sAddTimer.Length - 1);
            sAddTimer = sAddTimer.Trim();
            // Only the first two parts are used. "WO-5-A" gives field "WO" and value "5", while
            // the full text still goes into Desc and UserText3. With no second part, the whole
            // remainder is the field name and the value stays empty.
            string[] aFields = sAddTimer.Split('-');
            string sFieldName = sAddTimer, sFieldValue = "";
            if (aFields != null)
                if (aFields.Length >= 2)
                {
                    sFieldName = aFields[0];
                    sFieldValue = aFields[1];
                }

            string sDbFieldName = "";
            if (!string.IsNullOrEmpty(sFieldName))
                sDbFieldName = new TaskSet(GlobalVars).FieldNameToDbColumn(sFieldName);

            //*** need to scan task number ***
            if (string.IsNullOrEmpty(sFieldValue))
            {
                // Unlike the other exits, this one returns false, so the scan is reported as not
                // handled even though the status asks for a work order.
                InputTextBox_Text = "";
                StatusLabel_Text = "Scan work order now";
                return false;
            }   //*** need to scan task number ***

            //*** need to scan userid and project first ***
            if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sProjectId))
            {
                InputTextBox_Text = "";
                StatusLabel_Text = "Please scan username and project first";
                return true;
            }   //*** need to scan userid and project first ***

            //*** is this particular timer already running ***
            UserSet User = new BaseDataSet(GlobalVars).GetUserSet(sUserId, false);
            TaskSet TimelogSet = new TaskSet(GlobalVars);
            string sSql = "";

            // Single quotes are doubled in both values so they stay inside their SQL string
            // literals. The query finds this user's open timers whose UserText3 equals this exact
            // scan text.
            sSql += "EndTime IS NULL";
            sSql += " AND ";
            sSql += "UserID = '" + sUserId.Replace("'", "''") + "'";
            sSql += " AND ";
            sSql += "UserText3 = '" + sText.Replace("'", "''") + "'";
            // A nonzero count means the same command text already has an open timer for this user,
            // so no second one is created.
            int nRecords = TimelogSet.QuerySql("SELECT GUID FROM Tasks WHERE " + sSql);
            if (nRecords > 0)
            {
                InputTextBox_Text = "";
                StatusLabel_Text = "A timer is already running for: " + sFieldName + "-" + sFieldValue;
                return true;
            }   //*** is this particular timer already running ***

            //*** all good, end of transaction locked out ***
            TaskSet NewTimeLogSet = new TaskSet(GlobalVars);
            // EndTime is left null so the row counts as running and is found by the open-timer
            // query above.
            NewTimeLogSet.CreateRecord();
            NewTimeLogSet.SetValue("EndTime", null);
            NewTimeLogSet.SetValue("UserID", sUserId);
            NewTimeLogSet.SetValue("Username", User.GetName());
            NewTimeLogSet.SetValue("ProjectID", sProjectId);
            NewTimeLogSet.SetValue("SubsystemID", sSubprojectId);
            NewTimeLogSet.SetValue("ProjectTaskID", sTaskId);
            NewTimeLogSet.SetValue("ClientID", sClientId);
            NewTimeLogSet.SetValue("CategoryID", sCategoryId);
            NewTimeLogSet.SetValue("OrganizationID", User.GetParentId());
            NewTimeLogSet.SetValue("UserText1", sDefaultText1);
            NewTimeLogSet.SetValue("UserText2", sDefaultText2);

            // A "Project" field is resolved by name through SetProjectByName, overriding the
            // ProjectID set above. Any other mapped field receives the raw value, and an unmapped
            // field writes nothing extra.
            if (string.Compare(sDbFieldName, "Project", true) == 0) NewTimeLogSet.SetProjectByName(sFieldValue);
            else if (!string.IsNullOrEmpty(sDbFieldName)) NewTimeLogSet.SetValue(sDbFieldName, sFieldValue);

            NewTimeLogSet.SetValue("Desc", sText);
            // UserText3 holds the exact command text; CheckEndAdditionalTimer rebuilds that text
            // to find this timer again.
            NewTimeLogSet.SetValue("UserText3", sText);

            NewTimeLogSet.Update();

            InputTextBox_Text = "";
            StatusLabel_Text = "Timer added " + sFieldName + "-" + sFieldValue;
            return true;
        }   //*** CheckAddTimer() ***

        /// <summary>
        /// Mirror of CheckAddTimer for "ENDTIMER"/"ETIMER". It does not close records itself. It
        /// either queues a project-scan prompt, or collects the GUIDs of the matching open timers
        /// into EndSpecificTimelogIds and sets bEndSpecificTimers.
        /// </summary>
        private bool CheckEndAdditionalTimer(string sText)
        {
            sText = sText.Trim().Replace("\r", "").Replace("\n", "");
            //*** remove space from 'end timer' ***
            if (sText.ToUpper().StartsWith("END TIMER"))
                sText = "ENDTIMER" + sText.Substring("END TIMER".Length);
            string text = sText;

            if (text.ToUpper().IndexOf("ENDTIMER") != 0 && text.ToUpper().IndexOf("ETIMER") != 0)
                return false;

            UserSet US = new UserSet(GlobalVars).GetUserSet(sUserId, false);
            //*** must have user ***
            if (string.IsNullOrEmpty(sUserId) || US == null)
            {
                StatusLabel_Text = "Please scan username first";
                InputTextBox_Text = "";
                return true;
            }   //*** must have user ***

            int nDashPos = text.IndexOf('-');
            // With no dash, nDashPos is -1 and nothing is removed, matching the add-timer parsing.
            string sEndTimer = text.Remove(0, nDashPos + 1);

            //*** end timer by project ***
            if (nDashPos < 0)
            {
                bEndTimer = true;
                // The two flags are exclusive, so a pending add-timer request is cancelled by an
                // end-timer scan.
                bAddTimer = false;

                InputTextBox_Text = "";
                sProjectId = "";
                sTaskId = "";
                CollectRequiredScans(false);        // clear other scans b4 user scans end-timer project
                Prompt prompt = new Prompt();
                prompt.sTitle = "End Timer";
                prompt.sPrompt = "Please scan a project to end a timer";
                // The tag marks the prompt's answer as the project whose timer should end.
                prompt.UserObject1 = TAG_ENDTIMERBYPROJ;
                prompt.sValue = "";
                prompt.sField = "";
                prompt.bScanValue = true;
                Prompts.Insert(0, prompt);      // must run 'before' we would have run another prompt
                return true;
            }   //*** end timer by project ***

            //*** end timer with more information ***
            if (sEndTimer.IndexOf('-') == 0) sEndTimer = sEndTimer.Substring(1, sEndTimer.Length - 1);
            sEndTimer = sEndTimer.Trim();
            string[] aFields = sEndTimer.Split('-');
            string sFieldName = sEndTimer, sFieldValue = "";
            if (aFields != null)
                if (aFields.Length >= 2)
                {
                    sFieldName = aFields[0];
                    sFieldValue = aFields[1];
                }

            string sDbFieldName = "";
            if (!string.IsNullOrEmpty(sFieldName))
                sDbFieldName = new TaskSet(GlobalVars).FieldNameToDbColumn(sFieldName);

            //*** need to scan task number ***
            if (string.IsNullOrEmpty(sFieldValue))
            {
                // The input box is not cleared here, and false reports the scan as unhandled.
                StatusLabel_Text = "Scan work order now";
                return false;
            }   //*** need to scan task number ***

            //*** need user and project first ***
            if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sProjectId))
            {
                InputTextBox_Text = "";
                StatusLabel_Text = "Please scan username and project first";
                return true;
            }   //*** need userid and project first ***

            //*** is this particular timer already running ***
            UserSet User = new BaseDataSet(GlobalVars).GetUserSet(sUserId, false);
            // The end scan is turned into the matching start scan, for example "ENDTIMER-WO-5"
            // into "ADDTIMER-WO-5", so it equals the UserText3 written when the timer was added.
            // The leading keyword is matched ignoring case and keeps lower case when scanned so.
            string sEndKey = sText.ToUpper().IndexOf("ENDTIMER") == 0 ? "ENDTIMER" : "ETIMER";
            string sStartKey = sEndKey == "ENDTIMER" ? "ADDTIMER" : "ATIMER";
            // Only an all-lower-case keyword switches the rebuilt key to lower case. A mixed-case
            // "EndTimer" produces "ADDTIMER", which matches only if the stored add scan was upper
            // case.
            string sScannedKey = sText.Substring(0, sEndKey.Length);
            if (sScannedKey == sScannedKey.ToLower()) sStartKey = sStartKey.ToLower();
            string sStartText = sStartKey + sText.Substring(sEndKey.Length);
            TaskSet TimelogSet = new TaskSet(GlobalVars);
            string sSql = "";

            sSql += "EndTime IS NULL";
            sSql += " AND ";
            sSql += "UserID = '" + sUserId.Replace("'", "''") + "'";
            sSql += " AND ";
            sSql += "UserText3 = '" + sStartText.Replace("'", "''") + "'";
            // The same quoting and filter as the add path, but searching for the rebuilt start
            // text, so only timers started by the matching add command are found.
            int nRecords = TimelogSet.QuerySql("SELECT GUID FROM Tasks WHERE " + sSql);
            if (nRecords > 0)
            {
                int nMatches = 0;

                //*** allows us to collect required userId, projectId, etc. ***
                bEndSpecificTimers = false;
                EndSpecificTimelogIds = null;
                if (!CollectRequiredScans(false)) return true;      // need more scans

                bEndSpecificTimers = true;
                EndSpecificTimelogIds = new List<string>();
                // The GUID rows come from the QuerySql result above; each one is kept only if it
                // loads as a timelog.
                System.Data.DataTable dt = TimelogSet.Tables[0];
                foreach (DataRow dr in dt.Rows)
                {
                    string sTimelogId = dr["GUID"] as string;
                    TaskSet ts = new BaseDataSet(GlobalVars).GetTimelogSet(sTimelogId, false);
                    if (ts != null)
                    {
                        EndSpecificTimelogIds.Add(sTimelogId);
                        nMatches++;
                    }
                }
                if (nMatches > 0)
                {
                    InputTextBox_Text = "";
                    StatusLabel_Text = "Timer ended: " + sFieldName + "-" + sFieldValue;
                    // Example: two open timers for "ADDTIMER-WO-5" give "Timer ended: WO-5
                    // (timers:2)".
                    if (nMatches > 1) StatusLabel_Text += " (timers:" + nMatches.ToString() + ")";
                    return true;
                }
            }   //*** is this particular timer already running ***
            else
            {
                InputTextBox_Text = "";
                StatusLabel_Text = "No timer with this field value: " + sFieldName + "-" + sFieldValue;
                return true;
            }

            // Reached when open rows were found but none loaded as a timelog, so nothing was
            // queued.
            InputTextBox_Text = "";
            StatusLabel_Text = "No timer affected: " + sFieldName + "-" + sFieldValue;
            return true;
        }   //*** CheckEndAdditionalTimer() ***

        /// <summary>
        /// Treats the whole scan as a macro name. An empty id from QueryByName means no macro, and
        /// the scan is left for other handlers.
        /// </summary>
        private bool CheckRunMacro(string sText)
        {
            BarcodeMacroSet macro = new BarcodeMacroSet(GlobalVars);
            string sId = macro.QueryByName(sText);
            if (string.IsNullOrEmpty(sId)) return false;

            //*** match, grab macro ***
            InputTextBox_Text = "";
            StatusLabel_Text = "Macro: " + sText;
            string macroText = macro.GetValue("Macro");

            //*** create array of macros ***
            macroText = macroText.Trim();
            if (!string.IsNullOrEmpty(macroText))
            {
                // Items are split on CR only. Trimming each item afterwards removes a following LF
                // and padding, so "A\r\n B" gives "A" and "B".
                BarcodeMacroItems = cysafen.Globals.StringToArray(macroText, '\r');
                if (BarcodeMacroItems.Count > 0)
                {
                    for (int index = 0; index < BarcodeMacroItems.Count; index++)
                    {
                        string sMacroItem = (string)BarcodeMacroItems[index];
                        sMacroItem = sMacroItem.Trim();
                        BarcodeMacroItems[index] = sMacroItem;
                    }
                    // The macro is marked active only when at least one item exists. An empty
                    // macro still returns true, so its name is consumed without running anything.
                    bIsBarcodeMacro = true;
                    sBarcodeMacro = sText;
                }
            }
            else
            {
                StatusLabel_Text += " (No macro items!)";
            }

            return true;
        }   //*** CheckRunMacro() ***

        /// <summary>
        /// Three commands share one handler. STOPALLTIMERS clears both filters, STOPPROJECTTIMERS
        /// keeps only the project, and STOPSELECTEDTIMERS keeps project and task.
        /// </summary>
        private bool CheckStopTimers(string sText)
        {
            string text = sText;
            bool bStopAllTimers = text.ToUpper().IndexOf("STOPALLTIMERS") == 0;
            bool bStopSelectedTimers = text.ToUpper().IndexOf("STOPSELECTEDTIMERS") == 0;
            bool bStopProjectTimers = text.ToUpper().IndexOf("STOPPROJECTTIMERS") == 0;
            // The non-short-circuit & only combines three booleans here, so the result is the same
            // as with &&.
            if (!bStopAllTimers & !bStopSelectedTimers & !bStopProjectTimers) return false;

            InputTextBox_Text = "";

            //*** get the project and task so user know what we did ***
            string sStopProjectId = sProjectId;
            string sStopTaskId = sTaskId;
            if (bStopProjectTimers) sStopTaskId = "";            // stop stimers by project
            if (bStopAllTimers)
            {
                sStopProjectId = "";
                sStopTaskId = "";
            }

            //*** selected timers needs a project scanned ***
            if (string.IsNullOrEmpty(sProjectId) && bStopSelectedTimers | bStopProjectTimers)
            {
                StatusLabel_Text = "Please scan project first";
                return true;
            }

            //*** set status label ***
            string sStopName = "All users";
            string sProjectName = new BaseDataSet(GlobalVars).GetProjectName(sStopProjectId);
            string sTaskName = new BaseDataSet(GlobalVars).GetProjectTaskName(sStopTaskId);
            // The label shows project and task when both names resolve, only the project when the
            // task name is empty, and otherwise keeps "All users".
            if (!string.IsNullOrEmpty(sProjectName) && !string.IsNullOrEmpty(sTaskName)) sStopName = sProjectName + ", " + sTaskName;
            else if (!string.IsNullOrEmpty(sProjectName)) sStopName = sProjectName;

            //*** for now, we'll stop all timers for everyone if stop timers was scanned ***
            StatusLabel_Text = "Stop timers for: " + sStopName;
            string sResultText = "";
            // The project and task ids chosen above are the filters; an empty id leaves that
            // filter unset for the stop call.
            new TaskSet(GlobalVars).StopAllTimersByValues("", sStopProjectId, sStopTaskId, ref sResultText);
            return true;
        }   //*** CheckStopTimers() ***

        /// <summary>
        /// Runs the configured barcode rules against the scan and the current selections. The
        /// return value tells the caller to skip default handling: it is true whenever the rules
        /// clear bCheckDefaultMacroHandler, whether or not a rule matched.
        /// </summary>
        private bool CheckBarcodeRules(ref string sText, out bool bMatchedBarcodeRule)
        {
            string sErrorMessage = "";
            bMatchedBarcodeRule = false;
            List<string> alsNewScans = new List<string>();
            List<string> alsNewScanTypes = new List<string>();
            bool bCheckDefaultMacroHandler = true;
            // Rules act on an unsaved timelog that already holds the prefix defaults, not on a
            // stored record.
            TaskSet EmptyTimelog = CreateTimelogWithDefaults(false);        // empty timelog pre-filled with prefix default values
            Dictionary<string, string> ScansDictionary = BuildScansDictionary();

            BarcodeRuleSet RuleSet = new BarcodeRuleSet(GlobalVars);
            // sText is passed by ref, so a rule may rewrite the scan the caller goes on to
            // process. Timer start/stop flags and NewPropertyValues are shared fields updated by
            // the call.
            bool bResult = RuleSet.QueryMatchesAndPerformActions(ref sText, EmptyTimelog/*TimeLog*/, ScansDictionary/*alsTypesAndScans*/, nScanSequence,
                ref alsNewScans, ref alsNewScanTypes, out bMatchedBarcodeRule, out bCheckDefaultMacroHandler, ref bTimerStarted, ref bTimerStopped,
                out NewPropertyValues, out sErrorMessage);      //*** true = matched and performed all actions ***
            if (bMatchedBarcodeRule)
            {
                InputTextBox_Text = "";
                if (bResult)
                {
                    string sStatusText = "";
                    foreach (string sNewScan in alsNewScanTypes)
                    {
                        if (!string.IsNullOrEmpty(sStatusText)) sStatusText += ", ";
                        sStatusText += sNewScan;
                    }
                    // The new scan types are joined with ", ", for example "ProjectId, TaskId". A
                    // fallback text covers rules that performed actions without producing scans.
                    if (string.IsNullOrEmpty(sStatusText)) sStatusText += "Successfully performed";
                    StatusLabel_Text = "Barcode rules: " + sStatusText;
                }
                else
                {
                    StatusLabel_Text = "Barcode rules: " + sErrorMessage;
                    StatusLabel_ForeColor = Color.Red;
                }
            }
            return !bCheckDefaultMacroHandler;
        }   //*** CheckBarcodeRules() ***

        /// <summary>
        /// Only non-empty selections become entries, so rules can test key presence to know what
        /// has been scanned. The tool-control id is exposed under the key "InventoryId".
        /// </summary>
        public Dictionary<string, string> BuildScansDictionary()
        {
            Dictionary<string, string> TypesAndScans = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(sUserId)) TypesAndScans.Add("UserId", sUserId);
            if (!string.IsNullOrEmpty(sProjectId)) TypesAndScans.Add("ProjectId", sProjectId);
            if (!string.IsNullOrEmpty(sTaskId)) TypesAndScans.Add("TaskId", sTaskId);
            if (!string.IsNullOrEmpty(sSubprojectId)) TypesAndScans.Add("SubprojectId", sSubprojectId);
            if (!string.IsNullOrEmpty(sTimelogId)) TypesAndScans.Add("TimelogId", sTimelogId);
            if (!string.IsNullOrEmpty(sClientId)) TypesAndScans.Add("ClientId", sClientId);
            if (!string.IsNullOrEmpty(sCategoryId)) TypesAndScans.Add("CategoryId", sCategoryId);
            if (!string.IsNullOrEmpty(sToolControlId)) TypesAndScans.Add("InventoryId", sToolControlId);
            return TypesAndScans;
        }   // BuildScansDictionary()

        /// <summary>
        /// Accepts only the exact commands JOBS-TODAY or JOBS-THISWEEK, compared after Trim and
        /// upper-casing, so " jobs-today" also matches.
        /// </summary>
        private bool CheckShowUpcomingJobs(string sText)
        {
            if (string.IsNullOrEmpty(sText)) return false;

            string sJobsToday = "JOBS-TODAY";
            string sJobsThisWeek = "JOBS-THISWEEK";
            string sCommand = sText.Trim().ToUpper();

            bool bShowJobsToday = sCommand == sJobsToday;
            bool bShowJobsThisWeek = sCommand == sJobsThisWeek;
            if (!bShowJobsToday && !bShowJobsThisWeek) return false;

            InputTextBox_Text = "";

            //*** grab upcoming projects dating through Tomorrow or Next Week ***
            System.DateTime dtEndDate = DateTime.Now;
            // The window runs from now to tomorrow, or to the next week boundary derived from the
            // logged-in user's WeekStart setting.
            if (bShowJobsToday) dtEndDate = cysafen.Globals.GetTomorrow();
            else if (bShowJobsThisWeek) dtEndDate = cysafen.Globals.NextWeek(GlobalVars.UserLogin.WeekStart);
            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            List<ProjectSet> alProjectSets;
            // The last argument and the out list are passed as the query requires. The returned
            // count decides between the popup and the "no jobs" status.
            int nProjects = ProjectSet.QueryByStartDateList(System.DateTime.Now, dtEndDate, sUserId, true, out alProjectSets);
            if (nProjects > 0)
            {
                string sProjectDates = "";
                foreach (ProjectSet projectSet in alProjectSets)
                {
                    if (!string.IsNullOrEmpty(sProjectDates)) sProjectDates += "\r\n";
                    string sName = projectSet.GetName();
                    string sStartDate = projectSet.GetStartDateAsString(true);
                    // Each job becomes one "name, start date" line, with lines joined by CRLF for
                    // the confirmation box.
                    sProjectDates += sName + ", ";
                    sProjectDates += sStartDate;
                }
                // The alert is only queued in MessageBoxAlerts; showing it is left to the code
                // that drains that list.
                MessageBoxAlerts.Add(MessageAlert.SimpleOKConfirmation("Upcoming Jobs", sProjectDates));
                return true;
            }   // show jobs

            StatusLabel_Text = "No upcoming jobs";
            StatusLabel_ForeColor = Color.Red;
            return true;
        }   //*** CheckShowUpcomingJobs() ***

        private bool CheckDiagnostics(string sText)
        {
            if (string.IsNullOrEmpty(sText)) return false;

            string sDiagnosticsOn = "DIAGNOSTICS-ON";
            string sDiagnosticsOff = "DIAGNOSTICS-OFF";
            // Exact match after Trim and upper-casing, so only DIAGNOSTICS-ON and DIAGNOSTICS-OFF
            // are consumed.
            string Text = sText.Trim().ToUpper();

            bool bTurningDiagnosticsOn = Text == sDiagnosticsOn;
            bool bTurningDiagnosticsOff = Text == sDiagnosticsOff;
            if (!bTurningDiagnosticsOn && !bTurningDiagnosticsOff) return false;

            InputTextBox_Text = "";

            if (GlobalVars != null)
            {
                // Both commands clear the collected text and reset the timestamp, so turning
                // diagnostics off also discards what was gathered.
                GlobalVars.bCollectDiagnosticsText = bTurningDiagnosticsOn;
                GlobalVars.sDiagnosticsText = "";
                GlobalVars.LastDiagnosticsTime = System.DateTime.Now;
            }

            if (bTurningDiagnosticsOn) StatusLabel_Text = "Diagnostics on";
            else if (bTurningDiagnosticsOff) StatusLabel_Text = "Diagnostics off";
            StatusLabel_ForeColor = Color.Red;
            return true;
        }   //*** CheckDiagnostics() ***

        /// <summary>
        /// Mag card readers tend to add %track1 and/or ; E? characters to already existing text
        /// Return true if this string is from a mag card reader.
        /// </summary>
        private bool ProcessMagCardReader(string sScan)
        {
            string Scan = sScan;
            int nLength = Scan.Length;
            // Scans shorter than three characters are never treated as card or prefix scans.
            if (nLength >= 3)
            {
                //*** check for track1 pattern ***
                char beginToken = Scan[0];
                char endToken = Scan[nLength - 1];
                // Example: "%B123^DOE?" gives track1 "B123^DOE". A track-1 scan that matches no
                // prefix falls through to false and is not retried as an exact prefix.
                if (beginToken == '%' && endToken == '?')      // Track1 format: %TNUMBER^NAME^DATE^SERVICE_CODE?
                {
                    // IndexOf finds the first '?', so text after an earlier '?' is cut off from
                    // track1.
                    int i = Scan.IndexOf('?');
                    string track1 = Scan.Substring(1, i - 1);   // track1 portion
                    if (ProcessMagCardReader(sScan, track1)) return true;
                }
                //*** just add this prefix as whole scan ***
                else
                {
                    // Any other scan of three or more characters is tried as a whole-string prefix
                    // match.
                    return ProcessExactPrefixScan(sScan);
                }
            }   //*** check for Track1 pattern ***

            return false;
        }   //*** ProcessMagCardReader() ***

        /// <summary>
        /// Times in our TimeTrak timer whenever the mag card info is scanned twice.
        /// </summary>
        /// <param name="sText"></param>
        /// <param name="sTrack1"></param>
        private bool ProcessMagCardReader(string sText, string sTrack1)
        {
            // Prefixes come from the preloaded BarcodePfxSet table, and an empty table means no
            // match.
            int nRecords = BarcodePfxSet.GetNumRecords();
            if (nRecords == 0) return false;

            System.Data.DataTable dt = BarcodePfxSet.Tables[BarcodePfxSet.sDbTable];
            for (int index = 0; index < nRecords; index++)
            {
                //*** match barcode prefix ***
                string sPrefix = dt.Rows[index]["Prefix"].ToString();
                string text1 = sTrack1;
                string text2 = sPrefix;
                text1 = text1.ToLower();
                text2 = text2.ToLower();
                // A case-insensitive substring test: the first prefix in table order found
                // anywhere in track1 wins. An empty prefix matches every track.
                if (text1.IndexOf(text2) >= 0)
                {
                    StartStopMagCardReader(sText, sTrack1, sPrefix);        // adds or deletes timer for this prefix (and all barcode prefixes)
                    return true;
                }
            }   //*** loop through mag reader barcode prefixes ***

            return false;
        }   //*** ProcessMagCardReader() ***

        /// <summary>
        /// A prefix already in CurrentScans is treated as a repeat and only clears the input. A new
        /// prefix is loaded, added to CurrentScans and then toggles its timer: it starts one when
        /// none is running and stops one when it is.
        /// </summary>
        private bool StartStopMagCardReader(string sText, string sTrack1, string sPrefix)
        {
            //*** find currently added card reader ***
            BarcodePfxSet CurrentScan = FindCurrentBarcodeScan(sPrefix);
            if (CurrentScan == null)
            {
                //*** can we add this card reader(check name does fit rule?) ***
                BarcodePfxSet NewPrefix = new BarcodePfxSet(GlobalVars);
                string sValid1 = NewPrefix.QueryByPrefix(sPrefix);
                // QueryByPrefix returning null or empty means the prefix does not load, so nothing
                // is added and false is returned.
                if (sValid1 == null || sValid1.Length == 0) return false;

                //*** add this card reader ***
                AddCurrentBarcodeScan(NewPrefix);
                CurrentScan = NewPrefix;
            }
            else
            {
                InputTextBox_Text = "";
                return true;
            }

            //*** examine added card reader ***
            bool bPrefixDone = false;
            // The scan time is stamped before the toggle. ClearRecentPrefixScan uses it to drop
            // the entry after a minute.
            CurrentScan.SetLastScanned(System.DateTime.Now);
            bool bTimingPrefix = IsTimerRunningForPrefix(CurrentScan);

            if (!bTimingPrefix) CheckStartTimerByPrefix(CurrentScan, "", ref bPrefixDone); 
            else CheckStopTimerByPrefix(CurrentScan, ref bPrefixDone, false); // 'false' = don't check for user-defined properties

            InputTextBox_Text = "";
            UpdateUIScanValues();
            return true;
        }   //*** StartStopMagCardReader() ***

        /// <summary>
        /// Requires the whole scan to equal a prefix, ignoring case. The scan is passed as both
        /// text and track to the shared start/stop logic.
        /// </summary>
        private bool ProcessExactPrefixScan(string sScan)
        {
            int nRecords = BarcodePfxSet.GetNumRecords();
            if (nRecords == 0) return false;

            System.Data.DataTable dt = BarcodePfxSet.Tables[BarcodePfxSet.sDbTable];
            for (int index = 0; index < nRecords; index++)
            {
                //*** match barcode prefix ***
                string sPrefix = dt.Rows[index]["Prefix"].ToString();
                string text1 = sScan;
                string text2 = sPrefix;
                text1 = text1.ToLower();
                text2 = text2.ToLower();
                if (text2 == text1)
                {
                    StartStopMagCardReader(sScan, sScan, sPrefix);        // adds or deletes timer for this prefix (and all barcode prefixes)
                    return true;
                }
            }   //*** loop through mag reader barcode prefixes ***

            return false;
        }   //*** ProcessExactPrefixScan() ***

        /// <summary>
        /// Removes at most one entry per call, the first in list order last scanned more than one
        /// minute ago. Example: 90 seconds gives 1.5 &gt; 1.00, so the entry is deleted. Returning
        /// straight after the delete keeps the loop from running past the shortened list.
        /// </summary>
        private bool ClearRecentPrefixScan()
        {
            int nRecords = CurrentScans.Count;
            for (int index = 0; index < nRecords; index++)
            {
                BarcodePfxSet PrefixSet = (BarcodePfxSet)CurrentScans[index];
                System.TimeSpan dTimeSpan = System.DateTime.Now - PrefixSet.GetLastScanned();
                if (dTimeSpan.TotalMinutes > 1.00)
                {
                    DeleteCurrentBarcodeScan(PrefixSet);
                    UpdateUIScanValues();
                    return true;
                }
            }   //*** find latest scan element ***

            return false;
        }   //*** ClearRecentPrefixScan() ***

        /// <summary>
        /// return the currently scanned userId, projectId, categoryId, and taskId
        /// </summary>
        /// <param name="BarcodePfxSet"></param>
        private void GetPrefixValues(BarcodePfxSet BarcodePfxSet)
        {
            sUserId = BarcodePfxSet.GetValue("UserId");
            sProjectId = BarcodePfxSet.GetValue("ProjectId");
            sCategoryId = BarcodePfxSet.GetValue("CategoryId");
            string sTaskName = "None";
            sTaskId = BarcodePfxSet.GetValue("ProjectTaskId");
            if (sTaskId.Length > 0)
            {
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                if (ProjectTaskSet.QueryById(sTaskId) == 1)
                {
                    sTaskName = ProjectTaskSet.GetValue("Name");
                    sSubprojectId = ProjectTaskSet.GetValue("SubsystemID");
                    sProjectId = ProjectTaskSet.GetValue("ProjectID");
                    sCategoryId = ProjectTaskSet.GetValue("CategoryID");
                }
            }
        }   //*** GetPrefixValues() ***

        /// <summary>
        /// Set the prefix's Project/Task into a single 'Notes' field. 
        /// This is displayed as part of a Select statement for queried timers by prefixes.
        /// </summary>
        /// <param name="BarcodePfxSet"></param>
        private void SetPrefixNotes(BarcodePfxSet BarcodePfxSet)
        {
            BarcodePfxSet.SetValue("Notes", "");                  // '' set this every time b4;

            //*** notes for project ***
            sProjectId = BarcodePfxSet.GetValue("ProjectId");
            if (sProjectId != null && sProjectId.Length > 0)
            {
                string sProjectName = "";
                ProjectSet ProjectSet = new ProjectSet(GlobalVars);
                if (ProjectSet.QueryById(sProjectId) == 1)
                    sProjectName = ProjectSet.GetValue("Name");

                // The task name, when it resolves, overwrites this project name. Example: project
                // "Alpha" with task "Wiring" leaves Notes as "Wiring".
                BarcodePfxSet.SetValue("Notes", sProjectName);      //  just project    
            }

            //*** notes for project task ***
            string sTaskName = "None";
            sTaskId = BarcodePfxSet.GetValue("ProjectTaskId");
            if (sTaskId.Length > 0)
            {
                ProjectTaskSet ts = new ProjectTaskSet(GlobalVars);
                if (ts.QueryById(sTaskId) == 1)
                {
                    sTaskName = ts.GetValue("Name");
                    BarcodePfxSet.SetValue("Notes", sTaskName);     // task name
                }
            }
        }   //*** SetPrefixNotes() ***

        /// <summary>
        /// Applies a prefix's defaults to the user's timelog. With bRunningTimer this is the
        /// currently running one; otherwise it is a record found within the last 60 minutes.
        /// Nothing is written if no user id resolves, the user is inactive, or no such timelog
        /// exists.
        /// </summary>
        private void CheckSetDefaultTimelogValues(BarcodePfxSet BarcodePfxSet, string sText, bool bRunningTimer)
        {
            string sUid = BarcodePfxSet.GetValue("UserID");
            // A prefix without its own user falls back to the current user's id.
            if (sUid == null || sUid.Length == 0) sUid = new UserSet(GlobalVars).GetThisUserId();
            if (sUid == null || sUid.Length == 0) return;

            //*** is current user still active? ***
            UserSet us = new UserSet(GlobalVars);
            us.QueryById(sUid);
            string sUsername = us.GetValue("User");
            string sOrgId = us.GetValue("ParentUID");
            bool bUserActive = Globals.StringToBool(us.GetValue("Active"));
            if (!bUserActive) return;       // this barcode is from an inactive user, let original user finish entry

            //*** edit the timelog ***
            string sTimelogId = "";
            TaskSet tsLogSet = new TaskSet(GlobalVars);
            if (bRunningTimer)
            {
                bool bRunning = tsLogSet.QueryTimingTask(sUid, out sTimelogId);
                if (!bRunning) return;
            }
            else
            {
                bool bFound = tsLogSet.QueryRecentRecord(sUid, 60/*mins*/, out sTimelogId);
                if (!bFound) return;
            }
            tsLogSet.SetValue("UserText1", BarcodePfxSet.GetValue("Text1"));
            tsLogSet.SetValue("UserText2", BarcodePfxSet.GetValue("Text2"));
            tsLogSet.SetValue("UserText3", BarcodePfxSet.GetValue("Text3"));
            tsLogSet.SetValue("Desc", BarcodePfxSet.GetValue("Notes"));
            // Only a finished entry takes the prefix's fixed duration. Its stop time and costs are
            // then recalculated from start time plus that duration.
            if (!bRunningTimer)
            {
                tsLogSet.SetValue("Duration", BarcodePfxSet.GetValue("Duration"));
                tsLogSet.UpdateStopTimeFromStartAndActual();
                tsLogSet.UpdateCostValues();
            }
            string sFieldName = BarcodePfxSet.GetValue("FieldName");
            string sDbFieldName = new TaskSet(GlobalVars).FieldNameToDbColumn(sFieldName);
            // The scanned text goes into the column named by the prefix's FieldName setting.
            tsLogSet.SetValue(sDbFieldName, sText);
            tsLogSet.UpdateCostValues();
            tsLogSet.Update();

            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
            // The task's actual work is recalculated from its timelogs after the update, so the
            // edited duration is counted.
            ProjectTaskSet.CheckUpdateActualWorkFromTimeLogs(tsLogSet.GetValue("ProjectTaskID"));
        }   //*** CheckSetDefaultTimelogValues() ***

        /// <summary>
        /// Syncs a prefix with its user's running timer if there is one. Otherwise it resets the
        /// prefix start time to now and marks it not started. The local sUserId hides the shared
        /// field of the same name.
        /// </summary>
        private void CheckLoadValuesFromRunningTimer(BarcodePfxSet BarcodePfxSet)
        {
            string sUserId = BarcodePfxSet.GetValue("UserID");
            if (sUserId.Length == 0) return;

            string sTimelogID = "";
            TaskSet tlSet = new TaskSet(GlobalVars);
            bool bRunningTimer = tlSet.QueryTimingTask(sUserId, out sTimelogID);
            if (bRunningTimer)
            {
                BarcodePfxSet.SetValue("CategoryID", tlSet.GetValue("CategoryID"));
                BarcodePfxSet.SetValue("ProjectID", tlSet.GetValue("ProjectID"));
                BarcodePfxSet.SetValue("ProjectTaskID", tlSet.GetValue("ProjectTaskID"));
                // SetPrefixNotes refreshes Notes from the copied project and task, and as a side
                // effect updates the shared sProjectId and sTaskId.
                SetPrefixNotes(BarcodePfxSet);
                // The prefix takes the running timer's own start time, so elapsed time counts from
                // when that timer began.
                BarcodePfxSet.SetTimerStarted(Globals.StringToDateTime(tlSet.GetValue("StartTime")));
                BarcodePfxSet.SetValuesScanned(false);
                BarcodePfxSet.SetTimerStarted(true);        // 'false' it not in our form; its the scanner that adds elapsed display
            }
            else
            {
                BarcodePfxSet.SetTimerStarted(System.DateTime.Now);
                BarcodePfxSet.SetTimerStarted(false);       // 'false' it not in our form; its the scanner that adds elapsed display
            }
        }   //*** CheckLoadValuesFromRunningTimer() ***

        /// <summary>
        /// Creates an already finished timelog ending now-plus-duration when the prefix is set to
        /// do so. Like CheckSetDefaultTimelogValues, it skips users that do not resolve or are
        /// inactive.
        /// </summary>
        private void CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet BarcodePfxSet, string sText)
        {
            //*** maybe not supposed to output 'completed' timelog ***
            if (!BarcodePfxSet.GetCompletedTimelog()) return;

            //*** get userid ***
            string sUserId = BarcodePfxSet.GetValue("UserID");
            if (sUserId == null || sUserId.Length == 0) sUserId = new UserSet(GlobalVars).GetThisUserId();
            if (sUserId == null || sUserId.Length == 0) return;

            //*** is current user still active? ***
            UserSet us = new UserSet(GlobalVars);
            us.QueryById(sUserId);
            string sUserName = us.GetValue("User");
            string sOrgId = us.GetValue("ParentUID");
            bool bUserActive = Globals.StringToBool(us.GetValue("Active"));
            if (!bUserActive) return;       // this barcode is from an inactive user, let original user finish entry

            //*** add required timelog values ***
            DateTime dtNow = DateTime.Now;
            // The start time is stored as local short date plus long time text.
            string sStartTime = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();
            double nScanHours = ((double)Globals.StringToLong(BarcodePfxSet.GetValue("Duration")) / 3600);
            string sScanDuration = nScanHours.ToString("F2");

            string sProjectId = BarcodePfxSet.GetValue("ProjectID");
            string sCategoryId = BarcodePfxSet.GetValue("CategoryID");
            string sProjectTaskId = BarcodePfxSet.GetValue("ProjectTaskID");
            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            ProjectSet.QueryById(sProjectId);
            string sClientId = ProjectSet.GetValue("ClientID");
            // A task that loads exactly once replaces the project, client and category ids.
            // sSubprojectId here is the shared field, not a local: it changes for later scans but
            // is not written to this timelog.
            if (sProjectTaskId.Length > 0)
            {
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                if (ProjectTaskSet.QueryById(sProjectTaskId) == 1)
                {
                    sProjectId = ProjectTaskSet.GetValue("ProjectID");
                    sSubprojectId = ProjectTaskSet.GetValue("SubsystemID");
                    sClientId = ProjectTaskSet.GetValue("ClientID");
                    sCategoryId = ProjectTaskSet.GetValue("CategoryID");
                }
            }

            //*** create and add timelog ***
            TaskSet NewTimelogSet = new TaskSet(GlobalVars);
            // The set is filled before CreateRecord. An empty returned GUID means no record was
            // created, and the method stops.
            NewTimelogSet.Fill();
            string sGuid = NewTimelogSet.CreateRecord();
            if (sGuid == null || sGuid.Length == 0) return;
            NewTimelogSet.SetValue("Username", sUserName);
            NewTimelogSet.SetValue("UserID", sUserId);
            NewTimelogSet.SetValue("OrganizationID", sOrgId);
            NewTimelogSet.SetValue("ProjectID", sProjectId);
            NewTimelogSet.SetValue("ClientID", sClientId);
            NewTimelogSet.SetValue("ProjectTaskID", sProjectTaskId);
            NewTimelogSet.SetValue("CategoryID", sCategoryId);
            NewTimelogSet.SetValue("UserText1", BarcodePfxSet.GetValue("Text1"));
            NewTimelogSet.SetValue("UserText2", BarcodePfxSet.GetValue("Text2"));
            NewTimelogSet.SetValue("UserText3", BarcodePfxSet.GetValue("Text3"));
            NewTimelogSet.SetValue("Desc", BarcodePfxSet.GetValue("Notes"));
            NewTimelogSet.SetValue("Duration", BarcodePfxSet.GetValue("Duration"));
            NewTimelogSet.SetValue("StartTime", sStartTime);
            NewTimelogSet.SetValue("Modified", sStartTime);
            // The stop time is derived from StartTime plus Duration, so both must be set before
            // this call.
            NewTimelogSet.UpdateStopTimeFromStartAndActual();

            // The scanned text is written to the FieldName column only when there is text; an
            // empty scan leaves that column at its default.
            if (sText != null && sText.Length > 0)
            {
                string sFieldName = BarcodePfxSet.GetValue("FieldName");
                string sDbFieldName = new TaskSet(GlobalVars).FieldNameToDbColumn(sFieldName);
                NewTimelogSet.SetValue(sDbFieldName, sText);
            }

            NewTimelogSet.UpdateCostValues();
            NewTimelogSet.Update();

            ProjectTaskSet PTS = new ProjectTaskSet(GlobalVars);
            // The task's actual work is recalculated so the new completed entry is included.
            PTS.CheckUpdateActualWorkFromTimeLogs(NewTimelogSet.GetValue("ProjectTaskID"));

            InputTextBox_Text = "";

            //*** remove this userId filter (if present) ***
            CheckRemoveUserFilter(sUserId);

            // Stamping the scan time keeps the prefix from being aged out by ClearRecentPrefixScan
            // for another minute.
            BarcodePfxSet.SetLastScanned(System.DateTime.Now);
        }   //*** CheckCreateCompletedTimeLogByPrefix() ***
    }
}
