/*
 * Stores saved dock layouts and single-tab saves as rows of one DockLayouts table, and exposes
 * them through the BaseDataSet grid, property and context-menu machinery. The constructor wires
 * positional OleDb select, insert, update and delete commands. Typed getters and setters wrap the
 * inherited GetValue and SetValue calls. Menu actions pass from GetSingleRecordMenuCmdItems
 * through CanPerformMenuItem (creator, admin or unassigned check) to PerformMenuItem (Duplicate,
 * Rename). InsertSummaryRows regroups loaded rows under "Layouts" and "Tabs" header rows before
 * display. Property descriptors map UI keys such as "Active_Property" to the
 * Get/SetPropertyObjectValue switches, so those keys must stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;

namespace cysafen
{
    /// <summary>
    /// Each instance holds its own DataTable of DockLayouts rows. Helpers such as RenameAndUpdate
    /// and Duplicate create extra instances rather than reusing the loaded rows.
    /// </summary>
    public class DockLayoutsSet : BaseDataSet
    {
        /// <summary>
        /// These names double as DataRow column names and OleDb parameter source columns, so they
        /// must match the DockLayouts column names.
        /// </summary>
        public const string COL_CREATED = "Created";
        public const string COL_MODIFIED = "Modified";
        public const string COL_USERID = "UserID";
        public const string COL_DESCRIPTION = "Description";
        public const string COL_ACTIVE = "Active"; // 1=show saved, 0=hide
        public const string COL_FOLDER = "Folder";
        public const string COL_LAYOUTJSONSTRING = "LayoutJsonString";

        // Layout vs single-tab save rows are the same saved-config table; this
        // discriminator splits Layouts from Tabs into their own groups.
        public const string COL_LAYOUTTYPE = "LayoutType";
        /// <summary>
        /// Only these two values get a group in InsertSummaryRows; IsSingleTabSave treats anything
        /// other than LAYOUTTYPE_TAB as a full layout.
        /// </summary>
        public const int LAYOUTTYPE_LAYOUT = 0;
        public const int LAYOUTTYPE_TAB = 1;

        public DockLayoutsSet(GlobalVars gv) : base(gv)
        {
            sDbTable = "DockLayouts";
            sDbNameColumn = "Name";
            sDisplayName = "Named Layout";
            sImageName = Images.COMPUTER;

            // Rows load sorted by Name; InitializeGridColumns also sorts grid output by Name
            // ascending.
            SelectCommand = new OleDbCommand("SELECT * FROM DockLayouts ORDER BY [Name]", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // OleDb binds "?" placeholders by position, not by name, so the parameters below must
            // be added in exactly the SET order, with GUID last to feed the WHERE clause.
            UpdateCommand = new OleDbCommand("UPDATE DockLayouts SET Created = ?, Modified = ?, Name = ?, Description = ?, LayoutType = ?, UserID = ?, Active = ?, Folder = ?, LayoutJsonString = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_DESCRIPTION, OleDbType.VarWChar, 1073741823, COL_DESCRIPTION));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_LAYOUTTYPE, OleDbType.Integer, 4, COL_LAYOUTTYPE));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_ACTIVE, OleDbType.Integer, 4, COL_ACTIVE));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_FOLDER, OleDbType.VarWChar, 255, COL_FOLDER));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_LAYOUTJSONSTRING, OleDbType.VarWChar, 1073741823, COL_LAYOUTJSONSTRING));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // GUID comes first here, unlike in UpdateCommand, because the parameter order must
            // follow this column list.
            InsertCommand = new OleDbCommand("INSERT INTO DockLayouts ([GUID],[Created],[Modified],[Name],[Description],[LayoutType],[UserID],[Active],[Folder],[LayoutJsonString]) VALUES (?,?,?,?,?,?,?,?,?,?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_DESCRIPTION, OleDbType.VarWChar, 1073741823, COL_DESCRIPTION));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_LAYOUTTYPE, OleDbType.Integer, 4, COL_LAYOUTTYPE));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_ACTIVE, OleDbType.Integer, 4, COL_ACTIVE));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_FOLDER, OleDbType.VarWChar, 255, COL_FOLDER));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_LAYOUTJSONSTRING, OleDbType.VarWChar, 1073741823, COL_LAYOUTJSONSTRING));

            DeleteCommand = new OleDbCommand("DELETE FROM DockLayouts WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Attaching the commands lets the adapter's update push inserted, modified and deleted
            // rows through the matching statement.
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Returns a fresh, empty set sharing the same GlobalVars, so base-class code can build
        /// more sets of this type.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new DockLayoutsSet(GlobalVars);
        }

        /// <summary>
        /// New rows start visible (Active "1") with an empty Description; LayoutType, Folder and
        /// the JSON are left for the caller, as SaveNew does.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow[COL_ACTIVE] = "1";
            NewRow[COL_DESCRIPTION] = "";
        }

        public string GetUserID()
        {
            return GetValue(COL_USERID);
        }
        public void SetUserID(string s)
        {
            SetValue(COL_USERID, s);
        }

        public string GetDescription()
        {
            return GetValue(COL_DESCRIPTION);
        }
        public void SetDescription(string s)
        {
            SetValue(COL_DESCRIPTION, s);
        }

        public bool GetActive()
        {
            return GetValueAsBool(COL_ACTIVE);
        }
        /// <summary>
        /// Accepts a bool as is, and converts anything else (for example a string from the property
        /// grid) through Globals.StringToBool before storing.
        /// </summary>
        public void SetActive(object obj)
        {
            SetValue(COL_ACTIVE, (obj is bool) ? (bool)obj : Globals.StringToBool(obj));
        }

        public string GetLayoutJsonString()
        {
            return GetValue(COL_LAYOUTJSONSTRING);
        }
        public void SetLayoutJsonString(string s)
        {
            SetValue(COL_LAYOUTJSONSTRING, s);
        }

        public int GetLayoutType()
        {
            return GetValueAsInt(COL_LAYOUTTYPE);
        }
        public void SetLayoutType(int n)
        {
            // The int is widened to Int64 before storing; InsertSummaryRows reads it back with
            // Globals.StringToLong.
            SetValue(COL_LAYOUTTYPE, (Int64)n);
        }

        public bool IsSingleTabSave()
        {
            return GetLayoutType() == LAYOUTTYPE_TAB;
        }

        /// <summary>
        /// Each call builds a new OrgObjectSet and queries the assignment list for this GUID, then
        /// lets the global user set decide against that list.
        /// </summary>
        public bool IsAvailableToUser(string sCheckUserID)
        {
            List<string> UserNames;
            new OrgObjectSet(GlobalVars).QueryObjectAssignments(GetGUID(), out UserNames);
            return GetGlobalUserSet(false).IsObjectAvailableToUser(GetGUID(), sCheckUserID, UserNames);
        }

        // Admins or the layout's creator may modify it
        public bool CanUserModify(string sCheckUserID)
        {
            if (GetUserID() == sCheckUserID) return true;
            if (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin) return true;

            // Assigned layouts can only be modified by the creator or an admin
            List<string> UserNames;
            new OrgObjectSet(GlobalVars).QueryObjectAssignments(GetGUID(), out UserNames);
            return (UserNames == null) || (UserNames.Count == 0);
        }

        /// <summary>
        /// Creates, fills and saves one row, reporting failure through the return value and sError
        /// rather than by throwing. If Update throws, sGuid already holds the new GUID even though
        /// the result is false, so callers should trust the return value.
        /// </summary>
        public bool SaveNew(string sUserID, string sName, string sLayoutJsonString, out string sGuid, out string sError, int nLayoutType = LAYOUTTYPE_LAYOUT)
        {
            sGuid = "";
            sError = "";
            try {
                // CreateRecord must run first, because the setters below write into the record it
                // makes current.
                sGuid = CreateRecord();
                if (string.IsNullOrEmpty(sGuid)) {
                    sError = "Failed to create new dock layout record";
                    return false;
                }

                SetName(sName);
                SetUserID(sUserID);
                SetLayoutJsonString(sLayoutJsonString);
                // Defaults to LAYOUTTYPE_LAYOUT, so callers saving a single tab must pass
                // LAYOUTTYPE_TAB explicitly.
                SetLayoutType(nLayoutType);
                Update();
                return true;

            } catch (Exception e) {
                sError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes every OrgObjectSet row whose ObjectID is this GUID before deleting the layout
        /// itself. It skips that step when there is no GUID, and then still calls the base delete.
        /// </summary>
        public override void DeleteRecordAndDependents()
        {
            string sGuid = GetGUID();
            if (!string.IsNullOrEmpty(sGuid)) {
                OrgObjectSet OrgObjectSet = new OrgObjectSet(GlobalVars);
                OrgObjectSet.DeleteAllRecordsById("ObjectID", sGuid);
            }
            base.DeleteRecordAndDependents();
        }

        /// <summary>
        /// The menu texts built here ("Rename", "Delete", "Duplicate", "Restore Tab", "Load
        /// Layout") are matched literally in CanPerformMenuItem and PerformMenuItem, so a rename
        /// must be made in all three places.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
            // With no current record the result is an empty list, and no base items are added
            // either.
            if (!HasRecord()) return MenuCmdItems;

            string sMainMenuText = "Named Layout: " + GetName();
            // The restore item's label follows LayoutType, so a tab save shows "Restore Tab" and a
            // full layout shows "Load Layout".
            string sRestoreMenuText = IsSingleTabSave() ? "Restore Tab" : "Load Layout";
            MenuCmdItem MainMenu = new MenuCmdItem(sMainMenuText, Images.GRID);
            MainMenu.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            MainMenu.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename", "Enter a new name to proceed.", GetName())));
            MainMenu.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete", string.Format("Are you sure you want to delete this saved layout or tab?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()), Prompt.sDoubleVerifyYES)));
            MainMenu.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate", "Are you sure you want to duplicate this saved layout or tab?\r\nEnter a new name to proceed.", GetName() + " - Copy")));
            MainMenu.Items.Add(new MenuCmdItem("-", ""));
            // Unlike the other items, this one passes this set for both recordset arguments.
            MainMenu.Items.Add(new MenuCmdItem(sRestoreMenuText, Images.WORKING, this, this));
            MenuCmdItems.Add(MainMenu);

            List<MenuCmdItem> BaseMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // Base items follow after a separator, and only when there are any.
            if (BaseMenuCmdItems != null && BaseMenuCmdItems.Count > 0) {
                MenuCmdItems.Add(new MenuCmdItem("-", ""));
                MenuCmdItems.AddRange(BaseMenuCmdItems);
            }
            return MenuCmdItems;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return base.GetNonRecordMenuCmdItems(AppContext);
        }

        /// <summary>
        /// Only Delete and Rename are gated; Duplicate and the base items skip the ownership check
        /// and depend only on the base rules.
        /// </summary>
        public override bool CanPerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sError)
        {
            sError = "";

            // Only the layout's creator (or an admin) may rename/delete it
            if ((sMenuText == "Delete")||(sMenuText == "Rename")) {
                // GlobalVars.UserLogin is dereferenced here without the null check that
                // CanUserModify uses for its admin test.
                if (!CanUserModify(GlobalVars.UserLogin.sUserId)) {
                    sError = "Only the creator of a saved layout or tab can " + ((sMenuText == "Delete") ? "delete" : "rename") + " it.";
                    return false;
                }
            }

            return base.CanPerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sError);
        }

        /// <summary>
        /// sNewRecordId defaults to the current GUID, so Rename reports the same record, while
        /// Duplicate replaces it with the copy's GUID, or "" when copying fails.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();
            string sNewName = GetName();

            // "Restore Tab"/"Load Layout" are handled client-side and must not reach here
            if ((sMenuText == "Restore Tab") || (sMenuText == "Load Layout")) {
                throw new InvalidOperationException("Restore/Load must be intercepted client-side before reaching PerformMenuItem - see fenmenex-contextmenus.js.");
            }

            switch (sMenuText) {
                case "Duplicate":
                    // The prompt value is used only when one was entered and it is non-empty;
                    // otherwise the current name is kept. With the current name, Rename is a
                    // no-op, and Duplicate still gets a unique name from Duplicate itself.
                    if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null) && (MenuCmdItem.Prompt.bValueEntered == true) && (!string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))) {
                        sNewName = MenuCmdItem.Prompt.sValue;
                    }
                    sNewRecordId = Duplicate(sNewName);
                    break;

                case "Rename":
                    if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null) && (MenuCmdItem.Prompt.bValueEntered == true) && (!string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))) {
                        sNewName = MenuCmdItem.Prompt.sValue;
                    }
                    RenameAndUpdate(sNewName);
                    break;

                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        // Ensures a unique name before renaming
        public void RenameAndUpdate(string sNewName)
        {
            string sCurName = GetName();
            if (string.Compare(sCurName, sNewName, true) == 0) {
                return;
            }
            // This fallback only runs when the current name is non-empty, because an empty current
            // name equals an empty new name in the check above.
            if (string.IsNullOrEmpty(sNewName)) {
                sNewName = sCurName + " - copy";
            }
            sNewName = new DockLayoutsSet(GlobalVars).QueryUniqueName(sNewName);
            SetValue("Name", sNewName);
            Update();
        }

        /// <summary>
        /// Copies the first row of the loaded DockLayouts table into a new record of a separate
        /// set. It returns "" when there is no source row or the new record has no row. Only the
        /// DockLayouts row is copied; no OrgObjectSet assignments are created for the copy.
        /// </summary>
        public string Duplicate(string sNewName)
        {
            DataTable dtSource = Tables[sDbTable];
            if ((dtSource == null) || (dtSource.Rows.Count == 0)) {
                return "";
            }

            sNewName = new DockLayoutsSet(GlobalVars).QueryUniqueName(sNewName);
            DockLayoutsSet TmpDockLayoutsSet = new DockLayoutsSet(GlobalVars);
            string sNewGuid = TmpDockLayoutsSet.CreateRecord();
            DataTable dtTarget = TmpDockLayoutsSet.Tables[TmpDockLayoutsSet.sDbTable];
            if ((dtTarget == null) || (dtTarget.Rows.Count == 0)) {
                return "";
            }

            // Created and Modified are written as a culture-dependent date and time string built
            // from the local clock.
            DateTime now = DateTime.Now;
            string sCreated = now.ToShortDateString() + " " + now.ToLongTimeString();

            BaseDataSet TempBaseDataSet = new BaseDataSet(GlobalVars);
            // The name is made unique a second time, this time through BaseDataSet with the new
            // GUID and table name passed in.
            sNewName = TempBaseDataSet.QueryUniqueName(sNewName, sNewGuid, sDbTable);
            // The whole-row copy must come before the GUID, Created and Modified writes; otherwise
            // it would overwrite them with the source values. Description, Active, Folder,
            // LayoutType and the JSON carry over unchanged.
            dtTarget.Rows[0].ItemArray = dtSource.Rows[0].ItemArray;
            dtTarget.Rows[0]["GUID"] = sNewGuid;
            dtTarget.Rows[0][COL_CREATED] = sCreated;
            dtTarget.Rows[0][COL_MODIFIED] = sCreated;
            TmpDockLayoutsSet.SetValue("Name", sNewName);
            // The duplicating user becomes the owner, so CanUserModify lets them rename or delete
            // the copy.
            TmpDockLayoutsSet.SetUserID(GlobalVars.UserLogin.sUserId);
            TmpDockLayoutsSet.Update();

            return TmpDockLayoutsSet.GetGUID();
        }

        /// <summary>
        /// Replaces the loaded table with a grouped one: a level-0 summary header per layout type,
        /// then that type's rows, arranged by folder. Example: loaded types 0, 1, 0 give "Layouts",
        /// two layout rows, "Tabs", one tab row. Rows whose LayoutType is neither 0 nor 1 are
        /// bucketed but not emitted.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            if ((Tables == null) || (Tables.Count == 0)) return;
            DataTable dt = Tables[0];

            // Clone copies only the schema, so dtCopy starts empty but accepts the same columns
            // plus the header rows.
            DataTable dtCopy = dt.Clone();
            Dictionary<int, List<DataRow>> LayoutTypeDictionary = new Dictionary<int, List<DataRow>>();
            foreach (DataRow Row in dt.Rows) {
                int nLayoutType = Globals.StringToLong(Row[COL_LAYOUTTYPE]);
                List<DataRow> RowList;
                if (!LayoutTypeDictionary.TryGetValue(nLayoutType, out RowList)) {
                    LayoutTypeDictionary[nLayoutType] = RowList = new List<DataRow>();
                }
                RowList.Add(Row);
            }

            // Fixed Layouts-then-Tabs order rather than iterating the dictionary
            foreach (int nLayoutType in new[] { LAYOUTTYPE_LAYOUT, LAYOUTTYPE_TAB }) {
                List<DataRow> RowList;
                if ((!LayoutTypeDictionary.TryGetValue(nLayoutType, out RowList)) || (RowList.Count == 0)) {
                    continue;
                }

                DataRow TypeRow = dtCopy.NewRow();
                // The header GUID is built from the type, for example "LAYOUTTYPEGROUP_1", so it
                // cannot clash with a real record GUID in the grid.
                TypeRow[COL_GUID] = "LAYOUTTYPEGROUP_" + nLayoutType.ToString();
                TypeRow[COL_NAME] = (nLayoutType == LAYOUTTYPE_TAB) ? "Tabs" : "Layouts";
                TypeRow[COL_IMAGENAME] = Images.COMPUTER;
                TypeRow[COL_LEVEL] = 0;
                TypeRow[COL_DBTABLE] = sDbTable;
                TypeRow[COL_SUMMARY] = true;
                TypeRow[COL_GROUP] = true;
                TypeRow[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
                dtCopy.Rows.Add(TypeRow);

                // Each type's rows are copied into their own table and loaded into a throwaway
                // set, so RebuildRecordHierarchyByFolder sees only that type's rows.
                DataTable dtType = dt.Clone();
                foreach (DataRow Row in RowList) {
                    DataRow NewRow = dtType.NewRow();
                    NewRow.ItemArray = Row.ItemArray.Clone() as object[];
                    dtType.Rows.Add(NewRow);
                }

                DockLayoutsSet LayoutTypeDockLayoutsSet = new DockLayoutsSet(GlobalVars);
                LayoutTypeDockLayoutsSet.Tables.Clear();
                LayoutTypeDockLayoutsSet.Tables.Add(dtType);
                LayoutTypeDockLayoutsSet.RebuildRecordHierarchyByFolder();

                // The built hierarchy is appended at level 1, placing it under the header row just
                // added.
                AddToDataTable(dtCopy, LayoutTypeDockLayoutsSet.Tables[0], 1);
            }

            // All rows except folder rows get the generic Computer image
            foreach (DataRow Row in dtCopy.Rows) {
                string sGuid = Row[COL_GUID] as string;
                if ((sGuid != null) && sGuid.StartsWith(FOLDERLISTPREFIX)) {
                    continue;
                }
                Row[COL_IMAGENAME] = Images.COMPUTER;
            }

            // replace original rows
            Tables.Clear();
            Tables.Add(dtCopy);
        }

        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);
            Columns.sSortDbColumn = "DockLayouts.[Name]";
            Columns.bSortAscending = true;
            return Columns;
        }

        /// <summary>
        /// The base clause is not extended here; only Folder and LayoutType are appended.
        /// InsertSummaryRows reads COL_LAYOUTTYPE from every loaded row, so a missing column would
        /// make the DataRow indexer throw.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect += (",\r\n    " + sDbTable + "." + COL_FOLDER);
            sSelect += (",\r\n    " + sDbTable + "." + COL_LAYOUTTYPE);
        }

        /// <summary>
        /// The full column list comes straight from GetPropertyDescriptors via the base helper.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            return CreateGridColumnsFromPropertyDescriptors();
        }

        /// <summary>
        /// Keys here are the table name plus the descriptor's column key, for example
        /// "DockLayouts.LayoutType_Property", so they must match the second argument used in
        /// GetPropertyDescriptors.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, sDbTable + ".[" + sDbNameColumn + "]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, sDbTable + "." + DockLayoutsSet.COL_DESCRIPTION);
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, sDbTable + ".LayoutType_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, sDbTable + ".Active_Property");

            return DefaultGridColumns;
        }

        /// <summary>
        /// Description and the layout JSON are returned as editor objects bound to this set, not as
        /// plain strings. LayoutType is shown as text, and any value but 1 reads "Layout".
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn) {
                case "Active_Property": return GetActive();
                case DockLayoutsSet.COL_DESCRIPTION: return new MultilineRecordsetTextProperty(this, DockLayoutsSet.COL_DESCRIPTION, 0, 0);
                case "LayoutJsonString_Property": return new MultilineDialogRecordsetTextProperty(this, DockLayoutsSet.COL_LAYOUTJSONSTRING, 0, 0);
                case "LayoutType_Property": return IsSingleTabSave() ? "Tab" : "Layout";
                default: return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }

        /// <summary>
        /// Description, Folder_Property and Assign_Property are not handled here and fall through
        /// to the base. LayoutType writes are dropped, matching its ReadOnly descriptor.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn) {
                case "Active_Property": SetActive(obj); break;
                case "LayoutJsonString_Property": SetLayoutJsonString(obj as string); break;
                case "LayoutType_Property": break; // Read-only
                default: base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj); break;
            }
        }

        /// <summary>
        /// The second argument of each descriptor is the key dispatched in
        /// Get/SetPropertyObjectValue. The PropertyOrder values (1 to 5 under "Name and
        /// Description", 10 to 11 under "Extras") set the order in which properties are listed.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> ColDescriptors = base.GetPropertyDescriptors();
            ColDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "[Name]", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Name"), new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));
            ColDescriptors.Add(new RecordsetPropertyDescriptor(this, DockLayoutsSet.COL_DESCRIPTION, DockLayoutsSet.COL_DESCRIPTION, new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute(DockLayoutsSet.COL_DESCRIPTION), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));
            ColDescriptors.Add(new RecordsetPropertyDescriptor(this, DockLayoutsSet.COL_ACTIVE, "Active_Property", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("When off, hides this layout from the \"Restore Layout...\" menu without deleting it"), new BrowsableAttribute(true), new PropertyOrderAttribute(3), new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));
            ColDescriptors.Add(new RecordsetPropertyDescriptor(this, "Type", "LayoutType_Property", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Whether this row is a full multi-tab layout or a single saved tab"), new BrowsableAttribute(true), new PropertyOrderAttribute(4), new ReadOnlyAttribute(true) }));
            ColDescriptors.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property", new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15), new DescriptionAttribute("Which users can see and restore this layout or tab"), new BrowsableAttribute(true), new PropertyOrderAttribute(5) }));
            ColDescriptors.Add(new RecordsetPropertyDescriptor(this, DockLayoutsSet.COL_FOLDER, "Folder_Property", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Organize by folder"), new BrowsableAttribute(true), new PropertyOrderAttribute(10) }));
            ColDescriptors.Add(new RecordsetPropertyDescriptor(this, "Layout JSON", "LayoutJsonString_Property", new Attribute[] { new CategorySorterAttribute("Extras", 10, 15), new DescriptionAttribute("Advanced: raw JSON snapshot for this saved layout or tab"), new BrowsableAttribute(true), new PropertyOrderAttribute(11) }));
            return ColDescriptors;
        }
    }
}
