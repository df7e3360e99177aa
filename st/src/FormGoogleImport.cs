/*
 * Implements a modal dialog that turns a pasted Google Sheets URL or bare ID into a spreadsheet
 * ID, lists that spreadsheet's tab titles, and returns the chosen ID, tab and record-set type name
 * through its properties when the user confirms. Tab loading runs on a BackgroundWorker. The
 * worker builds a SheetsService from the signed-in user's stored OAuth tokens and falls back to a
 * configured service account when that yields no service. Results come back to the UI thread as an
 * object array, which fills the tab list and status text. Two optional panels, status and
 * service-account note, are stacked by UpdateLayout, which also resizes the form.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Google.Apis.Sheets.v4;

namespace st
{
    /// <summary>
    /// Dialog that prompts the user for a Google Sheets URL or spreadsheet ID,
    /// loads the available sheet tab names, and returns the selected spreadsheet ID and tab name.
    /// </summary>
    public class FormGoogleImport : System.Windows.Forms.Form
    {
        // Control Fields
        private System.ComponentModel.IContainer components = null;

        // ====== CONTANTS FIELDS ======

        // Registry constants
        private const string RK_GOOGLE_IMPORT = @"FenmeNex\Prefs\GoogleImport";
        /// <summary>
        /// Registry value under RK_GOOGLE_IMPORT. LoadButton_Click writes the trimmed URL here
        /// before each load, and the form's Load handler reads it back to prefill the box and start
        /// a load automatically.
        /// </summary>
        private const string RV_SHEET_URL     = "SheetUrl";

        // Dynamic layout: Y top of StatusPanel and SaNotePanel (both start here)
        private const int DYNAMIC_START_Y = 178;

        /// <summary>Win32 message that sets the cue banner (placeholder text) of an edit control.</summary>
        private const int EM_SETCUEBANNER = 0x1501;

        // ====== CLASS FIELDS ======

        /// <summary>Background worker that fetches sheet tabs without blocking the UI.</summary>
        private readonly BackgroundWorker _worker;

        // ================================================================
        // Public properties
        // ================================================================
        public string SpreadsheetId   { get; private set; }
        /// <summary>
        /// SpreadsheetId, SheetTabName and RecordsetType are assigned only in ImportButton_Click,
        /// just before the dialog closes with OK, so after Cancel they keep their default null.
        /// </summary>
        public string SheetTabName    { get; private set; }
        public string RecordsetType   { get; private set; }

        // ================================================================
        // Constructors
        // ================================================================

        public FormGoogleImport()
        {
            InitializeComponent();

            // Cancellation is not supported. If the form is closed mid-load, the completion
            // handler's IsDisposed check is what stops it from touching disposed controls.
            _worker = new BackgroundWorker { WorkerSupportsCancellation = false };
            _worker.DoWork             += Worker_DoWork;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        // ================================================================
        // Form Events
        // ================================================================

        private void FormGoogleImport_Load(object sender, EventArgs e)
        {
            // Google logo instead of exclamation icon
            this.GoogleLogoPictureBox.Image =
                cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.GOOGLE, 32);

            // Placeholder text — remains visible until the field receives focus
            SendMessage(SheetUrlTextBox.Handle, EM_SETCUEBANNER, (IntPtr)1, "Paste Google Sheets URL or spreadsheet ID");

            // Restore last-used URL and auto-load tabs if one was saved
            string sSavedUrl = Globals.GetRegKey(RK_GOOGLE_IMPORT, RV_SHEET_URL);
            if (!string.IsNullOrEmpty(sSavedUrl))
            {
                SheetUrlTextBox.Text = sSavedUrl;
                // Starts the background load from inside Load. The combo items below are still
                // added first, because the worker's completion handler is posted to this UI thread
                // and cannot run until Load returns.
                LoadButton_Click(LoadButton, EventArgs.Empty);
            }

            RecordTypeComboBox.Items.Add(
                new RecordTypeItem("Project Tasks", "cysafen.ProjectTaskSet"));
            RecordTypeComboBox.Items.Add(
                new RecordTypeItem("Time Logs", "cysafen.TaskSet"));
            RecordTypeComboBox.Items.Add(
                new RecordTypeItem("Expenses", "cysafen.ExpenseSet"));
            RecordTypeComboBox.Items.Add(
                new RecordTypeItem("Users and groups", "cysafen.UserSet"));
            RecordTypeComboBox.Items.Add(
                new RecordTypeItem("Clients", "cysafen.ClientSet"));
            RecordTypeComboBox.Items.Add(
                new RecordTypeItem("Projects", "cysafen.ProjectSet"));
            RecordTypeComboBox.Items.Add(
                new RecordTypeItem("Inventory", "cysafen.InventorySet"));
            // Selecting index 0 ("Project Tasks") guarantees RecordTypeComboBox.SelectedItem is
            // non-null, which ImportButton_Click relies on when it casts it to RecordTypeItem.
            RecordTypeComboBox.SelectedIndex = 0;

            // Needed even when no panel is visible, because it moves the buttons up and shrinks
            // the designer's 250-pixel client height to fit.
            UpdateLayout();
        }

        /// <summary>
        /// Recalculates the positions of all dynamic controls so they stack
        /// sequentially from DYNAMIC_START_Y without gaps.
        /// </summary>
        private void UpdateLayout()
        {
            // Example with both panels visible: the note sits at 178 and iY becomes 178+36+8=222.
            // Status then sits at 222 and iY becomes 258. The buttons go to 264, and the client
            // height becomes 264+25+12=301. With neither panel visible the buttons go to 184 and
            // the height to 221.
            int iY = DYNAMIC_START_Y;

            if (this.SaNotePanel.Visible)
            {
                this.SaNotePanel.Top = iY;
                iY += this.SaNotePanel.Height + 8;
            }

            if (this.StatusPanel.Visible)
            {
                this.StatusPanel.Top = iY;
                iY += this.StatusPanel.Height + 8;
            }

            int iButtonTop = iY + 6;
            this.ImportButton.Top       = iButtonTop;
            this.CancelImportButton.Top = iButtonTop;
            this.ClientSize = new System.Drawing.Size(
                this.ClientSize.Width,
                iButtonTop + this.ImportButton.Height + 12);
        }

        /// <summary>Shows a muted status message in the bordered StatusPanel.</summary>
        private void ShowStatus(string sMessage)
        {
            this.StatusLabel.Text      = sMessage;
            // An empty message hides the panel, so ShowStatus("") is how callers clear the status
            // and reclaim its space.
            this.StatusPanel.Visible   = !string.IsNullOrEmpty(sMessage);
            UpdateLayout();
        }

        /// <summary>Shows or hides the yellow service-account sharing note.</summary>
        private void ShowSaNote(bool bShow, string sSaEmail)
        {
            if (bShow)
            {
                // The label text is only replaced when showing. Hiding leaves the previous text in
                // place, since the panel is invisible anyway.
                SaNoteLabel.Text = "Using service account. Share this sheet with " + sSaEmail + " to grant read access.";
            }
            SaNotePanel.Visible = bShow;
            UpdateLayout();
        }

        /// <summary>Disables buttons while a background operation is in progress.</summary>
        private void SetLoadingState(bool bLoading)
        {
            // The Cancel button and both combo boxes stay enabled, so the user can still close the
            // dialog while tabs are loading.
            LoadButton.Enabled        = !bLoading;
            OpenDriveButton.Enabled   = !bLoading;
            ImportButton.Enabled      = !bLoading;
        }

        // ================================================================
        // Load Sheet Tabs
        // ================================================================

        private void LoadButton_Click(object sender, EventArgs e)
        {
            // RunWorkerAsync throws if the worker is already running, so a second click during a
            // load is ignored instead.
            if (_worker.IsBusy) { return; }

            string sTrimmedUrl = SheetUrlTextBox.Text.Trim();
            if (string.IsNullOrEmpty(sTrimmedUrl))
            {
                ShowStatus("Enter a Google Sheets URL or spreadsheet ID.");
                return;
            }

            // Parsing happens here on the UI thread, and only the extracted ID is handed to the
            // worker.
            string sSpreadsheetId = ParseSpreadsheetId(sTrimmedUrl);
            if (string.IsNullOrEmpty(sSpreadsheetId))
            {
                ShowStatus("Could not find a spreadsheet ID. Paste the full URL or just the bare ID.");
                return;
            }

            // Persist the URL so the user doesn't have to re-enter it each time
            Globals.SetRegKey(RK_GOOGLE_IMPORT, RV_SHEET_URL, sTrimmedUrl);

            // The old service-account note is hidden before loading so a note from a previous
            // sheet never shows beside a new load's status.
            SetLoadingState(true);
            ShowSaNote(false, "");
            ShowStatus("Loading sheet tabs...");
            _worker.RunWorkerAsync(sSpreadsheetId);
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. It passes only the ID string into LoadSheetTabs and
            // reads no controls.
            string sId  = (string)e.Argument;
            bool   bUsedSa = false;
            string sSaEmail = "";
            string sError;
            System.Collections.Generic.List<string> lstTabs =
                LoadSheetTabs(sId, out sError, out bUsedSa, out sSaEmail);
            // DoWork has a single Result slot, so the four values are packed in this fixed order:
            // tabs, error, service-account flag, email. Worker_RunWorkerCompleted unpacks them by
            // the same indexes.
            e.Result = new object[] { lstTabs, sError, bUsedSa, sSaEmail };
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The dialog can be closed while the worker is still running. In that case nothing
            // below may touch its controls.
            if (IsDisposed) return;

            // e.Error is set only when DoWork itself throws, for example from the user-token
            // lookup in GetSheetsService, which is outside any try block. Failures inside the API
            // request come back as sError instead.
            if (e.Error != null)
            {
                SetLoadingState(false);
                ShowStatus("Error: " + e.Error.Message);
                return;
            }

            object[] aResult  = (object[])e.Result;
            var lstTabs       = (System.Collections.Generic.List<string>)aResult[0];
            string sError     = (string)aResult[1];
            bool   bUsedSa    = (bool)  aResult[2];
            string sSaEmail   = (string)aResult[3];

            // Buttons are re-enabled before the error check, so both the error path and the
            // success path leave the form usable.
            SetLoadingState(false);

            if (!string.IsNullOrEmpty(sError))
            {
                ShowStatus("Error: " + sError);
                return;
            }

            // Clearing also removes the designer's "--" placeholder item, so after a successful
            // load only real tab titles remain.
            SheetTabComboBox.Items.Clear();
            if (lstTabs != null)
            {
                foreach (string sTab in lstTabs)
                {
                    SheetTabComboBox.Items.Add(sTab);
                }
            }
            // A spreadsheet with no readable tabs leaves the list empty. ImportButton_Click then
            // rejects the null selection with a prompt.
            if (SheetTabComboBox.Items.Count > 0)
            {
                SheetTabComboBox.SelectedIndex = 0;
            }

            ShowStatus("");
            // The note appears only after a successful load and only when the service account was
            // used, telling the user which address the sheet must be shared with.
            ShowSaNote(bUsedSa, sSaEmail);
        }

        // ================================================================
        // Google Sheets helpers
        // ================================================================

        /// <summary>
        /// Calls the SheetsService to enumerate sheet tab names.
        /// Returns null and sets sError on failure.
        /// </summary>
        private System.Collections.Generic.List<string> LoadSheetTabs(
            string sSpreadsheetId, out string sError, out bool bUsedSa, out string sSaEmail)
        {
            sError   = "";
            bUsedSa  = false;
            sSaEmail = "";

            // On credential failure sError, bUsedSa and sSaEmail have already been set by
            // GetSheetsService, so they pass straight through to the caller.
            SheetsService oSheetsService = GetSheetsService(out sError, out bUsedSa, out sSaEmail);
            if (oSheetsService == null) return null;

            try
            {
                SpreadsheetsResource.GetRequest oRequest = oSheetsService.Spreadsheets.Get(sSpreadsheetId);
                // Field mask: the response carries only each sheet's title, not cell data or other
                // properties.
                oRequest.Fields = "sheets.properties.title";
                var oSpreadsheet = oRequest.Execute();

                var lstTabs = new System.Collections.Generic.List<string>();
                if (oSpreadsheet.Sheets != null)
                {
                    foreach (var oSheet in oSpreadsheet.Sheets)
                    {
                        // Sheets without a Properties object are skipped, so the list may be
                        // shorter than the spreadsheet's sheet count.
                        if (oSheet.Properties != null)
                        {
                            lstTabs.Add(oSheet.Properties.Title);
                        }
                    }
                }
                return lstTabs;
            }
            catch (Exception ex)
            {
                // API failures such as not found or permission denied are reported as a message
                // rather than thrown, so the completion handler shows them as "Error: ...".
                sError = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns a SheetsService for read-only access.
        /// Tries the current user's OAuth token first; falls back to the configured service account.
        /// Returns null and sets sError when neither is available.
        /// </summary>
        private SheetsService GetSheetsService(out string sError, out bool bUsedSa, out string sSaEmail)
        {
            sError   = "";
            bUsedSa  = false;
            sSaEmail = "";

            // ---- Try the current user's personal OAuth token ----
            string sUserId = (Program.GlobalVars.UserLogin != null)
                ? Program.GlobalVars.UserLogin.sUserId : "";
            // With no logged-in user id the personal-token attempt is skipped entirely and the
            // service account is tried.
            if (!string.IsNullOrEmpty(sUserId))
            {
                // Verify a mapped user row exists and that Google tokens were stored at login
                var oUser = new cysafen.UserSet(Program.GlobalVars);
                oUser.QueryById(sUserId);
                string sAccessToken, sRefreshToken;
                // The loaded token strings are not used here. The call only confirms that tokens
                // exist before GoogleOAuthHandler builds the actual service.
                if (oUser.HasOneRecord() && oUser.LoadGoogleTokens(
                        out sAccessToken, out sRefreshToken, out _))
                {
                    string sTokenError;
                    SheetsService oSheetsService =
                        GoogleOAuthHandler.GetSheetsService(Program.GlobalVars, sUserId, out sTokenError);
                    // When the OAuth service cannot be built, sTokenError is dropped and control
                    // falls through to the service-account path below.
                    if (oSheetsService != null)
                    {
                        return oSheetsService;
                    }
                }
            }

            // ---- Fall back to service account ----
            string sLoadedSaEmail, sSaPrivateKey;
            // If no service account can be loaded, this error is the only message the user sees,
            // even when a personal-token attempt was made first.
            if (!cysafen.GoogleIntegrationSet.GetOrCreate(Program.GlobalVars).LoadServiceAccount(
                    out sLoadedSaEmail, out sSaPrivateKey, out _))
            {
                sError = "No Google credentials configured. " +
                         "Connect a personal account or configure a service account in Tools > Google Integration.";
                return null;
            }

            // bUsedSa is set before the credential is built. If construction then fails, the
            // completion handler returns on the error before calling ShowSaNote, so no note
            // appears.
            bUsedSa = true;
            sSaEmail = sLoadedSaEmail;
            try
            {
                // The credential is limited to the read-only spreadsheets scope, which is enough
                // for listing tab titles.
                var oCredential = new Google.Apis.Auth.OAuth2.ServiceAccountCredential(
                    new Google.Apis.Auth.OAuth2.ServiceAccountCredential.Initializer(sLoadedSaEmail)
                    {
                        Scopes = new[] { SheetsService.Scope.SpreadsheetsReadonly }
                    }.FromPrivateKey(sSaPrivateKey));

                return new SheetsService(new Google.Apis.Services.BaseClientService.Initializer
                {
                    HttpClientInitializer = oCredential,
                    ApplicationName       = "FenmeNex"
                });
            }
            catch (Exception ex)
            {
                sError = "Service account credential error: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Extracts the spreadsheet ID from a Google Sheets URL, or returns the input
        /// unchanged if it appears to be a bare ID.
        /// </summary>
        private static string ParseSpreadsheetId(string sInput)
        {
            // URL pattern: https://docs.google.com/spreadsheets/d/{ID}/...
            Match oMatch = Regex.Match(sInput, @"/spreadsheets/d/([a-zA-Z0-9_-]+)");
            // Example: ".../spreadsheets/d/abc_DEF-123/edit#gid=0" yields "abc_DEF-123". The
            // capture stops at the first character outside letters, digits, underscore and hyphen,
            // and this URL branch has no minimum length.
            if (oMatch.Success) { return oMatch.Groups[1].Value; }
            // Fallback: treat the whole input as a bare ID
            if (Regex.IsMatch(sInput, @"^[a-zA-Z0-9_-]{20,}$")) { return sInput; }
            // An empty string signals "no ID". Both callers test for it: LoadButton_Click shows a
            // message, and ImportButton_Click would store it.
            return "";
        }

        // ================================================================
        // Button handlers
        // ================================================================

        private void ImportButton_Click(object sender, EventArgs e)
        {
            // SelectedItem.ToString() gives the tab title, or the placeholder text when tabs were
            // never loaded.
            string sTab = (SheetTabComboBox.SelectedItem != null)
                ? SheetTabComboBox.SelectedItem.ToString() : "";

            // The designer placeholder starts with "--", so this rejects the case where Load was
            // never clicked or never succeeded.
            if (string.IsNullOrEmpty(sTab) || sTab.StartsWith("--"))
            {
                ShowStatus("Click Load to load the sheet tabs, then select one.");
                return;
            }

            // The ID is re-parsed from the text box's current contents at import time, not taken
            // from the last successful load.
            SpreadsheetId =
                ParseSpreadsheetId(SheetUrlTextBox.Text.Trim());

            SheetTabName  = sTab;
            // TypeName is the string the caller receives in RecordsetType, such as
            // "cysafen.TaskSet".
            RecordsetType = ((RecordTypeItem)RecordTypeComboBox.SelectedItem).TypeName;
            // Setting DialogResult before Close makes ShowDialog return OK to the caller.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void OpenDriveButton_Click(object sender, EventArgs e)
        {
            // Passes the web address to Process.Start so it opens outside the application. This
            // handler does not change any dialog state.
            System.Diagnostics.Process.Start("https://drive.google.com");
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Also reached via the Escape key, because CancelImportButton is the form's
            // CancelButton.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        // ================================================================
        // Designer-generated code
        // ================================================================

        private System.Windows.Forms.PictureBox GoogleLogoPictureBox;
        private System.Windows.Forms.Label      DescriptionLabel;
        private System.Windows.Forms.Label      UrlLabel;
        private System.Windows.Forms.TextBox    SheetUrlTextBox;
        private System.Windows.Forms.Button     LoadButton;
        private System.Windows.Forms.Button     OpenDriveButton;
        private System.Windows.Forms.Label      TabLabel;
        private System.Windows.Forms.ComboBox   SheetTabComboBox;
        private System.Windows.Forms.Label      RecordTypeLabel;
        private System.Windows.Forms.ComboBox   RecordTypeComboBox;
        /// <summary>
        /// SaNotePanel and StatusPanel have no fixed place. Both start at DYNAMIC_START_Y and
        /// hidden, and UpdateLayout stacks them at run time.
        /// </summary>
        private System.Windows.Forms.Panel      SaNotePanel;
        private System.Windows.Forms.Label      SaNoteLabel;
        private System.Windows.Forms.Panel      StatusPanel;
        private System.Windows.Forms.Label      StatusLabel;
        private System.Windows.Forms.Button     ImportButton;
        private System.Windows.Forms.Button     CancelImportButton;

        /// <summary>
        /// CharSet.Auto marshals lParam as a wide string on Windows, which EM_SETCUEBANNER expects;
        /// under Mono it finds the ANSI SendMessage (there is no SendMessageW there).
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(
            IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        /// <summary>
        /// Releases the components container only when one was created, then lets the base form
        /// dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Location, size and event wiring for every control. The button tops and the 560x250
        /// client size set here are replaced by UpdateLayout during Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.GoogleLogoPictureBox  = new System.Windows.Forms.PictureBox();
            this.DescriptionLabel      = new System.Windows.Forms.Label();
            this.UrlLabel              = new System.Windows.Forms.Label();
            this.SheetUrlTextBox       = new System.Windows.Forms.TextBox();
            this.LoadButton            = new System.Windows.Forms.Button();
            this.OpenDriveButton       = new System.Windows.Forms.Button();
            this.TabLabel              = new System.Windows.Forms.Label();
            this.SheetTabComboBox      = new System.Windows.Forms.ComboBox();
            this.RecordTypeLabel       = new System.Windows.Forms.Label();
            this.RecordTypeComboBox    = new System.Windows.Forms.ComboBox();
            this.SaNotePanel           = new System.Windows.Forms.Panel();
            this.SaNoteLabel           = new System.Windows.Forms.Label();
            this.StatusPanel           = new System.Windows.Forms.Panel();
            this.StatusLabel           = new System.Windows.Forms.Label();
            this.ImportButton          = new System.Windows.Forms.Button();
            this.CancelImportButton    = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.GoogleLogoPictureBox)).BeginInit();
            this.SaNotePanel.SuspendLayout();
            this.StatusPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // GoogleLogoPictureBox
            // 
            this.GoogleLogoPictureBox.Location = new System.Drawing.Point(12, 12);
            this.GoogleLogoPictureBox.Name = "GoogleLogoPictureBox";
            this.GoogleLogoPictureBox.Size = new System.Drawing.Size(32, 32);
            this.GoogleLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.GoogleLogoPictureBox.TabIndex = 0;
            this.GoogleLogoPictureBox.TabStop = false;
            //
            // DescriptionLabel
            //
            this.DescriptionLabel.Location = new System.Drawing.Point(54, 12);
            this.DescriptionLabel.Name = "DescriptionLabel";
            this.DescriptionLabel.Size = new System.Drawing.Size(494, 48);
            this.DescriptionLabel.TabIndex = 1;
            this.DescriptionLabel.Text = "Import records from a Google Sheet into the selected view. " +
                "The first row must contain column headers.";
            this.DescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // UrlLabel
            //
            this.UrlLabel.Location = new System.Drawing.Point(12, 79);
            this.UrlLabel.Name = "UrlLabel";
            this.UrlLabel.Size = new System.Drawing.Size(118, 21);
            this.UrlLabel.TabIndex = 2;
            this.UrlLabel.Text = "Sheet URL or ID";
            this.UrlLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // SheetUrlTextBox
            //
            this.SheetUrlTextBox.Location = new System.Drawing.Point(138, 79);
            this.SheetUrlTextBox.Name = "SheetUrlTextBox";
            this.SheetUrlTextBox.Size = new System.Drawing.Size(220, 20);
            this.SheetUrlTextBox.TabIndex = 3;
            //
            // LoadButton
            //
            this.LoadButton.Location = new System.Drawing.Point(364, 77);
            this.LoadButton.Name = "LoadButton";
            this.LoadButton.Size = new System.Drawing.Size(60, 24);
            this.LoadButton.TabIndex = 4;
            this.LoadButton.Text = "Load";
            this.LoadButton.UseVisualStyleBackColor = true;
            this.LoadButton.Click += new System.EventHandler(this.LoadButton_Click);
            //
            // OpenDriveButton
            //
            this.OpenDriveButton.Location = new System.Drawing.Point(430, 77);
            this.OpenDriveButton.Name = "OpenDriveButton";
            this.OpenDriveButton.Size = new System.Drawing.Size(118, 24);
            this.OpenDriveButton.TabIndex = 5;
            this.OpenDriveButton.Text = "Open Google Drive";
            this.OpenDriveButton.UseVisualStyleBackColor = true;
            this.OpenDriveButton.Click += new System.EventHandler(this.OpenDriveButton_Click);
            // 
            // TabLabel
            // 
            this.TabLabel.Location = new System.Drawing.Point(12, 114);
            this.TabLabel.Name = "TabLabel";
            this.TabLabel.Size = new System.Drawing.Size(118, 21);
            this.TabLabel.TabIndex = 6;
            this.TabLabel.Text = "Sheet tab";
            this.TabLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SheetTabComboBox
            // 
            this.SheetTabComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SheetTabComboBox.FormattingEnabled = true;
            this.SheetTabComboBox.Items.AddRange(new object[] {
            "-- enter URL above and click Load --"});
            this.SheetTabComboBox.Location = new System.Drawing.Point(138, 112);
            this.SheetTabComboBox.Name = "SheetTabComboBox";
            this.SheetTabComboBox.Size = new System.Drawing.Size(410, 21);
            this.SheetTabComboBox.TabIndex = 7;
            // 
            // RecordTypeLabel
            // 
            this.RecordTypeLabel.Location = new System.Drawing.Point(12, 147);
            this.RecordTypeLabel.Name = "RecordTypeLabel";
            this.RecordTypeLabel.Size = new System.Drawing.Size(118, 21);
            this.RecordTypeLabel.TabIndex = 8;
            this.RecordTypeLabel.Text = "Import as";
            this.RecordTypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // RecordTypeComboBox
            //
            this.RecordTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RecordTypeComboBox.FormattingEnabled = true;
            this.RecordTypeComboBox.Location = new System.Drawing.Point(138, 145);
            this.RecordTypeComboBox.Name = "RecordTypeComboBox";
            this.RecordTypeComboBox.Size = new System.Drawing.Size(410, 21);
            this.RecordTypeComboBox.TabIndex = 9;
            //
            // SaNotePanel (dynamic — top settled by UpdateLayout)
            //
            this.SaNotePanel.BackColor = System.Drawing.Color.LightYellow;
            this.SaNotePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SaNotePanel.Controls.Add(this.SaNoteLabel);
            this.SaNotePanel.Location = new System.Drawing.Point(12, FormGoogleImport.DYNAMIC_START_Y);
            this.SaNotePanel.Name = "SaNotePanel";
            this.SaNotePanel.Padding = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.SaNotePanel.Size = new System.Drawing.Size(536, 36);
            this.SaNotePanel.TabIndex = 10;
            this.SaNotePanel.Visible = false;
            //
            // SaNoteLabel
            //
            this.SaNoteLabel.AutoSize = false;
            this.SaNoteLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SaNoteLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.SaNoteLabel.Name = "SaNoteLabel";
            this.SaNoteLabel.TabIndex = 0;
            this.SaNoteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // StatusPanel (dynamic — top settled by UpdateLayout)
            //
            this.StatusPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.StatusPanel.Controls.Add(this.StatusLabel);
            this.StatusPanel.Location = new System.Drawing.Point(12, FormGoogleImport.DYNAMIC_START_Y);
            this.StatusPanel.Name = "StatusPanel";
            this.StatusPanel.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.StatusPanel.Size = new System.Drawing.Size(536, 28);
            this.StatusPanel.TabIndex = 11;
            this.StatusPanel.Visible = false;
            //
            // StatusLabel
            //
            this.StatusLabel.AutoSize = false;
            this.StatusLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StatusLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.TabIndex = 0;
            this.StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // ImportButton
            //
            this.ImportButton.Location = new System.Drawing.Point(145, 190);
            this.ImportButton.Name = "ImportButton";
            this.ImportButton.Size = new System.Drawing.Size(130, 25);
            this.ImportButton.TabIndex = 12;
            this.ImportButton.Text = "Import";
            this.ImportButton.UseVisualStyleBackColor = true;
            this.ImportButton.Click += new System.EventHandler(this.ImportButton_Click);
            //
            // CancelImportButton
            //
            this.CancelImportButton.Location = new System.Drawing.Point(285, 190);
            this.CancelImportButton.Name = "CancelImportButton";
            this.CancelImportButton.Size = new System.Drawing.Size(130, 25);
            this.CancelImportButton.TabIndex = 13;
            this.CancelImportButton.Text = "Cancel";
            this.CancelImportButton.UseVisualStyleBackColor = true;
            this.CancelImportButton.Click += new System.EventHandler(this.CancelButton_Click);
            //
            // FormGoogleImport
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AcceptButton = this.ImportButton;
            this.CancelButton = this.CancelImportButton;
            this.ClientSize = new System.Drawing.Size(560, 250);
            this.Controls.Add(this.CancelImportButton);
            this.Controls.Add(this.ImportButton);
            this.Controls.Add(this.StatusPanel);
            this.Controls.Add(this.SaNotePanel);
            this.Controls.Add(this.RecordTypeComboBox);
            this.Controls.Add(this.RecordTypeLabel);
            this.Controls.Add(this.SheetTabComboBox);
            this.Controls.Add(this.TabLabel);
            this.Controls.Add(this.OpenDriveButton);
            this.Controls.Add(this.LoadButton);
            this.Controls.Add(this.SheetUrlTextBox);
            this.Controls.Add(this.UrlLabel);
            this.Controls.Add(this.DescriptionLabel);
            this.Controls.Add(this.GoogleLogoPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGoogleImport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import from Google Sheets";
            this.Load += new System.EventHandler(this.FormGoogleImport_Load);
            ((System.ComponentModel.ISupportInitialize)(this.GoogleLogoPictureBox)).EndInit();
            this.SaNotePanel.ResumeLayout(false);
            this.StatusPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        // ================================================================
        // Helper type for Record Type ComboBox items
        // ================================================================
        private class RecordTypeItem
        {
            /// <summary>
            /// The type name string returned through RecordsetType, for example "cysafen.TaskSet".
            /// </summary>
            public readonly string TypeName;
            private readonly string _displayName;

            public RecordTypeItem(string displayName, string typeName)
            {
                _displayName = displayName;
                TypeName     = typeName;
            }

            /// <summary>
            /// The combo box displays items through ToString, so the list shows display names while
            /// TypeName stays hidden.
            /// </summary>
            public override string ToString() { return _displayName; }
        }
    }
}
