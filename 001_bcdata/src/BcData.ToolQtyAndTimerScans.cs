using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using cysafen;

#pragma warning disable CA1303,CA1305,CA1310,CA1416,CS0414

namespace bcdata
{
	public partial class BcData
	{
		private bool CheckScanBuildInventoryBom(string sText)
		{
			string sTextUpper = sText.ToUpper();

			if (sTextUpper == "INV-BUILD" || sTextUpper == "INV-BUILD-START")
			{
				InputTextBox_Text = "";
				UpdateUIScanValues();

				// Scanning the start keyword again while a build is in progress clears the input
				// and does nothing else. No second prompt is queued.
				if (bConstructInventoryBom)
					return true;

				Prompt prompt = new Prompt();
				prompt.sTitle = "Construct Inventory BOM";
				prompt.sPrompt = "Please scan inventory name or SKU";
				prompt.UserObject1 = TAG_INV_CONSTRUCT;
				prompt.UserObject2 = null;
				prompt.sValue = "";
				prompt.sField = "";
				prompt.bScanValue = true;
				Prompts.Add(prompt);

				return true;
			}
			else if (sTextUpper == "INV-CHECK" || sTextUpper == "INV-CHECK-START")
			{
				InputTextBox_Text = "";
				UpdateUIScanValues();

				if (bCheckInventoryBom)
					return true;

				Prompt prompt = new Prompt();
				prompt.sTitle = "Check Inventory BOM";
				prompt.sPrompt = "Please scan inventory name or SKU";
				prompt.UserObject1 = TAG_INV_CHECK;
				prompt.UserObject2 = null;
				prompt.sValue = "";
				prompt.sField = "";
				prompt.bScanValue = true;
				Prompts.Add(prompt);

				return true;
			}
			else if (sTextUpper == "INV-STOP")
			{
				InputTextBox_Text = "";
				UpdateUIScanValues();

				// The check results are built and shown before the flags and BOM id are cleared
				// below, because CheckVerifyInventoryBomScans needs both.
				if (bCheckInventoryBom)
					CheckVerifyInventoryBomScans();

				if (bConstructInventoryBom)
					StatusLabel_Text = "Building BOM ended";

				if (bCheckInventoryBom)
					StatusLabel_Text = "Checking BOM ended";

				bConstructInventoryBom = false;
				bCheckInventoryBom = false;
				sConstructInventoryBomId = "";

				return true;
			}

			return false;
		}

		// Return false if bad data is passed in
		private bool CheckIsBuildingInventoryBom(string sText)
		{
			if (!bConstructInventoryBom && !bCheckInventoryBom)
				return false;

			if (string.IsNullOrEmpty(sText))
				return false;

			if (string.IsNullOrEmpty(sText.Trim()))
				return false;

			InputTextBox_Text = "";
			UpdateUIScanValues();

			// Get the inventory item (bom) we are building...

			InventorySet invBom = new BaseDataSet(GlobalVars).GetInventorySet(sConstructInventoryBomId, false);

			// The lookup runs before the id is tested, so an empty id goes to GetInventorySet.
			// Either failure ends both modes, and the user must scan the start keyword again.
			if (string.IsNullOrEmpty(sConstructInventoryBomId) || invBom == null)
			{
				StatusLabel_Text = "Hmm, there is no inventory BOM record to work with. Let's start over!";
				StatusLabel_ForeColor = Color.Red;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bScanError = true;
				bConstructInventoryBom = false;
				bCheckInventoryBom = false;

				return true; // handled
			}

			string invBomName = invBom.GetName(); // for status messages

			// Item is scanned, check to see if it exists...

			string sItem = sText.Trim();
			InventorySet inv = new InventorySet(GlobalVars);
			int nInvCount = inv.QueryByNameOrCode(sItem);

			// If a scanned name is unknown while building, a new inventory record is made with
			// that name and SKU in the "Bom Items" folder. In check mode the scan is only recorded
			// as unfound.
			if (nInvCount == 0 && bConstructInventoryBom)
			{
				// Should we add the item? If the item is missing we may want to just report error...
				string sNewId = inv.CreateRecord();

				if (string.IsNullOrEmpty(sNewId))
					return true; // handled

				inv.SetName(sItem);
				inv.SetValue("SKU", sItem);
				inv.SetValue("Folder", "Bom Items");
				inv.Update();
			}
			else if (nInvCount == 0 && bCheckInventoryBom)
			{
				if (bCheckInventoryBom)
				{
					// Track what names we cannot find, just the text scanned, nothing else to go off of...
					if (UnfoundBomInventoryNames == null)
						UnfoundBomInventoryNames = new List<string>();

					// Unfound names are kept once each, so scanning the same unknown code twice
					// lists it only once in the results.
					if (UnfoundBomInventoryNames.IndexOf(sItem) < 0)
						UnfoundBomInventoryNames.Add(sItem);
				}

				StatusLabel_Text = "Inventory item does not exist: " + sItem;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bScanError = true;

				return true; // handled
			}
			else if (nInvCount > 1)
			{
				StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sItem;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bScanError = true;

				return true; // handled
			}

			// Missing or double inventory items should have already been handled...

			if (!inv.HasRecord())
			{
				StatusLabel_Text = "Could not find or create this inventory item: " + sItem;
				StatusLabel_ForeColor = Color.Red;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bScanError = true;

				return true; // handled
			}

			// Now see if the item is already in the bom...

			string sItemGuid = inv.GetGUID();
			InventoryBomItemSet bomitemset = new InventoryBomItemSet(GlobalVars);
			bomitemset.QueryByInventoryItemId(sConstructInventoryBomId, sItemGuid);
			bool bExists = bomitemset.HasRecord();

			if (bConstructInventoryBom)
			{
				if (!bomitemset.HasRecord())
				{
					bomitemset.CreateRecord();
					bomitemset.SetValue("InventoryID", sConstructInventoryBomId);
					bomitemset.SetValue("InvItemID", sItemGuid);
					bomitemset.SetValue("Qty", "1");
					bomitemset.SetValue("Order", "0");
					bomitemset.Update();

					// The set is queried again for the whole BOM before ReorderItems runs, because
					// the new row was stored with Order "0".
					bomitemset.QueryByInventoryId(sConstructInventoryBomId);
					bomitemset.ReorderItems();
				}

				// Later scripts read this value as their inventory id, so an assign script run
				// after a scan works on the item just scanned.
				sToolControlId = sItemGuid; // force any assignscanned script to work on this, instead of the selected inventory item ...

				// And provide status...

				if (!bExists)
					StatusLabel_Text = sItem + " added to Bom: " + invBomName;
				else
					StatusLabel_Text = sItem + " already exists in Bom: " + invBomName;
			}
			else if (bCheckInventoryBom)
			{
				// See if this item exists in the bom at all...

				if (VerifiedBomInventoryIds == null)
					VerifiedBomInventoryIds = new List<string>();

				if (MissingBomInventoryIds == null)
					MissingBomInventoryIds = new List<string>();

				if (!bExists)
				{
					// This list holds the item GUID. CheckVerifyInventoryBomScans
					// looks each entry up as an inventory id.
					if (MissingBomInventoryIds.IndexOf(sItemGuid) < 0)
						MissingBomInventoryIds.Add(sItemGuid);

					StatusLabel_Text = sItem + " is missing from Bom: " + invBomName;
					StatusLabel_ForeColor = Color.Red;
					StatusLabel_Visible = true;
					InputTextBox_Text = "";
					bScanError = true;

					return true; // handled
				}

				// The list holds GUIDs, so the same part scanned under its name and then its SKU
				// is counted once.
				bool bAlreadyScanned = VerifiedBomInventoryIds.IndexOf(sItemGuid) >= 0;

				if (!bAlreadyScanned)
				{
					VerifiedBomInventoryIds.Add(sItemGuid);
				}

				StatusLabel_Text = sItem + " verified in Bom: " + invBomName;
			}

			return true; // handled
		}

		/// <summary>
		/// Builds a report with up to four sections: verified, scanned but not in the BOM, in the
		/// BOM but never scanned, and not found in inventory. The check passes only if the last
		/// three are all empty.
		/// </summary>
		private void CheckVerifyInventoryBomScans()
		{
			// This function runs when a user is done checking items within an inventory bom...

			if (!bCheckInventoryBom)
				return;

			InventorySet invBom = new BaseDataSet(GlobalVars).GetInventorySet(sConstructInventoryBomId, false);

			if (string.IsNullOrEmpty(sConstructInventoryBomId) || invBom == null)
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

			string invBomName = invBom.GetName(); // for status messages
			// The report is rebuilt from scratch on every call, but the scan lists are not cleared
			// here. Scans from an earlier check can therefore appear again.
			sCheckInventoryBomResults = "";
			bCheckInventoryBomIsCorrect = true;

			// Make a list of the scanned... only if this record contains scanned results...
			// The list is already made for us...

			if (VerifiedBomInventoryIds != null && VerifiedBomInventoryIds.Count > 0)
			{
				if (!string.IsNullOrEmpty(sCheckInventoryBomResults))
					sCheckInventoryBomResults += "\r\n\r\n";

				sCheckInventoryBomResults += "Verified in Bom: " + invBomName;

				foreach (string s in VerifiedBomInventoryIds)
				{
					InventorySet inv = new BaseDataSet(GlobalVars).GetInventorySet(s, false);

					if (inv == null)
						continue;

					string v = inv.GetName();
					sCheckInventoryBomResults = Globals.AddToCrLfSepList(sCheckInventoryBomResults, v);
				}
			}

			// Make a list of scanned, but missing from BOM... only if this record contains missing results...
			// The list also the same...

			if (MissingBomInventoryIds != null && MissingBomInventoryIds.Count > 0)
			{
				if (!string.IsNullOrEmpty(sCheckInventoryBomResults))
					sCheckInventoryBomResults += "\r\n\r\n";

				sCheckInventoryBomResults += "Scanned, but missing from Bom: " + invBomName;
				bCheckInventoryBomIsCorrect = false;

				foreach (string s in MissingBomInventoryIds)
				{
					InventorySet inv = new BaseDataSet(GlobalVars).GetInventorySet(s, false);

					if (inv == null)
						continue;

					string v = inv.GetName();
					sCheckInventoryBomResults = Globals.AddToCrLfSepList(sCheckInventoryBomResults, v);
				}
			}

			// Add inventory items we did not even scan...

			bool bSectionStarted = false;
			InventoryBomItemSet bomItemSet = new InventoryBomItemSet(GlobalVars);
			int nResults = bomItemSet.QueryByInventoryId(sConstructInventoryBomId); // will also fill it, so not calling .Fill() here

			if (bomItemSet.Tables != null)
			{
				DataTable dt = bomItemSet.Tables[bomItemSet.sDbTable];

				foreach (DataRow dr in dt.Rows)
				{
					// Get inventory item first...

					string sInvId = dr["InvItemID"].ToString();
					InventorySet inv = new BaseDataSet(GlobalVars).GetInventorySet(sInvId, false);

					if (inv == null)
						continue;

					string sInvName = inv.GetName();

					// And determine if this item was already scanned, otherwise add it to the list...

					bool bAlreadyScanned = VerifiedBomInventoryIds != null && VerifiedBomInventoryIds.IndexOf(sInvId) >= 0;

					if (!bAlreadyScanned)
					{
						bCheckInventoryBomIsCorrect = false;

						if (!bSectionStarted) // add section header only when needed...
						{
							bSectionStarted = true;

							if (!string.IsNullOrEmpty(sCheckInventoryBomResults))
								sCheckInventoryBomResults += "\r\n\r\n";

							sCheckInventoryBomResults += "Never scanned, but found in Bom: " + invBomName;
						}

						sCheckInventoryBomResults = Globals.AddToCrLfSepList(sCheckInventoryBomResults, sInvName);
					}
				}
			}

			// Add items we scanned, but could not find as an inventory item and why we do this bom check...

			if (UnfoundBomInventoryNames != null && UnfoundBomInventoryNames.Count > 0)
			{
				if (!string.IsNullOrEmpty(sCheckInventoryBomResults))
					sCheckInventoryBomResults += "\r\n\r\n";

				sCheckInventoryBomResults += "Scanned, but not found in inventory";
				bCheckInventoryBomIsCorrect = false;

				foreach (string sInvName in UnfoundBomInventoryNames)
					sCheckInventoryBomResults = Globals.AddToCrLfSepList(sCheckInventoryBomResults, sInvName);
			}

			// An empty report still counts as passed. This happens, for example, when the BOM has
			// no rows and nothing was scanned.
			if (string.IsNullOrEmpty(sCheckInventoryBomResults))
				sCheckInventoryBomResults = "No results from bom check";

			if (bCheckInventoryBomIsCorrect)
				sCheckInventoryBomResults = "Checked passed!\r\n\r\n" + sCheckInventoryBomResults;
			else
				sCheckInventoryBomResults = "Checked failed!\r\n\r\n" + sCheckInventoryBomResults;

			// Show results also...

			Prompt prompt = Prompt.SimpleOKConfirmation("Check Inventory BOM", sCheckInventoryBomResults);
			Prompts.Add(prompt);
		}

		private bool CheckRunScript(string sText)
		{
			// Check for optional personal parameter syntax
			string sNewText = sText;
			string sScriptName = sText;
			string sUserData1 = "";
			string sUserData2 = "";
			string sUserData3 = "";
			string sUserData4 = "";

			// Only a "--" after at least one character counts: a leading "--" gives index 0, so
			// the whole text is taken as the script name. Example: "Paint--red[--]2" runs "Paint"
			// with data "red" and "2".
			int nTrailingParamsIndex = sNewText.IndexOf("--");

			if (nTrailingParamsIndex > 0)
			{
				sScriptName = sNewText.Substring(0, nTrailingParamsIndex);

				// Remove the script name from the beginning script ...
				sUserData1 = sNewText.Remove(0, nTrailingParamsIndex + 2);

				// Split further if needed
				string[] args = { "[--]" };
				// Later parameters are separated by the literal text "[--]", not by "--". A fourth
				// or later piece is dropped and sUserData4 stays empty.
				string[] sParams = sUserData1.Split(args, StringSplitOptions.None);

				if (sParams.Length > 0)
					sUserData1 = sParams[0];

				if (sParams.Length > 1)
					sUserData2 = sParams[1];

				if (sParams.Length > 2)
					sUserData3 = sParams[2];
			}

			// See if this script exists ...

			ScriptSet scripset = new ScriptSet(GlobalVars);
			string sId = scripset.QueryByName(sScriptName);

			if (sId != null && sId.Length > 0)
			{
				scripset.sScriptTempUserData1 = sUserData1;
				scripset.sScriptTempUserData2 = sUserData2;
				scripset.sScriptTempUserData3 = sUserData3;
				scripset.sScriptTempUserData4 = sUserData4;
				scripset.sScriptTempUserData5 = "";
				scripset.sScriptTempUserId = sUserId;
				scripset.sScriptTempTaskId = sTaskId;
				scripset.sScriptTempProjectId = sProjectId;
				scripset.sScriptTempCategoryId = sCategoryId;
				scripset.sScriptTempClientId = sClientId;
				scripset.sScriptTempWorkOrderId = sWorkOrderId;
				// The script receives sToolControlId as its inventory id. While a BOM is being
				// built, that field holds the last scanned item, so the script acts on it.
				scripset.sScriptTempInventoryId = sToolControlId;
				scripset.sScriptTempToolId = sToolId;

				scripset.Run(null);

				Errors.AddRange(scripset.Errors); // move Bc to UI requests...
				MessageBoxAlerts.AddRange(scripset.MessageBoxAlerts);
				ShellExecutePaths.AddRange(scripset.ShellExecutePaths);
				FilePreviewPaths.AddRange(scripset.FilePreviewPaths);
				PlaySoundPaths.AddRange(scripset.PlaySoundPaths);

				InputTextBox_Text = "";
				string sName = scripset.GetValue("Name");

				if (!string.IsNullOrEmpty(scripset.sScriptTempResultData))
					sName += ": " + scripset.sScriptTempResultData;

				StatusLabel_Text = "Script: " + sName;
				StatusLabel_ForeColor = Color.Black;
				return true; // handled
			}

			return false; // not handled
		}

		private bool CheckScanTool(string sText)
		{
			// If the text starts with CHECKOUT or CHECKOUT something, do something...
			string sNewText = sText;
			sNewText = sNewText.Trim();

			string sLower = sNewText;
			sLower = sLower.ToLower();
			// The keyword must start the text, so "mycheckout" is not a tool command. Matching
			// ignores case here, while the removal below only strips all-lower or all-upper forms.
			int nCheckOutLocation = sLower.IndexOf("checkout");
			int nCheckInLocation = sLower.IndexOf("checkin");
			bool bCheckOut = nCheckOutLocation == 0;
			bool bCheckIn = nCheckInLocation == 0;

			// Strip off any old style keywords, but do not check for whether they were found or not

			sNewText = sNewText.Replace("checkout", "");
			sNewText = sNewText.Replace("checkin", "");
			sNewText = sNewText.Replace("CHECKOUT", "");
			sNewText = sNewText.Replace("CHECKIN", "");
			sNewText = sNewText.Trim();

			if (!bCheckOut && !bCheckIn)
				return false;

			// Set states...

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

			// User must be logged in...

			UserSet userset = new UserSet(GlobalVars).GetUserSet(sUserId, false);

			if (string.IsNullOrEmpty(sUserId) || userset == null)
			{
				StatusLabel_Text = "Please scan username first";
				StatusLabel_ForeColor = Color.Red;
				InputTextBox_Text = "";

				return true; // handled
			}

			// See if the tool exists and perform requested operation...

			sToolId = ""; // Force the name given, we are checking out or in, not something else that was scanned earlier...
			ToolControlSet toolCtlset = new ToolControlSet(GlobalVars);
			string sRetId = toolCtlset.QueryByNameOrCode(sNewText);

			if (sRetId == null || sToolId.Length == 0)
				sToolId = sRetId;

			if (!String.IsNullOrEmpty(sToolId))
			{
				// Check out or in the tool...

				InputTextBox_Text = "";
				UpdateUIScanValues();

				// We know it exists, and we want to check it out or check it in right now...

				sToolId = sRetId;

				bool bCheckedOut = new ToolControlSet(GlobalVars).IsCheckedOut(sToolId);
				string sMsg = "";

				// The tool's current state decides the action: a checked-out tool is checked in
				// whatever keyword was scanned. The keyword only chooses the prompt wording when
				// no tool name was given.
				if (!bCheckedOut)
					new ToolControlSet(GlobalVars).CheckOut(sUserId, sToolId, ref sMsg);
				else if (bCheckedOut)
					new ToolControlSet(GlobalVars).CheckIn(sUserId, sToolId, ref sMsg);

				// The status is read after the toggle, so it shows the new state. The flags and
				// sToolId are then reset, so the next scan starts fresh.
				string sUpdatedStatus = new ToolControlSet(GlobalVars).GetStatus(sToolId);

				bCheckOut = false;
				bCheckIn = false;
				sToolId = "";

				// If we did not work, show the reason and bail now...

				if (!string.IsNullOrEmpty(sMsg))
				{
					StatusLabel_Text = sMsg;
					StatusLabel_ForeColor = Color.Red;
					return true; // handled
				}

				// Otherwise, provide status and wait for the next event ...

				StatusLabel_Text = sUpdatedStatus;
				StatusLabel_ForeColor = Color.Black;
				return true; // handled
			}
			else
			{
				// The tool does not yet exist...

				if (!string.IsNullOrEmpty(sNewText))
				{
					StatusLabel_Text = "Aw, geez! Could not find this tool: " + sNewText;
					StatusLabel_ForeColor = Color.Red;
					StatusLabel_Visible = true;
					InputTextBox_Text = "";
					bScanError = true;

					return true; // handled
				}

				// Prompt for the name of the tool ...

				InputTextBox_Text = "";
				UpdateUIScanValues();

				StatusLabel_Text = "Prompting for tool name to " + (bCheckOut ? "check out" : "check in") + "...";

				int nCheckType = 0;

				if (bCheckOut)
					nCheckType = 1;
				else
					nCheckType = 2;

				Prompt prompt = new Prompt();
				prompt.sTitle = "Tool Control";
				prompt.sPrompt = "Please scan tool name, code or SKU";
				prompt.UserObject1 = TAG_TOOL_CHECKINOUT;
				// 1 means check out and 2 means check in. The prompt handler reads this value from
				// UserObject2.
				prompt.UserObject2 = nCheckType;
				prompt.sValue = "";
				prompt.sField = "";
				prompt.bScanValue = true;
				Prompts.Add(prompt);

				return true; // handled
			}
		}

		private bool CheckScanQty(string sText)
		{
			// If the text contains syntax like USERNAME qty-add-5, do something...

			string sNewText = sText;
			sNewText = sNewText.Trim();
			string sLower = sNewText;
			sLower = sLower.ToLower();
			string sKeyword1 = "qty-add-";
			string sKeyword2 = "qty-set-";
			int nKey1 = sLower.IndexOf(sKeyword1);
			int nKey2 = sLower.IndexOf(sKeyword2);

			if (nKey1 < 0 && nKey2 < 0)
				return false;
			
			double nQty = 0;
			int nLocation = 0;

			if (nKey1 >= 0)
			{
				// The number is whatever follows the keyword. Example: "bob qty-add-5" gives 5
				// with name "bob"; "bob qty-add-5x" depends on how StringToDouble parses it.
				string sQty = sLower.Substring(nKey1 + sKeyword1.Length);
				nQty = Globals.StringToDouble(sQty);
				nLocation = nKey1;
			}

			// If both keywords appear, the set keyword's number and position win. nKey1 stays at
			// or above 0, though, so the add branch below still runs.
			if (nKey2 >= 0)
			{
				string sQty = sLower.Substring(nKey2 + sKeyword2.Length);
				nQty = Globals.StringToDouble(sQty);
				nLocation = nKey2;
			}

			// Isolate username, again, because the given sUserId may be the last user touched on the device ...

			string sUserName = sText.Substring(0, nLocation);
			sUserName = sUserName.Trim();

			// With no name before the keyword, the station's last user is used. With a name that
			// cannot be found, sUserId becomes empty and the format hint is shown.
			if (!string.IsNullOrEmpty(sUserName))
			{
				this.sUserName = sUserName;
				UserSet userset = new UserSet(GlobalVars);
				userset.Fill();
				sUserId = userset.FindUserGuidByName(sUserName, false);
			}

			// Zero and negative amounts are refused, so "qty-set-0" cannot clear a quantity.
			if (nQty <= 0 || string.IsNullOrEmpty(sUserId))
			{
				StatusLabel_Text = "Use this format for quantity: USERNAME QTY-SET-N or USERNAME QTY-ADD-N";
				InputTextBox_Text = "";

				return true; // handled
			}

			EmployeeLabel_Text = sUserName;

			// Look for running timer and set its value ...

			string sLogId = "";
			TaskSet taskset = new TaskSet(GlobalVars);
			bool bTimerRunning = taskset.QueryTimingTask(sUserId, ref sLogId);

			if (!bTimerRunning) // must be non-zero too
			{
				StatusLabel_Text = "Timer must be running for before scanning quantity";
				StatusLabel_ForeColor = Color.Red;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bScanError = true;

				return true; // handled
			}

			double nExistingQty = Globals.StringToDouble(taskset.GetValue("Qty"));
			double nNewQty = nQty;

			// For add, the new amount goes on top of the stored amount: stored 3 plus "qty-add-5"
			// gives 8.
			if (nKey1 >= 0) // add
				nNewQty += nExistingQty;

			taskset.SetValue("Qty", nNewQty.ToString());
			taskset.Update();

			StatusLabel_Text = "Qty set to: " + nNewQty.ToString();
			InputTextBox_Text = "";

			return true; // handled
		}

		private bool CheckScanQtyPassed(string sText)
		{
			string sNewText = sText;
			sNewText = sNewText.Trim();
			string sLower = sNewText;
			sLower = sLower.ToLower();
			string sKeyword1 = "pass-add-";
			string sKeyword2 = "pass-set-";
			int nKey1 = sLower.IndexOf(sKeyword1);
			int nKey2 = sLower.IndexOf(sKeyword2);

			if (nKey1 < 0 && nKey2 < 0)
				return false;

			double nQty = 0;
			int nLocation = 0;

			if (nKey1 >= 0)
			{
				string sQty = sLower.Substring(nKey1 + sKeyword1.Length);
				nQty = Globals.StringToDouble(sQty);
				nLocation = nKey1;
			}

			if (nKey2 >= 0)
			{
				string sQty = sLower.Substring(nKey2 + sKeyword2.Length);
				nQty = Globals.StringToDouble(sQty);
				nLocation = nKey2;
			}

			// Isolate username, again, because the given sUserId may be the last user touched on the device ...

			string sUserName = sText.Substring(0, nLocation);
			sUserName = sUserName.Trim();

			if (!string.IsNullOrEmpty(sUserName))
			{
				this.sUserName = sUserName;
				UserSet userset = new UserSet(GlobalVars);
				userset.Fill();
				sUserId = userset.FindUserGuidByName(sUserName, false);
			}

			if (nQty <= 0 || string.IsNullOrEmpty(sUserId))
			{
				StatusLabel_Text = "Use this format for qty passed: USERNAME PASS-SET-N or USERNAME PASS-ADD-N";
				InputTextBox_Text = "";

				return true; // handled
			}

			EmployeeLabel_Text = sUserName;

			// Look for running timer and set its value ...

			string sLogId = "";
			TaskSet timerset = new TaskSet(GlobalVars);
			bool bTimerRunning = timerset.QueryTimingTask(sUserId, ref sLogId);

			if (!bTimerRunning) // must be non-zero too
			{
				StatusLabel_Text = "Timer must be running before scanning quantity";
				StatusLabel_ForeColor = Color.Red;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bScanError = true;

				return true; // handled
			}

			double nExistingQty = Globals.StringToDouble(timerset.GetValue("QtyPassed"));
			double nNewQty = nQty;

			if (nKey1 >= 0) // add
				nNewQty += nExistingQty;

			timerset.SetValue("QtyPassed", nNewQty.ToString());
			timerset.Update();

			StatusLabel_Text = "QtyPassed set to: " + nNewQty.ToString();
			InputTextBox_Text = "";

			return true; // handled
		}

		private bool CheckScanSpeed(string sText)
		{
			// If the text contains syntax like USERNAME speed-12.5, do something...

			string sNewText = sText;
			sNewText = sNewText.Trim();
			string sLower = sNewText;
			sLower = sLower.ToLower();
			string sKeyword = "speed-";
			int nKey = sLower.IndexOf(sKeyword);

			if (nKey < 0)
				return false;

			string sSpeed = sLower.Substring(nKey + sKeyword.Length);
			double nSpeed = Globals.StringToDouble(sSpeed);

			// Isolate username, again, because the given sUserId may be the last user touched on the device ...

			string sUserName = sText.Substring(0, nKey);
			sUserName = sUserName.Trim();

			if (!string.IsNullOrEmpty(sUserName))
			{
				this.sUserName = sUserName;
				UserSet userset = new UserSet(GlobalVars);
				userset.Fill();
				sUserId = userset.FindUserGuidByName(sUserName, false);
			}

			if (nSpeed <= 0 || string.IsNullOrEmpty(sUserId))
			{
				StatusLabel_Text = "Use this format for speed: USERNAME SPEED-N";
				InputTextBox_Text = "";

				return true; // handled
			}

			EmployeeLabel_Text = sUserName;

			// Look for running timer and set its value ...

			string sLogId = "";
			TaskSet taskset = new TaskSet(GlobalVars);
			bool bTimerRunning = taskset.QueryTimingTask(sUserId, ref sLogId);

			if (!bTimerRunning) // must be non-zero too
			{
				StatusLabel_Text = "Timer must be running before scanning speed";
				StatusLabel_ForeColor = Color.Red;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bScanError = true;

				return true; // handled
			}

			// The old speed is read but never used: a speed scan always replaces the value.
			double nExisting = Globals.StringToDouble(taskset.GetValue("Speed"));

			taskset.SetValue("Speed", nSpeed.ToString());
			taskset.Update();

			StatusLabel_Text = "Speed set to: " + nSpeed.ToString();
			InputTextBox_Text = "";

			return true; // handled
		}

		private bool CheckCancelTimer(string sText)
		{
			string sNewText = sText;
			sNewText = sNewText.Trim();
			string sLower = sNewText;
			sLower = sLower.ToLower();
			string sKeyword = "canceltimer";
			int nKey = sLower.IndexOf(sKeyword);

			if (nKey < 0)
				return false;

			// This assigns the shared sUserName field directly, unlike the qty and speed handlers,
			// which use a local first.
			sUserName = sText.Substring(0, nKey);
			sUserName = sUserName.Trim();

			if (!string.IsNullOrEmpty(sUserName))
			{
				UserSet userset = new UserSet(GlobalVars);
				userset.Fill();
				sUserId = userset.FindUserGuidByName(sUserName, false);
			}

			if (string.IsNullOrEmpty(sUserId))
			{
				StatusLabel_Text = "Use this format to cancel a timer: USERNAME CANCELTIMER";
				StatusLabel_ForeColor = Color.Red;
				InputTextBox_Text = "";
				bScanError = true;

				return true; // handled
			}

			EmployeeLabel_Text = sUserName;

			// Look for running timer ...

			UserSet user = new BaseDataSet(GlobalVars).GetUserSet(sUserId, false);
			string sLogId = "";
			TaskSet taskset = new TaskSet(GlobalVars);
			bool bTimerRunning = taskset.QueryTimingTask(sUserId, ref sLogId);

			if (!bTimerRunning) // must be non-zero too
			{
				// user comes from a fresh lookup of sUserId. The name shown here depends on that
				// record existing.
				StatusLabel_Text = "Timer not running for " + user.GetName();
				StatusLabel_ForeColor = Color.Red;
				StatusLabel_Visible = true;
				InputTextBox_Text = "";
				bScanError = true;

				return true; // handled
			}

			// The running timer record is deleted rather than stopped, and Clear() then drops the
			// current scan context.
			taskset.DeleteRecord();
			Clear();

			StatusLabel_Text = "Timer canceled for " + user.GetName();
			InputTextBox_Text = "";

			return true; // handled
		}

		private bool CheckScanMultiFields(string sText)
		{
			// Do not process multiple calls that may come back into this method
			// until all scan events are processed...

			if (bProcessMultiFieldScan)
				return false; // not handled

			// If syntax like field1++field2, parse..

			string sSeparator = "++";
			int nLocation = sText.IndexOf(sSeparator);

			if (nLocation < 0)
				return false;

			string[] args = { sSeparator };
			string[] fields = sText.Split(args, StringSplitOptions.None);

			if (fields == null || fields.Length == 0)
				return false; // not handled

			InputTextBox_Text = "";
			bProcessMultiFieldScan = true;

			for (int n = 0; n < fields.Length; n++)
			{
				string sFieldText = fields[n];
				sFieldText = sFieldText.Trim();

				// Parts run in scan order, so "user++job" sets the user before the job is used.
				// Empty parts, such as from "a++", are still passed on.
				ProcessScanBegin(sFieldText);
			}

			bProcessMultiFieldScan = false;

			return true; // handled
		}

		private bool CheckPreviewAttachments(string sText)
		{
			string sNewText = sText;
			sNewText = sNewText.Trim();
			string sLower = sNewText;
			sLower = sLower.ToLower();
			string sKeyProj = "previewprojitems";
			string sKeyTask = "previewtaskitems";
			int nKeyProj = sLower.IndexOf(sKeyProj);
			int nKeyTask = sLower.IndexOf(sKeyTask);

			if (nKeyProj < 0 && nKeyTask < 0)
				return false;

			// If both keywords appear, the project branch wins.
			bool bPreviewProject = nKeyProj >= 0;
			bool bPreviewTask = nKeyTask >= 0;
			InputTextBox_Text = "";	// clear all inputs, this is a reset...
			StatusLabel_Text = sText.Trim();

			if (bPreviewProject)
			{
				ProjectSet proj = new BaseDataSet(GlobalVars).GetProjectSet(sProjectId, false);

				if (proj != null)
				{
					FilePreviewPaths.AddRange(proj.GetAttachmentsAsList());

					// FilePreviewPaths may already hold paths from earlier, so a project with no
					// attachments is only reported when the list is empty as a whole.
					if (FilePreviewPaths.Count == 0)
						Errors.Add("This project has no attachments.\r\n\r\n" + proj.GetName());
				}
				else
				{
					StatusLabel_Text = "Please scan project name first";
					return true; // handled
				}
			}
			else if (bPreviewTask)
			{
				ProjectTaskSet task = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId, false);

				if (task != null)
				{
					FilePreviewPaths.AddRange(task.GetAttachmentsAsList());

					if (FilePreviewPaths.Count == 0)
						Errors.Add("This task has no attachments.\r\n\r\n" + task.GetName());
				}
				else
				{
					StatusLabel_Text = "Please scan task name first";
					return true; // handled
				}
			}

			return true; // handled
		}
		
		private bool CheckDisplayAttachments(string sText)
		{
			string sNewText = sText;
			sNewText = sNewText.Trim();
			string sLower = sNewText;
			sLower = sLower.ToLower();
			string sKeyProj = "displayprojitems";
			string sKeyTask = "displaytaskitems";
			int nKeyProj = sLower.IndexOf(sKeyProj);
			int nKeyTask = sLower.IndexOf(sKeyTask);

			if (nKeyProj < 0 && nKeyTask < 0)
				return false;

			bool bPreviewProject = nKeyProj >= 0;
			bool bPreviewTask = nKeyTask >= 0;
			InputTextBox_Text = "";	// clear all inputs, this is a reset...
			StatusLabel_Text = sText.Trim();

			if (bPreviewProject)
			{
				ProjectSet proj = new BaseDataSet(GlobalVars).GetProjectSet(sProjectId, false);

				if (proj != null)
				{
					// Paths go to ShellExecutePaths to be opened, where the preview handler above
					// uses FilePreviewPaths.
					ShellExecutePaths.AddRange(proj.GetAttachmentsAsList());

					if (ShellExecutePaths.Count == 0)
						Errors.Add("This project has no attachments.\r\n\r\n" + proj.GetName());
				}
				else
				{
					StatusLabel_Text = "Please scan project name first";
					return true; // handled
				}
			}
			else if (bPreviewTask)
			{
				ProjectTaskSet task = new BaseDataSet(GlobalVars).GetProjectTaskSet(sTaskId, false);

				if (task != null)
				{
					ShellExecutePaths.AddRange(task.GetAttachmentsAsList());

					if (ShellExecutePaths.Count == 0)
						Errors.Add("This task has no attachments.\r\n\r\n" + task.GetName());
				}
				else
				{
					StatusLabel_Text = "Please scan task name first";
					return true; // handled
				}
			}
			return true; // handled

		}

		private bool CheckSetAutosplitProject(string sText)
		{
			string sKeyword = "SPLITTIMER";
			string sKeyword1 = "SPLITTIMER-"; // auto split this timer with project named after the dash
			string sKeyword2 = "CLEARSPLITTIMER"; // removes all auto split projects from this timer
			sKeyword1 = sKeyword1.ToLower();
			sKeyword2 = sKeyword2.ToLower();
			string sNewText = sText;
			string sLower = sText.ToLower();
			sLower = sLower.Trim();
			sNewText = sNewText.Trim();
			bool bKey1 = sLower.IndexOf(sKeyword1) == 0;
			// The bare keyword has to match the whole untrimmed text, ignoring case. "SPLITTIMER "
			// with a trailing space matches neither form.
			bool bKey = sText.ToUpper() == sKeyword;
			// CLEARSPLITTIMER is also tested at position 0. It does not start with "splittimer-",
			// so the two prefixes never both match.
			bool bKey2 = sLower.IndexOf(sKeyword2) == 0;

			if (bKey1 || bKey2 || bKey)
			{
				InputTextBox_Text = "";

				if (bKey1)
				{
					sNewText = sNewText.Remove(0, sKeyword1.Length);
					sNewText = sNewText.Trim();
				}

				// Do not allow this command if the timer is not current...

				string sLogId = "";
				// This checks that a timer is running before the record is loaded below.
				// QueryTimingTask's result is not checked again.
				bool bTimerRunning = new TaskSet(GlobalVars).IsTimerRunning(sUserId, ref sLogId, false);

				if (!bTimerRunning)
				{
					StatusLabel_Text = "Timer must be running before scanning: " + sText;
					StatusLabel_ForeColor = Color.Red;
					StatusLabel_Visible = true;
					bScanError = true;

					return true; // handled
				}

				// Get timerlog ...

				string sTimerLogId = "";
				TaskSet taskset = new TaskSet(GlobalVars);
				taskset.QueryTimingTask(sUserId, ref sTimerLogId);

				if (bKey2) // remove list...
				{
					taskset.SetValue("SplitTimelogIDs", ""); // store no projects
					taskset.Update();

					StatusLabel_Text = "All jobs removed from auto-split";

					return true; // handled
				}

				if (bKey) // ask for project...
				{
					Prompt prompt = new Prompt();
					prompt.sTitle = "Add Project";
					prompt.sPrompt = "Please scan a project to add to this timer";
					prompt.UserObject1 = TAG_SPLITPROJ;
					prompt.sValue = "";
					prompt.sField = "";
					prompt.bScanValue = true;
					Prompts.Add(prompt);

					return true; // handled
				}

				// Look for valid project as given (which was set as the new text string above) ...

				ProjectSet proj = new ProjectSet(GlobalVars);
				proj.QueryByNameOrCode(sNewText);

				if (!proj.HasRecord())
				{
					// The keyword shown in this message differs from the one this handler parses.
					StatusLabel_Text = sNewText + " is not a valid project name. Please scan SPLITPROJ-projectname";

					return true; // handled
				}

				string sProjId = proj.GetGUID();

				// Adding the same project twice is expected to be handled by AddSplitTimelogIDs
				// itself.
				taskset.AddSplitTimelogIDs(sProjId); // will find uniqueness...
				taskset.Update();

				StatusLabel_Text = "Job added to auto-split: " + proj.GetName();

				return true; // handled
			}

			return false;
		}
	}
}
