/*
 * Supplies the time log record set's filter tree, its right-click, non-record and timesheet menus,
 * the handlers for those menu commands, record duplication, value copying from related record
 * sets, paste handling and the timesheet SQL. The menu builders create MenuCmdItem entries whose
 * text comes back into PerformMenuItem, which switches on that exact text, so labels in the
 * builders and case labels must stay in step. Duplication runs from Duplicate, PerformMenuItem or
 * the timer start through DuplicateAndUpdate into DuplicateRecordCore. That method copies the
 * first Tasks row into a new record, resets identity and approval columns, saves it and then
 * recomputes the source project task and project. Admin entries depend on
 * GlobalVars.UserLogin.bAdmin, and a null UserLogin is treated as a read-only, non-admin user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection.Emit;

using OpenAI.Assistants;
using System.Diagnostics;
using System.Security.Policy;
using OpenAI.Files;
using System.Xml.Linq;

using System.Text.Json;
using Renci.SshNet.Messages;

namespace cysafen
{

    /*
       TaskSet
       Represents the data for a Timelog (Tasks).
       Also provides the data management functions.
     */

    public partial class TaskSet : BaseDataSet
    {
        /*******************************************************************
        BuildFilterTreeList
        Build a list of Filter Items.
        Typically overridden so specific derived Recordsets can have their
         own list of Filtered Items.
        Example context menu item
        Select ... Filt _ _ _ _ _ _ user, project, etc.
        ********************************************************************/
        public override List<TreeListItem> BuildFilterTreeList(int nShowActive)
        {
            // DatesRootItem is reused for both date groups; each root is added before its children
            // so the flat list keeps a parent-then-children order.
            TreeListItem DatesRootItem;
            List<TreeListItem> Items = new List<TreeListItem>();

            List<TreeListItem> SubItems = null;

            // Go see if our caches are corrupted
            // puts up a message and clears them out
            CheckClearChangedGlobalCaches();

            // Date Range
            DatesRootItem = new TreeListItem("Date range", "Date range", Images.GetImageStatic(Images.CALENDAR_ENABLED), 0);
            Items.Add(DatesRootItem);
            // The root is passed in so the returned entries can point back to it; Date range and
            // Created are built by the same call and differ only in their root item.
            SubItems = BuildDatesFilterTreeList(DatesRootItem);
            Items.AddRange(SubItems);

            // Created
            DatesRootItem = new TreeListItem("Created", "Created", Images.GetImageStatic(Images.CALENDAR_ENABLED), 0);
            Items.Add(DatesRootItem);
            SubItems = BuildDatesFilterTreeList(DatesRootItem);
            Items.AddRange(SubItems);

            // Clients
            SubItems = BuildClientsFilterTreeList(nShowActive);
            // nShowActive is passed unchanged to the builders that accept it; the billing, timer,
            // completion, duration, Top 500 and search builders take no argument.
            Items.AddRange(SubItems);

            // Projects
            SubItems = BuildProjectsFilterTreeList(nShowActive);
            Items.AddRange(SubItems);

            // Users
            SubItems = BuildUsersFilterTreeList(nShowActive);
            Items.AddRange(SubItems);

            // Categories
            SubItems = BuildCategoriesFilterTreeList(nShowActive);
            Items.AddRange(SubItems);

            // Active Records
            SubItems = BuildActiveFilterTreeList();
            Items.AddRange(SubItems);

            // Billing
            SubItems = BuildBillingFilterTreeList();
            Items.AddRange(SubItems);

            // Timer
            SubItems = BuildTimerFilterTreeList();
            Items.AddRange(SubItems);

            // Project Task Completion
            SubItems = BuildProjectTaskCompletionFilterTreeList();
            Items.AddRange(SubItems);

            // Project Task Duration
            SubItems = BuildProjectTaskDurationFilterTreeList();
            Items.AddRange(SubItems);

            // Portfolio
            SubItems = BuildPortfolioFilterTreeList(nShowActive);
            Items.AddRange(SubItems);

            // Role
            SubItems = BuildRoleFilterTreeList(nShowActive);
            Items.AddRange(SubItems);

            // Project Managers
            SubItems = BuildProjectManagersFilterTreeList(nShowActive);
            Items.AddRange(SubItems);

            // Assy Lines
            SubItems = BuildAssyLinesFilterTreeList(nShowActive);
            Items.AddRange(SubItems);

            // Custom fields
            SubItems = BuildCustomFieldsFilterTreeList(nShowActive);
            Items.AddRange(SubItems);

            // Top X
            SubItems = BuildTop500FilterTreeList();
            // Top X entries come from BuildTop500FilterTreeList, whatever its label shows.
            Items.AddRange(SubItems);

            // Unfiltered Task List
            SubItems = BuildUnfilteredFreeList(nShowActive);
            Items.AddRange(SubItems);

            // Search FIeld
            SubItems = BuildSearchFieldsFilterTreeList();
            Items.AddRange(SubItems);

            // Created diagnostics for filter tree
            AddFilterTreeCreatedDiagnosticsNodes(Items);

            // The result is one flat list in the order the groups were appended above; hierarchy
            // comes from each item's indent level and Parent, so moving these blocks reorders the
            // groups in the filter tree.
            return Items;
        }

        /*******************************************************************
        BuildBillingFilterTreeList
        Build a list of Filter Items.
        ********************************************************************/
        public override List<TreeListItem> BuildBillingFilterTreeList()


        {
            List<TreeListItem> Items = new List<TreeListItem>();

            TreeListItem RootTreeListItem = null;

            // Billing root
            RootTreeListItem = new TreeListItem("Billing", "Billing", Images.GetImageStatic(Images.BILLING_ENABLED), 0);
            // The root sits at indent level 0 with no Parent; its children are built at level 1
            // and link back to it.
            Items.Add(RootTreeListItem);

            // Billing items
            List<TreeListItem> SubItems = BuildBillingDropDownArrayList(RootTreeListItem, 1);
            Items.AddRange(SubItems);

            return Items;
        }

        /// <summary>
        /// Returns six entries, All billing followed by five specific billing states, all using the
        /// billing image and the given indent level.
        /// </summary>
        public List<TreeListItem> BuildBillingDropDownArrayList(TreeListItem Parent, int nIndentLevel)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            // All billing is built inline but ends up with the same shape as the items
            // AddBillingFilterItem makes.
            TreeListItem TreeListItem = new TreeListItem("All billing", "All billing", Images.GetImageStatic(Images.BILLING_ENABLED), nIndentLevel);
            TreeListItem.Parent = Parent;
            Items.Add(TreeListItem);

            // Text and value get the same string, so the value the filter carries is the shown
            // label, and editing a label here changes that value too.
            AddBillingFilterItem(Parent, Items, "Not billable", "Not billable", nIndentLevel);
            AddBillingFilterItem(Parent, Items, "Billable, billed and unbilled", "Billable, billed and unbilled", nIndentLevel);
            AddBillingFilterItem(Parent, Items, "Billable, unbilled", "Billable, unbilled", nIndentLevel);
            AddBillingFilterItem(Parent, Items, "Billable, billed", "Billable, billed", nIndentLevel);
            AddBillingFilterItem(Parent, Items, "Not billed", "Not billed", nIndentLevel);

            return Items;
        }

        /// <summary>
        /// Adds the new item to Items itself and also returns it, so callers may ignore the return
        /// value, as BuildBillingDropDownArrayList does.
        /// </summary>
        public TreeListItem AddBillingFilterItem(TreeListItem Parent, List<TreeListItem> Items, 
            string sText, string sValue, int nIndentLevel)
        {
            TreeListItem TreeListItem = new TreeListItem(sText, sValue, Images.GetImageStatic(Images.BILLING_ENABLED), nIndentLevel);
            TreeListItem.Parent = Parent;
            Items.Add(TreeListItem);
            return TreeListItem;
        }

        /// <summary>
        /// Uses the current Desc as the notes of the copy and a default DateTime as its start, then
        /// reloads the new record by GUID; when duplication fails the empty GUID is what
        /// GetTimelogSet receives.
        /// </summary>
        public override BaseDataSet Duplicate()
        {
            string GUID = DuplicateAndUpdate(GetValue("Desc"), new DateTime());
            return GetTimelogSet(GUID, false);
        }

        /******************************************************************
        DuplicateAndUpdate
        The current record is duplicated and the duplicated record is updated with the new changes.
        The Modified History tag is updated.
        Returns sNewGUID
        *******************************************************************/

        public string DuplicateAndUpdate(string sNewNotes, DateTime NewStartTime)
        {
            // Takes the non-timer path, so end time, duration and cost columns stay as copied from
            // the source, and the history hint becomes DU plus a reference to the source GUID.
            return DuplicateRecordCore(sNewNotes, NewStartTime, false, "DU");
        }

        /// <summary>
        /// Returns the new GUID, or an empty string when this set has no Tasks table, that table
        /// has no rows, or the new record has no row to write into; only row 0 of each table is
        /// read or written.
        /// </summary>
        private string DuplicateRecordCore(string sNewNotes, DateTime NewStartTime, bool bRunningTimer, string sHistoryHint)
        {
            //Get the current record
            DataTable CurrentRecordTable = Tables["Tasks"];
            if (CurrentRecordTable == null) { return ""; }
            if (CurrentRecordTable.Rows.Count == 0) { return ""; }

            // Store off source IDs
            string sSrcProjectID = GetValue("ProjectID");
            // The source IDs are read up front so the rollups at the end target the source's
            // project task and project, which the copy shares since the row is copied whole.
            string sSrcProjectTaskID = GetValue("ProjectTaskID");

            // Duplicate
            TaskSet TaskSet = new TaskSet(GlobalVars);
            // CreateRecord on a fresh set yields the new GUID and a one-row table; the new side is
            // looked up through sDbTable while the source side reads Tasks by name.
            string NewGUID = TaskSet.CreateRecord();
            DataTable NewRecordTable = TaskSet.Tables[TaskSet.sDbTable];
            if (NewRecordTable == null || NewRecordTable.Rows.Count == 0) { return ""; }

            // Copy values
            NewRecordTable.Rows[0].ItemArray = CurrentRecordTable.Rows[0].ItemArray;   // Cool, the two items arrays are identical

            // Created and Modified get the same value, a short date plus long time string in the
            // user's time zone, formatted per the current culture.
            DateTime NowUserTimezone = ConvertDateWithUserTimeZone(DateTime.Now, false);
            string sNow = NowUserTimezone.ToShortDateString() + " " + NowUserTimezone.ToLongTimeString();

            NewRecordTable.Rows[0]["GUID"] = NewGUID;
            NewRecordTable.Rows[0]["Created"] = sNow;
            NewRecordTable.Rows[0]["Modified"] = sNow;
            // History starts empty so the copy carries none of the source's trail.
            NewRecordTable.Rows[0]["History"] = "";
            // Both approval sets are cleared so a duplicate of an approved log is unapproved:
            // flags go to 0 and IDs, dates and notes to DBNull.
            NewRecordTable.Rows[0]["Approved"] = 0;
            NewRecordTable.Rows[0]["ApprovedID"] = DBNull.Value;
            NewRecordTable.Rows[0]["ApprovedDate"] = DBNull.Value;          
            NewRecordTable.Rows[0]["ApprovedNotes"] = DBNull.Value;        
            NewRecordTable.Rows[0]["ClientApproved"] = 0;
            NewRecordTable.Rows[0]["ClientApprovedID"] = DBNull.Value;
            NewRecordTable.Rows[0]["ClientApprovedDate"] = DBNull.Value;
            NewRecordTable.Rows[0]["ClientApprovedNotes"] = DBNull.Value;

            // Set attributes if running time log
            if (bRunningTimer)
            {
                // A timer copy has no end time, zero duration, the not-stopped stop type and the
                // File entry type; DuplicateAndUpdate passes false, so it never reaches this
                // branch.
                NewRecordTable.Rows[0]["EndTime"] = DBNull.Value;
                NewRecordTable.Rows[0]["Duration"] = 0;
                NewRecordTable.Rows[0]["StopType"] = (int)STOP_TYPES.NotStopped;
                NewRecordTable.Rows[0]["EntryType"] = (int)ENTRYTYPE.File;
            }

            // Now update
            TaskSet.SetStartUpdate(NewStartTime);
            TaskSet.SetNotes(sNewNotes);

            // Re-compute pay and bill amounts
            if (bRunningTimer == true)
            {
                // Pay and bill amounts are recomputed only for a timer copy; a plain duplicate
                // keeps the amounts copied with the row.
                TaskSet.UpdateCostValues();
            }

            // New GUID updated with script automatically.  But first update history hint
            if (bRunningTimer)
            {
                TaskSet.sHistoryHint = sHistoryHint;
            }
            else
            {
                // Substring(0, 8) needs a source GUID of at least eight characters; for a source
                // GUID starting 3F2504E0- and hint DU the hint becomes "DU <3F2504E0".
                TaskSet.sHistoryHint = sHistoryHint + " <" + GetValue("GUID").Substring(0, 8);
            }

            // The new record is saved before the rollups run, so the recalculations below can take
            // it into account.
            TaskSet.Update();

            // Recalculate the task's actual work and the project's start and finish
            try
            {
                // Process the task's PercComplet
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                // Recomputes the source project task's actual work from its time logs, with 10
                // passed as the retry count.
                ProjectTaskSet.CheckUpdateActualWorkFromTimeLogsWithRetries(sSrcProjectTaskID, 10);

                // Process the ProjectStart and FinishDate based on the new values
                ProjectSet ProjectSet = new ProjectSet(GlobalVars);
                // The project's start and finish are recomputed after the task's work, using the
                // source project ID.
                ProjectSet.QueryUpdateProjectStartFinish(sSrcProjectID);
            }
            catch (Exception)
            {
                // This passes along to the caller, but if a running timer, 
                // we are not doing anything different
                if (!bRunningTimer)
                {
                    // For a plain duplicate a rollup failure reaches the caller even though the
                    // new record is already saved; for a timer copy it is swallowed and the new
                    // GUID is still returned.
                    throw;
                }
            }

            return NewGUID;
        }

        /******************************************************************
          CopyValuesFromRecordset
         *******************************************************************/
        public override void CopyValuesFromRecordset(BaseDataSet SrcRecordset)
        {
            // A null source leaves this record unchanged, and so does a source of any type not
            // handled below, since no branch matches it.
            if (SrcRecordset == null) { return; }

            // Task
            if (SrcRecordset is TaskSet)
            {
                // From another time log only the assignment fields are taken; Desc, notes, times
                // and cost columns stay as they are.
                SetValue("UserID", SrcRecordset.GetValue("UserID"));
                SetValue("ProjectID", SrcRecordset.GetValue("ProjectID"));
                SetValue("ProjectTaskID", SrcRecordset.GetValue("ProjectTaskID"));
                SetValue("ClientID", SrcRecordset.GetValue("ClientID"));
                SetValue("SubsystemID", SrcRecordset.GetValue("SubsystemID"));
                SetValue("CategoryID", SrcRecordset.GetValue("CategoryID"));
                // Billable is rewritten as the lowercase string true or false, whatever form the
                // source stored it in, after parsing with Globals.StringToBool.
                SetValue("Billable", Globals.StringToBool(SrcRecordset.GetValue("Billable")) ? "true" : "false");
            }
            // Project
            else if (SrcRecordset is ProjectSet)
            {
                var ProjectSet = SrcRecordset as ProjectSet;
                // From a project, its name becomes Desc and its own GUID becomes ProjectID;
                // project task, subproject and category are left untouched.
                SetValue("Desc", ProjectSet.GetName());
                SetValue("ProjectID", SrcRecordset.GetValue("GUID"));
                SetValue("ClientID", SrcRecordset.GetValue("ClientID"));
            }
            // Project Task
            else if (SrcRecordset is ProjectTaskSet)
            {
                var ProjectTaskSet = SrcRecordset as ProjectTaskSet;
                // Desc becomes the project name, a comma and the task name, e.g. "Website, Design"
                // for task Design in project Website.
                SetValue("Desc", ProjectTaskSet.GetProjectName() + ", " + ProjectTaskSet.GetName());
                SetValue("ProjectTaskID", SrcRecordset.GetValue("GUID"));
                SetValue("ProjectID", SrcRecordset.GetValue("ProjectID"));
                SetValue("ClientID", SrcRecordset.GetValue("ClientID"));
                SetValue("SubsystemID", SrcRecordset.GetValue("SubsystemID"));
                SetValue("CategoryID", SrcRecordset.GetValue("CategoryID"));
                SetValue("Billable", Globals.StringToBool(SrcRecordset.GetValue("Billable")) ? "true" : "false");
                SetValue("UserText1", SrcRecordset.GetValue("UserText1"));
                SetValue("UserText2", SrcRecordset.GetValue("UserText2"));
                SetValue("UserText3", SrcRecordset.GetValue("UserText3"));
                SetValue("PayType", SrcRecordset.GetValue("PayType"));
                SetValue("Skills", SrcRecordset.GetValue("Skills"));
                // Custom columns are copied only when the source is a project task.
                CopyCustomColumnsFromRecordset(SrcRecordset);
            }
            // Subproject
            else if (SrcRecordset is SubprojectSet)
            {
                // A subproject supplies ProjectID from its ProjectUID column and its own GUID as
                // SubsystemID; ClientID is taken from the owning project and is skipped when
                // GetProjectSet returns null.
                SetValue("ProjectID", SrcRecordset.GetValue("ProjectUID"));
                SetValue("SubsystemID", SrcRecordset.GetValue("GUID"));
                ProjectSet ProjectSet = ((SubprojectSet)SrcRecordset).GetProjectSet();
                if (ProjectSet != null)
                {
                    SetValue("ClientID", ProjectSet.GetValue("ClientID"));
                }
            }
            // Category
            else if (SrcRecordset is CategorySet)
            {
                // A category source sets only CategoryID.
                SetValue("CategoryID", SrcRecordset.GetValue("GUID"));
            }
        }

        /******************************************************************
          CopyValuesFromDisplayOptions
          Called when creating a new records to initialize its values
          from a display options object.
          This is just a wrapper
         *******************************************************************/
        public override void CopyValuesFromDisplayOptions(BaseDisplayOptions DisplayOptions)
        {
            if (DisplayOptions == null) { return; }

            // Call the base set class
            base.CopyValuesFromDisplayOptions(DisplayOptions);

            // Use the project filter
            string sFilterValues = DisplayOptions.GetFilterValue("Projects");
            // The Projects filter value is applied after the base call, so it overrides any
            // ProjectID the base set; an empty filter leaves the base value in place.
            if (!string.IsNullOrEmpty(sFilterValues))
            {
                SetValue("ProjectID", sFilterValues);
            }
        }

        /******************************************************************
        CanImportDataRow
        Called by the import. 
        Time logs have no specific checks, so every row can be imported.
        *******************************************************************/

        public override bool CanImportDataRow(string[] ImportColumnNames, string[] RowValues, out string sError)
        {
            // The out error must be assigned; it is empty because this method always returns true.
            sError = "";

            return true;
        }

        /// <summary>
        /// Always returns null, so no import row is matched to an existing time log here.
        /// </summary>
        public override BaseDataSet QueryForImportRecordsetByName(string[] ImportFieldNames, string[] RowValues)
        {
            // For timelogs, there is not a good "primary key" to qualify on.
            return null;
        }

        /// <summary>
        /// Builds the right click menu for a single time log.
        /// </summary>
        /// <param name="SelectedRecordset"></param>
        /// <param name="AppContext"></param>
        /// <returns></returns>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> Items = new List<MenuCmdItem>();

            // With no current record the menu is empty, and the base class items are not added
            // either.
            if (!HasRecord()) { return Items; }

            // The grid check compares the selected set's table name to tasks case-insensitively;
            // only when it holds are the project task, project and Admin menus added below.
            bool bTimeLogGrid = ((SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == "tasks"));
            // These two flags pick the stop entry: a timer running elsewhere gives Stop timer,
            // this log running gives Stop this timer, and with none running neither appears.
            bool bRunningTimer = IsTimerRunning();
            bool bThisRunningTimer = IsThisTimelogRunning();
            // A null UserLogin counts as non-admin, which hides every admin-only entry.
            bool bTimerAdmin = GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin;

            MenuCmdItem MenuCmdItem;

            // Timelog
            MenuCmdItem = new MenuCmdItem("Time log: " + GetShortStartDateAsString(), Images.RECORD_TIMELOG_ENABLED, SelectedRecordset, this);
            MenuCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));

            MenuCmdItem.Items.Add(new MenuCmdItem("New time log", Images.ADD, this, typeof(TaskSet)));

            // The Delete confirmation quotes the start time and trimmed description so the user
            // sees which log will be removed.
            MenuCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
               Prompt.SimpleYesNoConfirmation("Delete Time Log", String.Format("Are you sure you want to delete the time log?\r\n    {0}\r\n\r\nThis cannot be undone!\r\n\r\nDo you wish to proceed?",
                   GetStartTimeAsString() + " " + GetDescription().Trim()))));

            // The Duplicate prompt is prefilled with the current notes; PerformMenuItem's
            // Duplicate case reads the entered value back as the new notes.
            MenuCmdItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this,
                Prompt.PromptForValue("Duplicate Time Log",
                   "Are you sure you want to duplicate this time log?\r\nEnter notes to proceed.",
                   GetNotes(),
                   false)));

            // An item whose text is - acts as a separator.
            MenuCmdItem.Items.Add(new MenuCmdItem("-", "", null, null));

            // PerformMenuItem handles this text in the same case as Start timer.
            MenuCmdItem.Items.Add(new MenuCmdItem("Start timer like this one", Images.TIMER_START_ENABLED,
                SelectedRecordset, this));

            if (bRunningTimer && !bThisRunningTimer)
            {
                MenuCmdItem.Items.Add(new MenuCmdItem("Stop timer", Images.TIMER_STOP_ENABLED, SelectedRecordset, this));
            }
            if (bThisRunningTimer)
            {
                MenuCmdItem.Items.Add(new MenuCmdItem("Stop this timer", Images.TIMER_STOP_ENABLED, SelectedRecordset, this));
            }
            if (bTimerAdmin)
            {
                MenuCmdItem.Items.Add(new MenuCmdItem(
                    "Stop all timers for all users", Images.TIMER_STOP_ENABLED,
                    SelectedRecordset, this,
                    Prompt.SimpleYesNoConfirmation("Stop All Timers", "Stop all timers for all users?\r\n\r\nAre you sure?")));

                // Adds stop entries scoped once by this log's user and once by its project, with
                // the other argument left empty.
                AddStopRunningTimersMenu(MenuCmdItem, GetUserId(), "");
                AddStopRunningTimersMenu(MenuCmdItem, "", GetProjectId());
                AddNewWindowAllRunningTimers(MenuCmdItem);
            }

            MenuCmdItem.Items.Add(new MenuCmdItem("-", "", null, null));


            MenuCmdItem.Items.Add(new MenuCmdItem("Split time log", Images.TIMER_RUNNING_ENABLED, SelectedRecordset, this));

            // The time log submenu comes first; related record menus, Admin and then the base
            // items follow.
            Items.Add(MenuCmdItem);

            //Add the admin set dropdown.
            if (bTimeLogGrid)
            {
                // Get the project task otherwise
                ProjectTaskSet ProjectTaskSet = GetProjectTaskSet(GetValue("ProjectTaskID"), false);
                // A log with no project task, or no project, simply gets no submenu for it.
                if (ProjectTaskSet != null)
                {
                    // The project task and project menus receive the same SelectedRecordset and
                    // AppContext as this menu.
                    List<MenuCmdItem> ProjectTaskItems = ProjectTaskSet.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
                    Items.AddRange(ProjectTaskItems);
                }

                // Get the project otherwise
                ProjectSet ProjectSet = GetProjectSet(GetValue("ProjectID"), false);
                if (ProjectSet != null)
                {
                    List<MenuCmdItem> ProjectItems = ProjectSet.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
                    Items.AddRange(ProjectItems);
                }

                if (bTimerAdmin)
                {
                    // Each Admin entry carries a view name string rather than a record command.
                    MenuCmdItem AdminMenuCmdItem = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);

                    AdminMenuCmdItem.Items.Add(new MenuCmdItem("Approve time and expenses", Images.TIMESHEET, this, "ShowApproveTimesheetsGridView"));
                    AdminMenuCmdItem.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));
                    AdminMenuCmdItem.Items.Add(new MenuCmdItem("Overtime rules", Images.TIMESHEET, this, "ShowOvertimeGridView"));
                    AdminMenuCmdItem.Items.Add(new MenuCmdItem("Rounding rules", Images.RECORD_TIMELOG_ENABLED, this, "ShowRoundingGridView"));
                    Items.Add(AdminMenuCmdItem);
                }
            }

            // Get from base class
            List<MenuCmdItem> BaseItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // The separator is added only when the base class returns items, so no trailing
            // separator appears.
            if (BaseItems != null && BaseItems.Count > 0)
            {
                Items.Add(new MenuCmdItem("-", "", null, null));
                Items.AddRange(BaseItems);
            }

            return Items;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> Items = new List<MenuCmdItem>();

            // A null UserLogin counts as non-admin here as well.
            bool bTimerAdmin = GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin;

            // New time log is offered to every caller, with or without admin rights.
            Items.Add(new MenuCmdItem("New time log", Images.ADD, this, typeof(TaskSet)));

            // The Admin submenu is always built but added only for admins, and it holds two
            // entries against four in the single record menu.
            MenuCmdItem AdminMenuCmdItem = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, this, this);

            AdminMenuCmdItem.Items.Add(new MenuCmdItem("Approve time and expenses", Images.TIMESHEET, this, "ShowApproveTimesheetsGridView"));
            AdminMenuCmdItem.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));

            if (bTimerAdmin)
            {
                Items.Add(AdminMenuCmdItem);
            }

            return Items;
        }

        /// <summary>
        /// Build the tabbed list 
        /// </summary>
        /// <param name="DisplayOptions"></param>
        /// <returns></returns>
        public List<MenuCmdItem> GetTimesheetMenuCmdItems(BaseDisplayOptions DisplayOptions)
        {
            List<MenuCmdItem> Items = new List<MenuCmdItem>();

            string sTimesheetSubmittedMessage = "";
            string sTimesheetHoursApprovedMessage = "";
            string sTimesheetRejectedMessage = "";
            // The pending text is fixed; the other three messages come back from the UserSet
            // status queries below.
            string sSubmitForApprovalPendingText = "Timesheet is pending approval";

            // Normalize dates so all one click logic can use SelectedDate alone.
            TimesheetGridDisplayOptions TimesheetGridDisplayOptions = DisplayOptions as TimesheetGridDisplayOptions;
            if (TimesheetGridDisplayOptions != null)
            {
                // Dates are set up before the status queries so they see normalized dates; other
                // display option types skip this step.
                TimesheetGridDisplayOptions.SetupTimesheetDates();
            }

            bool bTimesheetAdmin = GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin;

            // Each status query uses its own UserSet and returns its message through an out
            // parameter.
            bool bTimesheetSubmitted = (new UserSet(GlobalVars)).GetFilteredUserTimesheetSubmitted(DisplayOptions, out sTimesheetSubmittedMessage);
            bool bTimesheetHoursApproved = (new UserSet(GlobalVars)).GetFilteredUserTimesheetHoursApproved(DisplayOptions, out sTimesheetHoursApprovedMessage);
            bool bTimesheetRejected = (new UserSet(GlobalVars)).GetFilteredUserTimesheetRejected(DisplayOptions, out sTimesheetRejectedMessage);

            //Admin items
            Items.Add(new MenuCmdItem("Previous week", Images.CALENDAR_ENABLED, this, "GoTimesheetPreviousWeek"));
            Items.Add(new MenuCmdItem("Next week", Images.CALENDAR_ENABLED, this, "GoTimesheetNextWeek"));
            Items.Add(new MenuCmdItem("This week", Images.CALENDAR_ENABLED, this, "GoTimesheetThisWeek"));

            // Pay Periods
            PayPeriodSet PayPeriodSet = new PayPeriodSet(GlobalVars);
            // Pay period entries are appended to the same list by reference, after the week
            // navigation items.
            PayPeriodSet.CheckAddPayPeriodsToMenuCmdItems(ref Items);

            Items.Add(new MenuCmdItem("-", "", null, null));

            Items.Add(new MenuCmdItem("Favorites", Images.RECORD_PROJECT_ENABLED, this, "OpenProjectsFavoritesDialog"));

            Items.Add(new MenuCmdItem("-", "", null, null));

            // Once submitted, the approved and rejected lines can both appear, and the pending
            // line shows only when neither is set; e.g. submitted but not yet reviewed gives the
            // submitted line plus the pending line.
            if (bTimesheetSubmitted)
            {
                // This entry has a null target and only a view name string.
                Items.Add(new MenuCmdItem(sTimesheetSubmittedMessage, Images.TIMESHEET, null, "SubmitTimesheetForApproval"));
                if (bTimesheetHoursApproved)
                {
                    Items.Add(new MenuCmdItem(sTimesheetHoursApprovedMessage, Images.CHECK, null, this,
                        Prompt.SimpleOKConfirmation("Timesheet Approval", sTimesheetHoursApprovedMessage)));
                }
                if (bTimesheetRejected)
                {
                    Items.Add(new MenuCmdItem(sTimesheetRejectedMessage, Images.FAIL, null, this,
                        Prompt.SimpleOKConfirmation("Timesheet Approval", sTimesheetRejectedMessage)));
                }
                if (!bTimesheetHoursApproved && !bTimesheetRejected)
                {
                    Items.Add(new MenuCmdItem(sSubmitForApprovalPendingText, Images.RECORD_USER_ENABLED, null, null,
                        Prompt.SimpleOKConfirmation("Timesheet Approval", sSubmitForApprovalPendingText)));
                }
            }
            else
            {
                // The name in the submit label falls back from the filtered user's name, to the
                // login username, to empty when there is no login.
                string sCurrentUser = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUsername : "";
                UserSet UserSet = DisplayOptions.GetFilteredUserSet(GlobalVars.UserLogin);
                if (UserSet != null)
                {
                    sCurrentUser = UserSet.GetName();
                }
                Items.Add(new MenuCmdItem("Submit timesheet for approval for " + sCurrentUser, Images.TIMESHEET, null, "SubmitTimesheetForApproval"));
            }
            if (bTimesheetAdmin)
            {
                Items.Add(new MenuCmdItem("-", "", null, null));
                Items.Add(new MenuCmdItem("Approve time and expenses", Images.TIMESHEET, this, "ShowApproveTimesheetsGridView"));
                Items.Add(new MenuCmdItem("Pay periods", Images.CALENDAR_ENABLED, this, "ShowPayPeriodsGridView"));
                Items.Add(new MenuCmdItem("Lock date ranges", Images.CALENDAR_ENABLED, this, "ShowLockDateRangesGridView"));
            }

            return Items;
        }

        //Menu's installed on timelogs
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem,
           AppContext AppContext,
           out String sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = "";
            string sActiveGUID = GetGUID();   //Remember, non winform can set the GUID themselves, so don't keep checking at top of routine
            String sNotes = "";
            DateTime SelectedDate = DateTime.Now;
            // The selected date replaces now only when its year is after 1970, so a default
            // DateTime in the context is ignored.
            if (MenuCmdItem.AppContext != null && MenuCmdItem.AppContext.SelectedDate.Year > 1970)
            {
                SelectedDate = MenuCmdItem.AppContext.SelectedDate;
            }

            //Cor pattern to use common code for pendingtasks and remote timelogs
            TaskSet TaskSet = new TaskSet(GlobalVars);
            string sTimerTaskGUID = "";
            // With no login the flag stays false and QueryTimingTask is not called.
            bool bTimerStarted = (GlobalVars.UserLogin != null &&
               TaskSet.QueryTimingTask(GlobalVars.UserLogin.sUserId, ref sTimerTaskGUID));

            switch (sMenuText)
            {
                case "Duplicate":

                    // Notes come from the prompt only when a value was entered and is non-empty;
                    // otherwise the fixed default text is used.
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sNotes = MenuCmdItem.Prompt.sValue;
                    }
                    if (string.IsNullOrEmpty(sNotes))
                    {
                        sNotes = "Duplicated time log";
                    }

                    // The new GUID goes back to the caller through sNewRecordId and is empty when
                    // duplication failed.
                    sNewRecordId = DuplicateAndUpdate(sNotes, new DateTime());
                    return;


                case "Start timer":
                case "Start timer like this one":

                    // Get out quick if we are a readonly user
                    if (GlobalVars.UserLogin == null)
                    {
                        return;
                    }

                    // Stop all timers for this user
                    string sOutput;
                    // The user's existing timers are stopped before the new one is created.
                    new TaskSet(GlobalVars).StopAllTimersByValues(
                        GlobalVars.UserLogin.sUserId, "", "", out sOutput);

                    // Create a time log (Duplicated Timelog) but set timer attributes
                    // Note: no need to fixup the Desc as it is the same
                    sNewRecordId = DuplicateAndUpdate(GetNotes(), new DateTime());
                    // If the duplicate cannot be reloaded, a blank record is created instead and
                    // its GUID is returned.
                    TaskSet NewTimerTimelog = GetTimelogSet(sNewRecordId, false);
                    if (NewTimerTimelog == null)
                    {
                        NewTimerTimelog = new TaskSet(GlobalVars);
                        NewTimerTimelog.CreateRecord();
                        sNewRecordId = NewTimerTimelog.GetGUID();
                    }
                    if (NewTimerTimelog != null)
                    {
                        // The timer belongs to the logged in user even when it was started from
                        // another user's log.
                        NewTimerTimelog.SetUserId(GlobalVars.UserLogin.sUserId);
                        // Clearing EndTime and setting Duration to 0 turns the saved duplicate
                        // into a running timer before costs are recomputed.
                        NewTimerTimelog.SetValue("EndTime", null);
                        NewTimerTimelog.SetValue("Duration", "0");
                        NewTimerTimelog.UpdateCostValues();
                        NewTimerTimelog.sHistoryHint = "LT";
                        NewTimerTimelog.Update();
                    }
                    return;


                case "Stop timer":

                    // Get out quick if we are a readonly user
                    if (GlobalVars.UserLogin == null)
                    {
                        return;
                    }

                    // Find the current running timer
                    if (!bTimerStarted)
                    {
                        return;
                    }

                    // Get the current running set and call its timer stop
                    sNewRecordId = TaskSet.GetGUID();
                    TaskSet.StopTimer();
                    return;

                case "Stop this timer":

                    // Find the current running timer - this may be someone else's timer if an admin is logged in.
                    StopTimer();
                    return;

                case "Stop all timers for all users":

                    // Stop all timers - for all users
                    StopAllRunningTimers();
                    return;

                case "Previous week":
                    // Previous week and Next week end here without doing anything and are kept
                    // away from the base handler.
                    return;

                case "Next week":
                    return;

                case "Split time log":
                    // Splitting acts on this log, not on the scratch set above.
                    SplitThisTimelog();
                    return;

                default:
                    // Any other text, including the Admin and base menu entries, falls through to
                    // the base class.
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    return;
            }
        }

        /// <summary>
        /// Counts running timers, then either attaches a No Timers OK prompt when there are none or
        /// a NewWindowInfo for a grid window titled Timers.
        /// </summary>
        private void AddNewWindowAllRunningTimers(MenuCmdItem Menu)
        {
            TaskSet TaskSet = new TaskSet(GlobalVars);
            int nRunningTimers = TaskSet.QueryAllRunningTimers();
            string sTaskWhere = nRunningTimers.ToString();
            var MenuCmdItem = new MenuCmdItem("New Window: All running timers", "");
            MenuCmdItem.TargetRecordset = this;
            MenuCmdItem.SenderRecordset = this;
            Menu.Items.Add(MenuCmdItem);
            if (nRunningTimers == 0)
            {
                MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("No Timers", "There are no running timers");
            }
            else
            {
                NewWindowInfo NewWindowInfo = new NewWindowInfo();

                RecordsetGridDisplayOptions DO = new RecordsetGridDisplayOptions(GlobalVars);
                // An upper-case new GUID suffix makes the content description unique, so each
                // window opened this way is distinct.
                var sUniqueSuffixId = Guid.NewGuid().ToString().ToUpper();
                NewWindowInfo.Recordset = TaskSet;
                NewWindowInfo.DisplayOptionsOptions = DO;
                NewWindowInfo.sTitle = "Timers";
                NewWindowInfo.ContentType = BaseDataSet.CONTENTTYPE.TIMELOGGRID;
                NewWindowInfo.sContentDescription = BaseDataSet.CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sUniqueSuffixId;
                DO.SetSpecialPurposeFilter("Specific records (" + sTaskWhere + ")");
                MenuCmdItem.NewWindowInfo = NewWindowInfo;
            }
        }

        /// <summary>
        /// Pastes the given record in the context of this time log
        /// </summary>
        /// <param name="Recordset"></param>
        /// <param name="PastedRecordIds"></param>
        public override void Paste(BaseDataSet Recordset, ref List<string> PastedRecordIds)
        {
            // Nothing is pasted without a source record or without a GUID on it.
            if (Recordset == null) { return; }
            string sRecordId = Recordset.GetGUID();
            if (string.IsNullOrEmpty(sRecordId))
            {
                return;
            }

            // I'm from project -> paste into project
            ProjectSet ProjectSet = Recordset as ProjectSet;
            if (ProjectSet != null)
            {
                // Project, subproject and project task sources are handed to that set's own Paste;
                // the checks are independent, so every type that matches runs.
                ProjectSet.Paste(ProjectSet, ref PastedRecordIds);
            }

            // I'm from subproject -> paste into subproject
            SubprojectSet SubprojectSet = Recordset as SubprojectSet;
            if (SubprojectSet != null)
            {
                SubprojectSet.Paste(SubprojectSet, ref PastedRecordIds);
            }

            // I'm from project task -> paste into project task
            ProjectTaskSet ProjectTaskSet = Recordset as ProjectTaskSet;
            if (ProjectTaskSet != null)
            {
                ProjectTaskSet.Paste(ProjectTaskSet, ref PastedRecordIds);
            }

            //I'm from a timelog, duplicate, so no dependencies
            TaskSet TaskSet = Recordset as TaskSet;
            if (TaskSet != null)
            {
                // A pasted time log is moved to this log's project and subproject, reset as new
                // and saved, and only then is its GUID recorded.
                TaskSet.SetProjectId(GetProjectId());
                TaskSet.SetSubprojectId(GetSubprojectId());
                TaskSet.ResetNewRecordValues();
                TaskSet.Update();

                // Pasted ID's are processed by the caller
                PastedRecordIds.Add(sRecordId);
            }
        }

        public override BaseDataSet QueryTimesheet(TimesheetGridDisplayOptions DisplayOptions, out string sSql)
        {
            // The generated SQL is returned to the caller along with the loaded set.
            sSql = BuildTimesheetSql(DisplayOptions);

            TaskSet Timesheet = new TaskSet(GlobalVars);
            Timesheet.QuerySql(sSql);
            return Timesheet;
        }

        public string BuildTimesheetSql(TimesheetGridDisplayOptions DisplayOptions)
        {
            // Each clause gets its keyword and line breaks only when non-empty, e.g. a where text
            // "x = 1" becomes a line break, WHERE, a line break, four spaces and "x = 1", while an
            // empty where text drops WHERE entirely.
            string sSelectClause = BuildSelectClause(DisplayOptions, "Tasks");

            string sWhereClause = BuildWhereClause(DisplayOptions);
            // The from text gets only a leading line break here and no keyword of its own.
            string sFromClause = BuildFromClause("Tasks", null);
            string sOrderByClause = BuildTimesheetOrderByClause(DisplayOptions);
            if (!string.IsNullOrEmpty(sFromClause))
            {
                sFromClause = "\r\n" + sFromClause;
            }
            if (!string.IsNullOrEmpty(sWhereClause))
            {
                sWhereClause = "\r\nWHERE\r\n    "+sWhereClause;
            }
            if (!string.IsNullOrEmpty(sOrderByClause))
            {
                sOrderByClause = "\r\nORDER BY\r\n    " + sOrderByClause;
            }
            // The pieces are joined in select, from, where, order by order.
            return sSelectClause + sFromClause + sWhereClause + sOrderByClause;
        }
    }
}
