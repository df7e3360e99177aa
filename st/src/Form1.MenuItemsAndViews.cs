/*
 * Handles the main window's menu commands and keeps its side panels in step with whatever record
 * or object is selected in a docked view. Menu click handlers mostly forward to public Show
 * methods. Each Show method follows one pattern: check licenses, look up an existing docked view
 * by a key, and show it if it is still attached to the dock panel or else add a new one. It then
 * makes that view active and saves the dock layout to file. The selection handlers take events
 * from docked grids, ignore senders of the wrong type, and refresh the properties and notes
 * panels, the status text and any open AI chat forms. A further group covers the database dialog,
 * refresh, restoring default views, the about box and external web pages.
 */
using Google.Apis.Sheets.v4.Data;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using wipdata;
using radata;
using cysafen;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using static st.Globals;
using static bcdata.BcData;
using static wipdata.WipData;
using Google.Apis.Drive.v3.Data;
using System.Data.SqlClient;
using static cysafen.BaseDataSet;
using System.Security.Cryptography;
using Google.Apis.Drive.v3;

namespace st
{
	public partial class Form1 : Form
	{
        //MENU ITEMS *******************************************************

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dock layout is saved before Close, so the arrangement of views open at exit is
            // what gets stored.
            SaveDockContentToFile();
            Close();
        }

        //SELECTED RECORD & OBJECT *********************************************

        //this receives event when user selects a grid record
        public void DockContent_SelectedRecordChanged(object sender, SelectedRecordChangedEventArgs e)
        {
            // Any sender that is not a BaseDockContent, including null, makes the as-cast yield
            // null, and the handler then returns without refreshing anything.
            BaseDockContent oDockContent = sender as BaseDockContent;

            if (oDockContent == null) return;

            // The work is done in the public method, so other code can run the same refresh
            // directly with a known dock content and no event sender.
            OnContentSelectedRecordChanged(oDockContent, e);
        }

        //this receives event when user selects a grid record; refreshes views
        public void OnContentSelectedRecordChanged(BaseDockContent DockContent, SelectedRecordChangedEventArgs e)
        {
            // A null dock content is ignored, so a direct caller passing null gets no refresh at
            // all.
            if (DockContent == null) return;

            // Each panel is refreshed only if it currently exists, so a selection change before
            // the properties or notes panel has been created is harmless.
            if (FormViewProperties != null) FormViewProperties.RefreshDockContent(DockContent);
            if (FormViewNotes != null) FormViewNotes.RefreshDockContent(DockContent);
            // The status text is refreshed on every accepted selection change, after the panels
            // and whether or not any panel exists.
            UpdateStatusFromSelectedObject();

            // Open AI chat forms are told about the new record only when the event carries one.
            // Application.OpenForms is copied with ToList first, so a callback that opens or
            // closes forms does not change the collection being looped over, which would throw
            // during enumeration. Every open FormAiChat gets the same record, and all other forms
            // are skipped.
            if (e != null && e.Record != null)
                foreach (var child in Application.OpenForms.Cast<Form>().ToList())
                    if (child is FormAiChat frm) frm.OnMainSelectionChanged(e.Record);
        }

        //this receives event when user selects a grid OBJECT
        public void DockContent_SelectedObjectChanged(object sender, SelectedObjectChangedEventArgs e)
        {
            // This uses the same sender filter as the record handler: anything that is not a
            // BaseDockContent is dropped.
            BaseDockContent oDockContent = sender as BaseDockContent;

            if (oDockContent == null) return;

            OnContentSelectedObjectChanged(oDockContent, e);
        }

        //this receives event when user selects a grid OBJECT; refreshes views
        public void OnContentSelectedObjectChanged(BaseDockContent DockContent, SelectedObjectChangedEventArgs e)
        {
            // Unlike a record change, an object change refreshes only the properties panel and the
            // status text. The notes panel and AI chat forms are left as they are.
            if (DockContent == null) return;

            if (FormViewProperties != null) FormViewProperties.RefreshDockContent(DockContent);
            UpdateStatusFromSelectedObject();
        }

        //this receives event when user selects a WipGridView record
        public void DockContent_SelectedWipItemChanged(object sender, SelectedWipItemChangedEventArgs e)
        {
            // Only FormWipGridView senders qualify here, which is a narrower type than the other
            // selection handlers accept.
            FormWipGridView oDockContent = sender as FormWipGridView;

            if (oDockContent == null) return;

            OnContentSelectedWipItemChanged(oDockContent, e);
        }

        //this receives event when user selects a WIP GRID record; refresh other objects
        public void OnContentSelectedWipItemChanged(FormWipGridView DockContent, SelectedWipItemChangedEventArgs e)
        {
            if (DockContent == null) return;

            // The WIP view goes to the same RefreshDockContent used for other dock contents. The
            // notes panel is not refreshed for WIP selections.
            if (FormViewProperties != null) FormViewProperties.RefreshDockContent(DockContent);

            UpdateStatusFromSelectedObject();
        }

        //TOOLSTRIP ITEMS ***************************************************************

        private void databaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The wait cursor is set before the dialog is built. ShowDialog is modal, so the steps
            // below run only after the user closes the dialog.
            Cursor.Current = Cursors.WaitCursor;

            FormDatabase oForm = new FormDatabase();
            oForm.ShowDialog();

            // The caption is reset from the form and the closed dialog, so a change made in the
            // dialog shows in the title bar even when no restart follows.
            Program.ResetMainFormCaptionText(this, oForm);

            // When the dialog reports that its changes need a restart, the user is told first and
            // then RestartApp runs. Otherwise the app carries on as it was.
            if (oForm.bMustRestartApp)
            {
                AutoClosingMessageBox.Show("FenmeNex will now restart to apply your recent changes.", null, 3000,
                    MessageBoxButtons.OK);
                RestartApp();
            }
        }

        private void loginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenUserLoginForm();
        }

        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            // Only the active dock content is rebuilt, and only if it is a
            // FormRecordsetDockContent. With no active content, or with another kind of view
            // active, the as-cast yields null and nothing happens.
            FormRecordsetDockContent oDockContent = GetActiveDockContent() as FormRecordsetDockContent;

            if (oDockContent != null) oDockContent.Rebuild();
        }

        private void restoreDefaultViewsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item only forwards. The confirmation and the reset are in
            // AskRestoreDefaultViews, which is public and can also be called directly.
            AskRestoreDefaultViews();
        }

        public void AskRestoreDefaultViews()
        {
            // The box offers only Yes and No, and only No returns early, so the reset goes ahead
            // on Yes.
            DialogResult result = MessageBox.Show("Are you sure you wish to restore all views to defaults?\r\n\r\n" +
                "This will remove all settings you have made. Tab contents will be replaced with defaults. The layout will revert to original settings.\r\n\r\n" +
                "Restore to default?", "FenmeNex", MessageBoxButtons.YesNo);

            if (result == DialogResult.No) return;

            // Eight subkeys of saved view settings under the application's key are deleted, one
            // per kind of setting, before the default dock windows are recreated below.
            DeleteRegSubKey("FenmeNex", "View");
            DeleteRegSubKey("FenmeNex", "Filter");
            DeleteRegSubKey("FenmeNex", "Display");
            DeleteRegSubKey("FenmeNex", "Columns");
            DeleteRegSubKey("FenmeNex", "Scroll");
            DeleteRegSubKey("FenmeNex", "Sort");
            DeleteRegSubKey("FenmeNex", "CollapseExpand");
            DeleteRegSubKey("FenmeNex", "Resource Allocation");

            // Drawing of the form is suspended for the whole rebuild and resumed after the status
            // text is reset. This suspend must stay matched by the resume below.
            DrawingControl.SuspendDrawing(this);

            // The default dock windows are built first, and only then is the status panel text set
            // back to its default.
            CreateDefaultDockWindows();
            UpdateStatusPanelTextToDefault();

            DrawingControl.ResumeDrawing(this);
        }

        private void filterTreeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowFilterView();
        }

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowProperties();
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowSettings();
        }

        private void notesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowNotes();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAboutBox();
        }

        public void ShowAboutBox()
        {
            cysafen.Version oVersion = new cysafen.Version(Program.GlobalVars);
            // The text is one string whose lines are joined with CRLF pairs, and blank lines come
            // from doubled or tripled pairs. The program name is the caption.
            MessageBox.Show("FenmeNex®\r\n\r\nVersion: " + cysafen.Version.sVer +
                "\r\nBuild date: " + cysafen.Version.BuildDateAsText +
                "\r\n\r\n" +
                oVersion.Copyright + ", " + oVersion.AllRightsReserved + ", " + oVersion.Trademarked + "\r\n\r\n\r\n" +
                "MS Project® is copyright Microsoft Corporation\r\n" +
                "MS Excel® is copyright Microsoft Corporation\r\n" +
                "MS Word® is copyright Microsoft Corporation\r\n" +
                "MS SQL® is copyright Microsoft Corporation\r\n" +
                "MS Access® is copyright Microsoft Corporation\r\n" +
                "QuickBooks® is copyright Intuit Inc.\r\n\r\n\r\n" +
                "www.timeclockapp.example", "FenmeNex");
        }

        //OPEN DOCUMENT VIEWS *********************************************************

        private void homeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The home menu items forward to Show methods, which perform the license check. The
            // handlers themselves check nothing.
            ShowHomeView();
        }

        private void HomeAllViewsToolStrip_Click(object sender, EventArgs e)
        {
            ShowHomeAllViews();
        }

        //
        //TASKS
        //

        private void projectTaskListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The task list and the task calendar have separate Show methods and keys, so both can
            // be open at once and each is reused on its own.
            ShowProjectTaskGridView();
        }

        private void projectTaskCalendarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowProjectTaskCalendarView();
        }

        //
        //TIMESHEETS
        //

        private void timesheetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowTimesheetView();
        }

        //
        //TIMELOGS
        //
        private void timeLogsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowTimelogGridView();
        }

        private void timeLogCalendarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowTimelogCalendarView();
        }

        private void timeLogChartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowTimelogChartView();
        }

        //
        //EXPENSES
        //
        private void expenseListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowExpenseGridView();
        }

        private void expenseCalendarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowExpenseCalendarView();
        }

        private void expenseChartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowExpenseChartView();
        }

        //
        //USERS, PROJECTS & CLIENTS
        //

        private void usersAndOrganizationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowUsersGridView();
        }

        private void projectsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowProjectsGridView();
        }

        private void clientsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowClientsGridView();
        }

        private void categoriesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowCategoryGridView();
        }

        //
        //TIMEOFF
        //

        private void timeOffListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowTimeOffGridView();
        }

        private void timeOffCalendarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowTimeOffCalendarView();
        }
        private void timeOffChartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowTimeOffChartView();
        }

        //
        //WIP
        //

        private void workInProgressToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each of the five WIP menu items calls a wrapper that fixes the WIP_GROUP passed to
            // ShowWipGridView.
            ShowWipJobGridView();
        }

        private void employeeStatusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowWipEmployeeGridView();
        }

        private void employeesOnJobsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowWipEmployeesOnJobsGridView();
        }


        private void assemblyLinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowWipAssyLineGridView();
        }

        private void topJobsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowWipTopJobsGridView();
        }

        public void ShowWipGridView(WipData.WIP_GROUP nGroup)
        {
            // Without enough licenses the method returns before the cursor changes or any view is
            // looked up or created. Most Show methods below open with the same guard.
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // Views are looked up by group, so a request for a group whose view is still docked
            // brings that view forward instead of adding another.
            FormWipGridView oWipGridView = FindWipViewByGroupType(nGroup);

            // A view that is found but has no DockPanel is no longer attached to the dock layout.
            // It is handled like a missing view, and a new one for the group is added.
            if (oWipGridView != null && oWipGridView.DockPanel != null)
                oWipGridView.Show();
            else
                AddWipGridViewToDock(nGroup);

            // Activation and saving run on both branches, so the layout file is rewritten every
            // time a WIP view is requested.
            CheckSetNewActiveDockContent(oWipGridView);
            SaveDockContentToFile();
        }

        //
        //INVENTORY
        //

        private void inventoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowInventoryGridView();
        }

        //
        //RESOURCE ALLOCATION
        //
        private void resourceAllocationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowResourceAllocationBarView();
        }

        //
        //BARCODE
        //

        private void scanBarcodesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowBarcodeView();
        }

        //
        //HELP PAGES
        //

        public void ShowFenmeNexWebsite()
        {
            // Each help page method passes a web address to Process.Start and does nothing else.
            // Only the contact page depends on the logged-in user.
            Process.Start("https://www.timeclockapp.example");
        }

        public void ShowFenmeNexVideoWebpage()
        {
            Process.Start("https://www.timeclockapp.example/videos");
        }

        public void ShowFenmeNexDownloadWebpage()
        {
            Process.Start("https://www.timeclockapp.example/downloads");
        }

        public void ShowYouTubeWebpage()
        {
            Process.Start("https://www.youtube.com/subscription_center?add_user=examplechannel");
        }

        public void ShowFenmeNexContactWebpage()
        {
            // Not being logged in counts the same as not being an admin. The null test comes
            // first, so bAdmin is read only when a login exists. Such users get a warning toast
            // and no page is opened.
            if (Program.GlobalVars.UserLogin == null || !Program.GlobalVars.UserLogin.bAdmin)
            {
                StToaster.ShowWarning("", "Contact your manager for support. Thanks!", -1);
                return;
            }

            Process.Start("https://www.timeclockapp.example/contact");
        }

        public void ShowFenmeNexStoreWebpage()
        {
            Process.Start("https://www.timeclockapp.example/store");
        }

        public void ShowThingsToScanWebpage()
        {
            Process.Start("https://www.timeclockapp.example/things-to-scan-on-the-shop-floor");
        }

        public void ShowBarcodeScanVideoWebpage()
        {
            Process.Start("https://www.timeclockapp.example/basic-barcode-setup-and-faq");
        }

        public void ShowHomeView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // CONTENTTYPE.HOME.ToString() yields the enum member's name, "HOME", and that is the
            // description under which the home view is looked up.
            BaseDockContent oDockContent = FindDockContentByDescription(CONTENTTYPE.HOME.ToString());

            // A found view that is still attached to a dock panel is reused. Otherwise
            // AddHomeViewToDock creates one.
            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddHomeViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            // Saving after each open keeps the layout file current with the views open at that
            // moment.
            SaveDockContentToFile();
        }

        public void ShowHomeAllViews()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The all-views page has its own key, "HOMEALLVIEWS", so it is reused or created
            // separately from the home view.
            BaseDockContent oDockContent = FindDockContentByDescription(CONTENTTYPE.HOMEALLVIEWS.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddHomeAllViewsToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }


        public void ShowTimesheetView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The direct cast lets a null lookup result through, but it throws
            // InvalidCastException if the content stored under "TIMESHEET" is not a
            // FormRecordsetDockContent.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.TIMESHEET.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddTimesheetViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowProjectTaskGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // "PROJTASKGRID" is the task list's key. A task grid that was closed out of the dock
            // is treated as missing, and a new one is added.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.PROJTASKGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddProjectTaskGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowProjectTaskCalendarView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The calendar is found under "PROJTASKCALENDAR", independent of the task list.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.PROJTASKCALENDAR.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddProjectTaskCalendarViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowTimelogGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The timelog grid, calendar and chart methods follow the same find-or-add steps. Only
            // the CONTENTTYPE key and the Add method differ: TIMELOGGRID here.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.TIMELOGGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddTimelogGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowTimelogCalendarView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The key here is "TIMELOGCALENDAR". The direct cast has the same effect as in the
            // grid method.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.TIMELOGCALENDAR.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddTimelogCalendarViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowTimelogChartView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The chart is looked up under "TIMELOGCHART".
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.TIMELOGCHART.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddTimelogChartViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowExpenseGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The expense views are keyed "EXPENSEGRID", "EXPENSECALENDAR", "EXPENSECHART" and
            // "EXPENSETEMPLATEGRID", so each is reused independently of the others.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.EXPENSEGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddExpenseGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowExpenseCalendarView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.EXPENSECALENDAR.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddExpenseCalendarViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowExpenseChartView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.EXPENSECHART.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddExpenseChartViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowExpenseTemplateGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // Expense templates follow the same sequence under their own key,
            // "EXPENSETEMPLATEGRID".
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.EXPENSETEMPLATEGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddExpenseTemplateGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowUsersGridView()
        {
            // This method has no license check, so the users grid opens even when
            // CheckSufficientLicenses would fail.
            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.USERSGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddUsersGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            // The highlight is drawn last, after activation and saving, so it lands on whichever
            // document is active at that point.
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowProjectsGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.PROJECTSGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddProjectsGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
            // Only the projects grid goes on to CheckOpenProjectAssistantOnTimer, which runs after
            // the highlight.
            CheckOpenProjectAssistantOnTimer();
        }

        public void ShowSubprojectsGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // Subprojects have a key of their own, "SUBPROJECTSGRID", separate from the projects
            // grid, and they get the same highlight.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.SUBPROJECTSGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddSubprojectsGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowClientsGridView() 
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The clients grid is keyed "CLIENTSGRID" and ends with the active-document highlight,
            // as the projects grid does.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.CLIENTSGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddClientsGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowCategoryGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The categories grid is keyed "CATEGORIESGRID". Its add method is named for the
            // plural, AddCategoriesGridViewToDock.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.CATEGORIESGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddCategoriesGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowDockLayouts()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // Saved dock layouts are listed in a grid of their own, keyed "DOCKLAYOUTSGRID".
            // Opening it also saves the current layout, as every other view does.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.DOCKLAYOUTSGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddDockLayoutsGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowFileLibrary()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The file library grid is keyed "FILELIBGRID" and follows the same guard, lookup,
            // activation and highlight steps.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.FILELIBGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddFileLibraryGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowTimeOffGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The time-off grid, calendar and chart use "TIMEOFFGRID", "TIMEOFFCALENDAR" and
            // "TIMEOFFCHART", and none of them draws the highlight.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.TIMEOFFGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddTimeOffGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowTimeOffCalendarView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.TIMEOFFCALENDAR.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddTimeOffCalendarViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowTimeOffChartView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.TIMEOFFCHART.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddTimeOffChartViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowTimeOffReasonsGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // Time-off reasons are keyed "TIMEOFFREASONGRID". Like the other time-off views, this
            // one ends after saving, with no highlight.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.TIMEOFFREASONGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddTimeOffReasonsGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowTimeOffPoliciesGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // Time-off policies have their own key, "TIMEOFFPOLICYGRID", so they are reused
            // separately from the reasons grid.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.TIMEOFFPOLICYGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddTimeOffPoliciesGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }

        public void ShowOvertimeGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The overtime, pay period, rounding and schedule grids each end with the
            // active-document highlight after saving.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.OVERTIMEGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddOvertimeGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowPayPeriodsGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The pay periods grid is looked up under "PAYPERIODSGRID".
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.PAYPERIODSGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddPayPeriodsGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowRoundingGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The rounding grid is looked up under "ROUNDINGGRID".
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.ROUNDINGGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddRoundingGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowEmployeeSchedulesGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The key is "EMPLSCHEDULESGRID", while the add method is named
            // AddEmployeeScheduleGridViewToDock.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.EMPLSCHEDULESGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddEmployeeScheduleGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }
        public void ShowWipJobGridView()
        {
            // For example, the job view passes WIP_GROUP_PROJ, which ShowWipGridView uses both to
            // find an existing view and to build a new one for that group.
            ShowWipGridView(WIP_GROUP.WIP_GROUP_PROJ);
        }

        public void ShowWipEmployeeGridView()
        {
            // The employee view uses WIP_GROUP_EMPL, a different group from the employees-on-jobs
            // view below.
            ShowWipGridView(WIP_GROUP.WIP_GROUP_EMPL);
        }

        public void ShowWipEmployeesOnJobsGridView()
        {
            // The employees-on-jobs view uses WIP_GROUP_EMPR.
            ShowWipGridView(WIP_GROUP.WIP_GROUP_EMPR);
        }

        public void ShowWipAssyLineGridView()
        {
            // The assembly line view uses WIP_GROUP_ASSY.
            ShowWipGridView(WIP_GROUP.WIP_GROUP_ASSY);
        }

        public void ShowWipTopJobsGridView()
        {
            // The top jobs view uses WIP_GROUP_TOPJ.
            ShowWipGridView(WIP_GROUP.WIP_GROUP_TOPJ);
        }

        public void ShowInventoryGridView()
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            // The inventory grid is keyed "INVENTORYGRID" and ends after saving, with no
            // highlight.
            FormRecordsetDockContent oDockContent = (FormRecordsetDockContent)FindDockContentByDescription(CONTENTTYPE.INVENTORYGRID.ToString());

            if (oDockContent != null && oDockContent.DockPanel != null)
                oDockContent.Show();
            else
                AddInventoryGridViewToDock();

            CheckSetNewActiveDockContent(oDockContent);
            SaveDockContentToFile();
        }


        /// <summary>
        /// Resource allocation views are found by RaData.VIEWTYPE instead of a CONTENTTYPE string,
        /// and the lookup result is used without a cast.
        /// </summary>
        public void ShowResourceAllocationView(RaData.VIEWTYPE nViewType)
        {
            if (!CheckSufficientLicenses()) return;

            Cursor.Current = Cursors.WaitCursor;

            var oTaskAllocationView = FindResourceAllocationViewByType(nViewType);

            // The same docked test applies: a found view without a DockPanel is replaced by a new
            // view of the requested type.
            if (oTaskAllocationView != null && oTaskAllocationView.DockPanel != null)
                oTaskAllocationView.Show();
            else
                AddResourceAllocationViewToDock(nViewType);

            CheckSetNewActiveDockContent(oTaskAllocationView);
            SaveDockContentToFile();
        }

        public void ShowResourceAllocationBarView()
        {
            // The resource allocation menu item arrives here with RESALLOCBAR. Six more wrappers
            // below pass their own VIEWTYPE to the same method.
            ShowResourceAllocationView(RaData.VIEWTYPE.RESALLOCBAR);
        }

        public void ShowEmployeeAvailabilityBarView()
        {
            // Employee availability uses AVAILBAR.
            ShowResourceAllocationView(RaData.VIEWTYPE.AVAILBAR);
        }

        public void ShowResourceRequirementsBarView()
        {
            // Resource requirements as bars use RESREQBAR, and as a grid they use RESREQGRID.
            ShowResourceAllocationView(RaData.VIEWTYPE.RESREQBAR);
        }

        public void ShowResourceAllocationTaskGridView()
        {
            // The task grid uses TASKGRID.
            ShowResourceAllocationView(RaData.VIEWTYPE.TASKGRID);
        }

        public void ShowResourceAllocationUserGridView()
        {
            // The user grid uses USERGRID.
            ShowResourceAllocationView(RaData.VIEWTYPE.USERGRID);
        }

        public void ShowResourceAllocationRequirementsGridView()
        {
            // The requirements grid uses RESREQGRID, separate from the RESREQBAR bar view.
            ShowResourceAllocationView(RaData.VIEWTYPE.RESREQGRID);
        }

        public void ShowResourceAllocationAlertsGridView()
        {
            // The alerts grid uses ALERTSGRID and goes through the same license guard and layout
            // save as the other resource allocation views.
            ShowResourceAllocationView(RaData.VIEWTYPE.ALERTSGRID);
        }
    }
}
