/*
 * Stores and edits barcode scan requirements in the BarcodeReq table through OleDb, and presents
 * each record to a property grid, grid columns and context menus. The constructor builds
 * positional select, update, insert and delete commands and hands them to the shared DataAdapter.
 * QueryByValues can later swap in a filtered select before filling. Virtual "_Property" names are
 * routed through GetPropertyObjectValue and SetPropertyObjectValue, which turn stored codes,
 * linked IDs and the RuleBits flag string into display items and back. All getters and setters act
 * on the record the base class currently exposes through GetValue and SetValue, so a record must
 * be loaded before they are used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.ComponentModel;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;

namespace cysafen {
    /// <summary>
    /// One instance holds the rows of the BarcodeReq table for one GlobalVars context; Rename and
    /// Duplicate create more instances of this class so that their lookups run apart from the rows
    /// this one holds.
    /// </summary>
    public class BarcodeReqSet : BaseDataSet {
        /*****************************/
        /* Define database structure */
        /*****************************/
        public BarcodeReqSet(GlobalVars gv) : base(gv) {
            // Configure our table info               
            sDbTable = "BarcodeReq";
            sDbNameColumn = "Name";

            // Sidebar Text
            sImageName = Images.RECORD_BARCODEREQ_ENABLED;
            sDisplayName = "Required Scan";
            sDisplayNamePlural = "Required Scans";
            sDisplayDesc = "Scan barcode labels before timer will start";
            InterestedTypes = new List<Type> { typeof(ProjectSet), typeof(ProjectTaskSet), typeof(UserSet) };

            /**************************/
            SelectCommand = new OleDbCommand("SELECT * FROM BarcodeReq ORDER BY [ScanOrder] ASC, [Name]", Connection);
            // The default select returns every row, ordered by ScanOrder and then by Name; the
            // 30-second timeout is set only on this command object, and QueryByValues later
            // replaces it with a command that does not set one.
            SelectCommand.CommandTimeout = 30;

            // OleDb binds "?" placeholders by position, not by name, so the parameters below must
            // be added in exactly the order the columns appear here, with GUID last for the WHERE
            // clause; Created is left out, so an update never changes it.
            UpdateCommand = new OleDbCommand("UPDATE BarcodeReq SET Modified = ?"
            + ", [Name] = ?"
            + ", Prompt = ?"
            + ", Active = ?"
            + ", ScanOrder = ?"
            + ", ScanWhen = ?"
            + ", Entry = ?"
            + ", ProjectID = ?"
            + ", CategoryID = ?"
            + ", TaskName = ?"
            + ", FieldName = ?"
            + ", RuleBits = ?"
            + ", RuleChoices = ?"
            + ", RuleType = ?"
            + ", RuleValue = ?"
            + ", RuleScriptID = ?"
            + ", ConditionType = ?"
            + ", ConditionField = ?"
            + ", ConditionValue = ?"
            + ", ConditionScriptID = ?"
            + ", InfoType = ?"
            + " WHERE (GUID = ?)", Connection);
            // The fourth argument names the DataTable source column, so when the adapter sends a
            // changed row it reads each value from that row's column of the same name.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Prompt", OleDbType.VarWChar, 255, "Prompt"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ScanOrder", OleDbType.Integer, 4, "ScanOrder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ScanWhen", OleDbType.Integer, 4, "ScanWhen"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Entry", OleDbType.Integer, 4, "Entry"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar, 255, "ProjectID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("TaskName", OleDbType.VarWChar, 255, "TaskName"));
            UpdateCommand.Parameters.Add(new OleDbParameter("FieldName", OleDbType.VarWChar, 255, "FieldName"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleBits", OleDbType.VarWChar, 255, "RuleBits"));
            // RuleChoices is given a far larger size than the 255 used for the other text columns
            // because it holds the comma-separated choice list, which can outgrow a short text
            // field.
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleChoices", OleDbType.VarWChar, 1073741823, "RuleChoices"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleType", OleDbType.Integer, 4, "RuleType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleValue", OleDbType.VarWChar, 255, "RuleValue"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleScriptID", OleDbType.VarWChar, 255, "RuleScriptID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ConditionType", OleDbType.Integer, 4, "ConditionType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ConditionField", OleDbType.VarWChar, 255, "ConditionField"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ConditionValue", OleDbType.VarWChar, 255, "ConditionValue"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ConditionScriptID", OleDbType.VarWChar, 255, "ConditionScriptID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("InfoType", OleDbType.Integer, 4, "InfoType"));
            // This parameter fills the final placeholder, the WHERE (GUID = ?) match, so only the
            // row with that GUID is updated.
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Twenty-three columns and twenty-three placeholders; the parameter list below follows
            // the same order, and unlike the update it also writes GUID and Created for the new
            // row.
            InsertCommand = new OleDbCommand("INSERT INTO BarcodeReq ([GUID], [Created], [Modified], [Name], [Prompt], [Active], [ScanOrder], [ScanWhen], [Entry], [ProjectID], [CategoryID], [TaskName], [FieldName], [RuleBits], [RuleChoices], [RuleType], [RuleValue], [RuleScriptID], [ConditionType], [ConditionField], [ConditionValue], [ConditionScriptID], [InfoType]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Prompt", OleDbType.VarWChar, 255, "Prompt"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("ScanOrder", OleDbType.Integer, 4, "ScanOrder"));
            InsertCommand.Parameters.Add(new OleDbParameter("ScanWhen", OleDbType.Integer, 4, "ScanWhen"));
            InsertCommand.Parameters.Add(new OleDbParameter("Entry", OleDbType.Integer, 4, "Entry"));
            InsertCommand.Parameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar, 255, "ProjectID"));
            InsertCommand.Parameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar, 255, "CategoryID"));
            InsertCommand.Parameters.Add(new OleDbParameter("TaskName", OleDbType.VarWChar, 255, "TaskName"));
            InsertCommand.Parameters.Add(new OleDbParameter("FieldName", OleDbType.VarWChar, 255, "FieldName"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleBits", OleDbType.VarWChar, 255, "RuleBits"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleChoices", OleDbType.VarWChar, 1073741823, "RuleChoices"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleType", OleDbType.Integer, 4, "RuleType"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleValue", OleDbType.VarWChar, 255, "RuleValue"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleScriptID", OleDbType.VarWChar, 255, "RuleScriptID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ConditionType", OleDbType.Integer, 4, "ConditionType"));
            InsertCommand.Parameters.Add(new OleDbParameter("ConditionField", OleDbType.VarWChar, 255, "ConditionField"));
            InsertCommand.Parameters.Add(new OleDbParameter("ConditionValue", OleDbType.VarWChar, 255, "ConditionValue"));
            InsertCommand.Parameters.Add(new OleDbParameter("ConditionScriptID", OleDbType.VarWChar, 255, "ConditionScriptID"));
            InsertCommand.Parameters.Add(new OleDbParameter("InfoType", OleDbType.Integer, 4, "InfoType"));

            // Deletion matches on GUID alone, taking the value from each row the adapter finds
            // marked as deleted.
            DeleteCommand = new OleDbCommand("DELETE FROM BarcodeReq WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Once these are assigned, the adapter's fill runs SelectCommand, and its update sends
            // added, changed and deleted rows through the matching insert, update and delete
            // commands.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
            /**************************/
        }

        /*************************************/
        /* Create a new clean copy of dataset */
        /*************************************/
        protected override BaseDataSet CreateInstance() {
            // Returns a fresh set built with the same GlobalVars, so it has the same table and
            // commands but none of this instance's rows.
            return new BarcodeReqSet(GlobalVars);
        }

        /*****************************************/
        /* Customize our default inserted rows   */
        /*****************************************/
        public override void InitRowEnd(ref DataRow NewRow) {
            // Defaults are written as string codes. Active "1" reads as active in IsActive,
            // ScanWhen "0" is "Before work begins", Entry "0" is "Scan", RuleType "0" is "None"
            // and InfoType "0" is "Time log" in the translation tables below. RuleBits is not set,
            // so GetRuleBit finds no positions and every Allow flag reads "true".
            NewRow["Active"] = "1";
            NewRow["ScanOrder"] = "1";
            NewRow["ScanWhen"] = "0";
            NewRow["Entry"] = "0";
            NewRow["RuleType"] = "0";
            NewRow["ConditionType"] = "0";
            NewRow["InfoType"] = "0";
            NewRow["FieldName"] = "Text 1";
        }

        /************************************************/
        /* Query table where ProjectId, Category        */
        /************************************************/
        public int QueryByValues(string sProjectId, string sCategoryId) {
            // Builds a WHERE clause from whichever IDs are non-empty. Each filter also accepts
            // blank or NULL IDs, so a requirement with no project or category applies to every
            // project or category. Example: project "P1" with no category gives "(ProjectID = ? OR
            // ProjectID = '' OR ProjectID IS NULL)" and one parameter.
            string sSQL = "";
            List<OleDbParameter> lsParameters = new List<OleDbParameter>();

            /*****************/
            /* Project match */
            /*****************/
            if (sProjectId != null && sProjectId.Length > 0) {
                // sSQL is still empty at this point, so the AND is never added here; the check
                // keeps the project block the same shape as the category block.
                if (sSQL.Length > 0) sSQL += " AND ";
                sSQL += "(ProjectID = ? OR ProjectID = '' OR ProjectID IS NULL)";
                // Parameters are collected in the same order their placeholders are appended,
                // which OleDb's positional binding depends on.
                lsParameters.Add(new OleDbParameter("ProjectID", OleDbType.VarWChar) { Value = sProjectId });
            }

            /*********************/
            /* Category match    */
            /*********************/
            if (sCategoryId != null && sCategoryId.Length > 0) {
                // With both IDs given, this joins the two clauses: "(ProjectID …) AND (CategoryID
                // …)", with parameters in order project, then category.
                if (sSQL.Length > 0) sSQL += " AND ";
                sSQL += "(CategoryID = ? OR CategoryID = '' OR CategoryID IS NULL)";
                lsParameters.Add(new OleDbParameter("CategoryID", OleDbType.VarWChar) { Value = sCategoryId });
            }

            /***************/
            /* Set command */
            /***************/
            if (sSQL != null && sSQL.Length > 0) {
                // This replaces the set's SelectCommand, so any later fill of this instance reruns
                // the filtered query until it is replaced again; sDbTable is the "BarcodeReq" name
                // set in the constructor.
                SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sSQL + " ORDER BY [ScanOrder] ASC, [Name] ASC", Connection);
                SelectCommand.Parameters.AddRange(lsParameters.ToArray());
            }
            else {
                // With neither ID given, the query has no filter, so every row is loaded with the
                // same ordering.
                SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " ORDER BY [ScanOrder] ASC, [Name] ASC", Connection);
            }
            // The adapter keeps its own reference to the select command, so it must be pointed at
            // the new command or Fill would still run the old one.
            DataAdapter.SelectCommand = SelectCommand;

            /**************************/
            Fill();

            // Reports the row count of the BarcodeReq table after the fill, or 0 when no table by
            // that name exists in the set.
            int nRecords = 0;
            DataTable dt = Tables[sDbTable];
            if (dt != null) {
                nRecords = dt.Rows.Count;
            }

            return nRecords;
        }

        /***************************/
        /* ScanWhen Choices */
        /***************************/
        public static Dictionary<string, string> GetScanWhenDbValueTranslation() {
            // Maps display text to the code stored in ScanWhen; the Choices method wraps each pair
            // for the property grid combo, and SetScanWhen stores the code.
            return new Dictionary<string, string>
            {
                {"Before work begins", "0" },
                {"After work ends", "1"},
            };
        }

        /// <summary>
        /// Builds one TreeListItem per entry, display text first and stored code second, in the
        /// order the dictionary's keys are enumerated; the list is rebuilt on every call.
        /// </summary>
        public static StandardValuesCollection GetScanWhenChoices() {
            Dictionary<string, string> ChoiceTranslation = GetScanWhenDbValueTranslation();
            List<TreeListItem> lsChoices = new List<TreeListItem>();
            foreach (string sKey in ChoiceTranslation.Keys) {
                string sValue = ChoiceTranslation[sKey];
                lsChoices.Add(new TreeListItem(sKey, sValue));
            }

            return new StandardValuesCollection(lsChoices);
        }

        public string GetScanWhenAsText() {
            StandardValuesCollection svc = GetScanWhenChoices();
            // Gives the base-class GetItemChoiceAsText the choice list, the column holding the
            // code and "Before work begins", the text of code "0".
            return GetItemChoiceAsText(svc, "ScanWhen", "Before work begins");
        }

        /***************************/
        /* Entry Choices */
        /***************************/
        public static Dictionary<string, string> GetEntryDbValueTranslation() {
            // Entry codes: "0" for a scanned value and "1" for a typed one; the setter and combo
            // below use these codes.
            return new Dictionary<string, string>
            {
                {"Scan", "0" },
                {"Type", "1"} };
        }

        /// <summary>
        /// Same construction as the ScanWhen choices, applied to the two entry methods.
        /// </summary>
        public static StandardValuesCollection GetEntryChoices() {
            Dictionary<string, string> ChoiceTranslation = GetEntryDbValueTranslation();
            List<TreeListItem> lsChoices = new List<TreeListItem>();
            foreach (string sKey in ChoiceTranslation.Keys) {
                string sValue = ChoiceTranslation[sKey];
                lsChoices.Add(new TreeListItem(sKey, sValue));
            }

            return new StandardValuesCollection(lsChoices);
        }

        public string GetEntryAsText() {
            StandardValuesCollection svc = GetEntryChoices();
            // "Scan" is passed alongside the Entry column; it is the text for code "0", the
            // default written by InitRowEnd.
            return GetItemChoiceAsText(svc, "Entry", "Scan");
        }

        /***************************/
        /* RuleType Choices */
        /***************************/
        public static Dictionary<string, string> GetRuleTypeDbValueTranslation() {
            // RuleType codes run from "0" for "None" to "8" for "Contains multiple values"; the
            // stored column holds only the code, so reordering or renumbering these entries
            // changes the meaning of rows already saved.
            return new Dictionary<string, string>
            {
                {"None", "0" },
                {"Starts with", "1"},
                {"Contains", "2"},
                {"Ends with", "3"},
                {"Equal to", "4"},
                {"Less than", "5"},
                {"Greater than", "6"},
                {"Character length", "7"},
                {"Contains multiple values", "8"}, };
        }

        /// <summary>
        /// Produces the RuleType combo list in the same text-plus-code form as the other choice
        /// lists.
        /// </summary>
        public static StandardValuesCollection GetRuleTypeChoices() {
            Dictionary<string, string> ChoiceTranslation = GetRuleTypeDbValueTranslation();
            List<TreeListItem> lsChoices = new List<TreeListItem>();
            foreach (string sKey in ChoiceTranslation.Keys) {
                string sValue = ChoiceTranslation[sKey];
                lsChoices.Add(new TreeListItem(sKey, sValue));
            }

            return new StandardValuesCollection(lsChoices);
        }

        public string GetRuleTypeAsText() {
            StandardValuesCollection svc = GetRuleTypeChoices();
            // "None" is the text for code "0", the RuleType default written by InitRowEnd.
            return GetItemChoiceAsText(svc, "RuleType", "None");
        }

        /***************************/
        /* InformationType Choices */
        /***************************/
        public static Dictionary<string, string> GetInformationTypeDbValueTranslation() {
            // These codes are stored in the InfoType column, while the grid exposes it as
            // InformationType_Property.
            return new Dictionary<string, string>
            {
                {"Time log", "0" },
                {"Inventory", "1"} };
        }

        /// <summary>
        /// Produces the InfoType combo list, one item per translation entry.
        /// </summary>
        public static StandardValuesCollection GetInformationTypeChoices() {
            Dictionary<string, string> ChoiceTranslation = GetInformationTypeDbValueTranslation();
            List<TreeListItem> lsChoices = new List<TreeListItem>();
            foreach (string sKey in ChoiceTranslation.Keys) {
                string sValue = ChoiceTranslation[sKey];
                lsChoices.Add(new TreeListItem(sKey, sValue));
            }

            return new StandardValuesCollection(lsChoices);
        }

        public string GetInformationTypeAsText() {
            StandardValuesCollection svc = GetInformationTypeChoices();
            // Reads the InfoType column, not a column named InformationType, and passes "Time
            // log", the text for the default code "0".
            return GetItemChoiceAsText(svc, "InfoType", "Time log");
        }

        /*******************************************/
        /* Return true if we are Active, else false*/
        /*******************************************/
        public override bool IsActive() {
            // A null or empty Active counts as active; otherwise only the exact string "1" counts,
            // so "0" or any other text reads as inactive.
            string sIsActive = GetValue("Active");
            if (string.IsNullOrEmpty(sIsActive))
                return true;
            return sIsActive == "1";
        }

        /// <summary>
        /// Gives the "Active" descriptor a bool to show through its YesNoConverter.
        /// </summary>
        public bool GetActive() { return IsActive(); }
        public void SetActive(object obj) {
            // A bool from the grid is used as is; any other input goes through
            // Globals.StringToBool, and the resulting bool is handed to SetValue.
            bool bNewValue = true;
            if (obj is bool) {
                bNewValue = (bool)obj;
            }
            else {
                bNewValue = Globals.StringToBool(obj);
            }
            SetValue("Active", bNewValue);
        }

        /// <summary>
        /// A null value leaves ScanWhen untouched. A TreeListItem supplies its stored code, and a
        /// plain string is taken as the code itself, not the display text. Any other type falls
        /// back to the current value, which is written back unchanged.
        /// </summary>
        public void SetScanWhen(object obj) {
            if (obj == null)
                return;

            string sValue = GetValue("ScanWhen");
            if (obj is TreeListItem) {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string) {
                sValue = (string)obj;
            }

            // Save it
            SetValue("ScanWhen", sValue);
        }

        /// <summary>
        /// Same rules as SetScanWhen for the Entry column: null is ignored, an item gives its code,
        /// a string is stored verbatim.
        /// </summary>
        public void SetEntry(object obj) {
            if (obj == null)
                return;

            string sValue = GetValue("Entry");
            if (obj is TreeListItem) {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string) {
                sValue = (string)obj;
            }

            // Save it
            SetValue("Entry", sValue);
        }

        /// <summary>
        /// Stores a RuleType code from a combo item or a raw string; null leaves the current rule
        /// type as it is.
        /// </summary>
        public void SetRuleType(object obj) {
            if (obj == null)
                return;

            string sValue = GetValue("RuleType");
            if (obj is TreeListItem) {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string) {
                sValue = (string)obj;
            }

            // Save it
            SetValue("RuleType", sValue);
        }

        /// <summary>
        /// Writes the InfoType column, which the grid shows as InformationType_Property, using the
        /// same null, item and string handling as the other code setters.
        /// </summary>
        public void SetInformationType(object obj) {
            if (obj == null)
                return;

            string sValue = GetValue("InfoType");
            if (obj is TreeListItem) {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string) {
                sValue = (string)obj;
            }

            // Save it
            SetValue("InfoType", sValue);
        }

        /*************************/
        /* Return the display name for a foreign value */
        /*************************/
        public string GetProjectName() {
            // Resolves the stored ProjectID to that project's Name, returning "" when no project
            // set comes back for the ID.
            string sValue = GetValue("ProjectID");
            ProjectSet ProjectSet = GetProjectSet(sValue, false);
            return ProjectSet == null ? "" : ProjectSet.GetValue("Name");
        }

        /// <summary>
        /// Same lookup for CategoryID, returning "" when no category set is returned.
        /// </summary>
        public string GetCategoryName() {
            string sValue = GetValue("CategoryID");
            CategorySet CategorySet = GetCategorySet(sValue, false);
            return CategorySet == null ? "" : CategorySet.GetValue("Name");
        }

        /************************/
        /* Set foreign values   */
        /************************/
        public void SetProjectId(object obj) {
            // Null input is ignored; otherwise a combo item's Value or a plain string becomes the
            // candidate project before it is cleared or verified below.
            if (obj == null)
                return;

            string sValue = GetValue("ProjectId");
            if (obj is TreeListItem) {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string) {
                sValue = (string)obj;
            }

            // This ProjectSet is created only to read its sentinel strings. Blank, the all-items
            // or no-items marker, or "none" in any case clears the project, which QueryByValues
            // then treats as matching every project.
            ProjectSet AllSet = new ProjectSet(GlobalVars);
            if (string.IsNullOrEmpty(sValue)
                || sValue == AllSet.sAllItems
                || sValue == AllSet.sNoItems
                || sValue.ToLower() == "none") {
                SetValue("ProjectId", "");
                return;
            }

            // Verify it
            ProjectSet Project = new ProjectSet(GlobalVars);
            // The value is first checked as a project ID. If that fails, it is treated as a name
            // and turned into an ID by QueryByNameOrId. If that result still does not verify, the
            // method returns and the stored project is left unchanged.
            if (!Project.VerifyProjectId(sValue)) {
                // Try for a name
                ProjectSet ProjectByName = new ProjectSet(GlobalVars);
                sValue = ProjectByName.QueryByNameOrId(sValue);
                if (!ProjectByName.VerifyProjectId(sValue))
                    return;
            }

            // Save it
            SetValue("ProjectId", sValue);
        }

        /// <summary>
        /// Unlike SetProjectId, only this set's own no-items marker or "none" in any case clears
        /// the category; blank and all-items values go on to verification.
        /// </summary>
        public void SetCategoryId(object obj) {
            if (obj == null)
                return;

            string sValue = GetValue("CategoryId");
            if (obj is TreeListItem) {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string) {
                sValue = (string)obj;
            }

            if (sValue == sNoItems || sValue.ToLower() == "none") {
                SetValue("CategoryId", "");
                return;
            }

            // Verify it
            CategorySet CategorySet = new CategorySet(GlobalVars);
            // Verification first as a category ID, then by name through QueryByNameOrId; an
            // unmatched value leaves CategoryId as it was.
            if (!CategorySet.VerifyCategoryId(sValue)) {
                // Try for a name
                CategorySet CategorySetByName = new CategorySet(GlobalVars);
                sValue = CategorySetByName.QueryByNameOrId(sValue);
                if (!CategorySetByName.VerifyCategoryId(sValue))
                    return;
            }

            // Save it
            SetValue("CategoryId", sValue);
        }

        /*****************************/
        /* Get a bit array of checks */
        /*****************************/
        private bool AllowAlphaChars() {
            // Each Allow check compares against the "true" string produced by the inverted bit
            // getters below.
            return GetRuleAlphaBit() == "true";
        }

        private bool AllowNumericChars() {
            return GetRuleNumericBit() == "true";
        }

        private bool AllowSpecialChars() {
            return GetRuleSpecialBit() == "true";
        }

        private bool AllowSpacesChars() {
            return GetRuleSpacesBit() == "true";
        }

        private bool AllowGtZero() {
            return GetRuleGtZeroBit() == "true";
        }

        // Inverted because I figured 0 bit would be false
        private string GetRuleAlphaBit() { return GetRuleBit(1) ? "false" : "true"; }
        /// <summary>
        /// RuleBits positions are 1 letters, 2 numbers, 3 special, 4 spaces and 5 zero. For
        /// example, RuleBits "01" reads letters "true", numbers "false", and the missing positions
        /// 3 to 5 "true".
        /// </summary>
        private string GetRuleNumericBit() { return GetRuleBit(2) ? "false" : "true"; }
        private string GetRuleSpecialBit() { return GetRuleBit(3) ? "false" : "true"; }
        private string GetRuleSpacesBit() { return GetRuleBit(4) ? "false" : "true"; }
        private string GetRuleGtZeroBit() { return GetRuleBit(5) ? "false" : "true"; }

        /// <summary>
        /// Converts the 1-based position to an index and reports whether that character is '1';
        /// positions past the end of the string report false, which the getters turn into "true"
        /// (allowed).
        /// </summary>
        private bool GetRuleBit(int nBit) {
            string sBits = GetValue("RuleBits");

            nBit--;
            // Example: with RuleBits "01", bit 5 becomes index 4, which is greater than 1, so the
            // result is false without indexing into the string.
            if (nBit > sBits.Length - 1)
                return false;

            return sBits[nBit] == '1';
        }

        /// <summary>
        /// These setters take "allowed" as true; SetRuleBit writes the inverted character so the
        /// getters read it back correctly.
        /// </summary>
        private void SetRuleAlphaBit(bool bOn) { SetRuleBit(1, bOn); }
        private void SetRuleNumericBit(bool bOn) { SetRuleBit(2, bOn); }
        private void SetRuleSpecialBit(bool bOn) { SetRuleBit(3, bOn); }
        private void SetRuleSpacesBit(bool bOn) { SetRuleBit(4, bOn); }
        private void SetRuleGtZeroBit(bool bOn) { SetRuleBit(5, bOn); }

        /// <summary>
        /// bOn means allowed and is stored as '0'; disallowed is stored as '1'. Allowing a position
        /// past the end needs no write, because missing positions already read as allowed.
        /// </summary>
        private void SetRuleBit(int nBit, bool bOn) {
            string sBits = GetValue("RuleBits");
            string sNew = bOn ? "0" : "1";

            nBit--;
            if (nBit > sBits.Length - 1 && bOn)
                return;

            // Add sufficient new bits
            for (int i = sBits.Length; i <= nBit; i++) {
                sBits += "0";
            }

            // Update the bit as asked
            sBits = sBits.Substring(0, nBit) + sNew + sBits.Substring(nBit + 1, sBits.Length - nBit - 1);
            SetValue("RuleBits", sBits);
        }

        /// <summary>
        /// Looks up the script named by RuleScriptID and returns its Name, or "" when no script set
        /// is returned.
        /// </summary>
        public string GetRuleScriptName() {
            string sScriptId = GetValue("RuleScriptID");
            ScriptSet ScriptSet = GetScriptSet(sScriptId, false);
            return ScriptSet == null ? "" : ScriptSet.GetValue("Name");
        }

        /// <summary>
        /// Same name lookup for the condition script stored in ConditionScriptID.
        /// </summary>
        public string GetConditionScriptName() {
            string sScriptId = GetValue("ConditionScriptID");
            ScriptSet ScriptSet = GetScriptSet(sScriptId, false); return ScriptSet == null ? "" : ScriptSet.GetValue("Name");
        }

        /// <summary>
        /// Clears RuleScriptID for blank, either ScriptSet marker, or "none"; any other value is
        /// stored without checking that a script with that ID exists.
        /// </summary>
        public void SetRuleScriptId(object obj) {
            if (obj == null)
                return;

            string sValue = GetValue("RuleScriptID");
            if (obj is TreeListItem) {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string) {
                sValue = (string)obj;
            }

            ScriptSet AllSet = new ScriptSet(GlobalVars);
            if (string.IsNullOrEmpty(sValue)
                || sValue == AllSet.sAllItems
                || sValue == AllSet.sNoItems
                || sValue.ToLower() == "none") {
                SetValue("RuleScriptID", "");
                return;
            }

            SetValue("RuleScriptID", sValue);
        }

        /// <summary>
        /// Runs SetRuleScriptId, then compares the old and new IDs ignoring case, and looks up the
        /// new script only when they differ.
        /// </summary>
        public void SetRuleScriptIdUpdate(object obj) {
            string sOld = GetValue("RuleScriptID");
            SetRuleScriptId(obj);
            string sNew = GetValue("RuleScriptID");

            // Anything changed?
            if (string.Compare(sOld, sNew, true) != 0) {
                ScriptSet ScriptChanged = GetScriptSet(sNew, false);
            }
        }

        /// <summary>
        /// Same clearing rules as the rule script, applied to ConditionScriptID; other values are
        /// stored as given.
        /// </summary>
        public void SetConditionScriptId(object obj) {
            if (obj == null)
                return;

            string sValue = GetValue("ConditionScriptID");
            if (obj is TreeListItem) {
                sValue = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string) {
                sValue = (string)obj;
            }

            ScriptSet AllSet = new ScriptSet(GlobalVars);
            if (string.IsNullOrEmpty(sValue)
                || sValue == AllSet.sAllItems
                || sValue == AllSet.sNoItems
                || sValue.ToLower() == "none") {
                SetValue("ConditionScriptID", "");
                return;
            }

            SetValue("ConditionScriptID", sValue);
        }

        /// <summary>
        /// Wraps SetConditionScriptId and compares before and after ignoring case, looking up the
        /// new script only on a change.
        /// </summary>
        public void SetConditionScriptIdUpdate(object obj) {
            string sOld = GetValue("ConditionScriptID");
            SetConditionScriptId(obj);
            string sNew = GetValue("ConditionScriptID");

            // Anything changed?
            if (string.Compare(sOld, sNew, true) != 0) {
                ScriptSet ScriptChanged = GetScriptSet(sNew, false);
            }
        }

        /// <summary>
        /// bProceed starts true and sError empty, so an empty script ID or a script that cannot be
        /// loaded lets processing go on. Otherwise the script's RunAsBoolResult receives both
        /// values and the time log and sets both outputs.
        /// </summary>
        public void RunScriptAsBoolResult(string sScriptId, string sValue1, string sValue2, TaskSet Timelog, out bool bProceed, out string sError) {
            bProceed = true;
            sError = "";
            if (string.IsNullOrEmpty(sScriptId)) {
                return;
            }

            ScriptSet ScriptSet = GetScriptSet(sScriptId, true);
            if (ScriptSet == null)
                return;

            string sName = ScriptSet.GetValue("Name");

            // Pass the values
            ScriptSet.RunAsBoolResult(sValue1, sValue2, out bProceed, out sError, Timelog);
        }

        /************************************/
        /* Here if a menu asks for a rename */
        /************************************/
        public void RenameAndUpdate(string sNewName) {
            // A new name equal to the current one, ignoring case, does nothing; an empty name
            // becomes "<old> - copy". The result is made unique on a separate instance, written to
            // Name and persisted with Update.
            string sOldName = GetName();
            if (string.Compare(sOldName, sNewName, true) == 0)
                return;

            // For rename - the rename dialog will prevent no name. If we dont have a name - we must be being asked for a copy
            if (string.IsNullOrEmpty(sNewName)) {
                sNewName = sOldName + " - copy";
            }

            // Verify name for unique
            BarcodeReqSet BarcodeReqSet = new BarcodeReqSet(GlobalVars);
            // The uniqueness query runs on its own set, so this instance's loaded row stays the
            // one being renamed.
            sNewName = BarcodeReqSet.QueryUniqueName(sNewName);

            // Save it
            SetValue("Name", sNewName);

            Update();
        }

        /****************************************/
        /* Here if user selects Duplicate menu */
        /****************************************/
        public string Duplicate(string sNewName) {
            // Get copy of us - better be 1
            DataTable dt = Tables[sDbTable];
            // Copies only the first row of this set's table; with no table or no rows, the method
            // returns "" and creates nothing.
            if (dt == null)
                return "";

            // Better have a record
            if (dt.Rows.Count == 0)
                return "";

            // Make our name unique
            BarcodeReqSet BarcodeReqSet = new BarcodeReqSet(GlobalVars);
            // The requested name is made unique before any record is created, so the copy never
            // reuses an existing name.
            sNewName = BarcodeReqSet.QueryUniqueName(sNewName);

            // Create new record
            BarcodeReqSet NewBarcodeReqSet = new BarcodeReqSet(GlobalVars);
            // CreateRecord supplies the new row and its GUID; the GUID is saved here because the
            // ItemArray copy below overwrites every column, GUID included.
            string sNewGUID = NewBarcodeReqSet.CreateRecord();
            // Get structure
            DataTable NewDataTable = NewBarcodeReqSet.Tables[NewBarcodeReqSet.sDbTable];
            if (NewDataTable == null || NewDataTable.Rows.Count == 0)
                return "";

            DateTime dtNow;
            dtNow = new DateTime();
            dtNow = DateTime.Now;
            // Created and Modified receive the current local time as a culture-dependent string of
            // short date plus long time.
            string sSaveDateTime = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();

            // Copy item array structure
            NewDataTable.Rows[0].ItemArray = dt.Rows[0].ItemArray;

            // Restore GUID
            NewDataTable.Rows[0]["GUID"] = sNewGUID;

            // Restore Created (we use it to figure last update)
            NewDataTable.Rows[0]["Created"] = sSaveDateTime;
            NewDataTable.Rows[0]["Modified"] = sSaveDateTime;

            // Update other fields
            NewBarcodeReqSet.SetValue("Name", sNewName);

            // Update persists the copied row; the returned GUID lets PerformMenuItem select the
            // new record.
            NewBarcodeReqSet.Update();
            return NewBarcodeReqSet.GetGUID();
        }

        /**********************************/
        /* Return MenuItem collection     */
        /**********************************/
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext) {
            // Create an empty menu
            var lsMenuCmdItems = new List<MenuCmdItem>();

            // We dont need a menu if no record has been selected
            if (HasRecord() == false)
                return lsMenuCmdItems;

            // The root item carries the record's name. Rename and Duplicate are handled by text in
            // PerformMenuItem, while the other items are passed to the base class there.
            MenuCmdItem RootBarcodeReqSetMenu = new MenuCmdItem("Required scan" + ": " + GetName(), Images.RECORD_BARCODEREQ_ENABLED);

            // Properties cmd                    
            RootBarcodeReqSetMenu.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));

            // Other stuff - Dupe with dir menu
            RootBarcodeReqSetMenu.Items.Add(new MenuCmdItem("New required scan", Images.ADD, this, typeof(BarcodeReqSet), null));
            // The Rename prompt is prefilled with the current name; the Duplicate prompt below is
            // prefilled with the name plus " - Copy".
            RootBarcodeReqSetMenu.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this, Prompt.PromptForValue("Rename Scan", "Enter a new name to proceed.", GetName(), false)));
            // Delete needs the double verification answer Prompt.sDoubleVerifyYES before it can go
            // ahead.
            RootBarcodeReqSetMenu.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete Required Scan", $"Are you sure you want to delete the scan?\r\n    {GetName()}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", (Prompt.sDoubleVerifyYES))));
            RootBarcodeReqSetMenu.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate Scan", $"Are you sure you want to duplicate this scan?\r\nEnter a new name to proceed.", GetName() + " - Copy",  false)));

            lsMenuCmdItems.Add(RootBarcodeReqSetMenu);

            // Add in others
            var lsDataSetMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            // Base-class items are appended after a "-" separator only when the base returns at
            // least one.
            if (lsDataSetMenuCmdItems != null && lsDataSetMenuCmdItems.Count > 0) {
                lsMenuCmdItems.Add(new MenuCmdItem("-", ""));
                lsMenuCmdItems.AddRange(lsDataSetMenuCmdItems);
            }

            return lsMenuCmdItems;
        }

        /**********************************/
        /* Return MenuItem collection     */
        /**********************************/
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext) {
            List<MenuCmdItem> ltMenuCmdItems = new List<MenuCmdItem>();
            // With no record selected, the only command offered is creating a new required scan.
            ltMenuCmdItems.Add(new MenuCmdItem("New required scan", Images.ADD, this, typeof(BarcodeReqSet), null));

            return ltMenuCmdItems;
        }

        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem) {
            PostProcessMenuCmdItem = null;

            // sNewRecordId defaults to the current GUID, so after a rename the same record stays
            // selected; Duplicate replaces it with the copy's GUID, or "" when the copy fails.
            string sRecordId = GetGUID();
            sNewRecordId = GetGUID();
            string sName = GetName();

            switch (sMenuText) {
            case "Rename":
                // The prompt's value is used only if one was entered and it is non-empty;
                // otherwise the current name is passed, which makes RenameAndUpdate return without
                // changes.
                if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue)) {
                    sName = MenuCmdItem.Prompt.sValue;
                }
                RenameAndUpdate(sName);
                break;

            case "Duplicate":
                // When no name is entered, Duplicate receives the current name, and
                // QueryUniqueName inside it is left to tell the copy apart.
                if (MenuCmdItem != null && MenuCmdItem.Prompt != null && MenuCmdItem.Prompt.bValueEntered && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue)) {
                    sName = MenuCmdItem.Prompt.sValue;
                }
                sNewRecordId = Duplicate(sName);
                break;

            default:
                // Every other command, including Properties, New required scan and Delete, is
                // handled by the base class.
                base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                break;
            }
        }

        /***********************************/
        /* A generic GetAllGridColumns */
        /***********************************/
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions) {
            // Columns come from the property descriptors; the "Users" column (Assign_Property) is
            // kept but marked so the grid cannot sort by it.
            List<GridColumn> GridColumnList = CreateGridColumnsFromPropertyDescriptors();
            GridColumn ColumnDef = null;
            ColumnDef = FindGridColumnByDbName(GridColumnList, "Assign_Property");
            if (ColumnDef != null)
                ColumnDef.bCanSortBy = false;

            return GridColumnList;
        }

        /******************************/
        /* Retrieve default grid list */
        /******************************/
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns) {
            // Starts from the base defaults and adds Name, Prompt, ScanOrder and FieldName,
            // matched by database column name.
            List<GridColumn> GridColumnList = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumnList, "Name");
            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumnList, "Prompt");
            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumnList, "ScanOrder");
            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumnList, "FieldName");
            return GridColumnList;
        }

        /**************************/
        /* Translate a column */
        /**************************/
        public override string GetDbColumnFromProperty(string sProperty) {
            // Only Active_Property is mapped here, to the table-qualified "BarcodeReq.Active";
            // every other property name is resolved by the base class.
            if (sProperty == "Active_Property") {
                return "BarcodeReq.Active";
            }
            return base.GetDbColumnFromProperty(sProperty);
        }

        /*************************/
        /* GetValueAsPropertyType */
        /*************************/
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn) {
            // Choice and lookup properties return TreeListItem(display text, stored code), so the
            // grid shows text while keeping the code. The Allow properties return the
            // "true"/"false" strings from the inverted bits, and Active returns a bool.
            switch (sDbColumn) {
            case "Active_Property": return GetActive();
            case "Project_Property": return new TreeListItem(GetProjectName(), GetValue("ProjectID"));
            case "Category_Property": return new TreeListItem(GetCategoryName(), GetValue("CategoryID"));
            case "ScanWhen_Property": return new TreeListItem(GetScanWhenAsText(), GetValue("ScanWhen"));
            case "Entry_Property": return new TreeListItem(GetEntryAsText(), GetValue("Entry"));
            case "RuleType_Property": return new TreeListItem(GetRuleTypeAsText(), GetValue("RuleType"));
            case "InformationType_Property": return new TreeListItem(GetInformationTypeAsText(), GetValue("InfoType"));
            case "AllowLetters_Property": return GetRuleAlphaBit();
            case "AllowNumbers_Property": return GetRuleNumericBit();
            case "AllowSpecial_Property": return GetRuleSpecialBit();
            case "AllowSpaces_Property": return GetRuleSpacesBit();
            case "AllowZero_Property": return GetRuleGtZeroBit();
            case "RuleScript_Property": return new TreeListItem(GetRuleScriptName(), GetValue("RuleScriptID"));
            case "ConditionScript_Property": return new TreeListItem(GetConditionScriptName(), GetValue("ConditionScriptID"));
            default: return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
            }
        }

        /**************************************/
        /* Set GUI value to dataset field     */
        /**************************************/
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj) {
            // Mirrors GetPropertyObjectValue. Allow values are converted with StringToBool before
            // the bit setters invert them, and script properties go through the Update variants,
            // which compare old and new IDs.
            switch (sDbColumn) {
            case "Active_Property": SetActive(obj); break;
            case "Project_Property": SetProjectId(obj); break;
            case "Category_Property": SetCategoryId(obj); break;
            case "ScanWhen_Property": SetScanWhen(obj); break;
            case "Entry_Property": SetEntry(obj); break;
            case "RuleType_Property": SetRuleType(obj); break;
            case "InformationType_Property": SetInformationType(obj); break;
            case "AllowLetters_Property": SetRuleAlphaBit(Globals.StringToBool(obj)); break;
            case "AllowNumbers_Property": SetRuleNumericBit(Globals.StringToBool(obj)); break;
            case "AllowSpecial_Property": SetRuleSpecialBit(Globals.StringToBool(obj)); break;
            case "AllowSpaces_Property": SetRuleSpacesBit(Globals.StringToBool(obj)); break;
            case "AllowZero_Property": SetRuleGtZeroBit(Globals.StringToBool(obj)); break;
            case "RuleScript_Property": SetRuleScriptIdUpdate(obj); break;
            case "ConditionScript_Property": SetConditionScriptIdUpdate(obj); break;
            default: base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj); break;
            }
        }

        /*************************************/
        /* Get choices for combo box fields  */
        /*************************************/
        public override StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption) {
            switch (sDbColumn) {
            case "Project_Property":
                // Refreshes the global project set on GlobalVars and asks it for choices with the
                // none option and without the all option, whatever flags the caller passed.
                GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, true);

            case "Category_Property":
                // Category choices follow the same pattern, replacing GlobalVars.GlobalCategorySet
                // before reading its list.
                GlobalVars.GlobalCategorySet = GetGlobalCategorySet(true);
                return GlobalVars.GlobalCategorySet.GetPropertyComboBoxListChoices("", false, true);

            case "RuleScript_Property":
            case "ConditionScript_Property":
                // Rule and condition scripts share one script list taken from the refreshed global
                // script set.
                GlobalVars.GlobalScriptSet = GetGlobalScriptSet(true);
                return GlobalVars.GlobalScriptSet.GetPropertyComboBoxListChoices("", false, true);

            case "ScanWhen_Property":
                // The fixed code lists are rebuilt from their translation tables on each request.
                return GetScanWhenChoices();

            case "Entry_Property":
                return GetEntryChoices();

            case "RuleType_Property":
                return GetRuleTypeChoices();

            case "InformationType_Property":
                return GetInformationTypeChoices();

            default: return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
            }
        }

        /***********************************/
        /* Create descriptors for this DataSet */
        /***********************************/
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors() {
            // Extends the base descriptors. The CategorySorterAttribute arguments group properties
            // into four sections, numbered 1 to 4 in the calls, and PropertyOrderAttribute sets
            // the order within a section. The second string is the column or _Property name that
            // the get and set switches resolve.
            List<RecordsetPropertyDescriptor> propertyDescriptorCollection = base.GetPropertyDescriptors();

            // Name and Prompt are bound straight to table columns, not to _Property names, so the
            // switches above pass them to the base class.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Name", "Name", new Attribute[] {
            new CategorySorterAttribute("Name and Description", 1, 4),
            new DescriptionAttribute("This name is displayed in Required Scan popup dialog"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(1)}));

            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Prompt", "Prompt", new Attribute[] {
            new CategorySorterAttribute("Name and Description", 1, 4),
            new DescriptionAttribute("This prompt informs employees what to scan"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(2)}));

            // A plain text field
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Order", "ScanOrder", new Attribute[] {
            new CategorySorterAttribute("Name and Description", 1, 4),
            new DescriptionAttribute("Sequence for popup dialogs to appear"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(3)}));

            // Scan When
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "When", "ScanWhen_Property", new Attribute[] {
            new CategorySorterAttribute("Name and Description", 1, 4),
            new DescriptionAttribute("Before or after work is performed"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(4)}));

            // Entry Type
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Entry method", "Entry_Property", new Attribute[] {
            new CategorySorterAttribute("Name and Description", 1, 4),
            new DescriptionAttribute("How will the information be entered?"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(5)}));

            // Active is declared as bool with YesNoConverter, matching the bool returned by
            // GetActive and accepted by SetActive.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Active", "Active_Property", new Attribute[] {
            new CategorySorterAttribute("Name and Description", 1, 4),
            new DescriptionAttribute("Is this required scan in use"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(6),
            new ColumnValueTypeAttribute(typeof(bool)),
            new TypeConverterAttribute(typeof(YesNoConverter))}));

            /*
             * Condition fields
             */
            // A foreign lookup field
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Users", "Assign_Property", new Attribute[] {
            new CategorySorterAttribute("Conditions", 2, 4),
            new DescriptionAttribute("Display prompt for these users only"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(1)}));

            // A foreign lookup field
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Project", "Project_Property", new Attribute[] {
            new CategorySorterAttribute("Conditions", 2, 4),
            new DescriptionAttribute("Display prompt for this project only"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(2)}));

            // A foreign lookup field
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Category", "Category_Property", new Attribute[] {
            new CategorySorterAttribute("Conditions", 2, 4),
            new DescriptionAttribute("Display prompt for this category only"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(3)}));

            // TaskName is edited as plain text with no lookup or verification, unlike Project and
            // Category.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Task", "TaskName", new Attribute[] {
            new CategorySorterAttribute("Conditions", 2, 4),
            new DescriptionAttribute("Display prompt for this task name only"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(4)}));

            // Script
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Condition script", "ConditionScript_Property", new Attribute[] {
            new CategorySorterAttribute("Conditions", 2, 4),
            new DescriptionAttribute("Script to decide if prompt should be displayed"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(5)}));

            /*
             * Rule fields
             */
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Allow letters", "AllowLetters_Property", new Attribute[] {
            new CategorySorterAttribute("Rules", 3, 4),
            new DescriptionAttribute("Allow letters to be scanned"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(1),
            new ColumnValueTypeAttribute(typeof(bool)),
            new TypeConverterAttribute(typeof(YesNoConverter))}));

            // Each Allow descriptor is typed bool with YesNoConverter and reads and writes one
            // RuleBits position through the inverted getters and setters.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Allow numbers", "AllowNumbers_Property", new Attribute[] {
            new CategorySorterAttribute("Rules", 3, 4),
            new DescriptionAttribute("Allow numbers to be scanned"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(2),
            new ColumnValueTypeAttribute(typeof(bool)),
            new TypeConverterAttribute(typeof(YesNoConverter))}));

            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Allow special characters", "AllowSpecial_Property", new Attribute[] {
            new CategorySorterAttribute("Rules", 3, 4),
            new DescriptionAttribute("Allow special characters to be scanned"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(3),
            new ColumnValueTypeAttribute(typeof(bool)),
            new TypeConverterAttribute(typeof(YesNoConverter))}));

            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Allow spaces", "AllowSpaces_Property", new Attribute[] {
            new CategorySorterAttribute("Rules", 3, 4),
            new DescriptionAttribute("Allow spaces to be scanned"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(4),
            new ColumnValueTypeAttribute(typeof(bool)),
            new TypeConverterAttribute(typeof(YesNoConverter))}));

            // "Allow 0 values" maps to RuleBits position 5 through AllowZero_Property.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Allow 0 values", "AllowZero_Property", new Attribute[] {
            new CategorySorterAttribute("Rules", 3, 4),
            new DescriptionAttribute("Allow zero value to be scanned"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(5),
            new ColumnValueTypeAttribute(typeof(bool)),
            new TypeConverterAttribute(typeof(YesNoConverter))}));

            // Shown as "Condition type" in the Rules section but bound to RuleType_Property; the
            // ConditionType column has no descriptor in this list.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Condition type", "RuleType_Property", new Attribute[] {
            new CategorySorterAttribute("Rules", 3, 4),
            new DescriptionAttribute("Starts with, ends with, or contains"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(6)}));

            // "Condition value" edits the RuleValue column directly as text.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Condition value", "RuleValue", new Attribute[] {
            new CategorySorterAttribute("Rules", 3, 4),
            new DescriptionAttribute("Starts with, ends with, or contains this value"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(7)}));

            // RuleChoices is edited as raw comma-separated text; its insert and update parameters
            // are sized well beyond 255 characters.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Must contain these choices", "RuleChoices", new Attribute[] {
            new CategorySorterAttribute("Rules", 3, 4),
            new DescriptionAttribute("Comma-separated list of choices"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(8)}));

            // Rule scripts use the shared script combo, and setting one goes through
            // SetRuleScriptIdUpdate.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Rule script", "RuleScript_Property", new Attribute[] {
            new CategorySorterAttribute("Rules", 3, 4),
            new DescriptionAttribute("Script to decide if value is valid"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(9)}));

            /*
             * Scan into field
             */
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Information type", "InformationType_Property", new Attribute[] {
            new CategorySorterAttribute("Scan into field", 4, 4),
            new DescriptionAttribute("What type of information is being scanned"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(1)}));

            // FieldName is free text; new rows start with "Text 1", the same value the description
            // gives as its example.
            propertyDescriptorCollection.Add(new RecordsetPropertyDescriptor(this, "Field name", "FieldName", new Attribute[] {
            new CategorySorterAttribute("Scan into field", 4, 4),
            new DescriptionAttribute("Field the value will be scanned into. E.g. Text 1"),
            new BrowsableAttribute(true),
            new PropertyOrderAttribute(2)}));

            // The returned list is the base list with these descriptors appended.
            return propertyDescriptorCollection;
        }
    }
}
