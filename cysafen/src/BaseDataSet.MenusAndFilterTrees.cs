/*
 * Builds the context-menu item trees and filter tree lists that a recordset grid shows, and routes
 * pasted text into recordsets. Menu items carry an action name and a parameter array (for example
 * "InsertGridColumn" with "ColumnIdx" and "DbColumn"), so the choice reaches whatever handles
 * PerformMenuAction rather than running here. Filter lists are flat lists of TreeListItem in
 * display order: each entry's IndentLevel and Parent give the tree shape, and children are added
 * right after their parent. Several builders first run a COUNT query and return an empty list when
 * nothing uses that record type. The project list is cached on GlobalVars per logged-in user id.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;

namespace cysafen
{
    public partial class BaseDataSet : DataSet
    {
        /// <summary>
        /// Returns the header menu for the clicked column in this order: Insert Column (one child
        /// per available grid column, then any script columns), Hide Column, separator, Revert To
        /// Default Columns, separator, Insert Row, then the Gantt submenus when the column is the
        /// Gantt column. Every insert child carries the clicked idxColumn, so the handler knows
        /// where the new column goes. An empty sDbColumn yields an empty list, not null.
        /// </summary>
        public virtual List<MenuCmdItem> GetColumnHeaderMenuCmdItems(
            RecordsetGridDisplayOptions DisplayOptions,
            string sDbColumn,
            int idxColumn,
            BaseDataSet SelectedRecordset,
            AppContext AppContext)
        {
            List<MenuCmdItem> MenuItems = new List<MenuCmdItem>();

            if (string.IsNullOrEmpty(sDbColumn))
                return MenuItems;

            sDbColumn = ConvertTaggedTextToDbColumn(sDbColumn); // So this works for gantt chart columns

            // A missing DisplayOptions is replaced by a default instance so the column list below
            // can still be built. That instance is local to this call, and any columns initialized
            // into it are not seen by the caller.
            if (DisplayOptions == null)
                DisplayOptions = new RecordsetGridDisplayOptions(GlobalVars);

            // The insert list comes from AllGridColumns, so it must be filled before the loop;
            // with no columns at all, Insert Column would have no children.
            if (DisplayOptions.Columns == null || DisplayOptions.Columns.AllGridColumns == null || DisplayOptions.Columns.AllGridColumns.Count == 0)
                DisplayOptions.Columns = this.InitializeGridColumns(DisplayOptions);

            MenuCmdItem InsertColumnMenu = new MenuCmdItem("Insert Column", "", (BaseDataSet)null, (OpenFileInfo)null);
            MenuCmdItem HideColumnMenu = new MenuCmdItem("Hide Column", "", (object)idxColumn, "HideGridColumn", (AppContext)null);
            // The hide action gets both the index and the converted column name. For a tagged
            // Gantt header, this is the name after conversion, not the raw header text.
            HideColumnMenu.PerformMenuActionParameters = new object[] { "ColumnIdx", idxColumn, "DbColumn", sDbColumn };

            MenuCmdItem DefaultGridColumnsMenu = new MenuCmdItem("Revert To Default Columns", "", (BaseDataSet)null, "DefaultGridColumns", (AppContext)null);

            // Every known column is offered, including ones already shown. Each child's value and
            // its "DbColumn" parameter are that column's own sDbColumn, while "ColumnIdx" stays
            // the clicked position.
            for (int idx = 0; idx < DisplayOptions.Columns.AllGridColumns.Count; idx++)
            {
                GridColumn Column = DisplayOptions.Columns.AllGridColumns[idx];

                MenuCmdItem InsertChildItem = new MenuCmdItem(Column.sHeader, Images.GRID, (object)Column.sDbColumn, "InsertGridColumn", (AppContext)null);
                InsertChildItem.PerformMenuActionParameters = new object[] { "ColumnIdx", idxColumn, "DbColumn", Column.sDbColumn };
                InsertColumnMenu.Items.Add(InsertChildItem);
            }

            // Script-based columns are appended after the regular ones. That method returns early
            // when there are no scripts, so the menu then holds only regular columns.
            this.CheckAddInsertColumnScripts(InsertColumnMenu, idxColumn);

            MenuItems.Add(InsertColumnMenu);
            MenuItems.Add(HideColumnMenu);
            MenuItems.Add(new MenuCmdItem("-", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null));
            MenuItems.Add(DefaultGridColumnsMenu);
            MenuItems.Add(new MenuCmdItem("-", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null));

            // Insert Row is built from the same DisplayOptions, so its check marks reflect the
            // current totals settings.
            MenuItems.Add(this.GetInsertRowMenuCmdItem(DisplayOptions));

            // The Gantt items compare against the converted column name, which is why the
            // conversion near the top must run first.
            if (sDbColumn == "Gantt_Property")
            {
                MenuItems.Add(new MenuCmdItem("-", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null));

                MenuCmdItem GanttScaleSubmenu = new MenuCmdItem("Gantt Interval", "", (BaseDataSet)null, (OpenFileInfo)null);
                MenuCmdItem GanttScrollSubmenu = new MenuCmdItem("Gantt Start Date", "", (BaseDataSet)null, (OpenFileInfo)null);

                MenuItems.Add(GanttScaleSubmenu);
                MenuItems.Add(GanttScrollSubmenu);

                // The Gantt scale and scroll items pass both this recordset and SelectedRecordset,
                // so the handler receives the grid's recordset and the current selection together.
                GanttScaleSubmenu.Items.Add(new MenuCmdItem("Days", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScaleDays", (AppContext)null));
                GanttScaleSubmenu.Items.Add(new MenuCmdItem("Weeks", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScaleWeeks", (AppContext)null));
                GanttScaleSubmenu.Items.Add(new MenuCmdItem("Months", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScaleMonths", (AppContext)null));
                GanttScaleSubmenu.Items.Add(new MenuCmdItem("Quarters", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScaleQuarters", (AppContext)null));
                GanttScaleSubmenu.Items.Add(new MenuCmdItem("Years", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScaleYears", (AppContext)null));

                // The "Selected ... Date" entry only appears when something is selected. Its label
                // uses the record type's display name in title case, with "Item" when the name is
                // empty; for example, a display name of "task" gives "Selected Task Date".
                if (SelectedRecordset != null)
                {
                    string sRecordTypeTitle = SelectedRecordset.sDisplayName;
                    if (string.IsNullOrEmpty(sRecordTypeTitle))
                        sRecordTypeTitle = "Item";
                    sRecordTypeTitle = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(sRecordTypeTitle);
                    string sSelectedRecordDate = string.Format("Selected {0} Date", sRecordTypeTitle);
                    GanttScrollSubmenu.Items.Add(new MenuCmdItem(sSelectedRecordDate, Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScrollEarliest", (AppContext)null));
                    GanttScrollSubmenu.Items.Add(new MenuCmdItem("-", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null));
                }

                GanttScrollSubmenu.Items.Add(new MenuCmdItem("Today", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScrollToday", (AppContext)null));
                GanttScrollSubmenu.Items.Add(new MenuCmdItem("Last Week", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScrollLastWeek", (AppContext)null));
                GanttScrollSubmenu.Items.Add(new MenuCmdItem("This Week", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScrollThisWeek", (AppContext)null));
                GanttScrollSubmenu.Items.Add(new MenuCmdItem("Next Week", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScrollNextWeek", (AppContext)null));
                GanttScrollSubmenu.Items.Add(new MenuCmdItem("-", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null));
                GanttScrollSubmenu.Items.Add(new MenuCmdItem("Last Month", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScrollLastMonth", (AppContext)null));
                GanttScrollSubmenu.Items.Add(new MenuCmdItem("This Month", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScrollThisMonth", (AppContext)null));
                GanttScrollSubmenu.Items.Add(new MenuCmdItem("Next Month", Images.CALENDAR_ENABLED, this, SelectedRecordset, "OnGanttScrollNextMonth", (AppContext)null));

                MenuItems.Add(new MenuCmdItem("-", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null));
                MenuItems.Add(new MenuCmdItem("Revert to Default Gantt Values", Images.REMOVE, (BaseDataSet)null, (BaseDataSet)null, "OnGanttRevertToDefaults", (AppContext)null));
            }

            return MenuItems;
        }

        /// <summary>
        /// Builds the Insert Row submenu of totals rows that can be toggled on or off. With null
        /// DisplayOptions, the submenu comes back with no children. Timesheet grids get six more
        /// overtime, schedule and scheduled-totals toggles after a separator.
        /// </summary>
        public MenuCmdItem GetInsertRowMenuCmdItem(
            RecordsetGridDisplayOptions DisplayOptions)
        {
            MenuCmdItem InsertRowMenu = new MenuCmdItem("Insert Row", "", (BaseDataSet)null, (OpenFileInfo)null);

            if (DisplayOptions == null)
                return InsertRowMenu;

            this.AddInsertRowChildItem(InsertRowMenu, "Totals at Top", "Totals at top", DisplayOptions);
            this.AddInsertRowChildItem(InsertRowMenu, "Totals at Bottom", "Totals at bottom", DisplayOptions);

            if (DisplayOptions is TimesheetGridDisplayOptions)
            {
                InsertRowMenu.Items.Add(new MenuCmdItem("-", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null));
                this.AddInsertRowChildItem(InsertRowMenu, "Overtime Totals at Top", "Overtime totals at top", DisplayOptions);
                this.AddInsertRowChildItem(InsertRowMenu, "Overtime Totals at Bottom", "Overtime totals at bottom", DisplayOptions);
                this.AddInsertRowChildItem(InsertRowMenu, "Exceeds Schedule at Top", "Exceeds schedule at top", DisplayOptions);
                this.AddInsertRowChildItem(InsertRowMenu, "Exceeds Schedule at Bottom", "Exceeds schedule at bottom", DisplayOptions);
                this.AddInsertRowChildItem(InsertRowMenu, "Scheduled Totals at Top", "Scheduled totals at top", DisplayOptions);
                this.AddInsertRowChildItem(InsertRowMenu, "Scheduled Totals at Bottom", "Scheduled totals at bottom", DisplayOptions);
            }

            return InsertRowMenu;
        }

        /// <summary>
        /// Adds one toggle item whose action is "ToggleGridDisplayOption". The sProperty string is
        /// both the item value and the "DisplayOptionProperty" parameter, so it must match a
        /// property name that ReturnPropertyObjectValue resolves.
        /// </summary>
        private void AddInsertRowChildItem(MenuCmdItem ParentMenu, string sLabel, string sProperty, RecordsetGridDisplayOptions DisplayOptions)
        {
            MenuCmdItem InsertRowChild = new MenuCmdItem(sLabel, "", (object)sProperty, "ToggleGridDisplayOption", (AppContext)null);

            InsertRowChild.PerformMenuActionParameters = new object[] { "DisplayOptionProperty", sProperty };
            object PropertyValue = DisplayOptions.ReturnPropertyObjectValue(sProperty);
            // The check mark is set only when the property comes back as a boxed true. Null, a
            // false value or a non-bool value all leave the item unchecked.
            InsertRowChild.Checked = PropertyValue is bool && (bool)PropertyValue;
            ParentMenu.Items.Add(InsertRowChild);
        }

        /// <summary>
        /// Appends a separator, a Scripts header and one insert item per script to the given insert
        /// menu. It uses a fresh BaseDataSet to read the global script set and the scripts filter
        /// tree. Nothing is added when there are no scripts or the tree is empty.
        /// </summary>
        public void CheckAddInsertColumnScripts(MenuCmdItem InsertMenuCmdItem, int idxColumn)
        {
            BaseDataSet FilterChoices = new BaseDataSet(this.GlobalVars);
            ScriptSet GlobalScriptSet = FilterChoices.GetGlobalScriptSet(false);

            if (GlobalScriptSet == null || GlobalScriptSet.GetNumRecords() == 0) return;

            List<TreeListItem> ScriptsFilterTreeList = FilterChoices.BuildScriptsFilterTreeList(0);
            if (ScriptsFilterTreeList == null || ScriptsFilterTreeList.Count == 0) return;

            InsertMenuCmdItem.Items.Add(new MenuCmdItem("-", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null));
            MenuCmdItem ScriptsMenu = new MenuCmdItem("Scripts", "", (BaseDataSet)null, (OpenFileInfo)null);
            ScriptsMenu.Image = Images.GetImageStatic(Images.RECORD_SCRIPT_ENABLED);
            InsertMenuCmdItem.Items.Add(ScriptsMenu);

            foreach (TreeListItem ScriptsTreeItem in ScriptsFilterTreeList)
            {
                // Only entries at indent level 1 or deeper are turned into menu items, and only
                // when their Value names a script set that can be loaded. Level 0 entries and
                // items whose lookup returns null are skipped.
                if (ScriptsTreeItem.IndentLevel >= 1)
                {
                    if (ScriptsTreeItem.Value != null)
                    {
                        ScriptSet OneScriptSet = FilterChoices.GetScriptSet(ScriptsTreeItem.Value.ToString(), false);
                        if (OneScriptSet != null)
                        {
                            string sScriptName = OneScriptSet.GetName();
                            // The column name joins SCRIPTLISTPREFIX, the script's GUID and
                            // "_Property". For a script with GUID g, it is SCRIPTLISTPREFIX + g +
                            // "_Property", and that exact string is passed as "DbColumn" to
                            // InsertGridColumn.
                            string sDbColumn = BaseDataSet.SCRIPTLISTPREFIX + OneScriptSet.GetGUID() + "_Property";
                            MenuCmdItem InsertChildItem = new MenuCmdItem(sScriptName, Images.RECORD_SCRIPT_ENABLED, (object)sDbColumn, "InsertGridColumn", (AppContext)null);
                            InsertChildItem.PerformMenuActionParameters = new object[] { "ColumnIdx", idxColumn, "DbColumn", sDbColumn };
                            InsertMenuCmdItem.Items.Add(InsertChildItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives a reduced header menu holding only Revert To Default Columns, for contexts that
        /// offer nothing else.
        /// </summary>
        public virtual List<MenuCmdItem> GetColumnHeaderRevertToDefaultsMenuCmdItem()
        {
            List<MenuCmdItem> MenuItems = new List<MenuCmdItem>();
            MenuCmdItem DefaultGridColumnsMenu = new MenuCmdItem("Revert To Default Columns", "", (BaseDataSet)null, "DefaultGridColumns", (AppContext)null);
            MenuItems.Add(DefaultGridColumnsMenu);
            return MenuItems;
        }

        /// <summary>
        /// Adds one "stop all timers" item for a user or a project, with a yes/no confirmation
        /// prompt. When both ids resolve, the project block runs second and replaces the user item.
        /// With sUserId "u1" and sProjectId "p1" both found, the item says "Stop all timers for
        /// Project: ..." and Value is "p1". When neither resolves, nothing is added to Menu.
        /// </summary>
        public void AddStopRunningTimersMenu(MenuCmdItem Menu, string sUserId, string sProjectId = "")
        {
            string sOperateOnId = "";
            string sUserName = "";
            string sProjectName = "";
            string sConfirmMessage = "";
            string sConfirmTitle = "";

            MenuCmdItem StopAllTimersMenuCmdItem = null;

            UserSet UserSet = this.GetUserSet(sUserId, false);
            ProjectSet ProjectSet = this.GetProjectSet(sProjectId, false);

            if (UserSet != null)
            {
                sOperateOnId = sUserId;
                sUserName = UserSet.GetName();
                sConfirmMessage = String.Format("Stop all timers for User: {0}", sUserName);
                StopAllTimersMenuCmdItem = new MenuCmdItem(
                    sConfirmMessage, Images.TIMER_STOP_ENABLED, this, this,
                        Prompt.SimpleYesNoConfirmation("Stop All Timers", sConfirmMessage),
                    (AppContext)null);
                sConfirmTitle = "Stop all user timers";
            }

            if (ProjectSet != null)
            {
                sOperateOnId = sProjectId;
                sProjectName = ProjectSet.GetName();
                sConfirmMessage = String.Format("Stop all timers for Project: {0}", sProjectName);
                StopAllTimersMenuCmdItem = new MenuCmdItem(
                    sConfirmMessage, Images.TIMER_STOP_ENABLED, this, this,
                        Prompt.SimpleYesNoConfirmation("Stop All Timers", sConfirmMessage),
                    (AppContext)null);
                sConfirmTitle = "Stop all project timers";
            }

            if (StopAllTimersMenuCmdItem == null)
                return;

            // These fields are set on whichever item survived. ExtraInfo tells the handler whether
            // a user or a project was chosen, and Value carries that id.
            StopAllTimersMenuCmdItem.TargetRecordset = this;
            StopAllTimersMenuCmdItem.SenderRecordset = this;
            StopAllTimersMenuCmdItem.ExtraInfo = sConfirmTitle;
            StopAllTimersMenuCmdItem.Value = sOperateOnId;
            Menu.Items.Add(StopAllTimersMenuCmdItem);
        }

        /// <summary>
        /// Adds an item that asks for the property grid editor. The parameter array is this
        /// recordset, its table, its GUID, the display property name and the database property
        /// name, in that order, so the handler must read them positionally.
        /// </summary>
        public void AddTriggerPropertyGridEditor(MenuCmdItem Menu, string sMenuItem, string sImageName, string sPropertyName, string sDbProperty)
        {
            MenuCmdItem MenuCmdItem = new MenuCmdItem(sMenuItem, sImageName, (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null);

            MenuCmdItem.TargetRecordset = this;
            MenuCmdItem.SenderRecordset = this;
            Menu.Items.Add(MenuCmdItem);
            MenuCmdItem.PerformMenuAction = "TriggerPropertyGridEditor";
            MenuCmdItem.PerformMenuActionParameters = new object[] { this, sDbTable, GetGUID(), sPropertyName, sDbProperty };
        }

        /// <summary>
        /// Adds an item whose action opens a model chat about this recordset, passing the
        /// recordset, its table and its GUID.
        /// </summary>
        public void OpenAiModelChatFromRecordset(MenuCmdItem Menu, string sMenuItem, string sImageName)
        {
            MenuCmdItem MenuCmdItem = new MenuCmdItem(sMenuItem, sImageName, (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null);

            MenuCmdItem.TargetRecordset = this;
            MenuCmdItem.SenderRecordset = this;
            Menu.Items.Add(MenuCmdItem);
            MenuCmdItem.PerformMenuAction = "OpenAiModelChatFromRecordset";
            MenuCmdItem.PerformMenuActionParameters = new object[] { this, sDbTable, GetGUID() };
        }

        /// <summary>
        /// Like the recordset variant, except the only parameter is the sRecordIds string, passed
        /// through unchanged.
        /// </summary>
        public void OpenAiModelChatFromRecordIds(MenuCmdItem Menu, string sMenuItem, string sImageName, string sRecordIds)
        {
            MenuCmdItem MenuCmdItem = new MenuCmdItem(sMenuItem, sImageName, (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null);

            MenuCmdItem.TargetRecordset = this;
            MenuCmdItem.SenderRecordset = this;
            Menu.Items.Add(MenuCmdItem);
            MenuCmdItem.PerformMenuAction = "OpenAiModelChatFromRecordIds";
            MenuCmdItem.PerformMenuActionParameters = new object[] { sRecordIds };
        }

        /// <summary>
        /// Turns clipboard text of the given format into recordsets and pastes each one, collecting
        /// new record ids in NewRecordIds. Both out values are assigned before any early return, so
        /// callers always get an empty list rather than null. In this method PostProcessMenuCmdItem
        /// is left null on every path.
        /// </summary>
        public virtual void Paste(string sFormat, string sData, out List<string> NewRecordIds, out MenuCmdItem PostProcessMenuCmdItem)
        {
            NewRecordIds = new List<string>();
            PostProcessMenuCmdItem = null;

            if (string.IsNullOrEmpty(sFormat)) return;
            if (string.IsNullOrEmpty(sData)) return;

            List<BaseDataSet> Recordsets = this.ConvertCsvToRecordsets(sFormat, sData);

            if (Recordsets != null && Recordsets.Count > 0)
            {
                // The freshly created list is passed by ref, so ids added by each per-recordset
                // Paste end up in NewRecordIds.
                this.Paste(Recordsets, ref NewRecordIds);
                return;
            }

            return;
        }

        /// <summary>
        /// Pastes each recordset in list order through the single-recordset overload. A null or
        /// empty list does nothing, and PastedRecordIds is left as it was.
        /// </summary>
        public virtual void Paste(
            List<BaseDataSet> Recordsets, ref List<string> PastedRecordIds)
        {
            if (Recordsets == null) return;
            if (Recordsets.Count == 0) return;

            foreach (BaseDataSet Recordset in Recordsets)
            {
                this.Paste(Recordset, ref PastedRecordIds);
            }
        }

        /// <summary>
        /// Pastes one recordset. In this class the body is empty, so nothing is added to
        /// PastedRecordIds.
        /// </summary>
        public virtual void Paste(
            BaseDataSet Recordset, ref List<string> PastedRecordIds)
        {

        }

        /// <summary>
        /// Builds the date filter choices as a flat list under SubItemsParent. Every fixed range is
        /// at indent 1, and This week, Last week and Next week each get their seven days at indent
        /// 2 right after them. Pay periods are appended at the end through a ref to the same list.
        /// </summary>
        public List<TreeListItem> BuildDatesFilterTreeList(TreeListItem SubItemsParent)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            // Monday is the week start when no user is logged in; otherwise the user's WeekStart
            // decides which seven days each week entry holds.
            DayOfWeek WeekStart = DayOfWeek.Monday;
            if (this.GlobalVars.UserLogin != null)
                WeekStart = this.GlobalVars.UserLogin.WeekStart;

            AddDateFilter(SubItemsParent, Items, "All dates", "All dates", 1);
            AddDateFilter(SubItemsParent, Items, "Custom date range", "Custom date range", 1);
            AddDateFilter(SubItemsParent, Items, "Today", "Today", 1);
            AddDateFilter(SubItemsParent, Items, "Yesterday", "Yesterday", 1);

            TreeListItem ThisWeek = AddDateFilter(SubItemsParent, Items, "This week", "This week", 1);
            AddOneWeekOfDays(ThisWeek, Items, Globals.ThisWeek(WeekStart), 2);

            TreeListItem LastWeek = AddDateFilter(SubItemsParent, Items, "Last week", "Last week", 1);
            AddOneWeekOfDays(LastWeek, Items, Globals.LastWeek(WeekStart), 2);

            TreeListItem NextWeek = AddDateFilter(SubItemsParent, Items, "Next week", "Next week", 1);
            AddOneWeekOfDays(NextWeek, Items, Globals.NextWeek(WeekStart), 2);

            AddDateFilter(SubItemsParent, Items, "This month", "This month", 1);
            AddDateFilter(SubItemsParent, Items, "Last month", "Last month", 1);
            AddDateFilter(SubItemsParent, Items, "Next month", "Next month", 1);
            AddDateFilter(SubItemsParent, Items, "This quarter", "This quarter", 1);
            AddDateFilter(SubItemsParent, Items, "Last quarter", "Last quarter", 1);
            AddDateFilter(SubItemsParent, Items, "This year", "This year", 1);
            AddDateFilter(SubItemsParent, Items, "Last year", "Last year", 1);
            AddDateFilter(SubItemsParent, Items, "Last 3 days", "Last 3 days", 1);
            AddDateFilter(SubItemsParent, Items, "Last 7 days", "Last 7 days", 1);
            AddDateFilter(SubItemsParent, Items, "Last 14 days", "Last 14 days", 1);
            AddDateFilter(SubItemsParent, Items, "Last 21 days", "Last 21 days", 1);
            AddDateFilter(SubItemsParent, Items, "Last 30 days", "Last 30 days", 1);
            AddDateFilter(SubItemsParent, Items, "Last 60 days", "Last 60 days", 1);
            AddDateFilter(SubItemsParent, Items, "Last 90 days", "Last 90 days", 1);
            AddDateFilter(SubItemsParent, Items, "Last 120 days", "Last 120 days", 1);
            AddDateFilter(SubItemsParent, Items, "Next 7 days", "Next 7 days", 1);
            AddDateFilter(SubItemsParent, Items, "Next 14 days", "Next 14 days", 1);
            AddDateFilter(SubItemsParent, Items, "Next 21 days", "Next 21 days", 1);
            AddDateFilter(SubItemsParent, Items, "Next 30 days", "Next 30 days", 1);
            AddDateFilter(SubItemsParent, Items, "Next 60 days", "Next 60 days", 1);
            AddDateFilter(SubItemsParent, Items, "Next 90 days", "Next 90 days", 1);
            AddDateFilter(SubItemsParent, Items, "Next 120 days", "Next 120 days", 1);
            AddDateFilter(SubItemsParent, Items, "Any future dates", "Any future dates", 1);
            AddDateFilter(SubItemsParent, Items, "Any past dates", "Any past dates", 1);
            AddDateFilter(SubItemsParent, Items, "Any future and past dates", "Any future and past dates", 1);
            AddDateFilter(SubItemsParent, Items, "Not specified", "Not specified", 1);
            
            PayPeriodSet PayPeriodSet = new PayPeriodSet(this.GlobalVars);
            PayPeriodSet.CheckAddPayPeriodsToDropDownList(SubItemsParent, ref Items);

            return Items;
        }

        /// <summary>
        /// Adds seven consecutive days from FirstDay as children of Parent. The time of day is
        /// stripped, so a FirstDay on a Monday at 10:30 gives entries for Monday through Sunday.
        /// The text shown is the long date and the stored value is the short date, both in the
        /// current culture's format.
        /// </summary>
        private void AddOneWeekOfDays(
            TreeListItem Parent, List<TreeListItem> Items,
            DateTime FirstDay, int nIndentLevel)
        {
            DateTime TheDay = FirstDay.Date;
            for (int idx = 0; idx < 7; idx ++)
            {
                string sDateLong = TheDay.ToLongDateString();
                string sDateShort = TheDay.ToShortDateString();
                AddDateFilter(Parent, Items, sDateLong, sDateShort, nIndentLevel);
                TheDay = TheDay.AddDays(1);
            }
        }

        /// <summary>
        /// Creates one calendar-icon entry, links it to Parent and appends it to Items. The
        /// returned item lets callers attach child days to it.
        /// </summary>
        private TreeListItem AddDateFilter(
            TreeListItem Parent, List<TreeListItem> Items,
            string sText, string sValue, int nIndentLevel)
        {
            TreeListItem SubItem = new TreeListItem(sText, sValue, Images.GetImageStatic(Images.CALENDAR_ENABLED), nIndentLevel);
            SubItem.Parent = Parent;
            Items.Add(SubItem);
            return SubItem;
        }

        /// <summary>
        /// Returns a "Users" root at indent 0 followed by the global user set grouped by folder.
        /// BuildPermissionToViewDataUserIds is called before the user set is fetched and listed.
        /// </summary>
        public List<TreeListItem> BuildUsersFilterTreeList(int nShowActive)
        {
            List<TreeListItem> ItemList = new List<TreeListItem>();

            TreeListItem Parent = new TreeListItem("Users", "Users", Images.GetImageStatic(Images.RECORD_USER_ENABLED),
                0);
            ItemList.Add(Parent);

            BuildPermissionToViewDataUserIds();
            UserSet UserSet = GetGlobalUserSet(false);
            List<TreeListItem> Items = UserSet.BuildArrayListByFolder(Parent, nShowActive, true, false);
            ItemList.AddRange(Items);
            
            return ItemList;
        }

        /// <summary>
        /// Returns a "Projects" root followed by the projects visible to the logged-in user,
        /// grouped by folder. The project set on GlobalVars is reused across calls and is queried
        /// again only when none exists or it was built for a different user id.
        /// </summary>
        public List<TreeListItem> BuildProjectsFilterTreeList(int nShowActive)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            TreeListItem Parent = new TreeListItem("Projects", "Projects", Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED),
                0);
            Items.Add(Parent);

            ProjectSet ProjectSet;
            if (this.GlobalVars.GlobalProjectSetForUser == null || this.GlobalVars.GlobalProjectSetForUserId != this.GlobalVars.UserLogin.sUserId)
            {
                ProjectSet = new ProjectSet(this.GlobalVars);
                ProjectSet.QueryVisibleToUser(this.GlobalVars.UserLogin.sUserId);
                // Both the set and the user id it belongs to are stored together. The check above
                // compares that id with the logged-in user, so updating only one of them would
                // make later calls rebuild the list or show another user's projects.
                this.GlobalVars.GlobalProjectSetForUser = ProjectSet;
                this.GlobalVars.GlobalProjectSetForUserId = this.GlobalVars.UserLogin.sUserId;
            }

            List<TreeListItem> ListItems = this.GlobalVars.GlobalProjectSetForUser.BuildArrayListByFolder(
                Parent, nShowActive, true, true);

            Items.AddRange(ListItems);

            return Items;
        }

        /// <summary>
        /// The base returns null, not an empty list, so callers must check for null before using
        /// the result.
        /// </summary>
        public virtual List<TreeListItem> BuildSubprojectsFilterTreeList()
        {
            return null;
        }

        public virtual List<TreeListItem> BuildProjectTaskFilterTreeList()
        {
            return null;
        }

        /// <summary>
        /// Returns a "Clients" root followed by the global client set grouped by folder.
        /// </summary>
        public List<TreeListItem> BuildClientsFilterTreeList(int nShowActive)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            TreeListItem Parent = new TreeListItem("Clients", "Clients", Images.GetImageStatic(Images.RECORD_CLIENT_ENABLED),
                0);
            Items.Add(Parent);

            ClientSet ClientSet = this.GetGlobalClientSet(false);
            List<TreeListItem> ListItems = ClientSet.BuildArrayListByFolder(
                Parent, nShowActive, true, false);

            Items.AddRange(ListItems);

            return Items;
        }

        /// <summary>
        /// Returns a "Categories" root followed by the global category set grouped by folder.
        /// </summary>
        public List<TreeListItem> BuildCategoriesFilterTreeList(int nShowActive)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            TreeListItem Parent = new TreeListItem("Categories", "Categories", Images.GetImageStatic(Images.RECORD_CATEGORY_ENABLED),
                0);
            Items.Add(Parent);

            CategorySet CategorySet = this.GetGlobalCategorySet(false);
            List<TreeListItem> ListItems = CategorySet.BuildArrayListByFolder(
                Parent, nShowActive, true, false);

            Items.AddRange(ListItems);

            return Items;
        }

        /// <summary>
        /// Returns an empty list, with no root, when no project has a project type, so the filter
        /// tree can leave out the Portfolios branch.
        /// </summary>
        public List<TreeListItem> BuildPortfolioFilterTreeList(int nShowActive)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            if (this.PortfoliosInUse() == false) return Items;

            TreeListItem Parent = new TreeListItem("Portfolios", "Portfolios", Images.GetImageStatic(Images.RECORD_PORTFOLIO_ENABLED),
                0);
            Items.Add(Parent);

            PortfolioSet PortfolioSet = this.GetGlobalPortfolioSet(false);
            List<TreeListItem> ListItems = PortfolioSet.BuildArrayListByFolder(
                Parent, nShowActive, true, false);

            Items.AddRange(ListItems);

            return Items;
        }

        /// <summary>
        /// Counts projects whose ProjectTypeID is neither null nor empty. The scalar comes back as
        /// a string and is parsed with Globals.StringToLong; only a count above zero counts as in
        /// use.
        /// </summary>
        private bool PortfoliosInUse()
        {
            string sSql = "SELECT COUNT(*) AS RETURN_VALUE FROM Projects WHERE Projects.ProjectTypeID IS NOT NULL AND Projects.ProjectTypeID <> ''";
            ProjectSet NewProjectSet = new ProjectSet(this.GlobalVars);
            string sCount = NewProjectSet.ExecuteSqlWithResult(sSql);
            return (Globals.StringToLong(sCount) > 0);
        }

        /// <summary>
        /// Returns an empty list when the Roles table has no rows; otherwise it returns a "Roles"
        /// root followed by the global role set grouped by folder.
        /// </summary>
        public List<TreeListItem> BuildRoleFilterTreeList(int nShowActive)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            if (this.RolesInUse() == false) return Items;

            TreeListItem Parent = new TreeListItem("Roles", "Roles", Images.GetImageStatic(Images.RECORD_ROLE_ENABLED),
                0);
            Items.Add(Parent);

            RoleSet RoleSet = this.GetGlobalRoleSet(false);
            List<TreeListItem> ListItems = RoleSet.BuildArrayListByFolder(
                Parent, nShowActive, true, false);

            Items.AddRange(ListItems);

            return Items;
        }

        /// <summary>
        /// Any row in Roles counts, active or not, since the COUNT has no WHERE clause.
        /// </summary>
        private bool RolesInUse()
        {
            string sSql = "SELECT COUNT(*) AS RETURN_VALUE FROM Roles";
            RoleSet NewRoleSet = new RoleSet(this.GlobalVars);
            string sCount = NewRoleSet.ExecuteSqlWithResult(sSql);
            return (Globals.StringToLong(sCount) > 0);
        }

        /// <summary>
        /// Offers manager choices only when some project has a ManagerID. The list comes from a new
        /// UserSet sorted by [Users].[User] and filled by QueryGroupsAndAdmins, not from the global
        /// user set, and it appears under a root that uses the project icon.
        /// </summary>
        public List<TreeListItem> BuildProjectManagersFilterTreeList(int nShowActive)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            if (this.ProjMgrsInUse() == false) return Items;

            TreeListItem Parent = new TreeListItem("Project managers", "Project managers", Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED),
                0);
            Items.Add(Parent);

            UserSet Managers = new UserSet(this.GlobalVars);
            Managers.sDbOrderBy = "[Users].[User]";
            Managers.QueryGroupsAndAdmins();
            List<TreeListItem> ListItems = Managers.BuildArrayListByFolder(
                Parent, nShowActive, true, false);

            Items.AddRange(ListItems);

            return Items;
        }

        /// <summary>
        /// Counts projects with a ManagerID that is neither null nor empty; a count of zero hides
        /// the Project managers branch.
        /// </summary>
        private bool ProjMgrsInUse()
        {
            string sSql = "SELECT COUNT(*) AS RETURN_VALUE FROM Projects WHERE Projects.ManagerID IS NOT NULL AND Projects.ManagerID <> ''";
            ProjectSet NewProjectSet = new ProjectSet(this.GlobalVars);
            string sCount = NewProjectSet.ExecuteSqlWithResult(sSql);
            return (Globals.StringToLong(sCount) > 0);
        }

        /// <summary>
        /// Returns an empty list unless some project references an assembly line; otherwise it
        /// returns an "Assembly lines" root followed by the global assembly line set grouped by
        /// folder.
        /// </summary>
        public List<TreeListItem> BuildAssyLinesFilterTreeList(int nShowActive)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            if (this.AssemblyLinesInUse() == false) return Items;

            TreeListItem Parent = new TreeListItem("Assembly lines", "Assembly lines", Images.GetImageStatic(Images.RECORD_ASSYLINE_ENABLED),
                0);
            Items.Add(Parent);

            AssemblyLineSet AssemblyLineSet = this.GetGlobalAssemblyLineSet(false);
            List<TreeListItem> ListItems = AssemblyLineSet.BuildArrayListByFolder(Parent, nShowActive, true, false);

            Items.AddRange(ListItems);

            return Items;
        }

        /// <summary>
        /// AssemblyLineIDs is converted to VARCHAR(MAX) before the comparison with an empty string.
        /// A project with an empty list counts as not using assembly lines.
        /// </summary>
        private bool AssemblyLinesInUse()
        {
            string sSql = "SELECT COUNT(*) AS RETURN_VALUE FROM Projects WHERE Projects.AssemblyLineIDs IS NOT NULL AND CONVERT(VARCHAR(MAX), Projects.AssemblyLineIDs) <> ''";
            ProjectSet NewProjectSet = new ProjectSet(this.GlobalVars);
            string sCount = NewProjectSet.ExecuteSqlWithResult(sSql);
            return (Globals.StringToLong(sCount) > 0);
        }

        public virtual List<TreeListItem> BuildViewTypeFilterTreeList()
        {
            return null;
        }

        /// <summary>
        /// Returns the non-blank values recorded for the custom field whose header is sFieldHeader.
        /// The field is looked up among the grid columns of this recordset's custom column type,
        /// and a fresh instance from CreateNewRecordFromActivator queries the values. If any step
        /// along the way yields null, the result is an empty list.
        /// </summary>
        public List<TreeListItem> BuildCustomFieldValueChoices(string sFieldHeader)
        {
            List<TreeListItem> Items = new List<TreeListItem>();
            
            BaseDataSet ChoicesRecordset = this.CreateNewRecordFromActivator();
            if (ChoicesRecordset == null) return Items;

            ColumnSet ColumnSet = new ColumnSet(this.GlobalVars);
            List<GridColumn> GridColumns = ColumnSet.QueryGridColumnListByViewType(nCustomColumnType);
            if (GridColumns == null) return Items;

            GridColumn GridColumn = this.FindGridColumnByHeader(GridColumns, sFieldHeader);
            if (GridColumn == null) return Items;

            List<TreeListItem> DropdownItems = ChoicesRecordset.QueryCustomFieldValues(GridColumn, null);
            if (DropdownItems == null) return Items;

            foreach (TreeListItem Item in DropdownItems)
            {
                // Entries whose ValueText is null, empty or whitespace are dropped, so a blank
                // choice never appears.
                if (string.IsNullOrWhiteSpace(Item.ValueText) == false)
                    Items.Add(Item);
            }

            return Items;
        }

        /// <summary>
        /// Builds one branch per custom field under a "Custom fields" root. Each branch is the
        /// field's header at indent 1, then a "Do not filter by this" entry, then the values
        /// recorded for that field. Returns an empty list with no root when the view type has no
        /// custom columns.
        /// </summary>
        public List<TreeListItem> BuildCustomFieldsFilterTreeList(int nShowActive)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            TreeListItem Parent = null;

            ColumnSet ColumnSet = new ColumnSet(this.GlobalVars);
            List<GridColumn> GridColumns = ColumnSet.QueryGridColumnListByViewType(nCustomColumnType);
            if (GridColumns == null || GridColumns.Count == 0) return Items;

            Parent = new TreeListItem("Custom fields", "Custom fields", Images.GetImageStatic(ColumnSet.sImageName),
                0);
            Items.Add(Parent);

            foreach (GridColumn GridColumn in GridColumns)
            {
                TreeListItem OneFieldParent = new TreeListItem(GridColumn.sHeader, "", Images.GetImageStatic(Images.GRID),
                    1);
                OneFieldParent.Parent = Parent;
                Items.Add(OneFieldParent);

                string sBracketedColumnName = BracketedFromDbColumn(GridColumn.sDbColumn);
                // The value joins the header, the bracketed column name and the literal text with
                // "~" as separator, so a handler can split it into three parts. A "~" inside the
                // header would therefore add an extra part.
                TreeListItem DoNotFilterBy = new TreeListItem("Do not filter by this", GridColumn.sHeader + "~" + sBracketedColumnName + "~" + "Do not filter by this",
                    Images.GetImageStatic(Images.REMOVE), 1);
                DoNotFilterBy.Parent = OneFieldParent;
                Items.Add(DoNotFilterBy);

                // A new activator instance is created for each field, and the field's values are
                // queried with OneFieldParent as their parent, so they land under that field's
                // branch.
                BaseDataSet ChoicesRecordset = this.CreateNewRecordFromActivator();
                if (ChoicesRecordset != null)
                {
                    List<TreeListItem> DropdownItems = ChoicesRecordset.QueryCustomFieldValues(
                        GridColumn, OneFieldParent);

                    Items.AddRange(DropdownItems);
                }
            }

            return Items;
        }
    }
}
