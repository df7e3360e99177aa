/*
 * Interprets one scanned or typed text at a time through a set of checkers, each of which returns
 * true when it has consumed the scan. The composite, running-task, expense-template, inventory and
 * script checkers act at once, while the macro checkers queue Prompt objects, tagged with TAG_
 * constants, for a later prompt handler to finish. All of them report through shared fields:
 * InputTextBox_Text, the StatusLabel_* values, bScanError, the Prompts list and ids such as
 * sToolControlId. A BOM session runs in three steps: a start macro queues a prompt,
 * CheckIsBuildingInventoryBom takes every later scan while bConstructInventoryBom or
 * bCheckInventoryBom is set, and a stop macro runs CheckVerifyInventoryBomScans before clearing
 * the mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using cysafen;

namespace bcdata
{
    // The currently active client/project/category/user/task form data
    public partial class BcData
    {
        ////////////////////
        // Scan checkers: Each returns true if scan is found and handled, false if not
        ////////////////////
        // Return true if this was a composite scan
        bool CheckParseComposite(string sText, bool bCheckStartTimer)
        {
            // Check for composite scans
            string sUsername = "USERNAME";
            string sTask = "TASK";
            string sProject = "PROJECT";
            string sCategory = "CATEGORY";
            // Each tag is found by a case-sensitive IndexOf, so only its first occurrence counts,
            // lowercase tags are not recognised, and the four tags may appear in any order; a
            // missing tag gives -1.
            int iUsernameIndex = sText.IndexOf(sUsername);
            int iUsernameEnd = sText.Length;
            int iTaskIndex = sText.IndexOf(sTask);
            int iTaskEnd = sText.Length;
            int iProjectIndex = sText.IndexOf(sProject);
            int iProjectEnd = sText.Length;
            int iCategoryIndex = sText.IndexOf(sCategory);
            int iCategoryEnd = sText.Length;
            // Adjust ends based on other indexes as the next tags found
            if (iUsernameIndex >= 0 && iProjectIndex > iUsernameIndex)
                iUsernameEnd = Math.Min(iUsernameEnd, iProjectIndex);
            // A tag's value runs up to the nearest tag that starts after it, or to the end of the
            // text when none does; Math.Min picks the closest of the later tags, and tags that
            // come earlier are ignored.
            if (iUsernameIndex >= 0 && iTaskIndex > iUsernameIndex)
                iUsernameEnd = Math.Min(iUsernameEnd, iTaskIndex);
            if (iUsernameIndex >= 0 && iCategoryIndex > iUsernameIndex)
                iUsernameEnd = Math.Min(iUsernameEnd, iCategoryIndex);
            if (iTaskIndex >= 0 && iProjectIndex > iTaskIndex)
                iTaskEnd = Math.Min(iTaskEnd, iProjectIndex);
            if (iTaskIndex >= 0 && iUsernameIndex > iTaskIndex)
                iTaskEnd = Math.Min(iTaskEnd, iUsernameIndex);
            if (iTaskIndex >= 0 && iCategoryIndex > iTaskIndex)
                iTaskEnd = Math.Min(iTaskEnd, iCategoryIndex);
            if (iProjectIndex >= 0 && iTaskIndex > iProjectIndex)
                iProjectEnd = Math.Min(iProjectEnd, iTaskIndex);
            if (iProjectIndex >= 0 && iUsernameIndex > iProjectIndex)
                iProjectEnd = Math.Min(iProjectEnd, iUsernameIndex);
            if (iProjectIndex >= 0 && iCategoryIndex > iProjectIndex)
                iProjectEnd = Math.Min(iProjectEnd, iCategoryIndex);
            if (iCategoryIndex >= 0 && iTaskIndex > iCategoryIndex)
                iCategoryEnd = Math.Min(iCategoryEnd, iTaskIndex);
            if (iCategoryIndex >= 0 && iUsernameIndex > iCategoryIndex)
                iCategoryEnd = Math.Min(iCategoryEnd, iUsernameIndex);
            if (iCategoryIndex >= 0 && iProjectIndex > iCategoryIndex)
                iCategoryEnd = Math.Min(iCategoryEnd, iProjectIndex);
            // Set starts after tag name for each found index
            if (iUsernameIndex >= 0)
                iUsernameIndex += sUsername.Length;
            // After this step each index points just past the tag name; the substrings below also
            // skip one more character there, the separator between tag and value, such as a colon
            // or a space.
            if (iTaskIndex >= 0)
                iTaskIndex += sTask.Length;
            if (iProjectIndex >= 0)
                iProjectIndex += sProject.Length;
            if (iCategoryIndex >= 0)
                iCategoryIndex += sCategory.Length;
            // Get names within tag indexes
            string sUsernameText = "";
            string sTaskText = "";
            string sProjectText = "";
            string sCategoryText = "";
            // Worked example: "USERNAME:bob TASK:fix" has USERNAME at 0 and TASK at 13, so the
            // username ends at 13, its start becomes 8, and Substring(9, 4) gives "bob ", trimmed
            // to "bob"; TASK starts at 17 and Substring(18, 3) gives "fix". The "+ 1 < Length"
            // guard skips a tag that ends the text.
            if (iUsernameIndex >= 0 && iUsernameIndex + 1 < sText.Length)
                sUsernameText = sText.Substring(iUsernameIndex + 1, iUsernameEnd - iUsernameIndex - 1);
            if (iTaskIndex >= 0 && iTaskIndex + 1 < sText.Length)
                sTaskText = sText.Substring(iTaskIndex + 1, iTaskEnd - iTaskIndex - 1);
            if (iProjectIndex >= 0 && iProjectIndex + 1 < sText.Length)
                sProjectText = sText.Substring(iProjectIndex + 1, iProjectEnd - iProjectIndex - 1);
            if (iCategoryIndex >= 0 && iCategoryIndex + 1 < sText.Length)
                sCategoryText = sText.Substring(iCategoryIndex + 1, iCategoryEnd - iCategoryIndex - 1);
            // Trim
            sUsernameText = sUsernameText.Trim();
            sTaskText = sTaskText.Trim();
            sProjectText = sProjectText.Trim();
            sCategoryText = sCategoryText.Trim();

            // Test and do set, return true if anything was set
            bool bResult = (sUsernameText.Length > 0 || sTaskText.Length > 0 ||
                sProjectText.Length > 0 || sCategoryText.Length > 0);
            // The scan counts as composite when any one of the four values is non-empty; then all
            // four setters are called, including those whose value is empty.
            if (bResult)
            {
                // Employee is set first and the project before task and category, since setting
                // the project clears them; the timer check runs only after all four.
                CheckSetEmployee(sUsernameText, false);
                CheckSetProject(sProjectText, false);
                CheckSetTask(sTaskText, false);
                CheckSetCategory(sCategoryText, false);
                if (bCheckStartTimer)
                    CheckCanStartTimer();
            }

            return bResult;
        }

        // Check to set text while running
        // -- Return true if text was set to the running task
        bool CheckSetTextWhileRunning(string sText)
        {
            // We need text
            if (sText.Length == 0)
                return false;
            // We need user
            if (sUserId.Length == 0)
                return false;
            // Return false if we have no task name
            sText = sText.Trim();
            // The first length check runs before trimming, so text of only spaces gets past it and
            // is rejected here instead.
            if (sText.Length == 0)
                return false;
            // Look for active task for active user
            string sTimingTaskId = "";
            // The same taskSet that answers the timing-task query is then written to, so the text
            // lands on the running task's record for this user.
            TaskSet taskSet = new TaskSet(GlobalVars);
            bool bIsRunning = taskSet.QueryTimingTask(sUserId, ref sTimingTaskId);
            // Find a task
            if (bIsRunning)
            {
                // Set task id text
                taskSet.SetValue("UserText1", sText);
                // After saving, the input is cleared, the current selections are reset through
                // Clear(), and the UI is refreshed, in that order.
                taskSet.Update();
                // Clear
                InputTextBox_Text = "";
                Clear();
                UpdateUIScanValues();
                return true;
            }

            // With no running task the text is left untouched and false lets other checkers try
            // it.
            return false;
        }

        // Check if scan is an expense template
        bool CheckScanExpenseTemplate(string sText)
        {
            ExpenseTemplateSet expenseTemplateSet = new ExpenseTemplateSet(GlobalVars);
            UserSet userSet = new UserSet(GlobalVars);
            // The user has to exist for an expense to be recorded; the lookup is done first
            // because it also gates reading the running task below.
            bool bHasAnyUser = userSet.QueryById(sUserId) > 0;

            // Use username to find time task, (for project id), in case this scan is a shared template
            if (bHasAnyUser)
            {
                string sTimingTaskId = "";
                TaskSet taskSet = new TaskSet(GlobalVars);
                // When the user has a running task and no timer split is pending, that task's
                // project, subproject, client, category and work order replace the current ids, so
                // both the template lookup and the new expense use the running task's project.
                if (taskSet.QueryTimingTask(sUserId, ref sTimingTaskId))
                {
                    if (!bAddTimerSplit)
                    {
                        sProjectId = taskSet.GetValue("ProjectID");
                        sSubprojectId = taskSet.GetValue("SubsystemID");
                        sClientId = taskSet.GetValue("ClientID");
                        sCategoryId = taskSet.GetValue("CategoryID");
                        sWorkOrderId = taskSet.GetValue("WorkOrderID");
                    }
                }
            }

            // Query project's templates, then shared templates
            string sName = sText;
            // A template tied to the current project takes precedence; when none is found, a
            // shared template is searched for by passing an empty project id.
            string sTemplateId = expenseTemplateSet.QueryByName(sName, sProjectId);
            if (sTemplateId == null || sTemplateId.Length == 0)
                sTemplateId = expenseTemplateSet.QueryByName(sName, "");
            // Is a template
            if (sTemplateId != null && sTemplateId.Length > 0)
            {
                // Require user
                if (!bHasAnyUser)
                {
                    // A template was recognised, but without a user nothing is recorded; the
                    // method returns false, so the scan counts as not handled, while the status
                    // message asks for a username.
                    StatusLabel_Text = "Please scan username first";
                    InputTextBox_Text = "";
                    return false;
                }

                // Record expense
                ExpenseSet expenseSet = new ExpenseSet(GlobalVars);
                string sExpenseId = expenseSet.CreateRecord();
                if (sExpenseId != null && sExpenseId.Length > 0)
                {
                    InputTextBox_Text = "";
                    // The record is filled from the template for the current project and user,
                    // dated now, with 0.0 as the last argument, and the client id is stored on it
                    // before the single Update.
                    expenseSet.TemplateToRecord(expenseTemplateSet, sProjectId, sUserId, DateTime.Now, 0.0);
                    expenseSet.SetValue("ClientUID", sClientId);
                    expenseSet.Update();
                    StatusLabel_Text = "New expense from template: " + expenseSet.GetValue("Description");
                    // A shared template recorded with no project also empties the project label.
                    if (sProjectId.Length == 0)
                        ProjectLabel_Text = "";
                    // Handle inventory
                    string sTemplateInventoryId = expenseTemplateSet.GetValue("InventoryID");
                    string sTemplateBomId = expenseTemplateSet.GetValue("BomID");
                    // A template linked to an inventory item takes one unit out of stock for every
                    // expense created from it.
                    if (sTemplateInventoryId != null && sTemplateInventoryId.Length > 0)
                    {
                        InventorySet inventorySet = new InventorySet(GlobalVars);
                        inventorySet.AdjustQtyInStock(sTemplateInventoryId, -1.0, 2);      // 2 = Job (the action, as in 001's copy)
                    }
                    return true;
                }
            }

            // Reached when the text is not a template name or when CreateRecord returned no id.
            return false;
        }

        // Check for ADD-${dAdd} or SUB-${dAdd} and get the dAdd, (and modify the text!)
        // -- Return true if found
        bool FindAddSubQty(ref string sText, ref double dAdd)
        {
            // ADD-1-
            if (sText.IndexOf("ADD-") == 0)
            {
                // Worked example: "ADD-3-WIDGET" loses "ADD-" to become "3-WIDGET"; the dash at 1
                // marks the end of "3", so dAdd becomes 3 and sText becomes "WIDGET". The prefix
                // match is case-sensitive and must be at position 0.
                dAdd = 1.0;
                sText = sText.Remove(0, 4);
                int iNextDash = sText.IndexOf("-");
                // The number needs at least one character before the next dash. Without it, as in
                // "ADD-WIDGET", the prefix has already been removed and dAdd set to 1.0 when the
                // method returns false, so the caller sees the changed text.
                if (iNextDash > 0)
                {
                    string sNum = sText;
                    sNum = sNum.Remove(iNextDash, sNum.Length - iNextDash);
                    dAdd = Globals.StringToDouble(sNum);
                    sText = sText.Remove(0, iNextDash + 1);
                    return true;
                }
            }
            // SUB-1-
            if (sText.IndexOf("SUB-") == 0)
            {
                dAdd = 1.0;
                sText = sText.Remove(0, 4);
                int iNextDash = sText.IndexOf("-");
                if (iNextDash > 0)
                {
                    string sNum = sText;
                    sNum = sNum.Remove(iNextDash, sNum.Length - iNextDash);
                    // SUB gives the same amount negated, so "SUB-2-BOLT" yields dAdd -2 and sText
                    // "BOLT".
                    dAdd = 0.0 - Globals.StringToDouble(sNum);
                    sText = sText.Remove(0, iNextDash + 1);
                    return true;
                }
            }

            return false;
        }

        // Check for PROMPT-Inventory-xx or PROMPT-Inventory_xx and prepare a Prompt that returns numbers to add to stock
        // -- Return true if found
        bool FindPromptAddSubQty(ref string sText, out double dAdd, out bool bPromptError)
        {
            // dAdd stays -1 and sText is left as it was whenever no PROMPT prefix is found.
            dAdd = -1.0;
            bPromptError = false;
            string sConverted = sText;
            // Matching works on an uppercase copy, so the prefix is case-insensitive; the seven
            // characters removed cover either "PROMPT-" or "PROMPT_".
            sConverted = sConverted.ToUpper();
            if (sConverted.IndexOf("PROMPT-") == 0 || sConverted.IndexOf("PROMPT_") == 0)
            {
                // Convert the name given
                sConverted = sConverted.Remove(0, 7);
                InventorySet inventoryHoldSet = new InventorySet(GlobalVars);
                // The inventory lookup uses the uppercased name, and on success sText is replaced
                // with that uppercased name as well.
                int n = inventoryHoldSet.QueryByNameOrCode(sConverted);
                if (n == 1)
                {
                    // Set id and name text
                    sToolControlId = inventoryHoldSet.GetGUID();
                    sText = sConverted;
                    dAdd = 0.0;
                    InputTextBox_Text = "";
                    UpdateUIScanValues();
                    // Prompt for quantity
                    Prompt prompt = new Prompt();
                    prompt.sTitle = "Deduct from Stock";
                    prompt.sPrompt = "Please enter or scan a quantity";
                    prompt.UserObject1 = inventoryHoldSet;
                    prompt.sValue = "1";
                    prompt.sField = "";
                    prompt.bScanValue = false;
                    Prompts.Add(prompt);
                    return true;
                }
                else if (n == 0)
                {
                    // Both the not-found and the ambiguous cases return true with bPromptError
                    // set, so the caller stops treating the text as an item scan.
                    StatusLabel_Text = "No inventory item with this name or SKU: " + sConverted;
                    StatusLabel_ForeColor = Color.Red;
                    StatusLabel_Visible = true;
                    InputTextBox_Text = "";
                    bPromptError = true;
                    bScanError = true;
                    return true;
                }
                else if (n > 1)
                {
                    StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sConverted;
                    StatusLabel_ForeColor = Color.Red;
                    StatusLabel_Visible = true;
                    InputTextBox_Text = "";
                    bPromptError = true;
                    bScanError = true;
                    return true;
                }
            }

            return false;
        }

        // Check if scan is an inventory item, and usage quantity is part of the scan
        bool CheckScanInventoryItem(string sText)
        {
            // dPromptQty ends up -1 when the scan has no prefix, 0 when a quantity prompt was
            // queued, or the signed amount from an ADD-/SUB- prefix.
            double dAdd = -1.0;
            string sItemName = sText;

            // If dealing with Bom item scans, just return false
            if (bConstructInventoryBom || bCheckInventoryBom)
                return false;

            // Used "ADD-1-" ${item_name} to modify stock
            FindAddSubQty(ref sItemName, ref dAdd);

            // Used "PROMPT-" ${item_name} to modify stock
            bool bPromptError = false;
            // This call replaces the dAdd set by FindAddSubQty only when the PROMPT prefix is
            // found. With an ADD-/SUB- prefix and no PROMPT prefix, dAdd keeps the scanned amount.
            double dPromptAdd;
            if (FindPromptAddSubQty(ref sItemName, out dPromptAdd, out bPromptError))
                dAdd = dPromptAdd;
            // An ambiguous or unknown PROMPT item has already been reported, so the scan is
            // treated as handled.
            if (bPromptError)
                return true;

            // Find inventory item by name or SKU
            InventorySet inventorySet = new InventorySet(GlobalVars);
            // When no item matches, n is 0 and the method returns false below, so later checkers
            // can still try the text.
            int n = inventorySet.QueryByNameOrCode(sItemName);
            string sId = inventorySet.GetGUID();
            if (n == 1)
            {
                // Set up to scan inventory item
                ScanInventorySet = inventorySet;
                // The matched set and the quantity are stored for later use rather than applied
                // here, and the input is cleared.
                dPromptQty = dAdd;
                InputTextBox_Text = "";
                return true;
            }
            else if (n > 1)
            {
                StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sItemName;
                StatusLabel_ForeColor = Color.Red;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                return true;
            }

            return false;
        }

        // Check if we should scan for an inventory quantity
        bool CheckScanInventoryQty(string sText)
        {
            // Require text
            if (String.IsNullOrEmpty(sText))
                return false;
            // Check for macro
            string sMacro = "INV-QTY";
            // The macro matches only the exact text INV-QTY, ignoring case and surrounding spaces.
            string sCheck = sText.Trim().ToUpper();
            if (sCheck != sMacro)
                return false;
            // Clear text
            InputTextBox_Text = "";
            UpdateUIScanValues();
            // Prompt to scan inventory by name
            Prompt prompt1 = new Prompt();
            prompt1.sTitle = "Inventory Quantity";
            prompt1.sPrompt = "Please scan inventory name or SKU";
            // The TAG_INV_QTY tag lets the prompt handler tell this prompt apart from the other
            // queued inventory prompts.
            prompt1.UserObject1 = TAG_INV_QTY;
            prompt1.UserObject2 = null;
            prompt1.sValue = "";
            prompt1.sField = "";
            prompt1.bScanValue = true;
            Prompts.Add(prompt1);
            return true;
        }

        // Check if we should scan for adding, subtracting, building or scrapping inventory
        bool CheckScanPromptInventory(string sText)
        {
            string sMacro = sText;
            sMacro = sMacro.ToUpper();
            string sAdd = "INV-ADD";
            string sSub = "INV-SUB";
            string sBld = "INV-BUILD";
            string sScrap = "INV-SCRAP";
            // Matching needs the whole text and is not trimmed. INV-BUILD is also matched by
            // CheckScanBuildInventoryBom, so which of the two handles it depends on the order the
            // caller runs the checkers.
            bool bIsAdd = sMacro.ToUpper() == sAdd;
            bool bIsSub = sMacro.ToUpper() == sSub;
            bool bIsBld = sMacro.ToUpper() == sBld;
            bool bIsScrap = sMacro.ToUpper() == sScrap;
            if (bIsAdd || bIsSub || bIsBld || bIsScrap)
            {
                InputTextBox_Text = "";
                UpdateUIScanValues();
                // Quantity kind for data use
                int iQtyKind = 0;
                if (bIsAdd)
                    iQtyKind = 1;
                else if (bIsSub)
                    iQtyKind = 2;
                else if (bIsBld)
                    iQtyKind = 3;
                else if (bIsScrap)
                    iQtyKind = 4;

                // Prompt to scan inventory by name
                Prompt prompt1 = new Prompt();
                // Prompts are queued in order: first a scanned item name or SKU, then a quantity
                // that may be scanned or typed.
                prompt1.sTitle = bIsScrap ? "Scrap Inventory" : "Inventory";
                prompt1.sPrompt = "Please scan inventory name or SKU";
                prompt1.UserObject1 = TAG_INV_ADD_SUB_BUILD;
                prompt1.UserObject2 = iQtyKind;
                prompt1.sValue = "";
                prompt1.sField = "";
                prompt1.bScanValue = true;
                Prompts.Add(prompt1);
                // Prompt to scan quantity
                prompt1 = new Prompt();
                prompt1.sTitle = "Quantity";
                prompt1.sPrompt = "Please scan or enter quantity";
                prompt1.UserObject1 = TAG_INV_ADD_SUB_BUILD;
                prompt1.UserObject2 = iQtyKind;
                prompt1.sValue = "";
                prompt1.sField = "";
                prompt1.bScanValue = false;
                Prompts.Add(prompt1);
                return true;
            }

            return false;
        }

        // Check if we should scan for adding, subtracting, setting, moving or deleting inventory locations
        bool CheckScanPromptInventoryLocation(string sText)
        {
            string sMacro = sText;
            sMacro = sMacro.ToUpper();
            string sAdd = "INV-ADD-LOC";
            string sSub = "INV-SUB-LOC";
            string sSet = "INV-SET-LOC";
            string sMov = "INV-MOV-LOC";
            string sDel = "INV-DEL-LOC";
            // Whole-text equality keeps these from clashing with INV-ADD and INV-SUB in
            // CheckScanPromptInventory.
            bool bIsAdd = sMacro.ToUpper() == sAdd;
            bool bIsSub = sMacro.ToUpper() == sSub;
            bool bIsSet = sMacro.ToUpper() == sSet;
            bool bIsMov = sMacro.ToUpper() == sMov;
            bool bIsDel = sMacro.ToUpper() == sDel;
            if (bIsAdd || bIsSub || bIsSet || bIsMov ||bIsDel)
            {
                // ADD, SUB and SET queue item, location and quantity prompts; MOV queues item,
                // source, destination and quantity; DEL queues only item and location.
                InputTextBox_Text = "";
                UpdateUIScanValues();
                // Prompt to scan inventory by name
                Prompt prompt1 = new Prompt();
                prompt1.sTitle = "Inventory";
                prompt1.sPrompt = "Please scan inventory name or SKU";
                prompt1.UserObject1 = TAG_INV_LOC;
                // Every prompt of the sequence carries the uppercased macro in UserObject2, so the
                // handler can tell which location action it belongs to.
                prompt1.UserObject2 = sMacro;
                prompt1.sValue = "";
                prompt1.sField = "";
                prompt1.bScanValue = true;
                Prompts.Add(prompt1);
                // Add or subtract need the location name first
                if (bIsAdd || bIsSub || bIsSet)
                {
                    // Prompt to scan existing location
                    prompt1 = new Prompt();
                    // The title of the single location prompt follows the action: add by default,
                    // deduct for SUB and choose for SET.
                    prompt1.sTitle = "Add To Location";
                    if (bIsSub)
                        prompt1.sTitle = "Deduct From Location";
                    else if (bIsSet)
                        prompt1.sTitle = "Choose Location";
                    prompt1.sPrompt = "Please scan inventory location";
                    prompt1.UserObject1 = TAG_INV_LOC;
                    prompt1.UserObject2 = sMacro;
                    prompt1.sValue = "";
                    prompt1.sField = "";
                    prompt1.bScanValue = false;
                    Prompts.Add(prompt1);
                }
                // Move needs two locations
                else if (bIsMov)
                {
                    // Prompt to scan existing source location
                    prompt1 = new Prompt();
                    prompt1.sTitle = "Move From Location";
                    prompt1.sPrompt = "Please scan inventory location";
                    prompt1.UserObject1 = TAG_INV_LOC;
                    prompt1.UserObject2 = sMacro;
                    prompt1.sValue = "";
                    prompt1.sField = "";
                    prompt1.bScanValue = false;
                    Prompts.Add(prompt1);
                    // Prompt to scan existing destination location
                    prompt1 = new Prompt();
                    prompt1.sTitle = "Move To Location";
                    prompt1.sPrompt = "Please scan inventory location";
                    prompt1.UserObject1 = TAG_INV_LOC;
                    prompt1.UserObject2 = sMacro;
                    prompt1.sValue = "";
                    prompt1.sField = "";
                    prompt1.bScanValue = false;
                    Prompts.Add(prompt1);
                }
                // Deleting scans another location select
                else if (bIsDel)
                { 
                    // Prompt to scan which location to delete
                    prompt1 = new Prompt();
                    prompt1.sTitle = "Delete Inventory Location";
                    prompt1.sPrompt = "Please scan location to delete";
                    prompt1.UserObject1 = TAG_INV_LOC;
                    prompt1.UserObject2 = sMacro;
                    prompt1.sValue = "";
                    prompt1.sField = "";
                    prompt1.bScanValue = false;
                    Prompts.Add(prompt1);
                    // Deleting a location needs no quantity, so the method returns before the
                    // final prompt is queued.
                    return true;
                }
  
                // Prompt to scan quantity
                prompt1 = new Prompt();
                // The quantity prompt always comes last for the add, subtract, set and move
                // actions.
                prompt1.sTitle = "Quantity";
                prompt1.sPrompt = "Please scan or enter quantity";
                prompt1.UserObject1 = TAG_INV_LOC;
                prompt1.UserObject2 = sMacro;
                prompt1.sValue = "";
                prompt1.sField = "";
                prompt1.bScanValue = false;
                Prompts.Add(prompt1);
                return true;
            }

            return false;
        }

        // Check if scan starts or stops building or checking an inventory BOM
        bool CheckScanBuildInventoryBom(string sText)
        {
            // Only case is ignored; the text is not trimmed before it is compared.
            string sMacro = sText.ToUpper();

            // Start construction
            if (sMacro == "INV-BUILD" || sMacro == "INV-BUILD-START")
            {
                InputTextBox_Text = "";
                UpdateUIScanValues();
                // A start macro during an active session only clears the input; this method never
                // sets the mode flags itself, it just queues a tagged prompt for the handler.
                if (bConstructInventoryBom)
                    return true;
                Prompt prompt1 = new Prompt();
                prompt1.sTitle = "Construct Inventory BOM";
                prompt1.sPrompt = "Please scan inventory name or SKU";
                // TAG_INV_CONSTRUCT tells the prompt handler that the scanned item is the BOM to
                // build.
                prompt1.UserObject1 = TAG_INV_CONSTRUCT;
                prompt1.UserObject2 = null;
                prompt1.sValue = "";
                prompt1.sField = "";
                prompt1.bScanValue = true;
                Prompts.Add(prompt1);
                return true;
            }
            // Start check
            else if (sMacro == "INV-CHECK" || sMacro == "INV-CHECK-START")
            {
                InputTextBox_Text = "";
                UpdateUIScanValues();
                if (bCheckInventoryBom)
                    return true;
                Prompt prompt1 = new Prompt();
                prompt1.sTitle = "Check Inventory BOM";
                prompt1.sPrompt = "Please scan inventory name or SKU";
                prompt1.UserObject1 = TAG_INV_CHECK;
                prompt1.UserObject2 = null;
                prompt1.sValue = "";
                prompt1.sField = "";
                prompt1.bScanValue = true;
                Prompts.Add(prompt1);
                return true;
            }
            // Stop construction
            else if (sMacro == "INV-BUILD-STOP")
            {
                InputTextBox_Text = "";
                UpdateUIScanValues();
                // A stop with no build running only reports it and still counts as handled.
                if (!bConstructInventoryBom)
                {
                    StatusLabel_Text = "Not building a BOM";
                    return true;
                }
                StatusLabel_Text = "Building BOM ended";
                // Ending a build clears both the mode flag and the BOM id.
                bConstructInventoryBom = false;
                sConstructInventoryBomId = "";
                return true;
            }
            // Stop check
            else if (sMacro == "INV-CHECK-STOP")
            {
                InputTextBox_Text = "";
                UpdateUIScanValues();
                if (!bCheckInventoryBom)
                {
                    StatusLabel_Text = "Not checking a BOM";
                    return true;
                }
                // Verification runs before the flag is cleared, because
                // CheckVerifyInventoryBomScans does nothing unless bCheckInventoryBom is set.
                CheckVerifyInventoryBomScans();
                // Verification clears the flag itself when the BOM record cannot be loaded, so the
                // "ended" text is skipped and its error message stays shown.
                if (bCheckInventoryBom)
                    StatusLabel_Text = "Checking BOM ended";
                bCheckInventoryBom = false;
                sConstructInventoryBomId = "";
                return true;
            }
            // Stop construction or check
            else if (sMacro == "INV-STOP")
            {
                InputTextBox_Text = "";
                UpdateUIScanValues();
                // INV-STOP ends whichever mode is active, verifying first when checking.
                if (bCheckInventoryBom)
                    CheckVerifyInventoryBomScans();
                if (bConstructInventoryBom)
                    StatusLabel_Text = "Building BOM ended";
                if (bCheckInventoryBom)
                    StatusLabel_Text = "Checking BOM ended";
                // Both flags and the BOM id are reset, whichever mode was active.
                bConstructInventoryBom = false;
                bCheckInventoryBom = false;
                sConstructInventoryBomId = "";
                return true;
            }

            return false;
        }

        // Check if we are building or checking a BOM
        bool CheckIsBuildingInventoryBom(string sText)
        {
            // Require building or checking
            if (!bConstructInventoryBom && !bCheckInventoryBom)
                return false;
            // Require text
            if (String.IsNullOrEmpty(sText))
                return false;
            // Once a BOM mode is on, every non-blank scan is consumed here, and the method returns
            // true from every later path.
            if (String.IsNullOrEmpty(sText.Trim()))
                return false;
            // Clear text
            InputTextBox_Text = "";
            UpdateUIScanValues();
            
            // Get inventory set
            BaseDataSet baseDataSet = new BaseDataSet(GlobalVars);
            // The BOM header item is loaded from sConstructInventoryBomId; its name is used in
            // every status message below.
            InventorySet inventoryBomSet = baseDataSet.GetInventorySet(sConstructInventoryBomId, false);

            // Require bom id to exist
            if (String.IsNullOrEmpty(sConstructInventoryBomId) || inventoryBomSet == null)
            {
                // Without a BOM record both modes are turned off, so the user has to start a build
                // or check again.
                StatusLabel_Text = "Hmm, there is no inventory BOM record to work with. Let's start over!";
                StatusLabel_ForeColor = Color.Red;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                bConstructInventoryBom = false;
                bCheckInventoryBom = false;
                return true;
            }

            // Common values
            string sBomName = inventoryBomSet.GetName();
            string sInvName = sText.Trim();
            InventorySet inventorySet = new InventorySet(GlobalVars);
            // Scanned text is trimmed and matched against inventory names and SKUs; the count
            // selects the branch below.
            int n = inventorySet.QueryByNameOrCode(sInvName);

            // Create inventory item if it doesn't already exist
            if (n == 0 && bConstructInventoryBom)
            {
                // While building, an unknown name creates a new inventory item whose name and SKU
                // are both the scanned text, filed under "Bom Items".
                string sItemId = inventorySet.CreateRecord();
                // If creation returns no id the scan is consumed without any status message.
                if (String.IsNullOrEmpty(sItemId))
                    return true;
                inventorySet.SetName(sInvName);
                inventorySet.SetValue("SKU", sInvName);
                inventorySet.SetValue("Folder", "Bom Items");
                inventorySet.Update();
            }
            // Error if item doesn't exist in check mode
            else if (n == 0 && bCheckInventoryBom)
            {
                // While checking, unknown names are collected once each and listed later under
                // "not found in inventory".
                if (bCheckInventoryBom)
                {
                    if (UnfoundBomInventoryNames == null)
                        UnfoundBomInventoryNames = new List<string>();
                    if (UnfoundBomInventoryNames.IndexOf(sInvName) < 0)
                        UnfoundBomInventoryNames.Add(sInvName);
                }
                StatusLabel_Text = "Inventory item does not exist: " + sInvName;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                return true;
            }
            // Error if multiple items conform
            else if (n > 1)
            {
                StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sInvName;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                return true;
            }

            // Error if no item found or created
            if (!inventorySet.HasRecord())
            {
                // Reached for a single match or a newly created item; this guards against a lookup
                // or creation that left no record loaded.
                StatusLabel_Text = "Could not find or create this inventory item: " + sInvName;
                StatusLabel_ForeColor = Color.Red;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                return true;
            }

            // Common exisitance values
            string sItemInvId = inventorySet.GetGUID();
            InventoryBomItemSet inventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            // Looks up the BOM line that links this BOM to the scanned item; bExists saves its
            // result before any line is created.
            inventoryBomItemSet.QueryByInventoryItemId(sConstructInventoryBomId, sItemInvId);
            bool bExists = inventoryBomItemSet.HasRecord();

            // Add item to bom if constructing
            if (bConstructInventoryBom)
            {
                // Only if it doesn't already exist!
                if (!inventoryBomItemSet.HasRecord())
                {
                    // Create record
                    inventoryBomItemSet.CreateRecord();
                    // A new line starts with quantity 1 and order 0.
                    inventoryBomItemSet.SetValue("InventoryID", sConstructInventoryBomId);
                    inventoryBomItemSet.SetValue("InvItemID", sItemInvId);
                    inventoryBomItemSet.SetValue("Qty", "1");
                    inventoryBomItemSet.SetValue("Order", "0");
                    inventoryBomItemSet.Update();

                    // Reorder
                    inventoryBomItemSet.QueryByInventoryId(sConstructInventoryBomId);
                    // The set is re-queried for all of the BOM's lines before ReorderItems, so
                    // that call sees every line and not only the one just created.
                    inventoryBomItemSet.ReorderItems();
                }
                // Handle id storage for cloning during construct
                sToolControlId = sItemInvId;

                // sToolControlId was set above whether or not the line already existed, so it
                // always holds the last scanned item while building.
                if (!bExists)
                    StatusLabel_Text = sInvName + " added to Bom: " + sBomName;
                else
                    StatusLabel_Text = sInvName + " already exists in Bom: " + sBomName;
            }
            // Check for existance in bom if in check mode
            else if (bCheckInventoryBom)
            {
                // The result lists are created on first use and kept until the check is verified.
                if (VerifiedBomInventoryIds == null)
                    VerifiedBomInventoryIds = new List<string>();
                if (MissingBomInventoryIds == null)
                    MissingBomInventoryIds = new List<string>();

                // An item that is not on the BOM is recorded once in the missing list and reported
                // as a scan error.
                if (!bExists)
                {
                    if (MissingBomInventoryIds.IndexOf(sItemInvId) < 0)
                        MissingBomInventoryIds.Add(sItemInvId);
                    StatusLabel_Text = sInvName + " is missing from Bom: " + sBomName;
                    StatusLabel_ForeColor = Color.Red;
                    StatusLabel_Visible = true;
                    InputTextBox_Text = "";
                    bScanError = true;
                    return true;
                }
                // Already in list?
                bool bInlist = (VerifiedBomInventoryIds.IndexOf(sItemInvId) >= 0);
                // Scanning the same item again does not add a second entry to the verified list.
                if (!bInlist)
                    VerifiedBomInventoryIds.Add(sItemInvId);
                StatusLabel_Text = sInvName + " verified in Bom: " + sBomName;
            }

            // Every path that gets this far has handled the scan.
            return true;
        }

        // Verify scans while checking BOM
        void CheckVerifyInventoryBomScans()
        {
            // Conditions
            if (!bCheckInventoryBom)
                return;
            // Get inventory set
            BaseDataSet baseDataSet = new BaseDataSet(GlobalVars);
            // The BOM header is reloaded, so verification fails the same way as a scan when the id
            // is empty or the record is gone.
            InventorySet inventoryBomSet = baseDataSet.GetInventorySet(sConstructInventoryBomId, false);
            // Require bom id to exist
            if (String.IsNullOrEmpty(sConstructInventoryBomId) || inventoryBomSet == null)
            {
                StatusLabel_Text = "Hmm, there is no inventory BOM record to work with. Let's start over!";
                StatusLabel_ForeColor = Color.Red;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                bConstructInventoryBom = false; 
                bCheckInventoryBom = false;
                return;
            }
            // Common values
            string sBomName = inventoryBomSet.GetName();

            // Collect items that are both scanned and exist in bom
            string sCheckInventoryBomResults = "";
            // The check starts as passed; the missing, never-scanned and unfound sections each
            // mark it failed.
            bCheckInventoryBomIsCorrect = true;
            if (VerifiedBomInventoryIds != null &&  VerifiedBomInventoryIds.Count > 0)
            {
                if (!String.IsNullOrEmpty(sCheckInventoryBomResults))
                    sCheckInventoryBomResults += "\r\n\r\n";
                // Sections are separated by a blank line; each starts with a header naming the
                // BOM, followed by item names.
                sCheckInventoryBomResults += "Verified in Bom: " + sBomName;
                foreach (string sInvId in VerifiedBomInventoryIds)
                {
                    // Ids whose inventory record can no longer be loaded are left out of the
                    // report.
                    InventorySet inventorySet = new BaseDataSet(GlobalVars).GetInventorySet(sInvId, false);
                    if (inventorySet == null)
                        continue;
                    string sItemName = inventorySet.GetName();
                    sCheckInventoryBomResults = Globals.AddToCrLfSepList(sCheckInventoryBomResults, sItemName);
                }
            }

            // Collect items that were scanned but are missing from bom
            if (MissingBomInventoryIds != null && MissingBomInventoryIds.Count > 0)
            {
                if (!String.IsNullOrEmpty(sCheckInventoryBomResults))
                    sCheckInventoryBomResults += "\r\n\r\n";
                sCheckInventoryBomResults += "Scanned, but missing from Bom: " + sBomName;
                // Any scanned item missing from the BOM fails the check.
                bCheckInventoryBomIsCorrect = false;
                foreach (string sInvId in MissingBomInventoryIds)
                {
                    InventorySet inventorySet = new BaseDataSet(GlobalVars).GetInventorySet(sInvId, false);
                    if (inventorySet == null)
                        continue;
                    string sItemName = inventorySet.GetName();
                    sCheckInventoryBomResults = Globals.AddToCrLfSepList(sCheckInventoryBomResults, sItemName);
                }
            }

            // Collect items that exist in bom, but do not exist in verification list
            bool bAddedHeaderAlready = false;
            InventoryBomItemSet inventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            // Every line of the BOM is compared with the verified list, to find BOM items that
            // were never scanned.
            int n = inventoryBomItemSet.QueryByInventoryId(sConstructInventoryBomId);
            if (inventoryBomItemSet.Tables != null)
            {
                DataTable sourceTable = inventoryBomItemSet.Tables[inventoryBomItemSet.sDbTable];
                foreach (DataRow row in sourceTable.Rows)
                {
                    string sInvId = row["InvItemID"].ToString();
                    InventorySet inventorySet = new BaseDataSet(GlobalVars).GetInventorySet(sInvId, false);
                    if (inventorySet == null)
                        continue;
                    string sItemName = inventorySet.GetName();
                    bool bFound = (VerifiedBomInventoryIds != null && VerifiedBomInventoryIds.IndexOf(sInvId) >= 0);
                    if (!bFound)
                    {
                        bCheckInventoryBomIsCorrect = false;
                        if (!bAddedHeaderAlready)
                        {
                            bAddedHeaderAlready = true;
                            if (!String.IsNullOrEmpty(sCheckInventoryBomResults))
                                sCheckInventoryBomResults += "\r\n\r\n";
                            // The never-scanned header is added only once, just before the first
                            // such item.
                            sCheckInventoryBomResults += "Never scanned, but found in Bom: " + sBomName;
                        }
                        sCheckInventoryBomResults = Globals.AddToCrLfSepList(sCheckInventoryBomResults, sItemName);
                    }
                }
            }

            // Name not found in stock
            if (UnfoundBomInventoryNames != null && UnfoundBomInventoryNames.Count > 0)
            {
                if (!String.IsNullOrEmpty(sCheckInventoryBomResults))
                    sCheckInventoryBomResults += "\r\n\r\n";
                // Unfound names are listed as scanned, since they have no inventory records to
                // look up.
                sCheckInventoryBomResults += "Scanned, but not found in inventory";
                bCheckInventoryBomIsCorrect = false;
                foreach (string sName in UnfoundBomInventoryNames)
                    sCheckInventoryBomResults = Globals.AddToCrLfSepList(sCheckInventoryBomResults, sName);
            }

            // Default if nothing was shown
            if (String.IsNullOrEmpty(sCheckInventoryBomResults))
                sCheckInventoryBomResults = "No results from bom check";
            // Worked example: a BOM with A and B, with A and C scanned and C existing outside the
            // BOM, gives A verified, C missing and B never scanned, so the result is "Checked
            // failed!". An empty BOM with no scans gives "No results from bom check" with a pass.
            if (bCheckInventoryBomIsCorrect)
                sCheckInventoryBomResults = "Checked passed!\r\n\r\n" + sCheckInventoryBomResults;
            else
                sCheckInventoryBomResults = "Checked failed!\r\n\r\n" + sCheckInventoryBomResults;

            // Display results in a dialog box
            Prompt prompt = Prompt.SimpleOKConfirmation("Check Inventory BOM", sCheckInventoryBomResults);
            // The report is queued as an OK confirmation prompt rather than shown here.
            Prompts.Add(prompt);
            return;
        }

        // Check if scan is script
        bool CheckRunScript(string sText)
        {
            // Scanning name for script
            string sName = sText;
            string sScriptTempUserData1 = sText;
            string sScriptTempUserData2 = "";
            string sScriptTempUserData3 = "";
            string sScriptTempUserData4 = "";
            string sScriptTempUserData5 = "";
            // Worked example: "PRINT--A[--]B[--]C" runs script PRINT with data2 A, data3 B and
            // data4 C. Text with no "--", or with "--" at position 0, is used whole as the script
            // name.
            int n = sName.IndexOf("--");
            if (n > 0)
            {
                sScriptTempUserData1 = sName.Substring(0, n);
                sScriptTempUserData2 = sName.Remove(0, n + 2);
                string[] seps = new string[] { "[--]" };
                string[] tokens = sScriptTempUserData2.Split(seps, StringSplitOptions.None);
                if (tokens.Length > 0)
                    sScriptTempUserData2 = tokens[0];
                // Only the first three tokens are kept; any extra ones are dropped, and data5 is
                // always empty.
                if (tokens.Length > 1)
                    sScriptTempUserData3 = tokens[1];
                if (tokens.Length > 2)
                    sScriptTempUserData4 = tokens[2];
            }
            
            // Check for given script name, with required scans
            ScriptSet scriptSet = new ScriptSet(GlobalVars);
            // Scripts are looked up by the part before "--"; an unknown name returns false below.
            string sScriptId = scriptSet.QueryByName(sScriptTempUserData1);
            if (sScriptId != null && sScriptId.Length > 0)
            {
                string sMissingScanName = "";
                // A script whose required scans are missing is reported by name together with the
                // first missing scan, and is not run, although the scan counts as handled.
                if (!scriptSet.CheckRequiredScans(BuildScansDictionary(), out sMissingScanName))
                {
                    StatusLabel_Text = "Script: " + scriptSet.GetValue("Name") + ": " + sMissingScanName;
                    StatusLabel_ForeColor = Color.Red;
                    StatusLabel_Visible = true;
                    InputTextBox_Text = "";
                    bScanError = true;
                    return true;
                }

                // Run script
                scriptSet.sScriptTempUserData1 = sScriptTempUserData1;
                // The script receives the parsed data plus the current user, task, project,
                // subproject, category, client, work order, inventory and tool ids through its
                // temp fields before Run.
                scriptSet.sScriptTempUserData2 = sScriptTempUserData2;
                scriptSet.sScriptTempUserData3 = sScriptTempUserData3;
                scriptSet.sScriptTempUserData4 = sScriptTempUserData4;
                scriptSet.sScriptTempUserData5 = sScriptTempUserData5;
                scriptSet.sScriptTempUserId =  sUserId;
                scriptSet.sScriptTempTaskId =  sTaskId;
                scriptSet.sScriptTempProjectId =  sProjectId;
                scriptSet.sScriptTempSubprojectId =  sSubprojectId;
                scriptSet.sScriptTempCategoryId =  sCategoryId;
                scriptSet.sScriptTempClientId =  sClientId;
                scriptSet.sScriptTempWorkOrderId =  sWorkOrderId;
                // sToolControlId is the item id stored by a PROMPT- scan or the last item scanned
                // while building a BOM.
                scriptSet.sScriptTempInventoryId =  sToolControlId;
                scriptSet.sScriptTempToolId =  sToolId;
                scriptSet.Run(null);

                // Handle errors and props
                Errors.AddRange(scriptSet.Errors);
                // The script's errors, alerts, shell paths, previews and sounds are appended to
                // this object's lists, to be acted on after the scan returns.
                MessageBoxAlerts.AddRange(scriptSet.MessageBoxAlerts);
                ShellExecutePaths.AddRange(scriptSet.ShellExecutePaths);
                FilePreviewPaths.AddRange(scriptSet.FilePreviewPaths);
                PlaySoundPaths.AddRange(scriptSet.PlaySoundPaths);

                // Handled
                InputTextBox_Text = "";
                string sResultInfo = scriptSet.GetValue("Name");
                // Result data set by the script, when present, is shown after the script name in
                // the status line.
                if (!String.IsNullOrEmpty(scriptSet.sScriptTempResultData))
                    sResultInfo += ": " + scriptSet.sScriptTempResultData;
                StatusLabel_Text = "Script: " + sResultInfo;
                StatusLabel_ForeColor = Color.Black;
                return true;
            }

            // No script has this name, so other checkers may try the text.
            return false;
        }
    }
}
