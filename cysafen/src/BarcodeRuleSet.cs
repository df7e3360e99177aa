/*
 * Stores barcode rules in the BarcodeRules table through an OleDb data adapter and checks each
 * scanned string against them. QueryMatchesAndPerformActions is the entry point for a scan. It
 * ignores a scan already performed within the last 500 ms, asks QueryMatches for the GUIDs of
 * active rules whose CheckMatch accepts the text, then reloads each rule and calls PerformAction.
 * PerformAction picks a handler by ActionType: run a script, create or toggle time logs, or create
 * inventory, projects, subprojects, project tasks or duplicated projects. Matching combines
 * character-class flags kept as a digit string in RuleBits, up to three chained conditions and an
 * optional comma-separated choice list. The scan is passed by reference, so a handler that
 * substitutes a value changes what later rules and the caller see, and the remaining members map
 * the columns to property-grid items, combo choices, grid columns and menu commands.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Diagnostics.Eventing.Reader;

namespace cysafen
{
	/// <summary>
	/// Most methods read the loaded rule through GetValue, GetValueAsInt and GetValueAsBool. A set
	/// must therefore hold the intended rule, for example one returned by GetBarcodeRuleSet, before
	/// it is asked to match a scan or perform an action.
	/// </summary>
	public class BarcodeRuleSet : BaseDataSet
	{
		/// <summary>
		/// Sets the table metadata used by BaseDataSet and builds the adapter commands. OleDb binds
		/// each '?' placeholder by position, not by parameter name, so every Parameters.Add
		/// sequence must follow the exact order of the placeholders in its SQL text. The fourth
		/// constructor argument of each parameter is the DataTable column the adapter reads that
		/// value from.
		/// </summary>
		public BarcodeRuleSet(GlobalVars gv): base(gv)
        {
            sDbTable = "BarcodeRules";
            sDbNameColumn = "Name";
            sImageName = Images.RECORD_BARCODEMACRO_ENABLED;
			sDisplayName = "Barcode rule";
			sDisplayNamePlural = "Barcode rules";
			sDisplayDesc = "Perform actions when barcodes or RFID's are scanned";
            // Order-by column handed to BaseDataSet; the SelectCommand below carries its own ORDER
            // BY clause.
            sDbOrderBy = "RuleOrder";
            InterestedTypes = new List<Type>();

            // The adapter fills from this query, with a 30-second command timeout.
            SelectCommand = new OleDbCommand("SELECT * FROM BarcodeRules ORDER BY [Scan] ASC, [Name]", Connection);
            SelectCommand.CommandTimeout = 30;

            // Thirty SET placeholders are followed by the GUID in the WHERE clause, which makes 31
            // parameters in all, and they must be added in exactly this order.
            UpdateCommand = new OleDbCommand("UPDATE BarcodeRules SET Modified = ?, Name = ?, Description = ?, Active = ?, RuleOrder = ?, RuleBits = ?, RuleChoices = ?, RuleType1 = ?, RuleType2 = ?, RuleType3 = ?, RuleValue1 = ?, RuleValue2 = ?, RuleValue3 = ?, RuleRequireBits = ?, ActionType = ?, ActionValue = ?, ActionField = ?, ActionValue2 = ?, ActionField2 = ?, ActionValue3 = ?, ActionField3 = ?, ActionFieldList = ?, ActionScriptID = ?, ActionQueryID = ?, ActionDuplicateID = ?, ActionStatus = ?, ActionEmail = ?, ActionContinueRules = ?, ActionContinueProc = ?, Folder = ? WHERE (GUID = ?)", Connection);
            // Only Modified is refreshed on update; Created is bound by the insert command alone,
            // so an update leaves the stored creation time as it was.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleOrder", OleDbType.Integer, 4, "RuleOrder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleBits", OleDbType.VarWChar, 255, "RuleBits"));
            // RuleChoices gets a far larger parameter size than the 255-character text columns, so
            // long comma-separated choice lists fit in the parameter.
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleChoices", OleDbType.VarWChar, 1073741823, "RuleChoices"));

            UpdateCommand.Parameters.Add(new OleDbParameter("RuleType1", OleDbType.Integer, 4, "RuleType1"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleType2", OleDbType.Integer, 4, "RuleType2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleType3", OleDbType.Integer, 4, "RuleType3"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleValue1", OleDbType.VarWChar, 255, "RuleValue1"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleValue2", OleDbType.VarWChar, 255, "RuleValue2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleValue3", OleDbType.VarWChar, 255, "RuleValue3"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RuleRequireBits", OleDbType.VarWChar, 255, "RuleRequireBits"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionType", OleDbType.Integer, 4, "ActionType"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionValue", OleDbType.VarWChar, 255, "ActionValue"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionField", OleDbType.VarWChar, 255, "ActionField"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionValue2", OleDbType.VarWChar, 255, "ActionValue2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionField2", OleDbType.VarWChar, 255, "ActionField2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionValue3", OleDbType.VarWChar, 255, "ActionValue3"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionField3", OleDbType.VarWChar, 255, "ActionField3"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionFieldList", OleDbType.VarWChar, 255, "ActionFieldList"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionScriptID", OleDbType.VarWChar, 255, "ActionScriptID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionQueryID", OleDbType.VarWChar, 255, "ActionQueryID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionDuplicateID", OleDbType.VarWChar, 255, "ActionDuplicateID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionStatus", OleDbType.VarWChar, 255, "ActionStatus"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionEmail", OleDbType.VarWChar, 255, "ActionEmail"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionContinueRules", OleDbType.Integer, 4, "ActionContinueRules"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ActionContinueProc", OleDbType.Integer, 4, "ActionContinueProc"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));
            // GUID is added last because it fills the WHERE placeholder that follows the thirty
            // SET values.
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            // Thirty-two columns and thirty-two placeholders; unlike the update, GUID and Created
            // come first here, and the parameters below follow that order.
            InsertCommand = new OleDbCommand("INSERT INTO BarcodeRules ([GUID], [Created], [Modified], [Name], [Description], [Active], [RuleOrder], [RuleBits], [RuleChoices], [RuleType1], [RuleType2], [RuleType3], [RuleValue1], [RuleValue2], [RuleValue3], [RuleRequireBits], [ActionType], [ActionValue], [ActionField], [ActionValue2], [ActionField2], [ActionValue3], [ActionField3], [ActionFieldList], [ActionScriptID], [ActionQueryID], [ActionDuplicateID], [ActionStatus], [ActionEmail], [ActionContinueRules], [ActionContinueProc], [Folder]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleOrder", OleDbType.Integer, 4, "RuleOrder"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleBits", OleDbType.VarWChar, 255, "RuleBits"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleChoices", OleDbType.VarWChar, 1073741823, "RuleChoices"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleType1", OleDbType.Integer, 4, "RuleType1"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleType2", OleDbType.Integer, 4, "RuleType2"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleType3", OleDbType.Integer, 4, "RuleType3"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleValue1", OleDbType.VarWChar, 255, "RuleValue1"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleValue2", OleDbType.VarWChar, 255, "RuleValue2"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleValue3", OleDbType.VarWChar, 255, "RuleValue3"));
            InsertCommand.Parameters.Add(new OleDbParameter("RuleRequireBits", OleDbType.VarWChar, 255, "RuleRequireBits"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionType", OleDbType.Integer, 4, "ActionType"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionValue", OleDbType.VarWChar, 255, "ActionValue"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionField", OleDbType.VarWChar, 255, "ActionField"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionValue2", OleDbType.VarWChar, 255, "ActionValue2"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionField2", OleDbType.VarWChar, 255, "ActionField2"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionValue3", OleDbType.VarWChar, 255, "ActionValue3"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionField3", OleDbType.VarWChar, 255, "ActionField3"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionFieldList", OleDbType.VarWChar, 255, "ActionFieldList"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionScriptID", OleDbType.VarWChar, 255, "ActionScriptID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionQueryID", OleDbType.VarWChar, 255, "ActionQueryID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionDuplicateID", OleDbType.VarWChar, 255, "ActionDuplicateID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionStatus", OleDbType.VarWChar, 255, "ActionStatus"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionEmail", OleDbType.VarWChar, 255, "ActionEmail"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionContinueRules", OleDbType.Integer, 4, "ActionContinueRules"));
            InsertCommand.Parameters.Add(new OleDbParameter("ActionContinueProc", OleDbType.Integer, 4, "ActionContinueProc"));
            InsertCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));
            // Rows are deleted by GUID alone.
            DeleteCommand = new OleDbCommand("DELETE FROM BarcodeRules WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            // Wiring the four commands into the adapter lets a later adapter update insert, change
            // or delete rows according to each DataRow's state.
            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        /// <summary>
        /// Gives BaseDataSet a fresh, empty set of this same type that shares this instance's
        /// GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new BarcodeRuleSet(GlobalVars);
        }

        /// <summary>
        /// Default values for a newly created rule. RuleRequireBits "1" turns on only the first
        /// require flag, so a new rule asks for a user scan before its action runs.
        /// ActionContinueRules "1" sets position 1 (go on to later rules) and leaves position 2
        /// (multiple timers) off. RuleBits is not set here; an empty RuleBits string reads as every
        /// character class allowed.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            NewRow["Active"] = "1";
            NewRow["RuleOrder"] = "0";
            NewRow["RuleType1"] = "0";
            NewRow["RuleType2"] = "0";
            NewRow["RuleType3"] = "0";
            NewRow["RuleRequireBits"] = "1";
            NewRow["ActionType"] = "0";
            NewRow["ActionContinueRules"] = "1";
            NewRow["ActionContinueProc"] = "1";
            // These are property names, not columns; the action handlers turn them into database
            // columns through GetDbColumnFromPropertyName and GetDbColumnsFromPropertyNames.
            NewRow["ActionField"] = "Text 1";
            NewRow["ActionField2"] = "Text 2";
            NewRow["ActionField3"] = "Text 3";
            NewRow["ActionFieldList"] = "Text 1, Text 2, Text 3";
        }

        /// <summary>
        /// Returns the GUIDs of the active rules that accept sText, in the order QueryAll returns
        /// the rows. Null, blank or reserved-keyword text gives an empty list before the database
        /// is touched. sError is overwritten by each CheckMatch call, so after the loop it holds
        /// the message from the last active rule checked, even when an earlier rule matched.
        /// </summary>
        public List<string> QueryMatches(string sText, int nScanSequence, out string sError)
        {
            List<string> IdList = new List<string>();
            sError = "";
            if (string.IsNullOrEmpty(sText))
            {
                return IdList;
            }
            // Trimming here means the keyword test and every CheckMatch call see text without
            // surrounding whitespace; a scan made only of spaces stops at the next test.
            sText = sText.Trim();
            if (string.IsNullOrEmpty(sText))
            {
                return IdList;
            }
            // Text that IsReservedBarcodeKeyword accepts is not offered to any rule; CheckMatch
            // repeats this test for callers that reach it directly.
            if (IsReservedBarcodeKeyword(sText))
            {
                return IdList;
            }

            // A separate set runs the query, so the rows loaded in this instance are left as they
            // are.
            BarcodeRuleSet RulesRecordset = new BarcodeRuleSet(GlobalVars);
            // No rows from QueryAll means there is nothing to match and the empty list is
            // returned.
            if (RulesRecordset.QueryAll() == 0)
            {
                return IdList;
            }
            if (RulesRecordset.Tables == null || RulesRecordset.Tables.Count == 0)
            {
                return IdList;
            }

            DataTable RulesTable = RulesRecordset.Tables[0];
            if (RulesTable.Rows == null || RulesTable.Rows.Count == 0)
            {
                return IdList;
            }

            foreach (DataRow Row in RulesTable.Rows)
            {
                string sGuid = Row["GUID"].ToString();
                string sName = Row["Name"].ToString(); //Only used when running in debugger
                // Each rule is loaded again by GUID because IsActive and CheckMatch read the
                // loaded record; a null result skips that row without any error.
                BarcodeRuleSet BarcodeRuleSet = new BaseDataSet(GlobalVars).GetBarcodeRuleSet(sGuid, true);
                if (BarcodeRuleSet != null)
                {
                    if (BarcodeRuleSet.IsActive())
                    {
                        bool bMatch = BarcodeRuleSet.CheckMatch(sText, nScanSequence, out sError);
                        if (bMatch)
                        {
                            IdList.Add(sGuid);
                        }
                    }
                }
            }
            return IdList;
        }

        /// <summary>
        /// Runs the actions of every rule that matches sScan. It returns false with
        /// bMatchedBarcodeRule false when the scan is empty, was performed within the last 500 ms,
        /// or matches no rule. Otherwise bMatchedBarcodeRule is true, and the result is false if
        /// any PerformAction failed. PerformActionRuleIds and PerformActionResults stay parallel,
        /// with one entry per succeeded rule. bTimerStarted and bTimerStopped reflect the last rule
        /// whose action ran, because each PerformAction call overwrites them.
        /// </summary>
        public bool QueryMatchesAndPerformActions(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, int nScanSequence, out List<string> PerformActionRuleIds, out List<string> PerformActionResults, out bool bMatchedBarcodeRule, out bool bContinueProcessingScans, out bool bTimerStarted, out bool bTimerStopped, ref List<RecordsetPropertyValue> NewPropertyValues, out string sError)
        {
            PerformActionRuleIds = new List<string>();
            PerformActionResults = new List<string>();
            bMatchedBarcodeRule = false;
            bContinueProcessingScans = true;
            bTimerStarted = false;
            bTimerStopped = false;
            sError = "";

            // An empty or null scan returns with every out value still at the defaults set above.
            if (string.IsNullOrEmpty(sScan))
            {
                return false;
            }
            // sScan is a ref parameter, so the caller gets back the trimmed text even when no rule
            // matches.
            sScan = sScan.Trim();

            // A scan with identical trimmed text performed less than RECENTLY_PERFORMED_MS ago is
            // ignored, so a scanner reading the same code twice in quick succession does not run
            // the actions twice.
            if (CheckRecentlyPerformed(sScan))
            {
                return false;
            }

            BarcodeRuleSet BarcodeRuleSet = new BarcodeRuleSet(GlobalVars);
            // Matching uses the trimmed scan and the caller's scan sequence number; the error text
            // from QueryMatches lands in sError and can be replaced by an action error below.
            List<string> IdList = BarcodeRuleSet.QueryMatches(sScan, nScanSequence, out sError);
            if (IdList == null || IdList.Count == 0)
            {
                return false;
            }

            bMatchedBarcodeRule = true;

            bool bSuccess = true;
            for (int i = 0; i < IdList.Count; i++)
            {
                string sRuleGuid = IdList[i];
                // A matched rule that can no longer be loaded by GUID is skipped and does not
                // change bSuccess.
                BarcodeRuleSet = new BaseDataSet(GlobalVars).GetBarcodeRuleSet(sRuleGuid, true);
                if (BarcodeRuleSet != null)
                {
                    string sPerformActionResult = "";
                    string sPerformActionError = "";
                    // sScan goes in by reference. Handlers that set sScan to the substituted
                    // action value change the text seen by the next matching rule and the text
                    // returned to the caller.
                    if (BarcodeRuleSet.PerformAction(ref sScan, TimelogWithDefaults, ScansDictionary, out sPerformActionResult, out bTimerStarted, out bTimerStopped, ref NewPropertyValues, out sPerformActionError))
                    {
                        string sRuleName = BarcodeRuleSet.GetName();
                        if (string.IsNullOrEmpty(sPerformActionResult))
                        {
                            // An action that produces no result text is reported as "<rule name>
                            // performed successfully."; the create project, subproject and project
                            // task handlers return this way.
                            sPerformActionResult = BarcodeRuleSet.GetName() + " performed successfully.";
                        }
                        PerformActionRuleIds.Add(sRuleGuid);
                        PerformActionResults.Add(sPerformActionResult);
                        // The debounce entry is keyed on sScan as it stands after the action,
                        // which can be the substituted value rather than the text that was
                        // scanned.
                        AddRecentlyPerformed(sScan);
                    }
                    else
                    {
                        // A failed action does not end the loop; later matching rules still run
                        // unless this rule turns off rule processing below.
                        bSuccess = false;
                    }
                    if (!string.IsNullOrEmpty(sPerformActionError))
                    {
                        // Only non-empty action errors are copied, so sError ends with the most
                        // recent error any rule reported.
                        sError = sPerformActionError;
                    }
                    // Any executed rule with ActionContinueProc off clears this flag for the whole
                    // scan, and later rules cannot set it back to true.
                    if (!BarcodeRuleSet.GetContinueProcessingScans())
                    {
                        bContinueProcessingScans = false;
                    }
                    // With position 1 of ActionContinueRules off, the loop stops after this rule's
                    // action, whether that action succeeded or failed.
                    if (!BarcodeRuleSet.GetContinueProcessingRules())
                    {
                        break;
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Decides whether this rule accepts sText in stages. Reserved keywords fail first. A rule
        /// with neither a first condition nor choices fails as not set up. Then come the
        /// character-class flags, the chained conditions, and last the choice list. sError carries
        /// the reason from the first failing stage. Example: a rule with only choices "A1, B2"
        /// accepts "b2" and rejects "C3".
        /// </summary>
        public bool CheckMatch(string sText, int nScanSequence, out string sError)
        {
            sError = "";
            // CheckMatch does not trim; QueryMatches passes trimmed text, while TestValueForMatch
            // passes the test value exactly as entered.
            if (string.IsNullOrEmpty(sText))
            {
                return false;
            }

            if (IsReservedBarcodeKeyword(sText))
            {
                return false;
            }

            int nRuleType = GetValueAsInt("RuleType1");
            string sRuleChoices = GetValue("RuleChoices").Trim();
            // Only RuleType1 is consulted. Conditions 2 and 3 are not evaluated while condition 1
            // is None, so a rule that has only those and no choices counts as not set up.
            if (nRuleType == 0 && string.IsNullOrEmpty(sRuleChoices))
            {
                sError = "This rule is not set up.";
                return false;
            }

            // Character-class limits are checked before any condition and end the check at the
            // first class this rule forbids.
            bool bAllowCharacterChoices = AllowCharacterChoices(sText, out sError);
            if (!bAllowCharacterChoices)
            {
                return false;
            }

            bool bHasRuleMatchConditions = false;
            // When RuleType1 is 0 the false result is ignored, because bHasRuleMatchConditions is
            // false and the decision then rests on the choice list.
            bool bRuleMatch = CheckRuleMatches(sText, nScanSequence, out bHasRuleMatchConditions, out sError);
            //This rule has match conditions is not met, so don't allow this match
            if (bHasRuleMatchConditions && !bRuleMatch)
            {
                return false;
            }

            //If there is no 'Not in choices' rule then the value must be in choices
            //otherwise 'not in choices' requires no value be in choices.
            if (!IsValueNotInChoicesRuleCondition())
            {
                //If it doesn't contain these choices then no match.
                bool bHasRuleChoices;
                // When a 'Value is not in choices' condition exists, the choices were already
                // tested in reverse inside CheckRuleMatch, so this positive test is skipped. With
                // an empty choice list bHasRuleChoices is false and this stage passes.
                bool bChoiceMatch = CheckMatchChoices(sText, out bHasRuleChoices, out sError);
                if (bHasRuleChoices && !bChoiceMatch)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Evaluates up to three conditions joined by AND, stopping at the first that fails.
        /// Condition 2 runs only if condition 1 passed and RuleType2 is not 0, and condition 3
        /// likewise. RuleType1 acts as the switch: when it is 0, bHasRuleMatchConditions is false
        /// and neither later slot is looked at. Example: RuleType1 1 with value "AB" and RuleType2
        /// 3 with value "99" accept "ab-0099" and reject "ab-0100" with "Value must end with: 99".
        /// </summary>
        public bool CheckRuleMatches(string sText, int nScanSequence, out bool bHasRuleMatchConditions, out string sError)
        {
            sError = "";
            int nRuleType1 = GetValueAsInt("RuleType1");
            int nRuleType2 = GetValueAsInt("RuleType2");
            int nRuleType3 = GetValueAsInt("RuleType3");

            bHasRuleMatchConditions = (nRuleType1 != 0);
            if (!bHasRuleMatchConditions)
            {
                return false;
            }

            string sRuleValue1 = GetValue("RuleValue1");
            string sRuleValue2 = GetValue("RuleValue2");
            string sRuleValue3 = GetValue("RuleValue3");
            // Each CheckRuleMatch call overwrites sError, so the message left is the one from the
            // last condition evaluated, which is the failing one when the result is false.
            bool bMatch = CheckRuleMatch(sText, nRuleType1, sRuleValue1, nScanSequence, out sError);
            if (bMatch && nRuleType2 != 0)
            {
                bMatch = CheckRuleMatch(sText, nRuleType2, sRuleValue2, nScanSequence, out sError);
            }
            if (bMatch && nRuleType3 != 0)
            {
                bMatch = CheckRuleMatch(sText, nRuleType3, sRuleValue3, nScanSequence, out sError);
            }

            if (bMatch)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests sText against one condition code; the codes are the values in
        /// GetRuleTypeDbValueTranslation. Type 0 and reserved keywords return false, and an
        /// unrecognised nonzero code returns true. The text conditions 1, 2, 3 and 14 ignore case,
        /// while 4 compares exactly and is case-sensitive.
        /// </summary>
        public bool CheckRuleMatch(string sText, int nRuleType, string sRuleValue, int nScanSequence, out string sError)
        {
            sError = "";

            if (nRuleType == 0)
            {
                return false;
            }
            if (IsReservedBarcodeKeyword(sText))
            {
                return false;
            }

            // [CR], [LF], [CRLF] and [TAB] in the rule value become control characters before any
            // comparison, so a condition can look for a tab or a line break.
            sRuleValue = ReplaceValueTags(sRuleValue);
            // Both sides are converted to numbers up front for types 5 and 6;
            // Globals.StringToDouble decides what a non-numeric string turns into.
            double dText = Globals.StringToDouble(sText);
            double dRuleValue = Globals.StringToDouble(sRuleValue);

            switch (nRuleType)
            {
                //1 Starts with
                case 1:
                    // Example: value "ab" accepts "ABC-1" and rejects "X-AB". An empty rule value
                    // passes types 1, 2 and 3, because every string starts with, contains and ends
                    // with the empty string, and for the same reason fails type 14.
                    bool bStartsWith = sText.ToLower().StartsWith(sRuleValue.ToLower());
                    if (!bStartsWith)
                    {
                        sError = "Value must start with: " + sRuleValue;
                    }
                    return bStartsWith;

                //14 Does not start with
                case 14:
                    // Inverse of type 1: value "ab" rejects "ABC-1" with "Value must not start
                    // with: ab" and accepts "X-AB".
                    bool bStartsWith2 = sText.ToLower().StartsWith(sRuleValue.ToLower());
                    if (bStartsWith2)
                    {
                        sError = "Value must not start with: " + sRuleValue;
                    }
                    return !bStartsWith2;

                //2 Contains
                case 2:
                    // Case-insensitive substring test: value "-x" accepts "AB-X9".
                    bool bContains = sText.ToLower().Contains(sRuleValue.ToLower());
                    if (!bContains)
                    {
                        sError = "Value must contain: " + sRuleValue;
                    }
                    return bContains;

                //3 Ends with
                case 3:
                    bool bEndsWith = sText.ToLower().EndsWith(sRuleValue.ToLower());
                    if (!bEndsWith)
                    {
                        sError = "Value must end with: " + sRuleValue;
                    }
                    return bEndsWith;

                //4 Equal
                case 4:
                    // Exact ordinal comparison. The scan is not trimmed here, so a trailing space
                    // in text passed straight in makes it differ.
                    bool bEqual = (sText == sRuleValue);
                    if (!bEqual)
                    {
                        sError = "Value must be equal to: " + sRuleValue;
                    }
                    return bEqual;

                //5 Less than
                case 5:
                    // Numeric comparison: rule value "10" accepts "9.5" and rejects "10"; type 6
                    // below is the strict opposite.
                    bool bLessThan = (dText < dRuleValue);
                    if (!bLessThan)
                    {
                        sError = "Value must be less than: " + sRuleValue;
                    }
                    return bLessThan;

                //6 Greater than
                case 6:
                    bool bGreaterThan = (dText > dRuleValue);
                    if (!bGreaterThan)
                    {
                        sError = "Value must be greater than: " + sRuleValue;
                    }
                    return bGreaterThan;

                //7 Length Greater
                case 7:
                    // The comparison is greater than or equal: value "8" accepts "ABC12345"
                    // (length 8) and rejects "ABC1234" (length 7).
                    bool bLengthGtr = (sText.Length >= Globals.StringToLong(sRuleValue));
                    if (!bLengthGtr)
                    {
                        sError = "The character length must be greater than or equal to: '" + Globals.StringToLong(sRuleValue).ToString() + "'";
                    }
                    return bLengthGtr;

                //10 Length Less
                case 10:
                    // Strictly less: value "8" rejects an 8-character scan and accepts a
                    // 7-character one.
                    bool bLengthLess = (sText.Length < Globals.StringToLong(sRuleValue));
                    if (!bLengthLess)
                    {
                        sError = "The character length must be less than: '" + Globals.StringToLong(sRuleValue).ToString() + "'";
                    }
                    return bLengthLess;

                //8 Contains multiple values
                case 8:
                    // Splitting on the rule value gives more than one piece exactly when that
                    // separator occurs in the text: "A|B" with "|" gives two pieces and matches,
                    // "AB" gives one and fails. This case sets no sError. The same value later
                    // serves as the field separator, as returned by GetMultipleValuesSepString.
                    string[] Words = sText.Split(new string[] { sRuleValue }, StringSplitOptions.None);
                    return ((Words != null) && (Words.Length > 1));

                //9 JSON Structure
                case 9:
                    // Only checks that the whole scan parses as JSON, and the rule value is not
                    // used; a type 9 condition is also what makes
                    // CheckSetTimelogPropertyObjectValuesFromJson map JSON members to fields.
                    return Globals.IsJsonString(sText);

                //11 Regex expression
                case 11:
                    string sRegExError = "";
                    // The text with matches removed, which CheckRegexMatch writes into
                    // sRegExError, is dropped here; only the match result and any pattern error in
                    // sError are kept.
                    return CheckRegexMatch(sText, sRuleValue, out sRegExError, out sError);

                //12 Scan sequence is...
                case 12:
                    // Compares the caller's scan sequence number with the rule value; value 2
                    // matches only when the caller passes sequence 2.
                    bool bSeq = (nScanSequence == Globals.StringToLong(sRuleValue));
                    if (!bSeq)
                    {
                        sError = "Sequence expected: " + nScanSequence.ToString() + ", " + sRuleValue;
                    }
                    return bSeq;

                //13 Not in choices
                case 13:
                    // CheckMatchChoices returns true when the text is one of the choices, so this
                    // condition fails only when choices exist and the text is among them; with an
                    // empty choice list it passes.
                    bool bHasRuleChoices = false;
                    string sRuleChoicesError;
                    bool bNotInRuleChoices = CheckMatchChoices(sText, out bHasRuleChoices, out sRuleChoicesError);
                    if (bHasRuleChoices && bNotInRuleChoices)
                    {
                        sError = "Value must not be in choices";
                        return false;
                    }
                    return true;
            }

            return true;
        }

        /// <summary>
        /// True when any of the three condition slots holds type 13, which tells CheckMatch to skip
        /// its positive choice test. Unlike CheckRuleMatches, slots 2 and 3 are inspected even when
        /// slot 1 is 0.
        /// </summary>
        public bool IsValueNotInChoicesRuleCondition()
        {
            int nRuleType1 = GetValueAsInt("RuleType1");
            int nRuleType2 = GetValueAsInt("RuleType2");
            int nRuleType3 = GetValueAsInt("RuleType3");

            if (nRuleType1 == 13)
            {
                return true;
            }
            if (nRuleType2 == 13)
            {
                return true;
            }
            if (nRuleType3 == 13)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies each type 11 (regex) condition in slot order, each one removing its matches from
        /// the result of the previous one; slots of other types are skipped. Returns true if at
        /// least one pattern matched. Example: slot 1 pattern "^ID-" and slot 3 pattern "-X$" turn
        /// "ID-123-X" into "123". sError holds the error from the last regex attempted.
        /// </summary>
        public bool SubstituteAllRegexMatches(string sText, out string sAlteredText, out string sError)
        {
            sAlteredText = sText;
            sError = "";
            int nRuleType1 = GetValueAsInt("RuleType1");
            int nRuleType2 = GetValueAsInt("RuleType2");
            int nRuleType3 = GetValueAsInt("RuleType3");
            string sRuleValue1 = GetValue("RuleValue1");
            string sRuleValue2 = GetValue("RuleValue2");
            string sRuleValue3 = GetValue("RuleValue3");

            bool bMatch1 = false;
            bool bMatch2 = false;
            bool bMatch3 = false;

            if (nRuleType1 == 11)
            {
                // CheckRegexMatch sets sAlteredText to its input when nothing matches, so a
                // non-matching later slot still leaves the text with the earlier removals in
                // sAlteredText.
                bMatch1 = CheckRegexMatch(sText, sRuleValue1, out sAlteredText, out sError);
                if (bMatch1)
                {
                    sText = sAlteredText;
                }
            }

            if (nRuleType2 == 11)
            {
                bMatch2 = CheckRegexMatch(sText, sRuleValue2, out sAlteredText, out sError);
                if (bMatch2)
                {
                    sText = sAlteredText;
                }
            }

            if (nRuleType3 == 11)
            {
                bMatch3 = CheckRegexMatch(sText, sRuleValue3, out sAlteredText, out sError);
                if (bMatch3)
                {
                    sText = sAlteredText;
                }
            }

            return (bMatch1 || bMatch2 || bMatch3);
        }

        /// <summary>
        /// Only rules for which this is true take part in QueryMatches.
        /// </summary>
        public override bool IsActive()
        {
            return GetValueAsBool("Active");
        }

        /// <summary>
        /// Turns the bracket tags [CR], [LF], [CRLF] and [TAB] into the matching control
        /// characters, so rule values and separators typed as plain text can stand for line breaks
        /// and tabs. Example: "A[TAB]B" becomes A, a tab, then B. Null passes through unchanged.
        /// </summary>
        public string ReplaceValueTags(string sValue)
        {
            if (sValue != null)
            {
                sValue = sValue.Replace("[CR]", "\r");
                sValue = sValue.Replace("[LF]", "\n");
                sValue = sValue.Replace("[CRLF]", "\r\n");
                sValue = sValue.Replace("[TAB]", "\t");
            }
            return sValue;
        }

        /// <summary>
        /// Reports whether the trimmed text equals one of the comma-separated choices, ignoring
        /// case and the spaces around each choice. Example: choices "red, Green ,blue" accept "
        /// GREEN " and reject "gray". bHasRuleChoices is false for an empty or blank list, and the
        /// result is then false with no message. Empty text with choices present also returns false
        /// without a message.
        /// </summary>
        public bool CheckMatchChoices(string sText, out bool bHasRuleChoices, out string sError)
        {
            sError = "";
            string sRuleChoices = GetValue("RuleChoices").Trim();
            bHasRuleChoices = !string.IsNullOrEmpty(sRuleChoices);
            if (!bHasRuleChoices)
            {
                return false;
            }

            if (string.IsNullOrEmpty(sText))
            {
                return false;
            }

            // Text made only of spaces trims to empty here and can then equal an empty choice
            // coming from a list such as "a,,b".
            sText = sText.Trim();

            List<string> Choices = sRuleChoices.Split(',').ToList();
            for (int i = 0; i < Choices.Count; i++)
            {
                string sChoice = Choices[i];
                sChoice = sChoice.ToLower().Trim();
                if (string.Compare(sText, sChoice, true) == 0)
                {
                    return true;
                }
            }
            // The failure message repeats the whole choice list only when there are at most 50
            // entries; longer lists get a generic message.
            if (Choices.Count <= 50)
            {
                sError = "The value must be one of these choices: " + sRuleChoices;
            }
            else
            {
                sError = "The value is not in the specified list";
            }
            return false;
        }

        /// <summary>
        /// Rejects text containing a character class this rule forbids. It checks letters, digits,
        /// special characters, spaces, and then the above-zero requirement, stopping at the first
        /// violation with its message. Each Allow helper reads an inverted flag from RuleBits, so
        /// an empty RuleBits allows everything. Example: RuleBits "01" forbids digits only, so
        /// "ABC" passes and "AB1" fails with "Rule does not allow numbers.".
        /// </summary>
        public bool AllowCharacterChoices(string sText, out string sError)
        {
            sError = "";
            bool bResult = AllowAlphaChars();
            if (!bResult)
            {
                // Globals.HasAlphaChars and the other Has helpers decide which characters count as
                // each class.
                bool bHasAlpha = Globals.HasAlphaChars(sText);
                if (bHasAlpha)
                {
                    sError = "Rule does not allow letters (alpha characters).";
                    return false;
                }
            }

            bResult = AllowNumericChars();
            if (!bResult)
            {
                bool bHasNumeric = Globals.HasNumericChars(sText);
                if (bHasNumeric)
                {
                    sError = "Rule does not allow numbers.";
                    return false;
                }
            }

            bResult = AllowSpecialChars();
            if (!bResult)
            {
                bool bHasSpecial = Globals.HasSpecialChars(sText);
                if (bHasSpecial)
                {
                    sError = "Rule does not allow special characters (!@#$%^&*(), etc).";
                    return false;
                }
            }

            bResult = AllowSpacesChars();
            if (!bResult)
            {
                bool bHasSpaces = Globals.HasSpaceChars(sText);
                if (bHasSpaces)
                {
                    sError = "Rule does not allow spaces.";
                    return false;
                }
            }

            // With the zero flag set, the text must convert to a number above zero, so "0" and
            // "-5" fail; what a non-numeric text converts to is up to Globals.StringToDouble.
            bResult = AllowGtZero();
            if (!bResult)
            {
                double dScan = Globals.StringToDouble(sText);
                if (dScan <= 0)
                {
                    sError = "Rule requires values greater than 0.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports whether the same trimmed scan was stamped by AddRecentlyPerformed less than
        /// RECENTLY_PERFORMED_MS ago. Stamps live in GlobalVars.BarcodeRuleScansDictionary, so
        /// every BarcodeRuleSet sharing those GlobalVars sees them. Example: stamped at t = 0 ms, a
        /// repeat at 300 ms returns true; a repeat at 700 ms removes the stamp and returns false.
        /// Without GlobalVars the answer is false.
        /// </summary>
        public bool CheckRecentlyPerformed(string sScan)
        {
            if (GlobalVars == null)
            {
                return false;
            }

            sScan = sScan.Trim();
            if (string.IsNullOrEmpty(sScan))
            {
                return false;
            }

            DateTime LastScan;
            if (GlobalVars.BarcodeRuleScansDictionary.TryGetValue(sScan, out LastScan))
            {
                //Check elapsed time since last scan
                DateTime Now = DateTime.Now;
                TimeSpan Duration = Now - LastScan;
                if (Duration.TotalMilliseconds < RECENTLY_PERFORMED_MS)
                {
                    return true;
                }
                else
                {
                    // The expired stamp is removed at once, so the scan is treated as new until
                    // AddRecentlyPerformed stamps it again.
                    GlobalVars.BarcodeRuleScansDictionary.Remove(sScan);
                }
            }
            return false;
        }

        /// <summary>
        /// Stamps the trimmed scan with the current time, replacing any older stamp for the same
        /// text, then prunes every expired stamp so one-off scans do not pile up in the shared
        /// dictionary.
        /// </summary>
        public void AddRecentlyPerformed(string sScan)
        {
            if (GlobalVars == null)
            {
                return;
            }

            sScan = sScan.Trim();
            if (string.IsNullOrEmpty(sScan))
            {
                return;
            }

            DateTime LastScan;
            // Dictionary.Add throws for an existing key, so an older stamp for the same scan is
            // removed before the new one is added.
            if (GlobalVars.BarcodeRuleScansDictionary.TryGetValue(sScan, out LastScan))
            {
                GlobalVars.BarcodeRuleScansDictionary.Remove(sScan);
            }

            GlobalVars.BarcodeRuleScansDictionary.Add(sScan, DateTime.Now);
            RemoveOldRecentlyPerformedScans();
        }

        /// <summary>
        /// Drops every stamp older than RECENTLY_PERFORMED_MS. A stamp exactly at the limit
        /// survives here, because this uses &gt; while CheckRecentlyPerformed uses &lt;.
        /// </summary>
        protected void RemoveOldRecentlyPerformedScans()
        {
            if (GlobalVars == null)
            {
                return;
            }

            // The keys are copied first, because removing entries while enumerating the
            // dictionary's own key collection would throw.
            List<string> Keys = new List<string>(GlobalVars.BarcodeRuleScansDictionary.Keys);
            for (int i = 0; i < Keys.Count; i++)
            {
                string sScan = Keys[i];
                DateTime LastScan;
                if (GlobalVars.BarcodeRuleScansDictionary.TryGetValue(sScan, out LastScan))
                {
                    //Check elapsed time since last *direct* scan
                    DateTime Now = DateTime.Now;
                    TimeSpan Duration = Now - LastScan;
                    if (Duration.TotalMilliseconds > RECENTLY_PERFORMED_MS)
                    {
                        GlobalVars.BarcodeRuleScansDictionary.Remove(sScan);
                    }
                }
            }
        }

        /// <summary>
        /// Length of the repeat-scan window in milliseconds, shared by CheckRecentlyPerformed and
        /// RemoveOldRecentlyPerformedScans.
        /// </summary>
        private static int RECENTLY_PERFORMED_MS = 500;

        /// <summary>
        /// Static, so the test value and its result are shared by every BarcodeRuleSet instance
        /// rather than stored with a rule.
        /// </summary>
        public static string sTestValue = "";
        public static string sTestResults = "";
        /// <summary>
        /// Runs CheckMatch on a value typed into the Test value property with scan sequence 1, then
        /// stores a readable outcome in sTestResults for the read-only Test results property. A
        /// non-string argument reruns the test with the previous value. Only matching is tried; no
        /// action is performed.
        /// </summary>
        public string TestValueForMatch(object obj)
        {
            if (obj is string)
            {
                sTestValue = (string)obj;
            }

            string sError = "";
            if (CheckMatch(sTestValue, 1, out sError))
            {
                sTestResults = "Rule matched!";
            }
            else
            {
                sTestResults = "No match. " + sError;
            }

            return sTestResults;
        }

        //-------------------------------------------------------------------
        //RuleType - Values and Choices

        public static Dictionary<string, string> GetRuleTypeDbValueTranslation()
        {
            // Maps display text to the condition code stored in RuleType1-3; these codes are the
            // case labels in CheckRuleMatch. Codes 14, 10 and 13 sit beside related entries rather
            // than in numeric order.
            Dictionary<string, string> Translations = new Dictionary<string, string>
            {
                {"None", "0"},
                {"Starts with", "1"},
                {"Does not start with", "14" },
                {"Contains", "2"},
                {"Ends with", "3"},
                {"Equal to", "4"},
                {"Less than", "5"},
                {"Greater than", "6"},
                {"Character Length Greater Or Equal", "7"},
                {"Character Length Less Than", "10" },
                {"Value is not in choices", "13"},
                {"Regex expression", "11"},
                {"Contains multiple values", "8"},
                {"JSON Structure", "9"},
                {"Scan sequence", "12"},
            };
            return Translations;
        }

        /// <summary>
        /// Wraps each translation as a TreeListItem of display text and stored code; SetRuleType1-3
        /// read the code back through TreeListItem.Value.
        /// </summary>
        public static TypeConverter.StandardValuesCollection GetRuleTypeChoices()
        {
            Dictionary<string, string> Translations = GetRuleTypeDbValueTranslation();
            List<TreeListItem> WLItems = new List<TreeListItem>();
            foreach (string sName in Translations.Keys)
            {
                string sValue = Translations[sName];
                WLItems.Add(new TreeListItem(sName, sValue));
            }
            TypeConverter.StandardValuesCollection StandardValuesCollection = new TypeConverter.StandardValuesCollection(WLItems);
            return StandardValuesCollection;
        }

        /// <summary>
        /// Display text for the stored code, with "None" as the fallback passed to
        /// GetItemChoiceAsText.
        /// </summary>
        public string GetRuleType1AsText()
        {
            return GetItemChoiceAsText(GetRuleTypeChoices(), "RuleType1", "None");
        }

        public string GetRuleType2AsText()
        {
            return GetItemChoiceAsText(GetRuleTypeChoices(), "RuleType2", "None");
        }

        public string GetRuleType3AsText()
        {
            return GetItemChoiceAsText(GetRuleTypeChoices(), "RuleType3", "None");
        }

        /// <summary>
        /// Accepts a TreeListItem from the combo, whose Value is the code, or a raw string. Any
        /// other non-null type writes the current value back unchanged, and null does nothing.
        /// </summary>
        public void SetRuleType1(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sItem = GetValue("RuleType1");
            if (obj is TreeListItem) {
                sItem = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sItem = (string)obj;
			}

            SetValue("RuleType1", sItem);
        }

        /// <summary>
        /// Same input handling as SetRuleType1, for the second condition slot.
        /// </summary>
        public void SetRuleType2(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sItem = GetValue("RuleType2");
            if (obj is TreeListItem)
            {
                sItem = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sItem = (string)obj;
            }

            SetValue("RuleType2", sItem);
        }

        /// <summary>
        /// Same input handling as SetRuleType1, for the third condition slot.
        /// </summary>
        public void SetRuleType3(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sItem = GetValue("RuleType3");
            if (obj is TreeListItem)
            {
                sItem = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sItem = (string)obj;
            }

            SetValue("RuleType3", sItem);
        }

        //-------------------------------------------------------------------

        //0-None, 1-Run Script, 2-Create Timelog, 3-Toggle Timer, 4-Create Inventory
        public static Dictionary<string, string> GetActionTypeDbValueTranslation()
        {
            // Codes are the case labels in PerformAction; 5 through 9 go beyond the list in the
            // comment above and are not in numeric order here.
            Dictionary<string, string> Translations = new Dictionary<string, string>()
            {
                {"None", "0"},
                {"Run script", "1"},
                {"Toggle timer", "3"},
                {"Create time log", "2"},
                {"Create project", "5"},
                {"Create subproject", "6"},
                {"Create project task", "7"},
                {"Create inventory", "4"},
                {"Duplicate project", "8" },
                {"Required scan before start", "9" },
            };
            return Translations;
        }

        /// <summary>
        /// Builds the Perform action combo items as TreeListItems of display text and stored code.
        /// </summary>
        public static TypeConverter.StandardValuesCollection GetActionTypeChoices()
        {
            Dictionary<string, string> Translations = GetActionTypeDbValueTranslation();
            List<TreeListItem> WLItems = new List<TreeListItem>();
            foreach (string sName in Translations.Keys)
            {
                string sValue = Translations[sName];
                WLItems.Add(new TreeListItem(sName, sValue));
            }
            TypeConverter.StandardValuesCollection StandardValuesCollection = new TypeConverter.StandardValuesCollection(WLItems);
            return StandardValuesCollection;
        }

        public string GetActionTypeAsText()
        {
            return GetItemChoiceAsText(GetActionTypeChoices(), "ActionType", "None");
        }

        public int GetActionType()
        {
            return GetValueAsInt("ActionType");
        }

        /// <summary>
        /// Decides whether GetPropertyDescriptors adds the Run script property.
        /// </summary>
        public bool IsActionTypeRunScript()
        {
            return (GetValueAsInt("ActionType") == 1);
        }

        /// <summary>
        /// Decides whether the Duplicate property is shown and whether project choices are offered
        /// for it.
        /// </summary>
        public bool IsActionTypeDuplicate()
        {
            return (GetValueAsInt("ActionType") == 8);
        }

        /// <summary>
        /// Same input handling as the condition setters: TreeListItem value, raw string, or the
        /// current value for other types.
        /// </summary>
        public void SetActionType(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sItem = GetValue("ActionType");
            if (obj is TreeListItem)
            {
                sItem = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sItem = (string)obj;
            }

            SetValue("ActionType", sItem);
        }

        public string GetActionValue()
        {
            return GetValue("ActionValue");
        }

        public string GetActionField()
        {
            return GetValue("ActionField");
        }

        /// <summary>
        /// Accepts plain text or the MultilineRecordsetTextProperty returned for
        /// ActionFieldList_Property; any other type, including null, leaves the column unchanged.
        /// </summary>
        public void SetActionFieldList(object obj)
        {
            string sValue = obj as string;
            if (sValue != null)
            {
                SetValue("ActionFieldList", sValue);
                return;
            }

            MultilineRecordsetTextProperty TextProperty = obj as MultilineRecordsetTextProperty;
            if (TextProperty != null)
            {
                SetValue("ActionFieldList", TextProperty.GetValue());
                return;
            }
        }

        public string GetActionQueryId()
        {
            return GetValue("ActionQueryID");
        }

        public string GetActionDuplicateId()
        {
            return GetValue("ActionDuplicateID");
        }

        /// <summary>
        /// Turns the stored source project id into a name for display; an empty id, or an id that
        /// GetRecordSetFromIdOnly cannot load, gives an empty string.
        /// </summary>
        public string GetActionDuplicateName()
        {
            string sProjectId = GetActionDuplicateId();
            if (string.IsNullOrEmpty(sProjectId))
            {
                return "";
            }
            BaseDataSet Project = GetRecordSetFromIdOnly(sProjectId, true);
            if (Project == null)
            {
                return "";
            }

            return Project.GetName();
        }

        /// <summary>
        /// Same TreeListItem or string handling as the other setters; the id is stored without
        /// further checks.
        /// </summary>
        public void SetActionDuplicateId(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sActionDuplicateID = GetValue("ActionDuplicateID");
            if (obj is TreeListItem)
            {
                sActionDuplicateID = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sActionDuplicateID = (string)obj;
            }

            SetValue("ActionDuplicateID", sActionDuplicateID);
        }

        /// <summary>
        /// Stores the chosen source project id through SetActionDuplicateId.
        /// </summary>
        public void SetActionDuplicateIdUpdate(object obj)
        {
            string sOldActionDuplicateID = GetValue("ActionDuplicateID");

            SetActionDuplicateId(obj);

            string sNewActionDuplicateID = GetValue("ActionDuplicateID");
        }

        /// <summary>
        /// ActionContinueProc is a plain boolean column; QueryMatchesAndPerformActions reports it
        /// to its caller as bContinueProcessingScans.
        /// </summary>
        public bool GetContinueProcessingScans()
        {
            return GetValueAsBool("ActionContinueProc");
        }

        /// <summary>
        /// ActionContinueRules is an integer bit set addressed by 1-based position: position 1
        /// (mask 1) continues with later rules, and position 2 (mask 2) allows several running
        /// timers. Example: a stored 3 has both on, and the default 1 has only continue-rules on.
        /// </summary>
        public bool GetActionProcessingBit(int nBit)
        {
            int nAction = GetValueAsInt("ActionContinueRules");
            nBit--;
            nBit = (1 << nBit);
            bool bOn = ((nAction & nBit) != 0);
            return bOn;
        }

        /// <summary>
        /// Sets or clears one position and writes the whole integer back, leaving the other bits as
        /// they were; with a stored 1, turning position 2 on gives 3 and turning position 1 off
        /// gives 0.
        /// </summary>
        public void SetActionProcessingBit(int nBit, bool bOn)
        {
            int nAction = GetValueAsInt("ActionContinueRules");
            nBit--;
            nBit = (1 << nBit);
            if (bOn)
            {
                nAction |= nBit;
            }
            else
            {
                nAction &= ~nBit;
            }

            SetValue("ActionContinueRules", nAction);
        }

        /// <summary>
        /// Read by PerformActionToggleTimer; when off, starting a timer first stops the user's
        /// other timers.
        /// </summary>
        public bool GetAllowMultipleTimers()
        {
            return GetActionProcessingBit(2);
        }
        /// <summary>
        /// Read by QueryMatchesAndPerformActions to decide whether later matching rules still run
        /// after this one.
        /// </summary>
        public bool GetContinueProcessingRules()
        {
            return GetActionProcessingBit(1);
        }

        //1 ALPHA
        //2 NUMERIC 
        //4 SPECIAL
        //8 SPACES
        //16 ZERO
        private bool AllowAlphaChars()
        {
            // The Get Bit helpers return the strings "true" and "false" that the property grid
            // shows, so each Allow method converts them back with Globals.StringToBool.
            return Globals.StringToBool(GetRuleAlphaBit());
        }

        private bool AllowNumericChars()
        {
            return Globals.StringToBool(GetRuleNumericBit());
        }

        private bool AllowSpecialChars()
        {
            return Globals.StringToBool(GetRuleSpecialBit());
        }

        private bool AllowSpacesChars()
        {
            return Globals.StringToBool(GetRuleSpacesBit());
        }

        private bool AllowGtZero()
        {
            return Globals.StringToBool(GetRuleGtZeroBit());
        }

        /// <summary>
        /// RuleBits stores disallow flags, where '1' at a position forbids that class, so "true"
        /// (allowed) comes back when the position is not set. Positions: 1 letters, 2 digits, 3
        /// special characters, 4 spaces, 5 the above-zero requirement.
        /// </summary>
        private string GetRuleAlphaBit()
        {
            if (!GetRuleBit(1))
            {
                return "true";
            }
            return "false";
        }

        private string GetRuleNumericBit()
        {
            if (!GetRuleBit(2))
            {
                return "true";
            }
            return "false";
        }

        private string GetRuleSpecialBit()
        {
            if (!GetRuleBit(3))
            {
                return "true";
            }
            return "false";
        }

        private string GetRuleSpacesBit()
        {
            if (!GetRuleBit(4))
            {
                return "true";
            }
            return "false";
        }

        private string GetRuleGtZeroBit()
        {
            if (!GetRuleBit(5))
            {
                return "true";
            }
            return "false";
        }

        /// <summary>
        /// RuleBits is a string of '0' and '1' characters indexed from 1, not a number. An empty
        /// string, or a position past its end, reads as off. Example: "0101" has positions 2 and 4
        /// on and position 5 off.
        /// </summary>
        private bool GetRuleBit(int nBit)
        {
            string sRuleBits = GetValue("RuleBits");
            if (string.IsNullOrEmpty(sRuleBits)) {
                return false;
            }
            nBit--;
            if (nBit > sRuleBits.Length - 1)
            {
                return false;
            }
            return (sRuleBits[nBit] == '1');
        }

        /// <summary>
        /// Same positional reading for RuleRequireBits, where '1' means the scan or timer state is
        /// required. Positions: 1 user, 2 project, 3 project task, 5 subproject, 6 inventory, 7
        /// timer running, 8 timer not running.
        /// </summary>
        private bool GetRuleRequireBit(int nBit)
        {
            string sRuleRequireBits = GetValue("RuleRequireBits");
            if (string.IsNullOrEmpty(sRuleRequireBits))
            {
                return false;
            }
            nBit--;
            if (nBit > sRuleRequireBits.Length - 1)
            {
                return false;
            }
            return (sRuleRequireBits[nBit] == '1');
        }

        /// <summary>
        /// The setters receive the allowed state; SetRuleBit stores its inverse.
        /// </summary>
        private void SetRuleAlphaBit(bool bOn)
        {
            SetRuleBit(1, bOn);
        }

        private void SetRuleNumericBit(bool bOn)
        {
            SetRuleBit(2, bOn);
        }

        private void SetRuleSpecialBit(bool bOn)
        {
            SetRuleBit(3, bOn);
        }

        private void SetRuleSpacesBit(bool bOn)
        {
            SetRuleBit(4, bOn);
        }

        private void SetRuleGtZeroBit(bool bOn)
        {
            SetRuleBit(5, bOn);
        }

        //1 User
        //2 Project
        //3 Task
        private string GetRuleRequireUserBit()
        {
            // Unlike the Allow helpers, the require helpers are not inverted: "true" means the
            // flag is set.
            if (!GetRuleRequireBit(1))
            {
                return "false";
            }
            return "true";
        }

        private string GetRuleRequireProjectBit()
        {
            if (!GetRuleRequireBit(2))
            {
                return "false";
            }
            return "true";
        }

        private string GetRuleRequireSubprojectBit()
        {
            // Subproject uses position 5, which is the position CheckRequiredScans tests for a
            // subproject scan.
            if (!GetRuleRequireBit(5))
            {
                return "false";
            }
            return "true";
        }

        private string GetRuleRequireProjectTaskBit()
        {
            if (!GetRuleRequireBit(3))
            {
                return "false";
            }
            return "true";
        }

        private void SetRuleRequireUserBit(bool bOn)
        {
            SetRuleRequireBit(1, bOn);
        }

        private void SetRuleRequireProjectBit(bool bOn)
        {
            SetRuleRequireBit(2, bOn);
        }

        private void SetRuleRequireSubprojectBit(bool bOn)
        {
            SetRuleRequireBit(5, bOn);
        }

        private void SetRuleRequireProjectTaskBit(bool bOn)
        {
            SetRuleRequireBit(3, bOn);
        }

        private string GetRuleRequireInventoryBit()
        {
            // The inventory flag at position 6 has no property of its own in
            // GetPropertyObjectValue; it is edited through the Require scans check list.
            if (!GetRuleRequireBit(6))
            {
                return "false";
            }
            return "true";
        }

        private void SetRuleRequireInventoryBit(bool bOn)
        {
            SetRuleRequireBit(6, bOn);
        }

        private string GetRuleRequireTimerRunningBit()
        {
            if (!GetRuleRequireBit(7))
            {
                return "false";
            }
            return "true";
        }

        private void SetRuleRequireTimerRunningBit(bool bOn)
        {
            SetRuleRequireBit(7, bOn);
        }

        private string GetRuleRequireTimerNotRunningBit()
        {
            if (!GetRuleRequireBit(8))
            {
                return "false";
            }
            return "true";
        }

        private void SetRuleRequireTimerNotRunningBit(bool bOn)
        {
            SetRuleRequireBit(8, bOn);
        }

        /// <summary>
        /// Builds the check-list items in display order. Each item carries its RuleRequireBits
        /// position as the item value and is checked from the stored flag; SetRequireScansCheckList
        /// reads IntValue back as that position.
        /// </summary>
        public List<TreeListItem> GetRuleRequireFlagsItemList()
        {
            List<TreeListItem> Items = new List<TreeListItem>();
            AddRuleRequireFlagItem(Items, "Require User scan", 1);
            AddRuleRequireFlagItem(Items, "Require Project scan", 2);
            AddRuleRequireFlagItem(Items, "Require Subproject scan", 5);
            AddRuleRequireFlagItem(Items, "Require Project Task scan", 3);
            AddRuleRequireFlagItem(Items, "Require Inventory scan", 6);
            AddRuleRequireFlagItem(Items, "Require running timer", 7);
            AddRuleRequireFlagItem(Items, "Require timer not running", 8);
            return Items;
        }

        private void AddRuleRequireFlagItem(List<TreeListItem> Items, string sName, int nBit)
        {
            bool bIsOn = GetRuleRequireBit(nBit);
            TreeListItem Item = new TreeListItem(sName, nBit);
            Item.Checked = bIsOn;
            Items.Add(Item);
        }

        /// <summary>
        /// The summary text counts checked items, giving for example "1 Requirement" or "3
        /// Requirements".
        /// </summary>
        public CheckListProperty GetRequireScansCheckList()
        {
            List<TreeListItem> Items = GetRuleRequireFlagsItemList();
            int nNumItemsChecked = Items.Count(i => i.Checked);
            string sName = nNumItemsChecked.ToString() + " Requirement" + ((nNumItemsChecked != 1) ? "s" : "");
            CheckListProperty CheckList = new CheckListProperty("Require scans before this rule", sName, Items);
            return CheckList;
        }

        /// <summary>
        /// Accepts a CheckListProperty, a list of items, or a comma-separated string of positions
        /// with an optional "CSV_VALUE:" prefix. For a string, every known flag starts unchecked
        /// and each listed value checks the item FindItemByValue returns, so flags left out of the
        /// list are turned off. Example: from the default "1", if FindItemByValue finds items 1 and
        /// 7 for "CSV_VALUE:1,7", position 7 is padded in and set and "1000001" is stored.
        /// </summary>
        public void SetRequireScansCheckList(object obj)
        {
            bool bIsString = false;
            if (obj is string)
            {
                obj = ((string)obj).Replace("CSV_VALUE:", "");
                bIsString = true;
            }
            List<TreeListItem> Items = null;
            if (obj is CheckListProperty)
            {
                Items = ((CheckListProperty)obj).Items;
            }
            else if (obj is List<TreeListItem>)
            {
                Items = obj as List<TreeListItem>;
            }
            else if (bIsString)
            {
                Items = GetRuleRequireFlagsItemList();
                TreeListItem.UncheckAllItems(Items);
                string[] ArrayValues = ((string)obj).Split(',');
                foreach (string sValue in ArrayValues)
                {
                    TreeListItem Item = TreeListItem.FindItemByValue(Items, sValue);
                    if (Item != null)
                    {
                        Item.Checked = true;
                    }
                }
            }

            // Any other type, or an empty item list, leaves the stored flags unchanged.
            if ((Items == null) || (Items.Count == 0))
            {
                return;
            }

            foreach (TreeListItem Item in Items)
            {
                bool bIsOn = Item.Checked;
                int nBit = Item.IntValue;
                SetRuleRequireBit(nBit, bIsOn);
            }
        }

        /// <summary>
        /// bOn means allowed, which is stored as '0'. A position past the end already reads as
        /// allowed, so allowing it there changes nothing. Otherwise the string is padded with '0'
        /// up to the position and that one character is replaced. Example: "10" with position 4
        /// forbidden pads to "1000" and becomes "1001".
        /// </summary>
        private void SetRuleBit(int nBit, bool bOn)
        {
            string sRuleBits = GetValue("RuleBits");
            string sNewBit = (bOn) ? "0" : "1";
            nBit--;
            if (nBit > sRuleBits.Length - 1)
            {
                if (bOn)
                {
                    return;
                }
            }
            for(int i = sRuleBits.Length; i <= nBit; i++)
            {
                sRuleBits += "0";
            }
            sRuleBits = sRuleBits.Substring(0, nBit) + sNewBit + sRuleBits.Substring(nBit + 1, sRuleBits.Length - nBit - 1);
            SetValue("RuleBits", sRuleBits);
        }

        /// <summary>
        /// Same layout with the plain meaning, where '1' means required; clearing a position past
        /// the end is skipped because it already reads as off. Example: "1" with position 3 turned
        /// on pads to "100" and becomes "101".
        /// </summary>
        private void SetRuleRequireBit(int nBit, bool bOn)
        {
            string sRuleBits = GetValue("RuleRequireBits");
            string sNewBit = (bOn) ? "1" : "0";
            nBit--;
            if (nBit > sRuleBits.Length - 1)
            {
                if (!bOn)
                {
                    return;
                }
            }
            for (int i = sRuleBits.Length; i <= nBit; i++)
            {
                sRuleBits += "0";
            }
            sRuleBits = sRuleBits.Substring(0, nBit) + sNewBit + sRuleBits.Substring(nBit + 1, sRuleBits.Length - nBit - 1);
            SetValue("RuleRequireBits", sRuleBits);
        }

        //--------------------------------------------------------------

        public void SetRuleChoices(object obj)
        {
            // Same input handling as SetActionFieldList, for the choice list shown as a multi-line
            // text property.
            string sValue = obj as string;
            if (sValue != null)
            {
                SetValue("RuleChoices", sValue);
                return;
            }

            MultilineRecordsetTextProperty TextProperty = obj as MultilineRecordsetTextProperty;
            if (TextProperty != null)
            {
                SetValue("RuleChoices", TextProperty.GetValue());
                return;
            }
        }

        //--------------------------------------------------------------

        public string GetActionScriptName()
        {
            // Script name for display; empty when GetScriptSet returns null for the stored id.
            string sScriptId = GetValue("ActionScriptID");
            ScriptSet Script = GetScriptSet(sScriptId, false);
            if (Script == null)
            {
                return "";
            }
            return Script.GetValue("Name");
        }

        public string GetActionScriptId()
        {
            return GetValue("ActionScriptID");
        }

        /// <summary>
        /// Takes a TreeListItem or string like the other setters, but a selection meaning no script
        /// is stored as an empty string. That covers an empty id, the script set's sAllItems or
        /// sNoItems marker, or "none" in any case. RunActionScript and the Run script menu command
        /// both treat an empty id as no script.
        /// </summary>
        public void SetActionScriptId(object obj)
        {
            if (obj == null)
            {
                return;
            }

            string sActionScriptID = GetValue("ActionScriptID");
            if (obj is TreeListItem)
            {
                sActionScriptID = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sActionScriptID = (string)obj;
            }
            // A new ScriptSet is created here to read its sAllItems and sNoItems marker values.
            ScriptSet Script = new ScriptSet(GlobalVars);
            if (string.IsNullOrEmpty(sActionScriptID) || sActionScriptID == Script.sAllItems || sActionScriptID == Script.sNoItems || sActionScriptID.ToLower() == "none")
            {
                SetValue("ActionScriptID", "");
            }
            else
            {
                SetValue("ActionScriptID", sActionScriptID);
            }
        }

        /// <summary>
        /// Stores the id through SetActionScriptId; when the new id differs from the old one
        /// ignoring case, the new script is looked up with GetScriptSet.
        /// </summary>
        public void SetActionScriptIdUpdate(object obj)
        {
            string sOldActionScript = GetValue("ActionScriptID");

            SetActionScriptId(obj);

            string sNewActionScript = GetValue("ActionScriptID");

            if (string.Compare(sOldActionScript, sNewActionScript, true) != 0)
            {
                ScriptSet ActionScript = GetScriptSet(sNewActionScript, false);
            }
        }

        /// <summary>
        /// Loads the rule's script by id and runs it. The result is the script's returned text, or
        /// "Script: &lt;name&gt;" when Run returns nothing, or an empty string when no id is set or
        /// QueryById finds no script. The rule's ActionValue, ActionField, ActionQueryID and the
        /// scan are handed over through the script's temporary user-data slots 1 to 4, and slot 5
        /// is cleared. Both optional parameters may be null; the Run script menu command passes
        /// neither.
        /// </summary>
        public string RunActionScript(string sScan,  TaskSet TimelogWithDefaults = null, Dictionary<string, string> ScansDictionary = null)
        {
            string sScriptId = GetActionScriptId();
            if (string.IsNullOrEmpty(sScriptId))
            {
                return "";
            }

            ScriptSet ScriptSet = new ScriptSet(GlobalVars);
            if (ScriptSet.QueryById(sScriptId) == 0)
            {
                return "";
            }

            string sName = ScriptSet.GetValue("Name");
            ScriptSet.sScriptTempUserData1 = GetActionValue();
            ScriptSet.sScriptTempUserData2 = GetActionField();
            ScriptSet.sScriptTempUserData3 = GetActionQueryId();
            ScriptSet.sScriptTempUserData4 = sScan;
            ScriptSet.sScriptTempUserData5 = "";

            ScriptSet.SetupScriptFromRecordset(TimelogWithDefaults);
            ScriptSet.SetScriptTempVarsFromScanDictionary(ScansDictionary);
            string sError = ScriptSet.Run();
            if (string.IsNullOrEmpty(sError))
            {
                sError = "Script: " + sName;
            }
            return sError;
        }

        /// <summary>
        /// Returns the raw value of the first 'Contains multiple values' (type 8) condition,
        /// searching slots 1 to 3 in turn, or "," when there is none. Callers run ReplaceValueTags
        /// on it, so a value of "[TAB]" splits on tabs.
        /// </summary>
        public string GetMultipleValuesSepString()
        {
            int nRuleType1 = GetValueAsInt("RuleType1");
            int nRuleType2 = GetValueAsInt("RuleType2");
            int nRuleType3 = GetValueAsInt("RuleType3");

            //Multiple values:
            if (nRuleType1 == 8)
            {
                return GetValue("RuleValue1");
            }
            if (nRuleType2 == 8)
            {
                return GetValue("RuleValue2");
            }
            if (nRuleType3 == 8)
            {
                return GetValue("RuleValue3");
            }

            return ",";
        }

        /// <summary>
        /// Picks the handler for this rule's ActionType. Each handler checks CheckRequiredScans and
        /// its own type code again, and most set sScan to the substituted value. Only the
        /// toggle-timer handler can set the timer flags, and only type 9 touches NewPropertyValues.
        /// Type 0 or an unknown code returns false with an explanatory sError, and an exception
        /// becomes false with its message and stack trace in sError.
        /// </summary>
        public bool PerformAction(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, out string sResult, out bool bTimerStarted, out bool bTimerStopped, ref List<RecordsetPropertyValue> NewPropertyValues, out string sError)
        {
            sError = "";
            sResult = "";
            bTimerStarted = false;
            bTimerStopped = false;

            string sName = GetName();
            try
            {
                int nActionType = GetActionType();
                switch (nActionType)
                {
                    case 1:
                        return PerformActionRunScript(ref sScan, TimelogWithDefaults, ScansDictionary, out sResult, out bTimerStarted, out bTimerStopped, out sError);
                    case 2:
                        return PerformActionCreateTimeLog(ref sScan, TimelogWithDefaults, ScansDictionary, out sResult, out bTimerStarted, out bTimerStopped, out sError);
                    case 3:
                        return PerformActionToggleTimer(ref sScan, TimelogWithDefaults, ScansDictionary, out sResult, out bTimerStarted, out bTimerStopped, out sError);
                    case 4:
                        return PerformActionCreateInventory(ref sScan, TimelogWithDefaults, ScansDictionary, out sResult, out sError);
                    case 5:
                        return PerformActionCreateProject(ref sScan, TimelogWithDefaults, ScansDictionary, out sResult, out sError);
                    case 6:
                        return PerformActionCreateSubproject(ref sScan, TimelogWithDefaults, ScansDictionary, out sResult, out sError);
                    case 7:
                        return PerformActionCreateProjectTask(ref sScan, TimelogWithDefaults, ScansDictionary, out sResult, out sError);
                    case 8:
                        return PerformActionDuplicateProject(ref sScan, TimelogWithDefaults, ScansDictionary, out sResult, out sError);
                    case 9:
                        return PerformActionRequiredScanBeforeStart(ref sScan, TimelogWithDefaults, ScansDictionary, ref NewPropertyValues, out sResult, out sError);
                    default:
                        if (nActionType > 0)
                        {
                            sError = "Unknown barcode rule type: " + sName + "Type: " + nActionType.ToString();
                        }
                        else
                        {
                            sError = "Barcode rule has no action to perform: " + sName;
                        }
                        return false;
                }
            }
            catch (System.Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Checks the required scans, confirms a script is set, runs it through RunActionScript and
        /// returns true whatever text the script returned; once the checks pass, a script that
        /// GetScriptSet cannot find is the only failure. sResult is ActionStatus when set,
        /// otherwise the script's text. sScan is not changed.
        /// </summary>
        public bool PerformActionRunScript(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, out string sResult, out bool bTimerStarted, out bool bTimerStopped, out string sError)
        {
            sError = "";
            sResult = "";
            bTimerStarted = false;
            bTimerStopped = false;

            try
            {
                if (!CheckRequiredScans(ScansDictionary, out sError))
                {
                    return false;
                }

                int nActionType = GetActionType();
                if (nActionType != 1)
                {
                    return false;
                }

                string sActionStatus = GetValue("ActionStatus");
                string sActionEmail = GetValue("ActionEmail");

                // The time is converted to the user's time zone and used only in the email body.
                DateTime CurrentTime = ConvertDateWithUserTimeZone(DateTime.Now, false);
                string sCurrentUserTime = CurrentTime.ToShortDateString() + " " + CurrentTime.ToLongTimeString();

                string sScriptId = GetValue("ActionScriptID");
                ScriptSet Script = GetScriptSet(sScriptId, false);
                if (Script == null)
                {
                    sError = "No script specified for this barcode rule!";
                    return false;
                }
                string sScriptName = Script.GetName();
                string sScriptError = RunActionScript(sScan, TimelogWithDefaults, ScansDictionary);

                // A configured status message replaces the script's output text as the result
                // shown to the caller.
                sResult = sActionStatus;
                if (string.IsNullOrEmpty(sActionStatus))
                {
                    sResult = sScriptError;
                }

                // A non-empty ActionEmail queues a message through EmailOutboxSet.AddToOutbox with
                // the logged-in user's id and email. The result text then notes whether queuing
                // succeeded; sEmailError is not passed on.
                if (!string.IsNullOrEmpty(sActionEmail))
                {
                    string sEmailError = "";
                    string sSubject = "Barcode rule: " + GetName();
                    string sMessage = "A barcode rule was scanned " + sCurrentUserTime + "\r\n\r\n" +
                                        "Name: " + GetName() + "\r\n" +
                                        "Action: Script run: " + sScriptName;
                    EmailOutboxSet EmailOutboxSet = new EmailOutboxSet(GlobalVars);
                    bool bResult = EmailOutboxSet.AddToOutbox(GlobalVars.UserLogin.sUserId, sActionEmail, GlobalVars.UserLogin.sEmail, sActionEmail, sSubject, sMessage, "", "Barcode rule", out sEmailError);
                    sResult = sResult + ((bResult) ? ", email sent" : ", email failed to send");
                }

                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Creates a zero-length time log for the user from TimelogWithDefaults, or else the
        /// logged-in user, with start and end both set to now in the user's time zone and EntryType
        /// "3". Project, category, task, text, location and device defaults are copied, then fields
        /// are filled from the value. The value is ActionValue after tag replacement, or the scan
        /// when ActionValue is empty, and it replaces sScan for the caller. Failure comes from the
        /// required scans, a wrong type, record creation or an exception.
        /// </summary>
        public bool PerformActionCreateTimeLog(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, out string sResult, out bool bTimerStarted, out bool bTimerStopped, out string sError)
        {
            sError = "";
            sResult = "";
            bTimerStarted = false;
            bTimerStopped = false;

            try
            {
                if (!CheckRequiredScans(ScansDictionary, out sError))
                {
                    return false;
                }

                int nActionType = GetActionType();
                if (nActionType != 2)
                {
                    return false;
                }

                string sValue = GetActionValue();
                if (string.IsNullOrEmpty(sValue))
                {
                    sValue = sScan;
                }
                // Example: ActionValue "REGEX(^0+)" with scan "000123" makes sValue "123";
                // ActionValue "[SCAN]" makes it the trimmed scan.
                CheckReplaceValueTags(sScan, ref sValue);
                string sActionStatus = GetValue("ActionStatus");
                string sActionEmail = GetValue("ActionEmail");

                //Create new time log using defaults supplied
                string sUserId = GlobalVars.UserLogin.sUserId;
                string sUsername = GlobalVars.UserLogin.sUsername;
                if (TimelogWithDefaults != null)
                {
                    sUserId = TimelogWithDefaults.GetUserId();
                    sUsername = TimelogWithDefaults.GetUserName();
                }
                TaskSet Timelog = new TaskSet(GlobalVars);
                // CreateRecord returns the new GUID; an empty or null result fails the action
                // before sScan is changed.
                string sGuid = Timelog.CreateRecord();
                if ((sGuid == null) || (sGuid.Length == 0))
                {
                    sError = "Error: Failed to create time log record!";
                    return false;
                }
                // From here sScan is the substituted value, so the field splitting below and the
                // caller both work with it rather than the raw scan.
                sScan = sValue;
                DateTime CurrentTime = Timelog.ConvertDateWithUserTimeZone(DateTime.Now, false);
                string sCurrentUserTime = CurrentTime.ToShortDateString() + " " + CurrentTime.ToLongTimeString();
                Timelog.SetValue("Username", sUsername);
                Timelog.SetValue("UserID", sUserId);
                Timelog.SetValue("Desc", "Barcode rule: " + GetName());
                Timelog.SetValue("StartTime", sCurrentUserTime);
                Timelog.SetValue("EndTime", sCurrentUserTime);
                Timelog.SetValue("EntryType", "3");
                // Defaults are applied before the scan values, so fields filled from the scan
                // afterwards replace them.
                if (TimelogWithDefaults != null)
                {
                    Timelog.SetUserIdUpdate(TimelogWithDefaults.GetUserId());
                    Timelog.SetProjectIdUpdate(TimelogWithDefaults.GetProjectId());
                    Timelog.SetCategoryIdUpdate(TimelogWithDefaults.GetCategoryId());
                    Timelog.SetProjectTaskIdUpdate(TimelogWithDefaults.GetProjectTaskId());
                    Timelog.SetValue("UserText1", TimelogWithDefaults.GetValue("UserText1"));
                    Timelog.SetValue("UserText2", TimelogWithDefaults.GetValue("UserText2"));
                    Timelog.SetValue("UserText3", TimelogWithDefaults.GetValue("UserText3"));
                    Timelog.SetValue("Location", TimelogWithDefaults.GetValue("Location"));
                    Timelog.SetValue("Device", TimelogWithDefaults.GetValue("Device"));
                }
                // The order is: scan values, the notes tag check, cost recalculation, then the
                // save.
                SetTimelogPropertyObjectValues(Timelog, sScan);
                CheckSetValuesToTimeLogAfterScan(Timelog);
                Timelog.UpdateCostValues();
                Timelog.Update();

                // A configured status message takes precedence; otherwise the result says a time
                // log was created and quotes ActionValue if there is one.
                sResult = sActionStatus;
                if (string.IsNullOrEmpty(sActionStatus))
                {
                    string sActionValue = GetValue("ActionValue");
                    sResult = "New time log created";
                    if (!string.IsNullOrEmpty(sActionValue))
                    {
                        sResult = sResult + " with value: " + sActionValue;
                    }
                }

                if (!string.IsNullOrEmpty(sActionEmail))
                {
                    string sEmailError = "";
                    string sSubject = "Barcode rule: " + GetName();
                    string sMessage = "A barcode rule was scanned " + sCurrentUserTime + "\r\n\r\n" +
                                        "Name: " + GetName() + "\r\n" +
                                        "Action: New time log created";
                    EmailOutboxSet EmailOutboxSet = new EmailOutboxSet(GlobalVars);
                    bool bResult = EmailOutboxSet.AddToOutbox(GlobalVars.UserLogin.sUserId, sActionEmail, GlobalVars.UserLogin.sEmail, sActionEmail, sSubject, sMessage, "", "Barcode rule", out sEmailError);
                    sResult = sResult + ((bResult) ? ", email sent" : ", email failed to send");
                }

                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// When ActionValue is exactly [DEFAULTNOTESVALUES] or [DEFAULTNOTES] (any case), asks the
        /// time log to rebuild its notes from its property values; both tags make the same call,
        /// and any other value does nothing.
        /// </summary>
        public void CheckSetValuesToTimeLogAfterScan(TaskSet TaskSet)
        {
            string sActionValue = GetValue("ActionValue");
            if (string.IsNullOrEmpty(sActionValue))
            {
                return;
            }
            sActionValue = sActionValue.ToUpper();

            if (sActionValue == "[DEFAULTNOTESVALUES]")
            {
                TaskSet.ReplaceNotesWithPropertyValuesAndUpdate();
            }
            else if (sActionValue == "[DEFAULTNOTES]")
            {
                TaskSet.ReplaceNotesWithPropertyValuesAndUpdate();
            }
        }

        /// <summary>
        /// Fills a time log from a scan in three steps unless a JSON condition takes over. First
        /// the three single value/field pairs, then the scan split on the multiple-values separator
        /// into the ActionFieldList columns (UserText1 when the list maps to nothing), then
        /// UserText3 as the whole scan. Example with the default list "Text 1, Text 2, Text 3" and
        /// separator ",": scan "P1,Blue" puts "P1" in the first listed column and "Blue" in the
        /// second.
        /// </summary>
        public void SetTimelogPropertyObjectValues(TaskSet TaskSet, string sScan)
        {
            //If sets values from a JSON structure then complete and exit
            bool bTimelogSetFromJson = CheckSetTimelogPropertyObjectValuesFromJson(TaskSet, sScan);
            if (bTimelogSetFromJson)
            {
                return;
            }

            //Actions that save scan to a field of choice
            SetTimelogPropertyObjectValuesFromActionValues(TaskSet, sScan);

            //Actions that save scan to a field list
            string sDbColumns = GetValue("ActionFieldList");

            string sMultipleValuesSepString = GetMultipleValuesSepString();
            sMultipleValuesSepString = ReplaceValueTags(sMultipleValuesSepString);

            // Property names in ActionFieldList become database columns here; when none map, the
            // whole list falls back to UserText1.
            sDbColumns = TaskSet.GetDbColumnsFromPropertyNames(sDbColumns);
            if (string.IsNullOrEmpty(sDbColumns))
            {
                sDbColumns = "UserText1";
            }

            SetTimelogPropertyObjectValues(TaskSet, sScan, sDbColumns, sMultipleValuesSepString);

            //Also set UserText3 to full scan
            TaskSet.SetValue("UserText3", sScan);
        }

        /// <summary>
        /// Writes each non-empty ActionValue, ActionValue2 and ActionValue3 into the column behind
        /// its field name. A field name that maps to no column falls back to UserText1, UserText2
        /// or UserText3 by slot. A blank field name leaves the column empty, so
        /// SetRecordsetPropertyObjectValue skips that value. Tags such as [SCAN] and REGEX(...) in
        /// the values are resolved against the scan.
        /// </summary>
        public void SetTimelogPropertyObjectValuesFromActionValues(TaskSet TaskSet, string sScan)
        {
            string sValue1 = GetValue("ActionValue");
            string sValue2 = GetValue("ActionValue2");
            string sValue3 = GetValue("ActionValue3");

            string sField1 = GetValue("ActionField");
            string sField2 = GetValue("ActionField2");
            string sField3 = GetValue("ActionField3");

            string sDbColumn1 = TaskSet.GetDbColumnFromPropertyName(sField1);
            string sDbColumn2 = TaskSet.GetDbColumnFromPropertyName(sField2);
            string sDbColumn3 = TaskSet.GetDbColumnFromPropertyName(sField3);

            if (string.IsNullOrEmpty(sDbColumn1) && !string.IsNullOrEmpty(sField1))
            {
                sDbColumn1 = "UserText1";
            }

            if (string.IsNullOrEmpty(sDbColumn2) && !string.IsNullOrEmpty(sField2))
            {
                sDbColumn2 = "UserText2";
            }

            if (string.IsNullOrEmpty(sDbColumn3) && !string.IsNullOrEmpty(sField3))
            {
                sDbColumn3 = "UserText3";
            }

            if (!string.IsNullOrEmpty(sValue1))
            {
                SetRecordsetPropertyObjectValue(TaskSet, sScan, sDbColumn1, sValue1);
            }

            if (!string.IsNullOrEmpty(sValue2))
            {
                SetRecordsetPropertyObjectValue(TaskSet, sScan, sDbColumn2, sValue2);
            }

            if (!string.IsNullOrEmpty(sValue3))
            {
                SetRecordsetPropertyObjectValue(TaskSet, sScan, sDbColumn3, sValue3);
            }
        }

        /// <summary>
        /// Sets one column on a record from an action value. A name with a dot after its first
        /// character, such as "Projects.UserText1", points to a record related to a time log.
        /// SplitTableAndColumn splits it, GetTimeLogRecordsetFromTablename resolves the table part,
        /// and that record is set recursively and saved at once. A dotted name on anything other
        /// than a TaskSet, or with an unknown table, is skipped silently. Plain columns get the
        /// value trimmed and tag-replaced.
        /// </summary>
        public void SetRecordsetPropertyObjectValue(BaseDataSet Recordset, string sScan, string sDbColumn, string sValue)
        {
            if (Recordset == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(sDbColumn))
            {
                return;
            }

            TaskSet TaskSet = Recordset as TaskSet;

            //If this is a nested property, set that property now
            //Note: Only time logs should be able to have a nested recordset properties
            if (sDbColumn.IndexOf('.') > 0)
            {
                string sTablename = "";
                string sColumn = "";
                SplitTableAndColumn(sDbColumn, ref sTablename, ref sColumn);
                if (!(string.IsNullOrEmpty(sTablename) || string.IsNullOrEmpty(sColumn)))
                {
                    BaseDataSet TimeLogRecordset = null;
                    if (TaskSet != null)
                    {
                        TimeLogRecordset = GetTimeLogRecordsetFromTablename(TaskSet, sTablename);
                    }
                    if (TimeLogRecordset != null)
                    {
                        SetRecordsetPropertyObjectValue(TimeLogRecordset, sScan, sColumn, sValue);
                        // The related record is saved immediately; for the "tasks" table that
                        // record is the time log itself, saved before its caller has finished
                        // filling it.
                        TimeLogRecordset.Update();
                    }
                }
                return;
            }

            if (sValue != null)
            {
                sValue = sValue.Trim();
            }
            // Tags are resolved against the scan passed in, which the action handlers have already
            // set to the substituted value.
            CheckReplaceValueTags(sScan, ref sValue);
            if (TaskSet != null)
            {
                // Runs before SetPropertyObjectValue, so a client, project, subproject or project
                // task named by the value already exists when the value is applied.
                CheckCreateTimelogObjects(TaskSet, sDbColumn, sValue);
            }
            Recordset.SetPropertyObjectValue(new BaseDisplayOptions(GlobalVars), sDbColumn, sValue);
        }

        /// <summary>
        /// Pairs the pieces of the scan, split on the separator, with the comma-separated columns
        /// by position. Pieces beyond the column count are dropped and extra columns are left
        /// alone. Example: scan "P100|Widget|5", separator "|", columns "UserText1,UserText2" sets
        /// UserText1 to "P100" and UserText2 to "Widget" and drops "5".
        /// </summary>
        public void SetTimelogPropertyObjectValues(TaskSet TaskSet, string sScan, string sDbColumns, string sValuesSepString)
        {
            if (TaskSet == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(sDbColumns))
            {
                return;
            }

            //Explode the list of values supplied by the scanner
            string[] ArrayValues = sScan.Split(new string[] { sValuesSepString }, StringSplitOptions.None);
            if ((ArrayValues == null) || (ArrayValues.Length == 0))
            {
                return;
            }
            int nValues = ArrayValues.Length;

            //Explode the list of DbColumns supplied by the barcoderule
            string[] ArrayDbColumns = sDbColumns.Split(',');
            if ((ArrayDbColumns == null) || (ArrayDbColumns.Length == 0))
            {
                return;
            }

            //Save scanned values to database columns
            for (int i = 0; i < nValues; i++)
            {
                // Each piece is trimmed, and the full scan is still passed on, so a piece equal to
                // [SCAN] expands to the whole scan.
                string sValue = ArrayValues[i];
                sValue = sValue.Trim();
                if (i < ArrayDbColumns.Length)
                {
                    string sDbColumn = ArrayDbColumns[i];
                    SetRecordsetPropertyObjectValue(TaskSet, sScan, sDbColumn, sValue);
                }
            }
        }

        /// <summary>
        /// Resolves the value tags in sValue against the scan, in order. An exact "[SCAN]"
        /// (case-sensitive) becomes the trimmed scan. "REGEX(pattern)" becomes the scan with every
        /// case-insensitive match of the pattern removed. An exact "REGEXALLRULES" becomes the scan
        /// with every type 11 condition's matches removed, when at least one matched. Empty values
        /// are left as they are.
        /// </summary>
        public void CheckReplaceValueTags(string sScan, ref string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return;
            }

            // Both sides are trimmed first, so " [SCAN] " still counts as the tag.
            sValue = sValue.Trim();
            sScan = sScan.Trim();

            //[SCAN] - Value replaced with full scan value
            if (string.Compare(sValue, "[SCAN]", false) == 0)
            {
                sValue = sScan;
            }

            //REGEX(pattern)
            string sRuleValue = sValue;
            int nRegExStart = -1;
            try
            {
                // Text before "REGEX(" is ignored and the final character is taken to be the
                // closing parenthesis, so the pattern is everything in between. Example:
                // "REGEX(^0+)" with scan "000123" gives "123". "REGEX(" alone gives a negative
                // Substring length, which throws and is caught below with the value unchanged.
                nRegExStart = sRuleValue.IndexOf("REGEX(");
                if (nRegExStart >= 0)
                {
                    int nPatternStart = nRegExStart + "REGEX(".Length;
                    string sPattern = sRuleValue.Substring(nPatternStart, (sRuleValue.Length - nPatternStart) - 1);
                    if (!string.IsNullOrEmpty(sPattern))
                    {
                        Regex Regex = new Regex(sPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        string sAltered = Regex.Replace(sScan, "");
                        sValue = sAltered;
                    }
                }
            }
            catch (System.Exception E)
            {
                // An invalid pattern or bad tag leaves sValue as it was; the message is not passed
                // on.
                string sError = E.Message;
            }

            //REGEXALLRULES
            if (string.Compare(sValue, "REGEXALLRULES", false) == 0)
            {
                string sAlteredText;
                string sError;
                // Runs against the scan, not the value, and replaces the value only when some
                // pattern matched, so with no match sValue stays the literal "REGEXALLRULES".
                bool bSuccess = SubstituteAllRegexMatches(sScan, out sAlteredText, out sError);

                if (bSuccess)
                {
                    sValue = sAlteredText;
                }
            }
        }

        /// <summary>
        /// Creates the record a time-log column value names, when it does not exist yet, according
        /// to which property the column belongs to. That is a client by name, a project by name, a
        /// subproject under the time log's project, or a project task under its project and
        /// subproject. The ids used come from the time log as it stands now, so they reflect the
        /// defaults and the columns set earlier, not the value being set. Subprojects and tasks are
        /// skipped when the time log has no project.
        /// </summary>
        public void CheckCreateTimelogObjects(TaskSet TaskSet, string sDbColumn, string sValue)
        {
            if (string.IsNullOrEmpty(sDbColumn))
            {
                return;
            }

            if (string.IsNullOrEmpty(sValue))
            {
                return;
            }
            sValue = sValue.Trim();

            // Each property name is mapped to its column so a case-insensitive comparison can tell
            // which kind of record the value names.
            string sClientDbCol = TaskSet.GetDbColumnFromPropertyName("Client");
            string sProjectDbCol = TaskSet.GetDbColumnFromPropertyName("Project");
            string sSubprojectDbCol = TaskSet.GetDbColumnFromPropertyName("Subproject");
            string sTaskDbCol = TaskSet.GetDbColumnFromPropertyName("Project task");

            if (string.Compare(sDbColumn, sClientDbCol, true) == 0)
            {
                ClientSet ClientSet = new ClientSet(GlobalVars);
                ClientSet.EnsureRecordExistsByName(sValue);
            }

            if (string.Compare(sDbColumn, sProjectDbCol, true) == 0)
            {
                // EnsureRecordExistsByName's result gets the time log's client, when it has one,
                // and is saved; this happens whether the project was found or newly made.
                ProjectSet ProjectSet = new ProjectSet(GlobalVars).EnsureRecordExistsByName(sValue) as ProjectSet;
                if (ProjectSet != null)
                {
                    string sClientId = TaskSet.GetClientId();
                    if (!string.IsNullOrEmpty(sClientId))
                    {
                        ProjectSet.SetClientIdUpdate(sClientId);
                        ProjectSet.Update();
                    }
                }
            }

            if (string.Compare(sDbColumn, sSubprojectDbCol, true) == 0)
            {
                string sProjectId = TaskSet.GetProjectId();
                if (!string.IsNullOrEmpty(sProjectId))
                {
                    SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
                    // An empty result from QueryByNameOrExtendedName means no subproject of that
                    // name exists under the project, so one is created and saved.
                    if (string.IsNullOrEmpty(SubprojectSet.QueryByNameOrExtendedName(sValue, sProjectId)))
                    {
                        SubprojectSet.CreateRecord();
                        SubprojectSet.SetName(sValue);
                        SubprojectSet.SetProjectId(sProjectId);
                        SubprojectSet.Update();
                    }
                }
            }

            if (string.Compare(sDbColumn, sTaskDbCol, true) == 0)
            {
                string sClientId = TaskSet.GetClientId();
                string sProjectId = TaskSet.GetProjectId();
                string sSubprojectId = TaskSet.GetSubprojectId();
                if (!string.IsNullOrEmpty(sProjectId))
                {
                    ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                    // Zero rows means no task of that name exists for this project and subproject,
                    // so a task is created with the client, project and subproject ids read above.
                    if (ProjectTaskSet.QueryByName(sValue, sProjectId, sSubprojectId) == 0)
                    {
                        ProjectTaskSet.CreateRecord();
                        ProjectTaskSet.SetName(sValue);
                        ProjectTaskSet.SetClientId(sClientId);
                        ProjectTaskSet.SetProjectId(sProjectId);
                        ProjectTaskSet.SetSubprojectId(sSubprojectId);
                        ProjectTaskSet.Update();
                    }
                }
            }
        }

        public bool CheckSetTimelogPropertyObjectValuesFromJson(TaskSet TaskSet, string sScan)
        {
            // Takes over field filling when any condition slot is type 9. The single value/field
            // pairs go first; then, if the scan is JSON, each "name~Field" entry of
            // ActionFieldList copies that JSON member's value into the field's column. It returns
            // true whenever a type 9 condition exists, even for a non-JSON scan, which makes the
            // caller skip the separator-based field list. Example: scan {"sku":"A1","qty":null}
            // with list "sku~Text 1, qty~Text 2" sets the Text 1 column to "A1" and the Text 2
            // column to "".
            int nRuleType1 = GetValueAsInt("RuleType1");
            int nRuleType2 = GetValueAsInt("RuleType2");
            int nRuleType3 = GetValueAsInt("RuleType3");

            //JSON structure required for this action
            if ((nRuleType1 != 9) && (nRuleType2 != 9) && (nRuleType3 != 9))
            {
                return false;
            }

            //If it's not valid valid JSON then just perform the regular item logic and return
            SetTimelogPropertyObjectValuesFromActionValues(TaskSet, sScan);
            // A non-JSON scan returns here, before UserText3 is written, so UserText3 keeps
            // whatever value it already had.
            if (!Globals.IsJsonString(sScan))
            {
                return true;
            }

            //ScanJSON will be a dictionary of JSON names mapped to Values
            Dictionary<string, object> ScanJSON = Globals.ParseJSON(sScan);
            // Nothing to copy when the parser returns null or no members; the action values set
            // above still stand.
            if (ScanJSON == null)
            {
                return true;
            }
            if (ScanJSON.Count == 0)
            {
                return true;
            }

            //ActionFieldList saved in format: "JSONname1~Text 1,  JSONname2~Text 2, JSONname3~Text 3"
            string[] ArrayValues = GetValue("ActionFieldList").Split(',');
            if ((ArrayValues == null) || (ArrayValues.Length == 0))
            {
                return true;
            }

            foreach (string sValuePair in ArrayValues)
            {
                if (string.IsNullOrEmpty(sValuePair))
                {
                    continue;
                }
                // Entries without a '~' or with an empty side are skipped, and only the first two
                // pieces are used, so "a~b~c" maps a to b.
                string[] ArrayJSONAndField = sValuePair.Trim().Split('~');
                if ((ArrayJSONAndField == null) || (ArrayJSONAndField.Length < 2))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(ArrayJSONAndField[0]) || string.IsNullOrEmpty(ArrayJSONAndField[1]))
                {
                    continue;
                }
                string sJSONName = ArrayJSONAndField[0].Trim();
                string sField = ArrayJSONAndField[1].Trim();
                if (string.IsNullOrEmpty(sJSONName) || string.IsNullOrEmpty(sField))
                {
                    continue;
                }

                string sDbColumn = TaskSet.GetDbColumnFromPropertyName(sField);
                // A field name that maps to no column is skipped silently.
                if (!string.IsNullOrEmpty(sDbColumn))
                {
                    object objValue;
                    // A missing JSON name is written into UserText1 as a marker; several missing
                    // names overwrite one another, and a later field mapped to UserText1 replaces
                    // it.
                    if (!ScanJSON.TryGetValue(sJSONName, out objValue))
                    {
                        TaskSet.SetValue("UserText1", "No JSON Name: " + sJSONName);
                        continue;
                    }

                    // Non-string members use their ToString text; null and the literal text "null"
                    // in any case both become an empty string.
                    string sValue = objValue as string;
                    if (string.IsNullOrEmpty(sValue))
                    {
                        sValue = (objValue == null) ? "" : objValue.ToString();
                    }
                    if (string.IsNullOrEmpty(sValue))
                    {
                        sValue = "";
                    }
                    if (sValue.ToLower() == "null")
                    {
                        sValue = "";
                    }
                    SetRecordsetPropertyObjectValue(TaskSet, sScan, sDbColumn, sValue);
                }
            }

            //Also save call scanned text into UserText3,
            //trimmed to 255.  We know reallly long values can be saved here, we just don't want to get ahead of ourselves.
            string sUserText3 = sScan;
            // Only the first 255 characters of the scan are kept in UserText3.
            if (sUserText3.Length > 255)
            {
                sUserText3 = sUserText3.Substring(0, 255);
            }
            TaskSet.SetValue("UserText3", sUserText3);
            return true;
        }

        /// <summary>
        /// Maps the table part of a dotted column, compared in lower case, to the time log itself
        /// or one of its related records as returned by the TaskSet getters; the client table name
        /// is compared with DROPKIND_CLIENT. Unknown names return null, which makes
        /// SetRecordsetPropertyObjectValue skip the value.
        /// </summary>
        public BaseDataSet GetTimeLogRecordsetFromTablename(TaskSet TaskSet, string sDbTable)
        {
            if (TaskSet == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(sDbTable))
            {
                return null;
            }

            if (sDbTable.ToLower() == "tasks")
            {
                return TaskSet;
            }
            else if (sDbTable.ToLower() == "projects")
            {
                return TaskSet.GetProjectSet();
            }
            else if (sDbTable.ToLower() == "projecttasks")
            {
                return TaskSet.GetProjectTaskSet();
            }
            else if (sDbTable.ToLower() == DROPKIND_CLIENT)
            {
                return TaskSet.GetClientSet();
            }
            else if (sDbTable.ToLower() == "subprojects")
            {
                return TaskSet.GetSubprojectSet();
            }
            else if (sDbTable.ToLower() == "users")
            {
                return TaskSet.GetUserSet();
            }
            return null;
        }

        /// <summary>
        /// Starts or stops a timer keyed on the substituted value. It looks for this user's open
        /// time log (EndTime null) whose UserText3 equals the value. Exactly one such row is
        /// stopped, unless it started under 30 seconds ago. Otherwise a new open log is started,
        /// after stopping the user's other timers unless multiple timers are allowed. In the
        /// non-JSON case the new log's UserText3 becomes the value, which lets the next scan find
        /// and stop it.
        /// </summary>
        public bool PerformActionToggleTimer(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, out string sResult, out bool bTimerStarted, out bool bTimerStopped, out string sError)
        {
            sError = "";
            sResult = "";
            bTimerStarted = false;
            bTimerStopped = false;

            try
            {
                string sBarcodeRuleName = GetName();
                if (!CheckRequiredScans(ScansDictionary, out sError))
                {
                    return false;
                }

                int nActionType = GetActionType();
                if (nActionType != 3)
                {
                    return false;
                }

                // ActionValue chooses the timer key; without one, the scan itself is the key.
                string sValue = GetActionValue();
                if (string.IsNullOrEmpty(sValue))
                {
                    sValue = sScan;
                }

                CheckReplaceValueTags(sScan, ref sValue);

                string sActionStatus = GetValue("ActionStatus");
                string sActionEmail = GetValue("ActionEmail");

                string sUserId = GlobalVars.UserLogin.sUserId;
                string sUsername = GlobalVars.UserLogin.sUsername;

                //Create new time log using defaults supplied
                if (TimelogWithDefaults != null)
                {
                    sUserId = TimelogWithDefaults.GetUserId();
                    sUsername = TimelogWithDefaults.GetUserName();
                }

                //Timer - If scanned just once yet then start the timer running
                // else stop the timer and show elapsed time.
                DateTime CurrentTime = ConvertDateWithUserTimeZone(DateTime.Now, false);
                string sCurrentUserTime = CurrentTime.ToShortDateString() + " " + CurrentTime.ToLongTimeString();
                TaskSet Timelog = new TaskSet(GlobalVars);
                // Single quotes in the user id and the value are doubled because both are
                // concatenated into the SQL text.
                string sRunninTasksSql = "SELECT * FROM Tasks WHERE Tasks.UserId = '" + (sUserId ?? "").Replace("'", "''") + "' AND Tasks.EndTime IS NULL AND Tasks.UserText3 = '" + sValue.Replace("'", "''") + "'";
                // Two or more matching open logs do not count as a stop and fall through to the
                // start branch, which creates another log.
                if (Timelog.QuerySql(sRunninTasksSql) == 1) //Already scanned once earlier?
                {
                    //Check elapsed time since last direct scan - if too soon after, exit and continue, this is
                    //not an error condition that must stop other rule processing!
                    TimeSpan Duration = CurrentTime - Timelog.GetStartTime();
                    if (Duration.TotalSeconds < 30)
                    {
                        string sError2 = "Timer was just started {0} seconds ago. Please wait and try again.";
                        sError = String.Format(sError2, Duration.TotalSeconds.ToString("F0"));
                        return false;
                    }
                    sScan = sValue;
                    Timelog.StopTimer();
                    bTimerStopped = true;
                    sResult = "Timer stopped for " + sUsername + ", " + sScan;

                    if (!string.IsNullOrEmpty(sActionEmail))
                    {
                        string sEmailError = "";
                        string sSubject = "Barcode rule: " + GetName();
                        string sMessage = "A barcode rule was scanned " + sCurrentUserTime + "\r\n\r\n" +
                                            "Name: " + GetName() + "\r\n" +
                                            "Action: Toggle timer";
                        EmailOutboxSet EmailOutboxSet = new EmailOutboxSet(GlobalVars);
                        bool bResult = EmailOutboxSet.AddToOutbox(GlobalVars.UserLogin.sUserId, sActionEmail, GlobalVars.UserLogin.sEmail, sActionEmail, sSubject, sMessage, "", "Barcode rule", out sEmailError);
                        sResult = sResult + ((bResult) ? ", email sent" : ", email failed to send");
                    }
                    // The stop branch returns here, so the start-branch result and email below are
                    // not reached and bTimerStarted stays false.
                    return true;
                }
                else
                {
                    //Only capable of having 1 timer running at a time per user
                    if (!GetAllowMultipleTimers())
                    {
                        // Other timers are asked to stop before the new record is created.
                        TaskSet.StopAllUserTimers(GlobalVars, sUserId);
                    }

                    // A fresh set is used for the new record because the queried one holds zero or
                    // several open logs.
                    Timelog = new TaskSet(GlobalVars);
                    string sGuid = Timelog.CreateRecord();
                    if ((sGuid == null) || (sGuid.Length == 0))
                    {
                        sError = "Error: Failed to create time log record!";
                        return false;
                    }
                    sScan = sValue;
                    Timelog.SetValue("Username", sUsername);
                    Timelog.SetValue("UserID", sUserId);
                    Timelog.SetValue("Desc", "Barcode rule: " + GetName() + ", " + sScan);
                    Timelog.SetValue("StartTime", sCurrentUserTime);
                    // EndTime null marks the log as running, which is the condition the lookup
                    // above searches for.
                    Timelog.SetValue("EndTime", (string)null);
                    Timelog.SetValue("EntryType", "3");
                    if (TimelogWithDefaults != null)
                    {
                        Timelog.SetUserIdUpdate(TimelogWithDefaults.GetUserId());
                        Timelog.SetProjectIdUpdate(TimelogWithDefaults.GetProjectId());
                        Timelog.SetCategoryIdUpdate(TimelogWithDefaults.GetCategoryId());
                        Timelog.SetProjectTaskIdUpdate(TimelogWithDefaults.GetProjectTaskId());
                        Timelog.SetValue("UserText1", TimelogWithDefaults.GetValue("UserText1"));
                        Timelog.SetValue("UserText2", TimelogWithDefaults.GetValue("UserText2"));
                        Timelog.SetValue("UserText3", TimelogWithDefaults.GetValue("UserText3"));
                        Timelog.SetValue("Location", TimelogWithDefaults.GetValue("Location"));
                        Timelog.SetValue("Device", TimelogWithDefaults.GetValue("Device"));
                    }
                    // Scan values are applied after the defaults; in the non-JSON case this sets
                    // UserText3 to the value, so the key comes from the scan rather than from the
                    // defaults.
                    SetTimelogPropertyObjectValues(Timelog, sScan);
                    CheckSetValuesToTimeLogAfterScan(Timelog);
                    Timelog.UpdateCostValues();
                    Timelog.Update();
                }

                bTimerStarted = true;
                sResult = "Timer started for " + Timelog.GetUserName() + ", " + sScan;

                if (!string.IsNullOrEmpty(sActionEmail))
                {
                    string sEmailError = "";
                    string sSubject = "Barcode rule: " + GetName();
                    string sMessage = "A barcode rule was scanned " + sCurrentUserTime + "\r\n\r\n" +
                                        "Name: " + GetName() + "\r\n" +
                                        "Action: Toggle timer";
                    EmailOutboxSet EmailOutboxSet = new EmailOutboxSet(GlobalVars);
                    bool bResult = EmailOutboxSet.AddToOutbox(GlobalVars.UserLogin.sUserId, sActionEmail, GlobalVars.UserLogin.sEmail, sActionEmail, sSubject, sMessage, "", "Barcode rule", out sEmailError);
                    sResult = sResult + ((bResult) ? ", email sent" : ", email failed to send");
                }

                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Creates an inventory item named after the substituted value unless one already matches
        /// it by name or code, or by Text3. An existing match returns true with no result text and
        /// no email. The new item gets Name, Code and Text3 set to the value and Location from the
        /// defaults, then the action fields, and finally Text3 is the value again. sScan is
        /// replaced only when a record is created.
        /// </summary>
        public bool PerformActionCreateInventory(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, out string sResult, out string sError)
        {
            sError = "";
            sResult = "";

            try
            {
                if (!CheckRequiredScans(ScansDictionary, out sError))
                {
                    return false;
                }

                int nActionType = GetActionType();
                if (nActionType != 4)
                {
                    return false;
                }

                string sValue = GetActionValue();
                if (string.IsNullOrEmpty(sValue))
                {
                    sValue = sScan;
                }
                CheckReplaceValueTags(sScan, ref sValue);
                string sActionStatus = GetValue("ActionStatus");
                string sActionEmail = GetValue("ActionEmail");

                string sUserId = GlobalVars.UserLogin.sUserId;
                string sUsername = GlobalVars.UserLogin.sUsername;
                if (TimelogWithDefaults != null)
                {
                    sUserId = TimelogWithDefaults.GetUserId();
                    sUsername = TimelogWithDefaults.GetUserName();
                }
                InventorySet Inventory = new InventorySet(GlobalVars);
                // Both lookups use the substituted value, the same text the new item would be
                // named with.
                if (Inventory.QueryByNameOrCode(sValue) > 0)
                {
                    //Inventory object already exists, nothing to do.
                    return true;
                }
                if (Inventory.QueryByText3(sValue) > 0)
                {
                    //Inventory object already exists, nothing to do.
                    return true;
                }
                Inventory.Fill();

                string sGuid = Inventory.CreateRecord();
                if ((sGuid == null) || (sGuid.Length == 0))
                {
                    sError = "Error: Failed to create inventory record!";
                    return false;
                }
                // The value becomes sScan before the fields are filled, so field splitting and tag
                // replacement below work on it.
                sScan = sValue;
                DateTime CurrentTime = Inventory.ConvertDateWithUserTimeZone(DateTime.Now, false);
                string sCurrentUserTime = CurrentTime.ToShortDateString() + " " + CurrentTime.ToLongTimeString();
                if (TimelogWithDefaults != null)
                {
                    Inventory.SetValue("Location", TimelogWithDefaults.GetValue("Location"));
                }
                Inventory.SetValue("Name", sScan);
                Inventory.SetValue("Code", sScan);
                Inventory.SetValue("Text3", sScan);
                SetInventoryPropertyObjectValues(Inventory, sScan);
                Inventory.Update();

                sResult = sActionStatus;
                if (string.IsNullOrEmpty(sActionStatus))
                {
                    string sActionValue = GetValue("ActionValue");
                    sResult = "New inventory created";
                    if (!string.IsNullOrEmpty(sActionValue))
                    {
                        sResult = sResult + " with value: " + sActionValue;
                    }
                }

                if (!string.IsNullOrEmpty(sActionEmail))
                {
                    string sEmailError = "";
                    string sSubject = "Barcode rule: " + GetName();
                    string sMessage = "A barcode rule was scanned " + sCurrentUserTime + "\r\n\r\n" +
                                        "Name: " + GetName() + "\r\n" +
                                        "Action: New inventory created";
                    EmailOutboxSet EmailOutboxSet = new EmailOutboxSet(GlobalVars);
                    bool bResult = EmailOutboxSet.AddToOutbox(GlobalVars.UserLogin.sUserId, sActionEmail, GlobalVars.UserLogin.sEmail, sActionEmail, sSubject, sMessage, "", "Barcode rule", out sEmailError);
                    sResult = sResult + ((bResult) ? ", email sent" : ", email failed to send");
                }

                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Inventory version of the field filling. Unmapped field names fall back to Text1, Text2
        /// and Text3 even when the field name is blank, and each of the three values is passed on
        /// even when empty. The separator-based field list (Text1 by default) is applied after
        /// them, and Text3 is set to the whole scan last, so it overrides both.
        /// </summary>
        public void SetInventoryPropertyObjectValues(InventorySet InventorySet, string sScan)
        {
            string sValue1 = GetValue("ActionValue");
            string sValue2 = GetValue("ActionValue2");
            string sValue3 = GetValue("ActionValue3");

            string sField1 = GetValue("ActionField");
            string sField2 = GetValue("ActionField2");
            string sField3 = GetValue("ActionField3");

            string sFieldList = GetValue("ActionFieldList");

            string sMultipleValuesSepString = GetMultipleValuesSepString();
            sMultipleValuesSepString = ReplaceValueTags(sMultipleValuesSepString);

            string sDbColumn1 = InventorySet.GetDbColumnFromPropertyName(sField1);
            string sDbColumn2 = InventorySet.GetDbColumnFromPropertyName(sField2);
            string sDbColumn3 = InventorySet.GetDbColumnFromPropertyName(sField3);
            string sDbColumns = InventorySet.GetDbColumnsFromPropertyNames(sFieldList);

            if (string.IsNullOrEmpty(sDbColumn1))
            {
                sDbColumn1 = "Text1";
            }

            if (string.IsNullOrEmpty(sDbColumn2))
            {
                sDbColumn2 = "Text2";
            }

            if (string.IsNullOrEmpty(sDbColumn3))
            {
                sDbColumn3 = "Text3";
            }

            if (string.IsNullOrEmpty(sDbColumns))
            {
                sDbColumns = "Text1";
            }


            SetInventoryPropertyObjectValue(InventorySet, sScan, sDbColumn1, sValue1);
            SetInventoryPropertyObjectValue(InventorySet, sScan, sDbColumn2, sValue2);
            SetInventoryPropertyObjectValue(InventorySet, sScan, sDbColumn3, sValue3);

            SetInventoryPropertyObjectValues(InventorySet, sScan, sDbColumns, sMultipleValuesSepString);

            //Also set Text3 to full scan
            InventorySet.SetValue("Text3", sScan);
        }

        /// <summary>
        /// Trims the value, resolves its tags against the scan and sets the column; unlike the
        /// time-log path, no related records are created.
        /// </summary>
        public void SetInventoryPropertyObjectValue(InventorySet InventorySet, string sScan, string sDbColumn, string sValue)
        {
            if (InventorySet == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(sDbColumn))
            {
                return;
            }

            if (sValue != null)
            {
                sValue = sValue.Trim();
            }
            CheckReplaceValueTags(sScan, ref sValue);
            InventorySet.SetPropertyObjectValue(new BaseDisplayOptions(GlobalVars), sDbColumn, sValue);
        }

        /// <summary>
        /// Same position-by-position pairing of scan pieces and columns as the time-log version,
        /// writing through SetInventoryPropertyObjectValue.
        /// </summary>
        public void SetInventoryPropertyObjectValues(InventorySet InventorySet, string sScan, string sDbColumns, string sValuesSepString)
        {
            if (InventorySet == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(sDbColumns))
            {
                return;
            }

            //Explode the list of values supplied by the scanner
            string[] ArrayValues = sScan.Split(new string[] { sValuesSepString }, StringSplitOptions.None);
            if ((ArrayValues == null) || (ArrayValues.Length == 0))
            {
                return;
            }
            int nValues = ArrayValues.Length;

            //Explode the list of DbColumns supplied by the barcoderule
            string[] ArrayDbColumns = sDbColumns.Split(',');
            if ((ArrayDbColumns == null) || (ArrayDbColumns.Length == 0))
            {
                return;
            }

            //Save scanned values to database columns
            for (int i = 0; i < nValues; i++)
            {
                string sValue = ArrayValues[i];
                sValue = sValue.Trim();
                if (i < ArrayDbColumns.Length)
                {
                    string sDbColumn = ArrayDbColumns[i];
                    SetInventoryPropertyObjectValue(InventorySet, sScan, sDbColumn, sValue);
                }
            }
        }

        /// <summary>
        /// Project version of the field filling, with UserText1-3 as fallbacks for the single
        /// fields and UserText1 for the field list; UserText3 ends up as the whole scan.
        /// </summary>
        public void SetProjectPropertyObjectValues(ProjectSet ProjectSet, string sScan)
        {
            string sValue1 = GetValue("ActionValue");
            string sValue2 = GetValue("ActionValue2");
            string sValue3 = GetValue("ActionValue3");

            string sField1 = GetValue("ActionField");
            string sField2 = GetValue("ActionField2");
            string sField3 = GetValue("ActionField3");

            string sFieldList = GetValue("ActionFieldList");

            string sMultipleValuesSepString = GetMultipleValuesSepString();
            sMultipleValuesSepString = ReplaceValueTags(sMultipleValuesSepString);

            string sDbColumn1 = ProjectSet.GetDbColumnFromPropertyName(sField1);
            string sDbColumn2 = ProjectSet.GetDbColumnFromPropertyName(sField2);
            string sDbColumn3 = ProjectSet.GetDbColumnFromPropertyName(sField3);
            string sDbColumns = ProjectSet.GetDbColumnsFromPropertyNames(sFieldList);

            if (string.IsNullOrEmpty(sDbColumn1))
            {
                sDbColumn1 = "UserText1";
            }

            if (string.IsNullOrEmpty(sDbColumn2))
            {
                sDbColumn2 = "UserText2";
            }

            if (string.IsNullOrEmpty(sDbColumn3))
            {
                sDbColumn3 = "UserText3";
            }

            if (string.IsNullOrEmpty(sDbColumns))
            {
                sDbColumns = "UserText1";
            }


            SetProjectPropertyObjectValue(ProjectSet, sScan, sDbColumn1, sValue1);
            SetProjectPropertyObjectValue(ProjectSet, sScan, sDbColumn2, sValue2);
            SetProjectPropertyObjectValue(ProjectSet, sScan, sDbColumn3, sValue3);

            SetProjectPropertyObjectValues(ProjectSet, sScan, sDbColumns, sMultipleValuesSepString);

            //Also set UserText3 to full scan
            ProjectSet.SetValue("UserText3", sScan);
        }

        /// <summary>
        /// Trims the value, resolves its tags against the scan and sets the project column; no
        /// related records are created.
        /// </summary>
        public void SetProjectPropertyObjectValue(ProjectSet ProjectSet, string sScan, string sDbColumn, string sValue)
        {
            if (ProjectSet == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(sDbColumn))
            {
                return;
            }

            if (sValue != null)
            {
                sValue = sValue.Trim();
            }
            CheckReplaceValueTags(sScan, ref sValue);
            ProjectSet.SetPropertyObjectValue(new BaseDisplayOptions(GlobalVars), sDbColumn, sValue);
        }

        /// <summary>
        /// Same position-by-position pairing as the inventory and time-log versions, writing
        /// through SetProjectPropertyObjectValue.
        /// </summary>
        public void SetProjectPropertyObjectValues(ProjectSet ProjectSet, string sScan, string sDbColumns, string sValuesSepString)
        {
            if (ProjectSet == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(sDbColumns))
            {
                return;
            }

            //Explode the list of values supplied by the scanner
            string[] ArrayValues = sScan.Split(new string[] { sValuesSepString }, StringSplitOptions.None);
            if ((ArrayValues == null) || (ArrayValues.Length == 0))
            {
                return;
            }
            int nValues = ArrayValues.Length;

            //Explode the list of DbColumns supplied by the barcoderule
            string[] ArrayDbColumns = sDbColumns.Split(',');
            if ((ArrayDbColumns == null) || (ArrayDbColumns.Length == 0))
            {
                return;
            }

            //Save scanned values to database columns
            for (int i = 0; i < nValues; i++)
            {
                string sValue = ArrayValues[i];
                sValue = sValue.Trim();
                if (i < ArrayDbColumns.Length)
                {
                    string sDbColumn = ArrayDbColumns[i];
                    SetProjectPropertyObjectValue(ProjectSet, sScan, sDbColumn, sValue);
                }
            }
        }

        /// <summary>
        /// Creates a project named after the substituted value. A scan equal to a user name fails
        /// without creating anything. An existing project whose name or code is the raw scan
        /// returns true without changes. Otherwise the project gets the client from the defaults
        /// and the action field values, is saved, and the global project list is rebuilt. No result
        /// text is set, so the caller reports its generic success message.
        /// </summary>
        public bool PerformActionCreateProject(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, out string sResult, out string sError)
        {
            sError = "";
            sResult = "";

            try
            {
                if (!CheckRequiredScans(ScansDictionary, out sError))
                {
                    return false;
                }

                int nActionType = GetActionType();
                if (nActionType != 5)
                {
                    return false;
                }

                string sValue = GetActionValue();
                if (string.IsNullOrEmpty(sValue))
                {
                    sValue = sScan;
                }
                CheckReplaceValueTags(sScan, ref sValue);
                // The user-name test uses the raw scan, not the substituted value.
                string sUserGuid = GetGlobalUserSet(false).FindUserGuidByName(sScan, false);
                if (!string.IsNullOrEmpty(sUserGuid))
                {
                    //Needed for project punch codes to work
                    return false;
                }

                ProjectSet ProjectSet = new ProjectSet(GlobalVars);
                // The existence check uses the raw scan while the project is created under the
                // substituted value, so with an ActionValue set the two names can differ.
                if (!string.IsNullOrEmpty(ProjectSet.QueryByNameOrCode(sScan)))
                {
                    //Project object already exists, nothing to do.
                    return true;
                }

                sScan = sValue;
                ProjectSet = new ProjectSet(GlobalVars).EnsureRecordExistsByName(sScan) as ProjectSet;
                if (ProjectSet != null)
                {
                    string sClientId = (TimelogWithDefaults != null) ? TimelogWithDefaults.GetClientId() : "";
                    if (!string.IsNullOrEmpty(sClientId))
                    {
                        ProjectSet.SetClientIdUpdate(sClientId);
                    }

                    SetProjectPropertyObjectValues(ProjectSet, sScan);

                    ProjectSet.Update();
                    // Rebuilds the global project list so the new project is available to later
                    // lookups.
                    GetGlobalProjectSet(true); //Rebuild project global grid
                }
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Creates a subproject named after the substituted value under the project in
        /// TimelogWithDefaults, unless one with that name or extended name already exists there. It
        /// fails with "Please scan a project first" when there are no defaults, they hold no
        /// record, or they have no project id. A user-name scan fails as in the project action, and
        /// the global subproject list is rebuilt only after a creation.
        /// </summary>
        public bool PerformActionCreateSubproject(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, out string sResult, out string sError)
        {
            sError = "";
            sResult = "";

            try
            {
                if (!CheckRequiredScans(ScansDictionary, out sError))
                {
                    return false;
                }

                int nActionType = GetActionType();
                if (nActionType != 6)
                {
                    return false;
                }

                string sValue = GetActionValue();
                if (string.IsNullOrEmpty(sValue))
                {
                    sValue = sScan;
                }
                CheckReplaceValueTags(sScan, ref sValue);
                string sUserGuid = GetGlobalUserSet(false).FindUserGuidByName(sScan, false);
                if (!string.IsNullOrEmpty(sUserGuid))
                {
                    //Needed for project punch codes to work
                    return false;
                }

                if ((TimelogWithDefaults == null) || !TimelogWithDefaults.HasRecord())
                {
                    sError = "Please scan a project first";
                    return false;
                }
                string sProjectId = TimelogWithDefaults.GetProjectId();
                if (string.IsNullOrEmpty(sProjectId))
                {
                    sError = "Please scan a project first";
                    return false;
                }

                sScan = sValue;
                SubprojectSet SubprojectSet = new SubprojectSet(GlobalVars);
                if (string.IsNullOrEmpty(SubprojectSet.QueryByNameOrExtendedName(sScan, sProjectId)))
                {
                    SubprojectSet.CreateRecord();
                    SubprojectSet.SetName(sScan);
                    SubprojectSet.SetProjectId(sProjectId);
                    SubprojectSet.Update();
                    GetGlobalSubprojectSet(true); //Rebuild subproject global grid
                }
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Creates a project task named after the substituted value under the default project and
        /// subproject, with the default client, unless QueryByName finds one. The subproject id may
        /// be empty. Preconditions match the subproject action.
        /// </summary>
        public bool PerformActionCreateProjectTask(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, out string sResult, out string sError)
        {
            sError = "";
            sResult = "";

            //Create project task if it doesn't exist for the current project
            //Create under the current subproject too
            try
            {
                if (!CheckRequiredScans(ScansDictionary, out sError))
                {
                    return false;
                }

                int nActionType = GetActionType();
                if (nActionType != 7)
                {
                    return false;
                }

                string sValue = GetActionValue();
                if (string.IsNullOrEmpty(sValue))
                {
                    sValue = sScan;
                }
                CheckReplaceValueTags(sScan, ref sValue);
                string sUserGuid = GetGlobalUserSet(false).FindUserGuidByName(sScan, false);
                if (!string.IsNullOrEmpty(sUserGuid))
                {
                    //Needed for project punch codes to work
                    return false;
                }

                if ((TimelogWithDefaults == null) || !TimelogWithDefaults.HasRecord())
                {
                    sError = "Please scan a project first";
                    return false;
                }
                string sProjectId = TimelogWithDefaults.GetProjectId();
                if (string.IsNullOrEmpty(sProjectId))
                {
                    sError = "Please scan a project first";
                    return false;
                }
                string sSubprojectId = TimelogWithDefaults.GetSubprojectId();
                string sClientId = TimelogWithDefaults.GetClientId();
                sScan = sValue;
                ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                // The lookup uses the substituted value, the same name the task is created with.
                if (ProjectTaskSet.QueryByName(sValue, sProjectId, sSubprojectId) > 0)
                {
                    //Project object already exists, nothing to do.
                    return true;
                }
                ProjectTaskSet.CreateRecord();
                ProjectTaskSet.SetName(sScan);
                ProjectTaskSet.SetClientId(sClientId);
                ProjectTaskSet.SetProjectId(sProjectId);
                ProjectTaskSet.SetSubprojectId(sSubprojectId);
                ProjectTaskSet.Update();
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Copies the project chosen in ActionDuplicateID to a new project named after the
        /// substituted value, applies the action field values to the copy and saves it. Returns
        /// true without copying when a project whose name or code is the raw scan exists. Returns
        /// false when no source is set, it cannot be loaded, or the copy cannot be created or
        /// reloaded.
        /// </summary>
        public bool PerformActionDuplicateProject(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, out string sResult, out string sError)
        {
            sError = "";
            sResult = "";

            try
            {
                if (!CheckRequiredScans(ScansDictionary, out sError))
                {
                    return false;
                }

                int nActionType = GetActionType();
                if (nActionType != 8)
                {
                    return false;
                }

                string sValue = GetActionValue();
                if (string.IsNullOrEmpty(sValue))
                {
                    sValue = sScan;
                }
                CheckReplaceValueTags(sScan, ref sValue);
                string sUserGuid = GetGlobalUserSet(false).FindUserGuidByName(sScan, false);
                if (!string.IsNullOrEmpty(sUserGuid))
                {
                    //Needed for project punch codes to work
                    return false;
                }

                ProjectSet ProjectSet = new ProjectSet(GlobalVars);
                if (!string.IsNullOrEmpty(ProjectSet.QueryByNameOrCode(sScan)))
                {
                    //Project object already exists, nothing to do.
                    return true;
                }

                string sSourceProjectId = GetActionDuplicateId();
                if (string.IsNullOrEmpty(sSourceProjectId))
                {
                    sError = "No project ID has been supplied for duplication";
                    return false;
                }
                ProjectSet SourceProject = GetProjectSet(sSourceProjectId, true);
                if (SourceProject == null)
                {
                    sError = "Duplication project does not exist";
                    return false;
                }

                sScan = sValue;
                // Duplicate receives the source id and the new name, and returns the new project's
                // id, or an empty string when the copy failed.
                string sNewProjectId = SourceProject.Duplicate(sSourceProjectId, sScan);
                if (string.IsNullOrEmpty(sNewProjectId))
                {
                    sError = "Project duplication failed to create";
                    return false;
                }
                // The copy is loaded again by its new id so the action field values can be applied
                // and saved.
                ProjectSet NewProject = GetProjectSet(sNewProjectId, true);
                if (NewProject == null)
                {
                    sError = "Project duplication failed to load";
                    return false;
                }

                SetProjectPropertyObjectValues(NewProject, sScan);

                NewProject.Update();

                string sActionStatus = GetValue("ActionStatus");
                string sActionEmail = GetValue("ActionEmail");

                sResult = sActionStatus;
                if (string.IsNullOrEmpty(sActionStatus))
                {
                    string sActionValue = GetValue("ActionValue");
                    sResult = "Project duplicated";
                    if (!string.IsNullOrEmpty(sActionValue))
                    {
                        sResult = sResult + " with value: " + sActionValue;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Records a property and value for the caller in NewPropertyValues, flagged
        /// bRequiredScanBefore, instead of changing any record. The property is ActionField and the
        /// value is ActionValue after tag replacement; unlike the other actions, an empty
        /// ActionValue is not replaced by the scan. NewPropertyValues must not be null; a null list
        /// throws, and the exception comes back in sError.
        /// </summary>
        public bool PerformActionRequiredScanBeforeStart(ref string sScan, TaskSet TimelogWithDefaults, Dictionary<string, string> ScansDictionary, ref List<RecordsetPropertyValue> NewPropertyValues, out string sResult, out string sError)
        {
            sError = "";
            sResult = "";

            try
            {
                if (!CheckRequiredScans(ScansDictionary, out sError))
                {
                    return false;
                }

                int nActionType = GetActionType();
                if (nActionType != 9)
                {
                    return false;
                }

                string sName = GetName();
                string sProperty = GetActionField();
                string sValue = GetActionValue();
                CheckReplaceValueTags(sScan, ref sValue);
                string sCompareValue = sValue;
                if (string.IsNullOrEmpty(sCompareValue))
                {
                    sCompareValue = sScan;
                }
                CheckReplaceValueTags(sScan, ref sCompareValue);

                // As in the create actions, a scan equal to a user name makes this action fail.
                string sUserGuid = GetGlobalUserSet(false).FindUserGuidByName(sScan, false);
                if (!string.IsNullOrEmpty(sUserGuid))
                {
                    //Needed for project punch codes to work
                    return false;
                }

                foreach (RecordsetPropertyValue recordsetPropertyValue in NewPropertyValues)
                {
                    // An entry with the same property and value that is already flagged makes the
                    // action return false, so a repeated scan does not add the pair twice; entries
                    // without the flag do not count.
                    if ((recordsetPropertyValue.sProperty == sProperty) && (recordsetPropertyValue.sValue == sValue) && (recordsetPropertyValue.bRequiredScanBefore))
                    {
                        return false;
                    }
                }

                RecordsetPropertyValue NewPropertyValue = new RecordsetPropertyValue();
                NewPropertyValue.sProperty = sProperty;
                NewPropertyValue.sValue = sValue;
                NewPropertyValue.bRequiredScanBefore = true;
                NewPropertyValues.Add(NewPropertyValue);
                sResult = sName + ": " + sValue;
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        /// <summary>
        /// Returns the trimmed scan with every match of the REGEX(pattern) in sValue removed. It
        /// returns sScan as given when either input is empty, and the trimmed scan when there is no
        /// tag, the pattern is empty or it fails to parse. The REGEX( parsing matches
        /// CheckReplaceValueTags.
        /// </summary>
        private string CheckReplaceTaggedRegExValue(string sScan, string sValue)
        {
            if (string.IsNullOrEmpty(sScan))
            {
                return sScan;
            }
            if (string.IsNullOrEmpty(sValue))
            {
                return sScan;
            }

            sScan = sScan.Trim();

            sValue = sValue.Trim();

            //REGEX(pattern) - Value replaced with match of regex pattern
            string sRuleValue = sValue;
            int nRegExStart = -1;
            try
            {
                nRegExStart = sRuleValue.IndexOf("REGEX(");
                if (nRegExStart >= 0)
                {
                    int nPatternStart = nRegExStart + "REGEX(".Length;
                    string sPattern = sRuleValue.Substring(nPatternStart, (sRuleValue.Length - nPatternStart) - 1);
                    if (!string.IsNullOrEmpty(sPattern))
                    {
                        Regex Regex = new Regex(sPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        string sAltered = Regex.Replace(sScan, "");
                        return sAltered;
                    }
                }
            }
            catch (System.Exception ex)
            {
                string sError = ex.Message;
            }

            return sScan;
        }

        /// <summary>
        /// Trims text and pattern, then matches ignoring case with Multiline, so ^ and $ also match
        /// at line breaks. On a match it returns true with every match removed in sAlteredText.
        /// Example: "SKU-0042" with pattern "^SKU-" gives "0042". With no match sAlteredText is the
        /// untrimmed input, and an invalid pattern returns false with the parser's message in
        /// sError.
        /// </summary>
        public bool CheckRegexMatch(string sText, string sRegexPattern, out string sAlteredText, out string sError)
        {
            sAlteredText = sText;
            sError = "";

            if (string.IsNullOrEmpty(sText))
            {
                return false;
            }
            if (string.IsNullOrEmpty(sRegexPattern))
            {
                return false;
            }

            sText = sText.Trim();
            sRegexPattern = sRegexPattern.Trim();

            try
            {
                Regex Regex = new Regex(sRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                if (Regex.IsMatch(sText))
                {
                    sAlteredText = Regex.Replace(sText, "");
                    return true;
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Checks the require flags against keys already collected in ScansDictionary ("UserId",
        /// "ProjectId", "SubprojectId", "TaskId", "InventoryId") and returns the first unmet one as
        /// a "Please scan ... first" message. Flags 7 and 8 also need a UserId and then ask
        /// TaskSet.IsTimerRunning for that user. The dictionary is read only when a flag is set, so
        /// a null dictionary passes a rule with no flags; with a flag set it throws, and the
        /// calling action turns that into sError.
        /// </summary>
        public bool CheckRequiredScans(Dictionary<string, string> ScansDictionary, out string sError)
        {
            sError = "";

            //Required scans
            if (GetRuleRequireBit(1) && (!ScansDictionary.ContainsKey("UserId")))
            {
                sError = "Please scan username first";
                return false;
            }
            if (GetRuleRequireBit(2) && (!ScansDictionary.ContainsKey("ProjectId")))
            {
                sError = "Please scan project first";
                return false;
            }
            if (GetRuleRequireBit(5) && (!ScansDictionary.ContainsKey("SubprojectId")))
            {
                sError = "Please scan subproject first";
                return false;
            }
            if (GetRuleRequireBit(3) && (!ScansDictionary.ContainsKey("TaskId")))
            {
                sError = "Please scan project task first";
                return false;
            }
            if (GetRuleRequireBit(6) && (!ScansDictionary.ContainsKey("InventoryId")))
            {
                sError = "Please scan an inventory item first";
                return false;
            }
            if (GetRuleRequireBit(7))
            {
                //If Required Timer Running
                if (!ScansDictionary.ContainsKey("UserId"))
                {
                    sError = "Please scan username first";
                    return false;
                }
                // The timer checks use the user id taken from the scans, not the logged-in user.
                string sUserId = ScansDictionary["UserId"];
                bool bIsTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId);
                if (!bIsTimerRunning)
                {
                    sError = "A running timer is required first";
                    return false;
                }
            }
            if (GetRuleRequireBit(8))
            {
                //If Required Timer Min Not Running
                if (!ScansDictionary.ContainsKey("UserId"))
                {
                    sError = "Please scan username first";
                    return false;
                }
                string sUserId = ScansDictionary["UserId"];
                bool bIsTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId);
                if (bIsTimerRunning)
                {
                    sError = "A running timer must not already be active";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Renames and saves the rule unless the new name equals the current one ignoring case. An
        /// empty name becomes "&lt;current&gt; - copy", and the name actually stored is the one
        /// QueryUniqueName returns on a fresh set.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sCurrName = GetName();
            if (string.Compare(sCurrName, sNewName, true) == 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(sNewName))
            {
                sNewName = sCurrName + " - copy";
            }

            BarcodeRuleSet BarcodeRuleSet = new BarcodeRuleSet(GlobalVars);
            sNewName = BarcodeRuleSet.QueryUniqueName(sNewName);

            SetValue("Name", sNewName);
            Update();
        }

        /// <summary>
        /// Copies the first row of this set into a newly created rule and returns the new GUID, or
        /// an empty string when this set or the new one has no row. The name passes through
        /// QueryUniqueName first.
        /// </summary>
        public string Duplicate(string sNewName)
        {
            // The DataTableCollection indexer returns null when no table with that name has been
            // filled.
            DataTable CurrentTable = Tables[sDbTable];
            if (CurrentTable == null)
            {
                return "";
            }
            if (CurrentTable.Rows.Count == 0)
            {
                return "";
            }

            BarcodeRuleSet BarcodeRuleSet = new BarcodeRuleSet(GlobalVars);
            sNewName = BarcodeRuleSet.QueryUniqueName(sNewName);

            BarcodeRuleSet NewBarcodeRuleSet = new BarcodeRuleSet(GlobalVars);
            string sGuid = NewBarcodeRuleSet.CreateRecord();

            DataTable NewTable = NewBarcodeRuleSet.Tables[NewBarcodeRuleSet.sDbTable];
            if (NewTable == null)
            {
                return "";
            }
            if (NewTable.Rows.Count == 0)
            {
                return "";
            }

            DateTime Now = new DateTime();
            Now = DateTime.Now;
            string sUserTime = Now.ToShortDateString() + " " + Now.ToLongTimeString();

            // Copying the whole ItemArray also copies GUID, Created and Modified from the source,
            // so those three are set again right after. The timestamps come from the local clock,
            // without the user time-zone conversion the action handlers use.
            NewTable.Rows[0].ItemArray = CurrentTable.Rows[0].ItemArray;
            NewTable.Rows[0]["GUID"] = sGuid;
            NewTable.Rows[0]["Created"] = sUserTime;
            NewTable.Rows[0]["Modified"] = sUserTime;
            // The name is set after the row copy; set earlier, it would be overwritten by the
            // source's name.
            NewBarcodeRuleSet.SetValue("Name", sNewName);
            NewBarcodeRuleSet.Update();

            return NewBarcodeRuleSet.GetGUID();
        }

        /// <summary>
        /// Builds the context menu for one rule: a "Barcode rule: &lt;name&gt;" submenu with
        /// Properties, New rule, Delete (double confirmation) and Duplicate (prompting for a name,
        /// proposed as "&lt;name&gt; - Copy"), plus Run script for administrators. An Admin submenu
        /// with Scripts is added only for administrators when the selected record is also a barcode
        /// rule. The base class items follow after a separator, and with no record loaded the list
        /// is empty.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> MenuCmdItems = new List<MenuCmdItem>();

            if (!HasRecord())
            {
                return MenuCmdItems;
            }

            // Table names are compared ignoring case to tell whether the selected record is a
            // barcode rule too.
            bool bIsBarcodeRuleSet = ((SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == sDbTable.ToLower()));
            bool bIsAdmin = ((GlobalVars.UserLogin != null) && (GlobalVars.UserLogin.bAdmin));

            MenuCmdItem BarcodeRuleItem = new MenuCmdItem("Barcode rule: " + GetName(), Images.RECORD_BARCODEMACRO_ENABLED);
            BarcodeRuleItem.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            BarcodeRuleItem.Items.Add(new MenuCmdItem("New rule", Images.ADD, this, typeof(BarcodeRuleSet)));
            BarcodeRuleItem.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.YesNoWithDoubleVerification("Delete Rule", string.Format("Are you sure you want to delete the rule?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName()), Prompt.sDoubleVerifyYES)));
            BarcodeRuleItem.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this, Prompt.PromptForValue("Duplicate Rule", "Are you sure you want to duplicate this rule?\r\nEnter a new name to proceed.", GetName() + " - Copy", false)));

            if (bIsAdmin)
            {
                BarcodeRuleItem.Items.Add(new MenuCmdItem("-", ""));
                BarcodeRuleItem.Items.Add(new MenuCmdItem("Run script", Images.WORKING, this, this));
            }

            MenuCmdItems.Add(BarcodeRuleItem);

            if (bIsBarcodeRuleSet)
            {
                if (bIsAdmin)
                {
                    MenuCmdItem AdministratorMenuItem = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this);
                    AdministratorMenuItem.Items.Add(new MenuCmdItem("Scripts", Images.RECORD_SCRIPT_ENABLED, this, "ShowScriptGridView"));
                    MenuCmdItems.Add(AdministratorMenuItem);
                }
            }

            List<MenuCmdItem> BaseMenuCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if ((BaseMenuCmdItems != null) && (BaseMenuCmdItems.Count > 0))
            {
                MenuCmdItems.Add(new MenuCmdItem("-", ""));
                MenuCmdItems.AddRange(BaseMenuCmdItems);
            }

            return MenuCmdItems;
        }

        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            return new List<MenuCmdItem>() { new MenuCmdItem("New rule", Images.ADD, this, typeof(BarcodeRuleSet)) };
        }

        /// <summary>
        /// Handles the rule's own commands and passes the rest to the base class. sNewRecordId
        /// starts as this rule's GUID and, after Duplicate, becomes the copy's GUID, which is empty
        /// if duplication failed. Duplicate and Rename use the prompt's entered text when there is
        /// some, otherwise the current name; for Rename an unchanged name does nothing.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();
            string sGuid = GetGUID();
            string sNewName = GetName();
            switch (sMenuText)
            {
                case "Duplicate":
                    if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null) && (MenuCmdItem.Prompt.bValueEntered) && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sNewName = MenuCmdItem.Prompt.sValue;
                    }
                    sNewRecordId = Duplicate(sNewName);
                    break;

                case "Rename":
                    if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null) && (MenuCmdItem.Prompt.bValueEntered) && !string.IsNullOrEmpty(MenuCmdItem.Prompt.sValue))
                    {
                        sNewName = MenuCmdItem.Prompt.sValue;
                    }
                    RenameAndUpdate(sNewName);
                    break;

                // The script runs with an empty scan, no time-log defaults and no scan dictionary;
                // its output, or "Success!" when RunActionScript returns nothing, is shown in an
                // OK prompt attached to the menu item.
                case "Run script":
                    if (string.IsNullOrEmpty(GetActionScriptId()))
                    {
                        // The prompt is attached to the menu item for the caller to show, and the
                        // return skips the script run.
                        MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Script", "First choose a script to run.");
                        return;
                    }
                    else
                    {
                        string sResult = RunActionScript("");
                        if (string.IsNullOrEmpty(sResult))
                        {
                            sResult = "Success!";
                        }
                        MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Script", sResult);
                    }
                    break;

                default:
                    base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                    break;
            }
        }

        /// <summary>
        /// Starts from columns generated from the property descriptors and turns off sorting for
        /// the action type, script, duplicate source and the three condition types; their cells are
        /// TreeListItem objects built in GetPropertyObjectValue rather than plain column values.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> GridColumns = CreateGridColumnsFromPropertyDescriptors();

            GridColumn FilterTypeCol = FindGridColumnByDbName(GridColumns, "ActionType_Property");
            if (FilterTypeCol != null)
            {
                FilterTypeCol.bCanSortBy = false;
            }

            GridColumn ActionScriptCol = FindGridColumnByDbName(GridColumns, "ActionScript_Property");
            if (ActionScriptCol != null)
            {
                ActionScriptCol.bCanSortBy = false;
            }

            GridColumn ActionDuplicateCol = FindGridColumnByDbName(GridColumns, "ActionDuplicate_Property");
            if (ActionDuplicateCol != null)
            {
                ActionDuplicateCol.bCanSortBy = false;
            }

            GridColumn ActionRuleType1Col = FindGridColumnByDbName(GridColumns, "RuleType1_Property");
            if (ActionRuleType1Col != null)
            {
                ActionRuleType1Col.bCanSortBy = false;
            }

            GridColumn ActionRuleType2Col = FindGridColumnByDbName(GridColumns, "RuleType2_Property");
            if (ActionRuleType2Col != null)
            {
                ActionRuleType2Col.bCanSortBy = false;
            }

            GridColumn ActionRuleType3Col = FindGridColumnByDbName(GridColumns, "RuleType3_Property");
            if (ActionRuleType3Col != null)
            {
                ActionRuleType3Col.bCanSortBy = false;
            }

            return GridColumns;
        }

        /// <summary>
        /// The default grid shows name, action type and description after the base defaults.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> GridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);
            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "Name");
            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "ActionType_Property");
            FindAndAddGridColumnByDbColumn(AllGridColumns, GridColumns, "Description");
            return GridColumns;
        }

        /// <summary>
        /// Qualifies three property names with the table name so queries address the underlying
        /// columns; every other property goes to the base mapping.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {
                case "Folder_Property":
                    return sDbTable + ".Folder";
                case "ActionFieldList_Property":
                    return sDbTable + ".ActionFieldList";
                case "RuleChoices_Property":
                    return sDbTable + ".RuleChoices";
            }

            return base.GetDbColumnFromProperty(sProperty);
        }

        /// <summary>
        /// Rebuilds the folder hierarchy instead of calling the base implementation.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions Options)
        {
            RebuildRecordHierarchyByFolder();
        }

        /// <summary>
        /// Appends BarcodeRules.Folder to the SELECT list; the base implementation is not called,
        /// so nothing else is added here.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect += ",\r\n    BarcodeRules.Folder";
        }

        //Gets the property object value that this underlying database column represents
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            // Combo-backed properties return a TreeListItem pairing display text with the stored
            // code or id. Character and require flags come back as the strings "true" and "false"
            // from the Get Bit helpers, while the two ActionContinueRules flags come back as bool.
            // TestValue and TestResults read the static test fields, so every rule shows the last
            // test run on any rule.
            switch (sDbColumn)
            {
                case "RuleType1_Property":
                    return new TreeListItem(GetRuleType1AsText(), GetValue("RuleType1"));
                case "RuleType2_Property":
                    return new TreeListItem(GetRuleType2AsText(), GetValue("RuleType2"));
                case "RuleType3_Property":
                    return new TreeListItem(GetRuleType3AsText(), GetValue("RuleType3"));
                case "ActionType_Property":
                    return new TreeListItem(GetActionTypeAsText(), GetValue("ActionType"));

                case "ActionFieldList_Property":
                    return new MultilineRecordsetTextProperty(this, "ActionFieldList", 0, 0);

                //Rule bits-field properties
                case "AllowLetters_Property":
                    return GetRuleAlphaBit();
                case "AllowNumbers_Property":
                    return GetRuleNumericBit();
                case "AllowSpecial_Property":
                    return GetRuleSpecialBit();
                case "AllowSpaces_Property":
                    return GetRuleSpacesBit();
                case "AllowZero_Property":
                    return GetRuleGtZeroBit();

                //Rule required bits-field properties

                case "RequireUser_Property":
                    return GetRuleRequireUserBit();
                case "RequireProject_Property":
                    return GetRuleRequireProjectBit();
                case "RequireSubproject_Property":
                    return GetRuleRequireSubprojectBit();
                case "RequireProjectTask_Property":
                    return GetRuleRequireProjectTaskBit();
                case "RequireTimerRunning_Property":
                    return GetRuleRequireTimerRunningBit();
                case "RequireTimerNotRunning_Property":
                    return GetRuleRequireTimerNotRunningBit();
                case "RequireScans_Property":
                    return GetRequireScansCheckList();

                //Action bits-field properties
                case "ActionContinueRules_Property":
                    return GetActionProcessingBit(1);
                case "ActionAllowMultiTimers_Property":
                    return GetActionProcessingBit(2);
 
                case "ActionScript_Property":
                    return new TreeListItem(GetActionScriptName(), GetValue("ActionScriptID"));

                case "ActionDuplicate_Property":
                    return new TreeListItem(GetActionDuplicateName(), GetValue("ActionDuplicateID"));

                case "TestValue_Property":
                    return sTestValue;
                case "TestResults_Property":
                    return sTestResults;

                case "RuleChoices_Property":
                    {
                        return new MultilineRecordsetTextProperty(this, "RuleChoices", 0, 0);
                    }
            }

            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }


        //Sets the underlying database column that this property object represents
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            // Routes grid edits. Flag properties convert the incoming object with
            // Globals.StringToBool before setting their position, and the allow flags are stored
            // inverted by SetRuleBit. Setting TestValue runs CheckMatch and refreshes TestResults;
            // a value assigned to TestResults is ignored.
            switch (sDbColumn)
            {
                case "RuleType1_Property":
                    SetRuleType1(obj);
                    break;
                case "RuleType2_Property":
                    SetRuleType2(obj);
                    break;
                case "RuleType3_Property":
                    SetRuleType3(obj);
                    break;
                case "ActionType_Property":
                    SetActionType(obj);
                    break;
                case "ActionFieldList_Property":
                    SetActionFieldList(obj);
                    break;

                //Rule bits-field properties
                case "AllowLetters_Property":
                    SetRuleAlphaBit(Globals.StringToBool(obj));
                    break;
                case "AllowNumbers_Property":
                    SetRuleNumericBit(Globals.StringToBool(obj));
                    break;
                case "AllowSpecial_Property":
                    SetRuleSpecialBit(Globals.StringToBool(obj));
                    break;
                case "AllowSpaces_Property":
                    SetRuleSpacesBit(Globals.StringToBool(obj));
                    break;
                case "AllowZero_Property":
                    SetRuleGtZeroBit(Globals.StringToBool(obj));
                    break;

                //Rule required bits-field properties

                case "RequireUser_Property":
                    SetRuleRequireUserBit(Globals.StringToBool(obj));
                    break;
                case "RequireProject_Property":
                    SetRuleRequireProjectBit(Globals.StringToBool(obj));
                    break;
                case "RequireSubproject_Property":
                    SetRuleRequireSubprojectBit(Globals.StringToBool(obj));
                    break;
                case "RequireProjectTask_Property":
                    SetRuleRequireProjectTaskBit(Globals.StringToBool(obj));
                    break;
                case "RequireTimerRunning_Property":
                    SetRuleRequireTimerRunningBit(Globals.StringToBool(obj));
                    break;
                case "RequireTimerNotRunning_Property":
                    SetRuleRequireTimerNotRunningBit(Globals.StringToBool(obj));
                    break;
                case "RequireScans_Property":
                    SetRequireScansCheckList(obj);
                    break;

                //Action bits-field properties
                case "ActionContinueRules_Property":
                    SetActionProcessingBit(1, Globals.StringToBool(obj));
                    break;
                case "ActionAllowMultiTimers_Property":
                    SetActionProcessingBit(2, Globals.StringToBool(obj));
                    break;

                case "ActionScript_Property":
                    SetActionScriptIdUpdate(obj);
                    break;

                case "ActionDuplicate_Property":
                    SetActionDuplicateIdUpdate(obj);
                    break;


                //--------------------------------------------------------

                case "TestValue_Property":
                    TestValueForMatch(obj);
                    break;

                case "TestResults_Property":
                    break;

                case "RuleChoices_Property":
                    SetRuleChoices(obj);
                    break;

                default:
                    base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                    break;
            }
        }

        //Combobox choices that should be displayed for a column
        public override TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            // Supplies combo lists for the condition types, the action type, the script and the
            // duplicate source; every other column goes to the base class.
            switch (sDbColumn)
            {
                case "RuleType1_Property":
                    return GetRuleTypeChoices();
                case "RuleType2_Property":
                    return GetRuleTypeChoices();
                case "RuleType3_Property":
                    return GetRuleTypeChoices();
                case "ActionType_Property":
                    return GetActionTypeChoices();

                case "ActionScript_Property":
                    {
                        // The script list is rebuilt through GetGlobalScriptSet(true) and stored
                        // in GlobalVars each time these choices are requested, passing false for
                        // the all option and true for the none option.
                        GlobalVars.GlobalScriptSet = GetGlobalScriptSet(true);
                        return GlobalVars.GlobalScriptSet.GetPropertyComboBoxListChoices("", false, true);
                    }

                case "ActionDuplicate_Property":
                    {
                        // Projects are offered only for action type 8; any other type gets a
                        // single "Unknown duplication type" item with an empty value.
                        int nActionType = GetValueAsInt("ActionType");
                        if (nActionType == 8)
                        {
                            GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                            return GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, true);
                        }
                        List<TreeListItem> WLItems = new List<TreeListItem>();
                        WLItems.Add(new TreeListItem("Unknown duplication type", ""));
                        System.ComponentModel.TypeConverter.StandardValuesCollection StandardValuesCollection = new System.ComponentModel.TypeConverter.StandardValuesCollection(WLItems);
                        return StandardValuesCollection;
                    }
            }
            return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            // Adds this rule's properties to the base list, grouped by CategorySorterAttribute
            // into Name and Description, Rules, Action, Extras and Test. The Run script and
            // Duplicate entries are added only when the stored ActionType is 1 or 8, so which of
            // them appear depends on the action type at the moment the descriptors are built.
            List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

            bool bIsTypeRunScript = (HasColumn("ActionType") && IsActionTypeRunScript());
            bool bIsTypeProjectDuplication = (HasColumn("ActionType") && IsActionTypeDuplicate());

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "Name", new Attribute[]
                            { new CategorySorterAttribute("Name and Description", 1, 5),
                                new DescriptionAttribute("Name of the rule"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description", new Attribute[]
                            { new CategorySorterAttribute("Name and Description", 1, 5),
                                new DescriptionAttribute("Additional information"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(2)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Active", "Active", new Attribute[]
                            { new CategorySorterAttribute("Name and Description", 1, 5),
                                new DescriptionAttribute("Is the rule used"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(3),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter))
                            }));
            // The display name "Order" is bound to the RuleOrder column.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Order", "RuleOrder", new Attribute[]
                            { new CategorySorterAttribute("Name and Description", 1, 5),
                                new DescriptionAttribute("Sequence to test this rules"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(4)
                            }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Allow letters", "AllowLetters_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Allow letters to be scanned"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter))
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Allow numbers", "AllowNumbers_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Allow numbers to be scanned"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(2),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter))
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Allow special characters", "AllowSpecial_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Allow special characters to be scanned"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(3),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter))
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Allow spaces", "AllowSpaces_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Allow spaces to be scanned"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(4),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter))
                            }));
            // Setting this to No stores the zero flag, which makes AllowCharacterChoices require
            // values above 0.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Allow 0 values", "AllowZero_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Allow zero value to be scanned"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(5),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter))
                            }));
            // Each condition type pairs with the condition value below it; the type codes are
            // listed in GetRuleTypeDbValueTranslation.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Condition type 1", "RuleType1_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Starts with, ends with, or contains"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(6)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Condition value 1", "RuleValue1", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Starts with, ends with, or contains this value"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(7)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Condition type 2", "RuleType2_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Starts with, ends with, or contains"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(8)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Condition value 2", "RuleValue2", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Starts with, ends with, or contains this value"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(9)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Condition type 3", "RuleType3_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Starts with, ends with, or contains"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(10)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Condition value 3", "RuleValue3", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Starts with, ends with, or contains this value"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(11)
                            }));
            // Entries are comma-separated and compared ignoring case after trimming; see
            // CheckMatchChoices.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Contains these choices", "RuleChoices_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Comma-separated list of choices"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(12),
                                new TypeConverterAttribute(typeof(TextValueStringConverter)),
                            }));

            // The individual require flags are edited through this one check list; the separate
            // Require property names are still handled by the get and set overrides.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Require scans", "RequireScans_Property", new Attribute[]
                            { new CategorySorterAttribute("Rules", 2, 5),
                                new DescriptionAttribute("Select which scans (and timer state) must already be present before this rule can run"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(20)
                            }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Perform action", "ActionType_Property", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Perform this action when scan rules are successful"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1)
                            }));
            // Shown only for the run-script action type, so the ReadOnly attribute it gets is
            // false.
            if (bIsTypeRunScript)
            {
                PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Run script", "ActionScript_Property", new Attribute[]
                                { new CategorySorterAttribute("Action", 3, 5),
                                    new DescriptionAttribute("Run this script if the scan rules are successful"),
                                    new BrowsableAttribute(true),
                                    new ReadOnlyAttribute(!bIsTypeRunScript),
                                    new PropertyOrderAttribute(2)
                                }));
            }
            if (bIsTypeProjectDuplication)
            {
                PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Duplicate", "ActionDuplicate_Property", new Attribute[]
                                { new CategorySorterAttribute("Action", 3, 5),
                                    new DescriptionAttribute("Duplicate this item"),
                                    new BrowsableAttribute(true),
                                    new ReadOnlyAttribute(!bIsTypeProjectDuplication),
                                    new PropertyOrderAttribute(2)
                                }));
            }
            // ActionValue may hold [SCAN], REGEX(pattern), REGEXALLRULES or a notes tag, all
            // resolved at action time.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Save value", "ActionValue", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Set this value into the record field"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(5)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Save to field", "ActionField", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Record field to save value into"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(6)
                            }));


            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Save value 2", "ActionValue2", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Set this value into the record field"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(7)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Save to field 2", "ActionField2", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Record field to save value into"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(8)
                            }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Save value 3", "ActionValue3", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Set this value into the record field"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(9)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Save to field 3", "ActionField3", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Record field to save value into"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(10)
                            }));
            // Holds property names separated by commas, or "jsonName~Field" pairs when a JSON
            // condition is used.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Save scan values to fields", "ActionFieldList_Property", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Save multiple values from scan to these fields"),
                                new TypeConverterAttribute(typeof(TextValueStringConverter)),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(11)
                            }));
            // Stored as position 2 of ActionContinueRules and read by PerformActionToggleTimer.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Allow multiple timers for user", "ActionAllowMultiTimers_Property", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Allow users to have multiple timers running simultaneously"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(15),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter))
                            }));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Status message", "ActionStatus", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Display this status when successful"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(20)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Send email", "ActionEmail", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Send an email when successful"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(21)
                            }));

            // Position 1 of ActionContinueRules; when off, QueryMatchesAndPerformActions stops
            // after this rule.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Continue rules", "ActionContinueRules_Property", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Continue processing other rules"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(30),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter))
                            }));
            // Plain boolean column reported to the caller as bContinueProcessingScans.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Continue barcode processing", "ActionContinueProc", new Attribute[]
                            { new CategorySorterAttribute("Action", 3, 5),
                                new DescriptionAttribute("Continue processing barcode scanning logic that may include projects, tasks, users, etc."),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(31),
                                new ColumnValueTypeAttribute(typeof(bool)),
                                new TypeConverterAttribute(typeof(YesNoConverter))
                            }));

            // Folder values drive the hierarchy built in InsertSummaryRows.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Folder", "Folder_Property", new Attribute[]
                            { new CategorySorterAttribute("Extras", 4, 5),
                                new DescriptionAttribute("Organize by folder"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(20)
                            }));

            // The Test category edits the static test fields, so its values are shared across all
            // rules.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Test value", "TestValue_Property", new Attribute[]
                            { new CategorySorterAttribute("Test", 4, 5),
                                new DescriptionAttribute("Enter a value to test this rule"),
                                new BrowsableAttribute(true),
                                new PropertyOrderAttribute(1)
                            }));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Test results", "TestResults_Property", new Attribute[]
                            { new CategorySorterAttribute("Test", 4, 5),
                                new DescriptionAttribute("Results of the test value"),
                                new BrowsableAttribute(true),
                                new ReadOnlyAttribute(true),
                                new PropertyOrderAttribute(2)
                            }));


            return PropertyDescriptors;
        }
    }
}
