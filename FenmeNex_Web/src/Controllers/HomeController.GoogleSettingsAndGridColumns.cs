/*
 * Serves the home controller's AJAX endpoints for Google integration settings, per-user Google
 * sign-in, printable project Gantt charts, new-customer provisioning and grid column layouts, plus
 * a helper that imports a DataTable as CSV. Each Ajax action first calls
 * CheckReestablishDatabaseConnectionAndSession and reads GlobalVars from the session, and catches
 * its own errors to return them as JSON with success false. Google sign-in spans two requests:
 * AjaxBeginGoogleOAuth stores a random state in Session["GoogleOAuthState"] and returns a consent
 * URL, and GoogleOAuthCallback compares that state before exchanging the code and saving tokens on
 * the user record. The grid column actions pass the client's layout through
 * GetDbColumnCsvLayoutString, which yields a comma-separated list of database column names, and
 * return an edited list as LayoutString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Mvc;

using System.IO;   // Path.Combine


using System.Net.Http;

using Infragistics.Web.Mvc;
using GridColumn = cysafen.GridColumn;

using Intuit.Ipp.Core;   // ServiceContext
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.Exception;
using Intuit.Ipp.LinqExtender;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.Security;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Sheets.v4;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Google.Apis.Util;

using radata;
using cysafen;
using wipdata;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        // ======================== Import helpers ========================

        /// <summary>
        /// Builds a CSV string from a DataTable and imports it as records of the given type.
        /// sImportResults is set to a success message on success; sImportError receives
        /// the error reported by the import.
        /// </summary>
        private void ImportDataTableByRecordType(GlobalVars GlobalVars, string sRecordType,
                                                  DataTable DataTable,
                                                  out string sImportResults, out string sImportError)
        {
            // Both outputs start empty, so sImportResults stays "" whenever the import fails, and
            // sImportError stays "" unless ImportRecords fills it.
            sImportResults = "";
            sImportError = "";

            // Build CSV with quoted headers from DataTable column names
            List<string> CsvLines = new List<string>();
            {
                // The header line lists each column name, escaped, in DataTable column order. Data
                // fields below are written in that same order, so header and values line up by
                // position.
                List<string> HeaderFields = new List<string>();
                foreach (DataColumn Col in DataTable.Columns)
                    HeaderFields.Add(CsvEscape(Col.ColumnName));
                CsvLines.Add(string.Join(",", HeaderFields));
            }
            foreach (DataRow Row in DataTable.Rows)
            {
                // One CSV line per row. A null cell becomes an empty field, and every other value
                // goes through its own ToString, so dates and numbers are formatted by the current
                // culture.
                List<string> Fields = new List<string>();
                foreach (DataColumn Col in DataTable.Columns)
                    Fields.Add(CsvEscape(Row[Col]?.ToString() ?? ""));
                CsvLines.Add(string.Join(",", Fields));
            }

            ImportRecordset ImportRs = new ImportRecordset(GlobalVars);

            int nTotal = 0, nInserted = 0;
            // The comma separator matches how the lines were joined. ImportRecords reports the
            // total rows and how many were new, and the difference is taken as updated: nTotal 10
            // and nInserted 7 give "10 records imported (7 new, 3 updated)".
            bool ok = ImportRs.ImportRecords(sRecordType, CsvLines, ',',
                                             out nTotal, out nInserted, out sImportError);
            if (ok)
                sImportResults = "Success!\r\n\r\n" + nTotal.ToString() + " records imported (" +
                                 nInserted.ToString() + " new, " + (nTotal - nInserted).ToString() + " updated)";
        }

        /// <summary>RFC 4180-style CSV field escaping: wrap in quotes and double any inner quotes if the field contains comma, quote, or newline.</summary>
        private static string CsvEscape(string s)
        {
            // Only fields holding a comma, double quote, CR or LF are quoted. For example, say
            // "hi" becomes "say ""hi""", while abc is returned unchanged. A null argument would
            // throw here, so the caller substitutes "" first.
            if (s.IndexOfAny(new char[] { ',', '"', '\n', '\r' }) >= 0)
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }

        // ======================== End Import helpers ========================

        public JsonResult AjaxGetGoogleIntegrationSettings()
        {
            // Returns the stored Google settings for the settings form. The service account
            // private key and the OAuth client secret are loaded but never sent; the reply carries
            // only the non-secret fields and whether each credential set exists.
            // sSuggestedRedirectUri is the absolute URL of the GoogleOAuth route on the request's
            // scheme, the same value the save and sign-in actions use.
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                cysafen.GoogleIntegrationSet GIset = cysafen.GoogleIntegrationSet.GetOrCreate(GlobalVars);
                string sSaClientEmail, sSaPrivateKey, sSaProjectId;
                bool bHasSa = GIset.LoadServiceAccount(out sSaClientEmail, out sSaPrivateKey, out sSaProjectId);
                string sOAuthClientId, sOAuthClientSecret, sOAuthRedirectUri;
                bool bHasOAuth = GIset.LoadWebOAuthApp(out sOAuthClientId, out sOAuthClientSecret, out sOAuthRedirectUri);
                return Json(new { success = true, message = "",
                    nAuthType = GIset.GetAuthType(),
                    sSaClientEmail = sSaClientEmail, sSaProjectId = sSaProjectId,
                    bHasServiceAccount = bHasSa,
                    sOAuthClientId = sOAuthClientId,
                    sSuggestedRedirectUri = Url.RouteUrl("GoogleOAuth", null, Request.Url.Scheme),
                    bHasOAuthApp = bHasOAuth }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex) { return Json(new { success = false, message = "AjaxGetGoogleIntegrationSettings: " + ex.Message }, JsonRequestBehavior.AllowGet); }
        }

        /// <summary>
        /// Saves the settings form. Blank secrets mean "keep what is stored", because
        /// AjaxGetGoogleIntegrationSettings never sends the private key or client secret back to
        /// the form.
        /// </summary>
        public JsonResult AjaxSaveGoogleIntegrationSettings(int nAuthType, string sSaClientEmail,
            string sSaPrivateKey, string sSaProjectId, string sOAuthClientId, string sOAuthClientSecret)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                cysafen.GoogleIntegrationSet GIset = cysafen.GoogleIntegrationSet.GetOrCreate(GlobalVars);
                // AuthType is stored on every save, even when both credential blocks below are
                // skipped.
                GIset.SetValue("AuthType", nAuthType.ToString());
                // An empty client email leaves the stored service account untouched, so the form
                // can save the auth type alone.
                if (!string.IsNullOrEmpty(sSaClientEmail))
                {
                    // preserve existing private key if caller passes empty string
                    string sSaPrivateKeyToSave = sSaPrivateKey;
                    // A blank key is replaced by the stored key, which is read back and saved
                    // again with the new email and project id.
                    if (string.IsNullOrEmpty(sSaPrivateKeyToSave))
                    {
                        string sExistEmail, sExistKey, sExistPid;
                        GIset.LoadServiceAccount(out sExistEmail, out sExistKey, out sExistPid);
                        sSaPrivateKeyToSave = sExistKey;
                    }
                    GIset.SaveServiceAccount(sSaClientEmail, sSaPrivateKeyToSave, sSaProjectId);
                }
                // The OAuth app follows the same rule: an empty client id skips it, and a blank
                // secret keeps the stored one.
                if (!string.IsNullOrEmpty(sOAuthClientId))
                {
                    string sExistId, sExistSecret, sExistRedirect;
                    GIset.LoadWebOAuthApp(out sExistId, out sExistSecret, out sExistRedirect);
                    string sSecretToSave = string.IsNullOrEmpty(sOAuthClientSecret) ? sExistSecret : sOAuthClientSecret;
                    // Always use the server-computed redirect URI.
                    string sSuggestedRedirectUri = Url.RouteUrl("GoogleOAuth", null, Request.Url.Scheme);
                    // The redirect URI is never taken from the request. It must equal the one used
                    // by AjaxBeginGoogleOAuth and the callback, because OAuth 2.0 requires the
                    // code exchange to repeat the redirect URI of the authorization request.
                    GIset.SaveWebOAuthApp(sOAuthClientId, sSecretToSave, sSuggestedRedirectUri);
                }
                return Json(new { success = true, message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex) { return Json(new { success = false, message = "AjaxSaveGoogleIntegrationSettings: " + ex.Message }, JsonRequestBehavior.AllowGet); }
        }

        /// <summary>
        /// Starts per-user Google sign-in. It builds an authorization-code flow from the stored
        /// OAuth app with the Sheets and Drive-file scopes and returns the consent URL.
        /// GoogleOAuthCallback answers with a script that notifies window.opener and closes its
        /// window. The action fails with a message when no OAuth app is stored.
        /// </summary>
        public JsonResult AjaxBeginGoogleOAuth()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                cysafen.GoogleIntegrationSet GIset = cysafen.GoogleIntegrationSet.GetOrCreate(GlobalVars);
                string sOAuthClientId, sOAuthClientSecret, sOAuthRedirectUri;
                if (!GIset.LoadWebOAuthApp(out sOAuthClientId, out sOAuthClientSecret, out sOAuthRedirectUri))
                    return Json(new { success = false, message = "Google OAuth2 credentials are not configured." }, JsonRequestBehavior.AllowGet);
                var FlowInit = new StScheduler.GoogleSignInInitializer
                {
                    ClientSecrets = new ClientSecrets { ClientId = sOAuthClientId, ClientSecret = sOAuthClientSecret },
                    Scopes = new[] { SheetsService.Scope.Spreadsheets, DriveService.Scope.DriveFile }
                };
                var Flow = new GoogleAuthorizationCodeFlow(FlowInit);
                // A fresh GUID per request becomes the OAuth state, and the callback rejects a
                // response whose state differs. A second sign-in started before the first finishes
                // replaces the stored value.
                string sState = Guid.NewGuid().ToString();
                // store state in session for CSRF validation on callback
                Session["GoogleOAuthState"] = sState;
                // This redirect URI must equal the one passed to ExchangeCodeForTokenAsync in the
                // callback; both come from the GoogleOAuth route on the current scheme.
                var AuthRequest = (GoogleAuthorizationCodeRequestUrl)Flow.CreateAuthorizationCodeRequest(
                    Url.RouteUrl("GoogleOAuth", null, Request.Url.Scheme));
                AuthRequest.State = sState;
                // Offline access asks Google for a refresh token alongside the access token, and
                // forcing consent makes Google issue one again on repeat sign-ins.
                AuthRequest.AccessType = "offline";
                AuthRequest.Prompt = "consent"; // always show consent so we get a refresh token
                string sAuthUrl = AuthRequest.Build().ToString();
                return Json(new { success = true, message = "", sAuthUrl = sAuthUrl }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex) { return Json(new { success = false, message = "AjaxBeginGoogleOAuth: " + ex.Message }, JsonRequestBehavior.AllowGet); }
        }

        /// <summary>
        /// Handles the redirect URI callback from Google OAuth2.
        /// Exchanges the authorization code for tokens and saves them on the current user record.
        /// Closes itself via inline script, signalling the opener that sign-in completed.
        /// </summary>
        public ActionResult GoogleOAuthCallback(string code, string state, string error)
        {
            cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
            // Runs on Google's redirect, so it answers with content rather than JSON. A denial
            // arrives in the error query value, which is HTML-encoded before being echoed.
            if (!string.IsNullOrEmpty(error))
                return Content("Google sign-in was cancelled or denied: " + HttpUtility.HtmlEncode(error));
            // validate CSRF state
            string sExpectedState = Session["GoogleOAuthState"] as string;
            // The returned state is compared with the value AjaxBeginGoogleOAuth stored, and a
            // mismatch stops before the code is used.
            if (state != sExpectedState)
                return Content("OAuth state mismatch. Please try again.");
            cysafen.GoogleIntegrationSet GIset = cysafen.GoogleIntegrationSet.GetOrCreate(GlobalVars);
            string sOAuthClientId, sOAuthClientSecret, sOAuthRedirectUri;
            // The same stored OAuth app and scopes rebuild a flow matching the one that produced
            // the consent URL.
            GIset.LoadWebOAuthApp(out sOAuthClientId, out sOAuthClientSecret, out sOAuthRedirectUri);
            var FlowInit = new StScheduler.GoogleSignInInitializer
            {
                ClientSecrets = new ClientSecrets { ClientId = sOAuthClientId, ClientSecret = sOAuthClientSecret },
                Scopes = new[] { SheetsService.Scope.Spreadsheets, DriveService.Scope.DriveFile }
            };
            var Flow = new GoogleAuthorizationCodeFlow(FlowInit);
            // "user" is the user key handed to the flow for this exchange. .Result blocks the
            // request thread until Google answers, and a failed exchange surfaces as an exception
            // thrown here.
            var Token = Flow.ExchangeCodeForTokenAsync(
                "user",
                code,
                Url.RouteUrl("GoogleOAuth", null, Request.Url.Scheme),
                CancellationToken.None).Result;
            // find current user and save tokens
            string sUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";
            cysafen.UserSet Users = new cysafen.UserSet(GlobalVars);
            Users.QueryById(sUserId);
            // Tokens go only onto the logged-in user's record; when HasOneRecord is false nothing
            // is saved, yet the close page is still returned. Expiry is UTC now plus the lifetime
            // Google reports, or 3600 seconds when none is reported, so 3599 seconds at 10:00:00
            // UTC stores 10:59:59.
            if (Users.HasOneRecord())
                Users.SaveGoogleTokens(
                    Token.AccessToken,
                    Token.RefreshToken,
                    DateTime.UtcNow.AddSeconds(Token.ExpiresInSeconds ?? 3600));
            // Render a close page that signals the opener then closes itself
            return Content(@"<script>window.opener && window.opener.OnGoogleOAuthComplete && window.opener.OnGoogleOAuthComplete(true); window.close();</script>", "text/html");
        }

        /// <summary>
        /// Reports only whether the current user has stored Google tokens, as LoadGoogleTokens'
        /// return value. The tokens and expiry are read but not sent. A session without UserLogin
        /// looks up user id "".
        /// </summary>
        public JsonResult AjaxGetGoogleAccountStatus()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                string sUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";
                cysafen.UserSet Users = new cysafen.UserSet(GlobalVars);
                Users.QueryById(sUserId);
                if (!Users.HasOneRecord())
                    return Json(new { success = false, message = "User not found." }, JsonRequestBehavior.AllowGet);
                string sAccessToken, sRefreshToken;
                DateTime dtExpires;
                bool bConnected = Users.LoadGoogleTokens(out sAccessToken, out sRefreshToken, out dtExpires);
                return Json(new { success = true, message = "",
                    bConnected = bConnected }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex) { return Json(new { success = false, message = "AjaxGetGoogleAccountStatus: " + ex.Message }, JsonRequestBehavior.AllowGet); }
        }

        /// <summary>
        /// Clears the logged-in user's Google tokens, after the same lookup as the status action;
        /// when HasOneRecord is false it answers "User not found.".
        /// </summary>
        public JsonResult AjaxClearGoogleTokens()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                string sUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";
                cysafen.UserSet Users = new cysafen.UserSet(GlobalVars);
                Users.QueryById(sUserId);
                if (!Users.HasOneRecord())
                    return Json(new { success = false, message = "User not found." }, JsonRequestBehavior.AllowGet);
                Users.ClearGoogleTokens();
                return Json(new { success = true, message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex) { return Json(new { success = false, message = "AjaxClearGoogleTokens: " + ex.Message }, JsonRequestBehavior.AllowGet); }
        }

        // The project tasks a grid of ContentType shows with this filter and settings, its SQL built here as the grid builds it
        public JsonResult AjaxGetPrintableProjectTaskGanttFromSql(string ContentType, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                // The SQL is rebuilt on the server from the same content type, filter and settings
                // JSON the grid uses, so the chart covers the tasks the grid shows. An empty
                // script is reported as not supplied.
                string sSqlScript = BuildProjectTaskGridSql(GlobalVars, ContentType, FilterJsonString, SettingsJsonString);
                if (string.IsNullOrEmpty(sSqlScript))
                    return Json(new { success = false, message = "SQL query was not supplied" }, JsonRequestBehavior.AllowGet);
                string sPrintableReport = GanttHtmlBuilder.BuildProjectTaskGanttHtml(GlobalVars, sSqlScript, "Gantt Chart");
                return Json(new { success = true, message = "", sPrintableReport = sPrintableReport }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex)
            {
                // The stack trace goes through ReplaceDirectoriesWithCodebase and is appended
                // after a <br>, so the client receives the message as HTML.
                return Json(new { success = false, message = "AjaxGetPrintableProjectTaskGanttFromSql: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// The display options are cast to RecordsetGridDisplayOptions, so a content type that
        /// yields another options type throws InvalidCastException, which the calling action
        /// reports. Columns must be set on the options before BuildGridSql reads them.
        /// </summary>
        private static string BuildProjectTaskGridSql(GlobalVars GlobalVars, string ContentType, string FilterJsonString, string SettingsJsonString)
        {
            RecordsetGridDisplayOptions DisplayOptions = (RecordsetGridDisplayOptions)CreateDisplayOptionsFromContentType(ContentType, FilterJsonString, SettingsJsonString);
            ProjectTaskSet Tasks = new ProjectTaskSet(GlobalVars);
            DisplayOptions.Columns = Tasks.InitializeGridColumns(DisplayOptions);
            return Tasks.BuildGridSql(DisplayOptions);
        }

        /// <summary>
        /// Builds the Gantt chart for the project owning the selected record, whatever its table.
        /// GetRecordSet loads the record by record and table id, GetProjectIdBase yields the
        /// project id, and every task of that project is selected.
        /// </summary>
        public JsonResult AjaxGetPrintableProjectTaskGanttFromSelectedRecord(string ContentType, string SelectedRecordId, string SelectedTableId, string SelectedDataType)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                BaseDataSet RecordSet=(new BaseDataSet(GlobalVars)).GetRecordSet(SelectedRecordId,SelectedTableId,true);
                if (RecordSet==null)
                    return Json(new { success = false, message = "Selected record could not be loaded" }, JsonRequestBehavior.AllowGet);
                string sProjectId = RecordSet.GetProjectIdBase();
                if (string.IsNullOrEmpty(sProjectId))
                    return Json(new { success = false, message = "Could not determine project from selected record" }, JsonRequestBehavior.AllowGet);
                // Any single quote in the id is doubled, as T-SQL string literals require. Tasks
                // are ordered by Order, then StartDate, then Name, so two tasks both at Order 1
                // fall back to their start dates.
                string sSqlScript = "SELECT * FROM ProjectTasks WHERE ProjectID = '" + sProjectId.Replace("'", "''") + "' ORDER BY [Order], [StartDate], [Name]";
                string sPrintableReport = GanttHtmlBuilder.BuildProjectTaskGanttHtml(GlobalVars, sSqlScript, "Gantt Chart");
                return Json(new { success = true, message = "", sPrintableReport = sPrintableReport }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex)
            {
                return Json(new { success = false, message = "AjaxGetPrintableProjectTaskGanttFromSelectedRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Provisions a customer in order: id, folder, file DSN, SQL database, catalogue entry.
        /// Each step returns failure JSON at its first problem, and nothing done by earlier steps
        /// is undone, so a folder or DSN can remain after a later failure. Success returns the id
        /// and the active customer databases.
        /// </summary>
        public JsonResult AjaxProvisionNewCustomer(string CustomerId)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();  // re-est Session if needed
                GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

                // An empty id becomes a new GUID in upper case, which is then used as both folder
                // name and database name.
                if (string.IsNullOrEmpty(CustomerId))
                {
                    // we'll use a GUID
                    CustomerId = Guid.NewGuid().ToString().ToUpper();
                }

                // The id must be a single path segment: any invalid file-name character or
                // backslash is rejected, and so is an id made only of dots and spaces, since ".."
                // trims to "" and fails.
                if (CustomerId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || CustomerId.Contains("\\") || CustomerId.Trim('.', ' ').Length == 0)
                    return Json(new { success = false, CustomerId = CustomerId, message = "Invalid customer id" }, JsonRequestBehavior.AllowGet);

                string sCodebaseFolder = AppDomain.CurrentDomain.BaseDirectory;
                string sCustomerFolder = GetCustomerFolderFromId(CustomerId);
                // Errors from CreateDirectory go to the catch block; the second Exists check
                // reports a folder that still is not there.
                if (!Directory.Exists(sCustomerFolder))
                    Directory.CreateDirectory(sCustomerFolder);
                if (!Directory.Exists(sCustomerFolder))
                    return Json(new { success = false, CustomerId = CustomerId, message = "Customer folder cannot be created: " + sCustomerFolder }, JsonRequestBehavior.AllowGet);

                // Server connection values are loaded first from SQLCredentials.txt in the
                // application folder. The same object is then pointed at the customer's DSN path
                // and database name, so CheckCreateSqlFileDsn runs with the loaded values plus
                // those two.
                string sCredentialsDsnPathname = Path.Combine(sCodebaseFolder, "SQLCredentials.txt");
                DatabaseConnection DbConnection = new DatabaseConnection();
                DbConnection.GlobalVars = new GlobalVars(GlobalVars);   // CheckCreateSqlDatabase points its GlobalVars at the server: the session's stay on its database
                DbConnection.sFileDsnPathname = sCredentialsDsnPathname;
                string sError;
                bool bSuccess = DbConnection.LoadFileDsnConnectionValues(out sError);
                if (!bSuccess)
                    return Json(new { success = false, CustomerId = CustomerId, message = sError }, JsonRequestBehavior.AllowGet);

                string sCustomerDsnPathname = Path.Combine(sCustomerFolder, "FenmeNex SQL.dsn");
                DbConnection.sFileDsnPathname = sCustomerDsnPathname;
                DbConnection.sSQLConnectDatabase = CustomerId;
                DbConnection.CheckCreateSqlFileDsn();
                // CheckCreateSqlFileDsn returns nothing, so success is judged by whether the file
                // now exists.
                if (!System.IO.File.Exists(sCustomerDsnPathname))
                    return Json(new { success = false, CustomerId = CustomerId, message = "Customer File DSN could not be created: " + sCustomerDsnPathname }, JsonRequestBehavior.AllowGet);

                string sStatus;
                bSuccess = DbConnection.CheckCreateSqlDatabase(CustomerId, out sStatus); //create the SQL Database with the proper name
                if (!bSuccess)
                    return Json(new { success = false, CustomerId = CustomerId, message = "Database could not be created: " + sStatus }, JsonRequestBehavior.AllowGet);

                // listed in the catalogue of customer databases (FenmeNex Customers.dsn) that ?cid=, the Zapier API and the scheduler read
                StCustomersDatabase StCustomersDatabase = new StCustomersDatabase(GlobalVars);
                // AddCustomer runs only when CheckConnection succeeds, and sStatus carries
                // whichever step failed. The id is passed for both AddCustomer arguments.
                if (!StCustomersDatabase.CheckConnection(out sStatus) || !StCustomersDatabase.AddCustomer(CustomerId, CustomerId, out sStatus))
                    return Json(new { success = false, CustomerId = CustomerId, message = sStatus }, JsonRequestBehavior.AllowGet);

                return Json(new { success = true, CustomerId = CustomerId, Customers = StCustomersDatabase.QueryActiveCustomerDatabases(), message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex)
            {
                return Json(new { success = false, CustomerId = CustomerId, message = "ExportContent" + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// For a base directory X:\Web\App\ this gives X:\Web\Customers\&lt;id&gt;; GetFullPath
        /// resolves the ..\ step. The id is combined as given, and AjaxProvisionNewCustomer checks
        /// it before calling.
        /// </summary>
        public string GetCustomerFolderFromId(string sCustomerId)
        {
            // Shape: <codebase parent>\Customers\CustomerID
            string sCodebaseFolder = AppDomain.CurrentDomain.BaseDirectory;
            string sUpOneFolder = Path.GetFullPath(Path.Combine(sCodebaseFolder, "..\\"));
            string sCustomersRootFolder = Path.Combine(sUpOneFolder, "Customers");
            return Path.Combine(sCustomersRootFolder, sCustomerId);
        }

        /// <summary>
        /// Returns the customer's DSN path only when the session's CustomerId is set, its folder
        /// and "FenmeNex SQL.dsn" exist, and the DSN's connection values load; any failed check
        /// returns "". The id comes from the session value, not from the argument.
        /// </summary>
        public string FindCustomerFileDsnPathname(string sCustomerId)
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            sCustomerId = SessionData.GetStringValueFromSession("CustomerId");
            if (string.IsNullOrEmpty(sCustomerId))
                return "";

            string sCustomerFolder = GetCustomerFolderFromId(sCustomerId);
            if (!Directory.Exists(sCustomerFolder))
                return "";

            string sCustomerDsnPathname = Path.Combine(sCustomerFolder, "FenmeNex SQL.dsn");
            if (!System.IO.File.Exists(sCustomerDsnPathname))
                return "";

            DatabaseConnection DbConnection = new DatabaseConnection();
            DbConnection.GlobalVars = GlobalVars;
            DbConnection.sFileDsnPathname = sCustomerDsnPathname;
            string sError;
            bool bSuccess = DbConnection.LoadFileDsnConnectionValues(out sError);
            if (!bSuccess)
                return "";

            return sCustomerDsnPathname;
        }

        /// <summary>
        /// Removes one column from the normalised layout, by name when that name is present and
        /// otherwise by position; an index outside the list changes nothing. For
        /// "Name,Date,Amount", hiding "Date" gives "Name,Amount", and an empty name with index 0
        /// gives "Date,Amount".
        /// </summary>
        public JsonResult AjaxHideGridColumn(string ContentType, string LayoutString, string HideGridDbColumn, int HideGridColumnIndex)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                LayoutString = GetDbColumnCsvLayoutString(ContentType, LayoutString);

                // When the layout normalises to nothing, the call still succeeds and returns
                // LayoutString "".
                if (string.IsNullOrEmpty(LayoutString))
                    return Json(new { success = true, LayoutString = "", message = "" }, JsonRequestBehavior.AllowGet);

                List<string> GridColumnList = LayoutString.Split(',').ToList<string>();
                if (GridColumnList.Count <= 0)
                    return Json(new { success = true, message = "" }, JsonRequestBehavior.AllowGet);

                // remove the requested column from our new list
                if (!string.IsNullOrEmpty(HideGridDbColumn) && GridColumnList.Contains(HideGridDbColumn))
                    GridColumnList.Remove(HideGridDbColumn);
                else if(HideGridColumnIndex>=0 && HideGridColumnIndex < GridColumnList.Count)
                    GridColumnList.RemoveAt(HideGridColumnIndex);

                LayoutString = string.Join(",", GridColumnList.Select(x => x.ToString()).ToArray());
                return Json(new { success = true, LayoutString = LayoutString, message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex)
            {
                return Json(new { success = false, message = "HideGridColumn: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Inserts a column into the normalised layout. Any existing copy is removed first, so the
        /// column appears only once.
        /// </summary>
        public JsonResult AjaxInsertGridColumn(string ContentType, string LayoutString, string InsertGridDbColumn, int InsertAtColumnIndex)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();  // re-est Session if needed

                if (string.IsNullOrEmpty(InsertGridDbColumn))
                    return Json(new { success = false, message = "InsertGridColumn: No column was specified" }, JsonRequestBehavior.AllowGet);

                LayoutString = GetDbColumnCsvLayoutString(ContentType, LayoutString);

                if (string.IsNullOrEmpty(LayoutString))
                    LayoutString = InsertGridDbColumn;
                else
                {
                    List<string> GridColumnList = LayoutString.Split(',').ToList<string>();
                    GridColumnList.Remove(InsertGridDbColumn); //just in case -- ya never know
                    // The position is clamped to 1..Count after that removal, so nothing goes
                    // before the first column and a large index appends. For "Name,Date,Amount",
                    // index 0 gives "Name,X,Date,Amount" and index 9 gives "Name,Date,Amount,X".
                    // If the list held only X, it is empty after removal, the index clamps to 0,
                    // and the result is "X".
                    if (InsertAtColumnIndex <= 0) InsertAtColumnIndex = 1;
                    if (InsertAtColumnIndex > GridColumnList.Count) InsertAtColumnIndex = GridColumnList.Count;
                    GridColumnList.Insert(InsertAtColumnIndex, InsertGridDbColumn);
                    LayoutString = string.Join(",", GridColumnList.Select(x => x.ToString()).ToArray());
                }
                return Json(new { success = true, LayoutString = LayoutString, message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex)
            {
                return Json(new { success = false, message = "InsertGridColumn: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Toggles sorting on one column. A column found by GetGridColumnForSort whose bCanSortBy
        /// is false ends the call with success and no LayoutString field. A column that is not
        /// found does not block the toggle.
        /// </summary>
        public JsonResult AjaxSortGridColumn(string ContentType, string LayoutString, string SortGridDbColumn, int SortGridColumnIndex)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GridColumn Column = GetGridColumnForSort(ContentType, SortGridDbColumn, SortGridColumnIndex);
                if (Column != null && !Column.bCanSortBy)
                {
                    string sIgnored = Column.sDbColumn;
                    return Json(new { success = true, message = "" }, JsonRequestBehavior.AllowGet);
                }

                // The normalised layout serves only as a guard and a fallback. The toggle runs on
                // the client's LayoutString when one is sent, and otherwise on the normalised
                // list.
                string sDbLayoutString = GetDbColumnCsvLayoutString(ContentType, LayoutString);

                if (string.IsNullOrEmpty(sDbLayoutString))
                    return Json(new { success = true, LayoutString = "", message = "" }, JsonRequestBehavior.AllowGet);

                if (string.IsNullOrEmpty(LayoutString))
                    LayoutString = sDbLayoutString;

                // Both the name and the index are passed to ToggleSortingColumn, and an empty
                // result is reported as a failure.
                List<string> GridColumnList = GridColumns.ToggleSortingColumn(LayoutString, SortGridDbColumn, SortGridColumnIndex);
                if (GridColumnList.Count <= 0)
                    return Json(new { success = false, message = "AjaxSortGridColumn cannot load columns" }, JsonRequestBehavior.AllowGet);

                LayoutString = string.Join(",", GridColumnList.Select(x => x.ToString()).ToArray());
                return Json(new { success = true, LayoutString = LayoutString, message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception ex)
            {
                return Json(new { success = false, message = "AjaxSortGridColumn: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Finds the column definition from the content type's default grid columns, built on fresh
        /// display options rather than the client's layout. A name takes precedence over the index,
        /// and the index counts into AllGridColumns. Returns null when the content type maps to no
        /// record type or the instance is not a BaseDataSet.
        /// </summary>
        private GridColumn GetGridColumnForSort(string ContentType, string SortGridDbColumn, int SortGridColumnIndex)
        {
            bool IsCategory, IsActivity, IsAdvisory, IsSpecial;
            Type RecordInfoType = BaseDataSet.GetRecordInfoFromContentType(ContentType, out IsCategory, out IsActivity, out IsAdvisory, out IsSpecial);
            if (RecordInfoType == null)
                return null;

            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
            // Activator needs the record type to have a constructor taking GlobalVars; otherwise
            // it throws, and the calling action reports the error.
            object AppTableSet = Activator.CreateInstance(RecordInfoType, GlobalVars);
            BaseDataSet RecordSet = AppTableSet as BaseDataSet;
            if (RecordSet == null)
                return null;

            RecordsetGridDisplayOptions Options = new RecordsetGridDisplayOptions(GlobalVars);
            Options.Columns = RecordSet.InitializeGridColumns(Options);
            List<GridColumn> Cols = Options.Columns.AllGridColumns;

            if (!string.IsNullOrEmpty(SortGridDbColumn))
                return GridColumns.FindGridColumnByDbName(Cols, SortGridDbColumn);
            if (SortGridColumnIndex >= 0 && SortGridColumnIndex < Cols.Count)
                return Cols[SortGridColumnIndex];
            return null;
        }

        /// <summary>
        /// Normalises a layout into a comma-separated list of database column names for the content
        /// type. The data set's grid columns are initialised, the layout is applied with
        /// BuildDisplayColumnsFromLayoutString, and GetDbColumnCsvLayoutString reads the result
        /// back. Returns "" for content types it cannot resolve.
        /// </summary>
        protected string GetDbColumnCsvLayoutString(string ContentType, string LayoutString)
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
            bool IsCategory=false, IsActivity=false, IsAdvisory=false, IsSpecial=false;
            Type RecordInfoType = BaseDataSet.GetRecordInfoFromContentType(ContentType, out IsCategory, out IsActivity, out IsAdvisory, out IsSpecial);
            if (RecordInfoType != null)
            {
                // we have table content

                object AppTableSet = Activator.CreateInstance(RecordInfoType, GlobalVars);
                BaseDataSet CurrentDataSet = AppTableSet as BaseDataSet;
                if (CurrentDataSet != null)
                {

                    // TIMESHEET content uses project task columns instead of the set created
                    // above, and an empty layout there returns "" without building default
                    // columns.
                    if (ContentType.ToUpper() == "TIMESHEET")
                    {
                        CurrentDataSet = new ProjectTaskSet(GlobalVars);
                        if (string.IsNullOrEmpty(LayoutString))
                            return "";
                    }

                    RecordsetGridDisplayOptions Options = new RecordsetGridDisplayOptions(GlobalVars);
                    Options.Columns = CurrentDataSet.InitializeGridColumns(Options);
                    Options.BuildDisplayColumnsFromLayoutString(LayoutString);
                    LayoutString = Options.GetDbColumnCsvLayoutString();
                    return LayoutString;
                }
            }
            else if (ContentType.ToLower().StartsWith("wip_group_"))
            {
                // we have WIP content
                WipData CurrentDataSet = new WipData(GlobalVars);
                // Content types starting with wip_group_ in any case have no record type. The
                // group is parsed from the whole content type string and set on both the data set
                // and the options before columns are initialised, since InitializeGridColumns
                // receives those options.
                CurrentDataSet.nGroup = WipData.StringToWipGroup(ContentType);
                WipGridDisplayOptions Options = new WipGridDisplayOptions(GlobalVars);
                Options.nWipGroup = (int)CurrentDataSet.nGroup;
                Options.Columns = CurrentDataSet.InitializeGridColumns(Options);
                Options.BuildDisplayColumnsFromLayoutString(LayoutString);
                LayoutString = Options.GetDbColumnCsvLayoutString();
                return LayoutString;
            }

            // Reached for unknown content types and for record types whose instance is not a
            // BaseDataSet.
            return "";
        }
    }
} // namespace FenmeNex_Web.Controllers
