/*
 * Hosts the main window's notification strip, its auto-refresh and data-change polling timers, and
 * the Reports ribbon panel. A notification form is docked as a child control above the dock panel,
 * and the dock panel is pushed down while it exists. Auto-refresh settings go from the registry
 * into fields, from the fields into the ribbon controls, and from there into a WinForms timer;
 * user edits on those controls travel back the same way and are saved. A separate 500 ms poll asks
 * the visible recordset document whether its record types changed and, if so, has it rebuild
 * itself. The Reports ribbon is rebuilt from report folders on disk and from custom-report
 * sources, one drop-down button per folder.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Media;
using System.Collections.Generic;
using Console = System.Console;
using Google.Apis.Services;
using Google.Apis.Drive.v3;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using WeifenLuo.WinFormsUI.Docking;
using WeifenLuo.WinFormsUI.ThemeVS2015;
using System.Reflection;
using Google.Apis.Sheets.v4;

namespace st
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Count of beeps played by CheckPlayNotificationBeep, which stops at two; no shown code
        /// resets it.
        /// </summary>
        private int nNotificationBeeps;
        /// <summary>
        /// True while SetupAutoRefreshControls writes the ribbon controls, so the auto-refresh
        /// handlers and the timer tick ignore the change events that write raises.
        /// </summary>
        private bool bSettingAutoRefresh;
        private bool bInViewDataTypeChange;
        private bool bHasSubscriptionCode;
        private bool bHasSubscriptionFileContents;
        private bool bTrialMode = false;
        private bool bTrialExpired = false;
        private DateTime TrialExpiration = DateTime.Now;
        public bool bUserUpdateCheck;
        public BaseDockContent ActiveDockContent;
        public BaseDockContent OldActiveDockContent;
        DeserializeDockContent m_deserializeDockContent;
        public int nAppInstances;
        public FormViewFilter FormViewFilter;
        public FormViewProperties FormViewProperties;
        public FormViewSettings FormViewSettings;
        public FormViewNotes FormViewNotes;
        public FormReportDesignTools FormReportDesignTools;
        public FormHomeView FormHomeView;
        public FormNotifications FormNotifications;
        private int nActiveDockContentFocusAttempts;
        public bool bInsufficientLicenses;

        //
        // Only allow a max number of closed tabs in recently closed list
        //
        const int MAX_CLOSED_DOCUMENT_TABS = 20;

        /// <summary>
        /// Reflection handles to non-public DockPanel Suite members: DockPane.Tabs and the Count,
        /// Item and Rectangle properties of its nested TabCollection and Tab types. They are
        /// resolved once when the type loads. If GetNestedType returns null for either nested name,
        /// the chained GetProperty call throws inside the static initializer.
        /// </summary>
        private static PropertyInfo s_TabsProperty = typeof(DockPane).GetProperty("Tabs", BindingFlags.NonPublic | BindingFlags.Instance);
        private static PropertyInfo s_TabCollectionCountProperty = typeof(DockPaneStripBase).GetNestedType("TabCollection", BindingFlags.NonPublic | BindingFlags.Instance).GetProperty("Count");
        private static PropertyInfo s_TabCollectionItemProperty = typeof(DockPaneStripBase).GetNestedType("TabCollection", BindingFlags.NonPublic | BindingFlags.Instance).GetProperty("Item");
        private static PropertyInfo s_TabRectangleProperty = typeof(DockPaneStripBase).GetNestedType("Tab", BindingFlags.NonPublic | BindingFlags.Instance).GetProperty("Rectangle");

        private DottedLineHighlighter DottedLineHighlighter;
        private Control GlowAroundCtrl;
        public int nHighlighterShown;
        public int nTotalHighlighterShown;

        private Button SaveButton;
        private ToolTip toolTip1;
        private DockPanel dockPanel;
        private StatusStrip statusStrip1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem databaseToolStripMenuItem;
        private ToolStripMenuItem loginToolStripMenuItem;
        private ToolStripMenuItem printToolStripMenuItem;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem timeToolStripMenuItem;
        private ToolStripMenuItem timesheetToolStripMenuItem;
        private ToolStripMenuItem timeLogsToolStripMenuItem;
        private ToolStripMenuItem timeLogCalendarToolStripMenuItem;
        private ToolStripMenuItem restoreDefaultViewsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem filterTreeToolStripMenuItem;
        private ToolStripMenuItem propertiesToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem notesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem homeToolStripMenuItem;
        private ToolStripMenuItem projectTaskVIewsToolStripMenuItem;
        private ToolStripMenuItem projectTaskListToolStripMenuItem;
        private ToolStripMenuItem projectTaskCalendarToolStripMenuItem;
        private ToolStripMenuItem expenseViewsToolStripMenuItem;
        private ToolStripMenuItem expenseListToolStripMenuItem;
        private ToolStripMenuItem expenseCalendarToolStripMenuItem;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem projectsToolStripMenuItem;
        private ToolStripMenuItem usersAndOrganizationToolStripMenuItem;
        private ToolStripMenuItem categoriesToolStripMenuItem;
        private ToolStripMenuItem workInProgressToolStripMenuItem;
        private ToolStripMenuItem employeeStatusToolStripMenuItem;
        private ToolStripMenuItem workInProgressViewsToolStripMenuItem;
        private ToolStripMenuItem employeesOnJobsToolStripMenuItem;
        private ToolStripMenuItem assemblyLinesToolStripMenuItem;
        private ToolStripMenuItem topJobsToolStripMenuItem;
        private ToolStripMenuItem inventoryToolStripMenuItem;
        private ToolStripMenuItem clientsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem resourceAllocationToolStripMenuItem;
        private ToolStripMenuItem timeLogChartToolStripMenuItem;
        private ToolStripMenuItem expenseChartToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem timeOffViewsToolStripMenuItem;
        private ToolStripMenuItem timeOffListToolStripMenuItem;
        private ToolStripMenuItem timeOffCalendarToolStripMenuItem;
        private ToolStripMenuItem timeOffChartToolStripMenuItem;
        private ToolStripMenuItem timerToolStripMenuItem;
        private ToolStripMenuItem startTimerWithBarcodesToolStripMenuItem;
        private RibbonButton ribbonButton1;
        private RibbonTab HomeRibbonTab;
        private RibbonTab InsertRibbonTab;
        private RibbonTab TimerRibbonTab;
        private RibbonTab ToolsRibbonTab;
        private RibbonTab ReportsRibbonTab;
        private RibbonTab ViewRibbonTab;
        private RibbonOrbMenuItem DatabaseRibbonOrbMenuItem;
        private RibbonOrbMenuItem LoginRibbonOrbMenuItem;
        private RibbonOrbMenuItem PrintRibbonOrbMenuItem;
        private RibbonOrbMenuItem RefreshRibbonOrbMenuItem;
        private RibbonSeparator ribbonSeparator1;
        private RibbonOrbMenuItem AboutRibbonOrbMenuItem;
        private RibbonOrbMenuItem ExitRibbonOrbMenuItem;
        private RibbonPanel ribbonPanel1;
        private RibbonButton View_HomeRibbonButton;
        private RibbonButton View_HomeAllViewsRibbonButton;
        private RibbonSeparator ribbonSeparator2;
        private RibbonButton View_HomeDefaultsRibbonButton;
        private RibbonPanel ribbonPanel2;
        private RibbonButton PropertiesRibbonButton;
        private RibbonButton FilterRibbonButton;
        private RibbonButton SettingsRibbonButton;
        private RibbonButton NotesRibbonButton;
        private RibbonButton ChatWithAiRibbonButton;
        private RibbonButton AiDataChatRibbonButton;
        private RibbonButton View_SkinsRibbonButton;
        private RibbonSeparator ribbonSeparator21;
        private RibbonPanel ribbonPanel3;
        private RibbonButton Home_HomeRibbonButton;
        private RibbonButton Home_HomeAllViewsRibbonButton;
        private RibbonPanel ribbonPanel4;
        private RibbonButton StartTimerRibbonButton;
        private RibbonButton StartTimerBarcodesRibbonButton;
        private RibbonPanel ribbonPanel5;
        private RibbonButton StopTimerRibbonButton;
        private RibbonPanel ribbonPanel6;
        private RibbonButton NewTimeLogRibbonButton;
        private RibbonPanel ribbonPanel7;
        private RibbonButton Tools_ProjectAssistantRibbonButton;
        private RibbonSeparator ribbonSeparator3;
        private RibbonButton ProjectsRibbonButton;
        private RibbonButton ClientsRibbonButton;
        private RibbonButton UsersRibbonButton;
        private RibbonButton CategoriesRibbonButton;
        protected SkinAwareRibbon ribbon1;
        private RibbonPanel InsertItemsRibbonPanel;
        private RibbonButton InsertTimeLogRibbonButton;
        private RibbonButton InsertProjectTaskRibbonButton;
        private RibbonButton InsertExpenseRibbonButton;
        private RibbonSeparator ribbonSeparator4;
        private RibbonButton InsertTimeOffRibbonButton;
        private RibbonButton InsertInvoiceRibbonButton;
        private RibbonButton InsertExpenseTemplateRibbonButton;
        private RibbonPanel ribbonPanel9;
        private RibbonButton SearchRibbonButton;
        private RibbonPanel ribbonPanel10;
        private RibbonButton StWebsiteRibbonButton;
        private RibbonButton YouTubeRibbonButton;
        private RibbonButton SupportRibbonButton;
        private RibbonPanel ReportsRibbonPanel;
        private RibbonPanel ReportsAdminRibbonPanel;
        private RibbonButton OpenReportRibbonButton;
        private RibbonButton CustomReportsRibbonButton;
        private RibbonButton ScheduledReportsRibbonButton;
        private RibbonButton HomeRefreshRibbonButton;
        private RibbonButton InsertProjectAssistantRibbonButton;
        private RibbonSeparator ribbonSeparator5;
        private RibbonOrbMenuItem ExportRibbonOrbMenuItem;
        private RibbonOrbMenuItem ImportRibbonOrbMenuItem;
        private RibbonSeparator ribbonSeparator6;
        private RibbonDescriptionMenuItem PrintRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem PrintPreviewRibbonDescriptionMenuItem;
        private RibbonSeparator ribbonSeparator7;
        private RibbonCheckBox RefreshRibbonCheckBox;
        private RibbonUpDown RefreshRibbonUpDown;
        private RibbonDescriptionMenuItem RefreshRibbonDescriptionMenuItem;
        private RibbonSeparator ribbonSeparator9;
        private RibbonSeparator ribbonSeparator10;
        private RibbonDescriptionMenuItem ImportProjectTasksRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ImportTimeLogsRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ImportExpensesRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ImportUsersRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ImportClientsRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ImportProjectsRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ImportInventoryRibbonDescriptionMenuItem;
        private RibbonSeparator ribbonSeparator11;
        private RibbonDescriptionMenuItem ExportExcelRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ExportCsvRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ExportWordRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ExportHtmlRibbonDescriptionMenuItem;
        private RibbonLabel ribbonLabel1;
        private RibbonOrbMenuItem ProjectAssistantRibbonOrbMenuItem;
        private RibbonSeparator ribbonSeparator8;
        private RibbonDescriptionMenuItem AboutWebsiteRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem AboutVideosRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem AboutSupportRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem AboutBuyNowRibbonDescriptionMenuItem;
        private RibbonSeparator ribbonSeparator12;
        private RibbonDescriptionMenuItem AboutVersionRibbonDescriptionMenuItem;
        private RibbonLabel ribbonLabel2;
        private RibbonPanel LoginItemsRibbonPanel;
        private RibbonButton LoginUserRibbonButton;
        private RibbonDescriptionMenuItem PageSetupRibbonDescriptionMenuItem;
        private RibbonSeparator ribbonSeparator13;
        private RibbonButton LoginPasswordRibbonButton;
        private RibbonPanel IntegrationItemsRibbonPanel;
        private RibbonButton MsProjectRibbonButton;
        private RibbonButton QuickBooksRibbonButton;
        private RibbonButton GoogleAccountRibbonButton;
        private RibbonButton ScriptsRibbonButton;
        private RibbonSeparator ribbonSeparator14;
        private RibbonButton ApproveTimeRibbonButton;
        private RibbonOrbMenuItem OptionsRibbonOrbMenuItem;
        private RibbonSeparator ribbonSeparator15;
        private RibbonCheckBox LoginAtStartupRibbonCheckBox;
        private RibbonCheckBox EditGridNameRibbonCheckBox;
        private RibbonCheckBox ShowToasterMessagesRibbonCheckBox;
        private RibbonSeparator ribbonSeparator17;
        private RibbonTextBox DefaultMileageRibbonTextBox;
        private RibbonLabel ribbonLabel3;
        private RibbonLabel ribbonLabel4;
        private RibbonLabel MileageRateRibbonLabel;
        private RibbonLabel ribbonLabel6;
        private RibbonSeparator ribbonSeparator16;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private RibbonLabel ribbonLabel7;
        private RibbonSeparator ribbonSeparator18;
        private RibbonLabel ribbonLabel8;
        private RibbonDescriptionMenuItem EmailSetupRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem AboutUpdatesRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ExportTxtRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ExportIIfRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ExportProjectXmlRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ExportGoogleSheetsRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ImportProjectXmlRibbonDescriptionMenuItem;
        private RibbonDescriptionMenuItem ImportGoogleSheetsRibbonDescriptionMenuItem;
        private RibbonPanel ribbonPanel8;
        private RibbonButton TimerStatusRibbonButton;
        private RibbonComboBox HoursFmtRibbonComboBox;
        private RibbonLabel HoursFmtRibbonLabel;
        private RibbonSeparator ribbonSeparator19;
        private RibbonDescriptionMenuItem ExportScheduledDescriptionMenuItem;
        private RibbonSeparator ribbonSeparator20;
        private RibbonDescriptionMenuItem ImportScheduledDescriptionMenuItem;
        private ToolStripStatusLabel toolStripStatusLabelEmpty;
        private ToolStripStatusLabel toolStripStatusLabelSelectedTotal;
        private RibbonPanel ribbonPanel14;
        private RibbonButton ScheduledImportsRibbonButton;
        private RibbonButton ScheduledExportsRibbonButton;
        private RibbonButton ScheduledReportsRibbonButton2;
        private RibbonButton ScheduledScriptsRibbonButton;
        private RibbonButton AiRibbonButton;


        /// <summary>
        /// 
        /// Notifications
        /// 
        /// </summary>

        public void ShowNotification(string sMessage, string sClickFunction = "")
        {
            // First call only: the notification form is made a non-top-level child so it can be
            // added to this form's Controls. It is placed at the dock panel's current top, spans
            // the form width, and is anchored left and right so it stretches with the window.
            if (this.FormNotifications==null){
                this.FormNotifications = new FormNotifications(this);
                this.FormNotifications.TopLevel = false;
                this.FormNotifications.Bounds=new Rectangle(0, this.dockPanel.Top, this.Width, this.FormNotifications.Height);
                this.FormNotifications.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
                this.Controls.Add(this.FormNotifications);
                this.FormNotifications.Show();
                this.FormNotifications.BringToFront();
                // Shifts the dock panel down by the strip height so the two do not overlap;
                // CloseNotifications subtracts the same height, so every creation here must be
                // paired with that close.
                this.dockPanel.Top += this.FormNotifications.Height;
            }
            // Later calls reuse the existing strip and only replace the message and the click
            // function name, which defaults to empty.
            this.FormNotifications.MessageLabel.Text = sMessage;
            this.FormNotifications.sClickFunction = sClickFunction;
            ShowGlowingRectangleOnTimer(this.FormNotifications.MessageLabel);
        }
        public void CloseNotifications()
        {
            if (this.FormNotifications != null)
            {
                // Restores the dock panel offset, then nulls the field so the next
                // ShowNotification builds a fresh strip and applies the offset again.
                this.dockPanel.Top -= this.FormNotifications.Height;
                this.FormNotifications.Close();
                this.Controls.Remove(this.FormNotifications);
                this.FormNotifications = null;
            }
        }

        public void CheckPlayNotificationBeep()
        {
            // At most two beeps for the lifetime of the counter; the third and later calls return
            // without sound.
            if (this.nNotificationBeeps >= 2) return; // only do two...
            this.nNotificationBeeps += 1;
            SystemSounds.Asterisk.Play();
        }

        const String DEFAULT_SKIN_ID = "st-default";
        private SkinPickerForm openSkinPicker;



        FormAiChat ActiveFormAiChat = null;

        public bool bSettingOptions;


        string ActiveDockLayoutGuid;



        /// <summary>
        /// 
        /// Auto Refresh
        /// 
        /// </summary>

        private void SetupAutoRefreshTimer()
        {
            // Any running timer is stopped first, so a settings change never leaves the old
            // interval ticking. No new timer is created when auto-refresh is off or the seconds
            // are zero or negative. Example: 90 seconds gives an Interval of 90000 ms.
            if (AutoRefreshTimer!=null) AutoRefreshTimer.Stop();
            if (!bAutoRefresh) return;
            if (nAutoRefreshSecs <= 0) return;
            AutoRefreshTimer = new System.Windows.Forms.Timer();
            AutoRefreshTimer.Interval = nAutoRefreshSecs * 1000;
            AutoRefreshTimer.Tick += new EventHandler(AutoRefreshTimer_Tick);
            AutoRefreshTimer.Start();
        }
        private void AutoRefreshTimer_Tick(Object sender, EventArgs e)
        {
            // Rechecks the flag at tick time and skips ticks raised while the controls are being
            // set. The actual rebuild is handed to RebuildOnTimer instead of running inside the
            // tick.
            if (!bAutoRefresh) return;

            if (this.bSettingAutoRefresh) return;

            RebuildOnTimer(false, 250);
        }
        private void LoadAutoRefresh()
        {
            // Values are stored per application instance. Both values are read only when the
            // AutoRefresh value is present; otherwise the fields keep their current values. In
            // either case the ribbon controls are synced afterwards.
            string sRefresh = Globals.GetRegKey("FenmeNex\\Refresh\\" + sAppInstance, "AutoRefresh");
            if (!String.IsNullOrEmpty(sRefresh))
            {
                bAutoRefresh = Globals.StringToBool(sRefresh);
                nAutoRefreshSecs = Globals.StringToLong(Globals.GetRegKey("FenmeNex\\Refresh\\" + sAppInstance, "Refresh seconds"));
            }
            SetupAutoRefreshControls();
        }
        private void SaveAutoRefresh()
        {
            // Writes the flag as "1" or "0" and the seconds under the same per-instance key that
            // LoadAutoRefresh reads.
            Globals.SetRegKey("FenmeNex\\Refresh\\" + sAppInstance, "AutoRefresh", bAutoRefresh ? "1" : "0");
            Globals.SetRegKey("FenmeNex\\Refresh\\" + sAppInstance, "Refresh seconds", nAutoRefreshSecs);
        }
        private void SetupAutoRefreshControls()
        {
            // Setting Checked and TextBoxText can raise the controls' change events, so the guard
            // is raised first and lowered only after both writes.
            this.bSettingAutoRefresh = true;
            string sRefresh = "";
            // Display format: under 60 seconds shows whole seconds, otherwise minutes to one
            // decimal. Examples: 45 shows "45 secs", 90 shows "1.5 mins" and 600 shows "10.0
            // mins". AutoRefreshUpDown and AutoRefreshTextToSecs parse this text back.
            if (nAutoRefreshSecs < 60)
            {
                sRefresh = nAutoRefreshSecs.ToString() + " secs";
            }
            else
            {
                sRefresh = (nAutoRefreshSecs / 60.0).ToString("F1") + " mins";
            }
            RefreshRibbonCheckBox.Checked = bAutoRefresh;
            RefreshRibbonUpDown.TextBoxText = sRefresh;            
            this.bSettingAutoRefresh = false;

        }
        /// <summary>
        /// Ignored during programmatic control updates; otherwise the new state is saved before the
        /// timer is rebuilt, so the registry and the timer agree.
        /// </summary>
        private void EnableAutoRefresh(bool bEnable)
        {
            if (this.bSettingAutoRefresh) return;
            this.bAutoRefresh = bEnable;
            SaveAutoRefresh();
            SetupAutoRefreshTimer();
        }

        private void AutoRefreshUpDown(bool bUp)
        {
            if (this.bSettingAutoRefresh) return;

            // Works from the text currently shown. Any text containing "min" is read as minutes
            // and stepped by 30 seconds; anything else is read as seconds and stepped by 10.
            // Example: "1.5 mins" up gives 90 + 30 = 120, shown as "2.0 mins"; "50 secs" up gives
            // 60, shown as "1.0 mins".
            string sRefresh = RefreshRibbonUpDown.TextBoxText;

            double dRefresh = Globals.StringToDouble(sRefresh);

            double dSecs = dRefresh;
            if (sRefresh.ToLower().IndexOf("min") >= 0)
            {
                dSecs = dRefresh * 60;
                dSecs += (bUp ? 30 : -30);
            }
            else
            {
                dSecs += (bUp ? 10 : -10);
            }
            // The cast truncates any fraction, and the result is held to at least 10 seconds.
            // Example: "10 secs" down gives 0, which is raised to 10.
            this.nAutoRefreshSecs = (int)dSecs;
            this.nAutoRefreshSecs = Math.Max(this.nAutoRefreshSecs, 10);

            // Rewrites the control text in the normalized format before saving and restarting the
            // timer.
            this.SetupAutoRefreshControls();

            SaveAutoRefresh();
            SetupAutoRefreshTimer();
        }

        /// <summary>
        /// Same parsing as AutoRefreshUpDown without the step: "2 mins" gives 120 and "5" gives the
        /// 10-second floor.
        /// </summary>
        private int AutoRefreshTextToSecs(string sRefreshText)
        {
            double dRefresh = Globals.StringToDouble(sRefreshText);

            double dSecs = dRefresh;
            if (sRefreshText.ToLower().IndexOf("min") >= 0)
            {
                dSecs = dRefresh * 60;
            }

            return Math.Max((int)dSecs, 10);

        }

        /// <summary>
        /// Used for typed text. Unlike AutoRefreshUpDown it does not call SetupAutoRefreshControls,
        /// so the text stays as entered while the parsed, clamped seconds are saved and applied.
        /// </summary>
        private void SetRefreshFromText(string sText)
        {
            if (this.bSettingAutoRefresh) return;

            this.nAutoRefreshSecs = this.AutoRefreshTextToSecs(sText);
              
            SaveAutoRefresh();
            SetupAutoRefreshTimer();
        }

        /// <summary>
        /// Replaces the current change-check timer with a fresh one that polls every 500 ms.
        /// </summary>
        private void SetupViewDataTypeChangedTimer()
        {
            ViewDataTypeChangedTimer.Stop();
            ViewDataTypeChangedTimer = new System.Windows.Forms.Timer();
            ViewDataTypeChangedTimer.Interval = 500;
            ViewDataTypeChangedTimer.Tick += new EventHandler(ViewDataTypeChangedTimer_Tick);
            ViewDataTypeChangedTimer.Start();
        }

        private void ViewDataTypeChangedTimer_Tick(Object sender, EventArgs e)
        {
            // Re-entrancy guard against overlapping ticks; every exit path below clears it.
            if (this.bInViewDataTypeChange) return;
            bInViewDataTypeChange = true;

            BaseDockContent cActive = null;

            // The first visible document in DocumentsToArray order is treated as the active one;
            // when none is visible the tick does nothing.
            foreach (IDockContent iD in this.dockPanel.DocumentsToArray())
            {
                BaseDockContent cD = iD as BaseDockContent;
                if (cD != null)
                {
                    if (cD.Visible)
                    {
                        cActive = cD;
                        break;
                    }
                }
            }
            if (cActive == null)
            {
                bInViewDataTypeChange = false;
                return;
            }

            // Only recordset documents with a non-empty InterestedTypes list are checked; any
            // other content type only clears the guard.
            FormRecordsetDockContent f = cActive as FormRecordsetDockContent;
            if (f != null)
            {
                if (f.Recordset == null) { bInViewDataTypeChange = false; return; }
                if (f.Recordset.InterestedTypes == null) { bInViewDataTypeChange = false; return; }
                if (f.Recordset.InterestedTypes.Count == 0) { bInViewDataTypeChange = false; return; }

                List<Type> TableTypes = f.Recordset.InterestedTypes;

                // Asks whether any interested record type changed since the last check. The
                // timestamp is moved forward whether or not changes were found, so the next tick
                // sees only newer changes.
                bool bDataChanged = f.Recordset.HasRecordTypeChangesSince(TableTypes, LastViewDataTypeChangeCheck);

                this.LastViewDataTypeChangeCheck = DateTime.Now;

                if (bDataChanged)
                {
                    // The document schedules its own rebuild; the poll does not rebuild it
                    // directly.
                    f.RebuildOnTimer(false, 100);
                }
                bInViewDataTypeChange = false;
                return;
            }

            bInViewDataTypeChange = false;
            return;
        }


        #region Reports Ribbon

        /// <summary>
        /// Clears the panel and rebuilds it. Folder-based reports are added only for a logged-in
        /// user with the UR_VIEW_RPT right, in this order: public documents, user documents, then
        /// the executable's reports folder. The custom-report adders run whether or not that right
        /// is held.
        /// </summary>
        public void FillReportsRibbon()
        {
            ReportsRibbonPanel.Items.Clear();

            if ((Program.GlobalVars.UserLogin != null) && (Program.GlobalVars.UserLogin.HasRight(cysafen.UserSet.UR_VIEW_RPT)))
            {
                AddReportDirectories(ReportsRibbonPanel, cysafen.Globals.GetPublicDocumentsReportsDirectory(), false);
                AddReportDirectories(ReportsRibbonPanel, cysafen.Globals.GetUserDocumentsReportsDirectory(), false);
                AddReportDirectories(ReportsRibbonPanel, cysafen.Globals.GetExeReportsDirectory(), false);
            }
            // Both custom-report adders receive the same button reference, starting as null.
            RibbonButton xButton = null;
                AddRecordBasedCustomReportsToRibbon(ReportsRibbonPanel, ref xButton);
                AddFileBasedCustomReportsToRibbon(ReportsRibbonPanel, ref xButton);
        }


        /// <summary>
        /// A missing root is skipped quietly. Each immediate subdirectory becomes one panel button;
        /// deeper folders are reached only through AddDirectoryReports.
        /// </summary>
        private void AddReportDirectories(RibbonPanel Panel, string sPathname, bool bCustom)
        {
            if (!Directory.Exists(sPathname)) return;

            string[] sd = Directory.GetDirectories(sPathname);
            foreach (string sdx in sd)
            {
                AddDirectoryReports(Panel, sdx, bCustom);
            }
        }

        private void AddDirectoryReports(RibbonPanel Panel, string sPathname, bool bCustom)
        {
            DirectoryInfo di = new DirectoryInfo(sPathname);
            string sName = di.Name;

            // Folders named "subreports" and "project status" get no button; the comparison is
            // case-insensitive through ToLower.
            if (sName.ToLower() == "subreports") return;
            if (sName.ToLower() == "project status") return;

            // The folder button is added before its files are listed, so a folder with no .rpx
            // files still shows an empty drop-down.
            RibbonButton item = CreateReportPanelButton(Panel, sName, bCustom);

            AddReportFiles(item, sPathname, bCustom);
        }

        private void AddReportFiles(RibbonButton Button, string sPathname, bool bCustom)
        {

            // Only .rpx files directly in the folder are listed. Each button is labelled with the
            // file name minus its extension, and the full path goes in Tag for ReportButton_Click;
            // for example "Weekly Summary.rpx" shows as "Weekly Summary".
            string[] sfs = System.IO.Directory.GetFiles(sPathname, "*.rpx", System.IO.SearchOption.TopDirectoryOnly);
            foreach (string sf in sfs)
            {
                RibbonButton btn = new RibbonButton(Path.GetFileNameWithoutExtension(sf));
                btn.Tag = sf;
                // One image, custom-report or stock, is assigned to all three image slots so the
                // button looks the same at any ribbon size.
                btn.Image = cysafen.Images.GetImageStatic(bCustom ? cysafen.Images.CUSTOMREPORT : cysafen.Images.REPORT);
                btn.LargeImage = btn.Image;
                btn.SmallImage = btn.Image;
                btn.Click += new EventHandler(this.ReportButton_Click);

                Button.DropDownItems.Add(btn);
            }
        }

        /// <summary>
        /// Builds a drop-down style button, so clicking it opens its list of report files instead
        /// of running an action. The folder icon differs for custom sources, and the button is
        /// added to the panel before it is returned.
        /// </summary>
        private RibbonButton CreateReportPanelButton(RibbonPanel Panel, string sName, bool bCustom)
        {
            RibbonButton button = new RibbonButton(sName);

            button.Image = cysafen.Images.GetImageStatic(bCustom ? cysafen.Images.FOLDER_NETWORK : cysafen.Images.FOLDER_CLOSED);
            button.LargeImage = button.Image;
            button.SmallImage = button.Image;
            button.Style = RibbonButtonStyle.DropDown;

            Panel.Items.Add(button);

            return button;
        }
        #endregion
    }
}
