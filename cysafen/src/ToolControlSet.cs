/*
 * Maps the Tools table of an OLE DB database onto a BaseDataSet and adds tool check-out and
 * check-in on top of the base grid, menu and property framework. The constructor sets the table
 * metadata and builds positional SELECT, UPDATE, INSERT and DELETE commands for the shared
 * DataAdapter. CheckOut and CheckIn load the tool into a fresh ToolControlSet, test its state with
 * IsCheckedOut, change the dates, user and hours, prepend a history line through
 * AddCheckOutHistory, and save with one Update. The menu items built in
 * GetSingleRecordMenuCmdItems use texts that PerformMenuItem switches on to reach those methods,
 * Duplicate and RenameAndUpdate. The property and grid overrides map synthetic names such as
 * Active_Property to real columns and to the wrapper objects that the setter methods accept back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.ComponentModel;

namespace cysafen
{
    /// <summary>
    /// Lookups inside the methods below create new ToolControlSet instances, so the row loaded in
    /// this instance stays in place while another tool is queried.
    /// </summary>
    public class ToolControlSet : BaseDataSet
    {
        #region data set and properties methods

        /// <summary>
        /// Sets the table metadata the base class reads, then builds the four adapter commands. OLE
        /// DB commands bind '?' placeholders by position, not by name, so each Parameters.Add list
        /// must follow its SQL text exactly: 24 for UPDATE (23 SET columns, then GUID for the
        /// WHERE), 25 for INSERT and 1 for DELETE. The fourth argument of each OleDbParameter is
        /// the source DataTable column, and the adapter reads it from each changed row when Update
        /// runs.
        /// </summary>
        public ToolControlSet( GlobalVars gv ): base( gv )
        {
            // The bracketed string is also the key that QueryByNameOrCode, Duplicate and
            // AddSpecialGroupColumns pass to Tables[...] to find the loaded table.
            this.sDbTable = "[Tools]";
            this.sDbNameColumn = "[Name]";  // name field
            // This flag is read by the base class. RenameAndUpdate and Duplicate also pass names
            // through QueryUniqueName themselves.
            this.bEnsureUniqueName = true;

            this.sImageName = Images.RECORD_TOOLCONTROL_ENABLED;
            this.sDisplayName = "Tool";
            this.sDisplayNamePlural = "Tools";
            this.sDisplayDesc = "Check tools in and out";

            // This ordering clause is kept apart from the select text below, which carries its own
            // ORDER BY Name.
            this.sDbOrderBy = "[Tools].[Name]";
            this.sAllItems = "All tool";

            // query all
            this.SelectCommand = new OleDbCommand( "SELECT * FROM Tools ORDER BY Name", this.Connection );
            // This command loads every tool sorted by name. QueryByNameOrCode later replaces both
            // this.SelectCommand and DataAdapter.SelectCommand on the same instance with a
            // filtered query.
            this.SelectCommand.CommandTimeout = 30;
            this.DataAdapter.SelectCommand = this.SelectCommand;

            // update
            this.UpdateCommand = new OleDbCommand(
                "UPDATE Tools SET Modified = ?, [Name] = ?, Description = ?, Active = ?, [Code] = ?, ModelNum = ?, SerialNum = ?, Location = ?, QtyOnHand = ?, CheckedOutBy = ?, CheckedOutDate = ?," +
                    " CheckedInDate = ?, LastUserID = ?, CheckOutHistory = ?, ActualHours = ?, Cost = ?, PMEvery = ?, PMLast = ?, PMNext = ?, PMBy = ?, PMNotes = ?, Attachments = ?, Folder = ? WHERE (GUID = ?)",
                this.Connection );

            // The order here mirrors the SET list: Modified first, Folder last of the SET columns,
            // then GUID for the WHERE clause. Adding or moving a column in the SQL without moving
            // its parameter shifts every later value into the wrong column. Size 255 is used for
            // short text and 1073741823 for long text such as Description, CheckedOutBy,
            // CheckOutHistory and PMNotes.
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "Name", OleDbType.VarWChar, 255, "Name" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "Description", OleDbType.VarWChar, 1073741823, "Description" ) );
            // Active is stored as an integer. GetActive reads it through GetValueAsBool, and
            // SetActive writes it from a bool.
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "Active", OleDbType.Integer, 4, "Active" ) );

            this.UpdateCommand.Parameters.Add( new OleDbParameter( "Code", OleDbType.VarWChar, 255, "Code" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "ModelNum", OleDbType.VarWChar, 255, "ModelNum" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "SerialNum", OleDbType.VarWChar, 255, "SerialNum" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "Location", OleDbType.VarWChar, 255, "Location" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "QtyOnHand", OleDbType.Integer, 4, "QtyOnHand" ) );

            this.UpdateCommand.Parameters.Add( new OleDbParameter( "CheckedOutBy", OleDbType.VarWChar, 1073741823, "CheckedOutBy" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "CheckedOutDate", OleDbType.DBTimeStamp, 8, "CheckedOutDate" ) );

            this.UpdateCommand.Parameters.Add( new OleDbParameter( "CheckedInDate", OleDbType.DBTimeStamp, 8, "CheckedInDate" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "LastUserID", OleDbType.VarWChar, 255, "LastUserID" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "CheckOutHistory", OleDbType.VarWChar, 1073741823, "CheckOutHistory" ) );
            // ActualHours is a double so that CheckIn can add fractional hours to it.
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "ActualHours", OleDbType.Double, 8, "ActualHours" ) );
            // Cost is bound as Currency. The property grid shows it with the C2 format.
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "Cost", OleDbType.Currency, 8, "Cost" ) );

            this.UpdateCommand.Parameters.Add( new OleDbParameter( "PMEvery", OleDbType.Double, 8, "PMEvery" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "PMLast", OleDbType.DBTimeStamp, 8, "PMLast" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "PMNext", OleDbType.DBTimeStamp, 8, "PMNext" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "PMBy", OleDbType.VarWChar, 255, "PMBy" ) );
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "PMNotes", OleDbType.VarWChar, 1073741823, "PMNotes" ) );
            // This parameter takes its name and source column from COL_ATTACHMENTS and sits in the
            // Attachments slot of the SET list.
            this.UpdateCommand.Parameters.Add( new OleDbParameter( ToolControlSet.COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, ToolControlSet.COL_ATTACHMENTS ) );

            this.UpdateCommand.Parameters.Add( new OleDbParameter( "Folder", OleDbType.VarWChar, 255, "Folder" ) );
            // GUID comes last because it fills the WHERE placeholder, so only the row with that
            // key is updated.
            this.UpdateCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );


            // insert
            this.InsertCommand = new OleDbCommand(
                "INSERT INTO Tools ([GUID], [Created], [Modified], [Name], Description, Active, [Code], ModelNum, SerialNum, Location, QtyOnHand, CheckedOutBy, CheckedOutDate, CheckedInDate, LastUserID, CheckOutHistory," +
                    " ActualHours, Cost, PMEvery, PMLast, PMNext, PMBy, PMNotes, Attachments, Folder) " +
                    "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                this.Connection );

            // These are the same fields as the update, with GUID and Created added at the front.
            // The INSERT has 25 columns, 25 placeholders and 25 parameters, all in the same order.
            this.InsertCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "Created", OleDbType.DBTimeStamp, 8, "Created" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "Name", OleDbType.VarWChar, 255, "Name" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "Description", OleDbType.VarWChar, 1073741823, "Description" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "Active", OleDbType.Integer, 4, "Active" ) );

            this.InsertCommand.Parameters.Add( new OleDbParameter( "Code", OleDbType.VarWChar, 255, "Code" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "ModelNum", OleDbType.VarWChar, 255, "ModelNum" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "SerialNum", OleDbType.VarWChar, 255, "SerialNum" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "Location", OleDbType.VarWChar, 255, "Location" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "QtyOnHand", OleDbType.Integer, 4, "QtyOnHand" ) );

            this.InsertCommand.Parameters.Add( new OleDbParameter( "CheckedOutBy", OleDbType.VarWChar, 1073741823, "CheckedOutBy" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "CheckedOutDate", OleDbType.DBTimeStamp, 8, "CheckedOutDate" ) );

            this.InsertCommand.Parameters.Add( new OleDbParameter( "CheckedInDate", OleDbType.DBTimeStamp, 8, "CheckedInDate" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "LastUserID", OleDbType.VarWChar, 255, "LastUserID" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "CheckOutHistory", OleDbType.VarWChar, 1073741823, "CheckOutHistory" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "ActualHours", OleDbType.Double, 8, "ActualHours" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "Cost", OleDbType.Currency, 8, "Cost" ) );

            this.InsertCommand.Parameters.Add( new OleDbParameter( "PMEvery", OleDbType.Double, 8, "PMEvery" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "PMLast", OleDbType.DBTimeStamp, 8, "PMLast" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "PMNext", OleDbType.DBTimeStamp, 8, "PMNext" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "PMBy", OleDbType.VarWChar, 255, "PMBy" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( "PMNotes", OleDbType.VarWChar, 1073741823, "PMNotes" ) );
            this.InsertCommand.Parameters.Add( new OleDbParameter( ToolControlSet.COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, ToolControlSet.COL_ATTACHMENTS ) );

            this.InsertCommand.Parameters.Add( new OleDbParameter( "Folder", OleDbType.VarWChar, 255, "Folder" ) );



            // delete
            this.DeleteCommand = new OleDbCommand( "DELETE FROM Tools WHERE ([GUID] = ?)", this.Connection );
            // Rows are deleted by GUID alone.
            this.DeleteCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );

            // Giving all four commands to the adapter lets a single Update call send the inserts,
            // updates and deletes for the loaded rows.
            this.DataAdapter.SelectCommand = this.SelectCommand;
            this.DataAdapter.UpdateCommand = this.UpdateCommand;
            this.DataAdapter.InsertCommand = this.InsertCommand;
            this.DataAdapter.DeleteCommand = this.DeleteCommand;
        }

        // create an instance of this class
        protected override BaseDataSet CreateInstance()
        {
            // The new set is built on the same GlobalVars as this one.
            return new ToolControlSet( this.GlobalVars );
        }

        /// <summary>
        /// Fills the defaults of a new row: active, none on hand, no hours used and no PM interval.
        /// The values are given as strings for the row's columns. The date and check-out fields
        /// keep whatever the row already had, so a new tool reads as not checked out unless
        /// CheckedOutDate was set elsewhere.
        /// </summary>
        public override void InitRowEnd( ref DataRow NewRow )
        {
            string  sNow = DateTime.Now.ToString();

            NewRow[ "Active" ] = "1";
            NewRow[ "QtyOnHand" ] = "0";

            NewRow[ "ActualHours" ] = "0";
            NewRow[ "PMEvery" ] = "0";
        }


        #endregion


        /// <summary>
        /// Looks up a tool by one scanned or typed value. The same text is tested against Name,
        /// Code and SerialNum with LIKE, so any LIKE wildcard characters in sFindName act as
        /// wildcards. The GUID is returned only when exactly one row matches. For example, 'T-100'
        /// matching one tool's Code and another tool's Name loads two rows and returns an empty
        /// string, and no match also returns an empty string.
        /// </summary>
        public string QueryByNameOrCode( string sFindName )
        {
            string sWhere = "";

            // match name
            sWhere += "[Name] LIKE ?";
            // or
            sWhere += " OR ";

            sWhere += "[Code] LIKE ?";
            // or
            sWhere += " OR ";

            sWhere += "SerialNum LIKE ?";


            // This replaces the instance's select command, so afterwards the rows loaded in this
            // set are the match results, not the full list.
            SelectCommand = new OleDbCommand( "SELECT * FROM [Tools] WHERE " + sWhere, Connection );
            // The three values bind by position to the three '?' marks in the order Name, Code,
            // SerialNum. The names given here play no part in the matching.
            SelectCommand.Parameters.AddWithValue( "Name", sFindName );
            SelectCommand.Parameters.AddWithValue( "Code", sFindName );
            SelectCommand.Parameters.AddWithValue( "SerialNum", sFindName );

            DataAdapter.SelectCommand = SelectCommand;

            this.Fill();

            int  nCount = 0;

            // A missing table counts as zero rows, which returns an empty string.
            DataTable  AddressTable = Tables[ this.sDbTable ];

            if( AddressTable != null )
                nCount = AddressTable.Rows.Count;
            // With exactly one row loaded, the GUID is read from that row.
            if( nCount == 1 )
                return GetValue( "GUID" );

            return "";
        }

        public bool GetActive()
        {
            return GetValueAsBool( "Active" );
        }


        /// <summary>
        /// A bool is used as it is, and any other value goes through Globals.StringToBool. The
        /// result is stored as a bool in the integer Active column.
        /// </summary>
        public void SetActive( object obj )
        {
            bool  bActive = true;

            if( obj is bool )
                bActive = (bool)obj;
            else
                bActive = Globals.StringToBool( obj );

            SetValue( "Active", bActive );
        }


        /// <summary>
        /// Builds a one-line status for the tool sToolId, loaded into a separate set so this
        /// instance's rows are untouched. An unknown id returns an empty string. A valid
        /// CheckedOutDate gives 'Name: Checked out by &lt;who&gt;, &lt;date&gt;', with the parsed
        /// date formatted by String.Format in the current culture. Anything else gives 'Name: In
        /// stock and available'. GetSingleRecordMenuCmdItems puts this text into the check-out menu
        /// label, and CheckOut and CheckIn append it to their error messages.
        /// </summary>
        public string GetStatus( string sToolId )
        {
            ToolControlSet  ToolControlSet = new ToolControlSet( GlobalVars );

            if( ToolControlSet.QueryById( sToolId ) == 0 )
                return "";

            string  sToolName = ToolControlSet.GetValue( "Name" );
            string  sStatus = "";

            string  sCheckedOutDate = ToolControlSet.GetValue( "CheckedOutDate" );
            string  sCheckedOutBy = ToolControlSet.GetValue( "CheckedOutBy" );

            if( Globals.IsValidDate( sCheckedOutDate ) )
            {
                DateTime  CheckOutDate = Convert.ToDateTime( sCheckedOutDate );

                sStatus = String.Format( "Checked out by {0}, {1}", sCheckedOutBy, CheckOutDate );
            }
            else
                sStatus = "In stock and available";

            sStatus = sToolName + ": " + sStatus;
            return sStatus;
        }


        /// <summary>
        /// The checked-out state rests only on CheckedOutDate being a valid date, and CheckedOutBy
        /// is not consulted. An unknown id reads as not checked out. CheckOut sets the date and
        /// CheckIn nulls it, which keeps this test in step with them.
        /// </summary>
        public bool IsCheckedOut( string sToolId )
        {
            ToolControlSet  ToolControlSet = new ToolControlSet( GlobalVars );

            if( ToolControlSet.QueryById( sToolId ) == 0 )
                return false;

            if( Globals.IsValidDate( ToolControlSet.GetValue( "CheckedOutDate" ) ) )
                return true;

            return false;
        }

        /// <summary>
        /// Marks the tool as checked out to sUserId and saves it. A null or empty user id falls
        /// back to UserSet.GetThisUserId. It returns false with an empty sError when the tool id is
        /// not found, and false with 'Already checked out! Details: ' plus the status when the tool
        /// is already out. On success sError stays empty.
        /// </summary>
        public bool CheckOut( string sUserId, string sToolId, out string sError )
        {
            sError = "";
            UserSet  Users = new UserSet( GlobalVars );

            if( sUserId == null || sUserId.Length == 0 )
                sUserId = Users.GetThisUserId();

            UserSet  OtherUsers = new UserSet( this.GlobalVars );

            // All users are loaded so that FindUserNameByGuid can turn the id into the display
            // name stored in CheckedOutBy.
            OtherUsers.Fill();

            string  sUserName = OtherUsers.FindUserNameByGuid( sUserId );

            // The tool is loaded into its own set. IsCheckedOut below re-queries the same id into
            // yet another new set to test the stored state.
            ToolControlSet  ToolControlSet = new ToolControlSet( GlobalVars );

            if( ToolControlSet.QueryById( sToolId ) == 0 )
                return false;

            if( IsCheckedOut( sToolId ) )
            {
                sError = "Already checked out! Details: ";
                sError += new ToolControlSet( GlobalVars ).GetStatus( sToolId );
                return false;
            }

            DateTime  Today = DateTime.Now;
            // The timestamp is stored as text built from the short date and the long time of the
            // current culture. IsValidDate and Convert.ToDateTime read it back later in
            // IsCheckedOut, GetStatus, CheckIn and AddCheckOutHistory.
            string  sCheckedOut = Today.ToShortDateString() + " " + Today.ToLongTimeString();

            ToolControlSet.SetValue( "LastUserID", sUserId );
            ToolControlSet.SetValue( "CheckedOutBy", sUserName );
            ToolControlSet.SetValue( "CheckedOutDate", sCheckedOut );
            // Clearing CheckedInDate leaves a checked-out tool with an out date and no in date.
            ToolControlSet.SetValue( "CheckedInDate", null );

            // This call must follow the SetValue calls, because AddCheckOutHistory reads
            // CheckedOutDate from this set to date the new history line.
            AddCheckOutHistory( sUserId, ToolControlSet, true );

            // One Update saves the new state and the history line together.
            ToolControlSet.Update();

            return true;
        }

        /// <summary>
        /// Reverses CheckOut. It returns false with an empty sError for an unknown id, and false
        /// with 'Already checked in! Details: ' plus the status when the tool is not out. Otherwise
        /// it adds the time out to ActualHours, clears CheckedOutBy and CheckedOutDate, stamps
        /// CheckedInDate, prepends a history line and saves.
        /// </summary>
        public bool CheckIn( string sUserId, string sToolId, out string sError )
        {
            sError = "";
            UserSet  Users = new UserSet( GlobalVars );

            if( sUserId == null || sUserId.Length == 0 )
                sUserId = Users.GetThisUserId();

            UserSet  OtherUsers = new UserSet( this.GlobalVars );

            OtherUsers.Fill();

            string  sUserName = OtherUsers.FindUserNameByGuid( sUserId );

            ToolControlSet  ToolControlSet = new ToolControlSet( GlobalVars );

            if( ToolControlSet.QueryById( sToolId ) == 0 )
                return false;

            if( !IsCheckedOut( sToolId ) )
            {
                sError = "Already checked in! Details: ";
                sError += new ToolControlSet( GlobalVars ).GetStatus( sToolId );
                return false;
            }

            // The start time defaults to one day ahead. When the stored date cannot be read, the
            // test Today > CheckOutDate then fails and no hours are added.
            DateTime  CheckOutDate = DateTime.Now.AddDays( 1 );
            DateTime  Today = DateTime.Now;

            string  sCheckedOutDate = ToolControlSet.GetValue( "CheckedOutDate" );

            if( Globals.IsValidDate( sCheckedOutDate ) )
                CheckOutDate = Convert.ToDateTime( sCheckedOutDate );

            if( Today > CheckOutDate )
            {
                TimeSpan  OutFor = Today - CheckOutDate;
                // Hours out are TotalSeconds divided by 3600. For example, out at 08:00 and back
                // at 14:30 gives 23400 / 3600 = 6.5, which is added to the stored ActualHours and
                // written back as text.
                double  downtime = OutFor.TotalSeconds / (60 * 60);
                double  dActualHours = Globals.StringToDouble( ToolControlSet.GetValue( "ActualHours" ) );

                dActualHours += downtime;
                ToolControlSet.SetValue( "ActualHours", dActualHours.ToString() );
            }

            // The clock is read again for the check-in stamp, so the stamp can be a moment later
            // than the value used for the hours.
            Today = DateTime.Now;

            string  sCheckOutDate = Today.ToShortDateString() + " " + Today.ToLongTimeString();
            string  sCheckedInDate = sCheckOutDate;

            ToolControlSet.SetValue( "LastUserID", sUserId );
            ToolControlSet.SetValue( "CheckedOutBy", "" );
            // Nulling CheckedOutDate is what makes IsCheckedOut report the tool as in.
            ToolControlSet.SetValue( "CheckedOutDate", null );
            ToolControlSet.SetValue( "CheckedInDate", sCheckedInDate );

            // This runs after CheckedOutDate is nulled and CheckedInDate is set, so the history
            // line is dated from CheckedInDate.
            AddCheckOutHistory( sUserId, ToolControlSet, false );

            ToolControlSet.Update();
            
            return true;
        }


        /// <summary>
        /// Prepends one line, 'Checked out: &lt;name&gt;, &lt;date&gt;' or 'Checked in:
        /// &lt;name&gt;, &lt;date&gt;', to the CheckOutHistory of the given set, newest first and
        /// separated by CR LF. The date comes from CheckedOutDate for a check-out and from
        /// CheckedInDate for a check-in, and falls back to the current time when that field is not
        /// a valid date. Only the field is set, so the caller must call Update.
        /// </summary>
        public void AddCheckOutHistory( string sUserId, ToolControlSet ToolControlSet, bool bCheckedOut )
        {
            // The user id is resolved to a name here too, with the same empty-id fallback that
            // CheckOut and CheckIn use.
            UserSet  Users = new UserSet( GlobalVars );

            if( sUserId == null || sUserId.Length == 0 )
                sUserId = Users.GetThisUserId();

            UserSet  OtherUsers = new UserSet( this.GlobalVars );

            OtherUsers.Fill();

            string  sUserName = OtherUsers.FindUserNameByGuid( sUserId );

            DateTime  CheckOutDate = DateTime.Now;
            DateTime  CheckedInDate = DateTime.Now;

            string  sCheckedOutDate = ToolControlSet.GetValue( "CheckedOutDate" );
            string  sCheckedInDate = ToolControlSet.GetValue( "CheckedInDate" );

            if( Globals.IsValidDate( sCheckedOutDate ) )
                CheckOutDate = Convert.ToDateTime( sCheckedOutDate );
            if( Globals.IsValidDate( sCheckedInDate ) )
                CheckedInDate = Convert.ToDateTime( sCheckedInDate );

            string  sFormat = bCheckedOut ? "Checked out: {0}, {1}" : "Checked in: {0}, {1}";
            DateTime  Date = bCheckedOut ? CheckOutDate : CheckedInDate;
            string  sNewHistory = String.Format( sFormat, sUserName, Date );

            string  sOldHistory = ToolControlSet.GetValue( "CheckOutHistory" );

            // The separator is added only when older history exists, so the newest line never ends
            // in a stray line break.
            if( sOldHistory.Length > 0 )
                sOldHistory = "\r\n" + sOldHistory;

            sOldHistory = sNewHistory + sOldHistory;

            // The history is capped at 19000 characters by keeping the front, so the oldest lines
            // drop off and the last kept line can be cut mid-entry. For example, a 19040-character
            // result loses its final 40 characters.
            if( sOldHistory.Length > 19000 )
                sOldHistory = sOldHistory.Substring( 0, 19000 );

            ToolControlSet.SetValue( "CheckOutHistory", sOldHistory );
        }


        /// <summary>
        /// Accepts plain text or the MultilineRecordsetTextProperty wrapper that
        /// GetPropertyObjectValue hands out for PMNotes_Property, and stores the wrapper's GetValue
        /// text in the second case. Null or any other type leaves PMNotes unchanged.
        /// </summary>
        public void SetPMNotes( object obj )
        {
            string  sNotes = obj as string;

            if( sNotes != null )
            {
                SetValue( "PMNotes", sNotes );
                return;
            }

            MultilineRecordsetTextProperty  MultilineRecordsetTextProperty = obj as MultilineRecordsetTextProperty;

            if( MultilineRecordsetTextProperty != null )
                SetValue( "PMNotes", MultilineRecordsetTextProperty.GetValue() );
        }


        /// <summary>
        /// Follows the same pattern as SetPMNotes for History_Property. A string or a wrapper is
        /// written to CheckOutHistory, so the history can be edited by hand as well as extended by
        /// AddCheckOutHistory, and other input is ignored.
        /// </summary>
        public void SetCheckOutHistory( object obj )
        {
            string  sNotes = obj as string;

            if( sNotes != null )
            {
                SetValue( "CheckOutHistory", sNotes );
                return;
            }

            MultilineRecordsetTextProperty  MultilineRecordsetTextProperty = obj as MultilineRecordsetTextProperty;

            if( MultilineRecordsetTextProperty != null )
                SetValue( "CheckOutHistory", MultilineRecordsetTextProperty.GetValue() );
        }




        /// <summary>
        /// Takes the base column set and forces an ascending sort on the tool name. From here on
        /// sDbNameColumn is switched from the bracketed '[Name]' set in the constructor to a bare
        /// 'Name'.
        /// </summary>
        public override GridColumns InitializeGridColumns( RecordsetGridDisplayOptions Options )
        {
            GridColumns  Columns = base.InitializeGridColumns( Options );

            Columns.sSortDbColumn = "Tools.[Name]";
            Columns.bSortAscending = true;
            this.sDbNameColumn = "Name";

            return Columns;
        }


        // set the attributes of the grid view
        public override List<GridColumn> GetAllGridColumns( BaseDisplayOptions DisplayOptions )
        {
            List<GridColumn>  AllGridColumns = this.CreateGridColumnsFromPropertyDescriptors();

            // Sorting by Attachments uses only its first 25 characters: LEFT on an Access database
            // and SUBSTRING (1-based, length 25) otherwise, each written in that engine's SQL
            // dialect.
            GridColumn  Column = FindGridColumnByDbName( AllGridColumns, "Tools.Attachments" );

            if( Column != null )
                Column.sDbSqlOrderBy =  this.GlobalVars.bMsAccess ? "LEFT(Tools.Attachments, 25)" : "SUBSTRING(Tools.Attachments, 1, 25)";

            return AllGridColumns;
        }


        // get the columns to display when first shown
        public override List<GridColumn> GetDefaultGridColumns( BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns )
        {
            // Adds name, code and the active flag to the base defaults. The active column is
            // passed under its property name Active_Property, which GetDbColumnFromProperty maps
            // to Tools.Active.
            List<GridColumn>  DefaultColumns = base.GetDefaultGridColumns( DisplayOptions, AllGridColumns );

            this.FindAndAddGridColumnByDbColumn( AllGridColumns, DefaultColumns, "Tools.[Name]" );
            this.FindAndAddGridColumnByDbColumn( AllGridColumns, DefaultColumns, "Tools.Code" );
            this.FindAndAddGridColumnByDbColumn( AllGridColumns, DefaultColumns, "Active_Property" );

            return DefaultColumns;
        }


        /// <summary>
        /// Adds Tools.Folder to every grid select whatever columns are chosen, and the base is not
        /// called. GetHiddenGroupColumns and GetDataGridViewAttributes then keep the column hidden.
        /// </summary>
        public override void AddToGridColumnSelectClause( BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect )
        {
            sSelect += ",\r\n    Tools.Folder";
        }


        // get the select query
        public override string GetDbColumnFromProperty( string sProperty )
        {
            // Maps the two synthetic property names to real columns, and every other name goes to
            // the base mapping.
            switch( sProperty )
            {
                case "Active_Property":        return ("Tools.Active");
                case "Attachments_Property":                return ( "Tools.Attachments" );
            }

            return base.GetDbColumnFromProperty( sProperty );
        }


        /// <summary>
        /// Skips the base grouping when the tool table has not been loaded.
        /// </summary>
        public override void AddSpecialGroupColumns()
        {
            if( this.Tables[ sDbTable ] == null )
                return;

            base.AddSpecialGroupColumns();
        }


        /// <summary>
        /// Replaces the base summary rows with a rebuild of the folder hierarchy, and
        /// DisplayOptions is not used.
        /// </summary>
        public override void InsertSummaryRows( RecordsetGridDisplayOptions DisplayOptions )
        {
            RebuildRecordHierarchyByFolder();
            return;
        }


        public override void GetHiddenGroupColumns( out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop )
        {
            // hide unwanted columns
            HiddenColumns = new ArrayList();
            // Folder is hidden in every mode, matching GetDataGridViewAttributes.
            HiddenColumns.Add( "Folder" );

            // pre-sort lists are sorted by name. if only one or both those options we turned off, show the name
            if( bGroupRecords == false && bTotalsAtTop == false )
                HiddenColumns.Add( "Name" );
        }


        public override DataGridViewAttributes GetDataGridViewAttributes( bool bGroupRecords, bool bTotalsAtTop )
        {
            DataGridViewAttributes  ViewAttributes = base.GetDataGridViewAttributes( bGroupRecords, bTotalsAtTop );

            // Adds Folder to the base hidden columns, so the column selected in
            // AddToGridColumnSelectClause does not show.
            ViewAttributes.HiddenColumns.Add( "Folder" );

            return ViewAttributes;
        }




        /// <summary>
        /// Renames the loaded record and saves it. The comparison ignores case, so changing only
        /// the case, for example 'drill' to 'Drill', does nothing. An empty new name becomes
        /// '&lt;old name&gt; - copy'. The chosen name goes through QueryUniqueName on a separate
        /// set before it is written.
        /// </summary>
        public void RenameAndUpdate( string sNewName )
        {
            string  sOldName = this.GetName();

            if( string.Compare( sOldName, sNewName, true ) == 0 )
                return;

            if( String.IsNullOrEmpty( sNewName ) )
                sNewName = sOldName + " - copy";

            ToolControlSet  Sets = new ToolControlSet( GlobalVars );

            sNewName = Sets.QueryUniqueName( sNewName );

            this.SetValue( "Name", sNewName );
            this.Update();
        }

        /// <summary>
        /// Copies record sRecordId into a new record and returns the new GUID, or an empty string
        /// when the source is not found or the new record cannot be read back. The whole row is
        /// copied first, then GUID, Name, Created and Modified are overwritten. That order matters,
        /// because assigning ItemArray afterwards would restore the source GUID. Every other field,
        /// including the check-out dates, history and hours, is carried over as it is.
        /// </summary>
        public string Duplicate( string sRecordId, string sNewName )
        {
            ToolControlSet  SourceSet = new ToolControlSet( this.GlobalVars );

            SourceSet.QueryById( sRecordId );

            DataTable  oldTable = SourceSet.Tables[ SourceSet.sDbTable ];

            if( oldTable == null || oldTable.Rows.Count == 0 )
                return "";

            string  sOldName = SourceSet.GetName();

            if( String.IsNullOrEmpty( sNewName ) )
                sNewName = sOldName + " - copy";

            ToolControlSet  QuerySet = new ToolControlSet( this.GlobalVars );

            // The name is made unique once before the new record exists, and again after
            // CreateRecord through BaseDataSet.QueryUniqueName with the new GUID and the table.
            sNewName = QuerySet.QueryUniqueName( sNewName );

            ToolControlSet  UpdateSet = new ToolControlSet( this.GlobalVars );
            string  sNewGuid = UpdateSet.CreateRecord();
            DataTable  newTable = UpdateSet.Tables[ SourceSet.sDbTable ];

            if( newTable == null || newTable.Rows.Count == 0 )
                return "";

            DateTime  Today = DateTime.Now;
            // Created and Modified receive the same short-date and long-time text used by the
            // check-out stamps.
            string  sNow = Today.ToShortDateString() + " " + Today.ToLongTimeString();

            BaseDataSet  Sets = new BaseDataSet( this.GlobalVars );

            sNewName = Sets.QueryUniqueName( sNewName, sNewGuid, this.sDbTable );

            newTable.Rows[ 0 ].ItemArray = oldTable.Rows[ 0 ].ItemArray;
            newTable.Rows[ 0 ][ "GUID" ] = sNewGuid;
            newTable.Rows[ 0 ][ "Name" ] = sNewName;
            newTable.Rows[ 0 ][ "Created" ] = sNow;
            newTable.Rows[ 0 ][ "Modified" ] = sNow;

            UpdateSet.Update();
            
            GetGlobalToolControlSet( true );

            return sNewGuid;
        }


        /// <summary>
        /// Builds the context menu for the loaded tool, and returns an empty list when no record is
        /// loaded. The item texts are the keys PerformMenuItem switches on, so a label changed here
        /// needs the matching case changed there. The check-out label carries the live status, for
        /// example 'Check out (Hammer: In stock and available)', which is why PerformMenuItem
        /// matches it by prefix.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems( BaseDataSet SelectedRecordset, AppContext AppContext )
        {
            List<MenuCmdItem>  MenuCmdItems = new List<MenuCmdItem>();

            if( !this.HasRecord() )
                return MenuCmdItems;

            // Both calls take the loaded record's GUID and query it again into separate sets.
            bool  bCheckedOut = this.IsCheckedOut( this.GetGUID() );
            string  sStatus = this.GetStatus( this.GetGUID() );
            bool  bShowRecordsetContext = SelectedRecordset == null ? false : ( SelectedRecordset.sDbTable.ToLower() == "[tools]" );

            MenuCmdItem  Added = new MenuCmdItem( "Tool: " + this.GetName(), Images.RECORD_TOOLCONTROL_ENABLED, SelectedRecordset, this, null ,null );

            Added.Items.Add(        new MenuCmdItem( "Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null ) );
            Added.Items.Add(        new MenuCmdItem( "New tool", Images.ADD, this, typeof( ToolControlSet ), null ) );
            // The Rename and Duplicate items carry prompt objects, and PerformMenuItem reads the
            // entered value from MenuCmdItem.Prompt.
            Added.Items.Add(        new MenuCmdItem( "Rename", null, SelectedRecordset, this, Prompt.PromptForValue( "Rename Tool", "Enter a new name to proceed.", this.GetName(), false ), null ) );
            Added.Items.Add(        new MenuCmdItem( "Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation( "Delete tool", String.Format( "Are you sure you want to delete the tool?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", this.GetName() ) ), null ) );
            Added.Items.Add(        new MenuCmdItem( "Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue( "Duplicate Tool", "Are you sure you want to duplicate this tool?\r\nEnter a new name to proceed.", this.GetName() + " - Copy", false ), null ) );
            Added.Items.Add(        new MenuCmdItem( "-", "" ) );
            Added.Items.Add(        new MenuCmdItem( "Check out (" + sStatus + ")", Images.CHECK, SelectedRecordset, this, null ) );
            Added.Items.Add(        new MenuCmdItem( "Check in", Images.CHECK, SelectedRecordset, this, null ) );

            MenuCmdItems.Add( Added );

            // Base items are appended after a separator only when the base returns any.
            List<MenuCmdItem>  FoldersCmdItems = base.GetSingleRecordMenuCmdItems( SelectedRecordset, AppContext );

            if( FoldersCmdItems != null && FoldersCmdItems.Count > 0 )
            {
                MenuCmdItems.Add( new MenuCmdItem( "-", "" ) );
                MenuCmdItems.AddRange( FoldersCmdItems );
            }

            return MenuCmdItems;
        }


        /// <summary>
        /// Outside a record only New tool is offered, and its handling falls to the base
        /// PerformMenuItem.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems( AppContext AppContext )
        {
            List<MenuCmdItem>  MenuCmdItems = new List<MenuCmdItem>();
            MenuCmdItem  Added = new MenuCmdItem( "New tool", Images.ADD, this, typeof( ToolControlSet ), null );

            MenuCmdItems.Add( Added );

            return MenuCmdItems;
        }


        // perform a user interaction
        public override void PerformMenuItem( string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem )
        {
            // sNewRecordId defaults to the loaded record's GUID, and only Duplicate changes it.
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

            string  sGuid = GetGUID();
            string  sName = GetName();
            string  sUserId = "";

            // With no login the id stays empty, and CheckOut or CheckIn then fall back to
            // UserSet.GetThisUserId.
            if( GlobalVars.UserLogin != null )
                sUserId = GlobalVars.UserLogin.sUserId;

            // Reduces the status-bearing label built in GetSingleRecordMenuCmdItems to its case
            // key.
            if( sMenuText.StartsWith( "Check out" ) )
                sMenuText = "Check out";

                switch( sMenuText )
            {
                case "Duplicate": 
                    // The prompt value is used only when one was entered and it is non-empty.
                    // Otherwise the current name is passed, which Duplicate makes unique and
                    // RenameAndUpdate treats as no change.
                    if( MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty( MenuCmdItem.Prompt.sValue ) )
                        sName = MenuCmdItem.Prompt.sValue;
                    sNewRecordId = this.Duplicate( sGuid, sName );
                    return;
                case "Rename":
                    if( MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty( MenuCmdItem.Prompt.sValue ) )
                        sName = MenuCmdItem.Prompt.sValue;
                    this.RenameAndUpdate( sName );
                    return;
                case "Check out":
                    CheckOut( sUserId, sGuid, out sName );
                    return;
                case "Check in":
                    CheckIn( sUserId, sGuid, out sName );
                    return;
                default: break;

            }

            // Properties, New tool, Delete and any other text fall through to the base handler.
            base.PerformMenuItem( sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem );
        }



        /// <summary>
        /// History and PM notes are handed out as MultilineRecordsetTextProperty wrappers on this
        /// set, built with 0, 0, and SetCheckOutHistory and SetPMNotes accept those wrappers back.
        /// </summary>
        public override object GetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sDbColumn )
        {
            switch( sDbColumn )
            {
                case "Active_Property":             return this.GetActive();
                case "History_Property":            return new MultilineRecordsetTextProperty( this, "CheckOutHistory", 0, 0 );
                case "PMNotes_Property":            return new MultilineRecordsetTextProperty( this, "PMNotes", 0, 0 );
            }

            return base.GetPropertyObjectValue( DisplayOptions, sDbColumn );
        }

        /// <summary>
        /// Routes the three synthetic properties to the setters above, and Folder_Property and
        /// every other name go to the base.
        /// </summary>
        public override void SetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sDbColumn, object obj )
        {
            switch( sDbColumn )
            {
                case "Active_Property":         this.SetActive( obj ); return;
                case "History_Property":         this.SetCheckOutHistory( obj ); return;
                case "PMNotes_Property":         this.SetPMNotes( obj ); return;
            }

            base.SetPropertyObjectValue( DisplayOptions, sDbColumn, obj );
        }


        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices( string sDbColumn, bool bAddAllOption, bool bAddNoneOption )
        {
            // This override adds no choices of its own, so every column uses the base list.
            return base.GetPropertyComboBoxListChoices( sDbColumn, bAddAllOption, bAddNoneOption );
        }


        /// <summary>
        /// Appends the tool's properties to the base list. The first string is the label and the
        /// second is the column or synthetic property name. Names ending in _Property are resolved
        /// by the Get and Set property methods and by GetDbColumnFromProperty here, or by the base
        /// class for Folder_Property. The second CategorySorterAttribute argument runs from 1 to 5
        /// across the five groups used, the third is 5 in each, and PropertyOrderAttribute restarts
        /// at 1 in every group.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor>  list = base.GetPropertyDescriptors();

            list.Add( new RecordsetPropertyDescriptor( this, "Name", "Name", new Attribute[] { new CategorySorterAttribute( "Name and Description", 1, 5 ), new DescriptionAttribute( "Tool name" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 1 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Code", "Code", new Attribute[] { new CategorySorterAttribute( "Name and Description", 1, 5 ), new DescriptionAttribute( "Tool identifier code for scanning" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 2 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Description", "Description", new Attribute[] { new CategorySorterAttribute( "Name and Description", 1, 5 ), new DescriptionAttribute( "Details of this tool" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 3 ) } ) );
            // Active goes through Active_Property so that the integer column appears as a bool
            // with YesNoConverter.
            list.Add( new RecordsetPropertyDescriptor( this, "Active", "Active_Property", new Attribute[] { new CategorySorterAttribute( "Name and Description", 1, 5 ), new DescriptionAttribute( "Is the tool still used" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 4 ), new ColumnValueTypeAttribute( typeof( bool ) ), new TypeConverterAttribute( typeof( YesNoConverter ) ) } ) );

            list.Add( new RecordsetPropertyDescriptor( this, "Model No", "ModelNum", new Attribute[] { new CategorySorterAttribute( "Tool", 2, 5 ), new DescriptionAttribute( "Model number of the tool" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 1 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Serial No", "SerialNum", new Attribute[] { new CategorySorterAttribute( "Tool", 2, 5 ), new DescriptionAttribute( "Serial number of the tool" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 2 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Location", "Location", new Attribute[] { new CategorySorterAttribute( "Tool", 2, 5 ), new DescriptionAttribute( "Where is this tool located" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 3 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Qty on hand", "QtyOnHand", new Attribute[] { new CategorySorterAttribute( "Tool", 2, 5 ), new DescriptionAttribute( "How many tools are in stock" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 4 ) } ) );

            // Cost uses the C2 format, while ActualHours and PMEvery use F2, all through
            // FormattedDoubleConverter.
            list.Add( new RecordsetPropertyDescriptor( this, "Cost", "Cost", new Attribute[] { new CategorySorterAttribute( "Tool", 2, 5 ), new DescriptionAttribute( "How much does this tool cost" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 5 ), new FormattedDoubleFormatString( "C2" ), new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ) } ) );

            // The check-out dates and CheckedOutBy are bound to their raw columns. Editing
            // CheckedOutDate here therefore changes what IsCheckedOut reports without adding a
            // history line or any hours.
            list.Add( new RecordsetPropertyDescriptor( this, "Checked out", "CheckedOutDate", new Attribute[] { new CategorySorterAttribute( "Check out", 3, 5 ), new DescriptionAttribute( "When this tool was checked out" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 1 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Checked in", "CheckedInDate", new Attribute[] { new CategorySorterAttribute( "Check out", 3, 5 ), new DescriptionAttribute( "When this tool was checked in" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 2 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Checked out by", "CheckedOutBy", new Attribute[] { new CategorySorterAttribute( "Check out", 3, 5 ), new DescriptionAttribute( "Who checked this tool out last" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 3 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Actual hours", "ActualHours", new Attribute[] { new CategorySorterAttribute( "Check out", 3, 5 ), new DescriptionAttribute( "How many hours has this tool been checked out" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 4 ), new FormattedDoubleFormatString( "F2" ), new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ) } ) );
            // History and PM Notes use wrapper properties so that their long text is edited as
            // multi-line text.
            list.Add( new RecordsetPropertyDescriptor( this, "History", "History_Property", new Attribute[] { new CategorySorterAttribute( "Check out", 3, 5 ), new DescriptionAttribute( "When this tool was checked in and out" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 5 ) } ) );

            list.Add( new RecordsetPropertyDescriptor( this, "PM every (hours)", "PMEvery", new Attribute[] { new CategorySorterAttribute( "Preventative maintenance", 4, 5 ), new DescriptionAttribute( "How frequently should a PM be performed" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 1 ), new FormattedDoubleFormatString( "F2" ), new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Performed by", "PMBy", new Attribute[] { new CategorySorterAttribute( "Preventative maintenance", 4, 5 ), new DescriptionAttribute( "Who performed the last PM" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 2 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Last PM", "PMLast", new Attribute[] { new CategorySorterAttribute( "Preventative maintenance", 4, 5 ), new DescriptionAttribute( "When this tool was PM'd last" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 3 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "Next PM", "PMNext", new Attribute[] { new CategorySorterAttribute( "Preventative maintenance", 4, 5 ), new DescriptionAttribute( "When this tool should be PM'd again" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 4 ) } ) );
            list.Add( new RecordsetPropertyDescriptor( this, "PM Notes", "PMNotes_Property", new Attribute[] { new CategorySorterAttribute( "Preventative maintenance", 4, 5 ), new DescriptionAttribute( "Notes on the last PM performed" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 5 ) } ) );

            list.Add( new RecordsetPropertyDescriptor( this, "Folder", "Folder_Property", new Attribute[] { new CategorySorterAttribute( "Extras", 5, 5 ), new DescriptionAttribute( "Organize by folder" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 1 ) } ) );
            // The Attachments label comes from COL_ATTACHMENTS, the same constant the adapter
            // parameters use.
            list.Add( new RecordsetPropertyDescriptor( this, ToolControlSet.COL_ATTACHMENTS, "Attachments_Property", new Attribute[] { new CategorySorterAttribute( "Extras", 5, 5 ), new DescriptionAttribute( "Files associated with this job" ), new BrowsableAttribute( true ), new PropertyOrderAttribute( 2 ) } ) );

            return list;
        }

    }
}
