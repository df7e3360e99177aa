/*
 * Sets up the main window's ribbon. It gives each orb menu item and ribbon button an icon,
 * flattens the orb drop-down colours, and removes items the logged-in user may not use. Removal
 * runs in two passes. Non-admin users first lose whole tabs, panels and orb items; then single
 * buttons are dropped per individual right, and any adjacent separators left in the orb menu are
 * collapsed. Most click handlers only forward to other Form1 methods. A few do more: the database
 * dialog that may restart the app, the skin picker toggle with live skin application, report
 * buttons that read the report name from their Tag, and InsertNewRecordByType, which runs a menu
 * command on a selected or new record and schedules a rebuild. The dock layout is saved to file
 * before closing and after a report view is added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Policy;
using System.Windows.Forms;
using System.Windows.Forms.Extras.Classes;
using System.Xml.Linq;
using WeifenLuo.WinFormsUI.Docking;
using rptdata;
using st;
using cysafen;
using wipdata;
using System.Windows.Forms.Classes.Collections;

namespace st
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Assigns every ribbon and orb icon from the shared image store, asking for the 32-pixel
        /// variant of each. The About orb item instead takes LOGO32 directly through
        /// GetImageStatic, with no size request. The method only sets properties and never adds
        /// items, so calling it again just reassigns the same images.
        /// </summary>
        private void SetupRibbonImages()
        {
            DatabaseRibbonOrbMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.DATABASE, 32);
            LoginRibbonOrbMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_USER_ENABLED, 32);
            PrintRibbonOrbMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.PRINT, 32);
            PrintRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.PRINT, 32);
            PrintPreviewRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.PRINTPREVIEW, 32);
            PageSetupRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.PRINTSETUP, 32);
            RefreshRibbonOrbMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.REFRESH, 32);
            RefreshRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.REFRESH, 32);
            ImportRibbonOrbMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.IMPORT, 32);
            ExportRibbonOrbMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.EXPORT, 32);
            ProjectAssistantRibbonOrbMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.PROJECTADD, 32);
            AboutRibbonOrbMenuItem.Image = cysafen.Images.GetImageStatic(cysafen.Images.LOGO32);
            OptionsRibbonOrbMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.OPTTIONSMENU, 32);
            ExitRibbonOrbMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.EXIT, 32);
            Home_HomeRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.HOME, 32);
            Home_HomeAllViewsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.HOME, 32);
            HomeRefreshRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.REFRESH, 32);
            SearchRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.SEARCH, 32);
            StWebsiteRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.INTERNET, 32);
            YouTubeRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.VIDEO, 32);
            SupportRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.SUPPORT, 32);
            LoginUserRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_USER_ENABLED, 32);
            LoginPasswordRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.USERPASSWORD, 32);
            View_HomeRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.HOME, 32);
            View_HomeAllViewsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.HOME, 32);
            View_HomeDefaultsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.VIEWS, 32);
            PropertiesRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.VIEWS, 32);
            FilterRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.FILTERLIST, 32);
            SettingsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.VIEWS, 32);
            NotesRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.DOCUMENT_ENABLED, 32);
            ChatWithAiRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.CHAT, 32);
            AiDataChatRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.CHAT, 32);
            View_SkinsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.COMPUTER, 32);
            StartTimerRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.TIMER_START_ENABLED, 32);
            StartTimerBarcodesRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.BARCODE, 32);
            StopTimerRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.TIMER_STOP_ENABLED, 32);
            NewTimeLogRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_TIMELOG_ENABLED, 32);
            TimerStatusRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.TIMER_RUNNING_DISABLED, 32);
            Tools_ProjectAssistantRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.PROJECTADD, 32);
            ProjectsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_PROJECT_ENABLED, 32);
            ClientsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_CLIENT_ENABLED, 32);
            UsersRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_USER_ENABLED, 32);
            CategoriesRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_CATEGORY_ENABLED, 32);
            ApproveTimeRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.TIMESHEET, 32);
            AiRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_AIPROVIDER_ENABLED, 32);
            MsProjectRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSPROJECT, 32);
            QuickBooksRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.QUICKBOOKS, 32);
            GoogleAccountRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.GOOGLE, 32);
            ScriptsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_SCRIPT_ENABLED, 32);
            ScheduledImportsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.IMPORT, 32);
            ScheduledExportsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.EXPORT, 32);
            ScheduledReportsRibbonButton2.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.REPORT, 32);
            ScheduledScriptsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_SCRIPT_ENABLED, 32);
            InsertProjectAssistantRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.PROJECTADD, 32);
            InsertTimeLogRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_TIMELOG_ENABLED, 32);
            InsertProjectTaskRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_PROJECTTASK_ENABLED, 32);
            InsertExpenseRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_EXPENSE_ENABLED, 32);
            InsertTimeOffRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_TIMEOFF_ENABLED, 32);
            InsertInvoiceRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_INVOICE_ENABLED, 32);
            InsertExpenseTemplateRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_EXPENSE_ENABLED, 32);
            ImportProjectTasksRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_PROJECTTASK_ENABLED, 32);
            ImportTimeLogsRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_TIMELOG_ENABLED, 32);
            ImportExpensesRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_EXPENSE_ENABLED, 32);
            ImportUsersRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_USER_ENABLED, 32);
            ImportClientsRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_CLIENT_ENABLED, 32);
            ImportProjectsRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_PROJECT_ENABLED, 32);
            ImportInventoryRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_INVENTORY_ENABLED, 32);
            ImportProjectXmlRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSPROJECT, 32);
            ImportGoogleSheetsRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.GOOGLE, 32);
            ImportScheduledDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.IMPORT, 32);
            ExportExcelRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSEXCEL, 32);
            ExportCsvRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSEXCEL, 32);
            ExportWordRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSWORD, 32);
            ExportTxtRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.TEXT, 32);
            ExportHtmlRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.HTML, 32);
            ExportIIfRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.QUICKBOOKS, 32);
            ExportProjectXmlRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSPROJECT, 32);
            ExportGoogleSheetsRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.GOOGLE, 32);
            ExportScheduledDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.EXPORT, 32);
            CustomReportsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.CUSTOMREPORT, 32);
            OpenReportRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.FOLDER_OPENED, 32);
            ScheduledReportsRibbonButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_SCHEDULEDREPORT_ENABLED, 32);
            EmailSetupRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.EMAIL, 32);
            AboutWebsiteRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.INTERNET, 32);
            AboutVideosRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.VIDEO, 32);
            AboutSupportRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.SUPPORT, 32);
            AboutBuyNowRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.LOGO32, 32);
            AboutUpdatesRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.DOWNLOAD, 32);
            AboutVersionRibbonDescriptionMenuItem.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.LOGO32, 32);
            AboutVersionRibbonDescriptionMenuItem.Text = "Version: " + cysafen.Version.sVer + ", " + new cysafen.Version(Program.GlobalVars).Copyright;


            // Without a theme or colour table the assignments below would fail, so in that case
            // the orb drop-down keeps its existing colours.
            if (ribbon1.Theme!=null && ribbon1.Theme.RendererColorTable!=null)
            {
                // Copies NorthA into the other listed gradient stops and the background, so the
                // orb drop-down is drawn in one flat colour. NorthA itself is left unchanged, so
                // its current value decides that colour.
                ribbon1.Theme.RendererColorTable.OrbDropDownNorthB = ribbon1.Theme.RendererColorTable.OrbDropDownNorthA;
                ribbon1.Theme.RendererColorTable.OrbDropDownNorthC = ribbon1.Theme.RendererColorTable.OrbDropDownNorthA;
                ribbon1.Theme.RendererColorTable.OrbDropDownNorthD = ribbon1.Theme.RendererColorTable.OrbDropDownNorthA;
                ribbon1.Theme.RendererColorTable.OrbDropDownSouthC = ribbon1.Theme.RendererColorTable.OrbDropDownNorthA;
                ribbon1.Theme.RendererColorTable.OrbDropDownSouthD = ribbon1.Theme.RendererColorTable.OrbDropDownNorthA;
                ribbon1.Theme.RendererColorTable.OrbDropDownBack = ribbon1.Theme.RendererColorTable.OrbDropDownNorthA;
            }
        }

        /// <summary>
        /// Trims the ribbon to what the logged-in user may use. Items are removed from their
        /// collections rather than hidden, and nothing in this method puts them back, so a second
        /// run cannot restore them.
        /// </summary>
        private void HideRibbonItemsByUserRights()
        {
            // Leaving here also protects RemoveRibbonItemByUserRight, which reads UserLogin
            // without a null check.
            if (Program.GlobalVars.UserLogin == null) return;// you havent been through login yet so have no userflags
            // Both the removals below and RemoveDuplicateOrbRibbonSeparators use the orb menu
            // collection, so when it is missing the method ends before changing anything.
            if (ribbon1 == null || ribbon1.OrbDropDown == null || ribbon1.OrbDropDown.MenuItems == null) return; // your ribbon doesnt have the user stuff you are looking for

            // Non-admins lose the whole Tools tab, four orb items, the admin report panel and
            // several insert buttons in one pass. Admins skip this block and are filtered only by
            // the per-right checks below.
            if (!Program.GlobalVars.UserLogin.bAdmin)
            {
                ribbon1.Tabs.Remove(ToolsRibbonTab);
                ribbon1.OrbDropDown.MenuItems.Remove(ImportRibbonOrbMenuItem);
                ribbon1.OrbDropDown.MenuItems.Remove(ExportRibbonOrbMenuItem);
                ribbon1.OrbDropDown.MenuItems.Remove(OptionsRibbonOrbMenuItem);
                ribbon1.OrbDropDown.MenuItems.Remove(ProjectAssistantRibbonOrbMenuItem);
                InsertItemsRibbonPanel.Items.Remove(InsertProjectAssistantRibbonButton);
                InsertItemsRibbonPanel.Items.Remove(InsertInvoiceRibbonButton);
                InsertItemsRibbonPanel.Items.Remove(InsertExpenseTemplateRibbonButton);
                // Removes whichever item is first in the panel after the three removals above, so
                // what disappears depends on the panel's designer order.
                InsertItemsRibbonPanel.Items.RemoveAt(0);
                ReportsRibbonTab.Panels.Remove(ReportsAdminRibbonPanel);
                // Repaints so the removed tab, orb items and panel vanish at once.
                ribbon1.Refresh();
            }

            // These checks run for admins too, since each right is tested on its own.
            // InsertInvoice and InsertExpenseTemplate may already be gone for non-admins; the
            // IndexOf test inside the helper tolerates that.
            RemoveRibbonItemByUserRight(InsertItemsRibbonPanel.Items, InsertProjectTaskRibbonButton, cysafen.UserSet.UR_VIEW_PT);
            RemoveRibbonItemByUserRight(InsertItemsRibbonPanel.Items, InsertTimeOffRibbonButton, cysafen.UserSet.UR_VIEW_TO);
            RemoveRibbonItemByUserRight(InsertItemsRibbonPanel.Items, InsertInvoiceRibbonButton, cysafen.UserSet.UR_VIEW_BL);
            RemoveRibbonItemByUserRight(InsertItemsRibbonPanel.Items, InsertExpenseTemplateRibbonButton, cysafen.UserSet.UR_VIEW_EX);
            RemoveRibbonItemByUserRight(LoginItemsRibbonPanel.Items, LoginPasswordRibbonButton, cysafen.UserSet.UR_CHANGE_PASS);
            // The single right UR_AI_ACCESS gates three buttons spread over two panels.
            RemoveRibbonItemByUserRight(IntegrationItemsRibbonPanel.Items, AiRibbonButton, cysafen.UserSet.UR_AI_ACCESS);
            RemoveRibbonItemByUserRight(ribbonPanel2.Items, ChatWithAiRibbonButton, cysafen.UserSet.UR_AI_ACCESS);
            RemoveRibbonItemByUserRight(ribbonPanel2.Items, AiDataChatRibbonButton, cysafen.UserSet.UR_AI_ACCESS);

            // Cleanup runs last, after every removal, because removing orb items can leave two
            // separators side by side.
            RemoveEmptyRibbonPanels();
            RemoveDuplicateOrbRibbonSeparators();
        }
        /// <summary>
        /// Removes MenuItem only when the current user lacks iRight and the item is still in
        /// MenuItems. Requires Program.GlobalVars.UserLogin to be non-null. A second call for the
        /// same item does nothing, because IndexOf then returns -1.
        /// </summary>
        public void RemoveRibbonItemByUserRight(RibbonItemCollection MenuItems, RibbonItem MenuItem, int iRight)
        {
            if (!Program.GlobalVars.UserLogin.HasRight(iRight) && MenuItems.IndexOf(MenuItem) >= 0)
            {
                MenuItems.Remove(MenuItem);
            }
        }

        public void RemoveEmptyRibbonPanels()
        {
        }
        /// <summary>
        /// Collapses each run of adjacent separators in the orb menu to one. The loop walks
        /// backwards, so a removal at i only shifts items already visited. Example: [A, Sep, Sep,
        /// Sep, B]; i=3 removes one separator, giving [A, Sep, Sep, B]; i=2 removes another, giving
        /// [A, Sep, B]; i=1 compares A with Sep and keeps both. A lone separator at either end is
        /// left in place.
        /// </summary>
        public void RemoveDuplicateOrbRibbonSeparators()
        {
            // The loop stops at 1 because each step compares with the item at i-1; a menu with
            // zero or one item never enters it.
            for (int i = ribbon1.OrbDropDown.MenuItems.Count - 1; i >= 1; i--)
            {
                RibbonItem prev = ribbon1.OrbDropDown.MenuItems[i - 1];
                RibbonItem curr = ribbon1.OrbDropDown.MenuItems[i];

                if (prev is RibbonSeparator && curr is RibbonSeparator)
                {
                    ribbon1.OrbDropDown.MenuItems.Remove(curr);
                }
            }
        }

        /// <summary>
        /// Writes the dock layout before closing, so the arrangement in use at exit is what gets
        /// saved. The Exit orb item goes through here.
        /// </summary>
        public void CloseApplication()
        {
            SaveDockContentToFile();
            Close();
        }

        private void ExitRibbonOrbMenuItem_Click(object sender, EventArgs e)
        {
            CloseApplication();
        }

        private void DatabaseRibbonOrbMenuItem_Click(object sender, EventArgs e)
        {
            // The wait cursor covers building the database form. ShowDialog then blocks until that
            // form closes.
            Cursor.Current = Cursors.WaitCursor;
            FormDatabase frm = new FormDatabase();
            frm.ShowDialog();
            // Runs however the dialog was closed, since the database may have changed either way.
            Program.ResetMainFormCaptionText(this, frm); // could be new database and also we need our logo back too
            // bMustRestartApp is read from the dialog after it closes. When it is set, the restart
            // follows the self-closing message without waiting for input.
            if (frm.bMustRestartApp)
            {
                // Show self closing message box ( you must restart anyways so return value not important )
                AutoClosingMessageBox.Show("FenmeNex will now restart to apply your recent changes.", null, 3000, MessageBoxButtons.OK, DialogResult.None);
                Globals.RestartApp();
            }
        }
        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void RefreshRibbonOrbMenuItem_Click(object sender, EventArgs e)
        {
            // Acts only when the active dock content is a recordset view; with any other content,
            // or none, the Refresh item does nothing.
            if (GetActiveDockContent() is FormRecordsetDockContent recordsetDockContent  ) recordsetDockContent.Rebuild(true);
        }

        private void AboutRibbonOrbMenuItem_Click(object sender, EventArgs e)
        {
            ShowAboutBox();
        }
        private void LoginRibbonOrbMenuItem_Click(object sender, EventArgs e)
        {
            OpenUserLoginForm();
        }

        /// <summary>
        /// The Home and View tabs both carry Home and All Views buttons, and each pair calls the
        /// same method. To change their behaviour, change ShowHomeView or ShowHomeAllViews rather
        /// than these handlers.
        /// </summary>
        private void View_HomeRibbonButton_Click(object sender, System.EventArgs e)
        {
            ShowHomeView();
        }

        private void HomeAllViewsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowHomeAllViews();
        }

        private void Home_HomeRibbonButton_Click(object sender, EventArgs e)
        {
            ShowHomeView();
        }
        private void Home_HomeAllViewsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowHomeAllViews();
        }

        private void HomeDefaultsRibbonButton_Click(object sender, EventArgs e)
        {
            AskRestoreDefaultViews();
        }

        private void PropertiesRibbonButton_Click(object sender, EventArgs e)
        {
            ShowProperties();
        }
        private void FilterRibbonButton_Click(object sender, EventArgs e)
        {
            ShowFilterView();
        }
        private void SettingsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowSettings();
        }
        private void NotesRibbonButton_Click(object sender, EventArgs e)
        {
            ShowNotes();
        }
        /// <summary>
        /// This button and AiDataChat share an icon and the UR_AI_ACCESS right but call different
        /// methods. Both are removed together for users without that right.
        /// </summary>
        private void ChatWithAiRibbonButton_Click(object sender, EventArgs e)
        {
            OpenAiChatWithSelection();
        }
        private void AiDataChatRibbonButton_Click(object sender, EventArgs e)
        {
            OpenAiDataChat();
        }


        /// <summary>
        /// The openSkinPicker field makes the Skins button a toggle: a second click closes a live
        /// picker. The IsDisposed check treats a disposed picker as closed even while the field
        /// still points at it.
        /// </summary>
        private void View_SkinsRibbonButton_Click(object sender, EventArgs e)
        {
            // Toggle: if already open, close it.
            if (openSkinPicker != null && !openSkinPicker.IsDisposed) { openSkinPicker.Close(); return; }

            // Popup anchored under the Skins button. Picking a skin applies it live.
            openSkinPicker = new SkinPickerForm(Skins.GetActiveSkinName());
            // The choice handler is attached before ShowBelow, so a skin picked as soon as the
            // popup appears is still handled.
            openSkinPicker.SkinChosen += OnSkinChosen;
            // Clearing the field on close lets the next click build a fresh picker. The lambda
            // parameter is e2 because e is already the handler's argument.
            openSkinPicker.FormClosed += (s, e2) => openSkinPicker = null;
            openSkinPicker.ShowBelow(ribbon1, View_SkinsRibbonButton);
        }

        // Apply the chosen skin live.
        private void OnSkinChosen(string sSkinId)
        {
            // The default skin (or none) restores the built-in look; a clean return to it needs a restart.
            if (sSkinId == null || string.Compare(sSkinId, DEFAULT_SKIN_ID, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The id is stored before restarting, so the restarted app comes up with it; a
                // null sSkinId is stored as null. The return keeps the rest of the method from
                // applying a skin.
                Skins.SetActiveSkinName(sSkinId);
                AutoClosingMessageBox.Show("FenmeNex will now restart to show the true default appearance.", "Skins", 3000, MessageBoxButtons.OK, DialogResult.None);
                Application.Restart();
                return;
            }

            // Any other id must resolve to a skin. If it does not, an error toast appears and both
            // the current skin and the saved setting stay unchanged.
            Skin skin = Skins.LoadSkinByName(sSkinId);
            if (skin == null) { StToaster.ShowError("Skin error", "Skin file not found for \"" + sSkinId + "\".", -1); return; }

            // Applies the skin to the form, ribbon and dock panel, then saves skin.Name rather
            // than the requested id, so the stored value is the loaded skin's own name. If
            // ApplySkin throws, nothing is saved.
            Skins.ApplySkin(skin, this, ribbon1, dockPanel);
            Skins.SetActiveSkinName(skin.Name);

        }
        /// <summary>
        /// Shared handler for the report buttons, each carrying its report name in Tag. Nothing
        /// happens unless licences suffice, the sender is a RibbonButton and its Tag is a non-empty
        /// string.
        /// </summary>
        private void ReportButton_Click(object sender, EventArgs e)
        {
            if (!CheckSufficientLicenses()) return;
            RibbonButton BtnClicked = sender as RibbonButton; //should never be null
            if (BtnClicked != null && BtnClicked.Tag is string)
            {
                string sReportName = BtnClicked.Tag as string;
                if (!string.IsNullOrEmpty(sReportName))
                {
                    // The layout is saved right after the view is added, so the new report view
                    // becomes part of the stored dock layout.
                    AddReportViewToDock(sReportName);
                    SaveDockContentToFile();
                }
            }
        }
        private void Tools_ProjectAssistantRibbonButton_Click(object sender, EventArgs e)
        {
            ShowProjectAssistant();
        }

        private void ProjectsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowProjectsGridView();
        }

        private void ClientsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowClientsGridView();
        }

        private void UsersRibbonButton_Click(object sender, EventArgs e)
        {
            ShowUsersGridView();
        }

        private void CategoriesRibbonButton_Click(object sender, EventArgs e)
        {
            ShowCategoryGridView();
        }

        private void InsertProjectAssistantRibbonButton_Click(object sender, EventArgs e)
        {
            ShowProjectAssistant();
        }

        /// <summary>
        /// Runs sMenuCmd on a record of the given type and returns whether a rebuild was scheduled.
        /// It uses the currently selected record of that type if there is one. Otherwise it creates
        /// a new instance through a constructor taking Program.GlobalVars; a type that is not a
        /// BaseDataSet yields null and returns false.
        /// </summary>
        public bool InsertNewRecordByType(Type type, string sMenuCmd, string sPrompt, string sDefaultValue)  // ie typeof(TimeLog), "New"
        {
            BaseDataSet base_data_set = GetSelectedRecord(type); // sometimes selected works ;-)
            if (base_data_set == null) base_data_set = Activator.CreateInstance(type, Program.GlobalVars) as BaseDataSet;
            if (base_data_set == null) return false; // failed

            // The name prompt is an argument here, so it appears before PromptContextMenu,
            // prefilled with sDefaultValue; its answer travels inside the MenuCmdItem.
            MenuCmdItem menuCmdItem = new MenuCmdItem(sMenuCmd, "", base_data_set, base_data_set, Prompt.PromptForValue("New Time Log", "Enter a name to proceed.", sDefaultValue, false), (cysafen.AppContext)null);// this is used later by  PromptContextMenu()
            menuCmdItem.TargetRecordset = base_data_set;
            // If PromptContextMenu returns false, the method stops before any command is
            // performed.
            if (!Globals.PromptContextMenu(menuCmdItem)) return false;

            string sValidErrMsg = "";
            MenuCmdItem sInstruction = null;
            cysafen.AppContext app_context = new cysafen.AppContext();  // this passes data back and forth between rebuilds
            // The app context carries the current selection into PerformMenuItem.
            app_context.SelectedRecordsets = GetSelectedRecordsets();
            // PerformMenuItem writes back a string in sValidErrMsg and an item in sInstruction;
            // only the string is used below.
            menuCmdItem.TargetRecordset.PerformMenuItem(sMenuCmd, menuCmdItem, app_context, out sValidErrMsg, out sInstruction);
            // The toast is shown whatever the command's outcome.
            Globals.ShowMenuCmdToast(menuCmdItem);
            // A non-empty string is passed to SetSelectGuidAfterRebuild, a rebuild is scheduled
            // with 250 as its delay, and true is returned. An empty string returns false with no
            // rebuild.
            if (!string.IsNullOrEmpty(sValidErrMsg))
            {
                SetSelectGuidAfterRebuild(sValidErrMsg);// this will select the newly created record if we can find it
                RebuildOnTimer(true, 250); //do NOT save, this is a brand new record
                return true;
            }
            return false;
        }
    }
}
