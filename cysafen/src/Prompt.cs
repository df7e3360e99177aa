/*
 * Describes one dialog or data-entry prompt and checks a scanned value against the rules stored on
 * it. CheckRules trims the scan and runs its checks in a fixed order: the character-class bits in
 * sRuleBits, an optional greater-than-zero test, the comma list in sRuleChoices, a comparison
 * chosen by nRuleType against sContainsValue, and last a rule script looked up by sRuleScriptId.
 * The first check that fails returns false and puts its message in sError. The context ids
 * (timelog, user, task, project and so on) and sRecordsetId are read only when a rule script runs.
 * Static factories return prompts preset for confirmations, cancel messages, value entry and
 * double-verified yes/no questions.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace cysafen
{
    public class Prompt
    {
        // ===================================================================
        // properties
        // ===================================================================
        public string sTitle { get; set; } = "";
        public string sPrompt { get; set; } = "";
        public string sValue { get; set; } = "";
        public string sField { get; set; } = "";
        /// <summary>
        /// One character per rule, read by GetRuleBit with rule 1 at index 0. A '1' forbids letters
        /// (1), digits (2), special characters (3) or spaces (4), or requires a value above zero
        /// (5). Missing positions or any other character leave the rule off, so an empty string
        /// imposes no rules.
        /// </summary>
        public string sRuleBits { get; set; } = "";
        /// <summary>
        /// Operand for the nRuleType comparison in CheckRules. Text rules compare it trimmed and
        /// lower-cased, numeric rules parse it with Globals.StringToDouble, and LENGTH parses it
        /// with Globals.StringToLong.
        /// </summary>
        public string sContainsValue { get; set; } = "";
        /// <summary>
        /// Comma-separated list of allowed values; CheckRules trims this property in place before
        /// using it.
        /// </summary>
        public string sRuleChoices { get; set; } = "";
        /// <summary>
        /// Id of a ScriptSet that CheckRules runs last. An empty id, or an id for which QueryById
        /// finds no row, skips the script and the value passes.
        /// </summary>
        public string sRuleScriptId { get; set; } = "";
        public string sDoubleVerifyAnswer { get; set; } = "";

        /// <summary>
        /// Not set by PromptForValue, which puts its initial text into sValue instead.
        /// </summary>
        public string sInitialValue { get; set; } = "";


        // auto restricts Task/Project to chosen projectid
        public string sConditionProjectId { get; set; } = "";
        // auto restricts Tasks (of the chosen projectid) to chosencategoryid
        public string sConditionCategoryId { get; set; } = "";
        // auto restricts Tasks (of the chosen projectid) to these comma delimited list of task names
        public string sConditionTaskNames { get; set; } = "";
        public bool bScanValue = true;
        /// <summary>
        /// The confirmation and message factories set this false; PromptForValue sets it true.
        /// </summary>
        public bool bCollectValue = true;
        public object UserObject1 = "";
        public object UserObject2 = "";
        public object UserObject3 = "";
        public string sRecordsetId { get; set; } = "";
        public bool bRequestQty;
        public double dQtyEntered = 0;
        /// <summary>
        /// Defaults to true on every instance; YesNoWithDoubleVerification pairs it with the
        /// expected text in sDoubleVerifyAnswer.
        /// </summary>
        public bool bDoubleVerifyWithAnswer = true;
        /// <summary>
        /// Static, so changing this text or sDoubleVerifyYES affects every prompt.
        /// </summary>
        public static string sDoubleVerifyPROMPT = "Enter YES to proceed";
        public static string sDoubleVerifyYES = "YES";
        public StMessageBoxIcon MbIcon = StMessageBoxIcon.Exclamation;               // icon type for this prompt
        public StMessageBoxButtons MbButtons = StMessageBoxButtons.YesNo;           // button type for this prompt
        public string sTimelogId { get; set; } = "";
        public string sUserId { get; set; } = "";
        public string sTaskId { get; set; } = "";
        public string sProjectId { get; set; } = "";
        public string sSubprojectId { get; set; } = "";
        public string sCategoryId { get; set; } = "";
        public string sClientId { get; set; } = "";
        public string sInventoryId { get; set; } = "";
        public string sToolId { get; set; } = "";
        /// <summary>
        /// Left out of data-contract serialization; CheckRuleScript hands it to ScriptSet and
        /// BaseDataSet.
        /// </summary>
        [IgnoreDataMember]
        public GlobalVars GlobalVars;
        // ====================================================================
        // is a multi-line text field
        // ====================================================================
        public bool bMultiline;
        // ===================================================================
        // what kind of wizard or record is calling this prompt?
        // ===================================================================
        public int nRuleType;
        public int nInfoType;               // Info type used by data entry
        /// <summary>
        /// Among the factories below, only SimpleCancelMessage sets this true.
        /// </summary>
        public bool bCancelOperation = false;
        public bool bValueEntered { get; set; }
        /// <summary>
        /// Returns true only when the value passes every check. On failure sError holds a message,
        /// most of them built from sFieldName, and the later checks are skipped. Every later check
        /// sees the trimmed value, so leading or trailing spaces never trip the space rule.
        /// </summary>
        public bool CheckRules(string sScan, string sFieldName, out string sError)
        {
            sError = "";

            // require input
            sScan = sScan.Trim();
            // A scan made only of whitespace trims to empty and fails here.
            if (sScan.Length == 0)
            {
                sError = "Please scan a value";
                return false;
            }

            // check for alpha
            if (!AllowAlphaChars())
            {
                // AllowAlphaChars is false only when rule bit 1 is '1'. The digit, special, space
                // and greater-than-zero checks below read their bits the same inverted way.
                if (Globals.HasAlphaChars(sScan))
                {
                    sError = sFieldName + " does not allow letters (alpha characters).\r\n\r\nCheck your barcode label and scan again.";
                    return false;
                }
            }

            // check for numeric
            if (!AllowNumericChars())
            {
                if (Globals.HasNumericChars(sScan))
                {
                    sError = sFieldName + " does not allow numbers.\r\n\r\nCheck your barcode label and scan again.";
                    return false;
                }
            }

            // check for special
            if (!AllowSpecialChars())
            {
                if (Globals.HasSpecialChars(sScan))
                {
                    sError = sFieldName + " does not allow special characters (!@#$%^&*(), etc).\r\n\r\nCheck your barcode label and scan again.";
                    return false;
                }
            }

            // check for spaces
            if (!AllowSpacesChars())
            {
                if (Globals.HasSpaceChars(sScan))
                {
                    sError = sFieldName + " does not allow spaces.\r\n\r\nCheck your barcode label and scan again.";
                    return false;
                }
            }

            // check greater than zero
            if (!AllowGtZero())
            {
                // Whatever Globals.StringToDouble makes of the scan must be strictly positive;
                // zero fails.
                if (Globals.StringToDouble(sScan) <= 0)
                {
                    sError = sFieldName + " requires values greater than 0.\r\n\r\nCheck your barcode label and scan again.";
                    return false;
                }
            }

            // check for list values
            sRuleChoices = sRuleChoices.Trim();
            // An empty choice list skips this whole block.
            if (sRuleChoices.Length > 0)
            {
                // check for beginning of line?
                bool bMatchExact = (nRuleType == (int)Globals.RUL_RULE_TYPE.EQUAL_TO);
                // When nRuleType is EQUAL_TO, a choice must equal the whole scan, ignoring case.
                // With any other rule type, a choice only has to appear inside the scan. For
                // example, the choices 'Red, Blue' accept 'dark blue' unless the rule type is
                // EQUAL_TO.
                bool bMatchFound = false;
                var sParts = sRuleChoices.Split(',').ToList();
                for (int i = 0; i < sParts.Count; i++)
                {
                    string sChoice = sParts[i].ToLower().Trim();
                    bool bContained = sScan.ToLower().Contains(sChoice);
                    bool bExact = string.Compare(sScan.ToLower(), sChoice, true) == 0;
                    if ((bMatchExact && bExact) || !bMatchExact && bContained)
                    {
                        bMatchFound = true;
                        break;
                    }
                }
                // As a fallback, the scan may also match one of the untrimmed list entries
                // exactly, with case.
                if (!bMatchFound && sParts.IndexOf(sScan) < 0)
                {
                    sError = sFieldName + " must be one of these choices:\r\n\r\n " + sRuleChoices + "\r\n\r\nCheck your barcode label and scan again.";
                    return false;
                }

            }

            // BUILD RULE REQUIREMENTS
            if (nRuleType > 0 && sContainsValue.Length > 0)
            {
                // This block runs only when a rule type is set and sContainsValue is non-empty.
                // The scan and the operand are compared lower-cased, and both are parsed as
                // numbers up front for the numeric cases.
                string sRuleMatch = sContainsValue.Trim().ToLower();
                string sScanLower = sScan.ToLower();
                int nPos = sScanLower.IndexOf(sRuleMatch);
                int nLenScan = sScanLower.Length;
                int nLenMatch = sRuleMatch.Length;
                int nEndPos = nLenScan - nLenMatch;
                double dFormValue = Globals.StringToDouble(sScan);
                double dRuleMatchValue = Globals.StringToDouble(sContainsValue);
                // Each case returns false when it fails; a rule type with no case here passes.
                switch (nRuleType)
                {
                    // Passes only when the first occurrence of the operand starts at index 0.
                    case (int)Globals.RUL_RULE_TYPE.BEGINS_WITH:
                        if (nPos != 0)
                        {
                            sError = "The value must begin with '" + sContainsValue + "'";
                            return false;
                        }
                        break;

                    case (int)Globals.RUL_RULE_TYPE.CONTAINS:
                        if (nPos < 0)
                        {
                            sError = "The value must contain '" + sContainsValue + "'";
                            return false;
                        }
                        break;

                    case (int)Globals.RUL_RULE_TYPE.ENDS_WITH:
                        if (!sScanLower.EndsWith(sRuleMatch))
                        {
                            sError = "The value must end with '" + sContainsValue + "'";
                            return false;
                        }
                        break;

                    case (int)Globals.RUL_RULE_TYPE.EQUAL_TO:
                        if (string.Compare(sScanLower, sRuleMatch, true) != 0)
                        {
                            sError = "The value must be equal to '" + sContainsValue + "'";
                            return false;
                        }
                        break;

                    // Inclusive bound: a scan of 5 against an operand of 5 passes here but fails
                    // the LESS_THAN case below.
                    case (int)Globals.RUL_RULE_TYPE.LESS_THAN_EQ:
                        if (dFormValue > dRuleMatchValue)
                        {
                            sError = "The value must be less than '" + sContainsValue + "'";
                            return false;
                        }
                        break;

                    case (int)Globals.RUL_RULE_TYPE.GREATER_THAN_EQ:
                        if (dFormValue < dRuleMatchValue)
                        {
                            sError = "The value must be greater than '" + sContainsValue + "'";
                            return false;
                        }
                        break;

                    // Compares the trimmed scan's character count with the operand parsed as a
                    // whole number. With an operand of '6', 'abc123' passes and 'abc12' fails.
                    case (int)Globals.RUL_RULE_TYPE.LENGTH:
                        if (sScanLower.Length != Globals.StringToLong(sContainsValue))
                        {
                            sError = "The value must be this length: '" + Globals.StringToLong(sContainsValue).ToString() + "'";
                            return false;
                        }
                        break;

                    case (int)Globals.RUL_RULE_TYPE.LESS_THAN:
                        if (dFormValue >= dRuleMatchValue)
                        {
                            sError = "The value must be less than '" + sContainsValue + "'";
                            return false;
                        }
                        break;

                }

            }

            // check for rule script
            if (CheckRuleScript(sScan, sFieldName, out sError) == false)
                return false;

            // valid
            return true;
        }

        // ====================================================================
        // rule bits
        // ====================================================================
        private bool AllowAlphaChars()
        {
            // True when rule bit 1 is clear or missing, because GetRuleAlphaBit reports "1" for a
            // clear bit.
            return (GetRuleAlphaBit() == "1");
        }

        private bool AllowNumericChars()
        {
            return (GetRuleNumericBit() == "1");
        }

        private bool AllowSpecialChars()
        {
            return (GetRuleSpecialBit() == "1");
        }

        private bool AllowSpacesChars()
        {
            return (GetRuleSpacesBit() == "1");
        }

        private bool AllowGtZero()
        {
            return (GetRuleGtZeroBit() == "1");
        }

        /// <summary>
        /// Runs the optional rule script against the scan and returns its pass or fail result.
        /// Before running, it copies the prompt's context ids onto the ScriptSet so the script can
        /// read them, and it passes along the recordset named by sRecordsetId.
        /// </summary>
        private bool CheckRuleScript(string sScan, string sFieldName, out string sError)
        {
            sError = "";

            // With no script configured, the value passes.
            if (string.IsNullOrEmpty(sRuleScriptId))
                return true;
            ScriptSet ssRule = new ScriptSet(this.GlobalVars);
            // A script id that finds no rows also passes rather than blocking entry.
            if (ssRule.QueryById(sRuleScriptId) < 1)
                return true;

            var RecordsetForTemp = new BaseDataSet(this.GlobalVars).GetRecordSetFromIdOnly(sRecordsetId, false);
            ssRule.sScriptTempTimelogId = sTimelogId;
            ssRule.sScriptTempUserId = sUserId;
            ssRule.sScriptTempTaskId = sTaskId;
            ssRule.sScriptTempProjectId = sProjectId;
            ssRule.sScriptTempSubprojectId = sSubprojectId;
            ssRule.sScriptTempCategoryId = sCategoryId;
            ssRule.sScriptTempClientId = sClientId;
            ssRule.sScriptTempInventoryId = sInventoryId;
            ssRule.sScriptTempToolId = sToolId;
            bool bPassRuleTest = true;
            ssRule.RunAsBoolResult(sScan, sFieldName, out bPassRuleTest, out sError, RecordsetForTemp);
            // A script that fails without giving its own message gets a generic one that quotes
            // the scanned value.
            if (bPassRuleTest == false && string.IsNullOrEmpty(sError))
            {
                sError = "Rule script error:\r\n" +
                    "The value you supplied does not allow you to proceed.\r\n" +
                    "Please check your value and try again.\r\n\r\n'" + sScan + "'";
            }
            // allow escape sequences?  
            sError = sError.Replace("\\r", "\r");
            sError = sError.Replace("\\n", "\n");
            sError = sError.Replace("\\t", "\t");
            // By this point the two-character sequences backslash-r, backslash-n and backslash-t
            // in the message have become real control characters, so script text can carry line
            // breaks. The return value is the script's verdict alone.
            return bPassRuleTest;
        }

        private string GetRuleAlphaBit()
        {
            if (!GetRuleBit(1))
                return "1";
            return "0";
        }

        private string GetRuleNumericBit()
        {
            if (!GetRuleBit(2))
                return "1";
            return "0";
        }

        private string GetRuleSpecialBit()
        {
            if (!GetRuleBit(3))
                return "1";
            return "0";
        }

        private string GetRuleSpacesBit()
        {
            if (!GetRuleBit(4))
                return "1";
            return "0";
        }

        private string GetRuleGtZeroBit()
        {
            if (!GetRuleBit(5))
                return "1";
            return "0";
        }

        /// <summary>
        /// Reads the 1-based rule nBit from sRuleBits. A position past the end reads as clear, so a
        /// short or empty string turns rules off. For example, with sRuleBits '01', rule 2 is set
        /// and rules 3 to 5 are clear.
        /// </summary>
        private bool GetRuleBit(int nBit)
        {
            nBit--;
            if (nBit > sRuleBits.Length - 1)
                return false;
            return sRuleBits[nBit] == '1';
        }

        private void SetRuleBit(int nBit, bool bOn)
        {
            // decerement to account for array differences
            // ie:  bit '1' is in slot "0"
            nBit--;
            if (nBit > sRuleBits.Length - 1)
                if (!bOn)
                    return;
            // pad to end, as needed
            for (int i = sRuleBits.Length; i <= nBit; i++)
                sRuleBits = sRuleBits + "0";
        }

        // ====================================================================
        // static
        // ====================================================================
        public static Prompt SimpleYesNoConfirmation(string sTitle, string sPrompt)
        {
            // A message-only yes/no question; no value is collected.
            Prompt p = new Prompt();
            p.sTitle = sTitle;
            p.sPrompt = sPrompt;
            p.bCollectValue = false;
            p.MbIcon = StMessageBoxIcon.Exclamation;
            p.MbButtons = StMessageBoxButtons.YesNo;
            return p;
        }

        public static Prompt SimpleOKConfirmation(string sTitle, string sPrompt)
        {
            Prompt p = new Prompt();
            p.sTitle = sTitle;
            p.sPrompt = sPrompt;
            p.bCollectValue = false;
            p.MbIcon = StMessageBoxIcon.Exclamation;
            p.MbButtons = StMessageBoxButtons.OK;
            return p;
        }

        /// <summary>
        /// Marks the prompt as cancelling the operation and shows the Hand icon with a single OK
        /// button.
        /// </summary>
        public static Prompt SimpleCancelMessage(string sTitle, string sPrompt)
        {
            Prompt p = new Prompt();
            p.sTitle = sTitle;
            p.sPrompt = sPrompt;
            p.bCollectValue = false;
            p.bCancelOperation = true;
            p.MbIcon = StMessageBoxIcon.Hand;
            p.MbButtons = StMessageBoxButtons.OK;
            return p;
        }

        /// <summary>
        /// The initial text becomes sValue, so editing starts from it. bValueEntered starts false,
        /// and bMultiline is passed through as given.
        /// </summary>
        public static Prompt PromptForValue(string sTitle, string sPrompt, string sInitialValue, bool bMultiline = false)
        {
            Prompt p = new Prompt();
            p.sTitle = sTitle;
            p.sPrompt = sPrompt;
            p.sValue = sInitialValue;
            p.bCollectValue = true;
            p.bMultiline = bMultiline;
            p.MbIcon = StMessageBoxIcon.Exclamation;
            p.MbButtons = StMessageBoxButtons.OKCancel;
            p.bValueEntered = false;
            return p;
        }

        /// <summary>
        /// A yes/no prompt whose expected confirmation text is kept in sDoubleVerifyAnswer; no
        /// value is collected.
        /// </summary>
        public static Prompt YesNoWithDoubleVerification(string sTitle, string sPrompt, string sVerifyAnswer)
        {
            Prompt p = new Prompt();
            p.sTitle = sTitle;
            p.sPrompt = sPrompt;
            p.bDoubleVerifyWithAnswer = true;
            p.sDoubleVerifyAnswer = sVerifyAnswer;
            p.bCollectValue = false;
            p.MbIcon = StMessageBoxIcon.Exclamation;
            p.MbButtons = StMessageBoxButtons.YesNo;
            return p;
        }

    }
}
