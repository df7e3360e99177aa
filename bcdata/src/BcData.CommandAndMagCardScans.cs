/*
 * Interprets one scanned string at a time as a command or prefix scan and updates the scanning
 * state held on BcData: the current user, project, task and related ids, the input box and status
 * label, the Prompts and MessageBoxAlerts queues, and the CurrentScans list. Most Check methods
 * return true when they consumed the scan, usually after clearing InputTextBox_Text and setting a
 * status message, and false to let other handling try the text. Commands cover ending timers by
 * field value, running macros, stopping timers, barcode rules, job lists and status, and
 * diagnostics. Mag card and exact prefix scans go through StartStopMagCardReader, which starts or
 * stops a timer for the matched prefix record.
 */
using cysafen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace bcdata
{
  public partial class BcData
  {
    #region Scanning Private

    /// <summary>
    /// Handles scans that begin, ignoring case, with ENDTIMER, END TIMER or ETIMER. A bare keyword
    /// switches to end-by-project prompting. A keyword with "-Field-Value" looks up the user's open
    /// timers whose UserText3 equals the matching start command. It returns false for other text
    /// and when no value follows the dash, and true in every other case. Example: "ENDTIMER-WO-123"
    /// parses to field "WO" and value "123" and searches for UserText3 = "ADDTIMER-WO-123".
    /// </summary>
    bool CheckEndAdditionalTimer(string sText)
    {
      string sCurrent = "ENDTIMER";
      sCurrent = sCurrent.ToLower();

      // Whitespace and line breaks are removed first, and the spaced "END TIMER" form becomes
      // "ENDTIMER", so later substring arithmetic handles only one spelling. The rewritten keyword
      // is always upper case, whatever case was scanned.
      sText = sText.Trim().Replace("\r", "").Replace("\n", "");
      if (sText.ToUpper().StartsWith("END TIMER"))
        sText = "ENDTIMER" + sText.Substring("END TIMER".Length);
      string sCmpText = sText;
      
      // ENDTIMER is tested before ETIMER. A text starting with ENDTIMER does not start with
      // ETIMER, so the two keywords never both match.
      bool bEnd = (sCmpText.ToUpper().IndexOf("ENDTIMER") == 0);
      if (!bEnd)
      {
        bEnd = (sCmpText.ToUpper().IndexOf("ETIMER") == 0);
      }
      if (bEnd)
      {
        // A user must already be scanned and found. Otherwise the scan is consumed with a prompt
        // to scan the username.
        UserSet UserSet = new UserSet(this.GlobalVars).GetUserSet(sUserId, false);
        if ((!String.IsNullOrEmpty(sUserId)) && (UserSet != null))
        {
        }
        else
        {
          StatusLabel_Text = "Please scan username first";
          InputTextBox_Text = "";
          return true;
        }

        // FieldIndex is the first dash. When there is none it is -1, Remove(0, 0) leaves the text
        // as it was, and the branch below takes over.
        int FieldIndex = sCmpText.IndexOf('-');
        string TempText = sCmpText.Remove(0, FieldIndex + 1);
        string sFieldNameFromScan = "";
        string sFieldValue = "";

        // A keyword with no dash resets the timer mode flags, the project and the task. It then
        // pushes a scan prompt tagged TAG_ENDTIMERBYPROJ to the front of Prompts, so the next scan
        // is taken as the project whose timer should end.
        if (FieldIndex < 0) // scan project
        {
          bEndTimer = true;
          bAddTimer = false;
          bAddTimerSplit = false;
          sAddTimerSplitUserId = "";
          InputTextBox_Text = "";
          sProjectId = "";
          sTaskId = "";

          // add required scans
          CollectRequiredScans(false);

          Prompt NewPrompt = new Prompt();
          NewPrompt.sTitle = "End Timer";
          NewPrompt.sPrompt = "Please scan a project to end a timer";
          NewPrompt.UserObject1 = TAG_ENDTIMERBYPROJ;
          NewPrompt.sValue = "";
          NewPrompt.sField = "";
          NewPrompt.bScanValue = true;
          Prompts.Insert(0, NewPrompt);
          return true;
        }

        // One extra leading dash is dropped, so "ENDTIMER--WO-1" yields the same field and value
        // as "ENDTIMER-WO-1".
        if (TempText.IndexOf('-') == 0)
          TempText = TempText.Substring(1, TempText.Length - 1);

        TempText = TempText.Trim();
        // Only the first two dash-separated parts are used. "WO-12-3" gives field "WO" and value
        // "12", and fewer than two parts leave both empty.
        string[] ResultStrings = TempText.Split('-');
        if (ResultStrings != null)
        {
          if (ResultStrings.Length >= 2)
          {
            sFieldNameFromScan = ResultStrings[0];
            sFieldValue = ResultStrings[1];
          }
        }


        string sDbColNameFromScan = "";
        if (!String.IsNullOrEmpty(sFieldNameFromScan))
          sDbColNameFromScan = new TaskSet(GlobalVars).FieldNameToDbColumn(sFieldNameFromScan);


        // Without a value the scan is not consumed. The input text is left in place and false is
        // returned with a request for the work order.
        if (String.IsNullOrEmpty(sFieldValue))
        {
          // maybe we're trying to end a timer without value
          StatusLabel_Text = "Scan work order now";
          return false;
        }

        // Both a user and a project are required before searching, although the query below
        // filters only on user, open end time and UserText3.
        if ((!String.IsNullOrEmpty(sUserId)) && (!String.IsNullOrEmpty(sProjectId)))
        {
          UserSet utmp = new BaseDataSet(GlobalVars).GetUserSet(sUserId, false);

          // The leading keyword is matched ignoring case and keeps lower case when scanned so.
          string sEndKey = sText.ToUpper().IndexOf("ENDTIMER") == 0 ? "ENDTIMER" : "ETIMER";
          string sStartKey = sEndKey == "ENDTIMER" ? "ADDTIMER" : "ATIMER";
          string sScannedKey = sText.Substring(0, sEndKey.Length);
          // The start keyword follows the scanned keyword's case only when that keyword was
          // entirely lower case. "etimer-WO-7" gives "atimer-WO-7", while "Etimer-WO-7" gives
          // "ATIMER-WO-7". A scanned "end timer-..." was already rewritten to upper case above.
          if (sScannedKey == sScannedKey.ToLower()) sStartKey = sStartKey.ToLower();
          string TimerCmd = sStartKey + sText.Substring(sEndKey.Length);

          TaskSet TaskSet = new TaskSet(GlobalVars);
          string sWhereClause = null;

          // Username, Project, TIMER, Field value mode
          sWhereClause = "";
          // Open timers are those with a NULL EndTime. Single quotes in the user id and command
          // are doubled so they stay inside the SQL string literals.
          sWhereClause += "EndTime IS NULL";
          sWhereClause += " AND ";
          sWhereClause += "UserID = '" + sUserId.Replace("'", "''") + "'";
          sWhereClause += " AND ";
          sWhereClause += "UserText3 = '" + TimerCmd.Replace("'", "''") + "'";
          int nRows = TaskSet.QuerySql("SELECT GUID FROM Tasks WHERE " + sWhereClause);
          if (nRows > 0)
          {
            int nTimerscount = 0;

            // The end-specific state is cleared before CollectRequiredScans. If that call returns
            // false, the scan is consumed and no ids are recorded.
            bEndSpecificTimers = false;
            EndSpecificTimelogIds = null;
            if (!CollectRequiredScans(false))
              return true;

            // end all timers that match

            bEndSpecificTimers = true;
            // The matching timelog ids are collected into EndSpecificTimelogIds with
            // bEndSpecificTimers set; no timer is ended in this method. The rows come from the
            // query loaded into TaskSet.Tables[0].
            EndSpecificTimelogIds = new List<string>();
            DataTable t = TaskSet.Tables[0];
            foreach (DataRow row in t.Rows)
            {
              string TimelogId = row["GUID"] as string;
              // Only GUIDs for which GetTimelogSet returns a set are recorded and counted. If none
              // qualify, execution falls through to the "No timer affected" message.
              TaskSet OutTimelogSet = new BaseDataSet(GlobalVars).GetTimelogSet(TimelogId, false);
              if (OutTimelogSet != null)
              {
                EndSpecificTimelogIds.Add(TimelogId);
                nTimerscount++;
              }
            }


            if (nTimerscount > 0)
            {
              InputTextBox_Text = "";

              StatusLabel_Text = "Timer ended: " + sFieldNameFromScan + "-" + sFieldValue;
              // With several matches the count is appended, as in "Timer ended: WO-123
              // (timers:2)".
              if (nTimerscount > 1)
                StatusLabel_Text = StatusLabel_Text + " (timers:" + nTimerscount.ToString() + ")";

              return true;
            }
          }
          else
          {
            InputTextBox_Text = "";
            StatusLabel_Text = "No timer with this field value: " + sFieldNameFromScan + "-" + sFieldValue;
            return true;
          }

        }
        else
        {
          InputTextBox_Text = "";
          StatusLabel_Text = "Please scan username and project first";
          return true;
        }

        // no timer
        InputTextBox_Text = "";
        StatusLabel_Text = "No timer affected: " + sFieldNameFromScan + "-" + sFieldValue;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Treats the whole scan as a macro name. A non-empty QueryByName result means a macro record
    /// was found, and the scan is then always consumed, even when the macro text is empty. The
    /// macro's lines become BarcodeMacroItems, and bIsBarcodeMacro and sBarcodeMacro are set only
    /// when at least one item results.
    /// </summary>
    bool CheckRunMacro(string sText)
    {
      BarcodeMacroSet BarcodeMacroSet = new BarcodeMacroSet(GlobalVars);
      string TmpQueryResult = BarcodeMacroSet.QueryByName(sText);
      if (!String.IsNullOrEmpty(TmpQueryResult))
      {
        InputTextBox_Text = "";  // don't need to do anything with the text, we already know what to do
        StatusLabel_Text = "Macro: " + sText;

        string sMacro = BarcodeMacroSet.GetValue("Macro");

        sMacro = sMacro.Trim();

        if (!String.IsNullOrEmpty(sMacro))
        {
          // convert to line delimiter with \n only
          string sMacroLineParse = sMacro;
          // "\r\n" must be replaced before a lone '\r'. In the other order, each Windows line
          // break would become two '\n' and produce an empty item between them. Example:
          // "A\r\nB\rC" becomes "A\nB\nC", giving items A, B and C.
          sMacroLineParse = sMacroLineParse.Replace("\r\n", "\n");
          sMacroLineParse = sMacroLineParse.Replace('\r', '\n');

          BarcodeMacroItems = cysafen.Globals.StringToArray(sMacroLineParse, '\n');

          if (BarcodeMacroItems.Count > 0)
          {
            for (int i = 0; i < BarcodeMacroItems.Count; i++)
            {
              string s = (string)BarcodeMacroItems[i];
              // trim each value
              BarcodeMacroItems[i] = s.Trim();
            }
            bIsBarcodeMacro = true;
            sBarcodeMacro = sText;   // friendly name for macro
          }
        }
        else
        {
          StatusLabel_Text = StatusLabel_Text + " (No macro items!)";
        }

        return true;
      }
      return false;
    }

    /// <summary>
    /// Recognizes three commands by prefix, ignoring case. STOPSELECTEDTIMERS filters on the
    /// current project and task, STOPPROJECTTIMERS on the project only, and STOPALLTIMERS uses no
    /// project or task filter. Any matched command is consumed and returns true.
    /// </summary>
    bool CheckStopTimers(string sText)
    {
      string sCmpText = sText;
      bool bStopAllTimers = (sCmpText.ToUpper().IndexOf("STOPALLTIMERS") == 0);
      bool bStopSelTimers = (sCmpText.ToUpper().IndexOf("STOPSELECTEDTIMERS") == 0);
      bool bStopProjTimers = (sCmpText.ToUpper().IndexOf("STOPPROJECTTIMERS") == 0);
      if (bStopAllTimers | bStopSelTimers | bStopProjTimers)
      {
        InputTextBox_Text = "";

        string sCriteriaProj = sProjectId;
        string sCriteriaTask = sTaskId;
        if (bStopProjTimers)
          sCriteriaTask = ""; // ignore subproject
        if (bStopAllTimers)
        {
          sCriteriaProj = "";
          sCriteriaTask = "";
        }

        // The selected and project forms need a scanned project. The input is already cleared at
        // this point, so the scan is consumed either way.
        if ((String.IsNullOrEmpty(sProjectId)) & (bStopSelTimers | bStopProjTimers))
        {
          StatusLabel_Text = "Please scan project first";
          return true;
        }

        // The label reads "All users" unless a project name resolves. With both a project and a
        // task name it shows "Project, Task", and with only the project it shows the project name.
        string FilterText = "All users";
        string sProjectName = new BaseDataSet(GlobalVars).GetProjectName(sCriteriaProj);
        if (String.IsNullOrEmpty(sProjectName)) sProjectName = "";

        string sProjectTaskName = new BaseDataSet(GlobalVars).GetProjectTaskName(sCriteriaTask);
        if (String.IsNullOrEmpty(sProjectTaskName)) sProjectTaskName = "";

        if ((!String.IsNullOrEmpty(sProjectName)) && (!String.IsNullOrEmpty(sProjectTaskName)))
          FilterText = sProjectName + ", " + sProjectTaskName;
        else if (!String.IsNullOrEmpty(sProjectName))
          FilterText = sProjectName;


        StatusLabel_Text = "Stop timers for: " + FilterText;

        string sFilterAppClientText = "";
        new TaskSet(GlobalVars).StopAllTimersByValues("", sCriteriaProj, sCriteriaTask, out sFilterAppClientText);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Runs the barcode rules against the scan. The rules get a default timelog, the current scan
    /// ids, and nScanSequence, and may rewrite sText, set bTimerStarted and bTimerStopped, and
    /// change NewPropertyValues. On a match the input is cleared and the status shows either the
    /// rule names or, in red, sRuleResult. The return value is the inverse of the rules'
    /// continue-scanning flag, not whether a rule matched.
    /// </summary>
    bool CheckBarcodeRules(ref string sText, out bool bMatchedBarcodeRule)
    {
      string sRuleResult = "";
      bMatchedBarcodeRule = false;
      List<string> FunctionCalls = new List<string>();
      List<string> RuleNames = new List<string>();
      bool bContinueScanning = true;

      TaskSet TaskSet = CreateTimelogWithDefaults(false);
      Dictionary<string, string> Scans = BuildScansDictionary();
      BarcodeRuleSet BarcodeRuleSet = new BarcodeRuleSet(GlobalVars);
      bool bOK = BarcodeRuleSet.QueryMatchesAndPerformActions(
          ref sText, TaskSet, Scans, nScanSequence, out FunctionCalls, out RuleNames, out bMatchedBarcodeRule, out bContinueScanning,
          out bTimerStarted, out bTimerStopped, ref NewPropertyValues, out sRuleResult);

      if (bMatchedBarcodeRule)
      {
        this.InputTextBox_Text = "";

        if (bOK)
        {
          string rulenames = "";
          // Rule names are joined with ", ". If a rule matched and succeeded but reported no
          // names, the text becomes "Successfully performed".
          foreach (string n in RuleNames)
          {
            if (!String.IsNullOrEmpty(rulenames))
              rulenames += ", ";
            rulenames += n;
          }
          if (String.IsNullOrEmpty(rulenames))
            rulenames += "Successfully performed";

          this.StatusLabel_Text = "Barcode rules: " + rulenames;
          this.BarcodeRuleResultText = this.StatusLabel_Text;
          this.bBarcodeRulePerformed = true;
        }
        else
        {
          this.StatusLabel_Text = "Barcode rules: " + sRuleResult;
          this.BarcodeRuleResultText = this.StatusLabel_Text;
          this.StatusLabel_ForeColor = System.Drawing.Color.Red;
        }
      }

      return !bContinueScanning;
    }

    /// <summary>
    /// Builds a map of the current scan ids for rule evaluation, adding only non-empty values.
    /// sToolControlId goes under the key "InventoryId". Each key is added at most once, so Add
    /// cannot hit a duplicate. Example: with only user "U1" and project "P9" set, the result is
    /// {UserId: U1, ProjectId: P9}.
    /// </summary>
    public Dictionary<string, string> BuildScansDictionary()
    {
      Dictionary<string, string> Scans = new Dictionary<string, string>();
      if (!String.IsNullOrEmpty(sUserId)) Scans.Add("UserId", sUserId);
      if (!String.IsNullOrEmpty(sProjectId)) Scans.Add("ProjectId", sProjectId);
      if (!String.IsNullOrEmpty(sTaskId)) Scans.Add("TaskId", sTaskId);
      if (!String.IsNullOrEmpty(sSubprojectId)) Scans.Add("SubprojectId", sSubprojectId);
      if (!String.IsNullOrEmpty(sTimelogId)) Scans.Add("TimelogId", sTimelogId);
      if (!String.IsNullOrEmpty(sClientId)) Scans.Add("ClientId", sClientId);
      if (!String.IsNullOrEmpty(sCategoryId)) Scans.Add("CategoryId", sCategoryId);
      if (!String.IsNullOrEmpty(sToolControlId)) Scans.Add("InventoryId", sToolControlId);
      return Scans;
    }
    #endregion

    #region Scanning Job Status
    /// <returns>true if was "JOBS-TODAY" or "Jobs-ThisWeek"</returns>
    bool CheckShowUpcomingJobs(string sText)
    {
      // The command must match exactly after trimming and upper-casing. "jobs-today " matches, but
      // "JOBS-TODAY-X" does not.
      if (String.IsNullOrEmpty(sText)) return false;

      string TmpUpcomingToday = "JOBS-TODAY";
      string TmpUpcomingWeek = "JOBS-THISWEEK";
      string TmpCompare = sText.Trim().ToUpper();
      bool ShowUpcomingToday = (TmpCompare == TmpUpcomingToday);
      bool ShowUpcomingWeek = (TmpCompare == TmpUpcomingWeek);

      if ((ShowUpcomingToday) | (ShowUpcomingWeek))
      {
        this.InputTextBox_Text = "";

        // The initial value is always replaced. Today ends at GetTomorrow, and this week ends at
        // NextWeek for the user's configured week start.
        DateTime EndDate = DateTime.Now;
        if (ShowUpcomingToday)
          EndDate = cysafen.Globals.GetTomorrow();
        else if (ShowUpcomingWeek)
          EndDate = cysafen.Globals.NextWeek(GlobalVars.UserLogin.WeekStart);

        ProjectSet ProjectSet = new ProjectSet(GlobalVars);
        List<ProjectSet> ProjSetsList = null;
        // Lists this user's projects whose start date falls between now and EndDate. Each one
        // becomes a "Name, start date" line, the lines are joined with CRLF, and the result is
        // shown in one OK confirmation alert.
        int nCount = ProjectSet.QueryByStartDateList(DateTime.Now, EndDate, sUserId, true, out ProjSetsList);
        if (nCount > 0)
        {
          string s = "";
          foreach (ProjectSet proj in ProjSetsList)
          {
            if (!String.IsNullOrEmpty(s)) s += "\r\n";
            string sName = proj.GetName();
            string sDateStart = proj.GetStartDateAsString(true);

            s += sName + ", ";
            s += sDateStart;
          }

          this.MessageBoxAlerts.Add(MessageAlert.SimpleOKConfirmation("Upcoming Jobs", s));
          return true;
        }
        else
        {
          // With no matching projects the scan is still consumed, with a red status message.
          this.StatusLabel_Text = "No upcoming jobs";
          this.StatusLabel_ForeColor = System.Drawing.Color.Red;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Handles the exact command JOBSTATUS. If a project is already scanned and its id query
    /// returns exactly one row, a status alert is queued. Otherwise, including when the query finds
    /// none or several, a prompt tagged TAG_JOBSTATUS is pushed to the front of Prompts so the next
    /// scan supplies the project.
    /// </summary>
    bool CheckShowJobStatus(string sText)
    {
      if (String.IsNullOrEmpty(sText)) return false;

      string TmpJobsStatusCmd = "JOBSTATUS";
      string TmpCompare = sText.Trim().ToUpper();
      bool TriggeredShowJobStatus = (TmpCompare == TmpJobsStatusCmd);

      if (!TriggeredShowJobStatus) return false;


      this.InputTextBox_Text = "";

      Prompt Prompt = null;

      if (!String.IsNullOrEmpty(sProjectId))
      {
        ProjectSet ProjectSet = new ProjectSet(this.GlobalVars);
        if (ProjectSet.QueryById(sProjectId) == 1)
        {
          this.MessageBoxAlerts.Add(BuildJobStatusMessageAlert(ProjectSet));
          return true;
        }
      }

      Prompt = new Prompt();
      Prompt.sTitle = "Job Status";
      Prompt.sPrompt = "Please scan a project to view its status";
      Prompt.UserObject1 = TAG_JOBSTATUS;
      Prompt.sValue = "";
      Prompt.sField = "";
      Prompt.bScanValue = true;
      this.Prompts.Insert(0, Prompt);
      return true;
    }
    #endregion

    #region Diagnostics
    /// <summary>
    /// Toggles diagnostics collection on exact DIAGNOSTICS-ON or DIAGNOSTICS-OFF. Both commands
    /// clear the collected text and stamp LastDiagnosticsTime, so switching on starts a fresh log.
    /// When GlobalVars is null only the red status message changes.
    /// </summary>
    bool CheckDiagnostics(string sText)
    {
      if (String.IsNullOrEmpty(sText)) return false;

      string TmpDiagnosticsOn = "DIAGNOSTICS-ON";
      string TmpDiagnosticsOff = "DIAGNOSTICS-OFF";
      string TmpCompare = sText.Trim().ToUpper();
      bool bOn = (TmpCompare == TmpDiagnosticsOn);
      bool bOff = (TmpCompare == TmpDiagnosticsOff);

      if ((bOn) | (bOff))
      {
        this.InputTextBox_Text = "";

        if (this.GlobalVars != null)
        {
          this.GlobalVars.bCollectDiagnosticsText = bOn;
          this.GlobalVars.sDiagnosticsText = "";
          this.GlobalVars.LastDiagnosticsTime = System.DateTime.Now;
        }

        if (bOn)
          this.StatusLabel_Text = "Diagnostics on";
        else if (bOff)
          this.StatusLabel_Text = "Diagnostics off";
        this.StatusLabel_ForeColor = System.Drawing.Color.Red;
        return true;
      }
      return false;
    }

    #endregion

    #region Scanning Mag Card Reader
    /// <summary>
    /// Scans shorter than three characters are rejected. A scan framed by '%' and '?' is treated as
    /// card data, and any other scan must equal a prefix exactly. A framed scan whose track matches
    /// no prefix returns false.
    /// </summary>
    bool ProcessMagCardReader(string sScan)
    {
      string strText = sScan;
      int len = strText.Length;
      if (len >= 3) // min of 3 chars for credit card scanning?  arbitrary, currently not used for anything else.
      {

        char chStart = strText[0];
        char chEnd = strText[len - 1];

        if (chStart == '%' && chEnd == '?')  // WiLynx header/footer
        {
          // j is the first '?', which is at index 1 or later because index 0 is '%'. Example:
          // "%ABC?;123?" gives j = 4 and sTrack1 = "ABC". The full scan, not just the track, is
          // passed on as the text.
          int j = strText.IndexOf('?');
          string sTrack1 = strText.Substring(1, j - 1);
          strText = strText.Substring(1, len - j - 1);    // inside the brackets, track 2, the project code.
          len = strText.Length;


          if (this.ProcessMagCardReader(sScan, sTrack1))
          {
            return true;
          }
        }
        else
        {
          return ProcessExactPrefixScan(sScan);
        }
      }
      return false;
    }

    // see if we get a perfect match of string comparison against the project codes for user
    bool ProcessMagCardReader(string sText, string sTrack1)
    {
      // Compares each loaded prefix, ignoring case, as a substring of the track text, in table row
      // order, and stops at the first hit. Example: prefix "abc" matches track "XXABCYY". An empty
      // Prefix value matches any track. The result is true on any match, whatever
      // StartStopMagCardReader returns.
      bool ret = false;
      int rows = this.BarcodePfxSet.GetNumRecords();
      if (rows == 0)
        return ret;
      DataTable t = this.BarcodePfxSet.Tables[this.BarcodePfxSet.sDbTable];
      for (int i = 0; i < rows; i++)
      {
        string StrCode = t.Rows[i]["Prefix"].ToString();
        string strComp1 = sTrack1;
        string strComp2 = StrCode;
        strComp1 = strComp1.ToLower();
        strComp2 = strComp2.ToLower();
        int j = strComp1.IndexOf(strComp2);
        if (j >= 0)
        {
          this.StartStopMagCardReader(sText, sTrack1, StrCode);
          return true;
        }
      }
      return ret;
    }


    /// <summary>
    /// Toggles the timer for one prefix. A prefix already in CurrentScans only clears the input and
    /// returns true. Otherwise the prefix record is loaded by QueryByPrefix, false is returned if
    /// nothing matches, and the record is added to CurrentScans. Then a timer is started if none
    /// runs for the prefix, or stopped if one does.
    /// </summary>
    bool StartStopMagCardReader(string sText, string sTrack1, string sPrefix)
    {
      BarcodePfxSet BarcodePfxSet = this.FindCurrentBarcodeScan(sPrefix);
      if (BarcodePfxSet == null)
      {
        BarcodePfxSet BarcodePfxx = new BarcodePfxSet(GlobalVars);
        string sMatchedPfxCode = BarcodePfxx.QueryByPrefix(sPrefix);
        if ((sMatchedPfxCode == null) || (sMatchedPfxCode.Length == 0))
        {
          return false;
        }
        this.AddCurrentBarcodeScan(BarcodePfxx);
        BarcodePfxSet = BarcodePfxx;
      }
      else
      {
        this.InputTextBox_Text = ""; // got a repeat within the same barcode macro, don't do anything, just clear input text box
        return true;
      }

      // determine stop/start
      bool bTaskCompleted = false;
      // The scan time is stamped before toggling. ClearRecentPrefixScan measures its one-minute
      // window from this value.
      BarcodePfxSet.SetLastScanned(DateTime.Now);
      bool bTimerIsRunningForPrefix = IsTimerRunningForPrefix(BarcodePfxSet);
      if (!bTimerIsRunningForPrefix)
        CheckStartTimerByPrefix(BarcodePfxSet, "", ref bTaskCompleted);
      else
        CheckStopTimerByPrefix(BarcodePfxSet, ref bTaskCompleted, false);

      this.InputTextBox_Text = "";

      UpdateUIScanValues();
      return true;
    }

    // see if we get a perfect match of string comparison against the project codes for user
    bool ProcessExactPrefixScan(string sScan)
    {
      bool ret = false;
      int rows = this.BarcodePfxSet.GetNumRecords();
      if (rows == 0)
        return ret;
      DataTable t = this.BarcodePfxSet.Tables[this.BarcodePfxSet.sDbTable];
      for (int i = 0; i < rows; i++)
      {
        string sPrefix = t.Rows[i]["Prefix"].ToString();
        string strComp1 = sScan;
        string strComp2 = sPrefix;
        strComp1 = strComp1.ToLower();
        strComp2 = strComp2.ToLower();
        if (strComp2 == strComp1)
        {
          this.StartStopMagCardReader(sScan, sScan, sPrefix);
          return true;
        }
      }
      return ret;
    }

    /// <summary>
    /// Removes at most one entry per call: the first in list order last scanned more than one
    /// minute ago. Clearing several stale entries needs repeated calls. Example: an entry scanned
    /// at 10:00:00 is kept at exactly 10:01:00 (1.0 minutes) and removed at 10:01:30 (1.5 minutes).
    /// </summary>
    bool ClearRecentPrefixScan()
    {
      int Count = this.CurrentScans.Count;
      for (int i = 0; i < Count; i++)
      {
        BarcodePfxSet BarcodePfxSet = (BarcodePfxSet)this.CurrentScans[i];
        if ((DateTime.Now - BarcodePfxSet.GetLastScanned()).TotalMinutes > 1)
        {
          this.DeleteCurrentBarcodeScan(BarcodePfxSet);
          this.UpdateUIScanValues();
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Copies the prefix's user, project and category ids into the current scan fields. When the
    /// prefix names a task and that task's query returns exactly one row, the task's subproject,
    /// project and category replace the prefix values.
    /// </summary>
    void GetPrefixValues(BarcodePfxSet BarcodePfxSet)
    {
      // Get values from Prefix
      sUserId = BarcodePfxSet.GetValue("UserId");
      sProjectId = BarcodePfxSet.GetValue("ProjectId");
      sCategoryId = BarcodePfxSet.GetValue("CategoryId");

      // Get Product/Task
      string TaskName = "None";
      sTaskId = BarcodePfxSet.GetValue("ProjectTaskId");
      if (sTaskId.Length > 0)
      {
        ProjectTaskSet ProjTaskSet = new ProjectTaskSet(this.GlobalVars);
        if (ProjTaskSet.QueryById(sTaskId) == 1)
        {
          TaskName = ProjTaskSet.GetValue("Name");
          sSubprojectId = ProjTaskSet.GetValue("SubsystemID");
          sProjectId = ProjTaskSet.GetValue("ProjectID");
          sCategoryId = ProjTaskSet.GetValue("CategoryID");
        }
      }
    }

    /// <summary>
    /// Sets Notes to the task name when the task resolves, otherwise to the project name when the
    /// project resolves, and otherwise to "". It also overwrites the sProjectId and sTaskId fields
    /// from the prefix as a side effect.
    /// </summary>
    void SetPrefixNotes(BarcodePfxSet BarcodePfxSet)
    {
      BarcodePfxSet.SetValue("Notes", "");

      sProjectId = BarcodePfxSet.GetValue("ProjectId");
      if ((sProjectId != null) && (sProjectId.Length > 0))
      {
        string ProjName = "";
        ProjectSet ProjSet = new ProjectSet(this.GlobalVars);
        if (ProjSet.QueryById(sProjectId) == 1)
          ProjName = ProjSet.GetValue("Name");
        BarcodePfxSet.SetValue("Notes", ProjName);
      }

      string TaskName = "None";
      sTaskId = BarcodePfxSet.GetValue("ProjectTaskId");
      if (sTaskId.Length > 0)
      {
        ProjectTaskSet ProjTaskSet = new ProjectTaskSet(this.GlobalVars);
        if (ProjTaskSet.QueryById(sTaskId) == 1)
        {
          TaskName = ProjTaskSet.GetValue("Name");
          BarcodePfxSet.SetValue("Notes", TaskName);
        }
      }
    }

    /// <summary>
    /// Applies prefix defaults to an existing timelog. The user is the prefix's user, or the
    /// current user when that is empty, and must be active. With bRunningTimer it edits the user's
    /// running timer, and otherwise the record found by QueryRecentRecord with the argument 60.
    /// Either query failing ends the method without changes.
    /// </summary>
    void CheckSetDefaultTimelogValues(BarcodePfxSet BarcodePfxSet, string sText, bool bRunningTimer)
    {
      string UserID = BarcodePfxSet.GetValue("UserID");

      // if not found user, we're in trouble if the default query fails
      if ((UserID == null) || (UserID.Length == 0))
        UserID = new UserSet(this.GlobalVars).GetThisUserId();
      if ((UserID == null) || (UserID.Length == 0))
        return; // don't want a new orphan barcode prefix for nobody

      UserSet UserSet = new UserSet(this.GlobalVars);
      UserSet.QueryById(UserID);
      string UserName = UserSet.GetValue("User");
      string OrganizationID = UserSet.GetValue("ParentUID");
      bool bActiveUser = Globals.StringToBool(UserSet.GetValue("Active"));
      if (!bActiveUser)
        return;

      // get most recent entry or timer
      string TimelogId = "";
      TaskSet TaskSet = new TaskSet(this.GlobalVars);
      if (bRunningTimer)
      {
        bool ret = TaskSet.QueryTimingTask(UserID, ref TimelogId);
        if (!ret)
          return; // no timers
      }
      else
      {
        bool ret = TaskSet.QueryRecentRecord(UserID, 60, ref TimelogId);
        if (!ret)
          return; // nothing to change
      }

      // set defaults according to settings
      TaskSet.SetValue("UserText1", BarcodePfxSet.GetValue("Text1"));
      TaskSet.SetValue("UserText2", BarcodePfxSet.GetValue("Text2"));
      TaskSet.SetValue("UserText3", BarcodePfxSet.GetValue("Text3"));
      TaskSet.SetValue("Desc", BarcodePfxSet.GetValue("Notes"));

      // Only a finished record takes the prefix Duration. Its stop time and costs are then
      // recomputed, because a running timer has no stop time to derive yet.
      if (!bRunningTimer)
      {
        TaskSet.SetValue("Duration", BarcodePfxSet.GetValue("Duration"));
        TaskSet.UpdateStopTimeFromStartAndActual();
        TaskSet.UpdateCostValues();
      }

      // field name to db column
      string FieldColumn1 = BarcodePfxSet.GetValue("FieldName");
      // The prefix's FieldName is mapped to a database column, and the scanned text is stored
      // there. Costs are updated again before the save because this column may change them.
      string DbColumn1 = new TaskSet(GlobalVars).FieldNameToDbColumn(FieldColumn1);
      TaskSet.SetValue(DbColumn1, sText);

      TaskSet.UpdateCostValues();
      TaskSet.Update();

      // some reports do subtotal by prod/task, so make sure to update the time logged against it
      ProjectTaskSet PTSet = new ProjectTaskSet(this.GlobalVars);
      // After saving, the task's actual work is recalculated from its time logs, so per-task
      // totals include this change.
      PTSet.CheckUpdateActualWorkFromTimeLogs(TaskSet.GetValue("ProjectTaskID"));
    }

    void CheckLoadValuesFromRunningTimer(BarcodePfxSet BarcodePfxSet)
    {
      // This local sUserId hides the field of the same name, so the current scan user is not
      // changed here. An empty prefix user skips the method.
      string sUserId = BarcodePfxSet.GetValue("UserID");
      if (sUserId.Length == 0) return;

      string TimelogId = "";
      TaskSet TaskSet = new TaskSet(GlobalVars);
      bool ret = TaskSet.QueryTimingTask(sUserId, ref TimelogId);
      if (ret)   // is there an existing timer?
      {
        BarcodePfxSet.SetValue("CategoryID", TaskSet.GetValue("CategoryID"));
        BarcodePfxSet.SetValue("ProjectID", TaskSet.GetValue("ProjectID"));
        BarcodePfxSet.SetValue("ProjectTaskID", TaskSet.GetValue("ProjectTaskID"));

        // SetPrefixNotes rebuilds Notes from the ids just copied from the timer. It also sets the
        // sProjectId and sTaskId fields.
        SetPrefixNotes(BarcodePfxSet);

        // With a running timer, the prefix takes the timer's own start time and is marked started
        // with values not scanned. Without one, it is marked not started and stamped with the
        // current time.
        BarcodePfxSet.SetTimerStarted(Globals.StringToDateTime(TaskSet.GetValue("StartTime")));
        BarcodePfxSet.SetValuesScanned(false);
        BarcodePfxSet.SetTimerStarted(true);
      }
      else
      {
        BarcodePfxSet.SetTimerStarted(DateTime.Now);
        BarcodePfxSet.SetTimerStarted(false);
      }
    }

    // create a log for start/stop
    void CheckCreateCompletedTimeLogByPrefix(BarcodePfxSet BarcodePfxSet, string sText)
    {
      // Runs only for prefixes flagged to create a completed timelog. It resolves and checks the
      // user the same way as CheckSetDefaultTimelogValues.
      if (!BarcodePfxSet.GetCompletedTimelog())
        return;

      string UserID = BarcodePfxSet.GetValue("UserID");

      // if not found user, we're in trouble if the default query fails
      if ((UserID == null) || (UserID.Length == 0))
        UserID = new UserSet(this.GlobalVars).GetThisUserId();
      if ((UserID == null) || (UserID.Length == 0))
        return; // don't want a new orphan barcode prefix for nobody

      UserSet UserSet = new UserSet(this.GlobalVars);
      UserSet.QueryById(UserID);
      string UserName = UserSet.GetValue("User");
      string OrganizationID = UserSet.GetValue("ParentUID");
      bool bActiveUser = Globals.StringToBool(UserSet.GetValue("Active"));
      if (!bActiveUser)
        return;

      // get other values
      DateTime Now = new DateTime();
      Now = DateTime.Now;
      // The start time is built as short date plus long time text in the current culture.
      // UpdateStopTimeFromStartAndActual later adds Duration to it.
      string sCurrentTime = Now.ToShortDateString() + " " + Now.ToLongTimeString();
      double hours = (Globals.StringToLong(BarcodePfxSet.GetValue("Duration")) / 3600d);
      string HoursStr = hours.ToString("F2");

      string ProjID = BarcodePfxSet.GetValue("ProjectID");
      string CatID = BarcodePfxSet.GetValue("CategoryID");
      string TaskID = BarcodePfxSet.GetValue("ProjectTaskID");

      string ClientId;
      ProjectSet ProjectSet = new ProjectSet(GlobalVars);
      ProjectSet.QueryById(ProjID);
      ClientId = ProjectSet.GetValue("ClientID");

      // The project's client is taken first. If the prefix names a task that resolves to exactly
      // one row, the task's project, client and category override it, and the sSubprojectId field
      // is set.
      if (TaskID.Length > 0)
      {
        ProjectTaskSet ProjTaskSet = new ProjectTaskSet(GlobalVars);
        if (ProjTaskSet.QueryById(TaskID) == 1)
        {
          ProjID = ProjTaskSet.GetValue("ProjectID");
          sSubprojectId = ProjTaskSet.GetValue("SubsystemID");
          ClientId = ProjTaskSet.GetValue("ClientID");
          CatID = ProjTaskSet.GetValue("CategoryID");
        }
      }

      TaskSet TaskSet = new TaskSet(this.GlobalVars);
      TaskSet.Fill();
      string ret = TaskSet.CreateRecord();
      // An empty id from CreateRecord aborts before any value is written or saved.
      if ((ret == null) || (ret.Length == 0))
        return;

      TaskSet.SetValue("Username", UserName);
      TaskSet.SetValue("UserID", UserID);
      TaskSet.SetValue("OrganizationID", OrganizationID);
      TaskSet.SetValue("ProjectID", ProjID);
      TaskSet.SetValue("ClientID", ClientId);
      TaskSet.SetValue("ProjectTaskID", TaskID);
      TaskSet.SetValue("CategoryID", CatID);
      TaskSet.SetValue("UserText1", BarcodePfxSet.GetValue("Text1"));
      TaskSet.SetValue("UserText2", BarcodePfxSet.GetValue("Text2"));
      TaskSet.SetValue("UserText3", BarcodePfxSet.GetValue("Text3"));
      TaskSet.SetValue("Desc", BarcodePfxSet.GetValue("Notes"));
      TaskSet.SetValue("Duration", BarcodePfxSet.GetValue("Duration"));
      TaskSet.SetValue("StartTime", sCurrentTime);
      TaskSet.SetValue("Modified", sCurrentTime);
      TaskSet.UpdateStopTimeFromStartAndActual();

      // field name to db column
      if ((sText != null) && (sText.Length > 0))
      {
        string FieldColumn1 = BarcodePfxSet.GetValue("FieldName");
        string DbColumn1 = new TaskSet(GlobalVars).FieldNameToDbColumn(FieldColumn1);
        TaskSet.SetValue(DbColumn1, sText);
      }

      TaskSet.UpdateCostValues();
      TaskSet.Update();

      // some reports do subtotal by prod/task, so make sure to update the time logged against it
      ProjectTaskSet PTSet = new ProjectTaskSet(this.GlobalVars);
      PTSet.CheckUpdateActualWorkFromTimeLogs(TaskSet.GetValue("ProjectTaskID"));

      this.InputTextBox_Text = "";

      // remove the user id, we want to make features available to other users
      CheckRemoveUserFilter(UserID);

      BarcodePfxSet.SetLastScanned(DateTime.Now);
    }

    // create an expense from the prefix's expense template
    void CheckCreateCompletedExpenseByPrefix(BarcodePfxSet BarcodePfxSet, string sText)
    {
      // Runs only for prefixes flagged to create an expense, with the same user resolution and
      // active check as the timelog path.
      if (!BarcodePfxSet.GetCreateExpense())
        return;

      string UserID = BarcodePfxSet.GetValue("UserID");

      // if not found user, we're in trouble if the default query fails
      if ((UserID == null) || (UserID.Length == 0))
        UserID = new UserSet(this.GlobalVars).GetThisUserId();
      if ((UserID == null) || (UserID.Length == 0))
        return; // don't want a new orphan barcode prefix for nobody

      UserSet UserSet = new UserSet(this.GlobalVars);
      UserSet.QueryById(UserID);
      string UserName = UserSet.GetValue("User");
      string OrganizationID = UserSet.GetValue("ParentUID");
      bool bActiveUser = Globals.StringToBool(UserSet.GetValue("Active"));
      if (!bActiveUser)
        return;

      // get other values
      DateTime Now = new DateTime();
      Now = DateTime.Now;
      string sCurrentTime = Now.ToShortDateString() + " " + Now.ToLongTimeString();
      double hours = (Globals.StringToLong(BarcodePfxSet.GetValue("Duration")) / 3600d);
      string HoursStr = hours.ToString("F2");

      string ProjID = BarcodePfxSet.GetValue("ProjectID");
      string CatID = BarcodePfxSet.GetValue("CategoryID");
      string TaskID = BarcodePfxSet.GetValue("ProjectTaskID");

      string ClientId;
      ProjectSet ProjectSet = new ProjectSet(GlobalVars);
      ProjectSet.QueryById(ProjID);
      ClientId = ProjectSet.GetValue("ClientID");

      string AmountStr = BarcodePfxSet.GetValue("Amount");
      double Amount = Globals.StringToDouble(AmountStr);

      string ExpTempId = BarcodePfxSet.GetValue("ExpenseTemplateID");
      ExpenseTemplateSet ExpTempSet = new ExpenseTemplateSet(GlobalVars);
      // The template is applied only if its id query returns rows. Either way, the start date,
      // project, category and client set below overwrite the matching fields.
      bool bValid = (ExpTempSet.QueryById(ExpTempId) > 0);

      if (TaskID.Length > 0)
      {
        ProjectTaskSet ProjTaskSet = new ProjectTaskSet(GlobalVars);
        if (ProjTaskSet.QueryById(TaskID) == 1)
        {
          ProjID = ProjTaskSet.GetValue("ProjectID");
          sSubprojectId = ProjTaskSet.GetValue("SubsystemID");
          ClientId = ProjTaskSet.GetValue("ClientID");
          CatID = ProjTaskSet.GetValue("CategoryID");
        }
      }

      ExpenseSet ExpenseSet = new ExpenseSet(GlobalVars);
      string ret = ExpenseSet.CreateRecord();
      // If CreateRecord returns an empty id, no expense or status message is written, but the
      // prefix is still stamped as scanned at the end.
      if ((ret != null) && (ret.Length > 0))
      {
        if (bValid)
          ExpenseSet.TemplateToRecord(ExpTempSet, ProjID, UserID, DateTime.Now, Amount);

        ExpenseSet.SetValue("StartDate", sCurrentTime);
        ExpenseSet.SetValue("ProjectUID", ProjID);
        ExpenseSet.SetValue("CategoryUID", CatID);
        ExpenseSet.SetValue("ClientUID", ClientId);
        ExpenseSet.Update();

        this.StatusLabel_Text = "New expense from template: " + ExpenseSet.GetValue("Description");
        this.StatusLabel_ForeColor = Color.Black;
      }

      BarcodePfxSet.SetLastScanned(DateTime.Now);
    }

    /// <summary>
    /// Copies the prefix's user, category, project and task into the current scan fields. If that
    /// user has a running timer, it loads the timer's values back into the prefix and raises
    /// bStopTimer. The stop itself does not happen here. bTimerStopped reports whether a running
    /// timer was found, and stays false when the prefix has no user.
    /// </summary>
    void CheckStopTimerByPrefix(BarcodePfxSet BarcodePfxSet, ref bool bTimerStopped, bool bTaskCompleted)
    {
      bTimerStopped = false;

      sUserId = BarcodePfxSet.GetValue("UserID");
      sCategoryId = BarcodePfxSet.GetValue("CategoryID");
      sProjectId = BarcodePfxSet.GetValue("ProjectID");
      sTaskId = BarcodePfxSet.GetValue("ProjectTaskID");
      bool bRepeatedUseResults = Globals.StringToBool(BarcodePfxSet.GetValue("CompletedTimeLog"));

      if (sUserId.Length == 0) return;

      string TimelogId = "";
      bool bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref TimelogId, false);
      if (bTimerRunning)
      {
        CheckLoadValuesFromRunningTimer(BarcodePfxSet);
        bStopTimer = true;

        // set last scanned to 1 day ago, so next time it's a scan, timer gets "proper" values
        // when the timer starts from this state
        BarcodePfxSet.SetLastScanned(DateTime.Now - new TimeSpan(1, 0, 0, 0));
        bTimerStopped = true;
      }
    }


    #endregion

  }
}
