/*
 * Shows the storage locations of one inventory record in a details-mode ListView and lets the user
 * add, remove, rename them and change their quantities. Rebuild queries the locations for
 * sInventoryId, adds one row per named location plus a final "Add a new location" row, and
 * attaches a clickable action column through ListViewExtender. Clicking a Location or Qty cell
 * lays the shared TxtEdit box over that cell; leaving the box or pressing Return calls
 * SaveEditValue, which writes through a freshly loaded InventoryLocationSet and rebuilds.
 * sEditItemId, bEditName and bEditQty carry the edit target from the mouse handler to the save.
 * After each change Rebuild reselects sSelectGuidAfterRebuild when it is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using cysafen;

namespace st
{
    public partial class InventoryLocationsUserControl : UserControl
    {
        /// <summary>
        /// Key passed to QueryByInventoryId, so the caller sets it before calling Rebuild.
        /// </summary>
        public string sInventoryId = "";

        /// <summary>
        /// Replaced on every Rebuild; GetSelectedContextMenuInventoryItem looks up through
        /// whichever instance is current.
        /// </summary>
        InventoryLocationSet InventoryLocationSet = new InventoryLocationSet(Program.GlobalVars);
        /// <summary>
        /// Maps an image name to its position in the ImageList built by the current Rebuild; it is
        /// recreated together with that list so the indexes keep matching.
        /// </summary>
        private Dictionary<string, int> ImageIndexDictionary = new Dictionary<string, int>();
        /// <summary>
        /// GUID to select at the end of Rebuild, compared without regard to case; when empty the
        /// first row stays selected.
        /// </summary>
        public string sSelectGuidAfterRebuild = "";
        /// <summary>
        /// While true, Rebuild returns at once and leaves the list untouched.
        /// </summary>
        private bool bInEvent;
        /// <summary>
        /// Created on the first Rebuild only, so the button column and its Click handler are
        /// attached once.
        /// </summary>
        private ListViewExtender extender;
        /// <summary>
        /// One in-place editor reused for every cell; it lives in this control's Controls, so its
        /// Location is set in this control's coordinates.
        /// </summary>
        private TextBox TxtEdit = new TextBox();
        /// <summary>
        /// GUID of the row being edited; empty means no edit is pending and SaveEditValue does
        /// nothing.
        /// </summary>
        private string sEditItemId = "";
        private bool bEditName;
        private bool bEditQty;

        /// <summary>
        /// TxtEdit stays hidden until ListView1_MouseUp positions it over a clicked cell.
        /// </summary>
        public InventoryLocationsUserControl()
        {
            InitializeComponent();

            TxtEdit.Visible = false;
            TxtEdit.PreviewKeyDown += new PreviewKeyDownEventHandler(TxtEdit_PreviewKeyDown);
            TxtEdit.Leave += new EventHandler(TxtEdit_Leave);

            this.Controls.Add(TxtEdit);
        }

        public void Rebuild()
        {
            if (bInEvent)
            {
                return;
            }
            listView1.Items.Clear();
            listView1.View = View.Details;


            // A new set is queried on each call, so the rows reflect the stored data at the time
            // of the rebuild.
            InventoryLocationSet = new InventoryLocationSet(Program.GlobalVars);
            InventoryLocationSet.QueryByInventoryId(sInventoryId);

            // The dictionary and the new ImageList restart together; the first image added is
            // RECORD_INVENTORY_ENABLED at index 0.
            ImageIndexDictionary = new Dictionary<string, int>();
            ImageList ImageList = new ImageList();
            AddImageToListView(ImageList, Images.RECORD_INVENTORY_ENABLED);

            listView1.SmallImageList = ImageList;
          
            listView1.FullRowSelect = true;
            listView1.SelectedIndexChanged += ListView1_SelectedIndexChanged;
            listView1.MouseUp += ListView1_MouseUp;
            

            // Any open editor is closed and its target cleared before the rows it points at are
            // replaced.
            HideTextEditor();
            if (extender == null)
            {
                extender = new ListViewExtender(listView1);

                // Index 3 is the ACTION column added below, whose cells hold "Remove..." or
                // "Add...".
                var button = new ListViewButtonColumn(3);
                button.Click += ActionButton_Click;
                button.FixedWidth = false;
                extender.AddColumn(button);
            }

            listView1.Columns.Clear();
            // Widths are fractions of the list's current width; at 260 pixels this gives 169, 0,
            // 65 and 13. The GUID column has zero width, yet SubItems[1] still holds the GUID that
            // the other methods read.
            listView1.Columns.Add("NAME", "Location", (int)(listView1.Width * 0.65));
            listView1.Columns.Add("GUID", "GUID", (int)(listView1.Width * 0.00));
            listView1.Columns.Add("QTY", "Qty", (int)(listView1.Width * 0.25));
            listView1.Columns.Add("ACTION", "", (int)(listView1.Width * 0.05));
           

            DataTable DataTable = InventoryLocationSet.Tables[InventoryLocationSet.sDbTable];
            if (DataTable != null)
            {
                for (int i = 0; i < DataTable.Rows.Count; i++)
                {
                    DataRow DataRow = DataTable.Rows[i];
                    string sGuid = DataRow["GUID"].ToString();
                    string sLocationName = DataRow["Location"].ToString();
                    string sQty = DataRow["Qty"].ToString();
                    
                    // Rows without a location name are left out, so they can be neither edited nor
                    // removed here.
                    if (string.IsNullOrEmpty(sLocationName))
                    {
                        continue;
                    }
                    // After the first row the image name is already in the dictionary, so the
                    // cached index comes back and no image is added.
                    int imageIndex = AddImageToListView(ImageList, InventoryLocationSet.GetImageName());

                    ListViewItem ListViewItem = listView1.Items.Add(sLocationName);
                    ListViewItem.ImageIndex = imageIndex;
                    ListViewItem.SubItems.Add(sGuid);
                    ListViewItem.SubItems.Add(sQty);
                    ListViewItem.SubItems.Add("Remove...");



                }
            }

            // The add row has an empty GUID, which makes ListView1_MouseUp ignore it for editing;
            // its "Add..." cell is handled by ActionButton_Click.
            ListViewItem AddItem = listView1.Items.Add("Add a new location");
            AddItem.SubItems.Add("");
            AddItem.SubItems.Add("");
            AddItem.SubItems.Add("Add...");

            // The add row means this always holds, so the first row is selected by default until
            // SelectRowByGuid replaces it.
            if (listView1.Items.Count > 0)
            {
                listView1.Items[0].Selected = true;
            }

            SelectRowByGuid(sSelectGuidAfterRebuild);
        }

        /// <summary>
        /// Dispatches on the text of the clicked action cell: "Add..." opens the add prompt,
        /// "Remove..." asks before deleting, and any other text is ignored.
        /// </summary>
        private void ActionButton_Click(object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null || e.SubItem == null || string.IsNullOrEmpty(e.SubItem.Text))
            {
                return;
            }

            string sName = e.Item.Text;
            // The GUID comes from the hidden second column.
            string sGuid = e.Item.SubItems[1].Text;

            string sAction = e.SubItem.Text;
            if (sAction == "Add...")
            {
                AddNewInventoryLocation(); return;
            }
            else if (sAction == "Remove...")
            {
            }
            else { return; }

            if (string.IsNullOrEmpty(sName))
            {
                return;
            }

            DialogResult Result = MessageBox.Show("Are you sure you wish to delete the location?\r\n\r\n" + sName, "Delete Inventory Location", MessageBoxButtons.YesNo);
            if (Result == DialogResult.Yes)
            {
                // A local set, separate from the field, loads the clicked row by id; it is deleted
                // only if exactly one row matched, and the list is rebuilt either way.
                InventoryLocationSet InventoryLocationSet = new InventoryLocationSet(Program.GlobalVars);
                int iRowsFound = InventoryLocationSet.QueryById(sGuid);
                if (iRowsFound == 1)
                {
                    InventoryLocationSet.DeleteRecord();
                }
                Rebuild();
            }
        }

        private void ListView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedItems == null || listView1.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem SelectedItem = listView1.SelectedItems[0];
            if (SelectedItem == null)
            {
                return;
            }
            int iIndex = SelectedItem.Index;
        }

        /// <summary>
        /// Clears every selection first, so an index outside the list leaves no row selected.
        /// </summary>
        private void SelectRow(int idxRow)
        {
            foreach (ListViewItem Item in listView1.Items)
            {
                Item.Selected = false;
            }
            if (idxRow >= 0 && idxRow < listView1.Items.Count)
            {
                listView1.Items[idxRow].Selected = true;
            }
        }

        /// <summary>
        /// An empty id returns before clearing, so the current selection is kept; otherwise only
        /// the first row with a matching GUID is selected.
        /// </summary>
        private void SelectRowByGuid(string sFindId)
        {
            if (string.IsNullOrEmpty(sFindId))
            {
                return;
            }

            foreach (ListViewItem Item in listView1.Items)
            {
                Item.Selected = false;
            }

            foreach (ListViewItem Item in listView1.Items)
            {
                string sGuid = Item.SubItems[1].Text;
                if (string.Compare(sGuid, sFindId, true) == 0)
                {
                    Item.Selected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns "" when nothing is selected, and also for the add row because its GUID cell is
        /// empty.
        /// </summary>
        private string GetSelectedListViewItemGuid()
        {
            if (listView1.SelectedItems == null || listView1.SelectedItems.Count == 0)
            {
                return "";
            }
            ListViewItem SelectedItem = listView1.SelectedItems[0];
            if (SelectedItem == null)
            {
                return "";
            }
            return SelectedItem.SubItems[1].Text;
        }



        /// <summary>
        /// Returns the cached index when the name is known; otherwise the index is the image count
        /// before adding. Example: the first call on an empty list stores 0 and adds the bitmap,
        /// and a repeat call with that name returns 0 without adding.
        /// </summary>
        private int AddImageToListView(ImageList ImageList, string sImageName)
        {
            int iImageIndex = GetImageListIndex(sImageName);
            if (iImageIndex >= 0)
            {
                return iImageIndex;
            }
            iImageIndex = ImageList.Images.Count;
            ImageIndexDictionary.Add(sImageName, iImageIndex);
            ImageList.Images.Add(new Bitmap(Images.GetImageStatic(sImageName)));
            return iImageIndex;
        }

        /// <summary>
        /// -1 marks a name not yet in the current ImageList.
        /// </summary>
        private int GetImageListIndex(string sImageName)
        {
            if (ImageIndexDictionary.ContainsKey(sImageName))
            {
                return ImageIndexDictionary[sImageName];
            }
            return -1;
        }

        /// <summary>
        /// Both Yes and OK count as acceptance; the trimmed name is stored with quantity 0 under
        /// sInventoryId, then the list is rebuilt.
        /// </summary>
        private void AddNewInventoryLocation()
        {
            FormPromptValue Form = new FormPromptValue();
            Form.Text = "Add Inventory Location";
            Form.sPrompt = "Enter location name";
            Form.sValue = "New Location";
            DialogResult Result = Form.ShowDialog();
            if (Result == DialogResult.Yes || Result == DialogResult.OK)
            {
                string sName = Form.sValue.Trim();
                InventoryLocationSet s = new InventoryLocationSet(Program.GlobalVars);
                s.CreateNewInventoryLocation(sName, 0, sInventoryId);
                Rebuild();
            }
        }

        #region Context Menu
        /// <summary>
        /// The TreeListItem is kept in Tag so GetSelectedContextMenuInventoryItem can read it back,
        /// and its IndentPixels becomes the left margin.
        /// </summary>
        private void AddContextMenuItem(ToolStripItemCollection Items, TreeListItem Item, EventHandler onClick)
        {
            var MenuItem = Items.Add(Item.Text, Item.Image, onClick);
            MenuItem.Tag = Item;
            MenuItem.Margin = new Padding(Item.IndentPixels, 0, 0, 0);
        }

        /// <summary>
        /// Returns null when there is no menu item, no TreeListItem in its Tag, or no non-empty
        /// string Value.
        /// </summary>
        private InventorySet GetSelectedContextMenuInventoryItem(ToolStripItem ToolStripItem)
        {
            if (ToolStripItem == null)
            {
                return null;
            }
            TreeListItem Item = ToolStripItem.Tag as TreeListItem;
            if (Item == null) { return null; }
            string sGuid = Item.Value as string;
            if (string.IsNullOrEmpty(sGuid))
            {
                return null;
            }
            return InventoryLocationSet.GetInventorySet(sGuid, true);
        }

        #endregion

        /// <summary>
        /// Opens the editor over a Location or Qty cell of a stored row; the column is found by
        /// matching the hit subitem by reference.
        /// </summary>
        private void ListView1_MouseUp(object sender, MouseEventArgs e)
        {
            var info = listView1.HitTest(e.X, e.Y);
            var selectedSubItem = info.SubItem;
            if (selectedSubItem == null)
            {
                return;
            }

            sEditItemId = info.Item.SubItems[1].Text;
            bEditName = false;
            bEditQty = false;

            int columnindex = -1;
            for (int i = 0; i < info.Item.SubItems.Count; i++)
                if (selectedSubItem == info.Item.SubItems[i])
                {
                    columnindex = i; break;
                }

            // The add row's empty GUID stops editing here.
            if (string.IsNullOrEmpty(sEditItemId))
            {
                return;
            }

            ColumnHeader header = listView1.Columns[columnindex];
            if (header == null) { return; }
            if (header.Name != "QTY" && header.Name != "NAME")
            {
                return;
            }
            bEditName = header.Name == "NAME";
            bEditQty = header.Name == "QTY";

            // The editor is shifted right by the list's border width: 1 pixel for FixedSingle, 2
            // for Fixed3D.
            int borderWidth = 0;
            switch (listView1.BorderStyle)
            {
                case BorderStyle.FixedSingle:
                    borderWidth = 1; break;
                case BorderStyle.Fixed3D:
                    borderWidth = 2; break;
            }
            int SubitemX = 0;
            int SubitemWidth = selectedSubItem.Bounds.Width;
            int SubitemHeight = selectedSubItem.Bounds.Height;
            // Example: Fixed3D border 2, listView1.Left 3 and cell left 0 give X = 5.
            SubitemX = borderWidth + listView1.Left + info.SubItem.Bounds.Left;
            int SubitemY = +listView1.Top + info.SubItem.Bounds.Top;
            // The first subitem's bounds cover the whole row, so the width is cut back to the
            // first column's width.
            if (info.SubItem == info.Item.SubItems[0])
            {
                SubitemWidth = listView1.Columns[0].Width;
            }
            TxtEdit.Location = new Point(SubitemX, SubitemY);
            TxtEdit.Size = new Size(SubitemWidth, SubitemHeight);
            TxtEdit.Visible = true;
            TxtEdit.BringToFront();
            TxtEdit.Text = info.SubItem.Text;
            TxtEdit.Select();
            TxtEdit.SelectAll();
        }

        /// <summary>
        /// Clearing the target here keeps a later Leave from saving again.
        /// </summary>
        private void HideTextEditor()
        {
            sEditItemId = "";
            bEditName = false;
            bEditQty = false;
            TxtEdit.Visible = false;
            TxtEdit.Text = "";
        }

        /// <summary>
        /// Saves before hiding, because HideTextEditor clears both the target and the text that
        /// SaveEditValue reads.
        /// </summary>
        private void TxtEdit_Leave(object sender, EventArgs e)
        {
            SaveEditValue();

            HideTextEditor();
        }

        private void TxtEdit_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
            {
                SaveEditValue();

                HideTextEditor();
            }
        }

        /// <summary>
        /// Return is reported as handled at this control, so a parent form does not act on it as a
        /// command key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return || keyData == Keys.Return)
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Does nothing without a target, a Location or Qty column, or non-empty text, so clearing
        /// a cell leaves the stored value as it was.
        /// </summary>
        private void SaveEditValue()
        {
            if (string.IsNullOrEmpty(sEditItemId))
            {
                return;
            }
            if (!bEditName && !bEditQty)
            {
                return;
            }
            string sValue = TxtEdit.Text;
            if (string.IsNullOrEmpty(sValue))
            {
                return;
            }
            BaseDataSet InventorySet = new BaseDataSet(Program.GlobalVars);
            // The row is loaded fresh by its GUID; if it cannot be found nothing is written.
            InventoryLocationSet ItemSet = InventorySet.GetInventoryLocationSet(sEditItemId, false);
            if (ItemSet == null)
            {
                return;
            }
            if (bEditName)
            {
                ItemSet.SetLocation(sValue);
            }
            else if (bEditQty)
            {                
                // The quantity is passed on as the typed text without conversion here.
                ItemSet.SetQty(sValue);
            }
           
            // Rebuild after the update also hides the editor and shows the saved value.
            ItemSet.Update();
            Rebuild();
        }
    }
}
