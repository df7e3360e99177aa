/*
 * Manages API keys for Zapier in the ZapierApiKeys table, storing only a SHA-256 hex hash and an
 * 8-character prefix of each key, never the key itself. GenerateNewKey makes a random key, inserts
 * its hashed row and hands back the plaintext once. TryAuthenticateKey hashes an incoming key,
 * looks for an active row with that hash, returns the row's user and trace level, and stamps
 * LastUsed. Revoking keys, changing trace levels and editing labels run direct UPDATE statements
 * through ExecuteSql keyed by GUID or UserID, not through the adapter commands. The query methods
 * swap the select text and restore the default only after Fill succeeds.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace cysafen
{
    public class ZapierApiKeySet : BaseDataSet
    {
        public const string COL_CREATED = "Created";
        public const string COL_MODIFIED = "Modified";
        public const string COL_USERID = "UserID";
        public const string COL_APIKEYHASH = "ApiKeyHash";
        public const string COL_APIKEYPREFIX = "ApiKeyPrefix";
        public const string COL_ACTIVE = "Active";
        public const string COL_TRACELEVEL = "TraceLevel";
        public const string COL_LABEL = "Label";
        public const string COL_LASTUSED = "LastUsed";

        public ZapierApiKeySet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "ZapierApiKeys";
            sDbNameColumn = "GUID";
            sDisplayName = "Zapier API Key";

            SelectCommand = new OleDbCommand("SELECT * FROM ZapierApiKeys ORDER BY [Created] DESC", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // Unlike the Anet update, this SET list includes Created; the positional parameters
            // must follow the listed order, with GUID added last.
            UpdateCommand = new OleDbCommand("UPDATE ZapierApiKeys SET Created = ?, Modified = ?, UserID = ?, ApiKeyHash = ?, ApiKeyPrefix = ?, Active = ?, TraceLevel = ?, Label = ?, LastUsed = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
            // 64 characters holds exactly the SHA-256 hex digest from HashKey: 32 bytes at 2 hex
            // characters each.
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_APIKEYHASH, OleDbType.VarWChar, 64, COL_APIKEYHASH));
            // 8 characters matches the prefix length cut in GenerateNewKey.
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_APIKEYPREFIX, OleDbType.VarWChar, 8, COL_APIKEYPREFIX));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_ACTIVE, OleDbType.Integer, 4, COL_ACTIVE));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_TRACELEVEL, OleDbType.Integer, 4, COL_TRACELEVEL));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_LABEL, OleDbType.VarWChar, 255, COL_LABEL));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_LASTUSED, OleDbType.DBTimeStamp, 8, COL_LASTUSED));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            InsertCommand = new OleDbCommand("INSERT INTO ZapierApiKeys ([GUID],[Created],[Modified],[UserID],[ApiKeyHash],[ApiKeyPrefix],[Active],[TraceLevel],[Label],[LastUsed]) VALUES (?,?,?,?,?,?,?,?,?,?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_CREATED, OleDbType.DBTimeStamp, 8, COL_CREATED));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_MODIFIED, OleDbType.DBTimeStamp, 8, COL_MODIFIED));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_APIKEYHASH, OleDbType.VarWChar, 64, COL_APIKEYHASH));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_APIKEYPREFIX, OleDbType.VarWChar, 8, COL_APIKEYPREFIX));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_ACTIVE, OleDbType.Integer, 4, COL_ACTIVE));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_TRACELEVEL, OleDbType.Integer, 4, COL_TRACELEVEL));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_LABEL, OleDbType.VarWChar, 255, COL_LABEL));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_LASTUSED, OleDbType.DBTimeStamp, 8, COL_LASTUSED));

            DeleteCommand = new OleDbCommand("DELETE FROM ZapierApiKeys WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        protected override BaseDataSet CreateInstance()
        {
            return new ZapierApiKeySet(GlobalVars);
        }

        /// <summary>
        /// New rows start active at trace level 0 with an empty label, and LastUsed stays null
        /// until the first successful authentication.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow[COL_ACTIVE] = 1;
            NewRow[COL_TRACELEVEL] = 0;
            NewRow[COL_LABEL] = "";
            NewRow[COL_LASTUSED] = DBNull.Value;
        }

        public string GetApiKeyPrefix() { return GetValue(COL_APIKEYPREFIX); }
        public override bool IsActive() { return GetValueAsBool(COL_ACTIVE); }
        public string GetUserID() { return GetValue(COL_USERID); }
        public int GetTraceLevel() { return GetValueAsInt(COL_TRACELEVEL); }
        public string GetLabel() { return GetValue(COL_LABEL); }
        public string GetLastUsed() { return GetValue(COL_LASTUSED); }

        // ---- Query methods ----

        public bool QueryActiveByUserID(string sUserID)
        {
            try
            {
                // Quotes in the user ID are doubled; if Fill throws, the catch returns false
                // before the default select text is restored, so the filtered text stays on
                // SelectCommand.
                SelectCommand.CommandText = "SELECT * FROM ZapierApiKeys WHERE [UserID] = '" + sUserID.Replace("'", "''") + "' AND [Active] = 1 ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
                Fill();
                SelectCommand.CommandText = "SELECT * FROM ZapierApiKeys ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
                return HasRecord();
            }
            catch (Exception e)
            {
                sReportError = e.Message;
                return false;
            }
        }

        public bool QueryAllActive()
        {
            try
            {
                // Sorted by user first, then newest key first within each user.
                SelectCommand.CommandText = "SELECT * FROM ZapierApiKeys WHERE [Active] = 1 ORDER BY [UserID], [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
                Fill();
                SelectCommand.CommandText = "SELECT * FROM ZapierApiKeys ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
                return HasRecord();
            }
            catch (Exception e)
            {
                sReportError = e.Message;
                return false;
            }
        }

        // ---- Key generation ----

        // Generates a new key, hashes it, saves the record, returns the plaintext
        public bool GenerateNewKey(string sUserID, string sLabel, out string sPlaintextKey, out string sError)
        {
            sError = "";
            sPlaintextKey = "";
            try
            {
                // 32 bytes from the cryptographic random generator; Base64 gives 44 characters
                // ending in one '=', and after the URL-safe swaps and trimming 43 remain, so the
                // full key with st_ is 46 characters.
                byte[] bytes = new byte[32];
                using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                {
                    rng.GetBytes(bytes);
                }
                string sRaw = Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');
                sPlaintextKey = "st_" + sRaw;

                // The prefix is st_ followed by the first 5 random characters; the Math.Min guard
                // never matters here because the key is always 46 characters long.
                string sPrefix = sPlaintextKey.Substring(0, Math.Min(8, sPlaintextKey.Length));
                // Only this hash is stored; the plaintext leaves through the out parameter and
                // cannot be recovered from the table afterwards.
                string sHash = HashKey(sPlaintextKey);
                string sGuid = Guid.NewGuid().ToString();
                // Local server time, used for both Created and Modified.
                string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // Inserted with direct SQL rather than InsertCommand, so no row is added to this
                // set's in-memory table; Active 1, TraceLevel 0 and LastUsed NULL match the
                // InitRowEnd defaults, and a null sUserID throws and is reported as false.
                string sSql = "INSERT INTO ZapierApiKeys ([GUID],[Created],[Modified],[UserID],[ApiKeyHash],[ApiKeyPrefix],[Active],[TraceLevel],[Label],[LastUsed]) " +
                    "VALUES ('" + sGuid + "','" + sNow + "','" + sNow + "','" + sUserID.Replace("'", "''") + "','" + sHash + "','" + sPrefix.Replace("'", "''") + "',1,0,'" + (sLabel ?? "").Replace("'", "''") + "',NULL)";
                // ExecuteSql's result is treated as an error message, with empty meaning success.
                string sInsertError = ExecuteSql(sSql);
                if (!string.IsNullOrEmpty(sInsertError))
                {
                    sError = sInsertError;
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                sError = e.Message;
                return false;
            }
        }

        // Authenticates an incoming API key, returns UserID and TraceLevel
        public bool TryAuthenticateKey(string sApiKey, out string sUserID, out int nTraceLevel, out string sError)
        {
            sError = "";
            sUserID = "";
            nTraceLevel = 0;
            try
            {
                // A null or empty key is rejected before any hashing or query.
                if (string.IsNullOrEmpty(sApiKey))
                {
                    sError = "API key is required";
                    return false;
                }

                // The hash is computed the same way as at generation, lowercase hex on both sides,
                // so an exact string match finds the key's row.
                string sHash = HashKey(sApiKey);
                SelectCommand.CommandText = "SELECT * FROM ZapierApiKeys WHERE [ApiKeyHash] = '" + sHash.Replace("'", "''") + "' AND [Active] = 1";
                DataAdapter.SelectCommand = SelectCommand;
                Fill();
                SelectCommand.CommandText = "SELECT * FROM ZapierApiKeys ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;

                // Unknown keys and revoked keys (Active 0) give the same message.
                if (!HasRecord())
                {
                    sError = "Invalid or revoked API key";
                    return false;
                }

                // User and trace level are read from the current row of the fill; if several
                // active rows share the hash, it is whichever row is current.
                sUserID = GetValue(COL_USERID);
                nTraceLevel = GetTraceLevel();
                string sGuid = GetValue("GUID");

                // Update LastUsed
                if (!string.IsNullOrEmpty(sUserID))
                {
                    // LastUsed is stamped only for a row with a user; a row with an empty UserID
                    // makes the method return false with sError left empty.
                    UpdateLastUsed(sGuid);
                }
                return !string.IsNullOrEmpty(sUserID);
            }
            catch (Exception e)
            {
                sError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Any failure is swallowed and the ExecuteSql result is ignored, so a failed stamp never
        /// changes the authentication outcome.
        /// </summary>
        public void UpdateLastUsed(string sGuid)
        {
            try
            {
                string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                ExecuteSql("UPDATE ZapierApiKeys SET LastUsed = '" + sNow + "' WHERE [GUID] = '" + sGuid.Replace("'", "''") + "'");
            }
            catch { }
        }

        public bool RevokeByGuid(string sGuid, out string sError)
        {
            sError = "";
            try
            {
                // Revoking sets Active to 0 instead of deleting, so the row stays listed but
                // TryAuthenticateKey no longer matches it.
                string sSql = "UPDATE ZapierApiKeys SET Active = 0, Modified = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE [GUID] = '" + sGuid.Replace("'", "''") + "'";
                sError = ExecuteSql(sSql);
                return string.IsNullOrEmpty(sError);
            }
            catch (Exception e)
            {
                sError = e.Message;
                return false;
            }
        }

        public bool SetTraceLevelByGuid(string sGuid, int nTraceLevel, out string sError)
        {
            sError = "";
            try
            {
                // The integer is concatenated directly with no range check, so any int value,
                // negative included, is written as given.
                string sSql = "UPDATE ZapierApiKeys SET TraceLevel = " + nTraceLevel + ", Modified = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE [GUID] = '" + sGuid.Replace("'", "''") + "'";
                sError = ExecuteSql(sSql);
                return string.IsNullOrEmpty(sError);
            }
            catch (Exception e)
            {
                sError = e.Message;
                return false;
            }
        }

        public bool UpdateLabel(string sGuid, string sLabel, out string sError)
        {
            sError = "";
            try
            {
                string sSql = "UPDATE ZapierApiKeys SET Label = '" + (sLabel ?? "").Replace("'", "''") + "', Modified = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE [GUID] = '" + sGuid.Replace("'", "''") + "'";
                sError = ExecuteSql(sSql);
                return string.IsNullOrEmpty(sError);
            }
            catch (Exception e)
            {
                sError = e.Message;
                return false;
            }
        }

        public bool RevokeAllForUser(string sUserID, out string sError)
        {
            sError = "";
            try
            {
                // Deactivates every key of the user in one statement, whether or not it was
                // already inactive.
                string sSql = "UPDATE ZapierApiKeys SET Active = 0, Modified = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE [UserID] = '" + sUserID.Replace("'", "''") + "'";
                sError = ExecuteSql(sSql);
                return string.IsNullOrEmpty(sError);
            }
            catch (Exception e)
            {
                sError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// SHA-256 of the UTF-8 bytes; BitConverter yields text like AB-CD-..., which is stripped
        /// of dashes and lowercased into 64 hex characters, with no salt, so the same key always
        /// gives the same hash that the lookup depends on.
        /// </summary>
        private static string HashKey(string sPlaintext)
        {
            byte[] bytes;
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(sPlaintext));
            }
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

    }
}
