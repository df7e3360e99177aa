using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.ComponentModel;
using cysafen;

/* 
BarcodeScannerTricks
This app is for using a handheld barcode or RFID scanner in a Windows laptop, to scan:
- Employee: Select an employee name for timesheets
- Project: Select a project, work order, job number, or other number to log hours to
- Task: Select an activity under the project for labor tracking
- Inventory: Select an inventory item for inventory tracking according to labor
- Expenses: Select a frequently used expense that is not an SKU but a one-time purchase
- Tool: Scan a tool for use with a Tool Control object for check-out and check-in of major tools
*/

namespace bcdata
{
    //****************************************************************
    public partial class BcData
    {
        //****************************************************************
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

        //================================================================
        public enum ShotTimerState
        {
            None,        // no shot clock configured
            Normal,      // positive seconds remaining
            Yellow,      // past target but before red zone (< 10% over budget)
            Red,         // past red zone but before flashing (10% to 50% over budget)
            RedFlashing  // past 50% over budget — flashing red background
        }

        //============================================================
        // Process prefix scanned values for one timelog event
        // e.g. [u, p, etc.
        // Called from TextBox text changed event.
        void ProcessPrefixScans(string sScan, ArrayList Prefixes, ArrayList Strings)
        {
            // Prefixes and Strings are parallel lists. Strings must hold at least as many entries
            // as Prefixes, or the indexer throws.
            int iLoop1 = 0, iCount1 = Prefixes.Count;
            for (; iLoop1 < iCount1; iLoop1++)
            {
                string sPrefix = Prefixes[iLoop1].ToString();
                string sString = Strings[iLoop1].ToString();

                // A prefix already in CurrentScans is reused, matched without regard to case, so
                // scanning the same prefix again updates that entry instead of adding a second
                // one.
                BarcodePfxSet BarcodePfxSet = FindCurrentBarcodeScan(sPrefix);
                if (BarcodePfxSet == null)
                {
                    BarcodePfxSet = new BarcodePfxSet(GlobalVars);
                    BarcodePfxSet.SetValue("Prefix", sPrefix);//stores text, and used in the query
                    string sMnemonic = BarcodePfxSet.QueryByPrefix(sPrefix);//returns the mnemonic, which is used in the switch
                    // A prefix with no mnemonic ends the whole batch. Later prefixes are skipped
                    // and the text box keeps its text.
                    if (sMnemonic == null || sMnemonic.Length == 0)
                    {
                        if (sPrefix == "[unknown]")
                        {
                            return;//don't repeatedly process this error and don't add it to the list!
                        }
                        return;
                    }

                    //The first new barcode pfx always added when an item was completed.
                    CurrentScans.Add(BarcodePfxSet);
                    GetPrefixValues(BarcodePfxSet);//this is how we assign group_id
                    UpdateUIScanValues();//copy from ArrayList using global ids, to TextBox values. And various labels.
                }
                bool bAnyScanMatched = false;//this bool is used at the bottom to clear the barcode string after a bad scan.
                bool bActiveScanMatched = false;//this bool is used at the bottom to clear the barcode string after a good scan.
                // The scan time is stamped on both new and reused sets before the scan is matched,
                // so it is set even when the match fails.
                BarcodePfxSet.SetLastScanned(DateTime.Now);
                string sScanMinorLower = sString;
                sScanMinorLower = sScanMinorLower.ToLower();

                ProcessPrefixScan(BarcodePfxSet, sString, ref bAnyScanMatched, ref bActiveScanMatched);
                // One unmatched scan stops the batch and leaves the text box as it is, so the
                // clear below only runs when every prefix matched.
                if (bAnyScanMatched == false) return;//abort the rest of this scan (no sub-dingbat processes matched).
            }

            //text box is cleared only if ALL the scans matched.
            InputTextBox_Text = "";//clears the text box so the cursor is in position for the next barcode scan
            UpdateUIScanValues();
        }

        //============================================================
        // Show current barcode scan values
        public BarcodePfxSet FindCurrentBarcodeScan(string sFindPrefix)
        {
            // Find if a barcode scan exists in current scans
            foreach (BarcodePfxSet s in CurrentScans)
            {
                string sPrefix = s.GetValue("Prefix");
                // The third argument makes the comparison ignore case. The first match wins, and
                // an empty list gives null.
                if (string.Compare(sFindPrefix, sPrefix, true) == 0) return s;
            }
            return null;
        }

        //============================================================
        // Add a barcode scan to list of scans for the current timelog record
        public void AddCurrentBarcodeScan(BarcodePfxSet BarcodePfxSet)
        {
            // IndexOf keeps the same entry from being listed twice.
            int iIndex = CurrentScans.IndexOf(BarcodePfxSet);
            if (iIndex >= 0) return;//already added

            CurrentScans.Add(BarcodePfxSet);
        }

        //============================================================
        // Remove a barcode scan from the list of scans for the current timelog record
        public void DeleteCurrentBarcodeScan(BarcodePfxSet BarcodePfxSet)
        {
            int iIndex = CurrentScans.IndexOf(BarcodePfxSet);
            // Removing an entry that isn't listed does nothing.
            if (iIndex < 0) return;//not found, program error. Abort.
            CurrentScans.RemoveAt(iIndex);
        }

        //============================================================
        // Check if task is currently timing, called when the user presses the timer button
        bool CheckStopTimer()//work is complete, stop the timer.
        {
            string sMsg = "";
            // The return value is whether a timer was running before this call. When it was, the
            // stop writes that timelog's id into sTimelogId.
            bool bTimerRunning = (new TaskSet(GlobalVars)).IsTimerRunning(sUserId, ref sMsg, false);//don't show window, cli
            if (bTimerRunning) (new TaskSet(GlobalVars)).StopTimerByUser(sUserId, false, false, ref sTimelogId);
            return bTimerRunning;
        }

        //****************************************************
        // Reads the shot timer configuration from the ProjectTask record.
        void SetupShotTimerFromTask(string sProjectTaskId)
        {
            // Reset first, so that a missing task id, a failed query or a task without a setting
            // leaves no shot clock from the previous task.
            dShotTimerSeconds = 0;
            bShotTimerUseHoursFormat = false;
            if (string.IsNullOrEmpty(sProjectTaskId)) return;
            ProjectTaskSet taskSet = new ProjectTaskSet(GlobalVars);
            // Anything other than exactly one matching record is treated as no task.
            if (taskSet.QueryById(sProjectTaskId) != 1) return;
            bool bUseHoursFormat;
            dShotTimerSeconds = taskSet.GetShotTimerSeconds(out bUseHoursFormat);
            bShotTimerUseHoursFormat = bUseHoursFormat;
        }

        //****************************************************
        // Returns the appropriate shot timer state for the current countdown/elapsed values.
        public static ShotTimerState GetShotTimerState(double dRemainingSeconds, double dOriginalSeconds)
        {
            // A zero or negative budget always means no shot clock, whatever the remaining time.
            // This is why SetupShotTimerFromTask resets to 0 before it reads the task.
            if (dOriginalSeconds <= 0) return ShotTimerState.None;
            // Zero remaining counts as Normal, so overtime only begins below zero.
            if (dRemainingSeconds >= 0)   return ShotTimerState.Normal;  // positive countdown
            // For an original budget of 600 s: remaining -30 is Yellow, -100 is Red and -301 is
            // RedFlashing. The tests are strict, so exactly -60 is still Yellow and exactly -300
            // is still Red.
            if (dRemainingSeconds < -0.5 * dOriginalSeconds) return ShotTimerState.RedFlashing;  // > 50% overtime
            if (dRemainingSeconds < -0.1 * dOriginalSeconds) return ShotTimerState.Red;           // 10–50% overtime
            return ShotTimerState.Yellow;   // 0–10% overtime
        }

        #region Check stop start timer
        //============================================================
        // Check if conditions are satisfied to start the timer, called after each non-timer scan
        bool CheckCanStartTimer()
        {
            bStartTimer = false;
            if (string.IsNullOrEmpty(sUserId)) return false;

            // The rights checks use the shared global user set, not a fresh query of this user.
            UserSet UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            bool bCanLogToAnyCategory = UserSet.HasRight(sUserId, UserSet.UR_CT_NONE);
            if (bCanLogToAnyCategory == false)
            {
                if (HasCategoryId() == false) return false;
            }
                    
            bool bCanLogToAnyProject = UserSet.HasRight(sUserId, UserSet.UR_PR_NONE);
            bool bCanLogToAnySubproject = UserSet.HasRight(sUserId, UserSet.UR_SP_NONE);
            bool bCanLogToAnyTask = UserSet.HasRight(sUserId, Globals.UR_PT_NONE);

            // A project is needed when either the project right or the task right is missing. A
            // project that comes only from the chosen task also counts.
            if (bCanLogToAnyProject == false || bCanLogToAnyTask == false)
            {
                if (HasProjectId() == false) return false;
            }

            if (bCanLogToAnySubproject == false)
            {
                if (HasSubprojectId() == false) return false;
            }

            if (bCanLogToAnyTask == false)
            {
                if (string.IsNullOrEmpty(sTaskId)) return false;
            }

            // When a task is chosen, a true result from CheckProjectControl blocks the start
            // before required scans are even checked.
            if (!string.IsNullOrEmpty(sTaskId))
            {
                if (CheckProjectControl()) return false;
                // Check if all required scans have been completed
                if (CollectRequiredScans(true))
                {
                    bStartTimer = true;
                    return true;
                }
            }

            // A project alone may start the timer only for users who may log to any task.
            if (!string.IsNullOrEmpty(sProjectId) && bCanLogToAnyTask)
            {
                if (CheckProjectControl()) return false;
                if (CollectRequiredScans(true))
                {
                    bStartTimer = true;
                    return true;
                }
            }

            // This is reached when neither branch above started the timer. Required scans alone
            // decide here, so a user with every right can start without any project or task.
            if (CollectRequiredScans(true))//first check if all required barcode actions have happened.
            {
                bStartTimer = true;
                return true;
            }

            // Returning true with bStartTimer false means the rights checks passed but the
            // required scans are not complete yet. Callers must read bStartTimer, not only the
            // return value.
            bStartTimer = false;
            return true;
        }

        //============================================================
        // Check if timelog has a category, whether directly on the timelog or inferred from the task
        bool HasCategoryId()
        {
            // A category set directly on the timelog wins. Otherwise the task's own category
            // satisfies the rule, which means a task scan can stand in for a category scan.
            if (!string.IsNullOrEmpty(sCategoryId)) return true;
            if (!string.IsNullOrEmpty(sTaskId))  
            {
                ProjectTaskSet ProjectTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId,false);
                if (ProjectTaskSet != null) 
                {
                    string sTaskCategoryId = ProjectTaskSet.GetCategoryId();
                    if (!string.IsNullOrEmpty(sTaskCategoryId)) return true;
                }
            }
            return false;
        }

        //============================================================
        // Check if timelog has a project, whether directly on the timelog or inferred from the task
        bool HasProjectId()
        {
            // Same fallback as HasCategoryId: a task that belongs to a project counts as having a
            // project.
            if (!string.IsNullOrEmpty(sProjectId)) return true;
            if (!string.IsNullOrEmpty(sTaskId))  
            {
                ProjectTaskSet ProjectTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId,false);
                if (ProjectTaskSet != null) 
                {
                    string sTaskProject = ProjectTaskSet.GetProjectId();
                    if (!string.IsNullOrEmpty(sTaskProject)) return true;
                }
            }
            return false;
        }

        //============================================================
        // Check if timelog has a subproject, whether directly on the timelog or inferred from the task
        bool HasSubprojectId()
        {
            // Same fallback as HasCategoryId: the task's subproject counts as a subproject on the
            // timelog.
            if (!string.IsNullOrEmpty(sSubprojectId)) return true;
            if (!string.IsNullOrEmpty(sTaskId))  
            {
                ProjectTaskSet ProjectTaskSet = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId,false);
                if (ProjectTaskSet != null) 
                {
                    string sTaskSubProject = ProjectTaskSet.GetSubprojectId();
                    if (!string.IsNullOrEmpty(sTaskSubProject)) return true;
                }
            }
            return false;
        }

        //============================================================
        // Check if conditions are satisfied to stop the timer
        void CheckCanStopTimer()
        {
            bStopTimer = false;
        }
        #endregion
        #region compare and limit
        //============================================================
        // Check if sufficient conditions are satisfied to start the timer. Called to show error message even if timer did not start.
        bool GetCanStartTimerErrorMsg(out string sCanStartTimerError)
        {
            sCanStartTimerError = "";
            UserSet UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            // The return value is true only when a message was produced. The one case is a user
            // without the any-category right who picked a task that has no category and scanned
            // none.
            bool bCanLogToAnyCategory = UserSet.HasRight(sUserId, UserSet.UR_CT_NONE);
            if (bCanLogToAnyCategory == false)
            {
                if (HasCategoryId() == false)
                {
                    if (!string.IsNullOrEmpty(sTaskId)) 
                    {
                        sCanStartTimerError = "Please scan a category to proceed";
                        return true;
                    }
                }
            }
            return false;
        }

        //============================================================
        // Check for task change
        bool CheckCanSwitchTasks(string sNewTaskId, string sCurrentTaskId, 
                    out string sCanStartTimerError)
        {
            sCanStartTimerError = "";
            // Switching is allowed only when no required-scan records are loaded. With any such
            // record present, the user must scan STOP first.
            ReadRequiredScans(false);
            if (BarcodeReqSet == null) return true;
            if (BarcodeReqSet.GetNumRecords() == 0) return true;
            DataTable BarcodeReqSetDataTable = BarcodeReqSet.Tables[BarcodeReqSet.sDbTable];
            if (BarcodeReqSetDataTable == null) return true;

            sCanStartTimerError = "You cannot switch to a new task. Scan STOP to end this timer first.";
            return false;
        }
        #endregion
        #region other
        //============================================================
        // Get totals, see what they have booked for the shift so far.
        string GetShiftTotalHours()
        {
            // The shift is taken as a fixed window from 13 hours before now to 1 hour after. At
            // 18:00 it covers 05:00 to 19:00, so work from an earlier day's late shift can be
            // counted in.
            if (sUserId.Length == 0) return "";
            UserSet UserSet = new UserSet(GlobalVars);
            if (UserSet.QueryById(sUserId) == 0) return "";

            TaskSet TaskSet = new TaskSet(GlobalVars);
            DateTime dtStart = DateTime.Now - new TimeSpan(0,13,0,0);//13 hours before now
            DateTime dtEnd   = DateTime.Now + new TimeSpan(0,1,0,0);//one hour after now
            double dHours = TaskSet.QueryTotalByDbColumn("Tasks.Duration",dtStart,dtEnd,
                                                         sUserId,"","","","","","");
            // F2 always shows two decimals, so 7.5 becomes "7.50".
            string sHours = dHours.ToString("F2");

            return String.Format("Shift total: {0} hours",sHours);
        }
        #endregion
        #region Get Resource stream
        //============================================================
        public MemoryStream GetResourceMemoryStream(string sEmbeddedResourceName)
        {
            //Utility to get a resource memorystream out of an assembly.
            //usage: Stream s = GetResourceMemoryStream( "images/mui/addnew.gif" );
            //returns null if not found
            //memory must be freed by the caller

            try
            {
                Type ProgType = this.GetType();
                System.Reflection.Assembly Assembly = ProgType.Assembly;
                string[] stringlist = Assembly.GetManifestResourceNames();
                // The exact name is tried first. Only when that fails, and the name lacks the
                // "bcdata." prefix, is the prefixed name tried, so both "x.wav" and "bcdata.x.wav"
                // resolve.
                Stream Stream = Assembly.GetManifestResourceStream(sEmbeddedResourceName);

                //If the EmbeddedResourceName didn't start with "bcdata.", prefix the assembly name and try again.
                if (Stream == null && sEmbeddedResourceName.StartsWith("bcdata.") == false)
                    Stream = Assembly.GetManifestResourceStream("bcdata." + sEmbeddedResourceName);

                if (Stream == null) return null;
                MemoryStream MemoryStream = new MemoryStream();
                // After CopyTo the stream position is at the end. ToArray is unaffected, but a
                // caller that reads the stream must reset Position to 0 first.
                Stream.CopyTo(MemoryStream);
                return MemoryStream;
            }
            catch (Exception e)
            {
                // Any failure, including a null name, gives null just as a missing resource does.
                string s = e.Message;
                return null;
            }
        }
        #endregion
        #region GetSoundBase64String
        //============================================================
        public string GetSoundBase64String(string sEmbeddedResourceName)
        {
            //Utility to get a sound resource as a Base64 wav data URL
            //usage: string shot = GetSoundBase64String("thingy.wav");

            try
            {
                MemoryStream MemoryStream = GetResourceMemoryStream(sEmbeddedResourceName);
                if (MemoryStream == null) return null;
                byte[] byteArray = MemoryStream.ToArray();
                // An empty resource gives null rather than a data URL with no payload.
                if (byteArray == null || byteArray.Length == 0) return null;
                string s = Convert.ToBase64String(byteArray);
                // The result is a complete data URL: the "data:audio/wav;base64," header followed
                // by the Base64 bytes, usable directly as an audio source.
                s = "data:audio/wav;base64," + s;
                return s;
            }
            catch (Exception e)
            {
                string s = e.Message;
                return null;
            }
        }
        #endregion
        #region Get values from the running timer
        //==========================================
        // Refresh the current values from the timelog of the employee's running timer.
        public void UpdateValuesFromRunningTimer()
        {
            if (string.IsNullOrEmpty(sUserId)) return;
            string sMsg = "";
            TaskSet TaskSet = new TaskSet(GlobalVars);
            bool bTimerRunning = TaskSet.QueryTimingTask(sUserId, ref sMsg);
            // When no timer is running, the current ids are left exactly as they were, not
            // cleared.
            if (bTimerRunning == false) return;

            sTimelogId      = TaskSet.GetGUID();
            sProjectId      = TaskSet.GetValue("ProjectID");
            // The timelog column SubsystemID is the one that fills the subproject id.
            sSubprojectId   = TaskSet.GetValue("SubsystemID");
            sClientId       = TaskSet.GetValue("ClientID");
            sCategoryId     = TaskSet.GetValue("CategoryID");
            sWorkOrderId    = TaskSet.GetValue("WorkOrderID");
            // The task id is taken last and as it is stored, without checking that it belongs to
            // the project read above.
            sTaskId         = TaskSet.GetValue("ProjectTaskID");
        }
        #endregion
        #region Diagnostics
        //*********************************************
        public void CollectDiagnosticsText(string sText,
                            bool bNewLineBefore = false)//display on the form's diagnostic area
        {
            if (GlobalVars != null) GlobalVars.CollectDiagnosticsText(sText, bNewLineBefore);
        }
        #endregion
        #region Tap To Start
        //****************************************************
        // From main Tap To Start form
        public static TypeConverter.StandardValuesCollection GetScannableListChoices()
        {
            List<TreeListItem> TopLevel1Items = new List<TreeListItem>();

            // The order here is the order of the list. "None of these" is kept last.
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_USER, SCANNABLE_USER, Images.GetImageStatic(Images.RECORD_USER_ENABLED), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_PROJ, SCANNABLE_PROJ, Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_TASK, SCANNABLE_TASK, Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_INVT, SCANNABLE_INVT, Images.GetImageStatic(Images.RECORD_INVENTORY_ENABLED), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_EXPT, SCANNABLE_EXPT, Images.GetImageStatic(Images.RECORD_EXPENSE_ENABLED), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_TOOL, SCANNABLE_TOOL, Images.GetImageStatic(Images.RECORD_TOOLCONTROL_ENABLED),0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_REPT, SCANNABLE_REPT, Images.GetImageStatic(Images.CUSTOMREPORT), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_SCPT, SCANNABLE_SCPT, Images.GetImageStatic(Images.RECORD_SCRIPT_ENABLED), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_RFID, SCANNABLE_RFID, Images.GetImageStatic(Images.BARCODE), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_CATR, SCANNABLE_CATR, Images.GetImageStatic(Images.RECORD_CATEGORY_ENABLED), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_SUBP, SCANNABLE_SUBP, Images.GetImageStatic(Images.RECORD_SUBPROJECT_ENABLED), 0));
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_CLNT, SCANNABLE_CLNT, Images.GetImageStatic(Images.RECORD_CLIENT_ENABLED), 0));
            // Text and value are the same label string, so changing the wording of a SCANNABLE_
            // constant also changes the value this list hands back.
            TopLevel1Items.Add(new TreeListItem(SCANNABLE_NONE, SCANNABLE_NONE, Images.GetImageStatic(Images.DELETE), 0));

            System.ComponentModel.TypeConverter.StandardValuesCollection StdValuesCollection =
                new TypeConverter.StandardValuesCollection(TopLevel1Items);
            return StdValuesCollection;
        }

        //================================================
        // From main program, called only once, we convert these to raw HTML later when we know what tag properties we need.
        public List<TapToStartItem> BuildPrimaryTapToStartItems() 
        {
            List<TapToStartItem> TapToStartItemList = new List<TapToStartItem>();

            // Get values to see if we need to display Project Task or Subproject tree views
            bool bCanLogToAnyTask = true;
            bool bCanLogToAnySubproject = false;
            if (!string.IsNullOrEmpty(sUserId))
            {
                UserSet UserSet = new UserSet(GlobalVars);
                UserSet.QueryById(sUserId);
                bCanLogToAnyTask = UserSet.HasRight(sUserId, Globals.UR_PT_NONE);
                bCanLogToAnySubproject = !UserSet.HasRight(sUserId, UserSet.UR_SP_NONE);
            }

            // Timer start/stop first, so when user taps a tag it returns to current project confirmation.

            bTimerRunning = (new TaskSet(GlobalVars)).IsTimerRunning(sUserId, ref sTimerStatus, true);
            if (bTimerRunning) //true, show the user's info in the label like a sign-in sheet
            {
                TapToStartItemList.Add(new TapToStartItem(cysafen.Images.TIMER_STOP_ENABLED, "Timer", sTimerStatus,
                    TAPTOSTART_STOP_TIMER, TAPTOSTART_STOP_TIMER, typeof(BcData), typeof(TreeListItem),
                    typeof(BcData).ToString(),"OnClickTapToStartItem"));
            }
            else 
            {
                sTimerStatus = "Not running";
                // With no employee chosen, the status explains why the timer can't be started.
                if (string.IsNullOrEmpty(sUserId)) sTimerStatus = "No employee selected";
                TapToStartItemList.Add(new TapToStartItem(cysafen.Images.TIMER_START_ENABLED, "Timer", sTimerStatus,
                                    TAPTOSTART_START_TIMER, TAPTOSTART_START_TIMER, typeof(BcData), typeof(TreeListItem),
                                    typeof(BcData).ToString(),"OnClickTapToStartItem"));
            }
            // "--" is a separator item between groups.
            TapToStartItemList.Add(new TapToStartItem("--"));

            //******************************
            // Next: Select the employee performing the timesheet functions. All work functions book labor to this person. Not the person capturing the data.
            TapToStartItemList.Add(new TapToStartItem(cysafen.Images.RECORD_USER_ENABLED, new cysafen.UserSet(GlobalVars).sDisplayName,sUserName,sUserId,
                            "Employee", typeof(cysafen.UserSet), typeof(TreeListItem),
                            (new cysafen.UserSet(GlobalVars)).sDbTable,"OnClickTapToStartItem"));
            
            //******************************
            // Next: Choose the project
            TapToStartItemList.Add(new TapToStartItem(cysafen.Images.RECORD_PROJECT_ENABLED, new cysafen.ProjectSet(GlobalVars).sDisplayName,sProjectName,sProjectId,
                            "Job, Work Order, or Project", typeof(cysafen.ProjectSet), typeof(TreeListItem),
                            (new cysafen.ProjectSet(GlobalVars)).sDbTable,"OnClickTapToStartItem"));
                        
            //******************************
            // Next: Choose the subproject if the user has the right
            if (bCanLogToAnySubproject && (new SubprojectSet(GlobalVars)).QueryHasRecords())
                TapToStartItemList.Add(new TapToStartItem(cysafen.Images.RECORD_SUBPROJECT_ENABLED, new cysafen.SubprojectSet(GlobalVars).sDisplayName,sSubprojectName,sSubprojectId,
                                SCANNABLE_SUBP, typeof(cysafen.SubprojectSet), typeof(TreeListItem),
                                (new cysafen.SubprojectSet(GlobalVars)).sDbTable,"OnClickTapToStartItem"));
                        
            //******************************
            // Next: Choose the task
            if ((new ProjectTaskSet(GlobalVars)).QueryHasRecords())
                TapToStartItemList.Add(new TapToStartItem(cysafen.Images.RECORD_PROJECTTASK_ENABLED, new cysafen.ProjectTaskSet(GlobalVars).sDisplayName,sTaskName,sTaskId,
                                "Task, Activity, Process Step", typeof(cysafen.ProjectTaskSet), typeof(TreeListItem),
                                (new cysafen.ProjectTaskSet(GlobalVars)).sDbTable,"OnClickTapToStartItem"));

            //******************************
            //Expense:
            TapToStartItemList.Add(new TapToStartItem("--"));
            if ((new InventorySet(GlobalVars)).QueryHasRecords())
                TapToStartItemList.Add(new TapToStartItem(cysafen.Images.RECORD_INVENTORY_ENABLED, new cysafen.InventorySet(GlobalVars).sDisplayName,sInventoryName,sToolControlId,
                                "Inventory", typeof(cysafen.InventorySet), typeof(TreeListItem),
                                (new cysafen.InventorySet(GlobalVars)).sDbTable,"OnClickTapToStartItem"));
                        
            if ((new ExpenseTemplateSet(GlobalVars)).QueryHasRecords())
                TapToStartItemList.Add(new TapToStartItem(cysafen.Images.RECORD_EXPENSE_ENABLED, new cysafen.ExpenseTemplateSet(GlobalVars).sDisplayName,"","",
                                "Expense", typeof(cysafen.ExpenseTemplateSet), typeof(TreeListItem),
                                (new cysafen.ExpenseTemplateSet(GlobalVars)).sDbTable,"OnClickTapToStartItem"));
                        
            //******************************
            // Next: Choose the category
            if ((new CategorySet(GlobalVars)).QueryHasRecords())
                TapToStartItemList.Add(new TapToStartItem(cysafen.Images.RECORD_CATEGORY_ENABLED, new cysafen.CategorySet(GlobalVars).sDisplayName,sCategoryName,sCategoryId,
                                "Employee", typeof(cysafen.CategorySet), typeof(TreeListItem),
                                (new cysafen.CategorySet(GlobalVars)).sDbTable,"OnClickTapToStartItem"));
                        
            return TapToStartItemList;
        }

        //============================================================
        // Builds the mini HTML tree of choices for a clicked tap-to-start item.
        // Record types get their scannable records; otherwise the timer choices are shown.
        // Returns Base64 image URLs so the browser can show enabled/disabled state.
        public string GetTapToStartItemsAsMiniHtmlTreeView(
                string sItemObjectType, 
                string sItemPropertyType,
                string sItemDbTable, 
                string sItemText, 
                string sItemValue, 
                string sItemValueId,
                string OnClickFunction,
                string OnDragStartFunction,
                out string sError)
        {
            sError = "";

            // Project task special case: queried by the current project/subproject, so the dropdown reflects
            // every activity for THIS project rather than just the task loaded into the running timelog.
            if (sItemObjectType == typeof(ProjectTaskSet).ToString())
            {
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                ProjectTaskSet.QueryByValues("", sProjectId, sSubprojectId, new DateTime(0), new DateTime(0),
                                            false, false, "", false);
                string sHtml = ProjectTaskSet.GetComboBoxListChoicesAsMiniHtmlTreeView(
                                    OnClickFunction, OnDragStartFunction, out sError);
                return sHtml;
            }

            sError = "";
            bool bIsTimelogRecord = false;
            bool bIsWorkcellRecord = false;
            bool bIsWidgetRecord = false;
            bool bHasStandardQueries = false;
            Type RecordType = BaseDataSet.GetRecordInfoFromContentType(sItemObjectType,
                                                                out bIsTimelogRecord,
                                                                out bIsWorkcellRecord,
                                                                out bIsWidgetRecord,
                                                                out bHasStandardQueries);
            // The content type is tried first, then the table name, so either one is enough to
            // identify a record type.
            if (RecordType == null) RecordType = new BaseDataSet(GlobalVars).GetRecordInfoFromTable(sItemDbTable);

            // Most cases the scannable tags have records.
            if (RecordType != null)
                return GetRecordItemsAsMiniHtmlTreeView(sItemObjectType, sItemDbTable, OnClickFunction, OnDragStartFunction, out sError);

            // Or else there are no records to query (change ID, start/stop timer) and we have to show only whatever is needed.
            // This formats the programmatically chosen things the user can do.
            List<TreeListItem> TapToStartTimerChoices = GetTapToStartTimerChoices(sItemValueId);

            if (TapToStartTimerChoices != null)
            {
                // Assign base64 URLs so the mini HTML tree can show enabled/disabled state.
                BaseDataSet.CreateBase64ImageUrls(TapToStartTimerChoices);

                string sTapToStartHtml = BaseDataSet.BuildMiniHtmlTreeView(TapToStartTimerChoices, OnClickFunction, OnDragStartFunction);
                return sTapToStartHtml;
            }

            // An empty string means nothing to show, either because this is the start item or
            // because the timer is not running.
            return "";
        }

        //============================================================
        // Get the timer "menu" options based on whether the timer is running or not,
        // and which tap-to-start item was clicked.
        public List<TreeListItem> GetTapToStartTimerChoices(string sItemValueId)
        {
            // Refresh timer running state from database
            bTimerRunning = (new TaskSet(GlobalVars)).IsTimerRunning(sUserId, ref sTimerStatus, false);

            // Timer item clicked - show start/stop choices
            if (sItemValueId == TAPTOSTART_START_TIMER) // not running, show start options
            {
                // Nothing yet
            }
            else if (sItemValueId == TAPTOSTART_STOP_TIMER) // running, show stop options
            {
                if (bTimerRunning)
                {
                    List<TreeListItem> Items = new List<TreeListItem>();
                    Items.Add(new TreeListItem("Stop", "Stop", Images.GetImageStatic(Images.STOP), 0));
                    // The invisible entry is a spacer between plain Stop and the two completion
                    // choices.
                    Items.Add(new TreeListItem(" ", " ", Images.GetImageStatic(Images.INVISIBLE), 0));//an invisible icon as a placeholder
                    Items.Add(new TreeListItem("Completed", "Completed", Images.GetImageStatic(Images.STOP), 0));
                    Items.Add(new TreeListItem("Completed100%", "Completed100%", Images.GetImageStatic(Images.STOP), 0));
                    return Items;
                }
            }
            // Null means no choices. Callers treat it as nothing to show rather than as an error.
            return null;
        }

        //============================================================
        // Builds the mini HTML tree of the active, scannable records of a record type.
        // Note: It's not for timer or logbook. The only programmatically inserted text here is for Timer, or when there are no records.
        public string GetRecordItemsAsMiniHtmlTreeView(
            string ContentType, 
            string TableName, 
            string OnClickFunction, 
            string OnDragStartFunction, 
            out string sError)
        {
            sError = "";
            bool bIsTimelogRecord = false;
            bool bIsWorkcellRecord = false;
            bool bIsWidgetRecord = false;
            bool bHasStandardQueries = false;
            Type RecordType = BaseDataSet.GetRecordInfoFromContentType(ContentType,
                                                                out bIsTimelogRecord,
                                                                out bIsWorkcellRecord,
                                                                out bIsWidgetRecord,
                                                                out bHasStandardQueries);
            if (RecordType == null) RecordType = new BaseDataSet(GlobalVars).GetRecordInfoFromTable(TableName);

            // Most cases the scannable tags have records.
            if (RecordType != null)
            {                    
                // Create an instance of the record type
                object RecordTypeInstance = Activator.CreateInstance(RecordType, new object[] { GlobalVars });
                BaseDataSet BaseDataSet = RecordTypeInstance as BaseDataSet;
                if (BaseDataSet != null)
                {
                    // Only active records that are marked as scannable are listed.
                    BaseDataSet.QueryActiveAndCanScanBarcode();
                    return BaseDataSet.GetComboBoxListChoicesAsMiniHtmlTreeView(OnClickFunction, OnDragStartFunction, out sError);
                }
            }
            return "";
        }

        //============================================================
        // Get the list of selectable records of a record type, as tree list items.
        public List<TreeListItem> GetRecordsetChoices(string ContentType, string TableName, 
                                                      string OnClickFunction, string OnDragStartFunction, out string sError)
        {
            sError = "";
            bool bIsTimelogRecord = false;
            bool bIsWorkcellRecord = false;
            bool bIsWidgetRecord = false;
            bool bHasStandardQueries = false;
            Type RecordType = BaseDataSet.GetRecordInfoFromContentType(ContentType,
                                                                out bIsTimelogRecord,
                                                                out bIsWorkcellRecord,
                                                                out bIsWidgetRecord,
                                                                out bHasStandardQueries);
            if (RecordType == null) RecordType = new BaseDataSet(GlobalVars).GetRecordInfoFromTable(TableName);

            // Most cases the scannable tags are record sets.
            if (RecordType != null)
            {                    
                // Create an instance of the record type
                object RecordTypeInstance = Activator.CreateInstance(RecordType, new object[] { GlobalVars });
                BaseDataSet BaseDataSet = RecordTypeInstance as BaseDataSet;
                if (BaseDataSet != null)
                {
                    // Special case: ProjectTask restricted by current Project + SubProject (already set by earlier scans in the timelog)
                    ProjectTaskSet ProjectTaskSet = RecordTypeInstance as ProjectTaskSet;
                    // Project tasks are filtered by the project and subproject already chosen in
                    // this timelog. Every other type uses the active-and-scannable query.
                    if (ProjectTaskSet != null)
                        ProjectTaskSet.QueryByValues("", sProjectId, sSubprojectId, new DateTime(0), new DateTime(0),
                                                    false, false, "", false);
                    else
                        BaseDataSet.QueryActiveAndCanScanBarcode();

                    // Returns a list: the root TreeListItem (UI placeholder) with actual items in ChildItems
                    List<TreeListItem> ReturnedItems = BaseDataSet.GetComboBoxListChoices(OnClickFunction, OnDragStartFunction, out sError);
                    // Unwrap the root: return the actual dropdown items directly
                    if (ReturnedItems != null && ReturnedItems.Count == 1 &&
                        ReturnedItems[0].ChildItems != null && ReturnedItems[0].ChildItems.Count > 0)
                        return ReturnedItems[0].ChildItems;
                    return ReturnedItems;
                }
            }
            return null;
        }

        //============================================================
        public List<TreeListItem> GetTapToStartMenuItems(
            TapToStartItem TapToStartItem)
        {
            List<TreeListItem> TreeListItems = new List<TreeListItem>();
            // A null item gives an empty list, never null.
            if (TapToStartItem == null) return TreeListItems;

            string sPropertyType = "";
            string sDbTable = "";
            if (TapToStartItem.PropertyType != null) sPropertyType = TapToStartItem.PropertyType.ToString();
            if (String.IsNullOrEmpty(TapToStartItem.sDbTable) == false) sDbTable = TapToStartItem.sDbTable;

            // All tap star values like "Employee"
            sError = "";
            // Record types are tried first. The timer choices are used only when no record type
            // matched, and those can still return null.
            TreeListItems = GetRecordsetChoices(sPropertyType, sDbTable, 
                    TapToStartItem.sClickFunction, "", out sError);
            if (TreeListItems != null) return TreeListItems;

            // Handle Start Stop Timer
            TreeListItems = GetTapToStartTimerChoices(TapToStartItem.sValueId);
            return TreeListItems;
        }
        #endregion
    }
}
