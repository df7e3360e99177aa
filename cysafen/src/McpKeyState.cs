using System;
using System.Data.OleDb;

namespace cysafen
{
    /// <summary>
    /// One MCP key record.
    /// </summary>
    public class McpKeyInfo
    {
        /// <summary>
        /// String fields default to "" so an unfilled record never holds null text.
        /// </summary>
        public string Guid = "";
        public string UserID = "";
        public string UserName = "";
        public bool Active;
        public bool CanWrite;
        public bool Expired;
        public string IssuedByUserID = "";
        /// <summary>
        /// Null means no value. McpDb.Date maps DBNull and unconvertible values to null.
        /// </summary>
        public System.Nullable<DateTime> Created;
        public System.Nullable<DateTime> ExpiresAt;
        public System.Nullable<DateTime> LastUsed;
        public string Label = "";
        public string Prefix = "";
        public int TraceLevel;
        public string ExclusionFlags = "";
    }

    /// <summary>
    /// Shared validation rules for key management. Plain static helpers with no form/UI coupling.
    /// </summary>
    public static class McpKeyRules
    {
        /// <summary>
        /// True when the active login is a real, known user.
        /// </summary>
        public static bool CallerIsKnown(GlobalVars gv, UserLogin Caller)
        {
            // Rejects a null context, null caller or empty id before any user lookup runs.
            if (gv == null || Caller == null || String.IsNullOrEmpty(Caller.sUserId))
                return false;

            return new BaseDataSet(gv).GetUserSet(Caller.sUserId, false) != null;
        }

        /// <summary>True when the caller is a superuser administrator - the only tier that may
        /// issue keys for other users or view/revoke any key.</summary>
        public static bool IsSuperuserAdmin(UserLogin Caller)
        {
            return Caller != null && Caller.bAdmin && Caller.bSuperuser;
        }

        /// <summary>
        /// True when a user exists, is active, is a person (not a group), is human resources (not
        /// material/machine), may log in, and holds the Access to AI right.
        /// The single source of the target-eligibility definition.
        /// </summary>
        public static bool TargetEligible(GlobalVars gv, string sUserId, out UserSet User, out string sReason)
        {
            User = null;
            sReason = "";

            if (String.IsNullOrEmpty(sUserId))
            {
                sReason = "No user was chosen.";
                return false;
            }

            // Checked first so a failed read of the user list reports its own reason, not "does
            // not exist".
            if (new BaseDataSet(gv).GetGlobalUserSet(false) == null)
            {
                sReason = "The user list could not be read.";
                return false;
            }

            // The checks run in a fixed order, and the first failing one sets sReason. For
            // example, an inactive group reports "not active".
            UserSet Target = new BaseDataSet(gv).GetUserSet(sUserId, true);
            if (Target == null)
            {
                sReason = "That user does not exist.";
                return false;
            }
            if (!Target.IsActive())
            {
                sReason = "The user is not active.";
                return false;
            }
            if (Target.IsGroup())
            {
                sReason = "A workgroup cannot have a key.";
                return false;
            }
            // Human resources only - material and machine resources cannot have a key.
            if (!Target.IsHumanResource())
            {
                sReason = "Only a person can have a key, not a material or machine.";
                return false;
            }
            if (!Target.CanLogIn())
            {
                sReason = "Login is not enabled for this user.";
                return false;
            }
            if (!Target.HasRight(UserSet.UR_AI_ACCESS))
            {
                sReason = "The user does not hold the \"Access to AI\" right.";
                return false;
            }

            // User is set only here, so it stays null on every false return.
            User = Target;
            return true;
        }

        /// <summary>
        /// Whether the caller may issue (create) a key for the target, and if so that target's
        /// canonical GUID. Administrators only; a superuser may issue for anyone while a plain
        /// administrator may issue only for themselves.
        /// </summary>
        public static bool CanIssue(GlobalVars gv, UserLogin Caller, string sTargetUserId,
            out string sTargetCanonicalId, out string sError)
        {
            sTargetCanonicalId = "";
            sError = "";

            if (!CallerIsKnown(gv, Caller))
            {
                sError = "You are not signed in as a known user.";
                return false;
            }
            // Runs after CallerIsKnown, so an unknown caller gets the sign-in error even if bAdmin
            // is set.
            if (!Caller.bAdmin)
            {
                sError = "Only administrators can create MCP keys.";
                return false;
            }
            // Ids that differ only in case count as the caller's own, so a plain administrator may
            // issue for them.
            if (!String.Equals(Caller.sUserId, sTargetUserId, StringComparison.OrdinalIgnoreCase)
                && !IsSuperuserAdmin(Caller))
            {
                sError = "Only a superuser administrator can create a key for another user.";
                return false;
            }

            // Make sure the global user list is loaded before the target lookup.
            new BaseDataSet(gv).GetGlobalUserSet(true);

            // On failure, sError carries TargetEligible's reason unchanged.
            UserSet Target;
            if (!TargetEligible(gv, sTargetUserId, out Target, out sError))
                return false;

            // Returns the stored GUID rather than sTargetUserId, which matched only
            // case-insensitively and may differ in casing.
            sTargetCanonicalId = Target.GetGUID();
            return true;
        }

        /// <summary>
        /// Whether the caller may view or revoke a given key: a superuser may manage any key, while
        /// any other administrator may manage only their own.
        /// </summary>
        public static bool CanManage(UserLogin Caller, string sKeyUserId)
        {
            // Guards against an empty caller id matching an empty sKeyUserId, since
            // String.Equals("", "") is true.
            if (Caller == null || String.IsNullOrEmpty(Caller.sUserId))
                return false;

            if (IsSuperuserAdmin(Caller))
                return true;

            // Comparison ignores case, as in CanIssue.
            return String.Equals(Caller.sUserId, sKeyUserId, StringComparison.OrdinalIgnoreCase);
        }
    }
}
