using bcdata;
using Newtonsoft.Json;
using radata;
using FenmeNex_Web.Controllers;
using cysafen;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace FenmeNex_Web.Models
{
  /// <summary>
  /// Data and methods for each time a user sends an AI chat message.
  /// HTML commands are also handled.
  /// </summary>
  public class ModelAiChat
  {
    /// <summary>
    /// The id of the chat session with state. Each user can do multiple AI chats; every chat is unique.
    /// </summary>
    public string sAiChatSessionId = "";
    /// <summary>
    /// An AiModelSet.ModelSetId referencing the model with sSessionId.
    /// </summary>
    public string sAiModelSetId = "";
    public string sAiChatBuildResults = "";
    /// <summary>
    /// The AiModelSet record with sAiModelSetId.
    /// </summary>
    public AiModelSet AiModelSet;
    public string sModelLabel = "";
    public bool bExistingChat = false;
    /// <summary>
    /// Blank or a GUID for a ProjectSet record if a project is loaded.
    /// </summary>
    public string sSelectedRecordId = "";
    /// <summary>
    /// Name of the project if a project is loaded.
    /// </summary>
    public string sSelectedRecordName = "";
    /// <summary>
    /// Display name of the record type if a project is loaded (e.g. "Project" or "Task").
    /// </summary>
    public string sSelectedRecordType = "";
    /// <summary>
    /// Space in Host.Environment.NewLine separated list of ProjectTask ids (or may include time
    /// entries, expenses, or other data) to be handled by the AI Chat.
    /// </summary>
    public string sRecordIds = "";
    /// <summary>
    /// Null when no model is loaded; the display-type checks below treat that as false.
    /// </summary>
    public AiChatLog? AiChatLog
    {
      get
      {
        if (AiModelSet != null)
          return AiModelSet.AiChatLog;
        return null;
      }
    }
    public bool HasSelectedRecord
    {
      // A record counts as selected only when both its id and name are set.
      get { return !string.IsNullOrEmpty(sSelectedRecordId) && !string.IsNullOrEmpty(sSelectedRecordName); }
    }
      public bool HasRecordIds
    {
       get { return !string.IsNullOrEmpty(sRecordIds); }
  }
    /// <summary>
    /// True if a ProjectSet has been created for a new project.
    /// </summary>
    public bool bNewProjectCreated = false;

    /// <summary>
    /// A label for the currently selected record (Project, Task or other data).
    /// </summary>
    public String SelectedRecordLabel
    {
      get
      {
        if (string.IsNullOrEmpty(sSelectedRecordName))
          return "Select a project to chat about";
        if (string.IsNullOrEmpty(sSelectedRecordType))
          return sSelectedRecordName;
        return sSelectedRecordType + ": " + sSelectedRecordName;
      }
    }

    /// <summary>
    /// True if AI replies will be shown as Short Summaries.
    /// </summary>
    public bool IsShortSummary
    {
      get
      {
        if (AiChatLog == null)
          return false;
        return AiChatLog.AiChatReplyDisplayType == AiChatReplyDisplayType.ShortSummary;
      }
    }
    /// <summary>
    /// True if AI replies will be shown as Detailed Summaries.
    /// </summary>
    public bool IsDetailedSummary
    {
      get
      {
        if (AiChatLog == null)
          return false;
        return AiChatLog.AiChatReplyDisplayType == AiChatReplyDisplayType.DetailedSummary;
      }
    }
    /// <summary>
    /// True if AI replies will be shown as Raw Text.
    /// </summary>
    public bool IsRawText
    {
      get
      {
        if (AiChatLog == null)
          return false;
        return AiChatLog.AiChatReplyDisplayType == AiChatReplyDisplayType.RawText;
      }
    }

    /// <summary>
    /// Load the previously saved session variables.
    /// </summary>
    public void LoadAiChatSessionVars()
    {
      GlobalVars vars = SessionData.GetStGlobalVarsFromSession();

      //Gets AiModelSetId from session and verfiies no duplicates in database. Also, sets AiModelSet if found, and sets the bExistingChat.
      SessionData.GetAiChatModelSetIdToSession(sAiChatSessionId, out sAiModelSetId, out AiModelSet, out bExistingChat);

      //Get records from session
      sRecordIds = SessionData.GetAiChatRecordIdsFromSession(sAiChatSessionId);
      sSelectedRecordId = SessionData.GetAiChatRecordIdFromSession(sAiChatSessionId);

      //Selected record, display name, et cetera
      BaseDataSet selected = SessionData.GetAiChatRecordFromSession(sAiChatSessionId);
      if (selected != null && selected.HasRecord())
      {
        sSelectedRecordName = selected.GetName();
        sSelectedRecordType = selected.sDisplayName;
        bNewProjectCreated = false;
      }
    }

    /// <summary>
    /// Get the current chat log and build HTML to show in AiChat.html.
    /// </summary>
    public void Build()
    {
      // Both outputs are reset first, so an early return never leaves results from an earlier
      // call.
      sAiChatBuildResults = "";
      sModelLabel = "";
      if (string.IsNullOrEmpty(sAiModelSetId))
      {
        sModelLabel = "No Model Selected";
        sAiChatBuildResults = "<div>No AI model is selected<div>";
        return;
      }

      // Session state is loaded only after the id check; it replaces sAiModelSetId, AiModelSet and
      // bExistingChat with the session values for sAiChatSessionId.
      LoadAiChatSessionVars();

      if (AiModelSet == null || !AiModelSet.HasRecord())
      {
        sModelLabel = "Model Unknown";
        sAiChatBuildResults = "<div>AI model cannot be loaded<div>";
        return;
      }

      sModelLabel = AiModelSet.GetChatModelLabel();

      //If no messages yet, send hello and see if an API connection can be made.
      if (!bExistingChat)
      {
        string s = "Welcome to AI Chat! Messages below are from Me, AI, and You. Let's get started!";
        AiModelSet.AddToChatLog(s, "App");
        // Task.Run drops HttpContext.Current, so the captured context is reassigned inside the
        // task; session reads in the async chain would otherwise see null.
        var ctx = System.Web.HttpContext.Current;
        // Blocking on the task keeps Build synchronous, so the welcome, connection and first AI
        // reply are all in the log before the view renders.
        Task.Run(() =>
        {
          System.Web.HttpContext.Current = ctx;
          return TryBeginModelChatAsync();
        }).GetAwaiter().GetResult();
        int nn = AiModelSet.AiChatLog.AiChatReplies.Count;
      }
    }

    /// <summary>
    /// Send Hello and see if an API connection can be made.
    /// </summary>
    private async Task<bool> TryBeginModelChatAsync()
    {
      try
      {
        string s = "Opening a connect to " + AiModelSet.GetChatModelLabel();
        AiModelSet.AddToChatLog(s, "App");

        //Create the client and get the chat client.
        if (!AiModelSet.TryCreateAiClientAndGetChatClient())
        {
          string serr = AiModelSet.GetLastChatError();
          AiModelSet.AddToChatLog(serr, "App");
          return false;
        }

        //Initial message to AI: Initialize and hello message
        string? resp = await AiModelSet.TryBeginChatRetired(null).ConfigureAwait(false);
        if (!string.IsNullOrEmpty(resp))
        {
          AiChatReply reply = AiChatReply.Parse(resp);
          AiModelSet.AddToChatLog(reply, "AI");
          string? welcome = "Enter chat text below";
          AiModelSet.AddToChatLog(welcome, "App");
        }
        else
        {
          string serr = AiModelSet.GetLastChatError();
          AiModelSet.AddToChatLog("AiModelSet.TryBeginChat Error: " + serr, "App");
        }

        // True means the connection attempt ran, not that the AI answered; an empty reply is
        // logged as an error and still returns true.
        return true;

      }
      catch (Exception ex)
      {
        StringBuilder sb = new StringBuilder();
        Exception? inner = ex;
        int nLevel = 0;
        // Walks the whole InnerException chain so the chat log shows every level with its type,
        // message and stack trace, not just the outer wrapper.
        while (inner != null)
        {
          sb.AppendLine($"[{inner.GetType().Name} level {nLevel}]: {inner.Message}");
          sb.AppendLine(inner.StackTrace);
          inner = inner.InnerException;
          nLevel++;
        }
        AiModelSet.AddToChatLog("TryBeginModelChatAsync Exception: " + sb.ToString(), "App");
        return false;
      }
    }

    /// <summary>
    /// AI Chat user clicked Send button. Get the message, update the chat log in view and session.
    /// </summary>
    /// <param name="bClearMessagesAndBuildFromStart">If true, do not include prior messages in AI prompt. Default is false.</param>
    public async Task<(bool success, string error)> ProcessAiChatSendAsync(string AiModelSetId, string AiChatText, bool bClearMessagesAndBuildFromStart, bool bAddChatTextToLog)
    {
      try
      {
        if (string.IsNullOrEmpty(AiModelSetId))
          return (false, "AiModelSetId is required");

        //Get the AI Model Set record and save to session
        sAiModelSetId = AiModelSetId;
        // Build loads AiModelSet from session; if it leaves AiModelSet null, the next lines throw
        // and the catch reports the error.
        Build();

        //Optionally add chat text to the chat log. If "[Admin Request]", bAddChatTextToLog should be false. 
        if (bAddChatTextToLog)
          AiModelSet.AddToChatLog(AiChatText, "You");

        string? sResponse = await AiModelSet.SendChatMessageRetired(AiChatText, bClearMessagesAndBuildFromStart, null).ConfigureAwait(false);
        if (!string.IsNullOrEmpty(sResponse))
        {
          AiChatReply reply = AiChatReply.Parse(sResponse);
          AiModelSet.AddToChatLog(reply, "AI");
        }
        else
        {
          // A null or empty reply is treated as a failure and logged as an App message, yet the
          // method still returns success because the send itself completed.
          string error = AiModelSet.sLastChatError;
          string friendly = AiChatErrors.Classify(error);
          AiChatReply reply = new AiChatReply();
          reply.ShortSummary = "ProcessAiChatSendAsync Error: " + error;
          reply.RawText = error;
          // The generic classifier text is left out so FriendlyError is set only when the error
          // matched a known category.
          if (friendly != "An unexpected error occurred while communicating with the AI provider. See the error details below for more information.")
            reply.FriendlyError = friendly;
          AiModelSet.AddToChatLog(reply, "App");
        }

        // Success here only means no exception was thrown; provider errors are in the chat log,
        // not in the returned error.
        return (true, "");
      }
      catch (Exception ex)
      {
        AiModelSet?.AddToChatLog("ProcessAiChatSendAsync Exception: " + ex.Message, "App");
        return (false, ex.Message);
      }
    }

    /// <summary>
    /// Set the chat reply display type.
    /// </summary>
    public void SetAiChatReplyDisplayType(string sAiChatReplyDisplayType)
    {
      // The session is reloaded first so the display type is set on the AiModelSet this session
      // currently holds.
      LoadAiChatSessionVars();

      if (AiModelSet == null || !AiModelSet.HasRecord())
        return;

      // Unknown or mismatched text is ignored and the display type stays as it was.
      if (System.Enum.TryParse<AiChatReplyDisplayType>(sAiChatReplyDisplayType, out var display))
      {
        AiModelSet.AiChatLog.AiChatReplyDisplayType = display;
      }
    }

    /// <summary>
    /// Create a list of strings for the chat log to display in AiChat.html.
    /// <para>If a ParticipantType field is set, it's leftover from when parsing an AI JSON chat reply was allowed -- it's no longer 
    /// allowed -- then use the ParticipantType of the BaseAiChatReply container.</para>
    /// </summary>
    /// <param name="bUseModelMessageList">Whether to return the human-readable messages list, to be deprecated for the AiChat.HtmlCode approach.</param>
    public List<object> GetAiChatMessageList(bool bUseModelMessageList)
    {
      LoadAiChatSessionVars();
      if (AiModelSet == null || !AiModelSet.HasRecord())
      {
        return new List<object>();
      }

      var messages = new List<object>();
      if (bUseModelMessageList)
      {
        List<(string participant, string text)> list = AiModelSet.GetMessagesAsList();
        foreach (var (label, text) in list)
        {
          messages.Add(new { participant = label, text = text });
        }
      }
      else
      {
        //New approach: use AiChat.HtmlCode instead of msg.
        AiChatReplyDisplayType eType = AiModelSet.AiChatLog?.AiChatReplyDisplayType ?? AiChatReplyDisplayType.ShortSummary;
        foreach (var reply in AiModelSet.AiChatLog.AiChatReplies)
        {
          // 1. Try the chosen display type first, then RawText
          string textToShow = reply.GetTextByDisplayType(eType).Trim();
          if (string.IsNullOrEmpty(textToShow))
            textToShow = reply.GetTextByDisplayType(AiChatReplyDisplayType.RawText).Trim();

          messages.Add(new { participant = reply.Participant, text = textToShow });
        }
      }

      return messages;
    }

    /// <summary>
    /// AI Chat user clicked Add a Project button. Build JSON from the project record and pass it off to AI to analyze.
    /// </summary>
    /// <param name="NewProjectSet"></param>
    /// <param name="sSendAnalyzeNewProjectPrompt"></param>
    public bool SetAnalyzeProject(ProjectSet NewProjectSet, out string? sSendAnalyzeNewProjectPrompt)
    {
      sSendAnalyzeNewProjectPrompt = "";
      if (NewProjectSet == null)
        return false;
      sSelectedRecordId = NewProjectSet.GetGUID();
      if (string.IsNullOrEmpty(sSelectedRecordId))
        return false;
      sSelectedRecordName = NewProjectSet.GetName();
      // The selected project id is stored in session before the JSON is built, so a build failure
      // still leaves this project selected.
      SessionData.SaveAiChatSelectedRecordIdToSession(sAiChatSessionId, sSelectedRecordId);

      //When analyzing a single chat, remove any prior list of records to update
      SessionData.SaveAiChatRecordIdsToSession(sAiChatSessionId, "");

      //Build JSON from project
      string? sJson = AiModelSet.BuildJsonFromProjectForAiRetired(NewProjectSet, out string? sBuildError);

      string sAnalyzeNewProjectPrompt = "Give me a summary of project.";
      string sChatLogText = sAnalyzeNewProjectPrompt + " " + sSelectedRecordName;
      if (string.IsNullOrEmpty(sJson))
      {
        string sErr = "Oops! Something went wrong reading that project.\r\n\r\n" + sBuildError;
        AiModelSet.AddToChatLog(sErr, "App");
        return false;
      }

      //Now show user prompt to add to chat log
      AiModelSet.AddToChatLog(sChatLogText, "You");

      try
      {
        //Add prompt text to project
        sSendAnalyzeNewProjectPrompt = sJson + "\r\n\r\n" + sAnalyzeNewProjectPrompt;

        // Session vars are reloaded so the name, type and model match what was just saved for this
        // session.
        LoadAiChatSessionVars();

        return true;
      }
      catch (Exception ex)
      {
        string serr = ex.Message + "\r\n\r\n" + ex.StackTrace;
        AiModelSet.AddToChatLog(serr, "App");
        return false;
      }


    }

    /// <summary>
    /// Returns the ProjectSet record from session.
    /// </summary>
    public ProjectSet? GetSelectedProject()
    {
      // Retrieve global vars from session.
      GlobalVars vars = SessionData.GetStGlobalVarsFromSession();

      // Create a ProjectSet wrapper and fetch the record.
      BaseDataSet set = new BaseDataSet(vars).GetRecordSetFromIdOnly(sSelectedRecordId, true);
      if (set == null || !set.HasRecord())
      {
        //Record not found... still creating, or error.
        return null;
      }

      // Try cast to ProjectSet.
      return set as ProjectSet;
    }

    /// <summary>
    /// Get the guid of the project in session.
    /// </summary>
    public string GetSelectedProjectId()
    {
      var projectSet = GetSelectedProject();
      if (projectSet != null)
        return projectSet.GetGUID();
      return "";
    }

    /// <summary>
    /// AI Chat user clicked Add/Update Project button in AiChat view. This calls AiModelSet.ApplyAiReplyToProject to handle any error checking and other details.
    /// <para>This function directly updates the current ProjectSet record and refreshes the current id so the project is loaded.</para>
    /// </summary>
    public bool ApplyAiReplyToProject(out string? sError)
    {
      sError = "";
      
      // Retrieve global vars from session.
      GlobalVars vars = SessionData.GetStGlobalVarsFromSession();
      if (AiModelSet == null || !AiModelSet.HasRecord())
      {
        sError = "No AI model is loaded.";
        return false;
      }

      //Fetch the ProjecSet
      ProjectSet? projectSet = GetSelectedProject();

      //Get the last user reply from AiModelSet.AiChatLog
      var lastReply = AiModelSet.GetLastAiChatReply();
      if (lastReply == null || string.IsNullOrEmpty(lastReply.RawText))
      {
        sError = "No AI reply is available to apply.";
        return false;
      }

      AiChatReplyParseSummary summary = new AiChatReplyParseSummary();
      //Apply/save to database. This handles details of the reply... updating all relavent records and rebuilding sHtmlFormatted and sHtmlNarrative text.
      bool bSuccessful = AiModelSet.ApplyAiReplyToProject(lastReply.RawText, true, out summary, out sError);
      // Set from the apply summary whether or not the apply succeeded.
      bNewProjectCreated = !summary.bProjectExists;

      // When no project was selected, the apply may have created one; its id from the summary
      // becomes the selected record.
      if (projectSet == null)
      {
        if (!string.IsNullOrEmpty(summary.sProjectId))
        {
          projectSet = new BaseDataSet(vars).GetProjectSet(summary.sProjectId, true);

          // If no row exists for the returned id yet, a placeholder project is created with that
          // GUID and AI updates allowed, so later loads and applies find it.
          if (projectSet == null)
          {
            projectSet = new ProjectSet(vars);
            projectSet.CreateRecord();
            projectSet.SetValue("GUID", summary.sProjectId);
            projectSet.SetAllowAiUpdates("1");
            projectSet.Update();
          }
        }

        if (projectSet != null)
        {
          //Store the new project to loaded id
          sSelectedRecordId = projectSet.GetGUID();
          SessionData.SaveAiChatSelectedRecordIdToSession(sAiChatSessionId, sSelectedRecordId);

          //When analyzing a single chat, remove any prior list of records to update
          SessionData.SaveAiChatRecordIdsToSession(sAiChatSessionId, "");
        }
      }

      //Add an app message to chat log and to history. The project was already updated, but the JSON isn't included in exiting chat log history by default on subsequent chats.
      string? sBuildError = "";
      // projectSet may still be null here if the summary had no project id.
      string? sJson = AiModelSet.BuildJsonFromProjectForAiRetired(projectSet, out sBuildError);
      if (!string.IsNullOrEmpty(sJson))
      {
        string sMsg = "Updated project state:\r\n\r\n" + sJson;
        AiModelSet.AddUserMessageToHistoryRetired(sMsg);
      }

      return bSuccessful;
    }
    /// <summary>
    /// AI Chat user clicked Analyze Selected button. Build JSON from selected records and pass it off to AI to analyze.
    /// </summary>
    /// <param name="sRecordIds"></param>
    /// <param name="sSendAnalyzeNewProjectPrompt"></param>
    public bool SetAnalyzeRecordIds(string sRecordIds, out string? sSendAnalyzeNewProjectPrompt)
    {
      sSendAnalyzeNewProjectPrompt = "";
      // The new list replaces any stored list, and the selected project id is cleared so both
      // modes never apply at once.
      SessionData.SaveAiChatRecordIdsToSession(sAiChatSessionId, sRecordIds);

      //When analyzing a new list of record ids, remove any prior selected id
      SessionData.SaveAiChatSelectedRecordIdToSession(sAiChatSessionId, "");

      //Build JSON from records
      string? sJson = AiModelSet.BuildJsonFromRecordIdsForAiRetired(sRecordIds, out string? sBuildError);

      string sAnalyzeNewProjectPrompt = "Give me a summary of these items.";
      // sSelectedRecordName is not cleared here, so the logged text may end with an earlier
      // project's name or with nothing.
      string sChatLogText = sAnalyzeNewProjectPrompt + " " + sSelectedRecordName;
      if (string.IsNullOrEmpty(sJson))
      {
        string sErr = "Oops! Something went wrong reading that project.\r\n\r\n" + sBuildError;
        AiModelSet.AddToChatLog(sErr, "App");
        return false;
      }

      //Now show user prompt to add to chat log
      AiModelSet.AddToChatLog(sChatLogText, "You");

      try
      {
        //Add prompt text to project
        sSendAnalyzeNewProjectPrompt = sJson + "\r\n\r\n" + sAnalyzeNewProjectPrompt;

        LoadAiChatSessionVars();

        return true;
      }
      catch (Exception ex)
      {
        string serr = ex.Message + "\r\n\r\n" + ex.StackTrace;
        AiModelSet.AddToChatLog(serr, "App");
        return false;
      }


    }

    /// <summary>
    /// AI Chat user clicked Apply/Save in AiChat view. This calls AiModelSet.ApplyAiReplyToRecordIds.
    /// </summary>
    public bool ApplyAiReplyToRecordIds(out string? sError)
    {
      sError = "";

      // Retrieve global vars from session.
      GlobalVars vars = SessionData.GetStGlobalVarsFromSession();
      if (AiModelSet == null || !AiModelSet.HasRecord())
      {
        sError = "No AI model is loaded";
        return false;
      }

      //Get the records to update from session
      sRecordIds = SessionData.GetAiChatRecordIdsFromSession(sAiChatSessionId);
      // Record ids are read again from session, not from the field, so the apply targets the list
      // saved by the last Analyze Selected.
      if (string.IsNullOrEmpty(sRecordIds))
      {
        sError = "There are no records to update";
        return false;
      }

      //Get the last user reply from AiModelSet.AiChatLog
      var lastReply = AiModelSet.GetLastAiChatReply();
      if (lastReply == null || string.IsNullOrEmpty(lastReply.RawText))
      {
        sError = "No AI reply is available to apply.";
        return false;
      }

      AiChatReplyParseSummary summary = new AiChatReplyParseSummary();
      //Apply/save to database. This handles details of the reply... updating all relavent records and rebuilding sHtmlFormatted and sHtmlNarrative text.
      bool bSuccessful = AiModelSet.ApplyAiReplyToRecordIds(lastReply.RawText, true, out summary, out sError);

      //Add an app message to chat log and to history. The project was already updated, but the JSON isn't included in exiting chat log history by default on subsequent chats.
      string? sBuildError = "";
      // The JSON is rebuilt from the same ids after the apply so the AI history shows the state
      // after it was saved.
      string? sJson = AiModelSet.BuildJsonFromRecordIdsForAiRetired(sRecordIds, out sBuildError);
      if (!string.IsNullOrEmpty(sJson))
      {
        string sMsg = "Updated project state:\r\n\r\n" + sJson;
        AiModelSet.AddUserMessageToHistoryRetired(sMsg);
      }

      return bSuccessful;
    }


  }
}
