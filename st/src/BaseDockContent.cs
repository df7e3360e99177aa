/*
 * A dockable document base class that hosts one view inside the main form's DockPanel and provides
 * the behaviour that every view shares. It builds the tab's right-click menu, routes keyboard
 * shortcuts and search events to virtual hooks, and debounces rebuild and selection-change
 * requests through 100 ms WinForms timers. It saves its tab state as an XML element through
 * GetPersistString and reads it back through BuildContentFromPersistString, and Duplicate Tab
 * reuses that same round trip. Most virtual members are empty or return null, so subclasses give
 * them their real behaviour, and Form1 must be assigned before the menu actions and shortcuts can
 * reach the main form.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml;
using System.IO.Ports;
using System.Threading;
using System.Security.Cryptography;

using cysafen;
using ra;
using Globals = cysafen.Globals;
using rptdata;
using WeifenLuo.WinFormsUI.Docking;

namespace st
{
    public class BaseDockContent : DockContent
    {
        /// <summary>
        /// Set to a content type name, to the type name by ToXmlElement when empty, or to
        /// "ENTRYFORM", which hides the tab-management items in the tab menu.
        /// </summary>
        public String sContentDescription = "";
        public Form1 Form1;
        public BaseDisplayOptions DisplayOptions;
        /// <summary>
        /// The single-id field is not read in this class; the list below is consumed and cleared by
        /// ReselectObjectsAfterRebuild.
        /// </summary>
        public String sSelectGuidAfterRebuild = "";
        public List<String> SelectGuidsAfterRebuild;
        public bool bFormClosing = false;
        public System.Drawing.Point LastHoverCellIndexes;
        public Color LastHoverColor = Color.White;
        public List<Color> LastHoverColumnBkColors = new List<Color>();
        private ContextMenuStrip DocumentTabContextMenuStrip;
        /// <summary>
        /// A non-empty value enables the "Save Tab" item in the tab context menu.
        /// </summary>
        public String SavedTabGuid;
        public int nSearchNextIdx = -1;
        public string sLastSearch = "";
        public String sUIActionSetGridValueRecordId = "";
        public String sUIActionRecentlyAddedRecordId = "";
        public bool bRebuilding = false;
        /// <summary>
        /// The SQL behind the current results, shown read-only by Ctrl+F2 through ShowSqlScript.
        /// </summary>
        public String sResultsSql = "";
        public String sBuildError = "";
        /// <summary>
        /// Replaced by a fresh instance on every RebuildOnTimer call, so only the latest request is
        /// ever running.
        /// </summary>
        private System.Windows.Forms.Timer RebuildTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Carries the wait-cursor choice from RebuildOnTimer to the deferred Rebuild call in
        /// RebuildTimer_Tick.
        /// </summary>
        public bool bRebuildOnTimerWaitCursor;
        public System.Windows.Forms.Timer FireSelectedRecordChangedTimer = new System.Windows.Forms.Timer();
        public DateTime LastRebuild;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Shared by all instances: the non-public HitTest(Point) method is looked up once, from
        /// the first tab strip passed in, and reused after that.
        /// </summary>
        private static System.Reflection.MethodInfo s_TabStripHitTestMethod;

        public BaseDockContent()
        {
            InitializeComponent();

            this.DoubleBuffered = true;
            // Assigning TabPageContextMenuStrip makes the docking library show this strip on a tab
            // right-click, and the Opening handler refills its items each time.
            this.DocumentTabContextMenuStrip = new ContextMenuStrip();
            DocumentTabContextMenuStrip.Opening += DocumentTabContextMenuStrip_Opening;
            this.TabPageContextMenuStrip = DocumentTabContextMenuStrip;
        }
        /// <summary>
        /// Calls the tab strip's non-public HitTest through reflection and returns true with the
        /// tab index under the point. It returns false, leaving the index at -1, when the method
        /// cannot be found or the call throws.
        /// </summary>
        static bool TryHitTestTabStrip(Control Strip, Point LocalPoint, out Int32 nTabIndex)
        {
            nTabIndex = -1;

            if (s_TabStripHitTestMethod == null)
            {
                try
                {
                    // FlattenHierarchy with Instance and NonPublic finds the method on the strip's
                    // runtime type; the single Point parameter picks the right overload.
                    s_TabStripHitTestMethod =
                        Strip.GetType().GetMethod(
                            "HitTest",
                            System.Reflection.BindingFlags.Instance |
                            System.Reflection.BindingFlags.NonPublic |
                            System.Reflection.BindingFlags.FlattenHierarchy,
                            null,
                            new System.Type[] { typeof(Point) },
                            null
                        );
                }
                catch (Exception g)
                {
                    string sDetails = g.Message;
                }
            }

            // Still null means the lookup failed, so the caller treats the hit test as unavailable
            // and falls back to the normal tab menu.
            if (s_TabStripHitTestMethod == null)
                return false;

            try
            {
                // A negative result means the point is on the strip but not over any tab.
                nTabIndex = (int)s_TabStripHitTestMethod.Invoke(Strip, new object[] { LocalPoint });
                return true;
            }
            catch (Exception g)
            {
                string sDetails = g.Message;
                return false;
            }
        }
        /// <summary>
        /// Rebuilds the tab menu from scratch on every opening, so the enabled states and the
        /// document list match the tabs at that moment.
        /// </summary>
        private void DocumentTabContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The tab menu only applies to tabs in the document area of a live DockPanel; in any
            // other dock state no menu is shown.
            if (this.DockState != DockState.Document || this.DockPanel == null)
            {
                e.Cancel = true;
                return;
            }

            DockPane Pane = this.DockHandler.Pane;
            if (Pane != null && Pane.TabStripControl != null)
            {
                // The cursor position is converted to strip coordinates because HitTest works in
                // the strip's client space.
                Point LocalPoint = Pane.TabStripControl.PointToClient(Cursor.Position);
                Int32 nHitTabIndex;
                // A right-click on empty strip space cancels this tab's menu and lets Form1 show
                // its own empty-strip menu in its place.
                if (TryHitTestTabStrip(Pane.TabStripControl, LocalPoint, out nHitTabIndex) && nHitTabIndex < 0)
                {
                    e.Cancel = true;
                    if (Form1 != null)
                        Form1.ShowEmptyDocumentStripMenu(Pane, LocalPoint);
                    return;
                }
            }

            // This snapshot is captured by the Close Others and Close to the Right lambdas, so
            // they act on the tabs open when the menu opened.
            IDockContent[] Documents = DockPanel.DocumentsToArray();
            Int32 nIndex = Array.IndexOf(Documents, this);

            DocumentTabContextMenuStrip.Items.Clear();

            ToolStripMenuItem CloseCurrentTabMenuItem = new ToolStripMenuItem("Close", cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.CANCEL, 16), (s, args) =>
            {
                CloseThisDocumentTab();
            });
            DocumentTabContextMenuStrip.Items.Add(CloseCurrentTabMenuItem);

            ToolStripMenuItem CloseOtherTabsMenuItem = new ToolStripMenuItem("Close Others", null, (s, args) =>
            {
                CloseOtherDocumentTabs(Documents);
            });
            // With a single document there is nothing else to close.
            CloseOtherTabsMenuItem.Enabled = Documents.Length > 1;
            DocumentTabContextMenuStrip.Items.Add(CloseOtherTabsMenuItem);

            ToolStripMenuItem CloseRightTabsMenuItem = new ToolStripMenuItem("Close Tabs to the Right", null, (s, args) =>
            {
                CloseDocumentTabsToTheRight(Documents, nIndex);
            });
            // Enabled only when this tab is in the list and is not the last one; for 5 documents
            // with this one at index 2, tabs 3 and 4 are closed.
            CloseRightTabsMenuItem.Enabled = nIndex >= 0 && nIndex < Documents.Length - 1;
            DocumentTabContextMenuStrip.Items.Add(CloseRightTabsMenuItem);

            ToolStripMenuItem CloseAllTabsMenuItem = new ToolStripMenuItem("Close All", null, (s, args) =>
            {
                if (this.Form1 != null)
                    this.Form1.CloseAllDocumentTabs();
            });
            DocumentTabContextMenuStrip.Items.Add(CloseAllTabsMenuItem);

            DocumentTabContextMenuStrip.Items.Add(new ToolStripSeparator());

            if (this.sContentDescription != "ENTRYFORM" /* no CONTENTTYPE names entry forms */)
            {
                DocumentTabContextMenuStrip.Items.Add(new ToolStripMenuItem("Duplicate Tab", null, (s, args) =>
                {
                    DuplicateDocumentTab();
                }));

                DocumentTabContextMenuStrip.Items.Add(new ToolStripMenuItem("Rename Tab...", null, (s, args) =>
                {
                    RenameDocumentTab();
                }));

                DocumentTabContextMenuStrip.Items.Add(new ToolStripSeparator());

                DocumentTabContextMenuStrip.Items.Add(new ToolStripMenuItem("Save Tab As...", null, (s, args) =>
                {
                    if (this.Form1 != null)
                        this.Form1.PromptSaveCurrentTabAs(this);
                }));

                // Quick save to the already-saved tab entry, which is why it needs SavedTabGuid.
                ToolStripMenuItem SaveCurrentTabMenuItem = new ToolStripMenuItem("Save Tab", null, (s, args) =>
                {
                    if (this.Form1 != null)
                        this.Form1.SaveCurrentTabQuick(this);
                });
                SaveCurrentTabMenuItem.Enabled = !string.IsNullOrEmpty(this.SavedTabGuid);
                DocumentTabContextMenuStrip.Items.Add(SaveCurrentTabMenuItem);

                DocumentTabContextMenuStrip.Items.Add(new ToolStripMenuItem("Edit Tabs", null, (s, args) =>
                {
                    if (this.Form1 != null)
                        this.Form1.ShowDockLayouts();
                }));

                DocumentTabContextMenuStrip.Items.Add(new ToolStripSeparator());
            }

            DocumentTabContextMenuStrip.Items.Add(new ToolStripMenuItem("Refresh", cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.REFRESH, 16), (s, args) =>
            {
                this.Rebuild();
            }));
        }

        private void CloseThisDocumentTab()
        {
            this.DockHandler.Close();
        }

        /// <summary>
        /// Closes every document in the opening-time snapshot except this one, skipping null
        /// entries.
        /// </summary>
        private void CloseOtherDocumentTabs(IDockContent[] Documents)
        {
            foreach (IDockContent Document in Documents)
            {
                if (Document != null && Document != this)
                    Document.DockHandler.Close();
            }
        }

        /// <summary>
        /// Walks from the last index down to nIndex + 1, so a -1 index, meaning this tab was not
        /// found, closes nothing.
        /// </summary>
        private void CloseDocumentTabsToTheRight(IDockContent[] Documents, Int32 nIndex)
        {
            if (nIndex < 0)
                return;

            for (Int32 nDocIdx = Documents.Length - 1; nDocIdx > nIndex; nDocIdx--)
                Documents[nDocIdx].DockHandler.Close();
        }

        /// <summary>
        /// Copies the tab by serializing it with ToXmlElement and letting Form1 build a new content
        /// from that persist string. The copy opens as another document tab in the same DockPanel,
        /// and nothing happens without Form1, a DockPanel, or a result that is a BaseDockContent.
        /// </summary>
        private void DuplicateDocumentTab()
        {
            if (this.Form1 == null || this.DockPanel == null)
                return;

            String sPersistString = ToXmlElement().ToString();
            if (string.IsNullOrEmpty(sPersistString))
                return;

            BaseDockContent NewContent =
                this.Form1.GetDockContentFromPersistString(sPersistString) as BaseDockContent;
            if (NewContent == null)
                return;

            NewContent.Show(this.DockPanel, DockState.Document);
        }

        /// <summary>
        /// Blank or whitespace-only names and a cancelled dialog leave the tab text unchanged.
        /// </summary>
        private void RenameDocumentTab()
        {
            FormPromptValue PromptForValue = new FormPromptValue();
            PromptForValue.sTitle = "Rename Tab";
            PromptForValue.sPrompt = "Tab name:";
            PromptForValue.sValue = this.TabText;

            if (PromptForValue.ShowDialog() != DialogResult.OK)
                return;

            string sNewTabName = PromptForValue.sValue.Trim();
            if (string.IsNullOrEmpty(sNewTabName))
                return;

            this.TabText = sNewTabName;
            // Invalidating the strip repaints the tab so the new name shows at once.
            if (this.Pane != null && this.Pane.TabStripControl != null)
                this.Pane.TabStripControl.Invalidate();
        }

        /// <summary>
        /// Lets the subclass decide through ShouldAddSearchControl whether to attach the shared
        /// search control, and where; the control's text events then arrive in
        /// SearchUserControl_SearchTextChanged.
        /// </summary>
        private void BaseDockContent_Load(object sender, EventArgs e)
        {
            bool bAllowSearchControlSendToBack = true;
            Control NewSearchParent = this;
            Int32 nTempHighlightMilliseconds = 0;
            if(ShouldAddSearchControl(out NewSearchParent, out bAllowSearchControlSendToBack, out nTempHighlightMilliseconds))
                Globals.AddSearchControlToForm(NewSearchParent, bAllowSearchControlSendToBack, nTempHighlightMilliseconds, SearchUserControl_SearchTextChanged);
        }

        /// <summary>
        /// Marks the content as closing and stops both debounce timers, so no deferred rebuild or
        /// selection event fires during teardown.
        /// </summary>
        private void BaseDockContent_FormClosing(object sender, FormClosingEventArgs e)
        {
            bFormClosing = true;

            // stop timers
            this.RebuildTimer.Stop();
            this.FireSelectedRecordChangedTimer.Stop();
        }

        /// <summary>
        /// Handles the shared shortcuts before child controls see them. Each handled key returns
        /// true even when Form1 or the active content is missing, so those keys are always
        /// consumed.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg,Keys keyData)
        {
            if (keyData == (Keys.F2 | Keys.Control))
            {
                // Ctrl+F2 shows the SQL of the active content, which may be a different tab from
                // this one.
                ShowSqlScript();

                return true;
            }
            else if (keyData == (Keys.S | Keys.Control))
            {
                if (Form1 != null && Form1.ActiveDockContent != null)
                {
                    Form1.ActiveDockContent.SaveDocument();
                }
                return true;
            }
            else if (keyData == Keys.Delete)
            {
                if (Form1 != null && Form1.ActiveDockContent != null)
                {
                    // Delete is passed through to text boxes, so editing text deletes characters
                    // and not the selected records.
                    Control ctrl = Globals.FindFocusedControl(Form1.MainForm);
                    if (ctrl != null)
                    {
                        // don't do anything if we are in a text box
                        if (ctrl is System.Windows.Forms.TextBox || ctrl is System.Windows.Forms.RichTextBox)
                            return base.ProcessCmdKey(ref msg, keyData);
                    }

                    Form1.ActiveDockContent.DeleteSelectedContent();
                }
                return true;
            }
            else if (keyData == (Keys.P | Keys.Control))
            {
                if (Form1 != null && Form1.ActiveDockContent != null)
                {
                    Form1.ActiveDockContent.Print();
                }

                return true;
            }
            else if (Form1 != null && Form1.ActiveDockContent != null && Form1.CheckActiveDockContentAccelerator(keyData))
            {
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        public virtual void OnActivated()
        {
        }

        public virtual void OnDeactivated()
        {
        }

        /// <summary>
        /// Default: attach search to this form with send-to-back allowed; subclasses return false
        /// to skip search or choose another parent.
        /// </summary>
        public virtual bool ShouldAddSearchControl(out Control NewSearchParent, out bool bAllowSearchControlSendToBack, out Int32 nTempHighlightMilliseconds)
        {
            NewSearchParent = this;
            bAllowSearchControlSendToBack = true;
            nTempHighlightMilliseconds = 600000; // 10 minutes

            return true;
        }
        public virtual void SearchAndSelect(String sText)
        {
        }
        public virtual void SearchNext(String sText)
        {
            StToaster.ShowInfo("", "F3 (search next) is not enabled for this page",-1);
        }
        public virtual void SearchPrev(String sText)
        {
            StToaster.ShowInfo("", "Shift-F3 (search previous) is not enabled for this page",-1);
        }
        /// <summary>
        /// The flags are checked in order, so search-all wins over next and previous; only
        /// search-all records the text in sLastSearch.
        /// </summary>
        void SearchUserControl_SearchTextChanged(object sender, SearchTextEventArgs e)
        {
            if (e == null)
                return;

            if (e.bSearchAll)
            {
                sLastSearch = e.sSearchText;
                SearchAndSelect(e.sSearchText);
            }
            else if (e.bSearchNext)
            {
                SearchNext(e.sSearchText);
            }
            else if (e.bSearchPrev)
            {
                SearchPrev(e.sSearchText);
            }
        }
        public virtual void OpenSearchControl()
        {
            // When a search control is found it is opened and briefly highlighted with a glowing
            // rectangle on the main form.
            SearchUserControl SearchControl = Globals.FindSearchControl(this, true);
            if (SearchControl != null)
            {
                SearchControl.Open();
                Form1.MainForm.ShowGlowingRectangleOnTimer(SearchControl);
            }
        }

        /// <summary>
        /// Opens a modal read-only viewer for the active content's sResultsSql; for example a
        /// 31-line script opens the form at 700 x 800 instead of 700 x 500.
        /// </summary>
        private void ShowSqlScript()
        {
            if (this.Form1 == null)
                return;

            if (this.Form1.ActiveDockContent == null)
                return;

            Form Form = new Form();
            Form.StartPosition = FormStartPosition.CenterParent;
            Form.Size = new Size(700, 500);
            Form.Text = "SQL Script";
            if (this.Form1.ActiveDockContent.sResultsSql.Split(new char[] { '\n' }).Length > 30)
                Form.Size = new Size(Form.Size.Width, 800);

            TextBox TextBox = new TextBox();
            TextBox.Font = new Font("Arial", 10);
            TextBox.Text = this.Form1.ActiveDockContent.sResultsSql;
            Form.Controls.Add(TextBox);
            TextBox.Multiline = true;
            TextBox.ReadOnly = true;
            TextBox.ScrollBars = ScrollBars.Both;
            TextBox.Dock = DockStyle.Fill;

            // A zero-size, non-tab-stop button set as CancelButton lets Escape close the dialog
            // without showing a visible button.
            Button CloseButton = new Button();
            CloseButton.Size = new Size(0, 0);
            CloseButton.TabStop = false;
            Form.Controls.Add(CloseButton);
            Form.CancelButton = CloseButton;

            Form.ShowDialog();

        }

        /// <summary>
        /// Appends a "Scripts" submenu to InsertItem listing the global scripts. Each entry is
        /// tagged "SCPT~" followed by the script GUID so that ClickHandler can tell which script
        /// was picked. Nothing is added when no scripts exist.
        /// </summary>
        public void CheckAddInsertColumnScripts(ToolStripMenuItem InsertItem, ToolStripItemClickedEventHandler ClickHandler)
        {
            BaseDataSet GlobalDataSet = new BaseDataSet(Program.GlobalVars);
            BaseDataSet ScriptSet = GlobalDataSet.GetGlobalScriptSet(false);
            if(ScriptSet == null || ScriptSet.GetNumRecords() == 0)
                return;

            List<TreeListItem> ScriptsTreeList = GlobalDataSet.BuildScriptsFilterTreeList(0);
            if(ScriptsTreeList == null || ScriptsTreeList.Count == 0)
                return;

            // The "-" text adds a separator between the existing items and the Scripts submenu.
            InsertItem.DropDownItems.Add("-");

            ToolStripMenuItem ScriptsItem = (ToolStripMenuItem)InsertItem.DropDownItems.Add("Scripts");
            ScriptsItem.Image = Images.GetImageStatic(Images.RECORD_SCRIPT_ENABLED);
            // The handler is attached to the submenu, so clicks on any script entry raise it with
            // that entry as the clicked item.
            ScriptsItem.DropDownItemClicked += ClickHandler;

            foreach (TreeListItem Item in ScriptsTreeList)
            {
                // Entries at indent level 0 are skipped; only nested entries that carry a value
                // become menu items.
                if (Item.IndentLevel < 1)
                    continue;
                if (Item.Value == null)
                    continue;

                // The entry's value is used as the key to load its script set; entries that fail
                // to load are left out of the menu.
                ScriptSet = GlobalDataSet.GetScriptSet(Item.Value.ToString(), false);
                if (ScriptSet == null)
                    continue;

                ToolStripMenuItem ScriptItem = (ToolStripMenuItem)ScriptsItem.DropDownItems.Add(Item.Text);
                ScriptItem.Image = Images.GetImageStatic(Images.RECORD_SCRIPT_ENABLED);
                ScriptItem.Tag = "SCPT~" + ScriptSet.GetGUID();
            }

        }

        public virtual void FilterItem(String sName, String sType, String sFilter)
        {
        }

        public virtual void UpdateFilterLabels()
        {
        }

        /// <summary>
        /// Clears the filters in the display options, refreshes the labels, saves the cleared
        /// state, and then schedules a debounced rebuild so the view reloads without the filters.
        /// </summary>
        public virtual void ClearFilters()
        {
            if (DisplayOptions != null)
                DisplayOptions.ClearFilters();

            UpdateFilterLabels();
            SaveFilterToReg();

            this.RebuildOnTimer();
        }

        /// <summary>
        /// Removes the filter, display and column registry settings for this app instance; Form1
        /// must be set.
        /// </summary>
        public virtual void DeleteContentRegSettings()
        {
            Globals.DeleteRegSubKey("FenmeNex\\Filter", Form1.sAppInstance);
            Globals.DeleteRegSubKey("FenmeNex\\Display", Form1.sAppInstance);
            Globals.DeleteRegSubKey("FenmeNex\\Columns", Form1.sAppInstance);
        }

        public virtual void LoadFilterFromReg()
        {
        }

        public virtual void SaveFilterToReg()
        {
        }

        public virtual List<TreeListItem> GetFilterChoices(String sType, Int32 nShowActive)
        {
            return null;
        }

        public virtual List<TreeListItem> GetFilterChoices(Int32 nShowActive)
        {
            return null;
        }

        public virtual List<TreeListItem> GetFilterTreeItems(Int32 nShowActive)
        {
            return null;
        }

        /// <summary>
        /// True when the content description equals the TIMESHEET content type name.
        /// </summary>
        public Boolean IsTimesheet()
        {
            return this.sContentDescription == BaseDataSet.CONTENTTYPE.TIMESHEET.ToString() ? true : false;
        }
        public virtual List<ContentPropertyDescriptor> GetSettingsPropertyDescriptors()
        {
            if (DisplayOptions != null)
            {
                return DisplayOptions.GetSettingsPropertyDescriptors();
            }

            return null;
        }

        public virtual List<MenuCmdItem> GetContextMenuItems()
        {
            return null;
        }
        public MenuCmdItem GetMenuCmdItemByAcceleratorKey(KeysEnum KeyData)
        {
            return MenuCmdItem.FindAcceleratorKey(GetContextMenuItems(), KeyData);
        }
        /// <summary>
        /// Only Ctrl or Alt combinations and bare arrow keys are treated as accelerators, so plain
        /// letters reach the controls. For example, Ctrl+D is looked up in GetContextMenuItems and
        /// run through ProcessMenuCmd, while D alone returns false.
        /// </summary>
        public Boolean CheckProcesstMenuCmdItemByAcceleratorKey(KeysEnum KeyData)
        {
            bool bCtrl = (KeyData & KeysEnum.Control) == KeysEnum.Control;
            bool bAlt = (KeyData & KeysEnum.Alt) == KeysEnum.Alt;
            bool bArrow = KeyData == KeysEnum.Left ||
                            KeyData == KeysEnum.Right ||
                            KeyData == KeysEnum.Up ||
                            KeyData == KeysEnum.Down;

            if (!bCtrl && !bAlt && !bArrow)
                return false;

            MenuCmdItem MenuCmdItem = this.GetMenuCmdItemByAcceleratorKey(KeyData);
            if (MenuCmdItem == null)
                return false;

            this.ProcessMenuCmd(MenuCmdItem);
            return true;
        }
        public virtual void ProcessMenuCmd(MenuCmdItem MenuCmdItem)
        {
        }
        /// <summary>
        /// The base only stamps LastRebuild; subclasses override to reload data.
        /// </summary>
        public virtual void Rebuild(Boolean bWaitCursor = true)
        {
            this.LastRebuild = DateTime.Now;
        }

        /// <summary>
        /// Debounces rebuilds: each call stops the pending timer and starts a new one, so several
        /// calls within nInterval ms lead to a single Rebuild.
        /// </summary>
        public virtual void RebuildOnTimer(Boolean bWaitCursor = true, Int32 nInterval = 100)
        {
            bRebuildOnTimerWaitCursor = bWaitCursor;
            
            RebuildTimer.Stop();
            RebuildTimer = new System.Windows.Forms.Timer();
            RebuildTimer.Interval = nInterval;
            RebuildTimer.Tick += new System.EventHandler(this.RebuildTimer_Tick);
            RebuildTimer.Start();
        }

        private void RebuildTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot; the dispose check prevents rebuilding a
            // closed view.
            RebuildTimer.Stop();

            if (this.IsDisposed || this.Disposing)
                return;

            this.LastRebuild = DateTime.Now;
            this.Rebuild(bRebuildOnTimerWaitCursor);
            
        }

        /// <summary>
        /// Routes grid rebuild requests into the same debounce path.
        /// </summary>
        private void DataGridViewHandler_RebuildGrid(object sender, RebuildGridEventArgs e)
        {
            this.RebuildOnTimer();
        }

        public virtual void SelectRecord(BaseDataSet Recordset)
        {
        }

        /// <summary>
        /// Registers UITypeEditors with TypeDescriptor for these property types, so every
        /// PropertyGrid in the process uses those editors. It must run before such properties are
        /// first shown.
        /// </summary>
        public static void InitializeTypeEditors()
        {
            // add dropdown types
            TypeDescriptor.AddAttributes(typeof(TreeListItem), new EditorAttribute(typeof(UIDropdownTypeEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(RecordSetPropertyGroup), new EditorAttribute(typeof(UIPropertyGridDropdownTypeEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(TaskLinkDetails), new EditorAttribute(typeof(UITaskLinkTypeEditor), typeof(UITypeEditor)));

            // add dropdown controls that have update gfx
            TypeDescriptor.AddAttributes(typeof(MultilineRecordsetTextProperty), new EditorAttribute(typeof(MultiLineTextEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(MultilineTextProperty), new EditorAttribute(typeof(MultiLineTextEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(MultilineModalDialogTextProperty), new EditorAttribute(typeof(MultiLineModalDialogTextEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(MultilineDialogRecordsetTextProperty), new EditorAttribute(typeof(MultilineModalDialogRecordsetTextProperty), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(ProjectOutlineProperty), new EditorAttribute(typeof(MultilineModalDialogRecordsetTextProperty), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(AttachmentsProperty), new EditorAttribute(typeof(AttachmentsEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(CustomTemplatesProperty), new EditorAttribute(typeof(CustomTemplatesEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(FolderProperty), new EditorAttribute(typeof(FolderEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(ObjectUserAssignProperty), new EditorAttribute(typeof(UserAssignEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(ObjectProjectAssignProperty), new EditorAttribute(typeof(ProjectAssignEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(TaskUserAssignProperty), new EditorAttribute(typeof(UserAssignEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(InventoryBomProperty), new EditorAttribute(typeof(InventoryBomEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(InventoryLocationsProperty), new EditorAttribute(typeof(InventoryLocationsEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(FileOpenPathProperty), new EditorAttribute(typeof(OpenFileDialogEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(FileSavePathProperty), new EditorAttribute(typeof(SaveFileDialogEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(DirectoryProperty), new EditorAttribute(typeof(SelectFolderDialogEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(RecordsetPromptForValueProperty), new EditorAttribute(typeof(RecordsetPromptForValueEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(UpDownNumericProperty), new EditorAttribute(typeof(UpDownValueEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(CheckListProperty), new EditorAttribute(typeof(CheckListEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(SaveAndEditDocumentProperty), new EditorAttribute(typeof(SaveAndEditDocumentEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(ActiveDirectoryProperty), new EditorAttribute(typeof(ActiveDirectoryEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(RptStylesProperty), new EditorAttribute(typeof(RptSyleEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(BillingDateRangesProperty), new EditorAttribute(typeof(BillingDateRangeEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(TaskPercAssignProperty), new EditorAttribute(typeof(TaskPercAssignEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(CallbackProperty), new EditorAttribute(typeof(CallbackPropertyEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(UploadImageProperty), new EditorAttribute(typeof(UploadImageEditor), typeof(UITypeEditor)));
            TypeDescriptor.AddAttributes(typeof(DistinctValuesProperty), new EditorAttribute(typeof(EditableComboBoxEditor), typeof(UITypeEditor)));

        }
        
        public String GetViewCollapseExpandRegKey()
        {
            String sViewName = this.Text;
            return "FenmeNex\\View\\" + Form1.sAppInstance + "\\" + sViewName + "\\Collapsed\\";
        }
        public virtual object GetSelectedObject()
        {
            return null;
        }
        public virtual List<object> GetSelectedObjects()
        {
            return null;
        }
        public virtual void SelectObjects(List<object> Objects)
        {
        }
        public virtual void SelectGuids(List<String> Ids)
        {
        }
        public virtual void SelectRecordById(String sGuid)
        {
        }
        #region SelectedRecordManagement

        public virtual BaseDataSet GetSelectedRecord()
        {
            return null;
        }
        public virtual BaseDataSet GetSelectedRecordFromDataGridViewCell(DataGridViewCell DataGridViewCell, DataRow DataRow)
        {
            return null;
        }
        /// <summary>
        /// Returns an empty list rather than null, so callers can loop over it without a null
        /// check.
        /// </summary>
        public virtual List<BaseDataSet> GetSelectedRecordsets()
        {
            return new List<BaseDataSet>();
        }

        [Description("Occurs when selected record changes")]
        public event SelectedRecordChangedEventHandler SelectedRecordChanged;

        /// <summary>
        /// Copying the delegate to a local first keeps the null check and the call on the same list
        /// of handlers, even if a handler unsubscribes in between.
        /// </summary>
        public void FireSelectedRecordChanged(SelectedRecordChangedEventArgs e)
        {
            SelectedRecordChangedEventHandler Handler = SelectedRecordChanged;
            if (Handler != null)
            {
                Handler(this, e);
            }
        }
        /// <summary>
        /// Raises the event only when a record is selected; with no selection no event fires, so
        /// listeners are not told about a cleared selection.
        /// </summary>
        public void FireSelectedRecordChanged()
        {
            BaseDataSet Recordset = GetSelectedRecord();
            String sGuid = "";
            String sName = "";
            if (Recordset != null)
            {
                sGuid = Recordset.GetGUID();
                sName = Recordset.GetName();
                FireSelectedRecordChanged(new SelectedRecordChangedEventArgs(Recordset, sGuid, sName));
            }
        }

        /// <summary>
        /// Debounces selection notifications by 100 ms, restarting on each call, so fast moves such
        /// as holding an arrow key in a grid fire a single event for the final row.
        /// </summary>
        public void FireSelectedRecordChangedOnTimer()
        {
            this.FireSelectedRecordChangedTimer.Stop();
            this.FireSelectedRecordChangedTimer = new System.Windows.Forms.Timer();
            this.FireSelectedRecordChangedTimer.Interval = 100;
            this.FireSelectedRecordChangedTimer.Tick += new System.EventHandler(this.FireSelectedRecordChangedTimer_Tick);
            this.FireSelectedRecordChangedTimer.Start();

        }

        /// <summary>
        /// One-shot: stops itself and skips firing when the control is disposed.
        /// </summary>
        private void FireSelectedRecordChangedTimer_Tick(object sender, EventArgs e)
        {
            this.FireSelectedRecordChangedTimer.Stop();

            if (this.IsDisposed || this.Disposing)
                return;

            this.FireSelectedRecordChanged();
        }

        public delegate void SelectedRecordChangedEventHandler(object sender, SelectedRecordChangedEventArgs e);
        #endregion

        #region SelectedObjectManagement

        [Description("Occurs when selected record changes")]
        public event SelectedObjectChangedEventHandler SelectedObjectChanged;

        public void FireSelectedObjectChanged(SelectedObjectChangedEventArgs e)
        {
            SelectedObjectChangedEventHandler Handler = SelectedObjectChanged;
            if (Handler != null)
            {
                Handler(this, e);
            }
        }

        public delegate void SelectedObjectChangedEventHandler(object sender, SelectedObjectChangedEventArgs e);
        #endregion
        public virtual List<String> GetSelectedIds()
        {
            return null;
        }
        /// <summary>
        /// Default: no date range is selected, so both outputs are DateTime's default value.
        /// </summary>
        public virtual Boolean GetSelectedDateRange(out DateTime StartDate, out DateTime EndDate)
        {
            StartDate = default(DateTime);
            EndDate = default(DateTime);
            return false;
        }


        /// <summary>
        /// Falls back in order: the selected record's name, then the selected object's text, then
        /// the date range, then an empty string. A range within one day shows only times (for
        /// example "9:00 AM - 5:00 PM"), and a longer range shows only dates.
        /// </summary>
        public virtual String GetSelectionText()
        {
            BaseDataSet Recordset = GetSelectedRecord();
            if (Recordset != null)
            {
                return Recordset.GetName();
            }

            object Object = this.GetSelectedObject();
            if (Object != null)
            {
                return Object.ToString();
            }

            DateTime StartDate, EndDate;
            if (this.GetSelectedDateRange(out StartDate, out EndDate))
            {
                if (StartDate.Date == EndDate.Date)
                {
                    return StartDate.ToShortTimeString() + " - " + EndDate.ToShortTimeString();
                }
                else
                {
                    return StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                }
            }

            return "";
        }

        #region component example
        /// <summary>
        /// Designer setup; it wires Load and FormClosing to the search setup and timer shutdown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // BaseDockContent
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "BaseDockContent";
            this.Load += new System.EventHandler(this.BaseDockContent_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BaseDockContent_FormClosing);
            this.ResumeLayout(false);

        }
        #endregion component example
        /// <summary>
        /// Print, QuickPrint and PrintPreview only show a warning in the base; views that can print
        /// override them.
        /// </summary>
        public virtual void Print()
        {
            StToaster.ShowWarning("","Sorry, you can't print this view",-1);
        }
        public virtual void QuickPrint()
        {
            StToaster.ShowWarning("","Sorry, you can't print this view",-1);
        }
        public virtual void PrintPreview()
        {
            StToaster.ShowWarning("","Sorry, you can't print this view",-1);
        }

        /// <summary>
        /// A recently added record takes priority: it is selected and the pending GUID list is
        /// dropped. Otherwise the pending GUIDs are reselected and then cleared. Both paths clear
        /// their state, so each request applies to one rebuild only.
        /// </summary>
        public virtual void ReselectObjectsAfterRebuild()
        {
            if (!String.IsNullOrEmpty(sUIActionRecentlyAddedRecordId))
            {
                this.SelectRecordById(sUIActionRecentlyAddedRecordId);
                sUIActionRecentlyAddedRecordId = "";
                this.SelectGuidsAfterRebuild = null;
                return;
            }

            if (this.SelectGuidsAfterRebuild != null)
            {
                SelectGuids(this.SelectGuidsAfterRebuild);
                this.SelectGuidsAfterRebuild = null;
                sUIActionSetGridValueRecordId = "";
                return;
            }
        }
        #region persist settings
        /// <summary>
        /// Gets a <see cref="T:System.String"/> denoting the persist string of the object.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> denoting the persist string of the object.
        /// </returns>
        public virtual String GetXmlPersistType()
        {
            // The full namespace-qualified type name, which ToXmlElement also uses as the XML
            // element name.
            return this.GetType().ToString();
        }

        /// <summary>
        /// Builds the persist element: its name is the persist type, and its attributes hold the
        /// type names, description, tab text and window text, with the display options as a child
        /// element. Empty description, tab text or text are first normalized on this instance, so
        /// the attributes are never null.
        /// </summary>
        public virtual XElement ToXmlElement()
        {
            String sPersist = GetXmlPersistType();
            if (String.IsNullOrEmpty(sPersist))
                sPersist = this.GetType().ToString();

            if (String.IsNullOrEmpty(this.sContentDescription))
                this.sContentDescription = this.GetType().ToString();
            if (String.IsNullOrEmpty(this.TabText))
                this.TabText = "";
            if (String.IsNullOrEmpty(this.Text))
                this.Text = "";
            XElement OutElement = new XElement(sPersist, new XAttribute("PersistType", sPersist),
                                                                new XAttribute("ObjectType", this.GetType().ToString()),
                                                                new XAttribute("ContentDescription", this.sContentDescription),
                                                                new XAttribute("TabText", this.TabText),
                                                                new XAttribute("Text", this.Text),
                                                                new XAttribute("DisplayOptionsType", DisplayOptions != null ? DisplayOptions.GetType().ToString() : ""));
            if (DisplayOptions != null)
            {
                XElement DisplayOptionsElement = DisplayOptions.ToXmlElement();
                OutElement.Add(DisplayOptionsElement);
            }


            // implementing types should be written here

            return OutElement;
        }

        /// <summary>
        /// Gets a <see cref="T:System.String"/> denoting the persist string of the object.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> denoting the persist string of the object.
        /// </returns>
        protected override string GetPersistString()
        {
            // The docking library stores this string when saving the layout, and Form1 builds the
            // content again from it.
            XElement xmlElement = this.ToXmlElement();

            if (xmlElement != null) 
                return xmlElement.ToString();

            return "";
        }

        /// <summary>
        /// Applies a persist string to this instance. Known attributes set fields directly, unknown
        /// attributes and child elements go to the virtual overloads, and any exception, including
        /// bad XML, is swallowed, leaving whatever was applied up to that point.
        /// </summary>
        public virtual void BuildContentFromPersistString(String sPersist)
        {
            if (String.IsNullOrEmpty(sPersist))
                    return;

            try
            {
                XElement xmlElement = XElement.Parse(sPersist);

                // build xml attributes to start
                foreach (XAttribute xmlAttribute in xmlElement.Attributes())
                {
                    String sElementName = xmlAttribute.Name.LocalName;
                    String sElementValue = xmlAttribute.Value;
                    switch (sElementName)
                    {
                        case "ContentDescription":
                            this.sContentDescription = sElementValue;
                            break;
                        case "TabText":
                            this.TabText = sElementValue;
                            break;
                        case "Text":
                            this.Text = sElementValue;
                            break;
                        case "DisplayOptionsType":
                            // Creates the options object from its saved type name; if creation
                            // fails, any existing DisplayOptions still receives the saved child
                            // element.
                            object DisplayOptionsObject = cysafen.Globals.CreateObjectFromTypeWithGlobalVars(sElementValue, Program.GlobalVars);
                            if (DisplayOptionsObject != null && DisplayOptionsObject is BaseDisplayOptions)
                            {
                                this.DisplayOptions = (BaseDisplayOptions)DisplayOptionsObject;
                                
                            }

                            if (DisplayOptions != null)
                            {
                                XElement DisplayOptionsElement = Globals.FindXElement(xmlElement,"DisplayOptions");
                                DisplayOptions.BuildFromXElement(DisplayOptionsElement);
                            }
                            break;
                        case "PersistType":
                            // The type attributes were already used to pick the class that is
                            // being built, so they are skipped here.
                            continue;
                        case "ObjectType":
                            continue;
                        default:
                            // Attributes this base does not know are handed to subclasses one at a
                            // time.
                            BuildContentFromPersistString(xmlAttribute);
                            break;
                    }


                }


                // build derived content elements
                foreach (XElement XmlContentElement in xmlElement.Elements())
                {
                    String name = XmlContentElement.Name.LocalName;
                    String value = XmlContentElement.Value;

                    switch (name)
                    {
                        // Already loaded while handling the DisplayOptionsType attribute, so it is
                        // skipped here.
                        case "DisplayOptions":
                            break;
                        default:
                            BuildContentFromPersistString(XmlContentElement);
                            break;
                    }


                }

            }
            catch (Exception e)
            {
                String sDetails = e.Message;
            }

        }

        public virtual void BuildContentFromPersistString(XAttribute XmlAttribute)
        {
        }
        public virtual void BuildContentFromPersistString(XElement xmlElement)
        {
        }
        #endregion

        public virtual void Export(String sPathname, String sFilterType)
        {
            System.Windows.Forms.MessageBox.Show("This content cannot be exported. Try exporting a grid view instead.");
        }

        /// <summary>
        /// Joins the extension with a dot, for example "csv" gives "Export.csv", so the argument is
        /// expected without a leading dot.
        /// </summary>
        public virtual String GetDefaultExportFilename(String sInitialExt)
        {
            return "Export." + sInitialExt;
        }
        /// <summary>
        /// Fills all three outputs with empty strings when there are no display options. Otherwise
        /// the full text joins the label and details with a comma, for example "Filtered" and
        /// "Status: Open" give "Filtered, Status: Open", but only when both are non-empty.
        /// </summary>
        public virtual void GetFilterText(out String sFiltered, out String sFilterDetails, out String sFullFilterDetails)
        {
            sFiltered = "";
            sFilterDetails = "";
            sFullFilterDetails = "";

            if (this.DisplayOptions == null)
                return;

            FilterStatus FilterStatus = new FilterStatus(Program.GlobalVars);
            FilterStatus.FillStatus(this.DisplayOptions);

            sFiltered = FilterStatus.FilterLabel;
            sFilterDetails = FilterStatus.FilterDetails;
            sFullFilterDetails = sFiltered;
            if (!String.IsNullOrEmpty(sFiltered) && !String.IsNullOrEmpty(sFilterDetails))
                sFullFilterDetails += ", " + sFilterDetails;
        }


        /// <summary>
        /// Shows a centered 256-pixel working image as the form background, or clears it.
        /// </summary>
        public void ShowWorkingIcon(Boolean bShow)
        {
            if (bShow)
            {
                this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
                this.BackgroundImage = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.WORKING, 256);
            }
            else
                this.BackgroundImage = null;
        }

        public virtual void SaveDocument()
        {
        }
        public virtual void SaveAsDocument()
        {
        }
        public virtual void DeleteSelectedContent()
        {
        }
        /// <summary>
        /// Starts from the subclass's native clipboard data or an empty DataObject, lets
        /// AddClipboardFormats add more formats, and copies with copy=true so the data stays after
        /// the app exits. Clipboard exceptions are swallowed, so a failed copy does nothing.
        /// </summary>
        public virtual void CopySelection()
        {
            try
            {
                DataObject DataObject = GetNativeClipboardContent();
                if (DataObject == null)
                    DataObject = new DataObject();

                this.AddClipboardFormats(DataObject);

                System.Windows.Forms.Clipboard.SetDataObject(DataObject, true);
            }
            catch (Exception e)
            {
                String sDetails = e.Message;
            }

        }
        public virtual void PasteSelection()
        {
        }

        public virtual DataObject GetNativeClipboardContent()
        {
            return null;
        }

        public virtual void AddClipboardFormats(DataObject ClipboardDataObject)
        {
        }
    }
}
