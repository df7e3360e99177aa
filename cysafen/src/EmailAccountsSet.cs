/*
 * Stores outgoing mail server settings in the EmailAccounts table and sends mail through
 * System.Net.Mail. CheckSetupAndSendEmail drives a send on a fresh instance. PrepareToSend loads
 * the account with GetEmailAccount, creating a default row if none exist, and may check a POP3
 * login. SendEmail then builds the message, applies SSL, credentials and the certificate rule, and
 * calls SmtpClient.Send. The rest ties the record to the property grid and menus through
 * pseudo-columns ending in _Property, and the test address and its result live in static fields
 * shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.ComponentModel;

using System.Net.Mail;

namespace cysafen
{
    public class EmailAccountsSet : BaseDataSet
    {
        /// <summary>
        /// When true, Update skips saving, so edits stay in memory only.
        /// </summary>
        public bool bDoNotSave = false;

        public EmailAccountsSet( GlobalVars gv ) : base( gv )
        {
            sDbTable = "EmailAccounts";
            // Making Smtp the name column ties the record's displayed name to its server field;
            // GetAllGridColumns also relabels that column Name.
            sDbNameColumn = "Smtp";
            sImageName = Images.EMAIL;
            sDisplayName = "Email Account";
            sDisplayDesc = "Send email notifications";
            sDbOrderBy = "Created";
            sAllItems = "All";

            // OleDb fills ? markers by position, so each Parameters.Add below must keep the column
            // order of the SQL text, with GUID last for the WHERE clause.
            UpdateCommand = new System.Data.OleDb.OleDbCommand( "UPDATE EmailAccounts SET [Modified] = ?, [Description] = ?, [Smtp] = ?, [Pop3] = ?, "
                    + "[AuthPop] = ?, [SmtpPort] = ?, [Username] = ?, [TransID] = ? WHERE (GUID = ?)", Connection );
            // The last argument of each parameter is the source column: the DataRow field the
            // adapter copies into the parameter when it saves.
            UpdateCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Modified",
                        System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified" ) );
            UpdateCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Description",
                        System.Data.OleDb.OleDbType.VarWChar, 1073741823, "Description" ) );
            UpdateCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Smtp",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "Smtp" ) );
            UpdateCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Pop3",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "Pop3" ) );
            UpdateCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "AuthPop",
                        System.Data.OleDb.OleDbType.Integer, 4, "AuthPop" ) );
            UpdateCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "SmtpPort",
                        System.Data.OleDb.OleDbType.Integer, 4, "SmtpPort" ) );
            UpdateCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Username",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "Username" ) );
            UpdateCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "TransID",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "TransID" ) );
            UpdateCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "GUID",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "GUID" ) );

            // Insert also writes GUID and Created, which the update command never changes.
            InsertCommand =  new System.Data.OleDb.OleDbCommand( "INSERT INTO EmailAccounts ( [GUID], [Created], [Modified], [Description], [Smtp], [Pop3], "
                    + "[AuthPop], [SmtpPort], [Username], [TransID] ) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection );

            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "GUID",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "GUID" ) );
            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Created",
                        System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created" ) );
            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Modified",
                        System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified" ) );
            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Description",
                        System.Data.OleDb.OleDbType.VarWChar, 1073741823, "Description" ) );
            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Smtp",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "Smtp" ) );
            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Pop3",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "Pop3" ) );
            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "AuthPop",
                        System.Data.OleDb.OleDbType.Integer, 4, "AuthPop" ) );
            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "SmtpPort",
                        System.Data.OleDb.OleDbType.Integer, 4, "SmtpPort" ) );
            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "Username",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "Username" ) );
            InsertCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "TransID",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "TransID" ) );

            DeleteCommand = new System.Data.OleDb.OleDbCommand( "DELETE FROM EmailAccounts WHERE ([GUID] = ?)", Connection );
            DeleteCommand.Parameters.Add( new System.Data.OleDb.OleDbParameter( "GUID",
                        System.Data.OleDb.OleDbType.VarWChar, 255, "GUID" ) );

            // The select command comes from the inherited property; GetEmailAccount replaces it
            // with a full-table SELECT before it fills.
            DataAdapter.SelectCommand = this.SelectCommand;
            DataAdapter.UpdateCommand = this.UpdateCommand;
            DataAdapter.InsertCommand = this.InsertCommand;
            DataAdapter.DeleteCommand = this.DeleteCommand;
        }

        protected override BaseDataSet CreateInstance()
        {
            return new EmailAccountsSet( this.GlobalVars );
        }

        /// <summary>
        /// New rows default to AuthPop 2, which GetAuthTypeDbValueTranslation maps to SMTP
        /// Authentication, and to port 587.
        /// </summary>
        public override void InitRowEnd( ref System.Data.DataRow NewRow )
        {
            if ( NewRow == null )
            {
                return;
            }

            NewRow["AuthPop"] = "2";
            NewRow["SmtpPort"] = "587";
        }

        /// <summary>
        /// Saves only when bDoNotSave is false; otherwise the call does nothing and base.Update
        /// never runs.
        /// </summary>
        public override void Update()
        {
            if ( this.bDoNotSave == true )
            {
                return;
            }

            base.Update();
        }

        /// <summary>
        /// Loads rows via QueryById into this set's EmailAccounts table and reports whether any
        /// came back. A missing table counts as false.
        /// </summary>
        public bool EmailExists( string sGuid )
        {
            QueryById( sGuid );
            DataTable Table = Tables["EmailAccounts"];
            if ( Table == null )
            {
                return false;
            }
            if ( Table.Rows.Count == 0 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// After QueryById with an empty id, any rows are cleared so the table holds only the row
        /// built here. Returns the GUID that InitRow gives that row, or an empty string when the
        /// table is missing. The row stays in memory only until Update runs.
        /// </summary>
        public string CreateEmailAccount()
        {
            QueryById( "" );
            DataTable Table = Tables["EmailAccounts"];
            if ( Table == null )
            {
                return "";
            }

            string sGUID = "";

            Table.Rows.Clear();
            System.Data.DataRow Row = Table.NewRow();
            if ( Row != null )
            {
                sGUID = InitRow( ref Row );
                Table.Rows.Add( Row );
            }

            return sGUID;
        }


        /// <summary>
        /// Loads every account with no filter and no ordering.
        /// </summary>
        public string GetEmailAccount()
        {
            SelectCommand = new System.Data.OleDb.OleDbCommand( "SELECT * FROM EmailAccounts ", Connection );
            DataAdapter.SelectCommand = SelectCommand;

            this.Fill();

            DataTable Table = Tables["EmailAccounts"];
            // With no accounts, a default one is created and saved so later calls find it. That
            // row has no SMTP server, so PrepareToSend still reports the account as not set up.
            // When bDoNotSave is set, Update leaves the row unsaved.
            if ( Table == null || Table.Rows.Count == 0 )
            {
                CreateEmailAccount();
                Update();
            }

            return GetValue( "GUID" );
        }

        /// <summary>
        /// Static, so the once-a-day POP3 check is shared by every instance in the process.
        /// Starting two days back makes the first check run at once.
        /// </summary>
        static System.DateTime LastAuthPop = System.DateTime.Now.AddDays( -2 );
        /// <summary>
        /// Loads the account and validates it. On failure it returns false with a message in
        /// sError; on success it sets sError to empty, and CheckSetupAndSendEmail relies on that
        /// instead of the return value.
        /// </summary>
        public bool PrepareToSend( ref string sError )
        {
            // This default message covers the first two early returns below.
            sError = "Email account is not set up";

            string sGUID = GetEmailAccount();
            if ( sGUID == null || sGUID.Length == 0 )
            {
                return false;
            }

            // An account with no SMTP server counts as not set up, and that includes a freshly
            // created default account.
            string sSmtpServer = GetValue( "Smtp" );
            if ( sSmtpServer == null || sSmtpServer.Length == 0 )
            {
                return false;
            }

            string sAuthPop = GetValue( "AuthPop" );
            string sPop3Server = GetValue( "Pop3" );
            string sUserName = GetValue( "Username" );
            string sEncPassword = GetValue( "TransID" );
            string sPassword = "";
            // TransID holds the password in encrypted form; here it is decrypted only for the POP3
            // login.
            Globals.DecryptText( ref sEncPassword, ref sPassword );
            // AuthPop 1 is POP3 Authentication: connect and close a POP3 session with the
            // account's credentials, at most once a day. For example, if a check at 9:00 succeeds,
            // calls before 9:00 the next day skip it. A failed connect returns the exception text
            // and leaves LastAuthPop unchanged, so the next call retries.
            if ( Globals.StringToLong( sAuthPop ) == 1 )
            {
                if ( LastAuthPop.AddDays( 1 ) < System.DateTime.Now )
                {
                    try
                    {
                        Pop3 pop = new Pop3( sUserName, sPassword, sPop3Server );
                        pop.Connect();
                        pop.Close();
                    }
                    catch ( Exception ex )
                    {
                        sError = ex.ToString();
                        return false;
                    }
                    LastAuthPop = System.DateTime.Now;
                }
            }

            sError = "";
            return true;
        }

        /// <summary>
        /// Sends through a freshly loaded EmailAccountsSet, not this instance, so unsaved edits
        /// here are not used. A non-empty sError after PrepareToSend stops the send. After a send,
        /// an empty error text becomes Success.
        /// </summary>
        public bool CheckSetupAndSendEmail(
            string sFromEmail,
            string sToEmail,
            string sSubject,
            string sBody,
            string sAttachmentPathname,
            byte[] AttachmentBytes,
            out string sError )
        {
            sError = "";

            EmailAccountsSet Email = new EmailAccountsSet( this.GlobalVars );
            Email.PrepareToSend( ref sError );
            if ( !string.IsNullOrEmpty( sError ) )
            {
                return false;
            }

            bool bSent = Email.SendEmail( sFromEmail, sToEmail, sSubject, sBody, sAttachmentPathname, AttachmentBytes, out sError );
            if ( string.IsNullOrEmpty( sError ) )
            {
                sError = "Success";
            }
            return bSent;
        }

        /// <summary>
        /// Expects the account row to be loaded already, as PrepareToSend leaves it. sError starts
        /// as a setup message and is cleared just before the send attempt, so the send result or
        /// the exception text replaces it.
        /// </summary>
        private bool SendEmail(
            string sFrom,
            string sTo,
            string sSubject,
            string sBody,
            string sAttachmentPathname,
            byte[] AttachmentBytes,
            out string sError )
        {
            bool bSent = true;

            sError = "Email account is not set up";
            if ( string.IsNullOrEmpty( GetValue( "GUID" ) ) )
            {
                sError = "No email accounts set up";
                return false;
            }

            string sSmtpServer = GetValue( "Smtp" );
            if ( string.IsNullOrEmpty( sSmtpServer ) )
            {
                sError = "No SMTP server specified";
                return false;
            }

            if ( string.IsNullOrEmpty( sTo ) )
            {
                sError = "No recipient 'to' email address";
                return false;
            }
            // An empty sender falls back to the recipient; CheckSameToFromAddresses then rewrites
            // this same-address case.
            if ( string.IsNullOrEmpty( sFrom ) )
            {
                sFrom = sTo;
            }

            // Ports outside 1 to 9999 fall back to 587; for example, a stored 0 or 10000 becomes
            // 587.
            int nSmtpPort = Globals.StringToLong( GetValue( "SmtpPort" ) );
            if ( nSmtpPort <= 0 || nSmtpPort > 9999 )
            {
                nSmtpPort = 587;
            }

            CheckSameToFromAddresses( sTo, ref sFrom );

            System.Net.Mail.Attachment data = null;
            sError = "";
            // Any failure inside is caught and reported through sError with a false return. This
            // includes a null body, an address that MailAddress rejects, or an SMTP error.
            try
            {
                // Bare newlines become CRLF, so a\nb becomes a\r\nb.
                sBody = sBody.Replace( "\n", "\r\n" );

                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
                mail.To.Add( new MailAddress( sTo ) );
                mail.From = new MailAddress( sFrom );
                mail.Subject = sSubject;
                mail.Body = sBody;
                // A path to an existing file takes precedence. Otherwise non-null bytes are
                // attached under the path text as the attachment name, or under File when no name
                // is given. A path to a missing file with null bytes sends the mail without an
                // attachment.
                if ( !string.IsNullOrEmpty( sAttachmentPathname ) && System.IO.File.Exists( sAttachmentPathname ) )
                {
                    data = new System.Net.Mail.Attachment( sAttachmentPathname );
                    mail.Attachments.Add( data );
                }
                else if ( AttachmentBytes != null )
                {
                    if ( string.IsNullOrEmpty( sAttachmentPathname ) )
                    {
                        sAttachmentPathname = "File";
                    }
                    data = new System.Net.Mail.Attachment( new System.IO.MemoryStream( AttachmentBytes ), sAttachmentPathname );
                    mail.Attachments.Add( data );
                }
                // Credentials, port and the certificate rule are all set before Send. The
                // certificate callback is process-wide and stays in place after this call.
                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient( sSmtpServer );
                CheckSetSmtpCredentials( smtp );
                smtp.Port = nSmtpPort;
                RequireValidCertificates();
                smtp.Send( mail );
                sError = "Success";
            }
            catch ( System.Exception ex )
            {
                sError = ex.Message;
                bSent = false;
            }

            // The attachment is disposed on both success and failure, which releases the file or
            // memory stream it holds.
            if ( data != null )
            {
                data.Dispose();
            }
            data = null;

            return bSent;
        }

        /// <summary>
        /// Always turns on SSL. Only AuthPop 2 (SMTP Authentication) supplies the stored username
        /// and decrypted password; any other value leaves the client's credentials as they are.
        /// </summary>
        private void CheckSetSmtpCredentials( System.Net.Mail.SmtpClient smtp )
        {
            smtp.EnableSsl = true;

            string sAuthPop = GetValue( "AuthPop" );
            string sPop3Server = GetValue( "Pop3" );
            string sUserName = GetValue( "Username" );
            string sEncPassword = GetValue( "TransID" );
            string  sPassword = "";
            Globals.DecryptText( ref sEncPassword, ref sPassword );

            if ( Globals.StringToLong( sAuthPop ) == 2 )
            {
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new System.Net.NetworkCredential( sUserName, sPassword );
            }
        }

        /// <summary>
        /// Replaces the global ServicePointManager validation callback, so connections that consult
        /// it accept a server certificate only when there are no SslPolicyErrors.
        /// </summary>
        static void RequireValidCertificates()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                ( sender, certificate, chain, sslPolicyErrors ) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Does nothing unless sender and recipient match, ignoring case. Then it uses another
        /// address for that user from UserSet. Failing that, it rewrites the sender's local part,
        /// so x@host becomes donotreply@host. A sender with no @ is kept as it is.
        /// </summary>
        void CheckSameToFromAddresses( string sTo, ref string sFrom )
        {
            if ( string.Compare( sTo, sFrom, true ) != 0 )
            {
                return;
            }

            UserSet User = new UserSet( this.GlobalVars );
            string sAlternateEmailAddress = User.QueryAnotherEmailAddress( sTo );
            if ( !string.IsNullOrEmpty( sAlternateEmailAddress ) )
            {
                sFrom = sAlternateEmailAddress;
                return;
            }

            int nPos = sFrom.IndexOf( "@" );
            if ( nPos < 0 )
            {
                return;
            }
            sFrom = "donotreply" + sFrom.Substring( nPos, sFrom.Length - nPos );
        }

        /// <summary>
        /// Each setter writes one column of the current row through SetValue; nothing is saved
        /// until Update runs.
        /// </summary>
        public void SetSmtp( string sSmtp )
        {
            SetValue( "Smtp", sSmtp );
        }


        public void SetPop3( string sPop3 )
        {
            SetValue( "Pop3", sPop3 );
        }


        public void SetAuthPop( string sAuthPop )
        {
            SetValue( "AuthPop", sAuthPop );
        }


        public void SetSmtpPort( string sSmtpPort )
        {
            SetValue( "SmtpPort", sSmtpPort );
        }


        public void SetUsername( string sUsername )
        {
            SetValue( "Username", sUsername );
        }

        /// <summary>
        /// Stores the text as given into TransID; PrepareToSend and CheckSetSmtpCredentials pass
        /// that column through DecryptText before using it.
        /// </summary>
        public void SetPassword( string sPassword )
        {
            SetValue( "TransID", sPassword );
        }

        /// <summary>
        /// Maps display text to the AuthPop value stored in the table. The send code tests 2 for
        /// SMTP login and 1 for POP3 login.
        /// </summary>
        public static Dictionary<string, string> GetAuthTypeDbValueTranslation()
        {
            return new Dictionary<string, string>() {
                { "SMTP Authentication", "2" },
                { "POP3 Authentication", "1" },
                { "None",                "0" } };
        }

        /// <summary>
        /// Wraps each mapping as a TreeListItem of display text and stored value, for use as combo
        /// box choices.
        /// </summary>
        public static TypeConverter.StandardValuesCollection GetAuthTypeChoices()
        {
            Dictionary<string, string> ItemTranslation = GetAuthTypeDbValueTranslation();

            ArrayList Choices = new ArrayList();
            foreach ( string key in ItemTranslation.Keys )
            {
                string sDbValue = ItemTranslation[key];
                Choices.Add( new TreeListItem( key, sDbValue ) );
            }

            return new TypeConverter.StandardValuesCollection( Choices );
        }

        /// <summary>
        /// Turns the stored AuthPop value into display text through the same choice list that the
        /// combo box uses.
        /// </summary>
        public string GetAuthTypeAsText()
        {
            return GetItemChoiceAsText( EmailAccountsSet.GetAuthTypeChoices(), "AuthPop", "SMTP Authentication" );
        }

        public int GetAuthType()
        {
            return Globals.StringToLong( GetValue( "AuthPop" ) );
        }


        /// <summary>
        /// Accepts a TreeListItem, whose Value is used, or a string, used as it is. Any other type
        /// rewrites the current value unchanged, and null leaves the row untouched.
        /// </summary>
        public void SetAuthType( object obj )
        {
            if ( obj == null )
            {
                return;
            }

            string sActivity = GetValue( "AuthPop" );

            if ( obj is TreeListItem )
            {
                TreeListItem Item = (TreeListItem)obj;
                sActivity = Item.Value.ToString();
            }
            else if ( obj is string )
            {
                string sItemText = (string)obj;
                sActivity = sItemText;
            }

            SetValue( "AuthPop", sActivity );
        }

        public void SetAuthenticationUpdate( object obj )
        {
            int nOldValue = GetAuthType();
            SetAuthType( obj );
            int nNewValue = GetAuthType();
        }

        /// <summary>
        /// Returns an empty list when no record is loaded. The record submenu offers Properties, a
        /// prompted test email and a double-verified Delete. The Admin submenu is added only when
        /// the selected recordset's table is EmailAccounts, compared ignoring case. Base items
        /// follow after a - separator, and only when there are any.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems( BaseDataSet SelectedRecordset, AppContext AppContext )
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
            if ( !HasRecord() )
            {
                return MenuCmdItems;
            }

            bool bIsCurrentObject = ( SelectedRecordset != null ) && ( SelectedRecordset.sDbTable.ToLower() == "emailaccounts" );

            string sImageName = Images.EMAIL;

            MenuCmdItem RecordMenuCmdItem = new MenuCmdItem( "Email: " + GetName(), sImageName );
            RecordMenuCmdItem.Items.Add( new MenuCmdItem( "Properties", Images.PROPERTIES_ENABLED,
                    SelectedRecordset, (BaseDataSet)this ) );
            // This menu text must match the string PerformMenuItem tests for, or the click falls
            // through to the base handler.
            RecordMenuCmdItem.Items.Add( new MenuCmdItem( "Send test email", Images.ADD,
                    SelectedRecordset, (BaseDataSet)this, Prompt.PromptForValue( "Send Test Email", "Email Address", "" ) ) );
            RecordMenuCmdItem.Items.Add( new MenuCmdItem( "Delete", Images.DELETE,
                SelectedRecordset, (BaseDataSet)this, Prompt.YesNoWithDoubleVerification( "Delete Account",
                String.Format( "Are you sure you want to delete the email account?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", this.GetName() ),
                Prompt.sDoubleVerifyYES ) ) );

            MenuCmdItems.Add( RecordMenuCmdItem );

            if ( bIsCurrentObject )
            {
                MenuCmdItem AdminMenuCmdItem = new MenuCmdItem( "Admin", Images.EMAIL, (BaseDataSet)this, (BaseDataSet)this );

                AdminMenuCmdItem.Items.Add( new MenuCmdItem( "Email Outbox", Images.EMAIL,
                        (BaseDataSet)this, "ShowEmailOutboxGridView" ) );
                AdminMenuCmdItem.Items.Add( new MenuCmdItem( "Sent Items", Images.EMAIL,
                        (BaseDataSet)this, "ShowEmailSentGridView" ) );
                MenuCmdItems.Add( AdminMenuCmdItem );
            }

            List<MenuCmdItem> AdditionalMenuCmdItems = base.GetSingleRecordMenuCmdItems( SelectedRecordset, AppContext );
            if ( AdditionalMenuCmdItems != null && AdditionalMenuCmdItems.Count > 0 )
            {
                MenuCmdItems.Add( new MenuCmdItem( "-", "" ) );
                MenuCmdItems.AddRange( AdditionalMenuCmdItems );
            }

            return MenuCmdItems;
        }

        /// <summary>
        /// Without a record, only the Admin submenu with the outbox and sent-items views is
        /// offered.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems( AppContext AppContext )
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();

            MenuCmdItem AdminMenuCmdItem = new MenuCmdItem( "Admin", Images.EMAIL, (BaseDataSet)this, (BaseDataSet)this );

            AdminMenuCmdItem.Items.Add( new MenuCmdItem( "Email Outbox", Images.EMAIL,
                    (BaseDataSet)this, "ShowEmailOutboxGridView" ) );
            AdminMenuCmdItem.Items.Add( new MenuCmdItem( "Sent Items", Images.EMAIL,
                    (BaseDataSet)this, "ShowEmailSentGridView" ) );
            MenuCmdItems.Add( AdminMenuCmdItem );

            return MenuCmdItems;
        }

        /// <summary>
        /// Handles only Send test email: the entered address is both sender and recipient, and the
        /// result text goes to the shared sSendEmailResults. A missing or empty entry does nothing.
        /// sNewRecordId is this record's GUID on every path, and any other menu text goes to the
        /// base class.
        /// </summary>
        public override void PerformMenuItem( string sMenuText,
            MenuCmdItem MenuCmdItem,
            AppContext AppContext,
            out string sNewRecordId,
            out MenuCmdItem PostProcessMenuCmdItem )
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = this.GetGUID();

            string sGuid = this.GetGUID();
            if ( sMenuText == "Send test email" )
            {
                string sEmailAddress = "";
                if ( MenuCmdItem != null && MenuCmdItem.Prompt != null &&
                    MenuCmdItem.Prompt.bValueEntered == true && !string.IsNullOrEmpty( MenuCmdItem.Prompt.sValue ) )
                {
                    sEmailAddress = MenuCmdItem.Prompt.sValue;
                    CheckSetupAndSendEmail( sEmailAddress, sEmailAddress, "FenmeNex test email",
                        "This is a test email from FenmeNex.", "", null, out sReportError );

                    sSendEmailResults = sReportError;
                }

                return;
            }

            base.PerformMenuItem( sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem );
        }


        /// <summary>
        /// Columns come from the property descriptors, and the Smtp column's header becomes Name,
        /// matching its role as the name column.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns( BaseDisplayOptions DisplayOptions )
        {
            List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();
            GridColumn smtpColumn = FindGridColumnByDbName( AllGridColumns, "Smtp" );
            if ( smtpColumn != null )
            {
                smtpColumn.sHeader = "Name";
            }

            return AllGridColumns;
        }

        /// <summary>
        /// Adds Smtp and SmtpPort to the base default columns.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns( BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> GridColumns = base.GetDefaultGridColumns( DisplayOptions, AllGridColumns );

            FindAndAddGridColumnByDbColumn( AllGridColumns, GridColumns, "Smtp" );
            FindAndAddGridColumnByDbColumn( AllGridColumns, GridColumns, "SmtpPort" );

            return GridColumns;
        }


        /// <summary>
        /// Takes the address from a prompt property or a plain string; any other type keeps the
        /// previous sSendEmailTo. Results are cleared first, and an empty address stops here.
        /// Update runs before sending because CheckSetupAndSendEmail reloads the account in a new
        /// instance. The sender is the logged-in user's email when there is one, otherwise the
        /// recipient, and any exception becomes the result text.
        /// </summary>
        public void SendTestEmail( object obj )
        {
            if ( obj == null )
            {
                return;
            }

            try
            {
                RecordsetPromptForValueProperty PromptForValue = obj as RecordsetPromptForValueProperty;
                if ( PromptForValue != null )
                {
                    sSendEmailTo = PromptForValue.sValue;
                }
                else if ( obj is string )
                {
                    sSendEmailTo = obj as string;
                }
                sSendEmailResults = "";
                if ( String.IsNullOrEmpty( sSendEmailTo ) )
                {
                    return;
                }
                Update();

                string sFrom = sSendEmailTo;
                if ( GlobalVars.UserLogin != null )
                {
                    if ( !string.IsNullOrEmpty( GlobalVars.UserLogin.sEmail ) )
                    {
                        sFrom = GlobalVars.UserLogin.sEmail;
                    }
                }

                CheckSetupAndSendEmail( sFrom, sSendEmailTo, "FenmeNex test email",
                    "This is a test email from FenmeNex.", "", null, out sReportError );

                sSendEmailResults = sReportError;
            }
            catch ( Exception ex )
            {
                sSendEmailResults = ex.Message;
            }
        }

        /// <summary>
        /// Names ending in _Property are computed here rather than read from the table; every other
        /// name is read from the row by column name.
        /// </summary>
        public override object GetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sDbColumn )
        {
            switch ( sDbColumn )
            {
                case "Auth_Property":
                    return new TreeListItem( GetAuthTypeAsText(), GetValue( "AuthPop" ) );

                case "SendTestEmail_Property":
                    return new RecordsetPromptForValueProperty( this, "SendTestEmail_Property", "Send Test Email", "Email address:", sSendEmailTo );

                case "TestEmailAddress_Property":
                    return sSendEmailTo;

                case "TestEmailResults_Property":
                    return sSendEmailResults;

                default:
                    return GetObjectValue( sDbColumn );
            }
        }

        /// <summary>
        /// Setting Auth_Property goes through SetAuthType, and setting SendTestEmail_Property sends
        /// a test email at once. Other names are written to the row.
        /// </summary>
        public override void SetPropertyObjectValue( BaseDisplayOptions DisplayOptions, string sDbColumn, object obj )
        {
            switch ( sDbColumn )
            {
                case "Auth_Property":
                    SetAuthenticationUpdate( obj );
                    return;

                case "SendTestEmail_Property":
                    SendTestEmail( obj );
                    return;

                case "TestEmailAddress_Property":
                    sSendEmailTo = obj as string;
                    return;

                default:
                    SetObjectValue( sDbColumn, obj );
                    return;
            }
        }

        /// <summary>
        /// Reports every column as editable; the Results entry is made read-only by its own
        /// ReadOnlyAttribute.
        /// </summary>
        public override bool GetPropertyReadOnly( string sDbColumn )
        {
            return false;
        }

        /// <summary>
        /// Only Auth_Property gets the authentication choices; every other column uses the base
        /// list.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(
            string sDbColumn,
            bool bAddAllOption,
            bool bAddNoneOption)
        {
            if ( sDbColumn == "Auth_Property" )
            {
                return GetAuthTypeChoices();
            }

            return base.GetPropertyComboBoxListChoices( sDbColumn, bAddAllOption, bAddNoneOption );
        }


        /// <summary>
        /// Appends descriptors in four categories: outgoing server, username and password, POP3
        /// server, and test email. The Password entry shows the TransID column with
        /// PasswordPropertyTextAttribute, which masks the text in a property grid.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

            PropertyDescriptors.Add( new RecordsetPropertyDescriptor
                ( this, "SMTP server",
                    "Smtp",
                    new Attribute[] { new CategorySorterAttribute( "Outgoing mail server", 1, 4 ),
                            new DescriptionAttribute( "Outgoing mail server used to send email notification" ),
                            new BrowsableAttribute( true ),
                            new PropertyOrderAttribute(1) } ) );

            PropertyDescriptors.Add( new RecordsetPropertyDescriptor
                ( this,"Port",
                    "SmtpPort",
                    new Attribute[] { new CategorySorterAttribute( "Outgoing mail server", 1, 4 ),
                            new DescriptionAttribute( "Outgoing mail port on the mail server" ),
                            new BrowsableAttribute( true ),
                            new PropertyOrderAttribute(2) } ) );

            PropertyDescriptors.Add( new RecordsetPropertyDescriptor
                ( this, "Authenticate",
                    "Auth_Property",
                    new Attribute[] { new CategorySorterAttribute( "Outgoing mail server", 1, 4 ),
                            new DescriptionAttribute( "How to authenticate with this server" ),
                            new BrowsableAttribute( true ),
                            new PropertyOrderAttribute(3) } ) );

            PropertyDescriptors.Add( new RecordsetPropertyDescriptor
                ( this,"Username",
                    "Username",
                    new Attribute[] { new CategorySorterAttribute( "Username and password", 2, 4 ),
                            new DescriptionAttribute( "Username for authentication" ),
                            new BrowsableAttribute( true ),
                            new PropertyOrderAttribute(1) } ) );

            PropertyDescriptors.Add( new RecordsetPropertyDescriptor
                ( this,"Password",
                    "TransID",
                    new Attribute[] { new CategorySorterAttribute( "Username and password", 2, 4 ),
                            new DescriptionAttribute( "Password for authentication" ),
                            new BrowsableAttribute( true ),
                            new PasswordPropertyTextAttribute(true),
                            new PropertyOrderAttribute(2) } ) );

            PropertyDescriptors.Add( new RecordsetPropertyDescriptor
                ( this, "POP3 server",
                    "Pop3",
                    new Attribute[] { new CategorySorterAttribute( "POP3 mail server", 3, 4 ),
                            new DescriptionAttribute( "POP3 mail server used for authentication" ),
                            new BrowsableAttribute( true ),
                            new PropertyOrderAttribute(1) } ) );


            PropertyDescriptors.Add( new RecordsetPropertyDescriptor
                ( this,"To",
                    "SendTestEmail_Property",
                    new Attribute[] { new CategorySorterAttribute( "Send test email", 4, 4 ),
                            new DescriptionAttribute( "Send a test email" ),
                            new BrowsableAttribute( true ),
                            new PropertyOrderAttribute(1) } ) );


            PropertyDescriptors.Add( new RecordsetPropertyDescriptor
                ( this,"Results",
                    "TestEmailResults_Property",
                    new Attribute[] { new CategorySorterAttribute( "Send test email", 4, 4 ),
                            new DescriptionAttribute( "Results of email test" ),
                            new BrowsableAttribute( true ),
                            new ReadOnlyAttribute( true ),
                            new PropertyOrderAttribute(2) } ) );


            return PropertyDescriptors;
        }


        /// <summary>
        /// Static, so the test address and its result are shared by every EmailAccountsSet and
        /// survive a switch of record or instance.
        /// </summary>
        static string sSendEmailTo = "";
        static string sSendEmailResults = "";
    }
}
