/*
 * Maps the BarcodeMacros table onto the shared BaseDataSet record machinery; each row pairs a Scan
 * text with a Macro that holds several scans. The constructor wires the OleDb select, insert,
 * update and delete commands into the adapter, and later Update calls push row changes through
 * them by GUID. Menu entries built by GetSingleRecordMenuCmdItems come back by their text to
 * PerformMenuItem. That method handles "Duplicate" and "Rename" itself and hands every other text
 * to the base class. The Macro column reaches property grids under the key "Macro_Property",
 * wrapped on read and unwrapped on write.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.ComponentModel;

namespace cysafen
{
    public class BarcodeMacroSet : BaseDataSet
    {
        public BarcodeMacroSet(GlobalVars gv) : base(gv)
        {
            // Scan doubles as the record's name column, so GetName, renaming and the uniqueness
            // checks all work on the Scan text.
            sDbTable = "BarcodeMacros";
            sDbNameColumn = "Scan";
            sImageName = Images.RECORD_BARCODEMACRO_ENABLED;

            sDisplayName = "Barcode macro";
            sDisplayNamePlural = "Barcode macros";
            sDisplayDesc = "Multiple barcode scans built into one";

            // Project doesn't need BarcodeMacro, but BarcodeMacro needs Project
            InterestedTypes = new List<Type>() { typeof(ProjectSet) };

            // Rows are sorted by Scan, with Name as the tie-breaker.
            SelectCommand = new OleDbCommand("SELECT * FROM BarcodeMacros ORDER BY [Scan] ASC, [Name]", Connection);
            SelectCommand.CommandTimeout = 30;

            // OleDb binds '?' placeholders by position, not by name, so each Parameters.Add must
            // follow the placeholder order in the SQL. The trailing GUID parameter feeds the WHERE
            // clause. Created is left out, so an update never changes it.
            UpdateCommand = new OleDbCommand("UPDATE BarcodeMacros SET Modified = ?, Scan = ?, Macro = ? WHERE (GUID = ?)", Connection);
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Scan", OleDbType.VarWChar, 255, "Scan"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Macro", OleDbType.VarWChar, 1073741823, "Macro"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Five placeholders in the column order GUID, Created, Modified, Scan, Macro, each
            // matched by the parameter added at the same position below.
            InsertCommand = new OleDbCommand("INSERT INTO BarcodeMacros ([GUID], [Created], [Modified], [Scan], [Macro]) VALUES (?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Scan", OleDbType.VarWChar, 255, "Scan"));
            InsertCommand.Parameters.Add(new OleDbParameter("Macro", OleDbType.VarWChar, 1073741823, "Macro"));

            DeleteCommand = new OleDbCommand("DELETE FROM BarcodeMacros WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // The adapter uses only the commands assigned here; Fill and Update on this table go
            // through them.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Lets the base class create new sets of this same type, bound to the same GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new BarcodeMacroSet(GlobalVars);
        }

        /// <summary>
        /// Empty override: new macro rows get no column defaults from this class.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
        }

        /// <summary>
        /// Accepts either raw text or the MultilineRecordsetTextProperty wrapper handed back by the
        /// property grid. Any other type, including null, is ignored and Macro keeps its value.
        /// </summary>
        public void SetMacro(object obj)
        {
            if (obj is string)
            {
                SetValue("Macro", (string)obj);
                return;
            }
            if (obj is MultilineRecordsetTextProperty)
            {
                SetValue("Macro", ((MultilineRecordsetTextProperty)obj).GetValue());
                return;
            }
        }

        /// <summary>
        /// Renames the current record and saves at once. The comparison ignores case, so changing
        /// "ABC" to "abc" returns without saving. An empty or null name becomes the old name plus "
        /// - copy", e.g. "Scan1" gives "Scan1 - copy". That result still passes through
        /// QueryUniqueName before it is stored in Scan.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sName = GetName();
            if (String.Compare(sName, sNewName, true) == 0)
                return;
            if (String.IsNullOrEmpty(sNewName))
                sNewName = sName + " - copy";
            // The uniqueness lookup runs on a new, separate set rather than on this one.
            sNewName = new BarcodeMacroSet(GlobalVars).QueryUniqueName(sNewName);
            SetValue("Scan", sNewName);
            Update();
        }

        /// <summary>
        /// Copies the first row of this set's table into a newly created record and returns the new
        /// GUID. Returns "" when this set has no table or rows, or when the new record's table is
        /// missing or empty.
        /// </summary>
        public string Duplicate(string sNewName)
        {
            DataTable Table = Tables[sDbTable];
            if (Table == null)
                return "";
            if (Table.Rows.Count == 0)
                return "";

            sNewName = new BarcodeMacroSet(GlobalVars).QueryUniqueName(sNewName);
            BarcodeMacroSet NewRS = new BarcodeMacroSet(GlobalVars);
            string sGUID = NewRS.CreateRecord();
            DataTable NewTable = NewRS.Tables[NewRS.sDbTable];
            if (NewTable == null || (NewTable.Rows.Count == 0))
                return "";

            DateTime dateTime;
            dateTime = DateTime.Now;
            // The date and time text follows the current culture's short-date and long-time
            // formats.
            string sDateTime = dateTime.ToShortDateString() + " " + dateTime.ToLongTimeString();

            // The whole row is copied first, and then GUID, Created, Modified and Scan are
            // overwritten. The copy therefore keeps the Macro text but not the source's identity
            // or timestamps.
            NewTable.Rows[0].ItemArray = Table.Rows[0].ItemArray;
            NewTable.Rows[0]["GUID"] = sGUID;
            NewTable.Rows[0]["Created"] = sDateTime;
            NewTable.Rows[0]["Modified"] = sDateTime;

            NewRS.SetValue("Scan", sNewName);

            NewRS.Update();

            return NewRS.GetGUID();
        }

        /// <summary>
        /// Returns an empty list when no record is loaded. Otherwise it returns one top entry with
        /// a submenu, followed by a "-" separator and the base class entries only when the base
        /// returns any. The entry texts must match the case labels in PerformMenuItem, which
        /// dispatches on text alone.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();
            if (!HasRecord())
                return MenuCmdItems;
            MenuCmdItem TopMenuCmdItem = new MenuCmdItem("Barcode macro: " + GetName(),
                imagename: Images.RECORD_BARCODEMACRO_ENABLED);
            TopMenuCmdItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            TopMenuCmdItem.Items.Add(new MenuCmdItem("New macro", Images.ADD, this, typeof(BarcodeMacroSet)));
            TopMenuCmdItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation(
                "Delete Macro",
                String.Format("Are you sure you want to delete the macro?\r\n    {0}\r\n" +
                    "\r\nThis cannot be undone.\r\n" +
                    "\r\nDo you wish to proceed?",
                    GetName()))));
            // The prompt's default answer is the current name plus " - Copy". PerformMenuItem uses
            // the entered value only when it is non-empty.
            TopMenuCmdItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue(
                "Duplicate Macro",
                "Are you sure you want to duplicate this macro?\r\n" +
                "Enter a new name to proceed.",
                GetName() + " - Copy")));
            MenuCmdItems.Add(TopMenuCmdItem);

            List<MenuCmdItem> MoreMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (MoreMenuCmdItems != null && MoreMenuCmdItems.Count > 0)
            {
                MenuCmdItems.Add(new MenuCmdItem("-"));
                MenuCmdItems.AddRange(MoreMenuCmdItems);
            }

            return MenuCmdItems;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem>
            {
                new MenuCmdItem("New macro", Images.ADD, this, typeof(BarcodeMacroSet)),
            };
        }

        /// <summary>
        /// sNewRecordId starts as the current GUID so the out parameter is set on every path. After
        /// "Duplicate" it holds the copy's GUID, or "" if copying failed. Any text other than
        /// "Duplicate" or "Rename" goes to the base class, which assigns both out parameters again.
        /// </summary>
        public override void PerformMenuItem(
            string sMenuText,
            MenuCmdItem MenuCmdItem,
            AppContext AppContext,
            out string sNewRecordId,
            out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;

            sNewRecordId = GetGUID();

            string sGUID = GetGUID();
            string sRename = GetName();
            switch (sMenuText)
            {
                case "Duplicate":
                    // Without an entered, non-empty prompt value, sRename keeps the current name,
                    // and Duplicate passes it through QueryUniqueName.
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sRename = MenuCmdItem.Prompt.sValue;
                    sNewRecordId = Duplicate(sRename);
                    return;
                case "Rename":
                    if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                        sRename = MenuCmdItem.Prompt.sValue;
                    RenameAndUpdate(sRename);
                    return;
            }

            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        /// <summary>
        /// Columns are built from GetPropertyDescriptors. The Scan column is headed "Name" because
        /// Scan is the name column; if no Scan column is found, the list is returned unchanged.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> Columns = CreateGridColumnsFromPropertyDescriptors();
            GridColumn NameColumn = FindGridColumnByDbName(Columns, "Scan");
            if (NameColumn != null)
            {
                NameColumn.sHeader = "Name";
            }
            return Columns;
        }

        public override List<GridColumn> GetDefaultGridColumns(
            BaseDisplayOptions DisplayOptions,
            List<GridColumn> AllGridColumns)
        {
            List<GridColumn> Columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Scan");
            // The Macro column is added by its property key "Macro_Property" rather than its
            // database name, matching the descriptor below.
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Macro_Property");
            return Columns;
        }

        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Returns a wrapper bound to this set and the Macro column instead of the raw string.
            // SetPropertyObjectValue unwraps whatever comes back through SetMacro.
            if (sDbColumn == "Macro_Property")
                return new MultilineRecordsetTextProperty(this, "Macro");
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            if (sDbColumn == "Macro_Property")
            {
                SetMacro(obj);
                return;
            }
            base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(
            string sDbColumn,
            bool bAddAllOption,
            bool bAddNoneOption)
        {
            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> descs = base.GetPropertyDescriptors();

            descs.Add(new RecordsetPropertyDescriptor(
                this, "Scan", "Scan",
                new Attribute[] {
                    new CategorySorterAttribute("Name and Description", 1, 4),
                    new DescriptionAttribute("Text to be scanned"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(1),
                }));
            // The Macro column is exposed under the key "Macro_Property", which the get and set
            // overrides above intercept. Both properties share the same CategorySorterAttribute
            // arguments and are ordered 1 then 2.
            descs.Add(new RecordsetPropertyDescriptor(
                this, "Macro", "Macro_Property",
                new Attribute[] {
                    new CategorySorterAttribute("Name and Description", 1, 4),
                    new DescriptionAttribute("Multiple barcode scans, separated by CRLF"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(2),
                }));

            return descs;
        }
    }
}
