/*
 * Maps the AssemblyLines table to a record set. The constructor builds parameterized OLE DB
 * select, update, insert and delete commands and hands them to the shared data adapter. The
 * overrides tell the base record framework how to show, group and edit an assembly line. Property
 * edits come in through GetPropertyObjectValue and SetPropertyObjectValue. These route three
 * synthetic keys to the manager, department and project-assignment helpers, and every other key
 * falls through to the base class. Manager and department are kept as ID strings in the current
 * row and resolved through UserSet, while project assignments are written through OrgObjectSet
 * keyed by this record's GUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;


namespace cysafen
{
    #region AssemblyLines
    public class AssemblyLineSet : BaseDataSet
    {
        /// <summary>
        /// Sets the table metadata first and then builds the four adapter commands. OLE DB binds
        /// '?' placeholders by position, not by name, so each command's parameters must be added in
        /// exactly the order their placeholders appear in its SQL. The last constructor argument of
        /// each parameter is the source column, which binds it to the DataRow column of that name
        /// when the adapter writes changes.
        /// </summary>
        public AssemblyLineSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "AssemblyLines";
            sDbNameColumn = "Name";
            sImageName = Images.RECORD_ASSYLINE_ENABLED;

            sDisplayName = "Assembly line";
            sDisplayNamePlural = "Assembly lines";
            sDisplayDesc = "Area or machine used to perform jobs";

            bEnsureUniqueName = true;
            sAllItems = "All assembly lines";

            sImageName = Images.RECORD_ASSYLINE_ENABLED;

            // Ordering by Name fixes the order in which rows are loaded into the set.
            SelectCommand = new OleDbCommand("SELECT * FROM AssemblyLines ORDER BY Name", Connection);
            SelectCommand.CommandTimeout = 30;

            // There are 19 SET placeholders followed by the WHERE placeholder, so GUID must be the
            // 20th and last parameter added. Created is not in the SET list, so an update leaves
            // it as it was.
            UpdateCommand = new OleDbCommand("UPDATE AssemblyLines SET Modified = ?, Name = ?, Description = ?, Active = ?, Code = ?, MaxHours = ?, MaxEmpl = ?, MaxSpeed = ?, MaxCapacity = ?, ParentID = ?, ManagerID = ?, DepartmentID = ?, Status = ?, Color = ?, Text1 = ?, Text2 = ?, Text3 = ?, Extra = ?, Folder = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Code", OleDbType.VarWChar, 255, "Code"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MaxHours", OleDbType.Double, 8, "MaxHours"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MaxEmpl", OleDbType.Double, 8, "MaxEmpl"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MaxSpeed", OleDbType.Double, 8, "MaxSpeed"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MaxCapacity", OleDbType.Double, 8, "MaxCapacity"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ParentID", OleDbType.VarWChar, 255, "ParentID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ManagerID", OleDbType.VarWChar, 255, "ManagerID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("DepartmentID", OleDbType.VarWChar, 255, "DepartmentID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Color", OleDbType.Integer, 4, "Color"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Text1", OleDbType.VarWChar, 255, "Text1"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Text2", OleDbType.VarWChar, 255, "Text2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Text3", OleDbType.VarWChar, 255, "Text3"));
            // Extra is sized 1073741823 rather than 255, so this parameter accepts far longer text
            // than the other text columns; the insert uses the same size.
            UpdateCommand.Parameters.Add(new OleDbParameter("Extra", OleDbType.VarWChar, 1073741823, "Extra"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // The insert names 21 columns, including GUID and Created, and the parameters below
            // must match that list one-to-one. Adding a column therefore means changing this SQL,
            // its parameter list and the UpdateCommand together.
            InsertCommand = new OleDbCommand("INSERT INTO AssemblyLines ([GUID], [Created], [Modified], [Name], [Description], [Active], [Code], [MaxHours], [MaxEmpl], [MaxSpeed], [MaxCapacity], [ParentID], [ManagerID], [DepartmentID], [Status], [Color], [Text1], [Text2], [Text3], [Extra], [Folder]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("Code", OleDbType.VarWChar, 255, "Code"));
            InsertCommand.Parameters.Add(new OleDbParameter("MaxHours", OleDbType.Double, 8, "MaxHours"));
            InsertCommand.Parameters.Add(new OleDbParameter("MaxEmpl", OleDbType.Double, 8, "MaxEmpl"));
            InsertCommand.Parameters.Add(new OleDbParameter("MaxSpeed", OleDbType.Double, 8, "MaxSpeed"));
            InsertCommand.Parameters.Add(new OleDbParameter("MaxCapacity", OleDbType.Double, 8, "MaxCapacity"));
            InsertCommand.Parameters.Add(new OleDbParameter("ParentID", OleDbType.VarWChar, 255, "ParentID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ManagerID", OleDbType.VarWChar, 255, "ManagerID"));
            InsertCommand.Parameters.Add(new OleDbParameter("DepartmentID", OleDbType.VarWChar, 255, "DepartmentID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
            InsertCommand.Parameters.Add(new OleDbParameter("Color", OleDbType.Integer, 4, "Color"));
            InsertCommand.Parameters.Add(new OleDbParameter("Text1", OleDbType.VarWChar, 255, "Text1"));
            InsertCommand.Parameters.Add(new OleDbParameter("Text2", OleDbType.VarWChar, 255, "Text2"));
            InsertCommand.Parameters.Add(new OleDbParameter("Text3", OleDbType.VarWChar, 255, "Text3"));
            InsertCommand.Parameters.Add(new OleDbParameter("Extra", OleDbType.VarWChar, 1073741823, "Extra"));
            InsertCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));

            // Deletes by GUID alone, the same key the update's WHERE clause uses.
            DeleteCommand = new OleDbCommand("DELETE FROM AssemblyLines WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // The adapter only uses these commands once they are assigned here; building them
            // above does not attach them by itself.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Returns a new set of this exact type that shares the same GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new AssemblyLineSet(GlobalVars);
        }

        #region Manager
        /// <summary>
        /// Resolves the stored ManagerID through GetUserSet and returns that set's User column.
        /// Returns an empty string when GetUserSet gives back null.
        /// </summary>
        public string GetManagerName()
        {
            var sManagerId = GetValue("ManagerID");
            var Set = GetUserSet(sManagerId, false);
            if (Set == null)
                return "";
            return Set.GetValue("User");
        }
        /// <summary>
        /// A TreeListItem supplies the ID from its Value, and a string is taken as the ID text. Any
        /// other type keeps the current ManagerID, and null returns at once without changing
        /// anything. An empty result or the sNoItems marker clears the field. Otherwise the text
        /// must pass VerifyUserId, either as given or after QueryByNameOrId maps it. If neither
        /// passes, the method returns and the stored value stays unchanged.
        /// </summary>
        public void SetManagerId(object obj)
        {
            if (obj == null) return;

            var sId = GetValue("ManagerID");

            if (obj is TreeListItem)
            {
                sId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sId = (string)obj;
            }

            // Treats the sNoItems marker like an empty choice, so it clears the field instead of
            // being looked up.
            if (sId == sNoItems)
            {
                sId = "";
            }

            if (string.IsNullOrEmpty(sId))
            {
                SetValue("ManagerId", sId);
                return;
            }

            // Example: a string that VerifyUserId rejects goes to QueryByNameOrId, and the
            // returned ID is stored only if a second VerifyUserId accepts it.
            var Set = new UserSet(GlobalVars);
            if (!Set.VerifyUserId(sId))
            {
                var SetName = new UserSet(GlobalVars);
                sId = SetName.QueryByNameOrId(sId);
                if (!SetName.VerifyUserId(sId))
                {
                    return;
                }
            }

            SetValue("ManagerId", sId);
        }
        /// <summary>
        /// Captures ManagerID before and after SetManagerId and compares the two ignoring case.
        /// Only a real change triggers the GetUserSet call, whose result is not used. For example,
        /// 'ABC' replacing 'abc' counts as no change.
        /// </summary>
        public void SetManagerIdUpdate(object obj)
        {
            var sOldId = GetValue("ManagerID");
            SetManagerId(obj);
            var sNewId = GetValue("ManagerID");

            if (string.Compare(sOldId, sNewId, true) != 0)
            {
                // Force cache update
                GetUserSet(sNewId, false);
            }
        }
        #endregion

        #region Department
        /// <summary>
        /// Looks up DepartmentID in a new UserSet. A nonzero result from QueryById means its User
        /// column is returned as the name; any other result gives an empty string.
        /// </summary>
        public string GetDepartmentName()
        {
            var sDepartmentName = "";
            var sDepartmentId = GetValue("DepartmentID");
            var Set = new UserSet(GlobalVars);
            if (Set.QueryById(sDepartmentId) != 0)
            {
                sDepartmentName = Set.GetValue("User");
            }
            return sDepartmentName;
        }
        /// <summary>
        /// Follows the same steps as SetManagerId, applied to DepartmentID. Null is ignored, empty
        /// input or sNoItems clears the field, and text that fails both UserSet checks leaves the
        /// stored ID unchanged.
        /// </summary>
        public void SetDepartmentId(object obj)
        {
            if (obj == null) return;

            var sId = GetValue("DepartmentID");

            if (obj is TreeListItem)
            {
                sId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sId = (string)obj;
            }

            if (sId == sNoItems)
            {
                sId = "";
            }

            if (string.IsNullOrEmpty(sId))
            {
                SetValue("DepartmentId", sId);
                return;
            }

            var Set = new UserSet(GlobalVars);
            if (!Set.VerifyUserId(sId))
            {
                var SetName = new UserSet(GlobalVars);
                sId = SetName.QueryByNameOrId(sId);
                if (!SetName.VerifyUserId(sId))
                {
                    return;
                }
            }

            SetValue("DepartmentId", sId);
        }
        /// <summary>
        /// Same old-versus-new, case-insensitive check as SetManagerIdUpdate, here for
        /// DepartmentID.
        /// </summary>
        public void SetDepartmentIdUpdate(object obj)
        {
            var sOldId = GetValue("DepartmentID");
            SetDepartmentId(obj);
            var sNewId = GetValue("DepartmentID");

            if (string.Compare(sOldId, sNewId, true) != 0)
            {
                // Force cache update
                GetUserSet(sNewId, false);
            }
        }
        #endregion

        #region AssignProjects
        /// <summary>
        /// Accepts either a plain string or an ObjectUserAssignProperty, trims the text, and passes
        /// it to SetAssignmentByProjectNames. Null and any other type do nothing. A null value from
        /// ObjectUserAssignProperty is passed on as null, untrimmed.
        /// </summary>
        public void SetProjectAssignmentByNames(object obj)
        {
            if (obj is string)
            {
                var sProjectNames = (string)obj;
                sProjectNames = sProjectNames.Trim();

                SetAssignmentByProjectNames(sProjectNames);
            }
            else if (obj is ObjectUserAssignProperty)
            {
                var pProp = (ObjectUserAssignProperty)obj;
                var sProjectNames = pProp.GetValue();
                if (sProjectNames != null)
                    sProjectNames = sProjectNames.Trim();

                SetAssignmentByProjectNames(sProjectNames);
            }
        }
        /// <summary>
        /// Converts the names text to project IDs with ProjectSet.GetProjectIds. It then passes
        /// that list to OrgObjectSet.SetObjectAssignments keyed by GetGUID, so assignments are
        /// stored outside this table's columns. Nothing here calls SetValue, and the Update
        /// wrappers' GetUserSet call is not used for this property.
        /// </summary>
        public virtual void SetAssignmentByProjectNames(string sProjectNames)
        {
            var ProjectSet = new ProjectSet(GlobalVars);

            var ObjectSet1 = new OrgObjectSet(GlobalVars);
            List<string> Assignments1 = new List<string>();
            ObjectSet1.QueryObjectAssignments(GetGUID(), out Assignments1);
            var bOldAssignStr = string.Join(",", Assignments1);
            var sOldProjectNames = ProjectSet.GetProjectNames(bOldAssignStr);

            var Assignments = ProjectSet.GetProjectIds(sProjectNames);

            // Add selected to project assignment
            var ObjectSet2 = new OrgObjectSet(GlobalVars);
            ObjectSet2.SetObjectAssignments(GetGUID(), new ArrayList(Assignments));

            var ObjectSet3 = new OrgObjectSet(GlobalVars);
            List<string> Assignments3 = new List<string>();
            ObjectSet3.QueryObjectAssignments(GetGUID(), out Assignments3);
            var bAssignStr = string.Join(",", Assignments3);
            var sDebugNames = ProjectSet.GetProjectNames(bAssignStr);
        }
        #endregion

        #region Menu Commands
        /// <summary>
        /// Returns an empty list when there is no current record. Otherwise it builds one 'Assembly
        /// line: &lt;name&gt;' entry with Properties and Delete children. If the base class returns
        /// any items, they follow after a '-' separator. The Delete confirmation text embeds
        /// GetName() when the menu is built, so a later rename does not update an open menu.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            var CmdItems = new List<MenuCmdItem>();

            if (!HasRecord())
                return CmdItems;

            var bIsMe = (SelectedRecordset != null && SelectedRecordset.sDbTable.ToLower() == sDbTable.ToLower());

            var MasterCmdItem = new MenuCmdItem("Assembly line: " + GetName(), Images.RECORD_ASSYLINE_ENABLED);

            MasterCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));

            MasterCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
                Prompt.SimpleYesNoConfirmation("Delete Assembly Line", "Are you sure you want to delete the assembly line?\r\n    " + GetName() + "\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?")));

            CmdItems.Add(MasterCmdItem);

            // Add parent menu items
            var ParentMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (ParentMenuCmdItems != null && ParentMenuCmdItems.Count > 0)
            {
                CmdItems.Add(new MenuCmdItem("-", ""));
                CmdItems.AddRange(ParentMenuCmdItems);
            }

            return CmdItems;
        }
        /// <summary>
        /// Offers a single command, New assembly line, which carries typeof(AssemblyLineSet) along
        /// with this set.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            var CmdItems = new List<MenuCmdItem>();
            CmdItems.Add(new MenuCmdItem("New assembly line", Images.ADD, this, typeof(AssemblyLineSet)));
            return CmdItems;
        }
        /// <summary>
        /// Adds no handling of its own. Every command is passed to the base class, and because the
        /// parameters are out, the base call must assign both sNewRecordId and
        /// PostProcessMenuCmdItem.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext,
            out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();
            var sCurrId = GetGUID();
            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }
        #endregion

        /// <summary>
        /// Starts from the base columns and sorts by the table-qualified Name column, descending
        /// because bSortAscending is false.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            var Columns = base.InitializeGridColumns(Options);
            Columns.sSortDbColumn = "AssemblyLines.[Name]";
            Columns.bSortAscending = false;
            return Columns;
        }

        #region Record Grids
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            return CreateGridColumnsFromPropertyDescriptors();
        }
        /// <summary>
        /// The default grid shows the base defaults plus Name, matched by header text, and
        /// Description, matched by database column.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            var Columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByHeader(AllGridColumns, Columns, "Name");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Description");
            return Columns;
        }
        /// <summary>
        /// Does no totalling of its own here; the only step is RebuildRecordHierarchyByFolder.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            RebuildRecordHierarchyByFolder();
        }
        /// <summary>
        /// Appends AssemblyLines.Folder to the select list, including the leading comma. The
        /// incoming sSelect must therefore already hold at least one column, or the resulting SQL
        /// starts with a stray comma.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect = sSelect + ",\r\n    AssemblyLines.Folder";
        }

        /// <summary>
        /// Because the parameter is out, this always builds a new list, and it hides only
        /// AssemblyLines.Folder whatever the grouping and totals flags are.
        /// </summary>
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();
            HiddenColumns.Add("AssemblyLines.Folder");
        }
        /// <summary>
        /// Adds two Folder-named entries to the hidden columns the base class already returns.
        /// </summary>
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            var Attribs = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            Attribs.HiddenColumns.Add("Categories.Folder");
            Attribs.HiddenColumns.Add("Folder");
            return Attribs;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The three synthetic keys return objects rather than raw column values. Manager and
        /// Department return a TreeListItem pairing the resolved name with the stored ID, and that
        /// Value is what SetManagerId and SetDepartmentId read back. AssignProjects returns an
        /// ObjectProjectAssignProperty wrapping this set.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "Manager_Property":
                    return new TreeListItem(GetManagerName(), GetValue("ManagerID"));

                case "Department_Property":
                    return new TreeListItem(GetDepartmentName(), GetValue("DepartmentID"));

                case "AssignProjects_Property":
                    return new ObjectProjectAssignProperty(this);

                default:
                    return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }
        /// <summary>
        /// Manager and department edits go through the Update wrappers so that a changed ID
        /// triggers GetUserSet. Project edits go to SetProjectAssignmentByNames, which writes
        /// through OrgObjectSet rather than into this row. Color_Property, Folder_Property and
        /// plain columns fall through to the base class.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Manager_Property":
                    SetManagerIdUpdate(obj);
                    break;

                case "Department_Property":
                    SetDepartmentIdUpdate(obj);
                    break;

                case "AssignProjects_Property":
                    SetProjectAssignmentByNames(obj);
                    break;

                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }
        /// <summary>
        /// Each named branch first replaces the shared user or project set on GlobalVars with the
        /// getter's result, then asks that set for its choices. Managers come from the general user
        /// list with a none option, departments from GetWorkgroupComboBoxListChoices, and projects
        /// from the ProjectID list with both all and none options. The caller's bAddAllOption and
        /// bAddNoneOption are passed on only in the default branch.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices
            (string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case "Manager_Property":
                    GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                    return GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, true);

                case "Department_Property":
                    GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                    return GlobalVars.GlobalUserSet.GetWorkgroupComboBoxListChoices();

                case "AssignProjects_Property":
                    GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                    return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("ProjectID", true, true);

                default:
                    return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
            }
        }

        /// <summary>
        /// Appends this table's descriptors to the base list, each pairing a display label with a
        /// column key. Keys ending in _Property are not columns in the SQL above: this class
        /// handles three of them and leaves Color_Property and Folder_Property to the base.
        /// CategorySorterAttribute ranks the groups (Name and Description 1, Capacity 2, Management
        /// 3, Extras 8), and PropertyOrderAttribute orders the items within each group.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            var Descriptors = base.GetPropertyDescriptors();

            #region Name and Description
            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 10),
                new DescriptionAttribute("Job name"), new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 10),
                new DescriptionAttribute("Notes about this project"), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Code", "Code", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 10),
                new DescriptionAttribute("Barcode scanning code"), new BrowsableAttribute(true), new PropertyOrderAttribute(3) }));

            // Active is written as an Integer parameter but shown as a yes/no value through
            // YesNoConverter and the bool value-type attribute.
            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Active", "Active", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 10),
                new DescriptionAttribute("Is the assembly line used"), new BrowsableAttribute(true), new PropertyOrderAttribute(4),
                new ColumnValueTypeAttribute(typeof(bool)), new TypeConverterAttribute(typeof(YesNoConverter)) }));

            // Edited through the AssignProjects_Property routing above, so the value lives in the
            // OrgObjectSet assignments rather than in an AssemblyLines column.
            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Assign to projects", "AssignProjects_Property", new Attribute[] {
                new CategorySorterAttribute("Name and Description", 1, 10),
                new DescriptionAttribute("Which projects will run on this assembly line"), new BrowsableAttribute(true), new PropertyOrderAttribute(5) }));
            #endregion

            #region Capacity
            // Capacity values are doubles shown with the F2 format and totalled with GT_SUM. For
            // example, two lines with 8.5 and 12 max hours show a total of 20.50.
            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Max hours per period", "MaxHours", new Attribute[] {
                new CategorySorterAttribute("Capacity", 2, 10),
                new DescriptionAttribute("Total number of hours this assembly line can run"), new BrowsableAttribute(true), new PropertyOrderAttribute(1),
                new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Max employees", "MaxEmpl", new Attribute[] {
                new CategorySorterAttribute("Capacity", 2, 10),
                new DescriptionAttribute("Total number of employees this assembly line can accomodate"), new BrowsableAttribute(true), new PropertyOrderAttribute(2),
                new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Max speed", "MaxSpeed", new Attribute[] {
                new CategorySorterAttribute("Capacity", 2, 10),
                new DescriptionAttribute("Speed this assembly line can run"), new BrowsableAttribute(true), new PropertyOrderAttribute(3),
                new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Max capacity", "MaxCapacity", new Attribute[] {
                new CategorySorterAttribute("Capacity", 2, 10),
                new DescriptionAttribute("Total amount this assembly line can produce"), new BrowsableAttribute(true), new PropertyOrderAttribute(4),
                new FormattedDoubleFormatString("F2"), new TypeConverterAttribute(typeof(FormattedDoubleConverter)), new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM) }));


            #endregion

            #region Management
            // Manager and Department both use the synthetic keys, so they display as name and ID
            // pairs and are validated against UserSet when set.
            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Manager", "Manager_Property", new Attribute[] {
                new CategorySorterAttribute("Management", 3, 10),
                new DescriptionAttribute("Person responsible for this assembly line"), new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Department", "Department_Property", new Attribute[] {
                new CategorySorterAttribute("Management", 3, 10),
                new DescriptionAttribute("Person responsible for this assembly line"), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));
            #endregion

            #region Extras
            // Color_Property is not matched in the get, set or choice-list switches here, so all
            // of its handling falls to the base class.
            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Color", "Color_Property", new Attribute[] {
                new CategorySorterAttribute("Extras", 8, 10),
                new DescriptionAttribute("Row color to differentiate project types"), new BrowsableAttribute(true), new PropertyOrderAttribute(1) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Status", "Status", new Attribute[] {
                new CategorySorterAttribute("Extras", 8, 10),
                new DescriptionAttribute("Additional information"), new BrowsableAttribute(true), new PropertyOrderAttribute(2) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Text 1", "Text1", new Attribute[] {
                new CategorySorterAttribute("Extras", 8, 10),
                new DescriptionAttribute("Additional information"), new BrowsableAttribute(true), new PropertyOrderAttribute(3) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Text 2", "Text2", new Attribute[] {
                new CategorySorterAttribute("Extras", 8, 10),
                new DescriptionAttribute("Additional information"), new BrowsableAttribute(true), new PropertyOrderAttribute(4) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Text 3", "Text3", new Attribute[] {
                new CategorySorterAttribute("Extras", 8, 10),
                new DescriptionAttribute("Additional information"), new BrowsableAttribute(true), new PropertyOrderAttribute(5) }));

            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Extra info", "Extra", new Attribute[] {
                new CategorySorterAttribute("Extras", 8, 10),
                new DescriptionAttribute("Additional information"), new BrowsableAttribute(true), new PropertyOrderAttribute(6) }));

            // Folder_Property also falls through to the base class. The raw Folder column is the
            // one selected and hidden for the grid's folder hierarchy.
            Descriptors.Add(new RecordsetPropertyDescriptor(this, "Folder", "Folder_Property", new Attribute[] {
                new CategorySorterAttribute("Extras", 8, 10),
                new DescriptionAttribute("Organize by folder"), new BrowsableAttribute(true), new PropertyOrderAttribute(7) }));
            #endregion

            return Descriptors;
        }
        #endregion
    }
    #endregion
}
