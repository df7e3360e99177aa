using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace cysafen
{
    public partial class BaseDataSet
    {
        /// <summary>
        /// Where the customer's licence was verified from. Nested here so that callers importing
        /// BaseDataSet statically (as they do CONTENTTYPE) see it.
        /// </summary>
        public enum LICENSESOURCE
        {
            UNKNOWN = 0,
        }
    }

    /// <summary>
    /// The customer's licence state as the web app keeps it in its session. Nothing is verified
    /// until bLicenseVerified is set by whoever filled it.
    /// </summary>
    public class CustomerLicenseVars
    {
        public bool bLicenseVerified = false;
        public bool bLicenseValid = false;
        public bool bLicenseExpired = false;
        public DateTime LicenseExpires = DateTime.MinValue;
        public string sLicenseStatus = "";
        public BaseDataSet.LICENSESOURCE LicenseSource = BaseDataSet.LICENSESOURCE.UNKNOWN;
    }

    /// <summary>
    /// Licence codes in the Licenses table (GUID, Code). A code counts only when it can be
    /// verified, and the number of licensed users is compared with the active users. No code
    /// scheme is known here, so no code verifies: without a subscription verified at the server
    /// there are no licensed users. The subscription server cannot be reached from here, so the
    /// subscription check always reports it unreachable.
    /// </summary>
    public class LicenseSet : BaseDataSet
    {
        public LicenseSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "Licenses";
            sDbNameColumn = "Code";
            sImageName = Images.RECORD_LICENSES_ENABLED;
            sDisplayName = "License";
            sDisplayDesc = "Licenses to use FenmeNex";
            sAllItems = "All licenses";

            SelectCommand = new OleDbCommand("SELECT * FROM Licenses", Connection);
            SelectCommand.CommandTimeout = 30;
            this.DataAdapter.SelectCommand = SelectCommand;
        }

        protected override BaseDataSet CreateInstance()
        {
            return new LicenseSet(this.GlobalVars);
        }

        /// <summary>
        /// Reads a licence code: the users it grants and when it expires. The code scheme is not
        /// known here, so no code can be verified and every code is refused.
        /// </summary>
        private static bool TryReadCode(string sCode, out int nUsers, out DateTime Expires)
        {
            nUsers = 0;
            Expires = DateTime.MinValue;
            return false;
        }

        public bool IsCodeValid(string sCode)
        {
            int nUsers;
            DateTime Expires;
            if (string.IsNullOrWhiteSpace(sCode))
                return false;
            return TryReadCode(sCode.Trim(), out nUsers, out Expires);
        }

        /// <summary>
        /// The stored codes in table order. A table that cannot be read gives no codes.
        /// </summary>
        private List<string> ReadCodes()
        {
            List<string> Codes = new List<string>();
            try
            {
                QueryAll();
            }
            catch (Exception)
            {
                return Codes;
            }
            DataTable Table = Tables[sDbTable];
            if (Table == null)
                return Codes;
            foreach (DataRow Row in Table.Rows)
            {
                string sCode = Row["Code"].ToString().Trim();
                if (sCode.Length > 0)
                    Codes.Add(sCode);
            }
            return Codes;
        }

        /// <summary>
        /// Users granted by the verified, unexpired codes, plus the users of a subscription the
        /// server verified in this session.
        /// </summary>
        public int GetLicensedUserCount()
        {
            int nLicensed = 0;
            foreach (string sCode in ReadCodes())
            {
                int nUsers;
                DateTime Expires;
                if (TryReadCode(sCode, out nUsers, out Expires) && Expires >= DateTime.Now)
                    nLicensed += nUsers;
            }
            if (GlobalVars.bSubscriptionVerifiedAtServer)
                nLicensed += GlobalVars.nSubscriptionUserCountVerifiedAtServer;
            return nLicensed;
        }

        /// <summary>
        /// The latest expiry of the verified codes; DateTime.MinValue (already expired) when
        /// none verifies.
        /// </summary>
        public DateTime GetExpires()
        {
            DateTime Latest = DateTime.MinValue;
            foreach (string sCode in ReadCodes())
            {
                int nUsers;
                DateTime Expires;
                if (TryReadCode(sCode, out nUsers, out Expires) && Expires > Latest)
                    Latest = Expires;
            }
            return Latest;
        }

        /// <summary>
        /// True when the licensed users cover the active users. Otherwise false, with the counts
        /// (or the error that stopped the count) appended to sInfo.
        /// </summary>
        public bool CheckSufficientLicenses(ref string sInfo)
        {
            string sDetail;
            try
            {
                int nLicensed = GetLicensedUserCount();
                int nActive = GetGlobalUserSet(false).GetNumActiveUsers();
                if (nActive <= nLicensed)
                    return true;
                sDetail = "Licenses: " + nLicensed.ToString() + "\r\nActive users: " + nActive.ToString();
            }
            catch (Exception Ex)
            {
                sDetail = "The licenses could not be checked: " + Ex.Message;
            }
            if (!string.IsNullOrEmpty(sInfo))
                sInfo += "\r\n\r\n";
            sInfo += sDetail;
            return false;
        }

        /// <summary>
        /// True while a verified trial licence is in force. No trial licence can be verified here,
        /// so this is false with no expiration date (DateTime.MinValue).
        /// </summary>
        public bool GetTrialExpirationDate(ref bool bTrialExpired, ref DateTime TrialExpiration)
        {
            bTrialExpired = false;
            TrialExpiration = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Stores a code (trimmed) and returns its GUID; an already stored code returns the
        /// existing GUID. Empty code or a failed insert returns "". Storing a code does not make
        /// it valid.
        /// </summary>
        public string AddNewCode(string sCode)
        {
            sCode = (sCode ?? "").Trim();
            if (sCode.Length == 0)
                return "";

            ReadCodes();
            DataTable Table = Tables[sDbTable];
            if (Table != null)
            {
                foreach (DataRow Row in Table.Rows)
                {
                    if (string.Equals(Row["Code"].ToString().Trim(), sCode, StringComparison.OrdinalIgnoreCase))
                        return Row["GUID"].ToString();
                }
            }

            string sGuid = Guid.NewGuid().ToString();
            try
            {
                using (OleDbConnection Cn = new OleDbConnection(GlobalVars.sSQLConnect))
                using (OleDbCommand Cmd = new OleDbCommand("INSERT INTO Licenses ([GUID], [Code]) VALUES (?, ?)", Cn))
                {
                    Cmd.Parameters.AddWithValue("GUID", sGuid);
                    Cmd.Parameters.AddWithValue("Code", sCode);
                    Cn.Open();
                    Cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                return "";
            }
            GlobalVars.GlobalLicenseSet = null;
            return sGuid;
        }

        /// <summary>
        /// The most recently added stored code as entered, or "" when none is stored. Only the
        /// subscription server can tell whether it is a subscription code.
        /// </summary>
        public string GetMostRecentSubscriptionCodeWithDashes()
        {
            List<string> Codes = ReadCodes();
            if (Codes.Count == 0)
                return "";
            return Codes[Codes.Count - 1];
        }

        public string GetSubscriptionDomainUrl()
        {
            return "https://www.account-portal.example";
        }

        /// <summary>
        /// Asks the subscription server for the subscription's user count. The server cannot be
        /// reached from here: this always refuses, with bOk false (no answer), no users, and the
        /// session's subscription state set to not connected and not verified.
        /// </summary>
        public bool CheckSufficientSubscriptionLicensesFromSubscriptionService(ref bool bOk, ref string sMssg, ref int nSubscriptionUsers)
        {
            string sUrl = GetSubscriptionDomainUrl();
            GlobalVars.bSubscriptionConnectedToServer = false;
            GlobalVars.bSubscriptionVerifiedAtServer = false;
            GlobalVars.nSubscriptionUserCountVerifiedAtServer = 0;
            GlobalVars.sSubscriptionCodeVerifiedAtServer = "";
            GlobalVars.sSubscriptionServerConnectionError = "The subscription server " + sUrl + " cannot be reached.";
            GlobalVars.sSubscriptionCodeStatus = "Not verified";
            GlobalVars.sSubscriptionCodeReason = GlobalVars.sSubscriptionServerConnectionError;

            bOk = false;
            nSubscriptionUsers = 0;
            sMssg = "The subscription could not be verified: " + GlobalVars.sSubscriptionServerConnectionError;
            return false;
        }
    }
}
