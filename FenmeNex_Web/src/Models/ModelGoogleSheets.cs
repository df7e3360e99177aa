using System;
using System.Collections.Generic;
using System.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Drive.v3;
using cysafen;

namespace FenmeNex_Web.Models
{
    /// <summary>
    /// Google Sheets export/import for the web app: the sheet and folder work is StScheduler's exporter
    /// (the same one st uses); this adds the services (the signed-in user's web OAuth tokens, or the
    /// service account), the tab list, the overwrite lookup and sharing.
    /// </summary>
    public class ModelGoogleSheets : StScheduler.GoogleSheetsServiceAccntExporter
    {
        public ModelGoogleSheets() : base(null) { }

        private BaseClientService.Initializer UserOAuthInitializer(string sUserId)
        {
            UserSet userSet = new UserSet(GlobalVars);
            userSet.QueryById(sUserId);
            string sAccessToken, sRefreshToken;
            DateTime dtExpiry;
            if (!userSet.HasOneRecord() || !userSet.LoadGoogleTokens(out sAccessToken, out sRefreshToken, out dtExpiry))
                throw new Exception("No Google account connected.");
            string sClientId, sClientSecret, sRedirectUri;
            if (!GoogleIntegrationSet.GetOrCreate(GlobalVars).LoadWebOAuthApp(out sClientId, out sClientSecret, out sRedirectUri))
                throw new Exception("Google OAuth2 app credentials are not configured.");
            var flow = new GoogleAuthorizationCodeFlow(new StScheduler.GoogleSignInInitializer
            {
                ClientSecrets = new ClientSecrets { ClientId = sClientId, ClientSecret = sClientSecret },
                Scopes = new[] { SheetsService.Scope.Spreadsheets, DriveService.Scope.DriveFile }
            });
            var token = new TokenResponse { AccessToken = sAccessToken, RefreshToken = sRefreshToken, ExpiresInSeconds = 3600 };
            return new BaseClientService.Initializer { HttpClientInitializer = new UserCredential(flow, sUserId, token), ApplicationName = "FenmeNex" };
        }

        private BaseClientService.Initializer ServiceAccountInitializer()
        {
            string sClientEmail, sPrivateKey, sProjectId;
            if (!GoogleIntegrationSet.GetOrCreate(GlobalVars).LoadServiceAccount(out sClientEmail, out sPrivateKey, out sProjectId))
                throw new Exception("Google service account credentials are not configured.");
            var credential = new ServiceAccountCredential(new ServiceAccountCredential.Initializer(sClientEmail)
            {
                Scopes = new[] { SheetsService.Scope.Spreadsheets, DriveService.Scope.Drive }
            }.FromPrivateKey(sPrivateKey));
            return new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "FenmeNex" };
        }

        public SheetsService GetUserOAuthSheetsService(string sUserId) { return new SheetsService(UserOAuthInitializer(sUserId)); }
        public DriveService GetUserOAuthDriveService(string sUserId) { return new DriveService(UserOAuthInitializer(sUserId)); }
        public SheetsService GetServiceAccountSheetsService() { return new SheetsService(ServiceAccountInitializer()); }
        public DriveService GetServiceAccountDriveService() { return new DriveService(ServiceAccountInitializer()); }

        // The id of a spreadsheet with this title (in the folder when one is given), or null.
        public string FindExistingSpreadsheetId(DriveService DriveService, string sTitle, string sFolderId)
        {
            string sQuery = "name='" + sTitle.Replace("\\", "\\\\").Replace("'", "\\'") + "' and mimeType='application/vnd.google-apps.spreadsheet' and trashed=false";
            if (!string.IsNullOrEmpty(sFolderId))
                sQuery += " and '" + sFolderId + "' in parents";
            var listReq = DriveService.Files.List();
            listReq.Q = sQuery;
            listReq.Fields = "files(id)";
            listReq.PageSize = 1;
            var list = listReq.Execute();
            return (list.Files != null && list.Files.Count > 0) ? list.Files[0].Id : null;
        }

        public void ShareSheetWithUser(DriveService DriveService, string sSpreadsheetId, string sEmail)
        {
            if (string.IsNullOrEmpty(sEmail)) return;
            var permission = new Google.Apis.Drive.v3.Data.Permission { Type = "user", Role = "writer", EmailAddress = sEmail };
            DriveService.Permissions.Create(permission, sSpreadsheetId).Execute();
        }

        public List<string> GetSheetTabNames(SheetsService Service, string sSpreadsheetId)
        {
            List<string> tabs = new List<string>();
            foreach (var sh in Service.Spreadsheets.Get(sSpreadsheetId).Execute().Sheets)
                tabs.Add(sh.Properties.Title);
            return tabs;
        }

        public DataTable ReadSheetData(SheetsService Service, string sSpreadsheetId, string sSheetName, out string sError)
        {
            return new StScheduler.GoogleSheetsServiceAccntImporter(GlobalVars).ReadSheetData(Service, sSpreadsheetId, sSheetName, out sError);
        }
    }
}
