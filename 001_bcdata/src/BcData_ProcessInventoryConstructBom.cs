/*
 * Handles a prompt answer that names an inventory BOM and puts the instance into build mode or
 * check mode for that item. Both methods ignore a null prompt, a blank answer or a prompt with a
 * different tag, then look the item up by name or SKU. On success they set bConstructInventoryBom
 * and bCheckInventoryBom to opposite values and keep the item's GUID in sConstructInventoryBomId.
 * Build mode creates a missing item; check mode reports a missing or ambiguous item as a red scan
 * error.
 */
using System;
using System.Drawing;

using cysafen;

namespace bcdata
{
	public partial class BcData
	{
       //******************************************************************
       private void ProcessConstructInventoryBom(cysafen.Prompt Prompt)
       //******************************************************************
       {
          if(Prompt==null)
             return;
          
          if (String.IsNullOrEmpty(Prompt.sValue))
             return;
          // A whitespace-only answer is rejected here, before the tag is even read.
          if (String.IsNullOrEmpty(Prompt.sValue.Trim()))
             return;

          // The "as" cast yields null for a tag that is not a string, and null never equals the
          // construct tag.
          string sPromptType = Prompt.UserObject1 as string;
          bool bIsConstructInv = sPromptType == TAG_INV_CONSTRUCT;
          if (!bIsConstructInv)
             return;

          string sName = Prompt.sValue.Trim();
          if (String.IsNullOrEmpty(sName))
             return;

          InventorySet Set = new InventorySet(GlobalVars);

          int nCount = Set.QueryByNameOrCode(sName);
          // An unknown name creates a new item, using the scanned text as both name and SKU, filed
          // in the "Boms" folder.
          if (nCount == 0)
          {
             string sId = Set.CreateRecord();
             // If the record cannot be created, the method returns with no status message and the
             // mode flags are left unchanged.
             if (String.IsNullOrEmpty(sId))
                return;

             Set.SetName(sName);
             Set.SetValue("SKU", sName);
             Set.SetValue("Folder", "Boms");
             Set.Update();
          }		
          else if (nCount > 1)
          {
             // Ambiguous names only set the status text; unlike the check path, no red colour or
             // bScanError is set.
             StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sName;
             return;
		    }

          // The two mode flags are always set to opposite values, so build and check mode are
          // never both on from these methods.
          bConstructInventoryBom = true;
          bCheckInventoryBom = false;
          sConstructInventoryBomId = Set.GetGUID();
          StatusLabel_Text = "Building inventory BOM: " + sName;
       }

       //******************************************************************
       private void ProcessCheckInventoryBom(cysafen.Prompt Prompt)
       //******************************************************************
       {
          if(Prompt==null)
             return;
          
          if (String.IsNullOrEmpty(Prompt.sValue))
             return;
          if (String.IsNullOrEmpty(Prompt.sValue.Trim()))
             return;

          string sPromptType = Prompt.UserObject1 as string;
          bool bIsCheckInv = sPromptType == TAG_INV_CHECK;
          if (!bIsCheckInv)
             return;

          string sName = Prompt.sValue.Trim();
          if (String.IsNullOrEmpty(sName))
             return;

          InventorySet Set = new InventorySet(GlobalVars);

          int nCount = Set.QueryByNameOrCode(sName);
          if (nCount == 0)
          {
             StatusLabel_Text = "Inventory BOM does not exist: " + sName;
             StatusLabel_ForeColor = Color.Red;
             // A missing BOM is flagged as a scan error, because check mode needs an existing
             // item.
             bScanError = true;
             return;
          }		
          else if (nCount > 1)
          {
             StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sName;
             StatusLabel_ForeColor = Color.Red;
             bScanError = true;
             return;
          }

          bConstructInventoryBom = false;
          bCheckInventoryBom = true;
          sConstructInventoryBomId = Set.GetGUID();
          StatusLabel_Text = "Checking inventory BOM: " + sName;
       }
	}
}
