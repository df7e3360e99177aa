using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Collections.Generic;

namespace cysafen
{
	// ColumnSet Recordset
	public class ColumnSet : BaseDataSet
	{
		/// <summary>
		/// These integers are what the ViewType column stores. NONE is 1, not 0, and 0 is shown as
		/// "Unknown" in the view type list, so renumbering would remap every saved field.
		/// </summary>
		public enum VIEW_TYPE
		{
			NONE		= 1,
			TIMESHEET	= 2,
			TIMELOG		= 3,
			PROJASK		= 4,
			EXPENSES	= 5,
			INVOICE		= 6,
			TIMEOFF		= 7,
			PROJECTS	= 8,
			WORKORDERS	= 9,
			USERS		= 10,
			CLIENTS		= 11,
			INVENTORY	= 12
		}

		/// <summary>
		/// These integers are stored in the Type column. The labels beside them must match
		/// FieldTypeToString, which StringToFieldType uses to parse text back.
		/// </summary>
		public enum FMT_TYPE
		{
			NONE			= 0,	// : "Unknown",
			TEXT_SINGLE		= 1,	// : "Single line text"
			TEXT_MULTI		= 2,	// : "Multi-line text"
			DECIMAL			= 3,	// : "Decimal"
			INTEGER			= 4,	// : "Integer"
			USER			= 5,	// : "Username"
			DROP_DOWN		= 6,	// : "Dropdown choices"
			DATE_TIME		= 7,	// : "Date/time"
			CURRENCY		= 8		// : "Currency"
		}

        public BaseDataSet EditColumnRecordset = null;

        public VIEW_TYPE nViewType = VIEW_TYPE.NONE;
		public string sViewType = "";

		//For a faster lookup of column ViewType and FieldName to GUID
		public Dictionary<string, string> ViewColumnToGuidDictionary = new Dictionary<string, string>();

		// Constructor - assign default values
		public ColumnSet(GlobalVars gv) : base(gv)
		{
			// Set local fields
			sDbTable = "Columns";
			sDbNameColumn = "[Name]";
			bEnsureUniqueName = true;
			sImageName = Images.GRID;

			// Set global fields
			sDisplayName = "Custom fields";
			sDisplayDesc = "Custom properties to hold extra information";

			// Add special commands for this subclass
			SelectCommand = new OleDbCommand("SELECT * FROM Columns ORDER BY [Name]", Connection);
			SelectCommand.CommandTimeout = 30;	// seconds
			DataAdapter.SelectCommand = SelectCommand;

			// OLE DB binds "?" placeholders by position, not by name, so the Parameters.Add calls
			// must stay in the same order as the columns in the SQL, with GUID last to match the
			// WHERE clause.
			UpdateCommand = new OleDbCommand("UPDATE Columns SET [Modified] = ?, [Name] = ?, [Description] = ?, [Section] = ?, [ShowNewDlg] = ?, [ShowEditDlg] = ?, [Required] = ?, [Type] = ?, [ViewType] = ?, [FieldName] = ?, [Choices] = ?, [NotifyPopup] = ?, [NotifyText] = ?, [NotifyEmail] = ? WHERE (GUID = ?)", Connection);
			UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Section", OleDbType.VarWChar, 255, "Section"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ShowNewDlg", OleDbType.Integer, 4, "ShowNewDlg"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ShowEditDlg", OleDbType.Integer, 4, "ShowEditDlg"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Required", OleDbType.Integer, 4, "Required"));
			UpdateCommand.Parameters.Add(new OleDbParameter("Type", OleDbType.Integer, 4, "Type"));
			UpdateCommand.Parameters.Add(new OleDbParameter("ViewType", OleDbType.Integer, 4, "ViewType"));
			UpdateCommand.Parameters.Add(new OleDbParameter("FieldName", OleDbType.VarWChar, 255, "FieldName"));
			// 1073741823 is 2^30 - 1, the largest long-text length OLE DB accepts, so the
			// parameter size never cuts off a long Choices list.
			UpdateCommand.Parameters.Add(new OleDbParameter("Choices", OleDbType.VarWChar, 1073741823, "Choices"));
			UpdateCommand.Parameters.Add(new OleDbParameter("NotifyPopup", OleDbType.Integer, 4, "NotifyPopup"));
			UpdateCommand.Parameters.Add(new OleDbParameter("NotifyText", OleDbType.Integer, 4, "NotifyText"));
			UpdateCommand.Parameters.Add(new OleDbParameter("NotifyEmail", OleDbType.Integer, 4, "NotifyEmail"));
			UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Sixteen placeholders are bound positionally to the sixteen parameters below, so any
			// column added to the SQL needs a parameter at the same position.
			InsertCommand = new OleDbCommand("INSERT INTO Columns ([GUID], [Created], [Modified], [Name], [Description], [Section], [ShowNewDlg], [ShowEditDlg], [Required], [Type], [ViewType], [FieldName], [Choices], [NotifyPopup], [NotifyText], [NotifyEmail]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
			InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
			InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
			InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
			InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
			InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
			InsertCommand.Parameters.Add(new OleDbParameter("Section", OleDbType.VarWChar, 255, "Section"));
			InsertCommand.Parameters.Add(new OleDbParameter("ShowNewDlg", OleDbType.Integer, 4, "ShowNewDlg"));
			InsertCommand.Parameters.Add(new OleDbParameter("ShowEditDlg", OleDbType.Integer, 4, "ShowEditDlg"));
			InsertCommand.Parameters.Add(new OleDbParameter("Required", OleDbType.Integer, 4, "Required"));
			InsertCommand.Parameters.Add(new OleDbParameter("Type", OleDbType.Integer, 4, "Type"));
			InsertCommand.Parameters.Add(new OleDbParameter("ViewType", OleDbType.Integer, 4, "ViewType"));
			InsertCommand.Parameters.Add(new OleDbParameter("FieldName", OleDbType.VarWChar, 255, "FieldName"));
			InsertCommand.Parameters.Add(new OleDbParameter("Choices", OleDbType.VarWChar, 1073741823, "Choices"));
			InsertCommand.Parameters.Add(new OleDbParameter("NotifyPopup", OleDbType.Integer, 4, "NotifyPopup"));
			InsertCommand.Parameters.Add(new OleDbParameter("NotifyText", OleDbType.Integer, 4, "NotifyText"));
			InsertCommand.Parameters.Add(new OleDbParameter("NotifyEmail", OleDbType.Integer, 4, "NotifyEmail"));

			DeleteCommand = new OleDbCommand("DELETE FROM Columns WHERE ([GUID] = ?)", Connection);
			DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

			// Assign the commands to the data adapter
			DataAdapter.SelectCommand = SelectCommand;
			DataAdapter.UpdateCommand = UpdateCommand;
			DataAdapter.InsertCommand = InsertCommand;
			DataAdapter.DeleteCommand = DeleteCommand;
		}

		// Init row - add some default values
		public override void InitRowEnd(ref DataRow NewRow)
		{
			// Get the current date-time
			DateTime dtNow = DateTime.Now;
			string sDateTimeNow = dtNow.ToString();

			// Create a new guid
			string sGUID = Guid.NewGuid().ToString().ToUpper();

			// Set the other fields
			NewRow["Name"] = "New Property";
			NewRow["ShowNewDlg"] = "1";
			NewRow["ShowEditDlg"] = "1";
			NewRow["Required"] = "0";
			NewRow["Type"] = "1";
			// New fields default to ViewType 3 (TIMELOG) and Type 1 (TEXT_SINGLE), so
			// EnsureDbColumnExists has a view type to work with on the first Update.
			NewRow["ViewType"] = "3";
			
			// The setting of the FieldName gets us a unique field
			NewRow["FieldName"] = "CUST-" + sGUID;
		}

		public override void Update()
		{
			// Call our base class' version first
			base.Update();
			// base.Update runs before the column check, so the Columns row is already saved when
			// EnsureDbColumnExists throws for a missing view type or a failed column add.
			EnsureDbColumnExists();
		}
		public override void AfterCreateNewRecordFrom(BaseDataSet FromRecordset)
		{
			// Create a new guid
			string sGUID = Guid.NewGuid().ToString().ToUpper();

			// The setting of the FieldName gets us a unique field
			SetValue("FieldName", "CUST-" + sGUID);
		}

		// Look up the column by name in the columns dataset and return the row's field name
		public string QueryColumnByFieldName(string sName)
		{
			string sWhere = "";
			// LIKE treats wildcard characters in sName as patterns. The FieldName is only returned
			// when exactly one name matches; zero or several matches give "".
			sWhere = sWhere + "Name LIKE ?";

			// This replaces the adapter's SelectCommand and refills the dataset, so later Fill
			// calls run this filtered query and the loaded rows become only the matches.
			SelectCommand = new OleDbCommand("SELECT * FROM Columns WHERE " + sWhere, Connection);
			SelectCommand.Parameters.AddWithValue("Name", sName);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			// Check the rowcount
			int nRowCount = 0;
			DataTable dt1 = Tables["Columns"];
			if (dt1 != null)
			{
				nRowCount = dt1.Rows.Count;
			}

			// There should be only one entry
			if (nRowCount == 1)
			{
				return GetValue("FieldName");
			}

			return "";
		}

		// Look up the column in the columns dataset and return the row's GUID
		public string QueryByFieldName(string sName)
		{
			string sWhere = "";
            sWhere = sWhere + "FieldName = ?";

			// This also replaces the adapter's SelectCommand and reloads the dataset with just the
			// matching rows.
			SelectCommand = new OleDbCommand("SELECT * FROM Columns WHERE " + sWhere, Connection);
			SelectCommand.Parameters.AddWithValue("FieldName", sName);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			// Check the rowcount
			int nRowCount = 0;
			DataTable dt1 = Tables["Columns"];
			if (dt1 != null)
			{
				nRowCount = dt1.Rows.Count;
			}

			// There should be only one entry
			if (nRowCount == 1)
			{
				return GetValue("GUID");
			}

			return "";
		}

		// Load the columns of a view type and return how many were found
		public int QueryByViewType(VIEW_TYPE nType)
		{
			string sWhere = "";
			// The view type is written into the SQL as an enum integer, not as user text.
			sWhere = sWhere + "ViewType = " + ((int)nType).ToString();

			SelectCommand = new OleDbCommand("SELECT * FROM Columns WHERE " + sWhere, Connection);
			DataAdapter.SelectCommand = SelectCommand;
			Fill();

			// Check the rowcount
			int nRowCount = 0;
			DataTable dt1 = Tables["Columns"];
			if (dt1 != null)
				nRowCount = dt1.Rows.Count;

			return nRowCount;
		}

		// Build the grid columns for the custom fields of a view type
		public List<GridColumn> QueryGridColumnListByViewType(VIEW_TYPE nType)
		{
			List<GridColumn> gcList = new List<GridColumn>();

			// Get the custom columns filtered by the view type
			int nRowCount = QueryByViewType(nType);
			DataTable dt1 = Tables["Columns"];
			if (dt1 == null || dt1.Rows.Count == 0)
				return gcList;

			foreach (DataRow dr1 in dt1.Rows)
			{
				string sGUID = dr1["GUID"].ToString();
				string sName = dr1["Name"].ToString();
				string sDbFieldName = dr1["FieldName"].ToString();
				string sDescription = dr1["Description"].ToString();
				string sSection = dr1["Section"].ToString();
				// Type values outside FMT_TYPE only get the default text column settings below.
				FMT_TYPE nFieldType = (FMT_TYPE)Globals.StringToLong(dr1["Type"]);

				// Check that GUID and the field name isn't empty
				if (!string.IsNullOrEmpty(sGUID) && !string.IsNullOrEmpty(sDbFieldName))
				{
					// Some records have not brackets - need to add
					if ((sDbFieldName.IndexOf("[") < 0) && (sDbFieldName.IndexOf(".") < 0))
					{
						// Unbracketed names get brackets so hyphenated names such as "CUST-ABC"
						// become "[CUST-ABC]". Names that contain a "." are treated as already
						// qualified and left alone.
						sDbFieldName = "[" + sDbFieldName + "]";
					}

					// Create a grid column
					GridColumn gcItem = new GridColumn(GlobalVars);
					gcItem.sHeader = sName;
					gcItem.sDbColumn = sDbFieldName;
					gcItem.sSection = sSection;
					gcItem.sDescription = sDescription;

					if (nFieldType == FMT_TYPE.CURRENCY || nFieldType == FMT_TYPE.DECIMAL)
					{
						gcItem.TotalType = GridColumn.GRID_TOTAL.GT_SUM;
						gcItem.ValueType = typeof(System.Decimal);
						gcItem.HAlign = (int)StringAlignment.Far;
						if(nFieldType == FMT_TYPE.CURRENCY)
							gcItem.sColmFmt = "C";
					}
					if(nFieldType == FMT_TYPE.INTEGER)
					{
						gcItem.TotalType = GridColumn.GRID_TOTAL.GT_SUM;
                        gcItem.ValueType = typeof(System.Int32);
						gcItem.HAlign = (int)StringAlignment.Far;
					}
					if (nFieldType == FMT_TYPE.DATE_TIME)
					{
						gcItem.TotalType = GridColumn.GRID_TOTAL.GT_MIN;
						gcItem.ValueType = typeof(System.DateTime);
						gcItem.HAlign = (int)StringAlignment.Far;
					}
					if (nFieldType == FMT_TYPE.USER)
					{
						gcItem.bUserGuidType = true;
                        // User fields point the grid at a derived property column instead. For
                        // example "[CUST-ABC]" becomes "[CUST-ABC]_UserGuid_Property".
                        gcItem.sDbColumn = sDbFieldName + "_UserGuid_Property";
					}
					gcList.Add(gcItem);
				}
			}

			return gcList;
		}

		// Find the database column of a named custom field in a view type
		public string GetDbColumnFromName(string sFindName, VIEW_TYPE nFindViewType)
		{
			if (Tables == null)
				return "";
			DataTable dt = Tables["Columns"];
            if (dt == null)
                return "";

            foreach (DataRow dr1 in dt.Rows)
            {
                string sGUID = dr1["GUID"].ToString();
                string sName = dr1["Name"].ToString();
                string sViewType = dr1["ViewType"].ToString();
                string sDbColumn = dr1["FieldName"].ToString();

				// This scans only the rows already loaded, without querying. Names compare
				// case-insensitively, and the FieldName comes back as stored, without added
				// brackets.
				if(Globals.StringToLong(sViewType) == (int)nFindViewType && string.Compare (sFindName, sName, true) == 0)
					return sDbColumn;
            }
			return "";
		}

		// Gets the recordset of a table we are updating
		// Used as a way to get details about a table!
		private void GetEditColumnRecordset()
		{
			// The result is cached. Callers that need a recordset for the current view type set
			// EditColumnRecordset to null first.
			if(EditColumnRecordset == null)
			{
				// Use the view type of the current row, falling back to the one already set
				VIEW_TYPE nRowViewType = GetViewType();
				if ((int)nRowViewType <= (int)VIEW_TYPE.NONE)
					nRowViewType = nViewType;

				// Good to go if we have one
				if (nRowViewType != VIEW_TYPE.NONE)
				{
					// Get the type of recordset
					System.Type tRecordset = ViewTypeToRecordsetType(nRowViewType);

					// If a recordset found, create one and fill it with blank records
					if (tRecordset != null)
					{
                        object objObject = Globals.CreateObjectFromTypeWithGlobalVars(tRecordset.ToString(), GlobalVars);
                        EditColumnRecordset = objObject as BaseDataSet;
                    }
				}
			}
		}


		// Converts the view type to a recordset type and back again
		public static System.Type ViewTypeToRecordsetType(VIEW_TYPE nViewType)
		{
			switch (nViewType)
			{
				// TIMELOG and TIMESHEET both map to TaskSet. NONE and out-of-range values return
				// null.
				case VIEW_TYPE.TIMELOG:
					return typeof(TaskSet);
				case VIEW_TYPE.TIMESHEET:
					return typeof(TaskSet);
				case VIEW_TYPE.PROJASK:
					return typeof(ProjectTaskSet);
				case VIEW_TYPE.EXPENSES:
					return typeof(ExpenseSet);
				case VIEW_TYPE.INVOICE:
					return typeof(InvoiceSet);
				case VIEW_TYPE.TIMEOFF:
					return typeof(TimeOffSet);
				case VIEW_TYPE.PROJECTS:
					return typeof(ProjectSet);
				case VIEW_TYPE.WORKORDERS:
					return typeof(WorkOrderSet);
				case VIEW_TYPE.USERS:
					return typeof(UserSet);
				case VIEW_TYPE.CLIENTS:
					return typeof(ClientSet);
				case VIEW_TYPE.INVENTORY:
					return typeof(InventorySet);
			}
			return null;
		}
		public string ViewTypeToString(VIEW_TYPE nType)
		{
			System.Type tRecordset = ViewTypeToRecordsetType(nType);
			if(tRecordset != null)
			{
				// This builds a whole recordset on each call just to read its display name.
				// StringToViewType calls this nine times.
				object objRecordset = Activator.CreateInstance(tRecordset, new object[] { GlobalVars });
				BaseDataSet brsTemp = objRecordset as BaseDataSet;
				if (brsTemp != null)
				{
					return brsTemp.sDisplayName;
				}
			}
			
			// Failing that return the name, if it's a recordset view
			return nType.ToString();
		}
		public bool StringToViewType(string sViewType, out VIEW_TYPE nType)
		{
			nType = VIEW_TYPE.NONE;
			if (string.IsNullOrEmpty(sViewType))
				return false;
			// Old views
			if (string.Compare(sViewType, "Time log", true) == 0)
				nType = VIEW_TYPE.TIMELOG;
			else if (string.Compare(sViewType, "Timesheet", true) == 0)
				nType = VIEW_TYPE.TIMESHEET;
			// Classy
			if (sViewType == ViewTypeToString(VIEW_TYPE.PROJASK))
				nType = VIEW_TYPE.PROJASK;
			if (sViewType == ViewTypeToString(VIEW_TYPE.EXPENSES))
				nType = VIEW_TYPE.EXPENSES;
			if (sViewType == ViewTypeToString(VIEW_TYPE.INVOICE))
				nType = VIEW_TYPE.INVOICE;
			if (sViewType == ViewTypeToString(VIEW_TYPE.TIMEOFF))
				nType = VIEW_TYPE.TIMEOFF;
			if (sViewType == ViewTypeToString(VIEW_TYPE.PROJECTS))
				nType = VIEW_TYPE.PROJECTS;
			if (sViewType == ViewTypeToString(VIEW_TYPE.WORKORDERS))
				nType = VIEW_TYPE.WORKORDERS;
			if (sViewType == ViewTypeToString(VIEW_TYPE.USERS))
				nType = VIEW_TYPE.USERS;
			if (sViewType == ViewTypeToString(VIEW_TYPE.CLIENTS))
				nType = VIEW_TYPE.CLIENTS;
			if (sViewType == ViewTypeToString(VIEW_TYPE.INVENTORY))
				nType = VIEW_TYPE.INVENTORY;

			// Fail safe
			foreach (VIEW_TYPE eType in Enum.GetValues(typeof(VIEW_TYPE)))
			{
				if (sViewType == eType.ToString())
				{
					nType = eType;
				}
			}

			if (nType != VIEW_TYPE.NONE)
				return true;

			return false;
		}
		public VIEW_TYPE GetViewType()
		{
			// Check the view type
			string sViewType = GetValue("ViewType");
			VIEW_TYPE nType = (VIEW_TYPE)GetValueAsInt("ViewType");
			return nType;
		}
		public string GetViewTypeAsText()
		{
			// Check the view type
			VIEW_TYPE nType = GetViewType();
			return ViewTypeToString(nType);
		}
		public int GetViewTypeAsInteger()
		{
			return GetValueAsInt("ViewType");
		}
		public void SetViewType(object obj)
		{
			if (obj == null)
				return;

			// Get the current stored type
			VIEW_TYPE nType = VIEW_TYPE.NONE;

			// Change via treelist item
			if (obj is TreeListItem)
			{
				TreeListItem li = (TreeListItem)obj;
				nType = (VIEW_TYPE)li.Value;
				SetValue("ViewType", ((int)nType).ToString());
			}
			// Change via text string
			else if (obj is string)
			{
				// Set view to the string
				string sViewType = (string)obj;
				if(StringToViewType(sViewType, out nType))
				{
					// Been converted
					SetValue("ViewType", ((int)nType).ToString());
				}
				else if (!string.IsNullOrEmpty(sViewType))
				{
					// Assume it's a dataset name
					SetValue("ViewType", sViewType);
				}
			}

			// Save the type
			nViewType = nType;

			// Reset the column recordset
			EditColumnRecordset = null;
			// The rebuild uses the ViewType stored in the current row, and nViewType only when the
			// row has none.
			GetEditColumnRecordset();
		}

		// Gets the view type as a string from an actual recordset
		public string RecordsetToViewTypeString(BaseDataSet Recordset)
		{
			if (Recordset == null)
				return "";

			// Check the view type
			VIEW_TYPE nType = Recordset.nCustomColumnType;
			return ViewTypeToString(nType);
		}

		// Service section
		public string GetSectionName()
		{
			return GetValue("Section");
		}
		public void SetSection(object obj)
		{
			if (obj == null)
				return;

			// Get the current stored section
			string sSection = GetValue("Section");

			// Change via treelist item
			if (obj is TreeListItem)
			{
				TreeListItem li = (TreeListItem)obj;
				sSection = li.Value.ToString();
			}
			// Change via text string
			else if (obj is string)
			{
				sSection = (string)obj;
			}

			// The "no items" entry counts as empty, and an empty section is ignored, so a section
			// can never be cleared through this setter.
			if (sSection == sNoItems)
				sSection = "";

			if (string.IsNullOrEmpty(sSection))
				return;

			// Set the value
			SetValue("Section", sSection);
		}
		public System.ComponentModel.TypeConverter.StandardValuesCollection GetSectionComboBoxListChoices()
		{
			// Get the section of the recordset we are editing
			GetEditColumnRecordset();
			ArrayList choices = new ArrayList();
			if (EditColumnRecordset != null)
			{
				List<string> sections = new List<string>();
				foreach (RecordsetPropertyDescriptor dp1 in EditColumnRecordset.GetPropertyDescriptors())
				{
					// Get the object this is using
					string sSection = dp1.Category;
					// Sections are distinct trimmed categories in first-seen order. "Base" is left
					// out, compared case-insensitively.
					if (!string.IsNullOrEmpty(sSection))
					{
						sSection = sSection.Trim();
						if (string.Compare(sSection, "Base", true) != 0)
						{
							if (sections.IndexOf(sSection) < 0)
							{
								sections.Add(sSection);
								choices.Add(new TreeListItem(sSection, sSection, Images.GetImageStatic(Images.GRID)));
							}
						}
					}
				}
			}
			else
			{
				// Without an edit recordset, the only section offered is the one used by this
				// field's own name property group.
				choices.Add(new TreeListItem("Name and Description", "Name and Description", Images.GetImageStatic(Images.GRID)));
			}

			return new System.ComponentModel.TypeConverter.StandardValuesCollection(choices);
		}

		// Service field
		public FMT_TYPE GetFieldType()
		{
			// Check empty hasn't happened
			if (!HasColumn("Type"))
				return FMT_TYPE.TEXT_SINGLE;

			FMT_TYPE nType = (FMT_TYPE)GetValueAsInt("Type");
			return nType;
		}
		public string GetFieldTypeAsText()
		{
			FMT_TYPE nType = (FMT_TYPE)GetValueAsInt("Type");
			return FieldTypeToString(nType);
		}
		public void SetFieldType(object obj)
		{
			if (obj == null)
				return;

			// Default field type
			FMT_TYPE nType = FMT_TYPE.TEXT_SINGLE;

			// Change via treelist item or string - the string may be an integer
			if (obj is TreeListItem)
			{
				nType = (FMT_TYPE)((TreeListItem)obj).Value;
			}
			else if (obj is string)
			{
				string sType = (string)obj;
				int nId;
				// A numeric string is cast directly, so "6" gives DROP_DOWN and numbers outside
				// the enum are stored as they are.
				if (System.Int32.TryParse(sType, out nId))
				{
					nType = (FMT_TYPE)nId;
				}
				else
				{
					// Text that is not recognised, and any object that is neither an item nor a
					// string, becomes TEXT_SINGLE.
					nType = StringToFieldType(sType);
				}
			}

			// Set the value
			SetValue("Type", ((int)nType).ToString());
		}

		public string FieldTypeToString(FMT_TYPE nType)
		{
			switch (nType)
			{
				case FMT_TYPE.TEXT_SINGLE:
					return "Single line text";
				case FMT_TYPE.TEXT_MULTI:
					return "Multi-line text";
				case FMT_TYPE.DECIMAL:
					return "Decimal";
				case FMT_TYPE.INTEGER:
					return "Integer";
				case FMT_TYPE.USER:
					return "Username";
				case FMT_TYPE.DROP_DOWN:
					return "Dropdown choices";
				case FMT_TYPE.DATE_TIME:
					return "Date/time";
				case FMT_TYPE.CURRENCY:
					return "Currency";
			}
			return "Unknown";
		}
		/// <summary>
		/// Matching is exact and case-sensitive, and anything unmatched gives TEXT_SINGLE.
		/// </summary>
		public FMT_TYPE StringToFieldType(string sFieldType)
		{
			// Fairly classy way to do this
			if (sFieldType == FieldTypeToString(FMT_TYPE.TEXT_SINGLE))
				return FMT_TYPE.TEXT_SINGLE;
			if (sFieldType == FieldTypeToString(FMT_TYPE.TEXT_MULTI))
				return FMT_TYPE.TEXT_MULTI;
			if (sFieldType == FieldTypeToString(FMT_TYPE.DECIMAL))
				return FMT_TYPE.DECIMAL;
			if (sFieldType == FieldTypeToString(FMT_TYPE.INTEGER))
				return FMT_TYPE.INTEGER;
			if (sFieldType == FieldTypeToString(FMT_TYPE.USER))
				return FMT_TYPE.USER;
			if (sFieldType == FieldTypeToString(FMT_TYPE.DROP_DOWN))
				return FMT_TYPE.DROP_DOWN;
			if (sFieldType == FieldTypeToString(FMT_TYPE.DATE_TIME))
				return FMT_TYPE.DATE_TIME;
			if (sFieldType == FieldTypeToString(FMT_TYPE.CURRENCY))
				return FMT_TYPE.CURRENCY;
			return FMT_TYPE.TEXT_SINGLE;
		}

		public System.ComponentModel.TypeConverter.StandardValuesCollection GetViewTypeComboBoxListChoices()
		{
			// TIMESHEET is not offered, so it can only arrive through stored data or the legacy
			// "Timesheet" text.
			ArrayList arrChoices = new ArrayList()
			{
				new TreeListItem("Unknown", 0, Images.GetImageStatic(Images.DELETE)),
				new TreeListItem("No view type", (int)VIEW_TYPE.NONE, Images.GetImageStatic(Images.DELETE)),
				new TreeListItem(ViewTypeToString(VIEW_TYPE.TIMELOG), (int)VIEW_TYPE.TIMELOG, Images.GetImageStatic(Images.RECORD_TIMELOG_ENABLED)),
				new TreeListItem(ViewTypeToString(VIEW_TYPE.PROJASK), (int)VIEW_TYPE.PROJASK, Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)),
				new TreeListItem(ViewTypeToString(VIEW_TYPE.EXPENSES), (int)VIEW_TYPE.EXPENSES, Images.GetImageStatic(Images.RECORD_EXPENSE_ENABLED)),
				new TreeListItem(ViewTypeToString(VIEW_TYPE.PROJECTS), (int)VIEW_TYPE.PROJECTS, Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED)),
				new TreeListItem(ViewTypeToString(VIEW_TYPE.CLIENTS), (int)VIEW_TYPE.CLIENTS, Images.GetImageStatic(Images.RECORD_CLIENT_ENABLED)),
				new TreeListItem(ViewTypeToString(VIEW_TYPE.USERS), (int)VIEW_TYPE.USERS, Images.GetImageStatic(Images.RECORD_USER_ENABLED)),
				new TreeListItem(ViewTypeToString(VIEW_TYPE.INVOICE), (int)VIEW_TYPE.INVOICE, Images.GetImageStatic(Images.RECORD_INVOICE_ENABLED)),
				new TreeListItem(ViewTypeToString(VIEW_TYPE.INVENTORY), (int)VIEW_TYPE.INVENTORY, Images.GetImageStatic(Images.RECORD_INVENTORY_ENABLED)),
				new TreeListItem(ViewTypeToString(VIEW_TYPE.TIMEOFF), (int)VIEW_TYPE.TIMEOFF, Images.GetImageStatic(Images.RECORD_TIMEOFF_ENABLED))
			};
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(arrChoices);
		}
        public System.ComponentModel.TypeConverter.StandardValuesCollection GetFieldTypeComboBoxListChoices()
        {
			ArrayList arrChoices = new ArrayList
			{
				new TreeListItem(FieldTypeToString(FMT_TYPE.TEXT_SINGLE), (int)FMT_TYPE.TEXT_SINGLE, Images.GetImageStatic(Images.GRID)),
				new TreeListItem(FieldTypeToString(FMT_TYPE.TEXT_MULTI), (int)FMT_TYPE.TEXT_MULTI, Images.GetImageStatic(Images.GRID)),
				new TreeListItem(FieldTypeToString(FMT_TYPE.INTEGER), (int)FMT_TYPE.INTEGER, Images.GetImageStatic(Images.GRID)),
				new TreeListItem(FieldTypeToString(FMT_TYPE.DECIMAL), (int)FMT_TYPE.DECIMAL, Images.GetImageStatic(Images.GRID)),
				new TreeListItem(FieldTypeToString(FMT_TYPE.DROP_DOWN), (int)FMT_TYPE.DROP_DOWN, Images.GetImageStatic(Images.GRID)),
				new TreeListItem(FieldTypeToString(FMT_TYPE.DATE_TIME), (int)FMT_TYPE.DATE_TIME, Images.GetImageStatic(Images.GRID)),
				new TreeListItem(FieldTypeToString(FMT_TYPE.CURRENCY), (int)FMT_TYPE.CURRENCY, Images.GetImageStatic(Images.GRID)),
				new TreeListItem(FieldTypeToString(FMT_TYPE.USER), (int)FMT_TYPE.USER, Images.GetImageStatic(Images.GRID))
			};
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(arrChoices);
        }

        public void SetChoices(object obj)
		{
			// Only a string or a multiline text property sets the choices. Other objects leave
			// them unchanged.
			string sChoices = obj as string;
			if (sChoices != null)
			{
                SetValue("Choices", sChoices);
                return;
            }

            MultilineRecordsetTextProperty mrtp1 = obj as MultilineRecordsetTextProperty;
			if (mrtp1 != null)
			{
                SetValue("Choices", mrtp1.GetValue());
                return;
            }
		}
		public string GetDropdownChoices()
		{
			return GetValue("Choices");
		}

		// Get the database column name
		public string GetDatabaseColumnName()
		{
			return GetValue("FieldName");
		}
		public void SetDatabaseColumnName(object obj)
		{
			string sNewName = obj as string;
			string sOldName = GetDatabaseColumnName();
			if (string.IsNullOrEmpty(sNewName))
				return;

			// Create a db column if necessary
			EnsureDbColumnExists();

			// Assign the value
			SetValue("FieldName", sNewName);

			// Rename the database column
			RenameDatabaseColumn(sOldName, sNewName);
		}
		public string GetDatabaseColumnType()
		{
			// Get the column name
			string sColName = GetDatabaseColumnName();

			// Get the type and assign to tree list
			string sDataType = "nvarchar(255)";
			string sSize = "";
			// Each call rebuilds the edit recordset and throws when the view type has none.
			EditColumnRecordset = null;
			GetEditColumnRecordset();
			if (EditColumnRecordset == null)
				throw (new System.Exception("Cannot create a recordset to get database column type: " + sColName));
			BaseDataSet bds = new BaseDataSet(GlobalVars);
			// The "nvarchar(255)" default is replaced by the out value. The size is read but not
			// returned.
			bds.GetDatabaseColumnDataType(EditColumnRecordset.sDbTable, sColName, out sDataType, out sSize);
			return sDataType;
		}
		public void SetDatabaseColumnType(object obj)
		{
			// Get the value - the object may be a string or treelist item
			string sNewType = obj as string;
            if (obj is TreeListItem tli)
            {
                sNewType = tli.Value.ToString();
            }

            // Get the column name
            string sColName = GetDatabaseColumnName();

			// Get the type and assign to tree list
			string sDataType = GetDatabaseColumnType();
			string sSize = "";
			EditColumnRecordset = null;
			GetEditColumnRecordset();
			if (EditColumnRecordset == null)
				throw (new System.Exception("Cannot create a recordset to set database column type: " + sColName));
			BaseDataSet bds = new BaseDataSet(GlobalVars);
			// This alters the physical column type at once, not on the next Update.
			bds.SetDatabaseColumnDataType(EditColumnRecordset.sDbTable, sColName, sNewType, out sSize);
		}
		public System.ComponentModel.TypeConverter.StandardValuesCollection GetColumnTypeComboBoxListChoices()
		{
			// The different text types
			ArrayList choices = new ArrayList()
			{
				new TreeListItem("nvarchar(255)", "nvarchar(255)"),
				new TreeListItem("nvarchar(max)", "nvarchar(max)"),
				new TreeListItem("integer", "integer"),
				new TreeListItem("datetime", "datetime"),
				new TreeListItem("datetimeoffset", "datetimeoffset"),
				new TreeListItem("money", "money"),
				new TreeListItem("float", "float"),
				new TreeListItem("bigint", "bigint"),
				new TreeListItem("bit", "bit"),
				new TreeListItem("varbinary(max)", "varbinary(max)"),
				new TreeListItem("decimal", "decimal"),
			};
			// ArrayList.Sort orders the items by TreeListItem's own comparison, not in the order
			// they are listed above.
			choices.Sort();

			return new System.ComponentModel.TypeConverter.StandardValuesCollection(choices);
		}


		// CONVENIENCE FUNCTIONS (not enmasse recordset operations required

		public void FillViewColumnToGuidDictionary()
		{
            // Empty the dictionary
            ViewColumnToGuidDictionary = new Dictionary<string, string>();

            if (Tables == null)
                return;
            DataTable dtColumns = Tables[sDbTable];
            if (dtColumns == null)
                return;

            foreach (DataRow dr1 in dtColumns.Rows)
            {
                // Only rows already loaded are indexed, so call this after a full Fill.
                string sGuid = dr1["GUID"].ToString();
                string sName = dr1["Name"].ToString();
                string sViewType = dr1["ViewType"].ToString();
                string sDbColumn = dr1["FieldName"].ToString();
                sDbColumn = Globals.StripBrackets(sDbColumn);

                // Keys use the ViewType text exactly as stored plus the bracket-free FieldName,
                // for example "3~CUST-ABC". Duplicate keys keep the last row.
                string sKey = sViewType + "~" + sDbColumn;
                ViewColumnToGuidDictionary[sKey] = sGuid;
            }
        }

        // Look up the column in the columns dataset and return the ColumnSet dataset if found
        public ColumnSet LookupColumnByFieldName(VIEW_TYPE ViewType, string sDbFieldName, bool bQueryIfNotInDictionary)
        {
            string sGUID = "";

            sDbFieldName = Globals.StripBrackets(sDbFieldName);

            // Take a wild guess at what the key is and see if we can find it
            string sKey = ((int)ViewType).ToString() + "~" + sDbFieldName;
            try
            {
                // Both dictionary lookups swallow exceptions and leave sGUID empty, so the search
                // moves on to the next attempt.
                sGUID = ViewColumnToGuidDictionary.ContainsKey(sKey) ? ViewColumnToGuidDictionary[sKey] : "";
            }
            catch
            {
                // just eat it
            }
            if (!string.IsNullOrEmpty(sGUID))
            {
                return GetColumnSet(sGUID, false);
            }

            // Try the display column only by chopping off the front
            string sCol2 = BaseDataSet.ColumnOnlyFromFullColumn(sDbFieldName);

            // Take a wild guess at what the key is and see if we can find it
            sKey = ((int)ViewType).ToString() + "~" + sCol2;
            try
            {
                sGUID = ViewColumnToGuidDictionary.ContainsKey(sKey) ? ViewColumnToGuidDictionary[sKey] : "";
            }
            catch
            {
                // just eat it
            }
            if (!string.IsNullOrEmpty(sGUID))
            {
                return GetColumnSet(sGUID, false);
            }

            // Not in the dictionary - query the database and remember the result
            if (bQueryIfNotInDictionary)
            {
                // The database fallback matches on FieldName alone, whatever the view type. It
                // also refills this dataset with only the matched row.
                sGUID = QueryByFieldName(sDbFieldName);
                if (!string.IsNullOrEmpty(sGUID))
                {
                    // The hit is cached under the full stripped name, so the next lookup is
                    // answered from the dictionary.
                    ViewColumnToGuidDictionary[((int)ViewType).ToString() + "~" + sDbFieldName] = sGUID;
                    return GetColumnSet(sGUID, false);
                }
            }

            return null;
        }

        // Gets the RecordsetProperty object from a recordset for this custom field
        public object GetRecordsetPropertyObjectValue(BaseDataSet Recordset, BaseDisplayOptions DisplayOptions, string sDbColumn)
		{
            if (Recordset == null)
                return null;

			// Get the value as an object - very basic in the view
			object obj1 = Recordset.GetObjectValue(sDbColumn);
			string sDbValue = obj1 as string;
			if (sDbValue == null && obj1 != null)
				sDbValue = obj1.ToString();
			if (sDbValue == null)
				sDbValue = "";

			// Get the value as different types
			double nDecimal = Globals.StringToDouble(sDbValue);
			int nInteger = Globals.StringToLong(sDbValue);
			DateTime dtDate = new DateTime();
			if(Globals.IsValidDate(sDbValue))
				dtDate = Globals.StringToDateTime(sDbValue);

			// Based on type, return the representative object
			FMT_TYPE nFieldType = GetFieldType();
			switch (nFieldType)
			{
				case FMT_TYPE.TEXT_SINGLE:
					return sDbValue;

				case FMT_TYPE.TEXT_MULTI:
					return new MultilineRecordsetTextProperty(Recordset, sDbColumn, 0, 0);

				case FMT_TYPE.DECIMAL:
					// Decimals come back as strings with three places, for example "2.5" becomes
					// "2.500".
					return (nDecimal.ToString("F3"));

				case FMT_TYPE.INTEGER:
					return nInteger;

				case FMT_TYPE.DATE_TIME:
					// Dates in 1970 or earlier, and values that are not dates, come back as
					// DateTime's default value.
					if (dtDate.Year > 1970)
						return dtDate;
					else
						return new DateTime();

				case FMT_TYPE.CURRENCY:
                    // "c" follows the current culture, for example 2.5 gives "$2.50" under en-US.
                    return nDecimal.ToString("c");

				case FMT_TYPE.USER:
					return new TreeListItem(new UserSet(GlobalVars).QueryName(sDbValue), sDbValue);

				case FMT_TYPE.DROP_DOWN:
					return new TreeListItem(sDbValue, sDbValue);
			}

			// The default is simply string type
			return obj1;
		}
		public System.ComponentModel.TypeConverter.StandardValuesCollection GetRecordsetPropertyDropdownChoices(BaseDataSet Recordset, string sDbColumn)
		{
			System.Collections.Generic.List<TreeListItem> choices = new System.Collections.Generic.List<TreeListItem>();
            if (Recordset == null)
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(choices);

            // Get the value as an object - very basic in the view
            FMT_TYPE nFieldType = GetFieldType();
			if (nFieldType == FMT_TYPE.DROP_DOWN)
			{
                // Choices are one per line with any line ending. Entries are trimmed, blank ones
                // are dropped and duplicates are kept.
                string[] stemp = GetDropdownChoices().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
				if (stemp == null || stemp.Length == 0)
					return new System.ComponentModel.TypeConverter.StandardValuesCollection(choices);
				// A leading empty item lets the user clear the value.
				choices.Add(new TreeListItem("", ""));
                foreach (string s1 in stemp)
                {
                    string sChoice = s1.Trim();
                    if (!string.IsNullOrEmpty(sChoice))
                    {
                        choices.Add(new TreeListItem(sChoice, sChoice));
                    }
                }
            }
			else if (nFieldType == FMT_TYPE.USER)
			{
				// Return the list of users
				GetGlobalUserSet(true);
				// User fields list users from the global user set instead of the Choices text.
				return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", true, true);
			}

			return new System.ComponentModel.TypeConverter.StandardValuesCollection(choices);
		}

		// Lookup if this is a drop-down (or user) type
		public bool IsDropDownType()
		{
            FMT_TYPE nType = GetFieldType();
            return ((nType == FMT_TYPE.DROP_DOWN) || (nType == FMT_TYPE.USER));
        }
		public void RenameAndUpdate(string sNewName)
		{
			// Do not do anything if it is the same name
			string sOldName = GetName();
			// Names differing only in case count as the same, so a case-only rename does nothing.
			if(string.Compare(sOldName, sNewName, true) == 0)
				return;
			
			// Give the field a unique name
			if (string.IsNullOrEmpty(sNewName))
				sNewName = sOldName + " - copy";
			// Update also runs EnsureDbColumnExists, so saving a rename can throw when the view
			// type is unset.
			sNewName = new ColumnSet(GlobalVars).QueryUniqueName(sNewName);
			SetValue("Name", sNewName);

			// Save the changes
			Update();
		}
		public string Duplicate(string sNewName)
		{
			// Get the field recordset
			DataTable dt1 = Tables[sDbTable];
			if (dt1 == null)
				return "";
			if (dt1.Rows.Count == 0)
				return "";

			// Give the field a unique name
			sNewName = new ColumnSet(GlobalVars).QueryUniqueName(sNewName);

			// Create a new field recordset
			ColumnSet cs1 = new ColumnSet(GlobalVars);
			// The copy is taken from Rows[0] of the loaded table, not from any selected row. It
			// returns "" when nothing is loaded or when CreateRecord gave no row.
			string sNewGui = cs1.CreateRecord();
			
			DataTable dt2 = cs1.Tables[cs1.sDbTable];
			if (dt2 == null || dt2.Rows.Count == 0)
				return "";
			
			DateTime dt;
			dt = DateTime.Now;
			string sNow = (dt.ToShortDateString() + " " + dt.ToLongTimeString());

			// Clone the field recordset
			BaseDataSet brsTemp = new BaseDataSet(GlobalVars);
			sNewName = brsTemp.QueryUniqueName(sNewName, sNewGui, sDbTable);
			// The whole row is copied first and then GUID, Created, Modified and FieldName are
			// overwritten, so this order must stay. Reversing it would bring back the source GUID
			// and column name.
			dt2.Rows[0].ItemArray = dt1.Rows[0].ItemArray;
			dt2.Rows[0]["GUID"] = sNewGui;
			dt2.Rows[0]["Created"] = sNow;
			dt2.Rows[0]["Modified"] = sNow;

			// Create a unique FieldName
			string sGUID = "CUST-" + Guid.NewGuid().ToString().ToUpper();
			// A fresh FieldName gives the copy its own database column. Keeping the source name
			// would make both fields read and write the same column.
			dt2.Rows[0]["FieldName"] = sGUID;

			// Name is set after the ItemArray copy so the copy does not overwrite it. cs1.Update
			// then creates the new database column.
			cs1.SetValue("Name", sNewName);
			cs1.Update();

			// Return the new guid
			return cs1.GetGUID();
		}

		// Ensure the database column exists
		private void EnsureDbColumnExists()
		{
			// Get the name
			string sColName = GetValue("FieldName");
			if (string.IsNullOrEmpty(sColName))
				return;

			// See if we can get the recordset to which this column is attached
			if (GetViewTypeAsInteger() <= (int)VIEW_TYPE.NONE)
			{
				throw(new System.Exception("You must first choose a View Type"));
			}
			EditColumnRecordset = null;
			GetEditColumnRecordset();
			if (EditColumnRecordset == null)
				throw(new System.Exception("Cannot create a recordset to check database column: " + sColName));

			// See if the database column exists
			string sErrors = "";
			BaseDataSet bds = new BaseDataSet(GlobalVars);
			// The check runs against the table of the recordset the field belongs to, not against
			// Columns.
			if (!bds.CheckDatabaseColumnExists(EditColumnRecordset.sDbTable, sColName, out sErrors))
			{
				// Attempt to add it
				string sError = "";
				bds = new BaseDataSet(GlobalVars);
				// New columns are always created as nvarchar(255), whatever the field type. A
				// failed add that reports no error text is passed over silently.
				if (!bds.AddDatabaseColumn(EditColumnRecordset.sDbTable, sColName, "nvarchar(255)", out sError))
					if(!string.IsNullOrEmpty(sError))
						throw(new System.Exception(sError));
			}
		}

		// Rename an existing database column
		public void RenameDatabaseColumn(string sOldDbColumn, string sNewDbColumn)
		{
			// See if we can get the recordset to which this column is attached
			EditColumnRecordset = null;
			GetEditColumnRecordset();
			if (EditColumnRecordset == null)
				throw (new System.Exception("Cannot create a recordset to check database column: " + sOldDbColumn));

			string sError = "";
			// RenameDatabaseTable is given column names here. A failure that reports no error text
			// is passed over silently.
			if (!RenameDatabaseTable(EditColumnRecordset.sDbTable, sOldDbColumn, sNewDbColumn, out sError))
				if (!string.IsNullOrEmpty(sError))
					throw (new System.Exception(sError));
		}

		public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
		{
			List<MenuCmdItem> arrMenu = new List<MenuCmdItem>();

			if (!HasRecord())
				return arrMenu;

			bool bIsEditable = SelectedRecordset == null ? false : (string.Compare(SelectedRecordset.sDbTable, "Columns", true) == 0);

			MenuCmdItem top = new MenuCmdItem("Custom field: " + GetName(), Images.GRID);
			top.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
			top.Items.Add(new MenuCmdItem("New field", Images.ADD, this, typeof(ColumnSet)));
			// The texts "Rename" and "Duplicate" must match the cases in PerformMenuItem. "Delete"
			// falls through to the base handler.
			top.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename Field", "Enter a new name to proceed.", GetName(), false)));
			top.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete Field",
				string.Format("Are you sure you want to delete the field?\r\n    {0}\r\n\r\nAll FenmeNex users must log off before deleting this field. This operation cannot be undone.\r\n\r\nDo you wish to proceed?",GetName()),
				Prompt.sDoubleVerifyYES)));
			top.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate Field", "Are you sure you want to duplicate this custom field?\r\nEnter a new name to proceed.", GetName() + " - Copy", false)));

			arrMenu.Add(top);

			// We also add the record menu items - copying the ones from the current selected record
			List<MenuCmdItem> arrBasicMenu = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
			if (arrBasicMenu != null && arrBasicMenu.Count > 0)
			{
				// Separate the custom field menu from the basic menus with a line
				arrMenu.Add(new MenuCmdItem("-", ""));

				// The add the basic menu
				arrMenu.AddRange(arrBasicMenu);
			}

			return arrMenu;

		}
		public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
		{
			List<MenuCmdItem> arrMenu = new List<MenuCmdItem>();
			arrMenu.Add(new MenuCmdItem("New field", Images.ADD, this, typeof(ColumnSet)));
			return arrMenu;
		}
		public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
		{
			PostProcessMenuCmdItem = null;
			// The current GUID is the default result. Duplicate replaces it with the copy's GUID,
			// or with "" on failure.
			sNewRecordId = GetGUID();

			// Get the selected guid
			string sGUID = GetGUID();

			// Get the selected name
			string sOtherName = GetName();

			switch (sMenuText)
			{
				case "Duplicate":
					{
						if (MenuCmdItem != null && MenuCmdItem.Prompt != null &&
							MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
							sOtherName = MenuCmdItem.Prompt.sValue;
						sNewRecordId = Duplicate(sOtherName);
					}
					break;
				case "Rename":
					{
						if (MenuCmdItem != null && MenuCmdItem.Prompt != null &&
							MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
							sOtherName = MenuCmdItem.Prompt.sValue;
						RenameAndUpdate(sOtherName);
					}
					break;
				default:
					{
						base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
					}
					break;
			}
		}


		// GRID VIEW OVERRIDES (grid view related only)
		public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
		{
			GridColumns gcs = base.InitializeGridColumns(Options);

			gcs.sSortDbColumn = "Columns.[Name]";
			gcs.bSortAscending = true;

			// Optional - default grouping
			if (Options.bGroupRecords)
			{
				// Grouping uses the qualified name added by AddToGridColumnSelectClause.
				gcs.DisplayDbGroups.Add("Columns.ViewType");
			}
			return gcs;
		}

		public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
		{
			List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();

			// Assign-to fields properties can NOT be sorted - they come out jumbled
			GridColumn gc1 = FindGridColumnByDbName(AllGridColumns, "Assign_Property");
			if (gc1 != null)
			{
				gc1.bCanSortBy = false;
			}

			// The ColumnType_Property can not be sorted either
			GridColumn gc2 = FindGridColumnByDbName(AllGridColumns, "ColumnType_Property");
			if (gc2 != null)
			{
				gc2.bCanSortBy = false;
			}

			return AllGridColumns;
		}

		public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
		{
			List<GridColumn> DefaultColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "Columns.[Name]");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "Columns.Section");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "Description");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "FieldType_Property");
			FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultColumns, "Column_Property");

			return DefaultColumns;
		}
		// Get the associated database column from a property
		public override string GetDbColumnFromProperty(string sProperty)
		{
			switch (sProperty)
			{
				// These map display properties to real columns so sorting and filtering use stored
				// values.
				case "FieldType_Property":
					return "Type";
				case "Column_Property":
					return "FieldName";
				default:
					return base.GetDbColumnFromProperty(sProperty);
			}
		}
		// Override this virtual function to insert summary rows into the DataSet - we use it here
		// to insert rows that list the type categories
		public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
		{
			// Rows are grouped under their view type, and rows that do not match a group fall
			// under "Unknown".
			RebuildRecordHierarchyByColumn("ViewType", "cysafen.CustomColumnViewTypePropertyGrouper", "Unknown");
		}
		public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
		{
			// Add a lead in comma - continuation line
			sSelect = sSelect + ",\r\n";

			// Add the view type
			sSelect = sSelect + "    Columns.ViewType";
		}
		public override void AddSpecialGroupColumns()
		{
			// Get the fields table
			DataTable dt1 = Tables[sDbTable];
			if (dt1 == null)
				return;

			// Add in the special group columns
			base.AddSpecialGroupColumns();

			// Grouping and the hidden-column lists refer to "Columns.ViewType", so the column must
			// exist even when the select did not return it.
			if (dt1.Columns["Columns.ViewType"] == null)
				dt1.Columns.Add("Columns.ViewType");
		}
		public override void GetHiddenGroupColumns(out System.Collections.ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
		{
			// Set the hidden group columns
			HiddenColumns = new System.Collections.ArrayList();
			HiddenColumns.Add("ViewType");
			HiddenColumns.Add("Columns.ViewType");
		}
		public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
		{
			DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
			Attributes.HiddenColumns.Add("ViewType");
			Attributes.HiddenColumns.Add("Columns.ViewType");

			return Attributes;
		}

		// Filtered treelist - this is the treelist that appears in the filter pane of the user's view
		public override List<TreeListItem> BuildFilterTreeList(int nShowActive)
		{
			// Sync if required
			CheckClearChangedGlobalCaches();

			List<TreeListItem> items = new List<TreeListItem>();

			// Build the filters we need	
			List<TreeListItem> gi = null;

			// Date range filtering (none will leave the tree blank)
			TreeListItem Filter1 = new TreeListItem("Date range", "Date range", Images.GetImageStatic(Images.CALENDAR_ENABLED));
			items.Add(Filter1);
			gi = BuildDatesFilterTreeList(Filter1);
			items.AddRange(gi);

			// Created tree
			TreeListItem Filter2 = new TreeListItem("Created", "Created", Images.GetImageStatic(Images.CALENDAR_ENABLED));
			items.Add(Filter2);
			gi = BuildDatesFilterTreeList(Filter2);
			items.AddRange(gi);

			// Add these filter types
			items.AddRange(BuildViewTypeFilterTreeList());

			// Build search fields filter - boolean text
			gi = BuildSearchFieldsFilterTreeList(); // none will leave the tree blank
			items.AddRange(gi);

			// Add extras at the end
			gi = BuildUnfilteredFreeList(nShowActive);
			items.AddRange(gi);

			// Add diagnostics (if admin only ofc)
			AddFilterTreeCreatedDiagnosticsNodes(items);

			return items;
		}
		// View type filter - Only on custom column
		public override List<TreeListItem> BuildViewTypeFilterTreeList()
		{
			List<TreeListItem> items = new List<TreeListItem>();

			// Get the view type top node
			TreeListItem FilterViewType = new TreeListItem("View type", "View type", Images.GetImageStatic(Images.GRID));
			items.Add(FilterViewType);

			items.Add(new TreeListItem(FilterViewType, ViewTypeToString(VIEW_TYPE.TIMELOG),
				ViewTypeToString(VIEW_TYPE.TIMELOG),
				Images.GetImageStatic(Images.RECORD_TIMELOG_ENABLED)));
			items.Add(new TreeListItem(FilterViewType, ViewTypeToString(VIEW_TYPE.PROJASK),
				ViewTypeToString(VIEW_TYPE.PROJASK),
				Images.GetImageStatic(Images.RECORD_PROJECTTASK_ENABLED)));
			items.Add(new TreeListItem(FilterViewType, ViewTypeToString(VIEW_TYPE.EXPENSES),
				ViewTypeToString(VIEW_TYPE.EXPENSES),
				Images.GetImageStatic(Images.RECORD_EXPENSE_ENABLED)));
			items.Add(new TreeListItem(FilterViewType, ViewTypeToString(VIEW_TYPE.PROJECTS),
				ViewTypeToString(VIEW_TYPE.PROJECTS),
				Images.GetImageStatic(Images.RECORD_PROJECT_ENABLED)));
			items.Add(new TreeListItem(FilterViewType, ViewTypeToString(VIEW_TYPE.CLIENTS),
				ViewTypeToString(VIEW_TYPE.CLIENTS),
				Images.GetImageStatic(Images.RECORD_CLIENT_ENABLED)));
			items.Add(new TreeListItem(FilterViewType, ViewTypeToString(VIEW_TYPE.USERS),
				ViewTypeToString(VIEW_TYPE.USERS),
				Images.GetImageStatic(Images.RECORD_USER_ENABLED)));
			items.Add(new TreeListItem(FilterViewType, ViewTypeToString(VIEW_TYPE.INVOICE),
				ViewTypeToString(VIEW_TYPE.INVOICE),
				Images.GetImageStatic(Images.RECORD_INVOICE_ENABLED)));
			items.Add(new TreeListItem(FilterViewType, ViewTypeToString(VIEW_TYPE.INVENTORY),
				ViewTypeToString(VIEW_TYPE.INVENTORY),
				Images.GetImageStatic(Images.RECORD_INVENTORY_ENABLED)));
			items.Add(new TreeListItem(FilterViewType, ViewTypeToString(VIEW_TYPE.TIMEOFF),
				ViewTypeToString(VIEW_TYPE.TIMEOFF),
				Images.GetImageStatic(Images.RECORD_TIMEOFF_ENABLED)));

			return items;
		}

		// Handling to make the filter.
		public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
		{
			// Build where clause from the ListBox control
			string sWhere = "";
            DisplayOptions.sAutoFilter = "";

            // Check the remove filter has been applied
            string sRemoveFilter = DisplayOptions.GetFilterValue("Remove filter");
            // Returning here skips the code below, so sViewType and nViewType keep their previous
            // values.
            if (!string.IsNullOrEmpty(sRemoveFilter) && string.Compare(sRemoveFilter, "Unfiltered", true) == 0)
            {
                // Don't filter
                return "";
            }

            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "Columns.Created", ref sWhere);

			AddViewTypeWhereClause(DisplayOptions.GetFilterValue("View type"), ref sWhere);

			// Add the text search
			AddItemNameWhereClause(DisplayOptions.GetFilterValue("Item name"), "Columns.[Name]", ref sWhere);

			// Remember the selected view type
			sViewType = DisplayOptions.GetFilterValue("View type");
			// An empty or unrecognised filter resets nViewType to NONE.
			StringToViewType(sViewType, out nViewType);

			// Return the where clause
			return sWhere;
		}
		public void AddViewTypeWhereClause(string sFilter, ref string sWhere)
		{
			if (string.IsNullOrEmpty(sFilter))
				return;

			VIEW_TYPE nType;
			// An unrecognised filter adds no clause, which leaves the list unfiltered by view
			// type.
			if (StringToViewType(sFilter, out nType))
			{
				if (!string.IsNullOrEmpty(sWhere))
					sWhere = sWhere + " AND\r\n    ";
				sWhere = sWhere + "ViewType = " + ((int)nType).ToString();
			}
		}


        // Converts a database column to a view field
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
			switch (sDbColumn)
			{
				case "Section_Property":
					{
						return new TreeListItem(GetSectionName(), GetValue("Section"));
					}
				case "ViewType_Property":
					{
						return new TreeListItem(GetViewTypeAsText(), (int)GetViewType());
					}
				case "FieldType_Property":
					{
						return new TreeListItem(GetFieldTypeAsText(), (int)GetFieldType());
					}
				case "Choices_Property":
					{
                        return new MultilineRecordsetTextProperty(this, "Choices", 0, 0);
                    }
				case "Column_Property":
					{
						return GetDatabaseColumnName();
					}
				case "ColumnType_Property":
					{
						// Each of the two calls rebuilds the edit recordset, and either can throw
						// when there is no view type.
						return new TreeListItem(GetDatabaseColumnType(), GetDatabaseColumnType());
					}
			}
			return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
			switch (sDbColumn)
			{
				case "Section_Property":
					{
						SetSection(obj);
						return;
					}
				case "ViewType_Property":
					{
						SetViewType(obj);
						return;
					}
				case "FieldType_Property":
					{
						SetFieldType(obj);
						return;
					}
				case "Choices_Property":
					{
						SetChoices(obj);
						return;
					}
				case "Column_Property":
					{
						// Setting the column name renames the database column immediately, before
						// any Update.
						SetDatabaseColumnName(obj);
						return;
					}
				case "ColumnType_Property":
					{
						SetDatabaseColumnType(obj);
						return;
					}
			}
			base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
		}
		// Converts a database column to a combobox listing
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
		{
			switch (sDbColumn)
			{
				case "Section_Property":
					{
						return GetSectionComboBoxListChoices();
					}
				case "ViewType_Property":
					{
						return GetViewTypeComboBoxListChoices();
					}
				case "FieldType_Property":
					{
						return GetFieldTypeComboBoxListChoices();
					}
				case "ColumnType_Property":
					{
						return GetColumnTypeComboBoxListChoices();
					}
			}
			return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
		}
		// Gets the descriptors
		public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
		{
			List<RecordsetPropertyDescriptor> arrDescriptors = base.GetPropertyDescriptors();

			// Get the actual type of recordset we are editing
			GetEditColumnRecordset();

			// Determine whether to show the choices
			bool bShowChoices = (GetFieldType() == FMT_TYPE.DROP_DOWN);

			// Add the different properties
			arrDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name", 
				new Attribute[] { 
					new CategorySorterAttribute("Name and Description", 1, 3), 
					new System.ComponentModel.DescriptionAttribute("Custom field name"),
					new System.ComponentModel.BrowsableAttribute(true),
					new PropertyOrderAttribute(1)
				}));
			arrDescriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description", 
				new Attribute[] {
					new CategorySorterAttribute("Name and Description", 1, 3), 
					new System.ComponentModel.DescriptionAttribute("How this field will be used"),
					new System.ComponentModel.BrowsableAttribute(true),
					new PropertyOrderAttribute(2)
				}));
			arrDescriptors.Add(new RecordsetPropertyDescriptor(this, "View", "ViewType_Property",
				new Attribute[] {
					new CategorySorterAttribute("Name and Description", 1, 3),
					new System.ComponentModel.DescriptionAttribute("The view this field is displayed in"),
					new System.ComponentModel.BrowsableAttribute(true),
					new PropertyOrderAttribute(3)
				}));
			arrDescriptors.Add(new RecordsetPropertyDescriptor(this, "Assign to users", "Assign_Property",
				new Attribute[] { 
					new CategorySorterAttribute("Name and Description", 1, 3), 
					new System.ComponentModel.DescriptionAttribute("Which users can see and use this item"),
					new System.ComponentModel.BrowsableAttribute(true),
					new PropertyOrderAttribute(4)
				}));
			arrDescriptors.Add(new RecordsetPropertyDescriptor(this, "Section", "Section_Property",
				new Attribute[] {
					new CategorySorterAttribute("Display", 2, 3),
					new System.ComponentModel.DescriptionAttribute("The property section to place the custom field into"),
					new System.ComponentModel.BrowsableAttribute(true),
					new PropertyOrderAttribute(1)
				}));
			arrDescriptors.Add(new RecordsetPropertyDescriptor(this, "Field type", "FieldType_Property",
				new Attribute[] {
					new CategorySorterAttribute("Display", 2, 3),
					new System.ComponentModel.DescriptionAttribute("The kind of field displayed in the user interface"),
					new System.ComponentModel.BrowsableAttribute(true),
					new PropertyOrderAttribute(2)
				}));
			// The Choices editor only appears for DROP_DOWN. Order 10 places it after the other
			// Display properties.
			if (bShowChoices)
			{
				arrDescriptors.Add(new RecordsetPropertyDescriptor(this, "Choices", "Choices_Property",
					new Attribute[] {
					new CategorySorterAttribute("Display", 2, 3),
					new System.ComponentModel.DescriptionAttribute("Dropdown choices users must select from"),
					new System.ComponentModel.BrowsableAttribute(true),
					new PropertyOrderAttribute(10)
					}));
			}

			// Database properties
			arrDescriptors.Add(new RecordsetPropertyDescriptor(this, "Database column", "Column_Property",
				new Attribute[] {
					new CategorySorterAttribute("Database", 3, 3),
					new System.ComponentModel.DescriptionAttribute("Name of database column for this custom field"),
					new System.ComponentModel.BrowsableAttribute(true),
					new PropertyOrderAttribute(1)
				}));
			arrDescriptors.Add(new RecordsetPropertyDescriptor(this, "Column type", "ColumnType_Property",
				new Attribute[] {
					new CategorySorterAttribute("Database", 3, 3),
					new System.ComponentModel.DescriptionAttribute("Type of data used by the database"),
					new System.ComponentModel.BrowsableAttribute(true),
					new PropertyOrderAttribute(2)
				}));

			return arrDescriptors;

        }
	}
}
