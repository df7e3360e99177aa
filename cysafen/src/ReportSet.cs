/*
 * Binds the Reports table to the application's record framework. It attaches positional OLE DB
 * select, insert, update and delete commands to the shared DataAdapter. Each report record either
 * names a file or folder in ReportPath or keeps its content as bytes in BinaryObject. The Query
 * methods replace the adapter's SelectCommand and call Fill, so later fills reuse the last filter
 * until another query replaces it. Most path helpers check the file system when they are called,
 * so labels, menu entries and short names change if files move on disk. Edits made to the File and
 * Directory property columns come back through SetPropertyObjectValue into SetReportPath(object).
 */
namespace cysafen
{
    using cysafen;
    using System ;
    using System.Collections ;
    using System.Collections.Generic ;
    using System.ComponentModel ;
    using System.Data ;
    using System.Data.OleDb ;
    using System.IO ;

    /// <summary>
    /// Each instance works on the table named by sDbTable, and CreateInstance builds new ReportSet
    /// objects that share the same GlobalVars.
    /// </summary>
    public class ReportSet : BaseDataSet
    {
        /// <summary>
        /// Name of an optional grid column that SetRowRecordsetValues fills with File, Folder or
        /// Unknown; a row is written only when the table actually has a column with this name.
        /// </summary>
        private string COL_FILEFOLDER = "File/Folder" ;

        public ReportSet( GlobalVars gv ) : base( gv )
        {
            // The code reads Tables[sDbTable] after Fill, in the binary accessors and in the Query
            // methods, so this name must match the table that the fill produces.
            sDbTable           = "Reports" ;
            sDbNameColumn      = "ReportPath" ;
            sImageName         = Images.CUSTOMREPORT ;
            sDisplayName       = "Report" ;
            sDisplayDesc       = "Global and custom reports" ;

            // Base-class ordering goes by report type, while the default SelectCommand below sorts
            // by Name.
            sDbOrderBy = "Reports.RptType" ;

            // The default select returns every report, whether it is file-based or stored;
            // QueryFileBasedReports and the other Query methods later replace it on the adapter.
            SelectCommand = new OleDbCommand( "SELECT * FROM Reports ORDER BY Name", Connection ) ;
            SelectCommand.CommandTimeout = 30 ;

            // OLE DB binds ? placeholders by position, not by parameter name, so the Add calls
            // must follow the SET list in order and put GUID last for the WHERE clause; reordering
            // either side writes values into the wrong columns without any error.
            UpdateCommand = new OleDbCommand("UPDATE Reports SET Modified = ?, ReportPath = ?, [Admin] = ?, Folder = ?, RptType = ?, ReportTitle = ?, BinaryObject = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ReportPath", OleDbType.VarWChar, 255, "ReportPath"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Admin", OleDbType.Integer, 4, "Admin"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.Integer, 4, "Folder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RptType", OleDbType.Integer, 4, "RptType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ReportTitle", OleDbType.VarWChar, 255, "ReportTitle"));
            // With size 0 the LongVarBinary parameter takes its length from the byte[] value in
            // the row's BinaryObject column.
            UpdateCommand.Parameters.Add(new OleDbParameter("BinaryObject", OleDbType.LongVarBinary, 0, "BinaryObject"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // The nine parameters below match the column list one for one, in the same positional
            // order, and GUID, Created and Modified are supplied together with the report fields.
            InsertCommand = new OleDbCommand("INSERT INTO Reports ([GUID], [Created], [Modified], [ReportPath], [Admin], [Folder], [RptType], [ReportTitle], [BinaryObject]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("ReportPath", OleDbType.VarWChar, 255, "ReportPath"));
            InsertCommand.Parameters.Add(new OleDbParameter("Admin", OleDbType.Integer, 4, "Admin"));
            InsertCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.Integer, 4, "Folder"));
            InsertCommand.Parameters.Add(new OleDbParameter("RptType", OleDbType.Integer, 4, "RptType"));
            InsertCommand.Parameters.Add(new OleDbParameter("ReportTitle", OleDbType.VarWChar, 255, "ReportTitle"));
            InsertCommand.Parameters.Add(new OleDbParameter("BinaryObject", OleDbType.LongVarBinary, 0, "BinaryObject"));

            // Rows are deleted by GUID alone.
            DeleteCommand = new OleDbCommand( "DELETE FROM Reports WHERE ([GUID] = ?)", Connection ) ;
            DeleteCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) ) ;

            // Attaching all four commands lets the DataAdapter run them when it fills rows or
            // pushes changed rows back; the Query methods later overwrite only SelectCommand.
            DataAdapter.SelectCommand = SelectCommand ;
            DataAdapter.UpdateCommand = UpdateCommand ;
            DataAdapter.InsertCommand = InsertCommand ;
            DataAdapter.DeleteCommand = DeleteCommand ;
        }

        override protected BaseDataSet CreateInstance()
        {
            return ( new ReportSet( GlobalVars ) ) ;
        }

        /// <summary>
        /// Always returns true, so whatever calls RestartRequiredOnCreation treats every new report
        /// as needing a restart.
        /// </summary>
        override public bool RestartRequiredOnCreation()
        {
            return true ;
        }

        /// <summary>
        /// Writes the bytes into BinaryObject of the first row only, whatever record is current.
        /// With no table or no rows the call does nothing and the data is dropped without error. A
        /// non-empty array makes IsRecordBased true for that row.
        /// </summary>
        public void SetBinaryObject( byte[] BinaryData )
        {
            DataTable Table = Tables[ sDbTable ] ;
            if ( Table == null ) return ;
            if ( Table.Rows.Count == 0 ) return ;

            Table.Rows[ 0 ][ "BinaryObject" ] = BinaryData ;
        }

        /// <summary>
        /// Never returns null. A missing table, an empty table, or a null or DBNull BinaryObject in
        /// the first row each give a new zero-length array, so callers such as IsRecordBased can
        /// test Length directly.
        /// </summary>
        public byte[] GetBinaryObject()
        {
            DataTable Table = Tables[ sDbTable ] ;
            if ( Table == null                           ) return ( new byte[ 0 ] ) ;
            if ( Table.Rows.Count == 0                   ) return ( new byte[ 0 ] ) ;

            object obj = Table.Rows[ 0 ][ "BinaryObject" ] ;
            if ( obj == null                             ) return ( new byte[ 0 ] ) ;
            if ( obj is System.DBNull                    ) return ( new byte[ 0 ] ) ;

            // Any other stored value is cast straight to byte[], and a value of a different type
            // throws InvalidCastException.
            return( ( byte[] )obj ) ;
        }

        /// <summary>
        /// Stores the title in ReportTitle, the column that QueryRecordBasedReportByName matches
        /// against.
        /// </summary>
        public void SetTitle( string sTitle )
        {
            SetValue("ReportTitle", sTitle);
        }

        /// <summary>
        /// Writes ReportPath only; unlike SetReportPath(object), it leaves the Folder column
        /// unchanged.
        /// </summary>
        public void SetReportPath( string sPathname )
        {
            SetValue("ReportPath", sPathname);
        }

        //--------------------------------------------------------------------
        // QueryFileBasedReports()
        //--------------------------------------------------------------------
        public int QueryFileBasedReports()
        {
            string sWhereClause = "" ;

            // Keeps only rows with no stored bytes, that is, reports that exist only as a path;
            // this select stays on the adapter for later Fill calls.
            sWhereClause += "BinaryObject IS NULL" ;

            SelectCommand = new OleDbCommand( "SELECT * FROM " + sDbTable + " WHERE " + sWhereClause, Connection ) ;
            DataAdapter.SelectCommand = SelectCommand ;
            Fill() ;

            int iCount = 0 ;
            DataTable Table = Tables[ sDbTable ] ;
            // The result is the row count after the fill, or 0 when no table has that name; for
            // example, three path-only reports give 3.
            if ( Table != null )
                iCount = Table.Rows.Count ;

            return( iCount ) ;
        }


        //--------------------------------------------------------------------
        // QueryRecordBasedReports()
        //--------------------------------------------------------------------
        public int QueryRecordBasedReports()
        {
            string sWhereClause = "" ;

            // This is the complement of QueryFileBasedReports: IS NULL and IS NOT NULL split the
            // table, so the two counts add up to the total number of rows.
            sWhereClause += "BinaryObject IS NOT NULL" ;

            SelectCommand = new OleDbCommand( "SELECT * FROM " + sDbTable + " WHERE " + sWhereClause, Connection ) ;
            DataAdapter.SelectCommand = SelectCommand ;
            Fill() ;

            int iCount = 0 ;
            DataTable Table = Tables[ sDbTable ] ;
            if ( Table != null )
                iCount = Table.Rows.Count ;

            return( iCount ) ;
        }

        //--------------------------------------------------------------------
        // QueryRecordBasedReportByName()
        //--------------------------------------------------------------------
        public string QueryRecordBasedReportByName( string sReportTitle )
        {
            string sWhereClause = "" ;

            sWhereClause += "BinaryObject IS NOT NULL" ;
            sWhereClause += " AND " ;
            // The title is bound as a parameter rather than joined into the SQL text, so quotes in
            // it cannot change the statement; only stored reports are searched.
            sWhereClause += "ReportTitle = ?" ;

            SelectCommand = new OleDbCommand( "SELECT * FROM " + sDbTable + " WHERE " + sWhereClause, Connection ) ;
            // A null title becomes an empty string, so the query then matches only stored reports
            // whose title is empty.
            SelectCommand.Parameters.AddWithValue( "ReportTitle", sReportTitle ?? "" ) ;
            DataAdapter.SelectCommand = SelectCommand ;
            Fill() ;

            // The result is what GetValue returns for GUID on the freshly filled set, not a count,
            // so duplicate titles and missing titles are both left to how GetValue handles them.
            return( GetValue( "GUID" ) ) ;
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
            // With no current record the context menu is empty, and the base-class items are
            // skipped as well.
            if (!HasRecord())
                return CmdItemList;

            // The header uses GetShortPathName, so it shows the file or folder name when the path
            // exists on disk and the raw ReportPath when it does not.
            MenuCmdItem SelectedCmdItem = new MenuCmdItem("Report: " + GetShortPathName(), Images.CUSTOMREPORT, null, null, null, null);
            SelectedCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            SelectedCmdItem.Items.Add(new MenuCmdItem("Add report", Images.ADD, this, typeof(ReportSet), null));
            string sReportName = GetName();
            // Delete is guarded by a double-verification prompt keyed to Prompt.sDoubleVerifyYES,
            // which is stricter than the simple yes/no that RoleSet uses; the message shows the
            // name returned by GetName.
            Prompt DeletePrompt = Prompt.YesNoWithDoubleVerification("Delete Report", "Are you sure you want to delete the report?\r\n    "
                                                                            + sReportName
                                                                            + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?",
                                                                            Prompt.sDoubleVerifyYES);
            SelectedCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, DeletePrompt, null));
            SelectedCmdItem.Items.Add(new MenuCmdItem("-", ""));
            // Opens the folder itself for a folder report and the containing folder for a file
            // report; an empty path gives GetDirectoryPath's empty string.
            SelectedCmdItem.Items.Add(new MenuCmdItem("Open file location", null, this, new OpenFileInfo(GetDirectoryPath(),false)));

            // Only a report whose path is an existing file gets the new-window display entry,
            // preceded by its own "-" separator.
            if (IsFile())
            {
                SelectedCmdItem.Items.Add(new MenuCmdItem("-", ""));
                AddNewDisplayReportWindow(SelectedCmdItem);
            }

            CmdItemList.Add(SelectedCmdItem);

            // Base-class items are added after a separator only when there are any, so the menu
            // never ends in a bare separator.
            List<MenuCmdItem> GlobalList = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if ((GlobalList != null) && (GlobalList.Count > 0))
            {
                CmdItemList.Add(new MenuCmdItem("-", ""));
                CmdItemList.AddRange(GlobalList);
            }
            return CmdItemList;
        }

        /// <summary>
        /// With no record selected, the only command offered is adding a report.
        /// </summary>
        override public List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> CmdItemList = new List<MenuCmdItem>();

            CmdItemList.Add(new MenuCmdItem("Add report", Images.ADD, this, typeof(ReportSet), null));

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
            // Both outputs get defaults here, but every command goes on to the base class with the
            // same out parameters; this override handles no menu text of its own.
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

            // pass anything not handled here to the parent class

            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        /// <summary>
        /// Adds a New Window item that names the AddReportViewToDock action and passes the full
        /// path as its only parameter.
        /// </summary>
        private void AddNewDisplayReportWindow(MenuCmdItem Menu)
        {
            // if file doesn't exist, don't bother

            if (!IsFile())
                return;

            string sPathname = GetValue("ReportPath");
            // The file is checked again when the menu is built, so a path that has been removed
            // from disk gives no item.
            if (!File.Exists(sPathname))
                return;

            MenuCmdItem SubmenuCmdItem = new MenuCmdItem("New Window: Display report", "", null, null, null, null);
            // Target and sender are both this set, so the action runs against the report the menu
            // was built for.
            SubmenuCmdItem.TargetRecordset = this;
            SubmenuCmdItem.SenderRecordset = this;
            Menu.Items.Add(SubmenuCmdItem);

            SubmenuCmdItem.PerformMenuAction = "AddReportViewToDock";
            SubmenuCmdItem.PerformMenuActionParameters = new object[] { sPathname };
        }

        /*
         * InitRowEnd
         * Called at the end of InitRow for child classes to do anything extra to initialize a newly added row.
         */
        override public void InitRowEnd(ref DataRow NewRow )
        {
            // BinaryObject is NULL
            NewRow[ "Admin"   ] =  "0" ;
            // Admin, Folder and RptType start at "0" for every new row, and because BinaryObject
            // stays null the new row falls under QueryFileBasedReports until SetBinaryObject
            // stores bytes.
            NewRow[ "Folder"  ] =  "0" ;
            NewRow[ "RptType" ] =  "0" ;
        }

        public void SetReportPath( object obj )
        {
            // Accepts a plain string, a FileOpenPathProperty or a DirectoryProperty and takes the
            // path from the string or from the property's Text; an argument of any other type
            // leaves the path null.
            string sPathname = obj as string ;
            FileOpenPathProperty FilePathProperty = obj as FileOpenPathProperty ;
            DirectoryProperty FolderPathProperty = obj as DirectoryProperty ;

            if (FilePathProperty != null)
                sPathname = FilePathProperty.Text ;

            if (FolderPathProperty != null)
                sPathname = FolderPathProperty.Text ;

            // The path must be stored before the Folder flag is worked out, because IsFolder reads
            // ReportPath back from the record.
            SetValue("ReportPath", sPathname) ;

            // file or folder?
            string sFolder = (IsFolder()) ? "1" : "0";
            // Folder becomes "1" only when the path names an existing directory: an existing
            // Reports\Monthly gives "1", while a file path or a missing folder gives "0".
            SetValue("Folder", sFolder);
        }

        /// <summary>
        /// Returns just the file name when ReportPath names an existing file, so Reports\sales.rpt
        /// gives sales.rpt; otherwise the caller's placeholder sNone comes back unchanged.
        /// </summary>
        public string GetFileNameOnly( string sNone)
        {
            string sPathname  = GetValue("ReportPath") ;
            if (File.Exists(sPathname))
                return Path.GetFileName(sPathname) ;
            return sNone;
        }
        /// <summary>
        /// For an existing directory, Path.GetFileName returns the last segment, so Reports\Monthly
        /// gives Monthly, but a path ending in a separator gives an empty string; a missing
        /// directory returns sNone.
        /// </summary>
        public string GetDirectoryNameOnly( string sNone)
        {
            string sPathname  = GetValue("ReportPath") ;

            if (Directory.Exists(sPathname))
                return Path.GetFileName(sPathname) ;
            return sNone;
        }

        /*
         * GetDirectoryPath
         * If empty, return empty string
         * If folder, return folder path
         * Else return the containing folder path
         */
        public string GetDirectoryPath()
        {
            string sPath = GetValue("ReportPath") ;
            if (string.IsNullOrEmpty(sPath))
                return "";
            // An existing directory is returned as it is. Anything else, including a file path
            // that no longer exists, is treated as a file and cut back to its parent, so
            // Reports\old.rpt gives Reports.
            if (Directory.Exists(sPath))
                return sPath;

            // is file, get folder path
            sPath = Path.GetDirectoryName(sPath);

            return sPath;
        }

        /// <summary>
        /// Picks the shortest label it can: the file name, then the folder name, and the stored
        /// path unchanged when neither exists on disk.
        /// </summary>
        public string GetShortPathName()
        {
            if (IsFile())
                return GetFileNameOnly("");
            if (IsFolder())
                return GetDirectoryNameOnly("");
            return GetValue("ReportPath");
        }

        public string GetFileFolderLabel()
        {
            string sPathname = GetValue("ReportPath") ;
            // Classifies the stored path through the overload, so the label reflects the file
            // system at the moment of the call.
            return GetFileFolderLabel(sPathname);
        }

        /// <summary>
        /// The file check runs first, and a path that exists as neither, including an empty one, is
        /// labelled Unknown.
        /// </summary>
        public string GetFileFolderLabel( string sPathname )
        {
            if (File.Exists(sPathname))
                return "File";
            if (Directory.Exists(sPathname))
                return "Folder";
            return "Unknown";
        }

        /// <summary>
        /// IsFile and IsFolder test the disk, not the Folder column, so they can differ from the
        /// stored flag after the path changes outside the program.
        /// </summary>
        public bool IsFile()
        {
            return File.Exists( GetValue("ReportPath") ) ;
        }

        public bool IsFolder()
        {
            return Directory.Exists( GetValue("ReportPath") ) ;
        }

        public bool IsRecordBased()
        {
            // True only when the first row of the table holds at least one byte in BinaryObject;
            // an empty array counts as not stored.
            byte[] binary = GetBinaryObject();
            return ((binary != null) && (binary.Length > 0)) ;
        }

        /*
         * GetReportPath
         * Returns the report path, or the GUID of a report stored in the database without a path.
         */
        public string GetReportPath()
        {
            string sPath = GetValue("ReportPath");
            // A stored report with no path shows its GUID as its path; a report with neither a
            // path nor bytes returns the empty path.
            if (string.IsNullOrEmpty(sPath) && (IsRecordBased()))
                return GetGUID();

            return sPath;
        }

        override public List<GridColumn> GetAllGridColumns( BaseDisplayOptions DisplayOptions )
        {
            // Columns are built from the property descriptors, so the lookups below search for
            // custom names such as ReportPath_Property.
            List<GridColumn> list = CreateGridColumnsFromPropertyDescriptors();

            // override defaults

            GridColumn ReportPathColumn = FindGridColumnByDbName(list, "ReportPath_Property");
            // Falls back to the plain ReportPath column when the property column is absent.
            if (ReportPathColumn == null)
                ReportPathColumn = FindGridColumnByDbName(list, "ReportPath");

            if (ReportPathColumn != null)
            {
                ReportPathColumn.sHeader = "Name" ;
                // Sorting by Name uses only the first 25 characters of ReportPath, with LEFT for
                // Microsoft Access and SUBSTRING otherwise, as GlobalVars.bMsAccess selects.
                ReportPathColumn.sDbSqlOrderBy = (GlobalVars.bMsAccess) ?
                                                    "LEFT(ReportPath, 25)":
                                                    "SUBSTRING(ReportPath, 1, 25)";
            }

            // Sorting is turned off for the Assign column and for the stored-in-database column;
            // GetPropertyObjectValue computes the latter from BinaryObject instead of reading a
            // column.
            GridColumn AssignColumn = FindGridColumnByDbName(list, "Assign_Property");
            if (AssignColumn != null)
                AssignColumn.bCanSortBy = false;

            GridColumn RecordBasedColumn = FindGridColumnByDbName(list, "IsRecordBased_Property");
            if (RecordBasedColumn != null)
                RecordBasedColumn.bCanSortBy = false;

            return( list ) ;
        }

        override public List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns )
        {
            // Starts from the base defaults, then adds the path and title columns in that order if
            // AllGridColumns contains them.
            List<GridColumn> list = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn( AllGridColumns, list, "ReportPath_Property");
            FindAndAddGridColumnByDbColumn( AllGridColumns, list, "ReportTitle");

            return list;
        }

        override public void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop )
        {
            HiddenColumns = new ArrayList();
            // Name is hidden only when records are neither grouped nor totalled at the top; in
            // either of those layouts it stays visible.
            if (!bGroupRecords && !bTotalsAtTop)
                HiddenColumns.Add( "Name" );
        }

        override public void SetRowRecordsetValues()
        {
            // The base pass runs first, then each row's COL_RECORDSET value is read below.
            base.SetRowRecordsetValues();

            if (Tables == null)
                return;
            if (Tables.Count == 0)
                return;

            // Only the first table is processed.
            DataTable Table = Tables[0];

            foreach (DataRow row in Table.Rows)
            {
                // The as cast skips rows whose COL_RECORDSET value is not a ReportSet.
                ReportSet ReportSet = row[COL_RECORDSET] as ReportSet;

                // update File/Folder?
                if ((ReportSet != null) && (Table.Columns[COL_FILEFOLDER] != null))
                {
                    // The label comes from the row's own ReportSet, so it reflects that report's
                    // path rather than this set's current record.
                    string sKind = ReportSet.GetFileFolderLabel();
                    row[COL_FILEFOLDER] = sKind;
                }
            }
        }

        /*
         * GetPropertyObjectValue
         * Gets a property object value for custom property columns
         * 
         * @param sDbColumn The column
         * @return An object for that property
         */
        override public object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Maps the custom property column names to computed values and hands any other name to
            // the base class.
            switch(sDbColumn)
            {
            case "ReportPath_Property":
                return GetReportPath();

            case "File_Property":
                // If the path does not exist on disk, GetFileNameOnly and GetDirectoryNameOnly
                // fall back to a two-space string here.
                return new FileOpenPathProperty(GetValue("ReportPath"), GetFileNameOnly("  "));

            case "Directory_Property":
                return new DirectoryProperty(GetValue("ReportPath"), GetDirectoryNameOnly("  "));

            case "IsRecordBased_Property":
                // Returns a boxed bool, matching the ColumnValueTypeAttribute declared for this
                // column.
                return IsRecordBased();

            default:
                return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }

        /*
         * SetPropertyObjectValue
         * Sets a property object value for custom property columns
         * 
         * @parm sDbColumn The column
         * @param obj The property object
         */
        override public void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            // Writes to the path and stored-in-database values are ignored because both are
            // derived; the file and folder pickers both go through SetReportPath(object), which
            // also resets the Folder flag.
            switch (sDbColumn)
            {
                case "ReportPath_Property":
                    break;

                case "File_Property":
                    SetReportPath(obj);
                    break;

                case "Directory_Property":
                    SetReportPath(obj);
                    break;

                case "IsRecordBased_Property":
                    break;

                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            // Four categories appear in order, Select Report, Location, Details and Access, and
            // PropertyOrder sets each entry's position within its category.
            List<RecordsetPropertyDescriptor> list = base.GetPropertyDescriptors();

            list.Add(new RecordsetPropertyDescriptor( this, "Select single file", "File_Property",
                            new CategorySorterAttribute("Select Report", 1,
                                                        4),
                            new DescriptionAttribute("Where this report is located"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(1)));

            list.Add(new RecordsetPropertyDescriptor(this, "Select entire folder", "Directory_Property",
                            new CategorySorterAttribute("Select Report", 1,
                                                        4),
                            new DescriptionAttribute("Where this report is located"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(2)));

            list.Add(new RecordsetPropertyDescriptor( this, "Path", "ReportPath_Property",
                            new CategorySorterAttribute("Location", 2,
                                                        4),
                            new DescriptionAttribute("Where this report is located"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(1)));

            // Read-only and typed bool, shown through YesNoConverter; SetPropertyObjectValue
            // ignores writes to it in any case.
            list.Add(new RecordsetPropertyDescriptor(this, "Stored in database", "IsRecordBased_Property",
                            new CategorySorterAttribute("Location", 2,
                                                        4),
                            new DescriptionAttribute("Is this report stored in the database"),
                            new ReadOnlyAttribute(true),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(2),
                            new ColumnValueTypeAttribute(typeof(bool)),
                            new TypeConverterAttribute(typeof(YesNoConverter))));

            list.Add(new RecordsetPropertyDescriptor( this, "Title", "ReportTitle",
                            new CategorySorterAttribute("Details", 3,
                                                        4),
                            new DescriptionAttribute("Report name"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(1)));

            // This class's get and set switches do not handle Assign_Property, so its values come
            // from the base class.
            list.Add(new RecordsetPropertyDescriptor( this, "Assign to users", "Assign_Property",
                            new CategorySorterAttribute("Access", 4,
                                                        4),
                            new DescriptionAttribute("Which users can see and use this item"),
                            new BrowsableAttribute(true),
                            new PropertyOrderAttribute(1)));

            return list ;
        }
    }
}
