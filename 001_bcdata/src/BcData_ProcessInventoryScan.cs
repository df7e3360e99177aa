/*
 * Handles inventory scans entered through prompts. ProcessInventoryAddSubBuild and
 * ProcessInventoryPrompt each resolve a scanned name or SKU to exactly one inventory record and
 * pass it, with a signed quantity, to ProcessInventoryScan. ProcessInventoryScan can require a
 * running timer for subtractions, then adjusts stock and can record an expense, reporting the
 * result through StatusLabel_Text. Shared fields such as sUserId, sProjectId, sClientId,
 * sCategoryId and ScanInventorySet carry context between calls; the timer lookup fills the
 * project, client and category ids before the expense step reads them. FindInventoryQtyPromptValue
 * searches the entered prompts for a quantity tied to a given inventory id.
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
	   private void ProcessInventoryScan(cysafen.InventorySet ProcessInventorySet, double dAdd, int nAction)
	   //******************************************************************
	   {
          //if inventory require timer is set, check if timer is running
          string sInventoryName = ((BaseDataSet)ProcessInventorySet).GetValue("Name");
          // sToolControlId is a shared field, overwritten here with the inventory GUID; both the
          // stock adjustment and the expense call below use it.
          sToolControlId = ((BaseDataSet)ProcessInventorySet).GetValue("GUID");
          bool bCreateNewExpense = Globals.StringToBool(((BaseDataSet)ProcessInventorySet).GetValue("CreateNewExpense"));
          // The timer check applies only to subtractions (negative dAdd). Additions skip it and
          // keep whatever project, client and category ids the fields already hold.
          if (Globals.StringToBool(((BaseDataSet)ProcessInventorySet).GetValue("RequireTimerForScan")) && dAdd < 0)
          {
             string sTimerInfo = "";
             TaskSet ts = new TaskSet(GlobalVars);
             bool b = ts.QueryTimingTask(sUserId, ref sTimerInfo);
             // With no running timer the method returns before any stock change, after setting
             // bScanError, dPromptQty to -1 and an empty input box.
             if (!b)
             {
                dPromptQty = -1;
                StatusLabel_Text = "Timer must be running for before scanning " + sInventoryName;
                StatusLabel_ForeColor = Color.Red;
                StatusLabel_Visible = true;
                InputTextBox_Text = "";
                bScanError = true;
                return;
             }
             // The running timer's ids replace the shared fields, so a later expense is charged to
             // the timer's project, subproject, client and category.
             sProjectId = ts.GetProjectId();
             sSubprojectId = ts.GetSubprojectId();
             sClientId = ts.GetClientId();
             sCategoryId = ts.GetCategoryId();
          }
               
          InventorySet invs = new InventorySet(GlobalVars);
          invs.AdjustQtyInStock(sToolControlId, dAdd, nAction);
          string sText = "Inventory updated";
          // For actions 1 and 2 the sign of dAdd picks the wording: for example, dAdd = -3 with
          // nAction 2 gives "X subtracted from inventory". Action 3 gives the BOM build text, and
          // any other action keeps "Inventory updated".
          if (nAction == 1 || nAction == 2)
          {
             if (dAdd > 0)
                sText = String.Format("{0} added to inventory", sInventoryName);
             else
                sText = String.Format("{0} subtracted from inventory", sInventoryName);
          }
          else if (nAction == 3)
          {
             sText = String.Format("BOM inventory build: {0}", sInventoryName);
          }
          StatusLabel_Text = sText;
          // sTextItem starts as the stock message and is passed by ref to CheckAddExpense, which
          // may replace it before the label is set at the end.
          string sTextItem = sText;
          if(bCreateNewExpense)
          {
             // With no user set, the first admin is stored in the shared sUserId field, so later
             // calls keep that user.
             if(String.IsNullOrEmpty(sUserId))
             {
                UserSet userset = new UserSet(GlobalVars);
                userset.Fill();
                sUserId = userset.GetFirstAdmin();
             }
      
             // The default category is used only when neither the field nor the running timer
             // supplied one.
             if (String.IsNullOrEmpty(sCategoryId))
             {
                CategorySet caset = new CategorySet(GlobalVars);
                sCategoryId = caset.QueryDefaultCategoryId();
             }

             cysafen.ExpenseTypeSet ets = new cysafen.ExpenseTypeSet(GlobalVars);
             ((BaseDataSet)ets).Fill();
             string et = ets.GetExpenseTypeIdByName("Inventory", true);
             invs.CheckAddExpense(sToolControlId, dAdd, sUserId, sProjectId, sSubprojectId, 
                sClientId, sWorkOrderId, sCategoryId, et, "Expense added", ref sTextItem);
          }
          StatusLabel_Text = sTextItem;
	   }

	   //******************************************************************
	   private double FindInventoryQtyPromptValue(string sFindInventoryId)
	   //******************************************************************
      {
         // With no prompts, the stored dPromptQty is returned unchanged.
         if(Prompts==null || Prompts.Count==0)
            return dPromptQty;

         for (int i = 0; i < Prompts.Count; i++)
         {
            Prompt Prompt = (Prompt)Prompts[i];
            if (!Prompt.bValueEntered)
               continue;

            // Only entered prompts that carry an InventorySet in UserObject1 are checked, and
            // GUIDs are compared case-insensitively. The first match wins and its value is
            // negated, so an entry of "5" returns -5.
            if (Prompt.UserObject1 != null && Prompt.UserObject1 is InventorySet)
            {
               InventorySet Set = (InventorySet)Prompt.UserObject1;
               string sInventoryId = ((BaseDataSet)Set).GetValue("GUID");
               if (String.Compare(sInventoryId, sFindInventoryId,true)== 0)
                  return -Globals.StringToDouble(Prompt.sValue);
            }                
         }
         // No matching prompt also falls back to dPromptQty.
         return dPromptQty;
      }

	   //******************************************************************
	   private void ProcessInventoryAddSubBuild()
	   //******************************************************************
      {
         string sInventory = "";
         double dQty = 0;
         int nAction = 1;
         // A failed prompt read resets the screen state and the shared ScanInventorySet.
         if (!GetInventoryAddSubBuildPrompts(out sInventory, out dQty, out nAction))
         {
            Clear();
            ScanInventorySet = null;
            InputTextBox_Text = "";
            return;
         }

         //We get a positive amount on input, but if nAction is not 1, we
         //want to return a negative amount 
         if (nAction != 1)
            dQty = -dQty;

         // ScanInventorySet is a shared field and is set back to null on every exit path of this
         // method.
         ScanInventorySet = new InventorySet(GlobalVars);
         //process inventory scan conditionally, we must get a name
         int nCount = ScanInventorySet.QueryByNameOrCode(sInventory);
         // The name or SKU must match exactly one record: zero or several matches clear the state
         // and report the problem.
         if (nCount == 0)
         {
            Clear();
            ScanInventorySet = null;
            StatusLabel_Text = "'" + sInventory + "' is not  a valid inventory name or SKU";
            InputTextBox_Text = "";
            return;
         }
         else if (nCount > 1)
         {
            Clear();
            ScanInventorySet = null;
            StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sInventory;
            InputTextBox_Text = "";
            return;
         }
         else if (dQty == 0)
         {
            // The zero check comes after the sign flip, which leaves zero unchanged, so a zero
            // entry is rejected for every action.
            Clear();
            ScanInventorySet = null;
            StatusLabel_Text = "Inventory quantity may not be zero. Scan a value greater than zero.";
            InputTextBox_Text = "";
            return;
         }
   
         // For example, a quantity of 4 entered with action 2 reaches ProcessInventoryScan as -4.
         ProcessInventoryScan(ScanInventorySet,dQty, nAction);
         ScanInventorySet = null;
      }

	   //******************************************************************
	   private bool GetInventoryAddSubBuildPrompts(
          out string sInventory,
          out double dQty,
          out int nAction)
	   //******************************************************************
      {
         sInventory = "";
         dQty = 0.0;
         nAction = 1;
         int nCount = 0;
         // Tagged prompts are counted in order: the first supplies the inventory name and the
         // second the quantity. Each tagged prompt whose UserObject2 holds an integer may
         // overwrite nAction, and the default of 1 stays otherwise.
         for (int i = 0; i < Prompts.Count; i++)
         {
            Prompt Prompt = (Prompt)Prompts[i];
            if (!Prompt.bValueEntered)
               continue;

            if (Prompt.UserObject1 != null && Prompt.UserObject1 is string)
            {
               string sTag = (string)Prompt.UserObject1;
               if (sTag == TAG_INV_ADD_SUB_BUILD)
               {
                  switch (nCount)
                  {
                     case 0:
                        sInventory = Prompt.sValue.Trim();
                        break;
                     case 1:
                        dQty = Globals.StringToDouble(Prompt.sValue);
                        break;
                  }
                  // Every tagged prompt may set nAction, so the last one that carries an integer
                  // wins. Short and long values are converted to int.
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
	   private void ProcessInventoryPrompt(cysafen.Prompt Prompt)
	   //******************************************************************
	   {
	      if(Prompt==null)
            return;
         if (!Prompt.bValueEntered)
            return;

         string sScan = Prompt.sValue;
         double dQty = Prompt.dQtyEntered;

         if (String.IsNullOrEmpty(sScan))
            return;
         if (dQty == 0)
            return;

         cysafen.InventorySet Set = new cysafen.InventorySet(GlobalVars);
         int nCount = Set.QueryByNameOrCode(sScan);
         if (nCount == 0)
         {
            StatusLabel_Text = "'" + sScan + "' is not  a valid inventory name or SKU";
		   }
		   else if (nCount > 1)
		   {
            StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sScan;
         }
         else
            ProcessInventoryScan(Set, -dQty, 1);
      }
	}
}
