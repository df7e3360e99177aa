/*
 * Lists the report styles held in RptStylesProperty.Report in a details ListView, one row per
 * style, followed by a final row for adding a style. Four button columns added through
 * ListViewExtender trigger remove, rename, font and line-style edits. Each handler finds the style
 * by the guid stored in the row's Tag, shows a modal dialog, and on OK changes the model and calls
 * Rebuild to redraw the list from it. Selecting a row writes that style's id and name back into
 * RptStylesProperty. RptStylesProperty must be set before Rebuild runs, because Rebuild reads
 * Report.Styles from it directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace st
{
    public partial class RptStyleEditorUserControl : UserControl
    {
        public rptdata.RptStylesProperty RptStylesProperty = null;
        /// <summary>
        /// Set by the hosting property editor, which shows this control in a drop-down;
        /// ListView1_MouseClick uses it to close that drop-down.
        /// </summary>
        public IWindowsFormsEditorService editorService = null;

        private ListViewExtender extender;
        private string ADD_NEW_REPORTSTYLE = "Add a new report style";
        /// <summary>
        /// True while Rebuild is filling the list, so selection events raised by its own changes
        /// (such as listViewItem.Selected = true) do not write back into RptStylesProperty.
        /// </summary>
        private bool bInRebuild = false;

        public RptStyleEditorUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears the list and fills it again from RptStylesProperty.Report.Styles, restoring the
        /// selection of the row whose guid matches sSelectedStyleId. A call made while a rebuild is
        /// already running returns at once.
        /// </summary>
        public void Rebuild()
        {
            if (bInRebuild)
                return;

            bInRebuild = true;

            listView1.Items.Clear();
            listView1.View = View.Details;

            var imgList = new ImageList();
            imgList.Images.Add(new Bitmap(cysafen.Images.GetImageStatic(cysafen.Images.DOCUMENT_ENABLED)));
            imgList.Images.Add(new Bitmap(cysafen.Images.GetImageStatic(cysafen.Images.EDIT)));
            imgList.Images.Add(new Bitmap(cysafen.Images.GetImageStatic(cysafen.Images.FONT)));
            imgList.Images.Add(new Bitmap(cysafen.Images.GetImageStatic(cysafen.Images.GRAPHIC)));

            listView1.SmallImageList = imgList;
            listView1.FullRowSelect = true;
            listView1.SelectedIndexChanged += ListView1_SelectedIndexChanged;
            listView1.ItemSelectionChanged += ListView1_ItemSelectionChanged;

            listView1.MouseClick += ListView1_MouseClick;

            // The extender and its button columns are created only on the first rebuild. Button
            // column indexes 1 to 4 match the ACTION, EDIT, FONT and LINE columns added below.
            if (extender == null)
            {
                extender = new ListViewExtender(listView1);
                ListViewButtonColumn buttonActionColumn = new ListViewButtonColumn(1);
                ListViewButtonColumn buttonEditColumn = new ListViewButtonColumn(2);
                ListViewButtonColumn buttonFontColumn = new ListViewButtonColumn(3);
                ListViewButtonColumn buttonLineColumn = new ListViewButtonColumn(4);
                buttonActionColumn.Click += OnButtonActionClick;
                buttonEditColumn.Click += OnButtonEditClick;
                buttonFontColumn.Click += OnButtonFontClick;
                buttonLineColumn.Click += OnButtonLineClick;

                buttonActionColumn.FixedWidth = false;
                buttonEditColumn.FixedWidth = false;
                buttonFontColumn.FixedWidth = false;
                buttonLineColumn.FixedWidth = false;

                extender.AddColumn(buttonActionColumn);
                extender.AddColumn(buttonEditColumn);
                extender.AddColumn(buttonFontColumn);
                extender.AddColumn(buttonLineColumn);
            }

            listView1.Columns.Clear();
            // The widths add up to 95% of the list width. For a 400px list this gives a 300px name
            // column and four 20px button columns.
            listView1.Columns.Add("NAME", "Report Style", (int)(listView1.Width * .75));
            listView1.Columns.Add("ACTION", "", (int)(listView1.Width * .05));
            listView1.Columns.Add("EDIT", "", (int)(listView1.Width * .05));
            listView1.Columns.Add("FONT", "", (int)(listView1.Width * .05));
            listView1.Columns.Add("LINE", "", (int)(listView1.Width * .05));

            foreach (var style in RptStylesProperty.Report.Styles)
            {
                var listViewItem = listView1.Items.Add(style.sName);
                // The Tag holds the style guid, and the handlers look styles up by this guid
                // rather than by the displayed name.
                listViewItem.Tag = style.sGuid;
                listViewItem.ImageIndex = 0;
                listViewItem.SubItems.Add("Remove...");
                listViewItem.SubItems.Add("Edit...");
                listViewItem.SubItems.Add("Font...");
                listViewItem.SubItems.Add("lINE...");

                if (RptStylesProperty.sSelectedStyleId == style.sGuid)
                {
                    listViewItem.Selected = true;
                }
            }

            // add a "add new" entry at the end
            listView1.Items.Add(ADD_NEW_REPORTSTYLE).SubItems.Add("Add...");

            bInRebuild = false;
        }

        /// <summary>
        /// Copies the current selection into the model first, then closes the drop-down when the
        /// click lands on a cell that is not a button label or the add entry. For example, clicking
        /// a style's name closes it, but clicking "Edit..." or the add row's name keeps it open.
        /// </summary>
        private void ListView1_MouseClick(object sender, MouseEventArgs e)
        {
            SetupSelectedItem();

            var hit = listView1.HitTest(e.X, e.Y);
            if (hit == null)
                return;

            // if user clicked on anything other than the New... Column, dismiss the display
            if (hit.Item == null)
                return;

            if (hit.SubItem != null && 
                hit.SubItem.Text != "Add..." && 
                hit.SubItem.Text != "Remove..." &&
                hit.SubItem.Text != "View..." &&
                hit.SubItem.Text != "Edit..." &&
                hit.SubItem.Text != "Font..." &&
                hit.SubItem.Text != "lINE..." &&
                hit.SubItem.Text != ADD_NEW_REPORTSTYLE
                )
            {
                if (editorService != null)
                    editorService.CloseDropDown();
            }
        }

        private void ListView1_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (bInRebuild)
                return;
        }

        private void ListView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedItems == null || listView1.SelectedItems.Count == 0)
                return;

            if (bInRebuild)
                return;

            SetupSelectedItem();
        }

        /// <summary>
        /// Copies the first selected row into the model. The guid goes into both sSelectedStyleId
        /// and Value. When the add row is selected, both become null because that row has no Tag.
        /// </summary>
        private void SetupSelectedItem()
        {
            if (listView1.SelectedItems.Count == 0)
                return;

            var item = listView1.SelectedItems[0];
            if (item == null)
                return;

            int row = item.Index;
            
            RptStylesProperty.sSelectedStyleId = item.Tag as string;
            RptStylesProperty.Value = item.Tag as string;
            RptStylesProperty.sSelectedStyleName = listView1.SelectedItems[0].Text;
        }

        /// <summary>
        /// Handles the ACTION column. "Add..." creates a style with an upper-case guid and adds it
        /// to Report.Styles only if the rename dialog is confirmed, so cancelling discards it.
        /// "Remove..." asks for confirmation before deleting. After either case the first row is
        /// selected.
        /// </summary>
        void OnButtonActionClick(Object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null || e.SubItem == null || String.IsNullOrEmpty(e.SubItem.Text))
                return;

            var sName = e.Item.Text;
            var NameIdx = 0;
            if (e.Item != null && e.Item.Index >= 0)
                NameIdx = e.Item.Index;

            switch (e.SubItem.Text)
            {
                case "Add...":
                    {
                        var RptStyle = new rptdata.RptStyle();
                        RptStyle.Report = RptStylesProperty.Report;
                        RptStyle.sName = "New style";
                        RptStyle.sGuid = Guid.NewGuid().ToString().ToUpper();
                        
                        if (RenameStyle(RptStyle))
                        {
                            RptStylesProperty.Report.Styles.Add(RptStyle);
                            Rebuild();
                        }
                        
                        break;
                    }

                case "Remove...":
                    {
                        if (String.IsNullOrEmpty(sName))
                            return;

                        if (MessageBox.Show("Are you sure you wish to delete the report style?\r\n\r\n" + sName, "Delete Style", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            DeleteStyleByName(sName);

                            Rebuild();
                            NameIdx--;
                        }
                        break;
                    }
            }

            SelectRow(0);
        }

        /// <summary>
        /// Clears every row's selection, then selects idxRow if it is in range. An out-of-range
        /// index leaves no row selected.
        /// </summary>
        private void SelectRow(Int32 idxRow)
        {
            foreach (System.Windows.Forms.ListViewItem item in listView1.Items)
                item.Selected = false;

            if (idxRow >= 0 && idxRow < listView1.Items.Count)
            {
                listView1.Items[idxRow].Selected = true;
            }
        }

        /// <summary>
        /// Renames the style found by the row's guid. Rows without a guid, and guids that no longer
        /// match a style, are ignored.
        /// </summary>
        void OnButtonEditClick(Object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null || e.Item == null)
                return;

            if (RptStylesProperty == null)
                return;

            if (RptStylesProperty.Report == null)
                return;

            var sName = e.Item.Text;
            var sStyleId = e.Item.Tag as string;
            if (String.IsNullOrEmpty(sStyleId))
                return;

            rptdata.RptStyle RptStyle = RptStylesProperty.Report.GetStyleById(sStyleId);
            if (RptStyle == null)
                return;
            sName = RptStyle.sName;
            RenameStyle(RptStyle);
        }

        /// <summary>
        /// Opens a prompt filled with the current name. On OK it stores the entered text, rebuilds
        /// and returns true. On cancel it returns false and leaves the style unchanged.
        /// </summary>
        protected bool RenameStyle(rptdata.RptStyle RptStyle)
        {
            if (RptStyle == null)
                return false;

            FormPromptValue form = new FormPromptValue();
            var sName = RptStyle.sName;
            form.sValue = sName;
            form.sTitle = "Rename Report Style";
            form.sPrompt = "Enter a new name";

            if (form.ShowDialog() == DialogResult.OK)
            {
                RptStyle.sName = form.sValue;
                Rebuild();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens a font dialog seeded with the style's current font and text color. On OK both are
        /// applied through SetFont and the list is rebuilt.
        /// </summary>
        void OnButtonFontClick(Object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null || e.Item == null)
                return;

            if (RptStylesProperty == null)
                return;

            if (RptStylesProperty.Report == null)
                return;

            var sName = e.Item.Text;
            var sStyleId = e.Item.Tag as string;
            if (String.IsNullOrEmpty(sStyleId))
                return;

            rptdata.RptStyle RptStyle = RptStylesProperty.Report.GetStyleById(sStyleId);
            if (RptStyle == null)
                return;
            sName = RptStyle.sName;

            FontDialog fd = new FontDialog();
            fd.Color = RptStyle.TextColor;
            fd.Font = RptStyle.Font;
            fd.ShowColor = true;
            fd.ShowEffects = true;
            if (fd.ShowDialog()== DialogResult.OK)
            {
                RptStyle.SetFont(fd.Font, fd.Color);
                Rebuild();
            }
        }

        void OnButtonLineClick(Object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null || e.Item == null)
                return;

            if (RptStylesProperty == null)
                return;

            if (RptStylesProperty.Report == null)
                return;

            var sName = e.Item.Text;
            var sStyleId = e.Item.Tag as string;
            if (String.IsNullOrEmpty(sStyleId))
                return;

            rptdata.RptStyle RptStyle = RptStylesProperty.Report.GetStyleById(sStyleId);
            if (RptStyle == null)
                return;
            sName = RptStyle.sName;

            // The form is given the style itself, and the list is rebuilt only when the form
            // returns OK.
            RptStyleEditorLineStyleForm form = new RptStyleEditorLineStyleForm();
            form.RptStyle = RptStyle;
            if (form.ShowDialog() != DialogResult.OK)
                return;

            Rebuild();
        }

        /// <summary>
        /// Looks up the style to delete by RptStylesProperty.sSelectedStyleId and passes its guid
        /// to DeleteReportObject, with empty strings for the other identifiers. If no style has
        /// that id, nothing happens.
        /// </summary>
        void DeleteStyleByName(string sName)
        {
            if (RptStylesProperty == null)
                return;

            if (RptStylesProperty.Report == null)
                return;

            rptdata.RptStyle RptStyle = RptStylesProperty.Report.GetStyleById(RptStylesProperty.sSelectedStyleId);
            if (RptStyle != null)
            {
                string sNewObjectId = "", sError = "";
                RptStylesProperty.Report.DeleteReportObject("", "", "", RptStyle.sGuid, "", ref sNewObjectId, ref sError);
                Rebuild();
            }
        }
    }
}
