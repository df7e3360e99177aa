/*
 * Saves and restores the set of open document tabs as rows of DockLayoutsSet, where layout type 0
 * holds a whole tab layout and type 1 holds a single tab. It also defines ScheduledJob, which runs
 * a named Form1 method on a BackgroundWorker at a repeating period. Saves serialize the tabs to
 * JSON and go through SaveDockLayoutAs, which either overwrites a visible row with the same type
 * and name or inserts a new row. Restores parse the row's "Tabs" list and hand each entry to
 * RestoreTabEntry. ActiveDockLayoutGuid and each tab's SavedTabGuid remember the row last loaded
 * or saved, so the quick-save methods can overwrite that row without asking for a name. A caller
 * polls ScheduledJob.ShouldRunNow, which recomputes RunNext from LastRun, and then calls Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using st;
using cysafen;
using System.Net.Sockets;
using System.Threading;
using WeifenLuo.WinFormsUI.Docking;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Drive.v3;
using Google.Apis.Services;

namespace st
{
	public partial class Form1 : Form
	{
        // Applies a snapshot DataDTO to the current session: closes every open tab,
        // reopens them per the snapshot and restores the active tab.
        internal void ApplyDockLayoutSnapshotJson(string sLayoutJsonString)
        {
            // Null or empty JSON returns before CloseAllDocumentTabs, so the open tabs stay as
            // they are.
            if(string.IsNullOrEmpty(sLayoutJsonString))
            {
		     	return;
		     }
            Dictionary<string, object> DataDTO = cysafen.Globals.ParseJSON(sLayoutJsonString);
            List<object> Tabs = null;
            object oTabs;
            // A snapshot with no "Tabs" key, or one whose value is not a list, is treated as an
            // empty list. All tabs are still closed and the home view is shown.
            if(DataDTO.TryGetValue("Tabs", out oTabs))
            {
                Tabs = oTabs as List<object>;
            }
            if(Tabs == null)
            {
                Tabs = new List<object>();
            }
            int nActiveTabIndex = -1;
            object oActiveTabIndex;
            if(DataDTO.TryGetValue("SelectedTabIndex", out oActiveTabIndex))
            {
                // The index is read only when it was parsed as a string. If the key is present but
                // the value is not a parsable string, TryParse sets nActiveTabIndex to 0 instead
                // of leaving -1. Either way the first restored tab gets the focus.
                int.TryParse((oActiveTabIndex as string), out nActiveTabIndex);
            }
            // Closing happens only after the JSON has been parsed, so a snapshot that fails to
            // parse leaves the current tabs untouched.
            CloseAllDocumentTabs();
            List<BaseDockContent> RestoredContents = new List<BaseDockContent>();
            int nExpectedTabCount = Tabs.Count;
            // Entries that are not JSON objects are skipped, but they still count in
            // nExpectedTabCount. This makes them show up in the "x of y" warning.
            foreach(object oTab in Tabs)
            {
                Dictionary<string, object> TabEntry = oTab as Dictionary<string, object>;
                if(TabEntry == null)
                {
                    continue;
                }
                BaseDockContent RestoredContent = RestoreTabEntry(TabEntry);
                if(RestoredContent != null)
                {
                    RestoredContents.Add(RestoredContent);
                }
            }
            if(RestoredContents.Count > 0)
            {
                // The saved index is applied to the restored list, not to the snapshot list, so
                // skipped entries shift later tabs down. Example: SelectedTabIndex "3" with only 2
                // tabs restored falls back to index 0.
                int nFocusIndex = ((nActiveTabIndex >= 0) && (nActiveTabIndex < RestoredContents.Count)) ? nActiveTabIndex : 0;
                RestoredContents[nFocusIndex].Show();
                CheckSetNewActiveDockContent(RestoredContents[nFocusIndex]);
            }
            else
            {
                ShowHomeAllViews();
            }
            // Persists the new set of open tabs after the layout has been applied, so the restored
            // state is what gets written.
            SaveDockContentToFile();
            // Example: 6 entries, one with an unknown content type, gives "5 of 6 tabs restored";
            // a single entry gives "tab" without the s.
            if(RestoredContents.Count < nExpectedTabCount)
            {
                StToaster.ShowWarning("Layout Restored", RestoredContents.Count.ToString() + " of " + nExpectedTabCount.ToString() + " tab" + ((nExpectedTabCount == 1) ? "" : "s") + " restored - one or more tabs used a content type this edition doesn't recognize.", -1);
            }
            else
            {
                StToaster.ShowSuccess("Layout Restored", RestoredContents.Count.ToString() + " tab" + ((RestoredContents.Count == 1) ? "" : "s") + " restored.", -1);
            }
        }

        /// <summary>
        /// Returns null when the dictionary is null, the key is absent, or the value is not a
        /// string.
        /// </summary>
        private static string GetJsonString(Dictionary<string, object> Dict, string sKey)
        {
            object oValue;
            if((Dict != null) && Dict.TryGetValue(sKey, out oValue))
            {
                return oValue as string;
            }
            return null;
        }

        // Restores a Docking Layouts row by replacing the currently open document tabs
        // wholly with that row's layout. This closes every open tab, so it asks first.
        internal void RestoreDockLayoutByGuid(string sGuid, string sName)
        {
            if(string.IsNullOrEmpty(sGuid))
            {
                return;
            }
            // The name is quoted in the prompt when known; a null or empty name falls back to a
            // generic phrase.
            string sWhat = string.IsNullOrEmpty(sName) ? "this saved layout" : ("\"" + sName + "\"");
            Prompt ConfirmPrompt = Prompt.SimpleYesNoConfirmation("Load Layout", "Loading " + sWhat + " will close all currently open tabs. Continue?");
            // The confirmation comes before the database query, so declining makes no lookup at
            // all.
            if(!Globals.OpenPrompt(ConfirmPrompt))
            {
                return;
            }
            DockLayoutsSet DockLayout = new DockLayoutsSet(Program.GlobalVars);
            DockLayout.QueryById(sGuid);
            if(!DockLayout.HasRecord())
            {
                StToaster.ShowError("Load Layout", "Saved layout not found.", -1);
                return;
            }
            // A row that exists but is not available to this user is refused before any tab is
            // closed.
            if(!DockLayout.IsAvailableToUser(Program.GlobalVars.UserLogin.sUserId))
            {
                StToaster.ShowError("Load Layout", "You do not have access to this saved layout.", -1);
                return;
            }
            ApplyDockLayoutSnapshotJson(DockLayout.GetLayoutJsonString());
            // Set after the apply so that SaveCurrentDockLayoutQuick later overwrites this row. It
            // is set even when the row's JSON was empty and nothing was changed.
            ActiveDockLayoutGuid = sGuid;
        }

        // Shared by "Save Layout As..." and "Save Tab As...". If a row of the same type and
        // name exists, asks before overwriting it (only its creator may do so), otherwise
        // inserts a new row. Returns true and the saved row's GUID if the save succeeded.
        private bool SaveDockLayoutAs(int nLayoutType, string sName, string sSnapshotJson, string sWhatLabel, out string sResultGuid)
        {
            // Stays null on every path that returns false.
            sResultGuid = null;
            string sUserId = Program.GlobalVars.UserLogin.sUserId;
            DockLayoutsSet Existing = new DockLayoutsSet(Program.GlobalVars);
            // One DockLayoutsSet is reused as a cursor: QueryAll supplies the ids, and QueryById
            // loads each row in turn.
            Existing.QueryAll();
            List<string> aIds = Existing.GetRecordIds();
            string sExistingGuid = null;
            foreach(string sId in aIds)
            {
                Existing.QueryById(sId);
                if(Existing.GetLayoutType() != nLayoutType)
                {
                    continue;
                }
                if(!Existing.IsAvailableToUser(sUserId))
                {
                    continue;
                }
                // Names are compared case-insensitively, and only among rows of the same type that
                // this user can see. The first match wins, so "Main" matches an existing "MAIN".
                if(string.Compare(Existing.GetName(), sName, true) == 0)
                {
                    sExistingGuid = Existing.GetGUID();
                    break;
                }
            }
            if(!string.IsNullOrEmpty(sExistingGuid))
            {
                Prompt ConfirmPrompt = Prompt.SimpleYesNoConfirmation("Save " + sWhatLabel + " As", "A " + sWhatLabel.ToLower() + " named \"" + sName + "\" already exists. Overwrite it?");
                if(!Globals.OpenPrompt(ConfirmPrompt))
                {
                    return false;
                }
                // Reloads the matched row before the permission check and the write. The row keeps
                // its stored name and only its JSON is replaced.
                Existing.QueryById(sExistingGuid);
                // A visible row may belong to another user; in that case overwriting is refused
                // after the user already agreed.
                if(!Existing.CanUserModify(sUserId))
                {
                    StToaster.ShowError("Save " + sWhatLabel, "Only the creator of a saved " + sWhatLabel.ToLower() + " can overwrite it.", -1);
                    return false;
                }
                Existing.SetLayoutJsonString(sSnapshotJson);
                Existing.Update();
                sResultGuid = sExistingGuid;
            }
            else
            {
                DockLayoutsSet NewLayout = new DockLayoutsSet(Program.GlobalVars);
                string sNewGuid;
                string sErrorMessage;
                // SaveNew reports failure through sErrorMessage, which is shown as the toast text.
                if(!NewLayout.SaveNew(sUserId, sName, sSnapshotJson, out sNewGuid, out sErrorMessage, nLayoutType))
                {
                    StToaster.ShowError("Save " + sWhatLabel, sErrorMessage, -1);
                    return false;
                }
                sResultGuid = sNewGuid;
            }
            StToaster.ShowSuccess(sWhatLabel + " Saved", sName, -1);
            return true;
        }

        // Save whole tab layout as a Layout (type 0) - Docking Layouts table.
        internal void PromptSaveCurrentDockLayoutAs()
        {
            if(!HasSavableDockLayoutTabs())
            {
                return;
            }
            // Cancelling the prompt, or entering an empty name, aborts the save with no message.
            Prompt NamePrompt = Prompt.PromptForValue("Save Layout As", "Enter a name for this layout", "", false);
            if(!Globals.OpenPrompt(NamePrompt) || !NamePrompt.bValueEntered || string.IsNullOrEmpty(NamePrompt.sValue))
            {
                return;
            }
            string sName = NamePrompt.sValue;
            string sResultGuid;
            if(SaveDockLayoutAs(0, sName, BuildCurrentDockLayoutSnapshotJson(), "Layout", out sResultGuid))
            {
                // Makes the saved row the current layout, so a later quick save writes to it
                // without prompting.
                ActiveDockLayoutGuid = sResultGuid;
            }
        }

        /// <summary>
        /// Overwrites the row recorded in ActiveDockLayoutGuid with the current tabs. It does
        /// nothing when no layout was loaded or saved-as in this session, or when there are no
        /// savable tabs.
        /// </summary>
        internal void SaveCurrentDockLayoutQuick()
        {
            if(string.IsNullOrEmpty(ActiveDockLayoutGuid))
            {
                return;
            }
            if(!HasSavableDockLayoutTabs())
            {
                return;
            }
            DockLayoutsSet ExistingRow = new DockLayoutsSet(Program.GlobalVars);
            ExistingRow.QueryById(ActiveDockLayoutGuid);
            // A row deleted since it was loaded is skipped silently, and ActiveDockLayoutGuid is
            // left as it is.
            if(!ExistingRow.HasRecord())
            {
                return;
            }
            if(!ExistingRow.CanUserModify(Program.GlobalVars.UserLogin.sUserId))
            {
                StToaster.ShowError("Save Layout", "Only the creator of a saved layout can overwrite it.", -1);
                return;
            }
            ExistingRow.SetLayoutJsonString(BuildCurrentDockLayoutSnapshotJson());
            ExistingRow.Update();
            StToaster.ShowSuccess("Layout Saved", ExistingRow.GetName(), -1);
        }

        // Generic row menu for the Layout (0) or Tab (1) type: one item per active row
        // this user can see, calling OnClick with the row's GUID and name.
        private System.Collections.Generic.List<System.Windows.Forms.ToolStripItem> BuildSavedDockLayoutRowMenuItems(int nLayoutType, Action<string,string> OnClick)
        {
            // Any exception while querying ends the loop; the method then returns whatever items
            // were added up to that point, possibly none.
            List<ToolStripItem> Items = new List<ToolStripItem>();
            try
            {
            DockLayoutsSet DockLayouts = new DockLayoutsSet(Program.GlobalVars);
            DockLayouts.QueryAll();
            List<string> aIds = DockLayouts.GetRecordIds();
            string sUserId = Program.GlobalVars.UserLogin.sUserId;
            foreach(string sId in aIds)
            {
                DockLayouts.QueryById(sId);
                if(DockLayouts.GetLayoutType() != nLayoutType)
                {
                    continue;
                }
                if(!DockLayouts.IsAvailableToUser(sUserId))
                {
                    continue;
                }
                // Inactive rows are left out of the menu, although the name lookup in
                // SaveDockLayoutAs does not filter on active rows.
                if(DockLayouts.GetActive() == false)
                {
                    continue;
                }
                // These locals are declared inside the loop, so each click handler captures its
                // own row's GUID and name, not the last row's.
                string sGuid = DockLayouts.GetGUID();
                string sName = DockLayouts.GetName();
                ToolStripMenuItem MenuItem = new ToolStripMenuItem(sName);
                MenuItem.Click += (object sender, EventArgs e) =>
                {
                    OnClick(sGuid, sName);
                };
                Items.Add(MenuItem);
            }
            }
            catch(Exception)
            {
            }
            return Items;
        }

        // Layout (type 0) variant of the row menu builder
        private List<ToolStripItem> BuildRestoreDockLayoutMenuItems()
        {
            // The picked row goes through RestoreDockLayoutByGuid, which asks for confirmation
            // before closing every open tab.
            return BuildSavedDockLayoutRowMenuItems(0, (string sGuid, string sName) =>
            {
                RestoreDockLayoutByGuid(sGuid, sName);
            });
        }

        // Saved Tab (type 1) variant - same picker shape as the layout one, but DockLayoutsSet
        // rows with layout type 1, restored via RestoreSavedTabByGuid
        // rather than through ApplyDockLayoutSnapshotJson (which closes every tab first)
        private List<ToolStripItem> BuildRestoreSavedTabMenuItems()
        {
            return BuildSavedDockLayoutRowMenuItems(1, (string sGuid, string sName) =>
            {
                RestoreSavedTabByGuid(sGuid);
            });
        }

        // Tab (type 1) variants of the two save actions - snapshot is built just from the
        // one tab itself (BuildSingleTabDockLayoutSnapshotJson) so restoring it never
        // closes anything else that's already open.
        internal void PromptSaveCurrentTabAs(BaseDockContent DockContent)
        {
            if(DockContent == null)
            {
                return;
            }
            // The tab's current text is offered as the default name; a null TabText becomes an
            // empty default.
            Prompt NamePrompt = Prompt.PromptForValue("Save Tab As", "Enter a name for this tab", DockContent.TabText ?? "", false);
            if(!Globals.OpenPrompt(NamePrompt) || !NamePrompt.bValueEntered || string.IsNullOrEmpty(NamePrompt.sValue))
            {
                return;
            }
            string sName = NamePrompt.sValue;
            string sResultGuid;
            if(SaveDockLayoutAs(1, sName, BuildSingleTabDockLayoutSnapshotJson(DockContent), "Tab", out sResultGuid))
            {
                // Links the tab to its row so SaveCurrentTabQuick can overwrite that row later.
                DockContent.SavedTabGuid = sResultGuid;
            }
        }

        /// <summary>
        /// Overwrites the saved tab row linked through SavedTabGuid with this tab's current state.
        /// It does nothing for a null tab or for a tab that was never saved or restored.
        /// </summary>
        internal void SaveCurrentTabQuick(BaseDockContent DockContent)
        {
            if((DockContent == null) || string.IsNullOrEmpty(DockContent.SavedTabGuid))
            {
                return;
            }
            DockLayoutsSet ExistingRow = new DockLayoutsSet(Program.GlobalVars);
            ExistingRow.QueryById(DockContent.SavedTabGuid);
            if(!ExistingRow.HasRecord())
            {
                // A missing row is skipped without a message, and SavedTabGuid is kept.
                return;
            }
            if(!ExistingRow.CanUserModify(Program.GlobalVars.UserLogin.sUserId))
            {
                StToaster.ShowError("Save Tab", "Only the creator of a saved tab can overwrite it.", -1);
                return;
            }
            // The tab already belongs to its saved tab row (SavedTabGuid above) - re-serializing
            // it here just replaces that row's JSON with the tab's current state before updating.
            ExistingRow.SetLayoutJsonString(BuildSingleTabDockLayoutSnapshotJson(DockContent));
            ExistingRow.Update();
            StToaster.ShowSuccess("Tab Saved", ExistingRow.GetName(), -1);
        }

        // Don't close anything already open (no CloseAllDocumentTabs) - just deserialize the
        // one RestoreTabEntry-supported tab from the saved tab row and stamp SavedTabGuid.
        internal void RestoreSavedTabByGuid(string sGuid)
        {
            if(string.IsNullOrEmpty(sGuid))
            {
                return;
            }
            DockLayoutsSet DockTab = new DockLayoutsSet(Program.GlobalVars);
            DockTab.QueryById(sGuid);
            if(!DockTab.HasRecord())
            {
                StToaster.ShowError("Restore Tab", "Saved tab not found.", -1);
                return;
            }
            if(!DockTab.IsAvailableToUser(Program.GlobalVars.UserLogin.sUserId))
            {
                StToaster.ShowError("Restore Tab", "You do not have access to this saved tab.", -1);
                return;
            }
            // Uses the same JSON shape as a whole layout, but only the first entry of "Tabs" is
            // restored and any further entries are ignored.
            Dictionary<string, object> DataDTO = cysafen.Globals.ParseJSON(DockTab.GetLayoutJsonString());
            List<object> Tabs = null;
            object oTabs;
            if(DataDTO.TryGetValue("Tabs", out oTabs))
            {
                Tabs = oTabs as List<object>;
            }
            // A missing list, an empty list, or a first entry that is not an object all lead to
            // the "no content" error.
            Dictionary<string, object> TabEntry = ((Tabs != null) && (Tabs.Count > 0)) ? (Tabs[0] as Dictionary<string, object>) : null;
            if(TabEntry == null)
            {
                StToaster.ShowError("Restore Tab", "This saved tab has no content to restore.", -1);
                return;
            }
            BaseDockContent RestoredContent = RestoreTabEntry(TabEntry);
            if(RestoredContent == null)
            {
                StToaster.ShowError("Restore Tab", "This tab's content type is not recognized by this edition.", -1);
                return;
            }
            // Stamped before Show, so the tab already points at its row when it becomes visible
            // and can be quick-saved. ActiveDockLayoutGuid is not changed by a single-tab restore.
            RestoredContent.SavedTabGuid = sGuid;
            RestoredContent.Show();
            CheckSetNewActiveDockContent(RestoredContent);
            // Persists the open tabs, now including the added one.
            SaveDockContentToFile();
            StToaster.ShowSuccess("Tab Restored", RestoredContent.TabText, -1);
        }

        /// <summary>
        /// Static field, null unless assigned elsewhere.
        /// </summary>
        public static Form1 MainForm = null;

        public static string QBD_IMPORT_CUST = "Import Customers From QuickBooks Desktop";
		public static string QBD_EXPORT_TIME = "Export Time To QuickBooks Desktop";
		public static string QBD_EXPORT_EXP = "Export Expenses To QuickBooks Desktop";
		public static string QBD_EXPORT_IIF = "Export Time To QuickBooks IIF File";

		/// <summary>
		/// Repeat intervals used by ScheduledJob.SetupRunNext. NONE has no case there, so RunNext
		/// keeps its previous value, subject only to the clamp to the current time.
		/// </summary>
		public enum SCHEDULE_PERIOD {NONE,MINUTE1,MINUTE2,MINUTE5,HOUR,DAY,WEEK,MONTH,YEAR};

        public static string GS_CONNECT = "Connect Google Account";
        public static string GS_DISCONNECT = "Disconnect Google Account";
        public static string GS_STATUS = "Google Account Status";

        /// <summary>
        /// Maps a content-type key to the name of a Form1 show method. The OrdinalIgnoreCase
        /// comparer makes "timeloggrid" find the same entry as "TIMELOGGRID".
        /// </summary>
        private static readonly Dictionary<string, string> DockLayoutShowMethodsByContentType = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "AIGRID", "ShowAiGridView" },
            { "APPROVETIMESHEETS", "ShowApproveTimesheetsGridView" },
            { "ASSYLINEGRID", "ShowAssemblyLinesGridView" },
            { "ATTACHMENTSGRID", "ShowAttachmentsGridView" },
            { "BARCODEMACROSGRID", "ShowBarcodeMacrosGridView" },
            { "BARCODEREQGRID", "ShowRequiredScansGridView" },
            { "BARCODERULESGRID", "ShowBarcodeRulesGridView" },
            { "BARCODESCAN", "ShowBarcodeView" },
            { "BILLINGRATESGRID", "ShowBillingRatesGridView" },
            { "CATEGORIESGRID", "ShowCategoryGridView" },
            { "CLIENTSGRID", "ShowClientsGridView" },
            { "CUSTOMCOLUMNSGRID", "ShowCustomColumnsGridView" },
            { "CUSTOMREPORTSGRID", "ShowCustomReportsGridView" },
            { "DOCKLAYOUTSGRID", "ShowDockLayouts" },
            { "EMAILACCOUNTSGRID", "ShowEmailAccountsGridView" },
            { "EMAILOUTBOXGRID", "ShowEmailOutboxGridView" },
            { "EMAILSENTGRID", "ShowEmailSentGridView" },
            { "EMPLSCHEDULESGRID", "ShowEmployeeSchedulesGridView" },
            { "EXPENSEACCNTGRID", "ShowExpenseAccountsGridView" },
            { "EXPENSECALENDAR", "ShowExpenseCalendarView" },
            { "EXPENSECHART", "ShowExpenseChartView" },
            { "EXPENSEGRID", "ShowExpenseGridView" },
            { "EXPENSETEMPLATEGRID", "ShowExpenseTemplateGridView" },
            { "EXPENSETRIPGRID", "ShowExpenseTripsGridView" },
            { "EXPENSETYPEGRID", "ShowExpenseTypesGridView" },
            { "FILELIBGRID", "ShowFileLibrary" },
            { "HOLIDAYSGRID", "ShowHolidayGridView" },
            { "HOME", "ShowHomeView" },
            { "HOMEALLVIEWS", "ShowHomeAllViews" },
            { "INVENTORYGRID", "ShowInventoryGridView" },
            { "INVOICEGRID", "ShowInvoiceGridView" },
            { "LICENSESGRID", "ShowUserLicensesGridView" },
            { "LOCKDATERANGESGRID", "ShowLockDateRangesGridView" },
            { "MILESTONEGRID", "ShowMilestoneGridView" },
            { "OVERTIMEGRID", "ShowOvertimeGridView" },
            { "PAYPERIODSGRID", "ShowPayPeriodsGridView" },
            { "PORTFOLIOGRID", "ShowPortfoliosGridView" },
            { "PROJECTCONTROLGRID", "ShowProjectControlGridView" },
            { "PROJECTREVENUECHART", "ShowProjectRevenueChartView" },
            { "PROJECTSGRID", "ShowProjectsGridView" },
            { "PROJTASKCALENDAR", "ShowProjectTaskCalendarView" },
            { "PROJTASKGRID", "ShowProjectTaskGridView" },
            { "REPORTVIEW", "ShowReportView" },
            { "ROLEGRID", "ShowRoleGridView" },
            { "ROUNDINGGRID", "ShowRoundingGridView" },
            { "SCHEDULEDEXPORTSGRID", "ShowScheduledExports" },
            { "SCHEDULEDIMPORTSGRID", "ShowScheduledImports" },
            { "SCHEDULEDREPORTSGRID", "ShowScheduledReportsGridView" },
            { "SCHEDULEDSCRIPTSGRID", "ShowScheduledScripts" },
            { "SCRIPTGRID", "ShowScriptGridView" },
            { "SUBPROJECTSGRID", "ShowSubprojectsGridView" },
            { "TIMELOGCALENDAR", "ShowTimelogCalendarView" },
            { "TIMELOGCHART", "ShowTimelogChartView" },
            { "TIMELOGGRID", "ShowTimelogGridView" },
            { "TIMEOFFCALENDAR", "ShowTimeOffCalendarView" },
            { "TIMEOFFCHART", "ShowTimeOffChartView" },
            { "TIMEOFFGRID", "ShowTimeOffGridView" },
            { "TIMEOFFPOLICYGRID", "ShowTimeOffPoliciesGridView" },
            { "TIMEOFFREASONGRID", "ShowTimeOffReasonsGridView" },
            { "TIMESHEET", "ShowTimesheetView" },
            { "TOOLCONTROLGRID", "ShowToolControlGridView" },
            { "USERSGRID", "ShowUsersGridView" }
        };
	}

    /// <summary>
    /// One named job that calls a Form1 method, given by its name, on its own BackgroundWorker. It
    /// keeps LastRun and RunNext to decide when the next run is due.
    /// </summary>
    public class ScheduledJob
    {
        /// <summary>
        /// The form passed to Globals.InvokeMethod as the call target. When it is null, DoWork
        /// skips the call.
        /// </summary>
        private Form1 Form1;

        public string sName;
        public string sRunFunction;
        /// <summary>
        /// The DAY default is replaced by the constructor's period argument.
        /// </summary>
        public Form1.SCHEDULE_PERIOD RunPeriod = Form1.SCHEDULE_PERIOD.DAY;
        public DateTime RunNext = DateTime.Now;
        /// <summary>
        /// A default DateTime has year 1, which every check here treats as never run, because the
        /// year is below 1970.
        /// </summary>
        public DateTime LastRun;
        /// <summary>
        /// The same year test marks this as unset. When its year is after 1970, its minute, hour,
        /// day or month fixes the clock position of the next run, depending on the period.
        /// </summary>
        public DateTime RunExactlyAt;
        /// <summary>
        /// Set by DoWork on the worker thread and cleared both there and in RunWorkerCompleted.
        /// While it is true, Start and ShouldRunNow decline to run.
        /// </summary>
        private bool bInProgress;

        /// <summary>
        /// Each job owns one worker, so a job never runs two copies at once through Start while
        /// bInProgress is true.
        /// </summary>
        private System.ComponentModel.BackgroundWorker BackgroundWorker = new System.ComponentModel.BackgroundWorker();

        public ScheduledJob(Form1 form,string name,string function,Form1.SCHEDULE_PERIOD period)
        {
            Form1 = form;

            sName = name;
            sRunFunction = function;
            RunPeriod = period;

            BackgroundWorker.WorkerReportsProgress = true;
            BackgroundWorker.WorkerSupportsCancellation = true;
            BackgroundWorker.DoWork += BackgroundWorker_DoWork;
            BackgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            BackgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
        }

        public void Start()
        {
            if(bInProgress == true)
            {
                return;
            }
            // LastRun is stamped when the run starts, not when it ends, so the next interval
            // counts from the start time.
            LastRun = DateTime.Now;
            BackgroundWorker.RunWorkerAsync();
        }

        public bool ShouldRunNow()
        {
            if(bInProgress == true)
            {
                return false;
            }
            // A job that has never run is due at once.
            if(LastRun.Year < 1970)
            {
                return true;
            }
            // RunNext is recomputed on every poll, so changes to RunPeriod or RunExactlyAt take
            // effect on the next check.
            SetupRunNext();
            if(DateTime.Now >= RunNext)
            {
                return true;
            }
            return false;
        }

        public void SetupRunNext()
        {
            // Never run: due now.
            if(LastRun.Year < 1970)
            {
                RunNext = DateTime.Now;
                return;
            }
            switch(RunPeriod)
            {
                case Form1.SCHEDULE_PERIOD.MINUTE1:
                    RunNext = LastRun.AddMinutes(1);
                    if(RunExactlyAt.Year > 1970)
                    {
                        // With a fixed time set, the seconds are dropped. Example: LastRun
                        // 10:20:35 gives RunNext 10:21:00.
                        RunNext = new DateTime(RunNext.Year,RunNext.Month,RunNext.Day,RunNext.Hour,RunNext.Minute,0);
                    }
                    break;
                case Form1.SCHEDULE_PERIOD.MINUTE2:
                    RunNext = LastRun.AddMinutes(2);
                    if(RunExactlyAt.Year > 1970)
                    {
                        RunNext = new DateTime(RunNext.Year,RunNext.Month,RunNext.Day,RunNext.Hour,RunNext.Minute,0);
                    }
                    break;
                case Form1.SCHEDULE_PERIOD.MINUTE5:
                    RunNext = LastRun.AddMinutes(5);
                    if(RunExactlyAt.Year > 1970)
                    {
                        RunNext = new DateTime(RunNext.Year,RunNext.Month,RunNext.Day,RunNext.Hour,RunNext.Minute,0);
                    }
                    break;
                case Form1.SCHEDULE_PERIOD.HOUR:
                    RunNext = LastRun.AddHours(1);
                    if(RunExactlyAt.Year > 1970)
                    {
                        // Keeps the hour after LastRun but takes the minute from RunExactlyAt.
                        // Example: LastRun 10:20 with RunExactlyAt minute 45 gives 11:45.
                        RunNext = new DateTime(RunNext.Year,RunNext.Month,RunNext.Day,RunNext.Hour,RunExactlyAt.Minute,0);
                    }
                    break;
                case Form1.SCHEDULE_PERIOD.DAY:
                    RunNext = LastRun.AddDays(1);
                    if(RunExactlyAt.Year > 1970)
                    {
                        // Next day at RunExactlyAt's hour, on the hour. Example: LastRun 14:37
                        // with RunExactlyAt hour 6 gives 06:00 the following day.
                        RunNext = new DateTime(RunNext.Year,RunNext.Month,RunNext.Day,RunExactlyAt.Hour,0,0);
                    }
                    break;
                case Form1.SCHEDULE_PERIOD.WEEK:
                    RunNext = LastRun.AddDays(7);
                    if(RunExactlyAt.Year > 1970)
                    {
                        RunNext = new DateTime(RunNext.Year, RunNext.Month, Math.Min(RunExactlyAt.Day, DateTime.DaysInMonth(RunNext.Year, RunNext.Month)), RunExactlyAt.Hour, 0, 0);
                        if(RunNext <= LastRun)
                        {
                            DateTime NextMonth = RunNext.AddMonths(1);
                            RunNext = new DateTime(NextMonth.Year, NextMonth.Month, Math.Min(RunExactlyAt.Day, DateTime.DaysInMonth(NextMonth.Year, NextMonth.Month)), RunExactlyAt.Hour, 0, 0);
                        }
                    }
                    break;
                case Form1.SCHEDULE_PERIOD.MONTH:
                    RunNext = LastRun.AddMonths(1);
                    if(RunExactlyAt.Year > 1970)
                    {
                        // The day is clamped to the month's length. Example: day 31, with LastRun
                        // in January of a non-leap year, gives February 28 at RunExactlyAt's hour.
                        RunNext = new DateTime(RunNext.Year, RunNext.Month, Math.Min(RunExactlyAt.Day, DateTime.DaysInMonth(RunNext.Year, RunNext.Month)), RunExactlyAt.Hour, 0, 0);
                    }
                    break;
                case Form1.SCHEDULE_PERIOD.YEAR:
                    RunNext = LastRun.AddYears(1);
                    if(RunExactlyAt.Year > 1970)
                    {
                        // Takes the month and day from RunExactlyAt in the year after LastRun.
                        // February 29 becomes the 28th in a non-leap year.
                        RunNext = new DateTime(RunNext.Year, RunExactlyAt.Month, Math.Min(RunExactlyAt.Day, DateTime.DaysInMonth(RunNext.Year, RunExactlyAt.Month)), RunExactlyAt.Hour, 0, 0);
                    }
                    break;
            }
            // A computed time already in the past is moved to now, so ShouldRunNow reports the job
            // as due rather than waiting for a time that has passed.
            if(RunNext < DateTime.Now)
            {
                RunNext = DateTime.Now;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The named method is run through Globals.InvokeMethod with
        /// the form as its target and null as the third argument.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs ev)
        {
            bInProgress = true;
			try
			{
	            // Any exception from the call is caught, so bInProgress is always cleared at the
	            // end of DoWork.
	            if(Form1 != null)
	            {
	                Globals.InvokeMethod(Form1,sRunFunction,null);
	            }
			    //In the event that the function doesn't have a thread.sleep inside of it, thread sleep here will allow the gui thread to update
	            System.Threading.Thread.Sleep(0); 
			}
			catch (Exception ex)
			{
	               string sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
			}
           // Cleared here as well as in RunWorkerCompleted, so the job can be polled again as soon
           // as the work returns.
           bInProgress = false;
        }

        private void BackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
		    // Runs when the worker finishes, after DoWork has returned.
		    bInProgress = false;
		}
    }
}
