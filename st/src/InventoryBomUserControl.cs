/*
 * Shows the bill of materials of the inventory record named by sInventoryId as a details list,
 * with a file preview pane below it that shows one attachment or image per row. Rebuild reloads
 * the rows from the data set and refills the list, its image list, and the comma-joined attachment
 * string that the preview indexes by row position. The up, down, remove and add button columns and
 * the in-place quantity editor each write through a fresh InventoryBomItemSet, renumber the order
 * through ReorderInventoryItems, then call Rebuild. Rebuild then reselects the row whose GUID was
 * stored in sSelectGuidAfterRebuild.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;




using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Util.Store;
using Google.Apis.Drive.v3;
using System.ComponentModel;

namespace st
{
    public partial class InventoryBomUserControl : UserControl
    {
        /// <summary>
        /// Created on the first Rebuild and kept afterwards, so the button columns hang off the
        /// same list view for the control's whole life.
        /// </summary>
        ListViewExtender extender;
        /// <summary>
        /// GUID of the parent inventory record; every query, insert, move, removal and quantity
        /// update here is scoped by it, so it must be set before Rebuild.
        /// </summary>
        public string sInventoryId = "";
        cysafen.InventoryBomItemSet InventoryBomItemSet = new cysafen.InventoryBomItemSet(Program.GlobalVars);
        /// <summary>
        /// Pathnames joined by commas in list order, so entry N belongs to list row N when the
        /// preview is handed a row index.
        /// </summary>
        string sAttachments = "";
        /// <summary>
        /// Maps image names to their position in the current ImageList; Rebuild replaces it
        /// together with the ImageList so stored indices never point into an older list.
        /// </summary>
        Dictionary<string, int> ImageIndexDictionary = new Dictionary<string, int>();
        /// <summary>
        /// GUID that Rebuild reselects at its end; the move, add and quantity handlers set it, and
        /// it is not cleared afterwards.
        /// </summary>
        public string sSelectGuidAfterRebuild = "";
        /// <summary>
        /// A single text box reused as the quantity editor; it lives in this control's Controls, so
        /// its position is computed in this control's coordinates rather than the list view's.
        /// </summary>
        TextBox TxtEdit = new TextBox();
        /// <summary>
        /// InvItemID of the row under edit; empty means no edit is open and Enter commits nothing.
        /// </summary>
        string sEditItemId = "";
        /// <summary>
        /// Set while the preview's click handlers change the list selection; Rebuild returns early
        /// while it is true.
        /// </summary>
        bool bInEvent = false;

        public InventoryBomUserControl()
        {
            InitializeComponent();

            filePreviewUserControl1.FileClick += FilePreviewUserControl1_FileClick;
            filePreviewUserControl1.FileDoubleClick += FilePreviewUserControl1_FileDoubleClick;

            TxtEdit.Visible = false;
            TxtEdit.PreviewKeyDown += TxtEdit_PreviewKeyDown;
            TxtEdit.Leave += TxtEdit_Leave;
            // Added to this control rather than the list view, so BringToFront can lay it over a
            // list cell.
            this.Controls.Add(TxtEdit);
        }


        public void Rebuild()
        {
            // Skips the whole reload while a preview click handler is moving the selection.
            if (bInEvent) return;

            listView1.Items.Clear();
            listView1.View = View.Details;

            // A fresh set each time, so rows deleted elsewhere do not linger from a previous
            // query.
            InventoryBomItemSet = new cysafen.InventoryBomItemSet(Program.GlobalVars);
            InventoryBomItemSet.QueryByInventoryId(sInventoryId);

            sAttachments = "";
            ImageIndexDictionary = new Dictionary<string, int>();

            // The record image is added first, so it always sits at index 0 of the new list.
            ImageList ImageList = new ImageList();
            AddImageToListView(ImageList, cysafen.Images.RECORD_INVENTORY_ENABLED);
            listView1.SmallImageList = ImageList;

            listView1.FullRowSelect = true;

            // Detaching before attaching keeps exactly one subscription however often Rebuild
            // runs.
            listView1.SelectedIndexChanged -= ListView1_SelectedIndexChanged;
            listView1.SelectedIndexChanged += ListView1_SelectedIndexChanged;
            listView1.MouseUp -= ListView1_MouseUp;
            listView1.MouseUp += ListView1_MouseUp;

            // Rows are about to be replaced, so any open quantity edit is dropped with them.
            HideTextEditor();

            // Button columns 3, 4 and 5 line up with the UP, DN and ACTION headers added below.
            if (extender == null)
            {
                extender = new ListViewExtender(listView1);
                ListViewButtonColumn buttonUpCol = new ListViewButtonColumn(3);
                ListViewButtonColumn buttonDnCol = new ListViewButtonColumn(4);
                ListViewButtonColumn buttonActionCol = new ListViewButtonColumn(5);
                buttonUpCol.Click += UpButton_Click;
                buttonDnCol.Click += DnButton_Click;
                buttonActionCol.Click += ActionButton_Click;
                buttonUpCol.FixedWidth = false;
                buttonDnCol.FixedWidth = false;
                buttonActionCol.FixedWidth = false;
                extender.AddColumn(buttonUpCol);
                extender.AddColumn(buttonDnCol);
                extender.AddColumn(buttonActionCol);
            }

            // Widths are fractions of the current list width; with width 260 that gives 169 for
            // the name, 0 for GUID, 39 for Qty and 13 for each button column. The hidden GUID
            // column still carries the InvItemID in SubItems[1], which every handler reads.
            listView1.Columns.Clear();
            listView1.Columns.Add("NAME", "Inventory Item", (int)(listView1.Width * 0.65));
            listView1.Columns.Add("GUID", "GUID", (int)(listView1.Width * 0.0));
            listView1.Columns.Add("QTY", "Qty", (int)(listView1.Width * 0.15));
            listView1.Columns.Add("UP", "", (int)(listView1.Width * 0.05));
            listView1.Columns.Add("DN", "", (int)(listView1.Width * 0.05));
            listView1.Columns.Add("ACTION", "", (int)(listView1.Width * 0.05));

            DataTable dt = InventoryBomItemSet.Tables[InventoryBomItemSet.sDbTable];
            if (dt != null)
            {
                for (int idxRow = 0; idxRow < dt.Rows.Count; idxRow++)
                {
                    DataRow dr = dt.Rows[idxRow];
                    string GUID = dr["GUID"].ToString();
                    string InvItemID = dr["InvItemID"].ToString();
                    string Qty = dr["Qty"].ToString();
                    string Order = dr["Order"].ToString();

                    // Rows without an item id get no list entry.
                    if (!string.IsNullOrEmpty(InvItemID))
                    {
                        cysafen.InventorySet set = InventoryBomItemSet.GetInventorySet(InvItemID, false);
                        string Name = set.GetName();

                        // Split never returns null and always has at least one element, so an
                        // empty Attachments value yields "" and falls through to the item's image
                        // name.
                        string[] sPathnames = set.GetValue("Attachments").Split(',');
                        string sPathname = "";
                        if (sPathnames != null && sPathnames.Length > 0)
                        {
                            sPathname = sPathnames[0];
                        }
                        if (string.IsNullOrEmpty(sPathname))
                        {
                            sPathname = set.GetImageName();
                        }
                        sAttachments += sPathname;
                        // A comma goes after every row but the last, keeping one entry per row.
                        if (idxRow < dt.Rows.Count - 1)
                            sAttachments += ",";

                        int idximg = AddImageToListView(ImageList, set.GetImageName());

                        ListViewItem lvi = listView1.Items.Add(Name);
                        lvi.ImageIndex = idximg;
                        lvi.SubItems.Add(InvItemID);
                        lvi.SubItems.Add(Qty);
                        // Up appears on every row but the first and Dn on every row but the last;
                        // with three rows that gives "" and Dn, Up and Dn, then Up and "". The
                        // click handlers ignore empty cells, so those ends do nothing.
                        lvi.SubItems.Add((idxRow > 0 ? "Up" : ""));
                        lvi.SubItems.Add((idxRow < dt.Rows.Count - 1) ? "Dn" : "");
                        lvi.SubItems.Add("Remove...");
                    }
                }
            }

            // The trailing row has an empty GUID cell, so the move handlers ignore it, and its
            // action cell reads "Add...".
            ListViewItem lviNew = listView1.Items.Add("Add a new inventory item to the BOM");
            lviNew.SubItems.Add("");
            lviNew.SubItems.Add("");
            lviNew.SubItems.Add("");
            lviNew.SubItems.Add("");
            lviNew.SubItems.Add("Add...");

            // A default selection, which SelectRowByGuid replaces when a GUID is stored.
            if (listView1.Items.Count > 0)
                listView1.Items[0].Selected = true;

            SelectRowByGuid(sSelectGuidAfterRebuild);
        }

        /// <summary>
        /// Dispatches on the clicked cell's text: "Remove..." asks for confirmation, then deletes,
        /// renumbers and rebuilds; "Add..." opens the inventory menu. A click on an empty cell does
        /// nothing.
        /// </summary>
        private void ActionButton_Click(object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null || e.SubItem == null || string.IsNullOrEmpty(e.SubItem.Text))
                return;

            string sName = e.Item.Text;
            int iSel = e.Item.Index;
            string sSelId = e.Item.SubItems[1].Text;
            string sAction = e.SubItem.Text;

            if (sAction == "Remove...")
            {
                if (string.IsNullOrEmpty(sName))
                    return;

                if (MessageBox.Show("Are you sure you wish to remove the item from this BOM?" +
                    "\r\n\r\n" + sName, "Remove Inventory Item", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    cysafen.InventoryBomItemSet BomItemSet = new cysafen.InventoryBomItemSet(Program.GlobalVars);
                    // Removal is keyed by the parent id and the InvItemID from the hidden column.
                    BomItemSet.RemoveInventoryItem(sInventoryId, sSelId);
                    ReorderInventoryItems();
                    Rebuild();
                }
            }
            else if (sAction == "Add...")
            {
                ShowAddItemMenu();
            }
        }

        /// <summary>
        /// The empty-text check skips the last row's blank Dn cell, and the empty-id check skips
        /// the add row.
        /// </summary>
        private void DnButton_Click(object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null || e.SubItem == null || string.IsNullOrEmpty(e.SubItem.Text))
                return;

            string sName = e.Item.Text;
            string sId = e.Item.SubItems[1].Text;

            if (string.IsNullOrEmpty(sId))
                return;

            // Storing the id keeps the moved row selected at its new position.
            sSelectGuidAfterRebuild = sId;
            cysafen.InventoryBomItemSet BomItemSet = new cysafen.InventoryBomItemSet(Program.GlobalVars);
            // false moves the row down; UpButton_Click passes true.
            BomItemSet.MoveItemUpDown(sInventoryId, sId, false);
            ReorderInventoryItems();
            Rebuild();
        }

        private void UpButton_Click(object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null || e.SubItem == null || string.IsNullOrEmpty(e.SubItem.Text))
                return;

            string sName = e.Item.Text;
            string sId = e.Item.SubItems[1].Text;

            if (string.IsNullOrEmpty(sId))
                return;

            sSelectGuidAfterRebuild = sId;
            cysafen.InventoryBomItemSet BomItemSet = new cysafen.InventoryBomItemSet(Program.GlobalVars);
            BomItemSet.MoveItemUpDown(sInventoryId, sId, true);
            ReorderInventoryItems();
            Rebuild();
        }

        /// <summary>
        /// The row index doubles as the index into sAttachments because Rebuild appended one entry
        /// per listed item in list order.
        /// </summary>
        private void ListView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedItems == null || listView1.SelectedItems.Count == 0)
                return;

            ListViewItem lvi = listView1.SelectedItems[0];
            if (lvi == null)
                return;

            int idx = lvi.Index;

            filePreviewUserControl1.sPathnames = sAttachments;
            filePreviewUserControl1.SelectedIndex = idx;
            filePreviewUserControl1.Rebuild();
        }

        /// <summary>
        /// Clears every selection first; an index outside the list leaves nothing selected.
        /// </summary>
        private void SelectRow(int idxRow)
        {
            foreach (ListViewItem lvi in listView1.Items)
                lvi.Selected = false;
            if (idxRow >= 0 && idxRow < listView1.Items.Count)
                listView1.Items[idxRow].Selected = true;
        }

        /// <summary>
        /// Matches the hidden GUID column without regard to case; an empty id keeps the current
        /// selection, and a GUID that matches no row leaves nothing selected.
        /// </summary>
        private void SelectRowByGuid(string sFindId)
        {
            if (string.IsNullOrEmpty(sFindId))
                return;

            foreach (ListViewItem tmpLvi in listView1.Items)
                tmpLvi.Selected = false;

            foreach (ListViewItem tmpLvi in listView1.Items)
            {
                if (string.Compare(tmpLvi.SubItems[1].Text, sFindId, true) == 0)
                {
                    tmpLvi.Selected = true;
                    return;
                }
            }
        }

        private string GetSelectedListViewItemGuid()
        {
            // Returns "" when nothing is selected.
            if (listView1.SelectedItems == null || listView1.SelectedItems.Count == 0)
                return "";

            ListViewItem lvi = listView1.SelectedItems[0];
            if (lvi == null)
                return "";

            return lvi.SubItems[1].Text;
        }

        /// <summary>
        /// Returns the cached index for a known name, or appends the bitmap and records its index.
        /// For example, the first name gets 0, a new name gets 1, and a repeated name returns its
        /// existing index.
        /// </summary>
        private int AddImageToListView(ImageList ImageList, string sImageName)
        {
            int i = GetImageListIndex(sImageName);
            if (i >= 0) return i;

            i = ImageList.Images.Count;
            // The lookup above means Add never meets a duplicate key here.
            ImageIndexDictionary.Add(sImageName, i);
            ImageList.Images.Add(new System.Drawing.Bitmap(cysafen.Images.GetImageStatic(sImageName)));
            return i;
        }

        private int GetImageListIndex(string sImageName)
        {
            if (ImageIndexDictionary.ContainsKey(sImageName))
                return ImageIndexDictionary[sImageName];

            return -1;
        }

        /// <summary>
        /// Builds a popup from the inventory choices, each entry tagged with its TreeListItem, and
        /// opens it at the cursor converted to this control's coordinates.
        /// </summary>
        private void ShowAddItemMenu()
        {
            cysafen.InventorySet InvSet = new cysafen.InventorySet(Program.GlobalVars);
            TypeConverter.StandardValuesCollection choices = InvSet.GetInventoryChoices();

            var menu = new ContextMenuStrip();

            foreach ( cysafen.TreeListItem Item in choices )
            {
                AddContextMenuItem(menu.Items, Item, ClickAddInventoryContextMenuItem);
            }

            menu.Show(this, this.PointToClient(Cursor.Position));
        }

        private void AddContextMenuItem(ToolStripItemCollection Items, cysafen.TreeListItem Item, EventHandler onClick)
        {
            ToolStripItem tsi = Items.Add(Item.Text, Item.Image, onClick);
            tsi.Tag = Item;
            // The left margin indents each entry by its IndentPixels.
            tsi.Margin = new Padding(Item.IndentPixels, 0, 0, 0);
        }

        /// <summary>
        /// Maps a clicked menu entry back to an inventory set through its Tag's Value id; returns
        /// null when the entry, tag or id is missing.
        /// </summary>
        private cysafen.InventorySet GetSelectedContextMenuInventoryItem(ToolStripItem ToolStripItem)
        {
            if (ToolStripItem == null) return null;

            cysafen.TreeListItem item = ToolStripItem.Tag as cysafen.TreeListItem;
            if (item == null)
                return null;

            string sId = item.Value as string;
            if (string.IsNullOrEmpty(sId))
                return null;

            return InventoryBomItemSet.GetInventorySet(sId, true);
        }

        /// <summary>
        /// Adds the chosen item with quantity 1 unless it is already in the BOM or is the parent
        /// itself. After saving, it renumbers the rows and runs the circular check again. If the
        /// new id appears among the records that check reports, the row is deleted again and the
        /// message is shown.
        /// </summary>
        private void ClickAddInventoryContextMenuItem(object sender, EventArgs e)
        {
            List<string> addedRecords = new List<string>();
            string message = "";

            // If the inventory item already has circular BOM references...
            if (new cysafen.BaseDataSet(Program.GlobalVars).GetInventorySet(sInventoryId, false).QueryHasCircularBomItems(ref addedRecords, out message))
            {
                MessageBox.Show(message);
            }

            ToolStripItem tsi = sender as ToolStripItem;

            cysafen.InventorySet InvSet = GetSelectedContextMenuInventoryItem(tsi);
            if (InvSet == null) return;

            string sId = InvSet.GetGUID();
            string sName = InvSet.GetName();

            sSelectGuidAfterRebuild = sId;
            cysafen.InventoryBomItemSet BomItemSet = new cysafen.InventoryBomItemSet(Program.GlobalVars);
            // A count of 0 means this parent and child pair is not in the BOM yet.
            if (BomItemSet.QueryByInventoryItemId(sInventoryId, sId) == 0)
            {
                if (string.Compare(sId, sInventoryId, true) == 0)
                {
                    MessageBox.Show("You cannot add an inventory item to itself.\r\n\r\n" + sName);
                    return;
                }
                else
                {
                    cysafen.InventoryBomItemSet set2 = new cysafen.InventoryBomItemSet(Program.GlobalVars);
                    set2.CreateRecord();
                    set2.SetValue("InventoryID", sInventoryId);
                    set2.SetValue("InvItemID", sId);
                    set2.SetValue("Qty", "1");
                    // A placeholder order; ReorderInventoryItems renumbers it right after the
                    // update.
                    set2.SetValue("Order", "0");
                    set2.Update();
                    ReorderInventoryItems();

                    // If we have a circular reference...
                    addedRecords.Clear();
                    message = "";
                    if (new cysafen.BaseDataSet(Program.GlobalVars).GetInventorySet(sInventoryId, false).QueryHasCircularBomItems(ref addedRecords, out message))
                    {
                        // Only the row just created is removed, and only when its id shows up in
                        // the check's record list.
                        if (addedRecords.IndexOf(sId) >= 0)
                            set2.DeleteRecord();

                        ReorderInventoryItems();
                        MessageBox.Show(message);
                    }
                }
            }
            else
            {
                MessageBox.Show("The item is already in the list.\r\n\r\n" + sName);
            }
            Rebuild();
        }

        /// <summary>
        /// Writes go through other set instances, so the member set is queried again before
        /// ReorderItems renumbers the rows.
        /// </summary>
        private void ReorderInventoryItems()
        {
            InventoryBomItemSet.QueryByInventoryId(sInventoryId);
            InventoryBomItemSet.ReorderItems();
        }

        /// <summary>
        /// Finds the clicked column by comparing sub-item references, and opens the editor only
        /// over the QTY column. Sub-item bounds are relative to the list view, so the list's Left
        /// and Top plus its border are added. For example, a Fixed3D list at (3,3) with a cell at
        /// (169,20) places the box at (174,23).
        /// </summary>
        private void ListView1_MouseUp(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo info = listView1.HitTest(e.X, e.Y);
            ListViewItem.ListViewSubItem subItem = info.SubItem;

            if (subItem == null) return;

            sEditItemId = info.Item.SubItems[1].Text;

            int columnIndex = -1;
            for (int j = 0; j < info.Item.SubItems.Count; j++)
            {
                if (subItem == info.Item.SubItems[j])
                {
                    columnIndex = j;
                    break;
                }
            }

            ColumnHeader col = listView1.Columns[columnIndex];
            if (col == null || col.Name != "QTY") return; //we can edit qty only

            int listBorder = 0;
            switch (listView1.BorderStyle)
            {
                case BorderStyle.FixedSingle:
                    listBorder = 1;
                    break;
                case BorderStyle.Fixed3D:
                    listBorder = 2;
                    break;
            }

            int width = subItem.Bounds.Width;
            int height = subItem.Bounds.Height;
            int left = listBorder + listView1.Left + info.SubItem.Bounds.Left;
            int top = listView1.Top + info.SubItem.Bounds.Top;
            // The first sub-item's bounds cover the whole row, so the width is taken from column 0
            // instead.
            if (info.SubItem == info.Item.SubItems[0])
                width = listView1.Columns[0].Width;

            TxtEdit.Location = new System.Drawing.Point(left, top);
            TxtEdit.Size = new System.Drawing.Size(width, height);
            TxtEdit.Visible = true;
            TxtEdit.BringToFront();
            TxtEdit.Text = info.SubItem.Text;
            TxtEdit.Select();
            TxtEdit.SelectAll();
        }

        /// <summary>
        /// Clearing the id as well as hiding the box means a later Enter commits nothing.
        /// </summary>
        private void HideTextEditor()
        {
            sEditItemId = "";
            TxtEdit.Visible = false;
            TxtEdit.Text = "";
        }

        private void TxtEdit_Leave(object sender, EventArgs e)
        {
            HideTextEditor();
        }

        /// <summary>
        /// Enter saves the parsed quantity only when it is above 0; other entries are discarded.
        /// The editor closes either way.
        /// </summary>
        private void TxtEdit_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                if (!string.IsNullOrEmpty(sEditItemId))
                {
                    int val = Globals.StringToLong(TxtEdit.Text);

                    if (val > 0)
                    {
                        cysafen.InventoryBomItemSet BomItemSet = new cysafen.InventoryBomItemSet(Program.GlobalVars);
                        BomItemSet.UpdateQtyInventoryItem(sInventoryId, sEditItemId, val);
                        sSelectGuidAfterRebuild = sEditItemId;
                        Rebuild();
                    }
                }
                HideTextEditor();
            }
        }

        /// <summary>
        /// Enter is reported as handled here, so it goes no further to the containing form; the
        /// quantity editor acts on Enter in its PreviewKeyDown handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Enter || keyData == Keys.Return)
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void FilePreviewUserControl1_FileClick(object sender, FilePreviewMouseEventArgs e)
        {
            // Holding bInEvent around the selection change makes Rebuild return early meanwhile.
            bInEvent = true;
            SelectRow(e.Index);
            bInEvent = false;
        }

        private void FilePreviewUserControl1_FileDoubleClick(object sender, FilePreviewMouseEventArgs e)
        {
            bInEvent = true;
            SelectRow(e.Index);

            // A double click also selects the matching row before opening the file.
            Globals.ViewFile(e.sPathname);
            bInEvent = false;
        }
    }
}
