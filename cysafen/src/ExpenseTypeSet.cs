using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Data;

namespace cysafen
{

/// <summary>
/// Transaction types.
/// <para>Create date: 02-JAN-2013.</para>
/// <para>Last modified date: 20-JAN-2023.</para> 
/// </summary> 
/// <seealso cref="ExpensetypesRecord">ExpensetypesRecord</seealso>	
public class ExpenseTypeSet : BaseDataSet
	{
	#region METHODS
	/// <summary>Class constructor.
	/// <para>Last modified date: 20-JAN-2023.</para> 
	/// </summary>	
	/// <param name="gv">Global variables reference.</param>	
	public ExpenseTypeSet(cysafen.GlobalVars gv) : 
	 base(gv)
	 	{
		sDbTable = "ExpenseTypes";
		sDbNameColumn = "Name";
		sImageName = Images.RECORD_EXPTYPE_ENABLED;
		sDisplayName = "Expense type";
		sDisplayDesc = "Classification type for expenses";

        // Rows load sorted by name, so Rows[0], which Duplicate copies, is the alphabetically
        // first loaded type.
        SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM ExpenseTypes ORDER BY Name", Connection);
        SelectCommand.CommandTimeout = 30;
        DataAdapter.SelectCommand = SelectCommand;

        // Adapter UPDATE command
        this.UpdateCommand = new System.Data.OleDb.OleDbCommand("UPDATE ExpenseTypes SET Modified = ?, Name = ? WHERE (GUID = ?)", Connection);
        // OLE DB binds ? placeholders by position, not by name, so these parameters must stay in
        // the order Modified, Name, GUID, as they appear in the SQL. Created is not in the UPDATE,
        // so an edit never rewrites it.
        this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
        this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
        this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

        // Adapter INSERT command
        this.InsertCommand = new System.Data.OleDb.OleDbCommand("INSERT INTO ExpenseTypes ([GUID], [Created], [Modified], [Name]) VALUES (?, ?, ?, ?)", Connection);
        // Also positional: GUID, Created, Modified, Name, matching the column list of the INSERT.
        this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));
        this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Created", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created"));
        this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
        this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
		
		// DELETE command
		this.DeleteCommand = new System.Data.OleDb.OleDbCommand("DELETE FROM ExpenseTypes WHERE ([GUID] = ?)", Connection);
        // The GUID alone picks the row to delete.
        this.DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

        // Attach the commands to the Adapter
        DataAdapter.SelectCommand = SelectCommand;
		DataAdapter.UpdateCommand = UpdateCommand; 
		DataAdapter.InsertCommand = InsertCommand;
		DataAdapter.DeleteCommand = DeleteCommand;
		}	// End of Class constructor
	
	
	/// <summary>
	/// Create a new instance of itself so that SelectedRecordset isn't overwritten.
	/// <para>Create date: 08-FEB-2013.</para>
	/// <para>Last modified date: 27-JAN-2023.</para> 
    /// </summary>	
    protected override BaseDataSet CreateInstance()
		{
		// A fresh set that shares only GlobalVars, so work done through it leaves this set's
		// loaded rows untouched.
		return new ExpenseTypeSet(GlobalVars);
		}


	/// <summary>
	/// Override this method to take action whenever a new row is created.
	/// <para>Create date: 02-JAN-2013.</para>
	/// <para>Last modified date: 27-DEC-2014.</para>  
	/// </summary>	
	/// <param name='NewRow'>The new data row reference.</param>	
	public override void InitRowEnd(ref DataRow NewRow) 	
		{
		}	// End of method InitRowEnd    


	/// <summary>
	/// Try to find an ExpenseTypeId from the table for the first row.
	/// <para>Create date: 10-JAN-2013.</para>
	/// <para>Last modified date: 27-DEC-2014.</para>  
	/// </summary>	
	/// <seealso cref="cysafen.ExpenseTypeSet">ExpenseTypeSet</seealso>
	public string GetFirstExpenseTypeId()
		{
		DataTable TransactionTypeTable;
		TransactionTypeTable = Tables[sDbTable];
		// A missing or empty table yields "" rather than an exception.
		if (TransactionTypeTable == null)
			{
			return "";
			}

		if (TransactionTypeTable.Rows.Count <= 0)
			{
			return "";
			}

		return GetValue("GUID");
		}	// End of method GetFirstExpenseTypeId


	/// <summary>
	/// Return a record GUID from a name, or return an empty string if it can't be found or cannot be created.
	/// <para>Create date: 02-JAN-2013.</para>
	/// <para>Last modified date: 12-MAY-2020.</para>  
    /// </summary>	
    /// <param name='sName'>Name (if omitted or not found, use the first in the dataset).</param>	
    /// <param name='bCreate'>Create a new record with that name if it can't be found.</param>	
    /// <returns>String. The record GUID.</returns>	
    /// <seealso cref="GetFirstExpenseTypeId">GetFirstExpenseTypeId</seealso>
	public string GetExpenseTypeIdByName(string sName, bool bCreate)
		{
		string sGUID;
		sGUID = QueryByName(sName);
		if ((sGUID == null || sGUID.Length == 0) && bCreate == true)
			{
			// This path returns straight after writing the new record, so it never reaches the
			// first-record fallback below.
			sGUID = CreateRecord();
			SetValue("Name", sName);	// Set in memory...
			Update();	// Write to disk...
			return sGUID;	
			}

		// When no name matches and bCreate is false, this falls back to the first loaded record.
		// The GUID returned may then belong to a type with another name, and it is "" only when
		// the table is missing or empty.
		if (sGUID == null || sGUID.Length == 0)
			{
			sGUID = GetFirstExpenseTypeId();
			}

		return sGUID;
		}	// End of method GetExpenseTypeIdByName


	/// <summary>
	/// Add a new name for Rename.
	/// <para>Create date: 10-JAN-2013.</para>
	/// <para>Last modified date: 20-JAN-2023.</para>  
	/// </summary>	
	/// <param name='sNewName'>New name.</param>	
	/// <seealso cref="cysafen.ExpenseTypeSet">ExpenseTypeSet</seealso>
	public void RenameAndUpdate(string sNewName)
		{
		string sOldName;
		sOldName = GetName();
		// The compare ignores case, so renaming "Travel" to "travel" counts as no change and
		// nothing is written.
		if (String.Compare(sOldName, sNewName, true) == 0)	// Make sure it's different...
			{
			return;
			}

		// If no name entered, auto create one...
		if (String.IsNullOrEmpty(sNewName))
			{
			// For example, "Travel" with an empty new name becomes "Travel - copy" before the
			// uniqueness check.
			sNewName = sOldName + " - copy";
			}

		// Rename, if possible...
		//
		sNewName = (new ExpenseTypeSet(GlobalVars)).QueryUniqueName(sNewName);

		// Use SetValue and Update to preserve logging...
		//
		SetValue("Name", sNewName);
		// The write goes through the UPDATE command, which sets only Modified and Name for this
		// GUID.
		Update();	// Write to disk...
		}	    // End of method RenameAndUpdate


	/// <summary>
 	/// Create a new record and duplicate.
 	/// <para>Create date: 10-JAN-2013.</para>
 	/// <para>Last modified date: 20-JAN-2023.</para>  
 	/// </summary>	
 	/// <param name='sNewName'>New name (Default: Name - copy)</param>	
 	/// <returns>Record GUID of the new record.</returns>
 	/// <seealso cref="cysafen.ExpenseTypeSet">ExpenseTypeSet</seealso>
 	public string   Duplicate(string sNewName)
	        {
	        // Get the template datatable...
	        DataTable TemplateTable;
	        TemplateTable = Tables[sDbTable];
	        if (TemplateTable == null)
	            {
	            return "";
	            }

	        // Only the first row of this set's table serves as the template. With none loaded
	        // there is nothing to copy, and nothing is written.
	        if (TemplateTable.Rows.Count == 0)
	            {
	            return "";
	            }

	        // Duplicate the name, if possible...
	        //
	        sNewName = (new ExpenseTypeSet(GlobalVars)).QueryUniqueName(sNewName);

	        // Create a new dataset.  Use the default GUID...
	        //
	        ExpenseTypeSet NewExpenseTypeSet = new ExpenseTypeSet(GlobalVars);
	        // CreateRecord adds the row that the copy below fills. If the new set has no row, the
	        // duplicate is abandoned and "" is returned.
	        string UAGUID = NewExpenseTypeSet.CreateRecord();
	        DataTable NewTable = NewExpenseTypeSet.Tables[NewExpenseTypeSet.sDbTable];
	        if (NewTable == null || NewTable.Rows.Count == 0)
	            {
	            return "";
	            }

	        // Set date constraints...
	        //
	        DateTime TimeNow;
	        // Both timestamps are text in the current culture's short-date and long-time formats,
	        // so they carry whole seconds only.
	        TimeNow = new DateTime();
	        TimeNow = DateTime.Now;
	        string sDateTimeNow = TimeNow.ToShortDateString() + " " + TimeNow.ToLongTimeString();

	        // Give the name a unique alias (just in case)...
	        //
	        BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
	        // A second uniqueness check, this time given the new record's GUID and the table name.
	        sNewName = BaseDataSet.QueryUniqueName(sNewName, UAGUID, sDbTable);

	        // Copy the data into the new table row...
	        // Overwrite the GUID with the one generated by the dataset...
	        //
	        NewTable.Rows[0].ItemArray = TemplateTable.Rows[0].ItemArray;
	        // The ItemArray copy above also brings over the template's GUID, Created and Modified,
	        // so these three assignments must stay after it. Otherwise the new row would carry the
	        // template's key and dates.
	        NewTable.Rows[0]["GUID"] = UAGUID;
	        NewTable.Rows[0]["Created"] = sDateTimeNow;
	        NewTable.Rows[0]["Modified"] = sDateTimeNow;


			// Set the name...
			//
			NewExpenseTypeSet.SetValue("Name", sNewName);
			// Name is set only after the copy, because the copy wrote the template's name into the
			// row.
			NewExpenseTypeSet.Update();

	        // Returns the GUID of the copy, not of this record. PerformMenuItem hands it back as
	        // the new record ID.
	        return NewExpenseTypeSet.GetGUID();
	        }	// End of method Duplicate


	/// <summary>
	/// Create context menus for this dataset.
	/// </summary>	
    /// <param name='SelectedRecordset'>Selected recordset.</param>
    /// <param name='AppContext'>Protocol context.</param>
    /// <seealso cref="AppContext">AppContext</seealso>
	public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
		{
		List<MenuCmdItem> SingleRecordMenuCmdItems = new List<MenuCmdItem>();

		// Must have a proper record...
		if (!HasRecord())
			{
			// When there is no current record the menu is empty, without even the base items.
			return SingleRecordMenuCmdItems;
			}

		// Some values are used in multiple places...
		string sMenuText;
		sMenuText = "Expense type: " + GetName();
		// The table name is compared in lower case, so any casing of "ExpenseTypes" lets an admin
		// see the admin menu.
		bool bExpenseTypesSelected = (SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "expensetypes");
		bool bAdmin = (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin);

		// Create main cascading menu (generates its own unique ID)...
		MenuCmdItem ExpenseTypeMenuCmdItem;
		ExpenseTypeMenuCmdItem = new MenuCmdItem(sMenuText, Images.RECORD_EXPTYPE_ENABLED);

		// Create inner items in the menu...
		ExpenseTypeMenuCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
		ExpenseTypeMenuCmdItem.Items.Add(new MenuCmdItem("New expense type", Images.ADD, this, typeof(ExpenseTypeSet)));
		// The prompt is prepared when the menu is built and offers the current name as its
		// default.
		ExpenseTypeMenuCmdItem.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, 		
		    Prompt.PromptForValue("Rename Expense Type", "Enter a new name to proceed.", GetName())));
		ExpenseTypeMenuCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, 
		    Prompt.SimpleYesNoConfirmation("Delete Expense Type", 
		    String.Format("Are you sure you want to delete the expense type?\r\n    {0}\r\n" + "\r\n" + 
		        "This cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()))));


		// The suggested default is the name plus " - Copy". The name is still made unique before
		// saving.
		ExpenseTypeMenuCmdItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this,
		    Prompt.PromptForValue("Duplicate Expense Type", "Are you sure you want to duplicate this expense type?\r\nEnter a new name to proceed.", GetName() + " - Copy")));


		// Add the submenu to the current menu...
		SingleRecordMenuCmdItems.Add(ExpenseTypeMenuCmdItem);

		// Admin extensions...
		if (bExpenseTypesSelected == true)
			{
			// Admin-only functionality...
			if (bAdmin == true)
				{
				// Create main cascading menu (generates its own unique ID)...
				MenuCmdItem AdminMenuCmdItem;
				AdminMenuCmdItem = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);

				// Create inner items in the menu...
				AdminMenuCmdItem.Items.Add(new MenuCmdItem("Expense accounts", Images.RECORD_ACCOUNT_ENABLED, this, "ShowExpenseAccountsGridView"));
				AdminMenuCmdItem.Items.Add(new MenuCmdItem("Expense templates", "", this, "ShowExpenseTemplateGridView"));

				// Add the submenu to the current menu...
				SingleRecordMenuCmdItems.Add(AdminMenuCmdItem);
				}
			}

		// Call the base method...
		List<MenuCmdItem> SingleRecordBaseCmdItemList;
		SingleRecordBaseCmdItemList = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
		// The separator goes in only when the base class contributes items, so the menu never ends
		// with a bare separator.
		if (SingleRecordBaseCmdItemList != null && SingleRecordBaseCmdItemList.Count > 0)
			{
			SingleRecordMenuCmdItems.Add(new MenuCmdItem("-", ""));
			SingleRecordMenuCmdItems.AddRange(SingleRecordBaseCmdItemList);
			}

		// Return the completed menu...
		return SingleRecordMenuCmdItems;
		}	// End of method GetSingleRecordMenuCmdItems


	/// <summary>
	/// Create context menus for this dataset if no records are selected.
	/// </summary>	
    /// <param name='AppContext'>Protocol context.</param>
	public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
		{
		return new List<MenuCmdItem>() 
		    {
		    // Option to create a new item...
		    new MenuCmdItem("New expense type", Images.ADD, this, typeof(ExpenseTypeSet))
		    };
		}	// End of method GetNonRecordMenuCmdItems


	/// <summary>This virtual method is called when the user clicks any Menu item.
	/// <para>Create date: 10-JAN-2013.</para>
	/// <para>Last modified date: 20-JAN-2023.</para> 
	/// </summary>	
	/// <param name='sMenuText'>The menu text.</param>	
    /// <param name='MenuCmdItem'>Original menu command to create this menu item (with info).</param>	
    /// <param name='AppContext'>Protocol context.</param>
	/// <param name='sNewRecordId'>Optional return new record ID (or empty ID if not used).</param>	
	/// <param name='PostProcessMenuCmdItem'>Optional return MenuCmdItem to be used as a post-process instruction (or null if not used).</param>	
	/// <seealso cref="cysafen.AppContext">AppContext</seealso>
	/// <seealso cref="cysafen.MenuCmdItem">MenuCmdItem</seealso>
    public override void  PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
        // Set defaults...
        PostProcessMenuCmdItem = null;
        // Defaults to the current record. Rename keeps it, while Duplicate replaces it with the
        // copy's GUID, or "" on failure.
        sNewRecordId = GetGUID();
        string sGUID;
        sGUID = GetGUID();
        string sName;
        sName = GetName();
        switch (sMenuText)
            {
            case "Duplicate":
				// Check for a value - don't abort if not found...
				if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered == true && String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue) == false)
					{
					// Without an entered value the current name is used, and Duplicate still saves
					// a uniquely named copy.
					sName = MenuCmdItem.Prompt.sValue;
					}

                sNewRecordId = this.Duplicate(sName);
                break;

            case "Rename":
				// Check for a value - don't abort if not found...
				if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered == true && String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue) == false)
					{
					// Without an entered value the current name is passed, which RenameAndUpdate
					// treats as no change.
					sName = MenuCmdItem.Prompt.sValue;
					}

                this.RenameAndUpdate(sName);
                break;


            // Default action...
            default:
                // Properties, New expense type, Delete and the admin items are handled here.
                base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                break;
        }
    }	// End of method PerformMenuItem


	/// <summary>
	/// Build a Where clause according to the current filter settings.
	/// <para>Create date: 13-JAN-2013.</para>
	/// <para>Last modified date: 11-FEB-2019.</para>  
    /// </summary>	
    /// <param name='DisplayOptions'>Display options to use.</param>	
    /// <returns>String. Return the Where clause.</returns>	
    public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
		// Build the where clause based on the display options.
		//
		string sWhereClause;
		// Stays empty when no Created range is set, meaning no filter.
		sWhereClause = "";

		// Don't continue if "remove filter" is checked...
		string sRemoveFilters;
		sRemoveFilters = DisplayOptions.GetFilterValue("Remove filter");
		// "Unfiltered" matches in any case and drops every filter, including the Created range.
		if (!String.IsNullOrEmpty(sRemoveFilters) && String.Compare(sRemoveFilters, "Unfiltered", true) == 0)
			{
			return "";
			}


		// Created...
		//
		DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "ExpenseTypes.Created", ref sWhereClause);


		// Return the final result...
		//
		return sWhereClause;
		}	// End of BuildWhereClause method


	/// <summary>
	/// Initialize the Grid and Column controls.
	/// <para>Create date: 12-FEB-2013.</para>
	/// <para>Last modified date: 10-FEB-2019.</para>  
    /// </summary>	
    /// <seealso cref="GridColumns">GridColumns</seealso>	
    /// <seealso cref="RecordsetGridDisplayOptions">RecordsetGridDisplayOptions</seealso>	
    public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
	        {
	        // Create the new gridview...
	        //
	        GridColumns NewGridColumns;
	        NewGridColumns = base.InitializeGridColumns(Options);

	        // Initial sort order...
	        NewGridColumns.sSortDbColumn = "ExpenseTypes.[Name]";
	        // The sort column uses the same qualified form as the Name column that
	        // GetDefaultGridColumns adds.
	        NewGridColumns.bSortAscending = true;

	        // Return this result...
	        //
	        return NewGridColumns;
	        }   // End of method InitializeGridColumns


	/// <summary>
	/// Get all GridColumn instances.
	/// <para>Create date: 12-FEB-2013.</para>
	/// <para>Last modified date: 09-FEB-2019.</para>  
    /// </summary>	
    /// <param name='DisplayOptions'>Display options to use.</param>	
    /// <returns>List of all possible grid columns.</returns>	
    /// <seealso cref="DisplayOptions">DisplayOptions</seealso>	
    /// <seealso cref="GridColumn">GridColumn</seealso>	
    /// <seealso cref="RecordsetPropertyDescriptor">RecordsetPropertyDescriptor</seealso>	
    public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
        // Enumerate all properties and associate each one with a grid column...
        //
        return CreateGridColumnsFromPropertyDescriptors();
        }   // End of method GetAllGridColumns


	/// <summary>
	/// Present the columns to the user in a default order.
	/// <para>Create date: 12-FEB-2013.</para>
	/// <para>Last modified date: 11-FEB-2019.</para>  
    /// </summary>	
    /// <param name='AllGridColumns'>All available columns (for reference).</param>	
    /// <param name='DisplayOptions'>Display options to use.</param>	
    /// <returns>List of currently visible grid columns in default order.</returns>	
    /// <seealso cref="DisplayOptions">DisplayOptions</seealso>	
    /// <seealso cref="GridColumn">GridColumn</seealso>	
    public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
        // Call inherited...
        //
        List<GridColumn> DefaultColumns;
        DefaultColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

        // Add the name column...
        FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "ExpenseTypes.[Name]");

        // Return this result...
        //
        return DefaultColumns;
        }   // End of method GetDefaultGridColumns 


	/// <summary>
	/// Get a property value out of this dataset.
    /// </summary>
	/// <param name='DisplayOptions'>Display options to use.</param>	
	/// <param name='sDbColumn'>The Db column name.</param>
    /// <returns>The object. Object type depends upon the column.</returns>	
    /// <seealso cref="BaseDisplayOptions">BaseDisplayOptions</seealso>	
	public override object  GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
		// Default...
		//
		return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
		}   // End of method GetPropertyObjectValue


	/// <summary>
	/// Set a property value in this dataset.  The DbColumn is assumed to be one of the result columns from the datatable.
    /// </summary>
	/// <param name='DisplayOptions'>Display options to use.</param>	
	/// <param name='sDbColumn'>The Db column name.</param>
    /// <param name='obj'>The object. Object type depends upon the column.</param>	
    /// <seealso cref="BaseDisplayOptions">BaseDisplayOptions</seealso>	
	public override void  SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
		{
		// Default...
		//
		base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
		}   // End of method SetPropertyObjectValue


	/// <summary>
	/// For a given column, return whether the list of values is read only or should be editable.
    /// </summary>
	/// <param name='sDbColumn'>The Db column name.</param>
	/// <returns>Returns TRUE if the property should appear as read-only, FALSE otherwise.</returns>
    public override bool GetPropertyReadOnly(string sDbColumn)
		{
		// Fast...
		//
		return false;
		}   // End of method GetPropertyReadOnly


	/// <summary>
	/// For a given column, return the list of combo box values.
	/// <para>Create date: 03-FEB-2013.</para>
	/// <para>Last modified date: 11-FEB-2019.</para>
	/// </summary>	
	/// <param name='sDbColumn'>The DB column name.</param>
	/// <param name='bAddAllOption'>Allow the user to select a 'All' choice.</param>	
	/// <param name='bAddNoneOption'>Allow the user to select a 'None' choice.</param>	
	/// <returns>Returns a populated StandardValuesCollection, including "All" and "None" if appropriate.</returns>
	/// <seealso cref="TypeConverter.StandardValuesCollection">StandardValuesCollection</seealso>	
    public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices
       (string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
       {
        // Let the base do the work if it can...
        // If it returns a result, it got the job done...
        //
        return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }   // End of method GetPropertyComboBoxListChoices


	/// <summary>
	/// Create the list of property descriptors required to show all properties for the dataset record.
	/// <para>Create date: 12-SEP-2014.</para>
    /// <para>Last modified date: 11-FEB-2019.</para> 
    /// </summary>
	/// <returns>One PropertyDescriptor for each property in this dataset object.</returns>
	/// <seealso cref="RecordsetPropertyDescriptor">RecordsetPropertyDescriptor</seealso>
	public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
		// Create a local instance.
		//
		List<RecordsetPropertyDescriptor> LocalPropertyDescriptors = base.GetPropertyDescriptors();


		// Build a list of properties with visible attributes...
		//
		// Check for admin...
		bool bAdmin;
		bAdmin = (GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin == true);


		// Name...
		//
		LocalPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name", 
				new Attribute[]
				{
				new CategorySorterAttribute("Name and Description", 1, 5),
				new System.ComponentModel.DescriptionAttribute("Expense type name"),
			    new System.ComponentModel.BrowsableAttribute(true),
			 	new PropertyOrderAttribute(1),
				}
				));


		// Return the completed list...
		//
		return LocalPropertyDescriptors;
		}	// End of method GetPropertyDescriptors

	#endregion	// End of METHODS
	}	// End of ExpenseTypeSet class


}	// End of namespace
