/*
 * Stores webhook subscriptions in a separate table that holds only GUID, Created, Modified,
 * UserID, EventType and TargetUrl, with no secret, active flag or trace level. As in
 * WebhookSubscriptionSet, the constructor registers positional OleDb commands with the inherited
 * DataAdapter for bulk loads and saves. The two query methods temporarily replace the shared
 * SelectCommand text, call Fill, and restore the newest-first default before reporting whether a
 * row was found. Subscribe and DeleteByGuid instead build one SQL statement each and run it
 * through ExecuteSql, judging success by an empty result.
 */
using System;
using System.Data.OleDb;

namespace cysafen
{
	public class ZapierWebhookSubscriptionSet : BaseDataSet
	{
		public const string COL_CREATED = "Created";
		public const string COL_MODIFIED = "Modified";
		public const string COL_USERID = "UserID";
		public const string COL_EVENTTYPE = "EventType";
		public const string COL_TARGETURL = "TargetUrl";

		/// <summary>
		/// Only created and updated forms exist here, 22 constants for eleven entities; this class
		/// defines no deleted events.
		/// </summary>
		public const string EVENT_PROJECT_CREATED = "project.created";
		public const string EVENT_PROJECT_UPDATED = "project.updated";
		public const string EVENT_TASK_CREATED = "task.created";
		public const string EVENT_TASK_UPDATED = "task.updated";
		public const string EVENT_USER_CREATED = "user.created";
		public const string EVENT_USER_UPDATED = "user.updated";
		public const string EVENT_TIMELOG_CREATED = "timelog.created";
		public const string EVENT_TIMELOG_UPDATED = "timelog.updated";
		public const string EVENT_EXPENSE_CREATED = "expense.created";
		public const string EVENT_EXPENSE_UPDATED = "expense.updated";
		public const string EVENT_CLIENT_CREATED = "client.created";
		public const string EVENT_CLIENT_UPDATED = "client.updated";
		public const string EVENT_SUBPROJECT_CREATED = "subproject.created";
		public const string EVENT_SUBPROJECT_UPDATED = "subproject.updated";
		public const string EVENT_INVENTORY_CREATED = "inventory.created";
		public const string EVENT_INVENTORY_UPDATED = "inventory.updated";
		public const string EVENT_CATEGORY_CREATED = "category.created";
		public const string EVENT_CATEGORY_UPDATED = "category.updated";
		public const string EVENT_INVOICE_CREATED = "invoice.created";
		public const string EVENT_INVOICE_UPDATED = "invoice.updated";
		public const string EVENT_BILLINGRATE_CREATED = "billingrate.created";
		public const string EVENT_BILLINGRATE_UPDATED = "billingrate.updated";

		public ZapierWebhookSubscriptionSet(GlobalVars gv)
			: base(gv)
		{
			sDbTable = "ZapierWebhookSubscriptions";
			sDbNameColumn = "GUID";
			sDisplayName = "Zapier Webhook Subscription";

			// Default load of the whole table, newest Created first, with a 30-second timeout;
			// both query methods restore this text after Fill.
			SelectCommand = new OleDbCommand("SELECT * FROM ZapierWebhookSubscriptions ORDER BY [Created] DESC", Connection);
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			// Parameters are positional: five data columns in placeholder order, then GUID for the
			// WHERE clause. EventType is limited to 50 characters and TargetUrl to 500, both
			// smaller than in WebhookSubscriptionSet.
			UpdateCommand = new OleDbCommand("UPDATE ZapierWebhookSubscriptions SET Created = ?, Modified = ?, UserID = ?, EventType = ?, TargetUrl = ? WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_EVENTTYPE, OleDbType.VarWChar, 50, COL_EVENTTYPE));
			UpdateCommand.Parameters.Add(new OleDbParameter(COL_TARGETURL, OleDbType.VarWChar, 500, COL_TARGETURL));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// GUID is added first to match its first place in the INSERT column list.
			InsertCommand = new OleDbCommand("INSERT INTO ZapierWebhookSubscriptions ([GUID],[Created],[Modified],[UserID],[EventType],[TargetUrl]) VALUES (?,?,?,?,?,?)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_EVENTTYPE, OleDbType.VarWChar, 50, COL_EVENTTYPE));
			InsertCommand.Parameters.Add(new OleDbParameter(COL_TARGETURL, OleDbType.VarWChar, 500, COL_TARGETURL));

			DeleteCommand = new OleDbCommand("DELETE FROM ZapierWebhookSubscriptions WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// With these commands set, a DataAdapter update saves added, changed and deleted rows
			// through the parameters above.
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		protected override BaseDataSet CreateInstance()
		{
			return new ZapierWebhookSubscriptionSet(this.GlobalVars);
		}

		public string GetTargetUrl()
		{
			return GetValue(COL_TARGETURL);
		}

		public string GetEventType()
		{
			return GetValue(COL_EVENTTYPE);
		}

		public string GetUserID()
		{
			return GetValue(COL_USERID);
		}

		public bool QueryByEventType(string sEventType)
		{
			try
			{
				// With no Active column here, every subscription to the event type is returned;
				// single quotes are doubled so the value stays one literal.
				string sql = "SELECT * FROM ZapierWebhookSubscriptions WHERE [EventType] = '" + sEventType.Replace("'", "''") + "'";
				SelectCommand.CommandText = sql;
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				// Restoring the default text before HasRecord keeps later plain Fill calls loading
				// the full table.
				SelectCommand.CommandText = "SELECT * FROM ZapierWebhookSubscriptions ORDER BY [Created] DESC";
				DataAdapter.SelectCommand = SelectCommand;
				return HasRecord();
			}
			catch (Exception ex)
			{
				// Failures, including a null argument reaching Replace, leave the message in
				// sReportError and return false.
				sReportError = ex.Message;
				return false;
			}
		}

		public bool QueryByUserID(string sUserID)
		{
			try
			{
				// Returns one user's rows sorted by EventType.
				string sql = "SELECT * FROM ZapierWebhookSubscriptions WHERE [UserID] = '" + sUserID.Replace("'", "''") + "' ORDER BY [EventType]";
				SelectCommand.CommandText = sql;
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				SelectCommand.CommandText = "SELECT * FROM ZapierWebhookSubscriptions ORDER BY [Created] DESC";
				DataAdapter.SelectCommand = SelectCommand;
				return HasRecord();
			}
			catch (Exception ex)
			{
				sReportError = ex.Message;
				return false;
			}
		}

		public bool Subscribe(string sUserID, string sEventType, string sTargetUrl, out string sGuid, out string sError)
		{
			sError = "";
			sGuid = "";
			try
			{
				// The GUID is set before the insert runs, so a false return can still leave an
				// unused value in sGuid.
				sGuid = Guid.NewGuid().ToString();
				string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				// Created and Modified both take the current local time as yyyy-MM-dd HH:mm:ss
				// text; a null argument throws in Replace and ends in the catch with its message
				// in sError.
				string sql = "INSERT INTO ZapierWebhookSubscriptions ([GUID],[Created],[Modified],[UserID],[EventType],[TargetUrl]) VALUES ('"
					+ sGuid + "','" + sNow + "','" + sNow + "','"
					+ sUserID.Replace("'", "''") + "','"
					+ sEventType.Replace("'", "''") + "','"
					+ sTargetUrl.Replace("'", "''") + "')";
				string err = ExecuteSql(sql);
				// A non-empty ExecuteSql result means failure and is passed out as sError.
				if (!string.IsNullOrEmpty(err))
				{
					sError = err;
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return false;
			}
		}

		public bool DeleteByGuid(string sGuid, out string sError)
		{
			sError = "";
			try
			{
				string sql = "DELETE FROM ZapierWebhookSubscriptions WHERE [GUID] = '" + sGuid.Replace("'", "''") + "'";
				// The ExecuteSql result becomes sError, and true is returned only when that text
				// is null or empty.
				sError = ExecuteSql(sql);
				return string.IsNullOrEmpty(sError);
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return false;
			}
		}
	}

}
