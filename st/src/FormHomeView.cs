/*
 * Builds a customizable home screen of large icon buttons in three grids of fixed cells, and keeps
 * that layout between sessions. When the form is shown, it restores saved icons from a registry
 * value and falls back to a default set if the first grid is still empty. It then fills every
 * remaining empty cell with an "add" placeholder. Clicking a placeholder opens a context menu
 * built from HomeIconLists.MenuCmdList, and picking an entry replaces the placeholder with that
 * icon, using the panel and cell kept in fields between the two handlers. Hovering an icon shows a
 * small delete button that turns its cell back into a placeholder, and closing the form writes the
 * current icons back as XML.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Drawing;
using cysafen;

namespace st
{
    public class FormHomeView : BaseDockContent
    {
        /// <summary>
        /// Panel whose placeholder opened the current context menu; ContextMenuEventHandler reads
        /// it together with the row and column below, so all three must be set before the menu is
        /// shown.
        /// </summary>
        private TableLayoutPanel ContextMenuTableLayoutPanel            = null;
        /// <summary>
        /// Row of the clicked placeholder; reset to 0 on every placeholder click, so a stale cell
        /// from an earlier menu is never reused.
        /// </summary>
        private int nContextMenuRow                                     = 0;
        private int nContextMenuCol                                     = 0;
        /// <summary>
        /// The icon and menu lists start empty and are only filled by BuildHomeIconLists. That call
        /// happens in AddDefaultButtons, or in BuildHomeIconsFromXml when MenuCmdList is still
        /// empty.
        /// </summary>
        private HomeIconLists HomeIconLists = new HomeIconLists(Program.GlobalVars);
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Root of the whole view: it holds the three icon grids and two fixed-height spacer rows,
        /// and it is the control that search and printing walk.
        /// </summary>
        public DoubleBufferedTableLayoutPanel ContentTableLayoutPanel;
        private ToolTip toolTip1;
        private TableLayoutPanel TableLayoutPanel1;
        private TableLayoutPanel TableLayoutPanel2;
        private TableLayoutPanel TableLayoutPanel3;

        /// <summary>
        /// The parameterless constructor doesn't set Form1. FormClosing, icon clicks, the glow
        /// check and printing all read Form1.
        /// </summary>
        public FormHomeView()
        {
            InitializeComponent();

            this.Icon = cysafen.Images.GetImageStaticAsIcon(cysafen.Images.HOME);
        }

        /// <summary>
        /// Form1 is assigned before InitializeComponent runs, so it is already set by the time the
        /// Shown and FormClosing handlers wired there can fire.
        /// </summary>
        public FormHomeView(Form1 Form)
        {
            this.Form1 = Form;

            InitializeComponent();

            this.Icon = cysafen.Images.GetImageStaticAsIcon(cysafen.Images.HOME);
        }

        /// <summary>
        /// The order matters here. Saved icons load first, and defaults are added only if the first
        /// grid is still empty. Placeholders go in last: if they were added earlier, HasButtons
        /// would count them and defaults would never appear, and the placeholders would only be
        /// replaced cell by cell.
        /// </summary>
        private void FormHomeView_Shown(object sender, EventArgs e)
        {
            LoadCustomIconsFromReg();

            if (!HasButtons(TableLayoutPanel1))
                AddDefaultButtons();

            AddNewContentButtonsToHomeView(TableLayoutPanel1);
            AddNewContentButtonsToHomeView(TableLayoutPanel2);
            AddNewContentButtonsToHomeView(TableLayoutPanel3);

            TableLayoutPanel1.Focus();
        }

        /// <summary>
        /// Saves the layout before dropping the main form's reference to this view.
        /// SaveCustomIconsToReg still needs the live grids at that point.
        /// </summary>
        private void FormHomeView_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveCustomIconsToReg();

            this.Form1.FormHomeView = null;
        }

        /// <summary>
        /// The arguments are row then column. The first four icons fill row 0, columns 0 to 3, and
        /// the next four fill row 1, which covers all eight cells of the 4 by 2 first grid.
        /// </summary>
        private void AddDefaultButtons()
        {
            HomeIconLists.BuildHomeIconLists();

            AddButtonToRow(HomeIconLists.IconProjectAssistant, TableLayoutPanel1, 0, 0, 1, 1);
            AddButtonToRow(HomeIconLists.IconTimesheet, TableLayoutPanel1, 0, 1, 1, 1);
            AddButtonToRow(HomeIconLists.IconProjectTasks, TableLayoutPanel1, 0, 2, 1, 1);
            AddButtonToRow(HomeIconLists.IconExpensesGrid, TableLayoutPanel1, 0, 3, 1, 1);
            AddButtonToRow(HomeIconLists.IconReports, TableLayoutPanel1, 1, 0, 1, 1);
            AddButtonToRow(HomeIconLists.IconWipGrid, TableLayoutPanel1, 1, 1, 1, 1);
            AddButtonToRow(HomeIconLists.IconScan, TableLayoutPanel1, 1, 2, 1, 1);
            AddButtonToRow(HomeIconLists.IconSupport, TableLayoutPanel1, 1, 3, 1, 1);
        }

        /// <summary>
        /// Places one icon button in a cell. Its Tag holds the HomeIcon, and that Tag is the marker
        /// the XML, search-free checks and the click handler use to tell real icons from
        /// placeholders. A null icon adds nothing, so a cell keeps whatever it had.
        /// </summary>
        private void AddButtonToRow(HomeIcon HomeIcon, TableLayoutPanel TableLayoutPanel, int nRow, int nCol, int nRows = 1, int nCols = 1)
        {
            if (HomeIcon == null)
                return;

            var Button = new ImageButton();

            Button.Image = Images.GetImageByPreferredSizeStatic(HomeIcon.sImage, 256);
            Button.ImageAlign = ContentAlignment.TopCenter;
            Button.TextAlign = ContentAlignment.BottomCenter;
            Button.Text = HomeIcon.sText;
            Button.Font = new System.Drawing.Font("Arial", 10);
            Button.FlatAppearance.BorderSize = 0;
            Button.FlatStyle = FlatStyle.Flat;
            Button.Dock = DockStyle.Fill;
            Button.Tag = HomeIcon;
            Button.Click += HomeIconButton_Click;
            Button.MouseEnter += HomeIconButton_MouseEnter;
            Button.MouseLeave += HomeIconButton_MouseLeave;

            // GetControlFromPosition takes column first. Whatever occupies the target cell,
            // whether a placeholder or an earlier icon, is removed so each cell holds exactly one
            // control.
            Control ExistingControl = TableLayoutPanel.GetControlFromPosition(nCol, nRow);
            if (ExistingControl != null)
                TableLayoutPanel.Controls.Remove(ExistingControl);

            TableLayoutPanel.Controls.Add(Button, nCol, nRow);
            TableLayoutPanel.SetRowSpan(Button, nRows);
            TableLayoutPanel.SetColumnSpan(Button, nCols);

            // The glow and tooltip are set only after the button is in the panel.
            CheckStartContinuousGlow(HomeIcon, Button);
            toolTip1.SetToolTip(Button, HomeIcon.sToolTip);
        }

        /// <summary>
        /// Runs the action stored on the icon. The HomeIcon's sClickFunction name is passed with
        /// the main form to Globals.InvokeMethod. Buttons without a HomeIcon tag, or with an empty
        /// function name, do nothing.
        /// </summary>
        private void HomeIconButton_Click(Object sender, EventArgs e)
        {
            var Button = sender as Button;

            if (Button == null)
                return;

            var HomeIcon = Button.Tag as HomeIcon;

            if (HomeIcon == null)
                return;

            if (string.IsNullOrEmpty(HomeIcon.sClickFunction))
                return;

            // The wait cursor is set before the call, so it is visible while the invoked method
            // runs.
            Cursor.Current = Cursors.WaitCursor;

            Globals.InvokeMethod(Form1, HomeIcon.sClickFunction, null);
        }

        /// <summary>
        /// Counts any control, placeholders included. That is why Shown calls it before
        /// placeholders are added.
        /// </summary>
        private bool HasButtons(TableLayoutPanel TableLayoutPanel)
        {
            for (int nCol = 0; nCol < TableLayoutPanel.ColumnCount; nCol++)
            {
                for (int nRow = 0; nRow < TableLayoutPanel.RowCount; nRow++)
                {
                    if (TableLayoutPanel.GetControlFromPosition(nCol, nRow) != null)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every cell and puts an "add" placeholder in each empty one; occupied cells are
        /// left alone. Layout is suspended for the whole pass so the panel relays out once.
        /// Example: after one icon is deleted from the first grid, only that cell gets a new
        /// placeholder.
        /// </summary>
        private void AddNewContentButtonsToHomeView(TableLayoutPanel TableLayoutPanel)
        {
            TableLayoutPanel.SuspendLayout();

            for (int nRow = 0; nRow < TableLayoutPanel.RowCount; nRow++)
            {
                for (int nCol = 0; nCol < TableLayoutPanel.ColumnCount; nCol++)
                {
                    if (TableLayoutPanel.GetControlFromPosition(nCol, nRow) == null)
                    {

                        var Button = new ImageButton();

                        Button.Image = Images.GetImageByPreferredSizeStatic(Images.ADD, 256);
                        Button.ImageAlign = ContentAlignment.TopCenter;
                        Button.TextAlign = ContentAlignment.BottomCenter;
                        // The placeholder image shows only while the mouse is over the button, so
                        // empty cells look blank until hovered.
                        Button.bDisplayOnlyWhenMouseInControl = true;
                        Button.bAnimateWhenMouseEnter = true;
                        Button.Text = "" ;
                        // The Tag is a "row,col" string rather than a HomeIcon. Because of that,
                        // the XML export, HasHomeIconControls and the icon click handler all pass
                        // over placeholders.
                        Button.Tag = nRow.ToString() + "," + nCol.ToString();
                        Button.Font = new System.Drawing.Font("Arial", 10);
                        Button.FlatAppearance.BorderSize = 0;
                        Button.FlatStyle = FlatStyle.Flat;
                        Button.Dock = DockStyle.Fill;
                        Button.Click += NewContentButton_Click;

                        TableLayoutPanel.Controls.Add(Button);
                        TableLayoutPanel.SetRow(Button, nRow);
                        TableLayoutPanel.SetColumn(Button, nCol);
                        TableLayoutPanel.SetRowSpan(Button, 1);
                        TableLayoutPanel.SetColumnSpan(Button, 1);

                        toolTip1.SetToolTip(Button, "Click to add a new button to this view");
                    }
                }
            }

            TableLayoutPanel.ResumeLayout();
        }

        /// <summary>
        /// Glows only the project assistant icon, for two minutes, and only while the registry
        /// counter read here is not above Form1.nMaxHighlighterShown.
        /// </summary>
        private void CheckStartContinuousGlow(HomeIcon HomeIcon, ImageButton Button)
        {
            if (Globals.StringToLong(Globals.GetRegKey("FenmeNex\\Prefs", "Highlight assist shown")) > Form1.nMaxHighlighterShown)
                return;

            if (HomeIcon.sClickFunction == "ShowProjectAssistant")
                Button.StartContinuousGlow(new TimeSpan(0, 2, 0));
        }

        /// <summary>
        /// Scans column by column and returns the cell of the given button. When it returns false,
        /// the out values are left at the loop limits and should not be used.
        /// </summary>
        private bool FindButtonInPanel(TableLayoutPanel TableLayoutPanel, Button FindButton, out int nRow, out int nCol)
        {
            nRow = 0;
            nCol = 0;

            for (nCol = 0; nCol < TableLayoutPanel.ColumnCount; nCol++)
            {
                for (nRow = 0; nRow < TableLayoutPanel.RowCount; nRow++)
                {
                    var Button = TableLayoutPanel.GetControlFromPosition(nCol, nRow) as System.Windows.Forms.Button;

                    if (Button == FindButton)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the add menu at the cursor for the clicked placeholder. The cell is found by
        /// scanning the parent panel with FindButtonInPanel, not from the Tag string. The panel,
        /// row and column are stored before the menu is shown because the menu item handler runs
        /// later and only has these fields.
        /// </summary>
        private void NewContentButton_Click(Object sender, EventArgs e)
        {
            // just in case a previous context menu handler didn't get called

            ContextMenuTableLayoutPanel = null;
            nContextMenuRow = 0;
            nContextMenuCol = 0;

            var Button = sender as System.Windows.Forms.Button;

            if (Button != null)
            {
                var TableLayoutPanel = Button.Parent as TableLayoutPanel;

                if (TableLayoutPanel != null)
                {
                    var nRow = 0;
                    var nCol = 0;

                    if (FindButtonInPanel(TableLayoutPanel, Button, out nRow, out nCol))
                    {
                        ContextMenuTableLayoutPanel = TableLayoutPanel;
                        nContextMenuRow = nRow;
                        nContextMenuCol = nCol;

                        // The cursor is converted to the button's client coordinates because
                        // ContextMenuStrip.Show with a control takes a point relative to that
                        // control.
                        var ClickPoint = Button.PointToClient(Cursor.Position);

                        var ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

                        AddToContextMenuStrip(ContextMenuStrip, HomeIconLists.MenuCmdList);

                        var Control = sender as System.Windows.Forms.Control;
                        ContextMenuStrip.Show(Control, new System.Drawing.Point(ClickPoint.X, ClickPoint.Y));
                    }
                }
            }
        }

        /// <summary>
        /// Adds each visible item to the strip with ContextMenuEventHandler attached, and stores
        /// the MenuCmdItem in the Tag. Items with children recurse into the ToolStripMenuItem
        /// overload to build submenus. Hidden items are skipped along with all of their children.
        /// </summary>
        public void AddToContextMenuStrip(ContextMenuStrip ContextMenuStrip, List<MenuCmdItem> Items)
        {
            if (ContextMenuStrip == null)
                return;

            foreach (var Item in Items)
            {
                if (Item.Visible)
                {
                    var ToolStripItem = ContextMenuStrip.Items.Add(Item.Text, Item.Image, new EventHandler(ContextMenuEventHandler));

                    ToolStripItem.Tag = Item;

                    if (Item.Items != null && Item.Items.Count > 0)
                    {
                        var ToolStripMenuItem = ToolStripItem as ToolStripMenuItem;
                        AddToContextMenuStrip(ToolStripMenuItem, Item.Items);
                    }
                }
            }
        }

        /// <summary>
        /// Same as the strip overload but adds to a submenu's DropDownItems, recursing for deeper
        /// levels. A null item, for example a failed cast, adds nothing.
        /// </summary>
        public void AddToContextMenuStrip(ToolStripMenuItem AddToToolStripItem, List<MenuCmdItem> Items)
        {
            if (AddToToolStripItem == null)
                return;

            foreach (var Item in Items)
            {
                if (Item.Visible)
                {
                    var ToolStripItem = AddToToolStripItem.DropDownItems.Add(Item.Text, Item.Image, new EventHandler(ContextMenuEventHandler));

                    ToolStripItem.Tag = Item;

                    if (Item.Items != null && Item.Items.Count > 0)
                    {
                        var ToolStripMenuItem = ToolStripItem as ToolStripMenuItem;
                        AddToContextMenuStrip(ToolStripMenuItem, Item.Items);
                    }
                }
            }
        }

        /// <summary>
        /// Only menu entries whose MenuCmdItem.Value is a HomeIcon place a button. Other entries do
        /// nothing here. The new icon lands in the cell remembered by NewContentButton_Click,
        /// replacing its placeholder.
        /// </summary>
        private void ContextMenuEventHandler(Object sender, EventArgs e)
        {
            var ToolStripItem = sender as ToolStripItem;

            if (ToolStripItem == null)
                return;

            if (ToolStripItem.Tag == null)
                return;

            var MenuCmdItem = ToolStripItem.Tag as MenuCmdItem;

            if (MenuCmdItem != null)
            {
                var HomeIcon = MenuCmdItem.Value as HomeIcon;

                if (HomeIcon != null)
                {
                    if (ContextMenuTableLayoutPanel != null)
                        AddButtonToRow(HomeIcon, ContextMenuTableLayoutPanel, nContextMenuRow, nContextMenuCol);
                }
            }
        }

        /// <summary>
        /// Each mouse enter starts its own one-shot timer of half a second. The delete control
        /// appears only if the cursor is still over the button when it fires, so a quick pass
        /// across icons shows nothing.
        /// </summary>
        private void HomeIconButton_MouseEnter(Object sender, EventArgs e)
        {
            // dimension delete control
            System.Windows.Forms.Timer Timer = new System.Windows.Forms.Timer();
            Timer.Interval = 500;
            Timer.Tag = sender;
            Timer.Tick += new EventHandler(AddHomeIconMenuControlTimer_Tick);
            Timer.Start();
        }

        /// <summary>
        /// Each mouse leave starts its own two-second timer that removes the delete control, which
        /// gives time to move onto it.
        /// </summary>
        private void HomeIconButton_MouseLeave(Object sender, EventArgs e)
        {
            System.Windows.Forms.Timer Timer = new System.Windows.Forms.Timer();
            Timer.Interval = 2000;
            Timer.Tag = sender;
            Timer.Tick += new EventHandler(RemoveHomeIconMenuControlTimer_Tick);
            Timer.Start();
        }

        /// <summary>
        /// The timer is stopped on its first tick, so it acts once. The button comes from the
        /// timer's Tag, and the cursor is rechecked against the button's client area before the
        /// delete control is added.
        /// </summary>
        private void AddHomeIconMenuControlTimer_Tick(Object sender, EventArgs e)
        {
            var Timer = sender as System.Windows.Forms.Timer;

            if (Timer != null)
                Timer.Stop();

            var Button = Timer.Tag as System.Windows.Forms.Button;

            if (Button == null)
                return;

            var CursorPoint = System.Windows.Forms.Cursor.Position;
            var ClientPoint = Button.PointToClient(CursorPoint);

            if (!Button.ClientRectangle.Contains(ClientPoint))
                return;

            AddHomeIconMenuControl(Timer.Tag as System.Windows.Forms.Button);
        }

        private void RemoveHomeIconMenuControlTimer_Tick(Object sender, EventArgs e)
        {
            var Timer = sender as System.Windows.Forms.Timer;

            if (Timer != null)
                Timer.Stop();

            RemoveHomeIconMenuControl(Timer.Tag as System.Windows.Forms.Button);
        }

        /// <summary>
        /// The delete control is found by its Name among the button's children. This lookup is what
        /// keeps repeated hovers from adding a second one.
        /// </summary>
        private Control GetHomeIconMenuControl(System.Windows.Forms.Button Button)
        {
            if (Button == null)
                return null;

            return Button.Controls["HomeIconMenuControl"];
        }

        /// <summary>
        /// The side of the square is one eighth of the smaller button dimension, with at least 16
        /// pixels. Example: a 200 by 160 button gives min(25, 20) = 20, placed at x = 200 - 20 - 4
        /// = 176, y = 4. A 96 by 96 button gives 12, raised to 16.
        /// </summary>
        private void AddHomeIconMenuControl(System.Windows.Forms.Button Button)
        {
            if (GetHomeIconMenuControl(Button) != null)
                return;

            var nSize = Math.Min(Button.Size.Width / 8, Button.Size.Height / 8);
            nSize = Math.Max(nSize, 16);

            var DeleteButton                     = new ImageButton();

            DeleteButton.Name                    = "HomeIconMenuControl";
            DeleteButton.Text                    = "";
            DeleteButton.Image                   = Images.GetImageByPreferredSizeStatic(Images.DELETE, 256);
            DeleteButton.Tag                     = Button;
            DeleteButton.bDrawBackgroundOnPaint  = false;
            DeleteButton.bAnimateWhenMouseEnter  = true;
            DeleteButton.FlatAppearance.BorderSize = 0;
            DeleteButton.Size                    = new System.Drawing.Size(nSize, nSize);
            DeleteButton.Location                = new System.Drawing.Point(Button.Width - DeleteButton.Width - 4, 4);
            DeleteButton.Click                   += HomeIconMenuControl_Click;
            // The top-right anchor keeps the control in the corner when the cell resizes.
            DeleteButton.Anchor                  = AnchorStyles.Top | AnchorStyles.Right;

            Button.Controls.Add(DeleteButton);
        }

        private void RemoveHomeIconMenuControl(System.Windows.Forms.Button Button)
        {
            var Control = GetHomeIconMenuControl(Button);

            if (Control == null)
                return;

            Button.Controls.Remove(Control);

            // Refresh repaints the button at once so no trace of the removed control stays
            // visible.
            Button.Refresh();
        }

        // delete selected button

        private void HomeIconMenuControl_Click(Object sender, EventArgs e)
        {
            // Sender is the delete control. Its parent is the icon button, and that button's
            // parent is the grid, so the chain must match exactly or nothing is removed.
            var Control = sender as Control;

            if (Control == null)
                return;

            var HomeIconButton = Control.Parent as System.Windows.Forms.Button;

            if (HomeIconButton == null)
                return;

            var TableLayoutPanel = HomeIconButton.Parent as TableLayoutPanel;

            if (TableLayoutPanel == null)
                return;

            TableLayoutPanel.Controls.Remove(HomeIconButton);
            // Refilling the grid puts a placeholder back into the cell that was just emptied.
            AddNewContentButtonsToHomeView(TableLayoutPanel);
        }

        public override string GetXmlPersistType()
        {
            return "FormHomeView";
        }

        public override XElement ToXmlElement()
        {
            // Appends the icon layout to the base element. BuildContentFromPersistString only
            // calls the base, so icons are restored from the registry in Shown, not from this
            // element.
            var xmlForm = base.ToXmlElement();

            var xmlHomeIcons = GetHomeIconsXml();

            xmlForm.Add(xmlHomeIcons);

            return xmlForm;
        }


        /// <summary>
        /// Produces a HomeIcons element with one HomeIcon child per real icon, numbering the grids
        /// 1, 2 and 3 in the same way BuildHomeIconsFromXml maps them back.
        /// </summary>
        public XElement GetHomeIconsXml()
        {
            XElement xmlHomeIcons = new XElement("HomeIcons");

            AddHomeIconsToXml(ref xmlHomeIcons, TableLayoutPanel1, 1);
            AddHomeIconsToXml(ref xmlHomeIcons, TableLayoutPanel2, 2);
            AddHomeIconsToXml(ref xmlHomeIcons, TableLayoutPanel3, 3);

            return xmlHomeIcons;
        }

        /// <summary>
        /// Walks column by column and writes Text, UniqueId, PanelNum, Row and Column for each
        /// button tagged with a HomeIcon. Example: the timesheet icon at row 0, column 1 of the
        /// first grid becomes a HomeIcon element with PanelNum 1, Row 0 and Column 1.
        /// </summary>
        private void AddHomeIconsToXml(ref XElement xmlHomeIcons, TableLayoutPanel TableLayoutPanel, int nPanel)
        {
            for (int nCol = 0; nCol < TableLayoutPanel.ColumnCount; nCol++)
            {
                for (int nRow = 0; nRow < TableLayoutPanel.RowCount; nRow++)
                {

                    var Button = TableLayoutPanel.GetControlFromPosition(nCol, nRow) as System.Windows.Forms.Button;

                    if (Button != null)
                    {
                        var HomeIcon = Button.Tag as HomeIcon;

                        if (HomeIcon != null)
                        {
                            var xmlHomeIcon = new XElement("HomeIcon");

                            xmlHomeIcon.Add(new XAttribute("Text", HomeIcon.sText));
                            xmlHomeIcon.Add(new XAttribute("UniqueId", HomeIcon.sUniqueId));
                            xmlHomeIcon.Add(new XAttribute("PanelNum", nPanel));
                            xmlHomeIcon.Add(new XAttribute("Row", nRow));
                            xmlHomeIcon.Add(new XAttribute("Column", nCol));

                            xmlHomeIcons.Add(xmlHomeIcon);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True once any grid holds a real icon; placeholders don't count.
        /// </summary>
        private bool HasHomeIconControls()
        {
            if (HasHomeIconControls(TableLayoutPanel1, 1))
                return true;

            if (HasHomeIconControls(TableLayoutPanel2, 2))
                return true;

            if (HasHomeIconControls(TableLayoutPanel3, 3))
                return true;

            return false;
        }

        private bool HasHomeIconControls(TableLayoutPanel TableLayoutPanel, int nPanel)
        {
            for (int nCol = 0; nCol < TableLayoutPanel.ColumnCount; nCol++)
            {
                for (int nRow = 0; nRow < TableLayoutPanel.RowCount; nRow++)
                {
                    var Button = TableLayoutPanel.GetControlFromPosition(nCol, nRow) as System.Windows.Forms.Button;

                    if (Button != null)
                    {
                        var HomeIcon = Button.Tag as HomeIcon;

                        if (HomeIcon != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override void BuildContentFromPersistString(XElement xmlElement)
        {
            base.BuildContentFromPersistString(xmlElement);
        }

        /// <summary>
        /// Rebuilds icons from HomeIcon elements, matching them by UniqueId, so an icon survives a
        /// change of text. Unknown ids are skipped. Any panel number other than 1 or 2 goes to the
        /// third grid. An exception stops the loop, but icons placed before it stay.
        /// </summary>
        private void BuildHomeIconsFromXml(XElement xmlElement)
        {
            if (xmlElement == null)
                return;

            try
            {
                // Fills the icon lists first, since FindByUniqueId searches them.
                if (HomeIconLists.MenuCmdList.Count == 0)
                    HomeIconLists.BuildHomeIconLists();

                foreach (var xmlHomeIcon in xmlElement.Elements())
                {
                    var sElementName = xmlHomeIcon.Name.LocalName;
                    var sElementValue = xmlHomeIcon.Value;

                    if (sElementName == "HomeIcon")
                    {
                        var sText = Globals.GetXmlAttributeValue(xmlHomeIcon, "Text");
                        var sUniqueId = Globals.GetXmlAttributeValue(xmlHomeIcon, "UniqueId");
                        var nPanel = Globals.StringToLong(Globals.GetXmlAttributeValue(xmlHomeIcon, "PanelNum"));
                        var nRow = Globals.StringToLong(Globals.GetXmlAttributeValue(xmlHomeIcon, "Row"));
                        var nCol = Globals.StringToLong(Globals.GetXmlAttributeValue(xmlHomeIcon, "Column"));

                        var HomeIcon = HomeIconLists.FindByUniqueId(sUniqueId);

                        if (HomeIcon != null)
                        {
                            TableLayoutPanel TableLayoutPanel = TableLayoutPanel3;

                            switch (nPanel)
                            {
                                case 1:
                                    TableLayoutPanel = TableLayoutPanel1;
                                    break;
                                case 2:
                                    TableLayoutPanel = TableLayoutPanel2;
                                    break;
                                case 3:
                                    TableLayoutPanel = TableLayoutPanel3;
                                    break;
                                default:
                                    break;
                            }

                            AddButtonToRow(HomeIcon, TableLayoutPanel, nRow, nCol);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var s2 = ex.Message;
            }
        }

        /// <summary>
        /// Stores the layout as XML text. When no real icons remain, nothing is written, and any
        /// earlier saved value stays as it was.
        /// </summary>
        public void SaveCustomIconsToReg()
        {
            if (!HasHomeIconControls())
                return;

            var sCommands = GetHomeIconsXml().ToString();

            Globals.SetRegKey("FenmeNex\\Home", "Home icons", sCommands);
        }

        /// <summary>
        /// An empty or missing value leaves the grids untouched, so Shown then adds the defaults.
        /// Text that fails to parse is ignored in the same way.
        /// </summary>
        public void LoadCustomIconsFromReg()
        {
            var sXml = Globals.GetRegKey("FenmeNex\\Home", "Home icons");

            if (string.IsNullOrEmpty(sXml))
                return;

            try
            {
                var xmlElement = XElement.Parse(sXml);
                BuildHomeIconsFromXml(xmlElement);
            }
            catch (Exception ex)
            {
                var s = ex.Message;
            }
        }

        /// <summary>
        /// Deleting the value makes the next Shown fall back to the default icons.
        /// </summary>
        public static void ClearCustomIconsFromReg()
        {
            Globals.DeleteRegValue("FenmeNex\\Home", "Home icons");
        }

        /// <summary>
        /// Places the search control on this form, keeps it in front, and asks for a highlight of
        /// 120000 ms, which is two minutes.
        /// </summary>
        public override bool ShouldAddSearchControl
            (out System.Windows.Forms.Control NewSearchParent, out bool bAllowSearchControlSendToBack, out int nTempHighlightMilliseconds)
        {
            NewSearchParent = this;
            bAllowSearchControlSendToBack = false;
            nTempHighlightMilliseconds = 120000;
            return true;
        }

        /// <summary>
        /// Old highlights are always cleared first, so an empty search just clears them. Matches
        /// stay highlighted for 60 seconds, and then a one-shot timer clears them all.
        /// </summary>
        public override void SearchAndSelect(string sText)
        {
            UnSelectAllImageButtons();

            if (string.IsNullOrEmpty(sText))
                return;

            SearchAndSelectTableLayout(ContentTableLayoutPanel, sText);

            System.Windows.Forms.Timer Timer = new System.Windows.Forms.Timer();
            Timer.Interval = 60000;
            Timer.Tick += new EventHandler(HighlightControlTimer_Tick);
            Timer.Start();
        }

        /// <summary>
        /// Recurses into nested grids and highlights every ImageButton whose text contains the
        /// search text, ignoring case. Placeholders have empty text, so they never match a
        /// non-empty search. Only buttons that had no border are repainted at once.
        /// </summary>
        private void SearchAndSelectTableLayout(TableLayoutPanel TableLayoutPanel, string sText)
        {
            foreach (var ContentControl in TableLayoutPanel.Controls)
            {
                var TableLayoutPanelInner = ContentControl as TableLayoutPanel;

                if (TableLayoutPanelInner != null)
                    SearchAndSelectTableLayout(TableLayoutPanelInner, sText);

                var ImageButton = ContentControl as ImageButton;

                if (ImageButton != null)
                {
                    if (ImageButton.Text.ToLower().Contains(sText.ToLower()))
                    {
                        var nOldBorderSize = ImageButton.FlatAppearance.BorderSize;

                        ImageButton.FlatAppearance.BorderSize = 4;
                        ImageButton.BackColor = System.Drawing.Color.SlateGray;

                        if (nOldBorderSize == 0)
                            ImageButton.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer on its first tick so the highlights are cleared once.
        /// </summary>
        private void HighlightControlTimer_Tick(Object sender, EventArgs e)
        {
            var Timer = sender as System.Windows.Forms.Timer;

            if (Timer == null)
                return;

            Timer.Stop();

            UnSelectAllImageButtons();
        }

        private void UnSelectAllImageButtons()
        {
            UnSelectAllImageButtonsInPanel(ContentTableLayoutPanel);
        }

        /// <summary>
        /// Resets border and background on every ImageButton in nested grids, and repaints only
        /// those that had a highlight border.
        /// </summary>
        private void UnSelectAllImageButtonsInPanel(TableLayoutPanel TableLayoutPanel)
        {
            foreach (var ContentControl in TableLayoutPanel.Controls)
            {
                var TableLayoutPanelInner = ContentControl as TableLayoutPanel;

                if (TableLayoutPanelInner != null)
                    UnSelectAllImageButtonsInPanel(TableLayoutPanelInner);

                var ImageButton = ContentControl as ImageButton;

                if (ImageButton != null)
                {
                    var nOldBorderSize = ImageButton.FlatAppearance.BorderSize;

                    ImageButton.FlatAppearance.BorderSize = 0;
                    ImageButton.BackColor = System.Drawing.SystemColors.Control;

                    if (nOldBorderSize > 0)
                        ImageButton.Refresh();
                }
            }
        }

        /// <summary>
        /// Print and QuickPrint pass the same content panel and title and differ only in the second
        /// argument.
        /// </summary>
        public override void Print()
        {
            Form1.PrintControl(ContentTableLayoutPanel, true, this.Text, "");
        }

        public override void QuickPrint()
        {
            Form1.PrintControl(ContentTableLayoutPanel, false, this.Text, "");
        }

        public override void PrintPreview()
        {
            Form1.PrintPreviewControl(ContentTableLayoutPanel, this.Text, "");
        }

        /// <summary>
        /// Disposing components also disposes the tooltip, which was created inside that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The content panel stacks the first grid, a 24 pixel spacer, the second grid, another
        /// spacer and the third grid. The first two grids have four equal columns and the third has
        /// sixteen, all two rows high. The Shown and FormClosing handlers that drive loading and
        /// saving are wired at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ContentTableLayoutPanel = new DoubleBufferedTableLayoutPanel();
            this.TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.TableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.TableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ContentTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ContentTableLayoutPanel
            // 
            this.ContentTableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ContentTableLayoutPanel.BackColor = System.Drawing.SystemColors.Control;
            this.ContentTableLayoutPanel.ColumnCount = 1;
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ContentTableLayoutPanel.Controls.Add(this.TableLayoutPanel1, 0, 0);
            this.ContentTableLayoutPanel.Controls.Add(this.TableLayoutPanel2, 0, 2);
            this.ContentTableLayoutPanel.Controls.Add(this.TableLayoutPanel3, 0, 4);
            this.ContentTableLayoutPanel.Location = new System.Drawing.Point(6, 33);
            this.ContentTableLayoutPanel.Name = "ContentTableLayoutPanel";
            this.ContentTableLayoutPanel.RowCount = 5;
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 48.3871F));
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 32.25806F));
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 19.35484F));
            this.ContentTableLayoutPanel.Size = new System.Drawing.Size(982, 600);
            this.ContentTableLayoutPanel.TabIndex = 18;
            // 
            // TableLayoutPanel1
            // 
            this.TableLayoutPanel1.ColumnCount = 4;
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.TableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.TableLayoutPanel1.Name = "TableLayoutPanel1";
            this.TableLayoutPanel1.RowCount = 2;
            this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Size = new System.Drawing.Size(976, 261);
            this.TableLayoutPanel1.TabIndex = 0;
            // 
            // TableLayoutPanel2
            // 
            this.TableLayoutPanel2.ColumnCount = 4;
            this.TableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.TableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.TableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.TableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.TableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TableLayoutPanel2.Location = new System.Drawing.Point(3, 294);
            this.TableLayoutPanel2.Name = "TableLayoutPanel2";
            this.TableLayoutPanel2.RowCount = 2;
            this.TableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel2.Size = new System.Drawing.Size(976, 172);
            this.TableLayoutPanel2.TabIndex = 1;
            // 
            // TableLayoutPanel3
            // 
            this.TableLayoutPanel3.ColumnCount = 16;
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 6.25F));
            this.TableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TableLayoutPanel3.Location = new System.Drawing.Point(3, 496);
            this.TableLayoutPanel3.Name = "TableLayoutPanel3";
            this.TableLayoutPanel3.RowCount = 2;
            this.TableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel3.Size = new System.Drawing.Size(976, 101);
            this.TableLayoutPanel3.TabIndex = 2;
            // 
            // FormHomeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 645);
            this.Controls.Add(this.ContentTableLayoutPanel);
            this.Name = "FormHomeView";
            this.Text = "Home";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormHomeView_FormClosing);
            this.Shown += new System.EventHandler(this.FormHomeView_Shown);
            this.ContentTableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
