/*
 * Builds the Users record hierarchy and supplies the grid, filter and menu behaviour for user and
 * workgroup records. Users and workgroups share one table linked by ParentUID. Tree building, id
 * ordering, grid sorting and parent lookups all walk that parent-to-child link, starting from the
 * empty parent id. Record creation makes sure a top-level workgroup exists before adding users,
 * and the first user created alongside a fresh top-level group is made an admin. Filter methods
 * append SQL fragments joined by AND to one shared where string. The menu builders assemble nested
 * MenuCmdItem trees whose contents depend on group status, the logged-in user and admin rights.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;

namespace cysafen
{
    public partial class UserSet : BaseDataSet
    {
        /// <summary>
        /// Returns a flat, depth-first list of tree items for the Users table, with each child
        /// directly after its parent, optionally headed by an "All users" item. Rows are grouped by
        /// parent id once here, and the recursive walk in AddUsersByParent starts from the empty
        /// parent id, so only rows reachable from a root are listed. Items start one indent level
        /// below StartParent, or at 0 when there is none. A missing Users table yields an empty
        /// list, without the All users item.
        /// </summary>
        public override List<TreeListItem> BuildArrayListByFolder(TreeListItem StartParent, int nShowActive, bool bAddAllUsers, bool bShowFavorites)
        {
            List<TreeListItem> Items = new List<TreeListItem>();

            int nLevel = 0;
            if (StartParent != null)
                nLevel = StartParent.IndentLevel + 1;

            Items.Clear();

            DataTable dt = Tables["Users"];

            if (dt == null)
                return Items;

            if (bAddAllUsers)
            {
                // The All users item always uses level 0 and gets StartParent as its Parent, but
                // it is not added to StartParent's ChildItems.
                TreeListItem Item = new TreeListItem("All users", "All users", Images.GetImageStatic(Images.RECORD_USER_WORKGROUP), 0);
                Item.Parent = StartParent;
                Items.Add(Item);
            }

            // Pre-group users by ParentUID for O(1) lookup instead of O(N) per call
            var rowsByParentId = new Dictionary<string, List<DataRow>>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in dt.Rows)
            {
                // A DBNull ParentUID converts to an empty string, so root rows collect under the
                // "" key that the walk starts from.
                string sParentId = row["ParentUID"].ToString() ?? "";
                // The case-insensitive comparer lets a GUID match its children's ParentUID even
                // when the two are stored in different letter case.
                if (!rowsByParentId.TryGetValue(sParentId, out var list))
                {
                    list = new List<DataRow>();
                    rowsByParentId[sParentId] = list;
                }
                list.Add(row);
            }

            AddUsersByParent(StartParent, ref Items, "", nLevel, nShowActive, rowsByParentId);

            return Items;
        }

        /// <summary>
        /// Appends the children of sFindParentId to Items in table order, each followed at once by
        /// its own subtree, so the list comes out in pre-order. nShowActive 0 keeps active users
        /// and all workgroups, 2 keeps inactive users and all workgroups, and any other value keeps
        /// everything. A filtered-out row is never recursed into, so its whole subtree is hidden,
        /// even descendants that would pass the filter. A parent id with no entry in the map ends
        /// the recursion.
        /// </summary>
        public void AddUsersByParent(TreeListItem Parent, ref List<TreeListItem> Items, string sFindParentId, int nLevel, int nShowActive, Dictionary<string, List<DataRow>> RowsByParentId)
        {
            if (!RowsByParentId.TryGetValue(sFindParentId ?? "", out var children))
                return;

            foreach (DataRow row in children)
            {
                string sUser = row["User"].ToString();
                string sGuId = row["GUID"].ToString();
                // The Active value is lowercased here, so the test below accepts "1" or "true" in
                // any case; any other text, including the empty string from DBNull, counts as
                // inactive.
                string sActive = row["Active"].ToString().ToLower();
                bool bWorkgroup = Globals.StringToBool(row["WorkGroup"].ToString());

                // active
                bool bActive = ((sActive == "1") || (string.Compare(sActive, "true", true) == 0));

                // show active only
                if (!(bWorkgroup || bActive) && nShowActive == 0)
                    continue;

                // show inactive only
                if (bWorkgroup == false && bActive && nShowActive == 2)
                    continue;

                // if role, show only users with permission to view data for
                if (GlobalVars.PermissionToViewDataUserIds != null && GlobalVars.PermissionToViewDataUserIds.Count > 0)
                {
                    // When a permission list is present and non-empty, only rows whose GUID the
                    // list's IndexOf finds are shown. Workgroups go through this check too, so a
                    // workgroup missing from the list hides everything below it.
                    if (GlobalVars.PermissionToViewDataUserIds.IndexOf(sGuId) < 0)
                        continue;
                }

                // Workgroups always get the group icon; users get the icon
                // GetImageNameByActiveStatus picks from their active flag.
                string sImageName = (bWorkgroup) ? "cysafen.images.enabled.people-man-5-filled-user-group-filled@16px.png" : GetImageNameByActiveStatus(bActive);

                TreeListItem Item = new TreeListItem(sUser, sGuId, GetImage(sImageName), nLevel);
                Item.Parent = Parent;
                Items.Add(Item);
                // The item is linked both ways, with Parent on the child and the child in
                // Parent.ChildItems, while Items keeps the flat order. Root items with a null
                // Parent appear only in Items.
                if (Item.Parent != null)
                    Item.Parent.ChildItems.Add(Item);
                Item.NativeId = sGuId;
                Item.NativeType = sDbTable;

                // The item's own GUID becomes the parent id searched for next, and the level rises
                // by one per step, so recursion depth equals tree depth.
                AddUsersByParent(Item, ref Items, sGuId, nLevel + 1, nShowActive, RowsByParentId);
            }
        }

        /// <summary>
        /// Returns every reachable GUID in the same pre-order as the tree, starting from rows with
        /// an empty ParentUID, with no active or permission filtering. SortGridDataTableRows uses
        /// this order to arrange grid rows.
        /// </summary>
        public ArrayList GetSortedIdsByParent()
        {
            ArrayList Ids = new ArrayList();

            AddUserIdsByParent("", ref Ids);

            return Ids;
        }

        /// <summary>
        /// Unlike AddUsersByParent, this scans the whole Users table on every call, so the cost
        /// grows as rows times reachable nodes. The parent comparison ignores case. Because an id
        /// is appended before its own children are searched, a parent's id always precedes its
        /// descendants'.
        /// </summary>
        public void AddUserIdsByParent(string sFindParentId, ref ArrayList Ids)
        {
            DataTable dt = Tables["Users"];

            if (dt == null)
                return;

            foreach (DataRow row in dt.Rows)
            {
                string sUser = row["User"].ToString();
                string sId = row["GUID"].ToString();
                string sParentId = row["ParentUID"].ToString();

                if (sParentId == null)
                    sParentId = "";

                if (string.Compare(sParentId, sFindParentId, true) == 0 )
                {
                    Ids.Add(sId);
                    AddUserIdsByParent(sId, ref Ids);
                }
            }
        }

        public override void SetName(string sNewName)
        {
            SetValue("User", sNewName);
        }

        /// <summary>
        /// Creates a user named after Login.sUsername, then reloads that user by name in a separate
        /// UserSet and copies its id, stored name, admin and superuser flags, email and week start
        /// into Login. It returns false, leaving Login untouched, when creation yields no GUID or
        /// the name lookup finds nothing. sError is always set to an empty string.
        /// </summary>
        public bool CreateDefaultUser(ref UserLogin Login, out string sError)
        {
            sError = "";

            // Create the user
            UserSet Userset = new UserSet(GlobalVars);
            
            if (String.IsNullOrEmpty(Userset.CreateNewUserWithWorkgroup(Login.sUsername)))
                return false;

            UserSet LoginUserset = new UserSet(GlobalVars);

            string sUser = LoginUserset.QueryByName(Login.sUsername);
            string sUsername = LoginUserset.GetName();
            string sPassword = LoginUserset.GetPassword();

            if (String.IsNullOrEmpty(sUser))
                return false;

            Login.sUserId = sUser;
            Login.sUsername = sUsername;
            Login.bAdmin = LoginUserset.IsAdmin();
            Login.bSuperuser = LoginUserset.IsSuperUser();
            Login.sEmail = LoginUserset.GetEmail();
            Login.WeekStart = LoginUserset.GetWeekStart();

            // A non-empty EmailFrom value replaces the user's email in Login.sEmail.
            if (!String.IsNullOrEmpty(LoginUserset.GetEmailFrom()))
                Login.sEmail = LoginUserset.GetEmailFrom();

            return true;
        }

        /// <summary>
        /// Adds a user under the top-level workgroup, creating that workgroup first when none
        /// exists. Returns the new user's GUID, or an empty string when the user could not be
        /// created. On a new install, the first call therefore produces an active "Company"
        /// workgroup with an admin user beneath it; later calls add ordinary users without Admin
        /// set.
        /// </summary>
        public string CreateNewUserWithWorkgroup(string sNewName)
        {
            bool bJustCreatedNewTopLevelUserWorkgroup = false;

            // Search for existing top level user profile
            UserSet TopLevelGroupset = new UserSet(GlobalVars);

            string sUid = TopLevelGroupset.QueryTopLevelGroup();

            if (String.IsNullOrEmpty(sUid))
            {
                // Set up base tables records for new installs

                sUid = TopLevelGroupset.CreateRecord();
                TopLevelGroupset.SetName("Company");
                TopLevelGroupset.SetValue("Workgroup", "1");
                TopLevelGroupset.SetValue("Active", "1");
                // The workgroup is saved here, before its GUID is passed to CreateNewUser as the
                // new user's ParentUID.
                TopLevelGroupset.Update();

                bJustCreatedNewTopLevelUserWorkgroup = true;
            }

            UserSet UserToCreateset = new UserSet(GlobalVars);

            BaseDataSet NewUserSet = UserToCreateset.CreateNewUser(sNewName, sUid, false);
            
            if (NewUserSet == null)
                return "";

            // Admin is granted only when this call created the top-level workgroup. It needs a
            // second Update because CreateNewUser has already saved the record.
            if (bJustCreatedNewTopLevelUserWorkgroup == true)
            {
                NewUserSet.SetValue("Admin", "1");
                NewUserSet.Update();
            }

            return NewUserSet.GetGUID();
        }

        /// <summary>
        /// Creates and saves a record with the given name and ParentUID, and returns the UserSet
        /// that holds it. An empty parent id falls back to the top-level workgroup; if none exists,
        /// the method returns null and creates nothing. Callers can set more values on the returned
        /// set and call Update again.
        /// </summary>
        public BaseDataSet CreateNewUser(string sNewName, string sParentId, bool bGroup)
        {
            if (String.IsNullOrEmpty(sParentId))
            {
                UserSet UserSet = new UserSet(GlobalVars);
                sParentId = UserSet.QueryTopLevelGroup();
            }

            if (String.IsNullOrEmpty(sParentId))
            {
                return null;
            }

            UserSet Userset = new UserSet(GlobalVars);

            string sNewUid = Userset.CreateRecord();

            Userset.SetName(sNewName);
            Userset.SetValue("ParentUID", sParentId);
            Userset.Update();

            return Userset;
        }

        /// <summary>
        /// Deletes the current record only when it is neither a workgroup with children nor the
        /// logged-in user; in either of those cases it returns without deleting anything. Otherwise
        /// QueryUpdateDbColumn is called for Tasks.UserID and Expenses.UserUID with this user's id
        /// and an empty string, and only then does the base class delete the record.
        /// </summary>
        public override void DeleteRecordAndDependents()
        {
            string sId = GetValue("GUID");
            bool bIsGroup = IsGroup();
            bool bHasChildren = QueryHasChildren(GetGUID());

            if (bIsGroup && bHasChildren)
                return;

            if (GlobalVars.UserLogin != null && sId == GlobalVars.UserLogin.sUserId)
                return;

            BaseDataSet Set1 = new BaseDataSet(GlobalVars);
            Set1.QueryUpdateDbColumn("Tasks", "UserID", sId, "");

            BaseDataSet Set2 = new BaseDataSet(GlobalVars);
            Set2.QueryUpdateDbColumn("Expenses", "UserUID", sId, "");

            base.DeleteRecordAndDependents();
        }

        /// <summary>
        /// The name comparison ignores case, so a rename that only changes letter case, such as
        /// "bob" to "Bob", is skipped and nothing is saved.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            if (String.Compare(GetName(), sNewName, true) == 0)
                return;

            SetValue("User", sNewName);
            Update();
        }

        /// <summary>
        /// Copies the first row of the loaded Users table as a new user and returns the new GUID,
        /// or an empty string when no table or row is loaded. A null or empty name becomes the
        /// current name plus " - copy"; for example "Ann" becomes "Ann - copy". DuplicateUser may
        /// still change it to keep it unique.
        /// </summary>
        public string DuplicateAndUpdate(string sUserId, string sNewName)
        {
            DataTable dt = Tables["Users"];

            if (dt == null)
                return "";

            if (dt.Rows.Count == 0)
                return "";

            string sOldName = GetName();

            if (String.IsNullOrEmpty(sNewName))
                sNewName = sOldName + " - copy";

            DataRow row = dt.Rows[0];

            return DuplicateUser(row, sNewName);
        }

        /// <summary>
        /// Creates a fresh record and copies every column value from Row into it. It then restores
        /// the fields that must differ: the new GUID, Created and Modified set to now, and the
        /// unique name. Returns the new id; when CreateRecord gives an empty id, nothing is copied
        /// or saved.
        /// </summary>
        public string DuplicateUser(DataRow Row, string sNewName)
        {
            string sUID = Row["User"].ToString();
            string sOriginalId = Row["GUID"].ToString();

            // Get current time
            DateTime LocalModified = DateTime.Now;

            // The timestamp joins the current culture's short date and long time formats with a
            // space.
            string sTS = LocalModified.ToShortDateString() + " " + LocalModified.ToLongTimeString();

            // create new user record
            UserSet Set = new UserSet(GlobalVars);

            string sId = Set.CreateRecord();

            if (sId.Length > 0)
            {
                DataTable rSet = Set.Tables["Users"];

                // make adjustments
                BaseDataSet Set1 = new BaseDataSet(GlobalVars);

                // QueryUniqueName receives the new record's id, and its result replaces the
                // requested name on the copy.
                sNewName = Set1.QueryUniqueName(sNewName, sId, sDbTable);

                // Copying ItemArray overwrites every column, including the GUID that CreateRecord
                // just assigned, so the reassignments below must come after it. In the other order
                // the copy would keep the source's GUID and timestamps. Columns such as ParentUID
                // and Active are taken from the source.
                rSet.Rows[0].ItemArray = Row.ItemArray;

                rSet.Rows[0]["GUID"] = sId;
                rSet.Rows[0]["Created"] = sTS;
                rSet.Rows[0]["Modified"] = sTS;

                rSet.Rows[0]["User"] = sNewName;

                // update detail data
                Set.Update();

            }

            return sId;
        }



        /// <summary>
        /// Only ParentUID is set. A source workgroup becomes the parent, so the new record goes
        /// inside it, while a source user passes on its own parent, making the new record a
        /// sibling. If that yields no id, the top-level workgroup is used. A null or non-UserSet
        /// source changes nothing.
        /// </summary>
        public override void CopyValuesFromRecordset(BaseDataSet SrcRecordset)
        {
            if (SrcRecordset == null)
                return;

            if (SrcRecordset is UserSet)
            {
                UserSet UserSet = SrcRecordset as UserSet;

                string sNewName = UserSet.GetName();

                string sParentId = "";

                if (UserSet.IsGroup())
                {
                    sParentId = UserSet.GetGUID();
                }
                else
                {
                    sParentId = UserSet.GetParentId();
                }

                if (String.IsNullOrEmpty(sParentId))
                    sParentId = new UserSet(GlobalVars).QueryTopLevelGroup();

                SetValue("ParentUID", sParentId);
            }
        }

        /// <summary>
        /// The loop runs over a copy because adding to a List&lt;T&gt; while a foreach enumerates
        /// it throws InvalidOperationException. As a result, ids appended during the loop are not
        /// themselves looked up, and ids already present are never added twice.
        /// </summary>
        public void AddParentIdsToList(List<object> UserIdList)
        {
            // To the end of the list, add any and all parent Ids of existing items
            List<object> NewParentIdList = new List<object>();
            NewParentIdList.AddRange(UserIdList); // all items, plus new items added

            foreach (object obj in NewParentIdList)
            {
                string sUserId = obj as string;

                List<string> Ids = new List<string>();

                GetGlobalUserSet().GetParentIds(sUserId, ref Ids);

                foreach (string sParentId in Ids)
                {
                    if (!StringInObjectList(sParentId, UserIdList))
                    {
                        UserIdList.Add(sParentId);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the SQL filter for the Users grid by letting each helper append its fragment to
        /// one string, joined by AND. A "Remove filter" value of "Unfiltered", in any case, returns
        /// an empty clause before any other filter is read. When nothing was produced and the
        /// global user set holds more than 100 records, an active-only clause is forced; with 150
        /// users and no filters, the result is "(Users.Active = 1 OR Workgroup = 1)".
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhereClause = "";

            string Remove = DisplayOptions.GetFilterValue("Remove filter");

            if (!String.IsNullOrEmpty(Remove)) 
            {
                if (String.Compare(Remove, "Unfiltered", true) == 0)
                    return "";
            }
            
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Users.Created", ref sWhereClause);

            AddUserWhereClause(DisplayOptions.GetFilterValue("Users"), "Users.GUID", ref sWhereClause);

            AddRoleWhereClause(DisplayOptions.GetFilterValue("Roles"), "Users.RoleID", ref sWhereClause);

            AddActiveWhereClause(DisplayOptions.GetFilterValue("Active"), "Users.Active", ref sWhereClause);

            AddTimerWhereClause(DisplayOptions.GetFilterValue("Timer"), ref sWhereClause);

            AddCompletionWhereClause(DisplayOptions.GetFilterValue("Completion"), ref sWhereClause);

            AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "Users.[User]", ref sWhereClause);

            bool bEmpty = String.IsNullOrEmpty(sWhereClause);
            int nNumRecords = GetGlobalUserSet().GetNumRecords();

            // With 100 records or fewer, an empty clause stays empty and every user is listed.
            if (bEmpty && nNumRecords > 100)
            {
                AddActiveWhereClause("Active", "Users.Active", ref sWhereClause);
                DisplayOptions.sAutoFilter = "Active users only"; // display value in Filter lists
            }

            return sWhereClause;
        }

        /// <summary>
        /// Appends an active or inactive test on sDbActiveColumn, and workgroup rows pass either
        /// way. An empty filter and "All active and inactive" (checked ignoring case) add nothing.
        /// The switch matches exactly, so any other text, including "active" in lower case, also
        /// adds nothing. " AND" is inserted only when both the existing clause and the new fragment
        /// are non-empty.
        /// </summary>
        public override void AddActiveWhereClause(string sFilter, string sDbActiveColumn, ref string sWhere)
        {
            if (String.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All active and inactive", true) == 0)
                return;

            string sAdd = "";

            switch (sFilter)
            {
                case "Active":
                    {
                        sAdd = "(" + sDbActiveColumn + " = 1 OR Workgroup = 1)"; // workgroup (folder) not used
                    }
                    break;
                case "Inactive":
                    {
                        sAdd = "(" + sDbActiveColumn + " = 0 OR Workgroup = 1)"; // workgroup (folder) not used
                    }
                    break;
            }

            if (sWhere.Length > 0 && sAdd.Length > 0)
                sWhere += " AND\r\n    ";

            sWhere += sAdd;
        }

        /// <summary>
        /// Rebuilds the first table so its rows follow the tree order from GetSortedIdsByParent on
        /// the global user set, matching GUIDs case-insensitively. Rows whose GUID is not in that
        /// order are left out. Tables.Clear removes every table, so the data set ends with this
        /// single one. Rows are added by value through ItemArray because a DataRow cannot belong to
        /// two tables. The nested loops cost ids times rows.
        /// </summary>
        public override void SortGridDataTableRows()
        {
            if (Tables == null)
                return;

            if (Tables.Count == 0)
                return;

            DataTable Dt = Tables[0];

            UserSet UserSet = GetGlobalUserSet(true);

            ArrayList SortedIds = UserSet.GetSortedIdsByParent();

            // Clone copies only the schema, giving an empty table with the same columns.
            DataTable NewDt = Dt.Clone();

            foreach (string sOrderId in SortedIds)
            {
                foreach (DataRow row in Dt.Rows)
                {
                    string sTestId = row["GUID"].ToString();

                    if (String.Compare(sOrderId, sTestId, true) == 0)
                        NewDt.Rows.Add(row.ItemArray);
                }
            }

            Tables.Clear();
            Tables.Add(NewDt);
        }


        /// <summary>
        /// ParentUID and Workgroup are always appended because the tree and sort code read them
        /// from each row. The leading comma assumes sSelect already lists at least one column.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect += ",\r\n    Users.ParentUID, Users.Workgroup";
        }

        /// <summary>
        /// Filters users by whether any Tasks row carries their GUID in UserId. "0% complete" and
        /// "No actual work" select users without tasks; "Has actual work" selects those with at
        /// least one. The "All status" check here is case-sensitive, and unknown values add
        /// nothing. The fragment gets one more pair of parentheses when appended.
        /// </summary>
        public override void AddCompletionWhereClause(string sFilter, ref string sWhere)
        {
            if (string.IsNullOrEmpty(sFilter) || String.Compare(sFilter, "All status") == 0)
                return;

            string sTest = "";

            switch (sFilter)
            {
                // "0% complete" is treated the same as "No actual work": users without any task.
                case "0% complete":
                case "No actual work":
                    {
                        sTest = "(Users.GUID NOT IN (SELECT DISTINCT Users.GUID FROM Users JOIN Tasks ON Users.GUID = Tasks.UserId))";
                    }
                    break;
                case "Has actual work":
                    {
                        sTest = "(Users.GUID IN (SELECT DISTINCT Users.GUID FROM Users JOIN Tasks ON Users.GUID = Tasks.UserId))";
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(sWhere) && !string.IsNullOrEmpty(sTest))
                sWhere += " AND\r\n    ";

            if (!string.IsNullOrEmpty(sTest))
                sWhere += "(" + sTest + ")";
        }


        /// <summary>
        /// The Roles join lets Role_Property map to Roles.[Name]. As an outer join, it still
        /// returns users without a role.
        /// </summary>
        public override List<string> GetJoinsList()
        {
            return new List<string>() { "LEFT OUTER JOIN Roles ON (Users.RoleID = Roles.GUID)" };
        }

        /// <summary>
        /// Builds Gantt bars for this user's project tasks. Rows come sorted by start date, then
        /// name. Each task is loaded again by GUID to build its GanttObject, and AddToUnusedLane
        /// receives the list and the bar together. Any empty query result returns an empty list.
        /// </summary>
        public ArrayList BuildGanttValuesTaskList()
        {
            // Get all the tasks that fall within 30 days before the current date and 150 days past the current date

            if (IsTopLevelGroup())
                return new ArrayList();

            DateTime Now = DateTime.Now;
            Now = Now.Date; // removes time
            DateTime StartDate = Now.AddDays(-30);
            // Both bounds use only the date part, so for a run on day D the window is D-30 at
            // midnight through D+150 at midnight.
            Now = DateTime.Now;
            Now = Now.Date;
            DateTime EndDate = Now.AddDays(150);

            // Query by user ID (top level groups return no records)

            ProjectTaskSet Set = new ProjectTaskSet(GlobalVars);

            int nNum = Set.QueryByValues(GetGUID(), "", "", StartDate, EndDate, true, false, "ProjectTasks.StartDate, ProjectTasks.Name", true);

            if (nNum == 0)
                return new ArrayList();

            if (Set.Tables == null || Set.Tables.Count == 0)
                return new ArrayList();

            DataTable Dt = Set.Tables[0];

            if (Dt == null || Dt.Rows.Count == 0)
                return new ArrayList();

            ArrayList Tasks = new ArrayList();

            foreach (DataRow row in Dt.Rows)
            {
                string sTaskId = row["GUID"].ToString();

                // A task that GetProjectTaskSet returns as null is skipped.
                ProjectTaskSet TaskSet = GetProjectTaskSet(sTaskId);

                if (TaskSet != null)
                {
                    GanttObject Gantt = TaskSet.GetGanttObject(TaskSet.GetObjectColor());

                    Gantt.ShowLinkLines = "false"; // removes lines

                    GanttObject.AddToUnusedLane(Tasks, Gantt);
                }
            }

            return Tasks;
        }

        /// <summary>
        /// Serialises the same list with Globals.ToJson, so every call runs the full task query
        /// again.
        /// </summary>
        public string BuildGanttValuesJsonString()
        {
            return Globals.ToJson(BuildGanttValuesTaskList());
        }

        /// <summary>
        /// Returns the number of lanes needed, never less than 1. Lane values are 0-based text, so
        /// each is converted and raised by one before the maximum is taken; lanes "0" and "2" give
        /// 3. The task list is rebuilt here, repeating the queries of BuildGanttValuesTaskList.
        /// </summary>
        public int GetGanttLanes()
        {
            ArrayList GanttValues = BuildGanttValuesTaskList();

            if (GanttValues == null || GanttValues.Count == 0)
                return 1;

            int nMaxLane = 1;

            foreach (GanttObject Obj in GanttValues)
            {
                // Convert to 1-based

                int nTest = Globals.StringToLong(Obj.Lane);
                nTest++;

                if (nTest > nMaxLane)
                    nMaxLane = nTest;
            }

            return nMaxLane;
        }

        /// <summary>
        /// Sorts the user grid by name ascending and, when records are grouped, groups by name too.
        /// It also sets the sDbNameColumn field to "Name".
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);

            Columns.sSortDbColumn = "Users.[User]";
            Columns.bSortAscending = true;

            if (Options.bGroupRecords)
            {
                Columns.DisplayDbGroups.Add("Users.[User]");
            }

            sDbNameColumn = "Name";

            return Columns;
        }

        /// <summary>
        /// Builds the column list from the logged-in user's own record, or from an empty UserSet
        /// when no one is logged in or the record is not found. Several computed columns are made
        /// unsortable, Gantt and attachments-preview columns are added, and the salary and client
        /// rate columns are removed unless the login has the matching right.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            UserSet Set = null;

            if (GlobalVars.UserLogin != null)
                Set = GetUserSet(GlobalVars.UserLogin.sUserId);

            if (Set == null)
                Set = new UserSet(GlobalVars);

            List<GridColumn> Columns = Set.CreateGridColumnsFromPropertyDescriptors();


            UserSet UserSet = new UserSet(GlobalVars);

            bool bSeeSalary = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UR_COSTS_SALARY);
            bool bSeeClientRates = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UR_COSTS_CLIENT);


            GridColumn Col;

            Col = FindGridColumnByDbName(Columns, "User_Property");
            if (Col != null)
            {
                Col.sHeader = "Name";
                Col.bCanSortBy = false;
            }

            Col = AddGridColumn(ref Columns, "Gantt_Property", "Gantt", "");
            if (Col != null)
            {
                Col.bCanSortBy = false;
            }

            Col = FindGridColumnByDbName(Columns, "TimerRunning_Property");
            if (Col != null)
                Col.bCanSortBy = false;

            Col = FindGridColumnByDbName(Columns, "TimerRunnings_Property");
            if (Col != null)
                Col.bCanSortBy = false;

            Col = FindGridColumnByDbName(Columns, "Users.Attachments");
            if (Col != null)
            {
                // Attachments sort by their first 25 characters, written with LEFT for MS Access
                // and SUBSTRING otherwise.
                Col.sDbSqlOrderBy = GlobalVars.bMsAccess ? "LEFT(Users.Attachments, 25)" : "SUBSTRING(Users.Attachments, 1, 25)";
            }

            Col = AddGridColumn(ref Columns, "AttachmentsPreview_Property", "Attachments preview", "");
            Col.ColmType = GridColumn.ColumnType.Image;

            Col = FindGridColumnByDbName(Columns, "License_Property");
            if (Col != null)
                Col.bCanSortBy = false;

            Col = FindGridColumnByDbName(Columns, "TotalLic_Property");
            if (Col != null)
                Col.bCanSortBy = false;

            Col = FindGridColumnByDbName(Columns, "Assign_Property");
            if (Col != null)
                Col.bCanSortBy = false;



            if (bSeeSalary == false)
            {
                RemoveGridColumnByDbName(Columns, "SalaryRate_Property");
            }
            if (bSeeClientRates == false)
            {
                RemoveGridColumnByDbName(Columns, "ClientRate_Property");
            }

            return Columns;
        }

        /// <summary>
        /// Adds the name, email and active columns to whatever the base class selects by default.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> SelectedGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, SelectedGridColumns, "User_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, SelectedGridColumns, "Users.Email");
            FindAndAddGridColumnByDbColumn(AllGridColumns, SelectedGridColumns, "Active_Property");

            return SelectedGridColumns;
        }

        /// <summary>
        /// Maps grid property names to SQL columns. Some properties share a column: Authenticate
        /// and AD both read Users.AuthType, Password and Confirm both read Users.Password, and
        /// Attachments and its preview both read Users.Attachments. Role_Property points at the
        /// Roles table, so it depends on the join from GetJoinsList. Unlisted names go to the base
        /// class.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {

                case "Active_Property":
                    return "Users.Active";
                case "Admin_Property":
                    return "Users.Admin";
                case "Login_Property":
                    return "Users.Login";
                case "Color_Property":
                    return "Users.Color";
                case "Folder_Property":
                    return "Users.Folder";
                case "Workgroup_Property":
                    return "Users.Workgroup";
                case "Authenticate_Property":
                    return "Users.AuthType";
                case "AD_Property":
                    return "Users.AuthType";                
                case "Password_Property":
                    return "Users.Password";
                case "Confirm_Property":
                    return "Users.Password";
                case "Rights_Property":
                    return "Users.Rights";
                case "EmailNotification_Property":
                    return "Users.Emails";
                case "WeekStart_Property":
                    return "Users.WeekStart";
                case "TimeZone_Property":
                    return "Users.TimeZone";                
                case "Rounding_Property":
                    return "Users.RoundingID";                
                case "Overtime_Property":
                    return "Users.OvertimeID";                
                case "Manager_Property":
                    return "Users.ManagerID";
                case "Role_Property":
                    return "Roles.[Name]";
                case "Attachments_Property":
                    return "Users.Attachments";
                case "AttachmentsPreview_Property":
                    return "Users.Attachments";
                case "SalaryRate_Property":
                    return "Users.HourlyRate";
                case "ClientRate_Property":
                    return "Users.BillingRate";
                case "MileageRate_Property":
                    return "Users.MileageRate";
                case "QBInclude_Property":
                    return "Users.QBInclude";
                case "ResourceType_Property":
                    return "Users.ResourceType";
                case "StopTimers_Property":
                    return "Users.KillTimer";
                case "StopTimers2_Property":
                    return "Users.KillTimer2";
                case "StopTimers3_Property":
                    return "Users.KillTimer3";
                case "StopTimers4_Property":
                    return "Users.KillTimer4";
                case "RsrtTimers_Property":
                    return "Users.RsrtTimer";
                case "RsrtTimers2_Property":
                    return "Users.RsrtTimer2";
                case "RsrtTimers3_Property":
                    return "Users.RsrtTimer3";
                case "RsrtTimers4_Property":
                    return "Users.RsrtTimer4";
                default:
                    return base.GetDbColumnFromProperty(sProperty);
            }
        }

        /// <summary>
        /// Runs the script with the given id against this user and returns its text output. An
        /// empty id or a script that cannot be loaded gives an empty string, and a script not
        /// available to the login gives a fixed message. Any exception is returned as its message
        /// rather than thrown, so the caller always receives a string.
        /// </summary>
        public override string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
        {
            try
            {
                if (String.IsNullOrEmpty(sScriptId))
                {
                    return "";
                }

                ScriptSet set = GetScriptSet(sScriptId);

                if (set == null)
                    return "";

                if (set.CheckAvailableToLoggedInUser() == false)
                    return "Unavailable to this user";

                set.Options = DisplayOptions;

                // The script learns which user it runs for through sScriptTempUserId, set to this
                // record's GUID before Run.
                set.sScriptTempUserId = GetValue("GUID");

                return set.Run(this);
            }
            catch (Exception ex1)
            {
                return ex1.Message;
            }
        }


        /// <summary>
        /// Accepts every import row and leaves sError empty.
        /// </summary>
        public override bool CanImportDataRow(string[] ImportColumnNames, string[] RowValues, out string sError)
        {
            sError = "";

            return true;
        }

        /// <summary>
        /// Exceptions from the base setter are caught and not rethrown, so callers see no failure.
        /// </summary>
        public override void SetValueByPropertyName(string sProperty, string sValue)
        {
            try { base.SetValueByPropertyName(sProperty, sValue); }

            catch (Exception ex1)
            {
                var p = ex1.Message;
            }
        }
        
        /// <summary>
        /// Builds the context menu for the current user or workgroup. It contains a top item with
        /// properties, rename, delete, duplicate and new-record commands; then, for users, the
        /// parent workgroup's menu; then an admin submenu; and finally the base class items after a
        /// separator. Returns an empty list when no record is loaded.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> List = new List<MenuCmdItem>();

            if (!HasRecord())
                return List;

            UserSet Set = new UserSet(GlobalVars);

            bool RecordSet_is_Users = (SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "users");

            bool IsAdmin = (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin == true);

            string sSelectedId = "";

            // Group status and the child check start from this record, then are replaced by the
            // selected record's values when SelectedRecordset is a UserSet.
            bool bSelectedIsGroup = IsGroup();

            // True when this record is the logged-in user; this turns the delete command into a
            // message that refuses the delete.
            bool bSelectedIsUser = (GlobalVars.UserLogin != null && GlobalVars.UserLogin.sUserId == GetGUID()) ? true : false;
     
            bool bHasChildren = Set.QueryHasChildren(GetGUID());

            string sDisplayName = "User";

            UserSet ParentSet = null;

            UserSet UserSet = SelectedRecordset as UserSet;

            if (UserSet != null)
            {
                sSelectedId = UserSet.GetGUID();
                bSelectedIsGroup = UserSet.IsGroup();

                if (bSelectedIsGroup)
                {
                    bHasChildren = Set.QueryHasChildren(sSelectedId);
                }

                // The parent workgroup is looked up only for a UserSet selection. Its menu is
                // appended later, and only for non-group records.
                ParentSet = GetUserSet(GetValue("ParentUID"));
            }

            // With the PMO feature, the new-record command reads "New resource" instead of "New
            // user".
            string sNewUserName = (HasFeature(Globals.UF_PMO)) ? "New resource" : "New user";

            if (bSelectedIsGroup)
                sDisplayName = "Workgroup";

            sDisplayName += ": " + GetName();

            MenuCmdItem TopItem = new MenuCmdItem(
                sDisplayName,
                Images.RECORD_USER_ENABLED, 
                SelectedRecordset,
                this,
                null);


            TopItem.Items.Add(new MenuCmdItem("Properties",
                Images.PROPERTIES_ENABLED,
                SelectedRecordset,
                this,
                null));

            TopItem.Items.Add(new MenuCmdItem("Rename",
                null,
                SelectedRecordset,
                this,
                Prompt.PromptForValue("Rename User", "Enter a new name to proceed.", GetName())));

            // Delete takes three forms. For a user, it is a refusal when the user is logged in and
            // a double-verified confirmation otherwise. For a workgroup with children, it is a
            // message asking to remove its users first. For an empty workgroup, it is a
            // double-verified confirmation. These mirror the checks in DeleteRecordAndDependents.
            if (bSelectedIsGroup == false)
            {
                Prompt DeleteConfirmPrompt = null;

                if (bSelectedIsUser == true)
                {
                    DeleteConfirmPrompt = Prompt.SimpleCancelMessage("Delete User",
                    "You cannot delete the user you're logged in as.");
                }
                else
                {
                    DeleteConfirmPrompt = Prompt.YesNoWithDoubleVerification("Delete User",
                    "Are you sure you want to delete the user?\r\n" +
                    String.Format("    {0}\r\n\r\n", GetName()) +
                    "This cannot be undone.\r\n\r\n" +
                    "Do you wish to proceed?",
                    Prompt.sDoubleVerifyYES);
                }

                TopItem.Items.Add(new MenuCmdItem("Delete",
                    Images.DELETE,
                    SelectedRecordset,
                    this,
                    DeleteConfirmPrompt));
            }
            else if (bHasChildren == true)
            {
                TopItem.Items.Add(new MenuCmdItem("Delete",
                    Images.DELETE,
                    SelectedRecordset,
                    this,
                    Prompt.SimpleCancelMessage("Delete Workgroup",
                    "You must delete all the users under this group first!\r\n" +
                    String.Format("    {0}\r\n\r\n", GetName()) +
                    "After deleting all the users, then you can proceed.")));
            }
            else
            {
                TopItem.Items.Add(new MenuCmdItem("Delete",
                    Images.DELETE,
                    SelectedRecordset,
                    this,
                    Prompt.YesNoWithDoubleVerification("Delete Workgroup",
                    "Are you sure you want to delete the workgroup?\r\n" +
                    String.Format("    {0}\r\n\r\n", GetName()) +
                    "This cannot be undone.\r\n\r\n" +
                    "Do you wish to proceed?",
                    Prompt.sDoubleVerifyYES)));
            }

            TopItem.Items.Add(new MenuCmdItem("Duplicate",
                null,
                SelectedRecordset,
                this,
                Prompt.PromptForValue("Duplicate User", "Are you sure you want to duplicate this user?\r\nEnter a new name to proceed.", GetName() + " - Copy")));

            TopItem.Items.Add(new MenuCmdItem("-"));

         
            TopItem.Items.Add(new MenuCmdItem(sNewUserName,
                Images.RECORD_USER_ENABLED,
                this,
                typeof(UserSet)));

            TopItem.Items.Add(new MenuCmdItem("New workgroup",
                Images.RECORD_USER_WORKGROUP,
                this,
                this,
                Prompt.PromptForValue("New Workgroup", "Enter a name to proceed.", "New Workgroup")));

            List.Add(TopItem);


            if (ParentSet != null && bSelectedIsGroup == false)
            {
                // The parent's menu is built with a null selection, so inside that call ParentSet
                // stays null and the recursion stops after one level.
                List<MenuCmdItem> ParentList = ParentSet.GetSingleRecordMenuCmdItems(null, AppContext);
                List.AddRange(ParentList);
            }

            // TopItem is already in List, so items added to it here still appear in the returned
            // menu. The stop-timers entries are added only for admins.
            if (IsAdmin == true)
            {
                TopItem.Items.Add(new MenuCmdItem("-"));
                AddStopRunningTimersMenu(TopItem, GetGUID());
            }

            TopItem.Items.Add(new MenuCmdItem("-"));

            AddNewTimeLogWindowLast30Days(TopItem);

            // The admin submenu is built only when the selection's table name, lowercased, is
            // "users", and it is added only for admins.
            if (RecordSet_is_Users == true)
            {
                MenuCmdItem AdminItem = new MenuCmdItem("Admin",
                    Images.RECORD_USER_ENABLED,
                    SelectedRecordset,
                    this,
                    null);

                AdminItem.Items.Add(new MenuCmdItem("Billing rates",
                    Images.RECORD_BILLINGUSER_ENABLED,
                    this,
                    "ShowBillingRatesGridView"));

                AdminItem.Items.Add(new MenuCmdItem("Approve time and expenses",
                    Images.TIMESHEET,
                    this,
                    "ShowApproveTimesheetsGridView"));

                AdminItem.Items.Add(new MenuCmdItem("Overtime rules",
                    Images.TIMESHEET,
                    this,
                    "ShowOvertimeGridView"));

                AdminItem.Items.Add(new MenuCmdItem("Rounding rules",
                    Images.RECORD_TIMELOG_ENABLED,
                    this,
                    "ShowRoundingGridView"));

                AdminItem.Items.Add(new MenuCmdItem("Employee schedules",
                    Images.RECORD_USER_ENABLED,
                    this,
                    "ShowEmployeeSchedulesGridView"));

                AdminItem.Items.Add(new MenuCmdItem("Employee roles",
                    Images.RECORD_USER_ENABLED,
                    this,
                    "ShowRoleGridView"));

                AdminItem.Items.Add(new MenuCmdItem("Time Off Policies",
                    Images.RECORD_TIMEOFFPOLICY_ENABLED,
                    this,
                    "ShowTimeOffPoliciesGridView"));

                AdminItem.Items.Add(new MenuCmdItem("Custom fields",
                    Images.GRID,
                    this,
                    "ShowCustomColumnsGridView"));

                AdminItem.Items.Add(new MenuCmdItem("Stop Timers At Scheduled Settings",
                    Images.TIMER_STOP_ENABLED,
                    this,
                    this));
                if (IsAdmin) 
                {
                    List.Add(AdminItem);
                }
            }

            // The separator and base class items are added only when the base returns any items.
            List<MenuCmdItem> parentUsersItemsList = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);

            if (parentUsersItemsList != null && parentUsersItemsList.Count > 0)
            {
                List.Add(new MenuCmdItem("-"));
                List.AddRange(parentUsersItemsList);
            }

            return List;
        }

        /// <summary>
        /// Builds the menu shown when no record is selected: new user, new workgroup created
        /// through the global user set, and an Admin submenu with billing, rounding, overtime and
        /// custom field views. Here the Admin submenu is added in every case, whereas the
        /// single-record menu adds it only for admins.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> List = new List<MenuCmdItem>()
            {
                new MenuCmdItem("New user",
                Images.RECORD_USER_ENABLED,
                this,
                typeof(UserSet)),

                new MenuCmdItem("New workgroup",
                Images.RECORD_USER_WORKGROUP,
                GetGlobalUserSet(),
                GetGlobalUserSet(),
                Prompt.PromptForValue("New Workgroup", "Enter a name to proceed.", "New Workgroup"))
            };

            MenuCmdItem AdminItem = new MenuCmdItem("Admin",
                Images.RECORD_USER_ENABLED,
                this,
                this);

            AdminItem.Items.Add(new MenuCmdItem("Billing rates",
                Images.RECORD_BILLINGUSER_ENABLED,
                this,
                "ShowBillingRatesGridView"));

            AdminItem.Items.Add(new MenuCmdItem("Rounding rules",
                Images.RECORD_TIMELOG_ENABLED,
                this,
                "ShowRoundingGridView"));
            
            AdminItem.Items.Add(new MenuCmdItem("Overtime rules",
                Images.TIMESHEET,
                this,
                "ShowOvertimeGridView"));
            
            AdminItem.Items.Add(new MenuCmdItem("Custom fields",
                Images.GRID,
                this,
                "ShowCustomColumnsGridView"));
            
            List.Add(AdminItem);

            return List;
        }
    }
}
