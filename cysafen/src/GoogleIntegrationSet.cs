/*
 * Keeps Google Sheets integration settings in a GoogleIntegration row reached through an OLE DB
 * data adapter. The constructor wires positional select, insert, update and delete commands.
 * GetOrCreate loads the rows and adds one when the table is empty, so the Save and Load pairs have
 * a row to write and read. Service account emails, private keys and client secrets go through
 * Globals.Encrypt on save and Globals.Decrypt on load, while IDs and the redirect URI stay plain.
 * Each Save writes to the database at once through Update.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace cysafen
{
	public class GoogleIntegrationSet : BaseDataSet
	{
		/// <summary>
		/// Every Save encrypts and every Load decrypts with this one key, so each Load reads back
		/// what its matching Save wrote.
		/// </summary>
		internal const string GoogleEncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

		public GoogleIntegrationSet(GlobalVars gv) : base(gv)
		{
			sDbTable = "GoogleIntegration";
			sDbNameColumn = "GUID";
			sImageName = Images.EXPORT;
			sDisplayName = "Google Integration";
			sDisplayDesc = "Configuration values for Google Sheets integration";
			nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_OBJECTS;

			SelectCommand = new OleDbCommand("SELECT * FROM GoogleIntegration", Connection);
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			// OLE DB binds ? placeholders by position, so the parameters below must be added in
			// the same order as the SET list, with GUID last for the WHERE clause; Created is left
			// out, so updates do not touch it.
			UpdateCommand = new OleDbCommand("UPDATE GoogleIntegration SET Modified = ?, AuthType = ?, " +
				"SaClientEmail = ?, SaPrivateKey = ?, SaProjectId = ?, " +
				"OAuthClientId = ?, OAuthClientSecret = ?, " +
				"OAuthDeskClientId = ?, OAuthDeskClientSecret = ?, OAuthRedirectUri = ? " +
				"WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("AuthType", OleDbType.Integer, 4, "AuthType"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SaClientEmail", OleDbType.VarWChar, 255, "SaClientEmail"));
			// Key and secret columns get a far larger size than the 255-character fields.
			UpdateCommand.Parameters.Add(new OleDbParameter("SaPrivateKey", OleDbType.VarWChar, 1073741823, "SaPrivateKey"));
			UpdateCommand.Parameters.Add(new OleDbParameter("SaProjectId", OleDbType.VarWChar, 255, "SaProjectId"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OAuthClientId", OleDbType.VarWChar, 255, "OAuthClientId"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OAuthClientSecret", OleDbType.VarWChar, 1073741823, "OAuthClientSecret"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OAuthDeskClientId", OleDbType.VarWChar, 255, "OAuthDeskClientId"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OAuthDeskClientSecret", OleDbType.VarWChar, 1073741823, "OAuthDeskClientSecret"));
			UpdateCommand.Parameters.Add(new OleDbParameter("OAuthRedirectUri", OleDbType.VarWChar, 500, "OAuthRedirectUri"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// The twelve placeholders match the twelve parameters added next, in column order;
			// unlike the update, Created is written here.
			InsertCommand = new OleDbCommand("INSERT INTO GoogleIntegration ([GUID], [Created], [Modified], AuthType, " +
				"SaClientEmail, SaPrivateKey, SaProjectId, " +
				"OAuthClientId, OAuthClientSecret, OAuthDeskClientId, OAuthDeskClientSecret, OAuthRedirectUri) " +
				"VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("AuthType", OleDbType.Integer, 4, "AuthType"));
			InsertCommand.Parameters.Add(new OleDbParameter("SaClientEmail", OleDbType.VarWChar, 255, "SaClientEmail"));
			InsertCommand.Parameters.Add(new OleDbParameter("SaPrivateKey", OleDbType.VarWChar, 1073741823, "SaPrivateKey"));
			InsertCommand.Parameters.Add(new OleDbParameter("SaProjectId", OleDbType.VarWChar, 255, "SaProjectId"));
			InsertCommand.Parameters.Add(new OleDbParameter("OAuthClientId", OleDbType.VarWChar, 255, "OAuthClientId"));
			InsertCommand.Parameters.Add(new OleDbParameter("OAuthClientSecret", OleDbType.VarWChar, 1073741823, "OAuthClientSecret"));
			InsertCommand.Parameters.Add(new OleDbParameter("OAuthDeskClientId", OleDbType.VarWChar, 255, "OAuthDeskClientId"));
			InsertCommand.Parameters.Add(new OleDbParameter("OAuthDeskClientSecret", OleDbType.VarWChar, 1073741823, "OAuthDeskClientSecret"));
			InsertCommand.Parameters.Add(new OleDbParameter("OAuthRedirectUri", OleDbType.VarWChar, 500, "OAuthRedirectUri"));

			// Deletes by GUID alone, the same key the update's WHERE clause uses.
			DeleteCommand = new OleDbCommand("DELETE FROM GoogleIntegration WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
			DataAdapter.SelectCommand = SelectCommand;
		}

		protected override BaseDataSet CreateInstance()
		{
			// The new instance gets this set's GlobalVars and the same commands from the
			// constructor.
			return new GoogleIntegrationSet(this.GlobalVars);
		}

		// Gets the single settings record, creating it if it doesn't exist
		public static GoogleIntegrationSet GetOrCreate(GlobalVars gv)
		{
			// QueryAll loads every row, and when there is none CreateRecord adds one, so callers
			// get a set holding a record.
			GoogleIntegrationSet dsSet = new GoogleIntegrationSet(gv);
			dsSet.QueryAll();
			if (!dsSet.HasRecord())
				dsSet.CreateRecord();
			return dsSet;
		}

		public int GetAuthType()
		{
			return GetValueAsInt("AuthType");
		}

		public bool HasServiceAccount()
		{
			// AuthType 1 or 3 returns true here, and 2 or 3 in HasOAuth2; for example, 3 makes
			// both true, while 0 makes both false.
			return GetAuthType() == 1 || GetAuthType() == 3;
		}

		public bool HasOAuth2()
		{
			return GetAuthType() == 2 || GetAuthType() == 3;
		}

		public void SaveServiceAccount(string sClientEmail, string sPrivateKey, string sProjectId)
		{
			// Email and private key are encrypted, and the project ID is stored as given; Update
			// writes the change immediately.
			SetValue("SaClientEmail", Globals.Encrypt(sClientEmail, GoogleEncryptionKey));
			SetValue("SaPrivateKey", Globals.Encrypt(sPrivateKey, GoogleEncryptionKey));
			SetValue("SaProjectId", sProjectId);
			Update();
		}

		public bool LoadServiceAccount(out string sClientEmail, out string sPrivateKey, out string sProjectId)
		{
			sClientEmail = Globals.Decrypt(GetValue("SaClientEmail"), GoogleEncryptionKey);
			sPrivateKey = Globals.Decrypt(GetValue("SaPrivateKey"), GoogleEncryptionKey);
			sProjectId = GetValue("SaProjectId");
			// True only when both decrypted values are non-empty; an empty project ID does not
			// make it false.
			return !string.IsNullOrEmpty(sClientEmail) && !string.IsNullOrEmpty(sPrivateKey);
		}

		public void SaveWebOAuthApp(string sClientId, string sClientSecret, string sRedirectUri)
		{
			SetValue("OAuthClientId", sClientId);
			// Only the secret is encrypted; the client ID and redirect URI are stored as given.
			SetValue("OAuthClientSecret", Globals.Encrypt(sClientSecret, GoogleEncryptionKey));
			SetValue("OAuthRedirectUri", sRedirectUri);
			Update();
		}

		public bool LoadWebOAuthApp(out string sClientId, out string sClientSecret, out string sRedirectUri)
		{
			sClientId = GetValue("OAuthClientId");
			sClientSecret = Globals.Decrypt(GetValue("OAuthClientSecret"), GoogleEncryptionKey);
			sRedirectUri = GetValue("OAuthRedirectUri");
			// The redirect URI is returned but not checked, so a missing URI still yields true.
			return !string.IsNullOrEmpty(sClientId) && !string.IsNullOrEmpty(sClientSecret);
		}

		public void SaveDesktopOAuthApp(string sClientId, string sClientSecret)
		{
			// Uses columns separate from the web app's, so both client registrations can be stored
			// side by side.
			SetValue("OAuthDeskClientId", sClientId);
			SetValue("OAuthDeskClientSecret", Globals.Encrypt(sClientSecret, GoogleEncryptionKey));
			Update();
		}

		public bool LoadDesktopOAuthApp(out string sClientId, out string sClientSecret)
		{
			sClientId = GetValue("OAuthDeskClientId");
			sClientSecret = Globals.Decrypt(GetValue("OAuthDeskClientSecret"), GoogleEncryptionKey);
			// True only when both the ID and the decrypted secret are non-empty.
			return !string.IsNullOrEmpty(sClientId) && !string.IsNullOrEmpty(sClientSecret);
		}

		#region BaseDataSet overrides for UI Actions integration

		public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			string sWhere = "";

			// A "Remove filter" value of "Unfiltered", compared case-insensitively, returns an
			// empty clause and skips the date range and record limit below.
			if (!String.IsNullOrEmpty(DisplayOptions.GetFilterValue("Remove filter")) &&
				String.Compare(DisplayOptions.GetFilterValue("Remove filter"), "Unfiltered", true) == 0)
				return "";

			// Appends the Created date range to sWhere by reference, then applies the auto-filter
			// record limit to the options.
			DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "GoogleIntegration.Created", ref sWhere);
			DisplayOptions.AddLimitRecordsToAutoFilter();
			return sWhere;
		}

		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			GridColumns gcs = base.InitializeGridColumns(Options);

			// Sets the name column back to GUID after base initialization, matching the
			// constructor.
			sDbNameColumn = "GUID";

			return gcs;
		}

		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			// Columns come from the set's property descriptors rather than a hand-written list.
			return CreateGridColumnsFromPropertyDescriptors();
		}

		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			return base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
		}

		public override string GetDbColumnFromProperty(string sProperty)
		{
			return base.GetDbColumnFromProperty(sProperty);
		}

		#endregion
	}
}
