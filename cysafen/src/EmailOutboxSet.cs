/*
 * Keeps a queue of outgoing emails in the EmailOutbox table and maps its rows through OleDb
 * adapter commands. AddToOutbox writes a queued row. QueryRecentOutboxItem picks the GUID of a row
 * to send. CheckSendEmail sends that row through EmailAccountsSet, writes the outcome back, and
 * moves a sent row to EmailSentSet before deleting it from the outbox. SendAttempts carries the
 * queue state: -1 on an unsaved copy, 0 on a new or saved row, and one more after each send
 * attempt, so the selection queries stop offering a row after five attempts. The remaining
 * overrides build menus, grid columns and property-grid entries for the same rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing.Imaging;

namespace cysafen
{
	public class EmailOutboxSet : BaseDataSet
	{
		public EmailOutboxSet(GlobalVars? gv) : base(gv)
		{
			// Table and column names set here are used by the base class and by the hand-built SQL
			// in QueryRecentOutboxItem. EmailTo doubles as the display name, which
			// GetAllGridColumns relabels as "Name".
			sDbTable = "EmailOutbox";
			sDbNameColumn = "EmailTo";
			sImageName = Images.EMAIL;
			sDisplayName = "Outbox";
			sDisplayDesc = "Emails to be sent";
			sDbOrderBy = "EmailOutbox.Created DESC";
			// Lists both this type and EmailSentSet, since a successful send changes both tables.
			InterestedTypes = new List<Type> { typeof(EmailOutboxSet), typeof(EmailSentSet) };

			SelectCommand = new OleDbCommand("SELECT * FROM EmailOutbox ORDER BY EmailFrom", Connection);
			SelectCommand.CommandTimeout = 30;

			// OleDb binds "?" placeholders by position, not by name, so the parameters below must
			// be added in the same order as the columns in the SQL, with GUID last for the WHERE
			// clause. Created is not in the list, so updates leave it unchanged.
			UpdateCommand = new OleDbCommand("UPDATE EmailOutbox SET [Modified] = ?, [FromUserID] = ?, [ToUserID] = ?, [EmailFrom] = ?, [EmailTo] = ?, [EmailSubject] = ?, [EmailBody] = ?, [EmailTime] = ?, [Platform] = ?, [Notification] = ?, [SendAttempts] = ?, [EmailResult] = ?, [EmailSuccess] = ? WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FromUserID", System.Data.OleDb.OleDbType.VarWChar, 255, "FromUserID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ToUserID", System.Data.OleDb.OleDbType.VarWChar, 255, "ToUserID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailFrom", System.Data.OleDb.OleDbType.VarWChar, 255, "EmailFrom"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailTo", System.Data.OleDb.OleDbType.VarWChar, 255, "EmailTo"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailSubject", System.Data.OleDb.OleDbType.VarWChar, 255, "EmailSubject"));
			// The body takes a much larger size than the 255 used for the other text columns.
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailBody", System.Data.OleDb.OleDbType.VarWChar, 1073741823, "EmailBody"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailTime", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "EmailTime"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Platform", System.Data.OleDb.OleDbType.VarWChar, 255, "Platform"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Notification", System.Data.OleDb.OleDbType.VarWChar, 255, "Notification"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SendAttempts", System.Data.OleDb.OleDbType.Integer, 4, "SendAttempts"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailResult", System.Data.OleDb.OleDbType.VarWChar, 255, "EmailResult"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailSuccess", System.Data.OleDb.OleDbType.Integer, 4, "EmailSuccess"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

			// Same positional rule as the update. Here GUID and Created come first because the
			// insert supplies every column.
			InsertCommand = new OleDbCommand("INSERT INTO EmailOutbox ([GUID], [Created], [Modified], [FromUserID], [ToUserID], [EmailFrom], [EmailTo], [EmailSubject], [EmailBody], [EmailTime], [Platform], [Notification], [SendAttempts], [EmailResult], [EmailSuccess]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("FromUserID", OleDbType.VarWChar, 255, "FromUserID"));
			InsertCommand.Parameters.Add(new OleDbParameter("ToUserID", OleDbType.VarWChar, 255, "ToUserID"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailFrom", OleDbType.VarWChar, 255, "EmailFrom"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailTo", OleDbType.VarWChar, 255, "EmailTo"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailSubject", OleDbType.VarWChar, 255, "EmailSubject"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailBody", OleDbType.VarWChar, 1073741823, "EmailBody"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailTime", OleDbType.DBTimeStamp, 8, "EmailTime"));
			InsertCommand.Parameters.Add(new OleDbParameter("Platform", OleDbType.VarWChar, 255, "Platform"));
			InsertCommand.Parameters.Add(new OleDbParameter("Notification", OleDbType.VarWChar, 255, "Notification"));
			InsertCommand.Parameters.Add(new OleDbParameter("SendAttempts", OleDbType.Integer, 4, "SendAttempts"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailResult", OleDbType.VarWChar, 255, "EmailResult"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailSuccess", OleDbType.Integer, 4, "EmailSuccess"));

			DeleteCommand = new OleDbCommand("DELETE FROM EmailOutbox WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// The adapter uses these four commands when the set is filled or saved, so any change
			// to the SQL above must keep their parameter lists in step.
			DataAdapter.SelectCommand = SelectCommand ;
			DataAdapter.UpdateCommand = UpdateCommand ;
			DataAdapter.InsertCommand = InsertCommand ;
			DataAdapter.DeleteCommand = DeleteCommand ;
		}

		/// <summary>
		/// Gives the base class a fresh instance of this same type, built with the same GlobalVars.
		/// </summary>
		protected override BaseDataSet CreateInstance()
		{
			return new EmailOutboxSet(GlobalVars);
		}

		/// <summary>
		/// Fills defaults on a new row. A null EmailTime with SendAttempts 0 marks the row as never
		/// tried, which is what the first query in QueryRecentOutboxItem looks for.
		/// </summary>
		public override void InitRowEnd(ref DataRow NewRow)
		{
			NewRow["EmailTime"] = DBNull.Value;
			NewRow["SendAttempts"] = "0";
			NewRow["EmailSuccess"] = "0";
		}

		/// <summary>
		/// Queues one email and reports failure as false plus the exception message instead of
		/// throwing. A separate set instance is used, so this instance's current record is left
		/// alone.
		/// </summary>
		public bool AddToOutbox(string sFromUserID, string sToUserID, string sEmailFrom, string sEmailTo, string sEmailSubject, string sEmailBody, string sPlatform, string sNotification, out string sError)
		{
			sError = "";

			try
			{
				EmailOutboxSet NewEmail = new EmailOutboxSet(GlobalVars);
				NewEmail.CreateRecord();
				NewEmail.SetValue("FromUserID", sFromUserID);
				NewEmail.SetValue("ToUserID", sToUserID);
				NewEmail.SetValue("EmailFrom", sEmailFrom);
				NewEmail.SetValue("EmailTo", sEmailTo);
				NewEmail.SetValue("EmailSubject", sEmailSubject);
				NewEmail.SetValue("EmailBody", sEmailBody);
				NewEmail.SetValue("Platform", sPlatform);
				NewEmail.SetValue("Notification", sNotification);

				// Only SetValue has been called so far; nothing reaches the table until Update
				// runs.
				NewEmail.Update();
				return true;
			}
			catch (System.Exception Ex)
			{
				sError = Ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Sends one outbox row and returns true only when the send succeeded. On success
		/// sSendEmailStatus describes the email. sError holds the send result, replaced by any
		/// error from moving the row to sent items.
		/// </summary>
		public bool CheckSendEmail(string sEmailId, out string sSendEmailStatus, out string sError)
		{
			sSendEmailStatus = "";
			sError = "";

			try
			{
				// Looks the row up by GUID again rather than using this instance, because it may
				// have been sent and deleted since it was listed.
				EmailOutboxSet? EmailSet = GetEmailOutboxSet(sEmailId, false);
				if (EmailSet == null)
				{
					sError = "Email is no longer in the list";
					return false;
				}

				string sFromUserID = EmailSet.GetValue("FromUserID");
				string sToUserID = EmailSet.GetValue("ToUserID");

				string EmailFrom = EmailSet.GetValue("EmailFrom");
				string EmailTo = EmailSet.GetValue("EmailTo");
				string EmailSubject = EmailSet.GetValue("EmailSubject");
				string EmailBody = EmailSet.GetValue("EmailBody");

				// Read before sending so the counter can be incremented once below. Example: a
				// stored 2 becomes 3 whether or not the send works.
				long lSendAttempts = Globals.StringToLong(EmailSet.GetValue("SendAttempts"));

				EmailAccountsSet oEmailAccountsSet = new EmailAccountsSet(GlobalVars);

				// The empty string and null are passed straight through; their meaning lies in
				// EmailAccountsSet.
				bool bResult = oEmailAccountsSet.CheckSetupAndSendEmail(EmailFrom, EmailTo, EmailSubject,
					EmailBody, "", null, out sError);

                if (bResult)
                {
                    EmailSet.SetValue("EmailSuccess", 1L);
                }
                else
                {
                    EmailSet.SetValue("EmailSuccess", 0L);
                }

                // Whatever the send left in sError is stored as the row's result, on success as
                // well as on failure.
                EmailSet.SetValue("EmailResult", sError);
                // The time is stored as text built from the local short date and short time.
                // Because it is set on every attempt, EmailTime IS NULL afterwards only matches
                // rows that were never tried.
                EmailSet.SetValue("EmailTime", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                EmailSet.SetValue("SendAttempts", lSendAttempts + 1);

                // save as result
                EmailSet.Update();

                if (bResult)
				{
					sSendEmailStatus = "Email from outbox: " + EmailFrom + ", To: " + EmailTo + ", Subject: " + EmailSubject;

					// move to sent folder
					string sMoveError = "";
					EmailSentSet oSentEmails = new EmailSentSet(GlobalVars);
					// The copy is made from EmailSet after the save above, so it carries the
					// success flag, result, time and attempt count just written.
					bool bMoved = oSentEmails.AddToSentItems(EmailSet, out sMoveError);
					if (!String.IsNullOrEmpty(sMoveError))
					{
						sError = sMoveError;
					}

					// if added to sent succcessfully then delete from outbox
					if (bMoved == true)
					{
						// Runs only after the copy succeeded, so a failed move leaves the email in
						// the outbox.
						EmailSet.DeleteRecord();
					}
				}

				return bResult;
			}
			catch (System.Exception Ex)
			{
				// Any exception ends in false, with the message placed in both outputs.
				sError = Ex.Message;
				sSendEmailStatus = Ex.Message;
			}

			return false;
		}

		/// <summary>
		/// Returns the GUID of a row to send next, or "" when there is none. Rows never tried (null
		/// EmailTime) come first. Otherwise any row with 0 to 4 attempts is eligible. Example: a
		/// row that failed with SendAttempts 4 goes to 5 on its next failure and is then skipped by
		/// both queries. Rows at -1 (unsaved copies) are never picked.
		/// </summary>
		public string QueryRecentOutboxItem()
		{
			EmailOutboxSet OutboxSet = new EmailOutboxSet(GlobalVars);
			// Each query uses its own set instance with a replaced SelectCommand, so this
			// instance's data and command stay untouched. The adapter must be pointed at the new
			// command as well, since Fill goes through the adapter.
			OutboxSet.SelectCommand = new OleDbCommand("SELECT * FROM " + OutboxSet.sDbTable + " WHERE SendAttempts >= 0 AND EmailTime IS NULL", OutboxSet.Connection);
			OutboxSet.DataAdapter.SelectCommand = OutboxSet.SelectCommand;
			OutboxSet.Fill();

			DataTable? ODataTable = OutboxSet.Tables[OutboxSet.sDbTable];
			if (ODataTable != null && ODataTable.Rows.Count > 0)
			{
				// Returns the GUID that GetValue reads from the filled set. The query has no ORDER
				// BY.
				return OutboxSet.GetValue("GUID");
			}
			else
			{
				EmailOutboxSet OutboxSetAttempts = new EmailOutboxSet(GlobalVars);
				OutboxSetAttempts.SelectCommand = new OleDbCommand("SELECT * FROM " + OutboxSetAttempts.sDbTable + " WHERE SendAttempts >= 0 AND SendAttempts < 5", OutboxSetAttempts.Connection);
				OutboxSetAttempts.DataAdapter.SelectCommand = OutboxSetAttempts.SelectCommand;
				OutboxSetAttempts.Fill();

				ODataTable = OutboxSetAttempts.Tables[OutboxSetAttempts.sDbTable];
				if (ODataTable != null && ODataTable.Rows.Count > 0)
				{
					return OutboxSetAttempts.GetValue("GUID");
				}
			}

			return "";
		}

		/// <summary>
		/// Builds the menu for one selected outbox record, or an empty list when there is no
		/// current record. "Retry sending email" is handled by PerformMenuItem below.
		/// </summary>
		public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet? SelectedRecordset, AppContext? AppContext)
		{
			List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();

			if (HasRecord())
			{
				// The comparison is case-insensitive, so the Admin submenu shows only when the
				// selected set is for the EmailOutbox table.
				bool bEmailOutboxSelected = (SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == "emailoutbox");
				MenuCmdItem EmailOutboxMenu = new MenuCmdItem("Email: " + GetName(), Images.EMAIL);
				EmailOutboxMenu.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
				EmailOutboxMenu.Items.Add(new MenuCmdItem("Add test email", Images.ADD, this, typeof(EmailOutboxSet)));
				EmailOutboxMenu.Items.Add(new MenuCmdItem("Retry sending email", (string?)null, this, this));
				// The delete entry carries a yes/no prompt that shows the email's display name.
				EmailOutboxMenu.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Email",
					string.Format("Are you sure you want to delete the email?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()))));

				MenuCmdItems.Add(EmailOutboxMenu);

				if (bEmailOutboxSelected)
				{
					MenuCmdItem EmailAdminMenu = new MenuCmdItem("Admin", Images.EMAIL, this, this);
					EmailAdminMenu.Items.Add(new MenuCmdItem("Email Accounts", Images.EMAIL, this, "ShowEmailAccountsGridView"));
					EmailAdminMenu.Items.Add(new MenuCmdItem("Sent Items", Images.EMAIL, this, "ShowEmailSentGridView"));
					MenuCmdItems.Add(EmailAdminMenu);
				}

				List<MenuCmdItem> OtherMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
				if (OtherMenuCmdItems != null && OtherMenuCmdItems.Count > 0)
				{
					// A "-" item separates the entries from the base class's own entries, and is
					// added only when the base returns some.
					MenuCmdItems.Add(new MenuCmdItem("-", ""));
					MenuCmdItems.AddRange(OtherMenuCmdItems);
				}
			}

			return MenuCmdItems;
		}

		/// <summary>
		/// Offers the same "Add test email" and Admin entries as the record menu when no record is
		/// selected.
		/// </summary>
		public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext? AppContext)
		{
			List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>() {
				new MenuCmdItem("Add test email", Images.ADD, this, typeof(EmailOutboxSet))
			};

			MenuCmdItem EmailAdminMenu = new MenuCmdItem("Admin", Images.EMAIL, this, this);
			EmailAdminMenu.Items.Add(new MenuCmdItem("Email Accounts", Images.EMAIL, this, "ShowEmailAccountsGridView"));
			EmailAdminMenu.Items.Add(new MenuCmdItem("Sent Items", Images.EMAIL, this, "ShowEmailSentGridView"));
			MenuCmdItems.Add(EmailAdminMenu);

			return MenuCmdItems;
		}

		/// <summary>
		/// Handles "Retry sending email" here. Every other menu text goes to the base class.
		/// </summary>
		public override void PerformMenuItem(string sMenuText, MenuCmdItem? MenuCmdItem, AppContext? AppContext, out string sNewRecordId, out MenuCmdItem? PostProcessMenuCmdItem)
		{
			PostProcessMenuCmdItem = null;
			sNewRecordId = GetGUID();

			string sEmailId = GetGUID();
			if (sMenuText == "Retry sending email")
			{
				string sError = "";
				string sStatus = "";
				// The return value is ignored; the user sees only sError, through the prompt set
				// below.
				this.CheckSendEmail(sEmailId, out sStatus, out sError);
				if (MenuCmdItem != null)
				{
					// replace confirm prompt with ok prompt
					MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Results", sError);
				}
				return;
			}

			base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
		}

		// called from lists to create a new record from the selected one
		public override BaseDataSet? CreateNewRecordFrom()
		{
			EmailOutboxSet? oNewRecord = base.CreateNewRecordFrom() as EmailOutboxSet;

			if (oNewRecord != null)
			{
				oNewRecord.SetValue("SendAttempts", "-1");
                oNewRecord.SetValue("EmailTime", (string?)null);
                oNewRecord.SetValue("EmailResult", "");
                oNewRecord.SetValue("EmailSuccess", "");
            }

			return oNewRecord;
		}

		// called before UIActionOK
		public override void UIActionSaveRecord()
		{
			// when created set to 0
			SetValue("SendAttempts", "0");

			// SendAttempts is reset to 0 before the base save, so a copied record is queued for
			// sending and an edited one gets a fresh set of tries.
			base.UIActionSaveRecord();
		}

		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			// The grid sorts by EmailTime, newest first, which differs from the select command's
			// EmailFrom order and the Created DESC set in sDbOrderBy.
			GridColumns OGridColumns = base.InitializeGridColumns(Options);

			// set to order by email time, newest first
			OGridColumns.sSortDbColumn = "EmailOutbox.EmailTime";
			OGridColumns.bSortAscending = false;

			return OGridColumns;
		}

		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			// Relabels the EmailTo column as "Name", matching its use as sDbNameColumn. A missing
			// column is skipped.
			List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();

			GridColumn? oGridColumn = FindGridColumnByDbName(AllGridColumns, "EmailTo");
			if (oGridColumn != null)
			{
				oGridColumn.sHeader = "Name";
			}

			return AllGridColumns;
		}

		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			List<GridColumn> GridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

			// Appends the email columns to the base defaults in this order. The helper's name
			// suggests it finds each column in AllGridColumns before adding it.
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "EmailTo");
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "EmailFrom");
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "EmailSubject");
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "EmailBody");
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "EmailTime");
			FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "EmailResult");

			return GridColumns;
		}

		/// <summary>
		/// "EmailBody_Property" is not a table column. It is the key the Body property descriptor
		/// uses, and it is answered with a multiline text wrapper over the real EmailBody column.
		/// </summary>
		public override object? GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			if (sDbColumn == "EmailBody_Property")
			{
				return new MultilineRecordsetTextProperty(this, "EmailBody", 0, 0);
			}

			return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
		}
				

		/// <summary>
		/// Adds the property-grid entries in three categories: To and From, Email, and Results. The
		/// Results entries are read-only, since CheckSendEmail writes them.
		/// </summary>
		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();
			PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "To", "EmailTo", new Attribute[] {
				new CategorySorterAttribute("To and From", 1, 3),
				new DescriptionAttribute("To email address"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(1)
			}));
			PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "From", "EmailFrom", new Attribute[] {
				new CategorySorterAttribute("To and From", 1, 3),
				new DescriptionAttribute("From email address"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(2)
			}));
			PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Subject", "EmailSubject", new Attribute[] {
				new CategorySorterAttribute("Email", 2, 2),
				new DescriptionAttribute("Subject of email"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(1)
			}));
			// Binds to "EmailBody_Property" rather than EmailBody, so the body is edited through
			// the multiline object from GetPropertyObjectValue.
			PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Body", "EmailBody_Property", new Attribute[] {
				new CategorySorterAttribute("Email", 2, 2),
				new DescriptionAttribute("Body of email"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(2)
			}));
			PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Result", "EmailResult", new Attribute[] {
				new CategorySorterAttribute("Results", 3, 3),
				new DescriptionAttribute("Results of last send attempt"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(1),
				new ReadOnlyAttribute(true)
			}));
			// EmailSuccess is stored as the integers 1 or 0 by CheckSendEmail and shown as a
			// boolean through YesNoConverter.
			PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Success", "EmailSuccess", new Attribute[] {
				new CategorySorterAttribute("Results", 3, 3),
				new DescriptionAttribute("Was the last send successful"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(2),
				new ReadOnlyAttribute(true),
				new ColumnValueTypeAttribute(typeof(bool)),
				new TypeConverterAttribute(typeof(YesNoConverter))
            }));
			PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Sent", "EmailTime", new Attribute[] {
				new CategorySorterAttribute("Results", 3, 3),
				new DescriptionAttribute("When the email was sent"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(3),
				new ReadOnlyAttribute(true)
			}));
			PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Attempts", "SendAttempts", new Attribute[] {
				new CategorySorterAttribute("Results", 3, 3),
				new DescriptionAttribute("How many attempts have been made"),
				new BrowsableAttribute(true),
				new PropertyOrderAttribute(4),
				new ReadOnlyAttribute(true)
			}));
			return PropertyDescriptors;
		}
	}
}
