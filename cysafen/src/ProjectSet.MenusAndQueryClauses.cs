/*
 * Supplies the project record's context menus, runs the commands chosen from them, re-homes
 * records pasted onto a project and builds the SQL fragments used to query projects.
 * GetSingleRecordMenuCmdItems and GetNonRecordMenuCmdItems build MenuCmdItem trees.
 * PerformMenuItem matches a command's text against the same strings in its switch and hands any
 * text it does not know to the base class. The three window helpers build grid-window items
 * filtered to this project's GUID. They serve as menu entries and as follow-up items returned
 * after a duplicate or a new subproject. BuildWhereClause chains many Add*WhereClause helpers that
 * each append an AND-joined condition to one shared string, and records any filters it applies on
 * its own in DisplayOptions.sAutoFilter.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace cysafen
{
    public partial class ProjectSet : BaseDataSet
    {
        /// <summary>
        /// Builds a tab-indented text outline of subprojects and their tasks. Only the call with an
        /// empty sParentId first lists project-level tasks, those with no SubsystemID. Each
        /// subproject whose ParentUID matches sParentId adds its name at nIndent tabs and its tasks
        /// one tab deeper. The method then recurses with that subproject's GUID and nIndent + 1.
        /// Example with nIndent 0: top-level "A" with task "T1" and child "B" yields "A", "\tT1",
        /// "\tB", then B's tasks at two tabs. Each subproject runs its own task query.
        /// </summary>
        private string BuildSubprojectLevelAsString(DataTable SubprojectTable, string sProjectId, string sParentId, int nIndent)
        {
            string sText = "";
            string sSpaces = new string('\t', nIndent);
            // Single quotes are doubled so the ID can sit inside the SQL string literals below,
            // and a null ID becomes an empty string.
            string sSafeProjectId = (sProjectId ?? "").Replace("'", "''");
            // Recursive calls always pass a subproject GUID, so project-level tasks are listed
            // only once, at the root of the outline.
            if (string.IsNullOrEmpty(sParentId))
            {
                ProjectTaskSet taskSet = new ProjectTaskSet(GlobalVars);
                // Tasks whose SubsystemID is NULL or empty belong to the project itself rather
                // than to a subproject. They are ordered by the Order column and then by name.
                taskSet.QuerySql("SELECT * FROM ProjectTasks WHERE ProjectID = '" + sSafeProjectId + "' AND (SubsystemID IS NULL OR SubsystemID = '') ORDER BY [Order], [Name]");
                DataTable taskTable = taskSet.Tables["ProjectTasks"];
                if (taskTable != null)
                {
                    foreach (DataRow row in taskTable.Rows)
                    {
                        sText += (sSpaces + row["Name"].ToString() + "\r\n");
                    }
                }
            }

            // With no subproject table the outline holds only the project-level tasks gathered
            // above.
            if (SubprojectTable == null)
            {
                return sText;
            }

            foreach (DataRow row in SubprojectTable.Rows)
            {
                // The match ignores case. An empty sParentId selects rows whose ParentUID is empty
                // or DBNull, because DBNull.ToString() yields an empty string.
                if (string.Compare(row["ParentUID"].ToString(), sParentId, true) == 0)
                {
                    string sSubprojId = row["GUID"].ToString();
                    sText += (sSpaces + row["Name"].ToString() + "\r\n");
                    ProjectTaskSet taskSet = new ProjectTaskSet(GlobalVars);
                    // The subproject GUID is quote-doubled separately because it comes from the
                    // row, not from the method's arguments.
                    taskSet.QuerySql("SELECT * FROM ProjectTasks WHERE ProjectID = '" + sSafeProjectId + "' AND SubsystemID = '" + sSubprojId.Replace("'", "''") + "' ORDER BY [Order], [Name]");
                    DataTable taskTable = taskSet.Tables["ProjectTasks"];
                    if (taskTable != null)
                    {
                        foreach (DataRow row2 in taskTable.Rows)
                        {
                            sText += (sSpaces + "\t" + row2["Name"].ToString() + "\r\n");
                        }
                    }
                    // The recursion appends the children's text directly after this subproject's
                    // own tasks, which gives the outline its depth-first order.
                    sText += BuildSubprojectLevelAsString(SubprojectTable, sProjectId, sSubprojId, nIndent + 1);
                }
            }
            return sText;
        }

        /// <summary>
        /// Returns an empty list when no record is loaded. Otherwise it always adds the "Project:
        /// name" menu. Admin-only items go inside it, while the time-log and task window entries
        /// are there for every user. When the selection is a Projects record, separate Admin, AI
        /// and advanced menus may follow. Items from the base class come last.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> items = new List<MenuCmdItem>();

            if (!HasRecord())
            {
                return items;
            }

            UserSet userSet = new UserSet(GlobalVars);
            // Rights and feature flags are read once here and reused by every branch below.
            bool bCanUseAI = userSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_AI_ACCESS);
            bool bHasAdvancedProjectManagement = HasAdvancedProjectManagementFeature();
            // A null SelectedRecordset counts as "not a project", so the extra top-level menus
            // further down are left out.
            bool bSelectedRecordsetIsProject = (SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "projects");
            // A missing login is treated as a non-admin user.
            bool bAdmin = (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin);

            MenuCmdItem menu = new MenuCmdItem("Project: " + GetName(), Images.RECORD_PROJECT_ENABLED, SelectedRecordset, this);
            menu.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));

            if (bAdmin)
            {
                menu.Items.Add(new MenuCmdItem("Project Assistant", Images.PROJECTADD, SelectedRecordset, this));
                // The prompt is pre-filled with the current name. PerformMenuItem falls back to
                // that name when nothing is entered.
                menu.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename Project", "Enter a new name to proceed.", GetName(), false)));
                // "Delete" has no case in PerformMenuItem below, so this command reaches the base
                // class's default handling.
                menu.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete Project", "Are you sure you want to delete the project?\r\n    " + GetName() + "\r\n\r\nThis will delete all subprojects, tasks, time logs and expenses. This cannot be undone.\r\n\r\nDo you wish to proceed?", Prompt.sDoubleVerifyYES)));
                // The prompt suggests "<name> - Copy". The entered value becomes the duplicate's
                // name in PerformMenuItem.
                menu.Items.Add(new MenuCmdItem("Duplicate + Tasks", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate Project + Tasks", "Are you sure you want to duplicate this project?\r\nEnter a new name to proceed.", GetName() + " - Copy", false)));
                menu.Items.Add(new MenuCmdItem("-"));
                // This item is built with the ProjectTaskSet type instead of a prompt, and its
                // text has no case in PerformMenuItem.
                menu.Items.Add(new MenuCmdItem("New project task", Images.RECORD_PROJECTTASK_ENABLED, this, typeof(ProjectTaskSet)));
                menu.Items.Add(new MenuCmdItem("New subproject", Images.RECORD_SUBPROJECT_ENABLED, SelectedRecordset, this, Prompt.PromptForValue("Subproject Name", "Enter a new name to proceed.", "New subproject", false)));
                menu.Items.Add(new MenuCmdItem("-"));
                AddTriggerPropertyGridEditor(menu, "Edit subprojects and tasks...", Images.RECORD_PROJECTTASK_ENABLED, "Tasks", "Tasks_Property");
                if (bCanUseAI)
                {
                    OpenAiModelChatFromRecordset(menu, "Chat with AI", Images.CHAT);
                }
            }

            // This second admin check keeps the separator and the stop-timers entry hidden from
            // non-admins. They see Properties followed directly by the window entries.
            if (bAdmin)
            {
                menu.Items.Add(new MenuCmdItem("-"));
                AddStopRunningTimersMenu(menu, "", GetGUID());
            }

            menu.Items.Add(new MenuCmdItem("-"));
            // These two window entries are added for every user, admin or not.
            AddNewTimeLogWindowLast30Days(menu);
            AddNewProjectTaskWindow(menu);
            items.Add(menu);

            // The extra top-level menus appear only when the selection itself is a project record.
            if (bSelectedRecordsetIsProject)
            {
                if (bAdmin)
                {
                    // This Admin submenu repeats the non-record Admin menu and adds the
                    // subprojects window, project control and attachments. Most of its entries
                    // name a method by string rather than carrying a prompt.
                    MenuCmdItem AdminMenu = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);
                    AddNewSubprojectWindow(AdminMenu);
                    AdminMenu.Items.Add(new MenuCmdItem("Billing rates", Images.RECORD_BILLINGUSER_ENABLED, this, "ShowBillingRatesGridView"));
                    AdminMenu.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));
                    AdminMenu.Items.Add(new MenuCmdItem("Project portfolios", Images.RECORD_PORTFOLIO_ENABLED, this, "ShowPortfoliosGridView"));
                    AdminMenu.Items.Add(new MenuCmdItem("Assembly lines", Images.RECORD_ASSYLINE_ENABLED, this, "ShowAssemblyLinesGridView"));
                    AdminMenu.Items.Add(new MenuCmdItem("Project revenue", Images.PROJECTREVENUE, this, "ShowProjectRevenueChartView"));
                    AdminMenu.Items.Add(new MenuCmdItem("Project control", Images.RECORD_PROJECT_ENABLED, this, "ShowProjectControlGridView"));
                    AdminMenu.Items.Add(new MenuCmdItem(BaseDataSet.COL_ATTACHMENTS, Images.DOCUMENT_ENABLED, this, "ShowAttachmentsGridView"));
                    items.Add(AdminMenu);
                }

                if (bCanUseAI)
                {
                    MenuCmdItem AiMenu = new MenuCmdItem("AI", Images.RECORD_AIPROVIDER_ENABLED, SelectedRecordset, this);
                    OpenAiModelChatFromRecordset(AiMenu, "Chat with AI", Images.CHAT);
                    items.Add(AiMenu);
                }

                // Both operands are precomputed booleans, so the non-short-circuit & gives the
                // same result as &&.
                if (bAdmin & bHasAdvancedProjectManagement)
                {
                    MenuCmdItem AdvPmMenu = new MenuCmdItem(PROP_FILTER_ADVANCED, Images.CALENDAR_ENABLED, SelectedRecordset, this);
                    // Print is routed by method name. The other entries in this menu use texts
                    // that PerformMenuItem matches exactly.
                    AdvPmMenu.Items.Add(new MenuCmdItem("Print Gantt Chart", Images.PRINT, this, "PrintProjectTaskGanttFromSelectedRecord"));
                    AdvPmMenu.Items.Add(new MenuCmdItem("-"));
                    AdvPmMenu.Items.Add(new MenuCmdItem("Recalculate critical path", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    AdvPmMenu.Items.Add(new MenuCmdItem("-"));
                    AdvPmMenu.Items.Add(new MenuCmdItem("Set baseline for all tasks", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    AdvPmMenu.Items.Add(new MenuCmdItem("Clear baseline for all tasks", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    AdvPmMenu.Items.Add(new MenuCmdItem("Restore all tasks from baseline", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    AdvPmMenu.Items.Add(new MenuCmdItem("-"));
                    AdvPmMenu.Items.Add(new MenuCmdItem("Move to next time slot by user assignment", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    AdvPmMenu.Items.Add(new MenuCmdItem("Move to next time slot by skill assignment", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    AdvPmMenu.Items.Add(new MenuCmdItem("-"));
                    AdvPmMenu.Items.Add(new MenuCmdItem("Move to front by user assignment", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    AdvPmMenu.Items.Add(new MenuCmdItem("Move to front by skill assignment", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    AdvPmMenu.Items.Add(new MenuCmdItem("-"));
                    AdvPmMenu.Items.Add(new MenuCmdItem("Send to Back", Images.CALENDAR_ENABLED, SelectedRecordset, this));
                    items.Add(AdvPmMenu);
                }
            }

            // Base-class items are appended after a separator only when the base returns any.
            List<MenuCmdItem> queryItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (queryItems != null && queryItems.Count > 0)
            {
                items.Add(new MenuCmdItem("-"));
                items.AddRange(queryItems);
            }

            return items;
        }

        /// <summary>
        /// Builds the menu shown when no project record is selected. It holds the Project Assistant
        /// entry plus an Admin submenu of five grid and chart views, each routed by a method-name
        /// string.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> items = new List<MenuCmdItem>
            {
                new MenuCmdItem("Project Assistant", Images.RECORD_PROJECT_ENABLED)
            };

            MenuCmdItem AdminMenu = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, this, this);
            AdminMenu.Items.Add(new MenuCmdItem("Billing rates", Images.RECORD_BILLINGUSER_ENABLED, this, "ShowBillingRatesGridView"));
            AdminMenu.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView"));
            AdminMenu.Items.Add(new MenuCmdItem("Project portfolios", Images.RECORD_PORTFOLIO_ENABLED, this, "ShowPortfoliosGridView"));
            AdminMenu.Items.Add(new MenuCmdItem("Assembly lines", Images.RECORD_ASSYLINE_ENABLED, this, "ShowAssemblyLinesGridView"));
            AdminMenu.Items.Add(new MenuCmdItem("Project revenue", Images.PROJECTREVENUE, this, "ShowProjectRevenueChartView"));

            items.Add(AdminMenu);
            return items;
        }

        /// <summary>
        /// sNewRecordId starts as the current GUID, so commands that create nothing report the
        /// current record. Only "Duplicate + Tasks" replaces it with the new copy's ID. Texts
        /// without a case go to the base class, which assigns both out parameters again.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            // Null means no follow-up item. Cases that open a window afterwards overwrite it.
            PostProcessMenuCmdItem = null;

            sNewRecordId = GetGUID();
            // The original GUID is kept here because sNewRecordId may be reassigned by the
            // duplicate case.
            string sRecordId = sNewRecordId;
            string sName = GetName();
            switch (sMenuText)
            {
                case "Duplicate + Tasks":
                    // The prompt value is used only when it was entered and is non-empty.
                    // Otherwise the copy keeps the source project's current name.
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sName = MenuCmdItem.Prompt.sValue;
                    }

                    sNewRecordId = Duplicate(sRecordId, sName);
                    // The copy is loaded so the method can check for tasks. The task window is
                    // offered as a follow-up only when the duplicate has any.
                    ProjectSet projSet = GetProjectSet(sNewRecordId, true);
                    if (projSet != null && projSet.QueryHasProjectTasks())
                    {
                        // Passing null builds the window item without attaching it to any menu, so
                        // it can be returned as the post-process item.
                        PostProcessMenuCmdItem = projSet.AddNewProjectTaskWindow(null);
                    }
                    break;
                case "Rename":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sName = MenuCmdItem.Prompt.sValue;
                    }

                    // When no name was entered, sName is still the current name, so the rename
                    // writes the same value back.
                    RenameAndUpdate(sName);
                    break;
                case "New subproject":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sName = MenuCmdItem.Prompt.sValue;
                    }

                    // After the subproject is created, a detached Subprojects window item is
                    // returned so the caller can open it.
                    CreateNewSubproject(sName);
                    PostProcessMenuCmdItem = AddNewSubprojectWindow(null);
                    break;
                case "Move to front by user assignment":
                    int NumProjInvolved = 0;
                    int NumTasksMoved = 0;
                    // The boolean selects skill-based assignment (true) or user-based assignment
                    // (false), matching the two case labels. Both counters come back through ref.
                    MoveToFront(false, ref NumProjInvolved, ref NumTasksMoved);
                    string MoveToFrontUserResult = "Projects affected: " + NumProjInvolved.ToString() + "\r\nTasks moved: " + NumTasksMoved.ToString();
                    // The result is shown by replacing the item's Prompt with an OK confirmation
                    // listing both counts.
                    MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Move Tasks To Front: " + GetName(), MoveToFrontUserResult);
                    break;
                case "Move to front by skill assignment":
                    int NumSkillProjInvolved = 0;
                    int NumSkillTasksMoved = 0;
                    MoveToFront(true, ref NumSkillProjInvolved, ref NumSkillTasksMoved);
                    string MoveToFrontSkillResult = "Projects affected: " + NumSkillProjInvolved.ToString() + "\r\nTasks moved: " + NumSkillTasksMoved.ToString();
                    MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Move Tasks To Front: " + GetName(), MoveToFrontSkillResult);
                    break;
                case "Send to Back":
                    // MoveToBack returns its own audit text, which is shown unchanged.
                    string AuditText = MoveToBack();
                    MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Move Tasks To Back: " + GetName(), AuditText);
                    break;
                case "Move to next time slot by user assignment":
                    string RunningAudit2;
                    string MoveAudit2;
                    int NumMoved2 = 0;
                    // Only MoveAudit is appended to the confirmation text. The running audit
                    // returned alongside it is not shown.
                    MoveTasksToNextAvailableUserTimeSlots(false, "", null, ref NumMoved2, out RunningAudit2, out MoveAudit2);
                    string sCalcNextResult = "Project tasks moved: " + NumMoved2.ToString();
                    if (!string.IsNullOrEmpty(MoveAudit2))
                    {
                        sCalcNextResult += "\r\n\r\n" + MoveAudit2;
                    }

                    MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Move Tasks By User Assignments: " + GetName(), sCalcNextResult);
                    break;
                case "Move to next time slot by skill assignment":
                    string RunningAudit;
                    string MoveAudit;
                    int NumMoved = 0;
                    MoveTasksToNextAvailableUserTimeSlots(true, "", null, ref NumMoved, out RunningAudit, out MoveAudit);
                    string sCalcNextResult2 = "Project tasks moved: " + NumMoved.ToString();
                    if (!string.IsNullOrEmpty(MoveAudit))
                    {
                        sCalcNextResult2 += "\r\n\r\n" + MoveAudit;
                    }

                    MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Move Tasks By Skills: " + GetName(), sCalcNextResult2);
                    break;
                // These four baseline and critical-path commands set no prompt and return no
                // follow-up item.
                case "Recalculate critical path":
                    ReCalcCriticalPath();
                    break;
                case "Set baseline for all tasks":
                    SetBaseline();
                    break;
                case "Clear baseline for all tasks":
                    ClearBaseline();
                    break;
                case "Restore all tasks from baseline":
                    RestoreFromBaseline();
                    break;
                default:
                    // Any text not listed above, such as Delete or Properties, is handled by the
                    // base class.
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        /// <summary>
        /// Builds a "New Window" item that opens a TaskSet grid filtered to this project and the
        /// last 30 days. The item is always added to Menu, so Menu must not be null. A fresh
        /// upper-case GUID is appended to the content description so each window gets a distinct
        /// one.
        /// </summary>
        private void AddNewTimeLogWindowLast30Days(MenuCmdItem Menu)
        {
            MenuCmdItem menuNewWindow = new MenuCmdItem("New Window: Time logs, last 30 days");
            NewWindowInfo windowinfo = new NewWindowInfo();
            RecordsetGridDisplayOptions options = new RecordsetGridDisplayOptions(GlobalVars);
            options.SetFilterValue("Projects", GetGUID());
            options.SetFilterValue("Date range", "Last 30 days");
            string id = Guid.NewGuid().ToString().ToUpper();
            windowinfo.Recordset = new TaskSet(GlobalVars);
            windowinfo.DisplayOptionsOptions = options;
            windowinfo.sTitle = "Time logs";
            windowinfo.ContentType = CONTENTTYPE.TIMELOGGRID;
            windowinfo.sContentDescription = CONTENTTYPE.GRIDWINDOW.ToString() + "-" + id;
            menuNewWindow.NewWindowInfo = windowinfo;
            menuNewWindow.TargetRecordset = this;
            menuNewWindow.SenderRecordset = this;
            Menu.Items.Add(menuNewWindow);
        }

        /// <summary>
        /// Builds the same kind of item for a ProjectTaskSet grid filtered to this project. Menu
        /// may be null, in which case the item is only returned. PerformMenuItem relies on that to
        /// use it as a follow-up window.
        /// </summary>
        private MenuCmdItem AddNewProjectTaskWindow(MenuCmdItem Menu)
        {
            MenuCmdItem menuNewWindow = new MenuCmdItem("New Window: Project tasks");
            NewWindowInfo windowinfo = new NewWindowInfo();
            RecordsetGridDisplayOptions options = new RecordsetGridDisplayOptions(GlobalVars);
            options.SetFilterValue("Projects", GetGUID());
            string id = Guid.NewGuid().ToString().ToUpper();
            windowinfo.Recordset = new ProjectTaskSet(GlobalVars);
            windowinfo.DisplayOptionsOptions = options;
            windowinfo.sTitle = "Project Tasks";
            windowinfo.ContentType = CONTENTTYPE.PROJTASKGRID;
            windowinfo.sContentDescription = CONTENTTYPE.GRIDWINDOW.ToString() + "-" + id;
            menuNewWindow.NewWindowInfo = windowinfo;
            menuNewWindow.TargetRecordset = this;
            menuNewWindow.SenderRecordset = this;
            if (Menu != null)
            {
                Menu.Items.Add(menuNewWindow);
            }

            return menuNewWindow;
        }

        /// <summary>
        /// Works like the task-window helper but for subprojects. It sets the image explicitly
        /// because the text-only constructor leaves it unset. A null Menu returns a detached item.
        /// </summary>
        private MenuCmdItem AddNewSubprojectWindow(MenuCmdItem Menu)
        {
            MenuCmdItem menuNewWindow = new MenuCmdItem("Subprojects");
            NewWindowInfo windowinfo = new NewWindowInfo();
            RecordsetGridDisplayOptions options = new RecordsetGridDisplayOptions(GlobalVars);
            options.SetFilterValue("Projects", GetGUID());
            string id = Guid.NewGuid().ToString().ToUpper();
            windowinfo.Recordset = new SubprojectSet(GlobalVars);
            windowinfo.DisplayOptionsOptions = options;
            windowinfo.sTitle = "Subprojects";
            windowinfo.ContentType = CONTENTTYPE.SUBPROJECTSGRID;
            windowinfo.sContentDescription = CONTENTTYPE.GRIDWINDOW.ToString() + "-" + id;
            menuNewWindow.NewWindowInfo = windowinfo;
            menuNewWindow.Image = Images.GetImageStatic(Images.RECORD_SUBPROJECT_ENABLED);
            menuNewWindow.TargetRecordset = this;
            menuNewWindow.SenderRecordset = this;
            if (Menu != null)
            {
                Menu.Items.Add(menuNewWindow);
            }

            return menuNewWindow;
        }

        /// <summary>
        /// Moves a pasted record onto this project according to its runtime type. Tasks,
        /// subprojects and time logs get this project's GUID and are saved. A pasted project is
        /// only given a name from QueryUniqueName and saved. A null record or one without a GUID is
        /// ignored. The list receives the pasted record's GUID, read before any update, for each
        /// branch that matched.
        /// </summary>
        public override void Paste(BaseDataSet Recordset, ref List<string> PastedRecordIds)
        {
            if (Recordset == null)
            {
                return;
            }

            string sRecordId = Recordset.GetGUID();
            if (string.IsNullOrEmpty(sRecordId))
            {
                return;
            }

            ProjectTaskSet projTaskSet = Recordset as ProjectTaskSet;
            if (projTaskSet != null)
            {
                projTaskSet.SetProjectId(GetGUID());
                projTaskSet.Update();
                PastedRecordIds.Add(sRecordId);
            }

            SubprojectSet subprojectSet = Recordset as SubprojectSet;
            if (subprojectSet != null)
            {
                subprojectSet.SetProjectId(GetGUID());
                subprojectSet.Update();
                // Subprojects are reordered after the move so their order fits within the new
                // project.
                subprojectSet.ReorderSubprojects();
                PastedRecordIds.Add(sRecordId);
            }

            TaskSet workSet = Recordset as TaskSet;
            if (workSet != null)
            {
                workSet.SetProjectId(GetGUID());
                workSet.ResetNewRecordValues();
                workSet.Update();
                PastedRecordIds.Add(sRecordId);
            }

            ProjectSet projSet = Recordset as ProjectSet;
            if (projSet != null)
            {
                string sProjectName = projSet.QueryUniqueName(projSet.GetName());
                projSet.SetName(sProjectName);
                projSet.Update();
                PastedRecordIds.Add(sRecordId);
            }
        }

        /// <summary>
        /// Returns the project filter as SQL conditions without the WHERE keyword, joined by AND.
        /// sAutoFilter is cleared first and then gets a readable note for each default filter this
        /// method applies itself. "Unfiltered" returns an empty string before any clause is added,
        /// including the login-user assignment clause at the end.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhereClause = "";
            DisplayOptions.sAutoFilter = "";
            bool bChartOptions = DisplayOptions is RecordsetChartDisplayOptions;
            string sFavorFilter = DisplayOptions.GetFilterValue("Remove filter");
            if ((!string.IsNullOrEmpty(sFavorFilter) && string.Compare(sFavorFilter, "Unfiltered", true) == 0))
            {
                return "";
            }

            string sFilterActive = DisplayOptions.GetFilterValue("Active");
            // An unset Active filter counts the same as the explicit "All active and inactive"
            // choice.
            bool bActiveAndInactive = string.IsNullOrEmpty(sFilterActive) || string.Compare(sFilterActive, "All active and inactive", true) == 0;
            // Each helper below appends its own condition, adding AND only when sWhereClause
            // already has text.
            AddDateRangeWhereClause(DisplayOptions, ref sWhereClause);
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Projects.Created", ref sWhereClause);
            AddIdsToWhereClause(DisplayOptions.GetFilterValue("Favorites-Projects"), "Projects.GUID", "Projects", ref sWhereClause);
            AddProjectWhereClause(DisplayOptions.GetFilterValue("Projects"), "Projects.GUID", ref sWhereClause);
            AddClientWhereClause(DisplayOptions.GetFilterValue("Clients"), "Projects.ClientID", ref sWhereClause);
            AddPortfolioWhereClause(DisplayOptions.GetFilterValue("Portfolios"), "Projects.ProjectTypeID", ref sWhereClause);
            AddActiveWhereClause(DisplayOptions.GetFilterValue("Active"), "Projects.Active", ref sWhereClause);
            AddProjMgrWhereClause(DisplayOptions.GetFilterValue("Project managers"), "Projects.ManagerID", ref sWhereClause);
            AddTimerWhereClause(DisplayOptions.GetFilterValue("Timer"), ref sWhereClause);
            AddCompletionWhereClause(DisplayOptions.GetFilterValue("Completion"), ref sWhereClause);
            AddAssyLineWhereClause(DisplayOptions.GetFilterValue("Assembly lines"), "Projects.AssemblyLineIDs", ref sWhereClause);
            AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "Projects.[Name]", ref sWhereClause);
            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 1"), "Projects.UserText1", ref sWhereClause);
            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 2"), "Projects.UserText2", ref sWhereClause);
            AddDbColumnWhereClause(DisplayOptions.GetFilterValue("Text 3"), "Projects.UserText3", ref sWhereClause);
            // Captured after every explicit filter, so the default date and active clauses below
            // apply only when the user chose none.
            bool bUserFiltered = !string.IsNullOrEmpty(sWhereClause);
            int nNumRecords = 0;
            if (GetGlobalProjectSet(false) != null)
            {
                nNumRecords = GetGlobalProjectSet(false).GetNumRecords();
            }

            // The defaults are meant for large project lists. If the global project set is missing
            // the count stays 0, so no default is added.
            bool bManyRecords = nNumRecords > 500;
            // Chart displays skip the creation-date handling entirely.
            if (!bChartOptions)
            {
                DateTime dtBegin;
                DateTime dtEnd;
                DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Created"), "Projects.Created", out dtBegin, out dtEnd);
                // Dates before 1970 mean no Created range was chosen.
                if ((dtBegin.Year < 1970 && dtEnd.Year < 1970))
                {
                    if (DisplayOptions.bSupplyDefaultDatesWhenNone && !bUserFiltered)
                    {
                        int nDefaultBackDays = 60;
                        BaseDataSet DataSet = new BaseDataSet(GlobalVars);
                        DateTime dtMostRecent = DataSet.QueryMostRecentCreationDate("Projects");
                        if (dtMostRecent.Year > 1970)
                        {
                            // The default window reaches 60 days before the newest project rather
                            // than 60 days before today. Example: newest created 10 days ago gives
                            // about 70 days. The cast drops the fraction of a day.
                            nDefaultBackDays = (int)(DateTime.Now - (dtMostRecent.AddDays(-nDefaultBackDays))).TotalDays;
                        }

                        if (bManyRecords)
                        {
                            if (!string.IsNullOrEmpty(sWhereClause))
                            {
                                sWhereClause += " AND\r\n    ";
                            }

                            sWhereClause = sWhereClause + "Projects.Created >= " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.LastDays(nDefaultBackDays), true);
                            // This records the automatic cutoff for display, using the same
                            // LastDays value as the SQL.
                            DisplayOptions.sAutoFilter = DisplayOptions.sAutoFilter + "Created > " + Globals.LastDays(nDefaultBackDays).ToShortDateString();
                        }
                    }
                }
                else
                {
                    // An explicit Created range counts as a user filter, which turns off the
                    // Active-only default below.
                    bUserFiltered = true;
                    if (!string.IsNullOrEmpty(sWhereClause))
                    {
                        sWhereClause += " AND\r\n    ";
                    }

                    // Either bound may be missing. Begin uses >=, end uses <, and AND joins them
                    // only when both are present.
                    if (dtBegin.Year > 1970)
                    {
                        sWhereClause = sWhereClause + "Projects.Created >= " + Globals.BuildSQLQueryDateString(GlobalVars, dtBegin, true);
                    }

                    if (dtBegin.Year > 1970 && dtEnd.Year > 1970)
                    {
                        sWhereClause += " AND ";
                    }

                    if (dtEnd.Year > 1970)
                    {
                        sWhereClause = sWhereClause + "Projects.Created <  " + Globals.BuildSQLQueryDateString(GlobalVars, dtEnd, true);
                    }
                }
            }

            // Example: 800 projects and no filters gives "Projects.Created >= <date> AND
            // Projects.Active = 1", with sAutoFilter "Created > <date>, Active only".
            // bUserFiltered stays false through the default-date branch, so both defaults combine.
            if ((bActiveAndInactive && bManyRecords) && !bUserFiltered)
            {
                if (!string.IsNullOrEmpty(sWhereClause))
                {
                    sWhereClause += " AND ";
                }

                sWhereClause += "Projects.Active = 1";
                if (!string.IsNullOrEmpty(DisplayOptions.sAutoFilter))
                {
                    DisplayOptions.sAutoFilter += ", ";
                }

                DisplayOptions.sAutoFilter += "Active only";
            }

            // Added after all the other clauses on every path except "Unfiltered".
            AddLoginUserProjectAssignmentsWhereClause(ref sWhereClause);
            DisplayOptions.AddLimitRecordsToAutoFilter();
            return sWhereClause;
        }

        /// <summary>
        /// Returns only the SELECT list, capped at 500 rows, that maps project columns to the
        /// calendar column names. QuotedDuration is divided by 3600.0, treating it as seconds, to
        /// give hours. Example: 5400 gives 1.50. The extra column rounds to two decimals: SQL
        /// Server uses CAST to NUMERIC(16,2) and Access uses ROUND, because Access has no such
        /// CAST. The Users column depends on the Users join that GetJoinsList makes on ManagerID.
        /// </summary>
        public override string BuildCalendarSelectClause(RecordsetDisplayOptions DisplayOptions, string sFromTable)
        {
            if (string.IsNullOrEmpty(sFromTable))
            {
                // The source table name is written into the result as a string literal. It
                // defaults to this set's own table.
                sFromTable = sDbTable;
            }

            string sHoursSql = "CAST((Projects.QuotedDuration/3600.0) AS NUMERIC (16,2))";
            if (GlobalVars.bMsAccess)
            {
                sHoursSql = "ROUND((Projects.QuotedDuration/3600.0), 2)";
            }

            return "SELECT TOP 500 \r\n" + "    Projects.GUID AS 'GUID', \r\n" + "    Projects.[Name] AS '" + COL_CALN_ITEMNAME + "', \r\n" + "    Projects.StartDate AS '" + COL_CALN_ITEMSTART + "', \r\n" + "    Projects.FinishDate AS '" + COL_CALN_ITEMEND + "', \r\n" + "    (Projects.QuotedDuration/3600.0) AS '" + COL_CALN_ITEMHOURS + "', \r\n" + "    Users.[User] AS '" + COL_CALN_ITEMEMPL + "', \r\n" + "    '" + Images.RECORD_PROJECT_ENABLED + "' AS '" + COL_CALN_ITEMIMAGE + "', \r\n" + "    Projects.Color AS '" + COL_CALN_ITEMCOLOR + "', \r\n" + "    " + sHoursSql + " AS '" + COL_CALN_ITEMEXTRA + "', \r\n" + "    Projects.[Name] AS '" + COL_CALN_ITEMTOOLTIP + "', \r\n" + "    '" + sFromTable + "' AS '" + COL_DBTABLE + "', \r\n" + "    '' AS '" + COL_RECORDSET + "'";
        }

        /// <summary>
        /// Builds the "Date range" condition on StartDate in a separate string, then ANDs it onto
        /// sWhere. For chart displays, active projects with no StartDate are added with OR, and the
        /// whole condition is wrapped in parentheses so the OR cannot mix with the outer ANDs.
        /// </summary>
        public void AddDateRangeWhereClause(BaseDisplayOptions DisplayOptions, ref string sWhere)
        {
            if (DisplayOptions == null)
            {
                return;
            }

            string sDateRange = "";
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Date range"), "Projects.StartDate", ref sDateRange);
            if (DisplayOptions is RecordsetChartDisplayOptions)
            {
                if (!string.IsNullOrEmpty(sDateRange))
                {
                    sDateRange += " OR ";
                }

                // Example: a range condition X becomes "(X OR (Projects.StartDate IS NULL AND
                // Projects.Active = 1))".
                sDateRange += "(Projects.StartDate IS NULL AND Projects.Active = 1)";
                sDateRange = "(" + sDateRange + ")";
            }

            if (!string.IsNullOrEmpty(sWhere))
            {
                sWhere = sWhere + " AND\r\n";
            }

            sWhere = sWhere + sDateRange;
        }

        /// <summary>
        /// Every grid query also selects Projects.Folder, whatever the options or columns.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect = sSelect + ",\r\n    Projects.Folder";
        }

        /// <summary>
        /// Maps completion filter labels to SQL on Projects.Status or on the presence of Tasks
        /// rows. "All status" is compared case-sensitively. Labels not listed produce no SQL and
        /// leave sWhere unchanged. "0% complete" and "No actual work" share one condition: no Tasks
        /// row refers to the project.
        /// </summary>
        public override void AddCompletionWhereClause(string sFilter, ref string sWhere)
        {
            if ((string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All status") == 0))
            {
                return;
            }

            string sSql = "";
            switch (sFilter)
            {
                case "Uncompleted":
                    sSql = "Projects.Status <> 'Completed'";
                    break;
                case "Completed":
                    sSql = "Projects.Status = 'Completed'";
                    break;
                case "Past due":
                    sSql = "Projects.Status = 'Past Due'";
                    break;
                case "0% complete":
                case "No actual work":
                    sSql = "(Projects.GUID NOT IN (SELECT DISTINCT Projects.GUID FROM Projects JOIN Tasks ON Projects.GUID = Tasks.ProjectId))";
                    break;
                case "Has actual work":
                    sSql = "(Projects.GUID IN (SELECT DISTINCT Projects.GUID FROM Projects JOIN Tasks ON Projects.GUID = Tasks.ProjectId))";
                    break;
            }

            // AND is added only when both the existing clause and the new condition have text.
            if ((!string.IsNullOrEmpty(sWhere) && !string.IsNullOrEmpty(sSql)))
            {
                sWhere = sWhere + " AND\r\n    ";
            }

            if (!string.IsNullOrEmpty(sSql))
            {
                sWhere = sWhere + "(" + sSql + ")";
            }
        }

        /// <summary>
        /// Joins used by project queries. The Clients, ProjectTypes and Users joins are outer, so
        /// projects without a match are kept. AssemblyLineIDs is converted to a comparable string
        /// type before the equality with GUID. Access takes its first 255 characters. When
        /// GlobalVars is null, the SQL Server form is used.
        /// </summary>
        public override List<string> GetJoinsList()
        {
            List<string> joins = new List<string>();
            joins.Add("LEFT OUTER JOIN Clients ON (Projects.ClientID = Clients.GUID)");
            joins.Add("LEFT OUTER JOIN ProjectTypes ON Projects.ProjectTypeID = ProjectTypes.GUID");
            joins.Add("LEFT OUTER JOIN Users ON (Projects.ManagerID = Users.GUID)");
            if (GlobalVars != null && GlobalVars.bMsAccess)
            {
                joins.Add("LEFT OUTER JOIN AssemblyLines ON LEFT(Projects.AssemblyLineIDs, 255) = AssemblyLines.GUID");
            }
            else
            {
                joins.Add("LEFT OUTER JOIN AssemblyLines ON (CONVERT(VARCHAR(MAX), Projects.AssemblyLineIDs) = AssemblyLines.GUID)");
            }

            return joins;
        }

        /// <summary>
        /// Grids default to sorting by project name ascending. sDbNameColumn is also set here as a
        /// side effect on this set.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions DisplayOptions)
        {
            GridColumns columns = base.InitializeGridColumns(DisplayOptions);
            columns.sSortDbColumn = "Projects.Name";
            columns.bSortAscending = true;
            sDbNameColumn = "Name";
            return columns;
        }
    }
}
