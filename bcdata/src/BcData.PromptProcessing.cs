/*
 * Turns answered scan prompts into database changes and status messages for BcData. Most Process
 * methods read the Prompts list, select prompts by the tag string in UserObject1, and look up
 * inventory, tool, project or timelog records by name, code or GUID. They then apply the change
 * and report through StatusLabel_Text and related UI fields. Several inventory paths end in
 * ProcessInventoryScan, which adjusts stock and can add an expense, and the timer paths copy
 * entered prompt values onto the affected timelog. Instance fields such as sToolControlId,
 * sUserId, sProjectId and ScanInventorySet are shared and overwritten across methods, and Clear
 * resets most of them along with Prompts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using cysafen;

namespace bcdata
	{
	public partial class BcData
		{
		/// <summary>
		/// Writes each entered prompt's field/value pair onto the timelog with the given id. Only
		/// prompts whose UserObject1 holds a TaskSet take part; that object just marks the prompt,
		/// and the record written is a fresh TaskSet queried by sSaveToTimelogId. A null or empty
		/// prompt list writes nothing.
		/// </summary>
		private void SaveTimelogUserPromptInput(string sSaveToTimelogId)
			{
			if(Prompts == null || Prompts.Count == 0) return;

			for(int i = 0; i < Prompts.Count; i++)
				{
				cysafen.Prompt Prompt = (cysafen.Prompt)Prompts[i];
				if(!Prompt.bValueEntered) continue;
				if(Prompt.UserObject1 != null && Prompt.UserObject1 is TaskSet)
					{
					TaskSet TaskSet = new TaskSet(GlobalVars);
					// The value is saved only when the lookup reports exactly one match (a result
					// of 1); any other result skips this prompt silently.
					if(TaskSet.QueryById(sSaveToTimelogId) == 1)
						{
						SaveTimelogValue(TaskSet, Prompt.sField, Prompt.sValue);
						}
					}
				}
			}

		/// <summary>
		/// Flushes the queued NewPropertyValues onto the current timelog (sTimelogId) through
		/// SaveTimelogValue.
		/// </summary>
		public void SaveNewPropertyValuesInput()
			{
			if(NewPropertyValues == null) return;
			if(String.IsNullOrEmpty(sTimelogId)) return;
			TaskSet Tlog = new TaskSet(GlobalVars);
			// With no id or no matching timelog the method returns early and the queue is kept, so
			// a later call can still write it.
			if(Tlog.QueryById(sTimelogId) != 1) return;
			foreach(RecordsetPropertyValue Rpv in NewPropertyValues)
				{
				SaveTimelogValue(Tlog, Rpv.sProperty, Rpv.sValue);
				}
			// Replacing the list after writing keeps the same values from being written again on
			// the next call.
			NewPropertyValues = new List<RecordsetPropertyValue>();
			}

		/// <summary>
		/// Copies the configured default texts, location and device onto the current timelog. Only
		/// non-empty defaults overwrite a column; an empty default leaves the stored value as it
		/// is.
		/// </summary>
		private void SaveDefaultValues()
			{
			if(String.IsNullOrEmpty(sTimelogId)) return;
			TaskSet TaskSet = new TaskSet(GlobalVars);
			if(TaskSet.QueryById(sTimelogId) != 1) return;

			if(!String.IsNullOrEmpty(sDefaultText1)) TaskSet.SetValue("UserText1", sDefaultText1);
			if(!String.IsNullOrEmpty(sDefaultText2)) TaskSet.SetValue("UserText2", sDefaultText2);
			if(!String.IsNullOrEmpty(sDefaultText3)) TaskSet.SetValue("UserText3", sDefaultText3);
			if(!String.IsNullOrEmpty(sDefaultLocation)) TaskSet.SetValue("Location", sDefaultLocation);
			if(!String.IsNullOrEmpty(sDefaultDevice)) TaskSet.SetValue("Device", sDefaultDevice);
			// Update runs even when no default was set.
			TaskSet.Update();
			}

		/// <summary>
		/// Handles a pending scanned inventory item held in ScanInventorySet, using the quantity
		/// typed into its prompt and action 1.
		/// </summary>
		private void ProcessInventoryScan()
			{
			if(ScanInventorySet == null) return;

			// The input box is emptied and the UI refreshed before the stock change, so the next
			// scan starts from a blank field.
			InputTextBox_Text = "";

			UpdateUIScanValues();

			// FindInventoryQtyPromptValue is given sToolControlId, so it must already hold this
			// item's GUID for a typed quantity to be found; otherwise dPromptQty is used.
			double dQty = FindInventoryQtyPromptValue(sToolControlId);

			ProcessInventoryScan(ScanInventorySet, dQty, 1, false);

			// Dropping the pending item means one scan is applied once; a repeated call returns at
			// the null check above.
			ScanInventorySet = null;
			}

		/// <summary>
		/// Adjusts stock for one item and sets the status text; dAdd is signed (negative removes
		/// stock) and nAction is passed through to AdjustQtyInStock. Overwrites sToolControlId with
		/// the item's GUID, and may overwrite the project, subproject, client, category and user
		/// fields that the expense step reads.
		/// </summary>
		private void ProcessInventoryScan(InventorySet ProcessInventorySet, double dAdd, int nAction, bool bScrap = false)
			{
			string sInventoryName = ProcessInventorySet.GetValue("Name");
			sToolControlId = ProcessInventorySet.GetValue("GUID");

			bool bCreateNewExpense = Globals.StringToBool(ProcessInventorySet.GetValue("CreateNewExpense"));
			// The running-timer rule applies only to removals (dAdd below zero) of items flagged
			// RequireTimerForScan; additions skip it.
			if(Globals.StringToBool(ProcessInventorySet.GetValue("RequireTimerForScan")) == true && dAdd < 0)
				{
				// first make sure this scanner user has a timer running so we can automate expenses
				string sErr = "";
				TaskSet T = new TaskSet(GlobalVars);
				bool bFoundTiming = T.QueryTimingTask(sUserId, ref sErr);
				if(bFoundTiming == false)
					{
					dPromptQty = -1; // mainly used for bDataChanged flag it should not stay at zero or not change in this case
					StatusLabel_Text = "Timer must be running for before scanning " + sInventoryName;
					StatusLabel_ForeColor = Color.Red;
					StatusLabel_Visible = true;
					InputTextBox_Text = "";
					bScanError = true;
					return;
					}
				// The running timer's project, subproject, client and category replace the current
				// ones, so an expense added below is charged to what the user is timing.
				sProjectId = T.GetProjectId();
				sSubprojectId = T.GetSubprojectId();
				sClientId = T.GetClientId();
				sCategoryId = T.GetCategoryId();
				}
			InventorySet Inv = new InventorySet(GlobalVars);
			Inv.AdjustQtyInStock(sToolControlId, dAdd, nAction);

			// Message choice: scrap wins over everything; actions 1 and 2 follow the sign, so
			// action 2 with dAdd -5 gives "X subtracted from inventory"; action 3 is a BOM build;
			// any other action keeps "Inventory updated".
			string sStatus = "Inventory updated";
			if(bScrap)
				{
				sStatus = String.Format("{0} scrapped", sInventoryName);
				}
			else if(nAction == 1 || nAction == 2)
				{
				if(dAdd > 0)
					sStatus = String.Format("{0} added to inventory", sInventoryName);
				else
					sStatus = String.Format("{0} subtracted from inventory", sInventoryName);
				}
			else if(nAction == 3)
				{
				sStatus = String.Format("BOM inventory build: {0}", sInventoryName);
				}

			StatusLabel_Text = sStatus;
			// sStatusLabel starts as the inventory status and is passed by ref, so CheckAddExpense can
			// change the message shown on the next line.
			string sStatusLabel = sStatus;


			if(bCreateNewExpense == true)
				{
				// An expense needs a user, so with none set the first admin found is used.
				if(String.IsNullOrEmpty(sUserId))
					{
					UserSet U = new UserSet(GlobalVars);
					U.Fill();
					sUserId = U.GetFirstAdmin();
					}
				if(string.IsNullOrEmpty(sCategoryId))
					{
					sCategoryId = (new CategorySet(GlobalVars)).QueryDefaultCategoryId();
					}
				ExpenseTypeSet ETSet = new ExpenseTypeSet(GlobalVars);
				ETSet.Fill();
				// The expense type is looked up by name, "Scrap" for scrapped items and
				// "Inventory" otherwise.
				string sExpenseTypeId = ETSet.GetExpenseTypeIdByName(bScrap ? "Scrap" : "Inventory", true);
				(new InventorySet(GlobalVars)).CheckAddExpense(sToolControlId, dAdd, sUserId, sProjectId, sSubprojectId, sClientId, sWorkOrderId, sCategoryId, sExpenseTypeId, bScrap ? "Expense added (scrap)" : "Expense added", ref sStatusLabel, bScrap);
				}
			// Shows whatever CheckAddExpense left in sStatusLabel, or the inventory message
			// unchanged when no expense was attempted.
			StatusLabel_Text = sStatusLabel;
			}

		/// <summary>
		/// Returns the quantity from the first entered prompt bound to the inventory item with this
		/// GUID (compared case-insensitively), negated so a typed 3 becomes -3 and removes three
		/// from stock.
		/// </summary>
		private double FindInventoryQtyPromptValue(string sFindInventoryId)
			{
			if(Prompts == null || Prompts.Count == 0)
				{
				// With no prompts, or no matching prompt below, the last dPromptQty stands in for
				// the typed quantity.
				return dPromptQty;
				}

			for(int i = 0; i < Prompts.Count; i++)
				{
				cysafen.Prompt Prompt = (cysafen.Prompt)Prompts[i];
				if(!Prompt.bValueEntered) continue;

				if(Prompt.UserObject1 != null && Prompt.UserObject1 is InventorySet)
					{
					InventorySet I = (InventorySet)Prompt.UserObject1;
					string sID = I.GetValue("GUID");
					if(String.Compare(sID, sFindInventoryId, true) == 0)
						{
						return -Globals.StringToDouble(Prompt.sValue);
						}
					}
				}
			return dPromptQty;
			}

		/// <summary>
		/// Runs the add/subtract/build/scrap prompt sequence: reads item and quantity, normalises
		/// the sign for the action, resolves the item, then hands off to ProcessInventoryScan.
		/// </summary>
		void ProcessInventoryAddSubBuild()
			{
			string sInventory = "";
			double dQty = 0;
			int nAction = 1;
			if(!GetInventoryAddSubBuildPrompts(out sInventory, out dQty, out nAction))
				{
				Clear();
				ScanInventorySet = null;
				InputTextBox_Text = "";
				return;
				}

			// Action 4 means scrap and is carried out as action 2 with a negative quantity.
			bool bScrap = (nAction == 4);
			if(bScrap)
				nAction = 2;
			// Sign rules, quantity 5: scrap gives -5 (so -5 typed also gives -5); action 1 keeps
			// 5; actions 2 and 3 give -5.
			if(bScrap)
				dQty = -Math.Abs(dQty);
			else if(nAction != 1)
				dQty = -dQty;

			ScanInventorySet = new InventorySet(GlobalVars);
			int nFound = ScanInventorySet.QueryByNameOrCode(sInventory);
			// Each rejection clears the scan state and the pending item so no partial state
			// survives into the next scan.
			if(nFound == 0)
				{
				Clear();
				ScanInventorySet = null;
				StatusLabel_Text = "'" + sInventory + "' is not  a valid inventory name or SKU";
				InputTextBox_Text = "";
				}
			else if(nFound > 1)
				{
				Clear();
				ScanInventorySet = null;
				StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sInventory;
				InputTextBox_Text = "";
				}
			else if(dQty == 0d)
				{
				Clear();
				ScanInventorySet = null;
				StatusLabel_Text = "Inventory quantity may not be zero. Scan a value greater than zero.";
				InputTextBox_Text = "";
				}
			else
				{
				ProcessInventoryScan(ScanInventorySet, dQty, nAction, bScrap);
				// The pending item is released once processed.
				ScanInventorySet = null;
				}
			}

		/// <summary>
		/// Reads the values of entered prompts tagged TAG_INV_ADD_SUB_BUILD in list order: the
		/// first gives the item name or SKU, the second the quantity, and further tagged prompts
		/// supply no value. Prompts not yet answered are skipped and do not advance the position.
		/// </summary>
		bool GetInventoryAddSubBuildPrompts(out string sInventory, out double dQty, out int nAction)
			{
			sInventory = "";
			dQty = 0;
			nAction = 1;
			int nChecked = 0;
			for(int i = 0; i < Prompts.Count; i++)
				{
				cysafen.Prompt Prompt = (cysafen.Prompt)Prompts[i];
				if(!Prompt.bValueEntered) continue;

				if(Prompt.UserObject1 != null && Prompt.UserObject1 is string)
					{
					string sModule = (string)Prompt.UserObject1;
					if(sModule == TAG_INV_ADD_SUB_BUILD)
						{
						switch(nChecked)
							{
							case 0:
								sInventory = Prompt.sValue.Trim();
								break;
							case 1:
								dQty = Globals.StringToDouble(Prompt.sValue);
								break;
							}

						// The action comes from UserObject2 when it holds an integer type; because
						// every tagged prompt is checked, the last one carrying an integer
						// decides. Without one the action stays 1.
						if(Prompt.UserObject2 is int || Prompt.UserObject2 is short || Prompt.UserObject2 is Int32 || Prompt.UserObject2 is Int64)
							nAction = Convert.ToInt32(Prompt.UserObject2);
						nChecked++;
						}
					}
				}
			return true;
			}

		/// <summary>
		/// Handles a single inventory prompt whose answer is the item name or SKU and whose
		/// dQtyEntered is the quantity; an empty name or zero quantity returns without any message.
		/// </summary>
		void ProcessInventoryPrompt(cysafen.Prompt Prompt)
			{
			if(Prompt == null) return;
			if(!Prompt.bValueEntered) return;

			string sInventory = Prompt.sValue;
			double dQty = Prompt.dQtyEntered;
			if(String.IsNullOrEmpty(sInventory)) return;
			if(dQty == 0) return;

			InventorySet Inventory = new InventorySet(GlobalVars);
			int nFound = Inventory.QueryByNameOrCode(sInventory);
			if(nFound == 0)
				{
				StatusLabel_Text = "'" + sInventory + "' is not  a valid inventory name or SKU";
				}
			else if(nFound > 1)
				{
				StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sInventory;
				}
			else
				ProcessInventoryScan(Inventory, -dQty, 1);
			}

		/// <summary>
		/// Runs the tool check-in/check-out prompt sequence: reads the tool name and action,
		/// resolves the tool, then applies the action through ProcessToolControlCheckInOutScan.
		/// </summary>
		void ProcessToolControlCheckInOut()
			{
			string sToolName = "";
			int nAction = 1;
			if(!GetToolControlCheckInOutPrompts(out sToolName, out nAction))
				{
				Clear();
				ScanToolControlSet = null;
				InputTextBox_Text = "";
				return;
				}
			ScanToolControlSet = new ToolControlSet(GlobalVars);
			string sToolId = ScanToolControlSet.QueryByNameOrCode(sToolName);
			// QueryByNameOrCode returns the tool id, and an empty id means no tool matched.
			if(String.IsNullOrEmpty(sToolId))
				{
				Clear();
				ScanToolControlSet = null;
				StatusLabel_Text = "'" + sToolName + "' is not  a valid tool name or SKU";
				StatusLabel_ForeColor = Color.Red;
				InputTextBox_Text = "";
				return;
				}
			ProcessToolControlCheckInOutScan(ScanToolControlSet, nAction);
			ScanToolControlSet = null;
			}

		/// <summary>
		/// Takes the tool name from the first entered prompt tagged TAG_TOOL_CHECKINOUT; the action
		/// comes from the last tagged prompt whose UserObject2 holds an integer, defaulting to 1.
		/// </summary>
		bool GetToolControlCheckInOutPrompts(out string sToolName, out int nAction)
			{
			sToolName = "";
			nAction = 1;
			int nChecked = 0;
			for(int i = 0; i < Prompts.Count; i++)
				{
				cysafen.Prompt Prompt = (cysafen.Prompt)Prompts[i];
				if(!Prompt.bValueEntered) continue;

				if(Prompt.UserObject1 != null && Prompt.UserObject1 is string)
					{
					string sModule = (string)Prompt.UserObject1;
					if(sModule == TAG_TOOL_CHECKINOUT)
						{
						switch(nChecked)
							{
							case 0:
								sToolName = Prompt.sValue.Trim();
								break;
							}

						if(Prompt.UserObject2 is int || Prompt.UserObject2 is short || Prompt.UserObject2 is Int32 || Prompt.UserObject2 is Int64)
							nAction = Convert.ToInt32(Prompt.UserObject2);
						nChecked++;
						}
					}
				}
			return true;
			}

		/// <summary>
		/// Checks the tool out (action 1) or in (action 2) for sUserId. Both sToolControlId and
		/// sToolId are set to the tool's GUID, and any other action changes nothing and just shows
		/// the tool's status.
		/// </summary>
		void ProcessToolControlCheckInOutScan(ToolControlSet ProcessToolControlSet, int nAction)
			{
			string sToolControlName = ProcessToolControlSet.GetValue("Name");
			sToolControlId = ProcessToolControlSet.GetValue("GUID");
			sToolId = sToolControlId;

			string sErr = "";
			if(nAction == 1)
				ProcessToolControlSet.CheckOut(sUserId, sToolControlId, out sErr);
			else if(nAction == 2)
				ProcessToolControlSet.CheckIn(sUserId, sToolControlId, out sErr);

			// A non-empty error text from CheckOut or CheckIn is shown in red in place of the
			// status.
			if(!String.IsNullOrEmpty(sErr))
				{
				StatusLabel_Text = sErr;
				StatusLabel_ForeColor = Color.Red;
				}
			else
				{
				string sStatus = ProcessToolControlSet.GetStatus(sToolId);
				StatusLabel_Text = sStatus;
				}
			}

		/// <summary>
		/// Applies a stock-by-location operation chosen by the operation string in the first
		/// prompt's UserObject2. Prompt layout: [0] item name or SKU, [1] location, then [2]
		/// quantity for add, subtract and set, or [2] destination and [3] quantity for move; delete
		/// uses only [0] and [1].
		/// </summary>
		void ProcessInventoryLocation()
			{
			if(Prompts == null) return;
			if(Prompts.Count == 0) return;

			int nPromptCount = Prompts.Count;
			// The first prompt must carry TAG_INV_LOC; otherwise another handler owns this prompt
			// list and nothing happens.
			string sTag = (string)((cysafen.Prompt)Prompts[0]).UserObject1;
			bool bFound = (sTag == TAG_INV_LOC);
			if(!bFound) return;

			string sOperation = (string)((cysafen.Prompt)Prompts[0]).UserObject2;
			string INV_ADD_LOC = "INV-ADD-LOC";
			string INV_SUB_LOC = "INV-SUB-LOC";
			string INV_SET_LOC = "INV-SET-LOC";
			string INV_MOV_LOC = "INV-MOV-LOC";
			string INV_DEL_LOC = "INV-DEL-LOC";
			bool bAdd = (sOperation == INV_ADD_LOC);
			bool bSub = (sOperation == INV_SUB_LOC);
			bool bSet = (sOperation == INV_SET_LOC);
			bool bMov = (sOperation == INV_MOV_LOC);
			bool bDel = (sOperation == INV_DEL_LOC);

			// The prompt count has to equal the operation's layout exactly; 3 for add, subtract
			// and set, 4 for move and 2 for delete.
			if(bAdd && (nPromptCount != 3))
				{
				StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 3 prompts";
				StatusLabel_ForeColor = Color.Red;
				}
			else if(bSub && (nPromptCount != 3))
				{
				StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 3 prompts";
				StatusLabel_ForeColor = Color.Red;
				}
			else if(bSet && (nPromptCount != 3))
				{
				StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 3 prompts";
				StatusLabel_ForeColor = Color.Red;
				}
			else if(bMov && (nPromptCount != 4))
				{
				StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 4 prompts";
				StatusLabel_ForeColor = Color.Red;
				}
			else if(bDel && (nPromptCount != 2))
				{
				StatusLabel_Text = "There were not enough prompts for this operation.\r\nExpected 2 prompts";
				StatusLabel_ForeColor = Color.Red;
				}
			else
				{
				// sInventoryName and sToolControlId are instance fields, so they are overwritten
				// here even when the lookup below fails.
				sInventoryName = ((cysafen.Prompt)Prompts[0]).sValue.Trim();
				InventorySet Inventory = new InventorySet(GlobalVars);
				int nFoundInvCount = Inventory.QueryByNameOrCode(sInventoryName);
				sToolControlId = Inventory.GetGUID();
				// Exactly one match is required; both zero and several matches get the same
				// message.
				if(nFoundInvCount != 1)
					{
					StatusLabel_Text = "There is no inventory item by this name!";
					StatusLabel_ForeColor = Color.Red;
					}
				else
					{
					string sInvLoc = ((cysafen.Prompt)Prompts[1]).sValue.Trim();
					InventoryLocationSet InventoryLocationSet = new InventoryLocationSet(GlobalVars);
					InventoryLocationSet.QueryByLocation(sToolControlId, sInvLoc, true);
					if(!InventoryLocationSet.HasRecord())
						{
						StatusLabel_Text = "A location could not be found or created for: '" + sInventoryName + "', '" + sInvLoc + "'";
						StatusLabel_ForeColor = Color.Red;
						}
					else
						{
						if(bAdd)
							{
							string sQty = ((cysafen.Prompt)Prompts[2]).sValue.Trim();
							// Each quantity change is saved on the location before
							// UpdateQtyInStockFromLocations runs, so the item's stock is rebuilt
							// from the stored location totals.
							InventoryLocationSet.AddQty(sQty);
							InventoryLocationSet.Update();
							Inventory.UpdateQtyInStockFromLocations();
							StatusLabel_Text = "Qty: " + sQty + " added to '" + sInventoryName + "' at '" + sInvLoc + "'";
							}
						else if(bSub)
							{
							string sQty = ((cysafen.Prompt)Prompts[2]).sValue.Trim();
							InventoryLocationSet.SubQty(sQty);
							InventoryLocationSet.Update();
							Inventory.UpdateQtyInStockFromLocations();
							StatusLabel_Text = "Qty: " + sQty + " deducted from '" + sInventoryName + "' at '" + sInvLoc + "'";
							}
						else if(bSet)
							{
							string sQty = ((cysafen.Prompt)Prompts[2]).sValue.Trim();
							InventoryLocationSet.SetQty(sQty);
							InventoryLocationSet.Update();
							Inventory.UpdateQtyInStockFromLocations();
							StatusLabel_Text = "Qty: " + sQty + " set for '" + sInventoryName + "' at '" + sInvLoc + "'";
							}
						else if(bMov)
							{
							string sLocTo = ((cysafen.Prompt)Prompts[2]).sValue.Trim();
							string sMoveQty = ((cysafen.Prompt)Prompts[3]).sValue;
							InventoryLocationSet InventoryLocationSetTo = new InventoryLocationSet(GlobalVars);
							InventoryLocationSetTo.QueryByLocation(sToolControlId, sLocTo, true);
							// The destination must resolve to exactly one record, a stricter check
							// than HasRecord on the source.
							if(!InventoryLocationSetTo.HasOneRecord())
								{
								StatusLabel_Text = "A location could not be found or created for: " + sInventoryName;
								StatusLabel_ForeColor = Color.Red;
								}
							else if(String.Compare(sInvLoc, sLocTo, true) == 0)
								{
								StatusLabel_Text = "Oops, the locations are the same: " + sInvLoc;
								StatusLabel_ForeColor = Color.Red;
								}
							else
								{
								// The quantity leaves the source and reaches the destination as
								// two separate saves, and stock is recomputed once after both.
								InventoryLocationSet.SubQty(sMoveQty);
								InventoryLocationSet.Update();
								InventoryLocationSetTo.AddQty(sMoveQty);
								InventoryLocationSetTo.Update();
								Inventory.UpdateQtyInStockFromLocations();
								StatusLabel_Text = "Qty: " + sMoveQty + " moved from '" + sInvLoc + "' to '" + sLocTo + "'";
								}
							}
						else if(bDel)
							{
							InventoryLocationSet.DeleteRecord();
							Inventory.UpdateQtyInStockFromLocations();
							StatusLabel_Text = "Inventory location deleted: '" + sInvLoc + "'";
							}
						else
							{
							// Reached when the operation string matches none of the five known
							// operations.
							StatusLabel_Text = "Something went wrong with: " + sInventoryName;
							StatusLabel_ForeColor = Color.Red;
							}
						}
					}
				}
			}

		/// <summary>
		/// Starts BOM construction for the item named by a TAG_INV_CONSTRUCT prompt, creating the
		/// item when no match exists. Sets bConstructInventoryBom, clears bCheckInventoryBom and
		/// keeps the item GUID in sConstructInventoryBomId.
		/// </summary>
		void ProcessConstructInventoryBom(cysafen.Prompt Prompt)
			{
			if(Prompt == null) return;
			if(String.IsNullOrEmpty(Prompt.sValue)) return;
			if(String.IsNullOrEmpty(Prompt.sValue.Trim())) return;
			string sTag = Prompt.UserObject1 as string;
			bool bFound = (sTag == TAG_INV_CONSTRUCT);
			if(!bFound) return;

			string sInventory = Prompt.sValue.Trim();
			if(String.IsNullOrEmpty(sInventory)) return;

			InventorySet Inventory = new InventorySet(GlobalVars);
			int nFound = Inventory.QueryByNameOrCode(sInventory);
			// A new item gets the typed text as both name and SKU and is filed in the "Boms"
			// folder.
			if(nFound == 0)
				{
				// create inventory for the BOM
				string sID = Inventory.CreateRecord();

				// If no record id comes back, the method stops before any construct state is set.
				if(String.IsNullOrEmpty(sID)) return;
				Inventory.SetName(sInventory);
				Inventory.SetValue("SKU", sInventory);
				Inventory.SetValue("Folder", "Boms");
				Inventory.Update();
				}
			else if(nFound > 1)
				{
				StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sInventory;
				return;
				}
			// Construct mode and check mode are exclusive: setting one clears the other, here and
			// in ProcessCheckInventoryBom.
			bConstructInventoryBom = true;
			bCheckInventoryBom = false;
			sConstructInventoryBomId = Inventory.GetGUID();
			StatusLabel_Text = "Building inventory BOM: " + sInventory;
			}

		/// <summary>
		/// Shows stock for the item named by an entered TAG_INV_QTY prompt, e.g. "Widget: 12.50 in
		/// stock" followed by its location text when there is any. Lookup failures set bScanError
		/// and a red message.
		/// </summary>
		void ProcessInventoryQty(cysafen.Prompt Prompt)
			{
			if(Prompt == null) return;
			if(!Prompt.bValueEntered) return;
			if(String.IsNullOrEmpty(Prompt.sValue)) return;
			if(String.IsNullOrEmpty(Prompt.sValue.Trim())) return;
			string sTag = Prompt.UserObject1 as string;
			bool bFound = (sTag == TAG_INV_QTY);
			if(!bFound) return;

			string sInventory = Prompt.sValue.Trim();
			InventorySet Inventory = new InventorySet(GlobalVars);
			int nFound = Inventory.QueryByNameOrCode(sInventory);
			if(nFound == 0)
				{
				StatusLabel_Text = "'" + sInventory + "' is not a valid inventory name or SKU";
				StatusLabel_ForeColor = Color.Red;
				bScanError = true;
				}
			else if(nFound > 1)
				{
				StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sInventory;
				StatusLabel_ForeColor = Color.Red;
				bScanError = true;
				}
			else
				{
				string sStatus = Inventory.GetName() + ": " + Inventory.GetQtyInStock().ToString("F2") + " in stock";
				string sLocs = Inventory.BuildStockLocationText();
				if(!string.IsNullOrEmpty(sLocs))
					sStatus = sStatus + ". " + sLocs;
				StatusLabel_Text = sStatus;
				}
			}

		/// <summary>
		/// Puts the session into BOM check mode for an existing item from a TAG_INV_CHECK prompt.
		/// Unlike construction it never creates the item, and an unknown or ambiguous name sets
		/// bScanError.
		/// </summary>
		void ProcessCheckInventoryBom(cysafen.Prompt Prompt)
			{
			if(Prompt == null) return;
			if(String.IsNullOrEmpty(Prompt.sValue)) return;
			if(String.IsNullOrEmpty(Prompt.sValue.Trim())) return;
			string sTag = Prompt.UserObject1 as string;
			bool bFound = (sTag == TAG_INV_CHECK);
			if(!bFound) return;

			string sInventory = Prompt.sValue.Trim();
			if(String.IsNullOrEmpty(sInventory)) return;

			InventorySet Inventory = new InventorySet(GlobalVars);
			int nFound = Inventory.QueryByNameOrCode(sInventory);
			if(nFound == 0)
				{
				// inventory does not exist
				StatusLabel_Text = "Inventory BOM does not exist: " + sInventory;
				StatusLabel_ForeColor = Color.Red;
				bScanError = true;
				}
			else if(nFound > 1)
				{
				StatusLabel_Text = "Multiple inventory items with this name or SKU: " + sInventory;
				StatusLabel_ForeColor = Color.Red;
				bScanError = true;
				}
			else
				{
				bConstructInventoryBom = false;
				bCheckInventoryBom = true;
				sConstructInventoryBomId = Inventory.GetGUID();
				StatusLabel_Text = "Checking inventory BOM: " + sInventory;
				}
			}

		/// <summary>
		/// Adds the project named in the first prompt to the user's running timer for
		/// auto-splitting, provided that prompt is tagged TAG_SPLITPROJ.
		/// </summary>
		void ProcessSplitProjectTimer()
			{
			if(Prompts == null) return;
			if(Prompts.Count == 0) return;

			int nPromptCount = Prompts.Count;
			string sTag = (string)((cysafen.Prompt)Prompts[0]).UserObject1;
			bool bFound = (sTag == TAG_SPLITPROJ);
			if(!bFound) return;

			string sProjectName = ((cysafen.Prompt)Prompts[0]).sValue;
			if(String.IsNullOrEmpty(sProjectName)) return;
			sProjectName = sProjectName.Trim();
			if(String.IsNullOrEmpty(sProjectName)) return;

			string sErr = "";
			TaskSet TS = new TaskSet(GlobalVars);
			// With no running timer there is nothing to add the split to.
			if(!TS.QueryTimingTask(sUserId, ref sErr))
				{
				StatusLabel_Text = "There is no running timer to split.";
				return;
				}

			// The project is resolved only after a running timer is confirmed, so a missing timer
			// is reported first.
			ProjectSet Project = new ProjectSet(GlobalVars);
			Project.QueryByNameOrCode(sProjectName);
			if(!Project.HasRecord())
				{
				StatusLabel_Text = "'" + sProjectName + "' is not a valid project name. Please try again.";
				return;
				}
			string sProjectId = Project.GetGUID();

			// The project's GUID is added to the running timelog's split list and saved with
			// Update.
			TS.AddSplitTimelogIDs(sProjectId);
			TS.Update();
			StatusLabel_Text = "Job added to auto-split: " + Project.GetName();
			}

		/// <summary>
		/// Stops this user's running timers on the project named in the first TAG_ENDTIMERBYPROJ
		/// prompt and saves entered prompt values onto the timelog found first.
		/// </summary>
		void ProcessEndTimerByProject()
			{
			if(Prompts == null) return;
			if(Prompts.Count == 0) return;

			int nPromptCount = Prompts.Count;
			string sTag = ((cysafen.Prompt)Prompts[0]).UserObject1 as string;
			if(String.IsNullOrEmpty(sTag)) return;

			bool bFound = (sTag == TAG_ENDTIMERBYPROJ);
			if(!bFound) return;

			// bEndTimer is reset as soon as the tag matches, so it stays false on every later
			// return, including the failure ones.
			bEndTimer = false;
			string sProjectName = ((cysafen.Prompt)Prompts[0]).sValue;
			if(String.IsNullOrEmpty(sProjectName)) return;
			sProjectName = sProjectName.Trim();
			if(String.IsNullOrEmpty(sProjectName)) return;

			ProjectSet Project = new ProjectSet(GlobalVars);
			Project.QueryByNameOrCode(sProjectName);
			if(!Project.HasRecord())
				{
				StatusLabel_Text = "'" + sProjectName + "' is not a valid project name. Please try again.";
				return;
				}
			string sProjectId = Project.GetGUID();

			TaskSet TS = new TaskSet(GlobalVars);
			int nRunning = TS.QueryRunningTimersByValues(sUserId, sProjectId, "");
			if(nRunning == 0)
				{
				StatusLabel_Text = "There is no timer for project: '" + sProjectName + "'";
				return;
				}

			// The GUID is taken from the record the running-timer query returned before the stop
			// call.
			string sTimeLogId = TS.GetValue("GUID");
			if(String.IsNullOrEmpty(sTimeLogId))
				{
				StatusLabel_Text = "There is no timer for project: '" + sProjectName + "'";
				return;
				}

			string sErr = "";
			TaskSet TS2 = new TaskSet(GlobalVars);
			// StopAllTimersByValues may stop more than one timer, yet prompt values are written
			// only to the single timelog captured above.
			TS2.StopAllTimersByValues(sUserId, sProjectId, "", out sErr);
			SaveTimelogUserPromptInput(sTimeLogId);

			StatusLabel_Text = "Timer ended for: " + Project.GetName();
			}

		/// <summary>
		/// Reports whether the first prompt carries TAG_ENDTIMERBYPROJ, with the same tag test as
		/// ProcessEndTimerByProject but no side effects.
		/// </summary>
		bool CheckHasEndTimerByProject()
			{
			if(Prompts == null) return false;
			if(Prompts.Count == 0) return false;

			int nPromptCount = Prompts.Count;
			string sTag = ((cysafen.Prompt)Prompts[0]).UserObject1 as string;
			if(String.IsNullOrEmpty(sTag)) return false;

			bool bFound = (sTag == TAG_ENDTIMERBYPROJ);
			return bFound;
			}

		/// <summary>
		/// Resolves the project named in the first TAG_JOBSTATUS prompt and queues its status
		/// summary on MessageBoxAlerts instead of the status label.
		/// </summary>
		void ProcessJobStatusPrompt()
			{
			if(Prompts == null) return;
			if(Prompts.Count == 0) return;

			string sTag = ((cysafen.Prompt)Prompts[0]).UserObject1 as string;
			if(String.IsNullOrEmpty(sTag)) return;
			if(sTag != TAG_JOBSTATUS) return;

			string sProjectName = ((cysafen.Prompt)Prompts[0]).sValue;
			if(String.IsNullOrEmpty(sProjectName)) return;
			sProjectName = sProjectName.Trim();
			if(String.IsNullOrEmpty(sProjectName)) return;

			ProjectSet Project = new ProjectSet(GlobalVars);
			Project.QueryByNameOrCode(sProjectName);
			if(!Project.HasRecord())
				{
				StatusLabel_Text = "'" + sProjectName + "' is not a valid project name. Please try again.";
				return;
				}

			cysafen.MessageAlert MsgAlert = BuildJobStatusMessageAlert(Project);
			MessageBoxAlerts.Add(MsgAlert);
			}

		/// <summary>
		/// Reports whether the first prompt carries TAG_JOBSTATUS, using the same tag test as
		/// ProcessJobStatusPrompt.
		/// </summary>
		bool CheckHasJobStatusPrompt()
			{
			if(Prompts == null) return false;
			if(Prompts.Count == 0) return false;

			string sTag = ((cysafen.Prompt)Prompts[0]).UserObject1 as string;
			if(String.IsNullOrEmpty(sTag)) return false;
			bool bFound = (sTag == TAG_JOBSTATUS);
			return bFound;
			}

		/// <summary>
		/// Builds an OK-only alert titled with the project name. It lists creation date, hours
		/// logged, percent complete, start, finish, status and the number of running timers on the
		/// project.
		/// </summary>
		cysafen.MessageAlert BuildJobStatusMessageAlert(ProjectSet ProjectSet)
			{
			string sProjectId = ProjectSet.GetGUID();
			string sProjectName = ProjectSet.GetName();
			string sMessage = "";
			DateTime dtCreated = ProjectSet.GetValueAsDateTime("Created");
			// Dates before 1970 count as unset, so an unset DateTime (year 1) shows as
			// "(unknown)".
			if(dtCreated.Year >= 1970)
				sMessage += "Created: " + dtCreated.ToShortDateString();
			else
				sMessage += "Created: (unknown)";

			TaskSet Tasks = new TaskSet(GlobalVars);
			// Only the project id is passed as a filter; the date arguments are left at
			// default(DateTime).
			double dTotalHours = Tasks.QueryTotalByDbColumn("Tasks.Duration", default(DateTime), default(DateTime), "", sProjectId, "", "", "", "", "");
			sMessage += "\r\nTotal hours logged: " + dTotalHours.ToString("F2");

			int nPctComplete = ProjectSet.GetPercentComplete();
			sMessage += "\r\nPercent complete: " + nPctComplete.ToString() + "%";

			string sStartDate = ProjectSet.GetStartDateAsString(true);
			DateTime dStart = ProjectSet.GetFinishDate();
			// Finish is omitted when its date falls before 1970; Start is omitted when its text is
			// empty.
			string sFinish = (dStart.Year >= 1970) ? dStart.ToShortDateString() : "";
			if(!string.IsNullOrEmpty(sStartDate))
				sMessage += "\r\nStart: " + sStartDate;
			if(!string.IsNullOrEmpty(sFinish))
				sMessage += "\r\nFinish: " + sFinish;

			string sStatus = ProjectSet.GetValue("Status");
			if(!string.IsNullOrEmpty(sStatus))
				sMessage += "\r\nStatus: " + sStatus;

			// Unlike ProcessEndTimerByProject this passes an empty user, and the count is shown as
			// the clocked-in figure.
			int nTimersRunning = (new TaskSet(GlobalVars)).QueryRunningTimersByValues("", sProjectId, "");
			sMessage += "\r\nCurrently clocked in: " + nTimersRunning.ToString();

			return MessageAlert.SimpleOKConfirmation(sProjectName, sMessage);
			}

		/// <summary>
		/// Stops the timer the user picked by number from EndTimerPromptTimelogIds, a 1-based list,
		/// and saves entered prompt values onto it.
		/// </summary>
		void ProcessEndTimerPrompt()
			{
			if(Prompts == null) return;
			if(Prompts.Count == 0) return;

			string sTag = ((cysafen.Prompt)Prompts[0]).UserObject1 as string;
			if(String.IsNullOrEmpty(sTag)) return;
			bool bFound = (sTag == TAG_ENDTIMERPROMPT);
			if(!bFound) return;

			string sInput = ((cysafen.Prompt)Prompts[0]).sValue;
			if(String.IsNullOrEmpty(sInput)) return;
			sInput = sInput.Trim();

			int nChoice = 0;
			// Input must parse as an integer from 1 to the list size; with 3 timers, "2" picks
			// index 1 and "0", "4" or "x" are rejected. The list is kept on rejection, so the user
			// can try again.
			if(!int.TryParse(sInput, out nChoice) || nChoice < 1 || EndTimerPromptTimelogIds == null || nChoice > EndTimerPromptTimelogIds.Count)
				{
				StatusLabel_Text = "'" + sInput + "' is not a valid timer number. Please try again.";
				return;
				}

			string sTimeLogId = EndTimerPromptTimelogIds[nChoice - 1];
			// A null result means the chosen timelog is no longer running, and the list is dropped
			// as out of date.
			TaskSet TS = new BaseDataSet(GlobalVars).GetTimelogSet(sTimeLogId, true);
			if(TS == null)
				{
				StatusLabel_Text = "That timer is no longer running";
				EndTimerPromptTimelogIds = null;
				return;
				}

			string sProjectName = TS.GetProjectName();
			TS.StopTimer();
			SaveTimelogUserPromptInput(sTimeLogId);
			// The list is cleared after a successful stop, so a further choice needs a freshly
			// built list.
			EndTimerPromptTimelogIds = null;
			StatusLabel_Text = "Timer ended for: " + sProjectName;
			}

		/// <summary>
		/// Reports whether the first prompt carries TAG_ENDTIMERPROMPT, using the same tag test as
		/// ProcessEndTimerPrompt.
		/// </summary>
		bool CheckHasEndTimerPrompt()
			{
			if(Prompts == null) return false;
			if(Prompts.Count == 0) return false;

			string sTag = ((cysafen.Prompt)Prompts[0]).UserObject1 as string;
			if(String.IsNullOrEmpty(sTag)) return false;
			bool bFound = (sTag == TAG_ENDTIMERPROMPT);
			return bFound;
			}

		/// <summary>
		/// Resets the scan session: ids and names, the check-in/out, timer and barcode-rule flags,
		/// and new empty prompt, error, path and property lists. nScanSequence goes back to 1 and
		/// the UI is refreshed. ScanInventorySet, ScanToolControlSet and the BOM mode fields are
		/// not reset here.
		/// </summary>
		public void Clear()
			{
			sTimelogId = "";
			sProjectId = "";
			sSubprojectId = "";
			sClientId = "";
			sCategoryId = "";
			sTaskId = "";
			dShotTimerSeconds = 0;
			bShotTimerUseHoursFormat = false;
			sUserId = "";
			sWorkOrderId = "";
			sToolId = "";
			sProjectName = "";
			sSubprojectName = "";
			sClientName = "";
			sCategoryName = "";
			sTaskName = "";
			sUserName = "";
			sWorkOrderName = "";
			sToolName = "";
			bCheckOut = false;
			bCheckIn = false;
			bShowShiftTotal = false;
			bBarcodeRulePerformed = false;
			BarcodeRuleResultText = "";
			TaskPercCtrl_Visible = false;
			TaskCompletionLabel_Visible = false;
			Prompts = new System.Collections.ArrayList();
			Errors = new System.Collections.ArrayList();
			ShellExecutePaths = new System.Collections.ArrayList();
			FilePreviewPaths = new System.Collections.ArrayList();
			PlaySoundPaths = new System.Collections.ArrayList();

			NewPropertyValues = new List<RecordsetPropertyValue>();

			bUnrecognizedScan = false;
			sUnrecognizedScan = "";
			bAddTimer = false;
			bAddTimerSplit = false;
			sAddTimerSplitUserId = "";
			bEndTimer = false;
			nScanSequence = 1;
			UpdateUIScanValues();
			}

		/// <summary>
		/// Treats "CLEAR" or "CANCEL" in any letter case as a request to reset the session; any
		/// other text returns false and changes nothing.
		/// </summary>
		bool CheckClear(string sText)
			{
			string sCheck = sText;
			sCheck = sCheck.ToUpper();
			if(sCheck == "CLEAR" || sCheck == "CANCEL")
				{
				InputTextBox_Text = "";
				Clear();
				UpdateUIScanValues();
				return true;
				}
			return false;
			}
		}
	}
