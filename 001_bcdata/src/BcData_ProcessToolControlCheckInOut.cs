/*
 * Handles tool check-in and check-out scans. ProcessToolControlCheckInOut reads the tool name and
 * action from tagged prompts, resolves the tool through ToolControlSet by name or code, and hands
 * the loaded set to ProcessToolControlCheckInOutScan. That method checks the tool out for action 1
 * or in for action 2 on behalf of sUserId, then shows either the error text or the tool's status.
 * The shared fields ScanToolControlSet, sToolControlId and sToolId carry the current tool, and
 * ScanToolControlSet is reset to null on every path of the entry method.
 */
using System;
using System.Drawing;
using System.Data;

using cysafen;

namespace bcdata
{
	public partial class BcData
	{
	   //******************************************************************
	   private void ProcessToolControlCheckInOut()
	   //******************************************************************
      {
         string sToolName = "";
         int nAction = 1;
         if (!GetToolControlCheckInOutPrompts(out sToolName, out nAction))
         {
            Clear();
            ScanToolControlSet = null;
            InputTextBox_Text = "";
            return;
         }

         // process check-in/out scan conditionally, we must get a name
         ScanToolControlSet = new ToolControlSet(GlobalVars);
         // Here QueryByNameOrCode returns an id rather than a count; an empty id means no match,
         // and the set is then used as the loaded tool record.
         string sToolId = ScanToolControlSet.QueryByNameOrCode(sToolName);
         if (String.IsNullOrEmpty(sToolId))
         {
            Clear();
            ScanToolControlSet = null;
            StatusLabel_Text = "'" + sToolName + "' is not  a valid tool name or SKU";
            StatusLabel_ForeColor = Color.Red;
            InputTextBox_Text = "";
         }
         else
         {
            ProcessToolControlCheckInOutScan(ScanToolControlSet, nAction);
            ScanToolControlSet = null;
         }         
	   }

      //******************************************************************
	   private bool GetToolControlCheckInOutPrompts(
         out string sToolName,
         out int nAction)
	   //******************************************************************
      {
         sToolName = "";
         nAction = 1;
         int nCount = 0;
         // Only the first tagged prompt supplies the tool name. Each tagged prompt whose
         // UserObject2 holds an integer may overwrite nAction, and the last one wins; otherwise
         // the default of 1 selects check-out.
         for (int i = 0; i < Prompts.Count; i++)
         {
            Prompt Prompt = (Prompt)Prompts[i];
            if (!Prompt.bValueEntered)
               continue;

            if (Prompt.UserObject1 != null && Prompt.UserObject1 is string)
            {
               string sTag = (string)Prompt.UserObject1;
               if (sTag == TAG_TOOL_CHECKINOUT)
               {
                  switch (nCount)
                  {
                     case 0:
                        sToolName = Prompt.sValue.Trim();
                        break;
                     default:
                        break;
                  }
                  if (Prompt.UserObject2 is int ||
                      Prompt.UserObject2 is short ||
                      Prompt.UserObject2 is int ||
                      Prompt.UserObject2 is long)
                     nAction = Convert.ToInt32(Prompt.UserObject2);
               
                  ++nCount;
               }
            }
         }
             
         return true;
	   }

	   //******************************************************************
	   private void ProcessToolControlCheckInOutScan(cysafen.ToolControlSet ProcessToolControlSet, int nAction)
	   //******************************************************************
      {
         string sToolName = ((BaseDataSet)ProcessToolControlSet).GetValue("Name");
         sToolControlId = ((BaseDataSet)ProcessToolControlSet).GetValue("GUID");
         // sToolControlId and sToolId both receive the same GUID, and GetStatus below reads
         // sToolId.
         sToolId = sToolControlId;
         string sErrorText = "";            
         // Any action other than 1 or 2 makes neither call, so sErrorText stays empty and the
         // tool's status is shown.
         if(nAction == 1)
            ProcessToolControlSet.CheckOut(sUserId, sToolControlId, ref sErrorText);
         else if(nAction == 2)
            ProcessToolControlSet.CheckIn(sUserId, sToolControlId, ref sErrorText);
                  
         // A non-empty error is shown in red. The status branch leaves the label colour as it was.
         if (!String.IsNullOrEmpty(sErrorText))
         {
            StatusLabel_Text = sErrorText;
            StatusLabel_ForeColor = Color.Red;
         }
         else 
         {
            string sText = ProcessToolControlSet.GetStatus(sToolId);
            StatusLabel_Text = sText;
         }
      }
	}
}
