/*
 * Runs the per-scan workflow behind a barcode scanner for timers, timelogs, inventory and tools,
 * and holds its state as public fields that a front end reads and copies into its own controls.
 * ProcessScanBegin resets the per-scan outputs, applies the most-recently-used defaults, and then
 * tries a fixed chain of Check methods; the first one that returns true claims the scan.
 * ProcessScanEnd must follow it, and acts on the flags those checks left behind: it starts, adds
 * or stops timers, ends listed timelogs, and writes prompt answers and queued property values onto
 * the current timelog. UpdateUIScanValues turns the selected ids into label texts. The registry
 * methods load and store the defaults between sessions.
 */
using cysafen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;

namespace bcdata
{
    public partial class BcData
    {
        /// <summary>
        /// Public labels for the start and stop timer actions.
        /// </summary>
        public const string TAPTOSTART_START_TIMER = "Start Timer";
        public const string TAPTOSTART_STOP_TIMER = "Stop Timer";

        /// <summary>
        /// Every record-set constructor here is handed this object as given; only ProcessScanBegin
        /// and LoadDefaultValuesFromReg test it for null first.
        /// </summary>
        public GlobalVars GlobalVars = null;
        /// <summary>
        /// Emptied at the start of each ProcessScanBegin; when either scan method catches an
        /// exception it holds that method's name, the message and the stack trace, and the same
        /// text goes to StatusLabel_Text and Errors.
        /// </summary>
        public string sError = "";
        /// <summary>
        /// Holds the raw scan text as received, before trimming.
        /// </summary>
        public string sProcessText { get; set; } = "";

        /// <summary>
        /// Timelog ids that ProcessScanEnd stops when bEndSpecificTimers is set; it is set back to
        /// null once they are handled.
        /// </summary>
        List<string> EndSpecificTimelogIds = null;

        /// <summary>
        /// These fields mirror UI controls: the caller reads them after ProcessScanBegin and
        /// ProcessScanEnd and applies them to its controls, since no control is touched here.
        /// </summary>
        public string InputTextBox_Text = "";
        public string StatusLabel_Text = "";
        public string EmployeeLabel_Text = "";
        public string ProjectLabel_Text = "";
        public string TaskLabel_Text = "";

        /// <summary>
        /// UpdateUIScanValues hides these three labels whenever the current-scans grid is shown,
        /// and shows them when it is not.
        /// </summary>
        public bool StatusLabel_Visible = true;
        public bool EmployeeLabel_Visible = true;
        public bool ProjectLabel_Visible = true;

        public Color StatusLabel_ForeColor = Color.Black;

        /// <summary>
        /// Ids of the current scan context. They carry over from one scan to the next until
        /// something clears them, and SetupDefaultValues may fill them from the defaults at the
        /// start of each non-empty scan.
        /// </summary>
        public string sTimelogId = "";
        public string sProjectId = "";
        public string sSubprojectId = "";
        public string sClientId = "";
        public string sCategoryId = "";
        public string sTaskId = "";
        public string sUserId = "";
        public string sWorkOrderId = "";
        public string sToolControlId = "";
        public string sToolId = "";

        /// <summary>
        /// Display names that UpdateUIScanValues looks up from the ids; a name is overwritten only
        /// when its lookup returns exactly one record, otherwise it keeps its earlier value.
        /// </summary>
        public string sProjectName = "";
        public string sSubprojectName = "";
        public string sClientName = "";
        public string sCategoryName = "";
        public string sTaskName = "";
        public string sUserName = "";
        public string sWorkOrderName = "";
        public string sInventoryName = "";
        public string sToolName = "";

        /// <summary>
        /// bStartTimer and bStopTimer are requests that ProcessScanEnd consumes and resets;
        /// bTimerStarted and bTimerStopped report what it did. ProcessScanBegin resets all four.
        /// </summary>
        public bool bAutoAcceptInput = true;
        public bool bStartTimer = false;
        public bool bStopTimer = false;
        public bool bTimerStarted = false;
        public bool bTimerStopped = false;
        public bool bTimerRunning = false;
        /// <summary>
        /// When true, ProcessScanEnd skips StartTimerByValues, and at its end it resets the flag
        /// and calls Clear so the next scan starts fresh.
        /// </summary>
        public bool bPreventTimer = false;
        /// <summary>
        /// Set at the end of ProcessScanBegin when no check claimed the scan; while true,
        /// ProcessScanEnd does not advance nScanSequence.
        /// </summary>
        public bool bUnrecognizedScan = false;
        /// <summary>
        /// Chooses AddTimerByValues over the stop-then-start path, and stops UpdateUIScanValues
        /// from returning early on a running timer. ProcessScanBegin does not reset it; only the
        /// start branch of ProcessScanEnd does.
        /// </summary>
        public bool bAddTimer = false;
        public bool bEndTimer = false;
        public bool bScanError = false;
        public string sUnrecognizedScan = "";
        /// <summary>
        /// Passed to StopTimerByUser when the stop branch of ProcessScanEnd runs.
        /// </summary>
        bool bTaskCompleted = false;
        bool bTaskCompleted100 = false;
        public string sTimerStatus = "";
        /// <summary>
        /// Starts at 1 and goes up by one for each recognized scan that reaches the end of
        /// ProcessScanEnd's main path.
        /// </summary>
        public int nScanSequence = 1;
        public bool bCheckOut = false;
        public bool bCheckIn = false;
        public bool bShowShiftTotal = false;
        public bool bProcessMultiFieldScan = false;

        //MRU defaults
        public string sDefaultUserId = "";
        /// <summary>
        /// LoadDefaultValuesFromReg fills these, SaveDefaultValuesToReg writes them back, and
        /// SetupDefaultValues applies the id defaults at each scan; the text, location and device
        /// values are copied onto timelogs.
        /// </summary>
        public string sDefaultProjectId = "";
        public string sDefaultTaskId = "";
        public string sDefaultTaskName = "";
        public string sDefaultCategoryId = "";
        public string sDefaultText1 = "";
        public string sDefaultText2 = "";
        public string sDefaultText3 = "";
        public string sDefaultLocation = "";
        public string sDefaultDevice = "";

        /// <summary>
        /// UpdateUIScanValues shows the scans grid only while this list holds at least one entry.
        /// </summary>
        public bool bHasCurrentScans = false;
        public ArrayList CurrentScans = new ArrayList();

        /// <summary>
        /// The constructor calls Fill only on the prefix set, so prefix lookups are ready before
        /// the first scan.
        /// </summary>
        public BarcodePfxSet BarcodePfxSet = null;
        public BarcodeReqSet BarcodeReqSet = null;

        /// <summary>
        /// Both are bound in the UI; the data table is produced through BuildGridDataTable inside
        /// UpdateUIScanValues.
        /// </summary>
        public bool DataGridViewScans_Visible = false;
        public DataTable DataGridViewScans_DataSource = null;

        public int TaskPercCtrl_Value = 0;
        public bool TaskPercCtrl_Visible = true;
        public bool TaskCompletionLabel_Visible = true;
        public string TaskCompletionLabel_Text = "";
        public Color TaskCompletionLabel_ForeColor = Color.Black;
        public Color TaskPercCtrl_ForeColor = Color.Black;

        public DateTime LastInput = DateTime.Now;
        public TimeSpan SinceLastInput = new TimeSpan(0);

        /// <summary>
        /// Each ProcessScanBegin replaces these with new lists. The caller consumes them as prompts
        /// to show, errors, alerts, paths to open, preview or play; ProcessScanEnd reads Prompts
        /// again when it saves answers.
        /// </summary>
        public ArrayList Prompts = new ArrayList();
        public ArrayList Errors = new ArrayList();
        public ArrayList MessageBoxAlerts = new ArrayList();
        public ArrayList ShellExecutePaths = new ArrayList();
        public ArrayList FilePreviewPaths = new ArrayList();
        public ArrayList PlaySoundPaths = new ArrayList();
        bool bEndSpecificTimers = false;

        /// <summary>
        /// Both sound fields are emptied when a scan ends up unrecognized.
        /// </summary>
        public string sAcceptedScanSound = "";                //full path
        public string sAcceptedScanSoundBase64 = "";          //base64 string of the accepted scan sound, if any

        /// <summary>
        /// When this is non-null at ProcessScanEnd, the inventory path takes over and skips all
        /// timer handling; ProcessInventoryScan sets it back to null.
        /// </summary>
        InventorySet ScanInventorySet = null;
        ToolControlSet ScanToolControlSet = null;
        double dPromptQty = -1;

        /// <summary>
        /// These tag strings are stored in Prompt.UserObject1, and SaveUserPromptInput compares
        /// them with == to pick the action for that prompt.
        /// </summary>
        string TAG_INV_ADD_SUB_BUILD = "TAG_INV_ADD_SUB";
        string TAG_INV_LOC = "TAG_INV_LOC";           
        string TAG_SPLITPROJ = "TAG_SPLITPROJ";
        string TAG_TOOL_CHECKINOUT = "TAG_TOOL_CHECKINOUT";
        /// <summary>
        /// Public, unlike the other tags, and is also routed from SaveUserPromptInput.
        /// </summary>
        public string TAG_ENDTIMERBYPROJ = "TAG_ENDTIMERBYPROJ";

        /// <summary>
        /// Macro state, reset at the start of each ProcessScanBegin.
        /// </summary>
        public bool bIsBarcodeMacro = false;
        public string sBarcodeMacro = "";
        public ArrayList BarcodeMacroItems = new ArrayList();

        protected string sFirstRequiredScanInitialValue = "";

        protected string sLastDeactiveProjectId = "";

        /// <summary>
        /// State for building or checking an inventory bill of materials; the TAG_INV_CONSTRUCT and
        /// TAG_INV_CHECK prompts lead to the methods that use it.
        /// </summary>
        public bool bConstructInventoryBom = false;
        public bool bCheckInventoryBom = false;
        public string sConstructInventoryBomId = "";
        public List<string> VerifiedBomInventoryIds = null;
        public List<string> MissingBomInventoryIds = null;
        public List<string> UnfoundBomInventoryNames = null;
        public string sCheckInventoryBomResults = "";
        public bool bCheckInventoryBomIsCorrect = false;

        string TAG_INV_CONSTRUCT = "TAG_INV_CONSTRUCT";
        string TAG_INV_CHECK = "TAG_INV_CHECK";

        /// <summary>
        /// Queued property values; SaveNewPropertyValuesInput writes them onto the current timelog
        /// and then starts a new empty list. If there is no valid timelog, the list is kept for a
        /// later call.
        /// </summary>
        public List<RecordsetPropertyValue> NewPropertyValues = new List<RecordsetPropertyValue>();


        /// <summary>
        /// Stores gv, builds both barcode sets with it, and fills the prefix set before any scan is
        /// processed.
        /// </summary>
        public BcData(GlobalVars gv)
        {


            GlobalVars = gv;

            BarcodePfxSet = new BarcodePfxSet(GlobalVars);
            BarcodeReqSet = new BarcodeReqSet(GlobalVars);
            BarcodePfxSet.Fill();


        }

        /// <summary>
        /// First half of scan handling; ProcessScanEnd must be called after it. It resets the
        /// per-scan outputs, then hands the trimmed text through magnetic-card, prefix and rule
        /// handling, followed by the ordered Check chain. The first step that reports true ends the
        /// method. If none does, the text is recorded as unrecognized.
        /// </summary>
        public void ProcessScanBegin(string sText)
        {
            // Keeps the untrimmed text; trimming only affects the local copy used for the checks.
            sProcessText = sText;     //also set in UI
            InputTextBox_Text = sText;
            StatusLabel_ForeColor = Color.Black;
            sError = "";                //reset current error

            bStartTimer = false;
            bStopTimer = false;
            bTimerStarted = false;
            bTimerStopped = false;
            bPreventTimer = false;
            bUnrecognizedScan = false;
            bScanError = false;
            sUnrecognizedScan = "";

            // New lists are created instead of clearing the old ones, so a list the caller still
            // holds from the previous scan keeps its contents.
            Prompts = new ArrayList();
            Errors = new ArrayList();
            MessageBoxAlerts = new ArrayList();
            ShellExecutePaths = new ArrayList();
            FilePreviewPaths = new ArrayList();
            PlaySoundPaths = new ArrayList();

            bIsBarcodeMacro = false;
            sBarcodeMacro = "";
            BarcodeMacroItems = new ArrayList();

            // Diagnostics text collected by CollectDiagnosticsText starts empty for each scan.
            if (GlobalVars != null)
            {
                GlobalVars.sDiagnosticsText = "";
                GlobalVars.LastDiagnosticsTime = DateTime.Now;
            }

            // Any exception from the chain is turned into a red error status, as handled in the
            // catch block below.
            try
            {
                // Empty or whitespace-only input returns after the resets, without applying
                // defaults; the ids from earlier scans stay as they were.
                if (string.IsNullOrEmpty(sText))
                    return;
                sText = sText.Trim();
                if (string.IsNullOrEmpty(sText))
                    return;

                // Defaults are applied before any check runs, so the checks see the default user,
                // project, task and category ids.
                SetupDefaultValues();

                string s;

                //see if it's from a magnetic card reader - that interferes with barcode parsing and BarcodePfxSet.Seek calls
                s = sText;
                if (ProcessMagCardReader(s))        //return true means the scan has been processed and is complete
                    return;

                //look here for string prefixes to "fix up" scans into valid scans before continuing
                ArrayList BarcodePfxsFound = new ArrayList();
                ArrayList BarcodePfxsFoundPositions = new ArrayList();
                s = sText;
                // ParsePrefixScans fills two parallel lists, the prefixes found and their
                // positions. If any were found, ProcessPrefixScans handles the whole text and none
                // of the checks below runs.
                ParsePrefixScans(s, BarcodePfxsFound, BarcodePfxsFoundPositions);
                int nCountFoundPfxs = BarcodePfxsFound.Count;
                if (nCountFoundPfxs > 0)
                {
                    ProcessPrefixScans(sText, BarcodePfxsFound, BarcodePfxsFoundPositions);
                    return;
                }

                //if a barcode rule matches or fails, the scan has been completely processed, no other checks should be made
                bool bDontSet = false;

                if (CheckBarcodeRules(ref sText, out bDontSet))
                    return;

                // Order decides the outcome: each check runs only if every earlier one returned
                // false. For example, text that would pass both CheckSetEmployee and
                // CheckSetProject is handled only by CheckSetEmployee, because it runs first.
                if (CheckClear(sText))
                    return;

                if (CheckStop(sText))
                    return;

                if (CheckCancelTimer(sText))
                    return;

                if (CheckShiftTotal(sText))
                    return;

                if (CheckStatusTimelog(sText))
                    return;

                if (CheckSetProjectStatus(sText))
                    return;

                if (CheckSetTaskStatus(sText))
                    return;

                if (CheckSetProjectActive(sText))
                    return;

                if (CheckSetWorkOrderStatus(sText))
                    return;

                if (CheckRestartLastTimelog(sText))
                    return;

                if (CheckSetEmployee(sText, true))
                    return;

                if (CheckSetTask(sText, true))
                    return;

                if (CheckSetCategory(sText, true))
                    return;

                if (CheckSetProject(sText, true))
                    return;

                if (CheckSetWorkOrder(sText, true))
                    return;

                if (CheckScanInventoryItem(sText))
                    return;

                if (CheckScanPromptInventory(sText))
                    return;

                if (CheckScanPromptInventoryLocation(sText))
                    return;

                if (CheckScanBuildInventoryBom(sText))
                    return;

                if (CheckScanExpenseTemplate(sText))
                    return;

                if (CheckRunScript(sText))
                    return;

                if (CheckScanTool(sText))
                    return;

                if (CheckScanQty(sText))
                    return;

                if (CheckScanQtyPassed(sText))
                    return;

                if (CheckScanSpeed(sText))
                    return;

                if (CheckScanMultiFields(sText))
                    return;


                // Subproject matching runs only after the inventory, tool, quantity and
                // multi-field checks have all declined the text.
                if (CheckSetSubproject(sText, true))
                    return;

                if (CheckPreviewAttachments(sText))
                    return;

                if (CheckDisplayAttachments(sText))
                    return;

                if (CheckSetAutosplitProject(sText))
                    return;

                if (CheckAddTimer(sText))
                    return;

                if (CheckEndAdditionalTimer(sText))
                    return;

                if (CheckRunMacro(sText))
                    return;

                if (CheckShowUpcomingJobs(sText))
                    return;

                if (CheckDiagnostics(sText))
                    return;

                if (CheckStopTimers(sText))
                    return;

                // Composite parsing comes late in the chain, so any single-purpose check above
                // that accepts the text takes priority over it.
                if (CheckParseComposite(sText, true))
                    return;

                if (CheckIsBuildingInventoryBom(sText))
                    return;

                // Only when CheckBarcodeRules did not set bDontSet can an unrecognized text be
                // used as the value of the first required scan.
                if (!bDontSet)
                {
                    if (CheckApplyUnrecognizedScanToFirstRequiredScan(sText))
                        return;
                }

                //no more tests - set the unrecognized scan
                bUnrecognizedScan = true;
                sUnrecognizedScan = sText;
                sAcceptedScanSound = "";
                sAcceptedScanSoundBase64 = "";

                // With bDontSet the text is kept in sUnrecognizedScan but the scan counts as
                // recognized, so ProcessScanEnd still advances nScanSequence.
                if (bDontSet)
                    bUnrecognizedScan = false;

            }
            catch (Exception e)
            {
                // On failure the input box and the scan state are cleared, and the error is shown
                // in red and added to Errors.
                InputTextBox_Text = "";
                Clear();
                sError = "ProcessScanBegin: " + e.Message + "\r\n\r\n" + e.StackTrace;
                StatusLabel_Text = sError;
                StatusLabel_ForeColor = Color.Red;
                Errors.Add(sError);
                bScanError = true;
            }

        }

        /// <summary>
        /// Second half of scan handling, run after ProcessScanBegin. The inventory path is taken
        /// first if one is pending. Otherwise, with a valid user, it carries out exactly one of:
        /// start or add a timer, stop the user's timers, or end the listed timelogs. In every other
        /// case it only saves prompt answers and queued property values.
        /// </summary>
        public void ProcessScanEnd(string sText)
        {
            //Generally this, ProcessScanEnd, must follow the ProcessScanBegin or Background calls.
            try
            {
                CollectDiagnosticsText("ProcessScanEnd Start", true);

                // This return, like the one for an unknown user, leaves the method early, so
                // nScanSequence, the bPreventTimer reset and bProcessMultiFieldScan below are not
                // touched on these paths.
                if (ScanInventorySet != null)
                {
                    ProcessInventoryScan();
                    return;
                }


                if (!string.IsNullOrEmpty(sUserId))
                {
                    UserSet user = new UserSet(GlobalVars);
                    // A user id that does not resolve to exactly one record only refreshes the UI;
                    // no timer change or prompt saving happens.
                    if (user.QueryById(sUserId) != 1)
                    {
                        UpdateUIScanValues();
                        return;
                    }

                    if (bStartTimer)
                    {
                        // The request flag is reset before the work, so a later exception does not
                        // leave a pending start for the next scan.
                        bStartTimer = false;

                        // Both calls return the new timelog id through ref sTimelogId, and every
                        // save step below uses that id.
                        if (bAddTimer)
                            bTimerStarted = new TaskSet(GlobalVars).AddTimerByValues(sUserId, sProjectId, sSubprojectId, sCategoryId, sTaskId, 
                                ref sTimelogId, 3);          //nCaller = 3, WebService.StartTimer
                        else
                        {
                            // bPreventTimer is read only after CheckStopTimer returns, so a value
                            // set during the scan or by that call blocks the new timer.
                            CheckStopTimer();
                            if (!bPreventTimer)
                                bTimerStarted = new TaskSet(GlobalVars).StartTimerByValues(sUserId, sProjectId, sSubprojectId, sCategoryId, 
                                    sTaskId, ref sTimelogId, 
                                    3);          //nCaller = 3, WebService.StartTimer
                        }
                        // bAddTimer is reset here only, after the start branch has used it.
                        bAddTimer = false;

                        // Defaults, prompt answers and property values are written first; then the
                        // notes replacement runs on the same timelog.
                        SaveDefaultValues();
                        SaveUserPromptInput();
                        SaveNewPropertyValuesInput();

                        TaskSet.ReplaceNotesWithPropertyValuesAndUpdate(GlobalVars, sTimelogId);

                        UpdateUIScanValues();
                    }
                    else if (bStopTimer)
                    {
                        bStopTimer = false;
                        bTimerStopped = true;

                        CollectDiagnosticsText("Stop Timer, StopTimerByUser begin", false);

                        // StopTimerByUser sets sTimelogId by ref to the stopped timelog, so the
                        // prompt answers that follow are saved onto it.
                        new TaskSet(GlobalVars).StopTimerByUser(sUserId, bTaskCompleted, bTaskCompleted100, ref sTimelogId);

                        CollectDiagnosticsText("Stop Timer, StopTimerByUser end", false);

                        SaveUserPromptInput();      //must be after timelogId update
                        SaveNewPropertyValuesInput();

                        TaskSet.ReplaceNotesWithPropertyValuesAndUpdate(GlobalVars, sTimelogId);

                        //also stop all timers of the user
                        CollectDiagnosticsText("Stop Timer, StopAllTimersByValues begin", false);

                        string sStopMsg = "";
                        new TaskSet(GlobalVars).StopAllTimersByValues(sUserId, "", "", ref sStopMsg);

                        CollectDiagnosticsText("Stop Timer, StopAllTimersByValues end", false);

                        // Clear and the UI refresh come first, because UpdateUIScanValues sets its
                        // own status; the stop message is then written over it.
                        Clear();
                        UpdateUIScanValues();
                        StatusLabel_Text = "Timer stopped for " + user.GetName();

                        CollectDiagnosticsText("Stop Timer End", false);
                   
                    }
                    else if (bEndSpecificTimers && EndSpecificTimelogIds != null && EndSpecificTimelogIds.Count > 0)
                    {
                        // Each listed timelog that can be loaded gets stopped at the current time
                        // and saved.
                        bEndSpecificTimers = false;

                        // The loop variable has the same name as the field; this.sTimelogId is set
                        // on each pass so the save helpers target that timelog. After the loop it
                        // holds the last id that was found.
                        foreach (string sTimelogId in EndSpecificTimelogIds)
                        {
                            TaskSet ts = new BaseDataSet(GlobalVars).GetTimelogSet(sTimelogId, false);
                            if (ts != null)
                            {
                                ts.SetStopUpdate(DateTime.Now);
                                ts.Update();

                                this.sTimelogId = sTimelogId;
                                SaveUserPromptInput();  //must be after timelogId update
                                SaveNewPropertyValuesInput();
                            }
                        }

                        EndSpecificTimelogIds = null;

                        Clear();
                        UpdateUIScanValues();
                    }
                    else
                    {
                        // A known user with no timer action still gets prompt answers and property
                        // values saved against the current sTimelogId.
                        SaveUserPromptInput();
                        SaveNewPropertyValuesInput();
                    }
                }
                else
                {
                    // Without a user, answers are still saved; SaveNewPropertyValuesInput does
                    // nothing unless sTimelogId resolves to a timelog.
                    SaveUserPromptInput();
                    SaveNewPropertyValuesInput();
                }

                if (!bUnrecognizedScan)     //must be recognized to increment
                    nScanSequence++;

                //if an error occurred (not a model exception), bPreventTimer may be true - handle here
                if (bPreventTimer)
                {
                    bPreventTimer = false;          //reset so next scan ok
                    Clear();
                }
            }
            catch (Exception e)
            {
                InputTextBox_Text = "";
                Clear();
                sError = "ProcessScanEnd: " + e.Message + "\r\n\r\n" + e.StackTrace;
                StatusLabel_Text = sError;
                Errors.Add(sError);
                StatusLabel_ForeColor = Color.Red;

                bScanError = true;

            }

            // Reached after both normal completion and a caught exception, but not after the early
            // returns inside the try block.
            bProcessMultiFieldScan = false;

            CollectDiagnosticsText("ProcessScanEnd End", false);


        }


        /// <summary>
        /// Clears only the most-recently-used defaults in memory; the current ids and the registry
        /// are left unchanged.
        /// </summary>
        public void ClearDefaultValues()
        {
            sDefaultUserId = "";
            sDefaultProjectId = "";
            sDefaultTaskId = "";
            sDefaultTaskName = "";
            sDefaultCategoryId = "";
            sDefaultText1 = "";
            sDefaultText2 = "";
            sDefaultText3 = "";
            sDefaultLocation = "";
            sDefaultDevice = "";
        }

        /// <summary>
        /// Loads the defaults only while no user, project or task is selected; otherwise it does
        /// nothing. The current ids do not change here; the loaded defaults take effect at the next
        /// SetupDefaultValues.
        /// </summary>
        public void LoadDefaultValuesFromReg()
        {
            if (string.IsNullOrEmpty(sUserId) && string.IsNullOrEmpty(sProjectId) && string.IsNullOrEmpty(sTaskId))
            {
                sDefaultUserId = Globals.GetRegKey("Barcode", "Default Scan UserId");
                sDefaultProjectId = Globals.GetRegKey("Barcode", "Default Scan ProjectId");
                sDefaultTaskId = Globals.GetRegKey("Barcode", "Default Scan TaskId");
                sDefaultTaskName = Globals.GetRegKey("Barcode", "Default Scan Task Name");
                sDefaultCategoryId = Globals.GetRegKey("Barcode", "Default Scan CategoryId");
                sDefaultText1 = Globals.GetRegKey("Barcode", "Default Scan Task1");
                sDefaultText2 = Globals.GetRegKey("Barcode", "Default Scan Task2");
                sDefaultText3 = Globals.GetRegKey("Barcode", "Default Scan Task3");
                sDefaultLocation = Globals.GetRegKey("Barcode", "Default Scan Location");
                sDefaultDevice = Globals.GetRegKey("Barcode", "Default Scan Device");

                // The comparison ignores case, so "None" or "NONE" both become an empty user id.
                if (string.Compare(sDefaultUserId, "None", true) == 0)
                    sDefaultUserId = "";

                // The machine name is used only when GlobalVars exists and this is not the web
                // interface; in every other case the device default stays empty.
                string sMachineName = ""; 
                if (GlobalVars != null && !GlobalVars.bWebInterface)
                    sMachineName = Environment.MachineName;


                //default the device to the current device - not overridden by user or task
                if (string.IsNullOrEmpty(sDefaultDevice))
                    sDefaultDevice = sMachineName;
            }
        }

        /// <summary>
        /// Writes all ten defaults, empty ones included, after mapping "None" to an empty user id
        /// in the same way as loading does.
        /// </summary>
        public void SaveDefaultValuesToReg()
        {
            if (string.Compare(sDefaultUserId, "None", true) == 0)
                sDefaultUserId = "";

            Globals.SetRegKey("Barcode", "Default Scan UserId", sDefaultUserId);
            Globals.SetRegKey("Barcode", "Default Scan ProjectId", sDefaultProjectId);
            Globals.SetRegKey("Barcode", "Default Scan TaskId", sDefaultTaskId);
            Globals.SetRegKey("Barcode", "Default Scan Task Name", sDefaultTaskName);
            Globals.SetRegKey("Barcode", "Default Scan CategoryId", sDefaultCategoryId);
            Globals.SetRegKey("Barcode", "Default Scan Task1", sDefaultText1);
            Globals.SetRegKey("Barcode", "Default Scan Task2", sDefaultText2);
            Globals.SetRegKey("Barcode", "Default Scan Task3", sDefaultText3);
            Globals.SetRegKey("Barcode", "Default Scan Location", sDefaultLocation);
            Globals.SetRegKey("Barcode", "Default Scan Device", sDefaultDevice);
        }

        /// <summary>
        /// Copies each default id into the current context only if its query returns exactly one
        /// record and that record is Active. The task also needs an active default project and a
        /// ProjectID that matches the default project id, ignoring case. Ids that fail these tests
        /// keep their current values.
        /// </summary>
        protected void SetupDefaultValues()
        {
            UserSet user = new UserSet(GlobalVars);
            ProjectSet project = new ProjectSet(GlobalVars);
            ProjectTaskSet task = new ProjectTaskSet(GlobalVars);
            CategorySet category = new CategorySet(GlobalVars);

            int nCountUser = user.QueryById(sDefaultUserId);
            int nCountProject = project.QueryById(sDefaultProjectId);
            int nCountTask = task.QueryById(sDefaultTaskId);
            int nCountCategory = category.QueryById(sDefaultCategoryId);

            if (nCountUser == 1 && Globals.StringToBool(user.GetValue("Active")))
                sUserId = sDefaultUserId;

            // Read before the count test; it counts only together with nCountProject == 1 here,
            // but the task test below uses it on its own.
            bool bActiveP = Globals.StringToBool(project.GetValue("Active"));
            if (nCountProject == 1 && bActiveP)
                sProjectId = sDefaultProjectId;

            string sTaskProjectId = task.GetValue("ProjectID");
            // For example, an active default task whose ProjectID differs from sDefaultProjectId
            // is skipped, even if its own project is active.
            if (nCountTask == 1 && bActiveP && string.Compare(sTaskProjectId, sDefaultProjectId, true) == 0)
                sTaskId = sDefaultTaskId;

            bool bActiveC = Globals.StringToBool(category.GetValue("Active"));
            if (nCountCategory == 1 && bActiveC)
                sCategoryId = sDefaultCategoryId;

            // Runs last, so a task found by name replaces any task id set from sDefaultTaskId.
            SetupDefaultProjectTaskFromName();
        }

        /// <summary>
        /// Resolves sDefaultTaskName to a task id within the current project. The lookup first
        /// includes the subproject, then retries without it. Nothing is changed unless exactly one
        /// task matches: two matches give nCount 2, and the method returns.
        /// </summary>
        protected void SetupDefaultProjectTaskFromName()
        {
            if (string.IsNullOrEmpty(sDefaultTaskName))
                return;

            if (string.IsNullOrEmpty(sProjectId))
                return;

            ProjectTaskSet task = new ProjectTaskSet(GlobalVars);
            int nCount = task.QueryByName(sDefaultTaskName, sProjectId, sSubprojectId);

            //if we didn't find it, try with no subproject name, in case the value is the project and not a subproject
            if (nCount == 0)
                nCount = task.QueryByName(sDefaultTaskName, sProjectId, "");

            if (nCount != 1)
                return;

            // This local has the same name as the field; the field is assigned explicitly below.
            string sTaskId = task.GetGUID();
            if (string.IsNullOrEmpty(sTaskId))
                return;

            this.sTaskId = sTaskId;

        }

        //apply default values to the timelog set, including new UserText[1] location etc MRU defaults
        public TaskSet CreateTimelogWithDefaults(bool bSaveRecord)
        {
            // Builds a new timelog from the current ids and defaults. Unlike SaveDefaultValues, it
            // writes the text, location and device values even when they are empty. Pass false to
            // set more fields before calling Update yourself.
            TaskSet ts = new TaskSet(GlobalVars);
            ts.CreateRecord();
            ts.SetUserIdUpdate(sUserId);
            ts.SetProjectIdUpdate(sProjectId);
            ts.SetSubprojectIdUpdate(sSubprojectId);
            ts.SetCategoryIdUpdate(sCategoryId);
            ts.SetProjectTaskIdUpdate(sTaskId);
            //extended fields
            ts.SetValue("UserText1", sDefaultText1);
            ts.SetValue("UserText2", sDefaultText2);
            ts.SetValue("UserText3", sDefaultText3);
            ts.SetValue("Location", sDefaultLocation);
            ts.SetValue("Device", sDefaultDevice);

            if (bSaveRecord)
                ts.Update();
            return ts;
        }

        /// <summary>
        /// Fills the UI mirror fields from the current ids. Names come from record lookups, and the
        /// status text depends on whether the user has a running timer. The project label joins the
        /// non-empty names and the entered prompt values, and a project or task scan message
        /// overrides the status.
        /// </summary>
        public void UpdateUIScanValues()
        {
            bool bGridVisible = CurrentScans.Count > 0;

            DataGridViewScans_Visible = bGridVisible;
            StatusLabel_Visible = !bGridVisible;
            EmployeeLabel_Visible = !bGridVisible;
            ProjectLabel_Visible = !bGridVisible;

            string sBarcodeScanMsg = "";      //queried for project, then task

            BuildGridDataTable();

            // Length is read directly, so the id fields are expected to be non-null; each starts
            // as "".
            if (sUserId.Length > 0)
            {
                UserSet user = new UserSet(GlobalVars);
                if (user.QueryById(sUserId) == 1)
                    sUserName = user.GetValue("User");
            }

            if (sProjectId.Length > 0)
            {
                ProjectSet project = new ProjectSet(GlobalVars);
                if (project.QueryById(sProjectId) == 1)
                {
                    sProjectName = project.GetValue("Name");
                    sBarcodeScanMsg = project.GetValue("BarcodeScanMsg");
                }
            }

            if (sSubprojectId.Length > 0)
            {
                SubprojectSet subproject = new SubprojectSet(GlobalVars);
                if (subproject.QueryById(sSubprojectId) == 1)
                    sSubprojectName = subproject.GetValue("Name");
            }

            if (sCategoryId.Length > 0)
            {
                CategorySet project = new CategorySet(GlobalVars);
                if (project.QueryById(sCategoryId) == 1)
                    sCategoryName = project.GetValue("Name");
            }


            // A found task also replaces the project and subproject names with those of its
            // parents, overriding the names looked up above.
            if (sTaskId.Length > 0)
            {
                ProjectTaskSet task = new ProjectTaskSet(GlobalVars);
                if (task.QueryById(sTaskId) == 1)
                {
                    sTaskName = task.GetValue("Name");

                    //task stores the parent project and parent subproject names
                    sProjectName = task.GetProjectName();
                    sSubprojectName = task.GetSubprojectName();

                    string sTaskBarcodeScanMsg = task.GetValue("BarcodeScanMsg");
                    // The project and task messages are joined only when both are present; for
                    // example, "Check gauge" and "Wear gloves" become "Check gauge, Wear gloves".
                    if (!string.IsNullOrEmpty(sBarcodeScanMsg))
                        sBarcodeScanMsg += ", ";
                    sBarcodeScanMsg += sTaskBarcodeScanMsg;
                }
            }

            if (sWorkOrderId.Length > 0)
            {
                WorkOrderSet workOrder = new WorkOrderSet(GlobalVars);
                if (workOrder.QueryById(sWorkOrderId) == 1)
                    sWorkOrderName = workOrder.GetValue("Name");
            }

            // Both the id and a looked-up name are needed to show the employee.
            if (sUserId.Length > 0 && sUserName.Length > 0)
            {
                EmployeeLabel_Text = sUserName;

                // IsTimerRunning returns the status text through ref sTimerStatus.
                bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sTimerStatus, false);

                // While a timer runs and no timer is being added, the method returns here: the
                // project label is blank and no scan message is shown.
                if (bTimerRunning && !bAddTimer)
                {
                    StatusLabel_Text = sTimerStatus;
                    StatusLabel_ForeColor = Color.Black;
                    ProjectLabel_Text = "";
                    return;
                }
                else
                {
                    StatusLabel_Text = "Waiting for scan";
                    StatusLabel_ForeColor = Color.Black;

                    // The shift total replaces the waiting text when bShowShiftTotal is set.
                    if (bShowShiftTotal)
                    {
                        string sShiftTotalHours = GetShiftTotalHours();
                        StatusLabel_Text = sShiftTotalHours;
                    }
                }
            }
            else
            {
                EmployeeLabel_Text = "Waiting for employee name...";
                StatusLabel_Text = "Waiting for scan";
                StatusLabel_ForeColor = Color.Black;
            }

            //Project/Task area
            if ((!string.IsNullOrEmpty(sProjectName)
                || !string.IsNullOrEmpty(sTaskName)
                || !string.IsNullOrEmpty(sSubprojectName)
                || !string.IsNullOrEmpty(sCategoryName))
                || !string.IsNullOrEmpty(sWorkOrderName))
            {
                // Only non-empty parts are joined with ", "; for example, project "P", no
                // subproject and task "T" give "P, T", and any entered prompt values follow.
                string s = sProjectName;
                if (!string.IsNullOrEmpty(sSubprojectName) && !string.IsNullOrEmpty(s))
                    s += ", ";
                s += sSubprojectName;
                if (!string.IsNullOrEmpty(sTaskName) && !string.IsNullOrEmpty(s))
                    s += ", ";
                s += sTaskName;
                if (!string.IsNullOrEmpty(sCategoryName) && !string.IsNullOrEmpty(s))
                    s += ", ";
                s += sCategoryName;
                if (!string.IsNullOrEmpty(sWorkOrderName) && !string.IsNullOrEmpty(s))
                    s += ", ";
                s += sWorkOrderName;
                s = AddPromptValues(s);
                ProjectLabel_Text = s;
            }
            else
            {
                ProjectLabel_Text = "Waiting for project or task name...";
            }

            // A scan message takes priority over the status text and is shown in dark green.
            if (!string.IsNullOrEmpty(sBarcodeScanMsg))
            {
                StatusLabel_Text = sBarcodeScanMsg;
                StatusLabel_ForeColor = Color.DarkGreen;
            }
        }

        /// <summary>
        /// Appends the value of each prompt that was answered and is not empty, in list order,
        /// using ", " as the separator.
        /// </summary>
        private string AddPromptValues(string sText)
        {
            if (Prompts == null || Prompts.Count == 0)
                return sText;

            for (int il = 0; il < Prompts.Count; il++)
            {
                Prompt prompt = (Prompt)Prompts[il];
                if (!prompt.bValueEntered)
                    continue;

                if (string.IsNullOrEmpty(prompt.sValue))
                    continue;

                if (!string.IsNullOrEmpty(sText))
                    sText += ", ";

                sText += prompt.sValue;
            }

            return sText;
        }

        /// <summary>
        /// Routes the answered prompts to their actions. If an end-timer-by-project request exists,
        /// that runs and the prompts are not read. Otherwise inventory prompts and timelog-field
        /// prompts are handled one by one. The first prompt carrying a tag string runs its action
        /// and ends the method, so later prompts are not processed.
        /// </summary>
        private void SaveUserPromptInput()
        {
            if (Prompts == null || Prompts.Count == 0)
                return;

            if (CheckHasEndTimerByProject())        //doesn't use prompts
                ProcessEndTimerByProject();
            else
            {
                for (int il = 0; il < Prompts.Count; il++)
                {
                    Prompt prompt = (Prompt)Prompts[il];
                    if (!prompt.bValueEntered)
                        continue;

                    if (prompt.nInfoType == 1)            //inventorySet
                        ProcessInventoryPrompt(prompt);
                    else if (prompt.UserObject1 != null && prompt.UserObject1 is TaskSet)
                    {
                        // The timelog is queried again for each prompt; if sTimelogId does not
                        // resolve to exactly one record, the answer is dropped.
                        TaskSet ts = new TaskSet(GlobalVars);
                        if (ts.QueryById(sTimelogId) == 1)
                            SaveTimelogValue(ts, prompt.sField, prompt.sValue);
                    }
                    else if (prompt.UserObject1 != null && prompt.UserObject1 is string)
                    {
                        string s = prompt.UserObject1 as string;
                        if (s == TAG_INV_ADD_SUB_BUILD)
                        {
                            ProcessInventoryAddSubBuild();
                            return;     //only one change here  
                        }
                        else if (s == TAG_INV_LOC)
                        {
                            ProcessInventoryLocation();
                            return;     //only one change here  
                        }
                        else if (s == TAG_INV_CONSTRUCT)
                        {
                            ProcessConstructInventoryBom(prompt);
                            return;
                        }
                        else if (s == TAG_INV_CHECK)
                        {
                            ProcessCheckInventoryBom(prompt);
                            return;
                        }
                        else if (s == TAG_SPLITPROJ)
                        {
                            ProcessSplitProjectTimer();
                            return;
                        }
                        else if (s == TAG_ENDTIMERBYPROJ)
                        {
                            ProcessEndTimerByProject();
                            return;
                        }
                        else if (s == TAG_TOOL_CHECKINOUT)
                        {
                            ProcessToolControlCheckInOut();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes only the timelog-field prompts, and writes them to the given timelog instead of
        /// sTimelogId; tagged and inventory prompts are ignored here.
        /// </summary>
        private void SaveTimelogUserPromptInput(string sSaveToTimelogId)
        {
            if (Prompts == null || Prompts.Count == 0)
                return;

            for (int il = 0; il < Prompts.Count; il++)
            {
                Prompt prompt = (Prompt)Prompts[il];
                if (!prompt.bValueEntered)
                    continue;

                if (prompt.UserObject1 != null && prompt.UserObject1 is TaskSet)
                {
                    TaskSet ts = new TaskSet(GlobalVars);
                    if (ts.QueryById(sSaveToTimelogId) == 1)
                        SaveTimelogValue(ts, prompt.sField, prompt.sValue);
                }
            }
        }

        /// <summary>
        /// Writes each queued property onto the current timelog, but only when sTimelogId resolves
        /// to exactly one record; otherwise the queue is kept.
        /// </summary>
        public void SaveNewPropertyValuesInput()
        {
            if (NewPropertyValues == null)
                return;

            if (string.IsNullOrEmpty(sTimelogId))
                return;

            TaskSet ts = new TaskSet(GlobalVars);
            if (ts.QueryById(sTimelogId) != 1)
                return;

            foreach (RecordsetPropertyValue rpv in NewPropertyValues)
                SaveTimelogValue(ts, rpv.sProperty, rpv.sValue);

            //now clear the list
            NewPropertyValues = new List<RecordsetPropertyValue>();

        }

        /// <summary>
        /// Writes only the non-empty text, location and device defaults onto the current timelog,
        /// in a single Update, and does nothing if sTimelogId does not resolve.
        /// </summary>
        private void SaveDefaultValues()
        {
            if (string.IsNullOrEmpty(sTimelogId))
                return;

            TaskSet ts = new TaskSet(GlobalVars);
            if (ts.QueryById(sTimelogId) != 1)
                return;

            //must save together to avoid conflicting saves from the above operations
            if (!string.IsNullOrEmpty(sDefaultText1))
                ts.SetValue("UserText1", sDefaultText1);
            if (!string.IsNullOrEmpty(sDefaultText2))
                ts.SetValue("UserText2", sDefaultText2);
            if (!string.IsNullOrEmpty(sDefaultText3))
                ts.SetValue("UserText3", sDefaultText3);
            if (!string.IsNullOrEmpty(sDefaultLocation))
                ts.SetValue("Location", sDefaultLocation);
            if (!string.IsNullOrEmpty(sDefaultDevice))
                ts.SetValue("Device", sDefaultDevice);

            ts.Update();

        }

        /// <summary>
        /// Finishes a pending inventory scan. It clears the input box and refreshes the UI. The
        /// quantity comes from the prompt found through sToolControlId and goes to the overload.
        /// Resetting ScanInventorySet keeps the next ProcessScanEnd from repeating this work.
        /// </summary>
        private void ProcessInventoryScan()
        {
            if (ScanInventorySet == null)
                return;

            InputTextBox_Text = "";
            UpdateUIScanValues();

            double dQty = FindInventoryQtyPromptValue(sToolControlId);
            ProcessInventoryScan(ScanInventorySet, dQty, 1);

            ScanInventorySet = null;
        }

    }
}
