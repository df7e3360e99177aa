/*
 * Handles user and workgroup menu commands, fills grid rows for users, and maps property-grid keys
 * to this record's values, setters and combo-box choices. PerformMenuItem first works out the
 * selected record and a parent GUID, then branches on the exact menu text; any text it does not
 * handle goes to the base class. The grid calls SetSpecialRowObjects for each user row and
 * SetGroupRowValues for group rows. The property grid calls GetPropertyObjectValue,
 * SetPropertyObjectValue and GetPropertyComboBoxListChoices with the same "_Property" key strings,
 * and each of them passes unknown keys to BaseDataSet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;

namespace cysafen
{
	public partial class UserSet : cysafen.BaseDataSet
	{
		//*****************************************************************************
		// NEW WINDOW SPECIAL FOR THIS RECORDSET CLASS
		//*****************************************************************************
		public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
		{
			// Both out parameters must be assigned before any return, so these defaults stand for
			// the branches that never set them: Rename, the timer branch, and a failed lookup.
			PostProcessMenuCmdItem = null;
			sNewRecordId = "";

			// These values start from this recordset, and the selected recordset below may replace
			// them.
			string sName = GetName();
			string sRecordId = GetGUID();
			string sNewName = "New User";
			string sParentId = "";

			UserSet SelectedUserSet = this;
			string sSelectedUserGuid = GetGUID();
			bool bSelectedIsGroup = IsGroup();
			// IF USED FROM CHILD RECORDSET, RECORDSET IS THE CHILD, CHANGE TO THIS RECORDSET
			if (MenuCmdItem != null && MenuCmdItem.SenderRecordset != null && MenuCmdItem.SenderRecordset is UserSet)
			{
				SelectedUserSet = (UserSet)MenuCmdItem.SenderRecordset;
			}
			if (SelectedUserSet != null)
			{
				sName = SelectedUserSet.GetName();
				sSelectedUserGuid = SelectedUserSet.GetGUID();
				bSelectedIsGroup = SelectedUserSet.IsGroup();
				// A selected group becomes the parent of any new record, so the new record goes
				// inside it. A selected user passes on its own parent, so the new record becomes
				// that user's sibling.
				if (bSelectedIsGroup)
				{
					UserSet ChildUserSet = new UserSet(GlobalVars);
					ChildUserSet.QueryHasChildren(sSelectedUserGuid);

					sParentId = SelectedUserSet.GetGUID();
				}
				else
				{
					sParentId = SelectedUserSet.GetParentId();
				}
			}
			// When neither the group nor the user supplies a parent, the GUID of the top-level
			// group is used, so a new workgroup always gets a parent id.
			if (string.IsNullOrEmpty(sParentId))
			{
				UserSet TopLevelGroup = new UserSet(GlobalVars);
				sParentId = TopLevelGroup.QueryTopLevelGroup();
			}

			// The match on the menu text is an exact, case-sensitive string comparison against the
			// labels below.
			switch (sMenuText)
            {
				case "Duplicate":
					// The copy takes its name and source GUID from this recordset, not from
					// SelectedUserSet. For example, "Alice" becomes "Alice - Copy" unless the
					// prompt returned a non-empty value, which then wins.
					sNewName = GetName() + " - Copy";
					if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
					{
						sNewName = MenuCmdItem.Prompt.sValue;
					}
					sNewRecordId = DuplicateAndUpdate(sRecordId, sNewName);
					return;
				case "Rename":
					// Rename keeps the current name when no prompt value was entered, and
					// sNewRecordId stays "" because no record is created.
					sNewName = GetName();
					if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
					{
						sNewName = MenuCmdItem.Prompt.sValue;
					}
					RenameAndUpdate(sNewName);
					return;
				// Only the label "New workgroup" reaches this case, so bNewIsGroup is true here
				// and "New Workgroup" replaces the "New User" default before any prompt value is
				// applied.
				case "New workgroup":

					sNewName = "New User";
					bool bNewIsGroup = (sMenuText == "New workgroup");
					if (bNewIsGroup)
                    {
						sNewName = "New Workgroup";
					}

					if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
					{
						sNewName = MenuCmdItem.Prompt.sValue;
					}

					// A selection with exactly one record is copied under the new name, so the new
					// record inherits its settings. Any other count creates a fresh record
					// instead, and that record takes the selection's group flag.
					if (SelectedUserSet.GetNumRecords() == 1)
					{
						sNewRecordId = SelectedUserSet.DuplicateAndUpdate(SelectedUserSet.GetGUID(), sNewName);
					}
					else
					{
						BaseDataSet NewRecordset = CreateNewUser(sNewName, "", bSelectedIsGroup);
						sNewRecordId = NewRecordset.GetGUID();
					}

					// The new record is reloaded by its GUID. If GetUserSet returns null, the
					// Workgroup flag and the parent are not written.
					UserSet NewUserSet = GetUserSet(sNewRecordId, false);
					if (NewUserSet != null)
					{
						if (bNewIsGroup)
						{
							// The Workgroup flag, the parent computed above and the Update call
							// all go together; without Update the flag and parent would stay
							// unsaved.
							NewUserSet.SetValue("Workgroup", "1");
							NewUserSet.SetParentId(sParentId);
							NewUserSet.Update();
						}
					}
					return;

				case "Stop Timers At Scheduled Settings":

					string sTimersStopped = "";
					List<string> usersTimersStopped = new List<string>();
					UserSet StopTimersSet = new UserSet(this.GlobalVars);
					// A false return and an empty message are treated the same way, so the user
					// always sees some message.
					if (!StopTimersSet.CheckKillUserTimers(out sTimersStopped, out usersTimersStopped) || string.IsNullOrEmpty(sTimersStopped))
					{
						sTimersStopped = "No timers were stopped";
					}
					// The result goes back through the menu item's Prompt as an OK confirmation.
					// The break leaves sNewRecordId as "" and PostProcessMenuCmdItem as null.
					MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Stop Timers At Scheduled Settings", sTimersStopped);
					break;

				default:
					// The base class handles every other label and assigns both out values itself.
					base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
					return;
			}
		}

		//**********************************************************************************************************************
		// USER DISPLAY NEW WINDOW
		//**********************************************************************************************************************
		private void AddNewTimeLogWindowLast30Days(MenuCmdItem Menu)
		{
			// Builds a menu entry that opens a time-log grid filtered to this user's GUID and to
			// the "Last 30 days" range, then appends it to the given menu.
			MenuCmdItem MenuCmdItem = new MenuCmdItem("New Window: Time logs, last 30 days", "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (AppContext)null);

			NewWindowInfo NewWindowInfo = new NewWindowInfo();
			RecordsetGridDisplayOptions Options = new RecordsetGridDisplayOptions(this.GlobalVars);

			Options.SetFilterValue("Users", this.GetGUID());
			Options.SetFilterValue("Date range", "Last 30 days");

			// A new uppercase GUID is added to the content description, so each window opened this
			// way gets its own distinct description.
			string sId = System.Guid.NewGuid().ToString().ToUpper();
			NewWindowInfo.Recordset = new TaskSet(this.GlobalVars);
			NewWindowInfo.DisplayOptionsOptions = Options;
			NewWindowInfo.sTitle = "Time logs";
			NewWindowInfo.ContentType = BaseDataSet.CONTENTTYPE.TIMELOGGRID;
			NewWindowInfo.sContentDescription = BaseDataSet.CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sId;
			MenuCmdItem.NewWindowInfo = NewWindowInfo;
			// Setting both target and sender to this user ties the new window to this record.
			MenuCmdItem.TargetRecordset = this;
			MenuCmdItem.SenderRecordset = this;

			Menu.Items.Add(MenuCmdItem);
		}

		//***********************************************************************
		// SET CUSTOM ROW DATA FOR GROUP RECORDS DISPLAY
		//***********************************************************************
		public override void SetGroupRowValues(BaseDataSet GroupRecordSet, DataTable DataTable, DataRow DataRow)
		{
			// A null argument makes the method return without touching the row.
			if (GroupRecordSet == null)
			{
				return;
			}
			if (DataTable == null)
			{
				return;
			}
			if (DataRow == null)
			{
				return;
			}
			// Only the Gantt_Property column is filled for group rows, using the group recordset's
			// value with null display options. All other columns are left as they are.
			foreach (DataColumn DataCol in DataTable.Columns)
			{
				GridColumn Col = GetDataTableGridColumn(DataCol);
				if (Col != null)
				{
					switch (Col.sDbColumn)
					{
						case "Gantt_Property":
							DataRow[DataCol] = GroupRecordSet.GetPropertyObjectValue(null, Col.sDbColumn);
							break;
					}
				}
			}
		}
		//***********************************************************************
		// SET CUSTOM ROW DATA FOR STANDARD RECORDS DISPLAY
		// STORE OBJECTS FOR ONLY NEEDED COLUMNS
		//***********************************************************************
		public override void SetSpecialRowObjects(DataRow Row, RecordsetGridDisplayOptions Options, bool bForceReload = true)
		{
			// A null row is ignored, and the base class is not called either.
			if (Row == null)
			{
				return;
			}

			// SET BASIC DATAROW ELEMENTS
			base.SetSpecialRowObjects(Row, Options, bForceReload);

			// These defaults are written before the lookup, so a row whose GUID has no user record
			// still holds a non-group, level-0 entry with the class image.
			Row[COL_GROUP] = false;
			Row[COL_LEVEL] = "0";
			Row[COL_IMAGENAME] = sImageName;

			// QUERY DATABASE DATAFOR THIS ROW
			string sGuid = Row["GUID"].ToString();
			// A separate UserSet is loaded for each row from its GUID column and stored in
			// COL_RECORDSET, so later cell code can read that user.
			UserSet CurUserSet = GetUserSet(sGuid, false);
			if (CurUserSet == null || !CurUserSet.HasRecord())
			{
				return;
			}
			Row[COL_DBTABLE] = "Users";
			Row[COL_RECORDSET] = CurUserSet;

			// GET PARENT IDS TO AID IN CALCULATIONS
			List<string> ParentGuidList = new List<string>();
			// The shared global user set fills ParentGuidList with the ids that GetParentIds finds
			// for this GUID. The row level is their count, so two ids give level "2".
			UserSet ParentUserSet = GetGlobalUserSet(false);
			ParentUserSet.GetParentIds(sGuid, ref ParentGuidList);

			// SPECIAL ROW FIELDS
			Row[COL_NAME] = CurUserSet.GetName();
			Row[COL_LEVEL] = ParentGuidList.Count.ToString();
			// A workgroup row is marked both as a group and as a summary row; a user row is marked
			// as neither.
			Row[COL_GROUP] = CurUserSet.IsGroup();
			Row[COL_SUMMARY] = CurUserSet.IsGroup();
			Row[COL_IMAGENAME] = CurUserSet.GetImageName();
			// Only top-level groups get the row-height multiplier, which makes them stand out from
			// nested groups.
			if (CurUserSet.IsTopLevelGroup())
			{
				Row[COL_ROWHEIGHTMULT] = ROWHEIGHTMULT;
			}

			if (GlobalVars.UserLogin != null)
			{
				// The row of the user who is logged in is shown in bold, compared by GUID. Nothing
				// changes when no one is logged in.
				if (CurUserSet.GetGUID() == GlobalVars.UserLogin.sUserId)
				{
					Row[COL_ROWFONTSTYLE] = FontStyle.Bold;
				}
			}

			// Calculated columns are filled last, after the row's recordset and level have been
			// set.
			SetCalculatedRowPropertyValues(Row, Options);
		}
		//***********************************************************************
		// GET DATAGRID VIEW ATTRIBUTES
		//***********************************************************************
		public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
		{
			// ParentUID and Workgroup are always hidden. Name is hidden as well only when records
			// are not grouped and totals are not at the top.
			HiddenColumns = new ArrayList();

			HiddenColumns.Add("ParentUID");
			HiddenColumns.Add("Workgroup");
			if (!bGroupRecords && !bTotalsAtTop)
			{
				HiddenColumns.Add("Name");
			}
		}
		//***********************************************************************
		// GET DATAGRID VIEW ATTRIBUTES
		//***********************************************************************
		public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
		{
			// This starts from the base attributes and adds the two hidden columns. Unlike
			// GetHiddenGroupColumns, it never hides Name.
			DataGridViewAttributes Attr = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);

			Attr.HiddenColumns.Add("ParentUID");
			Attr.HiddenColumns.Add("Workgroup");

			return Attr;
		}

		//***********************************************************************
		// GET PROPERTY OBJECT VALUE
		//***********************************************************************
		public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			// Each property key maps to one stored column or helper. Flags come back as bool, and
			// lookups come back as a TreeListItem that pairs a display name with the stored id
			// column. Unknown keys go to the base class.
			switch (sDbColumn)
			{
				case "User_Property":
					return GetValue("User");

				case "Active_Property":
					return GetValueAsBool("Active");

				case "Admin_Property":
					return GetValueAsBool("Admin");

				case "Login_Property":
					return GetValueAsBool("Login");

				case "Password_Property":
					return GetPasswordAsPropertyText();

				case "Confirm_Property":
					return GetConfirmPasswordAsPropertyText();

				case "Authenticate_Property":
					return new TreeListItem(GetAuthTypeAsString(), GetValue("AuthType"));

				case "Rights_Property":
					return GetRightsCheckList();

				case "EmailNotification_Property":
					return GetEmailNotificationsCheckList();

				// The timesheet getters also produce a description through an out parameter. Only
				// their return value is used here, and the description is dropped.
				case "TimesheetSubmitted_Property":
					string sDescription;
					return GetTimesheetSubmitted(DisplayOptions, out sDescription);

				case "TimesheetApprovedHours_Property":
					string sDescriptionHrs;
					return GetTimesheetHoursApproved(DisplayOptions, out sDescriptionHrs);

				case "TimesheetApprovedExp_Property":
					string sDescriptionExp;
					return GetTimesheetExpensesApproved(DisplayOptions, out sDescriptionExp);

				case "TimesheetRejected_Property":
					string sDescriptionRej;
					return GetTimesheetRejected(DisplayOptions, out sDescriptionRej);

				case "TimesheetHistory_Property":
					string sDescriptionHist;
					return GetTimesheetApprovalHistory(DisplayOptions, out sDescriptionHist);

				case "Workgroup_Property":
					return new TreeListItem(GetParentName(), GetValue("ParentUID"));

				case "Manager_Property":
					return new TreeListItem(GetManagerName(), GetValue("ManagerID"));

				case "Role_Property":
					return new TreeListItem(GetRoleName(), GetValue("RoleID"));

				case "ResourceType_Property":
					return new TreeListItem(GetResourceTypeAsString(), GetValue("ResourceType"));

				case "Rounding_Property":
					return new TreeListItem(GetRoundingName(), GetValue("RoundingID"));

				case "Overtime_Property":
					return new TreeListItem(GetOvertimeName(), GetValue("OvertimeID"));

				case "WeekStart_Property":
					return new TreeListItem(GetWeekStartAsString(), GetValue("WeekStart"));

				case "TimeZone_Property":
					return new TreeListItem(GetTimeZoneAsString(false), GetValue("TimeZone"));

				case "AiProvider_Property":
					return new TreeListItem(GetAiProviderName(), GetValue("AiProviderID"));

				case "AiModel_Property":
					return new TreeListItem(GetAiModelName(), GetValue("AiModelID"));

				case "AiFailoverProvider_Property":
					return new TreeListItem(GetAiFailoverProviderName(), GetValue("AiFailoverProviderID"));

				case "AiFailoverModel_Property":
					return new TreeListItem(GetAiFailoverModelName(), GetValue("AiFailoverModelID"));

				// The Active Directory property is a new wrapper around this record each time it
				// is read.
				case "AD_Property":
					return new ActiveDirectoryProperty(this);

				case "ClientRate_Property":
					return GetValueAsDouble("BillingRate");

				case "SalaryRate_Property":
					return GetValueAsDouble("HourlyRate");

				case "MileageRate_Property":
					return GetDoubleValueAsCurrency("MileageRate", 3);

				case "TimerRunning_Property":
					return IsTimerRunning();

				case "TimersRunning_Property":
					return GetNumTimersRunning();

				case "TodayHours_Property":
					return GetHoursTodayAsString();

				case "ThisWeekHours_Property":
					return GetHoursThisWeekAsString();

				case "LastWeekHours_Property":
					return GetHoursLastWeekAsString();

				// The license counts and the Gantt JSON below are read-only:
				// SetPropertyObjectValue accepts their keys and ignores them.
				case "License_Property":
					return GetLicensesRequiredForGroup();

				case "TotalLic_Property":
					return GetTotalLicensedUsers();

				case "QBInclude_Property":
					return GetValueAsBool("QBInclude");

				case "StopTimers_Property":
					return GetStopOrRestartTimersAtAsString("KillTimer");

				case "StopTimers2_Property":
					return GetStopOrRestartTimersAtAsString("KillTimer2");

				case "StopTimers3_Property":
					return GetStopOrRestartTimersAtAsString("KillTimer3");

				case "StopTimers4_Property":
					return GetStopOrRestartTimersAtAsString("KillTimer4");

				case "RsrtTimers_Property":
					return GetStopOrRestartTimersAtAsString("RsrtTimer");

				case "RsrtTimers2_Property":
					return GetStopOrRestartTimersAtAsString("RsrtTimer2");

				case "RsrtTimers3_Property":
					return GetStopOrRestartTimersAtAsString("RsrtTimer3");

				case "RsrtTimers4_Property":
					return GetStopOrRestartTimersAtAsString("RsrtTimer4");

				case "Gantt_Property":
					return BuildGanttValuesJsonString();

				default:
					return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
			}
		}

		//***********************************************************************
		// SET PROPERTY OBJECT VALUE
		//***********************************************************************
		public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
		{
			// This mirrors the getter key by key. Several keys call "Update" setters, and
			// MileageRate uses the generic SetDoubleValue. Keys with no case here, such as the
			// hours totals and TimersRunning_Property, fall through to the base class.
			switch (sDbColumn)
			{
				case "User_Property":
					SetUsername(obj);
					break;

				case "Active_Property":
					SetActive(obj);
					break;

				case "Admin_Property":
					SetAdmin(obj);
					break;

				case "Login_Property":
					SetLogin(obj);
					break;

				case "Password_Property":
					SetPasswordProperty(obj);
					break;

				case "Confirm_Property":
					SetConfirmPasswordProperty(obj);
					break;

				case "Authenticate_Property":
					SetAuthType(obj);
					break;

				case "Rights_Property":
					SetRightsCheckList(obj);
					break;

				case "EmailNotification_Property":
					SetEmailNotificationsCheckList(obj);
					break;

				case "TimesheetSubmitted_Property":
					SetTimesheetSubmitted(obj, DisplayOptions);
					break;

				case "TimesheetApprovedHours_Property":
					SetTimesheetHoursApproved(obj, DisplayOptions);
					break;

				case "TimesheetApprovedExp_Property":
					SetTimesheetExpensesApproved(obj, DisplayOptions);
					break;

				case "TimesheetRejected_Property":
					SetTimesheetRejected(obj, DisplayOptions);
					break;

				case "TimesheetHistory_Property":
					SetTimesheetApprovalHistory(obj, DisplayOptions);
					break;

				case "Workgroup_Property":
					SetParent(obj);
					break;

				case "Manager_Property":
					SetManager(obj);
					break;

				case "Role_Property":
					SetRole(obj);
					break;

				case "ResourceType_Property":
					SetResourceTypeUpdate(obj);
					break;

				case "Rounding_Property":
					SetRounding(obj);
					break;

				case "Overtime_Property":
					SetOvertime(obj);
					break;

				case "WeekStart_Property":
					SetWeekStart(obj);
					break;

				case "TimeZone_Property":
					SetTimeZoneUpdate(obj);
					break;

				case "AD_Property":
					SetActiveDirectory(obj);
					break;

				case "ClientRate_Property":
					SetClientRateUpdate(obj);
					break;

				case "SalaryRate_Property":
					SetSalaryRateUpdate(obj);
					break;

				case "MileageRate_Property":
					SetDoubleValue(obj, "MileageRate");
					break;

				case "TimerRunning_Property":
					SetTimerRunning(obj);
					break;

				case "AiProvider_Property":
					SetAiProviderUpdate(obj);
					break;

				case "AiModel_Property":
					SetAiModel(obj);
					break;

				case "AiFailoverProvider_Property":
					SetAiFailoverProviderUpdate(obj);
					break;

				case "AiFailoverModel_Property":
					SetAiFailoverModel(obj);
					break;

				// These empty cases stop computed keys from reaching the base setter, so an edit
				// to them is silently dropped.
				case "License_Property":
					break;

				case "TotalLic_Property":
					break;

				case "QBInclude_Property":
					SetQBInclude(obj);
					break;

				case "StopTimers_Property":
					SetStopOrRestartTimersAt("KillTimer", obj);
					break;

				case "StopTimers2_Property":
					SetStopOrRestartTimersAt("KillTimer2", obj);
					break;

				case "StopTimers3_Property":
					SetStopOrRestartTimersAt("KillTimer3", obj);
					break;

				case "StopTimers4_Property":
					SetStopOrRestartTimersAt("KillTimer4", obj);
					break;

				case "RsrtTimers_Property":
					SetStopOrRestartTimersAt("RsrtTimer", obj);
					break;

				case "RsrtTimers2_Property":
					SetStopOrRestartTimersAt("RsrtTimer2", obj);
					break;

				case "RsrtTimers3_Property":
					SetStopOrRestartTimersAt("RsrtTimer3", obj);
					break;

				case "RsrtTimers4_Property":
					SetStopOrRestartTimersAt("RsrtTimer4", obj);
					break;

				case "Gantt_Property":
					break;

				default:
					base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
					break;
			}
		}
		//***********************************************************************
		// GET PROPERTY COMBOBOX LIST CHOICES
		//***********************************************************************
		public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
		{
			// Each lookup key first reloads the matching global set and stores it back in
			// GlobalVars, so the choices reflect the current records. The lists offer a "None"
			// entry, except the two AI provider lists.
			switch (sDbColumn)
			{
				case "Workgroup_Property":
					GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
					return GlobalVars.GlobalUserSet.GetWorkgroupComboBoxListChoices();

				case "Manager_Property":
					GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
					return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", bAddAllOption: false, bAddNoneOption: true);

				case "Role_Property":
					GlobalVars.GlobalRoleSet = GetGlobalRoleSet(true);
					return GlobalVars.GlobalRoleSet.GetPropertyComboBoxListChoices("", bAddAllOption: false, bAddNoneOption: true);

				case "ResourceType_Property":
					return GetResourceTypeChoices();

				case "Rounding_Property":
					GlobalVars.GlobalRoundingSet = GetGlobalRoundingSet(true);
					return GlobalVars.GlobalRoundingSet.GetPropertyComboBoxListChoices("", bAddAllOption: false, bAddNoneOption: true);

				case "Overtime_Property":
					GlobalVars.GlobalOvertimeSet = GetGlobalOvertimeSet(true);
					return GlobalVars.GlobalOvertimeSet.GetPropertyComboBoxListChoices("", bAddAllOption: false, bAddNoneOption: true);

				case "AiProvider_Property":
					GlobalVars.GlobalAiProviderSet = GetGlobalAiProviderSet(true);
					return GlobalVars.GlobalAiProviderSet.GetPropertyComboBoxListChoices("", bAddAllOption: false, bAddNoneOption: false);

				case "AiModel_Property":
					// The model choices depend on the provider id currently stored on this record,
					// so after the provider changes the list has to be requested again.
					string sAiProviderId = GetValue("AiProviderID");
					AiModelSet AiModelSet = new AiModelSet(GlobalVars);
					AiModelSet.QueryByProvider(sAiProviderId);	
					return AiModelSet.GetPropertyComboBoxListChoices("", bAddAllOption: false, bAddNoneOption: true);

				case "AiFailoverProvider_Property":
					GlobalVars.GlobalAiProviderSet = GetGlobalAiProviderSet(true);
					return GlobalVars.GlobalAiProviderSet.GetPropertyComboBoxListChoices("", bAddAllOption: false, bAddNoneOption: false);

				case "AiFailoverModel_Property":
					string sAiFailoverProviderId = GetValue("AiFailoverProviderID");
					AiModelSet AiFailoverModelSet = new AiModelSet(GlobalVars);
					// The failover model list is built with QueryActiveByProvider, while the
					// primary model list uses QueryByProvider, so the two lists can differ for the
					// same provider.
					AiFailoverModelSet.QueryActiveByProvider(sAiFailoverProviderId);
					return AiFailoverModelSet.GetPropertyComboBoxListChoices("", bAddAllOption: false, bAddNoneOption: true);

				case "Authenticate_Property":
					return GetAuthTypeChoices();

				case "WeekStart_Property":
					return GetWeekStartChoices();

				case "TimeZone_Property":
					return GetTimeZoneChoices();

				default:
					return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
			}
		}
	}
}
