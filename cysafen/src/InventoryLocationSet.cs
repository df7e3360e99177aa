/*
 * Maps the InventoryLocations table onto the shared BaseDataSet record machinery; each row names a
 * Location, ties it to an inventory item by InventoryID and holds a Qty. The constructor wires the
 * adapter's select, insert, update and delete commands. The QueryBy methods replace the select
 * command with a filtered one and refill the set, so the set's rows and adapter state are those of
 * the last query run. The creation and duplication helpers each build a new instance and save it
 * with Update. Menu entries built here return by their text to PerformMenuItem, and the grid and
 * property overrides set how locations are filtered, sorted and edited.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.ComponentModel;

namespace cysafen
{
    public class InventoryLocationSet : BaseDataSet
    {
        public InventoryLocationSet(GlobalVars gv) : base(gv)
        {
            sDbTable = "InventoryLocations";
            sDbNameColumn = "Location";
            bEnsureUniqueName = true;
            sImageName = Images.RECORD_INVENTORY_ENABLED;
            sDisplayName = "Inventory Location";
            sDisplayDesc = "Locations where inventory is stored";
            sDbOrderBy = "InventoryLocations.Location";
            sAllItems = "All locations";

            // The default query loads every location sorted by name. The QueryBy methods replace
            // this command on both the set and the adapter, and nothing here restores it.
            SelectCommand = new OleDbCommand("SELECT * FROM InventoryLocations ORDER BY Location", Connection);
            SelectCommand.CommandTimeout = 30;

            // OleDb parameters are positional, so they follow the placeholder order Modified,
            // Location, Description, InventoryID, Qty, with GUID last for the WHERE clause.
            // Created is never updated.
            UpdateCommand = new OleDbCommand("UPDATE InventoryLocations SET Modified = ?, Location = ?, Description = ?, InventoryID = ?, Qty = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Location", OleDbType.VarWChar, 255, "Location"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("InventoryID", OleDbType.VarWChar, 255, "InventoryID"));
            // Qty is bound as a Double even though the helpers below pass it around as text.
            UpdateCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            InsertCommand = new OleDbCommand("INSERT INTO InventoryLocations ([GUID], [Created], [Modified], [Location], [Description], [InventoryID], [Qty]) VALUES (?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Location", OleDbType.VarWChar, 255, "Location"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("InventoryID", OleDbType.VarWChar, 255, "InventoryID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Qty", OleDbType.Double, 8, "Qty"));

            DeleteCommand = new OleDbCommand("DELETE FROM InventoryLocations WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }
        protected override BaseDataSet CreateInstance() { return new InventoryLocationSet(GlobalVars); }

        /// <summary>
        /// New rows start with Qty "0".
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            string sDateTime;
            sDateTime = DateTime.Now.ToString();
            NewRow["Qty"] = "0";
        }

        /// <summary>
        /// Loads every location whose InventoryID is in Ids and returns how many rows were filled.
        /// A null or empty list returns 0 without querying. No ORDER BY is applied.
        /// </summary>
        public int QueryByInventoryIdsIn(List<string> Ids)
        {
            if (Ids == null || Ids.Count == 0)
                return 0;
            // The ids are embedded as SQL string literals rather than parameters. Each id is
            // wrapped in single quotes with any inner quote doubled, so ["A1", "O'B"] becomes
            // 'A1', 'O''B'.
            string sIdList = String.Join(", ", Ids.ConvertAll(
                sId => {
                    return "'" + sId.Replace("'", "''") + "'";
                }));
            SelectCommand = new OleDbCommand("SELECT * FROM " +
                sDbTable + " WHERE InventoryID IN (" + sIdList + ")", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int iRecords = 0;
            DataTable Table = Tables[sDbTable];
            if (Table != null)
                iRecords = Table.Rows.Count;
            return iRecords;
        }

        /// <summary>
        /// Loads the locations of one inventory item, sorted by Location, and returns the row
        /// count. A null id is searched as "", which matches rows whose InventoryID is empty text.
        /// </summary>
        public int QueryByInventoryId(string sInventoryId)
        {
            string sWhere;
            sWhere = "";
            sWhere += "InventoryID = ?";
            SelectCommand = new OleDbCommand("SELECT * FROM " +
                sDbTable + " WHERE " + sWhere +
                " ORDER BY Location", Connection);
            SelectCommand.Parameters.AddWithValue("InventoryID", sInventoryId ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int iRecords = 0;
            DataTable Table = Tables[sDbTable];
            if (Table != null)
                iRecords = Table.Rows.Count;
            return iRecords;
        }

        /// <summary>
        /// Returns false for a null or empty id without querying. Otherwise it returns true exactly
        /// when GetInventoryLocationSet returns a set.
        /// </summary>
        public bool VerifyInventoryLocationId(string sInventoryLocationId)
        {
            if (String.IsNullOrEmpty(sInventoryLocationId))
                return false;
            // inefficient requerying...
            InventoryLocationSet TempSet = GetInventoryLocationSet(sInventoryLocationId);
            if (TempSet != null)
                return true;
            return false;
        }

        /// <summary>
        /// Returns GetValue("GUID") once the table holds any row, and "" when the table is missing
        /// or empty.
        /// </summary>
        public string GetFirstInventoryLocationId()
        {
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                if (Table.Rows.Count > 0)
                {
                    return GetValue("GUID");
                }
            }
            return "";
        }

        /// <summary>
        /// Creates and saves a new location on a separate instance and returns it, leaving this
        /// set's rows untouched. Both strings are trimmed first, so neither may be null. A blank
        /// name becomes "Unnamed", and Qty is written as text through Convert.ToString in the
        /// current culture.
        /// </summary>
        public BaseDataSet CreateNewInventoryLocation(
            string sNewName,
            double dQty,
            string sInventoryId)
        {
            sInventoryId = sInventoryId.Trim();
            sNewName = sNewName.Trim();
            if (String.IsNullOrEmpty(sNewName))
                sNewName = "Unnamed";

            InventoryLocationSet NewInventoryLocationSet =
                new InventoryLocationSet(GlobalVars);
            NewInventoryLocationSet.CreateRecord();
            NewInventoryLocationSet.SetValue("Location", sNewName);
            NewInventoryLocationSet.SetValue("Qty", Convert.ToString(dQty));
            NewInventoryLocationSet.SetValue("InventoryID", sInventoryId);
            NewInventoryLocationSet.Update();
            return NewInventoryLocationSet;
        }

        /// <summary>
        /// Loads the locations matching both the trimmed InventoryID and the trimmed Location, and
        /// returns the count. A null or empty argument returns 0 without querying.
        /// </summary>
        public int QueryByLocation(
            string sInventoryId,
            string sLocation,
            bool bCreateNewLocation)
        {
            if (String.IsNullOrEmpty(sInventoryId))
                return 0;
            if (String.IsNullOrEmpty(sLocation))
                return 0;
            sInventoryId = sInventoryId.Trim();
            sLocation = sLocation.Trim();
            string sWhere;
            sWhere = "";
            sWhere += "InventoryID = ?";
            sWhere += " AND ";
            sWhere += "Location = ?";
            SelectCommand = new OleDbCommand("SELECT * FROM " +
                sDbTable + " WHERE " + sWhere, Connection);
            SelectCommand.Parameters.AddWithValue("InventoryID", sInventoryId);
            SelectCommand.Parameters.AddWithValue("Location", sLocation);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int iRecords = 0;
            DataTable Table = Tables[sDbTable];
            if (Table != null)
                iRecords = Table.Rows.Count;
            if (iRecords == 0)
            {
                // When nothing matched and creation was asked for, a location with Qty 0 is saved
                // and the query runs once more with creation off, so the recursion is at most one
                // level deep. E.g. ("I1", " Shelf A ", true) with no match saves "Shelf A" and
                // returns the re-query's count, leaving the new row loaded in this set.
                if (bCreateNewLocation)
                {
                    InventoryLocationSet NewInventoryLocationSet = new InventoryLocationSet(GlobalVars);
                    NewInventoryLocationSet.CreateNewInventoryLocation(sLocation, 0, sInventoryId);
                    return QueryByLocation(sInventoryId, sLocation, false);
                }
            }
            return iRecords;
        }

        /// <summary>
        /// Uses the same filter as above, sorted by Location, but without trimming and with null
        /// searched as "". Returns GetValue("GUID") from the refilled set instead of a count.
        /// </summary>
        public string QueryByLocation(
            string sInventoryId,
            string sLocation)
        {
            string sWhere;
            sWhere = "";
            sWhere += "InventoryID = ?";
            sWhere += " AND ";
            sWhere += "Location = ?";
            SelectCommand = new OleDbCommand("SELECT * FROM " +
                sDbTable + " WHERE " + sWhere +
                " ORDER BY Location", Connection);
            SelectCommand.Parameters.AddWithValue("InventoryID", sInventoryId ?? "");
            SelectCommand.Parameters.AddWithValue("Location", sLocation ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            int iRecords = 0;
            DataTable Table = Tables[sDbTable];
            if (Table != null)
                iRecords = Table.Rows.Count;
            return GetValue("GUID");
        }

        /// <summary>
        /// Writes sNewValue to Location or Qty when sColumnKey names one of them. Any other key
        /// changes no value but still calls Update.
        /// </summary>
        public void UpdateValue(
            string sColumnKey,
            string sOldValue,
            string sNewValue)
        {
            switch (sColumnKey)
            {
                case "Location":
                    SetValue("Location", sNewValue);
                    break;
                case "Qty":
                    SetValue("Qty", sNewValue);
                    break;
            }
            Update();
        }

        /// <summary>
        /// A blank name becomes "New location". The record is created and saved on a new instance,
        /// which is returned.
        /// </summary>
        public override BaseDataSet UIActionCreateNewRecord(string sName, DateTime NewStart, string sUserId)
        {
            if (String.IsNullOrEmpty(sUserId))
                sUserId = new UserSet(GlobalVars).QueryFirstAdminUserId();
            if (String.IsNullOrEmpty(sName))
                sName = "New location";
            InventoryLocationSet NewInventoryLocationSet =
                new InventoryLocationSet(GlobalVars);
            NewInventoryLocationSet.CreateRecord();
            NewInventoryLocationSet.SetValue("Location", sName);
            NewInventoryLocationSet.Update();
            return NewInventoryLocationSet;
        }

        /// <summary>
        /// The comparison ignores case, so a rename that only changes letter case returns without
        /// saving. A null or empty name becomes the current name plus " - copy", e.g. "Bin 4 -
        /// copy". The result passes through QueryUniqueName before it is stored and saved.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sName = GetName();
            if (String.Compare(sName, sNewName, true) == 0)
                return;
            if (String.IsNullOrEmpty(sNewName))
                sNewName = sName + " - copy";
            sNewName = new InventoryLocationSet(GlobalVars).QueryUniqueName(sNewName);
            SetValue("Location", sNewName);
            Update();
        }

        /// <summary>
        /// Copies the first row of this set's table, including InventoryID, Qty and Description,
        /// into a new record and returns its GUID. Returns "" when this set has no rows or the new
        /// record's table is missing or empty.
        /// </summary>
        public string Duplicate(string sNewName)
        {
            DataTable Table = Tables[sDbTable];
            if (Table == null)
                return "";
            if (Table.Rows.Count == 0)
                return "";

            sNewName = new InventoryLocationSet(GlobalVars).QueryUniqueName(sNewName);
            InventoryLocationSet Set = new InventoryLocationSet(GlobalVars);
            string sGUID = Set.CreateRecord();
            DataTable NewTable = Set.Tables[Set.sDbTable];
            if (NewTable == null || (NewTable.Rows.Count == 0))
                return "";

            DateTime dateTime;
            dateTime = DateTime.Now;
            // The date and time text follows the current culture's formats.
            string sDateTime = dateTime.ToShortDateString() + " " + dateTime.ToLongTimeString();

            // Ensure it's unique again, since we are now really creating it
            BaseDataSet RS = new BaseDataSet(GlobalVars);
            // This overload also receives the new record's GUID and this set's table name.
            sNewName = RS.QueryUniqueName(sNewName, sGUID, sDbTable);

            // The row copy overwrites every column, so GUID, Created and Modified are written back
            // afterwards. Location is set last, from the name returned above.
            NewTable.Rows[0].ItemArray = Table.Rows[0].ItemArray;
            NewTable.Rows[0]["GUID"] = sGUID;
            NewTable.Rows[0]["Created"] = sDateTime;
            NewTable.Rows[0]["Modified"] = sDateTime;

            Set.SetValue("Location", sNewName);

            Set.Update();

            return Set.GetGUID();
        }

        public void SetLocation(string sLocation)
        {
            SetValue("Location", sLocation);
        }

        public void SetQty(
            string sQty)
        {
            SetValue("Qty", sQty);
        }

        /// <summary>
        /// Parses both the increment and the stored Qty with Globals.StringToDouble and stores the
        /// sum as a double, e.g. a stored 2.5 plus "1" gives 3.5. Nothing is saved until Update is
        /// called.
        /// </summary>
        public void AddQty(
            string sAddQty)
        {
            double dAddQty = Globals.StringToDouble(sAddQty);
            double dQty = Globals.StringToDouble(GetValue("Qty")) + dAddQty;
            SetValue("Qty", dQty);
        }

        /// <summary>
        /// Works like AddQty but subtracts, and the result never goes below zero: Qty 5 minus "8"
        /// stores 0, not -3.
        /// </summary>
        public void SubQty(
            string sAddQty)
        {
            double dAddQty = Globals.StringToDouble(sAddQty);
            double dQty = Globals.StringToDouble(GetValue("Qty")) - dAddQty;
            if (dQty < 0)
                dQty = 0;
            SetValue("Qty", dQty);
        }

        /// <summary>
        /// Returns an empty list when no record is loaded. Otherwise it returns one top entry with
        /// a submenu, then a "-" separator and the base entries only when the base returns any. The
        /// texts "Rename" and "Duplicate" must match the case labels in PerformMenuItem, which
        /// dispatches on text alone.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
            if (!HasRecord())
                return MenuCmdItems;
            MenuCmdItem TopMenuCmdItem = new MenuCmdItem("Inventory Location: " + GetName(),
                imagename: Images.RECORD_INVENTORY_ENABLED);
            TopMenuCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            TopMenuCmdItem.Items.Add(new MenuCmdItem("New invetory location", Images.ADD, this, typeof(InventoryLocationSet)));
            // The prompt's default is the current name. If that default is kept, RenameAndUpdate
            // finds the names equal and returns without saving.
            TopMenuCmdItem.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue(
                "Rename Location",
                "Enter a new name to proceed.",
                GetName())));
            TopMenuCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation(
                "Delete Location",
                String.Format("Are you sure you want to delete the location?\r\n    {0}\r\n" +
                    "\r\nThis cannot be undone.\r\n" +
                    "\r\nDo you wish to proceed?",
                    GetName()))));
            TopMenuCmdItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue(
                "Duplicate Location",
                "Are you sure you want to duplicate this location?\r\n" +
                "Enter a new name to proceed.",
                GetName() + " - Copy")));
            MenuCmdItems.Add(TopMenuCmdItem);

            List<MenuCmdItem> MoreMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (MoreMenuCmdItems != null && MoreMenuCmdItems.Count > 0)
            {
                MenuCmdItems.Add(new MenuCmdItem("-"));
                MenuCmdItems.AddRange(MoreMenuCmdItems);
            }

            return MenuCmdItems;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem>
            {
                new MenuCmdItem("New invetory location", Images.ADD, this, typeof(InventoryLocationSet)),
            };
        }

        /// <summary>
        /// sNewRecordId starts as the current GUID so every path assigns it; "Duplicate" replaces
        /// it with the copy's GUID, or "" on failure. Other texts go to the base class, which sets
        /// both out parameters again.
        /// </summary>
        public override void PerformMenuItem(
            string sMenuText,
            MenuCmdItem MenuCmdItem,
            AppContext AppContext,
            out string sNewRecordId,
            out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;

            sNewRecordId = GetGUID();

            string sGUID = GetGUID();
            string sRename = GetName();
            switch (sMenuText)
            {
                case "Duplicate":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sRename = MenuCmdItem.Prompt.sValue;
                    sNewRecordId = Duplicate(sRename);
                    return;
                case "Rename":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sRename = MenuCmdItem.Prompt.sValue;
                    RenameAndUpdate(sRename);
                    return;
            }

            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);

        }

        #region DisplayableRecordset implementation

        /// <summary>
        /// Builds the filter from two display options: a date range on Created, and the "Item name"
        /// filter matched against Location. Each helper appends to sWhere by reference, so the
        /// result stays empty when neither adds anything.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";

            string sCreated = DisplayOptions.GetFilterValue("Created");
            DisplayOptions.AddDateRangeWhereClause(sCreated, "InventoryLocations.Created", ref sWhere);

            string sName = DisplayOptions.GetFilterValue("Item name");
            AddItemNameWhereClause(sName, "InventoryLocations.Location", ref sWhere);

            return sWhere;
        }

        /// <summary>
        /// Grids sort by Location ascending by default, and sDbNameColumn is set back to "Location"
        /// here as well.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);
            Columns.sSortDbColumn = "InventoryLocations.Location";
            Columns.bSortAscending = true;
            sDbNameColumn = "Location";
            return Columns;
        }

        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            return CreateGridColumnsFromPropertyDescriptors();
        }

        public override List<GridColumn> GetDefaultGridColumns(
            BaseDisplayOptions DisplayOptions,
            List<GridColumn> AllGridColumns)
        {
            List<GridColumn> Columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "InventoryLocations.Location");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "InventoryLocations.Description");

            return Columns;
        }

        /// <summary>
        /// Empty override: nothing extra is added to the grid's select clause.
        /// </summary>
        public override void AddToGridColumnSelectClause(
            BaseDisplayOptions DisplayOptions,
            GridColumns Columns,
            ref string sSelect)
        {
        }

        #endregion

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> descs = base.GetPropertyDescriptors();

            descs.Add(new RecordsetPropertyDescriptor(
                this, "Location", "Location",
                new Attribute[] {
                    new CategorySorterAttribute("Name and Description", 1, 15),
                    new DescriptionAttribute("Location"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new PropertyOrderAttribute(1),
                }));
            // The Description column is registered under the key "[Desc]".
            descs.Add(new RecordsetPropertyDescriptor(
                this, "Description", "[Desc]",
                new Attribute[] {
                    new CategorySorterAttribute("Name and Description", 1, 15),
                    new DescriptionAttribute("Description"),
                    new System.ComponentModel.BrowsableAttribute(true),
                    new PropertyOrderAttribute(2),
                }));

            return descs;
        }

    }
}
