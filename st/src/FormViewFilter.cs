/*
 * Presents a tree of filter items that narrows the data shown in the main window, either docked,
 * as a popup that closes itself once it loses focus, or as a modal dialog with a single button.
 * The tree is filled by a background worker: the worker fetches the item list from Form1, and the
 * completion handler builds the nodes on the UI thread. A left click applies the clicked node
 * through Form1.FilterItem, then loads any children that node lacks. Nodes named "Favorites",
 * "Custom date range" or a search field open a dialog instead; a right click shows the record's
 * context menu and hands menu commands to the active recordset view. Expand state, scroll
 * position, visibility and size are kept in the registry under the app instance, and a search
 * control can highlight and step through matching nodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using cysafen;
using rptdata;

namespace st
{
    /// <summary>
    /// The creator picks the display mode by setting bDisplayAsPopup and bDisplayAsModal before the
    /// form is loaded; Load, Shown, Deactivate and FormClosing all branch on these two flags.
    /// </summary>
    public class FormViewFilter : BaseDockContent
    {
        // ===================== Member Variables =====================
        // bool - Indicates if ViewFilter is being loaded - set while the tree is refreshed
        private bool bLoadingTreeState = false;

        // bool - Indicates that the form should be displayed as a popup
        public bool bDisplayAsPopup = false;

        // bool - Indicates that the form should be displayed as modal
        public bool bDisplayAsModal = false;

        // bool - Indicates that this form has spawned a child popup
        //        should not deactivate form/close itself
        public bool bChildPopup = false;

        // Timer object - closes the popup after it has lost activation
        private System.Windows.Forms.Timer DeactivateCloseTimer = null;

        // bool - set to false when tree node building is done
        public bool bInTreeNodeBuilding = false;

        private System.ComponentModel.IContainer components = null;
        private DoubleBufferedTreeView FilterTreeView;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.PictureBox FilterImagePictureBox;

        // string -caption for the OK button when a modal dialog
        public string sOkButtonText = "View";

        /// <summary>
        /// Written by the worker thread in RefreshTreeBackgroundWorker_DoWork and read on the UI
        /// thread in RunWorkerCompleted, so it should only be touched between those two steps.
        /// </summary>
        List<TreeListItem> TreeListItems = new List<TreeListItem>();

        // BackGroundWorker object -
        // Loads the filter tree items in the background
        BackgroundWorker RefreshTreeBackgroundWorker = new BackgroundWorker();
        // ============================================================
        public FormViewFilter(Form1 Form)
        {
            // Form1 is assigned before InitializeComponent so that every handler wired there can
            // reach the main form.
            Form1 = Form;
            InitializeComponent();

            // Progress reporting and cancellation are enabled, but the worker never reports
            // progress and nothing requests cancellation.
            RefreshTreeBackgroundWorker.WorkerReportsProgress = true;
            RefreshTreeBackgroundWorker.WorkerSupportsCancellation = true;
            RefreshTreeBackgroundWorker.DoWork += new DoWorkEventHandler(RefreshTreeBackgroundWorker_DoWork);
            RefreshTreeBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(RefreshTreeBackgroundWorker_ProgressChanged);
            RefreshTreeBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RefreshTreeBackgroundWorker_RunWorkerCompleted);
            
            FilterImagePictureBox.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.FILTER, 16);
            // The tree stays hidden and the working icon stays up until
            // RefreshTreeBackgroundWorker_RunWorkerCompleted has filled the nodes.
            FilterTreeView.Visible = false;
            ShowWorkingIcon(true);
        }
        // ============================================================
        private void FormFilter_Load(object sender, EventArgs e)
        {
            // The OK button and the smaller tree are added at Load, before the form is first
            // shown, so the saved size restored in Shown is applied to the finished layout.
            if (bDisplayAsModal)
                ShowModalDialogControls();
        }
        // ============================================================
        private void FormFilter_Shown(object sender, EventArgs e)
        {
            // A plain popup keeps the position chosen by its creator; only docked and modal forms
            // restore their saved size and location.
            if (!bDisplayAsPopup || bDisplayAsModal)
                Globals.LoadFormSizeAndLocationFromReg(this, Form1.sAppInstance);

            // The tree is only loaded on the first show; later changes come through
            // RefreshDockContent or the active-items menu.
            if (FilterTreeView.Nodes.Count == 0)
            {
                RefreshTree();
            }

            // Only the docked form records that it is visible, so it can be reopened at the next
            // start; popup and modal forms are never recorded.
            if (!bDisplayAsPopup)
                Globals.SaveFormVisibleToReg(Text, Form1.sAppInstance, true);				
        }

        // ============================================================
        public void RefreshDockContent(BaseDockContent ActiveDockContent)
        {
            if (ActiveDockContent == null)
            {
                // ... callers of RefreshView following a preference change
                //     pass null, so check for it here ...
                return;
            }
            
            // Any non-null active dock content triggers a full reload; RefreshTree ignores the
            // call while a load is already running.
            RefreshTree();
        }

        // ============================================================
        private void FormFilter_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Popup forms save nothing when they close. Modal forms also save size and location,
            // and both modal and docked forms store the scroll position, mark themselves not
            // visible and clear Form1's reference to this form.
            if (!bDisplayAsPopup || bDisplayAsModal)
            {
                if(bDisplayAsModal)
                    Globals.SaveFormSizeAndLocationToReg(this, Form1.sAppInstance, true);

                Globals.SaveScrollPositionToReg(FilterTreeView, Form1.sAppInstance, "ViewFilterTree");
                Globals.SaveFormVisibleToReg(Text, Form1.sAppInstance, false);
                Form1.FormViewFilter = null;
            }
        }
        // ============================================================
        private void FormViewFilter_Deactivate(object sender, EventArgs e)
        {
            // This function defines the behavior of a popup form
            if (bDisplayAsPopup == true && bDisplayAsModal == false)
                if (bChildPopup == false)
                    DeactivateCloseOnTimer();
        }
        // ============================================================
        private void DeactivateCloseOnTimer()
        {
            // The form has lost activation.  Close it on a timer
            if(DeactivateCloseTimer != null)
            {
                // Stops any pending timer first, so repeated deactivations restart the 750 ms
                // countdown instead of stacking several close timers.
                DeactivateCloseTimer.Stop();
                DeactivateCloseTimer = null;
            }
            
            DeactivateCloseTimer = new System.Windows.Forms.Timer();
            DeactivateCloseTimer.Interval = 750;
            DeactivateCloseTimer.Tick += new EventHandler(DeactivateCloseTimer_Tick);
            DeactivateCloseTimer.Start();
        }
        // ============================================================
        private void DeactivateCloseTimer_Tick(object sender, EventArgs e)
        {
            // The timer fires only once; it is stopped and dropped before any check so a later
            // deactivation can create a new one.
            DeactivateCloseTimer.Stop();
            DeactivateCloseTimer = null;

            // A dialog opened from this form set bChildPopup after the timer started, so the popup
            // must stay open.
            if(bChildPopup == true)
                return;

            // Form.ActiveForm is null when another application has focus, and equals Form1 when
            // the main window was clicked; in both cases the popup closes. If the popup itself or
            // any other form of this app was activated again, it stays open.
            if (Form.ActiveForm != null && Form.ActiveForm != Form1)
                // ... focus is on another of the current app's forms, so do nothing ...
                return;

            bChildPopup = false;
            Close();
        }
        // ============================================================
        // Tree view events
        // ============================================================
        private void FilterTreeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Expands caused by the tree rebuild or by CreateCustomDateRangeNode are not user
            // actions, so their state is not written to the registry.
            if (bLoadingTreeState == true)
                return;

            if (bInTreeNodeBuilding == true)
                // ... return when tree node building is not finished ...
                return;

            // The whole tree's expand state and the scroll position are saved after each user
            // expand, so the next session reopens the same branches.
            Globals.SaveTreeCollapseExpandToReg(FilterTreeView, Form1.sAppInstance, "ViewFilter");
            Globals.SaveScrollPositionToReg(FilterTreeView, Form1.sAppInstance, "ViewFilterTree");
        }
        // ============================================================
        void FilterTreeView_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            // Unlike AfterExpand, this does not check bInTreeNodeBuilding, so collapses are saved
            // even while a custom date node is being added.
            if (bLoadingTreeState == true)
                return;
             
            Globals.SaveTreeCollapseExpandToReg(FilterTreeView, Form1.sAppInstance, "ViewFilter");
            Globals.SaveScrollPositionToReg(FilterTreeView, Form1.sAppInstance, "ViewFilterTree");
        }
        // ============================================================
        private void FilterTreeView_MouseUp(object sender, MouseEventArgs e)
        {
            // HitTest is used rather than the selected node, so clicks on blank space, on the
            // plus/minus glyph or on the indent are ignored.
            TreeViewHitTestInfo HitInfo = FilterTreeView.HitTest(e.Location);

            if (HitInfo == null)
                return;
            if(HitInfo.Node == null)
                return;

            // Only clicks on a node's text or icon count, so clicking the expander never applies a
            // filter.
            if (HitInfo.Location != TreeViewHitTestLocations.Label && HitInfo.Location != TreeViewHitTestLocations.Image)
            {
                return;
            }

            TreeNode HitNode = HitInfo.Node;
            string sHitLabel = HitNode.Text;
            string sHitName = HitNode.Name;
            // The top-level node's Name is the filter type; for example, any click inside the
            // "Favorites" branch passes that top node's name to the favorites dialog.
            TreeNode TopLevelNode = GetTopLevelNode(HitNode);
            string sFilterType = TopLevelNode != null ? TopLevelNode.Name : "";

            // Special nodes are matched by Name, not by text, and they react only to a left click;
            // a right click on them shows no context menu.
            if (sHitName == "Favorites")
            {
                if(e.Button == MouseButtons.Left)
                {
                    OpenFilterFavoritesDialog(HitNode, TopLevelNode, sFilterType);
                }
                return;
            }

            if(sHitName == "Custom date range")
            {
                Program.CheckDisplayTroubleshootingMsg("Custom date range: " + ((e.Button == MouseButtons.Left).ToString()));

                if (e.Button == MouseButtons.Left)
                {
                    CreateCustomDateRangeNode(HitNode);
                }
                return;
            }

            // The names of the five text search fields; clicking one prompts for text and adds a
            // child node that filters on that field.
            if (sHitName == "Item name" || sHitName == "Task name" || sHitName == "Text 1" || sHitName == "Text 2" || sHitName == "Text 3")
            {
                if (e.Button == MouseButtons.Left)
                {
                    CreateCustomSearchNode(HitNode, sHitName);
                }
                return;
            }
            
            // Ordinary nodes filter on a left click and show a context menu on a right click;
            // other mouse buttons do nothing.
            if (e.Button == MouseButtons.Left)
            {
                FilterByTreeNode(HitNode);
            }

            if (e.Button == MouseButtons.Right) 
            {
                DisplayContextMenuOnTreeNode(HitNode);
            }
        }
        // ============================================================
        public void FilterByTreeNode(TreeNode FilterNode)
        {
            // This function is called when one of the items in the filter tree is clicked on

            if (FilterNode == null)   
                return;

            // GetTopLevelNode walks Parent links to the root. A top-level node returns itself,
            // which is how the early return further down detects a click on a group header.
            TreeNode TopLevelNode = GetTopLevelNode(FilterNode);
            TreeNode FilterNodeParent = FilterNode.Parent;
            string sFilterType = TopLevelNode != null ? TopLevelNode.Name : "";
            // Nodes under "Search fields" sit one level deeper, so the field node (for example
            // "Task name") gives the filter type instead of the group root.
            if (sFilterType == "Search fields" && FilterNodeParent != null)
            {
                sFilterType = FilterNodeParent.Name;
            }

            string sItemText = FilterNode.Text;
            string sItemValue = FilterNode.Name;
            // ParseValueKey may rewrite both the value and the type from the node's Name. When no
            // value is left, the visible text is used, which covers nodes added with text only,
            // such as custom search and date range nodes.
            TreeListItem.ParseValueKey(ref sItemValue, ref sFilterType);
            if (String.IsNullOrEmpty(sItemValue))
                sItemValue = sItemText;

            // ... already clicked on the label to filter the current form ...
            if (TopLevelNode == FilterNode)
                return;

            // ... create filter and display gridview ...
            Form1.FilterItem(sItemText, sFilterType, sItemValue);

            // Level 1 expands just the clicked node after its children are loaded, so the user
            // sees the next level of the item they filtered on.
            CheckAddTreeNodeSubitems(FilterNodeParent, FilterNode,
                sItemText, sItemValue, sFilterType, 1);
            
            // Filtering can add and expand nodes, so the tree state is saved again here, not only
            // in the expand handler.
            Globals.SaveTreeCollapseExpandToReg(FilterTreeView, Form1.sAppInstance, "ViewFilter");
            Globals.SaveScrollPositionToReg(FilterTreeView, Form1.sAppInstance, "ViewFilterTree");
            
            // ... needed when filter popup has displayed ...
            Form1.SetActiveDockContentFocusOnTimer();
        }
        // ============================================================
        public TreeNode GetTopLevelNode(TreeNode Node)
        {
            // The node must not be null: the loop dereferences it at once and returns the root of
            // its branch.
            TreeNode NodeParent = Node;
            while (NodeParent.Parent != null)
            {
                NodeParent = NodeParent.Parent;
            }

            return NodeParent;
        }
        // ============================================================
        public void CheckAddTreeNodeSubitems(TreeNode ParentNode, TreeNode FilterNode,
            string sItemText, string sItemValue, string sItemType, int nExpandToLevel)
        {
            // When the HitNode has subitems that have not been added,
            // this method can be used to add the subitems to the tree 
            // being clicked on.
            // Subitems may have been omitted during tree building to 
            // avoid long rebuild times.

            if (FilterNode.Nodes != null && FilterNode.Nodes.Count > 0)
                //... Nodes should never contain subitems ...
                return;

            // The node's record supplies the child items; nodes with no resolvable record are left
            // unchanged.
            BaseDataSet Recordset = GetRecordsetFromTreeNode(FilterNode);
            if (Recordset == null)
                return;

            // The registry value matches the filter icon menu: 0 shows active items only, 1 shows
            // active and inactive, 2 shows inactive only.
            int nShowActiveMode = Globals.StringToLong(Globals.GetRegKey("FenmeNex\\Prefs", "Show active items"));

            // The first two arguments are passed unchanged to BuildTreeListSubitems; the
            // show-active mode decides which children are included.
            List<TreeListItem> Nodes = Recordset.BuildTreeListSubitems(true, false, nShowActiveMode	);
            if (Nodes == null)
                return;

            // The children are replaced instead of appended, so calling this again for the same
            // node cannot add duplicates.
            FilterNode.Nodes.Clear();
            Globals.AddToTreeView(FilterTreeView, FilterNode.Nodes, Nodes, null);

            // 0 or less leaves the node collapsed, 1 to 10 expands only this node, and more than
            // 10 expands its whole subtree.
            if (nExpandToLevel > 0)
            {
                FilterNode.Expand();
                if (nExpandToLevel > 10)
                {
                    FilterNode.ExpandAll();
                }
            }
        }
        // ============================================================
        public BaseDataSet GetRecordsetFromTreeNode(TreeNode TreeNode)
        {
            if (TreeNode == null)
                return null;

            // Resolution order: a recordset already cached in the TreeListItem, then lookup by
            // NativeId and NativeType, then by the parsed ValueKey, then by NativeId alone. Each
            // success is cached in NativeObject so later clicks skip the database lookup.
            if (TreeNode.Tag != null)
            {
                TreeListItem TreeListItem = TreeNode.Tag as TreeListItem;
                if (TreeListItem != null)
                {
                    // The cached and lookup paths are tried only when the item has a native
                    // object, both a native id and type, or a value key; otherwise the node's Name
                    // is used below.
                    if (TreeListItem.NativeObject != null
                        || ((!string.IsNullOrEmpty(TreeListItem.NativeId) && !string.IsNullOrEmpty(TreeListItem.NativeType))
                        || (!string.IsNullOrEmpty(TreeListItem.ValueKey))))
                    {
                        BaseDataSet Recordset = TreeListItem.NativeObject as BaseDataSet;
                        if (Recordset != null)
                            return Recordset;
                        if (Recordset == null)
                        {
                            Recordset = new BaseDataSet(Program.GlobalVars).GetRecordSet(TreeListItem.NativeId, TreeListItem.NativeType, false);
                            if (Recordset != null)
                            {
                                TreeListItem.NativeObject = Recordset;
                                return Recordset;
                            }
                        }
                        if (Recordset == null)
                        {
                            // Try to get the recordset from TreeListItem.ValueKey
                            string ItemValue = TreeListItem.ValueKey;
                            string ItemType = "";
                            // ItemType starts empty, so the type comes only from what
                            // ParseValueKey extracts from the value key.
                            TreeListItem.ParseValueKey(ref ItemValue, ref ItemType);
                            Recordset = new BaseDataSet(Program.GlobalVars).GetRecordSet(ItemValue, ItemType, false);
                            if (Recordset != null)
                            {
                                TreeListItem.NativeObject = Recordset;
                                return Recordset;
                            }
                        }

                        if (Recordset == null)
                        {
                            // Try to get the recordset from a single key field value
                            Recordset = new BaseDataSet(Program.GlobalVars).GetRecordSetFromIdOnly(TreeListItem.NativeId, true);
                            if (Recordset != null)
                            {
                                TreeListItem.NativeObject = Recordset;
                                return Recordset;
                            }
                        }
                    }
                }
            }

            // Otherwise, Try to get the value from the tree node name and type
            BaseDataSet ItemRecordset = new BaseDataSet(Program.GlobalVars);
            // Fallback for nodes without a usable tag: the node's Name is parsed the same way
            // FilterByTreeNode parses it, first as value plus type and then as a bare id.
            string sTextString = TreeNode.Name;
            string sTreeObjectType = "";
            TreeListItem.ParseValueKey(ref sTextString, ref sTreeObjectType);

            // A lookup by value and type is tried first, and a lookup by id alone only if that
            // finds nothing.
            BaseDataSet OrigItemRecordset = ItemRecordset.GetRecordSet(sTextString, sTreeObjectType, false);
            if (OrigItemRecordset == null)
            {
                // Try to get the recordset from a single key field value
                OrigItemRecordset = ItemRecordset.GetRecordSetFromIdOnly(sTextString, true);
            }
            if (OrigItemRecordset != null)
                return OrigItemRecordset;

            return null;
        }
        // ============================================================
        public void DisplayContextMenuOnTreeNode(TreeNode ClickNode)
        {
            // This function is called when the user right clicks on a node
            // in the view filter.
            //
            // This function is really just a front-end to the context menus
            // defined for items in the database.
            // It gets the record for the node and the menu commands for it.
            // The context menu is populated and shown at the cursor
            // position over the tree.
            if (ClickNode == null)
                return;

            // Determine the recordset to obtain the context menu items for
            BaseDataSet Recordset = GetRecordsetFromTreeNode(ClickNode);
            // Nodes with no record, or whose record supplies no command list, show no menu at all.
            if (Recordset != null)
            {
                // Get the list of context menus: std, item type, post, timelog
                List<MenuCmdItem> Items = Recordset.GetSingleRecordMenuCmdItems(Recordset, null);
                if (Items != null)
                {
                    // The cursor is converted to tree coordinates because the menu is shown
                    // relative to the tree control.
                    Point pt = ClickNode.TreeView.PointToClient(Cursor.Position);
                    ContextMenuStrip CMS = new ContextMenuStrip();
                    // Add the menu items to the menu
                    AddToContextMenuStrip(CMS, Recordset, Items);
                    CMS.Show(ClickNode.TreeView, new Point(pt.X, pt.Y));
                }
            }
        }
        // ============================================================
        private void CreateCustomDateRangeNode(TreeNode CustomDateRangeParentNode)
        {
            Program.CheckDisplayTroubleshootingMsg("CreateCustomDateRangeNode Begin");
            // bChildPopup stays set until the method returns, so losing focus to the date picker
            // cannot close a popup filter.
            bChildPopup = true;

            // Suppresses saving the expand state while the parent node is expanded below; the flag
            // is cleared before the modal dialog opens.
            bInTreeNodeBuilding = true;
            // The suggested range covers the 14 days up to now, shown as two short dates joined by
            // " ~ ".
            DateTime start_date = System.DateTime.Now.AddDays(-14);
            DateTime end_date = System.DateTime.Now;
            string NodeText = start_date.ToShortDateString() + " ~ " + end_date.ToShortDateString();
            string ParentText = CustomDateRangeParentNode.Text;

            // ... add the new node ...
            Program.CheckDisplayTroubleshootingMsg("CreateCustomDateRangeNode: Add new node: " + NodeText);
            // The node is added before the dialog opens so its bounds can place the picker; if the
            // dialog is cancelled, the node stays with the default range text.
            TreeNode NewNode = CustomDateRangeParentNode.Nodes.Add(NodeText);

            Program.CheckDisplayTroubleshootingMsg("CreateCustomDateRangeNode: Get new node location");
            // ... get location of the new node under the parent node ...
            Point NodeLocation = new Point(NewNode.Bounds.Left, NewNode.Bounds.Bottom + 10);
            Program.CheckDisplayTroubleshootingMsg("CreateCustomDateRangeNode: New node location: " + NodeLocation.ToString());

            Program.CheckDisplayTroubleshootingMsg("CreateCustomDateRangeNode: Expand parent node: " + ParentText);
            // ... expand the node so that the new node is clearly visible ...
            CustomDateRangeParentNode.Expand();

            Program.CheckDisplayTroubleshootingMsg("CreateCustomDateRangeNode: FilterTreeView.PointToScreen()");
            Point NodeScreenLocation = FilterTreeView.PointToScreen(NodeLocation);

            bInTreeNodeBuilding = false;

            Program.CheckDisplayTroubleshootingMsg("Create FormDateRangePicker object:\r\n" + start_date.ToString() + "\r\n" + end_date.ToString());
            FormDateRangePicker Form = new FormDateRangePicker();
            Form.StartDate = start_date;
            Form.EndDate = end_date;

            Form.Location = NodeScreenLocation;

            Program.CheckDisplayTroubleshootingMsg("FormDateRangePicker.Location:\r\n" + Form.Location.ToString());
            // Only OK applies the range: the node's text becomes the chosen dates, and
            // FilterByTreeNode then filters with that text as the value, under the top-level
            // branch's type.
            if (Form.ShowDialog() == DialogResult.OK)
            {
                string FormattedDateRange = Form.StartDate.ToShortDateString() + " ~ " + Form.EndDate.ToShortDateString();
                NewNode.Text = FormattedDateRange;
                FilterTreeView.SelectedNode = NewNode;
                FilterByTreeNode(NewNode);
            }

            Program.CheckDisplayTroubleshootingMsg("CreateCustomDateRangeNode End");

            bChildPopup = false;
        }
        // ============================================================
        private void CreateCustomSearchNode(TreeNode ItemNameParentNode, string sTitle)
        {// Create a custom search node - used for Item name and Task name search nodes
            // bChildPopup keeps a popup filter open while the prompt dialog has focus.
            bChildPopup = true;

            ItemNameParentNode.Expand();

            FormPromptValue Form = new FormPromptValue();
            Form.sTitle = sTitle;
            Form.sPrompt = "Enter text to search for";
            // The prompt is placed 10 pixels below the field node, in screen coordinates.
            Form.Location = ItemNameParentNode.TreeView.PointToScreen(
                new Point(ItemNameParentNode.Bounds.Left, ItemNameParentNode.Bounds.Bottom + 10));

            if(Form.ShowDialog() == DialogResult.OK)
            {
                // Input that is empty after trimming adds no node and applies no filter.
                if (!string.IsNullOrEmpty(Form.sValue.Trim()))
                {
                    // Nodes.Add sets only the text, so the search node's Name stays empty and
                    // FilterByTreeNode's empty-value fallback uses the trimmed text, with the
                    // field node's name as the filter type.
                    TreeNode NewNode = ItemNameParentNode.Nodes.Add(Form.sValue.Trim());
                    // The new node copies the field node's icons, since it has no image of its
                    // own.
                    NewNode.ImageIndex = ItemNameParentNode.ImageIndex;
                    NewNode.SelectedImageIndex = ItemNameParentNode.SelectedImageIndex;
                    NewNode.TreeView.SelectedNode = NewNode;
                    FilterByTreeNode(NewNode);
                }
            }

            bChildPopup = false;
        }
        // ============================================================
        private void OpenFilterFavoritesDialog(TreeNode HitNode, TreeNode TopLevelNode, string sFilterType)
        {
            // Open the filter favorites dialog on a node like this:
            // Favorites (node hit)
            //		Projects
            //		People
            //		Clients

            if (HitNode == null)
                return;

            // All three checks must pass; in particular, a top-level node with an empty Name gives
            // no filter type and opens nothing.
            if (TopLevelNode == null)
                return;
                    
            if (String.IsNullOrEmpty(sFilterType))
                return;

            // bChildPopup is set around the call so a popup filter is not closed while the
            // favorites dialog is open.
            bChildPopup = true;
            Form1.OpenFilterFavoritesDialog(sFilterType);
            bChildPopup = false;
        }
        // ============================================================
        private void FilterTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e != null)
            {
                TreeNode Node = e.Node;
            }
        }
        // ============================================================
#region Menus and menu events
        // ============================================================
        public void AddToContextMenuStrip(ContextMenuStrip ContextMenuStrip, BaseDataSet Recordset, List<MenuCmdItem> Items)
        {
            // Add a menu cmd item list to a context menu strip object
            if (ContextMenuStrip == null)
                return;

            // Each command becomes a menu item whose Tag holds the MenuCmdItem; the shared click
            // handler reads that Tag to know which command ran.
            if (Items == null)
                return;

            foreach(MenuCmdItem Item in Items)
            {
                ToolStripItem TSI = ContextMenuStrip.Items.Add(Item.Text, Item.Image, ContextMenuEventHandler);
                TSI.Tag = Item;

                if(Item.Items != null && Item.Items.Count > 0)
                {
                    // Items added to a ContextMenuStrip are ToolStripMenuItems, so the cast
                    // succeeds and child commands are added recursively as a submenu.
                    ToolStripMenuItem TSM = TSI as ToolStripMenuItem;
                    AddToContextMenuStrip(TSM, Recordset, Item.Items);
                }
            }
        }
        // ============================================================
        public void AddToContextMenuStrip(ContextMenuStrip ContextMenuStrip, BaseDataSet Recordset, MenuCmdItem Item)
        {
            // Add a menu cmd item to a context menu strip object
            if (ContextMenuStrip == null)
                return;

            if (Item == null)
                return;

            // Same as the list overload, for a single command and its sub-commands.
            ToolStripItem TSI = ContextMenuStrip.Items.Add(Item.Text, Item.Image, ContextMenuEventHandler);
            TSI.Tag = Item;

            if (Item.Items != null && Item.Items.Count > 0)
            {
                ToolStripMenuItem TSM = TSI as ToolStripMenuItem;
                AddToContextMenuStrip(TSM, Recordset, Item.Items);
            }
        }
        // ============================================================
        public void AddToContextMenuStrip(ToolStripMenuItem AddToToolStripItem, BaseDataSet Recordset, List<MenuCmdItem> Items)
        {
            // Add a menu cmd item list to a tool strip menu item object
            if (AddToToolStripItem == null)
                return;

            if (Items == null)
                return;

            foreach (MenuCmdItem Item in Items)
            {
                // Sub-commands go into DropDownItems, building nested submenus to any depth
                // through the recursive call.
                ToolStripItem TSI = AddToToolStripItem.DropDownItems.Add(Item.Text, Item.Image, ContextMenuEventHandler);
                TSI.Tag = Item;

                if (Item.Items != null && Item.Items.Count > 0)
                {
                    ToolStripMenuItem TSM = TSI as ToolStripMenuItem;
                    AddToContextMenuStrip(TSM, Recordset, Item.Items);
                }
            }
        }
        // ============================================================
        private void ContextMenuEventHandler(object sender, EventArgs e) 
        {

            // ... pass on on to Form1.ActiveDockContent.ContextMenuEventHandler () ...
            if(Form1.ActiveDockContent == null)
            {
                // Menu commands are carried out by a recordset view, so the time log grid view is
                // opened when nothing is docked as active.
                Form1.ShowTimelogGridView();
            }
            FormRecordsetDockContent RecordsetForm = Form1.ActiveDockContent as FormRecordsetDockContent;
            if (RecordsetForm == null)
            {
                // Show the time log gridview because context menu events
                // are processed there
                Form1.ShowTimelogGridView();
                // The active content is checked again because showing the time log view should
                // have made it the active recordset view.
                RecordsetForm = Form1.ActiveDockContent as FormRecordsetDockContent;
            }
            if (RecordsetForm == null)
            {
                // When no recordset view is available even after that, the command is dropped and
                // the user is told to open the time log view.
                StToaster.ShowInfo("", "Please display the time log log view to use context menus", -1);
                return;
            }

            // The original sender is passed through so the recordset view can read the MenuCmdItem
            // from the clicked item's Tag.
            RecordsetForm.ContextMenuEventHandler(sender, e);
        }
#endregion Menus and menu events
        // ============================================================
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape cancels and closes only a popup; docked and modal forms ignore it here, and
            // the key is still passed on to the base class.
            if (bDisplayAsPopup == true && keyData == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
                this.Close();
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
        // ============================================================
        // BaseDockContent methods
        // ============================================================
       public override string GetXmlPersistType()
       {
           // This name identifies the form in the saved dock layout, so it must stay stable across
           // releases.
           return "FormViewFilter";
       }
        // ============================================================
        // Tree refresh methods
        // ============================================================
        public void RefreshTree()
        {
            // Overlapping refreshes are dropped; a mode change made while a load is running is not
            // reloaded until the next refresh.
            if (bLoadingTreeState == true || RefreshTreeBackgroundWorker.IsBusy)
                return;

            // DoWork runs on a thread-pool thread, and RunWorkerCompleted comes back on the UI
            // thread to touch the tree.
            RefreshTreeBackgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// This runs off the UI thread, so it only fetches items and must not touch any control.
        /// </summary>
        private void RefreshTreeBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // ... refresh the filter, data options, and add button trees ...
            bLoadingTreeState = true;

            // The active-items preference is read again on each refresh, so a change made from the
            // filter icon menu applies to the next load.
            int nShowActiveMode = Globals.StringToLong(Globals.GetRegKey("FenmeNex\\Prefs", "Show active items"));
            TreeListItems.Clear();
            TreeListItems = Form1.GetFilterTreeItems(nShowActiveMode);
        }
        private void RefreshTreeBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        private void RefreshTreeBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This runs on the UI thread, after DoWork has filled TreeListItems.
            ShowWorkingIcon(false);

            FilterTreeView.Visible = true;
            // Mono lays out no hidden control and may keep the size it had then as its anchoring:
            // the tree takes the form's right and bottom edges (a modal filter's button 60 px above).
            FilterTreeView.Size = new Size(ClientSize.Width - FilterTreeView.Left, ClientSize.Height - FilterTreeView.Top - (bDisplayAsModal ? 60 : 0));
            // BeginUpdate and EndUpdate stop the tree from repainting once per added node during
            // the rebuild.
            FilterTreeView.BeginUpdate();
            FilterTreeView.Nodes.Clear();
            Globals.AddToTreeView(FilterTreeView, FilterTreeView.Nodes, TreeListItems, null);
            FilterTreeView.EndUpdate();

            // Cleared only after the nodes exist, so expand events raised while adding them are
            // not saved as user choices.
            bLoadingTreeState = false;
        }
        // ============================================================
        // BaseDockContent methods
        // ============================================================
        public override void OpenSearchControl()
        {
            // The second argument is passed to FindSearchControl; when a control is returned, it
            // is opened and briefly outlined.
            SearchUserControl sch = Globals.FindSearchControl(this, true);
            if (sch != null)
            {
                sch.Open();
                Form1.MainForm.ShowGlowingRectangleOnTimer(sch);
            }
        }
        public override bool ShouldAddSearchControl(out Control NewSearchParent, out bool bAllowSearchControlSendToBack, out int nTempHighlightMilliseconds)
        {
            // The search box is placed on this form, may be sent behind other controls, and keeps
            // matches highlighted for 600,000 ms (10 minutes).
            NewSearchParent = this;
            bAllowSearchControlSendToBack = true;
            nTempHighlightMilliseconds = 10 * 60 * 1000;  // 10 minutes
            return true;
        }
        public override void SearchAndSelect(string sText)
        {
            // Matching is a case-insensitive substring test: both the search text and each node's
            // text are lower-cased.
            string sSearch = sText.Trim().ToLower();

            TreeNode[] FoundNodes = null;
            // Blank input leaves FoundNodes null, which is passed to HighlightNodes below.
            if (!string.IsNullOrEmpty(sSearch))
            {
                FoundNodes = Globals.FlattenTree(FilterTreeView)
                    .Cast<TreeNode>()
                    .Where(r => r.Text.ToLower().Contains(sSearch))
                    .ToArray();
            }

            Globals.HighlightNodes(FilterTreeView, FoundNodes);

            if (FoundNodes != null && FoundNodes.Count() > 0)
            {
                // Dark orange marks the current match; HighlightSearchNode finds the current match
                // by this color.
                FoundNodes[0].BackColor = Color.DarkOrange;
                // Matches are scrolled to from last to first, so the final EnsureVisible brings
                // the first match into view.
                for (int i2 = FoundNodes.Count() - 1; i2 >= 0; i2--)
                {
                    FoundNodes[i2].EnsureVisible();
                }
            }
        }
        public override void SearchNext(string sText)
        {
            // Next and previous ignore the text passed in and search again with sLastSearch.
            HighlightSearchNode(true);
        }
        public override void SearchPrev(string sText)
        {
            HighlightSearchNode(false);
        }
        protected void HighlightSearchNode(bool bNext)
        {
            // The list is rebuilt on each step, so nodes added or removed since the last search
            // are taken into account.
            TreeNode[] FoundNodes = null;
            if (!string.IsNullOrEmpty(sLastSearch))
            {
                FoundNodes = Globals.FlattenTreeByNextNodes(FilterTreeView)
                    .Cast<TreeNode>()
                    .Where(r => r.Text.ToLower().Contains(sLastSearch))
                    .ToArray();
            }

            if (FoundNodes != null && FoundNodes.Count() > 0)
            {
                int SelectedIndex = 0;
                // The current match is whichever found node still has the dark orange background;
                // its position in the list comes back in SelectedIndex.
                TreeNode TargetNode = Globals.FindTreeNodeByBkColor(FoundNodes, Color.DarkOrange, out SelectedIndex);
                // With no current match, the first match becomes current and the step ends there
                // without moving.
                if (TargetNode == null)
                {
                    SelectedIndex = 0;
                    TargetNode = FoundNodes[0];
                    TargetNode.BackColor = Color.DarkOrange;
                    TargetNode.EnsureVisible();
                    return;
                }

                // The old current match goes back to the normal highlight color before the next
                // one is marked.
                TargetNode.BackColor = SystemColors.Highlight;
                if (bNext)
                {
                    SelectedIndex++;
                    // Wraps at both ends: with 3 matches, next from index 2 goes to 0, and
                    // previous from index 0 goes to 2.
                    if (SelectedIndex >= FoundNodes.Count())
                    {
                        // start over...
                        SelectedIndex = 0;
                    }
                }
                else
                {
                    SelectedIndex--;
                    if (SelectedIndex < 0)
                    {
                        // start over...
                        SelectedIndex = FoundNodes.Count() - 1;
                    }
                }

                if (SelectedIndex < 0 || SelectedIndex >= FoundNodes.Count())
                {
                    return;
                }

                TargetNode = FoundNodes[SelectedIndex];
                TargetNode.BackColor = Color.DarkOrange;
                TargetNode.EnsureVisible();
            }
        }
        // ============================================================
        private void FilterImagePictureBox_Click(object sender, EventArgs e)
        {
            Control ctrl = sender as Control;
            // The menu opens at the cursor, in the picture box's own coordinates.
            Point pt = ctrl.PointToClient(Cursor.Position);
            ContextMenuStrip CMS = new ContextMenuStrip();

            // The three choices store 0, 1 or 2 as the "Show active items" preference that
            // refreshes and subitem loading read.
            CMS.Items.Add("Show active items only", cysafen.Images.GetImageStatic(cysafen.Images.ACTIVE), ShowActiveItemsOnly);
            CMS.Items.Add("Show active and inactive items", cysafen.Images.GetImageStatic(cysafen.Images.INACTIVE), ShowActiveAndInactiveItems);
            CMS.Items.Add("Show inactive items only", cysafen.Images.GetImageStatic(cysafen.Images.INACTIVE), ShowInactiveItemsOnly);

            CMS.Show(ctrl, new Point(pt.X, pt.Y));
        }
        // ============================================================
        private void ShowActiveItemsOnly(object sender, EventArgs e)
        {
            // Every mode change rewrites the registry value and reloads the whole tree.
            int nMode = 0;
            Globals.SetRegKey("FenmeNex\\Prefs", "Show active items", nMode);
            RefreshTree();
        }
        private void ShowActiveAndInactiveItems(object sender, EventArgs e)
        {
            int nMode = 1;
            Globals.SetRegKey("FenmeNex\\Prefs", "Show active items", nMode);
            RefreshTree();
        }
        private void ShowInactiveItemsOnly(object sender, EventArgs e)
        {
            int nMode = 2;
            Globals.SetRegKey("FenmeNex\\Prefs", "Show active items", nMode);
            RefreshTree();
        }
        // ============================================================
        private void ShowModalDialogControls()
        {
            // The guard makes the method do nothing unless the form is modal, so calling it on a
            // docked or popup form changes nothing.
            if (bDisplayAsModal == false)
                return;
            
            // Frees 60 pixels at the bottom for the button; the refresh completion handler keeps
            // the same margin when it resizes the tree.
            FilterTreeView.Height -= 60;
            
            if (string.IsNullOrEmpty(sOkButtonText)) sOkButtonText = "View";
            Button OkButton = new Button();
            OkButton.Width = 100;
            OkButton.Height = 30;
            // The button is centred on the form's outer width and sits 50 pixels above the bottom
            // edge; for example, a form 700 pixels high puts its top at 700 - 30 - 50 = 620.
            OkButton.Location = new Point((Width - OkButton.Width) / 2, Height - OkButton.Height - 50);
            // Anchored left, right and bottom, the button follows the bottom edge and widens with
            // the form, but never becomes narrower than 50 pixels.
            OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            OkButton.MinimumSize = new Size(50, OkButton.Height);
            OkButton.Text = sOkButtonText;
            OkButton.Click += new EventHandler(OkButton_Click);
            Controls.Add(OkButton);
        }
        // ============================================================
        private void OkButton_Click(object sender, EventArgs e)
        {
            // The button only closes the form; the filter itself was already applied by the tree
            // clicks.
            Close();
        }
        // ============================================================
        protected override void Dispose(bool disposing)
        {
            // Only the designer's container is disposed here; the background worker and the close
            // timer are not added to it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        // ============================================================
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            FilterTreeView = new DoubleBufferedTreeView();
            label1 = new System.Windows.Forms.Label();
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            FilterImagePictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(FilterImagePictureBox)).BeginInit();
            SuspendLayout();
            // 
            // FilterTreeView
            // 
            FilterTreeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            FilterTreeView.BorderStyle = BorderStyle.None;
            FilterTreeView.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            FilterTreeView.ItemHeight = 18;
            FilterTreeView.Location = new Point(0, 28);
            FilterTreeView.Name = "FilterTreeView";
            FilterTreeView.Size = new Size(319, 630);
            FilterTreeView.TabIndex = 0;
            toolTip1.SetToolTip(FilterTreeView, "Click items to reduce the data shown in the current view.\r\n\r\nExample: \r\n    Click a project to show only data for that project");
            FilterTreeView.AfterCollapse += new TreeViewEventHandler(FilterTreeView_AfterCollapse);
            FilterTreeView.AfterExpand += new TreeViewEventHandler(FilterTreeView_AfterExpand);
            FilterTreeView.AfterSelect += new TreeViewEventHandler(FilterTreeView_AfterSelect);
            FilterTreeView.MouseUp += new MouseEventHandler(FilterTreeView_MouseUp);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label1.ForeColor = SystemColors.ControlDark;
            label1.Location = new Point(15, 2);
            label1.Name = "label1";
            label1.Size = new Size(175, 20);
            label1.TabIndex = 1;
            label1.Text = "Filter the selected page";
            toolTip1.SetToolTip(label1, "Click items to reduce the data shown in the current view.\r\n\r\nExample: \r\n    Click a project to show only data for that project");
            // 
            // FilterImagePictureBox
            // 
            FilterImagePictureBox.Location = new Point(1, 5);
            FilterImagePictureBox.Name = "FilterImagePictureBox";
            FilterImagePictureBox.Size = new Size(16, 16);
            FilterImagePictureBox.TabIndex = 2;
            FilterImagePictureBox.TabStop = false;
            FilterImagePictureBox.Click += new EventHandler(FilterImagePictureBox_Click);
            // 
            // FormViewFilter
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(319, 661);
            Controls.Add(FilterImagePictureBox);
            Controls.Add(label1);
            Controls.Add(FilterTreeView);
            Name = "FormViewFilter";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Filter";
            Deactivate += new EventHandler(FormViewFilter_Deactivate);
            FormClosing += new FormClosingEventHandler(FormFilter_FormClosing);
            Load += new EventHandler(FormFilter_Load);
            Shown += new EventHandler(FormFilter_Shown);
            ((System.ComponentModel.ISupportInitialize)(FilterImagePictureBox)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
