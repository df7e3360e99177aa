/*
 * Supplies the project-task recordset's import hooks, context menus and their command handling,
 * property-grid properties, paste handling and the timesheet task query. During import,
 * QueryForImportRecordsetByName finds an existing task by name inside a named project and optional
 * subproject, and AfterImportDataRow then writes the successor and predecessor link columns. The
 * menu builders create MenuCmdItem trees whose text labels are matched word for word by the switch
 * in PerformMenuItem, so a label and its case must change together. The property setters write
 * through SetValue and save at once with Update; the start, finish and duration setters then push
 * date changes on to successor tasks. QueryTimesheetTasks builds an OLE DB SELECT from the
 * display-option filters and fills the ProjectTasks table.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using System.Drawing;

namespace cysafen
{
    public partial class ProjectTaskSet : BaseDataSet
    {
        

        #region Virtual Method Overrides

        // get subprojects for projects with the same name
        public override string QueryForImportRecordsetByName(string sNameValue, string[] ImportFieldNames, string[] RowValues)
        {
            // Column positions are found case-insensitively and are -1 when the header is absent,
            // which the range checks below treat the same as an out-of-range index.
            int idxProject = Array.FindIndex(ImportFieldNames, t => t.Equals("Project", StringComparison.InvariantCultureIgnoreCase));
            int idxSubproject = Array.FindIndex(ImportFieldNames, t => t.Equals("Subproject", StringComparison.InvariantCultureIgnoreCase));

            // Without a usable Project value the lookup falls back to the base class, which is not
            // limited to any project.
            if (idxProject < 0 || idxProject >= RowValues.Length)
                return base.QueryForImportRecordsetByName(sNameValue, ImportFieldNames, RowValues);

            string sProject = RowValues[idxProject];
            if (string.IsNullOrEmpty(sProject))
                return base.QueryForImportRecordsetByName(sNameValue, ImportFieldNames, RowValues);

            // check for project with this name
            ProjectSet projectSet = new ProjectSet(GlobalVars);
            projectSet.QueryByName(sProject);
            // Exactly one project must match the name; no match or several same-named projects
            // return an empty id rather than falling back to the base lookup.
            if (projectSet.GetNumRecords() != 1)
                return "";

            string sProjectId = projectSet.GetGUID();
            if (string.IsNullOrEmpty(sProjectId))
                return "";

            // shorten where clause and search within project
            string sSubprojectId = "";
            string sSubproject = "";
            // The subproject is optional: if the column is missing or no subproject of that name
            // exists under the project, sSubprojectId stays empty and that is what the task search
            // receives.
            if (idxSubproject >= 0 && idxSubproject < RowValues.Length)
            {
                sSubproject = RowValues[idxSubproject];
                SubprojectSet subprojectSet = new SubprojectSet(GlobalVars);
                // The subproject is searched only within the resolved project, so same-named
                // subprojects in other projects are never picked; with several matches the current
                // record's GUID is used.
                subprojectSet.QueryByName(sSubproject, sProjectId, "");
                if (subprojectSet.GetNumRecords() > 0)
                    sSubprojectId = subprojectSet.GetGUID();
            }

            string sGuid = "";
            // QueryByName returns a match count and leaves this set on the match. Example: Project
            // "Alpha", Subproject "Phase 1", name "Design" resolves Alpha's GUID, then Phase 1
            // within Alpha, then the task "Design" within both.
            if (QueryByName(sNameValue, sProjectId, sSubprojectId) > 0)
                sGuid = GetGUID();
            
            return sGuid;
        }

        /// <summary>
        /// Runs after an imported row has been written and handles only the successor and
        /// predecessor link columns. Headers and values are paired by index, so ImportFieldNames
        /// must be at least as long as RowValues.
        /// </summary>
        public override bool AfterImportDataRow(string[] ImportFieldNames, string[] RowValues, out string sError)
        {
            sError = "";
            
            try
            {
                List<RecordsetPropertyDescriptor> descriptors = GetPropertyDescriptors();

                for (int i = 0; i < RowValues.Length; i++)
                {
                    string sValue = RowValues[i];
                    string sImportPropertyName = ImportFieldNames[i];

                    // The import bookkeeping columns for duplicate handling and existing-record
                    // matching are skipped, since they are not task properties.
                    if (string.Compare(sImportPropertyName, ImportRecordset.FIELD_DUPLICATE, true) != 0
                    && string.Compare(sImportPropertyName, ImportRecordset.FIELD_EXISTINGRECORD, true) != 0)
                    {
                        RecordsetPropertyDescriptor descriptor = null;
                        // A header is matched first against property names and then against
                        // database column names, so either form works in the import file.
                        descriptor = RecordsetPropertyDescriptor.FindPropertyByName(
                            descriptors, sImportPropertyName.Trim());
                        if (descriptor == null)
                            descriptor = RecordsetPropertyDescriptor.FindPropertyByDbColumn(
                                descriptors, sImportPropertyName.Trim());

                        // An unmatched header gives a null column; string.Compare orders null
                        // before any string, so neither branch below runs for it.
                        string sDbColumn = descriptor != null ? descriptor.sDbColumn : null;

                        if (string.Compare(sDbColumn, "Successors_Property", true) == 0)
                        {
                            // Each link column is set and saved on its own, so if the predecessor
                            // write fails the successor write already made stays saved.
                            SetValueByPropertyNameOrDbColumn("Successors_Property", sValue);
                            Update();
                        }

                        if (string.Compare(sDbColumn, "Predecessors_Property", true) == 0)
                        {
                            SetValueByPropertyNameOrDbColumn("Predecessors_Property", sValue);
                            Update();
                        }

                        }
                } // end for

                return true;
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining columns; updates already made are kept, and
                // the message plus stack trace go back to the caller with false.
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }

        }

        /// <summary>
        /// Builds the context menu for the current task. It returns an empty list when there is no
        /// current record, and every label added here that is not handled by a named method or
        /// window must match a case in PerformMenuItem.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> lstMenuCmdItems = new List<MenuCmdItem>();

            if (!HasRecord())
                return lstMenuCmdItems;

            // The global user set is loaded once and cached in the UserSet field for later menu
            // builds.
            if (UserSet == null)
                UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);

            // The links, project, Admin, AI and advanced menus are added only when the selected
            // recordset is a ProjectTasks table; the table name is compared in lower case.
            bool bFocusedIsPasteToRecordset = (SelectedRecordset != null)
                && (SelectedRecordset.sDbTable.ToLower() == "projecttasks");

            bool bAdmin = GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin;
            bool bUserLogin = GlobalVars.UserLogin != null;

            // Each right is checked separately, and while UserSet is null none of the delete, edit
            // or new items appear.
            bool bDeleteProjectTask = UserSet != null && UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_PT_DEL);
            bool bEditProjectTask = UserSet != null && UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_PT_EDIT);
            bool bNewProjectTask = UserSet != null && UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_PT_NEW);

            bool bLogTimerRunning = IsTimerRunning();
            bool bHasAiRight = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_AI_ACCESS);
            bool bHasAdvancedProjectManagementFeature = HasAdvancedProjectManagementFeature();

            // TopLevelMenu is the current ProjectTask record name
            MenuCmdItem menu = new MenuCmdItem("Project Task: " + GetName(), Images.RECORD_PROJECTTASK_ENABLED);

            // Properties is the one task command that needs no right.
            menu.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));

            // handle ADD
            if (bNewProjectTask)
                menu.Items.Add(new MenuCmdItem("New project task", Images.ADD,
                    this, typeof(ProjectTaskSet)));

            // handle EDIT
            if (bEditProjectTask)
                menu.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this,
                    Prompt.PromptForValue("Rename Project Task", "Enter a new name to proceed.", GetName(), false)));

            // handle DELETE
            if (bDeleteProjectTask)
                menu.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
                    Prompt.YesNoWithDoubleVerification("Delete Task", "Are you sure you want to delete the task?\r\n    " + GetName() + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", Prompt.sDoubleVerifyYES)));

            // handle DUPLICATE
            if (bNewProjectTask)
                menu.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this,
                            Prompt.PromptForValue("Duplicate Task", "Are you sure you want to duplicate this task?\r\nEnter a new name to proceed.", GetName() + " - Copy", false)));

            // add a separator
            menu.Items.Add(new MenuCmdItem("-"));

            // handle START/STOP TIMER
            if (!bLogTimerRunning && bUserLogin)
                menu.Items.Add(new MenuCmdItem("Start timer", Images.TIMER_START_ENABLED, SelectedRecordset, this));
            else if (bLogTimerRunning && bUserLogin)
                menu.Items.Add(new MenuCmdItem("Stop timer", Images.TIMER_STOP_ENABLED, SelectedRecordset, this));

            // add time log
            menu.Items.Add(new MenuCmdItem("New time log", Images.RECORD_TIMELOG_ENABLED,
                this, typeof(TaskSet)));

            // Adds a command that opens a time-log grid filtered to this task over the last 30
            // days.
            AddNewTimeLogWindowLast30Days(menu);

            // add project task reccordset to lead
            lstMenuCmdItems.Add(menu);

            // handle child menus and context
            if (bFocusedIsPasteToRecordset)
            {
                // system admin
                if (bAdmin)
                {
                    // add a separator
                    menu.Items.Add(new MenuCmdItem("-"));

                    // handle Task Links
                    List<MenuCmdItem> lstLinkCmds = GetProjectTaskLinksMenuCmdItems(SelectedRecordset, AppContext != null ? AppContext.SelectedRecordsets : null);
                    // Link commands go into the task's own submenu rather than at the root.
                    foreach (MenuCmdItem cmd in lstLinkCmds)
                        menu.Items.Add(cmd);
                }

                // add project recordset to lead
                ProjectSet projectSet = GetProjectSet(GetValue("ProjectID"), false);
                // The owning project's whole menu follows the task menu as a sibling top-level
                // entry, found through the task's ProjectID.
                if (projectSet != null)
                {
                    List<MenuCmdItem> lstProjMenuCmdItems = projectSet.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
                    lstMenuCmdItems.AddRange(lstProjMenuCmdItems);
                }

                // system admin
                if (bAdmin)
                {
                    // The Admin root menu holds only the Custom fields command, which names its
                    // handler by a method-name string.
                    MenuCmdItem menuAdmin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);

                    // handle CUSTOM COLUMNS
                    menuAdmin.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));

                    lstMenuCmdItems.Add(menuAdmin);
                }

                // check for AI referral
                if (bHasAiRight)
                {
                    MenuCmdItem menuAI = new MenuCmdItem("AI", Images.RECORD_AIPROVIDER_ENABLED, SelectedRecordset, this);
                    // The AI menu is filled with a chat command over the selected records.
                    OpenAiModelChatFromRecordIds(menuAI, "Chat with AI about all these records", Images.CHAT, "");
                    lstMenuCmdItems.Add(menuAI);
                }

                // check for advanaced project management
                if (bAdmin && bHasAdvancedProjectManagementFeature)
                {
                    // Apart from "Print Gantt Chart", which names its handler, these labels are
                    // matched by the baseline and move cases in PerformMenuItem; the menu needs
                    // both admin rights and the advanced project feature.
                    MenuCmdItem menuAdvancedProject = new MenuCmdItem(PROP_FILTER_ADVANCED, Images.CALENDAR_ENABLED, SelectedRecordset, this);
                    menuAdvancedProject.Items.Add(new MenuCmdItem("Print Gantt Chart", Images.PRINT, this, "PrintProjectTaskGanttFromSql"));
                    menuAdvancedProject.Items.Add(new MenuCmdItem("-"));
                    menuAdvancedProject.Items.Add(new MenuCmdItem("Set baseline for this task only", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    menuAdvancedProject.Items.Add(new MenuCmdItem("Clear baseline for this task only", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    menuAdvancedProject.Items.Add(new MenuCmdItem("Restore this task only from baseline", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    menuAdvancedProject.Items.Add(new MenuCmdItem("-"));
                    menuAdvancedProject.Items.Add(new MenuCmdItem("Move to next time slot by user assignment", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    menuAdvancedProject.Items.Add(new MenuCmdItem("Move to next time slot by skill assignment", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    lstMenuCmdItems.Add(menuAdvancedProject);
                }
            } // End if bFocusedIsPasteToRecordset

            // add basedataset items at the root level (no Admin or AI or projects)
            List<MenuCmdItem> subLstMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // Base class items go at the root after a separator, only when there are any.
            if (subLstMenuCmdItems != null && subLstMenuCmdItems.Count > 0)
            {
                lstMenuCmdItems.Add(new MenuCmdItem("-"));
                lstMenuCmdItems.AddRange(subLstMenuCmdItems);
            }


            return lstMenuCmdItems;
        }

        /// <summary>
        /// Builds the menu shown when no task is selected. Unlike the single-record menu, the Admin
        /// entry here is added without checking admin rights, and the AI entry still needs the AI
        /// right.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> lstMenuCmdItems = new List<MenuCmdItem>();

            if (UserSet == null)
                UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);

            // UserSet is used directly after the lazy load, without the null guard the
            // single-record menu applies to its rights.
            bool bHasAiRight = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_AI_ACCESS);

            lstMenuCmdItems.Add(new MenuCmdItem("New project task", Images.ADD, this, typeof(ProjectTaskSet)));

            MenuCmdItem menuCmdAdmin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, this, this);
            menuCmdAdmin.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));
            lstMenuCmdItems.Add(menuCmdAdmin);

            // check for AI referral
            if (bHasAiRight)
            {
                MenuCmdItem menuAI = new MenuCmdItem("AI", Images.RECORD_AIPROVIDER_ENABLED, this, this);
                OpenAiModelChatFromRecordIds(menuAI, "Chat with AI about all these records", Images.CHAT, "");
                lstMenuCmdItems.Add(menuAI);
            }

            return lstMenuCmdItems;
        }

        private void AddNewTimeLogWindowLast30Days(MenuCmdItem Menu)
        {
            // Builds a command that opens a new window instead of running an action.
            MenuCmdItem cmd = new MenuCmdItem("New Window: Time logs, last 30 days");

            NewWindowInfo newWindowInfo = new NewWindowInfo();

            RecordsetGridDisplayOptions displayOptions = new RecordsetGridDisplayOptions(GlobalVars);
            // The task GUID is taken when the menu is built, so the window filters on the task
            // that was current at that moment.
            displayOptions.SetFilterValue("Project tasks", GetGUID());
            displayOptions.SetFilterValue("Date range", "Last 30 days");

            String contentType = BaseDataSet.CONTENTTYPE.GRIDWINDOW.ToString();
            // Each call makes a fresh uppercase GUID, so every window opened from this command
            // gets its own content description in the form "GRIDWINDOW-<GUID>".
            String contentDescription = Guid.NewGuid().ToString().ToUpper();
            newWindowInfo.Recordset = new TaskSet(GlobalVars);
            newWindowInfo.DisplayOptionsOptions = displayOptions;
            newWindowInfo.sTitle = "Time logs";
            // The description prefix comes from GRIDWINDOW while the window's ContentType is
            // TIMELOGGRID.
            newWindowInfo.ContentType = BaseDataSet.CONTENTTYPE.TIMELOGGRID;
            newWindowInfo.sContentDescription = contentType + "-" + contentDescription;

            cmd.NewWindowInfo = newWindowInfo;

            cmd.TargetRecordset = this;
            cmd.SenderRecordset = this;
            Menu.Items.Add(cmd);
        }

        /// <summary>
        /// Runs a menu command chosen by its exact text; any label not listed falls through to the
        /// base class. Only Duplicate sets sNewRecordId.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;

            sNewRecordId = "";

            string sGuid = GetGUID();
            string sName = "New Task";

            List<BaseDataSet> selectedRecordsets = new List<BaseDataSet>();
            // With no AppContext the link commands get an empty selection list.
            if (AppContext != null)
                selectedRecordsets = AppContext.SelectedRecordsets;

            switch (sMenuText)
            {
                case "Duplicate":
                    sName = GetName() + " - Copy";
                    // The prompt value is used only when one was entered and is non-empty;
                    // otherwise the copy is named after the current task plus " - Copy", the same
                    // default the menu prompt shows.
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null
                    && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sName = MenuCmdItem.Prompt.sValue;
                    // The id of the new copy is passed back to the caller through sNewRecordId.
                    sNewRecordId = DuplicateAndUpdate(sGuid, sName);
                    break;

                case "Rename":
                    sName = GetName();
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null
                    && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sName = MenuCmdItem.Prompt.sValue;
                    // Without an entered value the task is "renamed" to its current name.
                    RenameAndUpdate(sName);
                    break;

                case "Start timer":
                    StartTimerFromProjectTask();
                    break;

                case "Stop timer":
                    // stop all log work for all projects
                    if (GlobalVars != null && GlobalVars.UserLogin != null)
                    {
                        string sError = "";
                        TaskSet set = new TaskSet(GlobalVars);
                        // Stops the logged-in user's running timer through a TaskSet rather than
                        // one tied to this task; any error text is discarded.
                        set.StopTimerByUser(GlobalVars.UserLogin.sUserId, false, false, ref sError);
                    }
                    break;

                case "Link Tasks":
                    // Linking and unlinking act on the whole selection from AppContext, not just
                    // the focused record.
                    LinkAllTasks(selectedRecordsets);
                    break;

                case "Unlink Tasks":
                    UnlinkAllTasks(selectedRecordsets);
                    break;

                case "Clear All Links":
                    ClearAllLinks(selectedRecordsets);
                    break;

                case "Move to next time slot by user assignment":

                    // The first argument picks the assignment mode: false for user assignment
                    // here, true for skill assignment below. The result text is shown back through
                    // an OK prompt set on the menu item.
                    string sMoveResultsResource = MoveToNextAvailableUserTimeSlot(false, "");
                    MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Move Project Task: " + GetName(), sMoveResultsResource);

                    break;

                case "Move to next time slot by skill assignment":

                    string sMoveResultsSkills = MoveToNextAvailableUserTimeSlot(true, "");
                    MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Move Project Task: " + GetName(), sMoveResultsSkills);

                    break;

                case "Set baseline for this task only":
                    // The baseline commands act on this task alone, as their labels say.
                    SetBaseline();
                    break;

                case "Clear baseline for this task only":
                    ClearBaseline();
                    break;

                case "Restore this task only from baseline":
                    RestoreFromBaseline();
                    break;

                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        public override List<MenuCmdItem> GetColumnHeaderMenuCmdItems(RecordsetGridDisplayOptions DisplayOptions, string sDbColumn,
                                int idxColumn, BaseDataSet SelectedRecordset,
                                AppContext AppContext)
        {
            // The base class's column header items are returned as they are; this class adds none.
            List<MenuCmdItem> lstMenuCmdItems = base.GetColumnHeaderMenuCmdItems(DisplayOptions, sDbColumn, idxColumn,
                                SelectedRecordset, AppContext);

            if (string.IsNullOrEmpty(sDbColumn))
                return lstMenuCmdItems;

            sDbColumn = BaseDataSet.ConvertTaggedTextToDbColumn(sDbColumn);

            return lstMenuCmdItems;
        }

        /// <summary>
        /// Lists the foreign keys that link a task to related records: ProjectID to projects,
        /// OwnerID to users and CategoryID to categories, each with the prefix used for its related
        /// columns.
        /// </summary>
        public override List<RelatedEntityBinding> GetRelatedEntityBindings()
        {
            List<RelatedEntityBinding> list = new List<RelatedEntityBinding>();
            list.Add(new RelatedEntityBinding() { EntitySet = new ProjectSet(GlobalVars), sFkColumn = "ProjectID", sPrefix = "Projects" });
            list.Add(new RelatedEntityBinding() { EntitySet = new UserSet(GlobalVars), sFkColumn = "OwnerID", sPrefix = "Users" });
            list.Add(new RelatedEntityBinding() { EntitySet = new CategorySet(GlobalVars), sFkColumn = "CategoryID", sPrefix = "Categories" });
            return list;
        }

        #endregion // Virtual Method Overrides

        #region Class methods

        /// <summary>
        /// "Task links..." is always offered. Link and Unlink need at least two selected records,
        /// and Clear All Links needs at least one. Example: one selected record gives "Task
        /// links..." and "Clear All Links"; three give all four.
        /// </summary>
        public List<MenuCmdItem> GetProjectTaskLinksMenuCmdItems(BaseDataSet SelectedRecordset, List<BaseDataSet> SelectedRecordsets)
        {
            List<MenuCmdItem> lstMenuCmdItems = new List<MenuCmdItem>();

            MenuCmdItem menuLinks = new MenuCmdItem("Task links...", Images.LINKED,
                            this, "ShowProjectTaskLinksForm");
            lstMenuCmdItems.Add(menuLinks);

            if (SelectedRecordsets != null && SelectedRecordsets.Count > 0)
            {
                // link and unlink need more than one selected record
                if (SelectedRecordsets.Count > 1)
                {
                    lstMenuCmdItems.Add(new MenuCmdItem("Link Tasks", Images.LINKED, SelectedRecordset, this));
                    lstMenuCmdItems.Add(new MenuCmdItem("Unlink Tasks", Images.LINK_BREAK, SelectedRecordset, this));
                }
                lstMenuCmdItems.Add(new MenuCmdItem("Clear All Links", Images.LINK_BREAK, SelectedRecordset, this));
            }

            return lstMenuCmdItems;
        }

        /// <summary>
        /// Builds the resource-allocation menu using a freshly created UserSet rather than the
        /// cached UserSet field; the AI chat entry needs the AI right.
        /// </summary>
        public List<MenuCmdItem> GetResourceAllocationMenuCmdItems(AppContext AppContext)
        {
            UserSet userSet = new UserSet(GlobalVars);
            bool bAiAccess = userSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_AI_ACCESS);

            List<MenuCmdItem> lstMenuCmdItems = new List<MenuCmdItem>();

            lstMenuCmdItems.Add(new MenuCmdItem("New project task", Images.ADD,
                this, typeof(ProjectTaskSet)));
            if (bAiAccess)
                lstMenuCmdItems.Add(new MenuCmdItem("Chat with AI", Images.CHAT,
                    this, "ResourceAllocationOpenAiChat"));

            return lstMenuCmdItems;
        }

        /// <summary>
        /// Pastes by the runtime type of the copied recordset: a project task, a time log or a
        /// project. Each cast is tested on its own, and nothing happens if the source has no
        /// current GUID.
        /// </summary>
        public override void Paste(BaseDataSet Recordset, ref List<string> PastedRecordIds)
        {
            if (Recordset == null)
                return;

            string sFocusedGuid = Recordset.GetGUID();
            if (string.IsNullOrEmpty(sFocusedGuid))
                return;

            // handle recordsets that paste a single record
            ProjectTaskSet projectTaskSet = Recordset as ProjectTaskSet;

            if (projectTaskSet != null)
            {
                string sProjId = projectTaskSet.GetProjectId();
                string sSubId = projectTaskSet.GetSubprojectId();

                // verify new name for duplication
                if (sProjId == GetProjectId() && sSubId == GetSubprojectId())
                    projectTaskSet.SetName(projectTaskSet.QueryUniqueName(projectTaskSet.GetName()));

                // New-record values are reset and the copy is moved into this task's subproject,
                // but the insert itself is left to the owning project's Paste; without a project
                // set the task is not pasted.
                projectTaskSet.ResetNewRecordValues();
                ProjectSet projectSet = GetProjectSet();

                projectTaskSet.SetSubprojectId(GetSubprojectId());
                if (projectSet != null)
                    projectSet.Paste(projectTaskSet, ref PastedRecordIds);
            }

            TaskSet taskSet = Recordset as TaskSet;

            if (taskSet != null)
            {
                // A pasted time log is repointed at this task, its project and subproject, then
                // saved; the id recorded is the source record's GUID.
                taskSet.SetProjectTaskId(GetGUID());
                taskSet.SetProjectId(GetProjectId());
                taskSet.SetSubprojectId(GetSubprojectId());
                taskSet.ResetNewRecordValues();
                taskSet.Update();
                PastedRecordIds.Add(sFocusedGuid);
            }

            // pasting a project into this subproject
            ProjectSet recSet = Recordset as ProjectSet;
            if (recSet != null)
                recSet.Paste(recSet, ref PastedRecordIds);
        }

        #endregion  Class methods

        #region Properties

        /// ////////////////////////////////////////////////////////////////////////////
        /// PURPOSE:	Attributes to customize component browser

        public AttributeCollection GetBrowsableAttributes()
        {
            // Limits the component browser to the name-and-description and task-status categories.
            return new AttributeCollection(
                new CategoryAttribute(CATG_NAMEANDDESC),
                new CategoryAttribute(CATG_TASKSTATUS)
                );

        }

        /// ////////////////////////////////////////////////////////////////////////////
        /// PURPOSE:	Names of read-only properties for the component browser

        public string[] GetReadOnlyProperties()
        {
            // Returns null rather than an empty array.
            string[] sReadonlypropertyNames = null;
            return sReadonlypropertyNames;
        }



        /// ////////////////////////////////////////////////////////////////////////////
        /// TYPE:		property
        /// PURPOSE:	Project task name
        /// INTERFACE:	string Name {get; set;}

        [Browsable(true), Category(CATG_NAMEANDDESC), DisplayName("Name"),
           Description("Project task name"),
           PropertyOrder(1)]
        public string Name
        {

            get
            {
                return GetValue("Name");
            }
            set
            {
                // Every setter saves at once through Update, so each edit in the property grid is
                // a separate database write.
                SetValue("Name", value.ToString());
                Update();
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////
        /// TYPE:		property
        /// PURPOSE:	Project task description
        /// INTERFACE:	string Description {get; set;}

        [Browsable(true), Category(CATG_NAMEANDDESC), DisplayName("Description"),
           Description("Description of the task"),
           PropertyOrder(2)]
        public string Description
        {

            get
            {
                return GetValue("Description");
            }
            set
            {
                SetValue("Description", value.ToString());
                Update();
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////
        /// TYPE:		property
        /// PURPOSE:	Starting date 

        [Browsable(true), Category(CATG_TASKSTATUS), DisplayName("Start Date"),
           Description("Starting date/time for the project task"),
           PropertyOrder(1)]
        public DateTime StartDate
        {

            get
            {
                string sStartDate = GetValue("StartDate");
                // An invalid or empty stored date reads as the default DateTime, year 1, which the
                // setter treats as clearing the value.
                if (!Globals.IsValidDate(sStartDate))
                    return new DateTime();
                return Globals.StringToDateTime(sStartDate);
            }

            set
            {
                ArrayList alUpdateTasks = new ArrayList();
                // Years before 1970 clear the field. Otherwise SetStartDateUpdate fills
                // alUpdateTasks, and that same list is passed on to the successor update below.
                if (value.Year < 1970)
                    SetValue("StartDate", null);
                else
                    SetStartDateUpdate(value, ref alUpdateTasks);
                Update();

                // Successors are updated after Update so they read the saved date; the update runs
                // on a separate set with this task as the predecessor.
                ProjectTaskSet task = new ProjectTaskSet(GlobalVars);
                task.UpdateSuccessorDatesFromPredecessor(this, true, ref alUpdateTasks);
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////
        /// TYPE:		property
        /// PURPOSE:	Finish date 

        [Browsable(true), Category(CATG_TASKSTATUS), DisplayName("Finish Date"),
           Description("When the task is expected to be finished"),
           PropertyOrder(2)]
        public DateTime FinishDate
        {

            get
            {
                string sEndDate = GetValue("FinishDate");
                if (!Globals.IsValidDate(sEndDate))
                    return new DateTime();
                return Globals.StringToDateTime(sEndDate);
            }

            set
            {
                if (value.Year < 1970)
                    SetValue("FinishDate", null);
                else
                {
                    // Unlike DueDate, a finish date goes through SetFinishDateUpdate rather than a
                    // plain SetValue.
                    SetFinishDateUpdate(value);
                }
                Update();

                // now update any successors
                ArrayList alUpdateTasks = new ArrayList();
                ProjectTaskSet task = new ProjectTaskSet(GlobalVars);
                task.UpdateSuccessorDatesFromPredecessor(this, true, ref alUpdateTasks);
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////
        /// TYPE:		property
        /// PURPOSE:	Due date 

        [Browsable(true), Category(CATG_TASKSTATUS), DisplayName("Due Date"),
           Description("Date the task work is due to be completed"),
           PropertyOrder(3)]
        public DateTime DueDate
        {

            get
            {
                string sDueDate = GetValue("DueDate");
                if (!Globals.IsValidDate(sDueDate))
                    return new DateTime();
                return Globals.StringToDateTime(sDueDate);
            }

            set
            {
                if (value.Year < 1970)
                    SetValue("DueDate", null);
                else
                {
                    // The due date is stored as short date plus long time text in the current
                    // culture's format, and changing it does not move any successors.
                    string sDate = value.ToShortDateString() + " " + value.ToLongTimeString();
                    SetValue("DueDate", sDate);
                }
                Update();
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////
        /// TYPE:		property
        /// PURPOSE:	Completed

        [Browsable(true), Category(CATG_TASKSTATUS), DisplayName("Completed"),
           Description("The task work is complete"),
           PropertyOrder(4)]
        public bool Completed
        {

            get
            {
                return Globals.StringToBool(GetValue("Completed"));
            }

            set
            {
                // Stored as "1" or "0".
                SetValue("Completed", value ? "1" : "0");
                Update();
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////
        /// TYPE:		property
        /// PURPOSE:	Hours estimated to complete this task 
        /// INTERFACE:	> 0, in hours

        [Browsable(true), Category(CATG_TASKSTATUS), DisplayName("Duration"),
           Description("Number of hours the task should take"),
           PropertyOrder(5)]
        public double Duration
        {

            get
            {
                // Duration is stored as whole seconds and shown in hours; the cast comes before
                // the division so fractions survive. Example: 5400 stored reads as 1.5 hours.
                return ((double)Globals.StringToLong(GetValue("Duration")) / 3600);
            }

            set
            {
                // SetDurationUpdate receives the value in hours, and successors are then updated
                // from the saved record.
                SetDurationUpdate(value);
                Update();

                // handle successor updates
                ArrayList alUpdateTasks = new ArrayList();
                ProjectTaskSet task = new ProjectTaskSet(GlobalVars);
                task.UpdateSuccessorDatesFromPredecessor(this, true, ref alUpdateTasks);
            }
        }

        #endregion // Properties

        #region Timesheet methods

        /// <summary>
        /// Fills the ProjectTasks table with quick tasks from active projects that allow time
        /// logging, narrowed by the timesheet display filters, and returns the number of rows
        /// loaded.
        /// </summary>
        public int QueryTimesheetTasks(TimesheetGridDisplayOptions DisplayOptions, BaseDataSet TimesheetRecordset)
        {

            string sWhereClause = "\r\n ";

            // ONLY QUICK TASKS ARE SHOWN
            sWhereClause += "ProjectTasks.QuickTask <> 0";

            // SHOW ONLY ACTIVE PROJECTS
            sWhereClause += " AND\r\n ";
            sWhereClause += "Projects.Active <> 0";

            sWhereClause += " AND\r\n ";
            sWhereClause += "Projects.CanLogTime <> 0";

            // ONLY SHOW PROJECTS MARKED FOR TIMESHEET
            if (string.IsNullOrEmpty(DisplayOptions.GetFilterValue("Projects")))
            {
                sWhereClause += " AND\r\n ";
                sWhereClause += "Projects.Timesheet <> 0";
            }

            // exclude completed tasks unless a completion filter is set
            string sComp = DisplayOptions.GetFilterValue("Completion");
            // With no completion filter, completed tasks are hidden; otherwise the filter decides
            // which ones appear.
            if (string.IsNullOrEmpty(sComp))
            {
                sWhereClause += " AND\r\n ";
                sWhereClause += "ProjectTasks.Completed = 0";
            }
            else
                AddCompletionWhereClause(sComp, ref sWhereClause);

            // get where clause for assigned user
            AddAssignedUserWhereClause(DisplayOptions, ref sWhereClause);

            // get where clause for selected favorite projects
            BaseDataSet.AddIdsToWhereClause(DisplayOptions.GetFilterValue("Favorites-Projects"),
                            "ProjectTasks.ProjectID", "Projects", ref sWhereClause);

            // get where clause for project
            AddProjectWhereClause(DisplayOptions.GetFilterValue("Projects"),
                            "ProjectTasks.ProjectID", ref sWhereClause);
            AddSubprojectWhereClause(DisplayOptions.GetFilterValue("Subprojects"),
                            "ProjectTasks.SubsystemID", ref sWhereClause);
            AddCategoryWhereClause(DisplayOptions.GetFilterValue("Categories"),
                            "ProjectTasks.CategoryID", ref sWhereClause);
            AddClientWhereClause(DisplayOptions.GetFilterValue("Clients"),
                            "ProjectTasks.ClientID", ref sWhereClause);
            AddBillingWhereClause(DisplayOptions.GetFilterValue("Billing"),
                            "ProjectTasks.Billable", ref sWhereClause);
            AddPortfolioWhereClause(DisplayOptions.GetFilterValue("Portfolios"),
                            "Projects.ProjectTypeID", ref sWhereClause);

            // handle `project managers
            AddProjMgrWhereClause(DisplayOptions.GetFilterValue("Project managers"),
                "Projects.ManagerID", ref sWhereClause);

            // handle `assembly lines
            AddAssyLineWhereClause(DisplayOptions.GetFilterValue("Assembly lines"),
                "Projects.AssemblyLineIDs", ref sWhereClause);

            // add any date range criteria
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Due dates"),
                            "ProjectTasks.DueDate", ref sWhereClause);

            // add any duration range criteria
            BaseDataSet.AddDurationWhereClause(DisplayOptions.GetFilterValue("Duration"),
                            "ProjectTasks", ref sWhereClause);

            // handle Client and Portfolios -- add projects table because we require it.  One-to-many proj-tasks will result
            List<string> joinClauses = new List<string>();
            // Projects must be joined because the WHERE clause refers to its columns; a project
            // can have many tasks, so each task row carries its project's fields.
            joinClauses.Add("LEFT OUTER JOIN Projects ON (ProjectTasks.ProjectID = Projects.GUID)");
            joinClauses.Add("LEFT OUTER JOIN Clients ON (ProjectTasks.ClientID = Clients.GUID)");
            string sFromClause = BuildFromClause("ProjectTasks", joinClauses);

            // if user passed in a buffered TIMESHEET RECORDSET--ADD the buffer
            if (TimesheetRecordset != null)
            {
                string sBuffered = "";
                BaseDataSet.AddIdsToWhereClause(TimesheetRecordset.GetAllProjectTaskIds(),
                    "ProjectTasks.GUID", "Projects", ref sBuffered);

                // Tasks already in the buffered timesheet are ORed onto the filters so they stay
                // visible even when the filters would drop them. Example: conditions "A AND B"
                // become "(A AND B) OR " followed by the buffered id clause; an empty buffer
                // leaves the clause unchanged.
                if (!string.IsNullOrEmpty(sWhereClause) && !string.IsNullOrEmpty(sBuffered))
                    sWhereClause = "(" + sWhereClause + ") OR ";
                sWhereClause += sBuffered;
            }

            // Only six task columns are loaded, sorted by project name and then task name.
            string sQuery = "SELECT ProjectTasks.GUID, ProjectTasks.[Name], ProjectTasks.ProjectID, ProjectTasks.SubsystemID, ProjectTasks.Completed, ProjectTasks.Color "
                                + sFromClause + " WHERE " + sWhereClause
                                + "\r\n ORDER BY Projects.Name, ProjectTasks.Name";

            // The new command replaces this set's select command and the adapter's, so later Fill
            // calls on this set run this query.
            SelectCommand = new System.Data.OleDb.OleDbCommand(sQuery, Connection);
            DataAdapter.SelectCommand = SelectCommand;

            int numRecords = 0;
            Fill();
            // If the fill leaves no ProjectTasks table, the count returned is 0.
            DataTable tbl = Tables["ProjectTasks"];
            if (tbl != null)
                numRecords = tbl.Rows.Count;

            return numRecords;
        }

        #endregion // Timesheet methods

    }
}
