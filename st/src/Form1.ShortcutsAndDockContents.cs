/*
 * Routes keyboard shortcuts from the main form either to the active dock content or to fixed tool
 * windows. It also manages the set of docked views: restoring the saved layout, rebuilding views
 * from their XML persist strings, creating a default set of views, and finding open views by
 * description, type, recordset or display options. Startup work waits for a one-shot timer that
 * fires after the form is shown. Most commands forward to ActiveDockContent and do nothing when it
 * is null. Every Find method walks the list from GetAllDockContentWindows and returns the first
 * match, so the order in which that list is gathered decides which view wins when several match.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using WeifenLuo.WinFormsUI.Docking;
using System.Xml.Linq;
using cysafen;
using System.Threading.Tasks;

namespace st
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Keys are compared with ==, so a shortcut matches only when its modifiers match exactly;
        /// Ctrl+Shift+F never reaches the Ctrl+F branch. Returning true marks the key as handled,
        /// so no child control sees it. Falling through to base lets the focused control process
        /// the key normally. The function and Ctrl shortcuts are checked first. A second chain then
        /// handles tab and window-size keys and gives the active content a chance to claim any
        /// remaining key through its menu accelerators.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Handle Barcodes
            if (keyData == Keys.F4)
            {
                // F4 opens the barcode view whichever content is active.
                ShowBarcodeView();
                return true;
            }
            else if (keyData == Keys.F5)
            {
                // F5 asks for a form-level rebuild. It passes the same two arguments as the
                // fallback path in ShowRecordsetContentByRecordType.
                RebuildOnTimer(true, 250);
                return true;
            }
            else if (keyData == (Keys.Control | Keys.Shift | Keys.F))
            {
                // Ctrl+Shift+F goes straight to the filter tool window. The key is consumed even
                // when that window has not been created, in which case nothing happens.
                if (FormViewFilter != null)
                    FormViewFilter.OpenSearchControl();
                return true;
            }
            else if (keyData == (Keys.Control | Keys.Alt | Keys.F))
            {
                // Ctrl+Alt+F does the same for the properties tool window, and is likewise
                // consumed when that window is null.
                if (FormViewProperties != null)
                    FormViewProperties.OpenSearchControl();
                return true;
            }
            else if (keyData == (Keys.Control | Keys.F))
            {
                // Plain Ctrl+F opens the search in whichever content is active, not in a tool
                // window.
                if (ActiveDockContent != null)
                    ActiveDockContent.OpenSearchControl();
                return true;
            }
            else if (keyData == (Keys.Control | Keys.S))
            {
                SaveDocument();
                return true;
            }
            else if (keyData == (Keys.Delete))
            {
                // Delete serves both text editing and deleting records, so the focused control
                // decides which one happens.
                Control focusedControl = Globals.FindFocusedControl(MainForm);
                if (focusedControl != null)
                {
                    // Inside a text box Delete has to reach the control so that it removes
                    // characters; returning base here skips DeleteSelectedContent altogether.
                    if (focusedControl is TextBox || focusedControl is RichTextBox)
                        return base.ProcessCmdKey(ref msg, keyData);
                    // Fall through to DeleteSelectedContent()
                }

                // Reached when no control has focus or the focused control is not a text box, such
                // as a grid; the active content then deletes its selection.
                DeleteSelectedContent();
                return true;
            }
            else if (keyData == (Keys.Control | Keys.P))
            {
                PrintDocument();
                return true;
            }
            else if (keyData == (Keys.Control | Keys.C))
            {
                // Ctrl+C is consumed here in every case, so copying is handled by the active
                // content rather than by the focused control.
                CopySelection();
                return true;
            }
            else if (keyData == (Keys.Control | Keys.V))
            {
                // Unlike Ctrl+C, Ctrl+V is not consumed here. After pasting through the active
                // content, control continues into the second chain. There it matches neither
                // Ctrl+T nor the size keys, so it is offered to the active content's accelerators
                // and, if none claims it, passed to base.ProcessCmdKey.
                PasteSelection();
                // Fall through..
            }

            if (keyData == (Keys.Control | Keys.T))
            {
                // Ctrl+T opens the menu for adding a new tab.
                ShowNewTabMenu();
                return true;
            }
            else if (keyData == (Keys.Control | Keys.F9))
            {
                // Ctrl+F9 and Ctrl+F10 set the main window to fixed pixel sizes: 1280 by 720 here,
                // and 1920 by 1080 below.
                Width = 1280;
                Height = 720;
                return true;
            }
            else if (keyData == (Keys.Control | Keys.F10))
            {
                Width = 1920;
                Height = 1080;
                return true;
            }
            else
            {
                // Any other key is offered to the active content's menu accelerators; only when
                // none claims it does the key reach the base class.
                if (CheckActiveDockContentAccelerator(keyData))
                    return true;
            }

            // Keys not claimed above get the default Form processing.
            return base.ProcessCmdKey(ref msg, keyData);
        }
        /// <summary>
        /// Returns false when no content is active, which lets ProcessCmdKey fall through to base.
        /// Otherwise the result comes from the content's own
        /// CheckProcesstMenuCmdItemByAcceleratorKey, which reports whether keyData belongs to one
        /// of its menu items.
        /// </summary>
        public bool CheckActiveDockContentAccelerator(System.Windows.Forms.Keys keyData)
        {
            if (ActiveDockContent == null)
                return false;

            return ActiveDockContent.CheckProcesstMenuCmdItemByAcceleratorKey(keyData);
        }

        /// <summary>
        /// The document commands below are virtual forwarders. Each one acts on whichever content
        /// is active at the moment of the call and silently does nothing when none is.
        /// </summary>
        public virtual void SaveDocument()
        {
            if (ActiveDockContent != null)
                ActiveDockContent.SaveDocument();
        }
        
        /// <summary>
        /// Reached from the Delete key only after ProcessCmdKey has ruled out a focused TextBox or
        /// RichTextBox.
        /// </summary>
        public virtual void DeleteSelectedContent()
        {
            if (ActiveDockContent != null)
                ActiveDockContent.DeleteSelectedContent();
        }
        /// <summary>
        /// ProcessCmdKey has no shortcut for this command, so it runs only when called directly.
        /// </summary>
        public virtual void SaveAsDocument()
        {
            if (ActiveDockContent != null)
                ActiveDockContent.SaveAsDocument();
        }
        /// <summary>
        /// Ctrl+P lands here; the call on the content is named Print.
        /// </summary>
        public virtual void PrintDocument()
        {
            if (ActiveDockContent != null)
                ActiveDockContent.Print();
        }
        /// <summary>
        /// Ctrl+C lands here in every case.
        /// </summary>
        public virtual void CopySelection()
        {
            if (ActiveDockContent != null)
                ActiveDockContent.CopySelection();
        }
        /// <summary>
        /// Flips one boolean option, named by sProperty, on the active content's display options,
        /// then asks that content to rebuild. Nothing happens when no content is active or when its
        /// options are not RecordsetGridDisplayOptions or a type derived from it.
        /// </summary>
        public void ToggleGridDisplayOption(String sParamKey, String sProperty)
        {
            if (ActiveDockContent == null)
                return;

            // The 'as' cast yields null for any other options type, and that null ends the method
            // on the next line.
            RecordsetGridDisplayOptions RecordsetGridDisplayOptions = ActiveDockContent.DisplayOptions as RecordsetGridDisplayOptions;
            if (RecordsetGridDisplayOptions == null)
                return;

            RecordsetGridDisplayOptions.ToggleBoolPropertyValue(sProperty);
            // The rebuild is scheduled on the content itself, not on the form, so only the active
            // view is rebuilt with the new option value.
            ActiveDockContent.RebuildOnTimer(true, 100);
        }
        /// <summary>
        /// Called from the Ctrl+V branch, which does not return after it.
        /// </summary>
        public virtual void PasteSelection()
        {
            if (ActiveDockContent != null)
                ActiveDockContent.PasteSelection();
        }

        /// <summary>
        /// Each call creates and starts a new timer and stores it in FormShowStartupTimer. The 500
        /// ms interval holds the startup work back until the form has had half a second to appear.
        /// </summary>
        private void StartFormShownTimer()
        {
            FormShowStartupTimer = new System.Windows.Forms.Timer();
            FormShowStartupTimer.Interval = 500;
            FormShowStartupTimer.Tick += new EventHandler(FormShowStartupTimer_Tick);
            FormShowStartupTimer.Start();
        }
        /// <summary>
        /// Runs once because the timer is stopped before any other step. The steps then run in this
        /// fixed order on the UI thread.
        /// </summary>
        private void FormShowStartupTimer_Tick(object sender, EventArgs e)
        {
            FormShowStartupTimer.Stop();
            // Rights-based hiding of ribbon items comes before ribbon images and the reports
            // ribbon are set up.
            HideRibbonItemsByUserRights();
            SetupRibbonImages();
            UpdateTimerStatusRibbonButton();
            LoadAutoRefresh();
            SetupAutoRefreshTimer();
            FillReportsRibbon();
            InitializePageSettings();
            UpdateStatusPanelTextToDefault();
            // The scheduled jobs, license, trial expiration and update timers start only after the
            // ribbon, page settings and status text are in place.
            StartScheduledJobsTimer();
            StartCheckSubscriptionLicensesTimer();
            StartCheckTrialExpirationTimer();
            StartCheckForUpdatesTimer();
            SetupViewDataTypeChangedTimer();
        }
        /// <summary>
        /// Path of the layout that SaveDockContentToFile writes and LoadDockContentFromFile reads
        /// first.
        /// </summary>
        private string GetDockContentsLayoutFilePath()
        {
            string sFilePath = cysafen.Globals.GetUserDocumentsStDirectory(true);
            sFilePath = Path.Combine(sFilePath, "ContentLayout.config");
            return sFilePath;
        }
        /// <summary>
        /// Fallback layout in the same directory. It is read only when the user layout file is
        /// absent, and SaveDockContentToFile never writes it.
        /// </summary>
        private string GetDefaultDockContentsLayoutFilePath()
        {
            string sFilePath = cysafen.Globals.GetUserDocumentsStDirectory(true);
            sFilePath = Path.Combine(sFilePath, "DefaultContentLayout.config");
            return sFilePath;
        }
        /// <summary>
        /// Restores the dock layout through three fallbacks: the user layout file, then the default
        /// layout file, then a freshly built default set. Layout is suspended for the whole
        /// restore, so the form is laid out once at the end rather than after each content is
        /// added.
        /// </summary>
        private void LoadDockContentFromFile()
        {
            SuspendLayout();

            try
            {
                // Both paths are computed up front even though at most one file is loaded.
                string sFilePath = GetDockContentsLayoutFilePath();
                string sDefaultFilePath = GetDefaultDockContentsLayoutFilePath();
                // Only existence is checked here. A file that exists but cannot be read or parsed
                // throws, and the catch below turns that into a message and the default windows.
                if (File.Exists(sFilePath) == true)
                    dockPanel.LoadFromXml(sFilePath, m_deserializeDockContent);
                else
                if (File.Exists(sDefaultFilePath) == true)
                    dockPanel.LoadFromXml(sDefaultFilePath, m_deserializeDockContent);
                else
                    CreateDefaultDockWindows();

                // Guards against a load that succeeds but leaves no panes, no documents and no
                // active content; the default windows are built in that case too.
                if (dockPanel == null || dockPanel.Panes == null ||
                    (dockPanel.Panes.Count == 0 && dockPanel.DocumentsCount == 0 && dockPanel.ActiveContent==null))
                    CreateDefaultDockWindows();

            }
            catch (Exception e2)
            {
                // The message includes the exception text and stack trace. After the user
                // dismisses it, the default windows replace whatever was partly loaded, because
                // CreateDefaultDockWindows starts by closing all views.
                MessageBox.Show("Error: LoadDockContentFromFile\r\n\r\n" + e2.Message + "\r\n\r\n" + e2.StackTrace);
                CreateDefaultDockWindows();
            }

            // Paired with SuspendLayout above. It is also reached after the catch, because the
            // catch does not rethrow.
            ResumeLayout();
        }
        /// <summary>
        /// Writes the current layout to the user layout path, replacing the previous file. Nothing
        /// is saved while bInsufficientLicenses is true, so the last saved layout stays as it was.
        /// </summary>
        private void SaveDockContentToFile()
        {
            if (bInsufficientLicenses == true)
                return;

            string sFilePath = GetDockContentsLayoutFilePath();
            dockPanel.SaveAsXml(sFilePath);
        }
        /// <summary>
        /// Turns one persist string from a saved layout back into a dock content. The string must
        /// parse as XML. Its PersistType attribute selects the class, and the element's own name
        /// plays no part. Returns null when parsing fails or the type is not listed. For example,
        /// an element whose PersistType is "FormReportView" yields a new FormReportView that
        /// rebuilds itself from the whole string.
        /// </summary>
        internal IDockContent GetDockContentFromPersistString(string sPersist)
        {
            XElement XElement = null;

            // Parse errors are caught here; XElement then stays null and the method falls through
            // to return null.
            try
            {
                XElement = XElement.Parse(sPersist);
                string sDataType = XElement.Name.LocalName;
            }
            catch (Exception e)
            {
                string sError = e.Message;
            }

            if (XElement != null)
            {
                // PersistType is the value the switch below branches on.
                string sType = Globals.GetXmlAttributeValue(XElement, "PersistType");
                string sSystemPath = Globals.GetXmlAttributeValue(XElement, "ObjectType");
                string sContentDescription = Globals.GetXmlAttributeValue(XElement, "ContentDescription");
                switch (sType)
                {
                    // The four tool windows are stored in form fields so that shortcuts such as
                    // Ctrl+Shift+F and Ctrl+Alt+F can reach them. They are created fresh and,
                    // unlike the views further down, are not given the persist string. A layout
                    // that holds one of them twice leaves the field pointing at the later
                    // instance.
                    case "FormViewFilter":
                        FormViewFilter = new FormViewFilter(this);
                        // Copies the caption to the tab so the tab shows the same text.
                        FormViewFilter.TabText = FormViewFilter.Text;
                        return FormViewFilter;
                    case ("FormViewProperties"):
                        FormViewProperties = new FormViewProperties(this);
                        return FormViewProperties;
                    case ("FormViewSettings"):
                        FormViewSettings = new FormViewSettings(this);
                        return FormViewSettings;
                    case ("FormViewNotes"):
                        FormViewNotes = new FormViewNotes(this);
                        return FormViewNotes;
                    // Two persist type names restore into the same FormRecordsetGridView class, so
                    // layouts saved under either name load the same way.
                    case "FormRecordsetGridView":
                    case "FormRecordsetDockContent":
                        {
                            // Each document view restores its own state from the full persist
                            // string through BuildContentFromPersistString before being handed
                            // back to the dock panel.
                            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
                            FormRecordsetGridView.BuildContentFromPersistString(sPersist);
                            return FormRecordsetGridView;
                        }
                    case "FormRecordsetCalendarView":
                        {
                            FormRecordsetCalendarView FormRecordsetCalendarView = new FormRecordsetCalendarView(this);
                            FormRecordsetCalendarView.BuildContentFromPersistString(sPersist);
                            return FormRecordsetCalendarView;
                        }
                    // The home view is the only document view that is also kept in a form field,
                    // matching what AddHomeViewToDock does.
                    case "FormHomeView":
                        FormHomeView = new FormHomeView(this);
                        FormHomeView.BuildContentFromPersistString(sPersist);
                        return FormHomeView;
                    case "FormHomeAllViews":
                        {
                            FormHomeAllViews FormHomeAllViews = new FormHomeAllViews(this);
                            FormHomeAllViews.BuildContentFromPersistString(sPersist);
                            return FormHomeAllViews;
                        }
                    case "FormWipGridView":
                        {
                            FormWipGridView FormWipGridView = new FormWipGridView(this);
                            FormWipGridView.BuildContentFromPersistString(sPersist);
                            return FormWipGridView;
                        }
                    case "FormRecordsetChartView":
                        {
                            FormRecordsetChartView FormRecordsetChartView = new FormRecordsetChartView(this);
                            FormRecordsetChartView.BuildContentFromPersistString(sPersist);
                            return FormRecordsetChartView;
                        }
                    case "FormResourceAllocationView":
                        {
                            FormResourceAllocationView FormResourceAllocationView = new FormResourceAllocationView(this);
                            FormResourceAllocationView.BuildContentFromPersistString(sPersist);
                            return FormResourceAllocationView;
                        }
                    case "FormBarcodeScanView":
                        {
                            FormBarcodeScanView FormBarcodeScanView = new FormBarcodeScanView(this);
                            FormBarcodeScanView.BuildContentFromPersistString(sPersist);
                            return FormBarcodeScanView;
                        }
                    case "FormReportView":
                        {
                            FormReportView FormReportView = new FormReportView(this);
                            FormReportView.BuildContentFromPersistString(sPersist);
                            return FormReportView;
                        }
                }
            }

            // Reached for strings that fail to parse and for PersistType values not listed above.
            return null;
        }
        /// <summary>
        /// Replaces whatever is open with the standard set. Four tool windows are added, then Home,
        /// Home (All Views), Timesheet and Time Logs as documents. The home view's custom icons are
        /// cleared through ClearCustomIconsFromReg before any view is added. Home is brought to the
        /// front, or Timesheet if no content described as HOME is found.
        /// </summary>
        private void CreateDefaultDockWindows()
        {
            CloseAllDockViews();
            FormHomeView.ClearCustomIconsFromReg();
            // Set before the tool windows are added, so they open at this width. The dock panel
            // reads a value below 1 as a share of its width, here 15 percent.
            dockPanel.DockLeftPortion = 0.15;
            AddViewFilterToDock();
            AddViewPropertiesToDock();
            AddViewSettingsToDock();
            AddViewNotesToDock();
            AddHomeViewToDock();
            AddHomeAllViewsToDock();
            AddTimesheetViewToDock();
            AddTimelogGridViewToDock();

            // This local hides the form member of the same name, so the view found is only shown
            // and is not stored as the form's active content. The lookup matches, ignoring case,
            // the CONTENTTYPE names that the Add methods assign.
            DockContent ActiveDockContent = FindDockContentByDescription(BaseDataSet.CONTENTTYPE.HOME.ToString());
            if (ActiveDockContent == null)
                ActiveDockContent = FindDockContentByDescription(BaseDataSet.CONTENTTYPE.TIMESHEET.ToString());

            if (ActiveDockContent != null)
                ActiveDockContent.Show();
        }
        #region "FIND CONTENT"
        /// <summary>
        /// Collects every BaseDockContent from the main panel's documents and from the contents
        /// reached through each float window, without duplicates. Contents of any other type are
        /// skipped. Returns an empty list when nothing is open, in which case every Find method
        /// returns null.
        /// </summary>
        ArrayList GetAllDockContentWindows()
        {
            ArrayList DockContentArrayList = new ArrayList();
            // Documents are gathered first, so they come before floating contents and win when
            // several contents match in a Find method.
            foreach (IDockContent Content in dockPanel.DocumentsToArray())
            {
                BaseDockContent AccessTimeDockContent = Content as BaseDockContent;
                if (AccessTimeDockContent != null && DockContentArrayList.IndexOf(AccessTimeDockContent) < 0)
                    DockContentArrayList.Add(AccessTimeDockContent);
            }

            // ToList iterates over a snapshot of the float windows taken at this point.
            foreach (FloatWindow FloatWindow in dockPanel.FloatWindows.ToList())
            {
                // This condition guards only the inner loop. A float window whose panel is missing
                // or has no contents adds nothing.
                if (FloatWindow.DockPanel != null && 
                    FloatWindow.DockPanel.Contents != null && FloatWindow.DockPanel.Contents.Count > 0)
                foreach (IDockContent Content in FloatWindow.DockPanel.Contents)
                {
                    BaseDockContent AccessTimeDockContent = Content as DockContent as BaseDockContent;
                    // The IndexOf check keeps each content listed once, even when it is reached
                    // through several float windows or was already added as a document. IndexOf is
                    // a linear search, so the total cost grows with the square of the number of
                    // open contents.
                    if (AccessTimeDockContent != null && DockContentArrayList.IndexOf(AccessTimeDockContent) < 0)
                        DockContentArrayList.Add(AccessTimeDockContent);
                }
            }
            return DockContentArrayList;
        }
        /// <summary>
        /// Compares sContentDescription ignoring case, so "home" finds the view described as HOME.
        /// Returns the first match in list order, or null.
        /// </summary>
        public BaseDockContent FindDockContentByDescription(String sContentDescription)
        {
            foreach (BaseDockContent BaseDockContent in GetAllDockContentWindows())
            {
                if (String.Compare(BaseDockContent.sContentDescription, sContentDescription, true) == 0)
                    return BaseDockContent;
            }
            return null;
        }
        /// <summary>
        /// Requires the exact runtime type, because GetType is compared with ==; a view of a class
        /// derived from SystemType does not match.
        /// </summary>
        public BaseDockContent FindContentBySystemType(Type SystemType)
        {
            foreach (BaseDockContent BaseDockContent in GetAllDockContentWindows())
            {
                if (BaseDockContent.GetType() == SystemType)
                    return BaseDockContent;
            }
            return null;
        }
        /// <summary>
        /// Matches on the exact runtime type of the view's Recordset, not of the view itself.
        /// Several views can share a recordset type: Timesheet and Time Logs both use TaskSet, for
        /// example. In that case the first one in list order is returned.
        /// </summary>
        public FormRecordsetDockContent FindRecordsetContentByRecordType(Type SystemType)
        {
            foreach (BaseDockContent BaseDockContent in GetAllDockContentWindows())
            {
                FormRecordsetDockContent FormRecordsetDockContent = BaseDockContent as FormRecordsetDockContent;
                if (FormRecordsetDockContent != null && FormRecordsetDockContent.Recordset != null && FormRecordsetDockContent.Recordset.GetType() == SystemType)
                    return FormRecordsetDockContent;
            }
            return null;
        }
        /// <summary>
        /// Identifies the timesheet by its display options rather than its recordset, because it
        /// shares TaskSet with other views. Options of type TimesheetGridDisplayOptions, or of a
        /// type derived from it, match.
        /// </summary>
        public BaseDockContent FindTimesheetView()
        {
            foreach (BaseDockContent BaseDockContent in GetAllDockContentWindows())
            {
                if (BaseDockContent.DisplayOptions != null && BaseDockContent.DisplayOptions as TimesheetGridDisplayOptions != null)
                    return BaseDockContent;
            }
            return null;
        }
        /// <summary>
        /// Brings up the recordset view for SystemType and passes sSelectRecordId along so that
        /// record can be selected. There are three outcomes. An open view is shown and returned.
        /// With no open view and no CreateViewDelegate, a form-level rebuild is queued to select
        /// the record, and null is returned. Otherwise the delegate creates the view, which is then
        /// looked up again and returned, or null if the delegate made no view of that type.
        /// </summary>
        public FormRecordsetDockContent ShowRecordsetContentByRecordType(Type SystemType, Action CreateViewDelegate, String sSelectRecordId, bool bRefreshView)
        {
            FormRecordsetDockContent RecordsetDockContent = FindRecordsetContentByRecordType(SystemType);
            if (RecordsetDockContent != null)
            {
                // An existing view receives the id as its recently added record. A newly created
                // view receives it as sSelectGuidAfterRebuild further down instead.
                RecordsetDockContent.sUIActionRecentlyAddedRecordId = sSelectRecordId;
                RecordsetDockContent.Show();
                // Rebuilds only on request; with bRefreshView false the view is brought forward
                // unchanged.
                if (bRefreshView == true)
                    RecordsetDockContent.RebuildOnTimer(true, 100);
                return RecordsetDockContent;
            }

            if (CreateViewDelegate == null)
            {
                if (RecordsetDockContent == null)
                {
                    // Both selection hints are stored on the form before the rebuild is queued, so
                    // the rebuild can pick them up.
                    SetSelectGuidAfterRebuild(sSelectRecordId);
                    SetSelectUIActionRecentlyAddedRecordAfterRebuild(sSelectRecordId);
                    RebuildOnTimer(true, 250);
                }
                return null;
            }
            
            // The delegate is expected to add a view whose Recordset has type SystemType; nothing
            // checks what it actually creates.
            CreateViewDelegate();

            // The delegate returns nothing, so the new view has to be found again by its recordset
            // type.
            RecordsetDockContent = FindRecordsetContentByRecordType(SystemType);
            if (RecordsetDockContent != null)
            {
                RecordsetDockContent.sSelectGuidAfterRebuild = sSelectRecordId;
                if (bRefreshView == true)
                    RecordsetDockContent.RebuildOnTimer(true, 100);
                return RecordsetDockContent;
            }
            return null;
        }
        /// <summary>
        /// Matches a WIP grid whose WipGridDisplayOptions has nWipGroup equal to the enum's integer
        /// value. Views with any other options type are skipped, and the first match wins.
        /// </summary>
        public FormWipGridView FindWipViewByGroupType(wipdata.WipData.WIP_GROUP nGroupType)
        {
            foreach (BaseDockContent BaseDockContent in GetAllDockContentWindows())
            {
                FormWipGridView FormWipGridView = BaseDockContent as FormWipGridView;
                if (FormWipGridView != null && FormWipGridView.DisplayOptions != null && 
                    FormWipGridView.DisplayOptions as wipdata.WipGridDisplayOptions !=null &&
                    ((wipdata.WipGridDisplayOptions)FormWipGridView.DisplayOptions).nWipGroup == (int)nGroupType)
                    return FormWipGridView;
            }
            return null;
        }
        /// <summary>
        /// Same pattern for resource allocation views, comparing nViewType with the integer value
        /// of nViewType.
        /// </summary>
        public FormResourceAllocationView FindResourceAllocationViewByType(radata.RaData.VIEWTYPE nViewType)
        {
            foreach (BaseDockContent BaseDockContent in GetAllDockContentWindows())
            {
                FormResourceAllocationView FormResourceAllocationView = BaseDockContent as FormResourceAllocationView;
                if (FormResourceAllocationView != null && FormResourceAllocationView.DisplayOptions != null && 
                    FormResourceAllocationView.DisplayOptions as radata.ResourceAllocationDisplayOptions != null &&
                    ((radata.ResourceAllocationDisplayOptions)FormResourceAllocationView.DisplayOptions).nViewType == (int)nViewType)
                    return FormResourceAllocationView;
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Asks every content gathered by GetAllDockContentWindows to delete its own stored
        /// settings; contents outside that list are not touched.
        /// </summary>
        private void DeleteContentRegSettings()
        {
            foreach (BaseDockContent BaseDockContent in GetAllDockContentWindows())
            {
                BaseDockContent.DeleteContentRegSettings();
            }
        }

        #region "ADD DEFAULT DOCK CONTENTS"
        /// <summary>
        /// Each Add method below builds one document view. It attaches a recordset and display
        /// options, and sets sContentDescription to a CONTENTTYPE name that
        /// FindDockContentByDescription can match. It then sets caption and tab text and limits
        /// DockAreas to Document and Float, so the view can be tabbed or floated but not docked to
        /// a side. Finally it shows the view as a document in dockPanel.
        /// </summary>
        private FormHomeView AddHomeViewToDock()
        {
            // Unlike the other Add methods, this one also stores the view in the FormHomeView
            // field and returns it.
            FormHomeView = new FormHomeView(this);
            // No recordset is attached here; the home view gets RecordsetDisplayOptions alone.
            FormHomeView.DisplayOptions = new RecordsetDisplayOptions(Program.GlobalVars);
            FormHomeView.sContentDescription = BaseDataSet.CONTENTTYPE.HOME.ToString();
            FormHomeView.Text = "Home";
            FormHomeView.TabText = "Home";
            FormHomeView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormHomeView.Show(dockPanel, DockState.Document);
            return FormHomeView;
        }
        private void AddHomeAllViewsToDock()
        {
            // Gets plain BaseDisplayOptions and no recordset, and it is not kept in a form field.
            FormHomeAllViews FormHomeAllViews = new FormHomeAllViews(this);
            FormHomeAllViews.DisplayOptions = new BaseDisplayOptions(Program.GlobalVars);
            FormHomeAllViews.sContentDescription = BaseDataSet.CONTENTTYPE.HOMEALLVIEWS.ToString();
            FormHomeAllViews.Text = "Home (All Views)";
            FormHomeAllViews.TabText = "Home (All Views)";
            FormHomeAllViews.DockAreas = DockAreas.Document | DockAreas.Float;
            FormHomeAllViews.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// Shares ProjectTaskSet with the project task calendar, so
        /// FindRecordsetContentByRecordType returns whichever of the two comes first in list order.
        /// </summary>
        private void AddProjectTaskGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new ProjectTaskSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.PROJTASKGRID.ToString();
            FormRecordsetGridView.Text = "Project Tasks";
            FormRecordsetGridView.TabText = "Project Tasks";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Timesheet and Time Logs both use TaskSet. Only the TimesheetGridDisplayOptions set here
        /// tells them apart, which is what FindTimesheetView relies on.
        /// </summary>
        private void AddTimesheetViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new TaskSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new TimesheetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.TIMESHEET.ToString();
            FormRecordsetGridView.Text = "Timesheet";
            FormRecordsetGridView.TabText = "Timesheet";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Added by CreateDefaultDockWindows right after the timesheet. It uses the same TaskSet
        /// recordset but ordinary grid options.
        /// </summary>
        private void AddTimelogGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new TaskSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.TIMELOGGRID.ToString();
            FormRecordsetGridView.Text = "Time Logs";
            FormRecordsetGridView.TabText = "Time Logs";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Calendar views pair their recordset with RecordsetCalendarDisplayOptions instead of grid
        /// options.
        /// </summary>
        private void AddProjectTaskCalendarViewToDock()
        {
            FormRecordsetCalendarView FormRecordsetCalendarView = new FormRecordsetCalendarView(this);
            FormRecordsetCalendarView.Recordset = new ProjectTaskSet(Program.GlobalVars);
            FormRecordsetCalendarView.DisplayOptions = new RecordsetCalendarDisplayOptions(Program.GlobalVars);
            FormRecordsetCalendarView.sContentDescription = BaseDataSet.CONTENTTYPE.PROJTASKCALENDAR.ToString();
            FormRecordsetCalendarView.Text = "Project Task Calendar";
            FormRecordsetCalendarView.TabText = "Project Task Calendar";
            FormRecordsetCalendarView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetCalendarView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Another TaskSet view, alongside the timesheet, the time log grid and the time log chart.
        /// </summary>
        private void AddTimelogCalendarViewToDock()
        {
            FormRecordsetCalendarView FormRecordsetCalendarView = new FormRecordsetCalendarView(this);
            FormRecordsetCalendarView.Recordset = new TaskSet(Program.GlobalVars);
            FormRecordsetCalendarView.DisplayOptions = new RecordsetCalendarDisplayOptions(Program.GlobalVars);
            FormRecordsetCalendarView.sContentDescription = BaseDataSet.CONTENTTYPE.TIMELOGCALENDAR.ToString();
            FormRecordsetCalendarView.Text = "Time Log Calendar";
            FormRecordsetCalendarView.TabText = "Time Log Calendar";
            FormRecordsetCalendarView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetCalendarView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Chart views use RecordsetChartDisplayOptions; this one is another view over TaskSet.
        /// </summary>
        private void AddTimelogChartViewToDock()
        {
            FormRecordsetChartView FormRecordsetChartView = new FormRecordsetChartView(this);
            FormRecordsetChartView.Recordset = new TaskSet(Program.GlobalVars);
            FormRecordsetChartView.DisplayOptions = new RecordsetChartDisplayOptions(Program.GlobalVars);
            FormRecordsetChartView.sContentDescription = BaseDataSet.CONTENTTYPE.TIMELOGCHART.ToString();
            FormRecordsetChartView.Text = "Time Log Chart";
            FormRecordsetChartView.TabText = "Time Log Chart";
            FormRecordsetChartView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetChartView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Expense grid, calendar and chart all use ExpenseSet, so a recordset-type lookup for
        /// ExpenseSet returns the first of them in list order.
        /// </summary>
        private void AddExpenseGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new ExpenseSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.EXPENSEGRID.ToString();
            FormRecordsetGridView.Text = "Expenses";
            FormRecordsetGridView.TabText = "Expenses";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Calendar form of the ExpenseSet views, with calendar display options.
        /// </summary>
        private void AddExpenseCalendarViewToDock()
        {
            FormRecordsetCalendarView FormRecordsetCalendarView = new FormRecordsetCalendarView(this);
            FormRecordsetCalendarView.Recordset = new ExpenseSet(Program.GlobalVars);
            FormRecordsetCalendarView.DisplayOptions = new RecordsetCalendarDisplayOptions(Program.GlobalVars);
            FormRecordsetCalendarView.sContentDescription = BaseDataSet.CONTENTTYPE.EXPENSECALENDAR.ToString();
            FormRecordsetCalendarView.Text = "Expenses Calendar";
            FormRecordsetCalendarView.TabText = "Expenses Calendar";
            FormRecordsetCalendarView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetCalendarView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Chart form of the ExpenseSet views; its description is EXPENSECHART.
        /// </summary>
        private void AddExpenseChartViewToDock()
        {
            FormRecordsetChartView FormRecordsetChartView = new FormRecordsetChartView(this);
            FormRecordsetChartView.Recordset = new ExpenseSet(Program.GlobalVars);
            FormRecordsetChartView.DisplayOptions = new RecordsetChartDisplayOptions(Program.GlobalVars);
            FormRecordsetChartView.sContentDescription = BaseDataSet.CONTENTTYPE.EXPENSECHART.ToString();
            FormRecordsetChartView.Text = "Expense Chart";
            FormRecordsetChartView.TabText = "Expense Chart";
            FormRecordsetChartView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetChartView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over ExpenseTemplateSet, described as EXPENSETEMPLATEGRID.
        /// </summary>
        private void AddExpenseTemplateGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new ExpenseTemplateSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.EXPENSETEMPLATEGRID.ToString();
            FormRecordsetGridView.Text = "Expense Templates";
            FormRecordsetGridView.TabText = "Expense Templates";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over ExpenseAccountSet; its description is EXPENSEACCNTGRID, which differs from its
        /// caption.
        /// </summary>
        private void AddExpenseAccountGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new ExpenseAccountSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.EXPENSEACCNTGRID.ToString();
            FormRecordsetGridView.Text = "Expense Accounts";
            FormRecordsetGridView.TabText = "Expense Accounts";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over ExpenseTypeSet, described as EXPENSETYPEGRID.
        /// </summary>
        private void AddExpenseTypeGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new ExpenseTypeSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.EXPENSETYPEGRID.ToString();
            FormRecordsetGridView.Text = "Expense Types";
            FormRecordsetGridView.TabText = "Expense Types";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over ExpenseTripSet, described as EXPENSETRIPGRID.
        /// </summary>
        private void AddExpenseTripGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new ExpenseTripSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.EXPENSETRIPGRID.ToString();
            FormRecordsetGridView.Text = "Expense Trips";
            FormRecordsetGridView.TabText = "Expense Trips";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over UserSet, captioned Users.
        /// </summary>
        private void AddUsersGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new UserSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.USERSGRID.ToString();
            FormRecordsetGridView.Text = "Users";
            FormRecordsetGridView.TabText = "Users";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Shares ProjectSet with the project revenue chart, so a lookup by that recordset type
        /// returns whichever comes first.
        /// </summary>
        private void AddProjectsGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new ProjectSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.PROJECTSGRID.ToString();
            FormRecordsetGridView.Text = "Projects";
            FormRecordsetGridView.TabText = "Projects";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Chart over ProjectSet with chart options; description PROJECTREVENUECHART.
        /// </summary>
        private void AddProjectRevenueChartViewToDock()
        {
            FormRecordsetChartView FormRecordsetChartView = new FormRecordsetChartView(this);
            FormRecordsetChartView.Recordset = new ProjectSet(Program.GlobalVars);
            FormRecordsetChartView.DisplayOptions = new RecordsetChartDisplayOptions(Program.GlobalVars);
            FormRecordsetChartView.sContentDescription = BaseDataSet.CONTENTTYPE.PROJECTREVENUECHART.ToString();
            FormRecordsetChartView.Text = "Project Revenue";
            FormRecordsetChartView.TabText = "Project Revenue";
            FormRecordsetChartView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetChartView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over SubprojectSet, described as SUBPROJECTSGRID.
        /// </summary>
        private void AddSubprojectsGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new SubprojectSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.SUBPROJECTSGRID.ToString();
            FormRecordsetGridView.Text = "Subprojects";
            FormRecordsetGridView.TabText = "Subprojects";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over ClientSet, described as CLIENTSGRID.
        /// </summary>
        private void AddClientsGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new ClientSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.CLIENTSGRID.ToString();
            FormRecordsetGridView.Text = "Clients";
            FormRecordsetGridView.TabText = "Clients";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over CategorySet, described as CATEGORIESGRID.
        /// </summary>
        private void AddCategoriesGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new CategorySet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.CATEGORIESGRID.ToString();
            FormRecordsetGridView.Text = "Categories";
            FormRecordsetGridView.TabText = "Categories";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over DockLayoutsSet, captioned Layouts.
        /// </summary>
        private void AddDockLayoutsGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new DockLayoutsSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.DOCKLAYOUTSGRID.ToString();
            FormRecordsetGridView.Text = "Layouts";
            FormRecordsetGridView.TabText = "Layouts";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over FileLibrarySet; its description is FILELIBGRID.
        /// </summary>
        private void AddFileLibraryGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new FileLibrarySet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.FILELIBGRID.ToString();
            FormRecordsetGridView.Text = "File Library";
            FormRecordsetGridView.TabText = "File Library";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over InventorySet, described as INVENTORYGRID.
        /// </summary>
        private void AddInventoryGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new InventorySet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.INVENTORYGRID.ToString();
            FormRecordsetGridView.Text = "Inventory";
            FormRecordsetGridView.TabText = "Inventory";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Time off grid, calendar and chart all use TimeOffSet, so a lookup by that recordset type
        /// returns the first of them found.
        /// </summary>
        private void AddTimeOffGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new TimeOffSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.TIMEOFFGRID.ToString();
            FormRecordsetGridView.Text = "Time Off";
            FormRecordsetGridView.TabText = "Time Off";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Calendar form of the TimeOffSet views.
        /// </summary>
        private void AddTimeOffCalendarViewToDock()
        {
            FormRecordsetCalendarView FormRecordsetCalendarView = new FormRecordsetCalendarView(this);
            FormRecordsetCalendarView.Recordset = new TimeOffSet(Program.GlobalVars);
            FormRecordsetCalendarView.DisplayOptions = new RecordsetCalendarDisplayOptions(Program.GlobalVars);
            FormRecordsetCalendarView.sContentDescription = BaseDataSet.CONTENTTYPE.TIMEOFFCALENDAR.ToString();
            FormRecordsetCalendarView.Text = "Time Off Calendar";
            FormRecordsetCalendarView.TabText = "Time Off Calendar";
            FormRecordsetCalendarView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetCalendarView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Chart form of the TimeOffSet views, described as TIMEOFFCHART.
        /// </summary>
        private void AddTimeOffChartViewToDock()
        {
            FormRecordsetChartView FormRecordsetChartView = new FormRecordsetChartView(this);
            FormRecordsetChartView.Recordset = new TimeOffSet(Program.GlobalVars);
            FormRecordsetChartView.DisplayOptions = new RecordsetChartDisplayOptions(Program.GlobalVars);
            FormRecordsetChartView.sContentDescription = BaseDataSet.CONTENTTYPE.TIMEOFFCHART.ToString();
            FormRecordsetChartView.Text = "Time Off Chart";
            FormRecordsetChartView.TabText = "Time Off Chart";
            FormRecordsetChartView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetChartView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over TimeOffReasonSet, described as TIMEOFFREASONGRID.
        /// </summary>
        private void AddTimeOffReasonsGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new TimeOffReasonSet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.TIMEOFFREASONGRID.ToString();
            FormRecordsetGridView.Text = "Time Off Reasons";
            FormRecordsetGridView.TabText = "Time Off Reasons";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        /// <summary>
        /// Grid over TimeOffPolicySet, described as TIMEOFFPOLICYGRID.
        /// </summary>
        private void AddTimeOffPoliciesGridViewToDock()
        {
            FormRecordsetGridView FormRecordsetGridView = new FormRecordsetGridView(this);
            FormRecordsetGridView.Recordset = new TimeOffPolicySet(Program.GlobalVars);
            FormRecordsetGridView.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordsetGridView.sContentDescription = BaseDataSet.CONTENTTYPE.TIMEOFFPOLICYGRID.ToString();
            FormRecordsetGridView.Text = "Time Off Policies";
            FormRecordsetGridView.TabText = "Time Off Policies";
            FormRecordsetGridView.DockAreas = DockAreas.Document | DockAreas.Float;
            FormRecordsetGridView.Show(dockPanel, DockState.Document);
        }
        #endregion
    }
}
