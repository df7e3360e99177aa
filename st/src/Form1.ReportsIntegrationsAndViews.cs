/*
 * Opens, reshows and docks the main window's views, drives report file actions, and builds the
 * QuickBooks and Google account menus. Most view openers share one pattern: check licenses, look
 * up existing dock content by its content-type name, show it if it is still attached to a dock
 * panel, otherwise add a new one, then update the active content and save the dock layout. Report
 * save, rename and delete act only on the active dock content, and only when it is a report view.
 * The integration menus are context menus shown at the cursor, and their click handlers choose an
 * action by comparing the item's tag value with constants. The form also has a one-shot startup
 * timer that opens the project assistant when no projects exist, and a routine that loads option
 * defaults from the registry into ribbon controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Media;
using System.Windows.Forms;
using System.Dynamic;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;

using WeifenLuo.WinFormsUI.Docking;

using cysafen;
using rptdata;
using cal;

namespace st
{
	public partial class Form1 : Form
	{
#region public_methods
		public void ShowBarcodeView()
		{
			// A failed license check stops here, before the cursor changes or any view is docked.
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			// This is a direct cast, so content found under this name that is not a
			// FormBarcodeScanView throws InvalidCastException instead of being treated as missing.
			FormBarcodeScanView barcodeScanView = (FormBarcodeScanView)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.BARCODESCAN.ToString()));
			// Content that still exists but no longer belongs to a dock panel is handled like
			// missing content, and a fresh view is added.
			if (barcodeScanView != null && barcodeScanView.DockPanel != null)
			{
				barcodeScanView.Show();
			}
			else
			{
				AddBarcodeScanViewToDock();
			}

			// Activation runs before SaveDockContentToFile, so the saved layout reflects this
			// view.
			CheckSetNewActiveDockContent(barcodeScanView);
			SaveDockContentToFile();
			
			ShowGlowingRectangleOnActiveDocument();
		}

		public void ShowTapToStartView()
		{
			// The tap-to-start preference is stored as "1" before the view is shown.
			Globals.SetRegKey(@"FenmeNex\Barcode", "Show Tap To Start", "1");

			ShowBarcodeView();

			// The lookup is repeated because ShowBarcodeView returns nothing. If no view exists
			// afterwards, for example when the license check failed and none was docked earlier,
			// the tap-to-start panel step is skipped.
			FormBarcodeScanView barcodeScanView = (FormBarcodeScanView)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.BARCODESCAN.ToString()));
			if (barcodeScanView != null)
			{
				barcodeScanView.ShowTapToStartPanel();
			}
		}

		public void ShowReportView()
		{
			// An empty path is passed on to ReloadReport or AddReportViewToDock unchanged.
			ShowReportViewWithPathName("");
		}

		public void ChooseReportAndShowReportView()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			// Cancelling the file dialog leaves every view as it was.
			if (dlg.ShowDialog() != DialogResult.OK)
				return;

			string sPathName = dlg.FileName;

			string sVerifyMsg = "";
			// Only files that pass VerifyReportFile reach the view. On failure, the verifier's
			// message is shown after a fixed prefix and nothing is loaded.
			if (!FormReportView.VerifyReportFile(sPathName, out sVerifyMsg))
			{
				sVerifyMsg = "The report cannot be loaded!\r\n\r\n" + sVerifyMsg;
				MessageBox.Show(sVerifyMsg);
				return;
			}

			ShowReportViewWithPathName(sPathName);

			// This runs even when ShowReportViewWithPathName returned early because of the license
			// check.
			ShowGlowingRectangleOnActiveDocument();
		}

		public void ShowReportViewWithPathName(string sRptPathname)
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			// Unlike the barcode lookup, this uses 'as', so content of another type gives null and
			// a new report view is added.
			FormReportView reportView = FindDockContentByDescription(BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString()) as FormReportView;
			if (reportView != null && reportView.DockPanel != null)
			{
				reportView.Show();
				// An already docked view is reused and reloaded with the given path, even when
				// that path is empty.
				reportView.ReloadReport(sRptPathname);
			}
			else
			{
				AddReportViewToDock(sRptPathname);
			}

			CheckSetNewActiveDockContent(reportView);
			SaveDockContentToFile();
		}

		public void SaveReport()
		{
			// Only the currently active dock content is considered, and any type other than
			// FormReportView gives null and shows a toast. The same guard and message appear in
			// SaveReportAs, RenameReport and DeleteReport.
			FormReportView activeReportView = GetActiveDockContent() as FormReportView;
			if (activeReportView == null)
			{
				StToaster.ShowInfo("", "First select the report to save, then try again.");
				return;
			}
			activeReportView.SaveReport();
		}

		public void SaveReportAs()
		{
			FormReportView activeReportView = GetActiveDockContent() as FormReportView;
			if (activeReportView == null)
			{
				StToaster.ShowInfo("", "First select the report to save, then try again.");
				return;
			}
			activeReportView.SaveReportAs();
		}

		public void RenameReport()
		{
			FormReportView activeReportView = GetActiveDockContent() as FormReportView;
			if (activeReportView == null)
			{
				StToaster.ShowInfo("", "First select the report to save, then try again.");
				return;
			}
			activeReportView.RenameReport();
		}

		public void DeleteReport()
		{
			FormReportView activeReportView = GetActiveDockContent() as FormReportView;
			if (activeReportView == null)
			{
				StToaster.ShowInfo("", "First select the report to save, then try again.");
				return;
			}
			activeReportView.DeleteReport();
		}

		public void ShowProjectAssistant()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			// The assistant is opened through a static call on FormAssistant, not as dock content
			// of this form.
			FormAssistant.ShowProjectAssistant();
		}

		public void ShowInvoiceGridView()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			// Same find-or-add pattern as the barcode view. The cast is direct, so content found
			// under this name must be a FormRecordsetDockContent.
			FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.INVOICEGRID.ToString()));
			if (gridCtrl != null && gridCtrl.DockPanel != null)
			{
				gridCtrl.Show();
			}
			else
			{
				AddInvoiceGridViewToDock();
			}

			CheckSetNewActiveDockContent(gridCtrl);
			SaveDockContentToFile();
		}

		public void ShowToolControlGridView()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.TOOLCONTROLGRID.ToString()));
			if (gridCtrl != null && gridCtrl.DockPanel != null)
			{
				gridCtrl.Show();
			}
			else
			{
				AddToolControlGridViewToDock();
			}

			CheckSetNewActiveDockContent(gridCtrl);
			SaveDockContentToFile();
		}

        public void ShowExpenseTypesGridView()
        {
            if (!CheckSufficientLicenses())
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.EXPENSETYPEGRID.ToString()));
            if (gridCtrl != null && gridCtrl.DockPanel != null)
            {
                gridCtrl.Show();
            }
            else
            {
                AddExpenseTypeGridViewToDock();
            }

            CheckSetNewActiveDockContent(gridCtrl);
            SaveDockContentToFile();

            // Like the barcode view, the expense grids also highlight the active document once the
            // layout is saved.
            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowExpenseTripsGridView()
        {
            if (!CheckSufficientLicenses())
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.EXPENSETRIPGRID.ToString()));
            if (gridCtrl != null && gridCtrl.DockPanel != null)
            {
                gridCtrl.Show();
            }
            else
            {
                AddExpenseTripGridViewToDock();
            }

            CheckSetNewActiveDockContent(gridCtrl);
            SaveDockContentToFile();

            ShowGlowingRectangleOnActiveDocument();
        }

        public void ShowExpenseAccountsGridView()
        {
            if (!CheckSufficientLicenses())
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.EXPENSEACCNTGRID.ToString()));
            if (gridCtrl != null && gridCtrl.DockPanel != null)
            {
                gridCtrl.Show();
            }
            else
            {
                AddExpenseAccountGridViewToDock();
            }

            CheckSetNewActiveDockContent(gridCtrl);
            SaveDockContentToFile();

            ShowGlowingRectangleOnActiveDocument();
        }

		public void ShowBillingRatesGridView()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.BILLINGRATESGRID.ToString()));
			if (gridCtrl != null && gridCtrl.DockPanel != null)
			{
				gridCtrl.Show();
			}
			else
			{
				AddBillingRatesGridViewToDock();
			}

			CheckSetNewActiveDockContent(gridCtrl);
			SaveDockContentToFile();
		}

		public void ShowUserLicensesGridView()
		{
            // Unlike the other openers, this one never calls CheckSufficientLicenses, so the
            // licenses grid opens whatever the license check would report.
            Cursor.Current = Cursors.WaitCursor;

			FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.LICENSESGRID.ToString()));
			if (gridCtrl != null && gridCtrl.DockPanel != null)
			{
				gridCtrl.Show();
			}
			else
			{
				AddUserLicensesGridViewToDock();
			}

			CheckSetNewActiveDockContent(gridCtrl);
			SaveDockContentToFile();
		}

		public void ShowProjectRevenueChartView()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			FormRecordsetDockContent chartView = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.PROJECTREVENUECHART.ToString()));
			if (chartView != null && chartView.DockPanel != null)
			{
				chartView.Show();
			}
			else
			{
				AddProjectRevenueChartViewToDock();
			}

			CheckSetNewActiveDockContent(chartView);
			SaveDockContentToFile();
		}

		public void ShowHolidayGridView()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.HOLIDAYSGRID.ToString()));
			if (gridCtrl != null && gridCtrl.DockPanel != null)
			{
				gridCtrl.Show();
			}
			else
			{
				AddHolidaysGridViewToDock();
			}

			CheckSetNewActiveDockContent(gridCtrl);
			SaveDockContentToFile();
		}

		public void ShowScriptGridView()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.SCRIPTGRID.ToString()));
			if (gridCtrl != null && gridCtrl.DockPanel != null)
			{
				gridCtrl.Show();
			}
			else
			{
				AddScriptsGridViewToDock();
			}

			CheckSetNewActiveDockContent(gridCtrl);
			SaveDockContentToFile();
		}

		public void ShowAiGridView()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			// After the license check, the logged-in user must also hold UR_AI_ACCESS. Without it,
			// a warning toast is shown and no grid is opened.
			UserSet users = new UserSet(Program.GlobalVars);
			if (!users.LoggedInUserHasRight(Program.GlobalVars.UserLogin, UserSet.UR_AI_ACCESS))
			{
				StToaster.ShowWarning("", "Your user rights do not allow access to AI chat.\r\n\r\nCheck with your administrator.");
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.AIGRID.ToString()));
			if (gridCtrl != null && gridCtrl.DockPanel != null)
			{
				gridCtrl.Show();
			}
			else
			{
				AddAiGridViewToDock();
			}

			CheckSetNewActiveDockContent(gridCtrl);
			SaveDockContentToFile();
		}

        public void ShowRoleGridView()
        {
            if (!CheckSufficientLicenses())
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.ROLEGRID.ToString()));
            if (gridCtrl != null && gridCtrl.DockPanel != null)
            {
                gridCtrl.Show();
            }
            else
            {
                AddRolesGridViewToDock();
            }

            CheckSetNewActiveDockContent(gridCtrl);
            SaveDockContentToFile();
        }

		public void ShowMsProjectIntegration()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			// The task grid is shown first, then FileSaveAndExport is called with "xml".
			ShowProjectTaskGridView();

			FileSaveAndExport("xml");
		}

        public void ShowQbIntegration()
        {
            if (!CheckSufficientLicenses())
            {
                return;
            }

            // This only builds and shows the menu. The chosen action runs later in
            // ClickQuickBooksContextMenuItem.
            BuildQuickBooksContextMenuStrip();
        }

        public void BuildQuickBooksContextMenuStrip()
        {
            ContextMenuStrip cms = new ContextMenuStrip();

            // Each real entry uses its constant for both text and value, and the click handler
            // compares the tag's ValueText with the same constants.
            Globals.AddContextMenuItem(cms.Items, new TreeListItem(QBD_IMPORT_CUST, QBD_IMPORT_CUST),
                                       "", new EventHandler(ClickQuickBooksContextMenuItem));

            // Separator entries get distinct values ("nosel1", "nosel2") but are wired to the same
            // handler as the real entries.
            Globals.AddContextMenuItem(cms.Items, new TreeListItem("-", "nosel1"), "",
                                       new EventHandler(ClickQuickBooksContextMenuItem));

            Globals.AddContextMenuItem(cms.Items, new TreeListItem(QBD_EXPORT_TIME, QBD_EXPORT_TIME),
                                       "", new EventHandler(ClickQuickBooksContextMenuItem));

            Globals.AddContextMenuItem(cms.Items, new TreeListItem(QBD_EXPORT_EXP, QBD_EXPORT_EXP),
                                       "", new EventHandler(ClickQuickBooksContextMenuItem));

            Globals.AddContextMenuItem(cms.Items, new TreeListItem("-", "nosel2"), "",
                                       new EventHandler(ClickQuickBooksContextMenuItem));

            Globals.AddContextMenuItem(cms.Items, new TreeListItem(QBD_EXPORT_IIF, QBD_EXPORT_IIF),
                                       "", new EventHandler(ClickQuickBooksContextMenuItem));

            // Cursor.Position is in screen coordinates, so it is converted to this form's client
            // coordinates before the menu is shown relative to the form.
            cms.Show(this, PointToClient(Cursor.Position));
        }

        private void ClickQuickBooksContextMenuItem(object sender, EventArgs e)
        {
            // The handler needs the TreeListItem stored in the item's Tag. A sender or Tag of any
            // other type is ignored silently.
            ToolStripItem menuItem = sender as ToolStripItem;
            if (menuItem == null)
            {
                return;
            }

            TreeListItem menuItemValue = menuItem.Tag as TreeListItem;
            if (menuItemValue == null)
            {
                return;
            }

            if (menuItemValue.ValueText == QBD_IMPORT_CUST)
            {
                // Each action creates its own QuickBooksFC instance, so nothing is shared between
                // menu clicks.
                QuickBooksFC QB = new QuickBooksFC();
                QB.ImportCustomersAndJobsFromQuickBooks();
                return;
            }

            if (menuItemValue.ValueText == QBD_EXPORT_TIME)
            {
                QuickBooksFC QB = new QuickBooksFC();
                QB.ExportTimelogsToQuickBooks();
                return;
            }

            if (menuItemValue.ValueText == QBD_EXPORT_EXP)
            {
                QuickBooksFC QB = new QuickBooksFC();
                QB.ExportExpensesToQuickBooks();
                return;
            }

            if (menuItemValue.ValueText == QBD_EXPORT_IIF)
            {
                // The IIF export switches to the timelog grid first, then calls FileSaveAndExport
                // with "iif".
                ShowTimelogGridView();
                
                FileSaveAndExport("iif");
                return;
            }
        }

        public void ShowGoogleAccountIntegration()
        {
            // The integration dialog is modal and is disposed by the using block when it closes.
            using (FormGoogleIntegration frm = new FormGoogleIntegration())
            {
                frm.ShowDialog(this);
            }
        }

        public void BuildGoogleAccountContextMenuStrip()
        {
            ContextMenuStrip cms = new ContextMenuStrip();

            Globals.AddContextMenuItem(cms.Items, new TreeListItem(GS_CONNECT, GS_CONNECT),
                                       "", new EventHandler(ClickGoogleAccountContextMenuItem));

            Globals.AddContextMenuItem(cms.Items, new TreeListItem("-", "nosel1"), "",
                                       new EventHandler(ClickGoogleAccountContextMenuItem));

            Globals.AddContextMenuItem(cms.Items, new TreeListItem(GS_DISCONNECT, GS_DISCONNECT),
                                       "", new EventHandler(ClickGoogleAccountContextMenuItem));

            Globals.AddContextMenuItem(cms.Items, new TreeListItem("-", "nosel2"), "",
                                       new EventHandler(ClickGoogleAccountContextMenuItem));

            Globals.AddContextMenuItem(cms.Items, new TreeListItem(GS_STATUS, GS_STATUS),
                                       "", new EventHandler(ClickGoogleAccountContextMenuItem));

            cms.Show(this, PointToClient(Cursor.Position));
        }

        /// <summary>
        /// Reads the tag value the same way as the QuickBooks handler. A sender or tag of the wrong
        /// type returns without any message.
        /// </summary>
        private void ClickGoogleAccountContextMenuItem(object sender, EventArgs e)
        {
            ToolStripItem menuItem = sender as ToolStripItem;
            if (menuItem == null) return;

            TreeListItem menuItemValue = menuItem.Tag as TreeListItem;
            if (menuItemValue == null) return;

            if (menuItemValue.ValueText == GS_CONNECT)
            {
                string errMsg;
                GoogleOAuthHandler oauth = new GoogleOAuthHandler(Program.GlobalVars);
                // If the OAuth flow cannot start, its error text is shown and the sign-in dialog
                // is never opened.
                if (!oauth.StartOAuthFlow(out errMsg))
                {
                    MessageBox.Show(errMsg, "Google Sign-In", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                using (FormGoogleOAuth frm = new FormGoogleOAuth(oauth))
                {
                    DialogResult result = frm.ShowDialog(this);
                    // Only OK and Abort produce a message. Any other dialog result, such as a
                    // cancel, closes quietly.
                    if (result == DialogResult.OK)
                    {
                        MessageBox.Show("Your Google account has been connected.", "Google Sign-In", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else if (result == DialogResult.Abort)
                    {
                        // The failure text combines the handler's ErrorMessage and RedirectUri
                        // with setup instructions.
                        MessageBox.Show("Google sign-in failed: " + oauth.ErrorMessage +
                            "\r\n\r\nThe Windows desktop app requires an OAuth client of type \"Desktop app\" (not \"Web application\") in Google Cloud Console." +
                            "\r\n\r\nTo fix: go to Google Cloud Console → APIs & Services → Credentials → Create Credentials → OAuth client ID → select \"Desktop app\". " +
                            "Enter the new Client ID and Client Secret in the Google Integration settings." +
                            "\r\n\r\nRedirect URI used: " + oauth.RedirectUri,
                            "Google Sign-In", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            else if (menuItemValue.ValueText == GS_DISCONNECT)
            {
                // With no logged-in user, the id is an empty string, which is still passed to
                // QueryById.
                string sUserId = (Program.GlobalVars.UserLogin != null ? Program.GlobalVars.UserLogin.sUserId : "");
                UserSet users = new UserSet(Program.GlobalVars);
                users.QueryById(sUserId);

                // Tokens are cleared only when the query returns exactly one record. Otherwise
                // nothing changes and no message is shown.
                if (users.HasOneRecord())
                {
                    users.ClearGoogleTokens();
                    MessageBox.Show("Your Google account has been disconnected.", "Google Account", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else if (menuItemValue.ValueText == GS_STATUS)
            {
                string sUserId = (Program.GlobalVars.UserLogin != null ? Program.GlobalVars.UserLogin.sUserId : "");
                UserSet users = new UserSet(Program.GlobalVars);
                users.QueryById(sUserId);

                // Status needs exactly one matching user record. Zero or several records show
                // "User not found."
                if (!users.HasOneRecord())
                {
                    MessageBox.Show("User not found.", "Google Account Status", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                string sRefreshToken, sCalendarId;
                DateTime dtTokenExpiry;
                // Only the returned connected flag is used here. The token, calendar id and expiry
                // come back as out values and are ignored.
                bool bConnected = users.LoadGoogleTokens(out sRefreshToken, out sCalendarId, out dtTokenExpiry);
                // This redirect URI is a fixed literal used only in the status text, not a value
                // read from GoogleOAuthHandler.
                string sFixedRedirectUri = "http://127.0.0.1:54321/";
                string sSetupStatus = "\r\n\r\nSetup requires an OAuth client of type \"Desktop app\" in Google Cloud Console (APIs & Services → Credentials → Create Credentials → OAuth client ID → Desktop app). " +
                    "Redirect URI used by this app: " + sFixedRedirectUri;
                MessageBox.Show(bConnected ? "Google account is connected." + sSetupStatus : "No Google account connected. Use \"Connect Google Account\" to sign in." + sSetupStatus,
                    "Google Account Status", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void GoogleAccountRibbonButton_Click(object sender, EventArgs e)
        {
            // The ribbon button opens the integration dialog, not the connect/disconnect context
            // menu.
            ShowGoogleAccountIntegration();
        }

		public void ShowProjectControlGridView()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.PROJECTCONTROLGRID.ToString()));
			if (gridCtrl != null && gridCtrl.DockPanel != null)
			{
				gridCtrl.Show();
			}
			else
			{
				AddProjectControlGridViewToDock();
			}

			CheckSetNewActiveDockContent(gridCtrl);
			SaveDockContentToFile();
		}

		public void ShowAttachmentsGridView()
		{
			if (!CheckSufficientLicenses())
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			FormRecordsetDockContent gridCtrl = (FormRecordsetDockContent)(FindDockContentByDescription(BaseDataSet.CONTENTTYPE.ATTACHMENTSGRID.ToString()));
			if (gridCtrl != null && gridCtrl.DockPanel != null)
			{
				gridCtrl.Show();
			}
			else
			{
				AddAttachmentsGridViewToDock();
			}

			CheckSetNewActiveDockContent(gridCtrl);
			SaveDockContentToFile();
		}
#endregion


#region private_methods
        /// <summary>
        /// Starts a 500 ms Windows Forms timer, so the tick runs on the UI thread after the form
        /// has had time to finish loading. Each call creates a new timer and stores it in the
        /// field.
        /// </summary>
        public void CheckOpenProjectAssistantOnTimer()
        {
            CheckOpenProjectAssistantTimer = new Timer();
            CheckOpenProjectAssistantTimer.Interval = 500; // .5 seconds
            CheckOpenProjectAssistantTimer.Tick += new EventHandler(CheckOpenProjectAssistantTimer_Tick);
            CheckOpenProjectAssistantTimer.Start();
        }

        private void CheckOpenProjectAssistantTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once.
            CheckOpenProjectAssistantTimer.Stop();

            BaseDataSet cysaFen = new BaseDataSet(Program.GlobalVars);
            // Loads the global project set into Program.GlobalVars, which the next checks read
            // instead of this local object.
            cysaFen.GetGlobalProjectSet(true);
            if (Program.GlobalVars.GlobalProjectSet == null)
            {
                return;
            }

            // The assistant opens only when the project set loaded and holds zero records. A null
            // set or any existing project returns without opening it.
            if (Program.GlobalVars.GlobalProjectSet.GetNumRecords() > 0)
            {
                return;
            }

            // ShowProjectAssistant still runs its own license check.
            ShowProjectAssistant();
        }

        private void ribbon1_ActiveTabChanged(object sender, EventArgs e)
        {
            // Switching ribbon tabs refreshes the timer status button, the same as
            // TimerRibbonTab_ActiveChanged.
            UpdateTimerStatusRibbonButtonOnTimer();
        }

        private void TimerRibbonTab_ActiveChanged(object sender, EventArgs e)
        {
            UpdateTimerStatusRibbonButtonOnTimer();
        }

		private void SetupOptionsDefaults()
		{
            // bSettingOptions is true for the whole routine, so a nested call returns at once
            // instead of rebuilding the controls again.
            if (bSettingOptions) return;
		    bSettingOptions = true;

		    string sDefaultMileageRate = Globals.GetRegKey(@"FenmeNex\Prefs", "Mileage rate");
            string sHourFmt = Globals.GetRegKey(@"FenmeNex\Prefs", "Hour format");
            // A missing or empty hour format falls back to "hh.mm".
            if (string.IsNullOrEmpty(sHourFmt))
                sHourFmt = "hh.mm";

            HoursFmtRibbonComboBox.DropDownItems.Clear();
            // Each display choice becomes a RibbonLabel. The stored format selects the item whose
            // value matches it without regard to case; if none matches, SelectedItem is left as it
            // was.
            List<TreeListItem> choices = new List<TreeListItem>(System.Linq.Enumerable.Cast<TreeListItem>(BaseDataSet.GetHoursDisplayChoices()));
            foreach (TreeListItem choice in choices)
            {
                RibbonLabel rl = new RibbonLabel();
                rl.Text = choice.Text;
                rl.Value = choice.ValueText;
                HoursFmtRibbonComboBox.DropDownItems.Add(rl);
                if (String.Compare(rl.Value, sHourFmt, true) == 0)
                    HoursFmtRibbonComboBox.SelectedItem = rl;
            }

            // Have to set this value here so the initial display works out properly for the user
            BaseDataSet.sHoursDisplayFormat = sHourFmt;
            
            // Only use the stored rate if there's a sensible value there
            double iMR = Globals.StringToDouble(sDefaultMileageRate);

			// The stored rate is an integer scaled by 1000: a stored 35 becomes 0.035. A result
			// outside the open range 0 to 100, such as a stored 0 or 150000, leaves the existing
			// default rate in place.
			iMR /= 1000;		// 35 -> .035
			if (iMR > 0 && iMR < 100)
                Program.GlobalVars.DefaultMileageRate = iMR;
            // The "c3" currency format shows three decimals, so 0.035 appears as 0.035 in the
            // current culture's currency format.
            DefaultMileageRibbonTextBox.TextBoxText = Program.GlobalVars.DefaultMileageRate.ToString("c3");

            LoginAtStartupRibbonCheckBox.Checked = Globals.GetRegKeyAsBool(@"FenmeNex\Prefs", "Login");

            string sShowToasterMsgs = Globals.GetRegKey(@"FenmeNex\Prefs", "Show toaster messages");

            // Toaster messages default to on. An empty value or "1" gives true, and any other
            // value, for example "0", gives false.
            bool bShowToasterMsgs = (String.IsNullOrEmpty(sShowToasterMsgs) || sShowToasterMsgs == "1") ? true : false;

            ShowToasterMessagesRibbonCheckBox.Checked = bShowToasterMsgs;
            // The flag drives both the ribbon checkbox and the static StToaster switch, so both
            // agree after startup.
            StToaster.DisplayToasterMessages = bShowToasterMsgs;

            // The guard is cleared only at the end, after every control has been set.
            bSettingOptions = false;
		}
#endregion
	}
}
