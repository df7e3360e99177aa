/*
 * Reads the first prompt to act on the user's running timers. One method adds a named project to
 * the running timer's split list, another stops the user's running timers for a named project and
 * saves prompt input against one of them, and a third only reports whether the first prompt is
 * tagged for ending by project. Each method looks only at the tag in Prompts[0].UserObject1 and
 * its value. Project names are trimmed and resolved by name or code through ProjectSet.
 * ProcessEndTimerByProject clears the shared bEndTimer flag as soon as the tag matches, even if a
 * later step returns early.
 */
using System;
using System.Data;
using System.Media;

using cysafen;

namespace bcdata
{
	public partial class BcData
	{
       //******************************************************************
       private void ProcessSplitProjectTimer()
       //******************************************************************
       {
          if (Prompts == null)
             return;

          if (Prompts.Count == 0)
             return;

          // Only the first prompt is examined, and its tag must equal TAG_SPLITPROJ.
          string sPromptType1 = (string)((Prompt)Prompts[0]).UserObject1;
          bool bIsSplitProj = sPromptType1 == TAG_SPLITPROJ;
          if (!bIsSplitProj)
             return;
       
          string sProjectName = ((Prompt)Prompts[0]).sValue;
          if (String.IsNullOrEmpty(sProjectName))
             return;
          // A name made only of whitespace becomes empty after trimming and returns without any
          // status message.
          sProjectName = sProjectName.Trim();
          if (String.IsNullOrEmpty(sProjectName))
             return;

          string sUserTimerId = "";
          TaskSet ts = new TaskSet(GlobalVars);
          // The running timer for the user is loaded into ts. If there is none, nothing is added.
          ts.QueryTimingTask(sUserId, ref sUserTimerId);
          // Whether ts holds a record, not the boolean returned by the query, decides whether a
          // timer exists.
          if (!((BaseDataSet)ts).HasRecord())
          {
             StatusLabel_Text = "There is no running timer to split.";
             return;
          }
         
          ProjectSet Set = new ProjectSet(GlobalVars);
          Set.QueryByNameOrCode(sProjectName);
       
          if (!((BaseDataSet)Set).HasRecord())
          {
             StatusLabel_Text = "'" + sProjectName + "' is not a valid project name. Please try again.";
             return;
          }
       	
          string sId = ((BaseDataSet)Set).GetGUID();
          // The project's GUID is added to the running timer's split ids, and Update persists the
          // change.
          ts.AddSplitTimelogIDs(sId);
          ts.Update();
          StatusLabel_Text = "Job added to auto-split: " + ((BaseDataSet)Set).GetName();
       }

       //******************************************************************
       private void ProcessEndTimerByProject()
       //******************************************************************
       {
          if (Prompts == null)
             return;

          if (Prompts.Count == 0)
             return;

          // The as-cast yields null for a tag that is not a string, and the empty check below
          // turns that into an early return.
          string sPromptType1 = ((Prompt)Prompts[0]).UserObject1 as string;

          if (String.IsNullOrEmpty(sPromptType1))
             return;
          bool bIsEndTimerByProj = sPromptType1 == TAG_ENDTIMERBYPROJ;
          if (!bIsEndTimerByProj)
             return;

          // Turn off EndTimer flag once we are consuming prompt.
          bEndTimer = false;

          string sProjectName = ((Prompt)Prompts[0]).sValue;
          if (String.IsNullOrEmpty(sProjectName))
             return;
          sProjectName = sProjectName.Trim();
          if (String.IsNullOrEmpty(sProjectName))
             return;

          ProjectSet proSet = new ProjectSet(GlobalVars);
          proSet.QueryByNameOrCode(sProjectName);
				
          if (!((BaseDataSet)proSet).HasRecord())
          {
             StatusLabel_Text = "'" + sProjectName + "' is not a valid project name. Please try again.";
             return;
          }
         
          // Find Task
          string sProjectId = ((BaseDataSet)proSet).GetGUID();
          TaskSet taskset = new TaskSet(GlobalVars);
          // The returned count is checked against zero to detect a project with no running timer
          // for this user.
          int timerRow = taskset.QueryRunningTimersByValues(sUserId,sProjectId,"");

          if(timerRow == 0)
          {
             StatusLabel_Text = "There is no timer for project: '" + sProjectName + "'";
             return;
          }

          //Collect the guid. 
          string timerGUID = ((BaseDataSet)taskset).GetValue("GUID");
          // This GUID is read before stopping, and only this timer receives the saved prompt
          // input, even though every matching timer is stopped.
          if(String.IsNullOrEmpty(timerGUID))
          {
             StatusLabel_Text = "There is no timer for project: '" + sProjectName + "'";
             return;
          }
				
          // End Timer           
          string sErrorText = "";
          // Stops every matching running timer for this user and project. sErrorText gets the
          // stopped timers' list, not an error (a project without a timer returned above).
          taskset.StopAllTimersByValues(sUserId,sProjectId,"",ref sErrorText);

          // Prompt input is saved after the stop, using the GUID collected earlier.
          SaveTimelogUserPromptInput(timerGUID);

          StatusLabel_Text = "Timer ended for: " + ((BaseDataSet)proSet).GetName();
         
       }

       //******************************************************************
       private bool CheckHasEndTimerByProject()
       //******************************************************************
       {
          // Repeats the tag test of ProcessEndTimerByProject without changing bEndTimer, so a
          // caller can check the tag before that flag is cleared.
          if (Prompts == null)
             return false;

          if (Prompts.Count == 0)
             return false;
          
          string sPromptType1 = ((Prompt)Prompts[0]).UserObject1 as string;
          if (String.IsNullOrEmpty(sPromptType1))
             return false;
          bool bIsEndTimerByProj = sPromptType1 == TAG_ENDTIMERBYPROJ;
             
          return bIsEndTimerByProj;
       }
    }
}
