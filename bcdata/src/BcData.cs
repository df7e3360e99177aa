/*
 * Holds the state of one barcode-scanning session and runs each scan in two phases.
 * ProcessScanBegin resets the per-scan outputs, applies stored defaults, then offers the input in
 * turn to mag-card parsing, prefix parsing, barcode rules and a long ordered chain of Check
 * handlers, stopping at the first one that claims it. ProcessScanEnd then acts on the flags those
 * handlers left behind: it starts, adds, splits or stops timers, ends chosen timelogs or hands off
 * to inventory processing, and saves prompt input against the resulting timelog. Fields named
 * after controls (label text, visibility, colours, grid source) carry display values for the
 * caller to read after each phase. Begin must run before End for the same scan, because End only
 * reads what Begin set.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using cysafen;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;

namespace bcdata
{
    public partial class BcData
	{
		/// <summary>
		/// Passed to every data set this class builds; only ProcessScanBegin and
		/// LoadDefaultValuesFromReg check it for null.
		/// </summary>
		public GlobalVars GlobalVars = null;
		/// <summary>
		/// Cleared at the start of each scan and set by either phase's catch block to the message
		/// plus stack trace.
		/// </summary>
		public String sError = "";

		/// <summary>
		/// Raw, untrimmed input of the current scan; handlers work on the trimmed copy instead.
		/// </summary>
		public String sProcessText { get; set; } = "";
		public String InputTextBox_Text = "";
		public const String TAPTOSTART_START_TIMER = "Start Timer";
		public const String TAPTOSTART_STOP_TIMER = "Stop Timer";
		

		//
		// Scan context values
		//
		public String StatusLabel_Text = "";
		public String EmployeeLabel_Text = "";
		public String ProjectLabel_Text = "";
		public String TaskLabel_Text = "";
		public Boolean StatusLabel_Visible = true;
		public Boolean EmployeeLabel_Visible = true;
		public Boolean ProjectLabel_Visible = true;
		public Color StatusLabel_ForeColor = Color.Black;
		/// <summary>
		/// The current selection ids. ProcessScanBegin does not reset them, so each scan builds on
		/// the previous context until Clear runs. An empty string means nothing is selected, and
		/// UpdateUIScanValues reads .Length on them, so they must never be null.
		/// </summary>
		public String sTimelogId = "";
		public String sProjectId = "";
		public String sSubprojectId = "";
		public String sClientId = "";
		public String sCategoryId = "";
		public String sTaskId = "";
		public String sUserId = "";
		public String sWorkOrderId = "";
		public String sToolControlId = "";
		public String sToolId = "";
		/// <summary>
		/// Display names, filled by UpdateUIScanValues from lookups by the matching ids.
		/// </summary>
		public String sProjectName = "";
		public String sSubprojectName = "";
		public String sClientName = "";
		public String sCategoryName = "";
		public String sTaskName = "";
		public String sUserName = "";
		public String sWorkOrderName = "";
		public String sInventoryName = "";
		public String sToolName = "";

		/// <summary>
		/// Set when a barcode rule handled the scan; together with BarcodeRuleResultText it decides
		/// whether the rule's message is shown or kept in the status label.
		/// </summary>
		public Boolean bBarcodeRulePerformed = false;
		public String BarcodeRuleResultText = "";

		/// <summary>
		/// If a barcode matches we wait for the scanner to send a specific ending character,
		/// but some do not send an ending character (or it is hard to tell what it is).
		/// This flag can be used to accept it immediately, especially if there are no 
		/// possible additions to the scanned barcodes.
		/// </summary>
		public Boolean bAutoAcceptInput = true;

		//
		// Actions to take at the end of the scan
		//
		public Boolean bStartTimer = false;
		/// <summary>
		/// bStartTimer and bStopTimer are requests left by handlers and consumed (reset to false)
		/// by ProcessScanEnd; bTimerStarted and bTimerStopped record what actually happened.
		/// </summary>
		public Boolean bStopTimer = false;
		public Boolean bTimerStarted = false;
		public Boolean bTimerStopped = false;
		/// <summary>
		/// Refreshed by UpdateUIScanValues from the database each time a user is set.
		/// </summary>
		public Boolean bTimerRunning = false;
		/// <summary>
		/// When true after the start branch runs, StartTimerByValues is skipped; at the end of
		/// ProcessScanEnd the flag is reset and Clear runs.
		/// </summary>
		public Boolean bPreventTimer = false;
		/// <summary>
		/// Filled by SetupShotTimerFromTask only after a timer really started; reset to 0 at each
		/// scan.
		/// </summary>
		public Double dShotTimerSeconds = 0;
		public Boolean bShotTimerUseHoursFormat = false;
		public Boolean bUnrecognizedScan = false;
		/// <summary>
		/// Makes the start branch call AddTimerByValues, which skips the CheckStopTimer step; reset
		/// after any start branch.
		/// </summary>
		public Boolean bAddTimer = false;

		// Barcode split: collect records under a single timelog
		public Boolean bAddTimerSplit = false;
		/// <summary>
		/// bAddTimerSplit persists across scans until a start branch ends the collection, while
		/// these two result flags are reset at every scan.
		/// </summary>
		public Boolean bAddTimerSplitEntryAdded = false;
		public Boolean bAddTimerSplitToast = false;
		/// <summary>
		/// User who began the split collection. It is compared case-insensitively with sUserId on
		/// start, and a mismatch cancels the collection.
		/// </summary>
		private String sAddTimerSplitUserId = "";

		public Boolean bEndTimer = false;
        

        /// <summary>
        /// Also blocks the barcode-rule result from replacing the status text in the no-action
        /// branches of ProcessScanEnd.
        /// </summary>
        public Boolean bScanError = false;
		public String sUnrecognizedScan = "";

        /// <summary>
        /// Both are passed straight to StopTimerByUser when a stop is requested.
        /// </summary>
        private Boolean bTaskCompleted = false;
        private Boolean bTaskCompleted100 = false;

        public String sTimerStatus = "";
		/// <summary>
		/// Advanced only when ProcessScanEnd reaches the end of its try block without exception or
		/// early return and the scan was recognized.
		/// </summary>
		public int nScanSequence = 1;
		public Boolean bCheckOut = false;
		public Boolean bCheckIn = false;
		/// <summary>
		/// Read by UpdateUIScanValues only when a user is set and no timer is being kept: the
		/// "Waiting for scan" text is replaced by GetShiftTotalHours.
		/// </summary>
		public Boolean bShowShiftTotal = false;  // used to show shift total mins instead of idle text

		/// <summary>
		/// Cleared after ProcessScanEnd's try block, so it is reset after an exception but not
		/// after the early returns for an inventory scan or an unknown user.
		/// </summary>
		public Boolean bProcessMultiFieldScan = false;
		/// <summary>
		/// Defaults loaded from the registry. SetupDefaultValues copies each one into the current
		/// ids at every scan, provided its record exists and is active.
		/// </summary>
		public String sDefaultUserId = "";
		public String sDefaultProjectId = "";
		public String sDefaultTaskId = "";
		public String sDefaultTaskName = "";
		public String sDefaultCategoryId = "";
		public String sDefaultText1 = "";
		public String sDefaultText2 = "";
		public String sDefaultText3 = "";
		public String sDefaultLocation = "";
		public String sDefaultDevice = "";
		public Boolean bHasCurrentScans = false;
		/// <summary>
		/// A non-empty list switches the display to grid mode in UpdateUIScanValues, hiding the
		/// status, employee and project labels.
		/// </summary>
		public ArrayList CurrentScans = new ArrayList();
		/// <summary>
		/// The prefix set is filled once in the constructor; the requirement set is only created
		/// there.
		/// </summary>
		public BarcodePfxSet BarcodePfxSet = null;
		public BarcodeReqSet BarcodeReqSet = null;
		public Boolean DataGridViewScans_Visible = false;
		public DataTable DataGridViewScans_DataSource = null;
		public Int32 TaskPercCtrl_Value = 0;
		public Boolean TaskPercCtrl_Visible = true;
		public Boolean TaskCompletionLabel_Visible = true;
		public String TaskCompletionLabel_Text = "";
		public Color TaskCompletionLabel_ForeColor = Color.Black;
		public Color TaskPercCtrl_ForeColor = Color.Black;
		public DateTime LastInput = DateTime.Now;
		public TimeSpan SinceLastInput = new TimeSpan(0);

		/// <summary>
		/// Each element is cast to Prompt. The list is rebuilt at every scan, and
		/// SaveUserPromptInput reads the entered values from it.
		/// </summary>
		public ArrayList Prompts = new ArrayList();
		/// <summary>
		/// These output lists are replaced with new empty lists in ProcessScanBegin, so the caller
		/// must read them before the next scan begins.
		/// </summary>
		public ArrayList Errors = new ArrayList();
		public ArrayList MessageBoxAlerts = new ArrayList();
		public ArrayList ShellExecutePaths = new ArrayList();
		public ArrayList FilePreviewPaths = new ArrayList();
		public ArrayList PlaySoundPaths = new ArrayList();
		/// <summary>
		/// Timelogs to stop when bEndSpecificTimers is set. ProcessScanEnd stops each one, then
		/// sets the list back to null.
		/// </summary>
		List<String> EndSpecificTimelogIds;
		List<String> EndTimerPromptTimelogIds;
		Boolean bEndSpecificTimers = false;
		public String sAcceptedScanSound = "";
		public String sAcceptedScanSoundBase64 = "";

		/// <summary>
		/// When non-null at ProcessScanEnd, all timer and user logic is skipped in favour of
		/// ProcessInventoryScan.
		/// </summary>
		InventorySet ScanInventorySet = null;
		ToolControlSet ScanToolControlSet = null;

		Double dPromptQty = -1;
		/// <summary>
		/// Tag strings stored in Prompt.UserObject1 to mark special prompts. SaveUserPromptInput
		/// compares them by string value and hands the prompt to the matching processor.
		/// </summary>
		String TAG_INV_ADD_SUB_BUILD = "TAG_INV_ADD_SUB";
		String TAG_INV_LOC = "TAG_INV_LOC";
		String TAG_SPLITPROJ = "TAG_SPLITPROJ";
		String TAG_JOBSTATUS = "TAG_JOBSTATUS";
		String TAG_TOOL_CHECKINOUT = "TAG_TOOL_CHECKINOUT";
		public String TAG_ENDTIMERBYPROJ = "TAG_ENDTIMERBYPROJ";
		public String TAG_ENDTIMERPROMPT = "TAG_ENDTIMERPROMPT";

		public Boolean bIsBarcodeMacro = false;
		public String sBarcodeMacro = "";
		public ArrayList BarcodeMacroItems = new ArrayList();

		protected String sFirstRequiredScanInitialValue = "";
		protected String sLastDeactiveProjectId = "";

		// Build/check inventory bom
		public Boolean bConstructInventoryBom = false;
		public Boolean bCheckInventoryBom = false;
		public String sConstructInventoryBomId = "";
		public List<String> VerifiedBomInventoryIds = null;
		public List<String> MissingBomInventoryIds = null;
		public List<String> UnfoundBomInventoryNames = null;
		public String sCheckInventoryBomResults = "";
		public Boolean bCheckInventoryBomIsCorrect = false;

		/// <summary>
		/// Further prompt tags, dispatched by SaveUserPromptInput the same way as those above.
		/// </summary>
		String TAG_INV_CONSTRUCT = "TAG_INV_CONSTRUCT";
		String TAG_INV_CHECK = "TAG_INV_CHECK";
		String TAG_INV_QTY = "TAG_INV_QTY";
		public List<RecordsetPropertyValue> NewPropertyValues = new List<RecordsetPropertyValue>();

		/// <summary>
		/// Loads the barcode prefix definitions right away so the first scan can be parsed;
		/// GlobalVars is dereferenced by the data sets here.
		/// </summary>
		public BcData(GlobalVars gv)
		{
			GlobalVars = gv;
			BarcodePfxSet = new BarcodePfxSet(GlobalVars);
			BarcodeReqSet = new BarcodeReqSet(GlobalVars);
			BarcodePfxSet.Fill();
		}

		/// <summary>
		/// First phase of a scan: resets the per-scan state, then finds the single handler that
		/// claims the input. It sets flags and display fields for ProcessScanEnd and the caller,
		/// and never throws; exceptions become an error status.
		/// </summary>
		public void ProcessScanBegin(string sText)
		{
			sProcessText = sText;
			InputTextBox_Text = sText;
			StatusLabel_ForeColor = Color.Black;

			// Only per-scan outputs are reset here; the selection ids and split-collection state
			// carry over from earlier scans.
			sError = "";
			bStartTimer = false;
			bStopTimer = false;
			bTimerStarted = false;
			bTimerStopped = false;
			bPreventTimer = false;
			dShotTimerSeconds = 0;
			bShotTimerUseHoursFormat = false;
			bUnrecognizedScan = false;
			bBarcodeRulePerformed = false;
			BarcodeRuleResultText = "";
			bScanError = false;
			bAddTimerSplitEntryAdded = false;
			bAddTimerSplitToast = false;
			sUnrecognizedScan = "";
			Prompts = new ArrayList();
			Errors = new ArrayList();
			MessageBoxAlerts = new ArrayList();
			ShellExecutePaths = new ArrayList();
			FilePreviewPaths = new ArrayList();
			PlaySoundPaths = new ArrayList();
			bIsBarcodeMacro = false;
			sBarcodeMacro = "";
			BarcodeMacroItems = new ArrayList();

			if (GlobalVars != null)
			{
				GlobalVars.sDiagnosticsText = "";
				GlobalVars.LastDiagnosticsTime = DateTime.Now;
			}

			try
			{
				// Empty or whitespace-only input returns after the resets, leaving the labels as
				// they were.
				if (string.IsNullOrEmpty(sText)) return;
				sText = sText.Trim();
				if (string.IsNullOrEmpty(sText)) return;

				// Defaults are applied before any handler runs, so handlers see the default user,
				// project, task and category when this scan does not supply them.
				SetupDefaultValues();

				// mag card
				String sMagText = sText;
				// A mag-card match ends processing, so prefix and rule checks never see card data.
				if (ProcessMagCardReader(sMagText)) return;

				// prefixes
				ArrayList PrefixPieces = new ArrayList();
				ArrayList PrefixValues = new ArrayList();
				sMagText = sText;
				// ParsePrefixScans fills the two parallel lists. If any prefix piece is found,
				// ProcessPrefixScans handles the whole trimmed text and nothing else runs.
				ParsePrefixScans(sMagText, PrefixPieces, PrefixValues);
				Int32 nPrefixCount = PrefixPieces.Count;
				if (nPrefixCount > 0)
				{
					ProcessPrefixScans(sText, PrefixPieces, PrefixValues);
					return;
				}

				// barcode rules should be checked first so that they override other more specific checks, and in case the
				// input is already recognized (e.g. a split interval) so that the rule result isn't skipped by applying
				// unrecognized input to required scan.

				Boolean bInputAlreadyRecognized = false;
				// sText is passed by ref, so a rule may rewrite the text that every later check
				// sees.
				if (CheckBarcodeRules(ref sText, out bInputAlreadyRecognized)) return;

				// core checks
				if (CheckClear(sText)) return;
				// Each Check returns true once it has consumed the input, which ends the scan. An
				// input matching several handlers is therefore taken by the earliest, and
				// reordering these lines changes which meaning wins.
				if (CheckStop(sText)) return;
				if (CheckCancelTimer(sText)) return;
				if (CheckShiftTotal(sText)) return;
				if (CheckStatusTimelog(sText)) return;
				if (CheckSetProjectStatus(sText)) return;
				if (CheckSetTaskStatus(sText)) return;
				if (CheckSetProjectActive(sText)) return;
				if (CheckSetWorkOrderStatus(sText)) return;
				if (CheckRestartLastTimelog(sText)) return;
				if (CheckSetEmployee(sText, true)) return;
				if (CheckSetTask(sText, true)) return;
				if (CheckSetCategory(sText, true)) return;
				if (CheckSetProject(sText, true)) return;
				if (CheckSetWorkOrder(sText, true)) return;
				if (CheckScanInventoryItem(sText)) return;
				if (CheckScanPromptInventory(sText)) return;
				if (CheckScanInventoryQty(sText)) return;
				if (CheckScanPromptInventoryLocation(sText)) return;
				if (CheckScanBuildInventoryBom(sText)) return;
				if (CheckScanExpenseTemplate(sText)) return;
				if (CheckRunScript(sText)) return;
				if (CheckScanTool(sText)) return;
				if (CheckScanQty(sText)) return;
				if (CheckScanQtyPassed(sText)) return;
				if (CheckScanSpeed(sText)) return;
				if (CheckScanMultiFields(sText)) return;
				// misc features
				if (CheckSetSubproject(sText, true)) return;
				if (CheckPreviewAttachments(sText)) return;
				if (CheckDisplayAttachments(sText)) return;
				if (CheckSetAutosplitProject(sText)) return;

				// Check split /add-time before add timer, since they might use the same command
				if (CheckAddTimerSplit(sText)) return;
				if (CheckViewSplitTimer(sText)) return;
				if (CheckAddTimer(sText)) return;
				
				// Check this before other prompts, in case the label contains keywords that conflict with those prompts. (e.g. don't schedule)
				if (CheckEndTimerPrompt(sText)) return;
				if (CheckEndAdditionalTimer(sText)) return;
				
				if (CheckRunMacro(sText)) return;
				if (CheckShowUpcomingJobs(sText)) return;
				if (CheckShowJobStatus(sText)) return;
				if (CheckDiagnostics(sText)) return;
				if (CheckStopTimers(sText)) return;
				if (CheckParseComposite(sText, true)) return;

				if (CheckIsBuildingInventoryBom(sText)) return;

				// If the input is not a barcode rule and not already recognized, apply it to the first required scan.
				if (bInputAlreadyRecognized == false)
				{
					// Only input that no barcode rule already recognized is offered as the value
					// of the first required scan.
					if (CheckApplyUnrecognizedScanToFirstRequiredScan(sText)) return;
				}

				// Nothing claimed the input: it is recorded as unrecognized and the accepted-scan
				// sound is cleared.
				bUnrecognizedScan = true;
				sUnrecognizedScan = sText;
				sAcceptedScanSound = "";
				sAcceptedScanSoundBase64 = "";

				// If the input is recognized as a barcode input, just turn off the error sound (reported by bUnrecognized)
				if (bInputAlreadyRecognized) bUnrecognizedScan = false;


			}
			catch (Exception ex)
			{
				// Clear drops the current context after an error, and the status shows the message
				// and stack trace in red.
				InputTextBox_Text = "";
				Clear();
				sError = "ProcessScanBegin: " + ex.Message + "\r\n\r\n" + ex.StackTrace;
				StatusLabel_Text = sError;
				StatusLabel_ForeColor = Color.Red;
				Errors.Add(sError);
				bScanError = true;
			}
		}

		/// <summary>
		/// Second phase of a scan. With a known user it runs one action in this priority order:
		/// start (plain, add or split), stop, end specific timelogs, or just save prompts. It then
		/// refreshes the labels; exceptions become an error status.
		/// </summary>
		public void ProcessScanEnd(String sText)
		{
			try
			{
				CollectDiagnosticsText("ProcessScanEnd Start", true);

				// process inventory scan
				if (ScanInventorySet != null)
				{
					// Inventory scans return here, which also skips the sequence increment and the
					// multi-field flag reset at the end.
					ProcessInventoryScan();
					return;
				}

				if (sUserId != "")
				{
					UserSet UserSet = new UserSet(GlobalVars);
					Int32 nUserRec = UserSet.QueryById(sUserId);
					// The user id no longer matches exactly one record: the display is refreshed
					// and any pending flags are left for the next ProcessScanBegin to reset.
					if (nUserRec != 1)
					{
						UpdateUIScanValues();
						return;
					};

					if (bStartTimer)
					{
						bStartTimer = false;
						if (bAddTimerSplit)
						{
							// A different employee mid-collection cancels the split and raises a
							// toast; the same employee adds one entry to the collection.
							if (String.Compare(sUserId, sAddTimerSplitUserId, true) != 0)
							{
								StatusLabel_Text = "Split job collection canceled - a different employee was scanned mid-sequence";
								StatusLabel_ForeColor = Color.Red;
								bScanError = true;
								bAddTimerSplitToast = true;
							}
							else AddCollectedTimerSplitEntry();
							// A split collection records entries instead of starting a timer, so
							// no shot timer is set up.
							bTimerStarted = false;
						}
						else if (bAddTimer) bTimerStarted = new TaskSet(GlobalVars).AddTimerByValues(sUserId, sProjectId, sSubprojectId, sCategoryId, sTaskId, ref sTimelogId, 3);
                        else
                        {
                            CheckStopTimer(); // prompt etc. must be checked first, since it will cancel these
                            if (!bPreventTimer) bTimerStarted = new TaskSet(GlobalVars).StartTimerByValues(sUserId, sProjectId, sSubprojectId, sCategoryId, sTaskId, ref sTimelogId, 3);
                        }

						// Clearing both flags ends the add or split mode whether the entry was
						// added or cancelled.
						bAddTimer = false;
						bAddTimerSplit = false;
						if (bTimerStarted) SetupShotTimerFromTask(sTaskId); // setup the timer for shot output
						SaveDefaultValues();
						SaveUserPromptInput();
						SaveNewPropertyValuesInput();
						// Notes are rebuilt only after prompt and property values are saved to
						// sTimelogId, so the replacement sees the new values.
						TaskSet.ReplaceNotesWithPropertyValuesAndUpdate(GlobalVars, sTimelogId);
						UpdateUIScanValues();

						// if a barcode rule matched, also show the result text
						if (bBarcodeRulePerformed && !string.IsNullOrEmpty(BarcodeRuleResultText))
						{
							// Appends the rule result only when the status does not already
							// contain it, avoiding a duplicate.
							if (StatusLabel_Text.Contains(BarcodeRuleResultText) == false)
								StatusLabel_Text = StatusLabel_Text + ". Also: " + BarcodeRuleResultText;
						}
					}
					else if (bStopTimer)
					{
						bStopTimer = false;
						bTimerStopped = true;

						String sStopTimerProjectId = "";
						TaskSet TaskSetQuery = new TaskSet(GlobalVars);
						TaskSetQuery.QueryTimingTask(sUserId, ref sStopTimerProjectId);

						// For barcode split, capture the labels for the N-1 extra split rows before
						// StopTimerByUser destroys the time division tags.
						List<String> aSplitEntryLabels = TaskSetQuery.BuildAddTimerSplitEntryLabels();

						CollectDiagnosticsText("Stop Timer, StopTimerByUser begin", false);
						// sTimelogId is passed by ref so the prompt and property saves that follow
						// target the timelog just stopped.
						new TaskSet(GlobalVars).StopTimerByUser(sUserId, bTaskCompleted, bTaskCompleted100, ref sTimelogId);
						CollectDiagnosticsText("Stop Timer, StopTimerByUser end", false);

						SaveUserPromptInput();
						SaveNewPropertyValuesInput();
						TaskSet.ReplaceNotesWithPropertyValuesAndUpdate(GlobalVars, sTimelogId);
						CollectDiagnosticsText("Stop Timer, StopAllTimersByValues begin", false);
						String sTimelogIds = "";
						// After the main stop, any other timers still running for the same user
						// are stopped too.
						new TaskSet(GlobalVars).StopAllTimersByValues(sUserId, "", "", out sTimelogIds);
						CollectDiagnosticsText("Stop Timer, StopAllTimersByValues end", false);
						
						String sSplitMsg = "";
						// Builds the split summary: project "A" with extra labels ["B","C"] gives
						// " Split evenly into 3 time logs: A, B, C".
						if (aSplitEntryLabels != null && aSplitEntryLabels.Count > 0)
						{
							String sMainLabel = sProjectName;
							ProjectSet ProjSetLabel = new ProjectSet(GlobalVars);
							// The name is read from the database when the project id still
							// resolves; otherwise the cached sProjectName is used.
							if (ProjSetLabel.QueryById(sProjectId) == 1) sMainLabel = ProjSetLabel.GetValue("Name");

							List<String> aTotalLabels = new List<String>();
							aTotalLabels.Add(sMainLabel);
							aTotalLabels.AddRange(aSplitEntryLabels);
							sSplitMsg = " Split evenly into " + aTotalLabels.Count.ToString() + " time logs: " + String.Join(", ", aTotalLabels);
						}

						// UpdateUIScanValues sets its own status text, so the stop message is
						// written after it to stay visible.
						Clear();
						UpdateUIScanValues();
						StatusLabel_Text = "Timer stopped for " + UserSet.GetName() + sSplitMsg;
						CollectDiagnosticsText("Stop Timer End", false);
					}
					else if (bEndSpecificTimers && EndSpecificTimelogIds != null
						&& EndSpecificTimelogIds.Count > 0)
					{
						bEndSpecificTimers = false;
						// The loop variable hides the field; assigning this.sTimelogId makes each
						// prompt save target the timelog just stopped.
						foreach (var sTimelogId in EndSpecificTimelogIds)
						{
							var TaskSet = new BaseDataSet(GlobalVars).GetTimelogSet(sTimelogId, false);
							if (TaskSet != null)
							{
								TaskSet.SetStopUpdate(DateTime.Now);
								TaskSet.Update();
								this.sTimelogId = sTimelogId;
								SaveUserPromptInput();
								SaveNewPropertyValuesInput();
							}
						}
						EndSpecificTimelogIds = null;
						Clear();
						UpdateUIScanValues();
					}
					else
					{
						// No timer action is pending: prompts are still saved, and a successful
						// barcode rule's result becomes the status.
						SaveUserPromptInput();
						SaveNewPropertyValuesInput();

						if (bBarcodeRulePerformed && !bScanError && !string.IsNullOrEmpty(BarcodeRuleResultText))
							StatusLabel_Text = BarcodeRuleResultText;
					}
				}
				else
				{
					SaveUserPromptInput();
					SaveNewPropertyValuesInput();

					if (bBarcodeRulePerformed && !bScanError && !string.IsNullOrEmpty(BarcodeRuleResultText))
						StatusLabel_Text = BarcodeRuleResultText;
				}

				if(!bUnrecognizedScan) nScanSequence++;
				// A prevented start discards the built-up context so the next scan begins fresh.
				if (bPreventTimer)
				{
					bPreventTimer = false;
					Clear();
				}

			}
			catch (Exception ex)
			{
				InputTextBox_Text = "";
				Clear();
				sError = "ProcessScanEnd: " + ex.Message + "\r\n\r\n" + ex.StackTrace;
				StatusLabel_Text = sError;
				Errors.Add(sError);
				StatusLabel_ForeColor = Color.Red;
				bScanError = true;
			}

			// Runs after a caught exception too, because it sits outside the try block.
			bProcessMultiFieldScan = false;
			CollectDiagnosticsText("ProcessScanEnd End", false);
		}

		/// <summary>
		/// Clears the in-memory defaults only; the registry keeps its values until
		/// SaveDefaultValuesToReg runs.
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
		/// Skipped entirely when any current user, project or task id is set, so registry defaults
		/// never override an active selection. Device falls back to the machine name, except under
		/// the web interface, where it stays empty.
		/// </summary>
		public void LoadDefaultValuesFromReg()
		{
			if ((!String.IsNullOrEmpty(sUserId) || !String.IsNullOrEmpty(sProjectId)) || !String.IsNullOrEmpty(sTaskId)) return;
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
			// A stored user of "None", in any letter case, means no default user.
			if (string.Compare(sDefaultUserId, "None", true) == 0) sDefaultUserId = "";
			String sMachineName = "";
			if (GlobalVars != null && !GlobalVars.bWebInterface) sMachineName = Environment.MachineName;
            if (String.IsNullOrEmpty(sDefaultDevice)) sDefaultDevice = sMachineName;
		}

		/// <summary>
		/// Writes all ten defaults back to the registry, turning a "None" user into an empty string
		/// first.
		/// </summary>
		public void SaveDefaultValuesToReg()
		{
			if (string.Compare(sDefaultUserId, "None", true) == 0) sDefaultUserId = "";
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
		/// Each default is copied only when its query returns exactly one record and that record is
		/// active; otherwise the current id is left unchanged rather than cleared. The default task
		/// also needs the default project active and the task's ProjectID equal to it, ignoring
		/// case. A task in another project is therefore ignored.
		/// </summary>
		protected void SetupDefaultValues()
		{
			UserSet UserSet = new UserSet(GlobalVars);
			ProjectSet ProjectSet = new ProjectSet(GlobalVars);
			ProjectTaskSet TaskSet = new ProjectTaskSet(GlobalVars);
			CategorySet CategorySet = new CategorySet(GlobalVars);

			Int32 nUserRec = UserSet.QueryById(sDefaultUserId);
			Int32 nProjRec = ProjectSet.QueryById(sDefaultProjectId);
			Int32 nTaskRec = TaskSet.QueryById(sDefaultTaskId);
			Int32 nCategoryRec = CategorySet.QueryById(sDefaultCategoryId);

			if (nUserRec == 1 && Globals.StringToBool(UserSet.GetValue("Active")))
				sUserId = sDefaultUserId;

			Boolean bProjectIsActive = Globals.StringToBool(ProjectSet.GetValue("Active"));
			if (nProjRec == 1 & bProjectIsActive) sProjectId = sDefaultProjectId;

			String sTaskProjectId = TaskSet.GetValue("ProjectID");
			if (nTaskRec == 1 & bProjectIsActive & String.Compare(sTaskProjectId, sDefaultProjectId, true) == 0) sTaskId = sDefaultTaskId;

			Boolean bIsCategoryActive = Globals.StringToBool(CategorySet.GetValue("Active"));
			if (nCategoryRec == 1 & bIsCategoryActive) sCategoryId = sDefaultCategoryId;

			SetupDefaultProjectTaskFromName();
		}

		/// <summary>
		/// Resolves the default task by name: first within the current subproject, then
		/// project-wide if that finds nothing. Exactly one match is required, so two same-named
		/// tasks leave sTaskId unchanged. The result overrides any task id set from sDefaultTaskId.
		/// </summary>
		protected void SetupDefaultProjectTaskFromName()
		{
			if (String.IsNullOrEmpty(sDefaultTaskName)) return;
			if (String.IsNullOrEmpty(sProjectId)) return;

			ProjectTaskSet TaskSet = new ProjectTaskSet(GlobalVars);
			Int32 nTaskRec = TaskSet.QueryByName(sDefaultTaskName, sProjectId, sSubprojectId);
			if (nTaskRec == 0) nTaskRec = TaskSet.QueryByName(sDefaultTaskName, sProjectId, "");
			if (!(nTaskRec == 1)) return;

			// This local shadows the field of the same name; the stored default id is not changed.
			String sDefaultTaskId = TaskSet.GetGUID();
			if (string.IsNullOrEmpty(sDefaultTaskId)) return;

			this.sTaskId = sDefaultTaskId;
		}

		/// <summary>
		/// Builds a new timelog from the current ids and default texts, writing it to the database
		/// only when bSaveRecord is true; the caller gets the set either way.
		/// </summary>
		public TaskSet CreateTimelogWithDefaults(Boolean bSaveRecord)
		{
			TaskSet TimelogSet = new TaskSet(GlobalVars);
			TimelogSet.CreateRecord();
			TimelogSet.SetUserIdUpdate(sUserId);
			TimelogSet.SetProjectIdUpdate(sProjectId);
			TimelogSet.SetSubprojectIdUpdate(sSubprojectId);
			TimelogSet.SetCategoryIdUpdate(sCategoryId);
			TimelogSet.SetProjectTaskIdUpdate(sTaskId);
			TimelogSet.SetValue("UserText1", sDefaultText1);
			TimelogSet.SetValue("UserText2", sDefaultText2);
			TimelogSet.SetValue("UserText3", sDefaultText3);
			TimelogSet.SetValue("Location", sDefaultLocation);
			TimelogSet.SetValue("Device", sDefaultDevice);
			if (bSaveRecord) TimelogSet.Update();
			return TimelogSet;
		}

		/// <summary>
		/// Resolves a display name for each non-empty id and composes the employee, status and
		/// project labels. A name is only replaced when its lookup returns exactly one record;
		/// otherwise the previous value stays.
		/// </summary>
		public void UpdateUIScanValues()
		{
			Boolean bDataView = CurrentScans.Count > 0;
			DataGridViewScans_Visible = bDataView;
			StatusLabel_Visible = !bDataView;
			EmployeeLabel_Visible = !bDataView;
			ProjectLabel_Visible = !bDataView;
			String sProjectMsg = "";

			BuildGridDataTable();

			if (sUserId.Length > 0)
			{
				UserSet UserSet = new UserSet(GlobalVars);
				Int32 nRecord = UserSet.QueryById(sUserId);
				if (nRecord == 1) sUserName = UserSet.GetValue("User");
			}

			if (sProjectId.Length > 0)
			{
				ProjectSet ProjectSet = new ProjectSet(GlobalVars);
				Int32 nRecord = ProjectSet.QueryById(sProjectId);
				if (nRecord == 1)
				{
					sProjectName = ProjectSet.GetValue("Name");
					sProjectMsg = ProjectSet.GetValue("BarcodeScanMsg");
				}
			}

			if (sSubprojectId.Length > 0)
			{
				SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
				Int32 nRecord = SubprojectSet.QueryById(sSubprojectId);
				if (nRecord == 1) sSubprojectName = SubprojectSet.GetValue("Name");
			}

			if (sCategoryId.Length > 0)
			{
				CategorySet CategorySet = new CategorySet(GlobalVars);
				Int32 nRecord = CategorySet.QueryById(sCategoryId);
				if (nRecord == 1) sCategoryName = CategorySet.GetValue("Name");
			}

			if (sTaskId.Length > 0)
			{
				ProjectTaskSet TaskSet = new ProjectTaskSet(GlobalVars);
				Int32 nRecord = TaskSet.QueryById(sTaskId);
				// The task's own project and subproject names override the ones found above, and
				// its scan message is appended to the project's after ", ".
				if (nRecord == 1)
				{
					sTaskName = TaskSet.GetValue("Name");
					sProjectName = TaskSet.GetProjectName();
					sSubprojectName = TaskSet.GetSubprojectName();
					String sTaskMsg = TaskSet.GetValue("BarcodeScanMsg");
					if (!string.IsNullOrEmpty(sProjectMsg)) sProjectMsg += ", ";
					sProjectMsg += sTaskMsg;
				}
			}

			if (sWorkOrderId.Length > 0)
			{
				WorkOrderSet WorkOrderSet = new WorkOrderSet(GlobalVars);
				Int32 nRecord = WorkOrderSet.QueryById(sWorkOrderId);
				if (nRecord == 1) sWorkOrderName = WorkOrderSet.GetValue("Name");
			}

			if (sUserId.Length > 0 && sUserName.Length > 0)
			{
				EmployeeLabel_Text = sUserName;
				TaskSet TimingTask = new TaskSet(GlobalVars);
				bTimerRunning = TimingTask.IsTimerRunning(sUserId, ref sTimerStatus, false);

				// If a timer is already running, and we did not add a new timer, keep the prior status
				if (bTimerRunning && !bAddTimer && !bAddTimerSplit)
				{
					StatusLabel_Text = sTimerStatus;
					StatusLabel_ForeColor = Color.Black;
					ProjectLabel_Text = "";
					return;
				}
				else // otherwise clear the status text
				{
					StatusLabel_Text = "Waiting for scan";
					StatusLabel_ForeColor = Color.Black;
				}

				if (bShowShiftTotal)
				{
					string shiftTotalHours = GetShiftTotalHours();
					StatusLabel_Text = shiftTotalHours;
				}
			}
			else
			{
				// If a prior status message is already set (e.g. a barcode rule result),
				// don't overwrite it with "Waiting" - let the rule plugin's status persist.
				Boolean bPreserveExisting = false;
				if (!string.IsNullOrEmpty(StatusLabel_Text) && StatusLabel_Text != "Waiting for scan")
				{
					bPreserveExisting = bBarcodeRulePerformed;
				}
				if (!bPreserveExisting) StatusLabel_Text = "Waiting for scan";

				EmployeeLabel_Text = "Waiting for employee name...";
				StatusLabel_ForeColor = Color.Black;
			}

			// Joins the non-empty parts with ", ". Project "P", task "T", category "C" and no
			// subproject or work order give "P, T, Category: C", and entered prompt values are
			// appended after that.
			if (!string.IsNullOrEmpty(sProjectName) || !string.IsNullOrEmpty(sTaskName)
				|| !string.IsNullOrEmpty(sSubprojectName) || !string.IsNullOrEmpty(sCategoryName)
				|| !string.IsNullOrEmpty(sWorkOrderName))
			{
				var sProjectAndTaskName = sProjectName;
				if (!string.IsNullOrEmpty(sSubprojectName) && !string.IsNullOrEmpty(sProjectAndTaskName)) sProjectAndTaskName += ", ";
				sProjectAndTaskName += sSubprojectName;
				if (!string.IsNullOrEmpty(sTaskName) && !string.IsNullOrEmpty(sProjectAndTaskName)) sProjectAndTaskName += ", ";
				sProjectAndTaskName += sTaskName;
				if (!string.IsNullOrEmpty(sCategoryName))
				{
					if (!string.IsNullOrEmpty(sProjectAndTaskName)) sProjectAndTaskName += ", ";
					sProjectAndTaskName += "Category: " + sCategoryName;
				}
				if (!string.IsNullOrEmpty(sWorkOrderName) && !string.IsNullOrEmpty(sProjectAndTaskName)) sProjectAndTaskName += ", ";
				sProjectAndTaskName += sWorkOrderName;
				sProjectAndTaskName = AddPromptValues(sProjectAndTaskName);
				ProjectLabel_Text = sProjectAndTaskName;
			}
			else
			{
				ProjectLabel_Text = "Waiting for project or task name...";
			}

			// Runs last so a project or task scan message replaces both "Waiting for scan" and any
			// rule text, shown in dark green.
			if (!string.IsNullOrEmpty(sProjectMsg))
			{
				StatusLabel_Text = sProjectMsg;
				StatusLabel_ForeColor = Color.DarkGreen;
			}

		}
		/// <summary>
		/// Appends each entered, non-empty prompt value after ", ". "P" with prompt values "5" and
		/// "" gives "P, 5".
		/// </summary>
		private String AddPromptValues(String sText)
		{
			if (Prompts == null || Prompts.Count == 0) return sText;

			for (int i = 0; i < Prompts.Count; i++)
			{
				Prompt Prompt = (Prompt)Prompts[i];
				if (!Prompt.bValueEntered) continue;
				if (String.IsNullOrEmpty(Prompt.sValue)) continue;
				if (!String.IsNullOrEmpty(sText)) sText += ", ";
				sText += Prompt.sValue;
			}

			return sText;
		}

		/// <summary>
		/// Saves entered prompt values. The three dedicated end-timer and job-status prompts take
		/// precedence over everything else. Otherwise each entered prompt is either an inventory
		/// prompt, a field of the current timelog, or a tagged special prompt whose processor runs
		/// before the method returns, so prompts after the first tagged one are not reached.
		/// </summary>
		private void SaveUserPromptInput()
		{
			if (Prompts == null || Prompts.Count == 0) return;

			// If processing with a special dedicated stop timer prompt,
			// just return to avoid setting the property value to an empty string.
			if (CheckHasEndTimerByProject())
			{
				ProcessEndTimerByProject();
			}
			else if (CheckHasJobStatusPrompt())
			{
				ProcessJobStatusPrompt();
			}
			else if (CheckHasEndTimerPrompt())
			{
				ProcessEndTimerPrompt();
			}
			else
			{
				for (int i = 0; i < Prompts.Count; i++)
				{
					Prompt Prompt = (Prompt)Prompts[i];
					if (!Prompt.bValueEntered) continue;
					if (Prompt.nInfoType == 1)
					{
						ProcessInventoryPrompt(Prompt);
						continue;
					}
					if (Prompt.UserObject1 != null && Prompt.UserObject1 is TaskSet)
					{
						TaskSet TimelogSet = new TaskSet(GlobalVars);
						// The timelog is looked up again for every prompt; if sTimelogId no longer
						// matches one record, that value is silently skipped.
						Int32 nRecord = TimelogSet.QueryById(sTimelogId);
						if (nRecord == 1) SaveTimelogValue(TimelogSet, Prompt.sField, Prompt.sValue);
					}
					else if (Prompt.UserObject1 != null && Prompt.UserObject1 is String)
					{
						String sSpecial = Prompt.UserObject1 as String;
						// A tag string that matches none of these checks falls through, and the
						// loop moves to the next prompt.
						if (sSpecial == TAG_INV_ADD_SUB_BUILD)
						{
							ProcessInventoryAddSubBuild();
							return;
						}
						else if (sSpecial == TAG_INV_LOC)
						{
							ProcessInventoryLocation();
							return;
						}
						else if (sSpecial == TAG_INV_CONSTRUCT)
						{
							ProcessConstructInventoryBom(Prompt);
							return;
						}
						else if (sSpecial == TAG_INV_CHECK)
						{
							ProcessCheckInventoryBom(Prompt);
							return;
						}
						else if (sSpecial == TAG_INV_QTY)
						{
							ProcessInventoryQty(Prompt);
							return;
						}
						else if (sSpecial == TAG_SPLITPROJ)
						{
							ProcessSplitProjectTimer();
							return;
						}
						else if (sSpecial == TAG_ENDTIMERBYPROJ)
						{
							ProcessEndTimerByProject();
							return;
						}
						else if (sSpecial == TAG_ENDTIMERPROMPT)
						{
							ProcessEndTimerPrompt();
							return;
						}
						else if (sSpecial == TAG_TOOL_CHECKINOUT)
						{
							ProcessToolControlCheckInOut();
							return;
						}
					}
					else if (Prompt.UserObject1 != null && Prompt.UserObject1 is InventorySet)
					{
					}
				}
			}
		}

	}
}
