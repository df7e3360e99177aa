/*
 * Binds a record set to the TimeOffReasons table: the constructor sets the table metadata and
 * wires OleDb select, update, insert and delete commands onto the inherited adapter, with update
 * and delete matching rows by GUID. Menu items built by GetSingleRecordMenuCmdItems come back
 * through PerformMenuItem, which sends Rename and Duplicate to RenameAndUpdate and Duplicate and
 * passes every other command to the base class. Both paths run the requested name through
 * QueryUniqueName before saving. Grid sorting, default columns and property-grid entries are
 * shaped by overrides, while time-period edits and list values are handed to a fresh TimeOffSet.
 */
#define ALLOW_FINALIZERS

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace cysafen
{
	public class TimeOffReasonSet : BaseDataSet
	{
		public const string SUBMITTED = "Submitted";
		public const string INPROGRESS = "In progress";
		public const string APPROVED = "Approved";
		public const string NOTAPPROVED = "Not approved";

		public TimeOffReasonSet(GlobalVars gv) : base(gv)
		{
			// Duplicate looks up Tables[sDbTable], so this value is also the key of the loaded
			// DataTable.
			sDbTable = "TimeOffReasons";
			sDbNameColumn = "[Name]";

			sImageName = Images.RECORD_TIMEOFFREASON_ENABLED;
			sDisplayName = "Time Off Reason";
			sDisplayNamePlural = "Time Off Reasons";
			sDisplayDesc = "Type of time off request";

			sDbOrderBy = "[Name]";

			InterestedTypes = new List<Type>();
			InterestedTypes.Add(typeof(TimeOffSet));
			InterestedTypes.Add(typeof(TimeOffPolicySet));
			InterestedTypes.Add(typeof(UserSet));

			bUIActionPropertiesRequiresAdmin = true;
			nUIActionPropertiesRequiresRight = UserSet.UR_VIEW_TO;

			#region Add DataTable to BaseDataSet

			// Customize base DataAdapter initialization

			SelectCommand = new OleDbCommand("SELECT * FROM TimeOffReasons ORDER BY Name", Connection);
			SelectCommand.CommandTimeout = 30;

			DataAdapter.SelectCommand = SelectCommand;

			// 
			// UpdateCommand
			// 
			UpdateCommand = new System.Data.OleDb.OleDbCommand("UPDATE TimeOffReasons " +
				"SET Modified = ?, Name = ?, Description = ? " +
				"WHERE (GUID = ?)", Connection);
			// OleDb parameters bind by position, not by name, so this order (Modified, Name,
			// Description, GUID) must match the ? placeholders in the SQL text above.
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Description", System.Data.OleDb.OleDbType.VarWChar, 255, "Description"));
			UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));
			// 
			// InsertCommand
			// 
			InsertCommand = new System.Data.OleDb.OleDbCommand("INSERT INTO TimeOffReasons " +
				"([GUID], [Created], [Modified], [Name], [Description]) " +
				"VALUES (?, ?, ?, ?, ?)", Connection);
			// Positional again: GUID, Created, Modified, Name, Description must follow the column
			// list of the INSERT statement.
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Created", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Modified", System.Data.OleDb.OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
			InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("Description", System.Data.OleDb.OleDbType.VarWChar, 255, "Description"));

			DeleteCommand = new System.Data.OleDb.OleDbCommand("DELETE FROM TimeOffReasons WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("GUID", System.Data.OleDb.OleDbType.VarWChar, 255, "GUID"));

			DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
			// End of code for DataTable

			#endregion
		}

		protected override BaseDataSet CreateInstance()
		{
			return new TimeOffReasonSet(GlobalVars);
		}

		/// <summary>
		/// Null or empty ids return false without a lookup; otherwise the result is true only when
		/// GetTimeOffReasonSet returns a record for the id.
		/// </summary>
		public bool VerifyReasonId(string sReasonId)
		{
			if (string.IsNullOrEmpty(sReasonId))
			{
				return false;
			}

			if (GetTimeOffReasonSet(sReasonId, false) != null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Renames the current record and saves it at once; the new name is first passed through
		/// QueryUniqueName, so the stored name can differ from the one requested.
		/// </summary>
		public void RenameAndUpdate(string sNewName)
		{
			string sOldName = this.GetName();
			// The comparison ignores case, so renaming "Vacation" to "VACATION" returns without
			// saving. It runs before the empty check, so an empty name against a non-empty old
			// name falls through.
			if (string.Compare(sOldName, sNewName, true) == 0)
			{
				// Same name
				return;
			}

			// An empty request becomes the old name plus " - copy", e.g. "Sick" gives "Sick -
			// copy" before uniqueness is applied.
			if (string.IsNullOrEmpty(sNewName))
			{
				sNewName = sOldName + " - copy";
			}

			sNewName = (new TimeOffReasonSet(this.GlobalVars)).QueryUniqueName(sNewName);
			SetValue("Name", sNewName);

			Update();
		}

		/// <summary>
		/// Copies the first row of this set into a newly created record and returns the new
		/// record's GUID. It returns an empty string when this set has no table or no rows, or when
		/// CreateRecord yields no row.
		/// </summary>
		public string Duplicate(string sNewName)
		{
			DataTable thisTable = Tables[sDbTable];
			if (thisTable == null)
			{
				return "";
			}

			if (thisTable.Rows.Count == 0)
			{
				return "";
			}

			// The name is made unique twice: here through a TimeOffReasonSet, and again below
			// through the BaseDataSet overload that also takes the new record's GUID and the table
			// name, which can only run once the record exists.
			sNewName = (new TimeOffReasonSet(this.GlobalVars)).QueryUniqueName(sNewName);

			TimeOffReasonSet sr = new TimeOffReasonSet(this.GlobalVars);
			string sGuid = sr.CreateRecord();
			DataTable newTable = sr.Tables[sr.sDbTable];

			if (newTable == null || newTable.Rows.Count == 0)
			{
				return "";
			}

			DateTime currentDateTime = DateTime.Now;
			// Created and Modified are written as text built from the local short date and long
			// time, so the format follows the current culture.
			string sNow = currentDateTime.ToShortDateString() + " " + currentDateTime.ToLongTimeString();

			BaseDataSet nbds = new BaseDataSet(GlobalVars);
			sNewName = nbds.QueryUniqueName(sNewName, sGuid, sDbTable);

			// Assigning ItemArray overwrites every column, including GUID, Created and Modified,
			// with the source row's values; the three lines after it must come later, or the copy
			// would keep the source record's identity and timestamps.
			newTable.Rows[0].ItemArray = thisTable.Rows[0].ItemArray;
			newTable.Rows[0]["GUID"] = sGuid;
			newTable.Rows[0]["Created"] = sNow;
			newTable.Rows[0]["Modified"] = sNow;
			sr.SetValue("Name", sNewName);

			sr.Update();

			return sr.GetGUID();
		}

		/// <summary>
		/// Always allows the change: no prompts are returned and bCanSetValueAfterPrompt ends up
		/// true for every column and value.
		/// </summary>
		public override bool UIActionCanSetPropertyValue(BaseDisplayOptions DisplayOptions, BaseDataSet RowRecordset, string sDbColumn,
						object OldValue, object NewValue,
			 out bool bCanSetValueAfterPrompt, out List<Prompt> Prompts)
		{
			bCanSetValueAfterPrompt = false;
			Prompts = null;

			bCanSetValueAfterPrompt = true;

			return true;
		}

		/// <summary>
		/// The edit is delegated to a new TimeOffSet, and whatever record id it reports is returned
		/// unchanged.
		/// </summary>
		public override void UIActionSetTimePeriodValue(RecordsetGridDisplayOptions DisplayOptions, BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, object NewValue, object OldValue, out string sUpdatedRecordId)
		{
			sUpdatedRecordId = null;
			
			// Pass on to Time Off Set
			(new TimeOffSet(GlobalVars)).UIActionSetTimePeriodValue(DisplayOptions, RowRecordset, StartDate, EndDate, NewValue, OldValue, out sUpdatedRecordId);
		}

		public override RecordSetListValue QueryRecordSetListValue(BaseDisplayOptions DisplayOptions,
				BaseDataSet RowRecordset, DateTime StartDate, DateTime EndDate, object OldValue)
		{
			return (new TimeOffSet(GlobalVars)).QueryRecordSetListValue(DisplayOptions, RowRecordset, StartDate, EndDate, OldValue);
		}

        /// <summary>
        /// Returns an empty list when no record is loaded; otherwise a group of record actions, an
        /// Admin group in grid view, then any base items.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
		{
			List<MenuCmdItem> Items = new List<MenuCmdItem>();

			if (!HasRecord())
			{
				return Items;
			}

			// The table name is lowercased before comparing, so "TimeOffReasons" in any letter
			// case counts as this grid; a null SelectedRecordset counts as not.
			bool bGridView = SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == "timeoffreasons";

            #region Reason - Properties, New, Delete, Duplicate

            MenuCmdItem mExpandClient = new MenuCmdItem("Time Off Reason: " + GetName(), Images.RECORD_TIMEOFFREASON_ENABLED, null, null, null, null);

			mExpandClient.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, (BaseDataSet) this, null, null));
			mExpandClient.Items.Add(new MenuCmdItem("New Time Off Reason", Images.ADD, (BaseDataSet) this, typeof(TimeOffReasonSet), null));

			Prompt PromptRename = Prompt.PromptForValue(
				// Dialog Caption
				"Rename Time Off Reason",

				// Initial Dialog text
				"Enter a new name to proceed.",

				// Default value
				GetName(), false);
			// The item texts "Rename" and "Duplicate" must match the case labels in
			// PerformMenuItem, or these commands fall through to the base handler.
			mExpandClient.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, (BaseDataSet) this, PromptRename, null));

			Prompt PromptYesNo = Prompt.SimpleYesNoConfirmation("Delete Time Off Reason", string.Format("Are you sure you want to delete the time off reason?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()));
			mExpandClient.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, (BaseDataSet) this, PromptYesNo, null));

			Prompt PromptDuplicate =
				Prompt.PromptForValue("Duplicate Time Off Reason", "Are you sure you want to duplicate this time off reason?", GetName() + " - Copy", false);
			mExpandClient.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, (BaseDataSet) this, PromptDuplicate, null));

			Items.Add(mExpandClient);

			#endregion

			#region Admin

			if (bGridView)
			{
                MenuCmdItem mExpandAdmin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);

				//Populate
				mExpandAdmin.Items.Add(new MenuCmdItem("Time Off Policies", Images.RECORD_TIMEOFFPOLICY_ENABLED, this, "ShowTimeOffPoliciesGridView"));
				mExpandAdmin.Items.Add(new MenuCmdItem("Users", Images.RECORD_USER_ENABLED, this, "ShowUsersGridView"));

				Items.Add(mExpandAdmin);
			}

			#endregion

			#region Tell the Base

			// A separator item "-" is added only when the base returns at least one item, so no
			// trailing divider appears on its own.
			List<MenuCmdItem> BaseItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
			if (BaseItems != null && BaseItems.Count > 0)
			{
				Items.Add(new MenuCmdItem("-", ""));
				Items.AddRange(BaseItems);
			}

			#endregion

			return Items;
		}

		/// <summary>
		/// Offers New and an Admin group; here the Admin group holds only Time Off Policies,
		/// without the Users entry shown in grid view.
		/// </summary>
		public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
		{
            List<MenuCmdItem> Items = new List<MenuCmdItem>();
            Items.Add(new MenuCmdItem("New Time Off Reason", Images.ADD, (BaseDataSet)this, typeof(TimeOffReasonSet)));
			
			MenuCmdItem mExpandAdmin = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, this, this);

			//Populate
			mExpandAdmin.Items.Add(new MenuCmdItem("Time Off Policies", Images.RECORD_TIMEOFFPOLICY_ENABLED, this, "ShowTimeOffPoliciesGridView"));

			Items.Add(mExpandAdmin);

			return Items;
		}

		/// <summary>
		/// sNewRecordId starts as the current GUID; Rename leaves it unchanged, while Duplicate
		/// replaces it with the copy's GUID, or an empty string when copying fails.
		/// </summary>
		public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
		{
			PostProcessMenuCmdItem = null;

			sNewRecordId = GetGUID();
			string sGuid = GetGUID();
			string sOwner = GetName();
			switch (sMenuText)
			{
				case "Duplicate":
					// A prompt value is used only when one was entered and it is non-empty;
					// otherwise the current name is passed on, which Duplicate then turns into a
					// unique variant.
					if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
					{
						sOwner = MenuCmdItem.Prompt.sValue;
					}

					sNewRecordId = Duplicate(sOwner);
					break;

				case "Rename":
					// Same rule as Duplicate: with no entered value the current name is passed,
					// and RenameAndUpdate returns without saving because the names match.
					if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
					{
						sOwner = MenuCmdItem.Prompt.sValue;
					}

					RenameAndUpdate(sOwner);
					break;
                default:
                    // Any other menu text goes to the base class, which sets both out values
                    // itself; the return prevents falling past the switch.
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    return;
			}
		}

		/// <summary>
		/// A "Remove filter" value of "Unfiltered", in any letter case, drops all conditions.
		/// Otherwise only the Created date-range filter is applied; sWhere starts empty and may
		/// stay empty.
		/// </summary>
		public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			string sWhere = "";

			string sStatus = DisplayOptions.GetFilterValue("Remove filter");
			if (!string.IsNullOrEmpty(sStatus) && string.Compare(sStatus, "Unfiltered", true) == 0)
			{
				return "";
			}

			DisplayOptions.AddDateRangeWhereClause(
					DisplayOptions.GetFilterValue("Created"), "TimeOffReasons.Created", ref sWhere);
			return sWhere;
		}

		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			GridColumns gridColumns = base.InitializeGridColumns(Options);

			// Opens sorted by name, A to Z, overriding whatever sort the base set up.
			gridColumns.sSortDbColumn = "TimeOffReasons.[Name]";
			gridColumns.bSortAscending = true;

			return gridColumns;
		}
		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			List<GridColumn> AllDefaultGridColumns = CreateGridColumnsFromPropertyDescriptors();

			GridColumn gc = FindGridColumnByDbName(AllDefaultGridColumns, "TimeOffReasons.[Name]");
			if (gc != null)
			{
				gc.sHeader = "Name";
			}


			gc = FindGridColumnByDbName(AllDefaultGridColumns, "TimeOffReasons.[Description]");
			if (gc != null)
			{
				// Description is sorted on its first 25 characters only: LEFT(...,25) for Access
				// and SUBSTRING(...,1,25) otherwise produce the same prefix, so two descriptions
				// that differ after character 25 sort as equal.
				gc.sDbSqlOrderBy = GlobalVars.bMsAccess ? "LEFT(TimeOffReasons.[Description], 25)" : "SUBSTRING(TimeOffReasons.[Description], 1, 25)";
			}

			gc = FindGridColumnByDbName(AllDefaultGridColumns, "Assign_Property");
			if (gc != null)
			{
				// The Assign_Property column is shown but cannot be chosen as a sort key.
				gc.bCanSortBy = false;
			}

			return AllDefaultGridColumns;
		}

        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			List<GridColumn> DefaultColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

			// Name and Description are appended to whatever the base already chose as default
			// columns.
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "TimeOffReasons.[Name]");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "TimeOffReasons.[Description]");

			return DefaultColumns;
		}

		public override string GetDbColumnFromProperty(string sProperty)
		{
			return base.GetDbColumnFromProperty(sProperty);
		}

		public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
		}

		public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
		{
			base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
		}

		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			List<RecordsetPropertyDescriptor> props = base.GetPropertyDescriptors();

			bool bLoginIsAdmin = true;
			if (GlobalVars.UserLogin != null)
			{
				bLoginIsAdmin = GlobalVars.UserLogin.bAdmin;
			}

			// Name, Description and Assign to users share one category and are ordered 1, 2 and 4.
			props.Add(new RecordsetPropertyDescriptor(this, "Name",
				"[Name]",
				new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15),
				new DescriptionAttribute("Kind of time off requested"),
				new BrowsableAttribute(true), new PropertyOrderAttribute(1)}));

			props.Add(new RecordsetPropertyDescriptor(this, "Description",
				"Description",
				new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15),
				new DescriptionAttribute("Description of the time off reason"),
				new BrowsableAttribute(true), new PropertyOrderAttribute(2)}));

			props.Add(new RecordsetPropertyDescriptor(this, "Assign to users",
				"Assign_Property",
				new Attribute[] { new CategorySorterAttribute("Name and Description", 1, 15),
				new DescriptionAttribute("Which users can see and use this item"),
				new BrowsableAttribute(true), new PropertyOrderAttribute(4)}));

			return props;
		}
	}
}
