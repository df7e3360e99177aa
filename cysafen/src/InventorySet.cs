/*
 * Manages inventory records in the Inventory table. It wires the OleDb adapter commands, searches
 * by name, codes or Text3, and adjusts stock. When stock first drops to or below its reorder
 * threshold, it can copy a template project, run a script and email users, and each of these steps
 * adds a line to one shared result string. Bill-of-materials links live in InventoryBomItemSet
 * rows. Stock changes cascade to child items by link quantity, and each new link is checked for
 * circular references. The rest feeds grids, menus and property editors with computed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace cysafen
{
    /// <summary>
    /// Record set for the Inventory table. Methods that change other records open fresh
    /// InventorySet, InventoryBomItemSet, ProjectSet or ScriptSet instances instead of reusing this
    /// one, so the rows loaded here stay as they are. RenameAndUpdate, the property getters and the
    /// setters work on the record loaded in this instance.
    /// </summary>
    public class InventorySet : BaseDataSet
    {
        // InventorySet has an InventoryBomItemSet to handle BOM parent-child relationships

        public const string COL_INVENTORYITEM = "Inventory Item";
        /// <summary>
        /// Qty names the quantity column in BOM link rows, inventory location rows and the editor
        /// tables built below. It is also the project field that DupInventoryReorderProject fills
        /// with the reorder quantity.
        /// </summary>
        public const string COL_INVENTORYQTY = "Qty";
        /// <summary>
        /// These three name the hidden id columns of the BOM editor table. They carry the parent
        /// item id, the link row GUID and the child item id beside each displayed row.
        /// </summary>
        public const string COL_INVENTORYINVID = "INVID";
        public const string COL_INVENTORYINVBOMITEMID = "INVBOMITEMID";
        public const string COL_INVENTORYINVITEMID = "INVITEMID";

        /// <summary>
        /// Sets the table, name column and display metadata, then builds the four adapter commands.
        /// Name is the column flagged for unique names. CreateNewInventory, RenameAndUpdate and
        /// Duplicate also call QueryUniqueName themselves before saving.
        /// </summary>
        public InventorySet(GlobalVars gv) : base(gv)
        {
            sDbTable = "Inventory";
            sDbNameColumn = "Name";
            bEnsureUniqueName = true;
            sImageName = Images.RECORD_INVENTORY_ENABLED;
            sDisplayName = "Inventory";
            sDisplayDesc = "Materials used on jobs and work orders";
            sDbOrderBy = "Inventory.[Name]";
            nCustomColumnType = ColumnSet.VIEW_TYPE.INVENTORY;

            // Ties the UR_VIEW_IN user right to the properties UI action.
            nUIActionPropertiesRequiresRight = UserSet.UR_VIEW_IN;

            // SelectCommand
            SelectCommand = new OleDbCommand("SELECT * FROM Inventory ORDER BY Name", Connection);
            // Loads every inventory row sorted by name. QueryByNameOrCode and QueryByText3 replace
            // this command on the instance, so after either of them a later Fill reuses the
            // filtered query.
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;
            // UpdateCommand
            UpdateCommand = new OleDbCommand("UPDATE Inventory SET Modified = ?, [Name] = ?, Description = ?, [Code] = ?, Active = ?, CreateNewExpense = ?, QtyInStock = ?, QtyWhenToReorder = ?, QtyToReorder = ?, UnitsType = ?, CostUnit = ?, CostClient = ?, Weight = ?, Vendor = ?, Manufacturer = ?, Location = ?, SKU = ?, VendorSKU = ?, MfgSKU = ?, ModelNum = ?, SerialNum = ?, Condition = ?, ManagerID = ?, LeadTimeDays = ?, BuyOrBuild = ?, Labor = ?, Weblink = ?, WeblinkReorder = ?, ReorderProjectID = ?, ReorderScriptID = ?, Status = ?, Notes = ?, Attachments = ?, Folder = ?, RequireTimerForScan = ?, Text1 = ?, Text2 = ?, Text3 = ? REPL_COL_EQ_QUEST WHERE (GUID = ?)", Connection);

            // OleDb binds ? markers by position, not by parameter name. These Add calls must
            // therefore follow the SET list exactly, with GUID added last for the WHERE clause.
            // Created is not in the list, so an update never rewrites the creation time written at
            // insert.
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            // The large size is used for the long text columns Description, Notes and Attachments.
            // The short text parameters are sized at 255 characters.
            UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Code", OleDbType.VarWChar, 255, "Code"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CreateNewExpense", OleDbType.Integer, 4, "CreateNewExpense"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QtyInStock", OleDbType.Double, 8, "QtyInStock"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QtyWhenToReorder", OleDbType.Double, 8, "QtyWhenToReorder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("QtyToReorder", OleDbType.Double, 8, "QtyToReorder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("UnitsType", OleDbType.VarWChar, 255, "UnitsType"));
            // The two costs go through as Currency, and the quantities and Labor as Double, so
            // fractional stock such as 1.5 is kept.
            UpdateCommand.Parameters.Add(new OleDbParameter("CostUnit", OleDbType.Currency, 8, "CostUnit"));
            UpdateCommand.Parameters.Add(new OleDbParameter("CostClient", OleDbType.Currency, 8, "CostClient"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Weight", OleDbType.VarWChar, 255, "Weight"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Vendor", OleDbType.VarWChar, 255, "Vendor"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Manufacturer", OleDbType.VarWChar, 255, "Manufacturer"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Location", OleDbType.VarWChar, 255, "Location"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SKU", OleDbType.VarWChar, 255, "SKU"));
            UpdateCommand.Parameters.Add(new OleDbParameter("VendorSKU", OleDbType.VarWChar, 255, "VendorSKU"));
            UpdateCommand.Parameters.Add(new OleDbParameter("MfgSKU", OleDbType.VarWChar, 255, "MfgSKU"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ModelNum", OleDbType.VarWChar, 255, "ModelNum"));
            UpdateCommand.Parameters.Add(new OleDbParameter("SerialNum", OleDbType.VarWChar, 255, "SerialNum"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Condition", OleDbType.VarWChar, 255, "Condition"));
            // ManagerID, ReorderProjectID and ReorderScriptID hold record ids as text. They are
            // normally set through SetManagerId, SetReorderProjectId and SetReorderScriptId below,
            // which validate or clear the value first.
            UpdateCommand.Parameters.Add(new OleDbParameter("ManagerID", OleDbType.VarWChar, 255, "ManagerID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("LeadTimeDays", OleDbType.Integer, 4, "LeadTimeDays"));
            UpdateCommand.Parameters.Add(new OleDbParameter("BuyOrBuild", OleDbType.Integer, 4, "BuyOrBuild"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Labor", OleDbType.Double, 8, "Labor"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Weblink", OleDbType.VarWChar, 255, "Weblink"));
            UpdateCommand.Parameters.Add(new OleDbParameter("WeblinkReorder", OleDbType.VarWChar, 255, "WeblinkReorder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ReorderProjectID", OleDbType.VarWChar, 255, "ReorderProjectID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ReorderScriptID", OleDbType.VarWChar, 255, "ReorderScriptID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Notes", OleDbType.VarWChar, 1073741823, "Notes"));
            // COL_ATTACHMENTS from the base class supplies both the parameter name and the source
            // column.
            UpdateCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
            UpdateCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));
            UpdateCommand.Parameters.Add(new OleDbParameter("RequireTimerForScan", OleDbType.Integer, 4, "RequireTimerForScan"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Text1", OleDbType.VarWChar, 255, "Text1"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Text2", OleDbType.VarWChar, 255, "Text2"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Text3", OleDbType.VarWChar, 255, "Text3"));
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            // InsertCommand
            InsertCommand = new OleDbCommand("INSERT INTO Inventory ([GUID], [Created], [Modified], [Name], Description, [Code], Active, CreateNewExpense, QtyInStock, QtyWhenToReorder, QtyToReorder, UnitsType, CostUnit, CostClient, Weight, Vendor, Manufacturer, Location, SKU, VendorSKU, MfgSKU, ModelNum, SerialNum, Condition, ManagerID, LeadTimeDays, BuyOrBuild, Labor, Weblink, WeblinkReorder, ReorderProjectID, ReorderScriptID, Status, Notes, Attachments, Folder, RequireTimerForScan, Text1, Text2, Text3 REPL_COL_NAME) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ? REPL_QUEST_LIST)", Connection);
            // The insert parameters follow the column list, starting with GUID, Created and
            // Modified, and are bound positionally just like the update. Duplicate writes the new
            // id and both timestamps into the row before Update sends it through this command.
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("Name", OleDbType.VarWChar, 255, "Name"));
            InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 1073741823, "Description"));
            InsertCommand.Parameters.Add(new OleDbParameter("Code", OleDbType.VarWChar, 255, "Code"));
            InsertCommand.Parameters.Add(new OleDbParameter("Active", OleDbType.Integer, 4, "Active"));
            InsertCommand.Parameters.Add(new OleDbParameter("CreateNewExpense", OleDbType.Integer, 4, "CreateNewExpense"));
            InsertCommand.Parameters.Add(new OleDbParameter("QtyInStock", OleDbType.Double, 8, "QtyInStock"));
            InsertCommand.Parameters.Add(new OleDbParameter("QtyWhenToReorder", OleDbType.Double, 8, "QtyWhenToReorder"));
            InsertCommand.Parameters.Add(new OleDbParameter("QtyToReorder", OleDbType.Double, 8, "QtyToReorder"));
            InsertCommand.Parameters.Add(new OleDbParameter("UnitsType", OleDbType.VarWChar, 255, "UnitsType"));
            InsertCommand.Parameters.Add(new OleDbParameter("CostUnit", OleDbType.Currency, 8, "CostUnit"));
            InsertCommand.Parameters.Add(new OleDbParameter("CostClient", OleDbType.Currency, 8, "CostClient"));
            InsertCommand.Parameters.Add(new OleDbParameter("Weight", OleDbType.VarWChar, 255, "Weight"));
            InsertCommand.Parameters.Add(new OleDbParameter("Vendor", OleDbType.VarWChar, 255, "Vendor"));
            InsertCommand.Parameters.Add(new OleDbParameter("Manufacturer", OleDbType.VarWChar, 255, "Manufacturer"));
            InsertCommand.Parameters.Add(new OleDbParameter("Location", OleDbType.VarWChar, 255, "Location"));
            InsertCommand.Parameters.Add(new OleDbParameter("SKU", OleDbType.VarWChar, 255, "SKU"));
            InsertCommand.Parameters.Add(new OleDbParameter("VendorSKU", OleDbType.VarWChar, 255, "VendorSKU"));
            InsertCommand.Parameters.Add(new OleDbParameter("MfgSKU", OleDbType.VarWChar, 255, "MfgSKU"));
            InsertCommand.Parameters.Add(new OleDbParameter("ModelNum", OleDbType.VarWChar, 255, "ModelNum"));
            InsertCommand.Parameters.Add(new OleDbParameter("SerialNum", OleDbType.VarWChar, 255, "SerialNum"));
            InsertCommand.Parameters.Add(new OleDbParameter("Condition", OleDbType.VarWChar, 255, "Condition"));
            InsertCommand.Parameters.Add(new OleDbParameter("ManagerID", OleDbType.VarWChar, 255, "ManagerID"));
            InsertCommand.Parameters.Add(new OleDbParameter("LeadTimeDays", OleDbType.Integer, 4, "LeadTimeDays"));
            InsertCommand.Parameters.Add(new OleDbParameter("BuyOrBuild", OleDbType.Integer, 4, "BuyOrBuild"));
            InsertCommand.Parameters.Add(new OleDbParameter("Labor", OleDbType.Double, 8, "Labor"));
            InsertCommand.Parameters.Add(new OleDbParameter("Weblink", OleDbType.VarWChar, 255, "Weblink"));
            InsertCommand.Parameters.Add(new OleDbParameter("WeblinkReorder", OleDbType.VarWChar, 255, "WeblinkReorder"));
            InsertCommand.Parameters.Add(new OleDbParameter("ReorderProjectID", OleDbType.VarWChar, 255, "ReorderProjectID"));
            InsertCommand.Parameters.Add(new OleDbParameter("ReorderScriptID", OleDbType.VarWChar, 255, "ReorderScriptID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Status", OleDbType.VarWChar, 255, "Status"));
            InsertCommand.Parameters.Add(new OleDbParameter("Notes", OleDbType.VarWChar, 1073741823, "Notes"));
            InsertCommand.Parameters.Add(new OleDbParameter(COL_ATTACHMENTS, OleDbType.VarWChar, 1073741823, COL_ATTACHMENTS));
            InsertCommand.Parameters.Add(new OleDbParameter("Folder", OleDbType.VarWChar, 255, "Folder"));
            InsertCommand.Parameters.Add(new OleDbParameter("RequireTimerForScan", OleDbType.Integer, 4, "RequireTimerForScan"));
            InsertCommand.Parameters.Add(new OleDbParameter("Text1", OleDbType.VarWChar, 255, "Text1"));
            InsertCommand.Parameters.Add(new OleDbParameter("Text2", OleDbType.VarWChar, 255, "Text2"));
            InsertCommand.Parameters.Add(new OleDbParameter("Text3", OleDbType.VarWChar, 255, "Text3"));

            // Both custom-column calls run after every fixed parameter is in place. The SQL texts
            // carry REPL_ tokens: REPL_COL_EQ_QUEST sits just before the update's WHERE clause,
            // and REPL_COL_NAME and REPL_QUEST_LIST close the insert's column and value lists. The
            // last argument is false for the update and true for the insert.
            AddCustomColumns(UpdateCommand, ColumnSet.VIEW_TYPE.INVENTORY, false);
            AddCustomColumns(InsertCommand, ColumnSet.VIEW_TYPE.INVENTORY, true);

            // DeleteCommand
            DeleteCommand = new OleDbCommand("DELETE FROM Inventory WHERE ([GUID] = ?)", Connection);
            DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Assigning the commands to the shared DataAdapter is what makes Update on this set
            // send inserts, changes and deletions through them.
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
            DataAdapter.SelectCommand = SelectCommand;
        }
        /// <summary>
        /// Returns a new, empty InventorySet bound to the same GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return (new InventorySet(GlobalVars));
        }
        /// <summary>
        /// Sets defaults for a newly created row, written as strings. Active, CreateNewExpense and
        /// RequireTimerForScan start switched on; stock, reorder level, reorder quantity, both
        /// costs, lead time, BuyOrBuild and Labor start at zero. A first AdjustQtyInStock on such
        /// an item therefore finds 0 &lt;= 0 already true beforehand and does not start a reorder.
        /// </summary>
        public override void InitRowEnd(ref DataRow NewRow)
        {
            string sToday = DateTime.Now.ToString();

            NewRow["Active"] = "1";
            NewRow["CreateNewExpense"] = "1";
            NewRow["RequireTimerForScan"] = "1";
            NewRow["QtyInStock"] = "0";
            NewRow["QtyWhenToReorder"] = "0";
            NewRow["QtyToReorder"] = "0";
            NewRow["CostUnit"] = "0";
            NewRow["CostClient"] = "0";
            NewRow["LeadTimeDays"] = "0";
            NewRow["BuyOrBuild"] = "0";
            NewRow["Labor"] = "0";
        }
        /// <summary>
        /// Replaces the select command with a LIKE search over Name, Code, SKU, VendorSKU and
        /// MfgSKU, all given the same value. It fills the set and returns the loaded row count, or
        /// 0 if no table appears. The value is bound as a parameter with no wildcards added, so
        /// only wildcards supplied by the caller widen the match. Null is searched as an empty
        /// string. The replaced command stays on this instance for later Fill calls.
        /// </summary>
        public int QueryByNameOrCode(string sFindName)
        {
            string sSelect = "";
            string sFindValue = (sFindName != null) ? sFindName : "";

            sSelect += "Name LIKE ?";
            sSelect += " OR ";
            sSelect += "Code LIKE ?";
            sSelect += " OR ";
            sSelect += "SKU LIKE ?";
            sSelect += " OR ";
            sSelect += "VendorSKU LIKE ?";
            sSelect += " OR ";
            sSelect += "MfgSKU LIKE ?";

            SelectCommand = new OleDbCommand("SELECT * FROM Inventory WHERE " + sSelect, Connection);
            // Five ? markers get five parameters in the same order; the names are only labels.
            SelectCommand.Parameters.AddWithValue("Name", sFindValue);
            SelectCommand.Parameters.AddWithValue("Code", sFindValue);
            SelectCommand.Parameters.AddWithValue("SKU", sFindValue);
            SelectCommand.Parameters.AddWithValue("VendorSKU", sFindValue);
            SelectCommand.Parameters.AddWithValue("MfgSKU", sFindValue);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nCount = 0;
            DataTable DetailTable = Tables[sDbTable];
            if (DetailTable != null)
            {
                nCount = DetailTable.Rows.Count;
            }
            return nCount;
        }
        /// <summary>
        /// Uses the same approach as QueryByNameOrCode, on the Text3 column alone. The filtered
        /// select again stays on this instance and returns the loaded row count.
        /// </summary>
        public int QueryByText3(string sFindName)
        {
            string sSelect = "";
            string sFindValue = (sFindName != null) ? sFindName : "";

            sSelect += "Text3 LIKE ?";

            SelectCommand = new OleDbCommand("SELECT * FROM Inventory WHERE " + sSelect, Connection);
            SelectCommand.Parameters.AddWithValue("Text3", sFindValue);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            int nCount = 0;
            DataTable DetailTable = Tables[sDbTable];
            if (DetailTable != null)
            {
                nCount = DetailTable.Rows.Count;
            }
            return nCount;
        }
        /// <summary>
        /// Loads the item into a separate InventorySet by id and stops unless exactly one row
        /// matches. nAction 1 or 2 adds dAdd, 3 subtracts it, and any other value leaves the
        /// quantity unchanged. The result is clamped at zero and saved. Example: stock 3, action 3
        /// and dAdd 5 give -2, which is stored as 0.
        /// </summary>
        public void AdjustQtyInStock(string sInventoryId, double dAdd, int nAction)
        {
            InventorySet InventorySet = new InventorySet(GlobalVars);
            if (InventorySet.QueryById(sInventoryId) != 1)
            {
                return;
            }

            double dQtyInStock = Globals.StringToDouble(InventorySet.GetValue("QtyInStock"));
            double dQtyWhenToReorder = Globals.StringToDouble(InventorySet.GetValue("QtyWhenToReorder"));

            // Captured before the change so that a reorder starts only when stock crosses the
            // threshold. Example: stock 12, threshold 10, subtract 5 gives 7. Since 12 was above
            // 10, the reorder steps run. A further subtraction from 7 to 4 finds 7 <= 10 already
            // true and starts nothing.
            bool bReorderNeeded = (dQtyInStock <= dQtyWhenToReorder);

            if ((nAction == 1) || (nAction == 2))
            {
                dQtyInStock += dAdd;
            }
            else if (nAction == 3)
            {
                dQtyInStock -= dAdd;
            }
            // The clamp keeps the stored stock at zero or above whatever dAdd is.
            dQtyInStock = Math.Max(dQtyInStock, 0);

            InventorySet.SetValue("QtyInStock", dQtyInStock.ToString());
            InventorySet.SetModified();
            // Saved before the reorder steps, so the script and the email read the new quantity
            // from this same record.
            InventorySet.Update();

            // The three reorder steps share sEmailResult. The project step and the script step
            // each add a line describing what they did. The email shows that text under its
            // closing line, or a default pointer when both steps were skipped. The project step
            // always runs before the script step.
            if ((dQtyInStock <= dQtyWhenToReorder) && (bReorderNeeded == false))
            {
                string sEmailResult = "";
                string sReorderProjectID = InventorySet.GetValue("ReorderProjectID");
                DupInventoryReorderProject(InventorySet, sInventoryId, dAdd, sReorderProjectID, ref sEmailResult);

                string sReorderScriptID = InventorySet.GetValue("ReorderScriptID");
                RunInventoryReorderScript(InventorySet, sInventoryId, dAdd, sReorderScriptID, ref sEmailResult);

                CheckSendReorderInventory(InventorySet, sInventoryId, sEmailResult);
            }

            // Cascades the same dAdd to this item's BOM children, each scaled by its link
            // quantity. The children's own AdjustQtyInStock calls cascade further, so the change
            // walks the whole tree below the item. Children are passed action 1 here.
            AdjustSubItemsQtyInStock(sInventoryId, dAdd, 1);
        }
        /// <summary>
        /// Reads the link rows whose parent is sInventoryId. For each row with a non-empty child
        /// id, it calls AdjustQtyInStock on the child with dAdd times the link quantity. Example:
        /// dAdd 2 and a link Qty of 3 adjust the child by 6. With no links it returns at once,
        /// which ends the recursion at leaf items.
        /// </summary>
        public void AdjustSubItemsQtyInStock(string sInventoryId, double dAdd, int nAction)
        {
            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            if (InventoryBomItemSet.QueryByInventoryId(sInventoryId) == 0)
            {
                return;
            }

            DataTable imported = InventoryBomItemSet.Tables["InventoryBomItems"];
            if (imported == null)
            {
                return;
            }

            foreach (DataRow dRow in imported.Rows)
            {
                string sItemId = dRow["InvItemID"].ToString();
                string sBomItemId = dRow["BomItemID"].ToString();
                double dQty = Globals.StringToDouble(dRow[COL_INVENTORYQTY].ToString());
                double dSubItemAdd = dAdd * dQty;

                InventorySet InventorySet = new InventorySet(GlobalVars);
                if ((sItemId != null) && (sItemId.Length > 0))
                {
                    InventorySet.AdjustQtyInStock(sItemId, dSubItemAdd, nAction);
                }
            }
        }
        /// <summary>
        /// Loads the link rows whose parent is this record's GUID and passes them to ReorderItems.
        /// The add, remove and move methods below call it on the parent after changing a link.
        /// </summary>
        public void ReorderInventoryItems()
        {
            string sSortInventoryId = GetGUID();

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            InventoryBomItemSet.QueryByInventoryId(sSortInventoryId);
            InventoryBomItemSet.ReorderItems();
        }
        /// <summary>
        /// Adds sToAddInventoryId as a child of sAddToInventoryBomId with quantity 1 and order 0.
        /// It returns false with sError if the link exists, if the item would contain itself (ids
        /// compared ignoring case), or if the circular check fails. The link is saved before the
        /// check because the circular walk reads links from the database.
        /// </summary>
        public bool AddInventoryItemToBom(string sToAddInventoryName, string sToAddInventoryId, string sAddToInventoryBomId, out string sError)
        {
            sError = "";

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            // A result of 0 means there is no existing link between the two, and only that path
            // creates one. Any match drops to the 'already in the list' error at the end.
            if (InventoryBomItemSet.QueryByInventoryItemId(sAddToInventoryBomId, sToAddInventoryId) == 0)
            {
                if (String.Compare(sToAddInventoryId, sAddToInventoryBomId, true) == 0)
                {
                    // Don't allow an inventory item to include itself

                    sError = "You cannot add an inventory item to itself.\r\n\r\n" + sToAddInventoryName;
                    return false;
                }

                InventoryBomItemSet NewInventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
                NewInventoryBomItemSet.CreateRecord();
                NewInventoryBomItemSet.SetValue("InventoryID", sAddToInventoryBomId);
                NewInventoryBomItemSet.SetValue("InvItemID", sToAddInventoryId);
                NewInventoryBomItemSet.SetValue(COL_INVENTORYQTY, "1");
                // New links start at order 0, and ReorderInventoryItems is run on the parent
                // straight after saving.
                NewInventoryBomItemSet.SetValue("Order", "0");
                NewInventoryBomItemSet.Update();

                BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
                // If the parent can't be loaded, the new link stays and true is returned without
                // the circular check.
                InventorySet InventorySet = BaseDataSet.GetInventorySet(sAddToInventoryBomId, false);
                if (InventorySet != null)
                {
                    // Reorder items first
                    InventorySet.ReorderInventoryItems();

                    // Check for circular references
                    List<string> IncludedIds = new List<string>();
                    string sBomError = "";
                    // The list passed here fills the CircularIds slot of the overload, so after
                    // the call it holds the repeated ids. Example: B already contains A, and A now
                    // gets B. The walk from A visits B, then A, then meets B again and records B.
                    // B is the new child, so the new link is deleted.
                    if (InventorySet.QueryHasCircularBomItems(ref IncludedIds, out sBomError))
                    {
                        // Only a new child that appears among the recorded ids has its link
                        // deleted; recorded ids from elsewhere leave the new link in place.
                        if (IncludedIds.IndexOf(sToAddInventoryId) >= 0)
                        {
                            // Delete the link we created previously
                            NewInventoryBomItemSet.DeleteRecord();
                        }

                        // Reorder items again
                        InventorySet.ReorderInventoryItems();

                        sError = sBomError;
                        return false;
                    }
                }
                return true;
            }

            sError = "The item is already in the list.\r\n\r\n" + sToAddInventoryName;
            return false;
        }
        /// <summary>
        /// Deletes the link between the parent BOM and the child, found with the same two-id query
        /// used when adding. If no link matches, it returns false with a message naming the item.
        /// Otherwise the parent's remaining links are reordered and true is returned.
        /// </summary>
        public bool RemoveInventoryItemFromBom(string sToRemoveInventoryName, string sToRemoveInventoryId, string sRemoveFromInventoryBomId, out string sError)
        {
            sError = "";

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            if (InventoryBomItemSet.QueryByInventoryItemId(sRemoveFromInventoryBomId, sToRemoveInventoryId) == 0)
            {
                sError = "The item is not in the list.\r\n\r\n" + sToRemoveInventoryName;
                return false;
            }

            InventoryBomItemSet.DeleteRecord();

            // Reorder items
            BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
            InventorySet InventorySet = BaseDataSet.GetInventorySet(sRemoveFromInventoryBomId, false);
            if (InventorySet != null)
            {
                InventorySet.ReorderInventoryItems();
            }

            return true;
        }
        /// <summary>
        /// Checks the link exists, then calls MoveItemUpDown to move it within the parent's list,
        /// upward when bMoveUp is true. The parent's links are reordered afterwards.
        /// </summary>
        public bool MoveInventoryBomItem(string sToMoveInventoryName, string sToMoveInventoryId, string sMoveWithinInventoryBomId, bool bMoveUp, out string sError)
        {
            sError = "";

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            if (InventoryBomItemSet.QueryByInventoryItemId(sMoveWithinInventoryBomId, sToMoveInventoryId) == 0)
            {
                sError = "The item is not in the list.\r\n\r\n" + sToMoveInventoryName;
                return false;
            }

            InventoryBomItemSet.MoveItemUpDown(sMoveWithinInventoryBomId, sToMoveInventoryId, bMoveUp);

            // Reorder items
            BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
            InventorySet InventorySet = BaseDataSet.GetInventorySet(sMoveWithinInventoryBomId, false);
            if (InventorySet != null)
            {
                InventorySet.ReorderInventoryItems();
            }
            return true;
        }
        /// <summary>
        /// Checks the link exists, converts sValue with StringToDouble and stores it as the link
        /// quantity through UpdateQtyInventoryItem. That quantity is the multiplier
        /// AdjustSubItemsQtyInStock applies, so 2.5 makes each parent unit move 2.5 child units.
        /// </summary>
        public bool ChangeInventoryBomItemQty(string sToChangeInventoryName, string sToChangeInventoryId, string sChangeInventoryBomId, string sValue, out string sError)
        {
            sError = "";

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            if (InventoryBomItemSet.QueryByInventoryItemId(sChangeInventoryBomId, sToChangeInventoryId) == 0)
            {
                sError = "The item is not in the list.\r\n\r\n" + sToChangeInventoryName;
                return false;
            }

            double dValue = Globals.StringToDouble(sValue);
            InventoryBomItemSet.UpdateQtyInventoryItem(sChangeInventoryBomId, sToChangeInventoryId, dValue);

            return true;
        }
        /// <summary>
        /// Creates a project from the reorder template when sReorderProjectID names an existing
        /// project. It returns quietly when the id is empty or unknown, or when the copy or its
        /// reload fails. The project takes a suffixed item name, the item's folder or 'Inventory',
        /// a description of the item, and QtyToReorder as its Qty. A line naming the project and
        /// folder is then added to sEmailResult.
        /// </summary>
        public void DupInventoryReorderProject(InventorySet InventorySet, string sInventoryId, double dAdd, string sReorderProjectID, ref string sEmailResult)
        {
            if (String.IsNullOrEmpty(sReorderProjectID)) return;

            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            if (ProjectSet.QueryById(sReorderProjectID) == 0)
            {
                return;
            }

            // Find unique project name
            int nSuffix = 1000;
            string sInventoryName = InventorySet.GetValue("Name");
            // The name without a dash is kept for the project description before '-' is appended
            // for the project name.
            string sInventoryNameClean = sInventoryName;
            string sInventorySku = InventorySet.GetValue("SKU");
            string sInventoryDesc = InventorySet.GetValue("Description");
            string sInventoryQtyToReorder = InventorySet.GetValue("QtyToReorder");

            sInventoryName += "-";

            // All projects are loaded so GetNextProjectName can pick a name from the 'Name-'
            // prefix. nSuffix starts at 1000 and is passed by ref, so the suffix that method
            // settles on comes back for use below.
            ProjectSet FindProjectSet = new ProjectSet(GlobalVars);
            FindProjectSet.Fill();
            string sInventoryProjectName = FindProjectSet.GetNextProjectName(sInventoryName, ref nSuffix);
            string sInventoryProjectNameSuffix = nSuffix.ToString();

            // Create project from template
            string sNewProjectId = ProjectSet.Duplicate(sReorderProjectID, "");
            // An empty id from Duplicate means nothing was created. No further step runs, and
            // nothing is added to sEmailResult.
            if (String.IsNullOrEmpty(sNewProjectId)) return;

            ProjectSet NewProjectSet = new ProjectSet(GlobalVars);
            if (NewProjectSet.QueryById(sNewProjectId) == 0)
            {
                return;
            }

            string sFolder = InventorySet.GetValue("Folder");
            if (String.IsNullOrEmpty(sFolder))
            {
                sFolder = "Inventory";
            }

            // Example: with name Bolt, SKU B-1, an empty description and reorder qty 50, the
            // description reads 'Inventory: Bolt', 'SKU: B-1', 'Desc: ' and 'Reorder qty: 50' on
            // four lines.
            string sProjectDesc = String.Format("Inventory: {0}\nSKU: {1}\nDesc: {2}\nReorder qty: {3}",
                sInventoryNameClean, sInventorySku, sInventoryDesc, sInventoryQtyToReorder);

            string sProjectCode = InventorySet.GetValue("Code");
            if (String.IsNullOrEmpty(sProjectCode))
            {
                sProjectCode += "-" + sInventoryProjectNameSuffix;
            }

            // The reorder quantity goes to the project's Qty as a number, while the description
            // keeps the raw text.
            double dInventoryQtyToReorder = Globals.StringToDouble(sInventoryQtyToReorder);

            NewProjectSet.SetValue("Name", sInventoryProjectName);
            NewProjectSet.SetValue("InventoryId", sInventoryId);
            NewProjectSet.SetValue("Active", "true");
            NewProjectSet.SetValue("CanLogTime", "1");
            NewProjectSet.SetValue("Timesheet", "0");
            NewProjectSet.SetValue("Description", sProjectDesc);
            NewProjectSet.SetValue("Folder", sFolder);
            NewProjectSet.SetValue("ProjectCode", sProjectCode);
            NewProjectSet.SetValue(COL_INVENTORYQTY, dInventoryQtyToReorder);
            NewProjectSet.SetModified();
            NewProjectSet.Update();

            string sResult = "";
            string sReorderResultTemplate = "New project: \"{0}\" in {1} folder. This was created to replenish inventory stock.";
            // A separator is added only when text already exists, so the email lists one action
            // per line with no blank first line.
            if (sEmailResult.Length > 0)
            {
                sEmailResult += "\r\n";
            }
            sResult = String.Format(sReorderResultTemplate, sInventoryProjectName, sFolder);
            sEmailResult += sResult;
        }
        /// <summary>
        /// Runs the script named by sReorderScriptID against the given inventory record when the id
        /// resolves. The 'Ran script:' line with the script's name is added to sEmailResult before
        /// Run is called. An empty or unknown id returns without adding anything.
        /// </summary>
        public void RunInventoryReorderScript(InventorySet InventorySet, string sInventoryId, double dAdd, string sReorderScriptID, ref string sEmailResult)
        {
            if (String.IsNullOrEmpty(sReorderScriptID)) return;

            ScriptSet ScriptSet = new ScriptSet(GlobalVars);
            if (ScriptSet.QueryById(sReorderScriptID) == 0)
            {
                return;
            }
            string sScriptName = ScriptSet.GetValue("Name");

            string sResult = "";
            string sReorderResultTemplate = "Ran script: {0}";
            if (sEmailResult.Length > 0)
            {
                sEmailResult += "\r\n";
            }
            sResult = String.Format(sReorderResultTemplate, sScriptName);
            sEmailResult += sResult;

            // The script's temporary fields are set just before Run: the inventory id, plus five
            // user-data slots set to empty strings.
            ScriptSet.sScriptTempInventoryId = sInventoryId;

            ScriptSet.sScriptTempUserData1 = "";
            ScriptSet.sScriptTempUserData2 = "";
            ScriptSet.sScriptTempUserData3 = "";
            ScriptSet.sScriptTempUserData4 = "";
            ScriptSet.sScriptTempUserData5 = "";

            ScriptSet.Run(InventorySet);
        }
        /// <summary>
        /// Adds an expense for one inventory scan when the item is found exactly once and its
        /// CreateNewExpense flag is on. The expense gets the current time converted to the user's
        /// time zone, plus the passed user, project, client, work order, category and type. On
        /// success ', ' and sAdded go onto sStatus. Example: 'Scanned' becomes 'Scanned, expense
        /// added'.
        /// </summary>
        public void CheckAddExpense(string sInventoryId, double dAdd, string sUserId, string sProjectId, string sSubprojectId, string sClientId, string sWorkOrderId, string sCategoryId, string sExpTypeId, string sAdded, ref string sStatus, bool bScrap = false)
        {
            InventorySet InventorySet = new InventorySet(GlobalVars);
            if (InventorySet.QueryById(sInventoryId) != 1)
            {
                return;
            }

            // Check if this item doesn't create a new expense
            if (Globals.StringToBool(InventorySet.GetValue("CreateNewExpense")) == false)
            {
                return;
            }

            ExpenseSet ExpenseSet = new ExpenseSet(GlobalVars);
            DateTime dtNow = ConvertDateWithUserTimeZone(DateTime.Now, false);
            if (ExpenseSet.AddFromInventoryItem(sInventoryId, sUserId, sProjectId, sSubprojectId, sClientId, sCategoryId, sWorkOrderId, sExpTypeId, dtNow, dAdd, bScrap))
            {
                sStatus += ", " + sAdded;
            }
        }
        /// <summary>
        /// Builds the reorder reminder email from the item's name, SKU, stock and reorder quantity
        /// and passes it to EmailNotifications for the UE_INV_REORDER event. It returns without
        /// sending when the set is null or the id is empty. An empty sReorderResult is replaced by
        /// a pointer to the Tools, Inventory menu item.
        /// </summary>
        public void CheckSendReorderInventory(InventorySet InventorySet, string sInventoryId, string sReorderResult)
        {
            if (InventorySet == null)
            {
                return;
            }
            if (String.IsNullOrEmpty(sInventoryId))
            {
                return;
            }
            // We are not saving this record now but can still send notifications to users
            string sName = InventorySet.GetValue("Name");
            string sSKU = InventorySet.GetValue("SKU");
            string sQtyInStock = InventorySet.GetValue("QtyInStock");
            string sQtyToReorder = InventorySet.GetValue("QtyToReorder");
            if (String.IsNullOrEmpty(sReorderResult))
            {
                sReorderResult = "Tools, Inventory menu item";
            }

            string sReorderBodyTemplate = "This is an automated email reminder from FenmeNex®.\n\nTime to reorder inventory.\n\nItem: {0}\nSKU: {1}\nQty in stock: {2}\nReorder qty: {3}\n\nAlso see: {4}";

            string sReorderEvent = UserSet.UE_INV_REORDER.ToString();
            string sReorderSubject = "FenmeNex® Reminder: Reorder Inventory";
            string sReorderKind = "Reorder Inventory";
            string sReorderBody = String.Format(sReorderBodyTemplate, sName, sSKU, sQtyInStock, sQtyToReorder, sReorderResult);

            EmailNotifications EmailNotifications = new EmailNotifications(GlobalVars);
            EmailNotifications.CheckSendToUsers(UserSet.UE_INV_REORDER, false, sReorderSubject, sReorderBody, sReorderKind, sReorderEvent);
        }
        /// <summary>
        /// Makes the name unique first, then creates and saves a record holding that name. Returns
        /// the new set with the saved record.
        /// </summary>
        public BaseDataSet CreateNewInventory(string sNewName)
        {
            InventorySet InventorySet = new InventorySet(GlobalVars);
            sNewName = InventorySet.QueryUniqueName(sNewName);

            InventorySet NewRecord = new InventorySet(GlobalVars);
            NewRecord.CreateRecord();
            NewRecord.SetValue("Name", sNewName);
            NewRecord.Update();
            return NewRecord;
        }
        /// <summary>
        /// Falls back to the first admin user when no user id is given. Then creates and saves an
        /// inventory record with the given or placeholder name and returns its set.
        /// </summary>
        public override BaseDataSet UIActionCreateNewRecord(string sName, DateTime NewStart, string sUserId)
        {
            if (String.IsNullOrEmpty(sUserId))
            {
                UserSet UserSet = new UserSet(GlobalVars);
                sUserId = UserSet.QueryFirstAdminUserId();
            }
            if (String.IsNullOrEmpty(sName))
            {
                // Call it anything since it will be overwritten in SetValue
                sName = "New inventory item";
            }

            InventorySet NewRecord = new InventorySet(GlobalVars);
            NewRecord.CreateRecord();
            NewRecord.SetValue("Name", sName);
            NewRecord.Update();
            return NewRecord;
        }
        /// <summary>
        /// Renames this record in place. The compare ignores case, so 'bolt' to 'Bolt' counts as
        /// unchanged and nothing is saved. An empty new name becomes the old name plus ' - copy'.
        /// The result goes through QueryUniqueName before SetValue and Update.
        /// </summary>
        public void RenameAndUpdate(string sNewName)
        {
            string sOldName = GetName();
            if (String.Compare(sOldName, sNewName, true) == 0)
            {
                // Name not changed
                return;
            }
            if (String.IsNullOrEmpty(sNewName))
            {
                sNewName = sOldName + " - copy";
            }

            InventorySet InventorySet = new InventorySet(GlobalVars);
            sNewName = InventorySet.QueryUniqueName(sNewName);

            SetValue("Name", sNewName);
            Update();
        }
        /// <summary>
        /// Copies the first row of this set into a new record and returns the new GUID. It returns
        /// an empty string when there is nothing to copy or the new row can't be created. The
        /// requested name is made unique twice: once before creating the row, and again with the
        /// new id and table name.
        /// </summary>
        public string Duplicate(string sNewName)
        {
            DataTable SrcTable = Tables[sDbTable];
            if (SrcTable == null) return "";
            if (SrcTable.Rows.Count == 0) return "";

            InventorySet NewInventorySet = new InventorySet(GlobalVars);
            sNewName = NewInventorySet.QueryUniqueName(sNewName);

            // Create new inventory item, copying previous one
            string sNewId = NewInventorySet.CreateRecord();
            DataTable DstTable = NewInventorySet.Tables[NewInventorySet.sDbTable];
            if (DstTable == null || DstTable.Rows.Count == 0) return "";

            DateTime dtNow = DateTime.Now;
            // Created and Modified are written as the local short date followed by the long time.
            string sNow = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();

            BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
            sNewName = BaseDataSet.QueryUniqueName(sNewName, sNewId, sDbTable);

            // ItemArray copies every column, including the source GUID and dates, so the three
            // assignments after it must follow it. Swapping the order would leave the new row
            // carrying the source record's id.
            DstTable.Rows[0].ItemArray = SrcTable.Rows[0].ItemArray;
            DstTable.Rows[0]["GUID"] = sNewId;
            DstTable.Rows[0]["Created"] = sNow;
            DstTable.Rows[0]["Modified"] = sNow;

            NewInventorySet.SetValue("Name", sNewName);
            NewInventorySet.Update();

            return NewInventorySet.GetGUID();
        }
        /// <summary>
        /// An item counts as a BOM when at least one link row names it as parent; each call runs a
        /// database query.
        /// </summary>
        public bool IsBom()
        {
            return HasChildren();
        }
        public bool HasChildren()
        {
            string sId = GetGUID();
            InventoryBomItemSet ChildInventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            return (ChildInventoryBomItemSet.QueryByInventoryId(sId) > 0);
        }
        /// <summary>
        /// Items with BOM children get the BOM icon; others use the inventory image set in the
        /// constructor.
        /// </summary>
        public override string GetImageName()
        {
            if (this.HasChildren())
            {
                return Images.RECORD_INVBOM_ENABLED;
            }
            return this.sImageName;

        }
        public override string GetImageNameByActiveStatus(bool bActive)
        {
            if (bActive)
            {
                return sImageName;
            }
            return Images.RECORD_INVENTORY_ENABLED;
        }
        /// <summary>
        /// Runs the chosen script against this record and returns its result as the property value.
        /// Empty or unknown ids give an empty string. A script the logged-in user can't use gives
        /// 'Unavailable to this user'. Any exception is caught and its message returned in place of
        /// a value.
        /// </summary>
        public override string GetScriptValue(string sScriptId, BaseDisplayOptions DisplayOptions)
        {
            try
            {
                if (String.IsNullOrEmpty(sScriptId)) return "";

                ScriptSet ScriptSet = GetScriptSet(sScriptId, false);
                if (ScriptSet == null) return "";

                if (ScriptSet.CheckAvailableToLoggedInUser() == false)
                {
                    return "Unavailable to this user";
                }

                ScriptSet.Options = DisplayOptions;
                ScriptSet.sScriptTempInventoryId = GetValue("GUID");
                return ScriptSet.Run(this);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Accepts every import row without checks and leaves sError empty.
        /// </summary>
        public override bool CanImportDataRow(string[] ImportColumnNames, string[] RowValues, out string sError)
        {
            sError = "";
            return true;
        }
        /// <summary>
        /// Builds the per-record menu. It is empty when no record is loaded. Otherwise it holds an
        /// 'Inventory: name' menu with properties, new, rename, delete, duplicate and a
        /// last-30-days expenses window. The Admin menu with custom fields appears only when the
        /// selected set's table is 'inventory' in any case and the user is an admin. A missing
        /// login counts as not admin. Base-class items follow after a separator when there are any.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> CmdItems = new List<MenuCmdItem>();
            bool bAdmin = (GlobalVars.UserLogin != null) ? GlobalVars.UserLogin.bAdmin : false;
            bool bHasRecord = HasRecord();
            if (!bHasRecord)
            {
                return CmdItems;
            }
            bool bSelectedInventory = ((SelectedRecordset != null) && (SelectedRecordset.sDbTable.ToLower() == "inventory"));

            string sSelectedRecordName = GetName();

            MenuCmdItem EditMenu = new MenuCmdItem("Inventory: " + sSelectedRecordName,
                Images.RECORD_INVENTORY_ENABLED, null, null, null, null);

            EditMenu.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this, null, null));
            EditMenu.Items.Add(new MenuCmdItem("New inventory item", Images.ADD, this, typeof(InventorySet), null));
            // The rename prompt starts with the current name, and the duplicate prompt with ' -
            // Copy' added. PerformMenuItem reads the entered value back from the prompt.
            EditMenu.Items.Add(new MenuCmdItem("Rename", null, SelectedRecordset, this,
                Prompt.PromptForValue("Rename Item", "Enter a new name to proceed.", GetName(), false), null));
            EditMenu.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this,
                Prompt.SimpleYesNoConfirmation(
                    "Delete Item", String.Format("Are you sure you want to delete the inventory item?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetName())), null));
            EditMenu.Items.Add(new MenuCmdItem("Duplicate", null, SelectedRecordset, this,
                Prompt.PromptForValue("Duplicate Item", "Are you sure you want to duplicate this inventory item?\r\nEnter a new name to proceed.", GetName() + " - Copy", false), null));

            EditMenu.Items.Add(new MenuCmdItem("-", "", null, null, null, null));

            AddExpensesWindowLast30Days(EditMenu);

            CmdItems.Add(EditMenu);

            if (bSelectedInventory)
            {
                MenuCmdItem AdminMenu = new MenuCmdItem("Admin", Images.RECORD_USER_ENABLED, SelectedRecordset, this, null, null);
                AdminMenu.Items.Add(new MenuCmdItem("Custom fields", Images.GRID, this, "ShowCustomColumnsGridView", null));

                if (bAdmin)
                {
                    CmdItems.Add(AdminMenu);
                }
            }

            List<MenuCmdItem> CustomCmdItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if ((CustomCmdItems != null) && (CustomCmdItems.Count > 0))
            {
                CmdItems.Add(new MenuCmdItem("-", "", null, null, null, null));
                CmdItems.AddRange(CustomCmdItems);
            }

            return CmdItems;
        }
        /// <summary>
        /// Outside a record, only 'New inventory item' is offered.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> CmdItems = new List<MenuCmdItem>();
            CmdItems.Add(new MenuCmdItem("New inventory item", Images.ADD, this, typeof(InventorySet), null));
            return CmdItems;
        }
        /// <summary>
        /// Handles Duplicate and Rename here and passes every other menu text to the base class.
        /// sNewRecordId starts as this record's GUID, and only Duplicate replaces it with the
        /// copy's id. The prompt value is used only when a prompt exists and a non-empty value was
        /// entered. Otherwise the current name is used: for Rename that changes nothing, and for
        /// Duplicate the name passes through QueryUniqueName.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;
            sNewRecordId = GetGUID();

            string sId = GetGUID();
            string sName = GetName();

            switch (sMenuText)
            {
                case ("Duplicate"):
                    {
                        string sDuplicateValue = sName;
                        if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null) && (MenuCmdItem.Prompt.bValueEntered)
                            && (!String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue)))
                        {
                            sDuplicateValue = MenuCmdItem.Prompt.sValue;
                        }

                        sNewRecordId = Duplicate(sDuplicateValue);
                        break;
                    }
                case ("Rename"):
                    {
                        string sRenameValue = sName;
                        if ((MenuCmdItem != null) && (MenuCmdItem.Prompt != null) && (MenuCmdItem.Prompt.bValueEntered)
                            && (!String.IsNullOrEmpty(MenuCmdItem.Prompt.sValue)))
                        {
                            sRenameValue = MenuCmdItem.Prompt.sValue;
                        }

                        RenameAndUpdate(sRenameValue);
                        break;
                    }
                default:
                    {
                        base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
                        break;
                    }
            }
        }
        /// <summary>
        /// Adds a menu entry that opens an expense grid filtered to this item's GUID and the last
        /// 30 days. The content description ends in a fresh upper-case GUID, so each window built
        /// from it gets its own identifier.
        /// </summary>
        private void AddExpensesWindowLast30Days(MenuCmdItem Menu)
        {
            MenuCmdItem ViewExpensesAddOn = new MenuCmdItem("New Window: Expenses, last 30 days", "", null, null, null, null);
            NewWindowInfo NewEditorItemInfo = new NewWindowInfo();
            RecordsetGridDisplayOptions ExpenseQueryOptions = new RecordsetGridDisplayOptions(GlobalVars);
            ExpenseQueryOptions.SetFilterValue("Inventory", GetGUID());
            ExpenseQueryOptions.SetFilterValue("Date range", "Last 30 days");

            string sGuid = Guid.NewGuid().ToString().ToUpper();

            NewEditorItemInfo.Recordset = new ExpenseSet(GlobalVars);
            NewEditorItemInfo.DisplayOptionsOptions = ExpenseQueryOptions;
            NewEditorItemInfo.sTitle = "Expenses";
            NewEditorItemInfo.ContentType = CONTENTTYPE.EXPENSEGRID;
            NewEditorItemInfo.sContentDescription = CONTENTTYPE.GRIDWINDOW.ToString() + "-" + sGuid;
            ViewExpensesAddOn.NewWindowInfo = NewEditorItemInfo;
            ViewExpensesAddOn.TargetRecordset = this;
            ViewExpensesAddOn.SenderRecordset = this;

            Menu.Items.Add(ViewExpensesAddOn);
        }
        /// <summary>
        /// Lists every row of the global inventory set as a TreeListItem of name and GUID, each
        /// with the inventory image. With no tables loaded, the collection is empty.
        /// </summary>
        public System.ComponentModel.TypeConverter.StandardValuesCollection GetInventoryChoices()
        {
            ArrayList arr = new ArrayList();

            InventorySet InventorySet = GetGlobalInventorySet(true);
            if ((InventorySet.Tables == null) || (InventorySet.Tables.Count == 0))
            {
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(arr);
            }

            foreach (DataRow drv in InventorySet.Tables[0].Rows)
            {
                string sId = drv["GUID"].ToString();
                TreeListItem item = new TreeListItem(drv["Name"].ToString(), sId, Images.GetImageStatic(Images.RECORD_INVENTORY_ENABLED), 0);

                arr.Add(item);
            }
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(arr);
        }
        public override void CopyValuesFromRecordset(BaseDataSet SrcRecordset)
        {
            if (SrcRecordset == null)
            {
                return;
            }
        }
        /// <summary>
        /// Builds the grid WHERE text from the filter values. A 'Remove filter' value of
        /// 'Unfiltered', in any case, returns an empty clause at once and skips the record limit
        /// too. Otherwise the Created date range, item name and Text 1 to Text 3 helpers each
        /// append to sWhere through ref. The auto-filter record limit is applied last.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";
            string sAdd = "";
            string sFilter = DisplayOptions.GetFilterValue("Remove filter");
            if (!String.IsNullOrEmpty(sFilter))
            {
                if (String.Compare(sFilter, "Unfiltered", true) == 0)
                {
                    // Don't return a where clause
                    return "";
                }
            }

            sAdd = DisplayOptions.GetFilterValue("Created");
            DisplayOptions.AddDateRangeWhereClause(sAdd, "Inventory.Created", ref sWhere);

            sAdd = DisplayOptions.GetFilterValue("Item name");
            base.AddItemNameWhereClause(sAdd, "Inventory.[Name]", ref sWhere);

            sAdd = DisplayOptions.GetFilterValue("Text 1");
            AddDbColumnWhereClause(sAdd, "Inventory.Text1", ref sWhere);

            sAdd = DisplayOptions.GetFilterValue("Text 2");
            AddDbColumnWhereClause(sAdd, "Inventory.Text2", ref sWhere);

            sAdd = DisplayOptions.GetFilterValue("Text 3");
            AddDbColumnWhereClause(sAdd, "Inventory.Text3", ref sWhere);

            DisplayOptions.AddLimitRecordsToAutoFilter();
            return sWhere;
        }
        /// <summary>
        /// Sorts the grid by name ascending and sets sDbNameColumn back to Name, as the inline note
        /// says unique names depend on it.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns GridColumns = base.InitializeGridColumns(Options);

            GridColumns.sSortDbColumn = "Inventory.[Name]";
            GridColumns.bSortAscending = true;

            sDbNameColumn = "Name"; // to enforce unique names

            return GridColumns;
        }
        /// <summary>
        /// Starts from the property descriptors and adds an expenses total column, an attachment
        /// preview and two sparkline image columns. It marks the location, BOM, parent and
        /// clear-to-build columns as not sortable. Those columns are computed in
        /// GetPropertyObjectValue rather than read from a table column.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> AllGridColumns = CreateGridColumnsFromPropertyDescriptors();

            UserSet UserSet = new UserSet(GlobalVars);
            bool bCanViewSalary = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_SALARY);
            bool bCanViewClient = UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_COSTS_CLIENT);

            AddGridColumn(ref AllGridColumns, "TotalExp_Property", "Actual expenses", "", GridColumn.GRID_TOTAL.GT_NONE, 2);

            GridColumn AttachmentColumn = FindGridColumnByDbName(AllGridColumns, "Inventory.Attachments");
            if (AttachmentColumn != null)
            {
                // Attachments sort by their first 25 characters, written with LEFT for Access and
                // SUBSTRING for other databases because the two dialects name the function
                // differently.
                AttachmentColumn.sDbSqlOrderBy = (GlobalVars.bMsAccess ? "LEFT(Inventory.Attachments, 25)" : "SUBSTRING(Inventory.Attachments, 1, 25)");
            }
            AddGridColumn(ref AllGridColumns, "AttachmentsPreview_Property", "Attachments preview", "", GridColumn.GRID_TOTAL.GT_NONE, 0)
                .ColmType = GridColumn.ColumnType.Image;

            GridColumn Locations_Property = FindGridColumnByDbName(AllGridColumns, "Locations_Property");
            if (Locations_Property != null)
            {
                Locations_Property.bCanSortBy = false;
            }

            GridColumn QtyLocations_Property = FindGridColumnByDbName(AllGridColumns, "QtyLocations_Property");
            if (QtyLocations_Property != null)
            {
                QtyLocations_Property.bCanSortBy = false;
            }

            GridColumn CTB_Property = FindGridColumnByDbName(AllGridColumns, "CTB_Property");
            if (CTB_Property != null)
            {
                CTB_Property.bCanSortBy = false;
            }

            GridColumn CTBBreakdown_Property = FindGridColumnByDbName(AllGridColumns, "CTBBreakdown_Property");
            if (CTBBreakdown_Property != null)
            {
                CTBBreakdown_Property.bCanSortBy = false;
            }

            GridColumn BomItemQuantities_Property = FindGridColumnByDbName(AllGridColumns, "BomItemQuantities_Property");
            if (BomItemQuantities_Property != null)
            {
                BomItemQuantities_Property.bCanSortBy = false;
            }

            GridColumn BomItemNames_Property = FindGridColumnByDbName(AllGridColumns, "BomItemNames_Property");
            if (BomItemNames_Property != null)
            {
                BomItemNames_Property.bCanSortBy = false;
            }

            GridColumn Parents_Property = FindGridColumnByDbName(AllGridColumns, "Parents_Property");
            if (Parents_Property != null)
            {
                Parents_Property.bCanSortBy = false;
            }

            // Remove some columns not granted
            if (!bCanViewClient)
            {
                // Users without the UR_COSTS_CLIENT right lose both cost columns, the unit cost as
                // well as the client cost.
                RemoveGridColumnByDbName(AllGridColumns, "CostUnit");
                RemoveGridColumnByDbName(AllGridColumns, "CostClient");
            }

            // The sparkline columns hold images built per record for 7 and 30 days, so they get an
            // Image type and no sorting. Their values come from BuildSparklineColumnImage in
            // GetPropertyObjectValue.
            GridColumn sparkline7 = AddGridColumn(ref AllGridColumns, "Sparkline7_Property", "7-day", "", GridColumn.GRID_TOTAL.GT_NONE, 0);
            sparkline7.ValueType = typeof(System.Drawing.Image);
            sparkline7.ColmType = GridColumn.ColumnType.Image;
            sparkline7.bCanSortBy = false;

            GridColumn sparkline30 = AddGridColumn(ref AllGridColumns, "Sparkline30_Property", "30-day", "", GridColumn.GRID_TOTAL.GT_NONE, 0);
            sparkline30.ValueType = typeof(System.Drawing.Image);
            sparkline30.ColmType = GridColumn.ColumnType.Image;
            sparkline30.bCanSortBy = false;

            return AllGridColumns;
        }
        /// <summary>
        /// Base defaults followed by name, SKU and stock quantity.
        /// </summary>
        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> DefaultGridColumns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Inventory.[Name]");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Inventory.SKU");
            FindAndAddGridColumnByDbColumn(AllGridColumns, DefaultGridColumns, "Inventory.QtyInStock");
            return DefaultGridColumns;
        }
        /// <summary>
        /// Folder is always selected, while GetHiddenGroupColumns and GetDataGridViewAttributes
        /// hide it, so rows carry the value without showing it.
        /// </summary>
        public override void AddToGridColumnSelectClause(BaseDisplayOptions DisplayOptions, GridColumns Columns, ref string sSelect)
        {
            sSelect += ",\r\n    Inventory.Folder";
        }
        /// <summary>
        /// With grouping on, BOM parents get the BOM icon first; the folder hierarchy is rebuilt in
        /// every case.
        /// </summary>
        public override void InsertSummaryRows(RecordsetGridDisplayOptions DisplayOptions)
        {
            if (DisplayOptions.bGroupRecords)
            {
                MarkBomItemsAsSummaryRows();
            }

            RebuildRecordHierarchyByFolder();
        }
        /// <summary>
        /// Sets the BOM icon on each loaded row that has at least one child link. It runs one link
        /// query per row, so its cost grows with the number of rows.
        /// </summary>
        void MarkBomItemsAsSummaryRows()
        {
            if (Tables == null || Tables.Count == 0)
            {
                return;
            }

            foreach (DataRow dRow in Tables[0].Rows)
            {
                string sId = dRow[COL_GUID].ToString();

                InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
                if (InventoryBomItemSet.QueryByInventoryId(sId) > 0)
                {
                    dRow[BaseDataSet.COL_IMAGENAME] = Images.RECORD_INVBOM_ENABLED;
                }
            }
        }
        void AddInventoryBomItems()
        {
            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            InventoryBomItemSet.sDbOrderBy = "InventoryID, [Order]";
            InventoryBomItemSet.QueryAll();

            DataTable ListTable = Tables[this.sDbTable];
            DataTable SrcTable = InventoryBomItemSet.Tables[InventoryBomItemSet.sDbTable];

            if ((ListTable == null) || (SrcTable == null))
            {
                return;
            }

            foreach (DataRow dRow in SrcTable.Rows)
            {
                string sItemId = dRow["InvItemID"].ToString();
                string sInvId = dRow["InventoryID"].ToString();

                InventorySet InventorySet = GetInventorySet(sItemId, false);
                if (InventorySet != null)
                {
                    if ((InventorySet.Tables != null)
                        && (InventorySet.Tables.Count > 0)
                        && (InventorySet.Tables[0] != null)
                        && (InventorySet.Tables[0].Rows.Count > 0))
                    {
                        DataRow invSrcRow = InventorySet.Tables[0].Rows[0];
                        string sId = invSrcRow[COL_GUID].ToString();
                        string sInventoryName = invSrcRow[COL_NAME].ToString();

                        for (int i = ListTable.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow dInvRow = ListTable.Rows[i];
                            if (dInvRow[COL_GUID].ToString() == sInvId)
                            {
                                // Copy the inventory subitem
                                DataRow newSubRow = ListTable.NewRow();
                                newSubRow[BaseDataSet.COL_GUID] = sId;
                                newSubRow[BaseDataSet.COL_NAME] = sInventoryName;
                                newSubRow[BaseDataSet.COL_LEVEL] = Globals.StringToLong(dInvRow[BaseDataSet.COL_LEVEL]) + 1;
                                newSubRow[BaseDataSet.COL_DBTABLE] = sDbTable;
                                newSubRow[BaseDataSet.COL_RECORDSET] = InventorySet;
                                newSubRow[COL_IMAGENAME] = GetImageName();

                                ListTable.Rows.InsertAt(newSubRow, i + 1);

                                dInvRow[BaseDataSet.COL_SUMMARY] = true;
                                dInvRow[BaseDataSet.COL_GROUP] = true;
                                dInvRow[COL_IMAGENAME] = Images.RECORD_INVBOM_ENABLED;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Folder is always hidden. Name is hidden as well when records are neither grouped nor
        /// totalled at the top.
        /// </summary>
        public override void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();
            HiddenColumns.Add("Folder");

            if (!bGroupRecords && !bTotalsAtTop)
            {
                // The "group" (totals) are not viewed; no need for "Group" column. 
                HiddenColumns.Add("Name");
            }
        }
        /// <summary>
        /// Adds Folder to the hidden columns of the base attributes too.
        /// </summary>
        public override DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Attributes = base.GetDataGridViewAttributes(bGroupRecords, bTotalsAtTop);
            Attributes.HiddenColumns.Add("Folder");
            return Attributes;
        }
        public void SetInventoryBomItems(object obj)
        {
            ArrayList AddedColumns = obj as ArrayList;

            string sCsvData = obj as string;
            if (sCsvData != null)
            {
                AddedColumns = Globals.StringToArray(sCsvData, ',');
            }
        }
        /// <summary>
        /// Replaces all location rows of this item from a comma-separated string of 'Name(qty)'
        /// entries. A string or DBNull is accepted, and DBNull acts as an empty string; other types
        /// change nothing. The literal 'No locations' leaves the rows as they are. Existing rows
        /// are deleted before parsing, so an empty string removes every location.
        /// </summary>
        public void SetInventoryLocations(object obj)
        {
            if ((obj is string) || (obj is DBNull))
            {
                string sValue = obj as string;
                if (sValue == null)
                {
                    sValue = "";
                }
                if (sValue == "No locations")
                {
                    // No update
                    return;
                }

                InventoryLocationSet InventoryLocationSet = new InventoryLocationSet(GlobalVars);
                InventoryLocationSet.DeleteAllRecordsById("InventoryID", GetGUID());

                List<string> LocationNames = new List<string>();
                List<string> LocationQtys = new List<string>();
                ArrayList AddedColumns = Globals.StringToArray(sValue, ',');

                if ((AddedColumns != null) && (AddedColumns.Count > 0))
                {
                    for (int i = 0; i < AddedColumns.Count; i++)
                    {
                        string sLocationAndQty = (string)AddedColumns[i];

                        if (!String.IsNullOrEmpty(sLocationAndQty))
                        {
                            string sLocationName = sLocationAndQty;
                            string sQty = "0";
                            // Only the first '(' and the first ')' count, and '(' must not be the
                            // first character. Example: 'Shelf A(5)' gives name 'Shelf A' and qty
                            // 5, while 'Shelf A (5)' keeps the trailing space in the name. 'Bin 2'
                            // without brackets gives qty 0, and '(5)' is taken whole as the name
                            // with qty 0.
                            int nStart = sLocationAndQty.IndexOf("(");
                            int nEnd = sLocationAndQty.IndexOf(")");
                            if ((nStart > 0) && (nEnd > nStart))
                            {
                                sLocationName = sLocationAndQty.Substring(0, nStart);
                                sQty = sLocationAndQty.Substring(nStart + 1, (nEnd - nStart - 1));
                            }

                            if (!String.IsNullOrEmpty(sLocationName))
                            {
                                LocationNames.Add(sLocationName);
                                LocationQtys.Add(sQty);
                            }
                        }
                    }
                }

                if (LocationNames.Count > 0)
                {
                    // Create InventoryLocations
                    for (int i = 0; i < LocationNames.Count; i++)
                    {
                        InventoryLocationSet NewInventoryLocationSet = new InventoryLocationSet(GlobalVars);
                        // Each entry gets its own InventoryLocationSet, with the quantity text
                        // converted by StringToDouble.
                        NewInventoryLocationSet.CreateNewInventoryLocation(LocationNames[i], Globals.StringToDouble(LocationQtys[i]), GetGUID());
                    }
                }
            }
        }
        /// <summary>
        /// Builds the locations editor table. Each location with a non-blank name gets a row with
        /// its GUID, name, quantity and a delete action tag. A final 'Add new location' row
        /// follows. Action strings join TAG-FUNCTION and TAG-IMAGE parts with '~', quoting the
        /// table name, item id and location name.
        /// </summary>
        public DataTable BuildLocationsEditorDataTable()
        {
            string sInventoryId = GetGUID();

            DataTable LocationsTable = new DataTable();
            LocationsTable.Columns.Add("GUID");
            LocationsTable.Columns.Add("Location");
            LocationsTable.Columns.Add(COL_INVENTORYQTY);
            LocationsTable.Columns.Add("Action");

            string sId = GetGUID();
            InventoryLocationSet InventoryLocationSet = new InventoryLocationSet(GlobalVars);
            if (InventoryLocationSet.QueryByInventoryId(sId) != 0)
            {
                DataTable LocationDbTable = InventoryLocationSet.Tables[InventoryLocationSet.sDbTable];
                if (LocationDbTable != null)
                {
                    for (int i = 0; i < LocationDbTable.Rows.Count; i++)
                    {
                        DataRow LocationRow = LocationDbTable.Rows[i];
                        string sGuid = LocationRow["GUID"].ToString();
                        string sLocation = LocationRow["Location"].ToString();
                        string sQty = LocationRow[COL_INVENTORYQTY].ToString();

                        // Rows with a blank name after trimming are left out of the editor but
                        // still count in QueryQtyInLocationsAsDouble.
                        if (!String.IsNullOrEmpty(sLocation.Trim()))
                        {
                            string sActions = "TAG-FUNCTION:OnDeleteInventoryLocation(\"" + sDbTable +
                                    "\", \"" + sInventoryId + "\", \"" + sLocation + "\")~TAG-IMAGE:" + Images.DELETE;


                            DataRow NewDataRow = LocationsTable.NewRow();
                            NewDataRow["GUID"] = sGuid;
                            NewDataRow["Location"] = sLocation;
                            NewDataRow[COL_INVENTORYQTY] = sQty;
                            NewDataRow["Action"] = sActions;
                            LocationsTable.Rows.Add(NewDataRow);
                        }
                    }
                }
            }

            // The add row comes last and has an empty GUID, which sets it apart from stored
            // locations.
            DataRow ItemRow = LocationsTable.NewRow();
            ItemRow["GUID"] = "";
            ItemRow["Location"] = "Add new location";
            ItemRow["Action"] = "TAG-FUNCTION:OnAddInventoryLocation(\"" + sDbTable + "\", \"" + sInventoryId + "\")~TAG-IMAGE:" + Images.ADD;
            LocationsTable.Rows.Add(ItemRow);

            return LocationsTable;
        }
        /// <summary>
        /// Gives a one-line summary such as 'Shelf A: 5.00, Bin 2: 1.50' from location rows with
        /// non-blank names, with quantities shown to two decimals. With no such rows, it falls back
        /// to 'Location: ' plus the single Location field. It returns an empty string when that is
        /// blank too.
        /// </summary>
        public string BuildStockLocationText()
        {
            string sLocations = "";

            InventoryLocationSet InventoryLocationSet = new InventoryLocationSet(GlobalVars);
            InventoryLocationSet.QueryByInventoryId(GetGUID());
            DataTable LocationsTable = InventoryLocationSet.Tables[InventoryLocationSet.sDbTable];
            if (LocationsTable != null)
            {
                for (int i = 0; i < LocationsTable.Rows.Count; i++)
                {
                    DataRow ItemRow = LocationsTable.Rows[i];
                    string sItemLocation = ItemRow["Location"].ToString().Trim();
                    if (!String.IsNullOrEmpty(sItemLocation)) 
                    {
                        double dQty = Globals.StringToDouble(ItemRow[COL_INVENTORYQTY].ToString());

                        if (!String.IsNullOrEmpty(sLocations))
                        {
                            sLocations += ", ";
                        }
                        sLocations += sItemLocation + ": " + dQty.ToString("F2");
                    }
                }
            }

            if (!String.IsNullOrEmpty(sLocations))
            {
                return sLocations;
            }

            string sLocation = GetValue("Location").Trim();
            if (!String.IsNullOrEmpty(sLocation))
            {
                return "Location: " + sLocation;
            }
            return "";
        }
        /// <summary>
        /// Name, Code and SKU are the fields passed to the base class's reserved keyword check.
        /// </summary>
        protected override List<string> GetReservedKeywordCheckFields()
        {
            List<string> CheckFields = new List<string>();
            CheckFields.Add("Name");
            CheckFields.Add("Code");
            CheckFields.Add("SKU");
            return CheckFields;
        }
        /// <summary>
        /// Sums the quantities of every location row of this item, blank names included; with no
        /// table it returns 0. Example: rows of 3 and 4.5 give 7.5.
        /// </summary>
        public double QueryQtyInLocationsAsDouble()
        {
            InventoryLocationSet InventoryLocationSet = new InventoryLocationSet(GlobalVars);
            InventoryLocationSet.QueryByInventoryId(GetGUID());
            DataTable LocationsTable = InventoryLocationSet.Tables[InventoryLocationSet.sDbTable];
            if (LocationsTable != null)
            {
                double dTotalQty = 0;
                for (int i = 0; i < LocationsTable.Rows.Count; i++)
                {
                    DataRow ItemRow = LocationsTable.Rows[i];
                    string sGuid = ItemRow["GUID"].ToString();
                    string sLocation = ItemRow["Location"].ToString();
                    double dQty = Globals.StringToDouble(ItemRow[COL_INVENTORYQTY].ToString());

                    dTotalQty += dQty;
                }

                return dTotalQty;
            }
            return 0;
        }
        public double GetQtyInStock()
        {
            return GetValueAsDouble("QtyInStock");
        }
        /// <summary>
        /// Sets stock to an absolute value by passing the difference to AdjustQtyInStock as an add.
        /// The reorder crossing check and the BOM cascade therefore run as for any adjustment.
        /// Example: stock 10 and a new value of 4 give a change of -6. With a link quantity of 2,
        /// each child of this item is adjusted by -12.
        /// </summary>
        public void SetQtyInStockUpdate(double dNewQtyInStock)
        {
            // We want to also add to inventory report and 
            // use same calculation as with AdjustQtyInStock (Reorder if needed)

            double dQtyInStock = GetQtyInStock();

            double dQtyChange = dNewQtyInStock - dQtyInStock;

            InventorySet InventorySet = new InventorySet(GlobalVars);
            InventorySet.AdjustQtyInStock(GetGUID(), dQtyChange, 1);
        }
        /// <summary>
        /// Returns the larger of the location total and QtyInStock; 7.5 in locations and 6 in stock
        /// give 7.5.
        /// </summary>
        public double QueryMaxQtyInStockOrInLocations()
        {
            // Max qty in stock

            double dQtyInLocations = QueryQtyInLocationsAsDouble();
            double dQtyInStock = GetQtyInStock();

            return Math.Max(dQtyInLocations, dQtyInStock);
        }
        /// <summary>
        /// Makes QtyInStock equal the location total through SetQtyInStockUpdate and returns that
        /// total.
        /// </summary>
        public double UpdateQtyInStockFromLocations()
        {
            double dQtyInLocations = QueryQtyInLocationsAsDouble();

            SetQtyInStockUpdate(dQtyInLocations);

            return dQtyInLocations;
        }
        /// <summary>
        /// Resolves ManagerID to the user's 'User' field, or an empty string when no user is found.
        /// </summary>
        public string GetManagerName()
        {
            string sManagerId = GetValue("ManagerID");

            UserSet UserSet = GetUserSet(sManagerId, false);
            if (UserSet == null)
            {
                return "";
            }

            return UserSet.GetValue("User");
        }
        /// <summary>
        /// Takes the Value of a TreeListItem or a plain string; any other non-null object keeps the
        /// current id. sNoItems or an empty value clears the manager. An id that doesn't verify is
        /// looked up through QueryByNameOrId. If that result still doesn't verify, the stored value
        /// stays as it was.
        /// </summary>
        public void SetManagerId(object obj)
        {
            if (obj == null) return;

            string sManagerId = GetValue("ManagerID");
            if (obj is TreeListItem)
            {
                sManagerId = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sManagerId = (string)obj;
            }

            if (sManagerId == sNoItems)
            {
                sManagerId = "";
            }
            if (String.IsNullOrEmpty(sManagerId))
            {
                SetValue("ManagerId", sManagerId);
                return;
            }

            UserSet UserSet = new UserSet(GlobalVars);
            if (UserSet.VerifyUserId(sManagerId) == false)
            {
                UserSet FindUserSet = new UserSet(GlobalVars);
                sManagerId = FindUserSet.QueryByNameOrId(sManagerId);
                if (FindUserSet.VerifyUserId(sManagerId) == false)
                {
                    return;
                }
            }
            SetValue("ManagerId", sManagerId);
        }
        /// <summary>
        /// Applies SetManagerId, then calls GetUserSet for the new id only when the id changed,
        /// ignoring case.
        /// </summary>
        public void SetManagerIdUpdate(object obj)
        {
            string sOldValue = GetValue("ManagerID");
            SetManagerId(obj);
            string sValue = GetValue("ManagerID");

            if (String.Compare(sOldValue, sValue, true) != 0)
            {
                // update
                GetUserSet(sValue, false);
            }
        }
        /// <summary>
        /// Name of the reorder template project, or empty when the id doesn't resolve.
        /// </summary>
        public string GetReorderProjectName()
        {
            string sReorderProjectID = GetValue("ReorderProjectID");

            ProjectSet ProjectSet = GetProjectSet(sReorderProjectID, false);
            if (ProjectSet == null)
            {
                return "";
            }

            return ProjectSet.GetValue("Name");
        }
        /// <summary>
        /// Uses the same input handling as SetManagerId for the reorder project. An empty value,
        /// the all-items or no-items markers, or 'none' in any case clears the field. An id that
        /// fails verification is looked up by name or id, and the field stays unchanged if that
        /// fails too.
        /// </summary>
        public void SetReorderProjectId(object obj)
        {
            if (obj == null) return;

            string sReorderProjectID = GetValue("ReorderProjectID");
            if (obj is TreeListItem)
            {
                sReorderProjectID = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sReorderProjectID = (string)obj;
            }

            ProjectSet ProjectSet = new ProjectSet(GlobalVars);
            if ((String.IsNullOrEmpty(sReorderProjectID)) ||
                sReorderProjectID == ProjectSet.sAllItems || sReorderProjectID  == ProjectSet.sNoItems
                    || (sReorderProjectID.ToLower () == "none"))
            {
                SetValue("ReorderProjectID", "");
                return;
            }

            if (ProjectSet.VerifyProjectId(sReorderProjectID) == false)
            {
                ProjectSet FindProjectSet = new ProjectSet(GlobalVars);
                sReorderProjectID = FindProjectSet.QueryByNameOrId(sReorderProjectID);
                if (FindProjectSet.VerifyProjectId(sReorderProjectID) == false)
                {
                    return;
                }
            }
            SetValue("ReorderProjectID", sReorderProjectID);
        }
        /// <summary>
        /// GetProjectSet is called only when the stored id actually changed, ignoring case.
        /// </summary>
        public void SetReorderProjectIdUpdate(object obj)
        {
            string sOldValue = GetValue("ReorderProjectID");
            SetReorderProjectId(obj);
            string sValue = GetValue("ReorderProjectID");

            if (String.Compare(sOldValue, sValue, true) != 0)
            {
                // update
                GetProjectSet(sValue, false);
            }
        }
        public string GetReorderScriptName()
        {
            string sReorderScriptID = GetValue("ReorderScriptID");

            ScriptSet ScriptSet = GetScriptSet(sReorderScriptID, false);
            if (ScriptSet == null)
            {
                return "";
            }

            return ScriptSet.GetValue("Name");
        }
        /// <summary>
        /// Clears the script on the same markers as the project setter. Any other string or
        /// TreeListItem value is stored as given, with no check against existing scripts.
        /// </summary>
        public void SetReorderScriptId(object obj)
        {
            if (obj == null) return;

            string sReorderScriptID = GetValue("ReorderScriptID");
            if (obj is TreeListItem)
            {
                sReorderScriptID = ((TreeListItem)obj).Value.ToString();
            }
            else if (obj is string)
            {
                sReorderScriptID = (string)obj;
            }

            ScriptSet ScriptSet = new ScriptSet(GlobalVars);
            if ((String.IsNullOrEmpty(sReorderScriptID)) ||
                sReorderScriptID == ScriptSet.sAllItems || sReorderScriptID == ScriptSet.sNoItems
                    || (sReorderScriptID.ToLower () == "none"))
            {
                // No script
                SetValue("ReorderScriptID", "");
                return;
            }

            SetValue("ReorderScriptID", sReorderScriptID);
        }
        /// <summary>
        /// As with the manager and project setters, GetScriptSet is called only when the id
        /// changed.
        /// </summary>
        public void SetReorderScriptIdUpdate(object obj)
        {
            string sOldValue = GetValue("ReorderScriptID");
            SetReorderScriptId(obj);
            string sValue = GetValue("ReorderScriptID");

            if (String.Compare(sOldValue, sValue, true) != 0)
            {
                // update
                GetScriptSet(sValue, false);
            }
        }
        /// <summary>
        /// Explodes the BOM under this item into a node tree once and derives both results from
        /// that tree. The clear-to-build number comes from ClearToBuild, and the per-item breakdown
        /// text from BuildBreakdown.
        /// </summary>
        public double QueryClearToBuild(ref List<string> IncludedIds, out string sCTBBreakdown)
        {
            sCTBBreakdown = "";

            InventoryBomExplosion InventoryBomExplosion = new InventoryBomExplosion(GlobalVars);
            InventoryBomNode Heap = InventoryBomExplosion.Explode(GetGUID());

            double dMinIter = InventoryBomExplosion.ClearToBuild(Heap);

            // Also return a breakdown for all sub items
            sCTBBreakdown = InventoryBomExplosion.BuildBreakdown(Heap);

            return dMinIter;
        }
        /// <summary>
        /// Runs the full explosion and keeps only the breakdown text.
        /// </summary>
        public string QueryClearToBuildBreakdownAsString()
        {
            string sBreakdown = "";
            List<string> IncludedIds = new List<string>();
            QueryClearToBuild(ref IncludedIds, out sBreakdown);
            return sBreakdown;
        }
        /// <summary>
        /// Lists direct children as 'Name[qty]' joined by ', ', for example 'Bolt[4.00],
        /// Nut[2.50]'. Their names come back through sBomItemNames, built with AddToCommaSepList.
        /// Links pointing back at this item, and children that can't be loaded, are skipped. With
        /// no links, both outputs stay empty.
        /// </summary>
        public string QueryBomItemQuantitiesAsString(out string sBomItemNames)
        {
            // Returns all child BOM items in this format
            // ChildItem[quantity], ChildItem[quantity], ...
            //
            sBomItemNames = "";

            string sValue = "";
            string sInventoryId = GetGUID();

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            if (InventoryBomItemSet.QueryByInventoryId(sInventoryId) == 0)
            {
                return "";
            }

            if (InventoryBomItemSet.Tables == null || InventoryBomItemSet.Tables.Count == 0)
            {
                return "";
            }

            DataTable imported = InventoryBomItemSet.Tables[InventoryBomItemSet.sDbTable];
            if (imported == null || imported.Rows == null || imported.Rows.Count == 0)
            {
                return "";
            }

            foreach (DataRow dRow in imported.Rows)
            {
                string sInvItemId = dRow["InvItemID"].ToString();
                if (String.Compare(sInvItemId, sInventoryId, true) != 0)
                {
                    InventorySet InventorySet = GetInventorySet(sInvItemId, false);
                    if (InventorySet != null)
                    {
                        string sName = InventorySet.GetName();
                        double dQty = Globals.StringToDouble(dRow[COL_INVENTORYQTY].ToString());

                        if (!String.IsNullOrEmpty(sValue)) { sValue += ", "; }

                        sValue += sName + "[" + dQty.ToString("F2") + "]";

                        sBomItemNames = Globals.AddToCommaSepList(sBomItemNames, sName, true);
                    }
                }
            }

            return sValue;
        }
        /// <summary>
        /// Reuses the quantities query and keeps only the names output.
        /// </summary>
        public string QueryBomItemNamesAsString()
        {
            // Returns all child BOM items in this format
            // ChildItem, ChildItem, ...
            //
            string sBomItemNames = "";
            QueryBomItemQuantitiesAsString(out sBomItemNames);

            return sBomItemNames;
        }
        /// <summary>
        /// Depth-first walk over the BOM links below this item. IncludedIds holds the child ids on
        /// the current path. A child already in it, or a link back to this item itself, is recorded
        /// in CircularIds.
        /// </summary>
        public bool QueryHasCircularBomItems(ref List<string> IncludedIds, ref List<string> CircularIds)
        {
            // The self-link check catches an item linked to itself. The IncludedIds check catches
            // longer loops, but the starting item is never added, so a loop back to it shows one
            // step later. Example with A>B and B>A, starting at A: B is added, A is added while
            // walking B, and walking A finds B already listed, so B is recorded. Each id is
            // removed after its subtree, so A>B, A>C, B>D, C>D is not reported.
            string sInventoryId = GetGUID();
            string sName = GetName(); // for debugging

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            if (InventoryBomItemSet.QueryByInventoryId(sInventoryId) == 0)
            {
                return false;
            }

            if (InventoryBomItemSet.Tables == null || InventoryBomItemSet.Tables.Count == 0)
            {
                return false;
            }

            DataTable imported = InventoryBomItemSet.Tables[InventoryBomItemSet.sDbTable];
            if (imported == null || imported.Rows == null || imported.Rows.Count == 0)
            {
                return false;
            }

            bool bHasCircular = false;

            foreach (DataRow dRow in imported.Rows)
            {
                string sInvItemId = dRow["InvItemID"].ToString();
                if (String.Compare(sInvItemId, sInventoryId, true) == 0)
                {
                    // Circular detected: Parent is the same (simple case only)
                    bHasCircular = true;

                    if (CircularIds.IndexOf(sInvItemId) < 0)
                    {
                        CircularIds.Add(sInvItemId);
                    }
                }
                else
                {
                    // Parent may not be itself but still have circular reference
                    InventorySet InventorySet = GetInventorySet(sInvItemId, false);
                    if (InventorySet != null)
                    {
                        string sSubName = InventorySet.GetName();

                        if (IncludedIds.IndexOf(sInvItemId) >= 0)
                        {
                            // Circular detected from sub item:
                            // Example A>B, B>C and C>A
                            bHasCircular = true;

                            if (CircularIds.IndexOf(sInvItemId) < 0)
                            {
                                CircularIds.Add(sInvItemId);
                            }
                        }
                        else
                        {
                            // Added before recursing, so a revisit along the same path stops the
                            // descent. This is what keeps the recursion finite on looped links.
                            IncludedIds.Add(sInvItemId);
                            if (InventorySet.QueryHasCircularBomItems(ref IncludedIds, ref CircularIds))
                            {
                                bHasCircular = true;
                            }
                            IncludedIds.Remove(sInvItemId);
                        }
                    }
                }
            }
            return bHasCircular;
        }
        /// <summary>
        /// Runs the walk with a fresh path list. When a loop is found, it turns the recorded ids
        /// into names, one per line, after a fixed sentence. If none of the ids load, a generic
        /// sentence without names is used. CircularIds is appended to, not cleared, so ids already
        /// in the caller's list are named too.
        /// </summary>
        public bool QueryHasCircularBomItems(ref List<string> CircularIds, out string sError)
        {
            sError = "";
            List<string> IncludedIds = new List<string>();
            bool bHasCircular = QueryHasCircularBomItems(ref IncludedIds, ref CircularIds);
            if (bHasCircular)
            {
                string sNames = "";
                foreach (string sCircularId in CircularIds)
                {
                    InventorySet InventorySet = GetInventorySet(sCircularId, false);
                    if (InventorySet != null)
                    {
                        string sName = InventorySet.GetName();
                        if (!String.IsNullOrEmpty(sNames))
                        {
                            sNames += "\r\n";
                        }
                        sNames += sName;
                    }
                }
                if (!String.IsNullOrEmpty(sNames))
                {
                    sError = "These inventory items cause a circular reference. They cannot be added as Bom items.\r\n\r\n";
                    sError += sNames;
                }
                else
                {
                    sError = "Some inventory items cause a circular reference. They cannot be added as Bom items.";
                }
            }

            return bHasCircular;
        }

        /// <summary>
        /// Finds the links where this item is the child and lists each parent's name through
        /// AddToCommaSepList. Parents that can't be loaded are skipped, and no links give an empty
        /// string.
        /// </summary>
        public string QueryParentNames()
        {
            // Returns all parent BOM items in this format
            // ParentItem, ParentItem, ...
            //
            string sParentNames = "";

            string sInventoryId = GetGUID();

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            if (InventoryBomItemSet.QueryByInvItemIdOnly(sInventoryId) == 0)
            {
                return "";
            }

            DataTable imported = InventoryBomItemSet.Tables[InventoryBomItemSet.sDbTable];
            if (imported == null || imported.Rows == null || imported.Rows.Count == 0)
            {
                return "";
            }

            foreach (DataRow dRow in imported.Rows)
            {
                string sParentInventoryId = dRow["InventoryID"].ToString();
                InventorySet ParentInventorySet = GetInventorySet(sParentInventoryId, false);
                if (ParentInventorySet != null)
                {
                    string sParentInventoryName = ParentInventorySet.GetName();
                    sParentNames = Globals.AddToCommaSepList(sParentNames, sParentInventoryName, true);
                }
            }

            return sParentNames;
        }
        /// <summary>
        /// Builds the BOM editor table. Each child link that loads gets a row with the three ids, a
        /// clickable icon, the child's name, the link quantity, and move up, move down and remove
        /// action tags. A final add row follows. Each child is loaded and asked IsBom and
        /// GetImageName, so every row costs further queries.
        /// </summary>
        public DataTable BuildInventoryBomEditorDataTable(string sPropertyId, string SelectedRecordId)
        {
            string sInventoryId = GetGUID();

            DataTable InventoryBomDataTable = new DataTable();
            InventoryBomDataTable.Columns.Add(COL_INVENTORYINVID);
            InventoryBomDataTable.Columns.Add(COL_INVENTORYINVBOMITEMID);
            InventoryBomDataTable.Columns.Add(COL_INVENTORYINVITEMID);
            InventoryBomDataTable.Columns.Add("Icon");
            InventoryBomDataTable.Columns.Add(COL_INVENTORYITEM);
            InventoryBomDataTable.Columns.Add(COL_INVENTORYQTY);
            InventoryBomDataTable.Columns.Add("MoveUp");
            InventoryBomDataTable.Columns.Add("MoveDn");
            InventoryBomDataTable.Columns.Add("Action");

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            InventoryBomItemSet.QueryByInventoryId(sInventoryId);

            DataTable invSetTable = InventoryBomItemSet.Tables["InventoryBomItems"];
            if (invSetTable == null)
            {
                return InventoryBomDataTable;
            }

            foreach (DataRow dItemRow in invSetTable.Rows)
            {
                string sItemBomId = dItemRow["GUID"].ToString();
                string sInvItemId = dItemRow["InvItemID"].ToString();

                InventorySet InventorySet = GetInventorySet(sInvItemId, false);
                if (InventorySet != null)
                {
                    string sInvItemName = InventorySet.GetName();
                    bool bIsBom = InventorySet.IsBom();
                    string sIcon = InventorySet.GetImageName();
                    string sQty = dItemRow[COL_INVENTORYQTY].ToString();

                    // The click tag passes the property id, the child set's runtime type name,
                    // this table name, the selected record id and the child id to
                    // OnPropertyEditorItemClicked.
                    string sClickIcon = "TAG-IMAGE:" + sIcon +
                            "~TAG-FUNCTION:OnPropertyEditorItemClicked(\"\", \"" + sPropertyId + "\", \"" + InventorySet.GetType().ToString() + "\", \"" + sDbTable + "\", \"" + SelectedRecordId + "\", \"" + sInvItemId + "\")";

                    string sActionUp = "TAG-FUNCTION:OnMoveInventoryBomItem(\"" + sDbTable +
                            "\", \"" + sInventoryId + "\", \"" + sItemBomId + "\", \"" + sInvItemId + "\", \"" + sInvItemName + "\", \"true\")~TAG-IMAGE:" + Images.UP;
                    string sActionDn = "TAG-FUNCTION:OnMoveInventoryBomItem(\"" + sDbTable +
                            "\", \"" + sInventoryId + "\", \"" + sItemBomId + "\", \"" + sInvItemId + "\", \"" + sInvItemName + "\", \"false\")~TAG-IMAGE:" + Images.DOWN;

                    string sActions = "TAG-FUNCTION:OnRemoveInventoryBomItem(\"" + sDbTable +
                            "\", \"" + sInventoryId + "\", \"" + sItemBomId + "\", \"" + sInvItemId + "\", \"" + sInvItemName + "\")~TAG-IMAGE:" + Images.DELETE;

                    DataRow NewDataRow = InventoryBomDataTable.NewRow();
                    NewDataRow[COL_INVENTORYINVID] = sInventoryId;
                    NewDataRow[COL_INVENTORYINVBOMITEMID] = sItemBomId;
                    NewDataRow[COL_INVENTORYINVITEMID] = sInvItemId;
                    NewDataRow["Icon"] = sClickIcon;
                    NewDataRow[COL_INVENTORYITEM] = sInvItemName;
                    NewDataRow[COL_INVENTORYQTY] = sQty;
                    NewDataRow["MoveUp"] = sActionUp;
                    NewDataRow["MoveDn"] = sActionDn;
                    NewDataRow["Action"] = sActions;
                    InventoryBomDataTable.Rows.Add(NewDataRow);
                }
            }

            DataRow ItemRow = InventoryBomDataTable.NewRow();
            ItemRow[COL_INVENTORYINVID] = sInventoryId;
            ItemRow[COL_INVENTORYITEM] = "Add a new inventory item to the BOM";
            // A fresh GUID in TAG-ID gives the add button a distinct id each time the table is
            // built.
            ItemRow["Action"] = "TAG-FUNCTION:OnAddInventoryBomItemByPopupList(this, \"" + sDbTable + "\", \"" + SelectedRecordId + "\")~TAG-IMAGE:" +
                Images.ADD + "~TAG-ID:AddBomItemsImg-" + Guid.NewGuid().ToString();

            InventoryBomDataTable.Rows.Add(ItemRow);

            return InventoryBomDataTable;
        }
        /// <summary>
        /// Collects the attachment HTML of each child item into stacked blocks, each headed by the
        /// child's HTML-encoded name. Children with no attachment HTML, or that can't be loaded,
        /// are left out. With no link table, the result is an empty string.
        /// </summary>
        public string GetnventoryBomObjectHtml(int nMaxHeight)
        {
            string sInventoryId = GetGUID();

            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet(GlobalVars);
            InventoryBomItemSet.QueryByInventoryId(sInventoryId);

            DataTable invSetTable = InventoryBomItemSet.Tables["InventoryBomItems"];
            if (invSetTable == null)
            {
                return "";
            }

            string sHtml = "";

            foreach (DataRow dItemRow in invSetTable.Rows)
            {
                string sInvItemId = dItemRow["InvItemID"].ToString();

                InventorySet InventorySet = GetInventorySet(sInvItemId, false);
                if (InventorySet != null)
                {
                    string sInvItemHtml = InventorySet.GetAttachmentsObjectHtml(nMaxHeight);
                    if (!String.IsNullOrEmpty(sInvItemHtml))
                    {
                        string sInvItemName = System.Net.WebUtility.HtmlEncode(InventorySet.GetName());
                        sHtml += "<div style=\"width: 100%; margin-bottom: 8px;\">" +
                            "<div style=\"font-weight: 700; padding: 2px 0;\">" + sInvItemName + "</div>" +
                            sInvItemHtml + "</div>";
                    }
                }
            }
            return (sHtml);
        }
        /// <summary>
        /// Both attachment properties map to the Inventory.Attachments column; other properties use
        /// the base mapping.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {
                case ("Attachments_Property"):
                    {
                        return "Inventory.Attachments";
                    }
                case ("AttachmentsPreview_Property"):
                    {
                        return "Inventory.Attachments";
                    }
                default:
                    {
                        return base.GetDbColumnFromProperty(sProperty);
                    }
            }
        }
        /// <summary>
        /// Supplies computed property values. CTB and CTB Breakdown each run a full BOM explosion.
        /// The quantity, name and parent lists each query the link table. Showing several of these
        /// properties together repeats that work.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case ("Inventory_Bom_Property"):
                    {
                        return (new InventoryBomProperty(this));
                    }
                case ("Locations_Property"):
                    {
                        return (new InventoryLocationsProperty(this));
                    }
                case ("Sparkline7_Property"):
                    {
                        // The two sparklines use the same arguments apart from the span of 7 or 30
                        // days.
                        return BuildSparklineColumnImage(DisplayOptions, true, 7, 1);
                    }
                case ("Sparkline30_Property"):
                    {
                        return BuildSparklineColumnImage(DisplayOptions, true, 30, 1);
                    }
                case ("QtyLocations_Property"):
                    {
                        return QueryQtyInLocationsAsDouble();
                    }
                case ("Manager_Property"):
                    {
                        // Reference properties return a TreeListItem that pairs the display name
                        // with the stored id, the type the matching setters accept back.
                        return new TreeListItem(GetManagerName(), GetValue("ManagerID"));
                    }
                case ("ReorderProject_Property"):
                    {
                        return new TreeListItem(GetReorderProjectName(), GetValue("ReorderProjectID"));
                    }
                case ("ReorderScript_Property"):
                    {
                        return new TreeListItem(GetReorderScriptName(), GetValue("ReorderScriptID"));
                    }
                case ("CTBBreakdown_Property"):
                    {
                        return QueryClearToBuildBreakdownAsString();
                    }
                case ("BomItemQuantities_Property"):
                    {
                        string sBomItemNames = "";
                        string sBomQuantities = QueryBomItemQuantitiesAsString(out sBomItemNames);
                        return sBomQuantities;
                    }
                case ("BomItemNames_Property"):
                    {
                        return QueryBomItemNamesAsString();
                    }
                case ("Parents_Property"):
                    {
                        return QueryParentNames();
                    }
                case ("CTB_Property"):
                    {
                        // CTB is using explosion logic
                        List<string> IncludedIds = new List<string>();
                        string sCTBBreakdown = "";
                        double dCTB = QueryClearToBuild(ref IncludedIds, out sCTBBreakdown);
                        return dCTB;
                    }
                default:
                    {
                        return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
                    }
            }
        }
        /// <summary>
        /// Routes editable properties to their setters. Writes to CTB, its breakdown and the BOM
        /// quantities are ignored because they are read-only. All other names go to the base class.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case ("Inventory_Bom_Property"):
                    {
                        SetInventoryBomItems(obj);
                        break;
                    }
                case ("Locations_Property"):
                    {
                        SetInventoryLocations(obj);
                        break;
                    }
                case ("Manager_Property"):
                    {
                        SetManagerIdUpdate(obj);
                        break;
                    }
                case ("ReorderProject_Property"):
                    {
                        SetReorderProjectIdUpdate(obj);
                        break;
                    }
                case ("ReorderScript_Property"):
                    {
                        SetReorderScriptIdUpdate(obj);
                        break;
                    }
                case ("CTB_Property"):
                    {
                        // read-only
                        break;
                    }
                case ("CTBBreakdown_Property"):
                    {
                        // read-only
                        break;
                    }
                case ("BomItemQuantities_Property"):
                    {
                        // read-only
                        break;
                    }
                default:
                    {
                        base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
                        break;
                    }
            }
        }
        /// <summary>
        /// Refreshes the global user, project or script set, stores it back in GlobalVars and lists
        /// its choices with a none option, regardless of bAddAllOption and bAddNoneOption.
        /// </summary>
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sDbColumn)
            {
                case ("Manager_Property"):
                    {
                        GlobalVars.GlobalUserSet = GetGlobalUserSet(true);
                        return (GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", false, true));	// bAddNone = true - any inventory item can have no manager
                    }
                case ("ReorderProject_Property"):
                    {
                        GlobalVars.GlobalProjectSet = GetGlobalProjectSet(true);
                        return (GlobalVars.GlobalProjectSet.GetPropertyComboBoxListChoices("", false, true));	// bAddNone = true - any inventory item can have no project
                    }
                case ("ReorderScript_Property"):
                    {
                        GlobalVars.GlobalScriptSet = GetGlobalScriptSet(true);
                        return (GlobalVars.GlobalScriptSet.GetPropertyComboBoxListChoices("", false, true));	// bAddNone = true - any inventory item can have no script
                    }
                default:
                    {
                        return base.GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
                    }
            }
        }
        /// <summary>
        /// Lays out the property grid in five categories, ordered by the second CategorySorter
        /// argument from 1 to 5, with PropertyOrder setting the position within a category. Entries
        /// ending in _Property are not table columns; they are resolved in code, here or in the
        /// base class. The other entries map straight to table columns.
        /// </summary>
        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            List<RecordsetPropertyDescriptor> PropertyDescriptors = base.GetPropertyDescriptors();

            // Names and Descriptions
            //
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Name", "[Name]",
                new Attribute[] {
                        new CategorySorterAttribute("Name and Description", 1, 15),
                        new DescriptionAttribute("Name"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(1)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description",
                new Attribute[] {
                        new CategorySorterAttribute("Name and Description", 1, 15),
                        new DescriptionAttribute("Description"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Active", "Active",
                new Attribute[] {
                        new CategorySorterAttribute("Name and Description", 1, 15),
                        new DescriptionAttribute("Is this item actively used at this time"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3),
                        new ColumnValueTypeAttribute(typeof(bool)),
                        new TypeConverterAttribute(typeof(YesNoConverter))}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Create new expense", "CreateNewExpense",
                new Attribute[] {
                        new CategorySorterAttribute("Name and Description", 1, 15),
                        new DescriptionAttribute("Create a new expense when scanned"),
                        new BrowsableAttribute(true),
                        new ColumnValueTypeAttribute(typeof(bool)),
                        new TypeConverterAttribute(typeof(YesNoConverter)),
                        new PropertyOrderAttribute(4)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "SKU", "SKU",
                new Attribute[] {
                        new CategorySorterAttribute("Name and Description", 1, 15),
                        new DescriptionAttribute("Stock keeping unit ID"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(5)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Code", "Code",
                new Attribute[] {
                        new CategorySorterAttribute("Name and Description", 1, 15),
                        new DescriptionAttribute("Barcode scanning ID"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(6)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Qty in stock", "QtyInStock",
                new Attribute[] {
                        new CategorySorterAttribute("Name and Description", 1, 15),
                        new DescriptionAttribute("Number of items on-hand"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(7),
                        new FormattedDoubleFormatString("F2")}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Cost", "CostUnit",
                new Attribute[] {
                        new CategorySorterAttribute("Name and Description", 1, 15),
                        new DescriptionAttribute("Your cost for this item"),
                        new BrowsableAttribute(true),
                        new FormattedDoubleFormatString("C"),
                        new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                        new PropertyOrderAttribute(8)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Retail cost", "CostClient",
                new Attribute[] {
                        new CategorySorterAttribute("Name and Description", 1, 15),
                        new DescriptionAttribute("Cost your client is expected to pay"),
                        new BrowsableAttribute(true),
                        new FormattedDoubleFormatString("C"),
                        new ColumnTotalTypeAttribute(GridColumn.GRID_TOTAL.GT_SUM),
                        new PropertyOrderAttribute(9)}));

            // Source
            //
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Vendor", "Vendor",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Vendor"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(1)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Manufacturer", "Manufacturer",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Manufacturer"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Location", "Location",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Where this item is current located"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Locations", "Locations_Property",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Multiple stock locations"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3)}));
            // Read-only because the value is the sum of the location rows; it changes through
            // Locations or by editing location records.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Qty in locations", "QtyLocations_Property",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Number of items in multiple locations"),
                        new BrowsableAttribute(true),
                        new FormattedDoubleFormatString("F2"),
                        new ReadOnlyAttribute(true),
                        new PropertyOrderAttribute(3)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Vendor SKU", "VendorSKU",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Vendor"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(4)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Manufacturer SKU", "MfgSKU",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Manufacturer"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(5)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Model Number", "ModelNum",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Model number"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(6)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Serial Number", "SerialNum",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Serial number"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(6)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "URL", "Weblink",
                new Attribute[] {
                        new CategorySorterAttribute("Source", 2, 15),
                        new DescriptionAttribute("Web page displaying item details"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(7)}));

            // Reorder
            //
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "When to reorder", "QtyWhenToReorder",
                new Attribute[] {
                        new CategorySorterAttribute("Reorder", 3, 15),
                        new DescriptionAttribute("The quantity at which to reorder new stock"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(1)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Reorder qty", "QtyToReorder",
                new Attribute[] {
                        new CategorySorterAttribute("Reorder", 3, 15),
                        new DescriptionAttribute("The quantity to reorder"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Lead time", "LeadTimeDays",
                new Attribute[] {
                        new CategorySorterAttribute("Reorder", 3, 15),
                        new DescriptionAttribute("Number of days needed to reorder"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Build or buy", "BuyOrBuild",
                new Attribute[] {
                        new CategorySorterAttribute("Reorder", 3, 15),
                        new DescriptionAttribute("Is this item built in-house or purchased"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(4)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Labor hours", "Labor",
                new Attribute[] {
                        new CategorySorterAttribute("Reorder", 3, 15),
                        new DescriptionAttribute("How long does it take to build this item"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(5)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Reorder URL", "WeblinkReorder",
                new Attribute[] {
                        new CategorySorterAttribute("Reorder", 3, 15),
                        new DescriptionAttribute("Web page to reorder this item"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(6)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Manager", "Manager_Property",
                new Attribute[] {
                    new CategorySorterAttribute("Reorder", 3, 15),
                    new DescriptionAttribute("Manager responsible for reordering inventory items"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(7)}));
            // The reorder project and script feed DupInventoryReorderProject and
            // RunInventoryReorderScript when stock first drops to the reorder level in
            // AdjustQtyInStock.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Reorder project template", "ReorderProject_Property",
                new Attribute[] {
                    new CategorySorterAttribute("Reorder", 3, 15),
                    new DescriptionAttribute("Template used to create a new inventory item in-house"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(8)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Reorder script", "ReorderScript_Property",
                new Attribute[] {
                    new CategorySorterAttribute("Reorder", 3, 15),
                    new DescriptionAttribute("Script used to automatically reorder inventory items"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(9)}));

            // Build or buy, BOM, CTB
            //
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Inventory items", "Inventory_Bom_Property",
                new Attribute[] {
                        new CategorySorterAttribute("BOM", 4, 15),
                        new DescriptionAttribute("Items under this BOM"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(1)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "BOM item names", "BomItemNames_Property",
                new Attribute[] {
                        new CategorySorterAttribute("BOM", 4, 15),
                        new DescriptionAttribute("Quantities of each BOM item"),
                        new ReadOnlyAttribute(true),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "BOM item quantities", "BomItemQuantities_Property",
                new Attribute[] {
                        new CategorySorterAttribute("BOM", 4, 15),
                        new DescriptionAttribute("Quantities of each BOM item"),
                        new ReadOnlyAttribute(true),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Parents", "Parents_Property",
                new Attribute[] {
                        new CategorySorterAttribute("BOM", 4, 15),
                        new DescriptionAttribute("Which BOMs is this item under"),
                        new ReadOnlyAttribute(true),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(4)}));
            // CTB and CTB Breakdown are read-only results of the BOM explosion in
            // QueryClearToBuild.
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "CTB", "CTB_Property",
                new Attribute[] {
                        new CategorySorterAttribute("BOM", 4, 15),
                        new DescriptionAttribute("Clear to build this number of units"),
                        new ReadOnlyAttribute(true),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(5),
                        new FormattedDoubleFormatString("F2")}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "CTB Breakdown", "CTBBreakdown_Property",
                new Attribute[] {
                        new CategorySorterAttribute("BOM", 4, 15),
                        new DescriptionAttribute("Clear to build breakdown for all sub items in BOM"),
                        new ReadOnlyAttribute(true),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(6)}));

            // Extras
            //
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Require timer when scanned", "RequireTimerForScan",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Make sure a timer is running before accepting a scan"),
                        new BrowsableAttribute(true),
                        new ColumnValueTypeAttribute(typeof(bool)),
                        new TypeConverterAttribute(typeof(YesNoConverter)),
                        new PropertyOrderAttribute(1)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Status", "Status",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Item status"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(2)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Notes", "Notes",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Details about this item"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(3)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Condition", "Condition",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Used or new condition"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(4)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Units type", "UnitsType",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Pounds, meters, kg, etc"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(5)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Weight", "Weight",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("How much does the item weigh"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(6)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Text 1", "Text1",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Text 1"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(8)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Text 2", "Text2",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Text 2"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(9)}));
            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Text 3", "Text3",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Text 3"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(10)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, "Folder", "Folder_Property",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Organize by folder"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(11)}));

            PropertyDescriptors.Add(new RecordsetPropertyDescriptor(this, COL_ATTACHMENTS, "Attachments_Property",
                new Attribute[] {
                        new CategorySorterAttribute("Extras", 5, 15),
                        new DescriptionAttribute("Files associated with this job"),
                        new BrowsableAttribute(true),
                        new PropertyOrderAttribute(15)}));

            AddCustomColumnPropertyDescriptors(PropertyDescriptors, ColumnSet.VIEW_TYPE.INVENTORY); // 16 and above

            return PropertyDescriptors;
        }
        /// <summary>
        /// Declares that ManagerID refers to a user record, under the 'Users' prefix.
        /// </summary>
        public override List<RelatedEntityBinding> GetRelatedEntityBindings()
        {
            return new List<RelatedEntityBinding>
            {
                new RelatedEntityBinding { EntitySet = new UserSet(GlobalVars),        sFkColumn = "ManagerID", sPrefix = "Users"     }
            };
        }
    }
}
