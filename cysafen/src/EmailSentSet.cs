/*
 * Stores, shows and resends records of sent emails in the EmailSent table through OLE DB commands
 * that the inherited DataAdapter uses. Rows arrive either from plain values or by copying the
 * current record of an EmailOutboxSet. Each add or resend works on its own new EmailSentSet
 * instance, not on this one. The "Send email again" menu item runs PerformMenuItem, which calls
 * ResendEmail; that sends through EmailAccountsSet and writes the outcome back onto the stored
 * row. The rest builds the date filter, the menus, the grid columns and the property-grid entries.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Data.Common;

using OpenAI.Chat;
using OpenAI.Images;
using System.ClientModel;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;


namespace cysafen
{
    /// <summary>
    /// Record set for the EmailSent table, built on BaseDataSet's shared connection, adapter and
    /// record helpers.
    /// </summary>
    public class EmailSentSet : BaseDataSet
    {
        #region Constructors

        /// <summary>
        /// Sets table metadata and then builds the four adapter commands; the commands are only
        /// used once they are assigned to DataAdapter at the end of the constructor.
        /// </summary>
        public EmailSentSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable         = "EmailSent";
            sDbNameColumn    = "EmailTo";
            sImageName       = Images.EMAIL;
            sDisplayName     = "Sent Items";
            sDisplayDesc     = "Emails sent";
            sDbOrderBy       = "EmailSent.Created DESC";
            // Lists EmailOutboxSet as the one other set type this set declares interest in.
            InterestedTypes = new List<Type>() { typeof(EmailOutboxSet) };

            // Select
            SelectCommand = new OleDbCommand("SELECT * FROM EmailSent ORDER BY EmailFrom", Connection);
            // Unlike sDbOrderBy, which sorts by Created descending, this select sorts by
            // EmailFrom.
            SelectCommand.CommandTimeout = 30;

            // Update
            UpdateCommand = new OleDbCommand("UPDATE EmailSent SET [Modified] = ?, [FromUserID] = ?, [ToUserID] = ?, [EmailFrom] = ?, [EmailTo] = ?, [EmailSubject] = ?, [EmailBody] = ?, [EmailTime] = ?, [Platform] = ?, [EmailResult] = ?, [EmailSuccess] = ? WHERE (GUID = ?)", Connection);
            // OLE DB matches parameters to the ? markers by position, not by name, so these Add
            // calls must follow the column order in the UPDATE text, with GUID last for the WHERE
            // clause.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified",     OleDbType.DBTimeStamp, 8,          "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FromUserID",   OleDbType.VarWChar,    255,        "FromUserID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ToUserID",     OleDbType.VarWChar,    255,        "ToUserID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EmailFrom",    OleDbType.VarWChar,    255,        "EmailFrom"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EmailTo",      OleDbType.VarWChar,    255,        "EmailTo"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EmailSubject", OleDbType.VarWChar,    255,        "EmailSubject"));
            // The body parameter gets a very large size so it is not cut to 255 characters like
            // the other text columns.
            UpdateCommand.Parameters.Add(new OleDbParameter("EmailBody",    OleDbType.VarWChar,    1073741823, "EmailBody"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EmailTime",    OleDbType.DBTimeStamp, 8,          "EmailTime"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Platform",     OleDbType.VarWChar,    255,        "Platform"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EmailResult",  OleDbType.VarWChar,    255,        "EmailResult"));
            UpdateCommand.Parameters.Add(new OleDbParameter("EmailSuccess", OleDbType.Integer,     4,          "EmailSuccess"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID",         OleDbType.VarWChar,    255,        "GUID"));

            // Insert
            InsertCommand = new OleDbCommand("INSERT INTO EmailSent ([GUID], [Created], [Modified], [FromUserID], [ToUserID], [EmailFrom], [EmailTo], [EmailSubject], [EmailBody], [EmailTime], [Platform], [EmailResult], [EmailSuccess]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            // Same positional rule as the update: these thirteen parameters must keep the column
            // order of the INSERT list, which also writes GUID and Created.
            InsertCommand.Parameters.Add(new OleDbParameter("GUID",         OleDbType.VarWChar,    255,        "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created",      OleDbType.DBTimeStamp, 8,          "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified",     OleDbType.DBTimeStamp, 8,          "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("FromUserID",   OleDbType.VarWChar,    255,        "FromUserID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ToUserID",     OleDbType.VarWChar,    255,        "ToUserID"));
            InsertCommand.Parameters.Add(new OleDbParameter("EmailFrom",    OleDbType.VarWChar,    255,        "EmailFrom"));
            InsertCommand.Parameters.Add(new OleDbParameter("EmailTo",      OleDbType.VarWChar,    255,        "EmailTo"));
            InsertCommand.Parameters.Add(new OleDbParameter("EmailSubject", OleDbType.VarWChar,    255,        "EmailSubject"));
            InsertCommand.Parameters.Add(new OleDbParameter("EmailBody",    OleDbType.VarWChar,    1073741823, "EmailBody"));
            InsertCommand.Parameters.Add(new OleDbParameter("EmailTime",    OleDbType.DBTimeStamp, 8,          "EmailTime"));
            InsertCommand.Parameters.Add(new OleDbParameter("Platform",     OleDbType.VarWChar,    255,        "Platform"));
            InsertCommand.Parameters.Add(new OleDbParameter("EmailResult",  OleDbType.VarWChar,    255,        "EmailResult"));
            InsertCommand.Parameters.Add(new OleDbParameter("EmailSuccess", OleDbType.Integer,     4,          "EmailSuccess"));

            // Delete
            DeleteCommand = new OleDbCommand("DELETE FROM EmailSent WHERE ([GUID] = ?)", Connection);
            // Rows are deleted by GUID alone, so each stored row needs a GUID value.
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Wires the commands into the inherited adapter, which then runs them when the set
            // loads or saves.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }
        
        /// <summary>
        /// Returns a new, empty set that shares this set's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new EmailSentSet(this.GlobalVars);
        }

        /// <summary>
        /// Hook for a new row: stamps EmailTime with the local current time, so a row has a send
        /// time even when the caller never sets one.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow["EmailTime"] = System.DateTime.Now;
        }

        /// <summary>
        /// Saves a sent-item row from plain values on a separate instance; EmailResult and
        /// EmailSuccess are left unset, and there is no try/catch, so a failing Update throws to
        /// the caller.
        /// </summary>
        public void AddToSentItems(string sFromUserID, string sToUserID, string sEmailFrom, string sEmailTo, string sEmailSubject, string sEmailBody, string sPlatform)
        {
            EmailSentSet EmailSentSet = new EmailSentSet(this.GlobalVars);
            EmailSentSet.CreateRecord();
            EmailSentSet.SetValue("FromUserID", sFromUserID);
            EmailSentSet.SetValue("ToUserID", sToUserID);
            EmailSentSet.SetValue("EmailFrom", sEmailFrom);
            EmailSentSet.SetValue("EmailTo", sEmailTo);
            EmailSentSet.SetValue("EmailSubject", sEmailSubject);
            EmailSentSet.SetValue("EmailBody", sEmailBody);
            EmailSentSet.SetValue("Platform", sPlatform);
            EmailSentSet.Update();
        }

        /// <summary>
        /// Copies the outbox set's current record into a new sent row and reports failure through
        /// sError instead of throwing.
        /// </summary>
        public bool AddToSentItems(EmailOutboxSet EmailOutboxSet, out string sError)
        {
            sError = "";

            try
            {
                EmailSentSet EmailSentSet = new EmailSentSet(this.GlobalVars);
                EmailSentSet.CreateRecord();
                // Nine columns are copied across, including the result text and success flag of
                // the send attempt held on the outbox row.
                EmailSentSet.SetValue("FromUserID", EmailOutboxSet.GetValue("FromUserID"));
                EmailSentSet.SetValue("ToUserID", EmailOutboxSet.GetValue("ToUserID"));
                EmailSentSet.SetValue("EmailFrom", EmailOutboxSet.GetValue("EmailFrom"));
                EmailSentSet.SetValue("EmailTo", EmailOutboxSet.GetValue("EmailTo"));
                EmailSentSet.SetValue("EmailSubject", EmailOutboxSet.GetValue("EmailSubject"));
                EmailSentSet.SetValue("EmailBody", EmailOutboxSet.GetValue("EmailBody"));
                EmailSentSet.SetValue("Platform", EmailOutboxSet.GetValue("Platform"));
                EmailSentSet.SetValue("EmailResult", EmailOutboxSet.GetValue("EmailResult"));
                EmailSentSet.SetValue("EmailSuccess", EmailOutboxSet.GetValue("EmailSuccess"));

                // Overwrites the EmailTime set at row creation with a date-and-time string that
                // has no seconds, so the stored time is only to the minute.
                EmailSentSet.SetValue("EmailTime", System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString());
                EmailSentSet.Update();

                return true;
            }
            catch (Exception ex)
            {
                // Any failure in copying or saving ends here; sError gets the exception message
                // and no row is kept.
                sError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Looks up a stored email by record id, sends it again with the same sender, recipient,
        /// subject and body, and records the new outcome on that same row.
        /// </summary>
        public bool ResendEmail(string sRecordId, out string sError)
        {
            sError = "";

            try
            {
                // A null result means the id matches no row, which is reported as a plain error
                // rather than an exception.
                EmailSentSet EmailSentSet = GetEmailSentSet(sRecordId, false);
                if (EmailSentSet == null)
                {
                    sError = "Email is no longer in the list";
                    return false;
                }

                string sFromUserID = EmailSentSet.GetValue("FromUserID");
                string sToUserID = EmailSentSet.GetValue("ToUserID");
                string sEmailFrom = EmailSentSet.GetValue("EmailFrom");
                string sEmailTo = EmailSentSet.GetValue("EmailTo");
                string sEmailSubject = EmailSentSet.GetValue("EmailSubject");
                string sEmailBody = EmailSentSet.GetValue("EmailBody");

                EmailAccountsSet EmailAccountsSet = new EmailAccountsSet(this.GlobalVars);
                // The fourth-from-last argument is passed as an empty string and the next as null;
                // sError is filled by this call and then reused below as the stored result text.
                bool bSuccess = EmailAccountsSet.CheckSetupAndSendEmail(sEmailFrom, sEmailTo, sEmailSubject, sEmailBody, "", null, out sError);
                if (bSuccess)
                {
                    // Success is stored as a long, 1 or 0, matching the Integer parameter on the
                    // EmailSuccess column.
                    EmailSentSet.SetValue("EmailSuccess", 1L);
                }
                else
                {
                    EmailSentSet.SetValue("EmailSuccess", 0L);
                }
                // Whatever sError holds after the send is saved, so the row keeps the outcome of
                // the latest attempt only.
                EmailSentSet.SetValue("EmailResult", sError);

                // The send time is reset to now at minute precision, which moves a resent email to
                // the top of the default EmailTime-descending sort.
                EmailSentSet.SetValue("EmailTime", System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString());
                EmailSentSet.Update();

                return bSuccess;
            }
            catch (Exception ex)
            {
                // Errors from the lookup, the send or the save all end here, and the method falls
                // through to return false.
                sError = ex.Message;
            }

            return false;
        }

        #endregion Constructors

        #region Data Set Info

        /// <summary>
        /// Builds the SQL filter for the grid from the "Date range" and "Created" filters, and
        /// fills DisplayOptions.sAutoFilter with a summary when a default window is applied.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhereClause = "";

            // Cleared first so a summary from an earlier call never carries over.
            DisplayOptions.sAutoFilter = "";

            // Search by date range
            DateTime EarliestDate, LatestDate;
            // The range is read for EmailTime, but the clauses below are all written against
            // EmailSent.Created.
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "EmailSent.EmailTime", out EarliestDate, out LatestDate);
            // Dates before 1970 count as not set; when both ends are unset, a default window may
            // be used instead.
            if (EarliestDate.Year < 1970
            &&  LatestDate.Year  < 1970)
            {
                // Is no date range, so supply the default dates when none are specified
                if (DisplayOptions.bSupplyDefaultDatesWhenNone)
                {
                    // Only look back 30 days before the most recent record
                    int nDaysLookBack = 30;
                    // A plain BaseDataSet is enough here because only the most recent Created
                    // value of the table is needed.
                    BaseDataSet BaseDataSet = new BaseDataSet(this.GlobalVars);
                    DateTime LastCreatedDate = BaseDataSet.QueryMostRecentCreationDate("EmailSent");
                    if (LastCreatedDate.Year > 1970)
                    {
                        // Widens the window so it reaches 30 days before the newest record.
                        // Example: newest row created 10 days ago gives Now minus (that date minus
                        // 30 days) = 40 days; with no dated rows the value stays at 30.
                        nDaysLookBack = (System.DateTime.Now - LastCreatedDate.AddDays(-nDaysLookBack)).Days;
                    }

                    if (!String.IsNullOrEmpty(sWhereClause)) sWhereClause += " AND\r\n    ";

                    // The lower bound comes from Globals.LastDays with the computed day count.
                    sWhereClause +=  "EmailSent.Created >= " + Globals.BuildSQLQueryDateString(this.GlobalVars, Globals.LastDays(nDaysLookBack), true);
                    sWhereClause += " AND ";
                    // The upper bound is strict (<) and comes from Globals.NextWeek with the
                    // display's week start, so the window is half-open.
                    sWhereClause += "EmailSent.Created <  " + Globals.BuildSQLQueryDateString(this.GlobalVars, Globals.NextWeek(DisplayOptions.WeekStart), true);

                    // Sets a readable summary of the default lower bound, e.g. "Sent > " followed
                    // by the short date.
                    DisplayOptions.sAutoFilter += "Sent > " + Globals.LastDays(nDaysLookBack).ToShortDateString();
                }
            }
            else
            {
                // Is a specific data range
                if (!String.IsNullOrEmpty(sWhereClause)) sWhereClause += " AND\r\n    ";

                // Either end may be missing: with only an earliest date the clause is a single
                // ">=", and " AND " is added only when both ends are set.
                if (EarliestDate.Year > 1970) sWhereClause +=  "EmailSent.Created >= " + Globals.BuildSQLQueryDateString(this.GlobalVars, EarliestDate, true);
                if (EarliestDate.Year > 1970 && LatestDate.Year > 1970) sWhereClause += " AND ";
                if (LatestDate.Year   > 1970) sWhereClause +=  "EmailSent.Created <  " + Globals.BuildSQLQueryDateString(this.GlobalVars, LatestDate, true);
            }

            // Search for Created dates
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "EmailSent.Created", ref sWhereClause);

            // An empty string is returned when no filter applies at all.
            return sWhereClause;
        }

        #endregion Data Set Info

        #region Menus

        #region Menu Types
        /// <summary>
        /// Builds the context menu for the current record: an email submenu, an Admin submenu only
        /// for an EmailSent selection, then the base menus after a separator.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            var menuItems = new List<MenuCmdItem>();

            // Selected record menus
            if (!this.HasRecord())
            {
                return menuItems;
            }

            // Case-insensitive table check; a null selection leaves the Admin submenu out.
            bool bAreEmailOutbox = SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "emailsent";

            MenuCmdItem MenuCmdItem = new MenuCmdItem("Email: " + GetName(), Images.EMAIL, null, null, null, null);
            MenuCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            // This text must match the string tested in PerformMenuItem exactly, or the resend
            // code is never reached.
            MenuCmdItem.Items.Add(new MenuCmdItem("Send email again", null, this, this, null, null));
            // The delete item carries a yes/no prompt that quotes the record name and warns that
            // deleting cannot be undone.
            MenuCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Email", "Are you sure you want to delete the email?\r\n    " + GetName() + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?"), null));
            menuItems.Add(MenuCmdItem);


            // Admin items name target methods as strings ("ShowEmailAccountsGridView",
            // "ShowEmailOutboxGridView") rather than passing a record set.
            if (bAreEmailOutbox)
            {
                MenuCmdItem = new MenuCmdItem("Admin", Images.EMAIL, this, this, null, null);

                MenuCmdItem.Items.Add(new MenuCmdItem("Email Accounts", Images.EMAIL, this, "ShowEmailAccountsGridView", null));
                MenuCmdItem.Items.Add(new MenuCmdItem("Email Outbox",   Images.EMAIL, this, "ShowEmailOutboxGridView",   null));
                menuItems.Add(MenuCmdItem);
            }

            // Base Menus
            List<MenuCmdItem> NextMenuCmdItems;
            // The separator and the base items are added only when the base returns a non-empty
            // list, so no stray separator ends the menu.
            NextMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);

            // Separator
            if (NextMenuCmdItems != null
                && NextMenuCmdItems.Count > 0) menuItems.Add(new MenuCmdItem("-", "", null, null, null, null));

            // Join the menus
            if (NextMenuCmdItems != null && NextMenuCmdItems.Count > 0)
            {
                menuItems.AddRange(NextMenuCmdItems);
            }

            return menuItems;
        }

        /// <summary>
        /// With no record selected, the menu holds only the Admin submenu with its two view items.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            var menuItems = new List<MenuCmdItem>();

            MenuCmdItem MenuCmdItem = new MenuCmdItem("Admin", Images.EMAIL, this, this, null, null);
            MenuCmdItem.Items.Add(new MenuCmdItem("Email Accounts", Images.EMAIL, this, "ShowEmailAccountsGridView", null));
            MenuCmdItem.Items.Add(new MenuCmdItem("Email Outbox",   Images.EMAIL, this, "ShowEmailOutboxGridView",   null));
            menuItems.Add(MenuCmdItem);

            return menuItems;
        }
        #endregion Menu Types

        /// <summary>
        /// Handles "Send email again" here and passes every other menu text to the base class.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;

            // Get the selected ID(s)
            sNewRecordId = GetGUID();
            // Both the new-record id and the id to resend are the GUID of the current record.
            string sSelectedId = this.GetGUID();

            if (sMenuText == "Send email again")
            {
                string sError = "";
                ResendEmail(sSelectedId, out sError);

                // The resend's sError is shown in an OK prompt on the clicked menu item; its
                // result flag is not checked here.
                MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Results", sError);
            }
            else
            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }
        
        #endregion Menus

        #region Grids

        #region Grid Columns
        // Initialize the grid displaying records
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            // Starts from the base columns and sorts by EmailTime descending, so the newest sends
            // come first.
            var gridColumns = base.InitializeGridColumns(Options);

            gridColumns.sSortDbColumn = "EmailSent.EmailTime";
            gridColumns.bSortAscending = false;

            return gridColumns;
        }

        // Returns a list of all columns that displayed
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            // Columns come from the property descriptors, so only fields listed in
            // GetPropertyDescriptors appear.
            var theseGridColumns = CreateGridColumnsFromPropertyDescriptors();

            GridColumn GridColumn = FindGridColumnByDbName(theseGridColumns, "EmailTo");
            // The EmailTo column is headed "Name" in the grid; the null check covers a missing
            // column.
            if (GridColumn != null) GridColumn.sHeader = "Name";

            return theseGridColumns;
        }

        // Setup the default columns that are displayed
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            // Adds six email columns after the base defaults, in this order.
            var gridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, gridColumns, "EmailTo");
            FindAndAddGridColumnByDbColumn(AllGridColumns, gridColumns, "EmailFrom");
            FindAndAddGridColumnByDbColumn(AllGridColumns, gridColumns, "EmailSubject");
            FindAndAddGridColumnByDbColumn(AllGridColumns, gridColumns, "EmailBody");
            FindAndAddGridColumnByDbColumn(AllGridColumns, gridColumns, "EmailTime");
            FindAndAddGridColumnByDbColumn(AllGridColumns, gridColumns, "EmailResult");

            return gridColumns;
        }
        #endregion Grid Columns

        #region Grid Properties
        /// <summary>
        /// Swaps in a multiline editor for the email body; other columns keep the base behaviour.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Need to siwtch to the mutilines editor
            if (sDbColumn == "EmailBody_Property")
            {
                // "EmailBody_Property" is the pseudo-column used by the Body descriptor, and the
                // editor binds back to the real EmailBody column.
                return new MultilineRecordsetTextProperty(this, "EmailBody", 0, 0);
            }

            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        // Used to create properties
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            // Adds seven descriptors in three categories to the base list; PropertyOrderAttribute
            // sets the order within each category.
            var RecordPropertyDescriptorss = base.GetPropertyDescriptors();

            RecordPropertyDescriptorss.Add(new RecordsetPropertyDescriptor(this, "To", "EmailTo", new Attribute[] { new CategorySorterAttribute("To and From", 1, 3), new DescriptionAttribute("To email address"), new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));
            RecordPropertyDescriptorss.Add(new RecordsetPropertyDescriptor(this, "From", "EmailFrom", new Attribute[] { new CategorySorterAttribute("To and From", 1, 3), new DescriptionAttribute("From email address"), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));

            RecordPropertyDescriptorss.Add(new RecordsetPropertyDescriptor(this, "Subject", "EmailSubject", new Attribute[] { new CategorySorterAttribute("Email", 2, 2), new DescriptionAttribute("Subject of email"), new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));
            RecordPropertyDescriptorss.Add(new RecordsetPropertyDescriptor(this, "Body",    "EmailBody_Property", new Attribute[] { new CategorySorterAttribute("Email", 2, 2), new DescriptionAttribute("Body of email"), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));

            // The result fields are read-only because they are written only by the add and resend
            // methods.
            RecordPropertyDescriptorss.Add(new RecordsetPropertyDescriptor(this, "Result",  "EmailResult",  new Attribute[] { new CategorySorterAttribute("Results", 3, 3), new DescriptionAttribute("Results of last send attempt"), new BrowsableAttribute(true), new PropertyOrderAttribute(1), new ReadOnlyAttribute(true) }));
            // EmailSuccess is stored as 1 or 0 but is shown as a yes/no value through its bool
            // type and YesNoConverter.
            RecordPropertyDescriptorss.Add(new RecordsetPropertyDescriptor(this, "Success", "EmailSuccess", new Attribute[] { new CategorySorterAttribute("Results", 3, 3), new DescriptionAttribute("Was the last send successful"), new BrowsableAttribute(true), new PropertyOrderAttribute(2), new ReadOnlyAttribute(true), new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));
            RecordPropertyDescriptorss.Add(new RecordsetPropertyDescriptor(this, "Sent",    "EmailTime",    new Attribute[] { new CategorySorterAttribute("Results", 3, 3), new DescriptionAttribute("When the email was sent"), new BrowsableAttribute(true), new PropertyOrderAttribute(3), new ReadOnlyAttribute(true) }));

            return RecordPropertyDescriptorss;
        }
        #endregion Grid Properties
        #endregion Grids
    }
}
