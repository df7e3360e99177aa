/*
 * Serves the AJAX requests behind an AI chat panel: sending chat text to an AI model, deciding
 * whether to ask the user before AI analyzes or updates a project or a set of records, applying
 * the last AI reply, and querying record IDs for a task grid filter. Most actions first
 * re-establish the database connection and session and read the session's GlobalVars, and all of
 * them return JSON with a success flag. Actions that work with AI build a ModelAiChat for the chat
 * session id. State for each chat session is kept through SessionData: the chosen model set id,
 * the selected project id, the record ids and a hash of the record ids. The select-change actions
 * send an analyze prompt synchronously through ProcessChatSend, while the update actions apply the
 * stored reply. An exception in an action becomes a JSON error that carries the message and a
 * stack trace passed through ReplaceDirectoriesWithCodebase.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using Intuit.Ipp.OAuth2PlatformClient;
using FenmeNex_Web.Models;
using cysafen;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {

        //Ai Chat
        public JsonResult AjaxAiProcessChatSend(string AiChatSessionId, string AiModelSetId, string AiChatText, string ClearMessagesAndBuildFromStart)
        {
            // Any exception, including one from the send, comes back as success false with the
            // message and stack trace joined by an HTML line break.
            try
            {
                //context variables
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

                //set up objects
                bool bClearMessagesAndBuildFromStart = Globals.StringToBool(ClearMessagesAndBuildFromStart);

                //load and set data
                string sSendError;
                bool bHasOneSelectedRecord;
                bool bHasRecordIds;
                // bAddChatTextToLog is true here so the text the user typed is logged, unlike the
                // analyze prompts sent by the select-change actions, which pass false.
                bool bSendSuccess = ProcessChatSend(AiChatSessionId, AiModelSetId, AiChatText, bClearMessagesAndBuildFromStart, true, out bHasOneSelectedRecord, out bHasRecordIds, out sSendError);
                if (!bSendSuccess)
                {
                    // On failure only the error text is returned; the record flags are left out of
                    // the response.
                    return Json(new { success = false, errormessage = sSendError});
                }

                //return value
                return Json(new { success = true, errormessage = "", hasoneselectedrecord = bHasOneSelectedRecord, hasrecordids = bHasRecordIds });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, errormessage = "AjaxProcessAiChatSend: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace)});
            }
        }

        /// <summary>
        /// Synchronous wrapper around the model's async send. It runs ProcessAiChatSendAsync on a
        /// pool thread, blocks until it finishes, and then reads HasSelectedRecord and HasRecordIds
        /// from the same model instance, so the flags reflect the state after the send.
        /// </summary>
        public bool ProcessChatSend(string AiChatSessionId, string AiModelSetId, string AiChatText, bool bClearMessagesAndBuildFromStart, bool bAddChatTextToLog, out bool bHasOneSelectedRecord, out bool bHasRecordIds, out string sSendError)
        {
            // A new model is created for each send; only the chat session id is set on it, and the
            // model set id and text go to the async call as arguments.
            ModelAiChat AiChatModel = new ModelAiChat();
            AiChatModel.sAiChatSessionId = AiChatSessionId;

            // send to AI - preserve HttpContext for thread safety
            System.Web.HttpContext context = System.Web.HttpContext.Current;
            // HttpContext.Current is bound to the request thread and would be null on the pool
            // thread that Task.Run uses, so the captured context is assigned there before the
            // model runs. Blocking with GetAwaiter().GetResult() on a task started by Task.Run
            // keeps the async work off the request's synchronization context while the request
            // thread waits.
            var (bSendSuccess, sSendErrorFromTask) = System.Threading.Tasks.Task.Run(() => { 
                System.Web.HttpContext.Current = context; 
                return AiChatModel.ProcessAiChatSendAsync(AiModelSetId, AiChatText, bClearMessagesAndBuildFromStart, bAddChatTextToLog); 
            }).GetAwaiter().GetResult();
            // The task yields a tuple of success flag and error text; the error text is copied to
            // the out parameter whether or not the send succeeded.
            sSendError = sSendErrorFromTask;
            bHasOneSelectedRecord = AiChatModel.HasSelectedRecord;
            bHasRecordIds = AiChatModel.HasRecordIds;
            return bSendSuccess;
        }

        /// <summary>
        /// Decides whether AI may update the chat's selected project, or create a new one when none
        /// is selected. It then either returns a confirmation prompt or applies the AI reply right
        /// away. Project settings can override the client's AskFirst: always-allow skips the
        /// prompt, and never-allow returns without doing anything.
        /// </summary>
        public JsonResult AjaxAiUpdateSelectedRecord(string AiChatSessionId, string AiModelSetId, bool AskFirst)
        {
            try
            {
                //context variables
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

                //save AiModelSetId to session
                SessionData.SaveAiChatModelSetIdToSession(AiChatSessionId, AiModelSetId);

                //load and set data
                ModelAiChat AiChatModel = new ModelAiChat();
                AiChatModel.sAiChatSessionId = AiChatSessionId;
                AiChatModel.sAiModelSetId = AiModelSetId;
                // Build is called after the session id and model set id are set, because
                // HasSelectedRecord, GetSelectedProject and sSelectedRecordId are read from the
                // model afterwards.
                AiChatModel.Build();

                //manage project Ai update property flags
                bool bIsProject = false;
                // These defaults describe the no-project case: the prompt offers to create a new
                // project, and no override is active.
                string sSelectedRecordName = "New Project";
                bool bAlwaysAskAllowAiUpdates = true;
                bool bAlwaysAllowAiUpdates = false;
                bool bNeverAllowAiUpdates = false;
                if (AiChatModel.HasSelectedRecord)
                {
                    ProjectSet stProject = AiChatModel.GetSelectedProject();
                    // GetSelectedProject can still return null when a record is selected; the
                    // defaults then stay in place and the prompt offers a new project.
                    if (stProject != null)
                    {
                        sSelectedRecordName = stProject.GetName();
                        bAlwaysAskAllowAiUpdates = stProject.GetAlwaysAskAllowAiUpdates();
                        bAlwaysAllowAiUpdates = stProject.GetAlwaysAllowAiUpdates();
                        bNeverAllowAiUpdates = stProject.GetNeverAllowAiUpdates();
                        bIsProject = true;
                    }
                }

                //check if need to ask first and run silently
                bool bAskFirst = AskFirst;
                // Always-allow overrides the client: with AskFirst true and always-allow set,
                // bAskFirst becomes false, so runsilently is true and the reply is applied at
                // once.
                if (bAlwaysAllowAiUpdates)
                {
                    bAskFirst = false;
                }
                bool bRunSilently = !bAskFirst;

                //option to allow AI updates
                if (bNeverAllowAiUpdates)
                {
                    // Never-allow is checked after the always-allow override, so it wins when both
                    // are set. The response has no askfirst or apply fields, and nothing is
                    // changed.
                    return Json(new { success = true, errormessage = "" });
                }

                //ask approval for AI to update project
                string sOptionTitle = "";
                string sApplyReply = "";
                string sAskTitle = "";
                string sAskMessage = "";
                // The ask branch only builds the title and message; no changes are applied in this
                // request.
                if (bAskFirst)
                {
                    sAskTitle = "Update Project";
                    if (bIsProject)
                    {
                        sAskMessage = "<strong>Would you like AI to update " + sSelectedRecordName + "?</strong>";
                    }
                    else
                    {
                        sAskMessage = "<strong>Would you like AI to create a new project?</strong>";
                    }
                    // The message mixes an HTML strong tag with plain CRLF line breaks and
                    // indented numbered steps.
                    sAskMessage += "\r\n\r\nWhat will happen?\r\n    1. AI will apply changes to your project\r\n    2. Project and tasks will refresh to show changes";
                }
                else
                {
                    //apply Ai reply to project
                    string sApplyErrorMessage;
                    // The text from the apply step is returned as applyreply, while success stays
                    // true, so an apply problem does not surface as a request failure.
                    AiChatModel.ApplyAiReplyToProject(out sApplyErrorMessage);
                    sApplyReply = sApplyErrorMessage;

                    //if new project created, set the project filter internally
                    if (AiChatModel.bNewProjectCreated)
                    {
                        //set project filter
                        BaseDisplayOptions stDisplayOptions = new BaseDisplayOptions(stGlobalVars);
                        // The "Projects" filter is set to the id of the project now selected in
                        // the model.
                        stDisplayOptions.SetFilterValue("Projects", AiChatModel.GetSelectedProjectId());
                        sOptionTitle = stDisplayOptions.GetFilterJsonString();
                    }
                }

                //return value
                return Json(new 
                { 
                    success = true, 
                    askfirst = bAskFirst,
                    runsilently = bRunSilently,
                    asktitle = sAskTitle,
                    askmessage = sAskMessage,
                    selectedrecordid = AiChatModel.sSelectedRecordId,
                    selectedrecordname = AiChatModel.sSelectedRecordName,
                    selectedaimodelsetid = AiModelSetId,
                    optiontitle = sOptionTitle,
                    applyreply = sApplyReply
                });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, errormessage = "AjaxAiUpdateSelectedRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) });
            }
        }

        /// <summary>
        /// Runs when the selected record changes. It resolves the record to its project, applies
        /// the project's AI-update settings, and skips the project already selected in this chat
        /// session. It then either returns an "Analyze Project" prompt or stores the project id and
        /// sends an analyze prompt to AI, which clears the chat first.
        /// </summary>
        public JsonResult AjaxAiSelectPropertiesChange(string AiChatSessionId, string PropertyType, string ContentType, string SelectedDataType, string SelectedTable, string SelectedRecordId, string SelectedAiModelSetId, bool AskFirst)
        {
            try
            {
                //context variables
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

                //load and set data
                BaseDataSet stBaseDataSet = new BaseDataSet(stGlobalVars).GetRecordSet(SelectedRecordId, SelectedTable, true);
                if (stBaseDataSet == null)
                {
                    return Json(new { success = true, errormessage = "" });
                }

                //get project properties
                string sProjectId = stBaseDataSet.GetProjectIdBase();
                // A record without a loadable project also ends quietly, before anything is saved
                // to the session.
                ProjectSet stProject = stBaseDataSet.GetProjectSet(sProjectId, true);
                if (stProject == null)
                {
                    return Json(new { success = true, errormessage = "" });
                }

                //save AiModelSetId to session
                SessionData.SaveAiChatModelSetIdToSession(AiChatSessionId, SelectedAiModelSetId);

                //manage project Ai update properties
                string sSelectedProjectName = stProject.GetName();
                bool bAlwaysAskAllowAiUpdates = stProject.GetAlwaysAskAllowAiUpdates();
                bool bAlwaysAllowAiUpdates = stProject.GetAlwaysAllowAiUpdates();
                bool bNeverAllowAiUpdates = stProject.GetNeverAllowAiUpdates();

                //check if need to ask first and run silently
                bool bAskFirst = AskFirst;
                // The same override rule as for updates applies: always-allow turns off the
                // prompt.
                if (bAlwaysAllowAiUpdates)
                {
                    bAskFirst = false;
                }
                bool bRunSilently = !bAskFirst;

                //option to allow AI updates
                if (bNeverAllowAiUpdates)
                {
                    // With never-allow set, the request returns before the model is built or any
                    // analysis is sent.
                    return Json(new { success = true, errormessage = "" });
                }

                //load and set data
                ModelAiChat AiChatModel = new ModelAiChat();
                AiChatModel.sAiChatSessionId = AiChatSessionId;
                AiChatModel.sAiModelSetId = SelectedAiModelSetId;
                AiChatModel.Build();

                //compare if same project as last time
                if (String.Compare(sProjectId, AiChatModel.sSelectedRecordId, true) == 0)
                {
                    return Json(new { success = true, errormessage = "" });
                }

                //ask approval for AI to update project
                string sAskTitle = "";
                string sAskMessage = "";
                // The ask branch does not store the project id, so the same-project check above
                // keeps failing for this project until a request without asking stores it.
                if (bAskFirst)
                {
                    sAskTitle = "Analyze Project";
                    sAskMessage = "<strong>Would you like AI to analyze " + sSelectedProjectName + "?</strong>";
                    sAskMessage += "\r\n\r\nWhat will happen?\r\n    1. AI will display an overview of the project\r\n    2. You can chat with AI about your project";
                }
                else
                {
                    //save record id to session
                    SessionData.SaveAiChatSelectedRecordIdToSession(AiChatSessionId, sProjectId);

                    //set Ai model set and analyze project
                    if (!String.IsNullOrEmpty(SelectedAiModelSetId))
                    {
                        string sAnalyzeMessage;
                        // SetAnalyzeProject builds the prompt text for the project; if it returns
                        // false, nothing is sent and the response still reports success.
                        bool bSetAnalyzeProject = AiChatModel.SetAnalyzeProject(stProject, out sAnalyzeMessage);
                        if (bSetAnalyzeProject)
                        {
                            string sSendError = "";
                            bool bSendSuccess, bHasOneSelectedRecordDummy, bHasRecordIdsDummy;
                            
                            //send to AI, and display reply
                            bSendSuccess = ProcessChatSend(AiChatSessionId, SelectedAiModelSetId, sAnalyzeMessage, true, false, out bHasOneSelectedRecordDummy, out bHasRecordIdsDummy, out sSendError);
                            if (!bSendSuccess)
                            {
                                // issendfailure lets the caller tell a failed AI send apart from
                                // other errors.
                                return Json(new { success = false, errormessage = sSendError, issendfailure = true});
                            }
                        }
                    }
                }

                //return value
                return Json(new 
                { 
                    success = true, 
                    askfirst = bAskFirst,
                    runsilently = bRunSilently,
                    asktitle = sAskTitle,
                    askmessage = sAskMessage,
                    selectedrecordid = sProjectId,
                    selectedrecordname = sSelectedProjectName,
                    selectedaimodelsetid = SelectedAiModelSetId,
                    applyreply = ""
                });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, errormessage = "AjaxAiSelectPropertiesChange: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) });
            }
        }

        /// <summary>
        /// The same flow as for a project, but for a list of record ids. It uses a hash of the ids
        /// to stop asking twice for the same list, and it compares against the ids last analyzed to
        /// avoid sending the same list again.
        /// </summary>
        public JsonResult AjaxAiSelectRecordIdsChange(string AiChatSessionId, string PropertyType, string ContentType, string SelectedDataType, string RecordIds, string SelectedAiModelSetId, bool AskFirst)
        {
            try
            {
                //context variables
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

                //validate RecordIds
                if (String.IsNullOrEmpty(RecordIds))
                {
                    // No records to send to AI - return success but with error message
                    return Json(new { success = true, errormessage = "There are no records to send to AI" });
                }

                //save AiModelSetId to session
                SessionData.SaveAiChatModelSetIdToSession(AiChatSessionId, SelectedAiModelSetId);

                //compute hash of new RecordIds
                string sNewRecordIdsHash = RecordIds != null ? RecordIds.GetHashCode().ToString("X8") : "";
                
                //get hash from session
                string sExistingRecordIdsHash = SessionData.GetAiChatRecordIdsHashFromSession(AiChatSessionId);
                
                //check if hashes match (record IDs unchanged)
                bool bRecordIdsUnchanged = (RecordIds != null && sExistingRecordIdsHash == sNewRecordIdsHash);
                
                //determine if should ask first
                bool bAskFirst = AskFirst;
                if (bRecordIdsUnchanged)
                {
                    bAskFirst = false; // Don't ask if record IDs haven't changed
                }
                bool bRunSilently = !bAskFirst;

                //load and set data
                ModelAiChat AiChatModel = new ModelAiChat();
                AiChatModel.sAiChatSessionId = AiChatSessionId;
                AiChatModel.sAiModelSetId = SelectedAiModelSetId;
                AiChatModel.Build();

                //compare if same record ids as last time
                string sLastRecordIds = SessionData.GetAiChatRecordIdsFromSession(AiChatSessionId);
                if (String.Compare(sLastRecordIds, RecordIds, true) == 0)
                {
                    return Json(new { success = true, errormessage = "" });
                }

                //ask approval for AI to analyze record ids
                string sAskTitle = "";
                string sAskMessage = "";

                // The readable name is computed before the branch because both the prompt and the
                // response use it.
                string sRecordIdsName = GetRecordIdsName(RecordIds);
                if (bAskFirst)
                {
                    //only save the hash when asking the user for approval
                    SessionData.SaveAiChatRecordIdsHashToSession(AiChatSessionId, sNewRecordIdsHash);

                    sAskTitle = "Analyze Items";
                    sAskMessage = "<strong>Would you like AI to analyze " + sRecordIdsName + "?</strong>";
                    sAskMessage += "\r\n\r\nWhat will happen?\r\n    1. AI will display an overview of the items\r\n    2. You can chat with AI and update them";
                }
                else
                {
                    //save record ids to session
                    SessionData.SaveAiChatRecordIdsToSession(AiChatSessionId, RecordIds);

                    //set Ai model set and analyze records
                    if (!String.IsNullOrEmpty(SelectedAiModelSetId))
                    {
                        string sAnalyzeMessage;
                        // SetAnalyzeRecordIds builds the prompt for the listed records; if it
                        // returns false, nothing is sent.
                        bool bSetAnalyzeRecordIds = AiChatModel.SetAnalyzeRecordIds(RecordIds, out sAnalyzeMessage);
                        if (bSetAnalyzeRecordIds)
                        {
                            string sSendError = "";
                            bool bSendSuccess, bHasOneSelectedRecordDummy, bHasRecordIdsDummy;
                            
                            //send to AI, and display reply
                            bSendSuccess = ProcessChatSend(AiChatSessionId, SelectedAiModelSetId, sAnalyzeMessage, true, false, out bHasOneSelectedRecordDummy, out bHasRecordIdsDummy, out sSendError);
                            if (!bSendSuccess)
                            {
                                return Json(new { success = false, errormessage = sSendError, issendfailure = true});
                            }
                        }
                    }
                }

                //return value
                return Json(new 
                { 
                    success = true, 
                    askfirst = bAskFirst,
                    runsilently = bRunSilently,
                    asktitle = sAskTitle,
                    askmessage = sAskMessage,
                    selectedrecordid = RecordIds,
                    selectedrecordname = sRecordIdsName,
                    selectedaimodelsetid = SelectedAiModelSetId,
                    applyreply = ""
                });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, errormessage = "AjaxAiSelectRecordIdsChange: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) });
            }
        }

        // Helper method to query for all record IDs of the project tasks grid with this filter (its SQL built here)
        public JsonResult AjaxAiQueryForRecordIds(string AiChatSessionId, string FilterJsonString)
        {
            try
            {
                //context variables
                CheckReestablishDatabaseConnectionAndSession();
                // The session's GlobalVars supply the context for the project query and the SQL
                // builder.
                GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

                //load and set data
                ProjectSet stProject = new ProjectSet(stGlobalVars);
                // The task-grid SQL is built from the filter JSON for the PROJTASKGRID content
                // type and then run on the project set.
                stProject.QuerySql(BuildProjectTaskGridSql(stGlobalVars, BaseDataSet.CONTENTTYPE.PROJTASKGRID.ToString(), FilterJsonString, ""));

                //get all record ids
                string sRecordIds = stProject.GetAllRecordIdsAsString();
                
                // Return the record IDs directly
                return Json(new 
                { 
                    success = true, 
                    recordids = sRecordIds,
                    errormessage = ""
                });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, errormessage = "AjaxAiQueryForRecordIds: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) });
            }
        }

        /// <summary>
        /// Applies the AI reply to the record ids stored for this chat session, after the same
        /// hash-based ask-once check that is used when selecting records. The check here uses the
        /// stored ids, not posted ones.
        /// </summary>
        public JsonResult AjaxAiUpdateRecordIds(string AiChatSessionId, string AiModelSetId, bool AskFirst)
        {
            try
            {
                //context variables
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

                //load and set data
                ModelAiChat AiChatModel = new ModelAiChat();
                AiChatModel.sAiChatSessionId = AiChatSessionId;
                AiChatModel.sAiModelSetId = AiModelSetId;
                // The model is built before the ids are read, and the same instance later applies
                // the reply.
                AiChatModel.Build();

                //get current record ids
                string sRecordIds = SessionData.GetAiChatRecordIdsFromSession(AiChatSessionId);
                string sExistingRecordIdsHash = SessionData.GetAiChatRecordIdsHashFromSession(AiChatSessionId);
                
                //compute current hash
                string sCurrentRecordIdsHash = sRecordIds != null ? sRecordIds.GetHashCode().ToString("X8") : "";
                
                //check if hashes match (record IDs unchanged)
                bool bRecordIdsUnchanged = (sRecordIds != null && sExistingRecordIdsHash == sCurrentRecordIdsHash);
                
                //determine if should ask first
                bool bAskFirst = AskFirst;
                // A hash that matches the one stored during the previous prompt means the user was
                // already asked about this list, so the reply is applied without asking.
                if (bRecordIdsUnchanged)
                {
                    bAskFirst = false; // Don't ask if record IDs haven't changed
                }
                bool bRunSilently = !bAskFirst;

                //manage pending update
                string sPendingUpdateId = "";
                string sApplyReply = "";
                string sAskTitle = "";
                string sAskMessage = "";
                // As in the select action, the hash is stored only when a prompt is returned.
                if (bAskFirst)
                {
                    //only save the hash when asking the user for approval
                    SessionData.SaveAiChatRecordIdsHashToSession(AiChatSessionId, sCurrentRecordIdsHash);
                    
                    //ask approval for AI to update record ids
                    string sRecordIdsName = GetRecordIdsName(sRecordIds);
                    sAskTitle = "Update " + sRecordIdsName;
                    sAskMessage = "<strong>Would you like AI to update the " + sRecordIdsName + "?</strong>";
                    sAskMessage += "\r\n\r\nWhat will happen?\r\n    1. AI will apply changes to your items\r\n    2. Tasks will refresh to show changes";
                }
                else
                {
                    //apply Ai reply to record ids
                    string sPendingRecordIdsUpdateId;
                    // The id of the pending update produced by applying the reply is returned to
                    // the client as applyreply.
                    AiChatModel.ApplyAiReplyToRecordIds(out sPendingRecordIdsUpdateId);
                    sApplyReply = sPendingRecordIdsUpdateId;
                }

                //return value
                return Json(new 
                { 
                    success = true, 
                    askfirst = bAskFirst,
                    runsilently = bRunSilently,
                    asktitle = sAskTitle,
                    askmessage = sAskMessage,
                    selectedaimodelsetid = AiModelSetId,
                    pendingupdateid = sPendingUpdateId,
                    applyreply = sApplyReply
                });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, errormessage = "AjaxAiUpdateSelectedRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) });
            }
        }

        /// <summary>
        /// Builds a short label for an id list from the count and the display name of the first
        /// record's type. For example, three ids whose first record has the plural display name
        /// "Tasks" give "3 Tasks". If the first record can't be read, the label falls back to "3
        /// items". An empty input gives an empty string.
        /// </summary>
        public string GetRecordIdsName(string sRecordIds)
        {
            if (String.IsNullOrEmpty(sRecordIds))
            {
                return "";
            }

            //split record ids
            List<string> RecordIds = Globals.StringToList(sRecordIds, ',');

            if (RecordIds == null || RecordIds.Count == 0)
            {
                return "";
            }

            //read records
            GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();
            // Only the first id is looked up, by id alone without a table name, and its type names
            // the whole list.
            BaseDataSet stBaseDataSetName = new BaseDataSet(stGlobalVars).GetRecordSetFromIdOnly(RecordIds[0], true);
            if (stBaseDataSetName == null || !stBaseDataSetName.HasRecord())
            {
                return RecordIds.Count.ToString() + " items";
            }

            // A single id takes sDisplayName and any other count takes sDisplayNamePlural.
            return RecordIds.Count.ToString() + " " + (RecordIds.Count == 1 ? stBaseDataSetName.sDisplayName : stBaseDataSetName.sDisplayNamePlural);
        }

    }
}
