/*
 * Shows one active filter as a label with a delete button, tied by sDetailPartsKey to the
 * FilterStatusUserControl that owns it. The owner must be assigned before the delete button is
 * clicked. Clicking the label asks the owner for that filter's choices and shows them as a context
 * menu at the cursor. Picking a choice re-filters through FilterByKey, while the delete button or
 * the Remove filter entry calls DeleteFilterByKey.
 */
using cysafen;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
    public partial class FilterDetailUserControl : UserControl
    {
        public FilterStatusUserControl FilterStatusUserControl;

        public String sDetailPartsValue = "";
        public String sDetailPartsKey = "";
        public String REMOVE_FILTER_MENUITEM = "Remove filter";

        public FilterDetailUserControl()
        {
            InitializeComponent();

            DeleteButton.bDrawBackgroundOnPaint = false;
            DeleteButton.bDisplayOnlyWhenMouseInControl = true;
            DeleteButton.Image = cysafen.Images.GetImageStatic(cysafen.Images.REMOVE);
            DeleteButton.Text = "";
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            FilterStatusUserControl.DeleteFilterByKey(sDetailPartsKey);
        }

        private void DetailLabel_Click(object sender, EventArgs e)
        {
            if (this.FilterStatusUserControl == null) return;
            // A preference read from the registry is turned into a number and passed to the owner
            // along with the key.
            int nShowActiveitems = Globals.StringToLong(Globals.GetRegKey("FenmeNex\\Prefs", "Show active items"));
            List<TreeListItem> lstTreeListItem = this.FilterStatusUserControl.GetFilterChoicesByKey(sDetailPartsKey, nShowActiveitems);
            // With no choices the menu still opens, holding only the remove entry.
            if (lstTreeListItem == null || lstTreeListItem.Count == 0)
            {
                lstTreeListItem = new List<TreeListItem>();
                lstTreeListItem.Add(new TreeListItem(null, REMOVE_FILTER_MENUITEM, REMOVE_FILTER_MENUITEM, cysafen.Images.GetImageStatic(cysafen.Images.REMOVE)));
            }
            ContextMenuStrip SubMenu = new ContextMenuStrip();
            foreach (TreeListItem tliItem in lstTreeListItem)
            {
                Globals.AddContextMenuItem(SubMenu.Items, tliItem, sDetailPartsValue, ClickFilterChoiceContextMenuItem);
            }
            // The cursor's screen position is converted to this control's coordinates, because
            // Show takes a point relative to the control passed.
            SubMenu.Show(this, this.PointToClient(System.Windows.Forms.Cursor.Position));
        }

        private void ClickFilterChoiceContextMenuItem(object sender, System.EventArgs e)
        {
            ToolStripItem tsiParent = sender as ToolStripItem;
            if (tsiParent == null) return;
            TreeListItem tvItem = tsiParent.Tag as TreeListItem;
            if (tvItem == null) return;

            // Matched by text, so any choice whose text equals REMOVE_FILTER_MENUITEM also deletes
            // the filter.
            if (tvItem.Text == REMOVE_FILTER_MENUITEM)
            {
                this.FilterStatusUserControl.DeleteFilterByKey(sDetailPartsKey);
            } else
            {
                this.FilterStatusUserControl.FilterByKey(sDetailPartsKey, tvItem);
            }
        }
    }

}
