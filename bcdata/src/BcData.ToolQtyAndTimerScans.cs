/*
 * Interprets single text scans as commands: tool check-in and check-out, quantity, passed-quantity
 * and speed updates on a running timer, timer cancelling, multi-field scans, attachment preview
 * and display, split-timer setup and preview, adding timers and choosing a timer to end. Each
 * Check method tests whether the text matches its keyword and returns false to let the next rule
 * try. It returns true once it has handled the scan, errors included, by setting the status, input
 * and employee label fields, queuing prompts, alerts or file paths, and writing to the timer
 * record. The methods share scan-state fields such as sUserId, sUserName, sProjectId, sTaskId and
 * the split-mode flags, which earlier scans fill in. Timer commands find the user's running timer
 * through TaskSet.QueryTimingTask before reading or changing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cysafen;
using System.Data;

namespace bcdata
{
    public partial class BcData
    {
        /*
         * Possible formats:
         * 
         *  "CHECKIN TOOLCODE"
         *  "CHECKOUT TOOLCODE"
         *  
         *  "CHECKIN" prompt for TOOLCODE
         *  "CHECKOUT" prompt for TOOLCODE
         */
        private bool CheckScanTool(string sText)
        {
            // Recognizes only text that begins with CHECKIN or CHECKOUT in any case; the test runs
            // on a trimmed, lower-cased copy while s keeps the original case for the tool lookup.
            string s = sText;
            s = s.Trim();
            string sLower = s;
            sLower = sLower.ToLower();
            int iCheckOut = sLower.IndexOf("checkout");
            int iCheckIn = sLower.IndexOf("checkin");
            bool bCheckOut = iCheckOut == 0;
            bool bCheckIn = iCheckIn == 0;
            // The keyword is removed wherever it occurs, but only in all-lower or all-upper
            // spelling; a mixed-case keyword such as CheckOut passes the prefix test yet stays in
            // the text passed to the tool lookup. What is left after trimming is the tool name,
            // code or SKU, or empty when only the keyword was scanned.
            s = s.Replace("checkout", "");
            s = s.Replace("checkin", "");
            s = s.Replace("CHECKOUT", "");
            s = s.Replace("CHECKIN", "");
            s = s.Trim();

            if (bCheckOut == false && bCheckIn == false)
                return false;               // let the next rule try to process it

            // The two keywords differ after "check", so at most one flag is true here and these
            // blocks leave the values as they were.
            if (bCheckOut)
            {
                bCheckOut = true;
                bCheckIn = false;
            }
            if (bCheckIn)
            {
                bCheckOut = false;
                bCheckIn = true;
            }

            //
            // Check for user
            //
            UserSet setuser = new UserSet(GlobalVars).GetUserSet(sUserId, false);
            // A user must already be scanned: sUserId comes from an earlier scan and the lookup
            // must return a user record. Returning true consumes the scan so no later rule
            // reinterprets it.
            if (string.IsNullOrEmpty(sUserId) || setuser == null)
            {
                StatusLabel_Text = "Please scan username first";
                StatusLabel_ForeColor = System.Drawing.Color.Red;
                InputTextBox_Text = "";
                return true;
            }

            //
            // Find tool value
            //
            sToolId = "";
            ToolControlSet set = new ToolControlSet(GlobalVars);
            String sToolIdTemp = set.QueryByNameOrCode(s);
            // sToolId was emptied just above, so the length test always holds and sToolId takes
            // whatever QueryByNameOrCode returned, null included; the non-empty test below decides
            // whether a tool was found.
            if (sToolIdTemp != null || sToolId.Length == 0)
                sToolId = sToolIdTemp;

            if (!string.IsNullOrEmpty(sToolId))
            {
                InputTextBox_Text = "";         // fixes redundancy bug!
                UpdateUIScanValues();

                sToolId = sToolIdTemp;
                // The direction that was scanned is not consulted here: a tool that is checked out
                // is checked in, and any other tool is checked out, both under sUserId. Errors
                // from either call come back through sError.
                bool bToolIsCheckedOut = new ToolControlSet(GlobalVars).IsCheckedOut(sToolId);

                string sError = "";
                if (!bToolIsCheckedOut)
                    new ToolControlSet(GlobalVars).CheckOut(sUserId, sToolId, out sError);
                else if (bToolIsCheckedOut)
                    new ToolControlSet(GlobalVars).CheckIn(sUserId, sToolId, out sError);

                string sToolStatus = new ToolControlSet(GlobalVars).GetStatus(sToolId);

                // The status text was read after the check-in or check-out, so it shows the new
                // state; the scan state is then reset so the next scan starts with no pending tool
                // or direction.
                bCheckOut = false;
                bCheckIn = false;
                sToolId = "";

                if (!string.IsNullOrEmpty(sError))
                {
                    StatusLabel_Text = sError;
                    StatusLabel_ForeColor = System.Drawing.Color.Red;
                    return true;        // done
                }

                StatusLabel_Text = sToolStatus;
                StatusLabel_ForeColor = System.Drawing.Color.Black;
                return true;        // done
            }
            else
            {
                //
                // A tool was given but not found, it's an error
                //
                if (!string.IsNullOrEmpty(s))
                {
                    StatusLabel_Text = "Aw, geez! Could not find this tool: " + s;
                    StatusLabel_ForeColor = System.Drawing.Color.Red;
                    StatusLabel_Visible = true;
                    InputTextBox_Text = "";
                    bScanError = true;
                    return true;
                }
            }

            //
            // No tool given, prompt
            //
            InputTextBox_Text = "";         // fixes redundancy bug!
            UpdateUIScanValues();

            StatusLabel_Text = "Prompting for tool name to " + (bCheckOut ? "check out" : "check in") + "...";

            // The prompt carries the scanned direction in UserObject2 as 1 for check out or 2 for
            // check in, alongside the TAG_TOOL_CHECKINOUT tag in UserObject1.
            int iSave = 0;
            if (bCheckOut)
                iSave = 1;
            else
                iSave = 2;
            Prompt prompt = new Prompt();
            prompt.sTitle = "Tool Control";
            prompt.sPrompt = "Please scan tool name, code or SKU";
            prompt.UserObject1 = TAG_TOOL_CHECKINOUT;
            prompt.UserObject2 = iSave;
            prompt.sValue = "";
            prompt.sField = "";
            prompt.bScanValue = true;
            this.Prompts.Add(prompt);

            return true;
        }

        private bool CheckScanQty(string sText)
        {
            // Matches QTY-ADD-N or QTY-SET-N anywhere in the text, ignoring case; the number is
            // everything after the keyword. For "JSMITH QTY-ADD-5" the lowered text gives index 7
            // and sQty "5".
            string s = sText;
            s = s.Trim();
            string sLower = s;
            sLower = sLower.ToLower();
            String sStart = "qty-add-";
            String sStartSet = "qty-set-";
            int index = sLower.IndexOf(sStart);
            int indexSet = sLower.IndexOf(sStartSet);
            if (index < 0 && indexSet < 0)
                return false;        // let next rule try to process it

            double dQty = 0.0;
            int iIndex = 0;

            if (index >= 0)
            {
                string sQty = sLower.Substring(index + sStart.Length);
                dQty = Globals.StringToDouble(sQty);
                iIndex = index;
            }

            // When both keywords appear, the SET block runs last, so its number and position are
            // used, while the add test further down still looks at index.
            if (indexSet >= 0)
            {
                string sQty = sLower.Substring(indexSet + sStartSet.Length);
                dQty = Globals.StringToDouble(sQty);
                iIndex = indexSet;
            }

            //
            // Get username
            //
            string sUser = sText.Substring(0, iIndex);
            // The text before the keyword is the user name. When it is empty, the sUserName and
            // sUserId fields from an earlier scan are kept, so "QTY-SET-3" alone applies to the
            // current user; when a name is given, it and its lookup result replace both fields.
            sUser = sUser.Trim();
            if (!string.IsNullOrEmpty(sUser))
            {
                sUserName = sUser;
                UserSet setuser = new UserSet(GlobalVars);
                setuser.Fill();
                sUserId = setuser.FindUserGuidByName(sUserName, false);
            }

            // A zero or negative quantity, or no user id, consumes the scan with a usage message
            // instead of passing it on.
            if (dQty <= 0 || string.IsNullOrEmpty(sUserId))
            {
                StatusLabel_Text = "Use this format for quantity: USERNAME QTY-SET-N or USERNAME QTY-ADD-N";
                InputTextBox_Text = "";
                return true;        // done
            }

            EmployeeLabel_Text = sUserName;

            //
            // Get running timer
            //
            string sError = "";
            TaskSet set = new TaskSet(GlobalVars);

            // QueryTimingTask reports whether sUserId has a running timer and leaves that timer's
            // record in set, which the GetValue, SetValue and Update calls below then read and
            // write.
            bool bTimerRunning = set.QueryTimingTask(sUserId, ref sError);
            if (!bTimerRunning)
            {
                StatusLabel_Text = "Timer must be running for before scanning quantity";
                StatusLabel_ForeColor = System.Drawing.Color.Red;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                return true;
            }

            double dCurrentQty = Globals.StringToDouble(set.GetValue("Qty"));

            // ADD adds to the timer's stored Qty and SET replaces it: with Qty at 12, QTY-ADD-5
            // stores 17 and QTY-SET-5 stores 5.
            double dNewQty = dQty;
            if (index >= 0)
                dNewQty += dCurrentQty;

            set.SetValue("Qty", dNewQty.ToString());
            set.Update();

            StatusLabel_Text = "Qty set to: " + dNewQty.ToString();
            InputTextBox_Text = "";
            return true;
        }


        private bool CheckScanQtyPassed(string sText)
        {
            // Same parsing and user rules as CheckScanQty, with PASS-ADD-N and PASS-SET-N
            // keywords, writing the timer's QtyPassed column instead of Qty.
            string s = sText;
            s = s.Trim();
            string sLower = s;
            sLower = sLower.ToLower();
            String sStart = "pass-add-";
            String sStartSet = "pass-set-";
            int index = sLower.IndexOf(sStart);
            int indexSet = sLower.IndexOf(sStartSet);
            if (index < 0 && indexSet < 0)
                return false;        // let next rule try to process it

            double dQty = 0.0;
            int iIndex = 0;

            if (index >= 0)
            {
                string sQty = sLower.Substring(index + sStart.Length);
                dQty = Globals.StringToDouble(sQty);
                iIndex = index;
            }

            if (indexSet >= 0)
            {
                string sQty = sLower.Substring(indexSet + sStartSet.Length);
                dQty = Globals.StringToDouble(sQty);
                iIndex = indexSet;
            }

            //
            // Get username
            //
            string sUser = sText.Substring(0, iIndex);
            sUser = sUser.Trim();
            if (!string.IsNullOrEmpty(sUser))
            {
                sUserName = sUser;
                UserSet setuser = new UserSet(GlobalVars);
                setuser.Fill();
                sUserId = setuser.FindUserGuidByName(sUserName, false);
            }

            if (dQty <= 0 || string.IsNullOrEmpty(sUserId))
            {
                StatusLabel_Text = "Use this format for qty passed: USERNAME PASS-SET-N or USERNAME PASS-ADD-N";
                InputTextBox_Text = "";
                return true;        // done
            }

            EmployeeLabel_Text = sUserName;

            //
            // Get running timer
            //
            string sError = "";
            TaskSet set = new TaskSet(GlobalVars);

            bool bTimerRunning = set.QueryTimingTask(sUserId, ref sError);
            if (!bTimerRunning)
            {
                StatusLabel_Text = "Timer must be running before scanning quantity";
                StatusLabel_ForeColor = System.Drawing.Color.Red;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                return true;
            }

            double dCurrentQty = Globals.StringToDouble(set.GetValue("QtyPassed"));

            // With QtyPassed at 8, PASS-ADD-2 stores 10 and PASS-SET-2 stores 2.
            double dTotalQty = dQty;
            if (index >= 0)
                dTotalQty += dCurrentQty;

            set.SetValue("QtyPassed", dTotalQty.ToString());
            set.Update();

            StatusLabel_Text = "QtyPassed set to: " + dTotalQty.ToString();
            InputTextBox_Text = "";
            return true;
        }


        /*
         * Possible formats:
         *      "USERNAME SPEED-10"
         */
        private bool CheckScanSpeed(string sText)
        {
            // Matches SPEED-N anywhere, ignoring case; for "JSMITH SPEED-10" the index is 7, the
            // value 10 and the user JSMITH. An empty user part keeps the previously scanned user.
            string s = sText;
            s = s.Trim();
            string sLower = s;
            sLower = sLower.ToLower();
            String sStart = "speed-";
            int index = sLower.IndexOf(sStart);
            if (index < 0)
                return false;        // let next rule try to process it

            string sValue = sLower.Substring(index + sStart.Length);
            double dValue = Globals.StringToDouble(sValue);

            //
            // Get username
            //
            string sUser = sText.Substring(0, index);
            sUser = sUser.Trim();
            if (!string.IsNullOrEmpty(sUser))
            {
                sUserName = sUser;
                UserSet setuser = new UserSet(GlobalVars);
                setuser.Fill();
                sUserId = setuser.FindUserGuidByName(sUserName, false);
            }

            if (dValue <= 0 || string.IsNullOrEmpty(sUserId))
            {
                StatusLabel_Text = "Use this format for speed: USERNAME SPEED-N";
                InputTextBox_Text = "";
                return true;        // done
            }

            EmployeeLabel_Text = sUserName;


            //
            // Get running timer
            //
            string sError = "";
            TaskSet set = new TaskSet(GlobalVars);

            bool bTimerRunning = set.QueryTimingTask(sUserId, ref sError);
            if (!bTimerRunning)
            {
                StatusLabel_Text = "Timer must be running before scanning speed";
                StatusLabel_ForeColor = System.Drawing.Color.Red;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                return true;
            }

            double dCurrentQty = Globals.StringToDouble(set.GetValue("Speed"));

            // Speed is always replaced with the scanned value, never added to.
            set.SetValue("Speed", dValue.ToString());
            set.Update();

            StatusLabel_Text = "Speed set to: " + dValue.ToString();
            InputTextBox_Text = "";
            return true;
        }


        /*
         * Possible formats:
         *      "USERNAME CANCELTIMER"
         */
        private bool CheckCancelTimer(string sText)
        {
            //
            // Possible formats:
            //      USERNAME CANCELTIMER
            //
            string s = sText;
            s = s.Trim();
            string sLower = s;
            sLower = sLower.ToLower();
            String sStart = "canceltimer";
            int index = sLower.IndexOf(sStart);
            if (index < 0)
                return false;        // let next rule try to process it

            // sUserName is overwritten even when the part before CANCELTIMER is empty; in that
            // case sUserId keeps its earlier value and that user's timer is the one cancelled.
            sUserName = sText.Substring(0, index);
            sUserName = sUserName.Trim();
            if (!string.IsNullOrEmpty(sUserName))
            {
                UserSet setuser = new UserSet(GlobalVars);
                setuser.Fill();
                sUserId = setuser.FindUserGuidByName(sUserName, false);
            }

            if (string.IsNullOrEmpty(sUserId))
            {
                StatusLabel_Text = "Use this format to cancel a timer: USERNAME CANCELTIMER";
                StatusLabel_ForeColor = System.Drawing.Color.Red;
                InputTextBox_Text = "";
                bScanError = true;
                return true;        // done
            }

            EmployeeLabel_Text = sUserName;

            //
            // Get running timer
            //
            UserSet user = new BaseDataSet(GlobalVars).GetUserSet(sUserId, false);
            string sError = "";
            TaskSet set = new TaskSet(GlobalVars);

            // user was loaded before this check so its name can be shown both in the not-running
            // message and after the cancel, when Clear has reset the scan state.
            bool bTimerRunning = set.QueryTimingTask(sUserId, ref sError);
            if (!bTimerRunning)
            {
                StatusLabel_Text = string.Concat("Timer not running for ", user.GetName());
                StatusLabel_ForeColor = System.Drawing.Color.Red;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                return true;
            }

            // The running timer record loaded by QueryTimingTask is deleted rather than ended, and
            // Clear then resets whatever had been scanned so far.
            set.DeleteRecord();
            Clear();       // clear whatever's been entered so far

            StatusLabel_Text = "Timer canceled for " + user.GetName();
            InputTextBox_Text = "";
            return true;
        }


        private bool CheckScanMultiFields(string sText)
        {
            // While a multi-field scan is being expanded, every nested call returns false at once,
            // so parts fed back through ProcessScanBegin are not split again here.
            if (this.bProcessMultiFieldScan)
                return false;       // don't do it again!

            /*
             * Possible formats:
             * 
             *  "++"                            multiple fields in one line, separated by ++
             */
            string sParse = "++";
            int i = sText.IndexOf(sParse);
            if (i < 0)
                return false;        // not found

            // Split it up
            string[] sParts = sText.Split(new string[] { sParse }, StringSplitOptions.None);

            if (sParts == null || sParts.Length == 0)
                return false;            

            // For "JSMITH++PROJ1++TASK2" the parts are JSMITH, PROJ1 and TASK2, each trimmed and
            // processed in that order as if scanned separately; a leading, trailing or doubled
            // separator yields empty parts that are passed on as empty strings.
            InputTextBox_Text = "";       // fixes redundancy bug!
            bProcessMultiFieldScan = true;

            // Process each part
            for (int j = 0; j < sParts.Length; j++)
            {
                string sText2 = sParts[j];
                sText2 = sText2.Trim();
                ProcessScanBegin(sText2);            // recursion
            
            } // j
             
            // The flag is cleared only after every part has been handled, so later scans can be
            // split again.
            bProcessMultiFieldScan = false;

            return true;
        }


        private bool CheckPreviewAttachments(string sText)
        {
            /*
            * Possible formats:
            *
            *      PREVIEWPROJITEMS
            *      PREVIEWTASKITEMS
            */
            string s = sText;
            // Matches PREVIEWPROJITEMS or PREVIEWTASKITEMS anywhere in the text, ignoring case;
            // when both appear, the project form is used.
            s = s.Trim();
            string sLower = s;
            sLower = sLower.ToLower();
            String sStart1 = "previewprojitems";
            String sStart2 = "previewtaskitems";
            int index1 = sLower.IndexOf(sStart1);
            int index2 = sLower.IndexOf(sStart2);
            if (index1 < 0 && index2 < 0)
                return false;        // let next rule try to process it

            bool bProjItems = index1 >= 0;
            bool bTaskItems = index2 >= 0;

            // Done
            InputTextBox_Text = "";
            StatusLabel_Text = sText.Trim();


            if (bProjItems)
            {
             
                // The project comes from sProjectId set by an earlier scan. Its attachment paths
                // are appended to FilePreviewPaths, which is not cleared here, so the
                // no-attachments error is raised only when the whole list is still empty.
                ProjectSet set = new BaseDataSet(GlobalVars).GetProjectSet(sProjectId, false);
                if (set != null)
                {
                    FilePreviewPaths.AddRange(set.GetAttachmentsAsList());
                    if (FilePreviewPaths.Count == 0)
                        Errors.Add("This project has no attachments.\r\n\r\n" + set.GetName());
                }
                else
                {
                    StatusLabel_Text = "Please scan project name first";
                    return true;
                }
            }
            else if (bTaskItems)
            {
                // Same as the project branch, using the task named by sTaskId.
                ProjectTaskSet set = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId, false);
                if (set != null)
                {
                    FilePreviewPaths.AddRange(set.GetAttachmentsAsList());
                    if (FilePreviewPaths.Count == 0)
                        Errors.Add("This task has no attachments.\r\n\r\n" + set.GetName());
                }
                else
                {
                    StatusLabel_Text = "Please scan task name first";
                    return true;
                }
            }
            return true;
        }


        private bool CheckDisplayAttachments(string sText)
        {
            /*
 * Possible formats:
 *
 *      DISPLAYPROJITEMS
 *      DISPLAYTASKITEMS
 */
            string s = sText;
            // Mirrors CheckPreviewAttachments with DISPLAYPROJITEMS and DISPLAYTASKITEMS but fills
            // ShellExecutePaths; the keyword constants are upper case and are lowered before the
            // search.
            s = s.Trim();
            string sLower = s;
            sLower = sLower.ToLower();
            String sStart1 = "DISPLAYPROJITEMS";
            String sStart2 = "DISPLAYTASKITEMS";
            int index1 = sLower.IndexOf(sStart1.ToLower());
            int index2 = sLower.IndexOf(sStart2.ToLower());
            if (index1 < 0 && index2 < 0)
                return false;        // let next rule try to process it

            bool bProjItems = index1 >= 0;
            bool bTaskItems = index2 >= 0;

            // Done
            InputTextBox_Text = "";
            StatusLabel_Text = sText.Trim();

            if (bProjItems)
            {

                ProjectSet set = new BaseDataSet(GlobalVars).GetProjectSet(sProjectId, false);
                if (set != null)
                {
                    // As in the preview rule, the emptiness test counts the whole
                    // ShellExecutePaths list, including paths added earlier.
                    ShellExecutePaths.AddRange(set.GetAttachmentsAsList());
                    if (ShellExecutePaths.Count == 0)
                        Errors.Add("This project has no attachments.\r\n\r\n" + set.GetName());
                }
                else
                {
                    StatusLabel_Text = "Please scan project name first";
                    return true;
                }
            }
            else if (bTaskItems)
            {
                ProjectTaskSet set = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId, false);
                if (set != null)
                {
                    ShellExecutePaths.AddRange(set.GetAttachmentsAsList());
                    if (ShellExecutePaths.Count == 0)
                        Errors.Add("This task has no attachments.\r\n\r\n" + set.GetName());
                }
                else
                {
                    StatusLabel_Text = "Please scan task name first";
                    return true;
                }
            }
            return true;
        }


        private bool CheckSetAutosplitProject(string sText)
        {
            /*
* Possible formats:
*
*      SPLITTIMER
*      SPLITTIMER-myproject
*      CLEARSPLITTIMER
*/
            string sSplitTimerCommand = "SPLITTIMER";
            string sSplitTimerCommandPrefix = "SPLITTIMER-";
            string sClearSplitTimerCommand = "CLEARSPLITTIMER";

            // Only the prefix and clear commands are lowered for the search on the lowered text;
            // the bare SPLITTIMER command is tested separately against upper-cased text.
            sSplitTimerCommandPrefix = sSplitTimerCommandPrefix.ToLower();
            sClearSplitTimerCommand = sClearSplitTimerCommand.ToLower();

            string sText2 = sText;
            string s = sText.ToLower();
            s = s.Trim();
            sText2 = sText2.Trim();
            bool bSplitTimerCommandPrefix = s.IndexOf(sSplitTimerCommandPrefix) == 0;
            // This compares the untrimmed scan with SPLITTIMER exactly, so surrounding spaces or
            // any suffix fail it, while SPLITTIMER-x and CLEARSPLITTIMER are prefix tests on the
            // trimmed, lowered text. None of the three forms starts with another, so at most one
            // flag is set.
            bool bSplitTimerCommand = sText.ToUpper() == sSplitTimerCommand;
            bool bClearSplitTimer = s.IndexOf(sClearSplitTimerCommand) == 0;
            if (bSplitTimerCommandPrefix || bClearSplitTimer || bSplitTimerCommand)
            {
                // Valid command
                InputTextBox_Text = "";     // fixes redundancy bug!

                if (bSplitTimerCommandPrefix)
                {
                    // The prefix is cut from the trimmed, original-case text, so "SPLITTIMER-1002"
                    // leaves "1002" as the project name or code.
                    sText2 = sText2.Remove(0, sSplitTimerCommandPrefix.Length);
                    sText2 = sText2.Trim();
                }

                // Make sure timer is running
                string sError = "";
                // All three commands need a running timer for sUserId; the input box was already
                // cleared above, so a failed scan is consumed and marked with bScanError.
                bool bRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sError, false);
                if (!bRunning)
                {
                    StatusLabel_Text = "Timer must be running before scanning: " + sText;
                    StatusLabel_ForeColor = System.Drawing.Color.Red;
                    StatusLabel_Visible = true;
                    bScanError = true;
                    return true;
                }

                string s2Timelog = "";
                TaskSet set = new TaskSet(GlobalVars);
                // QueryTimingTask loads the user's running timer into set, which the branches
                // below update.
                set.QueryTimingTask(sUserId, ref s2Timelog);

                if (bClearSplitTimer)
                {
                    set.SetValue("SplitTimelogIDs", "");
                    set.Update();
                    StatusLabel_Text = "All jobs removed from auto-split";
                    return true;
                }
                if (bSplitTimerCommand)
                {
                    Prompt prompt = new Prompt();
                    prompt.sTitle = "Add Project";
                    prompt.sPrompt = "Please scan a project to add to this timer";
                    // The bare command asks for the project through a prompt tagged TAG_SPLITPROJ
                    // instead of reading it from the scan.
                    prompt.UserObject1 = TAG_SPLITPROJ;
                    prompt.sValue = "";
                    prompt.sField = "";
                    prompt.bScanValue = true;
                    this.Prompts.Add(prompt);
                    return true;
                }
                else
                {
                    // Must be a project
                    ProjectSet setproj = new ProjectSet(GlobalVars);
                    setproj.QueryByNameOrCode(sText2);
                    if (!setproj.HasRecord())
                    {
                        StatusLabel_Text = sText2 + " is not a valid project name. Please scan SPLITPROJ-projectname";
                        return true;
                    }
                    // This local sProjectId hides the field of the same name, so the project
                    // scanned for the timer is left unchanged; only the found project's GUID is
                    // appended to the timer's split list through AddSplitTimelogIDs.
                    string sProjectId = setproj.GetGUID();
                    set.AddSplitTimelogIDs(sProjectId);
                    set.Update();

                    StatusLabel_Text = "Job added to auto-split: " + setproj.GetName();
                    return true;
                }
            }

            return false;
        }


        /*
         * ADDTIMERSPLIT
         * - Clears the scanned project, subproject, category and task so the user can scan
         *   additional projects/tasks and record multiple split jobs on the same running timer.
         * - Only allowed while a timer is running for the user.
         */
        private bool CheckAddTimerSplit(string sText)
        {
            string sCommand = "ADDTIMERSPLIT";
            string s = sText.Trim();
            // The whole trimmed scan must equal ADDTIMERSPLIT, ignoring case; any suffix makes it
            // fall through to later rules.
            bool bCommand = string.Compare(s, sCommand, true) == 0;
            if (!bCommand)
                return false;

            InputTextBox_Text = "";

            string sError = "";
            bool bRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sError, false);
            if (!bRunning)
            {
                // The message tells a missing user apart from a user without a running timer;
                // bAddTimerSplitToast is set on this failure path as well.
                StatusLabel_Text = string.IsNullOrEmpty(sUserId) ? "Please scan username first" : "Please start a timer first before scanning: " + sText;
                StatusLabel_ForeColor = System.Drawing.Color.Red;
                StatusLabel_Visible = true;
                bScanError = true;
                bAddTimerSplitToast = true;     // must stay on Scan page - no date prompt
                return true;
            }

            // Split mode stores the user in sAddTimerSplitUserId, which
            // AddCollectedTimerSplitEntry uses to find the timer, and clears every scanned
            // selection so the next project, subproject, category and task scans describe the new
            // split job; add-timer and end-timer modes are switched off.
            bAddTimerSplit = true;
            sAddTimerSplitUserId = sUserId;
            bAddTimer = false;
            bEndTimer = false;
            sTimelogId = "";
            sProjectId = "";
            sSubprojectId = "";
            sTaskId = "";
            sCategoryId = "";
            sProjectName = "";
            sTaskName = "";
            sSubprojectName = "";
            sCategoryName = "";
            sWorkOrderName = "";

            StatusLabel_Text = "Scan another project to add a split job for this timer";
            return true;
        }


        /*
         * Called once a project has been scanned (and, if required, a task scanned) while
         * ADDTIMERSPLIT split mode is active. Adds the scanned combination as a new split
         * entry JSON on the running timer.
         */
        private void AddCollectedTimerSplitEntry()
        {
            string sError = "";
            TaskSet set = new TaskSet(GlobalVars);
            // The timer is looked up for sAddTimerSplitUserId, captured when split mode was
            // entered, not for the current sUserId.
            set.QueryTimingTask(sAddTimerSplitUserId, ref sError);
            // The method goes on only when QueryTimingTask leaves a non-empty string in sError;
            // when it is empty the method returns without adding an entry or changing the status.
            if (string.IsNullOrEmpty(sError))
                return;

            if (string.IsNullOrEmpty(sProjectId))
            {
                StatusLabel_Text = "A project is required to add a split job";
                StatusLabel_ForeColor = System.Drawing.Color.Red;
                bScanError = true;
                bAddTimerSplitToast = true;     // must stay on Scan page
                return;
            }

            // If both a subproject and a task were scanned, make sure the scanned task really
            // belongs to the scanned subproject - otherwise the subproject labels get mixed up.
            if (!string.IsNullOrEmpty(sTaskId) && !string.IsNullOrEmpty(sSubprojectId))
            {
                ProjectTaskSet taskset = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId, false);
                // A task that cannot be loaded or has no subproject passes this check; the id
                // comparison ignores case.
                string sTaskSubprojectId = taskset == null ? "" : taskset.GetSubprojectId();
                if (!string.IsNullOrEmpty(sTaskSubprojectId)
                    && string.Compare(sTaskSubprojectId, sSubprojectId, true) != 0)
                {
                    StatusLabel_Text = "Scanned task does not belong to the scanned subproject for this split job - scan the subproject and task again";
                    StatusLabel_ForeColor = System.Drawing.Color.Red;
                    bScanError = true;
                    bAddTimerSplitToast = true;     // must stay on Scan page
                    return;
                }
            }

            // Derive the category from the scanned task so each split job keeps it too.
            if (string.IsNullOrEmpty(sCategoryId) && !string.IsNullOrEmpty(sTaskId))
            {
                ProjectTaskSet taskset = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId, false);
                if (taskset != null)
                {
                    string sCategoryFromTask = taskset.GetCategoryId();
                    if (!string.IsNullOrEmpty(sCategoryFromTask))
                        sCategoryId = sCategoryFromTask;
                }
            }

            // The entry holds the four ids as scanned or derived, and subproject, category and
            // task may each be empty; Update writes it to the running timer record.
            set.AddTimerSplitEntryJson(sProjectId, sSubprojectId, sCategoryId, sTaskId);
            set.Update();

            // For project P, subproject S and task T the status reads "Job added to split timer: P
            // - S - T"; empty names are left out together with their separators.
            string sDescription = sProjectName;
            if (!string.IsNullOrEmpty(sSubprojectName))
                sDescription += " - " + sSubprojectName;
            if (!string.IsNullOrEmpty(sTaskName))
                sDescription += " - " + sTaskName;

            // This flag is set only after the entry was written; the early returns above leave it
            // unchanged.
            bAddTimerSplitEntryAdded = true;

            StatusLabel_Text = "Job added to split timer: " + sDescription;
        }


        /*
         * VIEWSPLITTIMER
         * - Shows a popup of existing split timer entries for the running timer so the user
         *   can verify what will be committed when the timer is ended.
         * - Only allowed while a timer is running for the user.
         */
        private bool CheckViewSplitTimer(string sText)
        {
            string sCommand = "VIEWSPLITTIMER";
            string s = sText.Trim();
            // Exact, case-insensitive match on the trimmed scan, as for ADDTIMERSPLIT.
            bool bCommand = string.Compare(s, sCommand, true) == 0;
            if (!bCommand)
                return false;

            InputTextBox_Text = "";

            string sError = "";
            bool bRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sError, false);
            if (!bRunning)
            {
                StatusLabel_Text = string.IsNullOrEmpty(sUserId) ? "Please scan username first" : "Please start a timer first before scanning: " + sText;
                StatusLabel_ForeColor = System.Drawing.Color.Red;
                StatusLabel_Visible = true;
                bScanError = true;
                return true;
            }

            string s2Timelog = "";
            TaskSet set = new TaskSet(GlobalVars);
            set.QueryTimingTask(sUserId, ref s2Timelog);

            // The preview is built from the running timer loaded just above and queued as an OK
            // confirmation in MessageBoxAlerts; nothing is written.
            string sPreview = set.BuildAddTimerSplitPreviewText();
            this.MessageBoxAlerts.Add(cysafen.MessageAlert.SimpleOKConfirmation("Split Timer Preview", sPreview));
            return true;
        }

        /*
         * Possible formats:
         * 
         *  "ADDTIMER"                                                  clear values, then scan project
         *  "ATIMER"                                                    clear values, then scan project
         *  "ADD TIMER"                                                 same as ADDTIMER
         *  "ADDTIMER-FIELD-VALUE"                                      adds a timer with FIELD set to VALUE
         */
        private bool CheckAddTimer(string sText)
        {
            // Line breaks are stripped and "ADD TIMER" with a space is rewritten to ADDTIMER,
            // keeping the rest as typed, so "Add Timer-TASK-support" becomes
            // "ADDTIMER-TASK-support". sText itself is replaced, so this form is what is stored
            // and matched later.
            sText = sText.Trim().Replace("\r", "").Replace("\n", "");
            if (sText.ToUpper().StartsWith("ADD TIMER"))
                sText = "ADDTIMER" + sText.Substring("ADD TIMER".Length);
            string s = sText;
            // This local bAddTimer hides the field of the same name, which is why the field is set
            // through this.bAddTimer below. The scan must start with ADDTIMER or ATIMER, in any
            // case.
            bool bAddTimer = s.ToUpper().IndexOf("ADDTIMER") == 0;
            if (!bAddTimer)
                bAddTimer = s.ToUpper().IndexOf("ATIMER") == 0;
            if (bAddTimer)
            {
                //
                // Get username
                //
                UserSet user = new UserSet(GlobalVars).GetUserSet(sUserId, false);
                if (string.IsNullOrEmpty(sUserId) || user == null)
                {
                    StatusLabel_Text = "Please scan username first";
                    InputTextBox_Text = "";
                    return true;
                }

                // Get the task name, if it exists
                int index = s.IndexOf('-');
                // index is -1 when there is no dash and Remove(0, 0) then keeps the whole scan;
                // that value is used only on the dash path. For "ADDTIMER-TASK-support" index is 8
                // and task becomes "TASK-support".
                string task = s.Remove(0, index + 1);         // first field might be field name, second might be value

                string taskName = "";
                if (index < 0)
                {
                    // Start over with a new timer
                 
                    this.bAddTimer = true;
                    // A bare ADDTIMER leaves split mode and clears every scanned selection, so the
                    // following scans pick the project, and possibly a task, for a new timer.
                    bAddTimerSplit = false;
                    sAddTimerSplitUserId = "";
                    bEndTimer = false;
                    sTimelogId = "";
                    sProjectId = "";
                    sSubprojectId = "";
                    sTaskId = "";
                    sCategoryId = "";
                    sProjectName = "";
                    sTaskName = "";
                    sSubprojectName = "";
                    sCategoryName = "";
                    sWorkOrderName = "";      // e.g. 1002

                    // Users holding UR_PT_NONE are told only to scan a project; others are asked
                    // for a project and then a task.
                    bool bShowProjOnly = true;
                    if (user != null)
                        bShowProjOnly = user.HasRight(UserSet.UR_PT_NONE);

                    InputTextBox_Text = "";
                    if (bShowProjOnly)
                        StatusLabel_Text = "Scan another project to add a new timer";
                    else
                        StatusLabel_Text = "Scan another project, then a task to add a new timer";
                    return true;
                }

                if (task.IndexOf('-') == 0)
                    task = task.Substring(1, task.Length - 1);  // get rid of - prefix if there is one
                task = task.Trim();

                // Only the first two dash-separated parts are used: "TASK-support" gives task TASK
                // and taskName support, and any third part is ignored. With a single part, as in
                // "ADDTIMER-1002", task is 1002 and taskName stays empty.
                string[] sParts = task.Split(new char[] { '-' });
                if (sParts != null && sParts.Length >= 2)
                {
                    task = sParts[0];       // e.g. TASK
                    taskName = sParts[1];   // e.g. support
                }

                // FieldNameToDbColumn maps the scanned field name to the Tasks column it fills; an
                // empty task leaves field empty.
                string field = "";
                if (!string.IsNullOrEmpty(task))
                    field = new TaskSet(GlobalVars).FieldNameToDbColumn(task);

                // Without a value the status asks for a work order and false hands the same text
                // on, so a later rule processes it.
                if (string.IsNullOrEmpty(taskName))
                {
                    InputTextBox_Text = "";
                    StatusLabel_Text = "Scan work order now";
                    return false;       // use default implementation
                }

                // Check valid user input
                if (!string.IsNullOrEmpty(sUserId) && !string.IsNullOrEmpty(sProjectId))
                {
                    // A timer with a value needs both a scanned user and a scanned project;
                    // otherwise the scan is consumed with a message.
                    UserSet setuser = new BaseDataSet(GlobalVars).GetUserSet(sUserId, false);

                    // Check for duplicate (already exists) scan
                    TaskSet settasks = new TaskSet(GlobalVars);
                    // The duplicate check counts open timers (EndTime NULL) of this user whose
                    // UserText3 equals the normalized scan, with single quotes doubled inside the
                    // SQL literals; any result means this ADDTIMER scan already has a running
                    // timer.
                    string sQuery = "";
                    sQuery += "EndTime IS NULL";
                    sQuery += " AND ";
                    sQuery += "UserID = '" + sUserId.Replace("'", "''") + "'";
                    sQuery += " AND ";
                    sQuery += "UserText3 = '" + sText.Replace("'", "''") + "'";
                    int result = settasks.QuerySql("SELECT GUID FROM Tasks WHERE " + sQuery);
                    if (result > 0)
                    {
                        InputTextBox_Text = "";
                        StatusLabel_Text = "A timer is already running for: " + task + "-" + taskName;
                        return true;
                    }

                    // The new timer is open (EndTime NULL) and takes its project, subproject,
                    // task, client and category from the current scan state and its organization
                    // from the user's parent.
                    TaskSet set = new TaskSet(GlobalVars);
                    set.CreateRecord();
                    set.SetValue("EndTime", null);
                    set.SetValue("UserID", sUserId);
                    set.SetValue("Username", setuser.GetName());
                    set.SetValue("ProjectID", sProjectId);
                    set.SetValue("SubsystemID", sSubprojectId);
                    set.SetValue("ProjectTaskID", sTaskId);
                    set.SetValue("ClientID", sClientId);
                    set.SetValue("CategoryID", sCategoryId);
                    set.SetValue("OrganizationID", setuser.GetParentId());

                    set.SetValue("UserText1", sDefaultText1);
                    set.SetValue("UserText2", sDefaultText2);

                    // A field mapped to Project, ignoring case, is set by name through
                    // SetProjectByName; any other non-empty column gets taskName directly, and an
                    // empty field writes nothing extra.
                    if (string.Compare(field, "Project", true) == 0)
                        set.SetProjectByName(taskName);
                    else if (!string.IsNullOrEmpty(field))
                        set.SetValue(field, taskName);

                    // Desc and UserText3 both store the normalized scan; UserText3 is what the
                    // duplicate query above matches, so both must keep the same form.
                    set.SetValue("Desc", sText);        // original scan
                    set.SetValue("UserText3", sText);        // used for duplicate user check

                    set.Update();

                    InputTextBox_Text = "";
                    StatusLabel_Text = "Timer added " + task + "-" + taskName;

                    return true;		// done			
                }
                else
                {
                    InputTextBox_Text = "";
                    StatusLabel_Text = "Please scan username and project first";
                    return true;
                }
            }

            return false;
        }

        /*
         * Possible formats:
         * 
         *  "ENDTIMERPROMPT"                               
         */
        private bool CheckEndTimerPrompt(string sText)
        {
            // Prefix match, so text after ENDTIMERPROMPT is accepted and ignored.
            string s = sText.Trim().Replace("\r", "").Replace("\n", "");
            bool bEnd = s.ToUpper().IndexOf("ENDTIMERPROMPT") == 0;
            if (!bEnd)
                return false;

            //
            // Get username
            //
            UserSet user = new UserSet(GlobalVars).GetUserSet(sUserId, false);
            if (string.IsNullOrEmpty(sUserId) || user == null)
            {
                StatusLabel_Text = "Please scan username first";
                InputTextBox_Text = "";
                return true;
            }

            // Get list of all running timers
            TaskSet set = new TaskSet(GlobalVars);
            // QueryRunningTimersByValues loads this user's running timers into the set's table,
            // which is read below; the other two arguments are left empty.
            int iCount = set.QueryRunningTimersByValues(sUserId, "", "");
            if (iCount == 0)
            {
                StatusLabel_Text = "There are no running timers to stop";
                InputTextBox_Text = "";
                return true;			// done
            }

            // Build prompt list
            EndTimerPromptTimelogIds = new List<string>();
            // EndTimerPromptTimelogIds is replaced with a new list on each run, and the prompt
            // numbers are 1-based positions in it, so answer n refers to element n-1.
            string s2 = "";
            DataTable table = set.Tables[set.sDbTable];
            foreach (DataRow row in table.Rows)
            {
                string sGuid = row["GUID"] as string;
                if (string.IsNullOrEmpty(sGuid))
                    continue;

                // Rows without a GUID, or whose timelog cannot be loaded, are skipped without
                // taking a number, which is why the list can still be empty below.
                TaskSet set2 = new BaseDataSet(GlobalVars).GetTimelogSet(sGuid, false);
                if (set2 == null)
                    continue;

                EndTimerPromptTimelogIds.Add(sGuid);

                // Build prompt text
                string s3 = set2.GetProjectName();
                if (!string.IsNullOrEmpty(set2.GetSubprojectId()))
                    s3 += " - " + set2.GetSubprojectName();
                if (!string.IsNullOrEmpty(set2.GetProjectTaskId()))
                    s3 += " - " + set2.GetProjectTaskName();
                s3 += " (started " + set2.GetStartTimeAsString() + ")";

                // Each entry reads like "2. Project - Subproject - Task (started ...)", one per
                // line, with subproject and task left out when the timer has none.
                if (!string.IsNullOrEmpty(s2))
                    s2 += "\r\n";
                s2 += EndTimerPromptTimelogIds.Count.ToString() + ". " + s3;
            }

            if (EndTimerPromptTimelogIds.Count == 0)
            {
                StatusLabel_Text = "There are no running timers to stop";
                InputTextBox_Text = "";
                return true;			// done
            }

            // Prompt for which one to stop
            InputTextBox_Text = "";       // fixes redundancy bug!
            Prompt prompt = new Prompt();
            prompt.sTitle = "End Timer";
            prompt.sPrompt = "Enter the number of the timer to stop:\r\n" + s2;
            prompt.UserObject1 = TAG_ENDTIMERPROMPT;
            prompt.sValue = "";
            prompt.sField = "";
            prompt.bScanValue = true;
            // Inserted at the front of Prompts so this question is asked before any prompts
            // already queued.
            this.Prompts.Insert(0, prompt);			// do this one first

            return true;
        }
    }
}
