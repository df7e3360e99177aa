using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.ComponentModel;

namespace cysafen
{
    /// <summary>
    /// Portfolio assocatiated with projects
    /// </summary>
    public class PortfolioSet : BaseDataSet
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PortfolioSet(GlobalVars gv) : base(gv)
        {
            // description of our table  -- BaseDataSet uses this for generating queries and commands that we can override
            sDbTable = "ProjectTypes";
            sDbNameColumn = "[Name]";
            bEnsureUniqueName = true;
            sAllItems = "All portfolios";

            // static stuff for others to use
            sImageName = Images.RECORD_PORTFOLIO_ENABLED;
            sDisplayName = "Project portfolio";
            sDisplayDesc = "Classifies projects by types for reporting";

            // the select request used to load the data
            SelectCommand = new OleDbCommand("SELECT * FROM ProjectTypes ORDER BY Name", Connection);
            SelectCommand.CommandTimeout = 30; 
            DataAdapter.SelectCommand = SelectCommand;

            // our dataset usually includes these links when they are children of our parents in AppContext, which we don't have here
            InterestedTypes = new List<Type>() { 
                typeof(ProjectSet), 
            };

            // parameterized update command
            UpdateCommand = new OleDbCommand(@"UPDATE ProjectTypes SET [Modified] = ?, [Name] = ? WHERE (GUID = ?)", Connection);
            // OLE DB binds "?" placeholders by position, not by name, so these parameters must
            // stay in the same order as Modified, Name and GUID in the SQL text.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // parameterized insert command
            InsertCommand = new OleDbCommand(@"INSERT INTO ProjectTypes ([GUID], [Created], [Modified], [Name]) VALUES (?, ?, ?, ?)", Connection);
            // Added in the same order as the column list of the INSERT (GUID, Created, Modified,
            // Name); reordering would write values into the wrong columns.
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));

            // parameterized delete command
            DeleteCommand = new OleDbCommand(@"DELETE FROM ProjectTypes WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // attach commands
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Create a new empty dataset from current one -- support Merge and copy operations
        /// </summary>
        /// <returns></returns>
        protected override BaseDataSet CreateInstance() { return new PortfolioSet(GlobalVars); }

        /// <summary>
        /// Called after new row added and default fields set - but before Update() completes
        /// </summary>
        /// <param name="NewRow"></param>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            string sNowDate = DateTime.Now.ToString();      // current datetime
        }

        /// <summary>
        /// Determine if project protfolion id is valid
        /// </summary>
        /// <param name="sPortfolioId"></param>
        /// <returns></returns>
        public bool VerifyPortfolioId(string sPortfolioId)
        {
            // A null or empty id is rejected without querying the database.
            if (string.IsNullOrEmpty(sPortfolioId))
                return false;

            if (GetPortfolioSet(sPortfolioId, false) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Rename our current record and update database
        /// </summary>
        /// <param name="sNewName"></param>
        public void RenameAndUpdate(string sNewName)
        {
            string sOldName = GetName();

            // The comparison ignores case, so renaming "Alpha" to "ALPHA" returns here and nothing
            // is saved.
            if (string.Compare(sOldName, sNewName, true) == 0)
                return;

            // An empty name becomes the old name plus " - copy", e.g. "Alpha - copy", before the
            // uniqueness check.
            if (string.IsNullOrEmpty(sNewName))
                sNewName = sOldName + " - copy";

            // make sure name is unique
            sNewName = new PortfolioSet(GlobalVars).QueryUniqueName(sNewName);

            // insert our record
            SetValue("Name", sNewName);

            // write to db
            Update();
        }

        /// <summary>
        /// Duplicate the current project portfolio and save.
        /// </summary>
        public string Duplicate(string sRecordId, string sNewName)
        {
            // The source is loaded into its own instance; this dataset's current rows are not used
            // for the copy.
            PortfolioSet FromDataset = new PortfolioSet(GlobalVars);
            FromDataset.QueryById(sRecordId);
            DataTable FromTable = FromDataset.Tables[FromDataset.sDbTable];
            // Returns "" when the source id matches no row; nothing is created in that case.
            if (FromTable == null || FromTable.Rows.Count == 0)
                return "";
            string sOldName = FromDataset.GetName();
            if (string.IsNullOrEmpty(sNewName))
                sNewName = sOldName + " - copy";
            // make sure name is unique
            sNewName = new PortfolioSet(GlobalVars).QueryUniqueName(sNewName);

            // create new record
            PortfolioSet ToDataset = new PortfolioSet(GlobalVars);
            string sNewGuid = ToDataset.CreateRecord();
            DataTable ToTable = ToDataset.Tables[FromDataset.sDbTable];
            // Returns "" if the blank record did not appear; the source is left unchanged.
            if (ToTable == null || ToTable.Rows.Count == 0)
                return "";
            DateTime dateNow;
            dateNow = DateTime.Now;
            // Built from the current culture's short date and long time patterns, so seconds are
            // kept in Created and Modified.
            string sNowDate = dateNow.ToShortDateString() + " " + dateNow.ToLongTimeString();

            BaseDataSet TmpDataset = new BaseDataSet(GlobalVars);
            // Checked again after the blank record exists, passing its GUID and the table name.
            sNewName = TmpDataset.QueryUniqueName(sNewName, sNewGuid, sDbTable);

            // copy fields from current records new blank one
            ToTable.Rows[0].ItemArray = FromTable.Rows[0].ItemArray;
            ToTable.Rows[0]["GUID"] = sNewGuid;
            ToTable.Rows[0]["Name"] = sNewName;
            ToTable.Rows[0]["Created"] = sNowDate;
            ToTable.Rows[0]["Modified"] = sNowDate;     // time of copy

            // insert our new record
            ToDataset.Update();

            return sNewGuid;
        }

        /// <summary>
        /// Initialize grid columns if not saved in browser
        /// </summary>
        /// <param name="Options"></param>
        /// <returns></returns>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns DefaultGridColumns = base.InitializeGridColumns(Options);
            // Qualified with the table name, in the same form as the column added in
            // GetDefaultGridColumns.
            DefaultGridColumns.sSortDbColumn = "ProjectTypes.[Name]";
            DefaultGridColumns.bSortAscending = true;

            return DefaultGridColumns;
        }

        /// <summary>
        /// Return all our possible grid columns
        /// </summary>
        /// <returns></returns>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            return CreateGridColumnsFromPropertyDescriptors();
        }

        /// <summary>
        /// Return list of default grid columns
        /// </summary>
        /// <returns></returns>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ProjectTypes.[Name]");
            return DefaultGridColumns;
        }

        /// <summary>
        /// Where clause for dataset to satisfy our Filters
        /// </summary>
        /// <param name="DisplayOptions"></param>
        /// <returns></returns>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";
            // Cleared on each call so no auto filter from an earlier build carries over.
            DisplayOptions.sAutoFilter = "";

            // check for no-filter
            string sRemoveFilter = DisplayOptions.GetFilterValue("Remove filter");
            // "Unfiltered" (any case) in the "Remove filter" value overrides the date filter and
            // returns an empty clause.
            if (!string.IsNullOrEmpty(sRemoveFilter) && string.Compare(sRemoveFilter, "Unfiltered", true) == 0)
                return "";

            // date range fields
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "ProjectTypes.Created", ref sWhere);

            return sWhere;
        }

        /// <summary>
        /// Return menu commands based on state of current record.
        /// </summary>
        /// <returns></returns>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> items = new List<MenuCmdItem>();
            // With no current record neither our commands nor the inherited ones are offered.
            if (!HasRecord())
                return items;

            // enable menu item for containing structure if selected from tree
            bool bSelectedA = (SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == "projecttypes");

            // The captions of these items are matched as strings in PerformMenuItem; "Rename" and
            // "Duplicate" are handled there and the rest fall through to the base class.
            MenuCmdItem portfolioMenuItem = new MenuCmdItem(("Project portfolio: " + GetName()), Images.RECORD_PORTFOLIO_ENABLED, SelectedRecordset, this, null, null);
            portfolioMenuItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            portfolioMenuItem.Items.Add(new MenuCmdItem("New project portfolio", Images.ADD, this, typeof(PortfolioSet), null));
            portfolioMenuItem.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename project portfolio", "Enter a new name to proceed.", GetName(), false), null));
            portfolioMenuItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete project portfolio", String.Format("Are you sure you want to delete the project portfolio?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName())), null));
            // Suggests the current name with " - Copy" appended as the default for the prompt.
            portfolioMenuItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate project portfolio", "Are you sure you want to duplicate this project portfolio?", GetName() + " - Copy", false), null));
            items.Add(portfolioMenuItem);

            // add inherited commands
            List<MenuCmdItem> parentitems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (parentitems != null && parentitems.Count > 0)
            {
                // The separator is added only when there are inherited commands to separate.
                items.Add(new MenuCmdItem("-", "", null, null, null, null));
                items.AddRange(parentitems);
            }

            return items;
        }

        /// <summary>
        /// Return list of menu cmd items applicable if no current record
        /// </summary>
        /// <param name="AppContext"></param>
        /// <returns></returns>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> items = new List<MenuCmdItem>();
            items.Add(new MenuCmdItem("New project portfolio", Images.ADD, this, typeof(PortfolioSet), null));
            return items;
        }

        /// <summary>
        /// Perform menu item
        /// </summary>
        /// <param name="sMenuText"></param>
        /// <returns></returns>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            // Defaults to the current record so Rename keeps it selected; Duplicate replaces it
            // with the new GUID, or "" when the copy fails.
            sNewRecordId = GetGUID();
            string sOldRecordId = GetGUID();
            string sNewName = GetName();
            string sUserId = (GlobalVars.UserLogin != null) ? GlobalVars.UserLogin.sUserId : "";

            switch (sMenuText)
            {
                case "Rename":
                    // Only a non-empty entered value replaces the name; a cancelled or empty
                    // prompt leaves the current name, which RenameAndUpdate treats as unchanged
                    // and skips the write.
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sNewName = MenuCmdItem.Prompt.sValue;
                    RenameAndUpdate(sNewName);
                    break;
                case "Duplicate":
                    // With no entered value the current name is passed on, so Duplicate makes that
                    // name unique instead of appending " - copy".
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sNewName = MenuCmdItem.Prompt.sValue;
                    sNewRecordId = Duplicate(sOldRecordId, sNewName);
                    break;
                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        /// <summary>
        /// Return list proir to adding built-in list
        /// </summary>
        /// <returns></returns>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> list = base.GetPropertyDescriptors();
            list.Add(new RecordsetPropertyDescriptor(this, "Name", "Name", 
                new Attribute[] 
                {
                    new CategorySorterAttribute("Name and Description", 1, 4),
                    new DescriptionAttribute("Project portfolio name"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(1)
                }));

            return list;
        }
    }
}
