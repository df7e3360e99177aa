/*
 * Maps the Roles table, one row per role with a name, a description and client and salary rates,
 * onto the base record framework. It uses positional OLE DB commands attached to a shared
 * DataAdapter. Query narrows the adapter's select to a GUID and refills it, while GetBillingRates
 * and VerifyRoleId look up a given role id through base-class helpers. Menu, filter, grid and
 * property-grid overrides supply the role-specific entries and pass everything else to the base
 * class.
 */
namespace cysafen
{
    using cysafen;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;

	/// <summary>
	/// Each instance works on the Roles table, and CreateInstance builds new RoleSet objects that
	/// share the same GlobalVars.
	/// </summary>
	public class RoleSet : BaseDataSet
    {
		public RoleSet( GlobalVars gv ) : base( gv ) 
		{
			sDbTable      = "Roles" ;
            sDbNameColumn = "Name" ;
            // Unlike ReportSet, this set turns on bEnsureUniqueName and supplies an sAllItems
            // label.
            bEnsureUniqueName = true ;
            sImageName    = Images.RECORD_ROLE_ENABLED ;
            sDisplayName  = "Role" ;
            sDisplayDesc  = "Type of work an employee performs" ;
            sDbOrderBy    = "Roles.[Name]" ;
            sAllItems     = "All roles" ;

			// The default select lists every role by Name, the same order as sDbOrderBy and the
			// grid sort set in InitializeGridColumns.
			SelectCommand = new OleDbCommand("SELECT * FROM Roles ORDER BY Name", Connection);
			SelectCommand.CommandTimeout = 30 ;
			DataAdapter.SelectCommand = SelectCommand ;

            // UserSet is the only type listed in InterestedTypes.
            InterestedTypes             = new List<Type>() ;
            InterestedTypes.Add(typeof(UserSet)) ;
            
            // Placeholders are bound by position: the SET columns in order, then GUID for the
            // WHERE clause, so the order of the Add calls must mirror the SQL text. Both rates use
            // the OLE DB Currency type.
            UpdateCommand = new OleDbCommand("UPDATE Roles SET Modified = ?, [Name] = ?, Description = ?, ClientRate = ?, SalaryRate = ? WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) ) ;
			UpdateCommand.Parameters.Add( new OleDbParameter( "Name", OleDbType.VarWChar, 255, "Name" ) ) ;
			UpdateCommand.Parameters.Add( new OleDbParameter( "Description", OleDbType.VarWChar, 255, "Description" ) ) ;
			UpdateCommand.Parameters.Add( new OleDbParameter( "ClientRate", OleDbType.Currency, 8, "ClientRate" ) ) ;
			UpdateCommand.Parameters.Add( new OleDbParameter( "SalaryRate", OleDbType.Currency, 8, "SalaryRate" ) ) ;
			UpdateCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) ) ;

            // The insert parameters match the seven-column list one for one, in the same order.
            InsertCommand = new OleDbCommand("INSERT INTO Roles ([GUID], [Created], [Modified], [Name], [Description], [ClientRate], [SalaryRate]) VALUES (?, ?, ?, ?, ?, ?, ?)", Connection);
			InsertCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) ) ;
			InsertCommand.Parameters.Add( new OleDbParameter( "Created", OleDbType.DBTimeStamp, 8, "Created" ) ) ;
			InsertCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) ) ;
			InsertCommand.Parameters.Add( new OleDbParameter( "Name", OleDbType.VarWChar, 255, "Name" ) ) ;
			InsertCommand.Parameters.Add( new OleDbParameter( "Description", OleDbType.VarWChar, 255, "Description" ) ) ;
			InsertCommand.Parameters.Add( new OleDbParameter( "ClientRate", OleDbType.Currency, 8, "ClientRate" ) ) ;
			InsertCommand.Parameters.Add( new OleDbParameter( "SalaryRate", OleDbType.Currency, 8, "SalaryRate" ) ) ;

			DeleteCommand = new OleDbCommand("DELETE FROM Roles WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) ) ;

			DataAdapter.SelectCommand = SelectCommand ;
			DataAdapter.UpdateCommand = UpdateCommand ;
			DataAdapter.InsertCommand = InsertCommand ;
			DataAdapter.DeleteCommand = DeleteCommand ;
		}

        override protected BaseDataSet CreateInstance()
        {
            return ( new RoleSet( GlobalVars ) ) ;
        }

		/// <summary>
		/// New roles start with both ClientRate and SalaryRate at 100, given as strings that the
		/// row converts to the column type.
		/// </summary>
		override public void InitRowEnd( ref DataRow NewRow )
		{
			NewRow[ "ClientRate" ]  = "100" ;
			NewRow[ "SalaryRate" ]  = "100" ;
		}

        public bool Query( string sGuid )
        {
            string sWhereClause = "" ;
            // GUID is matched with LIKE through a bound parameter, so wildcard characters in sGuid
            // act as patterns rather than literals.
            sWhereClause += "GUID" ;
            sWhereClause += " LIKE " ;
            sWhereClause += "?" ;

            SelectCommand = new OleDbCommand( "SELECT * FROM Roles WHERE " + sWhereClause, Connection ) ;
            // A null argument becomes an empty string, so it never reaches the parameter as null.
            SelectCommand.Parameters.AddWithValue( "GUID", sGuid ?? "" ) ;
            // The narrowed select stays on the adapter for later Fill calls until another query
            // replaces it.
            DataAdapter.SelectCommand = SelectCommand ;
            Fill() ;

            // True when the fill produced at least one role.
            return( GetNumRecords() > 0 ) ;
        }

        public void GetBillingRates( string sRoleID, ref double dBillingRate, ref double dSalaryRate )
        {
            // Both rates are read for the given role id, not the current record, then converted by
            // Globals.StringToDouble, and both ref arguments are always overwritten.
            string sClientRate = GetValue(sRoleID, "ClientRate");
            string sSalaryRate = GetValue(sRoleID, "SalaryRate");

            dBillingRate = Globals.StringToDouble(sClientRate);
            dSalaryRate  = Globals.StringToDouble(sSalaryRate);
        }

        public bool VerifyRoleId(string sRoleId)
        {
            // A null or empty id returns false without any lookup; otherwise the result is true
            // only when GetRoleSet, called with false as its second argument, returns a set.
            if (string.IsNullOrEmpty(sRoleId))
                return false;

            if (GetRoleSet(sRoleId, false) == null)
                return false;
            return true;
        }

        /*
         * GetSingleRecordMenuCmdItems
         * Obtains a list of menu commands related to single item, selected type operations
         * displayed on the data grid page (e.g. View, Add, Edit, Delete, etc)
         * which should be displayed in a context menu
         * 
         * @param SelectedRecordset The single recordset to work with
         * 
         * @return A list of menu command items
         */
        override public List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> CmdItemList = new List<MenuCmdItem>();
            // With no current record the menu is empty, and the base-class items are skipped as
            // well.
            if (!HasRecord()) return CmdItemList;

            MenuCmdItem SelectedCmdItem = new MenuCmdItem("Role: " + GetName(), Images.RECORD_ROLE_ENABLED, null, null, null, null);
            SelectedCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            SelectedCmdItem.Items.Add(new MenuCmdItem("New role", Images.ADD, this, typeof(RoleSet), null));
            string sName = GetName();
            // Deleting a role takes a single yes/no confirmation that names the role.
            SelectedCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
                                                      Prompt.SimpleYesNoConfirmation("Delete Role", "Are you sure you want to delete the role?\r\n    "
                                                                                                     + sName
                                                                                                     + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?"), null));
            CmdItemList.Add(SelectedCmdItem);

            // Base-class items follow a separator only when there are any, so the menu never ends
            // in a bare separator.
            List<MenuCmdItem> GlobalList = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if ((GlobalList != null) && (GlobalList.Count > 0))
            {
                CmdItemList.Add(new MenuCmdItem("-", ""));
                CmdItemList.AddRange(GlobalList);
            }
            return CmdItemList;
        }
        override public List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> CmdItemList = new List<MenuCmdItem>();

            // With no record selected, the only command offered is New role.
            CmdItemList.Add(new MenuCmdItem("New role", Images.ADD, this, typeof(RoleSet), null));

            return CmdItemList;
        }
        /*
         * PerformMenuItem
         * Performs a given menu command
         * The resulting record id is set - this record is the one displayed when the window is re-opened
         * 
         * @param sMenuText The menu text
         * @param MenuCmdItem The menu command
         * @param sNewRecordId (OUTPUT) The new record id that should be active when the window is re-opened
         * @param PostProcessMenuCmdItem (OUTPUT) A menu command to perform afterwards
         */
        override public void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            // Both outputs get defaults here, but every command is handed to the base class with
            // the same out parameters.
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

            // pass anything not handled here to the parent class

            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        public override string BuildWhereClause( BaseDisplayOptions DisplayOptions)
        {
            // Starts empty, and the Created date filter and the role filter on GUID each add to it
            // through ref, so the result combines whichever filters the display options hold.
            string sWhereClause = "";

            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Roles.Created", ref sWhereClause);
            AddRoleWhereClause(DisplayOptions.GetFilterValue("Roles"), "Roles.GUID", ref sWhereClause);

            return (sWhereClause);
        }

        override public GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns Columns = base.InitializeGridColumns(Options);
            // The grid sorts ascending by role name.
            Columns.sSortDbColumn = "Roles.[Name]";
            Columns.bSortAscending = true;

            return Columns;
        }

        override public List<GridColumn> GetAllGridColumns( BaseDisplayOptions DisplayOptions)
        {
            // All columns come straight from the property descriptors.
            return CreateGridColumnsFromPropertyDescriptors();
        }

        override public List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns )
        {
            List<GridColumn> list = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            // Name, description and both rates are added in that order after the base defaults.
            FindAndAddGridColumnByDbColumn( AllGridColumns, list, "Roles.[Name]");
            FindAndAddGridColumnByDbColumn( AllGridColumns, list, "Description");
            FindAndAddGridColumnByDbColumn( AllGridColumns, list, "ClientRate");
            FindAndAddGridColumnByDbColumn( AllGridColumns, list, "SalaryRate");

            return list;
        }

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> list = base.GetPropertyDescriptors();

            // Two categories are used, Name and Description first and Billing second, and every
            // descriptor passes 15 as the last category argument.
            list.Add(new RecordsetPropertyDescriptor(this, "Name", "[Name]",
                            new CategorySorterAttribute("Name and Description", 1,
                                                        15),
                            new DescriptionAttribute("Name"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(1)));
            list.Add(new RecordsetPropertyDescriptor(this, "Description", "Description",
                            new CategorySorterAttribute("Name and Description", 1,
                                                        15),
                            new DescriptionAttribute("Description"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(2)));

            // Both rates are shown with the "C" currency format string through
            // FormattedDoubleConverter.
            list.Add(new RecordsetPropertyDescriptor(this, "Client rate", "ClientRate",
                            new CategorySorterAttribute("Billing", 2,
                                                        15),
                            new DescriptionAttribute("Client rate for billing customers"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(1),
                            new FormattedDoubleFormatString("C"),
                            new TypeConverterAttribute(typeof(FormattedDoubleConverter))));

            list.Add(new RecordsetPropertyDescriptor(this, "Salary rate", "SalaryRate",
                            new CategorySorterAttribute("Billing", 2,
                                                        15),
                            new DescriptionAttribute("Salary rate for paying employees"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(2),
                            new FormattedDoubleFormatString("C"),
                            new TypeConverterAttribute(typeof(FormattedDoubleConverter))));

            return list;
        }
	}
}
