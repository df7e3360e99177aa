/*
 * Builds a docked Home page that shows one set of home-page icons in four switchable layouts: a
 * category grid in a table, category cards, list cards in up to two columns, and round planetary
 * panels. All four are built when the form is first shown, from a HomeIconLists created at that
 * moment. Every icon control ends in InvokeHomeIcon, which runs the method named by the icon on
 * the main form. The toolbar picks which full-size panel is visible, and that choice is saved and
 * restored. The Cards view can also carry a per-user Start Here card whose More tools toggle hides
 * some category cards, and a search highlights matches in all four panels for a minute, opening
 * hidden cards while it lasts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using cysafen;

namespace st
{
    public class FormHomeAllViews : BaseDockContent
    {
        /// <summary>
        /// Created in the Shown handler, not in the constructor. GetIconsByType, the Start Here
        /// resolver and every layout builder read it, so none of them may run before the form is
        /// shown.
        /// </summary>
        private HomeIconLists HomeIconLists;

        /// <summary>
        /// Form1 is set first because later steps use it, for example the glow check and
        /// InvokeHomeIcon. InitializeLayoutToolbar must follow InitializeComponent, because the
        /// toolbar buttons it sets images on are created there.
        /// </summary>
        public FormHomeAllViews(Form1 form)
        {
            this.Form1 = form;
            InitializeComponent();
            this.Icon = Images.GetImageStaticAsIcon(Images.HOME);

            InitializeLayoutToolbar();
        }

        /// <summary>
        /// Fills the grid table first, then the three other views, and applies the saved layout
        /// only at the end, so the panel that gets shown and focused already has its content.
        /// </summary>
        private void FormHomeAllViews_Shown(object sender, EventArgs e)
        {
            // Grid row index. It advances only for categories that produced a label, so a skipped
            // category leaves no empty row.
            int nRow1 = 0;

            HomeIconLists = new HomeIconLists(Program.GlobalVars);

            HomeIconLists.BuildHomeIconLists();

            foreach (MenuCmdItem CategoryItem in HomeIconLists.MenuCmdList)
            {
                // A category gets a row only if it is visible, has items, and
                // GetVisibleHomePageIconCount returns more than zero for it.
                if (CategoryItem.Visible && CategoryItem.Items.Count > 0 && HomeIconLists.GetVisibleHomePageIconCount(CategoryItem) > 0)
                {
                    AddLabelToRow(CategoryItem.Text, nRow1);

                    foreach (MenuCmdItem MenuCmd in CategoryItem.Items)
                    {
                        if (MenuCmd.Visible)
                        {
                            HomeIcon HomeIcon = MenuCmd.Value as HomeIcon;
                            // Items whose Value is not a HomeIcon, or whose bHomepage is false,
                            // are left out of the grid. Unlike GetIconsByType, this check does not
                            // look at bVisible.
                            if (HomeIcon != null && HomeIcon.bHomepage == true)
                            {
                                AddButtonToRow(HomeIcon, nRow1);
                            }
                        }
                    }
                    nRow1++;
                }
            }

            // Build and wire up the cards, list and planetary views now that all icons are known
            BuildCardsLayout();
            BuildListLayout();
            BuildPlanetaryLayout();

            // Must come last: it shows exactly one panel and focuses it, while the three builders
            // above leave their panels hidden as InitializeComponent set them.
            LoadHomeAllViewsLayoutFromReg();
        }

        //**********************************************************************
        //
        // AddButtonToRow()
        //
        //**********************************************************************

        private void AddButtonToRow(HomeIcon HomeIcon, int nRow)
        {
            bool bPlaced;

            // Grows RowCount when the category index passes the five designer rows, so
            // Controls.Add at nRow has a row to go into.
            CheckAddTableLayoutRow(nRow);

            ImageButton button = new ImageButton();

            // The 256px image is requested, and the button, docked Fill, takes the size of its
            // cell. Top image alignment with bottom text alignment puts the label under the
            // picture.
            button.Image = Images.GetImageByPreferredSizeStatic(HomeIcon.sImage, 256);
            button.ImageAlign = ContentAlignment.TopCenter;
            button.TextAlign = ContentAlignment.BottomCenter;
            button.Text = HomeIcon.sText;
            button.Font = new Font("Arial", 10);
            button.FlatAppearance.BorderSize = 0;
            button.FlatStyle = FlatStyle.Flat;
            button.Dock = DockStyle.Fill;
            // Tag carries the HomeIcon so HomeIconButton_Click can find which icon to run.
            button.Tag = HomeIcon;
            button.Click += new EventHandler(HomeIconButton_Click);

            bPlaced = false;

            // Column 0 is kept for the rotated category label, so the scan starts at 1. With the
            // designer's 11 columns, the first ten icons of a category fill columns 1 to 10.
            for (int col = 1; col < ContentTableLayoutPanel.ColumnCount; col++)
            {
                if (ContentTableLayoutPanel.GetControlFromPosition(col, nRow) == null) // Find an empty slot
                {
                    ContentTableLayoutPanel.Controls.Add(button, col, nRow);
                    bPlaced = true;
                    break;
                }
            }

            // An eleventh icon finds no free cell, so a column is appended with the same 10
            // percent style as the others. The table then has 12 columns for every row, not only
            // for this one.
            if (!bPlaced)  // no empty slot, make room
            {
                ContentTableLayoutPanel.ColumnCount++;

                ContentTableLayoutPanel.Controls.Add(button, ContentTableLayoutPanel.ColumnCount - 1, nRow);

                ContentTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));
            }

            // The glow and tooltip are applied after the button is placed. Whether the button
            // glows depends on a stored counter checked in CheckStartContinuousGlow.
            CheckStartContinuousGlow(HomeIcon, button);

            toolTip1.SetToolTip(button, HomeIcon.sToolTip);
        }

        //**********************************************************************
        //
        // CheckStartContinuousGlow()
        //
        //**********************************************************************

        private void CheckStartContinuousGlow(HomeIcon HomeIcon, ImageButton Button)
        {
            // Once the stored 'Highlight assist shown' count exceeds Form1.nMaxHighlighterShown,
            // no icon glows. This method only reads that count.
            if (Globals.StringToLong(Globals.GetRegKey("FenmeNex\\Prefs", "Highlight assist shown")) > Form1.nMaxHighlighterShown)
                return;

            // Only the icon whose click function is ShowProjectAssistant glows, for a TimeSpan of
            // two minutes.
            if (HomeIcon.sClickFunction == "ShowProjectAssistant")
                Button.StartContinuousGlow(new TimeSpan(0, 2, 0));
        }

        //**********************************************************************
        //
        // AddLabelToRow()
        //
        //**********************************************************************

        private void AddLabelToRow(string sText, int nRow)
        {
            // A label is the first control placed in a new row, so the row count is checked here
            // as well.
            CheckAddTableLayoutRow(nRow);

            RotatedLabel RotLabel = new RotatedLabel();

            RotLabel.Text = sText;
            RotLabel.ForeColor = Color.White;
            RotLabel.BackColor = SystemColors.Highlight;
            RotLabel.Font = new Font(RotLabel.Font.FontFamily, 12);
            // Rotated -90 degrees so the category name runs vertically inside the 25px
            // absolute-width column 0.
            RotLabel.RotateAngle = -90;
            RotLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 3);

            RotLabel.Dock = DockStyle.Fill;

            ContentTableLayoutPanel.Controls.Add(RotLabel, 0, nRow);
        }

        //**********************************************************************
        //
        // CheckAddTableLayoutRow()
        //
        //**********************************************************************

        private void CheckAddTableLayoutRow(int nRow)
        {
            // Only ever grows the table. For example, RowCount 5 with nRow 5 gives RowCount 6,
            // while nRow 3 leaves it at 5.
            if (nRow >= ContentTableLayoutPanel.RowCount)
                ContentTableLayoutPanel.RowCount = nRow + 1;
        }

        //**********************************************************************
        //
        // HomeIconButton_Click()
        //
        //**********************************************************************

        private void HomeIconButton_Click(object sender, EventArgs e)
        {
            // Senders that are not Buttons are ignored. A button without a HomeIcon Tag reaches
            // InvokeHomeIcon as null and does nothing there.
            Button ClickedButton = sender as Button;

            if (ClickedButton == null)
                return;

            HomeIcon HomeIcon = ClickedButton.Tag as HomeIcon;

            InvokeHomeIcon(HomeIcon);
        }

        //**********************************************************************
        //
        // InvokeHomeIcon()
        //
        //**********************************************************************

        private void InvokeHomeIcon(HomeIcon HomeIcon)
        {
            // Shared by every view. Grid, card, planetary and hero buttons come through
            // HomeIconButton_Click, list rows come through RowClick, and Start Here steps call it
            // directly.
            if (HomeIcon == null)
                return;

            if (string.IsNullOrEmpty(HomeIcon.sClickFunction))
                return;

            // Cursor.Current shows the wait cursor until the UI next processes messages, which
            // covers the call below.
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            // Globals.InvokeMethod is given Form1, the name from sClickFunction, and null for
            // arguments. Icons with a null or empty name were already filtered out above.
            Globals.InvokeMethod(Form1, HomeIcon.sClickFunction, null);
        }

        public override string GetXmlPersistType()
        {
            // Returns the class name as a literal, so renaming the class does not change the
            // stored value.
            return "FormHomeAllViews";
        }

        /// <summary>
        /// Asks for the search control to be hosted on this form, not sent to the back, with a 120
        /// * 1000 = 120000 ms temporary highlight. SearchAndSelect clears its own highlight after
        /// 60000 ms.
        /// </summary>
        public override bool ShouldAddSearchControl(out Control NewSearchParent, out bool bAllowSearchControlSendToBack, out int nTempHighlightMilliseconds)
        {
            NewSearchParent = this;
            bAllowSearchControlSendToBack = false;
            nTempHighlightMilliseconds = 120 * 1000;

            return true;
        }

        public override void SearchAndSelect(string sText)
        {
            // Previous highlights are cleared first, including rest cards a search had opened, so
            // an empty search simply removes them.
            UnSelectAllImageButtons();

            if (string.IsNullOrEmpty(sText))
                return;

            // All four panels are searched whether visible or not, so matches are already
            // highlighted if the user switches layout within the minute.
            SearchAndSelectControls(ContentTableLayoutPanel, sText);
            SearchAndSelectControls(CardsFlowPanel, sText);
            SearchAndSelectControls(ListFlowPanel, sText);
            SearchAndSelectControls(PlanetaryFlowPanel, sText);
            // Runs after the cards panel was searched. Buttons in hidden rest cards are
            // highlighted while still hidden, and this step reveals those cards.
            ExpandMoreToolsForSearchMatches(sText);

            // A new timer is made for each search, and its own first tick stops it and clears
            // every highlight.
            System.Windows.Forms.Timer HighlightControlTimer = new System.Windows.Forms.Timer() { Interval = 60000 }; //unhighlight after 1 min

            HighlightControlTimer.Tick += new EventHandler(HighlightControlTimer_Tick);

            HighlightControlTimer.Start();
        }

        /// <summary>
        /// Depth-first over the whole control tree: children are searched before the control itself
        /// is checked, so buttons nested inside cards or planet panels are found.
        /// </summary>
        private void SearchAndSelectControls(Control ParentControl, string sText)
        {
            foreach (Control ChildControl in ParentControl.Controls)
            {
                if (ChildControl.Controls.Count > 0)
                    SearchAndSelectControls(ChildControl, sText);

                ImageButton ImageButton = ChildControl as ImageButton;
                if (ImageButton != null)
                {
                    // Case-insensitive substring match, using ToLower on both sides. For example,
                    // 'SET' matches a button whose text is 'Settings'.
                    if (ImageButton.Text.ToLower().Contains(sText.ToLower()))
                    {
                        // The old border size is kept so that Refresh is forced only when the
                        // button goes from no border to the highlight border of 4.
                        int nSaveBorderSize = ImageButton.FlatAppearance.BorderSize;

                        ImageButton.FlatAppearance.BorderSize = 4;
                        ImageButton.BackColor = Color.SlateGray;

                        if (nSaveBorderSize == 0)
                            ImageButton.Refresh();
                    }
                }
                else
                {
                    HomeListRow Row = ChildControl as HomeListRow;

                    if (Row != null)
                    {
                        HomeIcon HomeIcon = Row.Tag as HomeIcon;

                        // List rows carry no searchable text of their own, so the HomeIcon in Tag
                        // supplies it. A row without one is compared as an empty string and never
                        // matches a non-empty search.
                        if ((HomeIcon != null ? HomeIcon.sText : "").ToLower().Contains(sText.ToLower()))
                            Row.SetSearchHighlighted(true);
                    }
                }
            }
        }

        private void HighlightControlTimer_Tick(object sender, EventArgs e)
        {
            // Each tick receives its own timer as sender and stops it, so every search timer fires
            // once.
            System.Windows.Forms.Timer Timer = sender as System.Windows.Forms.Timer;
            if (Timer == null)
                return;

            Timer.Stop();

            UnSelectAllImageButtons();
        }

        private void UnSelectAllImageButtons()
        {
            UnSelectAllImageButtonsInControls(ContentTableLayoutPanel);
            UnSelectAllImageButtonsInControls(CardsFlowPanel);
            UnSelectAllImageButtonsInControls(ListFlowPanel);
            UnSelectAllImageButtonsInControls(PlanetaryFlowPanel);
            // Also hides rest cards that only a search had opened.
            CollapseMoreToolsOpenedBySearch();
        }

        /// <summary>
        /// Reverse of SearchAndSelectControls. The border goes back to 0 and the back color to
        /// SystemColors.Control, with Refresh forced only when a border was showing, and list rows
        /// are unhighlighted.
        /// </summary>
        private void UnSelectAllImageButtonsInControls(Control ParentControl)
        {
            foreach (Control ChildControl in ParentControl.Controls)
            {
                if (ChildControl.Controls.Count > 0)
                    UnSelectAllImageButtonsInControls(ChildControl);

                ImageButton ImageButton = ChildControl as ImageButton;
                if (ImageButton != null)
                {
                    int nSaveBorderSize = ImageButton.FlatAppearance.BorderSize;

                    ImageButton.FlatAppearance.BorderSize = 0;
                    ImageButton.BackColor = SystemColors.Control;

                    if (nSaveBorderSize > 0)
                        ImageButton.Refresh();
                }
                else
                {
                    HomeListRow Row = ChildControl as HomeListRow;

                    if (Row != null)
                        Row.SetSearchHighlighted(false);
                }
            }
        }

        /// <summary>
        /// Print, QuickPrint and PrintPreview act only on the panel of the current layout, as
        /// GetActiveLayoutPanel picks it. The bool argument is true for Print and false for
        /// QuickPrint.
        /// </summary>
        public override void Print()
        {
            Form1.PrintControl(GetActiveLayoutPanel(), true, this.Text, "");
        }

        public override void QuickPrint()
        {
            Form1.PrintControl(GetActiveLayoutPanel(), false, this.Text, "");
        }

        public override void PrintPreview()
        {
            Form1.PrintPreviewControl(GetActiveLayoutPanel(), this.Text, "");
        }

        //**********************************************************************
        //
        // Dispose()
        //
        //**********************************************************************

        protected override void Dispose(bool disposing)
        {
            // components holds the tooltip. The other controls are children of the form and are
            // disposed through base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid table starts with 11 columns, a 25px label column plus ten 10 percent icon
        /// columns, and 5 rows of 20 percent each. All four view panels dock Fill in the same area,
        /// and only the grid is left visible here. Every toolbar button shares
        /// LayoutToolStripButton_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ContentTableLayoutPanel = new DoubleBufferedTableLayoutPanel();
            this.CardsFlowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.ListFlowPanel = new System.Windows.Forms.Panel();
            this.PlanetaryFlowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.HomeAllViewsToolStrip = new System.Windows.Forms.ToolStrip();
            this.CardsToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.ListToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.PlanetaryToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.GridToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.HomeAllViewsToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // ContentTableLayoutPanel
            // 
            this.ContentTableLayoutPanel.ColumnCount = 11;
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.ContentTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ContentTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.ContentTableLayoutPanel.Name = "tableLayoutPanel1";
            this.ContentTableLayoutPanel.Padding = new System.Windows.Forms.Padding(10);
            this.ContentTableLayoutPanel.RowCount = 5;
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.ContentTableLayoutPanel.Size = new System.Drawing.Size(1137, 527);
            this.ContentTableLayoutPanel.TabIndex = 0;
            // 
            // CardsFlowPanel
            // 
            this.CardsFlowPanel.AutoScroll = true;
            this.CardsFlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CardsFlowPanel.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.CardsFlowPanel.Location = new System.Drawing.Point(0, 25);
            this.CardsFlowPanel.Name = "CardsFlowPanel";
            this.CardsFlowPanel.Size = new System.Drawing.Size(1137, 502);
            this.CardsFlowPanel.TabIndex = 1;
            this.CardsFlowPanel.Visible = false;
            this.CardsFlowPanel.WrapContents = true;
            // 
            // ListFlowPanel
            // 
            this.ListFlowPanel.AutoScroll = true;
            this.ListFlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ListFlowPanel.Location = new System.Drawing.Point(0, 25);
            this.ListFlowPanel.Name = "ListFlowPanel";
            this.ListFlowPanel.Size = new System.Drawing.Size(1137, 502);
            this.ListFlowPanel.TabIndex = 2;
            this.ListFlowPanel.Visible = false;
            // 
            // PlanetaryFlowPanel
            // 
            this.PlanetaryFlowPanel.AutoScroll = true;
            this.PlanetaryFlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PlanetaryFlowPanel.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.PlanetaryFlowPanel.Location = new System.Drawing.Point(0, 25);
            this.PlanetaryFlowPanel.Name = "PlanetaryFlowPanel";
            this.PlanetaryFlowPanel.Size = new System.Drawing.Size(1137, 502);
            this.PlanetaryFlowPanel.TabIndex = 3;
            this.PlanetaryFlowPanel.Visible = false;
            this.PlanetaryFlowPanel.WrapContents = true;
            // 
            // CardsToolStripButton
            // 
            this.CardsToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.CardsToolStripButton.Name = "CardsToolStripButton";
            this.CardsToolStripButton.Text = "Cards";
            this.CardsToolStripButton.ToolTipText = "Cards view";
            this.CardsToolStripButton.Click += new System.EventHandler(this.LayoutToolStripButton_Click);
            // 
            // ListToolStripButton
            // 
            this.ListToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ListToolStripButton.Name = "ListToolStripButton";
            this.ListToolStripButton.Text = "List";
            this.ListToolStripButton.ToolTipText = "List view";
            this.ListToolStripButton.Click += new System.EventHandler(this.LayoutToolStripButton_Click);
            // 
            // PlanetaryToolStripButton
            // 
            this.PlanetaryToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.PlanetaryToolStripButton.Name = "PlanetaryToolStripButton";
            this.PlanetaryToolStripButton.Text = "Planetary";
            this.PlanetaryToolStripButton.ToolTipText = "Planetary view";
            this.PlanetaryToolStripButton.Click += new System.EventHandler(this.LayoutToolStripButton_Click);
            // 
            // GridToolStripButton
            // 
            this.GridToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.GridToolStripButton.Name = "GridToolStripButton";
            this.GridToolStripButton.Text = "Grid";
            this.GridToolStripButton.ToolTipText = "Grid view";
            this.GridToolStripButton.Click += new System.EventHandler(this.LayoutToolStripButton_Click);
            // 
            // HomeAllViewsToolStrip
            // 
            this.HomeAllViewsToolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.HomeAllViewsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CardsToolStripButton,
            this.ListToolStripButton,
            this.PlanetaryToolStripButton,
            this.GridToolStripButton});
            this.HomeAllViewsToolStrip.Location = new System.Drawing.Point(0, 0);
            this.HomeAllViewsToolStrip.Name = "HomeAllViewsToolStrip";
            this.HomeAllViewsToolStrip.Size = new System.Drawing.Size(1137, 25);
            this.HomeAllViewsToolStrip.TabIndex = 4;
            // 
            // FormHomeAllViews
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1137, 527);
            this.Controls.Add(this.ContentTableLayoutPanel);
            this.Controls.Add(this.CardsFlowPanel);
            this.Controls.Add(this.ListFlowPanel);
            this.Controls.Add(this.PlanetaryFlowPanel);
            this.Controls.Add(this.HomeAllViewsToolStrip);
            this.Name = "FormHomeAllViews";
            this.Text = "FormHomeAllViews";
            this.Shown += new System.EventHandler(this.FormHomeAllViews_Shown);
            this.HomeAllViewsToolStrip.ResumeLayout(false);
            this.HomeAllViewsToolStrip.PerformLayout();
            this.ResumeLayout(false);
        }

        // Cards view geometry: a fixed 92px icon cell (84px icon + 4px gap on each side).
        private const int CARD_ICON_SIZE = 84;                   // icon image (no bevel)
        private const int CARD_ICON_CELL = CARD_ICON_SIZE + 8;   // icon + 4px gap on each side
        /// <summary>
        /// The inner width for icons is this minus 40, which gives Math.Max(1, 300 / 92) = 3 icons
        /// per row in BuildCardsLayout.
        /// </summary>
        private const int CATEGORY_CARD_WIDTH = 340;

        // List view: one card per icon type with an icon + label row per icon. Cards stack
        // in up to two columns, moving to the second once the first holds half the total height.
        private const int LIST_ROW_HEIGHT = 24;
        /// <summary>
        /// Each list row slot is 24px tall with 2px at top and bottom, so the HomeListRow itself is
        /// 24 - 2 * 2 = 20px high.
        /// </summary>
        private const int LIST_ROW_GAP = 2;
        /// <summary>
        /// List card width. It is also the lower bound for the Start Here card width in
        /// UpdateStartHereWidths.
        /// </summary>
        private const int LIST_CARD_WIDTH = 300;
        /// <summary>
        /// Vertical gap between stacked list cards, and half of the horizontal gap between list
        /// columns. InitializeLayoutToolbar also passes it as the 16px image size.
        /// </summary>
        private const int LIST_CARD_SPACING = 16;
        private const int LIST_COLUMNS = 2;       // max card columns before overflow scroll

        // Planetary view geometry: orbit radius, icon button size, core disc size and the
        // distance a hovered icon moves outward along its orbit angle.
        private const int PLANET_SIZE = 240;
        /// <summary>
        /// With the 256px panel's centre at 128, icon left edges fall between 128 - 82 - 28 = 18
        /// and 128 + 82 - 28 = 182, so a 56px-wide icon ends at most at 238, inside the panel.
        /// </summary>
        private const int PLANET_ORBIT_RADIUS = 82;
        private const int PLANET_ICON_WIDTH = 56;
        private const int PLANET_ICON_HEIGHT = 70;
        /// <summary>
        /// Core diameter. Its half, 36, is passed to SetCoreGeometry as the radius.
        /// </summary>
        private const int PLANET_CORE_SIZE = 72;
        private const int PLANET_ICON_HOVER_OFFSET = 10; // hovered icon moves outward along its orbit angle

        // Per-user cache of the established Start Here status, kept for 30 minutes.
        private const int START_HERE_CACHE_MINUTES = 30;
        /// <summary>
        /// Static, so it is shared by every instance of this form for the life of the process. It
        /// is keyed by user id, and each value is the time until which that user counts as
        /// established.
        /// </summary>
        private static readonly Dictionary<string, DateTime> StartHereEstablishedCache = new Dictionary<string, DateTime>();
        /// <summary>
        /// Also static: a reopen made on one Home page holds for any later one in the same process
        /// until DismissStartHere clears it.
        /// </summary>
        private static bool bStartHereReopenedThisSession = false;

        /// <summary>
        /// Default only until LoadHomeAllViewsLayoutFromReg applies the saved mode in the Shown
        /// handler.
        /// </summary>
        private HomeIconLists.LAYOUTMODE CurrentLayoutMode = HomeIconLists.LAYOUTMODE.CARDS;

        // Start Here card (Cards view only) and its progressive-disclosure state.
        private HomeStartHereModel StartHere;
        /// <summary>
        /// Built by AddStartHereCard. Stays null when there is no Start Here model.
        /// </summary>
        private HomeStartHerePanel StartHerePanel;
        /// <summary>
        /// Null when the model has no RestTypes. ApplyStartHereState and the search expansion both
        /// check for this.
        /// </summary>
        private Button MoreToolsButton;
        private LinkLabel StartHereReopenLink;
        /// <summary>
        /// The user's own More tools choice, saved between visits.
        /// </summary>
        private bool bMoreToolsOpen;
        /// <summary>
        /// True only while a search has revealed the rest cards. It is never saved, and it is
        /// cleared by CollapseMoreToolsOpenedBySearch, DismissStartHere and ToggleMoreTools.
        /// </summary>
        private bool bMoreToolsSearchOpened;
        /// <summary>
        /// Keeps the SizeChanged handler from being added twice if the Cards layout is built again.
        /// </summary>
        private bool bStartHereSizeHooked;
        /// <summary>
        /// Category cards that the More tools button hides or shows. ResetStartHere empties the
        /// list before each Cards build refills it.
        /// </summary>
        private readonly List<HomeCardPanel> RestCards = new List<HomeCardPanel>();

        private System.ComponentModel.IContainer components;
        private DoubleBufferedTableLayoutPanel ContentTableLayoutPanel;
        private FlowLayoutPanel CardsFlowPanel;
        private Panel ListFlowPanel;
        private FlowLayoutPanel PlanetaryFlowPanel;
        private ToolStrip HomeAllViewsToolStrip;
        private ToolStripButton CardsToolStripButton;
        private ToolStripButton ListToolStripButton;
        private ToolStripButton PlanetaryToolStripButton;
        private ToolStripButton GridToolStripButton;

        private ToolTip toolTip1;

        /// <summary>
        /// Groups visible home-page icons by nIconType, skipping hidden categories, hidden items
        /// and icons with bVisible false. The SortedDictionary orders types by enum value, so
        /// cards, list cards and planets appear in the same order. A type gets an entry only once
        /// it has an icon, so no list is empty.
        /// </summary>
        private SortedDictionary<HomeIconLists.ICONTYPE, List<HomeIcon>> GetIconsByType()
        {
            var IconsByType = new SortedDictionary<HomeIconLists.ICONTYPE, List<HomeIcon>>();

            foreach (MenuCmdItem CategoryItem in HomeIconLists.MenuCmdList)
            {
                if (!CategoryItem.Visible)
                    continue;

                foreach (MenuCmdItem MenuCmd in CategoryItem.Items)
                {
                    if (!MenuCmd.Visible)
                        continue;

                    HomeIcon HomeIcon = MenuCmd.Value as HomeIcon;
                    if (HomeIcon == null || HomeIcon.bHomepage == false || HomeIcon.bVisible == false)
                        continue;

                    List<HomeIcon> TypeIcons;
                    if (IconsByType.TryGetValue(HomeIcon.nIconType, out TypeIcons) == false)
                    {
                        TypeIcons = new List<HomeIcon>();
                        IconsByType[HomeIcon.nIconType] = TypeIcons;
                    }
                    TypeIcons.Add(HomeIcon);
                }
            }

            return IconsByType;
        }

        // --- Cards view --------------------------------------------------------

        private void BuildCardsLayout()
        {
            // Layout is suspended while the panel is cleared and refilled, then resumed once at
            // the end.
            CardsFlowPanel.SuspendLayout();
            CardsFlowPanel.Controls.Clear();

            var IconsByType = GetIconsByType();

            // For example, (340 - 40) / 92 = 3. Math.Max keeps at least one column if the
            // constants ever shrink.
            int nIconsPerRow = Math.Max(1, (CATEGORY_CARD_WIDTH - 40) / CARD_ICON_CELL);

            // All category cards share the height of the tallest one
            int nMaxRows = 1;
            // Rows per card is the ceiling of icons divided by 3. For example, 7 icons give (7 +
            // 2) / 3 = 3, and every card is then sized for 3 rows.
            foreach (var TypeIcons in IconsByType)
                nMaxRows = Math.Max(nMaxRows, (TypeIcons.Value.Count + nIconsPerRow - 1) / nIconsPerRow);

            // Must come before AddStartHereCard and the card loop, because
            // RegisterStartHereCategoryCard tests StartHere, which this clears.
            ResetStartHere();

            // When this is null, no Start Here card or footer is added and no category card is
            // ever hidden.
            HomeStartHereModel Model = ResolveStartHere();
            if (Model != null)
                AddStartHereCard(Model);

            foreach (var TypeIcons in IconsByType)
            {
                // Cards are added in type order after the Start Here card. That card has a flow
                // break, so they begin on a new line.
                HomeCardPanel Card = BuildCategoryCard(TypeIcons.Key, TypeIcons.Value, nIconsPerRow, nMaxRows);
                CardsFlowPanel.Controls.Add(Card);
                RegisterStartHereCategoryCard(TypeIcons.Key, Card);
            }

            // The footer needs StartHere set and RestCards filled, so it comes after the loop.
            if (Model != null)
                AddStartHereFooter();

            CardsFlowPanel.ResumeLayout();
        }

        private HomeCardPanel BuildCategoryCard(HomeIconLists.ICONTYPE nIconType, List<HomeIcon> Icons, int nIconsPerRow, int nMaxRows)
        {
            // A 36px title band, the shared number of 92px rows and a 12px bottom. For example, 3
            // rows give 36 + 276 + 12 = 324, and the card is 356 x 340 with the 16px allowance.
            int nCardHeight = 36 + nMaxRows * CARD_ICON_CELL + 12;

            HomeCardPanel Card = new HomeCardPanel();
            Card.Margin = new Padding(2);
            Card.Size = new Size(CATEGORY_CARD_WIDTH + 16, nCardHeight + 16);

            Label TitleLabel = new Label();
            TitleLabel.Text = HomeIconLists.GetIconTypeLabel(nIconType);
            TitleLabel.Font = new Font(TitleLabel.Font, FontStyle.Bold);
            TitleLabel.ForeColor = Color.FromArgb(102, 102, 102);
            TitleLabel.BackColor = Color.Transparent;
            TitleLabel.AutoSize = false;
            TitleLabel.Location = new Point(20, 20);
            TitleLabel.Size = new Size(CATEGORY_CARD_WIDTH - 24, 24);
            Card.Controls.Add(TitleLabel);

            for (int i = 0; i < Icons.Count; i++)
            {
                int nRow = i / nIconsPerRow;
                int nCol = i % nIconsPerRow;

                ImageButton CardButton = BuildCardButton(Icons[i]);
                // Icon i goes to row i / 3 and column i % 3. For example, icon 4 sits at (20 + 92,
                // 44 + 92) = (112, 136).
                CardButton.Location = new Point(20 + nCol * CARD_ICON_CELL, 44 + nRow * CARD_ICON_CELL);
                Card.Controls.Add(CardButton);
                Card.TrackChildHover(CardButton);
            }

            return Card;
        }

        /// <summary>
        /// Same content as a grid button, but fixed at 84 x 84 with an 8pt font, a transparent back
        /// color and no enter animation.
        /// </summary>
        private ImageButton BuildCardButton(HomeIcon HomeIcon)
        {
            ImageButton button = new ImageButton();

            button.Image = Images.GetImageByPreferredSizeStatic(HomeIcon.sImage, 256);
            button.ImageAlign = ContentAlignment.TopCenter;
            button.TextAlign = ContentAlignment.BottomCenter;
            button.Text = HomeIcon.sText;
            button.Font = new Font("Arial", 8);
            button.FlatAppearance.BorderSize = 0;
            button.FlatStyle = FlatStyle.Flat;
            button.BackColor = Color.Transparent;
            button.Size = new Size(CARD_ICON_SIZE, CARD_ICON_SIZE);
            button.Tag = HomeIcon;
            // The enter animation is off, because hover feedback comes from
            // WireIconHoverBackground instead.
            button.bAnimateWhenMouseEnter = false;
            button.Click += new EventHandler(HomeIconButton_Click);

            WireIconHoverBackground(button);

            CheckStartContinuousGlow(HomeIcon, button);

            toolTip1.SetToolTip(button, HomeIcon.sToolTip);

            return button;
        }

        private void WireIconHoverBackground(ImageButton Button)
        {
            // Replaces the Transparent color set by BuildCardButton with the card color, then
            // swaps to the hover color while the mouse is over the button.
            Button.BackColor = HomeCardPanel.CardBackgroundColor;
            Button.MouseEnter += delegate { Button.BackColor = HomeCardPanel.IconHoverBackColor; };
            Button.MouseLeave += delegate { Button.BackColor = HomeCardPanel.CardBackgroundColor; };
        }

        // --- List view ---------------------------------------------------------

        private void BuildListLayout()
        {
            // ListFlowPanel is a plain Panel, so each card is placed by absolute Location rather
            // than by flow.
            ListFlowPanel.SuspendLayout();
            ListFlowPanel.Controls.Clear();

            List<HomeCardPanel> Cards = new List<HomeCardPanel>();

            foreach (var TypeIcons in GetIconsByType())
                Cards.Add(BuildListCard(TypeIcons.Key, TypeIcons.Value));

            // The total includes one spacing per card. For example, heights 100, 200 and 150 give
            // 116 + 216 + 166 = 498, so the break is at 249.
            int nTotalHeight = 0;
            foreach (HomeCardPanel Card in Cards)
                nTotalHeight += Card.Height + LIST_CARD_SPACING;

            int nColumnBreak = nTotalHeight / 2;
            int nColumnStep = LIST_CARD_WIDTH + 2 * LIST_CARD_SPACING;
            int nColumn = 0;
            int nTop = 0;

            foreach (HomeCardPanel Card in Cards)
            {
                // A card starts column 1 once the running top has reached the break. In the
                // example, the first two cards stack at 0 and 116, then nTop 332 >= 249 sends the
                // third to x 332, y 0. After column 1 no further switch happens.
                if (nTop >= nColumnBreak && nColumn < LIST_COLUMNS - 1)
                {
                    nColumn++;
                    nTop = 0;
                }

                Card.Location = new Point(nColumn * nColumnStep, nTop);
                ListFlowPanel.Controls.Add(Card);

                nTop += Card.Height + LIST_CARD_SPACING;
            }

            ListFlowPanel.ResumeLayout();
        }

        private HomeCardPanel BuildListCard(HomeIconLists.ICONTYPE nIconType, List<HomeIcon> Icons)
        {
            // Same 36 + rows + 12 form as a category card, but with 24px rows. For example, 5
            // icons give 36 + 120 + 12 = 168, and the card is 184 high.
            int nCardHeight = 36 + Icons.Count * LIST_ROW_HEIGHT + 12;

            HomeCardPanel Card = new HomeCardPanel();
            Card.Size = new Size(LIST_CARD_WIDTH + 16, nCardHeight + 16);

            Label TitleLabel = new Label();
            TitleLabel.Text = HomeIconLists.GetIconTypeLabel(nIconType);
            TitleLabel.Font = new Font(TitleLabel.Font, FontStyle.Bold);
            TitleLabel.ForeColor = Color.FromArgb(102, 102, 102);
            TitleLabel.BackColor = Color.Transparent;
            TitleLabel.AutoSize = false;
            TitleLabel.Location = new Point(20, 20);
            TitleLabel.Size = new Size(LIST_CARD_WIDTH - 24, LIST_ROW_HEIGHT);
            Card.Controls.Add(TitleLabel);

            for (int i = 0; i < Icons.Count; i++)
            {
                HomeListRow Row = BuildListRow(Icons[i]);

                int nTop = 44 + i * LIST_ROW_HEIGHT;

                // Row i's slot starts at 44 + 24 * i, and the row sits 2px into it.
                Row.Location = new Point(20, nTop + LIST_ROW_GAP);
                Row.Width = LIST_CARD_WIDTH - 24;
                Card.Controls.Add(Row);
                Card.TrackChildHover(Row);
            }

            return Card;
        }

        private HomeListRow BuildListRow(HomeIcon HomeIcon)
        {
            // Uses a 16px image, unlike the 256px images on the icon buttons.
            HomeListRow Row = new HomeListRow(Images.GetImageByPreferredSizeStatic(HomeIcon.sImage, 16), HomeIcon.sText);

            Row.Height = LIST_ROW_HEIGHT - 2 * LIST_ROW_GAP;
            Row.Tag = HomeIcon;
            // The closure captures this row's own HomeIcon, so each row invokes its own icon.
            Row.RowClick += delegate { InvokeHomeIcon(HomeIcon); };

            toolTip1.SetToolTip(Row, HomeIcon.sToolTip);

            return Row;
        }

        // --- Planetary view ----------------------------------------------------

        private void BuildPlanetaryLayout()
        {
            PlanetaryFlowPanel.SuspendLayout();
            PlanetaryFlowPanel.Controls.Clear();

            // Each planet panel is a 256px square with its centre at 128.
            int nPanelSize = PLANET_SIZE + 16;
            int nCenter = nPanelSize / 2;

            foreach (var TypeIcons in GetIconsByType())
            {
                List<HomeIcon> Icons = TypeIcons.Value;

                if (Icons.Count == 0)
                    continue;

                HomePlanetPanel PlanetPanel = new HomePlanetPanel();
                PlanetPanel.Size = new Size(nPanelSize, nPanelSize);
                PlanetPanel.Margin = new Padding(8);

                HomePlanetCore Core = BuildPlanetCore(PlanetPanel, TypeIcons.Key, nCenter);
                PlanetPanel.Controls.Add(Core);
                // Tells the panel where the core is: centre (128, 128) with radius 36.
                PlanetPanel.SetCoreGeometry(new Point(nCenter, nCenter), PLANET_CORE_SIZE / 2);

                // Icons are spread evenly round the orbit. For example, 4 icons are 90 degrees
                // apart.
                double dStepDegrees = 360.0 / Icons.Count;

                for (int i = 0; i < Icons.Count; i++)
                {
                    // Icon 0 sits at angle 0, right of centre, and icon i takes (Count - i) %
                    // Count steps. With 4 icons, the others fall at 270, 180 and 90 degrees.
                    // Screen Y grows downward, so the order runs right, top, left, bottom.
                    double dRadians = (Icons.Count - i) % Icons.Count * dStepDegrees * Math.PI / 180.0;

                    ImageButton PlanetButton = BuildPlanetIconButton(Icons[i]);
                    PlanetButton.Size = new Size(PLANET_ICON_WIDTH, PLANET_ICON_HEIGHT);

                    // Centres the button on its orbit point. For example, icon 0 gets left 128 +
                    // 82 - 28 = 182 and top 128 + 0 - 35 = 93.
                    int nLeft = nCenter + (int)(PLANET_ORBIT_RADIUS * Math.Cos(dRadians)) - PLANET_ICON_WIDTH / 2;
                    int nTop = nCenter + (int)(PLANET_ORBIT_RADIUS * Math.Sin(dRadians)) - PLANET_ICON_HEIGHT / 2;

                    Point ptOrbit = new Point(nLeft, nTop);
                    PlanetButton.Location = ptOrbit;

                    PlanetPanel.Controls.Add(PlanetButton);
                    PlanetPanel.TrackChildHover(PlanetButton);

                    // The unshifted orbit point and its angle are passed on, so the hover can move
                    // the icon out and bring it back to the same spot.
                    WirePlanetIconOutwardHover(PlanetButton, PlanetPanel, ptOrbit, dRadians);
                }

                PlanetaryFlowPanel.Controls.Add(PlanetPanel);
            }

            PlanetaryFlowPanel.ResumeLayout();
        }

        private HomePlanetCore BuildPlanetCore(HomePlanetPanel PlanetPanel, HomeIconLists.ICONTYPE nIconType, int nCenter)
        {
            string sWord = HomeIconLists.GetIconTypeSingleWordLabel(nIconType);
            string sLabel = HomeIconLists.GetIconTypeLabel(nIconType);

            // The core gets the one-word type label and the full label, and is placed at 128 - 36
            // = 92 on both axes.
            return new HomePlanetCore(PlanetPanel, sWord, sLabel, PLANET_CORE_SIZE)
            {
                Location = new Point(nCenter - PLANET_CORE_SIZE / 2, nCenter - PLANET_CORE_SIZE / 2)
            };
        }

        private ImageButton BuildPlanetIconButton(HomeIcon HomeIcon)
        {
            ImageButton button = new ImageButton();

            button.Image = Images.GetImageByPreferredSizeStatic(HomeIcon.sImage, 256);
            button.ImageAlign = ContentAlignment.TopCenter;
            button.TextAlign = ContentAlignment.BottomCenter;
            button.Text = HomeIcon.sText;
            button.Font = new Font("Arial", 7);
            button.FlatAppearance.BorderSize = 0;
            button.FlatStyle = FlatStyle.Flat;
            // Background painting is off and every flat color is transparent, so the planet panel
            // shows through the button even on hover or press.
            button.bDrawBackgroundOnPaint = false;
            button.BackColor = Color.Transparent;
            button.FlatAppearance.MouseOverBackColor = Color.Transparent;
            button.FlatAppearance.MouseDownBackColor = Color.Transparent;
            button.Tag = HomeIcon;
            button.bAnimateWhenMouseEnter = false;
            button.Click += new EventHandler(HomeIconButton_Click);

            CheckStartContinuousGlow(HomeIcon, button);

            toolTip1.SetToolTip(button, HomeIcon.sToolTip);

            return button;
        }

        // Slide the hovered icon outward along its orbit angle and back when the mouse leaves.
        private void WirePlanetIconOutwardHover(ImageButton Button, HomePlanetPanel PlanetPanel, Point ptOrbit, double dRadians)
        {
            // Target point 10px out along the angle. For example, at angle 0 the icon moves from
            // (182, 93) to (192, 93).
            Point ptOut = new Point(
                ptOrbit.X + (int)(PLANET_ICON_HOVER_OFFSET * Math.Cos(dRadians)),
                ptOrbit.Y + (int)(PLANET_ICON_HOVER_OFFSET * Math.Sin(dRadians)));

            // Shared by the three handlers below through the closure: dBlend is the 0 to 1
            // progress toward ptOut, and bTarget is the direction.
            float dBlend = 0f;
            bool bTarget = false;

            System.Windows.Forms.Timer MoveTimer = new System.Windows.Forms.Timer();
            // Each 15ms tick moves dBlend by 0.1, so a full slide takes about ten ticks, roughly
            // 150ms.
            MoveTimer.Interval = 15;
            MoveTimer.Tick += delegate
            {
                dBlend += bTarget ? 0.1f : -0.1f;

                // Reaching either end clamps dBlend and stops the timer. The location is still set
                // on that tick, so the icon lands on ptOrbit or ptOut exactly.
                if (dBlend <= 0f)
                {
                    dBlend = 0f;
                    MoveTimer.Stop();
                }

                if (dBlend >= 1f)
                {
                    dBlend = 1f;
                    MoveTimer.Stop();
                }

                Button.Location = new Point(
                    ptOrbit.X + (int)((ptOut.X - ptOrbit.X) * dBlend),
                    ptOrbit.Y + (int)((ptOut.Y - ptOrbit.Y) * dBlend));

                PlanetPanel.Invalidate();
            };

            // Entering or leaving only sets the direction and starts the timer, so leaving partway
            // through a slide reverses it from the current dBlend.
            Button.MouseEnter += delegate
            {
                bTarget = true;
                MoveTimer.Start();
            };

            Button.MouseLeave += delegate
            {
                bTarget = false;
                MoveTimer.Start();
            };

            // The timer belongs to this closure, so it is disposed together with its button.
            Button.Disposed += delegate { MoveTimer.Dispose(); };
        }

        // --- Layout switching --------------------------------------------------

        private void SetHomeAllViewsLayout(HomeIconLists.LAYOUTMODE eLayout)
        {
            // Exactly one of the four panels becomes visible and exactly one toolbar button is
            // checked.
            CurrentLayoutMode = eLayout;

            ContentTableLayoutPanel.Visible = eLayout == HomeIconLists.LAYOUTMODE.GRID;
            CardsFlowPanel.Visible = eLayout == HomeIconLists.LAYOUTMODE.CARDS;
            ListFlowPanel.Visible = eLayout == HomeIconLists.LAYOUTMODE.LIST;
            PlanetaryFlowPanel.Visible = eLayout == HomeIconLists.LAYOUTMODE.PLANETARY;

            GridToolStripButton.Checked = eLayout == HomeIconLists.LAYOUTMODE.GRID;
            CardsToolStripButton.Checked = eLayout == HomeIconLists.LAYOUTMODE.CARDS;
            ListToolStripButton.Checked = eLayout == HomeIconLists.LAYOUTMODE.LIST;
            PlanetaryToolStripButton.Checked = eLayout == HomeIconLists.LAYOUTMODE.PLANETARY;

            GetActiveLayoutPanel().Focus();

            // Stores the enum name, for example 'LIST' for LAYOUTMODE.LIST, which
            // LoadHomeAllViewsLayoutFromReg parses back.
            Globals.SetRegKey("FenmeNex\\Home", "Home all views layout", eLayout.ToString());
        }

        private Control GetActiveLayoutPanel()
        {
            // Any mode other than the three listed, GRID included, maps to the table.
            switch (CurrentLayoutMode)
            {
                case HomeIconLists.LAYOUTMODE.CARDS: return CardsFlowPanel;
                case HomeIconLists.LAYOUTMODE.LIST: return ListFlowPanel;
                case HomeIconLists.LAYOUTMODE.PLANETARY: return PlanetaryFlowPanel;
                default: return ContentTableLayoutPanel;
            }
        }

        private void LayoutToolStripButton_Click(object sender, EventArgs e)
        {
            // The sender is compared by reference, and any sender other than the first three
            // buttons is treated as the Grid button.
            if (sender == CardsToolStripButton)
                SetHomeAllViewsLayout(HomeIconLists.LAYOUTMODE.CARDS);
            else if (sender == ListToolStripButton)
                SetHomeAllViewsLayout(HomeIconLists.LAYOUTMODE.LIST);
            else if (sender == PlanetaryToolStripButton)
                SetHomeAllViewsLayout(HomeIconLists.LAYOUTMODE.PLANETARY);
            else
                SetHomeAllViewsLayout(HomeIconLists.LAYOUTMODE.GRID);
        }

        private void LoadHomeAllViewsLayoutFromReg()
        {
            HomeIconLists.LAYOUTMODE eLayout;

            // A missing or unparsable stored value falls back to CARDS. SetHomeAllViewsLayout then
            // writes the result back.
            if (Enum.TryParse(Globals.GetRegKey("FenmeNex\\Home", "Home all views layout"), out eLayout) == false)
                eLayout = HomeIconLists.LAYOUTMODE.CARDS;

            SetHomeAllViewsLayout(eLayout);
        }

        private void InitializeLayoutToolbar()
        {
            // Reuse the stock card/list/view/table icons with the standard ToolStrip 16px size
            CardsToolStripButton.Image = Images.GetImageByPreferredSizeStatic(Images.CARDS, LIST_CARD_SPACING);
            ListToolStripButton.Image = Images.GetImageByPreferredSizeStatic(Images.VIEWS, LIST_CARD_SPACING);
            PlanetaryToolStripButton.Image = Images.GetImageByPreferredSizeStatic(Images.INTERNET, LIST_CARD_SPACING);
            GridToolStripButton.Image = Images.GetImageByPreferredSizeStatic(Images.TABLE, LIST_CARD_SPACING);
        }

        // --- Start Here card (Cards view) --------------------------------------

        // Pull the per-user Start Here model, honoring the 30-minute established cache.
        // A failure here must never take the Home page down.
        private HomeStartHereModel ResolveStartHere()
        {
            try
            {
                // The user id keys both this cache and the per-user dismissed setting name.
                string sUserId = Program.GlobalVars.UserLogin.sUserId;
                DateTime dtEstablishedUntil;
                // Counts as known established only with a cache entry whose expiry is still in the
                // future.
                bool bKnownEstablished = StartHereEstablishedCache.TryGetValue(sUserId, out dtEstablishedUntil)
                    && dtEstablishedUntil > DateTime.Now;

                bool bEstablishedNow;
                HomeStartHereModel Model = new HomeStartHere(Program.GlobalVars)
                    .Resolve(HomeIconLists, bKnownEstablished, out bEstablishedNow);

                // The cache is extended only when Resolve reports the user as established now. A
                // false result leaves any old entry to expire on its own.
                if (bEstablishedNow)
                    StartHereEstablishedCache[sUserId] = DateTime.Now.AddMinutes(START_HERE_CACHE_MINUTES);

                return Model;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void ResetStartHere()
        {
            // Drops references from a previous Cards build. CardsFlowPanel.Controls.Clear has
            // already removed the old controls from the panel.
            StartHere = null;
            StartHerePanel = null;
            MoreToolsButton = null;
            StartHereReopenLink = null;
            RestCards.Clear();
        }

        private string GetStartHereDismissedValueName()
        {
            // A per-user value name, so each user's dismissal is stored separately. It needs
            // StartHere to be set.
            return "Home Start Here dismissed " + StartHere.sUserId;
        }

        private bool IsStartHereDismissed()
        {
            // Established users: only this session's explicit reopen shows the card
            if (StartHere.bEstablished)
                return !bStartHereReopenedThisSession;

            // Other users see the card until the stored per-user value equals '1'.
            // DismissStartHere writes that value and ReopenStartHere clears it.
            return Globals.GetRegKey("FenmeNex\\Home", GetStartHereDismissedValueName()) == "1";
        }

        private void AddStartHereCard(HomeStartHereModel Model)
        {
            // StartHere is set before the category loop so that RegisterStartHereCategoryCard can
            // read RestTypes.
            StartHere = Model;

            // Hero button - 256px image over its label
            ImageButton Hero = new ImageButton();
            Hero.Image = Images.GetImageByPreferredSizeStatic(Model.HeroIcon.sImage, 256);
            Hero.ImageAlign = ContentAlignment.TopCenter;
            Hero.TextAlign = ContentAlignment.BottomCenter;
            Hero.Text = Model.HeroIcon.sText;
            Hero.Font = new Font("Arial", 10, FontStyle.Bold);
            Hero.FlatAppearance.BorderSize = 0;
            Hero.FlatStyle = FlatStyle.Flat;
            Hero.BackColor = Color.White;
            Hero.Tag = Model.HeroIcon;
            Hero.bAnimateWhenMouseEnter = false;
            Hero.Click += new EventHandler(HomeIconButton_Click);
            // Hover swaps between White and IconHoverBackColor, matching the White base set above
            // rather than the card color.
            Hero.MouseEnter += delegate { Hero.BackColor = HomeCardPanel.IconHoverBackColor; };
            Hero.MouseLeave += delegate { Hero.BackColor = Color.White; };
            CheckStartContinuousGlow(Model.HeroIcon, Hero);
            toolTip1.SetToolTip(Hero, Model.HeroIcon.sToolTip);

            StartHerePanel = new HomeStartHerePanel(Model.sHeadline, Model.sIntro, Hero);
            StartHerePanel.Margin = new Padding(2, 2, 2, 14);

            // Steps are numbered from 1, in model order.
            for (int i = 0; i < Model.Steps.Count; i++)
                StartHerePanel.AddStep(BuildStartHereStep(i + 1, Model.Steps[i]));

            // The close button and the got-it link both dismiss the card
            StartHerePanel.CloseButton.Click += delegate { DismissStartHere(); };
            StartHerePanel.GotItLink.LinkClicked += delegate { DismissStartHere(); };
            toolTip1.SetToolTip(StartHerePanel.CloseButton, "Dismiss Start Here");

            // Learn more - click opens the URL in the user's browser
            string sLearnUrl = Model.sLearnUrl;
            // The URL is copied to a local before the closure. The shell opens it through
            // UseShellExecute, and any exception from starting it is ignored.
            StartHerePanel.LearnLink.LinkClicked += delegate
            {
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sLearnUrl)
                        { UseShellExecute = true });
                }
                catch (Exception)
                {
                }
            };
            toolTip1.SetToolTip(StartHerePanel.LearnLink, sLearnUrl);

            CardsFlowPanel.Controls.Add(StartHerePanel);
            // A flow break after the card pushes the category cards onto the next line.
            CardsFlowPanel.SetFlowBreak(StartHerePanel, true);

            // The handler is hooked once per form. Later rebuilds reuse it, since
            // UpdateStartHereWidths reads whatever the fields hold at that time.
            if (!bStartHereSizeHooked)
            {
                bStartHereSizeHooked = true;
                CardsFlowPanel.SizeChanged += delegate { UpdateStartHereWidths(); };
            }
        }

        // Steps with an icon are bordered buttons that invoke it; the others are plain labels.
        private Control BuildStartHereStep(int nNumber, HomeStartHereStep Step)
        {
            // For example, step 1 with label 'Open' reads '1  Open', with two spaces between
            // number and label.
            string sText = nNumber.ToString() + "  " + Step.sLabel;

            if (Step.Icon == null)
            {
                return new Label
                {
                    Text = sText,
                    AutoSize = true,
                    Font = new Font("Segoe UI", 9.5f),
                    BackColor = Color.Transparent,
                    Margin = new Padding(0, 8, 0, 4),
                };
            }

            Button StepButton = new Button();
            StepButton.Text = sText;
            StepButton.Font = new Font("Segoe UI", 9.5f);
            StepButton.AutoSize = true;
            StepButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StepButton.FlatStyle = FlatStyle.Flat;
            StepButton.FlatAppearance.BorderColor = HomeStartHerePanel.StepBorderColor;
            StepButton.BackColor = Color.White;
            StepButton.Padding = new Padding(6, 1, 8, 1);
            StepButton.Margin = new Padding(0, 2, 0, 2);
            StepButton.Cursor = Cursors.Hand;
            StepButton.Tag = Step.Icon;
            // A click runs the step's icon through InvokeHomeIcon, like any home icon.
            StepButton.Click += delegate { InvokeHomeIcon(Step.Icon); };
            toolTip1.SetToolTip(StepButton, Step.Icon.sToolTip);

            return StepButton;
        }

        // Remember cards whose type belongs to the rest section so they can be hidden behind "More tools"
        private void RegisterStartHereCategoryCard(HomeIconLists.ICONTYPE nIconType, HomeCardPanel Card)
        {
            // Only cards whose type is in the model's RestTypes are collected. With no model
            // nothing is collected, so no card is ever hidden.
            if (StartHere != null && StartHere.RestTypes.Contains(nIconType))
                RestCards.Add(Card);
        }

        // Footer inside the flow: "More tools" toggle + reopen link.
        private void AddStartHereFooter()
        {
            // The More tools button exists only when some types belong to the rest section. The
            // reopen link is added either way.
            if (StartHere.RestTypes.Count > 0)
            {
                MoreToolsButton = new Button();
                MoreToolsButton.FlatStyle = FlatStyle.Flat;
                MoreToolsButton.FlatAppearance.BorderColor = HomeCardPanel.DefaultBorderColor;
                MoreToolsButton.BackColor = HomeCardPanel.CardBackgroundColor;
                MoreToolsButton.ForeColor = HomeCardPanel.HoverBorderColor;
                MoreToolsButton.Font = new Font("Segoe UI", 9.5f);
                MoreToolsButton.Height = 34;
                MoreToolsButton.Margin = new Padding(2, 4, 2, 4);
                MoreToolsButton.Cursor = Cursors.Hand;
                MoreToolsButton.Click += delegate { ToggleMoreTools(); };
                CardsFlowPanel.Controls.Add(MoreToolsButton);
                CardsFlowPanel.SetFlowBreak(MoreToolsButton, true);

                // Remember an expanded state between visits
                try
                {
                    // '1' means expanded. Any other value, or an exception while reading, leaves
                    // the section collapsed.
                    bMoreToolsOpen = Globals.GetRegKey("FenmeNex\\Home", "Home more tools expanded") == "1";
                }
                catch
                {
                    bMoreToolsOpen = false;
                }
            }

            StartHereReopenLink = new LinkLabel();
            StartHereReopenLink.Text = "Show Start Here";
            StartHereReopenLink.AutoSize = false;
            StartHereReopenLink.Height = LIST_ROW_HEIGHT;
            StartHereReopenLink.Margin = new Padding(4, 8, 2, 8);
            StartHereReopenLink.LinkColor = HomeCardPanel.HoverBorderColor;
            StartHereReopenLink.LinkBehavior = LinkBehavior.HoverUnderline;
            StartHereReopenLink.TextAlign = ContentAlignment.MiddleLeft;
            StartHereReopenLink.LinkClicked += delegate { ReopenStartHere(); };
            CardsFlowPanel.Controls.Add(StartHereReopenLink);
            CardsFlowPanel.SetFlowBreak(StartHereReopenLink, true);

            // Widths are set before the state is applied. ApplyStartHereState needs StartHerePanel
            // and the reopen link, and both exist by now.
            UpdateStartHereWidths();
            ApplyStartHereState();
        }

        // Size on every width change so the card and footer stay aligned.
        private void UpdateStartHereWidths()
        {
            if (StartHere == null)
                return;

            // The width follows the panel, minus the scroll bar and 8px, and never goes under 300.
            // For example, a 1137px client with a 17px scroll bar gives 1112, and 1108 for the
            // footer controls.
            int nWidth = Math.Max(LIST_CARD_WIDTH, CardsFlowPanel.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 8);

            if (StartHerePanel != null)
                StartHerePanel.Width = nWidth;

            if (MoreToolsButton != null)
                MoreToolsButton.Width = nWidth - 4;

            if (StartHereReopenLink != null)
                StartHereReopenLink.Width = nWidth - 4;
        }

        private void ApplyStartHereState()
        {
            if (StartHere == null)
                return;

            // Two states result: either the card is shown with its More tools button, or it is
            // dismissed, with the reopen link and every rest card shown and the More tools button
            // hidden.
            bool bDismissed = IsStartHereDismissed();
            bool bShowCard = !bDismissed;

            CardsFlowPanel.SuspendLayout();

            StartHerePanel.Visible = bShowCard;
            StartHereReopenLink.Visible = bDismissed;

            // Rest cards are visible when the card is hidden, when the user expanded More tools,
            // or while a search has opened them.
            bool bShowRestCards = !bShowCard || bMoreToolsOpen || bMoreToolsSearchOpened;

            foreach (HomeCardPanel Card in RestCards)
                Card.Visible = bShowRestCards;

            if (MoreToolsButton != null)
            {
                MoreToolsButton.Visible = bShowCard;
                // The label comes from the model: the fewer-tools text whenever the rest cards are
                // open for either reason.
                MoreToolsButton.Text = (bMoreToolsOpen || bMoreToolsSearchOpened) ? StartHere.sFewerToolsLabel : StartHere.sMoreToolsLabel;
            }

            CardsFlowPanel.ResumeLayout(true);
        }

        private void DismissStartHere()
        {
            if (StartHere == null)
                return;

            // Stores '1' under the per-user name, then drops any session reopen and search
            // expansion before reapplying the state.
            Globals.SetRegKey("FenmeNex\\Home", GetStartHereDismissedValueName(), "1");
            bStartHereReopenedThisSession = false;
            bMoreToolsSearchOpened = false;

            ApplyStartHereState();

            // Keep the way back in view
            CardsFlowPanel.ScrollControlIntoView(StartHereReopenLink);
        }

        private void ReopenStartHere()
        {
            if (StartHere == null)
                return;

            // Writes an empty value so the non-established check no longer sees '1'. It also sets
            // the static session flag that established users need.
            Globals.SetRegKey("FenmeNex\\Home", GetStartHereDismissedValueName(), "");
            bStartHereReopenedThisSession = true;

            ApplyStartHereState();

            CardsFlowPanel.ScrollControlIntoView(StartHerePanel);
        }

        private void ToggleMoreTools()
        {
            // When a search has opened the rest cards, the button shows the fewer-tools label, so
            // a click counts as collapsing. bMoreToolsOpen is set to true here only so the line
            // below flips it to false.
            if (bMoreToolsSearchOpened)
            {
                bMoreToolsSearchOpened = false;
                bMoreToolsOpen = true;
            }

            bMoreToolsOpen = !bMoreToolsOpen;
            // Saved as '1' or empty, and read back by AddStartHereFooter on the next build.
            Globals.SetRegKey("FenmeNex\\Home", "Home more tools expanded", bMoreToolsOpen ? "1" : "");

            ApplyStartHereState();
        }

        // Matches inside a hidden rest card: reveal the rest sections while the search highlight lasts.
        private void ExpandMoreToolsForSearchMatches(string sText)
        {
            // Nothing to do when there is no Start Here, or when the rest cards are already open.
            if (StartHere == null || bMoreToolsOpen || bMoreToolsSearchOpened)
                return;

            // A missing or hidden More tools button means the rest cards are either absent or
            // already shown because the card is dismissed.
            if (MoreToolsButton == null || !MoreToolsButton.Visible)
                return;

            // The first rest card with a match opens all of them. CollapseMoreToolsOpenedBySearch
            // clears the flag again when the highlights are removed.
            foreach (HomeCardPanel RestCard in RestCards)
            {
                if (ControlHasMatchingButton(RestCard, sText))
                {
                    bMoreToolsSearchOpened = true;
                    ApplyStartHereState();
                    break;
                }
            }
        }

        /// <summary>
        /// Same case-insensitive match as SearchAndSelectControls, but for ImageButtons only, and
        /// it returns at the first hit.
        /// </summary>
        private bool ControlHasMatchingButton(Control ParentControl, string sText)
        {
            foreach (Control ChildControl in ParentControl.Controls)
            {
                ImageButton ImageButton = ChildControl as ImageButton;
                if (ImageButton != null && ImageButton.Text.ToLower().Contains(sText.ToLower()))
                    return true;

                if (ChildControl.Controls.Count > 0 && ControlHasMatchingButton(ChildControl, sText))
                    return true;
            }
            return false;
        }

        private void CollapseMoreToolsOpenedBySearch()
        {
            // Acts only if a search opened the rest cards, so clearing highlights never collapses
            // a section the user expanded.
            if (!bMoreToolsSearchOpened)
                return;

            bMoreToolsSearchOpened = false;
            ApplyStartHereState();
        }
    }
}
