/*
 * Stores Authorize.net integration accounts in the AnetIntegration table, and turns an invoice
 * plus a chosen account into a payload for creating an invoice there. The constructor wires
 * positional OleDb select, update, insert and delete commands onto the shared DataAdapter. Each
 * query method swaps in a filtered select text, fills the set, and then restores the default text,
 * so later Fill calls on the same instance load every row again. To choose an account, the code
 * walks from the logged-in user up through parent users, then falls back to an active account
 * bound to no user. Credentials are encrypted on save and decrypted on load, BuildInvoicePayload
 * validates and combines invoice, client and account data, and WriteBackInvoiceResult copies a
 * successful result onto the invoice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;

namespace cysafen
{
    public class AnetIntegrationSet : BaseDataSet
    {
        // Column name constants
        public const string COL_USERID = "UserID";
        public const string COL_LABEL = "Label";
        public const string COL_APILOGINID = "ApiLoginId";
        public const string COL_TRANSKEY = "TransactionKey";
        public const string COL_SANDBOX = "Sandbox";
        public const string COL_ACTIVE = "Active";
        public const string COL_TRACELEVEL = "TraceLevel";
        /// <summary>
        /// Key passed to both Globals.Encrypt and Globals.Decrypt for the two credential columns;
        /// changing it means LoadCredentials decrypts existing rows with a different key than the
        /// one they were saved with.
        /// </summary>
        internal const string AnetEncryptionKey = "ANET_ENCRYPTION_KEY_PLACEHOLDER";

        public AnetIntegrationSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "AnetIntegration";
            sDbNameColumn = "GUID";
            sDisplayName = "Authorize.net Integration";
            // Editing this object's properties through the UI is gated on the admin-objects user
            // right.
            nUIActionPropertiesRequiresRight = UserSet.UR_ADMIN_OBJECTS;

            // Default query loads every account, newest first; the query methods below temporarily
            // replace this text and put it back afterwards.
            SelectCommand = new OleDbCommand(
                "SELECT * FROM AnetIntegration ORDER BY [Created] DESC", Connection);
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // OleDb binds '?' placeholders by position, not by name, so the Parameters.Add calls
            // must follow the SET list exactly, with GUID added last for the WHERE clause.
            UpdateCommand = new OleDbCommand(
                "UPDATE AnetIntegration SET Modified=?, UserID=?, Label=?, ApiLoginId=?, TransactionKey=?, " +
                "Sandbox=?, Active=?, TraceLevel=? WHERE (GUID=?)", Connection);
            // Created is not in the SET list, so an update never changes the original creation
            // time.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_LABEL, OleDbType.VarWChar, 255, COL_LABEL));
            // Size 0 puts no length on the credential parameters, unlike the 255 used for UserID
            // and Label.
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_APILOGINID, OleDbType.VarWChar, 0, COL_APILOGINID));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_TRANSKEY, OleDbType.VarWChar, 0, COL_TRANSKEY));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_SANDBOX, OleDbType.Integer, 4, COL_SANDBOX));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_ACTIVE, OleDbType.Integer, 4, COL_ACTIVE));
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_TRACELEVEL, OleDbType.Integer, 4, COL_TRACELEVEL));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Ten columns and ten placeholders in matching order; GUID and Created are read from
            // the row, so they must already be set on a new row before the adapter inserts it.
            InsertCommand = new OleDbCommand(
                "INSERT INTO AnetIntegration ([GUID],[Created],[Modified],[UserID],[Label],[ApiLoginId],[TransactionKey]," +
                "[Sandbox],[Active],[TraceLevel]) " +
                "VALUES (?,?,?,?,?,?,?,?,?,?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_USERID, OleDbType.VarWChar, 255, COL_USERID));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_LABEL, OleDbType.VarWChar, 255, COL_LABEL));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_APILOGINID, OleDbType.VarWChar, 0, COL_APILOGINID));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_TRANSKEY, OleDbType.VarWChar, 0, COL_TRANSKEY));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_SANDBOX, OleDbType.Integer, 4, COL_SANDBOX));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_ACTIVE, OleDbType.Integer, 4, COL_ACTIVE));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_TRACELEVEL, OleDbType.Integer, 4, COL_TRACELEVEL));

            DeleteCommand = new OleDbCommand("DELETE FROM AnetIntegration WHERE ([GUID]=?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        protected override BaseDataSet CreateInstance() { return new AnetIntegrationSet(GlobalVars); }

        /// <summary>
        /// New rows start active, with Sandbox 0 (live) and trace level 0.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow[COL_ACTIVE] = 1;
            NewRow[COL_SANDBOX] = 0;
            NewRow[COL_TRACELEVEL] = 0;
        }

        public string GetLabel() { return GetValue(COL_LABEL); }
        public string GetUserID() { return GetValue(COL_USERID); }
        public override bool IsActive() { return GetValueAsBool(COL_ACTIVE); }
        /// <summary>
        /// Only the exact integer 1 counts as sandbox, so a stored 2 reads as live, while IsActive
        /// goes through GetValueAsBool instead.
        /// </summary>
        public bool IsSandbox() { return GetValueAsInt(COL_SANDBOX) == 1; }
        public int GetTraceLevel() { return GetValueAsInt(COL_TRACELEVEL); }

        /// <summary>
        /// Returns whether any active account was loaded; on any exception it stores the message in
        /// sReportError and returns false, and the finally block restores the default select text
        /// either way.
        /// </summary>
        public bool QueryAllActive()
        {
            try
            {
                SelectCommand.CommandText = "SELECT * FROM AnetIntegration WHERE [Active]=1 ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
                Fill();
                return HasRecord();
            }
            catch (Exception e) { sReportError = e.Message; return false; }
            finally
            {
                SelectCommand.CommandText = "SELECT * FROM AnetIntegration ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
            }
        }

        public bool QueryActiveByUserID(string sUserID)
        {
            try
            {
                // Single quotes are doubled to keep the value inside the SQL literal, so O'Neil
                // becomes 'O''Neil'; a null sUserID throws inside the try and yields false with
                // the message in sReportError.
                SelectCommand.CommandText = "SELECT * FROM AnetIntegration WHERE [Active]=1 AND [UserID]='" + sUserID.Replace("'", "''") + "' ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
                Fill();
                return HasRecord();
            }
            catch (Exception e) { sReportError = e.Message; return false; }
            finally
            {
                SelectCommand.CommandText = "SELECT * FROM AnetIntegration ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
            }
        }

        /// <summary>
        /// Same as QueryActiveByUserID but without the Active filter, so deactivated accounts of
        /// that user are loaded too.
        /// </summary>
        public bool QueryByUserID(string sUserID)
        {
            try
            {
                SelectCommand.CommandText = "SELECT * FROM AnetIntegration WHERE [UserID]='" + sUserID.Replace("'", "''") + "' ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
                Fill();
                return HasRecord();
            }
            catch (Exception e) { sReportError = e.Message; return false; }
            finally
            {
                SelectCommand.CommandText = "SELECT * FROM AnetIntegration ORDER BY [Created] DESC";
                DataAdapter.SelectCommand = SelectCommand;
            }
        }

        // ---- Per-user account selection ----

        public static AnetIntegrationSet GetAvailableAccounts(GlobalVars gv)
        {
            // Returns the set from the hierarchy walk below, which can be null when no user is
            // logged in or no account matches.
            return QueryAnetIntegrationSetFromLoggedInUser(gv);
        }

        // ---- Credential helpers ----

        public void SaveCredentials(string sApiLoginId, string sTransactionKey)
        {
            // Both values are encrypted with the same key before being set on the current row, and
            // Update then writes that row through the adapter, so a current row must exist.
            SetValue(COL_APILOGINID, Globals.Encrypt(sApiLoginId, AnetEncryptionKey));
            SetValue(COL_TRANSKEY, Globals.Encrypt(sTransactionKey, AnetEncryptionKey));
            Update();
        }

        public bool LoadCredentials(out string sApiLoginId, out string sTransactionKey)
        {
            // The out values are assigned even when the method returns false, so callers get
            // whatever the decryption produced.
            sApiLoginId = Globals.Decrypt(GetValue(COL_APILOGINID), AnetEncryptionKey);
            sTransactionKey = Globals.Decrypt(GetValue(COL_TRANSKEY), AnetEncryptionKey);
            // True only when both values decrypt to non-empty strings; an account missing either
            // credential fails.
            return !string.IsNullOrEmpty(sApiLoginId) && !string.IsNullOrEmpty(sTransactionKey);
        }

        // Walks up the user hierarchy from the logged-in user; falls back to an account not bound to any user
        public static AnetIntegrationSet QueryAnetIntegrationSetFromLoggedInUser(GlobalVars gv)
        {
            // Callers must handle null here, returned when there is no GlobalVars or nobody is
            // logged in.
            if (gv == null || gv.UserLogin == null) return null;

            UserSet userSet = new UserSet(gv);
            // All users are loaded once so GetParentId can be asked repeatedly inside the loop
            // without further queries.
            userSet.QueryAll();
            // Guards against a cycle in the parent chain: with A as the parent of B and B as the
            // parent of A, the walk stops after visiting both instead of looping forever;
            // comparison ignores case, so abc and ABC count as one user.
            HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string sUserID = gv.UserLogin.sUserId;
            while (!string.IsNullOrEmpty(sUserID))
            {
                if (visited.Contains(sUserID)) break;
                visited.Add(sUserID);
                // A new set is used for each user, so the one returned holds only that user's
                // active accounts.
                AnetIntegrationSet userAccount = new AnetIntegrationSet(gv);
                // If the logged-in user U has no active account but its parent P does, the first
                // pass fails, sUserID becomes P, and P's set is returned; the loop ends when
                // GetParentId yields null or empty.
                if (userAccount.QueryActiveByUserID(sUserID)) return userAccount;
                sUserID = userSet.GetParentId(sUserID);
            }

            AnetIntegrationSet sharedAccount = new AnetIntegrationSet(gv);
            // Fallback for accounts bound to no user, whether UserID is NULL or empty; unlike the
            // query methods there is no try/catch here, so a database error propagates to the
            // caller.
            sharedAccount.SelectCommand.CommandText = "SELECT * FROM AnetIntegration WHERE [Active]=1 AND ([UserID] IS NULL OR [UserID]='') ORDER BY [Created] DESC";
            sharedAccount.DataAdapter.SelectCommand = sharedAccount.SelectCommand;
            sharedAccount.Fill();
            // The default select text is restored before returning, so a later Fill on the
            // returned set loads all rows.
            sharedAccount.SelectCommand.CommandText = "SELECT * FROM AnetIntegration ORDER BY [Created] DESC";
            sharedAccount.DataAdapter.SelectCommand = sharedAccount.SelectCommand;
            if (!sharedAccount.HasRecord()) return null;
            return sharedAccount;
        }

        // ---- Payload assembly ----

        public static bool BuildInvoicePayload(InvoiceSet invoice, AnetIntegrationSet accountSet,
            out AnetInvoicePayload payload, out string sError)
        {
            // Both out values are set first, so every false return leaves payload null and sError
            // holding the reason.
            payload = null;
            sError = "";

            string sAmt = invoice.GetValue("Amount");
            if (string.IsNullOrEmpty(sAmt)) { sError = "Invoice has no Amount."; return false; }
            decimal dAmt;
            // Parsing with the invariant culture makes the result independent of the server
            // locale, so 1,234.50 parses to 1234.50 with the comma taken as a group separator.
            if (!decimal.TryParse(sAmt, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out dAmt))
            { sError = "Invoice Amount is not a valid number."; return false; }
            // Zero and negative amounts are rejected.
            if (dAmt <= 0) { sError = "Invoice Amount must be greater than zero."; return false; }

            string sLogin, sKey;
            // The account must yield both decrypted credentials, or no payload is built.
            if (!accountSet.LoadCredentials(out sLogin, out sKey)) { sError = "Selected account has no credentials."; return false; }

            string sDueDate = "";
            string sDue = invoice.GetValue("DueDate");
            DateTime ddate;
            // The due date is optional: a missing or unparseable value leaves an empty string
            // instead of failing, and parsing here uses the current culture.
            if (!string.IsNullOrEmpty(sDue) && System.DateTime.TryParse(sDue, out ddate)) sDueDate = ddate.ToString("yyyy-MM-dd");

            string sInvoiceDate = "";
            string sCreated = invoice.GetValue("Created");
            DateTime cdate;
            if (!string.IsNullOrEmpty(sCreated) && System.DateTime.TryParse(sCreated, out cdate)) sInvoiceDate = cdate.ToString("yyyy-MM-dd");

            string sEmail = "", sName = "";
            // The email prefers the billing contact and falls back to the main contact; without a
            // ClientUID, or when no client record is found, email and name stay empty.
            string sClientUID = invoice.GetValue("ClientUID");
            if (!string.IsNullOrEmpty(sClientUID)) {
                var clientSet = new ClientSet(invoice.GlobalVars);
                clientSet.QueryById(sClientUID);
                if (clientSet.HasRecord()) {
                    sEmail = clientSet.GetValue("Billing contact email");
                    if (string.IsNullOrEmpty(sEmail)) sEmail = clientSet.GetValue("Main contact email");
                    sName = clientSet.GetName();
                }
            }

            payload = new AnetInvoicePayload
            {
                InvoiceID = invoice.GetGUID(),
                InvoiceNumber = invoice.GetValue("InvoiceNum"),
                Description = "Invoice " + invoice.GetValue("InvoiceNum"),
                Amount = dAmt.ToString(CultureInfo.InvariantCulture),
                InvoiceDate = sInvoiceDate,
                DueDate = sDueDate,
                CustomerEmail = sEmail,
                CustomerName = sName,
                ApiLoginId = sLogin,
                TransactionKey = sKey,
                Sandbox = accountSet.IsSandbox(),
                AnetAccountID = accountSet.GetGUID(),
                TraceLevel = accountSet.GetTraceLevel()
            };
            // The payload now carries the decrypted API login ID and transaction key as plain
            // strings.
            return true;
        }

        /// <summary>
        /// Returns false without touching the invoice when the result is not successful, and a null
        /// result throws because that check sits outside the try.
        /// </summary>
        public static bool WriteBackInvoiceResult(InvoiceSet invoice, AnetInvoiceResult result)
        {
            if (!result.Success) return false;
            try
            {
                // Four result fields are copied onto the invoice's current row before one Update;
                // any exception while setting or saving returns false and the message is dropped.
                invoice.SetValue("AnetInvoiceId", result.AnetInvoiceId);
                invoice.SetValue("AnetInvoiceUrl", result.AnetInvoiceUrl);
                invoice.SetValue("AnetStatus", result.AnetStatus);
                invoice.SetValue("AnetAccountID", result.AnetAccountID);
                invoice.Update();
                return true;
            }
            catch { return false; }
        }
    }

    // Plain data class filled by BuildInvoicePayload.
    public class AnetInvoicePayload
    {
        public string InvoiceID { get; set; }
        public string InvoiceNumber { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Decimal amount as invariant-culture text, e.g. 1234.50.
        /// </summary>
        public string Amount { get; set; }
        /// <summary>
        /// Formatted as yyyy-MM-dd, or empty when the invoice had no parseable date.
        /// </summary>
        public string InvoiceDate { get; set; }
        public string DueDate { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerName { get; set; }
        public string ApiLoginId { get; set; }
        /// <summary>
        /// Decrypted value taken from LoadCredentials.
        /// </summary>
        public string TransactionKey { get; set; }
        public bool Sandbox { get; set; }
        /// <summary>
        /// GUID of the AnetIntegration row the credentials came from.
        /// </summary>
        public string AnetAccountID { get; set; }
        public int TraceLevel { get; set; }
    }

    // Plain data class carrying the result of an invoice creation, consumed by WriteBackInvoiceResult.
    public class AnetInvoiceResult
    {
        public bool Success { get; set; }
        public string AnetInvoiceId { get; set; }
        public string AnetInvoiceUrl { get; set; }
        public string AnetStatus { get; set; }
        /// <summary>
        /// Written onto the invoice's AnetAccountID field by WriteBackInvoiceResult.
        /// </summary>
        public string AnetAccountID { get; set; }
        /// <summary>
        /// WriteBackInvoiceResult does not read this field; it only checks Success.
        /// </summary>
        public string Error { get; set; }
    }
}
