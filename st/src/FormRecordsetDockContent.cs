/*
 * Shows one recordset in a docked window with a toolbar for refresh, new, delete, an options menu
 * and a filter popup, and keeps the view's filter and display options under registry keys built
 * from sContentDescription and Form1.sAppInstance. The Shown handler sets the icon, loads the
 * stored display options and filter, attaches the DisplayOptions change handler and schedules the
 * first rebuild, in that order. Context menus are built from MenuCmdItem trees supplied by the
 * selected record or by Recordset, and every menu click, paste follow-up and delete button press
 * goes through ProcessMenuCmd. State shared across these paths includes Recordset, DisplayOptions,
 * PopupFilterForm and sSelectGuidAfterRebuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Xml.Linq;
using cysafen;
using AppContext = cysafen.AppContext;

namespace st
{
    public partial class FormRecordsetDockContent : BaseDockContent
    {
        /// <summary>
        /// Grid rows searched by GetRowIndexById through a column named GUID; it starts empty, so
        /// lookups return -1 until rows are added.
        /// </summary>
        public DataTable GridDataTable = new DataTable();
        /// <summary>
        /// Recordset type this view lists; null until set by a caller or by
        /// BuildContentFromPersistString, and then the icon, filter choices, New button type and
        /// non-record menu items all fall back or stay empty.
        /// </summary>
        public BaseDataSet Recordset;
        /// <summary>
        /// Maps a grid row and column to a record when the grid is right-clicked.
        /// </summary>
        public DataGridViewHandler DataGridViewHandler = new DataGridViewHandler();
        /// <summary>
        /// Only filter popup of this view; set by OpenFilterPopupForm and set back to null when
        /// that popup closes.
        /// </summary>
        private FormViewFilter PopupFilterForm;

        /// <summary>
        /// Builds the controls only; Form1 stays unset, so code that reads Form1 needs the other
        /// constructor or an assignment after this one.
        /// </summary>
        public FormRecordsetDockContent()
        {
            this.InitializeComponent();


        }

        /// <summary>
        /// Main constructor: creates the controls, gives the toolbar buttons images in place of
        /// text and links record selection to the main form.
        /// </summary>
        public FormRecordsetDockContent(Form1 Form)
        {
            // Assigned first because the event subscription at the end of this constructor reads
            // Form1.
            this.Form1 = Form;

            this.InitializeComponent();

            // Toolbar buttons get 24 pixel images; the filter button gets 16, matching its 16 by
            // 16 size set in InitializeComponent.
            this.RefreshButton.Image = Images.GetImageByPreferredSizeStatic(Images.REFRESH, 24);
            this.NewContentButton.Image = Images.GetImageByPreferredSizeStatic(Images.ADD, 24);
            this.DeleteContentButton.Image = Images.GetImageByPreferredSizeStatic(Images.DELETE, 24);
            this.OptionsMenuButton.Image = Images.GetImageByPreferredSizeStatic(Images.OPTTIONSMENU, 24);
            this.FilterButton.Image = Images.GetImageByPreferredSizeStatic(Images.FILTER, 16);


            // Clearing Text leaves each button showing only its image.
            this.RefreshButton.Text = "";
            this.NewContentButton.Text = "";
            this.DeleteContentButton.Text = "";
            this.OptionsMenuButton.Text = "";
            this.FilterButton.Text = "";

            this.RefreshButton.bDrawBackgroundOnPaint = false;
            this.NewContentButton.bDrawBackgroundOnPaint = false;
            this.DeleteContentButton.bDrawBackgroundOnPaint = false;
            this.OptionsMenuButton.bDrawBackgroundOnPaint = false;
            this.FilterButton.bDrawBackgroundOnPaint = false;

            // TimeSpan(0, 2, 0) is 0 hours, 2 minutes and 0 seconds, so the New button glows for
            // two minutes.
            this.NewContentButton.StartContinuousGlow(new TimeSpan(0, 2, 0));

            // Removing before adding leaves exactly one subscription even if the handler was
            // already attached, so a selection change never reaches the main form's handler twice.
            this.SelectedRecordChanged -= Form1.DockContent_SelectedRecordChanged;
            this.SelectedRecordChanged += Form1.DockContent_SelectedRecordChanged;
        }

        /// <summary>
        /// Runs when the window is first shown; the loads happen before AddEventHandlers, so any
        /// PropertyChanged raised while loading does not reach DisplayOptions_PropertyChanged,
        /// which would rebuild and write the options straight back.
        /// </summary>
        private void FormRecordsetDockContent_Shown(object sender, EventArgs e)
        {
            this.SetIconFromRecordsetType();

            // The working icon is turned on here before the scheduled rebuild runs.
            this.ShowWorkingIcon(true);

            this.LoadDisplayOptionsFromReg();

            this.LoadFilterFromReg();
            this.UpdateFilterLabels();

            this.AddEventHandlers();

            // The grid is filled by a deferred rebuild with a delay of 100 rather than inside the
            // Shown event.
            this.RebuildOnTimer(false, 100);


        }

        /// <summary>
        /// Called when the view becomes active: asks whether any record type this recordset depends
        /// on changed since LastRebuild, and if so schedules a rebuild with a delay of 1000;
        /// nothing happens when Recordset is null.
        /// </summary>
        public override void OnActivated()
        {
            if (Recordset != null)
            {
                // A fresh BaseDataSet serves only to run the change query, so Recordset itself is
                // not touched.
                BaseDataSet RecordsetTemp = new BaseDataSet(Program.GlobalVars);

                var Types = Recordset.GetInterestedTypes();

                if (RecordsetTemp.HasRecordTypeChangesSince(Types, LastRebuild))
                {
                    RebuildOnTimer(true, 1000);
                }
            }
        }

        private void FormRecordsetDockContent_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void FormRecordsetDockContent_Resize(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Changes the window icon only when an image named by the recordset's sImageName exists;
        /// otherwise, or with no Recordset, the current icon stays.
        /// </summary>
        public void SetIconFromRecordsetType()
        {
            if (this.Recordset != null)
            {
                if (Images.GetImageStatic(this.Recordset.sImageName) != null)
                {
                    this.Icon = Images.GetImageStaticAsIcon(this.Recordset.sImageName);
                }
            }
        }

        /// <summary>
        /// Applies one filter value, refreshes the filter labels, rebuilds the grid, highlights the
        /// filter status control and stores the filter; it does nothing at all when DisplayOptions
        /// is null.
        /// </summary>
        public override void FilterItem(string sName, string sType, string sFilter)
        {
            if (DisplayOptions != null)
            {
                DisplayOptions.SetFilterValue(sType, sFilter);
                this.UpdateFilterLabels();
                this.Rebuild(true);
                Form1.MainForm.ShowGlowingRectangleOnTimer(filterStatusUserControl1);
                this.SaveFilterToReg();
            }
        }





        /// <summary>
        /// Returns the filter choices of one filter type from Recordset, or null when there is no
        /// Recordset, so callers must handle null.
        /// </summary>
        public override List<TreeListItem> GetFilterChoices(string sType, int nShowActive)
        {
            if (Recordset != null)
            {
                return Recordset.GetFilterChoices(sType, nShowActive);
            }

            return null;
        }

        /// <summary>
        /// Returns the whole filter choice tree from Recordset, or null when there is no Recordset.
        /// </summary>
        public override List<TreeListItem> GetFilterChoices(int nShowActive)
        {
            if (this.Recordset != null)
            {
                return Recordset.BuildFilterTreeList(nShowActive);
            }

            return null;
        }

        /// <summary>
        /// Sets a filter value on the options object passed in rather than on this view's
        /// DisplayOptions; a null options object is ignored.
        /// </summary>
        private void FilterGridOptions(IDockContent SenderDockContent, RecordsetGridDisplayOptions RecordsetGridDisplayOptions, string sName, string sType, string sFilter)
        {
            if (RecordsetGridDisplayOptions == null)
            {
                return;
            }

            RecordsetGridDisplayOptions.SetFilterValue(sType, sFilter);
        }

        /// <summary>
        /// Reads the stored filter from the same key path SaveFilterToReg writes, so views with the
        /// same sContentDescription in the same app instance share one stored filter.
        /// </summary>
        public override void LoadFilterFromReg()
        {
            if (DisplayOptions == null)
            {
                return;
            }

            // Literal path segment, identical in SaveFilterToReg, so load and save address the
            // same key.
            var dateKey = "1";

            // For sContentDescription "Tasks" and sAppInstance "A" the key ends in
            // Filter\Tasks\1\A and the value name is "Filter".
            string FilterPersistString = Globals.GetRegKey("FenmeNex\\Filter\\" + this.sContentDescription + "\\" + dateKey + "\\" + this.Form1.sAppInstance, "Filter");
            // The stored string is handed as is to DisplayOptions, which rebuilds its filter from
            // it.
            DisplayOptions.BuildFilterFromPersistString(FilterPersistString);
        }

        /// <summary>
        /// Writes the current filter string of DisplayOptions under the key LoadFilterFromReg
        /// reads; nothing is written when DisplayOptions is null.
        /// </summary>
        public override void SaveFilterToReg()
        {
            if (DisplayOptions == null)
            {
                return;
            }

            var dateKey = "1";
            var sFilter = DisplayOptions.GetFilterPersistString();

            Globals.SetRegKey("FenmeNex\\Filter\\" + this.sContentDescription + "\\" + dateKey + "\\" + this.Form1.sAppInstance, "Filter", sFilter);
        }


        /// <summary>
        /// The status control is pointed at this view before Rebuild, so it shows this view's
        /// filters.
        /// </summary>
        public override void UpdateFilterLabels()
        {
            filterStatusUserControl1.DockContent = this;
            filterStatusUserControl1.Rebuild();
        }

        /// <summary>
        /// Type name written for layout persistence; it equals the class name.
        /// </summary>
        public override string GetXmlPersistType()
        {
            return "FormRecordsetDockContent";
        }

        /// <summary>
        /// Adds a Properties child holding RecordsetType, the full type name of Recordset, or an
        /// empty string when there is none.
        /// </summary>
        public override XElement ToXmlElement()
        {
            XElement At = base.ToXmlElement();

            XElement x = new XElement("Properties");

            x.Add(new XAttribute("RecordsetType", this.Recordset != null ? this.Recordset.GetType().ToString() : ""));

            At.Add(x);

            return At;
        }

        /// <summary>
        /// Reads the attributes of the element passed in, not of its children, so it expects the
        /// Properties element that ToXmlElement adds; attributes other than RecordsetType are
        /// ignored.
        /// </summary>
        public override void BuildContentFromPersistString(XElement xmlElement)
        {

            foreach (XAttribute a in xmlElement.Attributes())
            {
                string Name = a.Name.LocalName;
                string Value = a.Value;

                switch (Name)
                {
                    case "RecordsetType":
                        // The type name is turned into an object by
                        // Globals.CreateObjectFromTypeWithGlobalVars; an empty name or a type that
                        // is not a BaseDataSet leaves Recordset unchanged.
                        Object o = cysafen.Globals.CreateObjectFromTypeWithGlobalVars(Value, Program.GlobalVars);

                        if (o != null && o is BaseDataSet)
                        {
                            this.Recordset = (BaseDataSet)o;
                        }

                        // Runs whether or not a recordset was created, so the icon follows
                        // whatever Recordset now holds.
                        this.SetIconFromRecordsetType();
                        break;
                }
            }
        }

        #region

        /// <summary>
        /// Reads the Properties element SaveDisplayOptionsToReg writes, from the same key and value name.
        /// </summary>
        private void LoadDisplayOptionsFromReg()
        {
            // The key path includes Form1.sAppInstance, so without Form1 nothing is read.
            if (this.Form1 == null)
            {
                return;
            }

            // Same path layout as the filter key but under Display, with the value name "Display
            // options".
            string sXml = Globals.GetRegKey("FenmeNex\\Display\\" + this.sContentDescription + "\\" + "1" + "\\" + this.Form1.sAppInstance, "Display options");

            // Nothing stored, or an empty string saved while DisplayOptions was null, leaves the
            // current display options as they are.
            if (string.IsNullOrEmpty(sXml))
            {
                return;
            }


            // Malformed XML or a failure while applying it is caught so showing the view goes on;
            // nothing is reported to the user.
            try
            {
                XElement xElement = XElement.Parse(sXml);

                if (this.DisplayOptions != null)
                {
                    this.DisplayOptions.BuildPropertiesFromXElement(xElement);
                }
            }
            catch (Exception Ex)
            {
                string sMessage = Ex.Message;

            }

        }

        /// <summary>
        /// Writes the display options as a persist string; with no DisplayOptions it writes an
        /// empty string, which LoadDisplayOptionsFromReg then treats as nothing stored.
        /// </summary>
        private void SaveDisplayOptionsToReg()
        {
            String sPropertiesPersistString = "";

            if (this.DisplayOptions != null)
            {
                sPropertiesPersistString = this.DisplayOptions.GetPropertiesPersistString();
            }


            Globals.SetRegKey("FenmeNex\\Display\\" + this.sContentDescription + "\\" + "1" + "\\" + this.Form1.sAppInstance, "Display options", sPropertiesPersistString);
        }

        /// <summary>
        /// Any display option change rebuilds the grid and stores the options; the view settings
        /// panel is refreshed only when this view is the main form's active dock content.
        /// </summary>
        private void DisplayOptions_PropertyChanged(object sender, DisplayOptionsPropertyChangedEventArgs e)
        {
            this.Rebuild(true);

            SaveDisplayOptionsToReg();

            if (this.Form1 != null)
            {
                if (this.Form1.FormViewSettings != null)
                {
                    if (this.Form1.ActiveDockContent == this)
                    {
                        this.Form1.FormViewSettings.RefreshDockContent(this);
                    }
                }
            }
        }

        /// <summary>
        /// Each call adds one more subscription to PropertyChanged; the Shown handler makes the
        /// call here, and derived views may add their own handlers by overriding.
        /// </summary>
        public virtual void AddEventHandlers()
        {
            if (DisplayOptions != null)
            {
                DisplayOptions.PropertyChanged += DisplayOptions_PropertyChanged;
            }
        }

        #endregion

        /// <summary>
        /// Reloads the grid from the database.
        /// </summary>
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            Rebuild(true);
        }

        /// <summary>
        /// Opens an editor for a new record of the same type as Recordset, or a TaskSet when the
        /// view has no Recordset.
        /// </summary>
        private void NewContentButton_Click(object sender, EventArgs e)
        {
            var nRecordsetType = typeof(TaskSet);

            if (this.Recordset != null)
            {
                nRecordsetType = this.Recordset.GetType();
            }

            this.Form1.OpenRecordsetEditorByType(nRecordsetType);
        }

        private void DeleteContentButton_Click(object sender, EventArgs e)
        {
            ProcessDeleteButtonClick();
        }

        /// <summary>
        /// Shows the same menu as a right-click, for the current selection; the cursor position is
        /// made relative to the options button, and ShowContextMenu places the menu relative to
        /// that button because it is the sender.
        /// </summary>
        private void OptionsMenuButton_Click(object sender, EventArgs e)
        {
            AppContext AppContext = new AppContext();
            AppContext.SelectedRecordsets = this.GetSelectedRecordsets();

            BaseDataSet SelectableDataSet = this.GetSelectedRecord();

            Point ptMenuClientLocation = OptionsMenuButton.PointToClient(Cursor.Position);

            this.ShowContextMenu(sender, ptMenuClientLocation, SelectableDataSet, AppContext);
        }

        /// <summary>
        /// The modal flag is read before the field is cleared; only a modal popup refreshes the
        /// labels and stores the filter on closing.
        /// </summary>
        private void PopupFilterForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool bModal = false;

            if (this.PopupFilterForm != null)
            {
                bModal = this.PopupFilterForm.bDisplayAsModal;
            }

            // Cleared so the next OpenFilterPopupForm creates a new popup.
            this.PopupFilterForm = null;

            if (bModal)
            {
                this.UpdateFilterLabels();
                this.SaveFilterToReg();
            }
        }

        /// <summary>
        /// Opens the non-modal popup, then moves it below and to the right of the filter button: at
        /// (156, 7) with size 16 by 16 the point becomes (172, 23), then (172, 33), then screen
        /// coordinates.
        /// </summary>
        private void FilterButton_Click(object sender, EventArgs e)
        {
            this.OpenFilterPopupForm(false, "");

            Point pt = FilterButton.Location;
            pt.Offset(FilterButton.Width, FilterButton.Height);
            pt.Offset(0, 10);

            // Location of a separate form is in screen coordinates, so the client point is
            // converted first.
            pt = this.PointToScreen(pt);

            PopupFilterForm.Location = pt;
            PopupFilterForm.Width = 400;
        }

        /// <summary>
        /// True only while a popup exists and was opened as modal.
        /// </summary>
        public bool IsFilterModalPopupOpen()
        {
            return (this.PopupFilterForm != null && this.PopupFilterForm.bDisplayAsModal);
        }

        /// <summary>
        /// Reuses an existing popup or creates one owned by the main form; in modal mode ShowDialog
        /// blocks until it closes, and by then PopupFilterForm_FormClosing has set PopupFilterForm
        /// to null, so callers may only use the field afterwards in non-modal mode.
        /// </summary>
        protected void OpenFilterPopupForm(bool bModal, string sOkButtonText)
        {
            if (PopupFilterForm == null)
            {
                PopupFilterForm = new FormViewFilter(Form1.MainForm);
            }

            PopupFilterForm.bDisplayAsPopup = true;
            PopupFilterForm.bDisplayAsModal = bModal;

            PopupFilterForm.FormClosing += PopupFilterForm_FormClosing;

            PopupFilterForm.MinimizeBox = false;
            PopupFilterForm.MaximizeBox = false;

            if (bModal)
            {
                // The OK button text is set only for modal use.
                PopupFilterForm.sOkButtonText = sOkButtonText;

                PopupFilterForm.ShowDialog();
            }
            else
            {
                PopupFilterForm.Show();
            }
        }

        /// <summary>
        /// Returns the position in GridDataTable.Rows of the first row whose GUID column equals
        /// sGuid, or -1 when there is no table, no rows or no match.
        /// </summary>
        public virtual int GetRowIndexById(string sGuid)
        {
            if (GridDataTable == null)
            {
                return -1;
            }

            if (GridDataTable.Rows == null)
            {
                return -1;
            }

            if (GridDataTable.Rows.Count == 0)
            {
                return -1;
            }

            // Single quotes are doubled for the filter expression, so "a'b" becomes GUID = 'a''b';
            // a null id becomes an empty string and matches no row with a non-empty GUID.
            var foundRows = GridDataTable.Select("GUID = '" + (sGuid ?? "").Replace("'", "''") + "'");

            if (foundRows == null || foundRows.Length == 0)
            {
                return -1;
            }

            return GridDataTable.Rows.IndexOf(foundRows[0]);
        }

        /// <summary>
        /// Needs a selected record and a command named Delete, in any case and at any menu depth,
        /// for that selection; several selected records go to the bulk delete path, one goes
        /// through the found command in ProcessMenuCmd.
        /// </summary>
        public virtual void ProcessDeleteButtonClick()
        {
            if (this.GetSelectedRecord() == null)
            {
                StToaster.ShowInfo("Selected Item", "Select an item before clicking this button.\r\n\r\nOr, right-click an item for a context menu.", 7000);
                return;
            }

            // The lookup also decides if this content supports deleting at all, even when several
            // records are selected.
            var MenuCmdItem = this.FindContextMenuCmdItem("Delete");

            if (MenuCmdItem == null)
            {
                MessageBox.Show("This content does not have a 'Delete' command.\r\n\r\nCheck the right-click context menu or command button.");
                return;
            }

            var SelectedRecordsets = this.GetSelectedRecordsets();

            if (SelectedRecordsets != null && SelectedRecordsets.Count > 1)
            {
                DeleteMultipleSelectedRecords();
            }
            else
            {
                ProcessMenuCmd(MenuCmdItem);
            }
        }

        /// <summary>
        /// Triggers the delete button's click, so keyboard or menu deletes follow the same path as
        /// a button press.
        /// </summary>
        public override void DeleteSelectedContent()
        {
            DeleteContentButton.PerformClick();
        }

        /// <summary>
        /// Deletes all selected records after two confirmations, a Yes/No box stating the count,
        /// for example "delete all 3 records", then Globals.PromptDoubleVerifyDelete with "YES";
        /// declining either, or having no selection, changes nothing.
        /// </summary>
        public void DeleteMultipleSelectedRecords()
        {
            var SelectedRecordsets = this.GetSelectedRecordsets();

            if (SelectedRecordsets == null)
            {
                return;
            }

            if (SelectedRecordsets.Count == 0)
            {
                return;
            }

            if (MessageBox.Show(string.Format("Are you sure you wish to delete all {0} records?\r\n\r\nThis cannot be undone.", SelectedRecordsets.Count), "", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            if (!Globals.PromptDoubleVerifyDelete("Delete Multiple Records",
                    "Delete multiple records?",
                    "YES"))
            {
                return;
            }

            BaseDataSet.DeleteMultipleRecords(SelectedRecordsets);

            // The grid is reloaded by a deferred rebuild after the delete.
            this.RebuildOnTimer(true, 100);
        }

        /// <summary>
        /// Adds the selected records as CSV under the custom recordset format; nothing is added
        /// when the conversion gives an empty string.
        /// </summary>
        public override void AddClipboardFormats(DataObject ClipboardDataObject)
        {
            if (ClipboardDataObject == null)
            {
                return;
            }

            string s = BaseDataSet.ConvertRecordsetsToCsv(this.GetSelectedRecordsets());

            if (!string.IsNullOrEmpty(s))
            {
                ClipboardDataObject.SetData(BaseDataSet.PASTE_FMT_RECORDSETCSV, s);
            }
        }

        /// <summary>
        /// Pastes recordset CSV into the selected record, or into Recordset when nothing is
        /// selected; other clipboard content is ignored, and any failure is shown with its stack
        /// trace.
        /// </summary>
        public override void PasteSelection()
        {
            var Recordset = this.Recordset;
            var SelectedRecordset = this.GetSelectedRecord();

            if (SelectedRecordset != null)
            {
                Recordset = SelectedRecordset;
            }

            if (Recordset == null)
            {
                return;
            }

            List<String> SelectedGuids = null;
            MenuCmdItem PostProcessMenuCmdItem = null;

            try
            {
                if (Clipboard.ContainsData(BaseDataSet.PASTE_FMT_RECORDSETCSV))
                {
                    string s = (string)Clipboard.GetData(BaseDataSet.PASTE_FMT_RECORDSETCSV);

                    if (!string.IsNullOrEmpty(s))
                    {
                        // The paste reports the GUIDs of the records to select afterwards and an
                        // optional follow-up command.
                        Recordset.Paste(BaseDataSet.PASTE_FMT_RECORDSETCSV, s, out SelectedGuids, out PostProcessMenuCmdItem);
                    }

                    if (SelectedGuids != null && SelectedGuids.Count > 0)
                    {
                        // Stored so the pasted records are selected once the scheduled rebuild has
                        // run.
                        this.SelectGuidsAfterRebuild = SelectedGuids;
                    }

                    if (PostProcessMenuCmdItem != null)
                    {
                        // The follow-up command runs before the rebuild is scheduled.
                        this.ProcessMenuCmd(PostProcessMenuCmdItem);
                    }

                    PostProcessMenuCmdItem = null;

                    this.RebuildOnTimer(true, 100);
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message + Ex.StackTrace);
            }
        }

        /// <summary>
        /// Acts only on data cells: header and blank area clicks have a negative row or column
        /// index; the grid rows must be bound through DataRowView for the cast to work.
        /// </summary>
        public void DataGridView1_MouseDoubleClick(DataGridView DataGridView1, DataTable GridDataTable, MouseEventArgs e)
        {
            Point p = e.Location;

            DataGridView.HitTestInfo hitTestInfo = DataGridView1.HitTest(e.X, e.Y);

            bool bIsHeadingType = (hitTestInfo.Type == DataGridViewHitTestType.ColumnHeader);

            if (hitTestInfo.RowIndex >= 0 && hitTestInfo.ColumnIndex >= 0)
            {
                DataGridViewRow dgRow = DataGridView1.Rows[hitTestInfo.RowIndex];
                DataGridViewCell gridCell = DataGridView1[hitTestInfo.ColumnIndex, hitTestInfo.RowIndex];

                DataRow row = ((DataRowView)dgRow.DataBoundItem).Row;

                var SelectableDataSet = new BaseDataSet(Program.GlobalVars);
                // The bound DataRow is turned into its record, whose GUID is then selected while
                // the properties panel is shown and highlighted.
                BaseDataSet Recordset = SelectableDataSet.GetRecordSetFromDataRow(row);

                if (Recordset != null)
                {
                    Form1.ShowProperties();

                    SelectRecordById(Recordset.GetGUID());

                    Form1.MainForm.ShowGlowingRectangleOnTimer(Form1.FormViewProperties);
                }
            }
        }

        /// <summary>
        /// Header clicks are ignored; any other click opens a menu, and when no record is found for
        /// the clicked cell, or the lookup throws, the record is null and ShowContextMenu falls
        /// back to the non-record menu.
        /// </summary>
        public void DataGridView1_MouseRightClick(DataGridView DataGridView1, DataTable GridDataTable, MouseEventArgs e)
        {
            Point p = e.Location;

            DataGridView.HitTestInfo hitTestInfo = DataGridView1.HitTest(e.X, e.Y);

            // Do not handle right click on header
            if (hitTestInfo.Type == DataGridViewHitTestType.ColumnHeader)
            {
                return;
            }

            AppContext AppContext = new AppContext();
            AppContext.SelectedRecordsets = this.GetSelectedRecordsets();

            BaseDataSet SelectableDataSet = null;

            if (hitTestInfo.RowIndex >= 0 && hitTestInfo.ColumnIndex >= 0)
            {
                try
                {
                    SelectableDataSet = this.DataGridViewHandler.GetRecordFromRowCol(hitTestInfo.RowIndex, hitTestInfo.ColumnIndex);
                }
                catch
                {

                }
            }

            this.ShowContextMenu(DataGridView1, e.Location, SelectableDataSet, AppContext);
        }

        /// <summary>
        /// Builds the record menu when a record is given, otherwise the non-record menu of
        /// Recordset; with neither an empty strip is shown at the point relative to the sender
        /// control.
        /// </summary>
        public void ShowContextMenu(object sender, Point ptMenuClientLocation, BaseDataSet SelectedItemRecordset, AppContext AppContext)
        {
            System.Windows.Forms.ContextMenuStrip ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

            if (SelectedItemRecordset != null)
            {
                List<MenuCmdItem> Items = SelectedItemRecordset.GetSingleRecordMenuCmdItems(SelectedItemRecordset, AppContext);

                // Each insert goes to the front of the list, so the go-to-time-period items end up
                // above the timesheet items, each group followed by a separator.
                this.CheckInsertTimesheetContextMenuItems(Items);
                this.CheckInsertGoTimePeriodsContextMenuItems(Items);

                this.AddToContextMenuStrip(ContextMenuStrip, SelectedItemRecordset, Items);
            }
            else if (this.Recordset != null)
            {
                List<MenuCmdItem> Items = this.Recordset.GetNonRecordMenuCmdItems(AppContext);

                // Resource allocation views replace the recordset's menu with project task items.
                if (this is FormResourceAllocationView)
                {
                    ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(this.Recordset.GlobalVars);
                    Items = ProjectTaskSet.GetResourceAllocationMenuCmdItems(AppContext);
                }

                this.CheckInsertTimesheetContextMenuItems(Items);
                this.CheckInsertGoTimePeriodsContextMenuItems(Items);

                this.AddToContextMenuStrip(ContextMenuStrip, this.Recordset, Items);
            }

            Control ControlSender = sender as Control;

            ContextMenuStrip.Show(ControlSender, new Point(ptMenuClientLocation.X, ptMenuClientLocation.Y));
        }

        /// <summary>
        /// Returns the same record or non-record items as the context menu, without the inserted
        /// timesheet and time period items or the resource allocation swap; null when there is
        /// neither a selection nor a Recordset.
        /// </summary>
        public override List<MenuCmdItem> GetContextMenuItems()
        {
            BaseDataSet SelectableDataSet = this.GetSelectedRecord();

            AppContext AppContext = new AppContext();
            AppContext.SelectedRecordsets = this.GetSelectedRecordsets();

            if (SelectableDataSet != null)
            {
                return SelectableDataSet.GetSingleRecordMenuCmdItems(SelectableDataSet, AppContext);
            }
            else
            {
                if (this.Recordset != null)
                {
                    return this.Recordset.GetNonRecordMenuCmdItems(AppContext);
                }
            }

            return null;
        }

        /// <summary>
        /// Adds each item with ContextMenuEventHandler and the MenuCmdItem as Tag, so a click can
        /// find its command; items with children get a drop-down filled by the ToolStripMenuItem
        /// overload, recursively.
        /// </summary>
        public void AddToContextMenuStrip(System.Windows.Forms.ContextMenuStrip ContextMenuStrip, BaseDataSet Recordset, List<MenuCmdItem> Items)
        {
            if (ContextMenuStrip == null)
            {
                return;
            }

            if (Items == null)
            {
                return;
            }

            foreach (var Item in Items)
            {
                // On a context menu Add creates a ToolStripSeparator for the text "-", which is
                // why the next lines check for ToolStripMenuItem before setting Checked.
                System.Windows.Forms.ToolStripItem ToolStripItem = ContextMenuStrip.Items.Add(Item.Text, Item.Image, new EventHandler(this.ContextMenuEventHandler));

                ToolStripItem.Tag = Item;

                if (ToolStripItem is ToolStripMenuItem)
                {
                    ToolStripMenuItem MenuItem = ToolStripItem as ToolStripMenuItem;
                    MenuItem.Checked = Item.Checked;
                }

                if (Item.Items != null && Item.Items.Count > 0)
                {
                    System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem = ToolStripItem as System.Windows.Forms.ToolStripMenuItem;

                    this.AddToContextMenuStrip(ToolStripMenuItem, Recordset, Item.Items);
                }

            }
        }

        /// <summary>
        /// Same as the list overload for a single item; a null strip or item adds nothing.
        /// </summary>
        public void AddToContextMenuStrip(System.Windows.Forms.ContextMenuStrip ContextMenuStrip, BaseDataSet Recordset, MenuCmdItem Item)
        {
            if (ContextMenuStrip == null)
            {
                return;
            }

            if (Item == null)
            {
                return;
            }

            System.Windows.Forms.ToolStripItem ToolStripItem = ContextMenuStrip.Items.Add(Item.Text, Item.Image, new EventHandler(this.ContextMenuEventHandler));

            ToolStripItem.Tag = Item;

            if (ToolStripItem is ToolStripMenuItem)
            {
                ToolStripMenuItem MenuItem = ToolStripItem as ToolStripMenuItem;
                MenuItem.Checked = Item.Checked;
            }

            if (Item.Items != null && Item.Items.Count > 0)
            {
                System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem = ToolStripItem as System.Windows.Forms.ToolStripMenuItem;

                this.AddToContextMenuStrip(ToolStripMenuItem, Recordset, Item.Items);
            }
        }

        /// <summary>
        /// Fills the drop-down of one menu item, recursing for deeper children; a null parent or
        /// list adds nothing.
        /// </summary>
        public void AddToContextMenuStrip(System.Windows.Forms.ToolStripMenuItem AddToToolStripItem, BaseDataSet Recordset, List<MenuCmdItem> Items)
        {
            if (AddToToolStripItem == null)
            {
                return;
            }

            if (Items == null)
            {
                return;
            }

            foreach (var Item in Items)
            {
                System.Windows.Forms.ToolStripItem ToolStripItem = AddToToolStripItem.DropDownItems.Add(Item.Text, Item.Image, new EventHandler(this.ContextMenuEventHandler));
                ToolStripItem.Tag = Item;

                ToolStripMenuItem ToolStripMenuItem = ToolStripItem as ToolStripMenuItem;
                if (ToolStripMenuItem != null)
                {
                    ToolStripMenuItem.Checked = Item.Checked;
                }

                if (Item.Items != null && Item.Items.Count > 0)
                {
                    System.Windows.Forms.ToolStripMenuItem NextToolStripItem = ToolStripItem as System.Windows.Forms.ToolStripMenuItem;

                    this.AddToContextMenuStrip(NextToolStripItem, Recordset, Item.Items);
                }
            }
        }

        /// <summary>
        /// Only timesheet views get timesheet items; they are placed at the front of Items with a
        /// trailing separator, so Items must be non-null whenever such items exist.
        /// </summary>
        private void CheckInsertTimesheetContextMenuItems(List<MenuCmdItem> Items)
        {
            if (DisplayOptions == null)
            {
                return;
            }

            if (!(DisplayOptions is TimesheetGridDisplayOptions))
            {
                return;
            }

            TaskSet TaskSet = new TaskSet(Program.GlobalVars);

            List<MenuCmdItem> TimesheetItems = TaskSet.GetTimesheetMenuCmdItems(DisplayOptions as TimesheetGridDisplayOptions);

            if (TimesheetItems != null)
            {
                if (TimesheetItems.Count > 0)
                {
                    // Add a blank row as a separator
                    TimesheetItems.Add(new MenuCmdItem("-", "", null, null, null, null));
                    Items.InsertRange(0, TimesheetItems);
                }
            }
        }

        /// <summary>
        /// Puts time period navigation items at the front of Items with a trailing separator
        /// whenever DisplayOptions gives any.
        /// </summary>
        private void CheckInsertGoTimePeriodsContextMenuItems(List<MenuCmdItem> Items)
        {
            if (DisplayOptions == null)
            {
                return;
            }

            BaseDataSet BaseDataSet = new BaseDataSet(Program.GlobalVars);

            List<MenuCmdItem> GoTimePeriodsItems = BaseDataSet.GetGoTimePeriodsMenuCmdItems(DisplayOptions);

            if (GoTimePeriodsItems != null)
            {
                if (GoTimePeriodsItems.Count > 0)
                {
                    // Add a blank row as a separator
                    GoTimePeriodsItems.Add(new MenuCmdItem("-", "", null, null, null, null));
                    Items.InsertRange(0, GoTimePeriodsItems);
                }
            }
        }

        /// <summary>
        /// A click whose Tag is not a MenuCmdItem passes null, which ProcessMenuCmd ignores.
        /// </summary>
        public void ContextMenuEventHandler(object sender, EventArgs e)
        {
            ToolStripItem ToolStripItem = sender as ToolStripItem;

            if (ToolStripItem == null)
            {
                return;
            }

            MenuCmdItem MenuCmdItem = ToolStripItem.Tag as MenuCmdItem;

            ProcessMenuCmd(MenuCmdItem);
        }

        /// <summary>
        /// Handles a command in a fixed order: new object type, named action on Form1, new window,
        /// direct file open and DockLayoutsSet restore each act and return early without a rebuild;
        /// other commands run on TargetRecordset or a sender object, then set the selection and
        /// rebuild.
        /// </summary>
        public override void ProcessMenuCmd(MenuCmdItem MenuCmdItem)
        {
            if (MenuCmdItem == null)
            {
                return;
            }

            string sNewRecordId = "";
            string sPreMenuSelectedGuid = "";

            MenuCmdItem PostProcessMenuCmdItem = null;

            AppContext AppContext = new AppContext();
            AppContext.SelectedRecordsets = this.GetSelectedRecordsets();

            // Set when the first prompt already ran without a TargetRecordset, so the sender
            // object branch does not prompt again.
            bool bSkipFirstPromptContextMenu = false;

            if (MenuCmdItem.nCreateNewObjectType != null)
            {
                // The sender record is selected on the main form before the editor opens.
                this.Form1.SelectRecord(MenuCmdItem.SenderRecordset);
                this.Form1.OpenRecordsetEditorByType(MenuCmdItem.nCreateNewObjectType);
                return;
            }

            if (!string.IsNullOrEmpty(MenuCmdItem.PerformMenuAction))
            {
                this.Form1.SelectRecord(MenuCmdItem.SenderRecordset);
                // Globals.InvokeMethod is given Form1, the action name text and its parameters.
                Globals.InvokeMethod(this.Form1, MenuCmdItem.PerformMenuAction, MenuCmdItem.PerformMenuActionParameters);
                return;
            }

            // Opens another grid view only if the current user may access the target recordset's
            // properties; otherwise the reason in err is shown as a warning.
            if (MenuCmdItem.NewWindowInfo != null)
            {
                string err = "";
                bool bAccess = (new BaseDataSet(Program.GlobalVars)).UIActionAccessToRecordsetProperties(MenuCmdItem.NewWindowInfo.Recordset, out err);

                if (bAccess)
                {
                    this.Form1.AddNewGridViewToDock(
                        MenuCmdItem.NewWindowInfo.Recordset,
                        MenuCmdItem.NewWindowInfo.DisplayOptionsOptions,
                        MenuCmdItem.NewWindowInfo.sTitle,
                        MenuCmdItem.NewWindowInfo.sContentDescription);
                }
                else
                {
                    StToaster.ShowWarning("User Rights", err);
                }

                return;
            }

            // Files without bProcessCmdBeforeOpen open at once without running a command; a failed
            // start shows the message and the path.
            if (MenuCmdItem.OpenFileInfo != null && !MenuCmdItem.OpenFileInfo.bProcessCmdBeforeOpen)
            {
                try
                {
                    System.Diagnostics.Process.Start(MenuCmdItem.OpenFileInfo.sPathname);
                }
                catch (Exception Ex)
                {
                    MessageBox.Show(Ex.Message + "\r\n\r\n" + MenuCmdItem.OpenFileInfo.sPathname);
                }
                return;
            }

            if (MenuCmdItem.TargetRecordset != null)
            {
                string err = "";
                bool bAccess = (new BaseDataSet(Program.GlobalVars)).UIActionAccessToRecordsetProperties(MenuCmdItem.TargetRecordset, out err);

                if (!bAccess)
                {
                    StToaster.ShowWarning("User Rights", err);
                    return;
                }

                cysafen.DockLayoutsSet DockLayoutsSet = MenuCmdItem.TargetRecordset as cysafen.DockLayoutsSet;

                if (DockLayoutsSet != null)
                {
                    // Restore and load commands on saved layouts restore either one tab or a whole
                    // layout by GUID, depending on how the layout was saved.
                    if (MenuCmdItem.Text == "Restore Tab" ||
                        MenuCmdItem.Text == "Load Layout")
                    {
                        if (DockLayoutsSet.IsSingleTabSave())
                        {
                            this.Form1.RestoreSavedTabByGuid(DockLayoutsSet.GetGUID());
                        }
                        else
                        {
                            this.Form1.RestoreDockLayoutByGuid(DockLayoutsSet.GetGUID(), DockLayoutsSet.GetName());
                        }
                        return;
                    }
                }

                if (!Globals.PromptContextMenu(MenuCmdItem))
                {
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                // Prompt text is captured before the command runs; if PerformMenuItem changes it,
                // for example from empty to a result message, the prompt is shown again
                // afterwards.
                string sPrompt = MenuCmdItem.Prompt != null ? MenuCmdItem.Prompt.sPrompt : "";

                // Remembered so selection can come back to the target record after the rebuild.
                sPreMenuSelectedGuid = MenuCmdItem.TargetRecordset.GetGUID();

                // Gives the record this view's display options before the command runs.
                MenuCmdItem.TargetRecordset.PerformOperationsDisplayOptions = this.DisplayOptions;

                MenuCmdItem.TargetRecordset.PerformMenuItem(MenuCmdItem.Text, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);

                if ((MenuCmdItem.Prompt != null ? MenuCmdItem.Prompt.sPrompt : "") != sPrompt)
                {
                    Globals.PromptContextMenu(MenuCmdItem);
                }

                Globals.ShowMenuCmdToast(MenuCmdItem);

                // Files with bProcessCmdBeforeOpen open only after the command has run.
                if (MenuCmdItem.OpenFileInfo != null && MenuCmdItem.OpenFileInfo.bProcessCmdBeforeOpen)
                {
                    try
                    {
                        System.Diagnostics.Process.Start(MenuCmdItem.OpenFileInfo.sPathname);
                    }
                    catch (Exception Ex)
                    {
                        MessageBox.Show(Ex.Message + "\r\n\r\n" + MenuCmdItem.OpenFileInfo.sPathname);
                    }
                }

                // A follow-up command different from this one runs recursively; the local is
                // cleared first, and a command naming itself as follow-up is not run twice.
                if (PostProcessMenuCmdItem != null && PostProcessMenuCmdItem != MenuCmdItem)
                {
                    var PostMenuCmdItemTemp = PostProcessMenuCmdItem;
                    PostProcessMenuCmdItem = null;

                    this.ProcessMenuCmd(PostMenuCmdItemTemp);
                }
            }
            else
            {
                bSkipFirstPromptContextMenu = true;

                if (!Globals.PromptContextMenu(MenuCmdItem))
                {
                    return;
                }
            }

            if (MenuCmdItem.Text == "Project Assistant")
            {
                FormAssistant.ShowProjectAssistant();
            }

            // A new record id different from the pre-menu GUID is selected after the rebuild;
            // otherwise the pre-menu GUID is, so pre-menu "A" with new "B" gives "B", and new "A"
            // or "" gives "A".
            this.sSelectGuidAfterRebuild = "";

            if (!string.IsNullOrEmpty(sNewRecordId) && sNewRecordId != sPreMenuSelectedGuid)
            {
                this.sSelectGuidAfterRebuild = sNewRecordId;
            }

            if (string.IsNullOrEmpty(this.sSelectGuidAfterRebuild))
            {
                this.sSelectGuidAfterRebuild = sPreMenuSelectedGuid;
            }

            // Properties shows the panel; a target that is not a row in this grid is displayed
            // directly and the selection is cleared before SelectRecordById runs.
            if (MenuCmdItem.Text == "Properties")
            {
                this.Form1.ShowProperties();

                if (MenuCmdItem.TargetRecordset != null)
                {
                    if (this.GetRowIndexById(MenuCmdItem.TargetRecordset.GetGUID()) < 0)
                    {
                        this.sSelectGuidAfterRebuild = "";
                        this.Form1.FormViewProperties.DisplayProperties(MenuCmdItem.TargetRecordset);
                    }
                }

                this.SelectRecordById(this.sSelectGuidAfterRebuild);

                Form1.MainForm.ShowGlowingRectangleOnTimer(this.Form1.FormViewProperties);
            }
            else
            {
                if (MenuCmdItem != null)
                {
                    // Commands with a sender object or a report path go to
                    // ProcessMenuCmdSenderObject; selection was already set above, so an id
                    // returned here only goes to sUIActionRecentlyAddedRecordId.
                    if (MenuCmdItem.SenderObject != null || !string.IsNullOrEmpty(MenuCmdItem.TargetReportPath))
                    {
                        if (!bSkipFirstPromptContextMenu && !Globals.PromptContextMenu(MenuCmdItem))
                        {
                            return;
                        }

                        Cursor.Current = Cursors.WaitCursor;

                        string sError = "";

                        string sPrompt = MenuCmdItem.Prompt != null ? MenuCmdItem.Prompt.sPrompt : "";

                        this.ProcessMenuCmdSenderObject(MenuCmdItem, out sNewRecordId, out PostProcessMenuCmdItem, out sError);

                        string sPromptAfter = MenuCmdItem.Prompt != null ? MenuCmdItem.Prompt.sPrompt : "";

                        if (!string.IsNullOrEmpty(sNewRecordId))
                        {
                            this.sUIActionRecentlyAddedRecordId = sNewRecordId;
                        }

                        // Same prompt comparison as in the TargetRecordset branch: a changed
                        // prompt is shown again.
                        if (sPromptAfter != sPrompt)
                        {
                            Globals.PromptContextMenu(MenuCmdItem);
                        }

                        Globals.ShowMenuCmdToast(MenuCmdItem);

                        if (MenuCmdItem.OpenFileInfo != null && MenuCmdItem.OpenFileInfo.bProcessCmdBeforeOpen)
                        {
                            try
                            {
                                System.Diagnostics.Process.Start(MenuCmdItem.OpenFileInfo.sPathname);
                            }
                            catch (Exception Ex)
                            {
                                MessageBox.Show(Ex.Message + "\r\n\r\n" + MenuCmdItem.OpenFileInfo.sPathname);
                            }
                        }
                    }
                }
            }

            // Every command that reaches this point ends with a rebuild, which applies
            // sSelectGuidAfterRebuild.
            this.Rebuild(true);
        }

        //sNewRecordId = the new or updated record id
        public virtual void ProcessMenuCmdSenderObject(MenuCmdItem MenuCmdItem, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem, out string sError)
        {
            // Here the outputs are only reset to empty or null; derived views override this to
            // handle their sender objects.
            sNewRecordId = "";
            PostProcessMenuCmdItem = null;
            sError = "";
        }

        /// <summary>
        /// Builds the same list the context menu would show for the current selection, with a null
        /// AppContext and without the resource allocation swap, then searches it by name.
        /// </summary>
        public MenuCmdItem FindContextMenuCmdItem(string sFindName)
        {
            BaseDataSet SelectableDataSet = this.GetSelectedRecord();

            List<MenuCmdItem> Items = null;

            if (SelectableDataSet != null)
            {
                Items = SelectableDataSet.GetSingleRecordMenuCmdItems(SelectableDataSet, null);

                this.CheckInsertTimesheetContextMenuItems(Items);
                this.CheckInsertGoTimePeriodsContextMenuItems(Items);
            }
            else
            {
                if (this.Recordset != null)
                {
                    Items = this.Recordset.GetNonRecordMenuCmdItems(null);

                    this.CheckInsertTimesheetContextMenuItems(Items);
                    this.CheckInsertGoTimePeriodsContextMenuItems(Items);
                }
            }

            if (Items == null)
            {
                return null;
            }

            return this.FindMenuCmdItem(Items, sFindName);
        }

        /// <summary>
        /// Checks every item on one level before descending, so a match at the top level wins over
        /// a nested one; comparison ignores case, so "delete" finds "Delete", and children are then
        /// searched depth first in list order.
        /// </summary>
        private MenuCmdItem FindMenuCmdItem(List<MenuCmdItem> MenuItems, string sFindName)
        {
            if (MenuItems == null)
            {
                return null;
            }

            //First search on this level
            foreach (MenuCmdItem Item in MenuItems)
            {
                if (string.Compare(sFindName, Item.Text, true) == 0)
                {
                    return Item;
                }
            }

            //Search next level down
            foreach (MenuCmdItem Item in MenuItems)
            {
                if (Item.Items != null)
                {
                    MenuCmdItem ChildMatch = this.FindMenuCmdItem(Item.Items, sFindName);

                    if (ChildMatch != null)
                    {
                        return ChildMatch;
                    }
                }

            }

            return null;
        }

    }
}
