/*
 * Runs the main window's startup and its recurring background work. When the form is shown, it
 * validates the login and loads the user. It loads the saved dock layout only if licenses suffice,
 * then applies the skin, sets permissions and closes the splash form. WinForms timers pace later
 * work on the UI thread. A one-minute scheduler starts at most one due job per tick. Subscription
 * and trial checks run their queries on BackgroundWorkers and hand results back through fields
 * that the completion handlers read. Update checks are followed by a notification one minute
 * later. Ribbon helpers fill a lazily created "Custom reports" dropdown from record-based and
 * file-based report queries, hiding admin-only entries from non-admins.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Util.Store;
using WeifenLuo.WinFormsUI.Docking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;


namespace st
{
    public partial class Form1 : System.Windows.Forms.Form
    {

        #region Live Data Refesh Local Variables

        /// <summary>
        /// Live refresh starts enabled, with a period of 300 seconds, which is five minutes.
        /// </summary>
        private bool bAutoRefresh = true;
        private int nAutoRefreshSecs = 300;
        private System.Windows.Forms.Timer AutoRefreshTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer ViewDataTypeChangedTimer = new System.Windows.Forms.Timer();
        private System.DateTime LastViewDataTypeChangeCheck = System.DateTime.Now;

        #endregion Live Data Refesh Local Variables

        #region Scheduler Run Jobs Local Variables

        /// <summary>
        /// The scheduler tick walks this list in insertion order, so when several jobs are due at
        /// once, the earliest added job is the one started.
        /// </summary>
        public List<ScheduledJob> ScheduledJobs = new List<ScheduledJob>();
        /// <summary>
        /// StartScheduledJobsTimer replaces this instance, so handlers attached to an earlier
        /// instance stay on a stopped timer.
        /// </summary>
        private Timer ScheduledJobsTimer = new Timer();

        #endregion Scheduler Run Jobs Local Variables

        #region Subscription Local Variables

        private Timer CheckSubscriptionLicensesTimer = new System.Windows.Forms.Timer();
        private System.ComponentModel.BackgroundWorker CheckSubscriptionBackgroundWorker = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Starts true so nothing reports a shortage before the first check finishes. DoWork writes
        /// it on the worker thread, and the completion handler reads it back on the UI thread.
        /// </summary>
        private bool bSufficientSubscriptionLicenses = true; 
        /// <summary>
        /// Set by the subscription worker. An empty value means no subscription code was found, and
        /// the rest of the check is skipped.
        /// </summary>
        private string sMostRecentSubscriptionCodeWithDashes = "";
        /// <summary>
        /// Reason text from the subscription service. It is shown as-is in a message box and
        /// flattened to one line for the notification.
        /// </summary>
        private string sSubscriptionReason = "";
        private Timer CheckTrialExpirationTimer = new System.Windows.Forms.Timer();
        private System.ComponentModel.BackgroundWorker CheckTrialExpirationBackgroundWorker = new System.ComponentModel.BackgroundWorker();

        #endregion Subscription Local Variables

        #region Auto Update Local Variables

        private Timer CheckUpdatesTimer = new System.Windows.Forms.Timer();
        private Timer CheckShowNewUpdateNotificationTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Holds the results of the last update check, such as the latest version and the
        /// downloaded installer path, which the notification and install methods read.
        /// </summary>
        private cysafen.AutoUpdater AutoUpdater = new cysafen.AutoUpdater();

        #endregion Auto Update Local Variables

        #region DataGrid Local Variables

        private System.Data.DataTable GridDataTable = new System.Data.DataTable();

        #endregion DataGrid Local Variables

        #region Form Local Variables

        /// <summary>
        /// Passed to LoadFormSizeAndLocationFromReg when Form1_Load restores the window bounds.
        /// </summary>
        public string sAppInstance = "";

        #endregion Form Local Variables

        #region Log Timer Local Variables

        private Timer ActiveDockContentFocusTimer = new System.Windows.Forms.Timer();
        public System.Drawing.Printing.PageSettings StPageSettings = new System.Drawing.Printing.PageSettings();
        public System.Drawing.Printing.PrinterSettings StPrinterSettings = new System.Drawing.Printing.PrinterSettings();
        /// <summary>
        /// Set when the form is constructed and set again at the end of Form1_Shown, so uptime is
        /// measured from the end of startup rather than from construction.
        /// </summary>
        private System.DateTime StartupTime = DateTime.Now;

        #endregion Log Timer Local Variables

        #region Form1_Shown

        private Timer FormShowStartupTimer = new Timer();
        
        #endregion Form1_Shown

        #region Document Tab Local Variables

        private List<string> ClosedDocumentTabsStack = new List<string>();
        private Dictionary<DockPaneStripBase, Button> DocumentTabStripButtons
            = new Dictionary<DockPaneStripBase, Button>();

        #endregion Document Tab Local Variables

        #region Highlight Assistance Local Variables

        private System.Windows.Forms.Timer GlowingRectangleTimer = new System.Windows.Forms.Timer();
        public int nMaxHighlighterShown = 30;
        private Dictionary<Point, int> GlowingRectangleShownDictionary = new Dictionary<Point, int>();

        #endregion Highlight Assistance Local Variables

        #region Project Assistant Local Variables

        private Timer CheckOpenProjectAssistantTimer = new Timer();

        #endregion Project Assistant Local Variables

        #region Timer Reminder

        private Timer UpdateTimerStatusTimer = new System.Windows.Forms.Timer();

        #endregion Timer Reminder

        #region Form Print Local Variables

        private Timer OpenPrintDialogTimer = new Timer();
        private Timer OpenPrintPreviewDialogTimer = new Timer();
        private Timer OpenPageSetupDialogTimer = new Timer();
        private Timer OpenQuickPrintTimer = new Timer();

        #endregion Form Print Local Variables

        #region Constructor

        /// <summary>
        /// Order matters here. DoubleBuffered is set before InitializeComponent builds the
        /// controls. The dock deserialization delegate is created before Form1_Shown loads the dock
        /// layout. The toaster host is assigned once the form exists. The highlight-assist count is
        /// read from the registry and converted with StringToLong.
        /// </summary>
        public Form1()
        {
            //Call this first so we don't get a loading delay flash effect
            this.DoubleBuffered = true;

            //Setup some form events
            m_deserializeDockContent = new DeserializeDockContent(GetDockContentFromPersistString);

            //Initialize the form components
            this.InitializeComponent();

            //Set the form as the toaster screen parent
            StToaster.HostForm = this;

            //Get the total number of Highlight Assistance Shown
            nTotalHighlighterShown = Globals.StringToLong(Globals.GetRegKey("FenmeNex\\Prefs", "Highlight assist shown"));
        }

        #endregion Constructor

        #region Form Load Event

        /// <summary>
        /// Runs after Form1_Load, once the window is first displayed. The numbered steps must stay
        /// in order: the login must be valid before the registry login is loaded, and licenses are
        /// checked before the dock layout is restored. Any exception in these steps skips all later
        /// ones, including closing the splash form, and is reported in a message box.
        /// </summary>
        private void Form1_Shown(object sender, System.EventArgs e)
        {
            // store our form instance so other objects may get access
            MainForm = this;

            // Each troubleshooting message marks which startup step was reached, which helps
            // locate where startup stopped.
            Program.CheckDisplayTroubleshootingMsg("Main window shown");
            try
            {
                //Init the Dock Panel Theme - it doesn't have a control
                dockPanel.Theme = new WeifenLuo.WinFormsUI.Docking.VS2015BlueTheme();
                // Windows floated out of the dock panel open at 900 by 700 pixels unless a size is
                // set elsewhere.
                dockPanel.DefaultFloatWindowSize = new System.Drawing.Size(900, 700);

                //0, Load the user credentials
                Program.CheckDisplayTroubleshootingMsg("Check user credentials");
                // This runs before IsUserLoginValid so that a user created in the login form
                // during this call is accepted by the check below.
                CheckOpenUserLoginForm();

                //If an existing user doesn't exist and one wasn't just
                //created then exit with a login error message
                if (!IsUserLoginValid())
                {
                    Program.CheckDisplayTroubleshootingMsg("App exiting for invalid ST User credentials");
                    // Environment.Exit ends the process immediately with code 0, so none of the
                    // later startup steps run and the splash form is not closed by this method.
                    System.Environment.Exit(0);
                    return;
                }

                //1 Load the user login info from the registry
                Program.CheckDisplayTroubleshootingMsg("Load User login info");
                // The registry login is loaded before UpdateLoginName so the displayed name
                // reflects the stored user.
                LoadUserLoginFromReg();
                UpdateLoginName();

                //2 If there are sufficient database licenses then load the app
                if (CheckSufficientLicenses())
                {
                    //3 Load Dock content from the TempDock.xml file
                    Program.CheckDisplayTroubleshootingMsg("Load DockLayout");
                    // Drawing is suspended while the dock layout is rebuilt so panes don't repaint
                    // one by one. Resume must always pair with Suspend, even when
                    // LoadDockContentFromFile throws.
                    DrawingControl.SuspendDrawing(this, false);
                    // When CheckSufficientLicenses returns false, this block is skipped entirely,
                    // so no saved dock layout is restored, but the skin and later steps still run.
                    try
                    {
                        LoadDockContentFromFile();
                    }
                    finally
                    {
                        DrawingControl.ResumeDrawing(this, false);
                    }
                }

                //4 Apply the form's current skin to the main ribbon
                Skins.ApplyStartupSkin(this, ribbon1, dockPanel);

                //5 Setup the new user options - if it's a new user
                SetupOptionsDefaults();

                //6 Start the startup teimer
                StartFormShownTimer();

                //7 Set user permissions
                cysafen.TaskSet.SetLoggedInUserCanEditTimeLogs(Program.GlobalVars);

                //Setup the app uptime value
                StartupTime = DateTime.Now;

                //Close the startup form
                Program.FormSplash.Close();
            }
            catch (Exception Excep)
            {
                // The message and stack trace are joined by a blank line. Startup does not retry,
                // and the window stays open in whatever state the failed step left it.
                System.Windows.Forms.MessageBox.Show(Excep.Message + "\r\n\r\n" + Excep.StackTrace);
            }
        }

        /// <summary>
        /// Load fires before Shown, so the saved size and location are applied before the window
        /// first appears.
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {
            //Restore the form's size and location
            Globals.LoadFormSizeAndLocationFromReg(this, sAppInstance, "", "", "");
        }

        #endregion Form Load Event

        #region WndProc

        /// <summary>
        /// Handles three specific message numbers itself and passes every other message to the base
        /// window procedure.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                // For message 33968, the result is set to 111 and the base handler is not called.
                case 33968:
                    m.Result = new System.IntPtr(111);
                    break;

                // For message 33969, the reply is this form's window handle.
                case 33969:
                    m.Result = this.Handle;
                    break;

                case 34168:
                    // WParam is converted to a 32-bit int before its bits are tested.
                    int val = m.WParam.ToInt32();
                    // The four tests together equal checking (val & 30) != 0. For example, WParam
                    // 6 has bit 2 set and gets result 112. WParam 1 or 32 sets none of these bits,
                    // so the result is left unchanged.
                    if ((val & 2) != 0 || 
                        (val & 4) != 0 || 
                        (val & 8) != 0 || 
                        (val & 16) != 0)
                    {
                        m.Result = new System.IntPtr(112);
                    }
                    // Message 34168 never reaches base.WndProc, whether or not any of the bits
                    // matched.
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        #endregion WndProc

        #region Custom Reports

        /// <summary>
        /// CustomReportsButton is passed by ref and created only when the first visible report
        /// appears, so the panel gets a "Custom reports" button only if there is something to put
        /// in it. The file-based method can then add to the same dropdown. Each report button
        /// stores its GUID in Tag and shares the ReportButton_Click handler.
        /// </summary>
        private void AddRecordBasedCustomReportsToRibbon(RibbonPanel Panel, ref RibbonButton CustomReportsButton)
        {
            cysafen.ReportSet Reports = new cysafen.ReportSet(Program.GlobalVars);
            // A query count of zero means there are no record-based reports, and the ribbon is
            // left untouched.
            if (Reports.QueryRecordBasedReports() == 0)
                return;

            // Results are read from the table named by sDbTable. A missing table or an empty row
            // set also ends the method without adding anything.
            DataTable ReportTable = Reports.Tables[Reports.sDbTable];
            if (ReportTable == null || ReportTable.Rows == null || ReportTable.Rows.Count == 0)
                return;

            foreach (DataRow Row in ReportTable.Rows)
            {
                string sGuid = Row["GUID"].ToString();
                string sTitle = Row["ReportTitle"].ToString();
                int nRptType = Globals.StringToLong(Row["RptType"]);
                bool bFolder = Globals.StringToBool(Row["Folder"]);
                bool bAdminOnly = Globals.StringToBool(Row["Admin"]);

                // A blank title falls back to the caption "Report" so the button is never empty.
                if (string.IsNullOrEmpty(sTitle))
                    sTitle = "Report";

                //Admin-only reports are only shown to admins
                if (bAdminOnly && !Program.GlobalVars.UserLogin.bAdmin)
                    continue;

                // The first report that passes the admin filter creates the parent button, so a
                // non-admin who sees only admin reports gets no parent button at all.
                if (CustomReportsButton == null)
                    CustomReportsButton = CreateReportPanelButton(Panel, "Custom reports", true);

                RibbonButton ReportButton = new RibbonButton(sTitle);
                // Record-based buttons carry a GUID in Tag, while file-based buttons carry a file
                // path, so ReportButton_Click receives one of those two forms.
                ReportButton.Tag = sGuid;
                ReportButton.Image = cysafen.Images.GetImageStatic(cysafen.Images.CUSTOMREPORT);
                ReportButton.LargeImage = ReportButton.Image;
                ReportButton.SmallImage = ReportButton.Image;
                ReportButton.Click += new System.EventHandler(ReportButton_Click);
                CustomReportsButton.DropDownItems.Add(ReportButton);
            }
        }

        /// <summary>
        /// Each row is either a folder or a single file. Existing folders are expanded through
        /// AddDirectoryReports. Existing files go under a "Reports on Disk" submenu that is created
        /// at most once per call. Paths that no longer exist on disk are skipped without notice.
        /// </summary>
        private void AddFileBasedCustomReportsToRibbon(RibbonPanel Panel, ref RibbonButton CustomReportsButton)
        {
            cysafen.ReportSet Reports = new cysafen.ReportSet(Program.GlobalVars);
            if (Reports.QueryFileBasedReports() == 0)
                return;

            DataTable ReportTable = Reports.Tables[Reports.sDbTable];
            if (ReportTable == null || ReportTable.Rows == null || ReportTable.Rows.Count == 0)
                return;

            RibbonButton DiskReportsButton = null;
            foreach (DataRow Row in ReportTable.Rows)
            {
                string sGuid = Row["GUID"].ToString();
                string sReportPath = Row["ReportPath"].ToString();
                int nRptType = Globals.StringToLong(Row["RptType"]);
                bool bFolder = Globals.StringToBool(Row["Folder"]);

                //Admin-only reports are only shown to admins
                if (Globals.StringToBool(Row["Admin"]) && !Program.GlobalVars.UserLogin.bAdmin)
                    continue;

                // Folder rows do not create the "Custom reports" button here. Whatever
                // AddDirectoryReports adds goes directly to the panel, with the flag passed as
                // true.
                if (bFolder)
                {
                    if (System.IO.Directory.Exists(sReportPath))
                        AddDirectoryReports(Panel, sReportPath, true);
                }
                else if (System.IO.File.Exists(sReportPath))
                {
                    // The parent button is created here only for file rows, because folder rows
                    // are routed to AddDirectoryReports instead.
                    if (CustomReportsButton == null)
                        CustomReportsButton = CreateReportPanelButton(Panel, "Custom reports", true);

                    // The submenu is created lazily, on the first existing file, so it never
                    // appears empty.
                    if (DiskReportsButton == null)
                    {
                        DiskReportsButton = new RibbonButton("Reports on Disk");
                        DiskReportsButton.Style = RibbonButtonStyle.DropDown;
                        DiskReportsButton.Image = cysafen.Images.GetImageStatic(cysafen.Images.HARD_DRIVE);
                        DiskReportsButton.LargeImage = DiskReportsButton.Image;
                        DiskReportsButton.SmallImage = DiskReportsButton.Image;
                        CustomReportsButton.DropDownItems.Add(DiskReportsButton);
                    }

                    // The caption is the file name without folder or extension. For example,
                    // Reports\Weekly.rpt shows as "Weekly", while Tag keeps the full path for the
                    // click handler.
                    RibbonButton ReportButton = new RibbonButton(System.IO.Path.GetFileNameWithoutExtension(sReportPath));
                    ReportButton.Tag = sReportPath;
                    ReportButton.Image = cysafen.Images.GetImageStatic(cysafen.Images.CUSTOMREPORT);
                    ReportButton.LargeImage = ReportButton.Image;
                    ReportButton.SmallImage = ReportButton.Image;
                    ReportButton.Click += new System.EventHandler(ReportButton_Click);
                    DiskReportsButton.DropDownItems.Add(ReportButton);
                }
            }
        }

        #endregion Custom Reports

        #region Scheduler Run Jobs

        /// <summary>
        /// Appends without checking for duplicates. A job added twice is checked twice on every
        /// tick.
        /// </summary>
        public void AddScheduledJob(ScheduledJob job)
        {
            ScheduledJobs.Add(job);
        }

        /// <summary>
        /// Any previous timer is stopped and replaced, so repeated calls leave only the newest
        /// timer ticking. Each call also appends the internal jobs again through
        /// AddInternalScheduledJobs.
        /// </summary>
        public void StartScheduledJobsTimer()
        {
            ScheduledJobsTimer.Stop();
            ScheduledJobsTimer = new Timer();
            // 60000 ms is one minute, so job due-checks happen once a minute at most.
            ScheduledJobsTimer.Interval = 60000;
            ScheduledJobsTimer.Tick += new System.EventHandler(ScheduledJobsTimer_Tick);
            ScheduledJobsTimer.Start();

            AddInternalScheduledJobs();
        }

        private void ScheduledJobsTimer_Tick(object sender, System.EventArgs e)
        {
            //Start only one job per tick
            foreach (ScheduledJob Job in ScheduledJobs)
            {
                // The return after the first start limits each tick to one job. If two jobs are
                // due in the same minute, the second is only considered again on the next tick, a
                // minute later.
                if (Job.ShouldRunNow())
                {
                    Job.Start();
                    return;
                }
            }
        }

        private void AddInternalScheduledJobs()
        {
            // Each internal job gets this form, a display name, the name of one of the RunTask
            // methods below, and its period.
            ScheduledJobs.Add(new ScheduledJob(this, "Kill Timers", "RunTaskKillTimers", SCHEDULE_PERIOD.MINUTE5));
            ScheduledJobs.Add(new ScheduledJob(this, "Restart Timers", "RunTaskRestartTimers", SCHEDULE_PERIOD.MINUTE5));
            ScheduledJobs.Add(new ScheduledJob(this, "Email Outbox", "RunTaskOutboxEmailNotifications", SCHEDULE_PERIOD.MINUTE2));
            ScheduledJobs.Add(new ScheduledJob(this, "Email Notifications", "RunTaskDailyEmailNotifications", SCHEDULE_PERIOD.HOUR));
            ScheduledJobs.Add(new ScheduledJob(this, "Scheduled Exports", "RunTaskScheduledExports", SCHEDULE_PERIOD.HOUR));
            ScheduledJobs.Add(new ScheduledJob(this, "Scheduled Imports", "RunTaskScheduledImports", SCHEDULE_PERIOD.HOUR));
            ScheduledJobs.Add(new ScheduledJob(this, "Scheduled Reports", "RunTaskScheduledReports", SCHEDULE_PERIOD.HOUR));
            ScheduledJobs.Add(new ScheduledJob(this, "Scheduled Scripts", "RunTaskScheduledScripts", SCHEDULE_PERIOD.MINUTE5));
            ScheduledJobs.Add(new ScheduledJob(this, "Time Off Accruals", "RunTaskTimeOffAccruals", SCHEDULE_PERIOD.DAY));
        }

        /// <summary>
        /// At most one outbox email is processed per run. QueryRecentOutboxItem returns a single
        /// GUID, and an empty value means there is nothing to send. The status and error from
        /// CheckSendEmail are not read here.
        /// </summary>
        public void RunTaskOutboxEmailNotifications()
        {
            cysafen.EmailOutboxSet Outbox = new cysafen.EmailOutboxSet(Program.GlobalVars);
            string sGuid = Outbox.QueryRecentOutboxItem();
            if (string.IsNullOrEmpty(sGuid))
                return;

            string sError = "";
            string sStatus = "";
            Outbox.CheckSendEmail(sGuid, out sStatus, out sError);
        }

        /// <summary>
        /// Runs eight notification checks in fixed order for the logged-in user. sError is
        /// overwritten by each call and not read afterwards, and no check is skipped because an
        /// earlier one failed.
        /// </summary>
        public void RunTaskDailyEmailNotifications()
        {
            cysafen.EmailNotifications Notifications = new cysafen.EmailNotifications(Program.GlobalVars);
            string sError = "";
            Notifications.CheckSendUnsubmittedTimesheetEmails(Program.GlobalVars.UserLogin, out sError);
            Notifications.CheckSendListOfUnsubmittedTimesheetsEmails(Program.GlobalVars.UserLogin, out sError);
            Notifications.CheckSendTimesheetWeeklyHoursEmails(Program.GlobalVars.UserLogin, out sError);
            Notifications.CheckSendUpcomingTaskEmails(Program.GlobalVars.UserLogin, out sError);
            Notifications.CheckSendTasksDueWithinDateRangeEmails(Program.GlobalVars.UserLogin, out sError);
            Notifications.CheckSendUpcomingProjectMilestonesEmails(Program.GlobalVars.UserLogin, out sError);
            Notifications.CheckSendProjectHoursExceededEmails(Program.GlobalVars.UserLogin, out sError);
            Notifications.CheckSendProjectCostExceededEmails(Program.GlobalVars.UserLogin, out sError);
        }

        /// <summary>
        /// Each export row is reloaded by GUID and run only when it is due and has not already run.
        /// Google Sheets destinations go through a service-account exporter, and every other
        /// destination uses RunExport. A failure in one row is written to debug output and the loop
        /// continues. Failures outside the loop are swallowed.
        /// </summary>
        public void RunTaskScheduledExports()
        {
            try
            {
                cysafen.ScheduledExportSet Exports = new cysafen.ScheduledExportSet(Program.GlobalVars);
                Exports.QueryAll();
                DataTable ExportTable = Exports.Tables[Exports.sDbTable];
                // No export table, or a table with no rows, means there is nothing scheduled.
                if (ExportTable == null || ExportTable.Rows.Count == 0)
                    return;

                foreach (DataRow Row in ExportTable.Rows)
                {
                    try
                    {
                    string sGuid = Row["GUID"].ToString();
                    // Reloading by GUID gives a full export object rather than the summary row
                    // from QueryAll. A null result skips the row.
                    cysafen.ScheduledExportSet Export = new cysafen.BaseDataSet(Program.GlobalVars).GetScheduledExportSet(sGuid, true);
                    // Both ShouldRunExport and !HasRunExport must hold, which keeps an export that
                    // is still due from running again within the same period.
                    if (Export != null && Export.ShouldRunExport() && !Export.HasRunExport())
                    {
                        string sResult = "";
                        string sPathname = "";
                        string sError = "";
                        if (Export.HasGoogleSheetsDestination())
                        {
                            StScheduler.GoogleSheetsServiceAccntExporter Exporter = new StScheduler.GoogleSheetsServiceAccntExporter(Program.GlobalVars);
                            Exporter.RunGoogleSheetsExport(Export, out sResult, out sError);
                        }
                        else
                        {
                            Export.RunExport(out sResult, out sPathname, out sError);
                        }
                        // Sleep(0) gives up the rest of the current time slice to other ready
                        // threads between exports.
                        System.Threading.Thread.Sleep(0);
                    }
                    }
                    catch (Exception Excep)
                    {
                        //One failed export doesn't stop the rest
                        Debug.WriteLine(Excep.Message);
                    }
                }
            }
            catch (Exception)
            {
                //Scheduled exports fail silently
            }
        }

        /// <summary>
        /// Mirrors RunTaskScheduledExports for imports. Rows are reloaded by GUID and run only when
        /// due and not yet run, with Google Sheets sources handled by a service-account importer.
        /// One failed import is logged to debug output without stopping the rest.
        /// </summary>
        public void RunTaskScheduledImports()
        {
            try
            {
                cysafen.ScheduledImportSet Imports = new cysafen.ScheduledImportSet(Program.GlobalVars);
                Imports.QueryAll();
                DataTable ImportTable = Imports.Tables[Imports.sDbTable];
                if (ImportTable == null || ImportTable.Rows.Count == 0)
                    return;

                foreach (DataRow Row in ImportTable.Rows)
                {
                    try
                    {
                    string sGuid = Row["GUID"].ToString();
                    cysafen.ScheduledImportSet Import = new cysafen.BaseDataSet(Program.GlobalVars).GetScheduledImportSet(sGuid, true);
                    // Import only runs when it is due and HasRunImport reports it has not yet run.
                    if (Import != null && Import.ShouldRunImport() && !Import.HasRunImport())
                    {
                        string sResult = "";
                        string sPathname = "";
                        string sError = "";
                        if (Import.HasGoogleSheetsSource())
                        {
                            StScheduler.GoogleSheetsServiceAccntImporter Importer = new StScheduler.GoogleSheetsServiceAccntImporter(Program.GlobalVars);
                            Importer.RunGoogleSheetsImport(Import, out sResult, out sError);
                        }
                        else
                        {
                            Import.RunImport(out sResult, out sPathname, out sError);
                        }
                        // Yields the rest of the time slice between imports, as the export loop
                        // does.
                        System.Threading.Thread.Sleep(0);
                    }
                    }
                    catch (Exception Excep)
                    {
                        //One failed import doesn't stop the rest
                        Debug.WriteLine(Excep.Message);
                    }
                }
            }
            catch (Exception)
            {
                //Scheduled imports fail silently
            }
        }

        /// <summary>
        /// Delegates all scheduling logic to RunScheduledScripts. Its result and error strings are
        /// discarded, and any exception is swallowed.
        /// </summary>
        public void RunTaskScheduledScripts()
        {
            try
            {
                string sResult = "";
                string sError = "";
                new cysafen.ScheduledScriptSet(Program.GlobalVars).RunScheduledScripts(out sResult, out sError);
            }
            catch (Exception)
            {
                //Scheduled scripts fail silently
            }
        }

        /// <summary>
        /// Delegates all scheduling logic to RunScheduledReports. Output strings are discarded, and
        /// exceptions are swallowed.
        /// </summary>
        public void RunTaskScheduledReports()
        {
            try
            {
                string sResult = "";
                string sError = "";
                new cysafen.ScheduledReportSet(Program.GlobalVars).RunScheduledReports(out sResult, out sError);
            }
            catch (Exception)
            {
                //Scheduled reports fail silently
            }
        }

        /// <summary>
        /// Unlike the export and import tasks, this has no try/catch, so an exception propagates to
        /// whatever invoked the job.
        /// </summary>
        public void RunTaskTimeOffAccruals()
        {
            string sError = "";
            new cysafen.TimeOffPolicySet(Program.GlobalVars).RunInThreadTimeOffAccruals(out sError);
        }

        /// <summary>
        /// The timer status ribbon button is refreshed only when CheckKillUserTimers returns true.
        /// </summary>
        public void RunTaskKillTimers()
        {
            string sError = "";
            List<string> UserGuids = new List<string>();
            if (new cysafen.UserSet(Program.GlobalVars).CheckKillUserTimers(out sError, out UserGuids))
                UpdateTimerStatusRibbonButtonOnTimer();
        }

        /// <summary>
        /// Same pattern as RunTaskKillTimers: the ribbon status refreshes only when
        /// CheckRestartUserTimers returns true.
        /// </summary>
        public void RunTaskRestartTimers()
        {
            string sError = "";
            List<string> UserGuids = new List<string>();
            if (new cysafen.UserSet(Program.GlobalVars).CheckRestartUserTimers(out sError, out UserGuids))
                UpdateTimerStatusRibbonButtonOnTimer();
        }

        #endregion Scheduler Run Jobs

        #region Subscription

        /// <summary>
        /// Wires the subscription worker's handlers and then starts a timer that fires once, 25
        /// seconds later.
        /// </summary>
        private void StartCheckSubscriptionLicensesTimer()
        {
            CheckSubscriptionBackgroundWorker.WorkerReportsProgress = true;
            CheckSubscriptionBackgroundWorker.WorkerSupportsCancellation = true;
            CheckSubscriptionBackgroundWorker.DoWork += new DoWorkEventHandler(CheckSubscriptionBackgroundWorker_DoWork);
            CheckSubscriptionBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(CheckSubscriptionBackgroundWorker_ProgressChanged);
            CheckSubscriptionBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CheckSubscriptionBackgroundWorker_RunWorkerCompleted);

            CheckSubscriptionLicensesTimer.Stop();
            CheckSubscriptionLicensesTimer = new Timer();
            CheckSubscriptionLicensesTimer.Interval = 25000;
            CheckSubscriptionLicensesTimer.Tick += new System.EventHandler(CheckSubscriptionLicensesTimer_Tick);
            CheckSubscriptionLicensesTimer.Start();
        }

        private void CheckSubscriptionLicensesTimer_Tick(object sender, System.EventArgs e)
        {
            // Stopping first makes this a one-shot check, so RunWorkerAsync is not called again
            // while the worker may still be busy.
            CheckSubscriptionLicensesTimer.Stop();
            CheckSubscriptionBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread, so it only sets fields that the completion handler reads on the
        /// UI thread. When no subscription code exists, it returns before calling the service, and
        /// bSufficientSubscriptionLicenses keeps its previous value.
        /// </summary>
        private void CheckSubscriptionBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bHasSubscriptionFileContents = false;
            int nLicenses = 0;
            sSubscriptionReason = "";

            cysafen.LicenseSet Licenses = new cysafen.LicenseSet(Program.GlobalVars);
            sMostRecentSubscriptionCodeWithDashes = Licenses.GetMostRecentSubscriptionCodeWithDashes();
            // The completion handler checks this flag first and stops when it is false.
            bHasSubscriptionCode = !string.IsNullOrEmpty(sMostRecentSubscriptionCodeWithDashes);
            if (!bHasSubscriptionCode)
                return;

            //Try up to three times to get the subscription contents
            bSufficientSubscriptionLicenses = Licenses.CheckSufficientSubscriptionLicensesFromSubscriptionService(ref bHasSubscriptionFileContents, ref sSubscriptionReason, ref nLicenses);
            // The service call is repeated only while no subscription contents came back, for
            // three calls at most. The values from the last call are the ones that stay.
            if (!bHasSubscriptionFileContents)
                bSufficientSubscriptionLicenses = Licenses.CheckSufficientSubscriptionLicensesFromSubscriptionService(ref bHasSubscriptionFileContents, ref sSubscriptionReason, ref nLicenses);
            if (!bHasSubscriptionFileContents)
                bSufficientSubscriptionLicenses = Licenses.CheckSufficientSubscriptionLicensesFromSubscriptionService(ref bHasSubscriptionFileContents, ref sSubscriptionReason, ref nLicenses);
        }

        private void CheckSubscriptionBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread after DoWork. The order of branches decides the outcome. If the
        /// local license check passes, nothing is shown. If the server was unreachable, the user is
        /// warned and the app keeps running. If verification failed at the server, the app exits.
        /// If licenses are short, the user is asked for a new code, and the app exits if the
        /// recheck still fails.
        /// </summary>
        private void CheckSubscriptionBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!bHasSubscriptionCode)
                return;

            //Refresh the licenses view if it's showing
            BaseDockContent LicensesContent = FindDockContentByDescription(cysafen.BaseDataSet.CONTENTTYPE.LICENSESGRID.ToString());
            // The licenses grid is rebuilt, after a 100 ms delay, only when it is the active
            // content.
            if (LicensesContent != null && LicensesContent == ActiveDockContent)
                ActiveDockContent.RebuildOnTimer(false, 100);

            string sError = "";
            cysafen.LicenseSet Licenses = new cysafen.LicenseSet(Program.GlobalVars);
            // The local license check takes priority. If it passes, the subscription service flags
            // and results below are ignored.
            if (Licenses.CheckSufficientLicenses(ref sError))
                return;

            // When the server was unreachable, the user gets a notification and two message boxes,
            // one carrying the connection error, but the app is not closed.
            if (!Program.GlobalVars.bSubscriptionConnectedToServer)
            {
                CheckPlayNotificationBeep();
                string sUrl = Licenses.GetSubscriptionDomainUrl();
                ShowNotification("Hmm, we can't seem to contact the FenmeNex subscription server: " + sUrl, "");
                MessageBox.Show("Hmm, we can't seem to contact the FenmeNex subscription server!\r\n\r\nTo troubleshoot, try opening " + sUrl + " in a browser.\r\n\r\nIf you still have trouble, contact Support.", "FenmeNex Subscription Error");
                MessageBox.Show("Subscription server error:\r\n\r\n" + Program.GlobalVars.sSubscriptionServerConnectionError);
                return;
            }

            // A verification failure reported by the server is handled more strictly than an
            // unreachable server: after the warning, the app exits.
            if (Program.GlobalVars.bSubscriptionVerifyFailedAtServer)
            {
                CheckPlayNotificationBeep();
                string sUrl = Licenses.GetSubscriptionDomainUrl();
                ShowNotification("Hmm, we can't seem to contact the FenmeNex subscription server: " + sUrl, "");
                MessageBox.Show("Hmm, we can't seem to contact the FenmeNex subscription server!\r\n\r\nTo troubleshoot, try opening " + sUrl + " in a browser.\r\n\r\nIf you still have trouble, contact Support.", "FenmeNex Subscription Error");
                Globals.ExitApp("FenmeNex will now close");
                return;
            }

            if (!bSufficientSubscriptionLicenses || !bHasSubscriptionFileContents)
            {
                CheckPlayNotificationBeep();
                // Only admins get the licenses grid opened for them. Other users still see the
                // notification and the prompt.
                if (Program.GlobalVars.UserLogin != null && Program.GlobalVars.UserLogin.bAdmin)
                    ShowUserLicensesGridView();

                // Line breaks become spaces so the notification fits on one line. For example,
                // "Need 5\r\nHave 3" becomes "Need 5  Have 3".
                string sReason = sSubscriptionReason.Replace("\r", " ");
                sReason = sReason.Replace("\n", " ");
                sReason = "You don't seem to have enough licenses: " + sReason;
                ShowNotification(sReason, "AddNewLicenseCode");
                MessageBox.Show(sSubscriptionReason, "Insufficient Licenses");

                // After a new code is entered, the local check runs again, and the app closes only
                // if licenses are still insufficient.
                AddNewLicenseCode();
                if (!Licenses.CheckSufficientLicenses(ref sError))
                {
                    MessageBox.Show(sError, "Insufficient Licenses");
                    Globals.ExitApp("FenmeNex will now close");
                }
            }
        }

        /// <summary>
        /// Wires the trial worker and runs the first check 45 seconds after this call. The tick
        /// handler then switches to a longer period.
        /// </summary>
        private void StartCheckTrialExpirationTimer()
        {
            CheckTrialExpirationBackgroundWorker.WorkerReportsProgress = true;
            CheckTrialExpirationBackgroundWorker.WorkerSupportsCancellation = true;
            CheckTrialExpirationBackgroundWorker.DoWork += new DoWorkEventHandler(CheckTrialExpirationBackgroundWorker_DoWork);
            CheckTrialExpirationBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(CheckTrialExpirationBackgroundWorker_ProgressChanged);
            CheckTrialExpirationBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CheckTrialExpirationBackgroundWorker_RunWorkerCompleted);

            CheckTrialExpirationTimer.Stop();
            CheckTrialExpirationTimer = new Timer();
            CheckTrialExpirationTimer.Interval = 45000;
            CheckTrialExpirationTimer.Tick += new System.EventHandler(CheckTrialExpirationTimer_Tick);
            CheckTrialExpirationTimer.Start();
        }

        private void CheckTrialExpirationTimer_Tick(object sender, System.EventArgs e)
        {
            //Check again every 6 hours
            CheckTrialExpirationTimer.Stop();
            // The one-shot 45-second timer is replaced by a repeating timer of 21600000 ms, which
            // is 6 × 60 × 60 × 1000, or six hours.
            CheckTrialExpirationTimer = new Timer();
            CheckTrialExpirationTimer.Interval = 21600000;
            CheckTrialExpirationTimer.Tick += new System.EventHandler(CheckTrialExpirationTimer_Tick);
            CheckTrialExpirationTimer.Start();

            CheckTrialExpirationBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread and only sets bTrialMode, bTrialExpired and TrialExpiration,
        /// which the completion handler reads.
        /// </summary>
        private void CheckTrialExpirationBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bTrialExpired = false;
            cysafen.LicenseSet Licenses = new cysafen.LicenseSet(Program.GlobalVars);
            bTrialMode = Licenses.GetTrialExpirationDate(ref bTrialExpired, ref TrialExpiration);
        }

        private void CheckTrialExpirationBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void CheckTrialExpirationBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A year before 1970 is treated as having no usable expiration date, so nothing is
            // shown.
            if (!bTrialMode || TrialExpiration.Year < 1970)
                return;

            //Only notify within 10 days of the trial expiring
            DateTime NotifyDate = DateTime.Now.AddDays(10);
            // Example: on the 1st, NotifyDate is the 11th. An expiration on the 20th returns here,
            // while one on the 5th, or one already past, goes on to notify.
            if (TrialExpiration > NotifyDate)
                return;

            CheckPlayNotificationBeep();
            string sMsg = "";
            if (bTrialExpired)
                sMsg = "Your trial expired on " + TrialExpiration.ToShortDateString() + ".";
            else
                sMsg = "Your trial expires on " + TrialExpiration.ToShortDateString() + ".";
            sMsg += "   Click here to start a subscription!";
            ShowNotification(sMsg, "ShowFenmeNexStoreWebpage");

            string sError = "";
            cysafen.LicenseSet Licenses = new cysafen.LicenseSet(Program.GlobalVars);
            // Sufficient licenses limit the response to the notification. Otherwise, only an
            // expired trial forces license entry, and an upcoming expiration shows just the
            // notification.
            if (Licenses.CheckSufficientLicenses(ref sError))
                return;

            if (bTrialExpired)
            {
                if (Program.GlobalVars.UserLogin != null && Program.GlobalVars.UserLogin.bAdmin)
                    ShowUserLicensesGridView();

                AddNewLicenseCode();
                sError = "";
                // sError is cleared before the recheck so the message box shows only the recheck's
                // error.
                if (!Licenses.CheckSufficientLicenses(ref sError))
                {
                    MessageBox.Show(sError, "Insufficient Licenses");
                    Globals.ExitApp("FenmeNex will now close");
                }
            }
        }

        #endregion Subscription

        #region Auto Update

        /// <summary>
        /// Also starts the one-minute notification timer, so a notification can appear a minute
        /// after startup. Update checks then repeat every 1800000 ms, which is 30 minutes.
        /// </summary>
        public void StartCheckForUpdatesTimer()
        {
            StartShowNewUpdateNotificationTimer();

            CheckUpdatesTimer.Stop();
            CheckUpdatesTimer = new Timer();
            CheckUpdatesTimer.Interval = 1800000;
            CheckUpdatesTimer.Tick += new System.EventHandler(CheckUpdatesTimer_Tick);
            CheckUpdatesTimer.Start();
        }

        public void StartShowNewUpdateNotificationTimer()
        {
            CheckShowNewUpdateNotificationTimer.Stop();
            CheckShowNewUpdateNotificationTimer = new Timer();
            // The notification fires one minute after each check starts, which leaves time for the
            // check to finish first.
            CheckShowNewUpdateNotificationTimer.Interval = 60000;
            CheckShowNewUpdateNotificationTimer.Tick += new System.EventHandler(CheckShowNewUpdateNotificationTimer_Tick);
            CheckShowNewUpdateNotificationTimer.Start();
        }

        private void CheckUpdatesTimer_Tick(object sender, System.EventArgs e)
        {
            // Each 30-minute tick starts a periodic check and restarts the one-minute notification
            // timer.
            CheckForUpdatesOnPeriodicSchedule();
        }

        private void CheckShowNewUpdateNotificationTimer_Tick(object sender, System.EventArgs e)
        {
            // Stopping makes the notification one-shot per check. Clearing bUserUpdateCheck
            // afterwards means later periodic checks don't show the reinstall prompts.
            CheckShowNewUpdateNotificationTimer.Stop();
            ShowNewUpdateNotification();
            bUserUpdateCheck = false;
        }

        public void CheckForUpdatesNow()
        {
            // Restarting the notification timer means the outcome of this check is reported one
            // minute later rather than immediately.
            AutoUpdater.CheckForUpdatesNow();
            StartShowNewUpdateNotificationTimer();
        }

        public void CheckForUpdatesOnPeriodicSchedule()
        {
            AutoUpdater.CheckForUpdatesOnPeriodicSchedule();
            StartShowNewUpdateNotificationTimer();
        }

        public bool NewUpdateIsAvailable()
        {
            return AutoUpdater.NewUpdateIsAvailable();
        }

        /// <summary>
        /// A newer version always produces an install notification. Without one, a notification
        /// appears only when bUserUpdateCheck is set. It offers a reinstall from the installer when
        /// the update file is valid and present, and otherwise points to the download webpage.
        /// </summary>
        public void ShowNewUpdateNotification()
        {
            if (NewUpdateIsAvailable())
            {
                string sMsg = "A new update is available to install!";
                sMsg += " (Version ";
                sMsg += AutoUpdater.sLatestUpdateVersion;
                sMsg += ")";
                ShowNotification(sMsg, "InstallNewUpdate");
                return;
            }

            if (bUserUpdateCheck)
            {
                if (AutoUpdater.bValidUpdateFile && AutoUpdater.bHasUpdateInstallerFile)
                {
                    string sMsg = "You may already have the latest but you can reinstall. Click here!";
                    sMsg += " (Version ";
                    sMsg += cysafen.Version.dVer.ToString();
                    sMsg += ")";
                    ShowNotification(sMsg, "InstallNewUpdate");
                }
                else
                {
                    string sMsg = "Click here to download and reinstall FenmeNex.";
                    ShowNotification(sMsg, "ShowFenmeNexDownloadWebpage");
                }
                // The flag is cleared so a reinstall prompt is shown once per user-initiated
                // check.
                bUserUpdateCheck = false;
            }
        }

        public void InstallNewUpdate()
        {
            CloseNotifications();

            //Warn about major version upgrades
            int nLatestMajorVersion = (int)AutoUpdater.dLatestUpdateVersion;
            int nCurrentMajorVersion = (int)cysafen.Version.dVer;
            // Casting to int drops the fractional part of each version. For example, 6.1 becomes 6
            // and 5.9 becomes 5, so 6 > 5 shows the warning, while 5.9 against 5.2 does not.
            if (nLatestMajorVersion > nCurrentMajorVersion)
            {
                MessageBox.Show("It looks like is a major upgrade. Make sure you have your license code ready before installing." + "\r\n\r\n" +
                    "New version: " + AutoUpdater.dLatestUpdateVersion.ToString() + "\r\n" +
                    "This version: " + cysafen.Version.dVer.ToString());
            }

            // All three conditions must hold: the download flag, a non-empty path and a file that
            // exists. Only then is the local installer started and the app closed, so the two
            // don't run side by side.
            if (AutoUpdater.bLocalInstallerDownloaded && 
                !string.IsNullOrEmpty(AutoUpdater.sLocalInstallerPathname) && 
                System.IO.File.Exists(AutoUpdater.sLocalInstallerPathname))
            {
                System.Diagnostics.Process.Start(AutoUpdater.sLocalInstallerPathname);
                CloseApplication();
                return;
            }

            // Without a usable local installer, the user is sent to the download webpage, and the
            // app keeps running.
            ShowFenmeNexDownloadWebpage();
        }

        #endregion Auto Update

    }
}
