/*
 * Serves the home controller's AJAX actions for moving data in and out of the application:
 * per-user API keys, the export and import menu entries, uploaded import files, file exports of
 * grid views or reports, and export to or import from Google Sheets. Every action first calls
 * CheckReestablishDatabaseConnectionAndSession and then reads GlobalVars from the session, and
 * that object is handed to each data set and model it builds. Each action returns a JSON object
 * with at least Success and Message, and catches exceptions so the client always receives that
 * shape. The Sheets actions share ParseSpreadsheetId and GetImportSheetsService, which try the
 * user's own OAuth tokens before the service account.
 */
using FenmeNex_Web.Models;

namespace FenmeNex_Web.Controllers
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Security;
    using cysafen;
    using rptdata;
    using Microsoft.Owin.Security.Cookies;
    using Microsoft.Owin.Security;
    using Microsoft.Owin.Security.DataHandler;

    public partial class HomeController : Controller
    {
        // ===============================================================================================
        [HttpPost]
        public JsonResult AjaxGenerateZapierApiKey()
        {
            // Any exception is turned into a Success=false reply prefixed with the action name;
            // unlike the export and import actions, no stack trace is appended.
            try
            {
                // This must run before the session read on the next line, because GlobalVars is
                // taken from the session that this call re-establishes.
                this.CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars GlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                string sUserId = GlobalVars.UserLogin.sUserId;
                // The key set works against the session's GlobalVars, and the key is generated for
                // the logged-in user's id read just above.
                cysafen.ZapierApiKeySet apikeys = new cysafen.ZapierApiKeySet(GlobalVars);
                string sKey;
                string sError;
                // GenerateNewKey reports failure through its return value, and sError is then
                // passed back to the client unchanged as Message.
                if (!apikeys.GenerateNewKey(sUserId, "Zapier", out sKey, out sError))
                    return this.Json(new { Success = false, Message = sError }, JsonRequestBehavior.AllowGet);

                // The hint is at most the first eight characters: a 40-character key gives its
                // first 8, and a key shorter than 8 is returned whole, so Substring never runs
                // past the end.
                string sKeyHint = sKey.Length >= 8 ? sKey.Substring(0, 8) : sKey;
                // Only this response carries the full key alongside the hint.
                return this.Json(new { Success = true, ApiKey = sKey, KeyHint = sKeyHint, Message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return this.Json(new { Success = false, Message = "AjaxGenerateZapierApiKey: " + ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        // ===============================================================================================
        [HttpPost]
        public JsonResult AjaxRevokeZapierApiKey()
        {
            // Same pattern as key generation: session check, GlobalVars, user id, then a single
            // key-set call whose false result and sError become the reply.
            try
            {
                this.CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars GlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();
                string sUserId = GlobalVars.UserLogin.sUserId;
                cysafen.ZapierApiKeySet apikeys = new cysafen.ZapierApiKeySet(GlobalVars);
                string sError;
                // Only the current user's id is passed, so the revocation covers that user;
                // failure text from sError goes back as Message.
                if (!apikeys.RevokeAllForUser(sUserId, out sError))
                    return this.Json(new { Success = false, Message = sError }, JsonRequestBehavior.AllowGet);

                // Success carries no data beyond an empty Message.
                return this.Json(new { Success = true, Message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return this.Json(new { Success = false, Message = "AjaxRevokeZapierApiKey: " + ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        // ===============================================================================================
        public JsonResult AjaxBuildExportMenuItems()
        {
            // Each menu entry sent to the client names a client-side function in OnClickFunction
            // and an inline icon in Html, which is built from a 16-pixel image turned into a
            // base64 data URL.
            try
            {
                // Re-established even though no data is read here, matching every other action
                // before it touches image helpers.
                this.CheckReestablishDatabaseConnectionAndSession();
                // All entries must share one anonymous type (same member names, types and order),
                // or the implicitly typed array will not compile; the divider therefore still
                // supplies empty OnClickFunction and Html strings and marks itself with Id
                // "cm_divider" and Text "-".
                var options = new[]
                {
                    new { Id = "", Text = "Excel (*.xlsx)", OnClickFunction = "OnExportExcelXlsx()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSEXCEL,       16)) + "\">"},
                    new { Id = "", Text = "Excel (*.csv)",  OnClickFunction = "OnExportExcelCsv()",  Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSEXCEL,       16)) + "\">"},
                    new { Id = "", Text = "Word (*.docx)",  OnClickFunction = "OnExportWordDocx()",  Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSWORD,        16)) + "\">"},
                    new { Id = "", Text = "Plain text (*.txt)", OnClickFunction = "OnExportTextTxt()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.TEXT,          16)) + "\">"},
                    new { Id = "", Text = "Browser file (*.html)", OnClickFunction = "OnExportBrowserHtml()", Html     = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.HTML,          16)) + "\">"},
                    new { Id = "", Text = "QuickBooks Timer file (*.iif)",  OnClickFunction = "OnExportQuickBooksTimer()",  Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.QUICKBOOKS,       16)) + "\">"},
                    new { Id = "", Text = "MS Project XML Tasks (*.xml)", OnClickFunction = "OnExportMsProjectXML()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSPROJECT, 16)) + "\">"},
                    new { Id = "", Text = "MS Project MPP Tasks (*.mpp)", OnClickFunction = "OnExportMsProjectMPP()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSPROJECT, 16)) + "\">"},
                    new { Id = "", Text = "Google Sheets", OnClickFunction = "OnExportGoogleSheets(e)", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.GRID, 16)) + "\">"},
                    new { Id = "cm_divider", Text = "-", OnClickFunction = "", Html = ""},
                    new { Id = "", Text = "Scheduled Exports", OnClickFunction = "ShowScheduledExports()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.EXPORT,          16)) + "\">"},
                };

                // The array is serialized as Options in the order declared, which is the order the
                // menu shows.
                return this.Json(new { Success = true, Message = "", Options = options }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // The stack trace is passed through ReplaceDirectoriesWithCodebase and joined with
                // "<br>" so the message can be shown as HTML.
                return this.Json(new { Success = false, Message = "BuildExportMenuItems: " + ex.Message + "<br>" + HomeController.ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        // ===============================================================================================
        public JsonResult AjaxBuildImportMenuItems()
        {
            // Built the same way as the export menu; the OnClickFunction names here are the client
            // handlers that start each import.
            try
            {
                this.CheckReestablishDatabaseConnectionAndSession();
                // The divider entry again keeps the shared shape so the array's element type stays
                // uniform.
                var options = new[]
                {
                    new { Id = "", Text = "Project Tasks (*.csv, *.xlsx)", OnClickFunction = "OnImportProjectTasks()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_PROJECTTASK_ENABLED,      16)) + "\">"},
                    new { Id = "", Text = "Time Logs (*.csv, *.xlsx)",     OnClickFunction = "OnImportTimelogs()",     Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_TIMELOG_ENABLED,      16)) + "\">"},
                    new { Id = "", Text = "Expenses (*.csv, *.xlsx)",      OnClickFunction = "OnImportExpenses()",     Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_EXPENSE_ENABLED,      16)) + "\">"},
                    new { Id = "", Text = "Users and groups (*.csv, *.xlsx)", OnClickFunction = "OnImportUsers()",    Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_USER_ENABLED,         16)) + "\">"},
                    new { Id = "", Text = "Clients (*.csv, *.xlsx)",       OnClickFunction = "OnImportClients()",      Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_CLIENT_ENABLED,       16)) + "\">"},
                    new { Id = "", Text = "Projects (*.csv, *.xlsx)",      OnClickFunction = "OnImportProjects()",     Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_PROJECT_ENABLED,      16)) + "\">"},
                    new { Id = "", Text = "Inventory (*.csv, *.xlsx)",     OnClickFunction = "OnImportInventory()",    Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.RECORD_INVENTORY_ENABLED,    16)) + "\">"},
                    new { Id = "", Text = "MS Project XML Tasks (*.xml)",  OnClickFunction = "OnImportMsProjectXml()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSPROJECT,                 16)) + "\">"},
                    new { Id = "", Text = "MS Project MPP Tasks (*.mpp)",  OnClickFunction = "OnImportMsProjectMpp()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.MSPROJECT,                 16)) + "\">"},
                    new { Id = "", Text = "Google Sheets",                 OnClickFunction = "OnImportFromGoogleSheets()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.GRID,                           16)) + "\">"},
                    new { Id = "cm_divider", Text = "-", OnClickFunction = "", Html = ""},
                    new { Id = "", Text = "Scheduled Imports", OnClickFunction = "ShowScheduledImports()", Html = "<img src=\"" + cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.IMPORT,                         16)) + "\">"},
                };

                // Returned with the same Success/Message/Options shape as the export menu so the
                // client can build both menus with one routine.
                return this.Json(new { Success = true, Message = "", Options = options }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Error reply mirrors the export menu's, stack trace included.
                return this.Json(new { Success = false, Message = "BuildImportMenuItems: " + ex.Message + "<br>" + HomeController.ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        // =============================================================================================================
        public JsonResult AjaxUploadImportFile()
        {
            // The flow is: validate the upload, read its bytes, classify it from its MIME type and
            // form key, then hand it to exactly one importer; each branch returns its own reply,
            // and anything unclassified falls through to the unknown-type reply.
            try
            {
                this.CheckReestablishDatabaseConnectionAndSession();
                // GlobalVars from the session is passed to every importer below.
                GlobalVars GlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

                // Checked before the keys, so an empty request reports missing files rather than a
                // missing key.
                if ((Request.Files == null) || (Request.Files.Count == 0))
                    return this.Json(new { Success = false, Message = "No files were uploaded" }, JsonRequestBehavior.AllowGet);

                // The form key of the upload is required because it names both the target table
                // and the special import kinds.
                if ((Request.Files.Keys == null) || (Request.Files.Keys.Count == 0))
                    return this.Json(new { Success = false, Message = "The key value for the uploaded file was missing" }, JsonRequestBehavior.AllowGet);

                // Only the first uploaded file and its key are used; any further files in the
                // request are ignored.
                HttpPostedFileBase hpfbFile = Request.Files[0];
                // The key serves as the table id for grid imports and as the type marker "mpp",
                // "xml-project" or "rpx-report" for the others.
                string sKey = Request.Files.Keys[0];
                string sFilename = hpfbFile.FileName;

                // Try to get the selected record id, so that we can import onto a certain project
                string sSelectedTableId = "";
                // The selected table and record come from form fields so that project imports know
                // which project to import into.
                string sSelectedRecordId = "";
                // Record stays null unless the lookup below succeeds.
                BaseDataSet Record = null;
                // Failure of the form reads or of QueryRecordset is caught here and leaves Record
                // null; grid and report imports never look at Record, and the project branches
                // check it themselves.
                try
                {
                    sSelectedTableId = Request.Form.Get("SelectedTableId");
                    sSelectedRecordId = Request.Form.Get("SelectedRecordId");
                    // QueryRecordset turns the table id and record id into a loaded data set for
                    // the selected row.
                    Record = this.QueryRecordset(sSelectedTableId, sSelectedRecordId);
                }
                catch (Exception ex) { string sEx = ex.Message; }


                // A zero ContentLength is rejected before any buffer is allocated.
                if ((hpfbFile == null) || (hpfbFile.ContentLength == 0))
                    return this.Json(new { Success = false, Message = "The uploaded file was zero-length" }, JsonRequestBehavior.AllowGet);

                // An empty key cannot be classified or used as a table id, so it is rejected here.
                if (String.IsNullOrEmpty(sKey))
                    return this.Json(new { Success = false, Message = "The key value for the uploaded file was empty" }, JsonRequestBehavior.AllowGet);

                // Read in file data
                byte[] byteDataBuffer = new byte[hpfbFile.ContentLength];
                // A single Read fills the buffer sized to ContentLength; the returned byte count
                // is kept only for the zero check below.
                int iFileLength = hpfbFile.InputStream.Read(byteDataBuffer, 0, hpfbFile.ContentLength);

                // These counters are filled by the importer's out parameters and used only in the
                // success message.
                int nImported = 0;
                int nNew = 0;
                string sError = "";

                // Set by whichever importer branch runs.
                bool bSuccess = false;

                // A read that returned no bytes is treated as unreadable even though ContentLength
                // was non-zero.
                if (iFileLength == 0)
                    return this.Json(new { Success = false, Message = "The uploaded file could not be read" }, JsonRequestBehavior.AllowGet);

                // Classification uses lowercase substrings of the MIME type plus the key; the
                // flags can overlap, and the if/else chain below gives priority to grid, then the
                // bIsMsProjectFile case, then project XML, then the bIsQuickBooksFile case, then
                // reports.
                bool bIsGridFile = hpfbFile.ContentType.ToLower().Contains("text");
                // Office Open XML and spreadsheet MIME types are grid files too, so an .xlsx
                // upload goes to the record importer.
                bIsGridFile |= (hpfbFile.ContentType.ToLower().Contains("openxmlformats-officedocument") || hpfbFile.ContentType.ToLower().Contains("spreadsheet"));
                // A type containing "csv" is noted separately because it may lack the "text"
                // substring.
                bool bIsCsvFile = hpfbFile.ContentType.ToLower().Contains("csv");
                // Either the MIME type or the key "mpp" marks the binary project-file branch.
                bool bIsMsProjectFile = (hpfbFile.ContentType.ToLower().Contains("ms-project") || sKey.ToLower() == "mpp");
                // Project XML is recognised only by its key, not by MIME type.
                bool bIsMsProjectXmlFile = (sKey.ToLower() == "xml-project");
                bool bIsQuickBooksFile = (hpfbFile.ContentType.ToLower().Contains("iif"));
                // Reports are recognised by a MIME type containing "rpx-report" or by the same
                // value as the key.
                bool bIsReportFile = (hpfbFile.ContentType.ToLower().Contains("rpx-report") || sKey.ToLower() == "rpx-report");

                // Example: a type such as "application/csv" contains no "text", so only this OR
                // makes it a grid file.
                if (bIsCsvFile)
                {
                    // must be CSV file only
                    bIsGridFile |= bIsCsvFile;
                }

                // This must come after the CSV step; an XML upload whose MIME type contains "text"
                // would otherwise go to the grid branch ahead of the project XML branch.
                if (bIsMsProjectXmlFile)
                {
                    // These do not seem to be grid-type files
                    bIsGridFile = false;
                }


                // Must always be an Excel file (xlsx) or text
                if (bIsGridFile)
                {
                    // For grid files the form key itself names the table whose records are
                    // imported.
                    string sTableId = sKey;
                    ImportRecordset importer = new ImportRecordset(GlobalVars);
                    // ImportRecords reports totals and new-record counts through out parameters
                    // and its error through sError.
                    bSuccess = importer.ImportRecords(sTableId, sFilename, byteDataBuffer, out nImported, out nNew, out sError);
                    if (bSuccess)
                    {
                        // Updated records are derived as imported minus new: with nImported 10 and
                        // nNew 4 the message reads "10 records imported (4 new, 6 updated)".
                        string sMsg = "Success!\r\n\r\n" + nImported.ToString() + " records imported (" + nNew.ToString() + " new, " + (nImported-nNew).ToString() + " updated)";
                        return this.Json(new { Success = true, Message = "", Info = sMsg }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // The importer's error text is sent both as Message and as Info.
                        return this.Json(new { Success = false, Message = sError, Info = sError }, JsonRequestBehavior.AllowGet);
                    }

                }
                else if (bIsMsProjectFile)
                {
                    // the selected record should be a project
                    cysafen.ProjectSet ProjectSelected = Record as cysafen.ProjectSet;
                    // This branch requires the selected record itself to be a ProjectSet; unlike
                    // the XML branch, no project is derived from another record type.
                    if ((Record == null) || (ProjectSelected == null))
                        return this.Json(new { Success = false, Message = "Select a project in any grid view before choosing Import MPP\r\n\r\nExample: Click Projects in \"Home\", then select a project from the list." }, JsonRequestBehavior.AllowGet);

                    // The project-file importer is bound to the session GlobalVars like the other
                    // importers.
                    cysafen.MsProject mp = new cysafen.MsProject(GlobalVars);

                    // The raw bytes are imported into the selected project, and the imported count
                    // and error come back through out parameters.
                    bSuccess = mp.ImportFromMspToSt(byteDataBuffer, ProjectSelected, out nImported, out sError);
                    if (bSuccess)
                    {

                        // Only a total count is reported, since this importer gives no
                        // new-versus-updated split.
                        string sMsg = "Success!\r\n\r\n" + nImported.ToString() + " records imported";
                        return this.Json(new { Success = true, Message = "", Info = sMsg }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // The importer's detail text goes to Info while Message stays generic.
                        return this.Json(new { Success = false, Message = "Failed to import file", Info = sError }, JsonRequestBehavior.AllowGet);
                    }
                }
                else if (bIsMsProjectXmlFile)
                {
                    // When the selected record is not itself a project, its project is looked up
                    // below.
                    cysafen.ProjectSet ProjectSelected = Record as cysafen.ProjectSet;
                    if ((ProjectSelected == null) && (Record != null))
                    {
                        // The record's own GetProjectIdBase value is used to fetch the owning
                        // project set, so selecting for example a task row still imports into that
                        // task's project.
                        string sProjectIdBase = Record.GetProjectIdBase();
                        ProjectSelected = Record.GetProjectSet(sProjectIdBase, true); ;
                    }

                    // Fails when nothing was selected or no project could be resolved from the
                    // selection.
                    if ((Record == null) || (ProjectSelected == null))
                        return this.Json(new { Success = false, Message = "Select a project in any grid view before choosing Import XML\r\n\r\nExample: Click Projects in \"Home\", then select a project from the list." }, JsonRequestBehavior.AllowGet);

                    cysafen.SimpleMsProjectImport xmlimporter = new cysafen.SimpleMsProjectImport(GlobalVars);

                    // The importer receives the project's GUID rather than the data set, and
                    // reports errors through a ref string.
                    bSuccess = xmlimporter.ImportFromBytes(byteDataBuffer, ProjectSelected.GetGUID(), ref sError);
                    if (bSuccess)
                    {
                        // The count comes from the importer's ImportedTasks property after the
                        // call.
                        string sMsg = "Success!\r\n\r\n" + xmlimporter.ImportedTasks.ToString() + " tasks imported";
                        return this.Json(new { Success = true, Message = "", Info = sMsg }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        return this.Json(new { Success = false, Message = "Failed to import file", Info = sError }, JsonRequestBehavior.AllowGet);
                    }
                }
                else if (bIsQuickBooksFile)
                {
                    return this.Json(new { Success = false, Message = "QuickBooks import is not yet implemented" }, JsonRequestBehavior.AllowGet);
                }
                else if (bIsReportFile)
                {
                    // On failure ImportReport returns its message through this out value, which is
                    // why it is sent back as Message below.
                    string sReportPathname = "";
                    FenmeNex_Web.Models.ModelReport model = new FenmeNex_Web.Models.ModelReport();
                    // The report model gets the original filename along with the bytes.
                    bSuccess = model.ImportReport(byteDataBuffer, sFilename, out sReportPathname);
                    if (bSuccess)
                    {
                        string sMsg = "Success! See \"Custom reports\" button in Reports ribbon.\r\n\r\n" + sFilename;
                        // ReloadPage asks the client to reload so the imported report appears
                        // among the custom reports.
                        return this.Json(new { Success = true, Message = "", Info = sMsg, ReloadPage = true }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // sReportPathname holds the failure text here, not a path.
                        return this.Json(new { Success = false, Message = sReportPathname }, JsonRequestBehavior.AllowGet);
                    }
                }

                // Reached when no classification flag selected a branch; the filename and key are
                // echoed to help identify the upload.
                return this.Json(new { Success = false, Message = "Import failed. Unknown type:\r\n" + sFilename + "\r\nKey: " + sKey, Info = "Unknown import error" }, JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                // Error reply includes the cleaned stack trace joined with "<br>".
                return this.Json(new { Success = false, Message = "UploadImportFile: " + ex.Message + "<br>" + HomeController.ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        // =============================================================================================================
        public JsonResult AjaxExportContent(string ContentType,
                                            string ContentTitle,
                                            string ValueString,
                                            string LayoutString,
                                            string FilterJsonString,
                                            string SettingsJsonString,
                                            string ExportType,
                                            string ExportFileExt)
        {
            // These defaults are what the reply carries when an export produces no buffer.
            var success = false;
            // Filled from the model's out parameter.
            var filename = "";
            var message = "";
            var content = "";           // note: content encoding is hard-coded this way in Ajax.Export()
            // MIME type for the download, as chosen by the model's Export.
            var contenttype = "";

            // Two export routes follow: grid record types through ModelRecordsetGrid, then reports
            // through ModelReport; other content types fall to the final rejection.
            try
            {
                this.CheckReestablishDatabaseConnectionAndSession();
                GlobalVars GlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

                // Without an extension the model cannot choose a format, so the request is refused
                // before any other work.
                if (String.IsNullOrEmpty(ExportFileExt))
                    return this.Json(new { Success = false, Message = "File type was not supplied for export: " + ContentType }, JsonRequestBehavior.AllowGet);

                // A missing title becomes "Export" and is passed to the model as the title.
                if (String.IsNullOrEmpty(ContentTitle))
                    ContentTitle = "Export";

                // Lowercased once so the model and the returned FileExtension both see the same
                // form, e.g. "XLSX" becomes "xlsx".
                ExportFileExt = ExportFileExt.ToLower();

                bool bRecordType;
                bool bAlsoDependents;
                bool bIndividualRecord;
                bool bUseAum;
                // The content type string is mapped to a record Type and flags; only bRecordType
                // is used here, and the other flags are not read.
                Type RecordType = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bRecordType, out bAlsoDependents, out bIndividualRecord, out bUseAum);

                // = = = = = = = Record Type = = = = = =
                if (bRecordType && (RecordType != null))
                {
                    // Requires RecordType to have a constructor taking GlobalVars; otherwise
                    // Activator throws and the outer catch reports it.
                    object objRecord = System.Activator.CreateInstance(RecordType, GlobalVars);
                    // The cast yields null for a type that is not a BaseDataSet, which is reported
                    // with ExportType and the type name.
                    BaseDataSet Recordset = objRecord as BaseDataSet;
                    if (Recordset == null)
                        return this.Json(new { Success = false, Message = "Export cannot find record type: " + ExportType + ", " + RecordType }, JsonRequestBehavior.AllowGet);

                    ModelRecordsetGrid model;
                    byte[] byteBuffer;

                    // The model gets the grid's layout, filter and settings strings so the
                    // exported file matches what the client's grid view was showing.
                    model = new ModelRecordsetGrid();
                    model.Recordset         = Recordset;
                    model.ContentType       = ContentType;
                    model.LayoutString      = LayoutString;
                    model.FilterJsonString  = FilterJsonString;
                    model.SettingsJsonString= SettingsJsonString;
                    // Export produces the file bytes, MIME type, message and filename together;
                    // success is what the model returns.
                    success = model.Export(  ExportType,
                                             ExportFileExt,
                                             ContentTitle,
                                             out byteBuffer,
                                             out contenttype,
                                             out message,
                                             out filename);
                    // A null buffer leaves content as an empty string while Success still reflects
                    // the model's result.
                    if (byteBuffer != null)
                        content = System.Convert.ToBase64String(byteBuffer);
                    // The file travels as base64 text in JSON, and the client rebuilds the
                    // download from Content, ContentType and Filename.
                    return this.Json(new
                    {
                        Success = success,
                        Filename = filename,
                        Message = message,
                        ContentType = contenttype,
                        FileExtension = ExportFileExt,
                        Content = content,
                    }, JsonRequestBehavior.AllowGet);
                }

                // = = = = = = = Reports = = = = = =
                if ((ContentType == BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString()) || (ContentType.ToLower()==(typeof(rptdata.RptObject)).ToString().ToLower()))
                {
                    // This is an individual report:
                    if (String.IsNullOrEmpty(ValueString))
                        ValueString = GetDefaultReportPathname();

                    // The report model takes ValueString as the report pathname, which is filled
                    // with the default report path above when empty.
                    ModelReport model = new ModelReport();
                    model.sPathname             = ValueString;
                    model.FilterJsonString      = FilterJsonString;
                    model.SettingsJsonString    = SettingsJsonString;

                    byte[] byteBuffer;
                    // Same Export signature and out values as the grid model, so both routes
                    // produce the same reply shape.
                    success = model.Export(ExportType,
                                           ExportFileExt,
                                           ContentTitle,
                                           out byteBuffer,
                                           out contenttype,
                                           out message,
                                           out filename);

                    // Base64 encoding is applied only when a buffer exists.
                    if (byteBuffer != null)
                        content = System.Convert.ToBase64String(byteBuffer);

                    // Reply is identical in shape to the grid export reply.
                    return this.Json(new
                    {
                        Success = success,
                        Filename = filename,
                        Message = message,
                        ContentType = contenttype,
                        FileExtension = ExportFileExt,
                        Content = content,
                    }, JsonRequestBehavior.AllowGet);
                }


                // Reached for content that is neither a grid record type nor a report.
                return this.Json(new { Success = false, Message = "This content cannot be exported: " + ContentType }, JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                // Error reply includes the cleaned stack trace.
                return this.Json(new { Success = false, Message = "ExportContent: " + ex.Message + "<br>" + HomeController.ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        // =============================================================================================================
        public JsonResult AjaxExportContentToGoogleSheets(string ContentType,
                                                          string ContentTitle,
                                                          string ValueString,
                                                          string LayoutString,
                                                          string FilterJsonString,
                                                          string SettingsJsonString,
                                                          string SheetName = null,
                                                          bool bAddDateSuffix = false,
                                                          string DriveFolderName = null,
                                                          bool bOverrideExisting = false)
        {
            // sDiag keeps "not reached" if an exception happens before the auth details are
            // gathered, so the Diag field in the error reply shows how far the method got.
            string sDiag = "not reached";
            try
            {
                this.CheckReestablishDatabaseConnectionAndSession();
                // GlobalVars supplies the user login and is handed to every data set and the
                // Sheets model.
                GlobalVars GlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

                bool bRecordType, bAlsoDependents, bIndividualRecord, bUseAum;
                Type RecordType = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bRecordType, out bAlsoDependents, out bIndividualRecord, out bUseAum);

                // Only grid record types can be written to Sheets; reports and other content are
                // refused.
                if (!bRecordType || RecordType == null)
                    return this.Json(new { Success = false, Message = "Google Sheets export is only supported for grid views: " + ContentType }, JsonRequestBehavior.AllowGet);

                // The record set is created the same way as in AjaxExportContent, from a
                // constructor taking GlobalVars.
                object objRecord = System.Activator.CreateInstance(RecordType, GlobalVars);
                BaseDataSet Recordset = objRecord as BaseDataSet;
                System.Data.DataTable tableOut = null;
                ModelRecordsetGrid modelRecordset = new ModelRecordsetGrid();
                modelRecordset.Recordset          = Recordset;
                modelRecordset.ContentType        = ContentType;
                modelRecordset.LayoutString       = LayoutString;
                modelRecordset.FilterJsonString   = FilterJsonString;
                modelRecordset.SettingsJsonString = SettingsJsonString;
                // Called after the layout, filter and settings strings are set so that the
                // DisplayOptions passed on below are built from them.
                modelRecordset.BuildDisplayOptions();
                string sGridCacheId;
                // The grid is rendered to a DataTable that becomes the sheet's rows.
                tableOut = Recordset.BuildGridDataTable(modelRecordset.DisplayOptions, out sGridCacheId);

                // A null table stops the export before any Google call is made.
                if (tableOut == null)
                    return this.Json(new { Success = false, Message = "Could not build data table for: " + ContentType }, JsonRequestBehavior.AllowGet);

                // The Sheets model is given the session GlobalVars before any service is requested
                // from it.
                FenmeNex_Web.Models.ModelGoogleSheets googleModel = new FenmeNex_Web.Models.ModelGoogleSheets { GlobalVars = GlobalVars };

                // Prefer the current user's OAuth refresh token; fall back to the admin service account.
                cysafen.GoogleIntegrationSet googleIntegrationSet = cysafen.GoogleIntegrationSet.GetOrCreate(GlobalVars);
                Google.Apis.Sheets.v4.SheetsService sheetsService;
                Google.Apis.Drive.v3.DriveService driveService = null;
                // Set only when the service account is chosen; it later decides whether the sheet
                // is shared with the user.
                bool bUsingServiceAccount = false;

                // With no login the id is empty, and the token check below finds no user record.
                string sCurrentUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";
                cysafen.UserSet userSetAuth = new cysafen.UserSet(GlobalVars);
                // Loads the current user's record so stored Google tokens can be checked.
                userSetAuth.QueryById(sCurrentUserId);
                string sRefreshTokenCheck, sAccessTokenCheck;
                DateTime dtExpiryCheck;
                // User tokens count only when the query returns one record and LoadGoogleTokens
                // succeeds; the token values themselves are discarded here.
                bool bHasUserTokens = userSetAuth.HasOneRecord() && userSetAuth.LoadGoogleTokens(out sRefreshTokenCheck, out sAccessTokenCheck, out dtExpiryCheck);
                // The diagnostic string records auth type, token presence, configured credentials
                // and user id for the error reply.
                sDiag = string.Format("AuthType={0}, HasUserTokens={1}, HasServiceAccount={2}, HasOAuth2={3}, UserId={4}",
                    googleIntegrationSet.GetAuthType(), bHasUserTokens, googleIntegrationSet.HasServiceAccount(), googleIntegrationSet.HasOAuth2(), sCurrentUserId);

                // These copies are sent back in the no-credentials reply so the client can show
                // which settings are missing.
                int nAuthTypeInt       = googleIntegrationSet.GetAuthType();
                bool bUserTokens       = bHasUserTokens;
                bool bServiceAcctKey   = googleIntegrationSet.HasServiceAccount();
                bool bOAuth2Key        = googleIntegrationSet.HasOAuth2();
                string sCurrentUserIdOut = sCurrentUserId;
                // User tokens win over the service account. With user tokens, the Drive service is
                // created only when a folder or override is requested; it stays null otherwise,
                // which skips the folder and override steps below.
                if (bHasUserTokens)
                {
                    sheetsService = googleModel.GetUserOAuthSheetsService(sCurrentUserId);
                    // Drive service only needed when we require folder operations or overwriting an existing sheet.
                    if (!string.IsNullOrEmpty(DriveFolderName) || bOverrideExisting)
                        driveService = googleModel.GetUserOAuthDriveService(sCurrentUserId);
                }
                else if (googleIntegrationSet.HasServiceAccount())
                {
                    // The service account always gets both Sheets and Drive services, because its
                    // sheets are shared with the user afterwards.
                    sheetsService = googleModel.GetServiceAccountSheetsService();
                    driveService = googleModel.GetServiceAccountDriveService();
                    bUsingServiceAccount = true;
                }
                else
                {
                    // If OAuth2 is configured the user is told to connect their account; otherwise
                    // the message says the service account is missing.
                    string sAuthMsg = googleIntegrationSet.HasOAuth2()
                        ? "Your Google account is not connected. Open Tools > Google Integration and click Connect Google Account."
                        : "service account credentials are not configured.";
                    // Returned without throwing, with NeedsReconnect false and the credential
                    // flags for the client.
                    return this.Json(new { Success = false, Message = sAuthMsg, NeedsReconnect = false,
                        AuthType = nAuthTypeInt, HasUserTokens = bUserTokens, HasServiceAccount = bServiceAcctKey, HasOAuth2 = bOAuth2Key, UserId = sCurrentUserIdOut }, JsonRequestBehavior.AllowGet);
                }

                // Build the document title
                string sBaseName = !string.IsNullOrEmpty(SheetName) ? SheetName.Trim() : (!string.IsNullOrEmpty(ContentTitle) ? ContentTitle : "FenmeNex Export");
                // The base name is SheetName trimmed, else ContentTitle, else a fixed default;
                // e.g. SheetName "  Weekly " with bAddDateSuffix gives "Weekly" plus a space and
                // today's short date in the server's culture.
                string sOutputTitle = bAddDateSuffix
                    ? sBaseName + " " + DateTime.Today.ToShortDateString()
                    : sBaseName;

                // Resolve or create the destination folder when a name is specified.
                string sFolderId = null;
                // A folder is looked up or created only when a name was given and a Drive service
                // exists.
                if (!string.IsNullOrEmpty(DriveFolderName) && driveService != null)
                    sFolderId = googleModel.FindOrCreateFolder(driveService, DriveFolderName.Trim());

                // Override-existing path: find a Sheet in scope with a matching title and overwrite it
                // instead of creating a new one. "In scope" = the same destination folder when a folder is
                // specified, or the shared drive root otherwise. Useful for fixed reports that should always
                // reflect current data without filling the drive with dated copies.
                //
                string sSpreadsheetId;
                // The result URL is what the client opens.
                string sResultUrl;
                // Reported to the client and used to skip sharing on overwrite.
                bool bUpdatedExisting = false;
                // Override needs Drive to search; without it the method always creates a new
                // sheet.
                if (bOverrideExisting && driveService != null)
                {
                    // Looks for a sheet with the exact output title in sFolderId, which is null
                    // when no folder was given.
                    string sExistingId = googleModel.FindExistingSpreadsheetId(driveService, sOutputTitle, sFolderId);
                    if (sExistingId != null)
                    {
                        // Overwrite the existing sheet rather than creating a new one.
                        bUpdatedExisting = true;
                        // The existing spreadsheet is always written on its "Sheet1" tab, whose
                        // numeric sheet id is fetched first because WriteDataTableToSheet takes
                        // it.
                        int nFirstSheetId = googleModel.GetSheetId(sheetsService, sExistingId, "Sheet1");
                        googleModel.WriteDataTableToSheet(sheetsService, sExistingId, "Sheet1", tableOut, true, nFirstSheetId);
                        sSpreadsheetId = sExistingId;
                        // The URL is built by appending the id to the fixed Sheets URL prefix.
                        sResultUrl = "https://docs.google.com/spreadsheets/d/" + sSpreadsheetId;
                    }
                    else
                    {
                        // A new spreadsheet is created and filled in one call, which returns its
                        // URL.
                        sResultUrl = googleModel.CreateAndPopulateSheet(sheetsService, tableOut, sOutputTitle, "Sheet1");
                        // The id is recovered by removing the Sheets URL prefix, so this depends
                        // on CreateAndPopulateSheet returning a URL in that form.
                        sSpreadsheetId = sResultUrl.Replace("https://docs.google.com/spreadsheets/d/", "");
                        // A new sheet is moved only when a folder was resolved.
                        if (sFolderId != null)
                            googleModel.MoveSheetToFolder(driveService, sSpreadsheetId, sFolderId);
                    }
                }
                else
                {
                    // Create new sheet (and move into folder if one was specified).
                    sResultUrl = googleModel.CreateAndPopulateSheet(sheetsService, tableOut, sOutputTitle, "Sheet1");
                    // Same id recovery as in the override path.
                    sSpreadsheetId = sResultUrl.Replace("https://docs.google.com/spreadsheets/d/", "");
                    // sFolderId is non-null only when a Drive service existed, so this call always
                    // gets one.
                    if (sFolderId != null)
                        googleModel.MoveSheetToFolder(driveService, sSpreadsheetId, sFolderId);
                }

                // When using a service account, share the Sheet with the user's email so they can open it.
                // Skip sharing when we just overwrote — the prior sharing is untouched.
                if (!bUpdatedExisting && bUsingServiceAccount && driveService != null && GlobalVars.UserLogin != null)
                    googleModel.ShareSheetWithUser(driveService, sSpreadsheetId, GlobalVars.UserLogin.sEmail);

                // UpdatedExisting tells the client whether an old sheet was overwritten or a new
                // one was created.
                return this.Json(new { Success = true, Message = "", Url = sResultUrl, UpdatedExisting = bUpdatedExisting }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Diag carries the auth snapshot taken before the failure, or "not reached".
                return this.Json(new { Success = false, Message = "AjaxExportContentToGoogleSheets: " + ex.Message + "<br>" + HomeController.ReplaceDirectoriesWithCodebase(ex.StackTrace), Diag = sDiag }, JsonRequestBehavior.AllowGet);
            }
        }

        // =============================================================================================================
        /// <summary>
        /// Given a Google Sheets URL (or raw ID), returns the list of sheet tab names.
        /// </summary>
        public JsonResult AjaxGetGoogleSheetTabs(string sSpreadsheetUrl)
        {
            // Any failure, including the missing-credentials exception from
            // GetImportSheetsService, becomes a Success=false reply without a stack trace.
            try
            {
                this.CheckReestablishDatabaseConnectionAndSession();
                // GlobalVars supplies the login used to pick credentials.
                cysafen.GlobalVars GlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

                // Accepts either a full Sheets URL or a bare id; anything else parses to an empty
                // string.
                string sSpreadsheetId = ParseSpreadsheetId(sSpreadsheetUrl);
                if (string.IsNullOrEmpty(sSpreadsheetId))
                    return this.Json(new { Success = false, Message = "Could not parse a spreadsheet ID from the URL or value entered." }, JsonRequestBehavior.AllowGet);

                // The model is bound to the session's GlobalVars before services are requested.
                FenmeNex_Web.Models.ModelGoogleSheets googleModel = new FenmeNex_Web.Models.ModelGoogleSheets { GlobalVars = GlobalVars };

                string sSaEmail;
                // sSaEmail is empty when the user's own OAuth is used and holds the service
                // account's email otherwise.
                var sheetsService = this.GetImportSheetsService(GlobalVars, googleModel, out sSaEmail);

                // Only tab names are read; no sheet data is fetched here.
                var tabs = googleModel.GetSheetTabNames(sheetsService, sSpreadsheetId);

                // The parsed id is returned so the client can reuse it, and the service account
                // email lets it show whom to share the sheet with.
                return this.Json(new { Success = true, Message = "", SpreadsheetId = sSpreadsheetId, Tabs = tabs, ServiceAccountEmail = sSaEmail }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // The method name prefix identifies this action in the client message.
                return this.Json(new { Success = false, Message = "AjaxGetGoogleSheetTabs: " + ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        // =============================================================================================================
        /// <summary>
        /// Reads data from a Google Sheets tab, maps column headers to field metadata, and imports records.
        /// </summary>
        public JsonResult AjaxImportFromGoogleSheets(string sSpreadsheetUrl, string sSheetName, string sRecordType)
        {
            // The flow is: parse the id, pick credentials, read the tab into a DataTable, then
            // hand it to ImportDataTableByRecordType.
            try
            {
                this.CheckReestablishDatabaseConnectionAndSession();
                // The same GlobalVars is passed to the Sheets model and to the importer.
                cysafen.GlobalVars GlobalVars = cysafen.SessionData.GetStGlobalVarsFromSession();

                // Same parsing as AjaxGetGoogleSheetTabs, with the same message for unparseable
                // input.
                string sSpreadsheetId = ParseSpreadsheetId(sSpreadsheetUrl);
                if (string.IsNullOrEmpty(sSpreadsheetId))
                    return this.Json(new { Success = false, Message = "Could not parse a spreadsheet ID from the URL or value entered." }, JsonRequestBehavior.AllowGet);

                // The model reads the sheet using the service chosen below.
                FenmeNex_Web.Models.ModelGoogleSheets googleModel = new FenmeNex_Web.Models.ModelGoogleSheets { GlobalVars = GlobalVars };

                string sSaEmail;
                // Throws when no credentials exist, which the outer catch reports.
                var sheetsService = this.GetImportSheetsService(GlobalVars, googleModel, out sSaEmail);

                string sError;
                // ReadSheetData returns null on failure and explains it in sError.
                var tableData = googleModel.ReadSheetData(sheetsService, sSpreadsheetId, sSheetName, out sError);
                if (tableData == null)
                    return this.Json(new { Success = false, Message = "Could not read sheet data: " + sError }, JsonRequestBehavior.AllowGet);

                // A table without rows is refused before any import is attempted.
                if (tableData.Rows.Count == 0)
                    return this.Json(new { Success = false, Message = "The sheet has no data rows." }, JsonRequestBehavior.AllowGet);

                // Dispatch by logical record type: projecttask rows can target either the plain tasks
                // table or one of the project plan tables depending on user selection.
                string sResult = "";
                // Cleared before the call so an empty result means no error was reported.
                string sError2 = "";
                // The record type chosen by the user decides which table the rows go into.
                ImportDataTableByRecordType(GlobalVars, sRecordType, tableData, out sResult, out sError2);
                // Success is decided only by whether an error message came back; sResult is not
                // checked.
                bool bSuccess = string.IsNullOrEmpty(sError2);
                sError = sError2;

                // The importer's error text becomes the reply's Message.
                if (!bSuccess)
                    return this.Json(new { Success = false, Message = sError }, JsonRequestBehavior.AllowGet);

                // sResult from the importer is shown to the user as Info.
                return this.Json(new { Success = true, Message = "", Info = sResult }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Error reply includes the cleaned stack trace.
                return this.Json(new { Success = false, Message = "AjaxImportFromGoogleSheets: " + ex.Message + "<br>" + HomeController.ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        // =============================================================================================================
        /// <summary>
        /// Extracts a spreadsheet ID from a Google Sheets URL, or returns the input as-is if it looks like a raw ID.
        /// </summary>
        private string ParseSpreadsheetId(string sInput)
        {
            // Null or empty input gives an empty string, which callers treat as unparseable.
            if (string.IsNullOrEmpty(sInput)) return "";
            // Trimming lets pasted values with surrounding spaces still match the raw-id pattern.
            sInput = sInput.Trim();

            // Match /spreadsheets/d/{ID}/
            var match = System.Text.RegularExpressions.Regex.Match(sInput, @"spreadsheets/d/([a-zA-Z0-9\-_]+)");
            // The captured id stops at the first character outside letters, digits, hyphen and
            // underscore, so a path such as "spreadsheets/d/abc_1-X/edit" yields "abc_1-X".
            if (match.Success) return match.Groups[1].Value;

            // Treat as raw ID if it contains no slashes or spaces
            if (System.Text.RegularExpressions.Regex.IsMatch(sInput, @"^[a-zA-Z0-9\-_]+$")) return sInput;

            // Anything else, such as "my sheet" with its inner space, gives an empty string.
            return "";
        }

        // =============================================================================================================
        /// <summary>
        /// Returns a SheetsService appropriate for read/write of the user's chosen Sheet.
        /// Preference order: the current user's per-user OAuth refresh token, then the
        /// admin-configured service account. Throws a friendly exception if neither is configured.
        /// sSaEmail is set to the service account email only when the service account is used, so
        /// callers can surface a "share this sheet with X" message only when it's actually needed.
        /// </summary>
        private Google.Apis.Sheets.v4.SheetsService GetImportSheetsService(
            GlobalVars GlobalVars,
            FenmeNex_Web.Models.ModelGoogleSheets Model,
            out string sSaEmail)
        {
            // Assigned first so the out value is set on every return path, and stays empty on the
            // OAuth path.
            sSaEmail = "";

            // Per-user OAuth: refresh token + any stored access token cover most cases on their own.
            string sUserId = GlobalVars.UserLogin?.sUserId ?? "";
            // Without a logged-in user id the OAuth check is skipped and the service account is
            // tried.
            if (!string.IsNullOrEmpty(sUserId))
            {
                cysafen.UserSet userSetCheck = new cysafen.UserSet(GlobalVars);
                // Loads the user's record to see whether Google tokens are stored.
                userSetCheck.QueryById(sUserId);
                string sRefreshCheck, sAccessCheck;
                DateTime dtExpiryCheck;
                // The token values are discarded; only one record being found and LoadGoogleTokens
                // succeeding decide the OAuth path.
                if (userSetCheck.HasOneRecord() &&
                    userSetCheck.LoadGoogleTokens(out sRefreshCheck, out sAccessCheck, out dtExpiryCheck))
                {
                    // The Sheets model builds the user's service from the user id.
                    return Model.GetUserOAuthSheetsService(sUserId);
                }
            }

            // Fallback: the configured service account. Still return its email so the caller can
            // tell the user how to share the sheet if their own account doesn't already have access.
            cysafen.GoogleIntegrationSet googleSet = cysafen.GoogleIntegrationSet.GetOrCreate(GlobalVars);
            string sClientEmail, sPrivateKey, sProjectId;
            // Failing to load the service account throws, and each caller's catch turns the
            // message into its reply.
            if (!googleSet.LoadServiceAccount(out sClientEmail, out sPrivateKey, out sProjectId))
                throw new Exception("No Google credentials available. Connect your Google account or configure a service account in Tools > Google Integration.");

            // Of the loaded service account values, only the client email is used here.
            sSaEmail = sClientEmail;
            // The model builds the service account's Sheets service itself rather than being given
            // the loaded key.
            return Model.GetServiceAccountSheetsService();
        }
    }
}
