using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.DirectoryServices;
using System.Text.Json;
using System.Linq;

namespace cysafen
{
    /// <summary>
    /// Class UserSet encapsulates all users in the database as well as
    /// user groups in the database.  There is no difference in UserSet between
    /// a single user and a user group, the only difference being that a user
    /// group has a flag set in the database that says it is a user goup.
    /// </summary>
    public partial class UserSet : BaseDataSet
    {
        /// <summary>
        /// Determine number of timers running for the user.  Timers can only run
        /// for enabled users, so a check for that must have been performed before
        /// calling this function.
        /// </summary>
        /// <returns>Number of active timers for the user</returns>
        public int GetNumTimersRunning() {
            TaskSet Tasks = new TaskSet(this.GlobalVars);
            return Tasks.GetNumTimersRunning(GetGUID());
        }

        /// <summary>
        /// Immediately turn off timing for the user when asked to.  This happens in the GUI thread.
        /// </summary>
        /// <param name="obj">If bool is false and a timer is running, stop it</param>
        public void SetTimerRunning(object obj) {
            // See if a timer is already running
            bool bSetTimerRunning = Globals.StringToBool(obj);
            string sTaskId = "";
            TaskSet Tasks = new TaskSet(this.GlobalVars);
            // The running task is queried even when a timer is being turned on, but only a stop
            // request acts on it; a true value changes nothing.
            bool bIsRunning = Tasks.QueryTimingTask(GetGUID(), ref sTaskId);
            if (!bSetTimerRunning) {
                if (bIsRunning) {
                    // We are stopping a timer that was already running
                    Tasks.StopTimer();
                }
            }
        }

        /// <summary>
        /// Set up the QBInclude flag
        /// </summary>
        /// <param name="obj">An object returned from StringToBool</param>
        public void SetQBInclude(object obj) {
            bool bQBInclude = Globals.StringToBool(obj);
            SetValue("QBInclude", bQBInclude ? "1" : "0");
        }

        public string GetHoursTodayAsString() {
            // "F2" gives two decimals with the current culture's separator, so 7.5 hours becomes
            // "7.50".
            return QueryHoursToday().ToString("F2");
        }

        public string GetHoursThisWeekAsString() {
            return QueryHoursThisWeek().ToString("F2");
        }

        public string GetHoursLastWeekAsString() {
            return QueryHoursLastWeek().ToString("F2");
        }

        /// <summary>
        /// If the logged-in username changed during this operation, the user will need to restart.
        /// </summary>
        /// <returns>true if the user should restart</returns>
        public override bool RestartRequiredOnRecentChange()
        {
            return bRestartForLoggedInUserChange;
        }

        public override string GetDisplayName()
        {
            if (!IsGroup())
                return sUserDisplayName;
            return sGroupDisplayName;
        }

        public override string GetDisplayDesc()
        {
            if (!IsGroup())
                return sUserDisplayDesc;
            return sGroupDisplayDesc;
        }

        public override string GetImageName()
        {
            // A selection of more than one record shows the plain enabled-user image, with no
            // group or status checks.
            if (GetNumRecords() > 1)
                return sEnabledUserImageName;

            // The choice is cached in sImageName, which GetImageNameByActiveStatus returns for
            // active records, so that method reflects the last call made here.
            if (IsGroup())
                sImageName = IsTopLevelGroup() ? sTopGroupImageName : sWorkgroupImageName;
            else {
                sImageName = IsActive() ? sEnabledUserImageName : sDisabledUserImageName;
                // Later checks override earlier ones. The logged-in user image replaces the active
                // or disabled one, and a machine or materials flag replaces both.
                if (GlobalVars.UserLogin != null && GlobalVars.UserLogin.sUserId == GetGUID())
                    sImageName = sLoggedInUserImageName;
                // Display as a machine or materials record if it is one
                if (IsMachine())
                    sImageName = Images.RECORD_MACHINE_ENABLED;
                else if(IsMaterials())
                    sImageName = Images.RECORD_MATERIALS_ENABLED;
            }

            return sImageName;
        }

        public override string GetImageNameByActiveStatus(bool bActive)
        {
            // Active records reuse the image cached by the last GetImageName call, while inactive
            // ones get the disabled-user image.
            if (bActive)
                return sImageName;
            return Images.RECORD_USER_DISABLED;
        }

        /// <summary>
        /// Get the current password
        /// </summary>
        public string GetPassword() {
            string sUnencryptedPassword = "";
            string sPassword = GetValue("WkgpBitmask");
            Globals.DecryptText(ref sPassword, ref sUnencryptedPassword);
            return sUnencryptedPassword;
        }

        /// <summary>
        /// Set the password.  It is stored encrypted.
        /// </summary>
        /// <param name="sPassword">unencrypted password to encrypt and store</param>
        public void SetPassword(string sPassword) {
            // The old password must be read before the new one is written, because it decides
            // below whether grants are revoked.
            string sOldPassword = GetPassword();

            string sEncryptedPassword = Globals.EncryptText(0, sPassword);
            SetValue("WkgpBitmask", sEncryptedPassword);

            // Grants are revoked only when a non-empty password is replaced by a different one.
            // Setting the first password, or entering the same one again, keeps them. A null new
            // password compares as empty, so clearing an existing password also revokes. The
            // comparison is case-sensitive.
            if (!String.IsNullOrEmpty(sOldPassword) &&
                !string.Equals(sOldPassword, sPassword ?? "", StringComparison.Ordinal)) {
                McpOAuthStore.RevokeGrantsOfUser(GlobalVars, GetGUID());
            }
        }

        /// <summary>
        /// Determine if a password is strong enough.
        ///  It must be at least 8 characters long
        ///  It must contain at least one number, one alpha, and one symbol
        ///  It is case sensitive
        ///  It can't contain the username
        /// </summary>
        /// <param name="sUsername">Username corresponding to the password that will be checked</param>
        /// <param name="sPassword">Password to check</param>
        public static bool IsStrongPassword(string sUsername, string sPassword, out string sPasswordError) {
            int nMinPassLen = 8;
            // The error text is assigned before any check so that every false return carries it.
            // It is cleared only when all checks pass.
            sPasswordError = "Passwords must be at least " + nMinPassLen.ToString() +
                " characters long, and contain at least one alpha, one numeric, and one punctuation or symbol character. Cannot contain the username.";
            if (String.IsNullOrEmpty(sPassword))
                return false;
            if (sPassword.Length < nMinPassLen)
                return false;
            // Letters and numbers are tested by Unicode category, so non-Latin letters and digits
            // also satisfy these rules.
            if (!sPassword.Any(char.IsLetter))
                return false;
            if (!sPassword.Any(char.IsNumber))
                return false;
            // Punctuation or a symbol is enough. "Abcdefg1" fails here, while "Abcdefg1!" passes.
            if (!sPassword.Any(char.IsPunctuation) && !sPassword.Any(char.IsSymbol))
                return false;
            // The username test ignores case, so for user "bob" the password "xBOB2024!" is
            // rejected. An empty username skips this rule.
            if (!String.IsNullOrEmpty(sUsername) && sPassword.IndexOf(sUsername, StringComparison.OrdinalIgnoreCase) >= 0)
                return false;

            sPasswordError = "";
            return true;
        }

        /// <summary>
        /// Get the current LDAP identifier, if there is one
        /// </summary>
        /// <returns>LDAP identifier, or empty string</returns>
        public string GetLdap() {
            return GetValue("AuthLdap");
        }

        /// <summary>
        /// Update the current LDAP identifier
        /// </summary>
        public void SetLdap(string sLdap) {
            SetValue("AuthLdap", sLdap);
        }

        /// <summary>
        /// Set a temporary field in StGlobals that indicates what value the password should be set to.
        /// This temporary value will be picked up later by SetConfirmPasswordProperty.
        /// The reason for this is that set functions for this class will only correctly work when the
        /// the currently selected record is the user record, however, in the case of the password,
        /// two fields are supplied in the dialog (password, and confirm password).  No way to predict
        /// which will come first, and no way to be sure the logged in user record is selected.  So,
        /// the SetPasswordProperty first sets a flag in StGlobals which SetConfirmPasswordProperty
        /// looks for, only storing if both match.
        /// </summary>
        /// <param name="obj">The new password</param>
        public void SetPasswordProperty(object obj) {
            // Only string values are held as pending; anything else leaves the pending password
            // unchanged.
            if (obj is string sPassword)
                GlobalVars.sSetPassword = sPassword;
        }

        /// <summary>
        /// Confirm and set the new password.  See comments above.  This routine is the one which
        /// will actually check the global path that says the new value for the user password, and
        /// compare it to the parameter that let's us know that two passwords were supplied in the dialog,
        /// and they match.  If they don't, then we don't set.
        /// </summary>
        public void SetConfirmPasswordProperty(object obj) {
            // The password is stored only when the confirm value arrives after the password and
            // equals it exactly. The pending value is cleared on every call, whether it matched or
            // not, so a mismatched pair must both be entered again.
            if (obj is string sConfirmPassword && sConfirmPassword == GlobalVars.sSetPassword)
                SetPassword(sConfirmPassword);
            GlobalVars.sSetPassword = "";
        }

        /// <summary>
        /// Retrieve the password formatted for a properties display
        /// Some help is in the SetPassword and SetConfirmPassword routines.  The password is never
        /// stored in the database without encryption, and it is never displayed, only a mask
        /// that shows a password is set.
        /// </summary>
        public string GetPasswordAsPropertyText() {
            // While a new password is pending, the mask shows even if no password is stored yet.
            if (!String.IsNullOrEmpty(GlobalVars.sSetPassword))
                return "XXXXXXXXXXXXXXXXXXXX";
            if (String.IsNullOrEmpty(GetPassword()))
                return "";
            return "XXXXXXXXXXXXXXXXXXXX";
        }

        /// <summary>
        /// Retrieve the confirm password formatted for a properties display
        /// Some help is in the SetPassword and SetConfirmPassword routines.  The password is never
        /// stored in the database without encryption, and it is never displayed, only a mask
        /// that shows a password is set.
        /// </summary>
        public string GetConfirmPasswordAsPropertyText() {
            // Unlike the password field, a pending value is not considered here; only the stored
            // password decides the mask.
            if (String.IsNullOrEmpty(GetPassword()))
                return "";
            return "XXXXXXXXXXXXXXXXXXXX";
        }

        /// <summary>
        /// Return the timesheet manager for this userset.  Start at the user's
        /// manager and keep going up the chain of managers until one is an
        /// administrator with the right to approve timesheets.
        /// </summary>
        /// <param name="sUserId">GUID of userset to find managers for</param>
        /// <returns>The manager's guid, or empty</returns>
        /// <remarks>If no manager is found by going up the chain of managers, then
        /// return an empty string.</remarks>
        public string GetTimesheetManagerId(string sUserId) {
            // The walk follows ManagerID upward and returns the first manager who is both flagged
            // Admin and holds UR_TS_APPR. It ends with "" at a user who has no manager or is their
            // own manager, compared ignoring case.
            string sManagerId = GetValue(sUserId, "ManagerID");
            if (sManagerId.Length == 0 || String.Compare(sManagerId, sUserId, true) == 0)
                return "";
            if (Globals.StringToBool(GetValue(sManagerId, "Admin")) && HasRight(sManagerId, UR_TS_APPR))
                return sManagerId;
            // We aren't done yet, maybe the managers manager has enough right
            return GetTimesheetManagerId(sManagerId);
        }

        /// <summary>
        /// Used in cascading properties, retrieve the submit date for the timesheet.
        /// </summary>
        /// <param name="DisplayOptions">DisplayOptions object determines the date range</param>
        /// <returns>true if submitted, false if not</returns>
        public bool GetTimesheetSubmitted(BaseDisplayOptions DisplayOptions, out string sDisplayText) {
            sDisplayText = "";
            // If no date range string, must be looking at the current week
            DateTime TsStart, TsEnd;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "NO_DBCOLM", out TsStart, out TsEnd);
            // When both years are before 1970, the filter gave no date range. The fallback is the
            // current week for the logged-in user's week start. It is replaced by the timesheet
            // grid's own dates when the grid has them, and by the pay period when one is selected.
            if (TsStart.Year < 1970 && TsEnd.Year < 1970) {
                TsStart = Globals.ThisWeek(GlobalVars.UserLogin.WeekStart);
                TsEnd = TsStart.AddDays(7);
                if (DisplayOptions is TimesheetGridDisplayOptions ts) {
                    if (ts.TimesheetStartDate.Year > 1970) {
                        TsStart = ts.TimesheetStartDate;
                        TsEnd = ts.TimesheetEndDate;
                        // If there is a pay period selected, adjust the start and stop date
                        // to match the pay period instead
                        PayPeriodSet pp = DisplayOptions.IsInPayPeriod();
                        if (pp != null) {
                            TsStart = pp.GetStartDate();
                            TsEnd = pp.GetEndDate();
                        }
                    }
                }
            }

            // Query for the submit date
            string sGuid = "";
            bool bTimesheetSubmitted = false;
            int nTimesheetState = 0;
            int nRejectedState = 0;
            bool bTimesheetIsInvoiced = false;
            string sApprovedByUserId = "";
            string sRejectedByUserId = "";
            string sApprovedByUsername = "";
            string sRejectedByUserName = "";
            string sApprovedAction = "";
            string sWorkflowStatus = "";
            string sUserID = GetGUID();
            TimesheetSet tEmpSet = new TimesheetSet(GlobalVars);
            // The timesheet is chosen by its start date and user alone.
            tEmpSet.GetStatus(TsStart, sUserID, true, out sGuid, ref bTimesheetSubmitted, ref nTimesheetState, ref nRejectedState, ref bTimesheetIsInvoiced,
                ref sRejectedByUserId, ref sRejectedByUserName, ref sApprovedByUserId, ref sApprovedByUsername, ref sApprovedAction, ref sWorkflowStatus);
            if (bTimesheetSubmitted) {
                // The submit date is read from the timesheet record whose GUID came back from the
                // status lookup.
                string sSubmitDate = GetTimesheetSet(sGuid, false).GetValueAsDateTime("SubmitDate").ToShortDateString();
                sDisplayText = "Timesheet was submitted on " + sSubmitDate;
            }

            return bTimesheetSubmitted;
        }

        /// <summary>
        /// Used in cascading properties, retrieve the approval date for the timesheet.
        /// </summary>
        /// <param name="DisplayOptions">DisplayOptions object determines the date range</param>
        /// <returns>true if approved, false if not</returns>
        public bool GetTimesheetHoursApproved(BaseDisplayOptions DisplayOptions, out string sDisplayText) {
            sDisplayText = "";
            // If no date range string, must be looking at the current week
            DateTime TsStart, TsEnd;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "NO_DBCOLM", out TsStart, out TsEnd);
            if (TsStart.Year < 1970 && TsEnd.Year < 1970) {
                TsStart = Globals.ThisWeek(GlobalVars.UserLogin.WeekStart);
                TsEnd = TsStart.AddDays(7);
                if (DisplayOptions is TimesheetGridDisplayOptions ts) {
                    if (ts.TimesheetStartDate.Year > 1970) {
                        TsStart = ts.TimesheetStartDate;
                        TsEnd = ts.TimesheetEndDate;
                        // If there is a pay period selected, adjust the start and stop date
                        // to match the pay period instead
                        PayPeriodSet pp = DisplayOptions.IsInPayPeriod();
                        if (pp != null) {
                            TsStart = pp.GetStartDate();
                            TsEnd = pp.GetEndDate();
                        }
                    }
                }
            }

            // Query for the approval date
            string sGuid = "";
            bool bTimesheetSubmitted = false;
            int nTimesheetState = 0;
            int nRejectedState = 0;
            bool bTimesheetIsInvoiced = false;
            string sApprovedByUserId = "";
            string sRejectedByUserId = "";
            string sApprovedByUsername = "";
            string sRejectedByUserName = "";
            string sApprovedAction = "";
            string sWorkflowStatus = "";
            string sUserID = GetGUID();
            TimesheetSet tEmpSet = new TimesheetSet(GlobalVars);
            // State 1 is what this reports as hours approved; GetTimesheetExpensesApproved checks
            // state 2 from the same lookup.
            bool bTimesheetApproved = 
                tEmpSet.GetStatus(TsStart, sUserID, true, out sGuid, ref bTimesheetSubmitted, ref nTimesheetState, ref nRejectedState, ref bTimesheetIsInvoiced,
                    ref sRejectedByUserId, ref sRejectedByUserName, ref sApprovedByUserId, ref sApprovedByUsername, ref sApprovedAction, ref sWorkflowStatus) &&
                nTimesheetState == 1;
            if (bTimesheetApproved) {
                string sApprovedByUsername2 = GetTimesheetSet(sGuid, false).GetApprovedByUserName();
                sDisplayText = "Timesheet was approved by " + sApprovedByUsername2;
            }

            return bTimesheetApproved;
        }

        /// <summary>
        /// Used in cascading properties, retrieve the approval date for the timesheet.
        /// </summary>
        /// <param name="DisplayOptions">DisplayOptions object determines the date range</param>
        /// <returns>true if approved, false if not</returns>
        public bool GetTimesheetExpensesApproved(BaseDisplayOptions DisplayOptions, out string sDisplayText) {
            sDisplayText = "";
            // If no date range string, must be looking at the current week
            DateTime TsStart, TsEnd;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "NO_DBCOLM", out TsStart, out TsEnd);
            if (TsStart.Year < 1970 && TsEnd.Year < 1970) {
                TsStart = Globals.ThisWeek(GlobalVars.UserLogin.WeekStart);
                TsEnd = TsStart.AddDays(7);
                if (DisplayOptions is TimesheetGridDisplayOptions ts) {
                    if (ts.TimesheetStartDate.Year > 1970) {
                        TsStart = ts.TimesheetStartDate;
                        TsEnd = ts.TimesheetEndDate;
                        // If there is a pay period selected, adjust the start and stop date
                        // to match the pay period instead
                        PayPeriodSet pp = DisplayOptions.IsInPayPeriod();
                        if (pp != null) {
                            TsStart = pp.GetStartDate();
                            TsEnd = pp.GetEndDate();
                        }
                    }
                }
            }

            // Query for the approval date
            string sGuid = "";
            bool bTimesheetSubmitted = false;
            int nTimesheetState = 0;
            int nRejectedState = 0;
            bool bTimesheetIsInvoiced = false;
            string sApprovedByUserId = "";
            string sRejectedByUserId = "";
            string sApprovedByUsername = "";
            string sRejectedByUserName = "";
            string sApprovedAction = "";
            string sWorkflowStatus = "";
            string sUserID = GetGUID();
            TimesheetSet tEmpSet = new TimesheetSet(GlobalVars);
            // State 2 is what this reports; the hours variant checks state 1.
            bool bTimesheetApproved =
                tEmpSet.GetStatus(TsStart, sUserID, true, out sGuid, ref bTimesheetSubmitted, ref nTimesheetState, ref nRejectedState, ref bTimesheetIsInvoiced,
                    ref sRejectedByUserId, ref sRejectedByUserName, ref sApprovedByUserId, ref sApprovedByUsername, ref sApprovedAction, ref sWorkflowStatus) &&
                nTimesheetState == 2;
            if (bTimesheetApproved) {
                string sApprovedByUsername2 = GetTimesheetSet(sGuid, false).GetApprovedByUserName();
                sDisplayText = "Timesheet was approved by " + sApprovedByUsername2;
            }

            return bTimesheetApproved;
        }

        /// <summary>
        /// Used in cascading properties, retrieve the rejection info for the timesheet.
        /// </summary>
        /// <param name="DisplayOptions">DisplayOptions object determines the date range</param>
        /// <returns>true if rejected, false if not</returns>
        public bool GetTimesheetRejected(BaseDisplayOptions DisplayOptions, out string sDisplayText) {
            sDisplayText = "";
            // If no date range string, must be looking at the current week
            DateTime TsStart, TsEnd;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "NO_DBCOLM", out TsStart, out TsEnd);
            if (TsStart.Year < 1970 && TsEnd.Year < 1970) {
                TsStart = Globals.ThisWeek(GlobalVars.UserLogin.WeekStart);
                TsEnd = TsStart.AddDays(7);
                if (DisplayOptions is TimesheetGridDisplayOptions ts) {
                    if (ts.TimesheetStartDate.Year > 1970) {
                        TsStart = ts.TimesheetStartDate;
                        TsEnd = ts.TimesheetEndDate;
                        // If there is a pay period selected, adjust the start and stop date
                        // to match the pay period instead
                        PayPeriodSet pp = DisplayOptions.IsInPayPeriod();
                        if (pp != null) {
                            TsStart = pp.GetStartDate();
                            TsEnd = pp.GetEndDate();
                        }
                    }
                }
            }

            // Query for the rejection info
            string sGuid = "";
            bool bTimesheetSubmitted = false;
            int nTimesheetState = 0;
            int nRejectedState = 0;
            bool bTimesheetIsInvoiced = false;
            string sApprovedByUserId = "";
            string sRejectedByUserId = "";
            string sApprovedByUsername = "";
            string sRejectedByUserName = "";
            string sApprovedAction = "";
            string sWorkflowStatus = "";
            string sUserID = GetGUID();
            TimesheetSet tEmpSet = new TimesheetSet(GlobalVars);
            // Any nonzero rejected state counts as rejected, whatever the approval state.
            bool bTimesheetRejected =
                tEmpSet.GetStatus(TsStart, sUserID, true, out sGuid, ref bTimesheetSubmitted, ref nTimesheetState, ref nRejectedState, ref bTimesheetIsInvoiced,
                    ref sRejectedByUserId, ref sRejectedByUserName, ref sApprovedByUserId, ref sApprovedByUsername, ref sApprovedAction, ref sWorkflowStatus) &&
                nRejectedState != 0;
            if (bTimesheetRejected) {
                TimesheetSet tSet = GetTimesheetSet(sGuid, false);
                string sRejectedByUsername = tSet.GetRejectedByUserName();
                string sNotes = tSet.GetValue("Notes");
                sDisplayText = "Timesheet was rejected by " + sRejectedByUsername;
                // Notes are appended in parentheses only when something remains after trimming, as
                // in "Timesheet was rejected by <name> (missing Friday)".
                if (!string.IsNullOrEmpty(sNotes.Trim()))
                    sDisplayText += " (" + sNotes.Trim() + ")";
            }

            return bTimesheetRejected;
        }

        /// <summary>
        /// Used in cascading properties, retrieve the approval history for the timesheet.
        /// </summary>
        /// <param name="DisplayOptions">DisplayOptions object determines the date range</param>
        /// <returns>approval history, or empty</returns>
        public string GetTimesheetApprovalHistory(BaseDisplayOptions DisplayOptions, out string sDisplayText) {
            sDisplayText = "";
            // If no date range string, must be looking at the current week
            DateTime TsStart, TsEnd;
            // This reads the "Timesheet approval dates" filter, not "Date range" like the other
            // status getters.
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Timesheet approval dates"), "NO_DBCOLM", out TsStart, out TsEnd);
            if (TsStart.Year < 1970 && TsEnd.Year < 1970) {
                TsStart = Globals.ThisWeek(GlobalVars.UserLogin.WeekStart);
                TsEnd = TsStart.AddDays(7);
                if (DisplayOptions is TimesheetGridDisplayOptions ts) {
                    if (ts.TimesheetStartDate.Year > 1970) {
                        TsStart = ts.TimesheetStartDate;
                        TsEnd = ts.TimesheetEndDate;
                        // If there is a pay period selected, adjust the start and stop date
                        // to match the pay period instead
                        PayPeriodSet pp = DisplayOptions.IsInPayPeriod();
                        if (pp != null) {
                            TsStart = pp.GetStartDate();
                            TsEnd = pp.GetEndDate();
                        }
                    }
                }
            }

            // Query for the approval history
            string sGuid = "";
            bool bTimesheetSubmitted = false;
            int nTimesheetState = 0;
            int nRejectedState = 0;
            bool bTimesheetIsInvoiced = false;
            string sApprovedByUserId = "";
            string sRejectedByUserId = "";
            string sApprovedByUsername = "";
            string sRejectedByUserName = "";
            string sApprovedAction = "";
            string sWorkflowStatus = "";
            string sUserID = GetGUID();
            TimesheetSet tEmpSet = new TimesheetSet(GlobalVars);
            tEmpSet.GetStatus(TsStart, sUserID, true, out sGuid, ref bTimesheetSubmitted, ref nTimesheetState, ref nRejectedState, ref bTimesheetIsInvoiced,
                ref sRejectedByUserId, ref sRejectedByUserName, ref sApprovedByUserId, ref sApprovedByUsername, ref sApprovedAction, ref sWorkflowStatus);
            // The result is the approval action text from the status lookup, and sDisplayText is
            // left empty.
            return sApprovedAction;
        }

        public bool GetFilteredUserTimesheetSubmitted(BaseDisplayOptions DisplayOptions, out string sDisplayText) {
            sDisplayText = "";

            // The check runs on the user set chosen by the display filter, not on this record.
            // With no filtered set, the result is false and the text is empty.
            UserSet uFilteredUsers = DisplayOptions.GetFilteredUserSet(GlobalVars.UserLogin);
            return uFilteredUsers != null && uFilteredUsers.GetTimesheetSubmitted(DisplayOptions, out sDisplayText);
        }

        public bool GetFilteredUserTimesheetHoursApproved(BaseDisplayOptions DisplayOptions, out string sDisplayText) {
            sDisplayText = "";

            UserSet uFilteredUsers = DisplayOptions.GetFilteredUserSet(GlobalVars.UserLogin);
            return uFilteredUsers != null && uFilteredUsers.GetTimesheetHoursApproved(DisplayOptions, out sDisplayText);
        }

        public bool GetFilteredUserTimesheetExpensesApproved(BaseDisplayOptions DisplayOptions, out string sDisplayText) {
            sDisplayText = "";

            UserSet uFilteredUsers = DisplayOptions.GetFilteredUserSet(GlobalVars.UserLogin);
            return uFilteredUsers != null && uFilteredUsers.GetTimesheetExpensesApproved(DisplayOptions, out sDisplayText);
        }

        public bool GetFilteredUserTimesheetRejected(BaseDisplayOptions DisplayOptions, out string sDisplayText) {
            sDisplayText = "";

            UserSet uFilteredUsers = DisplayOptions.GetFilteredUserSet(GlobalVars.UserLogin);
            return uFilteredUsers != null && uFilteredUsers.GetTimesheetRejected(DisplayOptions, out sDisplayText);
        }

        /// <summary>
        /// The properties will go and look it up instead of allowing the user to type it
        /// in like a dummy.
        /// </summary>
        /// <param name="obj">Dummy, not a real value</param>
        /// <returns>Nothing</returns>
        public void SetTimesheetSubmitted(object obj, BaseDisplayOptions DisplayOptions) {
        }

        /// <summary>
        /// The properties will go and look it up instead of allowing the user to type it
        /// in like a dummy.
        /// </summary>
        /// <param name="obj">Dummy, not a real value</param>
        /// <returns>Nothing</returns>
        public void SetTimesheetHoursApproved(object obj, BaseDisplayOptions DisplayOptions) {
        }

        /// <summary>
        /// The properties will go and look it up instead of allowing the user to type it
        /// in like a dummy.
        /// </summary>
        /// <param name="obj">Dummy, not a real value</param>
        /// <returns>Nothing</returns>
        public void SetTimesheetExpensesApproved(object obj, BaseDisplayOptions DisplayOptions) {
        }

        /// <summary>
        /// The properties will go and look it up instead of allowing the user to type it
        /// in like a dummy.
        /// </summary>
        /// <param name="obj">Dummy, not a real value</param>
        /// <returns>Nothing</returns>
        public void SetTimesheetRejected(object obj, BaseDisplayOptions DisplayOptions) {
        }

        /// <summary>
        /// The properties will go and look it up instead of allowing the user to type it
        /// in like a dummy.
        /// </summary>
        /// <param name="obj">Dummy, not a real value</param>
        /// <returns>Nothing</returns>
        public void SetTimesheetApprovalHistory(object obj, BaseDisplayOptions DisplayOptions) {
        }

        /// <summary>
        /// Get all of the user guid's in the UserSet
        /// </summary>
        /// <returns>ArrayList of the user guid's</returns>
        public ArrayList GetAllUsersAndGroups() {
            // Build an array of the user guid's
            ArrayList UserGuids = new ArrayList();
            DataTable dtUsers = Tables["Users"];
            if (dtUsers == null)
                return UserGuids;
            // Disabled users are left out, while groups are kept whether active or not. A GUID
            // that appears twice is listed once, in table order.
            foreach (DataRow drUsers in dtUsers.Rows) {
                string _User = drUsers["User"].ToString();
                string GUID = drUsers["GUID"].ToString();
                string Active = drUsers["Active"].ToString();
                bool bWorkgroup = Globals.StringToBool(drUsers["Workgroup"].ToString());

                // Skip users who are disabled, unless they are groups,
                // groups are always included
                if (Globals.StringToBool(Active) || bWorkgroup) {
                    if (UserGuids.IndexOf(GUID) < 0)
                        UserGuids.Add(GUID);
                }
            }

            return UserGuids;
        }

        /// <summary>
        /// Determine if sUserId is a member of any group in GroupAndUserGuids
        /// </summary>
        /// <param name="sUserId">GUID of the user to test</param>
        /// <param name="GroupAndUserGuids">GUIDs of the users and groups to test against</param>
        /// <returns>true if the user is one of them or a member of one of the groups</returns>
        public bool IsThisUserInAnyGroup(string sUserId, List<string> GroupAndUserGuids) {
            DataTable dtUsers = Tables["Users"];
            // When no user rows are loaded, every user counts as a member, so visibility checks
            // pass.
            if (dtUsers == null || dtUsers.Rows == null || dtUsers.Rows.Count == 0)
                return true;
            // The parent is looked up once, and each group walk starts there, because a direct
            // match on the user itself is handled first. Comparisons here are case-sensitive.
            string sParentGuid = GetParentId(sUserId);
            var Count = GroupAndUserGuids.Count;
            for (var i = 0; i < Count; i++) {
                string sObject = GroupAndUserGuids[i];
                // If the userid to test is the same as this user or user group, then can use this object
                if (String.Compare(sObject, sUserId, false) == 0)
                    return true;
                // If this is a user group, test if the user to test is a member of this group
                if (IsGroup(sObject)) {
                    string sGuid = sObject;
                    for (sGuid = sParentGuid; sGuid != null && sGuid.Length > 0; sGuid = GetParentId(sGuid)) {
                        if (String.Compare(sGuid, sObject, false) == 0) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determine if sUserId should see an object with sObjectId as a user.
        /// </summary>
        /// <param name="sObjectId">GUID of the object</param>
        /// <param name="sUserId">GUID of the user to test</param>
        /// <returns>true, if the user can see this object</returns>
        public bool IsObjectAvailableToUser(string sObjectId, string sUserId) {
            // A blank user id, or a user without UR_USR_ASSIGN, sees every object. Only users
            // holding that right are limited to their assignments.
            if (String.IsNullOrEmpty(sUserId))
                return true;
            if (!HasRight(sUserId, UR_USR_ASSIGN))
                return true;
            List<string> GroupAndUserIds = new List<string>();
            OrgObjectSet rs = new OrgObjectSet(GlobalVars);
            rs.QueryObjectAssignments(sObjectId, out GroupAndUserIds);
            return IsObjectAvailableToUser(sObjectId, sUserId, GroupAndUserIds);
        }

        /// <summary>
        /// Determine if sUserId should see an object with sObjectId as a user.
        /// </summary>
        /// <param name="sObjectID">GUID of the object</param>
        /// <param name="sUserID">GUID of the user to test</param>
        /// <param name="GroupAndUserIds">GUID of each user or group that this object belongs to</param>
        /// <returns>true, if the user can see this object</returns>
        public bool IsObjectAvailableToUser(string sObjectID, string sUserID, List<string> GroupAndUserIds) {
            // An object with no assignments is visible to everyone.
            if (GroupAndUserIds.Count == 0)
                return true;
            // A separately filled set is used so that the membership walk does not depend on which
            // rows this instance currently holds.
            UserSet UserSet = new UserSet(GlobalVars);
            UserSet.Fill();
            return UserSet.IsThisUserInAnyGroup(sUserID, GroupAndUserIds);
        }

        /// <summary>
        /// Determine if a user is among the users and groups assigned to the logged in user.
        /// </summary>
        /// <param name="sCheckUserId">GUID of the user to test</param>
        /// <returns>true, if the user is available to the logged in user</returns>
        public bool IsUserAvailableToLoggedInUser(string sCheckUserId) {
            UserSet uLoggedInUser = GetLoggedInUserSet();
            if (uLoggedInUser == null)
                return false;
            string sObjectId = uLoggedInUser.GetGUID();
            if (string.IsNullOrEmpty(sObjectId))
                return false;

            UserSet GlobalUserSet = GetGlobalUserSet(false);
            if (GlobalUserSet == null)
                return false;

            // Here the list holds what the logged-in user is assigned to. An empty list gives
            // false unless no user rows are loaded, unlike IsObjectAvailableToUser, where having
            // no assignments means visible.
            List<string> GroupAndUserIds = new List<string>();
            OrgObjectSet rs = new OrgObjectSet(GlobalVars);
            rs.QueryObjectAssignments(sObjectId, out GroupAndUserIds);
            return GlobalUserSet.IsThisUserInAnyGroup(sCheckUserId, GroupAndUserIds);
        }

        /// <summary>
        /// Determine if sUserId should see an object with sProjectID as a user.
        /// </summary>
        /// <param name="sProjectID">GUID of the project</param>
        /// <param name="sUserID">GUID of the user to test</param>
        /// <returns>true, if the user should see this project</returns>
        public bool IsUserAssignedToProject(string sProjectID, string sUserID) {
            return IsObjectAvailableToUser(sProjectID, sUserID);
        }

        /// <summary>
        /// Determine if sUserID should see the project with sProjectID, given the
        /// users and groups the project is assigned to.
        /// </summary>
        /// <param name="sProjectID">GUID of the project</param>
        /// <param name="sUserID">GUID of the user to test</param>
        /// <param name="GroupAndUserGuids">GUID of each user or group the project is assigned to</param>
        /// <returns>true, if the user should see this project</returns>
        public bool IsUserAssignedToProject(string sProjectID, string sUserID, List<string> GroupAndUserGuids) {
            return IsObjectAvailableToUser(sProjectID, sUserID, GroupAndUserGuids);
        }

        public void GetParentIds(string sUserId, ref List<string> UserIds) {
            string sParentId = GetParentId(sUserId);
            while (!String.IsNullOrEmpty(sParentId)) {
                // Stopping at a GUID already in the list ends the walk on a cycle in the parent
                // chain. It also stops at any GUID the caller put in beforehand.
                if (UserIds.IndexOf(sParentId) >= 0)
                    break;
                // Inserting at the front leaves the list ordered from the top of the chain down to
                // the direct parent.
                UserIds.Insert(0, sParentId);   // Add parents guids to list
                sParentId = GetParentId(sParentId);
            }
        }

        /// <summary>
        /// Determine if a user with guid sUserId is a member of the user group
        /// with guid sGroupGuid.
        /// </summary>
        /// <param name="sUserId">GUID of the user to test</param>
        /// <param name="sGroupGuid">GUID of group to test</param>
        /// <returns>true if user is member of group, false if not</returns>
        public bool IsAncestorOfUser(string sUserId, string sGroupGuid) {
            List<string> UserIds = new List<string>();
            GetParentIds(sUserId, ref UserIds);
            // The user's own GUID is not in the list, so a user is not their own ancestor. The
            // match is case-sensitive.
            return UserIds.IndexOf(sGroupGuid) >= 0;
        }

        /// <summary>
        /// Determine if a user with guid sUserGuid is a member of any user group
        /// in the GroupGuids array list.
        /// </summary>
        /// <param name="sUserGuid">GUID of the user to test</param>
        /// <param name="GroupIDs">GUIDs of groups to test</param>
        /// <returns>true if user is in one of the groups, false if not</returns>
        /// <remarks>
        /// This is optimized to be faster than IsUserInGroups
        /// </remarks>
        public bool IsAncestorOfUser(string sUserGuid, ArrayList GroupIDs) {
            // Build the list of guids on the path from sUserGuid to the top of the org chart
            List<string> UserIds = new List<string>();
            GetParentIds(sUserGuid, ref UserIds);

            // Go through the list of guids on the path to the top of the org chart,
            // testing each one for equality against the groups in the GroupIDs array.
            var Count = GroupIDs.Count;
            for (var i = 0; i < Count; i++) {
                string sGroupGuid = (string)GroupIDs[i];
                // Determine if group exists in parent array
                if (UserIds.IndexOf(sGroupGuid) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determine if user with guid sGuid is in one of the groups in the Groups array
        /// </summary>
        /// <param name="sGuid">User guid</param>
        /// <param name="Groups">Array of group guid's</param>
        /// <returns>true, if user is in one of the groups</returns>
        public bool IsUserInGroups(string sGuid, ArrayList Groups) {
            if (sGuid == null || sGuid.Length == 0)
                return false;
            // Loop until we find a match, or we walk the org chart to the top
            // First time through, sGuid is the user we are looking for.  Every
            // other time, we are walking the org chart look for the parent that
            // matches the user we are looking for
            for (string sOrgUserGuid = sGuid; sOrgUserGuid != null && sOrgUserGuid.Length > 0; sOrgUserGuid = GetParentId(sOrgUserGuid)) {
                // Compare with the requested list of groups
                int Count = Groups.Count;
                for (var i = 0; i < Count; i++) {
                    string sGroupOrUserGuid = (string)Groups[i];
                    // If on some level of the org chart, the parent is in the list of groups
                    // that we are looking for, then the user is in that group
                    if (String.Compare(sOrgUserGuid, sGroupOrUserGuid, true) == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine if user with guid sGuid is in one of the groups in the Groups array
        /// </summary>
        /// <param name="sGuid">User guid</param>
        /// <param name="Groups">Array of group guid's</param>
        /// <returns>true, if user is in one of the groups</returns>
        public bool IsUserInGroups_OLD_SLOW(string sGuid, ArrayList Groups) {
            if (sGuid == null || sGuid.Length == 0)
                return false;

            string _Guid = sGuid;
            int Count = Groups.Count;
            for (var i = 0; i < Count; i++) {
                string GuidToLookFor = (string)Groups[i];
                // First compare with the users guid
                if (String.Compare(_Guid, GuidToLookFor, true) == 0)
                    return true;

                // Maybe the user has a parent that matches, or some distant ancestor
                string sGuidParent = _Guid;
                while (sGuidParent.Length > 0) {
                    sGuidParent = GetParentId(sGuidParent);
                    if (sGuidParent == sGuid)
                        return false;   // Infinite loop protection

                    // Recursively look for this parent in the list
                    if (IsUserInGroups(sGuidParent, Groups))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine if any of the groups in Groups is an ancestor of
        /// the user with guid sGuid.
        /// </summary>
        /// <param name="sGuid">User guid</param>
        /// <param name="Groups">Array of group guid's</param>
        /// <returns>true, if any group is an ancestor of the user</returns>
        public bool IsParentOfGroups(string sGuid, ArrayList Groups) {
            // Go through all of the groups
            int Count = Groups.Count;
            for (var i = 0; i < Count; i++) {
                // Each group's chain is walked upward starting with the group itself, so this is
                // true when sGuid is one of the groups or sits above one of them.
                for (string sGuidParent = (string)Groups[i]; sGuidParent != null && sGuidParent.Length > 0; sGuidParent = GetParentId(sGuidParent)) {
                    // If we are in the list of child groups, then this user in this group
                    if (String.Compare(sGuid, sGuidParent, true) == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Return true if DisplayOptions user filter is all users, or this user is in the list
        /// of users.
        /// </summary>
        /// <param name="DisplayOptions">DisplayOptions to get the user filter from</param>
        /// <returns>true if this user is in the list of filter users</returns>
        public bool IsUserInFilterChoices(BaseDisplayOptions DisplayOptions) {
            if (DisplayOptions == null)
                return true;    // No filter, everyone is in the list
            string sFilterUserId = DisplayOptions.GetFilterValue("Users");
            // A blank filter or "All users", in any case, lets every record through.
            if (String.IsNullOrEmpty(sFilterUserId) || String.Compare(sFilterUserId, "All users", true) == 0)
                return true;    // No filter, everyone is in the list
            // An unknown filter id also lets every record through rather than hiding them all.
            if (GetUserSet(sFilterUserId, false) == null)
                return true;    // If the filter userid is not valid, make this userset available.
            if (String.Compare(GetGUID(), sFilterUserId, true) == 0)
                return true;    // This userset is the same as the filter userid
            UserSet GlobalUserSet = GetGlobalUserSet(false);
            List<string> GroupAndUserIds = new List<string>();
            GroupAndUserIds.Add(sFilterUserId);
            // Otherwise the record passes if it sits anywhere under the filter user or group.
            return GlobalUserSet.IsThisUserInAnyGroup(GetGUID(), GroupAndUserIds);
        }

        /// <summary>
        /// Retrieve the UserName given the userguid
        /// </summary>
        /// <param name="sUserGuid">GUID of user to find the name of</param>
        /// <returns>User name or null, indicating that the userguid is invalid</returns>
        public string FindUserNameByGuid(string sUserGuid) {
            DataTable dtUsers = Tables["Users"];
            if (dtUsers == null)
                return null;
            // An empty GUID gives "", while an unknown GUID or a missing table gives null, so
            // callers can tell the cases apart. The GUID match is case-sensitive.
            if (sUserGuid == null || sUserGuid.Length == 0)
                return "";
            foreach (DataRow drUsers in dtUsers.Rows) {
                string GUID = drUsers["GUID"].ToString();
                string _User = drUsers["User"].ToString();
                if (String.Compare(GUID, sUserGuid, false) == 0)
                    return _User;
            }
            return null;
        }

        /// <summary>
        /// Find a user guid by any field that might identify the user.  Also,
        /// return an empty string if the find username is not valid, but won't
        /// throw an error if the user can't be found.
        /// </summary>
        /// <param name="sFindUser">User to find an id for</param>
        /// <param name="bFindGroups">Return userid for groups as well</param>
        /// <returns>Guid or null if not found</returns>
        public string FindUserGuidByName(string sFindUser, bool bFindGroups) {
            if (string.IsNullOrEmpty(sFindUser))
                return "";
            // Input that is only blanks returns "" like empty input; null is kept for a missing
            // table or no match.
            sFindUser = sFindUser.Trim();
            if (string.IsNullOrEmpty(sFindUser))
                return "";
            DataTable dtUsers = Tables["Users"];
            if (dtUsers == null)
                return null;
            foreach (DataRow drUsers in dtUsers.Rows) {
                string GUID = drUsers["GUID"].ToString();
                string _User = drUsers["User"].ToString();
                string _Fullname = drUsers["Fullname"].ToString();
                string sEmployeeNum = drUsers["EmployeeNum"].ToString();
                // Search in case insensitive fashion for either the user name
                // or the GUID for this users.  GUID is more secure because
                // user names can have embedded blanks, but users are
                // more familiar with names.
                if (String.Compare(_User, sFindUser, true) == 0 ||
                    String.Compare(GUID, sFindUser, true) == 0 ||
                    String.Compare(_Fullname, sFindUser, true) == 0 ||
                    String.Compare(sEmployeeNum, sFindUser, true) == 0) {
                    // Skip groups if the caller doesn't want to see them
                    bool bWorkgroup = Globals.StringToBool(drUsers["Workgroup"].ToString());
                    // A matching group is skipped rather than ending the search, so a later
                    // non-group row with the same name can still match.
                    if (!bFindGroups && bWorkgroup)
                        continue;
                    // OK, we found it
                    return GUID;
                }
            }

            return null;
        }

        /// <summary>
        /// Add users to the list of usernames
        /// </summary>
        /// <param name="UserIds">List of userid's to add</param>
        /// <param name="sUsernames">String to append userid's to</param>
        public void AddToUserNames(ArrayList UserIds, ref string sUsernames) {
            var Count = UserIds.Count;
            for (var i = 0; i < Count; i++) {
                string sUserId = (string)UserIds[i];
                string sUserName = FindUserNameByGuid(sUserId);
                // An unknown GUID adds an empty name, which keeps the separators in step with
                // UserIds. sUsernames must not be null.
                if (sUsernames.Length > 0)
                    sUsernames += ",";
                sUsernames += sUserName;
            }
        }

        /// <summary>
        /// Put the userid's that correspond to usernames in a string into a list.  Skip usernames
        /// that are not valid.
        /// </summary>
        /// <param name="sNames">A string with user names in it, separated by commas</param>
        /// <returns>List of userid's, or empty</returns>
        public List<string> GetUserIds(string sNames) {
            UserSet GlobalUserSet = GetGlobalUserSet(false);
            if (GlobalUserSet == null) {
                return new List<string>();
            }
            if (string.IsNullOrEmpty(sNames))
                return new List<string>();

            List<string> GroupAndUserIds = new List<string>();
            // Names are trimmed before lookup. Names that do not resolve are skipped, and repeats
            // are kept once, in first-seen order.
            string[] IdsOnly = sNames.Split(',');
            foreach (string sUsername in IdsOnly) {
                if (!string.IsNullOrEmpty(sUsername)) {
                    string sUserid = GlobalUserSet.FindUserGuidByName(sUsername.Trim(), true);
                    if (!string.IsNullOrEmpty(sUserid)) {
                        if (GroupAndUserIds.IndexOf(sUserid) < 0)
                            GroupAndUserIds.Add(sUserid);
                    }
                }
            }
            return GroupAndUserIds;
        }

        /// <summary>
        /// Return a list of userids based on an array of usernames
        /// </summary>
        /// <param name="Usernames">User names to look up</param>
        /// <returns>List of userid's, or empty</returns>
        public List<string> GetUserIds(List<string> Usernames) {
            if (Usernames == null || Usernames.Count == 0)
                return new List<string>();
            UserSet GlobalUserSet = GetGlobalUserSet(false);
            if (GlobalUserSet == null)
                return new List<string>();
            List<string> GroupAndUserIds = new List<string>();
            foreach (string sUsername in Usernames) {
                // Names are looked up as given, and each result is added once, without the
                // emptiness check the comma-string overload applies.
                string sUserid = GlobalUserSet.FindUserGuidByName(sUsername, true);
                if (GroupAndUserIds.IndexOf(sUserid) < 0)
                    GroupAndUserIds.Add(sUserid);
            }
            return GroupAndUserIds;
        }

        /// <summary>
        /// Query for all of the groups defined in the database
        /// </summary>
        /// <returns>Number of records found</returns>
        public int QueryGroupsAndAdmins() {
            string sWhere = "";
            // Groups are returned whether active or not; only the admins must be active non-group
            // users.
            sWhere += "(Admin = 1 AND Active = 1 AND Workgroup = 0) OR (Workgroup = 1)";

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY [Users].[User]", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            DataTable dtUsers = Tables[sDbTable];
            if (dtUsers != null && dtUsers.Rows.Count > 0)
                return dtUsers.Rows.Count;
            return 0;
        }

        /// <summary>
        /// Query for all of the users with Admin access defined in the database and are not workgroups.
        /// </summary>
        /// <returns>Number of records found</returns>
        public int QueryAdmins() {
            string sWhere = "";
            sWhere += "(Admin = 1 AND Active = 1 AND Workgroup = 0)";

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY [Users].[User]", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            DataTable dtUsers = Tables[sDbTable];
            if (dtUsers != null && dtUsers.Rows.Count > 0)
                return dtUsers.Rows.Count;
            return 0;
        }

        /// <summary>
        /// Query for all of the active, nonworkgroup users in the database
        /// </summary>
        /// <returns>Number of records found</returns>
        public int QueryActiveNonWorkgroupUsers() {
            string sWhere = "";
            sWhere += "(Active = 1 AND Workgroup = 0)";

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY [Users].[User]", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            DataTable dtUsers = Tables[sDbTable];
            if (dtUsers != null && dtUsers.Rows.Count > 0)
                return dtUsers.Rows.Count;
            return 0;
        }

        /// <summary>
        /// Query for active users or groups that can scan barcodes
        /// </summary>
        /// <returns>Number of users queried</returns>
        public override int QueryActiveAndCanScanBarcode() {
            string sWhere = "";
            sWhere += "Active <> 0 AND Login <> 0";
            // The login restriction is appended to the where clause, and a sort set in sDbOrderBy
            // replaces the default order by user name.
            AddLoginUserWhereClause("GUID", ref sWhere);

            string sOrderBy = "";
            if (!string.IsNullOrEmpty(sDbOrderBy))
                sOrderBy = " ORDER BY " + sDbOrderBy;
            // Use the default order by a sort was not specified
            if (string.IsNullOrEmpty(sOrderBy))
                sOrderBy = " ORDER BY Users.[User]";

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + sOrderBy, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nObjects = 0;
            DataTable dtUsers = Tables[sDbTable];
            if (dtUsers != null) {
                nObjects = dtUsers.Rows.Count;
            }
            return nObjects;
        }

        /// <summary>
        /// Get the resource type given a user guid
        /// </summary>
        /// <param name="sUserId">GUID of user to get resource type for</param>
        /// <returns>true if work, false if vacation, sick, bereavement, etc.</returns>
        public bool IsResourceTypeWork(string sUserId) {
            try {
                // ResourceType 0 means work, and any failure reading or converting it is also
                // treated as work.
                return Globals.StringToLong(GetValue(sUserId, "ResourceType")) == 0;
            }
            catch {
                // Just assume work
                return true;
            }
        }

        /// <summary>
        /// Convert one or more user or group resource names into guids.
        /// Group resource name at a higher level, the assignment for the entire group, not divvied across everyone in the group.
        /// </summary>
        /// <param name="sResources">Resource names separated by commas</param>
        /// <param name="sUserIds">outputs the comma separated list of userids</param>
        /// <param name="sAssignPercs">outputs the comma separated list of user assignments</param>
        /// <returns>comma separated list of user ids</returns>
        /// <remarks>
        /// For all work assignments, use an even share of 100% if the current assignment is empty.
        /// Always allow the user to enter a different name without the guid value, because
        /// GUID is not visible.  Look up the guid value based on the name.
        /// </remarks>
        public string ConvertResourceNamesToUserIds(string sResources, ref string sUserIds, ref string sAssignPercs) {
            // Both output strings are cleared only after this check, so for a null or empty input
            // they keep whatever the caller passed in and the return is "".
            if (sResources == null || sResources.Length == 0)
                return "";
            sUserIds = "";
            sAssignPercs = "";
            var sResourcesArray = sResources.Split(',');
            int nResourceCount = sResourcesArray.Length;
            string sDefaultAssign = "100";
            // The default share divides 100 by the number of comma-separated entries, counting
            // blank or unknown names too. Three entries give "33.333", two give "50.000", which is
            // trimmed to "50", and a single entry keeps "100".
            if (nResourceCount > 1)
                sDefaultAssign = (100.0 / nResourceCount).ToString("F3");
            sDefaultAssign = Globals.TrimTrailingZeros(sDefaultAssign);
            foreach (string sResourceName in sResourcesArray) {
                string sLocalResourceName = sResourceName;
                // Find out if the resource contains a percentage
                string sResourcePerc = "";
                int nLeft = sLocalResourceName.IndexOf("[");
                int nRight = sLocalResourceName.IndexOf("]");
                int nPercPos = sLocalResourceName.IndexOf("%");
                // A bracketed percentage is expected at the end of the entry. "Ann[40%]" has '['
                // at 3 and '%' at 6, so it takes 8-3-3 = 2 characters from index 4, giving "40".
                // "Ann[40]" takes 7-3-2 = 2 characters, also giving "40". In both cases the name
                // is cut at the '['.
                if (nLeft >= 0 && nRight > nLeft + 1) {
                    if (nPercPos > nLeft) {
                        sResourcePerc = sLocalResourceName.Substring(nLeft + 1, sLocalResourceName.Length - nLeft - 3);
                    }
                    else {
                        sResourcePerc = sLocalResourceName.Substring(nLeft + 1, sLocalResourceName.Length - nLeft - 2);
                    }
                    sLocalResourceName = sLocalResourceName.Substring(0, nLeft);    // Strip from the resource name
                }
                else {
                    // When there is no closing bracket after the opening one, the name is cut at
                    // '[' unless that is the first character, so "Ann[40" becomes "Ann". Any
                    // remaining brackets and percent signs are then removed, so "[Ann" becomes
                    // "Ann".
                    if (nLeft > 0)
                        sLocalResourceName = sLocalResourceName.Substring(0, nLeft);    // Strip off the percentage, if it doesn't contains an ending bracket
                    sLocalResourceName = sLocalResourceName.Replace("[", "");
                    sLocalResourceName = sLocalResourceName.Replace("]", "");
                    sLocalResourceName = sLocalResourceName.Replace("%", "");
                }
                // An entry without its own percentage gets the even share computed above, even
                // when other entries give theirs, so the shares need not add up to 100.
                if (string.IsNullOrEmpty(sResourcePerc))
                    sResourcePerc = sDefaultAssign;

                // Now convert the resource name to a guid.  If this is a valid user,
                // then add to the list of user GUID's
                string sUserId = FindUserGuidByName(sLocalResourceName, true);
                if (!string.IsNullOrEmpty(sUserId)) {
                    // Determine if this is a vacation, bereavement, sick leave, etc. time
                    bool bResourceTypeWork = IsResourceTypeWork(sUserId);
                    if (sUserIds.Length > 0)
                        sUserIds += ",";
                    sUserIds += sUserId;
                    string sUserIdAndPerc = sUserId;
                    // Non-work resources still go into sUserIds but get no "guid:share" entry in
                    // sAssignPercs. Two work users "Ann, Bob" yield "guidA:50,guidB:50".
                    if (bResourceTypeWork && !string.IsNullOrEmpty(sResourcePerc)) {
                        sUserIdAndPerc += ":" + sResourcePerc;
                        if (sAssignPercs.Length > 0)
                            sAssignPercs += ",";
                        sAssignPercs += sUserIdAndPerc;
                    }
                }
            }
            // On every path that reaches here, the return value is the same text as sUserIds.
            return sUserIds;
        }

        /// <summary>
        /// Return the guid of the administrator with the most recent "Modified" datetime,
        /// or the first user active, non workgroup user in order given by the database.
        /// </summary>
        /// <returns>The user guid, or "" if none is found</returns>
        public string QueryFirstAdminUserId() {
            string sWhere = "";
            sWhere += "Admin = 1 AND Active = 1 AND Workgroup = 0";

            // Sorting newest Modified first makes row 0 the most recently changed active admin.
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + " ORDER BY Modified DESC", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            DataTable dtUsers = Tables[sDbTable];
            if (dtUsers != null && dtUsers.Rows.Count > 0)
                return dtUsers.Rows[0]["GUID"].ToString();

            UserSet localUserSet = new UserSet(GlobalVars);
            // The fallback query has no ORDER BY, so the database decides which active user comes
            // first.
            localUserSet.QuerySql("SELECT * FROM Users WHERE Active = 1 AND Workgroup = 0");
            dtUsers = localUserSet.Tables[sDbTable];
            if (dtUsers != null && dtUsers.Rows.Count > 0)
                return dtUsers.Rows[0]["GUID"].ToString();

            return "";
        }

        /// <summary>
        /// Query for all of the users visible for the logged in user.  No sorting is applied by the caller.
        /// </summary>
        /// <returns>Total records in the userset.</returns>
        public int QueryAllUsersVisibleToLoggedInUser() {
            string sWhere = "";
            // The WHERE clause here comes only from AddLoginUserWhereClause, so the statement is
            // well-formed only when that call adds a condition. No default sort is applied.
            AddLoginUserWhereClause("GUID", ref sWhere);
            string sOrderBy = "";
            if (!string.IsNullOrEmpty(sDbOrderBy))
                sOrderBy = " ORDER BY " + sDbOrderBy;

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere + sOrderBy, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nObjects = 0;
            DataTable dtUsers = Tables[sDbTable];
            if (dtUsers != null) {
                nObjects = dtUsers.Rows.Count;
            }
            return nObjects;
        }

        /// <summary>
        /// A group with a blank parent is the only way to really identify what must be the top level
        /// group, until the database format for a workgroup with a level is designed and implemented.
        /// </summary>
        /// <returns>The guid of the top level group, or "" if it doesn't exist</returns>
        public string QueryTopLevelGroup() {
            string sWhere = "";
            // Any row with no parent qualifies, not only groups. When several rows qualify, the
            // first one returned wins, since there is no ORDER BY.
            sWhere += "ParentUID IS NULL OR ParentUID = ''";

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            DataTable dtUsers = Tables[sDbTable];
            if (dtUsers != null && dtUsers.Rows.Count > 0) {
                return dtUsers.Rows[0]["GUID"].ToString();
            }
            return "";
        }
    }
}
