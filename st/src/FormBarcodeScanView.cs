/*
 * Polls the input box for scanner, typed or spoken text, passes each finished entry to BcData as a
 * scan, and shows BcData's results in labels, toasts, dialogs, sounds and a countdown ring. A 100
 * ms timer drives ProcessInputText. It clears stale input after nAutoClearSecs, waits for 250 ms
 * without typing, needs a line end when auto-accept is off, and blocks re-entry with
 * bProcessingScan. ProcessScan runs BcData's begin step, collects prompted values through modal
 * dialogs and runs the end step. It then empties BcData's queued errors, alerts, file launches,
 * previews and sounds, clearing each list after use. Macros replay their items through the same
 * path on a 250 ms timer, and a timer start or stop flashes the background and grows or shrinks
 * the ring.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using bcdata;
using bc;
using radata;
using cysafen;
using rptdata;

namespace st
{
    public partial class FormBarcodeScanView : BaseDockContent
    {
        /// <summary>
        /// Polls the input box. The constructor replaces this instance with a new one before
        /// starting it.
        /// </summary>
        System.Windows.Forms.Timer InputTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Reset on every TextChanged. The macro timer backdates it so its items pass the
        /// quiet-period check.
        /// </summary>
        DateTime LastInput = DateTime.Now;
        TimeSpan SinceLastInput = new TimeSpan(0);

        /// <summary>
        /// Set only while ProcessScan runs. The modal dialogs inside a scan run their own message
        /// loop, so the 100 ms timer can tick mid-scan, and this flag stops a second scan from
        /// starting.
        /// </summary>
        bool bProcessingScan = false;

        /// <summary>
        /// When false, input is held until it contains a carriage return or line feed. A registry
        /// value of "0" or "OFF" in any case turns it off.
        /// </summary>
        public bool bAutoAcceptInput = true;
        /// <summary>
        /// Seconds without typing after which pending input and the selected employee, project,
        /// task and category are cleared. The constructor only takes a registry value between 1 and
        /// 86399.
        /// </summary>
        public int nAutoClearSecs = 60;

        /// <summary>
        /// Net count of "Larger text" clicks minus "Smaller text" clicks. It is saved to the
        /// registry and replayed when the form is shown.
        /// </summary>
        int nFontUpClicks = 0;

        BcData BcData;

        public BarcodeDefaults BarcodeDefaultValues;
        public object SelectedObject;

        public bool bUnrecognizedScan = false;
        public string sUnrecognizedScan = "";

        /// <summary>
        /// The macro replay timer, the index of the next item to feed, and a private copy of
        /// BcData's macro item list.
        /// </summary>
        System.Windows.Forms.Timer MacroTimer = new System.Windows.Forms.Timer();
        int nProcessingBarcodeMacroItem = 0;
        ArrayList BarcodeMacroItems = new ArrayList();

        /// <summary>
        /// Background flash state. OriginalBackColor is captured on the first flash and is used to
        /// restore the color after every later flash.
        /// </summary>
        System.Windows.Forms.Timer FlashBackgroundTimer = new System.Windows.Forms.Timer();
        int nFlashBackgroundCycles = 0;
        bool bFlashBackgroundTimerStarted = false;
        Color FlashBackgroundColor = Color.White;
        Color? OriginalBackColor = null;

        /// <summary>
        /// Countdown state. The remaining seconds go down by one each second and can drop below
        /// zero.
        /// </summary>
        System.Windows.Forms.Timer ShotTimerTickTimer = new System.Windows.Forms.Timer();
        double dShotTimerOriginalSeconds = 0;
        double dShotTimerRemainingSeconds = 0;
        bool bShotTimerUseHoursFormat = false;
        bool bShotTimerActive = false;

        /// <summary>
        /// Ring size animation. Progress runs from 0 to 1 and scales the ring from 0 to 148 px and
        /// the gap beside it from 0 to 16 px over 300 ms.
        /// </summary>
        System.Windows.Forms.Timer ShotTimerSizeAnimTimer = new System.Windows.Forms.Timer();
        float fShotTimerSizeAnimFrom = 0f;
        float fShotTimerSizeAnimTo = 0f;
        float fShotTimerSizeProgress = 0f;
        DateTime ShotTimerSizeAnimStartTime = DateTime.Now;
        bool bShotTimerSizeAnimHideWhenDone = false;
        const int SHOTTIMER_FULL_SIZE = 148;
        const int SHOTTIMER_GAP = 16;
        const int SHOTTIMER_ANIM_MS = 300;

        /// <summary>
        /// Form1 is assigned before InitializeComponent and before any handler that uses it can
        /// run.
        /// </summary>
        public FormBarcodeScanView(Form1 parent)
        {
            Form1 = parent;
            InitializeComponent();

            BarcodePictureBox.BackgroundImage = Images.GetImageByPreferredSizeStatic(Images.BARCODEWEBPAGE, 256);

            // The designer gives these buttons the text "X". It is blanked here so only the loaded
            // image shows.
            OptionsMenuButton.Image = Images.GetImageByPreferredSizeStatic(Images.OPTTIONSMENU, 24);
            OptionsMenuButton.Text = "";
            OptionsMenuButton.bDrawBackgroundOnPaint = false;

            SpeechMicButton.Image = Images.GetImageByPreferredSizeStatic(Images.MIC_ON, 32);
            SpeechMicButton.Text = "";
            SpeechMicButton.bDrawBackgroundOnPaint = false;

            TapToStartIcon.Image = Images.GetImageByPreferredSizeStatic(Images.TAPTOSTART, 32);
            TapToStartIcon.Text = "";
            TapToStartIcon.bDrawBackgroundOnPaint = false;
            TapToStartClearButton.Image = Images.GetImageByPreferredSizeStatic(Images.REMOVE, 32);
            TapToStartClearButton.Text = "";
            TapToStartClearButton.bDrawBackgroundOnPaint = false;
            TapToStartCloseButton.Image = Images.GetImageByPreferredSizeStatic(Images.DELETE, 32);
            TapToStartCloseButton.Text = "";
            TapToStartCloseButton.bDrawBackgroundOnPaint = false;

            // Both are built from the shared global variables. BcData holds all scan state that
            // the UI mirrors.
            BcData = new BcData(Program.GlobalVars);
            BarcodeDefaultValues = new BarcodeDefaults(Program.GlobalVars);

            // A missing or empty value, or anything other than "0" or "OFF", leaves auto-accept
            // on. The final setting is copied into BcData.
            string sAcceptBarcode = Globals.GetRegKey(@"FenmeNex\Barcode", "AutoAccept");
            if (string.IsNullOrEmpty(sAcceptBarcode) == false)
            {
                if (sAcceptBarcode == "0") bAutoAcceptInput = false;
                if (sAcceptBarcode.ToUpper() == "OFF") bAutoAcceptInput = false;
            }
            BcData.bAutoAcceptInput = bAutoAcceptInput;

            // Example: "90" gives 90 seconds. "0", a negative value or "100000" fails the range
            // check, so the default of 60 is kept.
            int nAutoScanInputSeconds = 60;
            string sAutoScanInputSeconds = Globals.GetRegKey(@"FenmeNex\Barcode", "AutoClear seconds");
            if (string.IsNullOrEmpty(sAutoScanInputSeconds) == false)
            {
                nAutoScanInputSeconds = Globals.StringToLong(sAutoScanInputSeconds);
            }
            if (nAutoScanInputSeconds > 0 &&
                nAutoScanInputSeconds < 60 * 60 * 24)
            {
                nAutoClearSecs = nAutoScanInputSeconds;
            }

            EmployeePictureBox.Image = Images.GetImageStatic(Images.RECORD_USER_ENABLED);
            JobPictureBox.Image = Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED);
            TaskPictureBox.Image = Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED);

            // Starts at once, so polling runs before the form is shown.
            InputTimer = new System.Windows.Forms.Timer();
            InputTimer.Interval = 100;
            InputTimer.Tick += InputTimer_Tick;
            //Start Timer  
            InputTimer.Start();

            // Ticks once a second, but only after StartShotTimer starts it.
            ShotTimerTickTimer = new System.Windows.Forms.Timer();
            ShotTimerTickTimer.Interval = 1000;
            ShotTimerTickTimer.Tick += ShotTimerTickTimer_Tick;

            ShotTimerSizeAnimTimer = new System.Windows.Forms.Timer();
            // About 20 frames over the 300 ms animation.
            ShotTimerSizeAnimTimer.Interval = 15;
            ShotTimerSizeAnimTimer.Tick += ShotTimerSizeAnimTimer_Tick;
            // Relaying out on resize keeps the ring pinned to the right edge. Progress 0 gives the
            // text box the full row width and hides the ring at zero size.
            InputRowPanel.Resize += InputRowPanel_Resize;
            ApplyShotTimerSizeProgress(0f);
        }

        /// <summary>
        /// The saved font scale is applied first. BcData then refreshes its UI values, which
        /// UpdateControls copies to the controls. The tap-to-start panel follows its registry flag.
        /// </summary>
        private void FormBarcodeScanView_Shown(object sender, EventArgs e)
        {
            LoadFontsFromReg();
            BcData.UpdateUIScanValues();
            UpdateControls();
            bool bShowTapToStart = cysafen.Globals.StringToBool(Globals.GetRegKey(@"FenmeNex\Barcode", "Show Tap To Start"));
            TapToStartPanel.Visible = bShowTapToStart;
            InputTextBox.Focus();
        }

        /// <summary>
        /// Rebuilds the buttons only if the registry flag is on. If it is off, the panel is shown
        /// with whatever buttons it already holds.
        /// </summary>
        public void ShowTapToStartPanel()
        {
            TapToStartPanel.Visible = true;
            RebuildTapToStartItems();
            InputTextBox.Focus();
        }

        private void InputTimer_Tick(object sender, EventArgs e)
        {
            ProcessInputText();
        }

        /// <summary>
        /// Called every 100 ms and directly by the macro and speech paths. Example: a scanner types
        /// "E123\r" and the last keystroke was 120 ms ago, so this returns. On a tick 250 ms or
        /// more after the last keystroke, the text is processed.
        /// </summary>
        void ProcessInputText()
        {
            var strInputText = InputTextBox.Text;
            // Only the local copy is rewritten. The text box keeps the escape sequences.
            SubstituteEscapeChars(ref strInputText);

            SinceLastInput = DateTime.Now - LastInput;
            // The stale check runs before the quiet check and ignores the auto-accept setting.
            // Example: nAutoClearSecs 60, last keystroke 61 s ago and a user id selected, so
            // everything is cleared.
            if (SinceLastInput.TotalSeconds > nAutoClearSecs && bProcessingScan == false)
            {
                // Clearing only when something is pending stops an idle form from rerunning Clear
                // on every tick.
                if (strInputText.Length > 0 ||
                    BcData.sUserId.Length > 0 ||
                    BcData.sProjectId.Length > 0 ||
                    BcData.sTaskId.Length > 0 ||
                    BcData.sCategoryId.Length > 0)
                {
                    Clear();
                    return;
                }
            }
            if (SinceLastInput.TotalMilliseconds < 250)
            {
                // quietly return, so the user can continue typing
                return;
            }

            // Manual mode: without a line end the text is left for the user to finish.
            if (bAutoAcceptInput == false && strInputText.IndexOf('\r') < 0 && strInputText.IndexOf('\n') < 0)
            {
                // quietly return without processing the scan, so the user can continue typing
                return;
            }


            // Whitespace-only text is never processed and stays in the box.
            if (strInputText.Trim().Length == 0)
            {
                return;
            }

            if (bProcessingScan)
            {
                return;
            }
            bProcessingScan = true;

            // ProcessScan catches exceptions from its body, so the flag is normally reset here.
            ProcessScan(strInputText);

            bProcessingScan = false;


            // The registry values and the toast are updated after every processed entry, including
            // entries whose prompts were cancelled.
            string sStatus = StatusLabel.Text + "\r\n" + EmployeeLabel.Text + "\r\n" + ProjectLabel.Text;
            Globals.SetRegKey("FenmeNex", "Scan Label", sStatus);
            Globals.SetRegKey("FenmeNex", "Scan Username", BcData.sUserName);
            Globals.SetRegKey("FenmeNex", "Scan UserId", BcData.sUserId);

            ToastMessage(sStatus);

            RefocusInputTextBox();
        }

        /// <summary>
        /// The second focus request is queued with BeginInvoke, so it runs after pending messages
        /// such as those from dialogs closed during the scan. The disposal check keeps the queued
        /// call away from a closed form.
        /// </summary>
        void RefocusInputTextBox()
        {
            InputTextBox.Focus();

            BeginInvoke(() =>
            {
                if (!IsDisposed && !InputTextBox.IsDisposed)
                {
                    InputTextBox.Focus();
                }
            });

        }

        /// <summary>
        /// Also fires when code sets Text, for example in UpdateControls or for macro items, so
        /// those changes restart the 250 ms quiet period too.
        /// </summary>
        private void InputTextBox_TextChanged(object sender, EventArgs e)
        {
            LastInput = DateTime.Now;
        }

        void ToastMessage(string sMessage)
        {
            StToaster.ShowInfo("", sMessage, -1);
        }
        void ToastInfo(string sTitle, string sMessage)
        {
            StToaster.ShowInfo(sTitle, sMessage, -1);
        }
        void ToastError(string sTitle, string sMessage)
        {
            StToaster.ShowError(sTitle, sMessage, -1);
        }

        /// <summary>
        /// One error toast per entry. The list is emptied so the same errors are not shown again
        /// after the next scan.
        /// </summary>
        void ShowBcDataErrors()
        {
            foreach (var sError in BcData.Errors)
            {
                ToastError("Barcode Scan Error", (string)sError);
            }
            BcData.Errors.Clear();
        }
        /// <summary>
        /// Each alert is a blocking message box, shown one after another in list order.
        /// </summary>
        void ShowBcDataMessageBoxAlerts()
        {
            foreach (MessageAlert mbAlert in BcData.MessageBoxAlerts)
            {
                MessageBox.Show(mbAlert.sMessage, mbAlert.sTitle,
                    (MessageBoxButtons)mbAlert.MbButtons, mbAlert.MbIcon);
            }
            BcData.MessageBoxAlerts.Clear();
        }

        /// <summary>
        /// Each path is launched separately. A failed launch writes its message to the status
        /// label, and a later failure replaces an earlier message.
        /// </summary>
        void BcDataShellExecute()
        {
            foreach (string sPath in BcData.ShellExecutePaths)
            {
                try
                {
                    System.Diagnostics.Process.Start(sPath);
                }
                catch (Exception e)
                {
                    string sUserError = "File display error:\r\n\r\n" + sPath + "\r\n\r\n" + e.Message;
                    StatusLabel.Text = sUserError;
                }
            }
            BcData.ShellExecutePaths.Clear();

        }
        /// <summary>
        /// All pending paths share one modal preview. They are copied out and cleared before the
        /// dialog opens.
        /// </summary>
        void ShowBcDataFilePreviews()
        {
            if (BcData.FilePreviewPaths.Count > 0)
            {
                var frmPreview = new FormFilePreview();
                frmPreview.FilePreviewPaths.AddRange(BcData.FilePreviewPaths);
                BcData.FilePreviewPaths.Clear();
                frmPreview.ShowDialog();
            }

        }
        /// <summary>
        /// Each path gets its own SoundPlayer. Load or play errors go to the status label, and the
        /// list is always cleared afterwards.
        /// </summary>
        void BcDataPlaySounds()
        {
            foreach (string sPath in BcData.PlaySoundPaths)
            {
                try
                {
                    var sndPlayer = new SoundPlayer(sPath);
                    sndPlayer.Play();
                }
                catch (Exception e)
                {
                    string sUserError = "System.Media.SoundPlayer error:" + "\r\n" + e.Message;
                    StatusLabel.Text = sUserError;
                }
            }
            BcData.PlaySoundPaths.Clear();

        }
        /// <summary>
        /// Mirrors BcData into the controls. The text box is only written when it differs, which
        /// avoids a needless TextChanged that would reset LastInput.
        /// </summary>
        private void UpdateControls()
        {
            if (InputTextBox.Text != BcData.InputTextBox_Text)
            {
                InputTextBox.Text = BcData.InputTextBox_Text;
            }

            // Each label prefers BcData's display text and falls back to the raw name when that
            // text is empty.
            string sUserName = BcData.EmployeeLabel_Text;
            if (string.IsNullOrEmpty(sUserName))
                sUserName = BcData.sUserName;

            string sProjectName = BcData.ProjectLabel_Text;
            if (string.IsNullOrEmpty(sProjectName))
                sProjectName = BcData.sProjectName;

            string sTaskName = BcData.TaskLabel_Text;
            if (string.IsNullOrEmpty(sTaskName))
                sTaskName = BcData.sTaskName;

            StatusLabel.Text = BcData.StatusLabel_Text + " ";
            EmployeeLabel.Text = sUserName;
            ProjectLabel.Text = sProjectName;
            TaskLabel.Text = sTaskName;

            StatusLabel.Visible = BcData.StatusLabel_Visible;
            EmployeeLabel.Visible = BcData.EmployeeLabel_Visible;
            ProjectLabel.Visible = BcData.ProjectLabel_Visible;

            StatusLabel.ForeColor = BcData.StatusLabel_ForeColor;

            // Every call made while BcData reports a started timer with positive seconds restarts
            // the countdown from BcData's value. A stop report shrinks and hides the ring.
            if (BcData.bTimerStarted && BcData.dShotTimerSeconds > 0)
            {
                double dShotTimerSeconds = BcData.dShotTimerSeconds;
                StartShotTimer(dShotTimerSeconds, BcData.bShotTimerUseHoursFormat);
            }
            else if (BcData.bTimerStopped)
            {
                StopShotTimer();
            }

            RebuildTapToStartItems();
        }

        void Clear()
        {
            BcData.Clear();
            UpdateControls();
        }

        /// <summary>
        /// Returns true at once when there are no prompts. Values are written to a prompt only
        /// after its dialog, inventory check and quantity all pass, so a failure leaves
        /// bValueEntered false for that prompt.
        /// </summary>
        bool GetUserInput(out string sErrorResults)
        {
            sErrorResults = "";
            if (BcData.Prompts == null || BcData.Prompts.Count == 0) return true;

            for (int i = 0; i < BcData.Prompts.Count; i++)
            {
                Prompt prompt = (Prompt)BcData.Prompts[i];
                prompt.bValueEntered = false;
                // Info-only prompts show a plain message box and collect nothing.
                if (prompt.bCollectValue == false)
                {
                    System.Windows.Forms.MessageBox.Show(prompt.sPrompt, prompt.sTitle);
                    continue;
                }
                FormRequiredScan frmPrompt = new FormRequiredScan();
                frmPrompt.BcData = BcData;
                frmPrompt.Prompt = prompt;
                frmPrompt.NameLabelText = prompt.sTitle;
                frmPrompt.PromptLabelText = prompt.sPrompt;
                frmPrompt.InitialValue = prompt.sInitialValue;
                // EntryType 0 is used for scanned prompts and 1 for the other prompts.
                frmPrompt.EntryType = prompt.bScanValue ? 0 : 1;
                frmPrompt.ShowDialog();
                // A cancel returns false with an empty error, so ProcessScan resets without
                // showing a red status.
                if (frmPrompt.bCancel) return false;

                if (prompt.nInfoType == (int)BarcodeReqIfType.Consumes)
                {
                    string sInventoryNameOrCode = frmPrompt.sValue;
                    InventorySet rstInventory = new InventorySet(Program.GlobalVars);
                    // Inventory consumption needs exactly one match. Example: "BOLT" matching two
                    // items gives nInv 2 and the "Multiple inventory items" error.
                    int nInv = rstInventory.QueryByNameOrCode(sInventoryNameOrCode);
                    if (nInv == 0)
                    {
                        sErrorResults = frmPrompt.sValue + " is not  a valid inventory name or SKU!";
                        return false;
                    }
                    else if (nInv > 1)
                    {
                        sErrorResults = "Multiple inventory items with this name or SKU: " + sInventoryNameOrCode;
                        return false;
                    }
                }

                double dQtyEntered = 0;
                if (prompt.bRequestQty)
                {
                    FormRequiredScan frmPromptQty = new FormRequiredScan();
                    frmPrompt.BcData = BcData;
                    frmPromptQty.Prompt = prompt;
                    frmPromptQty.NameLabelText = frmPrompt.sValue;
                    frmPromptQty.PromptLabelText = "Please enter a quantity";
                    frmPromptQty.ShowDialog();
                    // A quantity that converts to zero is rejected the same way as a cancel.
                    dQtyEntered = Globals.StringToDouble(frmPromptQty.sValue);
                    if (frmPromptQty.bCancel || dQtyEntered == 0)
                    {
                        return false;
                    }
                }
                prompt.sValue = frmPrompt.sValue;
                prompt.dQtyEntered = dQtyEntered;
                prompt.bValueEntered = true;
            }
            return true;
        }

        /// <summary>
        /// Order matters: begin, prompts, end, UI refresh, drain BcData's queues, start any macro,
        /// then check for an unrecognized scan, which clears state last.
        /// </summary>
        void ProcessScan(string sText)
        {
            try
            {
                string sEndScanError = "";

                BcData.LoadDefaultValuesFromReg();
                BcData.ProcessScanBegin(sText);
                // Walks the prompts that ProcessScanBegin left in BcData.
                var bSuccessUserInput = GetUserInput(out sEndScanError);
                if (bSuccessUserInput == false)
                {
                    // A prompt failure discards the input and all scan state, including the static
                    // substitute id. The red status then overrides the one UpdateControls just
                    // set.
                    InputTextBox.Text = "";
                    BcData.Clear();
                    BcData.Prompts = new ArrayList();
                    FormRequiredScan.sSubstituteRecordId = "";
                    UpdateControls();
                    if (sEndScanError.Length > 0)
                    {
                        StatusLabel.Text = sEndScanError + " ";
                        StatusLabel.Visible = true;
                        StatusLabel.ForeColor = Color.Red;
                    }
                    return;
                }
                else
                {
                    BcData.ProcessScanEnd(sText);
                }

                UpdateControls();
                // The flash is green for a start and orange-red for a stop.
                if (BcData.bTimerStarted || BcData.bTimerStopped)
                {
                    StartFlashBackgroundTimer(BcData.bTimerStarted);
                }

                ShowBcDataErrors();
                ShowBcDataMessageBoxAlerts();
                BcDataShellExecute();
                ShowBcDataFilePreviews();
                BcDataPlaySounds();

                CheckProcessBarcodeMacro();

                // The static substitute id is reset after every completed scan so it cannot carry
                // into the next one.
                FormRequiredScan.sSubstituteRecordId = "";

                CheckDisplayUnrecognizedAssistant();
            }
            catch (Exception ex)
            {
                // fail silently
                var sError = "ProcessScan: BcData Error: " + ex.Message + "\r\n\r\n" + ex.StackTrace;

                // The error is only queued. It is toasted the next time ShowBcDataErrors runs,
                // which is during a later scan.
                BcData.Errors.Add(sError);
            }

        }

        /// <summary>
        /// Acts only when BcData flags the scan and supplies its text. Admin users get the
        /// assistant, and everyone else gets a warning toast.
        /// </summary>
        void CheckDisplayUnrecognizedAssistant()
        {
            if (BcData.bUnrecognizedScan == false) return;
            if (string.IsNullOrEmpty(BcData.sUnrecognizedScan)) return;

            // Copied out before BcData.Clear, which follows, so the text stays readable through
            // the public fields.
            bUnrecognizedScan = BcData.bUnrecognizedScan;
            sUnrecognizedScan = BcData.sUnrecognizedScan;

            InputTextBox.Text = "";
            BcData.Clear();

            if (Program.GlobalVars.UserLogin != null && Program.GlobalVars.UserLogin.bAdmin)
            {
                FormAssistant.ShowUnrecognizedScanAssistant(sUnrecognizedScan);
            }
            else
            {
                string sMessage = "I didn't recognize that last scan:" + "\r\n\r\n" + sUnrecognizedScan;
                StToaster.ShowWarning("", sMessage, -1);
            }

            return;
        }

        /// <summary>
        /// The items are copied so later changes to BcData do not affect the replay. A macro
        /// started while another runs stops the old timer and starts again from item 0.
        /// </summary>
        private void CheckProcessBarcodeMacro()
        {
            if (!BcData.bIsBarcodeMacro) return;
            if (string.IsNullOrEmpty(BcData.sBarcodeMacro)) return;
            if (BcData.BarcodeMacroItems == null || BcData.BarcodeMacroItems.Count == 0) return;

            nProcessingBarcodeMacroItem = 0;
            BarcodeMacroItems = new ArrayList();
            BarcodeMacroItems.AddRange(BcData.BarcodeMacroItems);

            MacroTimer.Stop();
            MacroTimer = new System.Windows.Forms.Timer();
            MacroTimer.Interval = 250;
            MacroTimer.Tick += MacroTimer_Tick;
            MacroTimer.Start();

        }
        /// <summary>
        /// Finishes once every item has been fed. While a scan is in progress the tick is skipped,
        /// so the current item waits for the next tick.
        /// </summary>
        private void MacroTimer_Tick(object sender, EventArgs e)
        {
            if (nProcessingBarcodeMacroItem >= BarcodeMacroItems.Count)
            {
                MacroTimer.Stop();
                nProcessingBarcodeMacroItem = 0;
                BarcodeMacroItems = new ArrayList();
                return;
            }
            if (bProcessingScan) return;

            InputTextBox.Text = (string)BarcodeMacroItems[nProcessingBarcodeMacroItem];
            // Setting Text fires TextChanged, which sets LastInput to now. Backdating it by half a
            // second afterwards lets the 250 ms quiet check pass on this call.
            LastInput = DateTime.Now.AddSeconds(-.5F);
            // Macro items carry no line end, so auto-accept is forced on to get them processed. The
            // previous setting is put back once the item has been processed.
            bool bPrevAutoAcceptInput = bAutoAcceptInput;
            bAutoAcceptInput = true;

            ProcessInputText();
            bAutoAcceptInput = bPrevAutoAcceptInput;

            // The index advances even when ProcessInputText returned without processing, for
            // example for blank items, so those items are not retried.
            nProcessingBarcodeMacroItem++;
        }

        /// <summary>
        /// A flash already running is cut short and the saved color restored before the new one
        /// starts. The original color is captured only on the first call.
        /// </summary>
        void StartFlashBackgroundTimer(bool bTimerStarted)
        {
            bFlashBackgroundTimerStarted = bTimerStarted;
            nFlashBackgroundCycles = 0;
            FlashBackgroundTimer.Stop();
            FlashBackgroundTimer.Tick -= FlashBackgroundTimer_Tick;

            if (OriginalBackColor != null && OriginalBackColor.HasValue)
            {
                BackColor = OriginalBackColor.Value;
            }
            if (OriginalBackColor == null || OriginalBackColor.HasValue == false)
            {
                OriginalBackColor = BackColor;
            }
            FlashBackgroundColor = bFlashBackgroundTimerStarted ? Color.LightSeaGreen : Color.OrangeRed;
            FlashBackgroundTimer = new System.Windows.Forms.Timer();
            FlashBackgroundTimer.Interval = 200;
            FlashBackgroundTimer.Tick += FlashBackgroundTimer_Tick;
            FlashBackgroundTimer.Start();
        }
        /// <summary>
        /// Example at 200 ms per tick: cycles 0, 2 and 4 show the flash color, 1, 3 and 5 and then
        /// 6 to 10 show the original color. After the 11th tick the timer stops, about 2.2 s in
        /// all.
        /// </summary>
        private void FlashBackgroundTimer_Tick(object sender, EventArgs e)
        {
            var clrBackColor = OriginalBackColor ?? BackColor;
            if (nFlashBackgroundCycles < 6 && nFlashBackgroundCycles % 2 == 0)
            {
                clrBackColor = FlashBackgroundColor;
            }

            BackColor = clrBackColor;
            nFlashBackgroundCycles++;
            if (nFlashBackgroundCycles > 10)
            {
                FlashBackgroundTimer.Stop();
                nFlashBackgroundCycles = 0;
                if (OriginalBackColor != null && OriginalBackColor.HasValue)
                {
                    BackColor = OriginalBackColor.Value;
                }
            }
        }

        /// <summary>
        /// Zero or negative seconds hide the ring. Other values are rounded, for example 89.6
        /// becomes 90, and the first frame is drawn before the ticks and the grow animation start.
        /// </summary>
        void StartShotTimer(double dSeconds, bool bUseHoursFormat)
        {
            ShotTimerTickTimer.Stop();
            if (dSeconds <= 0)
            {
                bShotTimerActive = false;
                AnimateShotTimerSizeTo(0f, true);
                return;
            }
            dShotTimerOriginalSeconds = Math.Round(dSeconds);
            dShotTimerRemainingSeconds = dShotTimerOriginalSeconds;
            bShotTimerUseHoursFormat = bUseHoursFormat;
            bShotTimerActive = true;
            RenderShotTimer();
            ShotTimerTickTimer.Start();
            AnimateShotTimerSizeTo(1f, false);
        }

        void StopShotTimer()
        {
            ShotTimerTickTimer.Stop();
            bShotTimerActive = false;
            AnimateShotTimerSizeTo(0f, true);
        }

        /// <summary>
        /// There is no lower bound, so the count goes negative until StopShotTimer runs.
        /// </summary>
        private void ShotTimerTickTimer_Tick(object sender, EventArgs e)
        {
            dShotTimerRemainingSeconds = dShotTimerRemainingSeconds - 1;
            RenderShotTimer();
        }

        /// <summary>
        /// The number flashes on odd whole seconds. Example: 7 gives true, 6 gives false, and -3
        /// gives true through Math.Abs.
        /// </summary>
        void RenderShotTimer()
        {
            if (bShotTimerActive == false) return;
            var bFlashShotTimerNumber = (int)Math.Abs(dShotTimerRemainingSeconds) % 2 != 0;
            ShotTimerRing.SetValues(dShotTimerRemainingSeconds, dShotTimerOriginalSeconds, bShotTimerUseHoursFormat, bFlashShotTimerNumber);
        }

        /// <summary>
        /// The ring is made visible before it grows. If progress is already at the target, the size
        /// is applied at once and the hide happens immediately instead of waiting for the
        /// animation.
        /// </summary>
        void AnimateShotTimerSizeTo(float fTarget, bool bHideWhenDone)
        {
            bShotTimerSizeAnimHideWhenDone = bHideWhenDone;
            if (fTarget > 0)
            {
                ShotTimerRing.Visible = true;
            }

            if (Math.Abs(fShotTimerSizeProgress - fTarget) < 0.001f)
            {
                ShotTimerSizeAnimTimer.Stop();
                ApplyShotTimerSizeProgress(fTarget);
                if (bHideWhenDone && fTarget <= 0)
                {
                    ShotTimerRing.Visible = false;
                }
                return;
            }

            fShotTimerSizeAnimFrom = fShotTimerSizeProgress;
            fShotTimerSizeAnimTo = fTarget;
            ShotTimerSizeAnimStartTime = DateTime.Now;
            ShotTimerSizeAnimTimer.Start();
        }

        /// <summary>
        /// The easing is based on elapsed time, not tick count, so late ticks jump ahead. Example:
        /// 150 ms from 0 to 1 gives fT 0.5, ease 1 - 0.25 = 0.75, a 111 px ring and a 12 px gap.
        /// </summary>
        private void ShotTimerSizeAnimTimer_Tick(object sender, EventArgs e)
        {
            double dElapsedMs = (DateTime.Now - ShotTimerSizeAnimStartTime).TotalMilliseconds;
            float fT = (float)Math.Min(1.0, dElapsedMs / SHOTTIMER_ANIM_MS);
            var fEase = 1f - (1f - fT) * (1f - fT);
            fShotTimerSizeProgress = fShotTimerSizeAnimFrom + (fShotTimerSizeAnimTo - fShotTimerSizeAnimFrom) * fEase;
            ApplyShotTimerSizeProgress(fShotTimerSizeProgress);

            // Snaps exactly to the target so rounding in the easing cannot leave the ring a pixel
            // off.
            if (fT >= 1f)
            {
                ShotTimerSizeAnimTimer.Stop();
                fShotTimerSizeProgress = fShotTimerSizeAnimTo;
                ApplyShotTimerSizeProgress(fShotTimerSizeProgress);
                if (bShotTimerSizeAnimHideWhenDone && fShotTimerSizeAnimTo <= 0)
                {
                    ShotTimerRing.Visible = false;
                }
            }
        }

        private void InputRowPanel_Resize(object sender, EventArgs e)
        {
            ApplyShotTimerSizeProgress(fShotTimerSizeProgress);
        }

        /// <summary>
        /// The ring sits at the right edge, centered vertically, and the text box takes the rest of
        /// the row minus the gap. Example: a 708x148 row at full progress puts the ring at x 560
        /// and makes the text box 708 - 148 - 16 = 544 px wide.
        /// </summary>
        void ApplyShotTimerSizeProgress(float fProgress)
        {
            int nRowWidth = InputRowPanel.ClientSize.Width;
            int nRowHeight = InputRowPanel.ClientSize.Height;

            int nTimerSize = (int)Math.Round(SHOTTIMER_FULL_SIZE * fProgress);
            int nGap = (int)Math.Round(SHOTTIMER_GAP * fProgress);

            ShotTimerRing.Bounds = new Rectangle(Math.Max(0, nRowWidth - nTimerSize), Math.Max(0, (nRowHeight - nTimerSize) / 2), nTimerSize, nTimerSize);
            InputTextBox.Bounds = new Rectangle(0, 0, Math.Max(0, nRowWidth - nTimerSize - nGap), nRowHeight);
        }

        /// <summary>
        /// Holds the recordset set by BarcodeDefaults, or null before that menu item is used.
        /// </summary>
        public override object GetSelectedObject()
        {
            return SelectedObject;
        }

        /// <summary>
        /// Only these two spellings are replaced. Example: "JOB-CLN-42" becomes "JOB:42", but
        /// "-Cln-" is left as it is.
        /// </summary>
        private void SubstituteEscapeChars(ref string sText)
        {
            sText = sText.Replace("-CLN-", ":");
            sText = sText.Replace("-cln-", ":");

        }

        private void OptionsMenuButton_Click(object sender, EventArgs e)
        {
            Point ptCursor = Cursor.Position;
            // The menu opens at the cursor, converted into the button's coordinates.
            Point ptButtonClient = OptionsMenuButton.PointToClient(ptCursor);

            ShowContextMenu(sender, ptButtonClient);
        }
        /// <summary>
        /// A new menu strip is built on each open.
        /// </summary>
        void ShowContextMenu(object sender, Point ptMenuClientLocation)
        {
            ContextMenuStrip RecordMenuStrip = new ContextMenuStrip();

            RecordMenuStrip.Items.Add(@"Larger text", Images.GetImageStatic(Images.UP), LargerText);
            RecordMenuStrip.Items.Add(@"Smaller text", Images.GetImageStatic(Images.DOWN), SmallerText);
            RecordMenuStrip.Items.Add(@"-");
            RecordMenuStrip.Items.Add(@"Barcode Required Scans", Images.GetImageStatic(Images.RECORD_BARCODEREQ_ENABLED), BarcodeRequiredScans);
            RecordMenuStrip.Items.Add(@"Barcode Defaults", Images.GetImageStatic(Images.BARCODE), BarcodeDefaults);
            RecordMenuStrip.Items.Add(@"Barcode Macros", Images.GetImageStatic(Images.RECORD_BARCODEMACRO_ENABLED), BarcodeMacros);
            RecordMenuStrip.Items.Add(@"Barcode Rules", Images.GetImageStatic(Images.RECORD_BARCODEMACRO_ENABLED), BarcodeRules);
            RecordMenuStrip.Items.Add(@"Tap To Start", Images.GetImageStatic(Images.TAPTOSTART), ShowTapToStart);
            RecordMenuStrip.Items.Add(@"Generate Barcode or QR Code...", Images.GetImageStatic(Images.QRCODE), OpenQrCodeGeneratorDialog);
            RecordMenuStrip.Items.Add(@"-");
            RecordMenuStrip.Items.Add(@"Things to Scan on the Shop Floor", Images.GetImageStatic(Images.HELP), ThingsToScan);
            RecordMenuStrip.Items.Add(@"Barcode basics video and FAQs", Images.GetImageStatic(Images.HELP), BarcodeScanVideo);

            System.Windows.Forms.Control ctrlSender = sender as System.Windows.Forms.Control;
            RecordMenuStrip.Show(ctrlSender, new Point(ptMenuClientLocation.X, ptMenuClientLocation.Y));

        }

        /// <summary>
        /// Larger multiplies by 1.25 and smaller by 0.75, so the two do not cancel out. Example: 36
        /// pt becomes 45, then 33.75, while the saved count returns to 0, so the next load restores
        /// 36.
        /// </summary>
        private void LargerText(object sender, EventArgs e)
        {
            IncreaseControlFonts(1.25);
            nFontUpClicks++;
            SaveFontsToReg();
        }
        private void SmallerText(object sender, EventArgs e)
        {
            IncreaseControlFonts(0.75);
            nFontUpClicks--;
            SaveFontsToReg();
        }
        /// <summary>
        /// Loads the defaults from the registry and hands their recordset to the properties panel.
        /// The same object is then returned by GetSelectedObject.
        /// </summary>
        private void BarcodeDefaults(object sender, EventArgs e)
        {
            BarcodeDefaultValues.LoadFromReg(@"SOFTWARE\Renvotix\FenmeNex\Barcode");
            SelectedObject = BarcodeDefaultValues.PropertyRecordset;

            Form1.ShowProperties();
            Form1.FormViewProperties.DisplayProperties(SelectedObject);
        }
        private void BarcodeRequiredScans(object sender, EventArgs e)
        {
            Form1.ShowRequiredScansGridView();
        }
        private void BarcodeMacros(object sender, EventArgs e)
        {
            Form1.ShowBarcodeMacrosGridView();
        }
        private void BarcodeRules(object sender, EventArgs e)
        {
            Form1.ShowBarcodeRulesGridView();
        }

        private void OpenQrCodeGeneratorDialog(object sender, EventArgs e)
        {
            // The using block disposes the dialog once it closes.
            using (var frmQrCodeGenerator = new FormQrCodeGenerator())
            {
                frmQrCodeGenerator.ShowDialog(this);
            }
        }

        private void ThingsToScan(object sender, EventArgs e)
        {
            Form1.ShowThingsToScanWebpage();
        }

        private void BarcodeScanVideo(object sender, EventArgs e)
        {
            Form1.ShowBarcodeScanVideoWebpage();
        }

        private void BarcodePictureBox_Click(object sender, EventArgs e)
        {
            Form1.ShowBarcodeScanVideoWebpage();
        }

        /// <summary>
        /// Setting Text resets LastInput, so the direct ProcessInputText call returns at the 250 ms
        /// check. The recognized text is then processed by a later InputTimer tick, or waits for a
        /// line end when auto-accept is off.
        /// </summary>
        private void SpeechMicButton_Click(object sender, EventArgs e)
        {
            FormSpeechRecognition frmSpeechRecognition = new FormSpeechRecognition();
            var eResult = frmSpeechRecognition.ShowDialog();
            if (eResult == DialogResult.OK && !string.IsNullOrEmpty(frmSpeechRecognition.sAcceptedText))
            {
                InputTextBox.Text = frmSpeechRecognition.sAcceptedText;
                ProcessInputText();
            }
        }

        private void TapToStartIcon_Click(object sender, EventArgs e)
        {
        }

        private void TapToStartClearButton_Click(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Saves the hidden state so the panel stays hidden the next time the form is shown.
        /// </summary>
        private void TapToStartCloseButton_Click(object sender, EventArgs e)
        {
            Globals.SetRegKey(@"FenmeNex\Barcode", "Show Tap To Start", "0");
            TapToStartPanel.Visible = false;
        }

        private void ShowTapToStart(Object sender, EventArgs e)
        {
            // The flag is written before the rebuild because RebuildTapToStartItems returns early
            // while it is off.
            Globals.SetRegKey(@"FenmeNex\Barcode", "Show Tap To Start", "1");
            RebuildTapToStartItems();
            TapToStartPanel.Visible = true;
        }

        /// <summary>
        /// Skips work before BcData exists or while the panel is turned off in the registry.
        /// Otherwise it replaces every button with the list BcData builds now.
        /// </summary>
        public void RebuildTapToStartItems()
        {
            if (BcData == null) return;
            bool bShowTapToStart = cysafen.Globals.StringToBool(Globals.GetRegKey(@"FenmeNex\Barcode", "Show Tap To Start"));
            if (bShowTapToStart == false) return;

            TapToStartItemsTableLayoutPanel.ColumnCount = 0;
            TapToStartItemsTableLayoutPanel.RowCount = 0;
            TapToStartItemsTableLayoutPanel.ColumnStyles.Clear();
            // Copied before Controls.Clear so the removed controls, and the fonts created for each
            // ImageButton, can still be disposed afterwards.
            var oldTapToStartControls = TapToStartItemsTableLayoutPanel.Controls.Cast<Control>().ToList();
            TapToStartItemsTableLayoutPanel.Controls.Clear();
            foreach (var ctrlOld in oldTapToStartControls)
            {
                Font fntOld = ctrlOld is ImageButton ? ctrlOld.Font : null;
                ctrlOld.Dispose();
                if (fntOld != null) fntOld.Dispose();
            }

            var tapToStartItems = BcData.BuildPrimaryTapToStartItems();
            TapToStartItemsTableLayoutPanel.ColumnCount = tapToStartItems.Count;

            int nColumn = 0;
            foreach (var tapToStartItem in tapToStartItems)
            {
                // A "--" item becomes an empty label in a 5% column. Every other item becomes a
                // button in a 10% column.
                if (tapToStartItem.sText == "--")
                {
                    System.Windows.Forms.Label lblSeparator = new System.Windows.Forms.Label();
                    TapToStartItemsTableLayoutPanel.Controls.Add(lblSeparator, nColumn, 0);
                    TapToStartItemsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 5f));
                }
                else
                {
                    ImageButton btn = new ImageButton();
                    btn.Image = cysafen.Images.GetImageByPreferredSizeStatic(tapToStartItem.sImage, 256);
                    btn.ImageAlign = ContentAlignment.TopCenter;
                    btn.TextAlign = ContentAlignment.BottomCenter;
                    btn.Text = tapToStartItem.sText;
                    if (!string.IsNullOrEmpty(tapToStartItem.sValue))
                    {
                        btn.Text = btn.Text + "\r\n" + tapToStartItem.sValue;
                    }
                    btn.Font = new Font("Arial", 10F);
                    btn.FlatAppearance.BorderSize = 0;
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.Dock = DockStyle.Fill;
                    btn.Height = 200;
                    // The tag carries the item to the click handler, which asks BcData for that
                    // item's menu entries.
                    btn.Tag = tapToStartItem;
                    btn.Click += new EventHandler(TapToStartItemButton_Click);
                    TapToStartItemsTableLayoutPanel.Controls.Add(btn, nColumn, 0);
                    TapToStartItemsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10f));
                }

                nColumn++;
            }

        }

        private void TapToStartItemButton_Click(object sender, EventArgs e)
        {
            var btn = sender as System.Windows.Forms.Button;
            if (btn == null) return;

            var tapToStartItem = btn.Tag as TapToStartItem;
            if (tapToStartItem == null) return;

            ContextMenuStrip ctxmenu = Globals.BuildContextMenuStrip(BcData.GetTapToStartMenuItems(tapToStartItem), TapToStartItemClicked);
            if (ctxmenu != null)
            {
                // The menu uses a 14 pt font and opens at the cursor over the tapped button.
                ctxmenu.Font = new Font("Arial", 14F);
                Control c = sender as Control;
                Point p = c.PointToClient(Cursor.Position);
                ctxmenu.Show(c, new Point(p.X, p.Y));
            }

        }
        /// <summary>
        /// Clearing first makes TextChanged fire even when the same text is chosen twice. The
        /// polling timer then processes the text once the 250 ms quiet period passes.
        /// </summary>
        private void TapToStartItemClicked(Object sender, EventArgs e)
        {
            var menuItem = sender as System.Windows.Forms.ToolStripItem;
            if (menuItem == null) return;
            if (string.IsNullOrEmpty(menuItem.Text)) return;

            InputTextBox.Text = "";
            InputTextBox.Text = menuItem.Text;
        }

        public override bool ShouldAddSearchControl(out Control NewSearchParent, out bool bAllowSearchControlSendToBack, out int nTempHighlightMilliseconds)
        {
            // All three outputs are set, but the false return says no search control is added.
            NewSearchParent = this;
            bAllowSearchControlSendToBack = true;
            nTempHighlightMilliseconds = 0;
            return false;
        }

        void SaveFontsToReg()
        {
            Globals.SetRegKey(@"FenmeNex\Barcode", "TL font upclicks", nFontUpClicks.ToString());
        }
        void LoadFontsFromReg()
        {
            // Saved values outside -30 to 30 are reset to 0. Example: 2 applies 1.25 twice,
            // turning a 36 pt input font into 56.25 pt.
            nFontUpClicks = Globals.StringToLong(Globals.GetRegKey(@"FenmeNex\Barcode", "TL font upclicks"));
            if (nFontUpClicks > 30 || nFontUpClicks < -30)
            {
                nFontUpClicks = 0; // must be a bad value
            }
            if (nFontUpClicks > 0)
            {
                // bigger
                for (int i = 0; i < nFontUpClicks; i++)
                {
                    IncreaseControlFonts(1.25);
                }
            }
            else if (nFontUpClicks < 0)
            {
                // smaller
                for (int i = 0; i < -nFontUpClicks; i++)
                {
                    IncreaseControlFonts(.75);
                }
            }
        }
        void IncreaseControlFont(Control Ctrl, double dPerc)
        {
            if (Ctrl == null) return;
            if (Ctrl.Font == null) return;
            if (Ctrl.Font == null) return;
            // Builds a new font with the same name and style and the size multiplied by dPerc.
            Ctrl.Font = new Font(Ctrl.Font.Name, (float)(Ctrl.Font.Size * dPerc), Ctrl.Font.Style);
        }
        /// <summary>
        /// Only the input box and the status label are scaled.
        /// </summary>
        void IncreaseControlFonts(double dPerc)
        {
            IncreaseControlFont(InputTextBox, dPerc);
            IncreaseControlFont(StatusLabel, dPerc);
            InputTextBox.Focus();
        }

        /// <summary>
        /// The form's fixed persistence type name.
        /// </summary>
        public override string GetXmlPersistType()
        {
            return "FormBarcodeScanView";
        }
    }
}
