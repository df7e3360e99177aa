using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection.Emit;
using System.Threading;
using System.ComponentModel;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace cysafen
{
    /*
	 * Do not code property types that represent other tables, like BaseProject and User.
	 * They will be reset in New() routine when an information set is loaded.

	 * If they are coded here then they won't get NULL when a new row is created. Their
	 * values will be the same as the last object created.

	*/
    public partial class UserSet : BaseDataSet
    {
		#region MergeChildClasses
		//***************************************************
		// OPTIONAL METHODS CODED BY CHILD CLASSES
		// Subclasses of this class may optionally implement methods below to merge
		// their specific programming methods with the actions of this base class.

		protected override System.Collections.Generic.List<string> GetReservedKeywordCheckFields()
        {
            return new List<string>() { "User", "Fullname", "EmployeeNum" };
		}

		/// <summary>
		/// If subclass implements this method, it is called from the default
		/// clase InitRowEnd().
		/// </summary>
		/// <param name="NewRow"></param>
		public override void InitRowEnd(ref DataRow NewRow)
		{
			DateTime dateNow = DateTime.Now;
			string sTime = dateNow.ToString();
			
			NewRow["Active"] = "1";
			NewRow["Login"] = "1";

			NewRow["Admin"] = "0";
			NewRow["Workgroup"] = "0";
			NewRow["GetEmails"] = "1";
			NewRow["QBInclude"] = "1";
			NewRow["WeekStart"] = "0";
			NewRow["KillTimer"] = "0";
			NewRow["KillTimer2"] = "0";
			NewRow["KillTimer3"] = "0";
			NewRow["KillTimer4"] = "0";
			NewRow["RsrtTimer"] = "0";
			NewRow["RsrtTimer2"] = "0";
			NewRow["RsrtTimer3"] = "0";
			NewRow["RsrtTimer4"] = "0";
			NewRow["AuthType"] = "0";
			NewRow["ResourceType"] = "0";
			NewRow["MileageRate"] = "0";
		}

		/// <summary>
		/// Saves the record. For an existing user whose billing type or rates
		/// changed, recalculates the timelog and task cost values in a new thread.
		/// </summary>
		public override void Update()
		{
			System.Data.DataTable dt = Tables[sDbTable];
			bool bNewRecord = !bDeleting
			                  && dt != null
			                  && dt.Rows.Count > 0
			                  && dt.Rows[0].RowState == System.Data.DataRowState.Added;

			base.Update();
			if (bNewRecord)
			{
				// creating new user
				return;
			}

			if (HasColumnChanged("BillingType") || HasColumnChanged("BillingRate") || HasColumnChanged("HourlyRate"))
			{
				UpdateTimelogAndTaskCostValuesInNewThread();
			}
		}

		/// <summary>
		/// Required to invoke this method after changing rates for a user or workgroup, otherwise
		/// the timelog and timesheet tables won't show the change. This is by design so that changes
		/// to the cost values of timelog records are deliberate, since they could affect an
		/// invoice or payment that had already been generated, and make it not match the Qb import.
		/// </summary>
		public void UpdateTimelogAndTaskCostValuesInNewThread()
		{
			string sGuid = GetGUID();
			Thread thread = new Thread(() => RunInThreadUpdateTimelogAndTaskCostValues(sGuid));
			thread.Start();
		}

		public void RunInThreadUpdateTimelogAndTaskCostValues(string sGuid)
		{
			try
			{
				GetGlobalUserSet(true);
				TaskSet ts = new TaskSet(GlobalVars);
				ProjectTaskSet pts = new ProjectTaskSet(GlobalVars);
				ArrayList aiTaskIds;
				ArrayList aiProjTaskIds;
				ts.UpdateCostValuesForUsers(sGuid, out aiTaskIds);
				pts.UpdateCostValuesForUsers(sGuid, out aiProjTaskIds);


				// An assignement change only affects the projecttaskcostview, but to avoid a 
				// a separate Udpdate operation later. Do it now.

				ArrayList aiAssignIds = new ArrayList();
				foreach (string sId in aiTaskIds)
				{
					if (aiProjTaskIds.IndexOf(sId) < 0)
					{
						aiAssignIds.Add(sId);
					}
				}

				pts.UpdateCostValuesByIds(aiAssignIds);
			}
			catch (Exception ex)
			{
				var err = ex.Message;
				Thread.Sleep(0);
			}
		}

		public override void UIActionOnNewRecordCreated()
		{
			base.UIActionOnNewRecordCreated();

			// don't define an admin as the first user in the database
			if (!IsGroup())
			{
				if (HasRight(UR_SUPERUSER))
				{
					// if admin was cleared (set to false) then database won't update
					// when UpdateRightString() is called
					SetRight(UR_SUPERUSER, false);
					Update();
					GetGlobalUserSet(true);
				}
			}
		}

		#endregion

		#region Verification methods

		public bool VerifyUserId(string sUserId)
		{
			if (String.IsNullOrEmpty(sUserId))
				return false;

			if (GetUserSet(sUserId, false) == null)
				return false;

			return true;
		}

		public bool IsBarcodeScanOnly()
		{
			if (IsAdmin())
				return false;

			bool bViewTimelogs = HasRight(UR_VIEW_TL);
			bool bViewTimesheets = HasRight(UR_VIEW_TS);
			bool bViewTasks = HasRight(UR_VIEW_PT);
			bool bViewExpense = HasRight(UR_VIEW_EX);
			bool bViewBilling = HasRight(UR_VIEW_BL);
			bool bViewTimeoff = HasRight(UR_VIEW_TO);
			bool bViewInvoice = HasRight(UR_VIEW_IN);

			if (bViewTimelogs || bViewTimesheets || bViewTasks || bViewExpense || bViewBilling || bViewTimeoff || bViewInvoice)
				return false;

			return true;
		}

		public override void AfterFill()
		{
			base.AfterFill();
			BuildLookupDictionaries();
		}

		private void BuildLookupDictionaries()
		{
			Dictionary<string, string> userParentDictionary = new Dictionary<string, string>();
			DataTable usersTable = Tables["Users"];

			if (usersTable != null && usersTable.Rows.Count > 0)
			{
				foreach (DataRow userRow in usersTable.Rows)
				{
					string userId = userRow["GUID"].ToString();
					string parentId = userRow["ParentUID"].ToString();

					// Skip invalid records where GUID is missing
					if (string.IsNullOrEmpty(userId)) continue;
					if (string.IsNullOrEmpty(parentId)) continue;

					// Check if UserId already exists (should be unique)
					if (userParentDictionary.ContainsKey(userId)) continue;

					// Populate dictionary for User ID to Parent ID
					userParentDictionary.Add(userId, parentId);
				}
			}

			// Save the dictionary to GlobalVars for future use
			GlobalVars.UserParentDictionary = userParentDictionary;
		}

		#endregion


		#region Actions
		public bool CheckUserLogin(ref UserLogin UserLogin, out string sError)
        {
			sError = "";

			if (String.IsNullOrEmpty(UserLogin.sUsername))
			{
				sError = "The username was empty";
				return false;
			}

			UserSet oAdUser = new UserSet(GlobalVars);
			GlobalVars.GlobalUserSet = GetGlobalUserSet(true);  // adds clone of this userset to globalvars

			if (GlobalVars.GlobalUserSet.GetNumRecords() == 0)
			{
				// allow this user to log in. It will be the client's signal to open
				// create admin user dialog window
				return oAdUser.CreateDefaultUser(ref UserLogin, out sError);
			}
			else if (String.Compare(UserLogin.sUsername, "SupportLogin", true) == 0
			 && UserLogin.sPassword == SUPPORT_LOGIN_PWD)
			{
				return QuerySupportLoginAdminUser(ref UserLogin, out sError);
			}
			else if (String.Compare(UserLogin.sUsername, "EmergencyLogin", true) == 0
			 && UserLogin.sPassword == CUSTOMER_LOGIN_PWD)
			{
				return QuerySupportLoginAdminUser(ref UserLogin, out sError);
			}

			// now, all other logins. Query the db
			UserSet UserSet = new UserSet(GlobalVars);
			string sUserId = UserSet.QueryByName(UserLogin.sUsername);
			string sUsername = UserSet.GetName();
			string sPassword = UserSet.GetPassword();
			UserSet.GetLdap();
			string sLdap;
			int nAuthType = GetAuthTypeThroughParents(sUserId, out sLdap);
			if (nAuthType == 0)
				nAuthType = (int)AuthType.AUTH_INTERNAL_ACCOUNT;

			bool bInternalAuth = nAuthType == (int)AuthType.AUTH_INTERNAL_ACCOUNT;
			bool bActiveDirAuth = nAuthType == (int)AuthType.AUTH_LDAP_ACCOUNT;
			bool bUserExistsInDatabase = !String.IsNullOrEmpty(sUserId);
			bool bPasswordCorrect = (sPassword == UserLogin.sPassword);
			if (bInternalAuth && (!bUserExistsInDatabase || !bPasswordCorrect))
			{
				sError = "Username or password is incorrect";
				return false;
			}

			if (UserSet.IsGroup())
			{
				sError = "The username refers to a workgroup, not an actual user";
				return false;
			}

			if (!UserSet.IsActive())
			{
				sError = "The user is not active";
				return false;
			}

			if (!UserSet.CanLogIn())
			{
				sError = "Login is not enabled for this user";
				return false;
			}

			if (!UserSet.IsHumanResource())
			{
				var sResourceType = UserSet.GetResourceTypeAsString();
				sError =  "The username refers to a " + sResourceType + ", not an actual human resource";
				return false;	
			}

			if (bActiveDirAuth)
			{
				// Group policy sets which Ad server to use.
				if (String.IsNullOrEmpty(sLdap))
				{
					sError = "LDAP server value is missing from user profile";
					return false;
				}

				if (!Globals.AuthenticateActiveDirectory(sLdap, sUsername, UserLogin.sPassword, out sError))
				{
					// Maybe the internal authentication was malfunctioning, so let it work
					// when they enter a password that the LDAP will accept
					if (sPassword != UserLogin.sPassword // so this won't be triggered twice for bad login
					    && Globals.AuthenticateActiveDirectory(sLdap, sUsername, UserLogin.sPassword, out sError))
					{
						// accept what the AD authenticates. save as new internal password.
						try
						{
							UserSet.SetPassword(UserLogin.sPassword);
							UserSet.Update();
						}
						catch (Exception ex2)
						{
							var err2 = ex2.Message;
						}

						// the user logs in this time with the right password
						FillUserLoginFromUserSet(UserSet, ref UserLogin);
						return true;
					}

					sError = "Cannot authenticate with Active Directory.\r\n"
						   + "\r\n"
						   + "Check the username, password, and LDAP setting in the user profile.\r\n"
						   + "\r\n" 
						   + "\r\n"
						   + "\r\n"
						   + "Troubleshooting info:\r\n" + sError;
					return false;
				}
				
				
				// Authenticated OK.......
			}

			FillUserLoginFromUserSet(UserSet, ref UserLogin);

			var oGlobalTaskSet = GetGlobalUserSet(false);
			TimeOffPolicySet.bDeferTimeOffAccruals = oGlobalTaskSet.HasFeature(Globals.UF_DEFER_TO_ACCRUAL, true);
			TimeOffPolicySet.bDeferAccrueNow = false;

			return true;
		}

		public void FillUserLoginFromUserSet(UserSet UserSet, ref UserLogin UserLogin)
		{
			UserLogin.sUserId = UserSet.GetGUID();
			UserLogin.sUsername = UserSet.GetValue("User");
			UserLogin.sPassword = UserSet.GetPassword();
			UserLogin.bAdmin = UserSet.IsAdmin();
			UserLogin.bSuperuser = UserSet.IsSuperUser();
			UserLogin.sEmail = UserSet.GetEmail();
			UserLogin.WeekStart = UserSet.GetWeekStart();
			UserLogin.sLocale = UserSet.GetLocale(true);
			UserLogin.TimeZoneInfo = UserSet.GetTimeZone(true); 
			UserLogin.sISO4217CurrencyCode = ""; // not stored in db yet
			UserLogin.sCurrencySym = UserSet.GetCurrencySym(true);
			if (!String.IsNullOrEmpty(UserSet.GetEmailFrom() ))
				UserLogin.sEmail = UserSet.GetEmailFrom();
		}

		public bool QuerySupportLoginAdminUser(ref UserLogin UserLogin, out string sError)
        {
			sError = "Could not find admin user to log in with";

			UserSet UserSet = new UserSet(GlobalVars);
            if (UserSet.QueryAdmins() == 0)
				return false;
			DataTable dt = UserSet.Tables[UserSet.sDbTable];
			if (dt == null)
				return false;
	
			// look for superuser first
			foreach (DataRow dr in dt.Rows)
            {
				string sUsername = dr["User"].ToString();
				string sUserId = dr["GUID"].ToString() ;
				UserSet UserSetAdmin = GetUserSet(sUserId, true) ;
				if (UserSetAdmin!= null && UserSetAdmin.IsSuperUser())
				{
					FillUserLoginFromUserSet(UserSetAdmin, ref UserLogin);
					sError = "";
					return  true;
				}
            }

			// find first admin with lowest rights
			UserSet MinimumRightsAdmin = null;
			foreach (DataRow dr in dt.Rows)
			{
				string sUsername = dr["User"].ToString();
				string sUserId = dr["GUID"].ToString();
				UserSet UserSetAdmin = GetUserSet(sUserId, true);
				if (UserSetAdmin != null)
				{
					if (MinimumRightsAdmin == null)
					{
						// always take the first admin
						MinimumRightsAdmin = UserSetAdmin;
					}

					// after that, compare to see which has fewest rights
					int nMaxRights = MinimumRightsAdmin.CountUncheckedRights();
					if (UserSetAdmin.CountUncheckedRights() < nMaxRights)
					{
						MinimumRightsAdmin = UserSetAdmin;
					}
				}
			}

			if (MinimumRightsAdmin == null)
				return false;

			// found it
			sError = "";
			FillUserLoginFromUserSet(MinimumRightsAdmin, ref UserLogin);
			return true;
		}

		/// <summary>
		/// Queries the database for active non-workgroup user.
		/// </summary>
		/// <returns>
		/// The number of active non workgroup users.
		/// </returns>
		public int QueryNumNonWorkgroupUsers()
        {
			UserSet oUserSet = new UserSet(GlobalVars );
			return oUserSet.QueryActiveNonWorkgroupUsers();
		}

		/// <summary>
		/// Checks if user GUID has circular reference to itself via assigned parent.
		/// </summary>
		/// <returns>True if circular reference found</returns>
		public bool QueryHasCircularReference()
        {
			List<string> oParentIds = new List<string>();
			return QueryHasCircularParent(ref oParentIds);
		}

		public bool QueryHasCircularParent(ref List<string> Parents)
        {
			UserSet UserSet = null;
			string sUserId = GetGUID();
			string sParentId = GetValue("ParentUID");
			if (string.IsNullOrEmpty(sParentId))
				return false;

			// catch trivial case
			if (String.Compare(sParentId, sUserId, true) == 0)
				return true;

			// have we visited this parent already?
			if (Parents.Contains(sParentId))
				return true;
			

			// Add parent to list of Parents so we can detect cycles
			Parents.Add(sParentId);
			UserSet = GetUserSet(sParentId, true);
			if (UserSet == null)
				return false;

			// recursively call. does parent have circular reference
			if (UserSet.QueryHasCircularParent(ref Parents))
				return true;


			return false;
        }

		#endregion


		#region GetSetters
		public string GetFullName(bool bUsernameIfNoFullname)
        {
			string sName = GetValue("Fullname");
			if (String.IsNullOrEmpty (sName)
				&& bUsernameIfNoFullname)            
				sName = GetName();

			return sName;
		}

		public string GetParentId()
        {
			return GetParentId(GetValue("GUID"));
		}

		public void SetParentId(string sParentId)
        {
			SetValue("ParentUID", sParentId);

			// verify no circular reference
			if (QueryHasCircularReference())
				throw new Exception("This operation created a circular parent reference.");
		}

		public string GetParentId(string sUserId)
		{
			if (string.IsNullOrEmpty(sUserId))
			{
				return "";
			}

			Dictionary<string, string> userParentDictionary = GlobalVars.UserParentDictionary;
			if (userParentDictionary != null && userParentDictionary.TryGetValue(sUserId, out var parentId))
			{
				return parentId;
			}

			// Else fall back on old method
			return GetValue(sUserId, "ParentUID");
		}
		public UserSet GetParentUserSet()
        {
			string sParentId = GetParentId();
			return GetUserSet(sParentId, false);
        }

		public string GetParentName()
        {
			string sUserId = GetValue("ParentUID");
			UserSet UserSet = GetUserSet(sUserId, false);
			if (UserSet != null)
				return UserSet.GetName();

			return "";
		}

		public void SetParent(object obj)
		{
			if (obj == null)
				return;

			// maybe it's the guid of the link
			string sUserId = GetValue("ParentUID");

			// or it's the name of the link, and we should query for it
			if (obj is TreeListItem)
				sUserId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sUserId = (string)obj;

			if (String.Compare(sUserId, GetGUID(), true) == 0)
			{
				// If you use this to specify "parent of itself" then it just has no parent at all.
				return;
			}

			if (VerifyUserId(sUserId) == false)
			{
				// this also checks for the workgroup number, to handle a translated value from db
				UserSet queryUser = new UserSet(GlobalVars);
				sUserId = queryUser.QueryByNameOrId(sUserId);
				if (!queryUser.VerifyUserId(sUserId))
				{
					return;
				}
			}

            // only workgroups can be parents
            UserSet UserSet = GetUserSet(sUserId, false);
			var sUsername = UserSet.GetValue("User");
			if (!UserSet.IsGroup())
				return;

			SetParentId(sUserId);
		}

		public StandardValuesCollection GetWorkgroupComboBoxListChoices()
		{
			GlobalVars.GlobalUserSet = GetGlobalUserSet(false);
			StandardValuesCollection svc = GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, false);

			// filter everything except workgroup types
			var grouponlyList = new List<TreeListItem>();
			foreach (TreeListItem tli in svc)
			{
				string sUserId = tli.Value as string;
				UserSet us = GetUserSet(sUserId, false);
				if (us != null && us.IsGroup())
				{
					tli.ChildItems = new List<TreeListItem>();
					tli.Parent = null;
					grouponlyList.Add(tli);
				}
			}
			return new StandardValuesCollection(grouponlyList);
		}

		public string GetManagerId()
        {
			return GetValue("ManagerID");
		}
		public string GetManagerName()
		{
			string sUserId = GetValue("ManagerID");
			return GetUserName(sUserId);
		}

		public void SetManager(object obj)
		{
			if (obj == null)
				return;

			// maybe it's the guid of the link
			string sUserId = GetValue("ManagerID");

			// or it's the name of the link, and we should query for it
			if (obj is TreeListItem)
				sUserId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sUserId = (string)obj;

			if (String.Compare(sUserId, GetGUID(), true) == 0)
			{
				// If you use this to specify "manager of itself" then it just has no parent at all.
				return;
			}
			
			UserSet UserSetChild = new UserSet(GlobalVars);
			if (UserSetChild.VerifyUserId(sUserId) == false)
			{
				// this also checks for the workgroup number, to handle a translated value from db
				UserSet queryUser = new UserSet(GlobalVars);
				sUserId = queryUser.QueryByNameOrId(sUserId);
				if (!queryUser.VerifyUserId(sUserId))
				{
					return;
				}
			}

			UserSet UserSet = GetUserSet(sUserId, false);
			var sUsername = UserSet.GetValue("User");
			if (UserSet.IsGroup())
				return;

			SetValue("ManagerID", sUserId);
		}

		public double GetClientRate()
		{
			double dBillRate = GetValueAsDouble("BillingRate");

			return dBillRate;
		}
		public double GetSalaryRate()
        {
			return GetValueAsDouble("HourlyRate");
		}

		/// <summary>
		/// Changes the client rate, but caller must still update userlist after this call because
		/// it method does not do GetUserSet(false) at the end.
		/// </summary>
		/// <param name="dNewRate"></param>
		public void SetClientRateNoUpdate(double dNewRate)
        {
			SetValue("BillingRate", dNewRate.ToString());
		}
		public void SetSalaryRateNoUpdate(double dNewRate)
		{
			SetValue("HourlyRate", dNewRate.ToString());
		}

		public void SetClientRateUpdate(object obj)
		{
			if (obj == null)
				return;

			double dOldRate = GetClientRate();
			double dNewRate = Globals.StringToDouble(obj);
			SetClientRateNoUpdate(dNewRate);
		}

		public void SetSalaryRateUpdate(object obj)
		{
			if (obj == null)
				return;

			double dOldRate = GetSalaryRate();
			double dNewRate = Globals.StringToDouble(obj);
			SetSalaryRateNoUpdate(dNewRate);
		}

		public string GetRoleName()
		{
			string sRoleId = GetValue("RoleID");
			return new RoleSet(GlobalVars).QueryName(sRoleId);
		}

		public void SetRole(object obj)
		{
			if (obj == null)
				return;

			// maybe it's the guid of the link
			string sRoleId = GetValue("RoleID");

			// or it's the name of the link, and we should query for it
			if (obj is TreeListItem)
				sRoleId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sRoleId = (string)obj;

			// If a fk record was deleted, it would no longer exist in the db.
			RoleSet RoleSetTest = GetRoleSet(sRoleId, false);
			if (RoleSetTest == null)
			{
				// maybe it's the name of a foreign item
				RoleSet oRoleSet = new RoleSet(GlobalVars);
				string sGUID = oRoleSet.QueryByName(sRoleId);
				if (!String.IsNullOrEmpty(sGUID))
				{
					sRoleId = sGUID;
				}
				else
				{
					return;
				}
			}

			SetValue("RoleID", sRoleId);
		}

		// ── AI Provider ──────────────────────────────────────────────────────

		public string GetAiProviderName()
		{
			string sAiProviderId = GetValue("AiProviderID");
			return new AiProviderSet(GlobalVars).QueryName(sAiProviderId);
		}

		public void SetAiProvider(object obj)
		{
			if (obj == null) return;

			string sAiProviderId = GetValue("AiProviderID");
			if (obj is TreeListItem)
				sAiProviderId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sAiProviderId = (string)obj;

			SetValue("AiProviderID", sAiProviderId);
		}

		/// <summary>Sets the AI provider and clears the AI model when the provider changes.</summary>
		public void SetAiProviderUpdate(object obj)
		{
			string sOldId = GetValue("AiProviderID");
			SetAiProvider(obj);
			string sNewId = GetValue("AiProviderID");
			// Only clear when the provider truly changed to a different non-empty value
			if (!string.IsNullOrEmpty(sNewId) && sNewId != sOldId)
				SetValue("AiModelID", "");
		}

		// ── AI Failover Provider ─────────────────────────────────────────────

		public string GetAiFailoverProviderName()
		{
			string sAiProviderId = GetValue("AiFailoverProviderID");
			return new AiProviderSet(GlobalVars).QueryName(sAiProviderId);
		}

		public void SetAiFailoverProvider(object obj)
		{
			if (obj == null) return;

			string sAiProviderId = GetValue("AiFailoverProviderID");
			if (obj is TreeListItem)
				sAiProviderId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sAiProviderId = (string)obj;

			SetValue("AiFailoverProviderID", sAiProviderId);
		}

		public void SetAiFailoverProviderUpdate(object obj)
		{
			string sOldId = GetValue("AiFailoverProviderID");
			SetAiFailoverProvider(obj);
			string sNewId = GetValue("AiFailoverProviderID");
			if (string.IsNullOrEmpty(sNewId) || sNewId == "0" || sNewId == sNoItems
				|| sNewId != sOldId)
				SetValue("AiFailoverModelID", "");
		}

		// ── AI Failover Model ────────────────────────────────────────────────

		public string GetAiFailoverModelName()
		{
			string sAiModelId = GetValue("AiFailoverModelID");
			return new AiModelSet(GlobalVars).QueryName(sAiModelId);
		}

		public void SetAiFailoverModel(object obj)
		{
			if (obj == null) return;

			string sAiModelId = GetValue("AiFailoverModelID");
			if (obj is TreeListItem)
				sAiModelId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sAiModelId = (string)obj;

			SetValue("AiFailoverModelID", sAiModelId);
		}

		/// <summary>
		/// Returns the user's failover model, checking parent users if this
		/// user doesn't have one set.
		/// </summary>
		public AiModelSet GetLoggedInUserAiFailoverModelSet(bool bCheckParent = true)
		{
			UserSet user = GetLoggedInUserSet();
			return user?.GetAiFailoverModelSet(bCheckParent);
		}

		/// <summary>
		/// Returns the user's AI failover model, checking parent users if this
		/// user doesn't have one set.
		/// </summary>
		public AiModelSet GetAiFailoverModelSet(bool bCheckParent = true)
		{
			string sAiModelId = GetValue("AiFailoverModelID");
			AiModelSet modelSet = GetAiModelSet(sAiModelId, false);
			if (modelSet != null)
				return modelSet;

			if (bCheckParent)
			{
				UserSet parentUserSet = GetUserSet(GetParentId(), true);
				if (parentUserSet != null)
					return parentUserSet.GetAiFailoverModelSet(bCheckParent);
			}
			return null;
		}

		// ── AI Model ─────────────────────────────────────────────────────

		public string GetAiModelName()
		{
			string sAiModelId = GetValue("AiModelID");
			return new AiModelSet(GlobalVars).QueryName(sAiModelId);
		}

		public void SetAiModel(object obj)
		{
			if (obj == null) return;

			string sAiModelId = GetValue("AiModelID");
			if (obj is TreeListItem)
				sAiModelId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sAiModelId = (string)obj;

			SetValue("AiModelID", sAiModelId);
		}

		/// <summary>
		/// Returns the user's model, checking parent users if this
		/// user doesn't have one set.
		/// </summary>
		public AiModelSet GetLoggedInUserAiModelSet(bool bCheckParent = true)
		{
			UserSet user = GetLoggedInUserSet();
			return user?.GetAiModelSet(bCheckParent);
		}

		/// <summary>
		/// Returns the user's AI model, checking parent users if this
		/// user doesn't have one set.
		/// </summary>
		public AiModelSet GetAiModelSet(bool bCheckParent = true)
		{
			string sAiModelId = GetValue("AiModelID");
			AiModelSet modelSet = GetAiModelSet(sAiModelId, true);
			if (modelSet != null)
				return modelSet;

			if (bCheckParent)
			{
				UserSet parentUserSet = GetUserSet(GetParentId(), true);
				if (parentUserSet != null)
					return parentUserSet.GetAiModelSet(bCheckParent);
			}
			return null;
		}

		/// <summary>
		/// Encrypts and stores the Google API access and refresh tokens,
		/// plus the UTC expiry time for the access token.
		/// </summary>
		public void SaveGoogleTokens(string sAccessToken, string sRefreshToken, DateTime Expiry)
		{
			SetValue("GoogleAccessToken", Globals.Encrypt(sAccessToken, "YOUR_TOKEN_PASSPHRASE"));
			SetValue("GoogleRefreshToken", Globals.Encrypt(sRefreshToken, "YOUR_TOKEN_PASSPHRASE"));
			SetValue("GoogleTokenExpiry", Expiry.ToString());
			Update();
		}

		/// <summary>
		/// Reads the stored Google API tokens from the user record, decrypts
		/// the access and refresh tokens, and parses the stored expiry time into
		/// 'Expiry'. Returns false if there is no stored refresh token,
		/// meaning the user needs to go through the OAuth consent flow
		/// at least once before Google API features work. Otherwise, returns true.
		/// </summary>
		public bool LoadGoogleTokens(out string sAccessToken,
									out string sRefreshToken,
									out DateTime Expiry)
		{
			sAccessToken = Globals.Decrypt(GetValue("GoogleAccessToken"), "YOUR_TOKEN_PASSPHRASE");
			sRefreshToken = Globals.Decrypt(GetValue("GoogleRefreshToken"), "YOUR_TOKEN_PASSPHRASE");
			string sExpiry = GetValue("GoogleTokenExpiry");
			Expiry = DateTime.TryParse(sExpiry, out DateTime exp) ? exp : DateTime.MinValue;
			return !string.IsNullOrEmpty(sRefreshToken);
		}

		/// <summary>
		/// Clears all Google API tokens from the user record. Call this if
		/// the user revokes access or if a token refresh fails permanently.
		/// </summary>
		public void ClearGoogleTokens()
		{
			SetValue("GoogleAccessToken", "");
			SetValue("GoogleRefreshToken", "");
			SetValue("GoogleTokenExpiry", "");
			Update();
		}


		public Dictionary<string, string> GetResourceTypeDbValueTranslation()
		{
			return new Dictionary<string, string>()
			{
				{ "Human " , "0" },
				{ "Material", "1" },
				{ "Machine" , "2" },

			};
		}
		public StandardValuesCollection GetResourceTypeChoices()
		{
			Dictionary<string, string> types = GetResourceTypeDbValueTranslation();
			ArrayList choices = new ArrayList();
			foreach (string sLabel in types.Keys)
			{
				var sValue = types[sLabel];
				choices.Add(new TreeListItem(sLabel, sValue));
			}
			return new StandardValuesCollection(choices);
		}

		public string GetResourceTypeAsString()
        {
			if (IsGroup())
				return "Workgroup";
			return GetItemChoiceAsText(GetResourceTypeChoices(), "ResourceType", "Human");
        }

		public int GetResourceType()
        {
			return Globals.StringToLong(GetValue("ResourceType"));
        }

		/// <summary>
		/// A wrapper around the general SetValue method
		/// required to handle the combobox ResoureType property
		/// </summary>
		public void SetResourceType(object obj)
        {
			if (obj == null)
				return;

			// maybe it's the guid of the link
			string ResourceType = GetValue("ResourceType");

			// or it's the name of the link, and we should query for it
			if (obj is TreeListItem)
				ResourceType = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				ResourceType = (String)obj;

			SetValue("ResourceType", ResourceType);
		}

		public void SetResourceTypeUpdate(object obj)
        {
			int nType = GetResourceType();
			SetResourceType(obj);
			int nuType = GetResourceType();
		}

		public bool IsHumanResource()
		{
			return (GetResourceType() == 0);
		}
		public double GetMileageRate()
        {
			return GetValueAsDouble("MileageRate");
        }

		public double GetMileageRateCheckParents()
		{
			string sUser = GetName();
			double dMileRate = GetMileageRate();
			if (dMileRate > 0)
				return dMileRate;

			// No mileage rate, check parent's mileage rate
			UserSet ParentUserSet = GetParentUserSet();
			if (ParentUserSet != null)
				return ParentUserSet.GetMileageRateCheckParents();

			// There is no parent, get global default.
			return GlobalVars.DefaultMileageRate;
		}

        public void SetMileageRate(object obj)
        {
			double dRate = Globals.StringToDouble( obj);
			SetValue("MileageRate", dRate);
		}



		public string GetRoundingName()
		{
			RoundingSet roundingset = new RoundingSet(GlobalVars);
			string sRoundingId = GetValue("RoundingID");
			string sName = roundingset.QueryRoundingName(sRoundingId);
			if (IsTopLevelGroup() && sName == USEGROUPDEFAULT)
			{
				sName = "[No Rounding]";
			}
			return sName;
		}

		public void SetRounding(object obj)
		{
			if (obj == null)
				return;

			// maybe it's the guid of the link
			string sRoundingId = GetValue("RoundingID");

			// or it's the name of the link, and we should query for it
			if (obj is TreeListItem)
				sRoundingId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sRoundingId = (String)obj;

			SetValue("RoundingID", sRoundingId);
		}


		public string GetOvertimeId()
		{
			return GetValue("OvertimeID");
		}
		public string GetOvertimeName()
		{
			OvertimeSet overtimeset = new OvertimeSet(GlobalVars);
			string sOvertimeId = GetValue("OvertimeID");
			string sName = overtimeset.QueryOvertimeName(sOvertimeId);
			if (IsTopLevelGroup() && sName == USEGROUPDEFAULT)
			{
				sName = "[Do not calculate overtime]";
			}
			return sName;
		}

		public void SetOvertime(object obj)
		{
			if (obj == null)
				return;

			// maybe it's the guid of the link
			string sOvertimeId = GetValue("OvertimeID");

			// or it's the name of the link, and we should query for it
			if (obj is TreeListItem)
				sOvertimeId = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sOvertimeId = (String)obj;

			SetValue("OvertimeID", sOvertimeId);
		}


		public RoundingVars GetRoundingVars(string sUserId, double dDurationHours)
        {
			RoundingVars rndvars = new RoundingVars();
			string sGUID = GetRoundingProfile(sUserId);
			if (!string.IsNullOrEmpty(sGUID))
            {
				RoundingSet rndset = GetRoundingSet(sGUID, true);
				if (rndset != null)
                {
					rndvars.nRoundMinutes = (int)rndset.GetMinutesFromDuration(dDurationHours);
					rndvars.nRoundUpDown = (RoundingVars.RND_UPDOWN)rndset.GetMethod();
					rndvars.nRoundField = (RoundingVars.RND_FIELD)rndset.GetFields();
				}
            }

			return rndvars;
		}

		public string GetRoundingProfile(string sUserId, bool bCheckParent = true)
		{
			// RoudingId in full user hierarchy
			if (string.IsNullOrEmpty(sUserId))
				return "";

			string sRoundingId = "";
			if (bCheckParent)
			{
				var sParentId = GetParentId(sUserId);
				if (!string.IsNullOrEmpty(sParentId))
				{
					sRoundingId = GetRoundingProfile(sParentId, bCheckParent);
					bool bNoRounding = sRoundingId == "0"; // users can override parent's rouding settings with No Rounding
					if (!string.IsNullOrEmpty(sRoundingId) && !bNoRounding)
					{
						return sRoundingId;  // use the topmost ancestor who has a profile
					}
				}
			}

			// didn't check rounding rules higher up, so see if this user has a rule
			sRoundingId = GetValue(sUserId, "RoundingID");
			return sRoundingId;
		}

		// for stop timer at, restart timer at
		// Format is UserSet.NEVER or a time between 00:00:00 and 23:59:59
		public void SetStopOrRestartTimersAt(string sKillOrRestartTimerDbColumn, object obj)
		{
			string sType = GetValue(sKillOrRestartTimerDbColumn);

			if (obj is TreeListItem)
				sType = ((TreeListItem)obj).Value.ToString();
			else if (obj is string)
				sType = (String)obj;

			if (string.IsNullOrEmpty(sType))
			{
				sType = "0";
			}
			else if (sType == USEGROUPDEFAULT)
			{
				sType = "0";
			}
			else if (sType == NEVER)
			{
				sType = "1";
			}
			else if (sType.ToLower().StartsWith("never"))
			{
				sType = "1";
			}
			else
			{
				// Treat as a time,interpret as time
				DateTime dt;
				TimeSpan ts;
				DateTime dtNow = DateTime.Now;
				dtNow = dtNow.Date;
				sType = dtNow.ToShortDateString() + " " + sType;
				dt = Globals.StringToDateTime(sType);
				if (!Globals.IsValidDate(sType))
				{
					dtNow = DateTime.Now;
					dtNow = dtNow.Date;
					dt = dtNow.AddHours(18);  // set it to the default kickout time
				}

				DateTime dtTimer = dt;
				dtNow = DateTime.Now;
				ts = dtTimer - dtNow.Date;
				sType = ts.TotalSeconds.ToString();
			}


			int num = Globals.StringToLong(sType);
			num = Math.Max(num, 0);		// bind to [0 - 86399]
			num = Math.Min(num, 86399);
			SetValue(sKillOrRestartTimerDbColumn, (long)num);
		}

		public DateTime GetKillOrRestartTimersAt(string sTimerDbColumn)
		{
			try
			{
				int nTimerTimeSeconds = Globals.StringToLong(GetValue(sTimerDbColumn));
				if (nTimerTimeSeconds > 1)
				{
					var ts = new TimeSpan(0, 0, nTimerTimeSeconds);

					// make sure it is a valid time
					DateTime dt = DateTime.Now;
					dt = dt.Date;
					dt = dt + ts;
					return dt;
				}
			}
			catch (Exception ex)
			{
				var err = ex.Message;
			}

			return default;
		}


		public string GetStopOrRestartTimersAtAsString(string sKillOrRestartTimerDbColumn)
		{
			try
			{
 				bool bIsTopLevelGroup = IsTopLevelGroup();
				int nTimerTimeSeconds = Globals.StringToLong(GetValue(sKillOrRestartTimerDbColumn));
				if (nTimerTimeSeconds == 0)
				{
					// 0 means "use group"
					// or "never" in the case of the top group
					return (bIsTopLevelGroup) ? NEVER : USEGROUPDEFAULT;
				}
				else if (nTimerTimeSeconds == 1)
				{
					// 1 means never
					return NEVER;
				}

				var ts = new TimeSpan(0,0, nTimerTimeSeconds);

				// make sure it is a valid time
				DateTime dt = DateTime.Now.Date + ts;
				return dt.ToShortTimeString();
			}
			catch (Exception ex)
			{
				var err = ex.Message;
			}

			return USEGROUPDEFAULT;
		}

        public bool IsGroup()
        {
            return (Globals.StringToBool(GetValue("Workgroup")));
        }

		public bool IsTopLevelGroup()
        {
			// group without parent is top level group
            return IsGroup() && (String.IsNullOrEmpty(GetParentId()));
		}

		public bool IsMachine()
        {
			return (GetResourceType()==2);
        }

		public bool IsMaterials()
		{
			return (GetResourceType() == 1);
		}


		public bool ContainsTopLevelGroup(List<string> GroupAndUserIds)
		{
			if (GroupAndUserIds == null || GroupAndUserIds.Count == 0)
				return false;

			foreach (string sGUID in GroupAndUserIds)
			{
				UserSet UserSet = GetUserSet(sGUID, false);
				if (UserSet !=null && UserSet.IsTopLevelGroup())
					return true;
			}

			return false;
        }

		public override bool IsActive()
        {
            return Globals.StringToBool(GetValue("Active"));
        }

		public bool CanLogIn()
        {
            return Globals.StringToBool(GetValue("Login"));
        }

		public bool IsAdmin()
		{
			return (Globals.StringToBool(GetValue("Admin")));
		}

		public bool IsSuperUser()
        {
			if (!IsAdmin())
				return false;

			string sUserId = GetGUID();
			return (!GetGlobalUserSet(false).HasRight(sUserId, UR_USR_ASSIGN));
		}

		public bool IsGroup(string sUserId)
		{
			return Globals.StringToBool(GetValue(sUserId, "Workgroup"));
		}
		public bool IsActive(string sUserId)
		{
			return Globals.StringToBool(GetValue(sUserId, "Active"));
		}
		public bool IsActiveUser(string sUserId)
        {
			UserSet us = GetUserSet(sUserId , false) ;
			if (us == null)
				return false;

			return us.IsActive(sUserId) && !us.IsGroup(sUserId);
		}
		public bool IsGroupStatic(string sUserId)
		{
			UserSet UserSet = GetUserSet(sUserId, false);
			if (UserSet == null)
				return false;

			return UserSet.IsGroup(sUserId);
		}


        public void SetUsername(object obj)
        {
			if (obj == null )
				return ;

			string sNewUser = obj as string;
			if (!(obj is string))
				sNewUser = obj.ToString();

			string sOldUser = GetValue("User");
			if (String.IsNullOrEmpty(sNewUser))
				return;

			sNewUser = sNewUser.Trim();
			if  ( String.IsNullOrEmpty(sNewUser) )
				return;

			if (String.Compare(sNewUser, sOldUser, true) != 0)
			{
				SetValue("User", sNewUser);
				bool bLoggedInUserWindow = GlobalVars.UserLogin != null && (String.Compare(GlobalVars.UserLogin.sUsername, sOldUser, true) == 0);
				if (bLoggedInUserWindow)
				{
					GlobalVars.UserLogin.sUsername = sNewUser;
				}
				Update();

				// For referential integrity, the username might also be assigned as username to task records.
				BaseDataSet ReferenceCheckSet = new BaseDataSet(GlobalVars);
				ReferenceCheckSet.QueryUpdateDbColumn("Tasks", "Username", sOldUser, sNewUser);


				if (bLoggedInUserWindow)
				{
					// close and restart the user
					this.bRestartForLoggedInUserChange = true; 
				}
			}
		}

		public void SetActive(object obj)
        {
			bool bActive = Globals.StringToBool(obj);
			SetValue("Active", bActive ? "1" : "0");
        }

		public void SetAdmin(object obj)
		{
			bool bAdmin = Globals.StringToBool(obj);
			SetValue("Admin", bAdmin ? "1" : "0");
		}

		public void SetLogin(object obj)
		{
			bool bLogin = Globals.StringToBool(obj);
			SetValue("Login", bLogin ? "1" : "0");
		}

		public bool IsTimerRunning()
		{
			TaskSet ts = new TaskSet(GlobalVars);
			return ts.IsTimerRunning(GetGUID());
		}

		#endregion
	}
}
