/*
 * Runs a barcode scanning window. Text in the input box can be typed, sent by a scanner, replayed
 * from a macro, or pulled from a registry value when a window message arrives. ProcessInputText
 * polls that text every 100 ms, waits for a pause in typing, then passes it to ProcessScan.
 * ProcessScan drives BcData through its load, begin, prompt and end steps. It then copies BcData's
 * label state onto the controls and drains BcData's queues of errors, alerts, files, previews and
 * sounds. Several WinForms timers share the form's state: a shot-timer countdown ring with an
 * eased size animation, a background flash, macro replay and a focus-restore loop.
 */
namespace bc {
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows.Forms;
using bcdata;
using cysafen;
using st;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using RectangleF = System.Drawing.RectangleF;
using Timer = System.Windows.Forms.Timer;

public class Form1 : Form {

	#region Fields

	/// <summary>
	/// Set only around the ProcessScan call; while true, polling, auto-clear and macro ticks do
	/// nothing, because modal dialogs opened inside a scan keep pumping timer ticks that would
	/// otherwise start a second scan.
	/// </summary>
	private bool bProcessingScan;
	/// <summary>
	/// Net count of larger-text clicks minus smaller-text clicks, persisted in the registry and
	/// replayed at startup as repeated 1.25 or 0.75 font scalings.
	/// </summary>
	private int nFontUpClicks;
	/// <summary>
	/// Read from the registry before the form appears and used once in Form1_Shown to reopen the
	/// user status dialog.
	/// </summary>
	private bool bUserStatusWasOpen;

	private UserStatusDlg UserStatusDlg;
	/// <summary>
	/// Ticks spent by the focus-restore loop; a nonzero value means a loop is already running, so
	/// RestoreFocus returns without starting another.
	/// </summary>
	private int nRestoreFocusAttempts;
    private bool bTopMost;
	/// <summary>
	/// Index of the next entry in BarcodeMacroItems that MacroTimer_Tick will feed into the input
	/// box.
	/// </summary>
	private int nProcessingBarcodeMacroItem;
	/// <summary>
	/// Ticks of the background flash so far; the flash timer stops once this passes 10.
	/// </summary>
	private int nFlashBackgroundCyles;

	#endregion Fields

	#region Shot Timer Fields

	/// <summary>
	/// Rounded length of the current countdown, passed to the ring as its full-scale value.
	/// </summary>
	private double dShotTimerOriginalSeconds;
	/// <summary>
	/// Decremented once per second by ShotTimerTickTimer_Tick and not stopped at zero, so it can go
	/// negative.
	/// </summary>
	private double dShotTimerRemainingSeconds;
	private bool bShotTimerUseHoursFormat;
	private bool bShotTimerActive;
	private const int SHOTTIMER_FULL_SIZE = 148; // diameter in pixels when visible
	private const int SHOTTIMER_GAP       = 16;  // gap between ring and input box
	private const int SHOTTIMER_ANIM_MS   = 300; // slide animation duration
	/// <summary>
	/// Animation runs from this 0-to-1 size progress to fShotTimerSizeAnimTo over
	/// SHOTTIMER_ANIM_MS.
	/// </summary>
	private float  fShotTimerSizeAnimFrom;
	private float  fShotTimerSizeAnimTo;
	/// <summary>
	/// Current ring size as a 0-to-1 fraction of full size; resize handling reapplies it.
	/// </summary>
	private float  fShotTimerSizeProgress;
	/// <summary>
	/// When set and the target is 0, the ring is hidden once the shrink animation ends.
	/// </summary>
	private bool   bShotTimerSizeAnimHideWhenDone;

	#endregion Shot Timer Fields

	#region Input Column Fields

	private const int NUM_FIELDS = 5;
	private const int COL_PRFX = 1;
	private const int COL_USER = 2;
	private const int COL_PROJ = 3;
	private const int COL_TASK = 4;
	private const int COL_TIMR = 5;

	#endregion Input Column Fields

	#region Form Fields

	private IContainer components;
	private TextBox InputTextBox;
	private Button CloseBtn;
    private ProgressBar TaskPercCtrl;
    private DataGridView DataGridViewScans;
    private OutlineLabel StatusLabel;
    private OutlineLabel EmployeeLabel;
    private OutlineLabel ProjectLabel;
    private OutlineLabel TaskCompletionLabel;
    private OutlineLabel HelpLabel;
    private Button LargerTextBtn;
    private Button SmallerTextBtn;
    private OutlineLabel VersionAndCopyrightLabel;
    private PictureBox CameraBtn;
    private PictureBox UserStatusBtn;
    private PictureBox DefaultsBtn;
	private PictureBox ActionPictureBox;
	private FlowLayoutPanel StatusFlowLayoutPanel;
	private Panel InputRowPanel;
	private st.ShotTimerRingControl ShotTimerRing;

	private Timer InputTimer = new Timer();
	/// <summary>
	/// Stamped on every TextChanged; the macro and registry paths set it back in time after writing
	/// text so the typing pause is already over.
	/// </summary>
	private DateTime LastInput = DateTime.Now;
	private TimeSpan SinceLastInput = new TimeSpan(0);

	public bool bAutoAcceptInput = true; // Automatically accept barcode read with no cr/lf in barcode
	/// <summary>
	/// Idle seconds before filled-in scan state is cleared; the constructor only accepts values
	/// from 1 to 86399.
	/// </summary>
	public int nAutoClearSecs = 60;

	// Stand-alone main Form - Form1
	private BcData BcData = new BcData(Program.GlobalVars);

	private Timer RestoreFocusTimer = new Timer();

	private Timer MacroTimer = new Timer();
	/// <summary>
	/// Private copy of BcData's macro items, so changes to BcData during replay do not alter the
	/// list being played.
	/// </summary>
	private ArrayList BarcodeMacroItems = new ArrayList();

	private Timer FlashBackgroundTimer = new Timer();
	/// <summary>
	/// Background color captured when a flash starts and put back when it ends.
	/// </summary>
	private Color FormBkColor = Color.White;
	private Color FlashBkColor = Color.LightSeaGreen;
	private Timer ShotTimerTickTimer     = new Timer();
	private Timer ShotTimerSizeAnimTimer = new Timer();
	/// <summary>
	/// Start of the current size animation; each tick measures elapsed time from here instead of
	/// counting ticks.
	/// </summary>
	private DateTime ShotTimerSizeAnimStartTime = DateTime.Now;

	#endregion Form Fields

	#region Methods

	public Form1 () {

		this.InitializeComponent();

		// A value of "0" or "OFF" in any letter case turns auto-accept off; a missing, empty or
		// any other value leaves it on.
		string sAutoAcceptInput = Globals.GetRegKey("Barcode", "AutoAccept");
		if (!string.IsNullOrEmpty(sAutoAcceptInput)) {
			if (sAutoAcceptInput == "0" || sAutoAcceptInput.ToUpper() == "OFF") {
				bAutoAcceptInput = false;
			}
		}
		// BcData holds its own copy of the setting, so it is set after the registry value has been
		// read.
		this.BcData.bAutoAcceptInput = this.bAutoAcceptInput;

		// Local copy shadows the field. For example "30" gives 30 seconds, while "0" or "90000"
		// fails the range check and the field keeps 60.
		int nAutoClearSecs = 60;
		string sAutoClearSecs = Globals.GetRegKey("Barcode", "AutoClear seconds");
		if (!string.IsNullOrEmpty(sAutoClearSecs)) {
			nAutoClearSecs = Globals.StringToLong(sAutoClearSecs);
		}
		if (nAutoClearSecs > 0 && nAutoClearSecs < 60 * 60 * 24) {
			this.nAutoClearSecs = nAutoClearSecs;
		}

		// Window always on top - only use this to debug - so we can bring other windows to front see the screen.
		this.bTopMost = Globals.StringToBool(Globals.GetRegKey("Barcode", "Topmost window"));
		this.TopMost = this.bTopMost;

		this.InputTimer = new Timer();
		InputTimer.Interval = 100; // ms

        InputTimer.Tick += new EventHandler(this.InputTimer_Tick);

		// Polling starts in the constructor, before the form is shown.
		InputTimer.Start();


		// Created but not started here; StartShotTimer starts it and StopShotTimer stops it.
		this.ShotTimerTickTimer = new Timer();
		this.ShotTimerTickTimer.Interval = 1000; // 1 second
		this.ShotTimerTickTimer.Tick += new EventHandler(this.ShotTimerTickTimer_Tick);

	    this.ShotTimerSizeAnimTimer = new Timer();
	    this.ShotTimerSizeAnimTimer.Interval = 15; // ~60 fps
	    this.ShotTimerSizeAnimTimer.Tick += new EventHandler(this.ShotTimerSizeAnimTimer_Tick);

	    // The ring and input box are placed by hand inside InputRowPanel, so they must be laid out
	    // again whenever the panel resizes.
	    this.InputRowPanel.Resize += new System.EventHandler(this.InputRowPanel_Resize);
	    // Progress 0 gives the input box the full panel width and the ring zero size before the
	    // first layout.
	    this.ApplyShotTimerSizeProgress(0f);
	}

	/// <summary>
	/// Steps run in order: a version warning (result ignored), the window title written to the
	/// registry, then placement, font steps and the dialog flag loaded. The saved dialog reopens
	/// before the first UpdateControls so it receives the initial scan values.
	/// </summary>
	private void Form1_Shown(object sender, EventArgs e) {

		Program.CheckDisplayTroubleshootingMsg("Main form shown - START");

		this.CheckRequiredVersion(true);

		this.SaveWindowInfoToReg();

		Program.CheckDisplayTroubleshootingMsg("Main form load settings");

		this.LoadSizeAndLocationFromReg();
		this.LoadFontsFromReg();
		this.LoadUserStatusFromReg();

		this.SetupVersionAndCopyright();

		this.SetupBkgImage();

		if (this.bUserStatusWasOpen) {
			this.OpenUserStatusDlg();
		}

		Program.CheckDisplayTroubleshootingMsg("Main form update controls");

		this.BcData.UpdateUIScanValues();
		UpdateControls();

		this.ActiveControl = this.InputTextBox;

		Program.CheckDisplayTroubleshootingMsg("Main form shown - END");
	}


	/// <summary>
	/// Custom messages from other processes are answered here and return early, so base handling
	/// never sees them. Any other message falls through to the normal WinForms processing.
	/// </summary>
	protected override void WndProc(ref Message m) {

		switch (m.Msg) {
			case (int)cysafen.Globals.WM.RUN_BARCODE:
				// The reply value is set on the message itself, so the process that sent it
				// receives this as the SendMessage result.
				m.Result = (IntPtr)111; // stand-alone barcode is running
				return;
			case (int)cysafen.Globals.WM.GET_BARCODE_HANDLE:
				m.Result = this.Handle;
				return;
			case (int)cysafen.Globals.WM.SHOW_BARCODE:
				return;
			case (int)cysafen.Globals.WM.CLEAR:
				Clear();
				return;
			case (int)cysafen.Globals.WM.SCAN: // To save time, change bc to process scan messages directly instead of using registry to pass message back to bc.
			case (int)cysafen.Globals.WM.SCAN2:
				// The scan text itself does not travel in the message; it is read from the "New
				// scan" registry value.
				this.CheckProcessRegistryValueScan();
				return;
		}
		base.WndProc(ref m);
	}

	/// <summary>
	/// Returns false when VersionSet reports the check failed, showing its filled-in message only
	/// when bShowWarning is set.
	/// </summary>
	private bool CheckRequiredVersion(bool bShowWarning) {

		string sMsg = "";
		if (!new cysafen.VersionSet(Program.GlobalVars).CheckLatestVersionGreaterThan(23.05, ref sMsg)) {
			if (bShowWarning) {
				System.Windows.Forms.MessageBox.Show(sMsg);
			}
			return false;
		}
		return true;
	}

	private void SaveWindowInfoToReg() {
        Globals.SetRegKey("Barcode", "Window name", this.Text);
	}

	private void Form1_LocationChanged(object sender, EventArgs e) {
	}

	/// <summary>
	/// Placement and dialog visibility are saved here, so they persist however the window is
	/// closed.
	/// </summary>
	private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
		this.SaveSizeAndLocationToReg();
		this.SaveUserStatusToReg();
	}

	private void Form1_SizeChanged(object sender, EventArgs e) {
		RectangleF sizeMainForm = this.Bounds;
		if (sizeMainForm.Width < 50) {
			return;
		}
	}

	private void SetupVersionAndCopyright() {
        // Line breaks are stripped from the build date so the version line stays on one row of the
        // label.
        string sDate = cysafen.Version.BuildDateAsText;
        sDate = sDate.Replace("\r", "");
        sDate = sDate.Replace("\n", "");
        string sVersion = string.Format("Build: {0}, ©Copyright {1}  FenmeNex®", sDate, System.DateTime.Now.Year);
        this.VersionAndCopyrightLabel.Text = sVersion + "   ";
	}

	/// <summary>
	/// Tries png, jpg, bmp, then jpeg at fixed relative paths; the first image that loads wins, and
	/// if none loads the background is left as it is.
	/// </summary>
	private void SetupBkgImage() {
		var Img = Globals.TryLoadImageFromFile("./bkg.png");
		if (Img == null) {
			Img = Globals.TryLoadImageFromFile("./bkg.jpg");
		}
		if (Img == null) {
			Img = Globals.TryLoadImageFromFile("./bkg.bmp");
		}
		if (Img == null) {
			Img = Globals.TryLoadImageFromFile("./bkg.jpeg");
		}
		if (Img == null) {
			return;
		}

		this.BackgroundImage = Img;
		this.BackgroundImageLayout = ImageLayout.Zoom;
	}

	private void SaveSizeAndLocationToReg() {
		bool bMaximized = this.WindowState == FormWindowState.Maximized;
		// Stored as space-separated "X Y" and "W H" strings, which LoadSizeAndLocationFromReg
		// splits on the same space.
		Globals.SetRegKey("Dialogs", "Barcode Stand-alone Dlg Location", this.Location.X + " " + this.Location.Y);
		Globals.SetRegKey("Dialogs", "Barcode Stand-alone Dlg Size", this.Size.Width + " " + this.Size.Height);
		Globals.SetRegKey("Dialogs", "Barcode Stand-alone Dlg Maximized", bMaximized ? "1" : "0");
	}

	/// <summary>
	/// A saved maximized flag restores maximized state and skips the stored location and size. A
	/// restored window that ends up off every screen is centered.
	/// </summary>
	private void LoadSizeAndLocationFromReg() {

		if (Globals.StringToBool(Globals.GetRegKey("Dialogs", "Barcode Stand-alone Dlg Maximized"))) {
			this.WindowState = FormWindowState.Maximized;
			return;
		}

		string sLocation = Globals.GetRegKey("Dialogs", "Barcode Stand-alone Dlg Location");
		if (sLocation != null && sLocation.Length > 0) {
			string[] aLoca = sLocation.Split(' ');
			if (aLoca != null && aLoca.Length > 0) {
				this.Location = new Point(Convert.ToInt32(aLoca[0]), Convert.ToInt32(aLoca[1]));
			}
		}

		string sSize = Globals.GetRegKey("Dialogs", "Barcode Stand-alone Dlg Size");
		if (sSize != null && sSize.Length > 0) {
			string[] aSize = sSize.Split(' ');
			if (aSize != null && aSize.Length > 0) {
				this.Size = new Size(Convert.ToInt32(aSize[0]), Convert.ToInt32(aSize[1]));
			}
		}

		Program.CheckDisplayTroubleshootingMsg("Main form location: " + sLocation);
		Program.CheckDisplayTroubleshootingMsg("Main form size: " + this.Size.ToString());
		Program.CheckDisplayTroubleshootingMsg("Main form on screen : " + (Globals.IsOnScreen(this) ? "Yes" : "No"));

		if (!Globals.IsOnScreen(this)) {
			this.CenterToScreen();
		}
	}

	private void SaveFontsToReg() {
        Globals.SetRegKey("Prefs", "Barcode font upclicks", this.nFontUpClicks.ToString());
	}
	/// <summary>
	/// Values above 30 or below -20 reset to 0. For example, 2 scales a 12pt label to 15 and then
	/// 18.75. The 36pt input box goes to 45, and its second step is skipped because it is already
	/// at or above 40.
	/// </summary>
	private void LoadFontsFromReg() {
		this.nFontUpClicks = Globals.StringToLong(Globals.GetRegKey("Prefs", "Barcode font upclicks"));
		if (this.nFontUpClicks > 30 || this.nFontUpClicks < -20) {
			this.nFontUpClicks = 0;
		}
		if (this.nFontUpClicks > 0) {
			for (int n=0; n<this.nFontUpClicks; n++) {
				this.IncreaseControlFonts(1.25);
			}
		} else if (this.nFontUpClicks < 0) {
			for (int n=0; n<-this.nFontUpClicks; n++) {
				this.IncreaseControlFonts(.75);
			}
		}
	}

	private void SaveUserStatusToReg() {
		bool bDlgOpen = this.IsUserStatusDlgOpen();
        Globals.SetRegKey("Prefs", "User status Visible", bDlgOpen ? "1" : "0");
	}
	private void LoadUserStatusFromReg() {
		this.bUserStatusWasOpen = Globals.StringToBool(Globals.GetRegKey("Prefs", "User status Visible"));
	}

	/// <summary>
	/// Captures timer flags and timelog id, runs the BcData begin step, collects prompt input, then
	/// runs the end step. Only a completed end step leads to UI updates, queue draining, macros,
	/// sounds and the refresh. Any exception is reported in the status label instead of escaping to
	/// the polling timer.
	/// </summary>
	private void ProcessScan(string sText) {

		bool bDataTimelogChanged = false;

		try {

		// The timer state and timelog id are taken before the scan so FenmeNexApp is refreshed
		// only when a timelog was added, removed or changed state.
		bool bTimerRegValuesWereStarted = this.BcData.bTimerStarted;
		bool bTimerRegValuesWereStopped = this.BcData.bTimerStopped;
		string sCurrentTimelogId = this.BcData.sTimelogId;

		string sErrorResults = "";

		// Initialize all values before processing scan
		this.BcData.LoadDefaultValuesFromReg();
		this.BcData.ProcessScanBegin(sText);

		// Prompts queued by ProcessScanBegin are shown here. A cancel or invalid entry abandons
		// the whole scan: the input and BcData are cleared and the prompt list is replaced, so
		// stale prompts do not carry into the next scan.
		if (!this.GetUserInput(out sErrorResults)) {
			this.InputTextBox.Text = "";
			this.BcData.Clear();
			this.BcData.Prompts = new ArrayList();

			FormRequiredScan.sSubstituteRecordId = "";
			this.UpdateControls();
			if (!string.IsNullOrEmpty(sErrorResults)) {
				this.StatusLabel.Text = sErrorResults + " ";
				this.StatusLabel.Visible = true;
				this.StatusLabel.ForeColor = Color.Red;
			}
			return;
		}

		// The end step runs only after every prompt has a value, so BcData can read the entered
		// values.
		this.BcData.ProcessScanEnd(sText);

		bool bTimerRegValuesAreStarted = this.BcData.bTimerStarted;
		bool bTimerRegValuesAreStopped = this.BcData.bTimerStopped;
		string sNewTimelogId = this.BcData.sTimelogId;

		// True when either the started or the stopped flag flipped during this scan.
		bool b1 = bTimerRegValuesWereStarted != bTimerRegValuesAreStarted || bTimerRegValuesWereStopped != bTimerRegValuesAreStopped;
		bDataTimelogChanged = sCurrentTimelogId != sNewTimelogId;

		// Labels are refreshed before the modal error and alert boxes, which block until the user
		// closes them.
		this.UpdateControls();

		this.ShowBcDataErrors();
		this.ShowBcDataMessageBoxAlerts();

		this.BcDataShellExecute();
		this.ShowBcDataFilePreviews();
		this.BcDataPlaySounds();

		// Only arms the macro timer; its items are replayed on later ticks, after bProcessingScan
		// has been cleared.
		this.CheckProcessBarcodeMacro();

		FormRequiredScan.sSubstituteRecordId = "";

		// Refocusing is only needed when the box was emptied; if BcData left text there, focus is
		// left alone.
		if (string.IsNullOrEmpty(this.InputTextBox.Text)) {
			this.RestoreFocus();
		}

		// If both flags are set, the started case wins and the flash is green.
		if (this.BcData.bTimerStarted || this.BcData.bTimerStopped) {
			this.StartFlashBackGroundTimer(this.BcData.bTimerStarted);
		}

		this.PlayMemoryStreamSound(this.BcData.sAcceptedScanSound);

		// The app-wide refresh runs only when timer state or the timelog id changed, not on every
		// scan.
		if (b1 || bDataTimelogChanged) { // if a new timelog was added or removed
			FenmeNexApp.Refresh();
		}

		if (this.BcData.bUnrecognizedScan) {
			this.ShowUnrecognizedScan(sText);
		}

		if (Program.GlobalVars != null && Program.GlobalVars.bCollectDiagnosticsText) {
			MessageBox.Show(Program.GlobalVars.sDiagnosticsText, "BC Diagnostics");
		}

		} catch (Exception ex) {
			// The error is also queued in BcData.Errors, but it is only shown here; a message box
			// for it appears the next time ShowBcDataErrors runs.
			string sError = "ProcessScan: BcData Error: " + ex.Message + "\r\n\r\n" + ex.StackTrace;
			this.BcData.Errors.Add(sError);
			this.StatusLabel.Text = sError + " ";
			this.StatusLabel.Visible = true;
			this.StatusLabel.ForeColor = Color.Red;
		}
	}

	/// <summary>
	/// Each queued error gets its own modal box, and the list is emptied afterward so the same
	/// errors are not shown on the next scan.
	/// </summary>
	private void ShowBcDataErrors() {
		foreach (string sError in this.BcData.Errors) {
			System.Windows.Forms.MessageBox.Show(sError);
		}
		this.BcData.Errors.Clear();
	}

	private void ShowBcDataMessageBoxAlerts() {
		foreach (MessageAlert MA in this.BcData.MessageBoxAlerts) {
			// MbButtons holds a number that is cast straight to the MessageBoxButtons enum.
			MessageBox.Show(MA.sMessage, MA.sTitle, (MessageBoxButtons)MA.MbButtons, MA.MbIcon);
		}
		this.BcData.MessageBoxAlerts.Clear();
	}

	private void ShowUnrecognizedScan(string sText) {
		InputTextBox.Text = "";
		string sUnrecognizedScan = "Unrecognized scan: " + sText;
		this.StatusLabel.Text = sUnrecognizedScan;
		this.StatusLabel.Visible = true;
		this.StatusLabel.ForeColor = Color.Red;
		// The box closes itself after 3000 ms, so an unattended station does not stay blocked.
		AutoClosingMessageBox.Show(sUnrecognizedScan, null, 3000);
	}

	/// <summary>
	/// Each queued path is opened through the shell. A failure message is shown on its own thread,
	/// so the loop goes on to the remaining paths without waiting.
	/// </summary>
	private void BcDataShellExecute() {
		foreach (string sFilePath in this.BcData.ShellExecutePaths) {
			try {
				System.Diagnostics.Process.Start(sFilePath);
			} catch (Exception ex) {
				{
					var sError = "File display error:\r\n\r\n" + sFilePath + "\r\n\r\n" + ex.Message;
					new Thread(()=>{
						System.Windows.Forms.MessageBox.Show(sError);
					}).Start();
				}
			}
		}
		this.BcData.ShellExecutePaths.Clear();
	}

	private void ShowBcDataFilePreviews() {
		if (this.BcData.FilePreviewPaths.Count > 0) {
			FormFilePreview frm = new FormFilePreview();
			frm.FilePreviewPaths.AddRange(this.BcData.FilePreviewPaths);
			// The queue is emptied before the modal preview opens, so these paths are handed over
			// exactly once.
			this.BcData.FilePreviewPaths.Clear();
			frm.ShowDialog();
		}
	}

	/// <summary>
	/// Each path gets its own SoundPlayer, whose Play is asynchronous. Failures are only written to
	/// the status label.
	/// </summary>
	private void BcDataPlaySounds() {
		foreach (string sFilePath in this.BcData.PlaySoundPaths) {
			 try {
				System.Media.SoundPlayer s = new SoundPlayer(sFilePath);
				s.Play();
			 } catch (System.Exception ex) {
				string error = "System.Media.SoundPlayer error:\r\n" + ex.Message;
				this.StatusLabel.Text = error;
			}
		}
		this.BcData.PlaySoundPaths.Clear();
	}

	private void PlayMemoryStreamSound(string sEmbeddedResourceSoundName) {
		// An empty name means BcData picked no accepted-scan sound.
		if (string.IsNullOrEmpty(sEmbeddedResourceSoundName)) {
			return;
		}
		var Stream = this.BcData.GetResourceMemoryStream(sEmbeddedResourceSoundName);
		this.PlayMemoryStreamSound(Stream);
	}

	private void PlayMemoryStreamSound(MemoryStream SoundMemoryStream) {

		try {

		if (SoundMemoryStream == null) {
			return;
		}

		System.Media.SoundPlayer s = new SoundPlayer();
		// Rewinding lets a stream that has already been played once start again from its
		// beginning.
		SoundMemoryStream.Position = 0;
		s.Stream = null;
		s.Stream = SoundMemoryStream;
		s.Play();

		} catch (System.Exception ex) {
			string sError = ex.Message;
		}
	}

	/// <summary>
	/// Needs the macro flag, macro text and at least one item. It restarts replay from item 0 on a
	/// fresh 250 ms timer, dropping any replay still in progress.
	/// </summary>
	private void CheckProcessBarcodeMacro() {
		if (!this.BcData.bIsBarcodeMacro) {
			return;
		}
		if (string.IsNullOrEmpty(BcData.sBarcodeMacro)) {
			return;
		}
		if (BcData.BarcodeMacroItems == null || BcData.BarcodeMacroItems.Count == 0) {
			return;
		}

		this.nProcessingBarcodeMacroItem = 0;
		this.BarcodeMacroItems = new ArrayList();
		this.BarcodeMacroItems.AddRange(BcData.BarcodeMacroItems);

        this.MacroTimer.Stop();
        this.MacroTimer = new Timer();
        this.MacroTimer.Interval = 250;
        this.MacroTimer.Tick += new EventHandler(this.MacroTimer_Tick);
        this.MacroTimer.Start();
    }

	/// <summary>
	/// Feeds one item per tick, and waits for a later tick without advancing while a scan is
	/// running. With three items, ticks 1 to 3 process them and tick 4 stops the timer and resets
	/// the list.
	/// </summary>
	private void MacroTimer_Tick(object sender, EventArgs e) {
		if (this.nProcessingBarcodeMacroItem >= this.BarcodeMacroItems.Count) {
			this.MacroTimer.Stop();
			this.nProcessingBarcodeMacroItem = 0;
			this.BarcodeMacroItems = new ArrayList();
			return;
		}
		if (this.bProcessingScan) {
			return;
		}
		// Text must be set before LastInput is backdated, because setting it raises TextChanged,
		// which stamps LastInput with the current time.
		this.InputTextBox.Text = (string)this.BarcodeMacroItems[this.nProcessingBarcodeMacroItem];
		// Backdating by half a second clears the 250 ms typing pause in ProcessInputText, so the
		// item is processed on this same call.
		this.LastInput = DateTime.Now.AddSeconds(-.5);
		// Macro items carry no CR/LF, so auto-accept is forced on. The previous setting is put
		// back once the item has been processed.
		bool bPrevAutoAcceptInput = this.bAutoAcceptInput;
		this.bAutoAcceptInput = true;
		this.ProcessInputText();
		this.bAutoAcceptInput = bPrevAutoAcceptInput;

		this.nProcessingBarcodeMacroItem++;
	}

	/// <summary>
	/// Only one focus loop runs at a time; later calls return while a loop is active.
	/// </summary>
	private void RestoreFocus() {
		if (this.nRestoreFocusAttempts > 0) {
			return;
		}

        this.RestoreFocusTimer.Stop();
        this.RestoreFocusTimer = new Timer();
        this.RestoreFocusTimer.Interval = 250;
        this.RestoreFocusTimer.Tick += new EventHandler(this.RestoreFocusTimer_Tick);
        this.RestoreFocusTimer.Start();
	}

    /// <summary>
    /// Each tick flips TopMost on and off and activates the form to bring it forward, then restores
    /// the registry TopMost setting. The loop ends after more than 10 attempts (about 11 ticks,
    /// near 2.75 s), or earlier once more than 5 attempts have passed and the input box has focus.
    /// </summary>
    private void RestoreFocusTimer_Tick(object sender, EventArgs e) {
		if (this.nRestoreFocusAttempts > 10) {
			this.RestoreFocusTimer.Stop();
			this.nRestoreFocusAttempts = 0;
			this.InputTextBox.Focus();
			return;
		}
		if (this.nRestoreFocusAttempts > 5 && Globals.FindFocusedControl(this) == this.InputTextBox) {
			this.RestoreFocusTimer.Stop();
			this.nRestoreFocusAttempts = 0;
			this.InputTextBox.Focus();
			return;
		}
		this.nRestoreFocusAttempts++;
		this.TopMost = true;
		this.TopMost = false;
		this.Activate();
		this.TopMost = this.bTopMost;
		this.InputTextBox.Focus();
    }

	private void UpdateControls() {
		// Turns the four-character escape text backslash-r-backslash-n into a real CR LF pair, so
		// the label shows line breaks.
		this.BcData.StatusLabel_Text = this.BcData.StatusLabel_Text.Replace(@"\r\n", "\r\n");

		if (this.InputTextBox.Text != this.BcData.InputTextBox_Text) {
			this.InputTextBox.Text = this.BcData.InputTextBox_Text;
		}

		this.StatusLabel.Text = this.BcData.StatusLabel_Text + " ";
		this.EmployeeLabel.Text = this.BcData.EmployeeLabel_Text;
		this.ProjectLabel.Text = this.BcData.ProjectLabel_Text;

		this.StatusLabel.Visible = this.BcData.StatusLabel_Visible;
		this.EmployeeLabel.Visible = this.BcData.EmployeeLabel_Visible;
		this.ProjectLabel.Visible = this.BcData.ProjectLabel_Visible;

		this.StatusLabel.ForeColor = this.BcData.StatusLabel_ForeColor;

		// The ring starts only for a started timer with a positive shot length. A stop hides it,
		// and any other state leaves it as it is.
		if (this.BcData.bTimerStarted && this.BcData.dShotTimerSeconds > 0) {
			this.StartShotTimer(this.BcData.dShotTimerSeconds, this.BcData.bShotTimerUseHoursFormat);
		} else if (this.BcData.bTimerStopped) {
			this.StopShotTimer();
		}

		this.UpdateUserStatusDlg();
	}

	private void Clear() {
		this.BcData.Clear();
		this.UpdateControls();
	}

	/// <summary>
	/// Walks the prompts in order and sets each prompt's bValueEntered flag. Display-only prompts
	/// just show a message box; collecting prompts open FormRequiredScan. Returns false at the
	/// first cancel or invalid value, leaving later prompts unentered.
	/// </summary>
	private bool GetUserInput(out string sErrorResults) {
		sErrorResults = "";
		if (this.BcData.Prompts == null || this.BcData.Prompts.Count == 0) {
			return true;
		}
		for (int n=0; n<this.BcData.Prompts.Count; n++) {
			Prompt Prompt = (Prompt)this.BcData.Prompts[n];
			Prompt.bValueEntered = false;
			if (!Prompt.bCollectValue) {
				System.Windows.Forms.MessageBox.Show(Prompt.sPrompt, Prompt.sTitle);
			} else {
				FormRequiredScan frm = new FormRequiredScan();
				frm.BcData = this.BcData;
				frm.Prompt = Prompt;
				frm.NameLabelText = Prompt.sTitle;
				frm.PromptLabelText = Prompt.sPrompt;
				frm.InitialValue = Prompt.sInitialValue;
				// EntryType 0 is used for scanned values and 1 for all others.
				frm.EntryType = Prompt.bScanValue ? 0 : 1;
				frm.ShowDialog();

				if (frm.bCancel) {
					return false;
				}

				// Verify that user is entering valid stuff.
				if (Prompt.nInfoType == 1) {
					var sScan = frm.sValue;
					int nRecs = new cysafen.InventorySet(Program.GlobalVars).QueryByNameOrCode(sScan);
					if (nRecs == 0) {
						sErrorResults = frm.sValue + " is not  a valid inventory name or SKU!" ;
						return false;
					} else if (nRecs > 1) {
						sErrorResults = "Multiple inventory items with this name or SKU: " + sScan;
						return false;
					}
				}

				double dQty = 0;

				if (Prompt.bRequestQty) {
					FormRequiredScan frmq = new FormRequiredScan();
					frm.BcData = this.BcData;
					frmq.Prompt = Prompt;
					frmq.NameLabelText = frm.sValue;
					frmq.PromptLabelText = "Please enter a quantity";
					frmq.ShowDialog();
					dQty = Globals.StringToDouble(frmq.sValue);
					// A cancel or a quantity that converts to 0 abandons the scan.
					if (frmq.bCancel || dQty == 0) {
						return false;
					}
				}

				Prompt.sValue = frm.sValue;
				Prompt.dQtyEntered = dQty;
				Prompt.bValueEntered = true;
			}
		}
		return true;
	}

	private RectangleF GetPositionPercentageRect(Control Ctrl) {
		RectangleF rSize = this.Bounds;
		RectangleF rCtrl = Ctrl.Bounds;

		float fLeft = rCtrl.Left / rSize.Width;
		float fTop = rCtrl.Top / rSize.Height;
		float fRight = rCtrl.Right / rSize.Width;
		float fBottom = rCtrl.Bottom / rSize.Height;
		return new RectangleF(fLeft, fTop, fRight, fBottom);
	}

	private void SetPositionPercentageRect(Control Ctrl, RectangleF rProsPerc) {
	}

    #region Shot Timer Methods

    /// <summary>
    /// Restarts the countdown from the rounded length, for example 29.6 becomes 30. It shows the
    /// first value before the first one-second tick and grows the ring. A length of zero or less
    /// shrinks and hides the ring instead.
    /// </summary>
    private void StartShotTimer(double dSeconds, bool bUseHoursFormat) {
      this.ShotTimerTickTimer.Stop();
      if (dSeconds <= 0) {
        this.bShotTimerActive = false;
        this.AnimateShotTimerSizeTo(0f, true);
        return;
      }
      this.dShotTimerOriginalSeconds  = Math.Round(dSeconds);
      this.dShotTimerRemainingSeconds = this.dShotTimerOriginalSeconds;
      this.bShotTimerUseHoursFormat   = bUseHoursFormat;
      this.bShotTimerActive = true;
      this.RenderShotTimer(); // show initial value immediately
      this.ShotTimerTickTimer.Start();
      this.AnimateShotTimerSizeTo(1f, false);
    }

    /// <summary>
    /// Stopping the tick first keeps the ring from updating while it shrinks.
    /// </summary>
    private void StopShotTimer() {
      this.ShotTimerTickTimer.Stop();
      this.bShotTimerActive = false;
      this.AnimateShotTimerSizeTo(0f, true); // slide to nothing then hide
    }

    private void ShotTimerTickTimer_Tick(object sender, EventArgs e) {
      this.dShotTimerRemainingSeconds--;
      this.RenderShotTimer();
    }

    private void RenderShotTimer() {
      if (!this.bShotTimerActive) return;
      // Blink when shot time is odd
      bool bTimeIsOdd = (int)Math.Abs(this.dShotTimerRemainingSeconds) % 2 != 0;
      this.ShotTimerRing.SetValues(this.dShotTimerRemainingSeconds,
        this.dShotTimerOriginalSeconds, this.bShotTimerUseHoursFormat,
        bTimeIsOdd);
    }

    /// <summary>
    /// The ring is made visible before growing so the animation can be seen. A target within 0.001
    /// of the current progress is applied at once. Otherwise the animation starts from the current
    /// progress, so reversing mid-animation does not jump.
    /// </summary>
    private void AnimateShotTimerSizeTo(float fTarget, bool bHideWhenDone) {
        this.bShotTimerSizeAnimHideWhenDone = bHideWhenDone;
        if (fTarget > 0f) {
          this.ShotTimerRing.Visible = true;
        }
        // Already at the target size, just apply directly without animation.
        if (Math.Abs(this.fShotTimerSizeProgress - fTarget) < 0.001f) {
          this.ShotTimerSizeAnimTimer.Stop();
          this.ApplyShotTimerSizeProgress(fTarget);
          if (bHideWhenDone && fTarget <= 0f) {
            this.ShotTimerRing.Visible = false;
          }
          return;
        }
        this.fShotTimerSizeAnimFrom = this.fShotTimerSizeProgress;
        this.fShotTimerSizeAnimTo   = fTarget;
        this.ShotTimerSizeAnimStartTime = DateTime.Now;
        this.ShotTimerSizeAnimTimer.Start();
    }

    private void ShotTimerSizeAnimTimer_Tick(object sender, EventArgs e) {
      double msElapsed = (DateTime.Now - this.ShotTimerSizeAnimStartTime).TotalMilliseconds;
      // t is the elapsed fraction of 300 ms, clamped to 1. At t = 0.5 the ease gives 0.75, so
      // three quarters of the change has happened by half time.
      float t = (float)Math.Min(1.0, msElapsed / SHOTTIMER_ANIM_MS);
      // Ease-out quadratic
      float ease = 1f - (1f - t) * (1f - t);
      this.fShotTimerSizeProgress = this.fShotTimerSizeAnimFrom +
        (this.fShotTimerSizeAnimTo - this.fShotTimerSizeAnimFrom) * ease;
      this.ApplyShotTimerSizeProgress(this.fShotTimerSizeProgress);

        // The last tick snaps exactly to the target, so rounding never leaves a sliver of ring,
        // and hides the ring only after a shrink to zero.
        if (t >= 1.0) {
          this.ShotTimerSizeAnimTimer.Stop();
          this.fShotTimerSizeProgress = this.fShotTimerSizeAnimTo;
          this.ApplyShotTimerSizeProgress(this.fShotTimerSizeProgress);
          if (this.bShotTimerSizeAnimHideWhenDone && this.fShotTimerSizeAnimTo <= 0f) {
            this.ShotTimerRing.Visible = false;
          }
        }
    }

    private void InputRowPanel_Resize(object sender, EventArgs e) {
      this.ApplyShotTimerSizeProgress(this.fShotTimerSizeProgress);
    }

    /// <summary>
    /// At full progress in a 637x167 panel the ring is 148 px, placed at x 489 and y 9, and the
    /// input box is 637-148-16 = 473 wide. At progress 0.5 the ring is 74 px and the box is 555
    /// wide. Math.Max keeps sizes from going negative in a narrow panel.
    /// </summary>
    private void ApplyShotTimerSizeProgress(float fProgress) {
      int nOuterW = this.InputRowPanel.ClientSize.Width;
      int nOuterH = this.InputRowPanel.ClientSize.Height;

      // Ring grows from 0 to 148 px wide (always square).
      int nRingSize = (int)Math.Round(SHOTTIMER_FULL_SIZE * fProgress);
      int nGap      = (int)Math.Round(SHOTTIMER_GAP * fProgress);

      this.ShotTimerRing.Bounds = new Rectangle(
        Math.Max(0, nOuterW - nRingSize),
        Math.Max(0, (nOuterH - nRingSize) / 2),
        nRingSize, nRingSize);

      this.InputTextBox.Bounds = new Rectangle(
        0, 0,
        Math.Max(0, nOuterW - nRingSize - nGap),
        nOuterH);
    }

    #endregion Shot Timer Methods

    private void IncreaseControlFont(Control Ctrl, double dPerc) {
		if (Ctrl == null) {
			return;
		}
		if (Ctrl.Font == null) {
			return;
		}
		if (Ctrl.Font == null) {
			return;
		}
		// The limits only block a step that starts past them, so one step can cross them: 36 grows
		// to 45, and 7 shrinks to 5.25.
		if (Ctrl.Font.Size <= 6 && dPerc < 1) {
			return;
		}
		if (Ctrl.Font.Size >= 40 && dPerc > 1) {
			return;
		}
		Ctrl.Font = new Font(Ctrl.Font.Name, (float)(Ctrl.Font.Size * dPerc), Ctrl.Font.Style);
	}

    private void LargerTextBtn_Click(object sender, EventArgs e) {
		this.IncreaseControlFonts(1.25);
		// Steps of 1.25 and 0.75 do not cancel: 12 goes to 15 and then 11.25. The saved net count
		// of 0 restores 12 at the next start.
		this.nFontUpClicks++;
		this.SaveFontsToReg();
	}

    private void SmallerTextBtn_Click(object sender, EventArgs e) {
		this.IncreaseControlFonts(.75);
		this.nFontUpClicks--;
		this.SaveFontsToReg();
	}

	/// <summary>
	/// Only these five controls are scaled, and focus goes back to the input box so scanning can
	/// continue.
	/// </summary>
	private void IncreaseControlFonts(double dPerc) {
		this.IncreaseControlFont(this.InputTextBox, dPerc);
		this.IncreaseControlFont(this.StatusLabel, dPerc);
		this.IncreaseControlFont(this.EmployeeLabel, dPerc);
		this.IncreaseControlFont(this.ProjectLabel, dPerc);
		this.IncreaseControlFont(this.DataGridViewScans, dPerc);
		this.InputTextBox.Focus();
	}

	private void ActionPictureBox_Click(object sender, EventArgs e) {
		var proc = new System.Diagnostics.Process(){
			StartInfo = new ProcessStartInfo {
				FileName = @"http://www.velvivik.com/barcode",
				UseShellExecute = true
			}
		};
		proc.Start();
	}

	/// <summary>
	/// For example "12-CLN-30" becomes "12:30"; only the all-upper and all-lower forms are
	/// replaced.
	/// </summary>
	private void SubstituteEscapeChars(ref string sText) {
		// colon character or : not allowed in timelog registry value dialogs
		sText = sText.Replace("-CLN-", ":");
		sText = sText.Replace("-cln-", ":");
	}

	/// <summary>
	/// The registry value is blanked before processing so the same scan is not picked up twice.
	/// LastInput is backdated by 10 s after setting the text, so the typing pause is already over.
	/// </summary>
	private void CheckProcessRegistryValueScan() {
		string sScan = Globals.GetRegKey("Barcode", "New scan");
		if (!string.IsNullOrEmpty(sScan)) {
			Globals.SetRegKey("Barcode", "New scan", "");
			InputTextBox.Text = sScan;
			LastInput = DateTime.Now.AddSeconds(-10);
			ProcessInputText();
		}
	}

	/// <summary>
	/// Called every 100 ms; all waiting and gating happens in ProcessInputText.
	/// </summary>
	private void InputTimer_Tick(object sender, EventArgs e) {
		this.ProcessInputText();
	}

	/// <summary>
	/// Checks run in a fixed order: idle auto-clear, a 250 ms pause since the last edit,
	/// end-of-line when auto-accept is off, non-blank text, and then the re-entry guard. For
	/// example, with the default 60 s, any leftover text or scan ids are cleared after a minute
	/// without input.
	/// </summary>
	private void ProcessInputText() {

		string sText = this.InputTextBox.Text;

		this.SubstituteEscapeChars(ref sText);

		// Auto clear the screen after this many seconds of no input or bkground
		// equipment sending new scans Background apps can send equipment scans and these
		// should only remain for a few seconds.
		this.SinceLastInput = DateTime.Now - LastInput;
		if (!this.bProcessingScan && this.SinceLastInput.TotalSeconds > this.nAutoClearSecs) {
			if (sText.Length > 0 || BcData.sUserId.Length > 0 || BcData.sProjectId.Length > 0 || BcData.sTaskId.Length > 0 || BcData.sCategoryId.Length > 0 ) {
				this.Clear();
				return;
			}
		}

		// Wait for a moment and see if user keeps typing.
		if (this.SinceLastInput.TotalMilliseconds < 250) {
			return;
		}

		// With auto-accept off, text waits until a CR or LF arrives, as a scanner's line ending
		// would supply.
		if (!this.bAutoAcceptInput && sText.IndexOf('\r') < 0 && sText.IndexOf('\n') < 0) {
			return;
		}
		if (sText.Trim().Length == 0) {
			return;
		}

		if (this.bProcessingScan) {
			return;
		}
		this.bProcessingScan = true;

		// Start line of processing....
		this.ProcessScan(sText);

		this.bProcessingScan = false;

		// After each scan, the status, employee and project label text and the user name and id
		// are written to the registry.
		string sScanLabel = this.StatusLabel.Text  + "\r\n" +
						this.EmployeeLabel.Text  + "\r\n" +
						this.ProjectLabel.Text;
		// Removes the idle "Waiting for scan" line, leaving only scan details in the stored label.
		sScanLabel = sScanLabel.Replace("Waiting for scan\r\n", "");
		Globals.SetRegKey("Barcode", "Scan Label", sScanLabel);
		Globals.SetRegKey("Barcode", "Scan Username", BcData.sUserName);
		Globals.SetRegKey("Barcode", "Scan UserId", BcData.sUserId);
	}

	/// <summary>
	/// Every edit restamps LastInput, including edits made by code.
	/// </summary>
	private void InputTextBox_TextChanged(object sender, EventArgs e) {
		LastInput = DateTime.Now;
	}


	private void CameraBtn_Click(object sender, EventArgs e) {
		// Looks for bccam.exe in a "bccam" folder beside the running executable and shows a
		// message if it is not there.
		string sCamPath = Path.GetDirectoryName(Application.ExecutablePath);
		sCamPath = Path.Combine(sCamPath, "bccam");
		sCamPath = Path.Combine(sCamPath, "bccam.exe");
		if (!File.Exists(sCamPath)) {
			System.Windows.Forms.MessageBox.Show("You need bccam for this. Contacts us at velvivik.com to download bccam.");
			return;
		}
		Process.Start(sCamPath);
	}

	private void DefaultsBtn_Click(object sender, EventArgs e) {
		FormScanDefaults Frm = new FormScanDefaults();
		Frm.ShowDialog();
	}

	/// <summary>
	/// Toggles the dialog and saves its visibility right away rather than waiting for close.
	/// </summary>
	private void UserStatusBtn_Click(object sender, EventArgs e) {
		if (!this.IsUserStatusDlgOpen()) {
			this.OpenUserStatusDlg();
		} else {
			this.UserStatusDlg.Close();
			this.UserStatusDlg = null;
		}
		this.SaveUserStatusToReg();
	}

	private bool IsUserStatusDlgOpen() {
		if (this.UserStatusDlg == null) {
			return false;
		}
		// A dialog closed by the user is treated as closed because it is no longer visible, even
		// though the field still holds it.
		return this.UserStatusDlg.Visible;
	}

	private void OpenUserStatusDlg() {
		this.UserStatusDlg = new UserStatusDlg();
		this.UpdateUserStatusDlg();
		// Show(this) makes the main form the dialog's owner; the following Activate puts keyboard
		// focus back on the main form.
		this.UserStatusDlg.Show(this);
		this.Activate(); // Show the user status off to the side
	}

	/// <summary>
	/// A running timer takes precedence and supplies the dialog's ids. Otherwise the dialog is only
	/// updated once both a user and a project have been scanned.
	/// </summary>
	private void UpdateUserStatusDlg() {
		if (this.UserStatusDlg == null) {
			return;
		}
		// When we scan
		//    User
		//    Project
		//    Task
		// Then check if a timer is running.
		if (this.BcData.bTimerRunning) {
			UpdateUserStatusFromRunningTimer();
			return;
		}

		if (string.IsNullOrEmpty(BcData.sUserId)) {
			return;
		}
		if (string.IsNullOrEmpty(BcData.sProjectId)) {
			return;
		}

		this.UserStatusDlg.sUserId = this.BcData.sUserId;
		this.UserStatusDlg.sProjectId = this.BcData.sProjectId;
		this.UserStatusDlg.sClientId = this.BcData.sClientId;
		this.UserStatusDlg.sCategoryId = this.BcData.sCategoryId;
		this.UserStatusDlg.sTaskId = this.BcData.sTaskId;

		this.UserStatusDlg.UpdateStatus();
	}

	private void ClearUserStatusDlg() {
		if (this.UserStatusDlg == null) {
			return;
		}
		this.UserStatusDlg.sUserId = "";
		this.UserStatusDlg.sProjectId = "";
		this.UserStatusDlg.sClientId = "";
		this.UserStatusDlg.sCategoryId = "";
		this.UserStatusDlg.sTaskId = "";
		this.UserStatusDlg.UpdateStatus();
	}


	private void UpdateUserStatusFromRunningTimer() {
		if (this.UserStatusDlg == null) {
			return;
		}
		if (string.IsNullOrEmpty(BcData.sUserId)) {
			return;
		}

		// collect the values from running timer if it's running
		this.BcData.UpdateValuesFromRunningTimer();

		if (!BcData.bTimerRunning) {
			return;
		}
		this.UserStatusDlg.sUserId = this.BcData.sUserId;
		this.UserStatusDlg.sProjectId = this.BcData.sProjectId;
		this.UserStatusDlg.sClientId = this.BcData.sClientId;
		this.UserStatusDlg.sCategoryId = this.BcData.sCategoryId;
		this.UserStatusDlg.sTaskId = this.BcData.sTaskId;

		this.UserStatusDlg.UpdateStatus();
	}

	/// <summary>
	/// Green marks a timer start and orange-red a stop. A matching arrow image, preferring the 256
	/// size, replaces the action picture until the flash ends.
	/// </summary>
	protected void StartFlashBackGroundTimer(bool bTimerStarted) {
		this.nFlashBackgroundCyles = 0;
		this.FormBkColor = this.BackColor;
		this.FlashBkColor = bTimerStarted ? Color.LightSeaGreen : Color.OrangeRed;

		// Flash arrow up or down next to the barcode picture.
		string sImageName = bTimerStarted ? cysafen.Images.TIMER_START_ENABLED : cysafen.Images.TIMER_STOP_ENABLED ;
		sImageName = Images.GetImageNameByPreferredSize(sImageName, 256);
		this.ActionPictureBox.Image = cysafen.Images.GetImageStatic(sImageName);


		// Any running flash is stopped and replaced, so a new start or stop restarts the sequence.
		if (this.FlashBackgroundTimer != null) {
			this.FlashBackgroundTimer.Stop();
		}
		this.FlashBackgroundTimer = new Timer();
		this.FlashBackgroundTimer.Interval = 200; // ms
		this.FlashBackgroundTimer.Tick += new EventHandler(this.FlashBackGroundTimer_Tick);
		this.FlashBackgroundTimer.Start();
	}

	private void FlashBackGroundTimer_Tick(object sender, EventArgs e) {

		Color c = this.FormBkColor;

		// Ticks 0, 2 and 4 show the flash color, and ticks 1, 3 and 5 through 10 show the saved
		// color. At 200 ms per tick the flash lasts about 2.2 s before the timer stops.
		if (this.nFlashBackgroundCyles < 6) {
			if (this.nFlashBackgroundCyles % 2 == 0) {
				c = this.FlashBkColor;
			}
		}
		this.BackColor = c;
		// Dont flash the background forever...
		this.nFlashBackgroundCyles++;
		if (this.nFlashBackgroundCyles > 10) {
			this.FlashBackgroundTimer.Stop();
			this.nFlashBackgroundCyles = 0;
			this.BackColor = this.FormBkColor;
			var Resources = new System.ComponentModel.ComponentResourceManager(typeof(bc.Form1));
			// The action picture's original image is reloaded from the form's resources because
			// the flash replaced it.
			this.ActionPictureBox.Image = ((System.Drawing.Image)(Resources.GetObject("ActionPictureBox.Image")));
		}
	}

	private void CloseBtn_Click(object sender, EventArgs e) {
		// Visibility is saved before Close; FormClosing then saves it again along with the window
		// placement.
		this.SaveUserStatusToReg();
		Close();
	}

	//=========================================================================
	// Form control code below
	//=========================================================================

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing) {
		if (disposing && (this.components != null)) {
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(bc.Form1));
        this.InputTextBox = new System.Windows.Forms.TextBox();
        this.CloseBtn = new System.Windows.Forms.Button();
        this.TaskPercCtrl = new System.Windows.Forms.ProgressBar();
        this.DataGridViewScans = new System.Windows.Forms.DataGridView();
        this.StatusLabel = new OutlineLabel();
        this.EmployeeLabel = new OutlineLabel();
        this.ProjectLabel = new OutlineLabel();
        this.TaskCompletionLabel = new OutlineLabel();
        this.HelpLabel = new OutlineLabel();
        this.LargerTextBtn = new System.Windows.Forms.Button();
        this.SmallerTextBtn = new System.Windows.Forms.Button();
        this.VersionAndCopyrightLabel = new OutlineLabel();
        this.DefaultsBtn = new System.Windows.Forms.PictureBox();
        this.UserStatusBtn = new System.Windows.Forms.PictureBox();
        this.CameraBtn = new System.Windows.Forms.PictureBox();
        this.ActionPictureBox = new System.Windows.Forms.PictureBox();
        this.StatusFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
        this.InputRowPanel = new System.Windows.Forms.Panel();
        this.ShotTimerRing = new st.ShotTimerRingControl();
        ((System.ComponentModel.ISupportInitialize)(this.DataGridViewScans)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.DefaultsBtn)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.UserStatusBtn)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.CameraBtn)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.ActionPictureBox)).BeginInit();
        this.StatusFlowLayoutPanel.SuspendLayout();
        this.InputRowPanel.SuspendLayout();
        this.SuspendLayout();
        this.InputTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.InputTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.InputTextBox.Location = new System.Drawing.Point(0, 0);
        this.InputTextBox.MinimumSize = new System.Drawing.Size(100, 30);
        this.InputTextBox.Multiline = true;
        this.InputTextBox.Name = "InputTextBox";
        this.InputTextBox.Size = new System.Drawing.Size(637, 167);
        this.InputTextBox.TabIndex = 0;
        this.InputTextBox.TextChanged += new System.EventHandler(this.InputTextBox_TextChanged);
        this.CloseBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.CloseBtn.Location = new System.Drawing.Point(662, 327);
        this.CloseBtn.Name = "CloseBtn";
        this.CloseBtn.Size = new System.Drawing.Size(119, 23);
        this.CloseBtn.TabIndex = 1;
        this.CloseBtn.Text = "Close";
        this.CloseBtn.UseVisualStyleBackColor = true;
        this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
        this.TaskPercCtrl.Location = new System.Drawing.Point(12, 162);
        this.TaskPercCtrl.Name = "TaskPercCtrl";
        this.TaskPercCtrl.Size = new System.Drawing.Size(124, 33);
        this.TaskPercCtrl.Step = 1;
        this.TaskPercCtrl.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
        this.TaskPercCtrl.TabIndex = 2;
        this.TaskPercCtrl.Visible = false;
        this.DataGridViewScans.AllowUserToAddRows = false;
        this.DataGridViewScans.AllowUserToDeleteRows = false;
        this.DataGridViewScans.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.DataGridViewScans.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.DataGridViewScans.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.DataGridViewScans.Location = new System.Drawing.Point(144, 213);
        this.DataGridViewScans.Name = "DataGridViewScans";
        this.DataGridViewScans.ReadOnly = true;
        this.DataGridViewScans.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.DataGridViewScans.Size = new System.Drawing.Size(637, 108);
        this.DataGridViewScans.TabIndex = 3;
        this.DataGridViewScans.Visible = false;
        this.StatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.StatusLabel.AutoSize = true;
        this.StatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.StatusLabel.Location = new System.Drawing.Point(3, 0);
        this.StatusLabel.Name = "StatusLabel";
        this.StatusLabel.OutlineForeColor = System.Drawing.Color.White;
        this.StatusLabel.OutlineWidth = 4F;
        this.StatusLabel.Size = new System.Drawing.Size(79, 20);
        this.StatusLabel.TabIndex = 4;
        this.StatusLabel.Text = "Status";
        this.EmployeeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.EmployeeLabel.AutoSize = true;
        this.EmployeeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.EmployeeLabel.Location = new System.Drawing.Point(3, 20);
        this.EmployeeLabel.Name = "EmployeeLabel";
        this.EmployeeLabel.OutlineForeColor = System.Drawing.Color.White;
        this.EmployeeLabel.OutlineWidth = 4F;
        this.EmployeeLabel.Size = new System.Drawing.Size(79, 20);
        this.EmployeeLabel.TabIndex = 5;
        this.EmployeeLabel.Text = "Employee";
        this.ProjectLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.ProjectLabel.AutoSize = true;
        this.ProjectLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.ProjectLabel.Location = new System.Drawing.Point(3, 40);
        this.ProjectLabel.Name = "ProjectLabel";
        this.ProjectLabel.OutlineForeColor = System.Drawing.Color.White;
        this.ProjectLabel.OutlineWidth = 4F;
        this.ProjectLabel.Size = new System.Drawing.Size(79, 20);
        this.ProjectLabel.TabIndex = 6;
        this.ProjectLabel.Text = "Project";
        this.TaskCompletionLabel.AutoSize = true;
        this.TaskCompletionLabel.BackColor = System.Drawing.Color.Transparent;
        this.TaskCompletionLabel.Location = new System.Drawing.Point(10, 145);
        this.TaskCompletionLabel.Name = "TaskCompletionLabel";
        this.TaskCompletionLabel.OutlineForeColor = System.Drawing.Color.White;
        this.TaskCompletionLabel.OutlineWidth = 4F;
        this.TaskCompletionLabel.Size = new System.Drawing.Size(105, 13);
        this.TaskCompletionLabel.TabIndex = 8;
        this.TaskCompletionLabel.Text = "Task completion: 0%";
        this.TaskCompletionLabel.Visible = false;
        this.HelpLabel.AutoSize = true;
        this.HelpLabel.BackColor = System.Drawing.Color.Transparent;
        this.HelpLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.HelpLabel.Location = new System.Drawing.Point(141, 11);
        this.HelpLabel.Name = "HelpLabel";
        this.HelpLabel.OutlineForeColor = System.Drawing.Color.White;
        this.HelpLabel.OutlineWidth = 4F;
        this.HelpLabel.Size = new System.Drawing.Size(530, 20);
        this.HelpLabel.TabIndex = 9;
        this.HelpLabel.Text = "Scan employee name, project, category, or task. Scan STOP to stop timer.";
        this.LargerTextBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.LargerTextBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.LargerTextBtn.Location = new System.Drawing.Point(12, 311);
        this.LargerTextBtn.Name = "LargerTextBtn";
        this.LargerTextBtn.Size = new System.Drawing.Size(37, 31);
        this.LargerTextBtn.TabIndex = 10;
        this.LargerTextBtn.Text = "A";
        this.LargerTextBtn.UseVisualStyleBackColor = true;
        this.LargerTextBtn.Click += new System.EventHandler(this.LargerTextBtn_Click);
        this.SmallerTextBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.SmallerTextBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.SmallerTextBtn.Location = new System.Drawing.Point(56, 311);
        this.SmallerTextBtn.Name = "SmallerTextBtn";
        this.SmallerTextBtn.Size = new System.Drawing.Size(37, 31);
        this.SmallerTextBtn.TabIndex = 11;
        this.SmallerTextBtn.Text = "A";
        this.SmallerTextBtn.UseVisualStyleBackColor = true;
        this.SmallerTextBtn.Click += new System.EventHandler(this.SmallerTextBtn_Click);
        this.VersionAndCopyrightLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.VersionAndCopyrightLabel.AutoSize = true;
        this.VersionAndCopyrightLabel.BackColor = System.Drawing.Color.Transparent;
        this.VersionAndCopyrightLabel.ForeColor = System.Drawing.SystemColors.ButtonShadow;
        this.VersionAndCopyrightLabel.Location = new System.Drawing.Point(13, 345);
        this.VersionAndCopyrightLabel.Name = "VersionAndCopyrightLabel";
        this.VersionAndCopyrightLabel.OutlineForeColor = System.Drawing.Color.White;
        this.VersionAndCopyrightLabel.OutlineWidth = 4F;
        this.VersionAndCopyrightLabel.Size = new System.Drawing.Size(66, 13);
        this.VersionAndCopyrightLabel.TabIndex = 12;
        this.VersionAndCopyrightLabel.Text = "Version 1.00";
        this.DefaultsBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.DefaultsBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        this.DefaultsBtn.Image = ((System.Drawing.Image)(resources.GetObject("DefaultsBtn.Image")));
        this.DefaultsBtn.ImageLocation = "";
        this.DefaultsBtn.InitialImage = null;
        this.DefaultsBtn.Location = new System.Drawing.Point(14, 233);
        this.DefaultsBtn.Name = "DefaultsBtn";
        this.DefaultsBtn.Size = new System.Drawing.Size(36, 35);
        this.DefaultsBtn.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this.DefaultsBtn.TabIndex = 15;
        this.DefaultsBtn.TabStop = false;
        this.DefaultsBtn.Click += new System.EventHandler(this.DefaultsBtn_Click);
        this.UserStatusBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.UserStatusBtn.Image = global::bc.Properties.Resources.UserStatus;
        this.UserStatusBtn.ImageLocation = "";
        this.UserStatusBtn.Location = new System.Drawing.Point(56, 274);
        this.UserStatusBtn.Name = "UserStatusBtn";
        this.UserStatusBtn.Size = new System.Drawing.Size(37, 31);
        this.UserStatusBtn.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this.UserStatusBtn.TabIndex = 14;
        this.UserStatusBtn.TabStop = false;
        this.UserStatusBtn.Click += new System.EventHandler(this.UserStatusBtn_Click);
        this.CameraBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.CameraBtn.Image = global::bc.Properties.Resources.camera;
        this.CameraBtn.ImageLocation = "";
        this.CameraBtn.Location = new System.Drawing.Point(13, 274);
        this.CameraBtn.Name = "CameraBtn";
        this.CameraBtn.Size = new System.Drawing.Size(37, 31);
        this.CameraBtn.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this.CameraBtn.TabIndex = 13;
        this.CameraBtn.TabStop = false;
        this.CameraBtn.Click += new System.EventHandler(this.CameraBtn_Click);
        this.ActionPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("ActionPictureBox.Image")));
        this.ActionPictureBox.Location = new System.Drawing.Point(16, 33);
        this.ActionPictureBox.Name = "ActionPictureBox";
        this.ActionPictureBox.Size = new System.Drawing.Size(99, 100);
        this.ActionPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this.ActionPictureBox.TabIndex = 16;
        this.ActionPictureBox.TabStop = false;
        this.StatusFlowLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.StatusFlowLayoutPanel.BackColor = System.Drawing.Color.Transparent;
        this.StatusFlowLayoutPanel.Controls.Add(this.StatusLabel);
        this.StatusFlowLayoutPanel.Controls.Add(this.EmployeeLabel);
        this.StatusFlowLayoutPanel.Controls.Add(this.ProjectLabel);
        this.StatusFlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
        this.StatusFlowLayoutPanel.Location = new System.Drawing.Point(144, 213);
        this.StatusFlowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
        this.StatusFlowLayoutPanel.Name = "StatusFlowLayoutPanel";
        this.StatusFlowLayoutPanel.Size = new System.Drawing.Size(637, 108);
        this.StatusFlowLayoutPanel.TabIndex = 17;
        this.StatusFlowLayoutPanel.WrapContents = false;
        this.ShotTimerRing.Location = new System.Drawing.Point(489, 0);
        this.ShotTimerRing.Name = "ShotTimerRing";
        this.ShotTimerRing.Size = new System.Drawing.Size(SHOTTIMER_FULL_SIZE, SHOTTIMER_FULL_SIZE);
        this.ShotTimerRing.TabIndex = 18;
        this.ShotTimerRing.Visible = false;
        this.InputRowPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.InputRowPanel.Controls.Add(this.InputTextBox);
        this.InputRowPanel.Controls.Add(this.ShotTimerRing);
        this.InputRowPanel.Location = new System.Drawing.Point(144, 33);
        this.InputRowPanel.Name = "InputRowPanel";
        this.InputRowPanel.Size = new System.Drawing.Size(637, 167);
        this.InputRowPanel.TabIndex = 19;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(799, 361);
        this.Controls.Add(this.StatusFlowLayoutPanel);
        this.Controls.Add(this.ActionPictureBox);
        this.Controls.Add(this.DefaultsBtn);
        this.Controls.Add(this.InputRowPanel);
        this.Controls.Add(this.UserStatusBtn);
        this.Controls.Add(this.CloseBtn);
        this.Controls.Add(this.CameraBtn);
        this.Controls.Add(this.VersionAndCopyrightLabel);
        this.Controls.Add(this.SmallerTextBtn);
        this.Controls.Add(this.LargerTextBtn);
        this.Controls.Add(this.HelpLabel);
        this.Controls.Add(this.TaskCompletionLabel);
        this.Controls.Add(this.TaskPercCtrl);
        this.Controls.Add(this.DataGridViewScans);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MinimumSize = new System.Drawing.Size(500, 400);
        this.Name = "Form1";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Barcode";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
        this.Shown += new System.EventHandler(this.Form1_Shown);
        this.LocationChanged += new System.EventHandler(this.Form1_LocationChanged);
        this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
        ((System.ComponentModel.ISupportInitialize)(this.DataGridViewScans)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.DefaultsBtn)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.UserStatusBtn)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.CameraBtn)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.ActionPictureBox)).EndInit();
        this.StatusFlowLayoutPanel.ResumeLayout(false);
        this.StatusFlowLayoutPanel.PerformLayout();
        this.InputRowPanel.ResumeLayout(false);
        this.InputRowPanel.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
	#endregion
	#endregion Methods
}
}
