/*
 * Carries out an inventory-at-location command after its prompts are answered: add, subtract, set,
 * move or delete one item's stock at a named location. The first prompt's UserObject1 marks the
 * prompt set and its UserObject2 picks the operation. The prompts then hold, in order, the item
 * name or SKU, the location, and a quantity; a move takes the target location before the quantity.
 * After each change to location records, the item's total stock is recomputed from its locations.
 */
using System;
using System.Drawing;

using cysafen;

namespace bcdata
{
	public partial class BcData
	{
       //******************************************************************
       private void ProcessInventoryLocation()
       //******************************************************************
       {
          if (Prompts == null)
             return;
          
          if (Prompts.Count == 0)
             return;

          int nPromptsCount = Prompts.Count;
          // Only the first prompt carries the operation tags; the others are read purely by
          // position.
          string sPromptType1 = (string)((Prompt)Prompts[0]).UserObject1;
          bool bIsInvLoc = sPromptType1 == TAG_INV_LOC;
          if (!bIsInvLoc)
             return;
          
          string sPromptType2 = (string)((Prompt)Prompts[0]).UserObject2;

          const string TAG_INV_ADD_LOC = "INV-ADD-LOC";
          const string TAG_INV_SUB_LOC = "INV-SUB-LOC";
          const string TAG_INV_SET_LOC = "INV-SET-LOC";
          const string TAG_INV_MOV_LOC = "INV-MOV-LOC";
          const string TAG_INV_DEL_LOC = "INV-DEL-LOC";

          bool bAddQty = sPromptType2 == TAG_INV_ADD_LOC;
          bool bSubQty = sPromptType2 == TAG_INV_SUB_LOC;
          bool bSetQty = sPromptType2 == TAG_INV_SET_LOC;
          bool bMoveQty = sPromptType2 == TAG_INV_MOV_LOC;
          bool bDelQty = sPromptType2 == TAG_INV_DEL_LOC;
          // The prompt count must be exact, so a set with too many prompts is refused as well. An
          // unrecognized operation passes all these checks and ends in the final else after the
          // item and location lookups.
          if (bAddQty && nPromptsCount != 3)
          {
             StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 3 prompts";
             StatusLabel_ForeColor = Color.Red;
             return;
          }
          else if (bSubQty && nPromptsCount != 3)
          {
             StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 3 prompts";
             StatusLabel_ForeColor = Color.Red;
             return;
          }
          else if (bSetQty && nPromptsCount != 3)
          {
             StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 3 prompts";
             StatusLabel_ForeColor = Color.Red;
             return;
          }
          else if (bMoveQty && nPromptsCount != 4)
          {
             StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 4 prompts";
             StatusLabel_ForeColor = Color.Red;
             return;
          }
          else if (bDelQty && nPromptsCount != 2)
          {
             StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 2 prompts";
             StatusLabel_ForeColor = Color.Red;
             return;
          }
          
          // The trimmed item name is kept in the sInventoryName field and used in the status
          // messages below.
          sInventoryName = ((Prompt)Prompts[0]).sValue.Trim();
          InventorySet InvSet = new InventorySet(GlobalVars);
          // The item must match exactly one record by name or SKU. Its GUID goes into
          // sToolControlId, which the location lookups use as the item ID.
          int nCount = InvSet.QueryByNameOrCode(sInventoryName);
          sToolControlId = ((BaseDataSet)InvSet).GetGUID();
          if (nCount != 1)
          {
             StatusLabel_Text = "There is no inventory item by this name!";
             StatusLabel_ForeColor = Color.Red;
             return;
          }

          string sLocation = ((Prompt)Prompts[1]).sValue.Trim();
          InventoryLocationSet Set = new InventoryLocationSet(GlobalVars);
          // The source location is looked up for this item and location text, and HasRecord
          // afterwards is the only check that one is loaded.
          Set.QueryByLocation(sToolControlId, sLocation, true);
          if (!((BaseDataSet)Set).HasRecord())
          {
             StatusLabel_Text = "A location could not be found or created for: '" + sInventoryName + "', '" + sLocation + "'";
             StatusLabel_ForeColor = Color.Red;
             return;
          }

          if (bAddQty)
          {
             string sQty = ((Prompt)Prompts[2]).sValue.Trim();
             // Add, subtract and set pass the quantity on as the trimmed prompt text, and each
             // saves the location before the item total is recomputed.
             Set.AddQty(sQty);
             Set.Update();
             InvSet.UpdateQtyInStockFromLocations();
             StatusLabel_Text = "Qty: " + sQty + " added to '" + sInventoryName + "' at '" + sLocation + "'";
             return;
          }
          else if (bSubQty)
          {
             string sQty = ((Prompt)Prompts[2]).sValue.Trim();
             Set.SubQty(sQty);
             Set.Update();
             InvSet.UpdateQtyInStockFromLocations();
             StatusLabel_Text = "Qty: " + sQty + " deducted from '" + sInventoryName + "' at '" + sLocation + "'";
             return;
          }
          else if (bSetQty)
          {
             string sQty = ((Prompt)Prompts[2]).sValue.Trim();
             Set.SetQty(sQty);
             Set.Update();
             InvSet.UpdateQtyInStockFromLocations();
             StatusLabel_Text = "Qty: " + sQty + " set for '" + sInventoryName + "' at '" + sLocation + "'";
             return;
          }
          else if (bMoveQty)
          {
             string sNewLocation = ((Prompt)Prompts[2]).sValue.Trim();
             // The move quantity is passed on untrimmed, unlike the add, subtract and set paths.
             string sQty = ((Prompt)Prompts[3]).sValue;
             InventoryLocationSet SetNew = new InventoryLocationSet(GlobalVars);
             SetNew.QueryByLocation(sToolControlId, sNewLocation, true);
             // The target must load exactly one record, while the source only needs at least one.
             if (!((BaseDataSet)SetNew).HasOneRecord())
             {
                StatusLabel_Text = "A location could not be found or created for: " + sInventoryName;
                StatusLabel_ForeColor = Color.Red;
                return;
             }
             // Locations are compared case-insensitively, so "Shelf A" and "shelf a" are refused
             // as the same place. This check runs after the target lookup.
             if (String.Compare(sLocation, sNewLocation, true) == 0)
             {
                StatusLabel_Text = "Oops, the locations are the same: " + sLocation;
                StatusLabel_ForeColor = Color.Red;
                return;
             }

             // The quantity is taken from the source and saved, then added to the target and
             // saved, before the total is recomputed once.
             Set.SubQty(sQty);
             Set.Update();
             SetNew.AddQty(sQty);
             SetNew.Update();
             InvSet.UpdateQtyInStockFromLocations();
             StatusLabel_Text = "Qty: " + sQty + " moved from '" + sLocation + "' to '" + sNewLocation + "'";
          }
          else if (bDelQty)
          {
             // Deleting needs no quantity prompt, which is why this operation expects only 2
             // prompts.
             Set.DeleteRecord();
             InvSet.UpdateQtyInStockFromLocations();
             StatusLabel_Text = "Inventory location deleted: '" + sLocation + "'";
          }
          else
          {
             StatusLabel_Text = "Something went wrong with: " + sInventoryName;
             StatusLabel_ForeColor = Color.Red;
          }
       }
	}
}
