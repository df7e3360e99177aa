using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data.OleDb;
using System.ComponentModel;


namespace cysafen
{
	public class EmailStatusSet : BaseDataSet
	{
		//---------------------------------
		// constructor
		//---------------------------------



		public EmailStatusSet(GlobalVars gv) : base(gv)
		{
			// MS Access table name
			sDbTable = "EmailStatus";
			// The name column supplies GetName, which is used in the menu titles and the delete
			// prompt.
			sDbNameColumn = "EmailTo";
			sImageName = Images.EMAIL; // System.Drawing.Image icon;
			sDisplayName = "Sent Items"; // object display names
			sDisplayDesc = "Emails sent"; // object display names
			sDbOrderBy = "EmailStatus.Created DESC"; // order clause will be added to SQL query
			InterestedTypes = new List<Type> { typeof(EmailOutboxSet) };

			// these should not be changed in the constructor call because records will not be created
			SelectCommand = new OleDbCommand("SELECT * FROM EmailStatus ORDER BY EmailFrom", Connection);
			SelectCommand.CommandTimeout = 30;

			// OLE DB binds "?" placeholders by position, not by name, so the parameters below must
			// be added in the same order as the columns in this statement, with GUID last for the
			// WHERE.
			UpdateCommand = new OleDbCommand("UPDATE EmailStatus SET [Modified] = ?, [Description] = ?, [UserID] = ?, [FromUserID] = ?, [Notification] = ?, [EmailTime] = ?, [EmailResult] = ?, [EmailSuccess] = ? WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
			UpdateCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FromUserID", OleDbType.VarWChar, 255, "FromUserID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Notification", OleDbType.VarWChar, 255, "Notification"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailTime", OleDbType.DBTimeStamp, 8, "EmailTime"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailResult", OleDbType.VarWChar, 255, "EmailResult"));
			UpdateCommand.Parameters.Add(new OleDbParameter("EmailSuccess", OleDbType.Integer, 4, "EmailSuccess"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Parameters are bound by position, so the order of the Add calls must match the
			// column list of this INSERT.
			InsertCommand = new OleDbCommand("INSERT INTO EmailStatus ([GUID], [Created], [Modified], [Description], [UserID], [FromUserID], [Notification], [EmailTime], [EmailResult], [EmailSuccess]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
			InsertCommand.Parameters.Add(new OleDbParameter("UserID", OleDbType.VarWChar, 255, "UserID"));
			InsertCommand.Parameters.Add(new OleDbParameter("FromUserID", OleDbType.VarWChar, 255, "FromUserID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Notification", OleDbType.VarWChar, 255, "Notification"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailTime", OleDbType.DBTimeStamp, 8, "EmailTime"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailResult", OleDbType.VarWChar, 255, "EmailResult"));
			InsertCommand.Parameters.Add(new OleDbParameter("EmailSuccess", OleDbType.Integer, 4, "EmailSuccess"));

			DeleteCommand = new OleDbCommand("DELETE FROM EmailStatus WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));


			// set the command for the DBAdapter to our new ones
			DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		protected override BaseDataSet CreateInstance()
		{
			return new EmailStatusSet(this.GlobalVars);
		}






		//====================================
		// logic to set new record defaults
		//====================================
		public override void InitRowEnd(ref System.Data.DataRow NewRow)
		{
			// New records start with no send time, so GetEmailTime returns the default date for
			// them until a time is set.
			NewRow["EmailTime"] = System.DBNull.Value;
		}







		//===========================================
		// set the email status record to any state
		// emails only support one notification
		// per user, so only one Status needs to
		// be logged (per notification)
		//===========================================
		public bool CheckAndSetStatus(
			string sUserId,
			DateTime CheckTime,
			string sNotify,
			out string sDescription,
			bool bResetStatus,
			DateTime SetTime,
			out string sEmailStatusRecordId,
			out bool bHasStatus
			)
		{
			// Out values start empty or false, so they hold these defaults on every early return.
			sDescription = "";
			sEmailStatusRecordId = "";
			bHasStatus = false;

			bool bOk = false;
			bool bRecordFound = false;
			bool bStatusIsInDateRange = false;

			try
			{
				// look for an entry in the table with the same user
				string sWhere = "UserID = ?";

				// A CheckTime in or before 1970, such as a default DateTime, drops the time
				// window. Any earlier record for this user and notification is then found, and it
				// also passes the range test below.
				if (CheckTime.Year > 1970)
				{
					string sDateTime = Globals.BuildSQLQueryDateTimeString(GlobalVars, CheckTime, true);
					string sCheckDate = "(EmailTime >= " + sDateTime + ")";
					sWhere += " AND ";
					sWhere += sCheckDate;
				}

				sWhere += " AND ";
				// LIKE treats sNotify as a pattern, so any wildcard characters in it widen the
				// match beyond one notification.
				sWhere += "Notification LIKE ?";

				// prepare the command do find any entry
				SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY EmailTime DESC", Connection);
				// These two values fill the placeholders in order: UserID first, then
				// Notification. The date is written into the text as a literal, so it takes no
				// slot. A null argument is sent as an empty string.
				SelectCommand.Parameters.AddWithValue("UserID", sUserId ?? "");
				SelectCommand.Parameters.AddWithValue("Notification", sNotify ?? "");
				// The adapter keeps this filtered query after the call, so later fills on this set
				// use it instead of the query built in the constructor.
				DataAdapter.SelectCommand = SelectCommand;

				// attempt to get the information from MS Access
				Fill();

				// our table is just a string array selected for this record name                     
				var Table = Tables[sDbTable];
				// Returns false with bHasStatus still false when the fill produced no table.
				if (Table == null) return false;
               
				//-----------------------------------------
				// Record found
				//-----------------------------------------
				// there is a matching staus record
				// then compare the EmailTime stored in record with tested time
				//-----------------------------------------
				bRecordFound = Table.Rows.Count > 0;
				if (bRecordFound)
				{
					// is the stored email time in the checked window?
					bStatusIsInDateRange = GetEmailTime() >= CheckTime;
				}

				//-----------------------------------------
				// Set time and description
				//-----------------------------------------
				var dSetTimeLocal = ConvertDateWithUserTimeZone(SetTime, false);
				// A record is written only when a reset is asked for and no status lies inside the
				// window. When one already does, nothing is stored and sEmailStatusRecordId stays
				// empty.
				if (bResetStatus && !bStatusIsInDateRange)
				{
					if (bRecordFound)
					{
						// SetTime is shifted to the user's time zone and stored as short date plus
						// short time in the current culture, which drops the seconds. For example,
						// 14:37:52 is stored as 14:37.
						SetValue("EmailTime", dSetTimeLocal.ToShortDateString() + " " + dSetTimeLocal.ToShortTimeString());
						SetValue("Description", sDescription);
						SetValue("EmailResult", "Checked for notification");
						SetValue("EmailSuccess", "0");
						Update();
						sEmailStatusRecordId = GetGUID();

					}
					else
					{
						// The new row is built in its own set, so the record id returned comes
						// from that set rather than from this one.
						EmailStatusSet es = new EmailStatusSet(GlobalVars);
						es.CreateRecord();

						// With no description given, the notification name is both stored and
						// returned through the out parameter.
						if (String.IsNullOrEmpty(sDescription)) sDescription = sNotify;

						es.SetValue("EmailTime", dSetTimeLocal.ToShortDateString() + " " + dSetTimeLocal.ToShortTimeString());
						es.SetValue("Description", sDescription);
						es.SetValue("EmailResult", "Checked for notification");
						es.SetValue("EmailSuccess", "0");
						es.SetValue("UserID", sUserId);
						es.SetValue("Notification", sNotify);
						es.Update();

						sEmailStatusRecordId = es.GetGUID();
					}
				}

				// successful operation
				bOk = true;

			}
			catch (Exception ex)
			{
				// On failure the message is kept in sReportError and false is returned. bHasStatus
				// is still computed from whatever was found before the exception.
				sReportError = ex.Message;

				// error
				bOk = false;
			}

			// finished
			bHasStatus = bRecordFound && bStatusIsInDateRange;


			// true means the lookup and any write finished without an exception. Whether a status
			// already existed is reported only through bHasStatus.
			return bOk;
		}

		//===========================================
		// set the status record to any state
		//===========================================
		public bool SetStatus(
			string sRecordGuid,
			string sUserId, 
			string sFromUserID,
			string sNotification,
			string sDescription,
			string sEmailResult,
			bool bSuccess
			)
		{
			// retrieves and sets the currently loaded record
			string sWhere = "GUID LIKE ?";

			// prepare the command do find any entry
			SelectCommand = new OleDbCommand("SELECT * FROM EmailStatus WHERE " + sWhere, Connection);
			// A GUID with no matching row, including an empty one, leads to a new record being
			// created below.
			SelectCommand.Parameters.AddWithValue("GUID", sRecordGuid ?? "");
			DataAdapter.SelectCommand = SelectCommand;

			// attempt to get the information from MS Access
			Fill();

			// our table is just a string array selected for this record name                     
			var Table = Tables[sDbTable];
			if (Table == null) return false;

			// is there no record?
			if (!(Table.Rows.Count > 0))
			{
				// create a new one
				CreateRecord();
			}

			// get the current date and time in string format
			DateTime ObjDate;
			ObjDate = new DateTime();

			// get the current date and time
			ObjDate = DateTime.Now;
			// Modified takes the machine's local time in the current culture, not the user time
			// zone used for EmailTime in CheckAndSetStatus.
			var sNow = ObjDate.ToString();

			// make the strings smaller
			if (sEmailResult.Length > 254) sEmailResult = sEmailResult.Substring(0, 254);
			// Both strings are cut to 254 characters to stay within the 255 size declared for
			// their parameters.
			if (sDescription.Length > 254) sDescription = sDescription.Substring(0, 254);

			// add the record to the Email Status record
			SetValue("Modified", sNow);
			SetValue("Description", sDescription);
			SetValue("UserID", sUserId);
			SetValue("FromUserID", sFromUserID);
			SetValue("Notification", sNotification);
			SetValue("EmailResult", sEmailResult);
			// EmailSuccess is an Integer column that holds 1 for success and 0 otherwise.
			SetValue("EmailSuccess", bSuccess ? "1" : "0");
			Update();

			sRecordGuid = GetValue("GUID");

			// finished
			return true;
		}



		public DateTime GetEmailTime()
		{
			var sTime = GetValue("EmailTime");
			// Returns the default DateTime (year 1) when EmailTime is empty or not a valid date.
			return Globals.IsValidDate(sTime) ? Globals.StringToDateTime(sTime) : new DateTime();
		}




		//==============================================================================
		//  functions to support form logic
		//==============================================================================

		//-----------------------------------------------
		// BuildFilterClause
		//  build a filter clause for the form manager
		//-----------------------------------------------
		public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			// build a where clause that is inserted into a sql string template
			string sWhere = "";
			DisplayOptions.sAutoFilter = "";

			// add a date filter
			DateTime From, To;
			var sDefaultOrRange = DisplayOptions.GetFilterValue("Date range");
			DisplayOptions.GetWhereClauseDates(sDefaultOrRange, "EmailStatus.EmailTime", out From, out To);

			// Both bounds before 1970 means the user chose no range.
			bool bShouldDefaultDates = From.Year < 1970 && To.Year < 1970;
			if (bShouldDefaultDates)
			{
				if (DisplayOptions.bSupplyDefaultDatesWhenNone)
				{
					// default to the beginning to the end of record creation data
					int nLookbackDays = 30;
					var set = new BaseDataSet(GlobalVars);
					var RecordCreationDateMin = set.QueryMostRecentCreationDate("EmailStatus");
					// With no usable creation date, the plain 30-day lookback is kept.
					if (RecordCreationDateMin.Year > 1970)
					{
						// The window reaches 30 days back from the newest creation date. For
						// example, with the newest record 10 days old, (now - (10 days ago - 30
						// days)) gives 40 lookback days.
						nLookbackDays = (DateTime.Now - RecordCreationDateMin.AddDays(-nLookbackDays)).Days;
					}
					if (!String.IsNullOrEmpty(sWhere)) sWhere += " AND\r\n    ";
					sWhere += "EmailStatus.Created >= " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.LastDays(nLookbackDays), true);
					sWhere += " AND ";
					// The upper bound is the start of next week, so records dated through the
					// current week are included.
					sWhere += "EmailStatus.Created <  " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.NextWeek(DisplayOptions.WeekStart), true);
					// The start date of the default window is recorded as the auto filter text
					// shown with the grid.
					DisplayOptions.sAutoFilter += "Sent" + " > " + Globals.LastDays(nLookbackDays).ToShortDateString();
				}
			}
			else
			{
				if (!String.IsNullOrEmpty(sWhere)) sWhere += " AND\r\n    ";
				if (From.Year > 1970)
				{
					sWhere += "EmailStatus.Created >= " + Globals.BuildSQLQueryDateString(GlobalVars, From, true);
				}

				// AND is added only when both bounds are present. With one bound, the clause holds
				// just that comparison.
				if (From.Year > 1970 && To.Year > 1970)
				{
					sWhere += " AND ";
				}

				if (To.Year > 1970)
				{
					sWhere += "EmailStatus.Created <  " + Globals.BuildSQLQueryDateString(GlobalVars, To, true);
				}

			}


			// add the creation date range filter
			DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "EmailStatus.Created", ref sWhere);

			return sWhere;
		}

		//========================================
		// User has chosen an item in context menu
		//========================================
		public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
		{
			var MenusItems = new List<MenuCmdItem>();
			if (!HasRecord()) return MenusItems;

			// The table name is compared case-insensitively. The Admin submenu appears only when
			// the selection comes from the email status table.
			var bIsEmailRecordset = SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "emailstatus";

			var CmdMenuItem = new MenuCmdItem("Email: " + GetName(), Images.EMAIL);
			CmdMenuItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
			CmdMenuItem.Items.Add(new MenuCmdItem("Send email again", null, this, this));
			// Deletion asks for a yes/no confirmation that names the record before it runs.
			CmdMenuItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE,
				SelectedRecordset,
				this,
				Prompt.SimpleYesNoConfirmation("Delete Email",
					$"Are you sure you want to delete the email?\r\n    {GetName()}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?")));
			MenusItems.Add(CmdMenuItem);

			if (bIsEmailRecordset)
			{
				var AdminMenuItem = new MenuCmdItem("Admin", Images.EMAIL, this, this);
				AdminMenuItem.Items.Add(new MenuCmdItem("Email Accounts", Images.EMAIL, this, "ShowEmailAccountsGridView"));
				AdminMenuItem.Items.Add(new MenuCmdItem("Email Outbox", Images.EMAIL, this, "ShowEmailOutboxGridView"));
				MenusItems.Add(AdminMenuItem);
			}

			// is there another dataset interested in this command?
			var DerivedCommands = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
			// A separator is added only when the base adds its own items, so the menu never ends
			// on a separator.
			if (DerivedCommands != null && DerivedCommands.Count > 0)
			{
				// add a saperator
				MenusItems.Add(new MenuCmdItem("-", ""));

				// finally add the additional dataset interested items
				MenusItems.AddRange(DerivedCommands);
			}

			return MenusItems;
		}


		public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
		{
			var MenusItems = new List<MenuCmdItem>();

			var AdminMenuItem = new MenuCmdItem("Admin", Images.EMAIL, this, this);
			AdminMenuItem.Items.Add(new MenuCmdItem("Email Accounts", Images.EMAIL, this, "ShowEmailAccountsGridView"));
			AdminMenuItem.Items.Add(new MenuCmdItem("Email Outbox", Images.EMAIL, this, "ShowEmailOutboxGridView"));
			MenusItems.Add(AdminMenuItem);
			return MenusItems;
		}

		//===============================================
		// handle context menu commands here that are
		//     implemented in C#
		//===============================================
		// User has chosen an item in context menu
		public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out String sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
		{
			PostProcessMenuCmdItem = null;

			sNewRecordId = this.GetGUID();
			var sSaveCurrentRecordGuid = this.GetGUID();

			// call the base function to process the command, or pass it off to another DataSet that was interested in serving this query
			base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
		}




		//-------------------------------------
		// Initialize the display properties
		//    of each columns
		//-------------------------------------

		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			var gridColumns = base.InitializeGridColumns(Options);

			gridColumns.sSortDbColumn = "EmailStatus.EmailTo";
			gridColumns.bSortAscending = true;

			return gridColumns;
		}





		// get all the columns we can display
		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			//  initialize the base display columns info
			var AllGridColumns = CreateGridColumnsFromPropertyDescriptors();

			// change the header for the Email title
			var EmailColumn = FindGridColumnByDbName(AllGridColumns, "EmailTo");
			// EmailTo is the name column of this set, so its header reads "Name".
			if (EmailColumn != null) EmailColumn.sHeader = "Name";

			return AllGridColumns;
		}




		//-------------------------------
		// Get Default display columns
		//-------------------------------
		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			// get the generic columns
			var PossibleColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

			// add the email columns
			FindAndAddGridColumnByDbColumn(AllGridColumns, PossibleColumns, "EmailTo"); 
			FindAndAddGridColumnByDbColumn(AllGridColumns, PossibleColumns, "EmailFrom");
			FindAndAddGridColumnByDbColumn(AllGridColumns, PossibleColumns, "EmailSubject");
			FindAndAddGridColumnByDbColumn(AllGridColumns, PossibleColumns, "EmailBody");
			FindAndAddGridColumnByDbColumn(AllGridColumns, PossibleColumns, "EmailTime");
			FindAndAddGridColumnByDbColumn(AllGridColumns, PossibleColumns, "EmailResult");

			return PossibleColumns;
		}



		//===========================================================================
		//  logic to support displaying geenric columns
		//===========================================================================

		// virtual call to get the object value depending upon a Db column name
		public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			switch (sDbColumn)
			{
				case "EmailBody_Property":
					// "EmailBody_Property" is not a table column. It maps to a multiline text
					// editor over EmailBody and is used by the Body descriptor.
					return new MultilineRecordsetTextProperty(this, "EmailBody", 0, 0);

				default:
					break;
			}

			return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
		}



		//-------------------------------------------
		// logic to calculate the custom descriptors
		//-------------------------------------------
		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			var CustomPropertyDescriptors = base.GetPropertyDescriptors();

			CustomPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "To", "EmailTo", new CategorySorterAttribute("To and From", 1, 3), new DescriptionAttribute("To email address"), new BrowsableAttribute(true), new PropertyOrderAttribute(1)));
			CustomPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "From", "EmailFrom", new CategorySorterAttribute("To and From", 1, 3), new DescriptionAttribute("From email address"), new BrowsableAttribute(true), new PropertyOrderAttribute(2)));

			CustomPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Subject", "EmailSubject", new CategorySorterAttribute("Email", 2, 2), new DescriptionAttribute("Subject of email"), new BrowsableAttribute(true), new PropertyOrderAttribute(1)));
			// Body points at the virtual "EmailBody_Property" column so that the multiline editor
			// is used for it.
			CustomPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Body", "EmailBody_Property", new CategorySorterAttribute("Email", 2, 2), new DescriptionAttribute("Body of email"), new BrowsableAttribute(true), new PropertyOrderAttribute(2)));

			// Result, Success and Sent record the outcome of a send, so they are read-only in the
			// property grid.
			CustomPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Result", "EmailResult", new CategorySorterAttribute("Results", 3, 3), new DescriptionAttribute("Results of last send attempt"), new BrowsableAttribute(true), new PropertyOrderAttribute(1), new ReadOnlyAttribute(true)));
			CustomPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Success", "EmailSuccess", new CategorySorterAttribute("Results", 3, 3), new DescriptionAttribute("Was the last send successful"), new BrowsableAttribute(true), new PropertyOrderAttribute(2), new ReadOnlyAttribute(true), new TypeConverterAttribute(typeof(YesNoConverter))));
			CustomPropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Sent", "EmailTime", new CategorySorterAttribute("Results", 3, 3), new DescriptionAttribute("When the email was sent"), new BrowsableAttribute(true), new PropertyOrderAttribute(3), new ReadOnlyAttribute(true)));

			return CustomPropertyDescriptors;
		}




	}
}
