/*
 * Parses a JSON prompt description and copies its values onto a cysafen.Prompt. The method
 * deserializes the text to a dynamic object and reads each named key. It rejects input that fails
 * to parse or lacks sPrompt, and in that case leaves Prompt untouched. Otherwise it assigns every
 * value, then applies two session-driven steps: storing an end-timer record id when UserObject1
 * matches a tag, and replacing sRecordsetId with a substitute record id held in session.
 */
using SessionData = cysafen.SessionData;
using Newtonsoft.Json;
using FenmeNex_Web.Models;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;


namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Returns true once Prompt is filled. Returns false with sParseError describing the
        /// problem.
        /// </summary>
        protected bool CopyPromptValuesToPrompt(string PromptJsonString, ref cysafen.Prompt Prompt, out string sParseError)
        {
            sParseError = "";
            // A null result, as for the JSON literal null, is reported as a parse error rather
            // than dereferenced below.
            dynamic PromptJson = JsonConvert.DeserializeObject<dynamic>(PromptJsonString);
            if (PromptJson == null)
            {
                sParseError = "Error in: Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(PromptJsonString)";
                return false;
            }
            // Reading an absent key from the dynamic object yields null, so each of these may be
            // null. Values that are present are JSON tokens, converted at assignment to the Prompt
            // field types.
            dynamic sTitle = PromptJson.sTitle;
            dynamic sPrompt = PromptJson.sPrompt;
            dynamic sField = PromptJson.sField;
            dynamic sValue = PromptJson.sValue;
            dynamic nRuleType = PromptJson.nRuleType;
            dynamic nInfoType = PromptJson.nInfoType;
            dynamic sRuleBits = PromptJson.sRuleBits;
            dynamic sContainsValue = PromptJson.sContainsValue;
            dynamic sRuleChoices = PromptJson.sRuleChoices;
            dynamic sRecordsetId = PromptJson.sRecordsetId;
            dynamic sRuleScriptId = PromptJson.sRuleScriptId;
            dynamic UserObject1 = PromptJson.UserObject1;
            dynamic UserObject2 = PromptJson.UserObject2;
            dynamic UserObject3 = PromptJson.UserObject3;


            dynamic sTimelogId = PromptJson.sTimelogId;
            dynamic sUserId = PromptJson.sUserId;
            dynamic sTaskId = PromptJson.sTaskId;
            dynamic sProjectId = PromptJson.sProjectId;
            dynamic sCategoryId = PromptJson.sCategoryId;
            dynamic sClientId = PromptJson.sClientId;
            dynamic sInventoryId = PromptJson.sInventoryId;
            dynamic sToolId = PromptJson.sToolId;
            dynamic sConditionProjectId = PromptJson.sConditionProjectId;
            dynamic sConditionCategoryId = PromptJson.sConditionCategoryId;
            dynamic sConditionTaskNames = PromptJson.sConditionTaskNames;

            // sPrompt is the only required key, and the check comes before any assignment. If the
            // JSON is {"sTitle":"A"}, the method returns false and Prompt keeps its earlier
            // values.
            if (sPrompt == null)
            {
                // Concatenating PromptJson puts the received JSON text into the error message.
                sParseError = "Prompt values missing: " + PromptJson;
                return false;

            }
            Prompt.sTitle = sTitle;
            Prompt.sPrompt = sPrompt;
            Prompt.sField = sField;
            Prompt.sValue = sValue;
            Prompt.nRuleType = nRuleType;
            Prompt.nInfoType = nInfoType;
            Prompt.sRuleBits = sRuleBits;
            Prompt.sContainsValue = sContainsValue;
            Prompt.sRuleChoices = sRuleChoices;
            Prompt.sRecordsetId = sRecordsetId;
            Prompt.sRuleScriptId = sRuleScriptId;
            // .Value is read from the token itself, so a missing UserObject1, UserObject2 or
            // UserObject3 key leaves that field null.
            Prompt.UserObject1 = UserObject1 == null ? null : UserObject1.Value;
            Prompt.UserObject2 = UserObject2 == null ? null : UserObject2.Value;
            Prompt.UserObject3 = UserObject3 == null ? null : UserObject3.Value;

            Prompt.sTimelogId = sTimelogId;
            Prompt.sUserId = sUserId;
            Prompt.sTaskId = sTaskId;
            Prompt.sProjectId = sProjectId;
            Prompt.sCategoryId = sCategoryId;
            Prompt.sClientId = sClientId;
            Prompt.sInventoryId = sInventoryId;
            Prompt.sToolId = sToolId;
            Prompt.sConditionProjectId = sConditionProjectId;
            Prompt.sConditionCategoryId = sConditionCategoryId;
            Prompt.sConditionTaskNames = sConditionTaskNames;

            // The as-cast turns a non-string UserObject1 into null, so it compares unequal instead
            // of throwing.
            if ((Prompt.UserObject1 as string) == BcData.TAG_ENDTIMERBYPROJ)
            {
                this.SaveEndTimerRecordIdToSession(Prompt.sValue);
            }
            // This runs after the copy, so a non-empty session value overrides any sRecordsetId
            // from the JSON. A null or empty value keeps the JSON's.
            string sSubstituteRecordId = SessionData.GetStringValueFromSession("SubstituteRecordId");
            if(!string.IsNullOrEmpty(sSubstituteRecordId))
            {
                Prompt.sRecordsetId = sSubstituteRecordId;
            }
            return true;
        }
    }
}
