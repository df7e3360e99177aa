/*
 * Maps the McpApiKeys table through an OleDb data adapter and provides the static operations on
 * MCP API keys: generating, shape-checking, hashing, issuing, listing, revoking, deleting and
 * setting a per-key trace level. A key is generated once, and only its SHA-256 hex hash and an
 * 8-character prefix are written to the row. McpAuth.Resolve later checks the shape with
 * LooksLikeKey, finds candidate rows by PrefixOf, and matches HashKey output against the stored
 * hash with FixedTimeEquals. Each management method checks the caller through McpKeyRules, runs
 * parameterised SQL through McpDb, and logs through McpDebugSet. Failures come back as false (or
 * an empty list) plus a user-facing sError. A key must be revoked before DeleteRevoked will remove
 * its row.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace cysafen
{
    /// <summary>
    /// A dataset wrapper for the table 'McpApiKeys'.
    /// An API key lets an MCP client act as that user, and bounds what the server lets
    /// the client do. ApiKeyHash stores the SHA-256 of the key.
    /// </summary>
    public class McpApiKeysSet : BaseDataSet
    {
        /// <summary>
        /// Column names shared by InitRowEnd and the reader mappings in ListForCaller, Revoke,
        /// DeleteRevoked and SetTraceLevel.
        /// </summary>
        public const string COL_CREATED = "Created";
        public const string COL_MODIFIED = "Modified";
        public const string COL_USERID = "UserID";
        public const string COL_ISSUEDBYUSERID = "IssuedByUserID";
        public const string COL_APIKEYHASH = "ApiKeyHash";
        public const string COL_APIKEYPREFIX = "ApiKeyPrefix";
        public const string COL_LABEL = "Label";
        public const string COL_ACTIVE = "Active";
        public const string COL_EXCLUSIONFLAGS = "ExclusionFlags";
        public const string COL_EXPIRESAT = "ExpiresAt";
        public const string COL_LASTUSED = "LastUsed";
        // Per-connection admin override of the diagnostic level. 0 = follow the global level.
        public const string COL_TRACELEVEL = "TraceLevel";

        // ---- key material. The plaintext exists only in memory, in one response ----

        /// <summary>Prepended to every key, so a leaked one is recognisable by scanners.</summary>
        public const string KeyMarker = "stmcp_";

        /// <summary>Base64url of 32 random bytes. 256 bits, so the hash alone is enough.</summary>
        public const int KeyRandomLength = 43;

        /// <summary>Visible in the UI, so a key can be identified without exposing it.</summary>
        public const int PrefixLength = 8;

        /// <summary>
        /// Also used below as the declared parameter size for the UserID, IssuedByUserID,
        /// ExclusionFlags and GUID columns, not just Label.
        /// </summary>
        public const int MaxLabelLength = 255;
        /// <summary>
        /// Builds the adapter's four commands on the base class's Connection; every command is
        /// keyed by the GUID column.
        /// </summary>
        public McpApiKeysSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "McpApiKeys";
            sDbNameColumn = "GUID";
            sDisplayName = "MCP API Key";


            // Newest keys come first; ListForCaller sorts its own queries the same way.
            this.SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM McpApiKeys ORDER BY [Created] DESC", Connection);
            this.SelectCommand.CommandTimeout = 30; // seconds
            this.DataAdapter.SelectCommand = this.SelectCommand;

            // OleDb placeholders are positional, so the Parameters.Add calls below must follow
            // this SET list exactly, with GUID last for the WHERE clause.
            this.UpdateCommand = new System.Data.OleDb.OleDbCommand("UPDATE McpApiKeys SET Created = ?, Modified = ?, UserID = ?, IssuedByUserID = ?, ApiKeyHash = ?, ApiKeyPrefix = ?, Label = ?, Active = ?, ExclusionFlags = ?, ExpiresAt = ?, LastUsed = ?, TraceLevel = ? WHERE (GUID = ?)", Connection);
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Created", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "UserID"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("IssuedByUserID", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "IssuedByUserID"));
            // 64 is the length of HashKey's output: 32 SHA-256 bytes at two hex characters each.
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ApiKeyHash", System.Data.OleDb.OleDbType.VarWChar, 64, "ApiKeyHash"));
            // 8 matches PrefixLength, the number of characters PrefixOf returns.
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ApiKeyPrefix", System.Data.OleDb.OleDbType.VarWChar, 8, "ApiKeyPrefix"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Label", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "Label"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Active", System.Data.OleDb.OleDbType.Integer, 4, "Active"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ExclusionFlags", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "ExclusionFlags"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ExpiresAt", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "ExpiresAt"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("LastUsed", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "LastUsed"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("TraceLevel", System.Data.OleDb.OleDbType.Integer, 4, "TraceLevel"));
            this.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "GUID"));

            // Unlike the UPDATE, GUID comes first here, so the insert parameters start with GUID.
            this.InsertCommand = new System.Data.OleDb.OleDbCommand("INSERT INTO McpApiKeys ([GUID],[Created],[Modified],[UserID],[IssuedByUserID],[ApiKeyHash],[ApiKeyPrefix],[Label],[Active],[ExclusionFlags],[ExpiresAt],[LastUsed],[TraceLevel]) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?)", Connection);
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "GUID"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Created", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("UserID", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "UserID"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("IssuedByUserID", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "IssuedByUserID"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ApiKeyHash", System.Data.OleDb.OleDbType.VarWChar, 64, "ApiKeyHash"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ApiKeyPrefix", System.Data.OleDb.OleDbType.VarWChar, 8, "ApiKeyPrefix"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Label", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "Label"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Active", System.Data.OleDb.OleDbType.Integer, 4, "Active"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ExclusionFlags", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "ExclusionFlags"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("ExpiresAt", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "ExpiresAt"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("LastUsed", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "LastUsed"));
            this.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("TraceLevel", System.Data.OleDb.OleDbType.Integer, 4, "TraceLevel"));

            this.DeleteCommand = new System.Data.OleDb.OleDbCommand("DELETE FROM McpApiKeys WHERE ([GUID] = ?)", Connection);
            this.DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, MaxLabelLength, "GUID"));

            // Wiring the commands into the adapter lets DataAdapter.Update write added, changed
            // and deleted rows.
            this.DataAdapter.UpdateCommand = this.UpdateCommand;
            this.DataAdapter.InsertCommand = this.InsertCommand;
            this.DataAdapter.DeleteCommand = this.DeleteCommand;
        }

        /// <summary>
        /// Create a new instance of this dataset.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            // The copy shares this instance's GlobalVars.
            return new McpApiKeysSet(GlobalVars);
        }


        /// <summary>
        /// Defaults for a new row: active, the same exclusion string IssueKey uses when none is
        /// given, and trace level 0, which follows the global level.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow[COL_ACTIVE] = 1;
            NewRow[COL_EXCLUSIONFLAGS] = "0000100";
            NewRow[COL_TRACELEVEL] = 0;

            // No expiry and no recorded use until a request sets LastUsed.
            NewRow[COL_EXPIRESAT] = DBNull.Value;
            NewRow[COL_LASTUSED] = DBNull.Value;
        }


        public override bool IsActive()
        {
            // Reads the Active column of the current row through the base class helper.
            return GetValueAsBool(COL_ACTIVE);
        }

        /// <summary>
        /// A fresh key: the marker, then 32 bytes of cryptographic randomness in base64url.
        /// </summary>
        public static string NewPlaintextKey()
        {
            // 32 bytes gives the 256 bits of randomness that KeyRandomLength is sized for.
            byte[] abRandom = new byte[32];
            using (RandomNumberGenerator Rng = RandomNumberGenerator.Create())
                Rng.GetBytes(abRandom);

            // Base64 of 32 bytes is 44 characters ending in a single '=', so trimming leaves
            // exactly 43, which is KeyRandomLength; '+' and '/' become '-' and '_'.
            string sRandom = Convert.ToBase64String(abRandom)
                .Replace('+', '-').Replace('/', '_')
                .TrimEnd('=');
            // Result length is 6 marker characters plus 43 = 49, the only length LooksLikeKey
            // accepts.
            return KeyMarker + sRandom;
        }

        /// <summary>
        /// True when the shape is right. A malformed key gets no lookup at all.
        /// </summary>
        public static bool LooksLikeKey(string sKey)
        {
            // Null, or any length other than 49, fails before a character is examined.
            if (sKey == null || sKey.Length != KeyMarker.Length + KeyRandomLength) return false;
            if (!sKey.StartsWith(KeyMarker, StringComparison.Ordinal)) return false;
            // Starts after the marker, which the StartsWith check has already matched.
            for (int i = KeyMarker.Length; i < sKey.Length; i++)
            {
                char c = sKey[i];
                // No '=' and no '+' or '/': the key travels in a Bearer header and is
                // read back verbatim, so nothing in it may need escaping.
                bool bFine = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')
                    || (c >= '0' && c <= '9') || c == '-' || c == '_';
                if (!bFine) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the 8 characters right after the marker; a string shorter than 14 characters
        /// makes Substring throw, so callers pass only generated keys or ones that passed
        /// LooksLikeKey.
        /// </summary>
        public static string PrefixOf(string sKey)
        {
            return sKey.Substring(KeyMarker.Length, PrefixLength);
        }

        /// <summary>
        /// The stored ApiKeyHash and the lookup in McpAuth.Resolve both come from this method, so
        /// the encoding and letter case must not change.
        /// </summary>
        public static string HashKey(string sPlaintext)
        {
            using (SHA256 Sha = SHA256.Create())
            {
                // UTF-8 bytes of the whole key, marker included, are hashed to 32 bytes.
                byte[] ab = Sha.ComputeHash(Encoding.UTF8.GetBytes(sPlaintext));
                // BitConverter gives "AB-CD-..."; removing dashes and lower-casing yields 64
                // lowercase hex characters.
                return BitConverter.ToString(ab).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Constant-time string comparison. The hashes here are hex, so nothing secret
        /// hangs off their length; still, compare every character.
        /// </summary>
        public static bool FixedTimeEquals(string a, string b)
        {
            // Null on either side, even both, returns false.
            if (a == null || b == null) return false;
            // Seeding n with the XOR of the lengths makes strings of different length unequal even
            // when the shorter one's padding happens to match: "ab" against "ab\0" XORs to 0 at
            // every index, but n starts at 2^3 = 1, so the result is false.
            int n = a.Length ^ b.Length;
            int nMax = Math.Max(a.Length, b.Length);
            // The loop always runs to the longer length instead of stopping at the first
            // difference, so its running time does not reveal where the strings diverge.
            for (int i = 0; i < nMax; i++)
            {
                int ca = i < a.Length ? a[i] : 0;
                int cb = i < b.Length ? b[i] : 0;
                n |= ca ^ cb;
            }
            return n == 0;
        }

        /// <summary>
        /// Issue a key. The plaintext is returned once and is never stored.
        /// </summary>
        public static bool IssueKey(GlobalVars gv, UserLogin Caller, string sTargetUserId,
            string sLabel, string sFlags, DateTime? dtExpiresUtc, out string sPlaintextKey, out string sError)
        {
            // Set before any check so that every false return leaves the out key empty.
            sPlaintextKey = "";

            string sOwner;
            // The owner written to the row is the sOwner returned by CanIssue, not sTargetUserId
            // itself; CanIssue also supplies sError on refusal.
            if (!McpKeyRules.CanIssue(gv, Caller, sTargetUserId, out sOwner, out sError)) return false;

            string sFlagsNorm;
            // Null or empty flags fall back to the same default as InitRowEnd; the normalised
            // form, not the input, is stored.
            if (!McpFlags.TryNormalize(string.IsNullOrEmpty(sFlags) ? "0000100" : sFlags, out sFlagsNorm))
            {
                sError = "The exclusion settings are not valid.";
                return false;
            }

            // Only Local values are converted; Utc and Unspecified values are kept as given and
            // treated as UTC below.
            if (dtExpiresUtc.HasValue && dtExpiresUtc.Value.Kind == DateTimeKind.Local)
                dtExpiresUtc = dtExpiresUtc.Value.ToUniversalTime();

            // An expiry equal to the current instant is rejected as well as a past one.
            if (dtExpiresUtc.HasValue && dtExpiresUtc.Value <= DateTime.UtcNow)
            {
                sError = "The expiry date must be in the future.";
                return false;
            }

            // Null becomes empty, a blank label becomes "MCP key", and anything over 255
            // characters is cut to 255 to fit the column.
            string sLabelClean = (sLabel ?? "").Trim();
            if (sLabelClean.Length == 0) sLabelClean = "MCP key";
            if (sLabelClean.Length > MaxLabelLength) sLabelClean = sLabelClean.Substring(0, MaxLabelLength);

            try
            {
                string sKey = NewPlaintextKey();
                string sGuid = Guid.NewGuid().ToString();
                DateTime dtNow = DateTime.UtcNow;
                // Truncated to whole seconds.
                dtNow = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day,
                    dtNow.Hour, dtNow.Minute, dtNow.Second, DateTimeKind.Utc);
                // No expiry is passed as null, leaving the ExpiresAt column empty.
                object dbExpires = dtExpiresUtc.HasValue ? (object)dtExpiresUtc.Value : null;

                // The values follow the column list: the issuer is the caller, Active is 1,
                // LastUsed is null and TraceLevel is 0; only the hash and prefix of the key are
                // written.
                McpDb.NonQuery(gv,
                    "INSERT INTO McpApiKeys ([GUID],[Created],[Modified],[UserID],[IssuedByUserID]," +
                    "[ApiKeyHash],[ApiKeyPrefix],[Label],[Active],[ExclusionFlags],[ExpiresAt],[LastUsed],[TraceLevel])" +
                    " VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?)",
                    sGuid, dtNow, dtNow, sOwner, Caller.sUserId,
                    HashKey(sKey), PrefixOf(sKey), sLabelClean, 1, sFlagsNorm, dbExpires, null, 0);

                // Assigned only after the insert returns, so a failed insert leaves the out key
                // empty.
                sPlaintextKey = sKey;

                // The log records the prefix, never the plaintext key.
                McpDebugSet.LogEvent(gv,
                    "Key issued: label '" + sLabelClean + "', prefix " + PrefixOf(sKey) +
                    ", flags " + sFlagsNorm + ", " + (dtExpiresUtc.HasValue
                        ? "expires " + dtExpiresUtc.Value.ToString("u") : "no expiry") +
                    ", issued by " + Caller.sUserId, sOwner, sGuid);
                return true;
            }
            catch (Exception)
            {
                // The exception's details are dropped; the caller receives only this message.
                sError = "The key could not be saved.";
                return false;
            }
        }

        /// <summary>
        /// Keys visible to the caller: their own, or all of them for an admin/superuser.
        /// </summary>
        public static List<McpKeyInfo> ListForCaller(GlobalVars gv, UserLogin Caller, out string sError)
        {
            // The list is never null: a refusal or failure returns it empty or partly filled, with
            // sError set.
            sError = "";
            var list = new List<McpKeyInfo>();

            // An unknown caller gets an empty list and no database read.
            if (!McpKeyRules.CallerIsKnown(gv, Caller))
            {
                sError = "You are not signed in as a known user.";
                return list;
            }

            try
            {
                // ApiKeyHash is left out of the select, so the hash never reaches McpKeyInfo.
                string sSelect = "SELECT [GUID],[Created],[UserID],[IssuedByUserID],[ApiKeyPrefix]," +
                    "[Label],[Active],[ExclusionFlags],[ExpiresAt],[LastUsed],[TraceLevel]" +
                    " FROM McpApiKeys";

                // Active is true only when the stored value is exactly 1; other values, and the 0
                // fallback, read as inactive.
                Func<System.Data.OleDb.OleDbDataReader, McpKeyInfo> map = R => new McpKeyInfo
                {
                    Guid          = McpDb.Text(R["GUID"]),
                    Created       = McpDb.Date(R[COL_CREATED]),
                    UserID        = McpDb.Text(R[COL_USERID]),
                    IssuedByUserID= McpDb.Text(R[COL_ISSUEDBYUSERID]),
                    Prefix        = McpDb.Text(R[COL_APIKEYPREFIX]),
                    Label         = McpDb.Text(R[COL_LABEL]),
                    Active        = McpDb.Int(R[COL_ACTIVE], 0) == 1,
                    ExclusionFlags= McpDb.Text(R[COL_EXCLUSIONFLAGS]),
                    ExpiresAt     = McpDb.Date(R[COL_EXPIRESAT]),
                    LastUsed      = McpDb.Date(R[COL_LASTUSED]),
                    TraceLevel    = McpDb.Int(R[COL_TRACELEVEL], 0),
                };

                // A superuser admin sees every key; anyone else sees only rows whose UserID is
                // their own.
                List<McpKeyInfo> rows = McpKeyRules.IsSuperuserAdmin(Caller)
                    ? McpDb.Read(gv, sSelect + " ORDER BY [Created] DESC", map)
                    : McpDb.Read(gv, sSelect + " WHERE [UserID] = ? ORDER BY [Created] DESC", map, Caller.sUserId);

                // One dataset, reused for every row's user lookup.
                BaseDataSet US = new BaseDataSet(gv);
                // CanWrite, Expired and UserName are computed here and are not stored in the
                // table.
                foreach (McpKeyInfo k in rows)
                {
                    k.CanWrite = McpFlags.WritesAllowed(k.ExclusionFlags);
                    // An expiry equal to now already counts as expired, matching the <= test
                    // McpAuth.Resolve uses to refuse the key.
                    k.Expired = k.ExpiresAt.HasValue && k.ExpiresAt.Value <= DateTime.UtcNow;
                    // A key with no UserID, or whose user is not found, gets an empty UserName.
                    UserSet U = string.IsNullOrEmpty(k.UserID) ? null : US.GetUserSet(k.UserID, false);
                    k.UserName = U != null ? (U.GetName() ?? "") : "";
                    list.Add(k);
                }
            }
            catch (Exception)
            {
                // If the failure happens inside the loop, the keys already added are still
                // returned along with this error.
                sError = "The keys could not be listed.";
            }

            return list;
        }

        /// <summary>
        /// Disable a key. Revoking is immediate.
        /// </summary>
        public static bool Revoke(GlobalVars gv, UserLogin Caller, string sKeyGuid, out string sError)
        {
            // Every path sets sError; it stays empty only on success.
            sError = "";

            if (!McpKeyRules.CallerIsKnown(gv, Caller))
            {
                sError = "You are not signed in as a known user.";
                return false;
            }

            try
            {
                // A null GUID is looked up as "", which finds nothing and is reported as not
                // found.
                List<string> Owners = McpDb.Read(gv,
                    "SELECT [UserID] FROM McpApiKeys WHERE [GUID] = ?",
                    R => McpDb.Text(R[COL_USERID]), sKeyGuid ?? "");

                if (Owners.Count == 0)
                {
                    sError = "That key was not found.";
                    return false;
                }

                // CanManage, not CanIssue.
                if (!McpKeyRules.CanManage(Caller, Owners[0]))
                {
                    // The owner check uses the row's UserID, not anything the caller supplies.
                    sError = "Access denied.";
                    return false;
                }

                // The row is kept, not deleted, so it stays listed as inactive; revoking a key
                // that is already revoked runs the same update again and still succeeds.
                McpDb.NonQuery(gv, "UPDATE McpApiKeys SET [Active] = 0, [Modified] = ? WHERE [GUID] = ?",
                    DateTime.UtcNow, sKeyGuid);

                // Drop its in-memory session now rather than on the next request.
                McpSessions.Remove(sKeyGuid);

                // The log entry is filed under the key's owner, with the revoking caller named in
                // the text.
                McpDebugSet.LogEvent(gv,
                    "Key revoked by " + Caller.sUserId, Owners[0], sKeyGuid);
                return true;
            }
            catch (Exception)
            {
                // Any exception from the lookup, update, session removal or logging ends here.
                sError = "The key could not be revoked.";
                return false;
            }
        }

        /// <summary>
        /// Remove a revoked key's row and log the deletion.
        /// </summary>
        public static bool DeleteRevoked(GlobalVars gv, UserLogin Caller, string sKeyGuid, out string sError)
        {
            sError = "";

            if (!McpKeyRules.CallerIsKnown(gv, Caller))
            {
                sError = "You are not signed in as a known user.";
                return false;
            }

            try
            {
                // Each row becomes three strings: owner, Active as text (0 when unreadable), and
                // label for the log.
                List<string[]> Rows = McpDb.Read(gv,
                    "SELECT [UserID],[Active],[Label] FROM McpApiKeys WHERE [GUID] = ?",
                    R => new[] { McpDb.Text(R[COL_USERID]), McpDb.Int(R[COL_ACTIVE], 0).ToString(), McpDb.Text(R[COL_LABEL]) },
                    sKeyGuid ?? "");

                // A null GUID is looked up as "" and lands here.
                if (Rows.Count == 0)
                {
                    sError = "That key was not found.";
                    return false;
                }

                // CanManage, not CanIssue.
                if (!McpKeyRules.CanManage(Caller, Rows[0][0]))
                {
                    sError = "Access denied.";
                    return false;
                }

                // Active is read from the row rather than trusted from the caller,
                // and re-checked in the WHERE clause: a row revoked in between
                // matches zero rows instead of deleting a live key.
                if (Rows[0][1] == "1")
                {
                    // Only the value "1" blocks deletion; any other Active value counts as
                    // revoked.
                    sError = "Only a revoked key can be deleted. Revoke it first.";
                    return false;
                }

                McpDb.NonQuery(gv, "DELETE FROM McpApiKeys WHERE [GUID] = ? AND [Active] = 0", sKeyGuid);
                // Also drops any in-memory session for the key, as Revoke does.
                McpSessions.Remove(sKeyGuid);

                // The label is logged because the row holding it no longer exists.
                McpDebugSet.LogEvent(gv,
                    "Revoked key '" + Rows[0][2] + "' deleted by " + Caller.sUserId,
                    Rows[0][0], sKeyGuid);
                return true;
            }
            catch (Exception)
            {
                // Any exception from the lookup, delete, session removal or logging ends here.
                sError = "The key could not be deleted.";
                return false;
            }
        }

        /// <summary>
        /// Administrators only, and always 0..4.
        /// </summary>
        public static bool SetTraceLevel(GlobalVars gv, UserLogin Caller, string sKeyGuid, int nTraceLevel, out string sError)
        {
            // Every path sets sError; it stays empty only on success.
            sError = "";

            // Two separate requirements: the caller must be a known user and have the admin flag;
            // CanManage is checked later as well.
            if (!McpKeyRules.CallerIsKnown(gv, Caller) || !Caller.bAdmin)
            {
                sError = "Only administrators can change the trace level.";
                return false;
            }

            // Inclusive range: 0 through 4 pass, and -1 or 5 are rejected before any database
            // access.
            if (nTraceLevel < 0 || nTraceLevel > 4)
            {
                sError = "The trace level must be 0 to 4.";
                return false;
            }

            try
            {
                // Keys are checked first; a GUID not found there may be an OAuth grant.
                List<string> Owners = McpDb.Read(gv,
                    "SELECT [UserID] FROM McpApiKeys WHERE [GUID] = ?", R => McpDb.Text(R[COL_USERID]), sKeyGuid ?? "");

                // Records which table the GUID was found in, so the update below goes to the right
                // store.
                bool bGrant = false;
                if (Owners.Count == 0)
                {
                    // The grants table is read through the same UserID column name.
                    Owners = McpDb.Read(gv,
                        "SELECT [UserID] FROM McpOAuthGrants WHERE [GUID] = ?", R => McpDb.Text(R[COL_USERID]), sKeyGuid ?? "");
                    bGrant = Owners.Count > 0;
                }

                // The GUID matched neither a key nor a grant.
                if (Owners.Count == 0)
                {
                    sError = "That key was not found.";
                    return false;
                }

                // CanManage, not CanIssue: the level can be moved either way.
                if (!McpKeyRules.CanManage(Caller, Owners[0]))
                {
                    sError = "Access denied.";
                    return false;
                }

                // A grant's level is written through McpOAuthStore, a key's by the UPDATE below,
                // which also refreshes Modified.
                if (bGrant)
                {
                    McpOAuthStore.SetGrantTraceLevel(gv, sKeyGuid, nTraceLevel);
                }
                else
                {
                    McpDb.NonQuery(gv, "UPDATE McpApiKeys SET [TraceLevel] = ?, [Modified] = ? WHERE [GUID] = ?",
                        nTraceLevel, DateTime.UtcNow, sKeyGuid);
                }

                // 0 counts as a change: it means "follow the global level".
                McpDebugSet.LogEvent(gv,
                    (bGrant ? "Connected app" : "Key") + " trace level set to " + nTraceLevel + " by " + Caller.sUserId,
                    Owners[0], sKeyGuid);
                // Success is reported once the write and the log entry both complete.
                return true;
            }
            catch (Exception)
            {
                // The exception's details are dropped; the caller receives only this message.
                sError = "The trace level could not be changed.";
                return false;
            }
        }
    }
}
