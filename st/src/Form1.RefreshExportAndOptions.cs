using System;
using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Google.Apis.Sheets.v4;
using Google.Apis.Drive.v3;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using st;
using cysafen;
using wipdata;
using bcdata;
using rptdata;

namespace st
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		#region refresh and export
		public void ShowCustomColumnsGridView()
		{
            if (CheckSufficientLicenses() == false) { return; }
            // Get the selected recordset, or the recordset of the active grid view
            BaseDataSet oColumnSetRecordset = GetSelectedRecord(null);
            // When nothing is selected, the recordset of the active grid view becomes the column
            // set to edit. A custom-columns grid that is already active then edits its own
            // recordset.
            if (oColumnSetRecordset == null && ActiveDockContent != null && ActiveDockContent is FormRecordsetDockContent)
            {
                oColumnSetRecordset = ((FormRecordsetDockContent)ActiveDockContent).Recordset;
            }
             // Show the wait cursor
            Cursor.Current = Cursors.WaitCursor;
            // Show the grid
            FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.CUSTOMCOLUMNSGRID.ToString());
            if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
            {
                oFormRecordsetDockContent.Show();
            }
            else
            {
                AddCustomColumnsGridViewToDock();
            }
            // The grid found above is passed even when it was null and a new grid was added, so
            // the new grid is worked out inside CheckSetNewActiveDockContent.
            CheckSetNewActiveDockContent(oFormRecordsetDockContent);
            
            // Configure "Edit column" for inline LAYOUT so Save matches "view type".
            if (oColumnSetRecordset != null && ActiveDockContent != null && ActiveDockContent.DisplayOptions != null && ActiveDockContent is FormRecordsetDockContent)
            {
                ColumnSet oColumnSet = ((FormRecordsetDockContent)ActiveDockContent).Recordset as ColumnSet;
                if (oColumnSet != null)
                {
                    oColumnSet.EditColumnRecordset = oColumnSetRecordset;
                    // The edited recordset is saved as the "View type" filter, then written to the
                    // registry before the rebuild, so that Save and later reloads use that layout.
                    string sContent = oColumnSet.RecordsetToViewTypeString(oColumnSetRecordset);
                    ActiveDockContent.DisplayOptions.SetFilterValue("View type", sContent);
                    ActiveDockContent.SaveFilterToReg();
                    // The rebuild is delayed 100 ms rather than run now, so the new filter is in
                    // place before the grid reloads.
                    ActiveDockContent.RebuildOnTimer(true, 100);
                }
            }

            // The dock layout is saved after the view is shown, so the grid that was opened comes
            // back on the next start.
            SaveDockContentToFile();
            ShowGlowingRectangleOnActiveDocument();
        }
		#endregion
		#region refresh
		/// <summary>
		/// Handles the click event of the RefreshRibbonDescriptionMenuItem control. Immediately refresh all open grid views.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void RefreshRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			RebuildOnTimer(true, 250);
		}

		/// <summary>
		/// Handles the CheckBoxCheckChanged event of the RefreshRibbonCheckBox control. Sets whether to enable auto refresh or not.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void RefreshRibbonCheckBox_CheckBoxCheckChanged(object sender, System.EventArgs e)
		{
			// bSettingAutoRefresh is on while the code itself sets these ribbon controls. The
			// guard stops those changes from being treated as user edits and fed back into the
			// settings.
			if (bSettingAutoRefresh == false)
				EnableAutoRefresh(this.RefreshRibbonCheckBox.Checked);
		}

		/// <summary>
		/// Handles the TextBoxTextChanged event of the RefreshRibbonUpDown control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void RefreshRibbonUpDown_TextBoxTextChanged(object sender, System.EventArgs e)
		{
			// The same guard applies to text changes, which fire on every keystroke as well as
			// when the code sets the text.
			if (bSettingAutoRefresh == false)
				SetRefreshFromText(RefreshRibbonUpDown.TextBoxText);
		}

		/// <summary>
		/// Handles the UpButtonClicked event of the RefreshRibbonUpDown control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		private void RefreshRibbonUpDown_UpButtonClicked(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (bSettingAutoRefresh == false)
				AutoRefreshUpDown(true);
		}

		/// <summary>
		/// Handles the DownButtonClicked event of the RefreshRibbonUpDown control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
		private void RefreshRibbonUpDown_DownButtonClicked(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (bSettingAutoRefresh == false)
				AutoRefreshUpDown(false);
		}
		#endregion
		#region export
		/// <summary>
		/// Handles the Click event of the ExportExcelRibbonDescriptionMenuItem control.
        /// Exports the current grid view to Excel.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ExportExcelRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
            FileSaveAndExport("xlsx");           
		}

		/// <summary>
		/// Handles the Click event of the ExportCsvRibbonDescriptionMenuItem control.
        /// Exports the current grid view to CSV.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ExportCsvRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
            FileSaveAndExport("csv");  
		}


		/// <summary>
		/// Handles the Click event of the ExportWordRibbonDescriptionMenuItem control.
        /// Exports the current grid view recordset to Word.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ExportWordRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
            FileSaveAndExport("docx");  
		}

		/// <summary>
		/// Handles the Click event of the ExportTxtRibbonDescriptionMenuItem control.
        /// Exports the current grid view to txt.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ExportTxtRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
            FileSaveAndExport("txt"); 
		}

		/// <summary>
		/// Handles the Click event of the ExportHtmlRibbonDescriptionMenuItem control.
        /// Exports the current grid view to html.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ExportHtmlRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			FileSaveAndExport("html");
		}
       
		/// <summary>
		/// Handles the Click event of the ExportIIfRibbonDescriptionMenuItem control.
        /// Exports the current grid view to IIf.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ExportIIfRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			FileSaveAndExport("iif");
		}

        /// <summary>
		/// Handles the Click event of the ExportProjectXmlRibbonDescriptionMenuItem control.
		/// Exports the current grid view to a Project XML.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ExportProjectXmlRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			FileSaveAndExport("xml");
		}

        /// <summary>
        /// Handles the Click event of the ExportGoogleSheetsRibbonDescriptionMenuItem control.
        /// Exports the current grid view to Google Sheets (new or overwrite existing).
        /// </summary>
        private void ExportGoogleSheetsRibbonDescriptionMenuItem_Click(object sender, EventArgs e)
        {
            // Must have an active grid view as the export source
            FormRecordsetDockContent activeGridView = GetActiveDockContent() as FormRecordsetDockContent;
            if (activeGridView == null)
            {
                StToaster.ShowInfo("", "Select a grid view to export.", ToasterTime.UNTIL_CLOSED);
                return;
            }

            // Must have data
            DataTable dt = activeGridView.GridDataTable;
            // An empty grid is refused before any dialog or network call, so no empty spreadsheet
            // is ever created.
            if (dt == null || dt.Rows.Count == 0)
            {
                StToaster.ShowInfo("", "The current view has no data to export.", ToasterTime.UNTIL_CLOSED);
                return;
            }

            using (FormGoogleExport dlg = new FormGoogleExport())
            {
                dlg.DefaultSheetName = activeGridView.Text;
                // If the user has remembered export settings, skip the dialog, unless Shift is held
                if (dlg.LoadIfRemembered() && (ModifierKeys & Keys.Shift) == 0)
                {
                    // Proceed directly to export
                }
                else if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                string sSpreadsheetName = dlg.SheetName;
                if (string.IsNullOrEmpty(sSpreadsheetName)) { sSpreadsheetName = "FenmeNex Export"; }
                // The date suffix is appended after the default name has been applied, so an empty
                // name still gives something like "FenmeNex Export 2024-01-31". Because the
                // suffix changes the name each day, the overwrite search by name only finds
                // exports made on the same day.
                if (dlg.AddDateSuffix) { sSpreadsheetName = sSpreadsheetName + " " + DateTime.Now.ToString("yyyy-MM-dd"); }

                // Build service connections:
                //   1. Personal Google account (per-user OAuth) if connected
                //   2. Fall back to org-wide service account
                string sServiceError;
                SheetsService oSheetsService;
                DriveService oDriveService;
                this.BuildGoogleExportServices(out oSheetsService, out oDriveService, out sServiceError);

                // A null Sheets service means neither credential path worked, and sServiceError
                // holds the reason. A null Drive service alone is allowed; it only turns off the
                // folder and overwrite steps.
                if (oSheetsService == null)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show(sServiceError, "Google Sheets Export");
                    return;
                }

                // Any API or network failure in lookup, write, create or move ends up here. A
                // spreadsheet created before a failed move is left where it was created.
                try
                {
                    StScheduler.GoogleSheetsServiceAccntExporter exporter =
                        new StScheduler.GoogleSheetsServiceAccntExporter(Program.GlobalVars);

                    // Resolve target folder (if specified)
                    string sTargetFolderId = "";
                    if (!string.IsNullOrEmpty(dlg.DriveFolder) && oDriveService != null)
                    {
                        // A null folder id becomes "" so that the checks further down treat it as
                        // "no folder": no parents clause in the query, and no move after creation.
                        sTargetFolderId = exporter.FindOrCreateFolder(oDriveService, dlg.DriveFolder) ?? "";
                    }

                    string sSpreadsheetUrl = "";

                    // Overwrite path: find existing spreadsheet by name (in target folder, if given)
                    string sExistingId = "";
                    // Overwrite needs the Drive service to look the file up by name. Without
                    // Drive, sExistingId stays empty and the code falls through to creating a new
                    // spreadsheet.
                    if (dlg.OverrideExisting && oDriveService != null)
                    {
                        // Backslashes are escaped before quotes, so that the backslash added in
                        // front of a quote is not itself doubled. For example, O'Neil's becomes
                        // O\'Neil\'s inside the name='...' clause of the Drive query.
                        string sEscaped = sSpreadsheetName.Replace("\\", "\\\\").Replace("'", "\\'");
                        string sQuery = "name='" + sEscaped + "' and mimeType='application/vnd.google-apps.spreadsheet' and trashed=false";
                        if (!string.IsNullOrEmpty(sTargetFolderId))
                        {
                            // When a folder is given, the name search is limited to that folder,
                            // so a spreadsheet with the same name in another folder is not
                            // overwritten.
                            sQuery = sQuery + " and '" + sTargetFolderId + "' in parents";
                        }
                        Google.Apis.Drive.v3.FilesResource.ListRequest listReq = oDriveService.Files.List();
                        listReq.Q = sQuery;
                        listReq.Fields = "files(id)";
                        // With a page size of 1, only one match is taken when several spreadsheets
                        // share the name. Which one is overwritten then depends on the order Drive
                        // returns them in.
                        listReq.PageSize = 1;
                        Google.Apis.Drive.v3.Data.FileList list = listReq.Execute();
                        if (list.Files != null && list.Files.Count > 0) { sExistingId = list.Files[0].Id; }
                    }

                    if (!string.IsNullOrEmpty(sExistingId))
                    {
                        // Get the spreadsheet's first sheet name and sheetId
                        Google.Apis.Sheets.v4.SpreadsheetsResource.GetRequest getReq = oSheetsService.Spreadsheets.Get(sExistingId);
                        getReq.Fields = "sheets.properties(title,sheetId)";
                        Google.Apis.Sheets.v4.Data.Spreadsheet spreadsheet = getReq.Execute();
                        // An existing spreadsheet is overwritten in its first tab only, whatever
                        // that tab is called. "Sheet1" is used only when the Get returns no
                        // sheets, so any other tabs are left as they are.
                        string sFirstSheetName = (spreadsheet.Sheets != null && spreadsheet.Sheets.Count > 0) ? spreadsheet.Sheets[0].Properties.Title : "Sheet1";
                        // Sheet ids come back as a nullable long, and the writer takes an int, so
                        // the value is narrowed without an overflow check. A spreadsheet with no
                        // sheets, or an id that is missing, gives 0.
                        int iFirstSheetId = (spreadsheet.Sheets != null && spreadsheet.Sheets.Count > 0) ? unchecked((int)spreadsheet.Sheets[0].Properties.SheetId.GetValueOrDefault(0)) : 0;

                        // Overwrite: clear + write into first tab
                        exporter.WriteDataTableToSheet(oSheetsService, sExistingId, sFirstSheetName, dt, true, iFirstSheetId);
                        sSpreadsheetUrl = "https://docs.google.com/spreadsheets/d/" + sExistingId;
                    }
                    else
                    {
                        // Create new
                        sSpreadsheetUrl = exporter.CreateAndPopulateSheet(oSheetsService, dt, sSpreadsheetName, "Sheet1");

                        // If a folder was chosen, move the new spreadsheet there
                        if (!string.IsNullOrEmpty(sTargetFolderId) && oDriveService != null)
                        {
                            // The new id is taken by cutting the fixed prefix off the URL that
                            // CreateAndPopulateSheet returns. If that URL ever has a different
                            // prefix, this yields a wrong id, or throws when the URL is shorter
                            // than the prefix.
                            string sNewId = sSpreadsheetUrl.Substring("https://docs.google.com/spreadsheets/d/".Length);
                            exporter.MoveSheetToFolder(oDriveService, sNewId, sTargetFolderId);
                        }
                    }

                    Cursor.Current = Cursors.Default;
                    DialogResult dr = MessageBox.Show("Export complete.\r\n\r\nOpen in Google Sheets?\r\n" + sSpreadsheetUrl,
                        "Google Sheets Export", MessageBoxButtons.YesNo);
                    if (dr == DialogResult.Yes)
                    {
                        System.Diagnostics.Process.Start(sSpreadsheetUrl);
                    }
                }
                catch (Exception ex)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show("Google Sheets export error:\r\n\r\n" + ex.Message, "Google Sheets Export");
                }
            }
        }

        /// <summary>
        /// Builds SheetsService and DriveService for export.
        /// Tries the current user's personal Google account first (OAuth).
        /// Falls back to the org-wide service account if the user has no personal account connected.
        /// </summary>
        private void BuildGoogleExportServices(out SheetsService sheetsService,
                                               out DriveService driveService,
                                               out string sError)
        {
            // All outputs are set first so that every early return leaves null services and either
            // an empty or a filled-in error.
            sheetsService = null;
            driveService = null;
            sError = "";

            // With no login, the personal-account step is skipped and only the service account is
            // tried.
            string sUserId = (Program.GlobalVars.UserLogin != null) ? Program.GlobalVars.UserLogin.sUserId : "";

            // 1. Personal account: load UserSet and try OAuth via GoogleOAuthHandler
            if (!string.IsNullOrEmpty(sUserId))
            {
                // Load the UserSet of the logged-in user
                cysafen.UserSet oUserSet = new cysafen.UserSet(Program.GlobalVars);
                oUserSet.QueryById(sUserId);
                if (oUserSet.HasOneRecord())
                {
                    string sAccessToken, sRefreshToken;
                    DateTime dtExpiry;
                    // OAuth is tried only when the user record has stored Google tokens.
                    // GoogleOAuthHandler is given the user id, not the tokens read here.
                    if (oUserSet.LoadGoogleTokens(out sAccessToken, out sRefreshToken, out dtExpiry))
                    {
                        string sOAuthError;
                        sheetsService = GoogleOAuthHandler.GetSheetsService(Program.GlobalVars, sUserId, out sOAuthError);
                        driveService  = GoogleOAuthHandler.GetDriveService(Program.GlobalVars, sUserId, out sOAuthError);
                        // Success depends on the Sheets service alone. If Sheets fails, both
                        // services are cleared so that a Drive service from the personal account
                        // is never paired with service-account Sheets.
                        if (sheetsService != null) { return; }
                        sheetsService = null;
                        driveService = null;
                    }
                }
            }

            // 2. Fallback: org-wide service account
            string sEmail, sKey, sClockToken;
            // LoadServiceAccount returning false is the only path that sets the "no credentials"
            // message. sClockToken is not used here.
            if (!cysafen.GoogleIntegrationSet.GetOrCreate(Program.GlobalVars).LoadServiceAccount(out sEmail, out sKey, out sClockToken))
            {
                sError = "No Google credentials configured. Connect a personal account or configure a service account in Tools > Google Integration.";
                return;
            }

            try
            {
                Google.Apis.Auth.OAuth2.ServiceAccountCredential oCred = new Google.Apis.Auth.OAuth2.ServiceAccountCredential(
                    new Google.Apis.Auth.OAuth2.ServiceAccountCredential.Initializer(sEmail)
                    {
                        Scopes = new[] {
                            Google.Apis.Sheets.v4.SheetsService.Scope.Spreadsheets,
                            Google.Apis.Drive.v3.DriveService.Scope.DriveFile
                        }
                    }.FromPrivateKey(sKey));
                sheetsService = new SheetsService(new Google.Apis.Services.BaseClientService.Initializer()
                {
                    HttpClientInitializer = oCred,
                    ApplicationName = "FenmeNex"
                });
                driveService = new DriveService(new Google.Apis.Services.BaseClientService.Initializer()
                {
                    HttpClientInitializer = oCred,
                    ApplicationName = "FenmeNex"
                });
            }
            catch (Exception ex)
            {
                sError = "Service account credential error: " + ex.Message;
                sheetsService = null;
                driveService = null;
            }
        }
		#endregion

		#region imports and exports
		/// <summary>
		/// Handles the Click event of the ImportScheduledDescriptionMenuItem control.
		/// Shows the Scheduled Imports grid view.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ImportScheduledDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowScheduledImports();
		}

		/// <summary>
		/// Handles the Click event of the ExportScheduledDescriptionMenuItem control.
		/// Shows the Scheduled Exports grid view.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ExportScheduledDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowScheduledExports();
		}
		#endregion
        #region project assistant

        /// <summary>
		/// Handles the Click event of the ProjectAssistantRibbonOrbMenuItem control.
		/// Calls the ShowProjectAssistant method.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ProjectAssistantRibbonOrbMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowProjectAssistant();
		}
		#endregion
		#region about
		/// <summary>
		/// Handles the Click event of the AboutWebsiteRibbonDescriptionMenuItem control.
		/// Opens the FenmeNex website in the user's default browser.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void AboutWebsiteRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowFenmeNexWebsite();
		}

		/// <summary>
		/// Handles the Click event of the AboutVideosRibbonDescriptionMenuItem control.
		/// Opens the FenmeNex videos page in the user's default browser.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void AboutVideosRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowFenmeNexVideoWebpage();
		}

		/// <summary>
		/// Handles the Click event of the AboutSupportRibbonDescriptionMenuItem control.
		/// Opens the Contact Support page in the user's default browser.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void AboutSupportRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowFenmeNexContactWebpage();
		}

		/// <summary>
		/// Handles the Click event of the AboutBuyNowRibbonDescriptionMenuItem control.
		/// Opens the FenmeNex website Store webpage in the user's default browser.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void AboutBuyNowRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowFenmeNexStoreWebpage();
		}

		private void AboutUpdatesRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			// The flag marks this check as started by the user, as opposed to a background check,
			// before the check begins.
			bUserUpdateCheck = true;
			CheckForUpdatesNow();
			StToaster.ShowInfo("Checking For Updates", "Checking now... This may take a few minutes.\r\n\r\nWatch the notification bar for updates.", ToasterTime.T10_SECONDS);
			ShowNotification("Checking for updates now... This may take a few minutes.", "");
		}

		/// <summary>
		/// Handles the Click event of the AboutVersionRibbonDescriptionMenuItem control.
		/// Opens the About box.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void AboutVersionRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowAboutBox();
		}
		#endregion
		#region user account
		/// <summary>
		/// Handles the Click event of the LoginUserRibbonButton control.
		/// Opens the User Login form.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void LoginUserRibbonButton_Click(object sender, System.EventArgs e)
		{
			// The login is saved to the registry after the dialog closes, including when the user
			// cancels it.
			OpenUserLoginForm();
			SaveUserLoginToReg();
		}
		/// <summary>
		/// Handles the Click event of the LoginPasswordRibbonButton control.
        /// Opens the Change Password form.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void LoginPasswordRibbonButton_Click(object sender, System.EventArgs e)
		{
			// Get the login userid that has logged in
			string sUserId = "";
			if (Program.GlobalVars.UserLogin != null)
			{
				sUserId = Program.GlobalVars.UserLogin.sUserId;
			}
			// Get the UserSet for this user
			BaseDataSet oBaseDataSet = new BaseDataSet(Program.GlobalVars);
			UserSet oUserSet		 = new UserSet(Program.GlobalVars);
			// Both the password form and the Active Directory check need the user record. With no
			// login, sUserId is "" and this lookup is expected to return null.
			UserSet oUserSetParent   = oBaseDataSet.GetUserSet(sUserId, false);
			if (oUserSetParent == null)
			{
				MessageBox.Show("There seems to be something wrong with your login.\r\n\r\nPlease restart FenmeNex.");
				return;
			}

			// If this user's AuthType is Active Directory then tell the user
            // they can not change their password at FenmeNex,
            // they MUST change their password at windows,
            // that is the only way to change an AD password!

            //	- Authorization type, 1: FenmeNex (SHA2-256), 2: Active Directory
			string sAuthInfo = "";
			// Authorization type 2 is Active Directory, whose password can only be changed in
			// Windows. The type is looked up through parent records, so it may be inherited rather
			// than set on the user.
			if (oUserSet.GetAuthTypeThroughParents(sUserId, out sAuthInfo) == 2)
			{
				MessageBox.Show("It looks like your account is set up for Active Directory.\r\n\r\nYou must change your password on Windows instead.");
				return;
			}

			// Change the password
            FormChangePassword oFormChangePassword = new FormChangePassword();
            // The form gets the record found by GetUserSet, not oUserSet, which is only used for
            // the auth-type check.
            oFormChangePassword.UserSet = oUserSetParent;
            oFormChangePassword.ShowDialog();
        }
		/// <summary>
		/// Updates the login name in the ribbon.
		/// </summary>
		private void UpdateLoginName()
		{
			if (Program.GlobalVars.UserLogin != null)
			{
				this.LoginUserRibbonButton.Text = Program.GlobalVars.UserLogin.sUsername;
			}
		}
		#endregion
        #region ai and ms project and quickbooks
        /// <summary>
        /// Handles the Click event of the AiRibbonButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void AiRibbonButton_Click(object sender, System.EventArgs e)
        {
			ShowAiGridView();
        }
        
		/// <summary>
        /// Handles the Click event of the MsProjectRibbonButton control.
		/// Opens the MS Project Integration Settings form.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void MsProjectRibbonButton_Click(object sender, System.EventArgs e)
        {
			ShowMsProjectIntegration();
		}

		/// <summary>
        /// Handles the Click event of the QuickBooksRibbonButton control.
		/// Opens the QuickBooks form.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void QuickBooksRibbonButton_Click(object sender, System.EventArgs e)
        {
			ShowQbIntegration();
		}
		#endregion
        #region scripts
        /// <summary>
		/// Handles the Click event of the ScriptsRibbonButton control.
		/// Shows the Scripts grid view.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ScriptsRibbonButton_Click(object sender, System.EventArgs e)
		{
			ShowScriptGridView();
		}
		#endregion
		#region options
		/// <summary>
		/// Handles the Click event of the ApproveTimeRibbonButton control.
		/// Shows the Approve Timesheets grid view.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ApproveTimeRibbonButton_Click(object sender, System.EventArgs e)
		{
			ShowApproveTimesheetsGridView();
		}
		#endregion
		#region options: preferences
		/// <summary>
		/// Handles the CheckBoxCheckChanged event of the EditGridNameRibbonCheckBox control.
		/// Saves the Edit Grid Name setting to the Windows Registry.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void EditGridNameRibbonCheckBox_CheckBoxCheckChanged(object sender, System.EventArgs e)
		{
			Globals.SetRegKey("FenmeNex\\Prefs", "Can edit grid name", this.EditGridNameRibbonCheckBox.Checked ? "1" : "0");
		}

		/// <summary>
		/// Handles the CheckBoxCheckChanged event of the LoginAtStartupRibbonCheckBox control.
		/// Saves the Login At Startup setting to the Windows Registry.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void LoginAtStartupRibbonCheckBox_CheckBoxCheckChanged(object sender, System.EventArgs e)
		{
			Globals.SetRegKey("FenmeNex\\Prefs", "Login", this.LoginAtStartupRibbonCheckBox.Checked ? "1" : "0");
		}

		/// <summary>
		/// Handles the CheckBoxCheckChanged event of the ShowToasterMessagesRibbonCheckBox control.
		/// 1. Saves the user's Toaster Messages setting to the Windows Registry.
		/// 2. Sets the static StToaster field in StToaster.cs.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ShowToasterMessagesRibbonCheckBox_CheckBoxCheckChanged(object sender, System.EventArgs e)
		{
			bool bShowToasterMessages = ShowToasterMessagesRibbonCheckBox.Checked;
			// 1
			Globals.SetRegKey("FenmeNex\\Prefs", "Show toaster messages", bShowToasterMessages ? "1" : "0");
			// 2
			StToaster.DisplayToasterMessages = bShowToasterMessages;
		}

		/// <summary>
		/// Handles the DropDownItemClicked event of the HoursFmtRibbonComboBox control.
		/// Sets the user's hour format.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RibbonItemEventArgs"/> instance containing the event data.</param>
		private void HoursFmtRibbonComboBox_DropDownItemClicked(object sender, System.Windows.Forms.RibbonItemEventArgs e)
		{
			// bSettingOptions is on while the code fills the option controls, so loading
			// preferences does not write them back or start a rebuild.
			if (bSettingOptions) { return; }
			// A click on the drop-down that has no item is ignored, so the format is never set to
			// null.
			if (e == null || e.Item == null) { return; }
			// Save the user's selection for Hour Format to the sHoursDisplayFormat property
			// in BaseDataSet.cs
			BaseDataSet.sHoursDisplayFormat = e.Item.Value;
			// Save to the registry
			Globals.SetRegKey("FenmeNex\\Prefs", "Hour format", BaseDataSet.sHoursDisplayFormat);
			// Refresh the Timesheet Task data
			RebuildOnTimer(true, 250);
		}
		 
		/// <summary>
		/// Handles the TextBoxTextChanged event of the DefaultMileageRibbonTextBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void DefaultMileageRibbonTextBox_TextBoxTextChanged(object sender, System.EventArgs e)
		{
			// The same loading guard applies here. Without it, setting the text at startup would
			// clamp the value, save it and start a rebuild.
			if (bSettingOptions) { return; }
			// Get the Default Mileage Rate
			Program.GlobalVars.DefaultMileageRate = Globals.StringToDouble(this.DefaultMileageRibbonTextBox.TextBoxText);
			// If the default is < 0, set to 0
			Program.GlobalVars.DefaultMileageRate = Math.Max(Program.GlobalVars.DefaultMileageRate, 0);
			// If the default is > 100, set to 100
			Program.GlobalVars.DefaultMileageRate = Math.Min(Program.GlobalVars.DefaultMileageRate, 100);

			// FenmeNex always stores the mileage rate as a thousandths value,
			// GvDefaultMileageRate: 3 = 3.000, 2 = 2.000 etc.
			string sTemp = (Program.GlobalVars.DefaultMileageRate * 1000).ToString();

			// Save the default mileage to the Windows Registry
			Globals.SetRegKey("FenmeNex\\Prefs", "Mileage rate", sTemp);	
			
			// Refresh the Timesheet Task data
			RebuildOnTimer(true, 250);
		}
		#endregion
        #region grid views
        /// <summary>
		/// Shows the Approve Timesheets grid view.
		/// </summary>
        public void ShowApproveTimesheetsGridView()
        {
			if (CheckSufficientLicenses() == false) { return; }
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormTextboxDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.APPROVETIMESHEETS.ToString());
			// A grid that was found but has no DockPanel has been closed, so a new one is added
			// instead of calling Show on it.
			if (oFormTextboxDockContent != null && oFormTextboxDockContent.DockPanel != null)
			{
				oFormTextboxDockContent.Show();
			}
			else
			{
				AddApproveTimesheetsGridViewToDock();
			}
			// The same pattern is used in every Show method: find the grid by content type, reuse
			// it if it is still docked, otherwise add a new one, make it active, then save the
			// layout.
			CheckSetNewActiveDockContent(oFormTextboxDockContent);
            SaveDockContentToFile();
			ShowGlowingRectangleOnActiveDocument();
		}
		/// <summary>
		/// Shows the Lock Date Ranges grid view.
		/// </summary>
		public void ShowLockDateRangesGridView()
		{
			if (CheckSufficientLicenses() == false) { return; }
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormTextboxDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.LOCKDATERANGESGRID.ToString());
			if (oFormTextboxDockContent != null && oFormTextboxDockContent.DockPanel != null)
			{
				oFormTextboxDockContent.Show();
			}
			else
			{
				AddLockDateRangesGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormTextboxDockContent);
			SaveDockContentToFile();
			ShowGlowingRectangleOnActiveDocument();
		}

		/// <summary>
		/// Shows the Milestone grid view.
		/// </summary>
		public void ShowMilestoneGridView()
		{
			if (CheckSufficientLicenses() == false) { return; }
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.MILESTONEGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddMilestoneGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
			ShowGlowingRectangleOnActiveDocument();
		}

		/// <summary>
		/// Shows the Email Accounts grid view.
		/// </summary>
		public void ShowEmailAccountsGridView()
		{
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.EMAILACCOUNTSGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddEmailAccountsGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}
        /// <summary>
		/// Shows the Email Outbox grid view.
		/// </summary>
		public void ShowEmailOutboxGridView()
		{
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.EMAILOUTBOXGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddEmailOutboxGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}
        /// <summary>
		/// Shows the Email Sent grid view.
		/// </summary>
		public void ShowEmailSentGridView()
		{
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.EMAILSENTGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddEmailSentGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}
        /// <summary>
		/// Shows the Required Scans grid view.
		/// </summary>
		public void ShowRequiredScansGridView()
		{
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.BARCODEREQGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddRequiredScansGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}
        /// <summary>
		/// Shows the barcode macros grid view.
		/// </summary>
		public void ShowBarcodeMacrosGridView()
		{
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.BARCODEMACROSGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddBarcodeMacrosGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}
        /// <summary>
        /// Shows the barcode rules grid view.
        /// </summary>
        public void ShowBarcodeRulesGridView()
        {
            // Show the wait cursor
            Cursor.Current = Cursors.WaitCursor;
            // Show the grid
            FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.BARCODERULESGRID.ToString());
            if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
            {
                oFormRecordsetDockContent.Show();
            }
            else
            {
                AddBarcodeRulesGridViewToDock();
            }
            CheckSetNewActiveDockContent(oFormRecordsetDockContent);
            SaveDockContentToFile();
        }
        /// <summary>
		/// Shows the custom reports grid view.
		/// </summary>
		public void ShowCustomReportsGridView()
		{
			if (CheckSufficientLicenses() == false) { return; }
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.CUSTOMREPORTSGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddCustomReportsGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}
        /// <summary>
		/// Shows the Scheduled Reports grid view.
		/// </summary>
        public void ShowScheduledReports()
        {
			ShowScheduledReportsGridView();
        }
		/// <summary>
		/// Shows the Scheduled Reports grid view.
		/// </summary>
		public void ShowScheduledReportsGridView()
		{
			if (CheckSufficientLicenses() == false) { return; }
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.SCHEDULEDREPORTSGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddScheduledReportsGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}
		/// <summary>
		/// Shows the Scheduled Imports grid view.
		/// </summary>
		public void ShowScheduledImports()
		{
			if (CheckSufficientLicenses() == false) { return; }
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.SCHEDULEDIMPORTSGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddScheduledImportsGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}
		/// <summary>
		/// Shows the Scheduled Exports grid view.
		/// </summary>
		public void ShowScheduledExports()
		{
			if (CheckSufficientLicenses() == false) { return; }
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.SCHEDULEDEXPORTSGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddScheduledExportsGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}

		/// <summary>
		/// Shows the Scheduled Scripts grid view.
		/// </summary>
		public void ShowScheduledScripts()
		{
			if (CheckSufficientLicenses() == false) { return; }
			// Show the wait cursor
			Cursor.Current = Cursors.WaitCursor;
			// Show the grid
			FormRecordsetDockContent oFormRecordsetDockContent = (FormRecordsetDockContent)FindDockContentByDescription(BaseDataSet.CONTENTTYPE.SCHEDULEDSCRIPTSGRID.ToString());
			if (oFormRecordsetDockContent != null && oFormRecordsetDockContent.DockPanel != null)
			{
				oFormRecordsetDockContent.Show();
			}
			else
			{
				AddScheduledScriptsGridViewToDock();
			}
			CheckSetNewActiveDockContent(oFormRecordsetDockContent);
			SaveDockContentToFile();
		}
		#endregion
		#region email account setup
		/// <summary>
		/// Handles the Click event of the EmailSetupRibbonDescriptionMenuItem control.
		/// Shows the Email Accounts grid view.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void EmailSetupRibbonDescriptionMenuItem_Click(object sender, System.EventArgs e)
		{
            ShowEmailAccountsGridView();
		}
        #endregion
        #region project task links
        /// <summary>
		/// Opens the task links form for the currently selected Project task.
		/// </summary>
        public void ShowProjectTaskLinksForm()
        {
            // Create the FormTaskLinks
            BaseDataSet oProjectTaskSet = GetSelectedRecord(typeof(ProjectTaskSet));
            // GetSelectedRecord is filtered by type, so a selection of any other kind gives null
            // here.
            if (oProjectTaskSet == null)
            {
				// The message asks the user to select a task on the Project Tasks page, because
				// that is where a selection of this type comes from.
				StToaster.ShowInfo("", "Open the Project Tasks page, then select a project task to use this command!", ToasterTime.UNTIL_CLOSED);
				return; 
			}
            FormTaskLinks oFormTaskLinks = new FormTaskLinks((ProjectTaskSet)oProjectTaskSet);
            oFormTaskLinks.ShowDialog();
        }
        /// <summary>
        /// Select the project task with record ID sRecordId.
        /// Open the links form for this project task.
        /// </summary>
        public void OnProjectTaskLinkImageClicked(string sContentType, string sDbTable, string sRecordId)
        {
            // Instantiate a project task
            ProjectTaskSet oProjectTaskSet = new BaseDataSet(Program.GlobalVars).GetProjectTaskSet(sRecordId, false);  
			// The task is loaded by id, not taken from the selection, so a click on a link image
			// works even when another row is selected.
			if (oProjectTaskSet == null)
			{
				StToaster.ShowInfo("", "Open the Project Tasks page, then select a project task to use this command!", ToasterTime.UNTIL_CLOSED);
				return;
			}
			// Select the project task and open the FormTaskLinks
			SelectRecord(oProjectTaskSet);
            ShowProjectTaskLinksForm();
        }
        /// <summary>
        /// Stop any existing timers, start a timer with this project task. 
        /// </summary>
        public void OnProjectTaskStartTimerImageClicked(string sContentType, string sDbTable, string sRecordId)
        {
            // Instantiate a project task
            ProjectTaskSet oProjectTaskSet = new BaseDataSet(Program.GlobalVars).GetProjectTaskSet(sRecordId, false);
            if (oProjectTaskSet == null)
            {
				StToaster.ShowInfo("", "Open the Project Tasks page, then select a project task to use this command!", ToasterTime.UNTIL_CLOSED);
				return; 
			}
			// Select the project task
			SelectRecord(oProjectTaskSet);
            // Start a timer
            string sStoppedInfo = "";
            // Any running timer for this user is stopped before the new one starts, so the user
            // never has two timers running. UserLogin is dereferenced here without a null check,
            // so this path needs a logged-in user.
            new TaskSet(Program.GlobalVars).StopTimerByUser(Program.GlobalVars.UserLogin.sUserId, false, false, ref sStoppedInfo);
            string sNewTimelogRecordId = "";
            new TaskSet(Program.GlobalVars).StartTimerByValues( Program.GlobalVars.UserLogin.sUserId,
                                                                oProjectTaskSet.GetProjectId(), 
																oProjectTaskSet.GetSubprojectId(), 
																oProjectTaskSet.GetCategoryId(),
                                                                oProjectTaskSet.GetGUID(), 
																ref sNewTimelogRecordId, 
																0); // EntryType 0: a timer
            // The new timelog is read back by the id the start call filled in. An empty or unknown
            // id shows the warning instead of the success message.
            TaskSet oTimelogSet = new BaseDataSet(Program.GlobalVars).GetTimelogSet(sNewTimelogRecordId, false);
            if (oTimelogSet == null)
            {
				StToaster.ShowWarning("", "Hmm, timer could not be started!", ToasterTime.UNTIL_CLOSED);
				return;
			}
			string sMessage = "Timer started:\r\n";
			sMessage = sMessage + "    " + oTimelogSet.GetStartTimeAsString() + "\r\n";
			sMessage = sMessage + "    " + oTimelogSet.GetProjectName()+ "\r\n";
			// The task line is shown only when the timelog has a task name, so there is no blank
			// line under the project name.
			if (string.IsNullOrEmpty(oTimelogSet.GetProjectTaskName()) == false)
			{
				sMessage = sMessage + "    " + oTimelogSet.GetProjectTaskName() + "\r\n";
			}
			StToaster.ShowSuccess("Timer", sMessage, ToasterTime.UNTIL_CLOSED);
		}
		#endregion
	}
}
