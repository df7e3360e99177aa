/*
 * Handles the main form's commands for creating records, running the time-entry timer, exporting,
 * printing and importing. A new record starts with a ribbon click and goes through
 * OpenRecordsetEditorByType. That method builds a one-record set from the current selection and
 * shows it in the editor. On OK it passes the record's GUID to ShowRecordsetContentByRecordType.
 * Print, preview, page setup and quick print are deferred by 250 ms one-shot timers, and they act
 * on whichever dock view is active when the timer fires. Imports require an admin; the file
 * imports show the matching grid and schedule a rebuild only when they succeed.
 */
#region Part 1. Global Variable and Instance Declarations

using cysafen;
using wipdata;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;



#endregion

namespace st
{
    public partial class Form1 : Form
    {
        #region Part 3. Open Views

        //-----------------------------------------------------------------------------------
        //  Logic to open a default screen edit window depending on the type of recordset
        //-----------------------------------------------------------------------------------
        public Action GetCreateViewDelegateByType(Type type)
        {
            // Maps a recordset type to the method that opens its grid view. Types are compared
            // exactly, so a subclass of a listed type does not match, and any unlisted type gives
            // null. OpenRecordsetEditorByType(Type) passes that result, null included, straight to
            // its overload. The ribbon's timelog buttons pass ShowTimesheetView instead of the
            // ShowTimelogGridView mapped here.
            if (type == typeof(TaskSet)) return ShowTimelogGridView;
            if (type == typeof(ProjectTaskSet)) return ShowProjectTaskGridView;
            if (type == typeof(ExpenseSet)) return ShowExpenseGridView;
            if (type == typeof(ProjectSet)) return ShowProjectsGridView;
            if (type == typeof(ClientSet)) return ShowClientsGridView;
            if (type == typeof(UserSet)) return ShowUsersGridView;
            if (type == typeof(TimeOffSet)) return ShowTimeOffGridView;
            if (type == typeof(CategorySet)) return ShowCategoryGridView;
            if (type == typeof(InvoiceSet)) return ShowInvoiceGridView;
            if (type == typeof(ToolControlSet)) return ShowToolControlGridView;
            if (type == typeof(InventorySet)) return ShowInventoryGridView;
            if (type == typeof(ExpenseTemplateSet)) return ShowExpenseTemplateGridView;
            if (type == typeof(WipData)) return ShowWipJobGridView;
            if (type == typeof(LicenseSet)) return ShowUserLicensesGridView;
            if (type == typeof(ExpenseAccountSet)) return ShowExpenseAccountsGridView;
            if (type == typeof(ExpenseTypeSet)) return ShowExpenseTypesGridView;
            if (type == typeof(ExpenseTripSet)) return ShowExpenseTripsGridView;
            return null;
        }

        //-----------------------------------------------------------------------------------
        //  
        //  Logic to create a new recordset of the CURRENTLY SELECTED RECORD TYPE
        //  
        //  e.g. If you select a timelog, and then go to Project Tasks in the Navigation,
        //       then this func will create a new project task.
        //        
        //-----------------------------------------------------------------------------------
        public BaseDataSet CreateNewRecordsetFromSelection()
        {
            // What is the selected recordset type? 
            //   e.g. TaskSet, ProjectTaskSet, ExpenseSet, ProjectSet, ClientSet...
            BaseDataSet TargetRecordset = GetSelectedRecord(null);  // What are we going to create/edit?  The SELECTED TYPE eg Timelog, Project Task, Inventory cost
            // Only the runtime type of whatever GetSelectedRecord(null) returns is used here; the
            // overload below queries the selection again for its values. With nothing selected,
            // nothing is created and null is returned.
            if (TargetRecordset != null)
            {
                Type TargetType = TargetRecordset.GetType();
                return CreateNewRecordsetFromSelection(TargetType);
            }
            return null;
        }

        public BaseDataSet CreateNewRecordsetFromSelection(Type type)
        {
            // License codes skip the editor. AddNewLicenseCode handles entry itself, and the
            // license grid is shown only when it reports true. Null is returned in both cases, so
            // OpenRecordsetEditorByType stops with DialogResult.None.
            if (type == typeof(LicenseSet))
            {
                if (AddNewLicenseCode())
                {
                    ShowUserLicensesGridView();
                }
                return null;
            }

            BaseDataSet        NewTargetRecordset   = null;
            BaseDataSet        SelectedRecordset    = GetSelectedRecord(null);          // What the user selected on the current screen   eg Timelog, Project Task, Inventory cost
            // There are two lookups. The null-type call gives the record whose values seed a
            // record built from scratch. The typed call gives the record that CreateNewRecordFrom
            // derives the new one from.
            BaseDataSet        TargetRecordset      = GetSelectedRecord(type);          // What are we going to base the new record on?   (most recently created of the type requested)
            // Display options default to a fresh set built from the global variables. They are
            // replaced by the active dock view's options when a view is active, and they seed
            // field values of a record built from scratch below.
            BaseDisplayOptions DisplayOptions       = new BaseDisplayOptions(Program.GlobalVars);
            if (ActiveDockContent != null)
            {
                DisplayOptions = ActiveDockContent.DisplayOptions;
            }

            DateTime StartDate;
            DateTime EndDate;
            // The date range and the timesheet check are both read before any record is built,
            // because the date step below needs both answers.
            bool     bHaveDates             = GetSelectedDateRange(out StartDate, out EndDate);
            bool     bIsActiveContentTimesheet = IsActiveContentTimesheet();

            // The first choice is a record derived from the existing one of the requested type.
            // CreateNewRecordFrom may return null, and then the record is built from scratch.
            if ( TargetRecordset != null ) NewTargetRecordset = TargetRecordset.CreateNewRecordFrom();        //  Try to create new rec from the last time that time rec
            if (NewTargetRecordset == null)
            {
                // The fallback needs the type to have a public constructor taking the global
                // variables object; Activator throws if no such constructor exists. The as-cast
                // yields null for a type that is not a BaseDataSet, and that ends in a null
                // return.
                NewTargetRecordset = Activator.CreateInstance(type, new Object[] { Program.GlobalVars }) as BaseDataSet;
                if (NewTargetRecordset != null)
                {
                    // CreateRecord adds the empty record first. Values are then copied from the
                    // selection and afterwards from the display options, so the display options
                    // are applied last.
                    NewTargetRecordset.CreateRecord();
                    if (SelectedRecordset != null) NewTargetRecordset.CopyValuesFromRecordset(SelectedRecordset);
                    if (DisplayOptions   != null) NewTargetRecordset.CopyValuesFromDisplayOptions(DisplayOptions);
                }
            }

            if (bHaveDates)
            {
                // The selected date range is applied only when the active content is a timesheet
                // or nothing is selected. Otherwise the record keeps whatever dates it received
                // from derivation or copying. Example: with a project selected in a grid view and
                // a range available, no range is set.
                if ( bIsActiveContentTimesheet || SelectedRecordset == null)
                {
                    if ( NewTargetRecordset != null ) NewTargetRecordset.SetDateRange(StartDate, EndDate);
                }
            }

            if ( NewTargetRecordset == null)
            {
                return null;
            }
            // Only a set holding exactly one record is returned. Zero or several records give
            // null, which callers treat as a failed creation.
            if (NewTargetRecordset.GetNumRecords() != 1)
            {
                return null;
            }

            return NewTargetRecordset;
        }
        //-----------------------------------------------------------------------------------
        //  
        //  Logic to open either a new timelog, or a new project task for creation.
        //  
        //  When we create a new project task, we can map the selected fields to record.
        //        
        //-----------------------------------------------------------------------------------
        public DialogResult OpenRecordsetEditorByType(Type type)
        {
            // Convenience overload: the view opened after saving comes from the type-to-view
            // mapping above, and the created recordset is discarded.
            BaseDataSet Recordset;
            Action      CreateViewDelegate = GetCreateViewDelegateByType(type);
            return OpenRecordsetEditorByType(type, CreateViewDelegate, out Recordset);
        }

        //-----------------------------------------------------------------------------------
        //  
        //  Logic to open either a new timelog, or a new project task for creation.
        //  
        //  When we create a new project task, we can map the selected fields to record.
        //        
        //-----------------------------------------------------------------------------------
        public DialogResult OpenRecordsetEditorByType(Type type, Action CreateViewDelegate, out BaseDataSet Recordset )
        {
            // Returns DialogResult.None rather than Cancel when no single new record could be
            // built, including every LicenseSet request. This keeps "nothing shown" apart from a
            // user cancel.
            Recordset = CreateNewRecordsetFromSelection(type);
            if (Recordset == null)
            {
                return DialogResult.None;
            }

            // New users get fixed defaults before the editor opens: workgroup "0", active "1" and
            // the name "NewUser". A user with no parent id is attached to the result of
            // QueryTopLevelGroup. That query runs on a separate temporary UserSet rather than on
            // the new record.
            if (Recordset != null && Recordset is UserSet)
            {
                UserSet Record =  Recordset as UserSet;
                Record.SetValue("Workgroup", "0");
                Record.SetValue("Active" , "1");
                Record.SetValue("User" , "NewUser");
                if (String.IsNullOrEmpty(Record.GetParentId()))
                {
                    UserSet TempUser = new UserSet(Program.GlobalVars);
                    Record.SetParentId(TempUser.QueryTopLevelGroup());
                }
            }

            // The display options are chosen the same way as in CreateNewRecordsetFromSelection:
            // the active dock view's options if one is active, otherwise defaults from the global
            // variables.
            BaseDisplayOptions DisplayOptions = new BaseDisplayOptions(Program.GlobalVars);
            if (ActiveDockContent != null)
            {
                DisplayOptions = ActiveDockContent.DisplayOptions;
            }

            // Only DialogResult.OK leads to showing the saved record, the restart check and
            // invoice document creation. Any other result is returned untouched.
            DialogResult Result = FormRecordSetEditor.CreateAndEditNewRecord(Recordset, DisplayOptions);
            if (Result == DialogResult.OK)
            {
                // The view delegate and the new record's GUID go to
                // ShowRecordsetContentByRecordType, so the view shown after saving is tied to the
                // saved record.
                ShowRecordsetContentByRecordType(type, CreateViewDelegate, Recordset.GetGUID(), true);

                if ( Recordset.RestartRequiredOnCreation() )
                {
                    Globals.RestartAppWithMessageBox();
                }
                if (Recordset != null && Recordset is InvoiceSet)
                {
                    if ( Recordset is InvoiceSet InvoiceRecord)
                    {
                        // For a saved invoice, the document file is created and its path fetched.
                        // A non-empty error stops here with a message box, and the method still
                        // returns OK.
                        InvoiceRecord.CreateInvoiceDocumentFile( out string sError);
                        string sPathname = InvoiceRecord.GetInvoiceDocumentPathname();
                        if (!String.IsNullOrEmpty(sError))
                        {
                            MessageBox.Show(sError);
                            return Result;
                        }
                        try
                        {
                            // Process.Start receives the document path rather than a program. Any
                            // exception it throws is caught and shown with the path appended, and
                            // OK is still returned.
                            Process.Start(sPathname);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message + "\r\n\r\n" + sPathname);
                        }
                    }
                }
            }
            return Result;
        }
        #endregion
        #region 4. Ribbon Button Handling
        //-----------------------------------------------------------------------------------
        //     Create Timelogs function
        //-----------------------------------------------------------------------------------
        private void InsertTimeLogRibbonButton_Click(object sender, EventArgs e)
        {
            // Timelogs created from the ribbon open the timesheet view after saving, not the
            // timelog grid that GetCreateViewDelegateByType maps TaskSet to. The created recordset
            // is discarded.
            OpenRecordsetEditorByType(typeof(TaskSet), ShowTimesheetView, out BaseDataSet Recordset );
        }
        //-----------------------------------------------------------------------------------
        //     Create Project Tasks function    
        //-----------------------------------------------------------------------------------
        private void InsertProjectTaskRibbonButton_Click(object sender, EventArgs e)
        {
            // Uses the same create, edit and show flow as the timelog button, opening the project
            // task grid for the saved record.
            OpenRecordsetEditorByType(typeof(ProjectTaskSet), ShowProjectTaskGridView, out BaseDataSet Recordset);
        }
        //-----------------------------------------------------------------------------------
        //     Create Expense function
        //-----------------------------------------------------------------------------------
        private void InsertExpenseRibbonButton_Click(object sender, EventArgs e)
        {
            OpenRecordsetEditorByType(typeof(ExpenseSet), ShowExpenseGridView, out BaseDataSet Recordset);
        }
        //-----------------------------------------------------------------------------------
        //     Create Time Off function
        //-----------------------------------------------------------------------------------
        private void InsertTimeOffRibbonButton_Click(object sender, EventArgs e)
        {
            OpenRecordsetEditorByType(typeof(TimeOffSet), ShowTimeOffGridView, out BaseDataSet Recordset);
        }
        //-----------------------------------------------------------------------------------
        //     Create Invoice function
        //-----------------------------------------------------------------------------------
        private void InsertInvoiceRibbonButton_Click(object sender, EventArgs e)
        {
            // After a successful save, invoices also get a document file created and opened,
            // inside OpenRecordsetEditorByType.
            OpenRecordsetEditorByType(typeof(InvoiceSet), ShowInvoiceGridView, out BaseDataSet Recordset);
        }
        //-----------------------------------------------------------------------------------
        //     Create Expense Template function
        //-----------------------------------------------------------------------------------
        private void InsertExpenseTemplateRibbonButton_Click(object sender, EventArgs e)
        {
            OpenRecordsetEditorByType(typeof(ExpenseTemplateSet), ShowExpenseTemplateGridView, out BaseDataSet Recordset);
        }
        //-----------------------------------------------------------------------------------
        //     Perform a menu command
        //-----------------------------------------------------------------------------------
        public string PerformMenuItem( MenuCmdItem MenuCmdItem)
        {
            // Returns an empty string for a null item, an item without a target recordset or an
            // item with no command text. In those cases nothing runs and the cursor is not
            // changed.
            if (MenuCmdItem == null) return "";
            if (MenuCmdItem.TargetRecordset == null) return "";
            if (String.IsNullOrEmpty(MenuCmdItem.Text)) return "";
            Cursor.Current = Cursors.WaitCursor;
            string sError = "";
            MenuCmdItem AdditionalMenuCmdItem = null;
            // The context carries the whole current selection, so the command receives more than
            // just its target recordset.
            cysafen.AppContext Context = new cysafen.AppContext();
            Context.SelectedRecordsets = GetSelectedRecordsets();
            MenuCmdItem.TargetRecordset.PerformMenuItem(MenuCmdItem.Text, MenuCmdItem, Context, out sError, out AdditionalMenuCmdItem);
            // The toast is shown whether or not the command returned a string.
            Globals.ShowMenuCmdToast(MenuCmdItem);
            // A non-empty string from PerformMenuItem is passed to SetSelectGuidAfterRebuild as
            // the value to select after the 250 ms rebuild, and it is also returned to the caller.
            // An empty string skips the rebuild entirely. If a command puts a record GUID in that
            // string, that row is selected after the rebuild.
            if (!String.IsNullOrEmpty(sError))
            {
                SetSelectGuidAfterRebuild(sError);
                RebuildOnTimer(true, 250);
                return sError;
            }
            return "";
        }

        //-----------------------------------------------------------------------------------
        //     Start a timer
        //-----------------------------------------------------------------------------------
        private void StartTimerRibbonButton_Click(object sender, EventArgs e)
        {
            // Does nothing when no user is logged in, since every later step uses the user id.
            if (Program.GlobalVars.UserLogin == null) return;

            TaskSet Task = new TaskSet(Program.GlobalVars);
            string sGuidOut = "";
            // Only one timer runs per user. If QueryTimingTask finds a running one, an info toast
            // is shown and the task appears in the properties panel. The GUID from the query is
            // then selected after a 250 ms rebuild, and no second timer is started.
            if ( Task.QueryTimingTask(Program.GlobalVars.UserLogin.sUserId, ref sGuidOut))
            {
                StToaster.ShowInfo("", "The timer is already running for " + Program.GlobalVars.UserLogin.sUsername, -1);
                ShowProperties();
                FormViewProperties.DisplayProperties(Task);
                SetSelectGuidAfterRebuild(sGuidOut);
                RebuildOnTimer(true, 250);
                return;
            }

            BaseDisplayOptions DisplayOptions = new BaseDisplayOptions(Program.GlobalVars);
            if (ActiveDockContent != null)
            {
                DisplayOptions = ActiveDockContent.DisplayOptions;
            }
            BaseDataSet SelectedRecordSet = GetSelectedRecord(null);
            // This empty base set is used only to call GetTimelogSet. That call loads the timelog
            // whose id StartTimerFromRecentTimelog produced.
            BaseDataSet Recordset = new BaseDataSet(Program.GlobalVars);
            string sTaskId = "";
            // The current selection is handed over with the user id, and sTaskId receives the id
            // of the started timelog. When GetTimelogSet returns null for that id, the warning
            // toast below is shown instead.
            Task.StartTimerFromRecentTimelog(Program.GlobalVars.UserLogin.sUserId, SelectedRecordSet, out sTaskId);
            TaskSet RunningTask = Recordset.GetTimelogSet(sTaskId, false);
            if (RunningTask != null)
            {
                // The running timelog opens in the editor and the editor's result is ignored. The
                // selection and rebuild are scheduled whether the user confirms or cancels.
                FormRecordSetEditor.CreateAndEditNewRecord(RunningTask, DisplayOptions);
                SetSelectGuidAfterRebuild(sTaskId);
                RebuildOnTimer(true, 250);
                return;
            }
            StToaster.ShowWarning("", "The timer could not be started", -1);

            return;
        }

        //-----------------------------------------------------------------------------------
        // Stop a timer 
        //-----------------------------------------------------------------------------------
        private void StopTimerRibbonButton_Click(object sender, EventArgs e)
        {
            if (Program.GlobalVars.UserLogin == null) return;
            // The timelog grid is shown before any check, so it opens even when no timer is
            // running.
            ShowTimelogGridView();
            TaskSet TaskSet = new TaskSet(Program.GlobalVars);
            string sGuidOut = "";
            // StopTimer, GetGUID and the getters used in the message are called on the same object
            // the query ran on, with no id passed, so the query must come first.
            if (!TaskSet.QueryTimingTask(Program.GlobalVars.UserLogin.sUserId, ref sGuidOut))
            {
                StToaster.ShowInfo("", "The timer is not running!", -1);
                return;
            }
            else
            {
                TaskSet.StopTimer();
                SetSelectGuidAfterRebuild(TaskSet.GetGUID());
                RebuildOnTimer(true, 250);
                // The rebuild is only scheduled before this modal box appears. The 250 ms timer
                // can tick while the box is open, because a modal dialog keeps pumping window
                // messages.
                MessageBox.Show("Your timer is stopped.\r\n\r\n    " + TaskSet.GetStartTimeAsString() + "\r\n    " + TaskSet.GetProjectName());
            }
        }

        //-----------------------------------------------------------------------------------
        // Create Timelógs
        //-----------------------------------------------------------------------------------
        private void NewTimeLogRibbonButton_Click(object sender, EventArgs e)
        {
            OpenRecordsetEditorByType(typeof(TaskSet), ShowTimesheetView, out BaseDataSet Recordset );
        }

        //-----------------------------------------------------------------------------------
        // Start Timer Barcode 
        //-----------------------------------------------------------------------------------
        private void StartTimerBarcodesRibbonButton_Click(object sender, EventArgs e)
        {
            // The barcode button only opens the barcode view; no timer is started here.
            ShowBarcodeView();
        }

        //-----------------------------------------------------------------------------------
        // Timer Status
        //-----------------------------------------------------------------------------------
        private void TimerStatusRibbonButton_Click(object sender, EventArgs e)
        {
            TaskSet Task = new TaskSet(Program.GlobalVars);
            string sGuidOut = "";
            // When a timer is running, its task goes to the properties panel and its start time,
            // project and notes are shown in a dialog. Otherwise a toast says no timer is running
            // for the user.
            if (Task.QueryTimingTask(Program.GlobalVars.UserLogin.sUserId, ref sGuidOut))
            {
                ShowProperties();
                FormViewProperties.DisplayProperties(Task);
                MessageBox.Show("Timer is running for " + Program.GlobalVars.UserLogin.sUsername + "\r\n\r\n" + Task.GetStartTimeAsString() + "\r\n" + Task.GetProjectName() + "\r\n" + Task.GetNotes(), "Timer Status");
            } else
            {
                StToaster.ShowInfo("Timer Status", "Timer is not running for " + Program.GlobalVars.UserLogin.sUsername, -1);
            }
        }
        //-----------------------------------------------------------------------------------
        // Set the ribbon button text and image
        //-----------------------------------------------------------------------------------
        public void UpdateTimerStatusRibbonButton()
        {
            TaskSet Task = new TaskSet(Program.GlobalVars);
            string sGuidOut = "";
            // The text and the 32-pixel icon both follow the single QueryTimingTask result, so
            // they always match.
            bool bHasTask = Task.QueryTimingTask(Program.GlobalVars.UserLogin.sUserId, ref sGuidOut);
            TimerStatusRibbonButton.Image = bHasTask ? Images.GetImageByPreferredSizeStatic(Images.TIMER_RUNNING_ENABLED, 32) : Images.GetImageByPreferredSizeStatic(Images.TIMER_RUNNING_DISABLED, 32);
            TimerStatusRibbonButton.Text = bHasTask ? "Timer Is Running" : "Timer Not Running";
        }

        public void UpdateTimerStatusRibbonButtonOnTimer()
        {
            // Debounces refreshes: the pending timer is stopped and replaced by a new 250 ms one.
            // Several calls within 250 ms therefore produce a single button update, 250 ms after
            // the last call.
            UpdateTimerStatusTimer.Stop();
            UpdateTimerStatusTimer = new Timer();
            UpdateTimerStatusTimer.Interval = 250;
            UpdateTimerStatusTimer.Tick += new EventHandler(UpdateTimerStatusTimer_Tick);
            UpdateTimerStatusTimer.Start();
        }

        private void UpdateTimerStatusTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped on its first tick, so each scheduled refresh runs only once.
            UpdateTimerStatusTimer.Stop();
            UpdateTimerStatusRibbonButton();
        }


        //-----------------------------------------------------------------------------------
        // Search Ribbon button
        //-----------------------------------------------------------------------------------
        private void SearchRibbonButton_Click(object sender, EventArgs e)
        {
            // The search control opens on the active dock view; with no active view the click does
            // nothing.
            BaseDockContent ActiveGridView = GetActiveDockContent();
            if (ActiveGridView != null)
            {
                ActiveGridView.OpenSearchControl();
            }
        }
        //-----------------------------------------------------------------------------------
        // FenmeNex logo web link
        //-----------------------------------------------------------------------------------
        private void StWebsiteRibbonButton_Click(object sender, EventArgs e)
        {
            ShowFenmeNexWebsite();
        }

        //-----------------------------------------------------------------------------------
        // YouTube logo web link
        //-----------------------------------------------------------------------------------
        private void YouTubeRibbonButton_Click(object sender, EventArgs e)
        {
            ShowYouTubeWebpage();
        }

        //-----------------------------------------------------------------------------------
        // Support link
        //-----------------------------------------------------------------------------------
        private void SupportRibbonButton_Click(object sender, EventArgs e)
        {
            ShowFenmeNexContactWebpage();
        }

        //-----------------------------------------------------------------------------------
        // HomeRefresh Ribbon button
        //-----------------------------------------------------------------------------------
        private void HomeRefreshRibbonButton_Click(object sender, EventArgs e)
        {
            // Only recordset views can be rebuilt. If the active view is another kind of dock
            // content, the as-cast gives null and the click does nothing.
            FormRecordsetDockContent ActiveGridView = GetActiveDockContent() as FormRecordsetDockContent;
            if (ActiveGridView != null)
            {
                ActiveGridView.Rebuild(true);
            }
        }
        //-----------------------------------------------------------------------------------
        // Reports Ribbon button
        //-----------------------------------------------------------------------------------
        private void OpenReportRibbonButton_Click(object sender, EventArgs e)
        {
            ChooseReportAndShowReportView();
        }
        //-----------------------------------------------------------------------------------
        // Reports Ribbon button
        //-----------------------------------------------------------------------------------
        private void CustomReportsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowCustomReportsGridView();
        }

        //-----------------------------------------------------------------------------------
        // Reports Ribbon button
        //-----------------------------------------------------------------------------------
        private void ScheduledReportsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowScheduledReportsGridView();
        }

        #endregion
        #region 5. Orb Menu

        //-----------------------------------------------------------------------------------
        // Export Orb Menu item 
        //-----------------------------------------------------------------------------------
        private void ExportRibbonOrbMenuItem_Click(object sender, EventArgs e)
        {
            FileSaveAndExport("xlsx");
        }
        /// <summary>
        /// The export starts from the active view, which proposes a file name for the initial
        /// extension. The save dialog returns the chosen path and extension, and the view writes
        /// the file. Any exception in these steps is caught and shown with its stack trace.
        /// </summary>
        public void FileSaveAndExport(string sInitialExt)
        {
            try
            { 
                BaseDockContent ActiveGridView = GetActiveDockContent();
                if ( ActiveGridView == null)
                {
                    StToaster.ShowInfo("", "Select a grid view to export.", -1);
                    return;
                }
                string sSuggestedPath = ActiveGridView.GetDefaultExportFilename(sInitialExt);
                string sExportPathname, sExt;
                // Only Cancel aborts; any other result goes ahead with the returned path and
                // extension.
                if ( Globals.FileSaveChooseExportFile(sSuggestedPath, out sExportPathname, out sExt) == DialogResult.Cancel)
                {
                    return ;
                }
                Cursor.Current = Cursors.WaitCursor;
                ActiveGridView.Export(sExportPathname, sExt);
            } catch (Exception ex)
            {
                MessageBox.Show("Export error\r\n\r\n" + ex.Message + "\r\n\r\n" + ex.StackTrace);
            }
        }

        #endregion
        #region 6. Printing Code


        //-----------------------------------------------------------------------------------
        // Show print setup
        //-----------------------------------------------------------------------------------
        private void ShowPrintSetup()
        {
            // The dialog edits the form's shared page settings. Only on OK are the settings stored
            // back in StPageSettings and persisted with SavePageSettingsToReg.
            PageSetupDialog PageSetup = new System.Windows.Forms.PageSetupDialog();
            PageSetup.PageSettings = StPageSettings;

            DialogResult Result = PageSetup.ShowDialog();
            if (Result == DialogResult.OK)
            {
                StPageSettings = PageSetup.PageSettings;
                SavePageSettingsToReg();
            }
        }
        #endregion

        #region 7. Printing event handlers

        //-----------------------------------------------------------------------------------
        // Page setup menu item
        //-----------------------------------------------------------------------------------
        private void PageSetupRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            // The menu handlers do no work themselves; each one schedules its action on a one-shot
            // timer.
            ShowPageSetupOnTimer();
        }

        //-----------------------------------------------------------------------------------
        // Print Orb menu item
        //-----------------------------------------------------------------------------------
        private void PrintRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            ShowPrintOnTimer();
        }
        //-----------------------------------------------------------------------------------
        // Print preview menu item
        //-----------------------------------------------------------------------------------
        private void PrintPreviewRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            ShowPrintPreviewOnTimer();
        }
        //-----------------------------------------------------------------------------------
        // Prints everything
        //-----------------------------------------------------------------------------------
        private void PrintRibbonOrbMenuItem_Click(object sender, EventArgs e)
        {
            // The wait cursor is set at click time, before the 250 ms delay, unlike the other
            // print items.
            Cursor.Current = Cursors.WaitCursor;
            ShowQuickPrintOnTimer();
        }

        private void ShowPrintOnTimer()
        {
            // A new timer is made on every click, replacing any pending one; it handles one
            // deferred action and stops on its first tick.
            OpenPrintDialogTimer?.Stop();
            OpenPrintDialogTimer = new Timer();
            OpenPrintDialogTimer.Interval = 250;// 250 millisec to semi-close Orb menu before showing dialog
            OpenPrintDialogTimer.Tick += new EventHandler(OpenPrintDialogTimer_Tick);
            OpenPrintDialogTimer.Start();
        }
        /// <summary>
        /// Follows the same pattern as ShowPrintOnTimer but has its own timer field. Preview,
        /// print, page setup and quick print can therefore be pending at once without cancelling
        /// each other.
        /// </summary>
        private void ShowPrintPreviewOnTimer()
        {
            OpenPrintPreviewDialogTimer?.Stop();
            OpenPrintPreviewDialogTimer = new Timer();
            OpenPrintPreviewDialogTimer.Interval = 250;// 250 millisec to semi-close Orb menu before showing dialog
            OpenPrintPreviewDialogTimer.Tick += new EventHandler(OpenPrintPreviewDialogTimer_Tick);
            OpenPrintPreviewDialogTimer.Start();
        }
        private void ShowPageSetupOnTimer()
        {
            OpenPageSetupDialogTimer?.Stop();
            OpenPageSetupDialogTimer = new Timer();
            OpenPageSetupDialogTimer.Interval = 250;// 250 millisec to semi-close Orb menu before showing dialog
            OpenPageSetupDialogTimer.Tick += new EventHandler(OpenPageSetupDialogTimer_Tick);
            OpenPageSetupDialogTimer.Start();
        }
        private void ShowQuickPrintOnTimer()
        {
            OpenQuickPrintTimer?.Stop();
            OpenQuickPrintTimer = new Timer();
            OpenQuickPrintTimer.Interval = 250;// 250 millisec to semi-close Orb menu before showing dialog
            OpenQuickPrintTimer.Tick += new EventHandler(OpenQuickPrintTimer_Tick);
            OpenQuickPrintTimer.Start();
        }
        //-----------------------------------------------------------------------------------
        // These methods close the ribbon orb menu to prevent it from flickering behind
        // the printer dialog
        //-----------------------------------------------------------------------------------
        private void OpenQuickPrintTimer_Tick(object sender, EventArgs e)
        {
            // Each tick handler stops its timer first, so the action runs once. The view is looked
            // up at tick time, so the view active 250 ms after the click is used. If no view is
            // active, nothing happens.
            OpenQuickPrintTimer.Stop();
            BaseDockContent ActiveGridView = GetActiveDockContent();
            if (ActiveGridView != null)
            {
                ActiveGridView.QuickPrint();
            }
        }

        private void OpenPrintPreviewDialogTimer_Tick(object sender, EventArgs e)
        {
            OpenPrintPreviewDialogTimer.Stop();
            BaseDockContent ActiveGridView = GetActiveDockContent();
            if (ActiveGridView != null)
            {
                ActiveGridView.PrintPreview();
            }
        }
        private void OpenPrintDialogTimer_Tick(object sender, EventArgs e)
        {
            OpenPrintDialogTimer.Stop();
            BaseDockContent ActiveGridView = GetActiveDockContent();
            if (ActiveGridView != null)
            {
                ActiveGridView.Print();
            }
        }
        private void OpenPageSetupDialogTimer_Tick(object sender, EventArgs e)
        {
            // Page setup does not depend on the active view and always opens the dialog on its
            // tick.
            OpenPageSetupDialogTimer.Stop();
            ShowPrintSetup();
        }
        #endregion

        #region 8. Import
        //-----------------------------------------------------------------------------------
        // Handle the import of any CSV
        //-----------------------------------------------------------------------------------
        public bool ImportRecords(string sRecordsetType)
        {
            // Requires an admin. Returns false for a non-admin, a cancelled file dialog or a
            // failed import, and true only when ImportWithRelated succeeds. The menu handlers use
            // that result to decide whether to show and rebuild the grid.
            if (!IsAdmin()) return false;
            string sError = "";
            int iNumUpdated = 0;
            int iNumRelated = 0;

            // The filter only narrows the dialog listing; the "All Files" entry lets any file
            // through to the importer.
            string sExtensions = "CSV Files|*.csv|Microsoft Excel|*.xlsx|Tab Separated|*.tsv|All Files|*.*";
            string sOpenPathname;
            if (Globals.FileOpenChooseImportFileWithFilter(out sOpenPathname, sExtensions) != DialogResult.OK)
            {
                return false;
            }
            Cursor.Current = Cursors.WaitCursor;
            // The whole file is read into memory as raw bytes and passed along with its path.
            // sRecordsetType is the namespace-qualified type name that Type.ToString() produces in
            // the handlers.
            byte[] Base64EncodedFileContents = File.ReadAllBytes(sOpenPathname);

            ImportRecordset Importer = new ImportRecordset(Program.GlobalVars);
            if (Importer.ImportWithRelated(sRecordsetType, sOpenPathname, Base64EncodedFileContents, out iNumUpdated, out iNumRelated, out sError))
            {
                // Example: 12 updated and 1 related gives "12 records updated, 1 related record
                // updated.", and with 0 related that part is left out. A non-empty sError after
                // success is appended as a note instead of failing the import.
                string sMessage = "Success!\r\n\r\n" + iNumUpdated.ToString() + " records updated";
                if (iNumRelated > 0)
                {
                    sMessage += ", " + iNumRelated.ToString() + " related record" + (iNumRelated == 1 ? "" : "s") + " updated";
                }
                sMessage += ".";
                if (!String.IsNullOrEmpty(sError))
                {
                    sMessage += "\r\n\r\nNote: " + sError;
                }

                StToaster.ShowSuccess("File Import", sMessage, 10000);
                return true;
            }
            // On failure the error text is shown in a modal box rather than a toast, and false is
            // returned.
            MessageBox.Show(sError, "File Import");
            return false;
        }

        //-----------------------------------------------------------------------------------
        // Import Project Task Click handler
        //-----------------------------------------------------------------------------------
        private void ImportProjectTasksRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            // The admin check runs here and again inside ImportRecords. Only a true result shows
            // the project task grid and schedules a 250 ms rebuild.
            if (!IsAdmin()) return;
            if (!ImportRecords(typeof(ProjectTaskSet).ToString()))
            {
                return;
            }
            ShowProjectTaskGridView();
            RebuildOnTimer(true, 250);
        }
        //-----------------------------------------------------------------------------------
        // Import Timelog Click handler
        //-----------------------------------------------------------------------------------
        private void ImportTimeLogsRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAdmin()) return;
            if (!ImportRecords(typeof(TaskSet).ToString()))
            {
                return;
            }
            ShowTimelogGridView();
            RebuildOnTimer(true, 250);
        }
        //-----------------------------------------------------------------------------------
        // Import Expense Click handler
        //-----------------------------------------------------------------------------------
        private void ImportExpensesRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAdmin()) return;
            if (!ImportRecords(typeof(ExpenseSet).ToString()))
            {
                return;
            }
            ShowExpenseGridView();
            RebuildOnTimer(true, 250);
        }
        //-----------------------------------------------------------------------------------
        // Import Users Click handler
        //-----------------------------------------------------------------------------------
        private void ImportUsersRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAdmin()) return;
            if (!ImportRecords(typeof(UserSet).ToString()))
            {
                return;
            }
            ShowUsersGridView();
            RebuildOnTimer(true, 250);
        }
        //-----------------------------------------------------------------------------------
        // Import Clients Click handler
        //-----------------------------------------------------------------------------------
        private void ImportClientsRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            // Checks the login's admin flag directly instead of calling IsAdmin, and also returns
            // when no user is logged in.
            if (Program.GlobalVars.UserLogin == null || !Program.GlobalVars.UserLogin.bAdmin) return;
            if (!ImportRecords(typeof(ClientSet).ToString()))
            {
                return;
            }
            ShowClientsGridView();
            RebuildOnTimer(true, 250);
        }
        //-----------------------------------------------------------------------------------
        // Import Projects Click handler
        //-----------------------------------------------------------------------------------
        private void ImportProjectsRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAdmin()) return;
            if (!ImportRecords(typeof(ProjectSet).ToString()))
            {
                return;
            }
            ShowProjectsGridView();
            RebuildOnTimer(true, 250);
        }

        //-----------------------------------------------------------------------------------
        // Import Inventory Click handler
        //-----------------------------------------------------------------------------------
        private void ImportInventoryRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAdmin()) return;
            if (!ImportRecords(typeof(InventorySet).ToString()))
            {
                return;
            }
            ShowInventoryGridView();
            RebuildOnTimer(true, 250);
        }

        //-----------------------------------------------------------------------------------
        // 
        // Import the tasks of an MS Project XML file into the selected project
        //
        //-----------------------------------------------------------------------------------
        private void ImportProjectXmlRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAdmin()) return;
            // Asks the selection for a project. The confirmation text takes its name from the base
            // record, while the import GUID and the later filter use the ProjectSet cast.
            BaseDataSet recordset = GetSelectedRecord(typeof(ProjectSet));
            ProjectSet SelectedProject = recordset as ProjectSet;
            if (recordset == null && SelectedProject == null)
            {
                MessageBox.Show("Select a project in any grid view before choosing Import XML\r\n\r\nExample: Click Projects in \"Home\", then select a project from the list.", "Import MS Project XML Tasks");
                return;
            }

            // The import cannot be undone, so two gates come before any file is read. The first is
            // a Yes/No confirmation naming the project; the second is a file dialog limited to XML
            // files.
            if (MessageBox.Show("Confirm import into FenmeNex project:\r\n    " + recordset.GetName() + "\r\n\r\nThis will bring all the tasks from the XML file to the selected FenmeNex project. This operation cannot be undone.", "Import MS Project XML Tasks", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            string sOpenPathname;
            if (Globals.FileOpenChooseImportFileWithFilter(out sOpenPathname, "MS Project XML Files|*.xml;") != DialogResult.OK)
            {
                return;
            }
            Cursor.Current = Cursors.WaitCursor;

            SimpleMsProjectImport Importer = new SimpleMsProjectImport(Program.GlobalVars);
            string sError = "";
            // On success the project task grid is shown and, when it is found by its content type
            // description, filtered to this project by name and GUID. On failure a message appears
            // only if sError is non-empty. The cursor is reset in both cases.
            if (Importer.ImportFromFile(sOpenPathname, SelectedProject.GetGUID(), ref sError))
            {
                ShowProjectTaskGridView();
                FormRecordsetDockContent ProjectTasksDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.PROJTASKGRID.ToString());
                if (ProjectTasksDockContent != null)
                {
                    ProjectTasksDockContent.FilterItem( SelectedProject.GetName() , "Projects", SelectedProject.GetGUID());
                }
            }
            else if (!String.IsNullOrEmpty(sError))
            {
                MessageBox.Show(sError);
            }
            Cursor.Current = Cursors.Default;
            return;
        }

        //-----------------------------------------------------------------------------------
        // Google Sheets Importer  -  opens a dialog to enter sheet info then imports
        //-----------------------------------------------------------------------------------
        private void ImportGoogleSheetsRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAdmin()) return;

            // The using block disposes the dialog on every path. The dialog supplies the
            // spreadsheet id, tab name and target recordset type used below.
            using (FormGoogleImport Dlg = new FormGoogleImport())
            {
                if (Dlg.ShowDialog(this) != DialogResult.OK) return;

                Cursor.Current = Cursors.WaitCursor;
                string sError = "";
                int    iSuccessCount = 0;
                int    iNumInserted = 0;
                // Credentials are resolved before any sheet is read. A null service means neither
                // path produced one, and sError holds the reason.
                var SheetsService = BuildGoogleSheetsService(out sError);
                if (SheetsService == null)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show(sError, "Google Sheets Import");
                    return;
                }

                StScheduler.GoogleSheetsServiceAccntImporter Importer = new StScheduler.GoogleSheetsServiceAccntImporter(Program.GlobalVars);
                // ReadSheetData returns a DataTable, or null with sError set, and null stops the
                // import.
                var dt = Importer.ReadSheetData(SheetsService, Dlg.SpreadsheetId, Dlg.SheetTabName, out sError);
                if (dt == null)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show(sError, "Google Sheets Import");
                    return;
                }

                // The table is turned into comma-joined text lines, header first, so it can go
                // through the same ImportRecords path as delimited files. Commas inside names and
                // values become spaces so they cannot split a field: a cell "Smith, Ann" becomes
                // "Smith  Ann". Null cells become empty fields.
                List<string> dataRows = new List<string>();
                var     headerCols = new List<string>();

                foreach (System.Data.DataColumn col in dt.Columns)
                    headerCols.Add(col.ColumnName.Replace(",", " "));
                dataRows.Add(string.Join(",", headerCols));

                foreach (System.Data.DataRow row in dt.Rows)
                {
                    var vals = new List<string>();
                    for (int c = 0; c < dt.Columns.Count; c++)
                        vals.Add((row[c]?.ToString() ?? "").Replace(",", " "));
                    dataRows.Add(string.Join(",", vals));
                }


                var Importer2 = new ImportRecordset(Program.GlobalVars);
                // The boolean result is not used; success is judged by sError being empty.
                // Example: 10 imported with 3 inserted reports "10 records imported (3 new, 7
                // updated)".
                Importer2.ImportRecords(Dlg.RecordsetType, dataRows, ',', out iSuccessCount, out iNumInserted, out sError);

                Cursor.Current = Cursors.Default;
                if (string.IsNullOrEmpty(sError))
                {
                    StToaster.ShowSuccess("Google Sheets Import", "Success!\r\n\r\n" + iSuccessCount + " records imported (" + iNumInserted + " new, " + (iSuccessCount - iNumInserted) + " updated)", 10000);
                }
                else
                {
                    MessageBox.Show(sError, "Google Sheets Import");
                }

            }
        }

        //-----------------------------------------------------------------------------------
        // Build a Google Sheets service.
        // Prefers personal OAuth tokens stored for the logged-in user; falls back to the
        // service account in GoogleIntegration.
        //-----------------------------------------------------------------------------------
        private Google.Apis.Sheets.v4.SheetsService BuildGoogleSheetsService(out string sError)
        {
            // sError stays empty on every path that returns a service.
            sError = "";

            // --- Prefer per-user OAuth tokens ---
            string sUserId = Program.GlobalVars.UserLogin != null ? Program.GlobalVars.UserLogin.sUserId : "";
            // Personal tokens are tried first, and only for a logged-in user whose record loads as
            // one row with stored tokens. If GetSheetsService still returns null, its error is
            // dropped and the service account is tried.
            if (!string.IsNullOrEmpty(sUserId))
            {
                var userSet = new cysafen.UserSet(Program.GlobalVars);
                userSet.QueryById(sUserId);
                if (userSet.HasOneRecord() && userSet.LoadGoogleTokens(out _, out _, out _))
                {
                    var oauthService = GoogleOAuthHandler.GetSheetsService(Program.GlobalVars, sUserId, out string oauthErr);
                    if (oauthService != null) return oauthService;
                }
            }

            // --- Fallback: service account ---
            if (!cysafen.GoogleIntegrationSet.GetOrCreate(Program.GlobalVars).LoadServiceAccount(
                out string serviceEmail, out string serviceKey, out string serviceCalId))
            {
                // Reached when the personal path gave no service and no service account could be
                // loaded; null is returned with the message.
                sError = "No Google credentials configured. Connect a personal account or configure a service account in Tools > Google Integration.";
                return null;
            }

            try
            {
                // The credential is built from the service account email and private key with the
                // read-only spreadsheets scope, so this path can read sheets but not change them.
                // A malformed key throws and is reported through sError.
                var credential = new Google.Apis.Auth.OAuth2.ServiceAccountCredential(
                    new Google.Apis.Auth.OAuth2.ServiceAccountCredential.Initializer(serviceEmail)
                    {
                        Scopes = new[] { Google.Apis.Sheets.v4.SheetsService.Scope.SpreadsheetsReadonly }
                    }.FromPrivateKey(serviceKey));
                // The credential authenticates every call made through this service;
                // ApplicationName is only the name sent with the requests.
                return new Google.Apis.Sheets.v4.SheetsService(new Google.Apis.Services.BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "FenmeNex"
                });
            }
            catch (Exception ex)
            {
                sError = "Service account credential error: " + ex.Message;
                return null;
            }
        }
        //-----------------------------------------------------------------------------------
        //  Portfolio View
        //-----------------------------------------------------------------------------------
                //-----------------------------------------------------------------------------------
        // Show the Portfolios Gridview
        //-----------------------------------------------------------------------------------
        public void ShowPortfoliosGridView()
        {
            // Admin and license checks gate this view. An existing portfolio view is reused only
            // while it is still attached to a dock panel; otherwise a new one is added. The active
            // view is then updated, the dock layout saved and the active document highlighted.
            if (!IsAdmin()) return;
            if (!CheckSufficientLicenses()) return;
            Cursor.Current = Cursors.WaitCursor;
            FormRecordsetDockContent ImportProjectTasksDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.PORTFOLIOGRID.ToString());
            if (ImportProjectTasksDockContent != null && ImportProjectTasksDockContent.DockPanel != null)
            {
                ImportProjectTasksDockContent.Show();
            }
            else
            {
                AddPortfolioGridViewToDock();
            }

            CheckSetNewActiveDockContent(ImportProjectTasksDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }
        #endregion
        #region  Assembly Lines Gridview
        public void ShowAssemblyLinesGridView()
        {
            // Uses the same reuse-or-add flow as the portfolio view, gated by the license check
            // alone, with no admin check.
            if (!CheckSufficientLicenses ()) return;
            Cursor.Current = Cursors.WaitCursor;
            FormRecordsetDockContent AssemblyLinesDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.ASSYLINEGRID.ToString());
            if (AssemblyLinesDockContent != null && AssemblyLinesDockContent.DockPanel != null)
            {
                AssemblyLinesDockContent.Show();
            }
            else
            {
                AddAssemblyLinesGridViewToDock();
            }

            CheckSetNewActiveDockContent(AssemblyLinesDockContent);
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }


        #endregion
    }
}
