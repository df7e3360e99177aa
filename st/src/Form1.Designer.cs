#pragma warning disable 1591

namespace st
{
	partial class Form1
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.SaveButton = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.dockPanel = new WeifenLuo.WinFormsUI.Docking.DockPanel();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelEmpty = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelSelectedTotal = new System.Windows.Forms.ToolStripStatusLabel();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.databaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.loginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.restoreDefaultViewsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.homeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.timeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timesheetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timeLogsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timeLogCalendarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timeLogChartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.projectTaskVIewsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.projectTaskListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.projectTaskCalendarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.expenseViewsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.expenseListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.expenseCalendarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.expenseChartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timeOffViewsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timeOffListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timeOffCalendarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timeOffChartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.workInProgressViewsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.workInProgressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.employeeStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.employeesOnJobsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.assemblyLinesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.topJobsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.filterTreeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.notesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.startTimerWithBarcodesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.usersAndOrganizationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.projectsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clientsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.categoriesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.inventoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.resourceAllocationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ribbon1 = new SkinAwareRibbon();
			this.DatabaseRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.LoginRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.PrintRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.ribbonSeparator6 = new System.Windows.Forms.RibbonSeparator();
			this.PageSetupRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.PrintPreviewRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ribbonSeparator13 = new System.Windows.Forms.RibbonSeparator();
			this.PrintRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.RefreshRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.ribbonSeparator7 = new System.Windows.Forms.RibbonSeparator();
			this.ribbonLabel2 = new System.Windows.Forms.RibbonLabel();
			this.RefreshRibbonCheckBox = new System.Windows.Forms.RibbonCheckBox();
			this.RefreshRibbonUpDown = new System.Windows.Forms.RibbonUpDown();
			this.ribbonLabel1 = new System.Windows.Forms.RibbonLabel();
			this.RefreshRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ProjectAssistantRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.ribbonSeparator9 = new System.Windows.Forms.RibbonSeparator();
			this.ImportRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.ribbonSeparator10 = new System.Windows.Forms.RibbonSeparator();
			this.ImportProjectTasksRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ImportTimeLogsRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ImportExpensesRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ImportUsersRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ImportClientsRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ImportProjectsRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ImportInventoryRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ImportProjectXmlRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ImportGoogleSheetsRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ribbonSeparator20 = new System.Windows.Forms.RibbonSeparator();
			this.ImportScheduledDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ExportRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.ribbonSeparator11 = new System.Windows.Forms.RibbonSeparator();
			this.ExportExcelRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ExportCsvRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ExportWordRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ExportTxtRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ExportHtmlRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ExportIIfRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ExportProjectXmlRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ExportGoogleSheetsRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ribbonSeparator19 = new System.Windows.Forms.RibbonSeparator();
			this.ExportScheduledDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ribbonSeparator1 = new System.Windows.Forms.RibbonSeparator();
			this.OptionsRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.ribbonSeparator15 = new System.Windows.Forms.RibbonSeparator();
			this.ribbonLabel3 = new System.Windows.Forms.RibbonLabel();
			this.EditGridNameRibbonCheckBox = new System.Windows.Forms.RibbonCheckBox();
			this.LoginAtStartupRibbonCheckBox = new System.Windows.Forms.RibbonCheckBox();
			this.ShowToasterMessagesRibbonCheckBox = new System.Windows.Forms.RibbonCheckBox();
			this.ribbonLabel6 = new System.Windows.Forms.RibbonLabel();
			this.ribbonSeparator17 = new System.Windows.Forms.RibbonSeparator();
			this.ribbonLabel4 = new System.Windows.Forms.RibbonLabel();
			this.HoursFmtRibbonLabel = new System.Windows.Forms.RibbonLabel();
			this.HoursFmtRibbonComboBox = new System.Windows.Forms.RibbonComboBox();
			this.MileageRateRibbonLabel = new System.Windows.Forms.RibbonLabel();
			this.DefaultMileageRibbonTextBox = new System.Windows.Forms.RibbonTextBox();
			this.ribbonLabel7 = new System.Windows.Forms.RibbonLabel();
			this.ribbonSeparator18 = new System.Windows.Forms.RibbonSeparator();
			this.ribbonLabel8 = new System.Windows.Forms.RibbonLabel();
			this.EmailSetupRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.AboutRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.ribbonSeparator8 = new System.Windows.Forms.RibbonSeparator();
			this.AboutWebsiteRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.AboutVideosRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.AboutSupportRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.AboutBuyNowRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.AboutUpdatesRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ribbonSeparator12 = new System.Windows.Forms.RibbonSeparator();
			this.AboutVersionRibbonDescriptionMenuItem = new System.Windows.Forms.RibbonDescriptionMenuItem();
			this.ribbonSeparator16 = new System.Windows.Forms.RibbonSeparator();
			this.ExitRibbonOrbMenuItem = new System.Windows.Forms.RibbonOrbMenuItem();
			this.ribbonButton1 = new System.Windows.Forms.RibbonButton();
			this.HomeRibbonTab = new System.Windows.Forms.RibbonTab();
			this.ribbonPanel3 = new System.Windows.Forms.RibbonPanel();
			this.Home_HomeRibbonButton = new System.Windows.Forms.RibbonButton();
			this.Home_HomeAllViewsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.HomeRefreshRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonPanel9 = new System.Windows.Forms.RibbonPanel();
			this.SearchRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonPanel10 = new System.Windows.Forms.RibbonPanel();
			this.StWebsiteRibbonButton = new System.Windows.Forms.RibbonButton();
			this.YouTubeRibbonButton = new System.Windows.Forms.RibbonButton();
			this.SupportRibbonButton = new System.Windows.Forms.RibbonButton();
			this.LoginItemsRibbonPanel = new System.Windows.Forms.RibbonPanel();
			this.LoginUserRibbonButton = new System.Windows.Forms.RibbonButton();
			this.LoginPasswordRibbonButton = new System.Windows.Forms.RibbonButton();
			this.InsertRibbonTab = new System.Windows.Forms.RibbonTab();
			this.InsertItemsRibbonPanel = new System.Windows.Forms.RibbonPanel();
			this.InsertProjectAssistantRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonSeparator5 = new System.Windows.Forms.RibbonSeparator();
			this.InsertTimeLogRibbonButton = new System.Windows.Forms.RibbonButton();
			this.InsertProjectTaskRibbonButton = new System.Windows.Forms.RibbonButton();
			this.InsertExpenseRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonSeparator4 = new System.Windows.Forms.RibbonSeparator();
			this.InsertTimeOffRibbonButton = new System.Windows.Forms.RibbonButton();
			this.InsertInvoiceRibbonButton = new System.Windows.Forms.RibbonButton();
			this.InsertExpenseTemplateRibbonButton = new System.Windows.Forms.RibbonButton();
			this.TimerRibbonTab = new System.Windows.Forms.RibbonTab();
			this.ribbonPanel4 = new System.Windows.Forms.RibbonPanel();
			this.StartTimerRibbonButton = new System.Windows.Forms.RibbonButton();
			this.StartTimerBarcodesRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonPanel5 = new System.Windows.Forms.RibbonPanel();
			this.StopTimerRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonPanel6 = new System.Windows.Forms.RibbonPanel();
			this.NewTimeLogRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonPanel8 = new System.Windows.Forms.RibbonPanel();
			this.TimerStatusRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ToolsRibbonTab = new System.Windows.Forms.RibbonTab();
			this.ribbonPanel7 = new System.Windows.Forms.RibbonPanel();
			this.Tools_ProjectAssistantRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonSeparator3 = new System.Windows.Forms.RibbonSeparator();
			this.ProjectsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ClientsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.UsersRibbonButton = new System.Windows.Forms.RibbonButton();
			this.CategoriesRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonSeparator14 = new System.Windows.Forms.RibbonSeparator();
			this.ApproveTimeRibbonButton = new System.Windows.Forms.RibbonButton();
			this.IntegrationItemsRibbonPanel = new System.Windows.Forms.RibbonPanel();
			this.AiRibbonButton = new System.Windows.Forms.RibbonButton();
			this.MsProjectRibbonButton = new System.Windows.Forms.RibbonButton();
			this.QuickBooksRibbonButton = new System.Windows.Forms.RibbonButton();
			this.GoogleAccountRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ScriptsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonPanel14 = new System.Windows.Forms.RibbonPanel();
			this.ScheduledImportsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ScheduledExportsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ScheduledReportsRibbonButton2 = new System.Windows.Forms.RibbonButton();
			this.ScheduledScriptsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ReportsRibbonTab = new System.Windows.Forms.RibbonTab();
			this.ReportsRibbonPanel = new System.Windows.Forms.RibbonPanel();
			this.ReportsAdminRibbonPanel = new System.Windows.Forms.RibbonPanel();
			this.OpenReportRibbonButton = new System.Windows.Forms.RibbonButton();
			this.CustomReportsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ScheduledReportsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ViewRibbonTab = new System.Windows.Forms.RibbonTab();
			this.ribbonPanel1 = new System.Windows.Forms.RibbonPanel();
			this.View_HomeRibbonButton = new System.Windows.Forms.RibbonButton();
			this.View_HomeAllViewsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonSeparator2 = new System.Windows.Forms.RibbonSeparator();
			this.View_HomeDefaultsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonPanel2 = new System.Windows.Forms.RibbonPanel();
			this.PropertiesRibbonButton = new System.Windows.Forms.RibbonButton();
			this.FilterRibbonButton = new System.Windows.Forms.RibbonButton();
			this.SettingsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.NotesRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ChatWithAiRibbonButton = new System.Windows.Forms.RibbonButton();
			this.AiDataChatRibbonButton = new System.Windows.Forms.RibbonButton();
			this.View_SkinsRibbonButton = new System.Windows.Forms.RibbonButton();
			this.ribbonSeparator21 = new System.Windows.Forms.RibbonSeparator();
			this.statusStrip1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// SaveButton
			// 
			this.SaveButton.Location = new System.Drawing.Point( 0, 0);
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.Size = new System.Drawing.Size( 75, 23);
			this.SaveButton.TabIndex = 0;
			// 
			// dockPanel
			// 
			this.dockPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
								| System.Windows.Forms.AnchorStyles.Left)
								| System.Windows.Forms.AnchorStyles.Right)));
			this.dockPanel.BackColor = System.Drawing.Color.White;
			this.dockPanel.DocumentStyle = WeifenLuo.WinFormsUI.Docking.DocumentStyle.DockingWindow;
			this.dockPanel.Location = new System.Drawing.Point( 0, 156);
			this.dockPanel.Name = "dockPanel";
			this.dockPanel.Size = new System.Drawing.Size( 1669, 713);
			this.dockPanel.TabIndex = 3;
			this.dockPanel.ActiveDocumentChanged += new System.EventHandler(this.dockPanel_ActiveDocumentChanged);
			this.dockPanel.ActivePaneChanged += new System.EventHandler(this.dockPanel_ActivePaneChanged);
			this.dockPanel.ContentAdded += new System.EventHandler<WeifenLuo.WinFormsUI.Docking.DockContentEventArgs>(dockPanel_ContentAdded);
            this.dockPanel.ContentRemoved += new System.EventHandler<WeifenLuo.WinFormsUI.Docking.DockContentEventArgs>(DockPanel_ContentRemoved);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabelEmpty,
            this.toolStripStatusLabelSelectedTotal});
			this.statusStrip1.Location = new System.Drawing.Point( 0, 872);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size( 1669, 22);
			this.statusStrip1.TabIndex = 4;
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size( 39, 17);
			this.toolStripStatusLabel1.Text = "Ready";
            // 
            // toolStripStatusLabelEmpty
            // 
            this.toolStripStatusLabelEmpty.Name = "toolStripStatusLabelEmpty";
            this.toolStripStatusLabelEmpty.Size = new System.Drawing.Size(1584, 17);
            this.toolStripStatusLabelEmpty.Spring = true;
            // 
            // toolStripStatusLabelSelectedTotal
            // 
            this.toolStripStatusLabelSelectedTotal.Name = "toolStripStatusLabelSelectedTotal";
            this.toolStripStatusLabelSelectedTotal.Size = new System.Drawing.Size(31, 17);
            this.toolStripStatusLabelSelectedTotal.Text = "        ";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.timerToolStripMenuItem,
            this.toolsToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point( 0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size( 1669, 24);
			this.menuStrip1.TabIndex = 5;
			this.menuStrip1.Text = "menuStrip1";
			this.menuStrip1.Visible = false;
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.databaseToolStripMenuItem,
            this.loginToolStripMenuItem,
            this.printToolStripMenuItem,
            this.refreshToolStripMenuItem,
            this.toolStripSeparator3,
            this.aboutToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size( 37, MAX_CLOSED_DOCUMENT_TABS);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// databaseToolStripMenuItem
			// 
			this.databaseToolStripMenuItem.Name = "databaseToolStripMenuItem";
			this.databaseToolStripMenuItem.Size = new System.Drawing.Size( 140, 22);
			this.databaseToolStripMenuItem.Text = "Database";
			this.databaseToolStripMenuItem.Click += new System.EventHandler(this.databaseToolStripMenuItem_Click);
			// 
			// loginToolStripMenuItem
			// 
			this.loginToolStripMenuItem.Name = "loginToolStripMenuItem";
			this.loginToolStripMenuItem.Size = new System.Drawing.Size( 140, 22);
			this.loginToolStripMenuItem.Text = "Login";
			this.loginToolStripMenuItem.Click += new System.EventHandler(this.loginToolStripMenuItem_Click);
			// 
			// printToolStripMenuItem
			// 
			this.printToolStripMenuItem.Name = "printToolStripMenuItem";
			this.printToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.P | System.Windows.Forms.Keys.Control)));
			this.printToolStripMenuItem.Size = new System.Drawing.Size( 140, 22);
			this.printToolStripMenuItem.Text = "Print";
			this.printToolStripMenuItem.Click += new System.EventHandler(printToolStripMenuItem_Click);
			// 
			// refreshToolStripMenuItem
			// 
			this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
			this.refreshToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F5)));
			this.refreshToolStripMenuItem.Size = new System.Drawing.Size( 140, 22);
			this.refreshToolStripMenuItem.Text = "Refresh";
			this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size( 137, 6);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size( 140, 22);
			this.aboutToolStripMenuItem.Text = "About...";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size( 137, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size( 140, 22);
			this.exitToolStripMenuItem.Text = "Exit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// viewToolStripMenuItem
			// 
			this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.restoreDefaultViewsToolStripMenuItem,
            this.toolStripSeparator2,
            this.homeToolStripMenuItem,
            this.toolStripMenuItem1,
            this.toolStripSeparator6,
            this.timeToolStripMenuItem,
            this.projectTaskVIewsToolStripMenuItem,
            this.expenseViewsToolStripMenuItem,
            this.timeOffViewsToolStripMenuItem,
            this.workInProgressViewsToolStripMenuItem,
            this.toolStripSeparator4,
            this.filterTreeToolStripMenuItem,
            this.propertiesToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.notesToolStripMenuItem});
			this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
			this.viewToolStripMenuItem.Size = new System.Drawing.Size( 44, MAX_CLOSED_DOCUMENT_TABS);
			this.viewToolStripMenuItem.Text = "View";
			// 
			// restoreDefaultViewsToolStripMenuItem
			// 
			this.restoreDefaultViewsToolStripMenuItem.Name = "restoreDefaultViewsToolStripMenuItem";
			this.restoreDefaultViewsToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.restoreDefaultViewsToolStripMenuItem.Text = "Restore Default Views";
			this.restoreDefaultViewsToolStripMenuItem.Click += new System.EventHandler(this.restoreDefaultViewsToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size( 193, 6);
			// 
			// homeToolStripMenuItem
			// 
			this.homeToolStripMenuItem.Name = "homeToolStripMenuItem";
			this.homeToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.homeToolStripMenuItem.Text = "Home";
			this.homeToolStripMenuItem.Click += new System.EventHandler(this.homeToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size( 196, 22);
			this.toolStripMenuItem1.Text = "Home (All Views)";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.HomeAllViewsToolStrip_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(193, 6);
            // 
            // timeToolStripMenuItem
            // 
            this.timeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.timesheetToolStripMenuItem,
            this.timeLogsToolStripMenuItem,
            this.timeLogCalendarToolStripMenuItem,
            this.timeLogChartToolStripMenuItem});
			this.timeToolStripMenuItem.Name = "timeToolStripMenuItem";
			this.timeToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.timeToolStripMenuItem.Text = "Time Log Views";
			// 
			// timesheetToolStripMenuItem
			// 
			this.timesheetToolStripMenuItem.Name = "timesheetToolStripMenuItem";
			this.timesheetToolStripMenuItem.Size = new System.Drawing.Size( 174, 22);
			this.timesheetToolStripMenuItem.Text = "Timesheet";
			this.timesheetToolStripMenuItem.Click += new System.EventHandler(this.timesheetToolStripMenuItem_Click);
			// 
			// timeLogsToolStripMenuItem
			// 
			this.timeLogsToolStripMenuItem.Name = "timeLogsToolStripMenuItem";
			this.timeLogsToolStripMenuItem.Size = new System.Drawing.Size( 174, 22);
			this.timeLogsToolStripMenuItem.Text = "Time Log List";
			this.timeLogsToolStripMenuItem.Click += new System.EventHandler(this.timeLogsToolStripMenuItem_Click);
			// 
			// timeLogCalendarToolStripMenuItem
			// 
			this.timeLogCalendarToolStripMenuItem.Name = "timeLogCalendarToolStripMenuItem";
			this.timeLogCalendarToolStripMenuItem.Size = new System.Drawing.Size( 174, 22);
			this.timeLogCalendarToolStripMenuItem.Text = "Time Log Calendar";
			this.timeLogCalendarToolStripMenuItem.Click += new System.EventHandler(this.timeLogCalendarToolStripMenuItem_Click);
			// 
			// timeLogChartToolStripMenuItem
			// 
			this.timeLogChartToolStripMenuItem.Name = "timeLogChartToolStripMenuItem";
			this.timeLogChartToolStripMenuItem.Size = new System.Drawing.Size( 174, 22);
			this.timeLogChartToolStripMenuItem.Text = "Time Log Chart";
			this.timeLogChartToolStripMenuItem.Click += new System.EventHandler(this.timeLogChartToolStripMenuItem_Click);
			// 
			// projectTaskVIewsToolStripMenuItem
			// 
			this.projectTaskVIewsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.projectTaskListToolStripMenuItem,
            this.projectTaskCalendarToolStripMenuItem});
			this.projectTaskVIewsToolStripMenuItem.Name = "projectTaskVIewsToolStripMenuItem";
			this.projectTaskVIewsToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.projectTaskVIewsToolStripMenuItem.Text = "Project Task Views";
			// 
			// projectTaskListToolStripMenuItem
			// 
			this.projectTaskListToolStripMenuItem.Name = "projectTaskListToolStripMenuItem";
			this.projectTaskListToolStripMenuItem.Size = new System.Drawing.Size( 187, 22);
			this.projectTaskListToolStripMenuItem.Text = "Project Task List";
			this.projectTaskListToolStripMenuItem.Click += new System.EventHandler(this.projectTaskListToolStripMenuItem_Click);
			// 
			// projectTaskCalendarToolStripMenuItem
			// 
			this.projectTaskCalendarToolStripMenuItem.Name = "projectTaskCalendarToolStripMenuItem";
			this.projectTaskCalendarToolStripMenuItem.Size = new System.Drawing.Size( 187, 22);
			this.projectTaskCalendarToolStripMenuItem.Text = "Project Task Calendar";
			this.projectTaskCalendarToolStripMenuItem.Click += new System.EventHandler(this.projectTaskCalendarToolStripMenuItem_Click);
			// 
			// expenseViewsToolStripMenuItem
			// 
			this.expenseViewsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.expenseListToolStripMenuItem,
            this.expenseCalendarToolStripMenuItem,
            this.expenseChartToolStripMenuItem});
			this.expenseViewsToolStripMenuItem.Name = "expenseViewsToolStripMenuItem";
			this.expenseViewsToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.expenseViewsToolStripMenuItem.Text = "Expense Views";
			// 
			// expenseListToolStripMenuItem
			// 
			this.expenseListToolStripMenuItem.Name = "expenseListToolStripMenuItem";
			this.expenseListToolStripMenuItem.Size = new System.Drawing.Size( 166, 22);
			this.expenseListToolStripMenuItem.Text = "Expense List";
			this.expenseListToolStripMenuItem.Click += new System.EventHandler(this.expenseListToolStripMenuItem_Click);
			// 
			// expenseCalendarToolStripMenuItem
			// 
			this.expenseCalendarToolStripMenuItem.Name = "expenseCalendarToolStripMenuItem";
			this.expenseCalendarToolStripMenuItem.Size = new System.Drawing.Size( 166, 22);
			this.expenseCalendarToolStripMenuItem.Text = "Expense Calendar";
			this.expenseCalendarToolStripMenuItem.Click += new System.EventHandler(this.expenseCalendarToolStripMenuItem_Click);
			// 
			// expenseChartToolStripMenuItem
			// 
			this.expenseChartToolStripMenuItem.Name = "expenseChartToolStripMenuItem";
			this.expenseChartToolStripMenuItem.Size = new System.Drawing.Size( 166, 22);
			this.expenseChartToolStripMenuItem.Text = "Expense Chart";
			this.expenseChartToolStripMenuItem.Click += new System.EventHandler(this.expenseChartToolStripMenuItem_Click);
			// 
			// timeOffViewsToolStripMenuItem
			// 
			this.timeOffViewsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.timeOffListToolStripMenuItem,
            this.timeOffCalendarToolStripMenuItem,
            this.timeOffChartToolStripMenuItem});
			this.timeOffViewsToolStripMenuItem.Name = "timeOffViewsToolStripMenuItem";
			this.timeOffViewsToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.timeOffViewsToolStripMenuItem.Text = "Time Off Views";
			// 
			// timeOffListToolStripMenuItem
			// 
			this.timeOffListToolStripMenuItem.Name = "timeOffListToolStripMenuItem";
			this.timeOffListToolStripMenuItem.Size = new System.Drawing.Size( 171, 22);
			this.timeOffListToolStripMenuItem.Text = "Time Off List";
			this.timeOffListToolStripMenuItem.Click += new System.EventHandler(this.timeOffListToolStripMenuItem_Click);
			// 
			// timeOffCalendarToolStripMenuItem
			// 
			this.timeOffCalendarToolStripMenuItem.Name = "timeOffCalendarToolStripMenuItem";
			this.timeOffCalendarToolStripMenuItem.Size = new System.Drawing.Size( 171, 22);
			this.timeOffCalendarToolStripMenuItem.Text = "Time Off Calendar";
			this.timeOffCalendarToolStripMenuItem.Click += new System.EventHandler(this.timeOffCalendarToolStripMenuItem_Click);
			// 
			// timeOffChartToolStripMenuItem
			// 
			this.timeOffChartToolStripMenuItem.Name = "timeOffChartToolStripMenuItem";
			this.timeOffChartToolStripMenuItem.Size = new System.Drawing.Size( 171, 22);
			this.timeOffChartToolStripMenuItem.Text = "Time Off Chart";
			this.timeOffChartToolStripMenuItem.Click += new System.EventHandler(this.timeOffChartToolStripMenuItem_Click);
			// 
			// workInProgressViewsToolStripMenuItem
			// 
			this.workInProgressViewsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.workInProgressToolStripMenuItem,
            this.employeeStatusToolStripMenuItem,
            this.employeesOnJobsToolStripMenuItem,
            this.assemblyLinesToolStripMenuItem,
            this.topJobsToolStripMenuItem});
			this.workInProgressViewsToolStripMenuItem.Name = "workInProgressViewsToolStripMenuItem";
			this.workInProgressViewsToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.workInProgressViewsToolStripMenuItem.Text = "Work In Progress Views";
			// 
			// workInProgressToolStripMenuItem
			// 
			this.workInProgressToolStripMenuItem.Name = "workInProgressToolStripMenuItem";
			this.workInProgressToolStripMenuItem.Size = new System.Drawing.Size( 174, 22);
			this.workInProgressToolStripMenuItem.Text = "Work In Progress";
			this.workInProgressToolStripMenuItem.Click += new System.EventHandler(this.workInProgressToolStripMenuItem_Click);
			// 
			// employeeStatusToolStripMenuItem
			// 
			this.employeeStatusToolStripMenuItem.Name = "employeeStatusToolStripMenuItem";
			this.employeeStatusToolStripMenuItem.Size = new System.Drawing.Size( 174, 22);
			this.employeeStatusToolStripMenuItem.Text = "Employee Status";
			this.employeeStatusToolStripMenuItem.Click += new System.EventHandler(this.employeeStatusToolStripMenuItem_Click);
			// 
			// employeesOnJobsToolStripMenuItem
			// 
			this.employeesOnJobsToolStripMenuItem.Name = "employeesOnJobsToolStripMenuItem";
			this.employeesOnJobsToolStripMenuItem.Size = new System.Drawing.Size( 174, 22);
			this.employeesOnJobsToolStripMenuItem.Text = "Employees on Jobs";
			this.employeesOnJobsToolStripMenuItem.Click += new System.EventHandler(this.employeesOnJobsToolStripMenuItem_Click);
			// 
			// assemblyLinesToolStripMenuItem
			// 
			this.assemblyLinesToolStripMenuItem.Name = "assemblyLinesToolStripMenuItem";
			this.assemblyLinesToolStripMenuItem.Size = new System.Drawing.Size( 174, 22);
			this.assemblyLinesToolStripMenuItem.Text = "Assembly Lines";
			this.assemblyLinesToolStripMenuItem.Click += new System.EventHandler(this.assemblyLinesToolStripMenuItem_Click);
			// 
			// topJobsToolStripMenuItem
			// 
			this.topJobsToolStripMenuItem.Name = "topJobsToolStripMenuItem";
			this.topJobsToolStripMenuItem.Size = new System.Drawing.Size( 174, 22);
			this.topJobsToolStripMenuItem.Text = "Top Jobs";
			this.topJobsToolStripMenuItem.Click += new System.EventHandler(this.topJobsToolStripMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size( 193, 6);
			// 
			// filterTreeToolStripMenuItem
			// 
			this.filterTreeToolStripMenuItem.Name = "filterTreeToolStripMenuItem";
			this.filterTreeToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.filterTreeToolStripMenuItem.Text = "Filter";
			this.filterTreeToolStripMenuItem.Click += new System.EventHandler(this.filterTreeToolStripMenuItem_Click);
			// 
			// propertiesToolStripMenuItem
			// 
			this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
			this.propertiesToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.propertiesToolStripMenuItem.Text = "Properties";
			this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
			// 
			// settingsToolStripMenuItem
			// 
			this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
			this.settingsToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.settingsToolStripMenuItem.Text = "Settings";
			this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
			// 
			// notesToolStripMenuItem
			// 
			this.notesToolStripMenuItem.Name = "notesToolStripMenuItem";
			this.notesToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.notesToolStripMenuItem.Text = "Notes";
			this.notesToolStripMenuItem.Click += new System.EventHandler(this.notesToolStripMenuItem_Click);
			// 
			// timerToolStripMenuItem
			// 
			this.timerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startTimerWithBarcodesToolStripMenuItem});
			this.timerToolStripMenuItem.Name = "timerToolStripMenuItem";
			this.timerToolStripMenuItem.Size = new System.Drawing.Size( 50, MAX_CLOSED_DOCUMENT_TABS);
			this.timerToolStripMenuItem.Text = "Timer";
			// 
			// startTimerWithBarcodesToolStripMenuItem
			// 
			this.startTimerWithBarcodesToolStripMenuItem.Name = "startTimerWithBarcodesToolStripMenuItem";
			this.startTimerWithBarcodesToolStripMenuItem.Size = new System.Drawing.Size( 209, 22);
			this.startTimerWithBarcodesToolStripMenuItem.Text = "Start Timer with Barcodes";
			this.startTimerWithBarcodesToolStripMenuItem.Click += new System.EventHandler(this.scanBarcodesToolStripMenuItem_Click);
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.usersAndOrganizationToolStripMenuItem,
            this.projectsToolStripMenuItem,
            this.clientsToolStripMenuItem,
            this.categoriesToolStripMenuItem,
            this.inventoryToolStripMenuItem,
            this.toolStripSeparator5,
            this.resourceAllocationToolStripMenuItem});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size( 47, MAX_CLOSED_DOCUMENT_TABS);
			this.toolsToolStripMenuItem.Text = "Tools";
			// 
			// usersAndOrganizationToolStripMenuItem
			// 
			this.usersAndOrganizationToolStripMenuItem.Name = "usersAndOrganizationToolStripMenuItem";
			this.usersAndOrganizationToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.usersAndOrganizationToolStripMenuItem.Text = "Users and Organization";
			this.usersAndOrganizationToolStripMenuItem.Click += new System.EventHandler(this.usersAndOrganizationToolStripMenuItem_Click);
			// 
			// projectsToolStripMenuItem
			// 
			this.projectsToolStripMenuItem.Name = "projectsToolStripMenuItem";
			this.projectsToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.projectsToolStripMenuItem.Text = "Projects";
			this.projectsToolStripMenuItem.Click += new System.EventHandler(this.projectsToolStripMenuItem_Click);
			// 
			// clientsToolStripMenuItem
			// 
			this.clientsToolStripMenuItem.Name = "clientsToolStripMenuItem";
			this.clientsToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.clientsToolStripMenuItem.Text = "Clients";
			this.clientsToolStripMenuItem.Click += new System.EventHandler(this.clientsToolStripMenuItem_Click);
			// 
			// categoriesToolStripMenuItem
			// 
			this.categoriesToolStripMenuItem.Name = "categoriesToolStripMenuItem";
			this.categoriesToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.categoriesToolStripMenuItem.Text = "Categories";
			this.categoriesToolStripMenuItem.Click += new System.EventHandler(this.categoriesToolStripMenuItem_Click);
			// 
			// inventoryToolStripMenuItem
			// 
			this.inventoryToolStripMenuItem.Name = "inventoryToolStripMenuItem";
			this.inventoryToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.inventoryToolStripMenuItem.Text = "Inventory";
			this.inventoryToolStripMenuItem.Click += new System.EventHandler(this.inventoryToolStripMenuItem_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size( 193, 6);
			// 
			// resourceAllocationToolStripMenuItem
			// 
			this.resourceAllocationToolStripMenuItem.Name = "resourceAllocationToolStripMenuItem";
			this.resourceAllocationToolStripMenuItem.Size = new System.Drawing.Size( 196, 22);
			this.resourceAllocationToolStripMenuItem.Text = "Resource Allocation";
			this.resourceAllocationToolStripMenuItem.Click += new System.EventHandler(this.resourceAllocationToolStripMenuItem_Click);
			// 
			// ribbon1
			// 
			this.ribbon1.CaptionBarVisible = false;
			this.ribbon1.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.ribbon1.Location = new System.Drawing.Point( 0, 0);
			this.ribbon1.Minimized = false;
			this.ribbon1.Name = "ribbon1";
			// 
			// 
			// 
			this.ribbon1.OrbDropDown.BorderRoundness = 2;
			this.ribbon1.OrbDropDown.Location = new System.Drawing.Point( 0, 0);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.DatabaseRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.LoginRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.PrintRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.RefreshRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.ProjectAssistantRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.ribbonSeparator9);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.ImportRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.ExportRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.ribbonSeparator1);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.OptionsRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.AboutRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.ribbonSeparator16);
			this.ribbon1.OrbDropDown.MenuItems.Add(this.ExitRibbonOrbMenuItem);
			this.ribbon1.OrbDropDown.Name = "";
			this.ribbon1.OrbDropDown.Size = new System.Drawing.Size( 500, 521);
			this.ribbon1.OrbDropDown.TabIndex = 0;
			this.ribbon1.OrbStyle = System.Windows.Forms.RibbonOrbStyle.Office_2013;
			this.ribbon1.OrbText = "FILE";
			// 
			// 
			// 
			this.ribbon1.QuickAccessToolbar.Items.Add(this.ribbonButton1);
			this.ribbon1.RibbonTabFont = new System.Drawing.Font("Trebuchet MS", 9F);
			this.ribbon1.Size = new System.Drawing.Size( 1669, 150);
			this.ribbon1.TabIndex = 6;
			this.ribbon1.Tabs.Add(this.HomeRibbonTab);
			this.ribbon1.Tabs.Add(this.InsertRibbonTab);
			this.ribbon1.Tabs.Add(this.TimerRibbonTab);
			this.ribbon1.Tabs.Add(this.ToolsRibbonTab);
			this.ribbon1.Tabs.Add(this.ReportsRibbonTab);
			this.ribbon1.Tabs.Add(this.ViewRibbonTab);
			this.ribbon1.TabSpacing = 4;
			this.ribbon1.ActiveTabChanged += new System.EventHandler(this.ribbon1_ActiveTabChanged);
			this.ribbon1.Text = "ribbon1";
			// 
			// DatabaseRibbonOrbMenuItem
			// 
			this.DatabaseRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.DatabaseRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("DatabaseRibbonOrbMenuItem.Image")));
			this.DatabaseRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("DatabaseRibbonOrbMenuItem.LargeImage")));
			this.DatabaseRibbonOrbMenuItem.Name = "DatabaseRibbonOrbMenuItem";
			this.DatabaseRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("DatabaseRibbonOrbMenuItem.SmallImage")));
			this.DatabaseRibbonOrbMenuItem.Text = "Database";
			this.DatabaseRibbonOrbMenuItem.ToolTip = "Choose the database connection";
			this.DatabaseRibbonOrbMenuItem.Click += new System.EventHandler(this.DatabaseRibbonOrbMenuItem_Click);
			// 
			// LoginRibbonOrbMenuItem
			// 
			this.LoginRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.LoginRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("LoginRibbonOrbMenuItem.Image")));
			this.LoginRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("LoginRibbonOrbMenuItem.LargeImage")));
			this.LoginRibbonOrbMenuItem.Name = "LoginRibbonOrbMenuItem";
			this.LoginRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("LoginRibbonOrbMenuItem.SmallImage")));
			this.LoginRibbonOrbMenuItem.Text = "Login";
			this.LoginRibbonOrbMenuItem.ToolTip = "Change the username to log into the program";
			this.LoginRibbonOrbMenuItem.Click += new System.EventHandler(this.LoginRibbonOrbMenuItem_Click);
			// 
			// PrintRibbonOrbMenuItem
			// 
			this.PrintRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.PrintRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator6);
			this.PrintRibbonOrbMenuItem.DropDownItems.Add(this.PageSetupRibbonDescriptionMenuItem);
			this.PrintRibbonOrbMenuItem.DropDownItems.Add(this.PrintPreviewRibbonDescriptionMenuItem);
			this.PrintRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator13);
			this.PrintRibbonOrbMenuItem.DropDownItems.Add(this.PrintRibbonDescriptionMenuItem);
			this.PrintRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("PrintRibbonOrbMenuItem.Image")));
			this.PrintRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("PrintRibbonOrbMenuItem.LargeImage")));
			this.PrintRibbonOrbMenuItem.Name = "PrintRibbonOrbMenuItem";
			this.PrintRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("PrintRibbonOrbMenuItem.SmallImage")));
			this.PrintRibbonOrbMenuItem.Style = System.Windows.Forms.RibbonButtonStyle.SplitDropDown;
			this.PrintRibbonOrbMenuItem.Text = "Print";
			this.PrintRibbonOrbMenuItem.ToolTip = "Print the current view";
			this.PrintRibbonOrbMenuItem.Click += new System.EventHandler(this.PrintRibbonOrbMenuItem_Click);
			// 
			// ribbonSeparator6
			// 
			this.ribbonSeparator6.Name = "ribbonSeparator6";
			this.ribbonSeparator6.Text = "Preview and print the active view";
			// 
			// PageSetupRibbonDescriptionMenuItem
			// 
			this.PageSetupRibbonDescriptionMenuItem.Description = "Configure the page before printing";
			this.PageSetupRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 45, 273, 28);
			this.PageSetupRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.PageSetupRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("PageSetupRibbonDescriptionMenuItem.Image")));
			this.PageSetupRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("PageSetupRibbonDescriptionMenuItem.LargeImage")));
			this.PageSetupRibbonDescriptionMenuItem.Name = "PageSetupRibbonDescriptionMenuItem";
			this.PageSetupRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("PageSetupRibbonDescriptionMenuItem.SmallImage")));
			this.PageSetupRibbonDescriptionMenuItem.Text = "Page Setup";
			this.PageSetupRibbonDescriptionMenuItem.ToolTip = "Seetings for the printer page";
			this.PageSetupRibbonDescriptionMenuItem.Click += new System.EventHandler(this.PageSetupRibbonDescriptionMenuItem_Click);
			// 
			// PrintPreviewRibbonDescriptionMenuItem
			// 
			this.PrintPreviewRibbonDescriptionMenuItem.Description = "Preview the print results before sending to a printer";
			this.PrintPreviewRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 97, 273, 28);
			this.PrintPreviewRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.PrintPreviewRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("PrintPreviewRibbonDescriptionMenuItem.Image")));
			this.PrintPreviewRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("PrintPreviewRibbonDescriptionMenuItem.LargeImage")));
			this.PrintPreviewRibbonDescriptionMenuItem.Name = "PrintPreviewRibbonDescriptionMenuItem";
			this.PrintPreviewRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("PrintPreviewRibbonDescriptionMenuItem.SmallImage")));
			this.PrintPreviewRibbonDescriptionMenuItem.Text = "Print Preview";
			this.PrintPreviewRibbonDescriptionMenuItem.ToolTip = "Display a preview window showing how the current view will print";
			this.PrintPreviewRibbonDescriptionMenuItem.Click += new System.EventHandler(this.PrintPreviewRibbonDescriptionMenuItem_Click);
			// 
			// ribbonSeparator13
			// 
			this.ribbonSeparator13.Name = "ribbonSeparator13";
			// 
			// PrintRibbonDescriptionMenuItem
			// 
			this.PrintRibbonDescriptionMenuItem.Description = "Select a printer, number of copies and other options";
			this.PrintRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 151, 273, 28);
			this.PrintRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.PrintRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("PrintRibbonDescriptionMenuItem.Image")));
			this.PrintRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("PrintRibbonDescriptionMenuItem.LargeImage")));
			this.PrintRibbonDescriptionMenuItem.Name = "PrintRibbonDescriptionMenuItem";
			this.PrintRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("PrintRibbonDescriptionMenuItem.SmallImage")));
			this.PrintRibbonDescriptionMenuItem.Text = "Print";
			this.PrintRibbonDescriptionMenuItem.ToolTip = "Print the current view";
			this.PrintRibbonDescriptionMenuItem.Click += new System.EventHandler(this.PrintRibbonDescriptionMenuItem_Click);
			// 
			// RefreshRibbonOrbMenuItem
			// 
			this.RefreshRibbonOrbMenuItem.AltKey = "F5";
			this.RefreshRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.RefreshRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator7);
			this.RefreshRibbonOrbMenuItem.DropDownItems.Add(this.ribbonLabel2);
			this.RefreshRibbonOrbMenuItem.DropDownItems.Add(this.RefreshRibbonCheckBox);
			this.RefreshRibbonOrbMenuItem.DropDownItems.Add(this.RefreshRibbonUpDown);
			this.RefreshRibbonOrbMenuItem.DropDownItems.Add(this.ribbonLabel1);
			this.RefreshRibbonOrbMenuItem.DropDownItems.Add(this.RefreshRibbonDescriptionMenuItem);
			this.RefreshRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("RefreshRibbonOrbMenuItem.Image")));
			this.RefreshRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("RefreshRibbonOrbMenuItem.LargeImage")));
			this.RefreshRibbonOrbMenuItem.Name = "RefreshRibbonOrbMenuItem";
			this.RefreshRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("RefreshRibbonOrbMenuItem.SmallImage")));
			this.RefreshRibbonOrbMenuItem.Style = System.Windows.Forms.RibbonButtonStyle.SplitDropDown;
			this.RefreshRibbonOrbMenuItem.Text = "Refresh";
			this.RefreshRibbonOrbMenuItem.ToolTip = "Refresh the content with new information from the database";
			this.RefreshRibbonOrbMenuItem.Click += new System.EventHandler(this.RefreshRibbonOrbMenuItem_Click);
			// 
			// ribbonSeparator7
			// 
			this.ribbonSeparator7.Name = "ribbonSeparator7";
			this.ribbonSeparator7.Text = "Automatically refresh content periodically";
			// 
			// ribbonLabel2
			// 
			this.ribbonLabel2.Name = "ribbonLabel2";
			// 
			// RefreshRibbonCheckBox
			// 
			this.RefreshRibbonCheckBox.Checked = true;
			this.RefreshRibbonCheckBox.Name = "RefreshRibbonCheckBox";
			this.RefreshRibbonCheckBox.Text = "Automatically refresh content";
			this.RefreshRibbonCheckBox.ToolTip = "Refresh the content on a timer";
			this.RefreshRibbonCheckBox.CheckBoxCheckChanged += new System.EventHandler(this.RefreshRibbonCheckBox_CheckBoxCheckChanged);
			// 
			// RefreshRibbonUpDown
			// 
			this.RefreshRibbonUpDown.LabelWidth = 200;
			this.RefreshRibbonUpDown.MaxSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.RefreshRibbonUpDown.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.RefreshRibbonUpDown.Name = "RefreshRibbonUpDown";
			this.RefreshRibbonUpDown.Text = "Number of seconds or minutes";
			this.RefreshRibbonUpDown.TextBoxText = "";
			this.RefreshRibbonUpDown.TextBoxWidth = 50;
			this.RefreshRibbonUpDown.ToolTip = "Number of minutes or seconds between refreshes (Examples: 5 mins or 45 secs)";
			this.RefreshRibbonUpDown.UpButtonClicked += new System.Windows.Forms.MouseEventHandler(this.RefreshRibbonUpDown_UpButtonClicked);
			this.RefreshRibbonUpDown.DownButtonClicked += new System.Windows.Forms.MouseEventHandler(this.RefreshRibbonUpDown_DownButtonClicked);
			this.RefreshRibbonUpDown.TextBoxTextChanged += new System.EventHandler(this.RefreshRibbonUpDown_TextBoxTextChanged);
			// 
			// ribbonLabel1
			// 
			this.ribbonLabel1.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.ribbonLabel1.Name = "ribbonLabel1";
			this.ribbonLabel1.Text = " ";
			// 
			// RefreshRibbonDescriptionMenuItem
			// 
			this.RefreshRibbonDescriptionMenuItem.Description = "Update the current view with new information from the database";
			this.RefreshRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 125, 273, 28);
			this.RefreshRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.RefreshRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("RefreshRibbonDescriptionMenuItem.Image")));
			this.RefreshRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("RefreshRibbonDescriptionMenuItem.LargeImage")));
			this.RefreshRibbonDescriptionMenuItem.Name = "RefreshRibbonDescriptionMenuItem";
			this.RefreshRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("RefreshRibbonDescriptionMenuItem.SmallImage")));
			this.RefreshRibbonDescriptionMenuItem.Text = "Refresh Now";
			this.RefreshRibbonDescriptionMenuItem.Click += new System.EventHandler(this.RefreshRibbonDescriptionMenuItem_Click);
			// 
			// ProjectAssistantRibbonOrbMenuItem
			// 
			this.ProjectAssistantRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ProjectAssistantRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ProjectAssistantRibbonOrbMenuItem.Image")));
			this.ProjectAssistantRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ProjectAssistantRibbonOrbMenuItem.LargeImage")));
			this.ProjectAssistantRibbonOrbMenuItem.Name = "ProjectAssistantRibbonOrbMenuItem";
			this.ProjectAssistantRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ProjectAssistantRibbonOrbMenuItem.SmallImage")));
			this.ProjectAssistantRibbonOrbMenuItem.Text = "Project Assistant";
			this.ProjectAssistantRibbonOrbMenuItem.ToolTip = "Create a new project, work order or job";
			this.ProjectAssistantRibbonOrbMenuItem.Click += new System.EventHandler(this.ProjectAssistantRibbonOrbMenuItem_Click);
			// 
			// ribbonSeparator9
			// 
			this.ribbonSeparator9.Name = "ribbonSeparator9";
			// 
			// ImportRibbonOrbMenuItem
			// 
			this.ImportRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator10);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportProjectTasksRibbonDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportTimeLogsRibbonDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportExpensesRibbonDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportUsersRibbonDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportClientsRibbonDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportProjectsRibbonDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportInventoryRibbonDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportProjectXmlRibbonDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportGoogleSheetsRibbonDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator20);
			this.ImportRibbonOrbMenuItem.DropDownItems.Add(this.ImportScheduledDescriptionMenuItem);
			this.ImportRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportRibbonOrbMenuItem.Image")));
			this.ImportRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportRibbonOrbMenuItem.LargeImage")));
			this.ImportRibbonOrbMenuItem.Name = "ImportRibbonOrbMenuItem";
			this.ImportRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportRibbonOrbMenuItem.SmallImage")));
			this.ImportRibbonOrbMenuItem.Style = System.Windows.Forms.RibbonButtonStyle.SplitDropDown;
			this.ImportRibbonOrbMenuItem.Text = "Import";
			this.ImportRibbonOrbMenuItem.ToolTip = "Bring in new records from an outside source";
			// 
			// ribbonSeparator10
			// 
			this.ribbonSeparator10.Name = "ribbonSeparator10";
			this.ribbonSeparator10.Text = "Import any of these types of information";
			// 
			// ImportProjectTasksRibbonDescriptionMenuItem
			// 
			this.ImportProjectTasksRibbonDescriptionMenuItem.Description = "Projects tasks from CSV file (Tasks you\'ll perform in the future on projects)";
			this.ImportProjectTasksRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 45, 273, 28);
			this.ImportProjectTasksRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportProjectTasksRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportProjectTasksRibbonDescriptionMenuItem.Image")));
			this.ImportProjectTasksRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportProjectTasksRibbonDescriptionMenuItem.LargeImage")));
			this.ImportProjectTasksRibbonDescriptionMenuItem.Name = "ImportProjectTasksRibbonDescriptionMenuItem";
			this.ImportProjectTasksRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportProjectTasksRibbonDescriptionMenuItem.SmallImage")));
			this.ImportProjectTasksRibbonDescriptionMenuItem.Text = "Project Tasks (*.csv, *.xlsx)";
			this.ImportProjectTasksRibbonDescriptionMenuItem.ToolTip = "Import Project Tasks from CSV";
			this.ImportProjectTasksRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ImportProjectTasksRibbonDescriptionMenuItem_Click);
			// 
			// ImportTimeLogsRibbonDescriptionMenuItem
			// 
			this.ImportTimeLogsRibbonDescriptionMenuItem.Description = "Time logs from CSV file (Historical time records from another source)";
			this.ImportTimeLogsRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 97, 273, 28);
			this.ImportTimeLogsRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportTimeLogsRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportTimeLogsRibbonDescriptionMenuItem.Image")));
			this.ImportTimeLogsRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportTimeLogsRibbonDescriptionMenuItem.LargeImage")));
			this.ImportTimeLogsRibbonDescriptionMenuItem.Name = "ImportTimeLogsRibbonDescriptionMenuItem";
			this.ImportTimeLogsRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportTimeLogsRibbonDescriptionMenuItem.SmallImage")));
			this.ImportTimeLogsRibbonDescriptionMenuItem.Text = "Time Logs (*.csv, *.xlsx)";
			this.ImportTimeLogsRibbonDescriptionMenuItem.ToolTip = "Import Time Logs";
			this.ImportTimeLogsRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ImportTimeLogsRibbonDescriptionMenuItem_Click);
			// 
			// ImportExpensesRibbonDescriptionMenuItem
			// 
			this.ImportExpensesRibbonDescriptionMenuItem.Description = "Expenses from CSV file (Historical expense records from another source)";
			this.ImportExpensesRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 149, 273, 28);
			this.ImportExpensesRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportExpensesRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportExpensesRibbonDescriptionMenuItem.Image")));
			this.ImportExpensesRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportExpensesRibbonDescriptionMenuItem.LargeImage")));
			this.ImportExpensesRibbonDescriptionMenuItem.Name = "ImportExpensesRibbonDescriptionMenuItem";
			this.ImportExpensesRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportExpensesRibbonDescriptionMenuItem.SmallImage")));
			this.ImportExpensesRibbonDescriptionMenuItem.Text = "Expenses (*.csv, *.xlsx)";
			this.ImportExpensesRibbonDescriptionMenuItem.ToolTip = "Import expenses";
			this.ImportExpensesRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ImportExpensesRibbonDescriptionMenuItem_Click);
			// 
			// ImportUsersRibbonDescriptionMenuItem
			// 
			this.ImportUsersRibbonDescriptionMenuItem.Description = "Users and workgroups from CSV (Employees who will track time and materials)";
			this.ImportUsersRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 201, 273, 28);
			this.ImportUsersRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportUsersRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportUsersRibbonDescriptionMenuItem.Image")));
			this.ImportUsersRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportUsersRibbonDescriptionMenuItem.LargeImage")));
			this.ImportUsersRibbonDescriptionMenuItem.Name = "ImportUsersRibbonDescriptionMenuItem";
			this.ImportUsersRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportUsersRibbonDescriptionMenuItem.SmallImage")));
			this.ImportUsersRibbonDescriptionMenuItem.Text = "Users and groups (*.csv, *.xlsx)";
			this.ImportUsersRibbonDescriptionMenuItem.ToolTip = "Import employees and workgroups";
			this.ImportUsersRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ImportUsersRibbonDescriptionMenuItem_Click);
			// 
			// ImportClientsRibbonDescriptionMenuItem
			// 
			this.ImportClientsRibbonDescriptionMenuItem.Description = "Clients or customers from CSV file (Your customers you invoice or send reports)";
			this.ImportClientsRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 253, 273, 28);
			this.ImportClientsRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportClientsRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportClientsRibbonDescriptionMenuItem.Image")));
			this.ImportClientsRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportClientsRibbonDescriptionMenuItem.LargeImage")));
			this.ImportClientsRibbonDescriptionMenuItem.Name = "ImportClientsRibbonDescriptionMenuItem";
			this.ImportClientsRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportClientsRibbonDescriptionMenuItem.SmallImage")));
			this.ImportClientsRibbonDescriptionMenuItem.Text = "Clients (*.csv, *.xlsx)";
			this.ImportClientsRibbonDescriptionMenuItem.ToolTip = "Import clients or customers";
			this.ImportClientsRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ImportClientsRibbonDescriptionMenuItem_Click);
			// 
			// ImportProjectsRibbonDescriptionMenuItem
			// 
			this.ImportProjectsRibbonDescriptionMenuItem.Description = "Projects or jobs from CSV file (Jobs, work orders or projects you will track tim" +
    "e and materials for)";
			this.ImportProjectsRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 305, 273, 28);
			this.ImportProjectsRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportProjectsRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportProjectsRibbonDescriptionMenuItem.Image")));
			this.ImportProjectsRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportProjectsRibbonDescriptionMenuItem.LargeImage")));
			this.ImportProjectsRibbonDescriptionMenuItem.Name = "ImportProjectsRibbonDescriptionMenuItem";
			this.ImportProjectsRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportProjectsRibbonDescriptionMenuItem.SmallImage")));
			this.ImportProjectsRibbonDescriptionMenuItem.Text = "Projects (*.csv, *.xlsx)";
			this.ImportProjectsRibbonDescriptionMenuItem.ToolTip = "Import projects, work orders or jobs";
			this.ImportProjectsRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ImportProjectsRibbonDescriptionMenuItem_Click);
			// 
			// ImportInventoryRibbonDescriptionMenuItem
			// 
			this.ImportInventoryRibbonDescriptionMenuItem.Description = "Inventory items from CSV file (Items you keep in stock for jobs)";
			this.ImportInventoryRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 357, 273, 28);
			this.ImportInventoryRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportInventoryRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportInventoryRibbonDescriptionMenuItem.Image")));
			this.ImportInventoryRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportInventoryRibbonDescriptionMenuItem.LargeImage")));
			this.ImportInventoryRibbonDescriptionMenuItem.Name = "ImportInventoryRibbonDescriptionMenuItem";
			this.ImportInventoryRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportInventoryRibbonDescriptionMenuItem.SmallImage")));
			this.ImportInventoryRibbonDescriptionMenuItem.Text = "Inventory (*.csv, *.xlsx)";
			this.ImportInventoryRibbonDescriptionMenuItem.ToolTip = "Import inventory items used on projects";
			this.ImportInventoryRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ImportInventoryRibbonDescriptionMenuItem_Click);
			// 
			// ImportProjectXmlRibbonDescriptionMenuItem
			// 
			this.ImportProjectXmlRibbonDescriptionMenuItem.Description = "Tasks from MS Project XML file (MSPDI format — no MS Project required)";
			this.ImportProjectXmlRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 409, 273, 28);
			this.ImportProjectXmlRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportProjectXmlRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportProjectXmlRibbonDescriptionMenuItem.Image")));
			this.ImportProjectXmlRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportProjectXmlRibbonDescriptionMenuItem.LargeImage")));
			this.ImportProjectXmlRibbonDescriptionMenuItem.Name = "ImportProjectXmlRibbonDescriptionMenuItem";
			this.ImportProjectXmlRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportProjectXmlRibbonDescriptionMenuItem.SmallImage")));
			this.ImportProjectXmlRibbonDescriptionMenuItem.Text = "MS Project XML Tasks (*.xml)";
			this.ImportProjectXmlRibbonDescriptionMenuItem.ToolTip = "Import Project Tasks from MS Project XML File (MSPDI format)";
			this.ImportProjectXmlRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ImportProjectXmlRibbonDescriptionMenuItem_Click);
            // 
            // ImportGoogleSheetsRibbonDescriptionMenuItem
            // 
            this.ImportGoogleSheetsRibbonDescriptionMenuItem.Description = "Records from a Google Sheet (import using a Google Sheets URL)";
            this.ImportGoogleSheetsRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle(33, 513, 273, 28);
            this.ImportGoogleSheetsRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
            this.ImportGoogleSheetsRibbonDescriptionMenuItem.Name = "ImportGoogleSheetsRibbonDescriptionMenuItem";
            this.ImportGoogleSheetsRibbonDescriptionMenuItem.Text = "Google Sheets";
            this.ImportGoogleSheetsRibbonDescriptionMenuItem.ToolTip = "Import records from a Google Sheet";
            this.ImportGoogleSheetsRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ImportGoogleSheetsRibbonDescriptionMenuItem_Click);
            // 
            // ribbonSeparator20
            // 
            this.ribbonSeparator20.Name = "ribbonSeparator20";
            // 
            // ImportScheduledDescriptionMenuItem
            // 
			this.ImportScheduledDescriptionMenuItem.Description = "Schedule imports to run periodically (daily, weekly, monthly, etc)";
			this.ImportScheduledDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 0, 0, 0, 0);
			this.ImportScheduledDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ImportScheduledDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ImportScheduledDescriptionMenuItem.Image")));
			this.ImportScheduledDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ImportScheduledDescriptionMenuItem.LargeImage")));
			this.ImportScheduledDescriptionMenuItem.Name = "ImportScheduledDescriptionMenuItem";
			this.ImportScheduledDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ImportScheduledDescriptionMenuItem.SmallImage")));
			this.ImportScheduledDescriptionMenuItem.Text = "Scheduled Imports";
			this.ImportScheduledDescriptionMenuItem.ToolTip = "Schedule imports to run periodically (daily, weekly, monthly, etc)";
			this.ImportScheduledDescriptionMenuItem.Click += new System.EventHandler(this.ImportScheduledDescriptionMenuItem_Click);
			// 
			// ExportRibbonOrbMenuItem
			// 
			this.ExportRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator11);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ExportExcelRibbonDescriptionMenuItem);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ExportCsvRibbonDescriptionMenuItem);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ExportWordRibbonDescriptionMenuItem);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ExportTxtRibbonDescriptionMenuItem);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ExportHtmlRibbonDescriptionMenuItem);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ExportIIfRibbonDescriptionMenuItem);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ExportProjectXmlRibbonDescriptionMenuItem);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ExportGoogleSheetsRibbonDescriptionMenuItem);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator19);
			this.ExportRibbonOrbMenuItem.DropDownItems.Add(this.ExportScheduledDescriptionMenuItem);
			this.ExportRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExportRibbonOrbMenuItem.Image")));
			this.ExportRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExportRibbonOrbMenuItem.LargeImage")));
			this.ExportRibbonOrbMenuItem.Name = "ExportRibbonOrbMenuItem";
			this.ExportRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExportRibbonOrbMenuItem.SmallImage")));
			this.ExportRibbonOrbMenuItem.Style = System.Windows.Forms.RibbonButtonStyle.SplitDropDown;
			this.ExportRibbonOrbMenuItem.Text = "Export";
			this.ExportRibbonOrbMenuItem.ToolTip = "Create documents from the active content view";
			this.ExportRibbonOrbMenuItem.Click += new System.EventHandler(this.ExportRibbonOrbMenuItem_Click);
			// 
			// ribbonSeparator11
			// 
			this.ribbonSeparator11.Name = "ribbonSeparator11";
			this.ribbonSeparator11.Text = "Export to any of these document types";
			// 
			// ExportExcelRibbonDescriptionMenuItem
			// 
			this.ExportExcelRibbonDescriptionMenuItem.Description = "XLSX format for Microsoft Excel";
			this.ExportExcelRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 45, 273, 28);
			this.ExportExcelRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExportExcelRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExportExcelRibbonDescriptionMenuItem.Image")));
			this.ExportExcelRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExportExcelRibbonDescriptionMenuItem.LargeImage")));
			this.ExportExcelRibbonDescriptionMenuItem.Name = "ExportExcelRibbonDescriptionMenuItem";
			this.ExportExcelRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExportExcelRibbonDescriptionMenuItem.SmallImage")));
			this.ExportExcelRibbonDescriptionMenuItem.Text = "Excel (*.xlsx)";
			this.ExportExcelRibbonDescriptionMenuItem.ToolTip = "Create a new MS Excel document with the current view contents";
			this.ExportExcelRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ExportExcelRibbonDescriptionMenuItem_Click);
			// 
			// ExportCsvRibbonDescriptionMenuItem
			// 
			this.ExportCsvRibbonDescriptionMenuItem.Description = "CSV format for Microsoft Excel";
			this.ExportCsvRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 97, 273, 28);
			this.ExportCsvRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExportCsvRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExportCsvRibbonDescriptionMenuItem.Image")));
			this.ExportCsvRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExportCsvRibbonDescriptionMenuItem.LargeImage")));
			this.ExportCsvRibbonDescriptionMenuItem.Name = "ExportCsvRibbonDescriptionMenuItem";
			this.ExportCsvRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExportCsvRibbonDescriptionMenuItem.SmallImage")));
			this.ExportCsvRibbonDescriptionMenuItem.Text = "Excel (*.csv)";
			this.ExportCsvRibbonDescriptionMenuItem.ToolTip = "Create a new CSV file with the current view contents";
			this.ExportCsvRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ExportCsvRibbonDescriptionMenuItem_Click);
			// 
			// ExportWordRibbonDescriptionMenuItem
			// 
			this.ExportWordRibbonDescriptionMenuItem.Description = "DOCX format for Microsoft Word";
			this.ExportWordRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 149, 273, 28);
			this.ExportWordRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExportWordRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExportWordRibbonDescriptionMenuItem.Image")));
			this.ExportWordRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExportWordRibbonDescriptionMenuItem.LargeImage")));
			this.ExportWordRibbonDescriptionMenuItem.Name = "ExportWordRibbonDescriptionMenuItem";
			this.ExportWordRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExportWordRibbonDescriptionMenuItem.SmallImage")));
			this.ExportWordRibbonDescriptionMenuItem.Text = "Word (*.docx)";
			this.ExportWordRibbonDescriptionMenuItem.ToolTip = "Create a new MS Word document with the current view contents";
			this.ExportWordRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ExportWordRibbonDescriptionMenuItem_Click);
			// 
			// ExportTxtRibbonDescriptionMenuItem
			// 
			this.ExportTxtRibbonDescriptionMenuItem.Description = "Plain text file for Notepad";
			this.ExportTxtRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 201, 273, 28);
			this.ExportTxtRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExportTxtRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExportTxtRibbonDescriptionMenuItem.Image")));
			this.ExportTxtRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExportTxtRibbonDescriptionMenuItem.LargeImage")));
			this.ExportTxtRibbonDescriptionMenuItem.Name = "ExportTxtRibbonDescriptionMenuItem";
			this.ExportTxtRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExportTxtRibbonDescriptionMenuItem.SmallImage")));
			this.ExportTxtRibbonDescriptionMenuItem.Text = "Plain text (*.txt)";
			this.ExportTxtRibbonDescriptionMenuItem.ToolTip = "Create a new text file that can be opened in Notepad";
			this.ExportTxtRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ExportTxtRibbonDescriptionMenuItem_Click);
			// 
			// ExportHtmlRibbonDescriptionMenuItem
			// 
			this.ExportHtmlRibbonDescriptionMenuItem.Description = "HTML format for internet browser";
			this.ExportHtmlRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 253, 273, 28);
			this.ExportHtmlRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExportHtmlRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExportHtmlRibbonDescriptionMenuItem.Image")));
			this.ExportHtmlRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExportHtmlRibbonDescriptionMenuItem.LargeImage")));
			this.ExportHtmlRibbonDescriptionMenuItem.Name = "ExportHtmlRibbonDescriptionMenuItem";
			this.ExportHtmlRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExportHtmlRibbonDescriptionMenuItem.SmallImage")));
			this.ExportHtmlRibbonDescriptionMenuItem.Text = "Browser file (*.html)";
			this.ExportHtmlRibbonDescriptionMenuItem.ToolTip = "Create a new HTML browser document with the current view contents";
			this.ExportHtmlRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ExportHtmlRibbonDescriptionMenuItem_Click);
			// 
			// ExportIIfRibbonDescriptionMenuItem
			// 
			this.ExportIIfRibbonDescriptionMenuItem.Description = "QuickBooks IIF file for import into employee timesheet";
			this.ExportIIfRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 305, 273, 28);
			this.ExportIIfRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExportIIfRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExportIIfRibbonDescriptionMenuItem.Image")));
			this.ExportIIfRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExportIIfRibbonDescriptionMenuItem.LargeImage")));
			this.ExportIIfRibbonDescriptionMenuItem.Name = "ExportIIfRibbonDescriptionMenuItem";
			this.ExportIIfRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExportIIfRibbonDescriptionMenuItem.SmallImage")));
			this.ExportIIfRibbonDescriptionMenuItem.Text = "QuickBooks Timer file (*.iif)";
			this.ExportIIfRibbonDescriptionMenuItem.ToolTip = "Create a new QB IIF Timer file with the current view contents";
			this.ExportIIfRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ExportIIfRibbonDescriptionMenuItem_Click);
			// 
			// ExportProjectXmlRibbonDescriptionMenuItem
			// 
			this.ExportProjectXmlRibbonDescriptionMenuItem.Description = "MS Project XML (MSPDI) — no MS Project required";
			this.ExportProjectXmlRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 357, 273, 28);
			this.ExportProjectXmlRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExportProjectXmlRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExportProjectXmlRibbonDescriptionMenuItem.Image")));
			this.ExportProjectXmlRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExportProjectXmlRibbonDescriptionMenuItem.LargeImage")));
			this.ExportProjectXmlRibbonDescriptionMenuItem.Name = "ExportProjectXmlRibbonDescriptionMenuItem";
			this.ExportProjectXmlRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExportProjectXmlRibbonDescriptionMenuItem.SmallImage")));
			this.ExportProjectXmlRibbonDescriptionMenuItem.Text = "MS Project XML Tasks (*.xml)";
			this.ExportProjectXmlRibbonDescriptionMenuItem.ToolTip = "Create a new MS Project XML document with the current view contents";
			this.ExportProjectXmlRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ExportProjectXmlRibbonDescriptionMenuItem_Click);
            // 
            // ExportGoogleSheetsRibbonDescriptionMenuItem
            // 
            this.ExportGoogleSheetsRibbonDescriptionMenuItem.Description = "Export the current view to a Google Sheet";
            this.ExportGoogleSheetsRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle(33, 461, 273, 28);
            this.ExportGoogleSheetsRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
            this.ExportGoogleSheetsRibbonDescriptionMenuItem.Name = "ExportGoogleSheetsRibbonDescriptionMenuItem";
            this.ExportGoogleSheetsRibbonDescriptionMenuItem.Text = "Google Sheets";
            this.ExportGoogleSheetsRibbonDescriptionMenuItem.ToolTip = "Export the current view to a Google Sheet";
            this.ExportGoogleSheetsRibbonDescriptionMenuItem.Click += new System.EventHandler(this.ExportGoogleSheetsRibbonDescriptionMenuItem_Click);
            // 
            // ribbonSeparator19
            // 
            this.ribbonSeparator19.Name = "ribbonSeparator19";
            // 
			// ExportScheduledDescriptionMenuItem
			// 
			this.ExportScheduledDescriptionMenuItem.Description = "Schedule exports to run periodically (daily, weekly, monthly, etc)";
			this.ExportScheduledDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 0, 0, 0, 0);
			this.ExportScheduledDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExportScheduledDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExportScheduledDescriptionMenuItem.Image")));
			this.ExportScheduledDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExportScheduledDescriptionMenuItem.LargeImage")));
			this.ExportScheduledDescriptionMenuItem.Name = "ExportScheduledDescriptionMenuItem";
			this.ExportScheduledDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExportScheduledDescriptionMenuItem.SmallImage")));
			this.ExportScheduledDescriptionMenuItem.Text = "Scheduled Exports";
			this.ExportScheduledDescriptionMenuItem.ToolTip = "Schedule exports to run periodically (daily, weekly, monthly, etc)";
			this.ExportScheduledDescriptionMenuItem.Click += new System.EventHandler(this.ExportScheduledDescriptionMenuItem_Click);
			// 
			// ribbonSeparator1
			// 
			this.ribbonSeparator1.Name = "ribbonSeparator1";
			// 
			// OptionsRibbonOrbMenuItem
			// 
			this.OptionsRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator15);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.ribbonLabel3);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.EditGridNameRibbonCheckBox);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.LoginAtStartupRibbonCheckBox);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.ShowToasterMessagesRibbonCheckBox);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.ribbonLabel6);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator17);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.ribbonLabel4);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.HoursFmtRibbonLabel);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.HoursFmtRibbonComboBox);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.MileageRateRibbonLabel);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.DefaultMileageRibbonTextBox);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.ribbonLabel7);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator18);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.ribbonLabel8);
			this.OptionsRibbonOrbMenuItem.DropDownItems.Add(this.EmailSetupRibbonDescriptionMenuItem);
			this.OptionsRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("OptionsRibbonOrbMenuItem.Image")));
			this.OptionsRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("OptionsRibbonOrbMenuItem.LargeImage")));
			this.OptionsRibbonOrbMenuItem.Name = "OptionsRibbonOrbMenuItem";
			this.OptionsRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("OptionsRibbonOrbMenuItem.SmallImage")));
			this.OptionsRibbonOrbMenuItem.Style = System.Windows.Forms.RibbonButtonStyle.SplitDropDown;
			this.OptionsRibbonOrbMenuItem.Text = "Options";
			this.OptionsRibbonOrbMenuItem.ToolTip = "FenmeNex program options";
			// 
			// ribbonSeparator15
			// 
			this.ribbonSeparator15.Name = "ribbonSeparator15";
			this.ribbonSeparator15.Text = "Program Options";
			// 
			// ribbonLabel3
			// 
			this.ribbonLabel3.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.ribbonLabel3.Name = "ribbonLabel3";
			this.ribbonLabel3.Text = " ";
			// 
			// EditGridNameRibbonCheckBox
			// 
			this.EditGridNameRibbonCheckBox.Name = "EditGridNameRibbonCheckBox";
			this.EditGridNameRibbonCheckBox.Text = "Allow editing grid name cells";
			this.EditGridNameRibbonCheckBox.ToolTip = "Change the text in grid \'Name\' columns";
			this.EditGridNameRibbonCheckBox.CheckBoxCheckChanged += new System.EventHandler(this.EditGridNameRibbonCheckBox_CheckBoxCheckChanged);
			// 
			// LoginAtStartupRibbonCheckBox
			// 
			this.LoginAtStartupRibbonCheckBox.Name = "LoginAtStartupRibbonCheckBox";
			this.LoginAtStartupRibbonCheckBox.Text = "Prompt for login at startup";
			this.LoginAtStartupRibbonCheckBox.ToolTip = "Ask for login information every time the program opens";
			this.LoginAtStartupRibbonCheckBox.CheckBoxCheckChanged += new System.EventHandler(this.LoginAtStartupRibbonCheckBox_CheckBoxCheckChanged);
			// 
			// ShowToasterMessagesRibbonCheckBox
			// 
			this.ShowToasterMessagesRibbonCheckBox.Name = "ShowToasterMessagesRibbonCheckBox";
			this.ShowToasterMessagesRibbonCheckBox.Text = "Display Toaster Messages";
			this.ShowToasterMessagesRibbonCheckBox.ToolTip = "Show pop-up toast notifications for informational and success messages";
			this.ShowToasterMessagesRibbonCheckBox.CheckBoxCheckChanged += new System.EventHandler(this.ShowToasterMessagesRibbonCheckBox_CheckBoxCheckChanged);
			// 
			// ribbonLabel6
			// 
			this.ribbonLabel6.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.ribbonLabel6.Name = "ribbonLabel6";
			this.ribbonLabel6.Text = " ";
			// 
			// ribbonSeparator17
			// 
			this.ribbonSeparator17.Name = "ribbonSeparator17";
			this.ribbonSeparator17.Text = "Defaults";
			// 
			// ribbonLabel4
			// 
			this.ribbonLabel4.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.ribbonLabel4.Name = "ribbonLabel4";
			this.ribbonLabel4.Text = " ";
			// 
			// HoursFmtRibbonLabel
			// 
			this.HoursFmtRibbonLabel.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.HoursFmtRibbonLabel.Name = "HoursFmtRibbonLabel";
			this.HoursFmtRibbonLabel.Text = "Display hours";
			// 
			// HoursFmtRibbonComboBox
			// 
			this.HoursFmtRibbonComboBox.LabelWidth = 250;
			this.HoursFmtRibbonComboBox.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.HoursFmtRibbonComboBox.Name = "HoursFmtRibbonComboBox";
			this.HoursFmtRibbonComboBox.SelectedIndex = -1;
			this.HoursFmtRibbonComboBox.Text = "";
			this.HoursFmtRibbonComboBox.TextBoxText = "";
			this.HoursFmtRibbonComboBox.TextBoxWidth = 250;
			this.HoursFmtRibbonComboBox.DropDownItemClicked += new System.Windows.Forms.RibbonComboBox.RibbonItemEventHandler(this.HoursFmtRibbonComboBox_DropDownItemClicked);
			// 
			// MileageRateRibbonLabel
			// 
			this.MileageRateRibbonLabel.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.MileageRateRibbonLabel.Name = "MileageRateRibbonLabel";
			this.MileageRateRibbonLabel.Text = "Default mileage rate for expenses";
			// 
			// DefaultMileageRibbonTextBox
			// 
			this.DefaultMileageRibbonTextBox.LabelWidth = 100;
			this.DefaultMileageRibbonTextBox.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.DefaultMileageRibbonTextBox.Name = "DefaultMileageRibbonTextBox";
			this.DefaultMileageRibbonTextBox.Text = "";
			this.DefaultMileageRibbonTextBox.TextBoxText = "";
			this.DefaultMileageRibbonTextBox.TextBoxTextChanged += new System.EventHandler(this.DefaultMileageRibbonTextBox_TextBoxTextChanged);
			// 
			// ribbonLabel7
			// 
			this.ribbonLabel7.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.ribbonLabel7.Name = "ribbonLabel7";
			this.ribbonLabel7.Text = " ";
			// 
			// ribbonSeparator18
			// 
			this.ribbonSeparator18.Name = "ribbonSeparator18";
			this.ribbonSeparator18.Text = "Email Setup";
			this.ribbonSeparator18.ToolTip = "Outgoing mail server settings for email notifications";
			// 
			// ribbonLabel8
			// 
			this.ribbonLabel8.MinSizeMode = System.Windows.Forms.RibbonElementSizeMode.DropDown;
			this.ribbonLabel8.Name = "ribbonLabel8";
			this.ribbonLabel8.Text = " ";
			// 
			// EmailSetupRibbonDescriptionMenuItem
			// 
			this.EmailSetupRibbonDescriptionMenuItem.Description = "Set up outgoing mail server for email notifications";
			this.EmailSetupRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 267, 273, 28);
			this.EmailSetupRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.EmailSetupRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("EmailSetupRibbonDescriptionMenuItem.Image")));
			this.EmailSetupRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("EmailSetupRibbonDescriptionMenuItem.LargeImage")));
			this.EmailSetupRibbonDescriptionMenuItem.Name = "EmailSetupRibbonDescriptionMenuItem";
			this.EmailSetupRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("EmailSetupRibbonDescriptionMenuItem.SmallImage")));
			this.EmailSetupRibbonDescriptionMenuItem.Text = "Email Setup";
			this.EmailSetupRibbonDescriptionMenuItem.Click += new System.EventHandler(this.EmailSetupRibbonDescriptionMenuItem_Click);
			// 
			// AboutRibbonOrbMenuItem
			// 
			this.AboutRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.AboutRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator8);
			this.AboutRibbonOrbMenuItem.DropDownItems.Add(this.AboutWebsiteRibbonDescriptionMenuItem);
			this.AboutRibbonOrbMenuItem.DropDownItems.Add(this.AboutVideosRibbonDescriptionMenuItem);
			this.AboutRibbonOrbMenuItem.DropDownItems.Add(this.AboutSupportRibbonDescriptionMenuItem);
			this.AboutRibbonOrbMenuItem.DropDownItems.Add(this.AboutBuyNowRibbonDescriptionMenuItem);
			this.AboutRibbonOrbMenuItem.DropDownItems.Add(this.AboutUpdatesRibbonDescriptionMenuItem);
			this.AboutRibbonOrbMenuItem.DropDownItems.Add(this.ribbonSeparator12);
			this.AboutRibbonOrbMenuItem.DropDownItems.Add(this.AboutVersionRibbonDescriptionMenuItem);
			this.AboutRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("AboutRibbonOrbMenuItem.Image")));
			this.AboutRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("AboutRibbonOrbMenuItem.LargeImage")));
			this.AboutRibbonOrbMenuItem.Name = "AboutRibbonOrbMenuItem";
			this.AboutRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("AboutRibbonOrbMenuItem.SmallImage")));
			this.AboutRibbonOrbMenuItem.Style = System.Windows.Forms.RibbonButtonStyle.SplitDropDown;
			this.AboutRibbonOrbMenuItem.Text = "About FenmeNex";
			this.AboutRibbonOrbMenuItem.ToolTip = "Version and contact info";
			this.AboutRibbonOrbMenuItem.Click += new System.EventHandler(this.AboutRibbonOrbMenuItem_Click);
			// 
			// ribbonSeparator8
			// 
			this.ribbonSeparator8.Name = "ribbonSeparator8";
			this.ribbonSeparator8.Text = "Learn more about FenmeNex®";
			// 
			// AboutWebsiteRibbonDescriptionMenuItem
			// 
			this.AboutWebsiteRibbonDescriptionMenuItem.Description = "Learn more at the website";
			this.AboutWebsiteRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 45, 273, 28);
			this.AboutWebsiteRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.AboutWebsiteRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("AboutWebsiteRibbonDescriptionMenuItem.Image")));
			this.AboutWebsiteRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("AboutWebsiteRibbonDescriptionMenuItem.LargeImage")));
			this.AboutWebsiteRibbonDescriptionMenuItem.Name = "AboutWebsiteRibbonDescriptionMenuItem";
			this.AboutWebsiteRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("AboutWebsiteRibbonDescriptionMenuItem.SmallImage")));
			this.AboutWebsiteRibbonDescriptionMenuItem.Text = "Visit Website";
			this.AboutWebsiteRibbonDescriptionMenuItem.ToolTip = "Open the FenmeNex website in a browser";
			this.AboutWebsiteRibbonDescriptionMenuItem.Click += new System.EventHandler(this.AboutWebsiteRibbonDescriptionMenuItem_Click);
			// 
			// AboutVideosRibbonDescriptionMenuItem
			// 
			this.AboutVideosRibbonDescriptionMenuItem.Description = "Learn how to use FenmeNex with videos";
			this.AboutVideosRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 97, 273, 28);
			this.AboutVideosRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.AboutVideosRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("AboutVideosRibbonDescriptionMenuItem.Image")));
			this.AboutVideosRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("AboutVideosRibbonDescriptionMenuItem.LargeImage")));
			this.AboutVideosRibbonDescriptionMenuItem.Name = "AboutVideosRibbonDescriptionMenuItem";
			this.AboutVideosRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("AboutVideosRibbonDescriptionMenuItem.SmallImage")));
			this.AboutVideosRibbonDescriptionMenuItem.Text = "Video Tutorials";
			this.AboutVideosRibbonDescriptionMenuItem.ToolTip = "Open the FenmeNex videos page in a browser";
			this.AboutVideosRibbonDescriptionMenuItem.Click += new System.EventHandler(this.AboutVideosRibbonDescriptionMenuItem_Click);
			// 
			// AboutSupportRibbonDescriptionMenuItem
			// 
			this.AboutSupportRibbonDescriptionMenuItem.Description = "Contact us for technical or sales support";
			this.AboutSupportRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 149, 273, 28);
			this.AboutSupportRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.AboutSupportRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("AboutSupportRibbonDescriptionMenuItem.Image")));
			this.AboutSupportRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("AboutSupportRibbonDescriptionMenuItem.LargeImage")));
			this.AboutSupportRibbonDescriptionMenuItem.Name = "AboutSupportRibbonDescriptionMenuItem";
			this.AboutSupportRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("AboutSupportRibbonDescriptionMenuItem.SmallImage")));
			this.AboutSupportRibbonDescriptionMenuItem.Text = "Get Support";
			this.AboutSupportRibbonDescriptionMenuItem.ToolTip = "Open the FenmeNex Contact page in a browser";
			this.AboutSupportRibbonDescriptionMenuItem.Click += new System.EventHandler(this.AboutSupportRibbonDescriptionMenuItem_Click);
			// 
			// AboutBuyNowRibbonDescriptionMenuItem
			// 
			this.AboutBuyNowRibbonDescriptionMenuItem.Description = "Sign up for FenmeNex";
			this.AboutBuyNowRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 201, 273, 28);
			this.AboutBuyNowRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.AboutBuyNowRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("AboutBuyNowRibbonDescriptionMenuItem.Image")));
			this.AboutBuyNowRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("AboutBuyNowRibbonDescriptionMenuItem.LargeImage")));
			this.AboutBuyNowRibbonDescriptionMenuItem.Name = "AboutBuyNowRibbonDescriptionMenuItem";
			this.AboutBuyNowRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("AboutBuyNowRibbonDescriptionMenuItem.SmallImage")));
			this.AboutBuyNowRibbonDescriptionMenuItem.Text = "Buy Now!";
			this.AboutBuyNowRibbonDescriptionMenuItem.ToolTip = "Buy FenmeNex licenses now!";
			this.AboutBuyNowRibbonDescriptionMenuItem.Click += new System.EventHandler(this.AboutBuyNowRibbonDescriptionMenuItem_Click);
			// 
			// AboutUpdatesRibbonDescriptionMenuItem
			// 
			this.AboutUpdatesRibbonDescriptionMenuItem.Description = "Check for updates to the program";
			this.AboutUpdatesRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 253, 273, 28);
			this.AboutUpdatesRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.AboutUpdatesRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("AboutUpdatesRibbonDescriptionMenuItem.Image")));
			this.AboutUpdatesRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("AboutUpdatesRibbonDescriptionMenuItem.LargeImage")));
			this.AboutUpdatesRibbonDescriptionMenuItem.Name = "AboutUpdatesRibbonDescriptionMenuItem";
			this.AboutUpdatesRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("AboutUpdatesRibbonDescriptionMenuItem.SmallImage")));
			this.AboutUpdatesRibbonDescriptionMenuItem.Text = "Check For Updates";
			this.AboutUpdatesRibbonDescriptionMenuItem.ToolTip = "Check for new program updates for download";
			this.AboutUpdatesRibbonDescriptionMenuItem.Click += new System.EventHandler(this.AboutUpdatesRibbonDescriptionMenuItem_Click);
			// 
			// ribbonSeparator12
			// 
			this.ribbonSeparator12.Name = "ribbonSeparator12";
			// 
			// AboutVersionRibbonDescriptionMenuItem
			// 
			this.AboutVersionRibbonDescriptionMenuItem.Description = "Display version, copyright and program details";
			this.AboutVersionRibbonDescriptionMenuItem.DescriptionBounds = new System.Drawing.Rectangle( 33, 307, 273, 28);
			this.AboutVersionRibbonDescriptionMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.AboutVersionRibbonDescriptionMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("AboutVersionRibbonDescriptionMenuItem.Image")));
			this.AboutVersionRibbonDescriptionMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("AboutVersionRibbonDescriptionMenuItem.LargeImage")));
			this.AboutVersionRibbonDescriptionMenuItem.Name = "AboutVersionRibbonDescriptionMenuItem";
			this.AboutVersionRibbonDescriptionMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("AboutVersionRibbonDescriptionMenuItem.SmallImage")));
			this.AboutVersionRibbonDescriptionMenuItem.Text = "FenmeNex Version 2023";
			this.AboutVersionRibbonDescriptionMenuItem.ToolTip = "Version, copyright, and program information";
			this.AboutVersionRibbonDescriptionMenuItem.Click += new System.EventHandler(this.AboutVersionRibbonDescriptionMenuItem_Click);
			// 
			// ribbonSeparator16
			// 
			this.ribbonSeparator16.Name = "ribbonSeparator16";
			// 
			// ExitRibbonOrbMenuItem
			// 
			this.ExitRibbonOrbMenuItem.DropDownArrowDirection = System.Windows.Forms.RibbonArrowDirection.Left;
			this.ExitRibbonOrbMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ExitRibbonOrbMenuItem.Image")));
			this.ExitRibbonOrbMenuItem.LargeImage = ((System.Drawing.Image)(resources.GetObject("ExitRibbonOrbMenuItem.LargeImage")));
			this.ExitRibbonOrbMenuItem.Name = "ExitRibbonOrbMenuItem";
			this.ExitRibbonOrbMenuItem.SmallImage = ((System.Drawing.Image)(resources.GetObject("ExitRibbonOrbMenuItem.SmallImage")));
			this.ExitRibbonOrbMenuItem.Text = "Exit";
			this.ExitRibbonOrbMenuItem.ToolTip = "Close the program";
			this.ExitRibbonOrbMenuItem.Click += new System.EventHandler(this.ExitRibbonOrbMenuItem_Click);
			// 
			// ribbonButton1
			// 
			this.ribbonButton1.Image = ((System.Drawing.Image)(resources.GetObject("ribbonButton1.Image")));
			this.ribbonButton1.LargeImage = ((System.Drawing.Image)(resources.GetObject("ribbonButton1.LargeImage")));
			this.ribbonButton1.MaxSizeMode = System.Windows.Forms.RibbonElementSizeMode.Compact;
			this.ribbonButton1.Name = "ribbonButton1";
			this.ribbonButton1.SmallImage = ((System.Drawing.Image)(resources.GetObject("ribbonButton1.SmallImage")));
			this.ribbonButton1.Text = "ribbonButton1";
			// 
			// HomeRibbonTab
			// 
			this.HomeRibbonTab.Name = "HomeRibbonTab";
			this.HomeRibbonTab.Panels.Add(this.ribbonPanel3);
			this.HomeRibbonTab.Panels.Add(this.ribbonPanel9);
			this.HomeRibbonTab.Panels.Add(this.ribbonPanel10);
			this.HomeRibbonTab.Panels.Add(this.LoginItemsRibbonPanel);
			this.HomeRibbonTab.Text = "HOME";
			// 
			// ribbonPanel3
			// 
			this.ribbonPanel3.ButtonMoreEnabled = false;
			this.ribbonPanel3.ButtonMoreVisible = false;
			this.ribbonPanel3.Items.Add(this.Home_HomeRibbonButton);
			this.ribbonPanel3.Items.Add(this.Home_HomeAllViewsRibbonButton);
			this.ribbonPanel3.Items.Add(this.HomeRefreshRibbonButton);
			this.ribbonPanel3.Name = "ribbonPanel3";
			this.ribbonPanel3.Text = "Home";
			// 
			// Home_HomeRibbonButton
			// 
			this.Home_HomeRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("Home_HomeRibbonButton.Image")));
			this.Home_HomeRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("Home_HomeRibbonButton.LargeImage")));
			this.Home_HomeRibbonButton.Name = "Home_HomeRibbonButton";
			this.Home_HomeRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("Home_HomeRibbonButton.SmallImage")));
			this.Home_HomeRibbonButton.Text = "Home";
			this.Home_HomeRibbonButton.ToolTip = "Build your own launch screen";
			this.Home_HomeRibbonButton.Click += new System.EventHandler(this.Home_HomeRibbonButton_Click);
			// 
			// Home_HomeAllViewsRibbonButton
			// 
			this.Home_HomeAllViewsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("Home_HomeAllViewsRibbonButton.Image")));
			this.Home_HomeAllViewsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("Home_HomeAllViewsRibbonButton.LargeImage")));
			this.Home_HomeAllViewsRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.Home_HomeAllViewsRibbonButton.Name = "Home_HomeAllViewsRibbonButton";
			this.Home_HomeAllViewsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("Home_HomeAllViewsRibbonButton.SmallImage")));
			this.Home_HomeAllViewsRibbonButton.Text = "Home (All Views)";
			this.Home_HomeAllViewsRibbonButton.ToolTip = "Launch views for projects, users, tasks, etc.";
			this.Home_HomeAllViewsRibbonButton.Click += new System.EventHandler(this.Home_HomeAllViewsRibbonButton_Click);
			// 
			// HomeRefreshRibbonButton
			// 
			this.HomeRefreshRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("HomeRefreshRibbonButton.Image")));
			this.HomeRefreshRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("HomeRefreshRibbonButton.LargeImage")));
			this.HomeRefreshRibbonButton.Name = "HomeRefreshRibbonButton";
			this.HomeRefreshRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("HomeRefreshRibbonButton.SmallImage")));
			this.HomeRefreshRibbonButton.Text = "Refresh";
			this.HomeRefreshRibbonButton.ToolTip = "Refresh the content of the current view";
			this.HomeRefreshRibbonButton.Click += new System.EventHandler(this.HomeRefreshRibbonButton_Click);
			// 
			// ribbonPanel9
			// 
			this.ribbonPanel9.ButtonMoreVisible = false;
			this.ribbonPanel9.Items.Add(this.SearchRibbonButton);
			this.ribbonPanel9.Name = "ribbonPanel9";
			this.ribbonPanel9.Text = "Search";
			// 
			// SearchRibbonButton
			// 
			this.SearchRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("SearchRibbonButton.Image")));
			this.SearchRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("SearchRibbonButton.LargeImage")));
			this.SearchRibbonButton.Name = "SearchRibbonButton";
			this.SearchRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("SearchRibbonButton.SmallImage")));
			this.SearchRibbonButton.Text = "Search";
			this.SearchRibbonButton.ToolTip = "Search the current view";
			this.SearchRibbonButton.Click += new System.EventHandler(this.SearchRibbonButton_Click);
			// 
			// ribbonPanel10
			// 
			this.ribbonPanel10.ButtonMoreVisible = false;
			this.ribbonPanel10.Items.Add(this.StWebsiteRibbonButton);
			this.ribbonPanel10.Items.Add(this.YouTubeRibbonButton);
			this.ribbonPanel10.Items.Add(this.SupportRibbonButton);
			this.ribbonPanel10.Name = "ribbonPanel10";
			this.ribbonPanel10.Text = "FenmeNex";
			// 
			// StWebsiteRibbonButton
			// 
			this.StWebsiteRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("StWebsiteRibbonButton.Image")));
			this.StWebsiteRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("StWebsiteRibbonButton.LargeImage")));
			this.StWebsiteRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.StWebsiteRibbonButton.Name = "StWebsiteRibbonButton";
			this.StWebsiteRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("StWebsiteRibbonButton.SmallImage")));
			this.StWebsiteRibbonButton.Text = "FenmeNex Website";
			this.StWebsiteRibbonButton.ToolTip = "Open the FenmeNex website in a browser";
			this.StWebsiteRibbonButton.Click += new System.EventHandler(this.StWebsiteRibbonButton_Click);
			// 
			// YouTubeRibbonButton
			// 
			this.YouTubeRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("YouTubeRibbonButton.Image")));
			this.YouTubeRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("YouTubeRibbonButton.LargeImage")));
			this.YouTubeRibbonButton.Name = "YouTubeRibbonButton";
			this.YouTubeRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("YouTubeRibbonButton.SmallImage")));
			this.YouTubeRibbonButton.Text = "YouTube";
			this.YouTubeRibbonButton.ToolTip = "Open the FenmeNex YouTube channel in a browser";
			this.YouTubeRibbonButton.Click += new System.EventHandler(this.YouTubeRibbonButton_Click);
			// 
			// SupportRibbonButton
			// 
			this.SupportRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("SupportRibbonButton.Image")));
			this.SupportRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("SupportRibbonButton.LargeImage")));
			this.SupportRibbonButton.Name = "SupportRibbonButton";
			this.SupportRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("SupportRibbonButton.SmallImage")));
			this.SupportRibbonButton.Text = "Support";
			this.SupportRibbonButton.ToolTip = "Open the FenmeNex Contact page";
			this.SupportRibbonButton.Click += new System.EventHandler(this.SupportRibbonButton_Click);
			// 
			// LoginItemsRibbonPanel
			// 
			this.LoginItemsRibbonPanel.ButtonMoreVisible = false;
			this.LoginItemsRibbonPanel.Items.Add(this.LoginUserRibbonButton);
			this.LoginItemsRibbonPanel.Items.Add(this.LoginPasswordRibbonButton);
			this.LoginItemsRibbonPanel.Name = "LoginItemsRibbonPanel";
			this.LoginItemsRibbonPanel.Text = "Login";
			// 
			// LoginUserRibbonButton
			// 
			this.LoginUserRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("LoginUserRibbonButton.Image")));
			this.LoginUserRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("LoginUserRibbonButton.LargeImage")));
			this.LoginUserRibbonButton.Name = "LoginUserRibbonButton";
			this.LoginUserRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("LoginUserRibbonButton.SmallImage")));
			this.LoginUserRibbonButton.Text = "Username";
			this.LoginUserRibbonButton.ToolTip = "The person currently using the program";
			this.LoginUserRibbonButton.Click += new System.EventHandler(this.LoginUserRibbonButton_Click);
			// 
			// LoginPasswordRibbonButton
			// 
			this.LoginPasswordRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("LoginPasswordRibbonButton.Image")));
			this.LoginPasswordRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("LoginPasswordRibbonButton.LargeImage")));
			this.LoginPasswordRibbonButton.Name = "LoginPasswordRibbonButton";
			this.LoginPasswordRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("LoginPasswordRibbonButton.SmallImage")));
			this.LoginPasswordRibbonButton.Text = "Change Password";
			this.LoginPasswordRibbonButton.ToolTip = "Change your own password";
			this.LoginPasswordRibbonButton.Click += new System.EventHandler(this.LoginPasswordRibbonButton_Click);
			// 
			// InsertRibbonTab
			// 
			this.InsertRibbonTab.Name = "InsertRibbonTab";
			this.InsertRibbonTab.Panels.Add(this.InsertItemsRibbonPanel);
			this.InsertRibbonTab.Text = "INSERT";
			// 
			// InsertItemsRibbonPanel
			// 
			this.InsertItemsRibbonPanel.ButtonMoreVisible = false;
			this.InsertItemsRibbonPanel.Items.Add(this.InsertProjectAssistantRibbonButton);
			this.InsertItemsRibbonPanel.Items.Add(this.ribbonSeparator5);
			this.InsertItemsRibbonPanel.Items.Add(this.InsertTimeLogRibbonButton);
			this.InsertItemsRibbonPanel.Items.Add(this.InsertProjectTaskRibbonButton);
			this.InsertItemsRibbonPanel.Items.Add(this.InsertExpenseRibbonButton);
			this.InsertItemsRibbonPanel.Items.Add(this.ribbonSeparator4);
			this.InsertItemsRibbonPanel.Items.Add(this.InsertTimeOffRibbonButton);
			this.InsertItemsRibbonPanel.Items.Add(this.InsertInvoiceRibbonButton);
			this.InsertItemsRibbonPanel.Items.Add(this.InsertExpenseTemplateRibbonButton);
			this.InsertItemsRibbonPanel.Name = "InsertItemsRibbonPanel";
			this.InsertItemsRibbonPanel.Text = "Items";
			// 
			// InsertProjectAssistantRibbonButton
			// 
			this.InsertProjectAssistantRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("InsertProjectAssistantRibbonButton.Image")));
			this.InsertProjectAssistantRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("InsertProjectAssistantRibbonButton.LargeImage")));
			this.InsertProjectAssistantRibbonButton.Name = "InsertProjectAssistantRibbonButton";
			this.InsertProjectAssistantRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("InsertProjectAssistantRibbonButton.SmallImage")));
			this.InsertProjectAssistantRibbonButton.Text = "New Project";
			this.InsertProjectAssistantRibbonButton.ToolTip = "Add a new project, work order or job";
			this.InsertProjectAssistantRibbonButton.Click += new System.EventHandler(this.InsertProjectAssistantRibbonButton_Click);
			// 
			// ribbonSeparator5
			// 
			this.ribbonSeparator5.Name = "ribbonSeparator5";
			// 
			// InsertTimeLogRibbonButton
			// 
			this.InsertTimeLogRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("InsertTimeLogRibbonButton.Image")));
			this.InsertTimeLogRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("InsertTimeLogRibbonButton.LargeImage")));
			this.InsertTimeLogRibbonButton.Name = "InsertTimeLogRibbonButton";
			this.InsertTimeLogRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("InsertTimeLogRibbonButton.SmallImage")));
			this.InsertTimeLogRibbonButton.Text = "New Time Record";
			this.InsertTimeLogRibbonButton.ToolTip = "Add a new time record for work you have performed";
			this.InsertTimeLogRibbonButton.Click += new System.EventHandler(this.InsertTimeLogRibbonButton_Click);
			// 
			// InsertProjectTaskRibbonButton
			// 
			this.InsertProjectTaskRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("InsertProjectTaskRibbonButton.Image")));
			this.InsertProjectTaskRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("InsertProjectTaskRibbonButton.LargeImage")));
			this.InsertProjectTaskRibbonButton.Name = "InsertProjectTaskRibbonButton";
			this.InsertProjectTaskRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("InsertProjectTaskRibbonButton.SmallImage")));
			this.InsertProjectTaskRibbonButton.Text = "New Project Task";
			this.InsertProjectTaskRibbonButton.ToolTip = "Add a new task you\'ll work on";
			this.InsertProjectTaskRibbonButton.Click += new System.EventHandler(this.InsertProjectTaskRibbonButton_Click);
			// 
			// InsertExpenseRibbonButton
			// 
			this.InsertExpenseRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("InsertExpenseRibbonButton.Image")));
			this.InsertExpenseRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("InsertExpenseRibbonButton.LargeImage")));
			this.InsertExpenseRibbonButton.Name = "InsertExpenseRibbonButton";
			this.InsertExpenseRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("InsertExpenseRibbonButton.SmallImage")));
			this.InsertExpenseRibbonButton.Text = "New Expense";
			this.InsertExpenseRibbonButton.ToolTip = "Add a new expense record for items you used or purchased";
			this.InsertExpenseRibbonButton.Click += new System.EventHandler(this.InsertExpenseRibbonButton_Click);
			// 
			// ribbonSeparator4
			// 
			this.ribbonSeparator4.Name = "ribbonSeparator4";
			// 
			// InsertTimeOffRibbonButton
			// 
			this.InsertTimeOffRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("InsertTimeOffRibbonButton.Image")));
			this.InsertTimeOffRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("InsertTimeOffRibbonButton.LargeImage")));
			this.InsertTimeOffRibbonButton.Name = "InsertTimeOffRibbonButton";
			this.InsertTimeOffRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("InsertTimeOffRibbonButton.SmallImage")));
			this.InsertTimeOffRibbonButton.Text = "New Time Off Request";
			this.InsertTimeOffRibbonButton.ToolTip = "Submit a new request for time off (vacation, training, etc)";
			this.InsertTimeOffRibbonButton.Click += new System.EventHandler(this.InsertTimeOffRibbonButton_Click);
			// 
			// InsertInvoiceRibbonButton
			// 
			this.InsertInvoiceRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("InsertInvoiceRibbonButton.Image")));
			this.InsertInvoiceRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("InsertInvoiceRibbonButton.LargeImage")));
			this.InsertInvoiceRibbonButton.Name = "InsertInvoiceRibbonButton";
			this.InsertInvoiceRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("InsertInvoiceRibbonButton.SmallImage")));
			this.InsertInvoiceRibbonButton.Text = "New Invoice";
			this.InsertInvoiceRibbonButton.ToolTip = "Send an invoice to your customer containing time and expenses";
			this.InsertInvoiceRibbonButton.Click += new System.EventHandler(this.InsertInvoiceRibbonButton_Click);
			// 
			// InsertExpenseTemplateRibbonButton
			// 
			this.InsertExpenseTemplateRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("InsertExpenseTemplateRibbonButton.Image")));
			this.InsertExpenseTemplateRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("InsertExpenseTemplateRibbonButton.LargeImage")));
			this.InsertExpenseTemplateRibbonButton.Name = "InsertExpenseTemplateRibbonButton";
			this.InsertExpenseTemplateRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("InsertExpenseTemplateRibbonButton.SmallImage")));
			this.InsertExpenseTemplateRibbonButton.Text = "New Expense Template";
			this.InsertExpenseTemplateRibbonButton.ToolTip = "Add a new expense template for frequently used items";
			this.InsertExpenseTemplateRibbonButton.Click += new System.EventHandler(this.InsertExpenseTemplateRibbonButton_Click);
			// 
			// TimerRibbonTab
			// 
			this.TimerRibbonTab.Name = "TimerRibbonTab";
			this.TimerRibbonTab.Panels.Add(this.ribbonPanel4);
			this.TimerRibbonTab.Panels.Add(this.ribbonPanel5);
			this.TimerRibbonTab.Panels.Add(this.ribbonPanel6);
			this.TimerRibbonTab.Panels.Add(this.ribbonPanel8);
			this.TimerRibbonTab.Text = "TIMER";
			this.TimerRibbonTab.ActiveChanged += new System.EventHandler(this.TimerRibbonTab_ActiveChanged);
			// 
			// ribbonPanel4
			// 
			this.ribbonPanel4.ButtonMoreEnabled = false;
			this.ribbonPanel4.ButtonMoreVisible = false;
			this.ribbonPanel4.Items.Add(this.StartTimerRibbonButton);
			this.ribbonPanel4.Items.Add(this.StartTimerBarcodesRibbonButton);
			this.ribbonPanel4.Name = "ribbonPanel4";
			this.ribbonPanel4.Text = "Start Timer";
			// 
			// StartTimerRibbonButton
			// 
			this.StartTimerRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("StartTimerRibbonButton.Image")));
			this.StartTimerRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("StartTimerRibbonButton.LargeImage")));
			this.StartTimerRibbonButton.MinimumSize = new System.Drawing.Size(75, 0);
			this.StartTimerRibbonButton.Name = "StartTimerRibbonButton";
			this.StartTimerRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("StartTimerRibbonButton.SmallImage")));
			this.StartTimerRibbonButton.Text = "Start Timer";
			this.StartTimerRibbonButton.ToolTip = "Start a timer for work you are performing now";
			this.StartTimerRibbonButton.Click += new System.EventHandler(this.StartTimerRibbonButton_Click);
			// 
			// StartTimerBarcodesRibbonButton
			// 
			this.StartTimerBarcodesRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("StartTimerBarcodesRibbonButton.Image")));
			this.StartTimerBarcodesRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("StartTimerBarcodesRibbonButton.LargeImage")));
			this.StartTimerBarcodesRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.StartTimerBarcodesRibbonButton.Name = "StartTimerBarcodesRibbonButton";
			this.StartTimerBarcodesRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("StartTimerBarcodesRibbonButton.SmallImage")));
			this.StartTimerBarcodesRibbonButton.Text = "Start Timer with Barcodes";
			this.StartTimerBarcodesRibbonButton.ToolTip = "Scan barcodes to record time and materials";
			this.StartTimerBarcodesRibbonButton.Click += new System.EventHandler(this.StartTimerBarcodesRibbonButton_Click);
			// 
			// ribbonPanel5
			// 
			this.ribbonPanel5.ButtonMoreEnabled = false;
			this.ribbonPanel5.ButtonMoreVisible = false;
			this.ribbonPanel5.Items.Add(this.StopTimerRibbonButton);
			this.ribbonPanel5.Name = "ribbonPanel5";
			this.ribbonPanel5.Text = "Stop Timer";
			// 
			// StopTimerRibbonButton
			// 
			this.StopTimerRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("StopTimerRibbonButton.Image")));
			this.StopTimerRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("StopTimerRibbonButton.LargeImage")));
			this.StopTimerRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.StopTimerRibbonButton.Name = "StopTimerRibbonButton";
			this.StopTimerRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("StopTimerRibbonButton.SmallImage")));
			this.StopTimerRibbonButton.Text = "Stop Timer";
			this.StopTimerRibbonButton.ToolTip = "Stop your timer now";
			this.StopTimerRibbonButton.Click += new System.EventHandler(this.StopTimerRibbonButton_Click);
			// 
			// ribbonPanel6
			// 
			this.ribbonPanel6.ButtonMoreVisible = false;
			this.ribbonPanel6.Items.Add(this.NewTimeLogRibbonButton);
			this.ribbonPanel6.Name = "ribbonPanel6";
			this.ribbonPanel6.Text = "Time Log";
			// 
			// NewTimeLogRibbonButton
			// 
			this.NewTimeLogRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("NewTimeLogRibbonButton.Image")));
			this.NewTimeLogRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("NewTimeLogRibbonButton.LargeImage")));
			this.NewTimeLogRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.NewTimeLogRibbonButton.Name = "NewTimeLogRibbonButton";
			this.NewTimeLogRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("NewTimeLogRibbonButton.SmallImage")));
			this.NewTimeLogRibbonButton.Text = "New Time Log";
			this.NewTimeLogRibbonButton.ToolTip = "Add a new time record for work you performed";
			this.NewTimeLogRibbonButton.Click += new System.EventHandler(this.NewTimeLogRibbonButton_Click);
			// 
			// ribbonPanel8
			// 
			this.ribbonPanel8.ButtonMoreVisible = false;
			this.ribbonPanel8.Items.Add(this.TimerStatusRibbonButton);
			this.ribbonPanel8.Name = "ribbonPanel8";
			this.ribbonPanel8.Text = "Status";
			// 
			// TimerStatusRibbonButton
			// 
			this.TimerStatusRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("TimerStatusRibbonButton.Image")));
			this.TimerStatusRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("TimerStatusRibbonButton.LargeImage")));
			this.TimerStatusRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.TimerStatusRibbonButton.Name = "TimerStatusRibbonButton";
			this.TimerStatusRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("TimerStatusRibbonButton.SmallImage")));
			this.TimerStatusRibbonButton.Text = "Timer Status";
			this.TimerStatusRibbonButton.ToolTip = "Is your timer running now";
			this.TimerStatusRibbonButton.Click += new System.EventHandler(this.TimerStatusRibbonButton_Click);
			// 
			// ToolsRibbonTab
			// 
			this.ToolsRibbonTab.Name = "ToolsRibbonTab";
			this.ToolsRibbonTab.Panels.Add(this.ribbonPanel7);
			this.ToolsRibbonTab.Panels.Add(this.IntegrationItemsRibbonPanel);
			this.ToolsRibbonTab.Panels.Add(this.ribbonPanel14);
			this.ToolsRibbonTab.Text = "TOOLS";
			// 
			// ribbonPanel7
			// 
			this.ribbonPanel7.ButtonMoreVisible = false;
			this.ribbonPanel7.Items.Add(this.Tools_ProjectAssistantRibbonButton);
			this.ribbonPanel7.Items.Add(this.ribbonSeparator3);
			this.ribbonPanel7.Items.Add(this.ProjectsRibbonButton);
			this.ribbonPanel7.Items.Add(this.ClientsRibbonButton);
			this.ribbonPanel7.Items.Add(this.UsersRibbonButton);
			this.ribbonPanel7.Items.Add(this.CategoriesRibbonButton);
			this.ribbonPanel7.Items.Add(this.ribbonSeparator14);
			this.ribbonPanel7.Items.Add(this.ApproveTimeRibbonButton);
			this.ribbonPanel7.Name = "ribbonPanel7";
			this.ribbonPanel7.Text = "Admin";
			// 
			// Tools_ProjectAssistantRibbonButton
			// 
			this.Tools_ProjectAssistantRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("Tools_ProjectAssistantRibbonButton.Image")));
			this.Tools_ProjectAssistantRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("Tools_ProjectAssistantRibbonButton.LargeImage")));
			this.Tools_ProjectAssistantRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.Tools_ProjectAssistantRibbonButton.Name = "Tools_ProjectAssistantRibbonButton";
			this.Tools_ProjectAssistantRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("Tools_ProjectAssistantRibbonButton.SmallImage")));
			this.Tools_ProjectAssistantRibbonButton.Text = "Project Assistant";
			this.Tools_ProjectAssistantRibbonButton.ToolTip = "Add a new project, work order or job";
			this.Tools_ProjectAssistantRibbonButton.Click += new System.EventHandler(this.Tools_ProjectAssistantRibbonButton_Click);
			// 
			// ribbonSeparator3
			// 
			this.ribbonSeparator3.Name = "ribbonSeparator3";
			// 
			// ProjectsRibbonButton
			// 
			this.ProjectsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("ProjectsRibbonButton.Image")));
			this.ProjectsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("ProjectsRibbonButton.LargeImage")));
			this.ProjectsRibbonButton.Name = "ProjectsRibbonButton";
			this.ProjectsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("ProjectsRibbonButton.SmallImage")));
			this.ProjectsRibbonButton.Text = "Projects";
			this.ProjectsRibbonButton.ToolTip = "View a list of projects, work orders or jobs";
			this.ProjectsRibbonButton.Click += new System.EventHandler(this.ProjectsRibbonButton_Click);
			// 
			// ClientsRibbonButton
			// 
			this.ClientsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("ClientsRibbonButton.Image")));
			this.ClientsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("ClientsRibbonButton.LargeImage")));
			this.ClientsRibbonButton.Name = "ClientsRibbonButton";
			this.ClientsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("ClientsRibbonButton.SmallImage")));
			this.ClientsRibbonButton.Text = "Clients";
			this.ClientsRibbonButton.ToolTip = "View a list of your customers or clients";
			this.ClientsRibbonButton.Click += new System.EventHandler(this.ClientsRibbonButton_Click);
			// 
			// UsersRibbonButton
			// 
			this.UsersRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("UsersRibbonButton.Image")));
			this.UsersRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("UsersRibbonButton.LargeImage")));
			this.UsersRibbonButton.Name = "UsersRibbonButton";
			this.UsersRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("UsersRibbonButton.SmallImage")));
			this.UsersRibbonButton.Text = "Users and Organization";
			this.UsersRibbonButton.ToolTip = "View a list of employees and contractors";
			this.UsersRibbonButton.Click += new System.EventHandler(this.UsersRibbonButton_Click);
			// 
			// CategoriesRibbonButton
			// 
			this.CategoriesRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("CategoriesRibbonButton.Image")));
			this.CategoriesRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("CategoriesRibbonButton.LargeImage")));
			this.CategoriesRibbonButton.Name = "CategoriesRibbonButton";
			this.CategoriesRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("CategoriesRibbonButton.SmallImage")));
			this.CategoriesRibbonButton.Text = "Categories";
			this.CategoriesRibbonButton.ToolTip = "View a list of categories the kinds of work you perform";
			this.CategoriesRibbonButton.Click += new System.EventHandler(this.CategoriesRibbonButton_Click);
			// 
			// ribbonSeparator14
			// 
			this.ribbonSeparator14.Name = "ribbonSeparator14";
			// 
			// ApproveTimeRibbonButton
			// 
			this.ApproveTimeRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("ApproveTimeRibbonButton.Image")));
			this.ApproveTimeRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("ApproveTimeRibbonButton.LargeImage")));
			this.ApproveTimeRibbonButton.Name = "ApproveTimeRibbonButton";
			this.ApproveTimeRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("ApproveTimeRibbonButton.SmallImage")));
			this.ApproveTimeRibbonButton.Text = "Approve Time and Expenses";
			this.ApproveTimeRibbonButton.ToolTip = "Manager timesheet approvals";
			this.ApproveTimeRibbonButton.Click += new System.EventHandler(this.ApproveTimeRibbonButton_Click);
			// 
			// IntegrationItemsRibbonPanel
			// 
			this.IntegrationItemsRibbonPanel.ButtonMoreVisible = false;
			this.IntegrationItemsRibbonPanel.Items.Add(this.AiRibbonButton);
			this.IntegrationItemsRibbonPanel.Items.Add(this.MsProjectRibbonButton);
			this.IntegrationItemsRibbonPanel.Items.Add(this.QuickBooksRibbonButton);
			this.IntegrationItemsRibbonPanel.Items.Add(this.GoogleAccountRibbonButton);
			this.IntegrationItemsRibbonPanel.Items.Add(this.ScriptsRibbonButton);
			this.IntegrationItemsRibbonPanel.Name = "IntegrationItemsRibbonPanel";
			this.IntegrationItemsRibbonPanel.Text = "Integration";
			// 
			// AiRibbonButton
			// 
			this.AiRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("AiRibbonButton.Image")));
			this.AiRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("AiRibbonButton.LargeImage")));
			this.AiRibbonButton.Name = "AiRibbonButton";
			this.AiRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("AiRibbonButton.SmallImage")));
			this.AiRibbonButton.Text = "AI Providers";
			this.AiRibbonButton.ToolTip = "Manage AI providers and models";
			this.AiRibbonButton.Click += new System.EventHandler(this.AiRibbonButton_Click);
			// 
			// MsProjectRibbonButton
			// 
			this.MsProjectRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("MsProjectRibbonButton.Image")));
			this.MsProjectRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("MsProjectRibbonButton.LargeImage")));
			this.MsProjectRibbonButton.Name = "MsProjectRibbonButton";
			this.MsProjectRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("MsProjectRibbonButton.SmallImage")));
			this.MsProjectRibbonButton.Text = "MS Project";
			this.MsProjectRibbonButton.ToolTip = "Integrate with MS Project MPP files";
			this.MsProjectRibbonButton.Click += new System.EventHandler(this.MsProjectRibbonButton_Click);
			// 
			// QuickBooksRibbonButton
			// 
			this.QuickBooksRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("QuickBooksRibbonButton.Image")));
			this.QuickBooksRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("QuickBooksRibbonButton.LargeImage")));
			this.QuickBooksRibbonButton.Name = "QuickBooksRibbonButton";
			this.QuickBooksRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("QuickBooksRibbonButton.SmallImage")));
			this.QuickBooksRibbonButton.Text = "QuickBooks";
			this.QuickBooksRibbonButton.ToolTip = "Send time and expenses to QuickBooks";
			this.QuickBooksRibbonButton.Click += new System.EventHandler(this.QuickBooksRibbonButton_Click);
			// 
			// GoogleAccountRibbonButton
			// 
			this.GoogleAccountRibbonButton.Name = "GoogleAccountRibbonButton";
			this.GoogleAccountRibbonButton.Text = "Google Integration";
			this.GoogleAccountRibbonButton.ToolTip = "Configure Google Integration credentials for Sheets export";
			this.GoogleAccountRibbonButton.Click += new System.EventHandler(this.GoogleAccountRibbonButton_Click);
			// 
			// ScriptsRibbonButton
			// 
			this.ScriptsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("ScriptsRibbonButton.Image")));
			this.ScriptsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("ScriptsRibbonButton.LargeImage")));
			this.ScriptsRibbonButton.Name = "ScriptsRibbonButton";
			this.ScriptsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("ScriptsRibbonButton.SmallImage")));
			this.ScriptsRibbonButton.Text = "Scripts";
			this.ScriptsRibbonButton.ToolTip = "Custom scripts run when scanning and clicking";
			this.ScriptsRibbonButton.Click += new System.EventHandler(this.ScriptsRibbonButton_Click);
			// 
			// ribbonPanel14
			// 
			this.ribbonPanel14.ButtonMoreVisible = false;
			this.ribbonPanel14.Items.Add(this.ScheduledImportsRibbonButton);
			this.ribbonPanel14.Items.Add(this.ScheduledExportsRibbonButton);
			this.ribbonPanel14.Items.Add(this.ScheduledReportsRibbonButton2);
			this.ribbonPanel14.Items.Add(this.ScheduledScriptsRibbonButton);
			this.ribbonPanel14.Name = "ribbonPanel14";
			this.ribbonPanel14.Text = "Scheduling";
			// 
			// ScheduledImportsRibbonButton
			// 
			this.ScheduledImportsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("ScheduledImportsRibbonButton.Image")));
			this.ScheduledImportsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("ScheduledImportsRibbonButton.LargeImage")));
			this.ScheduledImportsRibbonButton.Name = "ScheduledImportsRibbonButton";
			this.ScheduledImportsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("ScheduledImportsRibbonButton.SmallImage")));
			this.ScheduledImportsRibbonButton.Text = "Scheduled Imports";
			this.ScheduledImportsRibbonButton.ToolTip = "Schedule recurring data imports";
			this.ScheduledImportsRibbonButton.Click += new System.EventHandler(this.ScheduledImportsRibbonButton_Click);
			// 
			// ScheduledExportsRibbonButton
			// 
			this.ScheduledExportsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("ScheduledExportsRibbonButton.Image")));
			this.ScheduledExportsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("ScheduledExportsRibbonButton.LargeImage")));
			this.ScheduledExportsRibbonButton.Name = "ScheduledExportsRibbonButton";
			this.ScheduledExportsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("ScheduledExportsRibbonButton.SmallImage")));
			this.ScheduledExportsRibbonButton.Text = "Scheduled Exports";
			this.ScheduledExportsRibbonButton.ToolTip = "Schedule recurring data exports";
			this.ScheduledExportsRibbonButton.Click += new System.EventHandler(this.ScheduledExportsRibbonButton_Click);
			// 
			// ScheduledReportsRibbonButton2
			// 
			this.ScheduledReportsRibbonButton2.Image = ((System.Drawing.Image)(resources.GetObject("ScheduledReportsRibbonButton2.Image")));
			this.ScheduledReportsRibbonButton2.LargeImage = ((System.Drawing.Image)(resources.GetObject("ScheduledReportsRibbonButton2.LargeImage")));
			this.ScheduledReportsRibbonButton2.Name = "ScheduledReportsRibbonButton2";
			this.ScheduledReportsRibbonButton2.SmallImage = ((System.Drawing.Image)(resources.GetObject("ScheduledReportsRibbonButton2.SmallImage")));
			this.ScheduledReportsRibbonButton2.Text = "Scheduled Reports";
			this.ScheduledReportsRibbonButton2.ToolTip = "Schedule recurring reports";
			this.ScheduledReportsRibbonButton2.Click += new System.EventHandler(this.ScheduledReportsRibbonButton2_Click);
			// 
			// ScheduledScriptsRibbonButton
			// 
			this.ScheduledScriptsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("ScheduledScriptsRibbonButton.Image")));
			this.ScheduledScriptsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("ScheduledScriptsRibbonButton.LargeImage")));
			this.ScheduledScriptsRibbonButton.Name = "ScheduledScriptsRibbonButton";
			this.ScheduledScriptsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("ScheduledScriptsRibbonButton.SmallImage")));
			this.ScheduledScriptsRibbonButton.Text = "Scheduled Scripts";
			this.ScheduledScriptsRibbonButton.ToolTip = "Schedule recurring scripts";
			this.ScheduledScriptsRibbonButton.Click += new System.EventHandler(this.ScheduledScriptsRibbonButton_Click);
			// 
			// ReportsRibbonTab
			// 
			this.ReportsRibbonTab.Name = "ReportsRibbonTab";
			this.ReportsRibbonTab.Panels.Add(this.ReportsRibbonPanel);
			this.ReportsRibbonTab.Panels.Add(this.ReportsAdminRibbonPanel);
			this.ReportsRibbonTab.Text = "REPORTS";
			// 
			// ReportsRibbonPanel
			// 
			this.ReportsRibbonPanel.ButtonMoreVisible = false;
			this.ReportsRibbonPanel.FlowsTo = System.Windows.Forms.RibbonPanelFlowDirection.Left;
			this.ReportsRibbonPanel.Name = "ReportsRibbonPanel";
			this.ReportsRibbonPanel.Text = "Reports";
			// 
			// ReportsAdminRibbonPanel
			// 
			this.ReportsAdminRibbonPanel.ButtonMoreVisible = false;
			this.ReportsAdminRibbonPanel.Items.Add(this.OpenReportRibbonButton);
			this.ReportsAdminRibbonPanel.Items.Add(this.CustomReportsRibbonButton);
			this.ReportsAdminRibbonPanel.Items.Add(this.ScheduledReportsRibbonButton);
			this.ReportsAdminRibbonPanel.Name = "ReportsAdminRibbonPanel";
			this.ReportsAdminRibbonPanel.Text = "Admin";
			// 
			// OpenReportRibbonButton
			// 
			this.OpenReportRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("OpenReportRibbonButton.Image")));
			this.OpenReportRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("OpenReportRibbonButton.LargeImage")));
			this.OpenReportRibbonButton.MinimumSize = new System.Drawing.Size(75, 0);
			this.OpenReportRibbonButton.Name = "OpenReportRibbonButton";
			this.OpenReportRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("OpenReportRibbonButton.SmallImage")));
			this.OpenReportRibbonButton.Text = "Open Report...";
			this.OpenReportRibbonButton.ToolTip = "Find and open a report on your computer";
			this.OpenReportRibbonButton.Click += new System.EventHandler(this.OpenReportRibbonButton_Click);
			// 
			// CustomReportsRibbonButton
			// 
			this.CustomReportsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("CustomReportsRibbonButton.Image")));
			this.CustomReportsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("CustomReportsRibbonButton.LargeImage")));
			this.CustomReportsRibbonButton.MinimumSize = new System.Drawing.Size(75, 0);
			this.CustomReportsRibbonButton.Name = "CustomReportsRibbonButton";
			this.CustomReportsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("CustomReportsRibbonButton.SmallImage")));
			this.CustomReportsRibbonButton.Text = "Custom Reports List";
			this.CustomReportsRibbonButton.ToolTip = "Publish a report from your file server";
			this.CustomReportsRibbonButton.Click += new System.EventHandler(this.CustomReportsRibbonButton_Click);
			// 
			// ScheduledReportsRibbonButton
			// 
			this.ScheduledReportsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("ScheduledReportsRibbonButton.Image")));
			this.ScheduledReportsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("ScheduledReportsRibbonButton.LargeImage")));
			this.ScheduledReportsRibbonButton.MinimumSize = new System.Drawing.Size(75, 0);
			this.ScheduledReportsRibbonButton.Name = "ScheduledReportsRibbonButton";
			this.ScheduledReportsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("ScheduledReportsRibbonButton.SmallImage")));
			this.ScheduledReportsRibbonButton.Text = "Scheduled Reports...";
			this.ScheduledReportsRibbonButton.ToolTip = "Schedule reports to run periodically (daily, weekly, monthly, etc)";
			this.ScheduledReportsRibbonButton.Click += new System.EventHandler(this.ScheduledReportsRibbonButton_Click);
			// 
			// ViewRibbonTab
			// 
			this.ViewRibbonTab.Name = "ViewRibbonTab";
			this.ViewRibbonTab.Panels.Add(this.ribbonPanel1);
			this.ViewRibbonTab.Panels.Add(this.ribbonPanel2);
			this.ViewRibbonTab.Text = "VIEW";
			// 
			// ribbonPanel1
			// 
			this.ribbonPanel1.ButtonMoreVisible = false;
			this.ribbonPanel1.Items.Add(this.View_HomeRibbonButton);
			this.ribbonPanel1.Items.Add(this.View_HomeAllViewsRibbonButton);
			this.ribbonPanel1.Items.Add(this.ribbonSeparator2);
			this.ribbonPanel1.Items.Add(this.View_HomeDefaultsRibbonButton);
			this.ribbonPanel1.Name = "ribbonPanel1";
			this.ribbonPanel1.Text = "Home";
			// 
			// View_HomeRibbonButton
			// 
			this.View_HomeRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("View_HomeRibbonButton.Image")));
			this.View_HomeRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("View_HomeRibbonButton.LargeImage")));
			this.View_HomeRibbonButton.Name = "View_HomeRibbonButton";
			this.View_HomeRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("View_HomeRibbonButton.SmallImage")));
			this.View_HomeRibbonButton.Text = "Home";
			this.View_HomeRibbonButton.ToolTip = "Build your own launch screen";
			this.View_HomeRibbonButton.Click += new System.EventHandler(this.View_HomeRibbonButton_Click);
			// 
			// View_HomeAllViewsRibbonButton
			// 
			this.View_HomeAllViewsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("View_HomeAllViewsRibbonButton.Image")));
			this.View_HomeAllViewsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("View_HomeAllViewsRibbonButton.LargeImage")));
			this.View_HomeAllViewsRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.View_HomeAllViewsRibbonButton.Name = "View_HomeAllViewsRibbonButton";
			this.View_HomeAllViewsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("View_HomeAllViewsRibbonButton.SmallImage")));
			this.View_HomeAllViewsRibbonButton.Text = "Home (All Views)";
			this.View_HomeAllViewsRibbonButton.ToolTip = "Launch views for projects, users, tasks, etc.";
			this.View_HomeAllViewsRibbonButton.Click += new System.EventHandler(this.HomeAllViewsRibbonButton_Click);
			// 
			// ribbonSeparator2
			// 
			this.ribbonSeparator2.Name = "ribbonSeparator2";
			// 
			// View_HomeDefaultsRibbonButton
			// 
			this.View_HomeDefaultsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("View_HomeDefaultsRibbonButton.Image")));
			this.View_HomeDefaultsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("View_HomeDefaultsRibbonButton.LargeImage")));
			this.View_HomeDefaultsRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.View_HomeDefaultsRibbonButton.Name = "View_HomeDefaultsRibbonButton";
			this.View_HomeDefaultsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("View_HomeDefaultsRibbonButton.SmallImage")));
			this.View_HomeDefaultsRibbonButton.Text = "Restore Default Views";
			this.View_HomeDefaultsRibbonButton.ToolTip = "Remove all the views and start over with the defaults";
			this.View_HomeDefaultsRibbonButton.Click += new System.EventHandler(this.HomeDefaultsRibbonButton_Click);
			// 
			// ribbonPanel2
			// 
			this.ribbonPanel2.ButtonMoreVisible = false;
			this.ribbonPanel2.Items.Add(this.PropertiesRibbonButton);
			this.ribbonPanel2.Items.Add(this.FilterRibbonButton);
			this.ribbonPanel2.Items.Add(this.SettingsRibbonButton);
			this.ribbonPanel2.Items.Add(this.NotesRibbonButton);
			this.ribbonPanel2.Items.Add(this.ribbonSeparator21);
			this.ribbonPanel2.Items.Add(this.AiDataChatRibbonButton);
			this.ribbonPanel2.Items.Add(this.ChatWithAiRibbonButton);
			this.ribbonPanel2.Items.Add(this.View_SkinsRibbonButton);
			this.ribbonPanel2.Name = "ribbonPanel2";
			this.ribbonPanel2.Text = "Panels";
			// 
			// PropertiesRibbonButton
			// 
			this.PropertiesRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("PropertiesRibbonButton.Image")));
			this.PropertiesRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("PropertiesRibbonButton.LargeImage")));
			this.PropertiesRibbonButton.Name = "PropertiesRibbonButton";
			this.PropertiesRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("PropertiesRibbonButton.SmallImage")));
			this.PropertiesRibbonButton.Text = "Properties";
			this.PropertiesRibbonButton.ToolTip = "View fields for the selected item";
			this.PropertiesRibbonButton.MinimumSize = new System.Drawing.Size(65, 0);
			this.PropertiesRibbonButton.Click += new System.EventHandler(this.PropertiesRibbonButton_Click);
			// 
			// FilterRibbonButton
			// 
			this.FilterRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("FilterRibbonButton.Image")));
			this.FilterRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("FilterRibbonButton.LargeImage")));
			this.FilterRibbonButton.Name = "FilterRibbonButton";
			this.FilterRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("FilterRibbonButton.SmallImage")));
			this.FilterRibbonButton.Text = "Filter";
			this.FilterRibbonButton.ToolTip = "Reduce or change the current view contents";
			this.FilterRibbonButton.MinimumSize = new System.Drawing.Size(65, 0);
			this.FilterRibbonButton.Click += new System.EventHandler(this.FilterRibbonButton_Click);
			// 
			// SettingsRibbonButton
			// 
			this.SettingsRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("SettingsRibbonButton.Image")));
			this.SettingsRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("SettingsRibbonButton.LargeImage")));
			this.SettingsRibbonButton.Name = "SettingsRibbonButton";
			this.SettingsRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("SettingsRibbonButton.SmallImage")));
			this.SettingsRibbonButton.Text = "Settings";
			this.SettingsRibbonButton.ToolTip = "Change settings for the current view contents";
			this.SettingsRibbonButton.MinimumSize = new System.Drawing.Size(65, 0);
			this.SettingsRibbonButton.Click += new System.EventHandler(this.SettingsRibbonButton_Click);
			// 
			// NotesRibbonButton
			// 
			this.NotesRibbonButton.Image = ((System.Drawing.Image)(resources.GetObject("NotesRibbonButton.Image")));
			this.NotesRibbonButton.LargeImage = ((System.Drawing.Image)(resources.GetObject("NotesRibbonButton.LargeImage")));
			this.NotesRibbonButton.Name = "NotesRibbonButton";
			this.NotesRibbonButton.SmallImage = ((System.Drawing.Image)(resources.GetObject("NotesRibbonButton.SmallImage")));
			this.NotesRibbonButton.Text = "Item Notes";
			this.NotesRibbonButton.ToolTip = "Enter notes for the selected time log";
			this.NotesRibbonButton.MinimumSize = new System.Drawing.Size(65, 0);
			this.NotesRibbonButton.Click += new System.EventHandler(this.NotesRibbonButton_Click);
			// 
			// ChatWithAiRibbonButton
			// 
			this.ChatWithAiRibbonButton.Name = "ChatWithAiRibbonButton";
			this.ChatWithAiRibbonButton.Text = "AI Chat: With Selection";
			this.ChatWithAiRibbonButton.ToolTip = "Choose the project or tasks the AI starts with";
			this.ChatWithAiRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.ChatWithAiRibbonButton.Click += new System.EventHandler(this.ChatWithAiRibbonButton_Click);
			// 
			// AiDataChatRibbonButton
			// 
			this.AiDataChatRibbonButton.Name = "AiDataChatRibbonButton";
			this.AiDataChatRibbonButton.Text = "AI Chat";
			this.AiDataChatRibbonButton.ToolTip = "Ask the AI questions about your FenmeNex data: hours, projects, tasks, invoi" +
    "ces and more";
			this.AiDataChatRibbonButton.MinimumSize = new System.Drawing.Size(100, 0);
			this.AiDataChatRibbonButton.Click += new System.EventHandler(this.AiDataChatRibbonButton_Click);
			// 
			// View_SkinsRibbonButton
			// 
			this.View_SkinsRibbonButton.Name = "View_SkinsRibbonButton";
			this.View_SkinsRibbonButton.Checked = true;
			this.View_SkinsRibbonButton.Text = "Skins";
			this.View_SkinsRibbonButton.ToolTip = "Choose a color/font skin for the app";
			this.View_SkinsRibbonButton.MinimumSize = new System.Drawing.Size(65, 0);
			this.View_SkinsRibbonButton.Click += new System.EventHandler(this.View_SkinsRibbonButton_Click);
			this.ribbon1.AccentBorderButton = this.View_SkinsRibbonButton;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1669, 894);
			this.Controls.Add(this.ribbon1);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.Controls.Add(this.dockPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MainMenuStrip = this.menuStrip1;
			this.MinimumSize = new System.Drawing.Size(600, 500);
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FenmeNex";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Shown += new System.EventHandler(this.Form1_Shown);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
        #endregion
    }
}
