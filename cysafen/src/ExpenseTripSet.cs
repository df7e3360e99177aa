// Adding code for expense trips


using System;
using System.Collections.Generic;

using System.ComponentModel;


using System.Data;
using System.Data.OleDb;


namespace cysafen {
/// <summary>
/// Wraps the ExpenseTrips table for the record framework in BaseDataSet. It supplies parameterized
/// OleDb commands for select, update, insert and delete, along with default values for new rows. It
/// also implements rename and duplicate, the context menus and how their commands are dispatched, a
/// date filter, grid columns and property-grid descriptors.
/// </summary>
public class ExpenseTripSet : BaseDataSet
{
    public ExpenseTripSet(GlobalVars gv)
        : base(gv)
    {
        // Table key used with Tables[sDbTable] throughout, including Duplicate and the unique-name
        // query.
        sDbTable = "ExpenseTrips";
        sDbNameColumn = "Name";
        sImageName = Images.RECORD_EXPTYPE_ENABLED;
        sDisplayName = "Expense type";
        sDisplayDesc = "Travel events where expenses were incurred";

        //SELECT, UPDATE, INSERT, DELETE commands
        SelectCommand = new OleDbCommand("SELECT * FROM ExpenseTrips ORDER BY Name", Connection);
        SelectCommand.CommandTimeout = 30;
        DataAdapter.SelectCommand = SelectCommand;

        //Stuff we will display
        bUIActionPropertiesRequiresAdmin = false;
        // Trips need no admin; the properties action is gated by the same right as expenses.
        nUIActionPropertiesRequiresRight = UserSet.UR_VIEW_EX;     // Same as expenses

        // OleDb binds ? placeholders by position, not by name. These eight parameters must
        // therefore stay in the same order as the SET list, with GUID last for the WHERE. Created
        // is not in the list, so updates keep the original creation time.
        UpdateCommand = new OleDbCommand(
            "UPDATE ExpenseTrips SET Modified = ?, " +
              "UserID = ?, Name = ?, Description = ?, Active = ?, StartDate = ?, " +
              "EndDate = ? " +
            "WHERE (GUID = ?)", Connection);

        // The fourth argument is the source column, so DataAdapter.Update reads each parameter's
        // value from that column of the changed row.
        UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
        UpdateCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
        UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
        // Active is sent as an integer even though InitRowEnd stores the string "1"; the provider
        // converts it when the command runs.
        UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
        UpdateCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
        UpdateCommand.Parameters.Add(new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));
        UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

        // Nine columns and nine placeholders; the parameters that follow must match this column
        // order one for one.
        InsertCommand = new OleDbCommand(
            "INSERT INTO ExpenseTrips " +
            "([GUID], [Created], [Modified], [UserID], [Name], [Description], " +
              "[Active], [StartDate], [EndDate]) " +
            "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);

        InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
        InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
        InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
        InsertCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
        InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
        InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
        InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
        InsertCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
        InsertCommand.Parameters.Add(new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));

        // Deletes are keyed only on GUID, so each row needs its GUID filled before
        // DataAdapter.Update runs.
        DeleteCommand = new OleDbCommand(
            "DELETE FROM ExpenseTrips WHERE ([GUID] = ?)", Connection);

        DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

        //Indicate that the insert, update, and delete commands
        //should be executed for each row of the DataTable modified in a container.
        DataAdapter.SelectCommand = SelectCommand;
        // With all four commands on the adapter, Update picks insert, update or delete for each
        // row from its RowState.
        DataAdapter.UpdateCommand = UpdateCommand;
        DataAdapter.InsertCommand = InsertCommand;
        DataAdapter.DeleteCommand = DeleteCommand;
    }

    /// <summary>
    /// Returns a new ExpenseTripSet on the same GlobalVars rather than a plain BaseDataSet.
    /// </summary>
    protected override BaseDataSet CreateInstance()
    {
        return new ExpenseTripSet(this.GlobalVars);
    }

    //Initializes but does not save the record, derived classes should initialize their
    //additional fields and call base.InitRowEnd
    public override void InitRowEnd(ref DataRow NewRow)
    {
        //initialize some things to sensible defaults
        string NowStr = DateTime.Now.ToString();
        // Start and end both get the same moment, stored as a culture-formatted DateTime.Now
        // string, until the user edits them.
        NewRow["StartDate"] = NowStr;
        NewRow["EndDate"] = NowStr;
        // New trips start active; the Active property shows this as Yes through YesNoConverter.
        NewRow["Active"] = "1";
    }

    /// <summary>
    /// A null or empty id is rejected at once; otherwise the result is true only when
    /// GetExpenseTripSet(id, false) returns a set.
    /// </summary>
    public bool VerifyExpenseTripId(string sExpenseTripId)
    {
        if (string.IsNullOrEmpty(sExpenseTripId))
        {
            return false;
        }
        if (GetExpenseTripSet(sExpenseTripId, false) != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Renames the current row and saves it immediately through Update.
    /// </summary>
    public void RenameAndUpdate(string sNewName)
    {
        string sOldName = GetName();

        // The comparison ignores case, so renaming "Paris" to "PARIS" returns here and nothing is
        // saved.
        if (String.Compare(sOldName, sNewName, true) == 0)
            return;  // Nothing to change

        // Can't rename to blank, so duplicate instead
        //
        if (string.IsNullOrEmpty(sNewName))
        {
            // A blank name becomes the old name plus " - copy", for example "Paris - copy", and
            // then passes through QueryUniqueName like any other name.
            sNewName = sOldName + " - copy";
        }

        // Force a unique name
        sNewName = new ExpenseTripSet(this.GlobalVars).QueryUniqueName(sNewName);

        SetValue("Name", sNewName);
        Update();
    }


    /// <summary>
    /// Copies row 0 of this set into a new record and saves it. Returns the new GUID, or "" when
    /// there is no source row or no new row was created.
    /// </summary>
    public string Duplicate(string sNewName)
    {
        string sNewGuid = "";

        // Make sure we are good
        //
        DataTable dt = Tables[sDbTable];
        // Without a loaded table there is nothing to copy.
        if (dt == null)
            return "";

        // An empty table also has no row 0 to copy from.
        if (dt.Rows.Count == 0)
            return "";

        // Force a unique name
        sNewName = new ExpenseTripSet(this.GlobalVars).QueryUniqueName(sNewName);

        // Top-level duplicating is easy, just do it ourselves
        //
        // We need a place to put this:
        //
        ExpenseTripSet TmpRecordset = new ExpenseTripSet(this.GlobalVars);
        // The new row is created in a separate set so this set's row stays untouched; that row is
        // then read back from TmpRecordset's own table.
        sNewGuid = TmpRecordset.CreateRecord();
        dt = TmpRecordset.Tables[TmpRecordset.sDbTable];
        if (dt == null || dt.Rows.Count == 0)
            return "";

        // Put all of the data from this record into the new one.
        //
        // Build new Creation and Modified dates
        DateTime ThisMoment;
        ThisMoment = DateTime.Now;
        // Short date plus long time, both in the current culture, written into Created and
        // Modified below.
        String sNowTime = ThisMoment.ToShortDateString() + " " + ThisMoment.ToLongTimeString();

        // Make the name unique for the new record:
        //
        BaseDataSet temp = new BaseDataSet(this.GlobalVars);
        // Second uniqueness pass, using the overload that also takes the new GUID and the table
        // name.
        sNewName = temp.QueryUniqueName(sNewName, sNewGuid, this.sDbTable);

        // Change the data:
        //
        dt.Rows[0].ItemArray = Tables[sDbTable].Rows[0].ItemArray;

        // And put the values we want into the cells:
        //
        dt.Rows[0]["GUID"] = sNewGuid;
        // The ItemArray copy also brought over the source's GUID and timestamps; the GUID was
        // reset just above, and these lines stamp both dates with the current time.
        dt.Rows[0]["Created"] = sNowTime;
        dt.Rows[0]["Modified"] = sNowTime;
        // The name is set through TmpRecordset so it lands on that set's current row.
        TmpRecordset.SetValue("Name", sNewName);

        // Save the record:
        //
        TmpRecordset.Update();

        // Return the new GUID, cuz some callers might want it....
        //
        return TmpRecordset.GetGUID();

    }


    //Virtual function defined in the BaseDataSet
    public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
    {
        //Dynamically create our main menu items
        List<MenuCmdItem> MenuStrings = new List<MenuCmdItem>();

        // Need to have records to do this
        //
        if (HasRecord() == false)
            return MenuStrings;

        // See if this is the same record as selected...
        //
        bool bSame;
        if (SelectedRecordset != null)
            bSame = (!(String.Compare(SelectedRecordset.sDbTable, "ExpenseTrips", true) != 0));   // true is good 
        else
            bSame = false;

        // Menu Item
        MenuCmdItem RootMenuCmdItem = new MenuCmdItem("Expense trips: " + GetName(), Images.RECORD_EXPTYPE_ENABLED);

        // Properties shows this record's fields, with the selected recordset passed alongside.
        RootMenuCmdItem.Items.Add(new MenuCmdItem("Properties", // MenuText
                                                 Images.PROPERTIES_ENABLED,
                                                 SelectedRecordset,         // Recordset - selected table
                                                 this));              // Display properties of this record

        // Passing the type lets the handler create a new ExpenseTripSet record.
        RootMenuCmdItem.Items.Add(new MenuCmdItem("New expense trip", Images.ADD, this, typeof(ExpenseTripSet)));

        // The prompt is pre-filled with the current name; PerformMenuItem reads the entered value
        // from Prompt.sValue.
        RootMenuCmdItem.Items.Add(new MenuCmdItem("Rename",
                                                 null,
                                                 SelectedRecordset,
                                                 this,
                                                 Prompt.PromptForValue("Rename Expense Trip",
                                                                 "Enter a new name to proceed.",
                                                                 GetName())));

        // There is no "Delete" case in PerformMenuItem, so after this confirmation the command
        // goes to base.PerformMenuItem.
        RootMenuCmdItem.Items.Add(new MenuCmdItem("Delete",
                                                 Images.DELETE,
                                                 SelectedRecordset,
                                                 this,
                                                 Prompt.SimpleYesNoConfirmation("Delete Expense Trip",
                                                     String.Format("Are you sure you want to delete the expense trip?\r\n" +
                                                         "    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", this.GetName()))));

        // Suggests the current name plus " - Copy"; the uniqueness passes in Duplicate still
        // adjust it if that name already exists.
        RootMenuCmdItem.Items.Add(new MenuCmdItem("Duplicate",
                                                 null,
                                                 SelectedRecordset,
                                                 this,
                                                 Prompt.PromptForValue("Duplicate Expense Trip",
                                                                 "Are you sure you want to duplicate this expense trip?\r\nEnter a new name to proceed.",
                                                                 GetName() + " - Copy")));

        // A "-" item acts as a separator at the end of the submenu.
        RootMenuCmdItem.Items.Add(new MenuCmdItem("-", "", null, (BaseDataSet)null));

        MenuStrings.Add(RootMenuCmdItem);

        // Base items follow after another separator, but only when the base returns at least one.
        List<MenuCmdItem> temp = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
        if (temp != null && temp.Count > 0)
        {
            MenuStrings.Add(new MenuCmdItem("-", "", null, (BaseDataSet)null));
            MenuStrings.AddRange(temp);
        }

        return MenuStrings;
    }

    /// <summary>
    /// With no record selected, the only action offered is creating a trip.
    /// </summary>
    public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
    {
        List<MenuCmdItem> MenuStrings = new List<MenuCmdItem>();
        MenuStrings.Add(new MenuCmdItem("New expense trip", Images.ADD, this, typeof(ExpenseTripSet)));

        return MenuStrings;
    }

    /// <summary>
    /// Handles Duplicate and Rename here and sends every other menu text to the base. sNewRecordId
    /// starts as the current GUID.
    /// </summary>
    public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
    {
        PostProcessMenuCmdItem = null;

        sNewRecordId = GetGUID();
        string guid = GetGUID();
        string sName = GetName();

        switch (sMenuText)
        {
            case "Duplicate":

                // The prompt value is used only when one was entered and it is non-empty;
                // otherwise the current name is used and made unique inside Duplicate.
                if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered == true && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                {
                    sName = MenuCmdItem.Prompt.sValue;
                }

                // On success this is the new record's GUID; if duplication fails it is "".
                sNewRecordId = Duplicate(sName);

                return;

            case "Rename":

                // If nothing is entered, the current name is passed on, and RenameAndUpdate treats
                // that as no change.
                if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered == true && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                {
                    sName = MenuCmdItem.Prompt.sValue;
                }

                RenameAndUpdate(sName);
                return;
        }

        // Menu texts not handled above reach the base, which also sets both out parameters.
        base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);


    }


    //Builds a complete where clause based upon the display options
    public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
    {

        string sWhere = "";

        // See if the master "remove filter" option has been selected, 
        // in which case we will return ""
        //
        string sRemoveFilter = DisplayOptions.GetFilterValue("Remove filter");
        // "Unfiltered" is matched without regard to case and clears all filtering by returning an
        // empty clause.
        if (!String.IsNullOrEmpty(sRemoveFilter) && String.Compare(sRemoveFilter, "Unfiltered", true) == 0)
        {
            return "";
        }

        // Start date range 
        //
        DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Date range"), "ExpenseTrips.StartDate", ref sWhere);

        //Everything added
        return sWhere;

    }

    /// <summary>
    /// The base grid setup is kept, but the default sort becomes Name in ascending order.
    /// </summary>
    public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
    {
        GridColumns gcs = base.InitializeGridColumns(Options);
        gcs.sSortDbColumn = "ExpenseTrips.[Name]";   // default sort field
        gcs.bSortAscending = true;          // default sort dir
        return gcs;
    }

    override public List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
    {
        // All columns are built from the property descriptors, so the Name, Description and Active
        // entries below are included.
        return CreateGridColumnsFromPropertyDescriptors();
    }

    override public List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
    {
        // Name is added on top of the base defaults.
        List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

        // Add any custom grid columns from this class to the default list
        //
        FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ExpenseTrips.[Name]");

        return DefaultGridColumns;
    }


    //Allows the derived classes to be the master of the property grid arguments
    public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
    {
        // Defers to the base for reading property values.
        return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
    }

    public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
    {
        base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
    }

    public override bool GetPropertyReadOnly(string sDbColumn)
    {
        // Every column is editable in the property grid.
        return false;	//so the user can fix it
    }

    public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
    {
        return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
    }

    //Allows the derived classes to control visibility of the controls
    public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
    {
        // Name, Description and Active share one category and appear in the order 1, 2, 3.
        List<RecordsetPropertyDescriptor> pds = base.GetPropertyDescriptors();

        pds.Add(new RecordsetPropertyDescriptor(this, "Name", "Name", new Attribute[]
		{
            new CategorySorterAttribute("Name and Description", 1, 5), 
            new DescriptionAttribute("Expense type name"), 
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(1)
		}));

        pds.Add(new RecordsetPropertyDescriptor(this, "Description", "Description", new Attribute[]
		{
            new CategorySorterAttribute("Name and Description", 1, 5), 
            new DescriptionAttribute("Expense type name"), 
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(2)
		}));

        // Active is typed as Boolean and shown through YesNoConverter, which matches the "1" that
        // InitRowEnd stores.
        pds.Add(new RecordsetPropertyDescriptor(this, "Active", "Active", new Attribute[]
		{
            new CategorySorterAttribute("Name and Description", 1, 5), 
            new DescriptionAttribute("Is the job in progress"), 
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(3),
            new ColumnValueTypeAttribute(typeof(Boolean)),
            new TypeConverterAttribute(typeof(YesNoConverter))
		}));

        return pds;
    }


}

}
