/*
 * Keeps invoice records from the Invoices table and turns each one into an RTF invoice document
 * filled from matching time logs and expenses. Changing the client, project, subproject, milestone
 * or date range goes through the *Update setters, which recompute subtotal, tax, total and balance
 * due from task and expense totals for the invoice's range. Creating a document picks a template
 * from the file library or the template folders, loads the matching records into the two shared
 * record sets, fills the bracketed tags in the template and then writes the result or returns it.
 * Marking records billed reads those same shared sets, so a record query must run before it. The
 * rest connects the set to the property grid, record grids, filters and context menus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design.Data;
using System.Text.RegularExpressions;

namespace cysafen
{
    /// <summary>
    /// Invoice record set over the Invoices table. Nearly every getter and setter reads or writes
    /// one column through the inherited GetValue and SetValue and stores dates, money and flags as
    /// text or doubles. The *NoUpdate setters only store a value. The *Update setters also
    /// recompute derived amounts, so code that changes several fields can set them quietly and
    /// recompute once at the end.
    /// </summary>
    public class InvoiceSet : BaseDataSet
    {
        /// <summary>
        /// File type that marks a file library entry as an uploaded invoice template. Template
        /// lookup, the template choice list and the remembered default all filter on this value, so
        /// a library entry with any other type is not treated as a template here.
        /// </summary>
        public const string FILETYPE_INVOICE_RTF_TEMPLATE = "InvoiceRtfTemplate";
        
        /// <summary>
        /// Time logs that match the invoice's filters, filled by QueryInvoiceDocumentRecords. Tag
        /// rendering and MarkContributingRecordsAsBilled both read it. While it is null, the detail
        /// tags render empty and no time log is marked.
        /// </summary>
        public TaskSet                                   QueryRecordsTaskSet;
        /// <summary>
        /// Expenses that match the invoice's filters, filled beside QueryRecordsTaskSet and read
        /// the same way by the expense detail tags and by billed marking. While it is null, nothing
        /// is rendered or marked for expenses.
        /// </summary>
        public ExpenseSet                                QueryRecordsExpenseSet;

        /// <summary>
        /// Shown when an invoice has neither a client nor a project, which is what IsComplete
        /// tests. Document creation returns it as the error text, and SetBilledChangeToast shows it
        /// when billing changes are asked for on such an invoice.
        /// </summary>
        public const string INCOMPLETE_INVOICE_MESSAGE = "This invoice is incomplete. It needs a client or a project before time logs and expenses can be matched to it.";

        /// <summary>
        /// Default number of characters kept from each detail cell before "..." is added. It is
        /// also the fallback when a template's column-limit tag carries a number that is zero or
        /// fails to parse.
        /// </summary>
        private const int                                COLM_LIMIT = 50;
        /// <summary>
        /// Working cell limit for this instance. ReplaceTemplateTags overwrites it only when the
        /// template contains a column-limit tag, so a later render of a template without that tag
        /// on the same instance keeps the last value set.
        /// </summary>
        private int                                      iColmLimit = COLM_LIMIT;

        /// <summary>
        /// Sets the table metadata used by the inherited grid and query code, then builds the OleDb
        /// commands. OleDb parameters bind by position, not by name, so each Add sequence must
        /// follow the ? placeholders of its SQL text exactly. Adding a column means editing the SQL
        /// string and the parameter list together in the same order.
        /// </summary>
        public InvoiceSet( GlobalVars gv ) : base( gv )
        {
            sDbTable = "Invoices";
		    sDbNameColumn = "InvoiceNum";
            sImageName = Images.RECORD_INVOICE_ENABLED;
            sDisplayName = "Invoice";
            sDisplayDesc = "Bill clients for time and expenses";

            // Both the start and the end date column point at DateSent, so inherited date
            // filtering and ordering work on the sent date. With ascending turned off, the newest
            // invoices come first.
            sDbStartColumn = "DateSent";
            sDbEndColumn = "DateSent";
            sDbOrderBy = "Invoices.DateSent";
            bOrderByAscending = false;

            sValueLabel = "Amount";
            sValueFormat = "c";

            // Default select loads the whole table ordered by sent date. Other queries replace
            // SelectCommand on the instance, which is why helpers such as QueryNextInvoiceNum run
            // on a separate InvoiceSet.
            SelectCommand = new OleDbCommand( "SELECT * FROM Invoices ORDER BY Invoices.DateSent", Connection );
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // Created is not in the SET list, so saving never rewrites the creation time. GUID is
            // added last because it feeds the WHERE placeholder, which follows all the SET
            // placeholders.
            UpdateCommand = new OleDbCommand( "UPDATE Invoices SET Modified = ?, Deleted = ?, InvoiceNum = ?, DateSent = ?, ClientUID = ?, ProjectUID = ?, SubsystemUID = ?, UserUID = ?, TaskUID = ?, MilestoneUID = ?, CreatorUID = ?, TemplateFile = ?, InvoiceFile = ?, SubTotal = ?, TaxRate = ?, TaxAmount = ?, Amount = ?, AmountPaid = ?, BalanceDue = ?, Terms = ?, DueDate = ?, PO = ?, InvoiceNote = ?, Representative = ?, PaidInFull = ?, DatePaid = ?, Notes = ?, StartRange = ?, EndRange = ?, UserBased = ?, CurrencyID = ? WHERE (GUID = ?)", Connection );
            UpdateCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "Deleted", OleDbType.DBTimeStamp, 8, "Deleted" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "InvoiceNum", OleDbType.VarWChar, 255, "InvoiceNum" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "DateSent", OleDbType.DBTimeStamp, 8, "DateSent" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "ClientUID", OleDbType.VarWChar, 255, "ClientUID" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "ProjectUID", OleDbType.VarWChar, 255, "ProjectUID" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "SubsystemUID", OleDbType.VarWChar, 255, "SubsystemUID" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "UserUID", OleDbType.VarWChar, 255, "UserUID" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "TaskUID", OleDbType.VarWChar, 255, "TaskUID" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "MilestoneUID", OleDbType.VarWChar, 255, "MilestoneUID" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "CreatorUID", OleDbType.VarWChar, 255, "CreatorUID" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "TemplateFile", OleDbType.VarWChar, 255, "TemplateFile" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "InvoiceFile", OleDbType.VarWChar, 255, "InvoiceFile" ) );
            // Money columns use the OleDb Currency type. TaxRate does as well, and it is stored as
            // a fraction: 0.05 means five percent, because UpdateAmountTaxesBalanceDue multiplies
            // the subtotal by it directly.
            UpdateCommand.Parameters.Add( new OleDbParameter( "SubTotal", OleDbType.Currency, 8, "SubTotal" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "TaxRate", OleDbType.Currency, 8, "TaxRate" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "TaxAmount", OleDbType.Currency, 8, "TaxAmount" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "Amount", OleDbType.Currency, 8, "Amount" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "AmountPaid", OleDbType.Currency, 8, "AmountPaid" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "BalanceDue", OleDbType.Currency, 8, "BalanceDue" ) );
            // Terms holds the number of payment days. New records get 30, matching the 30-day due
            // date that InitRowEnd computes.
            UpdateCommand.Parameters.Add( new OleDbParameter( "Terms", OleDbType.Integer, 4, "Terms" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "DueDate", OleDbType.DBTimeStamp, 8, "DueDate" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "PO", OleDbType.VarWChar, 255, "PO" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "InvoiceNote", OleDbType.VarWChar, 255, "InvoiceNote" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "Representative", OleDbType.VarWChar, 255, "Representative" ) );
            // PaidInFull is stored as the integer 1 or 0. SetPaidInFull writes "1" or "0", and
            // AddBillingWhereClause filters on those two values.
            UpdateCommand.Parameters.Add( new OleDbParameter( "PaidInFull", OleDbType.Integer, 4, "PaidInFull" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "DatePaid", OleDbType.DBTimeStamp, 8, "DatePaid" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "Notes", OleDbType.VarWChar, 255, "Notes" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "StartRange", OleDbType.DBTimeStamp, 8, "StartRange" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "EndRange", OleDbType.DBTimeStamp, 8, "EndRange" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "UserBased", OleDbType.Integer, 4, "UserBased" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "CurrencyID", OleDbType.VarWChar, 255, "CurrencyID" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );

            // The insert lists GUID and Created first, followed by the same columns as the update.
            // The parameters below are added in the same column order, so each value lands in its
            // own column.
            InsertCommand = new OleDbCommand( "INSERT INTO Invoices ([GUID], [Created], [Modified], [Deleted], [InvoiceNum], [DateSent], [ClientUID], [ProjectUID], [SubsystemUID], [UserUID], [TaskUID], [MilestoneUID], [CreatorUID], [TemplateFile], [InvoiceFile], [SubTotal], [TaxRate], [TaxAmount], [Amount], [AmountPaid], [BalanceDue], [Terms], [DueDate], [PO], [InvoiceNote], [Representative], [PaidInFull], [DatePaid], [Notes], [StartRange], [EndRange], [UserBased], [CurrencyID]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection );
            InsertCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Created", OleDbType.DBTimeStamp, 8, "Created" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Deleted", OleDbType.DBTimeStamp, 8, "Deleted" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "InvoiceNum", OleDbType.VarWChar, 255, "InvoiceNum" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "DateSent", OleDbType.DBTimeStamp, 8, "DateSent" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "ClientUID", OleDbType.VarWChar, 255, "ClientUID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "ProjectUID", OleDbType.VarWChar, 255, "ProjectUID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "SubsystemUID", OleDbType.VarWChar, 255, "SubsystemUID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "UserUID", OleDbType.VarWChar, 255, "UserUID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "TaskUID", OleDbType.VarWChar, 255, "TaskUID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "MilestoneUID", OleDbType.VarWChar, 255, "MilestoneUID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "CreatorUID", OleDbType.VarWChar, 255, "CreatorUID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "TemplateFile", OleDbType.VarWChar, 255, "TemplateFile" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "InvoiceFile", OleDbType.VarWChar, 255, "InvoiceFile" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "SubTotal", OleDbType.Currency, 8, "SubTotal" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "TaxRate", OleDbType.Currency, 8, "TaxRate" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "TaxAmount", OleDbType.Currency, 8, "TaxAmount" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Amount", OleDbType.Currency, 8, "Amount" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "AmountPaid", OleDbType.Currency, 8, "AmountPaid" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "BalanceDue", OleDbType.Currency, 8, "BalanceDue" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Terms", OleDbType.Integer, 4, "Terms" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "DueDate", OleDbType.DBTimeStamp, 8, "DueDate" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "PO", OleDbType.VarWChar, 255, "PO" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "InvoiceNote", OleDbType.VarWChar, 255, "InvoiceNote" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Representative", OleDbType.VarWChar, 255, "Representative" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "PaidInFull", OleDbType.Integer, 4, "PaidInFull" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "DatePaid", OleDbType.DBTimeStamp, 8, "DatePaid" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Notes", OleDbType.VarWChar, 255, "Notes" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "StartRange", OleDbType.DBTimeStamp, 8, "StartRange" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "EndRange", OleDbType.DBTimeStamp, 8, "EndRange" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "UserBased", OleDbType.Integer, 4, "UserBased" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "CurrencyID", OleDbType.VarWChar, 255, "CurrencyID" ) );

            // Rows are deleted by GUID alone, using a single positional parameter.
            DeleteCommand = new OleDbCommand( "DELETE FROM Invoices WHERE ([GUID] = ?)", Connection );
            DeleteCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );

            // A new adapter is built carrying the select, update, insert and delete commands
            // defined above, so the set's adapter has all four.
            DataAdapter = new OleDbDataAdapter();
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Returns a fresh InvoiceSet on the same GlobalVars, with its own commands and no loaded
        /// rows.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new InvoiceSet( GlobalVars );
        }

        /// <summary>
        /// Fills defaults into a new row: the next invoice number, used both as the name and as the
        /// document file name; the creator; a remembered template; zero money values; 30-day terms
        /// and due date; unpaid status; and a range covering the whole previous calendar month. The
        /// money and flag fields are written as text, and the column types convert them.
        /// </summary>
        public override void InitRowEnd( ref DataRow NewRow )
        {
            DateTime            Now;
		    Now = DateTime.Now;
            // Sent date is stored as short date plus long time text in the current culture, so the
            // exact text depends on regional settings.
            string              sNow = Now.ToShortDateString() + " " + Now.ToLongTimeString();

            DateTime            Due;
		    Due = DateTime.Now;
		    // Due date is 30 days from now, kept as a short date only, so it falls at midnight
		    // once it is parsed back.
		    Due = Due.AddDays( 30 );
            string              sDue = Due.ToShortDateString();

            DateTime            CurDate;
            CurDate = DateTime.Now;
            // Steps back one day at a time until the month changes, which lands on the last day of
            // the previous month. Starting on the 15th of a month, this takes 15 steps.
            while ( CurDate.Month == Now.Month )
		        CurDate = CurDate.AddDays( -1 );

            // Moves to the first day of that previous month at 8:00. ToShortDateString drops the
            // time again, so only the date is stored.
            CurDate = new DateTime( CurDate.Year, CurDate.Month, 1, 8, 0, 0 );
            string              sStart = CurDate.ToShortDateString();

            DateTime            EndDate;
            EndDate = CurDate;
		    // Walks forward from the first day until the month rolls over, then goes back one day.
		    // This gives that month's last day whatever its length, from 28 to 31 days.
		    while ( EndDate.Month == CurDate.Month )
			    EndDate = EndDate.AddDays( 1 );

		    EndDate = EndDate.AddDays( -1 );
            string              sEnd = EndDate.ToShortDateString();

            // Runs the number query on a separate set, so the full-table fill that
            // QueryNextInvoiceNum performs lands in a throwaway set and not in the set that owns
            // this new row.
            InvoiceSet          TempInvoices = new InvoiceSet( GlobalVars );
            int                 nInvoiceNum = TempInvoices.QueryNextInvoiceNum();
            string              sCreatorUID = "";
            // Without a logged-in user, the creator stays empty, and GetDefaultTemplateFile then
            // falls back to the built-in template name.
            if ( GlobalVars.UserLogin != null )
                    sCreatorUID = GlobalVars.UserLogin.sUserId;

            NewRow[ "Deleted" ] = DBNull.Value;
            NewRow[ "InvoiceNum" ] = nInvoiceNum.ToString();
            NewRow[ "DateSent" ] = sNow;
            NewRow[ "CreatorUID" ] = sCreatorUID;
            NewRow[ "TemplateFile" ] = GetDefaultTemplateFile();
            // The document file name comes from the number, so invoice 1006 gets the file
            // 1006.rtf.
            NewRow[ "InvoiceFile" ] = nInvoiceNum.ToString() + ".rtf";
            NewRow[ "SubTotal" ] = "0";
            NewRow[ "TaxRate" ] = "0";
            NewRow[ "TaxAmount" ] = "0";
            NewRow[ "Amount" ] = "0";
            NewRow[ "AmountPaid" ] = "0";
            NewRow[ "BalanceDue" ] = "0";
            NewRow[ "Terms" ] = "30";
            NewRow[ "DueDate" ] = sDue;
            NewRow[ "PaidInFull" ] = "0";
            NewRow[ "DatePaid" ] = DBNull.Value;
            // StartRange and EndRange hold only dates. UpdateAmountsFromRecords later adds one day
            // to the end before querying, so the whole last day of the month counts.
            NewRow[ "StartRange" ] = sStart;
            NewRow[ "EndRange" ] = sEnd;
            NewRow[ "UserBased" ] = "0";
        }

        /// <summary>
        /// Resets a record that was copied from another set, using the same fresh values InitRowEnd
        /// uses. Columns it does not touch, such as client, project, milestone, template and notes,
        /// keep the source's values. DatePaid is cleared by passing null to SetValue.
        /// </summary>
        public override void AfterCreateNewRecordFrom(BaseDataSet FromRecordset)
        {
            DateTime            Now;
		    Now = DateTime.Now;
            string              sNow = Now.ToShortDateString() + " " + Now.ToLongTimeString();

            DateTime            Due;
		    Due = DateTime.Now;
		    Due = Due.AddDays( 30 );
            string              sDue = Due.ToShortDateString();

            DateTime            CurDate;
            CurDate = DateTime.Now;
            // Same previous-month calculation as in InitRowEnd: step back to the previous month,
            // then find its first and last days.
            while ( CurDate.Month == Now.Month )
		        CurDate = CurDate.AddDays( -1 );

            CurDate = new DateTime( CurDate.Year, CurDate.Month, 1, 8, 0, 0 );
            string              sStart = CurDate.ToShortDateString();

            DateTime            EndDate;
            EndDate = CurDate;
		    while ( EndDate.Month == CurDate.Month )
			    EndDate = EndDate.AddDays( 1 );

		    EndDate = EndDate.AddDays( -1 );
            string              sEnd = EndDate.ToShortDateString();

            // Uses a throwaway set again, so the fill that the number query performs does not
            // touch this set's tables.
            InvoiceSet          TempInvoices = new InvoiceSet( GlobalVars );
            int                 nInvoiceNum = TempInvoices.QueryNextInvoiceNum();
            string              sCreatorUID = "";
            if ( GlobalVars.UserLogin != null )
                    sCreatorUID = GlobalVars.UserLogin.sUserId;

            SetValue( "InvoiceNum", nInvoiceNum.ToString() );
            SetValue( "DateSent", sNow );
            SetValue( "CreatorUID", sCreatorUID );
            SetValue( "InvoiceFile", nInvoiceNum.ToString() + ".rtf" );
            SetValue( "SubTotal", "0" );
            SetValue( "TaxRate", "0" );
            SetValue( "TaxAmount", "0" );
            SetValue( "Amount", "0" );
            SetValue( "AmountPaid", "0" );
            SetValue( "BalanceDue", "0" );
            SetValue( "Terms", "30" );
            SetValue( "DueDate", sDue );
            SetValue( "PaidInFull", "0" );
            SetValue( "DatePaid", null );
            SetValue( "StartRange", sStart );
            SetValue( "EndRange", sEnd );
            SetValue( "UserBased", "0" );
        }

        /// <summary>
        /// Picks the template for a new invoice. It takes the template of the creator's newest
        /// undeleted invoice if that value is still a library template visible to the user, or a
        /// file still found in a template folder. Every other case falls back to Detailed.rtf: no
        /// user, no earlier invoice, an empty value, a missing file, or any exception.
        /// </summary>
        private string GetDefaultTemplateFile()
        {
            try
            {
                string          sUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";
                if ( string.IsNullOrEmpty( sUserId ) )
                    return "Detailed.rtf";

                InvoiceSet      LastInvoicesSet = new InvoiceSet( GlobalVars );
                // Single quotes in the user id are doubled, so the id stays inside the SQL string
                // literal.
                LastInvoicesSet.QuerySql( "SELECT TOP 1 TemplateFile FROM Invoices WHERE CreatorUID = '" + sUserId.Replace( "'", "''" ) + "' AND Deleted IS NULL ORDER BY Created DESC" );
                DataTable       LastInvoicesTable = LastInvoicesSet.Tables["Invoices"];
                if ( LastInvoicesTable == null || LastInvoicesTable.Rows.Count == 0 )
                    return "Detailed.rtf";

                // A DBNull template reads as empty text, which the next check turns into the
                // default template.
                string          sLastTemplateFile = LastInvoicesTable.Rows[0]["TemplateFile"] == DBNull.Value ? "" : LastInvoicesTable.Rows[0]["TemplateFile"].ToString();
                if ( string.IsNullOrWhiteSpace( sLastTemplateFile ) )
                    return "Detailed.rtf";

                FileLibrarySet  CustomTemplateSet = new FileLibrarySet( GlobalVars );
                CustomTemplateSet.QueryByFileTypeVisibleToUser( FILETYPE_INVOICE_RTF_TEMPLATE, sUserId, "" );
                // Uses the library set's named table, falls back to its first table when the name
                // misses, and gives null when nothing was filled.
                DataTable       CustomTemplateTable = CustomTemplateSet.Tables[CustomTemplateSet.sDbTable] ?? ( CustomTemplateSet.Tables.Count > 0 ? CustomTemplateSet.Tables[0] : null );
                if ( CustomTemplateTable != null && CustomTemplateTable.Columns.Contains( "GUID" ) )
                {
                    foreach ( DataRow Row in CustomTemplateTable.Rows )
                    {
                        // Library templates are stored by their GUID, so the remembered value must
                        // equal the GUID of a visible row, compared without regard to case.
                        if ( string.Equals( Row["GUID"].ToString(), sLastTemplateFile, StringComparison.OrdinalIgnoreCase ) )
                            return sLastTemplateFile;
                    }
                }

                // A remembered value that is a file name and not a GUID is kept only if some
                // template folder still holds that file.
                if ( FindFilesystemTemplate( sLastTemplateFile ) )
                    return sLastTemplateFile;
            }
            catch ( Exception )
            {
            }

            return "Detailed.rtf";
        }

        /// <summary>
        /// Returns true when the name exists as given. Otherwise it tries the bare file name in the
        /// user, public and program template folders, in that order. A name that ends in a
        /// directory separator has no file name, so it fails at once.
        /// </summary>
        private static bool FindFilesystemTemplate( string sFilename )
        {
            if ( File.Exists( sFilename ) )
                return true;

            string sFileName = Path.GetFileName( sFilename );
            if ( string.IsNullOrEmpty( sFileName ) )
                return false;

            return File.Exists( Path.Combine( Globals.GetUserDocumentsInvoiceTemplatesDirectory(), sFileName ) ) ||
                File.Exists( Path.Combine( Globals.GetPublicDocumentsInvoiceTemplatesDirectory(), sFileName ) ) ||
                File.Exists( Path.Combine( Globals.GetExeInvoiceTemplatesDirectory(), sFileName ) );
        }

        /// <summary>
        /// Returns one more than the largest invoice number in the whole table, never less than
        /// 1000. An empty table gives 1000, and numbers 1004 and 1005 give 1006. Deleted rows count
        /// as well, because the select has no filter. When no Invoices table is filled, the method
        /// returns 999 without adding one. It replaces this set's select command and fills the set,
        /// so callers run it on a throwaway InvoiceSet.
        /// </summary>
        public int QueryNextInvoiceNum()
        {
            // Get a full reading for InvoiceNums 
    	    SelectCommand = new OleDbCommand( "SELECT * FROM Invoices ", Connection );
		    DataAdapter.SelectCommand = SelectCommand;

		    Fill();

		    int         CurrentInvoiceNum = 999;
		    // Get the largest value in this set and add one
		    DataTable   InvoicesTable = Tables["Invoices"];
		    if ( InvoicesTable == null )
			    return CurrentInvoiceNum;

		    foreach ( DataRow Row in InvoicesTable.Rows )
		    {
                // Each stored number is text and is turned into a number by Globals.StringToLong
                // before the comparison.
                int nInvoiceNum = Globals.StringToLong( Row[ "InvoiceNum" ].ToString() );
                if ( nInvoiceNum > CurrentInvoiceNum )
				    CurrentInvoiceNum = nInvoiceNum;
		    }

		    return CurrentInvoiceNum + 1;
        }

        /// <summary>
        /// Loads invoices created in the last 60 days, newest first, into this set and returns how
        /// many there are. It returns zero when no table was filled.
        /// </summary>
        public override int QueryActiveAndCanScanBarcode()
        {
		    string      sWhere = "";

			// only query the last 60 days
			sWhere +=  "Created > " + Globals.BuildSQLQueryDateString( GlobalVars, DateTime.Now.Date.AddDays( -60 ), true );

		    // The filter date is today's date minus 60 days, built by
		    // Globals.BuildSQLQueryDateString, so the cutoff is at midnight and not at the current
		    // time of day.
		    string      sOrderBy = " ORDER BY Invoices.Created DESC";
		    SelectCommand = new OleDbCommand( "SELECT * FROM " + sDbTable + " WHERE " + sWhere + sOrderBy, Connection );
		    DataAdapter.SelectCommand = SelectCommand;

			Fill();

            int         nCount = 0;
		    DataTable   Table = Tables[sDbTable];
			if ( Table != null )
                nCount = Table.Rows.Count;

            return nCount;
        }

        /// <summary>
        /// Reads StartRange. An empty or unparsable value gives the default DateTime, which is year
        /// 1. The year-before-1970 checks throughout this class treat that value as "no date".
        /// </summary>
        public override DateTime GetStartDate()
        {
            string      sStartDate = GetValue("StartRange");
            if ( string.IsNullOrEmpty( sStartDate ) )
                return new DateTime();

            if ( !Globals.IsValidDate( sStartDate ) )
                return new DateTime();

            return Globals.StringToDateTime( sStartDate );
        }

        /// <summary>
        /// Short date text for display and for the INV_STARTDATE tag. An unset start prints the
        /// default DateTime's date.
        /// </summary>
        public string GetStartDateAsString()
        {
            return GetStartDate().ToShortDateString();
        }

        /// <summary>
        /// Dates before 1970, including the default DateTime, are replaced by the current time, so
        /// this never stores an empty start. The value is kept as short date plus long time text.
        /// Unlike SetEndDateNoUpdate, it does not call SetModified.
        /// </summary>
        public override void SetStartDateNoUpdate( DateTime Date )
        {
            if ( Date.Year < 1970 )
                Date = DateTime.Now;

            string      sDate = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue( "StartRange", sDate );
        }

        /// <summary>
        /// Accepts either a DateTime or date text from the property grid. Text is parsed by
        /// Globals.StringToDateTime, and any other type, including null, is ignored.
        /// </summary>
        public void SetStartDateUpdate( object obj )
        {
            if ( obj is DateTime )
            {
                SetStartDateUpdate( (DateTime)obj );
                return;
            }

            if ( obj is string )
            {
                DateTime            Date = Globals.StringToDateTime( (string)obj );
                SetStartDateUpdate( Date );
            }
        }

        /// <summary>
        /// Recomputes amounts only when the stored start really changed after the round trip
        /// through text. If the end date is unset, it is first set to the new start, which gives a
        /// one-day range. That range still covers the whole day, because queries add a day to the
        /// end.
        /// </summary>
        public void SetStartDateUpdate( DateTime Date )
        {
            DateTime            OldDate = GetStartDate();
         
            SetStartDateNoUpdate( Date );

            DateTime            NewDate = GetStartDate();
            if ( OldDate != NewDate )
            {
                if ( GetEndDate().Year < 1970 )
                    SetEndDateNoUpdate( NewDate );

                UpdateAmountsFromRecords();
            }
        }

        /// <summary>
        /// Reads EndRange with the same rules as GetStartDate: empty or unparsable text gives the
        /// year-1 default, which callers treat as unset.
        /// </summary>
        public DateTime GetEndDate()
        {
            string      sEndDate = GetValue("EndRange");
            if ( string.IsNullOrEmpty( sEndDate ) )
                return new DateTime();

            if ( !Globals.IsValidDate( sEndDate ) )
                return new DateTime();

            return Globals.StringToDateTime( sEndDate );
        }

        public string GetEndDateAsString()
        {
            return GetEndDate().ToShortDateString();
        }

        /// <summary>
        /// Replaces pre-1970 dates with now, stores date and time as text, then calls SetModified
        /// so the change counts as an edit.
        /// </summary>
        public override void SetEndDateNoUpdate( DateTime Date )
        {
            if ( Date.Year < 1970 )
                Date = DateTime.Now;

            string      sDate = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue( "EndRange", sDate );

			SetModified();
        }

        /// <summary>
        /// Accepts a DateTime or date text. Any other type, including null, leaves the end date as
        /// it is.
        /// </summary>
        public void SetEndDateUpdate( object obj )
        {
            if ( obj is DateTime )
            {
                SetEndDateUpdate( (DateTime)obj );
                return;
            }

            if ( obj is string )
            {
                DateTime            Date = Globals.StringToDateTime( (string)obj );
                SetEndDateUpdate( Date );
            }
        }

        /// <summary>
        /// Mirror of SetStartDateUpdate. If the end really changes, an unset start is filled with
        /// the new end before the amounts are recomputed.
        /// </summary>
        public void SetEndDateUpdate( DateTime Date )
        {
            DateTime            OldDate = GetEndDate();
         
            SetEndDateNoUpdate( Date );

            DateTime            NewDate = GetEndDate();
            if ( OldDate != NewDate )
            {
                if ( GetStartDate().Year < 1970 )
                    SetStartDateNoUpdate( NewDate );

                UpdateAmountsFromRecords();
            }
        }

		/// <summary>
		/// Returns the project id only when it resolves to a real project. An unknown id, or the
		/// project marked as none, gives empty text, and IsComplete and the record queries then get
		/// no project.
		/// </summary>
		public string GetProjectId()
		{
			string			sProjectId = GetValue( "ProjectUID" );
			ProjectSet      NextSet = GetProjectSet( sProjectId, false );
			if ( NextSet == null )
				return "";

			if ( NextSet.IsNoneProject() )
				return "";

			return sProjectId;
		}

		/// <summary>
		/// Returns the project's Name column, or empty text when the id does not resolve. Unlike
		/// GetProjectId, it does not hide the none project.
		/// </summary>
		public string GetProjectName()
		{
			string			sProjectId = GetValue( "ProjectUID" );
			ProjectSet      NextSet = GetProjectSet( sProjectId, false );
			if ( NextSet == null )
				return "";

			return NextSet.GetValue( "Name" );
		}

		public string GetUserId()
		{
            return GetValue("UserUID");
		}

		/// <summary>
		/// Looks up the invoice's user and returns the User column, or empty text when no user
		/// resolves.
		/// </summary>
		public override string GetUserName()
		{
			string			sId = GetValue( "UserUID" );
			UserSet			Set = GetUserSet( sId, false );
			if ( Set == null )
				return "";

			return Set.GetValue( "User" );
		}

		public string GetClientId()
		{
            return GetValue("ClientUID");
		}

		/// <summary>
		/// Returns the client's "Company name" column, or empty text when the client id does not
		/// resolve.
		/// </summary>
		public string GetClientName()
		{
			string			sClientId = GetValue( "ClientUID" );
			ClientSet		NextSet = GetClientSet( sClientId, false );
			if ( NextSet == null )
				return "";

			return NextSet.GetValue( "Company name" );
		}

        /// <summary>
        /// Builds the client address with a fresh ClientSet. The result goes into the INV_CLIENT
        /// tag as a raw fragment, so it must already be valid RTF.
        /// </summary>
        public string GetClientAddress()
        {
            ClientSet       ThisSet = new ClientSet( GlobalVars );
			string			sClientId = GetValue( "ClientUID" );
            return ThisSet.QueryClientAddress( sClientId, true, true, true );
        }

		public string GetSubprojectId()
		{
            return GetValue("SubsystemUID");
		}

		public string GetSubprojectName()
		{
			string			sSubprojectId = GetValue( "SubsystemUID" );
			SubprojectSet   NextSet = GetSubprojectSet( sSubprojectId, false );
			if ( NextSet == null )
				return "";

			return NextSet.GetValue( "Name" );
		}

		/// <summary>
		/// Turns a TreeListItem value or a string into a project id. Null input is ignored, and any
		/// other object type re-checks the current id. Empty text and the all-items and no-items
		/// labels clear the project. An id that fails verification is looked up again by name or
		/// id. If that lookup also fails, the stored value stays as it was.
		/// </summary>
		public void SetProjectId( object obj )
		{
			if ( obj == null )
				return;

			string			sIdToCheck = GetValue( "ProjectUID" );
			if ( obj is TreeListItem )
				sIdToCheck = ((TreeListItem)obj).Value.ToString();
			else if ( obj is string )
				sIdToCheck = (string)obj;

            // "no project" and other
            ProjectSet      Temp = new ProjectSet( GlobalVars );
			// Compares against the ProjectSet's own all-items and no-items labels, because the
			// project choice list offers those as entries.
			if ( string.IsNullOrEmpty( sIdToCheck ) ||
				 sIdToCheck == Temp.sAllItems ||
				 sIdToCheck == Temp.sNoItems )
			{
				SetValue( "ProjectUID", "" );
				return;
			}

			// verify the incoming id 
			ProjectSet		VerifyProject = new ProjectSet( GlobalVars );
			// An id that is not recognised may be a project name typed into the grid, so it gets a
			// second lookup by name or id before it is rejected.
			if ( !VerifyProject.VerifyProjectId( sIdToCheck ) )
			{
                ProjectSet  Equipment = new ProjectSet( GlobalVars );
				sIdToCheck = Equipment.QueryByNameOrId( sIdToCheck );
				if ( !Equipment.VerifyProjectId( sIdToCheck ) )
					return;
			}

			SetValue( "ProjectUID", sIdToCheck ); 
		}
   
		/// <summary>
		/// On a project change, compared without regard to case, the client is copied from the
		/// project's ClientID and the subproject is cleared, so no subproject of another project
		/// stays attached. Clearing the project keeps the current client. The amounts are
		/// recomputed afterwards.
		/// </summary>
		public void SetProjectIdUpdate( object obj )
		{
			string			sOldProjectId = GetValue( "ProjectUID" );

			SetProjectId( obj );

			string			sNewProjectId = GetValue( "ProjectUID" );
			if ( String.Compare( sOldProjectId, sNewProjectId, true ) != 0 )
			{
				// Update client
				ProjectSet      ProjectSet = GetProjectSet( sNewProjectId, false );
				if ( ProjectSet != null )
				{
					string      sClientId = ProjectSet.GetValue( "ClientID" );
					SetValue( "ClientUID", sClientId );
				    SetValue( "SubsystemUID", "" );
				}

				UpdateAmountsFromRecords();
			}
		}

		/// <summary>
		/// Same resolution as SetProjectId, applied to clients. The no-items label and empty text
		/// clear the client directly. A name that matches no client leaves the current client
		/// unchanged.
		/// </summary>
		public void SetClientId( object obj )
		{
			if ( obj == null )
				return;

			string			sIdToCheck = GetValue( "ClientUID" );

			if ( obj is TreeListItem )
				sIdToCheck = ((TreeListItem)obj).Value.ToString();
			else if ( obj is string )
				sIdToCheck = (string)obj;

			if ( sIdToCheck == sNoItems ) // Expense timelog "no client"
				sIdToCheck = "";

			// Empty to remove entry
			if ( string.IsNullOrEmpty( sIdToCheck ) )
			{
				SetValue( "ClientUID", sIdToCheck ); 
				return;
			}

			// verify the incoming id 
			ClientSet		Client = new ClientSet( GlobalVars );
			if ( !Client.VerifyClientId( sIdToCheck ) )
			{
                ClientSet   Equipment = new ClientSet( GlobalVars );
				sIdToCheck = Equipment.QueryByNameOrId( sIdToCheck );
				if ( !Equipment.VerifyClientId( sIdToCheck ) )
					return;
			}

			SetValue( "ClientUID", sIdToCheck ); 
		}

		/// <summary>
		/// A change of client clears both project and subproject, so no project belonging to
		/// another client stays attached. The amounts are then recomputed for the new client.
		/// </summary>
		public void SetClientIdUpdate( object obj )
		{
			string			sOldClientId = GetValue( "ClientUID" );
            
			SetClientId( obj );

			string			sNewClientId = GetValue( "ClientUID" );
			if ( String.Compare( sOldClientId, sNewClientId, true ) != 0 )
			{
				GetClientSet( sNewClientId, false ); // check ClientId
				SetValue( "ProjectUID", "" );         // deselect project
				SetValue( "SubsystemUID", "" );
                UpdateAmountsFromRecords();
			}
		}

		/// <summary>
		/// Same resolution as SetClientId, applied to subprojects. The no-items label or empty text
		/// clears the subproject. An unresolvable value leaves the stored one unchanged.
		/// </summary>
		public void SetSubprojectId( object obj )
		{
			if ( obj == null )
				return;

			string			sIdToCheck = GetValue( "SubsystemUID" );

			if ( obj is TreeListItem )
				sIdToCheck = ((TreeListItem)obj).Value.ToString();
			else if ( obj is string )
				sIdToCheck = (string)obj;

			if ( sIdToCheck == sNoItems )
				sIdToCheck = "";

			// Empty to remove entry
			if ( string.IsNullOrEmpty( sIdToCheck ) )
			{
				SetValue( "SubsystemUID", sIdToCheck ); 
				return;
			}

			// verify the incoming id 
			SubprojectSet		NextSet = new SubprojectSet( GlobalVars );
			if ( !NextSet.VerifySubprojectId( sIdToCheck ) )
			{
                SubprojectSet   Subprojects = new SubprojectSet( GlobalVars );
                sIdToCheck = Subprojects.QueryByNameOrId( sIdToCheck );
                if ( !Subprojects.VerifySubprojectId( sIdToCheck ) )
					return;
			}

			SetValue( "SubsystemUID", sIdToCheck ); 
		}

		/// <summary>
		/// On a subproject change, compared without regard to case, the amounts are recomputed,
		/// because the subproject narrows the time logs and expenses that are totalled.
		/// </summary>
		public void SetSubprojectIdUpdate( object obj )
		{
			string			sOldSubprojectId = GetValue( "SubsystemUID" );
            
			SetSubprojectId( obj );

			string			sNewSubprojectId = GetValue( "SubsystemUID" );
			if ( String.Compare( sOldSubprojectId, sNewSubprojectId, true ) != 0 )
			{
				SubprojectSet	SubprojectSet = GetSubprojectSet( sNewSubprojectId, false );
				if ( SubprojectSet != null )
					SubprojectSet.GetName();

                UpdateAmountsFromRecords();
			}
		}

		/// <summary>
		/// Returns the milestone id only when it resolves to a milestone set. An unknown id gives
		/// empty text, so an invoice with an unknown milestone is treated as having none.
		/// </summary>
		public string GetMilestoneId()
		{
			string			sId = GetValue( "MilestoneUID" );
            MilestoneSet    Set = GetMilestoneSet( sId, false );
            if ( Set == null )
				return "";

			return sId;
        }

		/// <summary>
		/// Stores the given milestone id without checking it. GetMilestoneId later hides an id that
		/// does not resolve.
		/// </summary>
		public void SetMilestoneId( object obj )
		{
			if ( obj == null )
				return;

            string          sId = GetValue("MilestoneUID");
			if ( obj is TreeListItem )
				sId = ((TreeListItem)obj).Value.ToString();
			else if ( obj is string )
				sId = (string)obj;

			SetValue( "MilestoneUID", sId ); 
		}

		/// <summary>
		/// After a change, the amounts are recomputed, so the milestone's date range and amount
		/// take effect at once.
		/// </summary>
		public void SetMilestoneIdUpdate( object obj )
		{
			string			sOldMilestoneId = GetValue( "MilestoneUID" );

			SetMilestoneId( obj );

			string			sNewMilestoneId = GetValue( "MilestoneUID" );
			if ( String.Compare( sOldMilestoneId, sNewMilestoneId, true ) != 0 )
			{
				GetMilestoneSet( sNewMilestoneId, false );

                UpdateAmountsFromRecords();
			}
        }

		public string GetMilestoneName()
		{
			string			sMilestoneId = GetValue( "MilestoneUID" );
			MilestoneSet	NextSet = GetMilestoneSet( sMilestoneId, false );
			if ( NextSet == null )
				return "";

			return NextSet.GetValue( "Name" );
        }

        /// <summary>
        /// Returns false with a zero amount when no milestone resolves. Otherwise the milestone's
        /// GetInvoiceAmount decides both the amount and the result.
        /// </summary>
        public bool QueryMilestoneAmount( out double dMilestoneAmount )
        {
            dMilestoneAmount = 0;

            string          sMilestoneId = GetMilestoneId();
            MilestoneSet    Set = GetMilestoneSet( sMilestoneId, false );
            if ( Set == null )
                return false;

            return Set.GetInvoiceAmount( out dMilestoneAmount );
        }

        /// <summary>
        /// Both dates start as the year-1 default. When no milestone resolves, they stay that way
        /// and the method returns false.
        /// </summary>
        public bool QueryMilestoneDates( out DateTime Start, out DateTime End )
        {
            Start = new DateTime();
            End = new DateTime();

            string          sMilestoneId = GetMilestoneId();
            MilestoneSet    Set = GetMilestoneSet( sMilestoneId, false );
            if ( Set == null )
                return false;

            return Set.GetInvoiceDates( out Start, out End );
        }

        /// <summary>
        /// When the milestone supplies dates, they overwrite the invoice range without setting off
        /// another recomputation. The method returns true only if either date actually changed.
        /// Milestone dates before 1970 become the current time through the NoUpdate setters.
        /// </summary>
        private bool CheckSetDateRangeFromMilestone()
        {
            string          sMilestoneId = GetMilestoneId();
            MilestoneSet    Milestone = GetMilestoneSet( sMilestoneId, false );
            if ( Milestone == null )
                return false;

            DateTime        MilestoneStart1;
            DateTime        MilestoneEnd1;
            DateTime        MilestoneStart2;
            DateTime        MilestoneEnd2;
            MilestoneStart1 = GetStartDate();
            MilestoneEnd1 = GetEndDate();
            if ( QueryMilestoneDates( out MilestoneStart2, out MilestoneEnd2 ) )
            {
                SetStartDateNoUpdate( MilestoneStart2 );
                SetEndDateNoUpdate( MilestoneEnd2 );
                if ( MilestoneStart1 != GetStartDate() || MilestoneEnd1 != GetEndDate() )
                    return true;
            }

            return false;
        }

        public string GetInvoiceNote()
        {
            return GetValue("InvoiceNote");
        }

        public string GetPoNumber()
        {
            return GetValue("PO");
        }

		/// <summary>
		/// Always adds ClientUID to the grid select. InsertSummaryRows groups rows by that column
		/// even though GetDataGridViewAttributes hides it.
		/// </summary>
		public override void AddToGridColumnSelectClause( BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect )
		{
			sSelect += ",\r\n    Invoices.ClientUID";
		}

        /// <summary>
        /// Outer joins keep invoices in the grid even when their client, project, subproject, task,
        /// user or milestone is missing or deleted.
        /// </summary>
        public override List<string> GetJoinsList()
        {
            return new List<string>()
            {
                "LEFT OUTER JOIN Clients ON (Invoices.ClientUID = Clients.GUID)",
                "LEFT OUTER JOIN Projects ON (Invoices.ProjectUID = Projects.GUID)",
                "LEFT OUTER JOIN Subsystems ON (Invoices.SubsystemUID = Subsystems.GUID)",
                "LEFT OUTER JOIN ProjectTasks ON (Invoices.TaskUID = ProjectTasks.GUID)",
                "LEFT OUTER JOIN Users ON (Invoices.UserUID = Users.GUID)",
                "LEFT OUTER JOIN Milestones ON (Invoices.MilestoneUID = Milestones.GUID)"
            };
        }

        // GetValue() - with no parameters
        //
        // value of the recordset, self, for the TimelineDrawItem
		public override double GetValue()
		{
			// On the timeline, an invoice's value is its total amount.
			return GetAmount();
		}

		public override string GetValueFmt()
		{
			// Timeline values are formatted as currency.
			return "C";
		}

		// GetValue( row )
		//
		// get the value of the recordset for the TimelineDrawItem (tabular format)
		public override double GetValue( DataRow Row )
		{
			// Ignores the row and returns this set's own amount, so the tabular timeline value
			// comes from whichever invoice this set holds.
			return GetAmount();
		}

        public double GetAmount()
        {
            return GetValueAsDouble( "Amount" );
        }

        /// <summary>
        /// Storing a new total also rewrites the balance due as total minus amount paid.
        /// </summary>
        public void SetAmountUpdate( double dAmount )
        {
            SetValue( "Amount", dAmount );
            UpdateDateBalanceDue();
        }

        /// <summary>
        /// Stores the total alone. The balance due stays stale until UpdateDateBalanceDue or
        /// another Update setter runs.
        /// </summary>
        public void SetAmountNoUpdate( double dAmount )
        {
            SetValue( "Amount", dAmount );
        }

        public string GetAmountAsString()
        {
            // Formatted with the "c" currency format of the current culture.
            double      dAmount = GetAmount();
            return dAmount.ToString( "c" );
        }

        /// <summary>
        /// Recomputes in order: tax = subtotal × rate, total = subtotal + tax, balance = total −
        /// paid. For example, a subtotal of 1000 at a rate of 0.05 gives tax 50 and total 1050, and
        /// with 300 paid the balance is 750.
        /// </summary>
        private void UpdateAmountTaxesBalanceDue()
        {
            double      dTaxAmount = GetSubtotal() * GetTaxRate();
            SetTaxAmountNoUpdate( dTaxAmount );

            double      dAmount = GetSubtotal() + dTaxAmount;
            SetAmountNoUpdate( dAmount );

            // Reads the total back through GetAmount, so the balance uses the value just stored.
            double      dAmountPaid = GetAmount() - GetAmountPaid();
            SetBalanceDueNoUpdate( dAmountPaid );
        }

        public double GetSubtotal()
        {
            return GetValueAsDouble( "SubTotal" );
        }

        public void SetSubtotalNoUpdate( double dAmount )
        {
            SetValue( "SubTotal", dAmount );
        }

        public string GetSubtotalAsString()
        {
            double      dAmount = GetSubtotal();
            return dAmount.ToString( "c" );
        }

        /// <summary>
        /// Takes a double or numeric text from the grid. Any other type, including null or an int,
        /// becomes 0. Tax, total and balance are then derived again from the new subtotal.
        /// </summary>
        public void SetSubtotalUpdate( object obj )
        {
            double      dAmount = 0;

            if ( obj is double )
                dAmount = (double)obj;
            else if ( obj is string )
                dAmount = Globals.StringToDouble( obj );

            SetSubtotalNoUpdate( dAmount );
            UpdateAmountTaxesBalanceDue();
        }

        public double GetTaxAmount()
        {
            return GetValueAsDouble( "TaxAmount" );
        }

        /// <summary>
        /// Stores the tax alone. It is read-only in the grid and is set only by
        /// UpdateAmountTaxesBalanceDue.
        /// </summary>
        public void SetTaxAmountNoUpdate( double dTaxAmount )
        {
            SetValue( "TaxAmount", dTaxAmount );
        }

        /// <summary>
        /// Tax rate is a fraction, so 0.05 means five percent. It is edited in the grid through the
        /// plain "Tax rate" descriptor and has no setter here.
        /// </summary>
        public double GetTaxRate()
        {
            return GetValueAsDouble( "TaxRate" );
        }

        public double GetAmountPaid()
        {
            return GetValueAsDouble( "AmountPaid" );
        }

        /// <summary>
        /// Stores the paid amount and then refreshes the balance due from the current total.
        /// </summary>
        public void SetAmountPaid( double dAmount )
        {
            SetValue( "AmountPaid", dAmount );
            UpdateDateBalanceDue();
        }

        /// <summary>
        /// Takes a double or numeric text. Anything else becomes 0, and the paid amount and the
        /// balance due are then refreshed.
        /// </summary>
        public void SetAmountPaidUpdate( object obj )
        {
            double      dAmount = 0;

            if ( obj is double )
                dAmount = (double)obj;
            else if ( obj is string )
                dAmount = Globals.StringToDouble( obj );
            
            SetAmountPaid( dAmount );

            UpdateDateBalanceDue();
        }

        /// <summary>
        /// Balance = total − paid. Overpayment gives a negative balance, so a total of 100 with 120
        /// paid leaves −20.
        /// </summary>
        private void UpdateDateBalanceDue()
        {
            double      dAmount = GetAmount();
            double      dAmountPaid = GetAmountPaid();
            double      dAmountDue = dAmount - dAmountPaid;

            SetBalanceDueNoUpdate( dAmountDue );
        }

        public double GetBalanceDue()
        {
            return GetValueAsDouble( "BalanceDue" );
        }

        public void SetBalanceDueNoUpdate( double dAmount )
        {
            SetValue( "BalanceDue", dAmount );
        }

        public DateTime GetDateSent()
        {
            return GetValueAsDateTime( "DateSent" );
        }

        public DateTime GetDueDate()
        {
            return GetValueAsDateTime( "DueDate" );
        }

        /// <summary>
        /// An unset due date is never past due. Otherwise the due date is compared with the current
        /// time, so a due date stored without a time turns past due at the start of that day.
        /// PaidInFull is not consulted here.
        /// </summary>
        public bool IsPastDue()
        {
            DateTime        DateDue = GetDueDate();
            if ( DateDue.Year < 1970 )
                return false;

            return DateDue < DateTime.Now;
        }

        public DateTime GetDatePaid()
        {
            return GetValueAsDateTime( "DatePaid" );
        }

        /// <summary>
        /// Pre-1970 dates, including an unset one, become now. The value is kept as short date plus
        /// long time text.
        /// </summary>
        public void SetDateSentNoUpdate( DateTime Date )
        {
            if ( Date.Year < 1970 )
                Date = DateTime.Now;

            string      sDate = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue( "DateSent", sDate );
        }

        /// <summary>
        /// Same conversion as for the sent date. Any pre-1970 value is stored as the current time.
        /// </summary>
        public void SetDueDateNoUpdate( DateTime Date )
        {
            if ( Date.Year < 1970 )
                Date = DateTime.Now;

            string      sDate = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue( "DueDate", sDate );
        }

        /// <summary>
        /// Same conversion. It is used by SetPaidInFull to stamp the moment of payment.
        /// </summary>
        public void SetDatePaidNoUpdate( DateTime Date )
        {
            if ( Date.Year < 1970 )
                Date = DateTime.Now;

            string      sDate = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue( "DatePaid", sDate );
        }

        /// <summary>
        /// Recomputes amounts only when the stored sent date differs after the round trip through
        /// text.
        /// </summary>
        public void SetDateSentUpdate( DateTime Date )
        {
            DateTime    OldDate = GetDateSent();
            
            SetDateSentNoUpdate( Date );

            DateTime    NewDate = GetDateSent();
            if ( OldDate != NewDate )
                UpdateAmountsFromRecords();
        }

        /// <summary>
        /// Recomputes amounts when the stored due date actually changes.
        /// </summary>
        public void SetDueDateUpdate( DateTime Date )
        {
            DateTime    OldDate = GetDueDate();
            
            SetDueDateNoUpdate( Date );

            DateTime    NewDate = GetDueDate();
            if ( OldDate != NewDate )
                UpdateAmountsFromRecords();
        }

        /// <summary>
        /// Recomputes amounts when the stored paid date actually changes.
        /// </summary>
        public void SetDatePaidUpdate( DateTime Date )
        {
            DateTime    OldDate = GetDatePaid();
            
            SetDatePaidNoUpdate( Date );

            DateTime    NewDate = GetDatePaid();
            if ( OldDate != NewDate )
                UpdateAmountsFromRecords();
        }

        /// <summary>
        /// Takes a DateTime or date text from the property grid. Other types are ignored.
        /// </summary>
        public void SetDateSentUpdate( object obj )
        {
            if ( obj is DateTime )
            {
                SetDateSentUpdate( (DateTime)obj );
                return;
            }

            if ( obj is string )
            {
                DateTime            Date = Globals.StringToDateTime( (string)obj );
                SetDateSentUpdate( Date );
            }
        }

        public void SetDueDateUpdate( object obj )
        {
            if ( obj is DateTime )
            {
                SetDueDateUpdate( (DateTime)obj );
                return;
            }

            if ( obj is string )
            {
                DateTime            Date = Globals.StringToDateTime( (string)obj );
                SetDueDateUpdate( Date );
            }
        }

        public void SetDatePaidUpdate( object obj )
        {
            if ( obj is DateTime )
            {
                SetDatePaidUpdate( (DateTime)obj );
                return;
            }

            if ( obj is string )
            {
                DateTime            Date = Globals.StringToDateTime( (string)obj );
                SetDatePaidUpdate( Date );
            }
        }

        /// <summary>
        /// Central recomputation that every Update setter triggers. It first applies the milestone
        /// range, then totals client cost from time logs and amounts from expenses for the
        /// invoice's user, project, subproject, client and date range. A milestone amount replaces
        /// that total. For example, tasks of 800 and expenses of 200 give a subtotal of 1000. The
        /// result goes through SetSubtotalUpdate, so tax, total and balance follow.
        /// </summary>
        private void UpdateAmountsFromRecords()
        {
            // Milestone dates are applied first, so the totals below use the milestone's range and
            // not the stale stored one.
            CheckSetDateRangeFromMilestone();
            
            DateTime EndDate = GetEndDate();
            // Adds one day to a set end date, so a range ending on a given day passes the
            // following midnight as its bound and that whole day counts. An unset end stays at
            // year 1.
            if ( EndDate.Year > 1970 )
                EndDate = EndDate.AddDays( 1 );

            bool            bMilestoneIdUpdate = false;
            double          dMilestoneAmount = 0;
            string          sMilestoneId = GetMilestoneId();
            if ( !string.IsNullOrEmpty( sMilestoneId ) )
                if ( QueryMilestoneAmount( out dMilestoneAmount ) )
                    bMilestoneIdUpdate = true;

            // When either date is unset, only a milestone amount allows the recomputation to go
            // on. Otherwise the stored amounts are left as they are.
            if ( GetStartDate().Year < 1970 || GetEndDate().Year < 1970 )
                if ( !bMilestoneIdUpdate )
                    return;

            // A client id is required here, so an invoice with only a project keeps its stored
            // amounts.
            if ( string.IsNullOrEmpty( GetClientId() ) )
                return;

            if ( !IsComplete() )
                return;

            TaskSet         Tasks = new TaskSet( GlobalVars );
			// The empty string arguments are passed as blanks for the filters that invoices do not
			// use. ExpenseSet's query takes one more filter than TaskSet's.
			double			dTaskCost = Tasks.QueryTotalByDbColumn( "Tasks.CostClient", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "" );

            ExpenseSet      Expenses = new ExpenseSet( GlobalVars );
			double			dExpenseCost = Expenses.QueryTotalByDbColumn( "Expenses.Amount", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "", "" );

            double          dAmount = GetAmount();
            double          dSubtotal = GetSubtotal();

            double          dTotal = dTaskCost + dExpenseCost;
            // A milestone amount replaces the summed time and expense totals entirely; it is not
            // added to them.
            if ( bMilestoneIdUpdate )
                dTotal = dMilestoneAmount;

            SetSubtotalUpdate( dTotal );
        }

		// GetTemplatePathname()
        //
        // Get our current template file if we have one else look for it in the template directories
		public string GetTemplatePathname()
		{
			// An empty TemplateFile falls back to Basic.rtf. A value that is not an existing path
			// is reduced to its file name and searched for in the user, public and program
			// template folders, in that order. When no folder has it, the original value comes
			// back unchanged, so the caller's File.Exists check fails and reports that name.
			string          sTemplateFile = GetValue( "TemplateFile" );
			if ( string.IsNullOrEmpty( sTemplateFile ) )
			{
                sTemplateFile = "Basic";
				sTemplateFile = Path.ChangeExtension( sTemplateFile, ".rtf" );
			}

			if ( !File.Exists( sTemplateFile ) )
			{
				// if not full path
				// Check user work directory
                string          filename = Path.GetFileName( sTemplateFile );
				string  sFullPath = Path.Combine( Globals.GetUserDocumentsInvoiceTemplatesDirectory(), filename );
                if ( !File.Exists( sFullPath ) ) 
                {
                    sFullPath = Path.Combine( Globals.GetPublicDocumentsInvoiceTemplatesDirectory(), filename );
                    if ( !File.Exists( sFullPath ) )
                    {
                        sFullPath = Path.Combine( Globals.GetExeInvoiceTemplatesDirectory(), filename );
                        if ( !File.Exists( sFullPath ) )
						    return sTemplateFile;

				        return sFullPath;
                    }

                    return sFullPath;
                }

				return sFullPath;
			}

			return sTemplateFile;
		}

        /// <summary>
        /// Checks that uploaded bytes look like RTF. There must be at least 5 bytes after an
        /// optional UTF-8 byte order mark, and the first 16 bytes must start with "{\rtf" once
        /// leading whitespace is trimmed. Four bytes fail at once, and a byte order mark followed
        /// by "{\rtf1" passes. sError holds a message for the user whenever the result is false.
        /// </summary>
        public static bool IsValidRtfTemplateContent( byte[] BinaryData, out string sError )
        {
            sError = "";
            if ( BinaryData == null || BinaryData.Length < 5 )
            {
                sError = "The uploaded file is not a valid RTF document.";
                return false;
            }

            int ByteOffset = 0;
            // Skips a leading UTF-8 byte order mark, so templates saved with one still pass.
            if ( BinaryData.Length >= 3 &&
                 BinaryData[0] == 0xEF &&
                 BinaryData[1] == 0xBB &&
                 BinaryData[2] == 0xBF )
            {
                ByteOffset = 3;
            }

            // Decodes only the first 16 bytes as ASCII. That is enough to see the header without
            // reading the whole file.
            int nLength = Math.Min( BinaryData.Length - ByteOffset, 16 );
            if ( nLength < 5 )
            {
                sError = "The uploaded file is not a valid RTF document.";
                return false;
            }

            string sHeader = System.Text.Encoding.ASCII.GetString( BinaryData, ByteOffset, nLength );
            // Leading whitespace before the RTF header is allowed. Any other prefix rejects the
            // file.
            if ( !sHeader.TrimStart().StartsWith( @"{\rtf" ) )
            {
                sError = "The uploaded file is not a valid RTF document. Invoice templates must be saved in RTF format (.rtf).";
                return false;
            }

            return true;
        }

        /// <summary>
        /// For a library template, TemplateFile holds its file library id. This method resolves
        /// that id and returns the entry only if its type is the invoice template type. For a plain
        /// file name, or for an entry of another type, it returns null.
        /// </summary>
        private FileLibrarySet GetCustomTemplateFileLibrarySet()
        {
            FileLibrarySet  TemplateFile = GetFileLibrarySet( GetValue( "TemplateFile" ), false );
            if ( TemplateFile != null && TemplateFile.GetFileType() == FILETYPE_INVOICE_RTF_TEMPLATE )
                return TemplateFile;

            return null;
        }

        public override string GetCustomTemplateFileType()
        {
            return FILETYPE_INVOICE_RTF_TEMPLATE;
        }

        public bool IsCustomTemplateSelected()
        {
            return GetCustomTemplateFileLibrarySet() != null;
        }

        /// <summary>
        /// A library template shows its library Name. Otherwise the bare file name of the resolved
        /// template path is shown.
        /// </summary>
        public string GetTemplateName()
        {
            FileLibrarySet TemplateFile = GetCustomTemplateFileLibrarySet();
            if ( TemplateFile != null )
                return TemplateFile.GetValue( "Name" );

            return Path.GetFileName( GetTemplatePathname() );
        }

        /// <summary>
        /// A value that resolves to a library template of the right type is stored as given.
        /// Anything else is reduced to its bare file name, so choosing a full path stores only the
        /// file name, and GetTemplatePathname searches the folders for it later. When the input is
        /// neither a TreeListItem nor a string, the current template's display name is used.
        /// </summary>
        public void SetTemplateFileUpdate( object obj )
        {
            string          sTemplateFile = GetTemplateName();
            if ( obj is TreeListItem )
                sTemplateFile = ((TreeListItem)obj).Value.ToString();
            else if ( obj is string )
                sTemplateFile = (string)obj;

            FileLibrarySet TemplateFile = GetFileLibrarySet( sTemplateFile, false );
            if ( TemplateFile != null && TemplateFile.GetFileType() == FILETYPE_INVOICE_RTF_TEMPLATE )
            {
                SetValue( "TemplateFile", sTemplateFile );
                return;
            }

            sTemplateFile = Path.GetFileName( sTemplateFile );
            SetValue( "TemplateFile", sTemplateFile );
        }

        /// <summary>
        /// Loads the template text. A library template's bytes are decoded as UTF-8, with byte
        /// order mark detection switched on in StreamReader. An empty blob is reported as an error.
        /// Otherwise the resolved file path is read with File.ReadAllText. A missing file returns
        /// false with a message that names the path searched.
        /// </summary>
        public bool GetTemplateRtfText( out string sRtfText, out string sError )
        {
            sRtfText = "";
            sError = "";

            FileLibrarySet  TemplateFile = GetCustomTemplateFileLibrarySet();
            if ( TemplateFile != null )
            {
                byte[]      BinaryData = TemplateFile.GetBinaryObject();
                if ( BinaryData == null || BinaryData.Length == 0 )
                {
                    sError = "The custom invoice template selected for this invoice is empty. Choose a different template.";
                    return false;
                }

                using ( MemoryStream MemoryStream = new MemoryStream( BinaryData ) )
                using ( StreamReader Reader = new StreamReader( MemoryStream, System.Text.Encoding.UTF8, true ) )
                {
                    sRtfText = Reader.ReadToEnd();
                }

                return true;
            }

            string          sFullPathname = GetTemplatePathname();
            if ( !File.Exists( sFullPathname ) )
            {
                sError = "Invoice template does not exist.\r\n\r\nOpen your Documents folder and make sure you have an RTF document by this name:\r\n\r\n" + sFullPathname;
                return false;
            }

            sRtfText = File.ReadAllText( sFullPathname );
            return true;
        }

        /// <summary>
        /// Builds the template dropdown. Only the first non-empty folder is listed, checked in the
        /// order public, user, program. Library templates visible to the current user are then
        /// added with their library id as the value. With no choices at all, a single warning item
        /// is returned. Otherwise a no-items entry with an empty value is put at the top.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetTemplateChoices()
        {
			List<TreeListItem> Choices = new List<TreeListItem>();

            string sPublicDirectory = Globals.GetPublicDocumentsInvoiceTemplatesDirectory();
			if ( Globals.IsDirectoryEmpty( sPublicDirectory ) )
				sPublicDirectory = Globals.GetUserDocumentsInvoiceTemplatesDirectory();

			if ( Globals.IsDirectoryEmpty( sPublicDirectory ) )
				sPublicDirectory = Globals.GetExeInvoiceTemplatesDirectory();

            if ( !Globals.IsDirectoryEmpty( sPublicDirectory ) )
			{
                // Only the top level of the folder is listed, and only files ending in .rtf. Each
                // item shows the file name and carries the full path as its value.
                foreach( string sPathname in Directory.GetFiles( sPublicDirectory, "*.rtf", SearchOption.TopDirectoryOnly ) ) 
				{
					string sSimpleName = Path.GetFileNameWithoutExtension( sPathname );
					string sFilename = Path.GetFileName( sPathname );
					Choices.Add( new TreeListItem( sFilename, sPathname, Images.GetImageStatic( Images.MSWORD ), 0 ) );
				}
			}

            FileLibrarySet  CustomTemplateSet = new FileLibrarySet( GlobalVars );
            string          sCurrentUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";
            // The current TemplateFile is passed along with the user id, which lets the library
            // query consider the invoice's own template as well as the user's visible ones.
            if ( CustomTemplateSet.QueryByFileTypeVisibleToUser( FILETYPE_INVOICE_RTF_TEMPLATE, sCurrentUserId, GetValue( "TemplateFile" ) ) > 0 )
            {
                foreach ( DataRow Row in CustomTemplateSet.Tables[CustomTemplateSet.sDbTable].Rows )
                    Choices.Add( new TreeListItem( Row["Name"].ToString(), Row["GUID"].ToString(), Images.GetImageStatic( Images.MSWORD ), 0 ) );
            }

			if ( Choices.Count == 0 )
			{
				Choices.Add( new TreeListItem( "Cannot locate invoice templates", "", Images.GetImageStatic( Images.ALERT ), 0 ) );
				return new TypeConverter.StandardValuesCollection( Choices );
			}

			Choices.Insert( 0, new TreeListItem( sNoItems, "", Images.GetImageStatic( Images.DOCUMENT_MISSING ), 0 ) );
			return new TypeConverter.StandardValuesCollection( Choices );
        }

        public string GetInvoiceNum()
        {
            // When the stored number is empty, the next free number is computed and returned
            // without being stored, so two calls can give different results if invoices are added
            // between them.
            string      sInvoiceNum = GetValue( "InvoiceNum" );
            if ( string.IsNullOrEmpty( sInvoiceNum ) )
            {
                InvoiceSet   TempInvoices = new InvoiceSet( GlobalVars );
                int          nInvoiceNum = TempInvoices.QueryNextInvoiceNum();
                sInvoiceNum = nInvoiceNum.ToString();
            }

            return sInvoiceNum;
        }

        public string GetInvoiceDocumentPathname()
        {
            // Uses InvoiceFile, or the invoice number with .rtf when that is empty. A name that
            // does not exist as given is placed in the user's invoices folder, and that folder is
            // created if it is missing.
            string          sFilename = GetValue( "InvoiceFile" );
            if ( string.IsNullOrEmpty( sFilename ) )
            {
                sFilename = GetInvoiceNum();
                sFilename = Path.ChangeExtension( sFilename, ".rtf" );
            }

            if ( !File.Exists( sFilename ) )
            {
                // if not full path
                // Check user documents invoice directory
                string  sPath = Globals.GetUserDocumentsInvoicesDirectory();
                // Path.Combine returns its second argument when that argument is rooted, so a
                // stored absolute path that does not exist stays as it is. Only a bare name gets
                // the folder added.
                Directory.CreateDirectory( sPath );
                sFilename = Path.Combine( sPath, sFilename );
            }

            return sFilename;
        }

        public SaveAndEditDocumentProperty GetInvoiceFileEditProperty()
        {
            // Wraps the document path for the property grid's save-and-edit editor. It starts
            // unsaved and uses a 256-pixel word-processor image.
            string          sPathname = GetInvoiceDocumentPathname();

            return new SaveAndEditDocumentProperty()
            {
                sPathname = sPathname,
                DocumentImage = Images.GetImageByPreferredSizeStatic( Images.MSWORD, 256 ),
                bDocumentSaved = false
            };
        }

        /// <summary>
        /// Takes a path string or the editor's property object and keeps only the file name. It
        /// then regenerates the document at once, and any error from that regeneration is dropped.
        /// </summary>
        public void SetInvoiceFile( object obj )
        {
            string          sPathname = GetInvoiceDocumentPathname();

            if ( obj is string )
                sPathname = obj as string;
            else if ( obj is SaveAndEditDocumentProperty )
                sPathname = (obj as SaveAndEditDocumentProperty).sPathname;

            sPathname = Path.GetFileName( sPathname );
            SetValue( "InvoiceFile", sPathname );

            string          sCreateInvoiceDocumentError;
            CreateInvoiceDocumentFile( out sCreateInvoiceDocumentError );
        }

        /// <summary>
        /// Writes the filled invoice document to disk. The order matters: completeness check,
        /// document path, template text, invoice display options, recomputed amounts, record query,
        /// tag replacement, and finally the write. Failures come back in the out error text and are
        /// not thrown, and an exception's text includes its stack trace.
        /// </summary>
        public void CreateInvoiceDocumentFile( out string sCreateInvoiceDocumentError )
        {
            sCreateInvoiceDocumentError = "";

            // The current display options are saved here and restored in the finally block, so the
            // invoice's temporary filters do not leak into the caller's view.
            BaseDisplayOptions  TempDisplayOptions = PerformOperationsDisplayOptions;

            try
            {
                if ( !IsComplete() )
                {
                    sCreateInvoiceDocumentError = INCOMPLETE_INVOICE_MESSAGE;
                    return;
                }

                string          sInvoiceDocumentPathname = GetInvoiceDocumentPathname();

                string          sData;
                if ( !GetTemplateRtfText( out sData, out sCreateInvoiceDocumentError ) )
                    return;

                // Amounts are recomputed before the records are queried, so the totals in the
                // document match the same client, project and range filters as the detail lines.
                PerformOperationsDisplayOptions = BuildDisplayOptionsForInvoiceChoices();
                
                // Now what if we didn't do anything....we need to update amounts again
                UpdateAmountsFromRecords();

                // Query the task and expense records
                QueryInvoiceDocumentRecords();

				// Tag errors raised by the engine are thrown from ReplaceTemplateTags and end up
				// in the catch below, so a broken template produces no file.
				ReplaceTemplateTags( ref sData );

                File.WriteAllText( sInvoiceDocumentPathname, sData );
            }
            catch ( Exception ex )
            {
                sCreateInvoiceDocumentError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }
            finally
            {
                PerformOperationsDisplayOptions = TempDisplayOptions;
            }
        }

        /// <summary>
        /// Same pipeline as CreateInvoiceDocumentFile, but the filled RTF is returned as text with
        /// a file name and extension in place of a file on disk. The document path is used only for
        /// those names. It returns true only when the text was built.
        /// </summary>
        public bool CreateInvoiceDocumentFileForDownload( out string sFileData, out string sFileName, out string sFileExt, out string sCreateInvoiceDocumentError )
        {
            sFileData = "";
            sFileName = "";
            sFileExt = "";
            sCreateInvoiceDocumentError = "";

            BaseDisplayOptions  TempDisplayOptions = PerformOperationsDisplayOptions;

            try
            {
                if ( !IsComplete() )
                {
                    sCreateInvoiceDocumentError = INCOMPLETE_INVOICE_MESSAGE;
                    return false;
                }

                string          sInvoiceDocumentPathname = GetInvoiceDocumentPathname();

                string          sData;
                if ( !GetTemplateRtfText( out sData, out sCreateInvoiceDocumentError ) )
                    return false;

                PerformOperationsDisplayOptions = BuildDisplayOptionsForInvoiceChoices();
                
                // Now what if we didn't do anything....we need to update amounts again
                UpdateAmountsFromRecords();

                // Query the task and expense records
                QueryInvoiceDocumentRecords();

				ReplaceTemplateTags( ref sData );

                sFileData = sData;
                sFileName = Path.GetFileName( sInvoiceDocumentPathname );
                sFileExt = Path.GetExtension( sInvoiceDocumentPathname );

                return true;
            }
            catch ( Exception ex )
            {
                sCreateInvoiceDocumentError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }
            finally
            {
                PerformOperationsDisplayOptions = TempDisplayOptions;
            }

            return false;
        }

        /// <summary>
        /// Loads the time logs and expenses this invoice covers into the shared record sets, using
        /// the same filters and end-plus-one-day bound as the totals. An incomplete invoice gets
        /// new, unfilled sets, which replace any earlier results so nothing stale is rendered or
        /// marked.
        /// </summary>
        public void QueryInvoiceDocumentRecords()
        {
            if ( !IsComplete() )
            {
                QueryRecordsTaskSet = new TaskSet( GlobalVars );
                QueryRecordsExpenseSet = new ExpenseSet( GlobalVars );
                return;
            }

            DateTime EndDate = GetEndDate();
            if ( EndDate.Year > 1970 )
                EndDate = EndDate.AddDays( 1 );

            QueryRecordsTaskSet = new TaskSet( GlobalVars );
            QueryRecordsTaskSet.QueryByValues( GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "" );

            QueryRecordsExpenseSet = new ExpenseSet( GlobalVars );
            QueryRecordsExpenseSet.QueryByValues( GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "", "" );
        }

        public void MarkContributingRecordsAsBilled()
        {
            // Overload for callers that do not need the counts of records changed.
            int nTimeLogsMarked, nExpensesMarked;
            MarkContributingRecordsAsBilled( out nTimeLogsMarked, out nExpensesMarked );
        }

        public bool IsComplete()
        {
            // Complete means the invoice has a client id, or a project id that resolves to a real
            // project. Document creation, record queries and billing changes all require this.
            return !string.IsNullOrEmpty( GetClientId() ) || !string.IsNullOrEmpty( GetProjectId() );
        }

        public void MarkContributingRecordsAsBilled( out int nTimeLogs, out int nExpenses )
        {
            // Marks as billed each record found by the last QueryInvoiceDocumentRecords. Each
            // record is loaded by GUID, and records already billed are skipped. The counts include
            // only records actually changed. Without a prior query, the sets are null and nothing
            // changes.
            nTimeLogs = 0;
            nExpenses = 0;

            // Return if invoice doesn't have enough info
            if ( !IsComplete() )
                return;

            if ( QueryRecordsTaskSet != null )
            {
                DataTable	TimelogsTable = QueryRecordsTaskSet.Tables["Tasks"];
                if ( TimelogsTable != null )
                {
                    foreach ( DataRow Row in TimelogsTable.Rows )
                    {
                        string  sGUID = Row["GUID"].ToString();

                        TaskSet ProjectTask = GetTimelogSet( sGUID, true );
                        if ( ProjectTask != null && !ProjectTask.IsBilled() )
                        {
                            // The billed flag is written as the text "true". The history hint
                            // labels the change before the save.
                            ProjectTask.SetValue( "Billed", "true" );
                            ProjectTask.sHistoryHint = "Invoice marked billed";
                            ProjectTask.Update();
                            nTimeLogs++;
                        }
                    }
                }
            }

            if ( QueryRecordsExpenseSet != null )
            {
                DataTable	ExpensesTable = QueryRecordsExpenseSet.Tables["Expenses"];
                if ( ExpensesTable != null )
                {
                    foreach ( DataRow Row in ExpensesTable.Rows )
                    {
                        string  sGUID = Row["GUID"].ToString();

                        ExpenseSet  ProjectExpense = GetExpenseSet( sGUID, true );
                        if ( ProjectExpense != null && !ProjectExpense.IsBilled() )
                        {
                            // Expenses use SetBilled, whereas time logs above write the column
                            // directly. Both are saved with the same history hint.
                            ProjectExpense.SetBilled( true );
                            ProjectExpense.sHistoryHint = "Invoice marked billed";
                            ProjectExpense.Update();
                            nExpenses++;
                        }
                    }
                }
            }
        }

        public void MarkContributingRecordsAsUnbilled( out int nTimeLogs, out int nExpenses )
        {
            // Clears the billed flag by filter criteria in one step and needs no prior record
            // query. The counts come from SetBilledFalseByValues, and the date bound is the end
            // date plus one day, as in the totals.
            nTimeLogs = 0;
            nExpenses = 0;

            // Return if invoice doesn't have enough info
            if ( !IsComplete() )
                return;

            DateTime EndDate = GetEndDate();
            if ( EndDate.Year > 1970 )
                EndDate = EndDate.AddDays( 1 );

            TaskSet  Timelogs = new TaskSet( GlobalVars );
            nTimeLogs = Timelogs.SetBilledFalseByValues( GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "", "Invoice unbilled" );

            ExpenseSet  Expenses = new ExpenseSet( GlobalVars );
            nExpenses = Expenses.SetBilledFalseByValues( GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "", "", "Invoice unbilled" );
        }

        private static void SetBilledChangeToast( MenuCmdItem MenuCmdItem, bool bHasFilter, string sTitle, string sVerb, int nTimeLogs, int nExpenses )
        {
            // Shows the outcome of a billing change as a toast. An incomplete invoice gets the
            // incomplete message, zero changes get a short notice, and otherwise the toast lists
            // counts such as "3 time log(s) marked Billed" and the expense count on a second line.
            if ( MenuCmdItem == null )
                return;

            if ( !bHasFilter )
            {
                MenuCmdItem.SetToast( ToastLevel.Info, sTitle, INCOMPLETE_INVOICE_MESSAGE );
                return;
            }

            if ( nTimeLogs == 0 && nExpenses == 0 )
            {
                MenuCmdItem.SetToast( ToastLevel.Info, sTitle, "No time logs or expenses needed to change." );
                return;
            }

            MenuCmdItem.SetToast( ToastLevel.Success, sTitle, nTimeLogs.ToString() + " time log(s) " + sVerb + "\r\n" + nExpenses.ToString() + " expense(s) " + sVerb );
        }

        public override void DeleteRecordAndDependents()
        {
            // Before the invoice is deleted, the time logs and expenses it covers are set back to
            // unbilled with a history note. An incomplete invoice is deleted without touching any
            // records.
            if ( IsComplete() )
            {
                DateTime EndDate = GetEndDate();
                if ( EndDate.Year > 1970 )
                    EndDate = EndDate.AddDays( 1 );

                TaskSet Timelogs = new TaskSet( GlobalVars );
                Timelogs.SetBilledFalseByValues( GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "", "Invoice deleted, marked unbilled" );

                ExpenseSet Expenses = new ExpenseSet( GlobalVars );
                Expenses.SetBilledFalseByValues( GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "", "", "Invoice deleted, marked unbilled" );
            }

            DeleteRecord();
        }

        public double QueryTotalInvoiceHours()
        {
            // Sums time log durations over the invoice's filters. Before the completeness check,
            // it replaces QueryRecordsTaskSet with a new, unfilled TaskSet.
            DateTime EndDate = GetEndDate();
            if ( EndDate.Year > 1970 )
                EndDate = EndDate.AddDays( 1 );

            QueryRecordsTaskSet = new TaskSet( GlobalVars );

			if ( !IsComplete() )
				return 0;

            TaskSet  Tasks = new TaskSet( GlobalVars );

            return Tasks.QueryTotalByDbColumn( "Tasks.Duration", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "" );
        }

        public double QueryTotalInvoiceHourlyCost()
        {
			// Sums the client cost of matching time logs. It returns 0 for an incomplete invoice.
			if ( !IsComplete() )
				return 0;

            DateTime EndDate = GetEndDate();
            if ( EndDate.Year > 1970 )
                EndDate = EndDate.AddDays( 1 );

            TaskSet  Tasks = new TaskSet( GlobalVars );

            return Tasks.QueryTotalByDbColumn( "Tasks.CostClient", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "" );
        }

        public double QueryTotalInvoiceExpenses()
        {
			// Sums matching expense amounts. It returns 0 for an incomplete invoice.
			if ( !IsComplete() )
				return 0;

            DateTime EndDate = GetEndDate();
            if ( EndDate.Year > 1970 )
                EndDate = EndDate.AddDays( 1 );

            ExpenseSet  Expenses = new ExpenseSet( GlobalVars );

            return Expenses.QueryTotalByDbColumn( "Expenses.Amount", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "", "" );
        }

        public string QueryTotalInvoiceHoursAsText()
        {
            // Two decimal places, so 7.5 hours reads as "7.50".
            return QueryTotalInvoiceHours().ToString( "F2" );
        }

        public string QueryTotalInvoiceHourlyCostAsText()
        {
            return QueryTotalInvoiceHourlyCost().ToString( "c" );
        }

        public string QueryTotalInvoiceExpensesAsText()
        {
            return QueryTotalInvoiceExpenses().ToString( "c" );
        }

        private void ReplaceTemplateTags( ref string sData )
        {
			// Fills the template's bracketed tags in order: column limit tags, fixed invoice
			// fields, detail tables, totals, then task and expense tags derived from their names,
			// then embedded reports. Any INV_ tag still left is blanked, so a misspelt tag
			// vanishes from the output and is not printed. Both helpers record the tag, so later
			// passes skip it. Plain values go through SetTag and the RTF fragments built here
			// through SetTagRaw.
			SimpleRtfTemplateEngine Engine = new SimpleRtfTemplateEngine( sData, "[", "]" );
			HashSet<string> RegisteredTags = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
			Action<string, string> SetTagValue = delegate( string sTag, string sValue )
			{
				Engine.SetTag( sTag, sValue );
				RegisteredTags.Add( sTag );
			};
			Action<string, string> SetTagFragment = delegate( string sTag, string sRtfFragment )
			{
				Engine.SetTagRaw( sTag, sRtfFragment );
				RegisteredTags.Add( sTag );
			};
            // A tag such as [INV_COLUMN_LIMIT_30] sets the cell limit to 30. No digits, zero or a
            // negative value falls back to 50. Only the first such tag counts, and all of them are
            // removed from the output.
            List<string>    ColumnLimitTags = Engine.FindTagsByPrefix( "INV_COLUMN_LIMIT_" );
            if ( ColumnLimitTags.Count > 0 )
            {
                Match       Match = Regex.Match( ColumnLimitTags[0], @"_(\d+)\]$" );
                iColmLimit = Match.Success ? Globals.StringToLong( Match.Groups[1].Value ) : 0;
                if ( iColmLimit <= 0 )
                    iColmLimit = COLM_LIMIT;
            }
            foreach ( string sTag in ColumnLimitTags )
                SetTagValue( sTag, "" );

            // A blank ClientSet supplies this company's own tax id and address, and the address
            // goes in as an RTF fragment.
            ClientSet       companyInfoSet = new ClientSet( GlobalVars );

            SetTagValue( "[INV_NUM]", GetPropertyObjectValueAsString( "InvoiceNum" ) );
            SetTagValue( "[INV_SUBTOTAL]", GetSubtotalAsString() );
            SetTagValue( "[INV_TOTAL]", GetAmountAsString() );
            SetTagValue( "[INV_TAX_RATE]", GetPropertyObjectValueAsString( "TaxRate" ) );
            SetTagValue( "[INV_TAX]", GetPropertyObjectValueAsString( "TaxAmount" ) );
            SetTagValue( "[INV_DATE]", GetDateSent().ToShortDateString() );
            SetTagValue( "[INV_PO]", GetPropertyObjectValueAsString( "PO" ) );
            SetTagValue( "[INV_TERMS]", GetPropertyObjectValueAsString( "Terms" ) );
            SetTagValue( "[INV_DUE]", GetDueDate().ToShortDateString() );
            SetTagValue( "[INV_REP]", GetPropertyObjectValueAsString( "Representative" ) );
            SetTagValue( "[INV_PROJECT]", GetProjectName() );
            SetTagValue( "[INV_SUBSYSTEM]", GetSubprojectName() );
            SetTagValue( "[INV_MILESTONE]", GetMilestoneName() );
            SetTagValue( "[INV_USER]", GetUserName() );
            SetTagValue( "[INV_NOTE]", GetPropertyObjectValueAsString( "InvoiceNote" ) );
            SetTagValue( "[INV_STARTDATE]", GetStartDateAsString() );
            SetTagValue( "[INV_ENDDATE]", GetEndDateAsString() );
            // Detail tables and addresses are RTF fragments, not plain values, because they carry
            // paragraph and tab stop controls.
            SetTagFragment( "[INV_TASK_DETAIL]", GetTaskDetail() );
            SetTagFragment( "[INV_EXPENSE_DETAIL]", GetExpenseDetail() );
            SetTagValue( "[INV_TAXID]", companyInfoSet.QueryThisCompanyTaxId() );
            SetTagFragment( "[INV_ADDRESS]", companyInfoSet.QueryThisCompanyAddress() );
            SetTagFragment( "[INV_CLIENT]", GetClientAddress() );
	    string sTaskTotalRounded, sTaskTotalActual, sTaskTotalClient, sTaskTotalSalary;
	    // Totals are queried again from the database and not taken from the loaded record sets.
	    // The rounded hours text is the same as the actual hours text.
	    GetTaskTotals( out sTaskTotalRounded, out sTaskTotalActual, out sTaskTotalClient, out sTaskTotalSalary );
            SetTagValue( "[INV_TASK_TOTAL_ROUNDED]", sTaskTotalRounded );
            SetTagValue( "[INV_TASK_TOTAL_ACTUAL]", sTaskTotalActual );
            SetTagValue( "[INV_TASK_TOTAL_CLIENT]", sTaskTotalClient );
            SetTagValue( "[INV_TASK_TOTAL_SALARY]", sTaskTotalSalary );
	    string sExpenseTotalAmount, sExpenseTotalDistance;
	    GetExpenseTotals( out sExpenseTotalAmount, out sExpenseTotalDistance );
            SetTagValue( "[INV_EXP_TOTAL_AMOUNT]", sExpenseTotalAmount );
            SetTagValue( "[INV_EXP_TOTAL_DISTANCE]", sExpenseTotalDistance );

            // Task tags not already set are resolved by name. For example, [INV_TASK_TEXT1] maps
            // to UserText1 and renders one value per time log, separated by paragraph breaks. An
            // unknown name renders empty. The INV_TASK_TOTAL tags are skipped here because they
            // were set above.
            foreach ( string sTag in Engine.FindTagsByPrefix( "INV_TASK_" ) )
            {
                if ( RegisteredTags.Contains( sTag ) )
                    continue;

                string sDbColumn = GetTaskColumnDbColumn( sTag );
                SetTagFragment( sTag, string.IsNullOrEmpty( sDbColumn ) ? "" : GetTaskDetail( sDbColumn ) );
            }

            // Expense tags not already set are resolved through the expense property names. The
            // two INV_EXP_TOTAL tags were set above and are skipped.
            foreach ( string sTag in Engine.FindTagsByPrefix( "INV_EXP_" ) )
            {
                if ( RegisteredTags.Contains( sTag ) )
                    continue;

                string sDbColumn = GetExpenseDbColumn( sTag );
                SetTagFragment( sTag, string.IsNullOrEmpty( sDbColumn ) ? "" : GetExpenseDetail( sDbColumn ) );
            }

            // A tag such as [INV_EMBED_RTF:Summary.rpt] has the prefix and the closing bracket cut
            // off, leaving "Summary.rpt", and the tag is replaced by that report's exported RTF or
            // by an error text.
            string sEmbedPrefix = "[INV_EMBED_RTF:";
            foreach ( string sTag in Engine.FindTagsByPrefix( "INV_EMBED_RTF:" ) )
            {
                string sPathname = sTag.Substring( sEmbedPrefix.Length, sTag.Length - sEmbedPrefix.Length - 1 );
                SetTagFragment( sTag, GetRtfReportText( sPathname ) );
            }

            // Any remaining INV_ tag becomes empty text, so unknown or misspelt tags disappear
            // from the document.
            foreach ( string sTag in Engine.FindTagsByPrefix( "INV_" ) )
            {
                if ( !RegisteredTags.Contains( sTag ) )
                    SetTagValue( sTag, "" );
            }

            string sReplaceError;
            // A render error is thrown as an exception, so the document callers report it through
            // their catch blocks.
            string sRendered = Engine.Render( out sReplaceError );
            if ( !string.IsNullOrEmpty( sReplaceError ) )
                throw new Exception( sReplaceError );

            sData = sRendered;
        }

        private string GetTaskDetail( string sDbColumn = "" )
        {
            // With no column, builds a four-column table with a header row: start, actual,
            // description and client cost. With a column, lists that single column for each time
            // log. A null record set gives empty text.
            if ( QueryRecordsTaskSet == null )
                return "";

            string          sDetail = "";

            if ( sDbColumn == "" )
            {
				List<string>    Columns = new List<string>();
				Columns.Add( "Start_Property" );
				Columns.Add( "Actual_Property" );
				Columns.Add( "Desc" );
				Columns.Add( "Amount" );
                AddRtfTaskColumnHeaders( ref sDetail, Columns );

                AddRtfTaskColumnData( ref sDetail, Columns );
            }
            else
                AddRtfTaskColumnData( ref sDetail, sDbColumn );

            return sDetail;
        }

        private string GetExpenseDetail( string sDbColumn = "" )
        {
            // Same shape as GetTaskDetail for expenses: start, distance, description and amount
            // with a header row, or one column per expense when a column is named.
            if ( QueryRecordsExpenseSet == null )
                return "";

            string          sDetail = "";

            if ( sDbColumn == "" )
            {
				List<string>    Columns = new List<string>();
				Columns.Add( "Start_Property" );
				Columns.Add( "Distance_Property" );
				Columns.Add( "Description" );
				Columns.Add( "Amount_Property" );
                AddRtfExpenseColumnHeaders( ref sDetail, Columns );

                AddRtfExpenseColumnData( ref sDetail, Columns );
            }
            else
                AddRtfExpenseColumnData( ref sDetail, sDbColumn );

            return sDetail;
        }

        /// <summary>
        /// Emits RTF tab stops for the columns, then a header row. Positions in inches are turned
        /// into twips at 1440 per inch: 1.5 gives \tx2160, 2.5 gives \tx3600, and the amount column
        /// at 6.625 gives a right-aligned \tqr\tx9540. Start sits at 0, gets no tab stop and begins
        /// at the margin.
        /// </summary>
        private void AddRtfTaskColumnHeaders( ref string sDetail, List<string> DbColumns )
        {
            int             nCols = DbColumns.Count;
            for ( int i = 0; i < nCols; i++ )
            {
                bool        bRight = false;
                double      dInches = 2.0;
                string      sColumn = DbColumns[i];
                switch ( sColumn )
  	{
                    case "Start_Property":
                        dInches = 0;
                        break;
                    case "Actual_Property":
                        dInches = 1.5;
                        break;
                    case "Desc":
                        dInches = 1.5 + 1;
                        break;
                    case "Amount":
                        dInches = 6.5 + 0.125;
                        bRight = true;
                        break;
  }

                // A column with no entry in the switch gets the default of 2 inches, which is 2880
                // twips.
                int         nTwips = (int)( dInches * 1440 );
                if ( nTwips > 0 )
                {
                    string  sFormat = string.Format( @"\tx{0}", nTwips );
                    if ( bRight )
                        sDetail += @"\tqr";

                    sDetail += sFormat;
                }
            }

            // Property names get friendly labels. Desc and Amount are printed as they are, and a
            // tab character comes before every label except the first.
            for ( int i = 0; i < nCols; i++ )
            {
                string      sColumnText = DbColumns[i];
                switch ( sColumnText )
 {
                    case "Start_Property":
                        sColumnText = "Start";
                        break;
                    case "Actual_Property":
                        sColumnText = "Actual";
                        break;
  }

                // tabs, 2 inches, right
                if ( i > 0 )
                    sDetail += "\t";

                sDetail += sColumnText;
            }

            // The header row ends with a braced \par, so the data rows start on a new line.
            sDetail += @"{\par}";
        }

        /// <summary>
        /// Writes one tab-separated line per time log, looking each record up by GUID and skipping
        /// those that do not resolve. Amount is read from CostClient_Property. Text longer than the
        /// limit is cut and "..." is added: with a limit of 50, a 60-character description becomes
        /// 53 characters. A \par goes between rows but not after the last one.
        /// </summary>
        private void AddRtfTaskColumnData( ref string sDetail, List<string> DbColumns )
        {
            if ( QueryRecordsTaskSet == null )
                return;

            DataTable  TasksTable = QueryRecordsTaskSet.Tables[QueryRecordsTaskSet.sDbTable];
            if ( TasksTable == null )
                return;

            if ( TasksTable.Rows.Count == 0 )
                return;

            for ( int i = 0; i < TasksTable.Rows.Count; i++ )
  {
                string      sGUID = TasksTable.Rows[i]["GUID"].ToString();
                TaskSet     TaskItem = GetTimelogSet( sGUID, false );
                if ( TaskItem == null )
                    continue;

                for ( int j = 0; j < DbColumns.Count; j++ )
                {
                    string  sDbColumn = DbColumns[j];
                    if ( sDbColumn == "Amount" )
                        sDbColumn = "CostClient_Property";

                    string  sText = TaskItem.GetPropertyObjectValueAsString( sDbColumn );
                    if ( sText.Length > iColmLimit )
                        sText = sText.Substring(0, iColmLimit) + "...";
                    if ( j > 0 )
                        sDetail += "\t";

                    sDetail += sText;
                }

                if ( i < TasksTable.Rows.Count - 1 )
                    sDetail += @"{\par}";
            }
        }

        /// <summary>
        /// Single-column version: one value per time log, cut to the limit, with a \par between
        /// rows and none after the last.
        /// </summary>
        private void AddRtfTaskColumnData( ref string sDetail, string sDbColumn )
        {
            if ( QueryRecordsTaskSet == null )
                return;

            DataTable TasksTable = QueryRecordsTaskSet.Tables[QueryRecordsTaskSet.sDbTable];
            if ( TasksTable == null )
                return;

            if ( TasksTable.Rows.Count == 0 )
                return;
            for ( int i = 0; i < TasksTable.Rows.Count; i++ )
            {
                string      sGUID = TasksTable.Rows[i]["GUID"].ToString();
                TaskSet     TaskItem = GetTimelogSet( sGUID, false );
                if ( TaskItem == null )
                    continue;

                string      sText = TaskItem.GetPropertyObjectValueAsString( sDbColumn );
                if ( sText.Length > iColmLimit )
                    sText = sText.Substring(0, iColmLimit) + "...";

                sDetail += sText;

                if ( i < TasksTable.Rows.Count - 1 )
                    sDetail += @"{\par}";
            }
        }

        /// <summary>
        /// Same layout as the task headers, with distance at 1.5 inches, description at 2.5 and a
        /// right-aligned amount at 6.625 inches. Distance_Property and Amount_Property get friendly
        /// labels.
        /// </summary>
        private void AddRtfExpenseColumnHeaders( ref string sDetail, List<string> DbColumns )
        {
            int             nCols = DbColumns.Count;
            for ( int i = 0; i < nCols; i++ )
            {
                bool        bRight = false;
                double      dInches = 2.0;
                string      sColumn = DbColumns[i];
                switch ( sColumn )
  {
                    case "Start_Property":
                        dInches = 0;
                        break;
                    case "Distance_Property":
                        dInches = 1.5;
                        break;
                    case "Description":
                        dInches = 1.5 + 1;
                        break;
                    case "Amount_Property":
                        dInches = 6.5 + 0.125;
                        bRight = true;
                        break;
  }


                int         nTwips = (int)( dInches * 1440 );
                if ( nTwips > 0 )
                {
                    string  sFormat = string.Format( @"\tx{0}", nTwips );
                    if ( bRight )
                        sDetail += @"\tqr";

                    sDetail += sFormat;
                }
            }

            for ( int i = 0; i < nCols; i++ )
            {
                string      sColumnText = DbColumns[i];
                switch ( sColumnText )
 {
                    case "Start_Property":
                        sColumnText = "Start";
                        break;
                    case "Distance_Property":
                        sColumnText = "Distance";
                        break;
                    case "Amount_Property":
                        sColumnText = "Amount";
                        break;
  }

                // tabs, 2 inches, right
                if ( i > 0 )
                    sDetail += "\t";

                sDetail += sColumnText;
            }

            sDetail += @"{\par}";
        }

        /// <summary>
        /// Same as the task data rows for expenses, except that the named properties are read
        /// directly with no column remapping.
        /// </summary>
        private void AddRtfExpenseColumnData( ref string sDetail, List<string> DbColumns )
        {
            if ( QueryRecordsExpenseSet == null )
                return;

            DataTable  ExpensesTable = QueryRecordsExpenseSet.Tables[QueryRecordsExpenseSet.sDbTable];
            if ( ExpensesTable == null )
                return;

            if ( ExpensesTable.Rows.Count == 0 )
                return;

            for ( int i = 0; i < ExpensesTable.Rows.Count; i++ )
            {
                string      sGUID = ExpensesTable.Rows[i]["GUID"].ToString();
                ExpenseSet  ExpenseItem = GetExpenseSet( sGUID, false );
                if ( ExpenseItem == null )
                    continue;

                for ( int j = 0; j < DbColumns.Count; j++ )
                {
                    string  sText = ExpenseItem.GetPropertyObjectValueAsString( DbColumns[j] );
                    if ( sText.Length > iColmLimit )
                        sText = sText.Substring(0, iColmLimit) + "...";
                    if ( j > 0 )
                        sDetail += "\t";

                    sDetail += sText;
                }

                if ( i < ExpensesTable.Rows.Count - 1 )
                    sDetail += @"{\par}";
            }
        }

        /// <summary>
        /// Single-column expense version, with the same truncation and row separators.
        /// </summary>
        private void AddRtfExpenseColumnData( ref string sDetail, string sDbColumn )
        {
            if ( QueryRecordsExpenseSet == null )
                return;

            DataTable ExpensesTable = QueryRecordsExpenseSet.Tables[QueryRecordsExpenseSet.sDbTable];
            if ( ExpensesTable == null )
                return;

            if ( ExpensesTable.Rows.Count == 0 )
                return;
            for ( int i = 0; i < ExpensesTable.Rows.Count; i++ )
            {
                string      sGUID = ExpensesTable.Rows[i]["GUID"].ToString();
                ExpenseSet  ExpenseItem = GetExpenseSet( sGUID, false );
                if ( ExpenseItem == null )
                    continue;

                string      sText = ExpenseItem.GetPropertyObjectValueAsString( sDbColumn );
                if ( sText.Length > iColmLimit )
                    sText = sText.Substring(0, iColmLimit) + "...";

                sDetail += sText;

                if ( i < ExpensesTable.Rows.Count - 1 )
                    sDetail += @"{\par}";
            }
        }

        /// <summary>
        /// Gives the four task totals as text: hours with two decimals, client and salary costs as
        /// currency. An incomplete invoice gets zeros. The rounded hours text is always a copy of
        /// the actual hours text.
        /// </summary>
        private void GetTaskTotals( out string sRoundedHours, out string sActualHours, out string sCostClient, out string sCostSalary )
        {
            if ( !IsComplete() )
            {
                sActualHours = ( 0.0 ).ToString( "F2" );
                sCostClient = ( 0.0 ).ToString( "c" );
                sCostSalary = ( 0.0 ).ToString( "c" );
								sRoundedHours = sActualHours;
                return;
            }

            DateTime EndDate = GetEndDate();
            if ( EndDate.Year > 1970 )
                EndDate = EndDate.AddDays( 1 );

            TaskSet  Tasks = new TaskSet( GlobalVars );
            double   dActual = Tasks.QueryTotalByDbColumn( "Tasks.Duration", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "" );

            TaskSet  TasksRounded = new TaskSet( GlobalVars );
            double   dTaskCost = TasksRounded.QueryTotalByDbColumn( "Tasks.CostClient", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "" );

            TaskSet  TasksRate = new TaskSet( GlobalVars );
						double   dSalaryCost = TasksRate.QueryTotalByDbColumn( "Tasks.CostSalary", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "" );

            sActualHours = dActual.ToString( "F2" );
            sCostClient = dTaskCost.ToString( "c" );
            sCostSalary = dSalaryCost.ToString( "c" );

						sRoundedHours = sActualHours;
        }

        /// <summary>
        /// Gives the expense amount as currency and the distance as a whole number. The cast
        /// truncates the distance, so 12.9 becomes "12". An incomplete invoice gets a zero currency
        /// amount and "0".
        /// </summary>
        private void GetExpenseTotals( out string sAmount, out string sDistance )
        {
            if ( !IsComplete() )
            {
                sAmount = ( 0.0 ).ToString( "c" );
                sDistance = "0";
                return;
            }

            DateTime EndDate = GetEndDate();
            if ( EndDate.Year > 1970 )
                EndDate = EndDate.AddDays( 1 );

            ExpenseSet  Expenses = new ExpenseSet( GlobalVars );
            double      dAmount = Expenses.QueryTotalByDbColumn( "Expenses.Amount", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "", "" );

            ExpenseSet  Distance = new ExpenseSet( GlobalVars );
            int         nDistance = (int)Distance.QueryTotalByDbColumn( "Expenses.Distance", GetStartDate(), EndDate, GetUserId(), GetProjectId(), GetSubprojectId(), "", "", GetClientId(), "", "" );

            sAmount = dAmount.ToString( "c" );
            sDistance = nDistance.ToString();
        }

        private string GetTaskColumnDbColumn( string sTag )
        {
		    // Fixed tag-to-column map for task tags. Tags not listed fall through to the name
		    // lookup below.
		    if ( sTag == "[INV_TASK_START]" )
				return "StartTime";
		    if ( sTag == "[INV_TASK_START_SHORT]" )
				return "StartShort_Property";
		    if ( sTag == "[INV_TASK_STOP]" )
				return "EndTime";
		    if ( sTag == "[INV_TASK_ACTUAL_WORK]" )
				return "Actual_Property";
		    if ( sTag == "[INV_TASK_ROUNDED]" )
				return "ActualRounded_Property";
		    if ( sTag == "[INV_TASK_DESCRIPTION]" )
				return "Desc";
		    if ( sTag == "[INV_TASK_PROJECT]" )
				return "Project_Property";
		    if ( sTag == "[INV_TASK_SUBSYSTEM]" )
				return "Subproject_Property";
		    if ( sTag == "[INV_TASK_CATEGORY]" )
				return "Category_Property";
		    if ( sTag == "[INV_TASK_CLIENT]" )
				return "Client_Property";
		    if ( sTag == "[INV_TASK_BILLABLE]" )
				return "Billable";
		    if ( sTag == "[INV_TASK_BILLED]" )
				return "Billed";
		    if ( sTag == "[INV_TASK_COST_CLIENT]" )
				return "CostClient_Property";
		    if ( sTag == "[INV_TASK_COST_SALARY]" )
				return "CostSalary_Property";
		    if ( sTag == "[INV_TASK_CLIENT_RATE]" )
				return "ClientRate_Property";
		    if ( sTag == "[INV_TASK_SALARY_RATE]" )
				return "SalaryRate_Property";
		    if ( sTag == "[INV_TASK_TEXT1]" )
				return "UserText1";
		    if ( sTag == "[INV_TASK_TEXT2]" )
				return "UserText2";
		    if ( sTag == "[INV_TASK_TEXT3]" )
				return "UserText3";

            // Takes the middle of the tag and turns underscores into spaces, so
            // [INV_TASK_HOURLY_RATE] becomes "HOURLY RATE". That text is then looked up among
            // TaskSet's property names to find the column.
            string          sPrefix = "[INV_TASK_";
            string          sName = sTag;
            sName = sName.Remove( 0, sPrefix.Length );
            sName = sName.Remove( sName.Length - 1 );
            sName = sName.Replace( "_", " " );
            return RecordsetPropertyDescriptor.FindDbColumnByPropertyName( new TaskSet( GlobalVars ).GetPropertyDescriptors(), sName );
        }

        private string GetExpenseDbColumn( string sTag )
        {
            // Same name derivation for expense tags: [INV_EXP_VENDOR_NAME] becomes "VENDOR NAME",
            // which is looked up among ExpenseSet's property names.
            string          sPrefix = "[INV_EXP_";
            string          sName = sTag;
            sName = sName.Remove( 0, sPrefix.Length );
            sName = sName.Remove( sName.Length - 1 );
            sName = sName.Replace( "_", " " );
            return RecordsetPropertyDescriptor.FindDbColumnByPropertyName( new ExpenseSet( GlobalVars ).GetPropertyDescriptors(), sName );
        }

        private string GetRtfReportText( string sPathname )
        {
            // Exports a report file as RTF text for embedding. It resolves the path, creates and
            // loads the report, exports it to a fixed temporary file, reads that file and deletes
            // it in the finally block. Every failure is returned as text that ends up in the
            // document, not as an exception.
            string          sOutFilename = "";

			try
			{
				string			sReportPathname, sTriedPathnames;
				// The list of paths tried is already RTF-escaped with \par breaks, so it shows one
				// path per line in the document.
				if ( !GetFullRtfReportPathname( sPathname, out sReportPathname, out sTriedPathnames ) )
					return @"Report does not exist. Tried here:\par" + "\r\n" + sTriedPathnames;

				string          sError = "";
				object          Report = CreateRptReportIntance( out sError );
                if ( Report == null )
					return @"There was a problem loading the report module: " + sError;

				if ( !LoadRptReport( Report, sReportPathname, out sError ) )
					return @"There was a problem loading the report: " + sError;

				// The export always goes to the same name in the temporary folder, so an earlier
				// copy is deleted first and any read afterwards sees only this export.
				sOutFilename = Path.Combine( Path.GetTempPath(), "tempfileexport.rtf" );
				File.Delete( sOutFilename );
					if ( !ExportRptReport( sReportPathname, sOutFilename, out sError ) )
					return @"There was a problem exporting the report: " + sError;

				string          sExportedData = "";
                if ( File.Exists( sOutFilename ) )
                    sExportedData = System.IO.File.ReadAllText( sOutFilename );

                if ( string.IsNullOrEmpty(sExportedData) )
					return @"There was a problem exporting report data: " + sReportPathname;

				return sExportedData.ToString();
			}
			catch ( Exception ex )
			{
				return "Error creating report:\r\n\r\n" + ex.Message + "\r\n" + ex.StackTrace;
			}
            finally
            {
                if ( File.Exists( sOutFilename ) )
                    File.Delete( sOutFilename );
            }
		}

        public bool GetFullRtfReportPathname( string sPathname, out string sReportPathname, out string sTriedPathnames )
        {
			// Searches for a report in seven places, in order: public, user and program template
			// folders; the folder of the current template; then public, user and custom report
			// folders. A candidate counts only if it exists and stays inside its folder. Each path
			// tried is added to sTriedPathnames with backslashes doubled and a \par, because a
			// backslash starts an RTF control word. Exceptions are swallowed and give false.
			sTriedPathnames = "";
            sReportPathname = "";
            try
            {
                string          sPath = Globals.GetPublicDocumentsInvoiceTemplatesDirectory();
                sReportPathname = Path.Combine( sPath, sPathname );
				sTriedPathnames += sReportPathname.Replace( @"\", @"\\" );
				sTriedPathnames += @"\par" + "\r\n";
				if ( File.Exists( sReportPathname ) && IsPathInsideDirectory( sReportPathname, sPath ) )
					return true;

                sPath = Globals.GetUserDocumentsInvoiceTemplatesDirectory();
                sReportPathname = Path.Combine( sPath, sPathname );
				sTriedPathnames += sReportPathname.Replace( @"\", @"\\" );
				sTriedPathnames += @"\par" + "\r\n";
				if ( File.Exists( sReportPathname ) && IsPathInsideDirectory( sReportPathname, sPath ) )
					return true;

                sPath = Globals.GetExeInvoiceTemplatesDirectory();
                sReportPathname = Path.Combine( sPath, sPathname );
				sTriedPathnames += sReportPathname.Replace( @"\", @"\\" );
				sTriedPathnames += @"\par" + "\r\n";
				if ( File.Exists( sReportPathname ) && IsPathInsideDirectory( sReportPathname, sPath ) )
					return true;

                // pathname from GetTemplatePathname
                string         sDir = GetTemplatePathname();
                // The current template's folder is searched too, so a report kept next to a chosen
                // template file can be found.
                sDir = Path.GetDirectoryName( sDir );
                sReportPathname = Path.Combine( sDir, sPathname );
				sTriedPathnames += sReportPathname.Replace( @"\", @"\\" );
				sTriedPathnames += @"\par" + "\r\n";
				if ( File.Exists( sReportPathname ) && IsPathInsideDirectory( sReportPathname, sDir ) )
					return true;

                sPath = Globals.GetPublicDocumentsReportsDirectory();
                sReportPathname = Path.Combine( sPath, sPathname );
				sTriedPathnames += sReportPathname.Replace( @"\", @"\\" );
				sTriedPathnames += @"\par" + "\r\n";
				if ( File.Exists( sReportPathname ) && IsPathInsideDirectory( sReportPathname, sPath ) )
					return true;

                sPath = Globals.GetUserDocumentsReportsDirectory();
                sReportPathname = Path.Combine( sPath, sPathname );
				sTriedPathnames += sReportPathname.Replace( @"\", @"\\" );
				sTriedPathnames += @"\par" + "\r\n";
				if ( File.Exists( sReportPathname ) && IsPathInsideDirectory( sReportPathname, sPath ) )
					return true;

                sPath = Globals.GetUserDocumentsCustomReportsDirectory();
                sReportPathname = Path.Combine( sPath, sPathname );
				sTriedPathnames += sReportPathname.Replace( @"\", @"\\" );
				sTriedPathnames += @"\par" + "\r\n";
				if ( File.Exists( sReportPathname ) && IsPathInsideDirectory( sReportPathname, sPath ) )
					return true;

                // uploaded templates only embed reports from the template and report folders
                if ( IsCustomTemplateSelected() )
                    return false;

                // The raw path is tried as given, with no folder check, only when the template is
                // not an uploaded library template.
                sReportPathname = sPathname;
				sTriedPathnames += sReportPathname.Replace( @"\", @"\\" );
				sTriedPathnames += @"\par" + "\r\n";
				if ( File.Exists( sReportPathname ) )
					return true;
            }
            catch (Exception e)
            {
                string          s = e.Message;
            }

            return false;
        }

        private static bool IsPathInsideDirectory( string sPathname, string sDirectory )
        {
            // Both paths are made absolute first, so ".." parts are resolved. The base always ends
            // with one separator, which stops a sibling folder such as "Templates2" from matching
            // "Templates". For example, "Templates\..\x.rpt" resolves outside "Templates\" and
            // fails. An empty directory stands for the current directory.
            string          sBase = Path.GetFullPath( string.IsNullOrEmpty( sDirectory ) ? "." : sDirectory ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;
            string          sFull = Path.GetFullPath( sPathname );
            return sFull.StartsWith( sBase, StringComparison.OrdinalIgnoreCase );
        }

        private BaseDisplayOptions BuildDisplayOptionsForInvoiceChoices()
        {
            // Builds the temporary display options used during document creation: client and
            // project filters plus a "start - end" date range text in short date format.
            BaseDisplayOptions  DisplayOptions = new BaseDisplayOptions( GlobalVars );

            string              sDateRange = GetStartDateAsString() + " - " + GetEndDateAsString();

            // GetClient and GetProject only ever one value for now
            DisplayOptions.SetFilterValue( "Clients", GetClientId() );
            DisplayOptions.SetFilterValue( "Projects", GetProjectId() );
            DisplayOptions.SetFilterValue( "Date range", sDateRange );

            return DisplayOptions;
        }

        public override void SetNotes( object obj )
		{
			// Accepts plain text or the multiline text editor object. Any other type leaves Notes
			// unchanged.
			string          sValue = obj as string;
			if ( sValue != null )
			{
				SetValue( "Notes", sValue );
				return;
			}

			MultilineRecordsetTextProperty      TextObject = obj as MultilineRecordsetTextProperty;
			if ( TextObject != null )
				SetValue( "Notes", TextObject.GetValue() );
		}

		public override string GetNotes()
		{
			return GetValue( "Notes" );
		}

        public bool GetPaidInFull()
        {
            // Reads the stored 1 or 0 as a bool.
            return GetValueAsBool( "PaidInFull" );
        }

        public void SetPaidInFull( object obj )
        {
            // Stores "1" or "0". Paying in full stamps DatePaid with the current time, and
            // clearing it sets DatePaid to null. Amounts are not recomputed.
            bool        bPaidInFull = Globals.StringToBool( obj );

       		SetValue( "PaidInFull", bPaidInFull ? "1" : "0" ); 

            // Now the date paid
            if ( bPaidInFull )
                SetDatePaidNoUpdate( DateTime.Now );
            else
       		    SetValue( "DatePaid", null ); 
        }

        public override string QueryUniqueName( string sProposedNewName )
        {
            // Keeps the proposed name when no invoice has it. Otherwise it returns the next
            // invoice number, not a variant of the name.
            string      sGUID = QueryByName( sProposedNewName );
            if ( string.IsNullOrEmpty( sGUID ) )
                return sProposedNewName;

            // generate a number based on invoice next
            InvoiceSet  Invoices = new InvoiceSet( GlobalVars );
            return Invoices.QueryNextInvoiceNum().ToString();
        }

        public void RenameAndUpdate( string sNewName )
        {
            // A rename that differs only in case does nothing. An empty name becomes the old name
            // plus " - copy". The result is made unique and then saved with Update.
            string      sOldName = GetName();

            if ( String.Compare( sOldName, sNewName, true ) == 0 )
                return;

            if ( string.IsNullOrEmpty( sNewName ) )
                sNewName = sOldName + " - copy";

            InvoiceSet      NewInvoice = new InvoiceSet( GlobalVars );
            sNewName = NewInvoice.QueryUniqueName( sNewName );

            SetValue( "InvoiceNum", sNewName );

            Update();
        }

        public string Duplicate( string sNewName )
        {
            // Make sure we have a table
            DataTable       CurrentTable = Tables[sDbTable];
            // Copies the first row of this set into a new record. The GUID and both timestamps are
            // replaced after the copy and the invoice number is set to a unique name. The new GUID
            // is returned, or empty text when there is nothing to copy or no new row could be
            // created.
            if ( CurrentTable == null )
                return "";

            if ( CurrentTable.Rows.Count == 0 )
                return "";

            InvoiceSet      NewInvoice = new InvoiceSet( GlobalVars );
            sNewName = NewInvoice.QueryUniqueName( sNewName );

            // Create a new record, need guid
            InvoiceSet      NewSet = new InvoiceSet( GlobalVars );
            string          sNewGUID = NewSet.CreateRecord();

            DataTable       NewTable = NewSet.Tables[NewSet.sDbTable];
            if ( NewTable == null || NewTable.Rows.Count == 0 )
                return "";

            DateTime        Now;
            Now = DateTime.Now;		
            string          sNow = Now.ToShortDateString() + " " + Now.ToLongTimeString();

            BaseDataSet     SetOp = new BaseDataSet( GlobalVars );
            // The name is made unique twice: first as an invoice name, then by the general
            // base-set check, which excludes the new record's own GUID.
            sNewName = SetOp.QueryUniqueName( sNewName, sNewGUID, sDbTable );

			// copy all columns
            // Now update all the values for the new row from old row values
			NewTable.Rows[0].ItemArray = CurrentTable.Rows[0].ItemArray;

			// Replace all column values that need to be unique
			NewTable.Rows[0]["GUID"] = sNewGUID;
			// Created and Modified get the current time, and Deleted, client, amounts and all
			// other columns stay as copied from the source.
			NewTable.Rows[0]["Created"] = sNow;
			NewTable.Rows[0]["Modified"] = sNow;
            NewSet.SetValue( "InvoiceNum", sNewName );
            NewSet.Update();

			return NewSet.GetGUID();
        }

        // UIActionPrepareForEdit - called before edit project BaseObj dialog is displayed
        //
        // give the user an opportunity to update anything or notify user
        public override void UIActionPrepareForEdit( BaseDisplayOptions DisplayOptions, bool bNewRecord, out string sDisplayUIMsg )
        {
            // Recomputes the amounts before the edit dialog opens. It saves and reports only when
            // the total moved by at least one cent: 100.00 to 100.004 is not saved, while 100 to
            // 150 is saved and reported.
            sDisplayUIMsg = "";

            double          dStartAmount = GetAmount();

            UpdateAmountsFromRecords();

            double          dEndAmount = GetAmount();

            if ( Math.Abs( dEndAmount - dStartAmount ) >= 0.01 )
            {
                Update();
                sDisplayUIMsg = "The amount has been updated: " + dEndAmount.ToString("c");
            }
        }

        public override List<TreeListItem> BuildFilterTreeList( int nShowActive )
        {
            // Builds the filter tree. Sections come in order: date range, created date, billing,
            // search fields and the unfiltered list, then diagnostics nodes.
            CheckClearChangedGlobalCaches();

            // Allocate a list of TreeListItems
            List<TreeListItem> Choices = new List<TreeListItem>();

            // Allocate filter TreeListItems and DropDown strings
            List<TreeListItem> DropDown = null;

            TreeListItem DatesFilterItem = new TreeListItem( "Date range", "Date range", Images.GetImageStatic( Images.CALENDAR_ENABLED ), 0 );
            Choices.Add( DatesFilterItem );
            DropDown = BuildDatesFilterTreeList( DatesFilterItem );
            Choices.AddRange( DropDown );

            TreeListItem CreatedFilterItem = new TreeListItem( "Created", "Created", Images.GetImageStatic( Images.CALENDAR_ENABLED ), 0 );
            Choices.Add( CreatedFilterItem );
            DropDown = BuildDatesFilterTreeList( CreatedFilterItem );
            Choices.AddRange( DropDown );

            DropDown = BuildBillingFilterTreeList();
            Choices.AddRange( DropDown );
            
            DropDown = BuildSearchFieldsFilterTreeList();
            Choices.AddRange( DropDown );

            DropDown = BuildSearchFieldsFilterTreeList();
            Choices.AddRange( DropDown );

            DropDown = BuildUnfilteredFreeList( nShowActive );
            Choices.AddRange( DropDown );
            AddFilterTreeCreatedDiagnosticsNodes( Choices );

            return Choices;
        }

        public override List<TreeListItem> BuildBillingFilterTreeList()
        {
            // Adds a top "Billing" node with its four choices, all at indent 1.
            List<TreeListItem>  Choices = new List<TreeListItem>();

			TreeListItem		TopTreeItem = null;
			TopTreeItem = new TreeListItem( "Billing", "Billing", Images.GetImageStatic( Images.BILLING_ENABLED ), 0 );
			Choices.Add( TopTreeItem );

            List<TreeListItem>  DropDown = BuildBillingDropDownArrayList( TopTreeItem, 1 );
            Choices.AddRange( DropDown );

            return Choices;
        }

		public List<TreeListItem> BuildBillingDropDownArrayList( TreeListItem Parent, int nIndentLevel )
		{
			// The first entry, "All billing", selects every invoice. AddBillingWhereClause adds
			// nothing for it, because it matches none of the switch cases.
			List<TreeListItem>	Items = new List<TreeListItem>();
			TreeListItem		Item = new TreeListItem( "All billing", "All billing", Images.GetImageStatic( Images.BILLING_ENABLED ), nIndentLevel );
			Item.Parent = Parent;
			Items.Add( Item );

			AddBillingFilterItem( Parent, Items, "Past due", "Past due", nIndentLevel );
			AddBillingFilterItem( Parent, Items, "Paid", "Paid", nIndentLevel );
			AddBillingFilterItem( Parent, Items, "Not paid", "Not paid", nIndentLevel );	

			return Items;
		}

		public TreeListItem AddBillingFilterItem( TreeListItem Parent, List<TreeListItem> Items, string sText, string sValue, int nIndentLevel )
		{
			// Creates a child filter item under the given parent, adds it to the list and returns
			// it.
			TreeListItem		Item = new TreeListItem( sText, sValue, Images.GetImageStatic( Images.BILLING_ENABLED ), nIndentLevel );
			Item.Parent = Parent;
			Items.Add( Item );

			return Item;
		}

		public virtual void AddBillingWhereClause( string sFilter, ref string sWhere )
		{
            // Adds a bracketed billing condition, joined with AND to any existing clause. For
            // example, an existing clause plus "Paid" gives that clause, AND, a line break, then
            // "(Invoices.PaidInFull = 1)". Past due means unpaid with a due date before now.
            // Unknown filters add nothing.
            if ( string.IsNullOrEmpty( sFilter ) || string.Compare( sFilter, "All status" ) == 0 )
				return;

            string      sNow = Globals.BuildSQLQueryDateTimeString( GlobalVars, DateTime.Now, true );
            string      sBilling = "";

            switch ( sFilter )
			{
                case "Past due":
                    sBilling = "Invoices.PaidInFull = 0 AND Invoices.DueDate < " + sNow;
                    break;

				case "Paid":
                    sBilling = "Invoices.PaidInFull = 1";
                    break;

                case "Not paid":
                    sBilling = "Invoices.PaidInFull = 0";
                    break;
			}

			if ( !string.IsNullOrEmpty( sWhere ) && !string.IsNullOrEmpty( sBilling ) )
				sWhere += " AND\r\n    ";

			if ( !string.IsNullOrEmpty( sBilling ) )
				sWhere += "(" + sBilling + ")";
        }

        // GetSingleRecordMenuCmdItems() - for Object Specific Commands menu
        //
        // Called on SelectedRecordset (client set, task set, etc) if a record is selected.
        // Single selected record.
        //
        // You should return a populated MenuCmdItem with overriden commands.
		public override List<MenuCmdItem> GetSingleRecordMenuCmdItems( BaseDataSet SelectedRecordset, AppContext AppContext )
		{
			// Builds the context menu for one invoice. It includes properties, new, rename, delete
			// and duplicate, then document commands that differ between the web and desktop
			// interfaces, then billing commands and new-window shortcuts. When the selection is an
			// invoice, the client's and project's own menus are added, plus an admin menu for
			// admins. Inherited items come last after a separator.
			List<MenuCmdItem>	Items = new List<MenuCmdItem>();

			if ( !HasRecord() )
				return Items;

            string              sFilename = GetInvoiceDocumentPathname();
            bool                bFileExists = File.Exists( sFilename );
			bool				bSelInvoice = SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "invoices";
			bool				bAdmin = GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin;

			MenuCmdItem			Main = new MenuCmdItem( "Invoice: " + GetName(), Images.RECORD_INVOICE_ENABLED );

			Main.Items.Add( new MenuCmdItem( "Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this ) );
            Main.Items.Add( new MenuCmdItem( "New invoice", Images.ADD, this, typeof( InvoiceSet ) ) );
            Main.Items.Add( new MenuCmdItem( "Rename", null, SelectedRecordset, this, Prompt.PromptForValue( "Rename Invoice", "Enter a new name to proceed.", GetName() ) ) );
            Main.Items.Add( new MenuCmdItem( "Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification( "Delete Invoice",
                string.Format( "Are you sure you want to delete the invoice?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName() ), Prompt.sDoubleVerifyYES ) ) );
            Main.Items.Add( new MenuCmdItem( "Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue( "Duplicate Invoice", "Are you sure you want to duplicate this invoice?\r\nEnter a new name to proceed.", new InventorySet( GlobalVars ).QueryUniqueName( "" ) ) ) );

			Main.Items.Add( new MenuCmdItem( "-", "" ) );
			
            // On the web, View sends the document for download through PerformMenuItem. On the
            // desktop, View appears only when the file exists and Create opens the file path it
            // writes.
            if ( GlobalVars.bWebInterface )
                Main.Items.Add( new MenuCmdItem( "View Invoice Document", Images.MSWORD, this, this ) );
            else
            {
                if ( bFileExists )
                    Main.Items.Add( new MenuCmdItem( "View Invoice Document", Images.MSWORD, this, new OpenFileInfo( sFilename, false ) ) );

                MenuCmdItem     Item1 = new MenuCmdItem( "Create Invoice Document", Images.MSWORD, this, new OpenFileInfo( sFilename, true ) );
                Item1.TargetRecordset = this;

                Main.Items.Add( Item1 );
            }

			Main.Items.Add( new MenuCmdItem( "-", "" ) );
            Main.Items.Add( new MenuCmdItem( "Mark time and expenses as Billed", null, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation( "Mark Billed",
                string.Format( "Mark all time logs and expenses covered by this invoice as Billed?\r\n    {0}\r\n\r\nDo you wish to proceed?", GetName() ) ) ) );
            Main.Items.Add( new MenuCmdItem( "Clear Billed status on time and expenses", null, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation( "Clear Billed Status",
                string.Format( "Clear the Billed status of all time logs and expenses covered by this invoice?\r\n    {0}\r\n\r\nDo you wish to proceed?", GetName() ) ) ) );

			Main.Items.Add( new MenuCmdItem( "-", "" ) );

            AddNewTimeLogWindowForDateRange( Main );
            AddNewExpenseWindowForDateRange( Main );

			Items.Add( Main );

            // Related client and project menus, and the admin tools, appear only when the selected
            // record set is itself an invoice table.
            if ( bSelInvoice )
            {
                ClientSet   Client = GetClientSet( GetValue( "ClientUID" ), false );
                if ( Client != null )
                {
                    List<MenuCmdItem>   Atts = Client.GetSingleRecordMenuCmdItems( SelectedRecordset, AppContext );
                    Items.AddRange( Atts );
                }

                ProjectSet      Project = GetProjectSet( GetValue( "ProjectUID" ), false );
                if ( Project != null )
                {
                    List<MenuCmdItem>   Atts = Project.GetSingleRecordMenuCmdItems( SelectedRecordset, AppContext );
                    Items.AddRange( Atts );
                }

                if ( bAdmin )
                {
				    MenuCmdItem     OtherAdminMenu = new MenuCmdItem( "Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this );
                    OtherAdminMenu.Items.Add( new MenuCmdItem( "Billing rates", Images.RECORD_BILLINGUSER_ENABLED, this, "ShowBillingRatesGridView" ) );
                    OtherAdminMenu.Items.Add( new MenuCmdItem( "Billing milestones", Images.RECORD_EXPENSE_ENABLED, this, "ShowMilestoneGridView" ) );
                    OtherAdminMenu.Items.Add( new MenuCmdItem( "Approve time and expenses", Images.TIMESHEET, this, "ShowApproveTimesheetsGridView" ) );
                    OtherAdminMenu.Items.Add( new MenuCmdItem( "Employee schedules", Images.RECORD_USER_ENABLED, this, "ShowEmployeeSchedulesGridView" ) );
                    OtherAdminMenu.Items.Add( new MenuCmdItem( "Manage Custom Invoice Templates", Images.MSWORD, this, "ShowFileLibrary" ) );

                    Items.Add( OtherAdminMenu );
                }
            }

            // Inherited commands are added last, behind a separator, and only when there are any.
            List<MenuCmdItem>   AddlItems = base.GetSingleRecordMenuCmdItems( SelectedRecordset, AppContext );
            if ( AddlItems != null && AddlItems.Count > 0 )
            {
                Items.Add( new MenuCmdItem( "-", "" ) );
                Items.AddRange( AddlItems );
            }

            return Items;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems( AppContext AppContext )
        {
            // With no record selected, the only command offered is creating a new invoice.
            MenuCmdItem     Menu = new MenuCmdItem( "New invoice", Images.ADD, this, typeof( InvoiceSet ) );

            List<MenuCmdItem>   Items = new List<MenuCmdItem>();
            Items.Add( Menu );
            return Items;
        }

		public override void PerformMenuItem( string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem )
		{
			// The default new-record id is this invoice's GUID. Duplicate replaces it with the
			// copy's GUID.
			PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();
            string      sGuid = GetGUID();
            string      sName = GetName();
            string      sError = "";

			switch ( sMenuText )
			{
                // On the web, the document is built in memory and records are marked billed only
                // if download data was produced. On the desktop, the file is written and records
                // are marked billed only when no error came back. Otherwise the error is shown in
                // a prompt.
                case "Create Invoice Document":
                    if ( GlobalVars.bWebInterface )
                    {
                        CreateInvoiceDocumentFileForDownload( sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem );
                        if ( !string.IsNullOrEmpty( MenuCmdItem.ExportDataBase64String ) )
                            MarkContributingRecordsAsBilled();
					    return; // don't call base)
                    }

                    CreateInvoiceDocumentFile( out sError );
                    if ( !string.IsNullOrEmpty( sError ) )
                    {
                        MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation( "Create Invoice Document", sError );
                    }
                    else
                    {
                        MarkContributingRecordsAsBilled();
                    }
                    
					break;

                case "View Invoice Document":
                    if ( GlobalVars.bWebInterface )
                        CreateInvoiceDocumentFileForDownload( sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem );
					break;

                // Runs the record query first, because marking reads the shared record sets, then
                // reports the counts as a toast.
                case "Mark time and expenses as Billed":
                    QueryInvoiceDocumentRecords();
                    int     nTimeLogsMarked, nExpensesMarked;
                    MarkContributingRecordsAsBilled( out nTimeLogsMarked, out nExpensesMarked );
                    SetBilledChangeToast( MenuCmdItem, IsComplete(), "Marked Billed", "marked Billed", nTimeLogsMarked, nExpensesMarked );
					break;

                // Clearing works from filter criteria and needs no record query first.
                case "Clear Billed status on time and expenses":
                    int     nTimeLogsCleared, nExpensesCleared;
                    MarkContributingRecordsAsUnbilled( out nTimeLogsCleared, out nExpensesCleared );
                    SetBilledChangeToast( MenuCmdItem, IsComplete(), "Billed Cleared", "set to not Billed", nTimeLogsCleared, nExpensesCleared );
                    break;

				case "Duplicate":
                    // A value entered in the prompt replaces the current name. An empty or
                    // cancelled prompt keeps the current name.
                    if ( MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty( MenuCmdItem.Prompt.sValue ) )
                        sName = MenuCmdItem.Prompt.sValue;

					sNewRecordId = Duplicate( sName );
					break;

				case "Rename":
                    if ( MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty( MenuCmdItem.Prompt.sValue ) )
                        sName = MenuCmdItem.Prompt.sValue;

					RenameAndUpdate( sName );
					break;

                default:
					base.PerformMenuItem( sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem );
					break;
			}
		}

        public void CreateInvoiceDocumentFileForDownload( string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem )
        {
            // Runs the in-memory build and puts the RTF into the menu item as Base64 of its UTF-8
            // bytes, along with a file name and extension for the download. Any error becomes an
            // OK prompt on the same item.
            sNewRecordId = "";
            PostProcessMenuCmdItem = null;

            string      sCreateInvoiceDocumentError = "";
            string      sFileData;
            string      sFileName;
            string      sFileExt;
            if ( CreateInvoiceDocumentFileForDownload( out sFileData, out sFileName, out sFileExt, out sCreateInvoiceDocumentError ) )
            {
                byte[]      BinaryData = System.Text.Encoding.UTF8.GetBytes( sFileData );
                string      sBase64Encoded = System.Convert.ToBase64String( BinaryData );
                MenuCmdItem.ExportDataBase64String = sBase64Encoded;
                MenuCmdItem.ExportFilename = sFileName;
                MenuCmdItem.ExportFileExt = sFileExt;
            }

            if ( !string.IsNullOrEmpty( sCreateInvoiceDocumentError ) )
                MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation( "Create Invoice Document", sCreateInvoiceDocumentError );
        }

        private void AddNewTimeLogWindowForDateRange( MenuCmdItem Menu )
        {
            // Adds a menu entry that opens a grouped time log grid filtered to this invoice's
            // client, project and date range, with totals at the top. Incomplete invoices get no
            // entry.
            if ( !IsComplete() )
                return;

            string              sDateRange = GetStartDateAsString() + " - " + GetEndDateAsString();

			// Add New Timelog
            MenuCmdItem         Item = new MenuCmdItem( "New Window: Time logs, Invoice: " + GetInvoiceNum(), "" );

            NewWindowInfo       NewWindow = new NewWindowInfo();

			RecordsetGridDisplayOptions		GridOptions = new RecordsetGridDisplayOptions( GlobalVars );

            GridOptions.SetFilterValue( "Clients", GetClientId() );
            GridOptions.SetFilterValue( "Projects", GetProjectId() );
            GridOptions.SetFilterValue( "Date range", sDateRange );

			GridOptions.bGroupRecords = true;
			GridOptions.bTotalsAtTop = true;

			// A new uppercase GUID makes each window's content description unique, so repeated use
			// opens separate windows.
			string	sGUID = System.Guid.NewGuid().ToString().ToUpper();

			NewWindow.Recordset = new TaskSet( GlobalVars );
			NewWindow.DisplayOptionsOptions = GridOptions;
            NewWindow.sTitle = "Time logs";
			NewWindow.ContentType = CONTENTTYPE.TIMELOGGRID;
			NewWindow.sContentDescription = CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sGUID;

            Item.NewWindowInfo = NewWindow;

            Item.TargetRecordset = this;
            Item.SenderRecordset = this;

            Menu.Items.Add( Item );
        }

        private void AddNewExpenseWindowForDateRange( MenuCmdItem Menu )
        {
            // Expense counterpart of the time log window entry, with the same filters and a unique
            // content description.
            if ( !IsComplete() )
                return;

            string              sDateRange = GetStartDateAsString() + " - " + GetEndDateAsString();

			// Add New Expense
            MenuCmdItem         Item = new MenuCmdItem( "New Window: Expenses, Invoice: " + GetInvoiceNum(), "" );

            NewWindowInfo       NewWindow = new NewWindowInfo();

			RecordsetGridDisplayOptions		GridOptions = new RecordsetGridDisplayOptions( GlobalVars );

            GridOptions.SetFilterValue( "Clients", GetClientId() );
            GridOptions.SetFilterValue( "Projects", GetProjectId() );
            GridOptions.SetFilterValue( "Date range", sDateRange );

			GridOptions.bGroupRecords = true;
			GridOptions.bTotalsAtTop = true;

			string	sGUID = System.Guid.NewGuid().ToString().ToUpper();

			NewWindow.Recordset = new ExpenseSet( GlobalVars );
			NewWindow.DisplayOptionsOptions = GridOptions;
            NewWindow.sTitle = "Expenses";
			NewWindow.ContentType = CONTENTTYPE.EXPENSEGRID;
			NewWindow.sContentDescription = CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sGUID;

            Item.NewWindowInfo = NewWindow;

            Item.TargetRecordset = this;
            Item.SenderRecordset = this;

            Menu.Items.Add( Item );
        }

        public override string GetExtendedArrayListDisplayName(DataRow Row, string sRecordId, string sName)
		{
			// Display text is "name, client, total". For example, an invoice 1005 with no client
			// and a zero total reads "1005, No client, " followed by zero in the current currency
			// format. An unknown record id keeps the name it was given.
			InvoiceSet		Set = GetInvoiceSet( sRecordId, false );
			if ( Set == null )
				return sName;

			sName = Set.GetName();

			// We need the client name
			string			sClientName = Set.GetClientName();
			string			sAmount = Set.GetAmountAsString();
			if ( string.IsNullOrEmpty( sClientName ) )
                    sClientName = "No client";

			sName += ", " + sClientName + ", " + sAmount;

			return sName;
		}

		// BuildWhereClause() - construct a SQL Where clause based on the BaseDisplayOptions
        //
        // all subclasses override this routine in order to implement different selection
        // criteria specific to the type of recordset - TaskSet, ExpenseSet, ClientSet, etc.
        //
        // by default this routine implements date range and then text field search.
        // these can be exectuted in any order and may include additional AND clauses as well.
		public override string BuildWhereClause( BaseDisplayOptions DisplayOptions )
		{
			// The "Date range" filter applies to the due date column, not the sent date, while
			// "Created" filters on the creation time. Billing status and name search are then
			// added with AND.
			string			sWhere = "";
    
			// Add in the DateRange
			DisplayOptions.AddDateRangeWhereClause( DisplayOptions.GetFilterValue( "Date range" ), "Invoices.DueDate", ref sWhere );
			DisplayOptions.AddDateRangeWhereClause( DisplayOptions.GetFilterValue( "Created" ), "Invoices.Created", ref sWhere );

			AddBillingWhereClause( DisplayOptions.GetFilterValue( "Billing" ), ref sWhere );

			AddItemNameWhereClause( DisplayOptions.GetFilterValue( "Item name" ), "Invoices.InvoiceNum", ref sWhere );

			return sWhere;
		}

		public override GridColumns InitializeGridColumns( RecordsetGridDisplayOptions Options )
		{
			GridColumns		Columns = base.InitializeGridColumns( Options );

            // DEFAULT SORT METHODD
			Columns.sSortDbColumn = "Invoices.InvoiceNum"; 
            // Grids sort by invoice number, descending by default.
            Columns.bSortAscending = false;

            return Columns;
		}

		public override List<GridColumn> GetAllGridColumns( BaseDisplayOptions DisplayOptions )
		{
			// Starts from columns built from the property descriptors and relabels the invoice
			// number column "Name". Users without the client-cost right lose subtotal, paid, tax,
			// total and balance columns.
			List<GridColumn>	Columns = CreateGridColumnsFromPropertyDescriptors();

			UserSet				Set = new UserSet( GlobalVars );
			bool				bSalary = Set.LoggedInUserHasRight( GlobalVars.UserLogin, UserSet.UR_COSTS_SALARY );
			bool				bClient = Set.LoggedInUserHasRight( GlobalVars.UserLogin, UserSet.UR_COSTS_CLIENT );

            GridColumn          NameColumn = FindGridColumnByDbName( Columns, "Invoices.InvoiceNum" );
            if ( NameColumn != null )
                NameColumn.sHeader = "Name";

            // Remove columns with sensitive data
			if ( !bClient )
			{
				RemoveGridColumnByDbName( Columns, "SubTotal_Property" );
				RemoveGridColumnByDbName( Columns, "AmountPaid_Property" );
				RemoveGridColumnByDbName( Columns, "TaxAmount" );
				RemoveGridColumnByDbName( Columns, "Invoices.Amount" );
				RemoveGridColumnByDbName( Columns, "Invoices.BalanceDue" );
			}

			return Columns;
		}

        public override List<GridColumn>   GetDefaultGridColumns( BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns )
        {
            // Adds number, total and due date to the inherited default columns.
            List<GridColumn>    Columns = base.GetDefaultGridColumns( DisplayOptions, AllGridColumns );

			FindAndAddGridColumnByDbColumn( AllGridColumns, Columns, "Invoices.InvoiceNum" );
			FindAndAddGridColumnByDbColumn( AllGridColumns, Columns, "Invoices.Amount" );
			FindAndAddGridColumnByDbColumn( AllGridColumns, Columns, "Invoices.DueDate" );

            return Columns;
        }

		public override string GetDbColumnFromProperty( string sProperty )
		{
			// Maps the due date and paid-in-full properties to their table columns for sorting and
			// filtering. Other properties use the inherited mapping.
			switch ( sProperty )
			{
				case "DueDate_Property":           return "Invoices.DueDate";
				case "PaidInFull_Property":        return "Invoices.PaidInFull";
				default:                           break;
			}

			return base.GetDbColumnFromProperty( sProperty );
		}

        public override void InsertSummaryRows( RecordsetGridDisplayOptions Options )
		{
			// Groups grid rows under their client. Rows without one go under "No Client".
			RebuildRecordHierarchyByColumn( "ClientUID", "cysafen.ClientSet", "No Client" );
		}

		public override void GetHiddenGroupColumns( out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop )
		{
			// Hides the id columns that grouped views carry, and returns a fresh list each time.
			HiddenColumns = new ArrayList();
            HiddenColumns.Add("ClientID");
            HiddenColumns.Add("ProjectID");
            HiddenColumns.Add("SubsystemID");
            HiddenColumns.Add("ProjectTaskID");
        }

		public override DataGridViewAttributes GetDataGridViewAttributes( bool bGroupRecords, bool bTotalsAtTop )
		{
			// Hides ClientUID, which the grid query adds only for client grouping.
			DataGridViewAttributes        Atts = base.GetDataGridViewAttributes( bGroupRecords, bTotalsAtTop );

			Atts.HiddenColumns.Add( "ClientUID" );

			return Atts;
		}

        public override void SetNewRowStyle( DataRow NewRow )
		{
			// Overridden in InvoiceSet to mark things as past due
			if ( NewRow == null )
				return;

			// Past-due invoices are drawn in red. Paid status is not considered.
			if ( IsPastDue() )
				NewRow[ COL_ROWTEXTCOLOR ] = Color.Red;
		}

		// GetPropertyObjectValue() - property grid list of properties for this object instance
        //
        // in order to show properties in a pretty way we need a custom Property Value
        // derived class because PropertyGrid is a stuck in its old ways:
        //
        //     - arraylist and
        //     - for combobox it only asks for current value and _not_ the list of available values
        //
		public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			// Typed values for the property grid. Dates and money come back as their native types,
			// and lookups come back as TreeListItems carrying a display name and a stored id. The
			// template value is the library id for a library template and the resolved file path
			// otherwise. The three totals are live database queries returned as formatted text.
			switch ( sDbColumn )
			{
				case "Start_Property":			    return GetStartDate();
				case "End_Property":	            return GetEndDate();
				case "DateSent_Property":	        return GetDateSent();
				case "DueDate_Property":	        return GetDueDate();
				case "DatePaid_Property":	        return GetDatePaid();
				case "SubTotal_Property":	        return GetSubtotal();
				case "AmountPaid_Property":	        return GetAmountPaid();

				case "Project_Property":	        return new TreeListItem( GetProjectName(), GetValue("ProjectUID") );
                case "Client_Property":             return new TreeListItem(GetClientName(), GetValue("ClientUID"));
				case "Subproject_Property":         return new TreeListItem( GetSubprojectName(), GetValue("SubsystemUID") );
				case "Milestone_Property":          return new TreeListItem( GetMilestoneName(), GetValue("MilestoneUID") );
				case "Template_Property":           return IsCustomTemplateSelected() ? (object)new TreeListItem( GetTemplateName(), GetValue( "TemplateFile" ) ) : new TreeListItem( GetTemplateName(), GetTemplatePathname() );
#pragma warning disable 618
                case "InvoiceFile_Property":        return GetInvoiceFileEditProperty();
#pragma warning restore 618

                case "TotalHours_Property":         return QueryTotalInvoiceHoursAsText();
				case "TotalHourlyCost_Property":    return QueryTotalInvoiceHourlyCostAsText();
                case "TotalExp_Property":           return QueryTotalInvoiceExpensesAsText();
                case "PaidInFull_Property":         return GetPaidInFull();

				default:		                return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
			}
		}

		// SetPropertyObjectValue() - set a value in this object by column using the supplied object
        //
		// hook into the directory sync that is issued in response to a Combo box being set.
        //
        // if a value in the property list has changed and we need to sync the UI then
        // set this in the directory routines:
        //
        //      PerformOperationsDisplayOptions.bNeedsUIRefreshCommand = true;
        //      PerformOperationsDisplayOptions.bNeedsUIRefreshCancel = false;
		public override void SetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sDbColumn, object obj )
		{
			// Routes grid edits to the Update setters, so changing a date, money field, client,
			// project, subproject or milestone recomputes the amounts. Template, invoice file and
			// paid-in-full edits have their own side effects, and unknown columns go to the base
			// class.
			switch ( sDbColumn )
			{
				case "Start_Property":		    SetStartDateUpdate( obj );			        break;
				case "End_Property":		    SetEndDateUpdate( obj );			        break;
				case "DateSent_Property":		SetDateSentUpdate( obj );			        break;
				case "DueDate_Property":		SetDueDateUpdate( obj );			        break;
				case "DatePaid_Property":		SetDatePaidUpdate( obj );			        break;
				case "SubTotal_Property":		SetSubtotalUpdate( obj );			        break;
				case "AmountPaid_Property":		SetAmountPaidUpdate( obj );			        break;

				case "Project_Property":		SetProjectIdUpdate( obj );			        break;
				case "Client_Property":         SetClientIdUpdate( obj );                   break;
				case "Subproject_Property":		SetSubprojectIdUpdate( obj );		        break;
                case "Milestone_Property":      SetMilestoneIdUpdate( obj );                break;
				case "Template_Property":		SetTemplateFileUpdate( obj );		        break;
#pragma warning disable 618
                case "InvoiceFile_Property":    SetInvoiceFile( obj );                      break;
#pragma warning restore 618

                case "PaidInFull_Property":     SetPaidInFull( obj );                       break;

				default:				        base.SetPropertyObjectValue( DisplayOptions, sDbColumn, obj );	break;
			}
		}

		public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices( string sDbColumn, bool bAddAllOption, bool bAddNoneOption )
		{
			// Refreshes the shared global project, client and milestone sets before listing them.
			// Subprojects are limited to the invoice's current project, and templates come from
			// GetTemplateChoices.
			switch ( sDbColumn )
			{
                case "Project_Property":
                    GlobalVars.GlobalProjectSet = GetGlobalProjectSet( true );
                    return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices( "", true, false );

				case "Client_Property":
                    GlobalVars.GlobalClientSet = GetGlobalClientSet( true );
                    return GlobalVars.GlobalClientSet.GetPropertyComboBoxListChoices("", false, true);

                case "Subproject_Property":
                    string          sProjectId = GetValue( "ProjectUID" );
                    string          sSubprojectId = GetValue( "SubsystemUID" );
                    SubprojectSet   Subprojects = new SubprojectSet( GlobalVars );
                    Subprojects.QueryByProject( sProjectId );
                    return Subprojects.GetPropertyComboBoxListChoices( "", false, true );

				case "Template_Property":
                    return GetTemplateChoices();

				case "Milestone_Property":
                    GlobalVars.GlobalMilestoneSet = GetGlobalMilestoneSet( true );
                    return GlobalVars.GlobalMilestoneSet.GetPropertyComboBoxListChoices( "", false, true );
			}

			return base.GetPropertyComboBoxListChoices( sDbColumn, bAddAllOption, bAddNoneOption );
		}

        public override List<RecordsetPropertyDescriptor>        GetPropertyDescriptors()
        {
            // Adds the invoice properties to the inherited ones in four categories, numbered 1 to
            // 4 of 4. Order attributes set the position within each category. Total, tax, balance
            // and the three query-backed totals are read-only, because they are derived.
            List<RecordsetPropertyDescriptor>        Descriptors = base.GetPropertyDescriptors();

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Invoice no.", "InvoiceNum",                        new Attribute[] { new CategorySorterAttribute( "Invoice Information", 1,4 ), new DescriptionAttribute( "Identifier for this invoice record" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 1 ) } ) );
            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Date sent", "DateSent_Property",                   new Attribute[] { new CategorySorterAttribute( "Invoice Information", 1,4 ), new DescriptionAttribute( "The date this invoice was sent to the client" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 2 ), new PropertyTypeAttribute( typeof( DateTime ) ), new ColumnValueTypeAttribute( typeof( DateTime ) ), new ColumnHorzAlignAttribute( 2 ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_MIN ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Due date", "DueDate_Property",                     new Attribute[] { new CategorySorterAttribute( "Invoice Information", 1,4 ), new DescriptionAttribute( "When this invoice is due for payment" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 3 ), new PropertyTypeAttribute( typeof( DateTime ) ), new ColumnValueTypeAttribute( typeof( DateTime ) ), new ColumnHorzAlignAttribute( 2 ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_MIN ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Subtotal", "SubTotal_Property",                    new Attribute[] { new CategorySorterAttribute( "Invoice Information", 1,4 ), new DescriptionAttribute( "The amount billed to the client" ),
																				new BrowsableAttribute( true ), new PropertyOrderAttribute( 4 ), new FormattedDoubleFormatString("c"),
                                                                                new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_SUM ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Amount paid", "AmountPaid_Property",              new Attribute[] { new CategorySorterAttribute( "Invoice Information", 1,4 ), new DescriptionAttribute( "How much was paid already" ),
																				new BrowsableAttribute( true ), new PropertyOrderAttribute( 5 ), new FormattedDoubleFormatString("c"),
                                                                                new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_SUM ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Taxes", "TaxAmount",                              new Attribute[] { new CategorySorterAttribute( "Invoice Information", 1,4 ), new DescriptionAttribute( "The taxes paid on this invoice" ),
																				new BrowsableAttribute( true ), new PropertyOrderAttribute( 6 ), new FormattedDoubleFormatString("c"),
                                                                                new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_SUM ), new ReadOnlyAttribute( true ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Total", "Invoices.Amount",                        new Attribute[] { new CategorySorterAttribute( "Invoice Information", 1,4 ), new DescriptionAttribute( "Subtotal + Taxes" ),
																				new BrowsableAttribute( true ), new PropertyOrderAttribute( 7 ), new FormattedDoubleFormatString("c"),
                                                                                new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_SUM ), new ReadOnlyAttribute( true ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Balance due", "Invoices.BalanceDue",              new Attribute[] { new CategorySorterAttribute( "Invoice Information", 1,4 ), new DescriptionAttribute( "How much is still due" ),
																				new BrowsableAttribute( true ), new PropertyOrderAttribute( 8 ), new FormattedDoubleFormatString("c"),
                                                                                new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_SUM ), new ReadOnlyAttribute( true ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Client", "Client_Property",                       new Attribute[] { new CategorySorterAttribute( "Client information", 2,4 ), new DescriptionAttribute( "Client this invoice is sent to to" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 1 ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Project", "Project_Property",                     new Attribute[] { new CategorySorterAttribute( "Client information", 2,4 ), new DescriptionAttribute( "Job this invoice belongs to" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 2 ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Subproject", "Subproject_Property",               new Attribute[] { new CategorySorterAttribute( "Client information", 2,4 ), new DescriptionAttribute( "Breakdown under project" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 3 ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Billing milestone", "Milestone_Property",               new Attribute[] { new CategorySorterAttribute( "Client information", 2,4 ), new DescriptionAttribute( "Specific invoice breakdown by project milestone" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 4 ) } ) );            

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Start range", "Start_Property",                    new Attribute[] { new CategorySorterAttribute( "Invoice Detail", 3,4 ), new DescriptionAttribute( "Included time and materials for this date range" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 1 ), new PropertyTypeAttribute( typeof( DateTime ) ), new ColumnValueTypeAttribute( typeof( DateTime ) ), new ColumnHorzAlignAttribute( 2 ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_MIN ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "End range", "End_Property",                       new Attribute[] { new CategorySorterAttribute( "Invoice Detail", 3,4 ), new DescriptionAttribute( "Included time and materials for this date range" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 2 ), new PropertyTypeAttribute( typeof( DateTime ) ), new ColumnValueTypeAttribute( typeof( DateTime ) ), new ColumnHorzAlignAttribute( 2 ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_MAX ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Template", "Template_Property",                  new Attribute[] { new CategorySorterAttribute( "Invoice Detail", 3,4 ), new DescriptionAttribute( "The template used to create the final invoice document" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 3 ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Invoice file", "InvoiceFile_Property",            new Attribute[] { new CategorySorterAttribute( "Invoice Detail", 3,4 ), new DescriptionAttribute( "The invoice document file on disk" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 4 ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Custom templates", "CustomTemplates_Property",    new Attribute[] { new CategorySorterAttribute( "Invoice Detail", 3,4 ), new DescriptionAttribute( "Upload and manage your own RTF invoice templates. Choose one in the Template property" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 5 ) } ) );

            // The three totals are shown only under the advanced property filter, since each read
            // runs a database query.
            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Total hours", "TotalHours_Property",               new Attribute[] { new CategorySorterAttribute( "Invoice Detail", 3,4 ), new DescriptionAttribute( "How many hours are included in this invoice" ),
																				new BrowsableAttribute( true ), new PropertyOrderAttribute( 10 ), new FormattedDoubleFormatString("F2"),
                                                                                new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ), new ReadOnlyAttribute( true ),
                                                                                new PropertyKindFilterListAttribute( new ArrayList() { PROP_FILTER_ADVANCED } ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Total hourly cost", "TotalHourlyCost_Property",   new Attribute[] { new CategorySorterAttribute( "Invoice Detail", 3,4 ), new DescriptionAttribute( "Client cost for all time in this invoice" ),
																				new BrowsableAttribute( true ), new PropertyOrderAttribute( 11 ), new FormattedDoubleFormatString("c"),
                                                                                new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ), new ReadOnlyAttribute( true ),
                                                                                new PropertyKindFilterListAttribute( new ArrayList() { PROP_FILTER_ADVANCED } ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Total expenses", "TotalExp_Property",             new Attribute[] { new CategorySorterAttribute( "Invoice Detail", 3,4 ), new DescriptionAttribute( "How many expenses are included in this invoice" ),
																				new BrowsableAttribute( true ), new PropertyOrderAttribute( 11 ), new FormattedDoubleFormatString("c"),
                                                                                new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ), new ReadOnlyAttribute( true ),
                                                                                new PropertyKindFilterListAttribute( new ArrayList() { PROP_FILTER_ADVANCED } ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Invoice note", "Invoices.InvoiceNote",            new Attribute[] { new CategorySorterAttribute( "Extras", 4,4 ), new DescriptionAttribute( "Note to be displayed on the invoice document" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 1 ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Representative", "Invoices.Representative",        new Attribute[] { new CategorySorterAttribute( "Extras", 4,4 ), new DescriptionAttribute( "Note to be displayed on the invoice document" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 2 ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Notes", "Invoices.Notes",                          new Attribute[] { new CategorySorterAttribute( "Extras", 4,4 ), new DescriptionAttribute( "Internal notes about shit invoice" ),
                                                                                new BrowsableAttribute( true ), new TypeConverterAttribute( typeof( TextValueStringConverter ) ), new PropertyOrderAttribute( 3 ) } ) );

						Descriptors.Add( new RecordsetPropertyDescriptor( this, "Tax rate", "Invoices.TaxRate",                     new Attribute[] { new CategorySorterAttribute( "Extras", 4,4 ), new DescriptionAttribute( "Payment terms for the invoice" ),
																								new BrowsableAttribute( true ), new FormattedDoubleFormatString("c"),
																								new TypeConverterAttribute( typeof( FormattedDoubleConverter ) ), new PropertyOrderAttribute( 4 ) } ) );
			Descriptors.Add( new RecordsetPropertyDescriptor( this, "Terms", "Invoices.Terms",                          new Attribute[] { new CategorySorterAttribute( "Extras", 4,4 ), new DescriptionAttribute( "Payment terms for the invoice" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 5 ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "PO", "PO",                                         new Attribute[] { new CategorySorterAttribute( "Extras", 4,4 ), new DescriptionAttribute( "Client purchase order used to pay this invoice" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 6 ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Date paid", "DatePaid_Property",                   new Attribute[] { new CategorySorterAttribute( "Extras", 4,4 ), new DescriptionAttribute( "When this invoice was paid" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 7 ), new PropertyTypeAttribute( typeof( DateTime ) ), new ColumnValueTypeAttribute( typeof( DateTime ) ), new ColumnHorzAlignAttribute( 2 ), new ColumnTotalTypeAttribute( GridColumn.GRID_TOTAL.GT_MIN ) } ) );

            Descriptors.Add( new RecordsetPropertyDescriptor( this, "Paid in full", "PaidInFull_Property",             new Attribute[] { new CategorySorterAttribute( "Extras", 4,4 ), new DescriptionAttribute( "Is the invoice completely paid" ),
                                                                                new BrowsableAttribute( true ), new PropertyOrderAttribute( 8 ), new ColumnValueTypeAttribute( typeof( bool ) ), new TypeConverterAttribute( typeof( YesNoConverter ) ) } ) );

            // Custom columns defined for invoices are added last, after the built-in descriptors.
            AddCustomColumnPropertyDescriptors( Descriptors, ColumnSet.VIEW_TYPE.INVOICE );

            return Descriptors;
        }

	} // end of InvoiceSet class
} // end of namespace
