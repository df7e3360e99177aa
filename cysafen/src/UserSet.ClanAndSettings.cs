/*
 * Reads and writes per-user settings on a UserSet and walks the user and group hierarchy held in
 * the "Users" table, where ParentUID links a row to its parent and Workgroup marks a row as a
 * group. Many getters fall back up the parent chain when a user's own value is empty or 0, so a
 * group's setting works as the default for its members. The tree walks scan every loaded row for
 * children of an id, recurse into group rows and add ids to lists the caller passes in. The timer
 * section finds active non-group users whose kill or restart time has passed in their own time
 * zone and passes them to TaskSet to stop or start timers.
 */
using System;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;
using System.Drawing;
using System.Drawing.Imaging;
using System.DirectoryServices;
using System.Collections.Generic;

namespace cysafen
{
	public partial class UserSet : BaseDataSet
	{
		/// <summary>
		/// True if current user has specified feature.
		/// </summary>
		public bool LoggedInUserHasFeature(UserLogin UserLogin, string sFeature)
		{
			// With no login there is nothing to restrict, so the feature counts as granted.
			if (UserLogin == null)
				return true;

			// The user is looked up by the login's id; a user that can't be found also counts as
			// having the feature.
			UserSet UserSet = GetUserSet(UserLogin.sUserId, false);
			if (UserSet == null)
				return true;

			// The check runs against the looked-up user's own GUID, not against the instance this
			// method is called on.
			return UserSet.HasFeature(UserSet.GetGUID(), sFeature, true);
		}


		/// <summary>
		/// True if current user has PMO feature.
		/// </summary>
		public bool LoggedInUserHasPMOFeature()
		{
			return LoggedInUserHasFeature(Globals.UF_PMO);
		}


		/// <summary>
		/// True if has specified notification -- checks parent.
		/// </summary>
		public bool HasEmailNotification(int iNotification)
		{
			// Uses this instance's GUID and lets HasEmailNotification consult the whole parent
			// chain.
			return HasEmailNotification(GetGUID(), iNotification, true);
		}


		/// <summary>
		/// True if has access to notification -- optionally checks parent.
		/// </summary>
		public bool HasEmailNotification(string sUserID, int iNotification, bool bCheckParent)
		{
			// An empty or null user id counts as subscribed.
			if (sUserID == null || sUserID.Length == 0)
				return true;

            // The parents are checked first, from the nearest upward through recursion. A '1' at
            // any ancestor returns true without reading this user's own flags, so a group can
            // switch a notification on for its members, but it can't switch it off for them.
            if(bCheckParent)
            {
		        string sParentId = GetParentId(sUserID);
		        if (sParentId != null && sParentId.Length > 0)
		        {
			        bool bRtn = HasEmailNotification(sParentId, iNotification, bCheckParent);
			        if (bRtn)
				        return bRtn;
		        }
            }

			// Notification numbers start at 1, while the "Emails" string is indexed from 0.
			iNotification --;

			// Do not look at the parent ... checked above ...
			// return success of this user.
			string sNotify = GetValue(sUserID, "Emails");
			// "Emails" is a string of '0'/'1' flags, one per notification. Example: "0101" with
			// notification 2 reads index 1, which is '1', so the result is true.
			if (sNotify == null || sNotify.Length == 0)
				return false;
			// A notification past the end of the string has never been set, so it is off.
			if (iNotification > sNotify.Length-1)
				return false;

			if (sNotify[iNotification] == '1')
				return true;
			else
				return false;
		}


		/// <summary>
		/// Sets specified notification.
		/// </summary>
		private void SetEmailNotification(int iNotify, bool bHasNotify)
		{
			// Reads the flag string, edits it in place through the ref overload and writes it back
			// to the "Emails" field.
			string sEmails = GetValue("Emails");
			SetEmailNotification(ref sEmails, iNotify, bHasNotify);
			SetValue("Emails", sEmails);
		}
		private void SetEmailNotification(ref string sEmails, int iNotify, bool bHasNotify)
		{
			// Converts the 1-based notification number to a string index, the same way
			// HasEmailNotification does.
			iNotify--;

			// Grow the string.
			if (iNotify > sEmails.Length-1 && !bHasNotify)
				return;
			// Pads the string with '0' until the index exists. Example: "01" with iNotify 4 gives
			// index 3 and becomes "0100" here, then the Remove/Insert pair turns it into "0101".
			// Clearing a flag past the end returns early, because a missing flag already reads as
			// off.
			for (int i=sEmails.Length; i<=iNotify; i++)
				sEmails += "0";

            // Remove and Insert together replace the one character at the index and leave the
            // string length unchanged.
            sEmails = sEmails.Remove(iNotify, 1);
			sEmails = sEmails.Insert(iNotify, bHasNotify ? "1" : "0");
		}


		/// <summary>
		/// String of GlobalThisUser's GUID.
		/// </summary>
		public string GetThisUserId()
		{
			// Global user already set in Globals?
			if (GlobalVars.GlobalThisUser != null)
				return GlobalVars.GlobalThisUser.GetValue("GUID");

            // Look at registry for the last logged in user, which might not be the actual
            // database logged in user.
            string sUserGuid = GetThisUserFromReg();
            // A user name found in the registry only counts once it resolves to a GUID that can be
            // queried. Otherwise the search goes on to the database.
            if (!String.IsNullOrEmpty(sUserGuid))
                return sUserGuid;

			// Query the database for the first admin account.
			UserSet oUserSet = new UserSet(GlobalVars);
			// Asks the database directly for an admin account. When one is found, that account
			// also becomes GlobalVars.GlobalThisUser.
			sUserGuid = oUserSet.QueryFirstAdminUserId();
            if (!String.IsNullOrEmpty(sUserGuid))
			{
				// GlobalThisUser is set as a side effect so later calls take the first branch. If
				// the query finds no row it is reset to null, but the id is still returned.
				GlobalVars.GlobalThisUser = new UserSet(GlobalVars);
				if (GlobalVars.GlobalThisUser.QueryById(sUserGuid) == 0)
					GlobalVars.GlobalThisUser = null;
				return sUserGuid;
			}
	
			// Look for the first in user table.
			UserSet GlobalUserSet = new UserSet(GlobalVars);
			// Last resort: loads the whole user table and scans it in memory. The result may be an
			// empty string when no row qualifies.
			GlobalUserSet.Fill();
			sUserGuid = GlobalUserSet.GetFirstAdminUserId();
			GlobalVars.GlobalThisUser = new UserSet(GlobalVars);
			if (GlobalVars.GlobalThisUser.QueryById(sUserGuid) == 0)
				GlobalVars.GlobalThisUser = null;
			return sUserGuid;
		}


        /// <summary>
        /// The user that was last logged in.
        /// </summary>
        public string GetThisUserFromReg()
        {
            // Tries three registry locations in order and uses the first non-empty "Username".
            string sUser = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Database", "Username");
            if (String.IsNullOrEmpty(sUser))
            {
                sUser = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Logon", "Username");
                if (String.IsNullOrEmpty(sUser))
                {
                    sUser = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Logon\\Instance1", "Username");
                    if (String.IsNullOrEmpty(sUser))
                    {
                        return "";
                    }
                }
            }

			// The stored value is a user name, not an id, so it is matched against the filled user
			// table to get a GUID.
			UserSet GlobalUserSet = new UserSet(GlobalVars);
			GlobalUserSet.Fill();
			string sGuid = GlobalUserSet.FindUserGuidByName( sUser, false );
			if (sGuid == null || sGuid.Length == 0)
				return "";

			UserSet UserSet = new UserSet(GlobalVars);
			// Returns the GUID only when QueryById confirms a row exists for it. Otherwise the
			// result is an empty string.
			if (UserSet.QueryById(sGuid) == 0)
				return "";

			return sGuid;
		}


		#region Get/SetPayroll Externals
		public string GetQuickBooksEmployeeName(bool bSupplyUsernameIfMissing)
		{
			// Falls back to the user's name when the "QBEmployee" field is empty and the caller
			// asks for a fallback.
			string sEmployee = GetValue("QBEmployee");
			if (string.IsNullOrEmpty(sEmployee) & bSupplyUsernameIfMissing)
				sEmployee = GetName();
			return sEmployee;
		}


		/// <summary>
		/// Returns "QBInclude" as a bool; true when not set.
		/// </summary>
		public bool GetQuickBooksIncludeEmployee()
		{
			// An empty "QBInclude" field means the user is included.
			string sInclude = GetValue("QBInclude");
			if (string.IsNullOrEmpty(sInclude))
				return true;
			return Globals.StringToBool(sInclude);
            
		}


		/// <summary>
		/// Returns PayrollType value.  Gets value for single user
		/// is not applicable for groups.
		/// </summary>
		public string GetPayrollType()
		{
			return GetValue("PayrollType");
		}


		/// <summary>
		/// Returns true if this user is a contractor based in the
		/// Contractor user database checkbox.
		/// </summary>
		public bool IsContractor()
		{
			// Reads the "Contractor" column of this instance's current user row.
			return GetValueAsBool("Contractor");
		}
		#endregion



		#region Barcode

		/// <summary>
		/// Marks each BarcodeReqSet row with whether it is available to the user.
		/// </summary>
		public void ResolveBarcodeReqUserGroups(BarcodeReqSet BarcodeReqSet, string sUserId)
		{
			// Both the record count and the table are checked, so an empty set or a missing table
			// leaves the rows untouched and adds no column.
			int iCount = BarcodeReqSet.GetNumRecords();
			DataTable Table = BarcodeReqSet.Tables[BarcodeReqSet.sDbTable];
			if (iCount == 0)
				return;
			if (Table == null)
				return;

			// Quick resolution of user ids.
			UserSet UserSet = new UserSet(GlobalVars);
			// Loads the full user table once so that each row below can be resolved without
			// another query.
			UserSet.Fill();

			// Create the column if it doesn't exist.
			if (Table.Columns["UsrGrp"] == null)
				Table.Columns.Add("UsrGrp");

			// Each row gets "UsrGrp" set to "1" when IsObjectAvailableToUser reports that the
			// row's GUID is available to sUserId, and "0" otherwise.
			for (int i=0; i<iCount; i++)
			{
				DataRow Row = Table.Rows[i];

				string sCurDb = Row["GUID"].ToString();
				string sName = Row["Name"].ToString();

				bool bHasRights = UserSet.IsObjectAvailableToUser(sCurDb, sUserId);
				Row["UsrGrp"] = bHasRights ? "1" : "0";
			}
		}
		#endregion


		/// <summary>
		/// Both rates are read for the given user id and parsed with Globals.StringToDouble. The
		/// ref parameters are overwritten even when the fields are empty.
		/// </summary>
		public void GetBillingRates(string sUserID, ref double dBillingRate, ref double dSalaryRate)
		{
			string sBillingRate = GetValue(sUserID, "BillingRate");
			string sHourlyRate = GetValue(sUserID, "HourlyRate");
			dBillingRate = Globals.StringToDouble(sBillingRate);
			dSalaryRate = Globals.StringToDouble(sHourlyRate);
		}


		/// <summary>
		/// Works only on rows already loaded into "Users", so Fill or a query must run first. With
		/// no table the result is an empty string.
		/// </summary>
		public string GetFirstAdminUserId()
		{
			// Optimized to manipulate the table directly.
			DataTable Table = Tables["Users"];
			if (Table == null)
				return "";

			foreach (DataRow Row in Table.Rows)
			{
				string sUser = Row["User"].ToString();
				string sGuid = Row["GUID"].ToString();
				// Returns the first row, in table order, that is active, is an admin and is not a
				// group.
				if (Globals.StringToBool(Row["Active"].ToString().ToLower()) &&
                    Globals.StringToBool(Row["Admin"].ToString()) && 
					!Globals.StringToBool(Row["Workgroup"].ToString()) )
				{
					return sGuid;
				}
			}
			return "";
		}


		public string GetNextEmailManager(string sGuid)
		{
			// Starts the manager search at level 0.
			return GetNextEmailManager(sGuid, 0);
		}


		/// <summary>
		/// Follows the ManagerID links upward and returns the first manager whose Email is not
		/// empty. An empty string means no such manager was found.
		/// </summary>
		public string GetNextEmailManager(string sGuid, int iLevel)
		{
			string sManager = GetValue(sGuid, "ManagerID");
			// A user with no manager ends the chain.
			if (sManager.Length == 0)
				return "";

			// Guard agains self-reference
			if (string.Compare(sManager, sGuid, true) == 0)
				return "";

			// Found a manager with email address.
			string sEmail = GetValue(sManager, "Email");
			// The manager's id is returned, not the address.
			if (sEmail.Length > 0)
				return sManager;

			// Level control
			iLevel ++;
			// Caps the walk. Calls at levels 0 through 20 each check one manager, so at most 21
			// managers are examined. This also ends chains that loop back on themselves through
			// more than one step, which the direct self-reference check above doesn't catch.
			if (iLevel > 20)
				return "";

			// Keep digging thru the management chain.
			return GetNextEmailManager(sManager, iLevel);
		}


        /// <summary>
        /// Counts the active non-group users inside a group, at any depth.
        /// </summary>
        public int CountUsersInClan(string sUserId)
        {
            // A plain user counts as 1 when active and 0 when not. A group row itself adds nothing
            // to the count.
            if (!IsGroup(sUserId))
                return IsActive(sUserId) ? 1 : 0;
            
            // Example: group G holds active user A, inactive user B and subgroup H, which holds
            // active user C. The count is 1 + 0 + 1 = 2.
            int iCount = 0;
			DataTable Table = Tables["Users"];
			if (Table == null)
				return 0;

            // Count certain sub-users in this sUserId.
            foreach (DataRow Row in Table.Rows)
			{
				string sUser = Row["User"].ToString();
				string sGuid = Row["GUID"].ToString();
                // The parent match here is case-sensitive, while some other walks in this class
                // compare ids without regard to case.
                if (String.Compare(Row["ParentUID"].ToString(), sUserId) == 0)
                    iCount += CountUsersInClan(sGuid);
            }
            return iCount;
        }


		/// <summary>
        /// Recursive function.
        /// </summary>
        public void GetUserClanGroupGuids(string sParentID, List<string> UserIds)
        {
            // Adds the given id and every group below it, depth first. Non-group ids add nothing,
            // and duplicates are not filtered out.
            if(!IsGroup(sParentID))
                return;

            UserIds.Add(sParentID);

			DataTable Table = Tables["Users"];
			if (Table == null)
				return;

            // Find sub-users in sParentID that are groups.
            foreach (DataRow Row in Table.Rows)
			{
				string sUser = Row["User"].ToString();
				string sGuid = Row["GUID"].ToString();
                string sParent = Row["ParentUID"].ToString();
                // Only child rows flagged as Workgroup are followed, and the parent id match is
                // exact.
                if (Globals.StringToBool(Row["Workgroup"].ToString()) && sParent == sParentID)
                    GetUserClanGroupGuids(sGuid, UserIds);
            }
        }

        
        /// <summary>
        /// Recursive function.
        /// </summary>
        public void GetUserClanNonGroupIds(string sParentID, List<string> UserIds)
        {
            // Collects the active non-group users anywhere below a group. Ids are not checked for
            // duplicates.
            if(!IsGroup(sParentID))
                return;

			DataTable Table = Tables["Users"];
			if (Table == null)
				return;

			foreach (DataRow Row in Table.Rows)
			{
				string sUser = Row["User"].ToString();
				string sGuid = Row["GUID"].ToString();
                string sParent = Row["ParentUID"].ToString();
                string sActive = Row["Active"].ToString();
                string sClan = Row["Workgroup"].ToString();

                bool bActive = Globals.StringToBool(sActive);
                bool bIsClan = Globals.StringToBool(sClan);

                // Add if in parent but not a group.
                if (bActive && String.Compare(sParent, sParentID, true) == 0)
                {
                    if(!bIsClan)
                        UserIds.Add(sGuid);
                    else
                        GetUserClanNonGroupIds(sGuid, UserIds);
                }
			}
        }


        /// <summary>
        /// Collects groups only: each listed group and its subgroups are appended to UserIds.
        /// </summary>
        public void GetClanGroupGuids(List<string> GroupIds, List<string> UserIds)
        {
            int iGroups = GroupIds.Count;
            for (int i=0; i<iGroups; i++)
            {
                string sUid = GroupIds[i];
                GetUserClanGroupGuids(sUid, UserIds);
            }
        }

        /// <summary>
        /// Recursive function.
        /// </summary>
        public void GetClanUsers(string sParentId, List<string> UserIds, bool bIncludeGroups, bool bIncludeInactiveUsers)
        {
            // A plain user id is added as itself, once, and the walk stops there.
            if(!IsGroup(sParentId))
            {
                if(UserIds.IndexOf(sParentId) < 0)
                    UserIds.Add(sParentId);
                return;
            }

            // The starting group is added only when groups were asked for.
            if(bIncludeGroups && UserIds.IndexOf(sParentId) < 0)
                UserIds.Add(sParentId);

			DataTable Table = Tables["Users"];
			if (Table == null)
				return;

            // Find sub-users in sParentID that are users or groups.
			foreach (DataRow Row in Table.Rows)
			{
				string sUser = Row["User"].ToString();
				string sGuid = Row["GUID"].ToString();
                string sParent = Row["ParentUID"].ToString();
                string sActive = Row["Active"].ToString();
                bool bClan = Globals.StringToBool(Row["Workgroup"].ToString());

                bool bActive = Globals.StringToBool(sActive);

                // Group rows always pass this filter whether or not they are active, so members of
                // an inactive group are still reached. Non-group rows pass when they are active or
                // when inactive users were asked for.
                if (bIncludeInactiveUsers || bActive || bClan)
                {
                    if (sParent == sParentId)
                    {
                        // Every matching group is recursed into, even when groups themselves are
                        // kept out of the result. IndexOf keeps each id in the list once.
                        if (bIncludeGroups || !bClan)
                        {
                            if (UserIds.IndexOf(sGuid) < 0)
                                UserIds.Add(sGuid);
                        }
                        if (bClan)
                            GetClanUsers(sGuid, UserIds, bIncludeGroups, bIncludeInactiveUsers);
                    }
                }
			}
        }


        /// <summary>
        /// Merges the members of several users or groups into one list. Null and empty ids are
        /// skipped, and duplicates across the inputs are dropped.
        /// </summary>
        public void GetClanUsers(List<string> GroupAndUserIds, List<string> UserIds, bool bIncludeGroups, bool bIncludeInactiveUsers)
        {
            foreach(string sUserId in GroupAndUserIds)
            {
                if (string.IsNullOrEmpty(sUserId))
                    continue;
                GetClanUsers(sUserId, UserIds, bIncludeGroups, bIncludeInactiveUsers);
            }
        }


        /// <summary>
        /// Like GetClanGroupGuids, this collects group ids through GetUserClanGroupGuids rather
        /// than user ids.
        /// </summary>
        public void GetClanUsers(ArrayList Groups, List<string> UserIds)
        {
            int iGroups = Groups.Count;
            for (int i=0; i<iGroups; i++)
            {
                // The cast requires every element of Groups to be a string.
                string sUid = (string)Groups[i];
                GetUserClanGroupGuids(sUid, UserIds);
            }
        }


        public void GetAllParents(string sUserId, ArrayList Parents)
        {
            // Walks up the chain one parent at a time until GetParentId returns null or empty,
            // from the nearest parent to the top.
            for (string sGuid = GetParentId(sUserId); sGuid != null && sGuid.Length > 0; sGuid = GetParentId(sGuid))
            {
                // Ids already in the list are not added again, so repeated calls can build up one
                // combined set of parents.
                if (Parents.IndexOf(sGuid) < 0)
                    Parents.Add(sGuid);
            }
        }


		#region GetClan

		/// <summary>
		/// Gathers every descendant of a group: groups, whatever their active state, and active
		/// users. The starting group itself is not added.
		/// </summary>
		public void GetClan(string sParentID, ArrayList Guids)
		{
            if(!IsGroup(sParentID))
                return;

			DataTable Table = Tables["Users"];
			if (Table == null)
				return;

			foreach (DataRow Row in Table.Rows)
			{
				string sUser = Row["User"].ToString();
				string sGuid = Row["GUID"].ToString();
                string sParent = Row["ParentUID"].ToString();
                string sActive = Row["Active"].ToString();
                bool bClan = Globals.StringToBool(Row["Workgroup"].ToString());

                // As in GetClanUsers, inactive groups are still followed. The parent match is
                // case-sensitive.
                if (Globals.StringToBool(sActive) || bClan)
                {
                    if (sParent == sParentID)
                    {
                        if (Guids.IndexOf(sGuid) < 0)
                            Guids.Add(sGuid);
                        if (bClan)
                            GetClan(sGuid, Guids);
                    }
                }
			}
        }

		#endregion GetClan


		/// <summary>
		/// Counts the active, login-enabled, non-group rows across the whole loaded table, whatever
		/// their parent.
		/// </summary>
		public int GetNumActiveUsers()
		{
			DataTable Table = Tables["Users"];
			if (Table == null)
				return 0;

			string sUsers = "";
			int iCount = 0;
			foreach (DataRow Row in Table.Rows)
			{
				string sUser = Row["User"].ToString();
				string sGuid = Row["GUID"].ToString();
				string sActive = Row["Active"].ToString();
                string sClan = Row["Workgroup"].ToString();
                string sLogin = Row["Login"].ToString();
                string sResource = Row["ResourceType"].ToString();

                bool bActive = Globals.StringToBool(sActive);
                bool bIsClan = Globals.StringToBool(sClan);
                bool bLogin = Globals.StringToBool(sLogin);
                long nResource = Globals.StringToLong(sResource);

                // Rows without the Login flag are left out even when they are active.
                if (bActive && bLogin && !bIsClan)
				{
					iCount ++;
					if (!string.IsNullOrEmpty(sUsers))
						sUsers += ", ";
					sUsers += sUser;
				}
			}
			return iCount;
		}


		/// <summary>
		/// Recursive function.
		/// </summary>
		/// <returns>The number of active users</returns>
		public int GetLicensesRequiredForGroup(string sParentId)
		{
            // Gives the number of active login users below a group, at any depth. A non-group id
            // gives 0.
            if(!IsGroup(sParentId))
                return 0;

			DataTable Table = Tables["Users"];
			if (Table == null)
				return 0;

			int iLicenses = 0;

			foreach (DataRow Row in Table.Rows)
			{
				string sUser = Row["User"].ToString();
				string sGuid = Row["GUID"].ToString();
				string sParent = Row["ParentUID"].ToString();
				string sActive = Row["Active"].ToString();
                string sLogin = Row["Login"].ToString();
                bool bClan = Globals.StringToBool(Row["Workgroup"].ToString());
				bool bActive = Globals.StringToBool(sActive);
                bool bLogin = Globals.StringToBool(sLogin);

				// Only rows with ResourceType 0 are counted.
				int iResource = Globals.StringToLong(Row["ResourceType"]);

				// The parent id match ignores case. A child whose ResourceType is not 0 is
				// skipped, and when that child is a group, its whole subtree is skipped too.
				if (String.Compare(sParent, sParentId, true) == 0 &&
					iResource == 0)
				{
					// Subgroups are counted through recursion whether or not they are active.
					// Plain users add one only when both Active and Login are set.
					if (bClan)
					{
						int i = GetLicensesRequiredForGroup(sGuid);
						iLicenses += i;
					}
					else if (bActive && bLogin)
						iLicenses ++;
				}
			}

			return iLicenses;
	    }


		#region Locale, TimeZone, Currency Symbol
		/// <summary>
		/// Return language locale specified in Administration / Languages.
		/// </summary>
		public string GetLocale(bool bCheckParent)
		{
			// An empty "LanguageCode" is read as inherit: the parent's locale is used, and the
			// lookup repeats up the chain until a value or the top is found.
			string sLocale = GetValue("LanguageCode");
			if (string.IsNullOrEmpty(sLocale) && bCheckParent)
			{
				// When there is no parent user set, this user's own empty value is returned.
				UserSet ParentUserSet = GetUserSet(GetParentId(), true);
				if (ParentUserSet != null)
					return ParentUserSet.GetLocale(true);
			}

			return sLocale;
		}


		public string GetTimeZoneAsString(bool bCheckParent)
		{
			// Inherits from the parent chain in the same way as GetLocale when "TimeZone" is
			// empty.
			string sTimeZone = GetValue("TimeZone");
			if (string.IsNullOrEmpty(sTimeZone) && bCheckParent)
			{
				UserSet ParentUserSet = GetUserSet(GetParentId(), true);
				if (ParentUserSet != null)
					return ParentUserSet.GetTimeZoneAsString(true);
			}

			return sTimeZone;
		}


		public TimeZoneInfo GetTimeZone(bool bCheckParent)
		{
			// The id comes from the "TimeZone" field or from an ancestor, and null means no zone
			// is set anywhere.
			string sTimeZone = GetTimeZoneAsString(bCheckParent);
			if (string.IsNullOrEmpty(sTimeZone))
				return null;

			TimeZoneInfo TimeZoneInfo = null;
			try
			{
				// FindSystemTimeZoneById throws when the id is not known on this machine. The
				// exception is caught, so an unknown id gives null.
				TimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(sTimeZone);
			}
			catch(Exception e)
			{
				e.Message.ToString();
				// not found
			}
			return TimeZoneInfo;
		}


		/// <summary>
		/// Sets the "TimeZone" field to string.
		/// </summary>
		public void SetTimeZone(object obj)
		{
			// A TreeListItem supplies its Value and a string is used as given. Any other type
			// writes back the current value unchanged.
			string sTimeZone = GetValue("TimeZone");
			if (obj is TreeListItem)
				sTimeZone = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sTimeZone = (string)obj;
			SetValue("TimeZone", sTimeZone);
		}


		/// <summary>
		/// Freshens UserLogin.TimeZoneInfo when the signed in user changes their time zone field.
		/// </summary>
		public void SetTimeZoneUpdate(object obj)
		{
			// The old value is read first so the code can tell whether the update changed
			// anything.
			string sTimeZone = GetValue("TimeZone");
			SetTimeZone(obj);
			string sNewTimeZone = GetValue("TimeZone");

			if (sTimeZone != sNewTimeZone)
			{
				// Update causes change in timezone.  Refresh user timezone
				if (GlobalVars != null && GlobalVars.UserLogin != null)
				{
					// UserLogin.TimeZoneInfo is refreshed only when this set is the signed-in
					// user, and the new zone is resolved with the parent fallback.
					if (GetGUID() == GlobalVars.UserLogin.sUserId)
					{
						GlobalVars.UserLogin.TimeZoneInfo = GetTimeZone(true);
					}
				}
			}
		}


		public StandardValuesCollection GetTimeZoneChoices()
		{
			ArrayList TimeZoneList = new ArrayList();	// Use with TreeList in EditPropertiesForm
			// One image is shared by all the entries.
			Image img = Images.GetImageStatic(Images.TIMER_RUNNING_ENABLED);
			// The "Default" entry has an empty value, so picking it clears "TimeZone" and the
			// parent's zone applies again.
			TimeZoneList.Add(new TreeListItem("Default", "", img, 0));
			ReadOnlyCollection<TimeZoneInfo> TimeZoneCollection = TimeZoneInfo.GetSystemTimeZones();
			foreach (TimeZoneInfo TimeZone in TimeZoneCollection)
			{
                // Each system zone's Id is used both as the shown text and as the stored value, so
                // it round-trips through FindSystemTimeZoneById.
                string sCityCountryTimeZone = TimeZone.Id;
				TimeZoneList.Add(new TreeListItem(sCityCountryTimeZone, sCityCountryTimeZone, img, 0));
			}
			return new StandardValuesCollection(TimeZoneList);
		}


		/// <summary>
		/// Gets the currency symbol from the user data set, optionally checking the parent.
		/// </summary>
		public string GetCurrencySym(bool bCheckParent)
		{
			string sSym = GetValue("CurrencySym");
			if (string.IsNullOrEmpty(sSym) && bCheckParent)
			{
				UserSet ParentUserSet = GetUserSet(GetParentId(), true);
				if (ParentUserSet != null)
					return ParentUserSet.GetCurrencySym(true);
			}
			return sSym;
		}
		#endregion



		#region Week Starting Day
		/// <summary>
		/// The week start numbers as translated from a DayOfWeek.
		/// </summary>
		public DayOfWeek GetWeekStart()
		{
			// The global user set does the lookup for this instance's GUID. Monday is the result
			// when there is no global set or when nothing is stored on the user or any ancestor.
			UserSet GlobalUserSet = GetGlobalUserSet(false);
			if (GlobalUserSet == null)
				return DayOfWeek.Monday;

			string sUserId = GetGUID();

			DayOfWeek WeekStart = DayOfWeek.Monday;
			if (GlobalUserSet.GetWeekStart(sUserId, ref WeekStart, true))
				return WeekStart;

			return DayOfWeek.Monday;	// Default
		}


		/// <summary>
		/// Translates the stored week start number of the user, optionally checking parents.
		/// </summary>
		public bool GetWeekStart(string sUserId, ref DayOfWeek nWeekStart, bool bCheckParent)
		{
			if (string.IsNullOrEmpty(sUserId))
				return false;

			// Stored values 1 to 7 map to Sunday through Saturday, which is one more than the
			// DayOfWeek value: a stored 3 gives Tuesday. A stored 0 means use the group setting.
			int DbStart = Globals.StringToLong(GetValue(sUserId, "WeekStart"));
			switch(DbStart)
			{
				case 1:
					nWeekStart = DayOfWeek.Sunday; break;
				case 2:
					nWeekStart = DayOfWeek.Monday; break;
				case 3:
					nWeekStart = DayOfWeek.Tuesday; break;
				case 4:
					nWeekStart = DayOfWeek.Wednesday; break;
				case 5:
					nWeekStart = DayOfWeek.Thursday; break;
				case 6:
					nWeekStart = DayOfWeek.Friday; break;
				case 7:
					nWeekStart = DayOfWeek.Saturday; break;
				// An unknown non-zero number becomes Monday and still counts as a found value, so
				// the parents are not consulted.
				default:
					nWeekStart = DayOfWeek.Monday; break;
				case 0:
					// On 0 the parent chain is searched through recursion. If nothing is found,
					// the result is false and nWeekStart is left as the caller passed it.
					string sParent = GetParentId(sUserId);
					if (!string.IsNullOrEmpty(sParent) && bCheckParent && GetWeekStart(sParent, ref nWeekStart, bCheckParent))
						return true;
					// Default
					return false;
			}
			return true;
		}


		/// <summary>
		/// Sets "WeekStart" (DayOfWeek as numbers) from the user's choice.
		/// </summary>
		public void SetWeekStart(object obj)
		{
			// Takes the number from a TreeListItem's Value or from a string, and stores it as an
			// integer in "WeekStart".
			string sTimeZone = GetValue("WeekStart");
			if (obj is TreeListItem)
				sTimeZone = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sTimeZone = (string)obj;
			int iDbValue = Globals.StringToLong(sTimeZone);
			SetValue("WeekStart", iDbValue);
		}


		/// <summary>
		/// The key is the DayOfWeek name shown in the UI.
		/// The value are the actual numbers stored in the database.
		/// </summary>
		public Dictionary<string, string> GetWeekStartDbValueTranslation()
		{
			// The stored numbers must match the switch in GetWeekStart(string, ref DayOfWeek,
			// bool).
			return new Dictionary<string, string>()
			{
				// "UI" Choice	DAO value to store in database
				{ USEGROUPDEFAULT,               "0" },
				{ DayOfWeek.Sunday.ToString(),	 "1" },			// "Sunday"
				{ DayOfWeek.Monday.ToString(),   "2" },			// "Monday"
				{ DayOfWeek.Tuesday.ToString(),  "3" },			// "Tuesday"
				{ DayOfWeek.Wednesday.ToString(),"4" },			// "Wednesday"
				{ DayOfWeek.Thursday.ToString(), "5" },			// "Thursday"
				{ DayOfWeek.Friday.ToString(),   "6" },			// "Friday"
				{ DayOfWeek.Saturday.ToString(), "7" },			// "Saturday"
			};
		}


		public StandardValuesCollection GetWeekStartChoices()
		{
			// Each dictionary entry becomes one choice, with the shown text as the key and the
			// stored number as the value.
			Dictionary<string, string> TranslationInfo = GetWeekStartDbValueTranslation();

			ArrayList WeekStartDayList = new ArrayList();	// Use with TreeList in EditPropertiesForm
			foreach (string sKey in TranslationInfo.Keys)
			{
				string sNum = TranslationInfo[sKey];
				WeekStartDayList.Add(new TreeListItem(sKey, sNum));
			}
			return new StandardValuesCollection(WeekStartDayList);
		}


		/// <summary>
		/// The selected text of "Week start day" stored as a number.
		/// </summary>
		public string GetWeekStartAsString()
		{
			StandardValuesCollection WeekDayCollection = GetWeekStartChoices();
			// Passes USEGROUPDEFAULT along with the choices and the "WeekStart" column name.
			return GetItemChoiceAsText(WeekDayCollection, "WeekStart", USEGROUPDEFAULT);
		}
		#endregion



		#region AuthType
		/// <summary>
		/// Returns 0 (use group setting) when the column is missing.
		/// </summary>
		public int GetAuthType()
		{
			// Databases without an "AuthType" column behave as if every user uses the group
			// setting.
			if (!HasColumn("AuthType"))
				return 0;

			return GetValueAsInt("AuthType");
		}


		// Returns the first AuthType other than 0 (use group setting) going up the parents;
		// returns 1 (username and password) if none is found.
		public int GetAuthTypeThroughParents(string sUserId, out string sLdap)
		{
			// The out value starts empty, so every return path leaves it assigned.
			sLdap = "";
			// An empty id gives 1, the username-and-password method.
			if (string.IsNullOrEmpty(sUserId))
				return 1;

			UserSet Parent = GetUserSet(sUserId, false);

			// 1. Save Ldap for easy return when AuthType is set.
			int iAuthType = Parent.GetAuthType();
			string sLdapTemp = Parent.GetLdap();

			// Debug only.
            string sParentName = Parent.GetName();

			// 2. If this AuthType is set, return it.
			if (iAuthType != 0)
			{
				sLdap = sLdapTemp;
				return iAuthType;
			}

			// 3. Loop thru the parents.
			string sParentId = GetGlobalUserSet(false).GetParentId(sUserId);
			if (!string.IsNullOrEmpty(sParentId))
				return GetAuthTypeThroughParents(sParentId, out sLdap);
			
			// 4. Reached the top.  Return initial default.
			return 1;
		}


		//
		// StructureAuthType property.
		//
		/// <summary>
		/// Gets field as "[Default: use group setting]", "Username and Password",
		/// "Active Directory"
		/// </summary>
		public Dictionary<string, string> GetAuthTypeDbValueTranslation()
		{
			// The stored numbers here are the values GetAuthTypeThroughParents reads: 0 means
			// inherit, and 1 is also its default when nothing is set.
			return new Dictionary<string, string>()
			{
				// "UI" Choice	DAO value to store in database
				{ "[Default: use group setting]",  "0" },
				{ "Username and Password",         "1" },
				{ "Active Directory",              "2" },
			};
		}


		public StandardValuesCollection GetAuthTypeChoices()
		{
			Dictionary<string, string> TranslationInfo = GetAuthTypeDbValueTranslation();

			ArrayList NameList = new ArrayList();	// Use with TreeList in EditPropertiesForm
			foreach (string sKey in TranslationInfo.Keys)
			{
				string sNum = TranslationInfo[sKey];
				NameList.Add(new TreeListItem(sKey, sNum));
			}
			return new StandardValuesCollection(NameList);
		}


		public string GetAuthTypeAsString()
		{
			StandardValuesCollection Collection = GetAuthTypeChoices();
			// The fallback text passed here is written with angle brackets, while the translation
			// table uses square brackets.
			return GetItemChoiceAsText(Collection, "AuthType", "<Default: use group setting>");
		}


		/// <summary>
		/// Sets "AuthType" (from UI).
		/// </summary>
		public void SetAuthType(object obj)
		{
			// A null selection leaves the field unchanged.
			if (obj == null)
				return;

			string sNumber = GetValue("AuthType");
			if (obj is TreeListItem)
				sNumber = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sNumber = (string)obj;
			// The text is stored as an integer. A TreeListItem's Value or a string is parsed, and
			// any other type re-saves the current value.
			int iNumber = Globals.StringToLong(sNumber);

			SetValue("AuthType", iNumber);
		}


		public void SetActiveDirectory(object obj)
		{
			// Only an ActiveDirectoryProperty is used; any other object is ignored.
			ActiveDirectoryProperty ADS = obj as ActiveDirectoryProperty;
			if (ADS != null)
			{
				// Just the current user.
				if (ADS.bTestResults)
				{
					string sUsername = GetName();
					if (string.Compare(ADS.sUsername, sUsername) == 0)
					{
						SetPassword(ADS.sPassword);
						SetLdap(ADS.sLdap);
					}
				}
			}
		}
		#endregion



		#region User Timers
		public bool CheckKillUserTimers(out string sKillStatus, out List<string> StoppedTimerUserIds)
		{
			sKillStatus = "";
			StoppedTimerUserIds = new List<string>();

			// Four kill columns are checked, "KillTimer" and "KillTimer2" to "KillTimer4", and
			// each has its own status and id list.
			string sKillStatus1, sKillStatus2, sKillStatus3, sKillStatus4;
			List<string> UserTimerIds1, UserTimerIds2, UserTimerIds3, UserTimerIds4;
			// All four checks run before the results are combined, so every column is processed
			// even after one has stopped timers.
			bool bStopped1 = CheckKillUserTimers("KillTimer", out sKillStatus1, out UserTimerIds1);
			bool bStopped2 = CheckKillUserTimers("KillTimer2", out sKillStatus2, out UserTimerIds2);
			bool bStopped3 = CheckKillUserTimers("KillTimer3", out sKillStatus3, out UserTimerIds3);
			bool bStopped4 = CheckKillUserTimers("KillTimer4", out sKillStatus4, out UserTimerIds4);

			// Non-empty status messages are joined with CRLF, with no blank lines or leading
			// separator.
			if (!string.IsNullOrEmpty(sKillStatus1))
			{
				if (sKillStatus.Length > 0)
					sKillStatus += "\r\n";
				sKillStatus += sKillStatus1;
			}
			if (!string.IsNullOrEmpty(sKillStatus2))
			{
				if (sKillStatus.Length > 0)
					sKillStatus += "\r\n";
				sKillStatus += sKillStatus2;
			}
			if (!string.IsNullOrEmpty(sKillStatus3))
			{
				if (sKillStatus.Length > 0)
					sKillStatus += "\r\n";
				sKillStatus += sKillStatus3;
			}
			if (!string.IsNullOrEmpty(sKillStatus4))
			{
				if (sKillStatus.Length > 0)
					sKillStatus += "\r\n";
                sKillStatus += sKillStatus4;
			}

			// The id lists are appended in column order, so a user stopped under more than one
			// column appears more than once.
			if (UserTimerIds1 != null && UserTimerIds1.Count > 0)
				StoppedTimerUserIds.AddRange(UserTimerIds1);
			if (UserTimerIds2 != null && UserTimerIds2.Count > 0)
				StoppedTimerUserIds.AddRange(UserTimerIds2);
			if (UserTimerIds3 != null && UserTimerIds3.Count > 0)
				StoppedTimerUserIds.AddRange(UserTimerIds3);
			if (UserTimerIds4 != null && UserTimerIds4.Count > 0)
				StoppedTimerUserIds.AddRange(UserTimerIds4);

			// True when any of the four columns stopped at least one timer.
			return bStopped1 || bStopped2 || bStopped3 || bStopped4;
		}


		public bool CheckRestartUserTimers(out string sRestartStatus, out List<string> RestartedTimerUserIds)
		{
			sRestartStatus = "";
			RestartedTimerUserIds = new List<string>();

			string sRestartStatus1, sRestartStatus2, sRestartStatus3, sRestartStatus4;
			List<string> UserTimerIds1, UserTimerIds2, UserTimerIds3, UserTimerIds4;
			// Mirrors CheckKillUserTimers for the four restart columns, "RsrtTimer" to
			// "RsrtTimer4".
			bool bRestarted1 = CheckRestartUserTimers("RsrtTimer", out sRestartStatus1, out UserTimerIds1);
			bool bRestarted2 = CheckRestartUserTimers("RsrtTimer2", out sRestartStatus2, out UserTimerIds2);
			bool bRestarted3 = CheckRestartUserTimers("RsrtTimer3", out sRestartStatus3, out UserTimerIds3);
			bool bRestarted4 = CheckRestartUserTimers("RsrtTimer4", out sRestartStatus4, out UserTimerIds4);

			if (!string.IsNullOrEmpty(sRestartStatus1))
			{
				if (sRestartStatus.Length > 0)
					sRestartStatus += "\r\n";
				sRestartStatus += sRestartStatus1;
			}
			if (!string.IsNullOrEmpty(sRestartStatus2))
			{
				if (sRestartStatus.Length > 0)
					sRestartStatus += "\r\n";
				sRestartStatus += sRestartStatus2;
			}
			if (!string.IsNullOrEmpty(sRestartStatus3))
			{
				if (sRestartStatus.Length > 0)
					sRestartStatus += "\r\n";
				sRestartStatus += sRestartStatus3;
			}
			if (!string.IsNullOrEmpty(sRestartStatus4))
			{
				if (sRestartStatus.Length > 0)
					sRestartStatus += "\r\n";
                sRestartStatus += sRestartStatus4;
			}

			if (UserTimerIds1 != null && UserTimerIds1.Count > 0)
				RestartedTimerUserIds.AddRange(UserTimerIds1);
			if (UserTimerIds2 != null && UserTimerIds2.Count > 0)
				RestartedTimerUserIds.AddRange(UserTimerIds2);
			if (UserTimerIds3 != null && UserTimerIds3.Count > 0)
				RestartedTimerUserIds.AddRange(UserTimerIds3);
			if (UserTimerIds4 != null && UserTimerIds4.Count > 0)
				RestartedTimerUserIds.AddRange(UserTimerIds4);

			return bRestarted1 || bRestarted2 || bRestarted3 || bRestarted4;
		}


		/// <summary>
		/// Works in three steps: a cheap query checks that the column holds any value, the due
		/// users are found, and TaskSet stops their running timers.
		/// </summary>
		public bool CheckKillUserTimers(string sKillTimerDbColumn, out string sKillStatus, out List<string> StoppedTimerUserIds)
		{
            // Sleep(0) gives up the rest of this thread's time slice.
            System.Threading.Thread.Sleep(0);	// Allow other threads to interact before database processing.

			sKillStatus = "";
			StoppedTimerUserIds = new List<string>();

            // The count query replaces the select command and fills its own tables, so it runs on
            // a separate UserSet.
            UserSet UserSet = new UserSet(GlobalVars);
            int iNumUsers = UserSet.QueryHasKillOrRestartTimerValue(sKillTimerDbColumn);
			if (iNumUsers <= 0)
				return false;

			List<string> UserIds;
			List<DateTime> KillTimes;
			FindUsersForKillOrRestartTimer(sKillTimerDbColumn, out UserIds, out KillTimes);
			if (UserIds.Count == 0)
				return false;

			TaskSet TaskSet = new TaskSet(GlobalVars);
			// UserIds and KillTimes are parallel lists, where the same index gives a user and that
			// user's kill time.
			return TaskSet.StopAllRunningTimersByKillTime(out sKillStatus, UserIds, KillTimes, out StoppedTimerUserIds);
		}


		/// <summary>
		/// Same three steps as CheckKillUserTimers, ending in TaskSet.StartTimersByRestartTime.
		/// </summary>
		public bool CheckRestartUserTimers(string sRestartTimerDbColumn, out string sRestartStatus, out List<string> RestartedTimerUserIds)
		{
            System.Threading.Thread.Sleep(0);	// Allow other threads to interact before database processing.

			sRestartStatus = "";
			RestartedTimerUserIds = new List<string>();

            UserSet UserSet = new UserSet(GlobalVars);
            int iNumUsers = UserSet.QueryHasKillOrRestartTimerValue(sRestartTimerDbColumn);
			if (iNumUsers <= 0)
				return false;

			List<string> UserIds;
			List<DateTime> RestartTimes;
			FindUsersForKillOrRestartTimer(sRestartTimerDbColumn, out UserIds, out RestartTimes);
			if (UserIds.Count == 0)
				return false;

			TaskSet TaskSet = new TaskSet(GlobalVars);
			return TaskSet.StartTimersByRestartTime(out sRestartStatus, UserIds, RestartTimes, out RestartedTimerUserIds);
		}


		public void FindUsersForKillOrRestartTimer(string sKillOrRestartTimerDbColumn, out List<string> UserIds, out List<DateTime> KillOrRestartTimes)
        {
            UserIds = new List<string>();
            KillOrRestartTimes = new List<DateTime>();

            // Reloads the global user set and stores it back in GlobalVars before scanning, so the
            // rows reflect the current database.
            GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
            if (GlobalVars.GlobalUserSet == null || GlobalVars.GlobalUserSet.Tables == null || GlobalVars.GlobalUserSet.Tables.Count == 0)
                return;

            DataTable Table = GlobalVars.GlobalUserSet.Tables[GlobalVars.GlobalUserSet.sDbTable];
            if (Table == null)
                return;

            foreach (DataRow Row in Table.Rows)
            {
                UserSet UserSet = GetUserSet(Row["GUID"].ToString(), true);
                if (UserSet == null)
                    continue;

                // Groups and inactive users are skipped; a group's time only reaches its members
                // through the parent fallback below.
                if (!UserSet.IsActive() || UserSet.IsGroup())
                    continue;

                string sUserId = UserSet.GetGUID();

                // The time comes from the user or, failing that, the nearest ancestor with one
                // set.
                DateTime dKillOrRestart = GlobalVars.GlobalUserSet.GetKillOrRestartTimer(sUserId, sKillOrRestartTimerDbColumn, true);
                // A year of 1970 or earlier is read as no time set, which also covers an empty
                // default DateTime.
                if (dKillOrRestart.Year > 1970)
                {
                    // The current time is converted to the user's time zone before the comparison,
                    // so a time is due when it is at or before the user's local now.
                    DateTime dLocalNow = UserSet.ConvertDateWithUserTimeZone(DateTime.Now, false);
                    // Each user is added once, and the time is added at the same index so the two
                    // lists stay parallel.
                    if (dKillOrRestart <= dLocalNow && UserIds.IndexOf(sUserId) < 0)
                    {
                        UserIds.Add(sUserId);
                        KillOrRestartTimes.Add(dKillOrRestart);
                    }
                }
            }
        }


		/// <summary>
		/// Returns Killtimer value checking parent chain.
		/// </summary>
		public DateTime GetKillOrRestartTimer(string sUserId, string sTimerDbColumn, bool bCheckParent)
		{
			// An empty id gives the default DateTime, whose year 1 callers read as unset.
			if (string.IsNullOrEmpty(sUserId))
				return new DateTime();

			DateTime dKillOrRes = new DateTime();

			UserSet UserSet = GetUserSet(sUserId, true);
			if (UserSet != null)
				dKillOrRes = UserSet.GetKillOrRestartTimersAt(sTimerDbColumn);
			// The user's own value wins whenever it is later than 1970.
			if (dKillOrRes.Year > 1970)
				return dKillOrRes;

			if (bCheckParent)
			{
				string sParentId = GetParentId(sUserId);
				if (!string.IsNullOrEmpty(sParentId))
				{
					// Warning: RECURSION!
					dKillOrRes = GetKillOrRestartTimer(sParentId, sTimerDbColumn, bCheckParent);
                    int i = dKillOrRes.Year;
                    return dKillOrRes;
				}
			}

			return dKillOrRes;
		}


        public int QueryHasKillOrRestartTimerValue(string sDbKillOrRestartTimerColumn)
        {
            // Only plain column names may be placed in the query.
            if (string.IsNullOrEmpty(sDbKillOrRestartTimerColumn))
                return 0;
            // Names with anything other than letters, digits or underscores give 0, because the
            // name is placed into the SQL text directly.
            foreach (char ch in sDbKillOrRestartTimerColumn)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_')
                    return 0;
            }

            string sWhere = "";
            // Counts rows where the column is not null and greater than 1.
            sWhere += sDbKillOrRestartTimerColumn + " IS NOT NULL AND " + sDbKillOrRestartTimerColumn + " > 1";
            // Replaces this instance's select command, so a later Fill on the same instance runs
            // this query too.
            SelectCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere, Connection);
            DataAdapter.SelectCommand = SelectCommand;

            // Fill loads into this instance's tables. The callers each use a new UserSet, so the
            // row count below covers only this query.
            Fill();

            DataTable Table = Tables[sDbTable];
            if (Table != null && Table.Rows.Count > 0)
                return Table.Rows.Count;
            else
                return 0;
        }
		#endregion User Timers
    }
}
