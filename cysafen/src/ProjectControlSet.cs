/*
 * Holds the ProjectControl table, whose rows say which project, category and task combinations
 * trigger a message or block the timer. The constructor sets up the adapter's select, insert,
 * update and delete commands; QueryByValues loads the rows that match a given combination, and
 * CheckProjectControls turns those rows into MessageAlert objects and a flag that blocks time
 * entry. The grid and property editor reach Message, Action, Project and Category through pseudo
 * column keys such as "Action_Property". Get/SetPropertyObjectValue route these keys to the
 * helpers here, which convert between stored ids and TreeListItem display pairs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;

namespace cysafen
{
	public class ProjectControlSet : BaseDataSet
	{
		public ProjectControlSet(GlobalVars gv) : base(gv)
		{
			sDbTable = "ProjectControl";
			sDbNameColumn = "[Name]";

			// Image for rows of this set
			sImageName = Images.RECORD_PROJECT_ENABLED;

			// Plural display labels for when we display rows of this set
			sDisplayName = "Project Control";
			sDisplayNamePlural = "Project Controls";
			sDisplayDesc = "Which jobs may run, with info and error messages";

			// Display order for when we display rows of this set
			sDbOrderBy = "ProjectControl.[Name]";

			// Select command for fill method
			SelectCommand = new OleDbCommand("SELECT * FROM ProjectControl ORDER BY Action, Name", Connection);
			SelectCommand.CommandTimeout = 30;
			DataAdapter.SelectCommand = SelectCommand;

			// Update command for update method
			UpdateCommand = new OleDbCommand("UPDATE ProjectControl SET Modified = ?, Name = ?, Message = ?, Description = ?, Action = ?, ProjectID = ?, CategoryID = ? WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Message", OleDbType.VarWChar, 255, "Message"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Action", OleDbType.Integer, 4, "Action"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar, 255, "ProjectID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Insert command for update method
			InsertCommand = new OleDbCommand("INSERT INTO ProjectControl ([GUID], [Created], [Modified], [Name], [Message], [Description], [Action], [ProjectID], [CategoryID]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
			InsertCommand.Parameters.Add(new OleDbParameter("Message", OleDbType.VarWChar, 255, "Message"));
			InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
			InsertCommand.Parameters.Add(new OleDbParameter("Action", OleDbType.Integer, 4, "Action"));
			InsertCommand.Parameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar, 255, "ProjectID"));
			InsertCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));

			// Delete command for update method
			DeleteCommand = new OleDbCommand("DELETE FROM ProjectControl WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		/// <summary>
		/// Create ProjectControlSet
		/// </summary>
		protected override BaseDataSet CreateInstance()
		{	    
			// The new set shares this set's GlobalVars but holds none of its rows.
			return new ProjectControlSet(GlobalVars);
		}

		/// <summary>
		/// Init Row
		/// </summary>
		public override void InitRowEnd(ref DataRow NewRow)
		{
			// Add hard coded defaults here
			NewRow["Action"] = "0";
		}

		/// <summary>
		/// Check for matching user, project, task/category combos that require special handling
		/// Outputs to MessageAlerts
		///	Alert! -> StMessageBox (title, message)
		/// </summary>
		public void CheckProjectControls(string sFindUserID, string sFindProjectID, string sFindCategoryID, string sFindTaskName,
			ref ArrayList MessageAlerts, ref bool bPreventTimeEntry)
		{	
			// Both outputs are reset first, so the caller sees only this call's results. When no
			// row matches, MessageAlerts comes back empty and bPreventTimeEntry comes back false.
			bPreventTimeEntry = false;
			MessageAlerts.Clear();

			// Query the project controls matching the values
			ProjectControlSet ProjectControl = new ProjectControlSet(GlobalVars);
			if (ProjectControl.QueryByValues(sFindProjectID, sFindCategoryID, sFindTaskName) == 0)
				return;

			// Check for user access control
			UserSet usUsers = new UserSet(GlobalVars);
			// All users are loaded once here, so that each row's access check below can use them.
			usUsers.QueryAll();

			string sSpecialAlert = "Alert!";
			DataTable dt = ProjectControl.Tables[ProjectControl.sDbTable];
			if (dt == null)
				return;
			foreach (DataRow dr in dt.Rows)
			{										
				string sProjectControlId = dr["GUID"].ToString();
				string sName = dr["Name"].ToString();
				string sMessage = dr["Message"].ToString();
				// Action 1 is Stop, 2 is Warn and 3 is Info. Rows with 0 (Disabled) or a value
				// that does not parse are skipped just below.
				int nAction = Globals.StringToLong(dr["Action"].ToString());
				bool bSpecialAlert = (nAction == 1);		// Stop: prevent timer from starting if displaying message
				
				if (nAction <= 0)
					continue;

				// Skip special alerts without a message
				if (sName == sSpecialAlert && sMessage.Length == 0)
					continue;

				// If user name passed, but it does not match then skip
				if (string.IsNullOrEmpty(sFindUserID) == false)
				{
					// A user id is given, so a control the user has no access to is skipped. With
					// no user id, every enabled row applies.
					if (usUsers.IsObjectAvailableToUser (sProjectControlId, sFindUserID) == false)
						continue;
				}
									
				// Store these for display
				if (string.IsNullOrEmpty(sMessage))
					sMessage = sName;
				
				// Once a Stop row sets the flag, no later row clears it.
				if (bPreventTimeEntry == false)
					bPreventTimeEntry = bSpecialAlert;

				MessageAlert alert = new MessageAlert();
				alert.sMessage = sMessage;
				alert.sTitle = sName;
				alert.MbIcon = GetMessageAlertIcon(nAction);
				alert.MbButtons = StMessageBoxButtons.OK;
				MessageAlerts.Add(alert);

				// The rows are ordered by Action, so Stop rows (1) come before Warn and Info rows.
				// The first Stop row the user may see adds its alert and ends the loop. Example:
				// matching rows with actions 1, 2 and 3 give one Hand alert, and time entry is
				// blocked.
				if (bPreventTimeEntry == true)
					break;
			}
		}

		/// <summary>
		/// QueryByValues
		/// </summary>
		public int QueryByValues(string sProjectID, string sCategoryID, string sTaskName)
		{
			// ProjectId and CategoryId may be blank if they aren't required on not allowed by timer
			string whereClause = "";
			List<OleDbParameter> parameters = new List<OleDbParameter>();
			if (string.IsNullOrEmpty(sProjectID) == false)
			{
				if (string.IsNullOrEmpty(whereClause) == false)
					whereClause += " AND ";
				whereClause += "(ProjectID = ? OR ProjectID IS NULL OR ProjectID = '')";
				parameters.Add(new OleDbParameter("ProjectID", sProjectID));
			}
			if (string.IsNullOrEmpty(sCategoryID) == false)
			{
				if (string.IsNullOrEmpty(whereClause) == false)
					whereClause += " AND ";
				whereClause += "(CategoryID = ? OR CategoryID IS NULL OR CategoryID = '')";
				parameters.Add(new OleDbParameter("CategoryID", sCategoryID));
			}
			if (string.IsNullOrEmpty(sTaskName) == false)
			{
				if (string.IsNullOrEmpty(whereClause) == false)
					whereClause += " AND ";
				whereClause += "(TaskName LIKE ? OR TaskName IS NULL OR TaskName = '')";
				// The task name is wrapped in % so that it matches anywhere inside TaskName, not
				// only as the whole value.
				parameters.Add(new OleDbParameter("TaskName", "%" + sTaskName + "%"));
			}

			// Query for matching project controls
			string sWhere = string.IsNullOrEmpty(whereClause) ? "" : " WHERE " + whereClause;
			SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + sWhere + " ORDER BY Action, [Name]", Connection);
			foreach (OleDbParameter parameter in parameters)
				SelectCommand.Parameters.Add(parameter);
			// This replaces the adapter's select command built in the constructor, so any later
			// Fill on this instance repeats this filtered query.
			DataAdapter.SelectCommand = SelectCommand;

			// Execute the sql and return the number of rows retrieved
			Fill();

			// Returns 0 when the table is missing after Fill. CheckProjectControls uses a 0 result
			// to stop early.
			int iRows = 0;
			DataTable dt = Tables[sDbTable];
			if (dt != null)
				iRows = dt.Rows.Count;

			return iRows;
		}

		/// <summary>
		/// Map action type to icon for message alert
		/// </summary>
		public static StMessageBoxIcon GetMessageAlertIcon(int nAction)
		{
			// Info (3) and Disabled (0) show the Asterisk icon, and Stop shows Hand. Warn and any
			// unlisted value fall through to Exclamation.
			switch (nAction)
			{
				case 0:
					return StMessageBoxIcon.Asterisk;
				case 1:
					return StMessageBoxIcon.Hand;
				case 2:			
					return StMessageBoxIcon.Exclamation;
				case 3:
					return StMessageBoxIcon.Asterisk;
	}
			return StMessageBoxIcon.Exclamation;
		}

		/// <summary>
		/// Create list of action choices
		/// </summary>
		public static Dictionary<string, string> GetActionDbValueTranslation()
		{
			// Keys are the display text and values are the strings stored in the Action column.
			// GetActionChoices turns each pair into a combo box item.
			return new Dictionary<string, string>
			{
				{"Disabled ", "0"},
				{"Stop, timer will not start", "1"},
				{"Warn only", "2"},
				{"Info only", "3"},
			};
		}

		/// <summary>
		/// Create string editing list of choices
		/// </summary>
		public static TypeConverter.StandardValuesCollection GetActionChoices()
		{
			Dictionary<string, string> list = GetActionDbValueTranslation();

			// build up item list
			ArrayList items = new ArrayList();
			// Each item pairs the display text with the stored value. SetAction later reads that
			// value back from the item the user picks.
			foreach (string key in list.Keys)
			{
				string value = list[key];

				items.Add(new TreeListItem(key, value));
			}

			return new TypeConverter.StandardValuesCollection(items);
		}				
		
		/// <summary>
		/// Get action display string
		/// </summary>
		public string GetActionAsString()
		{		
			// Looks up the row's Action value among the choices from GetActionChoices to find its
			// display text.
			return GetItemChoiceAsText(GetActionChoices(), "Action", "Regular");
		}

		/// <summary>
		/// Get action
		/// </summary>
		public int GetAction()
		{
			return GetValueAsInt("Action");
		}

		/// <summary>
		/// SetAction
		/// </summary>
		public void SetAction(object obj)
		{
			// A null argument leaves the current action unchanged.
			if (obj == null)
				return;

			// Starting from the current value means an argument that is neither a TreeListItem nor
			// a string writes back the existing action unchanged.
			string sId = GetValue("Action");

			// From grid combobox editor control
			if (obj is TreeListItem)
			{
				sId = ((TreeListItem)obj).Value.ToString();
			}
			// From code
			else if (obj is string)
			{
				sId = (string) obj;
			}

			SetValue("Action", sId);
		}
				
		/// <summary>
		/// SetActionUpdate
		/// </summary>
		public void SetActionUpdate(object obj)
		{
			// Just passes the argument on to SetAction. SetPropertyObjectValue uses this entry
			// point for "Action_Property".
			SetAction(obj);
		}
			
		/// <summary>
		///  SetMessage
		/// </summary>
		public void SetMessage(object obj)
		{
			// Takes plain text from code or the wrapper used by the multiline grid editor. Null
			// and any other type are ignored, so the message stays as it was.
			if (obj is string)
			{
				SetValue("Message", (string) obj);
				return;
			}

			if (obj is MultilineRecordsetTextProperty)
			{
				SetValue("Message", ((MultilineRecordsetTextProperty) obj).GetValue());
				return;
			}		
		}

		/// <summary>
		///  GetProjectName
		/// </summary>
		public string GetProjectName()
		{
			string sProjectId = GetValue("ProjectID");

			// Returns an empty name when GetProjectSet returns null for this id, for example when
			// the column is blank.
			ProjectSet ProjectSet = GetProjectSet(sProjectId, false);
			if (ProjectSet == null)
				return "";

			return ProjectSet.GetValue("Name");
		}

		/// <summary>
		///  GetCategoryName
		/// </summary>
		public string GetCategoryName()
		{
			string sCategoryId = GetValue("CategoryID");

			CategorySet CategorySet = GetCategorySet(sCategoryId, false);
			if (CategorySet == null)
				return "";

			return CategorySet.GetValue("Name");
		}
		
		/// <summary>
		/// SetProjectId
		/// </summary>
		public void SetProjectId(object obj)
		{
			if (obj == null)
				return;

			// Starts from the stored id, so an argument of any other type re-checks and keeps the
			// current project.
			string sId = GetValue("ProjectId");

			// From grid combobox editor control
			if (obj is TreeListItem)
			{
				sId = ((TreeListItem)obj).Value.ToString();
			}
			// From code
			else if (obj is string)
			{
				sId = (string)obj;
			}

			ProjectSet ProjectSet = new ProjectSet(GlobalVars);
			// Blank, the "all" and "none" markers of ProjectSet, or the text "none" in any letter
			// case, all clear the project, so the control then applies to every project.
			if (string.IsNullOrEmpty(sId) || (sId == ProjectSet.sAllItems) || (sId == ProjectSet.sNoItems) || (sId.ToLower() == "none"))
			{
				SetValue("ProjectId", "");
				return;
			}

			// If they specified a name instead of an id, query for id by name
			ProjectSet PrSet = new ProjectSet(GlobalVars);
			// The value may be an id or a project name. A value that is not a known id is looked
			// up by name or id. If that also fails, the method returns and the stored project is
			// left unchanged.
			if (PrSet.VerifyProjectId(sId) == false)
			{
				ProjectSet psProject = new ProjectSet(GlobalVars);
				sId = psProject.QueryByNameOrId(sId);
				if (psProject.VerifyProjectId(sId) == false)
					return;
			}

			SetValue("ProjectId", sId);
		}
		
		/// <summary>
		/// SetCategoryId
		/// </summary>
		public void SetCategoryId(object obj)
		{
			if (obj == null)
				return;

			// Unlike SetProjectId, there is no clearing step here. Every value, empty ones
			// included, goes through the verification below.
			string sId = GetValue("CategoryId");

			// From grid combobox editor control
			if (obj is TreeListItem)
			{
				sId = ((TreeListItem)obj).Value.ToString();
			}
			// From code
			else if (obj is string)
			{
				sId = (string)obj;
			}

			// If they specified a name instead of an id, query for id by name
			CategorySet CaSet = new CategorySet(GlobalVars);
			// A value that is not a valid category id is resolved by name. If that also fails, the
			// stored category is left unchanged.
			if (CaSet.VerifyCategoryId(sId) == false)
			{
				CategorySet csCategory = new CategorySet(GlobalVars);
				sId = csCategory.QueryByNameOrId(sId);
				if (csCategory.VerifyCategoryId(sId) == false)
					return;
			}

			SetValue("CategoryId", sId);
		}
		
		/// <summary>
		/// Build Where clause
		/// </summary>
		public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			string whereClause = "";

			// The creation date range, project filter and category filter each add to whereClause
			// only when that filter is set.
			DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "ProjectControl.Created", ref whereClause);

			AddProjectWhereClause(DisplayOptions.GetFilterValue("Projects"), "ProjectControl.ProjectID", ref whereClause);
			AddCategoryWhereClause(DisplayOptions.GetFilterValue("Categories"), "ProjectControl.CategoryID", ref whereClause);

			// If nothing else is specified, default date filter to 14 days
			if (string.IsNullOrEmpty(whereClause))
			{
				// When no filter is set, the grid defaults to the last 14 days. sAutoFilter
				// records the same cutoff as text, for example "Created > " followed by the short
				// date 14 days back.
				int nDefaultFilterDays = 14;
				whereClause = "ProjectControl.Created >= " + Globals.BuildSQLQueryDateString(GlobalVars, Globals.LastDays(nDefaultFilterDays), true);
				DisplayOptions.sAutoFilter = "Created > " + Globals.LastDays(nDefaultFilterDays).ToShortDateString();
			}

			return whereClause;
		}

		/// <summary>
		/// GetDbColumnFromProperty
		/// </summary>
		public override string GetDbColumnFromProperty(string sProperty)
		{
			// These map the pseudo property keys used in the descriptors to real SQL columns.
			// Project and category map to the Name columns of the Projects and Categories tables,
			// so those columns are sorted and filtered by name rather than by id.
			switch (sProperty)
			{
				case "Message_Property":
					return "ProjectControl.Message";
				case "Action_Property":
					return "ProjectControl.Action";
				case "Project_Property":
					return "Projects.Name";
				case "Category_Property":
					return "Categories.Name";
				default:
					return base.GetDbColumnFromProperty(sProperty);
			}
		}

		/// <summary>
		/// InitializeGridColumns - called on aggregate set
		/// </summary>
		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions DisplayOptions)
		{
			GridColumns GridCols = base.InitializeGridColumns(DisplayOptions);
			
			// The grid opens with the newest controls first.
			GridCols.sSortDbColumn = "ProjectControl.Created";
			GridCols.bSortAscending = false;

			return GridCols;
		}		
		
		/// <summary>
		/// GetAllGridColumns
		/// </summary>
		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			return CreateGridColumnsFromPropertyDescriptors();
		}

		/// <summary>
		/// GetDefaultGridColumns
		/// </summary>
		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			// Call base to create list with default columns
			List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

			// Columns are added in this order. Category is not among the defaults, but it is still
			// listed by GetAllGridColumns.
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ProjectControlSet.Name");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Message_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "ProjectControlSet.Description");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Action_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Project_Property");

			return DefaultGridColumns;
		}		
		
		/// <summary>
		/// GetPropertyObjectValue
		/// </summary>
		public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
			// For the combo box columns, the returned item holds both the display text and the
			// stored id. SetPropertyObjectValue gets the same kind of item back and saves its
			// Value.
			switch (sDbColumn)
			{
				case "Message_Property":
					return new MultilineRecordsetTextProperty(this, "Message", 0, 0);
				case "Action_Property":
					return new TreeListItem(GetActionAsString(), GetValue("Action"));		// for combo box editor control
				case "Project_Property":
					return new TreeListItem(GetProjectName(), GetValue("ProjectID"));		// for combo box editor control
				case "Category_Property":
					return new TreeListItem(GetCategoryName(), GetValue("CategoryID"));		// for combo box editor control

				default:
					return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
			}
		}
		
		/// <summary>
		/// SetPropertyObjectValue
		/// </summary>
		public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
		{
			// Each pseudo column goes to the setter that handles TreeListItem or editor wrapper
			// values. Real columns fall through to the base class.
			switch (sDbColumn)
			{
				case "Message_Property":
					SetMessage(obj);
					break;
				case "Action_Property":
					SetActionUpdate(obj);
					break;
				case "Project_Property":
					SetProjectId(obj);
					break;
				case "Category_Property":
					SetCategoryId(obj);
					break;
				default:
					base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
					break;
			}
}

/// <summary>
/// GetPropertyComboBoxListChoices
/// </summary>
public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
{
	// Lookup set associated with this property
	switch (sDbColumn)
	{
		case "Project_Property":
			// The global project set is reloaded and stored in GlobalVars before listing it. The
			// list always offers "none" and never "all", whatever the caller's two flags say.
			GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
			return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, true);
		case "Category_Property":
			// The category list is built the same way as the project list, also ignoring the
			// caller's flags.
			GlobalVars.GlobalCategorySet = GetGlobalCategorySet(true);
			return GlobalVars.GlobalCategorySet.GetPropertyComboBoxListChoices("", false, true);
		case "Action_Property":
			return GetActionChoices();
		default:
			return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
	}
}

/// <summary>
/// GetPropertyDescriptors
/// </summary>
public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
{
	// The db column argument decides how each property is read and written. Name and Description
	// use real columns, while the other four use pseudo keys that route through
	// Get/SetPropertyObjectValue.
	List<RecordsetPropertyDescriptor> DescList = base.GetPropertyDescriptors();

	// Add new properties (set, property, db column, attributes)
	DescList.Add(new RecordsetPropertyDescriptor(this, "Name", "ProjectControl.Name",
		new Attribute[] 
		{
			new CategorySorterAttribute("Name and Description", 1, 15),
			new DescriptionAttribute("Job name"),
			new BrowsableAttribute(true),
			new PropertyOrderAttribute(1),
		}));
	// Shares the "Name and Description" group with Name, Description and Action.
	// PropertyOrderAttribute orders these four within that group.
	DescList.Add(new RecordsetPropertyDescriptor(this, "Message", "Message_Property",
		new Attribute[]
		{
			new CategorySorterAttribute("Name and Description", 1, 15),
			new DescriptionAttribute("Optional number assigned to this job"),
			new BrowsableAttribute(true),
			new PropertyOrderAttribute(2),
		}));
	DescList.Add(new RecordsetPropertyDescriptor(this, "Description", "ProjectControl.Description",
		new Attribute[] 
		{
			new CategorySorterAttribute("Name and Description", 1, 15),
			new DescriptionAttribute("Notes about this project"),
			new BrowsableAttribute(true),
			new PropertyOrderAttribute(3),
		}));
	DescList.Add(new RecordsetPropertyDescriptor(this, "Action", "Action_Property",
		new Attribute[] 
		{
			new CategorySorterAttribute("Name and Description", 1, 15),
			new DescriptionAttribute("Action to take for the assigned project"),
			new BrowsableAttribute(true),
			new PropertyOrderAttribute(4),
		}));
	// Project and Category form a separate "Conditions" group. These are the values
	// CheckProjectControls matches against through QueryByValues.
	DescList.Add(new RecordsetPropertyDescriptor(this, "Project", "Project_Property",
		new Attribute[]
		{
			new CategorySorterAttribute("Conditions", 2, 5),
			new DescriptionAttribute("Job this to control"),
			new BrowsableAttribute(true),
			new PropertyOrderAttribute(1),
		}));
	DescList.Add(new RecordsetPropertyDescriptor(this, "Category", "Category_Property",
		new Attribute[]
		{
			new CategorySorterAttribute("Conditions", 2, 5),
			new DescriptionAttribute("Type of work performed"),
			new BrowsableAttribute(true),
			new PropertyOrderAttribute(2),
		}));
	return DescList;
}
}
}
