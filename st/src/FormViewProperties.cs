/*
 * Shows the selected object of the active document in a property grid inside a dock window, under
 * a header panel with an image, a name and a description. RefreshDockContent or DisplayProperties
 * store the object and start a 50 ms timer. When that timer ticks after the window has been shown,
 * DisplayObjectContent reloads a dataset, checks access, wraps the object in a type-specific
 * wrapper and hands it to the grid. Edits made in the grid go back through
 * propertyGrid1_PropertyValueChanged, which marks the record modified and has the owning recordset
 * document rebuild and reselect it. Collapsed category groups are kept in the registry per app
 * instance and object type, and are reapplied after each display.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// FormViewProperties is the popup Properties dock window, located in right of form
    /// </summary>
    public class FormViewProperties : BaseDockContent
    {
        // The active/parent document
        private WeifenLuo.WinFormsUI.Docking.DockContent DockContent;

        // The object of the current PropertyGrid - class derived from BaseDataSet
        private object DisplayObject;

        // Shown boolean, necessary to delay display pane before width reflected on screen
        public bool bIsShown;

        // Ctor
        public FormViewProperties(Form1 parent)
        {
            Form1 = parent;

            // required ctor
            InitializeComponent();

            // This default image stays until UpdateObjectDisplayControls finds an object with a
            // record to show.
            this.ObjectImageButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.DATABASE, 256);
            this.ObjectImageButton.bDrawBackgroundOnPaint = false;

            // Hook collapse expandable property grid handlers
            propertyGrid1.PropertySortChanged += PropertyGrid1_PropertySortChanged;
            // A selection change on a category row saves the collapse state; property rows do not.
            propertyGrid1.SelectedGridItemChanged += PropertyGrid1_SelectedGridItemChanged;

            // Stays hidden until the access check in DisplayObjectContent fails.
            this.ErrorLabel.Visible = false;

            InitializeTypeEditors();
        }

        // Accessor
        public System.Windows.Forms.PropertyGrid GetPropertyGrid()
        {
            return propertyGrid1;
        }

        // Shown boolean, necessary to delay display pane before width reflected on screen
        private void FormViewProperties_Shown(object sender, EventArgs e)
        {
            // The Shown event is wired in InitializeComponent. Timer ticks keep returning until
            // this is true, so a display requested before the window appears is deferred, not
            // dropped.
            bIsShown = true;
        }

        // FormClosed
        private void FormViewProperties_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Clears the main form's reference to this window once it closes.
            Form1.FormViewProperties = null;
        }

        // Interface
        // assuming the active document is a FormRecordsetDockContent,
        // or at least fundamentally extends BaseDockContent
        public void RefreshDockContent(BaseDockContent ActiveDockContent)
        {
            // A null argument leaves both the stored document and the stored object unchanged.
            if(ActiveDockContent != null)
            {
                this.DockContent = ActiveDockContent;
                // If the document has no selection, DisplayObject becomes null but no redisplay
                // happens, so the grid keeps its previous content.
                this.DisplayObject = ActiveDockContent.GetSelectedObject();
                if(this.DisplayObject != null)
                    DisplayProperties();
            }
        }

        // Delay timer for displaying the object properties
        System.Windows.Forms.Timer ShowDockContentTimer = new System.Windows.Forms.Timer();

        // The public doorway to display the properties window
        public void DisplayProperties(object display = null)
        {
            // With no argument, the currently stored DisplayObject is shown again.
            if (display != null)
                this.DisplayObject = display;

            StartShowDockContentTimer();
        }

        // Start an event, so that we only handle the refresh after the
        // db actually has the latest data in the database
        private void StartShowDockContentTimer()
        {
            // The pending timer is stopped and replaced, so its tick never fires. A burst of calls
            // within 50 ms gives one display, 50 ms after the last call.
            ShowDockContentTimer.Stop();
            ShowDockContentTimer = new System.Windows.Forms.Timer();
            ShowDockContentTimer.Interval = 50;
            ShowDockContentTimer.Tick += ShowDockContentTimer_Tick;
            ShowDockContentTimer.Start();
        }

        // Displays the object content once the window has been shown
        private void ShowDockContentTimer_Tick(object sender, EventArgs e)
        {
            // Returns without stopping the timer, so the tick repeats every 50 ms until the window
            // has been shown.
            if (!bIsShown)
                return;

            // The timer is stopped before displaying, so each request displays only once.
            ShowDockContentTimer.Stop();
            DisplayObjectContent();
        }

        // private
        private void DisplayObjectContent()
        {
            if (!bIsShown)
                return;

            if (this.DisplayObject == null)
                return;

            // Any error from a previous object is cleared; it is shown again only if this object's
            // access check fails.
            ErrorLabel.Visible = false;

            // One-shot flag set by a grid edit. The display pass after an edit consumes it and
            // returns, leaving the grid on the object being edited.
            if (bIgnoreNextRefreshDockContents)
            {
                bIgnoreNextRefreshDockContents = false;
                return;
            }

            string sHelpPrompt = "";
            if (DisplayObject is cysafen.BaseDataSet)
            {
                cysafen.BaseDataSet dataset = (DisplayObject as cysafen.BaseDataSet);
                // Default options come from the globals and are replaced by the active document's
                // options when there is one.
                cysafen.BaseDisplayOptions ActiveDisplayOptions = new cysafen.BaseDisplayOptions(Program.GlobalVars);
                if(Form1.GetActiveDockContent() != null)
                    ActiveDisplayOptions = Form1.GetActiveDockContent().DisplayOptions;
                dataset.GetGUID();
                dataset.Reload();
                // Preparing for edit may return a help prompt, which is shown as a toast at the
                // end of this method.
                dataset.UIActionPrepareForEdit(ActiveDisplayOptions, false, out sHelpPrompt);
                string sErrors = "";
                // On denied access the header is still updated, but the grid is hidden and the
                // error text takes its place. The return skips wrapping, so the grid's
                // SelectedObject is not replaced.
                if (dataset.UIActionAccessToRecordsetProperties(dataset, out sErrors)==false)
                {
                    UpdateObjectDisplayControls();
                    ErrorLabel.Visible = true;
                    propertyGrid1.Visible = false;
                    ErrorLabel.Text = sErrors;
                    return;
                }
            }

            UpdateObjectDisplayControls();
            propertyGrid1.Visible = true;


            // Derived from BaseDataSet, GetProperties from inherited cryptic parameter wrapper
            object wrapped = null;
            // Only these four types get a wrapper. Any other object leaves wrapped null, which
            // empties the grid.
            if (DisplayObject is cysafen.BaseDataSet)
                wrapped = new cysafen.RecordSetObjectWrapper(DisplayObject as cysafen.BaseDataSet);
            else if (DisplayObject is cysafen.TimePeriod)
                wrapped = new cysafen.TimePeriodObjectWrapper(DisplayObject as cysafen.TimePeriod);
            else if (DisplayObject is wipdata.WipItem)
                wrapped = new wipdata.WipItemObjectWrapper(DisplayObject as wipdata.WipItem);
            else if (DisplayObject is rptdata.DisplayObject)
                wrapped = new rptdata.RptDisplayObjectWrapper(DisplayObject as rptdata.DisplayObject);

            propertyGrid1.SelectedObject = null;
            propertyGrid1.SelectedObject = wrapped; // DisplayObject
            propertyGrid1.Refresh();

            // The stored collapse state is applied to the items the grid now holds, so it must run
            // after SelectedObject is assigned.
            CheckCollapseGroups();
            // Keeps the notes window on the same object as this grid.
            DisplayNotesProperties();

            // Only the dataset branch can set a help prompt.
            if (!string.IsNullOrEmpty(sHelpPrompt))
                StToaster.ShowInfo("", sHelpPrompt, -1);
        }

        // This is a confusing interface
        // When an update is applied inside the view Properties window, it sets the
        // changed attribute in the database.
        // However, because ultimately the user change is coming from the right side
        // properties drop down box, we want to update the indirectly controlling dock content as well, i.e.
        // set the active record in the dock content to the record being changed here
        // There is a "fire once only" flag, which is set when we know when the change is coming from the record dock contnt
        // and not the Properties window, so then we want to avoid this processing
        private bool bIgnoreNextRefreshDockContents;
        /// <summary>
        /// After an edit, the grid is refreshed and any attached document is flagged so that the
        /// next display pass is skipped. For a recordset document holding a dataset, the change is
        /// recorded against the current user. If the edited record's GUID equals the logged-in user
        /// id (case-insensitive), the stored username is updated and saved. The filter tree or the
        /// whole app is refreshed when the dataset says so. The document is then rebuilt after 100
        /// ms with this record reselected.
        /// </summary>
        private void propertyGrid1_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            // refresh the property list in case the displayed text has changed.
            this.propertyGrid1.Refresh();

            if (this.DockContent != null)
            {
                // Set even when the document is not a recordset, so the next display pass is
                // skipped in either case.
                this.bIgnoreNextRefreshDockContents = true;

                // Update the record in the document window so that indirect referneces
                // such as ErrorNuimber or LocationName, or anything derived from those amalgimated fields reflect in the form
                FormRecordsetDockContent frmrs = (this.DockContent as FormRecordsetDockContent);
                if (frmrs != null)
                {
                    string sNewGuid = "";
                    string sName = "";
                    if(DisplayObject is cysafen.BaseDataSet)
                    {
                        cysafen.BaseDataSet dataset = (DisplayObject as cysafen.BaseDataSet);
                        sNewGuid = dataset.GetGUID();
                        sName = dataset.GetName();
                        dataset.UIActionOnRecordModified(Program.GlobalVars.UserLogin.sUserId);
                        // Example: user id "abc" and GUID "ABC" compare as equal here, so the
                        // saved username becomes the edited record's name.
                        if (Program.GlobalVars.UserLogin != null && string.Compare(Program.GlobalVars.UserLogin.sUserId, sNewGuid, true)==0)
                        {
                            Program.GlobalVars.UserLogin.sUsername = sName;
                            Form1.MainForm.SaveUserLoginToReg();
                        }

                        if (dataset.FilterTreeUpdateRequiredOnRecentChange())
                            Form1.RefreshFilterTree();
                        if (dataset.RestartRequiredOnRecentChange())
                            Globals.RestartAppWithMessageBox();

                        DisplayNotesProperties();
                    }

                    // For objects that are not datasets this stays empty, so the rebuild gets no
                    // record to reselect.
                    frmrs.sSelectGuidAfterRebuild = sNewGuid;
                    frmrs.RebuildOnTimer(nInterval: 100);
                }

            }
        }


        // Display notes properties if applicable
        private void DisplayNotesProperties()
        {
            // Also refresh any associated notes panel
            if (this.Form1 != null && this.Form1.FormViewNotes != null)
            {
                // The notes window gets the same object reference and redraws at once, with no
                // timer of its own.
                this.Form1.FormViewNotes.DisplayObject = this.DisplayObject;
                this.Form1.FormViewNotes.DisplayObjectContent();
            }

        }


        #region Set Object Display Label

        // Handle the image button
        private void ObjectImageButton_Click(object sender, EventArgs e)
        {
            // A click opens the record context menu next to the button.
            DisplayObjectImgageButtonContextMenu();
        }

        private void ObjectImageButton_MouseUp(object sender, MouseEventArgs e)
        {
            DisplayObjectImgageButtonContextMenu();
        }

        // Button reflects truncated string and object image, summarizes primary info.
        void UpdateObjectDisplayControls()
        {
            // With nothing selected, the header keeps its current image and texts.
            if (DisplayObject == null)
                return;

            if (DisplayObject is cysafen.BaseDataSet)
            {
                cysafen.BaseDataSet BaseDataSet = (DisplayObject as cysafen.BaseDataSet);
                // A dataset without a record leaves the header unchanged.
                if (BaseDataSet.HasRecord())
                {
                    string sImageName = BaseDataSet.GetImageName();
                    this.ObjectImageButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(sImageName, 256);
                    this.ObjectTypeLabel.Text = BaseDataSet.GetDisplayName();
                    this.ObjectDescriptionLabel.Text = BaseDataSet.GetDisplayDesc();
                }
            }
            // Each type is checked separately; an object matching more than one type is written by
            // each matching block in turn, and the last one wins.
            if (DisplayObject is cysafen.TimePeriod)
            {
                cysafen.TimePeriod timePeriod = (DisplayObject as cysafen.TimePeriod);
                string sImageName = timePeriod.GetImageName();
                this.ObjectImageButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(sImageName, 256);
                this.ObjectTypeLabel.Text = timePeriod.GetDisplayName();
                this.ObjectDescriptionLabel.Text = timePeriod.GetDisplayDesc();
            }
            if (DisplayObject is wipdata.WipItem)
            {
                wipdata.WipItem item = (DisplayObject as wipdata.WipItem);
                string sImageName = item.GetImageName();
                this.ObjectImageButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(sImageName, 256);
                this.ObjectTypeLabel.Text = item.GetDisplayName();
                this.ObjectDescriptionLabel.Text = item.GetDisplayDesc();
            }
            if (DisplayObject is rptdata.DisplayObject)
            {
                rptdata.DisplayObject item = (DisplayObject as rptdata.DisplayObject);
                string sImageName = item.GetImageName();
                this.ObjectImageButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(sImageName, 256);
                this.ObjectTypeLabel.Text = item.GetDisplayName();
                this.ObjectDescriptionLabel.Text = item.GetDisplayDesc();
            }
        }

        #endregion


        #region Collapse and Expand P/L grid groups

        // Detect selection change of grid item (from a click)
        private void PropertyGrid1_SelectedGridItemChanged(object sender, System.Windows.Forms.SelectedGridItemChangedEventArgs e)
        {
            // Null events or null selections are ignored.
            if (e == null || e.NewSelection is null)
                return;

            // Only a category row triggers a save of which groups are collapsed.
            if (e.NewSelection.GridItemType == System.Windows.Forms.GridItemType.Category)
            {
                SaveCollapsedGroupsToReg();
            }  
        }

        // Accessors/utility

        public string GetCollapseExpandRegKeyName()
        {
            // For example, with sAppInstance "A" and a TimePeriod selected, the full key is
            // "FenmeNex\CollapseExpand\A\ViewProperties\cysafen.TimePeriod". The state is
            // therefore kept per app instance and per item type.
            return "FenmeNex\\CollapseExpand\\" + Form1.sAppInstance + "\\ViewProperties";
        }
        public string GetSelectedItemRegName()
        {
            // With no selection, a fixed name is used, so that state shares one registry key.
            if (DisplayObject is null)
                return "No selection";
            else
                return DisplayObject.GetType().ToString();
        }

        public string GetSelectedItemCollapseExpandRegKeyName()
        {
            // The selected type's full name is appended to the base key, giving one collapse state
            // per object type.
            string sBaseName = GetCollapseExpandRegKeyName();
            string sSelectedItem = GetSelectedItemRegName();
            return sBaseName + "\\" + sSelectedItem;
        }


        // Loads previous state
        public string LoadCollapsedGroupNamesFromReg()
        {
            // Returns the stored list; empty means nothing was saved yet for this type.
            return Globals.GetRegKey(GetSelectedItemCollapseExpandRegKeyName(), "CollapsedGroups");
        }


        // Saves collapsed state
        public void SaveCollapsedGroupsToReg()
        {
            // An empty result is replaced by a marker, so a stored value is never empty. Without
            // it, CheckCollapseGroups would treat an all-expanded choice as first use and collapse
            // the last two groups again.
            string s = Globals.GetCollapsedGroupsFromPropertyGrid(propertyGrid1);
            if (string.IsNullOrEmpty(s))
                s = "No groups collapsed";
            Globals.SetRegKey(GetSelectedItemCollapseExpandRegKeyName(), "CollapsedGroups", s);
        }

        // called when value changed.
        // just check group collapse/expand "bookkeeping" here
        private void CheckCollapseGroups()
        {
            // A non-empty value means the type was seen before: either a group list or the
            // no-groups marker.
            string sCollapsedNames = LoadCollapsedGroupNamesFromReg();
            if (!string.IsNullOrEmpty(sCollapsedNames))
            {
                // Collapse/expand per previous state stored in registry
                Globals.CollapsePropertyGridGroups(propertyGrid1, sCollapsedNames);
            }
            else
            {
                // one time initial state, collapse the last two groups
                // then always store that state.
                Globals.CollapseEndingPropertyGridGroups(propertyGrid1, 2);
                // Saving right away makes every later display of this type take the stored-state
                // branch above.
                SaveCollapsedGroupsToReg();
            }
        }

        #endregion


        #region Dock Content Persist

        // required virtual
        public override string GetXmlPersistType()
        {
            // Fixed identifier returned for XML persistence of this dock window.
            return "FormViewProperties";
        }

        #endregion


        #region Searchable Interface
        // Begin ControlSearch ICanBeSearched interface
        public override bool ShouldAddSearchControl(out System.Windows.Forms.Control NewSearchParent, out bool bAllowSearchControlSendToBack, out int nTempHighlightMilliseconds)
        {
            // The search control goes into the header panel, may be sent to the back, and uses 0
            // ms of temporary highlight.
            NewSearchParent = this.RecordDisplayPanel;
            bAllowSearchControlSendToBack = true;
            nTempHighlightMilliseconds = 0;
            return true;
        }

        // Serch and select in view data grid
        public override void SearchAndSelect(string sText)
        {
            // Matching ignores case and surrounding spaces. For example, " Loc " becomes "loc",
            // which matches a property named "LocationName".
            string sSearch = sText.Trim().ToLower();
            // Category rows have no PropertyDescriptor, so only property rows can match.
            var searchResults = propertyGrid1.EnumerateAllItems().Cast<System.Windows.Forms.GridItem>()
             .Where(r => r != null
                 && r.PropertyDescriptor != null
                 && r.PropertyDescriptor.Name.ToLower().Contains(sSearch)
             ).ToArray();

            if (searchResults != null && searchResults.Count() > 0)
            {
                // Only the first match is selected and focused; the loop breaks after one pass.
                foreach (var gridItem in searchResults)
                {
                    gridItem.Select();
                    propertyGrid1.Focus();
                    break;
                }
            }
        }
        #endregion

        #region Property Explorer Actions

        // Sort changed detected
        void PropertyGrid1_PropertySortChanged(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Stays null unless assigned elsewhere, and Dispose only disposes it when it is set.
        /// </summary>
        System.ComponentModel.IContainer components = null;

        #region base.dock content context menu handlers for form properties

        // show the context menu option via generic GetSelectedObject
        private void DisplayObjectImgageButtonContextMenu()
        {
            // The menu needs a selected object, a main form and an active document.
            if (DisplayObject == null)
                return;
            if (Form1 == null)
                return;

            if (Form1.ActiveDockContent == null)
                return;
            var BaseDataSet = DisplayObject as cysafen.BaseDataSet;
            // Only datasets shown from a recordset document get a menu. The cursor position is
            // converted into the button's client coordinates so the menu opens where the user
            // clicked.
            if (Form1.ActiveDockContent is FormRecordsetDockContent frcdc
               && BaseDataSet != null)
            {
                frcdc.ShowContextMenu(this.ObjectImageButton, this.ObjectImageButton.PointToClient(Cursor.Position), BaseDataSet, new cysafen.AppContext());
            }
        }

        #endregion

        // methods
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on explicit disposal, and only when the container was
            // created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
            {
            propertyGrid1 = new ExtendedPropertyGrid();
            this.RecordDisplayPanel = new System.Windows.Forms.Panel();
            this.ObjectDescriptionLabel = new System.Windows.Forms.Label();
            this.ObjectTypeLabel = new System.Windows.Forms.Label();
            this.ObjectImageButton = new ImageButton();
            this.ErrorLabel = new System.Windows.Forms.TextBox();
            this.RecordDisplayPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // Properties Grid and Record Type, Image, and Description Panel
            // 
            this.propertyGrid1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.propertyGrid1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.propertyGrid1.Location = new System.Drawing.Point(0, 47);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(446, 507);
            this.propertyGrid1.TabIndex = 0;
            this.propertyGrid1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid1_PropertyValueChanged);
            this.RecordDisplayPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.RecordDisplayPanel.BackColor = System.Drawing.Color.AliceBlue;
            this.RecordDisplayPanel.Controls.Add(this.ObjectDescriptionLabel);
            this.RecordDisplayPanel.Controls.Add(this.ObjectTypeLabel);
            this.RecordDisplayPanel.Controls.Add(this.ObjectImageButton);
            this.RecordDisplayPanel.Location = new System.Drawing.Point(0, 0);
            this.RecordDisplayPanel.Name = "RecordDisplayPanel";
            this.RecordDisplayPanel.Size = new System.Drawing.Size(446, 48);
            this.RecordDisplayPanel.TabIndex = 1;
            // 
            // ObjectDescriptionLabel
            // 
            this.ObjectDescriptionLabel.AutoSize = true;
            this.ObjectDescriptionLabel.BackColor = System.Drawing.Color.Transparent;
            this.ObjectDescriptionLabel.ForeColor = System.Drawing.Color.FromArgb(64,64,64);
            this.ObjectDescriptionLabel.Location = new System.Drawing.Point(64, 31);
            this.ObjectDescriptionLabel.Name = "ObjectDescriptionLabel";
            this.ObjectDescriptionLabel.Size = new System.Drawing.Size(225, 13);
            this.ObjectDescriptionLabel.TabIndex = 2;
            this.ObjectDescriptionLabel.Text = "Click an item to view and edit properties below";
            // 
            // ObjectTypeLabel
            // 
            this.ObjectTypeLabel.AutoSize = true;
            this.ObjectTypeLabel.BackColor = System.Drawing.Color.Transparent;
            this.ObjectTypeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ObjectTypeLabel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.ObjectTypeLabel.Location = new System.Drawing.Point(59, 4);
            this.ObjectTypeLabel.Name = "ObjectTypeLabel";
            this.ObjectTypeLabel.Size = new System.Drawing.Size(167, 26);
            this.ObjectTypeLabel.TabIndex = 1;
            this.ObjectTypeLabel.Text = "Edit properties";
            // 
            // ObjectImageButton
            // 
            this.ObjectImageButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ObjectImageButton.FlatAppearance.BorderSize = 0;
            this.ObjectImageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ObjectImageButton.Location = new System.Drawing.Point(13, 4);
            this.ObjectImageButton.Name = "ObjectImageButton";
            this.ObjectImageButton.Size = new System.Drawing.Size(40, 40);
            this.ObjectImageButton.TabIndex = 0;
            this.ObjectImageButton.TabStop = false;
            this.ObjectImageButton.Click += new System.EventHandler(this.ObjectImageButton_Click);
            // 
            // ErrorLabel
            // 
            this.ErrorLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.ErrorLabel.BackColor = System.Drawing.Color.Gray;
            this.ErrorLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ErrorLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ErrorLabel.ForeColor = System.Drawing.Color.White;
            this.ErrorLabel.Location = new System.Drawing.Point(0, 47);
            this.ErrorLabel.Multiline = true;
            this.ErrorLabel.Name = "ErrorLabel";
            this.ErrorLabel.ReadOnly = true;
            this.ErrorLabel.Size = new System.Drawing.Size(446, 60);
            this.ErrorLabel.TabIndex = 2;
            this.ErrorLabel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ErrorLabel.Visible = false;
            // 
            // FormViewProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(446, 554);
            this.Controls.Add(this.ErrorLabel);
            this.Controls.Add(this.RecordDisplayPanel);
            this.Controls.Add(this.propertyGrid1);
            this.Name = "FormViewProperties";
            this.Text = "Properties";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormViewProperties_FormClosed);
            this.Shown += new System.EventHandler(this.FormViewProperties_Shown);
            this.RecordDisplayPanel.ResumeLayout(false);
            this.RecordDisplayPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            }
        #endregion

        /// <summary>
        /// ExtendedPropertyGrid supplies EnumerateAllItems, which SearchAndSelect uses.
        /// </summary>
        private ExtendedPropertyGrid propertyGrid1;
        private System.Windows.Forms.Panel RecordDisplayPanel;
        private System.Windows.Forms.Label ObjectTypeLabel;
        private ImageButton ObjectImageButton;
        private System.Windows.Forms.Label ObjectDescriptionLabel;
        /// <summary>
        /// A read-only multiline text box placed at the same location as the top of the grid. It
        /// replaces the grid when access to a dataset is denied.
        /// </summary>
        private System.Windows.Forms.TextBox ErrorLabel;
    }

}
