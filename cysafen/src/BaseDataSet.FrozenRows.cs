using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace cysafen
    {
    public partial class BaseDataSet : DataSet
        {
        /// <summary>
        /// Fills two JSON arrays: users with a running timer, together with the task they are
        /// timing, and active users with none. Each query is capped at 60 rows. The catch resets
        /// both outputs, so a failure in the second query also discards a first list that was
        /// already built.
        /// </summary>
        public void BuildClockedInOutLists(
            RecordsetGridDisplayOptions DisplayOptions,
            out string sClockedInJson,
            out string sNotClockedInJson)
            {
            // Preset before the try so both out parameters are definitely assigned and hold an
            // empty array even if the first query throws.
            sClockedInJson = "[]";
            sNotClockedInJson = "[]";

            try
                {
                // All timer-running tasks are returned (not limited by the user's current grid filter)
                TaskSet taskSet = new TaskSet(GlobalVars);

                // AddTimerWhereClause writes its condition into this string by reference, so it
                // must start empty; the result is spliced between WHERE and the UserID test.
                string sTimerWhere = "";
                taskSet.AddTimerWhereClause("Timer running", ref sTimerWhere);

                // Rows with no UserID are excluded in SQL; the loop below also skips IDs that
                // convert to an empty string.
                taskSet.QuerySql("SELECT TOP " + 60.ToString() +
                    " UserID, ProjectID, ProjectTaskID, SubsystemID, CategoryID, StartTime FROM Tasks WHERE " +
                    sTimerWhere +
                    " AND UserID IS NOT NULL");

                DataTable taskTable = taskSet.Tables["Tasks"];

                ArrayList aClockedIn = new ArrayList();
                // Tracks users already emitted; HashSet.Add returns false for a duplicate, which
                // is what the skip test below relies on.
                HashSet<string> hashUserIds = new HashSet<string>();

                if (taskTable != null)
                    {
                    foreach (DataRow TaskRow in taskTable.Rows)
                        {
                        string sUserId = TaskRow["UserID"].ToString();

                        // An empty ID is rejected before Add, so it never enters the set; for
                        // duplicates, the first row is whichever row the query returns first for
                        // that user.
                        if (string.IsNullOrEmpty(sUserId) || !hashUserIds.Add(sUserId))
                            continue; // Users running multiple timers: only the first is shown

                        // A null result means the task's user record was not found, so that task
                        // adds nothing to the list.
                        ClockedInOutUser clockedInUser = BuildClockedInUser(sUserId, TaskRow);

                        if (clockedInUser != null)
                            aClockedIn.Add(clockedInUser);
                        }
                    }

                // Serialized even when nothing was found, giving an empty JSON array when no
                // timers are running.
                sClockedInJson = Globals.ToJson(aClockedIn);

                // Active users without a running timer
                UserSet userSet = new UserSet(GlobalVars);
                // Same by-reference pattern as above, applied to the user set and to the opposite
                // timer state.
                string sTimerBit = "";
                userSet.AddTimerWhereClause("Timer not running", ref sTimerBit);

                // Only active users are listed; the timer condition is joined with AND, so it must
                // be a complete boolean expression on its own.
                userSet.QuerySql("SELECT TOP " + 60.ToString() +
                    " GUID, [User], ParentUID FROM Users WHERE Active = 1 AND " +
                    sTimerBit);

                DataTable userTable = userSet.Tables["Users"];

                ArrayList aNotClockedIn = new ArrayList();

                if (userTable != null)
                    {
                    foreach (DataRow UserRow in userTable.Rows)
                        {
                        string sUserId = UserRow["GUID"].ToString();

                        // Users whose GUID converts to an empty string are left out of the
                        // not-clocked-in list.
                        if (string.IsNullOrEmpty(sUserId))
                            continue;

                        ClockedInOutUser notClockedInUser = new ClockedInOutUser();
                        notClockedInUser.GUID = sUserId;
                        notClockedInUser.Name = UserRow["User"].ToString();
                        // false selects the not-clocked-in tooltip; no clock-in time or task names
                        // are set for these users.
                        notClockedInUser.TooltipTitle = ClockedInOutUser.BuildTooltipTitle(notClockedInUser, false);

                        aNotClockedIn.Add(notClockedInUser);
                        }
                    }

                sNotClockedInJson = Globals.ToJson(aNotClockedIn);
                }
            catch (Exception)
                {
                // Silently skip the whole list on any DB error - an empty list is a valid state
                sClockedInJson = "[]";
                sNotClockedInJson = "[]";
                }
            }

        /// <summary>
        /// Resolves one running-timer task row into a display record. It issues a separate lookup
        /// for each referenced record: user, project, subproject, project task and possibly
        /// category. Each lookup is skipped when its ID column is empty, and the matching name
        /// stays unset when no record is found.
        /// </summary>
        private ClockedInOutUser BuildClockedInUser(string sUserId, DataRow TaskRow)
            {
            UserSet userSet = new UserSet(GlobalVars);
            userSet.QueryById(sUserId);

            if (!userSet.HasRecord())
                return null; // Task's user no longer exists

            ClockedInOutUser User = new ClockedInOutUser();
            User.GUID = sUserId;
            User.Name = userSet.GetName();
            // Only a real DateTime is formatted; DBNull or any other type leaves an empty string.
            // SpecifyKind marks the stored value as local so the zzz specifier appends the
            // machine's UTC offset, e.g. 09:15 on a UTC+2 machine becomes T09:15:00+02:00.
            User.ClockInTime = TaskRow["StartTime"] is DateTime ? DateTime.SpecifyKind((DateTime)TaskRow["StartTime"], DateTimeKind.Local).ToString("yyyy-MM-ddTHH:mm:sszzz") : "";

            string sProjectId = TaskRow["ProjectID"].ToString();

            if (!string.IsNullOrEmpty(sProjectId))
                {
                ProjectSet projectSet = new ProjectSet(GlobalVars);
                projectSet.QueryById(sProjectId);

                if (projectSet.HasRecord())
                    User.ProjectName = projectSet.GetValue("Name");
                }

            string sSubsystemId = TaskRow["SubsystemID"].ToString();

            if (!string.IsNullOrEmpty(sSubsystemId))
                {
                SubprojectSet subprojectSet = new SubprojectSet(GlobalVars);
                subprojectSet.QueryById(sSubsystemId);

                if (subprojectSet.HasRecord())
                    User.SubprojectName = subprojectSet.GetValue("Name");
                }

            string sProjectTaskId = TaskRow["ProjectTaskID"].ToString();

            if (!string.IsNullOrEmpty(sProjectTaskId))
                {
                ProjectTaskSet projectTaskSet = new ProjectTaskSet(GlobalVars);
                projectTaskSet.QueryById(sProjectTaskId);

                if (projectTaskSet.HasRecord())
                    User.TaskName = projectTaskSet.GetValue("Name");
                }

            if (string.IsNullOrEmpty(User.TaskName)) // No project task stored on the timer: fall back to the task category
                {
                // This branch also runs when a ProjectTaskID is stored but its record is gone,
                // because TaskName is still empty in that case.
                string sCategoryId = TaskRow["CategoryID"].ToString();

                if (!string.IsNullOrEmpty(sCategoryId))
                    {
                    CategorySet categorySet = new CategorySet(GlobalVars);
                    categorySet.QueryById(sCategoryId);

                    if (categorySet.HasRecord())
                        User.CategoryName = categorySet.GetValue("Name");
                    }
                }

            // true selects the clocked-in tooltip, which is built only after every name field
            // above has been filled in.
            User.TooltipTitle = ClockedInOutUser.BuildTooltipTitle(User, true);
            return User;
            }

        /// <summary>
        /// Adds the frozen "The Next 48" row to a ProjectTasks grid. NextDeadlinePosition 0 means
        /// off, 1 means top, and any other value puts the row at the bottom.
        /// </summary>
        public void InsertNextDeadlineRow(
            RecordsetGridDisplayOptions DisplayOptions)
            {
            if (DisplayOptions == null || DisplayOptions.NextDeadlinePosition == 0)
                return;

            DataTable RecordTable = Tables[sDbTable];

            if (RecordTable == null || RecordTable.Rows.Count == 0)
                return;

            // The table-name test comes after the empty-table test; for any other table the method
            // returns without changes.
            if (sDbTable != "ProjectTasks")
                return;

            if (DisplayOptions.IsSpecificRecords() || DisplayOptions.IsCustomWhereFilter())
                return; // User is verifying specific records

            // Only the row at the chosen end is checked for the sentinel GUID, so a second call on
            // the same page returns early as long as the frozen row is still at that end.
            bool bPositionTop = (DisplayOptions.NextDeadlinePosition == 1);

            // Once per page
            if (RecordTable.Rows[(bPositionTop) ? 0 : RecordTable.Rows.Count - 1]["GUID"].ToString() == ROW_GUID_NEXTDEADLINE)
                return;

            // NewRow creates a detached row with the table's schema. It is attached first and
            // filled afterwards, so the assignments below write into a row that is already in the
            // table.
            DataRow NewRow = RecordTable.NewRow();

            if (bPositionTop)
                RecordTable.Rows.InsertAt(NewRow, 0);

            else
                RecordTable.Rows.Add(NewRow);

            // The label is copied into the hierarchy and level-name columns, and the sentinel into
            // the level GUID, so the row presents as a level-0 group with that label.
            NewRow["Name"] = "The Next 48";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = ROW_GUID_NEXTDEADLINE;

            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();

            // These columns mark the row as frozen and resizable, tag its widget type for the
            // client, and bound its height between 120 and the default maximum.
            NewRow[COL_FROZENROW] = true;
            NewRow[COL_FROZENROWTYPE] = "nextdeadline";
            NewRow[COL_ROWRESIZABLE] = true;
            NewRow[COL_ROWMINHEIGHT] = 120;
            NewRow[COL_ROWMAXHEIGHT] = FROZENROW_MAXHEIGHT_DEFAULT;

            // The list is built last and may be an empty array when nothing qualifies or a query
            // fails; the row is inserted either way.
            NewRow[COL_NEXTDEADLINE] = BuildNextDeadlineJson(DisplayOptions);
            }

        /// <summary>
        /// Returns a JSON array of open, non-summary tasks that match the grid's filter and are
        /// either overdue within the past 14 days or due within the next 48 hours, with the overdue
        /// tasks first.
        /// </summary>
        public string BuildNextDeadlineJson(RecordsetGridDisplayOptions DisplayOptions)
            {
            try
                {
                // Tasks overdue within the last two weeks first, then those due in the next 48 hours
                ProjectTaskSet projectTaskSet = new ProjectTaskSet(GlobalVars);

                // BuildWhereClause also pulls in the display-tab where clause
                string sWhere = projectTaskSet.BuildWhereClause(DisplayOptions);

                // One Now value feeds all three bounds, so the windows meet exactly: overdue is
                // [now-14d, now) and upcoming is [now, now+48h]. A task due at exactly now lands
                // only in upcoming.
                DateTime Now = DateTime.Now; // Local time
                string sNow = Globals.BuildSQLQueryDateTimeString(GlobalVars, Now, true);
                string sTwoWeeksAgo = Globals.BuildSQLQueryDateTimeString(GlobalVars, Now.AddDays(-14), true);
                string sTwoDaysAhead = Globals.BuildSQLQueryDateTimeString(GlobalVars, Now.AddHours(48), true);

                // Completed tasks and summary tasks are excluded; a NULL Summary counts as not a
                // summary.
                string sNotDone = "ProjectTasks.Completed = 0 AND (ProjectTasks.Summary IS NULL OR ProjectTasks.Summary = 0)";

                // The grid's where clause is parenthesized before the AND, so an OR inside it
                // cannot widen the added conditions.
                if (!string.IsNullOrEmpty(sWhere))
                    sNotDone = "(" + sWhere + ") AND " + sNotDone;

                // Sorting overdue tasks by due date descending makes the TOP limit keep the most
                // recent ones. With a limit of 2 and tasks due 1 hour, 3 hours and 5 days ago, it
                // keeps 1h and 3h, and Reverse then orders them 3h, 1h.
                ArrayList aOverdue = QueryNextDeadlineTasks(
                    sNotDone + " AND ProjectTasks.DueDate >= " + sTwoWeeksAgo + " AND ProjectTasks.DueDate < " + sNow,
                    MAX_NEXTDEADLINE_OVERDUE, true);
                aOverdue.Reverse(); // Listed latest-overdue-last, so it lines up against the end of the "upcoming" section where they meet at "now"

                // Upcoming tasks sort ascending, so the TOP 40 keeps the soonest ones.
                ArrayList aUpcoming = QueryNextDeadlineTasks(
                    sNotDone + " AND ProjectTasks.DueDate >= " + sNow + " AND ProjectTasks.DueDate <= " + sTwoDaysAhead,
                    40, false);

                // Overdue then upcoming gives one list ordered by due date, running from the
                // oldest kept overdue task to the latest upcoming task.
                ArrayList aTasks = new ArrayList();
                aTasks.AddRange(aOverdue);
                aTasks.AddRange(aUpcoming);

                return Globals.ToJson(aTasks);
                }
            catch (Exception)
                {
                // Silently skip the whole list on any DB error or unsupported database version
                return "[]";
                }
            }

        /// <summary>
        /// Runs one TOP-n query for project tasks plus their project name, using the
        /// ProjectTaskSet's own FROM clause, which the Projects.[Name] column depends on. Each row
        /// with a DateTime due date becomes a NextDeadlineTask. Ties on due date are ordered by
        /// task name, and bNewestFirst flips only the date order.
        /// </summary>
        private ArrayList QueryNextDeadlineTasks(string sWhere, int nTop, bool bNewestFirst)
            {
            ArrayList aTasks = new ArrayList();

            ProjectTaskSet projectTaskSet = new ProjectTaskSet(GlobalVars);

            string sql = "SELECT TOP " + nTop.ToString() +
                " ProjectTasks.GUID, ProjectTasks.[Name], ProjectTasks.DueDate, ProjectTasks.PercentComplete, Projects.[Name] AS ProjectName\r\n" +
                projectTaskSet.BuildFromClause("", null) +
                "\r\nWHERE " + sWhere +
                "\r\nORDER BY ProjectTasks.DueDate" + (bNewestFirst ? " DESC" : "") + ", ProjectTasks.[Name]";

            projectTaskSet.QuerySql(sql);
            DataTable RecordTable = projectTaskSet.Tables["ProjectTasks"];

            // A missing result table yields an empty list rather than null, so callers can always
            // AddRange the result.
            if (RecordTable == null)
                return aTasks;

            foreach (DataRow TaskRow in RecordTable.Rows)
                {
                // Rows whose DueDate is DBNull are skipped, so the list can be shorter than the
                // rows read.
                if (!(TaskRow["DueDate"] is DateTime))
                    continue;

                DateTime dtDue = (DateTime)TaskRow["DueDate"];

                NextDeadlineTask Task = new NextDeadlineTask();
                Task.GUID = TaskRow["GUID"].ToString();
                Task.Name = TaskRow["Name"].ToString();
                Task.ProjectName = TaskRow["ProjectName"].ToString();
                // DueTime carries the local UTC offset, as for clock-in times; DueText drops
                // seconds and the offset for display.
                Task.DueTime = DateTime.SpecifyKind(dtDue, DateTimeKind.Local).ToString("yyyy-MM-ddTHH:mm:sszzz");
                Task.DueText = dtDue.ToString("yyyy-MM-dd HH:mm");
                // PercentComplete passes through StringToLong and back to a string, so the JSON
                // holds a whole-number string.
                Task.PercentComplete = Globals.StringToLong(TaskRow["PercentComplete"]).ToString();
                Task.TooltipTitle = NextDeadlineTask.BuildTooltipTitle(Task);

                aTasks.Add(Task);
                }

            return aTasks;
            }

        /// <summary>
        /// Adds the frozen "Reorder Radar" row to an Inventory grid using the same steps as the
        /// next-deadline row. LowStockPosition 0 is off, 1 is top and any other value is bottom,
        /// and the sentinel at the chosen end blocks a second insert.
        /// </summary>
        public void InsertLowStockRow(
            RecordsetGridDisplayOptions DisplayOptions)
            {
            if (DisplayOptions == null || DisplayOptions.LowStockPosition == 0)
                return;

            DataTable RecordTable = Tables[sDbTable];

            if (RecordTable == null || RecordTable.Rows.Count == 0)
                return;

            if (sDbTable != "Inventory")
                return;

            if (DisplayOptions.IsSpecificRecords() || DisplayOptions.IsCustomWhereFilter())
                return; // User is verifying specific records

            bool bPositionTop = (DisplayOptions.LowStockPosition == 1);

            // Once per page
            if (RecordTable.Rows[(bPositionTop) ? 0 : RecordTable.Rows.Count - 1]["GUID"].ToString() == ROW_GUID_LOWSTOCK)
                return;

            DataRow NewRow = RecordTable.NewRow();

            if (bPositionTop)
                RecordTable.Rows.InsertAt(NewRow, 0);

            else
                RecordTable.Rows.Add(NewRow);

            NewRow["Name"] = "Reorder Radar";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = ROW_GUID_LOWSTOCK;

            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();

            NewRow[COL_FROZENROW] = true;
            NewRow[COL_FROZENROWTYPE] = "lowstock";
            NewRow[COL_ROWRESIZABLE] = true;
            NewRow[COL_ROWMINHEIGHT] = 120;
            NewRow[COL_ROWMAXHEIGHT] = FROZENROW_MAXHEIGHT_DEFAULT;

            // BuildLowStockJson returns an empty string, not an empty array, when it throws, so
            // this column can hold either form of empty.
            NewRow[COL_LOWSTOCK] = BuildLowStockJson(DisplayOptions);
            }

        /// <summary>
        /// Lists up to 60 active inventory items that match the grid filter, have a positive
        /// reorder point, and hold no more than that point in stock. Items are sorted by in-stock
        /// quantity divided by the reorder point, lowest first, with name breaking ties.
        /// </summary>
        public string BuildLowStockJson(RecordsetGridDisplayOptions DisplayOptions)
            {
            try
                {
                InventorySet inventorySet = new InventorySet(GlobalVars);

                // BuildWhereClause also pulls in the display-tab where clause
                string sWhere = inventorySet.BuildWhereClause(DisplayOptions);

                // A NULL quantity in stock counts as 0, using IIf and IsNull for Access and ISNULL
                // otherwise. An item with no recorded stock and a reorder point of 5 therefore
                // qualifies.
                string sInStock = GlobalVars.bMsAccess ?
                    "IIf(IsNull(Inventory.QtyInStock), 0, Inventory.QtyInStock)" :
                    "ISNULL(Inventory.QtyInStock, 0)";

                // Inactive (archived) items are skipped, even if the user's grid filter would otherwise reveal them; "no reorder target defined" is skipped too - those aren't low stock, they just aren't watched
                string sLowStock = "(Inventory.Active IS NULL OR Inventory.Active <> 0) AND Inventory.QtyWhenToReorder > 0 AND " + sInStock + " <= Inventory.QtyWhenToReorder";

                if (!string.IsNullOrEmpty(sWhere))
                    sLowStock = "(" + sWhere + ") AND " + sLowStock;

                // Most-starved first: in-stock as a multiple of the reorder target
                string sRatio = GlobalVars.bMsAccess ?
                    sInStock + " / Inventory.QtyWhenToReorder" :
                    sInStock + " / NULLIF(Inventory.QtyWhenToReorder, 0)";

                string sql = "SELECT TOP " + 60.ToString() +
                    " Inventory.GUID, Inventory.[Name], Inventory.SKU, Inventory.QtyInStock, Inventory.QtyWhenToReorder, Inventory.QtyToReorder, Inventory.UnitsType\r\n" +
                    inventorySet.BuildFromClause("", null) +
                    "\r\nWHERE " + sLowStock +
                    "\r\nORDER BY (" + sRatio + "), Inventory.[Name]";

                inventorySet.QuerySql(sql);
                DataTable RecordTable = inventorySet.Tables["Inventory"];

                ArrayList aItems = new ArrayList();

                if (RecordTable != null)
                    {
                    foreach (DataRow ItemRow in RecordTable.Rows)
                        {
                        // Quantities are read as doubles through StringToDouble and turned into
                        // JSON strings by LowStockItem.FormatQty.
                        double fQtyInStock = Globals.StringToDouble(ItemRow["QtyInStock"]);
                        double fQtyWhenToReorder = Globals.StringToDouble(ItemRow["QtyWhenToReorder"]);
                        double fQtyToReorder = Globals.StringToDouble(ItemRow["QtyToReorder"]);

                        LowStockItem Item = new LowStockItem();
                        Item.GUID = ItemRow["GUID"].ToString();
                        Item.Name = ItemRow["Name"].ToString();
                        Item.SKU = ItemRow["SKU"].ToString();
                        Item.UnitsType = ItemRow["UnitsType"].ToString();
                        Item.QtyInStock = LowStockItem.FormatQty(fQtyInStock);
                        Item.QtyWhenToReorder = LowStockItem.FormatQty(fQtyWhenToReorder);
                        Item.QtyToReorder = LowStockItem.FormatQty(fQtyToReorder);
                        // Classify returns the item's level and reports the in-stock percentage
                        // through its out parameter, which is then stored as text.
                        Item.Level = LowStockItem.Classify(fQtyInStock, fQtyWhenToReorder, out int nStockPercent);
                        Item.StockPercent = nStockPercent.ToString();
                        Item.TooltipTitle = LowStockItem.BuildTooltipTitle(Item);

                        aItems.Add(Item);
                        }
                    }

                return Globals.ToJson(aItems);
                }
            catch (Exception)
                {
                // Silently skip the whole list on any DB error or unsupported database version
                return "";
                }
            }

        /// <summary>
        /// Adds the frozen "Milestone Runway" row to a ProjectTasks grid with the same guards and
        /// placement rules as the next-deadline row, keyed on MilestoneRunwayPosition and its own
        /// sentinel GUID.
        /// </summary>
        public void InsertMilestoneRunwayRow(
            RecordsetGridDisplayOptions DisplayOptions)
            {
            if (DisplayOptions == null || DisplayOptions.MilestoneRunwayPosition == 0)
                return;

            DataTable RecordTable = Tables[sDbTable];

            if (RecordTable == null || RecordTable.Rows.Count == 0)
                return;

            if (sDbTable != "ProjectTasks")
                return;

            if (DisplayOptions.IsSpecificRecords() || DisplayOptions.IsCustomWhereFilter())
                return; // User is verifying specific records

            bool bPositionTop = (DisplayOptions.MilestoneRunwayPosition == 1);

            // Once per page
            if (RecordTable.Rows[(bPositionTop) ? 0 : RecordTable.Rows.Count - 1]["GUID"].ToString() == ROW_GUID_MILESTONERUNWAY)
                return;

            DataRow NewRow = RecordTable.NewRow();

            if (bPositionTop)
                RecordTable.Rows.InsertAt(NewRow, 0);

            else
                RecordTable.Rows.Add(NewRow);

            NewRow["Name"] = "Milestone Runway";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = ROW_GUID_MILESTONERUNWAY;

            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();

            NewRow[COL_FROZENROW] = true;
            NewRow[COL_FROZENROWTYPE] = "milestonerunway";
            NewRow[COL_ROWRESIZABLE] = true;
            NewRow[COL_ROWMINHEIGHT] = 120;
            NewRow[COL_ROWMAXHEIGHT] = FROZENROW_MAXHEIGHT_DEFAULT;

            NewRow[COL_MILESTONERUNWAY] = BuildMilestoneRunwayJson(DisplayOptions);
            }

        /// <summary>
        /// Returns a JSON array of zero-duration, open, non-summary tasks that match the grid
        /// filter and whose StartDate falls in the 30 days before today or from today through 90
        /// days ahead, with missed targets first.
        /// </summary>
        public string BuildMilestoneRunwayJson(RecordsetGridDisplayOptions DisplayOptions)
            {
            try
                {
                // Milestone targets missed within the last 30 days first, then those in the next 90 days - the same shape as the Next 48 list, just with milestone targets and no PercentComplete column
                ProjectTaskSet projectTaskSet = new ProjectTaskSet(GlobalVars);

                // BuildWhereClause also pulls in the display-tab where clause
                string sWhere = projectTaskSet.BuildWhereClause(DisplayOptions);

                // Bounds start from local midnight rather than the current time, so the windows
                // cover whole days: missed is [today-30, today) and upcoming is [today, today+91).
                // A target dated earlier today at 08:00 counts as upcoming, not missed.
                DateTime Today = DateTime.Today; // Local midnight
                string sToday = Globals.BuildSQLQueryDateTimeString(GlobalVars, Today, true);
                string sThirtyDaysAgo = Globals.BuildSQLQueryDateTimeString(GlobalVars, Today.AddDays(-30), true);
                string sRunwayAhead = Globals.BuildSQLQueryDateTimeString(GlobalVars, Today.AddDays(91), true); // = Today+90 inclusive

                // Duration = 0 is what selects the targets here, and StartDate serves as the
                // target date.
                string sTargets = "ProjectTasks.Completed = 0 AND (ProjectTasks.Summary IS NULL OR ProjectTasks.Summary = 0) AND ProjectTasks.Duration = 0";

                if (!string.IsNullOrEmpty(sWhere))
                    sTargets = "(" + sWhere + ") AND " + sTargets;

                // Descending order plus TOP keeps the most recently missed targets; Reverse then
                // puts them oldest first.
                ArrayList aMissed = QueryMilestoneRunwayItems(
                    sTargets + " AND ProjectTasks.StartDate >= " + sThirtyDaysAgo + " AND ProjectTasks.StartDate < " + sToday,
                    MAX_MILESTONERUNWAY_MISSED, true);
                aMissed.Reverse(); // Listed latest-slipped-last, so it lines up against the end of the "upcoming" section where they meet at "today"

                ArrayList aUpcoming = QueryMilestoneRunwayItems(
                    sTargets + " AND ProjectTasks.StartDate >= " + sToday + " AND ProjectTasks.StartDate < " + sRunwayAhead,
                    40, false);

                ArrayList aItems = new ArrayList();
                aItems.AddRange(aMissed);
                aItems.AddRange(aUpcoming);

                return Globals.ToJson(aItems);
                }
            catch (Exception)
                {
                // Silently skip the whole list on any DB error or unsupported database version
                return "[]";
                }
            }

        /// <summary>
        /// Mirrors QueryNextDeadlineTasks on StartDate, mapping each row with a DateTime start to a
        /// MilestoneRunwayItem; rows with a DBNull start are dropped.
        /// </summary>
        private ArrayList QueryMilestoneRunwayItems(string sWhere, int nTop, bool bNewestFirst)
            {
            ArrayList aItems = new ArrayList();

            ProjectTaskSet projectTaskSet = new ProjectTaskSet(GlobalVars);

            string sql = "SELECT TOP " + nTop.ToString() +
                " ProjectTasks.GUID, ProjectTasks.[Name], ProjectTasks.StartDate, Projects.[Name] AS ProjectName\r\n" +
                projectTaskSet.BuildFromClause("", null) +
                "\r\nWHERE " + sWhere +
                "\r\nORDER BY ProjectTasks.StartDate" + (bNewestFirst ? " DESC" : "") + ", ProjectTasks.[Name]";

            projectTaskSet.QuerySql(sql);
            DataTable RecordTable = projectTaskSet.Tables["ProjectTasks"];

            if (RecordTable == null)
                return aItems;

            foreach (DataRow TaskRow in RecordTable.Rows)
                {
                if (!(TaskRow["StartDate"] is DateTime))
                    continue;

                // The invariant culture keeps the yyyy-MM-dd digits independent of the server's
                // culture, and the time part is discarded.
                DateTime dtStart = (DateTime)TaskRow["StartDate"];

                MilestoneRunwayItem Item = new MilestoneRunwayItem();
                Item.GUID = TaskRow["GUID"].ToString();
                Item.Name = TaskRow["Name"].ToString();
                Item.ProjectName = TaskRow["ProjectName"].ToString();
                Item.Date = dtStart.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture); // Date only
                Item.TooltipTitle = MilestoneRunwayItem.BuildTooltipTitle(Item);

                aItems.Add(Item);
                }

            return aItems;
            }

        /// <summary>
        /// Adds the frozen "Mini AP aging" row to an Invoices grid. It has one more guard than the
        /// other widget rows: the logged-in user must pass CanViewMiniApAging, checked before the
        /// sentinel test so that no row is added otherwise.
        /// </summary>
        public void InsertMiniApAgingRow(
            RecordsetGridDisplayOptions DisplayOptions)
            {
            if (DisplayOptions == null || DisplayOptions.MiniApAgingPosition == 0)
                return;

            DataTable RecordTable = Tables[sDbTable];

            if (RecordTable == null || RecordTable.Rows.Count == 0)
                return;

            if (sDbTable != "Invoices")
                return;

            if (DisplayOptions.IsSpecificRecords() || DisplayOptions.IsCustomWhereFilter())
                return; // User is verifying specific records

            if (!CanViewMiniApAging())
                return; // Invoices are cost data - only for users who can see costs

            bool bPositionTop = (DisplayOptions.MiniApAgingPosition == 1);

            // Once per page
            if (RecordTable.Rows[(bPositionTop) ? 0 : RecordTable.Rows.Count - 1]["GUID"].ToString() == ROW_GUID_MINIAPAGING)
                return;

            DataRow NewRow = RecordTable.NewRow();

            if (bPositionTop)
                RecordTable.Rows.InsertAt(NewRow, 0);

            else
                RecordTable.Rows.Add(NewRow);

            NewRow["Name"] = "Mini AP aging";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = ROW_GUID_MINIAPAGING;

            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();

            NewRow[COL_FROZENROW] = true;
            NewRow[COL_FROZENROWTYPE] = "miniapaging";
            NewRow[COL_ROWRESIZABLE] = true;
            NewRow[COL_ROWMINHEIGHT] = 120;
            NewRow[COL_ROWMAXHEIGHT] = FROZENROW_MAXHEIGHT_DEFAULT;

            // BuildMiniApAgingJson returns an empty string when any bucket query yields no table
            // or row, or when it throws.
            NewRow[COL_MINIAPAGING] = BuildMiniApAgingJson(DisplayOptions);
            }

        /// <summary>
        /// Creates a fresh UserSet only to ask whether GlobalVars.UserLogin holds UR_COSTS_CLIENT.
        /// Both the row insert and the bucket-ID lookup go through this check.
        /// </summary>
        private bool CanViewMiniApAging()
            {
            UserSet userSet = new UserSet(GlobalVars);
            return userSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_CLIENT);
            }

        /// <summary>
        /// Shared filter for the aging widget and its drill-down: invoices that match the grid
        /// filter, are not marked paid in full, and still have a positive balance. Keeping it in
        /// one place means bucket totals and listed IDs come from the same set of invoices.
        /// </summary>
        private string BuildMiniApAgingBaseWhere(RecordsetGridDisplayOptions DisplayOptions)
            {
            // BuildWhereClause also pulls in the display-tab where clause
            string sWhere = new InvoiceSet(GlobalVars).BuildWhereClause(DisplayOptions);
            string sBase = "Invoices.PaidInFull = 0 AND Invoices.BalanceDue > 0";

            if (!string.IsNullOrEmpty(sWhere))
                sBase = "(" + sWhere + ") AND " + sBase;

            return sBase;
            }

        /// <summary>
        /// Maps a bucket key to a DueDate range relative to Today. current is due on or after
        /// today-30 or has no due date, d31 is [today-60, today-30), d61 is [today-90, today-60),
        /// and d90 is before today-90. An invoice due 45 days ago is in d31, and one due exactly 30
        /// days ago at midnight is still current. "total" returns an empty string, meaning no extra
        /// condition, and any other key returns null, which callers treat as unknown.
        /// </summary>
        private string BuildMiniApAgingBucketWhere(string sKey, DateTime Today)
            {
            string sThirty   = Globals.BuildSQLQueryDateTimeString(GlobalVars, Today.AddDays(-30), true);
            string sSixty    = Globals.BuildSQLQueryDateTimeString(GlobalVars, Today.AddDays(-60), true);
            string sNinety   = Globals.BuildSQLQueryDateTimeString(GlobalVars, Today.AddDays(-90), true);

            switch (sKey)
                {
                case "current":
                    return "(Invoices.DueDate IS NULL OR Invoices.DueDate >= " + sThirty + ")";
                case "d31":
                    return "(Invoices.DueDate < " + sThirty + " AND Invoices.DueDate >= " + sSixty + ")";
                case "d61":
                    return "(Invoices.DueDate < " + sSixty + " AND Invoices.DueDate >= " + sNinety + ")";
                case "d90":
                    return "(Invoices.DueDate < " + sNinety + ")";
                case "total":
                    return "";
                }

            return null;
            }

        /// <summary>
        /// Runs one COUNT and SUM query per bucket, accumulates a grand amount and count, then
        /// emits the four buckets plus a total bucket as JSON. The four ranges do not overlap and
        /// together cover every due date and NULL, so the total matches all open invoices under the
        /// base filter.
        /// </summary>
        public string BuildMiniApAgingJson(RecordsetGridDisplayOptions DisplayOptions)
            {
            try
                {
                string sBase = BuildMiniApAgingBaseWhere(DisplayOptions);
                DateTime Today = DateTime.Today; // Local midnight

                // keys and labels are parallel arrays; index i of each describes the same bucket.
                string[] keys = { "current", "d31", "d61", "d90" };
                string[] labels = { "Current", "31-60", "61-90", "90+" };

                int[] counts = new int[keys.Length];
                double[] amounts = new double[keys.Length];
                double grand = 0;
                int totalCount = 0;

                for (int i = 0; i < keys.Length; i++)
                    {
                    InvoiceSet invoiceSet = new InvoiceSet(GlobalVars);

                    // Open invoices only, counted and summed in the database
                    string sql = "SELECT COUNT(*) AS Cnt, SUM(Invoices.BalanceDue) AS SumDue\r\n" +
                        invoiceSet.BuildFromClause("", null) +
                        "\r\nWHERE " + sBase + " AND " + BuildMiniApAgingBucketWhere(keys[i], Today);

                    invoiceSet.QuerySql(sql);

                    DataTable RecordTable = invoiceSet.Tables["Invoices"];

                    // If any bucket query returns no table or no row, the whole widget is
                    // abandoned with an empty string rather than showing partial data.
                    if (RecordTable == null || RecordTable.Rows.Count == 0)
                        return "";

                    // COUNT comes back through StringToDouble and is truncated to int.
                    counts[i] = (int)Globals.StringToDouble(RecordTable.Rows[0]["Cnt"]);
                    amounts[i] = Globals.StringToDouble(RecordTable.Rows[0]["SumDue"]);

                    grand += amounts[i];
                    totalCount += counts[i];
                    }

                ArrayList aBuckets = new ArrayList();

                // Percent needs the grand total, so buckets are built only after all four queries
                // have run.
                for (int i = 0; i < keys.Length; i++)
                    aBuckets.Add(MakeMiniApAgingBucket(keys[i], labels[i], counts[i], amounts[i], grand));

                // The total bucket passes grand as both amount and divisor, which gives 100
                // percent whenever grand is positive.
                aBuckets.Add(MakeMiniApAgingBucket("total", "Outstanding", totalCount, grand, grand));

                return Globals.ToJson(aBuckets);
                }
            catch (Exception)
                {
                // Silently skip the whole widget on any DB error or unsupported database version
                return "";
                }
            }

        /// <summary>
        /// Formats one bucket for JSON. Count and Amount use the invariant culture, with Amount at
        /// two decimals, while Total uses the current culture's currency format. Percent is the
        /// share of the grand amount as a whole number: 300, 100, 0 and 100 out of 500 give 60, 20,
        /// 0 and 20. Math.Round rounds halves to even, so 12.5 becomes 12, and rounded shares need
        /// not sum to 100; three equal buckets give 33 each. A grand of zero gives 0 instead of
        /// dividing.
        /// </summary>
        private static MiniApAgingBucket MakeMiniApAgingBucket(string sKey, string sLabel, int nCount, double dAmount, double dGrand)
            {
            MiniApAgingBucket Bucket = new MiniApAgingBucket();
            Bucket.Key = sKey;
            Bucket.Label = sLabel;
            Bucket.Count = nCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Bucket.Amount = dAmount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            Bucket.Total = dAmount.ToString("c"); // Current-culture currency
            Bucket.CountText = MiniApAgingBucket.BuildCountText(Bucket.Count);
            Bucket.Percent = (dGrand > 0 ? (int)Math.Round(dAmount / dGrand * 100) : 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
            Bucket.TooltipTitle = MiniApAgingBucket.BuildTooltipTitle(Bucket);
            return Bucket;
            }

        /// <summary>
        /// Returns a comma-separated list of invoice GUIDs in one aging bucket, ordered by due date
        /// then invoice number. It returns null when options are missing, the user lacks the costs
        /// right, the key is unknown, no table comes back, or a query throws. bTruncated is cleared
        /// first so it is false on every early return.
        /// </summary>
        public string BuildMiniApAgingBucketIds(RecordsetGridDisplayOptions DisplayOptions, string sBucketKey, out bool bTruncated)
            {
            bTruncated = false;

            try
                {
                if (DisplayOptions == null || !CanViewMiniApAging())
                    return null;

                string sBucketWhere = BuildMiniApAgingBucketWhere(sBucketKey, DateTime.Today);

                if (sBucketWhere == null)
                    return null; // Unknown bucket key

                InvoiceSet invoiceSet = new InvoiceSet(GlobalVars);

                string sWhere = BuildMiniApAgingBaseWhere(DisplayOptions);

                // The total key yields an empty bucket condition, so only the base filter applies.
                if (sBucketWhere.Length > 0)
                    sWhere = sWhere + " AND " + sBucketWhere;

                // One row beyond the cap is requested. Receiving more than MAX_MINIAPAGING_IDS
                // rows is how truncation is detected without a separate count, and the extra rows
                // are then removed.
                string sql = "SELECT TOP " + (MAX_MINIAPAGING_IDS + 1).ToString() + " Invoices.GUID\r\n" +
                    invoiceSet.BuildFromClause("", null) +
                    "\r\nWHERE " + sWhere +
                    "\r\nORDER BY Invoices.DueDate, Invoices.InvoiceNum";

                invoiceSet.QuerySql(sql);

                DataTable RecordTable = invoiceSet.Tables["Invoices"];

                if (RecordTable == null)
                    return null;

                List<string> GuidList = new List<string>();

                foreach (DataRow Row in RecordTable.Rows)
                    GuidList.Add(Row["GUID"].ToString());

                if (GuidList.Count > MAX_MINIAPAGING_IDS)
                    {
                    bTruncated = true;
                    GuidList.RemoveRange(MAX_MINIAPAGING_IDS, GuidList.Count - MAX_MINIAPAGING_IDS);
                    }

                // An empty bucket yields an empty string, which is distinct from the null used for
                // failures.
                return String.Join(",", GuidList);
                }
            catch (Exception)
                {
                // Silently skip on any DB error or unsupported database version
                return null;
                }
            }

        /// <summary>
        /// Adds a frozen "Scheduled Hours" group row at the top or bottom of any loaded table,
        /// without the display-option or table-name guards of the widget rows. Top and bottom rows
        /// use different sentinel GUIDs, so a table can carry one at each end. The sentinel test
        /// looks only at the row at the requested end.
        /// </summary>
        public void InsertScheduledHoursRow(bool bTop)
            {
            DataTable RecordTable = Tables[sDbTable];

            if (RecordTable == null)
                return;

            if (RecordTable.Rows.Count == 0)
                return;

            // Reading the end row requires at least one row, which the check above ensures.
            string sAtPosition = RecordTable.Rows[(bTop) ? 0 : RecordTable.Rows.Count - 1]["GUID"].ToString();
            bool bAlreadyTop = (sAtPosition == ROW_GUID_SCHEDULED_TOP);
            bool bAlreadyBottom = (sAtPosition == ROW_GUID_SCHEDULED_BOT);

            // Check once only at each locationm if this is the second (or third) time, then this is not it
            if (bTop & bAlreadyTop)
                return;

            if (!bTop & bAlreadyBottom)
                return;

            DataRow NewRow = RecordTable.NewRow();

            if (bTop)
                RecordTable.Rows.InsertAt(NewRow, 0);

            else
                RecordTable.Rows.Add(NewRow);

            NewRow["Name"] = "Scheduled Hours";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = (bTop) ? ROW_GUID_SCHEDULED_TOP : ROW_GUID_SCHEDULED_BOT;

            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();

            // The background is stored as the decimal string of the ARGB value after
            // Globals.SwapRedAndBlue. The row also gets the shared height multiplier and an icon,
            // but no JSON payload.
            NewRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.DarkSeaGreen).ToArgb().ToString();
            NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            NewRow[COL_IMAGENAME] = Images.RECORD_USER_ENABLED;
            NewRow[COL_FROZENROW] = true;
            }

        /// <summary>
        /// Same insertion steps as InsertScheduledHoursRow, with its own pair of top and bottom
        /// sentinels, the label "Exceeds Schedule" and a warning icon.
        /// </summary>
        public void InsertExceedsScheduleRow(bool bTop)
            {
            DataTable RecordTable = Tables[sDbTable];

            if (RecordTable == null)
                return;

            if (RecordTable.Rows.Count == 0)
                return;

            string sAtPosition = RecordTable.Rows[(bTop) ? 0 : RecordTable.Rows.Count - 1]["GUID"].ToString();
            bool bAlreadyTop = (sAtPosition == ROW_GUID_EXSCHEDULE_TOP);
            bool bAlreadyBottom = (sAtPosition == ROW_GUID_EXSCHEDULE_BOT);

            // Check once only at each locationm if this is the second (or third) time, then this is not it
            if (bTop & bAlreadyTop)
                return;

            if (!bTop & bAlreadyBottom)
                return;

            DataRow NewRow = RecordTable.NewRow();

            if (bTop)
                RecordTable.Rows.InsertAt(NewRow, 0);

            else
                RecordTable.Rows.Add(NewRow);

            NewRow["Name"] = "Exceeds Schedule";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = (bTop) ? ROW_GUID_EXSCHEDULE_TOP : ROW_GUID_EXSCHEDULE_BOT;

            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();

            // PaleVioletRed first goes through Globals.Darken with 0.80f, then through
            // SwapRedAndBlue, before being stored as an ARGB string.
            NewRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Globals.Darken(Color.PaleVioletRed, 0.80f)).ToArgb().ToString();
            NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            NewRow[COL_IMAGENAME] = Images.WARNING;
            NewRow[COL_FROZENROW] = true;
            }

        /// <summary>
        /// Same pattern again for "Overtime hours", with its own sentinels, a light gray background
        /// and the overtime icon.
        /// </summary>
        public void InsertOvertimeRow(bool bTop)
            {
            DataTable RecordTable = Tables[sDbTable];

            if (RecordTable == null)
                return;

            if (RecordTable.Rows.Count == 0)
                return;

            string sAtPosition = RecordTable.Rows[(bTop) ? 0 : RecordTable.Rows.Count - 1]["GUID"].ToString();
            bool bAlreadyTop = (sAtPosition == ROW_GUID_OVERTIME_TOP);
            bool bAlreadyBottom = (sAtPosition == ROW_GUID_OVERTIME_BOT);

            // Check once only at each locationm if this is the second (or third) time, then this is not it
            if (bTop & bAlreadyTop)
                return;

            if (!bTop & bAlreadyBottom)
                return;

            DataRow NewRow = RecordTable.NewRow();

            if (bTop)
                RecordTable.Rows.InsertAt(NewRow, 0);

            else
                RecordTable.Rows.Add(NewRow);

            NewRow["Name"] = "Overtime hours";
            NewRow[COL_HIERARCHY] = NewRow["Name"].ToString();
            NewRow["GUID"] = (bTop) ? ROW_GUID_OVERTIME_TOP : ROW_GUID_OVERTIME_BOT;

            NewRow[COL_GROUP] = true;
            NewRow[COL_LEVEL] = 0;
            NewRow[COL_LEVELNAME] = NewRow["Name"].ToString();
            NewRow[COL_LEVELGUID] = NewRow["GUID"].ToString();

            NewRow[COL_ROWBKCOLOR] = Globals.SwapRedAndBlue(Color.LightGray).ToArgb().ToString();
            NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            NewRow[COL_IMAGENAME] = Images.RECORD_OVERTIME_ENABLED;
            NewRow[COL_FROZENROW] = true;
            }
        }
    }
