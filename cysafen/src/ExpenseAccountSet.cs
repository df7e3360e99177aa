/*
 * Manages expense accounts in the Accounts table as a tree, where each row's ParentID points at
 * another account's GUID and ExtendedName holds the colon-joined path of names from the top-level
 * account down. The constructor wires positional OleDb select, insert, update and delete commands
 * into the shared data adapter. SetName and SetParent change the current row, rebuild its
 * ExtendedName and raise a flag. Update saves the row, and when the flag is set it walks the
 * children and saves each of them in turn, so a rename or a move reaches the whole subtree. The
 * rest supplies property-grid values, tree-shaped combo choices, menu commands and a grouped grid
 * hierarchy.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;

namespace cysafen
{
    public class ExpenseAccountSet : BaseDataSet
    {
        /// <summary>
        /// Set by SetName, SetParent and RebuildChildExtendedNames when this row's path text has
        /// changed. Update reads it after saving, then clears it, so one save triggers at most one
        /// pass over the children.
        /// </summary>
        private bool bRebuildChildExtendedNames = false;

        public ExpenseAccountSet(GlobalVars gv)
            : base(gv)
        {
            // Every command below is built from this table name, and BaseDataSet helpers such as
            // GetValue and QueryUniqueName work against it.
            sDbTable = "Accounts";
            sDbNameColumn = "Name";

            bEnsureUniqueName = true;

            sImageName = Images.RECORD_ACCOUNT_ENABLED;
            sDisplayName = "Expense Account";
            sDisplayDesc = "Classification for expenses";

            // Setup the Table Select command
            sDbOrderBy = sDbTable + ".[Name]";
            sAllItems = "All accounts";
            string SelectCmd = "SELECT * FROM " + sDbTable + " ORDER BY Name";
            // The 30-second timeout applies only to this default select. QueryByActType and
            // QueryByParentId swap in new commands that keep the provider's default timeout.
            SelectCommand = new OleDbCommand(SelectCmd, Connection);
            SelectCommand.CommandTimeout = 30;

            // Setup the Table Update Command
            string UpdateCmd = "UPDATE " + sDbTable + " SET "
                    + "Modified = ?, "
                    + "Name = ?, "
                    + "Description = ?, "
                    + "Active = ?, "
                    + "ActType = ?, "
                    + "ParentID = ?, "
                    + "ExtendedName = ?"
                    + " WHERE (GUID = ?)";
            // OleDb binds "?" placeholders by position, not by name, so the parameters must be
            // added in the same order as the SET list, with GUID last for the WHERE. Created is
            // not in the list, so an update never changes the creation time.
            UpdateCommand = new OleDbCommand(UpdateCmd, Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActType", OleDbType.Integer, 4, "ActType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ParentID", OleDbType.VarWChar, 255, "ParentID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ExtendedName", OleDbType.VarWChar, 255, "ExtendedName"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Setup the Table Insert Command
            string sInsertCmd = "INSERT INTO " + sDbTable + 
                    " ([GUID], [Created], [Modified], [Name], [Description], [Active], [ActType], [ParentID], [ExtendedName]) " +
                    "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)";
            // The nine parameters follow the order of the column list in the INSERT text.
            // Reordering either one without the other writes values into the wrong columns.
            InsertCommand = new OleDbCommand(sInsertCmd, Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActType", OleDbType.Integer, 4, "ActType"));
            InsertCommand.Parameters.Add(new OleDbParameter("ParentID", OleDbType.VarWChar, 255, "ParentID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ExtendedName", OleDbType.VarWChar, 255, "ExtendedName"));

            // Setup the Table Delete Command
            string DeleteCmd = "DELETE FROM " + sDbTable + " WHERE ([GUID] = ?)";
            DeleteCommand = new OleDbCommand(DeleteCmd, Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // set the commands in the data adapter for this table
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;

        }
        /// <summary>
        /// Lets BaseDataSet create a fresh instance of this concrete type that shares the same
        /// GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new ExpenseAccountSet(this.GlobalVars);
        }
        /// <summary>
        /// Gives a new row its defaults: an active account with ActType 2, which is
        /// ACCOUNT_TYPE.EXPENSE_ACCOUNT, not a bank. Both values are written as strings.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow["Active"] = "1";
            NewRow["ActType"] = "2";
        }
        /// <summary>
        /// The row is saved first, and only then are the children rebuilt. Each child loads its
        /// parent through GetExpenseAccountSet, so the parent's new name or parent must already be
        /// in place when they read it.
        /// </summary>
        public override void Update()
        {
            // if the parent or name was changed during editing, rebuild the children's extended names
            base.Update();
            if (bRebuildChildExtendedNames == true)
            {
                RebuildChildExtendedNames();
            }
            // restore the setting back to false
            bRebuildChildExtendedNames = false;
        }
        /// <summary>
        /// Replaces this set's select command with one filtered on ActType and refills the table.
        /// Later Fill calls on this instance keep that filter. Returns the number of rows loaded,
        /// or 0 when the table is missing.
        /// </summary>
        public int QueryByActType(int nActType)
        {
            string sWhere = "";

            // The number is placed inside quotes, so the provider compares ActType against a text
            // literal. For example, 1 produces the filter ActType = '1'.
            sWhere += "ActType = '" + nActType.ToString() + "'";

            string SelectCmd = "SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY [Name]";
            SelectCommand = new OleDbCommand(SelectCmd, Connection);
            base.DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nRowsReturned = 0;
            DataTable dt = Tables[sDbTable];
            if (dt != null)
            {
                nRowsReturned = dt.Rows.Count;
            }

            return nRowsReturned;
        }
        /// <summary>
        /// Loads the direct children of one account, sorted by name, and returns how many there
        /// are. Like QueryByActType, it leaves the filtered command in place on this instance.
        /// RebuildChildExtendedNames calls it on a fresh set so the caller's own rows are
        /// untouched.
        /// </summary>
        public int QueryByParentId(string sParentId)
        {
            string sWhere = "";

            sWhere += "ParentID = ?";

            string SelectCmd = "SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY [Name]";
            SelectCommand = new OleDbCommand(SelectCmd, Connection);
            // A null id is sent as an empty string, so the query looks for rows whose ParentID is
            // literally empty.
            SelectCommand.Parameters.AddWithValue("ParentID", sParentId ?? "");
            base.DataAdapter.SelectCommand = SelectCommand;
            Fill();

            DataTable dt = Tables[sDbTable];
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows.Count;
            }
            return 0;
        }
        /// <summary>
        /// Reports whether GetExpenseAccountSet can find an account for the id. An empty or null id
        /// is rejected before any lookup. SetParent uses it to tell a real GUID from a name typed
        /// by the user.
        /// </summary>
        public bool VerifyAccountId(string sAccountId)
        {
            if (string.IsNullOrEmpty(sAccountId))
            {
                return false;
            }

            ExpenseAccountSet TestSet2 = GetExpenseAccountSet(sAccountId, false);
            if (TestSet2 != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the path by walking up through ParentID and prefixing each ancestor's name with a
        /// colon. For example, Travel under Expenses under Company becomes
        /// "Company:Expenses:Travel". The walk stops when the parent id is empty or its lookup
        /// returns null, and the result is only written to the row, not saved.
        /// </summary>
        public void RebuildExtendedName()
        {
            string sName = GetValue("Name");
            string sNewExtendedName = sName;
            string sParentId = GetParentId();
            while (!string.IsNullOrEmpty(sParentId))
            {
                ExpenseAccountSet ParentSet = GetExpenseAccountSet(sParentId, true);
                if (ParentSet == null)
                {
                    break;
                }
                sNewExtendedName = ParentSet.GetName() + ":" + sNewExtendedName;
                sParentId = ParentSet.GetParentId();
            }
            SetValue("ExtendedName", sNewExtendedName);
        }
        /// <summary>
        /// Queries the direct children of this account and, for each one, loads its own set,
        /// rebuilds its ExtendedName and saves it. The child's flag is set before its Update, so
        /// that Update recurses into the grandchildren and the whole subtree is refreshed
        /// depth-first.
        /// </summary>
        public void RebuildChildExtendedNames()
        {
            // if there are no child rows, exit
            ExpenseAccountSet ChildSet = new ExpenseAccountSet(GlobalVars);
            // The children are matched on this row's GUID, so the query runs against the stored
            // ParentID values, not against anything in memory.
            int nChildRows = ChildSet.QueryByParentId(GetGUID());
            if (nChildRows == 0)
            {
                return;
            }

            // rebuild the extended name for each child row
            DataTable dt = ChildSet.Tables[sDbTable];
            if (dt != null && dt.Rows != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string sChildGUID = dr["GUID"].ToString();
                    ExpenseAccountSet UpdateSet = GetExpenseAccountSet(sChildGUID, true);
                    if (UpdateSet != null)
                    {
                        UpdateSet.bRebuildChildExtendedNames = true;
                        UpdateSet.RebuildExtendedName();
                        UpdateSet.Update();
                    }
                }
            }
        }
        /// <summary>
        /// An empty or null name is ignored, which means the name can never be cleared through this
        /// path. The new name changes this row's path and every descendant's, so the children are
        /// only flagged here. The cascade happens on the next Update.
        /// </summary>
        public override void SetName(string sNewName)
        {
            if (string.IsNullOrEmpty(sNewName))
            {
                return;
            }
            SetValue("Name", sNewName);
            RebuildExtendedName();
            bRebuildChildExtendedNames = true;
        }
        /// <summary>
        /// Any object that is not a string becomes null through the "as" cast, and SetName then
        /// ignores it.
        /// </summary>
        public void SetNameAsObject(object obj)
        {
            string sNewName = obj as string;
            SetName(sNewName);
        }
        /// <summary>
        /// First finds a free name through QueryUniqueName on a separate set, then creates and
        /// saves a new row with that name. The name goes in with SetValue rather than SetName, so
        /// ExtendedName is not rebuilt here. Returns the new set, which holds the saved row.
        /// </summary>
        public BaseDataSet CreateNewAccount(string sNewName)
        {
            // assign a unique name if the specified name is not unique
            ExpenseAccountSet UniqueNameSet = new ExpenseAccountSet(GlobalVars);
            sNewName = UniqueNameSet.QueryUniqueName(sNewName);

            ExpenseAccountSet NewSet = new ExpenseAccountSet(GlobalVars);
            NewSet.CreateRecord();
            NewSet.SetValue("Name", sNewName);
            NewSet.Update();

            return NewSet;
        }
        /// <summary>
        /// Falls back to the first admin user when no user id is given, and to "New expense
        /// account" when no name is given. It then creates and saves a row exactly as
        /// CreateNewAccount does, except that no uniqueness query runs.
        /// </summary>
        public override BaseDataSet UIActionCreateNewRecord(string sName, DateTime NewStart, string sUserId)
        {
            if (string.IsNullOrEmpty(sUserId))
            {
                UserSet UserSet = new UserSet(GlobalVars);
                sUserId = UserSet.QueryFirstAdminUserId();
            }
            if (string.IsNullOrEmpty(sName))
            {
                sName = "New expense account";
            }
            ExpenseAccountSet NewSet = new ExpenseAccountSet(GlobalVars);
            NewSet.CreateRecord();
            NewSet.SetValue("Name", sName);
            NewSet.Update();

            return NewSet;
        }
        /// <summary>
        /// Saves immediately. Name is written with SetName, so ExtendedName is rebuilt and the
        /// children are renewed on Update.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sExistingName = GetName();
            // The comparison ignores case, so renaming "Food" to "FOOD" changes nothing and saves
            // nothing. If both the current and the new name are empty, they count as equal here
            // too.
            if (string.Compare(sExistingName, sNewName, true) == 0)
            {
                return;
            }

            // if the passed name is empty, construct one based on the existing
            if (string.IsNullOrEmpty(sNewName))
            {
                // For example, an account named "Fuel" renamed with an empty name becomes "Fuel -
                // copy", which is then made unique.
                sNewName = sExistingName + " - copy";
            }

            // setting a unique name is built in
            ExpenseAccountSet NewSet = new ExpenseAccountSet(GlobalVars);
            sNewName = NewSet.QueryUniqueName(sNewName);

            SetName(sNewName);
            Update();
        }
        /// <summary>
        /// Copies the first loaded row into a new record with a fresh GUID and fresh timestamps,
        /// under a name made unique against the table. Returns the new GUID, or an empty string
        /// when this set has no row or the new record could not be created.
        /// </summary>
        public string Duplicate(string sNewName)
        {
            // create a copy of this set for duplication
            DataTable dt = Tables[sDbTable];
            if (dt == null)
            {
                return "";
            }
            if (dt.Rows.Count == 0)
            {
                return "";
            }

            ExpenseAccountSet QualifyNameSet = new ExpenseAccountSet(GlobalVars);
            // The name is made unique twice. The second pass, in QueryUniqueName, also receives
            // the new record's GUID.
            sNewName = QualifyNameSet.QueryUniqueName(sNewName);

            ExpenseAccountSet NewSet = new ExpenseAccountSet(GlobalVars);
            string NewGUID = NewSet.CreateRecord();
            DataTable NewDataTable = NewSet.Tables[NewSet.sDbTable];
            if (NewDataTable == null || NewDataTable.Rows.Count == 0)
            {
                return "";
            }
            DateTime PreciseNow;
            PreciseNow = new DateTime();
            PreciseNow = DateTime.Now;
            // The timestamps are stored as text built from the current culture's short date and
            // long time formats, and the provider converts that text for the DBTimeStamp column.
            string sPreciseNow = PreciseNow.ToShortDateString() + " " + PreciseNow.ToLongTimeString();
            BaseDataSet UniqueNameFinder = new BaseDataSet(GlobalVars);
            sNewName = UniqueNameFinder.QueryUniqueName(sNewName, NewGUID, sDbTable);

            // Copying ItemArray overwrites every column, including GUID and the timestamps, so
            // those are reassigned after it. ParentID and ActType carry over, so the copy sits
            // beside the source in the tree.
            NewDataTable.Rows[0].ItemArray = dt.Rows[0].ItemArray;
            NewDataTable.Rows[0]["GUID"] = NewGUID;
            NewDataTable.Rows[0]["Created"] = sPreciseNow;
            NewDataTable.Rows[0]["Modified"] = sPreciseNow;
            NewSet.SetValue("Name", sNewName);
            // The copy keeps the source's ParentID, so its path is rebuilt from that parent with
            // the new name.
            NewSet.RebuildExtendedName();
            NewSet.Update();

            return NewSet.GetGUID();
        }

        /// <summary>
        /// Returns the active accounts of one ActType as a tree: each top-level account is followed
        /// by its sub-accounts, indented by level. Only accounts that reach a top-level account
        /// through accounts of the same type appear. sDbColumn is not read.
        /// </summary>
        public StandardValuesCollection GetPropertyComboBoxListChoicesByType(string sDbColumn, bool bAddAllOption, bool bAddNoneOption, int nActType)
        {
            ArrayList Items = new ArrayList();

            // Query the records to get the names to display
            ExpenseAccountSet QuerySet = new ExpenseAccountSet(GlobalVars);
            QuerySet.QueryByActType(nActType);

            // this is the level of the first real Parent levels will be increasing from here
            int nLevel = 0;
            TreeListItem Parent = null;

            string sImageName = Images.RECORD_ACCOUNT_ENABLED;
            if (nActType == (int)ACCOUNT_TYPE.EXPENSE_BANK)
            {
                sImageName = Images.RECORD_BANK_ENABLED;
            }

            // After QueryByActType the table is looked up by sDbTable, the same name in every
            // instance. If it is missing, the caller gets an empty collection with no All or None
            // entry.
            DataTable dt = QuerySet.Tables[sDbTable];
            if (dt == null)
            {
                return new StandardValuesCollection(Items);
            }

            if (bAddAllOption == true)
            {
                TreeListItem tli = new TreeListItem(sAllItems, sAllItems, GetImage(sImageName), 0);
                Items.Insert(0, tli);
            }
            if (bAddNoneOption == true)
            {
                // Both options are inserted at index 0. When both are requested, None ends up
                // first and All second.
                TreeListItem tli = new TreeListItem(sNoItems, sNoItems, GetImage(sImageName), 0);
                Items.Insert(0, tli);
            }

            // The search starts from an empty parent id, so the first level is the accounts with
            // no parent, and the first level is 0.
            QuerySet.AddRecordsByParent(Parent, ref Items, "", nLevel);

            return new StandardValuesCollection(Items);
        }
        /// <summary>
        /// Adds every active row whose ParentID matches sFindParentId, ignoring case, and recurses
        /// straight after each one. Each account is therefore followed by its own sub-accounts.
        /// Rows are visited in the table's name order, so A at level 0, then its child B at level
        /// 1, then C at level 0. An inactive account hides its whole subtree.
        /// </summary>
        public void AddRecordsByParent(TreeListItem Parent, ref ArrayList Items, string sFindParentId, int nLevel)
        {
            DataTable dt = Tables[sDbTable];
            if (dt == null)
            {
                return;
            }

            foreach (DataRow Row in dt.Rows)
            {
                string sName = Row["Name"].ToString();
                string sGUID = Row["GUID"].ToString();
                string sParentId = Row["ParentID"].ToString();
                string sActive = Row["Active"].ToString().ToLower();
                int nActType = Globals.StringToLong(Row["ActType"].ToString());
                // Active may come back as "1" or as a boolean text such as "True", depending on
                // how the provider returns the column, so both forms are accepted.
                if (sActive == "1" || string.Compare(sActive, "true", true) == 0)
                {
                    if (sParentId == null)
                    {
                        sParentId = "";
                    }
                    if (string.Compare(sParentId, sFindParentId, true) == 0)
                    {
                        string sActiveImageName = Images.RECORD_ACCOUNT_ENABLED;
                        if (nActType == (int)ACCOUNT_TYPE.EXPENSE_BANK)
                        {
                            sActiveImageName = Images.RECORD_BANK_ENABLED;
                        }
                        TreeListItem tli = new TreeListItem(sName, sGUID, GetImage(sActiveImageName), nLevel);
                        tli.Parent = Parent;
                        Items.Add(tli);
                        AddRecordsByParent(tli, ref Items, sGUID, nLevel + 1);
                    }
                }
            }
        }
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> MenuItems = new List<MenuCmdItem>();

            if (!HasRecord())
            {
                return MenuItems;
            }

            // create the top item in the menu
            string sRecordsetMenuItem = "Expense Account" + ": " + GetName();

            // The Admin submenu depends on the selected recordset's table, compared without case,
            // not on this record's own table.
            bool bAccountsTableSelected = (SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "accounts");

            // set all the conditional instances
            bool bUserAdmin = (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin);

            // create the main collapsable menu container item
            MenuCmdItem MainContainerMenuCmdItem = new MenuCmdItem(sRecordsetMenuItem, Images.RECORD_ACCOUNT_ENABLED, null, null, null, null);

            MainContainerMenuCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            MainContainerMenuCmdItem.Items.Add(new MenuCmdItem("New expense account", Images.ADD, this, typeof(ExpenseAccountSet)));
            // The prompt is built when the menu is built, prefilled with the current name.
            // PerformMenuItem later reads what the user entered.
            MainContainerMenuCmdItem.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename Account", "Enter a new name to proceed.", GetName())));
            MainContainerMenuCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Account", string.Format("Are you sure you want to delete the expense account?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()))));
			MainContainerMenuCmdItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate Account", "Are you sure you want to duplicate this account?\r\nEnter a new name to proceed.", GetName() + " - Copy")));

            // add the container item to the menu items
            MenuItems.Add(MainContainerMenuCmdItem);

            // Add the Admin menu item
            if (bAccountsTableSelected == true)
            {
                if (bUserAdmin == true)
                {
                    MenuCmdItem AdminContainerMenuCmdItem = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);
                    AdminContainerMenuCmdItem.Items.Add(new MenuCmdItem("Expense types", "", this, "ShowExpenseTypesGridView"));
                    AdminContainerMenuCmdItem.Items.Add(new MenuCmdItem("Expense templates", "", this, "ShowExpenseTemplateGridView"));
                    MenuItems.Add(AdminContainerMenuCmdItem);
                }
            }

            // The base items follow a "-" separator, which is added only when the base class
            // returns at least one item.
            List<MenuCmdItem> SingleRecordMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (SingleRecordMenuCmdItems != null && SingleRecordMenuCmdItems.Count > 0)
            {
                MenuItems.Add(new MenuCmdItem("-", "", null, null, null, null));
                MenuItems.AddRange(SingleRecordMenuCmdItems);
            }

            return MenuItems;
        }
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem>
            {
                new MenuCmdItem("New expense account", Images.ADD, this, typeof(ExpenseAccountSet))
            };
        }
        /// <summary>
        /// sNewRecordId starts as this record's GUID, so Rename and base commands report the
        /// current record. Duplicate replaces it with the copy's GUID, or with an empty string if
        /// copying fails.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;

            sNewRecordId = GetGUID();

            string sAccountName = GetName();
            switch (sMenuText)
            {
                case "Rename":
                    {
                        // Without an entered, non-empty value, the current name is passed on, and
                        // RenameAndUpdate then returns without saving because the names are equal.
                        if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered == true && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        {
                            sAccountName = MenuCmdItem.Prompt.sValue;
                        }
                        RenameAndUpdate(sAccountName);
                        break;
                    }
                case "Duplicate":
                    {
                        // If the prompt is cancelled or left empty, the current name is passed on,
                        // and Duplicate makes it unique, for example "Fuel" becoming a distinct
                        // name.
                        if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered == true && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        {
                            sAccountName = MenuCmdItem.Prompt.sValue;
                        }
                        sNewRecordId = Duplicate(sAccountName);

                        break;
                    }
                default:
                    {
                        base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                        break;
                    }
            }
        }
        /// <summary>
        /// When "Remove filter" is set to "Unfiltered" (compared without case), no filter is
        /// applied at all. Otherwise the only filter is a date range on the Created column, and the
        /// result is an empty string when no range is set.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";

            // Remove any custom filter
            string sRemoveFilterText = DisplayOptions.GetFilterValue("Remove filter");
            if (!string.IsNullOrEmpty(sRemoveFilterText) && string.Compare(sRemoveFilterText, "Unfiltered", true) == 0)
            {
                return "";
            }

            // AND in the custom filters
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), sDbTable + ".Created", ref sWhere);
            return sWhere;
        }
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);
            // The grid sorts on the table-qualified Name column, ascending, matching the default
            // select's ORDER BY.
            Columns.sSortDbColumn = sDbTable + ".[Name]";
            Columns.bSortAscending = true;
            sDbNameColumn = "Name";
            return Columns;
        }
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            // get the base items
            List<GridColumn> Columns = CreateGridColumnsFromPropertyDescriptors();
            // Columns come from the property descriptors, so Name_Property gets the plain header
            // "Name".
            GridColumn Column = FindGridColumnByDbName(Columns, "Name_Property");
            if (Column != null)
            {
                Column.sHeader = "Name";
            }
            GridColumn AssignColumn = FindGridColumnByDbName(Columns, "Assign_Property");
            if (AssignColumn != null)
            {
                // Assign_Property shows the users assigned to the account, not a stored column, so
                // sorting on it is turned off.
                AssignColumn.bCanSortBy = false;
            }

            return Columns;
        }
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> Columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Name_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Description");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "ActType_Property");

            return Columns;
        }
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            // ParentID and ActType are added to every grid query even when they are not shown. The
            // three methods below hide both of them again.
            sSelect += ",\r\n    " + sDbTable + ".ParentID";
            sSelect += ",\r\n    " + sDbTable + ".ActType";
        }
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();
            HiddenColumns.Add(sDbTable + ".ParentID");
            HiddenColumns.Add(sDbTable + ".ActType");
        }
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes GridAttributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop); ;
            GridAttributes.HiddenColumns.Add(sDbTable + ".ParentID");
            GridAttributes.HiddenColumns.Add(sDbTable + ".ActType");
            // Both the table-qualified and the bare column names are hidden, so either form of the
            // column in the result is covered.
            GridAttributes.HiddenColumns.Add("ActType");
            GridAttributes.HiddenColumns.Add("ParentID");
            return GridAttributes;
        }
        /// <summary>
        /// Builds the grouped tree by using the global account set as the source of parent-child
        /// links.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            // get the entire account list - this is the parent list for grouping
            ExpenseAccountSet GlobalAccountSet = GetGlobalExpenseAccountSet(true);
            RebuildRecordHierarchyByParent(GlobalAccountSet, "ParentID");
        }
        /// <summary>
        /// Rebuilds Tables[0] as a tree: a root row named after the table, then the accounts in
        /// parent order, each with a level. Accounts outside the current result appear only when
        /// they are ancestors of one inside it, so matching rows keep their full path. The old
        /// table is replaced by the new one at the end.
        /// </summary>
        public virtual void RebuildRecordHierarchyByParent(BaseDataSet GlobalDataSet, string sDbParentIdColumn)
        {
            if (Tables == null || Tables.Count == 0)
            {
                return;
            }

            // Create New DataTable from specified Global Data Set
            DataTable OldDataTable = Tables[0];
            // Clone copies only the schema, so the new table starts empty and rows are added in
            // display order.
            DataTable NewDataTable = OldDataTable.Clone();

            // initialize the record types to keep
            List<object> RecordIdList = GetUniqueValueListFromTable("GUID", OldDataTable);
            // Adds every ancestor of the loaded accounts. For example, if only Travel matched and
            // its path is Company:Expenses:Travel, Company and Expenses are added so the grouping
            // rows exist.
            GetGlobalExpenseAccountSet(false).AddParentIdsToList(RecordIdList);

            // create the base account record
            DataRow NoAccRow = NewDataTable.NewRow();
            // The root row has no real GUID, and the level-0 accounts sit beneath it.
            NoAccRow[COL_GUID] = "NO_ACCOUNT";
            NoAccRow[COL_NAME] = sDbTable;
            NoAccRow[COL_IMAGENAME] = GetImageName();
            NoAccRow[COL_LEVEL] = 0;
            NoAccRow[COL_DBTABLE] = sDbTable;
            NoAccRow[COL_SUMMARY] = true;
            NoAccRow[COL_GROUP] = true;
            NoAccRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
            NewDataTable.Rows.Add(NoAccRow);

            int nAdded = 0;
            // The count of top-level rows added is not used further.
            AddUserRowsToDataTableByParent(GlobalDataSet, OldDataTable, NewDataTable, sDbParentIdColumn, "", 0, RecordIdList, out nAdded);

            Tables.Clear();
            Tables.Add(NewDataTable);
        }
        /// <summary>
        /// Walks GlobalDataSet for rows whose parent column matches sParentId (ignoring case) and
        /// whose GUID is in RecordIdList. Each one is appended, then its children are added
        /// recursively straight after it, at the next level. nAdded counts only the direct rows
        /// added at this level, not their descendants.
        /// </summary>
        public void AddUserRowsToDataTableByParent(BaseDataSet GlobalDataSet, DataTable OldDataTable, DataTable NewDataTable, string sDbParentIdColumn, string sParentId, int nLevel, List<object> RecordIdList, out int nAdded)
        {
            nAdded = 0;

            // Loop through the entire data set finding only records with the specified parent
            foreach (DataRow Row in GlobalDataSet.Tables[0].Rows)
            {
                string sName = Row["Name"].ToString();
                string sGUID = Row["GUID"].ToString();
                string sRowParentId = Row[sDbParentIdColumn].ToString();

                // include select records only
                if (string.Compare(sRowParentId, sParentId, true) == 0 && StringInObjectList(sGUID, RecordIdList) == true)
                {
                    // A row is skipped, along with its whole subtree, when GetRecordSet returns
                    // null for its GUID.
                    BaseDataSet GroupSourceTable = GetRecordSet(sGUID, sDbTable, false);
                    if (GroupSourceTable != null)
                    {
                        string RecordImageName = GroupSourceTable.GetImageName();

                        DataRow OldRow = null;
                        int nOldRowIndex = FindDataRowIndex(OldDataTable, sGUID);
                        if (nOldRowIndex >= 0)
                        {
                            OldRow = OldDataTable.Rows[nOldRowIndex];
                        }

                        DataRow NewRow = NewDataTable.NewRow();
                        if (OldRow != null)
                        {
                            // An account from the current result keeps all its loaded column
                            // values. An ancestor that was added only for grouping has no old row,
                            // so only the columns set below are filled.
                            NewRow.ItemArray = OldRow.ItemArray;
                        }
                        NewRow[COL_GUID] = sGUID;
                        NewRow[COL_NAME] = sName;
                        NewRow[COL_IMAGENAME] = RecordImageName;
                        NewRow[COL_LEVEL] = nLevel;
                        NewRow[COL_DBTABLE] = sDbTable;
                        NewRow[COL_RECORDSET] = GroupSourceTable;
                        NewDataTable.Rows.Add(NewRow);
                        nAdded++;

                        int nInternalAdded = 0;
                        // This recursive call runs after the row has been added, so its children
                        // follow it directly in the table.
                        AddUserRowsToDataTableByParent(GlobalDataSet, OldDataTable, NewDataTable, sDbParentIdColumn, sGUID, nLevel + 1, RecordIdList, out nInternalAdded);
                        if (nInternalAdded > 0)
                        {
                            NewRow[COL_SUMMARY] = true;
                            NewRow[COL_GROUP] = true;
                            // Top-level groups also get the taller row height that the root row
                            // uses.
                            if (nLevel == 0)
                            {
                                NewRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
                            }
                        }
                        else
                        {
                            if (nLevel == 0)
                            {
                                // A top-level account with no included children is shown at level
                                // 1, the same level as the children of other groups, instead of
                                // looking like a group header.
                                NewRow[COL_LEVEL] = 1;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds the ancestor ids of every id already in the list, skipping any that are already
        /// present. The loop runs over a copy, because adding to a List while enumerating it would
        /// throw. Ancestors added during the loop are not walked again, but GetParentIds has
        /// already returned each one's full chain.
        /// </summary>
        public void AddParentIdsToList(List<object> RecordIdList)
        {
            // make a copy of the original list
            List<object> BaseRecordIdList = new List<object>();
            BaseRecordIdList.AddRange(RecordIdList);
            foreach (object obj in BaseRecordIdList)
            {
                string sUserId = obj as string;
                ArrayList ParentIds = new ArrayList();
                GetParentIds(sUserId, ref ParentIds);
                foreach (string sParentId in ParentIds)
                {
                    if (StringInObjectList(sParentId, RecordIdList) == false)
                    {
                        RecordIdList.Add(sParentId);
                    }
                }
            }
        }
        /// <summary>
        /// Follows ParentID upward from sUserId and inserts each ancestor at the front. For C under
        /// B under A, the list becomes [A, B], ordered from the root down. The loop ends at an
        /// empty parent id, or at an id already in the list, which stops an endless walk if the
        /// links form a loop. That check is case-sensitive.
        /// </summary>
        public void GetParentIds(string sUserId, ref ArrayList ParentIds)
        {
            string sParentId = GetParentId(sUserId);
            while (!string.IsNullOrEmpty(sParentId))
            {
                // Handle the user is its own parent
                if (ParentIds.IndexOf(sParentId) >= 0)
                {
                    break;
                }
                ParentIds.Insert(0, sParentId);
                sParentId = GetParentId(sParentId);
            }
        }
        /// <summary>
        /// Returns the ParentID of the row with the given id through GetValue(id, column), so it
        /// depends on which rows this set holds. AddParentIdsToList calls it on the global account
        /// set for that reason.
        /// </summary>
        public string GetParentId(string sUserId)
        {
            if (string.IsNullOrEmpty(sUserId))
            {
                return "";
            }
            
            return GetValue(sUserId, "ParentID");
        }
        public string GetExtendedName()
        {
            return GetValue("ExtendedName");
        }
        public string GetParentName()
        {
            string sParentId = GetValue("ParentID");
            ExpenseAccountSet ExpenseAccountSet = GetExpenseAccountSet(sParentId, false);
            if (ExpenseAccountSet != null)
            {
                return ExpenseAccountSet.GetName();
            }
            return "";
        }
        /// <summary>
        /// Looks up the parent with the flag set to true, unlike GetParentName. Returns an empty
        /// string when there is no parent or the lookup fails.
        /// </summary>
        public string GetParentExtendedName()
        {
            string sParentId = GetValue("ParentID");
            ExpenseAccountSet ExpenseAccountSet = GetExpenseAccountSet(sParentId, true);
            if (ExpenseAccountSet != null)
            {
                return ExpenseAccountSet.GetExtendedName();
            }
            return "";
        }
        public string GetParentId()
        {
            return GetValue("ParentID");
        }
        /// <summary>
        /// Accepts a TreeListItem, whose Value is the GUID, or a string holding either a GUID or an
        /// account name. Any other type keeps the current ParentID. Choosing the None entry makes
        /// the account top-level. The change is refused if the target is this account, cannot be
        /// resolved or found, or is one of its own descendants.
        /// </summary>
        public void SetParent(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sParentId = GetValue("ParentID");
            if (obj is TreeListItem)
            {
                sParentId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sParentId = (string)obj;
            }

            // sNoItems is the text of the None entry that the Parent combo adds, so selecting None
            // clears the parent.
            if (sParentId == sNoItems)
            {
                sParentId = "";
            }
            if (string.Compare(sParentId, GetGUID(), true) == 0)
            {
                return;
            }

            if (!string.IsNullOrEmpty(sParentId))
            {
                // verify the account id
                ExpenseAccountSet VerifyAccountIDSet = new ExpenseAccountSet(GlobalVars);
                if (VerifyAccountIDSet.VerifyAccountId(sParentId) == false)
                {
                    ExpenseAccountSet FindAccountIDSet = new ExpenseAccountSet(GlobalVars);
                    // If the text is not a valid account id, it is looked up as a name or id. When
                    // that still does not give a valid id, the method returns and the parent stays
                    // as it was.
                    sParentId = FindAccountIDSet.QueryByNameOrId(sParentId);
                    if (FindAccountIDSet.VerifyAccountId(sParentId) == false)
                    {
                        return;
                    }
                }

                // make sure the parent account exists
                ExpenseAccountSet ExpenseAccountSet = GetExpenseAccountSet(sParentId, false);
                if (ExpenseAccountSet == null)
                {
                    return;
                }

                // an account cannot be placed under one of its own sub-accounts
                List<string> AncestorIds = new List<string>();
                // Walks upward from the proposed parent and refuses the change if this account's
                // GUID appears on the way. For example, with A above B, setting A's parent to B
                // walks B and then A, finds A and returns. Ids are stored in lower case so a loop
                // in the stored data still ends the walk.
                string sAncestorId = sParentId;
                while (!string.IsNullOrEmpty(sAncestorId) && !AncestorIds.Contains(sAncestorId.ToLower()))
                {
                    if (string.Compare(sAncestorId, GetGUID(), true) == 0)
                    {
                        return;
                    }
                    AncestorIds.Add(sAncestorId.ToLower());
                    ExpenseAccountSet AncestorSet = GetExpenseAccountSet(sAncestorId, true);
                    if (AncestorSet == null)
                    {
                        break;
                    }
                    sAncestorId = AncestorSet.GetParentId();
                }
            }

            // Reached with an empty id too, which clears the parent. The new path is computed now,
            // and the descendants are updated on the next Update.
            SetValue("ParentID", sParentId);
            RebuildExtendedName();
            bRebuildChildExtendedNames = true;
        }
        public int GetActType()
        {
            return GetValueAsInt("ActType");
        }
        // The stored ActType values (see GetActTypeDbValueTranslation).
        public enum ACCOUNT_TYPE
        {
            /// <summary>
            /// These numbers are the values stored in ActType. InitRowEnd defaults to 2, and
            /// GetImageName treats 0 like 2.
            /// </summary>
            EXPENSE_BANK = 1,
            EXPENSE_ACCOUNT = 2
        }

        /// <summary>
        /// Maps each display label to the value stored in ActType. A new dictionary is built on
        /// every call, with Bank listed before Account.
        /// </summary>
        public Dictionary<string, string> GetActTypeDbValueTranslation()
        {
            Dictionary<string, string> ActTypeDbValueTranslation = new Dictionary<string, string>
            {
                { "Bank", "1" },
                { "Account", "2" },
            };
            return ActTypeDbValueTranslation;
        }
        /// <summary>
        /// Each entry becomes a TreeListItem with the label as its text and the stored value as its
        /// value, which is the form SetActType reads back.
        /// </summary>
        public StandardValuesCollection GetActTypeChoices()
        {
            Dictionary<string, string> dtActTypeDbValueTranslation = GetActTypeDbValueTranslation();
            ArrayList Items = new ArrayList();
            foreach (string sKey in dtActTypeDbValueTranslation.Keys)
            {
                string sValue = dtActTypeDbValueTranslation[sKey];
                Items.Add(new TreeListItem(sKey, sValue));
            }
            return new StandardValuesCollection(Items);
        }
        public string GetActTypeAsString()
        {
            // Matches the stored ActType against the choices to get its label, with "Account"
            // passed as the third argument.
            return GetItemChoiceAsText(GetActTypeChoices(), "ActType", "Account");
        }
        /// <summary>
        /// A TreeListItem supplies its Value, and a plain string is used as it is. Any other object
        /// leaves the current value in place. The text is converted to a number before it is
        /// stored.
        /// </summary>
        public void SetActType(object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sValue = GetValue("ActType");
            if (obj is TreeListItem)
            {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sValue = (string)obj;
            }
            int nActType = Globals.StringToLong(sValue);
            SetValue("ActType", nActType);
        }
        /// <summary>
        /// Bank accounts get the bank image. 0, meaning no type set, and 2 get the account image.
        /// Any other value falls back to sImageName, which the constructor sets to the account
        /// image.
        /// </summary>
        public override string GetImageName()
        {
            int nActType = GetActType();
            switch (nActType)
            {
                case (int)ACCOUNT_TYPE.EXPENSE_BANK: return Images.RECORD_BANK_ENABLED;
                case 0:
                case (int)ACCOUNT_TYPE.EXPENSE_ACCOUNT: return Images.RECORD_ACCOUNT_ENABLED;
                default: return sImageName;
            }
        }
        public override string GetImageNameByActiveStatus(bool bActive)
        {
            return bActive == true ? sImageName : Images.RECORD_ACCOUNT_ENABLED;
        }
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "Name_Property":
                    return GetName();
                case "ActType_Property":
                    return new TreeListItem(GetActTypeAsString(), GetValue("ActType"));
                case "Parent_Property":
                    // The parent is shown by its full path, or "None" when there is no parent. The
                    // item's value is the raw ParentID, so passing the item back to SetParent
                    // keeps the same parent.
                    string sText = GetParentExtendedName();
                    if (string.IsNullOrEmpty(sText))
                    {
                        sText = "None";
                    }
                    return new TreeListItem(sText, GetValue("ParentID"));
                default:
                    return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Name_Property":
                    {
                        // Each editable property goes through a setter that applies its own rules.
                        // Name and Parent also rebuild ExtendedName and flag the children, so the
                        // property grid follows the same path as code edits.
                        SetNameAsObject(obj);
                        break;
                    }
                case "ActType_Property":
                    {
                        SetActType(obj);
                        break;
                    }
                case "Parent_Property":
                    {
                        SetParent(obj);
                        break;
                    }
                default:
                    {
                        base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                        break;
                    }
            }
        }
        public override StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "Parent_Property":
                    // call a custom type query which may skip the current record
                    GlobalVars.GlobalExpenseAccountSet = GetGlobalExpenseAccountSet(true);
                    return GlobalVars.GlobalExpenseAccountSet.GetPropertyComboBoxListChoicesByType("", false, true, GetActType());
                case "ActType_Property":
                    // Lists the Bank and Account choices from the translation dictionary.
                    return GetActTypeChoices();
                default:
                    return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
            }
        }
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

            // Name and Description
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name_Property", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 2),
                new DescriptionAttribute("Name"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));
            // Description and Active are bound directly to their stored columns, while Name, Type
            // and Sub-account go through the _Property handlers above.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 2),
                new DescriptionAttribute("Description"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 2),
                new DescriptionAttribute("Which users can see and use this item"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3)
            }));
            // Active is edited as a boolean shown as yes or no, while InitRowEnd and
            // AddRecordsByParent also work with the "1" form.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Active", "Active", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 2),
                new DescriptionAttribute("Is the account in use"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(4),
                new ColumnValueTypeAttribute(typeof(System.Boolean)),
                new TypeConverterAttribute(typeof(YesNoConverter))
            }));

            // Properties
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Type", "ActType_Property", new Attribute[] {
                new CategorySorterAttribute("Account", 2, 2),
                new DescriptionAttribute("The type of account"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(1)
            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Sub-account of", "Parent_Property", new Attribute[] {
                new CategorySorterAttribute("Account", 2, 2),
                new DescriptionAttribute("Sub-account of another account"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(2)
            }));
            // Read-only because SetName, SetParent and the child rebuild derive its value from the
            // names along the parent chain.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Extended name", "ExtendedName", new Attribute[] {
                new CategorySorterAttribute("Account", 2, 2),
                new DescriptionAttribute("Sub-account of another account"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(3),
                new ReadOnlyAttribute(true)
            }));

            return PropertyDescriptors;
        }
    }
}
