/*
 * Manages API keys that are stored only by hash. A key is made from 32 random bytes and returned
 * to the caller as plaintext once. It is persisted as a SHA-256 hex digest plus its first eight
 * characters. Keys can be listed per user, and the active flag, label and trace level are changed
 * in place with direct SQL. Non-admin callers must first pass an ownership check that loads the
 * key's row. Those lookups swap the shared SelectCommand text and then restore the default
 * newest-first query, so later Fill calls list all keys again.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;

namespace cysafen
{
	/// <summary>
	/// Each row is one key: the owner's UserID, the hash and prefix, a label, an integer active
	/// flag, the last-use time and a trace level for that key.
	/// </summary>
	public class ODataApiKeysSet : BaseDataSet
	{
		public const string COL_CREATED        = "Created";
		public const string COL_MODIFIED       = "Modified";
		public const string COL_USERID         = "UserID";
		public const string COL_APIKEYHASH     = "ApiKeyHash";
		public const string COL_APIKEYPREFIX   = "ApiKeyPrefix";
		public const string COL_LABEL          = "Label";
		public const string COL_ISACTIVE       = "IsActive";
		public const string COL_LASTUSED       = "LastUsed";
		public const string COL_TRACELEVEL     = "TraceLevel";

		/// <summary>
		/// Unlike the debug set, this update command also writes Created, so rows sent back through
		/// the adapter must still carry their original Created value.
		/// </summary>
		public ODataApiKeysSet(GlobalVars gv) : base(gv)
		{
			sDbTable      = "ODataApiKeys";
			sDbNameColumn = "GUID";
			sDisplayName  = "OData API Key";

			SelectCommand = new System.Data.OleDb.OleDbCommand(
				"SELECT * FROM " + sDbTable + " ORDER BY [Created] DESC", Connection);
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			UpdateCommand = new System.Data.OleDb.OleDbCommand(
				"UPDATE " + sDbTable + " SET Created = ?, Modified = ?, " +
				COL_USERID + " = ?, " + COL_APIKEYHASH + " = ?, " + COL_APIKEYPREFIX + " = ?, " +
				COL_LABEL + " = ?, " + COL_ISACTIVE + " = ?, " + COL_LASTUSED + " = ?, " +
				COL_TRACELEVEL + " = ? WHERE (GUID = ?)", Connection);
			// Parameters follow the SET order, with GUID last for the WHERE clause. ApiKeyHash is
			// sized 64 for the 64 hex characters of a SHA-256 digest, and ApiKeyPrefix is sized 8
			// for the stored prefix.
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_CREATED,      System.Data.OleDb.OleDbType.DBTimeStamp, 8,   COL_CREATED));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_MODIFIED,     System.Data.OleDb.OleDbType.DBTimeStamp, 8,   COL_MODIFIED));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_USERID,       System.Data.OleDb.OleDbType.VarWChar,    255, COL_USERID));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_APIKEYHASH,   System.Data.OleDb.OleDbType.VarWChar,     64, COL_APIKEYHASH));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_APIKEYPREFIX, System.Data.OleDb.OleDbType.VarWChar,      8, COL_APIKEYPREFIX));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_LABEL,        System.Data.OleDb.OleDbType.VarWChar,    255, COL_LABEL));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_ISACTIVE,     System.Data.OleDb.OleDbType.Integer,       4, COL_ISACTIVE));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_LASTUSED,     System.Data.OleDb.OleDbType.DBTimeStamp, 8,   COL_LASTUSED));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_TRACELEVEL,   System.Data.OleDb.OleDbType.Integer,       4, COL_TRACELEVEL));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID",           System.Data.OleDb.OleDbType.VarWChar,    255, "GUID"));

			InsertCommand = new System.Data.OleDb.OleDbCommand(
				"INSERT INTO " + sDbTable + " ([GUID],[Created],[Modified],[UserID],[ApiKeyHash],[ApiKeyPrefix],[Label],[IsActive],[LastUsed],[TraceLevel]) " +
				"VALUES (?,?,?,?,?,?,?,?,?,?)", Connection);
			// The ten parameters follow the INSERT column order, GUID first.
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID",           System.Data.OleDb.OleDbType.VarWChar,    255, "GUID"));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_CREATED,      System.Data.OleDb.OleDbType.DBTimeStamp, 8,   COL_CREATED));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_MODIFIED,     System.Data.OleDb.OleDbType.DBTimeStamp, 8,   COL_MODIFIED));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_USERID,       System.Data.OleDb.OleDbType.VarWChar,    255, COL_USERID));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_APIKEYHASH,   System.Data.OleDb.OleDbType.VarWChar,     64, COL_APIKEYHASH));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_APIKEYPREFIX, System.Data.OleDb.OleDbType.VarWChar,      8, COL_APIKEYPREFIX));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_LABEL,        System.Data.OleDb.OleDbType.VarWChar,    255, COL_LABEL));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_ISACTIVE,     System.Data.OleDb.OleDbType.Integer,       4, COL_ISACTIVE));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_LASTUSED,     System.Data.OleDb.OleDbType.DBTimeStamp, 8,   COL_LASTUSED));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(COL_TRACELEVEL,   System.Data.OleDb.OleDbType.Integer,       4, COL_TRACELEVEL));

			DeleteCommand = new System.Data.OleDb.OleDbCommand(
				"DELETE FROM " + sDbTable + " WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		protected override BaseDataSet CreateInstance()
		{
			return new ODataApiKeysSet(GlobalVars);
		}

		/// <summary>
		/// Defaults for a newly initialised row: active, trace level 0 and no last-use time.
		/// GenerateNewKey inserts through literal SQL and writes the same values itself.
		/// </summary>
		public override void InitRowEnd(ref System.Data.DataRow NewRow)
		{
			NewRow[COL_ISACTIVE]    = 1;
			NewRow[COL_TRACELEVEL]  = 0;
			NewRow[COL_LASTUSED]    = DBNull.Value;
		}

		public string GetLabel()         { return GetValue(COL_LABEL); }
		public string GetUserID()        { return GetValue(COL_USERID); }
		public string GetApiKeyPrefix()  { return GetValue(COL_APIKEYPREFIX); }
		/// <summary>
		/// The flag is an integer column. New keys hold 1 and revoked keys hold 0.
		/// </summary>
		public override bool IsActive()  { return GetValueAsBool(COL_ISACTIVE); }
		public int  GetTraceLevel()      { return GetValueAsInt(COL_TRACELEVEL); }
		/// <summary>
		/// The value comes back as text, and a key that was never used holds NULL in this column.
		/// </summary>
		public string GetLastUsed()      { return GetValue(COL_LASTUSED); }

		/// <summary>
		/// Load all keys for a specific user.
		/// </summary>
		public bool QueryByUserID(string sUserID)
		{
			try
			{
				// The user filter replaces the shared select text only for this Fill. A null
				// sUserID throws here and is reported through sReportError with a false result.
				SelectCommand.CommandText = "SELECT * FROM " + sDbTable + " WHERE [UserID] = '" + sUserID.Replace("'", "''") + "' ORDER BY [Created] DESC";
				DataAdapter.SelectCommand = SelectCommand;
				Fill();
				// Restore plain query after loading
				SelectCommand.CommandText = "SELECT * FROM " + sDbTable + " ORDER BY [Created] DESC";
				DataAdapter.SelectCommand = SelectCommand;
				// False means no keys were loaded for this user.
				return HasRecord();
			}
			catch (Exception ex)
			{
				sReportError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Generate a new API key for a user.
		/// Returns the PLAINTEXT key (shown once to the caller) and stores only the hash.
		/// </summary>
		public bool GenerateNewKey(string sUserID, string sLabel, int nTraceLevel, out string sPlaintextKey, out string sError)
		{
			sError         = "";
			sPlaintextKey  = "";

			try
			{
				// Generate 32-byte cryptographically random key
				byte[] aBytes = new byte[32];
				// Fills all 32 bytes with cryptographically strong random values and disposes the
				// generator right after.
				using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
				{
					rng.GetBytes(aBytes);
				}

				// 32 bytes encode to 44 Base64 characters ending in one '=', because 32 is 2 more
				// than a multiple of 3. Swapping + and / for - and _ and trimming the padding
				// leaves a 43-character key with no characters that need escaping in URLs.
				string sBase64 = Convert.ToBase64String(aBytes);
				sPlaintextKey  = sBase64.Replace('+', '-').Replace('/', '_').TrimEnd('=');
				// The prefix is the first eight characters of the final key, so keys can be told
				// apart in listings without exposing them. Math.Min matters only for a key shorter
				// than eight characters.
				string sPrefix = sPlaintextKey.Substring(0, Math.Min(8, sPlaintextKey.Length));
				// The hash covers the URL-safe text, not the raw bytes. A presented key therefore
				// matches only when that exact string goes through HashKey.
				string sHash   = HashKey(sPlaintextKey);
				string sNewGuid = Guid.NewGuid().ToString();
				string sNow     = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

				// IsActive 1 and LastUsed NULL are written directly here. The GUID and hash need
				// no quote doubling because they hold only hex digits and dashes. The trace level
				// is stored as given.
				string sInsert = "INSERT INTO " + sDbTable + " ([GUID],[Created],[Modified],[UserID],[ApiKeyHash],[ApiKeyPrefix],[Label],[IsActive],[LastUsed],[TraceLevel]) " +
					"VALUES ('" + sNewGuid + "','" + sNow + "','" + sNow + "','" + sUserID.Replace("'","''") + "','" + sHash + "','" + sPrefix.Replace("'","''") + "','" + sLabel.Replace("'","''") + "',1,NULL," + nTraceLevel.ToString() + ")";

				// A non-empty result from ExecuteSql is taken as the error text.
				string sResult = ExecuteSql(sInsert);
				if (!string.IsNullOrEmpty(sResult))
				{
					// sPlaintextKey already holds the generated key at this point, so callers must
					// use the return value, not an empty key, to detect failure.
					sError = sResult;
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

		/// <summary>
		/// Revoke (soft-delete) a key by GUID. IsActive is set to 0.
		/// </summary>
		public bool RevokeByGuid(string sGuid, string sCallerUserID, bool bIsAdmin, out string sError)
		{
			sError = "";
			try
			{
				// Security: non-admin may only revoke their own keys
				if (!bIsAdmin)
				{
					// Non-admin callers trigger a lookup of the target row so its owner can be
					// compared. The default select text is restored right after Fill, before
					// either early return.
					SelectCommand.CommandText = "SELECT * FROM " + sDbTable + " WHERE [GUID] = '" + sGuid.Replace("'","''") + "'";
					DataAdapter.SelectCommand = SelectCommand;
					Fill();
					SelectCommand.CommandText = "SELECT * FROM " + sDbTable + " ORDER BY [Created] DESC";
					DataAdapter.SelectCommand = SelectCommand;
					if (!HasRecord())
					{
						sError = "API key not found";
						return false;
					}
					// The owner comparison ignores case, so a caller ID that differs only in
					// letter case still passes.
					if (!string.Equals(GetValue(COL_USERID), sCallerUserID, StringComparison.OrdinalIgnoreCase))
					{
						sError = "Access denied";
						return false;
					}
				}

				// Revocation only clears IsActive and stamps Modified. The row and its hash stay
				// in the table, so the key is still listed but reads as inactive.
				string sNow = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
				// Admins reach this point without any lookup, so a GUID that matches no row is not
				// reported as not found.
				string sUpdate = "UPDATE " + sDbTable + " SET IsActive = 0, Modified = '" + sNow + "' WHERE [GUID] = '" + sGuid.Replace("'","''") + "'";
				// sError takes ExecuteSql's result directly, so an empty string means success.
				sError = ExecuteSql(sUpdate);
				return string.IsNullOrEmpty(sError);
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Update the display label for an existing key.
		/// </summary>
		public bool UpdateLabel(string sGuid, string sLabel, string sCallerUserID, bool bIsAdmin, out string sError)
		{
			sError = "";
			try
			{
				// Security: non-admin may only update their own keys
				if (!bIsAdmin)
				{
					// This is the same ownership check as in RevokeByGuid and SetTraceLevelByGuid,
					// and the three copies must be kept in step.
					SelectCommand.CommandText = "SELECT * FROM " + sDbTable + " WHERE [GUID] = '" + sGuid.Replace("'","''") + "'";
					DataAdapter.SelectCommand = SelectCommand;
					Fill();
					SelectCommand.CommandText = "SELECT * FROM " + sDbTable + " ORDER BY [Created] DESC";
					DataAdapter.SelectCommand = SelectCommand;
					if (!HasRecord())
					{
						sError = "API key not found";
						return false;
					}
					if (!string.Equals(GetValue(COL_USERID), sCallerUserID, StringComparison.OrdinalIgnoreCase))
					{
						sError = "Access denied";
						return false;
					}
				}

				string sNow = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
				// A null sLabel throws at Replace and comes back as sError through the catch.
				string sUpdate = "UPDATE " + sDbTable + " SET Label = '" + sLabel.Replace("'","''") + "', Modified = '" + sNow + "' WHERE [GUID] = '" + sGuid.Replace("'","''") + "'";
				sError = ExecuteSql(sUpdate);
				return string.IsNullOrEmpty(sError);
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Update the trace level for an existing key.
		/// </summary>
		public bool SetTraceLevelByGuid(string sGuid, int nTraceLevel, string sCallerUserID, bool bIsAdmin, out string sError)
		{
			sError = "";
			try
			{
				// Security: non-admin may only update their own keys
				if (!bIsAdmin)
				{
					// The same lookup, restore and owner comparison as in the other two methods
					// guards this update.
					SelectCommand.CommandText = "SELECT * FROM " + sDbTable + " WHERE [GUID] = '" + sGuid.Replace("'","''") + "'";
					DataAdapter.SelectCommand = SelectCommand;
					Fill();
					SelectCommand.CommandText = "SELECT * FROM " + sDbTable + " ORDER BY [Created] DESC";
					DataAdapter.SelectCommand = SelectCommand;
					if (!HasRecord())
					{
						sError = "API key not found";
						return false;
					}
					if (!string.Equals(GetValue(COL_USERID), sCallerUserID, StringComparison.OrdinalIgnoreCase))
					{
						sError = "Access denied";
						return false;
					}
				}

				string sNow = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
				// The trace level is written as a bare integer literal, so no quoting is involved.
				string sUpdate = "UPDATE " + sDbTable + " SET TraceLevel = " + nTraceLevel.ToString() + ", Modified = '" + sNow + "' WHERE [GUID] = '" + sGuid.Replace("'","''") + "'";
				sError = ExecuteSql(sUpdate);
				return string.IsNullOrEmpty(sError);
			}
			catch (Exception ex)
			{
				sError = ex.Message;
				return false;
			}
		}

		/// <summary>SHA-256 hex string for a key value.</summary>
		internal static string HashKey(string sPlaintext)
		{
			// Hashes the UTF-8 bytes of the text. BitConverter writes each of the 32 digest bytes
			// as a hex pair followed by a dash. Removing the dashes and lowercasing leaves 64
			// lowercase hex characters, which matches the ApiKeyHash size. Being internal, the
			// method is reachable from other classes in the assembly.
			using (SHA256 sha = SHA256.Create())
			{
				byte[] aHash = sha.ComputeHash(Encoding.UTF8.GetBytes(sPlaintext));
				return BitConverter.ToString(aHash).Replace("-", "").ToLowerInvariant();
			}
		}
	}
}
