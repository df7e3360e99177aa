using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using cysafen;

namespace st
{
    /// <summary>
    /// Drop-down list of check boxes for CheckListEditor. Each check is written straight back to
    /// its TreeListItem's Checked, so Items holds the choices when the drop-down closes.
    /// </summary>
    public class CheckListUserControl : UserControl
    {
        public IWindowsFormsEditorService editorService;
        public string sTitle = "Select choices below";
        public List<TreeListItem> Items = new List<TreeListItem>();

        private Label TitleLabel;
        private CheckedListBox CheckList;
        private bool bRebuilding = false;

        public CheckListUserControl()
        {
            TitleLabel = new Label() { Dock = DockStyle.Top, Height = 20 };
            CheckList = new CheckedListBox() { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            CheckList.ItemCheck += CheckList_ItemCheck;
            Controls.Add(CheckList);
            Controls.Add(TitleLabel);
        }

        public void Rebuild()
        {
            bRebuilding = true;
            TitleLabel.Text = sTitle;
            CheckList.Items.Clear();
            if (Items != null)
            {
                foreach (TreeListItem Item in Items)
                    CheckList.Items.Add(new string(' ', 4 * System.Math.Max(0, Item.IndentLevel)) + Item.Text, Item.Checked);
            }
            bRebuilding = false;
        }

        private void CheckList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (bRebuilding || Items == null || e.Index < 0 || e.Index >= Items.Count) return;
            Items[e.Index].Checked = e.NewValue == CheckState.Checked;
        }
    }
}
